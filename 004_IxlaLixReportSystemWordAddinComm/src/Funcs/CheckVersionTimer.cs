/*
 * Polls every ten minutes for a newer add-in version and, if the user agrees, starts the updater
 * and ends Word. StartTimer creates a DispatcherTimer whose tick runs CheckAppVersion on a worker
 * thread. That method reads the update URL from config.xml, fetches the remote _Update.cfg, pulls
 * out its Version value and compares it with the version GetAppVersion reads from
 * WordReport.addins. A non-empty result means the two differ and brings up the prompt.
 */
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using IxlaLix.ReportSystem.Common;
using System.Xml;
using System.Net;
using System.Windows.Threading;
using System.Windows;

namespace IxlaLix.ReportSystem.WordAddinCommon.Funcs
{
    public class CheckVersionTimer
    {
        DispatcherTimer t;
        NetOffice.WordApi.Application wordApp;

        public CheckVersionTimer(NetOffice.WordApi.Application wordApp)
        {
            this.wordApp = wordApp;

        }

        public void StartTimer()
        {
            // A DispatcherTimer ticks on the dispatcher of the thread that creates it, so the tick
            // and its message box run on the thread that calls StartTimer.
            t = new DispatcherTimer();
            t.Tick += new EventHandler(theout);
            t.Interval = new TimeSpan(0, 10, 0);
            t.Start();
        }

        async void theout(object sender, EventArgs e)
        {
            // The request runs off the UI thread, so a slow or unreachable server doesn't hold up
            // Word; the rest of the tick goes on on the UI thread.
            string newVersion = await System.Threading.Tasks.Task.Run(() => CheckAppVersion());
            if (!string.IsNullOrEmpty(newVersion))
            {
                // The timer is stopped before the prompt, so another tick cannot raise a second
                // one. If the user answers No, it stays stopped until StartTimer runs again.
                t.Stop();
                if (MessageBox.Show("您的上报系统需要进行升级，点击\"确定\"退出上报系统并进行升级！", "升级提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Process.Start(Path.Combine(ApplicationHelper.GetProgramLocation(), "_Update.exe"));
                    try
                    {
                        // Ends every process named WINWORD, the host included. The first failure
                        // ends the loop; the updater has already been started.
                        Process[] myProcess = Process.GetProcesses();
                        foreach (Process myp in myProcess)
                        {
                            if (myp.ProcessName == "WINWORD")
                            {
                                myp.Kill();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private string CheckAppVersion()
        {
            // Without config.xml no check is made and null is returned.
            string strNetPath = Path.Combine(ApplicationHelper.GetProgramLocation(), "config.xml");
            if (File.Exists(strNetPath))
            {
                XmlDocument XMLDoc = new XmlDocument();
                XMLDoc.XmlResolver = null;
                string netPath = "";
                try
                {
                    XMLDoc.Load(strNetPath);
                    XmlNode xnd = XMLDoc.SelectSingleNode("/config/urls/url");
                    netPath = xnd.InnerText;
                    // If loading or the node lookup fails, netPath stays empty and the request
                    // below throws, which leaves strVersion empty.
                    netPath += "/_Update.cfg";
                }
                catch
                {

                }
                string strVersion = "";
                try
                {
                    HttpWebRequest wReq = (HttpWebRequest)WebRequest.Create(netPath);

                    using (HttpWebResponse wResp = (HttpWebResponse)wReq.GetResponse())
                    {

                        System.IO.Stream s = wResp.GetResponseStream();

                        using (System.IO.StreamReader sr = new System.IO.StreamReader(s))
                        {
                            // Reads line by line until a line contains the closing tag. If no such
                            // line comes, reading past the end throws, and the exception is caught
                            // below.
                            while (!strVersion.Contains("</Version>"))
                            {
                                strVersion = sr.ReadLine();
                            }
                            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("<Version>(.+?)</Version>");
                            var info = r.Match(strVersion);
                            // The match includes both tags: Remove(0, 9) drops "<Version>" and the
                            // next Remove drops the 10 characters of "</Version>". For example,
                            // the line "  <Version>2.1.0</Version>" yields "2.1.0".
                            strVersion = info.Value.Remove(0, 9);
                            strVersion = strVersion.Remove(strVersion.Count() - 10);


                        }
                    }

                }
                catch (Exception)
                {

                }
                // The check is plain string equality, so any difference is reported, including an
                // older server version. An empty string from a failed request is returned too, and
                // the tick ignores it because it is empty.
                if (strVersion == GetAppVersion())
                {
                    return null;
                }
                else
                {
                    return strVersion;
                }
            }
            return null;
        }

        /// <summary>
        /// Needs exactly one AddIn/Version element under the root. With none, with several, or with
        /// no file it returns "error version", and load errors are also shown in a message box.
        /// </summary>
        private string GetAppVersion()
        {
            string localPath = Path.Combine(ApplicationHelper.GetProgramLocation(), "WordReport.addins");
            if (File.Exists(localPath))
            {
                try
                {
                    XmlDocument objXmlDoc = new XmlDocument();
                    objXmlDoc.XmlResolver = null;
                    objXmlDoc.Load(localPath);
                    XmlElement ele_Customer = objXmlDoc.DocumentElement;
                    XmlNodeList xn_IDNodeList = ele_Customer.SelectNodes("AddIn/Version");
                    if (xn_IDNodeList.Count == 1)
                    {
                        string currentVersion = xn_IDNodeList[0].InnerText;
                        return currentVersion;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                
            }
            return "error version";
        }
    }
}
