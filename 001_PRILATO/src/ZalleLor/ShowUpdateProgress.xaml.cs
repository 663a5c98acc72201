using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using System.IO;
using Path = System.IO.Path;
using System.Threading;
using GifImageLib;
using PRILATO.Common.Utils;

namespace ZalleLor
{
    /// <summary>
    /// ShowUpdateProgress.xaml 的交互逻辑
    /// </summary>
    public partial class ShowUpdateProgress : Window
    {
        bool thisFinish = false;
        
        public ShowUpdateProgress()
        {
            InitializeComponent();

            // The indicator GIF's path is the grid's data context, so bindings in the grid resolve
            // against that path.
            Grid_Main.DataContext = this.LocalPath;
            // Shows the first status image as soon as the window is built.
            this.Step = 1;
        }

        public string LocalPath
        {
            get
            {
               return Path.Combine(DllPathHelper.GetDllLocation(), "进度条.gif");
            }
        }

        /// <summary>
        /// Setting true closes the window on the UI thread; setting false does nothing.
        /// </summary>
        public bool Finish
        {
            get { return thisFinish; }
            set
            {
                // Invoke blocks the caller until the UI thread has run this, so the setter can be
                // used from a worker thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (value)
                        this.Close();
                }));
            }
        }
        /// <summary>
        /// Takes effect on the UI thread, like Finish. Values other than the listed steps keep the
        /// current image but still make it visible.
        /// </summary>
        public int Step
        {
            set
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    switch (value)
                    {
                        case 1:
                            Img_Status.Source = new BitmapImage(new Uri(Path.Combine(DllPathHelper.GetDllLocation(), "验证_图片_准备开始.png")));
                            break;
                        case 2:
                            Img_Status.Source = new BitmapImage(new Uri(Path.Combine(DllPathHelper.GetDllLocation(), "验证_图片_验证账户合法性.png")));
                            break;
                        case 3:
                            Img_Status.Source = new BitmapImage(new Uri(Path.Combine(DllPathHelper.GetDllLocation(), "验证_图片_检测App有无更新.png")));
                            break;
                        // Steps 4 and 13 are final. Making TB_Opening visible starts the timed
                        // close, and the animated indicator is hidden.
                        case 4:
                            Img_Status.Source = new BitmapImage(new Uri(Path.Combine(DllPathHelper.GetDllLocation(), "验证_图片_已经是最新App.png")));
                            TB_Opening.Visibility = System.Windows.Visibility.Visible;
                            GIF_Varify.Visibility = System.Windows.Visibility.Collapsed;
                            break;
                        case 11:
                            Img_Status.Source =new BitmapImage(new Uri(Path.Combine(DllPathHelper.GetDllLocation(), "验证_图片_ApiKey合法.png")));
                            break;
                        case 12:
                            Img_Status.Source = new BitmapImage(new Uri(Path.Combine(DllPathHelper.GetDllLocation(), "验证_图片_检测Patch有无更新.png")));
                            break;
                        case 13:
                            Img_Status.Source = new BitmapImage(new Uri(Path.Combine(DllPathHelper.GetDllLocation(), "验证_图片_已经是最新Patch.png")));
                            TB_Opening.Visibility = System.Windows.Visibility.Visible;
                            GIF_Varify.Visibility = System.Windows.Visibility.Collapsed;
                            break;
                    }
                    try
                    {
                        Img_Status.Visibility = System.Windows.Visibility.Visible;
                    }
                    catch { }
                }));
            }
        }

        public string Url { get; set; }
        public void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void TB_Opening_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This fires on both show and hide, so only the change to visible starts the close.
            if (((TextBlock)sender).Visibility == Visibility.Visible)
            {
                // The wait runs on a pool thread so the UI thread stays free while the last image
                // is shown.
                Task t = new Task(new Action(SleepFor300));
                t.Start();
            }
        }

        private void SleepFor300()
        {
            System.Threading.Thread.Sleep(1000);
            try
            {
                // Detached so that any later visibility change does not start a second close.
                TB_Opening.IsVisibleChanged -= TB_Opening_IsVisibleChanged;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.Close();
                }));
                // The page opens only after the window has closed. An empty Url just closes the
                // window. Any exception here is swallowed.
                if (!string.IsNullOrEmpty(this.Url))
                {
                    System.Diagnostics.Process.Start(this.Url);
                }
            }
            catch { }
        }
    }
}
