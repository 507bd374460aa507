/*
 * Draws a radio button as a three-part strip cut from image templates held by a parent
 * iTunesRadioGroup. BackgroundImage2 is used for checked, BackgroundImage3 for hover, and Image
 * otherwise. Each paint re-cuts nine 8 by 22 slice bitmaps from those templates. It then draws the
 * left slice, tiles the middle slice, draws the right slice and centres the label on top. Mouse
 * enter and leave set mouseOver and repaint, and Checked takes precedence over hover.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControlLibrary
{
	public class iTunesRadioButton : RadioButton
	{
	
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
		
		private bool	mouseOver; 
		private System.Drawing.Font selectedFont, unselectedFont; 
 
 
		/// <summary>
		/// Slices for the unselected (rbb), checked (rb) and hover (rbm) states, each split into
		/// left, middle and right. They start as new blank bitmaps. If the parent is not an
		/// iTunesRadioGroup with BackgroundImage2 set, they keep whatever was last cut into them.
		/// </summary>
		private Image	rbbL = new System.Drawing.Bitmap(8,22), rbbM = new System.Drawing.Bitmap(8,22), 
						rbbR = new System.Drawing.Bitmap(8,22), rbL = new System.Drawing.Bitmap(8,22),
						rbM = new System.Drawing.Bitmap(8,22), rbR = new System.Drawing.Bitmap(8,22), 
						rbmM = new System.Drawing.Bitmap(8,22), rbmL = new System.Drawing.Bitmap(8,22), 
						rbmR = new System.Drawing.Bitmap(8,22); 
 
 
		public iTunesRadioButton()
		{
			// This call is required by the Windows.Forms Component Designer.
			InitializeComponent();
 
			Cursor = Cursors.Hand; 
		}

		protected override void OnPaint(PaintEventArgs pea)
		{ 
			if (rbbL != null)
			{
				iTunesRadioGroup rbg = Parent as iTunesRadioGroup; 
				
				// make sure the images we are using are all set each time; in design mode they are not initialised properly otherwise 
				if (rbg != null && rbg.BackgroundImage2 != null)
				{
					Graphics g = Graphics.FromImage(rbL); 
					// Each template is read as three 8-pixel columns: x 0-8 for the left end, 8-16
					// for the middle and 16-24 for the right end. This matches the 24 by 22 size
					// the group's property descriptions ask for.
					g.DrawImage(rbg.BackgroundImage2, new Rectangle(0,0, rbL.Width, rbL.Height), 0,0, rbL.Width, rbL.Height, GraphicsUnit.Pixel); 
					g.Dispose(); 
					
					g = Graphics.FromImage(rbM); 
					g.DrawImage(rbg.BackgroundImage2, new Rectangle(0,0, rbM.Width, rbM.Height), 8,0, rbM.Width, rbM.Height, GraphicsUnit.Pixel); 
					g.Dispose(); 

					g = Graphics.FromImage(rbR); 
					g.DrawImage(rbg.BackgroundImage2, new Rectangle(0,0, rbR.Width, rbR.Height), 16,0, rbR.Width, rbR.Height, GraphicsUnit.Pixel); 
					g.Dispose(); 

					g = Graphics.FromImage(rbmL); 
					g.DrawImage(rbg.BackgroundImage3, new Rectangle(0,0, rbmL.Width, rbmL.Height), 0,0, rbmL.Width, rbmL.Height, GraphicsUnit.Pixel); 
					g.Dispose(); 

					g = Graphics.FromImage(rbmM); 
					g.DrawImage(rbg.BackgroundImage3, new Rectangle(0,0, rbmM.Width, rbmM.Height), 8,0, rbmM.Width, rbmM.Height, GraphicsUnit.Pixel); 
					g.Dispose(); 

					g = Graphics.FromImage(rbmR); 
					g.DrawImage(rbg.BackgroundImage3, new Rectangle(0,0, rbmR.Width, rbmR.Height), 16,0, rbmR.Width, rbmR.Height, GraphicsUnit.Pixel); 
					g.Dispose(); 

					g = Graphics.FromImage(rbbL); 
					g.DrawImage(rbg.Image, new Rectangle(0,0, rbbL.Width, rbbL.Height), 0,0, rbbL.Width, rbbL.Height, GraphicsUnit.Pixel); 
					g.Dispose(); 

					g = Graphics.FromImage(rbbM); 
					g.DrawImage(rbg.Image, new Rectangle(0,0, rbbM.Width, rbbM.Height), 8,0, rbbM.Width, rbbM.Height, GraphicsUnit.Pixel); 
					g.Dispose(); 

					g = Graphics.FromImage(rbbR); 
					g.DrawImage(rbg.Image, new Rectangle(0,0, rbbR.Width, rbbR.Height), 16,0, rbbR.Width, rbbR.Height, GraphicsUnit.Pixel); 
					g.Dispose(); 
				}
			}

			// Fonts are rebuilt on each paint so the bold and regular versions follow the current
			// Font; the previous pair is disposed first.
			if (selectedFont != null)
			{
				selectedFont.Dispose();
				unselectedFont.Dispose();
			}
			selectedFont = new Font(Font.FontFamily, Font.Size, FontStyle.Bold); 
			unselectedFont = new Font(Font.FontFamily, Font.Size); 
				
			Font useFont = unselectedFont;
			
			Graphics gr = pea.Graphics; 
			// r is the middle band between the two 8-pixel ends. For Width 100, the left end
			// covers x 0-8, the tiled middle 8-92, and the right end starts at r.Right = 92.
			Rectangle r = new Rectangle(8,0,ClientRectangle.Width - 16, 22); 
			
			Color foreCol, borderCol; 
			if (Checked)
			{
				foreCol = ForeColor;
				borderCol = Color.DarkGray;  
				
				Imaging.DrawImage(gr, rbL, 0,0); 
				Imaging.DrawTiledImage(gr, rbM, r); 
				Imaging.DrawImage(gr, rbR, r.Right,0);
				useFont = selectedFont; 
			}
			else 
			if (mouseOver)
			{
				foreCol = ForeColor;
				borderCol = Color.DarkGray;  

				Imaging.DrawImage(gr, rbmL, 0,0); 
				Imaging.DrawTiledImage(gr, rbmM, r); 
				Imaging.DrawImage(gr, rbmR, r.Right,0); 
			}
			else
			{
				foreCol = ForeColor;
				borderCol = Color.LightGray;  
				
				Imaging.DrawImage(gr, rbbL, 0,0); 
				Imaging.DrawTiledImage(gr, rbbM, r); 
				Imaging.DrawImage(gr, rbbR, r.Right,0);
			}

			// Disabling grays only the label; the slice images are drawn as in the enabled state.
			if (!Enabled)
			{
				foreCol = Color.Gray; 
			}

			// The label area is inset 4 pixels on each side. The one-pixel offset copy in
			// borderCol gives the text its shadow: DarkGray when checked or hovered, LightGray
			// otherwise.
			Rectangle sr = new Rectangle(4,0,ClientRectangle.Width - 8, 22); 
			StringFormat frmt = new StringFormat(); 
			frmt.Alignment = StringAlignment.Center; 
			frmt.LineAlignment = StringAlignment.Center; 
			
			Rectangle sr2 = sr; 
			sr2.Offset(1,1); 
			using (SolidBrush fb = new SolidBrush(borderCol)) 
			{
				gr.DrawString(Text, useFont, fb, sr2, frmt); 
			}

			using (SolidBrush fb = new SolidBrush(foreCol))
			{
				gr.DrawString(Text, useFont, fb, sr, frmt); 
			}
			frmt.Dispose();
		}
		
		// give some specific sizings for the panel insertion  
		protected override Size DefaultSize
		{
			// DefaultSize measures with selectedFont, which is set only once the button has
			// painted, and with the control's Font before that; 40 pixels cover the two end slices
			// plus spacing.
			get {
				using (Graphics g = CreateGraphics())
				{
					int w = (int)g.MeasureString(Text, selectedFont ?? Font).Width; 
					return new Size(w + 40, 22);
				}
			}
		}
		
		/// <summary>
		/// Height is held at 22 by both the default and the overridden limits, and width ranges
		/// from 12 to 1000.
		/// </summary>
		protected override Size DefaultMinimumSize
		{
			get {
				return new Size(12, 22);
			}
		}
		
		protected override Size DefaultMaximumSize
		{
			get {
				return new Size(1000, 22); 
			}
		}
		
		/// <summary>
		/// Only the getters are overridden, so reading MinimumSize and MaximumSize always gives
		/// these fixed sizes, whatever was assigned.
		/// </summary>
		public override Size MinimumSize
		{
			get {
				return new Size(12, 22); 
			}
		}
		
		public override Size MaximumSize
		{
			get {
				return new Size(1000, 22); 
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
			// Refresh repaints synchronously, so the hover slices appear at once. A checked button
			// looks the same either way.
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
		
	}
	
}
