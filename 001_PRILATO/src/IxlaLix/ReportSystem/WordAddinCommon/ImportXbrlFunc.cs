/*
 * Imports an XBRL instance file into a Word report whose content controls are mapped to XBRL
 * elements. It can overwrite the document, or, when keepExistingData is set, merge into it and
 * fill only controls that are still empty. The entry points parse the instance and pre-apply the
 * link and text-select rules. They then resize repeated tuple blocks by editing an Open XML copy
 * of the document, replay the recorded row, block and deletion changes through the Word API, and
 * write item values into each mapped control. XbrlMapping, XbrlRule and the content-control
 * dictionary are shared state: they are read again after any step that adds or removes controls,
 * and mappings and rules are saved back to the document. Afterwards, suit rules write a fixed text
 * into empty controls, option rules delete empty controls, and link rules show or hide a target
 * control.
 */
#region using
using PRILATO.Common.WordAddin;
using ZalleLor;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using PRILATO.Common.Utils;
using XBRLKernel;
using DialogResult = System.Windows.Forms.DialogResult;
using Tuple = XBRLKernel.Tuple;
#endregion

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// 导入xbrl相关功能
    /// </summary>
    internal class ImportXbrlFunc
    {
        /// <summary>
        /// Raised for the whole run of ImportToCurrentDoc(Document, bool) and cleared in its
        /// finally block, also after a cancelled file dialog or an exception. Being static, one
        /// flag is shared by every open document.
        /// </summary>
        public static bool IsImportingXbrl;
        /// <summary>
        /// Interactive entry point: lets the user pick an instance file, then merges it into doc.
        /// Revision tracking is switched off during the import, and the deleted-paragraph view is
        /// forced on around the merge. keepExistingData is passed unchanged to the checks and the
        /// merge.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ImportToCurrentDoc(Document doc, bool keepExistingData = false)
        {

            // Remembered so the finally block can switch tracking back on; when tracking was
            // already off, nothing is touched at either end.
            var trackRevisions = doc.TrackRevisions;
            try
            {
                if (trackRevisions) doc.TrackRevisions = false;
                IsImportingXbrl = true;
                // 指定导入的文件
                var xbrlInstanceFile = SelectXbrlInstanceFileToImport();
                // A cancelled dialog yields null and ends the call here; the finally block still
                // resets the flag and tracking.
                if (string.IsNullOrEmpty(xbrlInstanceFile)) return;

                // When deleted paragraphs are already displayed, the merge runs as is. Otherwise
                // they are displayed for the merge and hidden again once it returns.
                if (ShowDeletedParaFunc.IsShowingDeletedPara(doc))
                {
                    ImportToCurrentDoc(xbrlInstanceFile, doc, keepExistingData);
                }
                else
                {
                    ShowDeletedParaFunc.Update(doc, true);
                    ImportToCurrentDoc(xbrlInstanceFile, doc, keepExistingData);
                    ShowDeletedParaFunc.Update(doc, false);
                }
            }
            finally
            {
                if (trackRevisions) doc.TrackRevisions = trackRevisions;
                IsImportingXbrl = false;
            }
        }

        /// <summary>
        /// Non-interactive overwrite import: no dialog, no compatibility checks and no
        /// confirmation. It stores the instance's info and report id, preprocesses link and select
        /// rules, imports tuples and then items, and saves the mapping. It then applies suit and
        /// option rules, stamps the template version and refreshes optional paragraphs. The
        /// temporary instance copy is deleted at the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ImportXbrl(Document wordDoc, string xbrlInstanceFile)
        {
            using (var t = new ProcessTimer(Logger.LogHelper, "ImportXbrl"))
            {
                var docCtx = DocumentContext.GetContext(wordDoc);
                // Stores the XBRL info taken from the instance file in the document before any
                // later step reads it.
                XbrlUtils.SetXbrlInfo(xbrlInstanceFile, wordDoc);

                string secCode, reportCode;
                DateTime reportDate;
                string reportYear;
                // Only reportDate is used from these outputs; its year selects how the instance
                // copy is generated.
                XbrlUtils.GetInfoFromInstanceFileName(xbrlInstanceFile, out secCode, out reportCode, out reportDate, out reportYear);
                // All later parsing works on this copy, not on the chosen file; the copy is
                // deleted at the end of the method.
                var copyFile = XbrlUtils.GenerateXbrlInstanceCopy(xbrlInstanceFile, docCtx, reportDate.Year);
                XbrlUtils.ImportReportId(copyFile, wordDoc);
                XbrlInstance xbrlIns = null;
                using (new ProcessTimer(Logger.LogHelper, "转换xbrl实例 ImportXbrl"))
                {
                    xbrlIns = new XbrlInstance(copyFile);
                }

                // Both rule passes run before the mapping and the content-control dictionary are
                // read below, because they can change which controls exist or are shown.
                PreprocessRulersLinks(wordDoc, xbrlIns);
                PreprocessRulerSelects(wordDoc, xbrlIns);

                // Mappings whose control is gone are dropped first, so the mapping built next
                // refers only to controls that can be in the dictionary.
                XbrlUtils.RemoveMappingsWithoutCC(wordDoc);
                var allContentControls = PRILATO.Common.WordAddin.WordHelper.GetAllContentControlsDic(wordDoc);
                var xbrlMapping = new XbrlMapping(wordDoc);
                using (new ProcessTimer(Logger.LogHelper, "导入XBRL TupleValue"))
                {
                    // Tuples go first: resizing tuple blocks adds and removes controls, and the
                    // ref parameter hands back a freshly read dictionary that the item pass then
                    // uses.
                    ResetTupleValueToWordDoc(wordDoc, xbrlMapping, xbrlIns, ref allContentControls);
                }
                using (new ProcessTimer(Logger.LogHelper, "导入XBRL ItemValue"))
                {
                    ResetItemValueToWordDoc(xbrlMapping, allContentControls, xbrlIns);
                }
                // Persists the mapping changes made by both passes: added or removed tuple and
                // item mappings, and updated decimals.
                xbrlMapping.SaveToWord(wordDoc);
                //处理规则，可见性有改变的CC设置为不可见
                var xbrlRule = new XbrlRule(wordDoc);
                //suits
                var suits = xbrlRule.RulerSuits;
                // A rule whose control is not in the dictionary makes the indexer throw
                // KeyNotFoundException; the empty catch skips that rule and the loop goes on.
                foreach (var ruler in suits)
                {
                    try
                    {
                        SetEmptyCCNoSuit(allContentControls[ruler.CC], ruler);
                    }
                    catch
                    {
                    }
                }
                //options
                var opts = new XbrlRule(wordDoc).RulerOptions;
                // Options are handled after suits, on a rule set read again from the document, so
                // the visibility changes saved by SetEmptyCCNoSuit are included.
                foreach (var ruler in opts)
                {
                    try
                    {
                        SetEmptyCCHide(allContentControls[ruler.CC], ruler);
                    }
                    catch
                    {
                    }
                }

                XbrlUtils.SetTemplateVersion(wordDoc, PRILATO.Common.Configuration.GetTemplateVersion());

                XbrlUtils.UpdateOptionalPara(wordDoc);

                try
                {
                    // A failure to delete the temporary copy is ignored, because the import has
                    // already completed.
                    File.Delete(copyFile);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Variant of ImportXbrl that parses the chosen file directly instead of a year-based copy.
        /// It skips link and select preprocessing, does not prune mappings without controls and
        /// applies no suit or option rules.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ImportXbrlSummary(Document wordDoc, string xbrlInstanceFile)
        {
            using (var t = new ProcessTimer(Logger.LogHelper, "ImportXbrl"))
            {
                var docCtx = DocumentContext.GetContext(wordDoc);
                XbrlUtils.SetXbrlInfo(xbrlInstanceFile, wordDoc);
                // The dictionary is read before ImportReportId runs, and no rule preprocessing
                // happens between this read and the tuple pass.
                var allContentControls = PRILATO.Common.WordAddin.WordHelper.GetAllContentControlsDic(wordDoc);
                XbrlUtils.ImportReportId(xbrlInstanceFile, wordDoc);
                XbrlInstance xbrlIns = null;
                using (new ProcessTimer(Logger.LogHelper, "转换xbrl实例 ImportXbrl"))
                {
                    xbrlIns = new XbrlInstance(xbrlInstanceFile);
                }
                XbrlMapping xbrlMapping = new XbrlMapping(wordDoc);
                using (new ProcessTimer(Logger.LogHelper, "导入XBRL TupleValue"))
                {
                    ResetTupleValueToWordDoc(wordDoc, xbrlMapping, xbrlIns, ref allContentControls);
                }
                using (new ProcessTimer(Logger.LogHelper, "导入XBRL ItemValue"))
                {
                    ResetItemValueToWordDoc(xbrlMapping, allContentControls, xbrlIns);
                }
                xbrlMapping.SaveToWord(wordDoc);

                XbrlUtils.SetTemplateVersion(wordDoc, PRILATO.Common.Configuration.GetTemplateVersion());

                XbrlUtils.UpdateOptionalPara(wordDoc);
            }
        }


        #region private function

        #region import kernel

        /// <summary>
        /// Shows a single-selection open dialog that accepts only existing files. It returns the
        /// selected path, or null when the dialog closes without OK.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string SelectXbrlInstanceFileToImport()
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            // The first filter entry lists .xbrl and .xml files; the second shows every file.
            openFileDlg.Filter = @"XBRL Instance files|*.xbrl;*.xml |All files|*.*";
            openFileDlg.Multiselect = false;
            openFileDlg.CheckFileExists = true;
            if (openFileDlg.ShowDialog() == DialogResult.OK)
            {
                return openFileDlg.FileName;
            }

            return null;
        }

        /// <summary>
        /// Checks the chosen file against the document, asks for confirmation when overwriting, and
        /// runs the merge behind a wait cursor with screen updating off. Errors from the merge are
        /// logged and shown to the user here rather than passed up.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ImportToCurrentDoc(string xbrlInstanceFullFileName, Document wordDoc, bool keepExistingData)
        {
            // A null document ends the call silently, before any dialog or UI change.
            if (wordDoc == null) return;
            var wordApp = wordDoc.Application;

            string secCode, reportCode;
            DateTime reportDate;
            string reportYear;
            // secCode, reportCode and reportDate all come from the instance file name, not from
            // its content.
            XbrlUtils.GetInfoFromInstanceFileName(xbrlInstanceFullFileName, out secCode, out reportCode, out reportDate, out reportYear);

            var docCtx = DocumentContext.GetContext(wordDoc);
            var xbrlInfo = new XbrlInfo(wordDoc);
            // A secCode that differs from the stored ZhengQuanDaiMa blocks the merge in both
            // modes, unless the document has none stored yet. Example: stored value empty →
            // allowed; stored "A" and file "B" → message and return.
            if (secCode != xbrlInfo.ZhengQuanDaiMa && !string.IsNullOrEmpty(xbrlInfo.ZhengQuanDaiMa))
            {
                MessageBox.Show(Resource.证券代码不一致不能合并);
                return;
            }
            // Only an overwrite checks the report code and asks for confirmation; a merge that
            // keeps existing data goes straight on.
            if (!keepExistingData)
            {
                if (reportCode != xbrlInfo.ReportCode && !string.IsNullOrEmpty(xbrlInfo.ReportCode))
                {
                    MessageBox.Show(Resource.报告类型不一致不能合并);
                    return;
                }
                // Any answer other than OK, including closing the box, cancels before the document
                // is touched.
                if (
              MessageBox.Show(Resource.此操作会覆盖当前文档中的XBRL数据项及样式设置,
                  Resource.确定, MessageBoxButtons.OKCancel) !=
              DialogResult.OK)
                {
                    return;
                }
            }

            // Set only after the merge returns; the finally block uses it to decide whether to
            // announce completion.
            bool success = false;

            using (var system = wordApp.System)
            {
                // The wait cursor, the disabled screen updating and the status text are all undone
                // in the finally block, whether the merge succeeds or throws.
                system.Cursor = WdCursorType.wdCursorWait;
                wordApp.ScreenUpdating = false;
                wordApp.StatusBar = Resource.正在合并XBRL报告;
                try
                {
                    // Any exception from the merge is caught below: it is logged, shown in a
                    // message box and the status bar is cleared. This method itself therefore does
                    // not throw for merge errors.
                    ImportToCurrentDoc(xbrlInstanceFullFileName, wordDoc, reportDate, docCtx, keepExistingData);
                    success = true;
                }
                catch (Exception e)
                {
                    Logger.LogHelper.LogErrMsg(e, Resource.合并XBRL报告发生错误);
                    MessageBox.Show(e.Message);
                    wordApp.StatusBar = "";
                }
                finally
                {
                    system.Cursor = WdCursorType.wdCursorNormal;
                    wordApp.ScreenUpdating = true;
                    // On failure the status bar stays cleared and no success message is shown.
                    if (success)
                    {
                        wordApp.StatusBar = Resource.完成XBRL合并;
                        MessageBox.Show(Resource.XBRL合并成功);
                    }
                }
            }
        }

        /// <summary>
        /// 合并文档
        /// </summary>
        /// <param name="xbrlInstanceFullFileName"></param>
        /// <param name="wordDoc"></param>
        /// <param name="reportDate"></param>
        /// <param name="context"></param>
        /// <param name="keepExistingData"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ImportToCurrentDoc(string xbrlInstanceFullFileName, Document wordDoc, DateTime reportDate, DocumentContext context, bool keepExistingData)
        {
            // Core merge. Overwrite mode first replaces the stored XBRL info, report year and
            // report id from the file; merge mode keeps the document's info. It then parses a
            // year-based copy of the instance and either remaps contexts (merge mode) or
            // preprocesses link and select rules (overwrite mode). Finally it imports tuples and
            // then items, saves the mapping, applies rules and deletes the copy.
            using (var t = new ProcessTimer(Logger.LogHelper, "ImportToCurrentDoc"))
            {
                XbrlInfo xbrlInfo = null;
                // When existing data is kept, the document's own info, including its report year,
                // governs the copy and the context remapping below.
                if (keepExistingData)
                {
                    xbrlInfo = new XbrlInfo(wordDoc);
                }
                else
                {
                    // 在overwrite文档前，重设XbrlInfo
                    xbrlInfo = XbrlUtils.SetXbrlInfo(xbrlInstanceFullFileName, wordDoc);
                    // The stored year is overwritten with the year of the report date parsed from
                    // the file name before saving, so the copy below is built for that year.
                    xbrlInfo.ReportYear = reportDate.Year;
                    xbrlInfo.SaveToWord(wordDoc);

                    //复制报告ID
                    XbrlUtils.ImportReportId(xbrlInstanceFullFileName, wordDoc);
                }

                // The copy is generated with the document's report year: in overwrite mode the
                // year just stored, in merge mode the year already in the document.
                var copyFile = XbrlUtils.GenerateXbrlInstanceCopy(xbrlInstanceFullFileName, context, xbrlInfo.ReportYear);
                XbrlInstance xbrlIns;
                using (new ProcessTimer(Logger.LogHelper, "转换xbrl实例 ImportXbrl"))
                {
                    xbrlIns = new XbrlInstance(copyFile);
                }

                // Read here only for PreprocessInstance. It is read again after
                // RemoveMappingsWithoutCC so that the import works on the pruned mapping.
                var xbrlMapping = new XbrlMapping(wordDoc);
                if (keepExistingData)
                {
                    // Passes the document's year as current and the file's year as importing;
                    // PreprocessInstance returns at once when the two match.
                    PreprocessInstance(xbrlIns, xbrlInfo.ReportYear, reportDate.Year, xbrlMapping);
                }

                if (!keepExistingData)
                {
                    // Rule preprocessing is limited to overwrite mode; a merge leaves the
                    // document's existing link and select state as it is.
                    PreprocessRulersLinks(wordDoc, xbrlIns);

                    PreprocessRulerSelects(wordDoc, xbrlIns);
                }

                XbrlUtils.RemoveMappingsWithoutCC(wordDoc);
                var allContentControls = PRILATO.Common.WordAddin.WordHelper.GetAllContentControlsDic(wordDoc);
                // Rebuilt after pruning so that the tuple and item passes see only mappings with
                // live controls.
                xbrlMapping = new XbrlMapping(wordDoc);
                using (new ProcessTimer(Logger.LogHelper, "导入XBRL TupleValue"))
                {
                    // keepExistingData is passed on, so in merge mode tuple groups already present
                    // in the document are not resized or refilled.
                    ResetTupleValueToWordDoc(wordDoc, xbrlMapping, xbrlIns, ref allContentControls, keepExistingData);
                }
                using (new ProcessTimer(Logger.LogHelper, "导入XBRL ItemValue"))
                {
                    // In merge mode the item pass fills only controls still showing placeholder
                    // text. In overwrite mode it writes or clears every top-level mapped control.
                    ResetItemValueToWordDoc(xbrlMapping, allContentControls, xbrlIns, keepExistingData);
                }
                
                //保存mapping信息
                xbrlMapping.SaveToWord(wordDoc);

                // Runs after the mapping is saved, on rules read fresh from the document, so rules
                // copied onto new tuple blocks are included.
                UpdateRulerSuitsAndOptions(wordDoc, allContentControls);

                //删除临时文件
                try
                {
                    // A failed delete of the temporary copy is ignored.
                    File.Delete(copyFile);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 导入文档中，当前版本没有而旧版本中有的元素，改为导入新版元素
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PreprocessInstance(XbrlInstance xbrlInstance, int currentReportYear, int importingReportYear, XbrlMapping xbrlMapping)
        {
            // Remapping applies only across years; a same-year import keeps the instance
            // unchanged. Example: document year 2022 and file year 2023 → the facts are walked;
            // both 2022 → nothing happens.
            if (currentReportYear == importingReportYear) return;
            PreprocessInstance(xbrlInstance, xbrlInstance.Facts, currentReportYear, importingReportYear, xbrlMapping);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PreprocessInstance(XbrlInstance xbrlInstance, IList<Fact> facts, int currentReportYear, int importingReportYear, XbrlMapping xbrlMapping)
        {
            // A null fact list, such as a tuple with no children, ends the recursion.
            if (facts == null) return;
            List<Item> itemFacts = new List<Item>();
            List<Tuple> tupleFacts = new List<Tuple>();
            // Facts are split into lists first, so the facts list can be modified later without
            // disturbing this enumeration.
            foreach (var fact in facts)
            {
                if (fact is Item)
                {
                    itemFacts.Add(fact as Item);
                }
                else if (fact is Tuple)
                {
                    tupleFacts.Add(fact as Tuple);
                }
            }

            // Nested tuples are processed before this level's items, depth first, each on its own
            // Facts list.
            foreach (Tuple xbrlTuple in tupleFacts)
            {
                PreprocessInstance(xbrlInstance, xbrlTuple.Facts, currentReportYear, importingReportYear, xbrlMapping);
            }

            var itemFacts2 = new List<Item>();
            // An item is remapped only if all of its item mappings in the document use one context
            // id. Example: three controls mapped with the same context → one group → remapped.
            // Mappings using two contexts → two groups → left alone. No mapping → zero groups →
            // left alone.
            foreach (var item in itemFacts)
            {
                // item 在当前模板中只映射到唯一的CC，如果映射到多个CC，说明是同一个数据被放在了多个位置，不需要处理contextref
                var count = xbrlMapping.ItemMappings.Where(r => r.EleName == item.Name)
                            .GroupBy(r => r.ContextId).Count();
                if (count == 1)
                    itemFacts2.Add(item);
            }

            foreach (var item in itemFacts2)
            {
                var newItem = ProcessItem(xbrlInstance, item, currentReportYear, importingReportYear);
                // ProcessItem hands back the same instance when the context is not recognized, so
                // this reference comparison skips it.
                if (newItem == item) continue;

                // The replacement is appended at the end of the list, so remapped items move after
                // the untouched facts at this level.
                facts.Remove(item);
                facts.Add(newItem);
            }
        }

        /// <summary>
        /// Builds a copy of item bound to the importing year's context placeholder when its context
        /// id is recognized for the current year; otherwise it returns item itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Item ProcessItem(XbrlInstance xbrlInstance, Item item, int currentReportYear, int importingReportYear)
        {
            var contextId = item.ContextRefName;
            DateTime startDate;
            DateTime endDate;
            string segment;
            // Only the segment taken from the recognized context id is carried into the new id;
            // the start and end dates are not used afterwards.
            if (ContextHelper.TryGetRealContextId(contextId, currentReportYear, out startDate, out endDate, out segment))
            {
                var newContextId = ContextHelper.GetContextPlaceholder(segment, importingReportYear);

                // The instance's contexts are reused by id, so several items moving to the same
                // new context share one Context object.
                var newContext = xbrlInstance.Contexts.FirstOrDefault(c => c.Id == newContextId);
                if (newContext == null)
                {
                    // A missing context is created under the new id with the old context's period,
                    // entity and scenario, and added to the instance.
                    newContext = new Context(newContextId, item.ContextRef.Period, item.ContextRef.Entity, item.ContextRef.Scenario);
                    xbrlInstance.Contexts.Add(newContext);
                }
                string decimals = null;
                // Decimals are carried over only when specified; otherwise null is passed.
                if (item.DecimalsSpecified)
                    decimals = item.Decimals.ToString();
                // The new item keeps the original's schema element, value and unit; the three
                // trailing arguments are passed as null.
                return new Item(xbrlInstance, item.SchemaElement, newContext, item.Value, item.UnitRef, decimals, null,
                null, null);
            }

            return item;
        }

        #region process ruler

        /// <summary>
        /// 处理规则，这个库中没有的CC设置为不可见
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="allContentControls"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateRulerSuitsAndOptions(Document wordDoc, Dictionary<string, ContentControl> allContentControls)
        {
            // Rules are read fresh from the document. Suits and options are tried for every rule,
            // and missing controls are skipped by the empty catches. Links are applied only when
            // both their source and target ids are non-empty and present in the dictionary.
            var xbrlRule = new XbrlRule(wordDoc);
            foreach (var ruler in xbrlRule.RulerSuits)
            {
                try
                {
                    SetEmptyCCNoSuit(allContentControls[ruler.CC], ruler);
                }
                catch
                {
                }
            }
            foreach (var ruler in xbrlRule.RulerOptions)
            {
                try
                {
                    SetEmptyCCHide(allContentControls[ruler.CC], ruler);
                }
                catch
                {
                }
            }

            // With no link rules there is nothing more to do; suits and options have already been
            // handled.
            if (xbrlRule.RulerLinks == null || xbrlRule.RulerLinks.Count == 0) return;
            foreach (var ruler in xbrlRule.RulerLinks)
            {
                ContentControl fromCC, toCC;
                // Rules pointing at a control missing from the dictionary are skipped without
                // logging.
                if (!string.IsNullOrEmpty(ruler.FromCC) && !string.IsNullOrEmpty(ruler.ToCC) && allContentControls.TryGetValue(ruler.FromCC, out fromCC) && allContentControls.TryGetValue(ruler.ToCC, out toCC))
                {
                    SetRulerLink(fromCC, toCC);
                }
            }
        }

        #region text select ruler

        /// <summary>
        /// 处理文本选择规则，根据最终导入的包含的tuple/item，将相关的ruler放在该位置并修正位置到指定的块
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="xbrlIns"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PreprocessRulerSelects(Document wordDoc, XbrlInstance xbrlIns)
        {
            // All work goes through the proxy returned by DuplicateDocProxy, which is disposed
            // when the block ends.
            using (var tempDoc = PRILATO.Common.WordAddin.WordHelper.DuplicateDocProxy(wordDoc))
            {
                var allContentControls = PRILATO.Common.WordAddin.WordHelper.GetAllContentControlsDic(tempDoc);
                var xbrlRule = new XbrlRule(tempDoc);
                var selects = xbrlRule.RulerSelects;
                // Select rules are grouped by the label of their first part. Only the first rule
                // of each label is processed, and later rules with the same label are skipped.
                var handleCCs = new HashSet<string>();
                foreach (var select in selects)
                {
                    if (handleCCs.Contains(select.Parts[0].Label)) continue;
                    handleCCs.Add(select.Parts[0].Label);
                    try
                    {
                        // Collects the indexes of parts that have data in the instance. Only
                        // top-level facts are checked, not facts nested inside tuples.
                        var needChange = new List<int>();
                        foreach (var poRulerPart in select.Parts)
                        {
                            // A part without a tuple name is matched through its item list; a part
                            // with a tuple name is matched by that name.
                            if (string.IsNullOrWhiteSpace(poRulerPart.TupleName))
                            {
                                foreach (var fact in xbrlIns.Facts)
                                {
                                    if (poRulerPart.ItemList.Exists(i => i == fact.Name))
                                        needChange.Add(select.Parts.IndexOf(poRulerPart));
                                }
                            }
                            else
                            {
                                foreach (var fact in xbrlIns.Facts)
                                {
                                    if (fact.Name == poRulerPart.TupleName)
                                        needChange.Add(select.Parts.IndexOf(poRulerPart));
                                }
                            }
                        }
                        // The same index can be added once per matching fact, so duplicates are
                        // removed. Example: part 0 lists items a and b, part 1 names tuple T, and
                        // facts a, b and T exist → [0,0,1] becomes [0,1].
                        needChange = needChange.Distinct().ToList();

                        if (needChange.Count > 0)
                        {
                            
                            // A rule with no matching part is left as it is.
                            ChangePart(select, needChange, tempDoc, allContentControls);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure for one rule is logged, and the loop moves on to the next
                        // label.
                        Logger.LogHelper.LogErrMsg(Resource.修改文本选择方案 + select.CC + Resource.发生错误, ex);
                    }
                }

            }

        }

        #endregion

        #region link option ruler

        /// <summary>
        /// 将link ruler指定的cc处理为根据对应的fact值进行展示或隐藏
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="xbrlInstance"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PreprocessRulersLinks(Document wordDoc, XbrlInstance xbrlInstance)
        {
            // For each link rule whose source control maps to a fact with the value "true" or
            // "false", marks that control suitable or not and updates the linked paragraphs. Other
            // values, unmapped controls and missing facts are skipped. Content-control relations
            // are turned off during the loop and back on after it.
            using (new ProcessTimer(Logger.LogHelper, "预处理link option规则"))
            {
                using (var tempDoc = PRILATO.Common.WordAddin.WordHelper.DuplicateDocProxy(wordDoc))
                {

                    // The mapping is read from wordDoc, while controls and rules come from the
                    // proxy; the two are matched through the control ID.
                    var xbrlMapping = new XbrlMapping(wordDoc);
                    var allContentControls = PRILATO.Common.WordAddin.WordHelper.GetAllContentControlsDic(tempDoc);
                    var xbrlRule = new XbrlRule(tempDoc);
                    var links = xbrlRule.RulerLinks;
                    var handleCCs = new HashSet<string>();
                    // Items at every nesting level are fetched once here and then searched for
                    // each link.
                    var allFacts = xbrlInstance.FetchAllItems();
                    try
                    {
                        // Relation handling is suspended while linked paragraphs are updated. It
                        // is switched back on after the loop only when no exception escaped to the
                        // outer catch.
                        var isContetRelation = ContentControlRelationFunc.IsContentControlRelation(wordDoc);
                        if (isContetRelation) ContentControlRelationFunc.Update(wordDoc, false);
                        var context = DocumentContext.GetContext(tempDoc);
                        // The rule set from the document template's configuration is passed only
                        // in the "true" case below.
                        XbrlRule ruler = XbrlUtils.TryGetRulerFromDocTemplate(context.ReportConfig);
                        foreach (var link in links)
                        {
                            try
                            {
                                ContentControl fromCC = null;
                                if (!allContentControls.TryGetValue(link.FromCC, out fromCC))
                                {
                                    continue;
                                }
                                var fromCCMapping = xbrlMapping.ItemMappings.FirstOrDefault(m => m.CCid == fromCC.ID);
                                if (fromCCMapping == null)
                                {
                                    continue;
                                }
                                // The fact must match the element name, context id and unit of the
                                // source control's mapping; the first match is used.
                                var fact = allFacts.FirstOrDefault(i => i.Name == fromCCMapping.EleName && i.ContextRefName == fromCCMapping.ContextId && i.UnitRefName == fromCCMapping.Unit);
                                if (fact == null)
                                {
                                    continue;
                                }

                                // The comparison is exact and case-sensitive: "True" or "1" match
                                // neither branch and leave the control as it is.
                                if (fact.Value == "true")
                                {
                                    SwitchOptionParaFunc.SetLinkFromCCSuitable(fromCC, true);
                                    SwitchOptionParaFunc.UpdateLinkPara(fromCC, false, true, ruler);
                                }
                                else if (fact.Value == "false")
                                {
                                    SwitchOptionParaFunc.SetLinkFromCCSuitable(fromCC, false);
                                    SwitchOptionParaFunc.UpdateLinkPara(fromCC, false, true);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogHelper.LogErrMsg(ex, Resource.处理link规则 + link.FromCC + Resource.发生错误);
                            }
                            // Logs the number of live COM proxies at debug level after each link,
                            // also after a skipped or failed one.
                            Logger.LogHelper.LogDebugMsg(Resource.当前进程内Ole对象数, ((NetOffice.COMObject)tempDoc).Factory.ProxyCount.ToString());

                        }

                        if (isContetRelation) ContentControlRelationFunc.Update(wordDoc, true);
                    }
                    catch
                    {

                    }
                }
            }
        }
        #endregion
        #endregion
        #endregion
        #region import instance

        #region process text select ruler

        /// <summary>
        /// 变换tuple
        /// </summary>
        /// <param name="select"></param>
        /// <param name="needChange"></param>
        /// <param name="wordDoc"></param>
        /// <param name="allContentControls"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ChangePart(RulerSelect select, List<int> needChange, Document wordDoc, Dictionary<string, ContentControl> allContentControls)
        {
            // Applies the needed parts of a select rule to the document. It switches the displayed
            // block to one needed part. When the rule is tied to a tuple, it also duplicates the
            // tuple block for each other needed part and switches each copy to its part. Errors
            // are logged, and undo history is cleared in every case.
            try
            {
                //找到赋值语句已经赋值的那个块
                //第一个需要改变的part可能会被判断未有效的数据,从而判断默认的下标为不存在导致会删除不会变化的,导致语句不无法赋值
                //所以先找到currentPart,如果currentPart是不需要变化的则currentPart就是那个被判断为有效的块
                var docCtx = DocumentContext.GetContext(wordDoc);
                // The template is only checked for presence. When no loaded template has the
                // report code followed by "-wps" in its full name, the method logs and stops.
                var template = wordDoc.Application.Templates.FirstOrDefault(t => t.FullName.Contains(docCtx.ReportConfig.Code + @"-wps"));
                if (template == null)
                {
                    Logger.LogHelper.LogErrMsg(Resource.获取模板对象为空);
                    return;
                }
                var xbrlMapping = new XbrlMapping(wordDoc);

                ContentControl tupleCC = null;
                // Index into select.Parts of the part that keeps the existing block; it stays -1
                // if no needed part resolves.
                int currentPart = -1;
                // Stops at the first needed part that has a tuple mapping with a live control.
                // Parts without a tuple name switch the rule's own control to the first needed
                // part, and the scan continues.
                for (int i = 0; i < needChange.Count; i++)
                {
                    var part = select.Parts[needChange[i]];
                    var tupleName = part.TupleName;
                    if (!string.IsNullOrEmpty(tupleName))
                    {
                        var tupleMapping =
                            xbrlMapping.TupleMappings.FirstOrDefault(
                                tm => tm.EleName == tupleName && allContentControls.ContainsKey(tm.CCid));

                        if (tupleMapping != null)
                        {
                            tupleCC = allContentControls[tupleMapping.CCid];
                            //赋值语句当前显示的块就是需要变化的块的时候不需要处理,直接将当前显示的块复制至第一位即可(如果有必要)
                            if (select.SelectSerial == -1)
                            {
                                // With no part currently selected, the first needed part is shown
                                // in the tuple control and counts as already placed.
                                currentPart = needChange.First();
                                TupleUtils.SwitchRulerPart(tupleCC, select.Parts[currentPart]);
                            }
                            else
                            {
                                // Otherwise the currently selected part keeps the existing block,
                                // so every needed part other than SelectSerial gets a duplicate.
                                // Example: SelectSerial 1 and needChange [0,2] → two duplicates.
                                currentPart = select.SelectSerial;
                            }
                            break;
                        }
                    }

                    else
                    {
                        //如果没有赋值语句
                        currentPart = needChange.First();
                        // Switches only when the rule is not already on that part and its control
                        // exists.
                        if (select.SelectSerial != currentPart &&
                            allContentControls.ContainsKey(select.CC))
                        {
                            TupleUtils.SwitchRulerPart(allContentControls[select.CC],
                            select.Parts[currentPart]);
                        }
                    }
                }

                // Duplicates are made only for tuple-backed rules; plain select rules end after
                // the switch above.
                if (tupleCC != null)
                {
                    foreach (var poNeed in needChange)
                    {
                        if (poNeed == currentPart) continue;
                        // Each duplicate is placed below the tuple block through TupleUtils.
                        var newCCRange = TupleUtils.DuplicateTuplePara(tupleCC, TupleUtils.DuplicateBlockPosition.Below);

                        using (var newCCs = newCCRange.ContentControls)
                        {
                            if (newCCs.Count > 0)
                            {
                                // Word collections are 1-based, so this is the first control in
                                // the duplicated range, taken as the copy's tuple control.
                                var newCC = newCCs[1];
                                // Rules are read again for every duplicate, so the lookup sees the
                                // document's current rules.
                                var allSelects = new XbrlRule(wordDoc);
                                var rs = allSelects.RulerSelects.FirstOrDefault(s => s.CC == newCC.ID);
                                // The copy is switched to the part with the same index in its own
                                // select rule; a copy without a rule is left as duplicated.
                                if (rs != null) TupleUtils.SwitchRulerPart(newCC, rs.Parts[poNeed]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex, Resource.变换方案发生错误 + select.CC + @"（", ex);
            }
            finally
            {
                try
                {
                    // Undo history is cleared even after an error; a failure here is ignored.
                    wordDoc.UndoClear();
                }
                catch
                {
                }
            }
        }

        #endregion

        #region process ruler

        /// <summary>
        /// 处理不可见的cc
        /// </summary>
        /// <param name="cc"></param>
        /// <param name="option"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetEmptyCCHide(ContentControl cc, RulerOption option)
        {
            // Deletes a control governed by an option rule, but only while it is empty. With
            // nested controls, the method returns as soon as a nested control that has no children
            // of its own shows real text. A control without nested controls returns unless it
            // shows placeholder text.
            if (cc.Range.ContentControls.Count > 0)
            {
                foreach (var subCC in cc.Range.ContentControls)
                {
                    if (((ContentControl)subCC).Range.ContentControls.Count <= 0 &&
                        !((ContentControl)subCC).ShowingPlaceholderText)
                        return;
                }
            }
            else if (!cc.ShowingPlaceholderText)
                return;
            // Nothing is deleted when option is null; the finally block still clears undo history.
            try
            {
                if (option != null)
                {
                    // The document is taken from the application's active document, and its
                    // context supplies the template file name.
                    var wordDoc = cc.Application.ActiveDocument;
                    var docCtx = DocumentContext.GetContext(wordDoc);
                    var template = wordDoc.Application.Templates.FirstOrDefault(t => t.FullName.Contains(docCtx.ReportConfig.WordTemplateFileName));
                    if (template == null)
                    {
                        // When the template is not loaded, it is attached from the template folder
                        // next to the add-in DLL and read back as the attached template.
                        wordDoc.AttachedTemplate = Path.Combine(DllPathHelper.GetDllLocation(), @"template", docCtx.ReportConfig.WordTemplateFileName);
                        template = wordDoc.AttachedTemplate as Template;
                    }
                    if (template == null)
                    {
                        MessageBox.Show(Resource.模板获取失败无法删除控件);
                        return;
                    }
                    BuildingBlock block = null;
                    try
                    {
                        // A building block named after the control ID means the deletion is
                        // recorded. The lookup throws when no such entry exists, which leaves
                        // block null.
                        block = template.BuildingBlockEntries[cc.ID];
                    }
                    catch
                    {

                        //no found will return error
                    }

                    if (block != null)
                    {
                        //保存修订信息
                        var info = DeteleViewInfo.GetCommentInfo(wordDoc);
                        // A document with no deletion record yet starts a new one.
                        if (info == null)
                        {
                            info = new DeteleViewInfo();
                        }
                        // Records the control's ID, its current text and the local time formatted
                        // as "yyyy-MM-dd HH-mm-ss".
                        info.DeteleViews.Add(new DeteleViewInfo.DeteleView
                        {
                            Id = cc.ID,
                            Content = cc.Range.Text,
                            DateStr = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss")
                        });
                        DeteleViewInfo.SaveToDoc(wordDoc, info);


                        // The range is moved to start one character before the control and is then
                        // collapsed there, leaving an empty range just outside the control.
                        var deletePlaceholder = cc.Range;
                        deletePlaceholder.Start = deletePlaceholder.Start - 1;
                        deletePlaceholder.End = deletePlaceholder.Start;

                        // The bookmark, named from a resource prefix plus the control ID, marks
                        // where the control stood once it is deleted.
                        deletePlaceholder.Bookmarks.Add(Resource.删除删除Cc修订信息 + cc.ID);
                    }

                    // Runs before the deletion, whether or not a building block was found.
                    DelesFunc.Update(wordDoc);
                    var deleteRange = cc.Range;
                    // Widening by one character on each side takes in the control's start and end
                    // markers, so the whole control is removed, not only its content.
                    deleteRange.Start--;
                    deleteRange.End++;
                    WordHelper.UnlockRangeControl(deleteRange);
                    deleteRange.Delete();
                }
            }
            finally
            {
                try
                {
                    // Undo history is cleared even when the deletion threw; failures here are
                    // ignored.
                    cc.Range.Document.UndoClear();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 设置为空的cc（从缺）
        /// </summary>
        /// <param name="cc"></param>
        /// <param name="suit"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetEmptyCCNoSuit(ContentControl cc, RulerSuit suit)
        {
            // Replaces an empty control governed by a suit rule with the Resource.从缺 text and
            // marks its rule invisible. Emptiness is tested as in SetEmptyCCHide, except that a
            // control without nested controls that already holds exactly that text also counts as
            // empty. Running it again therefore rewrites the same text.
            if (cc.Range.ContentControls.Count > 0)
            {
                foreach (var subCC in cc.Range.ContentControls)
                {
                    if (((ContentControl)subCC).Range.ContentControls.Count <= 0 &&
                        !((ContentControl)subCC).ShowingPlaceholderText)
                        return;
                }
            }
            else
            {
                if (!cc.ShowingPlaceholderText && cc.Range.Text != Resource.从缺)
                    return;
            }
            try
            {
                if (suit != null)
                {
                    // The range is unlocked before its content is cleared.
                    WordHelper.UnlockRangeControl(cc.Range);
                    cc.Range.Delete();
                    cc.Range.Delete();
                    // The replacement text is set without bold, at 11 point.
                    cc.Range.Text = Resource.从缺;
                    cc.Range.Font.Bold = 0;
                    cc.Range.Font.Size = 11;
                    using (var wordDoc = cc.Range.Document)
                    {
                        // Rules are reloaded from the document, the suit for this control is
                        // marked not visible and the set is saved back. If no suit matches, the
                        // property access throws; the callers' empty catches absorb it after the
                        // finally block runs.
                        var rulr = new XbrlRule(wordDoc);
                        var ruf = rulr.RulerSuits.FirstOrDefault(r => r.CC == cc.ID);
                        ruf.Visible = false;
                        rulr.SaveToWord(wordDoc);
                    }
                }
            }
            finally
            {
                try
                {
                    cc.Range.Document.UndoClear();
                }
                catch
                {
                }
            }
        }

        #region link option ruler

        /// <summary>
        /// 设置链接选项样式
        /// </summary>
        /// <param name="fromCC"></param>
        /// <param name="toCC"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetRulerLink(ContentControl fromCC, ContentControl toCC)
        {

            try
            {

                // A checkbox source shows the target when checked and hides it otherwise.
                if (fromCC.Type == WdContentControlType.wdContentControlCheckBox)
                {
                    if (fromCC.Checked)
                    {
                        WordHelper.ShowContentControl(toCC, true);
                    }
                    else
                    {
                        WordHelper.HideContentControl(toCC, true);
                    }

                }
                else if (fromCC.Type == WdContentControlType.wdContentControlComboBox ||
                    fromCC.Type == WdContentControlType.wdContentControlDropdownList)
                {
                    // A combo box or dropdown still on placeholder text shows the target.
                    // Otherwise only text equal to the first list entry shows it, and any other
                    // text hides it. Other control types leave the target as it is.
                    if (fromCC.ShowingPlaceholderText)
                    {
                        WordHelper.ShowContentControl(toCC, true);
                    }
                    else
                    {
                        using (var range = fromCC.Range)
                        {
                            using (var entries = fromCC.DropdownListEntries)
                            {
                                // Entries are 1-based, so this compares with the first entry.
                                if (range.Text == entries[1].Text)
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
            }
            catch (Exception e)
            {
                // Errors are logged, and the target keeps whatever visibility it had at that
                // point.
                Logger.LogHelper.LogErrMsg(e);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// 获取所有的item
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Item> GetAllItems(XbrlInstance xbrlInstance)
        {
            // Flattens the instance depth first: items keep their order, and each tuple is
            // replaced in place by its items and its nested tuples' items. Example: facts [a, T(b,
            // U(c)), d] → [a, b, c, d].
            List<Item> items = new List<Item>();
            foreach (Fact fact in xbrlInstance.Facts)
            {
                if (fact is Item)
                {
                    items.Add(fact as Item);
                }
                else if (fact is Tuple)
                {
                    GetItemsFromTuple(fact as Tuple, items);
                }
            }
            return items;
        }

        /// <summary>
        /// 获取tuple中的所有item
        /// </summary>
        /// <param name="tuple"></param>
        /// <param name="items"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetItemsFromTuple(Tuple tuple, List<Item> items)
        {
            // Appends the items under tuple to items recursively, in order; facts that are neither
            // items nor tuples are ignored.
            foreach (Fact fact in tuple.Facts)
            {
                if (fact is Item)
                {
                    items.Add(fact as Item);
                }
                else if (fact is Tuple)
                {
                    GetItemsFromTuple(fact as Tuple, items);
                }
            }
        }

        /// <summary>
        /// Tuple import always goes through the Open XML implementation; the ref dictionary comes
        /// back replaced by a fresh read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ResetTupleValueToWordDoc(Document wordDoc, XbrlMapping xbrlMapping, XbrlInstance xbrlInstance, ref Dictionary<string, ContentControl> allContentControls, bool keepExistingData = false)
        {
            ResetTupleValueToWordDoc_OpenXml(wordDoc, xbrlMapping, xbrlInstance, ref allContentControls, keepExistingData);
        }

        /// <summary>
        /// Returns the mappings grouped by element name, with groups in order of first appearance.
        /// Within each group they are sorted by their control's start position, and mappings whose
        /// control is not in the dictionary are dropped. Example: element T mapped at starts 500,
        /// 120 and 300 → 120, 300, 500.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<TupleMapping> GetOrderedTupleMappings(List<TupleMapping> tupleMappings, Dictionary<string, ContentControl> allContentControls)
        {
            var groupedTupleMappingsByEle = tupleMappings.GroupBy(m => m.EleName);
            var tmpTupleMappings = new List<TupleMapping>();
            foreach (var groupedTupleMappingsOneEle in groupedTupleMappingsByEle)
            {
                var tmpTupleMappings1 = new List<Tuple<int, TupleMapping>>();
                foreach (var tm in groupedTupleMappingsOneEle)
                {
                    ContentControl cc;
                    if (allContentControls.TryGetValue(tm.CCid, out cc))
                    {
                        var t = new Tuple<int, TupleMapping>(cc.Range.Start, tm);
                        tmpTupleMappings1.Add(t);
                    }
                }
                // OrderBy is stable, so mappings at the same position keep their original order.
                var tmpTupleMappings2 = tmpTupleMappings1.OrderBy(t => t.Item1).Select(t => t.Item2);
                tmpTupleMappings.AddRange(tmpTupleMappings2);
            }
            return tmpTupleMappings;
        }

        /// <summary>
        /// Sums, for each tuple element at one level, how far the number of tuple blocks differs
        /// from the number of tuple facts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetChangedTupleCount(XbrlMapping xbrlMapping, XbrlInstance xbrlInstance)
        {
            int count = 0;
            GetChangedTupleCount(xbrlMapping, xbrlInstance.Facts, ref count);
            return count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetChangedTupleCount(XbrlMapping xbrlMapping, List<Fact> facts, ref int count, string tupleId = null)
        {
            var tupleMappings = xbrlMapping.FindTupleMappingByTupleId(tupleId);

            var groupedTupleMappings = tupleMappings.GroupBy(m => m.EleName);

            foreach (var g in groupedTupleMappings)
            {
                var tupleEleName = g.Key;
                var tupleInstances = facts.Where(f => f is Tuple && f.Name == tupleEleName).Cast<Tuple>().ToList();
                var tupleCCCount = g.Count();
                // Example: 3 blocks and 5 facts add 2; 4 blocks and 1 fact add 3.
                var changed = Math.Abs(tupleInstances.Count - tupleCCCount);
                // A single block with no facts is not counted, matching the import, which keeps
                // and clears such a block instead of removing it.
                if (tupleInstances.Count == 0 && tupleCCCount == 1)
                {
                    continue;
                }
                if (changed > 0)
                {
                    count = count + changed;
                }
            }
        }

        /// <summary>
        /// 使用openxml方式导入xbrl tuple
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="xbrlMapping"></param>
        /// <param name="xbrlInstance"></param>
        /// <param name="allContentControls"></param>
        /// <param name="keepExistingData"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetTupleValueToWordDoc_OpenXml(Document wordDoc, XbrlMapping xbrlMapping, XbrlInstance xbrlInstance, ref Dictionary<string, ContentControl> allContentControls, bool keepExistingData)
        {
            // Every control is unlocked before blocks are added or removed; failures on single
            // controls are ignored.
            foreach (var cc in allContentControls.Values)
            {
                try
                {
                    cc.LockContentControl = false;
                }
                catch
                {
                }
            }

            // Collects the planned work: which control gets which item (null means clear), and the
            // block changes to replay in Word.
            var changedItems = new ChangedItems()
            {
                CCValueDic = new Dictionary<string, Item>(),
                ChangedTupleBlocks = new List<ChangedTupleBlockBase>()
            };

            using (new ProcessTimer(Logger.LogHelper, "准备tuple块"))
            {
                // Planning happens on an Open XML copy of the document; the recorded block changes
                // are applied to the Word document before this call returns.
                PrepareTupleBlocks(wordDoc, xbrlMapping, allContentControls, xbrlInstance, changedItems, keepExistingData);
            }

            // After blocks were added or deleted the old dictionary no longer matches the
            // document, so controls are read again. The new dictionary also reaches the caller
            // through ref.
            allContentControls = PRILATO.Common.WordAddin.WordHelper.GetAllContentControlsDic(wordDoc);
             using (new ProcessTimer(Logger.LogHelper, "准备填写值"))
            {
                foreach (var kv in changedItems.CCValueDic)
                {
                    ContentControl cc;
                    // Ids planned in the Open XML copy that are not found in the re-read document
                    // are skipped.
                    if (allContentControls.TryGetValue(kv.Key, out cc))
                    {
                        var item = kv.Value;
                        if (item == null)
                        {
                            XbrlUtils.ClearCCValue(cc, xbrlMapping);
                        }
                        else
                        {
                            SetItemValue(item, cc, allContentControls, xbrlMapping);
                        }
                        // Undo history is cleared after each control write.
                        wordDoc.UndoClear();
                    }
                }
            }

            // All controls, new ones included, are locked again at the end, whatever their lock
            // state was before.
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
        /// Wraps the planning in an editable Open XML package built from the document's
        /// WordOpenXML. The changes are replayed into Word while the package is still open, because
        /// the recorded tables and block elements are nodes of this package.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PrepareTupleBlocks(Document wordDoc, XbrlMapping xbrlMapping, Dictionary<string, ContentControl> allContentControls, XbrlInstance xbrlInstance, ChangedItems changedItems, bool keepExistingData)
        {
            using (var packageStream = OpcHelper.GetPackageStreamFromRange(wordDoc.WordOpenXML))
            {
                // Open the document for editing.
                // using true for editable, the document is reloadable, and anything that you output 'trough' the document will come back as well.
                using (DocumentFormat.OpenXml.Packaging.WordprocessingDocument package = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(packageStream, true))
                {
                    // The top-level pass starts with the instance's root facts and string.Empty as
                    // the tuple id.
                    PrepareTupleBlocksInOpenXml(wordDoc, package, xbrlMapping, xbrlInstance.Facts, changedItems, allContentControls, keepExistingData, string.Empty);
                    package.Package.Flush();
                    package.MainDocumentPart.Document.Save();
                    UpdateOpenXmlChangingToWord(wordDoc, allContentControls, changedItems);
                }

            }
        }
        /// <summary>
        /// Chooses which tuple groups to plan at one nesting level, grouped by element name. In
        /// merge mode a group is skipped when the document's current export already holds a fact
        /// with that element name, so existing tuples are neither resized nor refilled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PrepareTupleBlocksInOpenXml(Document wordDoc, DocumentFormat.OpenXml.Packaging.WordprocessingDocument wordProcessingDoc, XbrlMapping xbrlMapping, List<Fact> facts, ChangedItems changedItems, Dictionary<string, ContentControl> allContentControls, bool keepExistingData, string tupleId = null)
        {
            var tupleMappings = xbrlMapping.FindTupleMappingByTupleId(tupleId);

            var groupedTupleMappings = tupleMappings.GroupBy(m => m.EleName);
            if (keepExistingData)
            {
                // The document is exported once per call, before the groups are checked.
                var existingData = XbrlUtils.ExportXbrlInstance(wordDoc, true, null);
                foreach (var g in groupedTupleMappings)
                {
                    if (existingData.Facts.Exists(f => f.Name == g.Key)) continue;
                    PrepareTupleBlocksInOpenXml(wordDoc, wordProcessingDoc, xbrlMapping, facts, g.ToList(), changedItems,
                        allContentControls);
                }
            }
            else
            {
                foreach (var g in groupedTupleMappings)
                {
                    PrepareTupleBlocksInOpenXml(wordDoc, wordProcessingDoc, xbrlMapping, facts, g.ToList(), changedItems,
                        allContentControls);
                }
            }
        }
        /// <summary>
        /// Plans one tuple element at one level. It matches the number of blocks to the number of
        /// tuple facts by cloning or removing blocks in the Open XML package and recording the
        /// Word-side changes. Then it pairs block i with fact i for item values and recurses into
        /// each pair.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PrepareTupleBlocksInOpenXml(Document wordDoc, DocumentFormat.OpenXml.Packaging.WordprocessingDocument wordProcessingDoc, XbrlMapping xbrlMapping, List<Fact> facts, List<TupleMapping> groupedTupleMappings, ChangedItems changedItems, Dictionary<string, ContentControl> allContentControls)
        {
            // Sorting by position makes block i, in document order, pair with the i-th tuple fact.
            groupedTupleMappings = GetOrderedTupleMappings(groupedTupleMappings, allContentControls);

            var tupleEleName = groupedTupleMappings[0].EleName;
            // Only facts at this level are counted; tuples of the same name nested deeper are
            // handled by the recursion.
            var tupleInstances = facts.Where(f => f is Tuple && f.Name == tupleEleName).Cast<Tuple>().ToList();
            var sdtIds = wordProcessingDoc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.SdtId>();
            var allSdtIdDic = new Dictionary<int, DocumentFormat.OpenXml.Wordprocessing.SdtId>();
            // Indexes every content-control id in the package body; for duplicate values the first
            // element seen is kept. ResetSdtId adds to this index, so new ids stay unique.
            foreach (var id in sdtIds)
            {
                if (id.Val.HasValue && !allSdtIdDic.ContainsKey((int)id.Val))
                {
                    allSdtIdDic.Add((int)id.Val, id);
                }
            }

            var handledTupleCC = new List<TupleMapping>();
            foreach (var g in groupedTupleMappings)
            {
                // Mappings whose control id has no w:id in the package are dropped from this pass
                // only; they remain in xbrlMapping.
                if (!allSdtIdDic.ContainsKey(SdtIdHelper.ConvertCCIdToSdtIdVal(g.CCid)))
                    handledTupleCC.Add(g);
            }
            foreach (var g in handledTupleCC)
                groupedTupleMappings.Remove(g);

            // An element with no block left in the package is skipped entirely, including its item
            // values.
            if (groupedTupleMappings.Count == 0) return;
            // With fewer blocks than facts, the last block is cloned. Example: 2 blocks and 5
            // facts give addCount 3.
            if (groupedTupleMappings.Count < tupleInstances.Count)
            {
                var lastTupleMapping = groupedTupleMappings.Last();
                var tupleSdtId = SdtIdHelper.ConvertCCIdToSdtIdVal(lastTupleMapping.CCid);
                var addCount = tupleInstances.Count - groupedTupleMappings.Count;
                // Several sdt elements may carry the same tuple id, and each of them is cloned in
                // every repetition.
                var originalTupleSdtElements = GetSdtElementByCCId(wordProcessingDoc, lastTupleMapping.CCid);
                if (originalTupleSdtElements.Count > 0)
                {
                    var firstTupleSdtElement = originalTupleSdtElements.First();
                    AddingTupleBlocks addingTupleBlock = null;
                    // A row-level sdt means the tuple is a table row. The clones go into the
                    // package's table, and at replay the whole table is applied to the Word table
                    // through ChangingTupleRow.
                    if (firstTupleSdtElement is DocumentFormat.OpenXml.Wordprocessing.SdtRow)
                    {
                        var rowTable =
                           firstTupleSdtElement.Parent as
                               DocumentFormat.OpenXml.Wordprocessing.Table;
                        changedItems.ChangedTupleBlocks.Add(new ChangingTupleRow
                        {
                            CCId = lastTupleMapping.CCid,
                            ContainedTable = rowTable
                        });
                    }
                    else
                    {
                        // Otherwise the clones are collected in AllTupleSdtElements and pasted
                        // after the tuple control at replay by InsertTupleBlock.
                        addingTupleBlock = new AddingTupleBlocks
                            ()
                        {
                            CCId = lastTupleMapping.CCid,
                            AllTupleSdtElements = new List<DocumentFormat.OpenXml.Wordprocessing.SdtElement>()
                        };
                        changedItems.ChangedTupleBlocks.Add(addingTupleBlock);
                    }
                    // 此处修边的map必须先处理不能跟下面的混在一起
                    var addedTupleMapping = new List<TupleMapping>();
                    for (int i = 0; i < addCount; i++)
                    {
                        // Reset per repetition, so only the first cloned element of each
                        // repetition is added to the block list.
                        var hasInsert = false;
                        TupleMapping newTupleMapping = null;
                        // More than one element can carry the same tuple id, and each one is
                        // cloned separately. The clones of one repetition share one new tuple
                        // id and one new tuple mapping.
                        foreach (var poSdt in originalTupleSdtElements)
                        {
                            // A deep clone, so every nested control, id and placeholder is copied
                            // along with it.
                            var newTupleSdt = poSdt.CloneNode(true);
                            var sdtNewIds = newTupleSdt.Descendants<DocumentFormat.OpenXml.Wordprocessing.SdtId>().ToList();
                            // The clone still carries the original tuple id; that element is
                            // located here so it can be renumbered.
                            var tupleNewId = sdtNewIds.FirstOrDefault(id => (int)id.Val == tupleSdtId);
                            if (newTupleMapping == null)
                            {
                                // The first element of a repetition gets a fresh unique id and a
                                // new tuple mapping with the same element name and parent tuple
                                // id; later elements of the same repetition reuse that id.
                                ResetSdtId(tupleNewId, allSdtIdDic);
                                newTupleMapping =
                                    xbrlMapping.AddTupleMapping(
                                        SdtIdHelper.ConvertSdtIdValToCCId((int)tupleNewId.Val),
                                        lastTupleMapping.EleName,
                                        lastTupleMapping.TupleId);
                                addedTupleMapping.Add(newTupleMapping);
                            }
                            else
                            {
                                tupleNewId.Val = SdtIdHelper.ConvertCCIdToSdtIdVal(newTupleMapping.CCid);
                            }
                            // Removed from the list so the loop below renumbers only the nested
                            // item controls.
                            sdtNewIds.Remove(tupleNewId);
                            // Old-to-new control id pairs for this clone, used to copy rules onto
                            // the new controls.
                            var cloneIds = new Dictionary<string, string>();
                            try
                            {
                                cloneIds.Add(lastTupleMapping.CCid, SdtIdHelper.ConvertSdtIdValToCCId((int)tupleNewId.Val));
                            }
                            catch
                            {
                            }
                            foreach (var id in sdtNewIds)
                            {
                                var oldCCId = SdtIdHelper.ConvertSdtIdValToCCId((int)id.Val);
                                // Each nested control gets a fresh id. Its item mapping, if any,
                                // is copied to the new id under the new tuple mapping, with the
                                // same element, context, unit and decimals.
                                ResetSdtId(id, allSdtIdDic);
                                var itemMapping = xbrlMapping.FindMappingByCC(oldCCId) as ItemMapping;
                                var newCCId = SdtIdHelper.ConvertSdtIdValToCCId((int)id.Val);
                                if (itemMapping != null)
                                {
                                    xbrlMapping.AddItemMapping(newCCId, itemMapping.EleName, itemMapping.ContextId, newTupleMapping.Id, itemMapping.Unit, itemMapping.Decimals);
                                }
                                cloneIds.Add(oldCCId, newCCId);
                            }

                            if (!hasInsert)
                            {
                                if (addingTupleBlock != null)
                                {
                                    // Inserting at the front keeps the list in document order,
                                    // because each later clone is placed directly after the
                                    // original, ahead of earlier clones.
                                    addingTupleBlock.AllTupleSdtElements.Insert(0, newTupleSdt as DocumentFormat.OpenXml.Wordprocessing.SdtElement);
                                }
                                hasInsert = true;
                            }
                            // Every clone is inserted directly after its original, so after n
                            // repetitions the document reads: original, clone n, …, clone 1.
                            poSdt.InsertAfterSelf(newTupleSdt);

                            // The rules are read twice, one set to enumerate and one to add to, so
                            // adding never alters the collection being enumerated.
                            var oldRules = new XbrlRule(wordDoc);
                            var newRules = new XbrlRule(wordDoc);
                            foreach (var option in oldRules.RulerOptions)
                            {
                                if (cloneIds.ContainsKey(option.CC))
                                {
                                    try
                                    {
                                        newRules.RulerOptions.Add(new RulerOption(cloneIds[option.CC]));
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogHelper.LogErrMsg(Resource.添加规则失败忽略任务 + option.CC, ex);
                                    }
                                }
                            }
                            foreach (var suit in oldRules.RulerSuits)
                            {
                                if (cloneIds.ContainsKey(suit.CC))
                                {
                                    try
                                    {
                                        newRules.RulerSuits.Add(new RulerSuit(cloneIds[suit.CC]));
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogHelper.LogErrMsg(Resource.添加规则失败忽略任务 + suit.CC, ex);
                                    }
                                }
                            }
                            foreach (var link in oldRules.RulerLinks)
                            {
                                if (cloneIds.ContainsKey(link.FromCC))
                                {
                                    try
                                    {
                                        // A link is copied only when its source was cloned. A
                                        // target outside the clone has no entry, so the lookup
                                        // throws; this is logged and the link is skipped.
                                        newRules.RulerLinks.Add(new RulerLink(cloneIds[link.FromCC], cloneIds[link.ToCC], link.Value));
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogHelper.LogErrMsg(Resource.添加规则失败忽略任务 + link.FromCC, ex);
                                    }
                                }
                            }
                            foreach (var rule in oldRules.RulerSelects)
                            {
                                if (cloneIds.ContainsKey(rule.CC))
                                {
                                    try
                                    {
                                        // The select rule object itself is given the new control
                                        // id and added to the second rule set.
                                        var oldRule = oldRules.RulerSelects.First(s => s.CC == rule.CC);
                                        oldRule.CC = cloneIds[rule.CC];
                                        newRules.RulerSelects.Add(oldRule);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogHelper.LogErrMsg(Resource.添加规则失败忽略任务 + rule.CC, ex);
                                    }
                                }
                            }
                            // Rules are saved to the Word document after each cloned element,
                            // although the new controls appear in Word only once the block changes
                            // are replayed.
                            newRules.SaveToWord(wordDoc);
                        }
                    }
                    // for adding multiple tuple block,the last cc show different from origins
                    AdjustTupleMappingOrder(addedTupleMapping);
                    // After AdjustTupleMappingOrder, appending the new mappings keeps the list in
                    // document order for the pairing below.
                    groupedTupleMappings.AddRange(addedTupleMapping);
                }
                else
                {
                    // Without an element to clone, no block is added and the surplus facts stay
                    // unpaired.
                    Logger.LogHelper.LogErrMsg(Resource.找不到应该复制的区块, lastTupleMapping.CCid);
                }
            }
            else if (groupedTupleMappings.Count > tupleInstances.Count)
            {
                if (groupedTupleMappings.Count > 1)
                {
                    // With more blocks than facts, the last ones are removed until the counts
                    // match, but at least one block always remains. Example: 4 blocks and 1 fact →
                    // 3 removed; 3 blocks and 0 facts → 2 removed.
                    while (groupedTupleMappings.Count > tupleInstances.Count && groupedTupleMappings.Count > 1)
                    {
                        var tupleMapping = groupedTupleMappings.Last();
                        DocumentFormat.OpenXml.Wordprocessing.Table rowTable = null;
                        try
                        {
                            DocumentFormat.OpenXml.Wordprocessing.SdtId id;

                            if (allSdtIdDic.TryGetValue(SdtIdHelper.ConvertCCIdToSdtIdVal(tupleMapping.CCid), out id))
                            {
                                // The w:id element sits in w:sdtPr, whose parent is the sdt
                                // element itself.
                                var element = id.Parent.Parent;

                                // Table rows are removed from the package table, and the table is
                                // recorded for replay; other blocks are recorded for deletion in
                                // Word.
                                if (element is DocumentFormat.OpenXml.Wordprocessing.SdtRow)
                                {
                                    if (rowTable == null)
                                    {
                                        rowTable = element.Parent as DocumentFormat.OpenXml.Wordprocessing.Table;
                                        changedItems.ChangedTupleBlocks.Add(
                                            new ChangingTupleRow()
                                            {
                                                CCId = tupleMapping.CCid,
                                                ContainedTable = rowTable
                                            });
                                    }
                                    element.Remove();
                                }
                                else
                                {
                                    
                                    changedItems.ChangedTupleBlocks.Add(
                                        new DeletingTupleBlock
                                        {
                                            CCId = tupleMapping.CCid
                                        });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogHelper.LogErrMsg(ex, Resource.删除冗余ccOpenXML模式发生错误);
                        }

                        // The mappings are removed whether or not the Open XML step succeeded.
                        xbrlMapping.ItemMappings.RemoveAll(im => im.TupleId == tupleMapping.Id);
                        xbrlMapping.TupleMappings.Remove(tupleMapping);
                        groupedTupleMappings.Remove(tupleMapping);
                    }
                }
            }

            // In cases, data is only be set to single tuple CC, not an array.
            if (groupedTupleMappings.Count == 1 && tupleInstances.Count == 0)
            {
                // A single block with no facts is kept, and all its item controls are queued for
                // clearing with a null value. Dictionary.Add throws if a control id is queued
                // twice.
                var tupleMapping = groupedTupleMappings[0];
                var itemMappings = xbrlMapping.FindItemMappingByTupleId(tupleMapping.Id);
                foreach (var itemMapping in itemMappings)
                {
                    changedItems.CCValueDic.Add(itemMapping.CCid, null);
                }
            }
            else
            {
                // The loop runs over blocks, and block count exceeds fact count only in the
                // one-block, no-fact case handled above, so fact i always exists.
                for (int i = 0; i < groupedTupleMappings.Count; i++)
                {
                    var tupleMapping = groupedTupleMappings[i];
                    var tupleInstance = tupleInstances[i];
                    var itemMappings = xbrlMapping.FindItemMappingByTupleId(tupleMapping.Id);
                    foreach (var itemMapping in itemMappings)
                    {
                        // Only controls present in the package are queued. The queued item is the
                        // first fact in the tuple with the mapped element name and context id, or
                        // null to clear.
                        if (ContentControlExists(wordProcessingDoc, itemMapping.CCid))
                        {
                            if (tupleInstance.Facts != null)
                            {
                                var item =
                                    tupleInstance.Facts.Where(
                                        f => f is Item && f.Name == itemMapping.EleName &&
                                             (f as Item).ContextRefName == itemMapping.ContextId)
                                        .FirstOrDefault() as Item;

                                changedItems.CCValueDic.Add(itemMapping.CCid, item);
                            }
                            else
                                changedItems.CCValueDic.Add(itemMapping.CCid, null);
                        }
                    }
                    // Recurses into the nested tuples of this fact, with this block's mapping id
                    // as the parent and merge mode off.
                    PrepareTupleBlocksInOpenXml(wordDoc, wordProcessingDoc, xbrlMapping, tupleInstance.Facts, changedItems, allContentControls, false, tupleMapping.Id);
                }
            }
        }

        /// <summary>
        /// 调整修边的map插入方式，防止顺序错乱
        /// </summary>
        /// <param name="addedTupleMappings"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AdjustTupleMappingOrder(List<TupleMapping> addedTupleMappings)
        {
            // Reverses which (Id, CCid) pair each added mapping object holds, so that list
            // position follows document order. Each pair stays together, so item mappings that
            // reference a tuple Id still belong to the same control. Example: created A(1,a),
            // B(2,b), C(3,c) → A(3,c), B(2,b), C(1,a).
            var idAndCc = new List<System.Tuple<string, string>>();
            //反序读取
            for (int i = addedTupleMappings.Count - 1; i >= 0; i--)
            {
                var newTupleMapping = addedTupleMappings[i];
                idAndCc.Add(new System.Tuple<string, string>(newTupleMapping.Id,
                    newTupleMapping.CCid));
            }

            //正常赋值，读取的是反序的数据　更改后正常的可以读取
            for (int i = 0; i < addedTupleMappings.Count; i++)
            {
                addedTupleMappings[i].Id = idAndCc[i].Item1;
                addedTupleMappings[i].CCid = idAndCc[i].Item2;
            }
        }

        /// <summary>
        /// Replays the recorded block changes on the Word document in recording order: it reapplies
        /// edited tables, deletes blocks and pastes new blocks, using the control dictionary to
        /// find each block's control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateOpenXmlChangingToWord(Document wordDoc, Dictionary<string, ContentControl> allContentControls, ChangedItems changedItems)
        {
            foreach (var changedTupleBlockBase in changedItems.ChangedTupleBlocks)
            {
                if (changedTupleBlockBase is ChangingTupleRow)
                {
                    var changedTable = (changedTupleBlockBase as ChangingTupleRow).ContainedTable;
                    if (changedTable != null)
                    {
                        ContentControl tableCC;
                        if (allContentControls.TryGetValue(changedTupleBlockBase.CCId, out tableCC))
                        {
                            // The first table in the tuple control's range is taken as the table
                            // to replace.
                            var wordTable = tableCC.Range.Tables[1];
                            ApplyTableOpenXml(wordTable, changedTable);
                        }
                    }
                    else
                    {
                        Logger.LogHelper.LogErrMsg(Resource.查找不到tuple相关的contentcontrol结构, changedTupleBlockBase.CCId);
                    }
                }
                else if (changedTupleBlockBase is DeletingTupleBlock)
                {
                    ContentControl ccToDelete;
                    if (allContentControls.TryGetValue(changedTupleBlockBase.CCId, out ccToDelete))
                    {
                        var containedRange = ccToDelete.Range;
                        // The whole paragraph holding the control is deleted, not only the
                        // control.
                        containedRange.Expand(WdUnits.wdParagraph);
                        containedRange.Delete();
                    }
                }
                else if (changedTupleBlockBase is AddingTupleBlocks)
                {
                    ContentControl tupleCC;
                    if (allContentControls.TryGetValue(changedTupleBlockBase.CCId, out tupleCC))
                    {
                        // Controls not found in the current dictionary get nothing pasted.
                        InsertTupleBlock(tupleCC, (changedTupleBlockBase as AddingTupleBlocks).AllTupleSdtElements);
                    }
                }
                // Undo history is cleared after each block.
                wordDoc.UndoClear();
                // Inserted XML replaces controls, so between blocks the proxies are disposed and
                // the controls read again. This is skipped after the last block, because the
                // caller reads the controls again itself.
                if (changedTupleBlockBase != changedItems.ChangedTupleBlocks.Last())
                {
                    foreach (var cc in allContentControls.Values)
                    {
                        cc.Dispose();
                    }
                    allContentControls = PRILATO.Common.WordAddin.WordHelper.GetAllContentControlsDic(wordDoc);
                }
            }

        }

        /// <summary>
        /// Replaces a Word table with the inner content of an edited Open XML table. The table
        /// range is round-tripped through a package and inserted back as Flat OPC. Errors are
        /// logged and leave the document as it was at the point of failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ApplyTableOpenXml(Table table, DocumentFormat.OpenXml.Wordprocessing.Table tableOpenXml)
        {
            using (new ProcessTimer(Logger.LogHelper, "添加对比Tuple块"))
            {
                try
                {
                    var tableRange = table.Range;
                    // Adds an extra paragraph after the table; it is removed at the end if it
                    // remains empty.
                    tableRange.Document.Range(tableRange.End, tableRange.End).InsertParagraphAfter();
                    Stream packageStream = null;
                    ContentControl markedCC = null;
                    //table有可能在存在于content control中的情况
                    var wordTable = tableRange.ContentControls[1];
                    // If the first control in the table range starts right after the table start
                    // and reaches its end, the table sits inside that control, and the new XML is
                    // inserted into the control's range instead.
                    if (wordTable.Range.Start == tableRange.Start + 1 && wordTable.Range.End >= tableRange.End)
                        markedCC = wordTable;

                    using (packageStream = OpcHelper.GetPackageStreamFromRange(tableRange))
                    {
                        // Open the document for editing.
                        // using true for editable, the document is reloadable, and anything that you output 'trough' the document will come back as well.
                        using (DocumentFormat.OpenXml.Packaging.WordprocessingDocument package = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(packageStream, true))
                        {
                            var originalTupleOpenXmlTable = package.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Table>().FirstOrDefault();
                            // Placeholder references are aligned before the copy, because the
                            // edited table comes from another package.
                            ResetPlaceholderDocPartReference(originalTupleOpenXmlTable, tableOpenXml);
                            // Only the inner XML is replaced, so this package's outer table
                            // element is kept.
                            originalTupleOpenXmlTable.InnerXml = tableOpenXml.InnerXml;
                            package.Package.Flush();
                            package.MainDocumentPart.Document.Save();

                            var flatOpc = OpcHelper.OpcToFlatOpc(package.Package).ToString();
                            // The old table is deleted before the new XML is inserted at the same
                            // place.
                            table.Delete();
                            if (markedCC != null)
                                markedCC.Range.InsertXML(flatOpc);
                            else
                                tableRange.InsertXML(flatOpc);
                            //考虑到可能回车的时候最后一个位置有段落标记,会导致最后一个位置插入新的段落,所以先得到最后一个插入之后得到的table
                            var newTableRange = tableRange.Tables[1].Range.Next();
                            // A lone paragraph mark left after the new table is deleted.
                            if (newTableRange.Text == "\r")
                                newTableRange.Delete();
                        }

                    }
                }
                catch (Exception ex) { Logger.LogHelper.LogErrMsg(ex, "添加对比Tuple块"); }
            }
        }

        /// <summary>
        /// For each control id present in both tables, finds the placeholder doc-part names in the
        /// original and the edited table. It then replaces the edited name with the original one
        /// throughout the edited table. Example: id 7 names "X" in the original and "Y" in the
        /// edited table → every "Y" in the edited table becomes "X". Ids without a placeholder
        /// reference in the original are skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetPlaceholderDocPartReference(DocumentFormat.OpenXml.Wordprocessing.Table oriTable, DocumentFormat.OpenXml.Wordprocessing.Table newTable)
        {
            var oriIds = oriTable.Descendants<DocumentFormat.OpenXml.Wordprocessing.SdtId>();
            var newIds = newTable.Descendants<DocumentFormat.OpenXml.Wordprocessing.SdtId>();
            var newDocPartReferences = newTable.Descendants<DocumentFormat.OpenXml.Wordprocessing.DocPartReference>();
            foreach (var id in oriIds)
            {
                var idNum = id.Val;
                DocumentFormat.OpenXml.Wordprocessing.SdtId newIdOfId = newIds.Where(i => i.Val.Value == idNum.Value).FirstOrDefault();
                if (newIdOfId == null)
                    continue;
                DocumentFormat.OpenXml.Wordprocessing.SdtPlaceholder placeholder = id.Parent.Elements<DocumentFormat.OpenXml.Wordprocessing.SdtPlaceholder>().FirstOrDefault();
                if (placeholder == null)
                    continue;
                DocumentFormat.OpenXml.Wordprocessing.DocPartReference docPartReference = placeholder.Elements<DocumentFormat.OpenXml.Wordprocessing.DocPartReference>().FirstOrDefault();
                if (docPartReference == null)
                    continue;
                var resetWord = docPartReference.Val;
                DocumentFormat.OpenXml.Wordprocessing.SdtPlaceholder newPlaceholderOfNewId = newIdOfId.Parent.Elements<DocumentFormat.OpenXml.Wordprocessing.SdtPlaceholder>().First();
                DocumentFormat.OpenXml.Wordprocessing.DocPartReference newDocPartReferenceOfNewId = newPlaceholderOfNewId.Elements<DocumentFormat.OpenXml.Wordprocessing.DocPartReference>().First();
                var oriWord = newDocPartReferenceOfNewId.Val;
                foreach (var newDocPartReference in newDocPartReferences)
                {
                    if (newDocPartReference.Val.Value == oriWord.Value)
                    {
                        newDocPartReference.Val = resetWord;
                    }
                }
            }
        }

        /// <summary>
        /// Pastes cloned tuple elements after the tuple control. The expanded control range is
        /// opened as a package, its body is replaced with the clones' XML in list order, and the
        /// result is inserted as Flat OPC after the range. Errors are logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InsertTupleBlock(ContentControl tupleCC,
            List<DocumentFormat.OpenXml.Wordprocessing.SdtElement> tupleSdts)
        {
            using (new ProcessTimer(Logger.LogHelper, Resource.粘贴Tuple块出错))
            {
                try
                {
                    var tupleCCRange = tupleCC.Range;
                    tupleCCRange.Expand();
                    Stream packageStream = null;

                    using (packageStream = OpcHelper.GetPackageStreamFromRange(tupleCCRange))
                    {
                        // Open the document for editing.
                        // using true for editable, the document is reloadable, and anything that you output 'trough' the document will come back as well.
                        using (DocumentFormat.OpenXml.Packaging.WordprocessingDocument package = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(packageStream, true))
                        {
                            package.MainDocumentPart.Document.Body.InnerXml = string.Join("", tupleSdts.Select(e => e.OuterXml));

                            package.Package.Flush();
                            package.MainDocumentPart.Document.Save();

                            var flatOpc = OpcHelper.OpcToFlatOpc(package.Package).ToString();
                            // A new paragraph is added after the range, and the clones go into the
                            // paragraph that follows the range's last paragraph.
                            tupleCCRange.InsertParagraphAfter();
                            tupleCCRange.Paragraphs.Last.Next().Range.InsertXML(flatOpc);
                        }

                    }
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex, Resource.粘贴Tuple块出错);
                }
            }
        }

        /// <summary>
        /// 生成新的sdt id，保证不跟其他的id冲突
        /// </summary>
        /// <param name="sdtId"></param>
        /// <param name="allSdtIdDic"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetSdtId(DocumentFormat.OpenXml.Wordprocessing.SdtId sdtId, Dictionary<int, DocumentFormat.OpenXml.Wordprocessing.SdtId> allSdtIdDic)
        {
            // Gives sdtId the first free value found by steps that grow by one each time, and
            // records it in the index. Example: value 100 with 101 and 103 taken tries 101, then
            // 103, then 106, and takes 106.
            var lastId = (int)sdtId.Val;
            var prescribed = 1;
            while (true)
            {
                lastId += prescribed;
                if (!allSdtIdDic.ContainsKey(lastId))
                {
                    sdtId.Val = lastId;
                    allSdtIdDic.Add(lastId, sdtId);
                    break;
                }
                prescribed++;
            }
        }

        /// <summary>
        /// Scans every w:id in the package body on each call; returns true if any equals the
        /// control's converted id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ContentControlExists(DocumentFormat.OpenXml.Packaging.WordprocessingDocument wordProcessingDoc, string ccId)
        {
            var ccIdInt = SdtIdHelper.ConvertCCIdToSdtIdVal(ccId);
            var sdtIds = wordProcessingDoc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.SdtId>();
            return sdtIds.Any(id => (int)id.Val == ccIdInt);
        }

        /// <summary>
        /// Returns every sdt element whose w:id equals the control's converted id, in document
        /// order; because w:id sits in w:sdtPr, its grandparent is the sdt element.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<DocumentFormat.OpenXml.Wordprocessing.SdtElement> GetSdtElementByCCId(DocumentFormat.OpenXml.Packaging.WordprocessingDocument wordProcessingDoc, string ccId)
        {
            var tupleSdtElementList = new List<DocumentFormat.OpenXml.Wordprocessing.SdtElement>();
            var ccIdInt = SdtIdHelper.ConvertCCIdToSdtIdVal(ccId);
            var sdtIds = wordProcessingDoc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.SdtId>();
            foreach (var id in sdtIds.Where(id => (int)id.Val == ccIdInt))
            {
                var tupleSdtElement = id.Parent.Parent as DocumentFormat.OpenXml.Wordprocessing.SdtElement;
                if (tupleSdtElement != null)
                    tupleSdtElementList.Add(tupleSdtElement);
            }
            return tupleSdtElementList;
        }

        #region old tuple process

        /// <summary>
        /// 使用word api直接导入xbrl tuple值
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="xbrlMapping"></param>
        /// <param name="allContentControls"></param>
        /// <param name="facts"></param>
        /// <param name="tupleId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetTupleValueToWordDoc_WordAPI(Document wordDoc, XbrlMapping xbrlMapping, Dictionary<string, ContentControl> allContentControls, List<Fact> facts, string tupleId = null)
        {
            // Word API variant of the tuple import: for each tuple element mapped under tupleId,
            // resizes and fills its blocks. An error in one element is logged, and the next
            // element still runs.
            var tupleMappings = xbrlMapping.FindTupleMappingByTupleId(tupleId);

            var groupedTupleMappings = tupleMappings.GroupBy(m => m.EleName);

            foreach (var g in groupedTupleMappings)
            {
                try
                {
                    ResetTupleValueToWordDoc(wordDoc, xbrlMapping, allContentControls, facts, g.ToList());
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(Resource.变换方案发生错误 + g.Key + Resource.发生错误WordApi, ex);
                }
            }
        }

        /// <summary>
        /// 使用word api，通过复制相似含有数据的cc，将tuple设置为跟xbrl本身的数据一致
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="xbrlMapping"></param>
        /// <param name="allContentControls"></param>
        /// <param name="facts"></param>
        /// <param name="groupedTupleMappings"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetTupleValueToWordDoc(Document wordDoc, XbrlMapping xbrlMapping, Dictionary<string, ContentControl> allContentControls, List<Fact> facts, List<TupleMapping> groupedTupleMappings)
        {

            // Uses the same block counting as the Open XML path, but blocks are duplicated or
            // deleted directly in Word. Mappings whose control is not in the dictionary are
            // dropped from this pass.
            groupedTupleMappings = GetOrderedTupleMappings(groupedTupleMappings, allContentControls);

            var tupleEleName = groupedTupleMappings[0].EleName;
            var tupleInstances = facts.Where(f => f is Tuple && f.Name == tupleEleName).Cast<Tuple>().ToList();
            var usedContentControls = new Dictionary<string, ContentControl>();
            var cannotFindCCMappings = new List<TupleMapping>();
            foreach (var cm in groupedTupleMappings)
            {
                ContentControl cc;
                if (allContentControls.TryGetValue(cm.CCid, out cc))
                {
                    usedContentControls[cm.CCid] = cc;
                }
                else
                    cannotFindCCMappings.Add(cm);

            }

            foreach (var cm in cannotFindCCMappings)
                groupedTupleMappings.Remove(cm);
            if (groupedTupleMappings.Count == 0)
                return;
            if (groupedTupleMappings.Count < tupleInstances.Count)
            {
                // Duplicates the last block until there are as many blocks as facts. Any error is
                // logged and ends the whole method, leaving values unwritten.
                while (groupedTupleMappings.Count < tupleInstances.Count)
                {
                    var lastTupleMapping = groupedTupleMappings.Last();
                    try
                    {
                        TupleMapping newTupleMapping;
                        ContentControl newCC;
                        DuplicateTupleBlock(wordDoc, xbrlMapping, lastTupleMapping, usedContentControls[lastTupleMapping.CCid], allContentControls, out newTupleMapping, out newCC);
                        if (newTupleMapping != null && newCC != null)
                        {
                            groupedTupleMappings.Add(newTupleMapping);
                            usedContentControls[newTupleMapping.CCid] = newCC;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex, Resource.复制冗余cc发生错误WordApi);
                        return;
                    }
                }
            }
            else if (groupedTupleMappings.Count > tupleInstances.Count)
            {
                // Removes blocks from the end while there are more blocks than facts, keeping at
                // least one. A failed delete is logged, but the mappings are still removed.
                while ((groupedTupleMappings.Count > tupleInstances.Count) && groupedTupleMappings.Count > 1)
                {
                    var tupleMapping = groupedTupleMappings.Last();
                    try
                    {
                        XbrlUtils.DeleteTupleCC(usedContentControls[tupleMapping.CCid]);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex, Resource.删除冗余cc发生错误WordApi);
                    }

                    xbrlMapping.ItemMappings.RemoveAll(im => im.TupleId == tupleMapping.Id);
                    xbrlMapping.TupleMappings.Remove(tupleMapping);
                    groupedTupleMappings.Remove(tupleMapping);
                }
            }

            // A single block with no facts has all of its item controls cleared.
            if (groupedTupleMappings.Count == 1 && tupleInstances.Count == 0)
            {
                var tupleMapping = groupedTupleMappings[0];
                var itemMappings = xbrlMapping.FindItemMappingByTupleId(tupleMapping.Id);
                foreach (var itemMapping in itemMappings)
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
                // Block i takes item values from fact i, matched by element name and context id. A
                // missing item, or a fact without children, clears the control.
                for (int i = 0; i < groupedTupleMappings.Count; i++)
                {
                    var tupleMapping = groupedTupleMappings[i];
                    var tupleInstance = tupleInstances[i];
                    var itemMappings = xbrlMapping.FindItemMappingByTupleId(tupleMapping.Id);
                    foreach (var itemMapping in itemMappings)
                    {
                        ContentControl cc;
                        if (allContentControls.TryGetValue(itemMapping.CCid, out cc))
                        {
                            if (tupleInstance.Facts != null)
                            {
                                var item =
                                    tupleInstance.Facts.Where(
                                        f => f is Item && f.Name == itemMapping.EleName &&
                                             (f as Item).ContextRefName == itemMapping.ContextId)
                                        .FirstOrDefault() as Item;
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
                                XbrlUtils.ClearCCValue(cc, xbrlMapping);
                        }
                    }
                    ResetTupleValueToWordDoc_WordAPI(wordDoc, xbrlMapping, allContentControls, facts, tupleMapping.Id);
                }
            }
        }

        /// <summary>
        /// Duplicates a tuple block in Word: as a table row when the control lies inside a table,
        /// otherwise as paragraphs. newTupleMapping and newTupleCC receive the copy's mapping and
        /// control.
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsTupleInRow(Range ccRange)
        {
            using (var tables = ccRange.Tables)
            {
                if (tables.Count == 0)
                    return false;
                // True only when the control range lies within the first table its range touches.
                return ccRange.InRange(tables[1].Range);
            }
        }

        /// <summary>
        /// Copies the table row holding the tuple control and maps each copied item control to its
        /// source's item mapping under a new tuple mapping. It then copies rules onto the new
        /// controls and relocks the row. Errors are logged and rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DuplicateTupleRow(Document wordDoc, XbrlMapping xbrlMapping, TupleMapping tupleMapping, ContentControl tupleContentControl, Dictionary<string, ContentControl> allContentControls, out TupleMapping newTupleMapping, out ContentControl newTupleCC)
        {
            using (new ProcessTimer(Logger.LogHelper, "复制Tuple块"))
            {
                try
                {
                    var tupleRange = tupleContentControl.Range;
                    var rowRange = tupleRange.Rows[1].Range;

                    var wordTable = tupleRange.Tables[1];
                    // The tuple control is unlocked so its row can be copied.
                    WordHelper.SetLockContentControl(tupleContentControl, false);
                    var originalRowCount = wordTable.Rows.Count;
                    // The tuple row's index in the table, called r below.
                    var originalFirstRowIndex = tupleRange.Cells[1].RowIndex;
                    var rows = wordTable.Rows;

                    int originalInsertedRowIndex;
                    int newInsertedRowIndex;
                    try
                    {
                        // Inserts a formatted copy of the row at its end. The copy becomes row r+1
                        // and is treated as the new block, with row r as the source.
                        wordDoc.Range(rowRange.End, rowRange.End).FormattedText = rowRange.FormattedText;
                        originalInsertedRowIndex = originalFirstRowIndex + 1;
                        newInsertedRowIndex = originalFirstRowIndex;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex);
                        // Fallback when the copy fails: a row is added before row r, given the
                        // formatted text of row r+1, and then row r+1 is deleted. In this case row
                        // r is read as the new block and row r+1 as the source.
                        var newRow = rows.Add(rows[originalFirstRowIndex]);
                        newRow.Range.FormattedText = rows[originalFirstRowIndex + 1].Range.FormattedText;
                        rows[originalFirstRowIndex + 1].Delete();
                        originalInsertedRowIndex = originalFirstRowIndex;
                        newInsertedRowIndex = originalFirstRowIndex + 1;
                    }

                    var originalInsertedRowCells = new List<Cell>();
                    var newInsertedRowCells = new List<Cell>();

                    // Cells are sorted by row: originalInsertedRowCells holds the new block's row
                    // and newInsertedRowCells holds the source row.
                    foreach (Cell cell in wordTable.Range.Cells)
                    {
                        if (cell.RowIndex == originalInsertedRowIndex)
                            originalInsertedRowCells.Add(cell);
                        else if (cell.RowIndex == newInsertedRowIndex)
                            newInsertedRowCells.Add(cell);
                    }

                    var oldMapCCIds = new Dictionary<string, string>();

                    // The first control in the first cell of the new row is taken as the new tuple
                    // control.
                    newTupleCC = wordTable.Cell(originalInsertedRowIndex, 1).Range.ContentControls[1];
                    newTupleMapping = xbrlMapping.AddTupleMapping(newTupleCC.ID, tupleMapping.EleName, tupleMapping.TupleId);
                    oldMapCCIds.Add(tupleMapping.CCid, newTupleCC.ID);
                    allContentControls[newTupleCC.ID] = newTupleCC;

                    var cellCount = originalInsertedRowCells.Count;
                    for (int i = 0; i < cellCount; i++)
                    {
                        using (var oldCellRange = newInsertedRowCells[i].Range)
                        {
                            using (var oldCCs = oldCellRange.ContentControls)
                            {
                                var newCellRange = originalInsertedRowCells[i].Range;
                                // Cells are paired by position, and the last control in each cell
                                // is used. Cells without controls, or whose last control spans
                                // several cells (as the tuple control does), are skipped.
                                if (oldCCs.Count == 0 || (oldCCs[oldCCs.Count].Range.Cells.Count > 1)) continue;
                                var originItem = xbrlMapping.FindMappingByCC(oldCCs[oldCCs.Count].ID) as ItemMapping;
                                var newCCs = newCellRange.ContentControls;
                                var newCC = newCCs[newCCs.Count];
                                if (originItem != null)
                                {
                                    allContentControls[newCC.ID] = newCC;
                                    xbrlMapping.AddItemMapping(newCC.ID, originItem.EleName, originItem.ContextId, newTupleMapping.Id, originItem.Unit, originItem.Decimals);
                                }
                                try
                                {
                                    oldMapCCIds.Add(oldCCs[oldCCs.Count].ID,
                                        newCCs[newCCs.Count].ID);
                                }
                                catch
                                {
                                    
                                }
                            }
                        }
                    }
                    // Rules are copied for every old-to-new pair as in the Open XML path: one read
                    // is enumerated, another is added to, and the second is saved.
                    var oldRules = new XbrlRule(wordDoc);
                    var newRules = new XbrlRule(wordDoc);
                    foreach (var option in oldRules.RulerOptions)
                    {
                        if (oldMapCCIds.ContainsKey(option.CC))
                        {
                            try
                            {
                                newRules.RulerOptions.Add(new RulerOption(oldMapCCIds[option.CC]));
                            }
                            catch (Exception ex)
                            {
                                Logger.LogHelper.LogErrMsg(Resource.添加规则失败忽略任务 + option.CC, ex);
                            }
                        }
                    }
                    foreach (var suit in oldRules.RulerSuits)
                    {
                        if (oldMapCCIds.ContainsKey(suit.CC))
                        {
                            try
                            {
                                newRules.RulerSuits.Add(new RulerSuit(oldMapCCIds[suit.CC]));
                            }
                            catch (Exception ex)
                            {
                                Logger.LogHelper.LogErrMsg(Resource.添加规则失败忽略任务 + suit.CC, ex);
                            }
                        }
                    }
                    foreach (var link in oldRules.RulerLinks)
                    {
                        if (oldMapCCIds.ContainsKey(link.FromCC))
                        {
                            try
                            {
                                newRules.RulerLinks.Add(new RulerLink(oldMapCCIds[link.FromCC], oldMapCCIds[link.ToCC], link.Value));
                            }
                            catch (Exception ex)
                            {
                                Logger.LogHelper.LogErrMsg(Resource.添加规则失败忽略任务 + link.FromCC, ex);
                            }
                        }
                    }
                    foreach (var rule in oldRules.RulerSelects)
                    {
                        if (oldMapCCIds.ContainsKey(rule.CC))
                        {
                            try
                            {
                                var oldRule = oldRules.RulerSelects.First(s => s.CC == rule.CC);
                                oldRule.CC = oldMapCCIds[rule.CC];
                                newRules.RulerSelects.Add(oldRule);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogHelper.LogErrMsg(Resource.添加规则失败忽略任务 + rule.CC, ex);
                            }
                        }
                    }
                    newRules.SaveToWord(wordDoc);

                    // Locks the controls in the source row's range again.
                    WordHelper.SetLockContentControl(rowRange, true);
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex, Resource.复制表格行含有Tuple的情况发生错误);
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Copies the paragraphs holding the tuple control into a new paragraph after them and
        /// makes the copy visible. It maps the copied controls to the source's item mappings under
        /// a new tuple mapping, copies rules, and saves both rules and mapping. Errors are logged
        /// and rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
         private static void DuplicateTuplePara(Document wordDoc, XbrlMapping xbrlMapping, TupleMapping tupleMapping, ContentControl tupleContentControl, Dictionary<string, ContentControl> allContentControls, out TupleMapping newTupleMapping, out ContentControl newTupleCC)
        {
            using (new ProcessTimer(Logger.LogHelper, "复制Tuple块"))
            {
                try
                {
                    var originalTupleRange = tupleContentControl.Range;
                    originalTupleRange.Expand(WdUnits.wdParagraph);
                    WordHelper.SetLockContentControl(tupleContentControl, false);
                    // A new paragraph after the block's last paragraph receives the copy.
                    originalTupleRange.Paragraphs.Last.Range.InsertParagraphAfter();
                    var newTupleRange = originalTupleRange.Paragraphs.Last.Range.Next();
                    newTupleRange.FormattedText = originalTupleRange.FormattedText;
                    // The first control in the copy is taken as the new tuple control.
                    newTupleCC = newTupleRange.ContentControls[1];
                    WordHelper.ShowContentControl(newTupleCC, true);
                    newTupleMapping = xbrlMapping.AddTupleMapping(newTupleCC.ID, tupleMapping.EleName, tupleMapping.TupleId);
                    var oldMapCCIds = new Dictionary<string, string>();
                    oldMapCCIds.Add(tupleMapping.CCid, newTupleCC.ID);

                    var oldCCs = originalTupleRange.ContentControls;
                    var newCCs = newTupleRange.ContentControls;

                    // Old and new controls are paired by index, which relies on the copy holding
                    // the same controls in the same order as the source. Word collections are
                    // 1-based.
                    for (int i = 1; i <= newCCs.Count; i++)
                    {
                        var newCC = newCCs[i];
                        allContentControls[newCC.ID] = newCC;
                        var originItem = xbrlMapping.FindMappingByCC(oldCCs[i].ID) as ItemMapping;
                        if (originItem != null)
                        {
                            xbrlMapping.AddItemMapping(newCC.ID, originItem.EleName, originItem.ContextId, newTupleMapping.Id, originItem.Unit, originItem.Decimals);
                        }

                        try
                        {
                            oldMapCCIds.Add(oldCCs[i].ID, newCC.ID);

                        }
                        catch
                        {
                        }
                    }

                    // Both the source and the copy ranges are locked afterwards.
                    WordHelper.SetLockContentControl(originalTupleRange, true);
                    WordHelper.SetLockContentControl(newTupleRange, true);

                    var oldRules = new XbrlRule(wordDoc);
                    var newRules = new XbrlRule(wordDoc);
                    foreach (var option in oldRules.RulerOptions)
                    {
                        if (oldMapCCIds.ContainsKey(option.CC))
                        {
                            try
                            {
                                newRules.RulerOptions.Add(new RulerOption(oldMapCCIds[option.CC]));
                            }
                            catch (Exception ex)
                            {
                                Logger.LogHelper.LogErrMsg(Resource.添加规则失败忽略任务 + option.CC, ex);
                            }
                        }
                    }
                    foreach (var suit in oldRules.RulerSuits)
                    {
                        if (oldMapCCIds.ContainsKey(suit.CC))
                        {
                            try
                            {
                                newRules.RulerSuits.Add(new RulerSuit(oldMapCCIds[suit.CC]));
                            }
                            catch (Exception ex)
                            {
                                Logger.LogHelper.LogErrMsg(Resource.添加规则失败忽略任务 + suit.CC, ex);
                            }
                        }
                    }
                    foreach (var link in oldRules.RulerLinks)
                    {
                        if (oldMapCCIds.ContainsKey(link.FromCC))
                        {
                            try
                            {
                                newRules.RulerLinks.Add(new RulerLink(oldMapCCIds[link.FromCC], oldMapCCIds[link.ToCC], link.Value));
                            }
                            catch (Exception ex)
                            {
                                Logger.LogHelper.LogErrMsg(Resource.添加规则失败忽略任务 + link.FromCC, ex);
                            }
                        }
                    }
                    foreach (var rule in oldRules.RulerSelects)
                    {
                        if (oldMapCCIds.ContainsKey(rule.CC))
                        {
                            try
                            {
                                var oldRule = oldRules.RulerSelects.First(s => s.CC == rule.CC);
                                oldRule.CC = oldMapCCIds[rule.CC];
                                newRules.RulerSelects.Add(oldRule);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogHelper.LogErrMsg(Resource.添加规则失败忽略任务 + rule.CC, ex);
                            }
                        }
                    }
                    newRules.SaveToWord(wordDoc);

                    // Unlike DuplicateTupleRow, this method also saves the mapping.
                    xbrlMapping.SaveToWord(wordDoc);
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex, Resource.复制表格行含有Tuple的情况发生错误);
                    throw ex;
                }
            }
        }

        #endregion

        /// <summary>
        /// 使用word api，用xbrl的值覆盖文档中的值
        /// </summary>
        /// <param name="xbrlMapping"></param>
        /// <param name="allContentControls"></param>
        /// <param name="xbrlInstance"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetItemValueToWordDoc(XbrlMapping xbrlMapping, Dictionary<string, ContentControl> allContentControls, XbrlInstance xbrlInstance, bool keepExistingData = false)
        {
            // Writes top-level item values, meaning mappings without a tuple id. Items are matched
            // by element name and context id across all nesting levels of the instance, and the
            // first match is used.
            var allItems = GetAllItems(xbrlInstance);
            // The Document of the first control is used only to clear undo history; First()
            // requires at least one control in the dictionary.
            using (var applicationProxy = allContentControls.Values.First().Range.Document)
            {
                foreach (var mapping in xbrlMapping.ItemMappings)
                {
                    if (string.IsNullOrEmpty(mapping.TupleId))
                    {
                        ContentControl cc;
                        if (allContentControls.TryGetValue(mapping.CCid, out cc))
                        {
                            var item = allItems.FirstOrDefault(i => i.Name == mapping.EleName && i.ContextRefName == mapping.ContextId);
                            // In merge mode an item is written only when the control shows
                            // placeholder text, and nothing is cleared. In overwrite mode items
                            // are written, and controls without a matching item are cleared.
                            if (keepExistingData)
                            {

                                if (item != null)
                                {
                                    if (cc.ShowingPlaceholderText)
                                    {
                                        SetItemValue(item, cc, allContentControls, xbrlMapping);
                                    }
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
                            // Undo history is cleared after each mapped control.
                            applicationProxy.UndoClear();

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes item's value into contentControl according to the control type, unlocking the
        /// contents for the write and restoring the previous lock afterwards. When decimals are
        /// specified, the control's item mapping is first updated with them. Errors are logged and
        /// not rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetItemValue(Item item, ContentControl contentControl, Dictionary<string, ContentControl> allContentControls, XbrlMapping xbrlMapping)
        {
            try
            {
                var originalLock = contentControl.LockContents;
                contentControl.LockContents = false;
                var child = xbrlMapping.FindMappingByCC(contentControl.ID);
                // If the control has no mapping, this access throws, the outer catch logs it and
                // nothing is written.
                if (child.Type() == MappingType.Item && (item.DecimalsSpecified))
                    xbrlMapping.UpdateMappingById(child.Id, child.CCid, child.EleName, ((ItemMapping)child).ContextId, item.Decimals.ToString(), ((ItemMapping)child).TupleId);
                try
                {
                    var itemValue = item.Value;
                    var dc = DocumentContext.GetContext(contentControl.Range.Document);
                    if (contentControl.Type == WdContentControlType.wdContentControlRichText)
                    {
                        // Nested controls are unlocked, deleted and removed from the shared
                        // dictionary, so later lookups do not reach deleted proxies.
                        if (contentControl.Range.ContentControls.Count != 0)
                        {
                            foreach (var control in contentControl.Range.ContentControls)
                            {
                                WordHelper.UnlockContentControl((ContentControl)control);
                                var controlId = ((ContentControl)control).ID;
                                ((ContentControl)control).Delete();
                                if (allContentControls.ContainsKey(controlId)) allContentControls.Remove(controlId);
                            }
                        }
                        try
                        {
                            // The content is reset to a single paragraph mark before writing; a
                            // failure here is logged and writing continues.
                            contentControl.Range.Text = "\r";
                        }
                        catch (Exception ex)
                        {
                            Logger.LogHelper.LogErrMsg(ex, Resource.清理富文本CCaaaa + contentControl.ID);
                        }
                        //是文本
                        if (itemValue.StartsWith(Resource.HTML代码) || itemValue.StartsWith(Resource.HTML代码2))
                        {
                            // Values beginning with either HTML marker from the resources are
                            // saved to a temporary file and inserted from that file; other values
                            // are written as plain text.
                            contentControl.Range.InsertFile(GenerateHtmlFile(itemValue));
                            //解决上述区域会多一个换行符的问题
                            var pp = contentControl.Range.Paragraphs;
                            var par = pp[pp.Count];
                            var parRange = par.Range;
                            // The range is narrowed to the last character of the last paragraph;
                            // if that character is a paragraph mark, it is deleted.
                            parRange.SetRange(parRange.End - 1, parRange.End);
                            var parLst = parRange.Text;
                            if (parLst == "\r")
                            {
                                parRange.Delete();
                            }
                        }
                        else
                        {
                            //为文本时不会读取文件中的值,需要在这里判断,然后重新写入
                            contentControl.Range.Text = itemValue;
                        }
                    }
                    else if (contentControl.Type == WdContentControlType.wdContentControlComboBox)
                    {
                        var element = dc.XbrlTaxonomy.GetElement(item.Name);
                        // A combo box whose taxonomy element type name contains "boolean"
                        // (ignoring case) gets its first entry for "true" and its second for
                        // "false", compared case-insensitively; any other value leaves it
                        // unchanged. A combo box with an unknown element or another type gets the
                        // value formatted for display.
                        if (element != null && !(element.TypeName.Name.IndexOf("boolean", StringComparison.OrdinalIgnoreCase) < 0))
                        {
                            if (string.Equals(itemValue, "true", StringComparison.OrdinalIgnoreCase))
                            {
                                using (var range = contentControl.Range)
                                {
                                    using (var entries = contentControl.DropdownListEntries)
                                    {
                                        range.Text = entries[1].Text;
                                    }
                                }
                            }
                            else if (string.Equals(itemValue, "false", StringComparison.OrdinalIgnoreCase))
                            {
                                using (var range = contentControl.Range)
                                {
                                    using (var entries = contentControl.DropdownListEntries)
                                    {
                                        range.Text = entries[2].Text;
                                    }
                                }
                            }

                        }
                        else
                        {
                            using (var range = contentControl.Range)
                            {
                                range.Text = XbrlUtils.FormatFactValueToDisplay(item, dc.XbrlTaxonomy);
                            }
                        }
                    }
                    else if (contentControl.Type == WdContentControlType.wdContentControlDropdownList)
                    {
                        // The first entry whose text equals the value, ignoring case, is selected;
                        // with no match the selection stays unchanged.
                        using (var entries = contentControl.DropdownListEntries)
                        {
                            foreach (ContentControlListEntry entry in entries)
                            {
                                if (String.Equals(entry.Text, item.Value, StringComparison.OrdinalIgnoreCase))
                                {
                                    entry.Select();
                                    break;
                                }
                            }
                        }
                    }
                    else if (contentControl.Type == WdContentControlType.wdContentControlCheckBox)
                    {
                        bool checkedFlag;
                        // A paired checkbox, when present, is set to the opposite state. Example:
                        // "True" checks this box and unchecks its pair.
                        var pairCheckbox = CheckBoxHandler.GetPairedCheckbox(contentControl);
                        if (bool.TryParse(item.Value, out checkedFlag))
                        {
                            contentControl.Checked = checkedFlag;
                            if(pairCheckbox != null)
                                pairCheckbox.Checked = !checkedFlag;
                        }
                        else
                        {
                            // Values that bool.TryParse rejects, such as "1" or an empty string,
                            // leave both boxes unchecked.
                            contentControl.Checked = false;
                            if (pairCheckbox != null)
                                pairCheckbox.Checked = false;
                        }
                    }
                    else
                    {
                        using (var range = contentControl.Range)
                        {
                            range.Text = XbrlUtils.FormatFactValueToDisplay(item, dc.XbrlTaxonomy);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex, Resource.WordAPI写入控件值);
                }
                finally
                {
                    // Restores the lock the control had before, whether the write succeeded or
                    // not.
                    contentControl.LockContents = originalLock;
                }
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex, Resource.WordAPI写入控件值);
            }
        }

        /// <summary>
        /// Returns null for a null or empty body; otherwise writes the body to a new temporary file
        /// and returns its path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GenerateHtmlFile(string bodyStr)
        {
            if (string.IsNullOrEmpty(bodyStr))
                return null;
            var htmlFile = Path.GetTempFileName();
            // Written with the encoding named by Resource.GB2312.
            File.WriteAllText(htmlFile, bodyStr, Encoding.GetEncoding(Resource.GB2312));
            return htmlFile;
        }

        #endregion


        #endregion

        /// <summary>
        /// Plan produced by the Open XML pass and consumed by ResetTupleValueToWordDoc_OpenXml and
        /// UpdateOpenXmlChangingToWord.
        /// </summary>
        private class ChangedItems
        {
            /// <summary>
            /// Maps a control id to the item whose value it receives; a null value means the
            /// control is cleared.
            /// </summary>
            public Dictionary<string, Item> CCValueDic;

            /// <summary>
            /// Block changes in the order they were planned; they are replayed in the same order.
            /// </summary>
            public List<ChangedTupleBlockBase> ChangedTupleBlocks;
        }

        /// <summary>
        /// Base of the recorded block changes; CCId names the tuple control where the change is
        /// applied.
        /// </summary>
        private abstract class ChangedTupleBlockBase
        {
            public string CCId;
        }

        private class ChangingTupleRow : ChangedTupleBlockBase
        {
            /// <summary>
            /// The package's table node, already edited (rows cloned or removed); at replay its
            /// inner XML replaces the Word table.
            /// </summary>
            public DocumentFormat.OpenXml.Wordprocessing.Table ContainedTable;
        }

        /// <summary>
        /// At replay, the paragraph around the control is deleted.
        /// </summary>
        private class DeletingTupleBlock : ChangedTupleBlockBase
        {

        }

        private class AddingTupleBlocks : ChangedTupleBlockBase
        {
            /// <summary>
            /// Cloned sdt elements in document order, pasted after the control at replay.
            /// </summary>
            public List<DocumentFormat.OpenXml.Wordprocessing.SdtElement> AllTupleSdtElements;
        }
    }
}
