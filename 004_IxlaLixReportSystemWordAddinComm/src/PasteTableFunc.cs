/*
 * Pastes a table copied to the Windows clipboard into the Word table at the selection, cell by
 * cell, instead of letting Word insert a new table. The HTML clipboard format is read through
 * Win32 calls, converted to Open XML by HtmlConverter, and flattened into a list of rows of cell
 * texts. PasteTable and PasteTable2 check the selection, trim the rows to what fits below the
 * anchor cell, and hand the work to SetCellsValue inside one custom undo record. SetCellsValue
 * either looks up cells one by one or, for large regular tables, reads content control ids in
 * bulk; both paths end in InsertIntoCell, which writes plain text or fills a content control
 * according to its type. The static cancelAlert flag is reset at the start of each paste.
 */
using IxlaLix.ReportSystem.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Log4cb;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NotesFor.HtmlToOpenXml;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Application = NetOffice.WordApi.Application;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class PasteTableFunc
    {
        /// <summary>
        /// Reset to false at the start of each paste and set to true when the user picks Skip in
        /// PasteTableErrorAlert, so later formatting failures in the same paste fill their cell
        /// without prompting again.
        /// </summary>
        static bool cancelAlert;



        /// <summary>
        /// Win32 clipboard and global-memory imports used only by GetHtmlFromClipboard to read the
        /// raw bytes of the registered HTML clipboard format.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr GetClipboardData(uint uFormat);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool OpenClipboard(IntPtr hWndNewOwner);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool CloseClipboard();

        [DllImport("user32.dll", SetLastError = true)]
        static extern uint RegisterClipboardFormatA(string lpszFormat);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool IsClipboardFormatAvailable(uint format);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern uint GlobalSize(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr GlobalUnlock(IntPtr hMem);

        /// <summary>
        /// Variant of PasteTable that lets Word's normal Paste handle the clipboard whenever it
        /// holds no table cells or the selection is outside a table. Only after those checks does
        /// it refuse to paste while revision tracking is on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PasteTable2(WordAddinBase addin)
        {
            using (var timer = new ProcessTimer(LogHelperLocator.LogHelper, "PasteTable", 0))
            {
                // Screen updating is turned off and the wait cursor is shown for the whole paste;
                // the finally block restores both, including on every early return below.
                addin.MyApplication.ScreenUpdating = false;
                using (var system = addin.MyApplication.System)
                {
                    system.Cursor = NetOffice.WordApi.Enums.WdCursorType.wdCursorWait;
                }
                try
                {
                    using (var selection = addin.MyApplication.Selection)
                    {
                        //表格的剪贴板编码
                        var cells = TryGetTableCellValuesFromClipboard();
                        // A null or empty result means the clipboard had no HTML with table rows,
                        // so the content is pasted the ordinary way.
                        if (cells == null || cells.Count == 0)
                        {
                            selection.Paste();
                            return;
                        }
                        if (selection.Tables.Count == 0)
                        {
                            selection.Paste();
                            return;
                        }
                        if (selection.Document.TrackRevisions)
                        {
                            MessageBox.Show("修订模式下不支持复制模板内容，请关闭后再复制。");
                            return;
                        }
                        // The first cell of the selection is the anchor. Word row and column
                        // indexes are 1-based, so pasted row 0, column 0 lands on this cell.
                        var selColumnIndex = selection.Cells[1].ColumnIndex;
                        var selRowIndex = selection.Cells[1].RowIndex;

                        //横向、纵向可写入的单元格
                        using (var selectionTable = selection.Tables[1])
                        {
                            using (var rows = selectionTable.Rows)
                            {
                                using (var columns = selectionTable.Columns)
                                {
                                    var columnCount = columns.Count;
                                    var rowCount = rows.Count;

                                    // Rows that would fall below the last table row are dropped.
                                    // Example: 10 table rows, anchor row 8 and 5 pasted rows gives
                                    // 10 < 12, so only 10 - 8 + 1 = 3 rows are kept, covering rows
                                    // 8, 9 and 10. Extra columns are not trimmed here;
                                    // SetCellsValue skips them.
                                    if (rowCount < selRowIndex + cells.Count - 1)
                                    {
                                        cells = cells.Take(rowCount - selRowIndex + 1).ToList();
                                    }
                                    try
                                    {
                                        // Resetting cancelAlert here means a Skip chosen in an
                                        // earlier paste does not silence the prompts of this one.
                                        cancelAlert = false;
                                        UndoRecord undoRecord = null;
                                        bool noUndoRecord = false;
                                        // All cell writes are grouped into one undo entry named
                                        // 粘贴. If the UndoRecord object cannot be obtained or
                                        // started, the paste still runs, just without grouping,
                                        // and EndCustomRecord is not called.
                                        try
                                        {
                                            undoRecord = addin.MyApplication.UndoRecord;
                                            undoRecord.StartCustomRecord("粘贴");
                                        }
                                        catch
                                        {
                                            noUndoRecord = true;
                                        }

                                        SetCellsValue(selectionTable, selRowIndex, selColumnIndex, cells);


                                        if (!noUndoRecord)
                                        {
                                            undoRecord.EndCustomRecord();
                                        }

                                        if (undoRecord != null)
                                        {
                                            undoRecord.Dispose();
                                        }
                                        return;
                                    }
                                    catch (Exception ex)
                                    {
                                        // SetCellsValue swallows per-cell failures itself, so this
                                        // catch covers errors raised before or around the cell
                                        // loop, such as building the XBRL mapping or the document
                                        // context.
                                        LogHelperLocator.LogHelper.LogErrMsg(ex, "粘贴异常");
                                        return;
                                    }

                                }
                            }
                        }
                    }
                }
                finally
                {
                    addin.MyApplication.ScreenUpdating = true;

                    using (var system = addin.MyApplication.System)
                    {
                        system.Cursor = NetOffice.WordApi.Enums.WdCursorType.wdCursorNormal;
                    }
                }
            }
        }

        /// <summary>
        /// 粘贴功能，优先使用选中区域内的所有内容控件进行匹配，否则使用Word中的空单元格
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PasteTable(WordAddinBase addin)
        {
            // Unlike PasteTable2, this version tells the user when the clipboard holds no table
            // and checks revision tracking before looking at the selection. Word's own Paste is
            // used only when the selection is not inside a table.
            using (var timer = new ProcessTimer(LogHelperLocator.LogHelper, "PasteTable", 0))
            {
                addin.MyApplication.ScreenUpdating = false;
                using (var system = addin.MyApplication.System)
                {
                    system.Cursor = NetOffice.WordApi.Enums.WdCursorType.wdCursorWait;
                }
                try
                {
                    using (var selection = addin.MyApplication.Selection)
                    {
                        //表格的剪贴板编码
                        var cells = TryGetTableCellValuesFromClipboard();
                        if (cells == null || cells.Count == 0)
                        {
                            MessageBox.Show("此剪贴板数据不是表格");
                            return;
                        }

                        if (selection.Document.TrackRevisions)
                        {
                            MessageBox.Show("修订模式下不支持复制模板内容，请关闭后再复制。");
                            return;
                        }
                        if (selection.Tables.Count == 0)
                        {
                            selection.Paste();
                            return;
                        }

                        // The anchor is the selection's first cell, using Word's 1-based row and
                        // column indexes.
                        var selColumnIndex = selection.Cells[1].ColumnIndex;
                        var selRowIndex = selection.Cells[1].RowIndex;

                        //横向、纵向可写入的单元格
                        using (var selectionTable = selection.Tables[1])
                        {
                            using (var rows = selectionTable.Rows)
                            using (var columns = selectionTable.Columns)
                            {
                                var rowCount = rows.Count;

                                // Keeps only the pasted rows that fit from the anchor row down to
                                // the last table row, as in PasteTable2. Example: 6 rows, anchor
                                // row 5 and 4 pasted rows gives 6 < 8, so 2 rows are kept.
                                if (rowCount < selRowIndex + cells.Count - 1)
                                {
                                    cells = cells.Take(rowCount - selRowIndex + 1).ToList();
                                }
                                try
                                {
                                    // Clears the Skip choice from any earlier paste, then groups
                                    // every cell write into a single undo entry when Word provides
                                    // an UndoRecord.
                                    cancelAlert = false;
                                    UndoRecord undoRecord = null;
                                    bool noUndoRecord = false;
                                    try
                                    {
                                        undoRecord = addin.MyApplication.UndoRecord;
                                        undoRecord.StartCustomRecord("粘贴");
                                    }
                                    catch
                                    {
                                        noUndoRecord = true;
                                    }

                                    SetCellsValue(selectionTable, selRowIndex, selColumnIndex, cells);


                                    if (!noUndoRecord)
                                    {
                                        undoRecord.EndCustomRecord();
                                    }

                                    if (undoRecord != null)
                                    {
                                        undoRecord.Dispose();
                                    }
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    LogHelperLocator.LogHelper.LogErrMsg(ex, "粘贴异常");
                                    return;
                                }

                            }
                        }
                    }
                }
                finally
                {
                    addin.MyApplication.ScreenUpdating = true;

                    using (var system = addin.MyApplication.System)
                    {
                        system.Cursor = NetOffice.WordApi.Enums.WdCursorType.wdCursorNormal;
                    }
                }
            }
        }
        /// <summary>
        /// Writes the rectangular block of pasted texts into the table, starting at the 1-based
        /// anchor row and column. Any exception from a cell, including the
        /// OperationCanceledException raised when the user picks Stop, ends the loop silently.
        /// Cells already written stay written.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetCellsValue(NetOffice.WordApi.Table selectedTable, int selRowIndex, int selColumnIndex, List<List<string>> dataTable)
        {
            // The mapping and the document's taxonomy are built once here and passed to every
            // InsertIntoCell call, so text content controls can be formatted by their mapped
            // element.
            var xbrlMapping = new XbrlMapping(selectedTable.Range.Document);
            var documentContext = DocumentContext.GetContext(selectedTable.Range.Document);

            var rows = selectedTable.Rows;
            // Total number of pasted cells, summed across rows because rows can differ in length.
            var totalCount = dataTable.Sum(t => t.Count);
            bool isMerged = false;
            try
            {
                // A table with horizontally or vertically merged cells holds fewer cells than rows
                // × columns. Example: a 3 × 4 table with one pair of cells merged has 11 cells,
                // not 12. If reading the counts throws, the table is also treated as irregular.
                int sr = selectedTable.Rows.Count;
                int sc = selectedTable.Columns.Count;
                if (selectedTable.Range.Cells.Count != sr * sc)
                {
                    isMerged = true;
                }
            }
            catch
            {
                isMerged = true;
            }
            // Fewer than 20 values, or any irregular table, uses the slower per-cell lookup by
            // RowIndex and ColumnIndex, which tolerates merged cells. Example: 3 rows of 5 values
            // gives 15, so this branch is taken even for a regular table.
            if (totalCount < 20 | isMerged)
            {
                //少量数据插入
                var cellArr = selectedTable.Range.Cells.ToList();
                for (int rowIndexOffset = 0; rowIndexOffset < dataTable.Count; rowIndexOffset++)
                {
                    for (int columnIndex = 0; columnIndex < dataTable[rowIndexOffset].Count; columnIndex++)
                    {
                        try
                        {
                            var cell = cellArr.Where(c => c.RowIndex == selRowIndex + rowIndexOffset && c.ColumnIndex == selColumnIndex + columnIndex).FirstOrDefault();
                            if (cell != null)
                            {
                                // This overload locates the cell's content control itself through
                                // COM.
                                InsertIntoCell(cell, dataTable[rowIndexOffset][columnIndex], xbrlMapping, documentContext.XbrlTaxonomy);
                            }
                        }
                        catch
                        {
                            return;
                        }
                    }
                }
            }
            else
            {
                //大量数据插入
                int tableColumns = dataTable.Max(t => t.Count);
                // Word's Rows collection is 1-based, so rows[selRowIndex] is the anchor row. The
                // range spans from the anchor row's start to the end of the last row receiving
                // data.
                var tableRange = selectedTable.Range.Document.Range(rows[selRowIndex].Range.Start, rows[selRowIndex + dataTable.Count - 1].Range.End); //替换大量数据,减少DOM遍历、读文件
                // Content controls in the target rows, keyed by id, so each id from GetCCIdInCells
                // resolves to a live control without searching each cell.
                var ccDic = WordHelper.GetAllContentControlsDic(tableRange);
                // Control ids per pasted position are read from an Open XML copy of the same rows.
                // Element [r, c] belongs to pasted row r and pasted column c.
                var ccIdArr = GetCCIdInCells(selColumnIndex, dataTable, tableColumns, tableRange);

                using (var timer = new ProcessTimer(LogHelperLocator.LogHelper, "Match Data", 0))
                {
                    for (int dataRowIndexOffset = 0; dataRowIndexOffset < dataTable.Count; dataRowIndexOffset++)
                    {
                        using (var cells = rows[selRowIndex + dataRowIndexOffset].Cells)
                        {
                            // Stops at the end of each Word row as well as the end of each pasted
                            // row. Example: a row with 5 cells and anchor column 4 takes only
                            // offsets 0 and 1.
                            for (int dataColumnIndexOffset = 0; dataColumnIndexOffset < dataTable[dataRowIndexOffset].Count && selColumnIndex + dataColumnIndexOffset <= cells.Count; dataColumnIndexOffset++)
                            {
                                try
                                {
                                    // A null id means no control was found for that position, so
                                    // cc stays null and the cell receives plain text.
                                    var ccId = ccIdArr[dataRowIndexOffset, dataColumnIndexOffset];
                                    ContentControl cc = null;
                                    if (!string.IsNullOrEmpty(ccId))
                                    {
                                        ccDic.TryGetValue(ccId, out cc);
                                    }
                                    InsertIntoCell(cells[selColumnIndex + dataColumnIndexOffset], dataTable[dataRowIndexOffset][dataColumnIndexOffset], cc, xbrlMapping, documentContext.XbrlTaxonomy);
                                }
                                catch
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an array with one slot per pasted row and column, holding the id of the content
        /// control that sits in the matching table cell. It reads these ids from a Word package
        /// built from tableRange. It assumes the first table in that package's body holds exactly
        /// the target rows, in order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string[,] GetCCIdInCells(int selColumnIndex, List<List<string>> dataTable, int dataColumns, NetOffice.WordApi.Range tableRange)
        {
            using (var timer = new ProcessTimer(LogHelperLocator.LogHelper, "Get CCId", 0))
            {
                // Turns Word's 1-based anchor column into a 0-based position among the row's cell
                // elements. Example: anchor column 2 becomes 1, so the row's second cell maps to
                // pasted column 0 and the first cell is skipped.
                selColumnIndex = selColumnIndex - 1;
                string[,] ccIdArr = new string[dataTable.Count, dataColumns];
                using (Stream packageStream = OpcHelper.GetPackageStreamFromRange(tableRange))
                using (var wordprocessingDocument = WordprocessingDocument.Open(packageStream, true))
                {
                    var table = wordprocessingDocument.MainDocumentPart.Document.Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().FirstOrDefault();

                    var dataRowIndexOffset = 0;

                    // Each table row, or the first row inside a row-level content control,
                    // advances dataRowIndexOffset by one. Any other child of the table, such as
                    // its properties, is ignored.
                    foreach (var row in table.Elements())
                    {
                        TableRow dataRow = null;
                        if (row is DocumentFormat.OpenXml.Wordprocessing.TableRow)
                        {
                            dataRow = row as DocumentFormat.OpenXml.Wordprocessing.TableRow;
                        }
                        else if (row is DocumentFormat.OpenXml.Wordprocessing.SdtRow)
                        {
                            dataRow = row.Descendants<DocumentFormat.OpenXml.Wordprocessing.TableRow>().FirstOrDefault();
                        }
                        if (dataRow != null)
                        {
                            var cellIndex = 0;
                            foreach (var cell in dataRow.Elements())
                            {

                                // The offset is taken before the counter advances, so a cell's
                                // offset reflects how many cells come before it. Non-cell children
                                // of the row, such as row properties, get an offset but are
                                // neither cell type, so they set nothing.
                                var dataCellIndexOffset = cellIndex - selColumnIndex;

                                if (cell is DocumentFormat.OpenXml.Wordprocessing.TableCell || cell is DocumentFormat.OpenXml.Wordprocessing.SdtCell)
                                    cellIndex++;


                                if (dataCellIndexOffset >= 0 && dataCellIndexOffset < dataTable[dataRowIndexOffset].Count)
                                {
                                    if (cell is DocumentFormat.OpenXml.Wordprocessing.TableCell)
                                    {
                                        // When a cell holds several controls, the last one in
                                        // document order is used. This matches the COM overload of
                                        // InsertIntoCell, which also takes the last control in the
                                        // cell.
                                        var sdt = cell.Descendants<SdtElement>().LastOrDefault();
                                        if (sdt != null)
                                        {
                                            var sdtId = sdt.Descendants<SdtId>().FirstOrDefault();
                                            ccIdArr[dataRowIndexOffset, dataCellIndexOffset] = SdtIdHelper.ConvertSdtIdValToCCId(sdtId.Val.Value);
                                        }
                                    }
                                    else if (cell is DocumentFormat.OpenXml.Wordprocessing.SdtCell)
                                    {
                                        var sdt = cell.Descendants<SdtElement>().LastOrDefault();
                                        // An SdtCell is itself a content control. When no control
                                        // is nested inside it, its own id is used, found as the
                                        // first SdtId among its descendants.
                                        if (sdt == null)
                                        {
                                            var sdtId = cell.Descendants<SdtId>().FirstOrDefault();
                                            ccIdArr[dataRowIndexOffset, dataCellIndexOffset] = SdtIdHelper.ConvertSdtIdValToCCId(sdtId.Val.Value);
                                        }
                                        else
                                        {
                                            var sdtId = sdt.Descendants<SdtId>().FirstOrDefault();
                                            ccIdArr[dataRowIndexOffset, dataCellIndexOffset] = SdtIdHelper.ConvertSdtIdValToCCId(sdtId.Val.Value);
                                        }
                                    }
                                }
                            }
                            dataRowIndexOffset++;
                        }
                    }

                }
                return ccIdArr;
            }
        }

        /// <summary>
        /// Returns null when the clipboard has no usable HTML. Otherwise it returns the parsed
        /// rows, which may be an empty list when the HTML contains no table rows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<List<string>> TryGetTableCellValuesFromClipboard()
        {
            string clipboardHTMLStr = GetHtmlFromClipboard();
            if (string.IsNullOrWhiteSpace(clipboardHTMLStr))
            {
                return null;
            }
            return TryGetCellValues(clipboardHTMLStr);
        }

        /// <summary>
        /// 尝试获取表格
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<List<string>> TryGetCellValues(string str)
        {
            // The check for "<table" is done case-insensitively through ToLower. It filters out
            // non-table HTML cheaply before the conversion runs.
            if (string.IsNullOrWhiteSpace(str))
            {
                return null;
            }
            if (!str.ToLower().Contains(@"<table"))
            {
                return null;
            }
            using (var ms = new MemoryStream())
            {
                // HtmlConverter writes into a main document part, so a throwaway in-memory package
                // is created just to host the conversion.
                var package = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document);
                package.AddMainDocumentPart();
                IList<OpenXmlCompositeElement> elements = new HtmlConverter(package.MainDocumentPart).Parse(str);
                var results = new List<List<string>>();

                // Rows from every top-level table in the HTML are appended in order into one list.
                // Pasting two tables therefore gives their rows one after another.
                foreach (var element in elements)
                {
                    var tbl = element as DocumentFormat.OpenXml.Wordprocessing.Table;
                    if (tbl != null)
                    {
                        foreach (var row in tbl.Elements())
                        {
                            TableRow dataRow = null;
                            if (row is DocumentFormat.OpenXml.Wordprocessing.TableRow)
                            {
                                dataRow = row as DocumentFormat.OpenXml.Wordprocessing.TableRow;
                            }
                            else if (row is DocumentFormat.OpenXml.Wordprocessing.SdtRow)
                            {
                                // A row wrapped in a row-level content control contributes its
                                // first inner table row.
                                dataRow = row.Descendants<DocumentFormat.OpenXml.Wordprocessing.TableRow>().FirstOrDefault();
                            }

                            if (dataRow != null)
                            {
                                List<string> values = new List<string>();
                                results.Add(values);
                                // Each row becomes one list of cell texts taken from InnerText, so
                                // formatting is dropped. Rows can have different lengths when the
                                // source has merged cells.
                                foreach (var cell in dataRow.Elements())
                                {
                                    if (cell is DocumentFormat.OpenXml.Wordprocessing.TableCell || cell is DocumentFormat.OpenXml.Wordprocessing.SdtCell)
                                    {
                                        values.Add(cell.InnerText);
                                    }

                                }
                            }
                        }
                    }
                }
                return results;
            }
        }
        /// <summary>
        /// Finds the last content control in the cell's range and keeps it only if its range lies
        /// within the cell. A control that merely overlaps the cell is discarded, and the value is
        /// then written as plain text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InsertIntoCell(Cell cell, string value, XbrlMapping xbrlMapping, XBRLKernel.XbrlTaxonomy xbrlTaxonomy)
        {
            using (var ll = cell.Range)
            using (var ccs = ll.ContentControls)
            {
                var cc = ccs.LastOrDefault();
                if (cc != null)
                {
                    if (!cc.Range.InRange(ll))
                    {
                        cc = null;
                    }
                }
                InsertIntoCell(cell, value, cc, xbrlMapping, xbrlTaxonomy);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InsertIntoCell(Cell cell, string value, ContentControl ccInCell, XbrlMapping xbrlMapping, XBRLKernel.XbrlTaxonomy xbrlTaxonomy)
        {
            // The value is converted by DBC_SBC_Converter.ToDBC before anything else, so
            // placeholder comparison, dropdown matching and formatting all see the converted text.
            value = DBC_SBC_Converter.ToDBC(value);
            if (ccInCell == null)
            {
                // Without a content control, the cell's whole range text is replaced by the value.
                using (var timer = new ProcessTimer(LogHelperLocator.LogHelper, string.Format("{0}-{1}插入值", cell.RowIndex, cell.ColumnIndex), 0))
                {
                    using (var ll = cell.Range)
                    {
                        ll.Text = value;
                    }
                }
            }
            else
            {
                // A locked control is reported with its 1-based row and column and left unchanged.
                // The paste then continues with the next cell.
                if (ccInCell.LockContents)
                {
                    MessageBox.Show("行index:" + cell.RowIndex + "，列index:" + cell.ColumnIndex + "，此单元格为锁定状态,无法修改值");
                    return;
                }
                else
                {
                    // Only text, rich text, combo box, dropdown and date controls are filled. Any
                    // other control type, such as a picture or checkbox, is left as it is, without
                    // a message.
                    switch (ccInCell.Type)
                    {
                        case WdContentControlType.wdContentControlText:
                        case WdContentControlType.wdContentControlRichText:
                        case WdContentControlType.wdContentControlComboBox:
                        case WdContentControlType.wdContentControlDropdownList:
                        case WdContentControlType.wdContentControlDate:
                            {
                                try
                                {
                                    //存在占位符文本，赋值为整理值，清空
                                    //文本类型如果不做处理会存在首位隐藏空格
                                    if (ccInCell.PlaceholderText != null && ccInCell.PlaceholderText.Value == value)
                                    {
                                        // Dropdowns are cleared through XbrlUtils.ClearCCValue
                                        // with the mapping, rather than by writing an empty range
                                        // text.
                                        if (ccInCell.Type == WdContentControlType.wdContentControlDropdownList)
                                        {
                                            XbrlUtils.ClearCCValue(ccInCell, xbrlMapping);
                                        }
                                        else
                                        {
                                            ccInCell.Range.Text = "";
                                        }
                                    }
                                    else
                                    {
                                        if (ccInCell.Type == WdContentControlType.wdContentControlText)
                                        {
                                            // itemValue starts empty, so if Format throws, the
                                            // control is set to empty text rather than to the
                                            // unformatted value.
                                            string itemValue = string.Empty;
                                            try
                                            {
                                                if (xbrlTaxonomy != null)
                                                {
                                                    // Format returns the value formatted by the element,
                                                    // decimals and format of the control's item mapping.
                                                    // Without a taxonomy, the value is written as
                                                    // pasted.
                                                    itemValue = Format(ccInCell, xbrlMapping, xbrlTaxonomy, value);
                                                }
                                                else
                                                {
                                                    itemValue = value;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // No prompt appears when Skip was already chosen or
                                                // when the value is blank after removing spaces.
                                                if (!cancelAlert && !string.IsNullOrWhiteSpace(value.Replace(" ", "")))
                                                {
                                                    PasteTableErrorAlert alert = new PasteTableErrorAlert();
                                                    alert.StartPosition = FormStartPosition.CenterScreen;
                                                    alert.ShowDialog();

                                                    if (alert.Skip)
                                                    {
                                                        cancelAlert = true;
                                                    }

                                                    // Stop selects the failing control so the user can
                                                    // see it, then throws OperationCanceledException.
                                                    // The catch below rethrows it, and SetCellsValue
                                                    // catches it and ends the paste.
                                                    if (alert.Stop)
                                                    {
                                                        ccInCell.Range.Select();
                                                        LogHelperLocator.LogHelper.LogInfoMsg("手动终止粘贴");
                                                        throw new OperationCanceledException();
                                                    }
                                                }
                                            }

                                            ccInCell.Range.Text = itemValue;
                                        }
                                        else if (ccInCell.Type == WdContentControlType.wdContentControlDropdownList)
                                        {
                                            // The value must equal an entry's display text
                                            // exactly. A matching entry is selected, otherwise the
                                            // control is cleared.
                                            var entry = ccInCell.DropdownListEntries.FirstOrDefault(e => e.Text == value);

                                            if (entry != null)
                                            {
                                                entry.Select();
                                                try
                                                {
                                                    // Updates the paragraphs linked to this dropdown
                                                    // after the selection changes. Any failure here is
                                                    // ignored, so the chosen entry stays set.
                                                    SwitchOptionParaFunc.UpdateLinkPara(ccInCell, false, true);
                                                }
                                                catch { }
                                            }
                                            else
                                            {
                                                XbrlUtils.ClearCCValue(ccInCell, xbrlMapping);
                                            }
                                        }
                                        else
                                        {
                                            ccInCell.Range.Text = value;
                                        }
                                    }
                                }
                                catch (OperationCanceledException)
                                {
                                    // Rethrown as is so the user's Stop reaches SetCellsValue
                                    // without the failure message below.
                                    throw;
                                }
                                catch
                                {
                                    // Any other failure is reported with the cell's 1-based row
                                    // and column and then rethrown. SetCellsValue's catch stops
                                    // the rest of the paste.
                                    MessageBox.Show("行index:" + cell.RowIndex + "，列index:" + cell.ColumnIndex + "，此单元格复制值失败");
                                    throw;
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Formats content only when the control's id maps to an ItemMapping. Controls with no
        /// mapping, or with a mapping of another kind, get the content back unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string Format(ContentControl contentControl, XbrlMapping xbrlMapping, XBRLKernel.XbrlTaxonomy xbrlTaxonomy, string content)
        {
            var itemMapping = xbrlMapping.FindMappingByCC(contentControl.ID) as ItemMapping;
            if (itemMapping != null)
            {
                return InputValidationAndOptionalParaUpdateFunc.FormateValue(itemMapping.EleName, content, xbrlTaxonomy, itemMapping.Decimals, itemMapping.Format);
            }
            else
            {
                return content;
            }
        }

        /// <summary>
        /// Returns the HTML clipboard payload decoded as UTF-8, or null when the format is absent,
        /// the clipboard cannot be opened, or the data is empty. The text keeps the header lines
        /// that the HTML clipboard format puts before the markup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetHtmlFromClipboard()
        {
            // Registering an existing format name returns its existing id, so this yields the id
            // other programs use for HTML clipboard data.
            uint CF_HTML = RegisterClipboardFormatA("HTML Format");

            if (IsClipboardFormatAvailable(CF_HTML))
            {
                if (OpenClipboard(Process.GetCurrentProcess().MainWindowHandle))
                {
                    IntPtr hClipboardData = GetClipboardData(CF_HTML);
                    IntPtr pClipboardData = GlobalLock(hClipboardData);

                    // GlobalSize gives the size of the memory block, which can be larger than the
                    // HTML it holds.
                    uint dataSize = GlobalSize(hClipboardData);
                    if (dataSize == 0)
                    {
                        GlobalUnlock(hClipboardData);
                        CloseClipboard();
                        return null;
                    }

                    // The data is copied into managed memory before unlocking and closing the
                    // clipboard, because the pointer is valid only while the block is locked.
                    byte[] data = new byte[dataSize];
                    Marshal.Copy(pClipboardData, data, 0, (int)dataSize);
                    string htmlContent = Encoding.UTF8.GetString(data);

                    GlobalUnlock(hClipboardData);
                    CloseClipboard();
                    return htmlContent;
                }
            }
            return null;
        }

    }
}
