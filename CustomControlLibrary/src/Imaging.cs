using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace CustomControlLibrary
{
	/// <summary>
	/// Image helpers shared by the controls and the programs that use them.
	/// </summary>
	public static class Imaging
	{
		/// <summary>
		/// A new image that fits within size, keeping the aspect ratio; the source is left as it is.
		/// </summary>
		public static Image GenerateThumbnail(Image src, Size size)
		{
			if (src == null)
				return null;
			float scale = System.Math.Min((float)size.Width / src.Width, (float)size.Height / src.Height);
			int w = System.Math.Max(1, (int)(src.Width * scale));
			int h = System.Math.Max(1, (int)(src.Height * scale));
			Bitmap thumb = new Bitmap(w, h);
			using (Graphics g = Graphics.FromImage(thumb))
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.DrawImage(src, 0, 0, w, h);
			}
			return thumb;
		}

		/// <summary>
		/// Draws with the given opacity, 0 (invisible) to 255 (opaque).
		/// </summary>
		public static ImageAttributes TransparentImageAttributes(int alpha)
		{
			ColorMatrix cm = new ColorMatrix();
			cm.Matrix33 = alpha / 255f;
			ImageAttributes ia = new ImageAttributes();
			ia.SetColorMatrix(cm);
			return ia;
		}

		/// <summary>
		/// Repeats the image across r, the first tile at r's top left corner.
		/// </summary>
		public static void DrawTiledImage(Graphics g, Image img, Rectangle r)
		{
			using (TextureBrush tb = new TextureBrush(img))
			{
				tb.TranslateTransform(r.X, r.Y);
				g.FillRectangle(tb, r);
			}
		}

		/// <summary>
		/// Draws the image at its own pixel size, whatever the resolution stored in it.
		/// </summary>
		public static void DrawImage(Graphics g, Image img, int x, int y)
		{
			g.DrawImage(img, x, y, img.Width, img.Height);
		}

		/// <summary>
		/// Loads a copy of the image, so the file is not kept locked and can be replaced or deleted.
		/// </summary>
		public static Image FromFile(string path)
		{
			return Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
		}

		/// <summary>
		/// Draws the lower part of the image upside down into r, starting at alpha opacity and fading
		/// into the background colour.
		/// </summary>
		public static void DrawReflection(Graphics g, Image img, Color background, Rectangle r, int alpha)
		{
			using (Bitmap flipped = new Bitmap(img))
			{
				flipped.RotateFlip(RotateFlipType.RotateNoneFlipY);
				int rows = System.Math.Min(flipped.Height, r.Height * flipped.Width / System.Math.Max(1, r.Width));
				g.DrawImage(flipped, r, 0, 0, flipped.Width, rows, GraphicsUnit.Pixel);
			}
			using (LinearGradientBrush fade = new LinearGradientBrush(r, Color.FromArgb(255 - alpha, background), background, LinearGradientMode.Vertical))
			{
				g.FillRectangle(fade, r);
			}
		}

		public static void DrawDashedLine(Graphics g, Color colour, int dash, int x1, int y1, int x2, int y2)
		{
			using (Pen p = new Pen(colour))
			{
				p.DashPattern = new float[] { dash, dash };
				g.DrawLine(p, x1, y1, x2, y2);
			}
		}
	}
}
