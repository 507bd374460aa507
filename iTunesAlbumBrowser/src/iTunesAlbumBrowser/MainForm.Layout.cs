using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CustomControlLibrary;
using iTunesLib;
using iTunesLibraryParser;

namespace iTunesAlbumBrowser
{
    public partial class MainForm
    {
        #region state shared by the partial files
        /// <summary>
        /// Catalog and NowPlaying are one state under two names: the detail column follows the player.
        /// </summary>
        public enum Mode { Catalog, NowPlaying = Catalog, Selected }

        public static Mode CurrentMode = Mode.Catalog;
        public static float Dpi = 96;
        public static bool GetLargeArtwork = true;
        public static LibraryParser secondLibrary;
        public static Playlist.PlaylistClass playlistType = Playlist.PlaylistClass.Album;
        static ToolStripStatusLabel msgLine;

        public Favourites _favourites;
        TrackCounts _trackCounts;
        LibraryParser lp;
        iTunesAppClass myiTunes;
        FlavourWinLib.Config screenConfig;
        Thread nowplayingThread;
        LookupAlbumHandler lookupalbumhandler;
        LookupAlbumHandler_MoreFromWeb lookupalbumhandler_morefromweb;
        NotifyUpdateHandler notifyUpdateHandler;

        bool Admin, AutoLookup, CheckTrackCount, FullScreenNP, GetExtraInfo, JukeboxMode, OpenLinks, RequestedUpdate, SaveLyrics;
        bool cancelOpen, dragging, escaped, frmIsResizing, maximized, moving, shortcutPaged;
        int columns, rows, pageful, maxPages, newPage, scrollPages, currentShortcutNumber, elCount;
        int frmWidth, frmHeight, frmLastWidth, frmLastHeight, moveX, moveY, linkIndex, paintFrozen;
        Hashtable allAlbumControls = new Hashtable();
        Hashtable morePlaylists = new Hashtable();
        ArrayList bufferedAlbumControls;
        IITTrack currentTrack, nowPlayingTrack;
        Playlist nowPlayingAlbum;
        AlbumControl nowPlayingAlbumControl, hilitedAlbum;
        Control srcControl;
        Rectangle dragBox;
        Point firstOffset;
        Size lastSize;
        FormWindowState lastWS;
        System.Windows.Forms.Timer endOfClicks;
        Image iClose, iEq, iFf, iFilter, iMax, iNP, iPP, iPlay, iViz;
        string iTunesXMLPath = "", lastLinks = "", lastNPAlbum = "", lastNPArtist = "", lastReview = "", savedLyrics = "";

        const int WM_SETREDRAW = 0x000B;
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
        #endregion

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region controls
        private FlavourWinLib.FlavourPropertiesExtender fpExtender;
        private ToolTip toolTip1;
        private OpenFileDialog findPicDialog;
        private MenuStrip mainMenu;
        private ToolStripMenuItem fileMenu, refreshMenu, optionsMenu, buildTapMenu, generateCatalogToolStripMenuItem, watchFoldersMenu, overlay, exitMenu;
        private ToolStripMenuItem viewMenu, jukeMenu, miMax, themesToolStripMenuItem;
        private ToolStripMenuItem playMenu, playNowMI, enqueueMI;
        private ToolStripMenuItem helpMenu, docsMenu, webMenu, updatesMenu, purchaseToolStripMenuItem, licenceKeyMenu, reRequestMenu, aboutMenu;
        private ContextMenuStrip acMenu;
        private ToolStripMenuItem playNowItem, playNextItem, playAlbumNowItem, tagAlbumAsFavouriteToolStripMenuItem, markAsCompilationToolStripMenuItem;
        private ToolStripMenuItem findCoverItem, fromFileItem, fromWebItem, googleItem, clearItem, clearRefreshItem;
        private ToolStripMenuItem importAlbumArtintoiTunesToolStripMenuItem, hideAlbumItem, deleteAlbumToolStripMenuItem, pruneToolStripMenuItem;
        private Panel formHeader, rbContainer, sliderBox, timeLine, vol;
        private Label cArtist, cTrack, time, timeleft;
        private ExtendedButton prev, play, next, eq, viz, closeAll, max, min, fullscreen, filterR;
        private PictureBox spkr, mute, pictureBox1;
        private iTunesRadioGroup displayGroup, arrangeGroup, sizeGroup, sortGroup, npTabs;
        private iTunesRadioButton rbCover, rbSpine, rbAlbumView, rbArtistView, rbGenreView, rbSmall, rbMedium, rbLarge, rbMinimal;
        private iTunesRadioButton rbAlbum, rbArtist, rbDate, rbRanking, rbTracks, rbPlays, rbYear;
        private iTunesRadioButton npCover, npLyrics, npReviews, npMore;
        private TextBox filterText;
        private ComboBox filterPresets;
        private Panel outerPanel, pagedPanel, pageHeader, shortcutBar, pagedPanelInner, webPanel, webBar;
        private ExtendedButton prevPage, nextPage;
        private Label pageTitle, pageLabel, shortCutLabel;
        private FlowLayoutPanel pageLinkPanel, linkPanel;
        private Button closeWeb, exitFS;
        private LinkLabel backLabel;
        private WebBrowser mainBrowser, albumPage, reviewText, fullNP;
        private Splitter splitter1;
        private Panel detailMainPanel, detailTitleBar, detailMain, detailInnerPanel, detailPanel, coverPanelInner, CoverArt, lyricsPanel, reviewsPanel, morePanel;
        private Label detailTitle, NoDetail, txt_artist, txt_album, txt_song;
        private PictureBox change, coverPB, star1, star2, star3, star4, star5;
        private ExtendedButton toggleFS;
        private TextBox txtLyrics;
        private TabControl albums;
        private Panel pFS, rightPanel, playlistPanel, playlistFrame, dropTargets;
        public PlaylistLibrary.APlaylistClass mainPlaylist;
        private PictureBox playNow, queue, playIcon;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel statusText, connected;
        private ToolStripProgressBar progress;
        private Panel coverFrame, coverPic, albumDetailPanel, headerPanel, stripe;
        private Label coverArtist, coverTitle, coverStars, coverInfo, artist, album, info2, detailTrack, trackTime, trackStars;
        #endregion

        private static ToolStripMenuItem MenuItem(string text, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            if (click != null)
                item.Click += click;
            return item;
        }

