/*
 * Creates the window, sets a ParseCleanDocViewModel built with a reference back to this window as
 * its data context, and parents it to the main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using IxlaLix.CommonFunction;
using Word = NetOffice.WordApi;

namespace GarteLix
{
    public partial class ParseCleanDoc : ExtWindow
    {
        private ParseCleanDocViewModel viewModel;

        public ParseCleanDoc()
        {
            InitializeComponent();
            this.viewModel = new ParseCleanDocViewModel(this);
            this.DataContext = this.viewModel;
            this.Owner = Application.Current.MainWindow;
        }
    }
}
