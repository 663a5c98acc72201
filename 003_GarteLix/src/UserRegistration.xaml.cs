/*
 * Hosts the registration form and binds it to a view model built with a reference to this control.
 */
using System.Windows.Controls;

namespace GarteLix
{
    public partial class UserRegistration : UserControl
    {
        UserRegistrationViewModel viewModel;

        public UserRegistration()
        {
            InitializeComponent();
            viewModel = new UserRegistrationViewModel(this);
            this.DataContext = viewModel;
        }
    }
}
