/*
 * Banner ad panel with only its XAML markup and no IStop, so it never pauses rotation.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarteLix
{
    /// <summary>
    /// BannerAD3.xaml 的交互逻辑
    /// </summary>
    public partial class BannerAD3 : UserControl
    {
        public BannerAD3()
        {
            InitializeComponent();
        }
    }
}
