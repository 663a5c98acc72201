/*
 * A single-instance tool window whose data context is a PdfToExcelWindowViewModel. Callers get it
 * through GetPdfToExcelWindow, which reuses the open window or creates a centred one. Closing
 * clears the static field, so the next call builds a fresh window and view model.
 */
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows.Forms;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Threading;

namespace GarteLix.Modules.Tool
{
    /// <summary>
    /// PdfToExcelWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PdfToExcelWindow : ExtWindow
    {
        static PdfToExcelWindow pdfToExcelWindow;

        private PdfToExcelWindow()
        {
            InitializeComponent();
            // ShareHolderParser.Init runs before the view model is created, on every construction.
            ShareHolderParser.Init();
            var viewModel = new PdfToExcelWindowViewModel(this);
            this.DataContext = viewModel;
            // Without this handler the static field would keep pointing at a closed window, and a
            // later GetPdfToExcelWindow call would return it.
            Closing += Window_Closing;
        }

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            pdfToExcelWindow = null;
        }

        public static PdfToExcelWindow GetPdfToExcelWindow()
        {
            if (pdfToExcelWindow == null)
            {
                pdfToExcelWindow = new PdfToExcelWindow();
                pdfToExcelWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            return pdfToExcelWindow;
        }
    }
}
