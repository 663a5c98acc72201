/*
 * Code-behind for a WPF page whose constructor only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarteLix
{
    /// <summary>
    /// SearchPage.xaml 的交互逻辑
    /// </summary>
    public partial class SearchPage : Page
    {
        public SearchPage()
        {
            InitializeComponent();
        }
    }
}
