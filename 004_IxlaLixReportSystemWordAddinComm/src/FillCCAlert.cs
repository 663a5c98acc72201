/*
 * A modal prompt that asks the user what to do with one item to fill and reports the choice
 * through Operation, with a combo box that picks between two sign values. Each button records its
 * own literal in Operation and closes the form. If the form is closed any other way, Operation
 * keeps its prior value, which is null on a new instance. The Sign setter writes the combo text,
 * and cbx_Sign_TextChanged maps that text back to a sign and picks which preview image is visible.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public partial class FillCCAlert : Form
    {
        private string thisSign;

        public string Sign
        {
            get { return thisSign; }
            // "全局罚则" and "部分罚则" are shown as their combo item texts and any other value is shown
            // as it is. When the text change raises cbx_Sign_TextChanged, the handler overwrites
            // thisSign again from the combo text.
            set
            {
                thisSign = value;
                if (thisSign == "全局罚则")
                {
                    cbx_Sign.Text = "其中:注册会计师...";
                }
                else if (thisSign == "部分罚则")
                {
                    cbx_Sign.Text = "其中:负责人...";
                }
                else
                {
                    cbx_Sign.Text = thisSign;
                }
            }
        }

        private string px;
        public string Operation
        {
            get { return px; }
            set { px = value; }
        }

        /// <summary>
        /// Matching is by substring, so typed text that contains either keyword also maps to that
        /// sign. For example, "其中:注册会计师..." contains "注册会计师", so thisSign becomes "全局罚则" and the
        /// line image is shown. Any other text shows the blank image.
        /// </summary>
        private void cbx_Sign_TextChanged(object sender, EventArgs e)
        {
            var cbx = sender as ComboBox;
            var CurrentText = cbx.Text;
            if (CurrentText.Contains("注册会计师"))
            {
                thisSign = "全局罚则";
            }
            else if (CurrentText.Contains("负责人"))
            {
                thisSign = "部分罚则";
            }
            else
            {
                thisSign = CurrentText;
            }

            if (thisSign == "全局罚则")
            {
                pictureBox_Line.Visible = true;
                pictureBox_Blank.Visible = false;
            }
            else
            {
                pictureBox_Blank.Visible = true;
                pictureBox_Line.Visible = false;
            }
        }

        public FillCCAlert()
        {
            InitializeComponent();
        }
  
        /// <summary>
        /// Both images are hidden first, so that the Sign assignment and the combo text change it
        /// sets off decide which one is visible.
        /// </summary>
        public FillCCAlert(string sign)
        {
            InitializeComponent();
            this.pictureBox_Blank.Visible = false;
            this.pictureBox_Line.Visible = false;
            this.Sign = sign;
        }

        private void btn_Fill_Click(object sender, EventArgs e)
        {
            Operation = "确认";
            this.Close();
        }

        private void btn_FillAll_Click(object sender, EventArgs e)
        {
            Operation = "全部填充";
            this.Close();
        }

        private void btn_Skip_Click(object sender, EventArgs e)
        {
            Operation = "不填充";
            this.Close();
        }

        private void btn_Stop_Click(object sender, EventArgs e)
        {
            Operation = "取消全部";
            this.Close();
        }
    }
}
