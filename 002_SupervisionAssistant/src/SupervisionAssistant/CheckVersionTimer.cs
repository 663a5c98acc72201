/*
 * Polls for a newer version every five minutes on the dispatcher of the thread that calls
 * StartTimer. When a check succeeds and reports a new version, the timer stops, the main window is
 * brought to the front, and the user is asked to upgrade. Yes sets the restart and upgrade flags
 * and shuts the application down; No leaves the timer stopped, so the prompt does not come back. A
 * failed check changes nothing, and polling goes on.
 */
using PRILATO.Common.Utils;
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Xml;

namespace SupervisionAssistant
{
    /// <summary>
    /// 检查版本定时器
    /// </summary>
    public class CheckVersionTimer
    {
        private DispatcherTimer timer;

        public void StartTimer()
        {
            timer = new DispatcherTimer();
            timer.Tick += TimerTick;
            timer.Interval = new TimeSpan(0, 5, 0);
            timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            bool hasNewVersion = false;
            // As in the settings view, a true flag is treated as "no new version", so only false
            // leads to the prompt.
            if (UpgradeUtilities.UpgradeWindow.TryCheckVersion(ref hasNewVersion))
            {
                if (!hasNewVersion)
                {
                    timer.Stop();
                    // 让窗体显示到最前，然后取消最顶部状态，以免遮挡其他程序
                    IntPtr handle = ((System.Windows.Interop.HwndSource)(PresentationSource.FromVisual(Application.Current.MainWindow))).Handle;
                    WinAPI.SetTopmost(handle);
                    WinAPI.SetNoTopmost(handle);

                    if (MessageBox.Show(Application.Current.MainWindow,
                        "发现新版本，必须升级才能使用，是否现在升级？",
                        "老版本不可用，升级系统",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question)
                        == MessageBoxResult.Yes)
                    {
                        App.NeedToRestart = true;
                        App.NeedUpgrade = true;
                        Application.Current.Shutdown();
                    }
                }
            }
        }

        private string GetAppVersion()
        {
            string cfgFileName = Path.Combine(DllPathHelper.GetDllLocation(), Constants.UpgradeConfigFileName);
            if (File.Exists(cfgFileName))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(cfgFileName);
                    XmlNodeList xList = xmlDoc.DocumentElement.SelectNodes(Constants.xpathLocalVersionBase);
                    if (xList.Count == 1)
                    {
                        return xList[0].InnerText;
                    }
                }
                catch (Exception ex)
                {
                    App.LogHelper.LogErrMsg(ex);
                }
            }
            return "1.0.0.0";
        }
    }
}
