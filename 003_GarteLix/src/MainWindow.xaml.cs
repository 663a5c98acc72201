/*
 * Merges a secondary Word report into a copy of a main report through a two-step wizard. The user
 * picks both .docx files through file dialogs, and every path that proceeds first runs
 * CheckFileAvailability. Step 2 and the auto merge also run CheckDocuments, which reads each
 * package's custom XML parts through GetExtInfo and requires the two reports to agree on report
 * code, security code, short name and year. GotoStep2 turns the main report's configured parts
 * into CombineOption rows, whose UseMain flags become the per-section choice. The merge itself
 * copies the main report to a new -Combined file, starts or attaches to Word, stores the operation
 * parameters with ApplicationHelper.SetAppParas and opens the copy, leaving the section work to
 * Word.
 */
using IxlaLix.ReportSystem.Common;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Diagnostics;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace GarteLix
{
    /// <summary>
    /// 执行报告合并的ViewModel
    /// </summary>
    public class CombineReportsViewModel : ViewModelBase
    {
        #region 构造函数

        /// <summary>
        /// Only the commands are built here. All other state keeps its defaults:
        /// SelectedCombineType is Auto, CurrentView is Step1 and CombineOptions is null until
        /// GotoStep2 fills it.
        /// </summary>
        public CombineReportsViewModel()
        {
            InitCommands();
        }

        #endregion

        #region 字段

        /// <summary>
        /// CheckDocuments reads mainDoc and subDoc directly rather than through the properties.
        /// Both hold the same value, so either can be used.
        /// </summary>
        private string mainDoc;
        private string subDoc;
        private CombineType selectedCombineType;
        /// <summary>
        /// Filled only by GotoStep2, with one row per configured part of the main report.
        /// </summary>
        private List<CombineOption> combineOptions;

        private View currentView;

        #endregion

        #region 声明属性

        /// <summary>
        /// Each setter here returns early on an equal value, so bindings are notified only on a
        /// real change.
        /// </summary>
        public string MainDoc
        {
            get { return mainDoc; }
            set
            {
                if (mainDoc == value)
                    return;
                mainDoc = value;
                RaisePropertyChanged(() => MainDoc);
            }
        }

        public string SubDoc
        {
            get { return subDoc; }
            set
            {
                if (subDoc == value)
                    return;
                subDoc = value;
                RaisePropertyChanged(() => SubDoc);
            }
        }

        public CombineType SelectedCombineType
        {
            get { return selectedCombineType; }
            set
            {
                if (selectedCombineType == value)
                    return;
                selectedCombineType = value;
                RaisePropertyChanged(() => SelectedCombineType);
            }
        }

        public List<CombineOption> CombineOptions
        {
            get { return combineOptions; }
            set
            {
                if (combineOptions == value)
                    return;
                combineOptions = value;
                RaisePropertyChanged(() => CombineOptions);
            }
        }

        /// <summary>
        /// Switching this value between Step1 and Step2 is how the wizard moves between its pages.
        /// </summary>
        public View CurrentView
        {
            get { return currentView; }
            set
            {
                if (currentView == value)
                    return;
                currentView = value;
                RaisePropertyChanged(() => CurrentView);
            }
        }


        #endregion

        #region 命令

        public RelayCommand SelectMainDocCommand { get; private set; }
        public RelayCommand SelectSubDocCommand { get; private set; }
        public RelayCommand GotoStep1Command { get; private set; }
        public RelayCommand GotoStep2Command { get; private set; }
        public RelayCommand CombineCommand { get; private set; }

        /// <summary>
        /// Each RelayCommand has no CanExecute predicate, so the buttons stay enabled and the
        /// handlers do their own validation.
        /// </summary>
        private void InitCommands()
        {
            GotoStep1Command = new RelayCommand(GotoStep1);
            GotoStep2Command = new RelayCommand(GotoStep2);
            SelectMainDocCommand = new RelayCommand(SelectMainDoc);
            SelectSubDocCommand = new RelayCommand(SelectSubDoc);
            CombineCommand = new RelayCommand(Combine);
        }

        #endregion

        #region 按钮事件

        /// <summary>
        /// 选择主报告
        /// </summary>
        private void SelectMainDoc()
        {
            // If the dialog is cancelled, MainDoc keeps its previous path.
            var fd = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "Word档案(*.docx)|*.docx"
            };
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                MainDoc = fd.FileName;
            }
        }

        /// <summary>
        /// 选择要插入的副报告
        /// </summary>
        private void SelectSubDoc()
        {
            var fd = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "Word档案(*.docx)|*.docx"
            };
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SubDoc = fd.FileName;
            }
        }

        /// <summary>
        /// Going back to step 1 leaves CombineOptions as they are, so the section choices made
        /// earlier persist.
        /// </summary>
        private void GotoStep1()
        {
            CurrentView = View.Step1;
        }

        private void GotoStep2()
        {
            // CheckDocuments is called with autoCombine false, so the main report must also carry
            // one of the two report codes allowed for section-level merging.
            if (!CheckFileAvailability())
                return;
            ReportConfig reportConfig;
            if (!CheckDocuments(out reportConfig, false))
            {
                return;
            }
            // The sections come from the main report's config, which a template that matches no
            // configured report leaves null.
            if (reportConfig == null)
            {
                MessageBox.Show(Application.Current.MainWindow, $@"未找到主报告模板对应的报告配置，无法按章节合并");
                return;
            }

            // When the config has no Parts, CombineOptions keeps whatever it held before, yet the
            // wizard still moves on to step 2.
            if (reportConfig.Parts != null)
            {
                // Each configured part becomes one row that defaults to the main report's content.
                // Rows follow the order of Parts, and that order later becomes the order of the
                // selection list.
                CombineOptions = (from p in reportConfig.Parts
                                  select new CombineOption
                                  {
                                      ParaName = p.Label,
                                      Index = p.Index,
                                      UseMain = true,
                                      UseSub = false
                                  }).ToList();
            }

            CurrentView = View.Step2;
        }

        #region 合并按钮点击
        /// <summary>
        /// 合并
        /// </summary>
        private void Combine()
        {
            // Auto is the enum's first value, so without a user selection the quick merge runs.
            if (SelectedCombineType == CombineType.Auto)
                AutoCombine();
            else
                CustomizedCombine();
        }

        /// <summary>
        /// Step1里的快速合并
        /// </summary>
        private void AutoCombine()
        {
            if (!CheckFileAvailability())
                return;
            ReportConfig reportConfig;
            if (!CheckDocuments(out reportConfig))
            {
                return;
            }
            // A null selection list means no per-section choices are passed on to Word.
            OpenWordDoc(null);
        }

        /// <summary>
        /// 自定义合并
        /// </summary>
        private void CustomizedCombine()
        {
            // Only the file checks run here. CheckDocuments ran in GotoStep2, which is the step
            // that built CombineOptions.
            if (!CheckFileAvailability())
                return;

            // Declared outside the try so the catch can log the target file name.
            string combinedFileName = null;
            try
            {
                combinedFileName = GetCombinedFileName(MainDoc);
                // Overwrite is allowed, but GetCombinedFileName already returned a name that did
                // not exist at the time of the check.
                File.Copy(MainDoc, combinedFileName, true);

                //尝试找到已经打开的Word，如果找不到就打开一个新的。
                NetOffice.WordApi.Application wordApp = null;
                using (new ProcessTimer(App.LogHelper, "打开Word", 0))
                {
                    // The timer wraps only the Word startup, so the logged duration covers
                    // starting or attaching to Word.
                    wordApp = WordHelper.StartupWord(true);
                }
                if (wordApp != null)
                {
                    // Minimizing this window and activating Word only bring Word forward. A
                    // failure here is swallowed and the merge goes on.
                    try
                    {
                        App.Current.MainWindow.WindowState = WindowState.Minimized;
                        wordApp.Activate();
                    }
                    catch { }

                    // One flag per row, in row order. For example, rows A, B, C with B switched to
                    // the secondary report give [true, false, true].
                    var userSelect = CombineOptions.Select(o => o.UseMain).ToList();
                    AppParas appPara = new AppParas { OpType = OperationType.FuzzyModeCombine, SubFilePath = SubDoc, CombineProof = userSelect};
                    appPara.WordAppProcessIds = new List<int>();
                    // Records the IDs of every WINWORD process running at this moment and hands
                    // them on with the other parameters.
                    Process[] processes = Process.GetProcessesByName("WINWORD");
                    foreach (Process process in processes)
                    {
                        appPara.WordAppProcessIds.Add(process.Id);
                    }
                    // The parameters are stored before the copy is opened, so they are already in
                    // place when Word receives the document.
                    ApplicationHelper.SetAppParas(appPara);
                    wordApp.Visible = true;
                    // Suppresses Word's alert dialogs while the combined copy is opened.
                    wordApp.DisplayAlerts = WdAlertLevel.wdAlertsNone;
                    // Opens the copy with ConfirmConversions false, ReadOnly false and
                    // AddToRecentFiles true.
                    wordApp.Documents.Open(combinedFileName, false, false, true);
                }
                else
                {
                    if (App.LogHelper != null)
                    {
                        App.LogHelper.LogErrMsg("运行自定义界面的合并指令，无法打开/启动Word");
                    }
                    MessageBox.Show(Application.Current.MainWindow, $@"无法打开Word，请重试", $@"合并失败",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                if (App.LogHelper != null)
                {
                    App.LogHelper.LogErrMsg(ex, "合并Word文档失败", combinedFileName);
                }
                MessageBox.Show(Application.Current.MainWindow, "无法打开Word，请重试", "合并失败", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }
        #endregion

        #region 文档校验
        /// <summary>
        /// 检测选择的文档的完整性和可用性
        /// </summary>
        /// <returns></returns>
        private bool CheckFileAvailability()
        {
            // The checks run in order: both paths are set, both files exist, the paths differ, and
            // neither file is already open. The first failure shows its own message and returns
            // false.
            if (string.IsNullOrEmpty(MainDoc))
            {
                MessageBox.Show(Application.Current.MainWindow, @"请选择主报告");
                return false;
            }
            if (string.IsNullOrEmpty(SubDoc))
            {
                MessageBox.Show(Application.Current.MainWindow, @"请选择副报告");
                return false;
            }
            if (!File.Exists(MainDoc))
            {
                MessageBox.Show(Application.Current.MainWindow, @"指定的主报告不存在，请重新选择");
                return false;
            }
            if (!File.Exists(SubDoc))
            {
                MessageBox.Show(Application.Current.MainWindow, @"指定的副报告不存在，请重新选择");
                return false;
            }

            // The comparison ignores case, so "A.docx" and "a.DOCX" are rejected as the same file.
            // Two different spellings of one path still pass.
            if (string.Equals(MainDoc, SubDoc, StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show(Application.Current.MainWindow, "主报告和副报告不能相同");
                return false;
            }

            // A report already open elsewhere is refused here, before any copy is made or Word is
            // started.
            if (WinAPI.IsFileOpened(MainDoc))
            {
                MessageBox.Show(Application.Current.MainWindow,
                    "无法以Word打开指定的主报告，可能该文档已经被以Word打开，请关闭报告再重试");
                return false;
            }

            if (WinAPI.IsFileOpened(SubDoc))
            {
                MessageBox.Show(Application.Current.MainWindow,
                    "无法以Word打开指定的副报告，可能该文档已经被以Word打开，请关闭报告再重试");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when both reports carry readable metadata that agrees. On success,
        /// reportConfig is the main report's config, which may still be null. The autoCombine flag
        /// only turns the report-code restriction on or off.
        /// </summary>
        private bool CheckDocuments( out ReportConfig reportConfig, bool autoCombine = true)
        {
            // Assigned first so that every early return leaves the out parameter null.
            reportConfig = null;

            XbrlInfo xbrlInfoMain, xbrlInfoSub;
            XbrlMapping mappingMain, mappingSub;
            ReportConfig m, s;
            // The configs of both reports are read, but only the main one is handed back.
            GetExtInfo(mainDoc, out xbrlInfoMain, out mappingMain, out m);
            GetExtInfo(subDoc, out xbrlInfoSub, out mappingSub, out s);
            // A null value here covers both a missing custom XML part and a file GetExtInfo could
            // not read, since its exception is logged and not rethrown.
            if (mappingMain == null || xbrlInfoMain == null)
            {
                MessageBox.Show(Application.Current.MainWindow, $@"读取主报告文件自定义XML部件失败，文档可能已损坏");
                return false;
            }
            if (mappingSub == null || xbrlInfoSub == null)
            {
                MessageBox.Show(Application.Current.MainWindow, $@"读取副报告文件自定义XML部件失败，文档可能已损坏");
                return false;
            }

            if (string.IsNullOrWhiteSpace(xbrlInfoMain.ReportCode))
            {
                MessageBox.Show(Application.Current.MainWindow, $@"主报告文件不是有效的报告格式（xbrl）文档，请重新选择");
                return false;
            }

            if (string.IsNullOrWhiteSpace(xbrlInfoSub.ReportCode))
            {
                MessageBox.Show(Application.Current.MainWindow, $@"副报告文件不是有效的报告格式（xbrl）文档，请重新选择");
                return false;
            }

            //FuzzyMode下要求必须是更正版
            if (!autoCombine && xbrlInfoMain.ReportCode != "030003N" && xbrlInfoMain.ReportCode != "030002N")
            {
                MessageBox.Show(Application.Current.MainWindow, $@"仅支持上市年报和半年报更正版的合并");
                return false;
            }

            // The report-type equality check runs after the code restriction, so for section
            // merges the secondary report must carry the same allowed code.
            if (xbrlInfoMain.ReportCode != xbrlInfoSub.ReportCode)
            {
                MessageBox.Show(Application.Current.MainWindow, $@"主报告和副报告的报告类型不相同，请确保两份报告是相同类型");
                return false;
            }

            if (xbrlInfoMain.ZhengQuanDaiMa != xbrlInfoSub.ZhengQuanDaiMa)
            {
                MessageBox.Show(Application.Current.MainWindow, $@"主报告和副报告的证券代码不相同，请确保两份报告是相同的证券代码");
                return false;
            }

            if (xbrlInfoMain.ZhengQuanJianChen != xbrlInfoSub.ZhengQuanJianChen)
            {
                MessageBox.Show(Application.Current.MainWindow, $@"主报告和副报告的证券简称不相同，请确保两份报告是相同的证券简称");
                return false;
            }

            if (xbrlInfoMain.ReportYear != xbrlInfoSub.ReportYear)
            {
                MessageBox.Show(Application.Current.MainWindow, $@"主报告和副报告的报告年份不相同，请确保两份报告的所属年份相同");
                return false;
            }

            // A template version mismatch on either report is not fatal. The user may confirm with
            // OK to continue, and any other answer aborts.
            if (xbrlInfoMain.Version != Configuration.GetTemplateVersion() || xbrlInfoSub.Version != Configuration.GetTemplateVersion())
            {
                var ret = MessageBox.Show(Application.Current.MainWindow,
                    "主报告和合并报告的后台查询版本和本地模版版本不一致,\r\n\r\n是否继续合并操作?", "提示", MessageBoxButton.OKCancel);
                if (ret != MessageBoxResult.OK)
                {
                    return false;
                }
            }

            // Set only on the success path, so callers never see a config together with a false
            // result.
            reportConfig = m;
            return true;
        }

        /// <summary>
        /// Reads the report metadata from a .docx without opening Word. It opens the package
        /// read-only and picks out the Template extended property and the custom XML parts whose
        /// schema reference matches the known namespaces. Any of the three outputs stays null when
        /// its source is missing.
        /// </summary>
        private void GetExtInfo(
            string file,
            out XbrlInfo xbrlInfo,
            out XbrlMapping mapping,
            out ReportConfig reportConfig)
        {
            xbrlInfo = null;
            mapping = null;
            reportConfig = null;

            string xbrlInfoXml = null, mappingXml = null, templateDll = null;

            // The file is opened for reading and shared for reading, so other readers are not
            // blocked while the package is scanned.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                try
                {
                    var wordDocument = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(fs, false);
                    // Takes the first extended property named Template as the document's attached
                    // template name.
                    foreach (DocumentFormat.OpenXml.OpenXmlElement element in wordDocument.ExtendedFilePropertiesPart.Properties)
                    {
                        if (element.LocalName == "Template")
                        {
                            templateDll = element.InnerText;
                            break;
                        }
                    }
                    var customXmlParts = wordDocument.MainDocumentPart.CustomXmlParts.ToList();
                    foreach (var item in customXmlParts)
                    {
                        // A part is identified by the uri attribute of its schema references, not
                        // by its position in the package.
                        foreach (DocumentFormat.OpenXml.OpenXmlElement element in item.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                        {
                            if (element.HasAttributes)
                            {
                                foreach (DocumentFormat.OpenXml.OpenXmlAttribute attr in element.GetAttributes())
                                {
                                    if (attr.LocalName == "uri")
                                    {
                                        // If several parts share a namespace, the last one read
                                        // overwrites the earlier text.
                                        if (attr.Value == XbrlMapping.SchemNamespace)
                                        {
                                            StreamReader insideSteamReader = new StreamReader(item.GetStream(), true);
                                            mappingXml = insideSteamReader.ReadToEnd();
                                        }
                                        else if (attr.Value == XbrlInfo.SchemNamespace)
                                        {
                                            StreamReader insideSteamReader = new StreamReader(item.GetStream(), true);
                                            xbrlInfoXml = insideSteamReader.ReadToEnd();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // An empty or missing part leaves its output null, which CheckDocuments
                    // reports as a damaged document.
                    if (!string.IsNullOrEmpty(xbrlInfoXml))
                    {
                        xbrlInfo = new XbrlInfo(xbrlInfoXml);
                    }
                    if (!string.IsNullOrEmpty(mappingXml))
                    {
                        mapping = new XbrlMapping(mappingXml);
                    }
                    // The config is looked up only when the package also has a Template property.
                    // A non-empty Template inside XbrlInfo then takes precedence over that
                    // property.
                    if (xbrlInfo != null && templateDll != null)
                    {
                        if (!string.IsNullOrEmpty(xbrlInfo.Template))
                        {
                            templateDll = xbrlInfo.Template;
                        }
                        // For example, a template of "Annual.dotm" gives "Annual", which matches a
                        // config whose WordTemplateFileName is "annual.dotx" because extensions
                        // and case are ignored.
                        string fileName = System.IO.Path.GetFileNameWithoutExtension(templateDll);
                        var list = Configuration.GetReportConfigsByCode(xbrlInfo.ReportCode);
                        reportConfig =
                            list.FirstOrDefault(
                                c => string.Equals(System.IO.Path.GetFileNameWithoutExtension(c.WordTemplateFileName), fileName, StringComparison.OrdinalIgnoreCase));
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed. Outputs assigned before the failure keep
                    // their values, and the rest stay null.
                    App.LogHelper.LogErrMsg(ex);
                }
            }
        }

        #endregion

        #region 打开合并后文档

        //如果需要用户对合并情况进行确认，则由主报告构造自定义界面，收集用户确认情况。最后在打开合并后的文档的同时传递给word，让他来处理
        private void OpenWordDoc(List<bool> userSelect)
        {
            // Computed outside the try, so an invalid MainDoc path throws to the caller instead of
            // reaching the catch below.
            string combinedFileName = GetCombinedFileName(MainDoc);

            try
            {
                File.Copy(MainDoc, combinedFileName, true);

                //尝试找到已经打开的Word，如果找不到就打开一个新的。
                NetOffice.WordApi.Application wordApp = null;
                using (new ProcessTimer(App.LogHelper, "打开Word", 0))
                {
                    wordApp = WordHelper.StartupWord(true);
                }
                if (wordApp != null)
                {
                    try
                    {
                        App.Current.MainWindow.WindowState = WindowState.Minimized;
                        wordApp.Activate();
                    }
                    catch { }


                    // In the quick merge, userSelect is null, so CombineProof carries no section
                    // choices.
                    AppParas appPara = new AppParas { OpType = OperationType.FuzzyModeCombine, SubFilePath = SubDoc, CombineProof = userSelect };
                    appPara.WordAppProcessIds = new List<int>();
                    Process[] processes = Process.GetProcessesByName("WINWORD");
                    foreach (Process process in processes)
                    {
                        appPara.WordAppProcessIds.Add(process.Id);
                    }
                    ApplicationHelper.SetAppParas(appPara);
                    wordApp.Visible = true;
                    wordApp.DisplayAlerts = WdAlertLevel.wdAlertsNone;
                    wordApp.Documents.Open(combinedFileName, false, false, true);
                }
                else
                {
                    if (App.LogHelper != null)
                    {
                        App.LogHelper.LogErrMsg("合并Word文档失败");
                    }
                    MessageBox.Show(Application.Current.MainWindow, $@"无法打开Word，请重试", $@"合并失败",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                if (App.LogHelper != null)
                {
                    App.LogHelper.LogErrMsg(ex, "合并Word文档失败", combinedFileName);
                }
                MessageBox.Show(Application.Current.MainWindow, "无法打开Word，请重试", "合并失败", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Builds the output name next to the main report and never returns the path of an existing
        /// file.
        /// </summary>
        private static string GetCombinedFileName(string mainDocPath)
        {
            var combinedFileName = Path.Combine(
                                Path.GetDirectoryName(mainDocPath), Path.GetFileNameWithoutExtension(mainDocPath) + "-Combined.docx");
            var i = 1;
            // For "C:\r\A.docx": tries A-Combined.docx, then A-Combined_1.docx, A-Combined_2.docx
            // and so on, until a name is free.
            while (File.Exists(combinedFileName))
            {
                combinedFileName = Path.Combine(
                                    Path.GetDirectoryName(mainDocPath), Path.GetFileNameWithoutExtension(mainDocPath) + string.Format("-Combined_{0}.docx", i));
                i++;
            }
            return combinedFileName;
        }
        #endregion

        #endregion

        #region 内部类型
        /// <summary>
        /// One section row in step 2. UseMain and UseSub are kept as opposites of each other.
        /// </summary>
        public class CombineOption : ObservableObject
        {
            private string paraName;
            private bool useMain;
            private bool useSub;
            private int index;

            public string ParaName
            {
                get { return paraName; }
                set
                {
                    if (paraName == value)
                        return;
                    paraName = value;
                    RaisePropertyChanged(() => ParaName);
                }
            }

            public bool UseMain
            {
                get { return useMain; }
                set
                {
                    if (useMain == value)
                        return;
                    useMain = value;
                    RaisePropertyChanged(() => UseMain);
                    // This update keeps the two flags opposite. Setting UseMain true sets UseSub
                    // false, whose setter then assigns UseMain true again; that value is equal, so
                    // the setter returns and the recursion stops.
                    UseSub = !UseMain;
                }
            }

            public bool UseSub
            {
                get { return useSub; }
                set
                {
                    if (useSub == value)
                        return;
                    useSub = value;
                    RaisePropertyChanged(() => UseSub);
                    UseMain = !UseSub;
                }
            }

            /// <summary>
            /// Index raises no change notification, because it is set only when the row is created.
            /// </summary>
            public int Index
            {
                get => index;
                set => index = value;
            }
        }
        #endregion

        #region 内部枚举

        /// <summary>
        /// The selected type decides which path Combine runs.
        /// </summary>
        public enum CombineType
        {
            Auto,
            Customized
        }

        /// <summary>
        /// Step1 is the default value, so the wizard starts on the first page.
        /// </summary>
        public enum View { Step1, Step2 }

        #endregion
    }
}
