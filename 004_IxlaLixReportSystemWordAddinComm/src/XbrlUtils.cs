/*
 * Moves fact data between Word documents and XBRL instances. On export, each mapped content
 * control is read and its text formatted by the taxonomy type of its element. Those values fill an
 * XbrlInstance built from a template, whose contexts and units come from a stored mapping, and the
 * instance is then tidied and its context ids resolved. Context ids travel inside the document as
 * placeholders: GenerateXbrlInstanceCopy rewrites the ids of an imported instance into
 * placeholders, and ProcessContextAndRef turns placeholders back into real ids and periods on
 * export, with separate rules for temporary and regular reports. Other helpers clear or fill
 * content controls, merge mappings from the Word template in the program's Templates folder, show
 * or hide dependent controls, and derive document names and report dates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using IxlaLix.ReportSystem;
using IxlaLix.ReportSystem.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System.Runtime.CompilerServices;
using XBRLKernel;
using Application = NetOffice.WordApi.Application;
using Document = NetOffice.WordApi.Document;
using ExcelApi = NetOffice.ExcelApi;
using Tuple = XBRLKernel.Tuple;
using System.Text.RegularExpressions;
using System.Diagnostics.Contracts;
using NetOffice;
using DocumentFormat.OpenXml.Validation;
using Log4cb;
using static XBRLKernel.Enums;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// All members are static apart from the nested MappingRange; they keep no shared state, and
    /// each call reads what it needs from the Word document, mapping or XML it is given.
    /// </summary>
    public class XbrlUtils
    {
        /// <summary>
        /// Pairs a Word range with the tuple mapping it belongs to, capturing the range's start and
        /// end at construction so equality does not follow later edits to the live range.
        /// </summary>
        public class MappingRange
        {
            public MappingRange(NetOffice.WordApi.Range range, TupleMapping mapping)
            {
                Range = range;
                RangeStart = range.Start;
                RangeEnd = range.End;
                Mapping = mapping;
            }

            public NetOffice.WordApi.Range Range { get; private set; }

            public int RangeStart { get; private set; }

            public int RangeEnd { get; private set; }

            public TupleMapping Mapping { get; private set; }

            /// <summary>
            /// Two instances are equal when their captured start and end offsets match; Range and
            /// Mapping are ignored, so two mappings over the same span count as one in sets and
            /// dictionaries.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is MappingRange)
                {
                    MappingRange o = obj as MappingRange;
                    return this.RangeStart == o.RangeStart && this.RangeEnd == o.RangeEnd;
                }
                return false;
            }

            /// <summary>
            /// Consistent with Equals, since equal offsets give equal hashes; spans of the same
            /// length also share a hash, for example 10..20 and 30..40 both give -10.
            /// </summary>
            public override int GetHashCode()
            {
                return RangeStart.GetHashCode() - RangeEnd.GetHashCode();
            }
        }

        /// <summary>
        /// Builds the taxonomy from the roleRef references in a template's instance content. The
        /// content is parsed twice: as an XElement to run the XPath query, and as an XmlDocument
        /// only to obtain a namespace manager. The prefix bound to the xlink namespace is used in
        /// the XPath, and each roleRef's xlink href is collected in document order and handed to
        /// XbrlTaxonomy.GetXbrlTaxonomy.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XbrlTaxonomy GetXbrlTaxonomy(XbrlTemplate template)
        {
            XElement contentXElement = XElement.Parse(template.XbrlInstanceTemplateContent);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(template.XbrlInstanceTemplateContent);
            XmlNamespaceManager xmlNsMgr = XBRLKernel.XbrlUtilities.GetNamespaceManager(xmlDoc);
            string linkPrefix = xmlNsMgr.LookupPrefix(XbrlConsts.Namespace_xlink);
            IEnumerable<XElement> roleRefs = contentXElement.XPathSelectElements(string.Format("//{0}:roleRef", linkPrefix), xmlNsMgr);
            List<string> xlinkHrefValues = new List<string>();
            foreach (var item in roleRefs)
            {
                string str = XBRLKernel.XbrlUtilities.GetXlinkAttributeValue(item, "href");
                xlinkHrefValues.Add(str);
            }
            return XbrlTaxonomy.GetXbrlTaxonomy(xlinkHrefValues.ToArray());
        }

        /// <summary>
        /// Removes one repeated tuple instance from the document. When the control's range holds a
        /// table, the table lock is lifted, the first row in the range is deleted and the saved
        /// lock state is put back; Word collections count from 1, so Tables[1] and Rows[1] are the
        /// first ones. Otherwise the control is unlocked and the range widened before deleting.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteTupleCC(ContentControl cc)
        {
            using (Range ccRg = cc.Range)
            {
                if (ccRg.Tables.Count > 0)
                {
                    Table table = ccRg.Tables[1];
                    var dic = WordHelper.UnlockTableControl(table);

                    ccRg.Rows[1].Delete();

                    WordHelper.RestoreTableLock(table, dic);
                }
                else
                {
                    WordHelper.UnlockContentControl(cc);

                    // Widening one position before the inner content and two after makes the
                    // delete take in the control's boundaries, not just empty its content.
                    ccRg.SetRange(ccRg.Start - 1, ccRg.End + 2);

                    ccRg.Delete();
                    ccRg.Document.UndoClear();
                }
            }
        }

        /// <summary>
        /// Returns a content control to an empty state according to its type; a control already
        /// showing placeholder text is left alone. Any exception is logged and swallowed, so
        /// callers cannot tell whether the clear succeeded. Picture controls are replaced by a new
        /// control, and the mapping that pointed at the old ID is moved to the new one through
        /// xbrlMapping.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearCCValue(ContentControl cc, XbrlMapping xbrlMapping)
        {
            try
            {
                if (cc.ShowingPlaceholderText)
                {
                    return;
                }

                if (cc.Type == WdContentControlType.wdContentControlText)
                {
                    using (Range ccRg = cc.Range)
                    {
                        ccRg.Text = "";
                    }
                }
                else if (cc.Type == WdContentControlType.wdContentControlCheckBox)
                {
                    cc.Checked = false;
                }
                else if (cc.Type == WdContentControlType.wdContentControlDropdownList)
                {
                    // A dropdown has no empty value to set, so it is put back into placeholder
                    // state. If the placeholder text matches the first list entry, selecting that
                    // entry is enough. Otherwise a temporary entry is added, selected and removed,
                    // leaving the entry list as it was, and the showing-placeholder flag is
                    // written into the control's Open XML.
                    using (ContentControlListEntries entries = cc.DropdownListEntries)
                    {
                        using (BuildingBlock placeholderText = cc.PlaceholderText)
                        {
                            if (placeholderText != null && placeholderText.Value == entries[1].Text)
                            {
                                entries[1].Select();
                            }
                            else
                            {
                                if (placeholderText != null)
                                {
                                    entries.Add(placeholderText.Value);
                                }
                                else
                                {
                                    entries.Add("default");
                                }

                                entries.Last().Select();
                                entries.Last().Delete();


                                // Widening by one position on each side makes the exported package
                                // hold the whole content control, including its sdtPr properties,
                                // and not only its text.
                                using (Range ccRg = cc.Range)
                                {
                                    ccRg.SetRange(ccRg.Start - 1, ccRg.End + 1);

                                    // Reading Cells throws when the range is outside a table, so
                                    // an exception here simply leaves isTableCell false.
                                    bool isTableCell = false;
                                    try
                                    {
                                        if (ccRg.Cells.Count == 1)
                                        {
                                            isTableCell = true;
                                        }
                                    }
                                    catch
                                    {

                                    }


                                    // Open XML round trip: the range is exported to a package, a
                                    // ShowingPlaceholder element is appended to the first sdtPr
                                    // found, and the package is turned into flat OPC text and
                                    // inserted back over the same range.
                                    using (Stream stream = OpcHelper.GetPackageStreamFromRange(ccRg))
                                    {
                                        using (WordprocessingDocument wordProcessingDoc = WordprocessingDocument.Open(stream, true))
                                        {
                                            DocumentFormat.OpenXml.Wordprocessing.SdtProperties sdtProperties = wordProcessingDoc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.SdtProperties>().FirstOrDefault();

                                            var placeholderNode = new DocumentFormat.OpenXml.Wordprocessing.ShowingPlaceholder();
                                            sdtProperties.Append(placeholderNode);

                                            wordProcessingDoc.MainDocumentPart.Document.Save();

                                            string wordprocessingDocmentFlatOpc = OpcHelper.OpcToFlatOpc(wordProcessingDoc).ToString();

                                            // A locked control cannot be deleted, and inserting
                                            // over the range replaces it, so the lock is lifted
                                            // for the insert and its earlier value restored.
                                            bool lockValue = cc.LockContentControl;
                                            cc.LockContentControl = false;
                                            ccRg.InsertXML(wordprocessingDocmentFlatOpc);
                                            cc.LockContentControl = lockValue;

                                            // For a control in a table cell, the position just
                                            // after it is checked and deleted when it reads as
                                            // character 7, the mark Word uses at the end of a
                                            // cell.
                                            if (isTableCell)
                                            {
                                                using (Range ccRyn = cc.Range)
                                                {
                                                    ccRyn.SetRange(ccRyn.End + 1, ccRyn.End + 2);

                                                    if (ccRyn.Text == ((char)7).ToString())
                                                    {
                                                        ccRyn.Delete();
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                else if (cc.Type == WdContentControlType.wdContentControlPicture)
                {
                    // The picture is replaced rather than emptied: text is inserted on both sides
                    // of the control, the range two steps before it becomes the spot for a new
                    // empty picture control, and that control is found by index as count + 1
                    // within the range and given the old Tag and Title.
                    cc.Range.Previous().InsertBefore("</html>");
                    cc.Range.Next().InsertAfter("</html>");

                    Range cleanRg = cc.Range.Previous().Previous();
                    int iccCnt = cleanRg.ContentControls.Count;

                    cleanRg.ContentControls.Add(WdContentControlType.wdContentControlPicture);
                    cleanRg.ContentControls[iccCnt + 1].Tag = cc.Tag;
                    cleanRg.ContentControls[iccCnt + 1].Title = cc.Title;

                    // The ID is saved first because the old control is gone after the delete; the
                    // range grows two positions on each side so the delete removes the old
                    // control, not only its content.
                    string ccId = cc.ID;
                    Range ccRg = cc.Range;
                    ccRg.Start -= 2;
                    ccRg.End += 2;
                    ccRg.Delete();

                    // The mapping found under the old ID is re-pointed to the new control's ID
                    // before mappings on the old ID are deleted.
                    Mapping mapping = xbrlMapping.FindMappingByCC(ccId);
                    if (mapping != null)
                    {
                        mapping.CCid = cleanRg.ContentControls[iccCnt + 1].ID;
                    }
                    xbrlMapping.DeleteMappingByCC(ccId);
                }
                else if (cc.Type == WdContentControlType.wdContentControlRichText)
                {
                    using (Range cleanRg = cc.Range)
                    {
                        cleanRg.Delete();
                        cleanRg.Delete();
                    }
                }
                else
                {
                    // Any other type is cleared by deleting its range content, and a failure there
                    // is ignored rather than logged.
                    try
                    {
                        using (Range cleanRg = cc.Range)
                        {
                            cleanRg.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex, "清除cc值。");
            }
        }

        //根据签章结果填充到CC上
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FillCC(ContentControl cc, string sign)
        {
            // Only fills controls that are empty or showing their placeholder: text that is blank
            // once character-7 marks are removed counts as empty, so a table-cell control holding
            // only its cell mark is still filled. A control whose text already equals sign is left
            // as is. Text and rich text controls get sign as text, dropdowns select the matching
            // entry, and exceptions are logged with the control's ID.
            try
            {
                if (!cc.ShowingPlaceholderText && !string.IsNullOrWhiteSpace(cc.Range.Text.Replace(((char)7).ToString(), "")))
                {
                    return;
                }

                if (cc.Range.Text == sign)
                {
                    return;
                }

                if (cc.Type == WdContentControlType.wdContentControlText)
                {
                    using (Range ccRg = cc.Range)
                    {
                        ccRg.Text = sign;
                    }
                }
                else if (cc.Type == WdContentControlType.wdContentControlRichText)
                {
                    using (Range ccRg = cc.Range)
                    {
                        ccRg.Text = sign;
                    }
                }
                else if (cc.Type == WdContentControlType.wdContentControlDropdownList)
                {
                    // When no entry has the text sign, a temporary entry is added, selected and
                    // removed, so the entry list ends as it was after the selection has been
                    // applied.
                    using (ContentControlListEntries ccles = cc.DropdownListEntries)
                    {
                        foreach (ContentControlListEntry ccle in ccles)
                        {
                            if (ccle.Text == sign)
                            {
                                ccle.Select();
                                return;
                            }
                        }

                        ccles.Add(sign);
                        ccles.Last().Select();
                        ccles.Last().Delete();
                    }
                }
                else
                {
                    // Other types try a plain text write; a failure here is dropped without
                    // logging, unlike errors caught by the outer handler.
                    try
                    {
                        using (Range ccRg = cc.Range)
                        {
                            ccRg.Text = sign;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex, "填充签章结果。" + cc.ID);
            }
        }


        /// <summary>
        /// 获取年报信息披露文件的关键信息
        /// </summary>
        /// <param name="xbrlInstanceFullFileName">路径 选中编号_年报或季报_日期_版本号.xbrl</param>
        /// <param name="symbolCode">选中编号</param>
        /// <param name="reportCode">年报或季报</param>
        /// <param name="reportDate">日期</param>
        /// <param name="version">版本号</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetInfoFromInstanceFileName(string xbrlInstanceFullFileName, out string symbolCode, out string reportCode, out DateTime reportDate, out string version)
        {
            // Only the file name is split, so underscores in directory names do not matter. It
            // must have exactly four underscore-separated parts, else an exception is thrown. For
            // "A1_011_20201231_v2.xbrl" the results are symbolCode "A1", reportCode "011",
            // reportDate 2020-12-31 and version "v2.xbrl", since the extension stays on the last
            // part.
            string[] subItems = Path.GetFileName(xbrlInstanceFullFileName).Split('_');
            if (subItems.Length == 4)
            {
                symbolCode = subItems[0];
                reportCode = subItems[1];
                // Character 7 is stripped before parsing; a date not in the exact yyyyMMdd
                // pattern, such as 2020-12-31, throws the same exception as a wrong part count.
                if (!DateTime.TryParseExact(subItems[2].Replace(((char)7).ToString(), ""), "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out reportDate))
                {
                    //先判断是否合法文件名
                    throw new Exception("不合法的文件名");
                }
                version = subItems[3];
            }
            else
            {
                //先判断是否合法文件名
                throw new Exception("不合法的文件名");
            }
        }

        //从xbrl中读取公告日期和公告编号，写入word文档
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XbrlInfo SetXbrlInfo(string xbrlInstanceFile, NetOffice.WordApi.Document wordDoc)
        {
            // Only direct children of the instance root are scanned. A node whose name ends with
            // the date suffix is converted with Convert.ToDateTime in the current culture, and one
            // ending with the number suffix is copied as text; when several match, the last one
            // wins. XmlResolver is null so external references are not fetched. Any failure, such
            // as a missing file or an unparsable date, returns null and nothing is saved to the
            // document.
            try
            {
                XmlDocument xmlInstanceDoc = new XmlDocument();
                xmlInstanceDoc.XmlResolver = null;
                xmlInstanceDoc.Load(xbrlInstanceFile);
                XbrlInfo xbrlInfo = new XbrlInfo(wordDoc);
                DocumentContext cxt = DocumentContext.GetContext(wordDoc);

                foreach (XmlNode node in xmlInstanceDoc.DocumentElement.ChildNodes)
                {
                    if (node.Name.EndsWith("_公告日期"))
                    {
                        xbrlInfo.GongGaoRiQi = Convert.ToDateTime(node.InnerText);
                    }

                    if (node.Name.EndsWith("_公告编号"))
                    {
                        xbrlInfo.GongGaoBianHao = node.InnerText;
                    }
                }

                xbrlInfo.SaveToWord(wordDoc);
                return xbrlInfo;
            }
            catch
            {
                return null;
            }
        }

        //读取报告id
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ImportReportId(string xbrlInstanceFilePath, NetOffice.WordApi.Document wordDoc)
        {
            // Looks only at top-level comment nodes of the instance, those outside the root
            // element. The first comment that starts with "Original Report ID" and whose remainder
            // parses as a Guid sets the report ID in the document context; if none qualifies,
            // nothing changes.
            XmlDocument xmlInstanceDoc = new XmlDocument();
            xmlInstanceDoc.XmlResolver = null;
            xmlInstanceDoc.Load(xbrlInstanceFilePath);    //加载xbrl实例文档    
            foreach (XmlNode node in xmlInstanceDoc.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Comment)
                {
                    XmlComment comment = node as XmlComment;
                    Guid reportId;
                    if (!string.IsNullOrEmpty(comment.Data) && comment.Data.StartsWith("Original Report ID") && Guid.TryParse(comment.Data.Replace("Original Report ID", ""), out reportId))
                    {
                        DocumentContext.GetContext(wordDoc).SetReportId(reportId);
                        return;
                    }
                }
            }
        }

        #region 保存xbrl实例

        /// <summary>
        /// Loads the instance, replaces its context ids with the placeholders the document uses,
        /// and saves the result to a new temporary file whose path is returned; removing that file
        /// is left to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GenerateXbrlInstanceCopy(string xbrlInstanceFile, DocumentContext docContext, int reportYear)
        {
            using (new ProcessTimer(LogHelperLocator.LogHelper, "处理Xbrl实例上下文~"))
            {
                string tmpFile = Path.GetTempFileName();
                XmlDocument xmlInstanceDoc = new XmlDocument();
                xmlInstanceDoc.XmlResolver = null;
                xmlInstanceDoc.Load(xbrlInstanceFile);
                ResetContextAndRef(xmlInstanceDoc, docContext, reportYear);
                xmlInstanceDoc.Save(tmpFile);
                return tmpFile;
            }
        }

        /// <summary>
        /// Temporary and regular reports use different placeholder schemes; ProcessContextAndRef
        /// makes the same choice between the two report kinds when exporting.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetContextAndRef(XmlDocument xmlDoc, DocumentContext docContext, int reportYear)
        {
            if (docContext.ReportConfig.Type == ReportType.临时报告)
            {
                ResetContextAndRef_TempReport(xmlDoc, docContext);
                return;
            }

            ResetContextAndRef_RegularReport(xmlDoc, docContext, reportYear);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetContextAndRef_TempReport(XmlDocument xmlDoc, DocumentContext docContext)
        {
            // Contexts are matched by namespace, with or without the "xbrli" prefix (the add-in's
            // own exports write the instance namespace as the default one).
            var allcontexts = xmlDoc.GetElementsByTagName("context", "http://www.xbrl.org/2003/instance");
            // Ids containing term1 become c111b and those containing term2 become c111a, and every
            // fact's contextRef is updated to match; these are the two placeholders
            // ProcessContextAndRef_TempReport later turns back into timestamped ids. A context
            // without an id is skipped, and term1 is tested first, so an id containing both tokens
            // becomes c111b.
            foreach (XmlElement item in allcontexts)
            {
                if (!item.HasAttribute("id"))
                {
                    continue;
                }

                string att = item.GetAttribute("id");

                if (att.Contains("term1"))
                {
                    item.SetAttribute("id", "c111b"); //单值    last year           end date
                    UpdateContextRef(xmlDoc, att, "c111b");
                    continue;
                }

                if (att.Contains("term2"))
                {
                    item.SetAttribute("id", "c111a"); //单值   CurrentYEAR           end date
                    UpdateContextRef(xmlDoc, att, "c111a");
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResetContextAndRef_RegularReport(XmlDocument xmlDoc, DocumentContext docContext, int reportYear)
        {
            // Each context id is passed through ContextHelper with reportYear to get a
            // placeholder, and facts are re-pointed to it. Report code "011" with a template that
            // IsNewVersionTemplate does not recognize takes the old-version placeholder rule;
            // every other case uses GetContextPlaceholder with the report code.
            var allcontexts = xmlDoc.GetElementsByTagName("context", "http://www.xbrl.org/2003/instance");
            XbrlInfo xbrlInfo = new XbrlInfo(docContext.Doc);
            foreach (XmlElement item in allcontexts)
            {
                if (!item.HasAttribute("id"))
                {
                    continue;
                }

                string att = item.GetAttribute("id");

                string newContextId = null;
                if (xbrlInfo.ReportCode == "011" && !IsNewVersionTemplate(docContext)) //判断是否2017年8月31日后的发布旧版本的0101四大报表
                {
                    newContextId = ContextHelper.GetContextPlaceholderForOldVersionTemplate(att, reportYear);
                }
                else
                {
                    newContextId = ContextHelper.GetContextPlaceholder(att, reportYear, xbrlInfo.ReportCode);
                }

                item.SetAttribute("id", newContextId);
                UpdateContextRef(xmlDoc, att, newContextId);
            }
        }

        /// <summary>
        /// Judges the template by the first item mapping only: its ContextId must contain "i"
        /// followed by eight digits and three word characters, or "i" followed by ten word
        /// characters. The patterns are unanchored, so a match anywhere in the id counts; with no
        /// item mappings the answer is false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsNewVersionTemplate(DocumentContext docContext)
        {
            XbrlMapping mapping = new XbrlMapping(docContext.Doc);
            var firstItemMapping = mapping.ItemMappings.FirstOrDefault();
            if (firstItemMapping != null)
            {
                if (Regex.Match(firstItemMapping.ContextId, @"i(\d){8}\w{3}").Success || Regex.Match(firstItemMapping.ContextId, @"i\w{10}").Success)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Collects items depth-first into the given list, descending into nested tuples; a tuple
        /// whose Facts is null adds nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetDescendantItems(Tuple tuple, List<Item> items)
        {
            if (tuple.Facts != null)
            {
                foreach (var fact in tuple.Facts)
                {
                    if (fact is Item)
                    {
                        items.Add(fact as Item);
                    }
                    else if (fact is Tuple)
                    {
                        GetDescendantItems(fact as Tuple, items);
                    }
                }
            }
        }

        /// <summary>
        /// Gathers the item mappings directly under a tuple mapping and then, recursively, those
        /// under each tuple mapping nested in it, appending to itemMappings in that order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetDescendantItemMappings(TupleMapping tupleMapping, XbrlMapping xbrlMapping, List<ItemMapping> itemMappings)
        {
            var itemmappings = xbrlMapping.FindItemMappingByTupleId(tupleMapping.Id);
            if (itemmappings != null && itemmappings.Count > 0)
            {
                itemMappings.AddRange(itemmappings);
            }

            var tupleMappings = xbrlMapping.FindTupleMappingByTupleId(tupleMapping.Id);
            if (tupleMappings != null && tupleMappings.Count > 0)
            {
                foreach (var item in tupleMappings)
                {
                    GetDescendantItemMappings(item, xbrlMapping, itemMappings);
                }
            }
        }

        /// <summary>
        /// Formats a stored fact value for display by its schema type, with group separators from
        /// the current culture. Monetary values show two fewer decimals than item.Decimals:
        /// Decimals 4 gives format N2, so 1234.5 shows as 1,234.50, and Decimals below 2 give N0.
        /// Other numeric types use item.Decimals directly when it is above zero. An unparsable
        /// number gives null, and an element missing from the taxonomy or of another type returns
        /// the raw value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatFactValueToDisplay(Item item, XbrlTaxonomy xbrlTaxonomy)
        {
            Element schemaEle = xbrlTaxonomy.GetElement(item.Name);
            string val = item.Value;

            if (schemaEle != null)
            {
                if (schemaEle.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? decimalValue = ParseDecimal(val);
                    if (decimalValue.HasValue)
                    {
                        if (item.Decimals - 2 >= 0)
                        {
                            return decimalValue.Value.ToString(string.Format("N{0}", item.Decimals - 2));
                        }
                        else
                        {
                            return decimalValue.Value.ToString("N0");
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (schemaEle.TypeName.Name.IndexOf("sharesItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? decimalValue = ParseDecimal(val);
                    if (decimalValue.HasValue)
                    {
                        if (item.Decimals > 0)
                        {
                            return decimalValue.Value.ToString(string.Format("N{0}", item.Decimals));
                        }
                        else
                        {
                            return decimalValue.Value.ToString("N0");
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (schemaEle.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? decimalValue = ParseDecimal(val);
                    if (decimalValue.HasValue)
                    {
                        if (item.Decimals > 0)
                        {
                            return decimalValue.Value.ToString(string.Format("N{0}", item.Decimals));
                        }
                        else
                        {
                            return decimalValue.Value.ToString("N0");
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (schemaEle.TypeName.Name.LastIndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? decimalValue = ParseDecimal(val);
                    if (decimalValue.HasValue)
                    {
                        if (item.Decimals > 0)
                        {
                            return decimalValue.Value.ToString(string.Format("N{0}", item.Decimals));
                        }
                        else
                        {
                            return decimalValue.Value.ToString("N0");
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (schemaEle.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0 || schemaEle.TypeName.Name.IndexOf("stringItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? decimalValue = ParseDecimal(val);
                    if (decimalValue.HasValue)
                    {
                        if (item.Decimals > 0)
                        {
                            return decimalValue.Value.ToString(string.Format("N{0}", item.Decimals));
                        }
                        else
                        {
                            return decimalValue.Value.ToString("N0");
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (schemaEle.TypeName.Name.IndexOf("percentItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? decimalValue = ParseDecimal(val);
                    if (decimalValue.HasValue)
                    {
                        if (item.Decimals > 0)
                        {
                            return decimalValue.Value.ToString(string.Format("N{0}", item.Decimals));
                        }
                        else
                        {
                            return decimalValue.Value.ToString("N0");
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Drops mappings whose content controls no longer exist, working on a duplicate proxy of
        /// the document. One mapping object is read while a second one, loaded from the same
        /// document, is edited, so the loops never change the lists they enumerate. Only item
        /// mappings inside a tuple are removed for a missing control; top-level item mappings are
        /// kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveMappingsWithoutCC(NetOffice.WordApi.Document wordDoc)
        {
            using (NetOffice.WordApi.Document tmpDoc = WordHelper.DuplicateDocProxy(wordDoc))
            {
                Dictionary<String, ContentControl> allCCs = WordHelper.GetAllContentControlsDic(tmpDoc);
                XbrlMapping xbrlMapping = new XbrlMapping(tmpDoc);
                XbrlMapping newXbrlMapping = new XbrlMapping(tmpDoc);

                foreach (var item in xbrlMapping.ItemMappings)
                {
                    if (!string.IsNullOrEmpty(item.TupleId) && !allCCs.ContainsKey(item.CCid))
                    {
                        newXbrlMapping.DeleteMappingByCC(item.CCid);
                    }
                }

                // A tuple mapping survives only if its control exists and at least one remaining
                // item mapping has it as TupleId, so a tuple holding only nested tuples and no
                // direct items is removed.
                foreach (var tuple in xbrlMapping.TupleMappings)
                {
                    if (allCCs.ContainsKey(tuple.CCid) && newXbrlMapping.ItemMappings.Any(im => im.TupleId == tuple.Id))
                    {
                        continue;
                    }
                    newXbrlMapping.TupleMappings.RemoveAll(tm => tm.Id == tuple.Id);
                }

                newXbrlMapping.SaveToWord(tmpDoc);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetTemplateVersion(NetOffice.WordApi.Document wordDoc, string templateVersion)
        {
            // Stores the template version in the document's XbrlInfo and saves it back to the
            // document.
            var xbrlInfo = new XbrlInfo(wordDoc);
            if (xbrlInfo == null)
            {
                return;
            }
            xbrlInfo.Version = templateVersion;
            xbrlInfo.SaveToWord(wordDoc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateOptionalPara(NetOffice.WordApi.Document wordDoc)
        {
            using (new ProcessTimer(LogHelperLocator.LogHelper, "UpdateOptionalPara~"))
            {
                // Applies show/hide links between pairs of controls taken from the document's
                // rules. A checked checkbox source shows the target and an unchecked one hides it.
                // For a dropdown or combo box source, placeholder state or text equal to the first
                // list entry shows the target, and any other choice hides it. Links naming a
                // missing control are skipped, and an error on one link is ignored so the rest
                // still run.
                XbrlRule rule = new XbrlRule(wordDoc);
                if (rule == null || rule.RulerLinks == null || rule.RulerLinks.Count == 0)
                {
                    return;
                }

                var dic = WordHelper.GetAllContentControlsDic(wordDoc);

                foreach (RulerLink link in rule.RulerLinks)
                {
                    ContentControl cc1, cc2;

                    if (!string.IsNullOrEmpty(link.FromCC) && !string.IsNullOrEmpty(link.ToCC)
                        && dic.TryGetValue(link.FromCC, out cc1) && dic.TryGetValue(link.ToCC, out cc2))
                    {
                        try
                        {
                            if (cc1.Type == WdContentControlType.wdContentControlCheckBox)
                            {
                                if (cc1.Checked)
                                {
                                    WordHelper.ShowContentControl(cc2, true);
                                }
                                else
                                {
                                    WordHelper.HideContentControl(cc2, true);
                                }
                            }
                            else if (cc1.Type == WdContentControlType.wdContentControlDropdownList || cc1.Type == WdContentControlType.wdContentControlComboBox)
                            {
                                if (cc1.ShowingPlaceholderText)
                                {
                                    WordHelper.ShowContentControl(cc2, true);
                                }
                                else
                                {
                                    using (Range rg = cc1.Range)
                                    {
                                        using (ContentControlListEntries list = cc1.DropdownListEntries)
                                        {
                                            if (rg.Text == list[1].Text)
                                            {
                                                WordHelper.ShowContentControl(cc2, true);
                                            }
                                            else
                                            {
                                                WordHelper.HideContentControl(cc2, true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-points every element whose unprefixed contextRef attribute equals oldValue; callers
        /// rename the context element itself before this step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateContextRef(XmlDocument xmlDoc, string oldValue, string newValue)
        {
            foreach (XmlElement fact in xmlDoc.SelectNodes(string.Format("//*[@{0}='{1}']", "contextRef", oldValue)))
            {
                fact.SetAttribute("contextRef", newValue);
            }
        }

        /// <summary>
        /// Builds the instance, adds generator comments and writes it to filePath;
        /// keepContextPlaceHolder true leaves placeholder context ids in the file and only sets the
        /// entity identifiers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExportXbrlInstanceFile(NetOffice.WordApi.Document wordDoc, string filePath, bool keepContextPlaceHolder)
        {
            XmlDocument xmlDoc = ExportXbrlInstance(wordDoc, keepContextPlaceHolder).ToXml();

            AddCommentsToXbrlInstance(xmlDoc, wordDoc);
            xmlDoc.Save(filePath);
        }

        /// <summary>
        /// Checks that the document is an XBRL report with no revisions, then builds an instance
        /// from the XBRL template. Contexts and units come from the Word template's stored mapping
        /// when that file can be read, otherwise from the document's own mapping, while facts
        /// always come from the document's mapping. When ccFactMappings is given, it receives the
        /// control ID behind each exported item and tuple. Each failed precondition throws with a
        /// message for the user.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XbrlInstance ExportXbrlInstance(NetOffice.WordApi.Document wordDoc, bool keepContextPlaceHolder = false, List<CCFactMapping> ccFactMappings = null)
        {
            DocumentContext docContext = DocumentContext.GetContext(wordDoc);
            if (!docContext.IsReport)
            {
                throw new Exception("非质量工具箱生成的报告文档，不能保存。");
            }

            if (docContext.ReportConfig == null)
            {
                throw new Exception("验证是否质量工具箱文档失败，可能组件没有安装正确，或者文档中含有损坏的自定义标签。");
            }

            if (!docContext.ReportConfig.IsXBRL)
            {
                throw new Exception("非XBRL报告，无法生成XBRL实例文档。");
            }

            if (WordHelper.HasRevisions(wordDoc))
            {
                throw new Exception("为保证导出的XBRL文件正确,请将此文档中的修订模式和修订痕迹全部接受,然后重试。");
            }

            XbrlInfo xbrlInfo = new XbrlInfo(wordDoc);

            // The template name stored in XbrlInfo takes precedence; WordHelper.GetTemplateName is
            // used only when it is empty.
            string templateName = xbrlInfo.Template;
            if (string.IsNullOrEmpty(xbrlInfo.Template))
            {
                templateName = WordHelper.GetTemplateName(wordDoc);
            }
            // This config serves only to locate the Word template file whose mapping supplies
            // contexts and units; the XBRL template itself comes from the document context's
            // config.
            ReportConfig reportConfig = GetConfig(xbrlInfo.ReportCode, templateName);

            XbrlTemplate xbrlTemplate = new XbrlTemplate(docContext.ReportConfig);
            if (xbrlTemplate.XbrlInstanceTemplateContent == null)
            {
                throw new Exception("获取XBRL文档模板为空");
            }

            XbrlMapping xbrlMapping = new XbrlMapping(wordDoc);
            if (xbrlMapping == null || xbrlMapping.Mappings.Count == 0)
            {
                throw new Exception("文档未绑定任何事实数据项，无法生成XBRL文件。");
            }


            XbrlMapping originXbrlMapping = TryGetXbrlMappingFromDocTemplate(reportConfig);
            if (originXbrlMapping == null)
            {
                originXbrlMapping = xbrlMapping;
            }

            // XbrlInstance is constructed from a file path, so the filled template text goes
            // through a temporary file.
            string instanceContent = FillContextFromMappingToTemplate(originXbrlMapping, xbrlTemplate.XbrlInstanceTemplateContent);

            string tmpFile = Path.GetTempFileName();
            File.WriteAllText(tmpFile, instanceContent);

            XbrlInstance typeConvertInstance = new XbrlInstance(tmpFile);

            var dic = WordHelper.GetAllContentControlsDic(wordDoc);

            // The show-deleted-paragraphs state is switched off during the export and put back in
            // finally, also when the export throws.
            bool preShowingDeletedParaState = ShowDeletedParaFunc.IsShowingDeletedPara(wordDoc);
            if (preShowingDeletedParaState)
            {
                ShowDeletedParaFunc.Update(wordDoc, false);
            }
            try
            {
                // Controls in hidden rule groups and options, and every control nested inside
                // them, are left out of the export.
                HashSet<String> hiddenCCs = GetHiddenCCs(wordDoc, dic);

                // tupleSN is passed by reference through the whole recursion, so generated tuple
                // ids are unique in the instance.
                int tupleSN = 0;
                Export(wordDoc, dic, hiddenCCs, xbrlMapping, typeConvertInstance, typeConvertInstance.Facts, null, ccFactMappings, ref tupleSN);

                // Order matters: the fixed facts are added before unused contexts and units are
                // removed, so contexts only they refer to survive; blank items go next, and
                // context ids are resolved last, on the contexts that remain.
                SetFinacialStatement(typeConvertInstance, wordDoc);
                SetBaoGaoYiWuRenDaiMa(typeConvertInstance, wordDoc);
                AddReportSNAndDate(typeConvertInstance, wordDoc);
                RemoveUnusedContext(typeConvertInstance);
                RemoveUnusedUnit(typeConvertInstance);
                RemoveBlankItems(typeConvertInstance);
                if (!keepContextPlaceHolder)
                {
                    ProcessContextAndRef(typeConvertInstance, wordDoc);
                }
                else
                {
                    ProcessContextIdentifier(typeConvertInstance, wordDoc);
                }
                typeConvertInstance.OrderTupleFacts();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (preShowingDeletedParaState)
                {
                    ShowDeletedParaFunc.Update(wordDoc, true);
                }
            }

            return typeConvertInstance;
        }

        /// <summary>
        /// Adds mappings present in the Word template but missing from the document, for controls
        /// that exist in the document, and saves the merged mapping. It returns without changes
        /// when the document has no report config or the template file or its mapping cannot be
        /// found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MergeMissingMappingFromTemplate(NetOffice.WordApi.Document wordDoc)
        {
            using (NetOffice.WordApi.Document tmpDoc = WordHelper.DuplicateDocProxy(wordDoc))
            {
                DocumentContext docContext = DocumentContext.GetContext(tmpDoc);
                if (docContext.ReportConfig == null)
                {
                    return;
                }
                XbrlMapping templateMapping = TryGetXbrlMappingFromDocTemplate(docContext.ReportConfig);
                if (templateMapping == null)
                {
                    return;
                }
                XbrlMapping thisMapping = new XbrlMapping(tmpDoc);
                var dic = WordHelper.GetAllContentControlsDic(tmpDoc);

                CombineMapping(thisMapping, templateMapping, dic);

                thisMapping.SaveToWord(tmpDoc);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MergeRulerFromTemplate(NetOffice.WordApi.Document wordDoc)
        {
        }

        /// <summary>
        /// Reads rules from the Word template under Templates in the program location; a missing
        /// file is logged and gives null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XbrlRule TryGetRulerFromDocTemplate(ReportConfig reportConfig)
        {
            string tplFile = Path.Combine(ApplicationHelper.GetProgramLocation(), "Templates\\", reportConfig.WordTemplateFileName);
            if (File.Exists(tplFile))
            {
                return GetXbrlRuler(tplFile);
            }
            else
            {
                LogHelperLocator.LogHelper.LogErrMsg("模板文件不存在[{0}]", tplFile);
            }
            return null;
        }

        /// <summary>
        /// Opens the file read-only while letting others keep it open for writing, so a template
        /// that is open in Word can still be read. Each custom XML part with a schema reference
        /// whose uri attribute equals XbrlRule.SchemNamespace has its stream read; the break leaves
        /// only the attribute loop, so a later matching part replaces an earlier one. No matching
        /// part, or empty content, gives null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XbrlRule GetXbrlRuler(string file)
        {
            using (FileStream fStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                WordprocessingDocument doc = WordprocessingDocument.Open(fStream, false);

                List<CustomXmlPart> parts = doc.MainDocumentPart.CustomXmlParts.ToList();

                string content = null;
                foreach (CustomXmlPart part in parts)
                {
                    foreach (OpenXmlElement ele in part.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                    {
                        if (ele.HasAttributes)
                        {
                            foreach (OpenXmlAttribute attr in ele.GetAttributes())
                            {
                                if (attr.LocalName == "uri" && attr.Value == XbrlRule.SchemNamespace)
                                {
                                    content = new StreamReader(part.GetStream(), true).ReadToEnd();
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!string.IsNullOrEmpty(content))
                {
                    return new XbrlRule(content);
                }
            }
            return null;
        }

        /// <summary>
        /// Same template lookup as TryGetRulerFromDocTemplate, returning the template's mapping
        /// instead of its rules.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XbrlMapping TryGetXbrlMappingFromDocTemplate(ReportConfig reportConfig)
        {
            string tplFile = Path.Combine(ApplicationHelper.GetProgramLocation(), "Templates\\", reportConfig.WordTemplateFileName);
            if (File.Exists(tplFile))
            {
                return GetXbrlMapping(tplFile);
            }
            else
            {
                LogHelperLocator.LogHelper.LogErrMsg("模板文件不存在[{0}]", tplFile);
            }
            return null;
        }

        /// <summary>
        /// Same part search as GetXbrlRuler, matching XbrlMapping.SchemNamespace and building an
        /// XbrlMapping from the text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XbrlMapping GetXbrlMapping(string file)
        {
            using (FileStream fStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                WordprocessingDocument doc = WordprocessingDocument.Open(fStream, false);

                List<CustomXmlPart> parts = doc.MainDocumentPart.CustomXmlParts.ToList();

                string content = null;
                foreach (CustomXmlPart part in parts)
                {
                    foreach (OpenXmlElement ele in part.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                    {
                        if (ele.HasAttributes)
                        {
                            foreach (OpenXmlAttribute attr in ele.GetAttributes())
                            {
                                if (attr.LocalName == "uri" && attr.Value == XbrlMapping.SchemNamespace)
                                {
                                    content = new StreamReader(part.GetStream(), true).ReadToEnd();
                                    break;
                                }
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(content))
                {
                    return new XbrlMapping(content);
                }
            }
            return null;
        }

        /// <summary>
        /// 将模板的映射与word中的进行智能合并，模板中比word中多余的映射进行添加
        /// </summary>
        /// <param name="thisMapping">word已绑定的事实项</param>
        /// <param name="newMapping">报告模板中原有绑定的事实项</param>
        /// <param name="ccDic"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CombineMapping(XbrlMapping thisMapping, XbrlMapping newMapping, Dictionary<String, ContentControl> ccDic)
        {
            // New ids continue after the highest id in thisMapping; every Id must parse as an int,
            // and a null Id counts as 0. A template tuple mapping is added when no existing tuple
            // mapping has its CCid and its control is in ccDic, and its old-to-new id pair is kept
            // so item mappings under it can follow. For example, with highest id 12, template
            // tuple "3" becomes "13" and its item with TupleId "3" becomes "14" with TupleId "13".
            int mappingMaxId = 0;
            foreach (var mapping in thisMapping.Mappings)
            {
                if (Convert.ToInt32(mapping.Id) > mappingMaxId)
                {
                    mappingMaxId = Convert.ToInt32(mapping.Id);
                }
            }

            Dictionary<string, int> tupleIdsConflict = new Dictionary<string, int>();
            foreach (var newTupleMapping in newMapping.TupleMappings)
            {
                if (!thisMapping.TupleMappings.Exists(i => i.CCid == newTupleMapping.CCid) && ccDic.ContainsKey(newTupleMapping.CCid))
                {
                    mappingMaxId++;
                    tupleIdsConflict[newTupleMapping.Id] = mappingMaxId;
                    newTupleMapping.Id = mappingMaxId.ToString();
                    thisMapping.TupleMappings.Add(newTupleMapping);
                }
            }
            // Item mappings are added on the same terms; one whose tuple was not added keeps its
            // TupleId unchanged. The template's mapping objects are changed in place and moved
            // into thisMapping.
            foreach (var newItemMapping in newMapping.ItemMappings)
            {
                if (!thisMapping.ItemMappings.Exists(i => i.CCid == newItemMapping.CCid) && ccDic.ContainsKey(newItemMapping.CCid))
                {
                    mappingMaxId++;
                    newItemMapping.Id = mappingMaxId.ToString();
                    int newId;
                    if (!string.IsNullOrWhiteSpace(newItemMapping.TupleId) && tupleIdsConflict.TryGetValue(newItemMapping.TupleId, out newId))
                    {
                        newItemMapping.TupleId = newId.ToString();
                    }
                    thisMapping.ItemMappings.Add(newItemMapping);
                }
            }
        }

        /// <summary>
        /// Same merge as the overload above, with control existence tested against a set of control
        /// IDs instead of a dictionary.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CombineMapping(XbrlMapping thisMapping, XbrlMapping newMapping, HashSet<string> allCCIds)
        {
            int mappingMaxId = 0;
            foreach (var mapping in thisMapping.Mappings)
            {
                if (Convert.ToInt32(mapping.Id) > mappingMaxId)
                {
                    mappingMaxId = Convert.ToInt32(mapping.Id);
                }
            }

            Dictionary<string, int> tupleIdsConflict = new Dictionary<string, int>();
            foreach (var newTupleMapping in newMapping.TupleMappings)
            {
                if (!thisMapping.TupleMappings.Exists(i => i.CCid == newTupleMapping.CCid) && allCCIds.Contains(newTupleMapping.CCid))
                {
                    mappingMaxId++;
                    tupleIdsConflict[newTupleMapping.Id] = mappingMaxId;
                    newTupleMapping.Id = mappingMaxId.ToString();
                    thisMapping.TupleMappings.Add(newTupleMapping);
                }
            }
            foreach (var newItemMapping in newMapping.ItemMappings)
            {
                if (!thisMapping.ItemMappings.Exists(i => i.CCid == newItemMapping.CCid) && allCCIds.Contains(newItemMapping.CCid))
                {
                    mappingMaxId++;
                    newItemMapping.Id = mappingMaxId.ToString();
                    int newId;
                    if (!string.IsNullOrWhiteSpace(newItemMapping.TupleId) && tupleIdsConflict.TryGetValue(newItemMapping.TupleId, out newId))
                    {
                        newItemMapping.TupleId = newId.ToString();
                    }
                    thisMapping.ItemMappings.Add(newItemMapping);
                }
            }
        }

        /// <summary>
        /// Inserts the mapping's contexts and units into the instance template text just before its
        /// last "&lt;/xbrli:xbrl&gt;", so they become the last children of the root. The template
        /// must contain that exact closing tag, because LastIndexOf returns -1 otherwise and Insert
        /// throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FillContextFromMappingToTemplate(XbrlMapping xbrlMapping, string xbrlTemplateContent)
        {
            string contextsXMLStr = string.Empty;
            if (!string.IsNullOrEmpty(xbrlMapping.ContextsXML))
            {
                // ContextsXML wraps the context elements in a root element; reading the inner XML
                // yields only those children, without the wrapper.
                using (XmlReader contextReader = XElement.Parse(xbrlMapping.ContextsXML).CreateReader())
                {
                    contextReader.MoveToContent();
                    contextsXMLStr = contextReader.ReadInnerXml();
                }
            }

            string unitsXMLStr = string.Empty;
            if (!string.IsNullOrEmpty(xbrlMapping.UnitsXML))
            {
                using (XmlReader unitReader = XElement.Parse(xbrlMapping.UnitsXML).CreateReader())
                {
                    unitReader.MoveToContent();
                    unitsXMLStr = unitReader.ReadInnerXml();
                }
            }

            // ccReference elements holding only text and symbolLib spans are removed; without
            // RegexOptions.Singleline the symbolLib pattern matches only when its start and end
            // tags sit on one line.
            string afterClearContent = Regex.Replace(Regex.Replace(xbrlTemplateContent, @"<ccReference>[^<]+</ccReference>", ""), @"<symbolLib.*</symbolLib>", "");
            int lastClosingIndex = afterClearContent.LastIndexOf("</xbrli:xbrl>");
            contextsXMLStr = contextsXMLStr.Replace("xmlns=\"\"", "");
            contextsXMLStr = contextsXMLStr.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance xbrli-instance-2014-03-01.xsd\"", "");
            // HtmlDecode turns entity references in the copied contexts and units into plain
            // characters before they are pasted in.
            string newConcat = System.Web.HttpUtility.HtmlDecode(contextsXMLStr + unitsXMLStr);
            return afterClearContent.Insert(lastClosingIndex, newConcat);
        }

        /// <summary>
        /// Walks the mapping tree one tuple level at a time; tupleId null means the top level.
        /// Items at this level are added to facts unless their control is hidden. Tuple mappings
        /// are grouped by element name and sorted by the position of their controls, and each
        /// visible one becomes a new Tuple filled by a recursive call with its mapping Id. A tuple
        /// that ends with no facts is not added, though its control entry may already be in
        /// ccIdFactMappings.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Export(NetOffice.WordApi.Document wordDoc, Dictionary<String, ContentControl> allContentControls, HashSet<string> hiddenCCs, XbrlMapping xbrlMapping, XbrlInstance xbrlInstance, List<Fact> facts, string tupleId, List<CCFactMapping> ccIdFactMappings, ref int tupleSN)
        {
            #region 非Tuple
            var itemMappings = xbrlMapping.FindItemMappingByTupleId(tupleId);
            if (itemMappings != null)
            {
                foreach (var item in itemMappings)
                {
                    if (!hiddenCCs.Contains(item.CCid))
                    {
                        ExportItem(wordDoc, item, allContentControls, xbrlInstance, facts, ccIdFactMappings);
                    }
                }
            }
            #endregion

            #region Tuple
            var tupleMappings = xbrlMapping.FindTupleMappingByTupleId(tupleId);
            if (tupleMappings != null)
            {
                foreach (var itemGroup in tupleMappings.GroupBy(m => m.EleName))
                {
                    // An element name missing from the taxonomy is logged and its whole group of
                    // tuples skipped.
                    Element ele = xbrlInstance.Taxonomy.GetElement(itemGroup.Key);
                    if (ele == null)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg(string.Format("在分类标准中找不到元素{0}", itemGroup.Key));
                        continue;
                    }

                    int tupleCount = itemGroup.Count();

                    var itemGroups = SortTupleMappings(itemGroup.ToList(), allContentControls);

                    foreach (var tupleMapping in itemGroups)
                    {
                        if (!hiddenCCs.Contains(tupleMapping.CCid))
                        {
                            tupleSN++;
                            // With tupleSN at 0 on entry, the first visible tuple gets id
                            // tupleAutoId1, the next tupleAutoId2, and so on across all levels.
                            Tuple tuple = new Tuple(xbrlInstance, ele, new List<Fact>(), String.Format("tupleAutoId{0}", tupleSN));
                            ContentControl cc = null;
                            if (ccIdFactMappings != null && allContentControls.TryGetValue(tupleMapping.CCid, out cc))
                            {
                                ccIdFactMappings.Add(new CCFactMapping { CcId = cc.ID, Fact = tuple });
                            }
                            Export(wordDoc, allContentControls, hiddenCCs, xbrlMapping, xbrlInstance, tuple.Facts, tupleMapping.Id, ccIdFactMappings, ref tupleSN);

                            if (tuple.Facts.Count > 0)
                            {
                                facts.Add(tuple);
                            }
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Turns one item mapping into an Item. Nothing happens when the control is missing, the
        /// element is unknown (which is logged), or the value read is empty after trimming; the
        /// empty check runs before the context lookup, so an empty control never triggers the
        /// missing-context exception. Decimals come from the mapping, else from the element's
        /// default, and a unit id with no match leaves the unit null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExportItem(NetOffice.WordApi.Document wordDoc, ItemMapping itemMapping, Dictionary<String, ContentControl> allContentControls, XbrlInstance xbrlInstance, List<Fact> facts, List<CCFactMapping> ccIdFactMapping = null)
        {
            ContentControl contentControl;
            if (allContentControls.TryGetValue(itemMapping.CCid, out contentControl))
            {
                Element schemaEle = xbrlInstance.Taxonomy.GetElement(itemMapping.EleName);
                if (schemaEle == null)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(string.Format("在分类标准中找不到元素{0}", itemMapping.EleName));
                    return;
                }

                string value = GetFactValue(schemaEle, contentControl, itemMapping.Decimals);
                if (!string.IsNullOrEmpty(value))
                {
                    value = value.Trim();
                }
                if (string.IsNullOrEmpty(value))
                {
                    //如果值为空，则不导出
                    return;
                }

                Context context = null;
                if (!string.IsNullOrEmpty(itemMapping.ContextId))
                {
                    context = xbrlInstance.Contexts.FirstOrDefault(c => c.Id == itemMapping.ContextId);
                }
                if (context == null)
                {
                    throw new Exception(string.Format("在xbrl实例中找不到ContextId={0}的Context元素", itemMapping.ContextId));
                }

                Unit unit = null;
                if (!string.IsNullOrEmpty(itemMapping.Unit))
                {
                    unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == itemMapping.Unit);
                }

                string decimalsString = null;
                if (itemMapping.Decimals.HasValue)
                {
                    decimalsString = itemMapping.Decimals.ToString();
                }
                else
                {
                    decimalsString = schemaEle.GetDefaultDecimals().ToString();
                }

                //Tuple参数具有重复的项处理
                try
                {
                    // An earlier fact with the same element and context in this list is removed
                    // first, so when two mappings yield the same fact the later one wins.
                    facts.RemoveAll(i => i.SchemaElement == schemaEle && i is Item && ((i as Item).ContextRefName == context.Id));//---2017-07-04 一些0101财务报表 删除重复的
                }
                catch (Exception ex)
                {

                }

                Item item = new Item(xbrlInstance, schemaEle, context, value, unit, decimalsString);
                facts.Add(item);

                if (ccIdFactMapping != null)
                {
                    ccIdFactMapping.Add(new CCFactMapping { CcId = contentControl.ID, Fact = item });
                }
            }
        }

        /// <summary>
        /// Reads one control's value in the form the instance stores, by control type; null means
        /// there is nothing to export. Text containing the literal checked for and shorter than six
        /// characters counts as empty. For rich text with a listed numeric, date or string type,
        /// and for other plain controls, the text goes through DBC_SBC_Converter.ToDBC, is written
        /// back into the control when that changed it, and is formatted by FormatFactValueToStore
        /// with the mapping's decimals, the element default, or 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetFactValue(Element schemaEle, ContentControl contentControl, int? decimals)
        {
            try
            {
                DocumentContext docContext = DocumentContext.GetContext(contentControl.Range.Document);

                if (contentControl.Type == WdContentControlType.wdContentControlRichText)
                {
                    if (!contentControl.ShowingPlaceholderText)
                    {
                        using (Range rg = contentControl.Range)
                        {
                            string tmp = rg.Text;
                            if (tmp.Contains("点击") && tmp.Length < 6)
                            {
                                return null;
                            }

                            try
                            {
                                if (schemaEle.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    schemaEle.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    schemaEle.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    schemaEle.TypeName.Name.IndexOf("stringItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    schemaEle.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    schemaEle.TypeName.Name.IndexOf("sharesItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    schemaEle.TypeName.Name.IndexOf("nonnumericItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    schemaEle.TypeName.Name.IndexOf("dateItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    tmp = DBC_SBC_Converter.ToDBC(tmp);
                                    if (rg.Text != tmp)
                                    {
                                        try
                                        {
                                            contentControl.Range.Text = tmp;
                                        }
                                        catch (Exception ex)
                                        {
                                            LogHelperLocator.LogHelper.LogErrMsg("全角转半角如果有写入异常，则忽略。" + ex);
                                        }
                                    }

                                    if (decimals.HasValue)
                                    {
                                        tmp = FormatFactValueToStore(tmp, schemaEle, docContext.XbrlTaxonomy, decimals.Value);
                                    }
                                    else
                                    {
                                        var dec = schemaEle.GetDefaultDecimals();
                                        tmp = FormatFactValueToStore(tmp, schemaEle, docContext.XbrlTaxonomy, dec.HasValue ? dec.Value : 0);
                                    }

                                    return tmp;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg(ex);
                            }

                            //内容含html标签，需要检查是否有文本框或图片内容
                            try
                            {
                                // Rich text of any other type is exported as HTML from
                                // WordHelper.GetHtmlContent; if that fails, the plain text
                                // stripped to printable ASCII is used.
                                return WordHelper.GetHtmlContent(contentControl.Range, false);
                            }
                            catch
                            {
                                tmp = ReplaceLowOrderASCIICharacters(tmp);
                                return tmp;
                            }
                        }
                    }
                }
                else if (contentControl.Type == WdContentControlType.wdContentControlDropdownList)
                {
                    // A dropdown exports the Value of the entry whose Text matches the shown text;
                    // with no match the method ends with null.
                    using (contentControl.Range)
                    {
                        string tmp = contentControl.Range.Text;
                        using (ContentControlListEntries entries = contentControl.DropdownListEntries)
                        {
                            foreach (ContentControlListEntry entry in entries)
                            {
                                if (entry.Text == tmp)
                                {
                                    return entry.Value;
                                }
                            }
                        }
                    }
                }
                else if (contentControl.Type == WdContentControlType.wdContentControlComboBox)
                {
                    using (Range ccRg = contentControl.Range)
                    {
                        using (ContentControlListEntries entries = contentControl.DropdownListEntries)
                        {
                            string tmp = ccRg.Text;

                            if (tmp.Contains("点击") && tmp.Length < 6)
                            {
                                return null;
                            }

                            // For yesNoItemType the first list entry means "true" and the second
                            // "false"; any other text, or a list too short to compare, gives null.
                            if ((object)schemaEle != null && schemaEle.TypeName.Name.IndexOf("yesNoItemType", StringComparison.OrdinalIgnoreCase) >= 0 && !string.IsNullOrEmpty(tmp))
                            {
                                try
                                {
                                    if (tmp.Trim() == entries[1].Text)
                                    {
                                        return "true";
                                    }
                                    if (tmp.Trim() == entries[2].Text)
                                    {
                                        return "false";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogHelperLocator.LogHelper.LogErrMsg(ex, "transform yesnoitemtype failed.");
                                }
                                return null;
                            }

                            // A combo box in placeholder state falls through to null.
                            if (!contentControl.ShowingPlaceholderText)
                            {
                                if (!string.IsNullOrEmpty(tmp))
                                {
                                    if (decimals.HasValue)
                                    {
                                        tmp = FormatFactValueToStore(tmp, schemaEle, docContext.XbrlTaxonomy, decimals.Value);
                                    }
                                    else
                                    {
                                        var dec = schemaEle.GetDefaultDecimals();
                                        tmp = FormatFactValueToStore(tmp, schemaEle, docContext.XbrlTaxonomy, dec.HasValue ? dec.Value : 0);
                                    }
                                }

                                return tmp;
                            }
                        }
                    }
                }
                else if (contentControl.Type == WdContentControlType.wdContentControlCheckBox)
                {
                    // An unchecked box exports "false" on its own; when it has a paired checkbox
                    // it exports "false" only if the partner is checked, and null when neither is,
                    // so an untouched pair exports nothing.
                    if (contentControl.Checked)
                    {
                        return "true";
                    }
                    else
                    {
                        ContentControl pairedCheckbox = CheckBoxHandler.GetPairedCheckbox(contentControl);
                        if (pairedCheckbox != null)
                        {
                            if (pairedCheckbox.Checked)
                            {
                                return "false";
                            } 

                            return null; //双选框选的时候判断是否已经勾选了相对的
                        }

                        return "false"; //单个选框选的时候判断双选框
                    }
                }
                else
                {
                    // Any other control type is read like typed rich text, but with no type check
                    // before the conversion and no HTML fallback.
                    using (Range rg = contentControl.Range)
                    {
                        if (!contentControl.ShowingPlaceholderText)
                        {
                            string tmp = rg.Text;
                            if (tmp.Contains("点击") && tmp.Length < 6)
                            {
                                return null;
                            }

                            if (!string.IsNullOrEmpty(tmp))
                            {
                                tmp = DBC_SBC_Converter.ToDBC(tmp);
                                if (rg.Text != tmp)
                                {
                                    try
                                    {
                                        contentControl.Range.Text = tmp;
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelperLocator.LogHelper.LogErrMsg("全角转半角如果有写入异常，则忽略。" + ex);
                                    }
                                }

                                if (decimals.HasValue)
                                {
                                    tmp = FormatFactValueToStore(tmp, schemaEle, docContext.XbrlTaxonomy, decimals.Value);
                                }
                                else
                                {
                                    var dec = schemaEle.GetDefaultDecimals();
                                    tmp = FormatFactValueToStore(tmp, schemaEle, docContext.XbrlTaxonomy, dec.HasValue ? dec.Value : 0);
                                }
                            }

                            try
                            {
                                return tmp;
                            }
                            catch (Exception ex)
                            {
                                return null;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Releases the child proxies created through the control during the read, on every
                // path out of the method.
                contentControl.DisposeChildInstances();
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveUnusedContext(XbrlInstance xbrlInstance)
        {
            // Removes contexts that no Item from FetchAllItems refers to by id; they are collected
            // first and removed afterwards so Contexts is not changed while it is being
            // enumerated.
            List<Item> items = xbrlInstance.FetchAllItems();
            List<Context> removeContexts = new List<Context>();
            foreach (var c in xbrlInstance.Contexts)
            {
                if (!items.Any(i => i.ContextRefName == c.Id))
                {
                    removeContexts.Add(c);
                }
            }
            foreach (var c in removeContexts)
            {
                xbrlInstance.Contexts.Remove(c);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveUnusedUnit(XbrlInstance xbrlInstance)
        {
            // Same clean-up for units, matched on UnitRefName.
            List<Item> items = xbrlInstance.FetchAllItems();
            List<Unit> removeUnits = new List<Unit>();
            foreach (var u in xbrlInstance.Units)
            {
                if (!items.Any(i => i.UnitRefName == u.Id))
                {
                    removeUnits.Add(u);
                }
            }
            foreach (var u in removeUnits)
            {
                xbrlInstance.Units.Remove(u);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveBlankItems(XbrlInstance xbrlInstance)
        {
            RemoveBlankItems(xbrlInstance.Facts);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveBlankItems(List<Fact> facts)
        {
            // Removes items with empty values and then tuples left with no facts, working
            // bottom-up so emptiness spreads from nested tuples to their parents; removal waits
            // until after the loop.
            List<Fact> removeFacts = new List<Fact>();
            foreach (var f in facts)
            {
                if (f is Item)
                {
                    Item item = f as Item;
                    if (string.IsNullOrEmpty(item.Value))
                    {
                        removeFacts.Add(item);
                    }
                }
                else if (f is Tuple)
                {
                    Tuple tuple = f as Tuple;
                    RemoveBlankItems(tuple.Facts);
                    if (tuple.Facts.Count == 0)
                    {
                        removeFacts.Add(tuple);
                    }
                }
            }
            foreach (var f in removeFacts)
            {
                facts.Remove(f);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ProcessContextIdentifier(XbrlInstance xbrlInstance, NetOffice.WordApi.Document wordDoc)
        {
            // Sets each context's entity identifier from the document's info and leaves ids and
            // periods unchanged.
            XbrlInfo info = new XbrlInfo(wordDoc);
            foreach (var context in xbrlInstance.Contexts)
            {
                context.Entity.Identifier.Value = info.ZhengQuanDaiMa;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ProcessContextAndRef(XbrlInstance xbrlInstance, NetOffice.WordApi.Document wordDoc)
        {
            // Chooses temporary-report or regular-report resolution by the document's report type.
            if (DocumentContext.GetContext(wordDoc).ReportConfig.Type == ReportType.临时报告)
            {
                ProcessContextAndRef_TempReport(xbrlInstance, wordDoc);
            }
            else
            {
                ProcessContextAndRef_RegularReport(xbrlInstance, wordDoc);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ProcessContextAndRef_TempReport(XbrlInstance xbrlInstance, NetOffice.WordApi.Document wordDoc)
        {
            DateTime date = DateTime.Now;

            // These ids embed DateTime.Now as invariant digits, including the time of day.
            string contextId1 = string.Format("{0}{1}{2}", ContextPrefix.当期, "term2", date.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture)); //单值  CurrentYEAR           end date
            string contextId2 = string.Format("{0}{1}{2}", ContextPrefix.当期, "term1", date.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture)); //单值   last year           end date


            //设置Instance文档
            XbrlInfo info = new XbrlInfo(wordDoc);
            // c111b becomes a duration whose start and end are both the captured time, and c111a
            // an instant at that time; both ids share that single timestamp. Other contexts keep
            // their id and period, and every context gets the entity identifier.
            foreach (var context in xbrlInstance.Contexts)
            {
                string innerId = context.Id;

                if (innerId == "c111b")
                {
                    context.Id = contextId2;
                    context.Period = new Period(ContextPeriodType.Duration, date, date);
                }
                else if (innerId == "c111a")
                {
                    context.Id = contextId1;
                    context.Period = new Period(ContextPeriodType.Instant, date, null);
                }
                context.Entity.Identifier.Value = info.ZhengQuanDaiMa;
            }
        }

        /// <summary>
        /// The year a regular report's contexts are resolved with. A report year below 2000 is treated
        /// as unset: it falls back to the year before the announcement year, or before the current year
        /// when no announcement date is stored.
        /// </summary>
        internal static int GetReportYear(XbrlInfo info)
        {
            // For example, ReportYear 0 with GongGaoRiQi in April 2021 gives 2020.
            int year = info.ReportYear;
            if (year < 2000)
            {
                year = (info.GongGaoRiQi == default(DateTime) ? DateTime.Now.Year : info.GongGaoRiQi.Year) - 1;
            }
            return year;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ProcessContextAndRef_RegularReport(XbrlInstance xbrlInstance, NetOffice.WordApi.Document wordDoc)
        {
            // Resolves placeholder context ids into real ids and periods for the year from
            // GetReportYear. The old-template rule is tried first and the general rule only when
            // it fails. A resolved id containing term1 becomes a duration and one containing term2
            // an instant, using the id and dates ContextHelper returned; unresolved contexts keep
            // their placeholder. Every context gets the entity identifier.
            DocumentContext docContext = DocumentContext.GetContext(wordDoc);
            XbrlInfo info = new XbrlInfo(wordDoc);
            int year = GetReportYear(info);
            foreach (var context in xbrlInstance.Contexts)
            {
                DateTime start;
                DateTime end;
                string reportCode;
                bool r = ContextHelper.TryGetRealContextIdForOldVersionTemplate(context.Id, info.ReportCode, year, out start, out end, out reportCode);
                if (!r)
                {
                    r = ContextHelper.TryGetRealContextId(context.Id, year, out start, out end, out reportCode);
                }
                if (r)
                {
                    if (context.Id.Contains("term1")) //d
                    {
                        context.Id = reportCode;
                        context.Period = new Period(ContextPeriodType.Duration, start, end);
                    }
                    else if (context.Id.Contains("term2")) //i
                    {
                        context.Id = reportCode;
                        context.Period = new Period(ContextPeriodType.Instant, start, end);
                    }
                }
                context.Entity.Identifier.Value = info.ZhengQuanDaiMa;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddCommentsToXbrlInstance(XmlDocument xmlDoc, NetOffice.WordApi.Document wordDoc)
        {
            // Adds four generator comments, each inserted before the document's last child,
            // normally the root, so they keep the order in which they are added; the document's
            // first child node is then removed. The taxonomy version must contain a space: the
            // second comment takes only the text before the first space, the fourth the whole
            // string. Report config code "011" takes its version from GetGB0101TaxonomyVersion.
            DateTime date = DateTime.Now;
            string taxonomyVersion = Configuration.GetTaxonomyVersion();
            if (DocumentContext.GetContext(wordDoc).ReportConfig.Code == "011")
            {
                taxonomyVersion = Configuration.GetGB0101TaxonomyVersion();
            }
            string templateVersion = Configuration.GetTemplateVersion();

            XmlComment xbrlInfo = xmlDoc.CreateComment(Configuration.BuildBy);
            xmlDoc.InsertBefore(xbrlInfo, xmlDoc.LastChild);

            XmlComment orgInfo = xmlDoc.CreateComment(String.Format("XBRL instance document provided by GD ++ {0} ++ version: {1} version", date, taxonomyVersion.Substring(0, taxonomyVersion.IndexOf(' '))));
            xmlDoc.InsertBefore(orgInfo, xmlDoc.LastChild);

            XmlComment templateInfo = xmlDoc.CreateComment(String.Format("template version: {0}", templateVersion));
            xmlDoc.InsertBefore(templateInfo, xmlDoc.LastChild);

            XmlComment timeInfo = xmlDoc.CreateComment(String.Format("generated date: {0}, taxonomy version: {1}", date, taxonomyVersion));
            xmlDoc.InsertBefore(timeInfo, xmlDoc.LastChild);

            xmlDoc.RemoveChild(xmlDoc.FirstChild);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<TupleMapping> SortTupleMappings(List<TupleMapping> tupleMappings, Dictionary<string, ContentControl> allContentControls)
        {
            // Orders tuple mappings by the start position of their controls; a mapping whose
            // control is missing gets position 0 and comes first, and OrderBy is stable, so ties
            // keep their input order. Tuple<,> here is the generic System.Tuple, since the alias
            // covers only the non-generic name.
            List<Tuple<TupleMapping, int>> tpls = new List<Tuple<TupleMapping, int>>();
            foreach (TupleMapping tm in tupleMappings)
            {
                ContentControl cc;
                int pos = 0;
                if (allContentControls.TryGetValue(tm.CCid, out cc))
                {
                    using (Range rg = cc.Range)
                    {
                        pos = rg.Start;
                    }
                }
                Tuple<TupleMapping, int> tpl = new Tuple<TupleMapping, int>(tm, pos);
                tpls.Add(tpl);
            }

            return tpls.OrderBy(ts => ts.Item2).Select(ts => ts.Item1).ToList();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static HashSet<string> GetHiddenCCs(NetOffice.WordApi.Document wordDoc, Dictionary<String, ContentControl> allCc)
        {
            // Collects IDs of controls that rules hide: for each rule group and rule option with
            // Visible 0, its own control and its units' controls, then every control nested inside
            // any of those. The nested pass loops over a snapshot because the set grows during the
            // loop, and a control whose range cannot be read is skipped.
            HashSet<string> ccIds = new HashSet<string>();
            XbrlRule rule = new XbrlRule(wordDoc);
            foreach (RulerGroup rulerGroup in rule.RulerGroups.FindAll(rG => rG.Visible == 0))
            {
                if (!ccIds.Contains(rulerGroup.CC))
                {
                    ccIds.Add(rulerGroup.CC);
                }
                foreach (RulerUnit rulerUnit in rulerGroup.Units)
                {
                    if (!ccIds.Contains(rulerUnit.CC))
                    {
                        ccIds.Add(rulerUnit.CC);
                    }
                }
            }
            foreach (RulerOption rulerOption in rule.RulerOptions.FindAll(rO => rO.Visible == 0))
            {
                if (!ccIds.Contains(rulerOption.CC))
                {
                    ccIds.Add(rulerOption.CC);
                }
                foreach (RulerUnit rulerUnit in rulerOption.Units)
                {
                    if (!ccIds.Contains(rulerUnit.CC))
                    {
                        ccIds.Add(rulerUnit.CC);
                    }
                }
            }

            foreach (string ccId in ccIds.ToList())
            {
                ContentControl cc;
                if (allCc.TryGetValue(ccId, out cc))
                {
                    try
                    {
                        foreach (ContentControl innerCc in cc.Range.ContentControls)
                        {
                            if (!ccIds.Contains(innerCc.ID))
                            {
                                ccIds.Add(innerCc.ID);
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }

            return ccIds;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatFactValueToStore(string value, Element xbrlEle, XbrlTaxonomy xbrlTaxonomy, int decimals)
        {
            // Normalizes a control's text into the stored form for the element's type. Characters
            // outside printable ASCII are removed first, so every branch, and the fall-through for
            // other types, sees only those. Numeric types are parsed, rounded to decimals and
            // printed with exactly that many places, or with the "#" format when decimals is zero
            // or negative; unparsable input gives null. For monetary 1234.567 with decimals 2 the
            // result is "1234.57" in a culture whose decimal separator is a period.
            value = ReplaceLowOrderASCIICharacters(value);

            if ((object)xbrlEle != null)
            {
                #region 根据分类标准类型格式化内容
                if (xbrlEle.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? decimalValue = ParseDecimal(value);
                    if (decimalValue.HasValue)
                    {
                        decimal d = Round(decimalValue.Value, decimals);
                        if (decimals > 0)
                        {
                            return d.ToString(string.Format("F{0}", decimals));
                        }
                        return d.ToString("#");
                    }
                    return null;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("sharesItemType", StringComparison.OrdinalIgnoreCase) >= 0 || xbrlEle.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0 || xbrlEle.TypeName.Name.IndexOf("stringItemType", StringComparison.OrdinalIgnoreCase) >= 0 || xbrlEle.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    //精确到【元】为所有整数，只有精确到【万分位】时拥有4位小数
                    decimal? decimalValue = ParseDecimal(value);
                    if (decimalValue.HasValue)
                    {
                        decimal d = Round(decimalValue.Value, decimals);
                        if (decimals > 0)
                        {
                            return d.ToString(string.Format("F{0}", decimals));
                        }
                        return d.ToString("#");
                    }
                    return null;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? decimalValue = ParseDecimal(value);
                    if (decimalValue.HasValue)
                    {
                        decimal d = Round(decimalValue.Value, decimals);
                        if (decimals > 0)
                        {
                            return d.ToString(string.Format("F{0}", decimals));
                        }
                        return d.ToString("#");
                    }
                    return null;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("percentItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? decimalValue = ParseDecimal(value);
                    if (decimalValue.HasValue)
                    {
                        decimal d = Round(decimalValue.Value, decimals);
                        if (decimals > 0)
                        {
                            return d.ToString(string.Format("F{0}", decimals));
                        }
                        return d.ToString("#");
                    }
                    return null;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("dateItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    DateTime outDt;
                    // Dates are parsed in the current culture and always printed as yyyy-MM-dd;
                    // text that does not parse gives null.
                    if (DateTime.TryParse(value, out outDt))
                    {
                        return outDt.ToString("yyyy-MM-dd");
                    }
                    return null;
                }

                #endregion
            }

            return value;
        }

        //四舍五入 Math.Round(2.25m,1)=2.2   Math.Round(2.35m,1)=2.4
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static decimal Round(decimal value, int decimals)
        {
            decimal d;
            try
            {
                if (decimals >= 0)
                {
                    d = Math.Round(value, decimals);
                    return d;
                }
                else
                {
                    // Negative decimals round to tens, hundreds and so on: decimals -3 gives
                    // padding 1000, so 12,345,678 becomes 12346 × 1000 = 12,346,000.
                    decimal padding = (decimal)Math.Pow(10, 0 - decimals);
                    d = Math.Round(Math.Round(value / padding) * padding);
                    return d;
                }
            }
            catch (Exception ex)
            {
                // A failure while rounding, such as an overflow, returns the value unrounded.
                d = value;
            }

            return d;
        }

        /// <summary>
        /// (0x20~0x7E)之外的都去掉
        /// </summary>
        /// <param name="tmp"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String ReplaceLowOrderASCIICharacters(string tmp)
        {
            // Only 0x20 to 0x7E survive, so tabs, line breaks and all non-ASCII characters,
            // Chinese text included, are removed.
            return Regex.Replace(tmp, @"[^\x20-\x7E]", string.Empty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static decimal? ParseDecimal(string str)
        {
            // Parses with NumberStyles.Any in the current culture, so group separators, currency
            // symbols, parentheses and surrounding spaces are accepted: "(1,000)" gives -1000
            // where commas group digits. A value containing "@" keeps only the part before the
            // first "@" and is divided by 100, so "12.5@" gives 0.125. Null or empty input gives
            // null.
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            decimal d;
            if (str.Contains("@"))
            {
                str = str.Substring(0, str.IndexOf('@'));
                if( decimal.TryParse(str.Trim(), System.Globalization.NumberStyles.Any, null, out d))
                {
                    return d / 100M;
                }
                return null;
            }

            if (decimal.TryParse(str.Trim(), System.Globalization.NumberStyles.Any, null, out d))
            {
                return d;
            }
            return null;
        }

        //确保存在公告日期和公告编号两个元素
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddReportSNAndDate(XbrlInstance xbrlInstance, NetOffice.WordApi.Document wordDoc)
        {
            // Ensures the top-level facts include BulletinNo, DateOfBOD and Symbol, adding each
            // missing one whose element is found under the first schema name given or, failing
            // that, the second. BulletinNo is added only when info has a number, in DateOfBOD's
            // context if that fact exists, else in the latest instant context. DateOfBOD is added
            // only when the date is set, in BulletinNo's context, which may be the one just
            // created, else the latest duration context, so when both are added they share one
            // context.
            XbrlInfo info = new XbrlInfo(wordDoc);

            //公告日期
            Fact gaoGaoDateFact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == "DateOfBOD");//公告日期
            //公告编号
            Fact gongGaoBianHaoFact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == "BulletinNo");//公告编号
            //股票代码
            Fact zhengQuanDaiMaFact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == "Symbol");//股票代码

            if (gongGaoBianHaoFact == null && !string.IsNullOrEmpty(info.GongGaoBianHao))
            {
                Element gongGaoBianHaoEle = xbrlInstance.Taxonomy.GetElement("cn-bas-bussinessInfo-model-2015-03-31", "BulletinNo");
                if (gongGaoBianHaoEle == null)
                {
                    gongGaoBianHaoEle = xbrlInstance.Taxonomy.GetElement("cn-fr-bank-model-2015-04-01", "BulletinNo");
                }
                if (gongGaoBianHaoEle != null)
                {
                    Context latestInstantContext;
                    if (gaoGaoDateFact != null)
                    {
                        latestInstantContext = (gaoGaoDateFact as Item).ContextRef;
                    }
                    else
                    {
                        latestInstantContext = GetLatestInstantContext(xbrlInstance);
                    }

                    if (latestInstantContext != null)
                    {
                        gongGaoBianHaoFact = new Item(xbrlInstance, gongGaoBianHaoEle, latestInstantContext, info.GongGaoBianHao);
                        xbrlInstance.Facts.Add(gongGaoBianHaoFact);
                    }
                }
            }

            if (gaoGaoDateFact == null && info.GongGaoRiQi != default(DateTime))
            {
                Element xbrlEle = xbrlInstance.Taxonomy.GetElement("cn-bas-bussinessInfo-model-2015-03-31", "DateOfBOD");
                if (xbrlEle == null)
                {
                    xbrlEle = xbrlInstance.Taxonomy.GetElement("cn-fr-bank-model-2015-04-01", "DateOfBOD");
                }
                if (xbrlEle != null)
                {
                    Context latestDurationContext = null;
                    if (gongGaoBianHaoFact != null)
                    {
                        latestDurationContext = (gongGaoBianHaoFact as Item).ContextRef;
                    }
                    else
                    {
                        latestDurationContext = GetLatestDurationContext(xbrlInstance);
                    }

                    if (latestDurationContext != null)
                    {
                        xbrlInstance.Facts.Add(new Item(xbrlInstance, xbrlEle, latestDurationContext, info.GongGaoRiQi.ToString("yyyy-MM-dd")));
                    }
                }
            }

            //股票代码信息 暂且设置为，取得公告日期对应的实例文档结束时间
            if (zhengQuanDaiMaFact == null)
            {
                // Symbol is added in the latest duration context, with that context's end date, as
                // yyyy-MM-dd, as its value.
                Element dateOfBodEle = xbrlInstance.Taxonomy.GetElement("cn-bas-bussinessInfo-model-2015-03-31", "Symbol");
                if (dateOfBodEle == null)
                {
                    dateOfBodEle = xbrlInstance.Taxonomy.GetElement("cn-fr-bank-model-2015-04-01", "Symbol");
                }
                if (dateOfBodEle != null)
                {
                    Context latestDurationContext = GetLatestDurationContext(xbrlInstance);
                    if (latestDurationContext != null)
                    {
                        xbrlInstance.Facts.Add(new Item(xbrlInstance, dateOfBodEle, latestDurationContext, latestDurationContext.Period.EndDate.ToString("yyyy-MM-dd")));
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetFinacialStatement(XbrlInstance xbrlInstance, NetOffice.WordApi.Document wordDoc)
        {
            // Looks up the report config condition named "1220409" and its item whose Value equals
            // the document's FinacialStatement; with no such config, condition or item nothing
            // changes. The StatementTypeOfFinancialReportEN fact is then set to that item's
            // EleValue: an existing fact is replaced by a new Item on the same element and
            // context, and a missing one is created in the latest duration context.
            DocumentContext docContext = DocumentContext.GetContext(wordDoc);
            XbrlInfo info = new XbrlInfo(wordDoc);
            if ((object)docContext.ReportConfig != null && docContext.ReportConfig.Conditions != null)
            {
                IxlaLix.ReportSystem.Common.Condition conditions = docContext.ReportConfig.Conditions.FirstOrDefault(c => c.Name == "1220409");
                if ((object)conditions != null && conditions.Items != null)
                {
                    ConditionItem conditionItem = conditions.Items.FirstOrDefault(c => c.Value == docContext.FinacialStatement);
                    if ((object)conditionItem != null)
                    {
                        Item statementTypeItem = xbrlInstance.Facts.FirstOrDefault(f => f.Name == "StatementTypeOfFinancialReportEN") as Item;
                        Context latestDurationContext = GetLatestDurationContext(xbrlInstance);
                        if (statementTypeItem == null)
                        {
                            Element schemaEle = xbrlInstance.Taxonomy.GetElement("cn-bas-bussinessInfo-model-2015-03-31", "StatementTypeOfFinancialReportEN");
                            if (schemaEle == null)
                            {
                                schemaEle = xbrlInstance.Taxonomy.GetElement("cn-fr-bank-model-2015-04-01", "StatementTypeOfFinancialReportEN");
                            }
                            if (schemaEle != null)
                            {
                                statementTypeItem = new Item(xbrlInstance, schemaEle, latestDurationContext, conditionItem.EleValue);
                                xbrlInstance.Facts.Add(statementTypeItem);
                            }
                        }
                        else
                        {
                            Element schemaEle = statementTypeItem.SchemaElement;
                            latestDurationContext = statementTypeItem.ContextRef;
                            xbrlInstance.Facts.Remove(statementTypeItem);
                            statementTypeItem = new Item(xbrlInstance, schemaEle, latestDurationContext, conditionItem.EleValue);
                            xbrlInstance.Facts.Add(statementTypeItem);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetBaoGaoYiWuRenDaiMa(XbrlInstance xbrlInstance, NetOffice.WordApi.Document wordDoc)
        {
            // Overwrites the value of the first top-level ZhengQuanDaiMa fact with the code stored
            // in the document's info; nothing happens when there is no such fact.
            XbrlInfo info = new XbrlInfo(wordDoc);
            //报告意见代码
            Item fact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == "ZhengQuanDaiMa") as Item;
            if (fact != null)
            {
                fact.Value = info.ZhengQuanDaiMa;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Context GetLatestInstantContext(XbrlInstance xbrlInstance)
        {
            // Picks the instant context with the latest InstantDate; on equal dates the first one
            // found is kept, and with no instant contexts the result is null.
            Context latestContext = null;
            foreach (Context context in xbrlInstance.Contexts)
            {
                if (context.Period.Type == ContextPeriodType.Instant)
                {
                    if (latestContext == null)
                    {
                        latestContext = context;
                    }
                    else if (latestContext.Period.InstantDate < context.Period.InstantDate)
                    {
                        latestContext = context;
                    }
                }
            }

            return latestContext;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Context GetLatestDurationContext(XbrlInstance xbrlInstance)
        {
            // Same search over duration contexts, compared by EndDate.
            Context latestContext = null;
            foreach (Context context in xbrlInstance.Contexts)
            {
                if (context.Period.Type == ContextPeriodType.Duration)
                {
                    if (latestContext == null)
                    {
                        latestContext = context;
                    }
                    else if (latestContext.Period.EndDate < context.Period.EndDate)
                    {
                        latestContext = context;
                    }
                }
            }

            return latestContext;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DateTime? GetMaxContextDate(XbrlInstance xbrlInstance)
        {
            // Latest date across all contexts, taking the instant date of instants and the end
            // date of durations; null when there are neither.
            DateTime? maxDate = null;

            foreach (Context context in xbrlInstance.Contexts)
            {
                if (context.Period.Type == ContextPeriodType.Instant)
                {
                    if (maxDate == null || maxDate < context.Period.InstantDate)
                    {
                        maxDate = context.Period.InstantDate;
                    }
                }
                else if (context.Period.Type == ContextPeriodType.Duration)
                {
                    if (maxDate == null || maxDate < context.Period.EndDate)
                    {
                        maxDate = context.Period.EndDate;
                    }
                }
            }
            return maxDate;
        }

        #region 报告输出名称和报告日期

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDefaultDocName(NetOffice.WordApi.Document wordDoc)
        {
            try
            {
                // Joins GongGaoMingChen and GongGaoBianHao with full-width parentheses, so "X" and
                // "001" give "X（001）"; with a blank number the result is just the name. Any
                // exception returns null.
                XbrlInfo info = new XbrlInfo(wordDoc);
                string sn = info.GongGaoBianHao;
                string zh = info.GongGaoMingChen;
                if (!string.IsNullOrWhiteSpace(sn) && !string.IsNullOrWhiteSpace(zh))
                {
                    return string.Format("{0}（{1}）", zh, sn);
                }
                else
                {
                    return string.Format("{0}", zh);
                }
            }
            catch
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetReportDate(NetOffice.WordApi.Document wordDoc)
        {
            //如果是年报空的， 就选择XBRL标准要求的。
            //'综合'报表后面跟的日期是公告日期。年报是12月31日，半年报是6月30日，1季度是3月31日，3季度是9月30日。
            XbrlInfo info = new XbrlInfo(wordDoc);
            DocumentContext docContext = DocumentContext.GetContext(wordDoc);

            // Starts from the stored GongGaoRiQi. For a regular report with ReportYear above 2000,
            // code "011" uses the last day of that year and "012" the last day of June, so
            // ReportYear 2020 gives 2020-12-31 or 2020-06-30. A ReportYear of 2000 or less, or any
            // other code, keeps GongGaoRiQi, and an unset date becomes today.
            DateTime thedt = info.GongGaoRiQi;
            if (docContext.ReportConfig.Type == ReportType.定期报告)
            {
                int reportYear = info.ReportYear;
                if (reportYear > 2000)
                {
                    if (docContext.ReportConfig.Code == "011")
                    {
                        thedt = new DateTime(reportYear + 1, 1, 1).AddDays(-1);
                    }
                    else if (docContext.ReportConfig.Code == "012")
                    {
                        thedt = new DateTime(reportYear, 7, 1).AddDays(-1);
                    }
                }
            }
            if (thedt == default(DateTime))
            {
                thedt = DateTime.Now;
            }

            return thedt.ToString("yyyy-MM-dd");
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsValidReport(NetOffice.WordApi.Document wordDoc)
        {
            // True when the document has at least one item mapping; tuple mappings alone do not
            // count.
            XbrlMapping mapping = new XbrlMapping(wordDoc);
            if (mapping.ItemMappings != null && mapping.ItemMappings.Count > 0)
            {
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReportConfig GetConfig(string reportCode, string templateName)
        {
            // A single config for the code is returned whatever templateName is. With several, the
            // one whose template file name matches templateName, both compared without extension
            // and ignoring case, is returned, or null if none matches; no configs gives null. For
            // example "Annual.dotx" matches a config whose template is "annual.docx".
            List<ReportConfig> config = Configuration.GetReportConfigsByCode(reportCode);
            if (config.Count == 1)
            {
                return config.First();
            }
            else if (config.Count > 1)
            {
                return config.FirstOrDefault(c => string.Equals(Path.GetFileNameWithoutExtension(c.WordTemplateFileName), Path.GetFileNameWithoutExtension(templateName), StringComparison.OrdinalIgnoreCase));
            }
            return null;
        }
    }
}
