/*
 * Each instance of this control builds its own new UserVipTypeInfoViewModel as its DataContext
 * after loading its XAML.
 */
using IxlaLix.ReportTool.Data.Model;
using System.Windows;
using System.Windows.Controls;

namespace GarteLix
{
    /// <summary>
    /// UserVipTypeInfo.xaml 的交互逻辑
    /// </summary>
    public partial class UserVipTypeInfo : UserControl
    {
        public UserVipTypeInfo()
        {
            InitializeComponent();
            this.DataContext = new UserVipTypeInfoViewModel();
        }
    }
}
