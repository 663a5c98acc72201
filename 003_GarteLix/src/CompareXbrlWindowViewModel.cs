/*
 * A window view model that loads two XBRL instance files for consecutive report years, compares
 * their facts and exports the differences through a Word template. The select commands fill the
 * two file paths. Compare checks the inputs, builds an XbrlInfo for each file and applies the
 * business checks on the UI thread. It then runs CompareXbrl on a background task, which marshals
 * its results back through the view's Dispatcher. ExportToWord only runs once DiffItems is
 * non-empty, and it hands the current-year metadata and the diff list to Word-side code via
 * ApplicationHelper and VariableTransport.
 */
using IxlaLix.ReportSystem.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Log4cb;
using Microsoft.Win32;
using Newtonsoft.Json;
using OfficeInteropeLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using XBRLKernel;

namespace GarteLix
{
    /// <summary>
    /// Holds the owning window so that message boxes, the Dispatcher and window geometry can be
    /// reached; the bindable properties below all follow the same pattern of raising
    /// PropertyChanged only when the value actually changes.
    /// </summary>
    public class CompareXbrlWindowViewModel : ViewModelBase
    {
        private CompareXbrlWindow view;

        private string lastYearFilePath;

        public string LastYearFilePath
        {
            get { return lastYearFilePath; }
            set
            {
                if (lastYearFilePath == value)
                {
                    return;
                }

                lastYearFilePath = value;
                RaisePropertyChanged(() => LastYearFilePath);
            }
        }

        private string currentYearFilePath;

        public string CurrentYearFilePath
        {
            get { return currentYearFilePath; }
            set
            {
                if (currentYearFilePath == value)
                {
                    return;
                }

                currentYearFilePath = value;
                RaisePropertyChanged(() => CurrentYearFilePath);
            }
        }

        private XbrlInfo xbrlInfoFromLastYear;

        public XbrlInfo XbrlInfoFromLastYear
        {
            get { return xbrlInfoFromLastYear; }
            set
            {
                if (xbrlInfoFromLastYear == value)
                {
                    return;
                }

                xbrlInfoFromLastYear = value;
                RaisePropertyChanged(() => XbrlInfoFromLastYear);
            }
        }

        private XbrlInfo xbrlInfoFromThisYear;

        public XbrlInfo XbrlInfoFromThisYear
        {
            get { return xbrlInfoFromThisYear; }
            set
            {
                if (xbrlInfoFromThisYear == value)
                {
                    return;
                }

                xbrlInfoFromThisYear = value;
                RaisePropertyChanged(() => XbrlInfoFromThisYear);
            }
        }

        private List<DiffItemModel> diffItems;

        public List<DiffItemModel> DiffItems
        {
            get { return diffItems; }
            set
            {
                if (diffItems == value)
                {
                    return;
                }

                // The export command's enabled state depends on this list, so it must be
                // re-queried whenever the list is replaced; without this the Word button would
                // stay disabled after a comparison.
                diffItems = value;
                RaisePropertyChanged(() => DiffItems);
                ExportToWordCommand.RaiseCanExecuteChanged();
            }
        }

        private bool isBusy;

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value)
                {
                    return;
                }

                isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public enum View { SelectFile, CompareResult }

        /// <summary>
        /// Starts as SelectFile, the enum's default value; it switches to CompareResult only after
        /// a comparison finishes.
        /// </summary>
        private View currentView;

        public View CurrentView
        {
            get { return currentView; }
            set
            {
                if (currentView == value)
                {
                    return;
                }

                currentView = value;
                RaisePropertyChanged(() => CurrentView);
            }
        }

        private string msg;

        public string Msg
        {
            get { return msg; }
            set
            {
                if (msg == value)
                {
                    return;
                }

                msg = value;
                RaisePropertyChanged(() => Msg);
            }
        }

        public RelayCommand SelectLastYearFileCommand { get; private set; }

        public RelayCommand SelectCurrentYearFileCommand { get; private set; }

