using System.Windows;
using System.Windows.Interop;
using GalaSoft.MvvmLight.Messaging;
using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    /// <summary>
    /// 主窗口：顶部导航页面、用户状态和广告栏。加载后记下窗口句柄（供再次启动的实例和Word加载项使用），
    /// 自动登录，查询广告，并在登录后开始查询报告公告。
    /// </summary>
    public partial class MainWindow : ExtWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
            Messenger.Default.Register<LoginStatusChangedMessage>(this, msg => ReportNoticeManager.StartQuery());
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationHelper.SaveMainWindowHandle(new WindowInteropHelper(this).Handle);

            // The login window's view model does the auto-login; the window is shown only when
            // no stored user is there to log in with.
            var loginWindow = new UserWindow();
            UserLoginViewModel.Instance.AutoLogIn();
            if (GlobalContext.Instance.UserInfo == null && !UserLoginViewModel.Instance.IsBusy)
            {
                loginWindow.Show();
            }

            ADWindow.ShowAD();
        }
    }
}
