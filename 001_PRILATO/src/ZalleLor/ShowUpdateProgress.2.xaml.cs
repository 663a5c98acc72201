/*
 * Progress window for the upload. Worker threads set Step, Finish and Url, and the Step and Finish
 * setters marshal onto the window's dispatcher. Step swaps the status image for each stage. Stages
 * 4 and 13 reveal TB_Opening, whose visibility change starts a task that waits, closes the window
 * and opens Url in a browser.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows.Controls;
using System.Diagnostics;
using System.Threading.Tasks;
using IxlaLix.ReportSystem.Common;
using System.IO;

namespace ZalleLor
{
    /// <summary>
    /// Interaction logic for ShowUpdateProgress.xaml
    /// </summary>
    public partial class ShowUpdateProgress : Window
    {
        /// <summary>
        /// Binds the main grid to the path of Loading.gif and starts on the first-stage image.
        /// </summary>
        public ShowUpdateProgress()
        {
            InitializeComponent();
            Grid_Main.DataContext = LocalPath;
            Step = 1;
        }

        public string LocalPath
        {
            get
            {
                return Path.Combine(ApplicationHelper.GetProgramLocation(), "Loading.gif");
            }
        }

        private bool thisFinish = false;

        public bool Finish
        {
            get { return thisFinish; }
            set {
                // Runs on the window's own thread. Setting true closes the window at once, and
                // false does nothing.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (value == false) { return; }

                    this.Close();
                }));
            }
        }

        public int Step {
            set
            {
                // Blocks the calling worker until the image is set. A value outside 1–4 and 11–13
                // keeps the current image but still makes the image visible.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    switch (value)
                    {
                        case 1:
                            Img_Status.Source = new BitmapImage(new Uri(Path.Combine(ApplicationHelper.GetProgramLocation(), "ImageForWindow/01.jpg"))); break;
                        case 2:
                            Img_Status.Source = new BitmapImage(new Uri(Path.Combine(ApplicationHelper.GetProgramLocation(), "ImageForWindow/02.jpg"))); break;
                        case 3:
                            Img_Status.Source = new BitmapImage(new Uri(Path.Combine(ApplicationHelper.GetProgramLocation(), "ImageForWindow/03.jpg"))); break;
                        case 4:
                            // The final stages hide the GIF_Varify animation and show TB_Opening,
                            // which triggers TB_Opening_IsVisibleChanged.
                            Img_Status.Source = new BitmapImage(new Uri(Path.Combine(ApplicationHelper.GetProgramLocation(), "ImageForWindow/04.jpg")));
                            TB_Opening.Visibility = System.Windows.Visibility.Visible;
                            GIF_Varify.Visibility =  System.Windows.Visibility.Hidden;
                            break;
                        case 11:
                            Img_Status.Source = new BitmapImage(new Uri(Path.Combine(ApplicationHelper.GetProgramLocation(), "ImageForWindow/11.jpg"))); break;
                        case 12:
                            Img_Status.Source = new BitmapImage(new Uri(Path.Combine(ApplicationHelper.GetProgramLocation(), "ImageForWindow/12.jpg"))); break;
                        case 13:
                            Img_Status.Source = new BitmapImage(new Uri(Path.Combine(ApplicationHelper.GetProgramLocation(), "ImageForWindow/13.jpg")));
                            TB_Opening.Visibility = System.Windows.Visibility.Visible;
                            GIF_Varify.Visibility = System.Windows.Visibility.Hidden;
                            break;
                    }
                    try
                    {
                        Img_Status.Visibility = System.Windows.Visibility.Visible;
                    }
                    catch
                    {

                    }
                }));

            }
        }

        /// <summary>
        /// Plain field written by the worker before the final Step, and read later by SleepFor300.
        /// </summary>
        string url;
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        public void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void TB_Opening_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the text block becomes visible, and waits on a task so the UI thread
            // stays free.
            if (((TextBlock)sender).Visibility != Visibility.Visible) { return; }
            Task task = new Task(new Action(SleepFor300));
            task.Start();
        }

        private void SleepFor300()
        {
            // Waits one second before closing.
            Thread.Sleep(1000);
            try
            {
                // Unhooks the handler first, so later visibility changes cannot start another
                // close. The close then runs on the dispatcher, and Url is opened with
                // IExplore.exe if it is set. Any exception is swallowed.
                TB_Opening.IsVisibleChanged -= TB_Opening_IsVisibleChanged;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.Close();
                }));
                if (!string.IsNullOrEmpty(this.Url))
                    System.Diagnostics.Process.Start("IExplore.exe", this.Url);
            }
            catch
            {

            }
        }
    }
}
