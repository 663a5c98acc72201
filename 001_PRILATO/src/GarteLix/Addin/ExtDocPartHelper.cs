/*
 * Switches the attached sub-document parts of a financial report to match the document's
 * "Financial Statement" value, and merges those parts' mappings and structure into the main ones.
 * For every document bookmark listed in the mapping's ExtDocParts, Switch clears its content and
 * inserts the building block named by the first case whose condition equals that value. It then
 * reloads the mapping and document map through DocumentInfo. Those reloads call MergeMapping and
 * MergeDocumentMap, which use the same first-matching-case rule to splice the part's hierarchical
 * mappings and headers into the main mapping and structure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;
using System.IO;
using PRILATO.Common.Utils;

namespace GarteLix.Addin
{
    class ExtDocPartHelper
    {
        /// <summary>
        /// 执行附属文档切换
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Switch(Document wordDoc)
        {
            DocumentInfo wordDocInfo = DocumentInfo.Get(wordDoc);
            PRILATO.Common.XbrlInfo xbrlInfo = wordDocInfo.XbrlInfo;

            string val = xbrlInfo.FinacialStatement;
            // The FinacialStatement value is the key every case condition is compared against, so
            // without it nothing can be chosen.
            if (string.IsNullOrEmpty(val)) { Logger.LogHelper.LogErrMsg("只有财务报表才支持附属底稿文档切换"); return; }
            PRILATO.Common.XbrlMapping.Mapping mapping = DocumentInfo.Get(wordDoc).Mapping;
            if (!(mapping != null && mapping.ExtDocParts != null) || mapping.ExtDocParts.BookmarkList == null)
            {
                Logger.LogHelper.LogErrMsg("该报表底稿没有附属文档结构"); return;
            }

            // The four scopes are disposed in reverse order when the block ends, so the settings
            // they change last only as long as the bookmark edits and the two reloads.
            using (new TurnOffContentControlAddFobidden())
            using (new PRILATO.Common.WordAddin.WordAppLockScreen())
            using (new PRILATO.Common.WordAddin.TurnoffTrackVersion(wordDoc))
            using (new PRILATO.Common.WordAddin.CustomRecord("附属底稿文档切换"))
            {
                PRILATO.Common.ReportConfig reportConfig = wordDocInfo.Config;
                string extDir = PRILATO.Common.ReportConfigExt.GetExtDir(reportConfig);

                using (NetOffice.WordApi.Bookmarks bookmarksObj = wordDoc.Bookmarks)
                {
                    // The bookmarks are copied into a list before the loop, because clearing and
                    // inserting ranges changes the document's live bookmark collection while it is
                    // being walked.
                    var bookmarks = bookmarksObj.ToList();

                    foreach (Bookmark bm in bookmarks)
                    {
                        // Bookmarks are matched to ExtDocParts entries by exact name. Document
                        // bookmarks with no entry are left untouched.
                        var bmInfo = mapping.ExtDocParts.BookmarkList.FirstOrDefault(b => b.Name == bm.Name);
                        if (bmInfo != null)
                        {
                            // The content is cleared before any case is tested, so a listed
                            // bookmark whose cases all fail to match ends up empty.
                            ClearBookmarkRange(bm);
                            foreach (var c in bmInfo.CaseList)
                            {
                                string val2;
                                if (c.ConditionList.TryGetValue("Financial Statement", out val2) && val2 == val)
                                {
                                    // Building blocks are looked up by PartName in the report's
                                    // Word template next to the add-in DLL.
                                    string tempaltePath = Path.Combine(DllPathHelper.GetDllLocation(), "Template", reportConfig.WordTemplateFileName);
                                    BuildingBlock ele = WordHelper.GetBuildingBlock(wordDoc, c.PartName, tempaltePath);

                                    if (ele != null)
                                    {
                                        var bmRange = bm.Range;
                                        // Extending the bookmark by one character makes the
                                        // inserted block fall inside the bookmark rather than just
                                        // after it. The extension is taken back only when Insert
                                        // succeeds.
                                        bm.End += 1;
                                        try { ele.Insert(bmRange); bm.End -= 1; }
                                        catch (Exception e) { Logger.LogHelper.LogErrMsg(e); }
                                    }
                                    else
                                    {
                                        Logger.LogHelper.LogErrMsg("没有找到指定的构建块{0}", c.PartName);
                                    }
                                    // Only the first matching case is used, even when its building
                                    // block could not be found.
                                    break;
                                }
                            }
                        }
                    }

                }
                // The reloads pick up the mapping and structure for the switched parts. The
                // mapping reload has to come first, because the document map merge reads it.
                wordDocInfo.ReloadXbrlMapping();
                wordDocInfo.ReloadStandardDocumentMap();
            }
            // Runs after the scopes have been disposed, once the document and its DocumentInfo
            // reflect the new parts.
            ConsistenceHelper.ReloadMultiMappingInfo(wordDoc);
        }

        /// <summary>
        /// 清除指定书签范围
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ClearBookmarkRange(NetOffice.WordApi.Bookmark bookmark)
        {
            // A zero-length bookmark has nothing to delete, so the call returns without touching
            // it.
            if (bookmark.Start == bookmark.End) return; // 已经是空了，不需要清除了
            using (var range = bookmark.Range)
            {
                // The bookmark is collapsed to its start before the captured range is deleted, so
                // the bookmark remains as an empty marker where new content can later be inserted.
                bookmark.End = bookmark.Start; // 把书签范围置为空
                WordHelper.DeleteRange(range);
            }
        }

        /// <summary>
        /// 指定书签位置插入文件
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool InsertFile(Bookmark bookmark, string fileName)
        {
            bool success = true;
            var bmRange = bookmark.Range;
            // Same one-character extension as in Switch. It is reverted only on success, and the
            // method reports a thrown insert by returning false after logging it.
            bookmark.End += 1; // 向后移动，否则插入范围之外
            try
            {
                using (new PRILATO.Common.Utils.ProcessTimer(PRILATO.Common.Utils.Logger.LogHelper, "InsertFile", 0))
                {
                    bmRange.InsertFile(fileName);
                }
                bookmark.End -= 1; // 还原
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// 合并文档结构
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void MergeDocumentMap(PRILATO.Common.DocumentMapInfo mainDocMap, PRILATO.Common.XbrlMapping.Mapping mainDocMapping, PRILATO.Common.ReportConfig reportConfig, PRILATO.Common.XbrlInfo xbrlInfo)
        {
            // With no attached parts listed, no FinacialStatement value or no config, the main
            // document map is left exactly as loaded.
            if (!(mainDocMapping.ExtDocParts != null && mainDocMapping.ExtDocParts.BookmarkList != null) || mainDocMapping.ExtDocParts.BookmarkList.Count == 0) return;
            if (xbrlInfo == null || string.IsNullOrEmpty(xbrlInfo.FinacialStatement)) return;
            string val = xbrlInfo.FinacialStatement;
            if (reportConfig == null) return;
            foreach (var bmInfo in mainDocMapping.ExtDocParts.BookmarkList)
            {
                // The header is found by bookmark name anywhere in the header tree. Bookmarks that
                // have no header in this structure are skipped.
                PRILATO.Common.DocumentHeader bm = GetBookmark(bmInfo.Name, mainDocMap.Headers);
                if (bm != null)
                {
                    foreach (var c in bmInfo.CaseList)
                    {
                        string val2;
                        if (c.ConditionList.TryGetValue("Financial Statement", out val2) && val2 == val)
                        {
                            try
                            {
                                // Unlike Switch, a matching case without a sub-structure keyed by
                                // its PartName does not end the search: later cases for the same
                                // bookmark are still tried.
                                var findSubDocMap = mainDocMap.ExtPartDocumentMaps.FirstOrDefault(m => m.Key == c.PartName);
                                if (findSubDocMap != null)
                                {
                                    Replace(mainDocMap, bm, findSubDocMap);
                                    break; // 已经找到对应的 Case 了。。替换附属底稿结构后，就可以结束了
                                }
                            }
                            catch (Exception e) { Logger.LogHelper.LogErrMsg(e); }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 按绑定语获取条目
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static PRILATO.Common.DocumentHeader GetBookmark(string bookmarkName, IEnumerable<PRILATO.Common.DocumentHeader> collection)
        {
            if (collection == null) return null;
            // Every direct item at one level is checked before any child list is searched, and the
            // first match is returned.
            var header = collection.FirstOrDefault(h => h.BookmarkName == bookmarkName);
            if (header != null) return header;
            // Descends into each header's SubHeaders in order. A null SubHeaders list is handled
            // by the null check at the top.
            foreach (PRILATO.Common.DocumentHeader cur in collection)
            {
                header = GetBookmark(bookmarkName, cur.SubHeaders);
                if (header != null) return header;
            }
            return null;
        }

        /// <summary>
        /// 替换正文结构
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void Replace(PRILATO.Common.DocumentMapInfo mainDocMap, PRILATO.Common.DocumentHeader bookmark, PRILATO.Common.DocumentMapInfo subDocMap)
        {
            List<PRILATO.Common.DocumentHeader> headers = GetHostingCollection(bookmark, mainDocMap);
            int idx = headers.IndexOf(bookmark);
            // The sub-headers are inserted before the bookmark header is removed, so they take its
            // position. For example, [A, B, C] with B replaced by [X, Y] becomes [A, X, Y, B, C]
            // and then [A, X, Y, C].
            headers.InsertRange(idx, subDocMap.Headers);
            headers.Remove(bookmark);
            // The new headers take the replaced header's Parent, which is null when it sat in the
            // top-level Headers list. That keeps GetHostingCollection consistent for them.
            foreach (var item in subDocMap.Headers) item.Parent = bookmark.Parent; // 设置新的父节点
        }

        /// <summary>
        /// 获取当前对象所在的集合
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<PRILATO.Common.DocumentHeader> GetHostingCollection(PRILATO.Common.DocumentHeader header, PRILATO.Common.DocumentMapInfo docMap)
        {
            // The returned list is the live collection, so Replace's insert and remove change the
            // structure directly.
            if (header.Parent != null) return header.Parent.SubHeaders; //如果是子级别的，从父级别的集合中获取对象
            else return docMap.Headers;  //否则，从文档结构的集合中获取对象
        }

        /// <summary>
        /// 合并映射关系
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void MergeMapping(PRILATO.Common.XbrlMapping.Mapping mainDocMapping, PRILATO.Common.ReportConfig reportConfig, PRILATO.Common.XbrlInfo xbrlInfo)
        {
            // Same early exits as MergeDocumentMap. Here, though, the bookmark does not need to
            // appear anywhere in a document structure.
            if (!(mainDocMapping.ExtDocParts != null && mainDocMapping.ExtDocParts.BookmarkList != null) || mainDocMapping.ExtDocParts.BookmarkList.Count == 0) return;
            if (xbrlInfo == null || string.IsNullOrEmpty(xbrlInfo.FinacialStatement)) return;
            string val = xbrlInfo.FinacialStatement;
            if (reportConfig == null) return;
            foreach (var bmInfo in mainDocMapping.ExtDocParts.BookmarkList)
            {
                foreach (var c in bmInfo.CaseList)
                {
                    string val2;
                    if (c.ConditionList.TryGetValue("Financial Statement", out val2) && val2 == val)
                    {
                        try
                        {
                            // The sub-mapping is selected by the matching case's PartName. When
                            // none exists, the next case of the same bookmark is tried.
                            var subDocMapping = mainDocMapping.ExtPartMappings.FirstOrDefault(m => m.Key == c.PartName);
                            if (subDocMapping != null)
                            {
                                // The part's hierarchical mappings are appended to the end of the
                                // main mapping's list, and the main list's existing entries are
                                // kept.
                                mainDocMapping.HierarchicalMappings.AddRange(subDocMapping.HierarchicalMappings);
                                break; // 已经找到对应的 Case 了。。替换附属底稿结构后，就可以结束了
                            }
                        }
                        catch (Exception e) { Logger.LogHelper.LogErrMsg(e); }
                    }
                }
            }
        }
    }
}
