/*
 * Compares an XBRL payload embedded in a PDF against a standalone XBRL file, and exposes the
 * differences to a WPF window. The window's commands pick the two paths. Compare validates them,
 * sets IsBusy and runs ComparePdf on a background task. ComparePdf builds an XbrlInfo for each
 * side (the PDF payload is written to a temp file first) and checks report code, raw content and
 * report year before diffing. Item facts are compared by a name-plus-context key, and tuple facts
 * as unordered multisets of value strings, both after StripHT normalisation. Results become
 * DiffItemModel and DiffTupleModel rows and are pushed to the bound properties through the view's
 * dispatcher.
 */
#region	引用命名空间

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using XBRLKernel;
using Windows = System.Windows.Forms;
using Tuple = XBRLKernel.Tuple;
using IxlaLix.ReportSystem.Common;

#endregion

namespace GarteLix
{
    /// <summary>
    /// 视图模型
    /// </summary>
    public class ComparePdfWindowViewModel : ViewModelBase
    {
        #region	基本变量

        /// <summary>
        /// The owning window. It is the owner of validation message boxes, the dispatcher used by
        /// Invoke, and the window that is resized when differences are found.
        /// </summary>
        private ComparePdfWindow view;

        private string pdfFilePath;

        private string xbrlFilePath;

        private bool isBusy;

        private View currentView;

        /// <summary>
        /// PDF side of the comparison. It is replaced on each run; ItemsDic and TuplesDic are
        /// filled only on the same-year path.
        /// </summary>
        private XbrlInfo xbrlInfoFromPDF;

        /// <summary>
        /// File side of the comparison, built from the chosen .xbrl path with the report code taken
        /// from its file name.
        /// </summary>
        private XbrlInfo xbrlInfoFromFile;

        /// <summary>
        /// 数据项中不一致的项
        /// </summary>
        private List<DiffItemModel> diffItems;

        private List<DiffTupleModel> diffTuples;

        private string msg;

        #endregion

        #region	构造器

        /// <summary>
        /// The window must be passed in before any command runs, because validation messages,
        /// Invoke and the resize logic all dereference it.
        /// </summary>
        public ComparePdfWindowViewModel(ComparePdfWindow view)
        {
            this.view = view;

            InitCommands();
        }

        /// <summary>
        /// The commands have no CanExecute predicate, so Compare can be triggered while IsBusy is
        /// true; only ValidateInput guards it.
        /// </summary>
        private void InitCommands()
        {
            SelectPdfFileCommand = new RelayCommand(SelectPdfFile);

            SelectXbrlFileCommand = new RelayCommand(SelectXbrlFile);

            CompareCommand = new RelayCommand(Compare);
        }
        #endregion

        #region	事件处理

        /// <summary>
        /// Shows a WinForms open dialog limited to .pdf. A cancelled dialog leaves the previous
        /// PdfFilePath unchanged.
        /// </summary>
        private void SelectPdfFile()
        {
            var dialog = new Windows.OpenFileDialog();

            dialog.Filter = "PDF File|*.pdf";

            // Only an OK result updates the path, and the property setter raises PropertyChanged
            // only when the value differs.
            if (dialog.ShowDialog() == Windows.DialogResult.OK)
            {
                PdfFilePath = dialog.FileName;
            }
        }

        /// <summary>
        /// Same pattern as SelectPdfFile, filtered to .xbrl. The file name chosen here later
        /// supplies the report code in GetXbrlFromFile.
        /// </summary>
        private void SelectXbrlFile()
        {
            var dialog = new Windows.OpenFileDialog();

            dialog.Filter = "XBRL File(*.xbrl)|*.xbrl";

            if (dialog.ShowDialog() == Windows.DialogResult.OK)
            {
                XbrlFilePath = dialog.FileName;
            }
        }

        /// <summary>
        /// 对比PDF文件
        /// </summary>
        private void Compare()
        {
            #region	输入验证

            // Validation runs on the UI thread, so its message boxes are modal to the window
            // before any background work starts.
            if (!ValidateInput())
            {
                return;
            }

            #endregion

            // Returns immediately. Results, messages and the IsBusy reset arrive later through
            // Invoke.
            CompareAsync();
        }



        #region	输入验证

        /// <summary>
        /// Checks run in a fixed order (PDF empty, PDF missing, XBRL empty, XBRL missing). The
        /// first failure shows one message and returns false, so at most one message appears per
        /// attempt.
        /// </summary>
        private bool ValidateInput()
        {
            #region	PDF文件

            if (string.IsNullOrWhiteSpace(PdfFilePath))
            {
                System.Windows.MessageBox.Show(this.view, "请选择一个PDF文件");
                return false;
            }

            if (!File.Exists(PdfFilePath))
            {
                System.Windows.MessageBox.Show(this.view, "请选择一个有效的PDF文件");
                return false;
            }

            #endregion

            #region	XBRL文件

            if (string.IsNullOrWhiteSpace(XbrlFilePath))
            {
                System.Windows.MessageBox.Show(this.view, "请选择一个XBRL文件");
                return false;
            }

            if (!File.Exists(XbrlFilePath))
            {
                System.Windows.MessageBox.Show(this.view, "请选择一个有效的xbrl文件");
                return false;
            }

            #endregion

            return true;
        }
        #endregion

