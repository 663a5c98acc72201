/*
 * Dialog that checks a password change against the current session and sends it to the data
 * service. The click handler validates in a fixed order: the session is online, a current password
 * is given and matches GlobalContext.TempPassowrd, and a new password is given, repeated
 * identically and at least six characters long. The first failing check shows a message and stops.
 * ChangePasswordCallback receives the service result on the UI thread. On success it sets
 * DialogResult to true, which UserStatusViewModel.ChangePassword reads to drop the session to
 * Local.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GarteLix
{
    /// <summary>
    /// ChangePassword.xaml 的交互逻辑
    /// </summary>
    public partial class ChangePassword : ExtWindow
    {
        public ChangePassword()
        {
            InitializeComponent();

            // Making the main window the owner keeps this dialog above it.
            Owner = System.Windows.Application.Current.MainWindow;
        }

        #region public event handler

        private void btn_ChangePassword_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalContext.Instance.LoginStatus != LoginStatus.Online)
            {
                MessageBox.Show(this, "离线状态下无法修改密码，请连接网络后再进行尝试！"); return;
            }

            if (String.IsNullOrEmpty(pbx_CurrentPassword.Password))
            {
                pbx_CurrentPassword.Focus(); MessageBox.Show(this, "请输入当前密码！"); return;
            }

            // The entry is compared with the password remembered from login using case-sensitive
            // ordinal equality, so no server round trip is made for this check.
            if (!pbx_CurrentPassword.Password.Equals(GlobalContext.Instance.TempPassowrd))
            {
                pbx_CurrentPassword.Focus(); MessageBox.Show(this, "当前密码输入错误，请重新输入"); return;
            }

            if (String.IsNullOrEmpty(pbx_NewPassword.Password))
            {
                pbx_NewPassword.Focus(); MessageBox.Show(this, "请输入新密码！"); return;
            }

            if (String.IsNullOrEmpty(pbx_RepeatNewPassword.Password))
            {
                pbx_NewPassword.Focus(); MessageBox.Show(this, "请确认新密码！"); return;
            }

            if (pbx_NewPassword.Password != pbx_RepeatNewPassword.Password)
            {
                pbx_NewPassword.Focus(); MessageBox.Show(this, "两次输入的新密码不一致，请重新输入"); return;
            }

            // Length is checked last, so a five-character entry such as "abc12" typed the same way
            // twice still reaches this message.
            if (pbx_NewPassword.Password.Length < 6)
            {
                MessageBox.Show(this, "密码长度不小于6位.");
                return;
            }

            IDataService httpService = DataServiceLocator.GetDataService();
            httpService.ChangePassword(
                GlobalContext.Instance.UserInfo.UserName, pbx_CurrentPassword.Password, pbx_NewPassword.Password, ChangePasswordCallback);

            // These lines run whatever result the callback reports: the shared UserInfo loses its
            // saved password and is written back through the repository.
            IxlaLix.ReportSystem.Common.UserInfoRepository userInfoRepos = new IxlaLix.ReportSystem.Common.UserInfoRepository();
            GlobalContext.Instance.UserInfo.Password = "";
            userInfoRepos.AddOrUpdateUserInfo(GlobalContext.Instance.UserInfo);
        }

        private void ChangePasswordCallback(Exception ex)
        {
            // Invoke runs the block on the window's UI thread, so controls can be touched even if
            // the service calls back from another thread.
            this.Dispatcher.Invoke(new Action(delegate()
            {
                if (ex != null)
                {
                    ShowMessage(ex.Message);
                }
                else if (ex == null)
                {
                    btn_ChangePassword.Visibility = Visibility.Collapsed;
                    MessageBox.Show("密码已修改，请尽快关闭本系统！");
                    try
                    {
                        // Setting DialogResult closes the window and makes ShowDialog return true.
                        // The empty catch covers the exception WPF throws when the window was not
                        // opened with ShowDialog.
                        DialogResult = true;
                        Close();
                    }
                    catch { }
                }

            }));
        }

        #endregion

        #region help function

        private void ShowMessage(string msg)
        {
            this.Dispatcher.Invoke(new Action(delegate()
            {
                MessageBox.Show(this, msg);
            }));

        }

        #endregion
    }
}
