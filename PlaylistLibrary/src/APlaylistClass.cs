/*
 * Shows a play queue as a WinForms user control and keeps a dedicated iTunes playlist in step with
 * it over COM. The ArrayList tracks holds the queue in display order. BuildImage draws it into one
 * bitmap and stores each track's and group's rectangle, which HitTest, painting and drag
 * reordering then read back. Nearly every queue change ends in queueNext, which trims the iTunes
 * playlist past the slot after the playing track and appends the next entry from the queue, the
 * random pool or the chosen auto-queue playlist. iTunes play and stop events and a one-second
 * timer call refreshPlaylist, which matches the playing file back to a queue entry by location.
 * Most edits first snapshot the queue to "Saved Playlist.pls", an XML file under playlistFolder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using iTunesLib;
using System.Drawing;
using System.Collections;
using PlaylistLibrary.Properties;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.IO;
using System.Drawing.Drawing2D;
using Microsoft.Win32;
using CustomControlLibrary;
using iTunesAlbumBrowser;

namespace PlaylistLibrary {
    /// <summary>
    /// A user control: a toolbar header above a scrolling panel, whose picture box shows the queue
    /// as a single drawn bitmap.
    /// </summary>
    public class APlaylistClass : UserControl {
        private IContainer components;
        private Panel playlistPanel;
        private PictureBox pictureBox1;
        private Label endMarker;
        private Label dragLabel;
        private Timer timer1;
        private ContextMenuStrip playlistMenu;
        private ToolStripMenuItem clearSelected;
        private Panel hdrPanel;
        private ToolStrip toolStrip1;
        private ToolStripDropDownButton xOptions;
        private ToolStripLabel playlistTitle;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem xLoad;
        private ToolStripMenuItem xSaveAs;
        private ToolStripMenuItem xSave;
        private ToolStripComboBox autoQ;
        private ToolStripLabel toolStripLabel2;
        private ToolStripButton shuffleButton;
        private ToolStripButton clearSel;
        private ToolStripButton clearAll2;
        private ToolStripDropDownButton toolStripDropDownButton1;
        private ToolStripMenuItem randomPlayTMI;
        private ToolStripMenuItem hidePlayedTracksToolStripMenuItem;
        private ToolStripMenuItem restoreLastPlaylistToolStripMenuItem;

        /// <summary>
        /// Delegate used with Control.Invoke so that iTunes COM events run newTrack on the
        /// control's UI thread.
        /// </summary>
        public NewTrackHandler newTrackHandler;
        /// <summary>
        /// The queue in display order, holding plTrack items; hidden played tracks stay in it and
        /// only get an empty rectangle.
        /// </summary>
        private ArrayList tracks;
        /// <summary>
        /// Pool that random play draws from without repetition. AddTrackInternal adds each new
        /// track to it, queueNext removes the current one, and removing a track from the queue also
        /// removes it here.
        /// </summary>
        private ArrayList tracksToPlay;
        /// <summary>
        /// Groups built by the last BuildImage, one per album header and one per standalone row, in
        /// drawn order; it is null until the first build.
        /// </summary>
        private ArrayList albums;
        private Image queueImage;
        /// <summary>
        /// The entry highlighted as playing; null when nothing from the queue is playing or another
        /// iTunes playlist is active.
        /// </summary>
        private plTrack currentTrack;
        private iTunesAppClass myItunes;
        /// <summary>
        /// The iTunes playlist named "iTAB Queue" that mirrors the queue; only the playing track
        /// and the one after it are meant to stay past the current position.
        /// </summary>
        private IITUserPlaylist myPlaylist;
        private bool randomPlay;
        /// <summary>
        /// Source of filler tracks once sequential play runs off the end of the queue; stays null
        /// until a matching playlist name is resolved.
        /// </summary>
        private IITPlaylist autoQueuePlaylist;
        /// <summary>
        /// While true, AddTrackInternal skips repainting and queueNext does nothing, so a batch is
        /// drawn and synced once.
        /// </summary>
        private bool suspended;
        private bool dragging;
        /// <summary>
        /// mouseDownItem and mouseUpItem each hold a plTrack or a plAlbum from HitTest; mouseUpItem
        /// doubles as the current selection used by clearSelected_Click.
        /// </summary>
        private object mouseDownItem;
        private object mouseUpItem;
        private object mouseOverItem;
        /// <summary>
        /// Vertical DPI read in Load; it stays 0 before Load.
        /// </summary>
        private float Dpi;
        /// <summary>
        /// Counts timer ticks so that refreshPlaylist runs only on every fifth one.
        /// </summary>
        private int tick;

        /// <summary>
        /// Cover thumbnail edge in pixels for album headers; it is not DPI-scaled.
        /// </summary>
        private int imgSize = 40;
        private string playlistFolder = AppDomain.CurrentDomain.BaseDirectory + "Playlists";
        private string autoQueuePlaylistName = "";
        /// <summary>
        /// PlayOrderIndex seen on the previous refresh; starting at -1 makes the first refresh do a
        /// full resync.
        /// </summary>
        private int lastTrack = -1;
        /// <summary>
        /// Path of the file last loaded or saved with Save As; while empty, Save falls back to the
        /// Save As dialog.
        /// </summary>
        private string currPlaylist = "";

        /// <summary>
        /// components owns the context menu and the timer, so disposing it stops the timer as well.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. pictureBox1 fills the scrolling panel and takes all mouse input, with
        /// the hidden drag label and the 1×1 endMarker above it. The context menu item and the
        /// clearSel button share clearSelected_Click. The timer is created stopped and only started
        /// in Load.
        /// </summary>
        private void InitializeComponent() {
            components = new Container();
            playlistPanel = new Panel();
            dragLabel = new Label();
            pictureBox1 = new PictureBox();
            playlistMenu = new ContextMenuStrip(components);
            clearSelected = new ToolStripMenuItem();
            endMarker = new Label();
            timer1 = new Timer(components);
            hdrPanel = new Panel();
            toolStrip1 = new ToolStrip();
            playlistTitle = new ToolStripLabel();
            toolStripSeparator1 = new ToolStripSeparator();
            xOptions = new ToolStripDropDownButton();
            xLoad = new ToolStripMenuItem();
            xSave = new ToolStripMenuItem();
            xSaveAs = new ToolStripMenuItem();
            restoreLastPlaylistToolStripMenuItem = new ToolStripMenuItem();
            clearSel = new ToolStripButton();
            clearAll2 = new ToolStripButton();
            shuffleButton = new ToolStripButton();
            toolStripDropDownButton1 = new ToolStripDropDownButton();
            randomPlayTMI = new ToolStripMenuItem();
            hidePlayedTracksToolStripMenuItem = new ToolStripMenuItem();
            toolStripLabel2 = new ToolStripLabel();
            autoQ = new ToolStripComboBox();
            playlistPanel.SuspendLayout();
            ((ISupportInitialize)pictureBox1).BeginInit();
            playlistMenu.SuspendLayout();
            hdrPanel.SuspendLayout();
            toolStrip1.SuspendLayout();
            SuspendLayout();
            // playlistPanel
            playlistPanel.AutoScroll = true;
            playlistPanel.BackColor = Color.White;
            playlistPanel.BackgroundImageLayout = ImageLayout.None;
            playlistPanel.Controls.Add(dragLabel);
            playlistPanel.Controls.Add(pictureBox1);
            playlistPanel.Controls.Add(endMarker);
            playlistPanel.Dock = DockStyle.Fill;
            playlistPanel.Location = new Point(0, 25);
            playlistPanel.Margin = new Padding(0);
            playlistPanel.Name = "playlistPanel";
            playlistPanel.Size = new Size(464, 326);
            playlistPanel.TabIndex = 0;
            // dragLabel
            dragLabel.AutoSize = true;
            dragLabel.BorderStyle = BorderStyle.FixedSingle;
            dragLabel.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            dragLabel.ForeColor = Color.DarkGray;
            dragLabel.Location = new Point(3, 4);
            dragLabel.Name = "dragLabel";
            dragLabel.Size = new Size(57, 15);
            dragLabel.TabIndex = 3;
            dragLabel.Text = "DragLabel";
            dragLabel.Visible = false;
            // pictureBox1
            pictureBox1.BackColor = Color.White;
            pictureBox1.ContextMenuStrip = playlistMenu;
            pictureBox1.Dock = DockStyle.Fill;
            pictureBox1.Location = new Point(0, 0);
            pictureBox1.Margin = new Padding(0);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(464, 326);
            pictureBox1.TabIndex = 1;
            pictureBox1.TabStop = false;
            pictureBox1.MouseDown += new MouseEventHandler(pictureBox1_MouseDown);
            pictureBox1.MouseMove += new MouseEventHandler(pictureBox1_MouseMove);
            pictureBox1.Paint += new PaintEventHandler(pictureBox1_Paint);
            pictureBox1.MouseDoubleClick += new MouseEventHandler(pictureBox1_MouseDoubleClick);
            pictureBox1.MouseUp += new MouseEventHandler(pictureBox1_MouseUp);
            // playlistMenu
            playlistMenu.Items.AddRange(new ToolStripItem[] { clearSelected });
            playlistMenu.Name = "playlistMenu";
            playlistMenu.ShowImageMargin = false;
            playlistMenu.Size = new Size(130, 26);
            // clearSelected
            clearSelected.Name = "clearSelected";
            clearSelected.Size = new Size(129, 22);
            clearSelected.Text = "Clear Selected";
            clearSelected.Click += new EventHandler(clearSelected_Click);
            // endMarker
            endMarker.BackColor = Color.White;
            endMarker.Location = new Point(0, 0);
            endMarker.Name = "endMarker";
            endMarker.Size = new Size(1, 1);
            endMarker.TabIndex = 2;
            // timer1
            timer1.Interval = 1000;
            timer1.Tick += new EventHandler(timer1_Tick);
            // hdrPanel
            hdrPanel.Controls.Add(toolStrip1);
            hdrPanel.Dock = DockStyle.Top;
            hdrPanel.Location = new Point(0, 0);
            hdrPanel.Name = "hdrPanel";
            hdrPanel.Size = new Size(464, 25);
            hdrPanel.TabIndex = 1;
            // toolStrip1
            toolStrip1.BackgroundImage = Resources.lightblue;
            toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip1.Items.AddRange(new ToolStripItem[] {
                playlistTitle,
                toolStripSeparator1,
                xOptions,
                clearSel,
                clearAll2,
                shuffleButton,
                toolStripDropDownButton1,
                toolStripLabel2,
                autoQ });
            toolStrip1.Location = new Point(0, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.RenderMode = ToolStripRenderMode.System;
            toolStrip1.Size = new Size(464, 25);
            toolStrip1.TabIndex = 0;
            // playlistTitle
            playlistTitle.BackColor = Color.Transparent;
            playlistTitle.BackgroundImageLayout = ImageLayout.None;
            playlistTitle.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            playlistTitle.ForeColor = Color.CadetBlue;
            playlistTitle.Name = "playlistTitle";
            playlistTitle.Size = new Size(47, 22);
            playlistTitle.Text = "Playlist";
            // toolStripSeparator1
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(6, 25);
            // xOptions
            xOptions.DisplayStyle = ToolStripItemDisplayStyle.Image;
            xOptions.DropDownItems.AddRange(new ToolStripItem[] {
                xLoad,
                xSave,
                xSaveAs,
                restoreLastPlaylistToolStripMenuItem });
            xOptions.Image = Resources.saveHS;
            xOptions.ImageTransparentColor = Color.Magenta;
            xOptions.Name = "xOptions";
            xOptions.Size = new Size(29, 22);
            xOptions.Text = "Options";
            xOptions.ToolTipText = "Load/Save Options";
            // xLoad
            xLoad.Image = Resources.FillUpHS;
            xLoad.Name = "xLoad";
            xLoad.Size = new Size(182, 22);
            xLoad.Text = "Load Playlist ...";
            xLoad.Click += new EventHandler(xLoad_Click);
            // xSave
            xSave.Image = Resources.FillDownHS;
            xSave.Name = "xSave";
            xSave.Size = new Size(182, 22);
            xSave.Text = "Save Playlist";
            xSave.Click += new EventHandler(xSave_Click);
            // xSaveAs
            xSaveAs.Image = Resources.FillRightHS;
            xSaveAs.Name = "xSaveAs";
            xSaveAs.Size = new Size(182, 22);
            xSaveAs.Text = "Save Playlist As ...";
            xSaveAs.Click += new EventHandler(xSaveAs_Click);
            // restoreLastPlaylistToolStripMenuItem
            restoreLastPlaylistToolStripMenuItem.Image = Resources.Edit_RedoHS;
            restoreLastPlaylistToolStripMenuItem.Name = "restoreLastPlaylistToolStripMenuItem";
            restoreLastPlaylistToolStripMenuItem.Size = new Size(182, 22);
            restoreLastPlaylistToolStripMenuItem.Text = "Restore Last Playlist";
            restoreLastPlaylistToolStripMenuItem.Click += new EventHandler(restoreLastPlaylistToolStripMenuItem_Click);
            // clearSel
            clearSel.DisplayStyle = ToolStripItemDisplayStyle.Image;
            clearSel.Enabled = false;
            clearSel.Image = Resources.DeleteHS1;
            clearSel.ImageTransparentColor = Color.Magenta;
            clearSel.Name = "clearSel";
            clearSel.Size = new Size(23, 22);
            clearSel.Text = "clearSel";
            clearSel.ToolTipText = "Remove Selected Track/Album from Playlist";
            clearSel.Click += new EventHandler(clearSelected_Click);
            // clearAll2
            clearAll2.DisplayStyle = ToolStripItemDisplayStyle.Image;
            clearAll2.Image = Resources.Edit_UndoHS1;
            clearAll2.ImageTransparentColor = Color.Magenta;
            clearAll2.Name = "clearAll2";
            clearAll2.Size = new Size(23, 22);
            clearAll2.Text = "Clear";
            clearAll2.ToolTipText = "Clear the Playlist";
            clearAll2.Click += new EventHandler(clearAll2_Click);
            // shuffleButton
            shuffleButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            shuffleButton.Image = Resources.shuffle_on1;
            shuffleButton.ImageTransparentColor = Color.White;
            shuffleButton.Name = "shuffleButton";
            shuffleButton.Size = new Size(23, 22);
            shuffleButton.Text = "Shuffle";
            shuffleButton.ToolTipText = "Shuffle Remaining Tracks";
            shuffleButton.Click += new EventHandler(shuffleButton_Click);
            // toolStripDropDownButton1
            toolStripDropDownButton1.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripDropDownButton1.DropDownItems.AddRange(new ToolStripItem[] {
                randomPlayTMI,
                hidePlayedTracksToolStripMenuItem });
            toolStripDropDownButton1.Image = Resources.gear_32;
            toolStripDropDownButton1.ImageTransparentColor = Color.Magenta;
            toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            toolStripDropDownButton1.Size = new Size(29, 22);
            toolStripDropDownButton1.Text = "Options";
            toolStripDropDownButton1.ToolTipText = "Toggle Options";
            // randomPlayTMI
            randomPlayTMI.CheckOnClick = true;
            randomPlayTMI.DisplayStyle = ToolStripItemDisplayStyle.Text;
            randomPlayTMI.Name = "randomPlayTMI";
            randomPlayTMI.Size = new Size(175, 22);
            randomPlayTMI.Text = "Random Play";
            randomPlayTMI.CheckedChanged += new EventHandler(randomPlayTMI_CheckedChanged);
            randomPlayTMI.Click += new EventHandler(randomPlay_Click);
            // hidePlayedTracksToolStripMenuItem
            hidePlayedTracksToolStripMenuItem.CheckOnClick = true;
            hidePlayedTracksToolStripMenuItem.Name = "hidePlayedTracksToolStripMenuItem";
            hidePlayedTracksToolStripMenuItem.Size = new Size(175, 22);
            hidePlayedTracksToolStripMenuItem.Text = "Hide Played Tracks";
            hidePlayedTracksToolStripMenuItem.CheckedChanged += new EventHandler(hidePlayedTracksToolStripMenuItem_CheckedChanged);
            hidePlayedTracksToolStripMenuItem.Click += new EventHandler(hidePlayedTracksToolStripMenuItem_Click);
            // toolStripLabel2
            toolStripLabel2.AutoSize = false;
            toolStripLabel2.Name = "toolStripLabel2";
            toolStripLabel2.Size = new Size(122, 22);
            toolStripLabel2.Text = "Auto-Queue Track From iTunes Playlist:";
            toolStripLabel2.TextAlign = ContentAlignment.MiddleLeft;
            // autoQ
            autoQ.BackColor = Color.WhiteSmoke;
            autoQ.DropDownStyle = ComboBoxStyle.DropDownList;
            autoQ.Name = "autoQ";
            autoQ.Size = new Size(122, 25);
            autoQ.DropDownClosed += new EventHandler(autoQ_DropDownClosed);
            autoQ.Click += new EventHandler(autoQ_Click);
            // APlaylistClass
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.Gainsboro;
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(playlistPanel);
            Controls.Add(hdrPanel);
            DoubleBuffered = true;
            Name = "APlaylistClass";
            Size = new Size(464, 351);
            Load += new EventHandler(APlaylistClass_Load);
            SizeChanged += new EventHandler(APlaylistClass_SizeChanged);
            playlistPanel.ResumeLayout(false);
            playlistPanel.PerformLayout();
            ((ISupportInitialize)pictureBox1).EndInit();
            playlistMenu.ResumeLayout(false);
            hdrPanel.ResumeLayout(false);
            hdrPanel.PerformLayout();
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// The auto-queue playlist name is read from the per-user registry; if the read fails the
        /// name is left empty.
        /// </summary>
        public APlaylistClass() {
            InitializeComponent();
            tracks = new ArrayList();
            tracksToPlay = new ArrayList();
            try {
                autoQueuePlaylistName = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "AutoQueue", "").ToString();
            } catch {
                autoQueuePlaylistName = "";
            }
            // Does nothing if the folder already exists; it makes sure SavePlaylist has a place to
            // write relative names.
            Directory.CreateDirectory(playlistFolder);
            // Runs before the control has its final size; SizeChanged repeats it whenever the
            // width changes.
            sizeAutoQueueItems();
            newTrackHandler = new NewTrackHandler(newTrack);
        }

        /// <summary>
        /// Stretches both auto-queue toolbar items to the full control width.
        /// </summary>
        private void sizeAutoQueueItems() {
            toolStripLabel2.Size = new Size(Width, toolStripLabel2.Size.Height);
            autoQ.Size = new Size(Width, autoQ.Size.Height);
        }

        /// <summary>
        /// Called on the UI thread through newTrackHandler whenever iTunes starts or stops playing.
        /// </summary>
        public void newTrack() {
            refreshPlaylist();
        }

        /// <summary>
        /// Header height is scaled by DPI relative to 96; Dpi is 0 until Load, so convertPoints
        /// before then returns 0.
        /// </summary>
        private void APlaylistClass_Load(object sender, EventArgs e) {
            // DpiY comes from a short-lived Graphics of this control and feeds convertPoints from
            // here on.
            using (Graphics graph = this.CreateGraphics()) {
                Dpi = graph.DpiY;
            }
            // Example: at 144 DPI a 25-px header becomes 37 px.
            hdrPanel.Height = (int)(hdrPanel.Height * Dpi / 96.0);
            // The timer starts before the COM connection; timer1_Tick checks myItunes for null, so
            // a failed connection only leaves it idle.
            timer1.Start();
            // The queue is mirrored into a player playlist of its own; "iTAB" names stay out of the
            // auto-queue choices.
            try {
                myItunes = new iTunesAppClass();
                // Reuses the existing queue playlist so that a restart keeps what iTunes is
                // already playing from it.
                myPlaylist = (IITUserPlaylist)myItunes.LibrarySource.Playlists.get_ItemByName("iTAB Queue");
                if (myPlaylist == null) {
                    myPlaylist = (IITUserPlaylist)myItunes.CreatePlaylist("iTAB Queue");
                }
                myItunes.OnPlayerPlayEvent += new _IiTunesEvents_OnPlayerPlayEventEventHandler(myItunes_OnPlayerPlayEvent);
                myItunes.OnPlayerStopEvent += new _IiTunesEvents_OnPlayerStopEventEventHandler(myItunes_OnPlayerStopEvent);
                // getPlaying rebuilds the queue from the iTunes playlist if it is still playing;
                // this must come after myPlaylist is resolved.
                getPlaying();
                // Any COM failure above silently skips the remaining steps, for example leaving
                // the auto-queue list empty.
                getAutoQueuePlaylists();
            } catch { }
        }

        /// <summary>
        /// Full paths are used as given; other names become playlistFolder\name.pls. An
        /// empty queue writes nothing, so it never overwrites the last save. All errors are
        /// swallowed.
        /// </summary>
        public void SavePlaylist(string name) {
            try {
                if (tracks.Count > 0) {
                    Cursor.Current = Cursors.WaitCursor;
                    string fname;
                    if (Path.IsPathRooted(name)) {
                        fname = name;
                    } else {
                        fname = playlistFolder + "\\" + name + ".pls";
                    }
                    // SavedPlaylist is a typed data set with one DBTrack row per queue entry;
                    // WriteXml serializes it.
                    SavedPlaylist savedPlaylist = new SavedPlaylist();
                    foreach (plTrack tr in tracks) {
                        try {
                            // The Tag column stores the file location as text. A row that fails to
                            // add is skipped, and the rest still save.
                            savedPlaylist.DBTrack.AddDBTrackRow(tr._artist, tr._album, tr._track, tr._stars, tr._secs, tr._tag.ToString(), tr._partOfAlbum, tr._compilation);
                        } catch { }
                    }
                    // WriteXml replaces any existing file of that name.
                    savedPlaylist.WriteXml(fname);
                    Cursor.Current = Cursors.Default;
                }
            } catch { }
        }

        /// <summary>
        /// Three cases: with entries but none current, start from the first; with an empty queue
        /// and an auto-queue source, play a random filler; otherwise toggle play and pause in
        /// iTunes.
        /// </summary>
        public void Play() {
            if (tracks.Count > 0 && currentTrack == null) {
                currentTrack = (plTrack)tracks[0];
                // _played is set before setPlaylist so that a hide-played redraw keeps treating
                // the track as played.
                currentTrack._played = true;
                setPlaylist();
            } else if (currentTrack == null && autoQueuePlaylist != null) {
                AutoQueueNow();
            } else {
                myItunes.PlayPause();
            }
        }

        /// <summary>
        /// Picks a random auto-queue track, appends it and plays it at once as an auto-queued
        /// entry.
        /// </summary>
        private void AutoQueueNow() {
            Random rnd = new Random();
            // Random.Next(Count) returns 0 to Count-1, and the +1 maps it onto the 1-based iTunes
            // collection; with 10 tracks r is 1 to 10.
            int r = rnd.Next(autoQueuePlaylist.Tracks.Count) + 1;
            IITTrack trk = autoQueuePlaylist.Tracks[r];
            object o = trk;
            myPlaylist.AddTrack(ref o);
            // The entry just appended is the last one, so Tracks[Count] plays it.
            myPlaylist.Tracks[myPlaylist.Tracks.Count].Play();
            // iTunes ratings run 0 to 100, so dividing by 20 gives stars; 70 becomes 3.5. The
            // final false makes it a standalone row.
            plTrack plt = new plTrack(trk.Artist, trk.Album, trk.Compilation, trk.Name, trk.Rating / 20.0, trk.Duration, ((IITFileOrCDTrack)trk).Location, false);
            plt._autoQueued = true;
            tracks.Add(plt);
            RePaint();
            pictureBox1.Invalidate();
        }

        /// <summary>
        /// Rows whose Tag file no longer exists are skipped; null columns load as empty strings.
        /// </summary>
        public void LoadPlaylist(string name) {
            Cursor.Current = Cursors.WaitCursor;
            string fname;
            if (Path.IsPathRooted(name)) {
                fname = name;
            } else {
                fname = playlistFolder + "\\" + name + ".pls";
            }
            if (File.Exists(fname)) {
                // The queue is replaced rather than appended to. currentTrack is left as it was,
                // and tracksToPlay keeps its old entries while the loaded ones are added to it.
                tracks = new ArrayList();
                SavedPlaylist savedPlaylist = new SavedPlaylist();
                savedPlaylist.ReadXml(fname);
                // Suspending means the whole file is drawn once and queueNext runs once, in
                // DoResumeLayout.
                DoSuspendLayout();
                foreach (SavedPlaylist.DBTrackRow r in savedPlaylist.DBTrack.Rows) {
                    if (File.Exists(r.Tag)) {
                        bool compilation = false;
                        if (!r.IsCompilationNull()) {
                            compilation = r.Compilation;
                        }
                        string artist = r.IsArtistNull() ? "" : r.Artist;
                        string album = r.IsAlbumNull() ? "" : r.Album;
                        string track = r.IsTrackNull() ? "" : r.Track;
                        string tag = r.IsTagNull() ? "" : r.Tag;
                        // Adding with enqueue true keeps file order. Because tracks was just
                        // emptied, the first accepted row starts playing in AddTrackInternal.
                        AddTrackInternal(artist, album, compilation, track, r.Stars, r.Secs, tag, r.PartOfAlbum, true);
                    }
                }
                DoResumeLayout();
            }
            Cursor.Current = Cursors.Default;
        }


        /// <summary>
        /// Turning random play on refills the pool of tracks still to play before re-syncing
        /// iTunes.
        /// </summary>
        [Bindable(true)]
        [DefaultValue(false)]
        [DisplayName("RandomPlay")]
        [Localizable(true)]
        [Category("Behaviour")]
        public bool RandomPlay {
            // Setting the property does not update randomPlayTMI; the menu handler sets the
            // property, not the reverse.
            get { return randomPlay; }
            set {
                randomPlay = value;
                if (randomPlay) {
                    resetRandom();
                }
                // Re-syncs the iTunes slot after the playing track with the mode just chosen.
                queueNext();
            }
        }

        /// <summary>
        /// Imports iTunes playlist tracks from the one now playing onward. A track is marked as not
        /// part of an album when the album changes after it.
        /// </summary>
        private void getPlaying() {
            try {
                // Runs only if iTunes is playing from the queue playlist itself, so other
                // playlists never leak into the queue.
                if (myPlaylist != null && myPlaylist.Tracks.Count > 0 && myItunes.CurrentPlaylist.Name == myPlaylist.Name && myItunes.PlayerState == ITPlayerState.ITPlayerStatePlaying) {
                    bool start = false;
                    DoSuspendLayout();
                    string album = "";
                    string lastAlbum = "";
                    foreach (IITTrack trk in myPlaylist.Tracks) {
                        try {
                            if (trk is IITFileOrCDTrack) {
                                // The start is found by title, so the first playlist track with
                                // the same name as the playing one begins the import.
                                if (!start && myItunes.CurrentTrack.Name == trk.Name) {
                                    start = true;
                                }
                                if (start) {
                                    // The previous entry is a one-track run when its album differs
                                    // both from this track's album and from the album before it.
                                    // For example, consecutive albums X, Y, Z mark the Y entry
                                    // standalone, while X, X, Z leave both X entries grouped.
                                    if (trk.Album != album && lastAlbum != album && album != "") {
                                        ((plTrack)tracks[tracks.Count - 1])._partOfAlbum = false;
                                    }
                                    // Imported entries are marked played-ready but not played, and
                                    // default to being part of an album.
                                    plTrack plt = new plTrack(trk.Artist, trk.Album, trk.Compilation, trk.Name, trk.Rating / 20d, trk.Duration, ((IITFileOrCDTrack)trk).Location, true);
                                    tracks.Add(plt);
                                }
                            }
                            // album and lastAlbum slide along every playlist track, even before
                            // the start is found.
                            lastAlbum = album;
                            album = trk.Album;
                        } catch { }
                    }
                    if (tracks.Count > 0) {
                        // The final entry gets the same one-track test, since no later track
                        // triggers it inside the loop.
                        if (lastAlbum != album && album != "") {
                            ((plTrack)tracks[tracks.Count - 1])._partOfAlbum = false;
                        }
                    }
                    // Draws the imported queue and lets queueNext line up the next iTunes slot.
                    DoResumeLayout();
                }
            } catch { }
        }

        /// <summary>
        /// On close the queue is saved and, while playing, tracks after the current one are pushed
        /// into iTunes. The first track after the current one is skipped because queueNext already
        /// placed it.
        /// </summary>
        public void DoClose() {
            try {
                SavePlaylist("Saved Playlist");
                if (myItunes.PlayerState == ITPlayerState.ITPlayerStatePlaying && currentTrack != null) {
                    bool started = false;
                    bool done = false;
                    // Example: with [A, B*, C, D, E] and B current, C is skipped and D and E are
                    // added to iTunes.
                    foreach (plTrack plt in tracks) {
                        try {
                            if (done) {
                                AddTrack2iTunes(plt);
                            }
                            if (started) {
                                done = true;
                            }
                            if (plt == currentTrack) {
                                started = true;
                            }
                        } catch { }
                    }
                }
            } catch { }
        }

        private void getAutoQueuePlaylists() {
            try {
                // Resolves the name read from the registry before the list is filled.
                SetAutoQueuePlaylist(autoQueuePlaylistName);
                // A blank entry is listed first, ahead of the playlist names.
                autoQ.Items.Add("");
                foreach (IITPlaylist pl in myItunes.LibrarySource.Playlists) {
                    // Only user playlists are offered, leaving out the queue's own "iTAB"
                    // playlists and three built-in names.
                    if (pl.Kind == ITPlaylistKind.ITPlaylistKindUser && !pl.Name.StartsWith("iTAB") && pl.Name != "Party Shuffle" && pl.Name != "Podcasts" && pl.Name != "Videos") {
                        autoQ.Items.Add(pl.Name);
                    }
                }
                // Shows the stored choice in the combo.
                autoQ.Text = autoQueuePlaylistName;
            } catch { }
        }

        /// <summary>
        /// With several playlists of the same name the last match wins; with no match
        /// autoQueuePlaylist keeps its previous value.
        /// </summary>
        private void SetAutoQueuePlaylist(string playlist) {
            // Does nothing before the COM connection exists, and then leaves the name unchanged as
            // well.
            if (myItunes != null) {
                autoQueuePlaylistName = playlist;
                foreach (IITPlaylist pl in myItunes.LibrarySource.Playlists) {
                    if (pl.Name == autoQueuePlaylistName) {
                        autoQueuePlaylist = pl;
                    }
                }
            }
        }

        /// <summary>
        /// Empties the queue, the groups and the random pool, and removes every entry from the
        /// iTunes playlist. It does not call Stop.
        /// </summary>
        public void ClearPlaylist() {
            tracks = new ArrayList();
            albums = new ArrayList();
            tracksToPlay = new ArrayList();
            currentTrack = null;
            if (myPlaylist != null) {
                // Each delete shifts the rest down, so slot 1 is deleted Count times.
                for (int c = myPlaylist.Tracks.Count; c > 0; c--) {
                    myPlaylist.Tracks[1].Delete();
                }
            }
            // With tracks empty, RePaint clears the bitmap and the paint handler fills with
            // GhostWhite.
            RePaint();
            pictureBox1.Invalidate();
        }

        /// <summary>
        /// Only sets the flag; AddTrackInternal and queueNext both check it.
        /// </summary>
        private void DoSuspendLayout() {
            suspended = true;
        }

        /// <summary>
        /// Resume always calls queueNext even if nothing was suspended, so iTunes is re-synced
        /// after every batch.
        /// </summary>
        private void DoResumeLayout() {
            if (suspended) {
                RePaint();
                // Scrolls the current track into view once the new layout has rectangles.
                scrollIntoView();
                pictureBox1.Invalidate();
            }
            suspended = false;
            // queueNext runs only after suspended is cleared, because it returns early while the
            // flag is set.
            queueNext();
        }

        private void myItunes_OnPlayerPlayEvent(object trk) {
            // iTunes events arrive on a COM thread. Invoke runs newTrack on the control's UI
            // thread and waits for it to finish.
            Invoke(newTrackHandler);
        }

        private void myItunes_OnPlayerStopEvent(object trk) {
            Invoke(newTrackHandler);
        }

        /// <summary>
        /// Removes and returns every track after currentTrack (all tracks when none is current),
        /// keeping auto-queued ones only if they have already played; unplayed filler is thereby
        /// discarded.
        /// </summary>
        private ArrayList saveRest() {
            // Example: with [A, B*, C, D] and B current, it returns [C, D] and leaves [A, B].
            ArrayList temp = new ArrayList();
            bool start = (currentTrack == null);
            foreach (plTrack plt in tracks) {
                try {
                    if (start) {
                        // An unplayed auto-queued entry is neither returned nor removed, so it
                        // stays in tracks after the current track.
                        if (!plt._autoQueued || plt._played) {
                            temp.Add(plt);
                        }
                    }
                    if (plt == currentTrack) {
                        start = true;
                    }
                } catch { }
            }
            // Removal happens after the scan because an ArrayList cannot change while a foreach
            // walks it.
            foreach (plTrack plt in temp) {
                tracks.Remove(plt);
            }
            return temp;
        }

        /// <summary>
        /// Returns the count actually added; entries whose tag is empty or names a missing file are
        /// skipped. The saved snapshot is taken before any change.
        /// </summary>
        public int AddTracks(ArrayList tracksToAdd, bool enqueue) {
            SavePlaylist("Saved Playlist");
            DoSuspendLayout();
            int i = 0;
            int j = 0;
            ArrayList rest = new ArrayList();
            // The rest is lifted out once for the whole batch and each track is then appended.
            // Example: [A, B*, C] plus [X, Y] not enqueued gives [A, B*, X, Y, C].
            if (!enqueue) {
                rest = saveRest();
            }
            foreach (plTrack plt in tracksToAdd) {
                i++;
                try {
                    // A null tag throws here and the catch skips the entry, just like an empty or
                    // missing path.
                    if (plt._tag.ToString() != "" && File.Exists(plt._tag.ToString())) {
                        AddTrackInternal(plt._artist, plt._album, plt._compilation, plt._track, plt._stars, plt._secs, plt._tag, plt._partOfAlbum, true);
                        j++;
                    }
                } catch { }
            }
            // Put back after the batch, in the same order.
            if (rest.Count > 0) {
                foreach (plTrack plt in rest) {
                    tracks.Add(plt);
                }
            }
            DoResumeLayout();
            // j counts only accepted tracks; for example, 3 of 5 entries with existing files
            // returns 3.
            return j;
        }

        /// <summary>
        /// Public add by fields; it snapshots the queue first, then builds a plTrack.
        /// </summary>
        public plTrack AddTrack(string artist, string album, bool compilation, string track, double stars, int secs, object tag, bool partOfAlbum, bool enqueue) {
            SavePlaylist("Saved Playlist");
            return AddTrackInternal(artist, album, compilation, track, stars, secs, tag, partOfAlbum, enqueue);
        }

        /// <summary>
        /// Public add of a ready plTrack; the same instance is kept in tracks and tracksToPlay.
        /// </summary>
        public plTrack AddTrack(plTrack t, bool enqueue) {
            SavePlaylist("Saved Playlist");
            return AddTrackInternal(t, enqueue);
        }

        private plTrack AddTrackInternal(string artist, string album, bool compilation, string track, double stars, int secs, object tag, bool partOfAlbum, bool enqueue) {
            plTrack t = new plTrack(artist, album, compilation, track, stars, secs, tag, partOfAlbum);
            return AddTrackInternal(t, enqueue);
        }

        /// <summary>
        /// All public adds funnel through here. With enqueue false the tracks after the current one
        /// are lifted out and put back after t, so t plays next.
        /// </summary>
        private plTrack AddTrackInternal(plTrack t, bool enqueue) {
            // Example: with [A*, B, C] and A current, adding X with enqueue false gives [A*, X, B,
            // C].
            ArrayList rest = new ArrayList();
            if (!enqueue) {
                rest = saveRest();
            }
            tracks.Add(t);
            // Every added track joins the random pool, even when random play is off.
            tracksToPlay.Add(t);
            if (rest.Count > 0) {
                foreach (plTrack plt in rest) {
                    tracks.Add(plt);
                }
            }
            // A trailing auto-queued track that has not played yet is dropped once a real track
            // follows it, so user choices replace the filler.
            if (tracks.Count > 1) {
                // This check looks at the second-to-last entry. That is the entry just before t
                // only when no rest was put back after t.
                plTrack lastTrack = (plTrack)tracks[tracks.Count - 2];
                if (lastTrack._autoQueued && !lastTrack._played) {
                    tracks.Remove(lastTrack);
                    // queueNext then re-checks the slot after the playing track against the new
                    // next entry.
                    queueNext();
                }
            }
            // The first track added to an empty queue starts playing at once.
            if (tracks.Count == 1) {
                currentTrack = t;
                currentTrack._played = true;
                setPlaylist();
            }
            // Under DoSuspendLayout repainting waits for DoResumeLayout, so bulk adds draw once.
            if (!suspended) {
                RePaint();
                pictureBox1.Invalidate();
            }
            // Skipped while suspended; DoResumeLayout calls it once the batch is done.
            queueNext();
            return t;
        }

        public void NextTrack() {
            // When iTunes is on the last entry of its playlist, queueNext runs first so that there
            // is a next track to skip to.
            if (autoQueuePlaylist != null && !RandomPlay) {
                if (myItunes.CurrentPlaylist != null && myItunes.CurrentPlaylist.Name == myPlaylist.Name) {
                    if (currentTrack != null && myItunes.CurrentTrack.PlayOrderIndex == myPlaylist.Tracks.Count) {
                        queueNext();
                    }
                }
            }
            if (!RandomPlay) {
                try {
                    // In sequential mode the highlight moves to the next entry at once; with none
                    // current, IndexOf gives -1 and the first entry is chosen. At the end of the
                    // queue the index is out of range, the catch swallows it, and the highlight
                    // stays.
                    currentTrack = (plTrack)tracks[tracks.IndexOf(currentTrack) + 1];
                    pictureBox1.Invalidate();
                    pictureBox1.Refresh();
                } catch { }
            }
            // refreshPlaylist then matches the track iTunes actually moved to, replacing the guess
            // made above.
            myItunes.NextTrack();
            refreshPlaylist();
        }

        public void PrevTrack() {
            // No guess is made here; refreshPlaylist finds the track iTunes went back to.
            myItunes.PreviousTrack();
            refreshPlaylist();
        }

        public void ChangeRating(string artist, string track, double newRating) {
            try {
                // Every entry with the same artist and title is updated, so duplicates in the
                // queue all show the new stars.
                foreach (plTrack t in tracks) {
                    if (t._artist == artist && t._track == track) {
                        t._stars = newRating;
                    }
                }
                RePaint();
            } catch { }
        }

        public void RePaint() {
            BuildImage();
            // queueImage may be null; the picture box then shows nothing and the paint handler
            // clears it.
            pictureBox1.Image = queueImage;
            if (queueImage == null) {
                endMarker.Location = new Point(0, 0);
            } else {
                // AutoScrollPosition.Y is zero or negative when scrolled, so adding it turns
                // bitmap coordinates into panel coordinates. The 1×1 endMarker at the bitmap's
                // bottom-right gives the auto-scrolling panel a child that reaches the full bitmap
                // extent.
                endMarker.Location = new Point(queueImage.Width - 1, queueImage.Height - 1 + playlistPanel.AutoScrollPosition.Y);
            }
            // Keeps the drag label and endMarker above the picture box.
            pictureBox1.SendToBack();
            pictureBox1.Invalidate();
        }

        /// <summary>
        /// Two passes: the first sums the bitmap height, the second draws. Both must apply the same
        /// skip and grouping rules or the bitmap is sized wrong.
        /// </summary>
        private void BuildImage() {
            if (tracks == null || tracks.Count == 0) {
                queueImage = null;
                return;
            }
            // One ArtworkManager serves every cover lookup in this build.
            ArtworkManager am = new ArtworkManager();
            string album = "";
            bool lastPartOfAlbum = false;
            int height = 0;
            int alpha;
            // albums is rebuilt from scratch, so group indexes always refer to the latest drawing.
            albums = new ArrayList();
            foreach (plTrack t in tracks) {
                // Hidden played tracks get an empty rectangle so HitTest and the highlight ignore
                // them; the current track is always shown.
                if (t._played && hidePlayedTracksToolStripMenuItem.Checked && t != currentTrack) {
                    t._rectangle = new Rectangle(0, 0, 0, 0);
                } else {
                    if (t._partOfAlbum) {
                        // An album header (imgSize + 15 = 55 px) starts whenever the album changes
                        // or the previous row was a standalone track.
                        if (t._album != album || !lastPartOfAlbum) {
                            height += imgSize + 15;
                        }
                        // At 96 DPI an album of three tracks needs 55 + 3 × 15 = 100 px, and each
                        // standalone track needs 40 px.
                        height += convertPoints(15);
                    } else {
                        height += convertPoints(40);
                    }
                    album = t._album;
                    lastPartOfAlbum = t._partOfAlbum;
                }
            }

            // Every track hidden leaves nothing to draw, as an empty queue does.
            if (height == 0) {
                queueImage = null;
                return;
            }
            // The bitmap width follows the panel, so a resize calls for a rebuild.
            int w = playlistPanel.Width;
            // When content is taller than the panel, 17 points are reserved for the vertical
            // scrollbar.
            if (height > playlistPanel.Height) {
                w = playlistPanel.Width - convertPoints(17);
            }
            Bitmap backgroundImage = new Bitmap(w, height);
            Graphics gr = Graphics.FromImage(backgroundImage);
            try {
                gr.Clear(Color.GhostWhite);
                album = "";
                int y = 0;
                // Placeholder group for rows drawn before any header; it is not added to albums.
                plAlbum plAlb = new plAlbum("", false);
                // Album and artist text is drawn two points larger than the control font.
                Font fontAlbum = new Font(Font.FontFamily, Font.Size + 2, Font.Style);

                foreach (plTrack t in tracks) {
                    alpha = 255;
                    // Unplayed auto-queued tracks are drawn with alpha 70 of 255 to show they are
                    // provisional.
                    if (t._autoQueued && !t._played) {
                        alpha = 70;
                    }
                    // The same visibility test as the sizing pass, so hidden tracks keep the empty
                    // rectangle set there.
                    if (!t._played || !hidePlayedTracksToolStripMenuItem.Checked || t == currentTrack) {
                        if (t._partOfAlbum) {
                            //Start of an album
                            if (t._album != album || !lastPartOfAlbum) {
                                // Header rectangle, also stored as the group's hit area.
                                Rectangle albR = new Rectangle(0, y, w, imgSize + 15);
                                plAlb = new plAlbum(t._album, t._compilation);
                                plAlb._rectangle = albR;
                                albums.Add(plAlb);

                                // A vertical gradient (90°) runs from half-opaque BackColor at the
                                // top to GhostWhite at the bottom.
                                using (LinearGradientBrush br3 = new LinearGradientBrush(albR, Color.FromArgb(150, BackColor), Color.GhostWhite, 90f)) {
                                    gr.FillRectangle(br3, albR);
                                }
                                int xPos = 5;
                                // Compilations look up their cover with an empty artist, that is,
                                // by album alone.
                                Image im = am.GetCover(t._compilation ? "" : t._artist, t._album, false, false);
                                if (im != null) {
                                    // With a cover, the text starts right of the 40-px thumbnail
                                    // plus the 5-px margin.
                                    xPos = imgSize + 5;
                                    im = Imaging.GenerateThumbnail(im, new Size(imgSize, imgSize));
                                    gr.DrawImageUnscaled(im, new Point(5, y + 5));
                                }
                                using (SolidBrush br2 = new SolidBrush(Color.FromArgb(150, ForeColor))) {
                                    // With no artist line, the album title is drawn alone at a
                                    // middle height (y + 12); otherwise the artist is at y + 3 and
                                    // the album at y + 23.
                                    if (t._compilation || t._artist == "") {
                                        gr.DrawString(t._album, fontAlbum, br2, xPos, y + 12);
                                    } else {
                                        using (SolidBrush br = new SolidBrush(ForeColor)) {
                                            gr.DrawString(t._artist, fontAlbum, br, xPos, y + 3);
                                        }
                                        gr.DrawString(t._album, fontAlbum, br2, xPos, y + 23);
                                    }
                                }
                                y += imgSize + 15;
                            }
                        }
                        Rectangle tr;

                        if (t._partOfAlbum) {
                            // Album rows span the full width. trt is the same band inset 5 px per
                            // side and is used for text layout.
                            tr = new Rectangle(-1, y, w + 1, convertPoints(15));
                            Rectangle trt = new Rectangle(5, y, w - 10, convertPoints(15));
                            Font f = Font;
                            string track = t._track;
                            // Rating in stars: 3.5 gives three asterisks plus a half sign.
                            string stars = new string('*', (int)t._stars);
                            if (t._stars > (int)t._stars) { stars += "½"; }
                            // Titles over 15 characters are trimmed until title, stars and time
                            // fit the row; after the first cut, each pass removes three more
                            // characters while keeping the two dots.
                            while (track.Length > 15) {
                                SizeF tr1 = gr.MeasureString(track, f);
                                // Stars are measured in the same Courier New 10 font they are
                                // drawn in, so the width budget matches.
                                SizeF sr2 = gr.MeasureString(stars, new Font("Courier New", 10));
                                SizeF sr3 = gr.MeasureString(display_time(t._secs), f);
                                if (tr1.Width + 5 + sr2.Width + 5 + sr3.Width > trt.Width) {
                                    if (track.EndsWith("..")) {
                                        track = track.Substring(0, track.Length - 5) + "..";
                                    } else {
                                        track = track.Substring(0, track.Length - 3) + "..";
                                    }
                                } else {
                                    break;
                                }
                            }
                            using (SolidBrush br = new SolidBrush(ForeColor)) {
                                // Titles start at x 7, just right of the 7-px play marker drawn at
                                // x 0 by pictureBox1_Paint.
                                gr.DrawString(track, f, br, 7, y);
                            }
                            Size sr = gr.MeasureString(track, f).ToSize();
                            int textWidth = sr.Width;
                            // The stars follow the possibly trimmed title, 9 px past its measured
                            // width.
                            gr.DrawString(stars, new Font("Courier New", 10), Brushes.Orange, textWidth + 9, y);

                            StringFormat sf = new System.Drawing.StringFormat();
                            sf.Alignment = StringAlignment.Far;
                            sf.LineAlignment = StringAlignment.Center;
                            // The time is right-aligned and vertically centred in the inset row
                            // band.
                            gr.DrawString(display_time(t._secs), f, Brushes.DimGray, trt, sf);
                        } else {
                            // With x = -1 and width w + 1, the outline's left and right edges land
                            // just outside the w-pixel bitmap, so only its top and bottom lines
                            // show.
                            tr = new Rectangle(-1, y, w + 1, convertPoints(40));
                            // A standalone row is also its own one-row group with the same
                            // rectangle, so group positions in albums follow the drawn rows.
                            plAlb = new plAlbum(t._album, t._compilation);
                            plAlb._rectangle = tr;
                            albums.Add(plAlb);
                            Color c4 = Color.FromArgb(alpha, BackColor);
                            // For a provisional row, alpha 70 gives an outline at 70 and a fill at
                            // 70 / 4 = 17.
                            Color c5 = Color.FromArgb(alpha / 4, BackColor);
                            using (SolidBrush br0 = new SolidBrush(c5)) {
                                gr.FillRectangle(br0, tr);
                            }
                            using (Pen p = new Pen(c4)) {
                                gr.DrawRectangle(p, tr);
                            }
                            int xPos = 5;
                            Image im = am.GetCover(t._compilation ? "" : t._artist, t._album, false, false);
                            if (im != null) {
                                // Standalone rows use a smaller 30-px cover, with the text at x
                                // 35.
                                xPos = 35;
                                im = Imaging.GenerateThumbnail(im, new Size(30, 30));
                                gr.DrawImageUnscaled(im, new Point(5, y + 5));
                            }
                            Font f = Font;
                            Color c0 = Color.FromArgb(alpha, ForeColor);
                            string artist = t._artist;
                            string track = t._track;
                            // The artist shares the top line with the right-aligned time, so its
                            // budget reserves the width of "99:99". The title shares the second
                            // line with the stars, and its budget counts those instead.
                            while (artist.Length > 15) {
                                if (xPos + gr.MeasureString(artist, fontAlbum).Width + 5 + gr.MeasureString("99:99", f).Width + 5 > tr.Width) {
                                    if (artist.EndsWith("..")) {
                                        artist = artist.Substring(0, artist.Length - 5) + "..";
                                    } else {
                                        artist = artist.Substring(0, artist.Length - 3) + "..";
                                    }
                                } else {
                                    break;
                                }
                            }
                            string stars = new string('*', (int)t._stars);
                            if (t._stars > (int)t._stars) { stars += "½"; }
                            while (track.Length > 15) {
                                if (xPos + gr.MeasureString(track, f).Width + 5 + gr.MeasureString(stars, new Font("Courier New", 10)).Width + 5 > tr.Width) {
                                    if (track.EndsWith("..")) {
                                        track = track.Substring(0, track.Length - 5) + "..";
                                    } else {
                                        track = track.Substring(0, track.Length - 3) + "..";
                                    }
                                } else {
                                    break;
                                }
                            }
                            using (SolidBrush br = new SolidBrush(c0)) {
                                gr.DrawString(artist, fontAlbum, br, xPos, y + 3);
                                // The title line sits 20 points below the row top.
                                gr.DrawString(track, f, br, xPos, y + convertPoints(20));
                                int x = (int)gr.MeasureString(track, f).Width + xPos;

                                using (Font mFont = new Font("Courier New", 10)) {
                                    gr.DrawString(stars, mFont, Brushes.Orange, x + 2, y + convertPoints(20));
                                }
                            }
                            StringFormat sf = new System.Drawing.StringFormat();
                            sf.Alignment = StringAlignment.Far;
                            sf.LineAlignment = StringAlignment.Near;
                            // The time box starts 5 px down and aligns top-right, so the time
                            // shares the artist's line.
                            Rectangle ttr = new Rectangle(5, y + 5, w - 10, convertPoints(40) - 5);
                            Color c6 = Color.FromArgb(alpha, Color.DimGray);
                            using (SolidBrush br1 = new SolidBrush(c6)) {
                                gr.DrawString(display_time(t._secs), f, br1, ttr, sf);
                            }
                        }
                        // The stored rectangle drives HitTest, the playing highlight and
                        // scrollIntoView.
                        t._rectangle = tr;
                        // Album rows join the group opened by the latest header; standalone rows
                        // join their own group.
                        plAlb._tracks.Add(t);
                        album = t._album;
                        lastPartOfAlbum = t._partOfAlbum;
                        if (t._partOfAlbum) {
                            y += convertPoints(15);
                        } else {
                            y += convertPoints(40);
                        }
                    }
                }
            } catch { }
            gr.Dispose();
            // The bitmap is copied so the Graphics-bound original can be disposed.
            queueImage = new Bitmap(backgroundImage);
            backgroundImage.Dispose();
        }

        private void APlaylistClass_SizeChanged(object sender, EventArgs e) {
            // Only a non-empty queue needs a redraw at the new width.
            if (tracks.Count > 0) {
                RePaint();
            }
            // The auto-queue items are re-stretched to the new width.
            sizeAutoQueueItems();
        }

        /// <summary>
        /// albums holds the visual groups from the last BuildImage; moving one rebuilds tracks from
        /// those groups. Hidden played tracks are not in any group and so are dropped from the
        /// queue.
        /// </summary>
        public void ReorderAlbum(int fromIndex, int toIndex) {
            // Indexes are positions in albums from the last BuildImage, as passed by the mouse-up
            // handler.
            if (fromIndex != toIndex && fromIndex >= 0 && toIndex >= 0 && fromIndex <= albums.Count - 1 && toIndex <= albums.Count - 1) {
                ArrayList temp = new ArrayList();
                int i = 0;
                foreach (plAlbum plt in albums) {
                    // Shifting rotation: moving 1 to 3 over [A,B,C,D] gives [A,C,D,B]; moving 3 to
                    // 1 gives [A,D,B,C].
                    if (fromIndex > toIndex) {
                        if (i < toIndex || i > fromIndex) {
                            addAll(ref temp, plt);
                        } else {
                            if (i == toIndex) {
                                addAll(ref temp, (plAlbum)albums[fromIndex]);
                            } else {
                                addAll(ref temp, (plAlbum)albums[i - 1]);
                            }
                        }
                    } else if (fromIndex < toIndex) {
                        if (i < fromIndex || i > toIndex) {
                            addAll(ref temp, plt);
                        } else {
                            if (i == toIndex) {
                                addAll(ref temp, (plAlbum)albums[fromIndex]);
                            } else {
                                addAll(ref temp, (plAlbum)albums[i + 1]);
                            }
                        }
                    }
                    ++i;
                }
                // The queue is rebuilt from the groups. currentTrack and tracksToPlay keep their
                // references, so the playing highlight survives.
                tracks = temp;
                RePaint();
            }
            // Always re-syncs the next iTunes slot, even when nothing moved.
            queueNext();
        }

        /// <summary>
        /// Appends a group's tracks in drawn order.
        /// </summary>
        private void addAll(ref ArrayList temp, plAlbum a) {
            foreach (plTrack t in a._tracks) {
                temp.Add(t);
            }
        }

        /// <summary>
        /// Same rotation as ReorderAlbum applied to single tracks; out-of-range or equal indexes
        /// leave the order unchanged but still re-sync iTunes.
        /// </summary>
        public void ReorderTrack(int fromIndex, int toIndex) {
            if (fromIndex != toIndex && fromIndex >= 0 && toIndex >= 0 && fromIndex <= tracks.Count - 1 && toIndex <= tracks.Count - 1) {
                ArrayList temp = new ArrayList();
                int i = 0;
                // Example: [A, B, C, D] moving 0 to 2 gives [B, C, A, D]. Indexes count hidden
                // played tracks as well.
                foreach (plTrack plt in tracks) {
                    if (fromIndex > toIndex) {
                        if (i < toIndex || i > fromIndex) {
                            temp.Add(plt);
                        } else {
                            if (i == toIndex) {
                                temp.Add(tracks[fromIndex]);
                            } else {
                                temp.Add(tracks[i - 1]);
                            }
                        }
                    } else if (fromIndex < toIndex) {
                        if (i < fromIndex || i > toIndex) {
                            temp.Add(plt);
                        } else {
                            if (i == toIndex) {
                                temp.Add(tracks[fromIndex]);
                            } else {
                                temp.Add(tracks[i + 1]);
                            }
                        }
                    }
                    ++i;
                }
                tracks = temp;
                RePaint();
            }
            queueNext();
        }

        private void pictureBox1_MouseDown(object sender, MouseEventArgs e) {
            // HitTest leaves mouseDownItem untouched on a miss. It is null here because mouse-up
            // and double-click reset it, so a press on blank space stays null.
            HitTest(ref mouseDownItem, e.Location);
        }

        /// <summary>
        /// A press and release on different items of the same kind is a drag reorder; mixed kinds
        /// do nothing. Selection survives only for a plain click.
        /// </summary>
        private void pictureBox1_MouseUp(object sender, MouseEventArgs e) {
            // HitTest does not clear mouseUpItem, so releasing over blank space keeps the previous
            // value until the check below.
            HitTest(ref mouseUpItem, e.Location);
            clearSel.Enabled = (mouseUpItem != null);
            dragging = false;
            dragLabel.Visible = dragging;
            if (mouseUpItem != mouseDownItem) {
                if (mouseUpItem is plTrack && mouseDownItem is plTrack) {
                    // Drop positions are taken from the current list order, and the reorder also
                    // repaints.
                    ReorderTrack(tracks.IndexOf(mouseDownItem), tracks.IndexOf(mouseUpItem));
                } else if (mouseUpItem is plAlbum && mouseDownItem is plAlbum) {
                    ReorderAlbum(albums.IndexOf(mouseDownItem), albums.IndexOf(mouseUpItem));
                }
            }
            // Any press/release mismatch clears the selection, including a press on blank space;
            // for example, clicking empty area after selecting a track deselects it.
            if (mouseDownItem != mouseUpItem) {
                mouseUpItem = null;
            }
            clearSel.Enabled = (mouseUpItem != null);
            // Ends the gesture so that plain mouse moves no longer count as dragging.
            mouseDownItem = null;
            pictureBox1.Invalidate();
        }

        /// <summary>
        /// Albums are tested first, then tracks; a track hit overrides the album, so clicks inside
        /// a group select the track. mouseItem is left unchanged when nothing is hit.
        /// </summary>
        private void HitTest(ref object mouseItem, Point x) {
            try {
                // Before the first BuildImage albums is null, so the foreach throws and the catch
                // reports no hit.
                foreach (plAlbum plt in albums) {
                    if (plt._rectangle.Contains(x)) {
                        mouseItem = plt;
                        break;
                    }
                }
                // Hidden tracks have empty rectangles, and Contains is false for them, so they
                // cannot be picked.
                foreach (plTrack plt in tracks) {
                    if (plt._rectangle.Contains(x)) {
                        mouseItem = plt;
                        break;
                    }
                }
            } catch {
                mouseItem = null;
            }
        }

        private void pictureBox1_MouseMove(object sender, MouseEventArgs e) {
            // Any move with an item pressed starts a drag, with no distance threshold.
            if (mouseDownItem != null) {
                dragging = true;
                dragLabel.Visible = dragging;
                if (mouseDownItem is plTrack) {
                    dragLabel.Text = ((plTrack)mouseDownItem)._track;
                } else if (mouseDownItem is plAlbum) {
                    dragLabel.Text = ((plAlbum)mouseDownItem)._album;
                }

            }
            if (dragging) {
                // The label sits 10 px right of and below the cursor. It lives on the scrolling
                // panel, so the scroll offset is added back.
                dragLabel.Location = new Point(e.Location.X + 10, e.Location.Y + 10 + playlistPanel.AutoScrollPosition.Y);
                HitTest(ref mouseOverItem, e.Location);
                pictureBox1.Invalidate();
            }
        }

        private void pictureBox1_Paint(object sender, PaintEventArgs e) {
            Color c1 = Color.Yellow;
            Color c2 = Color.Green;
            // Nothing is drawn over an empty queue or a missing bitmap.
            if (tracks == null || tracks.Count == 0 || queueImage == null) {
                e.Graphics.Clear(Color.GhostWhite);
                return;
            }
            // The playing row gets a faint green fill (alpha 50) and a stronger outline (alpha
            // 180) on top of the bitmap.
            if (currentTrack != null) {
                Rectangle r = currentTrack._rectangle;
                using (SolidBrush br = new SolidBrush(Color.FromArgb(50, c2))) {
                    e.Graphics.FillRectangle(br, r);
                }
                using (Pen pen = new Pen(Color.FromArgb(180, c2))) {
                    e.Graphics.DrawRectangle(pen, r);
                }
                // Album rows put the play marker at the row top; standalone rows put it 20 px
                // down, on the title line.
                if (currentTrack._partOfAlbum) {
                    e.Graphics.DrawImage(Resources.Play, new Rectangle(0, r.Y + 1, 7, 15),
                        0, 0, 7, 15, GraphicsUnit.Pixel, Imaging.TransparentImageAttributes(255));
                } else {
                    e.Graphics.DrawImage(Resources.Play, new Rectangle(0, r.Y + 20, 7, 15),
                        0, 0, 7, 15, GraphicsUnit.Pixel, Imaging.TransparentImageAttributes(255));
                }
            }
            using (SolidBrush br = new SolidBrush(Color.FromArgb(50, c1))) {
                using (SolidBrush br1 = new SolidBrush(Color.FromArgb(100, c1))) {
                    // During a drag the source is tinted lightly (alpha 50) and the hovered target
                    // of the same kind more strongly (alpha 100).
                    if (dragging) {
                        if (mouseDownItem is plTrack) {
                            e.Graphics.FillRectangle(br, ((plTrack)mouseDownItem)._rectangle);
                            if (mouseOverItem is plTrack) {
                                if (mouseOverItem != mouseDownItem) {
                                    e.Graphics.FillRectangle(br1, ((plTrack)mouseOverItem)._rectangle);
                                }
                            }
                        } else if (mouseDownItem is plAlbum) {
                            e.Graphics.FillRectangle(br, ((plAlbum)mouseDownItem)._rectangle);
                            if (mouseOverItem is plAlbum) {
                                if (mouseOverItem != mouseDownItem) {
                                    e.Graphics.FillRectangle(br1, ((plAlbum)mouseOverItem)._rectangle);
                                }
                            }
                        }
                    } else if (mouseUpItem != null && mouseUpItem is plTrack) {
                        Console.WriteLine("PAINT: mui=TRACK");
                        e.Graphics.FillRectangle(br, ((plTrack)mouseUpItem)._rectangle);
                    } else if (mouseUpItem != null && mouseUpItem is plAlbum) {
                        Console.WriteLine("PAINT: mui=ALBUM");
                        // Without a drag, the selected item from the last click is tinted.
                        Rectangle r = ((plAlbum)mouseUpItem)._rectangle;
                        // An album rectangle covers only its header, so the highlight is extended
                        // by one row per track.
                        r.Height += ((plAlbum)mouseUpItem)._tracks.Count * convertPoints(15);
                        e.Graphics.FillRectangle(br, r);
                    } else {
                        Console.WriteLine("PAINT:");
                    }
                }
            }
        }

        private void pictureBox1_MouseDoubleClick(object sender, MouseEventArgs e) {
            plTrack plt = null;
            object o = null;
            HitTest(ref o, e.Location);
            if (o is plTrack) {
                plt = (plTrack)o;
            } else if (o is plAlbum) {
                // A double-click on a group header plays its first track.
                plt = ((plAlbum)o)._tracks[0] as plTrack;
            }
            mouseDownItem = null;
            Console.WriteLine("DCLICK");
            // Double-clicking the track that is already current does nothing.
            if (plt != null && plt != currentTrack) {
                currentTrack = plt;
                currentTrack._played = true;
                setPlaylist();
            }
        }

        /// <summary>
        /// Example: 125 gives "2:05". Between -59 and -1 the minutes are 0 and the sign would be
        /// lost, so it is added; -30 gives "-0:30".
        /// </summary>
        public static string display_time(int secs) {
            string t2;
            // Integer division truncates toward zero, so -90 gives mins -1 and "-1:30", already
            // with a sign.
            int mins = secs / 60;
            t2 = mins.ToString() + ":" + Math.Abs(secs % 60).ToString("00");
            if (secs < 0 && secs / 60 == 0) {
                t2 = '-' + t2;
            }
            return t2;
        }

        /// <summary>
        /// Points scaled by DPI; at 144 DPI 15 becomes 22.
        /// </summary>
        private int convertPoints(int pts) {
            if (Dpi == 96) {
                return pts;
            } else {
                // The cast truncates: at 120 DPI, 15 × 1.25 = 18.75 becomes 18.
                return (int)(pts * (Dpi / 96.0f));
            }
        }

        /// <summary>
        /// Re-syncs currentTrack with what iTunes is playing. If another playlist is active the
        /// highlight is dropped.
        /// </summary>
        private void refreshPlaylist() {
            if (myItunes.CurrentPlaylist == null || myItunes.CurrentPlaylist.Name != myPlaylist.Name) {
                // The repaint is needed because the highlight and hidden rows depend on
                // currentTrack.
                currentTrack = null;
                RePaint();
            }
            // Same track as the last poll: nothing to resync, but if it is the final iTunes entry
            // the next track is topped up.
            if (myItunes.CurrentTrack.PlayOrderIndex == lastTrack && myPlaylist.Tracks.Count > 0) {
                if (myPlaylist.Tracks[myPlaylist.Tracks.Count].PlayOrderIndex == myItunes.CurrentTrack.PlayOrderIndex) {
                    queueNext();
                }
                return;
            }
            // Recorded before matching, so the next poll of the same track returns early above.
            lastTrack = myItunes.CurrentTrack.PlayOrderIndex;
            bool done = false;
            if (myItunes.PlayerState == ITPlayerState.ITPlayerStatePlaying) {
                // Pass 1 looks only at or after the current track, so a file queued twice resolves
                // to the later copy; pass 2 searches the whole queue as a fallback.
                for (int i = 1; i <= 2; i++) {
                    if (done) { break; }
                    foreach (plTrack plt in tracks) {
                        // With currentTrack null the first pass already matches from the start of
                        // the queue.
                        if (i == 2 || currentTrack == null || tracks.IndexOf(currentTrack) <= tracks.IndexOf(plt)) {
                            // Entries are matched by file location compared as text.
                            if ((myItunes.CurrentTrack is IITFileOrCDTrack) && (plt._tag.ToString() == ((IITFileOrCDTrack)myItunes.CurrentTrack).Location)) {
                                currentTrack = plt;
                                currentTrack._played = true;
                                done = true;
                                break;
                            }
                        }
                    }
                }
            } else {
                // When paused or stopped, no row is highlighted.
                currentTrack = null;
            }

            // Only hide-played mode needs a rebuild, because marking a track played changes which
            // rows are drawn.
            if (hidePlayedTracksToolStripMenuItem.Checked) {
                RePaint();
            }
            scrollIntoView();
            pictureBox1.Invalidate();
            pictureBox1.Refresh();
            // The match may have moved currentTrack, so the next iTunes slot is re-checked.
            queueNext();
        }

        private void scrollIntoView() {
            try {
                // A Top of 0 matches the empty rectangle of hidden tracks and also the first row;
                // neither scrolls.
                if (currentTrack != null && currentTrack._rectangle.Top != 0) {
                    // -AutoScrollPosition.Y is the top of the visible band. Scrolled 200 px in a
                    // 300-px panel, rows outside 200 to 500 trigger a scroll.
                    if (currentTrack._rectangle.Bottom > -playlistPanel.AutoScrollPosition.Y + playlistPanel.Height ||
                        currentTrack._rectangle.Top < -playlistPanel.AutoScrollPosition.Y) {
                        // Scrolls so that the row sits one album-header height (55 px) below the
                        // top, leaving its header in view.
                        playlistPanel.AutoScrollPosition = new Point(0, currentTrack._rectangle.Top - imgSize - 15);
                    }
                }
            } catch { }
        }

        /// <summary>
        /// The current track is appended to the iTunes playlist and the last entry is played, so
        /// queueNext then trims anything after it.
        /// </summary>
        private void setPlaylist() {
            pictureBox1.Invalidate();
            pictureBox1.Refresh();
            if (currentTrack == null) {
                // A null current track means stop; callers use this to halt playback when the
                // playing entry is removed.
                myItunes.Stop();
                return;
            }
            if (currentTrack._tag != null) {
                AddTrack2iTunes(currentTrack);
            }
            // Plays the last iTunes entry, which is the one just appended when the track has a
            // tag.
            myPlaylist.Tracks[myPlaylist.Tracks.Count].Play();
        }

        /// <summary>
        /// Keeps the iTunes-side playlist one track ahead of the visible queue: the slot after the
        /// playing track must hold tracks[pos + 1], and anything beyond that slot is deleted. Does
        /// nothing while layout is suspended or before a track is current, so batch adds settle
        /// once in DoResumeLayout.
        /// </summary>
        private void queueNext() {
            // Returns quietly when the control is not connected to iTunes.
            if (myItunes == null || myPlaylist == null) { return; }
            if (suspended || currentTrack == null || myItunes.CurrentTrack == null || myPlaylist.Tracks == null) { return; }
            // iTunes track collections are 1-based, so PlayOrderIndex + 1 is the slot directly
            // after the playing track. If it holds a different file than the queue's next entry it
            // is deleted; when the current track is last in the queue, that slot is deleted
            // outright.
            if (!RandomPlay && myItunes.CurrentTrack.PlayOrderIndex < myPlaylist.Tracks.Count) {
                int pos = tracks.IndexOf(currentTrack);
                if (pos < tracks.Count - 1) {
                    // Slot PlayOrderIndex + 1 is compared with the next queue entry by location; a
                    // non-file entry is left as is.
                    IITTrack trk = myPlaylist.Tracks[myItunes.CurrentTrack.PlayOrderIndex + 1];
                    if (trk is IITFileOrCDTrack) {
                        if (((IITFileOrCDTrack)trk).Location != ((plTrack)tracks[pos + 1])._tag.ToString()) {
                            trk.Delete();
                        }
                    }
                } else {
                    // The current track is last in the queue, so nothing should follow it in
                    // iTunes.
                    myPlaylist.Tracks[myItunes.CurrentTrack.PlayOrderIndex + 1].Delete();
                }
            }
            // Only when the playing track is the last one in the iTunes playlist does a new next
            // track get appended; this test reads Tracks[Count], the last item under 1-based
            // indexing.
            if (myPlaylist.Tracks[myPlaylist.Tracks.Count].PlayOrderIndex == myItunes.CurrentTrack.PlayOrderIndex) {
                if (RandomPlay) {
                    // Random play draws from tracksToPlay without repetition; once every track has
                    // been drawn the pool is refilled from the whole queue.
                    if (tracksToPlay.Count == 0) {
                        resetRandom();
                    }
                    if (tracksToPlay.Contains(currentTrack)) {
                        // The playing track leaves the pool so that it is not drawn again this
                        // round.
                        tracksToPlay.Remove(currentTrack);
                    }
                    if (tracksToPlay.Count > 0) {
                        Random rnd = new Random();
                        // The drawn track goes only to iTunes; the visible queue order stays
                        // unchanged in random mode.
                        int r = rnd.Next(tracksToPlay.Count);
                        if (r < tracksToPlay.Count && r >= 0) {
                            AddTrack2iTunes((plTrack)tracksToPlay[r]);
                        }
                    }
                } else {
                    // With played tracks hidden, the scan skips already played entries but stops
                    // at the final index, so the last track is queued even if it was played.
                    int pos = tracks.IndexOf(currentTrack) + 1;
                    if (hidePlayedTracksToolStripMenuItem.Checked) {
                        for (; pos < tracks.Count - 1 && ((plTrack)tracks[pos])._played; pos++) { }
                    }
                    if (pos < tracks.Count && pos >= 0) {
                        // Appends the next queue entry in order, skipping played ones as set
                        // above.
                        AddTrack2iTunes((plTrack)tracks[pos]);
                    } else if (pos == tracks.Count && autoQueuePlaylist != null) {
                        bool ok = true;
                        // Tries each track once, from a random one on, until one with a file
                        // location that is enabled is found; a non-file track fails the cast and
                        // is swallowed by the catch. A playlist with no such track queues nothing.
                        int start = new Random().Next(autoQueuePlaylist.Tracks.Count);
                        for (int n = 0; ok && n < autoQueuePlaylist.Tracks.Count; n++) {
                            // Example: with 5 tracks and start 3, r visits 4, 5, 1, 2, 3.
                            int r = (start + n) % autoQueuePlaylist.Tracks.Count + 1;
                            try {
                                IITTrack trk = autoQueuePlaylist.Tracks[r];
                                IITFileOrCDTrack fileTrack = (IITFileOrCDTrack)trk;
                                if (fileTrack.Location != null && fileTrack.Enabled) {
                                    object o = trk;
                                    myPlaylist.AddTrack(ref o);
                                    plTrack plt = new plTrack(trk.Artist, trk.Album, trk.Compilation, trk.Name, trk.Rating / 20d, trk.Duration, ((IITFileOrCDTrack)trk).Location, false);
                                    plt._autoQueued = true;
                                    // The filler is added both to iTunes and to the visible queue,
                                    // marked auto-queued so it draws faded until it plays.
                                    tracks.Add(plt);
                                    RePaint();
                                    pictureBox1.Invalidate();
                                    // Clearing ok ends the search after the first track that
                                    // qualifies.
                                    ok = false;
                                }
                            } catch { }
                        }
                    }
                }
            }
            // Trims every iTunes entry past current + 1. Each delete shifts later items down, so
            // index 'from' is deleted repeatedly (to - from + 1 times). Example: current 3, last 6
            // deletes slot 4 three times.
            if (myPlaylist.Tracks[myPlaylist.Tracks.Count].PlayOrderIndex > myItunes.CurrentTrack.PlayOrderIndex + 1) {
                int from = myItunes.CurrentTrack.PlayOrderIndex + 1;
                int to = myPlaylist.Tracks[myPlaylist.Tracks.Count].PlayOrderIndex;
                for (int i = to; i >= from; i--) {
                    myPlaylist.Tracks[from].Delete();
                }
            }
        }

        /// <summary>
        /// Reads or seeks the player position; the getter returns 0 while iTunes is not connected.
        /// </summary>
        public int TrackTime {
            get { if (myItunes != null) { return myItunes.PlayerPosition; } else { return 0; } }
            set { if (myItunes != null) { myItunes.PlayerPosition = value; } }
        }

        /// <summary>
        /// Ticks every 1000 ms, so the queue is polled about every 5 seconds; COM failures, for
        /// example iTunes closed, are swallowed.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e) {
            try {
                tick++;
                // Every fifth one-second tick runs a resync, provided a track is loaded in iTunes.
                if (myItunes != null && myItunes.CurrentTrack != null && tick % 5 == 0) {
                    refreshPlaylist();
                }
            } catch { }

        }

        private void clearSelected_Click(object sender, EventArgs e) {
            SavePlaylist("Saved Playlist");
            // Removal acts on mouseUpItem, which is the last clicked item.
            if (mouseUpItem is plTrack) {
                // Removing the playing track stops playback through setPlaylist with a null track.
                if (currentTrack == (plTrack)mouseUpItem) {
                    currentTrack = null;
                    setPlaylist();
                }
                tracks.Remove(mouseUpItem);
                tracksToPlay.Remove(mouseUpItem);
            } else if (mouseUpItem is plAlbum) {
                // Removing a group removes each of its rows from both the queue and the random
                // pool, stopping playback if one of them is current.
                foreach (plTrack plt in ((plAlbum)mouseUpItem)._tracks) {
                    if (currentTrack == plt) {
                        currentTrack = null;
                        setPlaylist();
                    }
                    tracks.Remove(plt);
                    tracksToPlay.Remove(plt);
                }
            }
            // The selection is cleared and the button disabled, since the item is gone.
            mouseUpItem = null;
            clearSel.Enabled = (mouseUpItem != null);
            RePaint();
            // The next iTunes slot is re-checked against the new next entry.
            queueNext();
        }

        private void randomPlay_Click(object sender, EventArgs e) {

        }

        private void resetRandom() {
            // The pool is refilled with every queue entry, played ones included; queueNext removes
            // the current track before drawing.
            tracksToPlay = new ArrayList();
            foreach (plTrack plt in tracks) {
                tracksToPlay.Add(plt);
            }
        }

        private void autoQ_Click(object sender, EventArgs e) {

        }

        /// <summary>
        /// The choice is saved to the registry only when it changed.
        /// </summary>
        private void autoQ_DropDownClosed(object sender, EventArgs e) {
            if (autoQ.Text != autoQueuePlaylistName) {
                // Writes the per-user registry value read by the constructor, then resolves the
                // new name against iTunes.
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "AutoQueue", autoQ.Text);
                SetAutoQueuePlaylist(autoQ.Text);
            }
        }

        private void xSave_Click(object sender, EventArgs e) {
            // Writes back to the file last loaded or saved as; with none, it asks for a name.
            if (currPlaylist != "") {
                SavePlaylist(currPlaylist);
            } else {
                saveAs();
            }
        }

        private void xSaveAs_Click(object sender, EventArgs e) {
            saveAs();
        }

        /// <summary>
        /// The chosen path is rooted, so SavePlaylist uses it as given.
        /// </summary>
        private void saveAs() {
            SaveFileDialog fd = new SaveFileDialog();
            fd.AddExtension = true;
            fd.DefaultExt = ".pls";
            fd.Filter = "Playlists|*.pls";
            fd.InitialDirectory = playlistFolder;
            fd.OverwritePrompt = true;
            DialogResult dr = fd.ShowDialog();
            if (dr == DialogResult.OK) {
                SavePlaylist(fd.FileName);
                // Later Save clicks reuse this path.
                currPlaylist = fd.FileName;
            }
        }

        private void xLoad_Click(object sender, EventArgs e) {
            OpenFileDialog fd = new OpenFileDialog();
            fd.AddExtension = true;
            fd.CheckFileExists = true;
            fd.DefaultExt = ".pls";
            fd.Filter = "Playlists|*.pls";
            fd.InitialDirectory = playlistFolder;
            DialogResult dr = fd.ShowDialog();
            if (dr == DialogResult.OK) {
                LoadPlaylist(fd.FileName);
                // Later Save clicks write back to the file just loaded.
                currPlaylist = fd.FileName;
            }
        }

        /// <summary>
        /// Only tracks after the current one (all when none is current) are shuffled and appended,
        /// each marked standalone so the shuffle shows as single rows.
        /// </summary>
        private void shuffleButton_Click(object sender, EventArgs e) {
            SavePlaylist("Saved Playlist");
            // With no current track, every entry is shuffled.
            bool shuffling = (currentTrack == null);

            ArrayList shuffleTracks = new ArrayList();
            ArrayList removableTracks = new ArrayList();
            int idx = 0;
            foreach (plTrack trk in tracks) {
                if (shuffling) {
                    shuffleTracks.Add(trk);
                    removableTracks.Add(idx);
                } else {
                    idx++;
                }
                if (currentTrack != null) {
                    if (currentTrack == trk) {
                        shuffling = true;
                    }
                }
            }
            // Indexes are collected as positions among the tracks before the shuffled ones, so the
            // removal indexes shift as items are removed.
            foreach (int ri in removableTracks) {
                tracks.RemoveAt(ri);
            }
            ArrayList newTracks = new ArrayList();
            Random rnd = new Random();
            int cnt = shuffleTracks.Count;
            // Draw without replacement: each pass takes a random remaining track, so each shuffled
            // track appears exactly once.
            for (int i = 0; i < cnt; i++) {
                int r = rnd.Next(shuffleTracks.Count);
                newTracks.Add(shuffleTracks[r]);
                shuffleTracks.RemoveAt(r);
            }
            foreach (plTrack trk in newTracks) {
                // Shuffled tracks lose album grouping and draw as standalone rows.
                trk._partOfAlbum = false;
                tracks.Add(trk);
            }
            // The slot after the playing track is re-checked against the new order.
            queueNext();
            RePaint();
            pictureBox1.Invalidate();
        }

        private void hidePlayedTracksToolStripMenuItem_Click(object sender, EventArgs e) {

        }

        /// <summary>
        /// Hiding played tracks and random play are mutually exclusive; each handler unchecks the
        /// other.
        /// </summary>
        private void hidePlayedTracksToolStripMenuItem_CheckedChanged(object sender, EventArgs e) {
            if (hidePlayedTracksToolStripMenuItem.Checked && randomPlayTMI.Checked) {
                randomPlayTMI.Checked = false;
            }
            RePaint();
            refreshPlaylist();
        }

        private void randomPlayTMI_CheckedChanged(object sender, EventArgs e) {
            // Setting the other item's Checked raises its CheckedChanged as well.
            if (hidePlayedTracksToolStripMenuItem.Checked && randomPlayTMI.Checked) {
                hidePlayedTracksToolStripMenuItem.Checked = false;
                RePaint();
                refreshPlaylist();
            }
            RandomPlay = randomPlayTMI.Checked;
            if (RandomPlay) {
                resetRandom();
                // In random mode shuffle and auto-queue are disabled; queueNext uses filler only
                // in its sequential branch.
                shuffleButton.Enabled = false;
                autoQ.Enabled = false;
            } else {
                shuffleButton.Enabled = true;
                autoQ.Enabled = true;
            }
        }

        private void restoreLastPlaylistToolStripMenuItem_Click(object sender, EventArgs e) {
            // Restores the snapshot that was written just before the last edit, replacing the
            // current queue.
            LoadPlaylist("Saved Playlist");
        }

        private void clearAll2_Click(object sender, EventArgs e) {
            SavePlaylist("Saved Playlist");
            // Playback stops before the iTunes entries are removed.
            myItunes.Stop();
            int c = myPlaylist.Tracks.Count;
            // Tracks are deleted from slot 1 Count times because each delete shifts the rest down.
            for (int i = 0; i < c; i++) {
                myPlaylist.Tracks[1].Delete();
            }
            currentTrack = null;
            tracksToPlay = new ArrayList();
            // The list is cleared in place, and RePaint then draws nothing.
            tracks.Clear();
            mouseUpItem = null;
            clearSel.Enabled = (mouseUpItem != null);
            RePaint();
        }

        /// <summary>
        /// Appends one queue entry to the end of the iTunes queue playlist; a null tag throws to
        /// the caller.
        /// </summary>
        private void AddTrack2iTunes(plTrack plt) {
            string tag = plt._tag.ToString();
            // Tags containing a path with "C:" are added by file; otherwise the library track is
            // looked up by artist, title and album, falling back to the file.
            if (tag.Contains("C:")) {
                myPlaylist.AddFile(tag);
            } else {
                // The lookup passes artist, title and album in that order.
                IITTrack t = iTunesUtil.GetItunesTrackFromText(plt._artist, plt._track, plt._album);
                if (t != null) {
                    object trk = t;
                    myPlaylist.AddTrack(ref trk);
                } else {
                    myPlaylist.AddFile(tag);
                }
            }
        }
    }
}
