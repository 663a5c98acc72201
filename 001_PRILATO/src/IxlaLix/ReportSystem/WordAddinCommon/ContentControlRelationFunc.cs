/*
 * Keeps Word content controls that stand for the same repeated fact bound to one shared node in
 * the document's consistency custom XML part. A static cache keyed by document proxies, guarded by
 * one lock, records whether a document currently has that binding: IsContentControlRelation fills
 * it lazily from the saved consistency data, and Update writes the cache first and then rebuilds
 * or clears the document's part. Repeated facts are found by grouping item mappings that have no
 * tuple id. SetCCMapping or UpdateCCMapping then create one child element per group, seed its text
 * from a control not showing placeholder text, and map each unmapped control to that element,
 * lifting the control's locks for the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRILATO.Common.WordAddin;
using PRILATO.Common.Winform.Messagebox;
using IxlaLix.ReportSystem.CommonGUI;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.Utils;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.OfficeApi;
using System.Runtime.CompilerServices;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// 内容控件关联关系管理
    /// </summary>
    class ContentControlRelationFunc
    {

        /// <summary>
        /// Both public entry points that touch contentControlRelationDic take this lock, so the
        /// check-then-add in IsContentControlRelation and the cache-then-document pair in Update
        /// never interleave.
        /// </summary>
        private static object syncObj = new object();
        /// <summary>
        /// 以内容控件所在的Word文档作key，value代表该文档是否已根据映射关系关联内容控件
        /// </summary>
        private static Dictionary<NetOffice.WordApi.Document, bool> contentControlRelationDic = new Dictionary<NetOffice.WordApi.Document, bool>();
        /// <summary>
        /// 判断指定文档中的内容控件是否和对应的映射关系项目进行了关联
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsContentControlRelation(NetOffice.WordApi.Document wordDoc)
        {
            lock (syncObj)
            {
                // The cache is searched by walking every entry and comparing with ==, not by key
                // lookup, because stored keys are proxies from DuplicateDocProxy rather than the
                // caller's object; an entry whose comparison throws is skipped.
                foreach (var item in contentControlRelationDic)
                {
                    try
                    {
                        if (item.Key == wordDoc)
                        {
                            return item.Value;
                        }
                    }
                    catch { }
                }
                // On a miss the answer comes from the saved consistency data: a document whose CC
                // list has at least one entry caches true, and one with 0 entries caches false.
                var wordDocProxy = WordHelper.DuplicateDocProxy(wordDoc);
                var consistency = new XbrlConsistency(wordDoc);
                if (consistency.Consistency.CCs.Count > 0)
                {
                    contentControlRelationDic.Add(wordDocProxy, true);
                    return true;
                }
                // Nothing in this class removes cache entries, so the value added here stays until
                // Update overwrites it.
                contentControlRelationDic.Add(wordDocProxy, false);
                return false;
            }
        }
        /// <summary>
        /// 更新文档的CCrelation关联关系
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="CCRelation"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(NetOffice.WordApi.Document wordDoc, bool CCRelation)
        {
            // The timer logs how long the whole update takes, including the wait for the lock.
            using (new ProcessTimer(
                        LogHelper.LogHelper,
                        "Update ContentControl Relation : " + CCRelation.ToString(), 0))
            {
                lock (syncObj)
                {
                    // The cache is set before the document is changed, and UpdateDoc logs and
                    // swallows its own failures, so the cached value changes even when the rebuild
                    // fails.
                    UpdateDic(wordDoc, CCRelation);
                    UpdateDoc(wordDoc, CCRelation);
                }
            }
        }
        /// <summary>
        /// 设置关联关系
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="CCRelation"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateDic(NetOffice.WordApi.Document wordDoc, bool CCRelation)
        {
            var _ = new XbrlMapping(wordDoc);
            bool found = false;
            foreach (var item in contentControlRelationDic)
            {
                try
                {
                    // Matching uses the same == walk as IsContentControlRelation, so a document is
                    // recognised by its earlier proxy key.
                    if (item.Key == wordDoc)
                    {
                        contentControlRelationDic[item.Key] = CCRelation;
                        found = true;
                        // The loop breaks right after the assignment, so the enumerator is never
                        // advanced after the dictionary has been changed.
                        break;
                    }
                }
                catch { }
            }
            if (!found)
            {
                // A document not seen before gets its own proxy as the key, as in
                // IsContentControlRelation.
                var wordDocProxy = WordHelper.DuplicateDocProxy(wordDoc);
                contentControlRelationDic.Add(wordDocProxy, CCRelation);
            }
        }
        /// <summary>
        /// 设置关联关系
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="CCRelation"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateDoc(NetOffice.WordApi.Document wordDoc, bool CCRelation)
        {
            // The Application proxy is disposed when the block ends.
            using (var app = wordDoc.Application)
            {
                // Starts as true, so if reading the setting throws, the finally block switches
                // screen updating back on.
                bool screenUpdating = true;
                try
                {
                    screenUpdating = app.ScreenUpdating;
                    // Screen redraw stays off for the many content-control edits below and is
                    // restored in the finally block even after an error.
                    app.ScreenUpdating = false;
                    var xbrl = new XbrlMapping(wordDoc);
                    var ccLists = GetRepeatCCItemLists(wordDoc);
                    // True rebuilds the bindings from the current repeated groups; false only
                    // writes an empty CC list back through XbrlConsistency.
                    if (CCRelation)
                    {
                        SetCCMapping(wordDoc, ccLists);
                    }
                    else
                    {
                        ClearCCMapping(wordDoc);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, so callers of Update see no failure.
                    LogHelper.LogHelper.LogErrMsg(ex, "Update ContentControl CustomXMLPart");
                }
                finally
                {
                    app.ScreenUpdating = screenUpdating;
                }
            }
        }
        /// <summary>
        /// 清空关联关系（重新指定xml）
        /// </summary>
        /// <param name="wordDoc"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ClearCCMapping(NetOffice.WordApi.Document wordDoc)
        {
            var consistency = new XbrlConsistency(wordDoc);
            // Replaces the stored CC list with an empty one and writes it back to the document.
            consistency.Consistency.CCs = new List<ConsistencyCCXml>();
            consistency.SaveToWord(wordDoc);
        }
        /// <summary>
        /// 重新指定关联关系
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="ccLists"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetCCMapping(NetOffice.WordApi.Document wordDoc, Dictionary<string, List<ContentControl>> ccLists)
        {
            var consistency = new XbrlConsistency(wordDoc);
            consistency.Consistency.CCs = new List<ConsistencyCCXml>();
            // Saving the emptied consistency data first is what the namespace lookup below relies
            // on to find a part.
            consistency.SaveToWord(wordDoc);
            //查询自定义章节
            var customXMLParts = wordDoc.CustomXMLParts.SelectByNamespace(XbrlConsistency.SchemNamespace);
            // Office collections are 1-based, so index 1 is the first part in that namespace.
            CustomXMLPart _XMLPart = customXMLParts[1];
            CustomXMLPrefixMappings customXMLPrefixMappings = _XMLPart.NamespaceManager;
            // Registers the prefix so that the prefixed path in consistency_XElement can be
            // resolved by SelectSingleNode.
            customXMLPrefixMappings.AddNamespace(XbrlConsistency.Consistency_NSLocalName, XbrlConsistency.SchemNamespace);
            //查询子元素
            CustomXMLNode cumstomPart = _XMLPart.DocumentElement.SelectSingleNode(XbrlConsistency.consistency_XElement);
            // The consistency element is created when absent and then selected again to obtain its
            // node object.
            if (cumstomPart == null)
            {
                _XMLPart.DocumentElement.AppendChildNode(XbrlConsistency.consistency_XElement);
                cumstomPart = _XMLPart.DocumentElement.SelectSingleNode(XbrlConsistency.consistency_XElement);
            }
            // Existing child elements are deleted so that only the groups passed in ccLists remain
            // afterwards.
            foreach (CustomXMLNode node in cumstomPart.ChildNodes)
            {
                node.Delete();
            }
            foreach (var item in ccLists)
            {
                try
                {
                    // The element name strips '-' and ':' from the key, e.g. key "x-1:2" gives
                    // sign_XElement + "_x12"; two keys differing only in those characters
                    // therefore share one element, and the failed append is ignored.
                    cumstomPart.AppendChildNode(XbrlConsistency.sign_XElement + @"_" + item.Key.Replace(@"-", "").Replace(@":", ""));
                }
                catch
                {
                    //has been append
                }
                var nodes = cumstomPart.SelectSingleNode(XbrlConsistency.sign_XElement + @"_" + item.Key.Replace(@"-", "").Replace(@":", ""));
                // The shared text comes from the first control showing real content, or is empty
                // when every control shows placeholder text or the list is empty.
                var cc = item.Value.FirstOrDefault(x=>!x.ShowingPlaceholderText);
                if (cc != null)
                    nodes.Text = cc.Range.Text;
                else
                    nodes.Text = "";
                foreach (var cc1 in item.Value)
                {
                    try
                    {
                        // Controls already mapped keep their existing mapping; a failure on one
                        // control is ignored and the loop moves on to the next.
                        if (!cc1.XMLMapping.IsMapped)
                        {
                            // Locks are lifted only around SetMappingByNode and then restored from
                            // the list returned here.
                            var restoreLockList = WordHelper0.UnlockContentControl(cc1);
                            cc1.XMLMapping.SetMappingByNode(nodes);
                            WordHelper0.RestoreContentControlLock(cc1, restoreLockList);
                        }

                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// 获取一个outer指向相同ItemMapping的串号Content-Control列表
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns>串号键Key</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<string, List<ContentControl>> GetRepeatCCItemLists(NetOffice.WordApi.Document wordDoc)
        {
            var retDic = new Dictionary<string, List<ContentControl>>();
            var xbrl = new XbrlMapping(wordDoc);
            // Groups item mappings by key; only groups with more than one mapping are kept as
            // repeated facts.
            var dic = xbrl.GetItemMappingDictionary(true);
            Dictionary<string, List<ItemMapping>> sameMap = new Dictionary<string, List<ItemMapping>>();
            foreach (var kv in dic)
            {
                if (kv.Value.Count > 1)
                    sameMap.Add(kv.Key, kv.Value);
            }
            var ccDic = new Dictionary<Mapping, ContentControl>();
            foreach (var _cc in WordHelper.GetAllContentControls(wordDoc))
            {
                // Each content control is paired with its mapping through its ID; controls with no
                // mapping are left out.
                var map = xbrl.FindMappingByCC(_cc.ID);
                if (map != null)
                {
                    // Rich-text controls are skipped, so their mappings have no entry in ccDic and
                    // fall into the catch below.
                    if (_cc.Type == WdContentControlType.wdContentControlRichText)
                        continue;
                    ccDic.Add(map, _cc);
                }
            }

            foreach (var item in sameMap)
            {
                var lst = item.Value;
                // Only the first mapping's TupleId is checked, and a group whose first mapping has
                // a tuple id is skipped as a whole.
                if (!string.IsNullOrWhiteSpace(lst[0].TupleId))
                {
                    continue;
                }
                List<ContentControl> ccLst = new List<ContentControl>();
                foreach (var m in lst)
                {
                    try
                    {
                        // A mapping with no paired control raises KeyNotFoundException, which is
                        // logged, and that mapping is left out of the list.
                        ccLst.Add(ccDic[m]);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogHelper.LogErrMsg(ex, "获取重复映射的CCs失败 Key:" + item.Key + "MeppingId:" + m.Id + "ccid:" + m.CCid);
                    }
                }
                // The group is added even when no control was found, giving an empty list that
                // SetCCMapping turns into an element with empty text.
                retDic.Add(item.Key, ccLst);
            }

            return retDic;
        }
        /// <summary>
        /// 获取一个outer指向相同ItemMapping的串号映射列表
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
         [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<string, List<ItemMapping>> GetRepeatMappings(NetOffice.WordApi.Document wordDoc) {
            var retDic = new Dictionary<string, List<ItemMapping>>();
            var xbrl = new XbrlMapping(wordDoc);
            // Mappings inside tuples are left out; the rest are grouped by element name, context
            // and unit together.
            var groups = from m in xbrl.ItemMappings
                         where string.IsNullOrEmpty(m.TupleId)
                         group m by new { m.EleName, m.ContextId, m.Unit } into g
                         select g;
            foreach (var item in groups)
            {
                if (item.Count() > 1)
                {
                    foreach (var m in item)
                    {
                        // The key joins EleName and ContextId but not Unit. Every member of a
                        // group yields the same key, so each group is stored at most once. Two
                        // groups differing only in unit, e.g. "A"+"c1" with units u1 and u2, share
                        // key "Ac1", and only the first group enumerated is kept.
                        string key = m.EleName + m.ContextId;
                        if (!retDic.ContainsKey(key))
                            retDic[key] = item.ToList();
                    }
                }
            }
            return retDic;
        }
        /// <summary>
        /// 统一同一个object[itemMapping]下所有的contentControl节点（根据映射）
        /// 进行以自身身份作为key进行自动生成两个容器
        /// </summary>
        /// <param name="wordDoc"></param>
         [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateCCMapping(NetOffice.WordApi.Document wordDoc)
        {
            // Unlike SetCCMapping, this path keeps existing element text and existing child
            // elements, and only fills gaps.
            using (new ProcessTimer(LogHelper.LogHelper, "UpdateCCMapping When OpenDoc.", 0))
            {
                var ccLists = GetRepeatMappings(wordDoc);
                var consistency = new XbrlConsistency(wordDoc);
                var ccDic = WordHelper.GetAllContentControlsDic(wordDoc);
                var customXMLParts = wordDoc.CustomXMLParts.SelectByNamespace(XbrlConsistency.SchemNamespace);
                // When the document has no part in the consistency namespace yet, SaveToWord
                // writes one and the lookup is repeated.
                if (customXMLParts == null || customXMLParts.Count == 0)
                {
                    consistency.SaveToWord(wordDoc);
                    customXMLParts = wordDoc.CustomXMLParts.SelectByNamespace(XbrlConsistency.SchemNamespace);
                }
                CustomXMLPart _XMLPart = customXMLParts[1];
                CustomXMLPrefixMappings customXMLPrefixMappings = _XMLPart.NamespaceManager;
                customXMLPrefixMappings.AddNamespace(XbrlConsistency.Consistency_NSLocalName, XbrlConsistency.SchemNamespace);
                CustomXMLNode cumstomPart = _XMLPart.DocumentElement.SelectSingleNode(XbrlConsistency.consistency_XElement);
                if (cumstomPart == null)
                {
                    _XMLPart.DocumentElement.AppendChildNode(XbrlConsistency.consistency_XElement);
                    cumstomPart = _XMLPart.DocumentElement.SelectSingleNode(XbrlConsistency.consistency_XElement);
                }
                foreach (var item in ccLists)
                {
                    string key = XbrlConsistency.sign_XElement + @"_" + item.Key.Replace(@"-", "").Replace(@":", "");
                    var keyNode = cumstomPart.SelectSingleNode(key);
                    if (keyNode == null)
                    {
                        try
                        {
                            // Missing group elements are created with empty text; a failed append
                            // is logged and the node is selected again below.
                            cumstomPart.AppendChildNode(key, "");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogHelper.LogErrMsg(ex);
                        }
                    }
                    //再次尝试
                    keyNode = cumstomPart.SelectSingleNode(key);
                    // Text is seeded only when the element is empty. It comes from the first
                    // control in mapping order that is found by CCid and is not showing
                    // placeholder text.
                    if (string.IsNullOrEmpty(keyNode.Text))
                    {
                        foreach (var item1 in item.Value)
                        {
                            try
                            {
                                ContentControl cc;
                                // Mappings whose CCid matches no content control in the document
                                // are skipped.
                                if (ccDic.TryGetValue(item1.CCid, out cc))
                                {
                                    if (!cc.ShowingPlaceholderText)
                                    {
                                        keyNode.Text = cc.Range.Text;
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogHelper.LogErrMsg(ex);
                            }
                        }
                    }
                    foreach (var item2 in item.Value)
                    {
                        try
                        {
                            ContentControl cc;
                            if (ccDic.TryGetValue(item2.CCid, out cc))
                            {
                                // Only unmapped controls are bound, so controls bound earlier keep
                                // their mapping; each failure is logged and the loop continues.
                                if (!cc.XMLMapping.IsMapped)
                                {
                                    var restoreLockList = WordHelper0.UnlockContentControl(cc);
                                    cc.XMLMapping.SetMappingByNode(keyNode);
                                    WordHelper0.RestoreContentControlLock(cc, restoreLockList);
                                    LogHelper.LogHelper.LogDebugMsg("Set CCMapping localname = {0}", cc.ID);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogHelper.LogErrMsg(ex);
                        }
                    }
                }
            }
        }    
    }
}
