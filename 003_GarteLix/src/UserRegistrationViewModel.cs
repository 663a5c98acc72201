/*
 * Drives a two-step sign-up form: a phone number first receives a PIN code that is checked with
 * the server, then the account details are validated and sent to the data service. Every server
 * call goes through IDataService with a callback, and each callback runs its body on the view's UI
 * thread before it changes state or shows a message. After a successful send, a one-second timer
 * blocks resending the PIN for 60 seconds. Registration chains two calls, a user-name check and
 * then the register request, and carries the built user record and password in fields between
 * them. On success the user is stored locally, set in GlobalContext as logged in, and announced
 * over the MVVM Light messenger.
 */
using System;
using System.Timers;
using System.Windows;
using IxlaLix.ReportSystem.Common;
using IxlaLix.ReportSystem.WordAddinCommon;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using GarteLix.MSG;
using System.ComponentModel.DataAnnotations;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using Qiniu.IO;
using System.Runtime.Remoting.Contexts;
using System.Windows.Controls;
using System.Security.Cryptography;
using OfficeInteropeLibrary;
using Log4cb;

namespace GarteLix
{
    public class UserRegistrationViewModel : ViewModelBase
    {
        /// <summary>
        /// The step now shown; ValidatePinCode is the first step and CheckPinCodeCallback moves to
        /// Register.
        /// </summary>
        View currentView;
        /// <summary>
        /// The owning view, which supplies the Dispatcher used by every callback and the
        /// PasswordBox controls that Register reads.
        /// </summary>
        UserRegistration view;
        /// <summary>
        /// Taken from UserWindow.Instance and used as owner of every message box and of the
        /// agreement dialog.
        /// </summary>
        Window parentWindow;
        Timer countdownTimer;
        /// <summary>
        /// Ticks since the last successful PIN send; SendPinCodeCallback resets it to 0 before
        /// restarting the timer.
        /// </summary>
        int elapsedSeconds = 0; 

        /// <summary>
        /// The two steps of the form, in the order the user passes through them.
        /// </summary>
        public enum View
        {
            ValidatePinCode,
            Register,
        }

        public RelayCommand GotoLoginCommand { get; private set; }
        public RelayCommand SendPinCodeCommand { get; private set; }
        public RelayCommand ValidatePinCodeCommand { get; private set; }
        public RelayCommand ShowServiceAgreementCommand { get; private set; }
        public RelayCommand RegisterCommand { get; private set; }

        /// <summary>
        /// Like the other bindable properties here, the setter returns early on an equal value, so
        /// PropertyChanged fires only on a real change.
        /// </summary>
        public View CurrentView
        {
            get { return currentView; }
            set
            {
                if (currentView == value) return;
                currentView = value;
                RaisePropertyChanged(() => this.CurrentView);
            }
        }

        string phoneNumber;
        public string PhoneNumber
        {
            get { return phoneNumber; }
            set
            {
                if (phoneNumber == value) return;
                phoneNumber = value;
                RaisePropertyChanged(() => this.PhoneNumber);
            }
        }

        /// <summary>
        /// Starts true. SendPinCode sets it to false before the request, and it becomes true again
        /// when the send fails, the countdown ends or the PIN is accepted.
        /// </summary>
        bool canSendPinCode = true;
        public bool CanSendPinCode
        {
            get { return canSendPinCode; }
            set
            {
                if (canSendPinCode == value) return;
                canSendPinCode = value;
                RaisePropertyChanged(() => this.CanSendPinCode);
            }
        }

        string pinCode;
        public string PinCode
        {
            get { return pinCode; }
            set
            {
                if (pinCode == value) return;
                pinCode = value;
                RaisePropertyChanged(() => this.PinCode);
            }
        }

        /// <summary>
        /// Null while no countdown runs; during one it shows the seconds left, from 59 down to 1.
        /// </summary>
        int? countDown;
        public int? CountDown
        {
            get { return countDown; }
            set
            {
                if (countDown == value) return;
                countDown = value;
                RaisePropertyChanged(() => this.CountDown);
            }
        }

        /// <summary>
        /// Starts true, so the agreement is accepted unless the user unchecks it; ValidatePinCode
        /// refuses to go on while it is false.
        /// </summary>
        bool agreementChecked = true;
        public bool AgreementChecked
        {
            get { return agreementChecked; }
            set
            {
                if (agreementChecked == value) return;
                agreementChecked = value;
                RaisePropertyChanged(() => this.AgreementChecked);
            }
        }

