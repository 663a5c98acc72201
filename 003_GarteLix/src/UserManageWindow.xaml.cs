/*
 * Code-behind for the borderless user window. Every new instance becomes the static Instance,
 * binds to the shared singleton view model and resets it to the Login view. After loading, it
 * brings itself to attention through its native handle. It keeps its vertical centre when its
 * height changes and supports dragging, including dragging out of the maximized state. Closing it
 * while the login status is NotLogin or Vip asks whether to shut down the whole application,
 * unless it was closed through CloseWithNoPrompt.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxlaLix.ReportSystem.Common;
using IxlaLix.ReportTool.Service;
using IxlaLix.ReportTool.Data.Model;

namespace GarteLix
{
    /// <summary>
    /// UserManageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserWindow : Window
    {
        /// <summary>
        /// Each constructor overwrites this field, so it always refers to the most recently created
        /// window.
        /// </summary>
        public static UserWindow Instance;
        UserWindowViewModel viewModel;

        public UserWindow()
        {

            Instance = this;
            InitializeComponent();
            viewModel = UserWindowViewModel.Instance;
            // The view model is shared, so this also switches any other window bound to it back to
            // Login.
            viewModel.CurrentView = UserWindowView.Login;
            this.DataContext = viewModel;

            SizeChanged += UserWindow_SizeChanged;
            this.Loaded += UserWindow_Loaded;
        }


        void UserWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle is read once the window has loaded and has a presentation source.
            IntPtr Handle = ((System.Windows.Interop.HwndSource)PresentationSource.FromVisual(this)).Handle;

            WinAPI.SetTopmost(Handle);
            WinAPI.SetNoTopmost(Handle);
            WinAPI.FlashWindow(Handle, true);

        }
        double? lastHeight = null;
        void UserWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double newHeight = e.NewSize.Height;

            // The first size change only records the height. Later changes move Top by half the
            // growth, so growing by 100 moves the window up 50, and Top is clamped at 0.
            if (lastHeight.HasValue)
            {
                var offsetY = newHeight - lastHeight.Value;

                var top = this.Top - offsetY / 2;
                if (top < 0) top = 0;
                this.Top = top;
            }
            lastHeight = newHeight;
        }

        void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            // Only a single pressed click drags the window; double clicks are ignored here.
            if (e.ClickCount == 1
                && e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void OnBorderMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && this.WindowState == WindowState.Maximized)
            {
                Size renderSize = new Size(this.ActualWidth, this.ActualHeight);
                Size restoreSize = this.RestoreBounds.Size;
                double pX = e.GetPosition(this).X;
                double pY = e.GetPosition(this).Y;
                // Keeps the cursor at the same relative horizontal spot on the restored window.
                // For example, pX 800 on a 1600-wide window with a restored width of 800 gives an
                // xScale of 0.5, a restoreX of 400 and a Left of 400. Top ends up as 0 because
                // newY equals pY.
                double xScale = pX / renderSize.Width;
                double restoreX = xScale * restoreSize.Width;
                double newY = pY;

                this.WindowState = System.Windows.WindowState.Normal;
                this.Left = pX - restoreX;
                this.Top = pY - newY;
                this.DragMove();
            }
        }



        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (NoClosePrompt)
            {
                base.OnClosing(e);
            }
            else
            {
                if (GlobalContext.Instance.LoginStatus == LoginStatus.NotLogin || GlobalContext.Instance.LoginStatus == LoginStatus.Vip)
                {
                    // The default button is No. Choosing Yes ends the application; choosing No
                    // cancels this close.
                    var user = MessageBox.Show(this, "确定关闭整个客户端吗?", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question,MessageBoxResult.No);
                    if (user == MessageBoxResult.Yes)
                    {
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
                else
                {
                    base.OnClosing(e);
                }
            }

        }
        /// <summary>
        /// The flag is set by CloseWithNoPrompt and never cleared.
        /// </summary>
        bool NoClosePrompt;
        public void CloseWithNoPrompt()
        {
            this.NoClosePrompt = true;
            this.Close();
        }
    }
}
