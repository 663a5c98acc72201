/*
 * Copies and deletes repeating tuple blocks in a Word document, either table rows or paragraphs
 * wrapped in content controls, and keeps the document's stored XBRL mapping and rule set in step
 * with the controls that are added or removed. The mutating methods load an XbrlMapping and an
 * XbrlRule from the document, change the text through the NetOffice Word object model, and then
 * write both back with SaveToWord. Most of them also switch off revision tracking first and switch
 * it back on in a finally block. Rows are copied through Word one at a time for small counts.
 * Larger counts go through an OpenXml round trip that clones SdtRow elements, gives the clones
 * unused SdtId values and writes the edited table back into Word. SwitchRulerPart replaces a
 * control's content with a building block from an attached template and then repairs the mappings,
 * falling back to the packaged template file's mapping when the part names no tuple.
 */
using IxlaLix.ReportSystem.Common;
using Log4cb;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Document = NetOffice.WordApi.Document;
using Range = NetOffice.WordApi.Range;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Holds no fields, so no state is kept between calls. Each method loads the mapping and rules
    /// afresh from the document it is given, which lets a later call see what an earlier call
    /// saved.
    /// </summary>
    public class TupleUtils
    {
        /// <summary>
        /// Copies the tuple block whose control has the given ID and puts the copy below it. It
        /// returns the range of the copy, or null when the row or paragraph routine fails. The
        /// locate-and-dispatch logic is in this method; the copying itself is done by
        /// DuplicateTupleRow or DuplicateTuplePara.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static NetOffice.WordApi.Range DuplicateTupleBlock(NetOffice.WordApi.Document wordDoc, string contentControlId)
        {
            var cc = WordHelper.GetContentControlById(WordHelper.GetAllContentControls(wordDoc), contentControlId);
            var range = cc.Range;

            // The control is unlocked before either path runs so that its content can be read and
            // duplicated. Both called routines lock their ranges again before they save.
            WordHelper.SetLockContentControl(cc, false);
            var xbrlMapping = new XbrlMapping(wordDoc);

            // The table count is tested first, so Range.Cells is read only for a range that sits
            // inside a table. A control with no table in its range takes the paragraph path.
            if (range.Tables.Count > 0 && ((NetOffice.WordApi.Cells)range.Cells) != null)
            {
                return DuplicateTupleRow(cc, DuplicateBlockPosition.Below);
            }
            else
            {
                return DuplicateTuplePara(cc, DuplicateBlockPosition.Below);
            }
        }

        /// <summary>
        /// 复制当前Tuple行,在下方插入
        /// </summary>
        /// <param name="tupleCC">需要复制的行中的某个单元格中的ContentControl</param>
        /// <param name="position"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Range DuplicateTupleRow(ContentControl tupleCC, DuplicateBlockPosition position)
        {
            // The steps run in this order: switch tracking off, resolve the tuple mapping, insert
            // and fill a copy row, clear the values in one of the two rows, map the copied
            // controls to a new tuple mapping, copy the rules, and save. Any exception is logged
            // and makes the method return null. The finally block still restores revision tracking
            // when that happens.
            using (new IxlaLix.ReportSystem.Common.ProcessTimer(LogHelperLocator.LogHelper))
            {
                // Revision tracking is switched off so that the row insert and delete are applied
                // directly instead of being recorded as tracked changes. The flag records whether
                // tracking was on, so the finally block turns it back on only in that case.
                bool isTrackRevisions = false;
                Document document = null;
                try
                {
                    var range = tupleCC.Range;
                    document = range.Document;

                    isTrackRevisions = document.TrackRevisions;
                    if (isTrackRevisions)
                        document.TrackRevisions = false;
                    var xbrlMapping = new XbrlMapping(document);

                    var table = range.Tables[1];
                    var rows = table.Rows;
                    // When the control has no mapping, the method returns null before anything is
                    // unlocked or inserted, so the document is left unchanged.
                    Mapping tupleMapping = xbrlMapping.FindMappingByCC(tupleCC.ID);
                    if (tupleMapping == null)
                        return null;
                    // The whole table is unlocked because the insert, the paste and the delete
                    // touch rows whose content controls may be locked.
                    WordHelper.SetLockContentControl(table.Range, false);
                    var initialRowCount = rows.Count;
                    var rowIndex = range.Cells[1].RowIndex;
                    // The row insert goes through Word's Selection, so the control's range is
                    // selected first. InsertRowsAbove then adds an empty row at the control's row
                    // index and moves the tuple row down by one.
                    range.Select();
                    ((NetOffice.WordApi._Document)document).Application.Selection.InsertRowsAbove();
                    // Suppose the control is in row 3. The new empty row is row 3, and the tuple
                    // row, expanded to a full row, is now row 4. Its formatted content is written
                    // into row 3, and then the row at index 4 is deleted. From this point the code
                    // treats row rowIndex as the pasted copy and row rowIndex + 1 as the row
                    // holding the already-mapped controls.
                    var insertedRowRange = GetRowRange(table, rowIndex);
                    var tupleRowRange = range;
                    tupleRowRange.Expand(WdUnits.wdRow);
                    insertedRowRange.FormattedText = tupleRowRange.FormattedText;
                    GetRowRange(table, rowIndex + 1).Rows.Delete();

                    var oldIndex = rowIndex;
                    var newIndex = rowIndex + 1;
                    int sourceIndex;
                    // Above clears the values of the copy at oldIndex. Below clears the row at
                    // newIndex. In the example above, Below empties row 4 and leaves the filled
                    // copy in row 3.
                    if (position == DuplicateBlockPosition.Above)
                        sourceIndex = oldIndex;
                    else
                        sourceIndex = newIndex;
                    var oldRowCellList = new List<Cell>();
                    var newRowCellList = new List<Cell>();
                    var sourceRowCellList = new List<Cell>();
                    Dictionary<string, string> ccMap = new Dictionary<string, string>();
                    // The three cell lists are built once and then used by position. Cell i of the
                    // old row is paired with cell i of the new row, so both rows must have the
                    // same cell layout.
                    using (new IxlaLix.ReportSystem.Common.ProcessTimer(LogHelperLocator.LogHelper, "Rulers-ToList"))
                    {
                        var sourceRange = GetRowRange(table, sourceIndex);
                        var oldRowRange = GetRowRange(table, oldIndex);
                        var newRowRange = GetRowRange(table, newIndex);
                        sourceRowCellList = sourceRange.Cells.ToList();
                        oldRowCellList = oldRowRange.Cells.ToList();
                        newRowCellList = newRowRange.Cells.ToList();
                    }

                    // InRange limits clearing to controls that lie wholly inside the cell. A
                    // control that wraps the whole row, such as the tuple control, contains the
                    // cell rather than lying in it, so it is skipped and keeps its content.
                    foreach (var sourceCell in sourceRowCellList)
                    {
                        using (var rangeTemp = sourceCell.Range)
                        {
                            foreach (ContentControl contentControl in rangeTemp.ContentControls)
                            {
                                if (contentControl.Range.InRange(rangeTemp))
                                {
                                    XbrlUtils.ClearCCValue(contentControl, xbrlMapping);
                                }
                            }
                        }
                    }

                    // The first control in column 1 of the copy row becomes the new tuple. Its
                    // mapping reuses the source tuple's element name and TupleId, so both rows
                    // belong to the same tuple group.
                    var oldTupleCC = table.Cell(oldIndex, 1).Range.ContentControls[1];
                    var newTupleMapping = xbrlMapping.AddTupleMapping(oldTupleCC.ID, tupleMapping.EleName,
                        tupleMapping.TupleId);
                    // Child controls are paired by position inside the two tuple controls. ccMap
                    // maps each mapped control's ID in row newIndex to its copy's ID in row
                    // oldIndex. The loop count comes from the copy's children, so the copy must
                    // have no more children than the original.
                    var oldTupleChildCCs = oldTupleCC.Range.ContentControls;
                    var newTupleChildCCs = table.Cell(newIndex, 1).Range.ContentControls[1].Range.ContentControls;
                    for (var i = 1; i <= oldTupleCC.Range.ContentControls.Count; i++)
                    {
                        ccMap.Add(newTupleChildCCs[i].ID, oldTupleChildCCs[i].ID);
                    }

                    // For each cell, only the last control in the cell is considered. A cell with
                    // no control, or one whose last control spans more than one cell, is skipped.
                    // Otherwise, an item mapping on that control is copied to the last control of
                    // the matching copy cell and placed under the new tuple.
                    for (var i = 0; i < oldRowCellList.Count; i++)
                    {
                        using (var rangeTemp = newRowCellList[i].Range)
                        {
                            using (var ccs = rangeTemp.ContentControls)
                            {
                                var newCellRange = oldRowCellList[i].Range;
                                if (!(ccs.Count == 0 || ccs[ccs.Count].Range.Cells
                                            .Count > 1))
                                {
                                    if (xbrlMapping.FindMappingByCC(ccs[ccs.Count].ID) is
                                        ItemMapping itemMapping)
                                    {
                                        using (var rtRangeTemp = newCellRange.ContentControls)
                                        {
                                            xbrlMapping.AddItemMapping(rtRangeTemp[rtRangeTemp.Count].ID,
                                                itemMapping.EleName,
                                                itemMapping.ContextId, newTupleMapping.Id, itemMapping.Unit,
                                                itemMapping.Decimals);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The rules are loaded twice. oldRuler is read as the source and is never
                    // saved. newRuler receives the rules for the copied controls and is the one
                    // written back, so nothing that oldRuler holds is rewritten by this method.
                    var oldRuler = new XbrlRule(document);
                    var newRuler = new XbrlRule(document);
                    var hasRulerLink = false;
                    // Each option whose control is in ccMap gets a new RulerOption built from the
                    // mapped ID alone. A failure on one rule is logged and does not stop the other
                    // rules from being copied.
                    foreach (var ro in oldRuler.RulerOptions)
                    {
                        if (ccMap.ContainsKey(ro.CC))
                        {
                            try
                            {
                                newRuler.RulerOptions.Add(new RulerOption(ccMap[ro.CC]));
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("复制RulerOption" + ro.CC, ex);
                            }
                        }
                    }

                    foreach (var ro in oldRuler.RulerSuits)
                    {
                        if (ccMap.ContainsKey(ro.CC))
                        {
                            try
                            {
                                newRuler.RulerSuits.Add(new RulerSuit(ccMap[ro.CC]));
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("复制RulerSuit" + ro.CC, ex);
                            }
                        }
                    }

                    // Links are chosen by FromCC, but ccMap[ro.ToCC] is also looked up. A link
                    // whose target is not one of the copied controls throws KeyNotFoundException,
                    // which is logged, and that link is not copied.
                    foreach (var ro in oldRuler.RulerLinks)
                    {
                        if (ccMap.ContainsKey(ro.FromCC))
                        {
                            try
                            {
                                newRuler.RulerLinks.Add(
                                    new RulerLink(ccMap[ro.FromCC], ccMap[ro.ToCC], ro.Value));
                                hasRulerLink = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("复制RulerLink" + ro.FromCC, ex);
                            }
                        }
                    }

                    // A select is not rebuilt. The loaded RulerSelect with the same control is
                    // retargeted to the copy's ID, keeping its other settings, and is added to
                    // newRuler. A copied select, like a copied link, sets hasRulerLink.
                    foreach (var ro in oldRuler.RulerSelects)
                    {
                        if (ccMap.ContainsKey(ro.CC))
                        {
                            try
                            {
                                var newRo = oldRuler.RulerSelects.First(s => s.CC == ro.CC);
                                newRo.CC = ccMap[ro.CC];
                                newRuler.RulerSelects.Add(newRo);
                                hasRulerLink = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("复制RulerLink" + ro.CC, ex);
                            }
                        }
                    }

                    // The rules are saved first, then the table is locked again and the mapping is
                    // saved. UpdateOptionalPara runs only when at least one link or select was
                    // copied.
                    newRuler.SaveToWord(document);
                    WordHelper.SetLockContentControl(table.Range, true);
                    xbrlMapping.SaveToWord(document);
                    if (hasRulerLink)
                    {
                        XbrlUtils.UpdateOptionalPara(document);
                    }


                    // The returned range runs from the start of the first cell to the end of the
                    // last cell in the row at oldIndex, which is the pasted copy.
                    var newRowRange1 = document.Range(oldRowCellList.First().Range.Start,
                        oldRowCellList.Last().Range.End);
                    return newRowRange1;
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "复制TupleRow发生错误");
                    return null;
                }
                finally
                {
                    // When an exception is thrown before document is assigned, isTrackRevisions is
                    // still false, so this block does not touch the null document.
                    if (isTrackRevisions)
                        document.TrackRevisions = isTrackRevisions;
                }
            }
        }

        /// <summary>
        /// 复制当前行,插入insertCount次,在下方插入
        /// </summary>
        /// <param name="tupleCC">需要复制的行中的某个单元格中的ContentControl</param>
        /// <param name="position"></param>
        /// <param name="insertCount"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DuplicateTupleRows(ContentControl tupleCC, DuplicateBlockPosition position,
            int insertCount)
        {
            // Counts up to and including 10 repeat the Word API copy. Counts of 11 and more take
            // the OpenXml path. A count of zero or less goes to the Word loop, which then does
            // nothing.
            if (insertCount <= 10)
            {
                DuplicateTupleRows_WordAPI(tupleCC, position, insertCount);
            }
            else
            {
                DuplicateTupleRows_OpenXml(tupleCC, position, insertCount);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DuplicateTupleRows_WordAPI(ContentControl tupleCC, DuplicateBlockPosition position,
            int insertCount)
        {
            using (new
                   IxlaLix.ReportSystem.Common.ProcessTimer(
                       LogHelperLocator.LogHelper,
                       $"Rulers-DuplicateTupleRows-{insertCount}-in word"))
            {
                // Each pass calls DuplicateTupleRow with the same control. Each call reloads and
                // saves the mapping and rules, so the passes do not share any in-memory state. A
                // null result from a pass is ignored.
                for (int i = 0; i < insertCount; i++)
                {
                    DuplicateTupleRow(tupleCC, position);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DuplicateTupleRows_OpenXml(ContentControl tupleCC, DuplicateBlockPosition position,
            int insertCount)
        {
            // Exports the whole document as an OpenXml package and clones the tuple's SDT elements
            // insertCount times, giving every cloned control a fresh SdtId with its own mappings
            // and rules. The edited table XML is then written back into the Word table. Finally
            // the values in the rows that are now blank copies are cleared.
            using (new ProcessTimer(LogHelperLocator.LogHelper, $"Rulers-DuplicateTupleRows-{insertCount}-in OpenXml"))
            {
                var range = tupleCC.Range;
                var document = range.Document;
                var xbrlMapping = new XbrlMapping(document);

                var isTrackRevisions = document.TrackRevisions;
                if (isTrackRevisions)
                    document.TrackRevisions = false;
                try
                {

                var tupleMapping = xbrlMapping.FindMappingByCC(tupleCC.ID);

                if (tupleMapping == null)
                    return;

                // This is the tuple row's 1-based index before any rows are added. It is used at
                // the end to work out which rows to clear.
                var firstRowUpIndex = range.Cells[1].RowIndex;

                var table = range.Tables[1];

                WordHelper.GetAllContentControlsDic(document);

                // The package is built from the whole document's WordOpenXML, so the SdtId values
                // found in it match the IDs of the document's live content controls.
                using var tableOpenXmlStream = OpcHelper.GetPackageStreamFromRange((document.WordOpenXML));

                using var multi =
                    WordprocessingDocument.Open(tableOpenXmlStream, true);
                var dupTable = (Table) null;

                var sh = multi.MainDocumentPart.Document.Body.Descendants<SdtId>();
                // Every SdtId value in the body is registered, keeping the first element seen for
                // each value. ResetSdtId checks this registry for unused values and adds each new
                // value to it, so two clones never receive the same ID.
                var allSdtIdDic = new Dictionary<int, SdtId>();
                foreach (var sdtId in sh)
                {
                    if (sdtId.Val.HasValue && !allSdtIdDic.ContainsKey(sdtId.Val))
                        allSdtIdDic.Add(sdtId.Val, sdtId);
                }

                // ss holds every SDT element in the package that carries the tuple control's ID.
                // tupleSdtId is that ID as an SdtId number, used to find the tuple's own SdtId
                // inside each clone.
                var ss = GetSdtElementByCCId(multi, tupleMapping.CCid);
                var tupleSdtId = SdtIdHelper.ConvertCCIdToSdtIdVal(tupleMapping.CCid);

                if (ss.Count > 0)
                {
                    var sdtRow = ss.First();
                    // The target table is set only when the tuple's SDT is a whole table row. Its
                    // parent table is what gets written back into Word.
                    if (sdtRow is SdtRow)
                        dupTable = sdtRow.Parent as Table;
                    var addedTupleMappings = new List<TupleMapping>();

                    //插入新行
                    for (var k = 0; k < insertCount; k++)
                    {
                        // For every pass k, each matched SDT element is deep-cloned, renumbered,
                        // mapped, inserted next to the original and given copied rules. With
                        // insertCount 12 and one matched row, 12 clones are made.
                        foreach (var oriSdtElement in ss)
                        {
                            var eleClone =
                                oriSdtElement.CloneNode(true);
                            //删除书签和批注
                            ClearBookmarksAndComments(eleClone);

                            var ccIdSdtIds = eleClone.Descendants<SdtId>().ToList();
                            //第一个ID是Tuple的Mapping时
                            var firstCC = ccIdSdtIds.FirstOrDefault(
                                s => (int)s.Val == tupleSdtId
                            );
                            ResetSdtId(firstCC, allSdtIdDic);
                            var newTupleMapping = xbrlMapping.AddTupleMapping(
                                SdtIdHelper.ConvertSdtIdValToCCId(firstCC.Val),
                                tupleMapping.EleName, tupleMapping.TupleId);
                            addedTupleMappings.Add(newTupleMapping);
                            // The tuple's own SdtId is taken out of the list, so the loop below
                            // handles only the child controls.
                            ccIdSdtIds.Remove(firstCC);
                            // ccMap is created anew for each clone. It maps the original control
                            // IDs to the IDs in this clone, starting with the tuple control
                            // itself.
                            var ccMap = new Dictionary<string, string>();
                            try
                            {
                                ccMap.Add(tupleMapping.CCid,
                                    SdtIdHelper.ConvertSdtIdValToCCId(firstCC.Val));
                            }
                            catch
                            {
                            }

                            foreach (var ccIdSdtId in ccIdSdtIds)
                            {
                                // The original ID string is read before ResetSdtId overwrites Val.
                                // Reading it afterwards would find the new, unmapped ID, so no
                                // item mapping would be copied.
                                var ccIdStr = SdtIdHelper.ConvertSdtIdValToCCId(ccIdSdtId.Val);
                                ResetSdtId(ccIdSdtId, allSdtIdDic);

                                if (xbrlMapping.FindMappingByCC(ccIdStr) is ItemMapping itemMapping)
                                {
                                    xbrlMapping.AddItemMapping(
                                        SdtIdHelper.ConvertSdtIdValToCCId(ccIdSdtId.Val),
                                        itemMapping.EleName, itemMapping.ContextId,
                                        newTupleMapping.Id, itemMapping.Unit, itemMapping.Decimals);
                                }
                                ccMap.Add(ccIdStr,
                                    SdtIdHelper.ConvertSdtIdValToCCId(ccIdSdtId.Val));
                            }

                            //添加到表格
                            if (position == DuplicateBlockPosition.Below)
                            {
                                // For Below, the insertion point moves past any BookmarkEnd
                                // elements that directly follow the original, and the clone goes
                                // after the last of them. Because every clone is placed right
                                // after the original, a later clone ends up ahead of the earlier
                                // ones in the document.
                                var firstAfterCCRow =
                                    oriSdtElement.ElementsAfter();
                                OpenXmlElement maxBookmarkEnd = oriSdtElement;
                                foreach (var bookmarkEnd in firstAfterCCRow)
                                {
                                    if (bookmarkEnd is BookmarkEnd)
                                    {
                                        maxBookmarkEnd = bookmarkEnd;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                maxBookmarkEnd.InsertAfterSelf(eleClone);
                            }
                            else
                            {
                                var beforeBookmarkEnd =
                                    oriSdtElement.ElementsBefore()
                                        .ToList();
                                beforeBookmarkEnd.Reverse();
                                foreach (var bE in beforeBookmarkEnd)
                                {
                                    if (!(bE is BookmarkEnd))
                                    {
                                        break;
                                    }
                                }

                                // For Above, the clone is inserted directly in front of the
                                // original element.
                                oriSdtElement.InsertBeforeSelf(eleClone);
                            }

                            //复制规则
                            var oldRuler = new XbrlRule(document);
                            // The rules are reloaded for every clone. The copy logic matches the
                            // method's other rule-copy blocks, keyed by this clone's ccMap, and
                            // the result is saved at the end of the pass before the next clone
                            // loads the rules again.
                            var newRuler = new XbrlRule(document);

                            foreach (var ro in oldRuler.RulerOptions)
                            {
                                if (ccMap.ContainsKey(ro.CC))
                                {
                                    try
                                    {
                                        newRuler.RulerOptions.Add(new RulerOption(ccMap[ro.CC]));
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelperLocator.LogHelper.LogErrMsg("复制RulerOption" + ro.CC, ex);
                                    }
                                }
                            }

                            foreach (var ro in oldRuler.RulerSuits)
                            {
                                if (ccMap.ContainsKey(ro.CC))
                                {
                                    try
                                    {
                                        newRuler.RulerSuits.Add(new RulerSuit(ccMap[ro.CC]));
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelperLocator.LogHelper.LogErrMsg("复制RulerSuit" + ro.CC, ex);
                                    }
                                }
                            }

                            foreach (var ro in oldRuler.RulerLinks)
                            {
                                if (ccMap.ContainsKey(ro.FromCC))
                                {
                                    try
                                    {
                                        newRuler.RulerLinks.Add(
                                            new RulerLink(ccMap[ro.FromCC], ccMap[ro.ToCC], ro.Value));
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelperLocator.LogHelper.LogErrMsg("复制RulerLink" + ro.FromCC, ex);
                                    }
                                }
                            }

                            foreach (var ro in oldRuler.RulerSelects)
                            {
                                if (ccMap.ContainsKey(ro.CC))
                                {
                                    try
                                    {
                                        var newRo = oldRuler.RulerSelects.First(s => s.CC == ro.CC);
                                        newRo.CC = ccMap[ro.CC];
                                        newRuler.RulerSelects.Add(newRo);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelperLocator.LogHelper.LogErrMsg("复制RulerLink" + ro.CC, ex);
                                    }
                                }
                            }

                            newRuler.SaveToWord(document);
                        }
                    }

                    // The tuple mappings are created in the order the clones were made.
                    // AdjustTupleMappingOrder reverses their Id and CCid pairs to line them up
                    // with where the clones sit in the document.
                    AdjustTupleMappingOrder(addedTupleMappings);
                }
                else
                {
                    LogHelperLocator.LogHelper.LogErrMsg("新增失败：", tupleMapping.CCid);
                }

                // The package and the main document part are both saved, so the edited DOM is
                // written into the stream before ApplyTableOpenXml reads dupTable.
                multi.Save();
                multi.MainDocumentPart.Document.Save();

                // The Word table is replaced with the edited table XML. The mapping is saved only
                // after this, once the new controls exist in Word.
                ApplyTableOpenXml(table, dupTable);

                xbrlMapping.SaveToWord(document);
                int startRowIndex;
                int endRowIndex;
                // Say the tuple row was row 5 and insertCount is 12. Below clears rows 6 through
                // 17, the clones under the original. Above clears rows 5 through 16, the clones
                // that now sit above it.
                if (position == DuplicateBlockPosition.Above)
                {
                    startRowIndex = firstRowUpIndex;
                    endRowIndex = firstRowUpIndex + insertCount - 1;
                }
                else
                {
                    startRowIndex = firstRowUpIndex + 1;
                    endRowIndex = firstRowUpIndex + insertCount;
                }

                //清除单元格的值
                if (range.Tables.Count > 0)
                {
                    // The table is read again from the control's range, because the earlier Table
                    // object refers to a table that ApplyTableOpenXml deleted and replaced.
                    table = range.Tables[1];

                    ClearCellValues(table, startRowIndex, endRowIndex, xbrlMapping);
                }
                }
                finally
                {
                    // This restores revision tracking on every exit, including the early return
                    // when the tuple has no mapping.
                    if (isTrackRevisions)
                        document.TrackRevisions = isTrackRevisions;
                }
            }
        }

        /// <summary>
        /// 获取OpenXmlElement所属的SdtElement
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<SdtElement> GetSdtElementByCCId(WordprocessingDocument wordProcessingDoc, string ccId)
        {
            // The control ID is converted to its SdtId number and matched against every SdtId in
            // the body. An SdtId sits inside sdtPr, so its grandparent is the SDT element: a
            // block, row, cell or run. The result is an empty list when nothing matches.
            int ccIdInt = SdtIdHelper.ConvertCCIdToSdtIdVal(ccId);

            var sss = wordProcessingDoc.MainDocumentPart.Document.Body.Descendants<SdtId>()
                .Where(id => (int)id.Val == ccIdInt);

            List<SdtElement> sdtElements = new List<SdtElement>();

            foreach (var sdtId in sss)
            {
                if (sdtId.Parent.Parent is SdtElement tem)
                    sdtElements.Add(tem);
            }

            return sdtElements;
        }

        /// <summary>
        /// Writes tableOpenXml into the Word table by exporting the table, swapping its inner XML
        /// and inserting the result in place of the old table. Errors are logged and rethrown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ApplyTableOpenXml(NetOffice.WordApi.Table table, Table tableOpenXml)
        {
            // The steps run in this order: unlock, add a spare paragraph after the table, export
            // the table, adjust placeholders and comment IDs, swap the children, convert to flat
            // XML, delete the table, insert the XML and remove the spare paragraph.
            using (new IxlaLix.ReportSystem.Common.ProcessTimer(LogHelperLocator.LogHelper,
                       "Rulers-更新Omml-in WPF"))
            {
                try
                {
                    var range = table.Range;
                    WordHelper.SetLockContentControl(range, false);

                    var document = range.Document;
                    // An empty paragraph is added after the table's end, which gives the document
                    // a paragraph following the table while the table is deleted and inserted
                    // again.
                    document.Range(range.End, range.End).InsertParagraphAfter();
                    NetOffice.WordApi.ContentControl cc = null;
                    // When the first control in the table starts one character after the table and
                    // reaches its end, it is treated as a wrapper. The new XML is then inserted
                    // into that control's range, so the control is kept around the table.
                    var cct = range.ContentControls[1];
                    if (cct.Range.Start == range.Start + 1 && cct.Range.End >= range.End)
                    {
                        cc = cct;
                    }

                    // The table is exported on its own as a package, and the first table in that
                    // package is the one edited below.
                    using var tableOpenXmlStream =
                        OpcHelper.GetPackageStreamFromRange(range);

                    using var multi =
                        WordprocessingDocument.Open(tableOpenXmlStream, true);
                    var tableInMulti =
                        multi.MainDocumentPart.Document.Body.Descendants<Table>()
                            .FirstOrDefault();
                    //重置Sdt Places，如果原地方添加了内容，替换用的Package需要一同添加该控件的Places
                    ResetPlaceholderDocPartReference(tableInMulti, tableOpenXml);
                    //重置comment ids
                    ResetComments(tableInMulti, tableOpenXml);
                    //替换数据
                    tableInMulti.InnerXml = tableOpenXml.InnerXml;

                    multi.Save();
                    //把最新的元素加到DOM树中
                    multi.MainDocumentPart.Document.Save();

                    //用生成的FlatXml替换Table
                    var xmlString = OpcHelper.OpcToFlatOpc(multi).ToString();
                    // The old table is deleted before the flat XML is inserted, either into the
                    // wrapper control or at the old range.
                    table.Delete();
                    if (cc != null)
                        cc.Range.InsertXML(xmlString);
                    else
                        range.InsertXML(xmlString);

                    // The element after the new table is checked. If it is only a paragraph mark,
                    // it is deleted, so the spare paragraph added above does not remain.
                    var tableEnd = range.Tables[1].Range.Next();
                    if (tableEnd.Text == "\r")
                    {
                        tableEnd.Delete();
                    }

                    WordHelper.SetLockContentControl(range, true);
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "Rulers-更新Omml-in WPF");
                    // The error is logged and rethrown. The caller's finally still restores
                    // revision tracking.
                    throw;
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ResetPlaceholderDocPartReference(Table oriTable, Table newTable)
        {
            // oriTable is the exported table and newTable is the edited one. For each SdtId in
            // oriTable that also appears in newTable, and whose control has a placeholder
            // DocPartReference, every reference in newTable with the same value as the matching
            // new control's reference is changed to the exported value. Clones that share a
            // placeholder name with their source are therefore rewritten as well.
            var placeholders = oriTable.Descendants<SdtId>();
            var newSdts = newTable.Descendants<SdtId>();
            var references = newTable.Descendants<DocPartReference>();
            foreach (var placeholder in placeholders)
            {
                var id = placeholder.Val;

                var sdt = newSdts.Where(i => i.Val.Value == id.Value).FirstOrDefault();
                if (sdt != null)
                {
                    var refStartId = placeholder.Parent.Elements<SdtPlaceholder>().FirstOrDefault();
                    if (refStartId != null)
                    {
                        var refStart = refStartId?.Elements<DocPartReference>().FirstOrDefault();
                        if (refStart != null)
                        {
                            var placeholderId = refStart.Val;
                            // The matching control in newTable must have an SdtPlaceholder with a
                            // DocPartReference. Otherwise First() throws, and ApplyTableOpenXml
                            // logs the error and rethrows it.
                            var refEndId = newSdts.Where(i => i.Val.Value == id.Value).
                                FirstOrDefault().Parent.Elements<SdtPlaceholder>().First();
                            var refEnd = refEndId.Elements<DocPartReference>().First();
                            var refEndStr = refEnd.Val;
                            foreach (var d in references)
                            {
                                if (d.Val.Value == refEndStr.Value)
                                {
                                    d.Val = placeholderId;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies comment IDs from the exported table onto the edited table by position, separately
        /// for range starts, range ends and references. For example, with two starts on each side,
        /// new[0] gets ori[0]'s ID and new[1] gets ori[1]'s. A kind whose counts differ is left
        /// unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ResetComments(Table oriTable, Table newTable)
        {
            // Comment range Start
            var newDocCommentRangeStarts = newTable.Descendants<CommentRangeStart>().ToArray();
            var newDocCommentRangeEnds = newTable.Descendants<CommentRangeEnd>().ToArray();
            var newDocCommentReferences = newTable.Descendants<CommentReference>().ToArray();

            var oriDocCommentRangeStarts = oriTable.Descendants<CommentRangeStart>().ToArray();
            var oriDocCommentRangeEnds = oriTable.Descendants<CommentRangeEnd>().ToArray();
            var oriDocCommentReferences = oriTable.Descendants<CommentReference>().ToArray();

            if (newDocCommentRangeStarts.Length == oriDocCommentRangeStarts.Length)
            {
                for (var i = 0; i < newDocCommentRangeStarts.Length; i++)
                {
                    newDocCommentRangeStarts[i].Id.Value = oriDocCommentRangeStarts[i].Id.Value;
                }
            }

            // Comment range end.
            if (newDocCommentRangeEnds.Length == oriDocCommentRangeEnds.Length)
            {
                for (var i = 0; i < newDocCommentRangeEnds.Length; i++)
                {
                    newDocCommentRangeEnds[i].Id.Value = oriDocCommentRangeEnds[i].Id.Value;
                }
            }

            // Comment reference.
            if (newDocCommentReferences.Length == oriDocCommentReferences.Length)
            {
                for (var i = 0; i < newDocCommentReferences.Length; i++)
                {
                    newDocCommentReferences[i].Id.Value = oriDocCommentReferences[i].Id.Value;
                }
            }
        }

        /// <summary>
        /// The (Id, CCid) pairs are taken in reverse and written back onto the same mapping
        /// objects. With clones A, B and C made in that order and placed Below, the document holds
        /// the original, then C, B and A, and the mapping list [mA, mB, mC] now carries C's, B's
        /// and A's pairs. Id and CCid move together, so item mappings whose TupleId was set from a
        /// new tuple's Id still point at the tuple with that control.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AdjustTupleMappingOrder(List<TupleMapping> addedTupleMappings)
        {
            var ids = new List<Tuple<string, string>>();
            for (var i = addedTupleMappings.Count - 1; i >= 0; i--)
            {
                var tm = addedTupleMappings[i];
                ids.Add(new Tuple<string, string>(tm.Id, tm.CCid));
            }

            for (var i = 0; i < addedTupleMappings.Count; i++)
            {
                addedTupleMappings[i].Id = ids[i].Item1;
                addedTupleMappings[i].CCid = ids[i].Item2;
            }
        }

        /// <summary>
        /// Moves upward from the current value by growing steps: +1, then +2 more, then +3 more,
        /// and so on. From 100, the values tried are 101, 103, 106 and onward, and the first one
        /// not in the registry is used. The chosen value is written to Val and added to the
        /// registry so later calls skip it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ResetSdtId(SdtId sdtId, Dictionary<int, SdtId> allSdtIdDic)
        {
            var newId = (int)sdtId.Val;
            var spanTimes = 1;
            while (true)
            {
                newId = newId + spanTimes;
                if (!allSdtIdDic.ContainsKey(newId))
                {
                    sdtId.Val = newId;
                    allSdtIdDic.Add(newId, sdtId);
                    break;
                }

                spanTimes++;
            }
        }

        /// <summary>
        /// Removes every bookmark start and end and every comment range start, range end and
        /// reference found in the element.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ClearBookmarksAndComments(OpenXmlElement ele)
        {
            var allBookmarkStart =
                ele.Descendants<BookmarkStart>().ToList();
            var allBookmarkEnd =
                ele.Descendants<BookmarkEnd>().ToList();
            var allCommentRangeStart =
                ele.Descendants<CommentRangeStart>().ToList();
            var allCommentRangeEnd =
                ele.Descendants<CommentRangeEnd>().ToList();
            var allCommentReference =
                ele.Descendants<CommentReference>().ToList();
            // Each kind is collected into a list before any node is removed, because removing
            // nodes while Descendants is being enumerated would disturb that enumeration.
            foreach (var bookmarkStart in allBookmarkStart)
            {
                bookmarkStart.Remove();
            }

            foreach (var bookmarkEnd in allBookmarkEnd)
            {
                bookmarkEnd.Remove();
            }

            foreach (var commentRangeStart in allCommentRangeStart)
            {
                commentRangeStart.Remove();
            }

            foreach (var commentRangeEnd in allCommentRangeEnd)
            {
                commentRangeEnd.Remove();
            }

            foreach (var commentReference in allCommentReference)
            {
                commentReference.Remove();
            }
        }

        /// <summary>
        /// Walks every cell of the table, not the Rows collection, and clears the controls lying
        /// wholly inside cells whose row index is between startRowIndex and endRowIndex, including
        /// both ends.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ClearCellValues(NetOffice.WordApi.Table table,
            int startRowIndex, int endRowIndex, XbrlMapping xbrlMapping)
        {
            var cells = table.Range.Cells;
            var allCells = cells.ToList();
            foreach (var oriCC in allCells)
            {
                var rowindex = oriCC.RowIndex;
                if (rowindex <= endRowIndex && rowindex >= startRowIndex)
                {
                    using var rangeTemp = oriCC.Range;
                    var ccs = rangeTemp.ContentControls;
                    foreach (ContentControl contentControl in ccs)
                    {
                        if (contentControl.Range.InRange(rangeTemp))
                        {
                            XbrlUtils.ClearCCValue(contentControl, xbrlMapping);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the range of a 1-based row. It returns null when neither the Rows collection nor
        /// the cell scan finds the row.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static Range GetRowRange(NetOffice.WordApi.Table table, int rowIndex)
        {
            using (new IxlaLix.ReportSystem.Common.ProcessTimer(LogHelperLocator.LogHelper))
            {
                Range rowRangeTemp = null;
                try
                {
                    rowRangeTemp = table.Rows[rowIndex].Range;
                }
                catch
                {
                    //使用了合并单元格,行集合读取出错
                    var cells = table.Range.Cells;
                    // The fallback takes the first cell whose RowIndex matches and expands it to
                    // the whole row.
                    foreach (Cell cellTemp in cells)
                    {
                        if (cellTemp.RowIndex == rowIndex)
                        {
                            rowRangeTemp = cellTemp.Range;
                            rowRangeTemp.Expand(WdUnits.wdRow);
                            break;
                        }
                    }
                }

                return rowRangeTemp;
            }
        }

        /// <summary>
        /// Works like the ContentControl overload, but starts from a range inside the row. It finds
        /// the tuple control through GetTupleRowCC and does not copy rules or refresh the optional
        /// paragraphs. It returns null when the range is outside a table, no tuple control or
        /// mapping is found, or an exception is logged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static NetOffice.WordApi.Range DuplicateTupleRow(NetOffice.WordApi.Range range, DuplicateBlockPosition position)
        {
            using (new IxlaLix.ReportSystem.Common.ProcessTimer(LogHelperLocator.LogHelper))
            {
                bool isTrackRevisions = false;
                Document document = null;
                try
                {
                    using (var newRange = range.Duplicate)
                    {
                        // A range with no table or no row returns null before tracking is changed,
                        // so the finally block has nothing to restore.
                        if (newRange.Tables.Count < 1 || newRange.Rows.Count < 1)
                            return null;
                        var rowRange = newRange.Rows[1].Range;
                        document = newRange.Document;


                        isTrackRevisions = document.TrackRevisions;
                        if (isTrackRevisions)
                            document.TrackRevisions = false;


                        var xbrlMapping = new XbrlMapping(document);

                        var table = newRange.Tables[1];
                        var rows = table.Rows;

                        var tupleCC = GetTupleRowCC(range, xbrlMapping);
                        if (tupleCC == null)
                            return null;
                        var tupleMapping = xbrlMapping.FindMappingByCC(tupleCC.ID);
                        if (tupleMapping == null)
                            return null;

                        // Only the row that holds the range is unlocked here. That same row is
                        // locked again near the end of the method.
                        WordHelper.SetLockContentControl(rowRange, false);

                        var initialRowCount = rows.Count;
                        var rowIndex = newRange.Cells[1].RowIndex;

                        // Rows.Add(rows[rowIndex]) inserts a new row in front of the tuple row,
                        // which moves the tuple row to rowIndex + 1. Its formatted content is
                        // written into the new row, and then the row at rowIndex + 1 is deleted.
                        // The same old and new index pairing as the other overload follows.
                        rows.Add(rows[rowIndex]).Range.FormattedText = rows[rowIndex + 1].Range.FormattedText;
                        rows[rowIndex + 1].Delete();

                        var oldIndex = rowIndex;
                        var newIndex = rowIndex + 1;
                        int sourceIndex;
                        if (position == DuplicateBlockPosition.Above)
                            sourceIndex = oldIndex;
                        else
                            sourceIndex = newIndex;

                        var oldRowCellList = new List<Cell>();
                        var newRowCellList = new List<Cell>();
                        var sourceRowCellList = new List<Cell>();
                        using (new IxlaLix.ReportSystem.Common.ProcessTimer(LogHelperLocator.LogHelper, "Rulers-ToList"))
                        {
                            var newRowRange = GetRowRange(table, newIndex);
                            var oldRowRange = GetRowRange(table, oldIndex);
                            var sourceRange = GetRowRange(table, sourceIndex);
                            oldRowCellList = oldRowRange.Cells.ToList();
                            newRowCellList = newRowRange.Cells.ToList();
                            sourceRowCellList = sourceRange.Cells.ToList();
                        }
                        foreach (var sourceCell in sourceRowCellList)
                        {
                            using (var rangeTemp = sourceCell.Range)
                            {
                                foreach (ContentControl contentControl in rangeTemp.ContentControls)
                                {
                                    if (contentControl.Range.InRange(rangeTemp))
                                    {
                                        XbrlUtils.ClearCCValue(contentControl, xbrlMapping);
                                    }
                                }
                            }
                        }

                        var oldTupleCC = table.Cell(oldIndex, 1).Range.ContentControls[1];
                        var newTupleMapping = xbrlMapping.AddTupleMapping(oldTupleCC.ID, tupleMapping.EleName,
                            tupleMapping.TupleId);

                        for (var i = 0; i < oldRowCellList.Count; i++)
                        {
                            using (var rangeTemp = newRowCellList[i].Range)
                            {
                                using (var ccs = rangeTemp.ContentControls)
                                {
                                    var newCellRange = oldRowCellList[i].Range;


                                    // Cells with no control, or whose last control spans several
                                    // cells, are skipped. This matches the ContentControl
                                    // overload.
                                    if (ccs.Count == 0 || ccs[ccs.Count].Range.Cells
                                                .Count > 1)
                                    {
                                        continue;
                                    }

                                    if (xbrlMapping.FindMappingByCC(ccs[ccs.Count].ID) is
                                        ItemMapping itemMapping)
                                    {
                                        using (var rtRangeTemp = newCellRange.ContentControls)
                                        {
                                            xbrlMapping.AddItemMapping(rtRangeTemp[rtRangeTemp.Count].ID,
                                                itemMapping.EleName,
                                                itemMapping.ContextId, newTupleMapping.Id, itemMapping.Unit,
                                                itemMapping.Decimals);
                                        }
                                    }
                                }
                            }
                        }

                        // The unlocked row is locked again and the copy row's tuple control is
                        // locked. The mapping is then saved with the new tuple and item entries.
                        WordHelper.SetLockContentControl(rowRange, true);
                        WordHelper.SetLockContentControl(oldTupleCC, true);

                        xbrlMapping.SaveToWord(document);
                        var newRowRange1 = range.Document.Range(oldRowCellList.First().Range.Start,
                            oldRowCellList.Last().Range.End);

                        return newRowRange1;
                    }
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "复制TupleRow发生错误");
                    return null;
                }
                finally
                {
                    if (isTrackRevisions)
                        document.TrackRevisions = isTrackRevisions;
                }
            }
        }

        /// <summary>
        /// Copies a paragraph-level tuple above or below itself, copying item mappings and rules
        /// for the paired controls. It returns the new paragraph's range, or null when no tuple
        /// mapping is found or an exception is logged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static NetOffice.WordApi.Range DuplicateTuplePara(NetOffice.WordApi.ContentControl tupleCC, DuplicateBlockPosition postition)
        {
            using (new IxlaLix.ReportSystem.Common.ProcessTimer(LogHelperLocator.LogHelper))
            {
                bool hasHiddenText = false;
                Document document = tupleCC.Range.Document;
                bool isTrackRevisions = false;
                try
                {
                    isTrackRevisions = document.TrackRevisions;
                    if (isTrackRevisions)
                        document.TrackRevisions = false;
                    // Hidden text is shown for the duration of the copy. The flag makes sure it is
                    // hidden again only if this method turned it on.
                    if (!document.ActiveWindow.View.ShowHiddenText)
                    {
                        document.ActiveWindow.View.ShowHiddenText = true;
                        hasHiddenText = true;
                    }

                    var range = tupleCC.Range;
                    // The range is widened from the control to its whole paragraph, so the copy
                    // includes the surrounding paragraph text and mark.
                    range.Expand(WdUnits.wdParagraph);

                    var xbrlMapping = new XbrlMapping(document);

                    // GetTupleMapping handles controls that are listed under more than one tuple
                    // mapping.
                    var oldTupleMapping = GetTupleMapping(tupleCC, xbrlMapping);

                    if (oldTupleMapping == null)
                        return null;

                    WordHelper.SetLockContentControl(tupleCC, false);


                    NetOffice.WordApi.Range newRowRange;
                    // The new empty paragraph becomes the last paragraph of the widened range for
                    // Below, or the first for Above. newRowRange points at it.
                    if (postition == DuplicateBlockPosition.Below)
                    {
                        range.InsertParagraphAfter();
                        newRowRange = range.Paragraphs.Last.Range;
                    }
                    else
                    {
                        range.InsertParagraphBefore();
                        newRowRange = range.Paragraphs.First.Range;
                    }

                    //复制格式
                    range = tupleCC.Range;
                    // The range is taken from the control again and widened again after the
                    // insert, before its formatted text is copied into the new paragraph.
                    range.Expand(WdUnits.wdParagraph);
                    newRowRange.FormattedText = range.FormattedText;

                    //content controls
                    range = tupleCC.Range;
                    range.Expand(WdUnits.wdParagraph);

                    // cs holds the original paragraph's controls and newcs holds the copy's
                    // controls. Both are read after the paste and paired by 1-based position in
                    // the loop below.
                    var cs = range.ContentControls;
                    var newcs = newRowRange.ContentControls;

                    // The first copied control is the one that gets the new tuple mapping below,
                    // and ShowContentControl is called on it.
                    WordHelper.ShowContentControl(newcs[1], true);

                    // Only innermost controls, those with no nested control, lying inside the new
                    // paragraph have their values cleared. Wrapping controls are left as they are.
                    foreach (NetOffice.WordApi.ContentControl newCC in newcs)
                    {
                        if (newCC.Range.ContentControls.Count <= 0 && newCC.Range.InRange(newRowRange))
                        {
                            XbrlUtils.ClearCCValue(newCC, xbrlMapping);
                        }
                    }

                    Dictionary<string, string> ccMap = new Dictionary<string, string>();

                    var newTupleMapping = xbrlMapping.AddTupleMapping(newcs[1].ID, oldTupleMapping.EleName,
                        oldTupleMapping.TupleId);

                    var cccs = new Dictionary<string, NetOffice.WordApi.ContentControl>();
                    // For each position i, an item mapping on the original control is copied to
                    // the copy under the new tuple. The pair is added to ccMap, and the copy is
                    // indexed by ID in cccs. If cs has fewer controls than newcs, the lookup
                    // throws and the method logs the error and returns null.
                    for (int i = 1; i <= newcs.Count; i++)
                    {
                        var newCC = newcs[i];
                        var oldCC = cs[i];
                        ItemMapping itemMapping = xbrlMapping.FindMappingByCC(oldCC.ID) as ItemMapping;
                        if (itemMapping != null)
                        {
                            xbrlMapping.AddItemMapping(newCC.ID, itemMapping.EleName, itemMapping.ContextId,
                                newTupleMapping.Id, itemMapping.Unit, itemMapping.Decimals);
                        }

                        ccMap.Add(oldCC.ID, newCC.ID);
                        cccs[newCC.ID] = newCC;
                    }

                    var oldRuler = new XbrlRule(document);
                    var newRuler = new XbrlRule(document);
                    var hasRulerLink = false;
                    // Options whose original has Visible equal to 0 are collected here. After the
                    // rules are saved, their copied option paragraphs are hidden through
                    // SetOptionParaVisibility.
                    List<RulerOption> toClearRulerOption = new List<RulerOption>();
                    foreach (var ro in oldRuler.RulerOptions)
                    {
                        if (ccMap.ContainsKey(ro.CC))
                        {
                            try
                            {
                                RulerOption rrr = new RulerOption(ccMap[ro.CC]);
                                if (ro.Visible == 0)
                                    toClearRulerOption.Add(rrr);

                                newRuler.RulerOptions.Add(new RulerOption(ccMap[ro.CC]));
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("复制RulerOption" + ro.CC, ex);
                            }
                        }
                    }

                    foreach (var ro in oldRuler.RulerSuits)
                    {
                        if (ccMap.ContainsKey(ro.CC))
                        {
                            try
                            {
                                newRuler.RulerSuits.Add(new RulerSuit(ccMap[ro.CC]));
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("复制RulerSuit" + ro.CC, ex);
                            }
                        }
                    }

                    foreach (var ro in oldRuler.RulerLinks)
                    {
                        if (ccMap.ContainsKey(ro.FromCC))
                        {
                            try
                            {
                                newRuler.RulerLinks.Add(new RulerLink(ccMap[ro.FromCC], ccMap[ro.ToCC], ro.Value));
                                hasRulerLink = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("复制RulerLink" + ro.FromCC, ex);
                            }
                        }
                    }

                    foreach (var ro in oldRuler.RulerSelects)
                    {
                        if (ccMap.ContainsKey(ro.CC))
                        {
                            try
                            {
                                var newRo = oldRuler.RulerSelects.First(s => s.CC == ro.CC);
                                newRo.CC = ccMap[ro.CC];
                                newRuler.RulerSelects.Add(newRo);
                                hasRulerLink = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg("复制RulerLink" + ro.CC, ex);
                            }
                        }
                    }

                    newRuler.SaveToWord(document);

                    // cccs is keyed by the copy IDs that ccMap produced, so the control for each
                    // collected option can be found in it.
                    if (toClearRulerOption.Count > 0)
                    {
                        foreach (var optionP in toClearRulerOption)
                        {
                            var cc = cccs[optionP.CC];
                            SwitchOptionParaFunc.SetOptionParaVisibility(cc, false);
                        }
                    }

                    // Both the original paragraph and the copy are locked before the mapping is
                    // saved. The optional paragraphs are refreshed only when a link or select was
                    // copied.
                    WordHelper.SetLockContentControl(range, true);
                    WordHelper.SetLockContentControl(newRowRange, true);
                    xbrlMapping.SaveToWord(document);
                    if (hasRulerLink)
                    {
                        XbrlUtils.UpdateOptionalPara(document);
                    }

                    return newRowRange;
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "复制TuplePara发生错误");
                    return null;
                }
                finally
                {
                    if (hasHiddenText)
                        document.ActiveWindow.View.ShowHiddenText = false;
                    if (isTrackRevisions)
                        document.TrackRevisions = isTrackRevisions;
                }
            }
        }

        /// <summary>
        /// Copies a paragraph that belongs to a rule group. It adds a group entry with the same
        /// name for the copy's first control, gives the copied controls item mappings with an empty
        /// tuple ID, and copies their rules. Unlike DuplicateTuplePara, it does not change revision
        /// tracking.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static NetOffice.WordApi.Range DuplicateGroupPara(NetOffice.WordApi.ContentControl groupCC,
            DuplicateBlockPosition postition)
        {
            bool hasHiddenText = false;
            Document document = groupCC.Range.Document;

            try
            {
                if (!document.ActiveWindow.View.ShowHiddenText)
                {
                    document.ActiveWindow.View.ShowHiddenText = true;
                    hasHiddenText = true;
                }

                var range = groupCC.Range;
                range.Expand(WdUnits.wdParagraph);
                var oldRuler = new XbrlRule(document);
                // A control with no matching RulerGroup returns null. The finally block still
                // hides text again if this method showed it.
                var group = oldRuler.RulerGroups.Find(r => r.CC == groupCC.ID);
                var xbrlMapping = new XbrlMapping(document);

                if (group == null)
                    return null;

                WordHelper.SetLockContentControl(groupCC, false);


                NetOffice.WordApi.Range newRowRange;
                if (postition == DuplicateBlockPosition.Below)
                {
                    range.InsertParagraphAfter();
                    newRowRange = range.Paragraphs.Last.Range;
                }
                else
                {
                    range.InsertParagraphBefore();
                    newRowRange = range.Paragraphs.First.Range;
                }

                //复制格式
                range = groupCC.Range;
                range.Expand(WdUnits.wdParagraph);
                newRowRange.FormattedText = range.FormattedText;

                //content controls
                range = groupCC.Range;
                range.Expand(WdUnits.wdParagraph);
                var cs = range.ContentControls;
                var newcs = newRowRange.ContentControls;

                foreach (NetOffice.WordApi.ContentControl newCC in newcs)
                {
                    if (newCC.Range.ContentControls.Count <= 0 && newCC.Range.InRange(newRowRange))
                    {
                        XbrlUtils.ClearCCValue(newCC, xbrlMapping);
                    }
                }

                Dictionary<string, string> ccMap = new Dictionary<string, string>();
                // The new group is added to oldRuler and saved before newRuler is loaded. newRuler
                // therefore already contains the new group when it is saved later.
                oldRuler.RulerGroups.Add(new RulerGroup(newcs[1].ID) {Name = group.Name});

                for (int i = 1; i <= newcs.Count; i++)
                {
                    var oldCC = range.ContentControls[i];

                    ItemMapping itemMapping = xbrlMapping.FindMappingByCC(oldCC.ID) as ItemMapping;
                    if (itemMapping != null)
                    {
                        // The copied item mappings are given an empty tuple ID, unlike the tuple
                        // copies, which use the new tuple's ID.
                        xbrlMapping.AddItemMapping(newcs[i].ID, itemMapping.EleName, itemMapping.ContextId, "",
                            itemMapping.Unit, itemMapping.Decimals);
                    }

                    ccMap.Add(range.ContentControls[i].ID, newcs[i].ID);
                }

                oldRuler.SaveToWord(document);

                var newRuler = new XbrlRule(document);
                var hasRulerLink = false;
                foreach (var ro in oldRuler.RulerOptions)
                {
                    if (ccMap.ContainsKey(ro.CC))
                    {
                        try
                        {
                            newRuler.RulerOptions.Add(new RulerOption(ccMap[ro.CC]));
                        }
                        catch (Exception ex)
                        {
                            LogHelperLocator.LogHelper.LogErrMsg("复制RulerOption" + ro.CC, ex);
                        }
                    }
                }

                foreach (var ro in oldRuler.RulerSuits)
                {
                    if (ccMap.ContainsKey(ro.CC))
                    {
                        try
                        {
                            newRuler.RulerSuits.Add(new RulerSuit(ccMap[ro.CC]));
                        }
                        catch (Exception ex)
                        {
                            LogHelperLocator.LogHelper.LogErrMsg("复制RulerSuit" + ro.CC, ex);
                        }
                    }
                }

                foreach (var ro in oldRuler.RulerLinks)
                {
                    if (ccMap.ContainsKey(ro.FromCC))
                    {
                        try
                        {
                            newRuler.RulerLinks.Add(new RulerLink(ccMap[ro.FromCC], ccMap[ro.ToCC], ro.Value));
                            hasRulerLink = true;
                        }
                        catch (Exception ex)
                        {
                            LogHelperLocator.LogHelper.LogErrMsg("复制RulerLink" + ro.FromCC, ex);
                        }
                    }
                }

                foreach (var ro in oldRuler.RulerSelects)
                {
                    if (ccMap.ContainsKey(ro.CC))
                    {
                        try
                        {
                            var newRo = oldRuler.RulerSelects.First(s => s.CC == ro.CC);
                            newRo.CC = ccMap[ro.CC];
                            newRuler.RulerSelects.Add(newRo);
                            hasRulerLink = true;
                        }
                        catch (Exception ex)
                        {
                            LogHelperLocator.LogHelper.LogErrMsg("复制RulerLink" + ro.CC, ex);
                        }
                    }
                }

                // Both paragraphs are locked, then the mapping and the rules are saved. The
                // optional paragraphs are refreshed if a link or select was copied.
                WordHelper.SetLockContentControl(groupCC, true);
                WordHelper.SetLockContentControl(newRowRange, true);

                xbrlMapping.SaveToWord(document);
                newRuler.SaveToWord(document);

                if (hasRulerLink)
                {
                    XbrlUtils.UpdateOptionalPara(document);
                }

                return newRowRange;
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex, "复制TuplePara发生错误");
                return null;
            }
            finally
            {
                if (hasHiddenText)
                    document.ActiveWindow.View.ShowHiddenText = false;
            }
        }

        /// <summary>
        /// Deletes the table row containing the range and the mappings of the row's controls. It
        /// keeps the last instance: when the tuple has one matching mapping or none, the method
        /// returns without deleting. Errors are logged and not rethrown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteTupleRow(Range range)
        {
            bool isTrackRevisions = false;
            Document document = null;
            try
            {
                using (var newRange = range.Duplicate)
                {
                    WordHelper.SetLockContentControl(newRange, false);

                    document = newRange.Document;
                    isTrackRevisions = document.TrackRevisions;
                    if (isTrackRevisions)
                        document.TrackRevisions = false;


                    var table = newRange.Tables[1];
                    var allowAutoFit = table.AllowAutoFit;
                    var preferredWidth = table.PreferredWidth;
                    var xbrlMapping = new XbrlMapping(document);
                    var tupleCC = GetTupleRowCC(range, xbrlMapping);
                    if (tupleCC == null)
                        return;
                    TupleMapping oldTupleMapping = xbrlMapping.FindMappingByCC(tupleCC.ID) as TupleMapping;
                    // FindTupleMappingsByEleName counts the tuples that share the element name and
                    // TupleId. A count of 1 or less means this row is the only instance, so it is
                    // kept.
                    if (oldTupleMapping != null &&
                        xbrlMapping.FindTupleMappingsByEleName(oldTupleMapping.EleName,
                            oldTupleMapping.TupleId).Count <= 1)
                    {
                        return;
                    }

                    // The range is widened to the full row, so the mappings of every control in
                    // the row are deleted, including the tuple control itself.
                    newRange.Expand(WdUnits.wdRow);
                    foreach (ContentControl childCC in newRange.ContentControls)
                    {
                        xbrlMapping.DeleteMappingByCC(childCC.ID);
                    }

                    newRange.Rows.Delete();
                    xbrlMapping.SaveToWord(document);
                    // AllowAutoFit is switched off and then set back to its saved value, and the
                    // saved preferred width is applied again after the row is removed.
                    table.AllowAutoFit = false;
                    table.AllowAutoFit = allowAutoFit;
                    table.PreferredWidth = preferredWidth;
                    // Word's undo list is cleared after the deletion, so the row removal and the
                    // mapping change cannot be undone from Word's undo list.
                    document.UndoClear();
                }
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex, "删除TupleRow发生错误");
            }
            finally
            {
                if (isTrackRevisions)
                    document.TrackRevisions = isTrackRevisions;
            }
        }

        /// <summary>
        /// Deletes the table rows covered by the tuple control, along with the mappings of the
        /// control and its child controls. As with the range overload, it keeps the last instance.
        /// Here a failure when restoring the preferred width is ignored.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteTupleRow(ContentControl tupleCC)
        {
            using (Range range = tupleCC.Range)
            {
                bool isTrackRevisions = false;
                Document document = null;
                try
                {
                    WordHelper.SetLockContentControl(tupleCC, false);
                    document = range.Document;
                    isTrackRevisions = document.TrackRevisions;
                    if (isTrackRevisions)
                        document.TrackRevisions = false;
                    var table = range.Tables[1];
                    var allowAutoFit = table.AllowAutoFit;
                    var preferredWidth = table.PreferredWidth;
                    var xbrlMapping = new XbrlMapping(document);

                    TupleMapping oldTupleMapping = xbrlMapping.FindMappingByCC(tupleCC.ID) as TupleMapping;
                    if (oldTupleMapping != null &&
                        xbrlMapping.FindTupleMappingsByEleName(oldTupleMapping.EleName,
                            oldTupleMapping.TupleId).Count <= 1)
                    {
                        return;
                    }

                    // The children's mappings are removed first, then the tuple control's own
                    // mapping, and only then the rows, while the controls can still be read.
                    foreach (ContentControl childCC in tupleCC.Range.ContentControls)
                    {
                        xbrlMapping.DeleteMappingByCC(childCC.ID);
                    }

                    //Delete自身的
                    xbrlMapping.DeleteMappingByCC(tupleCC.ID);

                    //Delete本身
                    range.Rows.Delete();

                    xbrlMapping.SaveToWord(document);

                    table.AllowAutoFit = false;
                    table.AllowAutoFit = allowAutoFit;
                    try
                    {
                        table.PreferredWidth = preferredWidth;
                    }
                    catch
                    {
                    }

                    document.UndoClear();
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "删除TupleRow发生错误");
                }
                finally
                {
                    if (isTrackRevisions && document != null)
                        document.TrackRevisions = isTrackRevisions;
                }
            }
        }

        /// <summary>
        /// Deletes a paragraph-level tuple and its tuple mapping, unless it is the last instance. A
        /// control with no tuple mapping is still deleted.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteTuplePara(ContentControl tupleCC)
        {
            bool isTrackRevisions = false;
            Document document = null;
            using (var range = tupleCC.Range)
            {
                try
                {
                    document = range.Document;
                    isTrackRevisions = document.TrackRevisions;
                    if (isTrackRevisions)
                        document.TrackRevisions = false;
                    var xbrlMapping = new XbrlMapping(document);
                    var tupleMapping = GetTupleMapping(tupleCC, xbrlMapping);
                    if (tupleMapping != null)
                    {
                        // Returning here leaves both the mapping and the text unchanged when this
                        // is the only tuple with its element name and TupleId.
                        if (xbrlMapping.FindTupleMappingsByEleName(tupleMapping.EleName,
                                tupleMapping.TupleId).Count <= 1)
                        {
                            return;
                        }
                        //删除TupleMap
                        xbrlMapping.DeleteTupleMapping(tupleMapping);
                    }
                    WordHelper.SetLockContentControl(tupleCC, false);

                    try
                    {
                        // Expand returns how many characters the widening added. If it added 3 or
                        // fewer, the control fills nearly the whole paragraph, so the paragraph is
                        // removed. Otherwise only the control and its contents are deleted, and
                        // the rest of the paragraph stays.
                        if (range.Expand(WdUnits.wdParagraph) <= 3)
                            range.Delete();
                        else
                            tupleCC.Delete(true);

                        xbrlMapping.SaveToWord(document);
                    }
                    catch (Exception ex)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg(ex, "删除TuplePara发生错误");
                    }
                }
                finally
                {
                    if (isTrackRevisions && document != null)
                        document.TrackRevisions = isTrackRevisions;
                }
            }
        }

        /// <summary>
        /// Deletes a group paragraph together with the mappings of the controls in that paragraph
        /// and its RulerGroup entry. There is no catch block, so errors propagate after revision
        /// tracking is restored.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteGroupPara(NetOffice.WordApi.ContentControl groupCC)
        {
            bool isTrackRevisions = false;
            Document document = null;
            var ccId = groupCC.ID;
            using (var range = groupCC.Range)
            {
                try
                {
                    document = range.Document;
                    isTrackRevisions = document.TrackRevisions;
                    if (isTrackRevisions)
                        document.TrackRevisions = false;
                    var oldRuler = new XbrlRule(document);
                    var group = oldRuler.RulerGroups.FirstOrDefault(r => r.CC == ccId);

                    WordHelper.UnlockContentControl(groupCC);

                    // The range is widened to the paragraph before the controls are listed, so the
                    // mappings of every control in the paragraph are removed.
                    var expend = range.Expand(WdUnits.wdParagraph);

                    var xbrlMapping = new XbrlMapping(document);
                    foreach (ContentControl childCC in range.ContentControls)
                    {
                        var childMapping = xbrlMapping.FindMappingByCC(childCC.ID);
                        if (childMapping != null)
                            xbrlMapping.RemoveMapping(childMapping);
                    }

                    // The same 3-character rule as in DeleteTuplePara chooses between deleting the
                    // whole paragraph and deleting only the control.
                    if (expend <= 3)
                        range.Delete();
                    else
                        groupCC.Delete(true);

                    oldRuler.RulerGroups.Remove(group);
                    oldRuler.SaveToWord(document);

                    // The control's ID is also looked up with FindMappingByID, and any mapping
                    // found is removed before the mapping is saved.
                    var cMapping = xbrlMapping.FindMappingByID(ccId);
                    if (cMapping != null)
                    {
                        xbrlMapping.RemoveMapping(cMapping);
                    }
                    xbrlMapping.SaveToWord(document);
                }
                finally
                {
                    if (isTrackRevisions && document != null)
                        document.TrackRevisions = isTrackRevisions;
                }
            }
        }

        /// <summary>
        /// True only when the range lies in exactly one table and one row and GetTupleRowCC finds a
        /// tuple control there. Any exception gives false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsInTupleRow(Range range)
        {
            try
            {
                if (range.Tables.Count == 1 && range.Rows.Count == 1)
                {
                    var xbrlMapping = new XbrlMapping(range.Document);
                    var cc = GetTupleRowCC(range, xbrlMapping);
                    return cc != null;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取一个区域的Tuple行的单元格中的ContentControl
        /// </summary>
        /// <param name="range"></param>
        /// <param name="xbrlMapping"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ContentControl GetTupleRowCC(Range range, XbrlMapping xbrlMapping)
        {
            try
            {
                // The range must lie in exactly one table and one row. A copy of the range is
                // widened to the row, so the caller's range is not changed.
                if (range.Tables.Count == 1 && range.Rows.Count == 1)
                {
                    var r = range.Duplicate;
                    r.Expand(WdUnits.wdRow);
                    var ccs = r.ContentControls;
                    // The first control in the row is checked first. A row with no control makes
                    // ccs[1] throw, and the catch below turns that into null.
                    var cc = ccs[1];
                    var im = xbrlMapping.FindMappingByCC(cc.ID);
                    if (im != null && im.Type() == MappingType.Tuple)
                    {
                        return cc;
                    }

                    var oStart = r.Start;
                    var oEnd = r.End;
                    // Otherwise the code looks for a control that starts one character after the
                    // row start and ends four characters before the row end. The first such
                    // control decides the result: it is returned if it maps to a tuple, and null
                    // is returned if not.
                    foreach (ContentControl ccOneChild in ccs)
                    {
                        if (ccOneChild.Range.Start == (oStart + 1) && ccOneChild.Range.End == oEnd - 4)
                        {
                            im = xbrlMapping.FindMappingByCC(ccOneChild.ID);
                            if (im != null && im.Type() == MappingType.Tuple)
                            {
                                return ccOneChild;
                            }

                            return null;
                        }
                    }

                    return null;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 获取一个区域Contentcontrol的Tuple
        /// </summary>
        /// <param name="contentControl"></param>
        /// <param name="xbrlMapping"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static TupleMapping GetTupleMapping(ContentControl contentControl, XbrlMapping xbrlMapping)
        {
            // Usually a single tuple mapping carries the control's ID and is returned. When
            // several carry it, the first whose item mappings include a control inside this
            // control's range is returned. No match returns null.
            var tms = xbrlMapping.TupleMappings.Where(tm => tm.CCid == contentControl.ID).ToList();

            if (tms.Count == 1)
            {
                return tms.FirstOrDefault();
            }

            using (var ccColleton = contentControl.Range.ContentControls)
            {
                var ccIds = ccColleton.Select(cc => cc.ID);
                foreach (var tm in tms)
                {
                    if (xbrlMapping.FindItemMappingByTupleId(tm.Id)
                        .Any(im => ccIds.Contains(im.CCid)))
                    {
                        return tm;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Replaces the control's content with the building block for the selected part, then makes
        /// the mappings fit the new content and records which part is selected. Template or
        /// insertion failures are thrown as exceptions with fixed messages.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SwitchRulerPart(NetOffice.WordApi.ContentControl contentControl, RulerPart part)
        {
            var document = contentControl.Range.Document;
            var app = ((NetOffice.WordApi._Document)document).Application;
            var dc = DocumentContext.GetContext(document);

            // The template is chosen by matching the report configuration code plus a fixed suffix
            // against the full names of the loaded templates. When no template matches, an
            // exception is thrown before the document is changed.
            var templateName = (from t in ((NetOffice.WordApi._Application)app).Templates
                where t.FullName.Contains(dc.ReportConfig.Code + "-资源库")
                select t).FirstOrDefault();
            if (templateName == null)
            {
                throw new Exception("没有找到附属模板");
            }

            var xbrlMapping = new XbrlMapping(document);
            var rulers = new XbrlRule(document);
            // The RulerSelect for this control is read now but updated at the end. The method
            // assumes one exists, because selected.Parts is read without a null check.
            var selected = rulers.RulerSelects.FirstOrDefault(r => r.CC == contentControl.ID);
            try
            {
                // Any failure while fetching or inserting the building block, including a missing
                // entry, is replaced by a generic exception, so the original error message is
                // lost.
                var bb = templateName.BuildingBlockEntries[part.BuildingBlockEntryPath];
                if (bb == null) throw new Exception("没有该规则");
                WordHelper.UnlockRangeControl(contentControl.Range);
                contentControl.Range.Delete();
                contentControl.Range.Delete();
                var endRange = bb.Insert(contentControl.Range, true);
                var textRange = contentControl.Range;

                // After the insert, the range is narrowed to the text between the inserted block's
                // end and one character before the control's end. That leftover text is deleted
                // when it is not empty.
                textRange.SetRange(endRange.End, textRange.End - 1);
                if (textRange.Start < textRange.End)
                    textRange.Delete();
            }
            catch (Exception)
            {
                throw new Exception("请不要修改模版。");
            }

            // A part that names a tuple either gets a new tuple mapping for this control or reuses
            // the existing one. A part without a tuple goes to RestoreMissingMappings instead.
            if (!string.IsNullOrEmpty(part.TupleName))
            {
                var existingTupleMapping = xbrlMapping.TupleMappings.FirstOrDefault(tm =>
                    tm.EleName == part.TupleName && tm.CCid == contentControl.ID);

                if (existingTupleMapping == null)
                {
                    // Another tuple mapping with the same element name serves as the template. Its
                    // item mappings supply the context, unit and decimals for newly mapped items.
                    var templateTupleMapping = xbrlMapping.TupleMappings.FirstOrDefault(tm => tm.EleName == part.TupleName);
                    if (templateTupleMapping == null)
                    {
                        throw new Exception(
                            $"{part.TupleName}不存在，因为本次编辑之前，已用循环部件“{part.TupleName}-循环部件”代替了tuple 元素“{part.TupleName}”");
                    }

                    var childrenItemMappings = xbrlMapping.ItemMappings
                        .Where(m => m.TupleId == templateTupleMapping.Id);
                    var newTupleMapping = xbrlMapping.AddTupleMapping(contentControl.ID,
                        part.TupleName, "");
                    using (var ccs = contentControl.Range.ContentControls)
                    {
                        // Controls are matched to part.ItemList by position: control i uses name i
                        // - 1. A list shorter than the number of controls throws
                        // ArgumentOutOfRangeException, which propagates.
                        for (int i = 1; i <= ccs.Count; i++)
                        {
                            var cc = ccs[i];

                            var itemMapping = xbrlMapping.ItemMappings.FirstOrDefault(im => im.CCid == cc.ID);
                            //继承tuple的item
                            if (itemMapping != null)
                            {
                                // An item that is already mapped is moved to the new tuple, and
                                // the tuple mapping it belonged to is removed by ID.
                                var oldTupleId = itemMapping.TupleId;
                                itemMapping.TupleId = newTupleMapping.Id;
                                xbrlMapping.TupleMappings.RemoveAll(t => t.Id == oldTupleId);
                            }
                            else
                            {
                                //新建ITEM
                                var childName = part.ItemList[i - 1];

                                var child = childrenItemMappings.FirstOrDefault(m => m.EleName == childName);
                                if (child != null)
                                {
                                    xbrlMapping.AddItemMapping(cc.ID, childName, child.ContextId,
                                        newTupleMapping.Id, child.Unit, child.Decimals);
                                }
                            }
                        }
                    }

                    xbrlMapping.SaveToWord(document);
                }
                else
                {
                    // With an existing tuple, mapped items are re-pointed to it. An unmapped
                    // control takes over the template child with the matching name by having its
                    // CCid set to this control.
                    var childrenTupleMappings = xbrlMapping.ItemMappings
                        .Where(m => m.TupleId == existingTupleMapping.Id);
                    using (var ccs = contentControl.Range.ContentControls)
                    {
                        for (int i = 1; i <= ccs.Count; i++)
                        {
                            var cc = ccs[i];

                            //存在
                            var itemMapping = xbrlMapping.ItemMappings.FirstOrDefault(im => im.CCid == cc.ID);
                            if (itemMapping != null)
                            {
                                itemMapping.TupleId = existingTupleMapping.Id;
                            }
                            else
                            {
                                var childName = part.ItemList[i - 1];

                                var child = childrenTupleMappings.FirstOrDefault(m => m.EleName == childName);
                                if (child != null)
                                {
                                    child.CCid = cc.ID;
                                }
                            }
                        }
                    }

                    xbrlMapping.SaveToWord(document);
                }
            }
            else
            {
                // In this branch the outer mapping is never saved, so the mapping saved by
                // RestoreMissingMappings is not overwritten. Its errors are logged and do not stop
                // the selection from being updated.
                try
                {
                    RestoreMissingMappings(document, part);
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex);
                }
            }

            // SelectSerial is set to the index of the part with the same Label, or -1 when no part
            // matches. The rules are saved last.
            var selectedSerial = selected.Parts.FindIndex(p => p.Label == part.Label);
            if (selectedSerial >= 0)
            {
                selected.SelectSerial = selectedSerial;
            }
            else
            {
                selected.SelectSerial = -1;
            }

            rulers.SaveToWord(document);
        }

        /// <summary>
        /// Adds back mappings for a part's items from the packaged template file. Mappings are only
        /// added, never replaced. The document's mapping is saved even if reading the template
        /// fails partway.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void RestoreMissingMappings(NetOffice.WordApi.Document wordDoc, RulerPart rulerPart)
        {
            var dc = DocumentContext.GetContext(wordDoc);
            var xbrlMapping = new XbrlMapping(wordDoc);

            // The template is found under Resources next to the program, using the file name from
            // the report configuration. A missing file throws here, outside the try block, and
            // SwitchRulerPart logs it.
            var rulerPackageFilePath = Path.Combine(ApplicationHelper.GetProgramLocation(), "Resources",
                dc.ReportConfig.WordTemplateFileName);

            string oldDocCXml = null;
            using (var fs = new FileStream(rulerPackageFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    // The custom XML part whose schema reference uri equals
                    // XbrlMapping.SchemNamespace holds the template's mapping. If several parts
                    // match, the last one read is used.
                    foreach (var customXmlPart in
                             WordprocessingDocument.Open(fs, false).MainDocumentPart.CustomXmlParts.ToList())
                    {
                        foreach (var ele in customXmlPart.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                        {
                            if (ele.HasAttributes)
                            {
                                foreach (var att in ele.GetAttributes())
                                {
                                    if (att.LocalName == "uri" &&
                                        att.Value == XbrlMapping.SchemNamespace)
                                    {
                                        oldDocCXml = new StreamReader(customXmlPart.GetStream(),
                                            true).ReadToEnd();
                                    }
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(oldDocCXml))
                    {
                        var originalDoc = new XbrlMapping(oldDocCXml);
                        TupleMapping curTupleMapping = null;
                        TupleMapping oriTupleMapping = null;
                        // ItemList is processed in order. A name ending in :TuSpec sets the
                        // current tuple, adding it from the template if it is missing. The items
                        // listed after it are attached to that tuple, so a tuple name must come
                        // before its items.
                        foreach (var item in rulerPart.ItemList)
                        {
                            if (item.EndsWith(":TuSpec"))
                            {
                                curTupleMapping = xbrlMapping.TupleMappings.FirstOrDefault(tm => tm.EleName == item);
                                oriTupleMapping = originalDoc.TupleMappings.FirstOrDefault(tm => tm.EleName == item);
                                if (curTupleMapping == null)
                                {
                                    curTupleMapping = xbrlMapping.AddTupleMapping(oriTupleMapping.CCid, item,
                                        oriTupleMapping.TupleId);
                                }
                            }
                            else
                            {
                                foreach (var oriItemMapping in originalDoc.ItemMappings.Where(im => im.EleName == item))
                                {
                                    if (xbrlMapping.ItemMappings.FirstOrDefault(im => im.CCid == oriItemMapping.CCid) ==
                                        null)
                                    {
                                        // A template item is added only when no mapping already
                                        // uses its control ID. Template items without a tuple ID
                                        // stay without a tuple. The others go under the current
                                        // tuple, and if no tuple has been set yet, the resulting
                                        // exception is logged.
                                        if (string.IsNullOrEmpty(oriItemMapping.TupleId))
                                        {
                                            xbrlMapping.AddItemMapping(oriItemMapping.CCid, oriItemMapping.EleName,
                                                oriItemMapping.ContextId, "", oriItemMapping.Unit,
                                                oriItemMapping.Decimals);
                                        }
                                        else
                                        {
                                            xbrlMapping.AddItemMapping(oriItemMapping.CCid, oriItemMapping.EleName,
                                                oriItemMapping.ContextId, curTupleMapping.Id, oriItemMapping.Unit,
                                                oriItemMapping.Decimals);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex);
                }
            }

            xbrlMapping.SaveToWord(wordDoc);
        }

        /// <summary>
        /// Tells the copy methods which side of the source the new block should end up on. In the
        /// table row methods, it also decides which of the two rows has its values cleared.
        /// </summary>
        public enum DuplicateBlockPosition
        {
            Above = 0,
            Below = 1
        }
    }
}