        #endregion

        #region	业务逻辑

        /// <summary>
        /// IsBusy is set on the UI thread before the task starts, so bindings see the busy state at
        /// once. ComparePdf's finally block is the only place it is cleared.
        /// </summary>
        private void CompareAsync()
        {
            IsBusy = true;

            // ComparePdf runs on a thread-pool thread. Every change to UI-visible state after this
            // point must go through Invoke.
            Task.Factory.StartNew(ComparePdf);
        }

        /// <summary>
        /// 对比PDF文档
        /// </summary>
        private void ComparePdf()
        {
            // The whole comparison runs inside a ProcessTimer scope built from App.LogHelper and
            // disposed when the block exits, including on exceptions.
            using (new ProcessTimer(App.LogHelper))
            {
                try
                {
                    #region	获取XBRL信息

                    // Parsing the PDF side first means a PDF that lacks the embedded payload fails
                    // before the XBRL file is read.
                    XbrlInfoFromPDF = ExtractXbrlFromPDF();

                    // Either extraction can throw with a user-facing message, which the catch
                    // below shows.
                    XbrlInfoFromFile = GetXbrlFromFile();
                    #endregion

                    #region	对比

                    // The four branches are checked in order. A report-code mismatch wins, then
                    // identical raw text, then a matching report year leads to the detailed diff,
                    // and any other case reports a year mismatch.
                    if (XbrlInfoFromPDF.Config.Code != XbrlInfoFromFile.Config.Code)
                    {
                        Invoke(() =>
                        {
                            Msg = "文件类型不一致";
                            CurrentView = View.CompareResult;
                        });
                    }
                    else if (XbrlInfoFromPDF.FileContent == XbrlInfoFromFile.FileContent)
                    {
                        // This is an ordinal string comparison of the full decoded text of both
                        // instance documents, so any byte-level change (whitespace, attribute
                        // order) skips this branch and falls through to the year check.
                        Invoke(() =>
                        {
                            Msg = "文件完全一致";
                            CurrentView = View.CompareResult;
                        });
                    }
                    else if (XbrlInfoFromPDF.ReportYear == XbrlInfoFromFile.ReportYear)
                    {
                        #region	根据信息类型分析所有数据

                        // The fact dictionaries are only built here. On the other branches
                        // ItemsDic and TuplesDic stay null.
                        XbrlInfoFromPDF.CalItemsDicAndTupeDic();
                        XbrlInfoFromFile.CalItemsDicAndTupeDic();
                        #endregion

                        #region	对比数据项

                        // Keys are item name plus context reference. Each value is a two-element
                        // list holding the PDF item and the file item, with null for the missing
                        // side.
                        var differentItemDic = GetItemsDiff(xbrlInfoFromPDF.ItemsDic, xbrlInfoFromFile.ItemsDic);

                        // Tuples are grouped by name, and only the names whose sets of rows differ
                        // are returned.
                        var differentTupleDic = GetTuplesDiff(xbrlInfoFromPDF.TuplesDic, xbrlInfoFromFile.TuplesDic);

                        #endregion

                        #region	输出结果

                        // The model objects are created inside the dispatcher call because they
                        // and the window size are consumed by bindings on the UI thread.
                        Invoke(() =>
                        {
                            // Labels for both sides are resolved against the PDF instance's
                            // taxonomy, including entries that exist only in the file.
                            DiffItems = differentItemDic.Select(i => new DiffItemModel(this.XbrlInfoFromPDF.Instance, i.Value)).ToList();

                            DiffTuples = differentTupleDic.Select(i => new DiffTupleModel(this.XbrlInfoFromPDF.Instance, i.Value)).ToList();

                            // DiffCount adds the two list counts. Zero is possible when both
                            // instances differ only in ways that StripHT normalises away, or only
                            // in content that is not a fact.
                            if (this.DiffCount == 0)
                            {
                                this.Msg = "文件完全一致";
                                this.CurrentView = View.CompareResult;
                            }
                            else
                            {
                                this.Msg = string.Format("共发现{0}项不一致", this.DiffCount);
                                //当前的窗口与结果中的视图窗口一致，这里变换窗口的高度到屏幕未被占用的空间
                                var oldHeight = view.ActualHeight;
                                var oldTop = view.Top;
                                // ActualHeight and Top were captured before the view switch, so
                                // the offset below is measured against the height of the
                                // file-selection layout.
                                this.CurrentView = View.CompareResult;
                                var height = SystemParameters.WorkArea.Height - 20;
                                var newHeight = Math.Min(600, height);
                                // Height is capped at 600 or 20 less than the work area, whichever
                                // is smaller. For example, with a 1040 work area, old height 300
                                // and old top 400: newHeight is 600, offset is 300, and the new
                                // top is 400 - 150 = 250, so the window grows evenly around its
                                // centre.
                                var offset = newHeight - oldHeight;
                                var top = oldTop - offset / 2;
                                // The top is clamped so a tall window cannot move above the
                                // screen. The bottom edge is not clamped.
                                if (top < 0)
                                {
                                    top = 0;
                                }
                                view.Height = newHeight;
                                view.Top = top;
                            }
                        });

                        #endregion
                    }
                    else
                    {
                        // Same report code but different content and a different maximum context
                        // year. No item-level diff is attempted.
                        Invoke(() =>
                        {
                            Msg = "文件对应的年度数据不一致";
                            CurrentView = View.CompareResult;
                        });
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // The error is shown without an owner window and from the background thread.
                    // The messages thrown by the extraction methods reach the user through this
                    // call.
                    System.Windows.MessageBox.Show(ex.Message);
                }
                finally
                {
                    // Runs on success and on failure, so the busy indicator is always cleared when
                    // the task ends.
                    Invoke(() =>
                    {
                        IsBusy = false;
                    });
                }
            }
        }

        #endregion

        #region	属性对比封装

        #region	提取数据

        /// <summary>
        /// 从PDF文件中提起XBRL文件数据与报告代码
        /// </summary>
        private XbrlInfo ExtractXbrlFromPDF()
        {
            // Only IOException passes through with its own message. Every other failure is turned
            // into a single "not made by GarteLix" message.
            try
            {
                var pdfDocument = PdfReader.Open(PdfFilePath, PdfDocumentOpenMode.ReadOnly);

                // The XBRL source and report code are read from the PDF's custom document values
                // under the keys XbrlSource and XbrlCode.
                var bytes = pdfDocument.CustomValues["XbrlSource"].Value;
                var reportCode = Encoding.UTF8.GetString(pdfDocument.CustomValues["XbrlCode"].Value);

                // GetTempFileName creates an empty file with a unique name. XbrlInstance later
                // loads the payload from this path.
                string filePath = System.IO.Path.GetTempFileName();


                // A payload of 10 bytes or fewer is treated as absent. The bare exception is
                // caught below and replaced by the generic message.
                if (bytes.Length <= 10) { throw new Exception(); }

                // The bytes are decoded as UTF-8 and written back as text, and ReadAllFileContent
                // later decodes the file as UTF-8 again. FileContent is therefore comparable with
                // the file side's decoded text.
                File.WriteAllText(filePath, Encoding.UTF8.GetString(bytes));

                return new XbrlInfo(filePath, reportCode);
            }
            catch (IOException ioEx)
            {
                // Rethrowing here keeps the IOException's message for the catch in ComparePdf
                // instead of turning it into the generic import message.
                throw ioEx;
            }
            catch
            {
                // Any other exception, from a missing custom value, an empty payload or a failed
                // XBRL parse, is reported with this fixed message.
                throw new Exception("导入失败，当前的PDF文件非GarteLix制作");
            }
        }

        /// <summary>
        /// 从指定的XBIRL文件中获取信息
        /// </summary>
        private XbrlInfo GetXbrlFromFile()
        {
            // The report code is the second underscore-separated segment of the file name. For
            // example, "abc_R01_x.xbrl" gives "R01".
            var fileName = Path.GetFileName(XbrlFilePath);

            string code = null;

            try
            {
                // A name without any underscore splits into one element, so index 1 throws and the
                // naming-rule message below is shown instead.
                code = fileName.Split('_')[1];
            }
            catch
            {
                throw new Exception("文件命名不规范,所选文件与集团业绩报告系统无关");
            }

            // The code must match the PDF's XbrlCode, or ComparePdf stops at the report-code
            // check.
            return new XbrlInfo(XbrlFilePath, code);
        }

        #endregion

        #region	获取两个XBRL中数据的不同之处

        /// <summary>
        /// 获取两个item的不同
        /// </summary>
        private Dictionary<string, List<Item>> GetItemsDiff(Dictionary<string, Item> itemDic1, Dictionary<string, Item> itemDic2)
        {
            #region	初始化变量

            // Each value is a pair [dic1 item, dic2 item]. Keys present on both sides appear only
            // when their normalised values differ, and one-sided keys appear with null in the
            // missing slot.
            var dic = new Dictionary<string, List<Item>>();

            #endregion

            #region	循环处理

            // First pass: keys from the first dictionary that are missing from the second, or
            // whose StripHT values differ.
            foreach (var item in itemDic1)
            {
                if (!itemDic2.ContainsKey(item.Key))
                {
                    dic.Add(item.Key, new List<Item>() { item.Value, null });
                    continue;
                }

                // Both values go through StripHT, so differences in surrounding whitespace or in
                // the markup it removes do not count as changes.
                if (StripHT(itemDic2[item.Key].Value) != StripHT(item.Value.Value))
                {
                    dic.Add(item.Key, new List<Item>() { item.Value, itemDic2[item.Key] });
                }
            }

            // Second pass adds keys found only in the second dictionary. The two passes cannot
            // produce the same key, so Add does not collide.
            foreach (var item in itemDic2)
            {
                if (!itemDic1.ContainsKey(item.Key))
                {
                    dic.Add(item.Key, new List<Item>() { null, item.Value });
                }
            }

            return dic;

            #endregion
        }

        /// <summary>
        /// 获取两个Tuple的不同
        /// </summary>
        private Dictionary<string, List<List<Tuple>>> GetTuplesDiff(
            Dictionary<string, List<Tuple>> tupleDic1,
            Dictionary<string, List<Tuple>> tupleDic2)
        {
            #region	初始化变量

            // Each value is a pair [tuples from dic1, tuples from dic2], with null when the name
            // is absent on that side.
            var dic = new Dictionary<string, List<List<Tuple>>>();

            #endregion

            #region	循环处理

            // ComparerTuples yields each name at most once, so Add cannot hit a duplicate key.
            foreach (var itemName in this.ComparerTuples(tupleDic1, tupleDic2))
            {
                if (tupleDic1.ContainsKey(itemName) &&
                    tupleDic2.ContainsKey(itemName))
                {
                    // The whole list from each side is stored, not just the rows that differ, so
                    // the result tables show every row of that tuple name.
                    dic.Add(itemName, new List<List<Tuple>>() { tupleDic1[itemName], tupleDic2[itemName] });
                }
                else if (tupleDic1.ContainsKey(itemName))
                {
                    dic.Add(itemName, new List<List<Tuple>>() { tupleDic1[itemName], null });
                }
                else
                {
                    dic.Add(itemName, new List<List<Tuple>>() { null, tupleDic2[itemName] });
                }
            }

            #endregion

            return dic;
        }
        /// <summary>
        /// 比较两份元组
        /// </summary>
        /// <param name="mainFactDic">主元组表</param>
        /// <param name="subFactDic">副元组表</param>
        /// <returns>返回元组名称</returns>
        private List<string> ComparerTuples(Dictionary<string, List<Tuple>> mainFactDic, Dictionary<string, List<Tuple>> subFactDic)
        {
            // Returns the tuple names that exist on one side only, plus the names on both sides
            // whose rows differ as a multiset of value strings. Row order does not matter: main
            // ["|a|b", "|a|b"] against sub ["|a|b"] leaves one unmatched main row, so the name is
            // reported.
            var returnList = new List<string>();
            foreach (var mainFact in mainFactDic)
            {
                var isMatching = true;
                if (subFactDic.ContainsKey(mainFact.Key))
                {
                    var mainTupleList = mainFactDic[mainFact.Key];
                    var subTupleList = subFactDic[mainFact.Key];

                    // 元组的Item排序
                    var itemOrder = new List<string>();
                    // Column order comes only from the first main tuple's facts. Item names that
                    // appear only in other tuples, or only on the sub side, are not part of the
                    // comparison string.
                    foreach (Fact fact in mainTupleList[0].Facts)
                    {
                        if (!itemOrder.Contains(fact.Name))
                        {
                            itemOrder.Add(fact.Name);
                        }
                    }

                    //转换为字符串并比较
                    var mainQueue = new List<string>();
                    // Lists built by GetTupleDic are never empty, so index 0 above exists for
                    // every key.
                    foreach (var tuple in mainTupleList)
                    {
                        mainQueue.Add(GetTupleValueStr(itemOrder, tuple));
                    }
                    foreach (var tuple in subTupleList)
                    {
                        // List.Remove deletes a single matching string, so duplicate rows must
                        // appear the same number of times on both sides to match.
                        if (!mainQueue.Remove(GetTupleValueStr(itemOrder, tuple)))
                        {
                            isMatching = false;
                            break;
                        }
                    }

                    //将两个表不匹配的元组名称记录
                    if (!isMatching || mainQueue.Count > 0)
                    {
                        // A name is also reported when the sub side runs out before all main rows
                        // were removed.
                        returnList.Add(mainFact.Key);
                    }
                }
                else
                {
                    // Names present only in the main dictionary are always reported.
                    returnList.Add(mainFact.Key);
                }
            }

            // Names present only in the sub dictionary are appended after every main-side name.
            foreach (var subFact in subFactDic)
            {
                if (!mainFactDic.ContainsKey(subFact.Key))
                {
                    returnList.Add(subFact.Key);
                }
            }
            return returnList;
        }
        /// <summary>
        /// 将Tuple内容转换为字符串
        /// </summary>
        /// <param name="itemOrder">Item的名称排序</param>
        private string GetTupleValueStr(List<string> itemOrder, Tuple tuple)
        {
            // Builds one "|"-prefixed segment per name in itemOrder. For example, with order [A,
            // B] and a tuple holding A = " 1 " and no B, the result is "|1|".
            var returnStr = "";
            foreach (var itemName in itemOrder)
            {
                // Only the first fact with each name is used, so repeated names inside one tuple
                // contribute only their first value.
                var fact = tuple.Facts.Find((f) => f.Name == itemName);

                // A matching fact that is not an Item (for example, a nested tuple) produces an
                // empty segment, the same as a missing fact.
                var item = fact as Item;

                if (item != null)
                {
                    returnStr += "|" + StripHT(item.Value);
                }
                else
                {
                    returnStr += "|";
                }
            }
            return returnStr;
        }

        public static string StripHT(string strHtml)
        {
            // Fast path: if none of the four markers occur, the value is only trimmed. Otherwise
            // the markers are mapped to each other, em tags and tag-like text are removed, and
            // then the markers and &quot; are dropped. Both diff detection and display go through
            // this, so a change here changes what counts as different.
            if (!strHtml.Contains("amp;nbsp;") &&
                !strHtml.Contains("lt;/td&gt;") &&
                !strHtml.Contains("&gt;") &&
                !strHtml.Contains("&;"))
            {
                return strHtml.Trim();
            }
            // Trace for "a&lt;em&gt;b&lt;/em&gt;": it contains "&gt;", so the fast path is
            // skipped. The em markers are removed, and the result is "ab".
            string strOutput = strHtml.Replace("amp;nbsp;", "&gt;").Replace("lt;/td&gt;", "&;");
            strOutput = strOutput.Replace("&lt;em&gt;", "").Replace("&lt;/em&gt;", "");
            // The pattern matches tag-like text with no spaces or '>' inside, such as "<br/>" or
            // "<p>". A tag with attributes, like "<a href=x>", contains a space and is left in
            // place.
            Regex objRegExp = new Regex("<[^> ]*?/?>", RegexOptions.IgnoreCase);

            string strOutput2 = objRegExp.Replace(strOutput, "");
            strOutput2 = strOutput2.Replace("&gt;", "");
            strOutput2 = strOutput2.Replace("&;", "");

            strOutput2 = strOutput2.Replace("&quot;", "");
            return strOutput2.Trim();

        }
        #endregion

        #endregion

        #region	窗口操作

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the background task waits until each UI update has
        /// run before continuing.
        /// </summary>
        private void Invoke(Action action)
        {
            view.Dispatcher.Invoke(action);
        }
        #endregion

        #region	模型对象

        #region	属性

        /// <summary>
        /// This and the following setters ignore assignments of an equal value, so no
        /// PropertyChanged is raised. For the list and XbrlInfo properties the check is by
        /// reference.
        /// </summary>
        public string PdfFilePath
        {
            get
            {
                return pdfFilePath;
            }
            set
            {
                if (pdfFilePath == value) { return; }
                pdfFilePath = value;
                RaisePropertyChanged(() => PdfFilePath);
            }
        }

        public string XbrlFilePath
        {
            get
            {
                return xbrlFilePath;
            }
            set
            {
                if (xbrlFilePath == value) { return; }
                xbrlFilePath = value;
                RaisePropertyChanged(() => XbrlFilePath);
            }
        }

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                if (isBusy == value) { return; }
                isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public View CurrentView
        {
            get
            {
                return currentView;
            }
            set
            {
                if (currentView == value) { return; }
                currentView = value;
                RaisePropertyChanged(() => CurrentView);
            }
        }

        public XbrlInfo XbrlInfoFromPDF
        {
            get { return xbrlInfoFromPDF; }
            set
            {
                if (xbrlInfoFromPDF == value) { return; }
                xbrlInfoFromPDF = value;
                RaisePropertyChanged(() => XbrlInfoFromPDF);
            }
        }

        public XbrlInfo XbrlInfoFromFile
        {
            get { return xbrlInfoFromFile; }
            set
            {
                if (xbrlInfoFromFile == value) { return; }
                xbrlInfoFromFile = value;
                RaisePropertyChanged(() => XbrlInfoFromFile);
            }
        }

        public List<DiffItemModel> DiffItems
        {
            get { return diffItems; }
            set
            {
                if (diffItems == value) { return; }
                diffItems = value;
                RaisePropertyChanged(() => DiffItems);
            }
        }

        public List<DiffTupleModel> DiffTuples
        {
            get { return diffTuples; }
            set
            {
                if (diffTuples == value) { return; }
                diffTuples = value;
                RaisePropertyChanged(() => DiffTuples);
            }
        }

        /// <summary>
        /// Null lists count as zero. The value is derived and raises no change notification of its
        /// own, so it is read right after DiffItems and DiffTuples are assigned.
        /// </summary>
        public int DiffCount
        {
            get
            {
                var result = 0;

                if (diffItems != null)
                {
                    result += diffItems.Count;
                }

                if (diffTuples != null)
                {
                    result += diffTuples.Count;
                }

                return result;
            }
        }

        public string Msg
        {
            get
            {
                return msg;
            }
            set
            {
                if (msg == value) { return; }
                msg = value;
                RaisePropertyChanged(() => Msg);
            }
        }
        #endregion

        #region	命令
        /// <summary>
        /// Created in the constructor through InitCommands and never replaced.
        /// </summary>
        public RelayCommand SelectPdfFileCommand { get; private set; }

        public RelayCommand SelectXbrlFileCommand { get; private set; }

        public RelayCommand CompareCommand { get; private set; }
        #endregion

        /// <summary>
        /// 窗口状态
        /// </summary>
        public enum View
        {
            /// <summary>
            /// As the first member it has value 0, which is the default of currentView, so the
            /// window starts in the file-selection state.
            /// </summary>
            SelectFile, //选择Pdf或Xbrl文件
            CompareResult //显示对比结果
        }

        #region  XBRL核心数据封装
        /// <summary>
        /// Holds one side of the comparison: raw text, parsed instance and report configuration.
        /// The item and tuple dictionaries are added later by CalItemsDicAndTupeDic.
        /// </summary>
        public class XbrlInfo
        {
            //1.XBRL文件
            private string fileContent;
            private XbrlInstance instance;
            //2.报告代码   
            private ReportConfig config;

            /// <summary>
            /// The path is read twice, once as text and once by XbrlInstance. The config is
            /// resolved from the report code together with the location of the first root schema of
            /// the instance's taxonomy.
            /// </summary>
            public XbrlInfo(string xbrlInstanceFilePath, string reportCode)
            {
                FileContent = ReadAllFileContent(xbrlInstanceFilePath);

                Instance = new XbrlInstance(xbrlInstanceFilePath);

                // Config.Code is what ComparePdf compares first. Two files whose codes resolve to
                // different configurations are never diffed item by item.
                Config = Configuration.GetConfig(reportCode, Instance.Taxonomy.RootSchemas.FirstOrDefault().Location.Location);
            }
            /// <summary>
            /// 读取XBRL文件内容
            /// </summary>
            private string ReadAllFileContent(string filePath)
            {
                // FileShare.ReadWrite allows reading a file that another process still holds open
                // for writing. The bytes are decoded as UTF-8.
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);

                    return Encoding.UTF8.GetString(bytes);
                }
            }
            /// <summary>
            /// 计算不同类型的项
            /// </summary>
            public void CalItemsDicAndTupeDic()
            {
                #region	得到Item
                // Must be called before ItemsDic or TuplesDic are read, because both stay null
                // until then.
                ItemsDic = GetItemDic(Instance);
                #endregion

                #region	得到Tuple
                TuplesDic = GetTupleDic(Instance);
                #endregion
            }

