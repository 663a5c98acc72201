/*
 * Shows the recent-files list of Word reports and the commands that act on it: creating, opening,
 * deleting, importing and combining reports. LoadRecords reads history entries from
 * FileInfoRepository, filters them, wraps each one in a FileHistoryModel and replaces
 * ReportRecords. A background thread then opens each file to read its embedded XBRL data and
 * matching ReportConfig, and pushes the results back onto the models on the UI thread. Parsed
 * results sit in a static cache keyed by path and are checked against the file's write time and
 * size. A hook on the main window's message loop reloads the list, or brings the Word instance
 * opened by OpenWordDoc to the front.
 */
using IxlaLix.ReportSystem.Common;
using IxlaLix.ReportSystem.WordAddinCommon;
using DocumentFormat.OpenXml.Packaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Log4cb;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using WordApplication = NetOffice.WordApi.Application;

namespace GarteLix
{
    public class ReportPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Cached result of parsing one report file. LastModifyTime and Size record the file's
        /// state when it was parsed, so GetExtInfo can tell whether the entry is still valid.
        /// </summary>
        class ReportInfo
        {
            public string Path { get; set; }
            public DateTime LastModifyTime { get; set; }
            public long Size { get; set; }
            public XbrlInfo XbrlInfo { get; set; }
            public ReportConfig Config { get; set; }
        }

        /// <summary>
        /// Static, so parsed results are shared by every instance of this view model and last for
        /// the whole process. It is written from the background reader thread and the UI thread,
        /// hence the concurrent dictionary.
        /// </summary>
        static ConcurrentDictionary<string, ReportInfo> ReportInfoCache = new ConcurrentDictionary<string, ReportInfo>();

        /// <summary>
        /// The page this model drives; its Dispatcher marshals work to the UI thread and its
        /// NavigationService switches pages.
        /// </summary>
        ReportPage view;

        ObservableCollection<FileHistoryModel> reportRecords;
        public RelayCommand CreateNewReportCommand { get; private set; }
        public RelayCommand DeleteRecordsCommand { get; private set; }
        public RelayCommand ConvertXbrlToWordCommand { get; private set; }
        public RelayCommand CombineWordCommand { get; private set; }
        public RelayCommand ParseCleanDocCommand { get; private set; }
        public RelayCommand OpenReportCommand { get; private set; }
        public RelayCommand<FileHistoryModel> OpenFileCommand { get; private set; }
        public RelayCommand<FileHistoryModel> OpenFolderCommand { get; private set; }
        public RelayCommand<FileHistoryModel> ShowBackupCommand { get; private set; }

        public ObservableCollection<FileHistoryModel> ReportRecords
        {
            get { return reportRecords; }
            set
            {
                // Returning on the same instance avoids subscribing the handler twice to each
                // item.
                if (reportRecords == value)
                {
                    return;
                }

                // Handlers move from the old items to the new ones, so a change to any item's
                // Selected refreshes DeleteRecordsCommand and dropped items stop calling back.
                if (reportRecords != null)
                {
                    foreach (var r in reportRecords)
                    {
                        r.PropertyChanged -= R_PropertyChanged;
                    }
                }

                reportRecords = value;

                if (reportRecords != null)
                {
                    foreach (var r in reportRecords)
                    {
                        r.PropertyChanged += R_PropertyChanged;
                    }
                }

                RaisePropertyChanged(() => ReportRecords);
            }
        }

        public UserInfo CurrentUser
        {
            get { return GlobalContext.Instance.UserInfo; }
        }


        /// <summary>
        /// 当前过滤条件
        /// </summary>
        string filter;

        /// <summary>
        /// Setting a different value reloads the whole list from the repository instead of
        /// filtering the current collection; no property-changed notification is raised for Filter
        /// itself.
        /// </summary>
        public string Filter
        {
            get { return filter; }
            set
            {
                if (filter == value)
                {
                    return;
                }

                filter = value;
                LoadRecords();
            }
        }

