/*
 * Polls for a newer add-in build every ten minutes and offers to install it. Each tick runs
 * CheckAppVersion on a worker thread. That method builds a remote address from the local
 * EditReport.addin, downloads the remote copy, extracts its version text and compares it with
 * GetAppVersion. A non-empty result stops the timer and asks the user. On Yes, QuickEdit processes
 * are ended and the auto-update program beside the add-in is started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using IxlaLix.ReportSystem.Common;

using NetOffice.WordApi;
using Application = NetOffice.WordApi.Application;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class CheckVersionTimer
    {
        private DispatcherTimer t;

        private Application wordApp;

        public CheckVersionTimer(Application wordApp)
        {
            this.wordApp = wordApp;
        }

        public void StartTimer()
        {
            this.t = new DispatcherTimer();
            this.t.Tick += new EventHandler(this.theout);
            // A DispatcherTimer first fires after one full interval, so nothing is checked at
            // start-up; ticks run on the dispatcher of the thread that called StartTimer.
            this.t.Interval = new TimeSpan(0, 10, 0);
            this.t.Start();
        }

        private async void theout(object sender, EventArgs e)
        {
            // The request runs off the UI thread, so a slow or unreachable server doesn't hold up
            // Word; the rest of the tick goes on on the UI thread.
            if (!string.IsNullOrEmpty(await System.Threading.Tasks.Task.Run(() => this.CheckAppVersion())))
            {
                // The timer stays stopped whichever button is chosen, so no later ticks are
                // scheduled after the prompt.
                this.t.Stop();
                if (MessageBox.Show("发现新版本,要立即更新吗?", "系统提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try
                    {
                        Process[] processes = Process.GetProcesses();
                        foreach (Process process in processes)
                        {
                            if (process.ProcessName == "QuickEdit")
                            {
                                process.Kill();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    string location = System.IO.Path.Combine(ApplicationHelper.GetProgramLocation(),
                        ConstanceString.AutoUpdateWord);
                    Process.Start(location);
                }
            }
        }

        private string CheckAppVersion()
        {
            string str = Path.Combine(ApplicationHelper.GetProgramLocation(), "EditReport.addin");
            string result;
            if (File.Exists(str))
            {
                XmlDocument localWordxmlDocument = new XmlDocument();
                string WordNewiss = "";
                try
                {
                    localWordxmlDocument.Load(str);
                    // If loading fails, WordNewiss stays empty and WebRequest.Create throws.
                    // inContent then stays empty and is returned as unequal to the local version,
                    // and theout treats an empty string as no update.
                    WordNewiss = localWordxmlDocument.SelectSingleNode("Addins/Addin/iss").InnerText;
                    WordNewiss += "addin/EditReport.addin";
                }
                catch
                {
                }
                string inContent = "";
                try
                {
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(WordNewiss);
                    using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                        {
                            // If the stream ends first, ReadLine yields null and Contains throws.
                            // The catch leaves inContent null, which is returned and means no
                            // update.
                            while (!inContent.Contains("<version>"))
                            {
                                inContent = streamReader.ReadLine();
                            }
                            Regex regex = new Regex("<version>(.|\n)*?<(?=/version>)");
                            inContent = regex.Match(inContent).Value.Remove(0, 9);
                            inContent = inContent.Remove(inContent.Count() - 1);
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Any difference, not only a higher number, counts as a new version.
                if (inContent == this.GetAppVersion())
                {
                    result = null;
                }
                else
                {
                    result = inContent;
                }
            }
            else
            {
                result = null;
            }
            return result;
        }

        private string GetAppVersion()
        {
            string a = System.IO.Path.Combine(IxlaLix.ReportSystem.Common.ApplicationHelper.GetProgramLocation(), "EditReport.addin");
            string result;
            if (System.IO.File.Exists(a))
            {
                try
                {
                    System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                    xmlDocument.Load(a);
                    // Zero or several Version nodes, a missing file, or a load error after its
                    // message is shown all fall through to the built-in version below.
                    System.Xml.XmlNodeList xmlNodeList = xmlDocument.DocumentElement.SelectNodes("Addin/Version");
                    if (xmlNodeList.Count == 1)
                    {
                        result = xmlNodeList[0].InnerText;
                        return result;
                    }
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            result = "1.0.1.2";
            return result;
        }
    }
}
