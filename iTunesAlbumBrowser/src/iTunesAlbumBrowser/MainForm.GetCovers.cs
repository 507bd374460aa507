/*
 * Scans the library's album and artist playlists and asks the artwork manager for each one's
 * missing cover, showing progress and the current item in the status line. Albums run first, then
 * artists, sharing one counter so the bar reaches its maximum only when both finish. An ESC press
 * sets the shared escaped flag through hotKey, and each loop checks that flag before its next
 * item.
 */
#define TRACE
using System.Windows.Forms;
using iTunesLib;
using iTunesLibraryParser;

namespace iTunesAlbumBrowser
{
    partial class MainForm
    {
        private void GetCoversNow()
        {
            Cursor.Current = Cursors.WaitCursor;
            ShowMsg("Getting Missing Album Art ...");
            this.Refresh();
            System.Windows.Forms.Application.DoEvents();
            progress.Visible = true;
            progress.Value = 0;

            Playlist[] albums = lp.PlaylistsSortedBy(Playlist.PlaylistClass.Album, LibraryParser.SortByColumn.Name, AlbumMinTracks);
            Playlist[] artists = lp.PlaylistsSortedBy(Playlist.PlaylistClass.Artist, LibraryParser.SortByColumn.Name, ArtistMinTracks);
            progress.Maximum = albums.Length + artists.Length;
            int i = 0;
            // hotKey is attached only for this run and detached at the end; the DoEvents call in
            // each loop is what lets the keypress arrive.
            this.KeyDown += new KeyEventHandler(hotKey);
            escaped = false;
            ArtworkManager am = new ArtworkManager();
            foreach (Playlist pl in albums)
            {
                if (escaped) break;
                ShowMsg("Getting Missing Album Art (press ESC to abort) ... " + pl.Artist + " / " + pl.Name);
                System.Windows.Forms.Application.DoEvents();
                am.GetCover(pl, InternetAvailable, true);
                progress.Value = ++i;
            }
            foreach (Playlist pl in artists)
            {
                if (escaped) break;
                ShowMsg("Getting Missing \"Best of Artist\" Art (press ESC to abort) ... " + pl.Artist);
                System.Windows.Forms.Application.DoEvents();
                am.GetCover(pl.Artist, "", InternetAvailable, true);
                progress.Value = ++i;
            }

            this.KeyDown -= new KeyEventHandler(hotKey);
            progress.Visible = false;
            Cursor.Current = Cursors.Default;
            ShowMsg("");
        }
    }
}
