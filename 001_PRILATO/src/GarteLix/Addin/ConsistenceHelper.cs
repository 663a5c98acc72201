/*
 * Keeps repeated mappings in a Word report consistent. ReloadMultiMappingInfo groups the
 * document's item mappings by concept, context and unit, and stores every group with more than one
 * member on the document. Sync later finds the edited item's group by the same composite key and
 * writes the new value into each other member, either a tagged content control or a table cell.
 * MappingCache is also stored per document; it remembers the Word object found for each item and
 * checks that it still works before reusing it. Sync returns without writing until
 * ReloadMultiMappingInfo has stored its groups.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GarteLix.Addin
{
    class ConsistenceHelper
    {
        // 加载多次映射信息  
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReloadMultiMappingInfo(Document wordDoc)
        {
            // For a non-report document this is null, and storing null makes later Sync calls
            // return at once.
            MultiMappingInfo mappingInfo = LoadMultiMappingInfo(wordDoc);

            DocumentTags<MultiMappingInfo>.Set(wordDoc, mappingInfo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static MultiMappingInfo LoadMultiMappingInfo(Document wordDoc)
        {
            using (var timer = new ProcessTimer(Logger.LogHelper, "ReloadMultiMappingInfo", 0))
            {
                DocumentInfo relatedDocInfo = DocumentInfo.Get(wordDoc);
                if (relatedDocInfo.IsReport == false)
                    return null;

                Mapping mapping = relatedDocInfo.Mapping;
                List<Item> itemMappings = mapping.GetMappingElements<Item>();

                // Groups of one item are dropped, so only items mapped more than once get a key.
                // For example, three items sharing concept X, context c1 and unit u1 form one
                // group of three.
                var multiMappingGroups = from m in itemMappings
                                         group m by new { m.Concept, m.ContextRef, m.UnitRef } into g
                                         where g.Count() > 1
                                         select g;

                MultiMappingInfo mappingInfo = new MultiMappingInfo();

                foreach (var g in multiMappingGroups)
                {
                    // This format must match the key built in Sync. A null ContextRef or UnitRef
                    // yields an empty segment, e.g. "X_c1_".
                    string key = string.Format("{0}_{1}_{2}", g.Key.Concept.ToString(), g.Key.ContextRef, g.Key.UnitRef);
                    List<Item> items = new List<Item>(g);
                    // The indexer overwrites, so if two groups format to the same string, only the
                    // later list is kept.
                    mappingInfo.MappingInfoDic[key] = items;
                }

                return mappingInfo;
            }
        }

        // 多次映射同步  
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Sync(Document wordDoc, Item itemMapping, string value)
        {
            MultiMappingInfo mappingInfo = DocumentTags<MultiMappingInfo>.Get(wordDoc);
            if (mappingInfo == null)
                return;

            // Built the same way as in LoadMultiMappingInfo. An item mapped only once finds no
            // entry, and nothing is written.
            string key = string.Format("{0}_{1}_{2}", itemMapping.Concept.ToString(), itemMapping.ContextRef, itemMapping.UnitRef);
            List<Item> multiMappings;
            if (mappingInfo.MappingInfoDic.TryGetValue(key, out multiMappings))
            {
                using (var timer = new ProcessTimer(Logger.LogHelper, "ConsistenceHelper.Sync", 0))
                {
                    MappingCache cache = MappingCache.Get(wordDoc);

                    foreach (var multiMapping in multiMappings)
                    {
                        // Reference comparison skips the item that was just edited, so only its
                        // duplicates receive the value.
                        if (multiMapping == itemMapping)
                            continue;

                        // A failure on one target is swallowed so that the remaining duplicates
                        // are still updated.
                        try
                        {
                            // A directly bound item is located through a content control. Any
                            // other item is located through a table cell.
                            if (multiMapping.IsDirectBinding)
                            {
                                ContentControl cc = cache.TryGetMappingContentControl(multiMapping);
                                if (cc != null)
                                    WordHelper.SetContentControlValue(cc, value);
                            }
                            else
                            {
                                Cell cell = cache.TryGetMappingCell(multiMapping);
                                if (cell != null)
                                    WordHelper.SetCellValue(cell, value, true, true);
                            }
                        }
                        catch
                        {
                            // ignore error
                        }
                    }
                }
            }
        }

        internal class MultiMappingInfo
        {
            /// <summary>
            /// Keys have the form "Concept_ContextRef_UnitRef", and each list holds at least two
            /// items.
            /// </summary>
            public Dictionary<string, List<Item>> MappingInfoDic;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public MultiMappingInfo()
            {
                MappingInfoDic = new Dictionary<string, List<Item>>();
            }
        }

        // facts映射缓存  
        internal class MappingCache
        {
            private Document WordDoc;
            /// <summary>
            /// Keyed by Item instance. Each entry remembers the Word object last found for that
            /// item.
            /// </summary>
            private Dictionary<Item, MappingInfo> cache;

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected MappingCache(Document wordDoc)
            {
                cache = new Dictionary<Item, MappingInfo>();
                // Lookups run against this duplicated proxy rather than the caller's object.
                // Dispose releases it.
                WordDoc = WordHelper.DuplicateDocProxy(wordDoc);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static MappingCache Get(Document wordDoc)
            {
                // One cache exists per document. It is created on the first Get and reused by
                // every later call.
                MappingCache cache = DocumentTags<MappingCache>.Get(wordDoc);
                if (cache == null)
                {
                    cache = new MappingCache(wordDoc);
                    DocumentTags<MappingCache>.Set(wordDoc, cache);
                }

                return cache;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Cell TryGetMappingCell(Item itemMapping)
            {
                MappingInfo info;

                if (cache.TryGetValue(itemMapping, out info))
                {
                    try
                    {
                        // Reading Range throws if the cached cell no longer works. The exception
                        // falls through to a fresh search, and the temporary range is released at
                        // once.
                        using (var range = info.MappedCell.Range)
                        {
                        }
                        return info.MappedCell;
                    }
                    catch
                    {
                        // ignore error
                    }
                }

                // Only the first matching cell is used. When no cell is found, any stale entry is
                // removed so it is not checked again.
                var cells = MappingUtils.GetAllMappingCells(itemMapping, WordDoc);
                if (cells != null)
                {
                    Cell cell = cells.FirstOrDefault();
                    if (cell != null)
                    {
                        cache[itemMapping] = new MappingInfo { ItemMapping = itemMapping, MappedCell = cell };
                        return cell;
                    }
                    else
                    {
                        if (cache.ContainsKey(itemMapping))
                            cache.Remove(itemMapping);
                        return null;
                    }
                }
                else
                {
                    if (cache.ContainsKey(itemMapping))
                        cache.Remove(itemMapping);
                    return null;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ContentControl TryGetMappingContentControl(Item itemMapping)
            {
                MappingInfo info;

                if (cache.TryGetValue(itemMapping, out info))
                {
                    try
                    {
                        // Same validity probe as for cells: if the cached control fails, it is
                        // looked up again by tag.
                        using (var range = info.MappedCC.Range)
                        {
                        }
                        return info.MappedCC;
                    }
                    catch
                    {
                        // ignore error..
                    }
                }

                // Controls are matched by a tag equal to the item's Id. Only the first match is
                // kept.
                using (var ccs = WordDoc.SelectContentControlsByTag(itemMapping.Id))
                {
                    var cc = ccs.FirstOrDefault();
                    if (cc != null)
                    {
                        WordHelper.ResetParentObject(cc, WordDoc);
                        cache[itemMapping] = new MappingInfo { ItemMapping = itemMapping, MappedCC = cc };
                        return cc;
                    }
                    else
                    {
                        if (cache.ContainsKey(itemMapping))
                            cache.Remove(itemMapping);
                        return null;
                    }
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Dispose()
            {
                // Releases every cached Word object before the document proxy. An error from the
                // proxy is ignored.
                foreach (var cached in this.cache.Values)
                {
                    cached.Dispose();
                }
                try
                {
                    this.WordDoc.Dispose();
                }
                catch { }
            }
        }

        internal class MappingInfo
        {
            public Item ItemMapping;

            /// <summary>
            /// An entry sets only one of these: MappedCell when created by TryGetMappingCell,
            /// MappedCC when created by TryGetMappingContentControl.
            /// </summary>
            public Cell MappedCell;
            public ContentControl MappedCC;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Dispose()
            {
                // Each release is guarded separately, so a failure on one object does not stop the
                // other from being released.
                if (MappedCC != null)
                {
                    try { MappedCC.Dispose(); } catch { }
                }

                if (MappedCell != null)
                {
                    try { MappedCell.Dispose(); }
                    catch { }
                }
            }
        }
    }
}
