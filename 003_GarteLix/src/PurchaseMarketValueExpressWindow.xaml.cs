/*
 * Window shell that attaches itself to the application's main window and creates a
 * PurchaseMarketValueExpressWindowViewModel, passing it the window instance. That view model
 * becomes the DataContext, so the XAML bindings resolve against it.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using GarteLix.MSG;
using IxlaLix.ReportSystem.Common;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Newtonsoft.Json;
using GalaSoft.MvvmLight.Command;
using System.Linq.Expressions;
using ZXing.Presentation;
using System.Windows.Interop;
using System.Runtime.Serialization.Json;
using NetOffice.WordApi;
using System.Diagnostics.PerformanceData;
using System.Windows.Markup;


namespace GarteLix
{
    public partial class PurchaseMarketValueExpressWindow : ExtWindow
    {
        PurchaseMarketValueExpressWindowViewModel viewModel;

        public PurchaseMarketValueExpressWindow()
        {
            InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            // The view model is created after InitializeComponent, so the window is fully
            // constructed when the view model receives it.
            viewModel = new PurchaseMarketValueExpressWindowViewModel(this);
            this.DataContext = viewModel;
        }





    }


}
