/*
 * Event handlers of the main form, grouped by what the user touches. Filter presets and the filter
 * box set the filter text, reset currentAlbum to 1 and call PlotAlbums. Custom window chrome moves
 * the form, resizes it with an XOR outline, and minimizes, maximizes or closes it; most of these
 * buttons do nothing while screenConfig.isActive. A timer polls the iTunes COM object for the
 * playing track. Theme switching wraps its work in FreezePainting, and the Colors handlers copy
 * template control styles into type-level properties of AlbumControl and AlbumDetail. Album
 * context-menu items read srcControl, which clearMenu_Opening sets, and album drags carry a
 * playlist id to the queue and play-now targets.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;
using System.Runtime;
using System.Diagnostics;
using System.Resources;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Data;

using iTunesLib;

using iTunesLibraryParser;

using FlavourWinLib;

namespace iTunesAlbumBrowser
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Rows whose Value is "0" change nothing except beforeText, and MeasureItem gives them a
        /// taller slot. Any other row puts its Label into filterText and replots from the first
        /// album. Value 4 also searches the library playlists for one with that exact name.
        /// "Possible Compilations" then checks whether the plot found anything.
        /// </summary>
        private void filterPresets_SelectedValueChanged(object sender, EventArgs e)
        {
            Program.DoDebug("filterPresets_SelectedValueChanged");
            // Value is compared as a string here but unboxed with an (int) cast below, so the
            // column must hold boxed Int32 values or the cast throws.
            if (presets.Rows[filterPresets.SelectedIndex]["Value"].ToString() != "0")
            {
                filterText.Text = presets.Rows[filterPresets.SelectedIndex]["Label"].ToString();
                int value = (int)presets.Rows[filterPresets.SelectedIndex]["Value"];
                if (value == 4)
                {
                    // playlist selected
                    foreach (iTunesLib.IITPlaylist pl in myiTunes.LibrarySource.Playlists)
                    {
                        // The loop stops at the first name match. If no playlist matches,
                        // FilterPlaylistName keeps whatever value it had before.
                        if (pl.Name == filterText.Text)
                        {
                            FilterPlaylistName = pl.Name;
                            break;
                        }
                    }
                }
                // The new result always starts at album 1, whatever position the previous filter
                // had reached.
                currentAlbum = 1;
                PlotAlbums();
                if (filterText.Text == "Possible Compilations")
                {
                    // bufferedAlbumControls is read after PlotAlbums, so it counts the albums for
                    // the new filter. When it is empty the filter is cleared and the full set is
                    // plotted again.
                    if (bufferedAlbumControls.Count == 0)
                    {
                        MessageBox.Show("No additional compilation albums found", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        filterText.Text = "";
                        PlotAlbums();
                    }
                    else
                    {
                        MessageBox.Show("These are the additional albums which are possible compilations, but don't have the compilation flag set in the tracks. Right-click any album and choose \"Mark as Compilation\" to ensure that it is recognised as a compilation album from now on. You may need to restart iTAB (or even iTunes) when completed before the changes are recognised.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
            // Runs for every selection, so beforeText always matches the final filter text,
            // including the "" left after an empty compilation search.
            beforeText = filterText.Text;
        }

        /// <summary>
        /// Slot height per preset row: 22 px for rows with Value "0" and 16 px for the rest. Index
        /// is -1 when there is no item, and that case keeps the default height.
        /// </summary>
        private void filterPresets_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            if (e.Index >= 0)
            {
                if (presets.Rows[e.Index]["Value"].ToString() == "0")
                {
                    e.ItemHeight = 22;
                }
                else
                {
                    e.ItemHeight = 16;
                }

            }
        }

        /// <summary>
        /// Doubles each ampersand so the label shows it literally instead of as a mnemonic
        /// underline. For example, "Rock &amp; Roll" is stored as "Rock &amp;&amp; Roll" and
        /// displayed as "Rock &amp; Roll". The handler is detached while Text is set, because that
        /// assignment raises TextChanged again and would otherwise recurse.
        /// </summary>
        private void labelText(object sender, EventArgs e)
        {
            Label lbl = ((Label)sender);
            lbl.TextChanged -= new EventHandler(labelText);
            lbl.Text = lbl.Text.Replace("&", "&&");
            lbl.TextChanged += new EventHandler(labelText);
        }

        /// <summary>
        /// Toggles the detail panel between Now Playing and Selected. In Selected mode it shows
        /// hilitedAlbum, which may be null, and disables the lyrics controls and the full-screen
        /// toggle. Now Playing reloads from iTunes' current track and turns them back on.
        /// </summary>
        private void change_MouseClick(object sender, MouseEventArgs e)
        {
            if (CurrentMode == Mode.NowPlaying)
            {
                CurrentMode = MainForm.Mode.Selected;
                detailTitle.Text = "Selected Album";
                showAlbumDetail(hilitedAlbum, false);
                txtLyrics.Enabled = false;
                npLyrics.Enabled = false;
                toggleFS.Visible = false;
            }
            else
            {
                CurrentMode = MainForm.Mode.NowPlaying;
                detailTitle.Text = "Now Playing";
                lastNPArtist = "x";
                showNowPlaying(myiTunes.CurrentTrack);
                txtLyrics.Enabled = true;
                npLyrics.Enabled = true;
                toggleFS.Visible = true;
            }
        }

        /// <summary>
        /// Enter moves focus to the next control as Tab would. Marking the key handled stops the
        /// text box from processing the Enter character itself.
        /// </summary>
        private void filterText_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            {
                ProcessTabKey(true);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Keeps at most one album highlighted. The previous album is dehighlighted before ac is
        /// highlighted, and Refresh repaints both at once. In Selected mode the detail panel
        /// follows the highlight.
        /// </summary>
        private void HiliteAlbum(AlbumControl ac, bool hilite)
        {
            if (hilite)
            {
                Program.DoDebug("Dehilite/Hilite");
                if (hilitedAlbum != null)
                {
                    hilitedAlbum.DeHilite();
                    hilitedAlbum.Refresh();
                }
                ac.Hilite();
                ac.Refresh();
                if (CurrentMode == Mode.Selected)
                {
                    // Exact equality means Ctrl alone or Shift alone passes true, while Ctrl+Shift
                    // together, or any other modifier mix, passes false.
                    if (Control.ModifierKeys == Keys.Control || Control.ModifierKeys == Keys.Shift)
                    {
                        showAlbumDetail(ac, true);
                    }
                    else
                    {
                        showAlbumDetail(ac, false);
                    }

                }
                hilitedAlbum = ac;
            }
            else
            {
                // Removing the highlight always clears hilitedAlbum, even when ac was not the
                // album that held it.
                Program.DoDebug("Dehilite");
                ac.DeHilite();
                if (CurrentMode == Mode.Selected)
                {
                    showAlbumDetail(null, false);
                }
                hilitedAlbum = null;
            }

        }

        /// <summary>
        /// Paints the form's own Text, centred at the top of the form's client rectangle, first as
        /// a black shadow and then in the sender's ForeColor.
        /// </summary>
        private void rbContainer_Paint(object sender, PaintEventArgs e)
        {
            Control c = (Control)sender;
            Font fnt = c.Font;
            // Above 96 DPI a temporary font one point smaller is used. It is disposed at the end
            // only when it differs from the control's own font, which must not be disposed.
            if (e.Graphics.DpiY > 96)
            {
                fnt = new Font(fnt.FontFamily, fnt.Size - 1, fnt.Style);
            }
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Near;


            Rectangle rect = this.ClientRectangle;
            // Moving the shadow rectangle 1 px right and down puts the black copy behind and below
            // the coloured text drawn next.
            rect.Offset(1, 1);
            using (SolidBrush drawBrush = new SolidBrush(Color.Black))
            {
                e.Graphics.DrawString(this.Text, fnt, drawBrush, rect, sf);
            }

            using (SolidBrush drawBrush = new SolidBrush(c.ForeColor))
            {
                e.Graphics.DrawString(this.Text, fnt, drawBrush, this.ClientRectangle, sf);
            }
            sf.Dispose();
            if (fnt != c.Font)
            {
                fnt.Dispose();
            }
        }

        /// <summary>
        /// Records where the left button grabbed the panel, in panel coordinates. MouseMove uses it
        /// until MouseUp clears moving.
        /// </summary>
        private void movePanel_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                moving = true;
                moveX = e.X;
                moveY = e.Y;
            }
        }

        private void movePanel_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                moving = false;
            }
        }

        private void movePanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (moving)
            {
                Point newLocation = new Point();
                // e.X is relative to the panel, which moves with the form, so the difference is
                // the drift from the grab point. For example, grabbing at (30,10) and moving to
                // (35,12) shifts the form by (5,2), after which the cursor sits at (30,10) in the
                // panel again.
                newLocation.X = Location.X + (e.X - moveX);
                newLocation.Y = Location.Y + (e.Y - moveY);
                this.Location = newLocation;
            }
        }

        /// <summary>
        /// Starts a rubber-band resize. A reversible XOR frame is drawn at the form's top-left
        /// using frmWidth and frmHeight, and drawing the same rectangle again erases it.
        /// </summary>
        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            if (!screenConfig.isActive)
            {
                frmRectangle.Location = new Point(this.Left, this.Top);
                frmRectangle.Size = new System.Drawing.Size(frmWidth, frmHeight);
                ControlPaint.DrawReversibleFrame(frmRectangle, Color.Empty, FrameStyle.Thick);

            }
        }

        /// <summary>
        /// After a drag, the last outline is erased by drawing it once more. Only then is the size
        /// stored during MouseMove applied and the current page laid out again, either by shortcut
        /// or by album position.
        /// </summary>
        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            if (frmIsResizing)
            {
                frmRectangle.Location = new Point(this.Left, this.Top);
                frmRectangle.Size = new System.Drawing.Size(frmWidth, frmHeight);
                ControlPaint.DrawReversibleFrame(frmRectangle, Color.Empty, FrameStyle.Thick);

                this.Width = frmWidth;
                this.Height = frmHeight;
                frmIsResizing = false;
                if (pagedPanelInner != null)
                {
                    if (shortcutPaged)
                    {
                        ShowPageForShortcut(currentShortcutNumber);
                    }
                    else
                    {
                        ShowPage(currentAlbum);
                    }
                }
            }
            else if (!screenConfig.isActive)
            {
                // Released without a move: the frame drawn on mouse down is drawn again to erase it.
                ControlPaint.DrawReversibleFrame(frmRectangle, Color.Empty, FrameStyle.Thick);
            }
        }

        /// <summary>
        /// Computes the new size from the screen cursor position minus the form's location. For
        /// example, a form at (100,50) with the cursor at (900,650) gives 800x600; a result below
        /// MinimumSize is raised to it.
        /// </summary>
        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            if (!screenConfig.isActive)
            {
                if (e.Button == MouseButtons.Left)
                {
                    int newWidth = Cursor.Position.X - Location.X;
                    int newHeight = Cursor.Position.Y - Location.Y;

                    if (newWidth < this.MinimumSize.Width)
                    {
                        newWidth = this.MinimumSize.Width;
                    }
                    if (newHeight < this.MinimumSize.Height)
                    {
                        newHeight = this.MinimumSize.Height;
                    }
                    frmWidth = newWidth;
                    frmHeight = newHeight;

                    // frmLastWidth and frmLastHeight start at zero, so they are filled with the
                    // current size before their first use.
                    if (frmLastWidth == 0)
                    {
                        frmLastWidth = frmWidth;
                    }
                    if (frmLastHeight == 0)
                    {
                        frmLastHeight = frmHeight;
                    }
                    // On the first move frmIsResizing is still false, so frmRectangle keeps the
                    // rectangle from MouseDown and the next draw erases that frame. Later moves
                    // rebuild the previous outline from frmLast* so that the same draw erases it.
                    if (frmIsResizing)
                    {
                        frmRectangle.Location = new Point(this.Left, this.Top);
                        frmRectangle.Size = new System.Drawing.Size(frmLastWidth, frmLastHeight);
                    }
                    frmIsResizing = true;
                    ControlPaint.DrawReversibleFrame(frmRectangle, Color.Empty, FrameStyle.Thick);
                    frmLastWidth = frmWidth;
                    frmLastHeight = frmHeight;
                    // The outline for the new size is drawn last and remembered in frmLast*, so
                    // the next move or MouseUp can erase it.
                    frmRectangle.Location = new Point(this.Left, this.Top);
                    frmRectangle.Size = new System.Drawing.Size(frmWidth, frmHeight);
                    ControlPaint.DrawReversibleFrame(frmRectangle, Color.Empty, FrameStyle.Thick);
                }
            }
        }

        /// <summary>
        /// In JukeboxMode the close button leaves full screen instead of closing the form.
        /// </summary>
        private void closeAll_MouseClick(object sender, MouseEventArgs e)
        {
            if (!screenConfig.isActive)
            {
                if (JukeboxMode)
                {
                    exitFullScreen();
                }
                else
                {
                    this.Close();
                }
            }
        }

        private void min_MouseClick(object sender, MouseEventArgs e)
        {
            if (!screenConfig.isActive)
            {
                this.WindowState = FormWindowState.Minimized;
            }
        }

        /// <summary>
        /// Emulates maximizing while WindowState stays Normal: the form is set to the screen's
        /// working area, which excludes the taskbar. Window settings are saved first only when
        /// SaveSize is true, and the page is laid out again for the new size.
        /// </summary>
        private void enterMax(bool SaveSize)
        {
            if (SaveSize)
            {
                SaveWindowSettings();
            }
            this.WindowState = FormWindowState.Normal;
            statusStrip1.SizingGrip = false;
            Rectangle scr = Screen.GetWorkingArea(this);
            this.Location = scr.Location;
            this.Size = scr.Size;
            max.Image = max.Image2;
            toolTip1.SetToolTip(max, "Normalize Window");
            maximized = true;
            ShowPage(currentAlbum);
        }

        /// <summary>
        /// Restores size and position from values under the registry key. The current values are
        /// used as fallbacks when a value name is absent. A stored value that is not an integer
        /// makes int.Parse throw.
        /// </summary>
        private void exitMax()
        {
            this.WindowState = FormWindowState.Normal;
            this.Size = new System.Drawing.Size(int.Parse(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Width", this.Width.ToString()).ToString()), int.Parse(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Height", this.Height.ToString()).ToString()));
            int nx = int.Parse(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "X", this.Location.X.ToString()).ToString());
            int ny = int.Parse(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser", "Y", this.Location.Y.ToString()).ToString());
            // Negative coordinates are raised to 0, so a stored X of -20 places the form at the
            // left edge.
            if (nx < 0)
            {
                nx = 0;
            }
            if (ny < 0)
            {
                ny = 0;
            }
            this.Location = new System.Drawing.Point(nx, ny);
            max.Image = iMax;
            toolTip1.SetToolTip(max, "Maximize Window");
            statusStrip1.SizingGrip = true;
            maximized = false;
            ShowPage(currentAlbum);
        }

        /// <summary>
        /// Toggles between enterMax and exitMax using the maximized flag that both keep current.
        /// </summary>
        private void max_MouseClick(object sender, MouseEventArgs e)
        {
            if (!screenConfig.isActive)
            {
                if (maximized)
                {
                    exitMax();
                }
                else
                {
                    enterMax(true);
                }
            }
        }

        private void fullscreen_MouseClick(object sender, MouseEventArgs e)
        {
            if (!screenConfig.isActive)
            {
                enterFullScreen();
            }
        }

        private void filterR_MouseDown(object sender, MouseEventArgs e)
        {
            Program.DoDebug("filterR_MouseDown");
        }

        private void filterR_MouseUp(object sender, MouseEventArgs e)
        {
            Program.DoDebug("filterR_MouseUp");
        }

        private void filterPresets_Click(object sender, EventArgs e)
        {
            Program.DoDebug("filterPresets_Click");
            filterPresets.DroppedDown = false;
        }
        /// <summary>
        /// The same button does two jobs: with an empty filter it drops the preset list down;
        /// otherwise it clears the text filter, the playlist filter and beforeText, then replots
        /// from the first album.
        /// </summary>
        private void filterR_Click(object sender, EventArgs e)
        {
            Program.DoDebug("filterR_Click");
            if (filterText.Text == "")
            {
                filterPresets.Focus();
                filterPresets.DroppedDown = true;
            }
            else
            {
                FilterPlaylistName = "";
                filterText.Text = "";
                beforeText = "";
                currentAlbum = 1;
                PlotAlbums();
            }
        }

        /// <summary>
        /// The header paints the form's Text centred, so a size change needs a full repaint to
        /// re-centre it.
        /// </summary>
        private void rbContainer_Resize(object sender, EventArgs e)
        {
            formHeader.Invalidate();
        }

        /// <summary>
        /// Runs on each posTimer tick. A track counts as present when iTunes is playing or any
        /// CurrentTrack exists, so a paused track still shows its position. With no track or no
        /// iTunes object, the strip is hidden and full-screen now-playing is left.
        /// </summary>
        private void posTimer_Tick(object sender, System.EventArgs e)
        {
            // poll iTunes to see how far through the song we are.
            try
            {
                if (myiTunes != null)
                {
                    if (myiTunes.PlayerState == ITPlayerState.ITPlayerStatePlaying || myiTunes.CurrentTrack != null)
                    {
                        timeLine.Invalidate();
                        int pos = myiTunes.PlayerPosition;
                        cArtist.Text = myiTunes.CurrentTrack.Artist;
                        cArtist.Visible = true;
                        cTrack.Text = myiTunes.CurrentTrack.Name;
                        cTrack.Visible = true;
                        time.Visible = true;
                        timeleft.Visible = true;
                        sliderBox.Visible = true;
                        time.Text = AlbumDetail.display_time(pos);
                        // The remaining time is Duration minus PlayerPosition with a leading
                        // minus. For example, 245 and 65 display as display_time(65) and "-" +
                        // display_time(180).
                        timeleft.Text = "-" + AlbumDetail.display_time(myiTunes.CurrentTrack.Duration - pos);
                    }
                    else
                    {
                        sliderBox.Visible = false;
                        time.Visible = false;
                        timeleft.Visible = false;
                        cTrack.Visible = false;
                        cArtist.Visible = false;
                        if (FullScreenNP)
                        {
                            ExitFS();
                        }
                        if (CurrentMode == Mode.NowPlaying && detailMain.Visible == true)
                        {
                            detailMain.Visible = false;
                            NoDetail.Text = "Nothing Playing";
                        }
                    }
                }
                else
                {
                    sliderBox.Visible = false;
                    time.Visible = false;
                    timeleft.Visible = false;
                    cTrack.Visible = false;
                    cArtist.Visible = false;
                    if (FullScreenNP)
                    {
                        ExitFS();
                    }
                    if (CurrentMode == Mode.NowPlaying && detailMain.Visible == true)
                    {
                        detailMain.Visible = false;
                        NoDetail.Text = "Nothing Playing";
                    }
                }

                // setPlayImage runs after either branch. An exception earlier in the tick skips
                // it, because the catch swallows all errors.
                setPlayImage();

            }
            catch
            {
                // not too worried if it doesn't work.
            }
        }

        /// <summary>
        /// The bar is filled for the share of the playing track already played.
        /// </summary>
        private void timeLine_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                if (myiTunes != null && myiTunes.CurrentTrack != null && myiTunes.CurrentTrack.Duration > 0)
                {
                    // Multiplying before dividing keeps integer precision. For example, width 200,
                    // position 60 and duration 240 give 12000 / 240 = 50 px. The Duration > 0
                    // check avoids division by zero.
                    int played = timeLine.Width * myiTunes.PlayerPosition / myiTunes.CurrentTrack.Duration;
                    using (SolidBrush b = new SolidBrush(timeLine.ForeColor))
                    {
                        e.Graphics.FillRectangle(b, new Rectangle(0, 0, played, timeLine.Height));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Points every single-quoted img src at the Reviews folder under the application base
        /// directory. For example, &lt;img src='a.gif' becomes &lt;img
        /// src='&lt;BaseDirectory&gt;Reviews\a.gif'. Double-quoted sources are left as they are.
        /// </summary>
        private string makeReviewStars(string doc)
        {
            string appDir = AppDomain.CurrentDomain.BaseDirectory + @"Reviews";
            return doc.Replace("<img src='", "<img src='" + appDir + @"\");
        }

        /// <summary>
        /// Same idea for bullets: each "button.gif" becomes a path inside the Albums folder under
        /// the application directory.
        /// </summary>
        private string makeBullets(string doc)
        {
            string appDir = AppDomain.CurrentDomain.BaseDirectory + @"Albums";
            return doc.Replace("button.gif", appDir + @"\button.gif");
        }

        /// <summary>
        /// Records which control opened the context menu. The album menu handlers below act only
        /// when srcControl is an AlbumControl.
        /// </summary>
        private void clearMenu_Opening(object sender, CancelEventArgs e)
        {
            srcControl = ((ContextMenuStrip)sender).SourceControl;
        }

        private void nextTrack_MouseEnter(object sender, EventArgs e)
        {
            ((Control)sender).ForeColor = Color.LightSteelBlue;
        }

        private void acMenu_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
        }

        /// <summary>
        /// Painting stays frozen while the flavour changes, and the finally block unfreezes it even
        /// if SwitchFlavour or showThemes throws. The clicked item is checked, and its text names
        /// the flavour.
        /// </summary>
        private void themeClick(object sender, EventArgs e)
        {
            try
            {
                FreezePainting = true;
                ToolStripMenuItem i = (ToolStripMenuItem)sender;
                i.Checked = true;
                Flavour.SwitchFlavour(i.Text);
                showThemes();
            }
            finally
            {
                FreezePainting = false;
            }
        }

        /// <summary>
        /// Switches to the flavour named "New Theme" with painting frozen for the switch.
        /// </summary>
        private void newTheme_Click(object sender, EventArgs e)
        {
            FreezePainting = true;
            Flavour.SwitchFlavour("New Theme");
            showThemes();
            FreezePainting = false;
        }

        private void editTheme_Click(object sender, EventArgs e)
        {
            screenConfig.EnterConfigMode();
        }

        /// <summary>
        /// While the config dialog is open the position timer stays stopped, and the form takes
        /// fixedEditSize in the Normal state. FlavourEditFinish restarts the timer.
        /// </summary>
        private void Config_FlavourEditStart(object sender, EventArgs e)
        {
            // the config dialog opens
            posTimer.Stop();
            this.WindowState = FormWindowState.Normal;
            this.Size = fixedEditSize;
            ShowPage(currentAlbum);
        }

        /// <summary>
        /// saveImages runs before the timer restarts and before the themes and page are redrawn.
        /// </summary>
        private void Config_FlavourEditFinish(object sender, EventArgs e)
        {
            // the config dialog closes
            saveImages();
            posTimer.Start();
            showThemes();
            ShowPage(currentAlbum);
        }

        #region Painting
        /// <summary>
        /// paintFrozen is a nesting counter. Only the first freeze sends WM_SETREDRAW 0, and only
        /// the release that brings it back to zero sends WM_SETREDRAW 1 and invalidates the form
        /// and its children. For example, two freezes give 2, the first release gives 1 and
        /// painting stays off, and the second gives 0 and the form repaints.
        /// </summary>
        private bool FreezePainting
        {
            get
            {
                return (paintFrozen > 0);
            }

            set
            {
                if (value)
                {
                    // A freeze requested before the handle exists or while the form is hidden is
                    // not counted, and its matching release finds the counter at zero and returns.
                    if (this.IsHandleCreated && this.Visible)
                    {
                        if (paintFrozen++ == 0)
                            SendMessage(this.Handle, WM_SETREDRAW, 0, 0);
                    }
                }
                else
                {
                    if (paintFrozen == 0)
                        return;
                    if (--paintFrozen == 0)
                    {
                        SendMessage(this.Handle, WM_SETREDRAW, 1, 0);
                        Invalidate(true);
                    }
                }
            }
        }
        #endregion Painting

        #region Colors

        /// <summary>
        /// Each handler below copies a style from a template control on the form to a type-level
        /// property of AlbumControl or AlbumDetail. Restyling a template therefore changes the
        /// value that every tile or detail window reads through the type.
        /// </summary>
        private void coverArtist_ForeColorChanged(object sender, EventArgs e)
        {
            AlbumControl.ArtistColor = coverArtist.ForeColor;
        }

        private void coverArtist_FontChanged(object sender, EventArgs e)
        {
            AlbumControl.ArtistFont = coverArtist.Font;
        }

        private void coverTitle_FontChanged(object sender, EventArgs e)
        {
            AlbumControl.TitleFont = coverTitle.Font;
        }

        private void coverTitle_ForeColorChanged(object sender, EventArgs e)
        {
            AlbumControl.TitleColor = coverTitle.ForeColor;
        }

        private void coverStars_ForeColorChanged(object sender, EventArgs e)
        {
            AlbumControl.StarColor = coverStars.ForeColor;
        }

        /// <summary>
        /// Reads the font from the sender rather than a named control, so any control wired to this
        /// handler sets InfoFont.
        /// </summary>
        private void coverInfo_FontChanged(object sender, EventArgs e)
        {
            AlbumControl.InfoFont = ((Control)sender).Font;
        }

        private void coverPic_BackColorChanged(object sender, EventArgs e)
        {
            AlbumControl.CoverBorderColor = coverPic.BackColor;
        }

        private void coverFrame_BackColorChanged(object sender, EventArgs e)
        {
            AlbumControl.BackgroundColor = coverFrame.BackColor;
        }

        private void coverFrame_ForeColorChanged(object sender, EventArgs e)
        {
            AlbumControl.HiliteColor = coverFrame.ForeColor;
        }

        private void artist_ForeColorChanged(object sender, EventArgs e)
        {
            AlbumDetail.ArtistColor = artist.ForeColor;
        }

        private void artist_FontChanged(object sender, EventArgs e)
        {
            AlbumDetail.ArtistFont = artist.Font;
        }

        private void album_FontChanged(object sender, EventArgs e)
        {
            AlbumDetail.TitleFont = album.Font;
        }

        private void album_ForeColorChanged(object sender, EventArgs e)
        {
            AlbumDetail.TitleColor = album.ForeColor;
        }

        private void info2_ForeColorChanged(object sender, EventArgs e)
        {
            AlbumDetail.InfoColor = info2.ForeColor;
        }

        private void info2_FontChanged(object sender, EventArgs e)
        {
            AlbumDetail.InfoFont = info2.Font;
        }

        private void headerPanel_BackColorChanged(object sender, EventArgs e)
        {
            AlbumDetail.HeaderColor = headerPanel.BackColor;
        }

        private void mainPanel_BackColorChanged(object sender, EventArgs e)
        {
            AlbumDetail.BackgroundColor = albumDetailPanel.BackColor;
        }

        private void detailTrack_ForeColorChanged(object sender, EventArgs e)
        {
            AlbumDetail.TrackColor = detailTrack.ForeColor;
        }

        private void detailTrack_FontChanged(object sender, EventArgs e)
        {
            AlbumDetail.TrackFont = detailTrack.Font;
        }

        private void trackTime_FontChanged(object sender, EventArgs e)
        {
            AlbumDetail.TimeFont = trackTime.Font;
        }

        private void trackTime_ForeColorChanged(object sender, EventArgs e)
        {
            AlbumDetail.TimeColor = trackTime.ForeColor;
        }

        private void trackStars_ForeColorChanged(object sender, EventArgs e)
        {
            AlbumDetail.StarColor = trackStars.ForeColor;
        }

        private void stripe_BackColorChanged(object sender, EventArgs e)
        {
            AlbumDetail.StripeColor = stripe.BackColor;
        }

        #endregion Colors

        /// <summary>
        /// Toggles the album's favourite status. The key is the pair (artist, album name), checked
        /// with Rows.Contains against the table's two-part key. An existing row is deleted;
        /// otherwise one is added. Invalidate repaints the tile.
        /// </summary>
        private void tagAlbumAsFavouriteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (srcControl is AlbumControl)
            {
                AlbumControl ac = (AlbumControl)srcControl;
                Playlist pl = ac.PlayList;
                if (_favourites._Favourites.Rows.Contains(new object[] { pl.Artist, pl.Name }))
                {
                    Favourites.FavouritesRow dr = _favourites._Favourites.FindByArtistAlbum(pl.Artist, pl.Name);
                    dr.Delete();
                }
                else
                {
                    _favourites._Favourites.AddFavouritesRow(pl.Artist, pl.Name);
                }
                ac.Invalidate();
            }
        }

        /// <summary>
        /// Runs only when the EvilLyrics setting is on and the executable exists in the Program
        /// Files folder. It launches the program only if no process with that name is running.
        /// Failures while enumerating processes or starting the program are ignored.
        /// </summary>
        private void StartEvilLyrics()
        {
            if (EvilLyrics)
            {
                String EvilLyricsPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\EvilLyrics\EvilLyrics.exe";
                if (File.Exists(EvilLyricsPath))
                {
                    try
                    {
                        bool running = false;
                        // running turns true when a process named EvilLyrics is already running.
                        // The program is launched only when none is found.
                        foreach (Process p in Process.GetProcesses())
                        {
                            if (p.ProcessName == "EvilLyrics")
                            {
                                running = true;
                                break;
                            }
                        }
                        if (!running)
                        {
                            Process.Start(EvilLyricsPath);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Builds the album key from the current track's artist, album and compilation flag, the
        /// same kind of key that indexes lp._albums. Nothing happens if the track has no artist or
        /// album, or if the album is not in the parsed library. This handler passes false as the
        /// second argument and enqueueMI_Click passes true.
        /// </summary>
        private void playNowMI_Click(object sender, EventArgs e)
        {
            iTunesLib.IITTrack track = myiTunes.CurrentTrack;
            if (track.Artist != null && track.Album != null)
            {
                string key = Track.MakeAlbumKey(track.Artist, track.Album, track.Compilation);
                if (lp._albums.ContainsKey(key))
                {
                    playAlbum((Playlist)lp._albums[key], false, true);
                }
            }
        }

        private void enqueueMI_Click(object sender, EventArgs e)
        {
            iTunesLib.IITTrack track = myiTunes.CurrentTrack;
            if (track.Artist != null && track.Album != null)
            {
                string key = Track.MakeAlbumKey(track.Artist, track.Album, track.Compilation);
                if (lp._albums.ContainsKey(key))
                {
                    playAlbum((Playlist)lp._albums[key], true, true);
                }
            }
        }

        /// <summary>
        /// The speaker icon sets volume to 100 and the mute icon sets it to 0. Both invalidate the
        /// bar so it repaints at the new level.
        /// </summary>
        private void spkr_MouseClick(object sender, MouseEventArgs e)
        {
            myiTunes.SoundVolume = 100;
            vol.Invalidate();
        }

        private void mute_MouseClick(object sender, MouseEventArgs e)
        {
            myiTunes.SoundVolume = 0;
            vol.Invalidate();
        }

        private void vol_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The click's share of the bar width, plus 2. For example, width 200 and x = 100
                // give 100*100/200 + 2 = 52.
                myiTunes.SoundVolume = 100 * e.X / vol.Width + 2;
                vol.Invalidate();
            }
        }

        private void vol_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                if (myiTunes != null)
                {
                    // The bar is filled in proportion to the volume and is 10 px tall. For
                    // example, width 200 and volume 52 fill 104 px. Errors from the COM object are
                    // swallowed.
                    int vwidth = vol.Width * myiTunes.SoundVolume / 100;
                    using (SolidBrush b = new SolidBrush(vol.ForeColor))
                    {
                        e.Graphics.FillRectangle(b, new Rectangle(0, 0, vwidth, 10));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets every track of the clicked album to the opposite of the menu item's current Checked
        /// state. The change goes to the library Track and, where linked, to its iTunes track.
        /// </summary>
        private void markAsCompilationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (srcControl is AlbumControl)
            {
                Cursor.Current = Cursors.WaitCursor;

                AlbumControl ac = (AlbumControl)srcControl;
                Playlist pl = ac.PlayList;
                int cnt = 0;
                bool checkedState = !markAsCompilationToolStripMenuItem.Checked;
                foreach (Track tr in pl.Tracks())
                {
                    try
                    {
                        tr.Compilation = checkedState;
                        IITTrack rtr = tr.ItunesTrack;
                        if (rtr != null)
                        {
                            tr.ItunesTrack.Compilation = checkedState;
                            // cnt counts only tracks whose iTunes track was updated. Tracks
                            // without one, or whose update throws, still keep the local flag but
                            // are left out of the count.
                            cnt++;
                        }
                    }
                    catch
                    {
                    }
                }

                Cursor.Current = Cursors.Default;
                string result = (checkedState ? "Marked" : "Unmarked");
                // For example, 12 tracks with 10 updated show "Marked 10 of 12 tracks with
                // compilation flag.", and all 12 updated show "Marked 12 tracks with compilation
                // flag."
                if (cnt == pl.TrackCount)
                {
                    ShowMsg(string.Format("{0} {1} tracks with compilation flag.", result, cnt));
                }
                else
                {
                    ShowMsg(string.Format("{0} {1} of {2} tracks with compilation flag.", result, cnt, pl.TrackCount));
                }
            }
        }

        /// <summary>
        /// Writes the purchase page from a resource into the application directory, with the run of
        /// x characters replaced by the machine fingerprint. The page is then opened through the
        /// shell. Errors are ignored, and the finally block closes the writer if an exception came
        /// before the Close in the try.
        /// </summary>
        private void purchaseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "buynow.html";
            StreamWriter writer = null;
            try
            {
                writer = new StreamWriter(path);
                writer.WriteLine(iTunesAlbumBrowser.Properties.Resources.buynow.Replace("xxxxxxxxxx", Program.NewMachineFingerPrint));
                writer.Close();
                Process.Start(path);
            }
            catch
            {
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Builds a mailto URI with the machine fingerprint in the subject and body; %0A encodes
        /// line breaks in the body. Process.Start hands it to the default mail handler.
        /// </summary>
        private void reRequestLicenceKeyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string address = @"mailto:licensing@mail.example?subject=Re-Request licence key : Ref=[" + Program.NewMachineFingerPrint + @"]&body=Please send me my licence key, reference number: " + Program.NewMachineFingerPrint +
            "%0A%0AThis e-mail address is the address used to make my purchase via Paypal.%0A%0AI need to request the key again because:%0A%0A[Please give reason]%0A%0A";
            Process.Start(address);
        }

        private void watchFoldersToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When cancelOpen is true the form closes as soon as it is first shown.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            if (cancelOpen)
            {
                Close();
            }
        }

        private void detailTitle_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// In Selected mode the album comes from selectedAlbumId; otherwise its key is built from
        /// nowPlayingTrack. A popup opens only when allAlbumControls holds that key. It receives a
        /// point 10 px up and left of the cursor.
        /// </summary>
        private void CoverArt_MouseClick(object sender, MouseEventArgs e)
        {
            string currAlbumId;
            if (CurrentMode == Mode.Selected)
            {
                currAlbumId = selectedAlbumId;
            }
            else
            {
                currAlbumId = iTunesLibraryParser.Track.MakeAlbumKey(nowPlayingTrack.Artist, nowPlayingTrack.Album, nowPlayingTrack.Compilation);
            }

            if (allAlbumControls.ContainsKey(currAlbumId))
            {
                AlbumControl ac = (AlbumControl)allAlbumControls[currAlbumId];
                Point p = Cursor.Position;
                p.Offset(-10, -10);
                AlbumDetail detail = new AlbumDetail(ac, p);
                detail.Show();
                detail.Focus();
            }
        }

        private void extendedButton1_Click(object sender, EventArgs e)
        {
            // show EQ
            ShowEQ();
        }

        /// <summary>
        /// First tries the default library path with "UserOne" replaced by "UserTwo". If no file is
        /// there, the user picks a file named iTunes Music Library.xml. Cancelling leaves the path
        /// unchanged, so the second File.Exists fails and nothing is parsed.
        /// </summary>
        private void overlay_Click(object sender, EventArgs e)
        {
            string path = LibraryParser.getDefaultLibraryLocation().Replace("UserOne", "UserTwo");
            if (!File.Exists(path))
            {
                OpenFileDialog opendlg = new OpenFileDialog();
                opendlg.DefaultExt = ".xml";
                opendlg.CheckFileExists = true;
                opendlg.Filter = "iTunes Library Files|iTunes Music Library.xml";
                DialogResult res = opendlg.ShowDialog();
                if (res == DialogResult.OK)
                {
                    path = opendlg.FileName;
                }
                opendlg.Dispose();
            }
            if (File.Exists(path))
            {
                secondLibrary = new LibraryParser(path);
                secondLibrary.ParseLibrary("", 1);
            }
        }

        /// <summary>
        /// Clears the main playlist before adding the album, which gives the same result as
        /// dropping an album on the play-now target.
        /// </summary>
        private void playAlbumNOW_Click(object sender, EventArgs e)
        {
            if (srcControl is AlbumControl)
            {
                mainPlaylist.ClearPlaylist();
                playAlbum((AlbumControl)srcControl, true);
            }
        }

        /// <summary>
        /// Arms a drag only when the left button alone is pressed. dragBox is a system drag-size
        /// rectangle centred on the press point, and the drag begins once the pointer leaves it, so
        /// a click with a little movement stays a click.
        /// </summary>
        private void ac_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && (e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                Size dragSize = SystemInformation.DragSize;
                dragBox = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
                dragging = true;
            }
        }

        private void ac_MouseUp(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                dragging = false;
            }
        }

        private void ac_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging)
            {
                if (!dragBox.Contains(e.X, e.Y))
                {
                    AlbumControl ac = (AlbumControl)sender;
                    // The drag data is the playlist Id as text, which the drop handlers look up in
                    // allAlbumControls. DoDragDrop returns when the drop ends, and dragging is
                    // then cleared so later moves start no new drag.
                    ac.DoDragDrop(ac.PlayList.Id, DragDropEffects.Copy);
                    dragging = false;
                }
            }
        }

        /// <summary>
        /// Any text payload is accepted as a copy. Other data leaves Effect as None, which refuses
        /// the drop.
        /// </summary>
        private void queue_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Queues the dropped album without clearing the playlist. Empty text or an id that
        /// allAlbumControls lacks is ignored, and errors from playAlbum are swallowed.
        /// </summary>
        private void queue_DragDrop(object sender, DragEventArgs e)
        {
            string id = (e.Data.GetData(DataFormats.Text)).ToString();
            if (id != "")
            {
                if (allAlbumControls.ContainsKey(id))
                {
                    try
                    {
                        AlbumControl ac = (AlbumControl)allAlbumControls[id];
                        playAlbum(ac, true);
                    }
                    catch
                    {
                        // oh well, we tried!
                    }
                }
            }
        }

        private void playNow_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Same lookup as queue_DragDrop, but it clears the main playlist first so the dropped
        /// album replaces what was queued.
        /// </summary>
        private void playNow_DragDrop(object sender, DragEventArgs e)
        {
            string id = (e.Data.GetData(DataFormats.Text)).ToString();
            if (id != "")
            {
                if (allAlbumControls.ContainsKey(id))
                {
                    try
                    {
                        AlbumControl ac = (AlbumControl)allAlbumControls[id];
                        mainPlaylist.ClearPlaylist();
                        playAlbum(ac, true);
                    }
                    catch
                    {
                        // well, we tried!
                    }
                }
            }
        }

    }
}