        public RelayCommand CompareCommand { get; private set; }

        public RelayCommand ExportToWordCommand { get; private set; }

        /// <summary>
        /// The view must be non-null, because the message boxes, the Dispatcher marshalling and the
        /// window resizing all dereference it.
        /// </summary>
        public CompareXbrlWindowViewModel(CompareXbrlWindow view)
        {
            this.view = view;
            InitCommands();
        }

        private void InitCommands()
        {
            SelectLastYearFileCommand = new RelayCommand(SelectLastYearFile);
            SelectCurrentYearFileCommand = new RelayCommand(SelectCurrentYearFile);
            CompareCommand = new RelayCommand(Compare);
            // Export is gated by CanExportToWord, while the other three commands are always
            // enabled.
            ExportToWordCommand = new RelayCommand(ExportToWord, CanExportToWord);
        }

        /// <summary>
        /// Shows a WinForms open dialog filtered to XBRL instances and only overwrites the path
        /// when the user confirms, so cancelling keeps any earlier selection.
        /// </summary>
        private void SelectLastYearFile()
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = Constants.XbrlInstanceFilter;
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                LastYearFilePath = fileDialog.FileName;
            }
        }

        private void SelectCurrentYearFile()
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = Constants.XbrlInstanceFilter;
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CurrentYearFilePath = fileDialog.FileName;
            }
        }

        /// <summary>
        /// Runs on the UI thread and stops at the first failed check, showing a message. The order
        /// is: paths present and existing, both files parse, same symbol code, report years exactly
        /// one apart, both report codes are one of the two audit report codes, and the contents
        /// differ. Only then does the comparison start.
        /// </summary>
        private void Compare()
        {
            if (!ValidateInput())
            {
                return;
            }

            try
            {
                // XbrlInfo's constructor throws with a readable message for a bad file name, an
                // unparsable instance, an unknown report code or a read failure; that message is
                // what the user sees here.
                XbrlInfoFromLastYear = new XbrlInfo(LastYearFilePath);
                XbrlInfoFromThisYear = new XbrlInfo(CurrentYearFilePath);
            }
            catch (Exception e)
            {
                MessageBox.Show(view, e.Message);
                return;
            }

            if (XbrlInfoFromLastYear.SymbolCode != XbrlInfoFromThisYear.SymbolCode)
            {
                MessageBox.Show(view, "对比的 XBRL 实例文件的股票代码不一致，请检查 XBRL 实例是否正确！");
                return;
            }

            // ReportYear is the latest period year in each file, so this file must be exactly one
            // year after the first one. For example, years N and N+1 pass, while N+1 and N, or N
            // and N+2, are rejected.
            if (XbrlInfoFromThisYear.ReportYear - XbrlInfoFromLastYear.ReportYear != 1)
            {
                MessageBox.Show(view, "选中的用于对比的 XBRL 实例文件年份不符合要求，需要相差年份为一年！");
                return;
            }

            if (XbrlInfoFromLastYear.Config.Code != Constants.AuditBalanceSheetReportCode && XbrlInfoFromLastYear.Config.Code != Constants.AuditIncomeStatementReportCode)
            {
                MessageBox.Show(view, "选中的上年度 XBRL 的报表类型不匹配，需要为审计报告 | 资产负债表或审计报告 | 利润表！");
                return;
            }

            if (XbrlInfoFromThisYear.Config.Code != Constants.AuditBalanceSheetReportCode && XbrlInfoFromThisYear.Config.Code != Constants.AuditIncomeStatementReportCode)
            {
                MessageBox.Show(view, "选中的当年 XBRL 的报表类型不匹配，需要为审计报告 | 资产负债表或审计报告 | 利润表！");
                return;
            }

            // Compares the full decoded text, so two copies of the same instance under different
            // paths are also rejected, not only the same path chosen twice.
            if (XbrlInfoFromLastYear.FileContent == XbrlInfoFromThisYear.FileContent)
            {
                MessageBox.Show(view, "选中的两个 XBRL 实例是同一个文件，请重新指定用于对比的 XBRL 实例");
                return;
            }

            CompareAsync();
        }

        /// <summary>
        /// Keeps only the keys found in both dictionaries whose Value strings differ, mapping each
        /// one to a two-item list of the main item followed by the sub item. For example, if key K
        /// has "100" in main and "90" in sub, the result holds K to [mainItem, subItem]. Keys
        /// present on only one side are silently ignored, and the values are compared as raw
        /// strings, so "1.0" and "1" count as different.
        /// </summary>
        private Dictionary<string, List<Item>> CompareFacts(Dictionary<string, Item> mainFactDic, Dictionary<string, Item> subFactDic)
        {
            Dictionary<string, List<Item>> result = new Dictionary<string, List<Item>>();
            foreach (KeyValuePair<string, Item> keyValue in mainFactDic)
            {
                if (!subFactDic.ContainsKey(keyValue.Key))
                {
                    continue;
                }

                if (subFactDic[keyValue.Key].Value != keyValue.Value.Value)
                {
                    result.Add(keyValue.Key, new List<Item>() { keyValue.Value, subFactDic[keyValue.Key] });
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the last-year path before the current-year path and reports only the first
        /// problem found.
        /// </summary>
        private bool ValidateInput()
        {
            if (string.IsNullOrWhiteSpace(LastYearFilePath))
            {
                MessageBox.Show(view, "请选择需要用于对比的上年度 XBRL 实例文件！");
                return false;
            }

            if (!File.Exists(LastYearFilePath))
            {
                MessageBox.Show(view, "指定的上年度 XBRL 实例文件目前不存在，请重新选择！");
                return false;
            }

            if (string.IsNullOrWhiteSpace(CurrentYearFilePath))
            {
                MessageBox.Show(view, "请选择需要用于对比的本年度 XBRL 实例文件！");
                return false;
            }

            if (!File.Exists(CurrentYearFilePath))
            {
                MessageBox.Show(view, "指定的本年度 XBRL 实例文件目前不存在，请重新选择！");
                return false;
            }

            return true;
        }

        /// <summary>
        /// IsBusy is set before the task starts, so the busy indicator is visible while the
        /// comparison runs. CompareXbrl is responsible for clearing it again.
        /// </summary>
        private void CompareAsync()
        {
            IsBusy = true;
            Task.Factory.StartNew(CompareXbrl);
        }

        /// <summary>
        /// Runs on a thread-pool thread. The item dictionaries are built lazily here, not in
        /// Compare, so that the potentially slow fact enumeration stays off the UI thread. Every
        /// touch of bound properties or of the window goes through Invoke.
        /// </summary>
        private void CompareXbrl()
        {
            using (ProcessTimer timer = new ProcessTimer(App.LogHelper, "正在比较 XBRL 实例数据...", 0))
            {
                try
                {
                    XbrlInfoFromLastYear.CalItemsDic();
                    XbrlInfoFromThisYear.CalItemsDic();
                    // This year's file is passed as the main side, so in each diff pair index 0 is
                    // the current-year item and index 1 is the last-year item.
                    var result = CompareFacts(XbrlInfoFromThisYear.ItemsDic, XbrlInfoFromLastYear.ItemsDic);
                    List<DiffItemModel> diffItems = result.Select(i => new DiffItemModel(XbrlInfoFromThisYear.Instance, i.Value)).ToList();
                    Invoke(new Action(() =>
                    {
                        DiffItems = diffItems;
                        if (DiffItems.Count == 0)
                        {
                            Msg = "恭喜！无业绩预告数据差异！";
                        }
                        else
                        {
                            Msg = string.Format("比较后发现{0}处差异，请将其汇报给相应勾稽组定位并修改。", DiffItems.Count);
                        }

                        // The original height and top are captured before the view switch so that
                        // the window can be regrown around its old vertical centre.
                        double originHeight = view.ActualHeight;
                        double originTop = view.Top;
                        CurrentView = View.CompareResult;
                        // The new height is 600 capped to the work area minus 20, and the window
                        // is shifted up by half the growth, clamped to 0. For example, with height
                        // 400, top 300 and a work area of 1040, the cap is 1020 and the new height
                        // is 600. The growth is 200, so the new top is 300 - 100 = 200.
                        double maxWindowHeight = SystemParameters.WorkArea.Height - 20d;
                        double newHeight = Math.Min(600d, maxWindowHeight);
                        double changeHeight = newHeight - originHeight;
                        double newTop = originTop - changeHeight / 2;
                        if (newTop < 0d)
                        {
                            newTop = 0d;
                        }

                        view.Height = newHeight;
                        view.Top = newTop;
                    }));
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
                finally
                {
                    // Sits in finally so the busy flag is cleared on the UI thread whether the
                    // comparison succeeded or threw.
                    Invoke(() => IsBusy = false);
                }
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the background thread waits until the UI update has
        /// completed before continuing.
        /// </summary>
        private void Invoke(Action action)
        {
            view.Dispatcher.Invoke(action, new object[] { });
        }

        /// <summary>
        /// Resolves the template from the "Templates" folder next to the program, using the
        /// current-year config's template name; a failure there is logged and aborts before the
        /// busy state is set.
        /// </summary>
        private void ExportToWord()
        {
            string template = null;
            try
            {
                template = Path.Combine(ApplicationHelper.GetProgramLocation(), "Templates", XbrlInfoFromThisYear.Config.WordTemplateFileName);
            }
            catch (Exception e)
            {
                App.LogHelper.LogErrMsg(e);
                MessageBox.Show(view, e.Message);
                return;
            }

            // From here on, every return path, including the early returns when Word fails to
            // start, passes through the outer finally that clears IsBusy.
            IsBusy = true;

            try
            {
                // Runs before Word is started, so the setting is in place for the new Word
                // session.
                WinHelper.SetWordAccessVBOM();

                NetOffice.WordApi.Application wordApp = null;
                try
                {
                    wordApp = WordHelper.StartupWord(true);
                }
                catch (Exception e)
                {
                    App.LogHelper.LogErrMsg(e, "原因：{0}");
                    MessageBox.Show(view, "打开 Word 失败！请检查 Word 版本是否低于 Word2007！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (wordApp == null)
                {
                    App.LogHelper.LogErrMsg("启动 Word 时捕获异常：{0}");
                    MessageBox.Show("打开 Word 失败！请检查 Word 版本是否低于 Word2007！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                wordApp.Visible = true;
                // Maximizing is best effort; any failure is swallowed so that the export still
                // continues.
                try
                {
                    wordApp.WindowState = NetOffice.WordApi.Enums.WdWindowState.wdWindowStateMaximize;
                }
                catch { }

                AppParas paras = new AppParas
                {
                    OpType = OperationType.ExportToWord,
                    XbrlInstanceFullPath = CurrentYearFilePath,
                    ReportCode = XbrlInfoFromThisYear.Config.Code,
                    SymbolCode = XbrlInfoFromThisYear.SymbolCode,
                    FinacialStatement = XbrlInfoFromThisYear.FinacialStatement,
                    ReportYear = XbrlInfoFromThisYear.ReportYear,
                    WordAppProcessIds = new List<int>()
                };

                // Records the IDs of every WINWORD process running at this point, which includes
                // the instance just started, and hands them over inside the AppParas.
                Process[] wps = Process.GetProcessesByName("WINWORD");
                foreach (var process in wps)
                {
                    paras.WordAppProcessIds.Add(process.Id);
                }

                ApplicationHelper.SetAppParas(paras);

                {
                    // Serializes each diff as "name,contextRef,lastYearValue;" with no escaping.
                    // For example, two diffs give "A,C1,5;B,C2,7;". A comma or semicolon inside a
                    // value would therefore shift the fields for whatever reads this string.
                    StringBuilder strBuilder = new StringBuilder();
                    foreach (DiffItemModel item in DiffItems)
                    {
                        strBuilder.AppendFormat("{0},{1},{2};", item.Item.Name, item.Item.ContextRefName, item.SubValue);
                    }

                    OfficeInteropeLibrary.VariableTransport.SetValue("XbrlDiffItems", strBuilder.ToString());

                    {
                        NetOffice.WordApi.Document document = null;
                        try
                        {
                            document = wordApp.Documents.Add(template);
                            // If Word has no window after the document is added, the method
                            // returns without activating anything; the finally still clears
                            // IsBusy.
                            if (wordApp.Windows.Count < 1)
                            {
                                return;
                            }

                            using (var window = wordApp.ActiveWindow)
                            {
                                if (window != null)
                                {
                                    window.Activate();
                                }
                            }

                            // Disposes only the interop wrappers; Word stays open and visible with
                            // the new document for the user.
                            document.Dispose();
                            wordApp.Dispose();
                        }
                        catch (Exception ex)
                        {
                            // Any failure while creating or activating the document is only logged
                            // at debug level and is not shown to the user.
                            App.LogHelper.LogDebugMsg(ex);
                        }
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// True only when a comparison has produced at least one difference; null before any
        /// comparison, or an empty list, keeps export disabled.
        /// </summary>
        private bool CanExportToWord()
        {
            return DiffItems != null && DiffItems.Count > 0;
        }

        /// <summary>
        /// Wraps one instance file: identity parsed from the file name, the loaded XBRL instance,
        /// its report config, the raw text and a lazily built fact lookup.
        /// </summary>
        public class XbrlInfo
        {
            public string ReportCode { get; private set; }

            public string SymbolCode { get; private set; }

            public string FileContent { get; private set; }

            public XbrlInstance Instance { get; private set; }

            public ReportConfig Config { get; private set; }

            /// <summary>
            /// Takes the largest year among every context's end date and instant date, starting
            /// from a floor of 1900. With no instance or no contexts it returns 1900, so such a
            /// file fails the one-year-apart check unless the other file's year is 1901.
            /// </summary>
            public int ReportYear
            {
                get
                {
                    if (Instance == null)
                    {
                        return 1900;
                    }

                    int year = 1900;
                    foreach (var context in Instance.Contexts)
                    {
                        if (context.Period.EndDate.Year > year)
                        {
                            year = context.Period.EndDate.Year;
                        }

                        if (context.Period.InstantDate.Year > year)
                        {
                            year = context.Period.InstantDate.Year;
                        }
                    }

                    return year;
                }
            }

            /// <summary>
            /// First looks for a top-level "AuditedS" item, then inside each "AuditInfo" tuple,
            /// stopping at the first match. A value that parses as a boolean maps to the audited or
            /// unaudited constant; a missing item or an unparsable value yields null.
            /// </summary>
            public string FinacialStatement
            {
                get
                {
                    Item item = Instance.Facts.FirstOrDefault(f => f is Item && f.Name == "AuditedS") as Item;
                    if (item == null)
                    {
                        var allTuples = Instance.Facts.Where(f => f is XBRLKernel.Tuple && f.Name == "AuditInfo");
                        foreach (var tupleObj in allTuples)
                        {
                            XBRLKernel.Tuple tuple = tupleObj as XBRLKernel.Tuple;
                            if (tuple.Facts != null)
                            {
                                item = tuple.Facts.FirstOrDefault(f => f is Item && f.Name == "AuditedS") as Item;
                                if (item != null)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    if (item != null)
                    {
                        string value = item.Value;
                        bool auditedS;
                        if (bool.TryParse(value, out auditedS))
                        {
                            if (auditedS)
                            {
                                return Constants.AuditedFinacialStatement;
                            }
                            else
                            {
                                return Constants.UnAuditedFinacialStatement;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            public Dictionary<string, Item> ItemsDic { get; private set; }

            /// <summary>
            /// Steps run in order and each one wraps its failure in a message naming the path or
            /// report code. The file name must split on '_' into at least two parts: for
            /// "A_B_rest.xml", SymbolCode is "A" and ReportCode is "B", while a name without '_'
            /// throws. The config is looked up by the report code and the location of the first
            /// root schema, and a null config is treated the same as a lookup failure.
            /// </summary>
            public XbrlInfo(string xbrlInstanceFilePath)
            {
                try
                {
                    string fileName = Path.GetFileName(xbrlInstanceFilePath);
                    string[] parts = fileName.Split('_');
                    SymbolCode = parts[0];
                    ReportCode = parts[1];
                }
                catch
                {
                    throw new Exception(string.Format("不是有效的 XBRL 实例，因为文件名不符合命名标准！文件路径：{0}", xbrlInstanceFilePath));
                }

                try
                {
                    Instance = new XbrlInstance(xbrlInstanceFilePath);
                }
                catch
                {
                    throw new Exception(string.Format("不是有效的 XBRL 实例！文件路径：{0}", xbrlInstanceFilePath));
                }

                try
                {
                    Config = Configuration.GetConfig(ReportCode, Instance.Taxonomy.RootSchemas.FirstOrDefault().Location.Location);
                }
                catch
                {
                    throw new Exception(string.Format("不存在报表代码为 {0} 的报表文件！", ReportCode));
                }

                if (Config == null)
                {
                    throw new Exception(string.Format("不存在报表代码为 {0} 的报表文件！", ReportCode));
                }

                try
                {
                    FileContent = ReadAllFileContent(xbrlInstanceFilePath);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            private string ReadAllFileContent(string filePath)
            {
                // FileShare.ReadWrite lets the file be read while another program still has it
                // open for writing; the bytes are decoded as UTF-8 for the identical-content check
                // in Compare.
                using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] bytes = new byte[fs.Length];
                    fs.Read(bytes, 0, bytes.Length);
                    string content = Encoding.UTF8.GetString(bytes);
                    return content;
                }
            }

            /// <summary>
            /// Must be called before ItemsDic is read; until then it is null, which is why
            /// CompareXbrl calls it on both files first.
            /// </summary>
            public void CalItemsDic()
            {
                ItemsDic = GetItemDic(Instance);
            }

            private Dictionary<string, Item> GetItemDic(XbrlInstance xbrlInstance)
            {
                Dictionary<string, Item> result = new Dictionary<string, Item>();
                foreach (var fact in xbrlInstance.Facts)
                {
                    Item item = fact as Item;
                    if (item != null)
                    {
                        // The key is the element name directly followed by the context reference,
                        // with no separator. When the same key appears more than once, only the
                        // first item in fact order is kept.
                        string key = item.Name + item.ContextRefName;
                        if (!result.ContainsKey(key))
                        {
                            result.Add(key, item);
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// One row of the comparison result, built from a pair produced by CompareFacts: index 0 is
        /// the current-year item and index 1 is the last-year item, so the list must hold at least
        /// two entries.
        /// </summary>
        public class DiffItemModel
        {
            public Item Item { get; private set; }

            public string ZhLabel { get; private set; }

            public string Remarks { get; private set; }

            public string MainValue { get; private set; }

            public string SubValue { get; private set; }

            public DiffItemModel(XbrlInstance instance, List<Item> items)
            {
                Item = items[0];
                // The label is looked up in the current-year taxonomy, with an empty string passed
                // as the second argument.
                ZhLabel = instance.Taxonomy.GetZhLabel(Item.SchemaElement, "");
                // A context name ending in the specific suffix gets the matching remark text;
                // every other row gets an empty remark.
                Remarks = Item.ContextRefName.EndsWith("_啟初") ? "期初" : "";
                MainValue = items[0].Value;
                SubValue = items[1].Value;
            }
        }
    }
}