            public string FileContent
            {
                get { return fileContent; }
                private set
                {
                    fileContent = value;
                }
            }

            public XbrlInstance Instance
            {
                get { return instance; }
                private set
                {
                    instance = value;
                }
            }

            public ReportConfig Config
            {
                get { return config; }
                private set
                {
                    config = value;
                }
            }

            /// <summary>
            /// Returns the largest year among all context end and instant dates, starting from
            /// 1900. For example, contexts with end year 2021 and instant year 2020 give 2021. With
            /// no contexts, or no instance, the result is 1900.
            /// </summary>
            public int ReportYear
            {
                get
                {
                    if (instance == null) { return 1900; }

                    int result = 1900;

                    // End and instant years are both checked for every context, so whichever
                    // period kind a context uses can raise the result.
                    foreach (var context in instance.Contexts)
                    {
                        if (context.Period.EndDate.Year > result)
                        {
                            result = context.Period.EndDate.Year;
                        }

                        if (context.Period.InstantDate.Year > result)
                        {
                            result = context.Period.InstantDate.Year;
                        }
                    }

                    return result;
                }
            }

            #region	提取数据


            /// <summary>
            /// Keyed by item name concatenated with context reference, with no separator between
            /// them.
            /// </summary>
            private Dictionary<string, Item> itemsDic;

