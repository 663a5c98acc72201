/*
 * Keeps, for one Word document, a map from each content control ID in a table with uneven rows to
 * that table's layout: row and column counts, and for every cell the position it has among the
 * row's cells against its column position on the table grid. InitSync fills the map for every
 * table at once by parsing the whole document's OpenXML. The GetTableCache overloads and
 * GetAdjustedColIndex look entries up and, when an entry is missing or the table's size has
 * changed, read that one table again through ReadTableCache. Every read and write of the map
 * happens under syncObj, so the background InitSync and on-demand lookups can run at the same
 * time.
 */
using PRILATO.Common.Utils;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Document = NetOffice.WordApi.Document;
using Table = NetOffice.WordApi.Table;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// One instance per Word document, stored on the document through DocumentTags and obtained
    /// with Get rather than constructed directly.
    /// </summary>
    class UnuniformedTableCache
    {
        /// <summary>
        /// Proxy set only in Get, from WordHelper.DuplicateDocProxy, and read by InitSync to fetch
        /// the document's OpenXML.
        /// </summary>
        Document wordDoc;
        /// <summary>
        /// Guards cache. ReadTableCache takes this lock again while its callers already hold it,
        /// which works because C# locks are re-entrant on the same thread.
        /// </summary>
        object syncObj = new object();

        /// <summary>
        /// Key is a content control ID produced by SdtIdHelper.ConvertSdtIdValToCCId. Several keys
        /// share one TableCache object: one for each cell placeholder and one for each row-level
        /// control of the table.
        /// </summary>
        Dictionary<string, TableCache> cache = new Dictionary<string, TableCache>();


        /// <summary>
        /// 从Doc对象中获取当前文档的UnuniformedTableCache对象，如果还没有，就新建一个并保存到Doc对象中
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        public static UnuniformedTableCache Get(Document wordDoc)
        {
            // On the first call for a document it creates the instance and attaches it, so later
            // calls with the same document return the same cache.
            var res = DocumentTags<UnuniformedTableCache>.Get(wordDoc);
            if (res == null)
            {
                res = new UnuniformedTableCache();
                res.wordDoc = WordHelper.DuplicateDocProxy(wordDoc);
                DocumentTags<UnuniformedTableCache>.Set(wordDoc, res);
            }
            return res;
        }

        public void Init()
        {
            // Returns at once and runs InitSync on a thread-pool task. Lookups made before it
            // finishes find no entry and read the table themselves.
            System.Threading.Tasks.Task.Factory.StartNew(InitSync);
        }

        /// <summary>
        /// 初始化此文档中所有不规则表格信息。
        /// </summary>
        public void InitSync()
        {
            using (var timer = new ProcessTimer(Logger.LogHelper, "打开Word包", 0))
            {
                // The whole document's XML is fetched from Word before the lock is taken, so only
                // the parsing and the map writes wait on other users of the cache.
                var ooxml = wordDoc.WordOpenXML;
                lock (syncObj)
                using (Stream stream = OpcHelper.GetPackageStreamFromRange(ooxml))
                using (WordprocessingDocument doc = WordprocessingDocument.Open(stream, true))
                {
                    //获取每个表格的信息：
                    //《正文规则》：表格中的所有内容必须是在一个内容控件里面的，不可以单独一个表格行是一个内容控件，各个表格行的计数是单独进行的
                    var tables = doc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Table>();
                    foreach (var table in tables)
                    {
                        var ccs = table.Descendants<SdtElement>();
                        // Tables that contain no content control get no entry. Any later lookup
                        // for them goes through ReadTableCache.
                        if (!ccs.Any())
                        {
                            continue;
                        }

                        //计算该表格的行列数
                        var gridColumnCount = table.Descendants<GridColumn>().Count();   //总列数

                        var rows = table.Descendants<TableRow>();
                        var maxColIndex = 0;
                        // maxColIndex becomes the largest number of direct TableCell or SdtCell
                        // children in any row. For rows of 3, 2 and 4 cells it is 4.
                        foreach (var row in rows)
                        {
                            var colCount = 0;
                            foreach (var ele in row.ChildElements)
                            {
                                if (ele is TableCell || ele is SdtCell)
                                {
                                    colCount++;
                                }
                            }
                            if (colCount > maxColIndex)
                            {
                                maxColIndex = colCount;
                            }
                        }

                        TableCache tableCache = new TableCache()
                        {
                            GridColumnCount = gridColumnCount,
                            MaxColumnIndex = maxColIndex,
                            Placeholders = new Dictionary<string, PlaceholderCache>(),
                            CellMapDic = new Dictionary<System.Drawing.Point, System.Drawing.Point>()
                        };
                        // Second pass over the same rows. Rows and cells are counted from 1, in
                        // document order.
                        var rowIndex = 0;
                        foreach (var row in rows)
                        {
                            rowIndex = rowIndex + 1;
                            var colIndex = 0;
                            var adjustedIndex = 0;
                            var gridSpan = 0;

                            List<string> ccIds = new List<string>();
                            foreach (var ele in row.ChildElements)
                            {
                                if (ele is TableCell || ele is SdtCell)
                                {
                                    colIndex = colIndex + 1;
                                    // adjustedIndex advances by the span of the previous cell. A
                                    // row whose first cell spans 2 grid columns, followed by two
                                    // plain cells, gives colIndex 1, 2, 3 mapped to adjustedIndex
                                    // 1, 3, 4. A span of 0 (none) or 1 advances by one.
                                    if (gridSpan == 0)
                                        adjustedIndex = adjustedIndex + 1;
                                    else
                                        adjustedIndex = adjustedIndex + gridSpan;

                                    // A cell counts as a placeholder when any SdtId lies beneath
                                    // it, whether the cell is itself a content control or contains
                                    // one. The first SdtId found supplies the ID.
                                    var sid = ele.Descendants<SdtId>().FirstOrDefault();
                                    if (sid != null)
                                    {
                                        var pCache = new PlaceholderCache()
                                        {
                                            RowIndex = rowIndex,
                                            ColIndex = colIndex,
                                            CCId = SdtIdHelper.ConvertSdtIdValToCCId(sid.Val.Value)
                                        };
                                        pCache.AdjustedColIndex = adjustedIndex;

                                        // A repeated ID overwrites the earlier entry, so the last
                                        // cell carrying that ID wins.
                                        tableCache.Placeholders[pCache.CCId] = pCache;
                                        ccIds.Add(pCache.CCId);
                                    }

                                    var pxPoint = new System.Drawing.Point(rowIndex, colIndex);
                                    var adjPoint = new System.Drawing.Point(rowIndex, adjustedIndex);
                                    // Every cell gets a mapping, whether or not it holds a
                                    // placeholder. This lets GetAdjColIndex translate any cell
                                    // position.
                                    tableCache.CellMapDic[pxPoint] = adjPoint;


                                    // The span is kept only so the next cell's adjustedIndex can
                                    // use it. It is reset to 0 for cells without a GridSpan.
                                    var gscell = ele.Descendants<GridSpan>().FirstOrDefault();
                                    if (gscell != null)
                                        gridSpan = gscell.Val.Value;
                                    else
                                        gridSpan = 0;
                                }
                            }

                            // A row wrapped in a row-level content control (SdtRow > SdtContentRow
                            // > TableRow) also makes that control's ID a key for this table.
                            if (row.Parent is SdtContentRow content)
                            {
                                if (content.Parent is SdtRow rcontent)
                                {
                                    var sid = rcontent.Descendants<SdtId>().FirstOrDefault();
                                    if (sid != null)
                                    {
                                        var ccId = SdtIdHelper.ConvertSdtIdValToCCId(sid.Val.Value);
                                        cache[ccId] = tableCache;
                                    }
                                }

                            }
                        }

                        // All placeholder IDs point at the same TableCache object, so a lookup
                        // through any placeholder reaches the whole table's layout.
                        foreach (var ccid in tableCache.Placeholders.Keys)
                        {
                            cache[ccid] = tableCache;
                        }

                        // Here MaxRowIndex is the number of rows counted in the XML.
                        tableCache.MaxRowIndex = rowIndex;
                    }
                }
            }
        }



        /// <summary>
        /// Layout of one table. It is shared by every cache key that belongs to that table.
        /// </summary>
        internal class TableCache
        {
            /// <summary>
            /// 最终展示给用户看到的最大列的索引。也就是表格中最大生成的单元格的个数，也是用户在界面上看到的单元格个数。
            /// </summary>
            public int MaxColumnIndex;

            /// <summary>
            /// AS中定义的Grid不规则表格的最大列的个数
            /// </summary>
            public int GridColumnCount;
            /// <summary>
            /// Set from the counted rows in InitSync, and from Word's wdMaximumNumberOfRows in
            /// ReadTableCache.
            /// </summary>
            public int MaxRowIndex;

            /// <summary>
            /// 单元格中定义的单元格的XY坐标 -> 实际的随着不规则单元格调整后的XY坐标
            /// 仅用来处理客户那里不规则的单元格带占位符的情况，一旦出现这种情况，直接报错
            /// </summary>
            public Dictionary<System.Drawing.Point, System.Drawing.Point> CellMapDic;

            /// <summary>
            /// CCID为key
            /// </summary>
            public Dictionary<string, PlaceholderCache> Placeholders;



            /// <summary>
            /// 根据Grid最大列索引和Grid最大行索引获取其在XML表格里面的索引
            /// </summary>
            /// <param name="rowIndex"></param>
            /// <param name="colIndex"></param>
            /// <returns></returns>
            /// <exception cref="Exception"></exception>
            public int GetAdjColIndex(int rowIndex, int colIndex)
            {
                // Both indexes are 1-based cell positions within a row. With the mapping
                // (2,2)->(2,3), the call GetAdjColIndex(2, 2) returns 3. A position that was never
                // recorded, such as a column past the row's last cell, throws.
                var point = new System.Drawing.Point(rowIndex, colIndex);
                if (CellMapDic.TryGetValue(point, out var adjPoint))
                {
                    return adjPoint.Y;
                }
                else
                {
                    throw new Exception($"不规则表格计算错误，给定的索引是第{rowIndex}行，第{colIndex}列");
                }
            }
        }

        /// <summary>
        /// One placeholder cell. RowIndex and ColIndex are 1-based positions among the row's cells;
        /// AdjustedColIndex is the matching grid column.
        /// </summary>
        internal class PlaceholderCache
        {
            public string CCId;
            public int ColIndex;
            public int RowIndex;
            public int AdjustedColIndex;
        }


        /// <summary>
        /// 获取某个表格中不规则单元格中调整后的列索引
        /// </summary>
        /// <param name="placeholder"></param>
        /// <param name="colIndex">广大程序员常认为的列索引，是把不规则单元格合并起来的实际索引</param>
        /// <returns>能表示实际的Xml表格里面的索引的列索引</returns>
        public int GetAdjustedColIndex(ContentControl placeholder, int colIndex)
        {
            // The colIndex argument only decides whether the cached entry is still current. The
            // value returned is always the placeholder's own AdjustedColIndex, either from the
            // cache or from a fresh read.
            var ccId = placeholder.ID;
            lock (syncObj)
            {
                if (cache.TryGetValue(ccId, out var tableCache))
                {
                    if (tableCache.Placeholders.TryGetValue(ccId, out var phCache))
                    {
                        if (phCache.ColIndex == colIndex)
                            return phCache.AdjustedColIndex;    //如果给出的这个coIndex的值和之前步骤缓存的算出来的值是是相同的，表示内容如果没有被修改过的，直接使用即可，如果被修改过了，那么还需要继续计算。
                    }
                }


                //如果说给了这个值，但是这个不规则单元格中的内容在处理的过程中已经被改变了，那么还需要调整

                if (tableCache != null)
                {
                    // Removes every placeholder key of the outdated table, so no other placeholder
                    // keeps pointing at the stale layout.
                    foreach (var ccid in tableCache.Placeholders.Keys)
                    {
                        if (cache.ContainsKey(ccid))
                            cache.Remove(ccid);
                    }
                }

                using (var range = placeholder.Range)
                {
                    // Word collections are 1-based, so this is the first table that the
                    // placeholder's range lies in.
                    var table1 = range.Tables[1];
                    tableCache = ReadTableCache(table1);  //这里ReadTableCache 已经缓存了placeholder的cache了。

                    foreach (var ccid in tableCache.Placeholders.Keys)
                    {
                        cache[ccid] = tableCache;
                    }
                    // If the fresh read does not contain this placeholder's ID, the dictionary
                    // indexer throws KeyNotFoundException.
                    return tableCache.Placeholders[ccId].AdjustedColIndex;
                }
            }
        }


        /// <summary>
        /// 处理ContentControl在Table中的索引坐标
        /// </summary>
        /// <param name="placeholder"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        internal TableCache GetTableCache(ContentControl placeholder)
        {
            // Returns the cached table if the ID is present, without checking whether the table
            // has since changed size. Otherwise it reads the enclosing table and caches it under
            // all of its placeholder IDs.
            var ccId = placeholder.ID;
            lock (syncObj)
            {
                if (cache.TryGetValue(ccId, out var tableCache))
                {
                    return tableCache;
                }

                using (var range = placeholder.Range)
                {
                    var table1 = range.Tables[1];
                    tableCache = ReadTableCache(table1);
                    foreach (var ccid in tableCache.Placeholders.Keys)
                    {
                        cache[ccid] = tableCache;
                    }
                    return tableCache;
                }
            }
        }


        /// <summary>
        /// 显示/拖拽了不规则表格的某个行/列的情况，程序需要判断是否完整显示了本表格（修改不规则表格更复杂，需要重绘和判断用户删掉了占位符等情况）
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        internal TableCache GetTableCache(Table table)
        {
            // Unlike the content-control overload, this one checks that a cached entry is still
            // current by comparing it with Word's row and column counts before returning it.
            lock (syncObj)
            using (var range = table.Range)
            {
                var maxColIndex = (int)range.Information(WdInformation.wdMaximumNumberOfColumns);   //这个值有可能是因为不规则表格导致null，所以直接使用匈牙利命名法定义的int类型进行强制类型转换
                var maxRwIndex = (int)range.Information(WdInformation.wdMaximumNumberOfRows);

                using (var ctts = range.ContentControls)
                {
                    // The first content control in the table stands as the lookup key for the
                    // whole table, since every placeholder of a table maps to the same TableCache.
                    var cc = ctts.FirstOrDefault();

                    if (cc != null)
                    {
                        var ccId = cc.ID;
                        if (cache.TryGetValue(ccId, out var tableCache))
                        {
                            //缓存的信息可能是没有增加列之前的信息
                            if (tableCache.MaxColumnIndex == maxColIndex && tableCache.MaxRowIndex == maxRwIndex)
                            {
                                return tableCache;
                            }

                            //缓存的信息没有增加列之前的信息
                            foreach (var ccid in tableCache.Placeholders.Keys)
                            {
                                if (cache.ContainsKey(ccid))
                                    cache.Remove(ccid);
                            }
                            // Re-reads the table after the stale keys have been removed, then
                            // registers the new layout under the current placeholder IDs.
                            tableCache = ReadTableCache(table);
                            foreach (var ccid in tableCache.Placeholders.Keys)
                            {
                                cache[ccid] = tableCache;
                            }
                            return tableCache;
                        }
                        else
                        {
                            tableCache = ReadTableCache(table);
                            foreach (var ccid in tableCache.Placeholders.Keys)
                            {
                                cache[ccid] = tableCache;
                            }
                            return tableCache;
                        }

                    }
                    else
                    {
                        //没有占位符的情况，不给于缓存
                        return ReadTableCache(table);
                    }
                }
            }
        }



        #region 新增列

        /// <summary>
        /// 从word11/document.xml的OpenXml读取的单个不规则表格状态
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private TableCache ReadTableCache(Table table)
        {
            // Serializes table reads done through this method. InitSync takes the same lock.
            lock (syncObj)
            {
                // Works on the OpenXML of this one table's range rather than the whole document,
                // so its counts describe only this table.
                using (var timer = new ProcessTimer(Logger.LogHelper, "从AS中读表格内容", 0))
                using (var range = table.Range)
                {
                    var tableOoxml = range.WordOpenXML;
                    var ret = new TableCache();
                    // Provisional value. It is replaced below by the largest cell count found in
                    // any row.
                    ret.MaxColumnIndex = (int)range.Information(WdInformation.wdMaximumNumberOfColumns);   //这个值有可能是因为不规则表格导致null，所以直接使用匈牙利命名法定义的int类型进行强制类型转换
                    ret.Placeholders = new Dictionary<string, PlaceholderCache>();
                    ret.CellMapDic = new Dictionary<System.Drawing.Point, System.Drawing.Point>();
                    ret.MaxRowIndex = (int)range.Information(WdInformation.wdMaximumNumberOfRows);

                    using (Stream stream = OpcHelper.GetPackageStreamFromRange(tableOoxml))
                    using (WordprocessingDocument doc = WordprocessingDocument.Open(stream, true))
                    {
                        //计算该表格的行列数
                        ret.GridColumnCount = doc.MainDocumentPart.Document.Body.Descendants<GridColumn>().Count();   //总列数

                        #region 计算出最大列数

                        //计算该表格实际上最大的列数有多少（接近用户所看到的表格的列数），注：Word OpenXml 默认没有表格的宽度的值。
                        var rows = doc.MainDocumentPart.Document.Body.Descendants<TableRow>();
                        var maxColIndex = 0;
                        foreach (var row in rows)
                        {
                            var colCount = 0;
                            foreach (var ele in row.ChildElements)
                            {
                                if (ele is TableCell || ele is SdtCell)
                                {
                                    colCount++;
                                }
                            }
                            if (colCount > maxColIndex)
                            {
                                maxColIndex = colCount;
                            }
                        }
                        //maxColIndex 变为算出来的最大列数
                        ret.MaxColumnIndex = maxColIndex;

                        #endregion

                        #region 计算每一个占位符的坐标

                        //遍历所有不规则表格的占位符，算出其实际的列索引和缓冲起来。
                        var rowIndex = 0;
                        // Same indexing as in InitSync. For example, a first cell spanning 3 grid
                        // columns puts the second cell at adjusted column 4.
                        foreach (var row in rows)
                        {
                            rowIndex = rowIndex + 1;
                            var colIndex = 0;
                            var adjustedIndex = 0;
                            var gridSpan = 0;
                            List<string> ccIds = new List<string>();  //临时用来记录

                            foreach (var ele in row.ChildElements)
                            {
                                if (ele is TableCell || ele is SdtCell)
                                {
                                    colIndex = colIndex + 1;
                                    if (gridSpan == 0)
                                        adjustedIndex = adjustedIndex + 1;
                                    else
                                        adjustedIndex = adjustedIndex + gridSpan;

                                    var sid = ele.Descendants<SdtId>().FirstOrDefault();
                                    if (sid != null)
                                    {
                                        var pCache = new PlaceholderCache()
                                        {
                                            RowIndex = rowIndex,
                                            ColIndex = colIndex,
                                            CCId = SdtIdHelper.ConvertSdtIdValToCCId(sid.Val.Value)
                                        };
                                        pCache.AdjustedColIndex = adjustedIndex;

                                        ret.Placeholders[pCache.CCId] = pCache;
                                        ccIds.Add(pCache.CCId);
                                    }

                                    //实际生成的表格行列索引
                                    var pxPoint = new System.Drawing.Point(rowIndex, colIndex);
                                    //实际不规则表格中的索引值，它只是Grid Table里面的值，不等于实际的word表格里面的索引值
                                    var adjPoint = new System.Drawing.Point(rowIndex, adjustedIndex);
                                    ret.CellMapDic[pxPoint] = adjPoint;

                                    //下一个循环的gridSpan的值的变化
                                    var gscell = ele.Descendants<GridSpan>().FirstOrDefault();
                                    if (gscell != null)
                                        gridSpan = gscell.Val.Value;
                                    else
                                        gridSpan = 0;

                                }
                            }

                            if (row.Parent is SdtContentRow content)
                            {
                                if (content.Parent is SdtRow rcontent)
                                {
                                    var sid = rcontent.Descendants<SdtId>().FirstOrDefault();
                                    if (sid != null)
                                    {
                                        var ccId = SdtIdHelper.ConvertSdtIdValToCCId(sid.Val.Value);
                                        // A row-level content control ID is registered straight
                                        // into the shared cache, even before this method returns.
                                        cache[ccId] = ret;
                                    }
                                }

                            }

                        }
                        #endregion

                        //缓存此TableCache到cache集合里面
                        foreach (var ccid in ret.Placeholders.Keys)
                        {
                            cache[ccid] = ret;
                        }
                    }

                    // The map is already updated at this point. Callers re-registering the result
                    // only repeat the same assignments.
                    return ret;
                }
            }
        }


        #endregion

    }
}
