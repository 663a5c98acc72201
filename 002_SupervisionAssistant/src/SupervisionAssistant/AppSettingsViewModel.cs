/*
 * Backs the application settings view. It shows the installed version, checks for a newer one,
 * starts an upgrade, edits the upgrade address kept in the upgrade config file, and turns
 * start-with-Windows on or off by adding or removing a shortcut in the Startup folders. The
 * constructor reads the version, the address and the auto-run state before it creates the
 * commands. Every bindable property raises PropertyChanged only when its value actually changes.
 * Editing the address works in three steps: Begin copies UpgradeUrl into EditingUpgradeUrl and
 * sets IsEditing, Save validates the text and writes it back, and Cancel only clears IsEditing.
 */
using PRILATO.Common.Terminal;
using PRILATO.Common.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;

namespace SupervisionAssistant
{
    public class AppSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// The owning view; ShowMessage casts it to Window, so it must be a Window for this class's
        /// message boxes to open.
        /// </summary>
        private DispatcherObject view;

        public AppSettingsViewModel(DispatcherObject view)
        {
            this.view = view;
            GetCurrentVersion();
            ReadCurrentUpgradeUrl();
            ReadIsAutoRun();
            InitCommands();
        }

        private void InitCommands()
        {
            CheckVersionCommand = new RelayCommand(CheckVersion);
            UpgradeCommand = new RelayCommand(Upgrade);
            BeginEditUpgradeUrlCommand = new RelayCommand(BeginEditUpgradeUrl);
            SaveEditUpgradeUrlCommand = new RelayCommand(SaveEditingUpgradeUrl);
            CancelEditUpgradeUrlCommand = new RelayCommand(CancelEditingUpgradeUrl);
        }

        private void GetCurrentVersion()
        {
            CurrentVersion = App.GetAppVersion(Constants.UpgradeConfigFileName, Constants.xpathLocalVersionBase);
        }

        private void CheckVersion()
        {
            bool hasNewVersion = false;
            // TryCheckVersion returns false when the check itself fails. On success this code
            // reads a true flag as "already the latest version", so HasNewVersion takes the
            // inverse: a true flag gives HasNewVersion false with the "already latest" remark, and
            // a false flag gives true with "new version found".
            if (UpgradeUtilities.UpgradeWindow.TryCheckVersion(ref hasNewVersion))
            {
                this.HasNewVersion = !hasNewVersion;
                if (hasNewVersion)
                {
                    VersionRemark = "已是最新版";
                }
                else
                {
                    VersionRemark = "发现新版本";
                }
            }
            else
            {
                // On failure HasNewVersion keeps its previous value, and only the remark asks the
                // user to check the upgrade address or the network.
                VersionRemark = "检查版本失败，请检查版本升级地址是否正确或者网络是否正常";
            }
        }

