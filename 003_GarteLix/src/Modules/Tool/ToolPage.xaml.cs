/*
 * Hosts three tool buttons. One shows and activates the PDF-to-Excel window obtained from its
 * static getter, one navigates the hosting navigator to a new SharePage, and one starts the
 * configured search-report URL through the shell.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.IO;
using System.Diagnostics;
using GarteLix.Modules.Share;

namespace GarteLix.Modules.Tool
{
    /// <summary>
    /// ToolPage.xaml 的交互逻辑
    /// </summary>
    public partial class ToolPage : Page
    {
        public ToolPage()
        {
            InitializeComponent();

        }

        private void PdfToExcel_Click(object sender, RoutedEventArgs e)
        {
            // The window comes from a static getter rather than a constructor, then Show plus
            // Activate brings it to the front.
            PdfToExcelWindow window = PdfToExcelWindow.GetPdfToExcelWindow();
            window.Show();
            window.Activate();
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // The service is looked up from this page, so the page has to be hosted in a navigator
            // such as a Frame.
            var navService = NavigationService.GetNavigationService(this);
            SharePage page = new SharePage();
            navService.Navigate(page);
        }

        private void Find_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to start the process is swallowed and nothing is shown.
                Process.Start(System.IO.Path.Combine(AppConfig.URLForSearchReportFile));
            }
            catch
            {
            }
        }
    }
}
