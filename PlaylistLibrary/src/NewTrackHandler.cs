/*
 * Declares a parameterless delegate that returns nothing, for callbacks carrying no data.
 */
using iTunesLib;
using System.Windows.Forms;

namespace PlaylistLibrary
{
    public delegate void NewTrackHandler();
}
