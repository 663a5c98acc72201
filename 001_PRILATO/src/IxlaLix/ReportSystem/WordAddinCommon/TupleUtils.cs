/*
 * Duplicates and deletes repeating XBRL blocks in a Word report: tuple rows in tables, tuple
 * paragraphs and rule groups. It keeps the document's XBRL mapping and rule data in step with the
 * content controls. Each duplicate path copies Word content and pairs the source controls with
 * their copies by position. It then creates a tuple mapping and item mappings for the copies,
 * carries rule entries over through an old-to-new control ID map, and saves mapping and rules back
 * with SaveToWord. Large row batches instead take an Open XML round trip: the document is
 * exported, sdt elements are cloned with unused ids, and the edited table markup is written back
 * over the Word table. Most entry points switch revision tracking off and restore it in finally,
 * and unlock controls before editing and relock them after; SwitchRulerPart swaps a control's
 * content for a template building block and rebuilds its mappings.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Contract.DBEntity;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Document = NetOffice.WordApi.Document;
using Table = NetOffice.WordApi.Table;
using Template = NetOffice.WordApi.Template;
using BuildingBlock = NetOffice.WordApi.BuildingBlock;
using OpenXmlTable = DocumentFormat.OpenXml.Wordprocessing.Table;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Holds no fields. The editing methods build their own XbrlMapping and XbrlRule objects from
    /// the document they work on, change them, and write them back with SaveToWord before
    /// returning.
    /// </summary>
    class TupleUtils
    {
        /// <summary>
        /// Where a copy goes relative to its source. For table rows it picks which of the two
        /// resulting rows is emptied, for paragraphs whether the new paragraph is inserted after or
        /// before, and in the Open XML path the sibling side each clone is inserted on.
        /// </summary>
        public enum DuplicateBlockPosition
        {
            Above,
            Below,
        }

        /// <summary>
        /// Finds the control by ID among all controls of the document, unlocks it, and sends it to
        /// the row or paragraph duplicator depending on whether its range contains a table. Both
        /// branches pass Below, so the copy of a block started here is always placed below. Returns
        /// whatever that duplicator returns, which is null when it fails or finds no tuple mapping.
        /// </summary>
        public static Range DuplicateTupleBlock(Document wordDoc, string contentControlId)
        {
            var allCCDic = WordHelper.GetAllContentControls(wordDoc);
            var blockCC = WordHelper.GetContentControlById(allCCDic, contentControlId);
            Range blockRange = blockCC.Range;
            WordHelper.SetLockContentControl(blockCC, false);
            XbrlMapping mapping = new XbrlMapping(wordDoc);

            if (blockRange.Tables.Count > 0 && blockRange.Cells != null)
            {
                return DuplicateTupleRow(blockCC, DuplicateBlockPosition.Below);
            }
            else
            {
                return DuplicateTuplePara(blockCC, DuplicateBlockPosition.Below);
            }

        }

        /// <summary>
        /// Duplicates the table row holding tupleCC and returns the new row's range, or null when
        /// the control has no mapping or any step throws (the error is logged). The copy is made
        /// through Word: insert an empty row, paste the row's formatted text, then drop the surplus
        /// row. The copy's controls then get a new tuple mapping and item mappings cloned from the
        /// original's. Rule entries that name original controls are repeated for their copies.
        /// </summary>
        public static Range DuplicateTupleRow(ContentControl tupleCC, DuplicateBlockPosition position)
        {
            using (new ProcessTimer(LogHelper.Helper, "DuplicateTupleRow", 0))
            {
                bool isTrackingRevisions = false;
                Document doc = null;
                try
                {
                    var range = tupleCC.Range;
                    doc = range.Document;
                    // Tracking is off while rows are inserted and deleted, so those edits are
                    // applied directly instead of being recorded as revisions. The finally block
                    // turns it back on only if it was on when the method started.
                    isTrackingRevisions = doc.TrackRevisions;
                    if (isTrackingRevisions)
                    {
                        doc.TrackRevisions = false;
                    }

                    XbrlMapping mapping = new XbrlMapping(doc);
                    Table table = range.Tables[1];
                    Rows rows = table.Rows;

                    Mapping tupleMap = mapping.FindMappingByCC(tupleCC.ID);
                    if (tupleMap == null)
                        return null;

                    // The whole table is unlocked because the row insert and delete touch locked
                    // controls. It is locked again only after the rules have been saved.
                    WordHelper.SetLockContentControl(table.Range, false);

                    int oldRowCnt = rows.Count;

                    // Row number of the tuple before anything is inserted; every later row number
                    // is counted from it. Example: a tuple in row 4 gives sourceIndex 4 and
                    // copiedIndex 5 once the extra row exists.
                    int firstRowIndex = range.Cells[1].RowIndex;

                    // InsertRowsAbove acts on the selection, so the control's range is selected
                    // first. The new empty row takes firstRowIndex and the tuple row moves down by
                    // one.
                    range.Select();
                    doc.Application.Selection.InsertRowsAbove();

                    // ntr is the same Range object as range, widened to the whole row that now
                    // holds the tuple. Its formatted text is pasted into the empty row, and the
                    // row at firstRowIndex + 1 is then removed. From here on the code reads row
                    // sourceIndex as the fresh copy and row copiedIndex as the row whose controls
                    // already have mappings.
                    var newSourceRow = GetRowRange(table, firstRowIndex);
                    var ntr = range;
                    ntr.Expand(WdUnits.wdRow);
                    newSourceRow.FormattedText = ntr.FormattedText;

                    var tmp = GetRowRange(table, firstRowIndex + 1);
                    tmp.Rows.Delete();

                    int sourceIndex = firstRowIndex;
                    int copiedIndex = firstRowIndex + 1;
                    int serviceCCIndex;
                    // Chooses the row whose values are cleared. Above clears the upper row and
                    // Below the lower one, while new mappings always go to the upper row, so the
                    // emptied row sits on the requested side.
                    if (position == DuplicateBlockPosition.Above)
                    {
                        serviceCCIndex = sourceIndex;
                    }
                    else
                    {
                        serviceCCIndex = copiedIndex;
                    }

                    List<Cell> cellsSource = new List<Cell>();
                    List<Cell> cellsCCService = new List<Cell>();
                    List<Cell> cellsDestService = new List<Cell>();
                    Dictionary<string, string> ccids = new Dictionary<string, string>();

                    // cellsSource holds the row to clear. cellsCCService comes from row
                    // sourceIndex, whose controls receive the new mappings, and cellsDestService
                    // from row copiedIndex, whose existing mappings are read; keep that pairing
                    // when editing.
                    using (new ProcessTimer(LogHelper.Helper, "DuplicateTupleRow获取三个模块行", 0))
                    {
                        Range sourceRow = GetRowRange(table, serviceCCIndex);
                        Range destServiceRow = GetRowRange(table, sourceIndex);
                        Range ccEleServiceRow = GetRowRange(table, copiedIndex);
                        cellsSource = sourceRow.Cells.ToList();
                        cellsCCService = destServiceRow.Cells.ToList();
                        cellsDestService = ccEleServiceRow.Cells.ToList();
                    }

                    //清除源文档中属性内容（保留属性内容会导致删除源属性后影响新属性）
                    foreach (var cell in cellsSource)
                    {
                        // Only controls lying wholly inside the cell are cleared. This skips
                        // controls the cell's range merely overlaps, such as one spanning the
                        // whole row.
                        using (Range elementRange = cell.Range)
                        {
                            foreach (ContentControl cc in elementRange.ContentControls)
                            {
                                if (!cc.Range.InRange(elementRange))
                                    continue;

                                XbrlUtils.ClearCCValue(cc, mapping);

                            }
                        }
                    }

                    // The first control in column 1 of the upper row is taken as the copy's tuple
                    // control. It gets a new tuple mapping with the original's element name and
                    // tuple ID, and its Id is what the item mappings below point to.
                    var sourceRowCC = table.Cell(sourceIndex, 1).Range.ContentControls[1];
                    var newTupleMap = mapping.AddTupleMapping(sourceRowCC.ID, tupleMap.EleName, tupleMap.TupleId);

                    // ccids maps each control ID nested in the lower row's first control to the
                    // control at the same position in the upper row's first control. The counts
                    // must line up; an index past the end or a repeated ID throws, and the outer
                    // catch then returns null.
                    var sourceContentControls = sourceRowCC.Range.ContentControls;
                    var ccEleServiceContentControls = table.Cell(copiedIndex, 1).Range.ContentControls[1].Range.ContentControls;

                    for (int i = 1; i <= sourceRowCC.Range.ContentControls.Count; i++)
                    {
                        ccids.Add(ccEleServiceContentControls[i].ID, sourceContentControls[i].ID);
                    }

                    // Pairs cells by column index and maps only the last control of each cell. A
                    // cell is skipped when it has no control, or when that control spans more than
                    // one cell, as a row-wide tuple control does. Example: if the last control of
                    // lower cell 2 maps element E, the last control of upper cell 2 gets an item
                    // mapping for E under newTupleMap.
                    for (int i = 0; i < cellsCCService.Count; i++)
                    {
                        using (Range sourceCell = cellsDestService[i].Range)
                        using (ContentControls ccCol = sourceCell.ContentControls)
                        {
                            Range destCell = cellsCCService[i].Range;
                            if (ccCol.Count == 0 || ccCol[ccCol.Count].Range.Cells.Count > 1)
                                continue;

                            // The cast to ItemMapping leaves tuple mappings out, so only item
                            // mappings are carried across.
                            var sourceMapping = mapping.FindMappingByCC(ccCol[ccCol.Count].ID) as ItemMapping;
                            if (sourceMapping != null)
                            {
                                using (ContentControls ccCol2 = destCell.ContentControls)
                                {
                                    mapping.AddItemMapping(ccCol2[ccCol2.Count].ID, sourceMapping.EleName, sourceMapping.ContextId, newTupleMap.Id,
                                        sourceMapping.Unit, sourceMapping.Decimals);
                                }
                            }
                        }

                    }

                    //处理批量替换相关的操作，将原来替换规则相关的属性替换为复制后的属性
                    var oriRulerOptions = new XbrlRule(doc);
                    // Both rule sets are read from the document. The first is only enumerated; the
                    // second receives the added entries and is the one saved, so what gets written
                    // is the loaded rules plus the entries appended here.
                    var newRulerOptions = new XbrlRule(doc);
                    // Becomes true only when a link or select entry is copied. In that case
                    // UpdateOptionalPara runs after everything has been saved.
                    bool needUpdate = false;
                    // Each option entry that names an original control is repeated for its copy.
                    // The new entry carries only the copy's control ID.
                    foreach (var ruler in oriRulerOptions.RulerOptions)
                    {
                        if (ccids.ContainsKey(ruler.CC))
                        {
                            try
                            {
                                newRulerOptions.RulerOptions.Add(new RulerOption(ccids[ruler.CC]));
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerOptions，" + ruler.CC, ex);
                            }
                        }
                    }

                    foreach (var ruler in oriRulerOptions.RulerSuits)
                    {
                        if (ccids.ContainsKey(ruler.CC))
                        {
                            try
                            {
                                newRulerOptions.RulerSuits.Add(new RulerSuit(ccids[ruler.CC]));
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerSuits," + ruler.CC, ex);
                            }
                        }
                    }

                    // A link is copied only when its FromCC lies in the row. If its ToCC does not,
                    // the ccids lookup throws, the error is logged, and that link is skipped.
                    foreach (var rulerLink in oriRulerOptions.RulerLinks)
                    {
                        if (ccids.ContainsKey(rulerLink.FromCC))
                        {
                            try
                            {
                                newRulerOptions.RulerLinks.Add(new RulerLink(ccids[rulerLink.FromCC], ccids[rulerLink.ToCC], rulerLink.Value));
                                needUpdate = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerLinks," + rulerLink.FromCC, ex);
                            }
                        }
                    }

                    // First returns the first select entry with this CC. That entry is re-pointed
                    // to the copy's ID rather than cloned, and then added to the new set.
                    foreach (var rule in oriRulerOptions.RulerSelects)
                    {
                        if (ccids.ContainsKey(rule.CC))
                        {
                            try
                            {
                                var tmpRulerSelect = oriRulerOptions.RulerSelects.First(s => s.CC == rule.CC);
                                tmpRulerSelect.CC = ccids[rule.CC];
                                newRulerOptions.RulerSelects.Add(tmpRulerSelect);
                                needUpdate = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerLinks," + rule.CC, ex);
                            }
                        }
                    }

                    // Rules are saved, the table is relocked and mappings are saved before
                    // UpdateOptionalPara is called.
                    newRulerOptions.SaveToWord(doc);

                    WordHelper.SetLockContentControl(table.Range, true);

                    mapping.SaveToWord(doc);

                    if (needUpdate)
                        XbrlUtils.UpdateOptionalPara(doc);

                    // The returned range spans the first to the last cell of the upper row, the
                    // row that carries the new mappings.
                    Range newRange = range.Document.Range(cellsCCService.First().Range.Start, cellsCCService.Last().Range.End);
                    return newRange;
                }
                catch (Exception ex)
                {
                    // Any failure, including a COM error from a bad row or control index, is
                    // logged and returned as null. Table edits already made before the failure
                    // stay in place.
                    LogHelper.Helper.LogErrMsg(ex, "DuplicateTupleRow");
                    return null;
                }
                finally
                {
                    // doc is null only if reading the range or its Document threw.
                    // isTrackingRevisions is still false in that case, so doc is never touched.
                    if (isTrackingRevisions)
                    {
                        doc.TrackRevisions = isTrackingRevisions;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses a strategy by count: up to 10 copies are made one at a time through Word, more
        /// through a single Open XML pass. Example: 4 calls DuplicateTupleRow four times, while 25
        /// clones the row 25 times in the package and writes the table back once. A count of zero
        /// or less does nothing.
        /// </summary>
        public static void DuplicateTupleRows(ContentControl tupleCC, DuplicateBlockPosition position, int insertCount)
        {
            if (insertCount <= 10)
            {
                DuplicateTupleRows_WordAPI(tupleCC, position, insertCount);
            }
            else
            {
                DuplicateTupleRows_OpenXml(tupleCC, position, insertCount);
            }
        }

        /// <summary>
        /// Each call duplicates the tuple row again through tupleCC. Returned ranges and null
        /// failures are ignored, so a failed step just yields fewer rows.
        /// </summary>
        private static void DuplicateTupleRows_WordAPI(ContentControl tupleCC, DuplicateBlockPosition position, int insertCount)
        {
            using (new ProcessTimer(LogHelper.Helper, string.Format("DuplicateTupleRows_WordAPI({0})", insertCount), 0))
            {
                for (int i = 0; i < insertCount; i++)
                {
                    DuplicateTupleRow(tupleCC, position);
                }
            }

        }

        /// <summary>
        /// Makes insertCount clones of the tuple's sdt in a package built from the document's
        /// WordOpenXML, then writes the edited table back over the Word table. It saves the
        /// mappings and clears the values in the new rows. Each clone's controls get unused sdt
        /// ids, a new tuple mapping, item mappings and copies of rule entries. It returns quietly
        /// when the control has no mapping, and logs when no matching sdt is found.
        /// </summary>
        private static void DuplicateTupleRows_OpenXml(ContentControl tupleCC, DuplicateBlockPosition position, int insertCount)
        {
            using (new ProcessTimer(LogHelper.Helper, string.Format("DuplicateTupleRows_OpenXml({0})", insertCount), 0))
            {
                Range range = tupleCC.Range;
                var document = range.Document;
                XbrlMapping mapping = new XbrlMapping(document);
                // Tracking state is read before the try so the finally can restore it even when
                // the early return for a missing mapping is taken.
                bool isTrackingRevisions = document.TrackRevisions;
                if (isTrackingRevisions)
                {
                    document.TrackRevisions = false;
                }
                try
                {
                Mapping tupleMap = mapping.FindMappingByCC(tupleCC.ID);
                if (tupleMap == null)
                    return;

                // The tuple's row number is taken before the table is replaced; the rows to clear
                // at the end are computed from it.
                int firstRowIndex = range.Cells[1].RowIndex;

                Table table = range.Tables[1];

                var sdtIdDic = WordHelper.GetAllContentControlsDic(document);

                // The package is a copy built from WordOpenXML. Edits to it reach Word only
                // through ApplyTableOpenXml below.
                using (var docOpenXmlStream = OpcHelper.GetPackageStreamFromRange(document.WordOpenXML))
                using (WordprocessingDocument wordProcessingDoc = WordprocessingDocument.Open(docOpenXmlStream, true))
                {
                    var tupleSdtId = SdtIdHelper.ConvertCCIdToSdtIdVal(tupleMap.CCid);
                    OpenXmlTable tableOpenXml = null;

                    var sdtIds = wordProcessingDoc.MainDocumentPart.Document.Body.Descendants<SdtId>();
                    // Registry of every sdt id in the body, used by ResetSdtId to pick unused ids.
                    // When an id occurs more than once, the first SdtId element seen is the one
                    // kept.
                    var allSdtDic = new Dictionary<int, SdtId>();
                    foreach (var sdtId in sdtIds)
                    {
                        if (sdtId.Val.HasValue && !allSdtDic.ContainsKey((int)sdtId.Val))
                        {
                            allSdtDic.Add((int)sdtId.Val, sdtId);
                        }
                    }

                    // Collects every sdt in the body that carries the tuple's id. More than one
                    // can match, and each match is cloned on every pass.
                    var tupleSdts = GetSdtElementByCCId(wordProcessingDoc, tupleMap.CCid);
                    //找到模板属性模块所在行
                    if (tupleSdts.Count > 0)
                    {
                        var firstSdt = tupleSdts.First();
                        // The target table is taken only from a row-level sdt, whose parent
                        // element is the table. For any other kind of first sdt, tableOpenXml
                        // stays null.
                        if (firstSdt is SdtRow)
                        {
                            tableOpenXml = firstSdt.Parent as OpenXmlTable;
                        }

                        // Gathers the new tuple mappings in creation order for
                        // AdjustTupleMappingOrder.
                        List<TupleMapping> addedTupleMappings = new List<TupleMapping>();
                        //克隆多次模板属性模块
                        for (int i = 0; i < insertCount; i++)
                        {
                            foreach (var tupleSdt in tupleSdts)
                            {
                                // Deep clone, so nested controls are copied too and each of them
                                // needs a fresh id.
                                var tupleSdtClone = tupleSdt.CloneNode(true);

                                //移除克隆属性中的批注与书签
                                ClearBookmarksAndComments(tupleSdtClone);

                                // The clone's own tuple sdt is found by the original tuple id,
                                // given a fresh id and a tuple mapping. It is then removed from
                                // the list, so the loop below handles only nested controls.
                                var cloneCters = tupleSdtClone.Descendants<SdtId>().ToList();
                                var tupleCter = cloneCters.FirstOrDefault(id => (int)id.Val == tupleSdtId);
                                //设置id，避免冲突
                                ResetSdtId(tupleCter, allSdtDic);
                                var tupleCCId = SdtIdHelper.ConvertSdtIdValToCCId((int)tupleCter.Val);
                                var newTupleMapping = mapping.AddTupleMapping(tupleCCId, tupleMap.EleName, tupleMap.TupleId);
                                addedTupleMappings.Add(newTupleMapping);

                                cloneCters.Remove(tupleCter);

                                // ccids maps original control IDs to clone IDs for the rule copy
                                // below. The tuple pair is added inside an empty catch, so an
                                // exception there is ignored.
                                Dictionary<string, string> ccids = new Dictionary<string, string>();
                                try
                                {
                                    ccids.Add(tupleMap.CCid, SdtIdHelper.ConvertSdtIdValToCCId((int)tupleCter.Val));
                                }
                                catch
                                {
                                }

                                // Each nested id is converted before it is reassigned, so the
                                // original's item mapping can be found; the copy is attached to
                                // this clone's tuple mapping. Example: id 120 becomes 121 if 121
                                // is free, and the mapping found for 120 is copied onto 121.
                                foreach (var idObj in cloneCters)
                                {
                                    var oriCCId = SdtIdHelper.ConvertSdtIdValToCCId((int)idObj.Val);

                                    ResetSdtId(idObj, allSdtDic);

                                    var itemMapping = mapping.FindMappingByCC(oriCCId) as ItemMapping;
                                    var newCCId = SdtIdHelper.ConvertSdtIdValToCCId((int)idObj.Val);
                                    if (itemMapping != null)
                                    {
                                        mapping.AddItemMapping(newCCId, itemMapping.EleName, itemMapping.ContextId,
                                            newTupleMapping.Id, itemMapping.Unit, itemMapping.Decimals);
                                    }

                                    ccids.Add(oriCCId, newCCId);
                                }

                                // Below: the clone goes after the source, past any BookmarkEnd
                                // elements directly following it, so bookmarks that end at the
                                // source still close before the clone. Each later clone is again
                                // inserted right after the source, so the clones end up beneath it
                                // in reverse creation order.
                                if (position == DuplicateBlockPosition.Below)
                                {
                                    var nextSiblings = tupleSdt.ElementsAfter();
                                    OpenXmlElement tmpInserTarget = tupleSdt;
                                    foreach (var sib in nextSiblings)
                                    {
                                        if (sib is BookmarkEnd)
                                        {
                                            tmpInserTarget = sib;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    tmpInserTarget.InsertAfterSelf(tupleSdtClone);
                                }
                                else
                                {
                                    // Above: each clone is inserted immediately before the source,
                                    // so the clones appear above it in creation order.
                                    var prevSiblings = tupleSdt.ElementsBefore().ToList();
                                    prevSiblings.Reverse();
                                    OpenXmlElement tmpInserTarget = tupleSdt;
                                    foreach (var sib in prevSiblings)
                                    {
                                        if (sib is BookmarkEnd)
                                        {
                                            tmpInserTarget = sib;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    tupleSdt.InsertBeforeSelf(tupleSdtClone);
                                }

                                //处理批量替换相关的操作，将原来替换规则相关的属性替换为复制后的属性
                                var oriRulerOptions = new XbrlRule(document);
                                // Rules are reloaded and saved once per clone, so entries added
                                // for earlier clones are already in the document when the next
                                // pass reads it. Unlike the Word path, copying links or selects
                                // here does not lead to an UpdateOptionalPara call.
                                var newRulerOptions = new XbrlRule(document);
                                foreach (var ruler in oriRulerOptions.RulerOptions)
                                {
                                    if (ccids.ContainsKey(ruler.CC))
                                    {
                                        try
                                        {
                                            newRulerOptions.RulerOptions.Add(new RulerOption(ccids[ruler.CC]));
                                        }
                                        catch (Exception ex)
                                        {
                                            LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerOptions，" + ruler.CC, ex);
                                        }
                                    }
                                }

                                foreach (var ruler in oriRulerOptions.RulerSuits)
                                {
                                    if (ccids.ContainsKey(ruler.CC))
                                    {
                                        try
                                        {
                                            newRulerOptions.RulerSuits.Add(new RulerSuit(ccids[ruler.CC]));
                                        }
                                        catch (Exception ex)
                                        {
                                            LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerSuits," + ruler.CC, ex);
                                        }
                                    }
                                }

                                foreach (var rulerLink in oriRulerOptions.RulerLinks)
                                {
                                    if (ccids.ContainsKey(rulerLink.FromCC))
                                    {
                                        try
                                        {
                                            newRulerOptions.RulerLinks.Add(new RulerLink(ccids[rulerLink.FromCC], ccids[rulerLink.ToCC], rulerLink.Value));
                                        }
                                        catch (Exception ex)
                                        {
                                            LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerLinks," + rulerLink.FromCC, ex);
                                        }
                                    }
                                }

                                foreach (var rule in oriRulerOptions.RulerSelects)
                                {
                                    if (ccids.ContainsKey(rule.CC))
                                    {
                                        try
                                        {
                                            var tmpRulerSelect = oriRulerOptions.RulerSelects.First(s => s.CC == rule.CC);
                                            tmpRulerSelect.CC = ccids[rule.CC];
                                            newRulerOptions.RulerSelects.Add(tmpRulerSelect);
                                        }
                                        catch (Exception ex)
                                        {
                                            LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerLinks," + rule.CC, ex);
                                        }
                                    }
                                }

                                newRulerOptions.SaveToWord(document);
                            }
                        }
                        // Reverses which mapping object holds which Id/CCid pair. With Below, the
                        // first-created mapping then names the clone nearest the source.
                        AdjustTupleMappingOrder(addedTupleMappings);
                    }
                    else
                        LogHelper.Helper.LogErrMsg("未找到指定属性Sdt", tupleMap.CCid);

                    // Flush and Save write the edited DOM back into the package stream.
                    // tableOpenXml still refers to the in-memory table, and that is what
                    // ApplyTableOpenXml reads.
                    wordProcessingDoc.Package.Flush();
                    wordProcessingDoc.MainDocumentPart.Document.Save();

                    // The Word table is replaced with the edited table markup before the mappings
                    // are saved.
                    ApplyTableOpenXml(table, tableOpenXml);

                    mapping.SaveToWord(document);

                    // Rows to clear, one per copy. Example: a tuple in row 3 with insertCount 12
                    // gives rows 4–15 for Below, where the source stays in row 3. For Above it
                    // gives rows 3–14, and the source moves to row 15.
                    int startRowIndex;
                    int endRowIndex;
                    if (position == DuplicateBlockPosition.Above)
                    {
                        startRowIndex = firstRowIndex;
                        endRowIndex = firstRowIndex + insertCount - 1;
                    }
                    else
                    {
                        startRowIndex = firstRowIndex + 1;
                        endRowIndex = firstRowIndex + insertCount;
                    }
                    // range is asked for its table again because the old Table object was deleted
                    // and replaced inside ApplyTableOpenXml.
                    if (range.Tables.Count > 0)
                    {
                        table = range.Tables[1];

                        ClearCellValues(table, startRowIndex, endRowIndex, mapping);
                    }
                }
                }
                finally
                {
                    if (isTrackingRevisions)
                        document.TrackRevisions = isTrackingRevisions;
                }
            }
        }

        /// <summary>
        /// Converts the CC ID to the numeric sdt id and returns the sdt element owning each
        /// matching SdtId. That element is reached through the id's parent (its properties) and
        /// grandparent, and matches whose grandparent is not an SdtElement are dropped. Returns an
        /// empty list when nothing matches.
        /// </summary>
        private static List<SdtElement> GetSdtElementByCCId(WordprocessingDocument wordProcessingDoc, string ccId)
        {
            var ccIdInt = SdtIdHelper.ConvertCCIdToSdtIdVal(ccId);
            List<SdtElement> elements = new List<SdtElement>();
            var sdtIds = wordProcessingDoc.MainDocumentPart.Document.Body.Descendants<SdtId>();
            foreach (var id in sdtIds.Where(id => ((int)id.Val) == ccIdInt))
            {
                var sdt = id.Parent.Parent as SdtElement;
                if (sdt != null)
                    elements.Add(sdt);
            }


            return elements;
        }

        /// <summary>
        /// Exports the table's range as its own package, swaps in the given table markup, and
        /// inserts the result back over the table. Errors are logged and rethrown.
        /// </summary>
        private static void ApplyTableOpenXml(Table table, OpenXmlTable tableOpenXml)
        {
            using (new ProcessTimer(LogHelper.Helper, "ApplyTableOpenXml", 0))
            {
                try
                {
                    var range = table.Range;
                    // Unlocked so the table can be deleted. The relock at the end is skipped when
                    // an exception is rethrown.
                    WordHelper.SetLockContentControl(range, false);

                    // An empty paragraph is added at the table's end first. The check after
                    // insertion removes a bare paragraph mark that follows the new table.
                    range.Document.Range(range.End, range.End).InsertParagraphAfter();

                    ContentControl rangeCC = null;
                    // A control counts as wrapping the table when it starts one character after
                    // the table range and ends at or past its end. The new XML is then inserted
                    // into that control's range, so the new table lands inside the control.
                    ContentControl cc1 = range.ContentControls[1];
                    if (cc1.Range.Start == range.Start + 1 && cc1.Range.End >= range.End)
                        rangeCC = cc1;

                    // The table's range is exported as a package of its own. Only the table's
                    // inner XML is swapped in it, and the whole package is reinserted, so the
                    // package's other parts come from this export.
                    using (var docOpenXmlStream2 = OpcHelper.GetPackageStreamFromRange(range))
                    using (WordprocessingDocument wordProcessingDoc2 = WordprocessingDocument.Open(docOpenXmlStream2, true))
                    {
                        var destTable = wordProcessingDoc2.MainDocumentPart.Document.Body.Descendants<OpenXmlTable>().FirstOrDefault();
                        // Placeholder references and comment ids in the new markup are rewritten
                        // to match the exported table before that markup replaces destTable's
                        // inner XML.
                        ResetPlaceholderDocPartReference(destTable, tableOpenXml);
                        ResetComments(destTable, tableOpenXml);
                        destTable.InnerXml = tableOpenXml.InnerXml;

                        wordProcessingDoc2.Package.Flush();
                        wordProcessingDoc2.MainDocumentPart.Document.Save();

                        // Flat OPC is the single-string XML package form that Range.InsertXML
                        // accepts.
                        var newFlOpc = OpcHelper.OpcToFlatOpc(wordProcessingDoc2.Package).ToString();

                        // The old table is deleted first, and the XML is then inserted at range or
                        // at the wrapping control, which puts the new table where the old one
                        // stood.
                        table.Delete();

                        if (rangeCC != null)
                            rangeCC.Range.InsertXML(newFlOpc);
                        else
                            range.InsertXML(newFlOpc);

                        // If the range right after the new table is only a paragraph mark, it is
                        // deleted, which removes the extra paragraph added earlier.
                        var newRange = range.Tables[1].Range.Next();
                        if (newRange.Text == "\r")
                            newRange.Delete();
                    }

                    WordHelper.SetLockContentControl(range, true);
                }
                catch (Exception ex)
                {
                    // Logged and rethrown, so DuplicateTupleRows_OpenXml stops here and its
                    // finally restores tracking.
                    LogHelper.Helper.LogErrMsg(ex, "ApplyTableOpenXml");
                    throw;
                }
            }

        }

        /// <summary>
        /// For each sdt id found in both tables, takes the docPart name the exported table uses for
        /// that control's placeholder. It writes that name into every DocPartReference in the new
        /// markup that carries the new markup's own name for it. Clones have fresh ids and find no
        /// match themselves, but they share their source's reference value, so the replace-all loop
        /// rewrites them too. Example: if the export names a placeholder P1 and the new markup
        /// names it P7, every P7 in the new table becomes P1.
        /// </summary>
        private static void ResetPlaceholderDocPartReference(OpenXmlTable oriTable, OpenXmlTable newTable)
        {
            var oldIds = oriTable.Descendants<SdtId>();
            var sdtIds = newTable.Descendants<SdtId>();
            var refs = newTable.Descendants<DocPartReference>();
            foreach (var sdtId in oldIds)
            {
                var val = sdtId.Val;
                var sdtIdTemp = sdtIds.Where(i => (i.Val).Value == val.Value).FirstOrDefault();

                if (sdtIdTemp != null)
                {
                    var ph = sdtId.Parent.Elements<SdtPlaceholder>().FirstOrDefault();
                    if (ph != null)
                    {
                        var dref = ph.Elements<DocPartReference>().FirstOrDefault();
                        if (dref != null)
                        {
                            var oriVal = dref.Val;
                            var ph1 = sdtIdTemp.Parent.Elements<SdtPlaceholder>().First();
                            var dref1 = ph1.Elements<DocPartReference>().First();
                            var newVal = dref1.Val;

                            foreach (var docPartReference in refs)
                            {
                                if (docPartReference.Val.Value == newVal.Value)
                                {
                                    docPartReference.Val = oriVal;
                                }
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Copies comment ids from the exported table onto the new markup by position, separately
        /// for range starts, range ends and references. A kind is copied only when its counts
        /// match; otherwise its ids are left unchanged. Clones were stripped of comments, which
        /// keeps the counts equal to those of the original rows.
        /// </summary>
        private static void ResetComments(OpenXmlTable oriTable, OpenXmlTable newTable)
        {
            var nts = newTable.Descendants<CommentRangeStart>().ToArray();
            var nte = newTable.Descendants<CommentRangeEnd>().ToArray();
            var ntr = newTable.Descendants<CommentReference>().ToArray();

            var ots = oriTable.Descendants<CommentRangeStart>().ToArray();
            var ote = oriTable.Descendants<CommentRangeEnd>().ToArray();
            var otr = oriTable.Descendants<CommentReference>().ToArray();

            if (nts.Length == ots.Length)
            {
                for (int i = 0; i < nts.Length; i++)
                {
                    nts[i].Id.Value = ots[i].Id.Value;
                }
            }

            if (nte.Length == ote.Length)
            {
                for (int i = 0; i < nte.Length; i++)
                {
                    nte[i].Id.Value = ote[i].Id.Value;
                }
            }

            if (ntr.Length == otr.Length)
            {
                for (int i = 0; i < ntr.Length; i++)
                {
                    ntr[i].Id.Value = otr[i].Id.Value;
                }
            }
        }

        /// <summary>
        /// Reverses the (Id, CCid) pairs across the list while leaving the objects in place.
        /// Example: [A(1,x), B(2,y), C(3,z)] becomes [A(3,z), B(2,y), C(1,x)]. Because Id moves
        /// together with CCid, item mappings that reference a tuple Id still belong to the same
        /// control's tuple.
        /// </summary>
        private static void AdjustTupleMappingOrder(List<TupleMapping> addedTupleMappings)
        {
            List<Tuple<string, string>> ccids = new List<Tuple<string, string>>();
            for (int i = addedTupleMappings.Count - 1; i >= 0; i--)
            {
                var tupleMapping = addedTupleMappings[i];
                ccids.Add(new Tuple<string, string>(tupleMapping.Id, tupleMapping.CCid));
            }

            for (int i = 0; i < addedTupleMappings.Count; i++)
            {
                addedTupleMappings[i].Id = ccids[i].Item1;
                addedTupleMappings[i].CCid = ccids[i].Item2;
            }
        }

        //如果id出现重复，则序号+1
        private static void ResetSdtId(SdtId sdtId, Dictionary<int, SdtId> allSdtIdDic)
        {
            // The search starts one above the current value, and the step grows with each miss.
            // Example: from 100, with 101 and 103 taken, it tries 101, then 103, then 106, and
            // uses 106. The chosen id is added to the registry so later clones skip it.
            var id = (int)sdtId.Val;
            int i = 1;
            while (true)
            {
                id = id + i;
                if (!allSdtIdDic.ContainsKey(id))
                {
                    sdtId.Val = id;
                    allSdtIdDic.Add(id, sdtId);
                    break;
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Each kind is copied into a list before removal, because removing elements while
        /// enumerating Descendants would disturb the enumeration. Stripping them from clones keeps
        /// bookmark names and comment ids from appearing twice in the document.
        /// </summary>
        private static void ClearBookmarksAndComments(OpenXmlElement ele)
        {
            var bookStarts = ele.Descendants<BookmarkStart>().ToList();
            var bookEnds = ele.Descendants<BookmarkEnd>().ToList();
            var commentStarts = ele.Descendants<CommentRangeStart>().ToList();
            var commentEnds = ele.Descendants<CommentRangeEnd>().ToList();
            var commentRefs = ele.Descendants<CommentReference>().ToList();
            foreach (var bookStart in bookStarts)
            {
                bookStart.Remove();
            }
            foreach (var bookEnd in bookEnds)
            {
                bookEnd.Remove();
            }
            foreach (var commentStart in commentStarts)
            {
                commentStart.Remove();
            }
            foreach (var closes in commentEnds)
            {
                closes.Remove();
            }
            foreach (var commentRef in commentRefs)
            {
                commentRef.Remove();
            }
        }

        /// <summary>
        /// Clears every control lying wholly inside a cell whose row is between startRowIndex and
        /// endRowIndex, inclusive. Cells outside that range are skipped by their RowIndex.
        /// </summary>
        private static void ClearCellValues(Table table, int startRowIndex, int endRowIndex, XbrlMapping xbrlMapping)
        {
            var cells = table.Range.Cells.ToList();
            foreach (var cell in cells)
            {
                if (cell.RowIndex > endRowIndex)
                    continue;
                if (cell.RowIndex < startRowIndex)
                    continue;

                using (Range elementRange = cell.Range)
                {
                    foreach (var cc in elementRange.ContentControls)
                    {
                        if (!cc.Range.InRange(elementRange))
                            continue;
                        XbrlUtils.ClearCCValue(cc, xbrlMapping);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Range GetRowRange(Table table, int rowIndex)
        {
            // Rows[rowIndex] throws for tables Word cannot address by row, such as tables with
            // vertically merged cells. The fallback takes the first cell with that row number and
            // widens it to the row. Returns null when no cell has that row number.
            using (new ProcessTimer(LogHelper.Helper, "GetRowRange", 0))
            {
                Range rr = null;
                try
                {
                    rr = table.Rows[rowIndex].Range;
                }
                catch
                {
                    foreach (var cell in table.Range.Cells)
                    {
                        if (cell.RowIndex == rowIndex)
                        {
                            rr = cell.Range;

                            rr.Expand(NetOffice.WordApi.Enums.WdUnits.wdRow);
                            break;
                        }
                    }
                }
                return rr;
            }
        }

        /// <summary>
        /// Range-based variant. It finds the tuple control of the single row under range through
        /// GetTupleRowCC, copies the row with Rows.Add and formatted text, and gives the copy a new
        /// tuple mapping and item mappings. Unlike the control-based overload, it copies no rule
        /// entries and does not call UpdateOptionalPara. Returns the upper row's range, or null if
        /// the range is not in a table row, no tuple is found, or a step throws.
        /// </summary>
        public static Range DuplicateTupleRow(Range range, DuplicateBlockPosition position)
        {
            using (new ProcessTimer(LogHelper.Helper, "DuplicateTupleRow", 0))
            {
                bool isTrackingRevisions = false;
                Document doc = null;
                try
                {
                    using (var r = range.Duplicate)
                    {
                        if (r.Tables.Count < 1 || r.Rows.Count < 1)
                            return null;

                        // Range of the first row under the range. It is unlocked for the edit and
                        // locked again at the end.
                        var dumplicateRow = r.Rows[1].Range;

                        doc = r.Document;
                        isTrackingRevisions = doc.TrackRevisions;
                        if (isTrackingRevisions)
                        {
                            doc.TrackRevisions = false;
                        }

                        XbrlMapping mapping = new XbrlMapping(doc);
                        Table table = r.Tables[1];
                        Rows rows = table.Rows;

                        ContentControl tupleCC = GetTupleRowCC(range, mapping);
                        if (tupleCC == null)
                            return null;

                        Mapping tupleMap = mapping.FindMappingByCC(tupleCC.ID);
                        if (tupleMap == null)
                            return null;

                        WordHelper.SetLockContentControl(dumplicateRow, false);

                        int oldRowCnt = table.Rows.Count;

                        int firstRowIndex = r.Cells[1].RowIndex;

                        // Rows.Add with an existing row inserts the new row before that row, so
                        // the tuple row moves to firstRowIndex + 1. Its formatted text is pasted
                        // into the new row, and the row at firstRowIndex + 1 is then deleted, as
                        // in the control-based overload.
                        var newRow = rows.Add(rows[firstRowIndex]);
                        newRow.Range.FormattedText = rows[firstRowIndex + 1].Range.FormattedText;
                        rows[firstRowIndex + 1].Delete();

                        int sourceIndex = firstRowIndex;
                        int copiedIndex = firstRowIndex + 1;
                        int serviceCCIndex;
                        // Same row choice as the other overload: Above empties the upper row,
                        // Below the lower one.
                        if (position == DuplicateBlockPosition.Above)
                        {
                            serviceCCIndex = sourceIndex;
                        }
                        else
                        {
                            serviceCCIndex = copiedIndex;
                        }

                        List<Cell> cellsSource = new List<Cell>();
                        List<Cell> cellsCCService = new List<Cell>();
                        List<Cell> cellsDestService = new List<Cell>();

                        using (new ProcessTimer(LogHelper.Helper, "DuplicateTupleRow获取三个模块行", 0))
                        {
                            Range sourceRow = GetRowRange(table, serviceCCIndex);
                            Range destServiceRow = GetRowRange(table, sourceIndex);
                            Range ccEleServiceRow = GetRowRange(table, copiedIndex);
                            cellsSource = sourceRow.Cells.ToList();
                            cellsCCService = destServiceRow.Cells.ToList();
                            cellsDestService = ccEleServiceRow.Cells.ToList();
                        }

                        //清除源文档中属性内容（保留属性内容会导致删除源属性后影响新属性）
                        foreach (var cell in cellsSource)
                        {
                            using (Range elementRange = cell.Range)
                            {
                                foreach (ContentControl cc in elementRange.ContentControls)
                                {
                                    if (!cc.Range.InRange(elementRange))
                                        continue;

                                    XbrlUtils.ClearCCValue(cc, mapping);
                                }
                            }
                        }

                        // No ccids map is built here; only item mappings are carried over to the
                        // upper row's controls.
                        var sourceRowCC = table.Cell(sourceIndex, 1).Range.ContentControls[1];
                        var newTupleMap = mapping.AddTupleMapping(sourceRowCC.ID, tupleMap.EleName, tupleMap.TupleId);

                        for (int i = 0; i < cellsCCService.Count; i++)
                        {
                            using (Range sourceCell = cellsDestService[i].Range)
                            using (ContentControls ccCol = sourceCell.ContentControls)
                            {
                                Range destCell = cellsCCService[i].Range;
                                if (ccCol.Count == 0 || ccCol[ccCol.Count].Range.Cells.Count > 1)
                                    continue;

                                var sourceMapping = mapping.FindMappingByCC(ccCol[ccCol.Count].ID) as ItemMapping;
                                if (sourceMapping != null)
                                {
                                    using (ContentControls ccCol2 = destCell.ContentControls)
                                    {
                                        mapping.AddItemMapping(ccCol2[ccCol2.Count].ID, sourceMapping.EleName, sourceMapping.ContextId, newTupleMap.Id,
                                            sourceMapping.Unit, sourceMapping.Decimals);
                                    }
                                }
                            }
                        }

                        // Both the row and the new tuple control are locked again before the
                        // mappings are saved.
                        WordHelper.SetLockContentControl(dumplicateRow, true);
                        WordHelper.SetLockContentControl(sourceRowCC, true);

                        mapping.SaveToWord(doc);

                        Range newRange = range.Document.Range(cellsCCService.First().Range.Start, cellsCCService.Last().Range.End);
                        return newRange;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Helper.LogErrMsg(ex, "DuplicateTupleRow");
                    return null;
                }
                finally
                {
                    if (isTrackingRevisions)
                    {
                        doc.TrackRevisions = isTrackingRevisions;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the paragraph holding a tuple control to a new paragraph after or before it and
        /// clears the copied values. It creates a tuple mapping for the copy's first control, plus
        /// item mappings paired by position with the source's controls. Rule entries are copied
        /// through an old-to-new ID map, and copies of controls whose option entry has Visible 0
        /// are hidden. Returns the new paragraph's range, or null on a missing tuple mapping or any
        /// logged error.
        /// </summary>
        public static Range DuplicateTuplePara(ContentControl tupleCC, DuplicateBlockPosition postition)
        {
            using (new ProcessTimer(LogHelper.Helper, "DuplicateTuplePara", 0))
            {
                bool isShowingHiddenText = false;
                bool hiddenTextChanged = false;
                bool isTrackingRevisions = false;
                // The document is read before the try so the finally can reset hidden text and
                // tracking.
                Document doc = tupleCC.Range.Document;
                try
                {
                    isTrackingRevisions = doc.TrackRevisions;
                    if (isTrackingRevisions)
                    {
                        doc.TrackRevisions = false;
                    }

                    // Hidden text is shown for the duration of the copy. hiddenTextChanged makes
                    // the finally turn it off only when this method turned it on.
                    isShowingHiddenText = doc.ActiveWindow.View.ShowHiddenText;
                    if (!isShowingHiddenText)
                    {
                        doc.ActiveWindow.View.ShowHiddenText = true;
                        hiddenTextChanged = true;
                    }

                    var destRange = tupleCC.Range;
                    destRange.Expand(WdUnits.wdParagraph);//段落
                    XbrlMapping mapping = new XbrlMapping(doc);
                    // GetTupleMapping resolves the mapping even when several tuple mappings share
                    // this control's ID.
                    TupleMapping tupleMapping = GetTupleMapping(tupleCC, mapping);
                    if (tupleMapping == null)
                        return null;

                    WordHelper.SetLockContentControl(tupleCC, false);

                    Range newSourceRow;
                    // InsertParagraphAfter and InsertParagraphBefore extend destRange to include
                    // the new paragraph, so its last (or first) paragraph is the empty one.
                    if (postition == DuplicateBlockPosition.Below)
                    {
                        destRange.InsertParagraphAfter();
                        newSourceRow = destRange.Paragraphs.Last.Range;
                    }
                    else
                    {
                        destRange.InsertParagraphBefore();                        
                        newSourceRow = destRange.Paragraphs.First.Range;
                    }

                    // destRange is reset from the control because it now spans two paragraphs. The
                    // source paragraph's formatted text is then pasted into the new one.
                    destRange = tupleCC.Range;
                    destRange.Expand(WdUnits.wdParagraph);//段落
                    newSourceRow.FormattedText = destRange.FormattedText;

                    // Read again after the paste. srcCCs and destCCs are paired by index below, so
                    // they must hold matching controls in the same order.
                    destRange = tupleCC.Range;
                    destRange.Expand(WdUnits.wdParagraph);//段落
                    var srcCCs = destRange.ContentControls;
                    var destCCs = newSourceRow.ContentControls;

                    // The copy's first control, which receives the tuple mapping below, is made
                    // visible.
                    WordHelper.ShowContentControl(destCCs[1], true);

                    // Only leaf controls, those with no nested controls, inside the new paragraph
                    // are cleared; container controls are left as they are.
                    foreach (ContentControl cc in destCCs)
                    {
                        if (cc.Range.ContentControls.Count > 0)
                            continue;

                        if (cc.Range.InRange(newSourceRow))
                        {
                            XbrlUtils.ClearCCValue(cc, mapping);
                        }
                    }

                    Dictionary<string, string> ccids = new Dictionary<string, string>();
                    var newTupleMapping = mapping.AddTupleMapping(destCCs[1].ID, tupleMapping.EleName, tupleMapping.TupleId);

                    Dictionary<string, ContentControl> idContentControlDic = new Dictionary<string, ContentControl>();
                    // Pairs controls by index: destCCs[i] gets the item mapping of srcCCs[i] under
                    // the new tuple mapping. Every pair, mapped or not, goes into ccids. Example:
                    // if source control 3 maps element E in context C, copy 3 gets E and C as
                    // well.
                    for (int i = 1; i <= destCCs.Count; i++)
                    {
                        var destCC = destCCs[i];
                        var srcCC = srcCCs[i];
                        var oldMapping = mapping.FindMappingByCC(srcCC.ID) as ItemMapping;
                        if (oldMapping != null)
                        {
                            mapping.AddItemMapping(destCC.ID, oldMapping.EleName, oldMapping.ContextId, newTupleMapping.Id,
                                    oldMapping.Unit, oldMapping.Decimals);
                        }

                        ccids.Add(srcCC.ID, destCC.ID);
                        // Lets the hiding step below find a copied control object from its new ID.
                        idContentControlDic[destCC.ID] = destCC;
                    }

                    //处理批量替换相关的操作，将原来替换规则相关的属性替换为复制后的属性
                    var oriRulerOptions = new XbrlRule(doc);
                    var newRulerOptions = new XbrlRule(doc);
                    bool needUpdate = false;
                    List<RulerOption> invisibleGroups = new List<RulerOption>();
                    foreach (var ruler in oriRulerOptions.RulerOptions)
                    {
                        if (ccids.ContainsKey(ruler.CC))
                        {
                            try
                            {
                                RulerOption newOption = new RulerOption(ccids[ruler.CC]);
                                // Option entries with Visible 0 are remembered, so their copies
                                // can be hidden after the rules are saved.
                                if (ruler.Visible == 0)
                                {
                                    invisibleGroups.Add(newOption);
                                }

                                newRulerOptions.RulerOptions.Add(new RulerOption(ccids[ruler.CC]));
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerOptions，" + ruler.CC, ex);
                            }

                        }
                    }

                    foreach (var ruler in oriRulerOptions.RulerSuits)
                    {
                        if (ccids.ContainsKey(ruler.CC))
                        {
                            try
                            {
                                newRulerOptions.RulerSuits.Add(new RulerSuit(ccids[ruler.CC]));
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerSuits," + ruler.CC, ex);
                            }
                        }
                    }

                    foreach (var rulerLink in oriRulerOptions.RulerLinks)
                    {
                        if (ccids.ContainsKey(rulerLink.FromCC))
                        {
                            try
                            {
                                newRulerOptions.RulerLinks.Add(new RulerLink(ccids[rulerLink.FromCC], ccids[rulerLink.ToCC], rulerLink.Value));
                                needUpdate = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerLinks," + rulerLink.FromCC, ex);
                            }
                        }
                    }

                    foreach (var rule in oriRulerOptions.RulerSelects)
                    {
                        if (ccids.ContainsKey(rule.CC))
                        {
                            try
                            {
                                var tmpRulerSelect = oriRulerOptions.RulerSelects.First(s => s.CC == rule.CC);
                                tmpRulerSelect.CC = ccids[rule.CC];
                                newRulerOptions.RulerSelects.Add(tmpRulerSelect);
                                needUpdate = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerLinks," + rule.CC, ex);
                            }
                        }
                    }

                    newRulerOptions.SaveToWord(doc);

                    // Hides each copied control whose source option was invisible. Each ID here
                    // came from ccids, so it is present in idContentControlDic.
                    if (invisibleGroups.Count > 0)
                    {
                        foreach (var rule in invisibleGroups)
                        {
                            var rulerControl = idContentControlDic[rule.CC];
                            SwitchOptionParaFunc.SetOptionParaVisibility(rulerControl, false);
                        }
                    }

                    // Both paragraphs are locked again before mappings are saved.
                    // UpdateOptionalPara runs last, and only if a link or select entry was copied.
                    WordHelper.SetLockContentControl(destRange, true);
                    WordHelper.SetLockContentControl(newSourceRow, true);

                    mapping.SaveToWord(doc);

                    if (needUpdate)
                        XbrlUtils.UpdateOptionalPara(doc);

                    return newSourceRow;
                }
                catch (Exception ex)
                {
                    LogHelper.Helper.LogErrMsg(ex, "DuplicateTuplePara");
                    return null;
                }
                finally
                {
                    // Restores hidden text first and then tracking, each only if this method
                    // changed it.
                    if (hiddenTextChanged)
                        doc.ActiveWindow.View.ShowHiddenText = false;

                    if (isTrackingRevisions)
                    {
                        doc.TrackRevisions = isTrackingRevisions;
                    }
                }
            }
        }

        /// <summary>
        /// Same paragraph copy as DuplicateTuplePara, but for a rule group. The control must have a
        /// RulerGroups entry, and the copy gets a new group entry with the same Name. Item mappings
        /// are copied with an empty tuple ID instead of a new tuple mapping. Revision tracking is
        /// left as it is. Returns the new paragraph's range, or null.
        /// </summary>
        public static Range DuplicateGroupPara(ContentControl groupCC, DuplicateBlockPosition postition)
        {
            bool isShowingHiddenText = false;
            bool hiddenTextChanged = false;
            Document doc = groupCC.Range.Document;
            try
            {
                isShowingHiddenText = doc.ActiveWindow.View.ShowHiddenText;
                if (!isShowingHiddenText)
                {
                    doc.ActiveWindow.View.ShowHiddenText = true;
                    hiddenTextChanged = true;
                }

                var destRange = groupCC.Range;
                destRange.Expand(WdUnits.wdParagraph);//段落
                XbrlRule rulerOption = new XbrlRule(doc);
                var rs = rulerOption.RulerGroups;
                // The group entry is looked up by control ID; when it is missing, the method
                // returns null before any edit.
                RulerGroup group = rs.Find(r =>
                {
                    return r.CC == groupCC.ID;
                });
                XbrlMapping mapping = new XbrlMapping(doc);
                if (group == null)
                    return null;

                WordHelper.SetLockContentControl(groupCC, false);

                Range newSourceRow;
                if (postition == DuplicateBlockPosition.Below)
                {
                    destRange.InsertParagraphAfter();
                    newSourceRow = destRange.Paragraphs.Last.Range;
                }
                else
                {
                    destRange.InsertParagraphBefore();
                    newSourceRow = destRange.Paragraphs.First.Range;
                }

                destRange = groupCC.Range;
                destRange.Expand(WdUnits.wdParagraph);//段落
                // The source paragraph is re-read from the control, as in DuplicateTuplePara,
                // because destRange grew to include the inserted paragraph.
                newSourceRow.FormattedText = destRange.FormattedText;

                destRange = groupCC.Range;
                destRange.Expand(WdUnits.wdParagraph);//段落
                var srcCCs = destRange.ContentControls;
                var destCCs = newSourceRow.ContentControls;

                foreach (ContentControl cc in destCCs)
                {
                    if (cc.Range.ContentControls.Count > 0)
                        continue;

                    if (cc.Range.InRange(newSourceRow))
                    {
                        XbrlUtils.ClearCCValue(cc, mapping);
                    }
                }

                Dictionary<string, string> ccids = new Dictionary<string, string>();
                // New group entry for the copy's first control, keeping the source group's Name.
                rulerOption.RulerGroups.Add(new RulerGroup(destCCs[1].ID) { Name = group.Name });

                for (int i = 1; i <= destCCs.Count; i++)
                {
                    var destCC = destCCs[i];
                    var srcCC = srcCCs[i];
                    var oldMapping = mapping.FindMappingByCC(srcCC.ID) as ItemMapping;
                    if (oldMapping != null)
                    {
                        // The copies get an empty tuple ID, as this path creates no tuple mapping.
                        mapping.AddItemMapping(destCC.ID, oldMapping.EleName, oldMapping.ContextId, "",
                                oldMapping.Unit, oldMapping.Decimals);
                    }

                    ccids.Add(srcCC.ID, destCC.ID);
                }

                //处理批量替换相关的操作，将原来替换规则相关的属性替换为复制后的属性
                rulerOption.SaveToWord(doc);
                // rulerOption was saved just above, so the new group is already stored when
                // newRulerOptions is read from the document. The copy loops below enumerate that
                // saved object.
                var oriRulerOptions = rulerOption;
                var newRulerOptions = new XbrlRule(doc);
                bool needUpdate = false;
                foreach (var ruler in oriRulerOptions.RulerOptions)
                {
                    if (ccids.ContainsKey(ruler.CC))
                    {
                        try
                        {
                            newRulerOptions.RulerOptions.Add(new RulerOption(ccids[ruler.CC]));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerOptions，" + ruler.CC, ex);
                        }

                    }
                }

                foreach (var ruler in oriRulerOptions.RulerSuits)
                {
                    if (ccids.ContainsKey(ruler.CC))
                    {
                        try
                        {
                            newRulerOptions.RulerSuits.Add(new RulerSuit(ccids[ruler.CC]));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerSuits," + ruler.CC, ex);
                        }
                    }
                }

                foreach (var rulerLink in oriRulerOptions.RulerLinks)
                {
                    if (ccids.ContainsKey(rulerLink.FromCC))
                    {
                        try
                        {
                            newRulerOptions.RulerLinks.Add(new RulerLink(ccids[rulerLink.FromCC], ccids[rulerLink.ToCC], rulerLink.Value));
                            needUpdate = true;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerLinks," + rulerLink.FromCC, ex);
                        }
                    }
                }

                foreach (var rule in oriRulerOptions.RulerSelects)
                {
                    if (ccids.ContainsKey(rule.CC))
                    {
                        try
                        {
                            var tmpRulerSelect = oriRulerOptions.RulerSelects.First(s => s.CC == rule.CC);
                            tmpRulerSelect.CC = ccids[rule.CC];
                            newRulerOptions.RulerSelects.Add(tmpRulerSelect);
                            needUpdate = true;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Helper.LogErrMsg("DuplicateTuplePara，RulerLinks," + rule.CC, ex);
                        }
                    }
                }

                WordHelper.SetLockContentControl(groupCC, true);
                WordHelper.SetLockContentControl(newSourceRow, true);

                // Mappings are saved first and then the rule set that was read after the group
                // entry had been stored.
                mapping.SaveToWord(doc);
                newRulerOptions.SaveToWord(doc);

                if (needUpdate)
                    XbrlUtils.UpdateOptionalPara(doc);

                return newSourceRow;
            }
            catch (Exception ex)
            {
                LogHelper.Helper.LogErrMsg(ex, "DuplicateTuplePara");
                return null;
            }
            finally
            {
                if (hiddenTextChanged)
                    doc.ActiveWindow.View.ShowHiddenText = false;
            }
        }

        /// <summary>
        /// Deletes the table row of the tuple under range, together with the mappings of its
        /// controls, unless that tuple is the last one with its element name and tuple ID. Table
        /// autofit and preferred width are read first and written back after the delete. Errors are
        /// logged and not rethrown.
        /// </summary>
        public static void DeleteTupleRow(Range range)
        {
            bool isTrackingRevisions = false;
            Document doc = null;
            try
            {
                using (var r = range.Duplicate)
                {
                    WordHelper.SetLockContentControl(r, false);

                    doc = r.Document;
                    isTrackingRevisions = doc.TrackRevisions;
                    if (isTrackingRevisions)
                        doc.TrackRevisions = false;

                    Table table = r.Tables[1];
                    bool allowAutoFit = table.AllowAutoFit;
                    float preferredWidth = table.PreferredWidth;
                    XbrlMapping xbrlMapping = new XbrlMapping(doc);

                    ContentControl tupleCC = GetTupleRowCC(range, xbrlMapping);
                    if (tupleCC == null)
                        return;

                    var tupleMap = xbrlMapping.FindMappingByCC(tupleCC.ID) as TupleMapping;
                    if (tupleMap != null)
                    {
                        // Keeps the last remaining instance: with one matching tuple mapping or
                        // none, the method returns. If the control has no tuple mapping, this
                        // check is skipped and the row is deleted.
                        var maps = xbrlMapping.FindTupleMappingsByEleName(tupleMap.EleName, tupleMap.TupleId);
                        if (maps.Count <= 1)
                            return;
                    }

                    // Widened to the whole row, so every control in it, the tuple control
                    // included, has its mapping deleted before the row goes.
                    r.Expand(WdUnits.wdRow);
                    foreach (ContentControl cc in r.ContentControls)
                    {
                        xbrlMapping.DeleteMappingByCC(cc.ID);
                    }


                    r.Rows.Delete();

                    xbrlMapping.SaveToWord(doc);

                    table.AllowAutoFit = false;
                    table.AllowAutoFit = allowAutoFit;
                    table.PreferredWidth = preferredWidth;

                    // Empties Word's undo list, so Undo cannot reach back past this delete.
                    doc.UndoClear();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Helper.LogErrMsg(ex, "DeleteTupleBlock");
            }
            finally
            {
                if (isTrackingRevisions)
                    doc.TrackRevisions = isTrackingRevisions;
            }
        }

        /// <summary>
        /// Control-based variant with the same last-instance guard. It deletes the mappings of the
        /// controls nested in tupleCC, then the tuple control's own mapping, and then the rows its
        /// range spans. Restoring the width has its own guard.
        /// </summary>
        public static void DeleteTupleRow(ContentControl tupleCC)
        {
            using (var r = tupleCC.Range)
            {
                bool isTrackingRevisions = false;
                Document doc = null;
                try
                {
                    WordHelper.SetLockContentControl(tupleCC, false);

                    doc = r.Document;
                    isTrackingRevisions = doc.TrackRevisions;
                    if (isTrackingRevisions)
                        doc.TrackRevisions = false;

                    Table table = r.Tables[1];
                    bool allowAutoFit = table.AllowAutoFit;
                    float preferredWidth = table.PreferredWidth;
                    XbrlMapping xbrlMapping = new XbrlMapping(doc);

                    var tupleMap = xbrlMapping.FindMappingByCC(tupleCC.ID) as TupleMapping;
                    if (tupleMap != null)
                    {
                        var maps = xbrlMapping.FindTupleMappingsByEleName(tupleMap.EleName, tupleMap.TupleId);
                        if (maps.Count <= 1)
                            return;
                    }


                    // The control's range lists the controls inside it, so the tuple's own mapping
                    // is removed by the next call.
                    foreach (ContentControl cc in tupleCC.Range.ContentControls)
                    {
                        xbrlMapping.DeleteMappingByCC(cc.ID);
                    }

                    xbrlMapping.DeleteMappingByCC(tupleCC.ID);


                    r.Rows.Delete();

                    xbrlMapping.SaveToWord(doc);

                    table.AllowAutoFit = false;
                    table.AllowAutoFit = allowAutoFit;
                    try
                    {
                        table.PreferredWidth = preferredWidth;
                    }
                    catch
                    {
                        //当表格为全空时，设置此项值报错，所以使用try ... catch
                    }

                    doc.UndoClear();
                }
                catch (Exception ex)
                {
                    LogHelper.Helper.LogErrMsg(ex, "DeleteTupleBlock");
                }
                finally
                {
                    if (isTrackingRevisions && doc != null)
                        doc.TrackRevisions = isTrackingRevisions;
                }
            }
        }

        /// <summary>
        /// Deletes a tuple paragraph unless it is the last instance of its tuple. The tuple mapping
        /// is removed through DeleteTupleMapping before anything is unlocked. Then either the whole
        /// paragraph or only the control with its content is deleted, depending on how far the
        /// range grew when expanded.
        /// </summary>
        public static void DeleteTuplePara(ContentControl tupleCC)
        {
            bool isTrackingRevisions = false;
            Document doc = null;
            using (var r = tupleCC.Range)
            {
                doc = r.Document;
                isTrackingRevisions = doc.TrackRevisions;
                if (isTrackingRevisions)
                    doc.TrackRevisions = false;

                XbrlMapping xbrlMapping = new XbrlMapping(doc);

                var tupleMap = GetTupleMapping(tupleCC, xbrlMapping);
                if (tupleMap != null)
                {
                    var maps = xbrlMapping.FindTupleMappingsByEleName(tupleMap.EleName, tupleMap.TupleId);
                    // This return happens outside the try/finally, so tracking is restored by
                    // hand.
                    if (maps.Count <= 1)
                    {
                        if (isTrackingRevisions)
                            doc.TrackRevisions = isTrackingRevisions;
                        return;
                    }

                    xbrlMapping.DeleteTupleMapping(tupleMap);
                }

                WordHelper.SetLockContentControl(tupleCC, false);

                try
                {
                    // Expand returns how many characters were added. If that is 3 or fewer, the
                    // expanded range is deleted; otherwise only the control and its content go.
                    // Example: growth of 2 removes the paragraph, while growth of 30 removes just
                    // the control.
                    int num = r.Expand(WdUnits.wdParagraph);
                    if (num <= 3)
                        r.Delete();
                    else
                        tupleCC.Delete(true);

                    xbrlMapping.SaveToWord(doc);
                }
                catch (Exception ex)
                {
                    LogHelper.Helper.LogErrMsg(ex, "DeleteTupleRow");
                }
                finally
                {
                    if (isTrackingRevisions && doc != null)
                        doc.TrackRevisions = isTrackingRevisions;
                }
            }
        }

        /// <summary>
        /// Removes a group paragraph or control, the mappings of all controls in its paragraph, its
        /// RulerGroups entry, and any mapping whose ID equals the control's ID. There is no
        /// last-instance check here. Exceptions are not caught and reach the caller after the
        /// finally restores tracking.
        /// </summary>
        public static void DeleteGroupPara(ContentControl groupCC)
        {
            // The ID is read first because the control is deleted before the group entry and the
            // mapping are removed.
            var ccIdd = groupCC.ID;
            bool isTrackingRevisions = false;
            Document doc = null;
            try
            {
                using (var r = groupCC.Range)
                {
                    doc = r.Document;
                    isTrackingRevisions = doc.TrackRevisions;
                    if (isTrackingRevisions)
                        doc.TrackRevisions = false;

                    XbrlRule xbrlRule = new XbrlRule(doc);
                    var customGroups = xbrlRule.RulerGroups;
                    // item is null when the control has no group; removing null from the list then
                    // removes nothing.
                    var item = customGroups.FirstOrDefault(g => { return g.CC == ccIdd; });

                    // Unlocks the control so it and its paragraph can be deleted.
                    var ccLockInfo = WordHelper.UnlockContentControl(groupCC);

                    // Same size rule as DeleteTuplePara: growth of 3 or fewer characters deletes
                    // the expanded range, more deletes only the control.
                    int num = r.Expand(WdUnits.wdParagraph);
                    XbrlMapping xbrlMapping = new XbrlMapping(doc);
                    foreach (ContentControl cc in r.ContentControls)
                    {
                        Mapping m = xbrlMapping.FindMappingByCC(cc.ID);
                        if (m != null)
                            xbrlMapping.RemoveMapping(m);
                    }

                    if (num <= 3)
                        r.Delete();
                    else
                        groupCC.Delete(true);

                    customGroups.Remove(item);
                    xbrlRule.SaveToWord(doc);

                    // Looked up by mapping ID rather than CC ID, using the ID saved before the
                    // delete.
                    Mapping ccMapping = xbrlMapping.FindMappingByID(ccIdd);
                    if (ccMapping != null)
                    {
                        xbrlMapping.RemoveMapping(ccMapping);
                    }
                    xbrlMapping.SaveToWord(doc);
                }
            }
            finally
            {
                if (isTrackingRevisions && doc != null)
                    doc.TrackRevisions = isTrackingRevisions;
            }
        }

        /// <summary>
        /// True only when range lies in exactly one table and one row whose tuple control
        /// GetTupleRowCC can find. Any exception gives false.
        /// </summary>
        public static bool IsInTupleRow(Range range)
        {
            try
            {
                if (range.Tables.Count == 1 && range.Rows.Count == 1)
                {
                    XbrlMapping xbrlMapping = new XbrlMapping(range.Document);
                    ContentControl tupleCC = GetTupleRowCC(range, xbrlMapping);
                    return tupleCC != null;
                }

                return false;
            }
            catch
            { return false; }
        }

        /// <summary>
        /// Finds the tuple control of the single row under range. The row's first control wins if
        /// its mapping is a tuple. Otherwise the first control that starts one character after the
        /// row and ends four before the row's end decides: it is returned if mapped as a tuple, and
        /// null otherwise. Example: a row spanning 200–260 accepts only a control spanning 201–256.
        /// Errors, such as a row without controls, give null.
        /// </summary>
        public static ContentControl GetTupleRowCC(Range range, XbrlMapping xbrlMapping)
        {
            try
            {
                if (range.Tables.Count == 1 && range.Rows.Count == 1)
                {
                    // A duplicate is widened, so the caller's range stays unchanged.
                    Range r = range.Duplicate;
                    r.Expand(WdUnits.wdRow);
                    ContentControls cc = r.ContentControls;
                    ContentControl tupleCC = cc[1];
                    Mapping m = xbrlMapping.FindMappingByCC(tupleCC.ID);
                    if (m != null && m.Type() == MappingType.Tuple)
                    {
                        return tupleCC;
                    }
                    else
                    {
                        int startNum = r.Start;
                        int endNum = r.End;
                        foreach (ContentControl c in cc)
                        {
                            if (c.Range.Start == startNum + 1 && c.Range.End == endNum - 4)
                            {
                                m = xbrlMapping.FindMappingByCC(c.ID);
                                if (m != null && m.Type() == MappingType.Tuple)
                                {
                                    return c;
                                }

                                return null;
                            }
                        }

                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the tuple mapping whose CCid equals this control's ID when exactly one exists.
        /// With several, it picks the first that owns an item mapping on a control inside this
        /// control. With none, the loop has nothing to check and null is returned.
        /// </summary>
        public static TupleMapping GetTupleMapping(ContentControl contentControl, XbrlMapping xbrlMapping)
        {
            List<TupleMapping> tupleMappings = xbrlMapping.TupleMappings.Where(tm => { return tm.CCid == contentControl.ID; }).ToList();
            if (tupleMappings.Count == 1)
            {
                return tupleMappings.FirstOrDefault();
            }
            else
            {
                using (ContentControls ccs = contentControl.Range.ContentControls)
                {
                    // ccIds is a deferred query, so each Contains call walks the control
                    // collection again.
                    var ccIds = ccs.Select(cc => cc.ID);
                    foreach (var tm in tupleMappings)
                    {
                        var itemMappings = xbrlMapping.FindItemMappingByTupleId(tm.Id);
                        if (itemMappings.Any(im => ccIds.Contains(im.CCid)))
                        {
                            return tm;
                        }
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Replaces an option control's content with the building block of part from the report's
        /// attached template. It then rebuilds the control's tuple and item mappings for part and
        /// records the part's index as the selection of the control's select rule. A missing
        /// template or block throws. Tuple parts reuse or create a tuple mapping on this control;
        /// parts without a tuple restore mappings from the template file.
        /// </summary>
        public static void SwitchRulerPart(ContentControl contentControl, RulerPart part)
        {
            Document doc = contentControl.Range.Document;
            Application app = doc.Application;
            var dc = DocumentContext.GetContext(doc);
            // The template is matched by the report code: the first attached template whose full
            // name contains Code + ".dotx".
            Template temp = app.Templates.FirstOrDefault(t => t.FullName.Contains(dc.ReportConfig.Code + ".dotx"));
            if (temp == null)
            {
                throw new Exception("模板缺失，刷新库文件");
            }

            XbrlMapping mapping = new XbrlMapping(doc);
            XbrlRule rulerOption = new XbrlRule(doc);
            // Read before the content is replaced; its SelectSerial is set at the end.
            var rulerSelect =
                rulerOption.RulerSelects.FirstOrDefault(r => r.CC == contentControl.ID);
            int serialNumber;
            try
            {
                // Any failure in this block, the missing-entry exception included, is replaced by
                // one generic exception, so the first message does not reach the caller.
                BuildingBlock entry =
                    temp.BuildingBlockEntries[part.BuildingBlockEntryPath];
                if (entry == null) throw new Exception("模块缺失，刷新库文件");

                WordHelper.UnlockRangeControl(contentControl.Range);
                contentControl.Range.Delete();  //删除内容控件标题字符
                contentControl.Range.Delete();  //删除内容控件

                Range insertRange = entry.Insert(contentControl.Range, true);
                Range colRange = contentControl.Range;   //插入模块后：contentControl.Range 整个落入插入文本
                colRange.SetRange(insertRange.End, colRange.End - 1); //对落入的模块所有的文本取范围[模块开始:range最后结束位]
                // Deleted only when the computed range is non-empty, that is when something lies
                // between the block's end and the control's last position.
                if (colRange.Start < colRange.End)
                    colRange.Delete();                                //删除其中的段落符
            }
            catch (Exception)
            {
                throw new Exception("没有找到指定模块，刷新内置模块");
            }

            if (!string.IsNullOrEmpty(part.TupleName))
            {
                // Looks for a tuple mapping with this name already on this control.
                var existingTupleMapping = mapping.TupleMappings.FirstOrDefault(tm =>
                    tm.EleName == part.TupleName && tm.CCid == contentControl.ID);
                if (existingTupleMapping == null)
                {
                    // Without one, a tuple mapping with the same name on any control serves as
                    // template for element names, contexts, units and decimals. If there is none,
                    // the call throws.
                    var templateTupleMapping =
                        mapping.TupleMappings.FirstOrDefault(tm => tm.EleName == part.TupleName);
                    if (templateTupleMapping == null)
                    {
                        throw new Exception(string.Format("模板XBRL文件缺少 XBRL 映射关联必要属性 \"{0}\"，请更新 XBRL报文模板文件！", part.TupleName));
                    }
                    else
                    {
                        // needMappings is a deferred query, re-evaluated on each use, so it sees
                        // TupleId changes made in the loop.
                        var needMappings = mapping.ItemMappings.Where(m => m.TupleId == templateTupleMapping.Id);

                        var newTupleMapping =
                            mapping.AddTupleMapping(contentControl.ID, part.TupleName, "");
                        using (var cs = contentControl.Range.ContentControls)
                        {
                            // Controls are matched to part.ItemList by position: control i uses
                            // entry i-1. ItemList therefore needs an entry for the position of
                            // every unmapped control met.
                            for (int i = 1; i <= cs.Count; i++)
                            {
                                var cc = cs[i];

                                var oldMapping = mapping.ItemMappings.FirstOrDefault(im => im.CCid == cc.ID);
                                if (oldMapping != null)
                                {
                                    var oldTupleId = oldMapping.TupleId;
                                    // An already-mapped control moves to the new tuple, and every
                                    // tuple mapping with its old tuple ID is removed.
                                    oldMapping.TupleId = newTupleMapping.Id;
                                    mapping.TupleMappings.RemoveAll(t => { return t.Id == oldTupleId; });
                                }
                                else
                                {
                                    var matchEleName = part.ItemList[i - 1];
                                    var needMapping = needMappings.FirstOrDefault(m => m.EleName == matchEleName);
                                    if (needMapping != null)
                                    {
                                        mapping.AddItemMapping(cc.ID, matchEleName, needMapping.ContextId,
                                            newTupleMapping.Id, needMapping.Unit, needMapping.Decimals);
                                    }
                                }
                            }
                        }

                        mapping.SaveToWord(doc);
                    }
                }
                else
                {
                    //更新现有TupleMapping
                    var needMappings = mapping.ItemMappings.Where(m => m.TupleId == existingTupleMapping.Id);
                    // Existing tuple: mapped controls are pointed at it. For an unmapped control,
                    // the template item mapping with the matching element name is moved onto the
                    // control by changing its CCid, not by adding a mapping.
                    using (var cs = contentControl.Range.ContentControls)
                    {
                        for (var i = 1; i <= cs.Count; i++)
                        {
                            var cc = cs[i];

                            var oldMapping =
                                mapping.ItemMappings.FirstOrDefault(im => im.CCid == cc.ID);

                            if (oldMapping != null)
                                oldMapping.TupleId = existingTupleMapping.Id;
                            else
                            {
                                var matchEleName = part.ItemList[i - 1];
                                var needMapping = needMappings.FirstOrDefault(m => m.EleName == matchEleName);
                                if (needMapping != null)
                                {
                                    needMapping.CCid = cc.ID;
                                }
                            }
                        }
                    }

                    mapping.SaveToWord(doc);
                }
            }
            else //添加指标对应的Mappging，如添加 tpo:CalculatedByConversionToAccountingRate
            {
                try
                {
                    // Restore errors are only logged, so the building block stays inserted and the
                    // selection is still recorded.
                    RestoreMissingMappings(doc, part);
                }
                catch (Exception ex)
                {
                    LogHelper.Helper.LogErrMsg(ex);
                }
            }


            // The part's position in the select rule's Parts list, matched by Label; -1 when no
            // part has that label.
            serialNumber = rulerSelect.Parts.FindIndex(p => p.Label == part.Label);
            rulerSelect.SelectSerial = serialNumber >= 0 ? serialNumber : -1;
            rulerOption.SaveToWord(doc);


        }

        /// <summary>
        /// Reads the XBRL mapping stored in the report's template file and adds to the document the
        /// mappings for rulerPart's items that it lacks. Items ending in "Abstract" are handled as
        /// tuples. The others are added as item mappings keyed by the template's own control IDs.
        /// The document mapping is saved even when reading the template failed.
        /// </summary>
        private static void RestoreMissingMappings(Document wordDoc, RulerPart rulerPart)
        {
            DocumentContext dc = DocumentContext.GetContext(wordDoc);
            XbrlMapping ccMapping = new XbrlMapping(wordDoc);

            // The template file is looked up in the folder above the running DLL's folder, under
            // the name given in the report config.
            string filePath = System.IO.Path.Combine(DllPathHelper.GetDllLocation(), @"..\", dc.ReportConfig.WordTemplateFileName);

            string xbrl = String.Empty;
            // Opened read-only with ReadWrite sharing, so the file can still be read while another
            // process has it open for writing.
            using (System.IO.FileStream myfs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read,
                System.IO.FileShare.ReadWrite))
            {
                try
                {
                    var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(myfs, false);
                    var customParts = doc.MainDocumentPart.CustomXmlParts.ToList();
                    // Scans every custom XML part for a schema reference whose uri equals
                    // XbrlMapping.SchemNamespace. That part's text, read as UTF-8 with
                    // byte-order-mark detection, is the template mapping; if several parts match,
                    // the last one read is used.
                    foreach (DocumentFormat.OpenXml.Packaging.CustomXmlPart customPart in customParts)
                    {
                        foreach (DocumentFormat.OpenXml.OpenXmlElement refE in customPart.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                        {
                            if (refE.HasAttributes)
                            {
                                foreach (DocumentFormat.OpenXml.OpenXmlAttribute attr in refE.GetAttributes())
                                {
                                    if (attr.LocalName == "uri")
                                    {
                                        if (attr.Value == XbrlMapping.SchemNamespace)
                                        {
                                            System.IO.StreamReader ms = new System.IO.StreamReader(customPart.GetStream(), Encoding.UTF8, true);
                                            xbrl = ms.ReadToEnd();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(xbrl))
                    {
                        // A second mapping is built from the template text, separate from
                        // ccMapping, which was read from the open document.
                        XbrlMapping xbrlDoc = new XbrlMapping(xbrl);

                        TupleMapping ccTupleMapping = null;
                        TupleMapping xbrlTupleMapping = null;
                        // The order of ItemList matters: an item that belongs to a tuple is
                        // attached to ccTupleMapping, the last Abstract entry seen before it. A
                        // tuple's Abstract name must therefore come before its items.
                        foreach (string item in rulerPart.ItemList)
                        {
                            //先处理是属性的情况
                            if (item.EndsWith("Abstract"))
                            {
                                // Reuses the document's tuple mapping of that name, or adds one
                                // that copies the template's CCid and TupleId.
                                ccTupleMapping = ccMapping.TupleMappings.FirstOrDefault(tm => tm.EleName == item);
                                xbrlTupleMapping = xbrlDoc.TupleMappings.FirstOrDefault(tm => tm.EleName == item);
                                if (ccTupleMapping == null)
                                {
                                    ccTupleMapping = ccMapping.AddTupleMapping(xbrlTupleMapping.CCid, item,
                                        xbrlTupleMapping.TupleId);
                                }
                            }
                            else
                            {
                                var xbrlItemMappings = xbrlDoc.ItemMappings.Where(im => im.EleName == item);
                                foreach (var oriItemMapping in xbrlItemMappings)
                                {
                                    // Template mappings whose control ID is already mapped in the
                                    // document are skipped, so repeated calls do not add
                                    // duplicates.
                                    var ccMapping2 = ccMapping.ItemMappings.FirstOrDefault(im => im.CCid == oriItemMapping.CCid);
                                    if (ccMapping2 == null)
                                    {
                                        // Template items without a tuple stay without one; the
                                        // others join the current tuple mapping.
                                        if (string.IsNullOrEmpty(oriItemMapping.TupleId))
                                        {
                                            ccMapping.AddItemMapping(oriItemMapping.CCid, oriItemMapping.EleName, oriItemMapping.ContextId, "", oriItemMapping.Unit, oriItemMapping.Decimals);
                                        }
                                        else
                                        {
                                            ccMapping.AddItemMapping(oriItemMapping.CCid, oriItemMapping.EleName, oriItemMapping.ContextId, ccTupleMapping.Id, oriItemMapping.Unit, oriItemMapping.Decimals);
                                        }
                                    }
                                }

                            }


                        }

                    }


                }
                catch (Exception ex)
                {
                    LogHelper.Helper.LogErrMsg(ex);
                }

            }

            // Saved outside the try, so whatever was added before an error is still written.
            ccMapping.SaveToWord(wordDoc);
        }
    }
}
