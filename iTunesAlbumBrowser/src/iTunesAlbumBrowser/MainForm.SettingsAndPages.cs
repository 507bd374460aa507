/*
 * Loads the form's settings from the current user's registry key, loads and saves a per-user tag
 * file and a shared track-count file in the program folder, and lays album controls out in pages.
 * GetOptions and GetWindowSettings copy registry values into form fields, radio buttons and the
 * static AlbumControl fields atype, asort and asize, which PlotAlbums and ShowPage read later.
 * PlotAlbums re-parses the library when the playlist filter changes. It then builds or reuses an
 * AlbumControl for every playlist that DoPlot accepts, collects them in bufferedAlbumControls and
 * adds shortcut links that group them by the current sort, then calls ShowPage. ShowPage works out
 * a grid from the first control's size and the panel size, places the controls for the page that
 * holds the requested album, and rebuilds the page-number links.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Security.Permissions;
using System.Management;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Web.Services;
using System.Web.Services.Protocols;
using iTunesLibraryParser;
using iTunesLib;

namespace iTunesAlbumBrowser
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region GetUserSettings

        /// <summary>
        /// Reads behaviour settings from HKEY_CURRENT_USER\Software\iTunesAlbumBrowser. Each
        /// Registry.GetValue call passes the default to use when that value name is absent, so a
        /// first run gets those defaults. Stored values go through bool.Parse or int.Parse, so a
        /// value edited to text that does not parse throws here instead of falling back to the
        /// default.
        /// </summary>
        private void GetOptions()
        {
            /// First check user properties
            Program.DoDebug("Get Registry Settings");
            AutoLookup = bool.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "AutoLookup", "true").ToString());
            // The flag is copied into a static AlbumControl field, so the setting is shared by
            // album controls as a type rather than held per instance.
            AlbumControl.lookupArt = AutoLookup;
            AlbumMinTracks = int.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "AlbumMinTracks", 7).ToString());
            ArtistMinTracks = int.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "ArtistMinTracks", 7).ToString());
            // ArtistMinStars is the second argument passed to lp.ParseLibrary in PlotAlbums, so
            // changing it takes effect the next time the library is parsed.
            ArtistMinStars = int.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "ArtistMinStars", 3).ToString());
            GetExtraInfo = bool.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "Lyrics", "false").ToString());
            BackupDrive = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "BackupDrive", "E:").ToString();
            SaveLyrics = bool.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "SaveLyrics", "false").ToString());
            OpenLinks = bool.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "OpenLinks", "false").ToString());
            GetLargeArtwork = bool.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "GetLargeArtwork", "true").ToString());
            EvilLyrics = bool.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "EvilLyrics", "true").ToString());
            // ShowPage reads PageStyle as follows: 0 shows one scrolling page with the page header
            // hidden, 1 shows fixed pages with mouse-wheel paging, and 2 picks 0 for up to 100
            // albums and 1 above that. Values above 1 that reach the grid code multiply the rows
            // (cover) or columns (spine) per page.
            PageStyle = int.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "Page", 1).ToString());
            ShortcutPages = bool.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "ShortcutPages", "true").ToString());
            PagePerClick = bool.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "PagePerClick", "true").ToString());
            PlaylistLeft = bool.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "PlaylistLeft", "true").ToString());
            PlayAlbumNow = bool.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "PlayNow", "true").ToString());
            CheckTrackCount = bool.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "CheckTrackCount", "false").ToString());
            CheckVersion = bool.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "CheckVersion", "true").ToString());

            // Called only after PlaylistLeft and the other layout flags above have been loaded, so
            // the playlist is positioned with the stored settings rather than the field defaults.
            PositionPlaylist();

            Admin = bool.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "Admin", "false").ToString());
            AmazonServer = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "AmazonServer", ".co.uk").ToString();

            // When no XmlPath is stored, the library parser's default location is used instead.
            iTunesXMLPath = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "XmlPath", iTunesLibraryParser.LibraryParser.getDefaultLibraryLocation()).ToString();

            // Only the true case is handled. When Admin is false, the overlay and the catalog menu
            // item keep whatever visibility they already had.
            if (Admin)
            {
                overlay.Visible = true;
                generateCatalogToolStripMenuItem.Visible = true;
            }

        }

        /// <summary>
        /// Restores window state, size and position, the panel sizes, and the display, arrange,
        /// sort and size choices. Each choice sets its radio button and the matching static
        /// AlbumControl field together, so the UI and the layout code agree. A stored string that
        /// matches no case falls through to the last else branch of its chain.
        /// </summary>
        private void GetWindowSettings()
        {
            String windowState = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "WindowState", "Normal").ToString();
            // Only "Maximized" and "Normal" are acted on. Any other stored state leaves the
            // current size and location untouched.
            if (windowState == "Maximized")
            {
                enterMax(false);
            }
            else if (windowState == "Normal")
            {
                // The defaults are the form's current width and height as strings, so a missing
                // value keeps the size the form already has.
                this.Size = new Size(int.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "Width", this.Width.ToString()).ToString()), int.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "Height", this.Height.ToString()).ToString()));

                int x = int.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "X", Location.X.ToString()).ToString());
                int y = int.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "Y", Location.Y.ToString()).ToString());

                // A saved origin that is negative or beyond the virtual screen is reset to 0 on
                // that axis. For example, with a virtual screen 1920 wide, a stored X of 2500
                // becomes 0 while a valid Y is kept. Only the origin is checked, not the far edge
                // of the window.
                if ((x < 0) || (x > System.Windows.Forms.SystemInformation.VirtualScreen.Width))
                {
                    x = 0;
                }
                if ((y < 0) || (y > System.Windows.Forms.SystemInformation.VirtualScreen.Height))
                {
                    y = 0;
                }

                this.Location = new Point(x, y);
            }

            detailMainPanel.Width = int.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "NPWidth", detailMainPanel.Width.ToString()).ToString());

            // The default is the string "182" because the result is parsed with int.Parse like the
            // other values.
            playlistPanel.Height = int.Parse(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "PlaylistHeight", "182").ToString());

            String display = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "Display", "Cover").ToString();
            // Any Display value other than "Cover" selects the spine view.
            if (display == "Cover")
            {
                rbCover.Checked = true;
                AlbumControl.atype = AlbumControl.AlbumControlType.Cover;
            }
            else
            {
                rbSpine.Checked = true;
                AlbumControl.atype = AlbumControl.AlbumControlType.Spine;
            }

            String arrange = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "Arrange", "Album").ToString();
            // Any Arrange value other than "Artist" or "Album" gives Genre, including an
            // unrecognised string.
            if (arrange == "Artist")
            {
                playlistType = iTunesLibraryParser.Playlist.PlaylistClass.Artist;
            }
            else if (arrange == "Album")
            {
                playlistType = iTunesLibraryParser.Playlist.PlaylistClass.Album;
            }
            else 
            {
                playlistType = iTunesLibraryParser.Playlist.PlaylistClass.Genre;
            }

            String sort = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "Sort", "Date").ToString();
            // The stored default is "Date". A Sort string that matches none of the named cases
            // selects Year.
            if (sort == "Album")
            {
                rbAlbum.Checked = true;
                AlbumControl.asort = AlbumControl.AlbumControlSort.Album;
            }
            else if (sort == "Artist")
            {
                rbArtist.Checked = true;
                AlbumControl.asort = AlbumControl.AlbumControlSort.Artist;
            }
            else if (sort == "Date")
            {
                rbDate.Checked = true;
                AlbumControl.asort = AlbumControl.AlbumControlSort.Date;
            }
            else if (sort == "Tracks")
            {
                rbTracks.Checked = true;
                AlbumControl.asort = AlbumControl.AlbumControlSort.Tracks;
            }
            else if (sort == "Ranking")
            {
                rbRanking.Checked = true;
                AlbumControl.asort = AlbumControl.AlbumControlSort.Ranking;
            }
            else if (sort == "Plays")
            {
                rbPlays.Checked = true;
                AlbumControl.asort = AlbumControl.AlbumControlSort.Plays;
            }
            else
            {
                rbYear.Checked = true;
                AlbumControl.asort = AlbumControl.AlbumControlSort.Year;
            }
            // Called after both the sort radio button and AlbumControl.asort have been set, so it
            // sees the restored order.
            setOrderBy(true);

            String size = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "Size", "Medium").ToString();
            // All four size buttons are cleared first, so exactly one is checked after the chain
            // below. An unknown value falls back to Medium.
            rbSmall.Checked = false;
            rbMedium.Checked = false;
            rbLarge.Checked = false;
            rbMinimal.Checked = false;
            if (size == "Minimal")
            {
                AlbumControl.asize = AlbumControl.AlbumControlSize.Minimal;
                rbMinimal.Checked = true;
            }
            else if (size == "Large")
            {
                AlbumControl.asize = AlbumControl.AlbumControlSize.Large;
                rbLarge.Checked = true;
            }
            else if (size == "Small")
            {
                AlbumControl.asize = AlbumControl.AlbumControlSize.Small;
                rbSmall.Checked = true;
            }
            else
            {
                AlbumControl.asize = AlbumControl.AlbumControlSize.Medium;
                rbMedium.Checked = true;
            }
        }

        #endregion

        #region Favourites & TrackCounts

        /// <summary>
        /// Replaces both collections with new empty ones, then fills them from XML files in the
        /// application base directory. Any exception is caught and discarded, so a missing, locked
        /// or malformed file leaves that collection empty or partly read, and startup continues.
        /// </summary>
        private void GetFavourites()
        {
            _favourites = new Favourites();
            _trackCounts = new TrackCounts();
            try
            {
                String programPath = String.Format("{0}", AppDomain.CurrentDomain.BaseDirectory);

                String oldFile = String.Format("{0}\\Favourites.xml", programPath);
                // The tag file is per Windows user; for a user named Guest it is Guest_Tags.xml.
                String newFile = String.Format("{0}\\{1}_Tags.xml", programPath, Environment.UserName);

                /// Upgrade
                if (File.Exists(oldFile) && !File.Exists(newFile))
                {
                    // Moves the shared Favourites.xml to the current user's tag file only when
                    // that user has none yet. After the move the old file no longer exists, so
                    // users who start later begin without it.
                    File.Move(oldFile, newFile);
                }
                if (File.Exists(newFile))
                {
                    using (StreamReader sr = new StreamReader(newFile))
                        _favourites.ReadXml(sr);
                }
                // Track counts use one file for all users, unlike the per-user tag file.
                String trackCountsFile = String.Format("{0}\\TrackCounts.xml", programPath);
                if (File.Exists(trackCountsFile))
                {
                    using (StreamReader sr = new StreamReader(trackCountsFile))
                        _trackCounts.ReadXml(sr);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Overwrites the current user's tag file with the whole favourites collection. Any
        /// exception, such as having no write access to the program folder, is caught and
        /// discarded, so nothing is saved and no error is shown.
        /// </summary>
        private void SaveFavourites()
        {
            try
            {
                String programPath = String.Format("{0}", AppDomain.CurrentDomain.BaseDirectory);
                String newFile = String.Format("{0}\\{1}_Tags.xml", programPath, Environment.UserName);
                using (StreamWriter sw = new StreamWriter(newFile))
                {
                    _favourites.WriteXml(sw);
                    sw.Flush();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the shared TrackCounts.xml that GetFavourites reads back. Exceptions are
        /// discarded in the same way as in SaveFavourites.
        /// </summary>
        private void SaveTrackCounts()
        {
            try
            {
                String programPath = String.Format("{0}", AppDomain.CurrentDomain.BaseDirectory);
                String file = String.Format("{0}\\TrackCounts.xml", programPath);
                StreamWriter sw = new StreamWriter(file);
                _trackCounts.WriteXml(sw);
                sw.Flush();
                sw.Close();
            }
            catch
            {
            }
        }
        #endregion

        #region PlotAlbums

        /// <summary>
        /// Rebuilds the list of album controls to show, along with the shortcut links. It clears
        /// the panels, walks the playlists from GetAlbums, reuses cached controls by playlist Id,
        /// assigns each plotted album a 1-based number, and finally shows the page that holds
        /// currentAlbum.
        /// </summary>
        private void PlotAlbums()
        {
            // Nothing can be plotted until a library parser exists.
            if( lp == null ) {
                return;
            }

            Program.DoDebug("PLOT ALBUMS");
            // Re-parses only when the filter changes. Going from a named playlist to no filter
            // parses the whole library (null). Moving to a different non-empty filter parses that
            // playlist. When the filter stays the same, or stays empty, the existing parse is
            // kept.
            if (prevPlaylistName != "" && FilterPlaylistName == "")
            {
                lp.ParseLibrary(null, ArtistMinStars);
            }
            else if (FilterPlaylistName != "" && prevPlaylistName != FilterPlaylistName)
            {
                lp.ParseLibrary(FilterPlaylistName, ArtistMinStars);
            }
            prevPlaylistName = FilterPlaylistName;


            // Only the display list is rebuilt. The controls themselves survive in
            // allAlbumControls and are reused below.
            pagedPanelInner.Controls.Clear();
            bufferedAlbumControls = new ArrayList();

            linkPanel.Controls.Clear();

            // The label of the previous album. It starts at "~", which none of the labels computed
            // below can equal, so the first plotted album starts a group unless its label is " ".
            String prev = "~";

            Cursor.Current = Cursors.WaitCursor;
            ShowMsg("Plotting ...", true);

            // Groups are found by comparing each album's label with the previous one. Albums with
            // the same label therefore share one shortcut only when they are adjacent in this
            // array.
            iTunesLibraryParser.Playlist[] albums = GetAlbums();

            Program.DoDebug(". Create Album Controls @ "+DateTime.Now.ToLongTimeString());

            int albumCount = 0;
            // The artwork manager is created once for the whole loop, passed to DoPlot for each
            // playlist, and disposed when the loop ends.
            using (ArtworkManager am = new ArtworkManager()) {
                foreach (iTunesLibraryParser.Playlist pl in albums)
                {
                    if (DoPlot(am, pl))
                    {
                        albumCount++;
                        // Without a licence, the 21st accepted album triggers the note and ends
                        // the loop. At that point albumCount is 21 and only 20 controls have been
                        // buffered.
                        if (!Program.Licenced)
                        {
                            if (albumCount > 20)
                            {
                                ShowMsg("NOTE: Trial version limited to 20 albums.");
                                break;
                            }
                        }
                        // The playlist Id is the cache key. A control built on an earlier plot is
                        // reused with its menu and event handlers already attached, so they are
                        // wired up only once.
                        String playlistID = pl.Id;

                        AlbumControl ac;
                        if (allAlbumControls.ContainsKey(playlistID))
                        {
                            Program.DoDebug("Retrieved AlbumControl " + playlistID);
                            ac = (AlbumControl)allAlbumControls[playlistID];

                            // if this is cached then already have artwork thumb.
                        }
                        else
                        {
                            ac = new AlbumControl(pl, albumCount);

                            ac.ContextMenuStrip = acMenu;
                            ac.AllowDrop = true;
                            ac.DragDrop += new System.Windows.Forms.DragEventHandler(this.ac_DragDrop);
                            ac.DragEnter += new System.Windows.Forms.DragEventHandler(this.ac_DragEnter);
                            ac.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ac_MouseDown);
                            ac.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ac_MouseUp);
                            ac.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ac_MouseMove);
                            ac.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ac_MouseClick);

                            // The key is known to be absent here because ContainsKey was checked
                            // above, so Add does not meet a duplicate.
                            allAlbumControls.Add(playlistID, ac);
                            Program.DoDebug("Saved AlbumControl " + playlistID);
                        }

                        /****** Shortcuts ******/
                        if (rbArtist.Checked || rbAlbum.Checked)
                        {
                            // Letter shortcuts are built from the upper-cased artist or album
                            // name, with a leading "THE " removed. Examples: "The Beatles" gives
                            // 'B'; "2Pac" gives "#"; a name starting with '!' gives " ", which
                            // gets no link; "É..." and an empty name, which becomes lower-case
                            // "x", both give "@".
                            String item = pl.Artist.ToUpper();
                            if (rbAlbum.Checked)
                            {
                                item = pl.Name.ToUpper();
                            }
                            if (item == "")
                            {
                                item = "x";
                            }
                            if (item.StartsWith("THE "))
                            {
                                item = item.Substring(4);
                            }
                            if ((item[0] >= '0') && (item[0] <= '9'))
                            {
                                item = "#";
                            }
                            else if (item[0] < 'A')
                            {
                                item = " ";
                            }
                            else if (item[0] > 'Z')
                            {
                                item = "@";
                            }

                            // Only the first character is compared, so all names starting with the
                            // same letter share one shortcut. prev is still updated after a " "
                            // group, so the next real letter gets its link.
                            if (item[0] != prev[0])
                            {
                                if( item != " " ) {
                                    addShortcut(item[0].ToString(), albumCount);
                                }
                            }
                            prev = item;
                        }
                        if (rbYear.Checked)
                        {
                            String item;
                            // Years from two before the current year onward keep their own label.
                            // Other years from 1901 to 2039 are grouped by decade: 1987 becomes
                            // "198" + "0s" = "1980s". Anything else, including a year of 0,
                            // becomes "?".
                            if (pl.Year >= DateTime.Now.Year - 2)
                            {
                                item = pl.Year.ToString();
                            }
                            else if (pl.Year > 1900 && pl.Year < 2040)
                            {
                                item = pl.Year.ToString().Substring(0, 3) + "0s";
                            }
                            else
                            {
                                item = "?";
                            }
                            if (item != prev)
                            {
                                addShortcut(item, albumCount);
                            }
                            prev = item;
                        }
                        if (rbDate.Checked)
                        {
                            String item;
                            // Checked from newest to oldest, so each album takes the first band it
                            // fits. Added later than midnight today counts as today. The week and
                            // month bands are measured back from midnight today. The year bands
                            // compare calendar years.
                            if (pl.Added > DateTime.Today)
                            {
                                item = "New Today";
                            }
                            else if (pl.Added >= DateTime.Today.AddDays(-7))
                            {
                                item = "New This Week";
                            }
                            else if (pl.Added >= DateTime.Today.AddMonths(-1))
                            {
                                item = "New This Month";
                            }
                            else if (pl.Added.Year == DateTime.Now.Year)
                            {
                                item = "New This Year";
                            }
                            else if (pl.Added.Year == DateTime.Now.Year - 1)
                            {
                                item = "New Last Year";
                            }
                            else
                            {
                                item = "Older";
                            }
                            if (item != prev)
                            {
                                addShortcut(item, albumCount);
                            }
                            prev = item;
                        }
                        if (rbRanking.Checked)
                        {
                            String item;
                            // Ratings map to bands as follows: 0 is Unrated, 4.6 is Perfect, 4.5
                            // or 4 is Excellent, 3.2 is Very Good, exactly 3 or 2.5 is Good, 2.2
                            // is Average, and 2 or below (but not 0) is Poor.
                            if (pl.Rating == 0)
                            {
                                item = "Unrated";
                            }
                            else if (pl.Rating > 4.5)
                            {
                                item = "Perfect";
                            }
                            else if (pl.Rating > 3.5)
                            {
                                item = "Excellent";
                            }
                            else if (pl.Rating > 3)
                            {
                                item = "Very Good";
                            }
                            else if (pl.Rating > 2.4)
                            {
                                item = "Good";
                            }
                            else if (pl.Rating > 2)
                            {
                                item = "Average";
                            }
                            else
                            {
                                item = "Poor";
                            }
                            if (item != prev)
                            {
                                addShortcut(item, albumCount);
                            }
                            prev = item;
                        }
                        if (rbTracks.Checked)
                        {
                            String item;
                            // Counts of 7 or more are grouped into bands; for example, 12 tracks
                            // gives "10+". Smaller counts are labelled with the exact number, so 5
                            // tracks gives "5".
                            if (pl.TrackCount >= 30)
                            {
                                item = "30+";
                            }
                            else if (pl.TrackCount >= 20)
                            {
                                item = "20+";
                            }
                            else if (pl.TrackCount >= 15)
                            {
                                item = "15+";
                            }
                            else if (pl.TrackCount >= 10)
                            {
                                item = "10+";
                            }
                            else if (pl.TrackCount >= 7)
                            {
                                item = "7+";
                            }
                            else
                            {
                                item = pl.TrackCount.ToString();
                            }
                            if (item != prev)
                            {
                                addShortcut(item, albumCount);
                            }
                            prev = item;
                        }
                        if (rbPlays.Checked)
                        {
                            String item;
                            // Adding 0.99 before truncating rounds most fractions up: 2.3 becomes
                            // 3 and 2.0 stays 2, but 2.005 gives 2.995, which truncates to 2.
                            int aPlayCount = (int)(pl.AlbumPlayCount + 0.99);
                            item = aPlayCount.ToString("");
                            if (item != prev)
                            {
                                addShortcut(item, albumCount);
                            }
                            prev = item;
                        }


                        // Only albums accepted by DoPlot and within the trial limit are buffered.
                        // A control's position in this list is albumCount - 1, which matches the
                        // 1-based album numbers that the shortcuts and ShowPage use.
                        bufferedAlbumControls.Add(ac);
                    }
                }
            }
            Program.DoDebug("End loop @ "+DateTime.Now.ToLongTimeString());

            // The tag -1 marks the link as showing all albums rather than a particular album
            // number.
            if (ShortcutPages)
            {
                addShortcut("<All>", -1);
            }

            // Keeps the previous position. ShowPage clamps it into 1..Count if the new list is
            // shorter.
            ShowPage(currentAlbum);

            // Places the shortcut caption 2 px to the left of the link panel, whose contents were
            // just rebuilt.
            shortCutLabel.Left = linkPanel.Left - shortCutLabel.Width - 2;

            Cursor.Current = Cursors.Default;
            if ((Program.Licenced) || (albumCount < 20))
            {
                ShowMsg("");
            }

            Program.DoDebug("PLOT ALBUMS (end) @ "+DateTime.Now.ToLongTimeString());
        }
        #endregion

        /// <summary>
        /// Creates a link for one shortcut. The target album number is stored as a string in Tag
        /// for s_MouseClick to read. The running linkIndex sets each new link's child position in
        /// linkPanel.
        /// </summary>
        private void addShortcut(string key, int albumNo)
        {
            LinkLabel l = new LinkLabel();
            l.Text = key;
            l.Tag = albumNo.ToString();
            l.MouseClick += new MouseEventHandler(this.s_MouseClick);
            l.AutoSize = true;

            linkPanel.Controls.Add(l);
            linkPanel.Controls.SetChildIndex(l, linkIndex++);

            Program.DoDebug("Added ShortCut Link " + l.Text);
        }

        #region ShowPage

        /// <summary>
        /// Shows the page containing gotoAlbum without highlighting or opening the album's details.
        /// </summary>
        private void ShowPage(int gotoAlbum)
        {
            ShowPage(gotoAlbum, false);
        }
        /// <summary>
        /// Lays out the buffered controls that belong to the page containing album gotoAlbum
        /// (1-based). The page size comes from how many copies of the first control fit in
        /// pagedPanelInner. When highlight is true, that album is also selected and scrolled into
        /// view.
        /// </summary>
        private void ShowPage(int gotoAlbum, bool highlight)
        {
            shortcutPaged = false;

            int style = PageStyle;

            if (bufferedAlbumControls == null || bufferedAlbumControls.Count == 0)
            {
                pageTitle.Text = "Page 0 of 0 (0 albums)";
                return;
            }
            // Auto style: up to 100 albums use a single scrolling page (0), and more use fixed
            // pages (1).
            if (PageStyle == 2)
            {
                if (bufferedAlbumControls.Count <= 100)
                {
                    style = 0;
                }
                else
                {
                    style = 1;
                }
            }
            // The handler is removed first and then added only for style 1. This keeps at most one
            // subscription however often ShowPage runs; removing a handler that is not attached
            // does nothing.
            this.MouseWheel -= new MouseEventHandler(this.Form1_MouseWheel);
            if (style == 1)
            {
                this.MouseWheel += new MouseEventHandler(this.Form1_MouseWheel);
            }
            // A fallback origin. For cover views, and for the fixed-page spine view, it is
            // replaced below by the computed padding.
            firstOffset = new Point(3, 3);
            {
                if (style == 0)
                {
                    pageHeader.Visible = false;
                    pageLinkPanel.Visible = false;
                    pageLabel.Visible = false;
                }
                else
                {
                    pageHeader.Visible = true;
                    pageLinkPanel.Visible = true;
                    pageLabel.Visible = true;
                }

                AlbumControl gotoControl = null;

                // Clamps the target into 1..Count; for example, 0 becomes 1, and 500 with 120
                // albums becomes 120.
                if (gotoAlbum < 1)
                {
                    gotoAlbum = 1;
                }
                else if (gotoAlbum > bufferedAlbumControls.Count)
                {
                    gotoAlbum = bufferedAlbumControls.Count;
                }

                currentAlbum = gotoAlbum;

                pagedPanelInner.Controls.Clear();

                // In this mode the cover frame and detail panel take the place of the album grid,
                // and no paging is computed.
                if (screenConfig.isActive)
                {
                    pagedPanelInner.Controls.Add(coverFrame);
                    pagedPanelInner.Controls.Add(albumDetailPanel);
                    coverFrame.Visible = true;
                    albumDetailPanel.Visible = true;
                }
                else
                {
                    Program.DoDebug("SHOW PAGE starting from album " + gotoAlbum.ToString() + " on panel size " + pagedPanelInner.Size.ToString());

                    pageLinkPanel.Controls.Clear();

                    // Every control is assumed to be the same size as the first one after ReSize,
                    // so that size alone sets the grid.
                    AlbumControl firstControl = (AlbumControl)bufferedAlbumControls[0];
                    firstControl.ReSize();

                    int padding = 0;
                    if (AlbumControl.atype == AlbumControl.AlbumControlType.Cover)
                    {
                        padding = 8;
                    }

                    int offsetX = firstOffset.X, offsetY = firstOffset.Y;
                    // In non-paged styles, a 20 px margin is reserved along the axis the view
                    // grows in: the left edge for covers, the top edge for spines.
                    if (style != 1)
                    {
                        if (AlbumControl.atype == AlbumControl.AlbumControlType.Cover)
                        {
                            offsetX = 20;
                        }
                        else
                        {
                            offsetY = 20;
                        }
                    }

                    // With an 800x600 panel, 150x150 covers, padding 8 and offsets of 3: rows =
                    // (600+8-3)/158 = 3 and columns = (800+8-3)/158 = 5. Integer division drops
                    // the partial cell.
                    rows = (pagedPanelInner.Height + padding - offsetY) / (firstControl.Height + padding);
                    columns = (pagedPanelInner.Width + padding - offsetX) / (firstControl.Width + padding);

                    if (rows == 0) rows = 1;
                    if (columns == 0) columns = 1;

                    // Covers grow downward and spines grow sideways. A style above 1 multiplies
                    // that dimension; for example, style 3 gives 9 rows in place of 3. Style 0
                    // sets it from the album count; with 47 albums, 3 rows and 5 columns, rows =
                    // 47 + 2/5 = 47, which puts every album on one page.
                    if (AlbumControl.atype == AlbumControl.AlbumControlType.Cover)
                    {
                        if (style > 1)
                        {
                            rows = rows * style;
                        }
                        if (style == 0)
                        {
                            rows = bufferedAlbumControls.Count + (rows - 1) / columns;
                        }
                    }
                    else
                    {
                        if (style > 1)
                        {
                            columns = columns * style;
                        }
                        if (style == 0)
                        {
                            columns = bufferedAlbumControls.Count + (columns - 1) / rows;
                        }
                    }

                    int offset = 0, row = 0, col = 0;

                    if (rows == 0) rows = 1;
                    if (columns == 0) columns = 1;

                    pageful = rows * columns;

                    Program.DoDebug("Rows=" + rows + " Columns=" + columns + " based on control size " + firstControl.Size.ToString() + " + padding " + padding);

                    // This is a ceiling division. With 47 albums and 15 per page: (47+14)/15 = 4
                    // pages.
                    maxPages = (bufferedAlbumControls.Count + pageful - 1) / pageful;

                    // With 15 per page, album 31 gives page (31+14)/15 = 3, start 45-14 = 31 and
                    // finish 45. Album 46 gives page 4, start 46 and finish 60, which is then
                    // clamped to 47.
                    currentPage = (gotoAlbum + (pageful - 1)) / pageful;

                    int start = currentPage * pageful - (pageful - 1);

                    int finish = start + pageful - 1;

                    if (finish > bufferedAlbumControls.Count)
                    {
                        finish = bufferedAlbumControls.Count;
                    }

                    if (currentPage > maxPages)
                    {
                        currentPage = maxPages;
                    }

                    Program.DoDebug("Page=" + currentPage.ToString());

                    if (pageHeader.Visible)
                    {
                        pageTitle.Text = "Page " + currentPage.ToString() + " of " + maxPages.ToString()
                                + " (albums " + start.ToString() + " to " + finish.ToString() + " of "
                                + bufferedAlbumControls.Count.ToString() + ")";

                        // Lets pending messages run so the new title is painted before the
                        // controls are placed.
                        Application.DoEvents();

                        // The first page disables prevPage and shows its BackgroundImage3 image.
                        // Other pages restore iPP.
                        if (start == 1)
                        {
                            prevPage.BackgroundImage = prevPage.BackgroundImage3;
                            prevPage.Enabled = false;
                        }
                        else
                        {
                            prevPage.BackgroundImage = iPP;
                            prevPage.Enabled = true;
                        }

                        // Next is disabled when no album follows this page. With 47 albums and 15
                        // per page, page 3 (start 31) gives 46, which is not greater than 47, so
                        // Next stays enabled. Page 4 (start 46) gives 61, so Next is disabled.
                        if (start + pageful > bufferedAlbumControls.Count)
                        {
                            nextPage.BackgroundImage = nextPage.BackgroundImage3;
                            nextPage.Enabled = false;
                        }
                        else
                        {
                            nextPage.BackgroundImage = iNP;
                            nextPage.Enabled = true;
                        }
                    }

                    int paddingX = padding;
                    int paddingY = padding;

                    if (AlbumControl.atype == AlbumControl.AlbumControlType.Cover)
                    {
                        // Spreads the spare width evenly over columns + 1 gaps. (800-3-5*150)/6 =
                        // 7, so the first column starts at x = 7, and the gap also becomes
                        // paddingX.
                        paddingX = (pagedPanelInner.Width - offsetX - (columns * firstControl.Width)) / (columns + 1);
                        firstOffset.X = paddingX;
                        if (style == 1)
                        {
                            // Only fixed pages spread the spare height: (600-3-3*150)/4 = 36.
                            // Scrolling pages keep padding 8 between rows.
                            paddingY = (pagedPanelInner.Height - offsetY - (rows * firstControl.Height)) / (rows + 1);
                            firstOffset.Y = paddingY;
                        }
                    }
                    else
                    {
                        if (style == 1)
                        {
                            paddingX = (pagedPanelInner.Width - offsetX - (columns * firstControl.Width)) / (columns + 1);
                            firstOffset.X = paddingX;
                        }
                    }

                    // album is 1-based, while bufferedAlbumControls is 0-based, hence album - 1.
                    for (int album = start; album <= finish; album++)
                    {
                        AlbumControl ac = (AlbumControl)bufferedAlbumControls[album - 1];
                        ac.ReSize();

                        offset = album - start + 1;
                        if (AlbumControl.atype == AlbumControl.AlbumControlType.Cover)
                        {
                            // Covers fill row by row. With 5 columns, page slot 7 lands on row 2,
                            // column 2.
                            row = ((offset - 1) / columns) + 1;
                            col = offset - ((row - 1) * columns);
                        }
                        else
                        {
                            // Spines fill column by column. With 3 rows, page slot 7 lands on
                            // column 3, row 1.
                            col = ((offset - 1) / rows) + 1;
                            row = offset - ((col - 1) * rows);
                            // when filling no orpahns at the bottom
                            int orphans = rows - row;
                            int remaining = bufferedAlbumControls.Count - album;
                            if (remaining < orphans)
                            {
                                row = row + (orphans - remaining);
                            }
                        }
                        // x = firstOffset.X + (col-1)*(width+paddingX); with the figures above,
                        // column 2 is at 7 + 157 = 164.
                        Point newLocation = new Point(firstOffset.X + ((col - 1) * (firstControl.Width + paddingX)), firstOffset.Y + ((row - 1) * (firstControl.Height + paddingY)));
                        ac.Location = newLocation;

                        Program.DoDebug(". [" + album.ToString() + "] offset=" + offset.ToString() + " row=" + row.ToString() + " col=" + col.ToString() + " loc=" + ac.Location.ToString() + "=" + newLocation.ToString());

                        pagedPanelInner.Controls.Add(ac);

                        // Only a highlighted request remembers the control, and it is found only
                        // if it falls on the page being drawn.
                        if (album == gotoAlbum)
                        {
                            if (highlight)
                            {
                                gotoControl = ac;
                            }
                        }
                        Program.DoDebug(". . " + ac.PlayList.Artist + "/" + ac.PlayList.Name + " " + pagedPanelInner.Controls.Count.ToString());
                    }

                    // shortcut links
                    if (pageLinkPanel.Visible)
                    {
                        // Layout is held until all labels are added. The links show pages 1 to 3,
                        // the last three pages, and the current page with its neighbours, with
                        // ".." wherever numbers are skipped. With 20 pages and the current page
                        // 10, the result is 1 2 3 .. 9 10 11 .. 18 19 20. The current page is a
                        // plain label; the other pages are links whose Tag holds the page number
                        // for l_MouseClick.
                        pageLinkPanel.SuspendLayout();
                        int lastDisplayed = 0;
                        for (int i = 1; i <= maxPages; i++)
                        {
                            if (i < 4 || i > maxPages - 3 || (i > currentPage - 2 && i < currentPage + 2))
                            {
                                if (i != lastDisplayed + 1 && lastDisplayed != 0)
                                {
                                    Label dots = new Label();
                                    dots.AutoSize = true;
                                    dots.Text = "..";
                                    pageLinkPanel.Controls.Add(dots);
                                    Program.DoDebug("Added .. Link " + dots.Text);
                                }
                                if (i == currentPage)
                                {
                                    Label l = new Label();
                                    l.Text = i.ToString();
                                    l.AutoSize = true;
                                    pageLinkPanel.Controls.Add(l);

                                    Program.DoDebug("Added .. Link " + l.Text);
                                }
                                else
                                {
                                    LinkLabel l = new LinkLabel();
                                    l.Text = i.ToString();
                                    l.Tag = i.ToString();
                                    l.MouseClick += new MouseEventHandler(this.l_MouseClick);
                                    l.AutoSize = true;
                                    pageLinkPanel.Controls.Add(l);

                                    Program.DoDebug("Added Page Link " + l.Text);
                                }
                                lastDisplayed = i;
                            }
                        }
                        pageLinkPanel.ResumeLayout();
                    }
                    // Outside Selected mode the album's details are shown as well. Scrolling to
                    // the control is skipped for style 1, where a page fits the panel.
                    if (gotoControl != null)
                    {
                        if (CurrentMode != Mode.Selected)
                        {
                            showAlbumDetail(gotoControl, false);
                        }
                        HiliteAlbum(gotoControl, true);
                        if (style != 1)
                        {
                            pagedPanelInner.ScrollControlIntoView(gotoControl);
                        }
                        pagedPanelInner.Refresh();
                    }
                }
            }
        }
        #endregion
    }
}
