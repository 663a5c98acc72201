/*
 * Modal dialog asking where to insert rows and how many. After ShowDialog returns true the caller
 * reads Above and Lines; Lines is only set when OK passes validation.
 */
using static PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GarteLix.Addin
{
    /// <summary>
    /// InsertMultiTuplesWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InsertMultiTuplesWindow : System.Windows.Window
    {
        public bool Above { get; set; }

        public int Lines { get; set; } 
        public InsertMultiTuplesWindow()
        {
            InitializeComponent();

            // Index 0 means above and 1 below; BtnOK_Click depends on this order.
            CbxPosition.ItemsSource = new List<string>() { "上方", "下方" };
            CbxPosition.SelectedIndex = 1;  //下方

            // BtnOK_Click parses the box's Text rather than the selected item, so the range check
            // there is what enforces valid input.
            CbxRowCount.ItemsSource = new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 20, 50, 100 };
            CbxRowCount.SelectedIndex = 0;

            try
            {
                // Setting the owner is best effort; if it fails the window still opens without an
                // owner.
                this.SetOwner(WordAddinBase.Instance.Application);
            }
            catch
            {
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (CbxPosition.SelectedIndex == 0)
                Above = true;
            else
                Above = false;

            string text = CbxRowCount.Text;
            int lines;
            if (int.TryParse(text, out lines))
            {
                // Accepts 1 to 100: 0, negatives, 101 and non-numbers keep the window open with
                // focus back on the count box.
                if (lines > 100 || lines <= 0)
                {
                    MessageBox.Show(string.Format("行数必须是1到{0}之间的整数", 100));
                    CbxRowCount.Focus();
                    return;
                }
                else
                {
                    this.Lines = lines;
                    this.DialogResult = true;
                    this.Close();
                }
            }
            else
            {
                MessageBox.Show(string.Format("行数必须是1到{0}之间的整数", 100));
                CbxRowCount.Focus();
            }
        }
    }
}