        private static ExtendedButton ImageButton(string name, string text, Image image, int x, int y, int width)
        {
            ExtendedButton b = new ExtendedButton();
            b.Name = name;
            b.Text = text;
            b.Image = image;
            b.TextImageRelation = TextImageRelation.Overlay;
            b.FlatStyle = FlatStyle.Flat;
            b.Location = new Point(x, y);
            b.Size = new Size(width, 24);
            return b;
        }

        private static iTunesRadioButton Radio(string name, string text, int width)
        {
            iTunesRadioButton r = new iTunesRadioButton();
            r.Name = name;
            r.Text = text;
            r.Size = new Size(width, 22);
            return r;
        }

        private static iTunesRadioGroup RadioGroup(string name, int x, int y, int width, params iTunesRadioButton[] buttons)
        {
            iTunesRadioGroup g = new iTunesRadioGroup();
            g.Name = name;
            g.Location = new Point(x, y);
            g.Size = new Size(width, 22);
            g.Controls.AddRange(buttons);
            return g;
        }

        private static Label TextLabel(string name, string text, int x, int y, int width, int height)
        {
            Label l = new Label();
            l.Name = name;
            l.Text = text;
            l.Location = new Point(x, y);
            l.Size = new Size(width, height);
            return l;
        }

        private static PictureBox Picture(string name, Image image, int x, int y, int width, int height)
        {
            PictureBox p = new PictureBox();
            p.Name = name;
            p.Image = image;
            p.Location = new Point(x, y);
            p.Size = new Size(width, height);
            return p;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.fpExtender = new FlavourWinLib.FlavourPropertiesExtender(this.components);
            this.toolTip1 = new ToolTip(this.components);
            this.findPicDialog = new OpenFileDialog();
            this.findPicDialog.Filter = "Images|*.jpg;*.jpeg;*.png;*.gif;*.bmp";
            this.SuspendLayout();
            this.ClientSize = new Size(1000, 720);

            // 
            // mainMenu
            // 
            this.mainMenu = new MenuStrip();
            this.mainMenu.Name = "mainMenu";
            this.fileMenu = MenuItem("&File", null);
            this.refreshMenu = MenuItem("&Refresh", this.refreshToolStripMenuItem_Click);
            this.optionsMenu = MenuItem("&Options...", this.preferencesToolStripMenuItem_Click);
            this.buildTapMenu = MenuItem("&Build \"iTAB Tagged Albums\" Playlist", this.buildTAP_Click);
            this.generateCatalogToolStripMenuItem = MenuItem("&Generate Catalog", this.generateCatalogToolStripMenuItem_Click);
            this.generateCatalogToolStripMenuItem.Visible = false;
            this.watchFoldersMenu = MenuItem("&Watch Folders", this.watchFoldersToolStripMenuItem_Click);
            this.overlay = MenuItem("O&verlay Second Library...", this.overlay_Click);
            this.overlay.Visible = false;
            this.exitMenu = MenuItem("E&xit", this.exitToolStripMenuItem_Click);
            this.fileMenu.DropDownItems.AddRange(new ToolStripItem[] { this.refreshMenu, this.optionsMenu, this.buildTapMenu, this.generateCatalogToolStripMenuItem, this.watchFoldersMenu, this.overlay, new ToolStripSeparator(), this.exitMenu });
            this.viewMenu = MenuItem("&View", null);
            this.jukeMenu = MenuItem("&Jukebox (Full Screen)", this.jukeToolStripMenuItem_Click);
            this.miMax = MenuItem("Full Screen &Now Playing", this.miMax_Click);
            this.themesToolStripMenuItem = MenuItem("&Themes", null);
            this.viewMenu.DropDownItems.AddRange(new ToolStripItem[] { this.jukeMenu, this.miMax, this.themesToolStripMenuItem });
            this.playMenu = MenuItem("&Play", null);
            this.playNowMI = MenuItem("Play Current &Album Now", this.playNowMI_Click);
            this.enqueueMI = MenuItem("&Enqueue Current Album", this.enqueueMI_Click);
            this.playMenu.DropDownItems.AddRange(new ToolStripItem[] { this.playNowMI, this.enqueueMI });
            this.helpMenu = MenuItem("&Help", null);
            this.docsMenu = MenuItem("Online &Documentation", this.onlineDocumentationToolStripMenuItem_Click);
            this.webMenu = MenuItem("&Web Site", this.webToolStripMenuItem_Click);
            this.updatesMenu = MenuItem("Check for &Updates", this.checkForUpdatesToolStripMenuItem_Click);
            this.purchaseToolStripMenuItem = MenuItem("&Purchase", this.purchaseToolStripMenuItem_Click);
            this.licenceKeyMenu = MenuItem("Enter &Licence Key...", this.enterLicenceKeyToolStripMenuItem_Click);
            this.reRequestMenu = MenuItem("&Re-request Licence Key", this.reRequestLicenceKeyToolStripMenuItem_Click);
            this.aboutMenu = MenuItem("&About", this.aboutToolStripMenuItem_Click);
            this.helpMenu.DropDownItems.AddRange(new ToolStripItem[] { this.docsMenu, this.webMenu, this.updatesMenu, new ToolStripSeparator(), this.purchaseToolStripMenuItem, this.licenceKeyMenu, this.reRequestMenu, new ToolStripSeparator(), this.aboutMenu });
            this.mainMenu.Items.AddRange(new ToolStripItem[] { this.fileMenu, this.viewMenu, this.playMenu, this.helpMenu });

            // 
            // acMenu
            // 
            this.acMenu = new ContextMenuStrip(this.components);
            this.acMenu.Name = "acMenu";
            this.playNowItem = MenuItem("Play Now", this.playNow_Click);
            this.playNextItem = MenuItem("Enqueue", this.playNext_Click);
            this.playAlbumNowItem = MenuItem("Play Album NOW", this.playAlbumNOW_Click);
            this.tagAlbumAsFavouriteToolStripMenuItem = MenuItem("Tag Album as Favourite", this.tagAlbumAsFavouriteToolStripMenuItem_Click);
            this.markAsCompilationToolStripMenuItem = MenuItem("Mark as Compilation", this.markAsCompilationToolStripMenuItem_Click);
            this.findCoverItem = MenuItem("Find Cover", this.findCoverToolStripMenuItem_Click);
            this.fromFileItem = MenuItem("From File...", this.fromFileToolStripMenuItem_Click);
            this.fromWebItem = MenuItem("From Web...", this.fromWebToolStripMenuItem_Click);
            this.googleItem = MenuItem("Google Image Search", this.googleImageSearchToolStripMenuItem_Click);
            this.clearItem = MenuItem("Clear (No Cover)", this.clearToolStripMenuItem_Click);
            this.clearRefreshItem = MenuItem("Clear && Refresh", this.clearRefreshToolStripMenuItem_Click);
            this.findCoverItem.DropDownItems.AddRange(new ToolStripItem[] { this.fromFileItem, this.fromWebItem, this.googleItem, this.clearItem, this.clearRefreshItem });
            this.importAlbumArtintoiTunesToolStripMenuItem = MenuItem("Import Album Art into iTunes", this.importAlbumArtintoiTunesToolStripMenuItem_Click);
            this.hideAlbumItem = MenuItem("Hide Album (Uncheck Tracks in iTunes)", this.hideAlbumuncheckTracksInITunesToolStripMenuItem_Click);
            this.deleteAlbumToolStripMenuItem = MenuItem("Delete Album", this.deleteAlbumToolStripMenuItem_Click);
            this.pruneToolStripMenuItem = MenuItem("Prune", this.pruneToolStripMenuItem_Click);
            this.acMenu.Items.AddRange(new ToolStripItem[] { this.playNowItem, this.playNextItem, this.playAlbumNowItem, new ToolStripSeparator(), this.tagAlbumAsFavouriteToolStripMenuItem, this.markAsCompilationToolStripMenuItem, this.findCoverItem, this.importAlbumArtintoiTunesToolStripMenuItem, new ToolStripSeparator(), this.hideAlbumItem, this.deleteAlbumToolStripMenuItem, this.pruneToolStripMenuItem });
            this.acMenu.Opening += new System.ComponentModel.CancelEventHandler(this.acMenu_Opening);
            this.acMenu.Closing += new ToolStripDropDownClosingEventHandler(this.acMenu_Closing);

            // 
            // formHeader: title bar with the transport, the position bar and the window buttons
            // 
            this.formHeader = new Panel();
            this.formHeader.Name = "formHeader";
            this.formHeader.Dock = DockStyle.Top;
            this.formHeader.Size = new Size(1000, 28);
            this.formHeader.BackColor = Color.SteelBlue;
            this.formHeader.ForeColor = Color.White;
            this.formHeader.Paint += new PaintEventHandler(this.rbContainer_Paint);
            this.formHeader.MouseDown += new MouseEventHandler(this.movePanel_MouseDown);
            this.formHeader.MouseMove += new MouseEventHandler(this.movePanel_MouseMove);
            this.formHeader.MouseUp += new MouseEventHandler(this.movePanel_MouseUp);
            this.prev = ImageButton("prev", "|<", Properties.Resources.rewind, 4, 2, 28);
            this.prev.Click += new EventHandler(this.prev_Click);
            this.play = ImageButton("play", ">", Properties.Resources.play, 34, 2, 28);
            this.play.Image2 = Properties.Resources.pause;
            this.play.BackgroundImage2 = Properties.Resources.play_on;
            this.play.BackgroundImage3 = Properties.Resources.pause_on;
            this.play.Click += new EventHandler(this.play_Click);
            this.play.MouseEnter += new EventHandler(this.play_MouseEnter);
            this.play.MouseLeave += new EventHandler(this.play_MouseLeave);
            this.next = ImageButton("next", ">|", Properties.Resources.forward, 64, 2, 28);
            this.next.Image2 = Properties.Resources.forward_on;
            this.next.Click += new EventHandler(this.next_Click);
            this.next.MouseEnter += new EventHandler(this.next_MouseEnter);
            this.next.MouseLeave += new EventHandler(this.next_MouseLeave);
            this.eq = ImageButton("eq", "EQ", Properties.Resources.eq, 98, 2, 32);
            this.eq.Image2 = Properties.Resources.eq_on;
            this.eq.Click += new EventHandler(this.extendedButton1_Click);
            this.eq.MouseEnter += new EventHandler(this.eq_MouseEnter);
            this.eq.MouseLeave += new EventHandler(this.eq_MouseLeave);
            this.viz = ImageButton("viz", "Viz", Properties.Resources.viz, 132, 2, 32);
            this.viz.Image2 = Properties.Resources.viz_on;
            this.viz.Click += new EventHandler(this.viz_Click);
            this.viz.MouseEnter += new EventHandler(this.viz_MouseEnter);
            this.viz.MouseLeave += new EventHandler(this.viz_MouseLeave);
            this.mute = Picture("mute", Properties.Resources.mute, 170, 6, 16, 16);
            this.mute.MouseClick += new MouseEventHandler(this.mute_MouseClick);
            this.vol = new Panel();
            this.vol.Name = "vol";
            this.vol.Location = new Point(188, 9);
            this.vol.Size = new Size(50, 10);
            this.vol.BackColor = Color.LightSteelBlue;
            this.vol.ForeColor = Color.Navy;
            this.vol.Paint += new PaintEventHandler(this.vol_Paint);
            this.vol.MouseClick += new MouseEventHandler(this.vol_MouseClick);
            this.spkr = Picture("spkr", Properties.Resources.speaker, 240, 6, 16, 16);
            this.spkr.MouseClick += new MouseEventHandler(this.spkr_MouseClick);
            this.sliderBox = new Panel();
            this.sliderBox.Name = "sliderBox";
            this.sliderBox.Location = new Point(264, 1);
            this.sliderBox.Size = new Size(330, 26);
            this.sliderBox.Visible = false;
            this.cArtist = TextLabel("cArtist", "", 0, 0, 165, 13);
            this.cTrack = TextLabel("cTrack", "", 165, 0, 165, 13);
            this.time = TextLabel("time", "", 0, 13, 40, 13);
            this.timeLine = new Panel();
            this.timeLine.Name = "timeLine";
            this.timeLine.Location = new Point(42, 16);
            this.timeLine.Size = new Size(246, 7);
            this.timeLine.BackColor = Color.LightSteelBlue;
            this.timeLine.ForeColor = Color.Navy;
            this.timeLine.Paint += new PaintEventHandler(this.timeLine_Paint);
            this.timeleft = TextLabel("timeleft", "", 290, 13, 40, 13);
            this.sliderBox.Font = new Font(this.Font.FontFamily, 7f);
            this.sliderBox.Controls.AddRange(new Control[] { this.cArtist, this.cTrack, this.time, this.timeLine, this.timeleft });
            this.fullscreen = ImageButton("fullscreen", "[]", Properties.Resources.full, 0, 2, 24);
            this.min = ImageButton("min", "_", Properties.Resources.min, 0, 2, 24);
            this.max = ImageButton("max", "+", Properties.Resources.max, 0, 2, 24);
            this.max.Image2 = Properties.Resources.normal;
            this.closeAll = ImageButton("closeAll", "X", Properties.Resources.close, 0, 2, 24);
            this.closeAll.Image2 = Properties.Resources.normal;
            ExtendedButton[] windowButtons = { this.fullscreen, this.min, this.max, this.closeAll };
            for (int i = 0; i < windowButtons.Length; i++)
            {
                windowButtons[i].Location = new Point(this.ClientSize.Width - 26 * (windowButtons.Length - i), 2);
                windowButtons[i].Anchor = AnchorStyles.Top | AnchorStyles.Right;
            }
            this.fullscreen.MouseClick += new MouseEventHandler(this.fullscreen_MouseClick);
            this.min.MouseClick += new MouseEventHandler(this.min_MouseClick);
            this.max.MouseClick += new MouseEventHandler(this.max_MouseClick);
            this.closeAll.MouseClick += new MouseEventHandler(this.closeAll_MouseClick);
            this.toolTip1.SetToolTip(this.closeAll, "Exit");
            this.toolTip1.SetToolTip(this.max, "Maximize Window");
            this.formHeader.Controls.AddRange(new Control[] { this.prev, this.play, this.next, this.eq, this.viz, this.mute, this.vol, this.spkr, this.sliderBox, this.fullscreen, this.min, this.max, this.closeAll });

            // 
            // rbContainer: the toolbar with the view choices and the filter
            // 
            this.rbContainer = new Panel();
            this.rbContainer.Name = "rbContainer";
            this.rbContainer.Dock = DockStyle.Top;
            this.rbContainer.Height = 50;
            this.rbContainer.Resize += new EventHandler(this.rbContainer_Resize);
            this.rbCover = Radio("rbCover", "Covers", 60);
            this.rbSpine = Radio("rbSpine", "Spines", 60);
            this.rbCover.CheckedChanged += new EventHandler(this.rbCover_CheckedChanged);
            this.rbSpine.CheckedChanged += new EventHandler(this.rbSpine_CheckedChanged);
            this.displayGroup = RadioGroup("displayGroup", 4, 2, 130, this.rbCover, this.rbSpine);
            this.rbAlbumView = Radio("rbAlbumView", "Albums", 62);
            this.rbArtistView = Radio("rbArtistView", "Artists", 62);
            this.rbGenreView = Radio("rbGenreView", "Genres", 62);
            this.rbAlbumView.CheckedChanged += new EventHandler(this.rbAlbumView_CheckedChanged);
            this.rbArtistView.CheckedChanged += new EventHandler(this.rbArtistView_CheckedChanged);
            this.rbGenreView.CheckedChanged += new EventHandler(this.rbGenreView_CheckedChanged);
            this.arrangeGroup = RadioGroup("arrangeGroup", 140, 2, 196, this.rbAlbumView, this.rbArtistView, this.rbGenreView);
            this.rbSmall = Radio("rbSmall", "Small", 56);
            this.rbMedium = Radio("rbMedium", "Medium", 62);
            this.rbLarge = Radio("rbLarge", "Large", 56);
            this.rbMinimal = Radio("rbMinimal", "Minimal", 62);
            this.rbSmall.Click += new EventHandler(this.rbSmall_Click);
            this.rbMedium.Click += new EventHandler(this.rbMedium_Click);
            this.rbLarge.Click += new EventHandler(this.rbLarge_Click);
            this.rbMinimal.Click += new EventHandler(this.rbSize_CheckedChanged);
            this.sizeGroup = RadioGroup("sizeGroup", 342, 2, 250, this.rbSmall, this.rbMedium, this.rbLarge, this.rbMinimal);
            this.rbAlbum = Radio("rbAlbum", "Album", 56);
            this.rbArtist = Radio("rbArtist", "Artist", 56);
            this.rbDate = Radio("rbDate", "Added", 56);
            this.rbRanking = Radio("rbRanking", "Rating", 56);
            this.rbTracks = Radio("rbTracks", "Tracks", 56);
            this.rbPlays = Radio("rbPlays", "Plays", 56);
            this.rbYear = Radio("rbYear", "Year", 56);
            this.rbAlbum.CheckedChanged += new EventHandler(this.rbAlbum_CheckedChanged);
            this.rbArtist.CheckedChanged += new EventHandler(this.rbArtist_CheckedChanged);
            this.rbDate.CheckedChanged += new EventHandler(this.rbDate_CheckedChanged);
            this.rbRanking.CheckedChanged += new EventHandler(this.rbRanking_CheckedChanged);
            this.rbTracks.CheckedChanged += new EventHandler(this.rbTracks_CheckedChanged);
            this.rbPlays.CheckedChanged += new EventHandler(this.rbPlays_CheckedChanged);
            this.rbYear.CheckedChanged += new EventHandler(this.rbYear_CheckedChanged);
            this.sortGroup = RadioGroup("sortGroup", 4, 26, 404, this.rbAlbum, this.rbArtist, this.rbDate, this.rbRanking, this.rbTracks, this.rbPlays, this.rbYear);
            this.filterText = new TextBox();
            this.filterText.Name = "filterText";
            this.filterText.Location = new Point(600, 3);
            this.filterText.Size = new Size(150, 20);
            this.filterText.TextChanged += new EventHandler(this.filterText_TextChanged);
            this.filterText.Validated += new EventHandler(this.filterText_Validated);
            this.filterText.KeyPress += new KeyPressEventHandler(this.filterText_KeyPress);
            this.filterR = ImageButton("filterR", "v", Properties.Resources.filter, 752, 1, 24);
            this.filterR.Image2 = Properties.Resources.filterC;
            this.filterR.Click += new EventHandler(this.filterR_Click);
            this.filterR.MouseDown += new MouseEventHandler(this.filterR_MouseDown);
            this.filterR.MouseUp += new MouseEventHandler(this.filterR_MouseUp);
            this.toolTip1.SetToolTip(this.filterR, "Filter presets / clear the filter");
            this.filterPresets = new ComboBox();
            this.filterPresets.Name = "filterPresets";
            this.filterPresets.DropDownStyle = ComboBoxStyle.DropDownList;
            this.filterPresets.DrawMode = DrawMode.OwnerDrawVariable;
            this.filterPresets.Location = new Point(600, 26);
            this.filterPresets.Size = new Size(176, 21);
            this.filterPresets.DrawItem += new DrawItemEventHandler(this.filterPresets_DrawItem);
            this.filterPresets.MeasureItem += new MeasureItemEventHandler(this.filterPresets_MeasureItem);
            this.filterPresets.DropDown += new EventHandler(this.filterPresets_DropDown);
            this.filterPresets.DropDownClosed += new EventHandler(this.filterPresets_DropDownClosed);
            this.filterPresets.Click += new EventHandler(this.filterPresets_Click);
            this.filterPresets.MouseLeave += new EventHandler(this.filterPresets_MouseLeave);
            this.rbContainer.Controls.AddRange(new Control[] { this.displayGroup, this.arrangeGroup, this.sizeGroup, this.sortGroup, this.filterText, this.filterR, this.filterPresets });

            // 
            // pagedPanel: page header, shortcut links and the album area
            // 
            this.pageHeader = new Panel();
            this.pageHeader.Name = "pageHeader";
            this.pageHeader.Dock = DockStyle.Top;
            this.pageHeader.Size = new Size(740, 26);
            this.prevPage = ImageButton("prevPage", "<", null, 2, 1, 24);
            this.prevPage.BackgroundImage = Properties.Resources.pgL;
            this.prevPage.BackgroundImage2 = Properties.Resources.pgLa;
            this.prevPage.BackgroundImage3 = Properties.Resources.pgLd;
            this.prevPage.Click += new EventHandler(this.prevPage_Click);
            this.prevPage.MouseEnter += new EventHandler(this.prevPage_MouseEnter);
            this.prevPage.MouseLeave += new EventHandler(this.prevPage_MouseLeave);
            this.pageTitle = TextLabel("pageTitle", "", 30, 6, 300, 16);
            this.nextPage = ImageButton("nextPage", ">", null, 334, 1, 24);
            this.nextPage.BackgroundImage = Properties.Resources.pgR;
            this.nextPage.BackgroundImage2 = Properties.Resources.pgRa;
            this.nextPage.BackgroundImage3 = Properties.Resources.pgRd;
            this.nextPage.Click += new EventHandler(this.nextPage_Click);
            this.nextPage.MouseEnter += new EventHandler(this.nextPage_MouseEnter);
            this.nextPage.MouseLeave += new EventHandler(this.nextPage_MouseLeave);
            this.pageLabel = TextLabel("pageLabel", "Pages:", 366, 6, 44, 16);
            this.pageLinkPanel = new FlowLayoutPanel();
            this.pageLinkPanel.Name = "pageLinkPanel";
            this.pageLinkPanel.Location = new Point(412, 5);
            this.pageLinkPanel.Size = new Size(300, 20);
            this.pageLinkPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.pageHeader.Controls.AddRange(new Control[] { this.prevPage, this.pageTitle, this.nextPage, this.pageLabel, this.pageLinkPanel });
            this.shortcutBar = new Panel();
            this.shortcutBar.Name = "shortcutBar";
            this.shortcutBar.Dock = DockStyle.Top;
            this.shortcutBar.Size = new Size(740, 22);
            this.shortCutLabel = TextLabel("shortCutLabel", "Go to:", 4, 4, 40, 16);
            this.linkPanel = new FlowLayoutPanel();
            this.linkPanel.Name = "linkPanel";
            this.linkPanel.Location = new Point(48, 2);
            this.linkPanel.Size = new Size(600, 20);
            this.linkPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.shortcutBar.Controls.AddRange(new Control[] { this.shortCutLabel, this.linkPanel });
            this.pagedPanelInner = new Panel();
            this.pagedPanelInner.Name = "pagedPanelInner";
            this.pagedPanelInner.Dock = DockStyle.Fill;
            this.pagedPanelInner.AutoScroll = true;
            this.pagedPanel = new Panel();
            this.pagedPanel.Name = "pagedPanel";
            this.pagedPanel.Dock = DockStyle.Fill;
            this.pagedPanel.Controls.AddRange(new Control[] { this.pagedPanelInner, this.shortcutBar, this.pageHeader });

            // 
            // theme samples: hidden panels the theme editor edits for every album tile and popup
            // 
            this.coverFrame = new Panel();
            this.coverFrame.Name = "coverFrame";
            this.coverFrame.Location = new Point(10, 10);
            this.coverFrame.Size = new Size(160, 210);
            this.coverFrame.BackColor = Color.White;
            this.coverFrame.ForeColor = Color.SteelBlue;
            this.coverFrame.Visible = false;
            this.coverPic = new Panel();
            this.coverPic.Name = "coverPic";
            this.coverPic.Location = new Point(5, 5);
            this.coverPic.Size = new Size(150, 150);
            this.coverPic.BackColor = Color.Gray;
            this.coverArtist = TextLabel("coverArtist", "Artist", 5, 158, 150, 14);
            this.coverTitle = TextLabel("coverTitle", "Title", 5, 172, 150, 14);
            this.coverStars = TextLabel("coverStars", "*****", 5, 186, 70, 14);
            this.coverInfo = TextLabel("coverInfo", "Info", 80, 186, 75, 14);
            this.coverFrame.Controls.AddRange(new Control[] { this.coverPic, this.coverArtist, this.coverTitle, this.coverStars, this.coverInfo });
            this.coverArtist.ForeColorChanged += new EventHandler(this.coverArtist_ForeColorChanged);
            this.coverArtist.FontChanged += new EventHandler(this.coverArtist_FontChanged);
            this.coverTitle.FontChanged += new EventHandler(this.coverTitle_FontChanged);
            this.coverTitle.ForeColorChanged += new EventHandler(this.coverTitle_ForeColorChanged);
            this.coverStars.ForeColorChanged += new EventHandler(this.coverStars_ForeColorChanged);
            this.coverInfo.FontChanged += new EventHandler(this.coverInfo_FontChanged);
            this.coverPic.BackColorChanged += new EventHandler(this.coverPic_BackColorChanged);
            this.coverFrame.BackColorChanged += new EventHandler(this.coverFrame_BackColorChanged);
            this.coverFrame.ForeColorChanged += new EventHandler(this.coverFrame_ForeColorChanged);
            this.albumDetailPanel = new Panel();
            this.albumDetailPanel.Name = "albumDetailPanel";
            this.albumDetailPanel.Location = new Point(180, 10);
            this.albumDetailPanel.Size = new Size(300, 150);
            this.albumDetailPanel.BackColor = Color.White;
            this.albumDetailPanel.Visible = false;
            this.headerPanel = new Panel();
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Dock = DockStyle.Top;
            this.headerPanel.Height = 60;
            this.headerPanel.BackColor = Color.LightSteelBlue;
            this.artist = TextLabel("artist", "Artist", 5, 5, 290, 16);
            this.album = TextLabel("album", "Album", 5, 22, 290, 16);
            this.info2 = TextLabel("info2", "Score", 5, 40, 290, 16);
            this.headerPanel.Controls.AddRange(new Control[] { this.artist, this.album, this.info2 });
            this.stripe = new Panel();
            this.stripe.Name = "stripe";
            this.stripe.Location = new Point(0, 80);
            this.stripe.Size = new Size(300, 18);
            this.stripe.BackColor = Color.AliceBlue;
            this.detailTrack = TextLabel("detailTrack", "Track", 5, 100, 180, 16);
            this.trackTime = TextLabel("trackTime", "[3:45]", 190, 100, 50, 16);
            this.trackStars = TextLabel("trackStars", "***", 245, 100, 50, 16);
            this.albumDetailPanel.Controls.AddRange(new Control[] { this.headerPanel, this.stripe, this.detailTrack, this.trackTime, this.trackStars });
            this.artist.ForeColorChanged += new EventHandler(this.artist_ForeColorChanged);
            this.artist.FontChanged += new EventHandler(this.artist_FontChanged);
            this.album.FontChanged += new EventHandler(this.album_FontChanged);
            this.album.ForeColorChanged += new EventHandler(this.album_ForeColorChanged);
            this.info2.ForeColorChanged += new EventHandler(this.info2_ForeColorChanged);
            this.info2.FontChanged += new EventHandler(this.info2_FontChanged);
            this.headerPanel.BackColorChanged += new EventHandler(this.headerPanel_BackColorChanged);
            this.albumDetailPanel.BackColorChanged += new EventHandler(this.mainPanel_BackColorChanged);
            this.detailTrack.ForeColorChanged += new EventHandler(this.detailTrack_ForeColorChanged);
            this.detailTrack.FontChanged += new EventHandler(this.detailTrack_FontChanged);
            this.trackTime.FontChanged += new EventHandler(this.trackTime_FontChanged);
            this.trackTime.ForeColorChanged += new EventHandler(this.trackTime_ForeColorChanged);
            this.trackStars.ForeColorChanged += new EventHandler(this.trackStars_ForeColorChanged);
            this.stripe.BackColorChanged += new EventHandler(this.stripe_BackColorChanged);
            this.pagedPanelInner.Controls.AddRange(new Control[] { this.coverFrame, this.albumDetailPanel });

            // 
            // webPanel: the in-program browser behind the album area
            // 
            this.webPanel = new Panel();
            this.webPanel.Name = "webPanel";
            this.webPanel.Dock = DockStyle.Fill;
            this.webBar = new Panel();
            this.webBar.Name = "webBar";
            this.webBar.Dock = DockStyle.Top;
            this.webBar.Height = 26;
            this.closeWeb = new Button();
            this.closeWeb.Name = "closeWeb";
            this.closeWeb.Text = "Close";
            this.closeWeb.Location = new Point(2, 2);
            this.closeWeb.Click += new EventHandler(this.closeWeb_Click);
            this.backLabel = new LinkLabel();
            this.backLabel.Name = "backLabel";
            this.backLabel.Text = "Back";
            this.backLabel.Location = new Point(84, 6);
            this.backLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.backLabel_LinkClicked);
            this.webBar.Controls.AddRange(new Control[] { this.closeWeb, this.backLabel });
            this.mainBrowser = new WebBrowser();
            this.mainBrowser.Name = "mainBrowser";
            this.mainBrowser.Dock = DockStyle.Fill;
            this.webPanel.Controls.AddRange(new Control[] { this.mainBrowser, this.webBar });

