/*
 * Keeps Word content controls that carry the same repeated XBRL item bound to one shared node in a
 * custom XML part, so they show one value, and tracks per open document whether that binding is
 * switched on. IsContentControlRelation answers from a static cache, which it fills on the first
 * query for a document from whether the stored consistency data lists any CCs. Update writes the
 * flag to the cache and then either rebuilds or clears the bindings in the document.
 * UpdateCCMapping binds repeated items incrementally, keeping group nodes and text that already
 * exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WordApi = NetOffice.WordApi;
using OfficeApi = NetOffice.OfficeApi;
using System.Runtime.CompilerServices;
using IxlaLix.ReportSystem.Common;
using IxlaLix.XBRL;
using IxlaLix.ReportSystem.WordAddinCommon;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Every member is static, so the cache lives as long as the process; no member here removes a
    /// cache entry.
    /// </summary>
    public class ContentControlRelationFunc
    {
        /// <summary>
        /// Guards contentControlRelationDic; IsContentControlRelation and Update both take it, so a
        /// query cannot interleave with a cache write. UpdateCCMapping does not take it.
        /// </summary>
        private static object syncObj = new object();

        /// <summary>
        /// 记录所有打开的文档的CC对应情况
        /// </summary>
        private static Dictionary<WordApi.Document, bool> contentControlRelationDic = new Dictionary<WordApi.Document, bool>();

        /// <summary>
        /// 检查CC对应是否已经建立。
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsContentControlRelation(WordApi.Document wordDoc)
        {
            lock (syncObj)
            {
                // The lookup is a linear scan comparing with == instead of a keyed lookup; if
                // comparing an entry throws, that entry is skipped.
                foreach (var item in contentControlRelationDic)
                {
                    try
                    {
                        if (item.Key == wordDoc)
                            return item.Value;
                    }
                    catch { }
                }

                // The cache stores the proxy returned by WordHelper.DuplicateDocProxy, not the
                // caller's wordDoc object.
                var newDoc = WordHelper.DuplicateDocProxy(wordDoc);
                XbrlConsistency xbrlConsistency = new XbrlConsistency(wordDoc);
                // A non-empty CCs list counts as relation on: stored consistency data with 3 CCs
                // caches true, with 0 caches false. Later calls return the cached value without
                // reading the document again until Update changes it.
                if (xbrlConsistency.Consistency.CCs.Count > 0)
                {
                    contentControlRelationDic.Add(newDoc, true);
                    return true;
                }
                else
                {
                    contentControlRelationDic.Add(newDoc, false);
                    return false;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(WordApi.Document wordDoc, bool CCRelation)
        {
            // Times and logs the whole update, including the new flag value.
            using (new ProcessTimer(LogHelperLocator.LogHelper, $"重新设置CCRelation为{CCRelation.ToString()}", 0))
            {
                lock (syncObj)
                {
                    // The cache is written before the document, both under the lock. If UpdateDoc
                    // fails it only logs, so the cache then holds the new flag even though the
                    // document was not changed.
                    UpdateDic(wordDoc, CCRelation);
                    UpdateDoc(wordDoc, CCRelation);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateDic(WordApi.Document wordDoc, bool CCRelation)
        {
            XbrlMapping xbrlMapping = new XbrlMapping(wordDoc);
            bool isTheSameDoc = false;
            foreach (var item in contentControlRelationDic)
            {
                try
                {
                    if (item.Key == wordDoc)
                    {
                        // The break follows directly after this write, so the enumerator is never
                        // advanced over a dictionary that has just been changed.
                        contentControlRelationDic[item.Key] = CCRelation;
                        isTheSameDoc = true;
                        break;
                    }
                }
                catch
                { }
            }

            // With no matching entry, a fresh proxy is added, as in IsContentControlRelation.
            if (!isTheSameDoc)
            {
                var newDoc = WordHelper.DuplicateDocProxy(wordDoc);
                contentControlRelationDic.Add(newDoc, CCRelation);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateDoc(WordApi.Document wordDoc, bool CCRelation)
        {
            using (WordApi.Application app = wordDoc.Application)
            {
                // Defaults to true, so the finally block switches screen updating back on even if
                // reading the original value throws.
                bool origScreenUpdating = true;
                try
                {
                    origScreenUpdating = app.ScreenUpdating;
                    app.ScreenUpdating = false;

                    XbrlMapping xbrlMapping = new XbrlMapping(wordDoc);

                    // The groups are built before the branch, so the clearing path also walks
                    // every content control.
                    Dictionary<string, List<WordApi.ContentControl>> ccLists = GetRepeatCCItemLists(wordDoc);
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
                    // Failures are logged and not rethrown, so Update returns normally.
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "刷新CC对应关系失败！");
                }
                finally
                {
                    // Restores the caller's screen-updating state on both the success and the
                    // failure path.
                    app.ScreenUpdating = origScreenUpdating;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ClearCCMapping(WordApi.Document wordDoc)
        {
            XbrlConsistency xbrlConsistency = new XbrlConsistency(wordDoc);
            // Replaces the stored CC list with an empty one and writes the consistency data back
            // to the document.
            xbrlConsistency.Consistency.CCs = new List<ConsistencyCCXml>();
            xbrlConsistency.SaveToWord(wordDoc);
        }

        /// <summary>
        /// 设置CC对应关系。
        /// </summary>
        /// <param name="ccLists"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetCCMapping(WordApi.Document wordDoc, Dictionary<string, List<WordApi.ContentControl>> ccLists)
        {
            // Saving an empty consistency list first guarantees that a part with the consistency
            // namespace exists before it is selected below.
            XbrlConsistency xbrlConsistency = new XbrlConsistency(wordDoc);
            xbrlConsistency.Consistency.CCs = new List<ConsistencyCCXml>();
            xbrlConsistency.SaveToWord(wordDoc);

            var xmlParts = wordDoc.CustomXMLParts.SelectByNamespace(XbrlConsistency.SchemNamespace);
            // Office collections are 1-based, so index 1 is the first part with this namespace.
            var xmlPart = xmlParts[1];
            // Registers the namespace prefix so the prefixed XPath expressions passed to
            // SelectSingleNode resolve.
            xmlPart.NamespaceManager.AddNamespace(XbrlConsistency.Consistency_NSLocalName, XbrlConsistency.SchemNamespace);

            //清空已有的节点
            var consistencyXNode = xmlPart.DocumentElement.SelectSingleNode(XbrlConsistency.consistency_XElement);
            if (consistencyXNode == null)
            {
                xmlPart.DocumentElement.AppendChildNode(XbrlConsistency.consistency_XElement);
                consistencyXNode = xmlPart.DocumentElement.SelectSingleNode(XbrlConsistency.consistency_XElement);
            }

            // Removes every existing group node, so the groups are rebuilt from ccLists alone.
            foreach (OfficeApi.CustomXMLNode childNode in consistencyXNode.ChildNodes)
            {
                childNode.Delete();
            }

            foreach (var ccList in ccLists)
            {
                try
                {
                    // The «« and »» markers are stripped from the group key to form the child
                    // element name. The same expression is repeated in the select below, so both
                    // names match. An exception from appending is ignored.
                    consistencyXNode.AppendChildNode($"{XbrlConsistency.sign_XElement}_{ccList.Key.Replace("««", "").Replace("»»", "")}");
                }
                catch { }

                var consistencyXmlNode = consistencyXNode.SelectSingleNode($"{XbrlConsistency.sign_XElement}_{ccList.Key.Replace("««", "").Replace("»»", "")}");
                //为该列表添加subtitle
                var ccItemWithSubtitle = ccList.Value.FirstOrDefault(cc => !cc.ShowingPlaceholderText);
                if (ccItemWithSubtitle != null)
                {
                    consistencyXmlNode.Text = ccItemWithSubtitle.Range.Text;
                }
                else
                {
                    consistencyXmlNode.Text = "";
                }

                foreach (var cc in ccList.Value)
                {
                    try
                    {
                        // Only unmapped controls are bound, and a control that is already mapped
                        // keeps its mapping. Each control is unlocked for the call and its lock
                        // settings are restored afterwards. A failure skips only that control.
                        if (!cc.XMLMapping.IsMapped)
                        {
                            var settings = WordHelper.UnlockContentControl(cc);
                            cc.XMLMapping.SetMappingByNode(consistencyXmlNode);
                            WordHelper.RestoreContentControlLock(cc, settings);
                        }
                    }
                    catch { }
                }

            }
        }

        /// <summary>
        /// 获取所有重复的ContentControl的lists
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<string, List<WordApi.ContentControl>> GetRepeatCCItemLists(WordApi.Document wordDoc)
        {
            Dictionary<string, List<WordApi.ContentControl>> result = new Dictionary<string, List<WordApi.ContentControl>>();

            XbrlMapping xbrlMapping = new XbrlMapping(wordDoc);
            var dicOfMapping = xbrlMapping.GetItemMappingDictionary(true);//获取全部的ItemMapping
            Dictionary<string, List<ItemMapping>> repeatLists = new Dictionary<string, List<ItemMapping>>();
            foreach (var ccGroupItem in dicOfMapping)
            {
                // Only items mapped more than once form a group, because a single mapping has
                // nothing to keep in step.
                if (ccGroupItem.Value.Count > 1)
                {
                    repeatLists.Add(ccGroupItem.Key, ccGroupItem.Value);
                }
            }

            var contentControls = WordHelper.GetAllContentControls(wordDoc);
            Dictionary<Mapping, WordApi.ContentControl> mappingToCCDic = new Dictionary<Mapping, WordApi.ContentControl>();
            foreach (var contentControl in contentControls)
            {
                var findResult = xbrlMapping.FindMappingByCC(contentControl.ID);
                // Rich text controls are left out of this map, so items mapped to them fail the
                // lookup below.
                if (findResult != null && contentControl.Type != WordApi.Enums.WdContentControlType.wdContentControlRichText)  //ContentControl有Mapping才处理
                {
                    mappingToCCDic.Add(findResult, contentControl);
                }
            }

            foreach (var repeatItem in repeatLists)
            {
                var itemMappings = repeatItem.Value;
                // The first mapping stands in for the whole group when checking for a tuple.
                if (string.IsNullOrWhiteSpace(itemMappings[0].TupleId))     //不在Tuple中的才处理
                {
                    List<WordApi.ContentControl> ccs = new List<WordApi.ContentControl>();
                    foreach (var itemMapping in itemMappings)
                    {
                        try
                        {
                            // The indexer throws when an item has no matching control. That item
                            // is logged and left out, and the group is still added with the
                            // controls that were found, possibly none.
                            ccs.Add(mappingToCCDic[itemMapping]);
                        }
                        catch (Exception ex)
                        {
                            LogHelperLocator.LogHelper.LogErrMsg(ex, $"重复项{repeatItem.Key}中存在不在Word文件内的项：{itemMapping.Id},{itemMapping.CCid}");
                        }
                    }
                    result.Add(repeatItem.Key, ccs);
                }
            }

            return result;
        }


        /// <summary>
        /// 获取重复的Mapping
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns>Key=ElementName+ContextId, ...</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<string, List<ItemMapping>> GetRepeatMappings(WordApi.Document wordDoc)
        {
            Dictionary<string, List<ItemMapping>> result = new Dictionary<string, List<ItemMapping>>();

            XbrlMapping xbrlMapping = new XbrlMapping(wordDoc);
            // Only mappings outside tuples are grouped, by element name, context and unit
            // together.
            var groupItems = xbrlMapping.ItemMappings.Where(m => string.IsNullOrEmpty(m.TupleId)).GroupBy(item => new { item.EleName, item.ContextId, item.Unit });
            foreach (var groupItem in groupItems)
            {
                if (groupItem.Count() > 1)
                {
                    foreach (var mapping in groupItem)
                    {
                        // The key omits the unit. Two groups with EleName "A" and ContextId "C1"
                        // but units U1 and U2 both give "AC1"; the first one stored wins and the
                        // second is skipped.
                        string key = mapping.EleName + mapping.ContextId;
                        if (!result.ContainsKey(key))
                        {
                            // Stores the whole group under the key; the remaining members compute
                            // the same key and are skipped by the ContainsKey check.
                            result[key] = groupItem.ToList();
                        }
                    }
                }
            }

            return result;
        }



        /// <summary>
        /// 通过重复项在CC与Mapping之间建立中间层
        /// </summary>
        /// <param name="wordDoc"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateCCMapping(WordApi.Document wordDoc)
        {
            using (new ProcessTimer(LogHelperLocator.LogHelper, $"通过重复项建立CC和Mapping的对应关系", 0))
            {
                var repeatMappings = GetRepeatMappings(wordDoc);

                XbrlConsistency xbrlConsistency = new XbrlConsistency(wordDoc);
                // Keyed by content control ID and looked up through each mapping's CCid.
                var ccDic = WordHelper.GetAllContentControlsDic(wordDoc);
                var xmlParts = wordDoc.CustomXMLParts.SelectByNamespace(XbrlConsistency.SchemNamespace);
                //如果自定义XML不存在，首先把xbrl的自定义XML存储进去。
                if (xmlParts == null || xmlParts.Count == 0)
                {
                    // When no part with the namespace exists, saving the consistency object
                    // creates one, and the part is then selected again.
                    xbrlConsistency.SaveToWord(wordDoc);
                    xmlParts = wordDoc.CustomXMLParts.SelectByNamespace(XbrlConsistency.SchemNamespace);
                }
                var xmlPart = xmlParts[1];
                xmlPart.NamespaceManager.AddNamespace(XbrlConsistency.Consistency_NSLocalName, XbrlConsistency.SchemNamespace);

                //自定义XML初始化
                var consistencyXNode = xmlPart.DocumentElement.SelectSingleNode(XbrlConsistency.consistency_XElement);
                if (consistencyXNode == null)
                {
                    xmlPart.DocumentElement.AppendChildNode(XbrlConsistency.consistency_XElement);
                    consistencyXNode = xmlPart.DocumentElement.SelectSingleNode(XbrlConsistency.consistency_XElement);
                }

                // Unlike SetCCMapping, this loop neither deletes nor clears existing group nodes.
                foreach (var repeatMap in repeatMappings)
                {
                    string idxName = XbrlConsistency.sign_XElement + $"_{repeatMap.Key.Replace("««", "").Replace("»»", "")}";

                    var consistencyXmlNode = consistencyXNode.SelectSingleNode(idxName);
                    
                    if (consistencyXmlNode == null)
                    {
                        try
                        {
                            // Creates the group node with empty text; a failure here is logged and
                            // does not stop the loop.
                            consistencyXNode.AppendChildNode(idxName, "");
                        }
                        catch (Exception ex)
                        {
                            LogHelperLocator.LogHelper.LogErrMsg(ex);
                        }
                    }
                    // Selects the node again so a newly appended node is picked up.
                    consistencyXmlNode = consistencyXNode.SelectSingleNode(idxName);
                    // Text is set only when it is empty, so a value already stored for the group
                    // is kept. The break stops at the first control that is not showing its
                    // placeholder.
                    if (string.IsNullOrEmpty(consistencyXmlNode.Text))
                    {
                        foreach (var itemMapping in repeatMap.Value)
                        {
                            try
                            {
                                WordApi.ContentControl contentControl;
                                if (ccDic.TryGetValue(itemMapping.CCid, out contentControl))
                                {
                                    if (!contentControl.ShowingPlaceholderText)
                                    {
                                        consistencyXmlNode.Text = contentControl.Range.Text;
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg(ex);
                            }
                        }
                    }

                    // Binds every unmapped control of the group to the shared node, unlocking it
                    // around the call as in SetCCMapping. Controls whose CCid is not in ccDic are
                    // passed over.
                    foreach (var itemMapping in repeatMap.Value)
                    {
                        try
                        {
                            WordApi.ContentControl contentControl;
                            if (ccDic.TryGetValue(itemMapping.CCid, out contentControl))
                            {
                                if (!contentControl.XMLMapping.IsMapped)
                                {
                                    var settings = WordHelper.UnlockContentControl(contentControl);
                                    contentControl.XMLMapping.SetMappingByNode(consistencyXmlNode);
                                    WordHelper.RestoreContentControlLock(contentControl, settings);

                                    // Logs the ID of each control that was bound.
                                    LogHelperLocator.LogHelper.LogDebugMsg("{0}设置成功", contentControl.ID);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelperLocator.LogHelper.LogErrMsg(ex);
                        }
                    }
                }

            }
        }
    }

}
