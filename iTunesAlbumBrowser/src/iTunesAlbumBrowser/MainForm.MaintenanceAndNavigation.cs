/*
 * Holds the form's maintenance commands and its navigation handlers. DoCheck walks every library
 * track and, for files missing on disk, looks for the same path swapped between drive C: and the
 * backup archive, re-adding found files to iTunes through relocateFile; its simulate pass only
 * counts, then can rerun itself for real. Other commands delete or prune an album's tracks, set or
 * push its cover art, and read lyrics from a local folder. Paging by buttons, keys, wheel,
 * splitter and resize ends in ShowPage or ShowPageForShortcut, and the view, sort and size choices
 * go to the registry when the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using iTunesLib;
using iTunesLibraryParser;

namespace iTunesAlbumBrowser
{
    partial class MainForm
    {

        /// <summary>
        /// Relinks tracks whose files have moved between drive C: and BackupDrive\Music Archive.
        /// With simulate true nothing is changed: counts are gathered and shown in a Yes/No box,
        /// and Yes calls DoCheck(false) to make the same pass for real. ESC stops the loop early,
        /// and the counts so far are still reported.
        /// </summary>
        private void DoCheck(bool simulate)
        {
            int toDriveC = 0, toBackupDrive = 0, errors = 0;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            ShowMsg("Checking Tracks ...");
            this.Refresh();
            System.Windows.Forms.Application.DoEvents();
            progress.Visible = true;
            progress.Value = 0;
            progress.Maximum = lp._tracks.Count;
            int i = 0;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(hotKey);
            escaped = false;
            foreach (System.Collections.DictionaryEntry a in lp._tracks)
            {
                // Pumps pending messages so an ESC keypress reaches hotKey and stops the check.
                System.Windows.Forms.Application.DoEvents();
                if (escaped) break;
                progress.Value = ++i;
                progress.ProgressBar.Refresh();
                Track t = (Track)a.Value;
                try
                {
                    // Only tracks that have a location whose file is missing are considered; a
                    // null Location skips the track.
                    if (t.Location != null && !System.IO.File.Exists(t.Location))
                    {

                        if (t.Location.StartsWith("C:"))
                        {
                            // Example: with BackupDrive "X:", C:\Music\a.mp3 is looked for at
                            // X:\Music Archive\Music\a.mp3, and the track is relinked only if that
                            // file exists.
                            string newloc = t.Location.Replace("C:", BackupDrive + @"\Music Archive");
                            if (System.IO.File.Exists(newloc))
                            {
                                try
                                {
                                    Program.DoDebug("LinktoE: " + newloc);
                                    if (!simulate) relocateFile(t, newloc);
                                    // The counter rises in simulate mode too, because it feeds the
                                    // report of what would be done.
                                    ++toBackupDrive;
                                }
                                catch (Exception ex)
                                {
                                    Program.DoDebug(t.Location + ": LinktoE Exception " + ex.Message);
                                    ++errors;
                                }
                            }
                        }
                        else
                            if (t.Location.StartsWith(BackupDrive))
                            {
                                // Reverse mapping of the one above: X:\Music Archive\Music\a.mp3
                                // becomes C:\Music\a.mp3.
                                string newloc = t.Location.Replace(BackupDrive + @"\Music Archive", "C:");
                                if (System.IO.File.Exists(newloc))
                                {
                                    try
                                    {
                                        Program.DoDebug("LinktoC: " + newloc);
                                        if (!simulate) relocateFile(t, newloc);
                                        ++toDriveC;
                                    }
                                    catch (Exception ex)
                                    {
                                        Program.DoDebug(t.Location + ": LinktoC Exception " + ex.Message);
                                        ++errors;
                                    }
                                }
                            }

                    }
                }
                catch (Exception ex)
                {
                    // Any other failure for a track is logged and skipped without counting as an
                    // error, so the scan goes on with the next track.
                    Program.DoDebug("EXCEPTION: " + ex.Message);
                    Program.DoDebug("STACK TRACE: " + ex.StackTrace);
                }
            }

            {
                string msg = "";
                // The report is built from the three counters; an empty message means nothing was
                // found to relink.
                if (toDriveC > 0) msg += "Relinked " + toDriveC + " Track(s) to Drive C:." + "\n ";
                if (toBackupDrive > 0) msg += "Relinked " + toBackupDrive + " Track(s) to Drive E:." + "\n";
                if (errors > 0) msg += errors + " Error(s) relinking." + "\n";

                // In simulate mode the same text is reworded to say what would happen instead of
                // what did.
                if (simulate)
                    msg = msg.Replace("Relinked", "Would relink");

                if (msg == "")
                    ShowMsg("No Files to Relink.");

                // hotKey is detached here, before any message box, ending ESC handling for this
                // pass.
                this.KeyDown -= new System.Windows.Forms.KeyEventHandler(hotKey);
                progress.Visible = false;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                if (msg != "")
                {
                    if (simulate)
                    {
                        // Yes runs the real pass by recursion; that pass shows its own Relink
                        // Results box, so this call returns without showing one.
                        DialogResult dlgr = System.Windows.Forms.MessageBox.Show(msg + "\nDo you want to do this?", "Simulation Results", MessageBoxButtons.YesNo);
                        if (dlgr == DialogResult.Yes)
                            DoCheck(false);
                        else
                            ShowMsg("");
                        return;
                    }
                }
                if (msg != "")
                    System.Windows.Forms.MessageBox.Show(msg, "Relink Results");
            }

        }

        /// <summary>
        /// Moves the file to toFile unless the source is gone or the target already exists, adds
        /// toFile to the iTunes library, and only when exactly one track results copies the old
        /// rating across and deletes the old entry. The COM collection is 1-based, so Tracks[1] is
        /// that single new track.
        /// </summary>
        private void relocateFile(IITFileOrCDTrack ft, string toFile)
        {
            if (System.IO.File.Exists(ft.Location) && !System.IO.File.Exists(toFile))
            {
                FileHandler.MoveRenameFile(ft.Location, toFile);
            }
            IITOperationStatus stat = myiTunes.LibraryPlaylist.AddFile(toFile);

            if (stat.Tracks.Count == 1)
            {
                IITTrack newt = stat.Tracks[1];
                newt.Rating = ft.Rating;
                ft.Delete();
            }
        }

        /// <summary>
        /// Same steps for a parsed library Track; the old iTunes entry is deleted only when the
        /// Track carries one in ItunesTrack.
        /// </summary>
        private void relocateFile(Track t, string toFile)
        {
            if (System.IO.File.Exists(t.Location) && !System.IO.File.Exists(toFile))
            {
                FileHandler.MoveRenameFile(t.Location, toFile);
            }
            IITOperationStatus stat = myiTunes.LibraryPlaylist.AddFile(toFile);

            if (stat.Tracks.Count == 1)
            {
                IITTrack newt = stat.Tracks[1];
                newt.Rating = t.Rating;
                if (t.ItunesTrack != null)
                    t.ItunesTrack.Delete();
            }
        }

        /// <summary>
        /// Shared ESC handler for the long loops: it only raises the escaped flag, which the loops
        /// poll, and also leaves jukebox full screen.
        /// </summary>
        private void hotKey(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                escaped = true;
                if (JukeboxMode) exitFullScreen();
            }
        }

        /// <summary>
        /// Maps the size radio buttons to the shared AlbumControl.asize, falling back to Medium
        /// when none of Large, Small or Minimal is checked, then redraws all albums.
        /// </summary>
        private void sizeChange()
        {
            Program.DoDebug("sizeChange");
            if (rbLarge.Checked)
                AlbumControl.asize = AlbumControl.AlbumControlSize.Large;
            else
                if (rbSmall.Checked)
                    AlbumControl.asize = AlbumControl.AlbumControlSize.Small;
                else
                    if (rbMinimal.Checked)
                        AlbumControl.asize = AlbumControl.AlbumControlSize.Minimal;
                    else
                        AlbumControl.asize = AlbumControl.AlbumControlSize.Medium;
            PlotAlbums();
        }

        private void deleteAlbumToolStripMenuItem_Click(object sender, EventArgs e)
        {
            prune_delete(0);
        }

        private void pruneToolStripMenuItem_Click(object sender, EventArgs e)
        {
            prune_delete(1);
        }
        /// <summary>
        /// prune 0 deletes the album's tracks, asking Yes (keep tracks rated three stars and
        /// above), No (delete all) or Cancel; prune 1 asks Yes/No and removes only one- and
        /// two-star tracks.
        /// </summary>
        private void prune_delete(int prune) // 0 = delete, 1 = prune
        {
            if (srcControl is AlbumControl)
            {
                AlbumControl ac = (AlbumControl)srcControl;
                Playlist pl = ac.PlayList;

                DialogResult confirmed;
                if (prune == 1)
                    confirmed = System.Windows.Forms.MessageBox.Show(pl.Artist + " - " + pl.Name + "\n\n" + "WARNING: This will delete the actual music files!!" + "\n\n" + "Are you sure ?", "Confirm Prune", MessageBoxButtons.YesNo);
                else
                    confirmed = System.Windows.Forms.MessageBox.Show(pl.Artist + " - " + pl.Name + "\n\n" + "WARNING: This will delete the actual music files!!" + "\n\n" + "Do you want to retain songs rated *** and above?", "Confirm Delete", MessageBoxButtons.YesNoCancel);
                // Proceeds on Yes in either mode, or on No only when deleting; Cancel, or No when
                // pruning, leaves everything alone.
                if (confirmed == DialogResult.Yes || (confirmed == DialogResult.No && prune == 0))
                {
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    int deleted = 0;
                    int retained = 0;
                    int skipped = 0;
                    foreach (Track t in pl.Tracks())
                    {
                        // && binds tighter than ||, so a track is removed when deleting with No,
                        // when deleting with Yes and a rating below 60, or when pruning with a
                        // rating from 20 to 40. iTunes ratings rise by 20 per star, so 60 is three
                        // stars; a two-star (40) track is removed by both prune and delete-Yes.
                        if (prune == 0 && confirmed == DialogResult.No || (t.Rating < 60 && prune == 0 && confirmed == DialogResult.Yes) || (t.Rating >= 20 && t.Rating <= 40 && prune == 1))
                        {

                            Program.DoDebug("DELETE: " + t.Artist + " - " + t.Name);
                            IITTrack it = t.ItunesTrack;
                            // Tracks without an iTunes object are counted as skipped and left in
                            // place.
                            if (it != null)
                            {

                                if (it is IITFileOrCDTrack)
                                {
                                    // A failure deleting the file is ignored; the iTunes entry is
                                    // still removed just below.
                                    try
                                    {
                                        FileHandler.DeleteFile(((IITFileOrCDTrack)it).Location);
                                        Program.DoDebug("# . Sent to recycle bin");
                                    }
                                    catch { }
                                }

                                it.Delete();
                                Program.DoDebug("# . Removed from iTunes");
                                ++deleted;
                            }
                            else
                                ++skipped;
                        }
                        else
                            ++retained;
                    }
                    // If fewer than AlbumMinTracks tracks remain, the album's control is removed
                    // from the panel and from bufferedAlbumControls, disposed, and the current
                    // page redrawn. Example: with AlbumMinTracks 4, two retained and one skipped
                    // make 3, so the album goes.
                    if (skipped + retained < AlbumMinTracks)
                    {
                        ac.Parent.Controls.Remove(ac);
                        bufferedAlbumControls.Remove(ac);
                        ac.Dispose();
                        ShowPage(currentAlbum);
                    }

                    ShowMsg(pl.Artist + " - " + pl.Name + " : " + deleted + " tracks deleted (in recycle bin), " + retained + " tracks retained, " + skipped + " tracks skipped");
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Reads lyrics for artist and track from a lyrics folder under Program Files, trying the
        /// flat folder first and then a subfolder named by the artist's first letter in upper case.
        /// Returns an empty string when either name is null or empty, no file is found, or any
        /// error occurs.
        /// </summary>
        private string GetEvilLyrics(string artist, string track)
        {
            string ret = "";
            try
            {
                if (artist != null && artist != "" && track != null && track != "")
                {
                    string eld = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\EvilLyrics\lyrics\";
                    string eld2 = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\EvilLyrics\lyrics\" + artist.Substring(0, 1).ToUpper() + @"\";
                    // tofilename turns characters not allowed in file names into underscores, so
                    // "AC/DC - Hells Bells.txt" becomes "AC_DC - Hells Bells.txt".
                    string ellocation = eld + tofilename(artist + " - " + track + ".txt");
                    string ellocation2 = eld2 + tofilename(artist + " - " + track + ".txt");
                    System.IO.FileInfo f = null;
                    if (new System.IO.DirectoryInfo(eld).Exists)
                        if (System.IO.File.Exists(ellocation))
                            f = new System.IO.FileInfo(ellocation);
                    if (f == null)
                        if (new System.IO.DirectoryInfo(eld2).Exists)
                            if (System.IO.File.Exists(ellocation2))
                                f = new System.IO.FileInfo(ellocation2);

                    if (f != null)
                    {
                        System.IO.StreamReader stm = f.OpenText();
                        ret = stm.ReadToEnd();
                        stm.Close();
                    }
                }
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Builds a comparison key: the text is encoded to code page 1251 bytes and read back as
        /// ASCII, so every byte above 127 becomes '?', and all spaces are removed. Null or empty
        /// input gives an empty string; if the encoding step throws, only the spaces are removed.
        /// </summary>
        private static string normalise(string x)
        {
            try
            {
                if (x == null || x == "") return "";
                byte[] b = System.Text.Encoding.GetEncoding(1251).GetBytes(x);
                string ret = System.Text.Encoding.ASCII.GetString(b);
                return ret.Replace(" ", "");

            }
            catch
            {
                return x.Replace(" ", "");
            }
        }

        private void findCoverToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Replaces the album's stored cover with a picture chosen from disk. The old cover and its
        /// .xxx counterpart are deleted first with failures ignored, then the picture is copied
        /// over with overwrite on. The control is refreshed even when the dialog was cancelled.
        /// </summary>
        private void fromFileToolStripMenuItem_Click(object sender, EventArgs e)
        {

            if (srcControl is AlbumControl)
            {
                AlbumControl ac = (AlbumControl)srcControl;
                Playlist pl = ac.PlayList;

                findPicDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                DialogResult result = findPicDialog.ShowDialog();

                if (result != DialogResult.Cancel)
                {

                    string coverfilename = ArtworkManager.CoverFileName(pl.Artist, pl.Name);
                    try
                    {
                        System.IO.File.Delete(coverfilename);
                        System.IO.File.Delete(coverfilename.Replace(".jpg", ".xxx"));
                    }
                    catch { }
                    System.IO.File.Copy(findPicDialog.FileName, coverfilename, true);
                }
                ac.Refresh();
            }
        }

        /// <summary>
        /// Does nothing when offline. Fetches candidate covers, lets the user pick one in
        /// ChooseCover, and saves it as JPEG under the album's cover file name after deleting the
        /// old files; both delete and save errors are ignored.
        /// </summary>
        private void fromWebToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (srcControl is AlbumControl && InternetAvailable)
            {
                AlbumControl ac = (AlbumControl)srcControl;
                Playlist pl = ac.PlayList;
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                ArtworkManager am = new ArtworkManager();
                Image[] images = am.GetCovers(pl.Artist, pl.Name);
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                // No results are signalled by a null first element, so the returned array is read
                // as having at least one slot.
                if (images[0] == null)
                {
                    System.Windows.Forms.MessageBox.Show("No images found for this artist/album", "No images", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                ChooseCover dlg = new ChooseCover(images);
                DialogResult result = dlg.ShowDialog();

                if (result == DialogResult.OK)
                {
                    Image newImage = dlg.chosenImage;
                    string coverfilename = ArtworkManager.CoverFileName(pl.Artist, pl.Name);
                    if (newImage != null)
                    {
                        try
                        {
                            System.IO.File.Delete(coverfilename);
                            System.IO.File.Delete(coverfilename.Replace(".jpg", ".xxx"));
                        }
                        catch (Exception) { }
                        try
                        {
                            newImage.Save(coverfilename, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                        catch (Exception) { }
                    }
                    ac.Refresh();
                }
            }
        }

        /// <summary>
        /// Replaces each of \ / : * ? " &lt; &gt; | and the apostrophe with an underscore; every
        /// other character is kept.
        /// </summary>
        private static string tofilename(string fromFile)
        {
            return fromFile.Replace('\\', '_').Replace('/', '_').Replace(':', '_').Replace('*', '_').Replace('?', '_').Replace('"', '_').Replace('<', '_').Replace('>', '_').Replace('|', '_').Replace('\'', '_');
        }

        /// <summary>
        /// Opens a Google Images search for the URL through the system's default handler. For
        /// Various Artists, an empty artist or a Genre: entry only the album name is searched;
        /// otherwise artist and name are URL-encoded and joined with +.
        /// </summary>
        private void googleImageSearchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (srcControl is AlbumControl)
            {
                AlbumControl ac = (AlbumControl)srcControl;
                Playlist pl = ac.PlayList;
                string url;
                if (pl.Artist == "Various Artists" || pl.Artist == "" || pl.Artist == "Genre:")
                    url = "http://images.google.co.uk/images?q=" + System.Web.HttpUtility.UrlEncode(pl.Name);
                else
                    url = "http://images.google.co.uk/images?q=" + System.Web.HttpUtility.UrlEncode(pl.Artist) + "+" + System.Web.HttpUtility.UrlEncode(pl.Name);
                System.Diagnostics.Process.Start(url);
            }
        }

        /// <summary>
        /// Pushes the album's stored cover into every track of the album that has an iTunes object,
        /// counting them for the status message. Any exception goes to the status line; the finally
        /// block restores the cursor and deletes TBC.jpg from the current directory, which
        /// File.Delete does without error when the file is absent.
        /// </summary>
        private void importAlbumArtintoiTunesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (srcControl is AlbumControl)
                {
                    ShowMsg("Pushing Album Art ...");
                    System.Windows.Forms.Application.DoEvents();
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    AlbumControl ac = (AlbumControl)srcControl;
                    ArtworkManager am = new ArtworkManager();
                    int n = 0;
                    string artfile = ArtworkManager.CoverFileName(ac.PlayList.Artist, ac.PlayList.Name);
                    if (System.IO.File.Exists(artfile))
                    {
                        foreach (Track t in ac.PlayList.Tracks())
                        {
                            IITTrack it = t.ItunesTrack;
                            if (it != null)
                            {
                                ImportArtwork(it, artfile);
                                ++n;
                            }
                        }
                        ShowMsg("Imported album art into " + n.ToString() + " tracks.");
                    }
                    else
                        ShowMsg("No album art stored for this album!");
                }

            }
            catch (Exception ex)
            {
                ShowMsg(ex.Message);
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                System.IO.File.Delete("TBC.jpg");
            }
        }
        /// <summary>
        /// Writes a temporary TBC.jpg beside the executable, hands it to iTunes with
        /// AddArtworkFromFile, then deletes it. Images narrower than 300 pixels are copied
        /// unchanged; others are resampled to exactly 300 by 300, so a 600 by 400 picture is
        /// stretched to a square.
        /// </summary>
        private void ImportArtwork(IITTrack t, string localFilePath)
        {
            if (t != null)
            {
                Program.DoDebug("Importing artwork into " + t.Name);
                Program.DoDebug("From file " + localFilePath);
                string tbc;
                // create a temporary 300 by 300 image
                System.Drawing.Image srcImage = CustomControlLibrary.Imaging.FromFile(localFilePath);
                tbc = AppDomain.CurrentDomain.BaseDirectory + "TBC.jpg";
                if (srcImage.Width < 300)
                {
                    System.IO.File.Copy(localFilePath, tbc, true); // iTunes can only hold 300 x 300 images anyway
                    srcImage.Dispose();
                }
                else
                    using (System.IO.FileStream fw = new System.IO.FileStream(tbc, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                    {
                        System.Drawing.Image im2 = new System.Drawing.Bitmap(srcImage, 300, 300);
                        im2.Save(fw, System.Drawing.Imaging.ImageFormat.Jpeg);
                        im2.Dispose();
                        srcImage.Dispose();
                        fw.Close();
                    }
                Program.DoDebug(" - now add from file");
                t.AddArtworkFromFile(tbc);
                Program.DoDebug(" - added ok");
                if (System.IO.File.Exists(tbc))
                    System.IO.File.Delete(tbc);
            }
        }

        /// <summary>
        /// Leaves jukebox full screen before saving, so the window bounds written by
        /// SaveWindowSettings are those of the normal window.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (JukeboxMode) exitFullScreen();
            SaveWindowSettings();
            SaveFavourites();

            Program.DoDebug("Session Ended");
        }

        /// <summary>
        /// Persists layout and view choices as strings under
        /// HKEY_CURRENT_USER\Software\iTunesAlbumBrowser. The window counts as maximized when its
        /// size equals the screen's working area; in that case Width, Height, X and Y are not
        /// written, so the last normal bounds stay in the registry.
        /// </summary>
        private void SaveWindowSettings()
        {
            #region Save Window Settings
            string appstate;
            if (this.Size == Screen.GetWorkingArea(this).Size)
                appstate = "Maximized";
            else
                appstate = "Normal";
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "WindowState", appstate);
            if (appstate != "Maximized")
            {
                Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Width", this.Width.ToString());
                Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Height", this.Height.ToString());
                Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "X", this.Location.X.ToString());
                Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Y", this.Location.Y.ToString());
            }
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "NPWidth", detailMainPanel.Width.ToString());
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "PlaylistHeight", playlistPanel.Height.ToString());

            if (rbCover.Checked)
                Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Display", "Cover");
            else
                Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Display", "Spine");

            // If no view button is checked, Arrange is not written and keeps its previous value.
            if (rbAlbumView.Checked)
                Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Arrange", "Album");
            else
                if (rbArtistView.Checked)
                    Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Arrange", "Artist");
                else if (rbGenreView.Checked)
                    Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Arrange", "Genre");

            // Year is the fallback for Sort when none of the other sort buttons is checked.
            if (rbAlbum.Checked)
                Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Sort", "Album");
            else
                if (rbArtist.Checked)
                    Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Sort", "Artist");
                else
                    if (rbDate.Checked)
                        Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Sort", "Date");
                    else if (rbRanking.Checked)
                        Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Sort", "Ranking");
                    else if (rbTracks.Checked)
                        Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Sort", "Tracks");
                    else if (rbPlays.Checked)
                        Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Sort", "Plays");
                    else
                        Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Sort", "Year");
            if (rbLarge.Checked)
                Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Size", "Large");
            else
                if (rbSmall.Checked)
                    Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Size", "Small");
                else
                    if (rbMinimal.Checked)
                        Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Size", "Minimal");
                    else Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Size", "Medium");
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Theme", FlavourWinLib.Flavour.FlavourDesc);
            #endregion
        }

        /// <summary>
        /// Moves forward by a page of albums, or to the next shortcut group when paging by
        /// shortcut.
        /// </summary>
        private void nextPage_Click(object sender, EventArgs e)
        {
            if (!shortcutPaged)
                goNextPage();
            else
                ShowPageForShortcut(currentShortcutNumber + 1);
        }


        private void prevPage_Click(object sender, EventArgs e)
        {
            if (!shortcutPaged)
                goPrevPage();
            else
                ShowPageForShortcut(currentShortcutNumber - 1);
        }
        /// <summary>
        /// currentAlbum is the 1-based index of the first album shown, and going back a pageful is
        /// clamped at 1: with pageful 20 and currentAlbum 15 the result is 1 rather than -5.
        /// </summary>
        void goPrevPage()
        {
            int p = currentAlbum - pageful;
            if (p < 1) p = 1;
            ShowPage(p);
        }

        /// <summary>
        /// Going forward is clamped at the last album's index: with 45 albums, pageful 20 and
        /// currentAlbum 41, 61 is cut to 45.
        /// </summary>
        void goNextPage()
        {
            int p = currentAlbum + pageful;
            if (p > bufferedAlbumControls.Count) p = bufferedAlbumControls.Count;
            ShowPage(p);
        }
        /// <summary>
        /// Arrow keys and Page Up/Down page through albums; F1 to F5 set the now-playing track's
        /// score to 1 to 5, but only while a track is playing.
        /// </summary>
        private void Form1_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Right || e.KeyCode == Keys.Next) goNextPage();
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Left || e.KeyCode == Keys.Prior) goPrevPage();
            if (nowPlayingTrack != null)
            {
                if (e.KeyCode == Keys.F1) ChangeNowPlayingScore(1);
                if (e.KeyCode == Keys.F2) ChangeNowPlayingScore(2);
                if (e.KeyCode == Keys.F3) ChangeNowPlayingScore(3);
                if (e.KeyCode == Keys.F4) ChangeNowPlayingScore(4);
                if (e.KeyCode == Keys.F5) ChangeNowPlayingScore(5);
            }
        }

        /// <summary>
        /// Reacts only to window state changes such as maximize or restore, which do not raise
        /// ResizeEnd; the page is redrawn from the same first album or shortcut so the layout fits
        /// the new size.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            if (this.WindowState != lastWS)
            {
                Program.DoDebug("Resize (on windowstate change)");
                if (pagedPanelInner != null)
                {
                    if (shortcutPaged)
                        ShowPageForShortcut(currentShortcutNumber);
                    else ShowPage(currentAlbum);
                }
                lastWS = this.WindowState;
            }
        }

        /// <summary>
        /// Redraws after a drag-resize ends, only when the size really changed; comparing with
        /// lastSize filters out plain moves, which also raise ResizeEnd.
        /// </summary>
        private void Form1_ResizeEnd(object sender, EventArgs e)
        {
            if (this.Size != lastSize)
            {
                Program.DoDebug("End of Resize");
                if (pagedPanelInner != null)
                {
                    if (shortcutPaged)
                        ShowPageForShortcut(currentShortcutNumber);
                    else ShowPage(currentAlbum);
                }
                lastSize = this.Size;
            }
        }

        /// <summary>
        /// The splitter changes the space left for the album panel, so the current page is laid out
        /// again.
        /// </summary>
        private void splitter1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (pagedPanelInner != null)
            {
                if (shortcutPaged)
                    ShowPageForShortcut(currentShortcutNumber);
                else ShowPage(currentAlbum);

                this.detailInnerPanel.Refresh();
            }
        }

        /// <summary>
        /// Wheel notches over the album panel are gathered into scrollPages until 400 ms pass with
        /// no new notch, then endOfClicks_Tick shows the result. Delta is 120 per notch and
        /// negative when scrolling down, so i is +1 per notch down and -1 per notch up.
        /// </summary>
        private void Form1_MouseWheel(object sender, MouseEventArgs e)
        {
            if (FullScreenNP) return;

            Rectangle bounds = this.pagedPanel.Bounds;
            bounds.Offset(this.pagedPanel.Parent.Location);
            // Wheel input with the pointer outside the panel, in form client coordinates, is
            // ignored.
            if (!bounds.Contains(this.PointToClient(Cursor.Position)))
            {
                return;
            }
            int i = -e.Delta / 120;
            if (endOfClicks == null || !endOfClicks.Enabled)
            {
                // Start of two or more clicks
                endOfClicks = new System.Windows.Forms.Timer();
                endOfClicks.Interval = 400;
                endOfClicks.Start();
                endOfClicks.Tick += new EventHandler(endOfClicks_Tick);
                scrollPages = i;
                Program.DoDebug("== Start of clicks " + scrollPages);
            }
            else
            {
                // Restarting the timer extends the wait, so a fast run of notches ends in a single
                // page change.
                endOfClicks.Stop();
                endOfClicks.Start();
                scrollPages += i;
                Program.DoDebug("== Another click " + scrollPages);
            }
            // With PagePerClick each notch moves a whole page, clamped to 1..maxPages, and the
            // title previews the target: currentPage 3 and three notches down give page 6.
            // Otherwise only the latest notch counts.
            if (PagePerClick)
            {
                newPage = currentPage + scrollPages;
                if (newPage < 1) newPage = 1;
                else
                    if (newPage > maxPages) newPage = maxPages;
                pageTitle.Text = "Page " + newPage + " of " + maxPages;
            }
            else
                newPage = currentPage + i;
        }

        /// <summary>
        /// Turns the target page into its first album index: page 3 with pageful 20 gives 3*20-20+1
        /// = 41. If the pointer has left the panel the tick returns before stopping the timer, so
        /// it fires again and applies the change once the pointer is back.
        /// </summary>
        void endOfClicks_Tick(object sender, EventArgs e)
        {
            if (FullScreenNP) return;

            Rectangle bounds = this.pagedPanel.Bounds;
            bounds.Offset(this.pagedPanel.Parent.Location);
            if (!bounds.Contains(this.PointToClient(Cursor.Position)))
            {
                return;
            }
            endOfClicks.Stop();
            endOfClicks.Enabled = false;
            ShowPage(newPage * pageful - pageful + 1);
            scrollPages = 0;
        }


        /// <summary>
        /// Each view button sets playlistType, adjusts the sort buttons allowed for that view and
        /// redraws; the work runs only for the button becoming checked, not for the one losing its
        /// check.
        /// </summary>
        private void rbAlbumView_CheckedChanged(object sender, EventArgs e)
        {
            if (rbAlbumView.Checked)
            {
                playlistType = Playlist.PlaylistClass.Album;
                setOrderBy(false);
                PlotAlbums();
            }
        }

        private void rbArtistView_CheckedChanged(object sender, EventArgs e)
        {
            if (rbArtistView.Checked)
            {
                playlistType = Playlist.PlaylistClass.Artist;
                setOrderBy(false);
                PlotAlbums();
            }
        }
        private void rbGenreView_CheckedChanged(object sender, EventArgs e)
        {
            if (rbGenreView.Checked)
            {
                playlistType = Playlist.PlaylistClass.Genre;
                setOrderBy(false);
                PlotAlbums();
            }
        }

        /// <summary>
        /// Enables the sort buttons that apply to playlistType and moves the sort choice off any
        /// button now disabled; turnOn also checks the matching view button. Example: switching to
        /// Genre view while sorted by Year selects the album button, relabelled Genre.
        /// </summary>
        private void setOrderBy(bool turnOn)
        {
            if (playlistType == Playlist.PlaylistClass.Album)
            {
                if (turnOn) rbAlbumView.Checked = true;
                rbAlbum.Text = "Album";
                rbArtist.Enabled = true;
                rbAlbum.Enabled = true;
                rbYear.Enabled = true;
            }
            else if (playlistType == Playlist.PlaylistClass.Artist)
            {
                if (turnOn) rbArtistView.Checked = true;
                rbAlbum.Enabled = false;
                rbYear.Enabled = false;
                rbArtist.Enabled = true;
                rbAlbum.Text = "Album";
                if ((rbAlbum.Checked || rbYear.Checked))
                    rbArtist.Checked = true;
            }
            else if (playlistType == Playlist.PlaylistClass.Genre)
            {
                if (turnOn) rbGenreView.Checked = true;
                rbAlbum.Enabled = true;
                rbYear.Enabled = false;
                rbArtist.Enabled = false;
                rbAlbum.Text = "Genre";
                if ((rbArtist.Checked || rbYear.Checked))
                    rbAlbum.Checked = true;
            }
        }

        /// <summary>
        /// Sets the shared AlbumControl.atype to Cover and redraws; only the cover button is
        /// handled here.
        /// </summary>
        private void rbCover_CheckedChanged(object sender, EventArgs e)
        {
            if (rbCover.Checked)
            {
                AlbumControl.atype = AlbumControl.AlbumControlType.Cover;
                PlotAlbums();
            }
        }
    }
}