            // 
            // detailMainPanel: the now playing / selected album column
            // 
            this.detailTitleBar = new Panel();
            this.detailTitleBar.Name = "detailTitleBar";
            this.detailTitleBar.Dock = DockStyle.Top;
            this.detailTitleBar.Size = new Size(260, 26);
            this.detailTitle = TextLabel("detailTitle", "Now Playing", 26, 5, 160, 16);
            this.detailTitle.Font = new Font(this.Font, FontStyle.Bold);
            this.detailTitle.Click += new EventHandler(this.detailTitle_Click);
            this.change = Picture("change", Properties.Resources.change, 4, 5, 16, 16);
            this.change.BorderStyle = BorderStyle.FixedSingle;
            this.change.Cursor = Cursors.Hand;
            this.change.MouseClick += new MouseEventHandler(this.change_MouseClick);
            this.toolTip1.SetToolTip(this.change, "Now Playing / Selected Album");
            this.toggleFS = ImageButton("toggleFS", "[]", Properties.Resources.FullScreen, 234, 1, 24);
            this.toggleFS.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.toggleFS.Click += new EventHandler(this.toggleFS_Click);
            this.toolTip1.SetToolTip(this.toggleFS, "Full Screen Now Playing");
            this.detailTitleBar.Controls.AddRange(new Control[] { this.change, this.detailTitle, this.toggleFS });
            this.NoDetail = TextLabel("NoDetail", "Nothing Playing", 0, 0, 100, 20);
            this.NoDetail.Dock = DockStyle.Fill;
            this.NoDetail.TextAlign = ContentAlignment.MiddleCenter;
            this.detailInnerPanel = new Panel();
            this.detailInnerPanel.Name = "detailInnerPanel";
            this.detailInnerPanel.Dock = DockStyle.Top;
            this.detailInnerPanel.Height = 85;
            this.txt_artist = TextLabel("txt_artist", "", 4, 2, 250, 18);
            this.txt_artist.Font = new Font(this.Font.FontFamily, 10f, FontStyle.Bold);
            this.txt_artist.MouseEnter += new EventHandler(this.txt_artist_MouseEnter);
            this.txt_artist.MouseDoubleClick += new MouseEventHandler(this.txt_artist_MouseDoubleClick);
            this.txt_album = TextLabel("txt_album", "", 4, 22, 250, 18);
            this.txt_album.Font = new Font(this.Font.FontFamily, 10f);
            this.txt_album.MouseEnter += new EventHandler(this.txt_album_MouseEnter);
            this.txt_song = TextLabel("txt_song", "", 4, 42, 250, 18);
            this.txt_song.Font = new Font(this.Font.FontFamily, 10f, FontStyle.Italic);
            this.txt_song.MouseEnter += new EventHandler(this.txt_song_MouseEnter);
            this.star1 = Picture("star1", Properties.Resources.emptystar, 4, 64, 16, 16);
            this.star2 = Picture("star2", Properties.Resources.emptystar, 20, 64, 16, 16);
            this.star3 = Picture("star3", Properties.Resources.emptystar, 36, 64, 16, 16);
            this.star4 = Picture("star4", Properties.Resources.emptystar, 52, 64, 16, 16);
            this.star5 = Picture("star5", Properties.Resources.emptystar, 68, 64, 16, 16);
            this.star1.MouseClick += new MouseEventHandler(this.star1_MouseClick);
            this.star2.MouseClick += new MouseEventHandler(this.star2_MouseClick);
            this.star3.MouseClick += new MouseEventHandler(this.star3_MouseClick);
            this.star4.MouseClick += new MouseEventHandler(this.star4_MouseClick);
            this.star5.MouseClick += new MouseEventHandler(this.star5_MouseClick);
            this.detailInnerPanel.Controls.AddRange(new Control[] { this.txt_artist, this.txt_album, this.txt_song, this.star1, this.star2, this.star3, this.star4, this.star5 });
            this.npCover = Radio("npCover", "Cover", 56);
            this.npLyrics = Radio("npLyrics", "Lyrics", 56);
            this.npReviews = Radio("npReviews", "Reviews", 62);
            this.npMore = Radio("npMore", "More", 56);
            this.npCover.CheckedChanged += new EventHandler(this.npCover_CheckedChanged);
            this.npLyrics.CheckedChanged += new EventHandler(this.npLyrics_CheckedChanged);
            this.npReviews.CheckedChanged += new EventHandler(this.npReviews_CheckedChanged);
            this.npMore.CheckedChanged += new EventHandler(this.npMore_CheckedChanged);
            this.npTabs = RadioGroup("npTabs", 0, 0, 260, this.npCover, this.npLyrics, this.npReviews, this.npMore);
            this.npTabs.Dock = DockStyle.Top;
            this.CoverArt = new Panel();
            this.CoverArt.Name = "CoverArt";
            this.CoverArt.AllowDrop = true;
            this.CoverArt.BackgroundImageLayout = ImageLayout.Center;
            this.CoverArt.MouseClick += new MouseEventHandler(this.CoverArt_MouseClick);
            this.CoverArt.Resize += new EventHandler(this.CoverArt_Resize);
            this.CoverArt.DragDrop += new DragEventHandler(this.ac_DragDrop);
            this.CoverArt.DragEnter += new DragEventHandler(this.ac_DragEnter);
            this.coverPB = Picture("coverPB", Properties.Resources.smallcd, 0, 0, 250, 250);
            this.coverPB.Dock = DockStyle.Fill;
            this.coverPB.SizeMode = PictureBoxSizeMode.StretchImage;
            this.coverPanelInner = new Panel();
            this.coverPanelInner.Name = "coverPanelInner";
            this.coverPanelInner.Dock = DockStyle.Top;
            this.coverPanelInner.Height = 250;
            this.coverPanelInner.Controls.AddRange(new Control[] { this.CoverArt, this.coverPB });
            this.coverPanelInner.Resize += new EventHandler(this.panel1_Resize);
            this.albumPage = new WebBrowser();
            this.albumPage.Name = "albumPage";
            this.albumPage.Dock = DockStyle.Fill;
            this.detailPanel = new Panel();
            this.detailPanel.Name = "detailPanel";
            this.detailPanel.Dock = DockStyle.Fill;
            this.detailPanel.BackColor = Color.White;
            this.detailPanel.Controls.AddRange(new Control[] { this.albumPage, this.coverPanelInner });
            this.txtLyrics = new TextBox();
            this.txtLyrics.Name = "txtLyrics";
            this.txtLyrics.Multiline = true;
            this.txtLyrics.ScrollBars = ScrollBars.Vertical;
            this.txtLyrics.Dock = DockStyle.Fill;
            this.txtLyrics.TextChanged += new EventHandler(this.txtLyrics_TextChanged);
            this.txtLyrics.Validated += new EventHandler(this.txtLyrics_Validated);
            this.txtLyrics.MouseClick += new MouseEventHandler(this.txtLyrics_MouseClick);
            this.lyricsPanel = new Panel();
            this.lyricsPanel.Name = "lyricsPanel";
            this.lyricsPanel.Visible = false;
            this.lyricsPanel.Controls.Add(this.txtLyrics);
            this.reviewText = new WebBrowser();
            this.reviewText.Name = "reviewText";
            this.reviewText.Dock = DockStyle.Fill;
            this.reviewsPanel = new Panel();
            this.reviewsPanel.Name = "reviewsPanel";
            this.reviewsPanel.Visible = false;
            this.reviewsPanel.Controls.Add(this.reviewText);
            this.albums = new TabControl();
            this.albums.Name = "albums";
            this.albums.Dock = DockStyle.Fill;
            this.albums.Multiline = true;
            this.morePanel = new Panel();
            this.morePanel.Name = "morePanel";
            this.morePanel.Visible = false;
            this.morePanel.Controls.Add(this.albums);
            this.detailMain = new Panel();
            this.detailMain.Name = "detailMain";
            this.detailMain.Dock = DockStyle.Fill;
            this.detailMain.Visible = false;
            this.detailMain.Controls.AddRange(new Control[] { this.detailPanel, this.lyricsPanel, this.reviewsPanel, this.morePanel, this.npTabs, this.detailInnerPanel });
            this.detailMainPanel = new Panel();
            this.detailMainPanel.Name = "detailMainPanel";
            this.detailMainPanel.Dock = DockStyle.Right;
            this.detailMainPanel.Width = 260;
            this.detailMainPanel.Controls.AddRange(new Control[] { this.detailMain, this.NoDetail, this.detailTitleBar });
            this.splitter1 = new Splitter();
            this.splitter1.Name = "splitter1";
            this.splitter1.Dock = DockStyle.Right;
            this.splitter1.SplitterMoved += new SplitterEventHandler(this.splitter1_SplitterMoved);
            this.outerPanel = new Panel();
            this.outerPanel.Name = "outerPanel";
            this.outerPanel.Dock = DockStyle.Fill;
            this.outerPanel.Controls.AddRange(new Control[] { this.pagedPanel, this.webPanel, this.splitter1, this.detailMainPanel });

