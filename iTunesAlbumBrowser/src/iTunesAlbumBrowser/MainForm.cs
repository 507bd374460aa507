/*
 * Main window of an album browser that controls the iTunes player through its COM library. The
 * constructor connects to the player, makes sure the settings key exists, applies the saved theme
 * and sets up the embedded browsers. Load then builds the filter presets, reads settings,
 * subscribes to player events, parses the library XML and draws the albums. Play events update the
 * now-playing panel through Invoke. In catalog mode they also start a background thread whose web
 * results return through showNowPlaying_MoreFromWeb, which caches them as HTML files beside the
 * covers. A separate background thread fetches a web page and reports the connection state and any
 * newer version through notifyUpdate.
 */
using System;
using System.Drawing;
using System.Collections;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;
using System.Collections.Generic;
using IO = System.IO;
using System.Resources;
using System.Threading;

using iTunesLib;
using System.Runtime.InteropServices; // DllImport
using System.Security.Permissions;
using System.Data;
using CustomControlLibrary;
using System.Diagnostics;

namespace iTunesAlbumBrowser
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// showNowPlaying restarts elTimer with elCount at 0 whenever no lyrics are found; Load
        /// starts posTimer after the albums are drawn.
        /// </summary>
        System.Windows.Forms.Timer elTimer = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer posTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Each row has an integer Value and a string Label and is bound to filterPresets. The
        /// Value groups the row: 0 heading, 1 and 2 filters, 3 genres, 4 playlists.
        /// </summary>
        DataTable presets = new DataTable();

        System.Drawing.Size fixedEditSize = new Size(800, 650);

        /// <summary>
        /// The update thread writes this flag. The play handler starts the web lookup for extra
        /// album details only while it is true.
        /// </summary>
        public bool InternetAvailable = true;
        private int AlbumMinTracks = 7;
        private int ArtistMinTracks = 7;
        /// <summary>
        /// Passed to the library parser as its star threshold when the XML is parsed.
        /// </summary>
        private int ArtistMinStars = 3;
        private string BackupDrive = "E:";
        /// <summary>
        /// When true, showNowPlaying falls back to GetEvilLyrics for file tracks that carry no
        /// lyrics of their own.
        /// </summary>
        private bool EvilLyrics = true;
        private int PageStyle = 2;
        private bool ShortcutPages = true;
        private bool PagePerClick = true;
        private bool PlaylistLeft = true;
        public bool PlayAlbumNow = true;
        /// <summary>
        /// Gates both the update thread started at the end of Load and the new-version prompt in
        /// notifyUpdate.
        /// </summary>
        private bool CheckVersion = true;
        public string AmazonServer = ".co.uk";
        private string prevPlaylistName = "";
        private int currentPage = 1;
        private int currentAlbum = 1;
        private string selectedAlbumId = "";
        private string beforeText = "";
        private string FilterPlaylistName = "";
        private System.Drawing.Rectangle frmRectangle = new System.Drawing.Rectangle();
        private string beforeLyricsText = "";
        /// <summary>
        /// Sits under the application folder; Load creates the Catalog folder, so the path exists
        /// after Load.
        /// </summary>
        private string htmlFolder = AppDomain.CurrentDomain.BaseDirectory + "Catalog/";


        #region constructor
        /// <summary>
        /// Each step up to the player connection must succeed before settings are read. If the
        /// connection fails, cancelOpen is set and the constructor returns early, so the theme, the
        /// browsers and the panel layout are left unset.
        /// </summary>
        public MainForm()
        {
            Program.DoDebug("Form started");

            InitializeComponent();
            Program.DoDebug("Components Initialised");


            if (Program.Licenced & !Program.Beta)
            {
                this.purchaseToolStripMenuItem.Enabled = false;
            }

            using (Graphics g = this.CreateGraphics())
            {
                // 96 DPI is normal scaling. Above it, four text fields lose 2 points of font size
                // and the right panel is widened in proportion.
                Dpi = g.DpiY;
                if (Dpi > 96)
                {
                    // Reduce the font size of some items
                    this.txt_artist.Font = new System.Drawing.Font(this.txt_artist.Font.FontFamily, this.txt_artist.Font.Size - 2, this.txt_artist.Font.Style);
                    this.txt_song.Font = new System.Drawing.Font(this.txt_song.Font.FontFamily, this.txt_song.Font.Size - 2, this.txt_song.Font.Style);
                    this.txt_album.Font = new System.Drawing.Font(this.txt_album.Font.FontFamily, this.txt_album.Font.Size - 2, this.txt_album.Font.Style);
                    this.filterText.Font = new System.Drawing.Font(this.filterText.Font.FontFamily, this.filterText.Font.Size - 2, this.filterText.Font.Style);

                    // The multiplication runs before the division, so the integer result keeps its
                    // precision: a width of 200 at 120 DPI gives 200*120/96 = 250, and at 144 DPI
                    // it gives 300.
                    rightPanel.Width = rightPanel.Width * (int)Dpi/96;
                }
            }

            // msgLine is static and used by both ShowMsg overloads, so it must be set before the
            // first ShowMsg call; this assignment is that point.
            msgLine = statusText;
            ShowMsg("Connecting to iTunes ...");
            // Pumps pending messages so the status text paints before the COM connection below
            // blocks the UI thread.
            System.Windows.Forms.Application.DoEvents();

            try
            {
                // Creating the COM object starts or attaches to the player. It throws if that
                // fails, and the catch sets cancelOpen so MainForm_Load returns at once.
                myiTunes = new iTunesLib.iTunesAppClass();
            }
            catch (Exception myException)
            {
                MessageBox.Show("Problem encountered connecting iTunes. Please start iTunes before starting Album Browser.",
                    "Cannot Connect to iTunes", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Program.DoDebug("EXCEPTION: " + myException.Message);
                cancelOpen = true;
                return;
            }

            // Registry.GetValue answers null, not the default, while the key itself is missing, as
            // it is on the first run; so the key is made before any setting is read.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\iTunesAlbumBrowser").Close();
            FlavourWinLib.Flavour.SetFlavour(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "Theme", "").ToString());
            // screenConfig is given this form and fpExtender; the two handlers below run when
            // theme editing starts and finishes.
            screenConfig = new FlavourWinLib.Config(this, fpExtender);
            screenConfig.FlavourEditStart += new FlavourWinLib.FlavourEditStartHandler(Config_FlavourEditStart);
            screenConfig.FlavourEditFinish += new FlavourWinLib.FlavourEditFinishHandler(Config_FlavourEditFinish);

            // Copies the buttons' current images into the i* fields.
            saveImages();

            albumPage.AllowWebBrowserDrop = false;
            albumPage.WebBrowserShortcutsEnabled = false;
            // Setting the form as ObjectForScripting lets script in the page reach the form's
            // public members through window.external.
            albumPage.ObjectForScripting = this;
            albumPage.ScriptErrorsSuppressed = true;

            mainBrowser.DocumentText = "Loading...";

            // Puts pFS 52 pixels from the top and 1 from the left, 2 pixels narrower and 79 pixels
            // shorter than the form. The anchors let it keep those margins when the window is
            // resized.
            this.pFS.Location = new System.Drawing.Point(1, 52);
            this.pFS.Width = this.Width - 2;
            this.pFS.Height = this.Height - 79;
            this.pFS.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom) |
                AnchorStyles.Left | AnchorStyles.Right;

            mainBrowser.AllowWebBrowserDrop = false;
            mainBrowser.WebBrowserShortcutsEnabled = false;
            mainBrowser.ObjectForScripting = this;
            mainBrowser.ScriptErrorsSuppressed = true;

            fullNP.ObjectForScripting = this;
            fullNP.ScriptErrorsSuppressed = true;

        } // MainForm

        /// <summary>
        /// Runs after the constructor. It does nothing if the player connection failed, because
        /// myiTunes would be unset.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            if (cancelOpen)
                return;

            // Filter presets: rows of Value 0 are headings, 4 are the player's playlists; parseXml
            // adds the genres.
            presets.Columns.Add("Value", typeof(int));
            presets.Columns.Add("Label", typeof(string));
            presets.Rows.Add(new object[] { 0, "Filters" });
            presets.Rows.Add(new object[] { 1, "Albums with Covers" });
            presets.Rows.Add(new object[] { 1, "Albums without Covers" });
            presets.Rows.Add(new object[] { 1, "Tagged Albums" });
            presets.Rows.Add(new object[] { 2, "Possible Compilations" });
            presets.Rows.Add(new object[] { 0, "Playlists" });
            // Adds one Value 4 row per playlist in the player's library, named as the player names
            // it.
            foreach (IITPlaylist pl in myiTunes.LibrarySource.Playlists)
            {
                presets.Rows.Add(new object[] { 4, pl.Name });
            }

            // Creates the cache folders under the application folder. Directory.CreateDirectory
            // does nothing for folders that already exist, so repeat runs are harmless.
            foreach (string folder in new string[] { "Covers", "Reviews", "Albums", "Catalog" })
            {
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + folder);
            }
            // The album detail HTML built in showNowPlaying_MoreFromWeb links this stylesheet from
            // the Albums folder by absolute path.
            CopyStringToHtmlFolder(AppDomain.CurrentDomain.BaseDirectory + "Albums\\", Properties.Resources.albumcss, "album.css", false);

            GetOptions();
            GetWindowSettings();
            GetFavourites();
            showThemes();

            // These delegates are the targets that worker and event threads pass to Invoke, so
            // their methods run on the UI thread.
            lookupalbumhandler = new LookupAlbumHandler(showNowPlaying);
            lookupalbumhandler_morefromweb = new LookupAlbumHandler_MoreFromWeb(showNowPlaying_MoreFromWeb);
            notifyUpdateHandler = new NotifyUpdateHandler(notifyUpdate);

            // Subscribes to the player's events only after the options, window settings and
            // favourites have been read.
            myiTunes.OnPlayerPlayEvent += new _IiTunesEvents_OnPlayerPlayEventEventHandler(myiTunes_OnPlayerPlayEvent);
            myiTunes.OnPlayerStopEvent += new _IiTunesEvents_OnPlayerStopEventEventHandler(myiTunes_OnPlayerStopEvent);
            myiTunes.OnQuittingEvent += new _IiTunesEvents_OnQuittingEventEventHandler(myiTunes_OnQuittingEvent);
            myiTunes.OnCOMCallsDisabledEvent += new _IiTunesEvents_OnCOMCallsDisabledEventEventHandler(myiTunes_OnCOMCallsDisabledEvent);
            myiTunes.OnCOMCallsEnabledEvent += new _IiTunesEvents_OnCOMCallsEnabledEventEventHandler(myiTunes_OnCOMCallsEnabledEvent);

            // parseXml builds lp, the parsed library that showNowPlaying and the album drawing
            // look albums up in.
            parseXml();
            PlotAlbums();
            posTimer.Start();
            StartEvilLyrics();

            if (CheckVersion)
            {
                // Runs the version check on a background thread so the web request cannot freeze
                // the window. IsBackground keeps the thread from holding the process open at exit.
                Thread updateThread = new Thread(new ThreadStart(checkForUpdates));
                updateThread.IsBackground = true;
                updateThread.Start();
            }
        }
        #endregion constructor


        /// <summary>
        /// Moves playlistFrame into the panel chosen by PlaylistLeft and hides the other panel.
        /// Controls.Add takes the frame out of its previous parent, so calling this again switches
        /// sides.
        /// </summary>
        private void PositionPlaylist()
        {
            if (!PlaylistLeft)
            {
                this.rightPanel.Controls.Add(this.playlistFrame);
                this.rightPanel.Visible = true;
                this.playlistPanel.Visible = false;
            }
            else
            {
                this.playlistPanel.Controls.Add(this.playlistFrame);
                this.playlistPanel.Visible = true;
                this.rightPanel.Visible = false;
            }
            this.playlistFrame.BringToFront();
        }

        /// <summary>
        /// Keeps references to the images shown on the toolbar buttons and the page buttons in the
        /// i* fields.
        /// </summary>
        private void saveImages()
        {
            this.iEq = this.eq.Image;
            this.iFf = this.next.Image;
            this.iPlay = this.play.Image;
            this.iViz = this.viz.Image;
            this.iFilter = this.filterR.Image;
            this.iClose = this.closeAll.Image;
            this.iMax = this.max.Image;
            this.iPP = this.prevPage.BackgroundImage;
            this.iNP = this.nextPage.BackgroundImage;
        }

        /// <summary>
        /// Asks the player to come to the front when it opens a dialog, then shows its equaliser
        /// window.
        /// </summary>
        private void ShowEQ()
        {
            myiTunes.ForceToForegroundOnDialog = true;
            myiTunes.EQWindow.Visible = true;
        }


        #region update stuff
        /// <summary>
        /// Runs on the update thread. It sets InternetAvailable and reports to notifyUpdate on the
        /// UI thread through Invoke: connected with the version read from the page, or not
        /// connected on a failed status or any exception.
        /// </summary>
        private void checkForUpdates()
        {
            try
            {
                string url = "http://albumbrowser.example/index.html";
                HttpWebRequest wReq = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse wRes = (HttpWebResponse)wReq.GetResponse();
                // Only an OK status counts as connected; any other status takes the else branch
                // and reports no connection.
                if (wRes.StatusCode == HttpStatusCode.OK)
                {
                    System.IO.Stream receiveStream = wRes.GetResponseStream();
                    StreamReader sr = new StreamReader(receiveStream);
                    String line = sr.ReadToEnd();
                    sr.Close();
                    wRes.Close();

                    InternetAvailable = true;

                    // A version is only read when the "HTTP 404 Not Found" text is not found past
                    // the first character of the page.
                    if (line.IndexOf("HTTP 404 Not Found") <= 0)
                    {
                        // The marker text is 34 characters long. Skipping past it and cutting at
                        // the next "]" keeps what sits between the brackets, so "...Windows
                        // [2.1]..." yields "2.1".
                        line = line.Substring(line.IndexOf("iTunes Album Browser for Windows [") + 34);
                        line = line.Substring(0, line.IndexOf("]"));

                        Console.WriteLine("  CI:Update UI on main thread [" + artist + "/" + album + "]");
                        // Invoke waits until notifyUpdate has finished on the UI thread.
                        this.Invoke(notifyUpdateHandler, new object[] { true, Program.Version, line });
                    }

                }
                else
                {
                    InternetAvailable = false;
                    this.Invoke(notifyUpdateHandler, new object[] { false, Program.Version, "" });
                }
            }
            catch
            {
                // Covers request, read and parse failures alike, including a missing marker or a
                // missing closing bracket.
                InternetAvailable = false;
                this.Invoke(notifyUpdateHandler, new object[] { false, Program.Version, "" });
            }
        }


        /// <summary>
        /// Rebuilds the theme submenu from scratch: the default entry, one entry per known theme, a
        /// separator, then Create New Theme and Edit. Clearing first lets it be called again after
        /// the theme changes without duplicating entries.
        /// </summary>
        private void showThemes()
        {
            this.themesToolStripMenuItem.DropDownItems.Clear();

            ToolStripMenuItem xpMenu = new ToolStripMenuItem();
            xpMenu.Text = "XP Blue (Default)";
            xpMenu.Click += new System.EventHandler(themeClick);
            this.themesToolStripMenuItem.DropDownItems.Add(xpMenu);
            // An empty FlavourDesc means no theme is applied, so the default entry is the checked
            // one.
            if (FlavourWinLib.Flavour.FlavourDesc == "")
                xpMenu.Checked = true;

            for (int i = 0; i < FlavourWinLib.Flavour.AllFlavours.Count; i++)
            {
                string flvName = FlavourWinLib.Flavour.AllFlavours[i].ToString();
                ToolStripMenuItem menu = new ToolStripMenuItem();
                menu.Text = flvName;
                menu.Click += new System.EventHandler(themeClick);
                this.themesToolStripMenuItem.DropDownItems.Add(menu);
                if (flvName == FlavourWinLib.Flavour.FlavourDesc)
                {
                    menu.Checked = true;
                }
            }

            this.themesToolStripMenuItem.DropDownItems.Add(new ToolStripSeparator());

            ToolStripMenuItem newMenu = new ToolStripMenuItem();
            newMenu.Text = "Create New Theme";
            newMenu.Click += new System.EventHandler(newTheme_Click);
            this.themesToolStripMenuItem.DropDownItems.Add(newMenu);

            ToolStripMenuItem editMenu = new ToolStripMenuItem();
            editMenu.Text = "Edit";
            editMenu.Click += new System.EventHandler(editTheme_Click);
            // Edit is only offered while a named theme is applied; the default entry cannot be
            // edited.
            if (FlavourWinLib.Flavour.FlavourDesc == "")
            {
                editMenu.Enabled = false;
            }
            else
            {
                editMenu.Enabled = true;
            }
            this.themesToolStripMenuItem.DropDownItems.Add(editMenu);
        }


        /// <summary>
        /// Called on the UI thread through Invoke from checkForUpdates. It shows the connection
        /// state and, if checking is enabled or an update was asked for, offers the newer version.
        /// </summary>
        public void notifyUpdate(bool connected, string oldVersion, string newVersion)
        {
            if (connected)
            {
                this.connected.Image = Properties.Resources.connected;
                this.connected.ToolTipText = "Connected to Internet";
                if (this.CheckVersion || this.RequestedUpdate)
                {
                    // see if a new version is available
                    if (newVersion.CompareTo(oldVersion) > 0)
                    {
                        DialogResult dgr = MessageBox.Show("Version " + newVersion + " of iTunes Album Browser is available.\nCurrent version is " + oldVersion + "\nDo you want to go to the web page to download it?",
                            "New Version", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                        if (dgr == DialogResult.Yes)
                        {
                            System.Diagnostics.Process.Start("http://albumbrowser.example/index.html");
                        }
                    }
                    else
                    {
                        // "Up to date" is only shown when the user asked for the check; the check
                        // at startup stays silent.
                        if (this.RequestedUpdate)
                        {
                            MessageBox.Show("Version " + oldVersion + " is up to date.", "Version Check");
                        }
                    }
                }
            }
            else
            {
                // A failed check only changes the status icon and tooltip; no dialog is shown.
                this.connected.Image = Properties.Resources.unconnected;
                this.connected.ToolTipText = "NOT Connected to Internet";
            }
        }

        #endregion update stuff


        #region display

        // User Interface Routines
        // Display Message
        public static void ShowMsg(string txt)
        {
            // Both overloads write to the static msgLine, which the constructor sets; this one
            // does not repaint until the UI thread is next idle.
            msgLine.Text = txt;
            Program.DoDebug(txt);
        }

        public static void ShowMsg(string txt, bool refreshScreen)
        {
            // The second parameter only selects this overload; DoEvents repaints the status line
            // at once, even while the caller keeps the UI thread busy.
            msgLine.Text = txt;
            System.Windows.Forms.Application.DoEvents();
            Program.DoDebug(txt);
        }

        #endregion display

        void myiTunes_OnQuittingEvent()
        {
            // Closes this application when the player quits, since nothing can be controlled
            // without it.
            System.Windows.Forms.Application.Exit();

        }


        void myiTunes_OnPlayerStopEvent(object trk)
        {
            try
            {
                // Lyrics shown for the stopped track are written into it only when saving is
                // enabled, something was found, and the track is a file or CD track that has no
                // lyrics yet, so existing lyrics are never overwritten.
                if (savedLyrics != "" && this.SaveLyrics)
                {
                    if (trk is IITFileOrCDTrack)
                    {
                        IITFileOrCDTrack iTrack = (IITFileOrCDTrack)trk;
                        if (iTrack.Lyrics == null || iTrack.Lyrics == "")
                        {
                            iTrack.Lyrics = savedLyrics;
                            Program.DoDebug("Saved Lyrics in iTunes track: " + iTrack.Name);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure writing to the track is logged and otherwise ignored so the player
                // event cannot fail.
                Program.DoDebug("EXCEPTION saving lyrics in mp3: " + e.Message);
                Program.DoDebug(e.StackTrace);
            }
        }

        void myiTunes_OnPlayerPlayEvent(object trk)
        {
            try
            {
                // if iTunes stops do not update the UI
                if (myiTunes.PlayerState == ITPlayerState.ITPlayerStateStopped)
                    return;

                // The event passes the track as an object; any failure here, including the cast,
                // is swallowed by the empty catch.
                IITTrack iTrack = (IITTrack)trk;
                System.Console.WriteLine("*");
                System.Console.WriteLine("OnPlayerPlayEvent: (Start) [" + iTrack.Artist + "/" + iTrack.Album + "/" + iTrack.Name + "]");

                Program.DoDebug("Playing " + iTrack.Name);
                // currentTrack is what the background web lookup receives below.
                currentTrack = iTrack;

                // Update UI to show track
                Console.WriteLine("OnPlayerPlayEvent: Update basic UI on main thread [" + iTrack.Artist + "/" + iTrack.Album + "]");
                // Invoke is synchronous, so showNowPlaying runs on the UI thread and compares
                // against lastNPArtist and lastNPAlbum before they are updated below, that is,
                // against the previous track.
                this.Invoke(lookupalbumhandler, new object[] { iTrack });

                if (CurrentMode == Mode.Catalog)
                {
                    if (GetExtraInfo && InternetAvailable)
                    {
                        // Called before a new lookup thread is created for the new track.
                        AbortNowPlayingThread();

                        // Create a thread to update the UI with extra info from the web
                        Console.WriteLine("OnPlayerPlayEvent: Start background thread to get web info [" + iTrack.Artist + "/" + iTrack.Album + "]");
                        // Runs npThreadStart at below-normal priority as a background thread, so
                        // it does not hold the process open at exit.
                        nowplayingThread = new Thread(new ParameterizedThreadStart(npThreadStart));
                        nowplayingThread.Priority = ThreadPriority.BelowNormal;
                        nowplayingThread.Name = "nowplayingThread";
                        nowplayingThread.IsBackground = true;
                        nowplayingThread.Start(currentTrack);
                    }

                    // Recorded only in catalog mode; showNowPlaying uses these to tell whether the
                    // album has changed.
                    lastNPAlbum = iTrack.Album;
                    lastNPArtist = iTrack.Artist;
                }

                Console.WriteLine("OnPlayerPlayEvent: (End) [" + iTrack.Artist + "/" + iTrack.Album + "]");
            }
            catch { }
        }


        // Use a thread to get the Now Playing images and review from the web
        public void npThreadStart(object o)
        {
            // Runs on the now-playing thread. Works out artist and album from either a player
            // track or an album control, asks ArtworkManager for reviews, track listing and track
            // count, and hands them to showNowPlaying_MoreFromWeb through Invoke. For any other
            // argument the names stay empty and the empty results are still sent.
            ArtworkManager aw = new ArtworkManager();
            try
            {
                string npArtist = "";
                string npAlbum = "";
                string reviews = "";
                string trackListing = "";
                int trackCount = 0;

                if (o is IITTrack)
                {
                    IITTrack iTrack = (IITTrack)o;
                    // GetArtist is used for the track's artist here, and that name is the one
                    // passed to the lookup and on to the UI.
                    npArtist = GetArtist(iTrack);
                    npAlbum = iTrack.Album;

                    Console.WriteLine("  npThreadStart: (Start) [" + iTrack.Artist + "/" + iTrack.Album + "]");
                    aw.GetExtraInfo(npArtist, npAlbum, out reviews, out trackListing, out trackCount);
                }
                else if (o is AlbumControl)
                {
                    AlbumControl ac = (AlbumControl)o;
                    npArtist = ac.PlayList.Artist;
                    npAlbum = ac.PlayList.Name;

                    Console.WriteLine("  npThreadStart: (Start) [" + ac.PlayList.Artist + "/" + ac.PlayList.Name + "]");
                    aw.GetExtraInfo(ac.PlayList.Artist, ac.PlayList.Name, out reviews, out trackListing, out trackCount);
                }

                Console.WriteLine("  npThreadStart: Update UI on main thread [" + npArtist + "/" + npAlbum + "]");
                // Invoke waits for the UI update, so the results are shown and cached before this
                // thread disposes its ArtworkManager.
                this.Invoke(lookupalbumhandler_morefromweb, new object[] { reviews, trackListing, trackCount, npArtist, npAlbum });
                Console.WriteLine("  npThreadStart: (End) [" + npArtist + "/" + npAlbum + "]");
            }
            catch (System.Threading.ThreadAbortException e)
            {
                Console.WriteLine("***Thread - caught ThreadAbortException - resetting.");
                Console.WriteLine("Exception message: {0}\n{1}", e.Message, e.StackTrace);
                // ResetAbort cancels the abort, so the thread continues past the catch and still
                // reaches Dispose below.
                System.Threading.Thread.ResetAbort();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // A COM failure, for example while reading the track, is logged and the thread
                // ends without updating the UI.
                Console.WriteLine("***COMException.");
            }

            aw.Dispose();
        }

        /// <summary>
        /// Runs on the UI thread for each play event, and with null when nothing plays. It records
        /// the now-playing track, album and album control, then in catalog mode refreshes the
        /// detail panel. Cover, review and album links are reloaded only when artist or album
        /// differ from the last ones played; lyrics are reloaded every time.
        /// </summary>
        private void showNowPlaying(IITTrack t)
        {
            bool updated = false;

            try
            {
                // Set the now playing track only after the dummy has been setup
                nowPlayingTrack = t;

                // A null track gives the key "", which is then simply looked up in both maps.
                String key = t == null ? "" : iTunesLibraryParser.Track.MakeAlbumKey(GetArtist(t), t.Album, t.Compilation);
                if (lp._albums.ContainsKey(key))
                {
                    nowPlayingAlbum = lp._albums[key] as iTunesLibraryParser.Playlist;
                }
                else
                {
                    nowPlayingAlbum = null;
                }

                // allAlbumControls maps the same album key to the control drawn for that album, if
                // one has been drawn.
                if (allAlbumControls.ContainsKey(key))
                {
                    nowPlayingAlbumControl = allAlbumControls[key] as AlbumControl;
                }
                else
                {
                    nowPlayingAlbumControl = null;
                }

                // Changing the detail to the now playing only applies to catalog mode.  
                if (CurrentMode == Mode.Catalog)
                {
                    // A null track hides the details and shows "Nothing Playing"; the lookups
                    // above have already cleared the album and its control.
                    if (t == null)
                    {
                        detailMain.Visible = false;
                        NoDetail.Text = "Nothing Playing";
                    }
                    else
                    {
                        detailMain.Visible = true;
                        txt_song.Visible = true;
                        detailInnerPanel.Height = 85;

                        string t_artist = t.Artist;
                        string t_album = t.Album;
                        string t_song = t.Name;
                        // The player rates 0 to 100 with 20 per star, so a rating of 70 becomes
                        // 3.5 stars.
                        double rating = t.Rating / 20d;

                        Console.WriteLine("  showNowPlaying: (Start) Detect playing of [" + t_artist + " - " + t_song + "]");

                        // Get rid of the artists name in front of the song construct
                        string theSong = t_song.Replace(t_artist + " - ", "");

                        // Update the ui
                        txt_artist.Text = t_artist;
                        // The text field shows the shortened title, so a track named "Artist -
                        // Song" by "Artist" shows as "Song". The full name in t_song is what the
                        // lyric lookup receives.
                        txt_song.Text = theSong;
                        txt_album.Text = t_album;

                        ShowNPStars(rating);
                        txtLyrics.Text = "";

                        // Check if artist or album have changed
                        t_artist = GetArtist(nowPlayingTrack);
                        // t_artist is re-read through GetArtist before the comparison, and from
                        // here on that name is used for the cover, the cache files and the lyric
                        // lookup.
                        if (t_artist != lastNPArtist || t_album != lastNPAlbum)
                        {
                            updated = true;

                            // Update locally available info
                            lastReview = "";
                            lastLinks = "";

                            // Get the image for the individual track being played, unless it is part of a compilation
                            // in which case get the image for the album
                            ArtworkManager am = new ArtworkManager();
                            // Compilation tracks look up their cover with an empty artist, so
                            // every track of the compilation shares one cover.
                            if (t.Compilation)
                                CoverArt.BackgroundImage = CustomControlLibrary.Imaging.GenerateThumbnail(am.GetCover("", t_album, false, false), CoverArt.Size);
                            else
                                CoverArt.BackgroundImage = CustomControlLibrary.Imaging.GenerateThumbnail(am.GetCover(t_artist, t_album, false, false), CoverArt.Size);
                            am.Dispose();

                            // If no cover is found the blank CD image is used, scaled to the same
                            // size.
                            if (CoverArt.BackgroundImage == null)
                                CoverArt.BackgroundImage = CustomControlLibrary.Imaging.GenerateThumbnail(Properties.Resources.blankcd, CoverArt.Size);

                            albumPage.Visible = false;
                            reviewText.Visible = false;
                            npReviews.Enabled = false;

                            // Show a locally saved review
                            string reviewFileName = ArtworkManager.CoverFileName(t_artist, t.Album).Replace("Covers", "Reviews").Replace(".jpg", ".html");
                            // The review cache path is the cover path with "Covers" changed to
                            // "Reviews" and ".jpg" to ".html". String.Replace changes every
                            // occurrence, so the cover path must hold each word only where it is
                            // meant to.
                            if (File.Exists(reviewFileName))
                            {
                                StreamReader reviewReader = new StreamReader(reviewFileName);
                                string review = reviewReader.ReadToEnd();
                                reviewReader.Close();
                                setReviewTextInNP(review);
                                lastReview = review;
                                reviewText.Visible = true;
                                npReviews.Enabled = true;
                            }

                            // Show locally saved album details
                            string albumFileName = ArtworkManager.CoverFileName(t_artist, t.Album).Replace("Covers", "Albums").Replace(".jpg", ".html");
                            // The album details cache is found the same way under "Albums". Both
                            // cached files are shown at once; newer web results may replace them
                            // when they arrive.
                            if (File.Exists(albumFileName))
                            {
                                StreamReader albumReader = new StreamReader(albumFileName);
                                string links = albumReader.ReadToEnd();
                                albumReader.Close();
                                lastLinks = links;
                                albumPage.DocumentText = links;
                                albumPage.Visible = true;
                            }

                            // getMore receives the same artist and album used for the cache files.
                            getMore(t_artist, t_album);
                        }

                        if (t is IITFileOrCDTrack)
                        {
                            IITFileOrCDTrack fileTrack = (IITFileOrCDTrack)t;
                            // Lyrics stored in a file track win. Otherwise the GetEvilLyrics
                            // lookup is tried when enabled, and an empty result restarts elTimer
                            // from a count of 0.
                            if (fileTrack.Kind == ITTrackKind.ITTrackKindFile && fileTrack.Lyrics != null && fileTrack.Lyrics != "")
                            {
                                txtLyrics.Text = fileTrack.Lyrics;
                            }
                            else if (EvilLyrics)
                            {
                                txtLyrics.Text = GetEvilLyrics(t_artist, t_song);
                                if (txtLyrics.Text == "")
                                {
                                    if (elTimer.Enabled)
                                        elTimer.Stop();
                                    elCount = 0;
                                    elTimer.Start();
                                }
                            }
                            else
                            {
                                txtLyrics.Text = "";
                            }
                        }

                        // savedLyrics is taken before the placeholder text below is set, so the
                        // stop handler never writes "[Click and create lyrics]" into a track.
                        savedLyrics = txtLyrics.Text;
                        detailMainPanel.Refresh();
                        if (txtLyrics.Text == "")
                            txtLyrics.Text = "[Click and create lyrics]";

                        Console.WriteLine("  showNowPlaying: (End) [" + t_artist + " - " + t_song + "]");
                    }
                }
            }
            catch { }
            finally
            {
                // In the finally block, so the full-screen view is refreshed even when the update
                // above fails or nothing plays; it is told whether the album changed.
                if (FullScreenNP)
                {
                    makeFullScreenNP(updated);
                }
            }

        }

        /// <summary>
        /// Runs on the UI thread with the web results from npThreadStart. It shows and caches the
        /// track listing and review as HTML files beside the covers, may offer to correct the
        /// album's track count, and refreshes the full-screen view.
        /// </summary>
        private void showNowPlaying_MoreFromWeb(string t_reviews, string t_tracklisting, int t_trackcount, string t_artist, string t_album)
        {
            Console.WriteLine("    showNowPlaying2: (Start) Show Covert Art and Lyrics: [" + t_artist + "/" + t_album + "]");

            // Update the information
            // t_tracklisting will be an empty string "" if we could not find the review
            if (t_tracklisting == "" && t_reviews == "")
            {
                // With neither a listing nor a review there is nothing to show, so the panel is
                // hidden and no cache file is written.
                albumPage.Visible = false;
            }
            else
            {
                // The page body holds only the track listing; the review goes to its own browser
                // below. The stylesheet is linked from the Albums folder, where Load copied it.
                string html = "<HEAD>\n" +
                    "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + System.AppDomain.CurrentDomain.BaseDirectory + "Albums\\" + "album.css\">\n" +
                    "</HEAD>\n" +
                    "<BODY>" + t_tracklisting + "\n</BODY>";
                html = makeBullets(html);

                // Store these so we only refresh if these change
                lastLinks = html;

                albumPage.DocumentText = html;
                albumPage.Visible = true;

                // save album details to an HTML file
                string htmlFileName = ArtworkManager.CoverFileName(t_artist, t_album).Replace("Covers", "Albums").Replace(".jpg", ".html");
                // A failed write, for example to an unwritable folder, is ignored; the page is
                // still shown and the writer is closed if it was opened.
                StreamWriter fw = null;
                try
                {
                    fw = new StreamWriter(htmlFileName);
                    fw.WriteLine(html);
                }
                catch
                {
                    // just continue
                }
                finally
                {
                    if (fw != null)
                        fw.Close();
                }
            }

            // The review is cached and shown only when the web returned one, so an empty review
            // leaves any review already on screen.
            if (t_reviews != "")
            {
                // save the review to an HTML file
                string reviewFileName = ArtworkManager.CoverFileName(t_artist, t_album).Replace("Covers", "Reviews").Replace(".jpg", ".html");
                StreamWriter rw = null;
                try
                {
                    rw = new StreamWriter(reviewFileName);
                    rw.WriteLine(t_reviews);
                }
                catch
                {
                    // just continue
                }
                finally
                {
                    if (rw != null)
                        rw.Close();
                }

                lastReview = t_reviews;
                setReviewTextInNP(t_reviews);
                reviewText.Visible = true;
                npReviews.Enabled = true;
            }

            // Update the track count to the the total track - this is a one off request per album - in future it will use the
            // data that has been collect until the user requests a track count update from the menu
            if (CheckTrackCount && t_trackcount > 0 && t_artist != "" && t_album != "" && playlistType == iTunesLibraryParser.Playlist.PlaylistClass.Album)
            {
                try
                {
                    // The track count check runs once per artist and album: a saved row for the
                    // pair skips it, whatever the user answered before.
                    if (_trackCounts._TrackCounts.FindByArtistAlbum(t_artist, t_album) == null)
                    {
                        // not already seen this artist/album
                        if (CurrentMode != MainForm.Mode.Selected)
                        {
                            iTunesLibraryParser.Track.MakeAlbumKey(t_artist, t_album, false);
                        }
                        if (nowPlayingAlbum != null)
                        {
                            iTunesLibraryParser.Playlist pl = nowPlayingAlbum;
                            // The user is only asked when the web count exceeds the album's
                            // AbsoluteMaxTracks. For example 14 against 12 asks; 10 against 12
                            // does nothing and saves no row.
                            if (t_trackcount > pl.AbsoluteMaxTracks)
                            {
                                DialogResult dgr = MessageBox.Show("Change the album track count for " + t_artist + "/" + t_album + " to " + t_trackcount.ToString() + "?",
                                    "System Detected Album Track Count", MessageBoxButtons.YesNo);
                                if (dgr == DialogResult.Yes)
                                {
                                    // Actually update the track count in memory so the playlist can display it
                                    pl.SetAlbumTrackCount(t_trackcount);
                                    ShowMsg("NOTICE: Set Total Track Count for " + t_artist + " / " + t_album + " to " + t_trackcount.ToString());
                                }

                                // Remember that we have told the user (no need to see it again next time)
                                _trackCounts._TrackCounts.AddTrackCountsRow(t_artist, t_album, t_trackcount);
                                // The row is added and saved on both Yes and No, so the same
                                // question is not asked again.
                                SaveTrackCounts();
                            }
                        }
                    }
                }
                catch { }
            }

            // Refreshes the full-screen view without signalling an album change, since the album
            // was already shown.
            if (FullScreenNP)
            {
                makeFullScreenNP(false);
            }

            Console.WriteLine("    showNowPlaying2: (End) [" + t_artist + "/" + t_album + "]");

        }

        #region Set the Intel

        // Shows the review html in the reviewText browser
        private void setReviewTextInNP(string rtext)
        {
            // Wraps the review in a page using the name of detailPanel's back colour as the
            // background and a Tahoma font, then makeReviewStars turns the result into the page's
            // document text.
            String reviewText_in = "<BODY bgcolor=" + detailPanel.BackColor.Name + "><font face='Tahoma' size=2>" + rtext + "</font></BODY>";
            reviewText.DocumentText = makeReviewStars(reviewText_in);
        }

        // Print track rating in track information panel - nothing to do with iTunes
        private void ShowNPStars(double newStars)
        {
            // Converts stars back to the player's 0 to 100 scale: 3.5 stars becomes 70.
            ShowNPStars( (int)(newStars * 20) );
        }

        /// <summary>
        /// Star k shows half when the rating is exactly 20k-10 and full when it is at least 20k,
        /// otherwise empty. A rating of 70 gives three full stars, a half fourth star and an empty
        /// fifth.
        /// </summary>
        private void ShowNPStars(int newRating)
        {
            if (newRating == 10)
            {
                this.star1.Image = Properties.Resources.halfstar;
            }
            else if (newRating >= 20)
            {
                this.star1.Image = Properties.Resources.fullstar;
            }
            else
            {
                this.star1.Image = Properties.Resources.emptystar;
            }

            //Stars 2
            if (newRating == 30)
            {
                this.star2.Image = Properties.Resources.halfstar;
            }
            else if (newRating >= 40)
            {
                this.star2.Image = Properties.Resources.fullstar;
            }
            else
            {
                this.star2.Image = Properties.Resources.emptystar;
            }

            //Stars 3
            if (newRating == 50)
            {
                this.star3.Image = Properties.Resources.halfstar;
            }
            else if (newRating >= 60)
            {
                this.star3.Image = Properties.Resources.fullstar;
            }
            else
            {
                this.star3.Image = Properties.Resources.emptystar;
            }

            //Stars 4
            if (newRating == 70)
            {
                this.star4.Image = Properties.Resources.halfstar;
            }
            else if (newRating >= 80)
            {
                this.star4.Image = Properties.Resources.fullstar;
            }
            else
            {
                this.star4.Image = Properties.Resources.emptystar;
            }

            //Stars 5
            if (newRating == 90)
            {
                this.star5.Image = Properties.Resources.halfstar;
            }
            else if (newRating >= 100)
            {
                this.star5.Image = Properties.Resources.fullstar;
            }
            else
            {
                this.star5.Image = Properties.Resources.emptystar;
            }
        }

        /// <summary>
        /// Called with a star value, such as one chosen in the page. Writes the new rating to the
        /// now-playing track, then updates the star images, the parsed album and its control, the
        /// main playlist and the full-screen view. It needs a track playing, because
        /// nowPlayingTrack is used without a null check.
        /// </summary>
        public void ChangeNowPlayingScore(double newStars)
        {
            // Stars become the 0 to 100 scale, so 3 stars is 60. Choosing the same value again
            // drops it by 10, so 60 becomes 50, two and a half stars.
            int rating = (int)(newStars * 20);
            // Toggle back once if already set to this value
            if (nowPlayingTrack.Rating == rating)
                rating -= 10;

            // The rating is read back from the track below, so every display uses the value the
            // player holds after the write.
            nowPlayingTrack.Rating = rating;

            string theStars = new string('*', nowPlayingTrack.Rating / 20);
            if (nowPlayingTrack.Rating % 20 == 10)
                theStars += "½";

            ShowNPStars(nowPlayingTrack.Rating);

            // change track score on track control if displayed
            if (nowPlayingAlbum != null)
            {
                iTunesLibraryParser.Playlist pl = nowPlayingAlbum;
                pl.Tracks();    // seem to have to do this to get the xml data into a filteredtrack
                                // you can lose this line and it almost works but will not be able to save track
                                // ratings for some tracks if a local track has been rescored
                pl.ChangeRating(nowPlayingTrack.Name, nowPlayingTrack.Rating);
                if (nowPlayingAlbumControl != null)
                {
                    nowPlayingAlbumControl.Refresh();
                }
            }

            // The main playlist is found by the artist and title shown in the text fields, and its
            // rating is passed in stars.
            mainPlaylist.ChangeRating(txt_artist.Text, txt_song.Text, nowPlayingTrack.Rating / 20d);

            if (FullScreenNP)
            {
                makeFullScreenNP(false);
            }
        }


        #endregion Set the Intel


        /// <summary>
        /// Parses the library XML into lp, then rebuilds the genre rows of the presets and rebinds
        /// the filter list. Any failure only shows a message, leaving the presets and bindings as
        /// they were.
        /// </summary>
        private void parseXml()
        {
            try
            {
                Program.DoDebug("ParseXml");
                ShowMsg("Scanning iTunes XML ...");
                // iTunesXMLPath points at the library file; the catch below asks the user to check
                // that path under Options.
                lp = new iTunesLibraryParser.LibraryParser(iTunesXMLPath);
                System.Windows.Forms.Application.DoEvents();
                Cursor.Current = Cursors.WaitCursor;
                // The filter is empty and ArtistMinStars is passed as the star threshold.
                lp.ParseLibrary("", ArtistMinStars);
                Program.DoDebug("Build Searchnames");

                SortedList names = iTunesLibraryParser.LibraryParser.SearchNames;

                // A refresh parses again, so the genres of the last parse go first.
                foreach (DataRow genre in presets.Select("Value = 3 OR Label = 'Genres'"))
                {
                    presets.Rows.Remove(genre);
                }
                // The Genres heading is added last, so genres always follow the playlists in the
                // list.
                presets.Rows.Add(new object[] { 0, "Genres" });

                // SearchNames is a static list on the parser, filled by the parse above; each of
                // its values becomes a Value 3 row.
                foreach (string name in names.Values)
                {
                    presets.Rows.Add(new object[] { 3, name });
                }

                Program.DoDebug("Built Searchnames");

                this.filterPresets.DataSource = presets;
                this.filterPresets.ValueMember = "Value";
                this.filterPresets.DisplayMember = "Label";

                filterText.Text = "";

                // Removing each handler before adding it leaves exactly one subscription, however
                // often the XML is parsed again.
                filterPresets.SelectedIndexChanged -= new EventHandler(filterPresets_SelectedIndexChanged);
                filterPresets.SelectedValueChanged -= new EventHandler(filterPresets_SelectedValueChanged);
                filterPresets.SelectedIndexChanged += new EventHandler(filterPresets_SelectedIndexChanged);
                filterPresets.SelectedValueChanged += new EventHandler(filterPresets_SelectedValueChanged);

                Program.DoDebug("Refreshed poplist");
                Cursor.Current = Cursors.Default;

                ShowMsg("");
            }
            catch (Exception e)
            {
                // The error is shown in the status line as well as in a dialog, because the status
                // line otherwise keeps the "Scanning" text.
                ShowMsg("Problem Scanning XML : " + e.Message);
                MessageBox.Show("Problem Scanning XML. Please check you have specified a valid path under Options", "Invalid XML");
            }
            Program.DoDebug("End ParseXml");
        }

    }
}