            /// <summary>
            /// 提取数据项数据
            /// </summary>
            public Dictionary<string, Item> ItemsDic
            {
                get { return itemsDic; }
                private set
                {
                    itemsDic = value;
                }
            }

            private Dictionary<string, List<XBRLKernel.Tuple>> tuplesDic;

            /// <summary>
            /// 提取元组数据
            /// </summary>
            public Dictionary<string, List<Tuple>> TuplesDic
            {
                get { return tuplesDic; }
                private set
                {
                    tuplesDic = value;
                }
            }

            #endregion

            #region	输出形式2，用Dictionary类型保存Item数据

            /// <summary>
            /// 提取所有数据项的数据
            /// </summary>
            private Dictionary<string, Item> GetItemDic(XbrlInstance xbrlInstance)
            {
                // Only Item facts are collected. Tuples are handled by GetTupleDic.
                var returnDic = new Dictionary<string, Item>();
                foreach (var fact in xbrlInstance.Facts)
                {
                    var item = fact as Item;

                    if (item != null)
                    {
                        // When two facts share the same name and context, the first one wins and
                        // later ones are dropped from the comparison.
                        if (!returnDic.ContainsKey(item.Name + item.ContextRefName))
                        {
                            returnDic.Add(item.Name + item.ContextRefName, item);
                        }
                    }
                }
                return returnDic;
            }
            #endregion

