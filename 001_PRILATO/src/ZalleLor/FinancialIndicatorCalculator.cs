/*
 * Fills the placeholder cells of an Excel indicator template with values taken from XBRL facts.
 * The constructor finds the template, which must exist, and flattens the facts of this year's and
 * last year's instances. Calculate then takes one of two paths. It either copies the template into
 * a new temporary directory and rewrites its placeholder cells in place, or it pairs template
 * sheets with same-named sheets of an existing workbook and writes into the cells at the same
 * references. Both paths resolve each "$_..._$" token through ReplaceVarValue, which searches this
 * year's facts before last year's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Text.RegularExpressions;
using System.Windows;
using DFC = DocumentFormat.OpenXml.Spreadsheet;
using XBRLKernel;
using DocumentFormat.OpenXml.Validation;

using XX = DocumentFormat.OpenXml;

namespace ZalleLor
{
    public class FinancialIndicatorCalculator
    {
        /// <summary>
        /// Full path of the template workbook, chosen in the constructor and checked to exist
        /// before any other field is set.
        /// </summary>
        string templateFile = null;
        /// <summary>
        /// When null or empty, Calculate builds a new workbook; otherwise this file is opened and
        /// updated.
        /// </summary>
        string existingXlsx = null;
        /// <summary>
        /// Base year added to the signed offset of each "Year(±n)" placeholder in a context name.
        /// </summary>
        int reportYear;
        XbrlInstance thisYearReport = null;
        XbrlInstance lastYearReport = null;
        /// <summary>
        /// Flattened facts of this year's report, searched before lastYearFacts.
        /// </summary>
        List<Fact> thisYearFacts = null;
        /// <summary>
        /// Never null after construction: an empty list stands in when no last-year report is
        /// given, so lookups just miss.
        /// </summary>
        List<Fact> lastYearFacts = null;
        /// <summary>
        /// reportType picks one of two template file names by exact string match, and any other
        /// value gets the default template. thisYearReport must be non-null because its Facts are
        /// read here.
        /// </summary>
        public FinancialIndicatorCalculator(string reportType, int reportYear,XbrlInstance thisYearReport, string existingXlsx = null, XbrlInstance lastYearReport = null)
        {
            string tmpl = null;
            if (reportType == "合作社")
                tmpl = "合作社.xlsx";
            else
                tmpl = "业务及财务指标表.xlsx";
            templateFile = Path.Combine(
                PRILATO.Common.Utils.DllPathHelper.GetDllLocation(),
                "jrzbbig",
                tmpl);
            // Throws before any field is assigned, so a missing template stops construction
            // entirely.
            if (!File.Exists(templateFile))
            {
                throw new Exception("缺少模板文件");
            }
                
            this.existingXlsx = existingXlsx;
            this.reportYear = reportYear;
            this.thisYearReport = thisYearReport;
            this.lastYearReport = lastYearReport;
            thisYearFacts = FectchAllFacts(this.thisYearReport.Facts);
            if (this.lastYearReport != null)
            {
                lastYearFacts = FectchAllFacts(this.lastYearReport.Facts);
            }
            else
            {
                lastYearFacts = new List<Fact>();
            }

        }
        /// <summary>
        /// Returns the path of the workbook that was written: a fresh temporary copy, or the
        /// existingXlsx path itself.
        /// </summary>
        public string Calculate()
        {
            if (string.IsNullOrEmpty(existingXlsx))
            {
                return GenerateNewXlsx();
            }
            else
            {
                return UpdateToExistingXlsx(existingXlsx);
            }
        }
        private string GenerateNewXlsx()
        {
            // A new GUID directory lets the copy keep the template's file name without colliding
            // with earlier runs, since File.Copy throws when the target exists.
            string td = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            if (!Directory.Exists(td)) Directory.CreateDirectory(td);
            string tempFileName = Path.Combine(td, Path.GetFileName(templateFile));
            File.Copy(templateFile, tempFileName);
            SpreadsheetDocument tplDoc = null;
            using (FileStream templateStream = new FileStream(tempFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                tplDoc = SpreadsheetDocument.Open(templateStream, true);
                // A shared-string cell stores an index into this table as its text, so ssid below
                // selects the item by position.
                var sstItems = tplDoc.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>();
                var ls = tplDoc.WorkbookPart.WorksheetParts;
                MatchEvaluator fnrVarVal = new MatchEvaluator(ReplaceVarValue);
                foreach (var sheet in ls)
                {
                    var allCells = sheet.Worksheet.Descendants<Cell>();
                    foreach (var c in allCells)
                    {
                        if (c.DataType != null && c.DataType == CellValues.SharedString)
                        {
                            int ssid = 0;
                            string idStr = c.InnerText;
                            if (int.TryParse(idStr, out ssid))
                            {
                                SharedStringItem s = sstItems.ElementAt(ssid);
                                // Only direct Text children are read, so a string stored as
                                // formatted runs is not scanned for tokens.
                                var allT = s.Elements<Text>();
                                foreach (Text t in allT)
                                {
                                    Match mm = Regex.Match(t.Text, @"\$_.*?_\$");
                                    if (mm.Success)
                                    {
                                        // Every token in the text goes through ReplaceVarValue,
                                        // which returns the token unchanged when it cannot resolve
                                        // it.
                                        string nv = Regex.Replace(t.Text, @"\$_.*?_\$", fnrVarVal);
                                        // One unresolved token blanks the whole cell. For example,
                                        // "$_a--c>##x_$+$_b--c>##y_$" becomes empty if no fact b
                                        // exists, and "SUM(1,2)" becomes the formula "=SUM(1,2)".
                                        if (Regex.Match(nv, @"\$_.*?_\$").Success)
                                            nv = string.Empty;
                                        else if (Regex.Match(nv, @"^[A-Z]+\(").Success)
                                            nv = "=" + nv;
                                        // Switching off SharedString stops the cell's text from
                                        // being read as a string-table index once it holds a value
                                        // or formula.
                                        c.DataType = CellValues.Number;
                                        if (nv.StartsWith("="))
                                        {
                                            if (c.CellFormula != null)
                                                c.CellFormula.Text = nv.Substring(1);
                                            else
                                                c.CellFormula = new CellFormula() { Text = nv.Substring(1) };
                                        }
                                        else
                                        {
                                            c.CellValue.Text = nv;
                                        }
                                        // Only the first Text element holding a token is used for
                                        // a cell.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Saved and closed inside the using block so the package is written before the
                // stream is disposed. The temporary directory is not deleted here.
                tplDoc.Save();
                tplDoc.Close();
            }
            return tempFileName;
        }
        /// <summary>
        /// The template is opened read-only and only its cells are read. All writes go to the
        /// existing workbook, at the same cell references as the template's placeholder cells.
        /// </summary>
        private string UpdateToExistingXlsx(string exisingXlsx)
        {
            using (FileStream existingStream = new FileStream(existingXlsx, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                using (FileStream templateStream = new FileStream(templateFile, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    SpreadsheetDocument existingDoc = SpreadsheetDocument.Open(existingStream, true);
                    SpreadsheetDocument tplDoc = SpreadsheetDocument.Open(templateStream, false);

                    ///第一步，寻找 tpl VAR， 有，继续：没有. 不处理，换下一个tpl var。
                    ///第二步，寻找tpl 中的值，有填充。
                    ///第三步，将所有 tplVAR 用取到的值（或空字符串) 替换
                    
                    
                    Dictionary<WorksheetPart, WorksheetPart> mss = GetSheetMapping(tplDoc, existingDoc);
                    // Thrown when no template sheet name appears in the existing workbook, so
                    // nothing would be written.
                    if (mss.Count == 0)
                    {
                        throw new Exception("当前xlsx表格中未发现任何'业务及财务指标表'");
                    }
                    var sstItems = tplDoc.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>();
                    
                    MatchEvaluator fnrVarVal = new MatchEvaluator(ReplaceVarValue);
                    foreach (var mapping in mss)
                    {
                        var tplCells = mapping.Key.Worksheet.Descendants<Cell>();
                        // Searched again for every placeholder cell by GetMappedCell.
                        var targetCells = mapping.Value.Worksheet.Descendants<Cell>();
                        foreach (var c in tplCells)
                        {
                            if (c.DataType != null && c.DataType == CellValues.SharedString)
                            {
                                int ssid = 0;
                                string idStr = c.InnerText;
                                if (int.TryParse(idStr, out ssid))
                                {
                                    SharedStringItem s = sstItems.ElementAt(ssid);
                                    var allT = s.Elements<Text>();
                                    foreach (Text t in allT)
                                    {
                                        Match mm = Regex.Match(t.Text, @"\$_.*?_\$");
                                        if (mm.Success)
                                        {
                                            string nv = Regex.Replace(t.Text, @"\$_.*?_\$", fnrVarVal);
                                            if (Regex.Match(nv, @"\$_.*?_\$").Success)
                                                nv = string.Empty;
                                            else if (Regex.Match(nv, @"^[A-Z]+\(").Success)
                                                nv = "=" + nv;
                                            //第三步，寻找其他xlsx 中 的对应的指标行, 写置值
                                            Cell c_target = GetMappedCell(targetCells, c);
                                            // With no cell at that reference in the target sheet,
                                            // continue moves to the next Text element of the same
                                            // string, so the value is dropped.
                                            if (c_target == null)
                                            {
                                                continue;
                                            }
                                            c_target.DataType = CellValues.Number;

                                            if (nv.StartsWith("="))
                                            {
                                                if (c_target.CellFormula != null)
                                                    c_target.CellFormula.Text = nv.Substring(1);
                                                else
                                                    c_target.CellFormula = new CellFormula() { Text = nv.Substring(1) };
                                            }
                                            else
                                            {
                                                // Unlike the new-file path, a missing CellValue is
                                                // created, because the target cell may be empty.
                                                if (c_target.CellValue != null)
                                                    c_target.CellValue.Text = nv;
                                                else
                                                    c_target.CellValue = new CellValue() { Text = nv };
                                            }

                                            break;
                                        }
                                    }

                                }
                            }
                        }
                       
                    }
                    // Only the existing document is saved; the template package is never changed.
                    existingDoc.Save();
                    existingDoc.Close();
                }
            }
            return exisingXlsx;
        }

        /// <summary>
        /// Keys are template sheet parts and values are the existing workbook's parts with the same
        /// sheet name. Template sheets with no match are left out, and extra sheets in the existing
        /// workbook are not touched.
        /// </summary>
        private Dictionary<WorksheetPart, WorksheetPart> GetSheetMapping(SpreadsheetDocument templateDoc, SpreadsheetDocument existingDoc)
        {
            Dictionary<WorksheetPart, WorksheetPart> workbookMapping = 
                new Dictionary<WorksheetPart, WorksheetPart>();
            var sheetPartDicOfTemplate = GetSheetPartDic(templateDoc);
            var sheetPartDicOfExistingXlsx = GetSheetPartDic(existingDoc);
            foreach (KeyValuePair<string, WorksheetPart> pair in sheetPartDicOfTemplate)
            {
                WorksheetPart existingWorkbookWax = null;
                if (sheetPartDicOfExistingXlsx.TryGetValue(pair.Key, out existingWorkbookWax))
                    workbookMapping[pair.Value] = existingWorkbookWax;
            }
            return workbookMapping;
        }
        /// <summary>
        /// Each worksheet part is matched to its Sheet entry through the relationship id. A part
        /// with no Sheet entry is omitted, and names are compared by the dictionary's default
        /// case-sensitive comparer.
        /// </summary>
        private Dictionary<string, WorksheetPart> GetSheetPartDic(SpreadsheetDocument doc)
        {
            Dictionary<string, WorksheetPart> _dic =
                new Dictionary<string, WorksheetPart>();
            var allSheets = doc.WorkbookPart.Workbook.Descendants<Sheet>();
            var sheetParts = doc.WorkbookPart.WorksheetParts;
            foreach (WorksheetPart sheetPart in sheetParts)
            {
                string sheetId = doc.WorkbookPart.GetIdOfPart(sheetPart);
                Sheet s = allSheets.FirstOrDefault(se => (string)se.Id == sheetId);
                if (s != null)
                {
                    _dic[s.Name.Value] = sheetPart;
                }
            }
            return _dic;
        }
        /// <summary>
        /// A linear search on the exact A1 reference string, such as "C5" in both sheets. It
        /// returns null when the target sheet has no such cell.
        /// </summary>
        private Cell GetMappedCell(IEnumerable<Cell> cellsOfExistingXlsx, Cell cellOfTemplate)
        {
            Cell rt = cellsOfExistingXlsx.FirstOrDefault(
                c => c.CellReference.Value == cellOfTemplate.CellReference.Value);
            return rt;

        }
        private string ReplaceVarValue(Match match)
        {
            string matchValue = match.Value;
            // Returning the token unchanged is what lets the caller detect an unresolved token and
            // blank the cell.
            var ret = matchValue;
            // A variable is "$_element--context>##label_$": group 1 is the element name, compared
            // with the fact name, group 2 the context name, up to the ">" run.
            Match m = Regex.Match(matchValue, @"\$_(.+?)--(.*)>+##.+_\$");
            if (m.Success)
            {
                string eleName = m.Groups[1].Value;
                string contextRef = m.Groups[2].Value;
                // Turns a context like "Year(-1)..." into one with a concrete year before facts
                // are compared.
                contextRef = GetContextDatePart(contextRef,reportYear);
                // Only Item facts can match, so tuples kept in the flattened lists are passed over
                // here.
                Fact f1 = thisYearFacts.FirstOrDefault((f) => (f is XBRLKernel.Item) && f.Name == eleName && ContextNameEq((f as XBRLKernel.Item).ContextRefName, contextRef));
                if (f1 == null) f1 = lastYearFacts.FirstOrDefault((f) => (f is XBRLKernel.Item) && f.Name == eleName && ContextNameEq((f as XBRLKernel.Item).ContextRefName, contextRef));
                if (f1 != null)
                {
                    // The fact's value text is written as-is, with no number formatting.
                    return (f1 as XBRLKernel.Item).Value;
                }
                return ret;
            }
            else return ret;
        }
        /// <summary>
        /// The first test is a case-insensitive equality. Failing that, each name loses everything
        /// before its first underscore (when that underscore is not at position 0) and the
        /// remainders are compared. For example, "abc_D1" and "xyz_D1" both reduce to "_D1" and
        /// match.
        /// </summary>
        static bool ContextNameEq(string ctxName1, string ctxName2)
        {
            if (string.Equals(ctxName1, ctxName2, StringComparison.OrdinalIgnoreCase)) return true;
            int p1 = ctxName1.IndexOf('_');
            if (p1 > 0)
                ctxName1 = ctxName1.Substring(p1);

            int p2 = ctxName2.IndexOf('_');
            if (p2 > 0)
                ctxName2 = ctxName2.Substring(p2);
            return string.Equals(ctxName1, ctxName2, StringComparison.OrdinalIgnoreCase);
        }
        static string GetContextDatePart(string contextDatePlaceholder, int reportYear)
        {
            // Each year placeholder with an offset, "Year(-1)" as in "Year(-1)1231term2", is
            // replaced by reportYear plus the offset (group 1): "20191231term2", the context id an
            // exported XBRL file of last year's report uses. Text without one passes through
            // unchanged, as "Year1231term2", the context name of the facts of this year's report
            // that the add-in exports.
            string yearPattern = @"Year\(([-+]\d+)\)";

            if (Regex.IsMatch(contextDatePlaceholder, yearPattern))
            {
                MatchEvaluator yearEvaluator = (m) =>
                {
                    if (m.Groups[1].Success)
                    {
                        string g = m.Groups[1].Value.Replace("y_", "");
                        // int.Parse accepts the sign, so "Year(+1)" gives reportYear plus one and
                        // "Year(-2)" gives reportYear minus two.
                        int y = reportYear + int.Parse(g);
                        return y.ToString();
                    }
                    else
                    {
                        return reportYear.ToString();
                    }
                };

                // Every year placeholder in the name is replaced, not just the first one.
                return Regex.Replace(contextDatePlaceholder, yearPattern, yearEvaluator);
            }
            else return contextDatePlaceholder;
        }
        /// <summary>
        /// The result keeps every top-level fact, tuples included, in order, followed by each
        /// tuple's nested facts, reached recursively. A null list gives an empty result. Because
        /// lookups take the first match, a top-level fact wins over a nested one with the same name
        /// and context.
        /// </summary>
        private List<Fact> FectchAllFacts(List<Fact> fatherLists)
        {
            List<Fact> ls = new List<Fact>();
            if(fatherLists!=null)
            {
                 ls.AddRange(fatherLists);
                foreach(var f in fatherLists)
                {
                    if(f is XBRLKernel.Tuple)
                    {
                        XBRLKernel.Tuple t =f as XBRLKernel.Tuple;
                        ls.AddRange(FectchAllFacts(t.Facts));
                    }
                }
            }
            return ls;
        }
    }
}
