/*
 * A single eagerly created view model that serves every UserWindow and tracks which view is
 * showing. It listens on the default messenger for view changes, login status changes and password
 * changes. A login or VIP status closes the current window without a prompt. Any other status, and
 * any password change, opens a fresh UserWindow, whose constructor resets CurrentView to Login.
 */
using GalaSoft.MvvmLight;
using IxlaLix.ReportSystem.Common;
using IxlaLix.ReportTool.Service;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using IxlaLix.ReportTool.Service.UserMessages;
using IxlaLix.ReportTool.Global;
using IxlaLix.ReportTool.RibbonControl;

namespace GarteLix
{
    public class UserWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// 实例
        /// </summary>
        static UserWindowViewModel instance = new UserWindowViewModel();
        /// <summary>
        /// 私有构造器，实例在外部无法构造，为单例模式
        /// </summary>
        private UserWindowViewModel()
        {
            // The registrations happen once, because the private constructor runs only for the
            // static instance.
            Messenger.Default.Register<GotoViewMessage>(this, OnViewChanged);
            Messenger.Default.Register<LoginStatusChangedMessage>(this, OnLoginStatusChanged);
            Messenger.Default.Register<PasswordChangedMessage>(this, OnPasswordChanged);
        }
        /// <summary>
        /// 实例
        /// </summary>
        public static UserWindowViewModel Instance
        {
            get
            {
                return instance;
            }
        }
        /// <summary>
        /// 初始化所有命令
        /// </summary>
        void InitCommands()
        {
        }
        /// <summary>
        /// 视图切换处理器
        /// </summary>
        /// <param name="msg">视图切换消息</param>
        void OnViewChanged(GotoViewMessage msg)
        {
            CurrentView = msg.View;
        }
        /// <summary>
        /// 用户登录状态改变处理器
        /// </summary>
        /// <param name="msg">登录状态改变消息</param>
        void OnLoginStatusChanged(LoginStatusChangedMessage msg)
        {

            // Closing through CloseWithNoPrompt avoids the shutdown prompt that OnClosing would
            // otherwise show for the Vip status.
            if (msg.Status == LoginStatus.IsLogin || msg.Status == LoginStatus.Vip)
            {
                if (UserWindow.Instance != null)
                {
                    UserWindow.Instance.CloseWithNoPrompt();
                }
            }
            else
            {
                // The new window replaces UserWindow.Instance. Any earlier window is not closed
                // here.
                UserWindow userManageWindow = new UserWindow();
                userManageWindow.Show();
            }
        }
        void OnPasswordChanged(PasswordChangedMessage msg)
        {
            UserWindow userManageWindow = new UserWindow();
            // The user name is copied into the login view model only when user info exists, and
            // the window is shown either way.
            if (GlobalContext.Instance.UserInfo != null)
            {
                UserLoginViewModel.Instance.UserName = GlobalContext.Instance.UserInfo.UserName;
            }
            userManageWindow.Show();
        }

        /// <summary>
        /// 当前显示视图
        /// </summary>
        public UserWindowView CurrentView
        {
            get { return currentView; }
            set
            {
                if (currentView == value)
                    return;
                currentView = value;
                RaisePropertyChanged(() => CurrentView);
            }
        }
        UserWindowView currentView;
    }
}
