/*
 * Loads the settings once from the configuration file of a named executable in the program
 * directory into static properties. Init must run before any of them is read, since they stay null
 * until then. Any read failure, including a missing key, comes back as one wrapped exception.
 */
using System;
using System.IO;
using System.Configuration;
using Log4cb;
using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    public class AppConfig
    {
        /// <summary>
        /// Filled from the ServerUrl setting, split on semicolons with empty pieces dropped:
        /// "a;;b;" gives ["a", "b"], and an empty setting gives an empty array.
        /// </summary>
        public static string[] ServerUrls { get; private set; }
        public static string WebUrl { get; private set; }
        public static string RQCodeUrl { get; private set; }
        public static string IsBindingUser { get; private set; }
        public static string URLForShareFile { get; private set; }
        public static string URLForSearchReportFile { get; private set; }
        public static string URLMarketValueExpress { get; private set; }


        public static void Init(string exeFileName)
        {
            try
            {
                // OpenExeConfiguration takes the path of an executable and opens the configuration
                // file that belongs to it, so exeFileName names the program.
                string configPath = Path.Combine(ApplicationHelper.GetProgramLocation(), exeFileName);
                System.Configuration.Configuration cfa = System.Configuration.ConfigurationManager.OpenExeConfiguration(configPath);
                // For a missing key the indexer returns null and .Value throws; properties
                // assigned before that keep their new values.
                string serverUrl = cfa.AppSettings.Settings["ServerUrl"].Value;
                ServerUrls = serverUrl.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                WebUrl = cfa.AppSettings.Settings["WebUrl"].Value;
                RQCodeUrl = cfa.AppSettings.Settings["RQCodeUrl"].Value;
                IsBindingUser = cfa.AppSettings.Settings["IsBindingUser"].Value;
                URLForShareFile = cfa.AppSettings.Settings["URLForShareFile"].Value;
                URLForSearchReportFile = cfa.AppSettings.Settings["URLForSearchReportFile"].Value;
                URLMarketValueExpress = cfa.AppSettings.Settings["URLMarketValueExpress"].Value;
            }
            catch (Exception ex)
            {
                throw new Exception("读取配置异常", ex);
            }
        }

    }
}
