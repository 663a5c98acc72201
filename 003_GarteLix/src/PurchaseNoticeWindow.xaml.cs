/*
 * Window owned by the main window that binds to a PurchaseNoticeWindowViewModel and passes itself
 * in, so the view model can close it and own its WxPay dialog.
 */
using System.Windows;
using IxlaLix.ReportSystem.Common;


namespace GarteLix
{
    public partial class PurchaseNoticeWindow : ExtWindow
    {
        PurchaseNoticeWindowViewModel viewModel;

        public PurchaseNoticeWindow()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            viewModel = new PurchaseNoticeWindowViewModel(this);
            this.DataContext = viewModel;
        }
    }
}
