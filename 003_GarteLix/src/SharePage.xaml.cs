/*
 * Swaps the page between two child views, the share search and the user's contributions, by hiding
 * one and showing the other. Each swap refreshes the view that has just become visible.
 */
using IxlaLix.ReportTool.Data.Model.Share;
using IxlaLix.ReportTool.Service;
using IxlaLix.ReportTool.Common;
using System.Windows;
using System.Windows.Controls;

namespace GarteLix
{
    /// <summary>
    /// SharePage.xaml 的交互逻辑
    /// </summary>
    public partial class SharePage : Page
    {

        public SharePage()
        {
            InitializeComponent();
        }

        private void shareSearch_GotoMyContribution()
        {
            // The view is hidden rather than collapsed, so it keeps its layout space while the
            // other view is shown.
            this.shareSearch.Visibility = System.Windows.Visibility.Hidden;
            this.myContribution.Visibility = System.Windows.Visibility.Visible;
            myContribution.Refresh();
        }

        private void myContribution_GoBack()
        {
            this.shareSearch.Visibility = System.Windows.Visibility.Visible;
            this.myContribution.Visibility = System.Windows.Visibility.Hidden;
            this.shareSearch.Refresh();
        }
    }
}
