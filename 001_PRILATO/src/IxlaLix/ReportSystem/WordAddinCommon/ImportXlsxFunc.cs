/*
 * Imports values from an Excel workbook into a Word report, and exports the report's bundled Excel
 * template. Import first reads the workbook's XML-mapped single cells and writes each value into
 * the content controls whose XBRL mapping matches its element and context. If no such cells are
 * found, it reads each worksheet's first table and copies cells by row and column into the Word
 * table under a bookmark named after that table. Both readers convert the file through Excel once
 * when the Open XML package cannot be opened. While importing, revision tracking is switched off,
 * screen updating is paused, and on Word major version 14 or later all edits are grouped into one
 * custom undo record; the finally block resets these.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using DocumentFormat.OpenXml.Packaging;
using FileFormatException = System.IO.FileFormatException;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Point = System.Windows.Point;
using XBRLKernel;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Holds only static methods. Each works on the Word document and file paths passed in, so the
    /// commands can be called in any order.
    /// </summary>
    internal class ImportXlsxFunc
    {
        /// <summary>
        /// 数据导入
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ImportXlsx(Document wordDoc)
        {
            var doc = DocumentContext.GetContext(wordDoc);

            // The file is chosen before the timer starts and before any Word state changes, so
            // cancelling the dialog returns without touching the document.
            var filename = SelectFileToImport();
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            using (new ProcessTimer(Logger.LogHelper, nameof(ImportXlsx), 0))
            {
                using (var app = wordDoc.Application)
                {
                    // 判断是否是 Word2010 以上
                    bool isWord2013OrAbove = false;
                    // Word reports its version as text such as "16.0". Parsing it with the
                    // invariant culture and truncating gives 16, and UndoRecord is used only when
                    // the major number is 14 or higher.
                    if (((int)double.Parse(app.Version, System.Globalization.CultureInfo.InvariantCulture)) >= 14)
                        isWord2013OrAbove = true;

                    // The original tracking state is captured before any change, so the finally
                    // block switches tracking back on only if it was on at the start.
                    bool trackRevisions = wordDoc.TrackRevisions;
                    try
                    {
                        // The wait cursor and disabled screen updating last for the whole import.
                        // The finally block resets them even when reading or writing throws.
                        app.System.Cursor = WdCursorType.wdCursorWait;
                        app.ScreenUpdating = false;

                        List<ItemValue> itemValues = null;
                        // Any error from the XML-cell reader is swallowed here. A workbook without
                        // mapped cells, or one that cannot be read this way, still gets the
                        // table-based attempt below, and errors from that second reader reach the
                        // outer catch blocks.
                        try
                        {
                            itemValues = ReadItemValuesFromXlsx(filename);
                        }
                        catch (Exception)
                        {
                        }

                        // An empty list means the workbook has no XML-mapped single cells, which
                        // selects the table path.
                        if (itemValues == null ||
                            itemValues.Count == 0)
                        {
                            // 尝试解析表格
                            List<TableData> tableDatas = ReadTableDataFromXlsx(filename);

                            // Tracking is switched off before writing so the imported values are
                            // not recorded as revisions. The undo record starts after that, so one
                            // undo reverts every write.
                            if (trackRevisions)
                                wordDoc.TrackRevisions = false;
                            if (isWord2013OrAbove)
                                app.UndoRecord.StartCustomRecord(nameof(ImportXlsx));

                            var n = SetTableData(wordDoc, tableDatas);

                            // The written count is the number of Word table cells that received a
                            // value, which can differ from the number of tables read.
                            Logger.LogHelper.LogInfoMsg("Xlsx数据导入 tableData共 {0} 项，写入 {1} 项。", tableDatas.Count, n);

                            if (n > 0)
                                MessageBoxHelper.Show("导入数据完成。");
                            else
                                MessageBoxHelper.Show("没有可以导入的数据。");
                        }
                        else
                        {
                            // Items sharing both element name and attribute name collapse to the
                            // first one read; namespace and value are not compared.
                            itemValues = itemValues.Distinct(new ItemValueComparer()).ToList();

                            if (trackRevisions)
                                wordDoc.TrackRevisions = false;
                            if (isWord2013OrAbove)
                                app.UndoRecord.StartCustomRecord(nameof(ImportXlsx));

                            // n counts the items that matched at least one mapping, not the number
                            // of content controls written.
                            var n = SetItemValuesToCC(wordDoc, itemValues);

                            Logger.LogHelper.LogInfoMsg("Xlsx数据导入 itemValues共 {0} 项，写入 {1} 项。", itemValues.Count, n);

                            if (n > 0)
                                MessageBoxHelper.Show("导入数据完成。");
                            else
                                MessageBoxHelper.Show("没有可以导入的数据。");
                        }
                    }
                    catch (FileFormatException fex)
                    {
                        // A FileFormatException from the readers means the package could not be
                        // read, so the user is asked to pick a workbook exported from the
                        // template. Any other exception gets a generic failure message.
                        Logger.LogHelper.LogErrMsg(fex, "Xlsx文件格式不正确。");
                        MessageBoxHelper.Show("文件格式不正确，请确认选择的是从模板表格导出的Excel文件。");
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex, "Xlsx文件格式不正确。");
                        MessageBoxHelper.Show("数据导入出错，返回失败。");
                    }
                    finally
                    {
                        // Tracking is only switched back on here, because when it was off at the
                        // start it was never changed.
                        if (trackRevisions)
                            wordDoc.TrackRevisions = trackRevisions;
                        // Pairs with the StartCustomRecord calls above under the same version
                        // condition.
                        if (isWord2013OrAbove)
                            app.UndoRecord.EndCustomRecord();

                        app.System.Cursor = WdCursorType.wdCursorNormal;
                        app.ScreenUpdating = true;
                    }
                }
            }
        }

        /// <summary>
        /// 导出XLSX模板
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExportXlsxTemplate(Document wordDoc)
        {
            //filename 为模板名
            var filename = SelectFileToExport("请选择文件保存的位置 " + DocumentContext.GetContext(wordDoc).ReportConfig.Name);
            // Cancelling the save dialog ends the export before any template lookup.
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            // The template path comes from the report configuration and is checked for existence
            // separately, so a configured but missing file gets its own message.
            var srcfile = TryGetXlsxFileName(wordDoc);
            if (string.IsNullOrEmpty(srcfile))
            {
                MessageBoxHelper.Show("该文档不包含模板表格。");
                return;
            }
            if (!File.Exists(srcfile))
            {
                MessageBoxHelper.Show("文档包含的模板表格不存在。\r\n可能本插件未正确安装。\r\n可尝试重新安装本插件。");
                return;
            }

            try
            {
                // An existing destination is overwritten; the save dialog has already asked the
                // user to confirm overwriting.
                File.Copy(srcfile, filename, true);
            }
            catch (Exception ex)
            {
                // A copy failure is logged and its exception message is shown to the user without
                // rethrowing.
                Logger.LogHelper.LogErrMsg(ex, "导出模板时出错。");
                MessageBoxHelper.Show(ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ContainsXlsxTemplate(Document wordDoc)
        {
            // Only checks that a template file name is configured; the file itself need not exist
            // on disk.
            var f = TryGetXlsxFileName(wordDoc);
            if (string.IsNullOrEmpty(f))
                return false;
            else
                return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string TryGetXlsxFileName(Document wordDoc)
        {
            var context = DocumentContext.GetContext(wordDoc);

            // A path is returned only for a report document whose configuration names a template
            // file. Any other document, including one without a context, yields null.
            if(context!=null && context.IsReport && context.ReportConfig!=null && !string.IsNullOrEmpty(context.ReportConfig.XlsxTemplateFileName))
            {
                // The result joins the add-in DLL's folder, a "Templates" subfolder and the
                // configured file name.
                return System.IO.Path.Combine(DllPathHelper.GetDllLocation(), "Templates", context.ReportConfig.XlsxTemplateFileName);
            }

            return null;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string SelectFileToImport()
        {
            // Both the legacy .xls and the .xlsx format can be picked. CheckFileExists makes the
            // dialog accept only an existing file, and cancelling returns null.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Excel 97-2003 (*.xls)|*.xls|Excel 2007及以上 (*.xlsx)|*.xlsx";
            ofd.Multiselect = false;
            ofd.CheckFileExists = true;

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                return ofd.FileName;
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string SelectFileToExport(string filename)
        {
            // The suggested name comes from the caller's text, so each character not allowed in a
            // file name is replaced by an underscore; for example "a/b:c" becomes "a_b_c".
            if (!string.IsNullOrEmpty(filename))
            {
                char[] invalidPathChars = Path.GetInvalidFileNameChars();
                foreach (char c in invalidPathChars)
                {
                    filename = filename.Replace(c, '_');
                }
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.AddExtension = true;
            saveFileDialog.FileName = filename;
            saveFileDialog.DefaultExt = ".xlsx";
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.CheckFileExists = false;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.Filter = "Excel 2007及以上 (*.xlsx)|*.xlsx";

            // The dialog reopens each time the chosen existing file is held open by another
            // program. It stops when the user picks a usable path, or cancels, which returns null.
            while (true)
            {
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string fn = saveFileDialog.FileName;

                    if (File.Exists(fn) && WinAPI.IsFileOpened(fn))
                    {
                        MessageBoxHelper.Show("指定的文件正在被其他程序使用。请关闭对应程序后重试。", "没有权限", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        continue;
                    }

                    return fn;
                }

                return null;
            }
        }
        
        /// <summary>
        /// One XML-mapped cell read from the workbook: its value text, the element name and
        /// namespace prefix taken from its XPath, and the UniqueName of its cell properties.
        /// </summary>
        private class ItemValue
        {
            public string Namespace;
            public string ElementName;
            public string Value;
            public string AttrName;
        }

        /// <summary>
        /// Two items count as equal when both element name and attribute name match, ignoring
        /// namespace and value.
        /// </summary>
        private class ItemValueComparer : IEqualityComparer<ItemValue>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Equals(ItemValue source, ItemValue dest)
            {
                return source.ElementName == dest.ElementName && source.AttrName == dest.AttrName;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public int GetHashCode(ItemValue obj)
            {
                // A null or empty name adds zero. The two string hashes are summed in a long and
                // narrowed to int, so items equal under Equals always hash alike.
                long result = 0;

                if (!string.IsNullOrEmpty(obj.ElementName))
                    result = obj.ElementName.GetHashCode();
                if (!string.IsNullOrEmpty(obj.AttrName))
                    result += obj.AttrName.GetHashCode();

                return (int)result;
            }
        }

        /// <summary>
        /// Returns every XML-mapped single cell that has cell properties, across all worksheets.
        /// The recursive call passes tryRepair as false, so repair is attempted at most once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<ItemValue> ReadItemValuesFromXlsx(string xlsxFile, bool tryRepair = true)
        {
            // FileShare.ReadWrite lets the workbook be read while Excel still has it open.
            using (FileStream fileStream = new FileStream(xlsxFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                SpreadsheetDocument doc = null;
                try
                {
                    doc = SpreadsheetDocument.Open(fileStream, false);
                }
                catch (FileFormatException)
                {
                    if (tryRepair)
                    {
                        // The repaired copy is read with tryRepair false, so a copy that still
                        // cannot be opened rethrows instead of being repaired again.
                        var tempfile = TryRepairXlsxFile(xlsxFile);
                        if (!string.IsNullOrEmpty(tempfile))
                        {
                            return ReadItemValuesFromXlsx(tempfile, false);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    // Any other open failure is wrapped in FileFormatException, which ImportXlsx
                    // reports as a wrong file format.
                    throw new FileFormatException("Xlsx文件格式错误。", ex);
                }

                using (doc)
                {
                    List<ItemValue> result = new List<ItemValue>();
                    foreach (WorksheetPart worksheetPart in doc.WorkbookPart.WorksheetParts)
                    {
                        // Only worksheets that carry single-cell XML mappings are read; the rest
                        // are skipped.
                        if (worksheetPart.SingleCellTablePart == null)
                            continue;

                        var singleXmlCells = worksheetPart.SingleCellTablePart.SingleXmlCells.Descendants<DocumentFormat.OpenXml.Spreadsheet.SingleXmlCell>();
                        var cells = worksheetPart.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>();
                        foreach (var xmlCell in singleXmlCells)
                        {
                            var cellId = xmlCell.CellReference.Value;
                            // Each mapped cell is found by its reference, such as "C5". When there
                            // is no cell element there, or it has no value, the item keeps a null
                            // Value.
                            var cell = cells.FirstOrDefault(c => c.CellReference.Value == cellId);

                            ItemValue iv = new ItemValue();

                            var cellValue = cell?.Elements<DocumentFormat.OpenXml.Spreadsheet.CellValue>().FirstOrDefault();
                            if (cellValue != null)
                            {
                                string text = null;
                                if (cell.DataType != null && cell.DataType.Value == DocumentFormat.OpenXml.Spreadsheet.CellValues.SharedString)
                                {
                                    // A shared-string cell stores an index into the workbook's
                                    // shared string table, so text "3" selects the fourth item.
                                    // The item's plain text is used when present, otherwise the
                                    // inner text of its rich runs.
                                    var ssi = doc.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<DocumentFormat.OpenXml.Spreadsheet.SharedStringItem>().ElementAt(int.Parse(cellValue.Text));
                                    if (ssi.Text != null)
                                        text = ssi.Text.Text;
                                    else
                                        text = ssi.InnerText;
                                }
                                else
                                    text = cellValue.Text;

                                iv.Value = text;
                            }


                            var xmlProperties = xmlCell.Elements<DocumentFormat.OpenXml.Spreadsheet.XmlCellProperties>().FirstOrDefault();
                            // A mapped cell without XmlCellProperties is dropped entirely rather
                            // than added with empty names.
                            if (xmlProperties == null)
                                continue;

                            iv.AttrName = xmlProperties.UniqueName.Value;

                            var xpr = xmlProperties.XmlProperties.XPath;
                            if (xpr != null)
                            {
                                var xp = xpr.Value;
                                var splited = xp.Split('/');
                                // The XPath is split on '/'. For example, "/p:Root/p:Elem/p:Attr"
                                // gives "", "p:Root", "p:Elem" and "p:Attr"; the second-to-last
                                // segment "p:Elem" becomes ElementName, and the prefix of the
                                // first named segment, "p", becomes Namespace.
                                iv.ElementName = splited[splited.Length - 2];
                                iv.Namespace = splited[1].Split(':').FirstOrDefault();
                            }

                            result.Add(iv);
                        }
                    }
                    return result;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string TryRepairXlsxFile(string xlsxFile)
        {
            try
            {
                // Opens the workbook in an Excel instance and saves a copy to a temporary file.
                // Any exception yields null, so the caller either stops or rethrows.
                using (var app = new NetOffice.ExcelApi.Application())
                using (var workbook = app.Workbooks.Open(xlsxFile))
                {
                    // GetTempFileName creates an empty file. Alerts are turned off so SaveAs
                    // overwrites it without prompting, in the .xlsx format that is read back
                    // (an .xls would otherwise stay .xls).
                    var tempfile = Path.GetTempFileName();
                    app.AlertBeforeOverwriting = false;
                    app.DisplayAlerts = false;
                    workbook.SaveAs(tempfile, NetOffice.ExcelApi.Enums.XlFileFormat.xlOpenXMLWorkbook);
                    workbook.Close();
                    app.Quit();

                    return tempfile;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes each item into the content controls mapped to its element and context, and
        /// returns how many items found at least one mapping.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int SetItemValuesToCC(Document wordDoc, List<ItemValue> itemValues)
        {
            if (itemValues == null ||
                itemValues.Count == 0)
                return 0;

            int itemValues_succeeded = 0;

            // Controls are looked up by id in this dictionary, which is built once for the whole
            // call.
            var dicAll = WordHelper.GetAllContentControlsDic(wordDoc);

            var xm = new XbrlMapping(wordDoc);

            // Items are grouped by namespace and element name, but only the element name is
            // compared with the mappings.
            var ig = itemValues.GroupBy(i => new { i.Namespace, i.ElementName });

            var app = wordDoc.Application;

            foreach (var group in ig)
            {
                var eleName = group.Key.ElementName;

                var g = group.ToList();
                DocumentContext dc = DocumentContext.GetContext(wordDoc);
               
                foreach (var iv in g)
                {
                    // AttrName acts as a context suffix, so both the duration ("ctx_D_") and
                    // instant ("ctx_I_") ids are tried, plus their forms with placeholders
                    // converted. For example, AttrName "[前1年]" gives "ctx_D_[前1年]", "ctx_I_[前1年]",
                    // "ctx_D_PY1" and "ctx_I_PY1".
                    var contextId1 = "ctx_D_" + iv.AttrName;
                    var contextId2 = "ctx_I_" + iv.AttrName;
                    var contextId3 = ConvertContextIdPlaceholder(contextId1);
                    var contextId4 = ConvertContextIdPlaceholder(contextId2);

                    // Element names and context ids are compared without case. One item can match
                    // several mappings, and each of them writes its own control.
                    var eim = xm.ItemMappings.Where(im => string.Equals(im.EleName, eleName, StringComparison.OrdinalIgnoreCase) && (
                                            string.Equals(im.ContextId, contextId1, StringComparison.OrdinalIgnoreCase) ||
                                            string.Equals(im.ContextId, contextId2, StringComparison.OrdinalIgnoreCase) ||
                                           string.Equals(im.ContextId, contextId3, StringComparison.OrdinalIgnoreCase) ||
                                           string.Equals(im.ContextId, contextId4, StringComparison.OrdinalIgnoreCase)));

                    foreach (var im in eim)
                    {
                        ContentControl cc;
                        if (dicAll.TryGetValue(im.CCid, out cc))
                        {
                            // A null or empty value passes the control to XbrlUtils0.ClearCCValue
                            // instead of writing empty text.
                            if (string.IsNullOrEmpty(iv.Value))
                            {
                                XbrlUtils0.ClearCCValue(cc, xm);
                            }
                            else
                            {
                                // The value goes through DBC_SBC_Converter.ToDBC and is then
                                // formatted for the element with the mapping's decimals and format
                                // before it replaces the control's text.
                                string s = DBC_SBC_Converter.ToDBC(iv.Value);

                                s = InputValidationAndOptionalParaUpdateFunc.FormateValue(eleName, s, dc.XbrlTaxonomy, im.Decimals, im.Format);
                                
                                cc.Range.Text = s;
                            }
                        }
                    }

                    // The count rises once per item that has any matching mapping, even when none
                    // of those mappings' control ids is in the document.
                    if (eim.Any())
                        itemValues_succeeded++;
                }
            }

            return itemValues_succeeded;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ConvertContextIdPlaceholder(string tTyped)
        {
            // Each "[前N年]" token, with the id's "ctx_D_" or "ctx_I_" prefix before it, is
            // replaced by "ctx_D_PYN" or "ctx_I_PYN". For example, "ctx_D_[前2年]" becomes
            // "ctx_D_PY2"; text outside the token is kept, and an id with neither prefix is
            // returned unchanged.
            if (tTyped.StartsWith("ctx_D_"))
            {
                MatchEvaluator me = new MatchEvaluator(ReplaceContextId_Duration);
                return System.Text.RegularExpressions.Regex.Replace(tTyped, @"(?:(?:^ctx_D_)?\[前(\d+)年\])", me);
            }
            else if (tTyped.StartsWith("ctx_I_"))
            {
                MatchEvaluator me = new MatchEvaluator(ReplaceContextId_Instant);
                return System.Text.RegularExpressions.Regex.Replace(tTyped, @"(?:(?:^ctx_I_)?\[前(\d+)年\])", me);
            }
            return tTyped;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReplaceContextId_Duration(Match m)
        {
            if (m.Groups[1].Success)
            {
                // Group 1 holds the token's digits and is inserted as text, so "[前02年]" keeps "02"
                // and gives "ctx_D_PY02".
                return string.Format("ctx_D_PY{0:0}", m.Groups[1].Value);
            }
            else
            {
                return "ctx_D_CUR";
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReplaceContextId_Instant(Match m)
        {
            if (m.Groups[1].Success)
            {
                // Same as the duration case, with the "ctx_I_" prefix, so "[前3年]" gives
                // "ctx_I_PY3".
                return string.Format("ctx_I_PY{0:0}", m.Groups[1].Value);
            }
            else
            {
                return "ctx_I_CUR";
            }
        }

        /// <summary>
        /// One worksheet table: its Excel name, used to find the Word bookmark, and its body cells.
        /// </summary>
        private class TableData
        {
            public string TableName;

            public List<TableCellData> Data;
        }

        /// <summary>
        /// RowIndex and ColIndex are 1-based positions relative to the table's top-left cell, which
        /// lines up with Word's 1-based table cell indexes.
        /// </summary>
        private class TableCellData
        {
            public int RowIndex;
            public int ColIndex;

            public string Data;
        }

        /// <summary>
        /// Reads the first defined table of every worksheet and collects cells past that table's
        /// first row and first column. Open failures are handled the same way as in
        /// ReadItemValuesFromXlsx.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<TableData> ReadTableDataFromXlsx(string xlsxFile, bool tryRepair = true)
        {
            using (FileStream fileStream = new FileStream(xlsxFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                SpreadsheetDocument doc = null;
                try
                {
                    doc = SpreadsheetDocument.Open(fileStream, false);
                }
                catch (FileFormatException)
                {
                    if (tryRepair)
                    {
                        var tempfile = TryRepairXlsxFile(xlsxFile);
                        if (!string.IsNullOrEmpty(tempfile))
                        {
                            return ReadTableDataFromXlsx(tempfile, false);
                        }
                    }
                    else
                        throw;
                }
                catch (Exception ex)
                {
                    throw new FileFormatException("Xlsx文件格式错误。", ex);
                }

                using (doc)
                {
                    List<TableData> result = new List<TableData>();

                    foreach (WorksheetPart worksheetPart in doc.WorkbookPart.WorksheetParts)
                    {
                        // Only the first table definition on a worksheet is read, and a worksheet
                        // without one adds nothing.
                        var d = worksheetPart.TableDefinitionParts.FirstOrDefault();
                        if (d != null)
                        {
                            var tableName = d.Table.Name.Value;
                            TableData tableData = new TableData { TableName = tableName, Data = new List<TableCellData>() };

                            var tableReference = d.Table.Reference.Value; // A2:D13
                            var matc = Regex.Match(tableReference, @"([A-Z]+\d+):([A-Z]+\d+)");
                            // For reference "B3:E10", tp1 is (2, 3), with the column in X and the
                            // row in Y.
                            var tp1 = ConvertToPoint(matc.Groups[1].Value); // 矩阵左上角的坐标（A1的坐标为1，1）

                            // 只读数据
                            var cells = worksheetPart.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>();
                            // Every cell element of the worksheet is visited, not only those
                            // inside the table reference.
                            foreach (var cell in cells)
                            {
                                var cp = ConvertToPoint(cell.CellReference); // 当前列的坐标

                                // With tp1 at (2, 3), cell "D5" maps to (4, 5), which gives column
                                // 4-2+1 = 3 and row 5-3+1 = 3.
                                var ri = cp.X - tp1.X + 1;  // 列的序号
                                var rc = cp.Y - tp1.Y + 1;  // 行的序号

                                // The table's first row and first column get index 1 and are
                                // skipped; for example, "B5" gives column 1. Cells left of or
                                // above the table give 0 or less and are skipped as well.
                                if (ri <= 1 || rc <= 1)  // 可能是行号或者列标，需要跳过。
                                    continue;

                                // Data is null for a cell element that has no value child.
                                TableCellData cellData = new TableCellData { RowIndex = (int)rc, ColIndex = (int)ri, Data = GetCellValue(doc, cell) };
                                tableData.Data.Add(cellData);
                            }

                            result.Add(tableData);
                        }
                    }

                    return result;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCellValue(SpreadsheetDocument doc, DocumentFormat.OpenXml.Spreadsheet.Cell cell)
        {
            // A cell element without a CellValue child, such as a styled but empty cell, yields
            // null. A shared-string cell is resolved through the shared string table by index, as
            // in the XML-cell reader.
            var cellValue = cell.Elements<DocumentFormat.OpenXml.Spreadsheet.CellValue>().FirstOrDefault();
            if (cellValue != null)
            {
                string text = null;
                if (cell.DataType != null && cell.DataType.Value == DocumentFormat.OpenXml.Spreadsheet.CellValues.SharedString)
                {
                    var ssi = doc.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<DocumentFormat.OpenXml.Spreadsheet.SharedStringItem>().ElementAt(int.Parse(cellValue.Text));
                    if (ssi.Text != null)
                        text = ssi.Text.Text;
                    else
                        text = ssi.InnerText;
                }
                else
                {
                    text = cellValue.Text;
                }

                return text;
            }
            else
                return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Point ConvertToPoint(string cellReference)
        {
            // Column letters are read as base-26 digits with A=1. For example, "AB12" gives 1*26+2
            // = 28 and the point (28, 12). Only uppercase letters match the pattern.
            var m = Regex.Match(cellReference, @"([A-Z]+)(\d+)");

            var tmp1 = 0;
            foreach (var ch in m.Groups[1].Value)
                tmp1 = tmp1 * 26 + (ch - 'A' + 1);
            return new Point(tmp1, int.Parse(m.Groups[2].Value));
        }

        /// <summary>
        /// Writes each table's cells into the Word table under the first bookmark named after it,
        /// and returns how many Word cells got a value. A cell that throws is logged and not
        /// counted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int SetTableData(Document wordDoc, List<TableData> tableDatas)
        {
            int setCount = 0;

            var xm = new XbrlMapping(wordDoc);

            DocumentContext dc = DocumentContext.GetContext(wordDoc);

            foreach (var td in tableDatas)
            {
                // A bookmark matches when its name equals the table name, or matches the table
                // name followed by two underscore-separated numbers. The first match decides, and
                // its numbers give the first cell to fill.
                var bms = wordDoc.Bookmarks.AsEnumerable().Where(b => b.Name == td.TableName || Regex.IsMatch(b.Name, td.TableName + @"_\d+_\d+"));

                var bm = bms.FirstOrDefault();
                if (bm != null)
                {
                    using (var range = bm.Range)
                    {
                        // Only the first Word table inside the bookmark range is filled; a
                        // bookmark range with no table is skipped.
                        if (range.Tables.Count > 0)
                        {
                            var table = range.Tables[1];

                            int firstRow, firstCol;
                            GetFirstCellCoordinate(bm.Name, out firstRow, out firstCol);

                            var cells = table.Range.Cells;
                            foreach (var cell in cells)
                            {
                                // Word cells above the start row or left of the start column are
                                // left alone. With the default start of 2,2, the first row and
                                // first column stay unchanged.
                                if (cell.RowIndex < firstRow || cell.ColumnIndex < firstCol)
                                    continue;

                                // The Excel cell with the same relative row and column fills the
                                // Word cell, so Excel relative (3, 3) goes to Word row 3, column
                                // 3.
                                var v = td.Data.Where(c => c.RowIndex == cell.RowIndex && c.ColIndex == cell.ColumnIndex).FirstOrDefault();
                                if (v != null)
                                {
                                    try
                                    {
                                        SetCellValue(cell, v.Data, xm, dc.XbrlTaxonomy);

                                        setCount++;
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogHelper.LogErrMsg(ex, "向表格单元格赋值失败。");
                                    }
                                }
                            }
                        }

                    }
                }
            }

            return setCount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetFirstCellCoordinate(string bookmarkName, out int rowIndex, out int colIndex)
        {
            // The greedy \w+ must leave two "_number" groups, so the last two numeric segments are
            // used. For example, "T_1_3_2" gives row 3 and column 2.
            var m = Regex.Match(bookmarkName, @"(?:\w+)_(\d+)_(\d+)");
            if (m.Success)
            {
                rowIndex = int.Parse(m.Groups[1].Value);
                colIndex = int.Parse(m.Groups[2].Value);
            }
            else
            {
                // Without those numbers, filling starts at row 2, column 2, matching the first row
                // and column that ReadTableDataFromXlsx skips.
                rowIndex = 2;
                colIndex = 2;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetCellValue(Cell cell, string value, XbrlMapping xbrlMapping, XbrlTaxonomy xbrlTaxonomy)
        {
            // 判断 cell中是否有包含内容控件，只对内容控件赋值。
            using (var r = cell.Range)
            using (var ccs = r.ContentControls)
            {
                // Only the last content control of the cell range is considered. It is dropped
                // when its range is not inside the cell, and the value then goes straight into the
                // cell text.
                var cc = ccs.LastOrDefault();
                if (cc != null && !cc.Range.InRange(r))
                    cc = null;

                SetCellValue(cell, value, cc, xbrlMapping, xbrlTaxonomy);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetCellValue(Cell cell, string value, ContentControl ccInCell, XbrlMapping xbrlMapping, XbrlTaxonomy xbrlTaxonomy)
        {
            // Non-empty values go through ToDBC and null becomes empty text, so every later branch
            // writes a string.
            if (!string.IsNullOrEmpty(value))
                value = DBC_SBC_Converter.ToDBC(value);

            if (value == null)
                value = string.Empty;

            // A cell without a usable control has its whole range text replaced.
            if (ccInCell == null)
            {
                using (new ProcessTimer(Logger.LogHelper, string.Format("行 {0} 列 {1} 没有绑定的内容控件。直接向单元格赋值。", cell.RowIndex, cell.ColumnIndex), 0))
                using (var r = cell.Range)
                {
                    r.Text = value;
                }
            }
            else
            {
                // A control with locked contents is logged and left unchanged. No exception is
                // thrown, so SetTableData still counts the cell.
                if (ccInCell.LockContents)
                {
                    Logger.LogHelper.LogErrMsg("行 " + cell.RowIndex + " 列 " + cell.ColumnIndex + " 绑定的内容控件不允许修改。不进行数据导入。");
                }
                else
                {
                    WdContentControlType ccType = ccInCell.Type;
                    // Only text, rich text and combo box controls are written. Other control types
                    // are left unchanged without a log entry.
                    if (ccType == WdContentControlType.wdContentControlText ||
                        ccType == WdContentControlType.wdContentControlRichText ||
                        ccType == WdContentControlType.wdContentControlComboBox)
                    {
                        
                        try
                        {
                            // A value identical to the control's placeholder text clears the
                            // control instead of storing that text as content.
                            if (ccInCell.PlaceholderText != null && ccInCell.PlaceholderText.Value == value)
                            {
                                ccInCell.Range.Text = "";
                            }
                            else
                            {
                                if (ccType == WdContentControlType.wdContentControlText || ccType == WdContentControlType.wdContentControlRichText)
                                {
                                    try
                                    {
                                        // Text and rich text controls get the mapping-based
                                        // format. A failure here is swallowed, so the cell is
                                        // still counted.
                                        ccInCell.Range.Text = Format(ccInCell, xbrlMapping, xbrlTaxonomy, value);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                else
                                    ccInCell.Range.Text = value;
                            }
                        }
                        catch
                        {
                            // Errors from the placeholder check or from writing a combo box are
                            // logged as a wrong control type.
                            Logger.LogHelper.LogErrMsg("行 " + cell.RowIndex + " 列 " + cell.ColumnIndex + " 绑定的内容控件的类型不正确。不进行数据导入。");
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string Format(ContentControl contentControl, XbrlMapping xbrlMapping, XbrlTaxonomy xbrlTaxonomy, string content)
        {
            // The mapping is found by the control's ID. Only an ItemMapping supplies the element
            // name, decimals and format, so any other mapping, or none, returns the content as
            // given.
            var im = xbrlMapping.FindMappingByCC(contentControl.ID) as ItemMapping;
            if (im != null)
            { 
               return InputValidationAndOptionalParaUpdateFunc.FormateValue(im.EleName, content, xbrlTaxonomy, im.Decimals, im.Format);
            }
            return content;
        }
    }
}
