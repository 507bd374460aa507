// Stand-in for the outside rounded-rectangle helper ExtendedGraphics.ExtendedGraphics that
// RoundedPanel calls; a small replacement written from its callers, compiled into
// CustomControlLibrary.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ExtendedGraphics
{
    public class ExtendedGraphics
    {
        private Graphics graphics;

        public ExtendedGraphics(Graphics graphics)
        {
            this.graphics = graphics;
        }

        public void FillRoundRectangle(Brush brush, float x, float y, float width, float height, float radius)
        {
            using (GraphicsPath path = RoundRectangle(x, y, width, height, radius))
            {
                graphics.FillPath(brush, path);
            }
        }

        public void DrawRoundRectangle(Pen pen, float x, float y, float width, float height, float radius)
        {
            using (GraphicsPath path = RoundRectangle(x, y, width, height, radius))
            {
                graphics.DrawPath(pen, path);
            }
        }

        private static GraphicsPath RoundRectangle(float x, float y, float width, float height, float radius)
        {
            float d = radius * 2;
            GraphicsPath path = new GraphicsPath();
            path.AddArc(x, y, d, d, 180, 90);
            path.AddArc(x + width - d, y, d, d, 270, 90);
            path.AddArc(x + width - d, y + height - d, d, d, 0, 90);
            path.AddArc(x, y + height - d, d, d, 90, 90);
            path.CloseFigure();
            return path;
        }
    }
}
