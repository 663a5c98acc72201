/*
 * Drives the screen for recovering a lost login password: the control creates its view model and
 * binds to it, and three commands carry the flow. Sending a PIN code checks the phone number,
 * disables sending and starts a one-second timer that counts down from 60 while the data service
 * sends the code, and an error callback re-enables sending. Resetting the password validates the
 * code and both password boxes, then calls the data service and, on success, clears the screen and
 * messages a switch to the login view. Service callbacks are marshalled to the view's dispatcher
 * before they touch any state.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GarteLix.MSG;

namespace GarteLix
{
    //找回登录密码视图
    public partial class RetrievePassword : UserControl
    {
        private RetrievePasswordViewModel viewModel;

        public RetrievePassword()
        {
            InitializeComponent();
            // The view model keeps this control to read its password boxes and reach its
            // dispatcher, so it is built after InitializeComponent has created those elements.
            viewModel = new RetrievePasswordViewModel(this);
            this.DataContext = viewModel;
        }
    }

    /// <summary>
    /// Holds the form state and command handlers; validation failures are reported with message
    /// boxes and stop the handler before any service call.
    /// </summary>
    public class RetrievePasswordViewModel : ViewModelBase
    {
        #region Fields

        //视图
        private RetrievePassword view;

        //父窗体
        private Window parentWindow;

        //倒计时计时器
        private Timer countdownTimer;

        //计时器计数
        private int elapsedSeconds;

        #endregion

        #region Commands

        public RelayCommand SendPinCodeCommand { get; private set; }

        public RelayCommand GotoLoginCommand { get; private set; }

        public RelayCommand ResetPasswordCommand { get; private set; }

        #endregion

        #region Properties

        //输入的手机号码
        private string phoneNumber;
        public string PhoneNumber
        {
            get
            {
                return phoneNumber;
            }
            set
            {
                if (phoneNumber == value)
                {
                    return;
                }
                phoneNumber = value;
                RaisePropertyChanged(() => PhoneNumber);
            }
        }

        //能否开始获取验证码
        private bool canSendPinCode;
        /// <summary>
        /// True while a new code may be requested; it goes false on a send and returns to true when
        /// the countdown ends, an error arrives or Reset runs.
        /// </summary>
        public bool CanSendPinCode
        {
            get
            {
                return canSendPinCode;
            }
            set
            {
                if (canSendPinCode == value)
                {
                    return;
                }
                canSendPinCode = value;
                RaisePropertyChanged(() => CanSendPinCode);
            }
        }

        //输入的验证码
        private string pinCode;
        public string PinCode
        {
            get
            {
                return pinCode;
            }
            set
            {
                if (pinCode == value)
                {
                    return;
                }
                pinCode = value;
                RaisePropertyChanged(() => PinCode);
            }
        }

        //验证码倒计时时长
        private int? countDown;
        /// <summary>
        /// Seconds left before another code may be requested, or null when no countdown is running;
        /// it is written from the timer's Elapsed handler.
        /// </summary>
        public int? CountDown
        {
            get
            {
                return countDown;
            }
            set
            {
                if (countDown == value)
                {
                    return;
                }
                countDown = value;
                RaisePropertyChanged(() => CountDown);
            }
        }

        //指示是否正在提交
        private bool isBusy;
        /// <summary>
        /// True from submitting a reset until ResetPasswordCallback runs, on both success and
        /// error.
        /// </summary>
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

        #endregion

        #region Constructor

        public RetrievePasswordViewModel(RetrievePassword view)
        {
            parentWindow = UserWindow.Instance;
            // The field is set directly, without change notification, since nothing is bound to
            // this instance yet.
            this.canSendPinCode = true;
            this.view = view;
            // A System.Timers.Timer raises Elapsed every 1000 ms on a thread-pool thread and
            // repeats until stopped; it only starts in SendPinCode.
            countdownTimer = new Timer(1000);
            countdownTimer.Elapsed += CountdownTimer_Elapsed;
            countdownTimer.AutoReset = true;
            this.InitCommands();
        }

        private void CountdownTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.elapsedSeconds++;
            // Each tick lowers the value by one: after the first tick it shows 59, and after the
            // sixtieth it reaches 0, which ends the countdown below.
            this.CountDown = 60 - this.elapsedSeconds;
            if (CountDown == 0)
            {
                // Null rather than 0 marks that no countdown is running.
                CountDown = null;
                CanSendPinCode = true;
                countdownTimer.Stop();
            }
        }

        private void InitCommands()
        {
            GotoLoginCommand = new RelayCommand(GotoLogin);
            SendPinCodeCommand = new RelayCommand(SendPinCode);
            ResetPasswordCommand = new RelayCommand(ResetPassword);
        }

        #endregion

        #region CommandHandlers

        private void GotoLogin()
        {
            // Clearing first means a running countdown and typed passwords are gone when this
            // screen is shown again.
            this.Reset();
            Messenger.Default.Send(new GotoViewMessage(UserWindowView.Login));
        }

        //获取验证码
        private void SendPinCode()
        {
            // Null, empty and whitespace-only input are all rejected; the format check and the
            // service call use the trimmed number.
            if (string.IsNullOrEmpty(PhoneNumber) || string.IsNullOrEmpty(PhoneNumber.Trim()))
            {
                MessageBox.Show(UserWindow.Instance, "请输入手机号码");
                return;
            }
            if (!VerificationHelper.IsCellphoneNumber(PhoneNumber.Trim()))
            {
                MessageBox.Show(UserWindow.Instance, "手机号码格式不正确");
                return;
            }

            // Sending is disabled and the countdown starts before the request goes out, so the 60
            // seconds cover the request itself; the callback undoes this only on error.
            this.CanSendPinCode = false;
            this.elapsedSeconds = 0; //计数清零
            countdownTimer.Start();  //开始倒计时
            var dataService = DataServiceLocator.GetDataService();
            dataService.SendPinCode(PhoneNumber.Trim(), PINCodePurpose.ResetPassword, SendPinCodeCallback);
        }

        //提交申请回调
        private void SendPinCodeCallback(Exception ex)
        {
            // Invoke runs the block on the view's UI thread, since the service callback may arrive
            // on another thread.
            view.Dispatcher.Invoke(new Action(() =>
            {
                // On success nothing changes here and the countdown keeps running.
                if (ex != null)
                {
                    this.CanSendPinCode = true;     //出错则允许获取验证码
                    countdownTimer.Stop();          //出错则停止倒计时
                    MessageBox.Show(UserWindow.Instance, ex.Message);
                }
            }));
        }

        //重置密码
        private void ResetPassword()
        {
            if (string.IsNullOrEmpty(PinCode) || string.IsNullOrEmpty(PinCode.Trim()))
            {
                MessageBox.Show(parentWindow, "请输入验证码");
                return;
            }
            // PasswordBox.Password is not bindable in WPF, so the passwords are read straight from
            // the view's controls.
            if (string.IsNullOrWhiteSpace(view.PwdBox.Password))
            {
                view.PwdBox.Focus();
                MessageBox.Show(parentWindow, "请输入登录密码");
                return;
            }
            if (string.IsNullOrWhiteSpace(view.PwdBoxRepeat.Password))
            {
                view.PwdBoxRepeat.Focus();
                MessageBox.Show(parentWindow, "请重复输入登录密码");
                return;
            }
            // Checked only after both boxes are filled, so an empty repeat box is reported before
            // a short password.
            if (view.PwdBox.Password.Length < 6)
            {
                view.PwdBox.Focus();
                MessageBox.Show(parentWindow, "登录密码至少6个字符");
                return;
            }
            if (!string.Equals(view.PwdBoxRepeat.Password, view.PwdBox.Password))
            {
                view.PwdBoxRepeat.Focus();
                MessageBox.Show(parentWindow, "两次输入的登录密码不一致");
                return;
            }

            this.IsBusy = true;
            var dataService = DataServiceLocator.GetDataService();
            dataService.ResetPassword(this.PhoneNumber, this.PinCode, view.PwdBox.Password, ResetPasswordCallback);
        }

        //重置密码
        private void ResetPasswordCallback(Exception ex)
        {
            view.Dispatcher.Invoke(new Action(() =>
            {
                this.IsBusy = false;
                if (ex != null)
                {
                    MessageBox.Show(UserWindow.Instance, ex.Message);
                }
                else
                {
                    // The fields are cleared before the message box, then the messenger switches
                    // the window to the login view.
                    this.Reset();
                    MessageBox.Show(parentWindow, "登录密码已成功重置，返回登录后使用新密码登录");
                    Messenger.Default.Send(new GotoViewMessage(UserWindowView.Login));
                }
            }));
        }

        #endregion

        #region Methods

        //重置页面初始状态
        private void Reset()
        {
            // Returns the fields, both password boxes and the timer to the state the constructor
            // leaves; elapsedSeconds is only zeroed on the next send.
            this.PhoneNumber = null;
            this.PinCode = null;
            view.PwdBox.Clear();
            view.PwdBoxRepeat.Clear();
            this.countdownTimer.Stop();
            this.CanSendPinCode = true;
            this.CountDown = null;
        }

        #endregion
    }
}
