/*
 * Duplicates, blanks and deletes repeating blocks in a Word document through NetOffice, where each
 * block is marked by a content control whose Tag holds a mapping id. Table-row blocks are copied
 * by inserting empty rows above the clicked row and pasting that row's formatted text into them.
 * Every content control in the table is unlocked first and relocked afterwards from a saved
 * snapshot. Paragraph blocks are copied by inserting one building block from the configured Word
 * template per copy. The mapping and config come from DocumentInfo.Get(doc) on each call, and
 * ClearRange blanks mapped item values in copied rows.
 */
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Tuple = PRILATO.Common.XbrlMapping.Tuple;

namespace GarteLix.Addin
{
    /// <summary>
    /// Only static methods and the nested CCLockInfo record live here, so no state is carried
    /// between calls and each operation reads locks, mapping and config again from the document.
    /// </summary>
    class TupleHelper
    {

        // 复制行，每行复制了当前行的内容。
        [MethodImpl(MethodImplOptions.NoInlining)] private static void DuplicateTupleRows1(ContentControl tupleCC, DuplicateBlockPosition position, int count)
        {
            // The ProcessTimer logs on entry and measures the whole method, since it is disposed
            // only when this using block ends.
            using (new ProcessTimer(Logger.LogHelper, "Enter DuplicateTupleRows, count=" + count, 0))
            {
                using (Range contentCCRange = tupleCC.Range)
                {
                    // Expanding to the cell lets Tables[1] and Rows[1] resolve to the table that
                    // holds the control. These two lines are outside every try, so a control not
                    // inside a table throws to the caller.
                    contentCCRange.Expand(WdUnits.wdCell);
                    Table table = contentCCRange.Tables[1];
                    Row duplicatedRow = null;

                    // cells serves as the width template, matched by 1-based position to the cells
                    // of each new row.
                    Cells cells = null;
                    // 如果是从excel复制的行，则有可能该行不是Table定义的第一行，这时重置单元格宽度将出错。
                    // 所以设置一个标识遵守Range中Cell的宽度。
                    try
                    {
                        // Rows[1] can throw for rows with merged cells. The catch then falls back
                        // to the range's own Cells collection, so widths still have a source.
                        Row firstRow = contentCCRange.Rows[1];
                        cells = firstRow.Cells;
                        foreach (Cell cell in cells)
                        {
                            cell.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex);
                        try
                        {
                            cells = contentCCRange.Cells;
                            foreach (Cell cell in contentCCRange.Cells)
                            {
                                cell.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                            }
                        }
                        catch (Exception exception)
                        {
                            Logger.LogHelper.LogErrMsg(exception);
                        }
                    }

                    // Without a tag or a matching building block, the method ends early, but the
                    // width types set above stay changed.
                    BuildingBlock block = GetBuildingBlockByCC(contentCCRange.Document, tupleCC);
                    if (block == null) return;

                    Row tupleRow = null;
                    Range duplicatedText = null;

                    try
                    {
                        {
                            // Collapsing to the end or the start decides whether the block lands
                            // after or before the current cell.
                            if (position == DuplicateBlockPosition.Below)
                            {
                                contentCCRange.SetRange(contentCCRange.End, contentCCRange.End); //改了this.Start就是改了contentCCRange.Start
                            }
                            else
                            {
                                contentCCRange.SetRange(contentCCRange.Start, contentCCRange.Start);
                            }

                            Logger.LogHelper.LogDebugMsg("最初复制Start：{0}", contentCCRange.Start);
                            var insertedRowsContentRanges = new List<Range>();
                            for (int i = 0; i < count; i++)
                            {
                                if (i == 0)
                                {
                                    // 增加一行。
                                    Range insertedRange = block.Insert(contentCCRange, true);
                                    // FirstOrDefault returns null when the inserted content holds
                                    // no table row, and all width and backup work is then skipped.
                                    tupleRow = insertedRange.Rows.FirstOrDefault();
                                    try
                                    {
                                        // Clears any bold the block carries. A range that rejects
                                        // the property is ignored so the copy can continue.
                                        insertedRange.Bold = 0;
                                    }
                                    catch { }

                                    if (tupleRow != null)
                                    {
                                        using (Cells tupleRowCellList = tupleRow.Cells)
                                        {
                                            for (int index = 1; index <= tupleRowCellList.Count; index++)
                                            {
                                                try
                                                {
                                                    Cell cell = tupleRowCellList[index];
                                                    cell.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                                                    // The widths are copied by position, for example
                                                    // template cells of 120, 80 and 60 points give new
                                                    // cells 1, 2 and 3 the same widths. If the new row
                                                    // has more cells, the extra index throws and is only
                                                    // logged.
                                                    cell.SetWidth(cells[index].Width, WdRulerStyle.wdAdjustNone);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.LogHelper.LogErrMsg(ex, "1. 复制Tuple行时，设置复制行Row单个Cell的宽度出错");
                                                }
                                            }
                                        }
                                        // Releases the NetOffice proxies created under the row
                                        // before the row is used again.
                                        tupleRow.DisposeChildInstances();


                                        // A backup row is only needed when more copies follow the
                                        // first.
                                        if (count > 1)
                                        {
                                            using (Range tupleRowRange = tupleRow.Range)
                                            {
                                                foreach (ContentControl cc in tupleRowRange.ContentControls)
                                                {
                                                    // Both locks are cleared so the row's controls can
                                                    // be carried through Rows.Add and FormattedText
                                                    // copying.
                                                    cc.LockContentControl = false;
                                                    cc.LockContents = false;
                                                }
                                            }

                                            insertedRowsContentRanges.Add(tupleRow.Range);
                                            // DisposeChildInstances()情况下，下面一次备份返回（它仍旧和DisposeChildInstances()前一行）
                                            duplicatedRow = table.Rows.Add(tupleRow);// 复制一行
                                            // This snapshot of formatted text is reused on every
                                            // later iteration.
                                            duplicatedText = tupleRow.Range.FormattedText;
                                        }
                                    }
                                }
                                else
                                {
                                    // 备份的行的范围已经改变，重新构造范围。
                                    int dupStart = duplicatedRow.Range.Start;
                                    // The backup row's positions are read again on each pass,
                                    // because the earlier pastes shift document positions.
                                    int dupEnd = duplicatedRow.Range.End;
                                    contentCCRange.SetRange(dupStart, dupEnd);// 设置插入文字范围
                                    contentCCRange.FormattedText = duplicatedText;

                                    // Duplicate is needed because contentCCRange is reset on the
                                    // next pass. Storing it directly would make every entry the
                                    // same moving range.
                                    insertedRowsContentRanges.Add(contentCCRange.Duplicate);
                                }
                            }

                            if (duplicatedRow != null)
                            {
                                // The backup row is removed once all copies are made.
                                duplicatedRow.Delete(); // 备份完毕，它对我没用了，删除它。
                            }
                            foreach (Range contentCCInRange in insertedRowsContentRanges)
                            {
                                using (ContentControls ccs = contentCCInRange.ContentControls)
                                {
                                    foreach (ContentControl cc in ccs)
                                    {
                                        // Locking the control but not its contents lets users type
                                        // values but not delete the control.
                                        cc.LockContentControl = true;
                                        cc.LockContents = false;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // After an error the method logs and returns, and any rows already
                        // inserted stay in the document.
                        Logger.LogHelper.LogErrMsg(e);
                        return;
                    }
                }
            }
        }

        // 复制行，每复制一份都创建一个新的模板实例，并插入表格。
        [MethodImpl(MethodImplOptions.NoInlining)] private static void DuplicateTupleRows2(ContentControl tupleCC, DuplicateBlockPosition position, int count)
        {
            using (new ProcessTimer(Logger.LogHelper, "Enter DuplicateTupleRows, count=" + count, 0))
            {
                using (Range contentCCRange = tupleCC.Range)
                {
                    contentCCRange.Expand(WdUnits.wdCell);
                    Table table = contentCCRange.Tables[1];

                    Cells cells = null;
                    // 如果是从excel复制的行，则有可能该行不是Table定义的第一行，这时重置单元格宽度将出错。
                    // 所以设置一个标识遵守Range中Cell的宽度。
                    try
                    {
                        Row firstRow = contentCCRange.Rows[1];
                        cells = firstRow.Cells;
                        foreach (Cell cell in cells)
                        {
                            cell.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                        }
                    }
                    catch
                    {
                        // This fallback keeps the range's cells as the width template without
                        // changing their preferred width type.
                        cells = contentCCRange.Cells;
                    }

                    BuildingBlock block = GetBuildingBlockByCC(contentCCRange.Document, tupleCC);
                    if (block == null) return;

                    List<string> insertedRowsContentCCIDs = new List<string>();
                    // The ID list starts with the source control and gains one ID per found copy.
                    insertedRowsContentCCIDs.Add(tupleCC.ID);
                    ContentControl duplicatedControl = null;


                    try
                    {
                        {
                            if (position == DuplicateBlockPosition.Below)
                            {
                                contentCCRange.SetRange(contentCCRange.End, contentCCRange.End);
                            }
                            else
                            {
                                contentCCRange.SetRange(contentCCRange.Start, contentCCRange.Start);
                            }

                            Logger.LogHelper.LogDebugMsg("最初复制Start：{0}", contentCCRange.Start);
                            var insertedRowsContentRanges = new List<Range>();
                            Range addPara = contentCCRange.Duplicate;
                            for (int i = 0; i < count; i++)
                            {
                                // 增加一行。
                                Range insertedRange = block.Insert(addPara, true);
                                try
                                {
                                    insertedRange.Bold = 0;
                                }
                                catch { }
                                ContentControls tupleRangeContentCCs = insertedRange.ContentControls;
                                foreach (ContentControl cc in tupleRangeContentCCs)
                                {
                                    // The first control with the same Tag and a different ID is
                                    // taken as the new copy.
                                    if (cc.Tag == tupleCC.Tag && cc.ID != tupleCC.ID)
                                    {
                                        insertedRowsContentCCIDs.Add(cc.ID);
                                        duplicatedControl = cc;
                                        break;
                                    }
                                }
                                // If no copy is found, duplicatedControl keeps the previous pass's
                                // control. On the first pass it is still null, so the exception
                                // goes to the outer catch, which logs and returns.
                                addPara = duplicatedControl.Range;//设置插入文字范围
                                addPara.Expand(WdUnits.wdCell);
                                using (Cells tupleRowCellList = addPara.Cells)
                                {
                                    for (int index = 1; index <= tupleRowCellList.Count; index++)
                                    {
                                        try
                                        {
                                            Cell cell = tupleRowCellList[index];
                                            cell.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                                            cell.SetWidth(cells[index].Width, WdRulerStyle.wdAdjustNone);
                                        }
                                        catch (Exception ex)
                                        {
                                            // A width failure is logged per column, and the loop
                                            // goes on with the next cell.
                                            Logger.LogHelper.LogErrMsg(ex, "2. 段落复制第{0}个Tuple时，设置Row的Cell的宽度出错：columnIndex = {0}, width = {1}", index, cells[index].Width);
                                        }
                                    }
                                }

                                // Collapsing the copy's range sets where the next copy is
                                // inserted, after this copy or before it.
                                if (position == DuplicateBlockPosition.Below)
                                {
                                    addPara.SetRange(addPara.End, addPara.End);//插入位置
                                }
                                else
                                {
                                    addPara.SetRange(addPara.Start, addPara.Start);//插入位置
                                }
                            }

                            foreach (Range contentCCInRange in insertedRowsContentRanges)
                            {
                                using (ContentControls ccs = contentCCInRange.ContentControls)
                                {
                                    foreach (ContentControl cc in ccs)
                                    {
                                        cc.LockContentControl = true;
                                        cc.LockContents = false;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogHelper.LogErrMsg(e);
                        return;
                    }
                }
            }
        }

        // 复制行，修改ci:context内容为“复制新增行”。
        // position：新增行在当前行的上一行还是下一行。
        [MethodImpl(MethodImplOptions.NoInlining)] public static void DuplicateTupleRows(ContentControl tupleCC, DuplicateBlockPosition position, int count)
        {
            // The TurnOffContentControlAddFobidden scope covers the whole operation and is
            // disposed only after the relocking in finally.
            using (new TurnOffContentControlAddFobidden())
            {
                using (new ProcessTimer(Logger.LogHelper, string.Format("Enter DuplicateTupleRows, count={0}", count), 0))
                {
                    using (Range contentCCRange = tupleCC.Range)
                    {
                        Document doc = contentCCRange.Document;

                        // Tables[1] and the unlock call sit before the try, so a control outside a
                        // table throws to the caller with nothing unlocked.
                        Table contentCCParentTable = contentCCRange.Tables[1];

                        // The saved lock states are what the finally block restores, matched by ID
                        // or Tag.
                        List<CCLockInfo> oldtableCCLockInfos = UnlockTableCCs(contentCCParentTable);

                        // The default of 1 is what the finally block uses if reading the row index
                        // fails.
                        int contentCCRowIndex = 1;

                        try
                        {
                            Rows rows = contentCCParentTable.Rows;
                            int rowsCount = rows.Count;
                            // This is the 1-based table row of the control's first cell, read
                            // before any insertion.
                            contentCCRowIndex = contentCCRange.Cells[1].RowIndex;
                            contentCCRange.Select();
                            using (Selection selection = doc.Application.Selection)
                            {
                                // InsertRowsAbove(count) puts count empty rows above the
                                // selection. For example, with the control in row 4 and count 2,
                                // new rows 4 and 5 appear and the original moves to row 6.
                                selection.InsertRowsAbove(count);//插入数据行

                            }
                            // Word ranges shift with inserted text, so this copy still covers the
                            // control's cell in its moved row.
                            Range oldRange = contentCCRange.Duplicate;
                            oldRange.Expand(WdUnits.wdCell);
                            for (int index = 0; index < count; index++)
                            {
                                // The inserted rows are contentCCRowIndex through
                                // contentCCRowIndex + count - 1, for example rows 4 and 5.
                                int highlightRowIndex = contentCCRowIndex + index;

                                Range curRowRange = GetRowRange(contentCCParentTable, highlightRowIndex);
                                // The original cell's formatted text is pasted into each new row.
                                curRowRange.FormattedText = oldRange.FormattedText;
                            }

                            // The index is read again because pasting can add rows and push the
                            // original row further down.
                            int clickCCRow = contentCCRange.Cells[1].RowIndex;
                            int addedFinalRow = contentCCRowIndex + count - 1;

                            // Rows between the last added row and the original are extra rows left
                            // by pasting, and they are removed. For example, with added rows 4 and
                            // 5 and the original now at row 8, rows 6 to 7 are deleted. If it sits
                            // at row 6, the check 6 <= 5 fails and nothing is deleted.
                            Range deleteRowRange = addedFinalRow + 1 <= clickCCRow - 1 ? GetRowsRange(contentCCParentTable, addedFinalRow + 1, clickCCRow - 1) : null;
                            if (deleteRowRange != null) deleteRowRange.Rows.Delete();

                            Range shouldBeClearRange = null;

                            // For Above, rows 4 and 5 in the example are cleared and the original
                            // keeps its values below them. For Below, rows 5 and 6 are cleared,
                            // which includes the original row. The filled row is then row 4, with
                            // the empty copies beneath it.
                            if (position == DuplicateBlockPosition.Above)
                            {
                                shouldBeClearRange = GetRowsRange(contentCCParentTable, contentCCRowIndex, addedFinalRow);
                            }
                            else
                            {
                                shouldBeClearRange = GetRowsRange(contentCCParentTable, contentCCRowIndex + 1, addedFinalRow + 1);
                            }

                            if (shouldBeClearRange != null)
                            {
                                // ClearRange blanks only the mapped item values inside these rows.
                                ClearRange(shouldBeClearRange);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are only logged, and the finally block still relocks the
                            // table.
                            Logger.LogHelper.LogErrMsg(ex, "插入一行没有报异常");
                        }
                        finally
                        {
                            try
                            {
                                Range tupleCCRange = null;
                                Range addedRowsRange = null;
                                try
                                {
                                    // tupleCCRange is the control's cell after the moves and gives
                                    // the lock pattern for new rows. addedRowsRange covers count +
                                    // 1 rows, for example rows 4 to 6, so it spans the copies and
                                    // the original.
                                    tupleCCRange = contentCCRange.Duplicate;
                                    tupleCCRange.Expand(WdUnits.wdCell);
                                    addedRowsRange = GetRowsRange(contentCCParentTable, contentCCRowIndex, contentCCRowIndex + count);
                                }
                                catch { }
                                // Failures while relocking are swallowed, so this method does not
                                // throw from here.
                                RelockTableCCs(contentCCParentTable, oldtableCCLockInfos, tupleCCRange, addedRowsRange);
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        // 因为为了复制行方面，表格中任何内容控件都不能锁定，这样的话，复制出来的行内容控件也不是锁定状态，所以要进行这层转。
        // 表格样式中也可能有内容控件。
        class CCLockInfo
        {
            /// <summary>
            /// RelockTableCCs matches on CCId first and on Tag only when no ID matches.
            /// </summary>
            public string CCId;
            public string Tag;
            public bool LockCC;
            public bool LockContents;
        }

        /// <summary>
        /// Records the lock flags of every control in the table range in document order, then
        /// clears both flags on each one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static List<CCLockInfo> UnlockTableCCs(Table table)
        {
            List<CCLockInfo> re = new List<CCLockInfo>();
            using (Range tableRange = table.Range)
            {
                foreach (ContentControl cc in tableRange.ContentControls)
                {
                    CCLockInfo info = new CCLockInfo() { CCId = cc.ID, Tag = cc.Tag, LockCC = cc.LockContentControl, LockContents = cc.LockContents };
                    re.Add(info);
                    cc.LockContentControl = false;
                    cc.LockContents = false;
                }
            }
            return re;
        }

        /// <summary>
        /// Each control in the table gets back the flags saved for its ID, or else those of the
        /// first saved control with the same Tag. When some controls stay unmatched and both ranges
        /// are known, the flags of the controls in tupleCCRange are copied by position onto each
        /// added row that has the same number of controls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static void RelockTableCCs(Table table, List<CCLockInfo> ccLockInfos, Range tupleCCRange, Range addedRowsRange)
        {
            using (new CustomRecord("RelockTableCCs"))
            {
                using (Range tableRange = table.Range)
                {
                    // The controls are listed once so the matched count can be compared with the
                    // total afterwards.
                    List<ContentControl> ccList = tableRange.ContentControls.ToList();
                    List<ContentControl> lockedCCList = new List<ContentControl>();
                    foreach (ContentControl cc in ccList)
                    {
                        CCLockInfo ccLockInfo = ccLockInfos.FirstOrDefault(c => c.CCId == cc.ID);
                        if (ccLockInfo == null)
                        {
                            if (cc.Tag != null)
                            {
                                // A control that is new or pasted gets the lock pattern of the
                                // first recorded control sharing its tag.
                                ccLockInfo = ccLockInfos.FirstOrDefault(c => c.Tag == cc.Tag);
                            }
                        }
                        if (ccLockInfo != null)
                        {
                            try
                            {
                                cc.LockContentControl = ccLockInfo.LockCC;
                                cc.LockContents = ccLockInfo.LockContents;
                            }
                            catch { }

                            lockedCCList.Add(cc);
                        }
                    }

                    // tableRange无法取得新插入的ContentControl，直接从tupleCCRange里取得的，如果去不到怎么办？
                    // tupleCCRange怎么能取到那复制的ContentControl？我在复制行（没有复制模板）的情况下取得的，
                    // 因为行没有移动，所以这里设置的CC的锁定状态能被Word保存。
                    // 经过上面代码，可能还有没加上锁的CC，本处代码是方法上面代码无法锁定复制的CC而添加的。
                    if (ccList.Count != lockedCCList.Count && tupleCCRange != null && addedRowsRange != null)
                    {
                        List<CCLockInfo> newCCLockInfos = new List<CCLockInfo>();
                        foreach (ContentControl cc in tupleCCRange.ContentControls)
                        {
                            CCLockInfo info = new CCLockInfo() { CCId = cc.ID, Tag = cc.Tag, LockCC = cc.LockContentControl, LockContents = cc.LockContents };
                            newCCLockInfos.Add(info);
                        }

                        foreach (Row row in addedRowsRange.Rows)
                        {
                            using (Range rowRange = row.Range)
                            {
                                ContentControls ccs = rowRange.ContentControls;
                                // Flags are copied by position only on an exact count match. For
                                // example, a template cell with 3 controls updates rows that have
                                // 3 controls and skips a row that has 2.
                                if (ccs.Count == newCCLockInfos.Count)
                                {
                                    for (int ccIndex = 1; ccIndex <= ccs.Count; ccIndex++)
                                    {
                                        try
                                        {
                                            ccs[ccIndex].LockContentControl = newCCLockInfos[ccIndex - 1].LockCC;
                                            ccs[ccIndex].LockContents = newCCLockInfos[ccIndex - 1].LockContents;
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        // 属性重排后，不是tuple的Ccell将是空的，必须把tuple内的内容全部清空。
        [MethodImpl(MethodImplOptions.NoInlining)] public static void ClearRange(Range selRange)
        {
            using (new CustomRecord("ClearRange"))
            {
                try
                {
                    // A collapsed range holds nothing to clear.
                    if (selRange.Start == selRange.End) return;

                    Document doc = selRange.Document;
                    Mapping mapping = DocumentInfo.Get(doc).Mapping;

                    if (mapping == null) return;

                    //处理Range中不属于Tuple的数据        
                    ContentControls ccs = selRange.ContentControls;
                    foreach (ContentControl cc in ccs)
                    {
                        string itemId = cc.Tag;
                        if (!string.IsNullOrEmpty(itemId))
                        {
                            //复制行记录中可能包含项目，因此执行以下判断
                            if (itemId.StartsWith(MappingElementType.Item.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                MappingElementBase mappingElement = mapping.GetMappingById(itemId);
                                if (mappingElement != null)
                                {
                                    WordHelper.SetContentControlValue(cc, string.Empty);
                                }
                            }
                        }
                    }

                    //处理Range中处于Tuple内的数据
                    Tables tables = selRange.Tables;
                    foreach (Table table in tables)
                    {
                        List<MappingUtils.CellMapping> cellMappings = MappingUtils.GetCellMappings(table, mapping);
                        foreach (MappingUtils.CellMapping cellMapping in cellMappings)
                        {
                            if (cellMapping.ItemMapping != null)
                            {
                                using (Range cellRange = cellMapping.Cell.Range)
                                {
                                    // Tables touching the range can extend past it, so only cells
                                    // lying wholly inside selRange are cleared.
                                    if (cellRange.InRange(selRange))
                                        WordHelper.SetCellValue(cellMapping.Cell, string.Empty, true, true);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogHelper.LogErrMsg(e);
                    MessageBoxHelper.Show(e.Message);
                }
            }
        }

        // 通过行索引获取行Range
        [MethodImpl(MethodImplOptions.NoInlining)] static Range GetRowRange(Table table, int rowIndex)
        {
            Range rowRange = null;
            try
            {
                rowRange = table.Rows[rowIndex].Range;
            }
            catch
            {
                foreach (Cell cell in table.Range.Cells)
                {
                    if (cell.RowIndex == rowIndex)
                    {
                        rowRange = cell.Range;
                        rowRange.Expand(WdUnits.wdRow);
                        break;
                    }
                }
            }
            return rowRange;
        }

        /// <summary>
        /// Builds one range from the start of startRowIndex to the end of endRowIndex. The fallback
        /// scans cells the same way as GetRowRange, and when both indices are equal a single cell
        /// sets both ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] static Range GetRowsRange(Table table, int startRowIndex, int endRowIndex)
        {
            Range rows = null;
            try
            {
                int start = table.Rows[startRowIndex].Range.Start;
                int end = table.Rows[endRowIndex].Range.End;
                rows = table.Range;
                rows.SetRange(start, end);
            }
            catch
            {
                int startPosition = -1;
                int endPosition = -1;
                foreach (Cell cell in table.Range.Cells)
                {
                    if (cell.RowIndex == startRowIndex)
                    {
                        rows = cell.Range;
                        rows.Expand(WdUnits.wdRow);
                        startPosition = rows.Start;
                    }

                    if (cell.RowIndex == endRowIndex)
                    {
                        rows = cell.Range;
                        rows.Expand(WdUnits.wdRow);
                        endPosition = rows.End;
                    }

                    if (startPosition != -1 && endPosition != -1)
                    {
                        break;
                    }
                }

                // If either row is missing in the fallback, null is returned, and callers such as
                // DuplicateTupleRows skip their work on null.
                if (startPosition != -1 && endPosition != -1) rows.SetRange(startPosition, endPosition);
                else rows = null;
            }
            return rows;
        }

        // 复制段落，段落中内置一个模板，每复制一份都创建一个新的模板实例，并插入段落。
        // position：新增行在当前行的上一行还是下一行。
        [MethodImpl(MethodImplOptions.NoInlining)] public static void DuplicateTupleParas(ContentControl tupleCC, DuplicateBlockPosition position, int count)
        {
            using (new TurnOffContentControlAddFobidden())
            {
                using (new ProcessTimer(Logger.LogHelper, string.Format("Enter DuplicateTupleRows, count={0}", count), 0))
                {
                    bool isLocked = tupleCC.LockContentControl;
                    tupleCC.LockContentControl = false;

                    using (Range tupleCCRange = tupleCC.Range)
                    {
                        BuildingBlock block = GetBuildingBlockByCC(tupleCCRange.Document, tupleCC);
                        if (block == null) return;

                        Range insertedRange = tupleCCRange;
                        for (int i = 0; i < count; i++)
                        {
                            Range curRange;

                            if (position == DuplicateBlockPosition.Below)
                            {
                                if (i == 0)
                                {
                                    // On the first Below pass, the anchor moves to the paragraph
                                    // after the tuple, and an extra empty paragraph is added
                                    // there.
                                    insertedRange = insertedRange.Next(WdUnits.wdParagraph);
                                    insertedRange.InsertParagraphAfter();//插入一个空的段落（会复制段落格式）
                                    curRange = insertedRange.Paragraphs.Last.Range;
                                    // RemoveNumbers stops the new paragraph from continuing a list
                                    // whose format it inherited.
                                    curRange.ListFormat.RemoveNumbers();
                                }
                                insertedRange.InsertParagraphAfter();//插入一个空的段落（会复制段落格式）
                                curRange = insertedRange.Paragraphs.Last.Range;
                                curRange.ListFormat.RemoveNumbers();
                            }
                            else
                            {
                                // For Above, the anchor is expanded to its paragraph and stepped
                                // back one unit, so the new paragraph goes in before it.
                                insertedRange.Expand(WdUnits.wdParagraph);
                                insertedRange = insertedRange.Previous();
                                insertedRange.InsertParagraphAfter();
                                curRange = insertedRange.Paragraphs.Last.Range;
                                curRange.ListFormat.RemoveNumbers();
                            }
                            // Collapsing to the end makes the block land after the new paragraph's
                            // content, not replace it.
                            curRange.SetRange(curRange.End, curRange.End);//插入位置

                            try
                            {
                                // If insertion fails, insertedRange keeps its previous value, so
                                // the next copy anchors to the same place.
                                insertedRange = block.Insert(curRange, true);
                            }
                            catch (Exception exc)
                            {
                                Logger.LogHelper.LogErrMsg(exc);
                            }
                        }

                        Range lastRange = insertedRange.Next();
                        // A range holding only the paragraph mark "\r" is the empty paragraph left
                        // behind, and it is removed.
                        if (lastRange.Text == "\r") lastRange.Delete();
                    }

                    tupleCC.LockContentControl = isLocked;
                }
            }
        }

        // 复制段落，段落中内置一个模板，每复制一份都创建一个新的模板实例，并插入段落。
        // 添加primaryAttributeGroup:string=direct的tuple
        [MethodImpl(MethodImplOptions.NoInlining)] public static void DuplicateSubstituteTupleParas(ContentControl tupleCC, string substituteTupleId, DuplicateBlockPosition position, int count)
        {
            using (new TurnOffContentControlAddFobidden())
            {
                using (new ProcessTimer(Logger.LogHelper, string.Format("Enter DuplicateTupleRows, count={0}", count), 0))
                {
                    bool isLocked = tupleCC.LockContentControl;
                    tupleCC.LockContentControl = false;

                    using (Range tupleCCRange = tupleCC.Range)
                    {
                        BuildingBlock block = GetBuildingBlockByMappingId(tupleCCRange.Document, substituteTupleId);
                        if (block == null)
                            return;

                        Range insertedRange = tupleCCRange;
                        for (int i = 0; i < count; i++)
                        {
                            Range curRange;

                            if (position == DuplicateBlockPosition.Below)
                            {
                                if (i == 0)
                                {
                                    insertedRange = insertedRange.Next(WdUnits.wdParagraph);
                                    insertedRange.InsertParagraphAfter();//插入一个空的段落（会复制段落格式）
                                    curRange = insertedRange.Paragraphs.Last.Range;
                                    curRange.ListFormat.RemoveNumbers();
                                }
                                insertedRange.InsertParagraphAfter();//插入一个空的段落（会复制段落格式）
                                curRange = insertedRange.Paragraphs.Last.Range;
                                curRange.ListFormat.RemoveNumbers();
                            }
                            else
                            {
                                insertedRange.Expand(WdUnits.wdParagraph);
                                insertedRange = insertedRange.Previous();
                                insertedRange.InsertParagraphAfter();
                                curRange = insertedRange.Paragraphs.Last.Range;
                                curRange.ListFormat.RemoveNumbers();
                            }
                            curRange.SetRange(curRange.End, curRange.End);//插入位置

                            try
                            {
                                insertedRange = block.Insert(curRange, true);
                            }
                            catch (Exception exc)
                            {
                                Logger.LogHelper.LogErrMsg(exc);
                            }
                        }

                        Range lastRange = insertedRange.Next();
                        if (lastRange.Text == "\r") lastRange.Delete();
                    }

                    tupleCC.LockContentControl = isLocked;
                }
            }
        }

        // 从mapping.xlm配置文件中获取指定的BuildingBlock
        [MethodImpl(MethodImplOptions.NoInlining)] private static BuildingBlock GetBuildingBlockByCC(Document wordDoc, ContentControl contentControl)
        {
            string mappingId = contentControl.Tag;
            if (string.IsNullOrEmpty(mappingId)) return null;

            return GetBuildingBlockByMappingId(wordDoc, mappingId);
        }

        /// <summary>
        /// Removes IDPrefix wherever it occurs, and for names containing the add-in name keeps only
        /// the last dot-separated part, so "a.b.c" becomes "c". The template path is the DLL
        /// folder, then the config folder, then the template file named in the document's config.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static BuildingBlock GetBuildingBlockByMappingId(Document wordDoc, string mappingId)
        {
            mappingId = mappingId.Replace(BuildingBlockConstants.IDPrefix, "");
            if (mappingId.Contains(AliasConstants.AddinNameEN)) // 名称带前缀时，只取最后一段
            {
                mappingId = mappingId.Split('.').Last();
            }

            ReportConfig config = DocumentInfo.Get(wordDoc).Config;
            string templateFullName = System.IO.Path.Combine(DllPathHelper.GetDllLocation(), DataConst.ConfigFolderName, config.WordTemplateFileName);
            return WordHelper.GetBuildingBlock(wordDoc, mappingId, templateFullName);
        }

        // 判断传入tupleCC是不是最后一个tuple，条件是：
        // 1.tupleCC是同一mapping.xml中同Tag的content control列表中的最后一个；
        // 2.如果tupleCC有switchChildId，则在同一explicitContext中，还需在switchChild.id对应的列表中是最后的，explicitContext的含义请参考Mapping.BuildMapping()方法。
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool IsLastTuple(ContentControl tupleCC)
        {
            using (Range tupleCCRange = tupleCC.Range)
            {
                Document doc = tupleCCRange.Document;

                string tupleId = tupleCC.Tag;
                List<ContentControl> sameTagCCs = doc.SelectContentControlsByTag(tupleId).ToList();

                Mapping mapping = DocumentInfo.Get(doc).Mapping;
                Tuple tuple = mapping.GetMappingById(tupleId) as Tuple;
                // 处理主副表模式
                if (!string.IsNullOrEmpty(tuple.SwitchGroup) && !string.IsNullOrEmpty(tuple.SwitchCase))
                {
                    // Controls of the other cases in the group count as the same tuple, so
                    // switching cases does not hide a sibling.
                    List<string> substituteTupleIds = GetSubstituteTupleIds(tuple.SwitchGroup, tuple.SwitchCase, mapping);
                    foreach (string substituteTupleId in substituteTupleIds)
                    {
                        ContentControls substituteTupleSameTagCCs = doc.SelectContentControlsByTag(substituteTupleId);
                        sameTagCCs.AddRange(substituteTupleSameTagCCs);
                    }
                }

                if (sameTagCCs.Count <= 1)//如果只有一个content control，直接返回true
                    return true;

                //依次向父级循环直到找到tupleCC的Tuple的Context最庞大（不含有其他Tuple）的那个Tuple，这样向上循环。
                Tuple tupleParentForContext = MappingUtils.TryGetAncestorTuple(tuple.Parent);
                if (tupleParentForContext == null) return false;

                ContentControls sameCCs = doc.SelectContentControlsByTag(tupleParentForContext.Id);
                ContentControl sameContextCC = null;
                foreach (ContentControl cc in sameCCs)
                {
                    // The ancestor instance taken is the first same-tag control whose range
                    // contains the tuple.
                    if (tupleCCRange.InRange(cc.Range))
                    {
                        sameContextCC = cc;
                        break;
                    }
                }
                if (sameContextCC == null) return false;

                Range contextRange = sameContextCC.Range;
                //找到该context中此tuple出现的次数
                int count = 0;
                foreach (ContentControl cc in sameTagCCs)
                {
                    // Only controls lying inside that ancestor instance are counted.
                    if (cc.Range.InRange(contextRange)) count++;
                }
                return count <= 1;//如果只有一个有效的content control，返回true
            }
        }

        /// <summary>
        /// Selects tuples in the same switch group but with a different case. For example, with
        /// cases A, B and C in one group, asking for A returns the ids of B and C.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static List<string> GetSubstituteTupleIds(string switchGroup, string switchCase, Mapping mapping)
        {
            List<Tuple> mappingTuples = mapping.GetMappingElements<Tuple>();
            return mappingTuples.Where(t => t.SwitchGroup == switchGroup && t.SwitchCase != switchCase).Select(t => t.Id).ToList();
        }

        /// <summary>
        /// A row tuple deletes its first table row through WordHelper. A paragraph tuple deletes
        /// its content control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static void DeleteTuple(ContentControl tupleCC, TupleType tupleType)
        {
            if (tupleType == TupleType.Row)
            {
                using (Range tupleCCRange = tupleCC.Range)
                {
                    try
                    {
                        Row tupleRow = tupleCCRange.Rows[1];
                        WordHelper.DeleteRow(tupleRow);
                    }
                    catch
                    {
                        // When the row cannot be reached directly, for example with merged cells,
                        // the row's content is deleted. The range is then expanded again and
                        // selected, and a Backspace removes the emptied row.
                        tupleCCRange.Expand(WdUnits.wdRow);
                        WordHelper.DeleteRange(tupleCCRange);
                        
                        tupleCCRange.Expand(WdUnits.wdRow);

                        tupleCCRange.Select();
                        tupleCCRange.Application.Selection.TypeBackspace();
                    }
                }
            }
            else //TupleType.Paragraph
                WordHelper.DeleteContentControl(tupleCC);
        }
    }
}
