/*
 * Builds a dialog of clickable thumbnails, one for each non-null candidate image, in a scrolling
 * flow panel. Each thumbnail keeps its full-size source in Tag. A click copies that source to
 * chosenImage and sets DialogResult to OK, which closes the dialog when it was opened with
 * ShowDialog. Cancel or Esc closes it with Cancel and leaves chosenImage null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CustomControlLibrary;

namespace iTunesAlbumBrowser
{
    /// <summary>
    /// Shows the candidate cover images; clicking one chooses it and closes with OK.
    /// </summary>
    public class ChooseCover : Form
    {
        /// <summary>
        /// Stays null unless a thumbnail is clicked.
        /// </summary>
        public Image chosenImage;

        public ChooseCover(Image[] images)
        {
            Text = "Choose Cover";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(560, 400);
            FlowLayoutPanel thumbs = new FlowLayoutPanel();
            thumbs.Dock = DockStyle.Fill;
            thumbs.AutoScroll = true;
            foreach (Image image in images)
            {
                // Null entries are skipped, so the dialog may show fewer thumbnails than the array
                // has entries.
                if (image == null)
                    continue;
                PictureBox pb = new PictureBox();
                pb.Size = new Size(130, 130);
                // GenerateThumbnail fits the image inside 130 by 130 and keeps its aspect ratio.
                // For example, a 500 by 250 source gives scale min(0.26, 0.52) = 0.26 and a 130 by
                // 65 thumbnail, which CenterImage then centres without scaling again.
                pb.Image = Imaging.GenerateThumbnail(image, pb.Size);
                pb.SizeMode = PictureBoxSizeMode.CenterImage;
                pb.Cursor = Cursors.Hand;
                // Tag holds the original image, not the thumbnail, so the choice made in the
                // dialog is the full-size image.
                pb.Tag = image;
                pb.Click += new EventHandler(thumb_Click);
                thumbs.Controls.Add(pb);
            }
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.Dock = DockStyle.Bottom;
            cancel.DialogResult = DialogResult.Cancel;
            // The panel is added before the button. Docking is then laid out so the Bottom-docked
            // button takes its strip first and the Fill panel gets the rest; in the other order
            // the panel would lie under the button.
            Controls.Add(thumbs);
            Controls.Add(cancel);
            // CancelButton makes the Esc key click this button.
            CancelButton = cancel;
        }

        private void thumb_Click(object sender, EventArgs e)
        {
            chosenImage = (Image)((PictureBox)sender).Tag;
            DialogResult = DialogResult.OK;
        }
    }
}
