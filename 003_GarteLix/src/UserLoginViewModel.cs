/*
 * Drives the login form. It checks the entered name and password and sends them to the data
 * service. When the reply comes back on the UI thread, it records the user as online in the shared
 * global context, saves them as the only stored user, and broadcasts a login-status message. The
 * password box belongs to the view, so this class reads and writes it directly instead of binding
 * it. AutoLogIn and GoOnline take the stored user with the latest login time and either replay a
 * login or, for AutoLogIn without the auto-login flag, announce an offline session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using IxlaLix.ReportSystem.Common;
using OfficeInteropeLibrary;

namespace GarteLix
{
    public class UserLoginViewModel : ViewModelBase
    {
        /// <summary>
        /// The owning view, whose password box is accessed directly because the password is not a
        /// bound property.
        /// </summary>
        UserLogin view;
        /// <summary>
        /// Owner window for every message box shown by this class.
        /// </summary>
        Window parentWindow;

        /// <summary>
        /// Holds the most recently constructed instance, so a later construction replaces it.
        /// </summary>
        public static UserLoginViewModel Instance { get; private set; }

        public RelayCommand GotoRegisterCommand { get; private set; }
        public RelayCommand GotoRetrievePwdCommand { get; private set; }
        public RelayCommand LoginCommand { get; private set; }

        string userName;
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                if (userName == value)
                {
                    return;
                }
                userName = value;
                RaisePropertyChanged(() => UserName);

                // Changing the name first wipes the password, then refills it from a stored user
                // whose name matches ignoring case. For example, typing "ABC" picks up the saved
                // password of "abc". With no match the box stays empty, so code that sets the
                // password itself must do so after setting UserName.
                view.PwdBox.Clear();
                UserInfoRepository repository = new UserInfoRepository();
                List<UserInfo> users = repository.GetAllUserInfos();
                if (users != null)
                {
                    foreach (UserInfo user in users)
                    {
                        if (string.Equals(user.UserName, userName, StringComparison.OrdinalIgnoreCase))
                        {
                            view.PwdBox.Password = user.Password;
                            break;
                        }
                    }
                }
            }
        }

        bool autoLogin;
        public bool AutoLogin
        {
            get
            {
                return autoLogin;
            }
            set
            {
                if (autoLogin == value)
                {
                    return;
                }
                autoLogin = value;
                RaisePropertyChanged(() => AutoLogin);
                // Turning auto-login on forces RememberPwd on, while turning it off leaves
                // RememberPwd unchanged.
                if (value)
                {
                    RememberPwd = true;
                }
            }
        }

        bool rememberPwd;
        public bool RememberPwd
        {
            get
            {
                return rememberPwd;
            }
            set
            {
                if (rememberPwd == value)
                {
                    return;
                }
                rememberPwd = value;
                RaisePropertyChanged(() => RememberPwd);
            }
        }

        bool isBusy;
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                if (isBusy == value)
                {
                    return;
                }
                isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public UserLoginViewModel(UserLogin view)
        {
            this.view = view;
            parentWindow = UserWindow.Instance;
            InitCommands();
            // Instance is published only after the commands exist, so anyone reading it gets a
            // ready object.
            Instance = this;
        }

        void InitCommands()
        {
            LoginCommand = new RelayCommand(Login);
            GotoRegisterCommand = new RelayCommand(GotoRegister);
            GotoRetrievePwdCommand = new RelayCommand(GotoRetrievePwd);
        }

        /// <summary>
        /// 切换到注册视图
        /// </summary>
        void GotoRegister()
        {
            // Navigation is done by message, and whatever listens for GotoViewMessage switches the
            // view.
            Messenger.Default.Send<GotoViewMessage>(new GotoViewMessage(UserWindowView.Register));
        }

        /// <summary>
        /// 切换到找回密码视图
        /// </summary>
        void GotoRetrievePwd()
        {
            Messenger.Default.Send<GotoViewMessage>(new GotoViewMessage(UserWindowView.RetrievePassword));
        }

        /// <summary>
        /// 登录
        /// </summary>
        void Login()
        {
            // A name made only of spaces is rejected here, and the trimmed name is what gets sent.
            if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(UserName.Trim()))
            {
                MessageBox.Show(parentWindow, "");
                return;
            }

            if (string.IsNullOrEmpty(view.PwdBox.Password))
            {
                view.PwdBox.Focus();
                MessageBox.Show(parentWindow, "");
                return;
            }

            if (AutoLogin)
            {
                RememberPwd = true;
            }

            // IsBusy stays true until LoginCallback clears it, because the service reports its
            // result only through that callback.
            IsBusy = true;
            IDataService dataService = DataServiceLocator.GetDataService();
            dataService.UserLogin(UserName.Trim(), view.PwdBox.Password, LoginCallback);
        }

        /// <summary>
        /// 登录回调
        /// </summary>
        void LoginCallback(GarteLix.MSG.UserInfo userInfo, Guid token, Exception ex)
        {
            // The callback may arrive off the UI thread, so all of its work, including the
            // password box and bound properties, runs through the view's dispatcher.
            view.Dispatcher.Invoke(new Action(() =>
            {
                IsBusy = false;

                if (ex == null)
                {
                    // The reply is copied into the locally stored user shape, but the auto-login
                    // flag and login time come from this form rather than from the server.
                    UserInfo user = new UserInfo();
                    user.UserName = userInfo.UserName;
                    user.SymbolCode = userInfo.StockCode;
                    user.SymbolName = userInfo.StockShortName;
                    user.HostingBrokerId = userInfo.BrokerID;
                    user.CellphoneNumber = userInfo.PhoneNumber;
                    user.Contact = userInfo.ContactPerson;
                    user.ExpireDate = userInfo.ExpireDate;
                    user.AutoLogin = autoLogin;
                    user.LastLoginTime = DateTime.Now;
                    user.VipType = userInfo.VipType;
                    user.UserType = userInfo.UserType;

                    // The password is persisted only when remembering is on, while the session
                    // copy in GlobalContext is always kept.
                    if (RememberPwd)
                    {
                        user.Password = view.PwdBox.Password;
                    }

                    GlobalContext.Instance.TempPassowrd = view.PwdBox.Password;
                    GlobalContext.Instance.UserInfo = user;
                    GlobalContext.Instance.LoginStatus = LoginStatus.Online;
                    AddOrUpdateUser(user);

                    // Only a non-Normal VIP with an expiry publishes that date, and every other
                    // user publishes DateTime.MinValue.
                    if (user.VipType != VipType.Normal && user.ExpireDate.HasValue)
                    {
                        VariableTransport.SetValue("", user.ExpireDate.Value.ToString());
                    }
                    else
                    {
                        VariableTransport.SetValue("", DateTime.MinValue.ToString());
                    }

                    if (userInfo.NoticeExpireDate.HasValue)
                    {
                        VariableTransport.SetValue("", userInfo.NoticeExpireDate.Value.ToString());
                    }
                    else
                    {
                        VariableTransport.SetValue("", "");
                    }

                    Messenger.Default.Send<LoginStatusChangedMessage>(new LoginStatusChangedMessage(user, LoginStatus.Online));
                    return;
                }

                // On failure the server's message is shown and nothing is stored or broadcast.
                MessageBox.Show(parentWindow, ex.Message);
                if (ex.Message == "")
                {
                    view.PwdBox.Clear();
                    view.PwdBox.Focus();
                }
            }));
        }

        /// <summary>
        /// 保存用户信息（只保留当前用户）
        /// </summary>
        public void AddOrUpdateUser(UserInfo user)
        {
            // Every stored user is deleted before the new one is added, so at most this user
            // remains. If any delete fails, the method stops and the user is not saved. A null
            // list throws in the loop and, like any repository failure, is only logged.
            try
            {
                UserInfoRepository repository = new UserInfoRepository();
                List<UserInfo> users = repository.GetAllUserInfos();
                foreach (UserInfo item in users)
                {
                    if (!repository.DelUserInfo(item.UserName))
                    {
                        return;
                    }
                }
                repository.AddOrUpdateUserInfo(user);
            }
            catch (Exception ex)
            {
                App.LogHelper.LogErrMsg(ex);
            }
        }

        void Reset()
        {
            UserName = null;
            view.PwdBox.Clear();
            RememberPwd = false;
            AutoLogin = false;
        }

        /// <summary>
        /// 自动登录
        /// </summary>
        public void AutoLogIn()
        {
            UserInfoRepository repository = new UserInfoRepository();
            List<UserInfo> users = repository.GetAllUserInfos();
            if (users != null && users.Count > 0)
            {
                // The user with the latest LastLoginTime wins, and the list is known to be
                // non-empty here.
                UserInfo user = users.OrderByDescending(u => u.LastLoginTime).FirstOrDefault();

                if (!user.AutoLogin)
                {
                    // An expired VIP is downgraded in memory only. With an expiry of yesterday and
                    // today's date, the user counts as Normal for this session, but the change is
                    // not written back.
                    if (user.VipType != VipType.Normal && user.ExpireDate.HasValue)
                    {
                        if (user.ExpireDate.Value.Date < DateTime.Now.Date)
                        {
                            user.VipType = VipType.Normal;
                        }
                    }

                    GlobalContext.Instance.UserInfo = user;
                    GlobalContext.Instance.LoginStatus = LoginStatus.Offline;
                    Messenger.Default.Send<LoginStatusChangedMessage>(new LoginStatusChangedMessage(user, LoginStatus.Offline));
                    return;
                }

                // Order matters here: setting UserName clears and refills the password box, so the
                // stored password is written afterwards, before Login reads it.
                AutoLogin = user.AutoLogin;
                RememberPwd = !string.IsNullOrEmpty(user.Password);
                UserName = user.UserName;
                view.PwdBox.Password = user.Password;
                Login();
                return;
            }

            // With no stored user, the form starts blank.
            Reset();
        }

        /// <summary>
        /// 重新上线
        /// </summary>
        public void GoOnline()
        {
            UserInfoRepository repository = new UserInfoRepository();
            List<UserInfo> users = repository.GetAllUserInfos();
            if (users != null && users.Count > 0)
            {
                UserInfo user = users.OrderByDescending(u => u.LastLoginTime).FirstOrDefault();

                // These steps prefill the form the same way as the auto-login path and depend on
                // the same ordering around UserName.
                AutoLogin = user.AutoLogin;
                RememberPwd = !string.IsNullOrEmpty(user.Password);
                UserName = user.UserName;
                view.PwdBox.Password = user.Password;

                // Without a stored password the form is only prefilled, and the user must log in
                // by hand.
                if (!string.IsNullOrEmpty(user.Password))
                {
                    Login();
                }
            }
            else
            {
                Reset();
            }
        }
    }
}
