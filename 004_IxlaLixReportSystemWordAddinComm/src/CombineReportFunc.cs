/*
 * Merges filled-in content from a second Word report into the main report by pairing content
 * controls through their XBRL mappings. Combine opens the sub document hidden and picks a merge
 * path. One path is the automatic merge of all untupled items and then all tuple groups. The other
 * is a customized merge limited to presentation links whose report part the caller marked as not
 * using the main document. Both paths look up each mapping's content control through GetMappingCCs
 * and copy values with CombineCC, which records each copied pair in the static CombinedCC list.
 * UpdateDecimal then walks that list to carry decimals over, and Combine reports the count before
 * closing the sub document.
 */
using System;
using System.Collections.Generic;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using XBRLKernel;
using System.Windows;
using System.Linq;
using IxlaLix.ReportSystem.Common;
using System.IO;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class CombineReportFunc
    {
        /// <summary>
        /// Pairs of merged controls, main control first and sub control second, added by CombineCC.
        /// The list is static and shared across calls, and Combine replaces it at its start, so it
        /// only describes the current merge.
        /// </summary>
        private static List<ContentControl[]> CombinedCC;

        /// <summary>
        /// Returns true only when the merge, the decimal update and the message box complete; any
        /// exception is logged and the method returns false. A null or empty option list selects
        /// the automatic merge, and any other list selects the customized one.
        /// </summary>
        public static bool Combine(Document wordDoc,string subFilePath, List<bool> customizedCombineOptions)
        {
            CombinedCC = new List<ContentControl[]>();
            bool result = false;
            // The sub document is opened through the main document's application and hidden; the
            // finally block closes it without saving.
            Document subDocument = wordDoc.Application.Documents.Open(subFilePath);
            subDocument.ActiveWindow.Visible = false;

            try
            {
                // Both XbrlInfo instances are only constructed, never stored.
                new XbrlInfo(wordDoc);
                new XbrlInfo(subDocument);

                if (customizedCombineOptions == null || customizedCombineOptions.Count == 0)
                {
                    AutoCombine(wordDoc, subDocument);
                }
                else
                {
                    CustomizedCombine(wordDoc, subDocument, customizedCombineOptions);
                }

                // Must run after either merge path, because it reads the pairs those paths put
                // into CombinedCC.
                UpdateDecimal(wordDoc, subDocument);
               

                if (CombinedCC.Count > 0)
                {
                    MessageBox.Show("已合并" + CombinedCC.Count.ToString() + "项内容(灰色为已合并项)。", "提示");
                }
                else
                {
                    MessageBox.Show("未进行任何追加。", "提示");
                }
                // Set before the optional-parameter update, so an exception there is logged but
                // the method still returns true.
                result= true;

                DocumentContext context = DocumentContext.GetContext(wordDoc);
                // The update is skipped only when a context with a report config exists and its
                // code equals one of the two listed codes. A missing context or config still
                // triggers it.
                if (context == null
                    || context.ReportConfig == null
                    || (context.ReportConfig.Code != "020400c" && context.ReportConfig.Code != "0204h4"))
                    XbrlUtils.UpdateOptionalPara(wordDoc);
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex, "合并文件失败。");
            }
            finally
            {
                // Runs on every exit path, including after a logged failure.
                Clipboard.Clear();
                // Closed without saving, so the lock changes CombineCC makes on sub controls are
                // not kept.
                subDocument.Close(false);
                subDocument.Dispose();
                // Leaves the main document's window visible however the merge ended.
                if (!wordDoc.ActiveWindow.Visible)
                    wordDoc.ActiveWindow.Visible = true;


            }
            return result;
        }


        /// <summary>
        /// For each recorded pair, copies the sub mapping's Decimals onto the main mapping when
        /// they differ, keeping the main mapping's id, control id, element name, context and tuple
        /// id. A pair whose mapping is missing, is not an ItemMapping, or has null sub decimals
        /// with a non-null main value throws and is skipped silently. All changes are written to
        /// the main document once, after the loop.
        /// </summary>
        private static void UpdateDecimal(Document mainDocument, Document subDocument)
        {
            XbrlMapping mainXbrlMapping = new XbrlMapping(mainDocument);
            XbrlMapping subXbrlMapping = new XbrlMapping(subDocument);

            foreach (ContentControl[] CombinedCCs in CombinedCC)
            {
                try
                {
                    ItemMapping mainMapping = (ItemMapping)mainXbrlMapping.FindMappingByCC(CombinedCCs[0].ID);
                    ItemMapping subMapping = (ItemMapping)subXbrlMapping.FindMappingByCC(CombinedCCs[1].ID);

                    // Example: main Decimals 2 and sub -3 produce an update with "-3". Equal
                    // values, including both null, are left unchanged.
                    if (mainMapping.Decimals == subMapping.Decimals)
                        continue;

                    mainXbrlMapping.UpdateMappingById(mainMapping.Id, mainMapping.CCid, mainMapping.EleName,
                        mainMapping.ContextId, subMapping.Decimals.Value.ToString(), mainMapping.TupleId);
                }
                catch { }
            }

            mainXbrlMapping.SaveToWord(mainDocument);
        }

        /// <summary>
        /// Merges placeholder items outside tuples first, then tuple groups, over all mappings of
        /// both documents. The main document's undo stack is cleared afterwards.
        /// </summary>
        private static void AutoCombine(Document mainDocument, Document subDocument)
        {
            XbrlMapping mainXbrlMapping = new XbrlMapping(mainDocument);
            XbrlMapping subXbrlMapping = new XbrlMapping(subDocument);

            // Each dictionary maps a mapping to the first content control found for it in its own
            // document.
            Dictionary<Mapping, ContentControl> mainMappingDic = GetMappingCCs(mainDocument, mainXbrlMapping);
            Dictionary<Mapping, ContentControl> subMappingDic = GetMappingCCs(subDocument, subXbrlMapping);

            CombineUnTuppledCCs(mainXbrlMapping, subXbrlMapping, mainMappingDic, subMappingDic);
            CombineTuples(mainXbrlMapping, subXbrlMapping, mainMappingDic, subMappingDic);
            mainDocument.UndoClear();
        }

        /// <summary>
        /// 按指定区域合并
        /// </summary>
        /// <param name="mainDocument"></param>
        /// <param name="subDocument"></param>
        /// <param name="mainDocUse"></param>
        private static void CustomizedCombine(Document mainDocument, Document subDocument, List<bool> mainDocUse)
        {
            XbrlMapping mainXbrlMapping = new XbrlMapping(mainDocument);
            XbrlMapping subXbrlMapping = new XbrlMapping(subDocument);

            Dictionary<Mapping, ContentControl> mainMappingDic = GetMappingCCs(mainDocument, mainXbrlMapping);
            Dictionary<Mapping, ContentControl> subMappingDic = GetMappingCCs(subDocument, subXbrlMapping);

            Dictionary<string, List<ItemMapping>> mainItemMappingDicNoContext = mainXbrlMapping.GetItemMappingDictionary(false);
            Dictionary<string, List<ItemMapping>> subItemMappingDicNoContext = subXbrlMapping.GetItemMappingDictionary(false);
            Dictionary<string, List<ItemMapping>> mainItemMappingDicWithContext = mainXbrlMapping.GetItemMappingDictionary(true);
            Dictionary<string, List<ItemMapping>> subItemMappingDicWithContext = subXbrlMapping.GetItemMappingDictionary(true);

            DocumentContext context = DocumentContext.GetContext(mainDocument);
          
            // Links come from the main document's taxonomy in list order, so the loop index i is
            // the same key that GetLinkDic stores.
            List<PresentationLink> links = context.XbrlTaxonomy.Linkbase.PrsentationLinks;
            Dictionary<int, int> linkDic = GetLinkDic(context.ReportConfig.Parts, links);

            // Distinct element names of the main document's tuple mappings. A link arc pointing at
            // one of these names is merged as a tuple block.
            List<string> tupleMappingNames = new List<string>();
            foreach (var tm in mainXbrlMapping.TupleMappings)
            {
                tupleMappingNames.Add(tm.EleName);
            }
            tupleMappingNames = tupleMappingNames.Distinct().ToList();

            for (int i = 0; i < links.Count; i++)
            {
                PresentationLink link = links[i];

                bool mainDocUseThisLink = true;

                try
                {
                    mainDocUseThisLink = mainDocUse[linkDic[i]];
                }
                catch { }

                if (!mainDocUseThisLink)
                    CombineLinkCC(link, mainItemMappingDicNoContext, subItemMappingDicWithContext,
                        mainMappingDic, subMappingDic, tupleMappingNames, mainXbrlMapping,subXbrlMapping);
            }
            mainDocument.UndoClear();
        }


        /// <summary>
        /// 合并非元组内容
        /// </summary>
        /// <param name="mainXbrlMapping"></param>
        /// <param name="subXbrlMapping"></param>
        /// <param name="mainMappingDic"></param>
        /// <param name="subMappingDic"></param>
        private static void CombineUnTuppledCCs(XbrlMapping mainXbrlMapping, XbrlMapping subXbrlMapping, Dictionary<Mapping, ContentControl> mainMappingDic, 
            Dictionary<Mapping, ContentControl> subMappingDic)
        {
            Dictionary<string, List<ItemMapping>> subItemMappingDic = subXbrlMapping.GetItemMappingDictionary(true);

            foreach (ItemMapping mainMapping in mainXbrlMapping.ItemMappings)
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(mainMapping.TupleId))
                        continue;

                    // Only placeholders are filled, so a main control that already holds content
                    // is never overwritten in this path.
                    if (!mainMappingDic[mainMapping].ShowingPlaceholderText)
                        continue;

                    if (mainMappingDic[mainMapping].Range.ContentControls.Count > 0)
                        continue;

                    ItemMapping subToMerge = null;
                    // The lookup key is the element name followed directly by the context id, so
                    // the sub item must match on both.
                    foreach (ItemMapping sm in subItemMappingDic[mainMapping.EleName + mainMapping.ContextId])
                        if (!subMappingDic[sm].ShowingPlaceholderText)
                        {
                            subToMerge = sm;
                            break;
                        }

                    // No filled sub item exists for this element and context, so the main
                    // placeholder stays as it is.
                    if (subToMerge == null)
                        continue;

                    CombineCC(mainMappingDic[mainMapping], subMappingDic[subToMerge]);
                }
                catch
                {
                    LogHelperLocator.LogHelper.LogErrMsg(new Exception("合并过程中发生错误。elename:" + mainMapping.EleName +
                        "; mappingid:" + mainMapping.Id + "; ccid:" + mainMapping.CCid));
                    continue;
                }
            }
        }

        /// <summary>
        /// 合并元组内容
        /// </summary>
        /// <param name="mainXbrlMapping"></param>
        /// <param name="subXbrlMapping"></param>
        /// <param name="mainMappingDic"></param>
        /// <param name="subMappingDic"></param>
        private static void CombineTuples(XbrlMapping mainXbrlMapping, XbrlMapping subXbrlMapping, Dictionary<Mapping, ContentControl> mainMappingDic,
            Dictionary<Mapping, ContentControl> subMappingDic)
        {
            //找出tupledNames
            List<string> tupledNames=new List<string>();
            foreach (TupleMapping mainTuple in mainXbrlMapping.TupleMappings)
            {
                if(!tupledNames.Contains(mainTuple.EleName))
                {
                    tupledNames.Add(mainTuple.EleName);
                }
            }
           
            foreach (var mainTupleMappingsByName in mainXbrlMapping.TupleMappings.GroupBy(tm => tm.EleName))
            {
               
                try
                {
                    //找出主文档,子文档当前element的tupleMappings，
                    List<TupleMapping> mainCurrentMappings = mainTupleMappingsByName.ToList();
                    List<TupleMapping> subCurrentMappings = subXbrlMapping.FindTupleMappingsByEleName(mainTupleMappingsByName.Key, "");
                    //主文档已有内容的合并块不再合并
                    bool MergeBlockExists = false;
                    foreach (TupleMapping mainCurMapping in mainCurrentMappings)
                    {
                        foreach (ItemMapping mainItemInCurMapping in mainXbrlMapping.FindItemMappingByTupleId(mainCurMapping.Id))
                            if (!mainMappingDic[mainItemInCurMapping].ShowingPlaceholderText)//说明已合并块存在，什么也不做
                            {
                                MergeBlockExists = true;
                                break;
                            }
                        if (MergeBlockExists)
                            break;
                    }
                    if (MergeBlockExists)
                        continue;


                    //找出子件tupleMapping当前已合并的
                    List<TupleMapping> subCurrentMergedMappings = new List<TupleMapping>();
                    foreach (TupleMapping subCurMapping in subCurrentMappings)
                    {
                        bool subCurrentUsed = false;
                        foreach (ItemMapping subItemInCurMapping in subXbrlMapping.FindItemMappingByTupleId(subCurMapping.Id))
                            if (!subMappingDic[subItemInCurMapping].ShowingPlaceholderText)
                            {
                                subCurrentUsed = true;
                                break;
                            }
                        if (subCurrentUsed)
                            subCurrentMergedMappings.Add(subCurMapping);
                    }
                    // The sub document has no filled instance of this element, so the main tuples
                    // are left untouched rather than trimmed.
                    if (subCurrentMergedMappings.Count == 0)
                        continue;

                    //合并之
                    CombineTupleCCContext(mainTupleMappingsByName.Key, mainXbrlMapping, mainCurrentMappings, subCurrentMergedMappings, mainMappingDic, subMappingDic);
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "合并块元素出错。elename:{0}", mainTupleMappingsByName.Key);
                }
            }
        }

        /// <summary>
        /// Walks every content control of the document and resolves its id to a mapping. Controls
        /// without a mapping are ignored. When several controls resolve to the same mapping, only
        /// the first one met is kept.
        /// </summary>
        private static Dictionary<Mapping, ContentControl> GetMappingCCs(Document wordDoc, XbrlMapping xbrlMapping)
        {
            Dictionary<Mapping, ContentControl> result = new Dictionary<Mapping, ContentControl>();
            foreach (ContentControl cc in WordHelper.GetAllContentControls(wordDoc))
            {
                Mapping mapping = xbrlMapping.FindMappingByCC(cc.ID);
                if (mapping != null && !result.ContainsKey(mapping))
                    result.Add(mapping, cc);
            }
            return result;
        }

        /// <summary>
        /// Maps each presentation link index to the index of the report part whose links include
        /// one with the same Role. If a second part also has that role, Dictionary.Add throws, the
        /// first part's index is kept, and the conflict is only logged. Example: if link 3 appears
        /// in parts 1 and 4, the result holds 3 mapped to 1.
        /// </summary>
        private static Dictionary<int, int> GetLinkDic(List<Part> parts, List<PresentationLink> links)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();

            for (int i = 0; i < links.Count; i++)
            {
                PresentationLink link = links[i];
                for (int j = 0; j < parts.Count; j++)
                {
                    Part part = parts[j];
                    if (part.Links.FindAll(l => l.Role == link.Role).Count > 0)
                    {
                        try
                        {
                            result.Add(i, j);
                        }
                        catch
                        {
                            LogHelperLocator.LogHelper.LogErrMsg(new Exception("首个索引超过‘" + part.Index.ToString() +
                                "’的区域如果包含link‘" + link.Role + "’，可能会导致条件合并失败。"));
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Uses each arc's To value as an element key. Main items under that key that are outside a
        /// tuple, across all their contexts, are filled from the first filled sub item with the
        /// same element and context. Tuple elements of that name are merged as blocks. Main items
        /// are not checked for placeholder text here, so existing main content is replaced, but
        /// CombineCC still skips main controls that contain nested controls.
        /// </summary>
        private static void CombineLinkCC(PresentationLink link, Dictionary<string, List<ItemMapping>> mainItemMappingDicNoContext,
            Dictionary<string, List<ItemMapping>> subItemMappingDic, Dictionary<Mapping, ContentControl> mainMappingDic,
            Dictionary<Mapping, ContentControl> subMappingDic, List<string> tupleNames, XbrlMapping mainXbrlMapping,
            XbrlMapping subXbrlMapping)
        {
            foreach (PresentationArc presuArc in link.PresentationArcs)
            {
                string mark = presuArc.To;
                // The main no-context dictionary is keyed by element name alone, which is why the
                // arc target can be looked up directly.
                if (mainItemMappingDicNoContext.ContainsKey(mark))
                {
                    try
                    {
                        foreach (ItemMapping mainMapping in mainItemMappingDicNoContext[mark])
                        {
                            if (string.IsNullOrEmpty(mainMapping.TupleId))
                            {
                                //第一个符合条件的subMapping
                                ItemMapping subToMerge = null;
                                // The sub lookup still includes the context, so each main context
                                // is matched only to the same context in the sub document.
                                foreach (ItemMapping sm in subItemMappingDic[mainMapping.EleName + mainMapping.ContextId])
                                    if (!subMappingDic[sm].ShowingPlaceholderText)
                                    {
                                        subToMerge = sm;
                                        break;
                                    }
                                if (subToMerge != null)
                                {
                                    CombineCC(mainMappingDic[mainMapping], subMappingDic[subToMerge]);
                                }
                                
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg("合并过程中发生错误。elename:" + mark, ex);
                    }
                }

                // An arc can match both the item branch and the tuple branch, and each branch is
                // tried on its own.
                if (tupleNames.Contains(mark))
                {
                    try
                    {
                        //找出主文档,子文档当前element的tupleMappings，
                        List<TupleMapping> mainXbrlTupleMappings = mainXbrlMapping.FindTupleMappingsByEleName(mark, "");
                        // Unlike CombineTuples, main instances that already hold content do not
                        // stop the merge here.
                        List<TupleMapping> subXbrlTupleMappings = subXbrlMapping.FindTupleMappingsByEleName(mark, "");

                        //找出子件tupleMapping当前已合并的,基本上就1张
                        //只找出有数据的子文档表（一张或多张）
                        List<TupleMapping> subCurrentMergedMappings = new List<TupleMapping>();
                        foreach (TupleMapping subCurMapping in subXbrlTupleMappings)
                        {
                            bool subCurrentUsed = false;
                            foreach (ItemMapping subItemInCurMapping in subXbrlMapping.FindItemMappingByTupleId(subCurMapping.Id))
                                if (!subMappingDic[subItemInCurMapping].ShowingPlaceholderText)
                                {
                                    subCurrentUsed = true;
                                    break;
                                }
                            if (subCurrentUsed)
                                subCurrentMergedMappings.Add(subCurMapping);
                        }
                        // The continue only moves on to the next arc, since the tuple branch is
                        // the last step of the loop body.
                        if (subCurrentMergedMappings.Count == 0)
                            continue;

                        //合并之
                        CombineTupleCCContext(mark, mainXbrlMapping, mainXbrlTupleMappings, subCurrentMergedMappings, mainMappingDic, subMappingDic);
                    }
                    catch (Exception ex)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg("合并块元素时出现异常。elename:" + mark, ex);
                        continue;
                    }
                }

            }
        }

        /// <summary>
        /// 合并表格或段落
        /// </summary>
        /// <param name="tupleName"></param>
        /// <param name="mainXbrlMapping"></param>
        /// <param name="mainTupleMappings"></param>
        /// <param name="subTupleMappings"></param>
        /// <param name="mainMappingDic"></param>
        /// <param name="subMappingDic"></param>
        private static void CombineTupleCCContext(string tupleName, XbrlMapping mainXbrlMapping,
            List<TupleMapping> mainTupleMappings, List<TupleMapping> subTupleMappings,
            Dictionary<Mapping, ContentControl> mainMappingDic, Dictionary<Mapping, ContentControl> subMappingDic)
        {
            //合并块的相应表（行）减少到1张（行）
            while (mainTupleMappings.Count > 1)
            {
                // Index 1 is always deleted and removed, so the list shrinks until only index 0
                // remains.
                TupleMapping mapping = mainTupleMappings[1];
                if (mainMappingDic[mapping].Range.Tables.Count == 1 && WordHelper.IsWholeRowSelected(mainMappingDic[mapping].Range))
                    TupleUtils.DeleteTupleRow(mainMappingDic[mapping]);
                else
                    TupleUtils.DeleteTuplePara(mainMappingDic[mapping]);
                mainTupleMappings.RemoveAt(1);
            }

            //主文档合并块的相应表格（1张）
            TupleMapping mainToCopy = mainTupleMappings[0];


            // One main instance already exists, so the loops below make dupTimes - 1 copies.
            int dupTimes = subTupleMappings.Count;

            //收藏table框和subtable框
            Dictionary<Range, List<ContentControl>> mainTables = new Dictionary<Range, List<ContentControl>>();
            Dictionary<int, List<ContentControl>> subTables = new Dictionary<int, List<ContentControl>>();

            // The same test as the deletion above decides whether this is a row tuple or a
            // paragraph tuple.
            if (mainMappingDic[mainToCopy].Range.Tables.Count == 1 && WordHelper.IsWholeRowSelected(mainMappingDic[mainToCopy].Range))//是表格行
            {
                Range mainTuple = mainMappingDic[mainToCopy].Range;
                mainTables.Add(mainTuple, mainTuple.ContentControls.ToList());
                try
                {
                    // ContentControls is indexed from 1 in Word. The catch handles a sub tuple
                    // with no nested first control by falling back to the tuple's own controls.
                    subTables.Add(subMappingDic[subTupleMappings[0]].Range.Start, subMappingDic[subTupleMappings[0]].Range.ContentControls[1].Range.ContentControls.ToList());//逻辑隶属关于tuple的表只可能有两层
                }
                catch
                {
                    subTables.Add(subMappingDic[subTupleMappings[0]].Range.Start, subMappingDic[subTupleMappings[0]].Range.ContentControls.ToList());//这是因为有的没有包含在parentcontrol的下一层
                }

                //除去加入的那个表框,复制添加完毕
                while (dupTimes > 1)
                {
                    //主文档的表框--合并块
                    Range toCopy = TupleUtils.DuplicateTupleRow(mainMappingDic[mainToCopy], TupleUtils.DuplicateBlockPosition.Below);
                    try
                    {
                        // The same fallback applies to each new main copy: its controls are taken
                        // from the first nested control when there is one.
                        mainTables.Add(toCopy, toCopy.ContentControls[1].Range.ContentControls.ToList());
                    }
                    catch
                    {
                        mainTables.Add(toCopy, toCopy.ContentControls.ToList());//这是因为有的没有包含在parentcontrol的下一层
                    }
                    //子文档的表
                    subTables.Add(subMappingDic[subTupleMappings[subTupleMappings.Count - dupTimes + 1]].Range.Start, subMappingDic[subTupleMappings[subTupleMappings.Count - dupTimes + 1]].Range.ContentControls.ToList());
                    dupTimes--;
                }
            }
            else//不是表格行
            {
                Range mainTuple = mainMappingDic[mainToCopy].Range;
                mainTables.Add(mainTuple, mainTuple.ContentControls.ToList());//加入相同的文字段落
                subTables.Add(subMappingDic[subTupleMappings[0]].Range.Start, subMappingDic[subTupleMappings[0]].Range.ContentControls.ToList());//加入合并块的那个文字段落框table
                //主文档的表格--合并块

                //除去加入的那个文字段落框table,复制添加完毕
                while (dupTimes > 1)
                {
                    Range toCopy = TupleUtils.DuplicateTuplePara(mainMappingDic[mainToCopy], TupleUtils.DuplicateBlockPosition.Below);
                    //主文档的段落
                    mainTables.Add(toCopy, toCopy.ContentControls[1].Range.ContentControls.ToList());
                    subTables.Add(subMappingDic[subTupleMappings[subTupleMappings.Count - dupTimes + 1]].Range.Start, subMappingDic[subTupleMappings[subTupleMappings.Count - dupTimes + 1]].Range.ContentControls.ToList());
                    //子文档的段落
                    dupTimes--;
                }
            }

            //合并单元格内容（可能内容大）
            var mini = subTables.OrderBy(s => s.Key).Select(s => s.Value).ToList();//找出子文档当前element的tupleMappings中主题内容所在的cc,
            var mcol = mainTables.OrderBy(s => s.Key.Start).Select(s => s.Value).ToList();//找出主文档主题内容所在的cc,
                                                                                           //单元格合并
            for (int k = 0; k < mcol.Count; k++)
            {
                List<ContentControl> mainList = mcol[k];
                List<ContentControl> subList = mini[k];

                for (int i = 0; i < mainList.Count; i++)
                {
                    CombineCC(mainList[i], subList[i]);//单元格合并
                }
            }
        }

        /// <summary>
        /// Copies one sub control's content into one main control and records the pair in
        /// CombinedCC. It does nothing when the main control contains nested controls or the sub
        /// control still shows its placeholder. Any failure is swallowed and the pair is not
        /// recorded. The main control's lock is restored only if unlocking it succeeded.
        /// </summary>
        private static void CombineCC(ContentControl mainCC, ContentControl subCC)//合并单元格
        {
            Dictionary<string, ContentControlLockInfo> lockInfos = null;
            try
            {
                if (mainCC.Range.ContentControls.Count > 0)
                    return;
                if (subCC.ShowingPlaceholderText)
                    return;

                // Only the main control's lock state is saved and restored. The sub control stays
                // unlocked, which matters little because the sub document is closed without
                // saving.
                lockInfos = WordHelper.UnlockContentControl(mainCC);
                WordHelper.UnlockContentControl(subCC);

                if (mainCC.Type == WdContentControlType.wdContentControlDropdownList)//合并下拉列表
                {
                    string rangeText = subCC.Range.Text;
                    // First throws when no list entry has exactly the sub control's text, so the
                    // pair is not recorded.
                    mainCC.DropdownListEntries.First(entry => entry.Text == rangeText).Select();
                }
                else if (mainCC.Type == WdContentControlType.wdContentControlRichText)//富文本合并
                {
                    //先复制子文档的cc文字
                    try
                    {
                        //range.ExportFragment在ms中不起效果，在wps中起效果
                        string copyedFrg = Path.GetTempFileName();
                        subCC.Range.ExportFragment(copyedFrg, WdSaveFormat.wdFormatFilteredHTML);//先到临时文件
                        mainCC.Range.Delete();//删除main的相应cc
                        mainCC.Range.InsertFile(copyedFrg);//插入临时文件
                        // The last paragraph of the inserted content is narrowed to its final
                        // character, and that character is deleted when the range reads as empty
                        // text.
                        Range mainInsertedP = mainCC.Range.Paragraphs.Last.Range;
                        mainInsertedP.SetRange(mainInsertedP.End - 1, mainInsertedP.End);
                        if (mainInsertedP.Text == "")
                        {
                            mainInsertedP.Delete();
                        }
                    }
                    catch
                    {
                        mainCC.Range.Text = subCC.Range.Text;
                    }

                }
                else
                    mainCC.Range.Text = subCC.Range.Text;

                // Recorded only after a successful copy, so the count in Combine and the decimal
                // update cover only controls that were actually filled.
                CombinedCC.Add(new ContentControl[] { mainCC, subCC });
            }
            catch
            { }
            finally
            {
                if (lockInfos != null)
                    WordHelper.RestoreContentControlLock(mainCC, lockInfos);
            }
        }

    }
}
