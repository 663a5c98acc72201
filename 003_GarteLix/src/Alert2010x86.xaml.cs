/*
 * Warning dialog with two ways out. Confirming opens a fixed web page and closes the dialog.
 * Dismissing asks for a Yes/No confirmation, and if the user confirms, it records the checkbox
 * state in nomore and closes.
 */
using System.Windows;
using System.Diagnostics;

namespace GarteLix
{
    /// <summary>
    /// Interaction logic for Alert2010x86.xaml
    /// </summary>
    public partial class Alert2010x86 : ExtWindow
    {
        /// <summary>
        /// Stays false unless the user confirms the dismissal with the checkbox ticked.
        /// </summary>
        public bool nomore = false;
        public Alert2010x86()  
        {
            InitializeComponent();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {

            string url = "http://www.reportvendor.example/Office2010x86.html";
            try
            {
                Process.Start(url);
            }
            catch { }
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if(MessageBox.Show("若忽略此预警，则可能导致GarteLix应用无法使用。 点击“是”已忽略该预警，点击“否”返回。", "忽略预警", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                
                if (cb_Nomore.IsChecked.Value)
                {
                    nomore = true;
                }
                this.Close();
            }

        }
    }
}