            // 
            // playlist: the play queue with its two drop targets, at the bottom or on the right
            // 
            this.playNow = Picture("playNow", Properties.Resources.play, 4, 4, 32, 32);
            this.playNow.AllowDrop = true;
            this.playNow.BorderStyle = BorderStyle.FixedSingle;
            this.playNow.DragEnter += new DragEventHandler(this.playNow_DragEnter);
            this.playNow.DragDrop += new DragEventHandler(this.playNow_DragDrop);
            this.toolTip1.SetToolTip(this.playNow, "Drop an album here to play it now");
            this.queue = Picture("queue", Properties.Resources.plus, 4, 40, 32, 32);
            this.queue.AllowDrop = true;
            this.queue.BorderStyle = BorderStyle.FixedSingle;
            this.queue.DragEnter += new DragEventHandler(this.queue_DragEnter);
            this.queue.DragDrop += new DragEventHandler(this.queue_DragDrop);
            this.toolTip1.SetToolTip(this.queue, "Drop an album here to add it to the queue");
            this.playIcon = Picture("playIcon", Properties.Resources.smallcd, 4, 80, 32, 32);
            this.playIcon.Click += new EventHandler(this.playIcon_Click);
            this.dropTargets = new Panel();
            this.dropTargets.Name = "dropTargets";
            this.dropTargets.Dock = DockStyle.Left;
            this.dropTargets.Width = 40;
            this.dropTargets.Controls.AddRange(new Control[] { this.playNow, this.queue, this.playIcon });
            this.mainPlaylist = new PlaylistLibrary.APlaylistClass();
            this.mainPlaylist.Name = "mainPlaylist";
            this.mainPlaylist.Dock = DockStyle.Fill;
            this.mainPlaylist.Load += new EventHandler(this.mainPlaylist_Load);
            this.playlistFrame = new Panel();
            this.playlistFrame.Name = "playlistFrame";
            this.playlistFrame.Dock = DockStyle.Fill;
            this.playlistFrame.Controls.AddRange(new Control[] { this.mainPlaylist, this.dropTargets });
            this.playlistPanel = new Panel();
            this.playlistPanel.Name = "playlistPanel";
            this.playlistPanel.Dock = DockStyle.Bottom;
            this.playlistPanel.Height = 182;
            this.rightPanel = new Panel();
            this.rightPanel.Name = "rightPanel";
            this.rightPanel.Dock = DockStyle.Right;
            this.rightPanel.Width = 300;
            this.rightPanel.Visible = false;

