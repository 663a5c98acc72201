/*
 * Creates its own CombineReportsViewModel as the page's binding source and offers a back button
 * handler.
 */
using System.Windows.Controls;
using System.Windows;
using GarteLix.ViewModel;

namespace GarteLix
{
    public partial class CombineReportsPage : Page
    {
        private CombineReportsViewModel viewModel;

        public CombineReportsPage()
        {
            InitializeComponent();
            viewModel = new CombineReportsViewModel();
            this.DataContext = viewModel;
        }
        private void BtnGoBack_Click(object sender, RoutedEventArgs e)
        {
            // The back button does nothing when the navigation journal has no earlier entry.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
    }
}
