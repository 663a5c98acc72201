/*
 * Copies filled-in content from a second Word document, opened hidden in the same Word instance,
 * into the matching content controls of the main document, pairing controls through each
 * document's XBRL mappings. Combine opens the sub file and runs either AutoCombine, which covers
 * every non-tuple item and then every tuple group, or CustomizedCombine, which covers only the
 * presentation links whose report part is not marked to keep the main document's content. Every
 * copy goes through CombineCC, which records the copied (main, sub) pair in the static CombinedCC
 * list; UpdateDecimal then reads that list to copy Decimals values, and Combine uses its count in
 * the final message. Tuples go through CombineTupleCCContext, which cuts the main tuple down to
 * one instance, duplicates it once per filled sub instance and pairs the controls by document
 * position. Combine resets the static list at its start, so a second call made before the first
 * finishes would discard the pairs the first is still collecting.
 */
using WordApi = NetOffice.WordApi;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using IxlaLix.ReportSystem.WordManager.BusinessLogic;
using System.Runtime.CompilerServices;
using PRILATO.Common;
using Logger = PRILATO.Common.Utils.Logger;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    class CombineReportFunc
    {
        /// <summary>
        /// Each element is a two-item array: index 0 is the main-document control and index 1 is
        /// the sub-document control it was filled from. CombineCC appends an element only after a
        /// copy succeeds, and UpdateDecimal reads both indexes.
        /// </summary>
        static List<WordApi.ContentControl[]> CombinedCC;
        
        /// <summary>
        /// Returns true once combining, the decimal update and the message have all completed, and
        /// false if any of these throws, because the catch only logs. A null or empty option list
        /// selects the automatic mode. Otherwise each entry belongs to the report part with the
        /// same index. The finally block always clears the clipboard, closes the sub file and makes
        /// the main window visible again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Combine(WordApi.Document wordDoc, string subFilePath, List<bool> customizedCombineOptions)
        {
            // A new list for each call keeps the message count and UpdateDecimal limited to pairs
            // copied during this call.
            CombinedCC = new List<WordApi.ContentControl[]>();
            bool indicator = false;
            WordApi.Application app = wordDoc.Application;
            // The sub file opens in the same Word application as the main document, and its window
            // is hidden so only the main document is shown while content is copied.
            WordApi.Document subFile = app.Documents.Open(subFilePath);
            subFile.ActiveWindow.Visible = false;

            try
            {
                XbrlInfo mainXbrlInfo = new XbrlInfo(wordDoc);
                XbrlInfo subXbrlInfo = new XbrlInfo(subFile);

                // An empty option list counts the same as null, so a caller that wants to skip
                // every part has to pass at least one entry.
                if (customizedCombineOptions == null || customizedCombineOptions.Count == 0)
                    AutoCombine(wordDoc, subFile);
                else
                    CustomizedCombine(wordDoc, subFile, customizedCombineOptions);

                // This step must run after combining, because it only visits pairs that CombineCC
                // added to CombinedCC.
                UpdateDecimal(wordDoc, subFile);

                // CombinedCC.Count is the number of control pairs that CombineCC actually filled.
                // Both branches only show information, and neither one reads the user's answer.
                if (CombinedCC.Count > 0) MessageBox.Show("合并成功，合并表格数量:" + CombinedCC.Count.ToString() + @"个。" + @"是否要写指标数据到配置表中？", "合并完成");
                else MessageBox.Show("合并成功，无需合并表格。" + @"是否要写指标数据到配置表中？", "合并完成");


                // The flag is set before the report-code check, so the early return below also
                // reports success.
                indicator = true;

                DocumentContext dc = DocumentContext.GetContext(wordDoc);
                // For the two report codes compared here, UpdateOptionalPara is skipped. The
                // finally block still runs before the method returns.
                if (dc != null && dc.ReportConfig != null && (dc.ReportConfig.Code == "现金流量表" || dc.ReportConfig.Code == "年度利润表"))
                    return indicator;
                else
                    XbrlUtils0.UpdateOptionalPara(wordDoc);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so indicator stays false and the finally
                // block still closes the sub file.
                Logger.LogHelper.LogErrMsg(ex, "合并时发生错误，原因可能为：\n并表子文件未保存或部分合并内容可能为空白，请您在合并后检查。\n▪ 跨表合并要求选中需要合并的完整内容；\n▪ 部分文本框内容不能合并；\n");
            }

            finally
            {
                //clear clipboard 后合并的内存释放比较成功
                Clipboard.Clear();
                // Changes are discarded because CombineCC unlocks the sub file's controls, and
                // those edits must not be saved into the source file.
                subFile.Close(false);
                subFile.Dispose();
                // The main window is shown again if it was hidden while the sub file was open.
                if (!wordDoc.ActiveWindow.Visible) wordDoc.ActiveWindow.Visible = true;
            }

            return indicator;
        }

        /// <summary>
        /// For each combined pair, looks up the ItemMapping of each control by its ID and, when the
        /// Decimals values differ, rewrites the main mapping with the sub's Decimals while keeping
        /// every other field. Example: main Decimals 2 and sub Decimals -3 rewrite the main mapping
        /// with "-3". A failed cast, a missing mapping or a null sub value throws, and the catch
        /// skips just that pair. The mappings are built fresh here, so they reflect the document
        /// after combining.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateDecimal(WordApi.Document mainDocument, WordApi.Document subDocument)
        {
            XbrlMapping mainXbrlMapping = new XbrlMapping(mainDocument);
            XbrlMapping subXbrlMapping = new XbrlMapping(subDocument);

            foreach (WordApi.ContentControl[] ccs in CombinedCC)
            {
                try
                {
                    ItemMapping mainMapping = (ItemMapping)mainXbrlMapping.FindMappingByCC(ccs[0].ID);
                    ItemMapping subMapping = (ItemMapping)subXbrlMapping.FindMappingByCC(ccs[1].ID);

                    if (mainMapping.Decimals == subMapping.Decimals) 
                        continue;
                    else
                    {
                        mainXbrlMapping.UpdateMappingById(mainMapping.Id, mainMapping.CCid, mainMapping.EleName, mainMapping.ContextId, subMapping.Decimals.Value.ToString(), mainMapping.TupleId);
                        continue;
                    }
                }
                catch {
                    continue;
                }
            }
                        
            // The main mapping is written back to the document once, after the loop, even when no
            // pair changed it.
            mainXbrlMapping.SaveToWord(mainDocument);
        }

        /// <summary>
        /// Combines without regard to report parts. Non-tuple items go first and tuple groups
        /// second, and the undo history is cleared at the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AutoCombine(WordApi.Document mainDocument, WordApi.Document subDocument)
        {
            XbrlMapping mainXbrlMapping = new XbrlMapping(mainDocument);
            XbrlMapping subXbrlMapping = new XbrlMapping(subDocument);
            // Each mapping is linked to one control in its own document. These lookups are shared
            // by both combine steps, so both see the same control for a given mapping.
            Dictionary<Mapping, WordApi.ContentControl> mainMappingDic = GetMappingCCs(mainDocument, mainXbrlMapping);
            Dictionary<Mapping, WordApi.ContentControl> subMappingDic = GetMappingCCs(subDocument, subXbrlMapping);

            //合并非元组
            CombineUnTuppledCCs(mainXbrlMapping, subXbrlMapping, mainMappingDic, subMappingDic);

            //合并元组
            CombineTuples(mainXbrlMapping, subXbrlMapping, mainMappingDic, subMappingDic);

            //清除undo，防止事务回退浪费内存
            mainDocument.UndoClear();
        }

        /// <summary>
        /// mainDocUse is indexed by report part. A true entry keeps the main document's content for
        /// every presentation link of that part, so only links whose part maps to false are
        /// combined. The main dictionary built with false is looked up by an arc's To value, and
        /// the sub dictionary built with true is looked up by EleName followed by ContextId.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CustomizedCombine(WordApi.Document mainDocument, WordApi.Document subDocument, List<bool> mainDocUse)
        {
            XbrlMapping mainXbrlMapping = new XbrlMapping(mainDocument);
            XbrlMapping subXbrlMapping = new XbrlMapping(subDocument);
            Dictionary<Mapping, WordApi.ContentControl> mainMappingDic = GetMappingCCs(mainDocument, mainXbrlMapping);
            Dictionary<Mapping, WordApi.ContentControl> subMappingDic = GetMappingCCs(subDocument, subXbrlMapping);
            Dictionary<string, List<ItemMapping>> mainItemMappingDicNoContext = mainXbrlMapping.GetItemMappingDictionary(false);
            Dictionary<string, List<ItemMapping>> subItemMappingDic = subXbrlMapping.GetItemMappingDictionary(false);
            Dictionary<string, List<ItemMapping>> mainItemMappingDicNoUrl = mainXbrlMapping.GetItemMappingDictionary(true);
            Dictionary<string, List<ItemMapping>> subItemMappingDicNoUrl = subXbrlMapping.GetItemMappingDictionary(true);
            

            DocumentContext dc = DocumentContext.GetContext(mainDocument);
            XBRLKernel.XbrlTaxonomy xbrlTaxonomy = dc.XbrlTaxonomy;
            List<XBRLKernel.PresentationLink> links = xbrlTaxonomy.Linkbase.PrsentationLinks;
            List<PRILATO.Common.Part> parts = dc.ReportConfig.Parts;
            // Maps each presentation-link index to the index of the report part that contains a
            // link with the same Role.
            Dictionary<int, int> linkToReportPartDic = GetLinkDic(parts, links);

            List<string> tupleNames = new List<string>();
            foreach (TupleMapping tm in mainXbrlMapping.TupleMappings)
            {
                tupleNames.Add(tm.EleName);
            }
            // A tuple element used by several instances appears only once, so CombineLinkCC
            // handles each tuple element as a whole.
            tupleNames = tupleNames.Distinct().ToList();

            //按报表列举表内的节点
            for (int curLinkIndex = 0; curLinkIndex < links.Count; curLinkIndex++)
            {
                XBRLKernel.PresentationLink link = links[curLinkIndex];
                // Defaults to true, so a link with no matching part, or whose part index is beyond
                // mainDocUse, throws on lookup and is skipped. Example: with mainDocUse [true,
                // false], a link mapped to part 1 is combined, while a link mapped to part 0, or
                // to no part, is left alone.
                bool mainDocused = true;
                try
                {
                    mainDocused = mainDocUse[linkToReportPartDic[curLinkIndex]];
                }
                catch { }

                if (mainDocused)
                    continue;

                // Links are processed one at a time in taxonomy order, so combining follows each
                // report's presentation order.
                CombineLinkCC(link, mainItemMappingDicNoContext, subItemMappingDicNoUrl, mainMappingDic, subMappingDic, tupleNames, mainXbrlMapping, subXbrlMapping);

            }

            //清除undo，防止事务回退浪费内存
            mainDocument.UndoClear();
        }

        
        /// <summary>
        /// For each main item outside any tuple whose control still shows its placeholder and
        /// contains no nested controls, finds a filled sub item with the same element name and
        /// context and copies it. A missing dictionary key, or any other exception, is logged with
        /// the item's name, node ID and control ID, and the loop continues with the next item.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CombineUnTuppledCCs(XbrlMapping mainXbrlMapping, XbrlMapping subXbrlMapping, Dictionary<Mapping, WordApi.ContentControl> mainMappingDic, Dictionary<Mapping, WordApi.ContentControl> subMappingDic)
        {
            Dictionary<string, List<ItemMapping>> subItemMappingDicNoUrl = subXbrlMapping.GetItemMappingDictionary(true);
           
            foreach (ItemMapping mainMapping in mainXbrlMapping.ItemMappings)
            { 
                //严格按顺序
                try
                {
                    //不合并元组项
                    if (!string.IsNullOrWhiteSpace(mainMapping.TupleId)) continue;
                    //防止重复：非元组项目如果在多处重复使用，加载taxonomy时得到的ItemMapping会重复，比如与货币Usage相关的元素。这类元素只要被合并过一次，mainMappingDic[mainMapping]就可能返回错误结果
                    if (!mainMappingDic[mainMapping].ShowingPlaceholderText) continue;
                    // Controls that contain nested controls are containers, and CombineCC refuses
                    // them as well.
                    if (mainMappingDic[mainMapping].Range.ContentControls.Count > 0) continue;

                    // The first candidate whose control shows real content wins. If several sub
                    // controls share the element and context, later ones are never used here.
                    ItemMapping subMapping = null;
                    //防止不同contextread相同
                    foreach (ItemMapping tm in subItemMappingDicNoUrl[mainMapping.EleName + mainMapping.ContextId])
                        if (!subMappingDic[tm].ShowingPlaceholderText) { subMapping = tm; break; }
                    // When every candidate is empty, the main control keeps its placeholder.
                    if (subMapping == null) continue;

                    CombineCC(mainMappingDic[mainMapping], subMappingDic[subMapping]);
                }
                catch
                {
                    Logger.LogHelper.LogErrMsg(new Exception("并表项目名称：" + mainMapping.EleName +
                                                              "  \n并表xbrl节点id:" + mainMapping.Id +
                                                              "  \n并表控件id:" + mainMapping.CCid));
                }
            }
        }

        /// <summary>
        /// Handles each tuple element name as a group. A group is left untouched if any item in any
        /// main instance already has content, so the main tuple is either kept whole or rebuilt
        /// entirely from the sub document. Sub instances in which every item is empty are dropped.
        /// Exceptions are logged per group with its name, so one failing group does not stop the
        /// others.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CombineTuples(XbrlMapping mainXbrlMapping, XbrlMapping subXbrlMapping, Dictionary<Mapping, WordApi.ContentControl> mainMappingDic, Dictionary<Mapping, WordApi.ContentControl> subMappingDic)
        {
            List<string> tupleNames = new List<string>();
            
            foreach (TupleMapping tm in mainXbrlMapping.TupleMappings)
            {
                if (!tupleNames.Contains(tm.EleName))
                    tupleNames.Add(tm.EleName);
            }
            var tupledByName = mainXbrlMapping.TupleMappings.GroupBy(tm => tm.EleName);

            foreach (var eleT in tupledByName)
            {
                try
                {
                    List<TupleMapping> mainTupleMappingsWithNull = eleT.ToList();
                    // Both lists are matched only by element name. Main instances come from the
                    // grouping, and sub instances come from this lookup.
                    List<TupleMapping> subTupleMappingsWithNull = subXbrlMapping.FindTupleMappingsByEleName(eleT.Key, "");

                    // Once one filled main item is found, both loops stop early.
                    bool skip = false;
                    //如果保留其中任何一个元组节点，则跳过此元组
                    foreach (TupleMapping tm in mainTupleMappingsWithNull)
                    {
                        foreach (ItemMapping im in mainXbrlMapping.FindItemMappingByTupleId(tm.Id))
                        {
                            if (!mainMappingDic[im].ShowingPlaceholderText)
                            {
                                skip = true;
                                break;
                            }
                        }
                        if (skip)
                            break;
                    }
                    if (skip)
                        continue;

                    // Only sub instances with at least one filled item are kept, so the main tuple
                    // is duplicated once for each of these and not for empty ones.
                    List<TupleMapping> subTupleMappings = new List<TupleMapping>();
                    //筛选subTupleMappingsWithNull中确定并表的tuplemappings
                    foreach (TupleMapping tm in subTupleMappingsWithNull)
                    {
                        bool mayCome = false;
                        foreach (ItemMapping im in subXbrlMapping.FindItemMappingByTupleId(tm.Id))
                        {
                            if (!subMappingDic[im].ShowingPlaceholderText)
                            {
                                mayCome = true;
                                break;
                            }
                        }
                        //如果不是空的，就可能要用来并表
                        if (mayCome) subTupleMappings.Add(tm);                        
                    }
                    //如果没有内容要并，则跳过此元组
                    if (subTupleMappings.Count == 0)
                        continue;


                    // The main list passed here is changed in place, since CombineTupleCCContext
                    // removes every instance but the first.
                    CombineTupleCCContext(eleT.Key, mainXbrlMapping, mainTupleMappingsWithNull, subTupleMappings, mainMappingDic, subMappingDic);
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex, "并表元组:{0}", eleT.Key);
                }
            }
        }

        /// <summary>
        /// Walks every content control in the document and keeps the first control found for each
        /// mapping. Controls without a mapping are ignored, and later controls that resolve to an
        /// already stored mapping are dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<Mapping, WordApi.ContentControl> GetMappingCCs(WordApi.Document wordDoc, XbrlMapping xbrlMapping)
        {
            Dictionary<Mapping, WordApi.ContentControl> mappingCCDictionary = new Dictionary<Mapping, WordApi.ContentControl>();

            foreach (WordApi.ContentControl cc in wordDoc.GetAllContentControls())
            {
                Mapping mapping = xbrlMapping.FindMappingByCC(cc.ID);
                if (mapping != null && !mappingCCDictionary.ContainsKey(mapping))
                {
                    mappingCCDictionary.Add(mapping, cc);
                }
            }
            return mappingCCDictionary;
        }

        /// <summary>
        /// Finds, for each link index, the part whose links share its Role. If a second part also
        /// matches, Add throws and the conflict is logged, so the first matching part is kept.
        /// Example: if link 0's role appears in parts 1 and 3, the result is {0: 1} and part 3 is
        /// logged. Links that match no part get no entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<int, int> GetLinkDic(List<PRILATO.Common.Part> parts, List<XBRLKernel.PresentationLink> links)
        {
            Dictionary<int, int> linkToReportPartDic = new Dictionary<int, int>();

            for (int linkIndex = 0; linkIndex < links.Count; linkIndex++)
            {
                XBRLKernel.PresentationLink link = links[linkIndex];

                for (int partIndex = 0; partIndex < parts.Count; partIndex++)
                {
                    PRILATO.Common.Part part = parts[partIndex];
                    if (part.Links.FindAll(l => l.Role == link.Role).Count > 0)
                    {
                        try
                        {
                            linkToReportPartDic.Add(linkIndex, partIndex);
                        }
                        catch
                        {
                            Logger.LogHelper.LogErrMsg(new Exception("发现重复报表节点：" + part.Index.ToString() + "  " + link.Role));
                            continue;
                        }
                    }
                }
            }

            return linkToReportPartDic;
        }

        /// <summary>
        /// Walks the link's arcs in presentation order. A non-tuple item copies the first filled
        /// sub control with the same element and context. Unlike CombineUnTuppledCCs, it does not
        /// require the main control to still show its placeholder, so CombineCC overwrites existing
        /// main values. A tuple name rebuilds that tuple from its filled sub instances without
        /// checking the main content.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CombineLinkCC(XBRLKernel.PresentationLink link, Dictionary<string, List<ItemMapping>> mainItemMappingDicNoContext, Dictionary<string, List<ItemMapping>> subItemMappingDic, Dictionary<Mapping, WordApi.ContentControl> mainMappingDic, Dictionary<Mapping, WordApi.ContentControl> subMappingDic, List<string> tupleNames, XbrlMapping mainXbrlMapping, XbrlMapping subXbrlMapping)
        {
            //按表内节点顺序遍历
            foreach (XBRLKernel.PresentationArc pa in link.PresentationArcs)
            {
                string arcTo = pa.To;
                if (mainItemMappingDicNoContext.ContainsKey(arcTo))
                {
                    // One try covers every mapping of this arc, so a missing key stops the
                    // remaining mappings of the same arc, while later arcs still run.
                    try
                    {
                        List<ItemMapping> mainItemMappings = mainItemMappingDicNoContext[arcTo];
                        foreach (ItemMapping mainMapping in mainItemMappings)
                        {
                            //过滤掉元组项目
                            if (!string.IsNullOrEmpty(mainMapping.TupleId)) continue;

                            ItemMapping subMapping = null;
                            foreach (ItemMapping tm in subItemMappingDic[mainMapping.EleName + mainMapping.ContextId])
                                if (!subMappingDic[tm].ShowingPlaceholderText) { subMapping = tm; break; }
                            if (subMapping == null) continue;

                            CombineCC(mainMappingDic[mainMapping], subMappingDic[subMapping]);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg("并表项目名称：" + arcTo, ex);
                    }

                }

                // An arc target can be both an item key and a tuple name, in which case both
                // branches run for the same arc.
                if (tupleNames.Contains(arcTo))
                {
                    try
                    {
                        List<TupleMapping> mainTupleMappingsWithNull = mainXbrlMapping.FindTupleMappingsByEleName(arcTo, "");
                        List<TupleMapping> subTupleMappingsWithNull = subXbrlMapping.FindTupleMappingsByEleName(arcTo, "");
                        List<TupleMapping> subTupleMappings = new List<TupleMapping>();
                        //筛选subTupleMappingsWithNull中确定并表的tuplemappings
                        foreach (TupleMapping tm in subTupleMappingsWithNull)
                        {
                            bool mayCome = false;
                            foreach (ItemMapping im in subXbrlMapping.FindItemMappingByTupleId(tm.Id))
                            {
                                if (!subMappingDic[im].ShowingPlaceholderText)
                                {
                                    mayCome = true;
                                    break;
                                }
                            }
                            //如果不是空的，就可能要用来并表
                            if (mayCome) subTupleMappings.Add(tm);
                        }
                        //如果没有内容要并，则跳过此元组
                        if (subTupleMappings.Count == 0)
                            continue;

                        // Every main instance of the tuple is looked up again here, with no check
                        // for main content.
                        CombineTupleCCContext(arcTo, mainXbrlMapping, mainTupleMappingsWithNull, subTupleMappings, mainMappingDic, subMappingDic);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg("并表合并元组过程错误，表名：" + arcTo, ex);
                    }
                }
            }
        }

        /// <summary>
        /// The caller must pass at least one main and one sub instance. Main instances after the
        /// first are deleted, either as table rows when the control sits in one table and covers
        /// whole rows, or as paragraphs otherwise. The first instance is then copied below itself
        /// until there is one main block per sub instance. Blocks on both sides are sorted by start
        /// position and paired in order, and controls inside each block are paired by index.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CombineTupleCCContext(string tupleName, XbrlMapping mainXbrlMapping, List<TupleMapping> mainTupleMappings, List<TupleMapping> subTupleMappings, Dictionary<Mapping, WordApi.ContentControl> mainMappingDic, Dictionary<Mapping, WordApi.ContentControl> subMappingDic)
        {
            // Index 1 is deleted repeatedly, so the first instance survives as the template.
            while (mainTupleMappings.Count > 1)
            {
                if (mainMappingDic[mainTupleMappings[1]].Range.Tables.Count == 1 && mainMappingDic[mainTupleMappings[1]].Range.IsWholeRowSelected())
                    TupleUtils.DeleteTupleRow(mainMappingDic[mainTupleMappings[1]]);
                else
                    TupleUtils.DeleteTuplePara(mainMappingDic[mainTupleMappings[1]]);
                mainTupleMappings.RemoveAt(1);
            }

            TupleMapping mainFirstMapping = mainTupleMappings[0];

            // Example: with 3 sub instances the loops run while counting is 3 and then 2, adding 2
            // copies for 3 main blocks in total. The sub index Count - counting + 1 then takes the
            // values 1 and 2.
            int counting = subTupleMappings.Count;

            //保存主文档元组cc顺序
            Dictionary<WordApi.Range, List<WordApi.ContentControl>> mainRngAndCCs = new Dictionary<WordApi.Range, List<WordApi.ContentControl>>();
            //保存子文档元组cc顺序
            Dictionary<int, List<WordApi.ContentControl>> subStartAndCCs = new Dictionary<int, List<WordApi.ContentControl>>();

            //生成足够多的主文档元组节点，并存为list ccofriginal，在参考文档中做同样事务，最后批量影响；因为涉及排序，所以把结果存在类字段中
            if (mainMappingDic[mainFirstMapping].Range.Tables.Count == 1 && mainMappingDic[mainFirstMapping].Range.IsWholeRowSelected())
            {
                //保存mainfirst的cc
                WordApi.Range r1 = mainMappingDic[mainFirstMapping].Range;
                // When the sub tuple's control has a child control, the controls inside the first
                // child are used; Word collections start at 1. If that throws, the controls
                // directly in the range are used instead.
                mainRngAndCCs.Add(r1, r1.ContentControls.ToList());
                //保存subfirst的cc
                try { subStartAndCCs.Add(subMappingDic[subTupleMappings[0]].Range.Start, subMappingDic[subTupleMappings[0]].Range.ContentControls[1].Range.ContentControls.ToList()); }
                catch { subStartAndCCs.Add(subMappingDic[subTupleMappings[0]].Range.Start, subMappingDic[subTupleMappings[0]].Range.ContentControls.ToList()); }

                //关键操作
                while (counting > 1)
                {
                    // Each copy is inserted below the template, so insertion order need not match
                    // document order. That is why both dictionaries are sorted by start position
                    // before pairing.
                    WordApi.Range newTemp = TupleUtils.DuplicateTupleRow(mainMappingDic[mainFirstMapping], TupleUtils.DuplicateBlockPosition.Below);
                    try { mainRngAndCCs.Add(newTemp, newTemp.ContentControls[1].Range.ContentControls.ToList()); }
                    catch { mainRngAndCCs.Add(newTemp, newTemp.ContentControls.ToList()); }
                    // Sub blocks are keyed by their start position, so two sub instances starting
                    // at the same position would make Add throw and end this tuple.
                    subStartAndCCs.Add(subMappingDic[subTupleMappings[subTupleMappings.Count - counting + 1]].Range.Start, subMappingDic[subTupleMappings[subTupleMappings.Count - counting + 1]].Range.ContentControls.ToList());
                    counting--;
                }
            }
            else
            {
                WordApi.Range r2 = mainMappingDic[mainFirstMapping].Range;
                mainRngAndCCs.Add(r2, r2.ContentControls.ToList());
                subStartAndCCs.Add(subMappingDic[subTupleMappings[0]].Range.Start, subMappingDic[subTupleMappings[0]].Range.ContentControls.ToList());

                while (counting > 1)
                {
                    // Paragraph copies always read the first child control's controls, with no
                    // fallback.
                    WordApi.Range newTemp = TupleUtils.DuplicateTuplePara(mainMappingDic[mainFirstMapping], TupleUtils.DuplicateBlockPosition.Below);
                    mainRngAndCCs.Add(newTemp, newTemp.ContentControls[1].Range.ContentControls.ToList());
                    subStartAndCCs.Add(subMappingDic[subTupleMappings[subTupleMappings.Count - counting + 1]].Range.Start, subMappingDic[subTupleMappings[subTupleMappings.Count - counting + 1]].Range.ContentControls.ToList());
                    counting--;
                }
            }

            //批量处理cc
            List<List<WordApi.ContentControl>> sub1 = subStartAndCCs.OrderBy(s => s.Key).Select(s => s.Value).ToList();
            List<List<WordApi.ContentControl>> main1 = mainRngAndCCs.OrderBy(s => s.Key.Start).Select(s => s.Value).ToList();
            // The loop bounds come from the main side. A sub block with fewer controls throws, and
            // the exception reaches the caller's catch.
            for (int i = 0; i < main1.Count; i++)
            {
                for (int j = 0; j < main1[i].Count; j++)
                {
                    CombineCC(main1[i][j], sub1[i][j]);
                }
            }
        }

        /// <summary>
        /// Copies one sub control into one main control. Nothing is copied when the main control
        /// contains nested controls or the sub control shows its placeholder. Drop-down lists
        /// select the entry whose text equals the sub text. Rich text is moved as filtered HTML
        /// through a temporary file to keep formatting, falling back to plain text on error. Other
        /// types get plain text. The pair is recorded only after a successful copy, and any
        /// exception is swallowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CombineCC(WordApi.ContentControl mainCC, WordApi.ContentControl subCC)
        {
            Dictionary<string, ContentControlLockInfo> ccLockInfoRecord = null;
            try
            {
                if (mainCC.Range.ContentControls.Count > 0) return;
                if (subCC.ShowingPlaceholderText) return;

                ccLockInfoRecord = mainCC.UnlockContentControl();
                subCC.UnlockContentControl();

                // First throws when no entry matches the sub text. The outer catch swallows it, so
                // the pair is not recorded.
                if (mainCC.Type == NetOffice.WordApi.Enums.WdContentControlType.wdContentControlDropdownList)
                {
                    string rangeText = subCC.Range.Text;
                    mainCC.DropdownListEntries.First(entry => entry.Text == rangeText).Select();
                }
                else if (mainCC.Type == NetOffice.WordApi.Enums.WdContentControlType.wdContentControlRichText)
                {
                    try
                    {
                        string tempFile = System.IO.Path.GetTempFileName();
                        subCC.Range.ExportFragment(tempFile, NetOffice.WordApi.Enums.WdSaveFormat.wdFormatFilteredHTML);
                        mainCC.Range.Delete();
                        mainCC.Range.InsertFile(tempFile);
                        NetOffice.WordApi.Paragraph lastP = mainCC.Range.Paragraphs.Last;
                        NetOffice.WordApi.Range rngAfter = lastP.Range;
                        // The range is narrowed to the final character of the inserted content's
                        // last paragraph. A bare paragraph mark there is removed so the control
                        // does not end with an extra empty paragraph.
                        rngAfter.SetRange(rngAfter.End - 1, rngAfter.End);
                        string last = rngAfter.Text;
                        if (last == "\r")
                        {
                            rngAfter.Delete();
                        }
                    }
                    catch
                    {
                        // If the HTML route fails at any point, plain text replaces whatever the
                        // main range holds by then.
                        mainCC.Range.Text = subCC.Range.Text;
                    }
                }
                else
                {
                    mainCC.Range.Text = subCC.Range.Text;
                }
                // Reached only when no earlier step threw, so UpdateDecimal sees just the pairs
                // that were actually filled.
                CombinedCC.Add(new WordApi.ContentControl[] { mainCC, subCC });
            }
            catch
            {

            }
            finally
            {
                // The record is null when unlocking never ran, as after either early return. Only
                // the main control's lock is restored; the sub file is closed without saving.
                if (ccLockInfoRecord != null)
                {
                    mainCC.RestoreContentControlLock(ccLockInfoRecord);
                }
            }
        }
    }
}