            // 
            // pFS: full screen now playing
            // 
            this.exitFS = new Button();
            this.exitFS.Name = "exitFS";
            this.exitFS.Text = "Exit Full Screen";
            this.exitFS.Dock = DockStyle.Top;
            this.exitFS.Click += new EventHandler(this.exitFS_Click);
            this.fullNP = new WebBrowser();
            this.fullNP.Name = "fullNP";
            this.fullNP.Dock = DockStyle.Fill;
            this.pFS = new Panel();
            this.pFS.Name = "pFS";
            this.pFS.Visible = false;
            this.pFS.Controls.AddRange(new Control[] { this.fullNP, this.exitFS });

            // 
            // statusStrip1 and the resize grip
            // 
            this.statusText = new ToolStripStatusLabel();
            this.statusText.Name = "statusText";
            this.statusText.Spring = true;
            this.statusText.TextAlign = ContentAlignment.MiddleLeft;
            this.progress = new ToolStripProgressBar();
            this.progress.Name = "progress";
            this.progress.Visible = false;
            this.connected = new ToolStripStatusLabel();
            this.connected.Name = "connected";
            this.connected.Image = Properties.Resources.unconnected;
            this.connected.ToolTipText = "NOT Connected to Internet";
            this.statusStrip1 = new StatusStrip();
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Items.AddRange(new ToolStripItem[] { this.statusText, this.progress, this.connected });
            this.pictureBox1 = Picture("pictureBox1", Properties.Resources.bottomright_resize, 0, 0, 16, 16);
            this.pictureBox1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.pictureBox1.Cursor = Cursors.SizeNWSE;
            this.pictureBox1.MouseDown += new MouseEventHandler(this.pictureBox1_MouseDown);
            this.pictureBox1.MouseMove += new MouseEventHandler(this.pictureBox1_MouseMove);
            this.pictureBox1.MouseUp += new MouseEventHandler(this.pictureBox1_MouseUp);

