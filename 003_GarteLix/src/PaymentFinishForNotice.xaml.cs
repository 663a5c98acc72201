/*
 * Payment notice owned by the main window that can be closed only through its two buttons. Its
 * Closing handler cancels every other close, such as the title bar button.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarteLix
{
    /// <summary>
    /// PaymentFinishForNotice.xaml 的交互逻辑
    /// </summary>
    public partial class PaymentFinishForNotice : Window
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public PaymentFinishForNotice()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Closing += PaymentFinish_Closing;
        }

        /// <summary>
        /// Set only by the two button handlers, just before they call Close.
        /// </summary>
        private bool canClose = false;

        private void PaymentFinish_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!canClose)
                e.Cancel = true;
        }

        private void btn_Finish_Click(object sender, RoutedEventArgs e)
        {
            canClose = true;
            Close();
        }

        /// <summary>
        /// Does the same as the finish button: it allows closing and closes.
        /// </summary>
        private void btn_Problem_Click(object sender, RoutedEventArgs e)
        {
            canClose = true;
            Close();
        }
    }
}
