/*
 * Loads server, web and image URLs and a binding flag into static properties. They come either
 * from the running application's own config or from a config file named by the caller and located
 * in the DLL's folder. Init must run before the properties are read, since until then they are
 * null.
 */
using System;
using System.Configuration;
using System.Windows;
using System.IO;
using PRILATO.Common.Utils;

namespace GarteLix
{
    public class AppConfig
    {
        public static string[] ServerUrls { get; private set; }
        public static string WebUrl { get; private set; }
        public static string WxImgUrl { get; private set; }
        public static string RQCodeUrl { get; private set; }
        /// <summary>
        /// 是否绑定了账户
        /// </summary>
        public static string IsBindingUser { get; private set; }
        public static string URLForShareFile { get; private set; }
        public static string URLForSearchReportFile { get; private set; }
        public static string URLMarketValueExpress { get; private set; }

        public static void Init(string exeFileName = null)
        {
            try
            {
                // A null or empty name selects the current application's appSettings; any other
                // name selects a separate config file.
                if (string.IsNullOrEmpty(exeFileName))
                {
                    // A missing key returns null here, so a missing ListServerUrl makes the Split
                    // below throw, and the catch rewraps that error.
                    var appSettings = ConfigurationManager.AppSettings;
                    var urls = appSettings["ListServerUrl"];
                    // Separators and empty segments are dropped, e.g. "a;;b;" yields the two
                    // entries "a" and "b".
                    ServerUrls = urls.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    WebUrl = appSettings["URLForValidUser"];
                    WxImgUrl = appSettings["WxImgUrl"];
                    RQCodeUrl = appSettings["RQCodeUrl"];
                    IsBindingUser = appSettings["BindingUser"];
                    URLForShareFile = appSettings["URLForShareFile"];
                    URLForSearchReportFile = appSettings["URLForSearchReportFile"];
                    URLMarketValueExpress = appSettings["URLMarketValueExpress"];
                }
                else
                {
                    var destConfigfile = Path.Combine(DllPathHelper.GetDllLocation(), exeFileName);
                    // OpenExeConfiguration appends ".config" to the given path, so exeFileName
                    // names the executable, not the config file itself.
                    var config = ConfigurationManager.OpenExeConfiguration(destConfigfile);
                    var settings = config.AppSettings.Settings;

                    // A missing key makes the indexer return null, so reading Value throws.
                    var urls = settings["ListServerUrl"].Value;
                    ServerUrls = urls.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    WebUrl = settings["URLForValidUser"].Value;
                    WxImgUrl = settings["WxImgUrl"].Value;
                    RQCodeUrl = settings["RQCodeUrl"].Value;
                    IsBindingUser = settings["BindingUser"].Value;

                    URLForShareFile = settings["URLForShareFile"].Value;
                    URLForSearchReportFile = settings["URLForSearchReportFile"].Value;
                    URLMarketValueExpress = settings["URLMarketValueExpress"].Value;
                }
            }
            catch (Exception ex)
            {
                // Properties assigned before the failure keep their new values, and the original
                // error stays available as InnerException.
                throw new Exception("未找到 GarteLix.dll.config 或者读取其中的配置出错", ex);
            }
        }
    }
}
