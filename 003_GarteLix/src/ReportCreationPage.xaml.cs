/*
 * Hosts the report creation page, passes the filter box text to both template list view models
 * once typing pauses, and offers back navigation. The view models also call that navigation
 * through the static Instance, which holds the most recently constructed page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    /// <summary>
    /// ReportCreationPage.xaml 的交互逻辑
    /// </summary>
    public partial class ReportCreationPage : Page
    {
        public static ReportCreationPage Instance;

        public ReportCreationPage()
        {
            Instance = this;
            this.InitializeComponent();
            timer = new Timer(SetFilter);
        }

        Timer timer;

        private void TbxFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
           // Restarts a one-shot 300 ms countdown on each keystroke (-1 means no repeat), so only
           // the last change before a pause fires SetFilter.
           timer.Change(300, -1);
        }

        private void SetFilter(object state)
        {
            // The timer callback runs on a thread-pool thread, so the UI thread is used to read
            // the text box and update the bound collections.
            Dispatcher.Invoke(new Action(() =>
            {
                RegularReportTemplateListPageViewModel.GetInstance().Filter = TbxFilter.Text;
                TempReportTemplateListPageViewModel.GetInstance().Filter = TbxFilter.Text;
            }));
        }

        private void BtnGoBack_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        public void GoBack()
        {
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
    }
}
