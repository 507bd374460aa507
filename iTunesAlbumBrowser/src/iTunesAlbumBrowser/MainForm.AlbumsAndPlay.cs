/*
 * Lays out album controls on the paged panel and responds to clicks on page links, shortcut links
 * and albums. It also shows album details, saves dropped cover images and queues tracks or albums
 * into the main playlist. Two library-wide passes run over the iTunes library: one copies saved
 * cover files into tracks that have no artwork, and one archives or backs up track files by rating
 * and age. The page and shortcut handlers work out a 1-based inclusive album range and hand it to
 * ShowPage(start, end). The play methods all apply the same play-counter check before adding to
 * mainPlaylist. Form fields such as bufferedAlbumControls, pageful, srcControl and nowPlayingTrack
 * are shared between the handlers, so the context menu's Opening handler must set srcControl
 * before the Play Now and Play Next items read it.
 */
namespace iTunesAlbumBrowser
{
    using System.Threading;
    using System.Linq;
    using System.Xml.Serialization;
    using System.Management;
    using System.Data.SqlClient;
    using System.Net.Mail;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Windows.Forms;
    using System.Net.Sockets;
    using System.Net.NetworkInformation;
    using System.Collections;
    using System.Security.Permissions;

    using CustomControlLibrary;

    using iTunesLib;

    using iTunesLibraryParser;

