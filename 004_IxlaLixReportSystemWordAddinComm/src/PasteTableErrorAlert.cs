/*
 * A modal prompt for a table paste error that records two flags for the caller. Skip follows the
 * check box, and Stop is true only after the Cancel button, including when the form is closed
 * another way.
 */
using System;
using System.Windows.Forms;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public partial class PasteTableErrorAlert : Form
    {
        public bool Skip { get; private set; }
        public bool Stop { get; private set; }
        public PasteTableErrorAlert()
        {
            InitializeComponent();
            Skip = false;
            Stop = false;
        }

        private void Continue_Click(object sender, EventArgs e)
        {
            Stop = false;
            this.Close();
        }

        private void SkipAll_CheckedChanged(object sender, EventArgs e)
        {
            Skip = this.SkipAll.Checked;
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            Stop = true;
            this.Close();
        }
    }
}
