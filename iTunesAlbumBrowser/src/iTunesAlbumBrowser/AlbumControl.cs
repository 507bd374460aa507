/*
 * Draws one album, held as a playlist, either as a thin CD-spine strip or as a cover tile, and
 * lets the user open its details or play or queue it. Static fields hold the layout, size, sort
 * and styling settings shared by every instance. ReSize turns those settings into pixel dimensions
 * and shows or hides the play button. OnPaint draws the album and records the clickable area that
 * the mouse handlers test. Cover tiles load artwork on their first paint and may start a
 * BackgroundWorker search, which stores the image and triggers a repaint when it completes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Data;
using System.Security.Cryptography;
using System.ComponentModel;
using CustomControlLibrary;

namespace iTunesAlbumBrowser
{
    public class AlbumControl : UserControl
    {
        /// <summary>
        /// Spine draws a narrow strip with the artist and title on a CD-spine image; Cover draws a
        /// tile with artwork or a coloured placeholder.
        /// </summary>
        public enum AlbumControlType { Spine, Cover }
        /// <summary>
        /// Picks which value is printed in the bottom-right corner. Album, Artist and Year all fall
        /// through to the final branch in OnPaint, which prints the year.
        /// </summary>
        public enum AlbumControlSort { Ranking, Album, Artist, Date, Tracks, Year, Plays }
        /// <summary>
        /// Small, Medium and Large scale a base width by 75, 100 and 150 percent in ReSize. Minimal
        /// uses fixed sizes and skips the info text, stars and play button.
        /// </summary>
        public enum AlbumControlSize { Small, Medium, Large, Minimal }

        /// <summary>
        /// Styling shared by all instances; a change shows on each control's next repaint.
        /// </summary>
        public static Color BackgroundColor = Color.White;
        public static Color HiliteColor = Color.Orange;
        public static Color CoverBorderColor = Color.Black;

        public static Font ArtistFont = new Font("Arial", 8, FontStyle.Bold);
        public static Color ArtistColor = Color.RoyalBlue;

        public static Font TitleFont = new Font("Tahoma", 8);
        public static Color TitleColor = Color.Black;

        public static Color StarColor = Color.Gold;

        public static Font InfoFont = new Font("Tahoma", 8);
        public static Color InfoColor = Color.DarkGray;

        private System.ComponentModel.IContainer components;
        private ToolTip toolTip1;
        private PictureBox playNow;

        /// <summary>
        /// Target width computed by ReSize. The 200 is only the starting value before ReSize runs.
        /// </summary>
        int width = 200;
        string coverFolder = System.AppDomain.CurrentDomain.BaseDirectory + "Covers";

        FontFamily useFontFamily = new FontFamily("Tahoma");

        /// <summary>
        /// Palettes indexed by the artist-name code in DrawBackGround. Index 0 and 1 hold the same
        /// colour, so White or Black is picked for two of the possible remainders.
        /// </summary>
        Color[] LightColours = { Color.White, Color.White, Color.Salmon, Color.Silver, Color.PaleGoldenrod, Color.PapayaWhip, Color.Yellow, Color.Wheat, Color.WhiteSmoke, Color.PeachPuff, Color.Bisque, Color.BlanchedAlmond, Color.FloralWhite, Color.Ivory, Color.LavenderBlush, Color.LightCoral, Color.LightSteelBlue, Color.LightYellow, Color.MistyRose };
        Color[] DarkColours = { Color.Black, Color.Black, Color.MidnightBlue, Color.DarkBlue, Color.Firebrick, Color.DarkOrange, Color.DarkMagenta, Color.DarkGray, Color.DarkRed, Color.Chocolate, Color.DarkGreen };

        /// <summary>
        /// Global display settings read by ReSize and OnPaint. After changing them, each control
        /// needs ReSize and a repaint before its size and drawing match.
        /// </summary>
        public static AlbumControlType atype = AlbumControlType.Spine;
        /// <summary>
        /// Gates the background artwork search in OnPaint and is passed through to GetCover inside
        /// the worker.
        /// </summary>
        public static bool lookupArt = false;
        public static AlbumControlSize asize = AlbumControlSize.Medium;
        public static AlbumControlSort asort = AlbumControlSort.Date;

        iTunesLibraryParser.Playlist playlist;
        /// <summary>
        /// Set during every OnPaint. It stays an empty rectangle until the first paint, so moves
        /// and clicks before then match nothing.
        /// </summary>
        Rectangle clickRectangle;
        bool hilited = false;
        /// <summary>
        /// Cached cover image; null means not loaded yet. OnPaint or the worker sets it, and
        /// Refresh clears it so the next paint loads it again.
        /// </summary>
        public Image Artwork = null;
        int albumNo;
        /// <summary>
        /// True while a worker is running. It stops a second search from starting and makes OnPaint
        /// show the searching caption.
        /// </summary>
        bool searchingForArt = false;

        /// <summary>
        /// The size is not set here; ReSize must run to apply the static size and type settings.
        /// </summary>
        public AlbumControl(iTunesLibraryParser.Playlist _p, int _albumNumber)
        {
            Program.DoDebug(". . " + _p.Name + " @ " + DateTime.Now.ToLongTimeString());
            this.InitializeComponent();
            playlist = _p;
            albumNo = _albumNumber;
            this.MouseClick += new MouseEventHandler(AlbumControl_MouseClick);
            this.MouseMove += new MouseEventHandler(AlbumControl_MouseMove);
        }

        /// <summary>
        /// components owns the tooltip, so disposing it releases the tooltip along with the
        /// control.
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
        /// The play button is anchored bottom-right so it stays in the tile's corner when ReSize
        /// changes the control's size.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new ToolTip(this.components);
            this.playNow = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.playNow)).BeginInit();
            this.SuspendLayout();
            // 
            // playNow
            // 
            this.playNow.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.playNow.BackColor = Color.Transparent;
            this.playNow.BackgroundImage = Properties.Resources.play;
            this.playNow.BackgroundImageLayout = ImageLayout.None;
            this.playNow.Cursor = Cursors.Hand;
            this.playNow.Location = new Point(134, 99);
            this.playNow.Name = "playNow";
            this.playNow.Size = new Size(16, 18);
            this.playNow.TabIndex = 1;
            this.playNow.TabStop = false;
            this.toolTip1.SetToolTip(this.playNow, "Play Album NOW");
            this.playNow.MouseLeave += new EventHandler(this.playNow_MouseLeave);
            this.playNow.Click += new EventHandler(this.playNow_Click);
            this.playNow.MouseEnter += new EventHandler(this.playNow_MouseEnter);
            // 
            // AlbumControl
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this.playNow);
            this.Cursor = Cursors.Default;
            this.DoubleBuffered = true;
            this.Name = "AlbumControl";
            ((System.ComponentModel.ISupportInitialize)(this.playNow)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Only sets the flag and invalidates. OnPaint then draws a triangle beside a spine or
        /// tints a cover tile's background.
        /// </summary>
        public void Hilite()
        {
            hilited = true;
            this.Invalidate();
        }

        /// <summary>
        /// Clears the flag and invalidates so the next paint drops the highlight.
        /// </summary>
        public void DeHilite()
        {
            hilited = false;
            this.Invalidate();
        }

        #region Mouse

        /// <summary>
        /// Uses the clickRectangle from the last paint, so the hand cursor appears only over the
        /// area a click would act on.
        /// </summary>
        void AlbumControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (clickRectangle.Contains(e.Location))
            {
                Cursor.Current = Cursors.Hand;
            }
            else
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Clicks do nothing while the main form is in Selected mode.
        /// </summary>
        void AlbumControl_MouseClick(object sender, MouseEventArgs e)
        {
            if (MainForm.CurrentMode == MainForm.Mode.Selected)
            {
                return;
            }
            if (clickRectangle.Contains(e.Location))
            {
                // The detail window opens 10 pixels up and left of the pointer, so the pointer
                // lands just inside it.
                Point p = Cursor.Position;
                p.Offset(-10, -10);
                AlbumDetail a = new AlbumDetail(this, p);
                a.Show();
                a.Focus();
            }
        }

        /// <summary>
        /// Clears the flag without invalidating, so any highlight already drawn stays until the
        /// next repaint.
        /// </summary>
        void AlbumControl_MouseLeave(object sender, EventArgs e)
        {
            if (hilited)
            {
                hilited = false;
            }
        }

        #endregion Mouse

        /// <summary>
        /// Example: Cover at Large gives 190*150/100 = 285 wide and 285+50 = 335 high; Spine at
        /// Small gives 480*75/100 = 360 wide and 30 high. Minimal gives 100x100 covers or 300x25
        /// spines.
        /// </summary>
        public void ReSize()
        {
            Program.DoDebug("ReSize " + playlist.Name);
            if (asize == AlbumControlSize.Minimal)
            {
                if (atype == AlbumControlType.Cover)
                {
                    width = 100;
                    this.Height = 100;
                }
                else
                {
                    width = 300;
                    this.Height = width / 12;
                }
                this.Width = width;
            }
            else
            {
                if (atype == AlbumControlType.Cover)
                {
                    width = 190;
                }
                else
                {
                    width = 480;
                }
                int sz;
                if (asize == AlbumControlSize.Large)
                {
                    sz = 150;
                }
                else if (asize == AlbumControlSize.Small)
                {
                    sz = 75;
                }
                else
                {
                    sz = 100;
                }
                width = (width * sz) / 100;
                // In the non-minimal case, width and height are written only when the computed
                // width differs from the current one.
                if (this.Width != width)
                {
                    if (atype == AlbumControlType.Spine)
                    {
                        this.Width = width;
                        this.Height = width / 12;
                    }
                    else
                    {
                        this.Width = width;
                        this.Height = this.Width + 50;
                    }
                }
            }
            // Only non-minimal cover tiles get the play button and an 8-pixel margin. Spines and
            // minimal tiles pack together with no margin.
            if (atype == AlbumControlType.Spine || asize == AlbumControlSize.Minimal)
            {
                Margin = Padding.Empty;
                playNow.Visible = false;
            }
            else
            {
                playNow.Visible = true;
                Margin = new Padding(8);
            }
            // The button's icon and tooltip follow PlayAlbumNow: a plus icon for adding to the
            // playlist, a play icon for playing at once.
            if (!Program.AB.PlayAlbumNow)
            {
                toolTip1.SetToolTip(playNow, "Add to Playlist (NEXT if Ctrl or Shift held down)");
                playNow.BackgroundImage = Properties.Resources.plus;
            }
            else
            {
                toolTip1.SetToolTip(playNow, "Play Album NOW");
                playNow.BackgroundImage = Properties.Resources.play;
            }
        }

        public iTunesLibraryParser.Playlist PlayList
        {
            get { return playlist; }
        }

        /// <summary>
        /// Both layouts set clickRectangle here, so hit testing always matches what was last drawn.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;
            Rectangle r = this.ClientRectangle;
            if (atype == AlbumControlType.Spine)
            {
                try
                {
                    // A non-minimal spine is clickable only in its middle, skipping 75 pixels at
                    // each end and 5 at top and bottom.
                    if (asize == AlbumControlSize.Minimal)
                    {
                        clickRectangle = new Rectangle(r.X, r.Y, r.Width, r.Height);
                    }
                    else
                    {
                        clickRectangle = new Rectangle(r.X + 75, r.Y + 5, r.Width - 150, r.Height - 10);
                    }
                    Image picSpine = Properties.Resources.cdspine;
                    // wPos shifts the spine image right by 0 to 19 pixels, taken from the second
                    // character of artist plus name. Spines look staggered, but each album always
                    // lands in the same place. A combined text shorter than two characters throws,
                    // and the catch below skips the rest of the spine.
                    string txt = playlist.Artist.TrimStart() + playlist.Name.TrimStart();
                    int wPos = txt[1] % 20;
                    // The image is 20 pixels narrower than the control, so the largest shift of 19
                    // still fits inside it.
                    Rectangle picSpineRectangle = new Rectangle(wPos, r.Y, this.Width - 20, this.Height);
                    g.DrawImage(picSpine, picSpineRectangle);

                    if (hilited)
                    {
                        Brush b = new SolidBrush(HiliteColor);
                        // The highlight triangle needs 11 pixels left of the spine. With less room it
                        // goes just past the spine's right edge instead.
                        if (wPos > 11)
                        {
                            g.FillPolygon(b, new Point[] { new Point(wPos - 11, 0), new Point(wPos - 11, 20), new Point(wPos - 1, 10) });
                        }
                        else
                        {
                            g.FillPolygon(b, new Point[] { new Point(picSpineRectangle.Right + 11, 0), new Point(picSpineRectangle.Right + 11, 20), new Point(picSpineRectangle.Right + 1, 10) });
                        }
                        b.Dispose();
                    }

                    // The inset grows by 5 pixels per 357 of spine width. A Medium spine is 460
                    // wide, so 5*460/357 = 6 pixels are inset on every side.
                    int offset = (5 * picSpineRectangle.Width / 357);
                    Rectangle rec = new Rectangle(picSpineRectangle.X + offset, picSpineRectangle.Y + offset, picSpineRectangle.Width - offset * 2, picSpineRectangle.Height - offset * 2);

                    Color artist_col;
                    Color title_col;
                    Color other_col;
                    // Fills the inset area with the artist's colour scheme and returns the colours
                    // used for the text drawn on top.
                    DrawBackGround(g, rec, playlist.Artist, out artist_col, out title_col, out other_col);

                    StringFormat strFormat = new StringFormat();
                    int CX = rec.X + (rec.Width / 2);

                    // Compilations, empty artists and genre playlists show only the name, centred.
                    // The font height is 30 percent of the area for names over 30 characters,
                    // otherwise 40 percent.
                    if (playlist.Artist == "Various Artists" || playlist.Artist == "" || playlist.Class == iTunesLibraryParser.Playlist.PlaylistClass.Genre)
                    {
                        Font font = new System.Drawing.Font(TitleFont.FontFamily, (playlist.Name.Length > 30 ? rec.Height * 0.30f : rec.Height * 0.40f));
                        Brush brush = new SolidBrush(artist_col);
                        strFormat.Alignment = StringAlignment.Center;
                        strFormat.LineAlignment = StringAlignment.Center;
                        g.DrawString(playlist.Name, font, brush, rec, strFormat);
                        brush.Dispose();
                        font.Dispose();
                    }
                    else
                    {
                        // Artist and title share one row. A box exactly Aw+Tw wide is centred on
                        // CX; the artist is drawn left-aligned in it and the title right-aligned,
                        // so they sit side by side. Example: Aw=120, Tw=80 and CX=240 give a box
                        // from 140 to 340.
                        Font artistFont = new System.Drawing.Font(ArtistFont.FontFamily, (playlist.Artist.Length > 20 ? rec.Height * 0.25f : rec.Height * 0.35f), FontStyle.Bold);
                        Brush artistBrush = new SolidBrush(artist_col);
                        int Aw = (int)g.MeasureString(playlist.Artist, artistFont).Width;
                        // With no album name, the artist alone is centred.
                        if (playlist.Name == "")
                        {
                            strFormat.Alignment = StringAlignment.Center;
                            strFormat.LineAlignment = StringAlignment.Center;
                            g.DrawString(playlist.Artist, artistFont, artistBrush, rec, strFormat);
                        }
                        else
                        {
                            Font titleFont = new Font(TitleFont.FontFamily, (playlist.Name.Length > 20 ? rec.Height * 0.27f : rec.Height * 0.35f));
                            Brush titleBrush = new SolidBrush(title_col);
                            int Tw = (int)g.MeasureString(playlist.Name, titleFont).Width;
                            int x = CX - (Aw + Tw) / 2;
                            Rectangle bothRec = new Rectangle(x, rec.Y, Aw + Tw, rec.Height);
                            strFormat.Alignment = StringAlignment.Near;
                            strFormat.LineAlignment = StringAlignment.Center;
                            g.DrawString(playlist.Artist, artistFont, artistBrush, bothRec, strFormat);
                            strFormat.Alignment = StringAlignment.Far;
                            strFormat.LineAlignment = StringAlignment.Center;
                            g.DrawString(playlist.Name, titleFont, titleBrush, bothRec, strFormat);
                            titleBrush.Dispose();
                            titleFont.Dispose();
                        }
                        artistBrush.Dispose();
                        artistFont.Dispose();
                    }
                    // Non-minimal spines add the sort value in the bottom-right, nudged 2 pixels
                    // up and left with a font a quarter of the area's height, and stars from the
                    // area's top-left corner.
                    if (asize != AlbumControlSize.Minimal)
                    {
                        Rectangle stringRectangle = rec;
                        stringRectangle.Offset(-2, -2);

                        StringFormat sf = new StringFormat();
                        sf.Alignment = StringAlignment.Far;
                        sf.LineAlignment = StringAlignment.Far;
                        Font InfoFont1 = new System.Drawing.Font(InfoFont.FontFamily, (float)(rec.Height / 4));
                        using (Brush br = new SolidBrush(other_col))
                        {
                            if (asort == AlbumControlSort.Date)
                            {
                                g.DrawString(playlist.Added.ToShortDateString(), InfoFont1, br, stringRectangle, sf);
                            }
                            else if (asort == AlbumControlSort.Ranking)
                            {
                                g.DrawString(playlist.Rating.ToString("0.00"), InfoFont1, br, stringRectangle, sf);
                            }
                            else if (asort == AlbumControlSort.Tracks)
                            {
                                g.DrawString(playlist.TrackCount.ToString(), InfoFont1, br, stringRectangle, sf);
                            }
                            else if (asort == AlbumControlSort.Plays)
                            {
                                g.DrawString(playlist.AlbumPlayCount.ToString("0.00"), InfoFont1, br, stringRectangle, sf);
                            }
                            else
                            {
                                // The year prints only for album playlists with a positive year;
                                // other cases leave the corner blank.
                                if (playlist.Year > 0 && playlist.Class == iTunesLibraryParser.Playlist.PlaylistClass.Album)
                                {
                                    g.DrawString(playlist.Year.ToString(), InfoFont1, br, stringRectangle, sf);
                                }
                            }
                        }
                        drawStars(playlist, g, new Point(rec.X, rec.Y), StarColor);
                    }
                }
                catch (Exception)
                {
                }
            }
            else //Tile Mode
            {
                // The highlight is HiliteColor at alpha 100, so it tints the tile instead of
                // covering it.
                if (hilited)
                {
                    using (Brush b = new SolidBrush(Color.FromArgb(100, HiliteColor)))
                    {
                        g.FillRectangle(b, this.ClientRectangle);
                    }
                }
                else
                {
                    using (Brush b = new SolidBrush(BackgroundColor))
                    {
                        g.FillRectangle(b, this.ClientRectangle);
                    }
                }

                Rectangle cover;
                // Minimal tiles inset the cover by 3 pixels. Larger tiles inset it by 5 and keep
                // 61 pixels at the bottom for text rows. Example: a 285x335 tile gets a 275x274
                // cover.
                if (asize == AlbumControlSize.Minimal)
                {
                    cover = new Rectangle(3, 3, r.Width - 6, r.Height - 6);
                }
                else
                {
                    cover = new Rectangle(5, 5, r.Width - 10, r.Height - 61);
                }
                // The whole cover area is the click target in tile mode.
                clickRectangle = cover;

                StringFormat strFormat = new StringFormat();
                strFormat.Alignment = StringAlignment.Center;
                strFormat.LineAlignment = StringAlignment.Near;

                if (asize != AlbumControlSize.Minimal)
                {
                    using (Brush b = new SolidBrush(ArtistColor))
                    {
                        // Bottom rows from the top: artist at Height-51, title at Height-36, then
                        // stars at Height-22 on the left and the sort value in an 80x24 box on the
                        // right.
                        g.DrawString(playlist.Artist, ArtistFont, b, new Rectangle(3, r.Height - 51, r.Width - 17, 16));
                    }
                    using (Brush b = new SolidBrush(TitleColor))
                    {
                        g.DrawString(playlist.Name, TitleFont, b, new Rectangle(3, r.Height - 36, r.Width, 16));
                    }
                    drawStars(playlist, g, new Point(0, r.Height - 22), StarColor);

                    Rectangle ratingRec = new Rectangle(r.Width - 80, r.Height - 24, 80, 24);
                    StringFormat rateFormat = new StringFormat();
                    rateFormat.Alignment = StringAlignment.Far;
                    rateFormat.LineAlignment = StringAlignment.Center;

                    using (Brush b = new SolidBrush(InfoColor))
                    {
                        if (asort == AlbumControlSort.Date)
                        {
                            g.DrawString(playlist.Added.ToShortDateString(), InfoFont, b, ratingRec, rateFormat);
                        }
                        else if (asort == AlbumControlSort.Ranking)
                        {
                            g.DrawString(playlist.Rating.ToString("0.00"), InfoFont, b, ratingRec, rateFormat);
                        }
                        else if (asort == AlbumControlSort.Tracks)
                        {
                            g.DrawString(playlist.TrackCount.ToString(), InfoFont, b, ratingRec, rateFormat);
                        }
                        else if (asort== AlbumControlSort.Plays)
                        {
                            g.DrawString(playlist.AlbumPlayCount.ToString("0.00"), InfoFont, b, ratingRec, rateFormat);
                        }
                        else
                        {
                            if (playlist.Year > 0 && playlist.Class == iTunesLibraryParser.Playlist.PlaylistClass.Album)
                            {
                                g.DrawString(playlist.Year.ToString(), InfoFont, b, ratingRec, rateFormat);
                            }
                        }
                    }
                }

                StringFormat coverStrFormat = new StringFormat();
                coverStrFormat.Alignment = StringAlignment.Center;
                coverStrFormat.LineAlignment = StringAlignment.Center;

                // Artwork loads only while the cache is empty, so later paints reuse it. A wider
                // image is thumbnailed to the cover size; a smaller one is cloned so the using
                // block can dispose the loaded image while Artwork keeps its own copy.
                if (Artwork == null)
                {
                    using (ArtworkManager am = new ArtworkManager())
                    {
                        using (Image img = am.GetCover(playlist, false, false))
                        {
                            if (img != null)
                            {
                                if (img.Width > cover.Width)
                                {
                                    Artwork = Imaging.GenerateThumbnail(img, new Size(cover.Width, cover.Height));
                                }
                                else
                                {
                                    Artwork = (Image)img.Clone();
                                }
                            }
                        }
                    }

                    // A background search starts only when there is no cover,
                    // ArtworkManager.IsUnregistered(playlist) returns true, lookup is enabled, no
                    // search is already running, and the playlist is not a genre. The flag is set
                    // on the UI thread. RunWorkerCompleted is raised back on that thread, which
                    // clears it.
                    if (Artwork == null && ArtworkManager.IsUnregistered(playlist) && lookupArt && !searchingForArt && playlist.Class!=iTunesLibraryParser.Playlist.PlaylistClass.Genre)
                    {
                        System.ComponentModel.BackgroundWorker imageWorker = new BackgroundWorker();
                        imageWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(imageWorker_DoWork);
                        imageWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(imageWorker_RunWorkerCompleted);
                        imageWorker.RunWorkerAsync();
                        searchingForArt = true;
                    }
                }
                // Artwork is stretched to fill the cover rectangle. Without it, a placeholder is
                // drawn.
                if (Artwork != null)
                {
                    g.DrawImage(Artwork, cover);
                }
                else //Draw CD with artist and title
                {
                    Color artist_col;
                    Color title_col;
                    Color other_col;
                    // The placeholder is the artist's colour background with the blank CD image
                    // drawn over it through the attributes from
                    // Imaging.TransparentImageAttributes.
                    DrawBackGround(g, cover, playlist.Artist, out artist_col, out title_col, out other_col);

                    ImageAttributes imageAttributes = Imaging.TransparentImageAttributes(60);
                    Image cd = Properties.Resources.blankcd;
                    g.DrawImage(cd, cover, 0, 0, cd.Width, cd.Height, GraphicsUnit.Pixel, imageAttributes);

                    strFormat = new StringFormat();
                    FontFamily family = ArtistFont.FontFamily;
                    // With a named artist, the artist sits in the top half anchored to its bottom
                    // edge, and the title sits in the bottom half anchored to its top edge, so
                    // they meet at the middle. txtSize picks each font size to fit the cover
                    // width.
                    if (playlist.Artist != "Various Artists" && playlist.Artist != "" && playlist.Class != iTunesLibraryParser.Playlist.PlaylistClass.Genre)
                    {
                        strFormat.Alignment = StringAlignment.Center;
                        strFormat.LineAlignment = StringAlignment.Far;
                        Rectangle ra = new Rectangle(cover.X, cover.Y, cover.Width, cover.Height / 2);
                        Rectangle rt = new Rectangle(cover.X, cover.Y + cover.Height / 2, cover.Width, cover.Height / 2);

                        Font font = new System.Drawing.Font(family, txtSize(g, family, playlist.Artist, cover.Width));
                        using (Brush b = new SolidBrush(artist_col))
                        {
                            g.DrawString(playlist.Artist, font, b, ra, strFormat);
                        }
                        font.Dispose();

                        strFormat.LineAlignment = StringAlignment.Near;
                        family = TitleFont.FontFamily;
                        font = new System.Drawing.Font(family, txtSize(g, family, playlist.Name, cover.Width));
                        using (Brush b = new SolidBrush(title_col))
                        {
                            g.DrawString(playlist.Name, font, b, rt, strFormat);
                        }
                        font.Dispose();
                    }
                    else
                    {
                        // Compilations, empty artists and genres show only the name, centred on
                        // the whole cover.
                        family = TitleFont.FontFamily;
                        strFormat.Alignment = StringAlignment.Center;
                        strFormat.LineAlignment = StringAlignment.Center;
                        Font font = new System.Drawing.Font(family, txtSize(g, family, playlist.Name, cover.Width));
                        using (Brush b = new SolidBrush(title_col))
                        {
                            g.DrawString(playlist.Name, font, b, cover, strFormat);
                        }
                        font.Dispose();
                    }
                }

                // While the worker runs and nothing has been found, a caption at the bottom of the
                // cover shows the search is in progress.
                if (searchingForArt && Artwork == null)
                {
                    StringFormat sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Far;
                    using (Brush b = new SolidBrush(Color.Gray))
                    using (Font searching = new Font(useFontFamily, 8))
                    {
                        g.DrawString("Searching for Cover ...", searching, b, cover, sf);
                    }
                }

                using (Pen border = new Pen(CoverBorderColor))
                {
                    g.DrawRectangle(border, cover);
                }

                // The star badge appears at the top-left when the favourites table holds a row
                // whose primary key is this artist and name.
                DataRowCollection fr = Program.AB._favourites._Favourites.Rows;
                if (fr.Contains(new object[2]{playlist.Artist,playlist.Name}))
                {
                    g.DrawImageUnscaled(iTunesAlbumBrowser.Properties.Resources.star30, new Point(0, 0));
                }
            }
        }

        /// <summary>
        /// Stars is a total and TracksRated a count, so intStars is the average in tenths. Example:
        /// Stars=17.5 and 5 rated tracks give 35, which is 3 whole stars plus a partial fourth.
        /// Alpha is the rated share of tracks times 255: 5 of 10 gives 127, and a playlist with no
        /// tracks gets alpha 1. Glyphs are spaced 13 pixels apart.
        /// </summary>
        public static void drawStars(iTunesLibraryParser.Playlist p, Graphics g, Point pt, Color star_col)
        {
            int w = 11;
            int start = pt.X;
            double r = p.Stars;
            int count = p.TracksRated;
            int intStars = 0;
            if (count == 0)
            {
                intStars = 0;
            }
            else
            {
                intStars = (int)(r * 10 / count);
            }
            int alpha;
            if (p.TrackCount == 0)
            {
                alpha = 1;
            }
            else
            {
                alpha = (count * 255) / p.TrackCount;
            }
            Color onStarCol = Color.FromArgb(alpha, star_col);
            using (Font starFont = new Font(FontFamily.GenericMonospace, 14.25f, FontStyle.Bold, GraphicsUnit.Point))
            using (Brush brush = new SolidBrush(onStarCol))
            {
                int i;
                // Remainders of 5 to 9 tenths add a partial star; 0 to 4 tenths add nothing.
                int wholeStars = intStars / 10;
                for (i = 0; i < wholeStars; i++)
                {
                    g.DrawString("*", starFont, brush, start + i * (w + 2), pt.Y);
                }

                int numStars;
                int r1 = intStars - wholeStars * 10;
                if (r1 >= 5)
                {
                    // The narrow layout rectangle of 9 by 15 points, scaled for DPI, clips the
                    // glyph so that only part of the star shows.
                    g.DrawString("*", starFont, brush, new Rectangle(start + wholeStars * (w + 2), pt.Y, convertPoints(9), convertPoints(15)));
                    numStars = wholeStars + 1;
                }
                else
                {
                    numStars = wholeStars;
                }

                using (Brush brush2 = new SolidBrush(Color.FromArgb(alpha, Color.LightGray)))
                {
                    // Grey dots fill the positions from the last drawn star up to MaxStars.
                    for (i = numStars; i < p.MaxStars; i++)
                    {
                        g.DrawString("·", starFont, brush2, start + i * (w + 2), pt.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Starts at 25 and shrinks by 1, measuring each time, until the text fits the width. wd
        /// starts above width so the loop runs at least once. The result is between 10 and 24; at
        /// 10 it is returned even if the text is still too wide.
        /// </summary>
        float txtSize(Graphics g, FontFamily family, string txt, int width)
        {
            float size = 25;
            float wd = width + 1;
            while (wd > width && size > 10)
            {
                size -= 1;
                using (Font font = new Font(family, size))
                {
                    wd = g.MeasureString(txt, font).Width;
                }
            }
            return size;
        }

        /// <summary>
        /// Colours come from code, the sum of the character values of the playlist's artist, so one
        /// artist always gets the same scheme; p_artist is only checked for being empty. Example:
        /// "AB" gives 65+66 = 131, which is odd. That yields DarkGreen artist text and DarkRed
        /// title text, a background from LightYellow to Ivory, and a gradient angle of 131%90 = 41
        /// degrees.
        /// </summary>
        void DrawBackGround(Graphics g, Rectangle rect, string p_artist, out Color artist_col, out Color title_col, out Color other_col)
        {
            Color first;
            Color second;
            int code = 0;
            if (playlist.Artist == "Various Artists" || p_artist == "" || playlist.Artist == "Genre:")
            {
                artist_col = Color.DimGray;
                title_col = Color.DimGray;
                first = Color.White;
                second = Color.White;
                other_col = Color.Black;
            }
            else
            {
                artist_col = Color.White;
                title_col = Color.DarkRed;
                first = Color.Black;
                second = Color.White;
                other_col = Color.Black;
                string S = playlist.Artist;
                char c;
                for (int i = 0; i < S.Length; i++)
                {
                    c = S[i];
                    code += c;
                }
                // An even code gives light text on a solid dark background: first and second are
                // equal, so a SolidBrush is used below. Black is used when code%5 is 0 or 1.
                if (code % 2 == 0)
                {
                    artist_col = LightColours[code % LightColours.GetLength(0)];
                    title_col = LightColours[(code*3) % LightColours.GetLength(0)];
                    if (code % 5 > 1)
                    {
                        first = DarkColours[code % DarkColours.GetLength(0)];
                    }
                    else
                    {
                        first = Color.Black;
                    }
                    second = first;
                    other_col = Color.White;
                }
                else
                {
                    artist_col = DarkColours[code % DarkColours.GetLength(0)];
                    title_col = DarkColours[(code * 3) % DarkColours.GetLength(0)];
                    first = LightColours[code % LightColours.GetLength(0)];
                    second = LightColours[(code * 3) % LightColours.GetLength(0)];
                    other_col = Color.Black;
                }
            }
            Brush b;
            Brush c1 = null;
            // code%4 picks the gradient style: horizontal, mirrored, vertical (90 degrees), or an
            // angle of code%90.
            if (first != second)
            {
                if (code % 4 == 0)
                {
                    b = new System.Drawing.Drawing2D.LinearGradientBrush(rect, first, second, System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
                }
                else if (code % 4 == 1)
                {
                    // The mirrored style uses two half-width gradients, first to second and second
                    // back to first, each 2 pixels wider than half so they overlap at the middle.
                    b = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(rect.X, rect.Y, rect.Width / 2 + 2, rect.Height), first, second, System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
                    c1 = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(rect.X + rect.Width / 2 - 2, rect.Y, rect.Width / 2 + 2, rect.Height), second, first, System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
                }
                else if (code % 4 == 2)
                {
                    b = new System.Drawing.Drawing2D.LinearGradientBrush(rect, first, second, 90);
                }
                else
                {
                    b = new System.Drawing.Drawing2D.LinearGradientBrush(rect, first, second, code % 90);
                }
            }
            else
            {
                b = new SolidBrush(first);
            }
            if (c1 == null)
            {
                g.FillRectangle(b, rect);
            }
            else
            {
                g.FillRectangle(b, new Rectangle(rect.X, rect.Y, rect.Width / 2 + 2, rect.Height));
                // The second half is drawn from the midpoint, so it paints over the first half's
                // extra 2 pixels.
                g.FillRectangle(c1, new Rectangle(rect.X + rect.Width / 2, rect.Y, rect.Width / 2, rect.Height));
            }
            b.Dispose();
            if (c1 != null)
            {
                c1.Dispose();
            }
        }

        /// <summary>
        /// In add mode, holding only Ctrl or only Shift passes false to playAlbum; any other state
        /// passes true. In play-now mode, the main playlist is cleared before playAlbum gets true.
        /// </summary>
        private void playNow_Click(object sender, EventArgs e)
        {
            if (!Program.AB.PlayAlbumNow)
            {
                if (ModifierKeys == Keys.Control || ModifierKeys == Keys.Shift)
                {
                    ((MainForm)(this.ParentForm)).playAlbum(this, false);
                }
                else
                {
                    ((MainForm)(this.ParentForm)).playAlbum(this, true);
                }
            }
            else
            {
                ((MainForm)(this.ParentForm)).mainPlaylist.ClearPlaylist();
                ((MainForm)(this.ParentForm)).playAlbum(this, true);
            }
        }

        /// <summary>
        /// Scales a point size by Dpi/96 and truncates. At 120 DPI, 9 becomes (int)11.25 = 11.
        /// </summary>
        static int convertPoints(int pts)
        {
            if (MainForm.Dpi == 96.0)
            {
                return pts;
            }
            else
            {
                float f = MainForm.Dpi / 96f;
                return (int)(pts * f);
            }
        }

        /// <summary>
        /// The hover image matches the current mode, and MouseLeave restores the normal one.
        /// </summary>
        private void playNow_MouseEnter(object sender, EventArgs e)
        {
            if (!Program.AB.PlayAlbumNow)
            {
                playNow.BackgroundImage = Properties.Resources.plus_on;
            }
            else
            {
                playNow.BackgroundImage = Properties.Resources.play_on;
            }
        }

        private void playNow_MouseLeave(object sender, EventArgs e)
        {
            if (!Program.AB.PlayAlbumNow)
            {
                playNow.BackgroundImage = Properties.Resources.plus;
            }
            else
            {
                playNow.BackgroundImage = Properties.Resources.play;
            }
        }

        /// <summary>
        /// Unlike Invalidate, this clears the cached artwork, so the repaint loads it again through
        /// GetCover.
        /// </summary>
        public override void Refresh()
        {
            Artwork = null;
            base.Refresh();
        }

        /// <summary>
        /// Runs on a worker thread. The cover is capped at a 200-pixel thumbnail instead of the
        /// cover size, and is stored straight into Artwork for the next paint to draw.
        /// </summary>
        private void imageWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Console.WriteLine("*** Search Image for " + playlist.Artist + "/" + playlist.Name);
            ArtworkManager am = new ArtworkManager();
            Image img = am.GetCover(playlist, lookupArt, false);
            am.Dispose();
            if (img != null)
            {
                if (img.Width > 200)
                {
                    Artwork = Imaging.GenerateThumbnail(img, new Size(200, 200));
                }
                else
                {
                    Artwork = (Image)img.Clone();
                }
                img.Dispose();
            }
        }

        /// <summary>
        /// Raised back on the UI thread. It clears the flag and invalidates, so OnPaint draws any
        /// artwork found or drops the searching caption.
        /// </summary>
        private void imageWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine("*** Refresh Image for " + playlist.Artist + "/" + playlist.Name);
            searchingForArt = false;
            this.Invalidate();
        }
    }
}
