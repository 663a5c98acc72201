/*
 * Backs the user status control through one shared static instance. It mirrors the current user
 * and login status from LoginStatusChangedMessage and UserInfoChangedMessage broadcasts. Its
 * commands open the user info, login and password dialogs, log out, switch account, or open a
 * financial web page in the browser. Logout and switch account reset GlobalContext to Local with
 * no user and broadcast that change, which also reaches this instance's own handler.
 */
using IxlaLix.ReportSystem.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Collections.Generic;

namespace GarteLix
{
    public class UserStatusViewModel : ViewModelBase
    {
        #region private members

        LoginStatus currentLoginStatus;
        UserInfo currentUser;
        private static UserStatusViewModel instance = new UserStatusViewModel();
        public static UserStatusViewModel Instance { get { return UserStatusViewModel.instance; } private set { UserStatusViewModel.instance = value; } }

        #endregion

        #region Constructor & Init

        private UserStatusViewModel()
        {
            InitCommands();

            // Registration happens once, when the static instance is built on first use of the
            // type, so messages sent before that are not seen.
            Messenger.Default.Register<LoginStatusChangedMessage>(this, OnLoginStatusChanged);
            Messenger.Default.Register<UserInfoChangedMessage>(this, OnUserInfoChanged);
        }

        private void InitCommands()
        {
            ShowUserInfoCommand = new RelayCommand(ShowUserInfo);
            LoginCommand = new RelayCommand(Login);
            LogoutCommand = new RelayCommand(Logout);
            SwitchAccountCommand = new RelayCommand(SwitchAccount);
            ChangePasswordCommand = new RelayCommand(ChangePassword);
            OpenFinancialPageCommand = new RelayCommand(OpenFinancialPage);
        }

        #endregion

        #region public properties

        public LoginStatus CurrentLoginStatus
        {
            get { return currentLoginStatus; }
            set
            {
                if (value == currentLoginStatus)
                    return;
                currentLoginStatus = value;
                RaisePropertyChanged(() => CurrentLoginStatus);
            }
        }

        public UserInfo CurrentUser
        {
            get { return currentUser; }
            set
            {
                // There is no equality check here: every assignment raises both notifications,
                // because DisplayName is derived from CurrentUser.
                currentUser = value;
                RaisePropertyChanged(() => CurrentUser);
                RaisePropertyChanged(() => DisplayName);
            }
        }

        public string DisplayName
        {
            get
            {
                if (CurrentUser == null)
                    return null;
                // Symbol users show name and code, so SymbolName "Alpha" and SymbolCode "001" give
                // "Alpha[001]". Report designers show the name alone, and every other type shows
                // the contact.
                if (CurrentUser.UserType == UserType.Symbol)
                    return string.Format("{0}[{1}]", CurrentUser.SymbolName, CurrentUser.SymbolCode);
                else if (CurrentUser.UserType == UserType.ReportDesigner)
                    return CurrentUser.SymbolName;
                else
                    return CurrentUser.Contact;
            }
        }

        #endregion

        #region Commands

        public RelayCommand ShowUserInfoCommand { get; private set; }

        public RelayCommand LoginCommand { get; private set; }

        public RelayCommand LogoutCommand { get; private set; }

        public RelayCommand SwitchAccountCommand { get; private set; }

        public RelayCommand ChangePasswordCommand { get; private set; }

        public RelayCommand OpenFinancialPageCommand { get; private set; }

        #endregion

        #region handle events

        private void OnLoginStatusChanged(LoginStatusChangedMessage msg)
        {
            // The user is set before the status, so by the time the status notification fires the
            // user already matches it.
            CurrentUser = msg.UserInfo;
            CurrentLoginStatus = msg.Status;
        }

        private void OnUserInfoChanged(UserInfoChangedMessage msg)
        {
            CurrentUser = msg.UserInfo;
        }

        #endregion

        #region help function

        private void ShowUserInfo()
        {
            UserInformation userInfo = new UserInformation();
            userInfo.Owner = System.Windows.Application.Current.MainWindow;
            userInfo.ShowDialog();
        }
        private void Login()
        {
            // Hides the main window, shows the login window, then asks the login view model to go
            // online, in that order.
            System.Windows.Application.Current.MainWindow.Visibility = Visibility.Hidden;
            UserWindow loginUserWnd = new UserWindow();
            loginUserWnd.Show();

            UserLoginViewModel.Instance.GoOnline();
        }

