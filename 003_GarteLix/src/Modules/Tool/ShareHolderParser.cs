/*
 * Turns the text of a PDF into comma-separated rows: each page's text is sliced between a
 * six-digit start marker and the first of several section headings, and the slice is cut into rows
 * at numbered markers. Rows are then split on spaces and repaired toward ten columns. StartParse
 * drives the work page by page and raises ProcessStatusChanged before the first page and after
 * each one. Every page appends to one shared result builder. The header row is written once per
 * parser, and failed rows plus a count of rows assumed missing go into the error builder.
 * FormatRecordLine and FixColArray are a second row formatter that quotes each value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Foxit.PDF;
using System.Text.RegularExpressions;
using System.Globalization;

namespace GarteLix.Modules.Tool
{
    public class ShareHolderParser : IDisposable
    {
        private string pdfPath;
        /// <summary>
        /// Opened from pdfPath by StartParse and closed by Dispose; between the two, pages are
        /// loaded from it on demand.
        /// </summary>
        private Foxit.PDF.Document doc;

        /// <summary>
        /// Accumulates every emitted CSV line across all pages; Result returns a snapshot string of
        /// it.
        /// </summary>
        private System.Text.StringBuilder result;
        /// <summary>
        /// Starts with an eight-character header written by the constructor, so any length above 8
        /// means at least one row failed.
        /// </summary>
        private StringBuilder errorResult;

        /// <summary>
        /// Used only by FixColArray's long and double parsing, so values with signs, thousand
        /// separators, a decimal point or a currency symbol still count as numeric.
        /// </summary>
        private NumberStyles style;
        private CultureInfo culture;

        /// <summary>
        /// Set once the header row is written so that later rows and later pages do not repeat it.
        /// </summary>
        private bool isTitle = false;

        /// <summary>
        /// Running total, over all pages, of rows assumed missing when a page's next row marker was
        /// not found; reported at the end of the last page.
        /// </summary>
        private int numSkip = 0;

        /// <summary>
        /// Handlers receive the same ProcessStatus instance every time, mutated in place between
        /// calls.
        /// </summary>
        public event Action<ProcessStatus> ProcessStatusChanged;

        public class ProcessStatus
        {
            public int TotalPage;

            public int ParsedPage;

            public double? ParsedPercentage 
            {
                get
                {
                    if (TotalPage == 0)
                    {
                        return null;
                    }
                    else
                    {
                        // For example, 3 of 8 pages parsed gives 37.5; with no pages the value is
                        // null rather than a division by zero.
                        return (double)this.ParsedPage / this.TotalPage * 100.0;
                    }
                }
            }
        }

        /// <summary>
        /// Created fresh by each StartParse call and reused for every event of that run.
        /// </summary>
        private ProcessStatus processStatus;

        /// <summary>
        /// 封装了foxit
        /// </summary>
        public ShareHolderParser(string pdfPath)
        {
            result = new StringBuilder();
            errorResult = new StringBuilder();

            // Parsing rules shared by FixColArray; the current culture decides which characters
            // count as separators and currency signs.
            style = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                                     | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign
                                     | NumberStyles.AllowDecimalPoint |
                                     NumberStyles.AllowThousands | NumberStyles.AllowCurrencySymbol;
            culture = CultureInfo.CurrentCulture;
            this.pdfPath = pdfPath;
            doc = new Foxit.PDF.Document();
            // This header makes the error log exactly 8 characters long, which the last-page check
            // relies on.
            errorResult.Append("页码 -> 错误");
        }

        /// <summary>
        /// Loads the library and, only if that succeeds, the system fonts; the result of Load is
        /// not reported to the caller.
        /// </summary>
        public static void Init()
        {
            bool lib = Foxit.Library.Load("<FOXIT_SN>", "<FOXIT_KEY>");
            if (lib)
            {
                //加载系统字体
                Foxit.Library.LoadSystemFonts();
            }
        }

        /// <summary>
        /// Throws if the library reports an error after loading the file. Otherwise every page is
        /// parsed in order, and the output is appended to result.
        /// </summary>
        public void StartParse()
        {
            doc.LoadFromFilePath(pdfPath, "", 0);
            Foxit.ErrorCode code = Foxit.Library.GetLastError();
            if (code != Foxit.ErrorCode.e_ErrSuccess)
            {
                throw new Exception(string.Format("pdf读取错误，错误码{0}",code));
            }
            processStatus = new ProcessStatus();           
            int pageCount = doc.CountPages();
            processStatus.TotalPage = pageCount;
            // Fires once with TotalPage set and ParsedPage at 0, before any page is read, so
            // listeners can size a progress display.
            OnProcessStatusChanged(processStatus);
            if (pageCount == 0)
            {
                return;
            }
            else
            {
                for (int i = 0; i < pageCount; i++)
                {
                    // Only the final page is flagged, because its rows end at a numbered section
                    // heading instead of running on to the page end.
                    ParsePage(doc, i, result,i==pageCount-1);
                    processStatus.ParsedPage++;
                    OnProcessStatusChanged(processStatus);
                }
            }
        }

        /// <summary>
        /// 解析单页
        /// </summary>
        /// <param name="doc">foxit对象</param>
        /// <param name="pageIndex">页码，从0开始</param>
        /// <param name="result">持久保存</param>
        private void ParsePage(Foxit.PDF.Document doc, int pageIndex, StringBuilder result, bool isLastPage = false)
        {
            // Extracts every character of the page as one string; all later slicing works on
            // character offsets into it.
            Foxit.PDF.Page page = doc.LoadPage(pageIndex, 0, null);
            Foxit.PDF.TextPage textPage = page.LoadTextPage(0);
            int count = textPage.CountChars();
            CharRange cr = new Foxit.PDF.CharRange(0, count);
            string txt = textPage.GetChars(cr);

            // Finds six digits that directly follow a date ending in "日。"; the lookbehind keeps
            // the date out of the match, so the slice begins at the digits.
            Match matStart = Regex.Match(txt, @"(?<=月\d+日。)\d{6}");
            
            // Stops at whichever listed section heading appears first in the text; if either
            // marker is missing, the page adds nothing.
            Match matEnd = Regex.Match(txt, @"持续价值回报预案|5.6.4派息|5.6.3股份回购|5.6.2现金分红|5.6.1分红政策|5.5违规担保情况|5.4违规对外担保情况|5.3非经营性资金占用及清偿情况");
            if (matStart.Success && matEnd.Success)
            {
                int start = matStart.Index;
                // Ends one character before the heading, so Substring(start, end - start) drops
                // that character too.
                int end = matEnd.Index - 1;
                if (end > start)
                {
                    string txtGOr = txt.Substring(start, (end - start));
                    // Text before the start marker; the check below on it picks which column
                    // layout and formatter the page's rows use.
                    string head = txt.Substring(0, start);
                    if (isLastPage)
                    {
                        int indexByte = txtGOr.IndexOf("5.6.1");
                        string lastStr = txtGOr.Substring(indexByte);
                        // Takes the text from four characters into the "5.6.1" marker up to
                        // "5.6.2", trimmed.
                        string lastStrDouble = lastStr.Substring(lastStr.IndexOf("5.6.1") + 4, lastStr.IndexOf("5.6.2") - lastStr.IndexOf("5.6.1") - 4).Trim();
                        // The row count is the single last character of that text; if it ends in
                        // "4", four rows are cut from the page.
                        int num = Convert.ToInt32(lastStrDouble.Substring(lastStrDouble.Length - 1, 1));
                        for (int i = 1; i <= num; i++)
                        {
                            int indexChap1 = 0;
                            // The final row stops two characters before the "5.6.1" marker inside
                            // the slice.
                            int indexChap2 = indexByte - 2;
                            if (i != 1)
                            {
                                // Row numbers run ten per page, so on page index 2 the third row
                                // is 23 and the marker searched for is digits, ".23.", digits. The
                                // start offset is moved two characters past the match.
                                indexChap1 = IndexOfPattern(txtGOr, @"\d+\." + (pageIndex * 10 + i) + @"\.\d+") + 2;
                            }

                            if (i != num)
                            {
                                indexChap2 = IndexOfPattern(txtGOr, @"\d+\." + (pageIndex * 10 + i + 1) + @"\.\d+");
                            }

                            string output = txtGOr.Substring(indexChap1, indexChap2 - indexChap1);
                            // Pages whose leading text contains this marker use the alternate
                            // title order and FormatLine2015; the others use FormatLine.
                            if (head.Contains("经营者股权激励《"))
                            {
                                if (!isTitle)
                                {
                                    // The two title rows differ only in the order of the third and
                                    // fourth column names, matching the two formatters.
                                    string[] title = { "证券代码", "股票简称", "相关证券", "相关证券简称", "实施股权激励的公司名称", "是否属于控股股东、实际控制人的亲属", "所占比例", "高级管理人员", "股权激励或预留部分的激励对象", "人数" };
                                    result.AppendLine(string.Join(",", title));
                                    isTitle = true;
                                }
                                result.AppendLine(this.FormatLine2015(output,pageIndex*10+i));
                            }
                            else
                            {
                                if (!isTitle)
                                {
                                    string[] title = { "证券代码", "股票简称", "相关证券", "实施股权激励的公司名称", "相关证券简称", "是否属于控股股东、实际控制人的亲属", "所占比例", "高级管理人员", "股权激励或预留部分的激励对象", "人数" };
                                    result.AppendLine(string.Join(",", title));
                                    isTitle = true;
                                }
                                result.AppendLine(this.FormatLine(output,pageIndex*10+i));
                            }
                        }
        
                        // After the numbered rows, the first two carriage-return-separated lines
                        // after "5.6.1" are written with their space-separated words as columns,
                        // wrapped in commas.
                        string[] content = lastStr.Replace("5.6.1", "").Split('\r');
                        for (int i = 0; i < 2; i++)
                        {
                            string line = content[i];
                            string[] cols = line.Split(' ');
                            result.AppendLine("," + string.Join(",", cols) + ",");
                        }

                         if (errorResult.ToString().Length > 8)
                         {
                             // Appends the error log to the result only when a row actually
                             // failed.
                             result.Append(@"\d+\." + errorResult.ToString());
                         }

                         if (numSkip>0)
                         {
                             // Reports how many rows were treated as absent across the whole
                             // document.
                             result.Append("  经过修复匹配" + numSkip + "行，少么？");
                         }

                    }
                    else
                    {
                        bool isDouble = false;
                        // Ordinary pages are assumed to carry ten numbered rows.
                        int num = 10;
                        for (int i = 1; i <= num; i++)
                        {
                            int indexChap1 = 0;
                            int indexChap2 = txtGOr.Length - 1;

                            if (i != 1)
                            {
                                indexChap1 = IndexOfPattern(txtGOr, @"\d+\." + (pageIndex * 10 + i) + @"\.\d+") + 2;
                            }

                            if (i != num)
                            {
                                indexChap2 = IndexOfPattern(txtGOr, @"\d+\." + (pageIndex * 10 + i + 1) + @"\.\d+");
                                // When the next row marker is absent, this row runs to the end of
                                // the slice. The remaining rows on the page are counted as
                                // skipped: a miss at i = 4 adds 6 to numSkip.
                                if (indexChap2 == -1)
                                {
                                    indexChap2 = txtGOr.Length - 1;
                                    isDouble = true;
                                    numSkip += (num - i);
                                }
                            }

                            string output = txtGOr.Substring(indexChap1, indexChap2 - indexChap1);
                            if (head.Contains("经营者股权激励《"))
                            {
                                if (!isTitle)
                                {
                                    string[] title = { "证券代码", "股票简称", "相关证券", "相关证券简称", "实施股权激励的公司名称", "是否属于控股股东、实际控制人的亲属", "所占比例", "高级管理人员", "股权激励或预留部分的激励对象", "人数" };
                                    result.AppendLine(string.Join(",", title));
                                    isTitle = true;
                                }
                               result.AppendLine(this.FormatLine2015(output, pageIndex * 10 + i));
                            }
                            else
                            {
                                if (!isTitle)
                                {
                                    string[] title = { "证券代码", "股票简称", "相关证券", "实施股权激励的公司名称", "相关证券简称", "是否属于控股股东、实际控制人的亲属", "所占比例", "高级管理人员", "股权激励或预留部分的激励对象", "人数" };
                                    result.AppendLine(string.Join(",", title));
                                    isTitle = true;
                                }
                                result.AppendLine(this.FormatLine(output, pageIndex*10+i));
                            }

                            if (isDouble)
                            {
                                // Stops after emitting the row that swallowed the rest of the
                                // page, since no further markers were found.
                                break;
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Splits a row on single spaces and returns it as a CSV line. A row that IsCompleteLine
        /// rejects is repaired with the first rule matching its column count; if none matches, the
        /// row number is logged and the raw columns are emitted.
        /// </summary>
        private string FormatLine(string lineStr,int lineNum)
        {
            var shouldSplitCount = 10;
            string[] cols = lineStr.Split(' ');
            if (!IsCompleteLine(cols, shouldSplitCount))
            {
                // Eight columns: two fillers are appended, and if that passes the completeness
                // test, the "--" at index 9 is replaced so both final columns hold the filler
                // text.
                if ((cols.Length - shouldSplitCount) == -2)
                {
                    var twoMore = cols.ToList();
                    twoMore.Add("从七月一日至五月八日");
                    twoMore.Add("--");
                    if (IsCompleteLine(twoMore.ToArray(), shouldSplitCount))
                    {
                        twoMore.RemoveAt(9);
                        twoMore.Add("从七月一日至五月八日");
                        return CsvTextLine(twoMore);
                    }
                }

                if ((cols.Length - shouldSplitCount) == -1)
                {
                    // Nine columns: rebuilds the row when column 1, with the spaced marker
                    // collapsed, yields a number-bearing head, middle pieces and a
                    // letter-or-number tail. The pieces become three columns, with each middle
                    // piece prefixed by the marker text.
                    var fixPrecent = cols[1].Replace("公 告 编 号", "公告编号").Split(' ');
                    if (IsPartSN(fixPrecent[0]) && IsLetterOrNumber(fixPrecent.Last()) && fixPrecent.Length >= 3)
                    {
                        var frontFix = cols.ToList();
                        frontFix.RemoveAt(1);
                        frontFix.Insert(1, fixPrecent[0]);
                        var combineProp = string.Empty;
                        for (int i = 1; i < fixPrecent.Length - 1; i++)
                        {
                            combineProp += "公告编号" + fixPrecent[i];
                        }
                        frontFix.Insert(2, combineProp);
                        frontFix.Insert(3, fixPrecent.Last());

                        // The rebuild leaves 11 entries, so one adjacent pair is merged back to
                        // reach ten. Columns 6 and 7 are merged when columns 8 and 5 both carry
                        // digits; otherwise columns 2 and 3 are merged.
                        if (IsPartSN(cols[8].Replace("本公司", "").Replace("限公司", "")) && IsPartSN(cols[5].Replace("限公司", "")))
                        {
                            frontFix.RemoveAt(9);
                            frontFix.RemoveAt(8);
                            frontFix.Insert(8, cols[6] + cols[7]);
                        }
                        else
                        {
                            frontFix.RemoveAt(5);
                            frontFix.RemoveAt(4);
                            frontFix.Insert(4, cols[2] + cols[3]);
                        }

                        return CsvTextLine(frontFix);
                    }

                    // If column 8 carries digits, the gap is assumed to come before it and a
                    // placeholder is inserted there; otherwise the placeholder goes at the end.
                    if (IsPartSN(cols[8].Replace("本公司", "").Replace("限公司", "")))
                    {
                        var moreComp = cols.ToList();
                        moreComp.Insert(8, "--");
                        return CsvTextLine(moreComp);
                    }

                    var more2 = cols.ToList();
                    more2.Add("--");
                    return CsvTextLine(more2);

                }
                
                if (cols.Length == shouldSplitCount)
                {
                    // Ten columns that still failed: one split field is merged back and the freed
                    // slot blanked. The digit checks pick columns 4 and 5 here or columns 2 and 3
                    // below, and "--" is inserted at index 9, giving 11 entries.
                    if (IsPartSN(cols[9].Replace("本公司", "").Replace("限公司", "")) && IsPartSN(cols[8].Replace("限公司", "")) && IsLetterOrNumber(cols[3]) && IsPartSN(cols[6].Replace("限公司", "")))
                    {
                        cols[4] = cols[4] + cols[5];
                        cols[5] = "";
                        var completelist10 = cols.ToList();
                        completelist10.Insert(9, "--");
                        return CsvTextLine(completelist10);
                    }
                    if (IsPartSN(cols[9].Replace("本公司", "").Replace("限公司", "")) && IsPartSN(cols[8].Replace("限公司", "")) && IsLetterOrNumber(cols[4]) && IsPartSN(cols[1]))
                    {
                        cols[2] = cols[2] + cols[3];
                        cols[3] = "";
                        var completelist10 = cols.ToList();
                        completelist10.Insert(9, "--");
                        return CsvTextLine(completelist10);
                    }
                }

                // Eleven columns: the digit and letter checks find which adjacent pair was split,
                // and the pair is merged while its second cell is left empty, so the entry count
                // stays 11.
                if ((cols.Length - shouldSplitCount) == 1)
                {
                    if (IsPartSN(cols[1]) && IsLetterOrNumber(cols[4]))
                    {
                        cols[2] = cols[2] + cols[3];
                        cols[3] = "";
                        return CsvTextLine(cols);
                    }
                    if (IsLetterOrNumber(cols[3]) && IsPartSN(cols[6].Replace("限公司", "")))
                    {
                        cols[4] = cols[4] + cols[5];
                        cols[5] = "";
                        return CsvTextLine(cols);
                    }
                    if (IsPartSN(cols[7].Replace("限公司", "")) && IsPartSN(cols[10].Replace("本公司", "").Replace("限公司", "")))
                    {
                        cols[8] = cols[8] + cols[9];
                        cols[9] = "";
                        return CsvTextLine(cols);
                    }
                }

                // Twelve columns: two split pairs are merged the same way, leaving two empty
                // cells.
                if ((cols.Length - shouldSplitCount) == 2)
                {
                    if (IsPartSN(cols[1]) && IsLetterOrNumber(cols[4]) && IsPartSN(cols[7].Replace("限公司", "")))
                    {
                        cols[2] = cols[2] + cols[3];
                        cols[3] = "";
                        cols[5] = cols[5] + cols[6];
                        cols[6] = "";
                        return CsvTextLine(cols);

                    }
                    if (IsLetterOrNumber(cols[3]) && IsPartSN(cols[6].Replace("限公司", "")) && IsPartSN(cols[8].Replace("限公司", "")) && IsPartSN(cols[11].Replace("本公司", "").Replace("限公司", "")))
                    {
                        cols[4] = cols[4] + cols[5];
                        cols[5] = "";
                        cols[9] = cols[9] + cols[10];
                        cols[10] = "";
                        return CsvTextLine(cols);
                    }
                    if (IsPartSN(cols[1]) && IsLetterOrNumber(cols[4]) && IsPartSN(cols[8].Replace("限公司", "")) && IsPartSN(cols[11].Replace("本公司", "").Replace("限公司", "")))
                    {
                        cols[2] = cols[2] + cols[3];
                        cols[3] = "";
                        cols[9] = cols[9] + cols[10];
                        cols[10] = "";
                        return CsvTextLine(cols);
                    }
                }


                // Fallback for ten or more columns: if the first nine columns plus a placeholder
                // pass the completeness test, everything past column 8 is folded into column 8.
                if (cols.Length >= shouldSplitCount)
                {
                    var completeList = new List<string>();
                    for (int i = 0; i < 9; i++)
                    {
                        completeList.Add(cols[i]);
                    }
                    completeList.Add("--");
                    if (IsCompleteLine(completeList.ToArray(), shouldSplitCount))
                    {
                        // The last column is kept only if, with the listed text removed, it still
                        // has digits and at least seven characters.
                        if (IsPartSN(cols.Last().Replace("本公司", "").Replace("限公司", "")) && cols.Last().Replace("本公司", "").Replace("限公司", "").Length >= 7)
                        {
                            for (int i = 9; i < cols.Length - 1; i++)
                            {
                                cols[8] = cols[8] + cols[i];
                                cols[i] = "";
                            }
                            return CsvTextLine(cols);
                        }
                        else
                        {
                            for (int i = 9; i < cols.Length; i++)
                            {
                                cols[8] = cols[8] + cols[i];
                                cols[i] = "";
                            }
                            // Otherwise column 9 onward all join column 8, and the last cell
                            // becomes the placeholder.
                            cols[cols.Length - 1] = "--";
                            return CsvTextLine(cols);
                        }
                    }
                }

                if (cols.Length < shouldSplitCount)
                {

                    // Fewer than ten columns: first tries to split the last column into head,
                    // joined middle pieces and tail, as in the nine-column rule but at the end of
                    // the row.
                    var fixForRecordline = cols.Last().Replace("公 告 编 号", "公告编号").Split(' ');

                    if (IsPartSN(fixForRecordline[0].Replace("限公司", "")) && IsPartSN(fixForRecordline.Last().Replace("本公司", "").Replace("限公司", "")) && fixForRecordline.Length >= 3)
                    {
                        var frontFix = cols.ToList();
                        frontFix.RemoveAt(frontFix.Count - 1);
                        frontFix.Add(fixForRecordline[0]);
                        var combineProp = string.Empty;
                        for (int i = 1; i < fixForRecordline.Length - 1; i++)
                        {
                            combineProp += "公告编号" + fixForRecordline[i];
                        }
                        frontFix.Add(combineProp);
                        frontFix.Add(fixForRecordline.Last());
                        return CsvTextLine(frontFix);
                    }
                    else
                    {
                        var fixPrecent = cols[1].Replace("公 告 编 号", "公告编号").Split(' ');
                        if (IsPartSN(fixPrecent[0]) && IsLetterOrNumber(fixPrecent.Last()) && fixPrecent.Length >= 3)
                        {
                            var frontFix = cols.ToList();
                            frontFix.RemoveAt(1);
                            frontFix.Insert(1, fixPrecent[0]);
                            var combineProp = string.Empty;
                            for (int i = 1; i < fixPrecent.Length - 1; i++)
                            {
                                combineProp += "公告编号" + fixPrecent[i];
                            }
                            frontFix.Insert(2, combineProp);
                            frontFix.Insert(3, fixPrecent.Last());
                            // After the column-1 rebuild, a nine-entry row gets a placeholder
                            // before a digit-bearing last column, or after one without digits.
                            if (frontFix.Count == 9)
                            {
                                if (IsPartSN(frontFix.Last().Replace("本公司", "").Replace("限公司", "")))
                                {
                                    frontFix.Insert(8, "--");
                                }
                                else
                                {
                                    frontFix.Add("--");
                                }
                            }
                            return CsvTextLine(frontFix);
                        }
                    }
                }

                // Row numbers logged here are the page-based numbers from ParsePage, such as 23
                // for the third row of page index 2.
                errorResult.Append(lineNum + "行解析错误\r\n");
            }
          
            // Complete rows and unrepaired rows both leave through here; unrepaired rows have
            // already been logged above.
            return CsvTextLine(cols);
        }

        /// <summary>
        /// Variant of FormatLine used for pages of the alternate layout. It tries fewer repairs,
        /// and its main one splits column 2 at "本公司" into two columns.
        /// </summary>
        private string  FormatLine2015(string lineStr,int lineNum)
        {
            var shouldSplitCount = 10;
            string[] cols = lineStr.Split(' ');
            if (!IsCompleteLine(cols, shouldSplitCount))
            {
                if ((cols.Length - shouldSplitCount) == -2)
                {
                    var twoMore = cols.ToList();
                    twoMore.Add("从七月一日至五月八日");
                    twoMore.Add("--");
                    if (IsCompleteLine(twoMore.ToArray(), shouldSplitCount))
                    {
                        twoMore.RemoveAt(9);
                        twoMore.Add("从七月一日至五月八日");
                        return CsvTextLine(twoMore);
                    }
                }


                if ((cols.Length - shouldSplitCount) == -1)
                {

                    // The marker text is removed from column 2 before the split, so neither half
                    // keeps it.
                    var fixPrecent = cols[2].Replace("公告编号", "");
                    if (IsPartSN(cols[1]) && IsLetterOrNumber(cols[3]) && fixPrecent.Contains("本公司"))
                    {
                        var frontFix = cols.ToList();
                        frontFix.RemoveAt(2);
                       
                        // This branch runs only when column 2 contains "本公司", where it is
                        // split.
                        int index = fixPrecent.IndexOf("本公司");
                        // Splitting one column into two brings nine columns to ten.
                        frontFix.Insert(2, fixPrecent.Substring(0,index));
                        frontFix.Insert(3, fixPrecent.Substring(index));
                        return CsvTextLine(frontFix);
                    }

                    if (IsPartSN(cols[8].Replace("本公司", "").Replace("限公司", "")))
                    {
                        var moreComp = cols.ToList();
                        moreComp.Insert(8, "--");
                        return CsvTextLine(moreComp);
                    }

                    var more2 = cols.ToList();
                    more2.Add("--");
                    return CsvTextLine(more2);

                }

                if (cols.Length == shouldSplitCount)
                {
                    // With ten columns the split makes eleven, so the entries that were columns 7
                    // and 8 (now at 8 and 9) are merged below to return to ten.
                    var fixPrecent = cols[2].Replace("公告编号", "");
                    if (IsPartSN(cols[1]) && IsLetterOrNumber(cols[3])
                        && IsPartSN(cols[6].Replace("限公司", ""))
                        && IsPartSN(cols[9].Replace("本公司", "").Replace("限公司", ""))
                        && fixPrecent.Contains("本公司")
                        )
                    {
                        var frontFix = cols.ToList();
                        frontFix.RemoveAt(2);

                        // The same holds here: this branch runs only when column 2 contains "本公司".
                        int index = fixPrecent.IndexOf("本公司");
                        frontFix.Insert(2, fixPrecent.Substring(0, index));
                        frontFix.Insert(3, fixPrecent.Substring(index));
                        frontFix.RemoveAt(9);
                        frontFix.RemoveAt(8);
                        frontFix.Insert(8,cols[7]+cols[8]);
                        return CsvTextLine(frontFix);
                    }
                }

                if ((cols.Length - shouldSplitCount) == 1)
                {
                    // Eleven columns: columns 8 and 9 are merged and column 9 left empty when the
                    // columns around them carry digits.
                    if (IsPartSN(cols[7].Replace("限公司", "")) && IsPartSN(cols[10].Replace("本公司", "").Replace("限公司", "")))
                    {
                        cols[8] = cols[8] + cols[9];
                        cols[9] = "";
                        return CsvTextLine(cols);
                    }
                }
              

                // Rows that no rule repaired are logged by row number and emitted as split.
                errorResult.Append(lineNum + "行解析错误\r\n");
            }

            return CsvTextLine(cols);
        }

        /// <summary>
        /// Joins the words with "~" and wraps them in commas, so the finished line starts and ends
        /// with a comma. It then removes the spaced company text and splits on "~" again.
        /// </summary>
        private string CsvTextLine(string[] words)
        {
            //规范输出数据
            var cols = ("," + string.Join("~", words) + ",").Replace("限 公 司", "").Split('~');
            int shouldSplitCount = 10;
            // The per-column cleanup reads up to index 8, so it runs only when there are at least
            // nine entries.
            if (cols.Length >= shouldSplitCount - 1)
            {
                cols[5] = cols[5].Replace("一 致 行 动 人","");
                cols[6] = cols[6].Replace("一 致 行 动 人", "");
                cols[7] = cols[7].Replace("一 致 行 动 人", "");
                cols[2] = cols[2].Replace("公 告 编 号", "");
                cols[3] = cols[3].Replace("公 告 编 号", "");
                cols[4] = cols[4].Replace("公 告 编 号", "");
                cols[8] = cols[8].Replace("公 告 编 号", "");
            }
            return string.Join(",", cols);
        }

        private string CsvTextLine(List<string> wordList)
        {
            return this.CsvTextLine(wordList.ToArray());
        }

        /// <summary>
        /// Demands exactly the expected count and digits in columns 0, 1, 5, 6, 7 and 9 after the
        /// listed suffixes are removed. Column 3 or column 4 must be pure letter-or-number text,
        /// and columns 2 and 8 are not checked.
        /// </summary>
        private bool IsCompleteLine(string[] words, int numOfWord)
        {
            return ((words.Length == numOfWord)
              && IsPartSN(words[0])
               && IsPartSN(words[1])
              && (IsLetterOrNumber(words[3]) || IsLetterOrNumber(words[4]))
              && IsPartSN(words[5].Replace("限公司", ""))
               && IsPartSN(words[6].Replace("经营管理的", ""))
              && IsPartSN(words[7].Replace("限公司", ""))
              && IsPartSN(words[9].Replace("本公司", "").Replace("限公司", "")));
        }

        private bool IsLetterOrNumber(string str)
        {
            //大写字母，小写字母，阿拉伯数字或['\.,_。，-]+ 一个以上
            bool isLetterOrNumber = Regex.IsMatch(str, @"^[\dA-Z_a-z'\.,_。，-]+$");
            return isLetterOrNumber;
        }

        private bool IsPartSN(string str)
        {
            // True if the string contains any digit anywhere, so "abc1" passes as well as "123".
            return Regex.Match(str, @"\d+").Success;
        }

        /// <summary>
        /// Returns the start of the first match, or -1 when there is none.
        /// </summary>
        private int IndexOfPattern(string text, string pattern)
        {
            Match m = Regex.Match(text, pattern);
            return m.Success ? m.Index : -1;
        }

        private bool IsRecordLine(string str, out string sn) 
        {
            sn = null;
            var m = Regex.Match(str, @"\d+\.\d+\.\d+|\d{8}\d+\.\d+\.\d+");
            if (m.Success)
            {
                sn = m.Groups[1].Value;
            }
            // A match is only counted as a record line when the dotted three-number pattern occurs
            // at least twice in the string.
            return m.Success&&(Regex.Matches(str,@"\d+\.\d+\.\d+").Count>=2);
        }

        /// <summary>
        /// Splits on spaces, dropping empty entries, lets FixColArray regroup the leading columns
        /// and then shapes the row to ten columns where it can. Every value is wrapped in double
        /// quotes.
        /// </summary>
        private string FormatRecordLine(string lineStr)
        {
            var colArray = lineStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            StringBuilder sb = new StringBuilder();
            colArray = FixColArray(colArray);
            // Over ten columns: columns 0 to 7 are kept, and trailing date-like entries are folded
            // into the last column. Whatever lies between index 8 and the first non-date from the
            // end joins column 8.
            if (colArray.Count > 10)
            {
                string[] newColArray = new string[10];
                for (int i = 0; i < 8; i++)
                {
                    newColArray[i] = colArray[i];
                }
                var lastCol = colArray.Last();
                //格式化一段时间内:2015-07-01至2015-07-31的二段时间
                var index = colArray.Count - 2;
                // With 13 columns where entries 10 and 11 are dates but 9 is not, the last column
                // becomes 10+11+12. Index stops at 9, so column 8 becomes 8+9, giving ten columns.
                for (; index > 8; index--)
                {
                    var elem = colArray[index];

                    if (!Regex.IsMatch(elem, @"\d+\-\d+\-\d+"))
                    {
                        break;
                    }
                    else
                    {
                        lastCol = elem + lastCol;
                    }
                }

                newColArray[9] = lastCol;

                newColArray[8] = colArray[8];
                for (int i = 9; i <= index; i++)
                {
                    newColArray[8] += colArray[i];
                }

                colArray = newColArray.ToList();
            }

            else if(colArray.Count==9)
            {
                // Nine columns: a date-like last value gets an empty column before it. Otherwise a
                // trailing "<n>年第<n>次" phrase followed by Chinese text is cut out into its own
                // column, giving ten.
                var lastCol = colArray.Last();
                if(Regex.IsMatch(lastCol,@"\d+\-\d+\-\d+"))
                {
                    var tmpArray = new List<string>(colArray);
                    tmpArray.Insert(8, "");
                    colArray = tmpArray;
                }
                else
                {
                    var mat = Regex.Match(lastCol,@"(\d+年第\d+次[\u4e00-\u9fa5]+)");
                    if (mat.Success&&Regex.IsMatch(mat.Value,@"[\u4e00-\u9fa5]+"))
                    {
                        colArray.RemoveAt(colArray.Count - 1);
                        colArray.Add(Regex.Replace(lastCol, @"(\d+年第\d+次[\u4e00-\u9fa5]+)", ""));
                        colArray.Add(mat.Value);
                    }
                }
            }

            for (int i = 0; i < colArray.Count; i++)
            {
                var elem = colArray[i];
                if (Regex.IsMatch(elem, @";|；|。|信命记方视"))
                {
                    // Values that contain a semicolon, a full-width period or the listed sequence
                    // get "......" in front inside their quotes.
                    colArray[i] = string.Format("\"......{0}\"",colArray[i]);
                }
                else
                {
                    colArray[i] = string.Format("\"{0}\"", colArray[i]);
                }
            }
            return string.Join(",",colArray);
        }

        /// <summary>
        /// Regroups the columns before the first run of three numeric values (long, double, double)
        /// so that the run starts at index 5. Rows under eight columns, or whose run already starts
        /// at 5, are returned unchanged.
        /// </summary>
        private List<string> FixColArray(List<string> colArray)
        {
            //匹配必须的三列
            if (colArray.Count < 8)
            {
                return colArray;
            }
            var index = 5;
            // Scans from index 5 for three consecutive parseable values; if none is found the loop
            // ends with index at Count - 2.
            for (; index + 2 < colArray.Count; index++)
            {
                var col3 = colArray[index];
                var col4 = colArray[index + 1];
                var col5 = colArray[index + 2];

                long col3Value;
                double col4Value;
                double col5Value;

                var isParseCol3Success = long.TryParse(col3, this.style, this.culture, out col3Value);
                var isParseCol4Success = double.TryParse(col4, this.style, this.culture, out col4Value);

                var isParseCol5Success = double.TryParse(col5, this.style, this.culture, out col5Value);

                if (isParseCol3Success)
                {
                    if (isParseCol4Success)
                    {
                        if (isParseCol5Success)
                        {
                            break;
                        }
                    }
                }
            }

            if (index == 5)
            {
                return colArray;
            }

            int index2 = 3;
            bool findFirsrProp = false;
            // Looks from column 3 up to that run for the first column that is not purely ASCII
            // letters and digits.
            for (; index2 < index; index2++)
            {
                if (!Regex.IsMatch(colArray[index2], @"^[A-Za-z0-9]+$"))
                {
                    //第一个表示比例的字段
                    findFirsrProp = true;
                    break;
                }
            }


            // A rebuild is needed only if that column was found and at least one column sits
            // between it and the numeric run.
            if (findFirsrProp && (index2 < index - 1))
            {
                string accessHead1 = "";
                for (int i = index2 + 1; i < index; i++)
                {
                    accessHead1 += colArray[i];
                }

                string accessHead2 = "";
                for (int i = 2; i < index2; i++)
                {
                    accessHead2 += colArray[i];
                }

                // Example with that column at 4 and the run at 8: the output is 0, 1, (2+3), 4,
                // (5+6+7), then 8 onward, so the run lands at index 5.
                var fixNewArray = new List<string>();
                fixNewArray.Add(colArray[0]);
                fixNewArray.Add(colArray[1]);
                fixNewArray.Add(accessHead2);
                fixNewArray.Add(colArray[index2]);
                fixNewArray.Add(accessHead1);
                for (int i = index; i < colArray.Count; i++)
                {
                    fixNewArray.Add(colArray[i]);
                }
                return fixNewArray;
            }

            return colArray;

        }

        /// <summary>
        /// Passes the shared status object to subscribers; nothing is raised when no handler is
        /// attached.
        /// </summary>
        private void OnProcessStatusChanged(ProcessStatus processStatus)
        {
            if (this.ProcessStatusChanged!=null)
            {
                this.ProcessStatusChanged(processStatus);
            }
        }

        /// <summary>
        /// Closes the document so the file is released, and ignores any exception from the close.
        /// </summary>
        public void Dispose()
        {
            if (doc != null)
            {
                try
                {
                    //释放文件对象，解除对文件的占用
                    doc.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds a new string from the builder on each read, so reading it mid-parse returns the
        /// lines emitted so far.
        /// </summary>
        public string Result { get { return result.ToString(); } }

        public string ErrorResult { get { return errorResult.ToString(); } }
    }
}
