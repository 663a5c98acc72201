/*
 * Finds Word content controls that act as placeholders and caches, per tag, where each one sits
 * inside a table. Init scans every table once and records controls whose tag starts with the
 * Placeholder mapping type name. Get returns the cached list for a tag, or on a miss searches the
 * whole document for that tag and caches the result. Each entry keeps the hosting table, its range
 * bounds, the cell, the row and column, and a column index corrected through UnuniformedTableCache
 * when the table is not uniform. Dispose releases the hosting table of every cached entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi;

namespace GarteLix.Addin.RibbonHandlers
{
    class PlaceholderInfoCache
    {
        /// <summary>
        /// Maps a placeholder tag to every entry found for it, since several controls may share one
        /// tag; a stored empty list means the document was already searched and had no match.
        /// </summary>
        private Dictionary<string, List<PlaceholderInfo>> cache;

        private Document wordDoc;
        /// <summary>
        /// Only keeps the document and an empty cache; nothing is scanned until Init or Get is
        /// called.
        /// </summary>
        public PlaceholderInfoCache(Document wordDoc)
        {
            cache = new Dictionary<string, List<PlaceholderInfo>>();

            this.wordDoc = wordDoc;
        }

        public void Init()
        {
            // Because Get returns any existing list unchanged, a tag cached here is never searched
            // again, so controls with that tag outside tables are not added later by Get.
            using (var timer = new ProcessTimer(Logger.LogHelper, "PlaceholderInfoCache.Init", 0))
            {
                //获取多出辛巴表，缓存表内占位符
                using (Tables tables1 = wordDoc.Tables)
                {
                    foreach (Table table in tables1)
                    {
                        WordHelper.ResetParentObject(table, wordDoc);

                        using (var tableRange = table.Range)
                        {
                            // The table bounds are read once per table and shared by all of its
                            // placeholders, so they go stale after edits until
                            // ReFetchHostingTableRange is called.
                            int rangeStart = tableRange.Start;
                            int rangeEnd = tableRange.End;
                            ContentControls cctrls1 = tableRange.ContentControls;

                            foreach (ContentControl cctrl in cctrls1)
                            {
                                string tag = cctrl.Tag;

                                // The prefix test ignores case, and controls with a null tag or
                                // another prefix are skipped.
                                if (tag != null && tag.StartsWith(MappingElementType.Placeholder.ToString(), StringComparison.OrdinalIgnoreCase))
                                {
                                    var cctrlRange = cctrl.Range;
                                    var info = new PlaceholderInfo();
                                    info.Id = tag;
                                    info.HostingTable = table;
                                    info.HostingTableRangeStart = rangeStart;
                                    info.HostingTableRangeEnd = rangeEnd;
                                    Cell hostingCell = null;
                                    // Reading the cells can throw when the control spans several
                                    // cells or only holds a row mark; hostingCell then stays null.
                                    try
                                    {
                                        Cells cells = cctrlRange.Cells;
                                        hostingCell = cctrlRange.Cells.FirstOrDefault();
                                        WordHelper.ResetParentObject(hostingCell, wordDoc);
                                        info.Cell = hostingCell;
                                    }
                                    catch
                                    {
                                        //当占位符的起始和结束字符在辛巴表内；但不在同1个单元格内，或者只包含行标记时，获取的Cell时null。导致程序无法正常工作。
                                        //此情况比较罕见，但也考虑支持。获取占位符的宿主单元格，取第1个为基准单元格，以后其它位置可能需要；添加代码提取之。
                                    }
                                    
                                    // In Init an entry without a resolved cell is dropped and
                                    // never cached.
                                    if (hostingCell != null)
                                    {
                                        info.ColIndex = hostingCell.ColumnIndex;
                                        info.RowIndex = hostingCell.RowIndex;

                                        // In a table with merged cells, ColumnIndex may not match
                                        // the logical column, so the corrected index and the
                                        // table's cache come from UnuniformedTableCache; in a
                                        // uniform table both indices are equal.
                                        if (!info.HostingTable.Uniform)
                                        {
                                            //1、所有对辛巴表的行、列操作，都会使得Word的Table、Row、Cell对象失效。
                                            //   所以用RowIndex和ColIndex定位，用Cache来拿对象
                                            //2、单元格合并后导致的错列问题，再AdjustedColIndex中解决
                                            var ununiformedTableCache = UnuniformedTableCache.Get(cctrlRange.Document);
                                            info.AdjustedColIndex = ununiformedTableCache.GetAdjustedColIndex(cctrl, info.ColIndex);
                                            info.TableCache = ununiformedTableCache.GetTableCache(cctrl);
                                        }
                                        else
                                        {
                                            info.AdjustedColIndex = info.ColIndex;
                                        }

                                        List<PlaceholderInfo> infos;
                                        // Appends to the existing list, so two controls with the
                                        // same tag in different tables end up in one list.
                                        if (cache.TryGetValue(tag, out infos))
                                        {
                                            infos.Add(info);
                                        }
                                        else
                                        {
                                            infos = new List<PlaceholderInfo>();
                                            infos.Add(info);
                                            cache[tag] = infos;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// A cache hit returns the stored list itself, so callers that change it also change the
        /// cache.
        /// </summary>
        public List<PlaceholderInfo> Get(string placeholderId)
        {
            List<PlaceholderInfo> infos;
            if (cache.TryGetValue(placeholderId, out infos)) return infos;

            using (var cctrls = wordDoc.SelectContentControlsByTag(placeholderId))
            {
                infos = new List<PlaceholderInfo>();
                // The list is stored before the loop, so a tag with zero matching controls still
                // caches an empty list and skips the search next time.
                cache[placeholderId] = infos;

                foreach (ContentControl cctrl in cctrls)
                {
                    var cctrlRange = cctrl.Range;
                    var info = new PlaceholderInfo();
                    info.Id = placeholderId;
                    // Takes the first table containing the control, or null outside any table; in
                    // that case the range bounds stay 0.
                    info.HostingTable = cctrlRange.Tables.FirstOrDefault();
                    if (info.HostingTable != null)
                    {
                        WordHelper.ResetParentObject(info.HostingTable, wordDoc);
                        using (var hostingTableRange = info.HostingTable.Range)
                        {
                            info.HostingTableRangeStart = hostingTableRange.Start;
                            info.HostingTableRangeEnd = hostingTableRange.End;
                        }
                    }

                    
                    Cell hostingCell = null;
                    try
                    {
                        using (var cells = cctrlRange.Cells)
	                    {
                            hostingCell = cctrlRange.Cells.FirstOrDefault();
                            WordHelper.ResetParentObject(hostingCell, wordDoc);
                            info.Cell = hostingCell;
	                    }
                    }
                    catch
                    {
                        //当占位符的起始和结束字符在辛巴表内；但不在同1个单元格内，或者只包含行标记时，获取的Cell时null。导致程序无法正常工作。
                        //此情况比较罕见，但也考虑支持。获取占位符的宿主单元格，取第1个为基准单元格，以后其它位置可能需要；添加代码提取之。
                    }

                    // Unlike Init, Get keeps an entry even when no cell was found; its row, column
                    // and adjusted column then stay 0.
                    if (hostingCell != null)
                    {
                        info.ColIndex = hostingCell.ColumnIndex;
                        info.RowIndex = hostingCell.RowIndex;

                        //1、所有对辛巴表的行、列操作，都会使得Word的Table、Row、Cell对象失效。
                        //   所以用RowIndex和ColIndex定位，用Cache来拿对象
                        //2、单元格合并后导致的错列问题，再AdjustedColIndex中解决
                        var ununiformedTableCache = UnuniformedTableCache.Get(cctrlRange.Document);
                        if (!info.HostingTable.Uniform)
                        {
                            info.AdjustedColIndex = ununiformedTableCache.GetAdjustedColIndex(cctrl, info.ColIndex);
                            info.TableCache = ununiformedTableCache.GetTableCache(cctrl);
                        }
                        else
                        {
                            info.AdjustedColIndex = info.ColIndex;
                        }
                    }

                    // Every control returned for the tag is added, whether or not it lies in a
                    // table.
                    infos.Add(info);
                }
            }

            return infos;
        }

        /// <summary>
        /// Each entry's HostingTable is disposed on its own, and exceptions are swallowed so the
        /// remaining entries are still processed. Entries from one table in Init share one Table
        /// object, so it may be disposed more than once.
        /// </summary>
        public void Dispose()
        {
            foreach (var kvp in cache)
            {
                foreach (var info in kvp.Value)
                {
                    try
                    {
                        info.HostingTable.Dispose();
                    }
                    catch
                    {
                    }
                }
            }

        }


        /// <summary>
        /// A snapshot of one placeholder control's location, taken when it was cached.
        /// </summary>
        public class PlaceholderInfo
        {
            public string Id { get; set; }
            public int RowIndex { get; set; }
            public int ColIndex { get; set; }
            public Cell Cell { get; set; }
            /// <summary>
            /// The column after correction for merged cells; equal to ColIndex in uniform tables.
            /// </summary>
            public int AdjustedColIndex { get; set; }
            /// <summary>
            /// Set only for non-uniform tables; otherwise it stays null.
            /// </summary>
            public UnuniformedTableCache.TableCache TableCache { get; set; }

            public Table HostingTable { get; set; }
            /// <summary>
            /// Document character offsets of the hosting table as last read; both become -1 when a
            /// refetch fails.
            /// </summary>
            public int HostingTableRangeStart { get; set; }
            public int HostingTableRangeEnd { get; set; }

            /// <summary>
            /// Rereads the bounds from the live table, for use after edits have moved text around
            /// it.
            /// </summary>
            public void ReFetchHostingTableRange()
            {
                try
                {
                    using (var rng = HostingTable.Range)
                    {
                        HostingTableRangeStart = rng.Start;
                        HostingTableRangeEnd = rng.End;
                    }
                }
                catch
                {
                    //辛巴表不存在，设置为-1才终止查找
                    //而不是保持原值，避免误判在辛巴表内
                    HostingTableRangeStart = -1;
                    // Example: with both bounds at -1, a position such as 5 cannot fall between
                    // them, so no search treats it as inside a table that no longer exists.
                    HostingTableRangeEnd = -1;
                }
            }
        }
    }
}
