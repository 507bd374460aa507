// One of each CustomControlLibrary control on a form.
using System;
using System.Drawing;
using System.Windows.Forms;
using CustomControlLibrary;

static class Program
{
    [STAThread]
    static void Main()
    {
        // The client area is 420 by 260 pixels; the locations below are placed inside it.
        Form form = new Form { Text = "CustomControlLibrary", ClientSize = new Size(420, 260) };
        // Two 16 by 16 bitmaps, each filled with one colour, give the image-switching controls two
        // images that are easy to tell apart.
        Bitmap red = new Bitmap(16, 16), blue = new Bitmap(16, 16);
        // Each Graphics is disposed right after its fill. The bitmaps themselves stay alive
        // because the controls hold them.
        using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
        using (Graphics g = Graphics.FromImage(blue)) g.Clear(Color.Blue);

        form.Controls.Add(new ExtendedButton { Text = "Extended", Location = new Point(10, 10), Image2 = red });
        form.Controls.Add(new ExtendedPictureBox { Location = new Point(100, 10), Size = new Size(16, 16), Image = blue, Image2 = red });
        // MouseButton shows Image2 under the pointer and Image3 while pressed.
        form.Controls.Add(new MouseButton { Location = new Point(130, 10), Size = new Size(40, 24), Image = blue, Image2 = red, Image3 = blue });
        form.Controls.Add(new RoundedButton { Text = "Rounded", Location = new Point(190, 10), Size = new Size(90, 22) });

        RoundedPanel panel = new RoundedPanel { HeaderText = "Rounded panel", Location = new Point(10, 50), Size = new Size(180, 100) };
        form.Controls.Add(panel);

        // One button per group is checked; the buttons draw from the group's images.
        iTunesRadioGroup group = new iTunesRadioGroup { Location = new Point(10, 170), Size = new Size(300, 22) };
        // The buttons are added to the group's Controls, not to the form's, so they belong to that
        // group.
        foreach (string text in new[] { "Album", "Artist", "Year" })
            group.Controls.Add(new iTunesRadioButton { Text = text, Size = new Size(70, 22) });
        ((iTunesRadioButton)group.Controls[0]).Checked = true;
        form.Controls.Add(group);

        // Shows the form and runs the message loop until the form is closed. The STAThread
        // attribute on Main puts this thread in the single-threaded apartment that Windows Forms
        // needs.
        Application.Run(form);
    }
}