            #region	输出形式2，用Dictionary类型保存Tuple数据

            /// <summary>
            /// 提取所有元组的数据
            /// </summary>
            private Dictionary<string, List<Tuple>> GetTupleDic(XbrlInstance xbrlInstance)
            {
                // Groups every Tuple fact by name in document order. Each list created here has at
                // least one element, which ComparerTuples relies on.
                var returnDic = new Dictionary<string, List<Tuple>>();
                foreach (var fact in xbrlInstance.Facts)
                {
                    var tuple = fact as Tuple;

                    if (tuple != null)
                    {
                        // Repeated tuples with the same name are appended, so one key holds all
                        // rows of a repeating tuple.
                        if (returnDic.ContainsKey(tuple.Name))
                        {
                            returnDic[tuple.Name].Add(tuple);
                        }
                        else
                        {
                            returnDic.Add(tuple.Name, new System.Collections.Generic.List<Tuple>() { tuple });
                        }
                    }
                }
                return returnDic;
            }

            #endregion
        }
        #endregion


        #region	DiffItemModel 数据项的不同之处
        /// <summary>
        /// One row of the item diff. It takes the pair from GetItemsDiff, where index 0 is the PDF
        /// item and index 1 is the file item, either possibly null.
        /// </summary>
        public class DiffItemModel
        {
            private Item item;