        private void Logout()
        {
            if (MessageBox.Show(
                System.Windows.Application.Current.MainWindow,
                App.Current.FindResource("Msg_ConfirmLogout").ToString(),
                App.Current.FindResource("Msg_Hint").ToString(),
                MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                // Unlike SwitchAccount, logout also removes the accounts stored locally before
                // resetting the session.
                DeleteLocalUserInfos();
                GlobalContext.Instance.UserInfo = null;
                GlobalContext.Instance.LoginStatus = LoginStatus.Local;
                Messenger.Default.Send<LoginStatusChangedMessage>(new LoginStatusChangedMessage(null, LoginStatus.Local));
            }
        }

        public bool DeleteLocalUserInfos()
        {
            // Deletes each stored user by name and stops at the first failed delete, returning
            // false; users deleted before that stay deleted. An empty store returns true.
            IxlaLix.ReportSystem.Common.UserInfoRepository userInfoRepos = new IxlaLix.ReportSystem.Common.UserInfoRepository();
            List<UserInfo> userInfoList = userInfoRepos.GetAllUserInfos();
            foreach(var user in userInfoList){
                if (!userInfoRepos.DelUserInfo(user.UserName)){
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 切换账号，注销当前登录状态
        /// </summary>
        private void SwitchAccount()
        {
            if (MessageBox.Show(
                System.Windows.Application.Current.MainWindow,
                App.Current.FindResource("Msg_ConfirmSwitchAccount").ToString(),
                App.Current.FindResource("Msg_Hint").ToString(),
                MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                GlobalContext.Instance.UserInfo = null;
                GlobalContext.Instance.LoginStatus = LoginStatus.Local;
                Messenger.Default.Send<LoginStatusChangedMessage>(new LoginStatusChangedMessage(null, LoginStatus.Local));
            }
        }

        private void ChangePassword()
        {
            ChangePassword changePasswordWnd = new ChangePassword();
            var ret = changePasswordWnd.ShowDialog();
            // ShowDialog returns a nullable bool. Only true, which the dialog sets after the
            // service reported success, moves the session to Local and announces the change.
            if (ret.HasValue && ret.Value)
            {
                GlobalContext.Instance.LoginStatus = LoginStatus.Local;
                Messenger.Default.Send<PasswordChangedMessage>(new PasswordChangedMessage());
            }
        }

        private void OpenFinancialPage()
        {
            // Open Browser to access financial page
            string url = AppConfig.ServerUrls[DataService.LastSucceedUrlIndex] + "/WebFace/Pages/Financial.aspx";
            // The base URL uses the server entry at DataService.LastSucceedUrlIndex. The user name
            // is escaped, so "a b" becomes ?User=a%20b.
            if (GlobalContext.Instance.UserInfo != null && (!String.IsNullOrEmpty(GlobalContext.Instance.UserInfo.UserName)))
            {
                url += "?User=" + Uri.EscapeDataString(GlobalContext.Instance.UserInfo.UserName);

                if (GlobalContext.Instance.LoginStatus == LoginStatus.Online)
                {
                    // 在线状态下，增加验证，先取最新的ticket
                    string pwd = null;
                    // The saved password is preferred. ChangePassword clears it, and after that
                    // the password typed at login in TempPassowrd is used instead.
                    if (!String.IsNullOrEmpty(GlobalContext.Instance.UserInfo.Password))
                        pwd = GlobalContext.Instance.UserInfo.Password;
                    else if (!(String.IsNullOrEmpty(GlobalContext.Instance.TempPassowrd)))
                        pwd = GlobalContext.Instance.TempPassowrd; 

                    if (!String.IsNullOrEmpty(pwd))
                    {
                        // new Guid() is the empty GUID. The ticket is appended only if the
                        // synchronous login call replaced it with a non-empty value, and it
                        // follows User, so it joins with &.
                        Guid ticket = new Guid();
                        IDataService httpService = DataServiceLocator.GetDataService();
                        GarteLix.MSG.UserInfo info;
                        httpService.UserLoginSync(GlobalContext.Instance.UserInfo.UserName, pwd, 5, out info, out ticket);
                        if (ticket != new Guid())
                            url += "&Ticket=" + ticket;
                    }
                }
            }
            // Process.Start with a URL hands it to the system's default handler, normally the
            // browser.
            System.Diagnostics.Process.Start(url);
        }

        #endregion
    }
}
