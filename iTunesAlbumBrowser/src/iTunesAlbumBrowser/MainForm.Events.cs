/*
 * Handles the main form's user events: sort and view radio buttons, the now-playing panel tabs,
 * menu commands, transport buttons and their hover images, the filter box, full-screen mode and an
 * owner-drawn preset list. The sort handlers write the static AlbumControl.asort or atype and then
 * call PlotAlbums, so one setting applies to every album control. The now-playing tabs show one of
 * four panels. The More panel is filled by getMore, which turns an iTunes library search into tabs
 * of an artist's albums and tracks, and clicking a track label plays the IITTrack stored in its
 * Tag. DoCheckTrackCounts is a long loop that pumps messages with Application.DoEvents and checks
 * the escaped flag while hotKey is subscribed to KeyDown.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Security;
using System.Security.Permissions;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;

using iTunesLib;
using iTunesLibraryParser;

using CustomControlLibrary;

namespace iTunesAlbumBrowser
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region FORM EVENTS
        private void rbSpine_CheckedChanged(object sender, System.EventArgs e)
        {
            // Acts only when this button has become checked, so the event raised when it is
            // unchecked does nothing. The view type is a static field, so it applies to all album
            // controls at once.
            if (rbSpine.Checked)
            {
                AlbumControl.atype = AlbumControl.AlbumControlType.Spine;
                PlotAlbums();
            }
        }

        private void rbRanking_CheckedChanged(object sender, System.EventArgs e)
        {
            // Like the other sort handlers, this acts only on the button that became checked, so
            // switching sorts gives one PlotAlbums call rather than one per button change.
            if (((iTunesRadioButton)sender).Checked)
            {
                // asort is static on AlbumControl, so every album control shares this sort order.
                AlbumControl.asort = AlbumControl.AlbumControlSort.Ranking;
                PlotAlbums();
            }
        }

        private void rbDate_CheckedChanged(object sender, System.EventArgs e)
        {
            if (((iTunesRadioButton)sender).Checked)
            {
                AlbumControl.asort = AlbumControl.AlbumControlSort.Date;
                PlotAlbums();
            }
        }

        private void rbArtist_CheckedChanged(object sender, System.EventArgs e)
        {
            if (((iTunesRadioButton)sender).Checked)
            {
                AlbumControl.asort = AlbumControl.AlbumControlSort.Artist;
                PlotAlbums();
            }
        }

        private void rbYear_CheckedChanged(object sender, System.EventArgs e)
        {
            if (((iTunesRadioButton)sender).Checked)
            {
                AlbumControl.asort = AlbumControl.AlbumControlSort.Year;
                PlotAlbums();
            }
        }

        private void rbAlbum_CheckedChanged(object sender, System.EventArgs e)
        {
            if (((iTunesRadioButton)sender).Checked)
            {
                AlbumControl.asort = AlbumControl.AlbumControlSort.Album;
                PlotAlbums();
            }
        }

        private void rbTracks_CheckedChanged(object sender, System.EventArgs e)
        {
            if (((iTunesRadioButton)sender).Checked)
            {
                AlbumControl.asort = AlbumControl.AlbumControlSort.Tracks;
                PlotAlbums();
            }
        }

        private void btnRefresh_Click(object sender, System.EventArgs e)
        {
        }

        private void btnOptions_Click(object sender, System.EventArgs e)
        {
        }


        private void rbSize_CheckedChanged(object sender, System.EventArgs e)
        {
            // Unlike the sort handlers, this calls sizeChange on every change, whether the button
            // was checked or unchecked.
            sizeChange();
        }
        #endregion

        private void myiTunes_OnCOMCallsDisabledEvent(iTunesLib.ITCOMDisabledReason reason)
        {
        }

        private void myiTunes_OnCOMCallsEnabledEvent()
        {
        }

        private void CoverArt_Resize(object sender, System.EventArgs e)
        {
        }

        private void npCover_CheckedChanged(object sender, System.EventArgs e)
        {
            if (((iTunesRadioButton)sender).Checked)
            {
                // Each of the four tab handlers docks its own panel to fill the area, shows it and
                // hides the other three.
                detailPanel.Dock = DockStyle.Fill;
                detailPanel.Visible = true;
                lyricsPanel.Visible = false;
                morePanel.Visible = false;
                reviewsPanel.Visible = false;
            }
        }

        private void npLyrics_CheckedChanged(object sender, System.EventArgs e)
        {
            if (((iTunesRadioButton)sender).Checked)
            {
                lyricsPanel.Dock = DockStyle.Fill;
                detailPanel.Visible = false;
                lyricsPanel.Visible = true;
                morePanel.Visible = false;
                reviewsPanel.Visible = false;
            }
        }

        private void npReviews_CheckedChanged(object sender, System.EventArgs e)
        {
            if (((iTunesRadioButton)sender).Checked)
            {
                reviewsPanel.Dock = DockStyle.Fill;
                detailPanel.Visible = false;
                lyricsPanel.Visible = false;
                morePanel.Visible = false;
                reviewsPanel.Visible = true;
            }
        }

        private void npMore_CheckedChanged(object sender, System.EventArgs e)
        {
            if (((iTunesRadioButton)sender).Checked)
            {
                // morePanel is made visible before getMore runs, because getMore returns at once
                // while the panel is hidden.
                morePanel.Dock = DockStyle.Fill;
                detailPanel.Visible = false;
                lyricsPanel.Visible = false;
                morePanel.Visible = true;
                reviewsPanel.Visible = false;
                getMore(txt_artist.Text, txt_album.Text);
            }
        }

        private void npInnerPanel_Paint(object sender, PaintEventArgs e)
        {
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (mainPlaylist != null)
            {
                // The form is hidden and pending messages are processed so the hidden state takes
                // effect before mainPlaylist.DoClose runs.
                this.Hide();
                Application.DoEvents();
                mainPlaylist.DoClose();
            }
            // Leaves the close uncancelled, so the form always closes after the playlist has been
            // closed.
            e.Cancel = false;
        }

        private void AbortNowPlayingThread()
        {
            try
            {
                if (nowplayingThread != null)
                {
                    // Only a thread that is still running is aborted, and Join then blocks until
                    // it has actually ended. Any exception from these steps is caught and written
                    // to the console.
                    if (nowplayingThread.IsAlive)
                    {
                        Console.WriteLine("***AbortNowPlayingThread***");
                        nowplayingThread.Abort();
                        nowplayingThread.Join();
                        Console.WriteLine("Aborted NP Thread");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("EXCEPTION KILLING NP THREAD: " + ex.Message + " \n " + ex.StackTrace);
            }
        }

        private void refreshToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Every existing album control is disposed before the table is replaced, so no old
            // control outlives the rebuild. The library is then parsed again before PlotAlbums
            // draws the new set.
            foreach (DictionaryEntry f in allAlbumControls)
            {
                AlbumControl ac = (AlbumControl)f.Value;
                ac.Dispose();
            }
            allAlbumControls = new Hashtable();
            parseXml();
            PlotAlbums();
        }

        private void preferencesToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            Options f = new Options();
            // Captured before the dialog so a change to the star threshold can be detected
            // afterwards.
            int oldMinStars = ArtistMinStars;

            DialogResult dr = f.ShowDialog();
            // The Options dialog's DialogResult selects an action: Retry organises, Yes checks, No
            // checks track counts, Ignore synchronises, and Cancel does nothing. Any other result,
            // OK and Abort included, reloads the options and replots.
            if (dr == DialogResult.Retry)
            {
                DoOrganise(true);
            }
            else if (dr == DialogResult.Yes)
            {
                DoCheck(true);
            }
            else if (dr == DialogResult.No)
            {
                DoCheckTrackCounts();
            }
            else if (dr == DialogResult.Ignore)
            {
                DoSynch();
            }
            else if (dr == DialogResult.Cancel)
            {}
            else
            {
                GetOptions();
                if (dr == DialogResult.Abort)
                {
                    // Abort means the same as OK, but it also fetches covers before replotting.
                    GetCoversNow();
                }
                // The library is parsed again only when GetOptions changed ArtistMinStars. Other
                // option changes only need a replot.
                if (ArtistMinStars != oldMinStars)
                {
                    parseXml();
                }
                PlotAlbums();
            }
        }

        private void DoCheckTrackCounts()
        {
            Cursor.Current = Cursors.WaitCursor;
            ShowMsg("Checking Track Counts ...");
            // Refresh and DoEvents paint the wait cursor and message before the loop below takes
            // over the UI thread.
            this.Refresh();
            Application.DoEvents();

            progress.Visible = true;
            progress.Value = 0;

            // Only album playlists are checked, sorted by name. AlbumMinTracks is passed through
            // to the library parser.
            Playlist[] pall = lp.PlaylistsSortedBy(Playlist.PlaylistClass.Album, LibraryParser.SortByColumn.Name, AlbumMinTracks);

            progress.Maximum = pall.Length;
            int changed_count = 0;
            int count = 0;
            int trackCount = 0;

            // hotKey is attached for the length of the loop. escaped is reset first so an earlier
            // ESC does not end this run at once.
            this.KeyDown += new KeyEventHandler(hotKey);
            escaped = false;
            string review;
            string details;
            ArtworkManager am = new ArtworkManager();
            ShowMsg("Checking Track Counts (press ESC to abort) ... ");
            foreach (Playlist p in pall)
            {
                // The flag is tested at the start of each album. The DoEvents call below lets key
                // presses be handled between albums.
                if (escaped)
                {
                    break;
                }
                Application.DoEvents();
                am.GetExtraInfo(p.Artist, p.Name, out review, out details, out trackCount);
                // A prompt appears only when artist and album name are both non-empty and the
                // looked-up count is larger than the album's AbsoluteMaxTracks. For example, a
                // maximum of 10 and a lookup of 12 asks to change the count to 12. A lookup of 10
                // or less is skipped silently.
                if (p.Artist != "" && p.Name != "" && trackCount > p.AbsoluteMaxTracks)
                {
                    DialogResult g = MessageBox.Show("Change the album track count for " + p.Artist + "/" + p.Name + " to " + trackCount.ToString() + "?", "System Detected Album Track Count", MessageBoxButtons.YesNo);
                    if (g == DialogResult.Yes)
                    {
                        p.SetAlbumTrackCount(trackCount);
                        ShowMsg("NOTICE: Set Total Track Count for this Album to " + trackCount.ToString());
                        changed_count++;
                    }
                }
                // Pre-incremented, so after the last album the bar equals Maximum.
                progress.Value = ++count;
            }
            // Removing a new delegate instance works because C# delegate removal matches on target
            // and method. The handler is detached whether the loop finished or was escaped.
            this.KeyDown -= new KeyEventHandler(hotKey);
            progress.Visible = false;

            Cursor.Current = Cursors.Default;
            ShowMsg("Finished. Changed Track Counts for " + changed_count.ToString() + " Albums.");
        }

        private void exitToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Close raises FormClosing, where the main playlist is shut down.
            Close();
        }

        private void aboutToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // The last line of the box depends on the build: beta builds show their expiry date,
            // and other builds say whether they are licensed or a trial.
            MessageBox.Show("iTunes Album Browser                  \n\nVersion " + Program.Version + "\n\n(c) {albumbrowser.example}, 2005-2007\n\n" +
                (Program.Beta ? "Beta Version, expires " + Program.betaExpiry.ToLongDateString() :
                  Program.Licenced ? "Licensed version" : "Trial Version"), "Help/About");
        }


        #region size changes
        private void rbSmall_Click(object sender, System.EventArgs e)
        {
            // Each size handler sets its own button and clears the other three explicitly, then
            // calls sizeChange.
            rbMedium.Checked = false;
            rbLarge.Checked = false;
            rbSmall.Checked = true;
            rbMinimal.Checked = false;
            sizeChange();
        }

        private void rbMedium_Click(object sender, System.EventArgs e)
        {
            rbMedium.Checked = true;
            rbLarge.Checked = false;
            rbSmall.Checked = false;
            rbMinimal.Checked = false;
            sizeChange();
        }

        private void rbLarge_Click(object sender, System.EventArgs e)
        {
            rbMedium.Checked = false;
            rbLarge.Checked = true;
            rbSmall.Checked = false;
            rbMinimal.Checked = false;
            sizeChange();
        }
        #endregion

        private void webToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            string target = @"http://albumbrowser.example/index.html";
            // On .NET Framework, Process.Start with a web address opens it through the shell's
            // default handler.
            System.Diagnostics.Process.Start(target);
        }

        private void npCoverPanel_Paint(object sender, PaintEventArgs e)
        {
        }

        private void panel1_Resize(object sender, EventArgs e)
        {
            // Makes the inner cover panel square, matching its height to its width.
            coverPanelInner.Height = coverPanelInner.Width;
            // CoverArt is placed and sized as fixed fractions of coverPB. Multiplying before
            // dividing keeps integer precision. For a 454 by 362 coverPB, the location is (47, 12)
            // and the size is 381 by 326, since 362*359/398 truncates to 326.
            CoverArt.Location = new System.Drawing.Point(coverPB.Width * 47 / 454, coverPB.Height * 12 / 362);
            CoverArt.Size = new System.Drawing.Size(coverPB.Width * 381 / 454, coverPB.Height * 359 / 398);
            // Keeps CoverArt drawn above the overlapping coverPB.
            CoverArt.BringToFront();
        }
        #region LOOK
        private void prev_Click(object sender, EventArgs e)
        {
            try
            {
                // Previous goes to iTunes directly, while next below goes through mainPlaylist. In
                // both, an exception is swallowed and leaves the UI unchanged.
                myiTunes.PreviousTrack();
            }
            catch { }
        }

        private void next_Click(object sender, EventArgs e)
        {
            try
            {
                mainPlaylist.NextTrack();
            }
            catch { }
        }

        private void play_Click(object sender, EventArgs e)
        {
            try
            {
                // When iTunes is stopped with no current track, the main playlist is started.
                // Otherwise the player toggles between play and pause.
                if (myiTunes.PlayerState == ITPlayerState.ITPlayerStateStopped && myiTunes.CurrentTrack == null)
                {
                    mainPlaylist.Play();
                }
                else
                {
                    myiTunes.PlayPause();
                }

                // The state is read again after the command so the button shows Image2 while
                // playing and iPlay otherwise.
                if (myiTunes.PlayerState == ITPlayerState.ITPlayerStatePlaying)
                {
                    play.Image = play.Image2;
                }
                else
                {
                    play.Image = iPlay;
                }
            }
            catch { }
        }

        private void eq_MouseEnter(object sender, EventArgs e)
        {
            eq.Image = eq.Image2;
        }

        private void eq_MouseLeave(object sender, EventArgs e)
        {
            eq.Image = iEq;
        }

        private void play_MouseEnter(object sender, EventArgs e)
        {
            // The hover image depends on the player state: BackgroundImage3 while playing,
            // BackgroundImage2 otherwise. MouseLeave restores the matching non-hover image.
            if (myiTunes.PlayerState == ITPlayerState.ITPlayerStatePlaying)
            {
                play.Image = play.BackgroundImage3;
            }
            else
            {
                play.Image = play.BackgroundImage2;
            }
        }

        private void play_MouseLeave(object sender, EventArgs e)
        {
            if (myiTunes.PlayerState == ITPlayerState.ITPlayerStatePlaying)
            {
                play.Image = play.Image2;
            }
            else
            {
                play.Image = iPlay;
            }
        }

        private void setPlayImage()
        {
            // Swaps only between the two non-hover images, so a hover image set by play_MouseEnter
            // is left in place until the mouse leaves.
            if (myiTunes.PlayerState == ITPlayerState.ITPlayerStatePlaying)
            {
                if (play.Image == iPlay)
                {
                    play.Image = play.Image2;
                }
            }
            else
            {
                if (play.Image == play.Image2)
                {
                    play.Image = iPlay;
                }
            }
        }

        private void next_MouseEnter(object sender, EventArgs e)
        {
            next.Image = next.Image2;
        }

        private void next_MouseLeave(object sender, EventArgs e)
        {
            next.Image = iFf;
        }

        private void viz_Click(object sender, EventArgs e)
        {
            // Does nothing while screenConfig is active. Otherwise the form is minimised and
            // iTunes is switched to full-screen visuals.
            if (!screenConfig.isActive)
            {
                this.WindowState = FormWindowState.Minimized;
                myiTunes.FullScreenVisuals = true;
                myiTunes.VisualsEnabled = true;
            }
        }

        private void viz_MouseEnter(object sender, EventArgs e)
        {
            viz.Image = viz.Image2;
        }

        private void viz_MouseLeave(object sender, EventArgs e)
        {
            viz.Image = iViz;
        }

        private void rbPlays_CheckedChanged(object sender, EventArgs e)
        {
            if (((iTunesRadioButton)sender).Checked)
            {
                AlbumControl.asort = AlbumControl.AlbumControlSort.Plays;
                PlotAlbums();
            }
        }
        #endregion

        private void getMore(string artist, string album)
        {
            // Returns when the More panel is hidden, so the library is searched only while it is
            // shown.
            if (!morePanel.Visible)
            {
                return;
            }
            try
            {
                // Disposing a page also takes it out of the control, with its labels and pictures.
                while (albums.TabPages.Count > 0)
                    albums.TabPages[0].Dispose();
                // Maps each tab name to a SortedList of tracks keyed by display text. The "<All>"
                // entry collects every matching track, and the other entries hold one album each.
                SortedList artists = new SortedList();


                // Nothing is built for a null or empty artist, for "Various Artists" or for
                // "Genre:". The tabs stay cleared.
                if (artist != null && artist != "Various Artists" && artist != "" && artist != "Genre:")
                {
                    SortedList albumsbyArtist;
                    SortedList tracksbyArtist = new SortedList();
                    artists.Add("<All>", tracksbyArtist);

                    //search library for this Artist
                    IITTrackCollection coll = myiTunes.LibraryPlaylist.Search(artist, ITPlaylistSearchField.ITPlaylistSearchFieldArtists);

                    if (coll != null)
                    {
                        Program.DoDebug("Got " + coll.Count.ToString() + " songs by [" + artist + "]");
                        foreach (IITTrack t in coll)
                        {
                            Program.DoDebug(". " + t.Artist + "/" + t.Album + "/" + t.Name);
                            // The library search can return tracks whose artist is not an exact
                            // match, so only case-insensitive exact matches are kept.
                            if (t.Artist.ToUpper() == artist.ToUpper())
                            {
                                string trackno = "";
                                string albumName;
                                if (t.Album == null || t.Album == "")
                                {
                                    albumName = "(No Album)";
                                }
                                else
                                {
                                    albumName = t.Album;
                                    // Multi-disc albums get a disc and track prefix, for example
                                    // disc 2 of 2, track 5 gives "[2/05] ". Single-disc tracks get
                                    // "[05] ". Track number 0, or a track without an album, gets
                                    // no prefix.
                                    if (t.DiscNumber != 0 && t.DiscCount > 1)
                                    {
                                        trackno = "[" + t.DiscNumber.ToString() + "/" + t.TrackNumber.ToString("00") + "] ";
                                    }
                                    else if (t.TrackNumber != 0)
                                    {
                                        trackno = "[" + t.TrackNumber.ToString("00") + "] ";
                                    }
                                }
                                if (!artists.ContainsKey(albumName))
                                {
                                    albumsbyArtist = new SortedList();
                                    artists.Add(albumName, albumsbyArtist);
                                }
                                else
                                {
                                    albumsbyArtist = (SortedList)artists[albumName];
                                }
                                // The artist's name and " - " are removed from the track title
                                // before it is used as a key.
                                string s = t.Name.Replace(t.Artist + " - ", "");
                                // Within an album, a second track with the same prefix and title
                                // is dropped.
                                if (!albumsbyArtist.Contains(trackno + s))
                                {
                                    albumsbyArtist.Add(trackno + s, t);
                                }
                                // In "<All>" the key has no prefix. A second track with the same
                                // title is added as "title [DUPLICATE]", and any further copies
                                // are dropped.
                                if (!tracksbyArtist.Contains(s))
                                {
                                    tracksbyArtist.Add(s, t);
                                }
                                else
                                {
                                    if (!tracksbyArtist.Contains(s + " [DUPLICATE]"))
                                    {
                                        tracksbyArtist.Add(s + " [DUPLICATE]", t);
                                    }
                                }
                            }
                        }

                        ArtworkManager extrainfo = new ArtworkManager();
                        Color mcol = Color.Blue;


                        int count = 0;
                        TabControl tc = null;
                        TabPage tPage = null;
                        foreach (DictionaryEntry de in artists)
                        {
                            // count is the 1-based position of this entry in the sorted list and
                            // drives the grouping below.
                            count++;
                            int starty = 7;
                            string albumName = de.Key.ToString();
                            SortedList tracks = (SortedList)de.Value;

                            TabPage tp = new TabPage();

                            mcol = Color.Blue;

                            tp.BackColor = Color.White;
                            tp.Name = albumName;
                            // Names of up to 23 characters are shown whole. Longer ones are cut to
                            // 20 characters plus "...".
                            if (albumName.Length < 24)
                            {
                                tp.Text = albumName;
                            }
                            else
                            {
                                tp.Text = albumName.Substring(0, 20) + "...";
                            }
                            tp.AutoScroll = true;
                            // With more than 15 entries, albums other than "<All>" are grouped ten
                            // to a nested TabControl on one outer page. A new group starts when
                            // count % 10 is 1. For example, count 11 opens "Tab " + (11+10)/10 =
                            // "Tab 2", titled with the first three letters of that album and " -
                            // ". The album at count 20 then appends its own three letters.
                            if (artists.Count > 15 && albumName != "<All>")
                            {
                                albums.Appearance = TabAppearance.FlatButtons;
                                if (count % 10 == 1 || tc == null)
                                {
                                    tc = new TabControl();
                                    tc.Margin = new Padding(10);
                                    tc.Dock = DockStyle.Fill;
                                    tc.Multiline = true;
                                    tc.SizeMode = TabSizeMode.FillToRight;

                                    tPage = new TabPage();
                                    int tabNumber = (count + 10) / 10;
                                    tPage.Name = "Tab " + tabNumber.ToString();
                                    // PadRight(3) keeps Substring(0, 3) from throwing on names
                                    // shorter than three characters.
                                    tPage.Text = albumName.PadRight(3).Substring(0, 3) + " - ";
                                    albums.TabPages.Add(tPage);
                                    tPage.Controls.Add(tc);
                                }
                                else if (count % 10 == 0)
                                {
                                    tPage.Text += albumName.PadRight(3).Substring(0, 3);
                                }

                                tc.TabPages.Add(tp);
                            }
                            else
                            {
                                albums.TabPages.Add(tp);
                            }
                            // Selected once added: a page that is not yet in the control cannot
                            // be selected.
                            if (albumName == album)
                            {
                                albums.SelectedTab = tp;
                            }

                            // Real albums get a 50 by 50 cover and a title label, and their track
                            // list starts at y 63 below them. "<All>" and "(No Album)" start at y
                            // 7.
                            if (albumName != "(No Album)" && albumName != "<All>")
                            {
                                PictureBox pb = new PictureBox();
                                pb.Size = new Size(50, 50);
                                pb.SizeMode = PictureBoxSizeMode.Normal;
                                // The cover is looked up by artist and album, then by album alone,
                                // and the blank CD resource is used when both give nothing.
                                Image img = extrainfo.GetCover(artist, albumName, false, false);
                                if (img != null)
                                {
                                    pb.Image = Imaging.GenerateThumbnail(img, pb.Size);
                                }
                                if (pb.Image == null)
                                {
                                    img = extrainfo.GetCover("", albumName, false, false);
                                    if (img != null)
                                    {
                                        pb.Image = Imaging.GenerateThumbnail(img, pb.Size);
                                    }
                                }
                                if (pb.Image == null)
                                {
                                    pb.Image = Imaging.GenerateThumbnail(iTunesAlbumBrowser.Properties.Resources.blankcd, pb.Size);
                                }
                                pb.Location = new Point(5, 5);
                                tp.Controls.Add(pb);

                                Label la = new Label();
                                // labelText is attached before Text is set, so it also handles the
                                // initial text.
                                la.TextChanged += new EventHandler(labelText);
                                la.Text = albumName;
                                la.Font = new Font("Verdana", 10.0f);
                                la.ForeColor = Color.CadetBlue;
                                la.BackColor = Color.Transparent;
                                la.AutoSize = true;
                                // Puts the title right of the 50-pixel cover: x is 5 + 50 + 5 = 60
                                // and y is 40.
                                la.Location = new Point(5 + 50 + 5, 5 + 25 + 10);
                                tp.Controls.Add(la);
                                starty = 63;
                            }
                            foreach (DictionaryEntry track in tracks)
                            {
                                try
                                {
                                    IITTrack t = (IITTrack)track.Value;
                                    Label l = new Label();
                                    l.TextChanged += new EventHandler(labelText);
                                    l.Text = track.Key.ToString();
                                    l.AutoSize = true;
                                    l.ForeColor = mcol;
                                    l.BackColor = Color.Transparent;
                                    l.Location = new Point(2, starty);
                                    l.MouseClick += new MouseEventHandler(ll_MouseClick);
                                    l.MouseEnter += new EventHandler(ll_MouseEnter);
                                    l.MouseLeave += new EventHandler(ll_MouseLeave);
                                    l.Cursor = Cursors.Hand;
                                    // The track is kept in Tag. ll_MouseClick reads it back from
                                    // there to play it.
                                    l.Tag = t;
                                    tp.Controls.Add(l);

                                    //stars
                                    Label ls = new Label();
                                    // One star for each 20 rating points, plus ½ when the
                                    // remainder is 10. For example, a rating of 70 gives "***½".
                                    ls.Text = new String('*', t.Rating / 20);
                                    if (t.Rating % 20 == 10)
                                    {
                                        ls.Text += "½";
                                    }
                                    ls.Font = new Font("Courier New", 10.0f, FontStyle.Bold);
                                    ls.AutoSize = true;
                                    // Placed just right of the track label and one pixel higher.
                                    ls.Location = new Point(l.Right + 3, l.Top - 1);
                                    ls.ForeColor = Color.Gold;
                                    ls.BackColor = Color.Transparent;
                                    tp.Controls.Add(ls);

                                    // The row step is 16 pixels scaled by Dpi. At 144 Dpi it is
                                    // 24.
                                    starty += (int)(16.0f * (Dpi / 96.0f));
                                }
                                catch { }
                            }
                        }
                    }
                    else
                    {
                        Program.DoDebug("Got NO songs by [" + artist + "]");
                    }
                }
            }
            catch (Exception ex)
            {
                Program.DoDebug("Exception in getMore: " + ex.Message);
                Program.DoDebug(ex.StackTrace);
            }
        }

        private void ll_MouseLeave(object sender, EventArgs e)
        {
            // Labels directly on a tab page return to blue, the colour getMore gives track labels.
            // Labels in any other container return to white.
            if (((Label)sender).Parent is TabPage)
            {
                ((Label)sender).ForeColor = Color.Blue;
            }
            else
            {
                ((Label)sender).ForeColor = Color.White;
            }
        }

        private void ll_MouseEnter(object sender, EventArgs e)
        {
            ((Label)sender).ForeColor = Color.LightBlue;
        }

        private void ll_MouseClick(object sender, EventArgs e)
        {
            // The track comes from the label's Tag, which getMore set.
            IITTrack t = (IITTrack)((Label)sender).Tag;
            try
            {
                ((Label)sender).ForeColor = Color.DarkMagenta;
                // Exact comparison: Ctrl alone or Shift alone calls playTrack with false, and any
                // other modifier combination calls it with true.
                if (ModifierKeys == Keys.Control || ModifierKeys == Keys.Shift)
                {
                    //add track to end of playlist
                    playTrack(t, false);
                }
                else
                {
                    //replace playlist
                    playTrack(t, true);
                }
            }
            catch
            {
            }
        }

        private void elTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                elCount++;
                // Lyrics are fetched only while the box is empty or shows the placeholder. If the
                // box already has text, the timer is stopped.
                if (txtLyrics.Text == "" || txtLyrics.Text == "[Click and create lyrics]")
                {
                    txtLyrics.Text = GetEvilLyrics(txt_artist.Text, txt_song.Text);
                    // After a fetch, the timer stops only when npLyrics is enabled. Otherwise it
                    // keeps trying on later ticks.
                    if (npLyrics.Enabled)
                    {
                        elTimer.Stop();
                    }
                }
                else
                {
                    elTimer.Stop();
                }
                // The third tick stops the timer whatever the lyrics box contains.
                if (elCount >= 3)
                {
                    elTimer.Stop();
                }
            }
            catch { }
        }

        private void filterPresets_SelectedIndexChanged(object sender, EventArgs e)
        {
            Program.DoDebug("filterPresets_SelectedIndexChanged");
        }

        private void filterPresets_DropDown(object sender, EventArgs e)
        {
            Program.DoDebug("filterPresets_DropDown");
        }

        private void filterPresets_DropDownClosed(object sender, EventArgs e)
        {
            Program.DoDebug("filterPresets_DropDownClosed");
        }

        private void filterText_TextChanged(object sender, EventArgs e)
        {
            // Any edit clears FilterPlaylistName. The icon shows iFilter for an empty box and
            // Image2 otherwise.
            FilterPlaylistName = "";
            if (filterText.Text == "")
            {
                filterR.Image = iFilter;
            }
            else
            {
                filterR.Image = filterR.Image2;
            }
        }

        private void filterText_Validated(object sender, EventArgs e)
        {
            Program.DoDebug("filterText_Validated [" + beforeText + "] > [" + filterText.Text + "]");
            // beforeText holds the text from the previous validation, so leaving the box unchanged
            // does not replot. A new filter restarts at album 1.
            if (filterText.Text != beforeText)
            {
                //we need to re-filter
                currentAlbum = 1;
                PlotAlbums();
            }
            beforeText = filterText.Text;
        }

        private void jukeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            enterFullScreen();
        }

        private void enterFullScreen()
        {
            // hotKey stays attached for as long as jukebox mode lasts, and exitFullScreen detaches
            // it.
            this.KeyDown += new KeyEventHandler(hotKey);
            // The window bounds are saved before they are overwritten, so exitFullScreen can
            // restore them with GetWindowSettings.
            SaveWindowSettings();
            JukeboxMode = true;
            mainMenu.Visible = false;
            max.Visible = false;
            min.Visible = false;
            fullscreen.Visible = false;
            closeAll.Image = closeAll.Image2;
            toolTip1.SetToolTip(closeAll, "Exit Fullscreen Mode");
            // Set to Normal first so the explicit Location and Size below take effect rather than
            // a maximised or minimised state.
            this.WindowState = FormWindowState.Normal;
            statusStrip1.SizingGrip = false;
            // Uses the bounds of the whole screen the form is on, then shows the current page
            // again at the new size.
            Rectangle r = Screen.GetBounds(this);
            this.Location = r.Location;
            this.Size = r.Size;
            ShowPage(currentAlbum);
        }

        private void exitFullScreen()
        {
            // Reverses enterFullScreen step by step, then restores the saved window settings
            // before showing the current page again.
            this.KeyDown -= new KeyEventHandler(hotKey);
            JukeboxMode = false;
            mainMenu.Visible = true;
            max.Visible = true;
            min.Visible = true;
            fullscreen.Visible = true;
            closeAll.Image = iClose;
            toolTip1.SetToolTip(closeAll,"Exit");
            statusStrip1.SizingGrip = true;            
            GetWindowSettings();
            ShowPage(currentAlbum);
            ShowMsg("");
        }

        private void prevPage_MouseEnter(object sender, EventArgs e)
        {
            // Hover images change only while the button is enabled, so a disabled page button
            // keeps its look.
            if (prevPage.Enabled)
            {
                prevPage.BackgroundImage = prevPage.BackgroundImage2;
            }
        }

        private void prevPage_MouseLeave(object sender, EventArgs e)
        {
            if (prevPage.Enabled)
            {
                prevPage.BackgroundImage = iPP;
            }
        }

        private void nextPage_MouseEnter(object sender, EventArgs e)
        {
            if (nextPage.Enabled)
            {
                nextPage.BackgroundImage = nextPage.BackgroundImage2;
            }
        }

        private void nextPage_MouseLeave(object sender, EventArgs e)
        {
            if (nextPage.Enabled)
            {
                nextPage.BackgroundImage = iNP;
            }
        }

        private void filterPresets_MouseLeave(object sender, EventArgs e)
        {
        }

        private void filterPresets_DrawItem(object sender, DrawItemEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle r = e.Bounds;
            Font f = ((ComboBox)sender).Font;

            // An index of -1 arrives when there is no item to draw, and nothing is drawn for it.
            if (e.Index >= 0)
            {
                string label = presets.Rows[e.Index]["Label"].ToString();
                StringFormat drawFormat = new StringFormat();
                drawFormat.Alignment = StringAlignment.Near;
                drawFormat.LineAlignment = StringAlignment.Far;
                using (SolidBrush drawBrush = new SolidBrush(Color.Black))
                {
                    // Presets whose Value is "0" are drawn underlined and one point larger. Other
                    // labels use the combo's own font. Text is left-aligned and bottom-aligned in
                    // the item bounds.
                    if (presets.Rows[e.Index]["Value"].ToString() == "0")
                    {
                        Font f1 = new Font(f.FontFamily, f.Size+1.0f, FontStyle.Underline);
                        e.Graphics.DrawString(label, f1, drawBrush, r, drawFormat);
                        // The temporary font and, below, the StringFormat are disposed after
                        // drawing. The brush is disposed by its using block.
                        f1.Dispose();
                    }
                    else
                    {
                        e.Graphics.DrawString(label, f, drawBrush, r, drawFormat);
                    }
                }
                drawFormat.Dispose();
            }
        }
    }
}
