/*
 * A single-row, non-wrapping flow panel that hosts iTunesRadioButton children and owns the image
 * templates they slice when painting. It paints its own background by passing BackgroundImage and
 * the client rectangle to Imaging.DrawTiledImage. It can also draw a separator image at its left
 * edge. The constructor loads default templates from the project resources and leaves Image3 null.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel; 

namespace CustomControlLibrary
{
	public class iTunesRadioGroup : FlowLayoutPanel
	{
        #region Designer

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion

        bool showSeparator;

		private Image image, image2, image3, bimage, bimage2, bimage3;

		// constructor 
		public iTunesRadioGroup()
		{
			InitializeComponent();
			BackColor = Color.Transparent;
			// With wrapping off, every button stays on the one 22-pixel row.
			WrapContents = false;
			Image = Properties.Resources.rbBB;
			BackgroundImage = Properties.Resources.rbB;
			BackgroundImage2 = Properties.Resources.rb_s; 
			BackgroundImage3 = Properties.Resources.rb_m; 
			Image2 = Properties.Resources.rbS; 
			// Children that do not set their own Font inherit this one as the ambient font.
			// iTunesRadioButton builds its bold and regular fonts from it.
			Font = new Font("Tahoma", 8); 
		}
		
		protected override void OnPaint(PaintEventArgs pea)
		{
			Graphics g = pea.Graphics; 
			Rectangle r = new Rectangle(0,0,ClientRectangle.Width, ClientRectangle.Height); 			
			Imaging.DrawTiledImage(g, BackgroundImage, r); 
			// ShowSeparator's setter does not repaint, so a change appears on the next paint.
			// Image2 is drawn at 0,0, and DefaultPadding keeps a 4-pixel gap on the left.
			if (showSeparator)
			{
				Imaging.DrawImage(g, Image2, 0,0); 
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		Localizable(true),
		DisplayName("Show Separator"),
		DefaultValue(false),
		Description("This attribute determines whether or not a separator image is to be displayed at the left hand side of the group panel.")
		]
		public bool ShowSeparator
		{
			get {
				return showSeparator;
			}

			set {
				showSeparator = value;
			}
		}

		/// <summary>
		/// Height is held at 22 by every size limit. Width defaults to 600 and may reach 2000.
		/// MinimumSize reports 100 wide, against DefaultMinimumSize's 50.
		/// </summary>
		protected override Size DefaultSize
		{
			get {
				return new Size(600, 22); 
			}
		}

		protected override Size DefaultMinimumSize
		{
			get {
				return new Size(50, 22); 
			}
		}
		
		protected override Size DefaultMaximumSize
		{
			get {
				return new Size(2000, 22); 
			}
		}
		
		/// <summary>
		/// Only the getters are overridden, so these fixed sizes are returned whatever is assigned.
		/// </summary>
		public override Size MinimumSize
		{
			get {
				return new Size(100, 22); 
			}
		}
		
		public override Size MaximumSize
		{
			get {
				return new Size(2000, 22); 
			}
		}
		
		protected override Padding DefaultPadding
		{
			get {
				return new Padding(4,0,0,4); 
			}
		}
		
		[
		Localizable(true),
		DisplayName("Image"),
		Bindable(true),
		Category("Appearance"),
		DefaultValue(null),
		Description("This is the image template for UNSELECTED buttons within the group. Must be 24 pixels wide and 22 pixels high."),
		]
		public Image Image
		{
			get {
				return image; 
			}
			
			set {
				image = value; 
			}
		}

		[
		Localizable(true),
		DisplayName("Image2"),
		Bindable(true),
		Category("Appearance"),
		DefaultValue(null),
		Description("This is the separator image that will be displayed if the ShowSeparator attribute is set. Must be 8 pixels wide and 22 pixels high."),
		]
		public Image Image2
		{
			get {
				return image2; 
			}
			
			set {
				image2 = value; 
			}
		}

		
		[
		Localizable(true),
		DisplayName("Image3"),
		Bindable(true),
		Category("Appearance"),
		DefaultValue(null),
		Description("Not used currently."),
		]
		public Image Image3
		{
			get {
				return image3; 
			}
			
			set {
				image3 = value; 
			}
		}
		
		/// <summary>
		/// Stored in its own field instead of through the base property, and OnPaint tiles it
		/// itself.
		/// </summary>
		[
		Localizable(true),
		DisplayName("BackgroundImage"),
		Bindable(true),
		Category("Appearance"),
		DefaultValue(null),
		Description("This is the background image for the group panel itself - will be tiled."),
		] 
		public override Image BackgroundImage
		{
			get {
				return bimage; 
			}
			
			set {
				bimage = value; 
			}
		}
		
		/// <summary>
		/// iTunesRadioButton re-cuts its slices only while this is non-null, and it then also reads
		/// Image and BackgroundImage3.
		/// </summary>
		[
		Localizable(true),
		DisplayName("BackgroundImage2"),
		Bindable(true),
		Category("Appearance"),
		DefaultValue(null),
		Description("This is the image template for SELECTED buttons in the panel. Must be 24 pixels wide and 22 pixels high."),
		] 
		public Image BackgroundImage2
		{
			get {
				return bimage2; 
			}
			
			set {
				bimage2 = value; 
			}
		}
		
		[
		Localizable(true),
		DisplayName("BackgroundImage3"),
		Bindable(true),
		Category("Appearance"),
		DefaultValue(null),
		Description("This is the image template for ARMING an unselected button in the panel (when the mouse moves over it, if it is enabled). Must be 24 pixels wide and 22 pixels high."),
		]
		public Image BackgroundImage3
		{
			get {
				return bimage3; 
			}
			
			set {
				bimage3 = value; 
			}
		}
	}
}
