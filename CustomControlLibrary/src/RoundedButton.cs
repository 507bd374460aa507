/*
 * Paints the button as a dark pill-shaped bar with centred, drop-shadowed text. Colour and weight
 * change with press and hover state. Mouse enter, leave, down and up set the mouseOver and
 * beingPressed flags and call Refresh, which repaints at once. OnPaint reads the flags, and
 * pressed takes precedence over hover.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControlLibrary
{
	public class RoundedButton : Button
	{
		public RoundedButton()
		{
			InitializeComponent();
			Cursor = Cursors.Hand; 
			ForeColor = Color.White; 
			MouseDown += new MouseEventHandler(RoundedButton_MouseDown); 
			MouseUp += new MouseEventHandler(RoundedButton_MouseUp); 
		}

		private bool mouseOver;
		private Font useFont;
		
		private bool beingPressed; 

		protected override void OnPaint(PaintEventArgs pea)
		{
			// The pill is h = Height - 2 tall: two circles of diameter h at the ends, joined by
			// rectangle r. For Width 100 and Height 22: h = 20 and r = (10,1,80,20). The left
			// circle spans x 0-20, and the right one starts at 90 - 10 - 1 = 79 and ends at 99.
			int h = Height-2; 
 
			Graphics g = pea.Graphics; 
			Rectangle r = new Rectangle(h/2,1,ClientRectangle.Width-h, h); 
			
			using (SolidBrush fb = new SolidBrush(BackColor)) 
			{
				// Filling the whole client area with BackColor first leaves the corners outside
				// the pill in BackColor.
				g.FillRectangle(fb, ClientRectangle);
			}

			Brush b; 
			Color foreCol = ForeColor; 
			Color borderCol = Color.Gray; 
			// The previous paint's font is disposed before a new one is built, so only the latest
			// font stays alive. DefaultSize measures with that font.
			if (useFont != null)
				useFont.Dispose();
			
			if (beingPressed)
			{
				b = new SolidBrush(Color.DarkGray); 
				useFont = new Font("Tahoma", 8, FontStyle.Bold); 
			}
			else
			if (mouseOver)
			{
				b = new SolidBrush(Color.Black); 
				useFont = new Font("Tahoma", 8, FontStyle.Bold); 
			}
			else
			{
				useFont = new Font("Tahoma", 8); 
				b = new SolidBrush(Color.Black); 
			}

			g.FillEllipse(b,0,0,h,h); 
			g.FillRectangle(b,r); 
			g.FillEllipse(b,r.Right - h/2 - 1,0,h,h); 
			
			b.Dispose(); 
			
			if (!Enabled)
			{
				foreCol = Color.Gray; 
				borderCol = Color.DarkGray; 
			}
			
			Rectangle sr = new Rectangle(6,0,Width-12,Height-2);  
			
			StringFormat frmt = new StringFormat(); 
			frmt.Alignment = StringAlignment.Center; 
			frmt.LineAlignment = StringAlignment.Center; 

			// The text is drawn twice: first offset one pixel down-right in borderCol as a shadow,
			// then in foreCol on top. When disabled, both colours switch to grays.
			Rectangle sr2 = sr; 
			sr2.Offset(1,1); 
			using (SolidBrush fb = new SolidBrush(borderCol)) 
			{
				g.DrawString(Text, useFont, fb, sr2, frmt); 
			}
				
			using (SolidBrush fb = new SolidBrush(foreCol))
			{
				g.DrawString(Text, useFont, fb, sr, frmt); 
			}
			frmt.Dispose();
		}
		
		private void RoundedButton_MouseDown(object sender, MouseEventArgs mea)
		{
			beingPressed = true; 
			Refresh(); 
		}
		
		private void RoundedButton_MouseUp(object sender, MouseEventArgs mea)
		{
			beingPressed = false; 
			Refresh(); 			
		}

		// give some specific sizings for the panel insertion  
		protected override Size DefaultSize
		{
			get {
				using (Graphics g = CreateGraphics())
				{
					// useFont is set only by OnPaint, so this measures with whatever font was used
					// in the last paint, and with the control's Font before the first one.
					int w = (int)g.MeasureString(Text, useFont ?? Font).Width; 
					// The width is the measured text plus 30 pixels, and the height is fixed at
					// 22.
					return new Size(w + 30, 22);
				}
			}
		}

		protected override Padding DefaultMargin
		{
			get {
				return new Padding(0); 
			}
		}
		
		protected override void OnMouseEnter(EventArgs ea)
		{
			mouseOver = true; 
			Refresh(); 
			base.OnMouseEnter(ea);
		}
		
		protected override void OnMouseLeave(EventArgs ea)
		{
			mouseOver = false; 
			Refresh(); 
			base.OnMouseLeave(ea);
		}

		#region Designer

		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		#endregion
	}
}
