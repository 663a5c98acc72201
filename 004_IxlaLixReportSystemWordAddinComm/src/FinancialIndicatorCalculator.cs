/*
 * Fills an Excel workbook's placeholder cells with values taken from XBRL reports. The constructor
 * flattens the facts of the current-year report and of the optional prior-year report, including
 * facts nested inside tuples. Calculate then opens the workbook, finds shared-string cells whose
 * text matches ContextVarValueRegex, and replaces each match through ReplaceVarValue.
 * ReplaceVarValue splits a placeholder into an element name and a context reference, turns a
 * "today" date placeholder into a year via GetContextDatePart, and looks the item up in the
 * current-year facts before the prior-year ones. The resolved text is written back to the cell as
 * a number or a formula.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using IxlaLix.ReportSystem.Common;
using XBRLKernel;
using Item = XBRLKernel.Item;
using Tuple = XBRLKernel.Tuple;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public partial class FinancialIndicatorCalculator
    {
        /// <summary>
        /// Path of the workbook; Calculate opens it for exclusive read-write access, so it fails if
        /// another process holds the file open.
        /// </summary>
        string xlsx;
        /// <summary>
        /// Base year used to turn "today" context placeholders into concrete years.
        /// </summary>
        int reportYear;
        XbrlInstance thisYearReport;
        XbrlInstance lastYearReport;

        /// <summary>
        /// Flattened fact lists searched by ReplaceVarValue; the prior-year list is empty rather
        /// than null when no prior report is given, so the fallback lookup needs no null check.
        /// </summary>
        List<Fact> thisYearFacts;
        List<Fact> lastYearFacts;

        /// <summary>
        /// 财务指标计算
        /// </summary>
        public FinancialIndicatorCalculator(string xlsxFilePath, int reportYear, XbrlInstance thisYearReport, XbrlInstance lastYearReport = null)
        {
            this.xlsx = xlsxFilePath;
            this.reportYear = reportYear;
            this.thisYearReport = thisYearReport;
            this.lastYearReport = lastYearReport;

            // thisYearReport must not be null here, since its Facts are read unconditionally.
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
        /// 开始计算
        /// </summary>
        public void Calculate()
        {
            SpreadsheetDocument doc = null;
            using (FileStream fs = new FileStream(xlsx, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                doc = SpreadsheetDocument.Open(fs, true);

                // Shared strings are looked up by the index stored in each cell.
                IEnumerable<SharedStringItem> sharedStrings = doc.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>();

                MatchEvaluator matchEvaluator = new MatchEvaluator(ReplaceVarValue);

                foreach (WorksheetPart worksheetPart in doc.WorkbookPart.WorksheetParts)
                {
                    IEnumerable<Cell> cells = worksheetPart.Worksheet.Descendants<Cell>();
                    foreach (Cell cell in cells)
                    {
                        // Only shared-string cells can hold placeholders; cells with inline or
                        // numeric values are skipped.
                        if (cell.DataType != null && cell.DataType == CellValues.SharedString)
                        {
                            string sharedIndex = cell.InnerText;
                            int siIdx;
                            if (int.TryParse(sharedIndex, out siIdx))
                            {
                                // The shared string itself is left unchanged and only this cell is
                                // rewritten, so each cell that shares the same string is processed
                                // on its own.
                                SharedStringItem s = sharedStrings.ElementAt(siIdx);
                                IEnumerable<Text> texts = s.Elements<Text>();
                                foreach (Text text in texts)
                                {
                                    Match match = Regex.Match(text.Text, ContextVarValueRegex);
                                    if (match.Success)
                                    {
                                        // Every placeholder in the text is replaced, so a text
                                        // with several placeholders becomes one expression, for
                                        // example a sum of two values.
                                        string matchStr = Regex.Replace(text.Text, ContextVarValueRegex, matchEvaluator);

                                        // ReplaceVarValue returns an unresolved placeholder
                                        // unchanged, so a remaining match means at least one value
                                        // was not found, and the cell is blanked instead of
                                        // showing placeholder text.
                                        if (Regex.Match(matchStr, ContextVarValueRegex).Success)
                                        {
                                            matchStr = string.Empty;
                                        }
                                        else if (Regex.Match(matchStr, FormulaRegex).Success)
                                        {
                                            matchStr = "=" + matchStr; //公式没有等于号
                                        }

                                        // The cell is switched to a number type because its
                                        // content is now a value or a formula, not a shared-string
                                        // index.
                                        cell.DataType = CellValues.Number;
                                        
                                        if (matchStr.StartsWith("="))
                                        {
                                            if (cell.CellFormula != null)
                                            {
                                                // The stored formula text omits the leading equals
                                                // sign.
                                                cell.CellFormula.Text = matchStr.Substring(1);
                                            }
                                            else
                                            {
                                                cell.CellFormula = new CellFormula() { Text = matchStr.Substring(1) };
                                            }
                                        }
                                        else
                                        {
                                            cell.CellValue.Text = matchStr;
                                        }

                                        // Only the first matching Text run of the shared string is
                                        // used for a cell.
                                        break;
                                    }
                                }
                            }
                        }

                    }
                }

                //保存
                doc.Save();
                // Save has already written the changes into the open stream before the using block
                // disposes it.
                doc.Close();
            }
        }

        /// <summary>
        /// 替换变量的值
        /// </summary>
        private string ReplaceVarValue(Match match)
        {
            // Returns either the item's value or the original placeholder text, which Calculate
            // treats as unresolved.
            string matchStr = match.Value;

            Match m = Regex.Match(matchStr, FinancialIndicatorCalculator.ContextVarRegex);
            if (m.Success)
            {
                string eleName = m.Groups[1].Value;
                string contextRef = m.Groups[2].Value;
                contextRef = GetContextDatePart(contextRef, reportYear); //context里面的日期变量替换为真实日期

                // Matches on element name and resolved context name; tuples are skipped because
                // they carry no value. Current-year facts take precedence over prior-year facts.
                Fact f = thisYearFacts.FirstOrDefault(lx => lx is Item && lx.Name == eleName && ((Item)lx).ContextRefName == contextRef);

                if (f == null)
                {
                    f = lastYearFacts.FirstOrDefault(ly => ly is Item && ly.Name == eleName && ((Item)ly).ContextRefName == contextRef);
                }

                if (f != null)
                {
                    return ((Item)f).Value;
                }
                else
                {
                    return matchStr;
                }
            }
            else
            {

                return matchStr;
            }
        }

        /// <summary>
        /// 从早期的上下文里面获取真实的日期的片段
        /// </summary>
        /// <param name="contextDatePlaceholder">contextRef的日期片段占位符，如today+3，，,,,,today-3d,,,,,today-3m,,,,,,today-3</param>
        private static string GetContextDatePart(string contextDatePlaceholder, int reportYear)
        {
            // The whole string must match: "today" or "today+N", either with an optional d, m or y
            // suffix. With reportYear 2020, "today+3" becomes "2023", and "today" or "todaym"
            // becomes "2020", so the suffix is dropped. A minus form such as "today-3" does not
            // match and is returned unchanged.
            string regex = @"^today(\+(\d+))?(d|m|y)?$";
            if (Regex.IsMatch(contextDatePlaceholder, regex))
            {
                MatchEvaluator me = m =>
                {
                    if (m.Groups[1].Success)
                    {
                        string p1 = m.Groups[1].Value.Replace("+", "");
                        // int.Parse throws if the digits exceed the int range.
                        return (reportYear + int.Parse(p1)).ToString();
                    }
                    else
                    {
                        return reportYear.ToString();
                    }
                };
                return Regex.Replace(contextDatePlaceholder, regex, me);
            }

            return contextDatePlaceholder;
        }

        /// <summary>
        /// Returns the top-level facts first, then the contents of each tuple in turn, recursively;
        /// tuples stay in the list alongside their children. A null list gives an empty result.
        /// </summary>
        private List<Fact> FectchAllFacts(List<Fact> fatherLists)
        {
            List<Fact> facts = new List<Fact>();
            if (fatherLists != null)
            {
                facts.AddRange(fatherLists);
                foreach (Fact fact in fatherLists)
                {
                    if (fact is Tuple)
                    {
                        Tuple tuple = fact as Tuple;
                        facts.AddRange(FectchAllFacts(tuple.Facts));
                    }
                }
            }
            return facts;
        }
    }
}
