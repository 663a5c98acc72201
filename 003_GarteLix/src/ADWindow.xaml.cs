/*
 * Fetches the first advertisement from the data service, gets its image bytes from a local cache
 * folder or downloads and caches them, and after a ten-second pause shows them in a topmost window
 * at the bottom-right corner of the work area. ShowAD starts the query, and the query callback
 * does the caching and waiting before it hands window creation to the application dispatcher.
 * Clicking the image opens the ad's target address if it is an absolute http or https URL. Every
 * close request is first held back until a closing storyboard has finished.
 */
using IxlaLix.ReportSystem.Common;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using GarteLix.MSG;
using System.Windows.Controls;
using System.Threading;

namespace GarteLix
{
    /// <summary>
    /// Interaction logic for ADWindow.xaml
    /// </summary>
    public partial class ADWindow : Window
    {
        public static void ShowAD()
        {
            var service = DataServiceLocator.GetDataService();
            service.QueryADs(QueryADCallback);
        }

        /// <summary>
        /// Only the first ad is used, and the exception argument is not examined; a null or empty
        /// list ends the call with nothing shown.
        /// </summary>
        private static void QueryADCallback(List<MSG.AD> ads, Exception ex)
        {
            if (ads != null && ads.Count != 0)
            {
                var ad = ads.First();
                var location = Path.Combine(ApplicationHelper.GetProgramLocation(), "ADCache");
                // The cache file is named after the ad's content hash, so an unchanged ad reuses
                // its stored bytes and a new hash causes a fresh download.
                var cacheFile = Path.Combine(location, ad.ContentMD5);

                byte[] content = null;
                if (!File.Exists(cacheFile))
                {
                    // Blocks this thread until the GetContent callback signals, so content is
                    // already set when it is tested below; a failed download leaves content null
                    // and nothing is shown.
                    var ev = new ManualResetEvent(false);
                    var service = DataServiceLocator.GetDataService();
                    service.GetContent(ad.ContentMD5,
                        (fileContent, exception) =>
                        {
                            if (fileContent != null)
                            {
                                // A failed save is only logged, and the downloaded bytes are still
                                // shown this time.
                                TrySaveFile(fileContent, cacheFile);
                                content = fileContent;
                            }
                            ev.Set();
                        });
                    ev.WaitOne();
                }
                else
                {
                    try
                    {
                        content = File.ReadAllBytes(cacheFile);
                    }
                    catch (Exception ex2)
                    {
                        // An unreadable cache file is logged and leaves content null, so no window
                        // appears.
                        App.LogHelper.LogDebugMsg(ex2);
                    }
                }

                if (content != null)
                {
                    // Waits ten seconds on the calling thread before the window is built.
                    Thread.Sleep(10*1000);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        var img = ByteArrayToBitmapImage(content);
                        var window = new ADWindow(img, ad.TargetUrl);
                        // The size comes from the ad only when both height and width are given;
                        // otherwise the window keeps the size it already has.
                        if(ad.Height != null && ad.Width != null)
                        {
                            window.Height = ad.Height.Value;
                            window.Width = ad.Width.Value;
                        }
                        window.WindowStartupLocation = WindowStartupLocation.Manual;
                        // Places the window at the bottom-right of the work area: with a 1920×1040
                        // work area and a 300×250 ad, Left is 1620 and Top is 790.
                        window.Left = System.Windows.SystemParameters.WorkArea.Width - window.Width;
                        window.Top = System.Windows.SystemParameters.WorkArea.Height - window.Height;
                        window.ShowInTaskbar = false;
                        window.Show();
                        window.Topmost = true;
                    }));
                }
            }
        }

        /// <summary>
        /// Creates the cache directory on first use. Any IO error is logged and swallowed, so
        /// caching never stops the ad from being shown.
        /// </summary>
        private static void TrySaveFile(byte[] content, string filePath)
        {
            try
            {
                string dirPath = System.IO.Path.GetDirectoryName(filePath);
                if (!System.IO.Directory.Exists(dirPath))
                {
                    System.IO.Directory.CreateDirectory(dirPath);
                }
                File.WriteAllBytes(filePath, content);
            }
            catch(Exception ex)
            {
                App.LogHelper.LogDebugMsg(ex);
            }
        }

        public ADWindow()
        {
            InitializeComponent();
            this.Closing += ADWindow_Closing;
        }

        /// <summary>
        /// QueryADCallback uses this constructor. Chaining to the public constructor also registers
        /// the Closing handler that runs the close animation.
        /// </summary>
        private ADWindow(BitmapImage img, string targetUrl) : this()
        {
            this.Img.Source = img;
            this.targetUrl = targetUrl;
        }

        private string targetUrl;

        /// <summary>
        /// Set once the target URL has been launched, so further clicks start no second process.
        /// </summary>
        private bool clicked = false;

        private bool closeStoryBoardCompleted = false;

        /// <summary>
        /// Any decoding failure gives null rather than an exception, which leaves the image control
        /// empty.
        /// </summary>
        private static BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
        {
            BitmapImage bmp = null;
            try
            {
                bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.StreamSource = new MemoryStream(byteArray);
                bmp.EndInit();
            }
            catch
            {
                bmp = null;
            }
            return bmp;
        }

        /// <summary>
        /// Closes through the same animated Closing path as every other close request.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Only absolute http or https addresses are launched. Any other address, or a launch that
        /// throws, just closes the window.
        /// </summary>
        private void Img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (clicked)
            {
                return;
            }
            try
            {
                Uri uri;
                if (Uri.TryCreate(targetUrl, UriKind.Absolute, out uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start(uri.AbsoluteUri);
                    clicked = true;
                }
            }
            catch { }
            this.Close();
        }

        /// <summary>
        /// The first close request is cancelled and the storyboard is started. Its Completed
        /// handler then sets closeStoryBoardCompleted and calls Close again, and that second close
        /// goes through.
        /// </summary>
        private void ADWindow_Closing(object sender, CancelEventArgs e)
        {
            Storyboard CloseStoryBoard = this.Resources["closeWindowStoryboard"] as Storyboard;
            CloseStoryBoard.Completed +=
                new EventHandler(this.CloseStoryBoard_Completed);
            if (!this.closeStoryBoardCompleted)
            {
                CloseStoryBoard.Begin();
                e.Cancel = true;
            }
        }

        private void CloseStoryBoard_Completed(object sender, System.EventArgs e)
        {
            this.closeStoryBoardCompleted = true;
            this.Close();
        }
    }


}
