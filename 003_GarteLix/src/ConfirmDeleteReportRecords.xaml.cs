/*
 * A modal dialog that confirms deleting report records. OK and Cancel set DialogResult and close
 * the window, and the caller reads DeleteFile to decide whether files should also be removed.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarteLix
{
    /// <summary>
    /// 确认删除报告记录
    /// </summary>
    public partial class ConfirmDeleteReportRecords : ExtWindow
    {
        public ConfirmDeleteReportRecords()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        public bool? DeleteFile
        {
            get
            {
                // This is nullable because CheckBox.IsChecked is bool?, so a three-state box can
                // yield null as well as true or false.
                return this.ChbxDelFiles.IsChecked;
            }
        }
    }
}
