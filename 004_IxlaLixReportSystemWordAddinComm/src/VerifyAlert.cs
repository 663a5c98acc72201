/*
 * A Windows Forms window whose only content is the VerifyAlert image resource, shown in a picture
 * box set slightly larger than the client area. InitializeComponent builds the layout, and Dispose
 * releases the components container.
 */
namespace IxlaLix.ReportSystem.WordAddinCommon
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class VerifyAlert : Form
    {
        private IContainer components;
        private PictureBox pictureBox_Line;



        public VerifyAlert()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pictureBox_Line = new PictureBox();
            ((ISupportInitialize) this.pictureBox_Line).BeginInit();
            base.SuspendLayout();
            this.pictureBox_Line.Image = Properties.Resources.VerifyAlert;
            this.pictureBox_Line.Location = new Point(-4, -4);
            this.pictureBox_Line.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pictureBox_Line.Name = "pictureBox_Line";
            this.pictureBox_Line.Size = new Size(0x373, 0x388);
            this.pictureBox_Line.TabIndex = 6;
            this.pictureBox_Line.TabStop = false;
            base.AutoScaleDimensions = new SizeF(8f, 15f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(0x368, 0x379);
            base.Controls.Add(this.pictureBox_Line);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            base.Name = "FilingIndextip";
            this.Text = "Tips";
            ((ISupportInitialize) this.pictureBox_Line).EndInit();
            base.ResumeLayout(false);
        }
    }
}