    using PlaylistLibrary;

    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Places albums startAlbum..endAlbum (1-based, inclusive, indexes into
        /// bufferedAlbumControls) on pagedPanelInner. The grid is sized from the first buffered
        /// control, so all controls are assumed to share its size. Cover mode fills the grid row by
        /// row; the other mode fills it column by column.
        /// </summary>
        private void ShowPage(int startAlbum, int endAlbum)
        {
            // Marks the panel as showing a range rather than the full list; s_MouseClick clears
            // this flag when the "all" link (tag -1) is used.
            shortcutPaged = true;
            // An empty buffer or a reversed range shows "-" as the title and leaves the panel as
            // it was.
            if (bufferedAlbumControls == null || bufferedAlbumControls.Count == 0 || startAlbum > endAlbum)
            {
                this.pageTitle.Text = "-";
                return;
            }

            // Detaches the form's mouse-wheel handler while this layout is shown.
            this.MouseWheel -= this.Form1_MouseWheel;
            firstOffset = new Point(3, 3);
            this.pageLinkPanel.Visible = false;
            this.pageLabel.Visible = false;

            // clear shelf 
            this.pagedPanelInner.Controls.Clear();
            // Layout is suspended after the old controls are cleared so the adds below cause a
            // single layout pass. The early return resumes layout first, so suspend and resume
            // stay paired.
            this.pagedPanelInner.SuspendLayout();
            if (screenConfig.isActive)
            {
                this.pagedPanelInner.ResumeLayout();
                return;
            }
            Program.DoDebug("SHOW PAGE from album " + startAlbum + " to album " + endAlbum + "on panel size " + this.pagedPanelInner.Size);
            this.pageLinkPanel.Controls.Clear();

            // calculate rows and columns
            AlbumControl firstControl = (AlbumControl)bufferedAlbumControls[0];

            // In Cover mode, edge is the gap between controls in both directions; in the other
            // mode the controls touch (edge 0).
            int edge = 0;
            if (AlbumControl.atype == AlbumControl.AlbumControlType.Cover)
            {
                edge = 8;
            }

            // The extra margin goes on the horizontal side in Cover mode and on the vertical side
            // otherwise. It only affects how many rows and columns fit; the vertical start stays
            // at firstOffset.Y (3).
            int HPadding = firstOffset.X;
            int VPadding = firstOffset.Y;

            if (AlbumControl.atype == AlbumControl.AlbumControlType.Cover)
            {
                HPadding = 20;
            }
            else
            {
                VPadding = 20;
            }

            // The number of controls that fit, each counted with its trailing gap. Example in
            // Cover mode: a 600x400 panel with 100x120 controls gives rows=(400+8-3)/128=3 and
            // columns=(600+8-20)/108=5.
            this.rows = (this.pagedPanelInner.Height + edge - VPadding) / (firstControl.Height + edge);
            this.columns = (this.pagedPanelInner.Width + edge - HPadding) / (firstControl.Width + edge);

            // The clamps keep a panel smaller than one control from producing zero, which would
            // cause a division by zero in the next block.
            if (rows == 0)
            {
                rows = 1;
            }

            if (columns == 0)
            {
                columns = 1;
            }

            // add blank offset
            if (AlbumControl.atype == AlbumControl.AlbumControlType.Cover)
            {
                // Cover mode grows rows to about the album count so the grid never runs out of
                // rows and scrolls vertically. With 12 buffered albums, rows=3 and columns=5, rows
                // becomes 12+(2/5)=12. The other mode grows columns in the same way, so it scrolls
                // horizontally.
                rows = bufferedAlbumControls.Count + ((rows - 1) / columns);
            }
            else
            {
                columns = bufferedAlbumControls.Count + ((columns - 1) / rows);
            }

            int offsetNumber = 0;
            int myrow = 0;
            int mycol = 0;
            if (rows == 0)
            {
                rows = 1;
            }

            if (columns == 0)
            {
                columns = 1;
            }

            // pageful is rows*columns after the growth above. l_MouseClick uses it to turn a page
            // number into a starting album.
            this.pageful = rows * columns;

            Program.DoDebug("Rows=" + rows + " Columns=" + columns + " based on control size " + firstControl.Size + " + padding " + edge);

            int VoffSet = edge;
            int HoffSet = edge;

            // add to countainer
            if (AlbumControl.atype == AlbumControl.AlbumControlType.Cover)
            {
                // In Cover mode the leftover width is spread evenly over columns+1 gaps and the
                // first gap becomes the left margin. Example: (600-20-5*100)/6=13, so the first
                // column starts at x=13.
                HoffSet = (this.pagedPanelInner.Width - HPadding - (columns * firstControl.Width)) / (columns + 1);
                firstOffset.X = HoffSet;
            }

            for (int i = startAlbum; i <= endAlbum; i++)
            {
                // i is 1-based, so the control is read at i-1. An endAlbum beyond the buffer count
                // throws here.
                AlbumControl ac = (AlbumControl)bufferedAlbumControls[i - 1];

                offsetNumber = i - startAlbum + 1;
                if (AlbumControl.atype == AlbumControl.AlbumControlType.Cover)
                {
                    // Cover mode fills row by row. With 5 columns, the 7th album on the page gets
                    // row=(6/5)+1=2 and col=7-5=2.
                    myrow = ((offsetNumber - 1) / columns) + 1;
                    mycol = offsetNumber - ((myrow - 1) * columns);
                }
                else
                {
                    // The other mode fills column by column. When fewer albums remain than free
                    // rows in the current column, the rest are pushed down so the last column
                    // lines up with the bottom. With 4 rows and 6 albums, album 5 moves from row 1
                    // to row 3 and album 6 moves from row 2 to row 4.
                    mycol = ((offsetNumber - 1) / rows) + 1;
                    myrow = offsetNumber - ((mycol - 1) * rows);

                    int remainder = rows - myrow;

                    int moreneeded = endAlbum - i;
                    if (moreneeded < remainder)
                    {
                        myrow += remainder - moreneeded;
                    }
                }

                // Each cell is control size plus gap, counted from firstOffset. In the Cover
                // example, row 2 col 2 lands at x=13+113=126 and y=3+128=131.
                Point newLocation = new System.Drawing.Point(firstOffset.X + ((mycol - 1) * (firstControl.Width + HoffSet)), firstOffset.Y + ((myrow - 1) * (firstControl.Height + VoffSet)));
                ac.Location = newLocation;
                Program.DoDebug(". [" + i + "] offset=" + offsetNumber + " row=" + myrow + " col=" + mycol + " loc=" + ac.Location + "=" + newLocation);
                this.pagedPanelInner.Controls.Add(ac);
                Program.DoDebug(". . " + ac.PlayList.Artist + "/" + ac.PlayList.Name + " " + this.pagedPanelInner.Controls.Count);
            }

            this.pagedPanelInner.ResumeLayout();
        }

        /// <summary>
        /// Page-link handler: the link's Tag holds a 1-based page number, which becomes a first
        /// album. Page 3 with pageful 12 gives 3*12-12+1=25. A bad Tag or cast is swallowed
        /// silently.
        /// </summary>
        private void l_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                LinkLabel l = (LinkLabel)sender;
                int startpage = int.Parse(l.Tag.ToString());
                int startAlbum = (startpage * pageful) - pageful + 1;
                this.ShowPage(startAlbum);
                l.LinkVisited = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shortcut-link handler. The Tag holds a starting album number, and -1 means "show
        /// everything". When ShortcutPages is on, the link's position in its parent chooses the
        /// range; when it is off, the Tag value is passed straight to ShowPage. Any exception is
        /// ignored.
        /// </summary>
        private void s_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                LinkLabel l = (LinkLabel)sender;
                int startAlbum = int.Parse(l.Tag.ToString());
                if (this.ShortcutPages && startAlbum != -1)
                {
                    this.ShowPageForShortcut(l.Parent.Controls.GetChildIndex(l, false));
                }
                else if (this.ShortcutPages && startAlbum == -1)
                {
                    shortcutPaged = false;
                    this.ShowPage(1, false);
                }
                else
                {
                    this.ShowPage(startAlbum, true);
                }

                l.LinkVisited = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the albums belonging to the shortcut link at position ind in linkPanel. The range
        /// runs from this link's Tag to one before the next link's Tag.
        /// </summary>
        private void ShowPageForShortcut(int ind)
        {
            LinkLabel l = (LinkLabel)this.linkPanel.Controls[ind];

            int startAlbum = int.Parse(l.Tag.ToString());

            int endAlbum = bufferedAlbumControls.Count;
            // Only links below Count-2 take their end from the following link; later positions run
            // to the last buffered album. Example: tags 1, 15, 40 at positions 0-2 in a 4-control
            // panel, so ind=1 gives albums 15..39, and the title shows "(25)".
            if (ind < this.linkPanel.Controls.Count - 2)
            {
                LinkLabel nextl = (LinkLabel)this.linkPanel.Controls[ind + 1];
                endAlbum = int.Parse(nextl.Tag.ToString()) - 1;
            }

            this.pageHeader.Visible = true;
            int pagecount = endAlbum - startAlbum + 1;
            this.pageTitle.Text = l.Text + " (" + pagecount + ")";
            this.ShowPage(startAlbum, endAlbum);
            // The previous and next buttons are disabled at the ends, using the same Count-2
            // boundary as the range calculation above.
            if (ind == 0)
            {
                this.prevPage.BackgroundImage = this.prevPage.BackgroundImage3;
                prevPage.Enabled = false;
            }
            else
            {
                this.prevPage.BackgroundImage = this.iPP;
                prevPage.Enabled = true;
            }

            if (ind >= l.Parent.Controls.Count - 2)
            {
                this.nextPage.BackgroundImage = this.nextPage.BackgroundImage3;
                nextPage.Enabled = false;
            }
            else
            {
                this.nextPage.BackgroundImage = this.iNP;
                nextPage.Enabled = true;
            }
            // Stores the shown shortcut position so other handlers can step relative to it.
            this.currentShortcutNumber = ind;
        }

        private void ac_MouseClick(object sender, MouseEventArgs e)
        {
            Program.DoDebug("Mouse Click");
            AlbumControl ac = (AlbumControl)sender;
            this.HiliteAlbum(ac, true);
        }

        /// <summary>
        /// Fills the detail pane for an album, or hides it when ac is null. Cover art, review HTML
        /// and album-link HTML are read from local files derived from the cover file name. When
        /// lookUpReview is true, a background thread is started to fetch web information.
        /// </summary>
        private void showAlbumDetail(AlbumControl ac, bool lookUpReview)
        {
            Program.DoDebug("showAlbumDetail");
            if (ac == null)
            {
                Program.DoDebug("showAlbumDetail: No Album Selected");
                this.detailMain.Visible = false;
                this.NoDetail.Text = "No Album Selected";
                Program.DoDebug("showAlbumDetail: Done");
                return;
            }
            Program.DoDebug("showAlbumDetail: " + ac.PlayList.Name + " " + lookUpReview);
            ArtworkManager am = new ArtworkManager();

            this.selectedAlbumId = ac.PlayList.Id;
            // Whether the album is a compilation is decided by its first track; compilations look
            // up their cover with an empty artist. An album with no tracks throws here.
            if (ac.PlayList.Tracks()[0].Compilation)
            {
                this.CoverArt.BackgroundImage = Imaging.GenerateThumbnail(am.GetCover(string.Empty, ac.PlayList.Name, false, false), this.CoverArt.Size);
            }
            else
            {
                this.CoverArt.BackgroundImage = Imaging.GenerateThumbnail(am.GetCover(ac.PlayList.Artist, ac.PlayList.Name, false, false), this.CoverArt.Size);
            }

            am.Dispose();
            // Falls back to the bundled blank CD image when no cover was found.
            if (this.CoverArt.BackgroundImage == null)
            {
                this.CoverArt.BackgroundImage = Imaging.GenerateThumbnail(iTunesAlbumBrowser.Properties.Resources.blankcd, this.CoverArt.Size);
            }

            this.detailMain.Visible = true;
            this.txt_song.Visible = false;
            this.detailInnerPanel.Height = 48;
            this.txt_artist.Text = ac.PlayList.Artist;
            this.txt_song.Text = "";
            this.txt_album.Text = ac.PlayList.Name;
            // Resets the star display and the track-specific fields, because this pane shows an
            // album rather than a playing track.
            ShowNPStars(0);
            Program.DoDebug("showAlbumDetail: getMore");
            getMore(ac.PlayList.Artist, ac.PlayList.Name);
            this.reviewText.Visible = false;
            this.txtLyrics.Text = "";
            this.npReviews.Enabled = false;
            this.albumPage.Visible = false;

            // The review file path is the cover path with "Covers" swapped for "Reviews" and
            // ".jpg" for ".html". Replace changes every occurrence, so a folder or album name
            // containing these texts is changed too.
            string revfilename = ArtworkManager.CoverFileName(ac.PlayList.Artist, ac.PlayList.Name).Replace("Covers", "Reviews").Replace(".jpg", ".html");
            if (File.Exists(revfilename))
            {
                // Casting the HTML-Document into a string.
                StreamReader objReader = new StreamReader(revfilename);
                string review = objReader.ReadToEnd();
                objReader.Close();
                this.setReviewTextInNP(review);
                this.lastReview = review;
                this.reviewText.Visible = true;
                this.npReviews.Enabled = true;
            }

            // Album-link HTML is read from an "Albums" path derived the same way and shown in the
            // embedded browser.
            string albfilename = ArtworkManager.CoverFileName(ac.PlayList.Artist, ac.PlayList.Name).Replace("Covers", "Albums").Replace(".jpg", ".html");
            if (File.Exists(albfilename))
            {
                // Casting the HTML-Document into a string.
                StreamReader objReader = new StreamReader(albfilename);
                string links = objReader.ReadToEnd();
                objReader.Close();
                this.lastLinks = links;
                this.albumPage.DocumentText = links;
                this.albumPage.Visible = true;
            }

            if (lookUpReview)
            {
                Program.DoDebug("showAlbumDetail: Start background thread to get web info for album");
                // Any previous lookup thread is stopped before the new one starts, so only one
                // fetch runs at a time. It is a below-normal background thread, so it does not
                // keep the process alive.
                this.AbortNowPlayingThread();
                this.nowplayingThread = new Thread(new ParameterizedThreadStart(this.npThreadStart));
                this.nowplayingThread.Priority = ThreadPriority.BelowNormal;
                this.nowplayingThread.Name = "nowplayingThread";
                this.nowplayingThread.IsBackground = true;
                this.nowplayingThread.Start(ac);
            }

            // Remembers which album the pane now shows.
            this.lastNPAlbum = ac.PlayList.Name;
            this.lastNPArtist = ac.PlayList.Artist;
            this.detailMain.ResumeLayout();
            Program.DoDebug("showAlbumDetail: Done");
        }

        /// <summary>
        /// Drop handler shared by album controls and the CoverArt box. The data formats are tried
        /// in order: file drop (or text sent with it, treated as a URL), a URL drop, a bitmap, and
        /// finally on CoverArt only, text naming an album key. Any image found is saved as that
        /// album's JPEG cover file.
        /// </summary>
        private void ac_DragDrop(object sender, DragEventArgs e)
        {
            if (screenConfig.isActive)
            {
                return;
            }
            Image newImage = null;

            // I'm using the wait cursor - just in case it's a slow connection
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Also - failed attempts will throw exceptions, so I need a catch here
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // A file drop that also carries text is treated as an image URL; otherwise the
                    // first dropped file is loaded.
                    string s = e.Data.GetData(DataFormats.Text) as string;
                    if (s == null)
                    {
                        // If it's physical images we need to get the first image only - but you could do multiple files here
                        string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);

                        // Load the image
                        newImage = Imaging.FromFile(fileNames[0]);
                    }
                    else
                    {
                        newImage = ArtworkManager.GetImageFromURL(s);
                        ShowMsg(s);
                    }
                }
                else
                {
                    // If it's an HTML drop - then we need to get the URL of the image
                    if (e.Data.GetData("UniformResourceLocator", true) != null)
                    {
                        string url = e.Data.GetData(DataFormats.Text) as string;
                        // When the URL starts with this 41-character image-search prefix, the
                        // prefix is removed and the text is cut at the first '&', leaving the
                        // image's own address. A double-encoded space (%2520) is turned back into
                        // %20.
                        if (url.StartsWith("http://images.google.co.uk/imgres?imgurl="))
                        {
                            url = url.Substring(41);
                            int ind = url.IndexOf("&");
                            if (ind > -1)
                            {
                                url = url.Substring(0, ind);
                            }

                            url = url.Replace("%2520", "%20");
                        }

                        newImage = ArtworkManager.GetImageFromURL(url);
                        ShowMsg(url);
                    }
                    else
                    {
                        // If we could get the actual bitmap object from the drop then that's the simplest solution
                        if (e.Data.GetDataPresent(DataFormats.Bitmap))
                        {
                            newImage = (Image)e.Data.GetData(DataFormats.Bitmap);
                        }
                        else
                        {
                            // Text dropped on CoverArt that matches a key in allAlbumControls
                            // clears the main playlist and queues that album. Failures are
                            // ignored, and no image is saved.
                            if (((Control)sender).Name == "CoverArt" && e.Data.GetDataPresent(DataFormats.Text))
                            {
                                string url = e.Data.GetData(DataFormats.Text).ToString();
                                if (url != "" && this.allAlbumControls.ContainsKey(url))
                                {
                                    try
                                    {
                                        AlbumControl a = (AlbumControl)this.allAlbumControls[url];
                                        this.mainPlaylist.ClearPlaylist();
                                        this.playAlbum(a, true);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }

                if (newImage != null)
                {
                    // Put image in box (and destroy any old image to reuse its memory).
                    string coverFilename;

                    // An album control saves under its own playlist's artist and album. The
                    // CoverArt box saves under the now-playing track, using an empty artist for
                    // compilations to match how showAlbumDetail looks covers up.
                    if (sender is AlbumControl)
                    {
                        Playlist pl = ((AlbumControl)sender).PlayList;
                        coverFilename = ArtworkManager.CoverFileName(pl.Artist, pl.Name);
                    }
                    else
                    {
                        // force to different name
                        if (nowPlayingTrack.Compilation)
                        {
                            coverFilename = ArtworkManager.CoverFileName(string.Empty, nowPlayingTrack.Album);
                        }
                        else
                        {
                            coverFilename = ArtworkManager.CoverFileName(nowPlayingTrack.Artist, nowPlayingTrack.Album);
                        }
                    }

                    try
                    {
                        // Removes the old cover and its ".xxx" companion before saving. Delete
                        // failures are ignored so the save still runs.
                        File.Delete(coverFilename);
                        File.Delete(coverFilename.Replace(".jpg", ".xxx"));
                    }
                    catch
                    {
                    }

                    newImage.Save(coverFilename, System.Drawing.Imaging.ImageFormat.Jpeg);
                }

                ((Control)sender).Refresh();
            }
            catch (Exception x)
            {
                // Any load or save error is shown to the user; the finally block still refreshes
                // the display.
                MessageBox.Show(x.Message);
            }
            finally
            {
                // For CoverArt, the thumbnail is rebuilt from disk. The matching album control's
                // cached Artwork is cleared so its next repaint reloads the new file; this only
                // happens when the album key is present in both the library and allAlbumControls.
                if (sender is AlbumControl)
                {
                    ((AlbumControl)sender).Refresh();
                }
                else
                {
                    ArtworkManager am = new ArtworkManager();
                    if (nowPlayingTrack.Compilation)
                    {
                        this.CoverArt.BackgroundImage = Imaging.GenerateThumbnail(
                            am.GetCover(string.Empty, nowPlayingTrack.Album, false, false),
                            this.CoverArt.Size);
                    }
                    else
                    {
                        this.CoverArt.BackgroundImage = Imaging.GenerateThumbnail(
                            am.GetCover(nowPlayingTrack.Artist, nowPlayingTrack.Album, false, false),
                            this.CoverArt.Size);
                    }

                    string pid = Track.MakeAlbumKey(nowPlayingTrack.Artist, nowPlayingTrack.Album, nowPlayingTrack.Compilation);
                    if (this.lp._albums.ContainsKey(pid)
                        && this.allAlbumControls.ContainsKey(pid))
                    {
                        ((AlbumControl)this.allAlbumControls[pid]).Artwork = null;
                        ((AlbumControl)this.allAlbumControls[pid]).Refresh();
                    }
                }

                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Chooses the drag cursor effect: Copy for bitmaps and files, Link for URLs, and Copy for
        /// text only over CoverArt. The formats are checked in a different order than in
        /// ac_DragDrop, so data carrying both a bitmap and a URL shows Copy but is handled as a URL
        /// on drop.
        /// </summary>
        private void ac_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Bitmap)
                || e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                if (e.Data.GetData("UniformResourceLocator", true) != null)
                {
                    e.Effect = DragDropEffects.Link;
                }
                else
                {
                    if (((Control)sender).Name == "CoverArt" && e.Data.GetDataPresent(DataFormats.Text))
                    {
                        e.Effect = DragDropEffects.Copy;
                    }
                    else
                    {
                        e.Effect = DragDropEffects.None;
                    }
                }
            }
        }

        public void playTrack(IITTrack t, bool doEnqueue)
        {
            // The play counter is increased even when the request is refused. On an unlicensed
            // run, every request is refused once the counter reaches 10; the same check appears in
            // the other play methods.
            Program.Plays++;
            if (!Program.Licenced && Program.Plays >= 10)
            {
                ShowMsg("NOTE: Trial version limited to 10 album/track plays.");
                return;
            }

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Queues the track only if its file exists. iTunes ratings run 0-100 in steps of
                // 20, so Rating/20 gives 0-5 stars (80 gives 4). Errors are swallowed, and the
                // cursor is reset after the try block.
                if (File.Exists(((IITFileOrCDTrack)t).Location))
                {
                    mainPlaylist.AddTrack(
                        t.Artist,
                        t.Album,
                        t.Compilation,
                        t.Name,
                        t.Rating / 20,
                        t.Duration,
                        ((IITFileOrCDTrack)t).Location,
                        false,
                        doEnqueue);
                    ShowMsg("Queued Track: " + t.Artist + " - " + t.Name);
                }
                else
                {
                    ShowMsg("Could not locate Track: " + ((IITFileOrCDTrack)t).Location);
                }
            }
            catch
            {
            }

            Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Queues a Track from the parsed library. Tracks located at "SHARED" pass their iTunes
        /// track object instead of a path. For other tracks, the existence check uses t.Location
        /// while the path queued is fileLocation.
        /// </summary>
        public void playTrack(Track t, string fileLocation, bool doEnqueue)
        {
            Program.Plays++;
            if (!Program.Licenced && Program.Plays >= 10)
            {
                ShowMsg("NOTE: Trial version limited to 10 album/track plays.");
                return;
            }

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (t.Location == "SHARED")
                {
                    mainPlaylist.AddTrack(t.Artist, t.Album, t.Compilation, t.Name, t.Rating / 20, t.TotalTime, t.ItunesTrack, false, doEnqueue);
                    ShowMsg("Queued Track: " + t.Artist + " - " + t.Name);
                }
                else
                {
                    if (File.Exists(t.Location))
                    {
                        mainPlaylist.AddTrack(t.Artist, t.Album, t.Compilation, t.Name, t.Rating / 20, t.TotalTime, fileLocation, false, doEnqueue);
                        ShowMsg("Queued Track: " + t.Artist + " - " + t.Name);
                    }
                    else
                    {
                        ShowMsg("Could not locate Track: " + t.Location);
                    }
                }
            }
            catch (Exception)
            {
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// The overloads lead to the three-argument version with forceOrder false.
        /// </summary>
        public void playAlbum(AlbumControl ac, bool enqueue)
        {
            this.playAlbum(ac.PlayList, enqueue);
        }

        public void playAlbum(Playlist p, bool doEnqueue)
        {
            this.playAlbum(p, doEnqueue, false);
        }

        /// <summary>
        /// Queues every track of a playlist through mainPlaylist.AddTracks. The track order is kept
        /// for album playlists or when forceOrder is set; other playlist types use RandomTracks.
        /// The number of tracks found comes from AddTracks.
        /// </summary>
        public void playAlbum(Playlist p, bool doEnqueue, bool forceOrder)
        {
            Program.Plays++;
            if (!Program.Licenced && Program.Plays >= 10)
            {
                ShowMsg("NOTE: Trial version limited to 10 album/track plays.");
                return;
            }

            bool isAlbum = playlistType == Playlist.PlaylistClass.Album;
            ShowMsg("Adding Album: " + p.Artist + " - " + p.Name + " ...");
            // Lets the form paint the "Adding" message before the slower track build starts.
            Application.DoEvents();

            Cursor.Current = Cursors.WaitCursor;

            // doRandom is passed to AddTracks; it is true when enqueuing or when the playlist is
            // already in random play.
            bool doRandom = doEnqueue;
            if (this.mainPlaylist.RandomPlay)
            {
                doRandom = true;
            }

            int found = 0;
            Track[] ts;
            // Albums, or a forced order, keep the track order; other playlist types shuffle.
            if (playlistType == Playlist.PlaylistClass.Album || forceOrder)
            {
                ts = p.Tracks();
            }
            else
            {
                ts = p.RandomTracks();
            }

            ArrayList al = new ArrayList();

            foreach (Track t in ts)
            {
                // This uses floating division, so a rating of 60 becomes 3.0. isAlbum tells each
                // entry whether it came from an album playlist.
                al.Add(new plTrack(t.Artist, t.Album, t.Compilation, t.Name, t.Rating / 20.0, t.TotalTime, t.Location, isAlbum));
            }

            found = this.mainPlaylist.AddTracks(al, doRandom);

            ShowMsg("Queued Album: " + p.Artist + " - " + p.Name + " (" + found + " tracks found).");

            Cursor.Current = Cursors.Default;
        }

        private void ShowType_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Play Now and Play Next act on srcControl, which the menu's Opening handler sets; Play
        /// Now passes enqueue=false and Play Next passes true.
        /// </summary>
        private void playNow_Click(object sender, EventArgs e)
        {
            if (this.srcControl is AlbumControl)
            {
                this.playAlbum((AlbumControl)srcControl, false);
            }
        }

        private void playNext_Click(object sender, EventArgs e)
        {
            if (this.srcControl is AlbumControl)
            {
                this.playAlbum((AlbumControl)srcControl, true);
            }
        }

        /// <summary>
        /// Stores the control the context menu opened on. Delete and artwork import are enabled
        /// only when album playlists are shown, and the prune item is visible only in admin mode.
        /// </summary>
        private void acMenu_Opening(object sender, CancelEventArgs e)
        {
            this.srcControl = ((ContextMenuStrip)sender).SourceControl;
            if (playlistType == Playlist.PlaylistClass.Album)
            {
                this.deleteAlbumToolStripMenuItem.Enabled = true;
                this.importAlbumArtintoiTunesToolStripMenuItem.Enabled = true;
            }
            else
            {
                this.deleteAlbumToolStripMenuItem.Enabled = false;
                this.importAlbumArtintoiTunesToolStripMenuItem.Enabled = false;
            }

            if (this.Admin)
            {
                this.pruneToolStripMenuItem.Visible = true;
            }
            else
            {
                this.pruneToolStripMenuItem.Visible = false;
            }

            if (this.srcControl is AlbumControl)
            {
                AlbumControl ac = (AlbumControl)this.srcControl;
                Playlist p = ac.PlayList;

                // The favourites table is searched by the (artist, album name) pair, so the row
                // key must be in that order.
                if (this._favourites._Favourites.Rows.Contains(new object[] { p.Artist, p.Name }))
                {
                    this.tagAlbumAsFavouriteToolStripMenuItem.Checked = true;
                }
                else
                {
                    this.tagAlbumAsFavouriteToolStripMenuItem.Checked = false;
                }

                // The compilation toggle appears only when the filter box shows "Possible
                // Compilations". It is checked according to the album's first track.
                if (this.filterText.Text == "Possible Compilations")
                {
                    this.markAsCompilationToolStripMenuItem.Visible = true;
                    if (p.Tracks()[0].Compilation)
                    {
                        this.markAsCompilationToolStripMenuItem.Checked = true;
                    }
                    else
                    {
                        this.markAsCompilationToolStripMenuItem.Checked = false;
                    }
                }
                else
                {
                    this.markAsCompilationToolStripMenuItem.Visible = false;
                }
            }
        }

        private void mi_MouseHover(object sender, EventArgs args)
        {
            ToolStripMenuItem t = (ToolStripMenuItem)sender;
            string s = t.Tag.ToString();
        }

        /// <summary>
        /// Goes through every iTunes library track. For tracks with an artist and album that have a
        /// saved cover file but no embedded artwork, it imports the file into iTunes. Errors on a
        /// single track are logged and the loop continues.
        /// </summary>
        private void DoSynch()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                ShowMsg("Pushing Album Art to iTunes ...");
                Application.DoEvents();
                this.progress.Visible = true;
                this.progress.Value = 0;
                this.progress.Maximum = this.myiTunes.LibraryPlaylist.Tracks.Count;
                int i = 0;
                int found = 0;
                int missing = 0;
                // hotKey is attached for the run and removed in finally, so repeated runs do not
                // stack handlers; escaped is reset before the loop.
                this.KeyDown += new KeyEventHandler(this.hotKey);
                this.escaped = false;

                ArtworkManager am = new ArtworkManager();
                foreach (IITTrack t in this.myiTunes.LibraryPlaylist.Tracks)
                {
                    if (t.Artist != null && t.Album != null)
                    {
                        Program.DoDebug(t.Artist + "/" + t.Album + "/" + t.Name);

                        try
                        {
                            Application.DoEvents();
                            // Progress only advances for tracks with both artist and album, so the
                            // bar may stop short of its maximum.
                            this.progress.Value = ++i;

                            // The cover name is built from the track's own artist, without the
                            // empty-artist form used for compilations elsewhere.
                            string cf = ArtworkManager.CoverFileName(t.Artist, t.Album);

                            if (File.Exists(cf))
                            {
                                if (t.Artwork.Count == 0)
                                {
                                    this.ImportArtwork(t, cf);
                                    found++;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Program.DoDebug(" - " + ex.Message);

                            // After a failed import, a "TBC.jpg" left in the working directory is
                            // removed.
                            if (File.Exists("TBC.jpg"))
                            {
                                File.Delete("TBC.jpg");
                            }
                        }
                    }
                }

                if (missing > 0 || found > 0)
                {
                    ShowMsg("Synchronized album art with iTunes (" + found + " pushed to iTunes)");
                }
                else
                {
                    ShowMsg("Nothing found to synchronize");
                }
            }
            catch (Exception ee)
            {
                ShowMsg(ee.Message);
            }
            finally
            {
                this.KeyDown -= this.hotKey;
                this.progress.Visible = false;
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Goes through the iTunes library and decides, for each track file, whether to move it to
        /// the archive or copy it to the backup folder. When simulate is true it only counts the
        /// changes, shows what would happen and offers to run again for real.
        /// </summary>
        private void DoOrganise(bool simulate)
        {
            int backedup = 0;
            int moved = 0;
            int movedBack = 0;
            int errors = 0;

            string summary = string.Empty;
            Cursor.Current = Cursors.WaitCursor;
            if (simulate)
            {
                ShowMsg("Evaluating Organisation ...");
            }
            else
            {
                ShowMsg("Organising Tracks ...");
            }

            this.Refresh();
            Application.DoEvents();
            this.progress.Visible = true;
            this.progress.Value = 0;
            this.progress.Maximum = this.myiTunes.LibraryPlaylist.Tracks.Count;
            int i = 0;
            int deleted = 0;
            int backupsize = 0;
            int movesize = 0;

            this.KeyDown += new KeyEventHandler(this.hotKey);
            this.escaped = false;

            foreach (IITTrack t in this.myiTunes.LibraryPlaylist.Tracks)
            {
                this.progress.Value = ++i;
                this.progress.ProgressBar.Refresh();
                FileInfo fi = null;
                try
                {
                    IITFileOrCDTrack fileTrack = t as IITFileOrCDTrack;
                    if (fileTrack != null && fileTrack.Location != null)
                    {
                        // add check for managed drive
                        if (!fileTrack.Location.ToLower().Contains("hudba")
                           && !fileTrack.Location.ToLower().Contains("jana")
                           && !fileTrack.Location.StartsWith(this.BackupDrive))
                        {
                            bool needsBackup = false;
                            bool needsMove = false;

                            // fi is created only when the file exists, and needsMove and
                            // needsBackup can only be set inside this branch, so the size reads
                            // below always have a FileInfo.
                            if (File.Exists(fileTrack.Location))
                            {
                                fi = new FileInfo(fileTrack.Location);
                                // A rating of 20 (one star) always moves the file. Otherwise a
                                // rating of 40 or less moves it only when the track is unplayed
                                // for over 200 days and the file is unchanged for over 300 days.
                                if (fileTrack.Rating == 20)
                                {
                                    needsMove = true;
                                }
                                else
                                {
                                    // other conditions
                                    TimeSpan spanLastPlayed = System.DateTime.Now.Subtract(fileTrack.PlayedDate);
                                    TimeSpan spanLastModified = System.DateTime.Now.Subtract(fi.LastWriteTime);
                                    if (fileTrack.Rating <= 40
                                        && spanLastPlayed.Days > 200  // not played for
                                        && spanLastModified.Days > 300)
                                    {
                                        needsMove = true;
                                    }
                                }

                                // Ratings of 80 or more (four or five stars) mark the file for
                                // backup.
                                if (fileTrack.Rating >= 80)
                                {
                                    needsBackup = true;
                                }
                            }

                            if (needsMove)
                            {
                                try
                                {
                                    // The archive path replaces "C:" with the backup drive plus
                                    // "\Music Archive". With BackupDrive "E:", "C:\Music\a.mp3"
                                    // becomes "E:\Music Archive\Music\a.mp3". The match is
                                    // case-sensitive, so a "c:" path is not rewritten.
                                    string archivePath = fileTrack.Location.Replace("C:", this.BackupDrive + "\\Music Archive");
                                    Program.DoDebug("Move: " + archivePath);
                                    if (!simulate)
                                    {
                                        relocateFile(fileTrack, archivePath);
                                    }

                                    movesize += (int)fi.Length / 1024;
                                    moved++;
                                    // A moved track skips the backup step through continue, even
                                    // if its rating also qualified it for backup.
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    Program.DoDebug(fileTrack.Location + ": MOVE Exception " + ex.Message);
                                    errors++;
                                    continue;
                                }
                            }

                            if (needsBackup)
                            {
                                try
                                {
                                    string backupPath = fileTrack.Location.Replace("C:", this.BackupDrive + "\\Music Backup");
                                    // Backs up only when no copy exists yet at the mirrored
                                    // "\Music Backup" path. The target folder is created first,
                                    // because File.Copy does not create directories.
                                    if (!File.Exists(backupPath))
                                    {
                                        Program.DoDebug("Copy: " + backupPath);
                                        if (!simulate)
                                        {
                                            int from = backupPath.LastIndexOf("\\");
                                            DirectoryInfo d = new DirectoryInfo(backupPath.Substring(0, from));
                                            d.Create();

                                            File.Copy(fileTrack.Location, backupPath, true);
                                        }

                                        // Sizes are added up in kilobytes per file and converted
                                        // to megabytes below. For example, a 5,242,880-byte file
                                        // adds 5120 KB.
                                        backupsize += (int)fi.Length / 1024;
                                        backedup++;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Program.DoDebug(fileTrack.Location + ": COPY Exception " + ex.Message);
                                    errors++;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Program.DoDebug("EXCEPTION: " + ex.Message);
                    Program.DoDebug("STACK TRACE: " + ex.StackTrace);
                }
            }

            {
                summary = "";
                int movedMb = movesize / 1024;
                int backedUpMb = backupsize / 1024;
                if (deleted > 0)
                {
                    summary += "Sent " + deleted + " Track(s) to Recycle Bin and removed from iTunes.\n";
                }

                if (backedup > 0)
                {
                    summary += "Copied " + backedup + " Track(s) [" + backedUpMb + " Mb] to Backup Drive E:.\n";
                }

                if (moved > 0)
                {
                    summary += "Moved " + moved + " Track(s) [" + movedMb + " Mb] to Backup Drive E:.\n ";
                }

                if (movedBack > 0)
                {
                    summary += "Moved " + movedBack + " Track(s) back to Drive C:.\n";
                }

                if (errors > 0)
                {
                    summary += errors + " Error(s) moving/copying.\n";
                }

                // In simulation, the past-tense verbs become "Would ...", so the same summary text
                // can serve as the confirmation prompt.
                if (simulate)
                {
                    summary = summary.Replace("Sent", "Would send").Replace("Copied", "Would copy").Replace("Moved", "Would move");
                }

                if (summary == string.Empty)
                {
                    ShowMsg("No Files Moved/Deleted.");
                }

                ShowMsg(string.Empty);

                this.KeyDown -= this.hotKey;
                this.progress.Visible = false;
                Cursor.Current = Cursors.Default;
                {
                    if (summary != string.Empty)
                    {
                        if (simulate)
                        {
                            // Answering Yes runs the same pass again with simulate=false, so the
                            // tracks are judged again against their current state rather than
                            // taken from this result.
                            DialogResult dr = MessageBox.Show(summary + "\nDo you want to do this?", "Simulation Results", MessageBoxButtons.YesNo);
                            if (dr == System.Windows.Forms.DialogResult.Yes)
                            {
                                // update
                                this.DoOrganise(false);
                            }
                            else
                            {
                                ShowMsg(string.Empty);
                            }
                        }
                        else
                        {
                            if (summary != string.Empty)
                            {
                                MessageBox.Show(summary, "Organisation Results");
                            }
                        }
                    }
                }
            }
        }
    }
}
