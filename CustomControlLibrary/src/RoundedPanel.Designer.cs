using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControlLibrary
{
    partial class RoundedPanel
    {
        private System.ComponentModel.IContainer components;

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
            this.SuspendLayout();

            //
            // RoundedPanel
            //
            this.Name = "RoundedPanel";
            this.Size = new System.Drawing.Size(301, 247);
            this.ResumeLayout(false);

        }
    }
}
