/*
 * Code-behind of a status control whose bindings all resolve against the shared
 * UserStatusViewModel instance.
 */
using System.Windows.Controls;

namespace GarteLix
{
    /// <summary>
    /// UserStatus.xaml 的交互逻辑
    /// </summary>
    public partial class UserStatus : UserControl
    {
        public UserStatus()
        {
            InitializeComponent();
            DataContext = UserStatusViewModel.Instance;
        }
    }
}
