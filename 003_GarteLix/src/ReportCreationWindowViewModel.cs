/*
 * Backs the window that starts a new report from a ReportConfig. The constructor fills in broker
 * identity, statement choices, a preview image and a ten-year list, then wires three commands.
 * CreateReport checks the inputs and finds the hosting broker. It then starts Word, publishes an
 * AppParas record through ApplicationHelper.SetAppParas and creates a document from the cached
 * Word template, closing the dialog with DialogResult true. The two download commands first ask
 * for a target path with a save dialog that refuses files already opened, then copy the cached
 * Excel or Word template there.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using Word = NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System.Windows;
using System.Collections.Generic;
using IxlaLix.ReportSystem.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Diagnostics;

namespace GarteLix
{
    public class ReportCreationWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// 报表创建窗口
        /// </summary>
        private ReportCreationWindow view;

        /// <summary>
        /// 年份
        /// </summary>
        private int? selectedReportYear; 
        
        /// <summary>
        /// 报表日期
        /// </summary>
        private DateTime? reportDate;

        /// <summary>
        /// 序号
        /// </summary>
        private string sn;

        /// <summary>
        /// 证券代码
        /// </summary>
        private string symbolCode;

        /// <summary>
        /// 证券简称
        /// </summary>
        private string symbolName;

        /// <summary>
        /// 所选的财务报表
        /// </summary>
        private IxlaLix.ReportSystem.Common.ConditionItem selectedFinacialStatement;

        /// <summary>
        /// 创建报表命令
        /// </summary>
        public RelayCommand CreateReportCommand { get; private set; }

        /// <summary>
        /// 下载模板命令
        /// </summary>
        public RelayCommand DownloadXlsxTemplateCommand { get; private set; }

        /// <summary>
        /// 下载Word模板命令
        /// </summary>
        public RelayCommand DownloadWordTemplateCommand { get; private set; }

        /// <summary>
        /// 报告类型配置
        /// </summary>
        public ReportConfig Config { get; private set; }

        /// <summary>
        /// 当前用户
        /// </summary>
        public UserInfo CurrentUser { get; private set; }

        /// <summary>
        /// Builds a display label from the config. An XBRL financial report gives "XBRL | 财报", and
        /// a non-XBRL report of a type other than the two checked gives just "常规". It returns null
        /// when there is no config.
        /// </summary>
        public string Tags
        {
            get
            {
                if (this.Config == null)
                    return null;

                List<string> tags = new List<string>();
                
                //XBRL
                if(this.Config.IsXBRL)
                    tags.Add("XBRL");
                else //常规
                    tags.Add("常规");

                //报告类型

                if (this.Config.Type == ReportType.FinancialReport)
                    tags.Add("财报");
                else if (this.Config.Type == ReportType.StatutoryInfoDislosure)
                    tags.Add("临时公告");


                return string.Join(" | ", tags);
            }
        }

        /// <summary>
        /// 默认的可选年份集合
        /// </summary>
        public List<int> ReportYears { get; private set; }

        /// <summary>
        /// 选择的报表年份
        /// </summary>
        public int? SelectedReportYear
        {
            get { return selectedReportYear; }
            set
            {
                // Notifies only on a real change. Assigning the same year, or null again, raises
                // no PropertyChanged, and the same pattern holds for every setter below.
                if (selectedReportYear != value)
                {
                    selectedReportYear = value;
                    RaisePropertyChanged(() => SelectedReportYear);
                }
            }
        }

        /// <summary>
        /// 报表日期
        /// </summary>
        public DateTime? ReportDate
        {
            get { return reportDate; }
            set
            {
                if (reportDate != value)
                {
                    reportDate = value;
                    RaisePropertyChanged(() => ReportDate);
                }
            }
        }

        /// <summary>
        /// 序号
        /// </summary>
        public string SN
        {
            get { return sn; }
            set
            {
                if (sn != value)
                {
                    sn = value;
                    RaisePropertyChanged(() => SN);
                }
            }
        }

        /// <summary>
        /// 证券代码
        /// </summary>
        public string SymbolCode
        {
            get { return symbolCode; }
            set
            {
                if (symbolCode != value)
                {
                    symbolCode = value;
                    RaisePropertyChanged(() => SymbolCode);
                }
            }
        }

        /// <summary>
        /// 证券简称
        /// </summary>
        public string SymbolName
        {
            get { return symbolName; }
            set
            {
                if (symbolName != value)
                {
                    symbolName = value;
                    RaisePropertyChanged(() => SymbolName);
                }
            }
        }

        /// <summary>
        /// 可供选择的财务报表
        /// </summary>
        public List<IxlaLix.ReportSystem.Common.ConditionItem> FinacialStatements { get; private set; }

        /// <summary>
        /// 所选的财务报表
        /// </summary>
        public IxlaLix.ReportSystem.Common.ConditionItem SelectedFinacialStatement
        {
            get { return selectedFinacialStatement; }
            set
            {
                if (selectedFinacialStatement != value)
                {
                    selectedFinacialStatement = value;
                    RaisePropertyChanged(() => SelectedFinacialStatement);
                }
            }
        }

        /// <summary>
        /// 模板快照
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage Snapshot { get; private set; }

        /// <summary>
        /// 是否有Word财务模板
        /// </summary>
        public bool HasWordFinancialTemplate
        {
            // True only when the config names a Word financial template. That is the same field
            // DownloadWordTemplate copies, not the WordTemplateFileName used by CreateReport.
            get
            {
                if (null == this.Config)
                    return false;

                if (string.IsNullOrEmpty(this.Config.WordFinancialTemplateFileName))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// config is dereferenced without a null check below, so a null config throws here. The
        /// view is kept for message-box ownership and for closing the dialog.
        /// </summary>
        public ReportCreationWindowViewModel(ReportCreationWindow view,ReportConfig config)
        {
            this.view = view;

            this.Config = config;
            this.CurrentUser = GlobalContext.Instance.UserInfo;

            // With no logged-in user, the symbol code and name keep their null defaults. A broker
            // gets its own symbol pre-filled, and every other user type starts blank.
            if (null != CurrentUser)
            {
                if (CurrentUser.UserType == UserType.Broker)
                {
                    this.SymbolCode = CurrentUser.SymbolCode;
                    this.SymbolName = CurrentUser.SymbolName;
                }
                else
                {
                    this.SymbolCode = null;
                    this.SymbolName = null;
                }
            }

            if (null != config.Conditions && config.Conditions.Count > 0)
            {
                // Only the first condition group supplies statement choices. With no conditions
                // the list stays null, and CreateReport then does not demand a statement.
                this.FinacialStatements = config.Conditions.First().Items;
            }

            //预览
            if (!string.IsNullOrEmpty(config.Preview))
            {
                string anUrl = config.Preview;

                if (!anUrl.StartsWith("http://"))
                    anUrl = "http://" + anUrl;

                string uri = string.Format("{0}?key=YOUR_PREVIEW_KEY", anUrl);
                this.Snapshot = new System.Windows.Media.Imaging.BitmapImage(new Uri(uri));
            }

            //可选年份
            List<int> years = new List<int>();
            int thisYear = DateTime.Now.Year;
            // i runs from -5 to 4, giving ten years. For a current year of 2025 the list is 2020
            // through 2029, with the current year in sixth place.
            for (int i = -5; i < 5; i++)
            {
                years.Add(thisYear + i);
            }
            this.ReportYears = years;

            InitCommands();
        }

        /// <summary>
        /// 初始化各命令
        /// </summary>
        private void InitCommands()
        {
            // No CanExecute predicate is supplied, so all three commands stay enabled and each
            // method does its own validation.
            CreateReportCommand = new RelayCommand(CreateReport);
            DownloadXlsxTemplateCommand = new RelayCommand(DownloadXlsxTemplate);
            DownloadWordTemplateCommand = new RelayCommand(DownloadWordTemplate);
        }

        /// <summary>
        /// 执行创建报表
        /// </summary>
        private void CreateReport()
        {
            //如果当前是券商，但是没有登录
            if (GlobalContext.Instance.LoginStatus == LoginStatus.NotLoggedIn)
            {
                MessageBox.Show(view, "必须登录才能生成财务报表");
                return;
            }

            //承销商编码
            string hostingBrokerID = null;
            // HostingBrokerId is nullable. Its value is turned into a string because the broker
            // lookup compares it against BrokerId as a string, and a null ID matches only a broker
            // whose BrokerId is null.
            if (null != GlobalContext.Instance.UserInfo.HostingBrokerId)
            {
                hostingBrokerID = GlobalContext.Instance.UserInfo.HostingBrokerId.Value.ToString();
            }
            //查找承销商信息
            BrokerInfoRepository brokerRepo = new BrokerInfoRepository();
            List<BrokerInfo> brokers = null;
            // The repository read is done while holding BrokerInfoRepository.SyncRoot, the shared
            // lock object that repository exposes.
            lock (BrokerInfoRepository.SyncRoot)
            {
                brokers = brokerRepo.GetAllBrokerInfos();

            }
            // An empty BrokerInfo is the fallback. The broker fields copied into AppParas then
            // come from its defaults rather than throwing when no hosting broker is found.
            BrokerInfo broker = new BrokerInfo();

            if (null != brokers)
            {
                BrokerInfo hostingBroker = brokers.FirstOrDefault(b => b.BrokerId == hostingBrokerID);
                if (null != hostingBroker)
                    broker = hostingBroker;
            }

            //检查证券代码
            if (!string.IsNullOrEmpty(this.SymbolCode) && !Regex.IsMatch(this.SymbolCode.Trim(),@"^[0-9]{6}$"))
            {
                MessageBox.Show(view, "证券代码格式不正确");
                return;
            }

            //检测报表日期
            if (null == this.ReportDate)
            {
                MessageBox.Show(view, "请选择报表日期");
                return;
            }

            //检测查询年份
            string reportFinacialStatement = null;
            // Only financial reports require a year. They also require a statement type, and only
            // when the choice list is non-empty.
            if(this.Config.Type == ReportType.FinancialReport)
            {
                if (null == this.SelectedReportYear)
                {
                    MessageBox.Show(view, "请选择年份");
                    return;
                }

                if (null != this.FinacialStatements && FinacialStatements.Count > 0 && null == this.SelectedFinacialStatement)
                {
                    MessageBox.Show(view, "请选择财务报表类型");
                    return;
                }
                if (null != this.SelectedFinacialStatement)
                    reportFinacialStatement = this.SelectedFinacialStatement.Value;
            }


            //获取Word模板
            string wordTemplateFile = this.Config.WordTemplateFileName;
            if (string.IsNullOrEmpty(wordTemplateFile))
            {
                GarteLix.App.LogHelper?.LogWarnMsg("该表未设置Word模板，{0}", this.Config.Code);
                MessageBox.Show(view, "该报表配置了Word模板文件，请与管理员联系");

                return;
            }

            string fileWordTemplateSrc = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CachedResource", wordTemplateFile);
            if (!System.IO.File.Exists(fileWordTemplateSrc))
            {
                GarteLix.App.LogHelper?.LogWarnMsg("未找到Word模板文件，{0}，{1}", this.Config.Code, fileWordTemplateSrc);
                MessageBox.Show(view, "报表配置的Word模板在本地没有找到，请与管理员联系");

                return;
            }


            //申请提升安全性
            WinHelper.SetWordAccessVBOM();

            Word.Application wordApp = null;

            try
            {
                // An exception and a null result from StartupWord are handled the same way: log,
                // show the same message, and return with nothing published.
                wordApp = WordHelper.StartupWord(true);
            }
            catch (Exception exp)
            {
                GarteLix.App.LogHelper?.LogErrMsg(exp, "创建Word实例时，发生异常");
                MessageBox.Show(view, Strings.ErrorMsgOfCreatingWordInstanceFailed, Strings.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Information);

                return;
            }

            if (null == wordApp)
            {
                GarteLix.App.LogHelper?.LogErrMsg("创建不了Word实例");
                MessageBox.Show(view, Strings.ErrorMsgOfCreatingWordInstanceFailed, Strings.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Information);

                return;
            }

            wordApp.Visible = true;

            string  reportTemplate = "";
            // Safe to unwrap because a null ReportDate returned earlier with a prompt.
            DateTime reportDate = this.ReportDate.Value;

            //打开Word文档
            AppParas para = null;
            // The financial branch also carries the year, statement type and an empty
            // ReportTemplate. The other branch leaves those unset. Both take the symbol from the
            // backing fields, as entered and untrimmed.
            if (this.Config.Type == ReportType.FinancialReport)
            {
                para = new IxlaLix.ReportSystem.Common.AppParas
                {
                    OpType = OperationType.Add,
                    SymbolCode = symbolCode,
                    SymbolName = symbolName,
                    ReportCode = this.Config.Code,
                    ReportDate = reportDate,
                    ReportTemplate = reportTemplate,
                    FinacialStatement = reportFinacialStatement,
                    HostingBrokerId = hostingBrokerID,
                    HostingBrokerFullName = broker.BrokerFullName,
                    HostingBrokerShortName = broker.BrokerSimpleName,
                    HostingBrokerCode = broker.BrokerCode,
                    ReportYear = this.SelectedReportYear.Value,
                    SN = this.SN
                };
            }
            else
            {
                para = new IxlaLix.ReportSystem.Common.AppParas
                {
                    OpType = OperationType.Add,
                    SymbolCode = symbolCode,
                    ReportDate = reportDate,
                    SymbolName = symbolName,
                    ReportCode = this.Config.Code,
                    HostingBrokerId = hostingBrokerID,
                    HostingBrokerCode = broker.BrokerCode,
                    HostingBrokerShortName = broker.BrokerSimpleName,
                    HostingBrokerFullName = broker.BrokerFullName,
                    SN = this.SN
                };
            }

            // Records the ID of every process named WINWORD at this moment, after StartupWord has
            // returned. The list travels inside the published parameters.
            para.WordAppProcessIds = new List<int>();
            Process[] wordProcessesBefore = Process.GetProcessesByName("WINWORD");
            foreach(Process process in wordProcessesBefore)
            {
                para.WordAppProcessIds.Add(process.Id);
            }
            // Parameters are published before Documents.Add, so they are already in place when the
            // new document is created from the template.
            IxlaLix.ReportSystem.Common.ApplicationHelper.SetAppParas(para);

            try
            {
                // A failure to maximize Word is ignored, so it cannot block report creation. The
                // main window is then minimized to leave Word in front.
                wordApp.WindowState = WdWindowState.wdWindowStateMaximize;
            }
            catch  { }
            Application.Current.MainWindow.WindowState = System.Windows.WindowState.Minimized;
            try
            {
                // Documents.Add with a template path creates a new document based on that template
                // rather than opening the template file itself.
                wordApp.Documents.Add(fileWordTemplateSrc);

                // The dialog closes only when Word reports at least one window. Otherwise it stays
                // open while the main window remains minimized.
                if (wordApp.Windows.Count >= 1)
                {
                    // The window wrapper is disposed after activation so its COM reference is
                    // released right away.
                    using (var activeWindow = wordApp.ActiveWindow)
                    {
                        if (activeWindow != null)
                        {
                            activeWindow.Activate();
                        }
                    }

                    // Setting DialogResult tells the caller of ShowDialog that a report was
                    // started. Close is then called explicitly.
                    this.view.DialogResult = true;
                    this.view.Close();
                }

            }
            catch (Exception exp)
            {
                // Failures while creating the document are only logged at debug level. The user
                // sees no message and the dialog stays open.
                GarteLix.App.LogHelper?.LogDebugMsg(exp, "应用编辑器启动Word失败");
            }
        }

        /// <summary>
        /// 下载Excel模板
        /// </summary>
        private void DownloadXlsxTemplate()
        {
            // The target path is asked for first. Cancelling returns at once, and a missing Excel
            // template is reported only after a path was chosen.
            string filepath = SelectFileToExport();
            if (string.IsNullOrEmpty(filepath))
                return;

            if (string.IsNullOrEmpty(this.Config.XlsxTemplateFileName))
            {
                MessageBox.Show(this.view, "该报表未配置Excel模板");
                return;
            }

            // The Excel template lives under the program location's CachedResource folder, found
            // through ApplicationHelper.GetProgramLocation rather than the AppDomain base
            // directory.
            string fileXlsxTemplateSrc = System.IO.Path.Combine(ApplicationHelper.GetProgramLocation(), "CachedResource", this.Config.XlsxTemplateFileName);
            if (!File.Exists(fileXlsxTemplateSrc))
            {
                MessageBox.Show(this.view, "在缓存目录中，没有找到相应的模板文件");
                return;
            }

            try
            {
                // Overwrite is allowed because the save dialog already confirmed replacing any
                // existing file. Copy errors such as access denied are logged and their message is
                // shown.
                File.Copy(fileXlsxTemplateSrc, filepath,true);
            }catch(Exception exp)
            {
                App.LogHelper.LogErrMsg(exp, "导出Excel模板时，发生错误");
                MessageBox.Show(this.view, exp.Message);

            }
          
        }

        /// <summary>
        /// 选择要导出的目录
        /// </summary>
        /// <returns></returns>
        private string SelectFileToExport()
        {
            var dlg = new System.Windows.Forms.SaveFileDialog();

            dlg.AddExtension = true;
            // The suggested name is "报表导出_" plus the config name, with .xlsx added when the user
            // types no extension.
            dlg.FileName = "报表导出_" + Config.Name;
            dlg.DefaultExt = ".xlsx";
            dlg.OverwritePrompt = true;
            dlg.CheckFileExists = false;
            dlg.OverwritePrompt = true;
            dlg.Filter = "Excel电子表格文件(*.xlsx)|*.xlsx";

            // Keeps reopening the dialog until the chosen path is new or not in use. Cancelling at
            // any point returns null, which the callers treat as "do nothing".
            while (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = dlg.FileName;
                // An existing file is accepted only when WinAPI.IsFileOpened reports it is not
                // opened, so File.Copy never targets a file another program holds.
                if(!File.Exists(path) || !WinAPI.IsFileOpened(path))
                    return path;
                MessageBox.Show(view, "指定的文件已经被打开！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return null;
        }

        /// <summary>
        /// 下载Word模板
        /// </summary>
        private void DownloadWordTemplate()
        {
            // Uses the same ask-first-then-check order as the Excel download. The source, however,
            // is the Word financial template, the one HasWordFinancialTemplate reports on.
            string filepath = SelectFileToExportWord();
            if (string.IsNullOrEmpty(filepath))
                return;

            if (string.IsNullOrEmpty(this.Config.WordFinancialTemplateFileName))
            {
                MessageBox.Show(this.view, "该报表未配置Word财务表格模板");
                return;
            }

            // Resolved under the program location's CachedResource folder, like the Excel
            // template, and it must already be present there.
            string fileWordTemplateSrc = System.IO.Path.Combine(ApplicationHelper.GetProgramLocation(), "CachedResource", this.Config.WordFinancialTemplateFileName);
            if (!File.Exists(fileWordTemplateSrc))
            {
                MessageBox.Show(this.view, "在缓存目录中，没有找到相应的模板文件");
                return;
            }

            try
            {
                // Overwrites the chosen target. Any I/O failure is logged and its message is shown
                // to the user without retrying.
                File.Copy(fileWordTemplateSrc, filepath, true);
            }catch(Exception exp)
            {
                App.LogHelper.LogErrMsg(exp, "导出Word模板时，发生异常");
                MessageBox.Show(this.view, exp.Message);
            }
        }

        /// <summary>
        /// 选择要导出的目录
        /// </summary>
        /// <returns></returns>
        private string SelectFileToExportWord()
        {
            var dlg = new System.Windows.Forms.SaveFileDialog();

            dlg.AddExtension = true;
            // Same dialog as the Excel one, but it suggests "Word格式报表导出_" plus the config name and
            // filters to .docx.
            dlg.FileName = "Word格式报表导出_" + Config.Name;
            dlg.DefaultExt = ".docx";
            dlg.OverwritePrompt = true;
            dlg.CheckFileExists = false;
            dlg.OverwritePrompt = true;
            dlg.Filter = "Word文档(*.docx)|*.docx";

            // Repeats until the user picks a path that is free to write, or cancels, which yields
            // null.
            while (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = dlg.FileName;
                if (!File.Exists(path) || !WinAPI.IsFileOpened(path))
                    return path;
                MessageBox.Show(view, "指定的文件已经被打开！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return null;
        }
    }
}
