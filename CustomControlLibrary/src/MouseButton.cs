/*
 * Swaps the displayed Image as the pointer moves: Image2 while hovering, Image3 while a mouse
 * button is held, and back to the pre-hover Image on leave. Each swap happens before the base
 * handler runs, so subscribers to MouseEnter and the other events already see the new Image.
 * BackgroundImage2 and BackgroundImage3 are only stored.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControlLibrary
{
	public class MouseButton : Button
	{
		Image image2, image3, bimage2, bimage3, savedImage; 
		
		public MouseButton()
		{
			InitializeComponent();
		}
 
		// mouse over
		[ 
		Localizable(true), 
		DisplayName("Image2"), 
		Bindable(true),
		Category("Appearance"),
		DefaultValue(null), 
		Description("Mouse Over Image")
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

		// mouse down 
		[ 
		Localizable(true), 
		DisplayName("Image3"), 
		Bindable(true),
		Category("Appearance"),
		DefaultValue(null), 
		Description("Mouse Down Image")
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
		
		[ 
		Localizable(true), 
		DisplayName("BackgroundImage2"), 
		Bindable(true),
		Category("Appearance"),
		DefaultValue(null),
		Description("Additional Image") 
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
		Description("Additional Image")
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

		#region Events 

		protected override void OnMouseEnter(EventArgs e)
		{
			// The Image present on entry is kept so that leaving can restore it. An Image assigned
			// while hovering is therefore overwritten on leave. If Image2 is null, the button
			// shows no image while hovered.
			savedImage = Image; 
			this.Image = image2; 
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			this.Image = savedImage; 
			base.OnMouseLeave(e);
		}
		
		protected override void OnMouseDown(MouseEventArgs e)
		{
			this.Image = image3; 
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Release returns to the hover image, not the saved one, because the pointer is taken
			// to still be over the button. Only OnMouseLeave restores the saved image.
			this.Image = image2; 
			base.OnMouseUp(e);
		}
		#endregion		
		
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
