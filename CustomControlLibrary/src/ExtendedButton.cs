/*
 * Extends Button with four extra Image slots, Image2, Image3, BackgroundImage2 and
 * BackgroundImage3, shown in the designer under Appearance with a null default. The class only
 * stores and returns them. It adds no painting or event handling, so any effect of these slots has
 * to come from code that reads the properties.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel; 

namespace CustomControlLibrary
{
	public class ExtendedButton : Button
	{
		#region Designer

		/// <summary>
		/// Created by InitializeComponent and released in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			// The container is released only on the managed dispose path, and the base call runs
			// afterwards in both cases.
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

		public ExtendedButton()
		{
			InitializeComponent();
		}
		
		private Image image2, image3, bimage2, bimage3; 
		
		[ 
		Localizable(true), 
		DisplayName("Image2"), 
		Bindable(true),
		Category("Appearance"),
		DefaultValue(null), 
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