        void R_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Selected")
            {
                DeleteRecordsCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// InitCommands must run before LoadRecords, because assigning ReportRecords can reach
        /// R_PropertyChanged, which uses DeleteRecordsCommand. Listen needs the main window's
        /// handle to install its hook.
        /// </summary>
        public ReportPageViewModel(ReportPage view)
        {
            this.view = view;
            InitCommands();
            LoadRecords();
            Listen();

            Messenger.Default.Register<LoginStatusChangedMessage>(this, OnLoginStatusChanged);
        }

        void OnLoginStatusChanged(LoginStatusChangedMessage msg)
        {
            RaisePropertyChanged(() => CurrentUser);
        }

        private void InitCommands()
        {
            CreateNewReportCommand = new RelayCommand(CreateNewReport);
            DeleteRecordsCommand = new RelayCommand(DeleteRecords, CanDeleteRecords);
            ConvertXbrlToWordCommand = new RelayCommand(ConvertXbrlToWord);
            CombineWordCommand = new RelayCommand(CombineWord);
            OpenReportCommand = new RelayCommand(OpenReport);
            OpenFileCommand = new RelayCommand<FileHistoryModel>(OpenFile);
            OpenFolderCommand = new RelayCommand<FileHistoryModel>(OpenFolder);
            ShowBackupCommand = new RelayCommand<FileHistoryModel>(ShowBackup);

            ParseCleanDocCommand = new RelayCommand(ParseCleanDoc);
        }

        private void Listen()
        {
            WindowInteropHelper wih = new WindowInteropHelper(Application.Current.MainWindow);
            HwndSource source = HwndSource.FromHwnd(wih.Handle);
            // When no HwndSource exists for the main window's handle, no hook is installed and
            // only a debug message is logged, so the two custom messages are then ignored.
            if (source != null)
            {
                source.AddHook(new HwndSourceHook(MainWindowProc));
            }
            else
            {
                App.LogHelper.LogDebugMsg("启动监听插件消息未找到HwndSource");
            }
        }


        /// <summary>
        /// Handles only messages 0xC001 and 0xC002 and marks them handled; every other message
        /// passes through with handled left false. The return value is always IntPtr.Zero.
        /// </summary>
        IntPtr MainWindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0xC001:
                    // Waits half a second before reloading, which blocks this thread for that
                    // time.
                    System.Threading.Thread.Sleep(500);
                    LoadRecords();
                    handled = true;
                    break;
                case 0xC002:
                    // currentApp is set only by OpenWordDoc, so this does nothing until a document
                    // has been opened from this page. Any exception from the Word window calls is
                    // swallowed.
                    if (currentApp != null)
                    {
                        view.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                Application.Current.MainWindow.WindowState = WindowState.Minimized;
                                var hwnd2 = currentApp.ActiveWindow.Hwnd;
                                WinAPI.SetTopmost(new IntPtr(hwnd2));
                            }
                            catch (Exception)
                            {

                            }
                        }));
                    }
                    handled = true;
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Word instance started by the most recent OpenWordDoc call; MainWindowProc reads it to
        /// bring Word's active window to the top.
        /// </summary>
        static WordApplication currentApp;


        private void LoadRecords()
        {
            try
            {
                var repo = new FileInfoRepository();
                repo.Clean();

                // Requests the history with bounds 0 and int.MaxValue, then narrows it by Filter.
                List<FileHistory> records = repo.Get(0, int.MaxValue);

                records = FilterRecords(records);
                var collection = new ObservableCollection<FileHistoryModel>();

                foreach (var record in records)
                {
                    var model = new FileHistoryModel(record);
                    collection.Add(model);
                }
                // Assigning through the property attaches the Selected handlers and notifies the
                // view.
                ReportRecords = collection;


                // Starts the slow per-file parsing only after the list is shown, so the grid first
                // appears with the data stored in the repository.
                ReadFileExtInfoAsync();


            }
            catch (Exception ex)
            {
                // On any failure the page shows an empty list instead of keeping stale rows.
                ReportRecords = new ObservableCollection<FileHistoryModel>();

                App.LogHelper.LogErrMsg(ex, "加载最近编辑文件列表失败");
            }
        }

        List<FileHistory> FilterRecords(List<FileHistory> records)
        {
            // An empty filter, or a null list, is returned unchanged.
            if (string.IsNullOrEmpty(Filter))
            {
                return records;
            }

            if (records == null)
            {
                return records;
            }

            var newRecords = records.Where(r => MatchFilter(r)).ToList();

            return newRecords;
        }

        bool MatchFilter(FileHistory file)
        {
            // Records without XbrlInfo never match a non-empty filter.
            if (file.XbrlInfo == null)
            {
                return false;
            }

            // When both code and name are empty, the file is parsed (through the cache) and the
            // values are written into the record's own XbrlInfo, so the checks below can use them.
            if (string.IsNullOrEmpty(file.XbrlInfo.SymbolCode) && string.IsNullOrEmpty(file.XbrlInfo.SymbolName))
            {
                //try to read
                if (File.Exists(file.FileFullPath))
                {
                    XbrlInfo xbrlInfo;
                    ReportConfig reportConfig;

                    GetExtInfo(file.FileFullPath, out xbrlInfo, out reportConfig);
                    if (xbrlInfo != null)
                    {
                        file.XbrlInfo.ReportCode = xbrlInfo.ReportCode;
                        file.XbrlInfo.ReportDate = xbrlInfo.GongGaoRiQi;
                        file.XbrlInfo.ReportYear = xbrlInfo.ReportYear;
                        file.XbrlInfo.SN = xbrlInfo.GongGaoBianHao;
                        file.XbrlInfo.SymbolCode = xbrlInfo.ZhengQuanDaiMa;
                        file.XbrlInfo.SymbolName = xbrlInfo.ZhengQuanJianChen;
                    }


                }
            }

            // Asterisks are stripped for the plain substring test, which is case-sensitive: the
            // filter "*600" becomes "600" and matches a SymbolCode of "600519".
            var f = filter.Replace("*", "");

            if ((file.XbrlInfo.SymbolCode != null && file.XbrlInfo.SymbolCode.Contains(f)) ||
                (file.XbrlInfo.SymbolName != null && file.XbrlInfo.SymbolName.Contains(f)))
            {
                return true;
            }

            // Fallback test: SymbolName is passed through EcanConvertToCh.convertCh, and the
            // lowercased result is searched for the lowercased filter. Asterisks are not removed
            // for this test.
            if (file.XbrlInfo.SymbolName != null)
            {
                var name = EcanConvertToCh.convertCh(file.XbrlInfo.SymbolName).ToLower();
                return (name.ToLower().Contains(filter.ToLower()));
            }
            return false;
        }

        /// <summary>
        /// Each call starts a new thread, so reloading the list several times in a row can leave
        /// several readers running at once. They share the cache.
        /// </summary>
        private void ReadFileExtInfoAsync()
        {
            ThreadStart threadStart = new ThreadStart(ReadAllFileExtInfo);
            Thread thread = new Thread(threadStart);
            thread.Start();
        }

        private void ReadAllFileExtInfo()
        {
            // Copies the list on the UI thread, so the loop below iterates a snapshot while the UI
            // may still add or remove rows.
            var records = (List<FileHistoryModel>)view.Dispatcher.Invoke(new Func<List<FileHistoryModel>>(() => ReportRecords.ToList()));
            foreach (var file in records)
            {
                // Per-file try/catch: one unreadable file is logged and the remaining files are
                // still processed.
                try
                {
                    if (File.Exists(file.FileName))
                    {
                        ReadFileExtInfo(file);
                    }
                }
                catch (Exception ex)
                {
                    App.LogHelper.LogErrMsg(ex);
                }
            }
        }

        private void ReadFileExtInfo(FileHistoryModel file)
        {
            XbrlInfo xbrlInfo;
            ReportConfig reportConfig;


            // The parse runs on the calling background thread, and ProcessTimer logs how long each
            // file takes.
            using (var timer = new ProcessTimer(App.LogHelper, string.Format("ReadFileExtInfo：{0}", file.FileName), 0))
            {
                GetExtInfo(file.FileName, out xbrlInfo, out reportConfig);
            }

            // Model properties are bound to the UI, so they are updated through the Dispatcher.
            view.Dispatcher.Invoke(new Action(() =>
            {
                if (xbrlInfo != null)
                {
                    file.SN = xbrlInfo.GongGaoBianHao;
                    file.ReportDate = xbrlInfo.GongGaoRiQi;

                    // A ReportYear of 0 means no year was found, so the year part of GongGaoRiQi
                    // is used instead.
                    if (xbrlInfo.ReportYear != 0)
                    {
                        file.Year = xbrlInfo.ReportYear;
                    }
                    else
                    {
                        file.Year = xbrlInfo.GongGaoRiQi.Year;
                    }

                    file.SymbolCode = xbrlInfo.ZhengQuanDaiMa;
                    file.SymbolName = xbrlInfo.ZhengQuanJianChen;
                }

                // ReportConfig comes back null when the file has no Template property, no XBRL
                // part, or no config whose template name matches. In those cases ReportType and
                // IsXbrl keep their earlier values.
                if (reportConfig != null)
                {
                    file.ReportType = reportConfig.Name;
                    file.IsXbrl = reportConfig.IsXBRL;
                }
            }));
        }

        /// <summary>
        /// Returns cached parse results for a path. The value argument of GetOrAdd is built before
        /// the call, so the file is read each time, but an existing entry is kept. If the file's
        /// current write time or length differs from the entry's, the entry is evicted and rebuilt.
        /// For example, a report saved again after it was first listed gets a new LastWriteTime and
        /// is parsed again.
        /// </summary>
        private void GetExtInfo(string file, out XbrlInfo xbrlInfo, out ReportConfig reportConfig)
        {
            ReportInfo info = ReportInfoCache.GetOrAdd(file, GetReportInfo(file));
            FileInfo fileInfo = new FileInfo(file);

            App.LogHelper.LogDebugMsg("item path:{0}, modify time:{1}, size:{2}", file, fileInfo.LastWriteTime, fileInfo.Length);

            if (fileInfo.LastWriteTime != info.LastModifyTime || fileInfo.Length != info.Size)
            {
                App.LogHelper.LogDebugMsg("Remove item from cache:{0}", file);
                ReportInfoCache.TryRemove(file, out info);
                // Exceptions from opening the FileStream (missing or locked file) are not caught
                // here and reach the caller.
                info = ReportInfoCache.GetOrAdd(file, GetReportInfo(file));
            }

            xbrlInfo = info.XbrlInfo;
            reportConfig = info.Config;
        }

        /// <summary>
        /// Parses a .docx without Word. It reads the Template value from the extended file
        /// properties and the text of the custom XML part whose schema reference uri equals
        /// XbrlInfo.SchemNamespace. From these it picks the ReportConfig. Parse errors are logged
        /// and yield a ReportInfo with null XbrlInfo and Config, which stays cached until the file
        /// changes.
        /// </summary>
        private ReportInfo GetReportInfo(string file)
        {
            XbrlInfo xbrlInfo = null;
            ReportConfig reportConfig = null;
            string xbrlNmlStr = null;
            string fileName = null;
            ReportInfo ret = new ReportInfo { Path = file };


            // FileShare.ReadWrite lets the file be read while another process holds it open for
            // writing, such as Word with the document open.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                ret.Size = stream.Length;

                try
                {
                    // Write time and size are stored before parsing, so a failed parse is cached
                    // against the file's current state.
                    ret.LastModifyTime = new FileInfo(file).LastWriteTime;
                    var doc = WordprocessingDocument.Open(stream, false);

                    foreach (var el in doc.ExtendedFilePropertiesPart.Properties)
                    {
                        if (el.LocalName == "Template")
                        {
                            fileName = el.InnerText;
                            break;
                        }
                    }


                    var parts = doc.MainDocumentPart.CustomXmlParts.ToList();
                    foreach (var part in parts)
                    {
                        foreach (var el in part.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                        {
                            if (el.HasAttributes)
                            {
                                foreach (var attr in el.GetAttributes())
                                {
                                    // Every part and schema reference is scanned with no early
                                    // exit, so if several parts match, the last one read wins.
                                    if (attr.LocalName == "uri" && attr.Value == XbrlInfo.SchemNamespace)
                                    {
                                        var sr = new StreamReader(part.GetStream(), true);
                                        xbrlNmlStr = sr.ReadToEnd();
                                    }
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(xbrlNmlStr))
                    {
                        xbrlInfo = new XbrlInfo(xbrlNmlStr);
                    }

                    // A config is looked up only when both the XBRL data and the Template property
                    // are present. A Template value inside the XBRL data overrides the document
                    // property.
                    if (xbrlInfo != null && fileName != null)
                    {
                        if (!string.IsNullOrEmpty(xbrlInfo.Template))
                        {
                            fileName = xbrlInfo.Template;
                        }

                        var templateFileName = Path.GetFileNameWithoutExtension(fileName);

                        var configs = Configuration.GetReportConfigsByCode(xbrlInfo.ReportCode);

                        // Matches on file name without extension, ignoring case, among the configs
                        // for this ReportCode: a template "Annual.dotx" matches a config whose
                        // WordTemplateFileName is "annual.DOTX". The first match is taken, and
                        // null is returned if none matches.
                        reportConfig = configs.FirstOrDefault(c => string.Equals(Path.GetFileNameWithoutExtension(c.WordTemplateFileName), templateFileName, StringComparison.OrdinalIgnoreCase));
                    }
                }
                catch (Exception ex)
                {
                    App.LogHelper.LogErrMsg(ex);
                }
            }
            ret.XbrlInfo = xbrlInfo;
            ret.Config = reportConfig;

            return ret;
        }

        private void CreateNewReport()
        {
            view.NavigationService.Navigate(new Uri("ReportCreationPage.xaml", UriKind.Relative));
        }

        private void DeleteRecords()
        {
            var confirm = new ConfirmDeleteReportRecords();

            if (confirm.ShowDialog() == true)
            {
                try
                {
                    var dao = new FileInfoRepository();
                    // ToList takes a snapshot, because removing items from ReportRecords while
                    // enumerating it directly would throw.
                    var selectedRecords = ReportRecords.Where(r => r.Selected).ToList();

                    foreach (var r in selectedRecords)
                    {
                        // Deleting the file from disk is optional and has its own catch, so a file
                        // that can't be deleted still has its history record removed.
                        if (confirm.DeleteFile == true)
                        {
                            try
                            {
                                if (File.Exists(r.FileName))
                                {
                                    File.Delete(r.FileName);
                                }
                            }
                            catch (Exception ex)
                            {
                                App.LogHelper.LogErrMsg(ex);
                            }

                        }

                        dao.Delete(r.FileName);
                        // Detaching the handler before removal keeps the removed model from
                        // calling back into this view model.
                        r.PropertyChanged -= R_PropertyChanged;
                        ReportRecords.Remove(r);
                    }
                }
                catch (Exception ex)
                {
                    // A repository failure stops the loop; records handled before it stay removed.
                    App.LogHelper.LogErrMsg(ex);
                }
            }
        }

        private bool CanDeleteRecords()
        {
            // ReportRecords is still null when the command is created in InitCommands, before the
            // first load.
            if (ReportRecords == null)
            {
                return false;
            }
            return ReportRecords.Any(r => r.Selected);
        }

        private void CombineWord()
        {
            view.NavigationService.Navigate(new Uri("CombineReportsPage.xaml", UriKind.Relative));
        }

        private void ConvertXbrlToWord()
        {
            var xbrlInstanceFileFullPath = SelectXbrlInstanceFileToImport();
            // File.Exists returns false for null, so cancelling the file dialog simply returns.
            if (!File.Exists(xbrlInstanceFileFullPath))
            {
                return;
            }

            // The import runs on a thread-pool task; this method returns without waiting for it.
            Task task = new Task(() =>
            {
                XbrlImport.ImportXbrl(xbrlInstanceFileFullPath, null);
            });
            task.Start();
        }
        /// <summary>
        /// 解析清理文档
        /// </summary>
        private void ParseCleanDoc()
        {
            var parse = new ParseCleanDoc();
            parse.ShowDialog();
        }
        private static string SelectXbrlInstanceFileToImport()
        {
            using (var ofd = new System.Windows.Forms.OpenFileDialog())
            {
                // The file-type filter comes from application settings; null is returned when the
                // dialog is not confirmed.
                ofd.Filter = Settings.Default.TemplateSelectFilter;
                ofd.Multiselect = false;
                ofd.CheckFileExists = true;

                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return ofd.FileName;
                }
            }
            return null;
        }

        /// <summary>
        /// 直接从文件系统打开Word文件
        /// </summary>
        private void OpenReport()
        {
            var ofd = new System.Windows.Forms.OpenFileDialog();
            //配置打开文件对话框
            ofd.Multiselect = false;
            ofd.CheckFileExists = true;
            // Lets the user pick any Word file from disk, bypassing the history list; the choice
            // goes through the same OpenWordDoc path.
            ofd.Filter = "Word文件(*.docx, *.doc, *.docm, *.dotx, *.dotm)|*.docx;*.doc;*.dotx;*.docm;*.doc";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string selectedFileName = ofd.FileName;
                OpenWordDoc(selectedFileName);
            }
        }

        private void OpenFile(FileHistoryModel record)
        {
            var fileName = record.FileName;

            OpenWordDoc(fileName);
        }




        /// <summary>
        /// Starts or gets a Word instance, keeps it in currentApp for MainWindowProc, and opens the
        /// document on a background task. Once the document is open, it minimizes this window and
        /// activates Word on the UI thread. The outer catch covers only the synchronous steps; the
        /// open itself happens later on the task.
        /// </summary>
        private static void OpenWordDoc(string fileName)
        {
            try
            {
                if (!File.Exists(fileName))
                {
                    System.Windows.MessageBox.Show(Application.Current.MainWindow, "文件不存在");
                    return;
                }

                WordApplication app = null;
                using (var timer = new ProcessTimer(App.LogHelper, "open doc", 0))
                {
                    app = WordHelper.StartupWord(true);
                    currentApp = app;
                }
                if (app != null)
                {
                    app.Visible = true;
                    // Alerts are turned off so Word doesn't raise prompts while the document
                    // opens.
                    app.DisplayAlerts = NetOffice.WordApi.Enums.WdAlertLevel.wdAlertsNone;

                    Task.Factory.StartNew(() =>
                    {
                        // Positional arguments follow Word's Documents.Open: no conversion prompt,
                        // not read-only, and added to Word's recent files.
                        app.Documents.Open(fileName, false, false, true);

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                Application.Current.MainWindow.WindowState = WindowState.Minimized;
                                // Errors while minimizing or activating are swallowed, so the open
                                // is not reported as failed.
                                currentApp.Activate();
                            }
                            catch (Exception)
                            {

                            }
                        }));
                    });

                }
                else
                {
                    if (App.LogHelper != null)
                    {
                        App.LogHelper.LogErrMsg("打开Word失败");
                    }
                    System.Windows.MessageBox.Show(Application.Current.MainWindow,
                       "打开Word失败",
                       "错误",
                       MessageBoxButton.OK,
                       MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                if (App.LogHelper != null)
                {
                    App.LogHelper.LogErrMsg(ex, "打开Word失败, {0}", fileName);
                }
                System.Windows.MessageBox.Show(Application.Current.MainWindow,
                   "打开Word失败. 文件可能被其他程序占用",
                   "错误",
                   MessageBoxButton.OK,
                   MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the folder that holds the report by handing the directory path to the shell. A
        /// missing folder is reported to the user instead.
        /// </summary>
        private void OpenFolder(FileHistoryModel record)
        {
            var filePath = Path.GetDirectoryName(record.FileName);

            if (Directory.Exists(filePath))
            {
                System.Diagnostics.Process.Start(filePath);
            }
            else
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, string.Format("文件夹\"{0}\"不存在", filePath));
            }
        }

        /// <summary>
        /// Shows the backup window for this record modally, passing its FileInfo.
        /// </summary>
        private void ShowBackup(FileHistoryModel record)
        {
            FileBackupInfoWindow w = new FileBackupInfoWindow(record.FileInfo);
            w.ShowDialog();
        }
    }
}