            //数据项中文标签
            private string zhLabel;

            //上下年级标识
            private string context;

            //新值
            private string mainValue;

            //旧值
            private string subValue;

            /// <summary>
            /// The pair is never both null, because GetItemsDiff only creates pairs with at least
            /// one item present.
            /// </summary>
            public DiffItemModel(XbrlInstance instance, List<Item> items)
            {
                // The label and context come from whichever item exists, preferring the PDF side.
                if (items[0] != null)
                {
                    Item = items[0];
                }
                else
                {
                    Item = items[1];
                }
                ZhLabel = instance.Taxonomy.GetZhLabel(item.SchemaElement, "");
                // Requires at least three non-empty '_'-separated parts in the context reference.
                // For example, "a_b_c_I" gives "c".
                Context = Item.ContextRefName.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries)[2];
                // Context references ending in "_I" get a suffix appended to the label, so period
                // and instant values of the same element can be told apart.
                ZhLabel += (Item.ContextRefName.EndsWith("_I") ? "年末值" : "");

                // MainValue shows the PDF side and SubValue the file side, both normalised by
                // StripHT, with an empty string for a missing side.
                if (items[0] != null)
                {
                    MainValue = ComparePdfWindowViewModel.StripHT(items[0].Value);
                }
                else
                {
                    MainValue = "";
                }