            // 
            // MainForm
            // 
            this.Name = "MainForm";
            this.Text = "iTunes Album Browser";
            this.FormBorderStyle = FormBorderStyle.None;
            this.KeyPreview = true;
            this.StartPosition = FormStartPosition.Manual;
            this.MinimumSize = new Size(800, 600);
            this.pictureBox1.Location = new Point(this.ClientSize.Width - 16, this.ClientSize.Height - 16);
            this.MainMenuStrip = this.mainMenu;
            this.Controls.AddRange(new Control[] { this.pictureBox1, this.pFS, this.outerPanel, this.rightPanel, this.playlistPanel, this.statusStrip1, this.rbContainer, this.mainMenu, this.formHeader });
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.Form1_FormClosed);
            this.KeyUp += new KeyEventHandler(this.Form1_KeyUp);
            this.Resize += new EventHandler(this.Form1_Resize);
            this.ResizeEnd += new EventHandler(this.Form1_ResizeEnd);
            this.Shown += new EventHandler(this.MainForm_Shown);
            this.Load += new EventHandler(this.MainForm_Load);
            this.elTimer.Interval = 2000;
            this.elTimer.Tick += new EventHandler(this.elTimer_Tick);
            this.posTimer.Interval = 1000;
            this.posTimer.Tick += new EventHandler(this.posTimer_Tick);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
