/*
 * Unit tests for three CustomControlLibrary controls: MouseButton's image swapping, the text-based
 * default size of two buttons, and iTunesRadioGroup's single checked button and its drawing. Small
 * subclasses expose protected members the tests need. The assembly attribute in this file turns
 * off parallel running of test classes for the whole assembly, so the window, registry and
 * file-based tests in every class run one at a time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CustomControlLibrary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ControlTests
{
    static Bitmap Solid(int w, int h, Color c)
    {
        // The caller owns the returned bitmap; the Graphics used to fill it is disposed at once.
        Bitmap b = new Bitmap(w, h);
        using (Graphics g = Graphics.FromImage(b)) g.Clear(c);
        return b;
    }

    class PressableButton : MouseButton
    {
        /// <summary>
        /// new is needed because Control already has Enter and Leave events with these names. Each
        /// method raises the protected handler directly, as real mouse input would.
        /// </summary>
        public new void Enter() { OnMouseEnter(EventArgs.Empty); }
        public new void Leave() { OnMouseLeave(EventArgs.Empty); }
        public void Down() { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0)); }
        public void Up() { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0)); }
    }

    [Fact]
    public void MouseButtonSwapsImagesOnHoverAndPressAndStillRaisesItsEvents()
    {
        Image original = Solid(4, 4, Color.Blue), hover = Solid(4, 4, Color.Red), pressed = Solid(4, 4, Color.Green);
        using (Form f = new Form())
        {
            PressableButton b = new PressableButton { Image = original, Image2 = hover, Image3 = pressed };
            f.Controls.Add(b);
            f.Show();
            int events = 0;
            b.MouseEnter += delegate { events++; };
            b.MouseDown += delegate { events++; };
            b.MouseUp += delegate { events++; };
            b.MouseLeave += delegate { events++; };

            b.Enter();
            Assert.Same(hover, b.Image);
            b.Down();
            Assert.Same(pressed, b.Image);
            b.Up();
            // After release the hover image comes back, because the pointer has not left the
            // button.
            Assert.Same(hover, b.Image);
            b.Leave();
            Assert.Same(original, b.Image);
            Assert.Equal(4, events);
        }
    }

    class SizedRadioButton : iTunesRadioButton
    {
        /// <summary>
        /// DefaultSize is protected, so the subclass exposes it to check that the text is measured
        /// before any painting.
        /// </summary>
        public Size Default { get { return DefaultSize; } }
    }

    class SizedRoundedButton : RoundedButton
    {
        public Size Default { get { return DefaultSize; } }
    }

    [Fact]
    public void ButtonsSizeToTheirTextBeforeTheyArePainted()
    {
        Assert.True(new SizedRadioButton { Text = "Album" }.Default.Width > 40);
        Assert.True(new SizedRoundedButton { Text = "Album" }.Default.Width > 30);
    }

    [Fact]
    public void RadioButtonsDrawFromTheirGroupAndOnlyOneIsChecked()
    {
        using (Form f = new Form())
        {
            iTunesRadioGroup group = new iTunesRadioGroup { Size = new Size(200, 22) };
            group.BackgroundImage2 = Solid(24, 22, Color.Red);
            iTunesRadioButton a = new iTunesRadioButton { Text = "", Size = new Size(40, 22) };
            iTunesRadioButton b = new iTunesRadioButton { Text = "", Size = new Size(40, 22) };
            group.Controls.Add(a);
            group.Controls.Add(b);
            f.Controls.Add(group);
            f.Show();

            a.Checked = true;
            // Checking b must uncheck a in the same group.
            b.Checked = true;
            Assert.False(a.Checked);

            using (Bitmap bmp = new Bitmap(40, 22))
            {
                b.DrawToBitmap(bmp, new Rectangle(0, 0, 40, 22));
                // The centre pixel of b, which has no text, is expected to be the red of the
                // group's BackgroundImage2.
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(20, 11).ToArgb());
            }
        }
    }
}
