/*
 * Code-behind for a report page whose DataContext is a ReportPageViewModel. Typing in the filter
 * box restarts a one-shot timer, and only when it fires one second later is the text copied into
 * the view model's Filter. The page also shows the symbol column only to administrators, and
 * rechecks this whenever CurrentUser changes. Double-clicking a row runs OpenFileCommand for that
 * row's file entry.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    /// <summary>
    /// Interaction logic for ReportPage.xaml
    /// </summary>
    public partial class ReportPage : Page
    {

        #region Fields

        ReportPageViewModel viewModel;
        System.Threading.Timer timer;

        #endregion Fields

        #region Constructors

        public ReportPage()
        {
            InitializeComponent();
            // The view model receives this page as its constructor argument.
            this.viewModel = new ReportPageViewModel(this);
            this.DataContext = viewModel;
            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Sets the column visibility for the initial user before any CurrentUser change event
            // arrives.
            UpdateView();
            TimerCallback tm = new TimerCallback(this.SetFilter);
            // Created with no due time, so the timer stays idle until the first Change call.
            timer = new System.Threading.Timer(tm);
        }

        #endregion Constructors

        //过滤
        #region Private Methods

        private void TbxFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke resets the due time to 1000 ms with no period. For example, typing
            // at 0, 300 and 600 ms applies the filter once, at 1600 ms.
            timer.Change(1000, Timeout.Infinite);
        }

        //延迟一定时间再过滤，防止每次输入都执行过滤
        private void SetFilter(object state)
        {
            // The timer callback runs on a thread-pool thread, so reading the text box and setting
            // Filter are marshalled onto the UI thread.
            this.Dispatcher.Invoke(new Action(delegate
            {
                this.viewModel.Filter = this.TbxFilter.Text;
            }));
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentUser")
            {
                UpdateView();
            }
        }

        private void UpdateView()
        {
            if (this.viewModel.CurrentUser != null && this.viewModel.CurrentUser.UserType == UserType.Administrator)
            {
                this.colSymbol.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.colSymbol.Visibility = System.Windows.Visibility.Collapsed;
            }
        }


        void Row_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            var row = sender as DataGridRow;
            // Rows whose DataContext is not a FileHistoryModel are ignored.
            var m = row.DataContext as FileHistoryModel;
            if (m != null)
            {
                this.viewModel.OpenFileCommand.Execute(m);
            }
        }

        #endregion Private Methods
    }
}