        /// <summary>
        /// Set in GetIfUserNameExistsCallBack and read in RegisterCallback to build the local user
        /// record.
        /// </summary>
        GarteLix.MSG.UserInfo registeringUserInfo;
        /// <summary>
        /// The password chosen in the form, kept between the register request and its callback,
        /// where it is also stored as the temporary password.
        /// </summary>
        string pwd;

        /// <summary>
        /// True while a PIN check or registration request is pending.
        /// </summary>
        bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value) return;
                isBusy = value;
                RaisePropertyChanged(() => this.IsBusy);
            }
        }

        #region 注册
        UserType userType;
        public UserType UserType
        {
            get { return userType; }
            set
            {
                if (userType == value) return;
                userType = value;
                RaisePropertyChanged(() => this.UserType);
            }
        }

        /// <summary>The two radio buttons of the form pick the user type: 董秘 (DM) or 券商 (Broker).</summary>
        public bool RbtnDMChecked
        {
            // Setting either button to false is ignored, so only the button being switched on
            // changes UserType. These getters derive from UserType, whose setter raises a change
            // only for UserType.
            get { return UserType == UserType.DM; }
            set { if (value) UserType = UserType.DM; }
        }

        public bool RbtnQSChecked
        {
            get { return UserType == UserType.Broker; }
            set { if (value) UserType = UserType.Broker; }
        }

        string userName;
        public string UserName
        {
            get { return userName; }
            set
            {
                if (userName == value) return;
                userName = value;
                RaisePropertyChanged(() => this.UserName);
            }
        }

        string contact;
        public string Contact
        {
            get { return contact; }
            set
            {
                if (contact == value) return;
                contact = value;
                RaisePropertyChanged(() => this.Contact);
            }
        }

        string symbolCode;
        public string SymbolCode
        {
            get { return symbolCode; }
            set
            {
                if (symbolCode == value) return;
                // The stored value is the result of DBC_SBC_Converter.ToDBC, so it can differ from
                // what was assigned. The early return compares the raw incoming value, not the
                // converted one.
                symbolCode = DBC_SBC_Converter.ToDBC(value);
                RaisePropertyChanged(() => this.SymbolCode);
            }
        }

        string symbolName;
        public string SymbolName
        {
            get { return symbolName; }
            set
            {
                if (symbolName == value) return;
                symbolName = value;
                RaisePropertyChanged(() => this.SymbolName);
            }
        }

        BrokerInfo hostingBroker;
        public BrokerInfo HostingBroker
        {
            get
            {
                return hostingBroker;
            }
            set
            {
                if (hostingBroker == value) return;
                hostingBroker = value;
                RaisePropertyChanged(() => this.HostingBroker);
            }
        }

        /// <summary>
        /// Returns the shared cache list directly; this class raises no change notification for it.
        /// </summary>
        public List<BrokerInfo> AllBrokers
        {
            get { return BrokerInfoCache.Brokers; }
        }
        #endregion
        
        public UserRegistrationViewModel(UserRegistration view)
        {
            this.view = view;
            parentWindow = UserWindow.Instance;
            InitCommands();

            // One tick per second with AutoReset, so it keeps ticking until stopped; it is only
            // started after a PIN send succeeds.
            countdownTimer = new Timer(1000);
            countdownTimer.Elapsed += CountdownTimer_Elapsed;
            countdownTimer.AutoReset = true;
        }

        /// <summary>
        /// With elapsedSeconds reset to 0, tick 1 gives 59 and tick 60 gives 0. At 0 the countdown
        /// is cleared to null, sending is enabled again and the timer stops.
        /// </summary>
        private void CountdownTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            elapsedSeconds++;
            CountDown = 60 - elapsedSeconds;

            if (CountDown == 0)
            {
                CountDown = null;
                CanSendPinCode = true;
                countdownTimer.Stop();
            }
        }

        void InitCommands()
        {
            GotoLoginCommand = new RelayCommand(GotoLogin);
            SendPinCodeCommand = new RelayCommand(SendPinCode);
            ValidatePinCodeCommand = new RelayCommand(ValidatePinCode);
            ShowServiceAgreementCommand = new RelayCommand(ShowServiceAgreement);
            RegisterCommand = new RelayCommand(Register);
        }

        void GotoLogin()
        {
            Messenger.Default.Send<GotoViewMessage>(new GotoViewMessage(UserWindowView.Login));
        }

        /// <summary>
        /// A null, empty or whitespace-only number such as "   " fails the first check. The trimmed
        /// number is then checked for format and sent.
        /// </summary>
        void SendPinCode()
        {
            if (string.IsNullOrEmpty(PhoneNumber) || string.IsNullOrEmpty(PhoneNumber.Trim()))
            {
                MessageBox.Show(parentWindow, "请输入使用手机号！");
                return;
            }

            if (!VerificationHelper.IsCellphoneNumber(PhoneNumber.Trim()))
            {
                MessageBox.Show(parentWindow, "使用手机号格式不正确！");
                return;
            }

            // Disabled before the request so the button cannot trigger a second send while this
            // one is pending.
            CanSendPinCode = false;
            IDataService dataService = DataServiceLocator.GetDataService();
            dataService.SendPinCode(PhoneNumber.Trim(), MSG.PINCodePurpose.Register, SendPinCodeCallback);
        }

        /// <summary>
        /// Invoke runs the body synchronously on the view's UI thread, whichever thread the service
        /// calls back on. On success the 60-second countdown starts; on failure sending is enabled
        /// again at once.
        /// </summary>
        void SendPinCodeCallback(Exception ex)
        {
            view.Dispatcher.Invoke(new Action(() =>
            {
                if (ex == null)
                {
                    elapsedSeconds = 0;
                    countdownTimer.Start();
                }
                else
                {
                    CanSendPinCode = true;
                    MessageBox.Show(parentWindow, ex.Message);
                }
            }));
        }

        /// <summary>
        /// Needs a non-blank PIN and the agreement checkbox before asking the server. IsBusy stays
        /// true until CheckPinCodeCallback clears it.
        /// </summary>
        void ValidatePinCode()
        {
            if (string.IsNullOrEmpty(PinCode) || string.IsNullOrEmpty(PinCode.Trim()))
            {
                MessageBox.Show(parentWindow, "请输入短信中的验证码！");
                return;
            }

            if (!AgreementChecked)
            {
                MessageBox.Show(parentWindow, "您需要接受《服务协议》才可以进行下一步操作！");
                return;
            }

            IDataService dataService = DataServiceLocator.GetDataService();
            IsBusy = true;
            dataService.CheckPinCode(PhoneNumber, PinCode, CheckPinCodeCallback);
        }

        /// <summary>
        /// IsBusy is cleared first on every path. An exception shows its message; a valid PIN stops
        /// the resend countdown and opens the Register step; an invalid PIN only shows a message.
        /// </summary>
        void CheckPinCodeCallback(bool isValid, Exception ex)
        {
            view.Dispatcher.Invoke(new Action(() =>
            {
                IsBusy = false;
                if (ex == null)
                {
                    if (isValid)
                    {
                        countdownTimer.Stop();
                        CanSendPinCode = true;
                        CurrentView = View.Register;

                        //先确定当前券商信息是否已经到位（一般不会，页面至少停留几分钟，列表已经到位）。
                        if (!BrokerInfoCache.BrokerListReady.WaitOne(0))
                        {
                            MessageBox.Show(parentWindow, "您可能正处于受限的网络环境，请到登录后，进入‘我的’设置完整信息!");
                        }
                    }
                    else
                    {
                        MessageBox.Show(parentWindow, "您输入的验证码有误！");
                    }
                }
                else
                {
                    MessageBox.Show(parentWindow, ex.Message);
                }
            }));
        }

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first failure with a message. The
        /// user name must be an email address; the checks after the password ones depend on
        /// UserType.
        /// </summary>
        void Register()
        {
            if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(UserName.Trim()))
            {
                MessageBox.Show(parentWindow, "请输入用户名！");
                return;
            }

            if (!VerificationHelper.IsEmail(UserName.Trim()))
            {
                MessageBox.Show(parentWindow, "用户名格式不正确，请输入一个有效的邮箱地址！");
                return;
            }


            // PasswordBox.Password is not bindable in WPF, so the passwords are read from the
            // controls of whichever form matches UserType.
            PasswordBox pwdInput, pwdConfirmInput;
            if (UserType == UserType.DM)
            {
                pwdInput = view.PwdBoxDM;
                pwdConfirmInput = view.PwdBoxRepeatDM;
            }
            else
            {
                pwdInput = view.PwdBoxQS;
                pwdConfirmInput = view.PwdBoxRepeatQS;
            }
            if (string.IsNullOrEmpty(pwdInput.Password))
            {
                pwdInput.Focus();
                MessageBox.Show(parentWindow, "请输入密码！");
                return;
            }

            // Counts characters only: 5 characters are rejected and 6 are accepted.
            if (pwdInput.Password.Length < 6)
            {
                pwdInput.Focus();
                MessageBox.Show(parentWindow, "密码长度不足，请输入至少6位的密码！");
                return;
            }

            if (string.IsNullOrEmpty(pwdConfirmInput.Password))
            {
                pwdConfirmInput.Focus();
                MessageBox.Show(parentWindow, "请确认密码！");
                return;
            }

            // Focus goes back to the first password box, not the confirmation box, when the two
            // differ.
            if (pwdInput.Password != pwdConfirmInput.Password)
            {
                pwdInput.Focus();
                MessageBox.Show(parentWindow, "两次输入的密码不匹配，请重新输入！");
                return;
            }

            if (string.IsNullOrEmpty(this.Contact) || string.IsNullOrEmpty(this.Contact.Trim()))
            {
                MessageBox.Show(parentWindow, "请输入联系人姓名！");
                return;
            }

            // 联系人不能包含特殊字符
            if (VerificationHelper.ContainsSpecialCharacter(this.Contact.Trim()))
            {
                MessageBox.Show(parentWindow, "联系人姓名不能包含特殊字符！");
                return;
            }

            if (UserType == UserType.DM)
            {
                if (string.IsNullOrEmpty(SymbolCode) || string.IsNullOrEmpty(SymbolCode.Trim()))
                {
                    MessageBox.Show(parentWindow, "请输入股票代码！");
                    return;
                }

                // Only digits and uppercase ASCII letters pass, so "600000" is accepted while
                // "60a000" or "60 00" are rejected.
                if (!Regex.IsMatch(SymbolCode.Trim(), @"^[0-9A-Z]+$"))
                {
                    MessageBox.Show(parentWindow, "股票代码必需为数字或字母组合，请重新输入！");
                    return;
                }

                if (string.IsNullOrEmpty(SymbolName) || string.IsNullOrEmpty(SymbolName.Trim()))
                {
                    MessageBox.Show(parentWindow, "请输入股票简称！");
                    return;
                }

                // 股票简称不能包含特殊字符
                if (VerificationHelper.ContainsSpecialCharacter(SymbolName.Trim()))
                {
                    MessageBox.Show(parentWindow, "股票简称不能包含特殊字符！");
                    return;
                }

                if (HostingBroker == null)
                {
                    MessageBox.Show(parentWindow, "请选择券商！");// 券商
                    return;
                }

            }
            else // 券商选择
            {
                if (HostingBroker == null)
                {
                    MessageBox.Show(parentWindow, "请选择所属券商！");
                    return;
                }
            }

            // IsBusy stays true through both calls and is cleared in GetIfUserNameExistsCallBack
            // on a taken name or an error, or in RegisterCallback otherwise.
            IsBusy = true;
            IDataService dataService = DataServiceLocator.GetDataService();
            dataService.UserNameExists(UserName.Trim(), GetIfUserNameExistsCallBack);
        }

        /// <summary>
        /// A taken name or an error ends the flow with a message. Otherwise the record sent to the
        /// server is built and the register request is made with the PIN already checked and the
        /// chosen password.
        /// </summary>
        void GetIfUserNameExistsCallBack(bool exists, Exception ex)
        {
            view.Dispatcher.Invoke(new Action(() =>
            {
                if (ex == null)
                {
                    if (exists)
                    {
                        IsBusy = false;
                        MessageBox.Show(parentWindow, "该账号已被使用，请更改您的账号！");
                        return;
                    }
                    else
                    {
                        registeringUserInfo = new MSG.UserInfo()
                        {
                            UserName = UserName.Trim(),
                            PhoneNumber = PhoneNumber.Trim(),
                            ContactPerson = Contact.Trim(),
                            UserType = this.UserType,
                            BrokerID = int.Parse(HostingBroker.BrokerId),
                            VipType = IxlaLix.ReportSystem.Common.VipType.NotVip,
                        };
                        // The user name has already passed the email check, so it doubles as the
                        // email address.
                        registeringUserInfo.Email = registeringUserInfo.UserName;

                        // DM users carry their own stock code and name. Broker users get the
                        // broker's short name as StockShortName and no StockCode.
                        if (this.UserType == UserType.DM)
                        {
                            pwd = view.PwdBoxDM.Password;
                            registeringUserInfo.StockCode = SymbolCode.Trim();
                            registeringUserInfo.StockShortName = SymbolName.Trim();
                        }
                        else
                        {
                            registeringUserInfo.StockShortName = HostingBroker.BrokerSimpleName;
                            pwd = view.PwdBoxQS.Password;
                        }


                        IDataService dataService = DataServiceLocator.GetDataService();
                        dataService.UserRegister(registeringUserInfo, PinCode, pwd, RegisterCallback);
                    }
                }
                else
                {
                    IsBusy = false;
                    MessageBox.Show(parentWindow, ex.Message);
                }
            }));
        }

        /// <summary>
        /// On failure only a message is shown and the user stays on the form. On success the server
        /// record is mirrored into a local UserInfo, stored, and made the logged-in user.
        /// </summary>
        void RegisterCallback(Exception ex)
        {
            view.Dispatcher.Invoke(new Action(() =>
            {
                IsBusy = false;

                if (ex != null)
                {
                    MessageBox.Show(parentWindow, ex.Message);
                    return;
                }

                var userInfo = new IxlaLix.ReportSystem.Common.UserInfo()
                {
                    UserName = this.registeringUserInfo.UserName,
                    CellphoneNumber = this.registeringUserInfo.PhoneNumber,
                    Contact = this.registeringUserInfo.ContactPerson,
                    SymbolCode = this.registeringUserInfo.StockCode,
                    SymbolName = this.registeringUserInfo.StockShortName,
                    HostingBrokerId = this.registeringUserInfo.BrokerID,
                    LastLoginTime = DateTime.Now,
                    VipType = IxlaLix.ReportSystem.Common.VipType.NotVip,
                    UserType = this.registeringUserInfo.UserType,
                };

                // The record has no Password yet at this call; the password is assigned to it
                // afterwards.
                AddOrUpdateUser(userInfo);
                // Resets the two shared values under these keys: one to the text of
                // DateTime.MinValue and the other to an empty string.
                OfficeInteropeLibrary.VariableTransport.SetValue("wpsSetNoVipTime", DateTime.MinValue.ToString());
                OfficeInteropeLibrary.VariableTransport.SetValue("wpsClickVipTime", "");

                userInfo.Password = pwd;
                GlobalContext.Instance.UserInfo = userInfo;
                GlobalContext.Instance.LoginStatus = LoginStatus.Logined;
                GlobalContext.Instance.TempPassowrd = pwd;

                // 通知UserWindow注册成功啦！
                Messenger.Default.Send<LoginStatusChangedMessage>(new LoginStatusChangedMessage(userInfo, LoginStatus.Logined));
            }));
        }

        /// <summary>
        /// Deletes every locally stored user before adding this one, so afterwards only this user
        /// remains. If any delete returns false, the method returns without adding. Exceptions are
        /// logged, not rethrown, so RegisterCallback continues either way.
        /// </summary>
        public void AddOrUpdateUser(IxlaLix.ReportSystem.Common.UserInfo user)
        {
            try
            {
                UserInfoRepository ls = new UserInfoRepository();
                List<IxlaLix.ReportSystem.Common.UserInfo> LocalUserInfoList = ls.GetAllUserInfos();
                foreach (IxlaLix.ReportSystem.Common.UserInfo userIo in LocalUserInfoList)
                {
                    if (!ls.DelUserInfo(userIo.UserName))
                    {
                        return;
                    }
                }
                ls.AddOrUpdateUserInfo(user);
            }
            catch (Exception excep)
            {
                App.LogHelper.LogErrMsg(excep);
            }
        }

        /// <summary>
        /// ShowDialog blocks until the agreement window is closed; owning it to parentWindow keeps
        /// it above the registration window.
        /// </summary>
        void ShowServiceAgreement()
        {
            var w = new ServiceAgreement();
            w.Owner = parentWindow;
            w.ShowDialog();
        }
    }
}
