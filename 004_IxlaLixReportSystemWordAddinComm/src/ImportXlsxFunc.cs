/*
 * Imports values from an .xlsx workbook into the Word document, and exports the report's blank
 * .xlsx template. ImportXlsx lets the user pick a file and first tries ReadItemValuesFromXlsx,
 * which collects cells mapped to XML through XPath. SetItemValuesToCC writes those values into
 * content controls that it finds through the XBRL mapping. When that step yields nothing or
 * throws, ImportXlsx falls back to ReadTableDataFromXlsx, which reads each worksheet's first Excel
 * table, and SetTableData writes those cells into Word tables located by bookmark. Both readers
 * retry once on a copy resaved through Excel automation when the package cannot be opened, and the
 * cursor, screen updating, undo record and revision tracking are set around the writes and reset
 * in a finally block.
 */
using IxlaLix.ReportSystem.Common;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using HtmlAgilityPack;
using Log4cb;
using NetOffice;
using NetOffice.ExcelApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Runtime.CompilerServices;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;


namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Holds only static entry points; the nested classes carry data from the reading step to the
    /// writing step.
    /// </summary>
    public class ImportXlsxFunc
    {
        /// <summary>
        /// One XML-mapped cell read from the workbook: its stored value, the map's unique name as
        /// AttrName, and an element name and namespace prefix taken from the cell's XPath.
        /// </summary>
        private class ItemValue
        {
            public string Namespace;
            public string ElementName;
            public string Value;
            public string AttrName;
        }

        /// <summary>
        /// Two items count as duplicates when ElementName and AttrName match; Namespace and Value
        /// are ignored, so Distinct keeps only the first item read for each pair.
        /// </summary>
        private class ItemValueComparer : IEqualityComparer<ItemValue>
        {
            public bool Equals(ItemValue source, ItemValue dest)
            {
                return source.ElementName == dest.ElementName && source.AttrName == dest.AttrName;
            }

            public int GetHashCode(ItemValue obj)
            {
                // Summing in a long and casting back keeps equal items at equal hashes; the cast
                // truncates rather than throws in the default unchecked context, and null or empty
                // names add nothing.
                long hash = 0;

                if (!string.IsNullOrEmpty(obj.ElementName))
                {
                    hash = obj.ElementName.GetHashCode();
                }

                if (!string.IsNullOrEmpty(obj.AttrName))
                {
                    hash += obj.AttrName.GetHashCode();
                }

                return (int)hash;
            }
        }

        /// <summary>
        /// All cells read from one Excel table; TableName is matched against Word bookmark names in
        /// SetTableData.
        /// </summary>
        private class TableData
        {
            public string TableName;
            public List<TableCellData> Data;
        }

        /// <summary>
        /// One cell value, with a 1-based row and column counted from the table's top-left cell, so
        /// they line up with Word's Cell.RowIndex and ColumnIndex.
        /// </summary>
        private class TableCellData
        {
            public int RowIndex;
            public int ColIndex;
            public string Data;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ImportXlsx(NetOffice.WordApi.Document wordDoc)
        {
            var ctx = DocumentContext.GetContext(wordDoc);
            // Returns null when the dialog is cancelled, which ends the import before any Word
            // state is touched.
            var xlsxFile = SelectFileToImport();
            if (string.IsNullOrEmpty(xlsxFile))
            {
                return;
            }

            using (new ProcessTimer(LogHelperLocator.LogHelper, "报表导入耗时"))
            {
                // Disposing the Application wrapper at the end releases the COM proxy obtained
                // from the document.
                using (var app = wordDoc.Application)
                {
                    var supportCustomRecord = false;
                    // Application.Version is a string such as "14.0"; parsing with the invariant
                    // culture keeps the decimal point valid under any locale, and the cast keeps
                    // only the major number. Custom undo records are started and ended only when
                    // that number is 14 or higher.
                    if ((int)double.Parse(app.Version, System.Globalization.CultureInfo.InvariantCulture) >= 14)
                    {
                        supportCustomRecord = true;
                    }
                    // Saved so revision tracking can be switched off while values are written and
                    // switched back on in the finally block.
                    var tmpTrackRevisions = wordDoc.TrackRevisions;

                    try
                    {
                        // The wait cursor and the disabled screen updating are reset in finally,
                        // even when writing throws.
                        app.System.Cursor = WdCursorType.wdCursorWait;
                        app.ScreenUpdating = false;

                        List<ItemValue> itemValues = null;

                        // Any error while reading XML-mapped cells is swallowed and leaves
                        // itemValues null, so a workbook without usable mappings falls through to
                        // the table import below.
                        try
                        {
                            itemValues = ReadItemValuesFromXlsx(xlsxFile);
                        }
                        catch (Exception)
                        {
                        }

                        if (itemValues == null || itemValues.Count == 0)
                        {
                            // Exceptions from the table reader are not caught here and reach the
                            // handlers below; a FileFormatException selects the damaged-file
                            // message.
                            var allTables = ReadTableDataFromXlsx(xlsxFile);

                            if (tmpTrackRevisions)
                            {
                                wordDoc.TrackRevisions = false;
                            }

                            // Starting the custom record after tracking is off groups every write
                            // below into one undo step, which EndCustomRecord in finally closes.
                            if (supportCustomRecord)
                            {
                                app.UndoRecord.StartCustomRecord("Import Item Values");
                            }


                            // Here foundCount counts written cells while allTables.Count counts
                            // tables, so the two logged numbers measure different things.
                            int foundCount = SetTableData(wordDoc, allTables);
                            LogHelperLocator.LogHelper.LogInfoMsg("表格共导入{0}个，找到{1}个", allTables.Count, foundCount);

                            if (foundCount > 0)
                            {
                                MessageBox.Show("数据导入成功");
                            }
                            else
                            {
                                MessageBox.Show("选择的文件中不包含本文档中所需的数据。");
                            }
                        }
                        else
                        {
                            // Deduplicating before writing means each element name and unique name
                            // pair is written once, with the first value read.
                            itemValues = itemValues.Distinct(new ItemValueComparer()).ToList();

                            if (tmpTrackRevisions)
                            {
                                wordDoc.TrackRevisions = false;
                            }

                            if (supportCustomRecord)
                            {
                                app.UndoRecord.StartCustomRecord("Import Item Values");
                            }

                            // foundCount counts item values that matched at least one mapping,
                            // even when the mapped content control is absent from the document.
                            int foundCount = SetItemValuesToCC(wordDoc, itemValues);
                            LogHelperLocator.LogHelper.LogInfoMsg("共导入{0}个，找到{1}个", itemValues.Count, foundCount);

                            if (foundCount > 0)
                            {
                                MessageBox.Show("数据导入成功");
                            }
                            else
                            {
                                MessageBox.Show("选择的文件中不包含本文档中所需的数据。");
                            }
                        }
                    }
                    catch (FileFormatException e)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg(e, "导入数据时发生错误");
                        MessageBox.Show("您选择的文件已损坏，请先打开后再保存一次，然后重试。");
                    }
                    catch (Exception e)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg(e, "导入数据时发生错误");
                        MessageBox.Show("数据导入失败，请下载最新的模板，将上报数据批量导入到模板，然后将模板另存为xlsx文件后重试。");
                    }
                    finally
                    {
                        // Restored only when tracking was on at the start, because it was switched
                        // off only in that case.
                        if (tmpTrackRevisions)
                        {
                            wordDoc.TrackRevisions = tmpTrackRevisions;
                        }

                        // Pairs with StartCustomRecord; both calls sit behind the same version
                        // check.
                        if (supportCustomRecord)
                        {
                            app.UndoRecord.EndCustomRecord();
                        }


                        app.System.Cursor = WdCursorType.wdCursorNormal;
                        app.ScreenUpdating = true;
                    }
                }
            }
        }


        /// <summary>
        /// 导出数据模板
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExportXlsxTemplate(NetOffice.WordApi.Document wordDoc)
        {
            // The suggested file name is a fixed prefix plus the report name; SelectFileToExport
            // replaces any characters that are invalid in file names.
            var xlsxFile = SelectFileToExport("报表导入模版-" + DocumentContext.GetContext(wordDoc).ReportConfig.Name);
            if (string.IsNullOrEmpty(xlsxFile))
            {
                return;
            }

            // The template is checked only after the user has chosen a destination; a cancelled
            // dialog returns before any check.
            var xlsxTemplate = TryGetXlsxFileName(wordDoc);
            if (string.IsNullOrEmpty(xlsxTemplate))
            {
                MessageBox.Show("报表定义中没有配置数据导入的模板，请与报表开发联系");
                return;
            }

            if (!File.Exists(xlsxTemplate))
            {
                MessageBox.Show("报表定义中配置的导入模板不存在，请与报表开发联系");
                return;
            }

            try
            {
                // Overwriting is allowed because the save dialog has already asked the user to
                // confirm replacing an existing file.
                File.Copy(xlsxTemplate, xlsxFile, true);
            }
            catch (Exception e)
            {
                LogHelperLocator.LogHelper.LogErrMsg(e, "导出模板时发生错误");
                // Copy failures are logged, and the exception's own message is shown to the user.
                MessageBox.Show(e.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ContainsXlsxTemplate(NetOffice.WordApi.Document wordDoc)
        {
            // Checks only that a template name is configured; whether the file exists is checked
            // later by ExportXlsxTemplate.
            return !string.IsNullOrEmpty(TryGetXlsxFileName(wordDoc));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string TryGetXlsxFileName(NetOffice.WordApi.Document wordDoc)
        {
            var ctx = DocumentContext.GetContext(wordDoc);

            // Returns null when there is no context, when the document is not a report, or when no
            // template name is configured; callers treat null and empty alike.
            if (ctx == null || !ctx.IsReport || ctx.ReportConfig == null || string.IsNullOrEmpty(ctx.ReportConfig.XlsxTemplateFileName))
            {
                return null;
            }

            // Template names are resolved under a Customization folder inside the program
            // location, so a configured "a.xlsx" becomes that folder plus "a.xlsx".
            return Path.Combine(ApplicationHelper.GetProgramLocation(), "Customization", ctx.ReportConfig.XlsxTemplateFileName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string SelectFileToImport()
        {
            // CheckFileExists makes the dialog reject names that do not exist, so a returned path
            // points to an existing file; the all-files filter still lets non-.xlsx files reach
            // the readers.
            var dlg = new OpenFileDialog();

            dlg.Filter = "Excel工作簿 (*.xlsx)|*.xlsx|所有文件 (*.*)|*.*";

            dlg.Multiselect = false;
            dlg.CheckFileExists = true;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                return dlg.FileName;
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string SelectFileToExport(string filename)
        {
            // Each invalid file-name character becomes '_', so a report name "A/B" gives a
            // suggested name ending in "A_B".
            if (!string.IsNullOrEmpty(filename))
            {
                foreach (var c in Path.GetInvalidFileNameChars())
                {
                    filename = filename.Replace(c, '_');
                }
            }

            var dlg = new SaveFileDialog();
            dlg.AddExtension = true;
            dlg.FileName = filename;
            dlg.DefaultExt = "xlsx";

            dlg.OverwritePrompt = true;
            dlg.CheckFileExists = false;

            dlg.OverwritePrompt = true;

            dlg.Filter = "Excel工作簿 (*.xlsx)|*.xlsx";

            // The dialog is shown again until the user picks a file that is not open in another
            // process, or cancels; cancelling returns null.
            while (dlg.ShowDialog() == DialogResult.OK)
            {
                var result = dlg.FileName;
                // Only existing files are checked for being open, since a new path cannot be held
                // by anything.
                if (File.Exists(result) && WinAPI.IsFileOpened(result))
                {
                    MessageBox.Show("文件被其他应用程序锁定，可能是Word报表正在使用，请先关闭Word报表", CommonMessageBox.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    continue;
                }

                return result;
            }

            return null;
        }


        /// <summary>
        /// tryRepair allows one retry on a copy resaved by Excel; the recursive call passes false,
        /// so a copy that still fails throws instead of looping.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<ItemValue> ReadItemValuesFromXlsx(string xlsxFile, bool tryRepair = true)
        {
            FileStream fileStream = null;
            SpreadsheetDocument doc = null;
            
            // FileShare.ReadWrite lets the workbook be read while another process still has it
            // open for writing.
            using (fileStream = new FileStream(xlsxFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    // Opened read-only; the outer using owns the stream and the inner using owns
                    // the document.
                    doc = SpreadsheetDocument.Open(fileStream, false);
                }
                catch (FileFormatException)
                {
                    if(tryRepair)
                    {
                        var repairedFullFile = TryRepairXlsxFile(xlsxFile);
                        if (!string.IsNullOrEmpty(repairedFullFile))
                        {
                            return ReadItemValuesFromXlsx(repairedFullFile, false);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception e)
                {
                    // Other open errors are wrapped as FileFormatException, so callers that handle
                    // that type also see these.
                    throw new FileFormatException("打开xlsx文件失败", e);
                }


                using (doc)
                {
                    List<ItemValue> itemValues = new List<ItemValue>();

                    // Only worksheets with a single-cell XML map part contribute; sheets without
                    // one are skipped.
                    foreach (var sheet in doc.WorkbookPart.WorksheetParts)
                    {
                        if (sheet.SingleCellTablePart != null)
                        {
                            IEnumerable<SingleXmlCell> cells = sheet.SingleCellTablePart.SingleXmlCells.Descendants<SingleXmlCell>();
                            IEnumerable<Cell> sheetCells = sheet.Worksheet.Descendants<Cell>();

                            foreach (var cell in cells)
                            {
                                string cellId = cell.CellReference.Value;
                                // Each mapped cell is found by its reference through a linear scan
                                // of the worksheet's cells; a mapped cell with no stored value
                                // leaves Value null.
                                Cell sheetCell = sheetCells.FirstOrDefault(c => c.CellReference.Value == cellId);
                                CellValue cellValue = sheetCell?.Elements<CellValue>().FirstOrDefault();

                                var itemValue = new ItemValue();
                                
                                if (cellValue != null)
                                {
                                    string v = null;
                                    // A shared-string cell stores an index into the workbook's
                                    // shared string table, so "3" selects the fourth item. An item
                                    // with a single Text element gives that text, and a rich-text
                                    // item falls back to InnerText, which joins its runs.
                                    if (sheetCell.DataType != null && sheetCell.DataType.Value == CellValues.SharedString)
                                    {
                                        SharedStringItem ssi = doc.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(int.Parse(cellValue.Text));

                                        if(ssi.Text != null)
                                        {
                                            v = ssi.Text.Text;
                                        }
                                        else
                                        {
                                            v = ssi.InnerText;
                                        }
                                    }
                                    else
                                    {
                                        v = cellValue.Text;
                                    }

                                    itemValue.Value = v;
                                }

                                // Cells without XmlCellProperties are not added, so every returned
                                // item has an AttrName.
                                XmlCellProperties props = cell.Elements<XmlCellProperties>().FirstOrDefault();
                                if (props != null)
                                {
                                    itemValue.AttrName = props.UniqueName.Value;

                                    var xpath = props.XmlProperties.XPath;
                                    if (xpath != null)
                                    {
                                        var xpathParts = xpath.Value.Split('/');
                                        // The XPath is split on '/' and its second-to-last segment
                                        // becomes the element name: "/p:a/p:b/@c" gives ["",
                                        // "p:a", "p:b", "@c"], so ElementName is "p:b" and
                                        // Namespace is "p", the prefix of the first step.
                                        itemValue.ElementName = xpathParts[xpathParts.Length - 2];

                                        var ns = xpathParts[1].Split(':').FirstOrDefault();
                                        itemValue.Namespace = ns;
                                    }

                                    itemValues.Add(itemValue);
                                }
                            }
                        }
                    }

                    // The list is empty when no worksheet has XML-mapped cells, and ImportXlsx
                    // then switches to the table import.
                    return itemValues;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string TryRepairXlsxFile(string xlsxFile)
        {
            try
            {
                // Starts a separate Excel instance through automation; disposing the wrappers
                // releases the COM objects after Quit.
                using (var excel = new NetOffice.ExcelApi.Application())
                {
                    using (var wb = excel.Workbooks.Open(xlsxFile))
                    {
                        // GetTempFileName creates an empty file. Alerts are turned off so SaveAs
                        // replaces it without an overwrite prompt, in the .xlsx format that is
                        // read back (an .xls would otherwise stay .xls).
                        var repairedFullFile = Path.GetTempFileName();

                        excel.AlertBeforeOverwriting = false;
                        excel.DisplayAlerts = false;

                        wb.SaveAs(repairedFullFile, NetOffice.ExcelApi.Enums.XlFileFormat.xlOpenXMLWorkbook);
                        wb.Close();
                        excel.Quit();

                        return repairedFullFile;
                    }
                }
            }
            catch(Exception)
            {
                // Any failure while opening or saving the workbook returns null instead of an
                // exception.
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int SetItemValuesToCC(NetOffice.WordApi.Document wordDoc, List<ItemValue> itemValues)
        {
            // Null or empty input returns 0, so the caller reports that no data was found.
            if (itemValues == null || itemValues.Count == 0)
            {
                return 0;
            }

            int foundCount = 0;

            // Content controls are collected once into a dictionary keyed by id, and the mappings
            // are read once, before the loops.
            var allCC = WordHelper.GetAllContentControlsDic(wordDoc);
            var xbrlMapping = new XbrlMapping(wordDoc);

            // Grouping by namespace and element name lets every item in a group share one eleName.
            var itemValueGroups = itemValues.GroupBy(i => new { i.Namespace, i.ElementName });

            var app = wordDoc.Application;

            foreach (var eleValues in itemValueGroups)
            {
                var eleName = eleValues.Key.ElementName;
                var eleValuesList = eleValues.ToList();

                var ctx = DocumentContext.GetContext(wordDoc);

                foreach (var itemValue in eleValuesList)
                {
                    // Four candidate context ids are tried for each item: the unique name after
                    // the "C-1-" prefix, the same name after "C-0-", and each of those passed
                    // through ConvertContextIdPlaceholder. A mapping matches when its element name
                    // and any one candidate are equal, ignoring case.
                    var contextId1 = "C-1-" + itemValue.AttrName;
                    var contextId2 = "C-0-" + itemValue.AttrName;
                    var contextId3 = ConvertContextIdPlaceholder(contextId1);
                    var contextId4 = ConvertContextIdPlaceholder(contextId2);

                    // Where is lazy, so the filter runs again for the foreach and again for Any
                    // below.
                    var itemMappings = xbrlMapping.ItemMappings.Where(im =>
                    {
                        var ret = ( string.Equals(im.EleName, eleName, StringComparison.OrdinalIgnoreCase) &&
                                    (string.Equals(im.ContextId, contextId1, StringComparison.OrdinalIgnoreCase) ||
                                    string.Equals(im.ContextId, contextId2, StringComparison.OrdinalIgnoreCase) ||
                                    string.Equals(im.ContextId, contextId3, StringComparison.OrdinalIgnoreCase) ||
                                    string.Equals(im.ContextId, contextId4, StringComparison.OrdinalIgnoreCase)));

                        return ret;
                    });

                    foreach (var itemMapping in itemMappings)
                    {
                        ContentControl cc = null;

                        // Mappings whose content control id is not in the document are skipped
                        // without error.
                        if (allCC.TryGetValue(itemMapping.CCid, out cc))
                        {
                            // An empty or missing value clears the control through
                            // XbrlUtils.ClearCCValue instead of writing empty text.
                            if (string.IsNullOrEmpty(itemValue.Value))
                            {
                                XbrlUtils.ClearCCValue(cc, xbrlMapping);
                            }
                            else
                            {
                                // The value passes through DBC_SBC_Converter.ToDBC and then
                                // FormateValue, with the mapping's decimals and format, before it
                                // replaces the control's text.
                                var text = DBC_SBC_Converter.ToDBC(itemValue.Value);
                                text = InputValidationAndOptionalParaUpdateFunc.FormateValue(eleName, text, ctx.XbrlTaxonomy, itemMapping.Decimals, itemMapping.Format);
                                cc.Range.Text = text;
                            }
                        }
                    }

                    // Counted once per item, not once per control written: an item mapped to three
                    // controls adds 1.
                    if (itemMappings.Any())
                    {
                        foundCount++;
                    }
                }
            }

            return foundCount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ConvertContextIdPlaceholder(string tTyped)
        {
            // Only ids that start with "C-1-" or "C-0-" are converted; any other id comes back
            // unchanged.
            if (tTyped.StartsWith("C-1-"))
            {
                MatchEvaluator matchEvaluator = new MatchEvaluator(ReplaceContextId_Duration);

                // Because the first group is greedy, the pattern matches from the start to the end
                // of any id that contains a later "-…-D", so Regex.Replace returns the evaluator's
                // text in place of the whole id. "C-1-X-D" becomes that text, while "C-1-X" has no
                // match and comes back unchanged.
                return Regex.Replace(tTyped, @"(.*)-.*?-D.*", matchEvaluator);
            }
            else if (tTyped.StartsWith("C-0-"))
            {
                MatchEvaluator matchEvaluator = new MatchEvaluator(ReplaceContextId_Instant);

                return Regex.Replace(tTyped, @"(.*)-.*?-D.*", matchEvaluator);
            }
            else
            {
                return tTyped;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReplaceContextId_Duration(Match m)
        {
            if (m.Groups[1].Success)
            {
                // The format string has no placeholder, so group 1 is not inserted and both
                // branches return the same fixed text.
                return string.Format("(.*)-\\w+-D$", m.Groups[1].Value);
            }
            else
            {
                return "(.*)-\\w+-D$";
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReplaceContextId_Instant(Match m)
        {
            if (m.Groups[1].Success)
            {
                // As in the duration case, both branches return the same fixed text, which here
                // ends in "-DInst".
                return string.Format("(.*)-\\w+-DInst", m.Groups[1].Value);
            }
            else
            {
                return "(.*)-\\w+-DInst";
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<TableData> ReadTableDataFromXlsx(string xlsxFile, bool tryRepair = true)
        {
            // Uses the same open-and-repair sequence as ReadItemValuesFromXlsx and recurses once,
            // with tryRepair false, on the resaved copy.
            FileStream fileStream = null;
            SpreadsheetDocument doc = null;

            using (fileStream = new FileStream(xlsxFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    doc = SpreadsheetDocument.Open(fileStream, false);
                }
                catch (FileFormatException)
                {
                    if (tryRepair)
                    {
                        var repairedFullFile = TryRepairXlsxFile(xlsxFile);
                        if (!string.IsNullOrEmpty(repairedFullFile))
                        {
                            return ReadTableDataFromXlsx(repairedFullFile, false);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception e)
                {
                    throw new FileFormatException("打开xlsx文件失败", e);
                }

                using (doc)
                {
                    List<TableData> allTables = new List<TableData>();

                    foreach (WorksheetPart worksheetPart in doc.WorkbookPart.WorksheetParts)
                    {
                        // Only the first table definition of each worksheet is read; any further
                        // tables on the same sheet are ignored.
                        TableDefinitionPart tableDefinitionPart = worksheetPart.TableDefinitionParts.FirstOrDefault();

                        if (tableDefinitionPart != null)
                        {
                            var tableName = tableDefinitionPart.Table.Name.Value;

                            var td = new TableData() { TableName = tableName, Data = new List<TableCellData>() };

                            // The regex drops an optional sheet prefix before '!' and keeps text
                            // such as "B2:D9"; ConvertToPoint then takes its first reference, the
                            // table's top-left cell.
                            var tbr = ConvertToPoint(Regex.Match(tableDefinitionPart.Table.Reference.Value, @"^(?:\w+!)?(\w+:\w+)").Groups[1].Value);

                            // Every cell of the worksheet is visited, not only those inside the
                            // table range, and each gets coordinates relative to the table's
                            // origin.
                            foreach (var cell in worksheetPart.RootElement.Descendants<Cell>())
                            {
                                var p = ConvertToPoint(cell.CellReference);

                                // These are 1-based positions relative to the table's top-left
                                // cell, matching Word's 1-based RowIndex and ColumnIndex. With the
                                // table at B2, cell D4 gives x = 4 - 2 + 1 = 3 and y = 4 - 2 + 1
                                // = 3.
                                var x = p.X - tbr.X + 1;
                                var y = p.Y - tbr.Y + 1;

                                // An x or y of 1 is the table's first column or header row, and
                                // smaller values lie left of or above the table, so only cells
                                // from the second row and second column onward are kept.
                                if (x > 1 && y > 1)
                                {
                                    // The coordinates are doubles from System.Windows.Point and
                                    // are cast back to int.
                                    var tcd = new TableCellData() { RowIndex = (int)y, ColIndex = (int)x, Data = GetCellValue(doc, cell) };
                                    td.Data.Add(tcd);
                                }
                            }

                            // A table is added even when none of its cells yields data, so it
                            // still counts in the import log.
                            allTables.Add(td);
                        }
                    }

                    return allTables;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCellValue(SpreadsheetDocument doc, Cell cell)
        {
            // No CellValue gives null, shared-string cells are resolved through the shared string
            // table, and other cells return their stored text as written in the file, for example
            // "1234.5" for a number.
            CellValue cellValue = cell.Elements<CellValue>().FirstOrDefault();

            if (cellValue != null)
            {
                string v = null;
                if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
                {
                    SharedStringItem ssi = doc.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(int.Parse(cellValue.Text));

                    if (ssi.Text != null)
                    {
                        v = ssi.Text.Text;
                    }
                    else
                    {
                        v = ssi.InnerText;
                    }
                }
                else
                {
                    v = cellValue.Text;
                }

                return v;
            }



            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static System.Windows.Point ConvertToPoint(string cellReference)
        {
            // Only the first run of letters followed by digits is used; lowercase letters are
            // accepted because they are upper-cased before conversion.
            var match = Regex.Match(cellReference, @"([A-Za-z]+)(\d+)");

            // The column letters give the 1-based column number as X, with the row number as Y.
            // "C5" gives (3, 5), and "AB5" gives (28, 5). A range such as "B2:D9" yields its
            // first reference, B2.
            return new System.Windows.Point(match.Groups[1].Value.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + (ch - 'A' + 1)), int.Parse(match.Groups[2].Value));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int SetTableData(NetOffice.WordApi.Document wordDoc, List<TableData> tableDatas)
        {
            int foundCount = 0;

            // The mapping and the context are built once and shared by every cell write.
            var xbrlMapping = new XbrlMapping(wordDoc);
            var ctx = DocumentContext.GetContext(wordDoc);

            foreach (var td in tableDatas)
            {
                // A bookmark is taken when its name equals the table name, or when its name ends
                // with the table name followed by _row_col, such as "T_3_2" for table "T"; the
                // first match wins.
                var bookmark = wordDoc.Bookmarks.Where(bm => (bm.Name == td.TableName || Regex.IsMatch(bm.Name, td.TableName + @"_\d+_\d+$"))).FirstOrDefault();
                if (bookmark != null)
                {
                    using (var rg = bookmark.Range)
                    {
                        // Only the first Word table inside the bookmarked range receives data.
                        if (rg.Tables.Count > 0)
                        {
                            var tbl = rg.Tables[1];

                            int fisrtCell_rowIdx, fisrtCell_colIdx;
                            // The suffix gives the Word row and column where data starts; without
                            // a suffix, data starts at row 2, column 2, which matches the x > 1 &&
                            // y > 1 filter in ReadTableDataFromXlsx.
                            GetFirstCellCoordinate(bookmark.Name, out fisrtCell_rowIdx, out fisrtCell_colIdx);

                            foreach (var cell in tbl.Range.Cells)
                            {
                                // Cells above or left of the start are skipped, so with the
                                // bookmark "T_3_2", rows 1 and 2 are never written.
                                if (cell.RowIndex < fisrtCell_rowIdx || cell.ColumnIndex < fisrtCell_colIdx)
                                {
                                    continue;
                                }

                                // Excel and Word positions are compared directly, both 1-based
                                // from the table's top-left, so Excel cell D4 of a table at B2
                                // fills Word cell (3, 3).
                                var tcd = td.Data.Where(c => c.RowIndex == cell.RowIndex && c.ColIndex == cell.ColumnIndex).FirstOrDefault();

                                if (tcd != null)
                                {
                                    // A failure in one cell is logged and the loop continues; only
                                    // writes that do not throw add to foundCount.
                                    try
                                    {
                                        SetCellValue(cell, tcd.Data, xbrlMapping, ctx.XbrlTaxonomy);
                                        foundCount++;
                                    }
                                    catch (Exception e)
                                    {
                                        LogHelperLocator.LogHelper.LogErrMsg(e, "写入表格数据失败");
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return foundCount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetFirstCellCoordinate(string bookmarkName, out int rowIndex, out int colIndex)
        {
            var match = Regex.Match(bookmarkName, @"_(\d+)_(\d+)$");

            if(match.Success)
            {
                rowIndex = int.Parse(match.Groups[1].Value);
                colIndex = int.Parse(match.Groups[2].Value);
            }
            else
            {
                // Without a suffix, the default start leaves the header row and the first column
                // untouched.
                rowIndex = 2;
                colIndex = 2;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetCellValue(NetOffice.WordApi.Cell cell, string value, XbrlMapping xbrlMapping, XBRLKernel.XbrlTaxonomy xbrlTaxonomy)
        {
            using (var rg = cell.Range)
            {
                using (var ccs = rg.ContentControls)
                {
                    // The last content control in the cell's range is the candidate for the write.
                    ContentControl ccInCell = ccs.LastOrDefault();

                    //内置的ContentControl也会控制在cell里，但是这些ContentControl的位置可能是跳到单元格左上角，或者跳到其他左上方的位置
                    //这种情况可以通过判断ContentControl是否在cell的Range范围内来确定
                    if (ccInCell != null && !ccInCell.Range.InRange(rg))
                    {
                        ccInCell = null;
                    }

                    SetCellValue(cell, value, ccInCell, xbrlMapping, xbrlTaxonomy);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetCellValue(NetOffice.WordApi.Cell cell, string value, ContentControl ccInCell, XbrlMapping xbrlMapping, XBRLKernel.XbrlTaxonomy xbrlTaxonomy)
        {
            // Non-empty values pass through DBC_SBC_Converter.ToDBC, and null becomes empty text,
            // so a missing Excel value empties the cell.
            if (!string.IsNullOrEmpty(value))
            {
                value = DBC_SBC_Converter.ToDBC(value);
            }

            if (value == null)
            {
                value = string.Empty;
            }

            // A cell without a content control gets the plain text written over its whole range,
            // and the write is timed for the log.
            if (ccInCell == null)
            {
                using (var time = new ProcessTimer(LogHelperLocator.LogHelper, $"设置无ContentControl单元格数值{cell.RowIndex}行{cell.ColumnIndex}列，耗时"))
                {
                    using (var range = cell.Range)
                    {
                        range.Text = value;
                    }

                    return;
                }
            }

            // A locked control is left unchanged; the skip is logged, but it still counts as a
            // write in SetTableData because no exception is thrown.
            if (ccInCell.LockContents)
            {
                LogHelperLocator.LogHelper.LogErrMsg($"ContentControl数值项 {cell.RowIndex} 行 {cell.ColumnIndex} 列被锁定不能编辑");
                return;
            }

            // Only text, rich-text and combo-box controls are written; controls of any other type
            // fall through the switch and keep their content.
            switch (ccInCell.Type)
            {
                case WdContentControlType.wdContentControlText:
                case WdContentControlType.wdContentControlRichText:
                case WdContentControlType.wdContentControlComboBox:
                    {
                        try
                        {
                            // A value equal to the control's placeholder text empties the control,
                            // so Word shows the placeholder again rather than storing it as
                            // content.
                            if (ccInCell.PlaceholderText != null && ccInCell.PlaceholderText.Value == value)
                            {
                                ccInCell.Range.Text = "";
                            }
                            else
                            {
                                // If formatting or writing throws for a text or rich-text control,
                                // the control keeps its old text and nothing is logged.
                                if (ccInCell.Type == WdContentControlType.wdContentControlText || ccInCell.Type == WdContentControlType.wdContentControlRichText)
                                {
                                    try
                                    {
                                        //文本内容，按映射的格式写入
                                        ccInCell.Range.Text = Format(ccInCell, xbrlMapping, xbrlTaxonomy, value);
                                    }
                                    catch (Exception)
                                    {
                                        //取不到ccid之类的忽略
                                    }
                                }
                                else
                                {
                                    // Combo boxes receive the converted value without any
                                    // mapping-based formatting.
                                    ccInCell.Range.Text = value;
                                }
                            }
                        }
                        catch
                        {
                            // Errors from reading the placeholder or from writing a combo box are
                            // logged with the cell's row and column.
                            LogHelperLocator.LogHelper.LogErrMsg($"ContentControl数值项 {cell.RowIndex} 行 {cell.ColumnIndex} 列类型错误");
                        }
                    }
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string Format(ContentControl contentControl, XbrlMapping xbrlMapping, XBRLKernel.XbrlTaxonomy xbrlTaxonomy, string content)
        {
            // The control's id is looked up in the mapping; only an ItemMapping supplies an
            // element name, decimals and a format, so any other mapping, or none, returns the text
            // unchanged.
            var item = xbrlMapping.FindMappingByCC(contentControl.ID) as ItemMapping;
            if (item != null)
            {
                var ret = InputValidationAndOptionalParaUpdateFunc.FormateValue(item.EleName, content, xbrlTaxonomy, item.Decimals, item.Format);
                return ret;
            }
            else
            {
                return content;
            }
        }
    }
}
