/*
 * Finds the Word table cells, ranges and content controls that belong to XBRL mapping elements,
 * orders mapping trees by where their elements appear in the document, and builds an XBRL instance
 * from a mapping. A value cell is found where a row header control (PlaceholderX) meets a column
 * header control (PlaceholderY), or, in the fallbacks, from an enclosing tuple control or the cell
 * next to a row header. In tables that are not uniform, column indexes are converted through
 * UnuniformedTableCache so that merged or split cells line up with header columns. GetMappingRange
 * feeds MappingEleComparer, which SortMapping uses. GetCellMappings uses GetPlaceholders to assign
 * each cell of a table to an Item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using XBRLKernel;

namespace PRILATO.Common.XbrlMapping
{
    internal class MappingUtils
    {
        /// <summary>
        ///     对映射树排序，父节点排在子节点之前，后面出现的节点排在之前的节点后面
        /// </summary>
        /// <param name="mapping"></param>
        /// <param name="doc"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SortMapping(Mapping mapping, Document doc)
        {
            // One comparer serves the whole recursive sort. It finds both elements' document
            // ranges again on every comparison, and elements with no range sort after those that
            // have one.
            var comparer = new MappingEleComparer(doc, mapping);
            SortMapping(mapping.HierarchicalMappings, comparer);
        }

        /// <summary>
        ///     递归对列表排序
        /// </summary>
        /// <param name="mappingEles"></param>
        /// <param name="comparer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SortMapping(List<MappingElementBase> mappingEles, MappingEleComparer comparer)
        {
            // Only siblings are compared with each other, so each level is ordered on its own and
            // a child is never moved across its parent. List.Sort is not stable, so elements with
            // equal start positions, or with no range at all, may swap places.
            mappingEles.Sort(comparer);
            foreach (var item in mappingEles)
            {
                // Leaf elements have null Children, which ends the recursion.
                if (item.Children != null)
                    SortMapping(item.Children, comparer);
            }
        }

        /// <summary>
        ///     获取项目映射对应的第一个Cell对象
        /// </summary>
        /// <param name="itemMapping"></param>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Cell GetFirstMappingCell(Item itemMapping, Document wordDoc)
        {
            // When both headers are set, the cell is their intersection. Otherwise the else branch
            // tries a parent tuple plus the column header, then the row header alone.
            if (!string.IsNullOrEmpty(itemMapping.PlaceholderX) && !string.IsNullOrEmpty(itemMapping.PlaceholderY))
            {
                //只有两个都存在才需要定位,并且即使在UT或MCT中, T/M也都是在同一张表内,不会出现MCT中,T/M不在同一个表中.
                //一定在同一张表内,不可能分开的情况, 通过列表的定义知道.
                var ccRowPhX = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderX).FirstOrDefault();
                var ccColPhY = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderY).FirstOrDefault();
                try
                {
                    // If either control is missing, nothing is returned in this block: the finally
                    // still disposes whatever was found, and the method returns null at the end.
                    if (ccRowPhX != null && ccColPhY != null)
                    {
                        var tableRowPhX = ccRowPhX.Range.Tables.FirstOrDefault();
                        var tableColPhY = ccColPhY.Range.Tables.FirstOrDefault();
                        // Two tables are treated as the same table when their ranges start at the
                        // same position. Headers in different tables give no cell.
                        if (tableRowPhX != null && tableColPhY != null && tableRowPhX.Range.Start == tableColPhY.Range.Start)
                        {
                            var rangePhX = ccRowPhX.Range;
                            var rangePhY = ccColPhY.Range;

                            // Cells[1] is the cell holding the control. The row comes from the row
                            // header and the column comes from the column header.
                            var phXRowIdx = rangePhX.Cells[1].RowIndex;
                            var phXColIdx = rangePhX.Cells[1].ColumnIndex;
                            var phYColIdx = rangePhY.Cells[1].ColumnIndex;
                            UnuniformedTableCache.TableCache tableCache = null;
                            // In a table that is not uniform, the raw ColumnIndex depends on how
                            // each row is split. The column header's column and the row cells'
                            // columns are therefore both converted to grid columns before they are
                            // compared.
                            if (tableRowPhX.Uniform == false)
                            {
                                var cache = UnuniformedTableCache.Get(wordDoc);
                                tableCache = cache.GetTableCache(ccColPhY);
                                phYColIdx = cache.GetAdjustedColIndex(ccColPhY, phYColIdx);
                                phXColIdx = tableCache.GetAdjColIndex(phXRowIdx, phXColIdx);
                            }
                            // Expanding the range to the whole row lets the loop visit every cell
                            // on the row header's row. For example, a row header in row 3 and a
                            // column header in grid column 4 give the cell in row 3 whose grid
                            // column is 4.
                            rangePhX.Expand(WdUnits.wdRow);
                            //遍历单元格，找到列与ccColPhY对应的单元格
                            using (var cells = rangePhX.Cells)
                            {
                                foreach (Cell cell in cells)
                                {
                                    var idx = cell.ColumnIndex;
                                    if (tableCache != null)
                                        idx = tableCache.GetAdjColIndex(phXRowIdx, idx);
                                    if (idx == phYColIdx)
                                    {
                                        // The returned cell is reparented onto the document,
                                        // because the content controls it was reached through are
                                        // disposed in the finally below.
                                        cell.ResetParentObject(wordDoc);
                                        return cell;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Errors from disposing are swallowed, so a failure on one control does not
                    // stop the other from being disposed or hide the value being returned.
                    if (ccRowPhX != null)
                    {
                        try
                        {
                            ccRowPhX.Dispose();
                        }
                        catch { }
                    }
                    if (ccColPhY != null)
                    {
                        try
                        {
                            ccColPhY.Dispose();
                        }
                        catch { }
                    }
                }
            }
            else
            {
                //更加常见的情况：ph存在，但是定位的数组没有在taxonomy中体现出来
                var ancestorTuple = itemMapping.Parent as Tuple;
                // This branch runs when there is no row header but the item sits under a tuple.
                // The column still comes from the column header, while the row comes from the
                // first row of the tuple's content control.
                if (!string.IsNullOrEmpty(itemMapping.PlaceholderY) && ancestorTuple != null)
                {
                    // The tuple's content control is tagged with the tuple's Id.
                    var ccTuple = wordDoc.SelectContentControlsByTag(ancestorTuple.Id).FirstOrDefault();
                    var ccColPhY = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderY).FirstOrDefault();
                    try
                    {
                        if (ccTuple != null && ccColPhY != null)
                        {
                            var tableTuple = ccTuple.Range.Tables.FirstOrDefault();
                            var tableColPhY = ccColPhY.Range.Tables.FirstOrDefault();
                            if (tableTuple != null && tableColPhY != null && tableTuple.Range.Start == tableColPhY.Range.Start)
                            {
                                var phYColIdx = ccColPhY.Range.Cells[1].ColumnIndex;
                                if (!tableTuple.Uniform)
                                {
                                    var cache = UnuniformedTableCache.Get(wordDoc);
                                    var tableCache = cache.GetTableCache(ccColPhY);
                                    //仅当ccColPhY位于货币轴时需要调整phYColIdx，否则tableTuple的边界问题会导致找不到element
                                    if (tableCache.GridColumnCount == tableCache.MaxColumnIndex) phYColIdx = cache.GetAdjustedColIndex(ccColPhY, phYColIdx);
                                }
                                //issue#14生成Actual Document的时候出错。
                                Row firstRow = null;

                                // If Rows[1] succeeds but no cell in that row matches the column,
                                // the catch does not run and the method ends up returning null.
                                try
                                {
                                    //首先尝试用表头行去定位phY对应的单元格。但是这样跨页表格会找不到，添加后续处理（下面的catch块）
                                    firstRow = ccTuple.Range.Rows[1];
                                    if (firstRow != null)
                                    {
                                        var cells = firstRow.Cells;
                                        foreach (Cell cell in cells)
                                        {
                                            // Here the header row's cells are compared by raw
                                            // ColumnIndex, while phYColIdx may already have been
                                            // converted above.
                                            if (cell.ColumnIndex == phYColIdx)
                                            {
                                                cell.ResetParentObject(wordDoc);
                                                return cell;
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                    //尝试使用ccTuple第一行的第一个单元格为起始位置开始遍历每个单元格且判断列位置，找到匹配的位置。
                                    var cells = ccTuple.Range.Cells;
                                    foreach (Cell cell in cells)
                                    {
                                        if (cell.ColumnIndex == phYColIdx)
                                        {
                                            cell.ResetParentObject(wordDoc);
                                            return cell;
                                        }
                                    }
                                    // If nothing inside the range matches, the cell right after
                                    // the range's last cell is also tried, but only if it is on
                                    // the same row. For example, a tuple range ending at column 2,
                                    // with the column header in column 3, returns the next cell,
                                    // which is in column 3.
                                    var phXfirstCell = cells.Last();
                                    var nextCell = phXfirstCell.Next;
                                    if (nextCell != null && nextCell.RowIndex == phXfirstCell.RowIndex && nextCell.ColumnIndex == phYColIdx)
                                    {
                                        nextCell.ResetParentObject(wordDoc);
                                        return nextCell;
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (ccTuple != null)
                        {
                            try
                            {
                                ccTuple.Dispose();
                            }
                            catch { }
                        }
                        if (ccColPhY != null)
                        {
                            try
                            {
                                ccColPhY.Dispose();
                            }
                            catch { }

                        }
                    }
                }
                else if (!string.IsNullOrEmpty(itemMapping.PlaceholderX))
                {
                    // With only a row header, the value is taken to be the cell right after the
                    // header's cell.
                    var ccRowPhX = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderX).FirstOrDefault();
                    try
                    {
                        // Any failure returns null, including a missing control (its Range then
                        // throws) or a header in the last cell. The finally still disposes the
                        // control.
                        var tableCell = ccRowPhX.Range.Next(WdUnits.wdCell).Cells[1];
                        tableCell.ResetParentObject(wordDoc);
                        return tableCell;
                    }
                    catch
                    {
                        return null;
                    }
                    finally
                    {
                        if (ccRowPhX != null)
                        {
                            try
                            {
                                ccRowPhX.Dispose();
                            }
                            catch { }
                        }
                    }
                }
            }

            // Reached when no branch produced a cell, including when both placeholders are empty.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Cell> GetAllMappingCells(Item itemMapping, Document wordDoc)
        {
            // Follows the same three cases as GetFirstMappingCell, but for every occurrence of the
            // controls instead of only the first. It returns an empty list, never null, when
            // nothing is found.
            var cells = new List<Cell>();
            if (!string.IsNullOrEmpty(itemMapping.PlaceholderX) && !string.IsNullOrEmpty(itemMapping.PlaceholderY))
            {
                var phXs = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderX).ToList();
                var phYs = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderY).ToList();
                // Row and column header controls are paired only when they sit in the same table,
                // so each table occurrence gives at most one cell per row header.
                var matchedPhs = GetMatchedPlaceholders(phXs, phYs);
                foreach (var item in matchedPhs)
                {
                    var rangePhX = item.PlaceholderXOrTuple.Range;

                    var phYColIdx = item.PlaceholderY.Range.Cells[1].ColumnIndex;
                    UnuniformedTableCache.TableCache tableCache = null;
                    // As in GetFirstMappingCell, the column header's column is converted to a grid
                    // column for tables that are not uniform. Row cells are converted per row
                    // inside the loop.
                    if (item.Table.Uniform == false)
                    {
                        var cache = UnuniformedTableCache.Get(wordDoc);
                        tableCache = cache.GetTableCache(item.PlaceholderY);
                        phYColIdx = cache.GetAdjustedColIndex(item.PlaceholderY, phYColIdx);
                    }
                    Cell tableCell = null;
                    try
                    {
                        // Expand changes rangePhX to cover the row header's whole row, so the loop
                        // visits every cell in that row.
                        rangePhX.Expand(WdUnits.wdRow);
                        var phXRowIdx = rangePhX.Cells[1].RowIndex;
                        using (var rangeCells = rangePhX.Cells)
                        {
                            //遍历单元格，找到列与ccColPhY对应的单元格
                            foreach (Cell cell in rangeCells)
                            {
                                var idx = cell.ColumnIndex;
                                if (tableCache != null)
                                    idx = tableCache.GetAdjColIndex(phXRowIdx, idx);
                                // The loop does not stop at a match. If several cells in the row
                                // convert to the same grid column, the last one is kept.
                                if (idx == phYColIdx)
                                {
                                    tableCell = cell;
                                    cell.ResetParentObject(wordDoc);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure is logged and that pair gives no cell, while the other pairs
                        // are still processed.
                        Logger.LogHelper.LogErrMsg(e);
                    }
                    if (tableCell != null)
                        cells.Add(tableCell);
                }
            }
            else
            {
                var ancestorTuple = itemMapping.Parent as Tuple;
                if (!string.IsNullOrEmpty(itemMapping.PlaceholderY) && ancestorTuple != null)
                {
                    // Tuple controls are paired with column header controls that share their
                    // table, so each tuple occurrence gives the cell in its own first row.
                    var phls = wordDoc.SelectContentControlsByTag(ancestorTuple.Id).ToList();
                    var phYs = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderY).ToList();
                    var phMathces = GetMatchedPlaceholders(phls, phYs);
                    foreach (var item in phMathces)
                    {
                        var firstRowOfTuple = item.PlaceholderXOrTuple.Range.Cells[1].RowIndex;
                        var phYColIdx = item.PlaceholderY.Range.Cells[1].ColumnIndex;
                        Cell tableCell = null;
                        // The columns compared here are raw ColumnIndex values, with no conversion
                        // for tables that are not uniform.
                        foreach (Cell cell in item.PlaceholderXOrTuple.Range.Rows[1].Cells)
                        {
                            if (cell.ColumnIndex == phYColIdx)
                            {
                                tableCell = cell;
                            }
                        }
                        if (tableCell != null)
                            cells.Add(tableCell);
                    }
                }
                else if (!string.IsNullOrEmpty(itemMapping.PlaceholderX))
                {
                    // Each row header occurrence gives the cell right after it. An occurrence that
                    // throws, for example one in the row's last cell, is skipped without logging.
                    var ccsRowPhX = wordDoc.SelectContentControlsByTag(itemMapping.PlaceholderX).ToList();
                    foreach (var ccRowPhX in ccsRowPhX)
                    {
                        try
                        {
                            var cell = ccRowPhX.Range.Next(WdUnits.wdCell).Cells[1];
                            cells.Add(cell);
                        }
                        catch { }
                    }
                }
            }

            return cells;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<MatchedPlaceholders> GetMatchedPlaceholders(List<ContentControl> placeholderXsOrTuples, List<ContentControl> placeholderYs)
        {
            // Each control is mapped to the first table its range lies in. A control outside any
            // table throws on Tables[1] and is left out of the pairing.
            var placehldrsAndTbls = new Dictionary<ContentControl, Table>();
            var mapOfYToTable = new Dictionary<ContentControl, Table>();
            foreach (var phX in placeholderXsOrTuples)
            {
                Table table = null;
                try
                {
                    table = phX.Range.Tables[1];
                    placehldrsAndTbls[phX] = table;
                }
                catch
                {
                }
            }
            foreach (var phY in placeholderYs)
            {
                Table table = null;
                try
                {
                    table = phY.Range.Tables[1];
                    mapOfYToTable[phY] = table;
                }
                catch
                {
                }
            }
            var results = new List<MatchedPlaceholders>();
            // For each row header or tuple control, the loop takes the first column header whose
            // table range has the same start and end. The break keeps one column header per row
            // header, while one column header can be paired with several row headers in the same
            // table. For example, two copies of a table, each with one header of each kind, give
            // two pairs.
            foreach (var phXTbl in placehldrsAndTbls)
            {
                using (var rangeXTbl = phXTbl.Value.Range)
                {
                    int phXTblStart = rangeXTbl.Start;
                    int phXTblEnd = rangeXTbl.End;

                    foreach (var phYTbl in mapOfYToTable)
                    {
                        using (var rangeYTbl = phYTbl.Value.Range)
                        {
                            if (rangeYTbl.Start == phXTblStart && rangeYTbl.End == phXTblEnd)
                            {
                                var matchedPh = new MatchedPlaceholders
                                {
                                    PlaceholderXOrTuple = phXTbl.Key,
                                    PlaceholderY = phYTbl.Key,
                                    Table = phXTbl.Value
                                };
                                results.Add(matchedPh);
                                break;
                            }

                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Holds one paired row header (or tuple) control and column header control, together with
        /// the table taken from the row header's side.
        /// </summary>
        private class MatchedPlaceholders
        {
            public ContentControl PlaceholderXOrTuple;
            public ContentControl PlaceholderY;
            public Table Table;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Range GetMappingRange(MappingElementBase mappingEle, Document wordDoc)
        {
            // An Item that is not directly bound is located through its header placeholders and
            // returns the range of its value cell. If no cell is found, it returns null and does
            // not fall back to a tag search.
            var im = mappingEle as Item;
            if (im != null && !im.IsDirectBinding)
            {
                var cell = GetFirstMappingCell(im, wordDoc);
                if (cell != null)
                {
                    return cell.Range;
                }
            }
            else
            {
                // Directly bound items and every other element kind use the range of the first
                // content control tagged with the element's Id.
                var controls = wordDoc.SelectContentControlsByTag(mappingEle.Id);
                var firstCc = controls.FirstOrDefault();
                if (firstCc != null)
                {
                    return firstCc.Range;
                }
            }
            return null;
        }

        internal class MappingEleComparer : IComparer<MappingElementBase>
        {
            private Document doc;
            private Mapping mapping;

            public MappingEleComparer(Document doc, Mapping mapping)
            {
                this.doc = doc;
                this.mapping = mapping;
            }

            /// <summary>
            /// Orders elements by the start position of their ranges. For example, starts of 120
            /// and 45 give 75, so x sorts after y. An element without a range sorts after one that
            /// has a range, and two elements without ranges count as equal.
            /// </summary>
            public int Compare(MappingElementBase x, MappingElementBase y)
            {
                var rangeX = GetMappingRange(x, doc);
                var rangeY = GetMappingRange(y, doc);
                if (rangeX != null && rangeY != null)
                    return rangeX.Start - rangeY.Start;
                if (rangeX == null && rangeY == null)
                    return 0;
                if (rangeX != null)
                    return -1;
                return 1;
            }
        }

        /// <summary>
        /// Pairs a table cell with the Item found for it by GetCellMappings. ItemMapping is null
        /// when no single item could be chosen.
        /// </summary>
        internal class CellMapping
        {
            public Cell Cell { get; set; }
            public Item ItemMapping { get; set; }
        }

        //得到一个表格里每个单元格及其对应的映射关系
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<CellMapping> GetCellMappings(Table table, Mapping mapping)
        {
            // The whole body runs inside a ProcessTimer scope created with the shared logger.
            using (new ProcessTimer(Logger.LogHelper, ""))
            {
                var range = table.Range;
                var cells = range.Cells;
                // The placeholders are collected once per table, with their columns already
                // converted for tables that are not uniform, so they share grid coordinates with
                // the converted cell columns below.
                var placeholderInfos = GetPlaceholders(table, mapping);
                var cellMappings = new List<CellMapping>();

                UnuniformedTableCache.TableCache tableCache = null;
                if (table.Uniform == false)
                {
                    tableCache = UnuniformedTableCache.Get(range.Document).GetTableCache(table);
                }
                foreach (Cell cell in cells)
                {
                    var cellRowIndex = cell.RowIndex;
                    var cellColIndex = cell.ColumnIndex;
                    if (tableCache != null)
                    {
                        // Converting the cell's column to a grid column lets a merged or split
                        // cell be compared with the placeholder columns.
                        cellColIndex = tableCache.GetAdjColIndex(cellRowIndex, cellColIndex);
                    }
                    // A cell that holds a placeholder is a header, so it is skipped and gets no
                    // entry in the result.
                    if (placeholderInfos.Any(p => p.RowIndex == cellRowIndex && p.ColIndex == cellColIndex)) continue;
                    // The row header is the last placeholder, in placeholderInfos order, that sits
                    // to the left on the same row. The column header is the last one above in the
                    // same column. For example, a cell at row 4, column 3, with placeholders at
                    // (4,1) and (1,3), gets its row header from (4,1) and its column header from
                    // (1,3).
                    var associatePhX = placeholderInfos.Where(p => p.RowIndex == cellRowIndex && p.ColIndex < cellColIndex).LastOrDefault();
                    var associatePhY = placeholderInfos.Where(p => p.ColIndex == cellColIndex && p.RowIndex < cellRowIndex).LastOrDefault();
                    string phXId = null;
                    string phYId = null;
                    if (associatePhX != null)
                        phXId = associatePhX.Placeholder.Id;
                    if (associatePhY != null)
                        phYId = associatePhY.Placeholder.Id;
                    // Either id may be null when the cell has no header on that side.
                    var relatedMapping = mapping.GetMappingsByPlaceholder(phXId, phYId);
                    Item im = null;
                    // If there is exactly one candidate, it is used directly. Otherwise the
                    // control around the cell decides: inside a control whose tag starts with
                    // "tup", the item whose parent tuple has that tag wins; elsewhere, the first
                    // item not under a tuple wins.
                    if (relatedMapping.Count == 1)
                        im = relatedMapping.First();
                    else
                    {
                        using (var rangeCell = cell.Range)
                        {
                            var parentCC = rangeCell.ParentContentControl;
                            if (parentCC != null && parentCC.Tag != null && parentCC.Tag.StartsWith("tup"))
                            {
                                im = relatedMapping.FirstOrDefault(p => p.Parent != null && p.Parent.ElementType == MappingElementType.Tuple && p.Parent.Id == parentCC.Tag);
                            }
                            else
                            {
                                im = relatedMapping.FirstOrDefault(p => p.Parent == null || p.Parent.ElementType != MappingElementType.Tuple);
                            }
                        }
                    }
                    // A cell is added even when im is null, so every cell that is not a header
                    // appears in the result.
                    var cellMapping = new CellMapping
                    {
                        Cell = cell,
                        ItemMapping = im
                    };
                    cellMappings.Add(cellMapping);
                }
                return cellMappings;
            }
        }

        internal class PlaceholderInfo
        {
            public Placeholder Placeholder;
            public int ColIndex;
            public int RowIndex;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<PlaceholderInfo> GetPlaceholders(Table table, Mapping mapping)
        {
            // Every tagged content control in the table's range is looked up in the mapping. Only
            // those that resolve to a Placeholder are kept, each with the row and column of the
            // cell that holds it.
            var range = table.Range;
            var ccs = range.ContentControls;
            var placeholderInfos = new List<PlaceholderInfo>();
            UnuniformedTableCache cache = null;
            if (!table.Uniform)
                cache = UnuniformedTableCache.Get(range.Document);
            foreach (ContentControl cc in ccs)
            {
                if (!string.IsNullOrEmpty(cc.Tag))
                {
                    MappingElementBase m = mapping.GetMappingById(cc.Tag);
                    var placeholder = m as Placeholder;
                    var tuple = m as Tuple;
                    var cell = cc.Range.Cells[1];
                    if (placeholder != null)
                    {
                        var colIdx = cell.ColumnIndex;
                        // For tables that are not uniform, the column is converted to a grid
                        // column using the control, matching the conversion GetCellMappings
                        // applies to the cells.
                        if (cache != null)
                            colIdx = cache.GetAdjustedColIndex(cc, cell.ColumnIndex);
                        placeholderInfos.Add(new PlaceholderInfo()
                        {
                            Placeholder = placeholder,
                            RowIndex = cell.RowIndex,
                            ColIndex = colIdx,
                        });
                    }
                }
            }
            return placeholderInfos;
        }

        /// <summary>
        /// 尝试在指定的映射元素及其父元素中寻找Tuple映射。若不存在，则返回null
        /// </summary>
        /// <param name="mapping"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Tuple TryGetAncestorTuple(MappingElementBase mapping)
        {
            // Returns the element itself if it is a tuple, otherwise the nearest tuple found by
            // walking up the Parent chain. It returns null for null input or when there is no
            // tuple ancestor.
            if (mapping == null) return null;
            var tuple = mapping as Tuple;
            if (tuple != null) return tuple;
            var parent = mapping.Parent;
            while (parent != null)
            {
                var t = parent as Tuple;
                if (t != null) return t;
                parent = parent.Parent;
            }
            return null;
        }

        /// <summary>
        /// 尝试通过关联映射，寻找与指定控件关联的控件们
        /// </summary>
        /// <param name="sourceCC"></param>
        /// <param name="mapping"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<ContentControl> TryGetLinkedCCs(ContentControl sourceCC, Mapping mapping)
        {
            var results = new List<ContentControl>();
            // An empty list is returned, never null, when the tag is empty, the mapping is null,
            // the tag does not resolve to an Item, or the item has no LinkTo.
            if (string.IsNullOrEmpty(sourceCC.Tag)) return results;
            if (mapping == null) return results;
            using (var rangeSourceCC = sourceCC.Range)
            {
                var doc = rangeSourceCC.Document;
                var sourceItem = mapping.GetMappingById(sourceCC.Tag) as Item;
                if (sourceItem == null || sourceItem.LinkTo == null) return results;
                var tuple = TryGetAncestorTuple(sourceItem);
                // Without an enclosing tuple, every control in the document tagged with a LinkTo
                // id is linked.
                if (tuple == null)
                {
                    foreach (var linkTarget in sourceItem.LinkTo)
                    {
                        using (var linkedCCs = doc.SelectContentControlsByTag(linkTarget))
                        {
                            foreach (var linkedCC in linkedCCs)
                            {
                                // Each linked control is reparented onto sourceCC, so disposing
                                // the control collection at the end of the using block leaves the
                                // returned controls usable.
                                linkedCC.ResetParentObject(sourceCC);
                                results.Add(linkedCC);
                            }
                        }
                    }
                }
                else
                {
                    // Under a tuple, the links are limited to the tuple occurrence that holds the
                    // source. The first tuple control whose range contains the source is taken as
                    // that occurrence.
                    using (var ccsTuple = doc.SelectContentControlsByTag(tuple.Id))
                    {
                        ContentControl ccTuple = null;
                        foreach (var cc in ccsTuple)
                        {
                            if (sourceCC.Range.InRange(cc.Range))
                            {
                                ccTuple = cc;
                                break;
                            }
                        }
                        // If no tuple occurrence contains the source control, the result stays
                        // empty.
                        if (ccTuple != null)
                        {
                            var range = ccTuple.Range;
                            foreach (var linkTarget in sourceItem.LinkTo)
                            {
                                using (var linkedCCs = doc.SelectContentControlsByTag(linkTarget))
                                {
                                    foreach (var linkedCC in linkedCCs)
                                    {
                                        // Only linked controls inside the same tuple occurrence
                                        // are returned. This keeps one repeated row or block from
                                        // linking to another.
                                        if (linkedCC.Range.InRange(range))
                                        {
                                            linkedCC.ResetParentObject(sourceCC);
                                            results.Add(linkedCC);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// generate an XbrlInstance based on the mapping
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XbrlInstance GenerateXbrlInstance(Mapping mapping)
        {
            // The instance is created from the locations of the taxonomy's root schemas, and then
            // gets all the mapping's contexts and units.
            var xbrlInstance = XbrlInstance.CreateFromTaxonomy(mapping.Taxonomy.RootSchemas.Select(s => s.Location.Location).ToArray());
            xbrlInstance.Contexts.AddRange(mapping.Contexts);
            xbrlInstance.Units.AddRange(mapping.Units);
            if (mapping.ConstItems != null)
            {
                foreach (var v in mapping.ConstItems)
                {
                    // Each constant item becomes one fact. If a constant fails to build or add, it
                    // is logged and skipped, and the remaining constants are still added.
                    try
                    {
                        var item = new XBRLKernel.Item(xbrlInstance, v);
                        xbrlInstance.Facts.Add(item);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex);
                    }
                }
            }
            return xbrlInstance;
        }


    }
}
