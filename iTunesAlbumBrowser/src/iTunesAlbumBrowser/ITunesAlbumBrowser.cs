/*
 * Declares four callback delegate types: one takes an iTunes track, the others take plain strings,
 * a track count or a connection flag.
 */
namespace iTunesAlbumBrowser
{
    public delegate void LookupAlbumHandler(iTunesLib.IITTrack t);
    public delegate void LookupAlbumHandler_MoreFromWeb(string t_reviews, string t_tracklisting, int t_trackcount, string t_artist, string t_album);
    public delegate void NotifyUpdateHandler(bool connected, string oldVersion, string newVersion);
    public delegate void RefreshPlaylistHandler(string msg);
}
