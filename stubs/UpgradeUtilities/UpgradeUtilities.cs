// Stand-in for the UpgradeUtilities library (own code, not the vendor's): the members GarteLix and
// SupervisionAssistant call. It reads the update config Upgrade/UpgradeConfig.config beside the
// program:
//   <configuration>
//     <appSettings><add key="BuildVersion" value="1.0.0"/><add key="UpgradeEnabled" value="true"/></appSettings>
//     <urls><url>http://127.0.0.1:8765/update</url></urls>
//   </configuration>
// and asks the first reachable update URL for {url}/_Update.cfg, whose <Version>..</Version> is the
// version on offer (the local server serves it from DIR/update). No upgrade is carried out: a new
// version is reported, never downloaded or installed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace UpgradeUtilities
{
    public enum UpgradeResult
    {
        NoNeedToUpgrade,
        UpgradeSucceed,
        NeedReRegisterAddIn,
        Cancel,
        /// <summary>A newer version is on offer but could not be installed (always so here).</summary>
        Failed
    }

    public class UpgradeReport
    {
        public UpgradeResult Result { get; set; }
        public string LocalVersion { get; set; }
        public string RemoteVersion { get; set; }
    }

    /// <summary>The update config: local build version and update URLs.</summary>
    public static class Config
    {
        public const string FileName = "Upgrade/UpgradeConfig.config";

        static Config()
        {
            LoadConfig();
        }

        public static string BuildVersion { get; private set; }
        public static List<string> Urls { get; private set; } = new List<string>();

        public static string FilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);

        /// <summary>(Re)reads the config file; a missing or unreadable file leaves no version and no URLs.</summary>
        public static void LoadConfig()
        {
            BuildVersion = null;
            Urls = new List<string>();
            if (!File.Exists(FilePath))
                return;
            try
            {
                XElement root = XDocument.Load(FilePath).Root;
                BuildVersion = root.Element("appSettings")?.Elements("add")
                    .FirstOrDefault(e => (string)e.Attribute("key") == "BuildVersion")?.Attribute("value")?.Value;
                Urls = root.Element("urls")?.Elements("url").Select(e => e.Value.Trim()).Where(u => u.Length > 0).ToList()
                    ?? new List<string>();
            }
            catch (Exception)
            {
            }
        }
    }

    public class UpgradeWindow
    {
        /// <summary>Asks the update server for its version. Returns false when no URL answers;
        /// otherwise sets isLatest to whether the offered version equals the local build version.</summary>
        public static bool TryCheckVersion(ref bool isLatest)
        {
            string remote = GetRemoteVersion();
            if (remote == null)
                return false;
            isLatest = remote == Config.BuildVersion;
            return true;
        }

        /// <summary>Checks the version; a newer one is reported as Failed, as nothing is installed here.</summary>
        public UpgradeReport StartUpgrade()
        {
            Config.LoadConfig();
            var report = new UpgradeReport { LocalVersion = Config.BuildVersion, RemoteVersion = GetRemoteVersion() };
            report.Result = report.RemoteVersion == null || report.RemoteVersion == report.LocalVersion
                ? UpgradeResult.NoNeedToUpgrade
                : UpgradeResult.Failed;
            return report;
        }

        static string GetRemoteVersion()
        {
            foreach (string url in Config.Urls)
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        string text = client.DownloadString(url.TrimEnd('/') + "/_Update.cfg");
                        Match m = Regex.Match(text, "<Version>(.+?)</Version>");
                        if (m.Success)
                            return m.Groups[1].Value.Trim();
                    }
                }
                catch (WebException)
                {
                }
            }
            return null;
        }
    }
}

// GarteLix imports this namespace and uses nothing from it; the marker lets the import resolve.
namespace UpgradeUtils { internal static class NamespaceMarker { } }
