/*
 * Code-behind for a login control whose DataContext is a UserLoginViewModel built with a reference
 * to the control. Enter in the user-name box moves focus to the password box, and Enter in the
 * password box runs the view model's LoginCommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;

namespace GarteLix
{
	/// <summary>
	/// UserLogin.xaml 的交互逻辑
	/// </summary>
	public partial class UserLogin : UserControl
	{
		private UserLoginViewModel viewModel;

		public UserLogin()
		{
			this.InitializeComponent();
			this.viewModel = new UserLoginViewModel(this);
			this.DataContext = this.viewModel;
		}

		private void TbxUserName_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				this.PwdBox.Focus();
			}
		}

		private void PwdBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				viewModel.LoginCommand.Execute(null);
			}
		}
	}
}
