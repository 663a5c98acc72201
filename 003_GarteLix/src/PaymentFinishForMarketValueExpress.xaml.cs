/*
 * Modal dialog, owned by the application's main window, that returns the user's answer through
 * DialogResult. The finish button sets true, the problem button sets false, and either one closes
 * the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using IxlaLix.ReportSystem.Common;


namespace GarteLix
{
    public partial class PaymentFinishForMarketValueExpress : Window
    {
        public PaymentFinishForMarketValueExpress()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
        }

        private void btn_Finish_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void btn_Problem_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