        private void Upgrade()
        {
            // Both flags are set before Shutdown so they already hold while the application exits;
            // this method downloads nothing itself.
            App.NeedToRestart = true;
            App.NeedUpgrade = true;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Auto-run counts as on when a shortcut, named from Constants.fngShortCut and the
        /// executable name without extension, exists in either the per-user or the all-users
        /// Startup folder. The backing field is written directly, because the AutoRun setter would
        /// call SetAutoRun and create or delete shortcuts, so the notification is raised by hand.
        /// </summary>
        private void ReadIsAutoRun()
        {
            string thisExeName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            thisExeName = Path.GetFileNameWithoutExtension(thisExeName);
            string generalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            string commonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
            string generalPath = Path.Combine(generalFolder, string.Format(Constants.fngShortCut, thisExeName));
            string commonPath = Path.Combine(commonFolder, string.Format(Constants.fngShortCut, thisExeName));
            autoRun = File.Exists(generalPath) || File.Exists(commonPath);
            this.RaisePropertyChanged(() => AutoRun);
        }

        /// <summary>
        /// Returns false, after showing the exception message, if creating or deleting a shortcut
        /// throws; the AutoRun setter uses that result to undo its change.
        /// </summary>
        private bool SetAutoRun(bool isAutoRun)
        {
            string thisExeFullPath = Process.GetCurrentProcess().MainModule.FileName;
            string exeName = Path.GetFileName(thisExeFullPath);
            exeName = Path.GetFileNameWithoutExtension(exeName);
            try
            {
                string generalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                string commonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
                if (isAutoRun)
                {
                    // Turning auto-run on creates the shortcut only in the per-user Startup
                    // folder.
                    ShortcutCreator.CreateShortcut(generalFolder, exeName, thisExeFullPath, "工程管理系统-督导助手", false, null, null);
                }
                else
                {
                    // Turning it off deletes the shortcut from both folders, matching
                    // ReadIsAutoRun, which counts either one.
                    string fileFullPath = Path.Combine(generalFolder, string.Format(Constants.fngShortCut, exeName));
                    if (File.Exists(fileFullPath))
                    {
                        File.Delete(fileFullPath);
                    }
                    fileFullPath = Path.Combine(commonFolder, string.Format(Constants.fngShortCut, exeName));
                    if (File.Exists(fileFullPath))
                    {
                        File.Delete(fileFullPath);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        private void BeginEditUpgradeUrl()
        {
            this.EditingUpgradeUrl = this.UpgradeUrl;
            this.IsEditing = true;
        }

        private void SaveEditingUpgradeUrl()
        {
            string url = this.EditingUpgradeUrl;
            // The text must be a non-empty absolute URI; a relative text such as "update/" is
            // rejected with a message, and editing stays open.
            if (string.IsNullOrEmpty(url) ||
                !Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                ShowMessage("请输入正确的地址");
                return;
            }
            string cfgFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constants.UpgradeConfigFileName);
            // If the config file is absent, nothing is saved, no message appears and IsEditing
            // stays true.
            if (File.Exists(cfgFileName))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(cfgFileName);
                    XmlNode node = xmlDoc.SelectSingleNode(Constants.xpathRemoteVersionBase);
                    // When the node is missing the file is not rewritten, yet UpgradeUrl and
                    // IsEditing are still updated below.
                    if (node != null)
                    {
                        node.InnerText = url;
                        xmlDoc.Save(cfgFileName);
                    }
                    this.UpgradeUrl = url;
                    this.IsEditing = false;
                    UpgradeUtilities.Config.LoadConfig();
                }
                catch (Exception ex)
                {
                    // On a load or save error the error is logged, UpgradeUrl keeps its old value
                    // and editing stays open.
                    App.LogHelper.LogErrMsg(ex);
                    ShowMessage("保存地址失败");
                }
            }
        }

        private void CancelEditingUpgradeUrl()
        {
            this.IsEditing = false;
        }

        /// <summary>
        /// The message box is opened in a method of its own, so that the code that calls it also runs
        /// where WPF is absent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowMessage(string message)
        {
            MessageBox.Show((Window)view, message);
        }

        /// <summary>
        /// Takes the first entry of the URL list in the config file as UpgradeUrl. When the list is
        /// missing or has no children, the helper returns null and FirstOrDefault on it throws,
        /// which the catch turns into a null UpgradeUrl, as it does any other read error.
        /// </summary>
        private void ReadCurrentUpgradeUrl()
        {
            string cfgFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constants.UpgradeConfigFileName);
            if (File.Exists(cfgFileName))
            {
                try
                {
                    XElement xElement = XDocument.Load(cfgFileName).Root;
                    List<string> strs = tryReadXmlNodeListValue(xElement, Constants.strUrlNodeList, Constants.strUrlNode);
                    UpgradeUrl = strs.FirstOrDefault();
                }
                catch (Exception)
                {
                    UpgradeUrl = null;
                }
            }
        }

        /// <summary>
        /// Finds the first descendant named nodeListPath at any depth and returns the text of each
        /// child element in document order, whatever the children are named; children holding "a"
        /// and "b" give [a, b]. Returns null, not an empty list, when that element is absent or has
        /// no child elements.
        /// </summary>
        private static List<string> tryReadXmlNodeListValue(XElement parentNode, string nodeListPath, string nodePath)
        {
            XElement nodeElement = parentNode.Descendants(nodeListPath).FirstOrDefault();
            if (nodeElement == null || !nodeElement.HasElements)
            {
                return null;
            }
            List<string> vs = new List<string>();
            foreach (XElement node in nodeElement.Elements())
            {
                vs.Add(node.Value);
            }
            return vs;
        }

        #region 属性
        public RelayCommand CheckVersionCommand { get; private set; }

        public RelayCommand UpgradeCommand { get; private set; }

        public RelayCommand BeginEditUpgradeUrlCommand { get; private set; }

        public RelayCommand SaveEditUpgradeUrlCommand { get; private set; }

        public RelayCommand CancelEditUpgradeUrlCommand { get; private set; }

        /// <summary>
        /// Setting the property applies the change at once through SetAutoRun. If that fails, the
        /// field is flipped back and the notification still fires, so a check box the user just
        /// ticked returns to unticked.
        /// </summary>
        public bool AutoRun
        {
            get { return autoRun; }
            set
            {
                if (autoRun != value)
                {
                    autoRun = value;
                    if (!SetAutoRun(value))
                    {
                        autoRun = !autoRun;
                    }
                    this.RaisePropertyChanged(() => AutoRun);
                }
            }
        }

        private bool autoRun;

        public string CurrentVersion
        {
            get { return currentVersion; }
            set
            {
                if (currentVersion != value)
                {
                    currentVersion = value;
                    this.RaisePropertyChanged(() => CurrentVersion);
                }
            }
        }
        private string currentVersion;

        public string VersionRemark
        {
            get { return versionRemark; }
            set
            {
                if (versionRemark != value)
                {
                    versionRemark = value;
                    this.RaisePropertyChanged(() => VersionRemark);
                }
            }
        }
        private string versionRemark;

        public bool HasNewVersion
        {
            get { return hasNewVersion; }
            set
            {
                if (hasNewVersion != value)
                {
                    hasNewVersion = value;
                    this.RaisePropertyChanged(() => HasNewVersion);
                }
            }
        }
        private bool hasNewVersion;

        public string UpgradeUrl
        {
            get { return upgradeUrl; }
            set
            {
                if (upgradeUrl != value)
                {
                    upgradeUrl = value;
                    this.RaisePropertyChanged(() => UpgradeUrl);
                }
            }
        }
        private string upgradeUrl;

        /// <summary>
        /// Holds the text being edited, so the displayed UpgradeUrl changes only after a successful
        /// save.
        /// </summary>
        public string EditingUpgradeUrl
        {
            get { return editingUpgradeUrl; }
            set
            {
                if (editingUpgradeUrl != value)
                {
                    editingUpgradeUrl = value;
                    this.RaisePropertyChanged(() => EditingUpgradeUrl);
                }
            }
        }

        private string editingUpgradeUrl;

        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                if (isEditing != value)
                {
                    isEditing = value;
                    this.RaisePropertyChanged(() => IsEditing);
                }
            }
        }
        private bool isEditing;
        #endregion
    }
}