                if (items[1] != null)
                {
                    SubValue = ComparePdfWindowViewModel.StripHT(items[1].Value);
                }
                else
                {
                    SubValue = "";
                }
            }

            public Item Item
            {
                get { return item; }
                private set { item = value; }
            }

            public string ZhLabel
            {
                get { return zhLabel; }
                private set { zhLabel = value; }
            }

            public string Context
            {
                get { return context; }
                private set { context = value; }
            }

            public string MainValue
            {
                get { return mainValue; }
                private set { mainValue = value; }
            }

            public string SubValue
            {
                get { return subValue; }
                private set { subValue = value; }
            }

        }

        #endregion


        #region	DiffTupleModel 数据元组不同之处
        /// <summary>
        /// One row of the tuple diff. It turns each side's list of tuples into a DataTable for grid
        /// display.
        /// </summary>
        public class DiffTupleModel
        {
            /// <summary>
            /// Kept for label lookups when the column headers are built in ToDataTable.
            /// </summary>
            private XbrlInstance instance;
            /// <summary>
            /// 映射元组名称的表头以用于DataGrid列绑定
            /// </summary>
            private class TableColumn
            {
                public string EleName { get; set; }

                public string ChEleName { get; set; }

                public string ContextRef { get; set; }

                /// <summary>
                /// Two columns are equal only when element name, Chinese label and context
                /// reference all match, which lets the HashSet in ToDataTable remove duplicate
                /// headers.
                /// </summary>
                public override bool Equals(object obj)
                {
                    if (obj == null) { return false; }

                    if (obj is TableColumn)
                    {
                        var temp = obj as TableColumn;
                        return EleName == temp.EleName && ChEleName == temp.ChEleName && ContextRef == temp.ContextRef;
                    }
                    else
                    {
                        return false;
                    }
                }

                /// <summary>
                /// Equal objects concatenate to the same string, so they hash alike. Different
                /// triples that happen to concatenate identically only collide, because Equals
                /// still tells them apart.
                /// </summary>
                public override int GetHashCode()
                {
                    return string.Format("{0}{1}{2}", EleName, ChEleName, ContextRef).GetHashCode();
                }
            }

            //数据项中文标签
            private string zhLabel;

            //新值
            private DataTable mainValue;

            //旧值
            private DataTable subValue;


            /// <summary>
            /// tuples[0] is the PDF side and tuples[1] the file side. At least one is non-null, and
            /// any non-null list has at least one element.
            /// </summary>
            public DiffTupleModel(XbrlInstance instance, List<List<Tuple>> tuples)
            {
                this.instance = instance;
                Tuple firstTuple;
                // The label comes from the first tuple of whichever side exists, preferring the
                // PDF side.
                if (tuples[0] != null)
                {
                    firstTuple = tuples[0][0];
                }
                else
                {
                    firstTuple = tuples[1][0];
                }
                ZhLabel = instance.Taxonomy.GetZhLabel(firstTuple.SchemaElement, "");

                // A missing side gives a null table rather than an empty one.
                MainValue = ToDataTable(tuples[0]);
                SubValue = ToDataTable(tuples[1]);
            }

            public string ZhLabel
            {
                get { return zhLabel; }
                private set { zhLabel = value; }
            }

            public DataTable MainValue
            {
                get { return mainValue; }
                private set { mainValue = value; }
            }

            public DataTable SubValue
            {
                get { return subValue; }
                private set { subValue = value; }
            }

            #region	TupleConvert
            /// <summary>
            /// Builds one column per distinct (element, label, context) among the Item facts, then
            /// one row per tuple that holds at least one Item.
            /// </summary>
            private DataTable ToDataTable(List<Tuple> tuples)
            {
                // A null or empty list returns null, which the bound SubValue or MainValue shows
                // as no table.
                if (tuples == null || tuples.Count == 0) { return null; }



                // Column order follows this set's enumeration order, not the order in which the
                // facts appear in the tuples.
                HashSet<TableColumn> colHash = new HashSet<TableColumn>();

                //获取表格表头(每个列标题由2部分组成：标题中文名(同一标题肯能会对应多个c版本)和c版本)
                foreach (var tuple in tuples)
                {

                    if (tuple.Facts != null && tuple.Facts.Count > 0)
                    {
                        foreach (var fact in tuple.Facts)
                        {
                            if (fact is Item)
                            {
                                var tableColumn = new TableColumn()
                                {
                                    EleName = fact.Name,
                                    ChEleName = instance.Taxonomy.GetZhLabel(fact.SchemaElement, ""),
                                    ContextRef = (fact as Item).ContextRefName
                                };

                                if (!colHash.Contains(tableColumn))
                                {
                                    colHash.Add(tableColumn);
                                }
                            }
                        }
                    }

                }

                DataTable t = new DataTable();

                var colDic = new Dictionary<DataColumn, TableColumn>();


                // Headers normally use the Chinese label alone. The context-based suffix is added
                // only when the same element name occurs with several contexts or labels.
                foreach (var col in colHash)
                {
                    //如果标题相同但命名空间不同，在名字后加上c标签，以区分
                    string columnName = col.ChEleName;
                    if (colHash.Count(col2 => col2.EleName == col.EleName) > 1)
                    {
                        // The context reference is shown in brackets after removing every "_X_"
                        // where X is one of 2, 0, 4, D or C. For example, "A_2_B" becomes "AB".
                        columnName = string.Format("{0}【{1}】", col.ChEleName, Regex.Replace(col.ContextRef, @"_[204DC]_", "", RegexOptions.IgnoreCase));
                    }


                    // If two headers still produce the same column name, only the first gets a
                    // column and a colDic entry, so the later one's values are not shown.
                    if (!t.Columns.Contains(columnName))
                    {
                        DataColumn dataCol = new DataColumn(columnName);
                        t.Columns.Add(dataCol);

                        colDic[dataCol] = col;
                    }
                }


                foreach (var tuple in tuples)
                {
                    // Tuples without any Item fact produce no row at all, rather than an empty
                    // row.
                    if (tuple.Facts != null && tuple.Facts.Where(f => f is Item).Count() > 0)
                    {
                        DataRow row = t.NewRow();
                        foreach (var kv in colDic)
                        {
                            // Each cell takes the first Item matching both element name and
                            // context reference. Cells with no match stay DBNull.
                            var fact = tuple.Facts.FirstOrDefault(f => f is Item && (f as Item).Name == kv.Value.EleName && (f as Item).ContextRefName == kv.Value.ContextRef);
                            if (fact != null) { row[kv.Key] = StripHT((fact as Item).Value); }
                        }
                        t.Rows.Add(row);
                    }

                }
                return t;


            }

            /// <summary>  
            /// list转换datatable  
            /// </summary>  
            /// <param name="list">需要转换的list</param>  
            /// <param name="propertyName">datatable的列名</param>  
            public static DataTable ToDataTable(IList<List<string>> list, params string[] propertyName)
            {
                // Works on its own data, apart from the instance-based overload. An empty list
                // returns a table with no columns even when names are given.
                DataTable result = new DataTable();
                if (list.Count > 0)
                {
                    foreach (string attribute in propertyName)
                    {
                        // Names longer than 10 characters are cut to 10. If that name is taken,
                        // the first 9 characters plus a counter from 1 are used. For example, two
                        // "ABCDEFGHIJKL" names become "ABCDEFGHIJ" and "ABCDEFGHI1".
                        if (attribute.Length > 10)
                        {
                            int num = 1;
                            if (!result.Columns.Contains(attribute.Remove(10)))
                            {
                                result.Columns.Add(attribute.Remove(10), typeof(string));
                                continue;
                            }
                            // The counter rises until a free name is found, so a third long name
                            // with the same prefix would become "ABCDEFGHI2".
                            while (result.Columns.Contains(attribute.Remove(9) + num.ToString()))
                            {
                                num++;
                            }
                            result.Columns.Add(attribute.Remove(9) + num.ToString(), typeof(string));
                        }
                        else
                        {
                            result.Columns.Add(attribute, typeof(string));
                        }
                    }
                    for (int j = 0; j < list.Count; j++)
                    {
                        string[] values = list[j].ToArray();
                        // Values are placed by position into the columns in the order they were
                        // added, and the row is added as accepted rather than pending.
                        result.LoadDataRow(values, true);
                    }
                }
                return result;
            }
            #endregion
        }
        #endregion
    }
    #endregion
}
