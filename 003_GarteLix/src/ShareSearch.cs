/*
 * Code-behind for a search control that creates its ShareSearchViewModel and sets it as the
 * DataContext. It forwards button clicks in three ways: raising GotoMyContribution for the host,
 * navigating back, or returning the view model to its first page. Refresh lets the host reload the
 * data.
 */
using System;
using GalaSoft.MvvmLight;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using System.Windows.Navigation;
using ZXing;
using ZXing.QrCode;
using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    public partial class ShareSearch : System.Windows.Controls.UserControl
    {
        public event Action GotoMyContribution;

        ShareSearchViewModel viewModel = null;

        public ShareSearch()
        {
            InitializeComponent();
            viewModel = new ShareSearchViewModel(this);
            this.DataContext = viewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The event is raised only when a handler is subscribed.
            if (GotoMyContribution != null)
                GotoMyContribution();
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            // GetNavigationService returns null when the control has no hosting navigator.
            NavigationService ns = NavigationService.GetNavigationService(this);
            ns.GoBack();
        }

        private void ButtonBackSearch_Click(object sender, RoutedEventArgs e)
        {
            viewModel.CurrentView = ShareSearchViewModel.View.FirstPage;
        }

        public void Refresh()
        {
            viewModel.LoadData();
        }
    }
}
