/*
 * Turns an XBRL validation result into bindable lists of error models for a Word add-in's result
 * pane, exports those lists as a text report, and moves the Word selection to the content control
 * behind a chosen error. SetData must run first. It takes its own proxy of the Word document,
 * caches that document's content controls and XBRL mappings, and sorts the errors it recognises
 * into summation, equation, existence, structure, repeat-item and assertion models. The nested
 * model classes turn raw errors into labels, context text and rounded values for display. Every
 * SelectCorrespondingCC overload shares one counter, so repeated calls step through the several
 * places an element is mapped. Release disposes the document proxy.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using static IxlaLix.ReportSystem.WordAddinCommon.LogHelperLocator;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using XBRLKernel;
using MessageBox = System.Windows.MessageBox;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Inherits MVVM Light's ViewModelBase so a view can bind to the error lists, the selected
    /// error and CurrentView through property change notifications.
    /// </summary>
    public class DataVerificationResultViewModel : ViewModelBase
    {
        /// <summary>
        /// Names the pane the view shows: the list of all errors, or the detail of one selected
        /// summation or equation error. Only SetData and the three Show methods below change it.
        /// </summary>
        public enum View
        {
            ErrorList,
            SummationErrorDetail,
            EquationErrorDetail
        }
        /// <summary>
        /// Index into the current list of candidate mappings, shared by every SelectCorrespondingCC
        /// overload. Each call uses it, then increments it, and resets it to zero once it reaches
        /// the list length, so with three mappings successive calls visit 0, 1, 2, 0. A call for a
        /// different error continues from the same count instead of starting at zero.
        /// </summary>
        private int times;
        /// <summary>
        /// Proxy created by SetData through WordHelper.DuplicateDocProxy. This class disposes it on
        /// the next SetData or in Release, and all navigation and view switching go through it.
        /// </summary>
        private Document wordDoc = null;
        /// <summary>
        /// Application of the duplicated document, used to attach and detach the selection-change
        /// handler that restores print layout.
        /// </summary>
        private NetOffice.WordApi.Application wordApp = null;
        /// <summary>
        /// Mapping between XBRL elements and content controls, rebuilt from the duplicated document
        /// on each SetData.
        /// </summary>
        private XbrlMapping xbrlMapping;
        /// <summary>
        /// Content controls of the duplicated document, keyed by the value that ItemMapping.CCid
        /// holds. The dictionary is filled once per SetData, so controls added to the document
        /// later are not found.
        /// </summary>
        private Dictionary<string, ContentControl> contentControls;

        /// <summary>
        /// Backing fields of the bindable properties further down. They are only replaced through
        /// those properties so that change notifications are raised.
        /// </summary>
        private List<SummationErrorModel> summationErrors;
        private SummationErrorModel selectedSummationError;
        private List<EquationErrorModel> equationErrors;
        private EquationErrorModel selectedEquationError;
        private List<ExistenceErrorModel> existenceErrors;
        private List<StructureErrorModel> structureErrors;
        private List<RepeatItemsModel> repeatItems;
        private List<AssertionResultModel> assertionResults;

        private View currentView;

        /// <summary>
        /// Wires the four commands. ExportValidationResult and ShowErrorList take no argument; the
        /// other two receive the clicked error model as the command parameter.
        /// </summary>
        public DataVerificationResultViewModel()
        {
            ExportValidationResultCommand = new RelayCommand(ExportValidationResult);
            ShowErrorListCommand = new RelayCommand(ShowErrorList);
            ShowSelectedEquationErrorCommand = new RelayCommand<EquationErrorModel>(ShowSelectedEquationError);
            ShowSelectedSummationErrorCommand = new RelayCommand<SummationErrorModel>(ShowSelectedSummationError);
        }

        /// <summary>
        /// Replaces all state with the results of a new validation run. It must run before any
        /// export or navigation, since those read wordDoc, contentControls and xbrlMapping.
        /// </summary>
        public void SetData(XbrlInstance xbrlInstance, ValidationResult validationResult, Document wordDoc)
        {
            // Disposes the proxy from the previous call first, so repeated calls do not keep
            // earlier proxies alive.
            if (this.wordDoc != null)
            {
                this.wordDoc.Dispose();
            }
            // Keeps its own proxy, which this class owns and disposes. The application, the
            // content-control dictionary and the mapping are all derived from this proxy and not
            // from the caller's Document.
            this.wordDoc = WordHelper.DuplicateDocProxy(wordDoc);
            this.wordApp = this.wordDoc.Application;
            this.contentControls = WordHelper.GetAllContentControlsDic(this.wordDoc);
            this.xbrlMapping = new XbrlMapping(this.wordDoc);

            // The report year and the GongGaoRiQi date come from the Document the caller passed.
            // They feed the context text of summation errors, the year filled into equation
            // operands and the year shown for repeat items.
            XbrlInfo info = new XbrlInfo(wordDoc);

            List<SummationErrorModel> summatinoErrors = new List<SummationErrorModel>();
            List<EquationErrorModel> equaltionErrors = new List<EquationErrorModel>();
            List<ExistenceErrorModel> existenceErrors = new List<ExistenceErrorModel>();
            List<StructureErrorModel> structureErrors = new List<StructureErrorModel>();
            // Errors whose type matches none of the checks below are dropped and appear in no
            // list.
            if (validationResult.AllErrors != null)
            {
                foreach (var err in validationResult.AllErrors)
                {
                    if (err is SummationError)
                    {
                        var smErr = new SummationErrorModel(xbrlInstance, err as SummationError, info.ReportYear, info.GongGaoRiQi);
                        summatinoErrors.Add(smErr);
                    }
                    else if (err is IContextError || err is IUnitError || err is IItemError || err is ITupleError)
                    {
                        var tpErr = new StructureErrorModel(err, xbrlInstance);
                        structureErrors.Add(tpErr);
                    }
                }
            }
            // Extension errors are sorted separately, into equation errors and existence errors.
            // Any other kind of extension error is dropped.
            if (validationResult.AllExtErrors != null)
            {
                foreach (var err in validationResult.AllExtErrors)
                {
                    if (err is EquationError)
                    {
                        var smErr = new EquationErrorModel(xbrlInstance, err as EquationError, info.ReportYear);
                        equaltionErrors.Add(smErr);
                    }
                    else if (err is ExistenceError)
                    {
                        ExistenceErrorModel item = new ExistenceErrorModel(err as ExistenceError, xbrlInstance);
                        existenceErrors.Add(item);
                    }
                }
            }
            // When the result has no repeat items, the property is left unchanged, so a list from
            // an earlier call stays visible. The same holds for assertion results below.
            if (validationResult.RepeatItems != null)
            {
                this.RepeatItems = validationResult.RepeatItems.Select(i => new RepeatItemsModel(i, xbrlInstance, info)).ToList();
            }
            if (validationResult.AllAssertionResults != null)
            {
                this.AssertionResults = validationResult.AllAssertionResults.Select(i => new AssertionResultModel(xbrlInstance, i)).ToList();
            }
            // Assigning through the properties raises PropertyChanged, so bound lists refresh even
            // when the same kind of list was set before.
            this.SummationErrors = summatinoErrors;
            this.EquationErrors = equaltionErrors;
            this.ExistenceErrors = existenceErrors;
            this.StructureErrors = structureErrors;


            // Returns to the list pane. The setter ignores this when the list is already shown.
            this.CurrentView = View.ErrorList;
        }

        /// <summary>
        /// Asks for a target file, builds the whole report in memory and writes it in one step. A
        /// write failure is shown in a message box instead of being thrown.
        /// </summary>
        private void ExportValidationResult()
        {
            string filePath = SelectFileToExport();
            // Null means the dialog was cancelled, so nothing is built or written.
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            // The header line carries the export time, formatted with Chinese year, month, day,
            // hour and minute markers.
            sb.AppendLine("   梳理网校验结果   " + DateTime.Now.ToString("yyyy年MM月dd日 HH时mm分") + "   ");
            // Sections are appended in a fixed order: summation, equation, existence, structure,
            // then other assertion results. A section with no entries is left out entirely,
            // heading included.
            ExportSummationErrors(sb);
            ExportEquationErrors(sb);
            ExportExistenceErrors(sb);
            ExportStructureErrors(sb);
            ExportAssertion(sb);
            try
            {
                // WriteAllText with Encoding.UTF8 replaces any existing file and starts the text
                // with a UTF-8 byte order mark.
                System.IO.File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
            }
            catch (Exception e)
            {
                // Shows a fixed hint followed by the exception message; the partly built report is
                // discarded.
                MessageBox.Show(string.Format("文件保存失败，请至少关闭3次XBRL编辑器重新生成一次报告文件后再尝试保存！({0})", e.Message));
            }
           
        }

        /// <summary>
        /// Shows a save dialog that defaults to the .txt extension. It returns the chosen path, or
        /// null when the user cancels.
        /// </summary>
        private string SelectFileToExport()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.AddExtension = true;
            sfd.DefaultExt = ".txt";
            sfd.OverwritePrompt = true;
            sfd.CheckFileExists = false;
            sfd.OverwritePrompt = true;
            string currValidationFile = "";
            if (!string.IsNullOrEmpty(currValidationFile))
            {
                sfd.FileName = currValidationFile;
            }
            sfd.Filter = "文本文件(*.txt)|*.txt|All Files|*.*";
            sfd.Title = "选择校验结果文件保存路径";
            // The loop opens the dialog again whenever the chosen file exists and
            // WinAPI.IsFileOpened reports it as open. A path is returned only after that check has
            // passed.
            while (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filePath = sfd.FileName;
                if (System.IO.File.Exists(filePath) && IxlaLix.ReportSystem.Common.WinAPI.IsFileOpened(filePath))
                {
                    MessageBox.Show("指定的文件已打开！请指定其他文件保存校验结果！");
                    continue;
                }
                return filePath;
            }
            return null;
        }

        /// <summary>
        /// Writes each summation error as its label, then a line of the form
        /// label[value]+label[value]=sum label[reported value]. For parts A = 10 and B = 5 and a
        /// sum S reported as 16, the line reads A[10]+B[5]=S[16].
        /// </summary>
        private void ExportSummationErrors(StringBuilder sb)
        {
            if (this.SummationErrors != null && this.SummationErrors.Count > 0)
            {
                sb.AppendLine("   一、计算关系校验   ");
                foreach (var i in SummationErrors)
                {
                    sb.AppendLine("   " + i.ZhLabel + "   ");
                    string equation = "";
                    foreach (var ci in i.CountItems)
                    {
                        // Every part is followed by a plus sign, and the Remove below strips the
                        // one after the last part.
                        equation += ci.ZhLabel + "[" + ci.Value + "]+";
                    }
                    equation = equation.Remove(equation.Length - 1, 1);
                    equation = equation + "=" + i.ZhLabel + "[" + i.ReportValue + "]";
                    sb.AppendLine(equation + "   ");
                }
                sb.AppendLine();
            }
        }
        
        /// <summary>
        /// Lists each equation error's label and its statement, in which every element is replaced
        /// by label[value] as built by StatementForExport.
        /// </summary>
        private void ExportEquationErrors(StringBuilder sb)
        {
            if (this.EquationErrors != null && this.EquationErrors.Count > 0)
            {
                sb.AppendLine("   二、公式关系校验   ");
                foreach (var i in EquationErrors)
                {
                    sb.AppendLine("   " + i.ZhLabel + "   ");
                    sb.AppendLine("   " + i.StatementForExport + "   ");
                }
                sb.AppendLine();
            }
        }

        

        /// <summary>
        /// Writes one line per existence error: the label, two dashes, then the message chosen in
        /// ExistenceErrorModel.
        /// </summary>
        private void ExportExistenceErrors(StringBuilder sb)
        {
            if (this.ExistenceErrors != null && this.ExistenceErrors.Count > 0)
            {
                sb.AppendLine("   三、内容完整性校验   ");
                foreach (var i in ExistenceErrors)
                {
                    sb.AppendLine("   " + i.ZhLabel + "--" + i.Message + "   ");
                }
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Uses the same layout as existence errors, with the label and the XBRL error message
        /// taken from StructureErrorModel.
        /// </summary>
        private void ExportStructureErrors(StringBuilder sb)
        {
            if (this.StructureErrors != null && this.StructureErrors.Count > 0)
            {
                sb.AppendLine("   四、文档结构校验   ");
                foreach (var i in StructureErrors)
                {
                    sb.AppendLine("   " + i.ZhLabel + "--" + i.Message + "   ");
                }
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Assertion results carry no label here; only their message is written, one per line.
        /// </summary>
        private void ExportAssertion(StringBuilder sb)
        {
            if (this.AssertionResults != null && this.AssertionResults.Count > 0)
            {
                sb.AppendLine("   其他校验错误   ");
                foreach (var i in AssertionResults)
                {
                    sb.AppendLine(i.Result.Message + "   ");
                }
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Target of ShowSelectedSummationErrorCommand. It stores the clicked error before
        /// switching to the detail pane, so the detail view finds the new selection when it
        /// appears.
        /// </summary>
        private void ShowSelectedSummationError(SummationErrorModel err)
        {
            this.SelectedSummationError = err;
            this.CurrentView = View.SummationErrorDetail;
        }

        /// <summary>
        /// Target of ShowSelectedEquationErrorCommand, following the same order as the summation
        /// case.
        /// </summary>
        private void ShowSelectedEquationError(EquationErrorModel err)
        {
            this.SelectedEquationError = err;
            this.CurrentView = View.EquationErrorDetail;
        }

        private void ShowErrorList()
        {
            this.CurrentView = View.ErrorList;
        }

        /// <summary>
        /// Selects in Word the content control of a summation part. Mappings are looked up by the
        /// concept name and kept only when they are item mappings with the same context as the
        /// part's fact.
        /// </summary>
        public void SelectCorrespondingCC(CountItemModel si)
        {
            List<Mapping> ms = this.xbrlMapping.FindMappingByEleName(si.Item.Concept.Name);
            List<ItemMapping> iMappings = new List<ItemMapping>();
            foreach (var m in ms)
            {
                if (m is ItemMapping)
                {
                    ItemMapping item = m as ItemMapping;
                    if (item.ContextId == si.Item.ContextRefName)
                    {
                        iMappings.Add(item);
                    }
                }
            }
            // When no mapping matches, nothing is selected and times is left unchanged.
            int count = iMappings.Count;
            if (count == 0)
            {
                return;
            }
            // Wraps around when an earlier call, possibly for another error with more mappings,
            // left times beyond this list.
            if (times >= count)
            {
                times = 0;
            }
            ItemMapping itemMapping = iMappings[times];
            ContentControl cc;
            // A mapping whose control is not in the cached dictionary selects nothing, but times
            // still advances below.
            if (this.contentControls.TryGetValue(itemMapping.CCid, out cc))
            {
                try
                {
                    // Range and Window are NetOffice COM proxies, so each is disposed as soon as
                    // it has been used.
                    using (var position = cc.Range)
                    {
                        // The range is selected both before and after the active window is
                        // switched to print layout, so the selection ends on the control in the
                        // layout the user is left in.
                        position.Select();
                        using (var w = this.wordDoc.ActiveWindow)
                        {
                            w.View.Type = WdViewType.wdPrintView;
                        }
                        position.Select();
                    }
                }
                catch (Exception e)
                {
                    // COM failures are only logged; the call still advances times.
                    LogHelperLocator.LogHelper.LogErrMsg(e);
                }
            }
            // Advancing after each call lets the next click on the same item move on to its next
            // mapping.
            times++;
        }



        /// <summary>
        /// Same navigation as for a part, but using the sum concept and the error's own context, so
        /// it lands on the reported total.
        /// </summary>
        public void SelectCorrespondingCC(SummationErrorModel si)
        {
            List<Mapping> ms = this.xbrlMapping.FindMappingByEleName(si.Item.SumConcept.Name);
            List<ItemMapping> iMappings = new List<ItemMapping>();
            foreach (var m in ms)
            {
                if (m is ItemMapping)
                {
                    ItemMapping item = m as ItemMapping;
                    if (item.ContextId == si.Item.ContextRefName)
                    {
                        iMappings.Add(item);
                    }
                }
            }
            int count = iMappings.Count;
            if (count == 0)
            {
                return;
            }
            if (times >= count)
            {
                times = 0;
            }
            ItemMapping itemMapping = iMappings[times];
            ContentControl cc;
            if (this.contentControls.TryGetValue(itemMapping.CCid, out cc))
            {
                try
                {
                    using (var position = cc.Range)
                    {
                        position.Select();
                        using (var w = this.wordDoc.ActiveWindow)
                        {
                            w.View.Type = WdViewType.wdPrintView;
                        }
                        position.Select();
                    }
                }
                catch (Exception e)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(e);
                }
            }
            times++;
        }


        public void SelectCorrespondingCC(ExistenceErrorModel si)
        {
            // Here the mapping lookup receives the element and the context from the existence
            // rule, and every item mapping it returns is a candidate without further filtering.
            List<Mapping> ms = this.xbrlMapping.FindMappingByEleName(si.Item.Existence.Element, si.Item.Existence.Context);
            List<ItemMapping> iMappings = new List<ItemMapping>();
            foreach (var m in ms)
            {
                if (m is ItemMapping)
                {
                    ItemMapping item = m as ItemMapping;
                    iMappings.Add(item);
                }
            }
            // Unlike the summation overloads, a missing mapping is reported to the user in a
            // message box and also logged.
            if (iMappings.Count == 0)
            {
                MessageBox.Show("该元素没有添加正确的映射或映射不正确，无法跳转定位！");
                LogHelperLocator.LogHelper.LogErrMsg(string.Format("无法找到元素{0}的CC!", si.Item.Existence.Element));
                return;
            }
            // Keeps only mappings whose control exists in the document, so times cycles over
            // reachable controls only. An empty result gets the same message and log entry.
            Dictionary<ItemMapping, ContentControl> dict = GetMappingControlDic(iMappings);
            if (dict.Count == 0)
            {
                MessageBox.Show("该元素没有添加正确的映射或映射不正确，无法跳转定位！");
                LogHelperLocator.LogHelper.LogErrMsg(string.Format("无法找到元素{0}的CC!", si.Item.Existence.Element));
                return;
            }
            if (times >= dict.Count)
            {
                times = 0;
            }
            // Candidates are indexed in the order the dictionary enumerates its keys.
            ItemMapping itemMapping = dict.Keys.ToList()[times];
            ContentControl cc = dict[itemMapping];
            try
            {
                using (var position = cc.Range)
                {
                    position.Select();
                    using (var w = this.wordDoc.ActiveWindow)
                    {
                        w.View.Type = WdViewType.wdPrintView;
                    }
                    position.Select();
                    // When Word reports header/footer type 1 for the selected range, a
                    // selection-change handler is attached. That handler puts the window back into
                    // print layout and detaches itself once it has done so.
                    if ((int)position.get_Information(WdInformation.wdHeaderFooterType) == 1)
                    {
                        if (this.wordApp != null)
                        {
                            this.wordApp.WindowSelectionChangeEvent
                                += new NetOffice.WordApi.Application_WindowSelectionChangeEventHandler(Application_WindowSelectionChange);
                        }
                    }
                    position.Select();
                    position.Select();
                }
            }
            catch (Exception e)
            {
                LogHelperLocator.LogHelper.LogErrMsg(e);
            }
            times++;
        }


        /// <summary>
        /// Structure errors other than item errors have no fact, so they cannot be located, and the
        /// call returns without a message.
        /// </summary>
        public void SelectCorrespondingCC(StructureErrorModel si)
        {
            if (si.Item == null)
            {
                return;
            }
            // The lookup uses the fact's schema element name and its context reference. Filtering,
            // messages and cycling then follow the existence overload.
            List<Mapping> ms = this.xbrlMapping.FindMappingByEleName(si.Item.SchemaElement.Name, si.Item.ContextRefName);
            List<ItemMapping> iMappings = new List<ItemMapping>();
            foreach (var m in ms)
            {
                if (m is ItemMapping)
                {
                    ItemMapping item = m as ItemMapping;
                    iMappings.Add(item);
                }
            }
            if (iMappings.Count == 0)
            {
                MessageBox.Show("该元素没有添加正确的映射或映射不正确，无法跳转定位！");
                LogHelperLocator.LogHelper.LogErrMsg(string.Format("无法找到元素{0}的CC!", si.Item.SchemaElement.Name));
                return;
            }
            Dictionary<ItemMapping, ContentControl> dict = GetMappingControlDic(iMappings);
            if (dict.Count == 0)
            {
                MessageBox.Show("该元素没有添加正确的映射或映射不正确，无法跳转定位！");
                LogHelperLocator.LogHelper.LogErrMsg(string.Format("无法找到元素{0}的CC!", si.Item.SchemaElement.Name));
                return;
            }

            if (times >= dict.Count)
            {
                times = 0;
            }
            ItemMapping itemMapping = dict.Keys.ToList()[times];
            ContentControl cc = dict[itemMapping];
            try
            {
                using (var position = cc.Range)
                {
                    position.Select();
                    using (var w = this.wordDoc.ActiveWindow)
                    {
                        w.View.Type = WdViewType.wdPrintView;
                    }
                    position.Select();
                    if ((int)position.get_Information(WdInformation.wdHeaderFooterType) == 1)
                    {
                        if (this.wordApp != null)
                        {
                            this.wordApp.WindowSelectionChangeEvent
                                += new NetOffice.WordApi.Application_WindowSelectionChangeEventHandler(Application_WindowSelectionChange);
                        }
                    }
                    position.Select();
                    position.Select();
                }
            }
            catch (Exception e)
            {
                LogHelperLocator.LogHelper.LogErrMsg(e);
            }
            times++;
        }


        /// <summary>
        /// Uses the dictionary from GetItemMappingDictionary(true), keyed by element name directly
        /// followed by context id, which is the same concatenation as the repeat item's EleName and
        /// Context.
        /// </summary>
        public void SelectCorrespondingCC(RepeatItemsModel si)
        {
            var dict = xbrlMapping.GetItemMappingDictionary(true);
            List<ItemMapping> iMappings = new List<ItemMapping>();
            try
            {
                // A missing key throws KeyNotFoundException, which the catch turns into a log
                // entry and an early return with times unchanged.
                iMappings = dict[si.EleName + si.Context];
            }
            catch
            {
                LogHelperLocator.LogHelper.LogErrMsg(new Exception("无法找到该元素对应的映射"));
                return;
            }
            int count = iMappings.Count;
            if (times >= count)
            {
                times = 0;
            }
            ItemMapping itemMapping = iMappings[times];
            ContentControl cc = null;
            if (this.contentControls.TryGetValue(itemMapping.CCid, out cc))
            {
                try
                {
                    using (var position = cc.Range)
                    {
                        position.Select();
                        using (var w = this.wordDoc.ActiveWindow)
                        {
                            w.View.Type = WdViewType.wdPrintView;
                        }
                        position.Select();
                    }
                }
                catch (Exception e)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(e);
                }
            }
            times++;
        }

        /// <summary>
        /// Navigates to the main fact of an equation error, found under its element name followed
        /// by its context reference.
        /// </summary>
        public void SelectCorrespondingCC(EquationErrorModel si)
        {
            var dict = xbrlMapping.GetItemMappingDictionary(true);
            List<ItemMapping> iMappings = new List<ItemMapping>();
            try
            {
                iMappings = dict[si.MainItem.Name + si.MainItem.ContextRefName];
            }
            catch
            {
                LogHelperLocator.LogHelper.LogErrMsg(new Exception("无法找到该元素对应的映射"));
                return;
            }

            int count = iMappings.Count;
            if (times >= count)
            {
                times = 0;
            }
            ItemMapping itemMapping = iMappings[times];
            ContentControl cc = null;
            if (this.contentControls.TryGetValue(itemMapping.CCid, out cc))
            {
                try
                {
                    using (var position = cc.Range)
                    {
                        position.Select();
                        using (var w = this.wordDoc.ActiveWindow)
                        {
                            w.View.Type = WdViewType.wdPrintView;
                        }
                        position.Select();
                    }
                }
                catch (Exception e)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(e);
                }
            }
            times++;
        }

        /// <summary>
        /// Navigates to one operand listed in an equation's detail. Placeholder operands built
        /// without a fact have a null Item, so building the key throws, and the catch logs and
        /// returns.
        /// </summary>
        public void SelectCorrespondingCC(CountItemForVipModel si)
        {
            var dict = xbrlMapping.GetItemMappingDictionary(true);
            List<ItemMapping> iMappings = new List<ItemMapping>();
            try
            {
                iMappings = dict[si.Item.SchemaElement.Name + si.Item.ContextRefName];
            }
            catch
            {
                LogHelperLocator.LogHelper.LogErrMsg(new Exception("无法找到该元素对应的映射"));
                return;
            }
            int count = iMappings.Count;
            if (times >= count)
            {
                times = 0;
            }
            ItemMapping itemMapping = iMappings[times];
            ContentControl cc = null;
            if (this.contentControls.TryGetValue(itemMapping.CCid, out cc))
            {
                try
                {
                    using (var position = cc.Range)
                    {
                        position.Select();
                        using (var w = this.wordDoc.ActiveWindow)
                        {
                            w.View.Type = WdViewType.wdPrintView;
                        }
                        position.Select();
                    }
                }
                catch (Exception e)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(e);
                }
            }
            times++;
        }

        /// <summary>
        /// Collects candidates from the assertion's facts, matching element name and context. Only
        /// when there are no facts does it fall back to the assertion's concepts, matching element
        /// name in any context.
        /// </summary>
        public void SelectCorrespondingCC(AssertionResultModel si)
        {
            List<ItemMapping> iMappings = new List<ItemMapping>();
            if (si.Result.Items != null && si.Result.Items.Count > 0)
            {
                foreach (var item in si.Result.Items)
                {
                    var ms = xbrlMapping.ItemMappings.Where(m => m.EleName == item.SchemaElement.Name && m.ContextId == item.ContextRefName);
                    iMappings.AddRange(ms);
                }
            }
            else if (si.Result.Concepts != null && si.Result.Concepts.Count > 0)
            {
                foreach (var c in si.Result.Concepts)
                {
                    var ms = xbrlMapping.ItemMappings.Where(m => m.EleName == c.Name);
                    iMappings.AddRange(ms);
                }
            }
            // An assertion with neither facts nor concepts, or with no matching mapping, selects
            // nothing and leaves times unchanged.
            int count = iMappings.Count;
            if (count == 0)
            {
                return;
            }
            if (times >= count)
            {
                times = 0;
            }
            ItemMapping itemMapping = iMappings[times];
            ContentControl cc;
            if (this.contentControls.TryGetValue(itemMapping.CCid, out cc))
            {
                try
                {
                    using (var position = cc.Range)
                    {
                        position.Select();
                        using (var w = this.wordDoc.ActiveWindow)
                        {
                            w.View.Type = WdViewType.wdPrintView;
                        }
                        position.Select();
                    }
                }
                catch (Exception e)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(e);
                }
            }
            times++;
        }
        

        /// <summary>
        /// Pairs each mapping with its cached content control and skips mappings whose CCid is not
        /// in the document. A null list gives an empty dictionary.
        /// </summary>
        private Dictionary<ItemMapping, ContentControl> GetMappingControlDic(List<ItemMapping> itemMappings)
        {
            Dictionary<ItemMapping, ContentControl> dict = new Dictionary<ItemMapping, ContentControl>();
            if (itemMappings != null)
            {
                foreach (var item in itemMappings)
                {
                    ContentControl cc;
                    if (this.contentControls.TryGetValue(item.CCid, out cc))
                    {
                        dict.Add(item, cc);
                    }
                }
            }
            return dict;
        }

        #region Automatically Change Back to Print Layout View

        /// <summary>
        ///     Automatically Change Back to Print Layout View
        /// </summary>
        /// <param name="selection"></param>
        private void Application_WindowSelectionChange(Selection selection)
        {
            // Disposes the selection proxy Word passes in, since the handler only looks at the
            // window.
            selection.Dispose();
            using (NetOffice.WordApi.Window w = wordDoc.ActiveWindow)
            {
                // The handler stays attached until it sees a selection change outside print
                // layout. It then restores print layout and detaches itself, so each attachment
                // acts once.
                if (w.View.Type != WdViewType.wdPrintView)
                {
                    w.View.Type = WdViewType.wdPrintView;

                    if (this.wordApp != null)
                    {
                        this.wordApp.WindowSelectionChangeEvent
                            -= new NetOffice.WordApi.Application_WindowSelectionChangeEventHandler(Application_WindowSelectionChange);
                    }
                }
            }
        }

        #endregion Automatically Change Back to Print Layout View

        #region ViewModel

        /// <summary>
        /// Display model of one summation error: the sum's label, a context text with placeholders
        /// filled in, the weighted parts, and the reported and computed totals as rounded text.
        /// </summary>
        public class SummationErrorModel
        {
            private XbrlInstance instance;
            public SummationErrorModel(XbrlInstance instance, SummationError sumErr, int year, DateTime? date = default(DateTime?))
            {
                this.Item = sumErr;
                this.instance = instance;
                this.ZhLabel = instance.Taxonomy.GetZhLabel(sumErr.SumConcept, "");
                var ctxStr = sumErr.ContextRefName;
                // Takes the third underscore-separated part of the context id and fills its
                // placeholders. With a date, &D becomes the report year, &Y and &S one and two
                // years earlier, &P the date as yyyy-MM-dd, and &A is removed; for report year
                // 2020, &Y gives 2019.
                try
                {
                    if (date != null)//专项报告特殊处理 //如果是g-aae_untr-las_ctx_D20150630INS999900999-2014-1 根据场景id和报告年份替换
                    {
                        if (ctxStr == "g-aae_untr-las_ctx_D20150630INS999900999-2014-1")
                        {
                            ctxStr = "A0g-aae_untr-las_ctx_D20150630INS999900999-2014-1";
                        }
                        ctxStr = ctxStr.Split('_')[2].Replace("&D", year.ToString())
                                                     .Replace("&Y", (year - 1).ToString())
                                                     .Replace("&S", (year - 2).ToString())
                                                     .Replace("&P", date.Value.ToString("yyyy-MM-dd"))
                                                     .Replace("&A", "");
                    }
                    else
                    {
                        // Without a date, the same placeholders are replaced by fixed codes
                        // instead of years, and &A is still removed.
                        ctxStr = ctxStr.Split('_')[2].Replace("&D", "B0002")
                                                     .Replace("&Y", "B0004")
                                                     .Replace("&S", "B0008")
                                                     .Replace("&P", "2099-12-30")
                                                     .Replace("&A", "");
                    }
                }
                catch
                {
                    
                }
                // If splitting or replacing failed, for example when the id has fewer than three
                // parts, the context keeps the value it had when the exception occurred.
                this.Context = ctxStr;
                // Parts are wrapped in their original order. Their weighted values feed the
                // computed sum, and the export writes them in this order.
                this.CountItems = sumErr.ContItems.Select(i => new CountItemModel(instance, i)).ToList();
                if (sumErr.SumItem != null)
                {
                    // The computed sum is rounded to the reported fact's decimals. Parts 1000 and
                    // 250 with weights 1 and -1 give 750, shown as 750.00 when the fact has
                    // Decimals 2.
                    decimal sum = this.CountItems.Sum(i => i.WeightedValue);
                    this.ComputeSum = Round(sum.ToString(), sumErr.SumItem.Decimals);
                }
                else
                {
                    // Without a reported fact, the sum is rounded to the decimals of the first
                    // part that has a fact.
                    decimal sum = this.CountItems.Sum(i => i.WeightedValue);
                    string sumStr = sum.ToString();
                    var itemWithoutValue = this.CountItems.FirstOrDefault(ci => ci.Item.Item != null);//如果所有ContItem都没值，则不按Finit值四舍五入
                    if (itemWithoutValue != null)
                    {
                        sumStr = Round(sumStr, itemWithoutValue.Item.Item.Decimals);
                    }
                    this.ComputeSum = sumStr;
                }
                
            }

            private string Round(string oldValue, int dec)
            {
                if (dec <= 0)
                {
                    return System.Math.Round(Convert.ToDouble(oldValue), 0).ToString("F0");
                }
                return System.Math.Round(Convert.ToDouble(oldValue), dec).ToString("F" + dec);
            }

            /// <summary>
            /// 错误原因
            /// </summary>
            public SummationError Item { get; private set; }
            /// <summary>
            /// 中文标签
            /// </summary>
            public string ZhLabel { get; private set; }

            public string Context { get; private set; }

            /// <summary>
            /// 报@值
            /// </summary>
            public string ReportValue
            {
                // The reported total, rounded to its own decimals; empty text when the error has
                // no reported fact.
                get
                {
                    if (Item.SumItem != null)
                    {
                        return Round(Item.SumItem.RoundedValue.ToString(), Item.SumItem.Decimals);
                    }
                    else
                    {
                        return "";
                    }
                }
            }

            public string ComputeSum { get; private set; }

            /// <summary>
            /// The message template inserts the reported value first and the computed sum second.
            /// </summary>
            public string ErrorMsg
            {
                get
                {
                    return string.Format("合计错误，报值{0}！=单项合计值{1}！", ReportValue, ComputeSum);
                }
            }

            public List<CountItemModel> CountItems { get; private set; }
        }
        /// <summary>
        /// One weighted part of a summation, with its label, the weight as text, and its value
        /// formatted to the fact's decimals.
        /// </summary>
        public class CountItemModel
        {

            public CountItemModel(XbrlInstance instance, ContItem countItem)
            {
                this.Item = countItem;
                // new decimal(10, 0, 0, false, 1) is 10 scaled by one decimal place, which is 1.0.
                // Weights equal to 1 show only a plus sign and weights equal to -1 only a minus;
                // other weights keep their number, so 0.5 shows as +0.5 and -2 as -2.
                if (this.Item.Weight == new decimal(10, 0, 0, false, 1))
                {
                    this.WeightStr = "+";
                }
                else if (this.Item.Weight == new decimal(10, 0, 0, true, 1))
                {
                    this.WeightStr = "-";
                }
                else if (this.Item.Weight > 0)
                {
                    this.WeightStr = "+" + this.Item.Weight.ToString();
                }
                else
                {
                    this.WeightStr = this.Item.Weight.ToString();
                }
                this.ZhLabel = instance.Taxonomy.GetZhLabel(countItem.Concept, "");
                
            }

            public ContItem Item { get; private set; }

            public string WeightStr { get; private set; }

            public string Value
            {
                get
                {
                    // Null when the part has no fact or the fact has no value.
                    if (this.Item == null || this.Item.Item == null || this.Item.Item.Value == null)
                    {
                        return null;
                    }
                    decimal value;
                    // Unparsable text leaves value at zero, because TryParse sets its out argument
                    // to zero on failure.
                    decimal.TryParse(this.Item.Item.Value, out value);
                    // With fact decimals of 2, 1234.5 becomes 1234.50. Zero or negative decimals
                    // give a whole number.
                    if (this.Item != null && this.Item.Item != null && this.Item.Item.Decimals > 0)
                    {
                        return value.ToString("F" + this.Item.Item.Decimals.ToString());
                    }
                    else
                    {
                        return value.ToString("F0");
                    }
                }
            }

            public decimal WeightedValue
            {
                get
                {
                    // Convert.ToDecimal of a null string yields zero, so parts without a value add
                    // nothing to the sum. The value is rounded to the part's decimals before it is
                    // multiplied by the weight.
                    return Convert.ToDecimal(this.Value) * this.Item.Weight;
                }
            }

            public string ZhLabel { get; private set; }
        }

        /// <summary>
        /// Display model of one equation error: the main fact and its label, the statement with
        /// element tokens replaced by labels, and the operands found in the statement.
        /// </summary>
        public class EquationErrorModel
        {
            private XbrlInstance instance;
            /// <summary>
            /// regex finds operand tokens in the statement text. regexContext finds the context
            /// suffix inside a token: an underscore, one of D, Y, P or S, digits, and optional
            /// dash-separated groups. The token with that suffix removed is used as the element
            /// name.
            /// </summary>
            private static Regex regex = new Regex("laa[^\\*]*.[0-9\\-]+");
            private static Regex regexContext = new Regex(@"_(D|Y|P|S)[0-9]+((INS[0-9]+-[0-9]+-[0-9]+-[0-9]+)|(-[0-9]+\-[0-9]+\-[0-9]+))*");

            public EquationErrorModel(XbrlInstance instance, EquationError item, int year)
            {
                this.Item = item.Equation;
                this.instance = instance;
                // MainEx decides which side names the main fact: the right string when true, the
                // left one otherwise. The same key supplies the label on the next line.
                this.MainItem = this.Item.FactValueDic[this.Item.MainEx ? this.Item.RightStr : this.Item.LeftStr];
                this.ZhLabel = instance.Taxonomy.GetZhLabel(this.Item.FactValueDic[this.Item.MainEx ? this.Item.RightStr : this.Item.LeftStr].SchemaElement, "");

                this.CountItems = new List<CountItemForVipModel>();

                // Each operand token adds at most one entry. It holds the fact's rounded value
                // when the token is a key in FactValueDic, and a fixed placeholder text otherwise.
                MatchCollection matchCollections = regex.Matches(this.Item.Statement);
                foreach (Match matchCollection in matchCollections)
                {
                    var value = matchCollection.Value;
                    var context = regexContext.Match(value).Value;
                    var elename = value.Replace(context, "");
                    try
                    {
                        // A positive year fills &D, &Y and &S with that year and the two before
                        // it, as in SummationErrorModel; &P is not replaced here. Otherwise the
                        // fixed codes are used.
                        if (year > 0)
                        {
                            // The suffix starts with an underscore, so index 1 is the suffix
                            // without it: _D2020 gives D2020. A token with no suffix yields an
                            // empty match, the index fails, and the catch handles it.
                            context = context.Split('_')[1].Replace("&D", year.ToString())
                                                    .Replace("&Y", (year - 1).ToString())
                                                    .Replace("&S", (year - 2).ToString())
                                                    .Replace("&A", "");
                        }
                        else
                        {
                            context = context.Split('_')[1].Replace("&D", "B0002")
                                                    .Replace("&Y", "B0004")
                                                    .Replace("&S", "B0008")
                                                    .Replace("&A", "");
                        }
                        // A token that is not a key in FactValueDic throws here, which sends it to
                        // the placeholder branch.
                        var fact = this.Item.FactValueDic[matchCollection.Value];
                        // The same fact reached by several tokens is listed once; facts are
                        // compared with ==.
                        if (!CountItems.Exists(i => i.Item == fact))
                        {
                            CountItems.Add(new CountItemForVipModel(instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename), ""), context, Round(fact.Value,fact.Decimals),fact));
                        }
                    }
                    catch
                    {
                        try
                        {
                            // Placeholder entries are deduplicated by label, context and
                            // placeholder value. A failure while building one, such as a label
                            // lookup error, is ignored and the token adds nothing.
                            if (!CountItems.Exists(i => i.ZhLabel == instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename), "") && i.Context == context && i.Value == "不存在"))
                            {
                                CountItems.Add(new CountItemForVipModel(instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename), ""), context, "不存在"));
                            }
                            
                        }
                        catch (Exception)
                        {
                            
                        }
                    }
                }
                
            }

            /// <summary>
            /// Returns the input unchanged when it does not parse as a number or is infinite, so
            /// non-numeric fact values pass through as text. Other input is rounded like
            /// SummationErrorModel.Round.
            /// </summary>
            string Round(string oldValue, int dec)
            {
                try
                {
                    if (Double.IsInfinity(Convert.ToDouble(oldValue)))
                    {
                        throw (new Exception());
                    }
                }
                catch
                {
                    return oldValue;
                }
                if (dec <= 0)
                {
                    return Math.Round(Convert.ToDouble(oldValue), 0).ToString("F0");
                }
                return Math.Round(Convert.ToDouble(oldValue), dec).ToString("F" + dec);
            }
            /// <summary>
            /// 错误原因
            /// </summary>
            public Equation Item { get; private set; }

            public XBRLKernel.Item MainItem { get; private set; }
            /// <summary>
            /// 中文标签
            /// </summary>
            public string ZhLabel { get; private set; }
            /// <summary>
            /// Statement for display. Each token becomes its label followed by its context suffix,
            /// with the _D, _Y, _S or _P markers removed; a token whose label lookup fails keeps
            /// its raw text.
            /// </summary>
            public string Statement
            {
                get
                {
                    string result = Item.Statement;
                    MatchCollection matchCollections = regex.Matches(Item.Statement);
                    foreach (Match matchCollection in matchCollections)
                    {
                        string value = matchCollection.Value;
                        string context = regexContext.Match(value).Value;
                        string elename = value.Replace(context, "");
                        try
                        {
                            result = result.Replace(matchCollection.Value,
                                    instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename), "")
                                        + context.Replace("_D", "").Replace("_Y", "").Replace("_S", "").Replace("_P", "")
                                );
                        }
                        catch
                        {
                            
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Statement for the text export. Each token becomes label[value], or label[null] when
            /// its fact is missing, and the not-equal sign is written as !=.
            /// </summary>
            public string StatementForExport
            {
                get
                {
                    string result = Item.Statement;
                    MatchCollection matchCollections = regex.Matches(Item.Statement);
                    foreach (Match matchCollection in matchCollections)
                    {
                        string value = matchCollection.Value;
                        string context = regexContext.Match(value).Value;
                        string elename = value.Replace(context, "");
                        try
                        {
                            result = result.Replace(matchCollection.Value, instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename), "") + "["
                                    + Item.FactValueDic[matchCollection.Value].Value
                                    + "]");
                        }
                        catch
                        {
                            result = result.Replace(matchCollection.Value, instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename), "") + "[null]");
                        }
                    }
                    result = result.Replace("≠", "!=");
                    return result;
                }
            }

            /// <summary>
            /// Both sides are evaluated by the equation itself and rounded to the precision from
            /// GetDimention, using the local Round, so a non-numeric result passes through
            /// unchanged.
            /// </summary>
            public string RightValue
            {
                get
                {
                    return Round(Item.RightValue().ToString(),Item.GetDimention());
                }
            }

            public string LeftValue
            {
                get
                {
                    return Round(Item.LeftValue().ToString(),Item.GetDimention());
                }
            }

            /// <summary>
            /// The message template puts the left value first and the right value second.
            /// </summary>
            public string ErrorMsg
            {
                get
                {
                    return string.Format("公式关系校验错误，左值{0}！=右值{1}！", LeftValue, RightValue);
                }
            }

            public List<CountItemForVipModel> CountItems { get; private set; }
        }


        /// <summary>
        /// One operand shown in an equation's detail. Item is null for placeholder entries that
        /// were built without a fact.
        /// </summary>
        public class CountItemForVipModel
        {
            public CountItemForVipModel(string zHLabel, string context, string value, XBRLKernel.Item item = null)
            {
                double tmp;
                // Numeric text is reformatted with the fact's positive decimals, or with none when
                // there is no fact; 12.34 becomes 12.3 for decimals 1. Other text, such as the
                // placeholder, is kept as given.
                bool isNumber = double.TryParse(value, out tmp);
                int dec = 0;
                if (item != null && item.Decimals > 0)
                {
                    dec = item.Decimals;
                }
                if (isNumber)
                {
                    this.Value = tmp.ToString("F" + dec.ToString());
                }
                else
                {
                    this.Value = value;
                }
                this.ZhLabel = zHLabel;
                this.Context = context;
                this.Item = item;
            }

            public XBRLKernel.Item Item { get; private set; }
            public string Value { get; private set; }

            public string ZhLabel
            {
                get;
                private set;
            }

            public string Context
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Builds the label of the required element, falling back to its raw name when the taxonomy
        /// lacks it, and a message that depends on whether the rule has a condition and a format
        /// pattern.
        /// </summary>
        public class ExistenceErrorModel
        {
            public ExistenceErrorModel(ExistenceError existenceError, XbrlInstance xbrlInstance)
            {
                this.Item = existenceError;
                XbrlTaxonomy taxonomy = xbrlInstance.Taxonomy;
                XBRLKernel.Element element = taxonomy.GetElement(existenceError.Existence.Element);
                if (element != null)
                {
                    ZhLabel = taxonomy.GetZhLabel(element, "");
                }
                else
                {
                    ZhLabel = existenceError.Existence.Element;
                }
                // Four messages are possible: required, or wrong format, each either unconditional
                // or naming the condition element's label and the value that triggers the rule.
                if (!existenceError.Existence.HasCondition())
                {
                    if (string.IsNullOrEmpty(this.Item.Existence.Regex))
                    {
                        this.Message = "必选项目";
                    }
                    else
                    {
                        this.Message = "填写格式错误";
                    }
                }
                else
                {
                    // The condition element's label also falls back to its raw name when the
                    // taxonomy does not know it.
                    XBRLKernel.Element conditionElement = taxonomy.GetElement(existenceError.Existence.Condition.Element);
                    string conditionElementLabel = existenceError.Existence.Condition.Element;
                    if (conditionElement != null)
                    {
                        conditionElementLabel = taxonomy.GetZhLabel(conditionElement, "");
                    }
                    if (string.IsNullOrEmpty(this.Item.Existence.Regex))
                    {
                        this.Message = string.Format("当[{0}]={1}时，必选", conditionElementLabel, existenceError.Existence.Condition.Value);
                    }
                    else
                    {
                        this.Message = string.Format("当[{0}]={1}时，填写格式错误", conditionElementLabel, existenceError.Existence.Condition.Value);
                    }
                    
                }
            }

            /// <summary>
            /// 错误原因
            /// </summary>
            public ExistenceError Item { 
                get; private set;
            }

            public string Message { get; private set; }

            /// <summary>
            /// 中文标签
            /// </summary>
            public string ZhLabel { get; private set; }
        }


        /// <summary>
        /// Type checks run in the order item, context, unit, tuple. Only item errors set Item;
        /// context and unit errors use their id as the label, and the message is always the XBRL
        /// error's own text.
        /// </summary>
        public class StructureErrorModel
        {

            public StructureErrorModel(XbrlErrorBase err, XbrlInstance xbrlInstance)
            {
                XbrlTaxonomy taxonomy = xbrlInstance.Taxonomy;
                if (err is IItemError)
                {
                    this.Item = (err as IItemError).Item;
                    this.ZhLabel = taxonomy.GetZhLabel(this.Item.SchemaElement, "");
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
                    XBRLKernel.Tuple tuple = (err as ITupleError).Tuple;
                    this.ZhLabel = taxonomy.GetZhLabel(tuple.SchemaElement, "");
                }
                this.Message = err.ErrorMessage;
            }
            /// <summary>
            /// 错误原因
            /// </summary>
            public string Message { get; private set; }

            /// <summary>
            /// 中文标签
            /// </summary>
            public string ZhLabel { get; private set; }

            public XBRLKernel.Item Item { get; private set; }
        }

        /// <summary>
        /// Built from text of the form element|||context. The year shown is derived from the third
        /// underscore-separated part of the context.
        /// </summary>
        public class RepeatItemsModel
        {
            public RepeatItemsModel(string repeatItem, XbrlInstance xbrlInstance, XbrlInfo info)
            {
                // Input without the separator makes splits[1] throw, and this constructor does not
                // catch that.
                var splits = repeatItem.Split(new string[] { "|||" }, StringSplitOptions.None);
                this.EleName = splits[0];
                this.Context = splits[1];
                XbrlTaxonomy tax = xbrlInstance.Taxonomy;
                var year = "";
                try
                {
                    year = Context.Split(new char[] { '_' }, StringSplitOptions.None)[2];
                    // With an &s marker, the last digit after it is the year offset: for report
                    // year 2020, a match of &s2 gives 2018.
                    if (year.Contains("&s"))
                    {
                        Regex r = new Regex("&s[0-9]+");
                        string n = r.Match(year).Value.Replace("&s", "").Replace("&S", "");
                        n = n.Remove(0, n.Length - 1);
                        // A report year of 2000 or less is replaced by the year of
                        // info.GongGaoRiQi.
                        int reportYear = info.ReportYear > 2000 ? info.ReportYear : info.GongGaoRiQi.Year;
                        if (n == "D")
                        {
                            year = reportYear.ToString();
                        }
                        else
                        {
                            year = (reportYear - Convert.ToInt32(n)).ToString();
                        }
                    }
                    else
                    {
                        // Otherwise the last character decides. Y means the report year itself,
                        // and a digit n means n years earlier, so 1 with 2020 gives 2019; any
                        // other character fails Convert.ToInt32, and the catch sets a fixed text.
                        string n = year.Remove(0, year.Length - 1);
                        int reportYear = info.ReportYear > 2000 ? info.ReportYear : info.GongGaoRiQi.Year;
                        if (n == "Y")
                        {
                            year = reportYear.ToString();
                        }
                        else
                        {
                            year = (reportYear - Convert.ToInt32(n)).ToString();
                        }
                    }
                }
                catch
                {
                    year = "不能表示的时间";
                }

                this.Year = year;
                // The label falls back to the raw element name when the taxonomy lacks it, and the
                // message is the same fixed text for every repeat item.
                XBRLKernel.Element element = tax.GetElement(this.EleName);
                if (element != null)
                {
                    this.ZhLabel = tax.GetZhLabel(element, "");
                }
                else
                {
                    this.ZhLabel = this.EleName;
                }
                this.Message = "重复上报";
            }

            public string EleName { get; private set; }
            public string Year { get; private set; }
            public string Context { get; private set; }
            public string Message { get; private set; }
            /// <summary>
            /// 中文标签
            /// </summary>
            public string ZhLabel { get; private set; }
        }

        /// <summary>
        /// Wraps an assertion result as it is. Navigation and export read its Items, Concepts and
        /// Message directly.
        /// </summary>
        public class AssertionResultModel
        {
            public AssertionResultModel(XbrlInstance xbrlInstance, AssertionResult result)
            {
                this.Result = result;
            }
            public AssertionResult Result { get; private set; }
        }
        #endregion ViewModel

        #region Property
        /// <summary>
        /// List setters always raise PropertyChanged, even when given the same list instance. The
        /// selection, repeat, assertion and view setters skip an unchanged value.
        /// </summary>
        public List<SummationErrorModel> SummationErrors
        {
            get
            {
                return this.summationErrors;
            }
            set
            {
                this.summationErrors = value;
                this.RaisePropertyChanged(() => this.SummationErrors);
            }
        }
        public SummationErrorModel SelectedSummationError
        {
            get
            {
                return this.selectedSummationError;
            }
            set
            {
                if (this.selectedSummationError == value)
                {
                    return;
                }
                this.selectedSummationError = value;
                this.RaisePropertyChanged(() => this.SelectedSummationError);
            }
        }

        public List<EquationErrorModel> EquationErrors
        {
            get
            {
                return this.equationErrors;
            }
            set
            {
                this.equationErrors = value;
                this.RaisePropertyChanged(() => this.EquationErrors);
            }
        }

        public EquationErrorModel SelectedEquationError
        {
            get
            {
                return this.selectedEquationError;
            }
            set
            {
                if (this.selectedEquationError == value)
                {
                    return;
                }
                this.selectedEquationError = value;
                this.RaisePropertyChanged(() => this.SelectedEquationError);
            }
        }

        public List<ExistenceErrorModel> ExistenceErrors
        {
            get
            {
                return this.existenceErrors;
            }
            set
            {
                this.existenceErrors = value;
                this.RaisePropertyChanged(() => this.ExistenceErrors);
            }
        }
        public List<StructureErrorModel> StructureErrors
        {
            get
            {
                return this.structureErrors;
            }
            set
            {
                this.structureErrors = value;
                this.RaisePropertyChanged(() => this.StructureErrors);
            }
        }

        public List<RepeatItemsModel> RepeatItems
        {
            get
            {
                return this.repeatItems;
            }
            set
            {
                if (this.repeatItems == value)
                {
                    return;
                }
                this.repeatItems = value;
                this.RaisePropertyChanged(() => this.RepeatItems);
            }
        }

        public List<AssertionResultModel> AssertionResults
        {
            get
            {
                return this.assertionResults;
            }
            set
            {
                if (this.assertionResults == value)
                {
                    return;
                }
                this.assertionResults = value;
                this.RaisePropertyChanged(() => this.AssertionResults);
            }
        }

        /// <summary>
        /// Drives which pane the bound view shows. It is changed by SetData and by the three Show
        /// methods behind the commands.
        /// </summary>
        public View CurrentView
        {
            get
            {
                return this.currentView;
            }
            set
            {
                if (this.currentView == value)
                {
                    return;
                }
                this.currentView = value;
                this.RaisePropertyChanged(() => this.CurrentView);
            }
        }
        #endregion Property

        #region Command
        /// <summary>
        /// Commands are created once in the constructor; their setters are private, so bindings
        /// never see them replaced.
        /// </summary>
        public RelayCommand ExportValidationResultCommand { get; private set; }
        public RelayCommand<SummationErrorModel> ShowSelectedSummationErrorCommand { get; private set; }
        public RelayCommand<EquationErrorModel> ShowSelectedEquationErrorCommand { get; private set; }
        public RelayCommand ShowErrorListCommand { get; private set; }
        #endregion Command

        /// <summary>
        /// Disposes the document proxy taken in SetData and ignores any exception the disposal
        /// raises.
        /// </summary>
        public void Release()
        {
            if (this.wordDoc != null)
            {
                try
                {
                    this.wordDoc.Dispose();
                }
                catch
                {

                }
            }
        }
    }
}
