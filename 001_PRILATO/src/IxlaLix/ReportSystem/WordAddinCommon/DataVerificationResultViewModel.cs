/*
 * Turns an XBRL validation result into lists that a Word add-in panel binds to, writes them to a
 * text report, and moves the Word selection to the content control behind a chosen error. SetData
 * must run first. It takes its own proxy of the document, reads the document's content controls
 * once, builds the XBRL mapping, sorts each error kind into its own model list and raises change
 * notifications. The nested model classes turn raw errors into labels, year texts and formatted
 * numbers, either when they are built or each time a property is read. The SelectCorrespondingCC
 * overloads look up the mappings for an error, pick one with the shared times counter so that
 * repeated calls cycle through several locations, and select that control in print view. Release
 * disposes the document proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using IxlaLix.ReportSystem.WordSolution;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using NetOffice.WordApi;
using XBRLKernel;
using System.Windows.Forms;
using System.IO;
using System.Windows;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;


namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// View model behind the verification result panel. Commands switch between the error list and
    /// the two detail pages. The Word fields are set only by SetData, so every
    /// SelectCorrespondingCC overload depends on SetData having run first.
    /// </summary>
    public class DataVerificationResultViewModel : ViewModelBase
    {
        /// <summary>
        /// Index of the next candidate location for SelectCorrespondingCC. All overloads share it,
        /// and it is not reset when the argument changes; each call sets it back to 0 only when it
        /// is not below the new candidate count. Example: with three matches, successive calls
        /// select index 0, 1 and 2, then 0 again.
        /// </summary>
        private int times = 0;
        /// <summary>
        /// Pages of the panel. CurrentView holds the page shown, and ShowErrorList,
        /// ShowSelectedSummationError and ShowSelectedEquationError switch it.
        /// </summary>
        public enum View { ErrorList, SummationErrorDetail, EquationErrorDetail };
        /// <summary>
        /// This class's own proxy of the Word document, made by WordHelper.DuplicateDocProxy in
        /// SetData. SetData disposes it before replacing it, and Release disposes it at the end.
        /// </summary>
        Document wordDoc = null;
        /// <summary>
        /// Application taken from the proxy. It is used only to attach and detach the selection
        /// change handler for controls in a header or footer.
        /// </summary>
        NetOffice.WordApi.Application wordApp = null;
        /// <summary>
        /// Maps XBRL elements to content controls of the document; rebuilt on each SetData call.
        /// </summary>
        XbrlMapping xbrlMapping;
        /// <summary>
        /// Content controls of the document, looked up with ItemMapping.CCid values. The dictionary
        /// is filled once per SetData call, so controls added to the document later are not found
        /// by the lookups.
        /// </summary>
        Dictionary<string, ContentControl> contentControls = null;
        /// <summary>
        /// 勾稽不配错误
        /// </summary>
        private List<SummationErrorModel> summationErrors;
        /// <summary>
        /// The setter always assigns and notifies, even for the same list, unlike the setters
        /// further down that check for equality first.
        /// </summary>
        public List<SummationErrorModel> SummationErrors
        {
            get { return summationErrors; }
            set
            {
                summationErrors = value;
                this.RaisePropertyChanged(() => SummationErrors);
            }
        }

        /// <summary>
        /// 选中的勾稽不配错误
        /// </summary>
        private SummationErrorModel selectedSummationError;
        public SummationErrorModel SelectedSummationError
        {
            get
            {
                return selectedSummationError;
            }
            set
            {
                // Setting the same selection again raises no change notification.
                if (selectedSummationError == value)
                    return;

                selectedSummationError = value;
                this.RaisePropertyChanged(() => SelectedSummationError);
            }
        }

        /// <summary>
        /// 计算不匹配
        /// </summary>
        private List<EquationErrorModel> equationErrors;
        public List<EquationErrorModel> EquationErrors
        {
            get { return equationErrors; }
            set
            {
                equationErrors = value;
                this.RaisePropertyChanged(() => EquationErrors);
            }
        }

        /// <summary>
        /// 选中的计算不匹配
        /// </summary>
        private EquationErrorModel selectedEquationError;
        public EquationErrorModel SelectedEquationError
        {
            get
            {
                return selectedEquationError;
            }
            set
            {
                if (selectedEquationError == value)
                    return;

                selectedEquationError = value;
                this.RaisePropertyChanged(() => SelectedEquationError);
            }
        }

        /// <summary>
        /// 存在性错误
        /// </summary>
        private List<ExistenceErrorModel> existenceErrors;
        public List<ExistenceErrorModel> ExistenceErrors
        {
            get { return existenceErrors; }
            set
            {
                existenceErrors = value;
                this.RaisePropertyChanged(() => ExistenceErrors);
            }
        }

        /// <summary>
        /// 结构错误
        /// </summary>
        private List<StructureErrorModel> structureErrors;
        public List<StructureErrorModel> StructureErrors
        {
            get { return structureErrors; }
            set
            {
                structureErrors = value;
                this.RaisePropertyChanged(() => StructureErrors);
            }
        }
        /// <summary>
        /// 重复项
        /// </summary>
        private List<RepeatItemsModel> repeatItems;
        public List<RepeatItemsModel> RepeatItems
        {
            get { return repeatItems; }
            set
            {
                // Compares references only. SetData always builds a new list, so a new result
                // notifies even when its contents match the old one.
                if (repeatItems == value)
                    return;

                repeatItems = value;
                this.RaisePropertyChanged(() => RepeatItems);
            }
        }
        /// <summary>
        /// Assertion
        /// </summary>
        private List<AssertionResultModel> assertionResults;
        public List<AssertionResultModel> AssertionResults
        {
            get { return assertionResults; }
            set
            {
                if (assertionResults == value)
                    return;

                assertionResults = value;
                this.RaisePropertyChanged(() => AssertionResults);
            }
        }
        /// <summary>
        /// 当前页
        /// </summary>
        private View currentView;
        public View CurrentView
        {
            get { return currentView; }
            set
            {
                if (currentView == value)
                    return;

                currentView = value;
                this.RaisePropertyChanged(() => CurrentView);
            }
        }

        /// <summary>
        /// Sets the starting page through the field, so no change notification fires here, and
        /// wires the four commands to their private handlers.
        /// </summary>
        public DataVerificationResultViewModel()
        {
            currentView = View.ErrorList;
            ExportValidationResultCommand = new GalaSoft.MvvmLight.Command.RelayCommand(ExportValidationResult);
            ShowErrorListCommand = new GalaSoft.MvvmLight.Command.RelayCommand(ShowErrorList);
            ShowSelectedEquationErrorCommand = new GalaSoft.MvvmLight.Command.RelayCommand<DataVerificationResultViewModel.EquationErrorModel>(ShowSelectedEquationError);
            ShowSelectedSummationErrorCommand = new GalaSoft.MvvmLight.Command.RelayCommand<DataVerificationResultViewModel.SummationErrorModel>(ShowSelectedSummationError);
        }
        /// <summary>
        /// 校验
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <param name="validationResult"></param>
        internal void SetData(XbrlInstance xbrlInstance, ValidationResult validationResult, Document wordDoc)
        {
            // On a repeated SetData call, the proxy of the previous document is released before a
            // new one is taken.
            if (this.wordDoc != null)
                this.wordDoc.Dispose();

            // The caller keeps its own document object. All work below uses this duplicate, which
            // Release disposes.
            this.wordDoc = WordHelper.DuplicateDocProxy(wordDoc);
            this.wordApp = this.wordDoc.Application;
            // Content controls and mapping are read only here. The SelectCorrespondingCC overloads
            // rely on this snapshot.
            this.contentControls = WordHelper.GetAllContentControlsDic(this.wordDoc);
            this.xbrlMapping = new XbrlMapping(this.wordDoc);
            // XbrlInfo is built from the parameter, not from the duplicated proxy. Its ReportYear
            // and GongGaoRiQi supply the year texts of the summation and repeat item models.
            XbrlInfo info = new XbrlInfo(wordDoc);
            // Errors are collected into local lists and published only at the end, so bound views
            // receive each list once, fully filled.
            var sumErrs = new List<SummationErrorModel>();
            var eqErrs = new List<EquationErrorModel>();
            var existenceErrs = new List<ExistenceErrorModel>();
            var structureErrs = new List<StructureErrorModel>();

            // A null error collection is skipped and leaves the matching list empty.
            if (validationResult.AllErrors != null)
            {
                foreach (var vr in validationResult.AllErrors)
                {
                    // From AllErrors, only summation errors and the four structural kinds
                    // (context, unit, item, tuple) are kept. Any other error type is dropped.
                    if (vr is SummationError)
                    {
                        // Passing GongGaoRiQi as the date makes SummationErrorModel take its
                        // calendar-number branch whenever the date is present.
                        var sumItem = new SummationErrorModel(xbrlInstance, vr as SummationError, info.ReportYear, info.GongGaoRiQi);
                        sumErrs.Add(sumItem);
                    }
                    else if (vr is IContextError
                        || vr is IUnitError
                        || vr is IItemError
                        || vr is ITupleError)
                    {
                        var cei = new StructureErrorModel(vr, xbrlInstance);
                        structureErrs.Add(cei);
                    }
                }
            }
            // From AllExtErrors, only equation and existence errors are kept.
            if (validationResult.AllExtErrors != null)
            {
                foreach (var vr in validationResult.AllExtErrors)
                {
                    if (vr is EquationError)
                    {
                        // Equation errors receive ReportYear only. A year that is not above zero
                        // makes EquationErrorModel write relative year words instead of numbers.
                        var eqItem = new EquationErrorModel(xbrlInstance, vr as EquationError, info.ReportYear);
                        eqErrs.Add(eqItem);
                    }
                    else if (vr is ExistenceError)
                    {
                        var em = new ExistenceErrorModel(vr as ExistenceError, xbrlInstance);
                        existenceErrs.Add(em);
                    }
                }
            }
            // Repeat items and assertion results map one to one. A null source gives an empty list
            // rather than null, so bindings and the export always see a list.
            if (validationResult.RepeatItems != null)
            {
                this.RepeatItems = validationResult.RepeatItems.Select(i => new RepeatItemsModel(i, xbrlInstance, info)).ToList();
            }
            else
                this.RepeatItems = new List<RepeatItemsModel>();
            if (validationResult.AllAssertionResults != null)
            {
                this.AssertionResults = validationResult.AllAssertionResults.Select(i => new AssertionResultModel(xbrlInstance, i)).ToList();
            }
            else
                this.AssertionResults = new List<AssertionResultModel>();

            // Published only after every model is built; each setter raises its own change
            // notification.
            this.SummationErrors = sumErrs;
            this.EquationErrors = eqErrs;
            this.ExistenceErrors = existenceErrs;
            this.StructureErrors = structureErrs;
            // A new result always returns the panel to the error list, so a detail page never
            // shows an error from the previous run.
            this.CurrentView = View.ErrorList;
        }
        /// <summary>
        /// 导出
        /// </summary>
        private void ExportValidationResult()
        {
            // A cancelled dialog returns null, and the export ends without writing anything.
            var path = SelectFileToExport();
            if (string.IsNullOrEmpty(path))
                return;
            StringBuilder sb = new StringBuilder();

            // The first line carries the current month, day and time of the export.
            sb.AppendLine("错误数量：" + DateTime.Now.ToString("MM月dd日 HH:mm") + "匡算错误报告");

            // Sections follow a fixed order: summation, equation, existence, structure, then
            // assertions. A null or empty list adds no section, and repeat items are not exported.
            ExportSummationErrors(sb);

            ExportEquationErrors(sb);

            ExportExistenceErrors(sb);

            ExportStructureErrors(sb);

            ExportAssertion(sb);

            try
            {
                // The whole report is written in one call as UTF-8. Any write failure is shown to
                // the user in a message box, and nothing else happens.
                File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
            }
            catch (Exception xcp)
            {
                System.Windows.MessageBox.Show(string.Format("导出失败，原因：{0}", xcp.Message));
            }
        }
        /// <summary>
        /// 选择导出文件
        /// </summary>
        /// <returns></returns>
        private string SelectFileToExport()
        {
            // The dialog suggests a .txt name and asks before overwriting an existing file.
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.AddExtension = true;
            sfd.DefaultExt = ".txt";
            sfd.OverwritePrompt = true;
            sfd.CheckFileExists = false;
            sfd.OverwritePrompt = true;
            string defaultFileName = "匡算校验规则";
            if (!string.IsNullOrEmpty(defaultFileName))
                sfd.FileName = defaultFileName;
            sfd.Filter = "文本文档(*.txt)|*.txt|所有文件(*.*)|*.*";
            sfd.Title = "导出为";
            // Loops until the user cancels, which returns null, or picks a path that is not an
            // existing file reported open by WinAPI.IsFileOpened. Picking an open file shows a
            // message and then the dialog again.
            while (true)
            {
                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string filePath = sfd.FileName;
                    if (File.Exists(filePath) && WinAPI.IsFileOpened(filePath))
                    {
                        System.Windows.MessageBox.Show("导出文件失败，文件已被其他应用程序打开，请先关闭程序再导出。");
                        continue;
                    }
                    else
                        return filePath;
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// 导出勾稽错误
        /// </summary>
        /// <param name="sb"></param>
        private void ExportSummationErrors(StringBuilder sb)
        {
            // Each summation error gives a label line and a formula line. Example: count items A:1
            // and B:2, with sum label S and report value 4, give "  A:1=B:2 S:4≠" followed by two
            // trailing spaces.
            if (SummationErrors != null && SummationErrors.Count > 0)
            {
                sb.AppendLine("【求和勾稽出错】");
                foreach (var sumerror in SummationErrors)
                {
                    sb.AppendLine("  科目：" + sumerror.ZhLabel + "：");

                    var rightStr = "  ";
                    foreach (var countItem in sumerror.CountItems)
                    {
                        rightStr += countItem.ZhLabel + ":" + countItem.Value + "=";
                    }
                    // Drops the "=" after the last count item. With no count items, it drops one
                    // of the two leading spaces instead, so Remove never sees an empty string.
                    rightStr = rightStr.Remove(rightStr.Length - 1, 1);
                    rightStr = rightStr + " " + sumerror.ZhLabel + ":" + sumerror.ReportValue + "≠";

                    sb.AppendLine(rightStr + "  ");
                }
                sb.AppendLine();
            }
        }
        /// <summary>
        /// 导出计算不配
        /// </summary>
        /// <param name="sb"></param>
        private void ExportEquationErrors(StringBuilder sb)
        {
            // Each equation error prints its label line and then StatementForExport, with labels
            // and fact values already filled in.
            if (EquationErrors != null && EquationErrors.Count > 0)
            {
                sb.AppendLine("【汇总勾稽出错】");
                foreach (var eqerror in EquationErrors)
                {
                    sb.AppendLine("  科目：" + eqerror.ZhLabel + "：");
                    sb.AppendLine("  " + eqerror.StatementForExport + "  ");
                }
                sb.AppendLine();
            }
        }
        /// <summary>
        /// 导出存在性
        /// </summary>
        /// <param name="sb"></param>
        private void ExportExistenceErrors(StringBuilder sb)
        {
            // Each existence error is one line holding the label and the message that
            // ExistenceErrorModel chose.
            if (ExistenceErrors != null && ExistenceErrors.Count > 0)
            {
                sb.AppendLine("【非空校验】");
                foreach (var existenceErr in ExistenceErrors)
                {
                    sb.AppendLine("  科目：" + existenceErr.ZhLabel + "，错误原因：" + existenceErr.Message + "  ");
                }
                sb.AppendLine();
            }
        }
        /// <summary>
        /// 导出结构校验
        /// </summary>
        /// <param name="sb"></param>
        private void ExportStructureErrors(StringBuilder sb)
        {
            // For context and unit errors, ZhLabel holds the context or unit id rather than a
            // taxonomy label.
            if (StructureErrors != null && StructureErrors.Count > 0)
            {
                sb.AppendLine("【XBRL结构校验】");
                foreach (var cserr in StructureErrors)
                {
                    sb.AppendLine("  科目：" + cserr.ZhLabel + "，错误原因：" + cserr.Message + "  ");
                }
                sb.AppendLine();
            }
        }
        /// <summary>
        /// 导出Assertion
        /// </summary>
        /// <param name="sb"></param>
        private void ExportAssertion(StringBuilder sb)
        {
            // Assertion lines are the raw result messages, with no label in front.
            if (AssertionResults != null && AssertionResults.Count > 0)
            {
                sb.AppendLine("【自定义校验规则】");
                foreach (var ar in AssertionResults)
                {
                    sb.AppendLine(ar.Result.Message + "  ");
                }
                sb.AppendLine();
            }
        }
        /// <summary>
        /// 显示SelectedSummationError的详细
        /// </summary>
        private void ShowSelectedSummationError(SummationErrorModel err)
        {
            // The selection is set before the page, so when the CurrentView change is raised the
            // detail page already reads the new error.
            SelectedSummationError = err;
            CurrentView = View.SummationErrorDetail;
        }
        /// <summary>
        /// 显示SelectedEquationError的详细
        /// </summary>
        private void ShowSelectedEquationError(EquationErrorModel err)
        {
            // Same order as for summation errors: selection first, then the page.
            SelectedEquationError = err;
            CurrentView = View.EquationErrorDetail;
        }
        /// <summary>
        /// 显示错误列表
        /// </summary>
        private void ShowErrorList()
        {
            CurrentView = View.ErrorList;
        }
        /// <summary>
        /// 勾稽不配错误
        /// </summary>
        public class SummationErrorModel
        {
            XbrlInstance instance;
            /// <summary>
            /// 构造
            /// </summary>
            /// <param name="instance"></param>
            /// <param name="sumErr"></param>
            public SummationErrorModel(XbrlInstance instance, SummationError sumErr, int year, DateTime? date = null)
            {
                this.Item = sumErr;
                this.instance = instance;
                // The label of the sum concept names the whole error; an empty text is the
                // fallback passed to GetZhLabel.
                this.ZhLabel = instance.Taxonomy.GetZhLabel(sumErr.SumConcept, "");
                // The context name is turned into a year text taken from its third '_' part. Any
                // exception, such as a name with fewer than three parts, is swallowed, and the
                // context keeps the value it had at that point.
                string context = sumErr.ContextRefName;
                try
                {
                    // With a date, the codes become calendar numbers; without one, they become
                    // relative year words, using the same replacement order.
                    if (date != null)
                    {
                        if (context == "duration")
                            context = "ic_duration";

                        // With year 2020, "F" becomes "2020", "FY" becomes "2019" and "FY-1"
                        // becomes "2018", while "ic" becomes the date as yyyyMMdd. "FY-1" must be
                        // replaced before "FY", and "FY" before "F"; otherwise the shorter code
                        // would consume part of the longer one.
                        context = context.Split('_')[2]
                            .Replace("FY-1", (year - 2).ToString())
                            .Replace("FY", (year - 1).ToString())
                            .Replace("F", year.ToString())
                            .Replace("ic", date.Value.ToString("yyyyMMdd"))
                            .Replace("_ic", "");
                    }
                    else
                        context = context.Split('_')[2]
                            .Replace("FY-1", "上一年度的对比年度")
                            .Replace("FY", "上一年度")
                            .Replace("F", "报告年度")
                            .Replace("ic", "本公司")
                            .Replace("_ic", "");
                }
                catch { }
                this.Context = context;

                // Each ContItem becomes a CountItemModel, whose WeightedValue is built from its
                // displayed, already rounded Value.
                this.CountItems = sumErr.ContItems.Select(i => new CountItemModel(instance, i)).ToList();

                // The computed sum is rounded to the decimals of the reported sum fact. Without
                // that fact, the decimals of the first count item that has a fact are used; with
                // no such item, the raw decimal sum text is kept. Example: weighted values 1.234
                // and 2 with Decimals 2 give "3.23".
                if (sumErr.SumItem != null)
                    this.ComputeSum = Round(CountItems.Sum(i => i.WeightedValue).ToString(), sumErr.SumItem.Decimals);
                else
                {
                    string v = CountItems.Sum(i => i.WeightedValue).ToString();
                    var fin = CountItems.FirstOrDefault(ci => ci.Item.Item != null);
                    if (fin != null)
                    {
                        v = Round(v, fin.Item.Item.Decimals);
                    }
                    this.ComputeSum = v;
                }
            }

            /// <summary>
            /// Formats a number text with thousands separators. A positive dec keeps exactly dec
            /// fraction digits; zero or negative rounds to a whole number. Math.Round rounds half
            /// to even, so 2.5 with dec 0 gives "2", and 1234.567 with dec 2 gives "1,234.57".
            /// Parsing uses the current culture, and a non-numeric input throws.
            /// </summary>
            private string Round(string oldValue, int dec)
            {
                if (dec > 0)
                    return Math.Round(Convert.ToDouble(oldValue), dec).ToString("#,0." + new string('0', dec));
                else
                    return Math.Round(Convert.ToDouble(oldValue), 0).ToString("#,0");
            }

            public SummationError Item { get; private set; }
            /// <summary>
            /// 中文名
            /// </summary>
            public string ZhLabel { get; private set; }
            /// <summary>
            /// 数据上下文
            /// </summary>
            public string Context { get; private set; }
            /// <summary>
            /// 报告值
            /// </summary>
            public string ReportValue
            {
                get
                {
                    // Uses the rounded value of the reported sum fact, formatted like ComputeSum.
                    // Without a sum fact, a fixed text reports that the sum was not filled in.
                    if (Item.SumItem != null)
                        return Round(Item.SumItem.RoundedValue.ToString(), Item.SumItem.Decimals);
                    else
                        return "求和项未填报";
                }
            }

            /// <summary>
            /// 计算值
            /// </summary>
            public string ComputeSum { get; private set; }

            /// <summary>
            /// 错误信息
            /// </summary>
            public string ErrorMsg
            {
                get
                {
                    // Rebuilt on each read from ReportValue and ComputeSum.
                    return string.Format("报告值与匡算值不等，报告值为{0}，汇总计算值为{1}", ReportValue, ComputeSum);
                }
            }

            /// <summary>
            /// 求和项
            /// </summary>
            public List<CountItemModel> CountItems { get; private set; }
        }
        /// <summary>
        /// 待求和项模型
        /// </summary>
        public class CountItemModel
        {
            /// <summary>
            /// Item
            /// </summary>
            public ContItem Item { get; private set; }
            /// <summary>
            /// 权重
            /// </summary>
            public string WeightStr { get; private set; }
            /// <summary>
            /// 值
            /// </summary>
            public string Value
            {
                get
                {
                    // Returns null when the count item has no fact or the fact has no value.
                    // WeightedValue then counts the item as zero, because Convert.ToDecimal of a
                    // null string returns 0.
                    if (Item != null && Item.Item != null && Item.Item.Value != null)
                    {
                        decimal n;
                        // A text that does not parse leaves n at 0, so it is displayed as 0
                        // instead of failing.
                        decimal.TryParse(Item.Item.Value, out n);
                        // Positive Decimals fix the number of fraction digits; for example, 1234.5
                        // with Decimals 2 gives "1,234.50". Otherwise the value is shown as a
                        // whole number with separators.
                        if (Item != null && Item.Item != null && Item.Item.Decimals > 0)
                            return n.ToString("#,0." + new string('0', Item.Item.Decimals));
                        else
                            return n.ToString("#,0");
                    }
                    else
                        return null;
                }
            }
            /// <summary>
            /// 权重值
            /// </summary>
            public decimal WeightedValue
            {
                get
                {
                    // Parses the formatted Value back, with thousands separators allowed under the
                    // current culture, and multiplies it by the weight, so the sum uses each item
                    // at its displayed precision. Example: Value "1,234.50" with weight -1 gives
                    // -1234.50.
                    return Convert.ToDecimal(Value) * Item.Weight;
                }
            }
            /// <summary>
            /// 中文名
            /// </summary>
            public string ZhLabel { get; private set; }
            /// <summary>
            /// 构造
            /// </summary>
            /// <param name="instance"></param>
            /// <param name="countItem"></param>
            public CountItemModel(XbrlInstance instance, ContItem countItem)
            {
                this.Item = countItem;
                // Sign text for display: weight 1 gives "+", -1 gives "-", 0.5 gives "+0.5" and -2
                // gives "-2". A weight of 0 falls through to the last branch and gives "0".
                if (this.Item.Weight == 1.0m)
                    this.WeightStr = "+";
                else if (this.Item.Weight == -1.0m)
                    this.WeightStr = "-";
                else if (this.Item.Weight > 0m)
                    this.WeightStr = "+" + this.Item.Weight.ToString();
                else
                    this.WeightStr = this.Item.Weight.ToString();
                this.ZhLabel = instance.Taxonomy.GetZhLabel(countItem.Concept, "");
            }
        }
        /// <summary>
        /// 计算不匹配
        /// </summary>
        public class EquationErrorModel
        {
            XbrlInstance instance;
            /// <summary>
            /// Matches element tokens in an equation statement: a name of letters, digits and
            /// colons, an underscore, one or more of the listed context codes, and optionally a
            /// bracketed digit from 1 to 9. Each match value is then used as a key into
            /// FactValueDic.
            /// </summary>
            static Regex regex = new Regex(@"[0-9a-zA-Z\:]+\_(ic|duration|FY|FY-1|instant|Report|Prior|Basic|return|day_1|terminal|equity)+(|\[[1-9]{1}\])+");
            /// <summary>
            /// Matches only the suffix of such a token, starting at the underscore, so removing it
            /// leaves the element name. Example: "abc_FY" splits into element "abc" and context
            /// "_FY".
            /// </summary>
            static Regex regexContext = new Regex(@"_(ic|duration|FY|FY-1|instant|Report|Prior|Basic|return|day_1|terminal|equity)+(|\[[1-9]{1}\])+");
            public EquationErrorModel(XbrlInstance instance, EquationError item, int year)
            {
                this.Item = item.Equation;
                this.instance = instance;
                // MainEx picks the side of the equation that holds the main fact: the right string
                // when set, otherwise the left. A missing key throws from the constructor, because
                // this lookup is outside any try.
                this.MainItem = Item.FactValueDic[Item.MainEx ? Item.RightStr : Item.LeftStr];
                this.ZhLabel = instance.Taxonomy.GetZhLabel(Item.FactValueDic[Item.MainEx ? Item.RightStr : Item.LeftStr].SchemaElement, "");
                this.CountItems = new List<CountItemForVipModel>();
                // Builds one display row per distinct fact referenced in the statement. A token
                // whose fact cannot be found gets a placeholder row instead.
                foreach (Match match in regex.Matches(Item.Statement))
                {
                    string fullele = match.Value;
                    string context = regexContext.Match(fullele).Value;
                    string ele = fullele.Replace(context, "");
                    try
                    {
                        // Same year replacement as SummationErrorModel, but driven by year alone.
                        // A year above zero gives calendar years, so 2020 turns "FY" into "2019";
                        // "ic" is left as it is here.
                        if (year > 0)
                            context = context.Split('_').Last()
                                .Replace("FY-1", (year - 2).ToString())
                                .Replace("FY", (year - 1).ToString())
                                .Replace("F", year.ToString())
                                .Replace("_ic", "");
                        else
                            context = context.Split('_').Last()
                                .Replace("FY-1", "上一年度的对比年度")
                                .Replace("FY", "上一年度")
                                .Replace("F", "报告年度")
                                .Replace("_ic", "");

                        Item fact = Item.FactValueDic[match.Value];
                        // A fact used more than once in the statement is listed only once, by
                        // comparing it with == against the stored Item of each row.
                        if (!CountItems.Exists(i => i.Item == fact))
                            CountItems.Add(new CountItemForVipModel(instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(ele), ""), context, Round(fact.Value, fact.Decimals), fact));
                    }
                    catch
                    {
                        // When the fact lookup or any step above throws, a row with the
                        // placeholder value "—" and no Item is added, once per label and context
                        // pair. Failures inside this fallback are ignored.
                        try
                        {
                            if (!CountItems.Exists(i => i.ZhLabel == instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(ele), "") && i.Context == context && i.Value == "—"))
                                CountItems.Add(new CountItemForVipModel(instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(ele), ""), context, "—"));
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }


            /// <summary>
            /// Unlike SummationErrorModel.Round, a text that does not convert to a finite number is
            /// returned unchanged; for example, "abc" stays "abc". Any other text is formatted the
            /// same way.
            /// </summary>
            private string Round(string oldValue, int dec)
            {
                try
                {
                    double t = Convert.ToDouble(oldValue);
                    if (double.IsInfinity(t))
                        throw new Exception();
                }
                catch
                {
                    return oldValue;
                }
                if (dec > 0)
                    return Math.Round(Convert.ToDouble(oldValue), dec).ToString("#,0." + new string('0', dec));
                else
                    return Math.Round(Convert.ToDouble(oldValue), 0).ToString("#,0");
            }

            public Equation Item { get; private set; }
            public Item MainItem { get; private set; }
            public string ZhLabel { get; private set; }
            public string Statement
            {
                get
                {
                    // Rebuilds the statement on each read. Every token is replaced by its label
                    // followed by its context suffix, with "_report", "_return", "_resale" and
                    // "_day_1" removed. A token whose label lookup throws is left unchanged.
                    // Replace acts on all occurrences, so a repeated token is fully handled on its
                    // first match.
                    string statment = Item.Statement;
                    foreach (Match match in regex.Matches(Item.Statement))
                    {
                        string fullele = match.Value;
                        string context = regexContext.Match(fullele).Value;
                        string ele = fullele.Replace(context, "");

                        try
                        {
                            statment = statment.Replace(match.Value, instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(ele), "") + context
                                .Replace("_report", "")
                                .Replace("_return", "")
                                .Replace("_resale", "")
                                .Replace("_day_1", ""));
                        }
                        catch
                        {

                        }
                    }
                    return statment;
                }
            }
            public string StatementForExport
            {
                get
                {
                    // Export form of the statement. Each token becomes its label followed by the
                    // fact value in parentheses, or by a no-data marker when FactValueDic lacks
                    // the key. Semicolons then become double spaces.
                    string statment = Item.Statement;
                    foreach (Match match in regex.Matches(Item.Statement))
                    {
                        string fullele = match.Value;
                        string context = regexContext.Match(fullele).Value;
                        string ele = fullele.Replace(context, "");

                        try
                        {
                            statment = statment.Replace(match.Value, instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(ele), "") + "(" + Item.FactValueDic[match.Value].Value + ")");
                        }
                        catch
                        {
                            statment = statment.Replace(match.Value, instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(ele), "") + "(无法找到数据)");
                        }
                    }
                    statment = statment.Replace(";", "  ");
                    return statment;
                }
            }
            public string RightValue
            {
                get
                {
                    // Both sides are evaluated by the Equation on each read and rounded to
                    // GetDimention() digits, so ErrorMsg shows them at the same precision.
                    return Round(Item.RightValue().ToString(), Item.GetDimention());
                }
            }
            public string LeftValue
            {
                get
                {
                    return Round(Item.LeftValue().ToString(), Item.GetDimention());
                }
            }

            public string ErrorMsg
            {
                get
                {
                    return string.Format("左侧值与右侧值不相等，左侧值为{0}，右侧数值为{1}", LeftValue, RightValue);
                }
            }

            public List<CountItemForVipModel> CountItems { get; private set; }
        }
        /// <summary>
        /// 名值对模型
        /// </summary>
        public class CountItemForVipModel
        {
            public Item Item { get; private set; }
            public string Value { get; private set; }

            public string ZhLabel { get; private set; }

            public string Context { get; private set; }

            public CountItemForVipModel(string zHLabel, string context, string value, Item item = null)
            {
                // The value is re-formatted when it parses as a double; the default parse style
                // accepts thousands separators. The item's positive Decimals set the fraction
                // digits; otherwise the value becomes a whole number. A text that does not parse,
                // such as the "—" placeholder, is kept as given. Example: "1,234.567" with no item
                // gives "1,235".
                double dValue;
                bool success = double.TryParse(value, out dValue);
                int dec = 0;
                if (item != null && item.Decimals > 0)
                    dec = item.Decimals;
                if (success)
                {
                    this.Value = dValue.ToString(dec > 0 ? "#,0." + new string('0', dec) : "#,0");
                }
                else
                    this.Value = value;

                this.ZhLabel = zHLabel;
                this.Context = context;
                this.Item = item;
            }
        }
        /// <summary>
        /// 存在性错误
        /// </summary>
        public class ExistenceErrorModel
        {
            public ExistenceErrorModel(ExistenceError existenceError, XbrlInstance xbrlInstance)
            {
                this.Item = existenceError;
                var tax = xbrlInstance.Taxonomy;


                // The label falls back to the raw element name when the taxonomy has no such
                // element.
                var le = tax.GetElement(existenceError.Existence.Element);
                if (le != null)
                    this.ZhLabel = tax.GetZhLabel(le, "");
                else
                    this.ZhLabel = existenceError.Existence.Element;

                // The message depends on two things: whether the rule has a condition, and whether
                // it carries a Regex. An empty Regex means the value is required; a non-empty one
                // means the value's format failed. With a condition, the message also names the
                // condition element (its label, or the raw name) and the value it is compared
                // with.
                if (!existenceError.Existence.HasCondition())
                {
                    if (String.IsNullOrEmpty(Item.Existence.Regex))
                        Message = "当前数值不可为空";
                    else
                        Message = "当前数值格式不符合要求";
                }
                else
                {
                    var conEle = tax.GetElement(existenceError.Existence.Condition.Element);

                    string name = existenceError.Existence.Condition.Element;
                    if (conEle != null)
                    {
                        name = tax.GetZhLabel(conEle, "");
                    }
                    if (String.IsNullOrEmpty(Item.Existence.Regex))
                        Message = string.Format("当[{0}]等于{1}时，该单元格的值不可为空", name, existenceError.Existence.Condition.Value);
                    else
                        Message = string.Format("当[{0}]等于{1}时，该单元格的值格式不符合要求", name, existenceError.Existence.Condition.Value);
                }
            }

            public ExistenceError Item { get; private set; }
            public string Message { get; private set; }
            public string ZhLabel { get; private set; }
        }
        /// <summary>
        /// 结构错误
        /// </summary>
        public class StructureErrorModel
        {
            public StructureErrorModel(XbrlErrorBase err, XbrlInstance xbrlInstance)
            {
                var tax = xbrlInstance.Taxonomy;
                // Only item errors set Item, so SelectCorrespondingCC returns at once for context,
                // unit and tuple errors. An error of none of the four kinds leaves ZhLabel null.
                if (err is IItemError)
                {
                    this.Item = (err as IItemError).Item;
                    this.ZhLabel = tax.GetZhLabel(this.Item.SchemaElement, "");
                }
                else if (err is IContextError)
                {
                    this.ZhLabel = (err as IContextError).Context.Id;
                }
                else if (err is IUnitError)
                {
                    this.ZhLabel = (err as IUnitError).Unit.Id;
                }
                else if (err is ITupleError)
                {
                    var tp = (err as ITupleError).Tuple;
                    this.ZhLabel = tax.GetZhLabel(tp.SchemaElement, "");
                }
                this.Message = err.ErrorMessage;
            }

            public string Message { get; private set; }
            public string ZhLabel { get; private set; }
            public Item Item { get; private set; }
        }
        /// <summary>
        /// 重复项模型
        /// </summary>
        public class RepeatItemsModel
        {
            public RepeatItemsModel(string repeatItem, XbrlInstance xbrlInstance, XbrlInfo info)
            {
                // The input is an element name and a context joined by "+_+". Without that
                // separator, a[1] throws from the constructor, since it sits outside the try
                // below.
                var a = repeatItem.Split(new string[] { "+_+" }, StringSplitOptions.None);
                EleName = a[0];
                Context = a[1];
                var tax = xbrlInstance.Taxonomy;
                string y = "";
                try
                {
                    // Year comes from the third '_'-separated part of the context. The base year
                    // is ReportYear when it is above 2000, otherwise the year of GongGaoRiQi. A
                    // final "F" gives the base year, and a final digit d gives the base year minus
                    // d. In the "FY" branch, the base year minus one is used, less the last digit
                    // after "FY-" when present. Any failure sets "未知".
                    y = Context.Split(new char[] { '_' }, StringSplitOptions.None)[2];
                    // Example with ReportYear 2020: "x_y_FY" gives 2019, "x_y_FY-2" gives 2017,
                    // "x_y_F" gives 2020, and "x_y_1" gives 2019.
                    if (y.Contains("FY"))
                    {
                        Regex r = new Regex(@"FY(\-[1-9]+|)");
                        string FY = r.Match(y).Value.Replace("FY", "").Replace("-", "");
                        if (FY.Length > 0)
                            FY = FY.Remove(0, FY.Length - 1);
                        int dDate = info.ReportYear > 2000 ? info.ReportYear : info.GongGaoRiQi.Year;
                        if (FY == "")
                            y = (dDate - 1).ToString();
                        else
                            y = (dDate - 1 - Convert.ToInt32(FY)).ToString();
                    }
                    else
                    {
                        string FY = y.Remove(0, y.Length - 1);
                        int dDate = info.ReportYear > 2000 ? info.ReportYear : info.GongGaoRiQi.Year;
                        if (FY == "F")
                            y = dDate.ToString();
                        else
                            y = (dDate - Convert.ToInt32(FY)).ToString();
                    }
                }
                catch
                {
                    y = "未知";
                }
                Year = y;
                // As in ExistenceErrorModel, the label falls back to the element name. Every
                // repeat item gets the same fixed message.
                var le = tax.GetElement(EleName);
                if (le != null)
                    this.ZhLabel = tax.GetZhLabel(le, "");
                else
                    this.ZhLabel = EleName;
                Message = "疑似重复项。";
            }

            public string EleName { get; private set; }
            public string Year { get; private set; }
            public string Context { get; private set; }
            public string Message { get; private set; }
            public string ZhLabel { get; private set; }
        }
        /// <summary>
        /// 断言模型
        /// </summary>
        public class AssertionResultModel
        {
            /// <summary>
            /// Keeps only the result. Its Message feeds the export, and its Items or Concepts drive
            /// SelectCorrespondingCC.
            /// </summary>
            public AssertionResultModel(XbrlInstance xbrlInstance, AssertionResult result)
            {
                this.Result = result;
            }
            public AssertionResult Result { get; private set; }
        }

        /// <summary>
        /// Commands bound by the panel; each is set once, in the constructor.
        /// </summary>
        public RelayCommand ExportValidationResultCommand { get; private set; }

        public RelayCommand<SummationErrorModel> ShowSelectedSummationErrorCommand { get; private set; }

        public RelayCommand<EquationErrorModel> ShowSelectedEquationErrorCommand { get; private set; }

        public RelayCommand ShowErrorListCommand { get; private set; }

        /// <summary>
        /// Locates the cell of one count item. The mappings of its concept name are filtered to
        /// those whose ContextId equals the fact's context, and then one of them is picked with
        /// times.
        /// </summary>
        public void SelectCorrespondingCC(CountItemModel si)
        {
            var itemMappings = this.xbrlMapping.FindMappingByEleName(si.Item.Concept.Name);

            List<ItemMapping> IM = new List<ItemMapping>();
            foreach (var im in itemMappings)
            {
                if (im is ItemMapping)
                {
                    var item = im as ItemMapping;
                    if (item.ContextId == si.Item.ContextRefName)
                    {
                        IM.Add(item);
                    }
                }
            }
            int count = IM.Count;
            // With no mapping there is nothing to select, and times is left unchanged.
            if (count == 0)
                return;
            // Resets the shared counter when it was left beyond this list by calls on a longer
            // one.
            if (!(times < count))
                times = 0;
            var st = IM[times];
            ContentControl cc;
            // A mapping with no matching control in the snapshot still advances times, so the next
            // call tries the next mapping.
            if (contentControls.TryGetValue(st.CCid, out cc))
            {
                try
                {
                    // The using blocks dispose the NetOffice range and window proxies. The range
                    // is selected, the window is switched to print view, and the range is selected
                    // again so that the selection is set once more after the view change.
                    using (var range = cc.Range)
                    {
                        range.Select();
                        using (var window = wordDoc.ActiveWindow)
                        {
                            window.View.Type = NetOffice.WordApi.Enums.WdViewType.wdPrintView;
                        }
                        range.Select();
                    }
                }
                catch (Exception ex) { LogHelper.LogErrMsg(ex); }
            }
            // Any COM failure above is logged and still lets times advance.
            times++;
        }

        public void SelectCorrespondingCC(SummationErrorModel si)
        {
            // Same steps as the count item overload, but looked up by the sum concept and the
            // error's context.
            var itemMappings = this.xbrlMapping.FindMappingByEleName(si.Item.SumConcept.Name);
            List<ItemMapping> IM = new List<ItemMapping>();
            foreach (var im in itemMappings)
            {
                if (im is ItemMapping)
                {
                    var item = im as ItemMapping;
                    if (item.ContextId == si.Item.ContextRefName)
                    {
                        IM.Add(item);
                    }
                }
            }
            int count = IM.Count;
            if (count == 0)
                return;
            if (!(times < count))
                times = 0;
            var st = IM[times];
            ContentControl cc;
            if (contentControls.TryGetValue(st.CCid, out cc))
            {
                try
                {
                    using (var range = cc.Range)
                    {
                        range.Select();
                        using (var window = wordDoc.ActiveWindow)
                        {
                            window.View.Type = NetOffice.WordApi.Enums.WdViewType.wdPrintView;
                        }
                        range.Select();
                    }
                }
                catch (Exception ex) { LogHelper.LogErrMsg(ex); }
            }
            times++;
        }
        public void SelectCorrespondingCC(ExistenceErrorModel si)
        {
            // The context goes into the lookup itself, so there is no further filter; every result
            // that is an ItemMapping becomes a candidate.
            var itemMappings = this.xbrlMapping.FindMappingByEleName(si.Item.Existence.Element, si.Item.Existence.Context);
            List<ItemMapping> IM = new List<ItemMapping>();
            foreach (var im in itemMappings)
            {
                if (im is ItemMapping)
                {
                    var item = im as ItemMapping;
                    IM.Add(item);
                }
            }
            // Unlike the overloads above, a missing mapping or control is shown to the user as
            // well as logged.
            if (IM.Count == 0)
            {
                System.Windows.MessageBox.Show("找不到对应的数据填报映射，无法定位。");
                LogHelper.LogErrMsg(string.Format("已经找不到对应的数据填报映射了，项目名为{0}。", si.Item.Existence.Element));
                return;
            }
            // Keeps only mappings whose control exists in the snapshot, so times cycles over cells
            // that can actually be located.
            var ccItemAndMappingDic = GetMappingControlDic(IM);
            if (ccItemAndMappingDic.Count == 0)
            {
                System.Windows.MessageBox.Show("已经无法找到要求数据填报在模板内的实际位置，无法定位。");
                LogHelper.LogErrMsg(string.Format("已经找不到对应的数据填报映射了，项目名为{0}。", si.Item.Existence.Element));
                return;
            }
            int count = ccItemAndMappingDic.Count;
            if (!(times < count))
                times = 0;
            // The counter indexes the key list of the dictionary built for this call.
            var st = ccItemAndMappingDic.Keys.ToList()[times];
            ContentControl cc = ccItemAndMappingDic[st];
            try
            {
                using (var range = cc.Range)
                {
                    range.Select();
                    using (var window = wordDoc.ActiveWindow)
                    {
                        window.View.Type = NetOffice.WordApi.Enums.WdViewType.wdPrintView;
                    }
                    range.Select();

                    // When the header/footer information of the range reads 1, a selection change
                    // handler is attached so that the next selection change restores print view;
                    // see Application_WindowSelectionChange. Each such call attaches one more
                    // handler.
                    if ((int)range.get_Information(NetOffice.WordApi.Enums.WdInformation.wdHeaderFooterType) == 1)
                    {
                        if (wordApp != null)
                            wordApp.WindowSelectionChangeEvent += Application_WindowSelectionChange;
                    }

                    range.Select();
                    range.Select();
                }
            }
            catch (Exception ex) { LogHelper.LogErrMsg(ex); }
            times++;
        }
        public void SelectCorrespondingCC(StructureErrorModel si)
        {
            // Only item structure errors have an Item to locate; all others return here without a
            // message.
            if (si.Item == null)
                return;
            var itemMappings = this.xbrlMapping.FindMappingByEleName(si.Item.SchemaElement.Name, si.Item.ContextRefName);
            List<ItemMapping> IM = new List<ItemMapping>();
            foreach (var im in itemMappings)
            {
                if (im is ItemMapping)
                {
                    var item = im as ItemMapping;
                    IM.Add(item);
                }
            }
            if (IM.Count == 0)
            {
                System.Windows.MessageBox.Show("找不到对应的数据填报映射，无法定位。");
                LogHelper.LogErrMsg(string.Format("已经找不到对应的数据填报映射了，项目名为{0}。", si.Item.SchemaElement.Name));
                return;
            }
            var ccItemAndMappingDic = GetMappingControlDic(IM);
            if (ccItemAndMappingDic.Count == 0)
            {
                System.Windows.MessageBox.Show("已经无法找到要求数据填报在模板内的实际位置，无法定位。");
                LogHelper.LogErrMsg(string.Format("已经找不到对应的数据填报映射了，项目名为{0}。", si.Item.SchemaElement.Name));
                return;
            }
            int count = ccItemAndMappingDic.Count;
            if (!(times < count))
                times = 0;
            var st = ccItemAndMappingDic.Keys.ToList()[times];
            ContentControl cc = ccItemAndMappingDic[st];
            try
            {
                using (var range = cc.Range)
                {
                    range.Select();

                    using (var window = wordDoc.ActiveWindow)
                    {
                        window.View.Type = NetOffice.WordApi.Enums.WdViewType.wdPrintView;
                    }
                    range.Select();


                    if ((int)range.get_Information(NetOffice.WordApi.Enums.WdInformation.wdHeaderFooterType) == 1)
                    {
                        if (wordApp != null)
                            wordApp.WindowSelectionChangeEvent += Application_WindowSelectionChange;
                    }

                    range.Select();
                    range.Select();
                }
            }
            catch (Exception ex) { LogHelper.LogErrMsg(ex); }
            times++;
        }
        public void SelectCorrespondingCC(RepeatItemsModel si)
        {
            // Repeat items are found through the mapping dictionary, keyed by element name plus
            // context. A missing key is logged, and the call returns without advancing times.
            var itemMappingDic = this.xbrlMapping.GetItemMappingDictionary(true);
            List<ItemMapping> IM = new List<ItemMapping>();
            try
            {
                IM = itemMappingDic[si.EleName + si.Context];
            }
            catch
            {
                LogHelper.LogErrMsg(new Exception("疑似重复项定位发现错误"));
                return;
            }
            int count = IM.Count;
            if (!(times < count))
                times = 0;
            var st = IM[times];
            ContentControl cc;
            if (contentControls.TryGetValue(st.CCid, out cc))
            {
                try
                {
                    using (var range = cc.Range)
                    {
                        range.Select();
                        using (var window = wordDoc.ActiveWindow)
                        {
                            window.View.Type = NetOffice.WordApi.Enums.WdViewType.wdPrintView;
                        }
                        range.Select();
                    }
                }
                catch (Exception ex) { LogHelper.LogErrMsg(ex); }
            }
            times++;
        }
        public void SelectCorrespondingCC(EquationErrorModel si)
        {
            var itemMappingDic = this.xbrlMapping.GetItemMappingDictionary(true);
            List<ItemMapping> IM = new List<ItemMapping>();

            try
            {
                // Located by the main fact of the equation, keyed by its Name plus ContextRefName
                // in the same dictionary.
                IM = itemMappingDic[si.MainItem.Name + si.MainItem.ContextRefName];
            }
            catch
            {
                LogHelper.LogErrMsg(new Exception("疑似重复项定位发现错误"));
                return;
            }
            int count = IM.Count;
            if (!(times < count))
                times = 0;
            var st = IM[times];
            ContentControl cc;
            if (contentControls.TryGetValue(st.CCid, out cc))
            {
                try
                {
                    using (var range = cc.Range)
                    {
                        range.Select();
                        using (var window = wordDoc.ActiveWindow)
                        {
                            window.View.Type = NetOffice.WordApi.Enums.WdViewType.wdPrintView;
                        }
                        range.Select();
                    }
                }
                catch (Exception ex) { LogHelper.LogErrMsg(ex); }
            }
            times++;
        }
        public void SelectCorrespondingCC(CountItemForVipModel si)
        {
            var itemMappingDic = this.xbrlMapping.GetItemMappingDictionary(true);
            List<ItemMapping> IM = new List<ItemMapping>();

            try
            {
                // Placeholder rows have no Item, so building the key throws here as well, and the
                // call only logs.
                IM = itemMappingDic[si.Item.SchemaElement.Name + si.Item.ContextRefName];
            }
            catch
            {
                LogHelper.LogErrMsg(new Exception("疑似重复项定位发现错误"));
                return;
            }
            int count = IM.Count;
            if (!(times < count))
                times = 0;
            var st = IM[times];
            ContentControl cc;
            if (contentControls.TryGetValue(st.CCid, out cc))
            {
                try
                {
                    using (var range = cc.Range)
                    {
                        range.Select();
                        using (var window = wordDoc.ActiveWindow)
                        {
                            window.View.Type = NetOffice.WordApi.Enums.WdViewType.wdPrintView;
                        }
                        range.Select();
                    }
                }
                catch (Exception ex) { LogHelper.LogErrMsg(ex); }
            }
            times++;
        }
        /// <summary>
        /// 断言结果看位置
        /// </summary>
        /// <param name="si"></param>
        public void SelectCorrespondingCC(AssertionResultModel si)
        {
            var IM = new List<ItemMapping>();
            // Facts named by the assertion come first, and their mappings must match both element
            // name and context. Only when there are no facts are mappings matched by concept name
            // alone, which makes every context of that concept a candidate.
            if (si.Result.Items != null && si.Result.Items.Count > 0)
            {
                foreach (var item in si.Result.Items)
                {
                    var m = xbrlMapping.ItemMappings.Where(
                        (itemMapping) =>
                            itemMapping.EleName == item.SchemaElement.Name && itemMapping.ContextId == item.ContextRefName);
                    // Mappings of several facts are appended in order, so repeated calls step
                    // through the facts one mapping at a time.
                    IM.AddRange(m);
                }
            }
            else if (si.Result.Concepts != null && si.Result.Concepts.Count > 0)
            {
                foreach (var c in si.Result.Concepts)
                {
                    var m = xbrlMapping.ItemMappings.Where(
                        (itemMapping) =>
                            itemMapping.EleName == c.Name);
                    IM.AddRange(m);
                }
            }
            int count = IM.Count;
            if (count == 0)
                return;
            if (!(times < count))
                times = 0;
            var st = IM[times];
            ContentControl cc;
            if (contentControls.TryGetValue(st.CCid, out cc))
            {
                try
                {
                    using (var range = cc.Range)
                    {
                        range.Select();
                        using (var window = wordDoc.ActiveWindow)
                        {
                            window.View.Type = NetOffice.WordApi.Enums.WdViewType.wdPrintView;
                        }
                        range.Select();
                    }
                }
                catch (Exception ex) { LogHelper.LogErrMsg(ex); }
            }
            times++;
        }

        /// <summary>
        /// 获取ItemMapping与Word文档ContentControl的映射字典
        /// </summary>
        /// <param name="itemMappings"></param>
        /// <returns></returns>
        private Dictionary<ItemMapping, ContentControl> GetMappingControlDic(List<ItemMapping> itemMappings)
        {
            // Mappings whose CCid is not in the snapshot are left out. Dictionary.Add throws if
            // the same mapping key occurs twice in the list.
            var result = new Dictionary<ItemMapping, ContentControl>();
            if (itemMappings != null)
            {
                foreach (var m in itemMappings)
                {
                    ContentControl cc;
                    if (contentControls.TryGetValue(m.CCid, out cc))
                    {
                        result.Add(m, cc);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Handler attached for header or footer selections. It disposes the selection proxy it
        /// receives, restores print view if the view has changed, and detaches itself only in that
        /// case; while the view stays in print view, the handler remains attached.
        /// </summary>
        private void Application_WindowSelectionChange(Selection selection)
        {
            selection.Dispose();
            using (var window = wordDoc.ActiveWindow)
            {
                if (window.View.Type != NetOffice.WordApi.Enums.WdViewType.wdPrintView)
                {
                    window.View.Type = NetOffice.WordApi.Enums.WdViewType.wdPrintView;

                    if (wordApp != null)
                        wordApp.WindowSelectionChangeEvent -= Application_WindowSelectionChange;
                }
            }
        }

        /// <summary>
        /// Disposes the document proxy taken in SetData and ignores any failure while doing so.
        /// </summary>
        public void Release()
        {
            if (wordDoc != null)
            {
                try
                {
                    wordDoc.Dispose();
                }
                catch { }
            }
        }
    }
}
