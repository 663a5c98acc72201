/*
 * Imports an XBRL instance file into an open Word report by writing its facts into the content
 * controls that the document's stored mapping ties to element names and contexts. The interactive
 * entry point asks for a file, checks it against the document's stock code and report type, and
 * runs the import with revision tracking off and a wait cursor shown. ImportXbrl and
 * ImportXbrlSummary do the same work from a given path with no dialogs. The import makes a
 * re-dated temporary copy of the instance and applies rule preprocessing. It then resizes
 * repeating tuple blocks to the number of tuple facts, fills in values, saves the updated mapping
 * and applies the show/hide rules. The mapping object, the control dictionary keyed by control ID
 * and the static IsImportingXbrl flag are shared along the way, and the dictionary is re-read
 * after every structural edit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxlaLix.ReportSystem.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Log4cb;
using NetOffice.WordApi;
using System.Runtime.CompilerServices;
using NetOffice.WordApi.Enums;
using Settings = IxlaLix.ReportSystem.WordAddinCommon.Properties.Settings;
using Document = NetOffice.WordApi.Document;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using Tuple = XBRLKernel.Tuple;
using WindowsForms = System.Windows.Forms;
using XBRLKernel;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Stateless helper: every member is static, so the only state shared between calls is the
    /// IsImportingXbrl flag.
    /// </summary>
    public class ImportXbrlFunc
    {
        /// <summary>
        /// True only while the interactive ImportToCurrentDoc(Document, bool) runs, including while
        /// its file dialog is open. It is reset in that method's finally block. It is a single
        /// static, so it does not say which document is importing.
        /// </summary>
        public static bool IsImportingXbrl = false;

        /// <summary>
        /// Interactive entry point. It turns off revision tracking so the import's edits are not
        /// recorded as tracked changes, asks the user for a file, and makes sure the
        /// deleted-paragraph view is on while the import runs. The tracking setting and the flag
        /// are restored in the finally block even when the dialog is cancelled or the import
        /// throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ImportToCurrentDoc(Document doc, bool keepExistingData = false)
        {
            // Captured before anything changes, so the finally block can tell whether tracking was
            // on originally.
            var oTrackRevisions = doc.TrackRevisions;
            try
            {
                if (oTrackRevisions)
                {
                    doc.TrackRevisions = false;
                }

                IsImportingXbrl = true;
                var xbrlInstanceFullFileName = SelectXbrlInstanceFileToImport();
                // A null or empty result means the dialog was cancelled. The early return still
                // passes through the finally block, which clears the flag.
                if (string.IsNullOrEmpty(xbrlInstanceFullFileName))
                {
                    return;
                }

                // If the deleted-paragraph view is already on, the import runs as is. Otherwise
                // the view is switched on just for the import and switched back off afterwards, so
                // the user's view setting is left as it was found.
                if (ShowDeletedParaFunc.IsShowingDeletedPara(doc))
                {
                    ImportToCurrentDoc(xbrlInstanceFullFileName, doc, keepExistingData);
                    return;
                }
                else
                {
                    ShowDeletedParaFunc.Update(doc, true);
                    ImportToCurrentDoc(xbrlInstanceFullFileName, doc, keepExistingData);
                    ShowDeletedParaFunc.Update(doc, false);
                }
            }
            finally
            {
                // Tracking is written back only when it was on at the start. If it was off, it was
                // never changed, so there is nothing to restore.
                if (oTrackRevisions)
                {
                    doc.TrackRevisions = oTrackRevisions;
                }

                IsImportingXbrl = false;
            }
        }

        /// <summary>
        /// Non-interactive import from a known path: no file dialog, no stock-code or report-type
        /// checks and no confirmation. It always replaces existing data. The report year used to
        /// re-date the temporary copy comes from the date parsed out of the file name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ImportXbrl(Document wordDoc, string xbrlInstanceFile)
        {
            using (var timer = new ProcessTimer(LogHelperLocator.LogHelper, "ImportXbrlFunc.ImportXbrl"))
            {
                // The document context supplies the report configuration and taxonomy that the
                // copy step and later value formatting rely on.
                var context = DocumentContext.GetContext(wordDoc);
                XbrlUtils.SetXbrlInfo(xbrlInstanceFile, wordDoc);

                string companyCode;
                string companyName;
                DateTime reportDate;
                string subPath;
                // Only reportDate is used further down. Its Year picks the period used in the
                // temporary instance copy.
                XbrlUtils.GetInfoFromInstanceFileName(xbrlInstanceFile, out companyCode, out companyName, out reportDate, out subPath);

                //替换XBRL实例文档中的时间为报告日期，并在临时目录中生成新的XBRL实例文档
                var tempIns = XbrlUtils.GenerateXbrlInstanceCopy(xbrlInstanceFile, context, reportDate.Year);

                // The report ID is read from the temporary copy rather than from the user's
                // original file.
                XbrlUtils.ImportReportId(tempIns, wordDoc);

                // Parsing is wrapped in its own timer so the cost of loading the instance shows
                // separately in the log.
                XbrlInstance xbrlIns = null;
                using (new ProcessTimer(LogHelperLocator.LogHelper, "new XbrlInstance()"))
                {
                    xbrlIns = new XbrlInstance(tempIns);
                }

                // 预处理联动关系数据；预处理下拉选项框的值。预处理是为了方便后面直接赋值给Word文档。
                PreprocessRulersLinks(wordDoc, xbrlIns);
                // Both preprocessing steps run before stale mappings are pruned and before the
                // control dictionary is taken, because they can add, switch or hide controls. A
                // dictionary taken earlier would miss those changes.
                PreprocessRulerSelects(wordDoc, xbrlIns);

                // Drops mapping entries whose control no longer exists. The dictionary taken right
                // after holds only live controls, keyed by control ID.
                XbrlUtils.RemoveMappingsWithoutCC(wordDoc);
                var allContentControls = wordDoc.GetAllContentControlsDic();

                // The mapping object is loaded after pruning. Tuple duplication adds entries to it
                // in memory, and it is only written back by SaveToWord further down.
                var xbrlMapping = new XbrlMapping(wordDoc);
                using (new ProcessTimer(LogHelperLocator.LogHelper, "ResetTupleValueToWordDoc.1"))
                {
                    // Passed by ref because rebuilding tuple blocks inserts and deletes controls.
                    // The method replaces the dictionary with a fresh one, and the item pass that
                    // follows must use that fresh dictionary.
                    ResetTupleValueToWordDoc(wordDoc, xbrlMapping, xbrlIns, ref allContentControls);
                }

                using (new ProcessTimer(LogHelperLocator.LogHelper, "ResetItemValueToWordDoc.1"))
                {
                    ResetItemValueToWordDoc(xbrlMapping, allContentControls, xbrlIns);
                }

                // 需要在前面的根据XBRL实例文件头中的信息实际创建了元组后，重新生成映射文件；如果保持原始的映射文件，那么在更新规则信息时会出基于旧的内容控件ID而出问题。
                xbrlMapping.SaveToWord(wordDoc);

                //隐藏不需要的联动下拉框和选项值
                var rule = new XbrlRule(wordDoc);
                // A control ID missing from the dictionary makes the indexer throw
                // KeyNotFoundException. The empty catch skips that rule, and any other failure,
                // and moves on to the next rule.
                foreach (var item in rule.RulerSuits)
                {
                    try
                    {
                        SetEmptyCCNoSuit(allContentControls[item.CC], item);
                    }
                    catch { }
                }
                // A fresh XbrlRule is read here because SetEmptyCCNoSuit saves a changed rule set
                // to the document. The option pass therefore sees the suit updates made just
                // above.
                foreach (var item in new XbrlRule(wordDoc).RulerOptions)
                {
                    try
                    {
                        SetEmptyCCHide(allContentControls[item.CC], item);
                    }
                    catch { }
                }

                // Records the current template version in the document so later runs can tell
                // which template the data was filled against.
                XbrlUtils.SetTemplateVersion(wordDoc, Configuration.GetTemplateVersion());

                XbrlUtils.UpdateOptionalPara(wordDoc);

                try
                {
                    // The temporary instance copy is removed once everything is written. A failed
                    // delete is ignored and does not affect the import's result.
                    File.Delete(tempIns);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 发行文档“审计总结”索引导入Xbrl
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ImportXbrlSummary(Document wordDoc, string xbrlInstanceFile)
        {
            using (var timer = new ProcessTimer(LogHelperLocator.LogHelper, "ImportXbrlFunc.ImportXbrl"))
            {
                var context = DocumentContext.GetContext(wordDoc);
                XbrlUtils.SetXbrlInfo(xbrlInstanceFile, wordDoc);

                // The control dictionary is taken before the report ID is imported. Tuple
                // rebuilding replaces it through the ref argument, as in ImportXbrl.
                var allContentControls = wordDoc.GetAllContentControlsDic();
                XbrlUtils.ImportReportId(xbrlInstanceFile, wordDoc);

                XbrlInstance xbrlIns;
                using (new ProcessTimer(LogHelperLocator.LogHelper, "new XbrlInstance()"))
                {
                    xbrlIns = new XbrlInstance(xbrlInstanceFile);
                }

                var xbrlMapping = new XbrlMapping(wordDoc);

                using (new ProcessTimer(LogHelperLocator.LogHelper, "ResetTupleValueToWordDoc.1"))
                {
                    ResetTupleValueToWordDoc(wordDoc, xbrlMapping, xbrlIns, ref allContentControls);
                }

                using (new ProcessTimer(LogHelperLocator.LogHelper, "ResetItemValueToWordDoc.1"))
                {
                    ResetItemValueToWordDoc(xbrlMapping, allContentControls, xbrlIns);
                }

                xbrlMapping.SaveToWord(wordDoc);

                XbrlUtils.SetTemplateVersion(wordDoc, Configuration.GetTemplateVersion());
                XbrlUtils.UpdateOptionalPara(wordDoc);
            }
        }


        /// <summary>
        /// Shows a single-selection open dialog that accepts only existing files, filtered by the
        /// XbrlFileFilter setting. Returns the chosen full path, or null for any result other than
        /// OK.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string SelectXbrlInstanceFileToImport()
        {
            var dialog = new WindowsForms.OpenFileDialog
            {
                Filter = Settings.Default.XbrlFileFilter,
                Multiselect = false,
                CheckFileExists = true,
            };

            if (dialog.ShowDialog() != WindowsForms.DialogResult.OK)
            {
                return null;
            }

            return dialog.FileName;
        }

        /// <summary>
        /// Checks the chosen file against the document, asks for confirmation when data will be
        /// replaced, and runs the core import behind a wait cursor with screen updating off. Any
        /// exception from the import is logged and shown to the user rather than passed to the
        /// caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ImportToCurrentDoc(
            string xbrlInstanceFullFileName, Document wordDoc, bool keepExistingData)
        {
            // A null document ends the import silently, with no message to the user.
            if (wordDoc == null) return;

            #region Check

            string importingCompanyCode;
            string importingCompanyName;
            DateTime importingReportDate;
            string subPath;
            var application = wordDoc.Application;
            // Company code, the second name value, report date and sub-path are all taken from the
            // file name, not from the file's contents. Only the code, the second value and the
            // date are used below.
            XbrlUtils.GetInfoFromInstanceFileName(
                xbrlInstanceFullFileName, out importingCompanyCode, out importingCompanyName, out importingReportDate, out subPath);
            //Word模板中记录的证券代码必须与xbrl中的保持一致
            var context = DocumentContext.GetContext(wordDoc);
            var xbrlInfo = new XbrlInfo(wordDoc);

            // The file is rejected only when the document already records a stock code and it
            // differs. A document with a blank code accepts a file for any company.
            if (importingCompanyCode != xbrlInfo.ZhengQuanDaiMa && !string.IsNullOrEmpty(xbrlInfo.ZhengQuanDaiMa))
            {
                //代码不一致！请选择正确的XBRL文件导入！
                WindowsForms.MessageBox.Show(IxlaLix.ReportSystem.WordAddinCommon.Properties.Resources.ImportDifferentStock);
                return;
            }

            // 导入时不是保持原数据，再处理年报-中报-季报-年报的顺序，否则会有问题
            if (!keepExistingData)
            {
                // Compares the second value parsed from the file name (importingCompanyName) with
                // the document's ReportCode. As with the stock code, a blank ReportCode in the
                // document skips the check.
                if (importingCompanyName != xbrlInfo.ReportCode && !string.IsNullOrEmpty(xbrlInfo.ReportCode))
                {
                    //报告类型不一致！请选择正确的XBRL文件导入！
                    WindowsForms.MessageBox.Show(IxlaLix.ReportSystem.WordAddinCommon.Properties.Resources.ImportDifferentReportType);
                    return;
                }
                // Any answer other than OK, including closing the box, cancels before the document
                // is touched.
                if (WindowsForms.MessageBox.Show(
                    IxlaLix.ReportSystem.WordAddinCommon.Properties.Resources.ChangeReportInfoLabel,
                    IxlaLix.ReportSystem.WordAddinCommon.Properties.Resources.ChangeReportInfoCaption, WindowsForms.MessageBoxButtons.OKCancel) != WindowsForms.DialogResult.OK)
                {
                    return;
                }
            }

            #endregion

            // Despite its name, this is a success flag. It becomes true only if the core import
            // returns without throwing, and the finally block uses it to decide whether to report
            // success.
            var oScreenUpdating = false;
            // application.System is disposed when this block ends. Cursor and screen-updating
            // changes are made inside the block so the finally block can undo them with the same
            // object.
            using (var system = application.System)
            {
                system.Cursor = WdCursorType.wdCursorWait;
                application.ScreenUpdating = false;
                application.StatusBar = Properties.Resources.Importing;

                try
                {
                    ImportToCurrentDoc(
                        xbrlInstanceFullFileName, wordDoc, importingReportDate, context, keepExistingData);
                    oScreenUpdating = true;
                }
                catch (Exception ex)
                {
                    // On failure the error is logged, its message is shown, and the status bar is
                    // cleared, so the "importing" text does not remain.
                    LogHelperLocator.LogHelper.LogErrMsg(
                        ex, IxlaLix.ReportSystem.WordAddinCommon.Properties.Resources.ErrorImportingXbrl);
                    WindowsForms.MessageBox.Show(ex.Message);
                    application.StatusBar = "";
                }
                finally
                {
                    // The cursor and screen updating are restored whether the import succeeded or
                    // failed. The success status and message appear only when the flag was set.
                    system.Cursor = WdCursorType.wdCursorNormal;
                    application.ScreenUpdating = true;
                    if (oScreenUpdating)
                    {
                        application.StatusBar = Properties.Resources.ImportedSuccessfuly;
                        WindowsForms.MessageBox.Show(Properties.Resources.ImportedSuccessfuly);
                    }
                }
            }
        }

        /// <summary>
        /// Core import. In replace mode the document's report info is overwritten from the file. In
        /// keep mode the document's info stays and the instance's contexts are moved to the
        /// document's year. Then tuple blocks are rebuilt, values are written, the mapping is saved
        /// and rule-based visibility is reapplied.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ImportToCurrentDoc(
               string xbrlInstanceFullFileName, Document wordDoc, DateTime reportDate, DocumentContext context, bool keepExistingData)
        {
            using (var timer = new ProcessTimer(LogHelperLocator.LogHelper, "ImportXbrlFunc.ImportToCurrentDoc"))
            {
                XbrlInfo xbrlInfo = null;
                // In keep mode the existing XbrlInfo is read without changes, so
                // xbrlInfo.ReportYear stays the document's year. In replace mode it is overwritten
                // with the file's year.
                if (keepExistingData)
                {
                    xbrlInfo = new XbrlInfo(wordDoc);
                }
                else
                {
                    //2016-01-20 需要先设置相关信息到文档中；否则在创建元组时根据MappingXML判断是否能够ResetSdtId会有问题。
                    xbrlInfo = XbrlUtils.SetXbrlInfo(xbrlInstanceFullFileName, wordDoc);
                    xbrlInfo.ReportYear = reportDate.Year;
                    // The year is set after SetXbrlInfo returns and then saved explicitly, so the
                    // stored info carries the year parsed from the file name.
                    xbrlInfo.SaveToWord(wordDoc);
                    XbrlUtils.ImportReportId(xbrlInstanceFullFileName, wordDoc);
                }

                //替换XBRL实例文档中的时间为报告日期，并在临时目录中生成新的XBRL实例文档
                var tempIns = XbrlUtils.GenerateXbrlInstanceCopy(xbrlInstanceFullFileName, context, xbrlInfo.ReportYear);

                XbrlInstance xbrlIns;
                using (new ProcessTimer(LogHelperLocator.LogHelper, "new XbrlInstance()"))
                {
                    xbrlIns = new XbrlInstance(tempIns);
                }

                var xbrlMapping = new XbrlMapping(wordDoc);

                // Only in keep mode: the document's year and the file's year are compared, and
                // single-context items are re-keyed to the file year's context ID when they
                // differ.
                if (keepExistingData)
                {
                    // 根据“非开曼”数据调整导入的数据为“开曼”格式
                    PreprocessInstance(xbrlIns, xbrlInfo.ReportYear, reportDate.Year, xbrlMapping);
                }
                
                // 导入时不是保持原数据，再处理年报-中报-季报-年报的顺序，否则会有问题
                if (!keepExistingData)
                { 
                    // 预处理联动关系数据；预处理下拉选项框的值。预处理是为了方便后面直接赋值给Word文档。
                    PreprocessRulersLinks(wordDoc, xbrlIns);
                    PreprocessRulerSelects(wordDoc, xbrlIns);
                }

                // Pruning runs after preprocessing because preprocessing can remove or duplicate
                // controls. The mapping loaded earlier is then out of date, so it is reloaded
                // below.
                XbrlUtils.RemoveMappingsWithoutCC(wordDoc);

                // 获取Doc中全部的ContentControl
                var allContentControls = wordDoc.GetAllContentControlsDic();

                //2016-02-16 由于刚才的步骤中已经重新生成了Mapping文件，所以在此需要获取新的Mapping
                xbrlMapping = new XbrlMapping(wordDoc);

                // keepExistingData is passed through so tuple groups that already hold data in the
                // document are left as they are.
                using (new ProcessTimer(LogHelperLocator.LogHelper, "ResetTupleValueToWordDoc.1"))
                {
                    // 根据xbrlInstance中的信息更新Word文档中的元组
                    ResetTupleValueToWordDoc(wordDoc, xbrlMapping, xbrlIns, ref allContentControls, keepExistingData);
                }

                // Item values are written only after tuple blocks exist, so values that belong to
                // new tuple copies have controls to land in.
                using (new ProcessTimer(LogHelperLocator.LogHelper, "ResetItemValueToWordDoc.1"))
                {
                    // 根据xbrlInstance中的信息更新Word文档中的项目
                    ResetItemValueToWordDoc(xbrlMapping, allContentControls, xbrlIns, keepExistingData);
                }

                // 需要在前面的根据XBRL实例文件头中的信息实际创建了元组后，重新生成映射文件；如果保持原始的映射文件，那么在更新规则信息时会出基于旧的内容控件ID而出问题。
                xbrlMapping.SaveToWord(wordDoc);

                //下拉选项框及选项值
                UpdateRulerSuitsAndOptions(wordDoc, allContentControls);

                try
                {
                    // Removes the temporary instance copy. Failure to delete is ignored.
                    File.Delete(tempIns);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// When the document's year and the file's year are equal, nothing needs re-keying and the
        /// instance is left untouched. For example, a document year of 2016 with a file year of
        /// 2016 returns at once, while 2016 with 2015 walks all facts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PreprocessInstance(XbrlInstance xbrlInstance, int currentReportYear, int importingReportYear, XbrlMapping xbrlMapping)
        {
            if (currentReportYear == importingReportYear)
            {
                return;
            }

            PreprocessInstance(xbrlInstance, xbrlInstance.Facts, currentReportYear, importingReportYear, xbrlMapping);
        }

        /// <summary>
        /// Walks a fact list depth first: nested tuples are handled before the items at this level.
        /// Only items whose element name appears in the mapping under exactly one distinct
        /// ContextId are replaced with copies keyed to the new context. Replacements are removed
        /// and appended to the same list, so they move to its end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PreprocessInstance(XbrlInstance xbrlInstance, IList<Fact> facts, int currentReportYear, int importingReportYear, XbrlMapping xbrlMapping)
        {
            if (facts == null)
            {
                return;
            }

            // Facts are split into two lists first. The list passed in is edited only after both
            // passes, never while it is being enumerated.
            var items = new List<Item>();
            var tuples = new List<Tuple>();

            foreach (var fact in facts)
            {
                if (fact is Item)
                {
                    items.Add(fact as Item);
                }
                else if (fact is Tuple)
                {
                    tuples.Add(fact as Tuple);
                }
            }

            foreach (var tuple in tuples)
            {
                // 预处理元组
                PreprocessInstance(xbrlInstance, tuple.Facts, currentReportYear, importingReportYear, xbrlMapping);
            }

            var oldTextItems = new List<Item>();

            // 预处理项目
            foreach (var item in items)
            {
                // Counts distinct ContextIds among the mappings for this element. If an element is
                // mapped in two cells that share one context, the count is 1 and the item is
                // selected. If it is mapped under a current and a prior context, the count is 2
                // and it is skipped. An unmapped element gives 0 and is also skipped.
                if (xbrlMapping.ItemMappings.Where(m => m.EleName == item.Name).GroupBy(m => m.ContextId).Count() == 1)
                {
                    oldTextItems.Add(item);
                }
            }

            foreach (var item in oldTextItems)
            {
                var newItem = ProcessItem(xbrlInstance, item, currentReportYear, importingReportYear);
                // A reference comparison: ProcessItem returns the same instance when it cannot
                // resolve a context, and such items are left in place.
                if (newItem != item)
                {
                    facts.Remove(item);
                    facts.Add(newItem);
                }
            }
        }

        /// <summary>
        /// Builds a copy of an item that points at the context for the importing year. The item's
        /// context name is resolved against the document's year, and a "duration" placeholder ID is
        /// formed for the importing year. An existing context with that ID is reused, otherwise a
        /// new one is added. The item is returned unchanged when its context name cannot be
        /// resolved.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Item ProcessItem(XbrlInstance xbrlInstance, Item item, int currentReportYear, int importingReportYear)
        {
            DateTime startDate;
            DateTime endDate;
            string currentContextId;
            // 前面的判断将非当期的非文本项目都排除在外了
            if (ContextHelper.TryGetRealContextId(item.ContextRefName, currentReportYear, out startDate, out endDate, out currentContextId))
            {
                string newContextId = ContextHelper.GetContextPlaceholder(currentContextId, importingReportYear, "duration");
                Context newContext = xbrlInstance.Contexts.FirstOrDefault(c => c.Id == newContextId);
                if (newContext == null)
                {
                    // The new context receives the original item's period, entity and scenario.
                    // Only its ID differs, so the dates inside the period are not recalculated.
                    newContext = new Context(newContextId, item.ContextRef.Period, item.ContextRef.Entity, item.ContextRef.Scenario);
                    xbrlInstance.Contexts.Add(newContext);
                }

                // Decimals are passed as text only when the item specifies them. Otherwise null is
                // passed to the Item constructor.
                string newDecimals = null;
                if (item.DecimalsSpecified)
                {
                    newDecimals = item.Decimals.ToString();
                }

                // The copy keeps the schema element, value and unit of the original. It is not
                // added to any fact list here; the caller does that.
                return new Item(xbrlInstance, item.SchemaElement, newContext, item.Value, item.UnitRef, newDecimals);
            }

            return item;
        }

        /// <summary>
        /// Reapplies rule-driven visibility after an import: empty controls with a suit rule get
        /// the fixed text, empty controls with an option rule are removed, and link targets are
        /// shown or hidden from their source control's state. One XbrlRule read serves all three
        /// loops, so a suit change saved by SetEmptyCCNoSuit is not reflected in this object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateRulerSuitsAndOptions(Document wordDoc, Dictionary<string, ContentControl> allContentControls)
        {
            var rule = new XbrlRule(wordDoc);
            foreach (var item in rule.RulerSuits)
            {
                try
                {
                    // Looking up a missing control ID throws, and the empty catch skips that rule.
                    // Failures inside the handler are skipped the same way.
                    SetEmptyCCNoSuit(allContentControls[item.CC], item);
                }
                catch { }
            }
            foreach (var item in rule.RulerOptions)
            {
                try
                {
                    SetEmptyCCHide(allContentControls[item.CC], item);
                }
                catch { }
            }
            // A document with no link rules stops here, after suits and options have been handled.
            if (rule.RulerLinks == null || rule.RulerLinks.Count == 0)
            {
                return;
            }
            foreach (var item in rule.RulerLinks)
            {
                // Links with a blank end are ignored. Links whose ends are not both present in the
                // dictionary are also skipped, without any logging.
                if (string.IsNullOrEmpty(item.FromCC) || string.IsNullOrEmpty(item.ToCC))
                {
                    continue;
                }
                if (allContentControls.ContainsKey(item.FromCC) && allContentControls.ContainsKey(item.ToCC))
                {
                    SetRulerLink(allContentControls[item.FromCC], allContentControls[item.ToCC]);
                }
            }
        }

        /// <summary>
        /// Works on a duplicated document proxy, disposed at the end. For each select rule, it
        /// finds which of its parts have data in the instance and passes their indexes to
        /// ChangePart, which switches or duplicates the select's blocks to show those parts. Rules
        /// are de-duplicated by the label of their first part, so later rules sharing that label
        /// are not processed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PreprocessRulerSelects(Document wordDoc, XbrlInstance xbrlIns)
        {
            using (var doc = wordDoc.DuplicateDocProxy())
            {
                var allContentControls = doc.GetAllContentControlsDic();
                var rule = new XbrlRule(doc);
                var rulerSelects = rule.RulerSelects;
                var hasLoad = new HashSet<string>();
                foreach (var select in rulerSelects)
                {
                    if (!hasLoad.Contains(select.Parts[0].Label))
                    {
                        hasLoad.Add(select.Parts[0].Label);
                        try
                        {
                            var needChange = new List<int>();
                            // A part with no tuple name counts as needed when any top-level fact's
                            // name is in its ItemList. A part with a tuple name counts when a
                            // top-level fact carries that tuple name. Facts nested inside tuples
                            // are not searched.
                            foreach (var item in select.Parts)
                            {
                                if (string.IsNullOrWhiteSpace(item.TupleName))
                                {
                                    foreach (var fact in xbrlIns.Facts)
                                    {
                                        if (item.ItemList.Exists(i => i == fact.Name))
                                        {
                                            needChange.Add(select.Parts.IndexOf(item));
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (var fact in xbrlIns.Facts)
                                    {
                                        if (fact.Name == item.TupleName)
                                        {
                                            needChange.Add(select.Parts.IndexOf(item));
                                        }
                                    }
                                }
                            }
                            // The same part can be added once for each matching fact. For example,
                            // parts [A with items x and y, B with tuple T] against facts y, T and
                            // T give [0, 1, 1], which becomes [0, 1].
                            needChange = needChange.Distinct().ToList();
                            if (needChange.Count > 0)
                            {
                                ChangePart(select, needChange, doc, allContentControls);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure is logged against this select's control ID and the loop
                            // continues with the next rule.
                            LogHelperLocator.LogHelper.LogErrMsg(
                                string.Format(IxlaLix.ReportSystem.WordAddinCommon.Properties.Resources.ErrorPreprocessingRuleSelectCC, select.CC), ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each link rule whose source control maps to an item in the instance (same element,
        /// context and unit), marks the source as suitable or not, and updates its linked
        /// paragraphs. The value "true" uses the template's rule set, and "false" passes no rule
        /// set. Content-control relation handling is switched off during the loop and back on
        /// afterwards if it was on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PreprocessRulersLinks(Document wordDoc, XbrlInstance xbrlInstance)
        {
            using (new ProcessTimer(LogHelperLocator.LogHelper, "ImportXbrlFunc.PreprocessRulersLinks.Entire"))
            {
                using (var doc = wordDoc.DuplicateDocProxy())
                {
                    // The mapping is read from the live document, while controls and rules come
                    // from the proxy. Control IDs are the same in both, so the mapping lookup by
                    // fromCC.ID works.
                    var xbrlMapping = new XbrlMapping(wordDoc);
                    var allContentControls = doc.GetAllContentControlsDic();
                    var rule = new XbrlRule(doc);
                    var rulerLinks = rule.RulerLinks;

                    //一次性获取XBRL中的所有Item
                    var allItems = xbrlInstance.FetchAllItems();

                    try
                    {
                        var contentControlRelation = ContentControlRelationFunc.IsContentControlRelation(wordDoc);
                        if (contentControlRelation)
                        {
                            ContentControlRelationFunc.Update(wordDoc, false);
                        }
                        
                        // The rule set taken from the document template's report configuration. It
                        // is handed only to the "true" branch.
                        XbrlRule vnmRule = XbrlUtils.TryGetRulerFromDocTemplate(DocumentContext.GetContext(doc).ReportConfig);

                        foreach (var item in rulerLinks)
                        {
                            try
                            {
                                NetOffice.WordApi.ContentControl fromCC = null;
                                // 忽略填报中没有的科目
                                if (!allContentControls.TryGetValue(item.FromCC, out fromCC))
                                {
                                    continue;
                                }

                                var fromCCMapping = xbrlMapping.ItemMappings.FirstOrDefault(m => m.CCid == fromCC.ID);
                                if (fromCCMapping == null)
                                {
                                    continue;
                                }

                                // Element name, context and unit must all match the mapping. An
                                // item stored with another unit or context does not drive the
                                // link.
                                var fromItem = allItems.FirstOrDefault(i => i.Name == fromCCMapping.EleName && i.ContextRefName == fromCCMapping.ContextId && i.UnitRefName == fromCCMapping.Unit);
                                if (fromItem == null)
                                {
                                    continue;
                                }

                                // The comparison is exact and case-sensitive. Values such as
                                // "True", "1" or empty leave the source control and its paragraphs
                                // unchanged.
                                if (fromItem.Value == "true")
                                {
                                    SwitchOptionParaFunc.SetLinkFromCCSuitable(fromCC, true);
                                    SwitchOptionParaFunc.UpdateLinkPara(fromCC, false, true, vnmRule);
                                }
                                else if (fromItem.Value == "false")
                                {
                                    SwitchOptionParaFunc.SetLinkFromCCSuitable(fromCC, false);
                                    SwitchOptionParaFunc.UpdateLinkPara(fromCC, false, true, null);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one link is logged with its source control ID and
                                // does not stop the remaining links.
                                LogHelperLocator.LogHelper.LogErrMsg(
                                    ex, string.Format(IxlaLix.ReportSystem.WordAddinCommon.Properties.Resources.ErrorPreprocessingRuleLinkCC, item.FromCC));
                            }

                            // Logs the proxy factory's count after each link, which helps spot COM
                            // proxies that build up over a long loop.
                            LogHelperLocator.LogHelper.LogDebugMsg("Import: PreprocessRulersLinks: doc.Proxy:  {0}", new[] { doc.Factory.ProxyCount.ToString() });
                        }

                        if (contentControlRelation)
                        {
                            ContentControlRelationFunc.Update(wordDoc, true);
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Switches a select rule's blocks to the needed parts. It needs a module template attached
        /// whose full name contains the report code followed by the Word\WordAPI\Module path. For
        /// tuple parts, it switches the first block and adds one duplicated block per further
        /// needed part. For item-only parts, it switches the select's own control. Undo history is
        /// cleared at the end in every case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ChangePart(RulerSelect select, List<int> needChange, Document wordDoc, Dictionary<string, ContentControl> allContentControls)
        {
            try
            {
                var context = DocumentContext.GetContext(wordDoc);
                if (wordDoc.Application.Templates.FirstOrDefault(t => t.FullName.Contains(context.ReportConfig.Code + @"Word\WordAPI\Module")) == null)
                {
                    LogHelperLocator.LogHelper.LogErrMsg("打开文档的模板不是模块模板");
                    return;
                }

                //获取mapping，用于查找TupleMapping
                var xbrlMapping = new XbrlMapping(wordDoc);
                ContentControl cc = null;
                int oldPart = -1;
                // Entries are visited in needChange order. The first entry with a tuple name ends
                // the loop through the break. Before that, each item-only entry sets oldPart to
                // the first needed index and switches the select's control when its current serial
                // differs.
                for (var i = 0; i < needChange.Count; i++)
                {
                    var tupleName = select.Parts[needChange[i]].TupleName;
                    if (!string.IsNullOrEmpty(tupleName))
                    {
                        // 处理元组；只处理需要的元组
                        var tupleMapping = xbrlMapping.TupleMappings.FirstOrDefault(tm => tm.EleName == tupleName && allContentControls.ContainsKey(tm.CCid));
                        if (tupleMapping == null)
                        {
                            continue;
                        }
                        cc = allContentControls[tupleMapping.CCid];
                        // A SelectSerial of -1 means no part is selected yet, so the block is
                        // switched to the first needed part. Otherwise the block keeps its current
                        // part, which becomes the one not duplicated.
                        if (select.SelectSerial == -1)
                        {
                            oldPart = needChange.First();
                            TupleUtils.SwitchRulerPart(cc, select.Parts[oldPart]);
                        }
                        else
                        {
                            oldPart = select.SelectSerial;
                        }
                        break;
                    }

                    oldPart = needChange.First();
                    if (select.SelectSerial != oldPart && allContentControls.ContainsKey(select.CC))
                    {
                        TupleUtils.SwitchRulerPart(allContentControls[select.CC], select.Parts[oldPart]);
                    }
                }
                // Traced example: needChange [0, 2], SelectSerial -1, and part 0 has a tuple. The
                // block is switched to part 0 and oldPart is 0. This loop then adds one copy below
                // it and switches that copy to part 2.
                if (cc != null)
                {
                    foreach (var item in needChange)
                    {
                        if (item == oldPart)
                        {
                            continue;
                        }
                        var range = TupleUtils.DuplicateTuplePara(cc, TupleUtils.DuplicateBlockPosition.Below);
                        using (var ccs = range.ContentControls)
                        {
                            if (ccs.Count <= 0)
                            {
                                continue;
                            }

                            // Content-control collections are 1-based, so this is the first
                            // control in the duplicated range, taken as the new tuple's outer
                            // control.
                            var newCC = range.ContentControls[1];
                            //继续更改新元组的内容为所有相关的元组
                            var rule = new XbrlRule(wordDoc);
                            var s = rule.RulerSelects.FirstOrDefault(rs => rs.CC == newCC.ID);
                            if (s != null)
                            {
                                TupleUtils.SwitchRulerPart(newCC, s.Parts[item]);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(
                    ex, string.Format(IxlaLix.ReportSystem.WordAddinCommon.Properties.Resources.ErrorPreprocessingRuleSelectCC, select.CC), ex);
            }
            finally
            {
                try
                {
                    // Undo history is cleared even on failure, so the user cannot undo back into a
                    // half-switched state. A failing clear is ignored.
                    wordDoc.UndoClear();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 根据联动规则，切换下拉选项框，更改对应关系
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetEmptyCCHide(ContentControl cc, RulerOption option)
        {
            if (cc.Range.ContentControls.Count > 0)
            {
                foreach (ContentControl child in cc.Range.ContentControls)
                {
                    if (child.Range.ContentControls.Count <= 0 && !child.ShowingPlaceholderText)
                    {
                        return;
                    }
                }
            }
            else if (!cc.ShowingPlaceholderText)
            {
                return;
            }

            try
            {
                if (option != null)
                {
                    //使模块的文档执行以下删除和还原操作
                    var wordDoc = cc.Application.ActiveDocument;
                    var dc = DocumentContext.GetContext(wordDoc);
                    var template = wordDoc.Application.Templates.FirstOrDefault(t => t.FullName.Contains(dc.ReportConfig.WordTemplateFileName));
                    // If no loaded template matches, the module template is attached from the
                    // WordAPI\Module folder under the program's location. If it still cannot be
                    // obtained, the user is told and nothing is deleted.
                    if (template == null)
                    {
                        wordDoc.AttachedTemplate = System.IO.Path.Combine(ApplicationHelper.GetProgramLocation(), "WordAPI\\Module", dc.ReportConfig.WordTemplateFileName);
                        template = wordDoc.AttachedTemplate as NetOffice.WordApi.Template;
                    }
                    if (template == null)
                    {
                        System.Windows.Forms.MessageBox.Show("当前文档模版未替换为模块模版，不能修改！如有疑问，联系相关人员。");
                        return;
                    }
                    NetOffice.WordApi.BuildingBlock oneDeleView = null;
                    try
                    {
                        // A building block named after the control's ID marks a deletion that can
                        // be restored. A missing entry throws inside the indexer, which the empty
                        // catch turns into null.
                        oneDeleView = template.BuildingBlockEntries[cc.ID];
                    }
                    catch
                    { }
                    // With a building block, a delete-view record (control ID, its text and the
                    // current time) is saved to the document, and a bookmark is left at the point
                    // just before the control so it can be restored there.
                    if (!(oneDeleView == null))
                    {
                        var commentInfo = DeteleViewInfo.GetCommentInfo(wordDoc);
                        //保存类型z在模块的批注中
                        if (commentInfo == null)
                        {
                            commentInfo = new DeteleViewInfo();
                        }
                        commentInfo.DeteleViews.Add(new DeteleViewInfo.DeteleView
                        {
                            Id = cc.ID,
                            Content = cc.Range.Text,
                            DateStr = System.DateTime.Now.ToString("MM月dd日 HH:mm")
                        });
                        DeteleViewInfo.SaveToDoc(wordDoc, commentInfo);

                        //将该内容控件的内容挪到前方一个字节，将内容控件删除
                        var range = cc.Range;
                        // Moving Start back one character and then setting End to the new Start
                        // collapses the range to a single point just in front of the control. The
                        // bookmark name is a fixed prefix plus the control ID.
                        range.Start = range.Start - 1;
                        range.End = range.Start;
                        range.Bookmarks.Add("ccMve" + cc.ID);
                    }
                    //将删除视图设置为不显示
                    DelesFunc.Update(wordDoc, false);

                    // Widened by one character on each side. For a control spanning 100 to 120 the
                    // deleted range is 99 to 121, so the control's boundary characters go with it.
                    var range2 = cc.Range;
                    range2.Start = range2.Start - 1;
                    range2.End = range2.End + 1;
                    WordHelper.UnlockRangeControl(range2);
                    range2.Delete();
                }
            }
            finally
            {
                try
                {
                    // Clears undo history whether or not anything was deleted. A failure to clear
                    // is ignored.
                    cc.Range.Document.UndoClear();
                }
                catch { }
            }
        }
        /// <summary>
        /// For an empty control with a suit rule: replaces its content with the fixed text (bold
        /// off, 11 pt) and sets the matching suit rule's Visible to 0 in the saved rules. A single
        /// control also counts as empty when it already holds exactly that text, so running the
        /// import again reapplies the change. Nested controls are checked as in SetEmptyCCHide.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetEmptyCCNoSuit(ContentControl cc, RulerSuit suit)
        {
            if (cc.Range.ContentControls.Count > 0)
            {
                foreach (ContentControl child in cc.Range.ContentControls)
                {
                    if (child.Range.ContentControls.Count <= 0 && !child.ShowingPlaceholderText)
                    {
                        return;
                    }
                }
            }
            else if (!cc.ShowingPlaceholderText && cc.Range.Text != "适用")
            {
                return;
            }
            try
            {
                if (suit != null)
                {
                    // The range is unlocked first because the control's content is normally
                    // locked. Content is deleted twice before the fixed text is written.
                    WordHelper.UnlockRangeControl(cc.Range);
                    cc.Range.Delete();
                    cc.Range.Delete();
                    cc.Range.Text = "适用";
                    cc.Range.Font.Bold = 0;
                    cc.Range.Font.Size = 11;
                    // The document object from the range is disposed when the block ends. The
                    // rules are read from it, changed and saved back to it.
                    using (var doc = cc.Range.Document)
                    {
                        var rule = new XbrlRule(doc);
                        var rs = rule.RulerSuits.FirstOrDefault(r => r.CC == cc.ID);
                        rs.Visible = 0; //隐藏元组
                        rule.SaveToWord(doc);
                    }
                }
            }
            finally
            {
                try
                {
                    cc.Range.Document.UndoClear();
                }
                catch { }
            }
        }
        /// <summary>
        /// Shows or hides the target control from the source control's state. For a check box,
        /// checked shows and unchecked hides. For a drop-down or combo box, showing the placeholder
        /// or holding the first list entry's text shows, and any other text hides. Other control
        /// types change nothing, and errors are only logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetRulerLink(ContentControl fromCC, ContentControl toCC)
        {
            try
            {
                if (fromCC.Type == WdContentControlType.wdContentControlCheckBox)
                {
                    if (fromCC.Checked == true)
                    {
                        WordHelper.ShowContentControl(toCC, true);
                    }
                    else
                    {
                        WordHelper.HideContentControl(toCC, true);
                    }
                }
                else if ((fromCC.Type == WdContentControlType.wdContentControlDropdownList) || (fromCC.Type == WdContentControlType.wdContentControlComboBox))
                {
                    if (fromCC.ShowingPlaceholderText)
                    {
                        WordHelper.ShowContentControl(toCC, true);
                    }
                    else
                    {
                        using (var fromCCRange = fromCC.Range)
                        using (var listItems = fromCC.DropdownListEntries)
                        {
                            // List entries are 1-based, so the target is shown only when the first
                            // option is chosen.
                            if (fromCCRange.Text == listItems[1].Text)
                            {
                                WordHelper.ShowContentControl(toCC, true);
                            }
                            else
                            {
                                WordHelper.HideContentControl(toCC, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// Flattens the instance depth first into one list of items from every nesting level.
        /// Top-level items keep their order, and a tuple's items appear where that tuple sits.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Item> GetAllItems(XbrlInstance xbrlInstance)
        {
            var itemList = new List<Item>();
            foreach (var fact in xbrlInstance.Facts)
            {
                if (fact is Item)
                {
                    itemList.Add(fact as Item);
                }
                else if (fact is Tuple)
                {
                    GetItemsFromTuple((fact as Tuple), itemList);
                }
            }

            return itemList;
        }

        /// <summary>
        /// Recursive helper for GetAllItems. It appends to the caller's list, so items from nested
        /// tuples follow the order in which the tuples are visited.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetItemsFromTuple(Tuple tuple, List<Item> items)
        {
            foreach (var fact in tuple.Facts)
            {
                if (fact is Item)
                {
                    items.Add(fact as Item);
                }
                else if (fact is Tuple)
                {
                    GetItemsFromTuple((fact as Tuple), items);
                }
            }
        }


        #region Tuple



        /// <summary>
        /// Always delegates to the OpenXML-based implementation. When keepExistingData is not given
        /// it is false, which is how ImportXbrl and ImportXbrlSummary call it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetTupleValueToWordDoc(
            Document wordDoc, XbrlMapping xbrlMapping, XbrlInstance xbrlInstance,
            ref Dictionary<string, ContentControl> allContentControls, bool keepExistingData = false)
        {
            //based on OpenXml
            ResetTupleValueToWordDoc_OpenXml(wordDoc, xbrlMapping, xbrlInstance, ref allContentControls, keepExistingData);
        }

        /// <summary>
        /// Groups mappings by tuple element name and sorts each group by the start position of its
        /// control in the document. Mappings whose control is not in the dictionary are dropped.
        /// For example, mappings with controls at 500 and 120 plus one without a control become
        /// [120, 500]. Groups keep the order in which their names first appear.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<TupleMapping> GetOrderedTupleMappings(
            List<TupleMapping> tupleMappings, Dictionary<string, ContentControl> allContentControls)
        {
            var groupedTupleMappings = tupleMappings.GroupBy(m => m.EleName);

            var orderedTupleMappings = new List<TupleMapping>();
            foreach (var groupedMappings in groupedTupleMappings)
            {
                var grOpenedTuples = new List<Tuple<int, TupleMapping>>();
                foreach (var mapping in groupedMappings)
                {
                    ContentControl cc;
                    if (allContentControls.TryGetValue(mapping.CCid, out cc))
                    {
                        var tuple = new Tuple<int, TupleMapping>(cc.Range.Start, mapping);
                        grOpenedTuples.Add(tuple);
                    }
                }

                var alignedTupleMappings = grOpenedTuples.OrderBy(t => t.Item1).Select(t => t.Item2);
                orderedTupleMappings.AddRange(alignedTupleMappings);
            }

            return orderedTupleMappings;
        }

        /// <summary>
        /// Adds up, over the tuple element names mapped at the top level, how far the number of
        /// tuple facts differs from the number of mapped blocks. For example, 3 blocks with 5 facts
        /// adds 2, and 2 blocks with 0 facts adds 2. A single block with no facts adds 0. Nested
        /// tuples are not counted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetChangedTupleCount(XbrlMapping xbrlMapping, XbrlInstance xbrlInstance)
        {
            var count = 0;
            GetChangedTupleCount(xbrlMapping, xbrlInstance.Facts, ref count);
            return count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetChangedTupleCount(XbrlMapping xbrlMapping, List<Fact> facts, ref int count, string tupleId = null)
        {
            var groupedTupleMappings = xbrlMapping.FindTupleMappingByTupleId(tupleId).GroupBy(m => m.EleName);

            foreach (var groupedMappings in groupedTupleMappings)
            {
                var tupleEleName = groupedMappings.Key;
                var tuples = facts.Where(f => f is Tuple && f.Name == tupleEleName).Cast<Tuple>().ToList();

                var mappingCount = groupedMappings.Count();

                var diffInDoc = Math.Abs(tuples.Count - mappingCount);
                if (tuples.Count == 0 && mappingCount == 1)
                {
                    continue;
                }

                if (diffInDoc > 0)
                {
                    count += diffInDoc;
                }
            }
        }

        /// <summary>
        /// Unlocks every control, plans all tuple block changes on an OpenXML copy and applies them
        /// to the Word document. It then re-reads the controls, writes the planned values, and
        /// finally locks every control. Controls that were unlocked before the import therefore end
        /// up locked too.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetTupleValueToWordDoc_OpenXml(
            Document wordDoc, XbrlMapping xbrlMapping, XbrlInstance xbrlInstance,
            ref Dictionary<string, ContentControl> allContentControls, bool keepExistingData)
        {
            // Reset CC attributes
            foreach (var cc in allContentControls.Values)
            {
                try
                {
                    // Locked controls cannot be deleted or replaced when tuple blocks change. A
                    // control that refuses the change is skipped.
                    cc.LockContentControl = false;
                }
                catch
                {
                }
            }

            // Collects the planned work: values keyed by control ID, where null means clear, and
            // structural tuple changes, applied in the order they are recorded.
            var changedItems = new ChangedItems
            {
                CCValueDic = new Dictionary<string, Item>(),
                ChangedTupleBlocks = new List<ChangedTupleBlockBase>()
            };

            using (new ProcessTimer(LogHelperLocator.LogHelper, "PrepareTupleBlocks.1"))
            {
                PrepareTupleBlocks(wordDoc, xbrlMapping, allContentControls, xbrlInstance, changedItems, keepExistingData);
            }

            // Tuple changes replace and insert controls in the Word document, so the old
            // dictionary is discarded. The ref parameter carries the new one back to the caller.
            allContentControls = wordDoc.GetAllContentControlsDic();

            using (new ProcessTimer(LogHelperLocator.LogHelper, "SetItemValue.1"))
            {
                //更新填报数据
                foreach (var cva in changedItems.CCValueDic)
                {
                    ContentControl cc;
                    // A planned control ID missing from the fresh dictionary is skipped. This
                    // happens when a block could not be inserted.
                    if (allContentControls.TryGetValue(cva.Key, out cc))
                    {
                        var item = cva.Value;
                        if (item == null)
                        {
                            XbrlUtils.ClearCCValue(cc, xbrlMapping);
                        }
                        else
                        {
                            SetItemValue(item, cc, allContentControls, xbrlMapping);
                        }

                        // Undo history is cleared after each value so the undo stack does not grow
                        // across thousands of edits during one import.
                        wordDoc.UndoClear();
                    }
                }
            }

            // Reset CC attributes
            foreach (var cc in allContentControls.Values)
            {
                try
                {
                    cc.LockContentControl = true;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Exports the whole document's WordOpenXML into an editable package in memory and records
        /// on it how tuple blocks must change. Only the recorded changes are later copied into the
        /// live document. The dictionary given here holds the controls from before any change.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PrepareTupleBlocks(
            Document wordDoc, XbrlMapping xbrlMapping, Dictionary<string, ContentControl> allContentControls, XbrlInstance xbrlInstance,
            ChangedItems changedItems, bool keepExistingData)
        {
            // Preparing tuple blocks using OpenXml
            using (var stream = OpcHelper.GetPackageStreamFromRange(wordDoc.WordOpenXML))
            using (var wordProcessingDoc = WordprocessingDocument.Open(stream, true))
            {
                PrepareTupleBlocksInOpenXml(
                    wordDoc, wordProcessingDoc, xbrlMapping, xbrlInstance.Facts, changedItems, allContentControls, keepExistingData, string.Empty);

                // The package is saved so that table XML and SDT elements captured during planning
                // are final before UpdateOpenXmlChangingToWord copies them into Word.
                wordProcessingDoc.Save();
                wordProcessingDoc.MainDocumentPart.Document.Save();

                UpdateOpenXmlChangingToWord(wordDoc, allContentControls, changedItems);
            }
        }

        /// <summary>
        /// Handles the tuple groups under one parent tuple ID. In keep mode the current document is
        /// exported first, and any tuple element that already has facts in it is skipped, so
        /// existing rows are not touched. Nested levels are always called with keepExistingData
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PrepareTupleBlocksInOpenXml(
            Document wordDoc, WordprocessingDocument wordProcessingDoc,
            XbrlMapping xbrlMapping, List<Fact> facts, ChangedItems changedItems, Dictionary<string, ContentControl> allContentControls,
            bool keepExistingData, string tupleId = null)
        {
            var groupedTupleMappings = xbrlMapping.FindTupleMappingByTupleId(tupleId).GroupBy(m => m.EleName);

            if (keepExistingData)
            {
                var importedXbrlInstance = XbrlUtils.ExportXbrlInstance(wordDoc, true);
                foreach (var g in groupedTupleMappings)
                {
                    var tuples = importedXbrlInstance.Facts.Where(f => f.Name == g.Key).ToList();
                    //保持原有数据，仅追加数据，如果已经存在数据，则不进行增量复制
                    if (tuples.Count > 0)
                    {
                        continue;
                    }

                    PrepareTupleBlocksInOpenXml(
                        wordDoc, wordProcessingDoc,
                        xbrlMapping, facts, g.ToList(), changedItems, allContentControls);
                }
            }
            else
            {
                foreach (var g in groupedTupleMappings)
                {
                    PrepareTupleBlocksInOpenXml(
                        wordDoc, wordProcessingDoc,
                        xbrlMapping, facts, g.ToList(), changedItems, allContentControls);
                }
            }

        }

        /// <summary>
        /// Makes one tuple group's blocks match its facts. Missing blocks are cloned from the last
        /// block in the OpenXML copy and get new SDT IDs, mappings and copied rules. Surplus blocks
        /// are removed from the end, keeping at least one. Each remaining block is then paired with
        /// the fact at the same index, and the method recurses into nested tuples.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PrepareTupleBlocksInOpenXml(
            Document wordDoc, WordprocessingDocument wordProcessingDoc,
            XbrlMapping xbrlMapping, List<Fact> facts, List<TupleMapping> groupedTupleMappings,
            ChangedItems changedItems, Dictionary<string, ContentControl> allContentControls)
        {

            #region Handle tuples
            // Re-align
            groupedTupleMappings = GetOrderedTupleMappings(groupedTupleMappings, allContentControls);

            var tupleEleName = groupedTupleMappings[0].EleName;
            var tuples =
                facts.Where(f => f is Tuple && f.Name == tupleEleName)
                .Cast<Tuple>().ToList();

            //当前文档内存在不存在CCContent的Tuple,则可以直接跳过
            var ccMappings = groupedTupleMappings;
            // Indexes every SDT ID value in the copy. For repeated values the first element wins.
            // The same dictionary is the set of used IDs that ResetSdtId avoids, and it grows as
            // new IDs are handed out.
            var sdtIds = wordProcessingDoc.MainDocumentPart.Document.Body.Descendants<SdtId>();
            var allSdtIdDic = new Dictionary<int, SdtId>();
            foreach (var id in sdtIds)
            {
                if (id.Val.HasValue && !allSdtIdDic.ContainsKey(id.Val.Value))
                {
                    allSdtIdDic.Add(id.Val.Value, id);
                }
            }

            var removeMappings = new List<TupleMapping>();
            // Mappings whose control is not in the OpenXML copy are dropped. If none remain, this
            // group is left alone.
            foreach (var ccm in ccMappings)
            {
                if (!allSdtIdDic.ContainsKey(SdtIdHelper.ConvertCCIdToSdtIdVal(ccm.CCid)))
                {
                    removeMappings.Add(ccm);
                }
            }

            foreach (var rm in removeMappings)
            {
                groupedTupleMappings.Remove(rm);
            }

            if (groupedTupleMappings.Count == 0)
            {
                return;
            }

            // Fewer blocks than facts: the last block in document order is cloned. For example, 2
            // blocks with 5 facts gives addingTupleCount 3.
            if (groupedTupleMappings.Count < tuples.Count)
            {
                var last = groupedTupleMappings.Last();
                var tupleSdtId = SdtIdHelper.ConvertCCIdToSdtIdVal(last.CCid);
                // Will copy the first item after tuple template, whose id is "1"
                var addingTupleCount = tuples.Count - groupedTupleMappings.Count;

                // Every SDT element carrying the last block's ID is returned. Each one is cloned
                // for every new tuple, and all clones of one new tuple share a single new tuple
                // ID.
                var templateSdtElements = GetSdtElementByCCId(wordProcessingDoc, last.CCid);
                if (templateSdtElements.Count > 0)
                {
                    var templateSdtElement = templateSdtElements.First();

                    AddingTupleBlocks addingTupleBlock = null;
                    // Only the first element's type is checked. A row-based block records its
                    // containing table, which is later copied whole into Word. Any other block
                    // records the clones that InsertTupleBlock will add after the original.
                    if (templateSdtElement is SdtRow)
                    {
                        var containedTable = (templateSdtElement.Parent) as Table;
                        changedItems.ChangedTupleBlocks.Add(new ChangingTupleRow
                        {
                            CCId = last.CCid,
                            ContainedTable = containedTable
                        });
                    }
                    else
                    {
                        addingTupleBlock = new AddingTupleBlocks()
                        {
                            CCId = last.CCid,
                            AllTupleSdtElements = new List<SdtElement>()
                        };
                        changedItems.ChangedTupleBlocks.Add(addingTupleBlock);
                    }


                    var addedTupleMappings = new List<TupleMapping>();
                    for (var i = 0; i < addingTupleCount; i++)
                    {
                        // Per new tuple, only the first cloned element goes into
                        // AllTupleSdtElements. Inserting at index 0 keeps the list in document
                        // order, because each clone is placed directly after its template.
                        var oldTupleCell = false;
                        TupleMapping newTupleMapping = null;
                        foreach (var templateSdtElement1 in templateSdtElements)
                        {
                            // A deep clone carries every SDT ID of the template. All of them are
                            // renumbered below so no two controls share an ID.
                            var newSdtElement = templateSdtElement1.CloneNode(true);

                            var allNewSdtIds = newSdtElement.Descendants<SdtId>().ToList();
                            var newTupleSdtId = allNewSdtIds.FirstOrDefault(id => (int)id.Val == tupleSdtId);
                            // The first element of a new tuple receives a fresh ID and a new tuple
                            // mapping with the template's element name and parent tuple ID. Later
                            // elements of the same tuple are given that same ID.
                            if (newTupleMapping == null)
                            {
                                ResetSdtId(newTupleSdtId, allSdtIdDic);

                                var newTupleCCid = SdtIdHelper.ConvertSdtIdValToCCId(newTupleSdtId.Val);
                                newTupleMapping = xbrlMapping.AddTupleMapping(newTupleCCid, last.EleName, last.TupleId);
                                addedTupleMappings.Add(newTupleMapping);
                            }
                            else
                            {
                                newTupleSdtId.Val = SdtIdHelper.ConvertCCIdToSdtIdVal(newTupleMapping.CCid);
                            }

                            // Remove the template tuple SdtId
                            allNewSdtIds.Remove(newTupleSdtId);

                            var oldSdtIdValCcIdDic = new Dictionary<string, string>(); //创建复制节点与被复制节点ContentControl id的链接，用于复制下拉框
                            try
                            {
                                oldSdtIdValCcIdDic.Add(last.CCid, SdtIdHelper.ConvertSdtIdValToCCId(newTupleSdtId.Val));//将Tuple的ID放入备查
                            }
                            catch { }

                            // Reset all Ids within the tuple
                            foreach (var newChildSdtId in allNewSdtIds)
                            {
                                // For each child control, the old ID is noted, a fresh one is
                                // assigned, and any item mapping of the old control is copied
                                // under the new tuple mapping, keeping element, context, unit and
                                // decimals.
                                var oldChildCCid = SdtIdHelper.ConvertSdtIdValToCCId(newChildSdtId.Val);
                                ResetSdtId(newChildSdtId, allSdtIdDic);

                                var newChildCCid = SdtIdHelper.ConvertSdtIdValToCCId(newChildSdtId.Val);

                                var mapping = xbrlMapping.FindMappingByCC(oldChildCCid) as ItemMapping;
                                if (mapping != null)
                                {
                                    // Add a new item mapping
                                    xbrlMapping.AddItemMapping(
                                        newChildCCid, mapping.EleName, mapping.ContextId, newTupleMapping.Id,
                                        mapping.Unit, mapping.Decimals);
                                }
                                //元组中增加复制赋值关系
                                oldSdtIdValCcIdDic.Add(oldChildCCid, newChildCCid);
                            }
                            if (oldTupleCell == false && addingTupleBlock != null)
                            {
                                addingTupleBlock.AllTupleSdtElements.Insert(0, newSdtElement as SdtElement);
                                oldTupleCell = true;
                            }
                            // Inserting the clone into the copy lets later checks such as
                            // ContentControlExists and the recursive calls see the new controls.
                            templateSdtElement1.InsertAfterSelf(newSdtElement);
                            //元组中复制联动规则赋值
                            var oldX = new XbrlRule(wordDoc);
                            var newX = new XbrlRule(wordDoc);
                            foreach (var item in oldX.RulerOptions)
                            {
                                if (oldSdtIdValCcIdDic.ContainsKey(item.CC))
                                {
                                    try
                                    {
                                        newX.RulerOptions.Add(new RulerOption(oldSdtIdValCcIdDic[item.CC]));
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelperLocator.LogHelper.LogErrMsg("元组的联动关系无法完成复制，请检查ID：" + item.CC, ex);
                                    }
                                }
                            }
                            foreach (var item in oldX.RulerSuits)
                            {
                                if (oldSdtIdValCcIdDic.ContainsKey(item.CC))
                                {
                                    try
                                    {
                                        newX.RulerSuits.Add(new RulerSuit(oldSdtIdValCcIdDic[item.CC]));
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelperLocator.LogHelper.LogErrMsg("元组的联动关系无法完成复制，请检查ID：" + item.CC, ex);
                                    }
                                }
                            }
                            foreach (var item in oldX.RulerLinks)
                            {
                                if (oldSdtIdValCcIdDic.ContainsKey(item.FromCC))
                                {
                                    try
                                    {
                                        newX.RulerLinks.Add(new RulerLink(oldSdtIdValCcIdDic[item.FromCC], oldSdtIdValCcIdDic[item.ToCC], item.Value));
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelperLocator.LogHelper.LogErrMsg("元组的联动关系无法完成复制，请检查ID：" + item.FromCC, ex);
                                    }
                                }
                            }
                            foreach (var rule in oldX.RulerSelects)
                            {
                                if (oldSdtIdValCcIdDic.ContainsKey(rule.CC))
                                {
                                    try
                                    {
                                        var tmpRule = oldX.RulerSelects.First(s => s.CC == rule.CC);
                                        tmpRule.CC = oldSdtIdValCcIdDic[rule.CC];
                                        newX.RulerSelects.Add(tmpRule);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelperLocator.LogHelper.LogErrMsg("元组的联动关系无法完成复制，请检查ID：" + rule.CC, ex);
                                    }
                                }
                            }
                            newX.SaveToWord(wordDoc);
                        }
                    }

                    // Clones end up in reverse order of creation in the document, so the ID and
                    // CCid pairs are swapped back to match. After this, appended mappings line up
                    // with document order.
                    AdjustTupleMappingOrder(addedTupleMappings);
                    groupedTupleMappings.AddRange(addedTupleMappings);
                }
                else
                {
                    // When no template element is found, no blocks are added. Facts beyond the
                    // blocks that exist are then not written.
                    LogHelperLocator.LogHelper.LogErrMsg("template sdt element not found", new object[] { last.CCid });
                }
            }
            else if (groupedTupleMappings.Count > tuples.Count && groupedTupleMappings.Count > 1)
            {
                while (groupedTupleMappings.Count > tuples.Count && groupedTupleMappings.Count > 1)
                {
                    var tupleMapping = groupedTupleMappings.Last();
                    // Declared inside the loop, so every removed row adds its own ChangingTupleRow
                    // entry with the same table.
                    Table containedTable = null;

                    try
                    {
                        SdtId templateTupleSdtId;
                        if (allSdtIdDic.TryGetValue(SdtIdHelper.ConvertCCIdToSdtIdVal(tupleMapping.CCid), out templateTupleSdtId))
                        {
                            // An SdtId's parent is the SDT's properties element, and that
                            // element's parent is the SDT itself. A row SDT is removed from the
                            // copy and its table recorded. Any other block is recorded for
                            // deletion through Word.
                            var parent = templateTupleSdtId.Parent.Parent;
                            if (parent is SdtRow)
                            {
                                if (containedTable == null)
                                {
                                    containedTable = parent.Parent as Table;
                                    changedItems.ChangedTupleBlocks.Add(new ChangingTupleRow
                                    {
                                        CCId = tupleMapping.CCid,
                                        ContainedTable = containedTable
                                    });
                                }

                                parent.Remove();
                            }
                            else
                            {
                                changedItems.ChangedTupleBlocks.Add(new DeletingTupleBlock()
                                {
                                    CCId = tupleMapping.CCid
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg(ex, "error when deleting tuple block in openxml (docproxy)");
                    }

                    // The mappings are removed even when removing the block from the copy failed,
                    // so the mapping list always shrinks by one block per pass.
                    xbrlMapping.ItemMappings.RemoveAll(im => im.TupleId == tupleMapping.Id);
                    xbrlMapping.TupleMappings.Remove(tupleMapping);
                    groupedTupleMappings.Remove(tupleMapping);
                }
            }

            //保留最后一个空的模板元组，无数据
            if (groupedTupleMappings.Count == 1 && tuples.Count == 0)
            {
                var lastTupleMapping = groupedTupleMappings[0];
                foreach (var itemMapping in xbrlMapping.FindItemMappingByTupleId(lastTupleMapping.Id))
                {
                    changedItems.CCValueDic.Add(itemMapping.CCid, null);
                }
            }
            else
            {
                // Blocks and facts are paired by index in document order. Within a block, a value
                // is found by element name and context only, and the first match is taken.
                // Controls missing from the copy are skipped.
                for (var i = 0; i < groupedTupleMappings.Count; i++)
                {
                    var tupleMapping = groupedTupleMappings[i];
                    var tupleData = tuples[i];

                    foreach (var itemMapping in xbrlMapping.FindItemMappingByTupleId(tupleMapping.Id))
                    {
                        if (ContentControlExists(wordProcessingDoc, itemMapping.CCid))
                        {
                            if (tupleData.Facts != null)
                            {
                                var item =
                                    tupleData.Facts.Where(
                                        f =>
                                        f is Item && f.Name == itemMapping.EleName &&
                                        (f as Item).ContextRefName == itemMapping.ContextId)
                                        .FirstOrDefault() as Item;

                                changedItems.CCValueDic.Add(itemMapping.CCid, item);
                            }
                            else
                            {
                                changedItems.CCValueDic.Add(itemMapping.CCid, null);
                            }
                        }
                    }

                    // Recurses into child tuple groups using this tuple's facts and this block's
                    // mapping ID. keepExistingData is always false at nested levels.
                    PrepareTupleBlocksInOpenXml(wordDoc, wordProcessingDoc,
                        xbrlMapping, tupleData.Facts, changedItems, allContentControls, false, tupleMapping.Id);
                }
            }
            #endregion
        }

        /// <summary>
        /// Reverses how Id and CCid pairs are assigned across the added mappings while keeping the
        /// list order. For example, m1 (a, 101), m2 (b, 102), m3 (c, 103) become m1 (c, 103), m2
        /// (b, 102), m3 (a, 101). Item mappings point at tuple IDs, so each ID moves together with
        /// its own CCid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AdjustTupleMappingOrder(List<TupleMapping> addedTupleMappings)
        {
            var ccIdList = new List<Tuple<string, string>>();
            for (var i = addedTupleMappings.Count - 1; i >= 0; i--)
            {
                var addedTupleMapping = addedTupleMappings[i];
                ccIdList.Add(new Tuple<string, string>(addedTupleMapping.Id, addedTupleMapping.CCid));
            }

            for (var i = 0; i < addedTupleMappings.Count; i++)
            {
                addedTupleMappings[i].Id = ccIdList[i].Item1;
                addedTupleMappings[i].CCid = ccIdList[i].Item2;
            }
        }

        /// <summary>
        /// Copies the recorded tuple changes into the live document one at a time: a changed row
        /// replaces its whole table, a deleted block removes its paragraph, and added blocks are
        /// inserted after their original. The dictionary is disposed and re-read after every change
        /// except the last, because earlier edits leave ranges and IDs stale. That re-read stays
        /// local; the caller reads the dictionary again itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateOpenXmlChangingToWord(
            Document wordDoc, Dictionary<string, ContentControl> allContentControls, ChangedItems changedItems)
        {
            foreach (var changedTupleBlock in changedItems.ChangedTupleBlocks)
            {
                if (changedTupleBlock is ChangingTupleRow)
                {
                    var containedTable = (changedTupleBlock as ChangingTupleRow).ContainedTable;
                    if (containedTable != null)
                    {
                        ContentControl cc;
                        if (allContentControls.TryGetValue(changedTupleBlock.CCId, out cc))
                        {
                            // The control's first table is the one that holds the tuple row, and
                            // it is replaced with the table from the copy.
                            ApplyTableOpenXml(cc.Range.Tables[1], containedTable);
                        }
                    }
                    else
                    {
                        LogHelperLocator.LogHelper.LogErrMsg("contained table is null, task CC id {0}", new[] { changedTupleBlock.CCId });
                    }
                }
                else if (changedTupleBlock is DeletingTupleBlock)
                {
                    ContentControl cc;
                    if (allContentControls.TryGetValue(changedTupleBlock.CCId, out cc))
                    {
                        var r = cc.Range;
                        // Widening to whole paragraphs deletes the block together with its
                        // paragraph marks, so no empty line is left behind.
                        r.Expand(WdUnits.wdParagraph);
                        r.Delete();
                    }
                }
                else if (changedTupleBlock is AddingTupleBlocks)
                {
                    ContentControl cc;
                    if (allContentControls.TryGetValue(changedTupleBlock.CCId, out cc))
                    {
                        InsertTupleBlock(cc, (changedTupleBlock as AddingTupleBlocks).AllTupleSdtElements);
                    }
                }

                // Undo history is cleared after each change so the stack does not grow.
                wordDoc.UndoClear();

                if (changedTupleBlock != changedItems.ChangedTupleBlocks.Last())
                {
                    foreach (var cc in allContentControls.Values)
                    {
                        cc.Dispose();
                    }
                    allContentControls = wordDoc.GetAllContentControlsDic();
                }
            }
        }

        /// <summary>
        /// Replaces a Word table with a table changed in OpenXML. A separator paragraph is added
        /// after the table, and the table's range is exported. Placeholder references are copied
        /// over and the XML is swapped in; the Word table is then deleted and the result inserted
        /// as flat OPC. The separator is removed afterwards. Errors are logged and swallowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ApplyTableOpenXml(NetOffice.WordApi.Table table, Table tableOpenXml)
        {
            using (new ProcessTimer(LogHelperLocator.LogHelper, "OpenXmlHelper.ApplyTableOpenXml"))
            {
                try
                {
                    //为独享单独加换行符！
                    var r = table.Range;
                    var userWord = r.Document;
                    userWord.Range(r.End, r.End).InsertParagraphAfter();

                    //获取元组对应内容控件
                    ContentControl tupleContentControls = null;
                    // If the table's first control starts one character after the table start and
                    // reaches at least to its end, it wraps the whole table. The new XML is then
                    // inserted inside that control rather than in the bare range.
                    var oldContentControl = r.ContentControls[1];
                    if (oldContentControl.Range.Start == r.Start + 1 && oldContentControl.Range.End >= r.End)
                    {
                        tupleContentControls = oldContentControl;
                    }
                    using (var destPackageStream = OpcHelper.GetPackageStreamFromRange(r))
                    using (var destWordProcessingDoc = WordprocessingDocument.Open(destPackageStream, true))
                    {
                        var destTable = destWordProcessingDoc.MainDocumentPart.Document.Body.Descendants<Table>().FirstOrDefault();
                        //新节点的占位符与原节点的关系保持一致（删除的数据）
                        ResetPlaceholderDocPartReference(destTable, tableOpenXml);//数据来自，新节点，原节点
                        //复原、替换节点数据
                        destTable.InnerXml = tableOpenXml.InnerXml;
                        destWordProcessingDoc.Save();
                        destWordProcessingDoc.MainDocumentPart.Document.Save();

                        var finalHtml = OpcHelper.OpcToFlatOpc(destWordProcessingDoc).ToString();

                        table.Delete();
                        //将数据插入原数据区
                        if (tupleContentControls != null)
                        {
                            tupleContentControls.Range.InsertXML(finalHtml);
                        }
                        else
                        {
                            r.InsertXML(finalHtml);
                        }

                        //删除分隔符
                        var newTable = r.Tables[1];
                        // Removes the separator paragraph only if it is still empty ("\r") after
                        // insertion.
                        var afterPara = newTable.Range.Next();
                        if (afterPara.Text == "\r")
                        {
                            afterPara.Delete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "OpenXmlHelper.ApplyTableOpenXml");
                }
            }
        }

        /// <summary>
        /// 为需要复原的节点和复制后的节点增加隔符
        /// </summary>
        /// <param name="oriTable"></param>
        /// <param name="newTable"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetPlaceholderDocPartReference(Table oriTable, Table newTable)
        {
            //来自原节点的需要替换ID
            var oriSdtId = oriTable.Descendants<SdtId>();
            //来自新节点的替换ID
            var newSdtId = newTable.Descendants<SdtId>();
            //新结点被替换的id
            var newDocPartDescendants = newTable.Descendants<DocPartReference>();
            foreach (var ori in oriSdtId)
            {
                SdtId newId;
                var id = ori.Val;
                //当新表中存在被删除的id的sdtid时
                if ((newId = newSdtId.Where(i => i.Val.Value == id.Value).FirstOrDefault()) != null)
                {
                    //找到被删掉的节点
                    var oriPlaceholders = ori.Parent.Elements<SdtPlaceholder>().FirstOrDefault();
                    if (oriPlaceholders != null)
                    {
                        var oriDocPartReference = oriPlaceholders.Elements<DocPartReference>().FirstOrDefault();
                        if (oriDocPartReference != null)
                        {
                            var val = oriDocPartReference.Val;
                            var newVal = newId.Parent.Elements<SdtPlaceholder>().First().Elements<DocPartReference>().First().Val;
                            foreach (var doc in newDocPartDescendants)
                            {
                                if (doc.Val.Value == newVal.Value)
                                {
                                    doc.Val = val;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exports the original block's range into an OpenXML package and replaces its body with
        /// the cloned SDT elements joined in list order. It then inserts the result as flat OPC
        /// into a new paragraph after the block. Errors are logged and the block is not added.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InsertTupleBlock(
            NetOffice.WordApi.ContentControl tupleCC, List<SdtElement> tupleSdts)
        {
            using (new ProcessTimer(LogHelperLocator.LogHelper, "OpenXmlHelper.InsertTupleBlock"))
            {
                try
                {
                    var r = tupleCC.Range;
                    r.Expand();

                    using (var destPackageStream = OpcHelper.GetPackageStreamFromRange(r))
                    using (var destWordProcessingDoc = WordprocessingDocument.Open(destPackageStream, true))
                    {
                        destWordProcessingDoc.MainDocumentPart.Document.Body.InnerXml = string.Join("", tupleSdts.Select(e => e.OuterXml));

                        destWordProcessingDoc.Save();
                        destWordProcessingDoc.MainDocumentPart.Document.Save();

                        var finalHtml = OpcHelper.OpcToFlatOpc(destWordProcessingDoc).ToString();

                        // A new paragraph is added after the original so the clones land after it,
                        // not inside it.
                        r.InsertParagraphAfter();
                        r.Paragraphs.Last.Next().Range.InsertXML(finalHtml);
                    }
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "OpenXmlHelper.InsertTupleBlock");
                }
            }
        }

        /// <summary>
        /// Picks the next unused SDT ID by probing with growing steps: +1, then a further +2, +3
        /// and so on. For example, from 100 with 101 and 103 taken, it tries 101, 103 and then 106,
        /// which is free. The new ID is registered so later calls skip it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetSdtId(SdtId sdtId, Dictionary<int, SdtId> allSdtIdDic)
        {
            var tempId = (int)sdtId.Val;
            var diff = 1;
            while (true)
            {
                tempId += diff;
                if (!allSdtIdDic.ContainsKey(tempId))
                {
                    sdtId.Val = tempId;
                    allSdtIdDic.Add(tempId, sdtId);
                    break;
                }

                diff++;
            }
        }

        /// <summary>
        /// Scans every SDT ID in the body on each call, so the cost grows with document size times
        /// the number of lookups.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ContentControlExists(WordprocessingDocument wordProcessingDoc, string ccId)
        {
            var ccIdInt = SdtIdHelper.ConvertCCIdToSdtIdVal(ccId);
            return wordProcessingDoc.MainDocumentPart.Document.Body.Descendants<SdtId>().Any(id => (int)id.Val == ccIdInt);
        }

        /// <summary>
        /// Collects every SDT whose ID matches, reaching the SDT element through SdtProperties.
        /// More than one element can share an ID, and the tuple cloning handles all of them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<SdtElement> GetSdtElementByCCId(WordprocessingDocument wordProcessingDoc, string ccId)
        {
            var ccIdInt = SdtIdHelper.ConvertCCIdToSdtIdVal(ccId);
            var tupleSdtElements = new List<SdtElement>();
            foreach (var id in wordProcessingDoc.MainDocumentPart.Document.Body.Descendants<SdtId>().Where(id => (int)id.Val == ccIdInt))
            {
                var tupleSdtElement = id.Parent.Parent as SdtElement;
                if (tupleSdtElement != null)
                {
                    tupleSdtElements.Add(tupleSdtElement);
                }
            }

            return tupleSdtElements;
        }

        /// <summary>
        /// Word API version of the tuple pass: groups mappings under a parent tuple ID and resizes
        /// and fills each group directly in Word. A failure in one group is logged with its element
        /// name and the other groups continue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetTupleValueToWordDoc_WordAPI(
            Document wordDoc, XbrlMapping xbrlMapping,
            Dictionary<string, ContentControl> allContentControls,
            List<Fact> facts, string tupleId = null)
        {
            var groupedTupleMappings = xbrlMapping.FindTupleMappingByTupleId(tupleId).GroupBy(m => m.EleName);

            foreach (var groupedMappings in groupedTupleMappings)
            {
                try
                {
                    ResetTupleValueToWordDoc(
                        wordDoc, xbrlMapping, allContentControls,
                        facts, groupedMappings.ToList());
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(string.Format(IxlaLix.ReportSystem.WordAddinCommon.Properties.Resources.ErrorPreprocessingTupleCC, groupedMappings.Key), ex);
                }
            }
        }

        /// <summary>
        /// Same pairing as the OpenXML version, but blocks are duplicated or deleted in Word one at
        /// a time and values are written at once. A failed duplication stops this group and leaves
        /// its remaining facts unwritten.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetTupleValueToWordDoc(Document wordDoc, XbrlMapping xbrlMapping, Dictionary<string, ContentControl> allContentControls, List<Fact> facts, List<TupleMapping> groupedTupleMappings)
        {
            // Re-align
            groupedTupleMappings = GetOrderedTupleMappings(groupedTupleMappings, allContentControls);

            var tupleEleName = groupedTupleMappings[0].EleName;
            var tuples =
                facts.Where(f => f is Tuple && f.Name == tupleEleName)
                .Cast<Tuple>().ToList();

            // 排除找不到内容控件的。几个原因：1 创建Report的时候，就已经选择了不适用的，2 刚导入xbrl的时候，里面有，但是根据导入的xbrl规则修改了项目的可见性
            var extraMappings = new List<TupleMapping>();    //多余的映射
            var ccMappings = new Dictionary<string, ContentControl>();
            foreach (var mapping in groupedTupleMappings)
            {
                ContentControl cc;
                if (allContentControls.TryGetValue(mapping.CCid, out cc))
                {
                    ccMappings[mapping.CCid] = cc;
                }
                else
                {
                    extraMappings.Add(mapping);
                }
            }
            foreach (var em in extraMappings)
            {
                groupedTupleMappings.Remove(em);
            }
            if (groupedTupleMappings.Count == 0)
            {
                return;
            }

            if (groupedTupleMappings.Count < tuples.Count)
            {
                while (groupedTupleMappings.Count < tuples.Count)
                {
                    var last = groupedTupleMappings.Last();
                    try
                    {
                        TupleMapping newTupleMapping;
                        ContentControl newTupleCC;
                        // The newest block is always the one copied, so blocks build up in
                        // document order. The new mapping and control are added so the next pass
                        // copies this one.
                        DuplicateTupleBlock(wordDoc, xbrlMapping, last, ccMappings[last.CCid], allContentControls, out newTupleMapping, out newTupleCC);
                        if (newTupleMapping != null && newTupleCC != null)
                        {
                            groupedTupleMappings.Add(newTupleMapping);
                            ccMappings[newTupleMapping.CCid] = newTupleCC;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg(ex, "error when duplicating tuple para in word api (docproxy)");
                        return;
                    }
                }
            }
            else if (groupedTupleMappings.Count > tuples.Count)
            {
                // Deleting stops at one block, so a tuple with no facts keeps an empty template
                // that is cleared below.
                while (groupedTupleMappings.Count > tuples.Count && groupedTupleMappings.Count > 1)
                {
                    var tupleMapping = groupedTupleMappings.Last();
                    try
                    {
                        XbrlUtils.DeleteTupleCC(ccMappings[tupleMapping.CCid]);
                    }
                    catch (Exception ex)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg(ex, "error when deleting tuple para in word api (docproxy)");
                    }

                    xbrlMapping.ItemMappings.RemoveAll(im => im.TupleId == tupleMapping.Id);
                    xbrlMapping.TupleMappings.Remove(tupleMapping);
                    groupedTupleMappings.Remove(tupleMapping);
                }
            }

            //保留最后一个空的模板元组，无数据
            if (groupedTupleMappings.Count == 1 && tuples.Count == 0)
            {
                var lastTupleMapping = groupedTupleMappings[0];
                foreach (var itemMapping in xbrlMapping.FindItemMappingByTupleId(lastTupleMapping.Id))
                {
                    ContentControl cc;
                    if (allContentControls.TryGetValue(itemMapping.CCid, out cc))
                    {
                        XbrlUtils.ClearCCValue(cc, xbrlMapping);
                    }
                }
            }
            else
            {
                // Blocks are paired with facts by index, and values are matched by element name
                // and context. A mapped control with no matching fact is cleared, so old values do
                // not remain.
                for (var i = 0; i < groupedTupleMappings.Count; i++)
                {
                    var tupleMapping = groupedTupleMappings[i];
                    var tupleData = tuples[i];

                    foreach (var itemMapping in xbrlMapping.FindItemMappingByTupleId(tupleMapping.Id))
                    {
                        ContentControl cc;
                        if (allContentControls.TryGetValue(itemMapping.CCid, out cc))
                        {
                            if (tupleData.Facts != null)
                            {
                                var item =
                                    tupleData.Facts.Where(f => f is Item && f.Name == itemMapping.EleName && (f as Item).ContextRefName == itemMapping.ContextId).FirstOrDefault() as Item;

                                if (item != null)
                                {
                                    SetItemValue(item, cc, allContentControls, xbrlMapping);
                                }
                                else
                                {
                                    XbrlUtils.ClearCCValue(cc, xbrlMapping);
                                }
                            }
                            else
                            {
                                XbrlUtils.ClearCCValue(cc, xbrlMapping);
                            }
                        }
                    }

                    // 递归
                    ResetTupleValueToWordDoc_WordAPI(wordDoc, xbrlMapping, allContentControls, facts, tupleMapping.Id);
                }
            }
        }

        /// <summary>
        /// Public so other code can add a tuple copy. It picks row duplication when the tuple
        /// control lies inside a table, and paragraph duplication otherwise. Both register the new
        /// mappings and copy the rules.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DuplicateTupleBlock(Document wordDoc, XbrlMapping xbrlMapping, TupleMapping tupleMapping, ContentControl tupleContentControl, Dictionary<string, ContentControl> allContentControls, out TupleMapping newTupleMapping, out ContentControl newTupleCC)
        {
            if (IsTupleInRow(tupleContentControl.Range))
            {
                DuplicateTupleRow(wordDoc, xbrlMapping, tupleMapping, tupleContentControl, allContentControls, out newTupleMapping, out newTupleCC);
            }
            else
            {
                DuplicateTuplePara(wordDoc, xbrlMapping, tupleMapping, tupleContentControl, allContentControls, out newTupleMapping, out newTupleCC);
            }
        }

        /// <summary>
        /// A range's Tables holds the tables it overlaps. The control counts as in a row only when
        /// its range lies inside the first of these.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsTupleInRow(Range ccRange)
        {
            using (var tables = ccRange.Tables)
            {
                if (tables.Count == 0)
                {
                    return false;
                }

                return ccRange.InRange(tables[1].Range);
            }
        }

        /// <summary>
        /// Inserts a copy of the tuple's row directly below it and maps cells to their copies by
        /// column. In each old cell, the last control is paired with the last control of the new
        /// cell, and its item mapping is copied under a new tuple mapping. Rules are copied, the
        /// row is relocked, and errors are logged and rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DuplicateTupleRow(Document wordDoc, XbrlMapping xbrlMapping, TupleMapping tupleMapping, ContentControl tupleContentControl, Dictionary<string, ContentControl> allContentControls, out TupleMapping newTupleMapping, out ContentControl newTupleCC)
        {
            using (new ProcessTimer(LogHelperLocator.LogHelper, "WordHelper.DuplicateTupleRow"))
            {
                try
                {
                    var tupleCCRange = tupleContentControl.Range;
                    var tupleRowRange = tupleCCRange.Rows[1].Range; // 此行是元组专用行；“模块-复制并粘贴选中的元组模板行”会影响到Range，必须重新获取
                    var table = tupleCCRange.Tables[1];

                    WordHelper.SetLockContentControl(tupleContentControl, false);

                    //重新定义后移以及后复制的行
                    var firstRowIndex = tupleCCRange.Cells[1].RowIndex;
                    var newRows = table.Rows;
                    int newRowIndex;
                    int oldRowIndex;
                    try
                    {
                        // Writing the row's formatted text at the end of its range creates the
                        // copy in the next row, so the copy's index is one more than the
                        // original's.
                        wordDoc.Range(tupleRowRange.End, tupleRowRange.End).FormattedText = tupleRowRange.FormattedText;
                        newRowIndex = firstRowIndex + 1;
                        oldRowIndex = firstRowIndex;
                    }
                    catch (Exception ex)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg(ex);
    
                        // Fallback if the direct copy fails. A row is added before the tuple row
                        // and given the formatted text of the row that follows it, and the row at
                        // firstRowIndex + 1 is deleted. The indexes then treat firstRowIndex as
                        // the new row and the next one as the old row.
                        newRows.Add(newRows[firstRowIndex]).Range.FormattedText = newRows[firstRowIndex + 1].Range.FormattedText;
                        newRows[firstRowIndex + 1].Delete();
                        newRowIndex = firstRowIndex;
                        oldRowIndex = firstRowIndex + 1;
                    }

                    var newCells = new List<Cell>();
                    var oldCells = new List<Cell>();
                    foreach (Cell c in table.Range.Cells)
                    {
                        //这只新添加行、被复制行的每个Cel拆分单个List
                        if (c.RowIndex == newRowIndex)
                        {
                            newCells.Add(c);
                        }
                        else if (c.RowIndex == oldRowIndex)
                        {
                            oldCells.Add(c);
                        }
                    }
                    var oldNewControlDic = new Dictionary<string, string>();

                    //2016-02-18 新行的内容控件id变化时给出总控件的id
                    newTupleCC = table.Cell(newRowIndex, 1).Range.ContentControls[1];
                    newTupleMapping = xbrlMapping.AddTupleMapping(newTupleCC.ID, tupleMapping.EleName, tupleMapping.TupleId);
                    oldNewControlDic.Add(tupleMapping.CCid, newTupleCC.ID);
                    allContentControls[newTupleCC.ID] = newTupleCC;

                    //遍历每列
                    var cnt = newCells.Count;
                    for (var icol = 0; icol < cnt; icol++)
                    {

                        using (var oldCellRange = oldCells[icol].Range)
                        using (var oldChildCCs = oldCellRange.ContentControls)
                        {
                            var newCellRange = newCells[icol].Range;
                            //若为空单元格，跳过；若出错，直接返回
                            if (oldChildCCs.Count == 0 || oldChildCCs[oldChildCCs.Count].Range.Cells.Count > 1)
                            {
                                continue;
                            }

                            var mapping = xbrlMapping.FindMappingByCC(oldChildCCs[oldChildCCs.Count].ID) as ItemMapping;
                            var newChildCCs = newCellRange.ContentControls;
                            var newCC = newChildCCs[newChildCCs.Count];

                            if (mapping != null)
                            {
                                allContentControls[newCC.ID] = newCC;
                                // Add a new item mapping
                                xbrlMapping.AddItemMapping(
                                    newCC.ID, mapping.EleName, mapping.ContextId, newTupleMapping.Id,
                                    mapping.Unit, mapping.Decimals);
                            }

                            try
                            {
                                oldNewControlDic.Add(oldChildCCs[oldChildCCs.Count].ID, newChildCCs[newChildCCs.Count].ID);
                            }
                            catch { }
                        }
                    }

                    var oldX = new XbrlRule(wordDoc);
                    var newX = new XbrlRule(wordDoc);
                    // Rule copying works as in the OpenXML path: a rule whose control was copied
                    // gets a counterpart with the new ID. A link needs both ends in the map. The
                    // select rule object is re-keyed before it is added.
                    foreach (var item in oldX.RulerOptions)
                    {
                        if (oldNewControlDic.ContainsKey(item.CC))
                        {
                            try
                            {
                                newX.RulerOptions.Add(new RulerOption(oldNewControlDic[item.CC]));
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("元组的联动关系无法完成复制，请检查ID：" + item.CC, ex);
                            }
                        }
                    }
                    foreach (var item in oldX.RulerSuits)
                    {
                        if (oldNewControlDic.ContainsKey(item.CC))
                        {
                            try
                            {
                                newX.RulerSuits.Add(new RulerSuit(oldNewControlDic[item.CC]));
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("元组的联动关系无法完成复制，请检查ID：" + item.CC, ex);
                            }
                        }
                    }
                    foreach (var item in oldX.RulerLinks)
                    {
                        if (oldNewControlDic.ContainsKey(item.FromCC))
                        {
                            try
                            {
                                newX.RulerLinks.Add(new RulerLink(oldNewControlDic[item.FromCC], oldNewControlDic[item.ToCC], item.Value));
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("元组的联动关系无法完成复制，请检查ID：" + item.FromCC, ex);
                            }
                        }
                    }
                    foreach (var rule in oldX.RulerSelects)
                    {
                        if (oldNewControlDic.ContainsKey(rule.CC))
                        {
                            try
                            {
                                var tmpRule = oldX.RulerSelects.First(s => s.CC == rule.CC);
                                tmpRule.CC = oldNewControlDic[rule.CC];
                                newX.RulerSelects.Add(tmpRule);
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("元组的联动关系无法完成复制，请检查ID：" + rule.CC, ex);
                            }
                        }
                    }
                    newX.SaveToWord(wordDoc);

                    // The whole tuple row range is relocked, which covers the copied row only if
                    // it falls within that range.
                    WordHelper.SetLockContentControl(tupleRowRange, true);
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "error when DuplicateTupleRow");
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Copies the tuple's paragraphs into a new paragraph right after them. Old and new
        /// controls are paired by position (1-based), which relies on the copy keeping the same
        /// count and order. Mappings and rules are copied and both are saved to the document before
        /// returning.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DuplicateTuplePara(Document wordDoc, XbrlMapping xbrlMapping, TupleMapping tupleMapping, ContentControl tupleContentControl, Dictionary<string, ContentControl> allContentControls, out TupleMapping newTupleMapping, out ContentControl newTupleCC)
        {
            using (new ProcessTimer(LogHelperLocator.LogHelper, "DuplicateTuplePara"))
            {
                try
                {
                    var ccRange = tupleContentControl.Range;
                    ccRange.Expand(WdUnits.wdParagraph);
                    WordHelper.SetLockContentControl(tupleContentControl, false);

                    // A new paragraph is created after the block, and the block's formatted text
                    // is copied into it, so the copy sits directly after the original.
                    ccRange.Paragraphs.Last.Range.InsertParagraphAfter();
                    var newRange = ccRange.Paragraphs.Last.Range.Next();
                    //这里是为了在数据上与复制上对齐（避免了该修改条件下的重新编码）
                    newRange.FormattedText = ccRange.FormattedText;
                    newTupleCC = newRange.ContentControls[1];
                    // The copy is made visible in case the original block was hidden.
                    WordHelper.ShowContentControl(newTupleCC, true);
                    newTupleMapping = xbrlMapping.AddTupleMapping(newTupleCC.ID, tupleMapping.EleName, tupleMapping.TupleId);

                    var oldNewControlDic = new Dictionary<string, string>(); //创建复制节点与被复制节点ContentControl id的链接，用于复制下拉框
                    oldNewControlDic.Add(tupleMapping.CCid, newTupleCC.ID);
                    var oldCCs = ccRange.ContentControls;
                    var newCCs = newRange.ContentControls;

                    // The i-th control in the new range is paired with the i-th in the old range.
                    // Every new control is added to the dictionary, whether or not it has an item
                    // mapping.
                    for (var i = 1; i <= newCCs.Count; i++)
                    {
                        var newCC = newCCs[i];
                        allContentControls[newCC.ID] = newCC;
                        var mapping = xbrlMapping.FindMappingByCC(oldCCs[i].ID) as ItemMapping;

                        if (mapping != null)
                        {
                            // Add a new item mapping
                            xbrlMapping.AddItemMapping(
                                newCC.ID, mapping.EleName, mapping.ContextId, newTupleMapping.Id,
                                mapping.Unit, mapping.Decimals);
                        }
                        try
                        {
                            oldNewControlDic.Add(oldCCs[i].ID, newCC.ID);
                        }
                        catch { }
                    }

                    WordHelper.SetLockContentControl(ccRange, true);
                    WordHelper.SetLockContentControl(newRange, true);

                    var oldX = new XbrlRule(wordDoc);
                    var newX = new XbrlRule(wordDoc);
                    foreach (var item in oldX.RulerOptions)
                    {
                        if (oldNewControlDic.ContainsKey(item.CC))
                        {
                            try
                            {
                                newX.RulerOptions.Add(new RulerOption(oldNewControlDic[item.CC]));
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("元组的联动关系无法完成复制，请检查ID：" + item.CC, ex);
                            }
                        }
                    }
                    foreach (var item in oldX.RulerSuits)
                    {
                        if (oldNewControlDic.ContainsKey(item.CC))
                        {
                            try
                            {
                                newX.RulerSuits.Add(new RulerSuit(oldNewControlDic[item.CC]));
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("元组的联动关系无法完成复制，请检查ID：" + item.CC, ex);
                            }
                        }
                    }
                    foreach (var item in oldX.RulerLinks)
                    {
                        if (oldNewControlDic.ContainsKey(item.FromCC))
                        {
                            try
                            {
                                newX.RulerLinks.Add(new RulerLink(oldNewControlDic[item.FromCC], oldNewControlDic[item.ToCC], item.Value));
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("元组的联动关系无法完成复制，请检查ID：" + item.FromCC, ex);
                            }
                        }
                    }
                    foreach (var rule in oldX.RulerSelects)
                    {
                        if (oldNewControlDic.ContainsKey(rule.CC))
                        {
                            try
                            {
                                var tmpRule = oldX.RulerSelects.First(s => s.CC == rule.CC);
                                tmpRule.CC = oldNewControlDic[rule.CC];
                                newX.RulerSelects.Add(tmpRule);
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("元组的联动关系无法完成复制，请检查ID：" + rule.CC, ex);
                            }
                        }
                    }
                    newX.SaveToWord(wordDoc);
                    xbrlMapping.SaveToWord(wordDoc);
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "error when DuplicateTupleRow");
                    throw ex;
                }
            }
        }

        #endregion

        #region items

        /// <summary>
        /// Writes values for item mappings that are outside any tuple. At least one content control
        /// is needed, because the document is taken from the first entry in the dictionary. Values
        /// are matched by element name and context across all nested items. Unit is not compared,
        /// and the first match is taken.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetItemValueToWordDoc(XbrlMapping xbrlMapping, Dictionary<string, ContentControl> allContentControls,
            XbrlInstance xbrlInstance, bool keepExistingData = false)
        {
            var itemList = GetAllItems(xbrlInstance);
            // 更新内容控件
            // 当某个映射没有对应的Item时，需要进行清空
            using (var wordDoc = allContentControls.Values.First().Range.Document)
            {
                foreach (var mapping in xbrlMapping.ItemMappings)
                {
                    ContentControl cc;
                    // Mappings inside a tuple were filled by the tuple pass. Mappings whose
                    // control is gone are skipped too.
                    if (!string.IsNullOrEmpty(mapping.TupleId) || !allContentControls.TryGetValue(mapping.CCid, out cc))
                    {
                        // 非元组
                        continue;
                    }

                    var item = itemList.FirstOrDefault(i => i.Name == mapping.EleName && i.ContextRefName == mapping.ContextId);

                    // Keep mode only fills controls still showing their placeholder and never
                    // clears. Replace mode writes every found value and clears controls that have
                    // no value.
                    if (keepExistingData)
                    {
                        if (item != null && cc.ShowingPlaceholderText)
                        {
                            SetItemValue(item, cc, allContentControls, xbrlMapping);
                        }
                    }
                    else
                    {
                        if (item != null)
                        {
                            SetItemValue(item, cc, allContentControls, xbrlMapping);
                        }
                        else
                        {
                            XbrlUtils.ClearCCValue(cc, xbrlMapping);
                        }
                    }

                    wordDoc.UndoClear();
                }
            }
        }

        #endregion
        /// <summary>
        /// 根据导入的数据更新内容控件
        /// </summary>
        /// <param name="item"></param>
        /// <param name="contentControl"></param>
        /// <param name="allContentControls"></param>
        /// <param name="xbrlMapping"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetItemValue(
            Item item, ContentControl contentControl, Dictionary<string, ContentControl> allContentControls, XbrlMapping xbrlMapping)
        {
            //无关文本、文本区域延展
            try
            {
                //关于内容控件的锁定应该放掉
                var temp = contentControl.LockContents;
                // The previous lock state is kept in temp and put back in the finally block, so a
                // control locked before the write is locked again afterwards.
                contentControl.LockContents = false;
                //xbrlMapping是对于Mapping文件以XbrlMapping形式的全记录（即Mapping文件没有发生过修改，也不包含模块中删除的记录）
                //从ContextId、EleName角度检索C-实例ContextMapping
                Mapping mapping = xbrlMapping.FindMappingByCC(contentControl.ID);
                //根据xbrlInstance的内容精确化Mapping文件
                if (mapping.Type() == MappingType.Item && item.DecimalsSpecified)
                {
                    xbrlMapping.UpdateMappingById(mapping.Id, mapping.CCid, mapping.EleName, (mapping as ItemMapping).ContextId, item.Decimals.ToString(), (mapping as ItemMapping).TupleId);
                }
                try
                {
                    try
                    {
                        var itemValue = item.Value;
                        var context = DocumentContext.GetContext(contentControl.Range.Document);
                        if (contentControl.Type == WdContentControlType.wdContentControlRichText)
                        {
                            //2016-02-25 补充：审计说明会有相应的子级内容控制代码，将相关内容控件清除，保证实例不会出错
                            if (contentControl.Range.ContentControls.Count != 0)
                            {
                                // Nested controls are deleted before the text is replaced and
                                // removed from the caller's dictionary too, so later lookups do
                                // not hit deleted controls.
                                foreach (ContentControl childCCs in contentControl.Range.ContentControls)
                                {
                                    //强制解锁
                                    WordHelper.UnlockContentControl(childCCs);

                                    var childId = childCCs.ID;
                                    childCCs.Delete();
                                    if (allContentControls.ContainsKey(childId))
                                    {
                                        allContentControls.Remove(childId);
                                    }
                                }
                            }

                            //2016-02-26 删除文本，增加编辑中换行中的空行出现的可能性
                            try
                            {
                                contentControl.Range.Text = "\r";
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg(ex, "ContentControl Delete error: ID：" + contentControl.ID);
                            }
                            //处理html类型的文本框值
                            if (itemValue.StartsWith("<html") || itemValue.StartsWith("<HTML"))
                            {
                                contentControl.Range.InsertFile(GenerateHtmlFile(itemValue));
                                var lastPara = contentControl.Range.Paragraphs[contentControl.Range.Paragraphs.Count].Range;

                                lastPara.SetRange(lastPara.End - 1, lastPara.End);
                                if (lastPara.Text == "\r")
                                {
                                    lastPara.Delete();
                                }
                            }
                            else
                            {                  
                                contentControl.Range.Text = itemValue;
                            }

                        }
                        else if (contentControl.Type == WdContentControlType.wdContentControlComboBox)
                        {
                            var element = context.XbrlTaxonomy.GetElement(item.Name);
                            // A combo box is treated as boolean when the taxonomy type name
                            // contains "bool", in any case. "true" picks the first list entry and
                            // "false" the second, and any other value leaves the box as it was.
                            if (element != null && element.TypeName.Name.IndexOf("bool", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                if (string.Equals(itemValue, "true", StringComparison.OrdinalIgnoreCase))
                                {
                                    using (var range = contentControl.Range)
                                    using (var ccItems = contentControl.DropdownListEntries)
                                    {
                                        range.Text = ccItems[1].Text; //为此，请确保布尔型下拉框的选项里，第一个对应的值是True
                                    }
                                }
                                else if (string.Equals(itemValue, "false", StringComparison.OrdinalIgnoreCase))
                                {
                                    using (var range = contentControl.Range)
                                    using (var ccItems = contentControl.DropdownListEntries)
                                    {
                                        range.Text = ccItems[2].Text; //为此，请确保布尔型下拉框的选项里，第二个对应的值是False
                                    }
                                }
                            }
                            else
                            {
                                using (var range = contentControl.Range)
                                {
                                    range.Text = XbrlUtils.FormatFactValueToDisplay(item, context.XbrlTaxonomy);
                                }
                            }
                        }
                        else if (contentControl.Type == WdContentControlType.wdContentControlDropdownList)
                        {
                            using (var ccItems = contentControl.DropdownListEntries)
                            {
                                // Entry values are compared exactly with the fact's value. If none
                                // matches, the current selection stays.
                                foreach (ContentControlListEntry ccItem in ccItems)
                                {
                                    //将下拉框的值设置为相应的内容
                                    if (ccItem.Value == item.Value)
                                    {
                                        ccItem.Select();
                                        break;
                                    }
                                }
                            }
                        }
                        else if (contentControl.Type == WdContentControlType.wdContentControlCheckBox)
                        {
                            bool itemBoolValue;
                            var pairedCheckbox = CheckBoxHandler.GetPairedCheckbox(contentControl);
                            // A parsable value sets this box, and the paired box, if any, gets the
                            // opposite value. An unparsable value clears both boxes.
                            if (bool.TryParse(item.Value, out itemBoolValue))
                            {
                                contentControl.Checked = itemBoolValue;
                                if (pairedCheckbox != null)
                                {
                                    pairedCheckbox.Checked = !itemBoolValue;
                                }
                            }
                            else
                            {
                                contentControl.Checked = false;
                                if (pairedCheckbox != null)
                                {
                                    pairedCheckbox.Checked = false;
                                }
                            }
                        }
                        else
                        {
                            using (var range = contentControl.Range)
                            {
                                range.Text = XbrlUtils.FormatFactValueToDisplay(item, context.XbrlTaxonomy);
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg(ex, "items replace error");
                    }

                }
                finally
                {
                    contentControl.LockContents = temp;
                }
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex, "items replace error");
            }
        }

        /// <summary>
        /// 将非标准的html格式改为标准的格式
        /// </summary>
        /// <param name="bodyStr"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string GenerateHtmlFile(string bodyStr)
        {
            if (string.IsNullOrEmpty(bodyStr))
            {
                return null;
            }

            var fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, bodyStr, System.Text.Encoding.GetEncoding("utf-8"));
            return fileName;

        }

        /// <summary>
        /// Plan built on the OpenXML copy. CCValueDic maps control IDs to the item to write, where
        /// null means clear. ChangedTupleBlocks lists the structural edits in the order they are
        /// applied to Word.
        /// </summary>
        private class ChangedItems
        {
            public Dictionary<string, Item> CCValueDic;
            public List<ChangedTupleBlockBase> ChangedTupleBlocks;
        }

        /// <summary>
        /// CCId names the Word control used to find the block when the change is applied.
        /// </summary>
        private abstract class ChangedTupleBlockBase
        {
            public string CCId;
        }

        /// <summary>
        /// ContainedTable is the changed table in the OpenXML copy. Its XML replaces the Word table
        /// that holds the control.
        /// </summary>
        private class ChangingTupleRow : ChangedTupleBlockBase
        {
            public Table ContainedTable;
        }

        /// <summary>
        /// Tells UpdateOpenXmlChangingToWord to delete the control's whole paragraphs in Word.
        /// </summary>
        private class DeletingTupleBlock : ChangedTupleBlockBase
        {
        }

        /// <summary>
        /// Cloned SDT elements in document order, inserted after the original block by
        /// InsertTupleBlock.
        /// </summary>
        private class AddingTupleBlocks : ChangedTupleBlockBase
        {
            public List<SdtElement> AllTupleSdtElements;
        }
    }
}
