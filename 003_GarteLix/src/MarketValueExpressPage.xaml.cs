/*
 * A page whose bindings all resolve against the shared instance returned by
 * MarketValueExpressViewModel.GetInstance.
 */
using System.Windows;
using System.Windows.Controls;
using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    /// <summary>
    /// MarketValueExpressPage.xaml 的互動邏輯
    /// </summary>
    public partial class MarketValueExpressPage : Page
    {
        public MarketValueExpressPage()
        {
            InitializeComponent();

            DataContext = MarketValueExpressViewModel.GetInstance();
        }
    }
}
