/*
 * A user information window owned by the main window. Its bindings go to a view model that
 * receives this window when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarteLix
{
    /// <summary>
    /// UserInformation.xaml 的交互逻辑
    /// </summary>
    public partial class UserInformation : ExtWindow
    {
        private UserInformationViewModel viewModel = null;

        public UserInformation()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            viewModel = new UserInformationViewModel(this);
            this.DataContext = viewModel;
        }
    }
}
