/*
 * Shows a borderless popup form listing the tracks of one playlist (album, artist or genre), with
 * cover art, header details, star ratings and play times, and closes itself once the mouse leaves
 * it. The constructor does all the building. It sizes and places the form inside Program.AB, loads
 * the cover through ArtworkManager, and creates one Panel row per track holding a number or
 * bullet, the name, stars and time labels, each tagged with its Track. Event handlers then act on
 * those tags: clicking a name plays the track, and clicking the stars writes a new rating to the
 * iTunes track, the playlist, the album control and the main playlist. When MainForm.secondLibrary
 * is loaded, painting the stars overlays that library's rating as a bar. AttachMouseLeaveEvents
 * must run after every row exists so that every child control can trigger the close check.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using iTunesLib;
using CustomControlLibrary;
using iTunesLibraryParser;

namespace iTunesAlbumBrowser
{
    /// <summary>
    /// All layout is decided once in the constructor; later handlers change only text, colours,
    /// images and ratings, never row positions or sizes.
    /// </summary>
    public class AlbumDetail : Form
    {
        #region Appearance properties
        /// <summary>
        /// These static fields are read only by the constructor, so changing one affects forms
        /// built afterwards, not a form already open.
        /// </summary>
        public static Color BackgroundColor = Color.WhiteSmoke;
        public static Color StripeColor = Color.White;
        public static Color HeaderColor = Color.FromArgb(160, 172, 204);
        public static Color ArtistColor = Color.White;
        public static Font ArtistFont = new Font("Verdana", 14);
        public static Color TitleColor = Color.Gold;
        public static Font TitleFont = new Font("Verdana", 11);
        public static Color InfoColor = Color.Black;
        public static Font InfoFont = new Font("Tahoma", 8);
        public static Color StarColor = Color.Gold;
        public static Color TrackColor = Color.Black;
        public static Font TrackFont = new Font("Verdana", 9);
        /// <summary>
        /// Per-instance font used both to measure starWidth and as the star labels' font, so the
        /// measured width matches the drawn asterisks.
        /// </summary>
        Font starFont = new Font("Courier New", 11, FontStyle.Bold);
        public static Color TimeColor = Color.DarkGoldenrod;
        public static Font TimeFont = new Font("Tahoma", 8);
        public static Image Bullet = Properties.Resources.bullet;
        #endregion

        #region Variables
        Playlist playlist;
        AlbumControl ac;
        Image cover;
        /// <summary>
        /// Row height in pixels, 16 points scaled by convertPoints; it must be set before the form
        /// height and the rows are computed.
        /// </summary>
        int lineHeight;
        /// <summary>
        /// Playlist with the same Id in MainForm.secondLibrary, read by s_Paint to draw a
        /// comparison rating bar.
        /// </summary>
        Playlist secondLibraryPlaylist;
        /// <summary>
        /// Pixel width of five asterisks in starFont, shared by the star labels, the background
        /// dots in tp_Paint and the rating bar in s_Paint.
        /// </summary>
        int starWidth;
        #endregion

        #region Designer variables
        private System.ComponentModel.IContainer components;
        private Panel mainPanel;
        private Label artist;
        private Label album;
        private Panel headerPanel;
        private Label rating;
        private Label year;
        private Label ftracks;
        private Panel coverPic;
        private Panel trackPanel;
        private PictureBox playNowImg;
        private ToolTip toolTip1;
        private PictureBox addPL;
        #endregion


        public AlbumDetail(AlbumControl _ac, Point preferredPosition)
        {
            InitializeComponent();
            // secondLibrary may be null, and then secondLibraryPlaylist stays null.
            if (MainForm.secondLibrary != null)
            {
                if (MainForm.playlistType == Playlist.PlaylistClass.Album)
                {
                    // Each lookup uses the same Id as the shown playlist, so the two libraries
                    // must key their albums, artists and genres alike.
                    secondLibraryPlaylist = (Playlist)MainForm.secondLibrary._albums[_ac.PlayList.Id];
                }
                else if (MainForm.playlistType == Playlist.PlaylistClass.Artist)
                {
                    secondLibraryPlaylist = (Playlist)MainForm.secondLibrary._artists[_ac.PlayList.Id];
                }
                else if (MainForm.playlistType == Playlist.PlaylistClass.Genre)
                {
                    secondLibraryPlaylist = (Playlist)MainForm.secondLibrary._genres[_ac.PlayList.Id];
                }
            }
            lineHeight = convertPoints(16);
            using (Graphics gr = this.CreateGraphics())
            {
                // Measured once per form so every row, paint and rating bar uses the same width.
                starWidth = (int)gr.MeasureString("*****", starFont).Width;
            }
            headerPanel.BackColor = HeaderColor;
            artist.ForeColor = ArtistColor;
            artist.Font = ArtistFont;
            album.ForeColor = TitleColor;
            album.Font = TitleFont;
            year.Font = InfoFont;
            year.ForeColor = InfoColor;
            rating.Font = InfoFont;
            rating.ForeColor = InfoColor;
            ftracks.Font = InfoFont;
            ftracks.ForeColor = InfoColor;
            mainPanel.BackColor = BackgroundColor;
            ac = _ac;
            playlist = ac.PlayList;
            int extra = 0;
            {
                // Height is the rows plus 110 for the 100-pixel header and borders: at 96 DPI, 12
                // tracks give 12*16+110 = 302. When this exceeds Program.AB.Height-5 it is capped
                // there, the auto-scrolling trackPanel holds more rows than fit, and each row is
                // narrowed by extra.
                int calcHeight = playlist.TrackCount * lineHeight;
                calcHeight += 110;
                if (calcHeight > Program.AB.Height - 5)
                {
                    calcHeight = Program.AB.Height - 5;
                    extra = convertPoints(20);
                }

                // Get Cover
                {
                    ArtworkManager aw = new ArtworkManager();
                    // The cover may come back null, and the blank CD image is used in its place
                    // below.
                    cover = aw.GetCover(playlist, false, false);
                    aw.Dispose();
                }

                this.Height = calcHeight;
                // Set Position
                {
                    // Left and top are clamped to 0 first, then right and bottom are pulled back
                    // inside Program.AB, so when the form is larger than that area the right and
                    // bottom edges win.
                    Point pt = preferredPosition;
                    if (pt.X < 0)
                    {
                        pt.X = 0;
                    }
                    if (pt.Y < 0)
                    {
                        pt.Y = 0;
                    }
                    if (pt.X + Width > Program.AB.Right)
                    {
                        pt.X = Program.AB.Right - Width;
                    }
                    if (pt.Y + Height > Program.AB.Bottom)
                    {
                        pt.Y = Program.AB.Bottom - Height;
                    }
                    Location = pt;

                    {
                        ShowInTaskbar = false;

                        if (cover != null)
                        {
                            // The thumbnail is generated at the 90x90 size of coverPic.
                            coverPic.BackgroundImage = Imaging.GenerateThumbnail(cover, coverPic.Size);
                        }
                        else
                        {
                            coverPic.BackgroundImage = Imaging.GenerateThumbnail(Properties.Resources.blankcd, coverPic.Size);
                        }

                        artist.Text = playlist.Artist;
                        album.Text = playlist.Name;

                        // Rows start 2 pixels below the top of trackPanel and each following row
                        // is lineHeight lower.
                        int lineTop = 2;
                        {
                            iTunesLibraryParser.Track[] tracks = playlist.Tracks();
                            {
                                int line = lineTop;
                                {
                                    int count = 0;

                                    // Add the track listings
                                    int lastDiscNumber = 99;
                                    // lastDiscNumber starts at 99, so the first track never gets a
                                    // disc separator unless its disc number is above 99.
                                    foreach (Track t in tracks)
                                    {
                                        count++;
                                        Panel trackLine = new Panel();
                                        trackLine.Location = new Point(0, line);
                                        trackLine.Width = trackPanel.Width - extra;
                                        trackLine.Height = lineHeight;
                                        // count is incremented before this test, so the first row
                                        // keeps the panel background and every second row gets
                                        // StripeColor.
                                        if (count % 2 == 0)
                                        {
                                            trackLine.BackColor = StripeColor;
                                        }
                                        // The row's Tag is read by tp_Paint, and it is replaced
                                        // with 1 further down when a new disc starts.
                                        trackLine.Tag = t;
                                        trackLine.Paint += new PaintEventHandler(tp_Paint);

                                        // Add the name label
                                        Label l = new Label();
                                        // labelText is attached before Text is set, so the track
                                        // name's ampersands are escaped as the text goes in.
                                        l.TextChanged += new EventHandler(labelText);
                                        l.AutoSize = true;
                                        l.Font = TrackFont;
                                        l.ForeColor = TrackColor;
                                        // Removes every occurrence of "Artist - " from the name,
                                        // so "X - Song" by artist X shows as "Song".
                                        string n = t.Name.Replace(t.Artist + " - ", "");
                                        string strLabel;
                                        // For compilations, an empty artist, or a "Genre:" list,
                                        // each row is prefixed with its own track artist, as in
                                        // "X: Song".
                                        if (playlist.Artist.StartsWith("Various") || playlist.Artist == "" || playlist.Artist == "Genre:")
                                        {
                                            strLabel = t.Artist + ": " + n;
                                        }
                                        else
                                        {
                                            strLabel = n;
                                        }
                                        l.Text = strLabel;

                                        // Label events
                                        l.MouseClick += new System.Windows.Forms.MouseEventHandler(l_MouseClick);
                                        l.MouseEnter += new System.EventHandler(l_MouseEnter);
                                        l.MouseLeave += new System.EventHandler(l_MouseLeave);
                                        l.Cursor = Cursors.Hand;
                                        l.Tag = t;
                                        l.BackColor = Color.Transparent;

                                        // Add the disc/track number and nudge
                                        if (MainForm.playlistType == Playlist.PlaylistClass.Album)
                                        {
                                            // In album mode each row starts with a grey box
                                            // holding the track number, and the name label is
                                            // shifted right to clear it.
                                            Label num = new Label();
                                            num.AutoSize = false;
                                            num.Height = lineHeight - 2;
                                            num.Width = convertPoints(16);
                                            num.Font = new Font("Tahoma", 8);
                                            num.ForeColor = Color.White;
                                            // A track number of 0 or less leaves the box empty.
                                            if (t.TrackNumber > 0)
                                            {
                                                num.Text = t.TrackNumber.ToString();
                                            }
                                            num.Location = new Point(0, 1);
                                            num.TextAlign = ContentAlignment.MiddleCenter;
                                            num.BackColor = Color.LightGray;
                                            trackLine.Controls.Add(num);

                                            l.Location = new Point(convertPoints(18), 0);
                                        }
                                        else
                                        {
                                            // In other modes a 12-pixel bullet replaces the
                                            // number, and the name starts at x = 10.
                                            PictureBox bul = new PictureBox();
                                            bul.Size = new Size(12, 12);
                                            bul.Image = Bullet;
                                            bul.Location = new Point(0, 3);
                                            trackLine.Controls.Add(bul);

                                            l.Location = new Point(10, 0);
                                        }
                                        trackLine.Controls.Add(l);

                                        // Add the stars
                                        Label s = new Label();
                                        // Ratings run in steps of 10 per half star: 70 gives 70/20
                                        // = 3 asterisks, and since 70 % 20 is 10 a half is added,
                                        // giving "***½".
                                        string starString = new string('*', t.Rating / 20);
                                        if ((t.Rating % 20) == 10)
                                        {
                                            starString += "½";
                                        }
                                        s.Text = starString;
                                        s.Font = starFont;
                                        s.AutoSize = false;
                                        s.Size = new Size(starWidth + 1, lineHeight);
                                        // The star label is right-aligned in the row, at the same
                                        // spot where tp_Paint draws the faint dots behind it.
                                        s.Location = new Point(trackLine.Width - starWidth - 2, 0);
                                        s.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
                                        s.ForeColor = StarColor;
                                        s.BackColor = Color.Transparent;
                                        s.Cursor = Cursors.Hand;
                                        s.Tag = t;
                                        s.MouseClick += new System.Windows.Forms.MouseEventHandler(s_MouseClick);
                                        s.Paint += new System.Windows.Forms.PaintEventHandler(s_Paint);
                                        trackLine.Controls.Add(s);


                                        trackPanel.Controls.Add(trackLine);

                                        // A name label that reaches past Width minus 120 points
                                        // (and minus extra) is fixed to that width with an
                                        // ellipsis, and its full text is moved to a tooltip.
                                        int aTime = convertPoints(120);
                                        if (l.Right > Width - aTime - extra)
                                        {
                                            l.AutoSize = false;
                                            l.Width = Width - aTime - extra;
                                            l.AutoEllipsis = true;
                                            toolTip1.SetToolTip(l, l.Text);
                                        }


                                        Label time = new Label();
                                        time.Text = "[" + display_time(t.TotalTime) + "]";
                                        time.Font = TimeFont;
                                        time.AutoSize = false;
                                        time.Size = new Size(convertPoints(50), lineHeight);
                                        // The time label is placed after any truncation, so it
                                        // follows the label's final right edge.
                                        time.Location = new Point(l.Right + 3, 0);
                                        time.ForeColor = TimeColor;
                                        time.BackColor = Color.Transparent;
                                        trackLine.Controls.Add(time);

                                        // In album mode, a track whose disc number is higher than
                                        // the previous track's marks its row with Tag 1, which
                                        // makes tp_Paint draw a dashed separator above it; the
                                        // name is nudged down 1 pixel.
                                        if (lastDiscNumber < t.DiscNumber && MainForm.playlistType == Playlist.PlaylistClass.Album)
                                        {
                                            trackLine.Tag = 1;
                                            l.Location = new Point(l.Location.X, l.Location.Y + 1);
                                            trackLine.Invalidate();
                                        }

                                        line = line + lineHeight;
                                        lastDiscNumber = t.DiscNumber;

                                    }

                                    // Add the rating label
                                    rating.Text = "Score: " + playlist.Rating.ToString("0.00");

                                    // Add the various text labels
                                    {
                                        // Number of tracks
                                        string fulltracks = "";
                                        // "(of N)" appears only when the album's full track count
                                        // exceeds the tracks present: 9 of 12 gives "9 tracks (of
                                        // 12), 40 plays.".
                                        int tr = playlist.AbsoluteMaxTracks;
                                        if (tr > playlist.TrackCount)
                                        {
                                            fulltracks = " (of " + tr.ToString() + ")";
                                        }
                                        ftracks.Text = playlist.TrackCount.ToString() + " tracks" + fulltracks + ", " + playlist.TrackPlayCount.ToString() + " plays.";

                                        year.Text = "";
                                        // The year is shown only for albums, and a year of 0
                                        // leaves the label empty.
                                        if (MainForm.playlistType == Playlist.PlaylistClass.Album && playlist.Year != 0)
                                        {
                                            year.Text = playlist.Year.ToString();
                                        }


                                        // This must come after all rows are added so the handler
                                        // reaches every row and label.
                                        AttachMouseLeaveEvents(this);
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Scales a 96-DPI pixel size by MainForm.Dpi/96: at 96 the value is returned as is, and at
        /// 192 a value of 16 becomes 32.
        /// </summary>
        private int convertPoints(int pts)
        {
            if (MainForm.Dpi == 96)
            {
                return pts;
            }
            else
            {
                return (int)(pts * (MainForm.Dpi / 96));
            }
        }

        /// <summary>
        /// Draws five faint dots behind each transparent star label as the empty rating slots. Rows
        /// whose Tag was set to 1 also get a dashed separator along their top edge.
        /// </summary>
        private void tp_Paint(object sender, PaintEventArgs pea)
        {
            Panel trackline = (Panel)sender;
            Graphics g = pea.Graphics;

            // Draw a star marker
            using (Font starFont = new Font("Courier New", 11))
            using (SolidBrush sb = new SolidBrush(Color.FromArgb(150, Color.Gray)))
            {
                g.DrawString("·····", starFont, sb, new Point(trackline.Width - starWidth - 2, 0));
            }

            if (trackline.Tag.ToString() == "1")
            {
                // Draw a dashed line above
                Imaging.DrawDashedLine(g, Color.FromArgb(80, Color.Black), 6, 0, 0, trackline.Width, 0);
            }
        }


        /// <summary>
        /// Outlines the five-star area. When a second library playlist exists, it also fills a bar
        /// showing that library's rating for the track with the same name.
        /// </summary>
        private void s_Paint(object sender, PaintEventArgs e)
        {
            Label s = (Label)sender;
            using (Pen p = new Pen(Color.FromArgb(100, s.ForeColor)))
            {
                e.Graphics.DrawRectangle(p, 0, 1, starWidth, s.Height - 3);
            }
            // secondLibraryPlaylist stays null when MainForm.secondLibrary is null or playlistType is
            // not Album, Artist or Genre, and then no rating bar is drawn.
            if (secondLibraryPlaylist != null)
            {
                int rating = 0;
                Track t = (Track)s.Tag;
                Track[] tr = secondLibraryPlaylist.Tracks();
                // Matching is by track name only, and the first match wins. This scan runs on
                // every repaint of each star label.
                foreach (Track at in tr)
                {
                    if (at.Name == t.Name)
                    {
                        rating = at.Rating;
                        break;
                    }
                }

                if (rating > 0)
                {
                    // rating/20 drops the half star: 70 and 60 both give 3, so the bar is 3/5 of
                    // starWidth.
                    var newWidth = (starWidth * (rating / 20)) / 5;
                    using (SolidBrush sb = new SolidBrush(Color.FromArgb(90, s.ForeColor)))
                    {
                        e.Graphics.FillRectangle(sb, 0, 2, newWidth, s.Height - 4);
                    }
                }
            }
        }



        /// <summary>
        /// Turns a click position on the star label into a new rating and pushes it to the iTunes
        /// track, this playlist, the header score, the album control and the main playlist. Nothing
        /// happens when the Track has no iTunes track.
        /// </summary>
        private void s_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Label s = (Label)sender;
            Track t = (Track)s.Tag;
            iTunesLib.IITTrack iiTrack = t.ItunesTrack;
            if (iiTrack != null)
            {
                // Each star spans 9 points. At 96 DPI a click at x = 25 gives (25+2)/9 = 3 stars,
                // so newStars is 60.
                int stars = (e.X + 2) / convertPoints(9);
                Program.DoDebug("Change rating of " + iiTrack.Name + ", x" + e.X.ToString() + " = " + stars.ToString() + "*");
                int newStars = stars * 20;
                // Clicking the current rating again drops it by half a star, so 40 becomes 30,
                // shown as "*½"; an unrated track clicked left of the first star stays unrated.
                if (iiTrack.Rating == newStars && newStars > 0)
                {
                    newStars -= 10;
                }
                // The iTunes track is updated first, then the playlist, so the Score recomputed
                // below already includes the new rating.
                iiTrack.Rating = newStars;
                playlist.ChangeRating(t, newStars);
                string starString = new string('*', newStars / 20);
                if ((newStars % 20) == 10)
                {
                    starString += "½";
                }
                s.Text = starString;
                s.ForeColor = Color.Gold;
                rating.Text = "Score: " + playlist.Rating.ToString("0.00");
                ac.Invalidate();
                // The main playlist is given the whole-star count from the click, not newStars
                // with its possible half step.
                Program.AB.mainPlaylist.ChangeRating(t.Artist, t.Name, stars);


            }

        }
        /// <summary>
        /// Hover colours: blue while over a track name, and black again after the mouse leaves.
        /// </summary>
        private void l_MouseLeave(object sender, System.EventArgs e)
        {
            Label l = (Label)sender;
            l.ForeColor = Color.Black;
        }

        private void l_MouseEnter(object sender, System.EventArgs e)
        {
            Label l = (Label)sender;
            l.ForeColor = Color.RoyalBlue;
        }

        /// <summary>
        /// Colours the clicked name and plays its track. Any exception from playTrack is caught and
        /// ignored.
        /// </summary>
        private void l_MouseClick(object sender, System.EventArgs e)
        {
            Label l = (Label)sender;
            Track t = (Track)l.Tag;
            try
            {
                l.ForeColor = Color.DarkMagenta;
                // Only Control alone or Shift alone selects false; with both held ModifierKeys is
                // their combination and matches neither.
                if (Control.ModifierKeys == Keys.Control || Control.ModifierKeys == Keys.Shift)
                {
                    Program.AB.playTrack(t, t.Location, false);
                }
                else
                {
                    Program.AB.playTrack(t, t.Location, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// MouseLeave fires on a parent when the cursor moves into one of its children, so every
        /// control gets the same handler and the real cursor position decides.
        /// </summary>
        private void AttachMouseLeaveEvents(Control c)
        {
            c.MouseLeave += new EventHandler(genericMouseLeave);
            if (c.HasChildren)
            {
                foreach (Control child in c.Controls)
                {
                    AttachMouseLeaveEvents(child);
                }
            }
        }

        private void genericMouseLeave(object sender, EventArgs e)
        {
            Rectangle r;

            {
                Rectangle b = this.Bounds;
                // The form's screen bounds are shrunk by 2 pixels on each side, so the form closes
                // as soon as the cursor is at or beyond its border.
                r = new Rectangle(b.X + 2, this.Bounds.Y + 2, this.Width - 4, this.Height - 4);
            }
            if (!r.Contains(Cursor.Position))
            {
                // Disposing each row also takes it out of the panel, and its labels with it.
                while (trackPanel.Controls.Count > 0)
                    trackPanel.Controls[0].Dispose();
                // The form is closed and then disposed, so it cannot be shown again.
                this.Close();
                this.Dispose();
            }
        }






        private void playNowImg_MouseDown(object sender, MouseEventArgs e)
        {

        }

        private void enqueueImg_MouseDown(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// The play and plus buttons swap to their highlighted images on hover and back to the idle
        /// images on leave or click.
        /// </summary>
        private void playNowImg_MouseEnter(object sender, EventArgs e)
        {
            playNowImg.Image = Properties.Resources.play_on;
        }

        private void playNowImg_MouseLeave(object sender, EventArgs e)
        {
            playNowImg.Image = Properties.Resources.play;
        }

        private void playNowImg_Click(object sender, EventArgs e)
        {

        }











        /// <summary>
        /// Formats seconds as m:ss. For 125 this gives "2:05". For -90 it gives "-1:30". For -30
        /// the minutes are 0, which carries no sign, so it gives "0:30" and the "-" is added in
        /// front, giving "-0:30".
        /// </summary>
        public static string display_time(int secs)
        {
            string ret;

            int mins = secs / 60;

            ret = mins.ToString() + ":" + (Math.Abs(secs % 60)).ToString("00");
            if (secs < 0 && (secs / 60) == 0)
            {
                ret = '-' + ret;
            }
            return ret;

        }

        /// <summary>
        /// Clicking the cover closes the form directly, without disposing the track rows first.
        /// </summary>
        private void coverPic_MouseClick(object sender, MouseEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// WinForms labels treat "&amp;" as a mnemonic marker, so it is doubled to display
        /// literally. The handler detaches itself while setting Text, because that assignment
        /// raises TextChanged again and would otherwise repeat the doubling without end.
        /// </summary>
        private void labelText(Object sender, EventArgs e)
        {
            Label l = (Label)sender;
            l.TextChanged -= new EventHandler(labelText);
            l.Text = l.Text.Replace("&", "&&");
            l.TextChanged += new EventHandler(labelText);
        }
        
        private void addPL_MouseEnter(object sender, EventArgs e)
        {
            this.addPL.Image = Properties.Resources.plus_on;
        }


        private void addPL_MouseLeave(object sender, EventArgs e)
        {
            this.addPL.Image = Properties.Resources.plus;
        }

        /// <summary>
        /// Empties the main playlist before playing this album, so the album replaces what was
        /// queued.
        /// </summary>
        private void playNowImg_MouseClick(object sender, MouseEventArgs e)
        {
            Program.AB.mainPlaylist.ClearPlaylist();
            Program.AB.playAlbum(playlist, false);
            playNowImg.Image = Properties.Resources.play;
        }

        /// <summary>
        /// Control alone or Shift alone passes false to playAlbum, and any other state passes true,
        /// as the tooltip describes for adding next.
        /// </summary>
        private void addPL_MouseClick(object sender, MouseEventArgs e)
        {
            if (Control.ModifierKeys == Keys.Control || Control.ModifierKeys == Keys.Shift)
            {
                Program.AB.playAlbum(playlist, false);
            }
            else
            {
                Program.AB.playAlbum(playlist, true);
            }
            this.addPL.Image = Properties.Resources.plus;
        }

        private void playNowImg_Click_1(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// components owns toolTip1, so disposing it also releases the tooltips set on truncated
        /// track names.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a 100-pixel header docked at the top and an auto-scrolling track panel filling
        /// the rest. AutoScaleMode is None, so these sizes are not scaled automatically, while the
        /// constructor scales row sizes itself with convertPoints. The artist and album labels get
        /// labelText here, and the constructor later replaces their fonts and colours with the
        /// static appearance fields.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.trackPanel = new System.Windows.Forms.Panel();
            this.headerPanel = new System.Windows.Forms.Panel();
            this.addPL = new System.Windows.Forms.PictureBox();
            this.playNowImg = new System.Windows.Forms.PictureBox();
            this.ftracks = new System.Windows.Forms.Label();
            this.year = new System.Windows.Forms.Label();
            this.rating = new System.Windows.Forms.Label();
            this.coverPic = new System.Windows.Forms.Panel();
            this.album = new System.Windows.Forms.Label();
            this.artist = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.mainPanel.SuspendLayout();
            this.headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.addPL)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.playNowImg)).BeginInit();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.BackColor = System.Drawing.Color.White;
            this.mainPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.mainPanel.Controls.Add(this.trackPanel);
            this.mainPanel.Controls.Add(this.headerPanel);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Margin = new System.Windows.Forms.Padding(0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Padding = new System.Windows.Forms.Padding(3);
            this.mainPanel.Size = new System.Drawing.Size(375, 272);
            this.mainPanel.TabIndex = 2;
            // 
            // trackPanel
            // 
            this.trackPanel.AutoScroll = true;
            this.trackPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.trackPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackPanel.Location = new System.Drawing.Point(3, 103);
            this.trackPanel.Name = "trackPanel";
            this.trackPanel.Size = new System.Drawing.Size(367, 164);
            this.trackPanel.TabIndex = 4;
            // 
            // headerPanel
            // 
            this.headerPanel.BackColor = System.Drawing.Color.FromArgb(160, 172, 204);
            this.headerPanel.Controls.Add(this.addPL);
            this.headerPanel.Controls.Add(this.playNowImg);
            this.headerPanel.Controls.Add(this.ftracks);
            this.headerPanel.Controls.Add(this.year);
            this.headerPanel.Controls.Add(this.rating);
            this.headerPanel.Controls.Add(this.coverPic);
            this.headerPanel.Controls.Add(this.album);
            this.headerPanel.Controls.Add(this.artist);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(3, 3);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new System.Drawing.Size(367, 100);
            this.headerPanel.TabIndex = 3;
            // 
            // addPL
            // 
            this.addPL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addPL.Cursor = System.Windows.Forms.Cursors.Hand;
            this.addPL.Image = Properties.Resources.plus;
            this.addPL.Location = new System.Drawing.Point(345, 80);
            this.addPL.Name = "addPL";
            this.addPL.Size = new System.Drawing.Size(20, 20);
            this.addPL.TabIndex = 11;
            this.addPL.TabStop = false;
            this.toolTip1.SetToolTip(this.addPL, "Add to Playlist (NEXT if Ctrl or Shift held down)");
            this.addPL.MouseLeave += new System.EventHandler(this.addPL_MouseLeave);
            this.addPL.MouseClick += new System.Windows.Forms.MouseEventHandler(this.addPL_MouseClick);
            this.addPL.MouseEnter += new System.EventHandler(this.addPL_MouseEnter);
            // 
            // playNowImg
            // 
            this.playNowImg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.playNowImg.Cursor = System.Windows.Forms.Cursors.Hand;
            this.playNowImg.Image = Properties.Resources.play;
            this.playNowImg.Location = new System.Drawing.Point(324, 80);
            this.playNowImg.Name = "playNowImg";
            this.playNowImg.Size = new System.Drawing.Size(20, 20);
            this.playNowImg.TabIndex = 10;
            this.playNowImg.TabStop = false;
            this.toolTip1.SetToolTip(this.playNowImg, "Play Album NOW");
            this.playNowImg.MouseLeave += new System.EventHandler(this.playNowImg_MouseLeave);
            this.playNowImg.Click += new System.EventHandler(this.playNowImg_Click_1);
            this.playNowImg.MouseDown += new System.Windows.Forms.MouseEventHandler(this.playNowImg_MouseDown);
            this.playNowImg.MouseClick += new System.Windows.Forms.MouseEventHandler(this.playNowImg_MouseClick);
            this.playNowImg.MouseEnter += new System.EventHandler(this.playNowImg_MouseEnter);
            // 
            // ftracks
            // 
            this.ftracks.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.ftracks.AutoSize = true;
            this.ftracks.BackColor = System.Drawing.Color.Transparent;
            this.ftracks.Location = new System.Drawing.Point(102, 85);
            this.ftracks.Name = "ftracks";
            this.ftracks.Size = new System.Drawing.Size(40, 13);
            this.ftracks.TabIndex = 5;
            this.ftracks.Text = "Tracks";
            // 
            // year
            // 
            this.year.AutoSize = true;
            this.year.BackColor = System.Drawing.Color.Transparent;
            this.year.Location = new System.Drawing.Point(102, 50);
            this.year.Name = "year";
            this.year.Size = new System.Drawing.Size(29, 13);
            this.year.TabIndex = 4;
            this.year.Text = "Year";
            // 
            // rating
            // 
            this.rating.AutoSize = true;
            this.rating.BackColor = System.Drawing.Color.Transparent;
            this.rating.Location = new System.Drawing.Point(102, 68);
            this.rating.Name = "rating";
            this.rating.Size = new System.Drawing.Size(38, 13);
            this.rating.TabIndex = 3;
            this.rating.Text = "Rating";
            // 
            // coverPic
            // 
            this.coverPic.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.coverPic.Location = new System.Drawing.Point(5, 5);
            this.coverPic.Name = "coverPic";
            this.coverPic.Size = new System.Drawing.Size(90, 90);
            this.coverPic.TabIndex = 0;
            this.coverPic.MouseClick += new System.Windows.Forms.MouseEventHandler(this.coverPic_MouseClick);
            // 
            // album
            // 
            this.album.AutoSize = true;
            this.album.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.album.ForeColor = System.Drawing.Color.Gold;
            this.album.Location = new System.Drawing.Point(102, 28);
            this.album.Name = "album";
            this.album.Size = new System.Drawing.Size(59, 18);
            this.album.TabIndex = 2;
            this.album.Text = "Album";
            this.album.TextChanged += new System.EventHandler(this.labelText);
            // 
            // artist
            // 
            this.artist.AutoSize = true;
            this.artist.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.artist.ForeColor = System.Drawing.Color.White;
            this.artist.Location = new System.Drawing.Point(102, 3);
            this.artist.Name = "artist";
            this.artist.Size = new System.Drawing.Size(61, 23);
            this.artist.TabIndex = 1;
            this.artist.Text = "Artist";
            this.artist.TextChanged += new System.EventHandler(this.labelText);
            // 
            // AlbumDetail
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(375, 272);
            this.Controls.Add(this.mainPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "AlbumDetail";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "AlbumDetail";
            this.mainPanel.ResumeLayout(false);
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.addPL)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.playNowImg)).EndInit();
            this.ResumeLayout(false);
        }


    }
}
