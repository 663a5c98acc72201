/*
 * Converts a Word report whose content controls are mapped to XBRL concepts into an XBRL instance,
 * and also loads data back from an instance file. ExportXbrlInstance checks the document and
 * merges the mapping's context and unit XML into the instance template, then loads the result. It
 * walks item and tuple mappings recursively, so the value of each mapped, non-hidden control
 * passes through GetFactValue and FormatFactValueToStore into a fact. It then adds metadata facts,
 * prunes unused contexts, units and blank items, and either renames contexts to real periods or
 * keeps placeholders; ExportXbrlInstanceFile stamps comments on the result and saves it. Mapping,
 * rules and report info live in the Word document and are reread through XbrlMapping, XbrlRule and
 * XbrlInfo on each call, while other helpers clear or fill controls, toggle optional paragraphs
 * and merge template mappings.
 */
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XBRL.Utils;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using XBRLKernel;
using Document = NetOffice.WordApi.Document;
using Tuple = XBRLKernel.Tuple;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Static helper class with no fields; all state comes from the Word document, the instance
    /// file or the XbrlInstance passed in.
    /// </summary>
    class XbrlUtils0
    {
        /// <summary>
        /// Pairs a live Word range with its tuple mapping; equality uses only the range's start and
        /// end positions, so two instances over the same span are equal even when their mappings
        /// differ.
        /// </summary>
        public class MappingRange
        {
            public MappingRange(Range range, TupleMapping mapping)
            {
                Range = range;
                // Start and End are copied at construction, so equality and hashing keep the
                // original positions even after edits move the live Range.
                RangeStart = range.Start;
                RangeEnd = range.End;

                Mapping = mapping;
            }

            public Range Range { get; private set; }
            public int RangeStart { get; private set; }
            public int RangeEnd { get; private set; }

            public TupleMapping Mapping { get; private set; }

            public override bool Equals(object obj)
            {
                if (obj is MappingRange)
                {
                    var mr = obj as MappingRange;
                    return this.RangeStart == mr.RangeStart && this.RangeEnd == mr.RangeEnd;
                }
                else
                    return false;
            }

            /// <summary>
            /// Equal start/end pairs give equal hashes, which keeps hashing consistent with Equals
            /// when instances serve as set or dictionary keys.
            /// </summary>
            public override int GetHashCode()
            {
                return RangeStart.GetHashCode() - RangeEnd.GetHashCode();
            }
        }

		/// <summary>
		/// Builds the taxonomy the template refers to by collecting every schemaRef href in the
		/// instance template content, in document order, and passing them as an array to
		/// XbrlTaxonomy.GetXbrlTaxonomy.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XbrlTaxonomy GetXbrlTaxonomy(XbrlTemplate template)
		{
			// The template text is parsed twice: the XElement answers the XPath query, and the
			// XmlDocument is only needed to build the namespace manager that resolves the prefix.
			XElement doc = XElement.Parse(template.XbrlInstanceTemplateContent);

			var xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(template.XbrlInstanceTemplateContent);

			XmlNamespaceManager nsmgr = XbrlUtilities.GetNamespaceManager(xmlDoc);
			// The prefix is whatever the template binds to the schemaRef namespace; if it declares
			// none, LookupPrefix yields null, the XPath becomes "//:schemaRef", and evaluating
			// that invalid expression throws.
			string nsprefix = nsmgr.LookupPrefix(XbrlHelper.SchemaRefElementNS);

			var schemaRefs = doc.XPathSelectElements(string.Format("//{0}:schemaRef", nsprefix), nsmgr);
			List<string> schemasURIs = new List<string>();
			foreach (XElement schemaRef in schemaRefs)
			{
				// Duplicate hrefs are not filtered out and are passed on as they are.
				string href = XbrlUtilities.GetXlinkAttributeValue(schemaRef, XbrlHelper.SchemaRefElementHrefAttribute);
				schemasURIs.Add(href);
			}
			return XbrlTaxonomy.GetXbrlTaxonomy(schemasURIs.ToArray());
		}


		/// <summary>
		/// Removes a tuple's content control from the document. When the control's range contains a
		/// table, only the first row of that range is deleted; otherwise the control and its
		/// surroundings are deleted as one range.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void DeleteTupleCC(ContentControl cc)
        {
            using (var ccRange = cc.Range)
            {
                if (ccRange.Tables.Count > 0)
                {
                    var ccTable = ccRange.Tables[1];
                    // The lock state returned here is handed back to RestoreTableLock, so the two
                    // calls must stay paired around the row deletion.
                    var ccLockInfo = WordHelper0.UnlockTableControl(ccTable);

                    // Rows[1] is the first row covered by the control's range, counting from one
                    // as Word collections do.
                    ccRange.Rows[1].Delete();

                    WordHelper0.RestoreTableLock(ccTable, ccLockInfo);
                }
                else
                {
                    // The control is unlocked first because Word refuses to delete a content
                    // control that is locked against deletion.
                    WordHelper0.UnlockContentControl(cc);
                    // Widening by one character before and two after carries the deletion past the
                    // content area to the characters around it, so the control itself goes and not
                    // only its text.
                    ccRange.SetRange(ccRange.Start - 1, ccRange.End + 2);
                    ccRange.Delete();

                    // Clearing the undo stack means the user cannot undo this removal from Word.
                    ccRange.Document.UndoClear();
                }

            }
        }

		/// <summary>
		/// Resets a control to its empty state according to its type. A control already showing
		/// placeholder text is left alone, and any exception is logged, not passed to the caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ClearCCValue(ContentControl cc, XbrlMapping xbrlMapping)
        {
            try
            {
                if (cc.ShowingPlaceholderText)
                    return;

                if (cc.Type == WdContentControlType.wdContentControlText)
                {
                    using (var ccRange = cc.Range)
                    {
                        ccRange.Text = "";
                    }
                }
                else if (cc.Type == WdContentControlType.wdContentControlCheckBox)
                {
                    cc.Checked = false;
                }
                else if (cc.Type == WdContentControlType.wdContentControlDropdownList)
                {
                    using (var list = cc.DropdownListEntries)
                    {
                        using (var ph = cc.PlaceholderText)
                        {
                            //设置第一个选项为选择提示
                            if (ph != null && ph.Value == list[1].Text)
                                list[1].Select();
                            else
                            {
                                // When the first entry is not the prompt, the placeholder text is
                                // appended as a temporary entry, or the fixed prompt string if
                                // there is no placeholder.
                                if (ph != null)
                                    list.Add(ph.Value);
                                else
                                    list.Add(@"---请选择---");

                                // Selecting the temporary entry puts its text into the control,
                                // and deleting it afterwards takes it out of the list again, so
                                // the prompt is displayed without leaving an extra entry behind.
                                list.Last().Select();
                                list.Last().Delete();

                                using (var range = cc.Range)
                                {
                                    // The range is widened by one character on each side because
                                    // the code below expects the exported fragment to contain the
                                    // control's own SdtProperties, not just its content.
                                    range.SetRange(range.Start - 1, range.End + 1);
                                    /*用于检测清空当前下拉元素内容时，是否将当前下拉元素单元格的内容全部清空
                                      如果将单元格中下拉元素以外的内容渲染出了显示占位符，则以显示占位符的形式重新渲染元素，
                                      如果将单元格中下拉元素以外的内容全部清空，则不再渲染显示占位符*/
                                    bool b = false;
                                    try
                                    {
                                        // Cells throws when the range is outside a table; the
                                        // empty catch then leaves b false, so b is true only when
                                        // the widened range lies in exactly one cell.
                                        if (range.Cells.Count == 1)
                                        {
                                            b = true;
                                        }
                                    }
                                    catch { }
                                    // The range is exported as an in-memory Open XML package,
                                    // edited, and written back through InsertXML, because the
                                    // showing-placeholder flag is set here in the control's XML.
                                    using (var docStream = OpcHelper.GetPackageStreamFromRange(range))
                                    {
                                        using (var doc = WordprocessingDocument.Open(docStream, true))
                                        {
                                            // Only the first SdtProperties in the fragment is
                                            // changed; if there is none, sdtPr is null, Append
                                            // throws, and the outer catch logs it.
                                            var sdtPr = doc.MainDocumentPart.Document.Body.Descendants<SdtProperties>().FirstOrDefault();
                                            var showPlaceholder = new ShowingPlaceholder();
                                            sdtPr.Append(showPlaceholder);

                                            doc.MainDocumentPart.Document.Save();
                                            // Saving the part before conversion puts the
                                            // ShowingPlaceholder change into the flat OPC text
                                            // that InsertXML receives.
                                            string docFragment = OpcHelper.OpcToFlatOpc(doc.Package).ToString();

                                            // The content lock is lifted only around InsertXML and
                                            // then set back to its previous value.
                                            var bln = cc.LockContentControl;
                                            cc.LockContentControl = false;

                                            range.InsertXML(docFragment);
                                            cc.LockContentControl = bln;

                                            /*如果在清空当前下拉元素前，该元素所在单元格仅包含下拉元素，
                                              清空下拉元素内容已渲染出显示占位符后，在下拉元素后面会产生一个额外的换行符，删掉它即可*/
                                            if (b)
                                            {
                                                using (Range newRange = cc.Range)
                                                {
                                                    // Only the single character right after the
                                                    // control's end is examined, and it is deleted only
                                                    // when it is a paragraph mark.
                                                    newRange.SetRange(newRange.End + 1, newRange.End + 2);
                                                    if (newRange.Text == "\r")
                                                        newRange.Delete();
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
                    // Picture controls are replaced instead of emptied: EmptyChar padding goes on
                    // both sides, a new empty picture control is created before the old one and
                    // takes over its Tag and Title, and the old control is then deleted.
                    cc.Range.Previous().InsertBefore(PRILATOConst.EmptyChar);
                    cc.Range.Next().InsertAfter(PRILATOConst.EmptyChar);

                    var newControlRange = cc.Range.Previous().Previous();
                    // Counting the controls already in the range first lets the new control be
                    // read back at index count + 1.
                    var numberOfCc = newControlRange.ContentControls.Count;
                    newControlRange.ContentControls.Add(WdContentControlType.wdContentControlPicture);
                    newControlRange.ContentControls[numberOfCc + 1].Tag = cc.Tag;
                    newControlRange.ContentControls[numberOfCc + 1].Title = cc.Title;

                    var ccId = cc.ID;
                    // The old control's range is widened by two characters on each side before
                    // deletion, so the removal reaches beyond its own content.
                    var ccRange = cc.Range;
                    ccRange.Start -= 2;
                    ccRange.End += 2;
                    ccRange.Delete();

                    //修正XbrlMapping中的ccid
                    var map = xbrlMapping.FindMappingByCC(ccId);
                    if (map != null)
                    {
                        map.CCid = newControlRange.ContentControls[numberOfCc + 1].ID;
                    }

                    xbrlMapping.DeleteMappingByCC(ccId);
                }
                else if (cc.Type == WdContentControlType.wdContentControlRichText)
                {
                    using (var ccRange = cc.Range)
                    {
                        ccRange.Delete();
                        ccRange.Delete();
                    }
                }
                else
                {
                    // Other control types are cleared by deleting the range content; a failure
                    // here is swallowed and therefore not logged.
                    try
                    {
                        using (var ccRange = cc.Range)
                        {
                            ccRange.Delete();
                        }
                    }
                    catch (Exception)
                    {
                        
                    }
                    
                }


            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex, "清空控件值出错，ccid:");
            }
        }

		/// <summary>
		/// Writes sign into a control that has no real content; controls with content, or already
		/// showing exactly sign, are left unchanged, and errors are logged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void FillCC(ContentControl cc, string sign)
        {
            try
            {
                // A control counts as empty when it shows placeholder text or its text is blank
                // once EmptyChar characters are removed; a text made only of EmptyChar is
                // therefore filled.
                if (!cc.ShowingPlaceholderText && !string.IsNullOrWhiteSpace(cc.Range.Text.Replace(PRILATOConst.EmptyChar, "")))
                    return;

                // Returning here avoids rewriting text that is already identical.
                if (cc.Range.Text == sign)
                    return;

                if (cc.Type == WdContentControlType.wdContentControlText)
                {
                    using (var ccRange = cc.Range)
                    {
                        ccRange.Text = sign;
                    }

                }
                else if (cc.Type == WdContentControlType.wdContentControlRichText)
                {
                    using (var ccRange = cc.Range)
                    {
                        ccRange.Text = sign;
                    }
                }
                else if (cc.Type == WdContentControlType.wdContentControlDropdownList)
                {
                    using (var listEntries = cc.DropdownListEntries)
                    {
                        // An existing entry whose text equals sign is selected, and the method
                        // returns without changing the list.
                        foreach (var item in listEntries)
                        {
                            if (item.Text == sign)
                            {
                                item.Select();
                                return;
                            }

                        }

                        // Otherwise sign is added, selected and removed again, leaving it as the
                        // displayed text without a permanent entry.
                        listEntries.Add(sign);
                        listEntries.Last().Select();
                        listEntries.Last().Delete();
                    }
                }
                else
                {
                    // Any other type gets its range text set; failures in this branch are
                    // swallowed, so only errors outside it reach the log.
                    try
                    {
                        using (var ccRange = cc.Range)
                        {
                            ccRange.Text = sign;
                        }
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex, "清空控件值出错，ccid:" + cc.ID);
            }
        }   

		/// <summary>
		/// Splits an instance file name of the form symbol_report_date_version into its four parts;
		/// the date part, with XbrlReportDateURISuffix removed, must parse as yyyyMMdd, and any
		/// other shape throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void GetInfoFromInstanceFileName(string xbrlInstanceFullFileName, out string symbolCode, out string reportCode, out DateTime reportDate, out string version)
        {
            var fileName = Path.GetFileName(xbrlInstanceFullFileName);

            // Exactly four underscore-separated parts are required; a symbol code that itself
            // contains an underscore gives five parts and is rejected.
            var splitResult = fileName.Split('_');

            if (splitResult.Length == 4)
            {
                symbolCode = splitResult[0];
                reportCode = splitResult[1];
                var dtString = splitResult[2].Replace(PRILATOConst.XbrlReportDateURISuffix, "");
                if (!DateTime.TryParseExact(dtString, "yyyyMMdd", null, DateTimeStyles.None, out reportDate))
                {
                    throw new Exception("报告需要提交的XBRL文件的文件名格式错误");
                }

                // Path.GetFileName keeps the extension, so version includes it:
                // "A_B_<yyyyMMdd>_v2.xml" yields version "v2.xml".
                version = splitResult[3];
            }
            else
            {
                throw new Exception("报告需要提交的XBRL文件的文件名格式错误");
            }
        }

		/// <summary>
		/// Copies notice metadata from the top-level elements of an instance file into the
		/// document's XbrlInfo and saves it; any failure, from loading the file to saving, returns
		/// null instead of throwing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XbrlInfo SetXbrlInfo(string xbrlInstanceFile, Document wordDoc)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(xbrlInstanceFile);

                XbrlInfo info = new XbrlInfo(wordDoc);
                var context = DocumentContext.GetContext(wordDoc);

                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    // Matching is by name suffix, so any namespace prefix is accepted; when
                    // several children match, the last one wins.
                    if (node.Name.EndsWith("NoticeIssuedDate"))
                    {
                        // Convert.ToDateTime parses with the current culture; text it cannot parse
                        // throws into the catch, and the whole call returns null.
                        info.GongGaoRiQi = Convert.ToDateTime(node.InnerText);
                    }
                    if (node.Name.EndsWith("NoticeNumber"))    // 以后如果有其他报告用此标签表示其它含义需考虑是否与年报一致
                    {
                        info.GongGaoBianHao = node.InnerText;
                    }
                }
                info.SaveToWord(wordDoc);
                return info;
            }
            catch
            {
                return null;
            }

        }

		/// <summary>
		/// Restores the report id from an instance file: the first document-level comment that
		/// starts with DocumentReportIdTag and whose remainder parses as a GUID is stored on the
		/// document's context.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ImportReportId(string xbrlInstanceFilePath, Document wordDoc)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(xbrlInstanceFilePath);

            // Only direct children of the XML document are scanned, so comments inside the root
            // element are ignored.
            foreach (XmlNode node in xmlDoc.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Comment)
                {
                    var comment = node as XmlComment;

                    if (!string.IsNullOrEmpty(comment.Data) && comment.Data.StartsWith(PRILATOConst.DocumentReportIdTag))
                    {
                        // Replace removes every occurrence of the tag, not only the leading one,
                        // before the rest is parsed.
                        var id = comment.Data.Replace((PRILATOConst.DocumentReportIdTag), "");
                        Guid idGuid;
                        if (Guid.TryParse(id, out idGuid))
                        {
                            var ctx = DocumentContext.GetContext(wordDoc);
                            ctx.SetReportId(idGuid);
                            // The search stops at the first valid id; comments that carry the tag
                            // but no valid GUID are skipped and the search goes on.
                            return;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Writes a copy of the instance file whose context references are rewritten to
		/// placeholders and returns the temporary path; the source file is not modified, and the
		/// caller owns the returned file.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GenerateXbrlInstanceCopy(string xbrlInstanceFile, DocumentContext docContext, int reportYear)
        {
            using (new ProcessTimer(Logger.LogHelper, "生成XBRL-Instance文档", 0))
            {
                // GetTempFileName creates an empty file with a unique name, which Save then
                // overwrites.
                var tmpFile = Path.GetTempFileName();

                var xmlDoc = new XmlDocument();
                xmlDoc.Load(xbrlInstanceFile);
                
                ResetContextAndRef(xmlDoc, docContext,reportYear);

                xmlDoc.Save(tmpFile);

                return tmpFile;
            }
        }

		/// <summary>
		/// Chooses the rewrite by report type: temporary reports map instant and duration
		/// references to one fixed placeholder each, and other reports derive placeholders from the
		/// reference and the report year.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ResetContextAndRef(XmlDocument xmlDoc,DocumentContext docContext,int reportYear)
        {
            if (docContext.ReportConfig.Type == ReportType.Temp)
            {
                ResetContextAndRef_TempReport(xmlDoc, docContext);
            }
            else
            {
                ResetContextAndRef_RegularReport(xmlDoc, docContext,reportYear);
            }
        }

		/// <summary>
		/// Each element carrying the context-ref attribute is checked; references containing
		/// InstantString or DurationString are replaced by the matching placeholder, and references
		/// containing neither are left as they are.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ResetContextAndRef_TempReport(XmlDocument xmlDoc, DocumentContext docContext)
        {
            XmlNodeList xn = xmlDoc.GetElementsByTagName("*");
            foreach (XmlElement node in xn)
            {
                if (node.HasAttribute(PRILATOConst.XbrlInstanceContextRefAttribute))
                {
                    //原context                    
                    string old = node.GetAttribute(PRILATOConst.XbrlInstanceContextRefAttribute);
                    // Instant is tested first, so a reference containing both strings becomes the
                    // instant placeholder.
                    if (old.Contains(PRILATOConst.InstantString))
                    {
                        node.SetAttribute(PRILATOConst.XbrlInstanceContextRefAttribute, PRILATOConst.InstantContentControlPlaceholder);
                        // UpdateContextRef also rewrites every other element still carrying the
                        // old value, so each distinct reference is replaced in one pass.
                        UpdateContextRef(xmlDoc, old, PRILATOConst.InstantContentControlPlaceholder);
                    }
                    else if (old.Contains(PRILATOConst.DurationString))
                    {
                        node.SetAttribute(PRILATOConst.XbrlInstanceContextRefAttribute, PRILATOConst.DurationContentControlPlaceholder);
                        UpdateContextRef(xmlDoc, old, PRILATOConst.DurationContentControlPlaceholder);
                    }

                }
            }
        }

		/// <summary>
		/// For regular reports each reference is mapped through ContextHelper using the year the
		/// report is filed for.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ResetContextAndRef_RegularReport(XmlDocument xmlDoc, DocumentContext docContext, int reportYear)
        {
            XmlNodeList xn = xmlDoc.GetElementsByTagName("*");
            // XbrlInfo is read once before the loop, and its ReportCode chooses the placeholder
            // scheme for every element.
            var xbrlInfo = new XbrlInfo(docContext.Doc);
            foreach (XmlElement node in xn)
            {
                if (node.HasAttribute(PRILATOConst.XbrlInstanceContextRefAttribute))
                {
                    //原context                    
                    string old = node.GetAttribute(PRILATOConst.XbrlInstanceContextRefAttribute);

                    //根据报表实际上报的年份来重设Context和Ref
                    string newValue = null;
                    //因为04版模板的Context的命名模式和05以后的版本不同,所以需要区分
                    if (xbrlInfo.ReportCode == ReportCode.GB0101 && (!IsNewVersionTemplate(docContext)))
                    {
                        // GB0101 documents whose mappings do not use the newer context naming go
                        // through the old-version scheme; all others use GetContextPlaceholder
                        // with the report code.
                        newValue = ContextHelper.GetContextPlaceholderForOldVersionTemplate(old, reportYear);
                    }
                    else
                        newValue = ContextHelper.GetContextPlaceholder(old, reportYear, xbrlInfo.ReportCode);

                    node.SetAttribute(PRILATOConst.XbrlInstanceContextRefAttribute, newValue);
                    // After the element itself is set, all remaining elements with the same old
                    // value are updated too.
                    UpdateContextRef(xmlDoc, old, newValue);
                }
            }
        }

		/// <summary>
		/// Detects the context naming scheme from the first item mapping only: a ContextId
		/// containing "BalanceSheetInstant", or a "D" followed by four digits anywhere, counts as
		/// the newer scheme. A document with no item mappings gives false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsNewVersionTemplate(DocumentContext docContext)
        {
            var mapping = new XbrlMapping(docContext.Doc);
            var itemmapping = mapping.ItemMappings.FirstOrDefault();
            if (itemmapping != null)
            {
                // Regex.Match is unanchored, so "XD1234Y" also matches the second pattern; a null
                // ContextId makes Regex.Match throw.
                if (Regex.Match(itemmapping.ContextId, "BalanceSheetInstant").Success || Regex.Match(itemmapping.ContextId, "D[0-9]{4}").Success)
                    return true;
                else
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Collects every item below the tuple, depth first and at any nesting level, into items;
        /// nested tuples are walked but not added themselves, and a tuple with null Facts adds
        /// nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetDescendantItems(XBRLKernel.Tuple tuple, List<XBRLKernel.Item> items)
        {
            if (tuple.Facts != null)
            {
                foreach (var f in tuple.Facts)
                {
                    if (f is XBRLKernel.Item)
                        items.Add(f as XBRLKernel.Item);
                    else if (f is XBRLKernel.Tuple)
                        GetDescendantItems(f as XBRLKernel.Tuple, items);
                }
            }
        }

        /// <summary>
        /// 获取嵌套的所有元组下的项成员
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetDescendantItemMappings(TupleMapping tupleMapping, XbrlMapping xbrlMapping, 
            List<ItemMapping> itemMappings)
        {
            // The tuple's own item mappings are appended before those of its child tuples, so the
            // list holds the parent layer first and then each child subtree in the order
            // FindTupleMappingByTupleId returns them.
            var thisLayerItemMappings = xbrlMapping.FindItemMappingByTupleId(tupleMapping.Id);
            if (thisLayerItemMappings != null && thisLayerItemMappings.Count>0)
                itemMappings.AddRange(thisLayerItemMappings);
            var thisLayerTupleMappings = xbrlMapping.FindTupleMappingByTupleId(tupleMapping.Id);
            if (thisLayerTupleMappings != null && thisLayerTupleMappings.Count > 0)
            {
                foreach (var tm in thisLayerTupleMappings)
                    GetDescendantItemMappings(tm, xbrlMapping, itemMappings);
            }
        }

		/// <summary>
		/// Formats a stored fact value for display, choosing the pattern from the schema element's
		/// type name. Type names are matched as case-insensitive substrings in order, so a name
		/// such as "threePlaceDecimalItemType" is caught by the decimal branch before later
		/// branches are reached.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string FormatFactValueToDisplay(Item item, XbrlTaxonomy xbrlTaxonomy)
        {
            var ele = xbrlTaxonomy.GetElement(item.Name);
            string value = item.Value;
            if (ele != null)
            {
                // Monetary values show two fewer decimals than stored: in a culture with comma
                // grouping, Decimals 4 formats 1234.5678 as "1,234.57", while Decimals 2 or less
                // uses N0 and gives "1,235".
                if (ele.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var v = ParseDecimal(value);
                    if (v.HasValue)
                    {
                        if (item.Decimals - 2 >= 0)
                            return v.Value.ToString("N" + (item.Decimals - 2));
                        return v.Value.ToString("N0");
                    }
                    else
                        return null;
                }
                else if (ele.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var v = ParseDecimal(value);
                    if (v.HasValue)
                    {
                        // With Decimals 0 or less the "#,###" pattern rounds away the fraction and
                        // formats zero as an empty string; for example 1234.6 becomes "1,235".
                        if (item.Decimals > 0)
                            return v.Value.ToString(string.Format("N{0}", item.Decimals));
                        else
                            return v.Value.ToString("#,###");
                    }
                    else
                        return null;
                }
                else if (ele.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var v = ParseDecimal(value);
                    if (v.HasValue)
                    {
                        if (item.Decimals > 0)
                            return v.Value.ToString(string.Format("N{0}", item.Decimals));
                        else
                            return v.Value.ToString("#,###");
                    }
                    else
                        return null;
                }
                else if (ele.TypeName.Name.LastIndexOf("sharesItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var v = ParseDecimal(value);
                    if (v.HasValue)
                    {
                        if (item.Decimals > 0)
                            return v.Value.ToString(string.Format("N{0}", item.Decimals));
                        else
                            return v.Value.ToString("#,###");
                    }
                    else
                        return null;
                }
                else if (ele.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    ele.TypeName.Name.IndexOf("threePlaceDecimalItemType", StringComparison.OrdinalIgnoreCase) >= 0 )
                {
                    var v = ParseDecimal(value);
                    if (v.HasValue)
                    {
                        if (item.Decimals > 0)
                            return v.Value.ToString(string.Format("N{0}", item.Decimals));
                        else
                            return v.Value.ToString("#,###");
                    }
                    else
                        return null;
                }

            }
            // Non-numeric types, and elements missing from the taxonomy, pass the value through
            // unchanged; an unparsable number in a numeric branch gives null.
            return value;

        }

		/// <summary>
		/// Prunes mappings whose controls are gone, working on a duplicate document proxy:
		/// tuple-member item mappings whose control is missing are deleted, then tuple mappings are
		/// dropped when their control is missing or no remaining item mapping names them as
		/// TupleId.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RemoveMappingsWithoutCC(Document wordDoc)
        {
            using (var newDoc = WordHelper0.DuplicateDocProxy(wordDoc))
            {
                var dicCC = WordHelper0.GetAllContentControlsDic(newDoc);
                var xbrlMapping = new XbrlMapping(newDoc);

                // Reading from one mapping object while deleting from a second one loaded from the
                // same document keeps the loops from changing the collections they enumerate.
                var newMapping = new XbrlMapping(newDoc);

                foreach (var item in xbrlMapping.ItemMappings)
                {
                    // Item mappings with an empty TupleId are kept even when their control is
                    // missing.
                    if (!string.IsNullOrEmpty(item.TupleId) && (!dicCC.ContainsKey(item.CCid)))
                        newMapping.DeleteMappingByCC(item.CCid);
                }

                foreach (var tuple in xbrlMapping.TupleMappings)
                {
                    // Only direct item members count, so a tuple whose members are all nested
                    // tuples is removed as well.
                    if ((!dicCC.ContainsKey(tuple.CCid)) || (!newMapping.ItemMappings.Any(im => im.TupleId == tuple.Id)))
                        newMapping.TupleMappings.RemoveAll(tm=>tm.Id == tuple.Id);
                }

                //保存
                newMapping.SaveToWord(newDoc);

            }
        }

		/// <summary>
		/// Stores templateVersion as the document's XbrlInfo version and saves it back to the
		/// document.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetTemplateVersion(Document wordDoc, string templateVersion)
        {
            XbrlInfo info = new XbrlInfo(wordDoc);
            if (info == null)
                return;

            info.Version = templateVersion;
            info.SaveToWord(wordDoc);
        }

		/// <summary>
		/// Applies optional-paragraph rules: for each rule link whose source and target controls
		/// both exist in the document, the target control is shown or hidden according to the
		/// source control's state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void UpdateOptionalPara(Document wordDoc)
        {
            using (new ProcessTimer(Logger.LogHelper, "更新可选段落", 0))
            {
                var rulers = new XbrlRule(wordDoc);
                //是否存在附注关系
                if (!(rulers != null && rulers.RulerLinks != null) || rulers.RulerLinks.Count == 0)
                    return;
                // Controls are looked up by the keys FromCC and ToCC; links naming a missing or
                // empty key are skipped.
                var allCCs = WordHelper0.GetAllContentControlsDic(wordDoc);
                foreach (var link in rulers.RulerLinks)
                {
                    if (!string.IsNullOrEmpty(link.FromCC) && !string.IsNullOrEmpty(link.ToCC) && allCCs.ContainsKey(link.FromCC) && allCCs.ContainsKey(link.ToCC))
                    {
                         ContentControl cc = allCCs[link.FromCC];
                        ContentControl cc1 = allCCs[link.ToCC];                        
                        // Errors on one link are swallowed so that the remaining links are still
                        // processed.
                        try
                        {
                            // A checkbox source shows the target when checked and hides it
                            // otherwise.
                            if (cc.Type == WdContentControlType.wdContentControlCheckBox)
                            {
                                if (cc.Checked)
                                {
                                    WordHelper0.ShowContentControl(cc1, true);
                                }
                                else
                                {
                                    WordHelper0.HideContentControl(cc1, true);
                                }
                            }
                            else if (cc.Type==WdContentControlType.wdContentControlDropdownList||cc.Type==WdContentControlType.wdContentControlComboBox)
                            {
                                // A list source shows the target while it shows its placeholder or
                                // while its text equals the first list entry, and hides it for any
                                // other choice.
                                if (cc.ShowingPlaceholderText)
                                {
                                    WordHelper0.ShowContentControl(cc1, true);
                                }
                                else
                                {
                                    using (var range = cc.Range)
                                    {
                                        using (var listEntries = cc.DropdownListEntries)
                                        {
                                            if (range.Text == listEntries[1].Text)
                                            {
                                                WordHelper0.ShowContentControl(cc1, true);
                                            }
                                            else
                                            {
                                                WordHelper0.HideContentControl(cc1, true);
                                            }
                                        }

                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            
                        }
                        

                    }

                }

            }
        }

		/// <summary>
		/// Sets the context-ref attribute to newValue on every element whose attribute equals
		/// oldValue exactly.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void UpdateContextRef(XmlDocument xmlDoc, string oldValue, string newValue)
        {
            // oldValue is placed inside single quotes in the XPath, so a value containing an
            // apostrophe makes the expression invalid and SelectNodes throws.
            XmlNodeList nodes = xmlDoc.SelectNodes(String.Format("//*[@{0}='{1}']", PRILATOConst.XbrlInstanceContextRefAttribute, oldValue));
            foreach (XmlElement xmlElement in nodes)
            {
                xmlElement.SetAttribute(PRILATOConst.XbrlInstanceContextRefAttribute, newValue);
            }
        }

		/// <summary>
		/// Builds the instance, converts it to XML, adds the generation comments and saves the
		/// result to filePath; the comments go only into the XML document, not into the instance
		/// object.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ExportXbrlInstanceFile(Document wordDoc, string filePath, bool keepContextPlaceHolder)
        {

            var instance = XbrlUtils0.ExportXbrlInstance(wordDoc,keepContextPlaceHolder);

            var xmlDoc = instance.ToXml();

            XbrlUtils0.AddCommentsToXbrlInstance(xmlDoc, wordDoc);

            xmlDoc.Save(filePath);
        }

		/// <summary>
		/// Builds an XBRL instance from the document's mapped content controls. It throws when the
		/// document is not a report, has no configuration, needs no XBRL, still holds revisions,
		/// lacks template content or has no mappings. keepContextPlaceHolder keeps placeholder
		/// context ids, and ccFactMappings, when given, receives a control-to-fact entry for each
		/// item and tuple created.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XbrlInstance ExportXbrlInstance(Document wordDoc, bool keepContextPlaceHolder 
			= false, List<CCFactMapping> ccFactMappings = null
			)
        {

            DocumentContext docContext = DocumentContext.GetContext(wordDoc);

            if (!docContext.IsReport)
            {
                throw new Exception("打开的文档不是报表.");
            }

            if (docContext.ReportConfig == null)
            {
                throw new Exception("该报表的配置未找到。");
            }
            if (!docContext.ReportConfig.IsXBRL)
            {
                throw new Exception("该报表不需要生成XBRL文件。");
            }

            if ( WordHelper0.HasRevisions(wordDoc))
            {
                throw new Exception("您的报表中包含未处理的修订信息，请清除所有修订后重试。");
            }
            var info = new XbrlInfo(wordDoc);

            string templateFileName = info.Template;
            // When XbrlInfo holds no template name, the name of the Word template attached to the
            // document is used to select the report configuration.
            if (string.IsNullOrEmpty(info.Template))
                templateFileName = WordHelper0.GetTemplateName(wordDoc);

            // config is used only to find a mapping stored in the template file; the instance
            // template itself comes from the document context's ReportConfig.
            var config = XbrlUtils0.GetConfig(info.ReportCode, templateFileName);

            XbrlTemplate template = new XbrlTemplate(docContext.ReportConfig);
            if (template.XbrlInstanceTemplateContent == null)
                throw new Exception("未能创建XBRL-Instance文档。");
            //Mapping
            XbrlMapping xbrlMapping = new XbrlMapping(wordDoc);
            if (xbrlMapping == null || xbrlMapping.Mappings.Count == 0)
                throw new Exception("未能创建映射。");

            // Contexts and units come from the template file's mapping when one exists and from
            // the document's own mapping otherwise, while the facts below always come from the
            // document's mapping.
            XbrlMapping docMapping = TryGetXbrlMappingFromDocTemplate(config);
            if(docMapping == null)
                docMapping = xbrlMapping;

            //Context数据，Unit数据补充
            var combineContent = FillContextFromMappingToTemplate(docMapping, template.XbrlInstanceTemplateContent);

            //生成XBRL实例          
            var tempFile = Path.GetTempFileName();
            // The merged XML is written to a temporary file because XbrlInstance is constructed
            // from a file path.
            File.WriteAllText(tempFile, combineContent);

            var instance = new XbrlInstance(tempFile);

            //填充数据
            var allContentControls = WordHelper0.GetAllContentControlsDic(wordDoc);
            // The current show-deleted-paragraph state is remembered so that the finally block can
            // restore it.
            bool isShowDeletedPara = ShowDeletedParaFunc.IsShowingDeletedPara(wordDoc);
            //导出之前先隐藏被修订的段落
            if (isShowDeletedPara)
                ShowDeletedParaFunc.Update(wordDoc, false);
            try
            {
                // Hidden controls come from rule groups and options marked invisible; Export skips
                // them, together with everything nested under hidden tuples.
                var hiddenCCs = GetHiddenCCs(wordDoc, allContentControls);

                // sn is passed by reference through the whole recursion, so tuple ids run tuple-1,
                // tuple-2 and so on across the entire instance.
                var sn = 0;

                // The recursive walk starts with a null tuple id and collects directly into the
                // instance's top-level facts.
                Export(wordDoc, allContentControls, hiddenCCs, xbrlMapping, instance, instance.Facts, null, ccFactMappings, ref sn);

                //设置会计报表类型
                SetFinacialStatement(instance, wordDoc);

                // Metadata facts are added before unused contexts and units are removed, so the
                // contexts they reference survive the pruning.
                SetBaoGaoYiWuRenDaiMa(instance, wordDoc);

                AddReportSNAndDate(instance, wordDoc);

                //Remove
                RemoveUnusedContext(instance);
                // Contexts and units are judged by the items present at that moment; blank items
                // are removed afterwards, so a context used only by a blank item is kept.
                RemoveUnusedUnit(instance);
                RemoveBlankItems(instance);

                // Context renaming happens after pruning, so only contexts still referenced get
                // real ids and periods; with keepContextPlaceHolder only the entity identifiers
                // are updated.
                if (!keepContextPlaceHolder)
                    ProcessContextAndRef(instance, wordDoc);
                else
                {
                    ProcessContextIdentifier(instance, wordDoc);
                }

                // Tuple facts are ordered last, after all additions and removals.
                instance.OrderTupleFacts();

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The deleted-paragraph display is switched back on even when the export throws.
                if (isShowDeletedPara)
                    ShowDeletedParaFunc.Update(wordDoc, true);
            }
            return instance;
        }

		/// <summary>
		/// Adds mappings from the template file to the document for controls that exist in the
		/// document but have no mapping yet, then saves the merged mapping; it returns without
		/// change when there is no report configuration or no mapping in the template.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void MergeMissingMappingFromTemplate(Document wordDoc)
        {
            // The work goes through a duplicate document proxy, which is disposed at the end of
            // the using block.
            using (var newDoc = WordHelper0.DuplicateDocProxy(wordDoc))
            {
                DocumentContext docContext = DocumentContext.GetContext(newDoc);
                if (docContext.ReportConfig == null)
                    return;

                var fileMapping = TryGetXbrlMappingFromDocTemplate(docContext.ReportConfig);
                if(fileMapping == null)
                    return;

                var mapping = new XbrlMapping(newDoc);

                var ccDic = WordHelper0.GetAllContentControlsDic(newDoc);

                CombineMapping(mapping, fileMapping, ccDic);

                mapping.SaveToWord(newDoc);
            }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void MergeRulerFromTemplate(Document wordDoc)
        {
            
        }

		/// <summary>
		/// Loads the rules stored in the report's Word template file, found under WordCancelDir
		/// beside the running assembly; a missing file is logged and gives null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XbrlRule TryGetRulerFromDocTemplate(ReportConfig reportConfig)
        {
            string configFile = Path.Combine(DllPathHelper.GetDllLocation(), Configuration.WordCancelDir, reportConfig.WordTemplateFileName);
            if (File.Exists(configFile))
            {
                return GetXbrlRuler(configFile);
            }
            else
            {
                Logger.LogHelper.LogErrMsg("模板文件不存在.({0})", configFile);
            }
            return null;
        }

		/// <summary>
		/// Opens a Word package read-only and returns the rules held in the custom XML part whose
		/// schema references include XbrlRule.SchemNamespace; no matching part, or an empty one,
		/// gives null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XbrlRule GetXbrlRuler(string file)
        {
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing.
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var packageDoc = WordprocessingDocument.Open(fs, false);

                List<CustomXmlPart> customXmlParts = packageDoc.MainDocumentPart.CustomXmlParts.ToList();
                string mappingContent = null;
                foreach (var customXmlPart in customXmlParts)
                {
                    foreach (var schemaRefAttr in customXmlPart.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                    {
                        if (schemaRefAttr.HasAttributes)
                        {
                            foreach (var attr in schemaRefAttr.GetAttributes())
                            {
                                if (attr.LocalName == "uri")
                                {
                                    if (attr.Value == XbrlRule.SchemNamespace)
                                    {
                                        // The reader detects the encoding from a byte order mark
                                        // when one is present.
                                        var sr = new StreamReader(customXmlPart.GetStream(), true);
                                        mappingContent = sr.ReadToEnd();
                                        // break leaves only the attribute loop; later parts are
                                        // still scanned and a later match replaces mappingContent,
                                        // so the last matching part wins.
                                        break;
                                    }
                                }
                            }

                        }

                    }

                }

                if (!string.IsNullOrEmpty(mappingContent))
                {
                    return new XbrlRule(mappingContent);
                }
                
            }
            return null;
        }

        /// <summary>
        /// 尝试获取存储在template中的mapping配置（是历史遗留产物，最近此文件存储在Word的CustomXMLPart中，因此，时常返回空）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XbrlMapping TryGetXbrlMappingFromDocTemplate(ReportConfig reportConfig)
        {
            // Uses the same template path as TryGetRulerFromDocTemplate; a missing file is logged
            // and null is returned.
            string configFile = Path.Combine(DllPathHelper.GetDllLocation(), Configuration.WordCancelDir, reportConfig.WordTemplateFileName);
            if (File.Exists(configFile))
            {
                return GetXbrlMapping(configFile);
            }
            else
            {
                Logger.LogHelper.LogErrMsg("模板文件不存在.({0})", configFile);
            }
            return null;
        }
        
        /// <summary>
        /// Runs the same scan as GetXbrlRuler but matches XbrlMapping.SchemNamespace; the last
        /// matching part wins, and an empty result gives null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XbrlMapping GetXbrlMapping(string file)
        {
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var packageDoc = WordprocessingDocument.Open(fs, false);

                List<CustomXmlPart> customXmlParts = packageDoc.MainDocumentPart.CustomXmlParts.ToList();
                string mappingContent = null;
                foreach (var customXmlPart in customXmlParts)
                {
                    foreach (var schemaRefAttr in customXmlPart.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                    {
                        if (schemaRefAttr.HasAttributes)
                        {
                            foreach (var attr in schemaRefAttr.GetAttributes())
                            {
                                if(attr.LocalName == "uri")
                                {
                                    if (attr.Value == XbrlMapping.SchemNamespace)
                                    {
                                        var sr = new StreamReader(customXmlPart.GetStream(), true);
                                        mappingContent = sr.ReadToEnd();
                                        break;
                                    }
                                }
                            }
                            
                        }

                    }

                }
                if (!string.IsNullOrEmpty(mappingContent))
                {
                    return new XbrlMapping(mappingContent);
                }
            }
            return null;
        }

		/// <summary>
		/// Appends to thisMapping the tuple and item mappings from newMapping whose control exists
		/// in ccDic and is not yet mapped in thisMapping, giving each a fresh numeric id above the
		/// current maximum. The objects added are those from newMapping, changed in place.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void CombineMapping(XbrlMapping thisMapping, XbrlMapping newMapping, Dictionary<string, ContentControl> ccDic)
        {
            // Ids are parsed with Convert.ToInt32, so every existing id must be numeric: a
            // non-numeric one throws FormatException, and a null one counts as 0.
            var maxId = 0;
            foreach (var m in thisMapping.Mappings)
            {
                if (Convert.ToInt32(m.Id) > maxId)
                {
                    maxId = Convert.ToInt32(m.Id);
                }
            }
            // tupleDict maps a tuple's id in newMapping to the id it receives here, so item
            // mappings can be pointed at their relocated parent.
            var tupleDict = new Dictionary<string, int>();
            foreach (var tupleMapping in newMapping.TupleMappings)
            {
                if (!thisMapping.TupleMappings.Exists(i => i.CCid == tupleMapping.CCid) && ccDic.ContainsKey(tupleMapping.CCid))
                {
                    maxId += 1;
                    tupleDict[tupleMapping.Id] = maxId;
                    // Tuples and items draw from one counter: with a current maximum of 7, two
                    // added tuples get 8 and 9 and the next added item gets 10.
                    tupleMapping.Id = maxId.ToString();
                    thisMapping.TupleMappings.Add(tupleMapping);
                }
            }
            foreach (var itemMapping in newMapping.ItemMappings)
            {
                if (!thisMapping.ItemMappings.Exists(i => i.CCid == itemMapping.CCid) && ccDic.ContainsKey(itemMapping.CCid))
                {
                    maxId = maxId + 1;
                    itemMapping.Id = maxId.ToString();
                    if (!string.IsNullOrWhiteSpace(itemMapping.TupleId))
                    {
                        int temp;
                        // An item whose parent tuple was added here is remapped, so TupleId "5"
                        // becomes "9" if tuple 5 received id 9; when the parent was not added, the
                        // TupleId stays as it was in newMapping.
                        if (tupleDict.TryGetValue(itemMapping.TupleId, out temp))
                            itemMapping.TupleId = temp.ToString();
                    }
                    thisMapping.ItemMappings.Add(itemMapping);

                }
            }
        }

		/// <summary>
		/// Performs the same merge as the dictionary overload, testing control existence against a
		/// set of control ids.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void CombineMapping(XbrlMapping thisMapping, XbrlMapping newMapping, HashSet<string> allCCIds)
        {
            var maxId = 0;
            foreach (var m in thisMapping.Mappings)
            {
                if (Convert.ToInt32(m.Id) > maxId)
                {
                    maxId = Convert.ToInt32(m.Id);
                }
            }
            var tupleDict = new Dictionary<string, int>();
            foreach (var tupleMapping in newMapping.TupleMappings)
            {
                if (!thisMapping.TupleMappings.Exists(i => i.CCid == tupleMapping.CCid) && allCCIds.Contains(tupleMapping.CCid))
                {
                    maxId += 1;
                    tupleDict[tupleMapping.Id] = maxId;
                    tupleMapping.Id = maxId.ToString();
                    thisMapping.TupleMappings.Add(tupleMapping);
                }
            }
            foreach (var itemMapping in newMapping.ItemMappings)
            {
                if (!thisMapping.ItemMappings.Exists(i => i.CCid == itemMapping.CCid) && allCCIds.Contains(itemMapping.CCid))
                {
                    maxId = maxId + 1;
                    itemMapping.Id = maxId.ToString();
                    if (!string.IsNullOrWhiteSpace(itemMapping.TupleId))
                    {
                        int temp;
                        if (tupleDict.TryGetValue(itemMapping.TupleId, out temp))
                            itemMapping.TupleId = temp.ToString();
                    }
                    thisMapping.ItemMappings.Add(itemMapping);

                }
            }
        }

		/// <summary>
		/// Produces instance text by inserting the mapping's context and unit XML just before the
		/// template's last closing xbrli:xbrl tag, after stripping some attribute fragments and
		/// namespace declarations from the template.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string FillContextFromMappingToTemplate(XbrlMapping xbrlMapping,string xbrlTemplateContent)
        {
            //追加 Context
            //Context去掉无关标签
            string contextXMLs = string.Empty;
            if (!string.IsNullOrEmpty(xbrlMapping.ContextsXML))
            {
                var contextsXML = XElement.Parse(xbrlMapping.ContextsXML);
                using (XmlReader reader = contextsXML.CreateReader())
                {
                    reader.MoveToContent();
                    // ReadInnerXml keeps only the children of the wrapper element, so the wrapper
                    // itself is not copied into the template.
                    contextXMLs = reader.ReadInnerXml();
                }
            }


            //追加 Unit
            var unitsXML = string.Empty;
            if (!string.IsNullOrEmpty(xbrlMapping.UnitsXML))
            {
                var xml = XElement.Parse(xbrlMapping.UnitsXML);

                using (XmlReader reader = xml.CreateReader())
                {
                    reader.MoveToContent();
                    unitsXML = reader.ReadInnerXml();
                }
            }

            // Removes every text fragment of the form prefix:name followed by two characters that
            // are each '=' or '"'.
            var templateContent = Regex.Replace(xbrlTemplateContent, "\\w+[:]\\w+[=\"]{2}", "");
            // Then removes whitespace-led xmlns:prefix declarations whose quoted value has at most
            // 100 characters drawn from word characters, '.', ',', ':' and '/'; a value with any
            // other character, such as '-', keeps its declaration.
            templateContent = Regex.Replace(templateContent, @"\s+xmlns:\w+[=][\u0022|\u0027][.,\w,\:/]{0,100}[\u0022|\u0027]", "");

            // If the closing tag is absent, LastIndexOf returns -1 and Insert throws
            // ArgumentOutOfRangeException.
            var lastIndex = templateContent.LastIndexOf("</xbrli:xbrl>");
            // These literal replacements match only attribute-free opening and closing context
            // tags.
            contextXMLs = contextXMLs.Replace("<xbrli:context>", "");
            contextXMLs = contextXMLs.Replace("</xbrli:context>", "");

            // Entity references in the context and unit fragments are decoded before insertion, so
            // "&amp;" becomes "&" in the merged text.
            var newContent = HttpUtility.HtmlDecode(contextXMLs + unitsXML);

            templateContent = templateContent.Insert(lastIndex, newContent);
            return templateContent;
        }

		/// <summary>
		/// Recursively turns the mappings under tupleId into facts added to facts: item mappings
		/// first, then tuple mappings grouped by element name. Each tuple is filled by a recursive
		/// call with its own mapping id and is kept only if it ends up with at least one fact.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void Export(Document wordDoc, Dictionary<string, ContentControl> allContentControls, HashSet<string> hiddenCCs, 
            XbrlMapping xbrlMapping, XbrlInstance xbrlInstance, List<XBRLKernel.Fact> facts, string tupleId, 
            List<CCFactMapping> ccIdFactMappings, ref int tupleSN)
        {
            // Because items are handled before tuples, the facts list holds this level's items
            // ahead of its tuples.
            var itemMappings = xbrlMapping.FindItemMappingByTupleId(tupleId);
            if (itemMappings != null)
            {
                foreach (var itemMapping in itemMappings)
                {
                    // A hidden control produces no item.
                    if (!hiddenCCs.Contains(itemMapping.CCid))
                        ExportItem(wordDoc, itemMapping, allContentControls, xbrlInstance, facts, ccIdFactMappings);
                }
            }

            var tupleMappings = xbrlMapping.FindTupleMappingByTupleId(tupleId);
            if (tupleMappings != null)
            {
                // Grouping by element keeps all tuples of one concept together, and each group is
                // sorted by document position below.
                var groups = tupleMappings.GroupBy(m => m.EleName);
                foreach (var g in groups)
                {
                    Element TupleEle = xbrlInstance.Taxonomy.GetElement(g.Key);
                    // Elements missing from the taxonomy are logged, and their tuples are skipped
                    // along with all their members.
                    if (TupleEle == null)
                    {
                        Logger.LogHelper.LogErrMsg(string.Format("元素{0}未能在分类标准中定位。", g.Key));
                        continue;
                    }
                    var sortedMappinggs = XbrlUtils0.SortTupleMappings(g.ToList(), allContentControls);
                    foreach (var m in sortedMappinggs)
                    {
                        if (!hiddenCCs.Contains(m.CCid))
                        {
                            // The counter is bumped before the tuple is built, so ids follow
                            // creation order and include tuples later dropped for being empty.
                            tupleSN = tupleSN + 1;
                            var tuple = new XBRLKernel.Tuple(xbrlInstance, TupleEle, new List<XBRLKernel.Fact>(), String.Format("tuple-{0}", tupleSN));
                            //创建了Tuple要与Mapping相关联，以便之后的修订调整（比如，将这个Tuple放到某个容器Tuple中）
                            if (ccIdFactMappings != null)
                            {
                                ContentControl cc;
                                if (allContentControls.TryGetValue(m.CCid, out cc))
                                {
                                    ccIdFactMappings.Add(new CCFactMapping() { CcId = cc.ID, Fact = tuple });
                                }
                            }
                            // The child call collects into tuple.Facts and shares tupleSN.
                            Export(wordDoc, allContentControls, hiddenCCs, xbrlMapping, xbrlInstance, tuple.Facts, m.Id, ccIdFactMappings, ref tupleSN);
                            // Empty tuples are dropped, but their control-to-fact entry has
                            // already been added to ccIdFactMappings.
                            if (tuple.Facts.Count > 0)
                                facts.Add(tuple);
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Creates one item fact from a mapped control: a missing control or element, or a value
        /// that is empty after trimming, produces nothing, while a missing context throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		static void ExportItem(Document wordDoc, ItemMapping itemMapping, Dictionary<string, ContentControl> allContentControls,
			XbrlInstance xbrlInstance, List<XBRLKernel.Fact> facts, List<CCFactMapping> ccIdFactMapping = null)
        {
            ContentControl cc;
                        
            if (allContentControls.TryGetValue(itemMapping.CCid, out cc))
            {
                var schemaEle = xbrlInstance.Taxonomy.GetElement(itemMapping.EleName);
                if (schemaEle == null)
                {
                    Logger.LogHelper.LogErrMsg(string.Format("元素{0}未能在分类标准中定位。", itemMapping.EleName));
                    return;
                }
                // GetFactValue returns the value already formatted for storage, or null when the
                // control holds nothing to export.
                var value = XbrlUtils0.GetFactValue(schemaEle, cc, itemMapping.Decimals);

                //value去掉空格
                if (!string.IsNullOrEmpty(value))
                {
                    value = value.Trim();
                }
                //不导出空数据
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                XBRLKernel.Context context = null;
                if (!string.IsNullOrEmpty(itemMapping.ContextId))
                    context = xbrlInstance.Contexts.FirstOrDefault(c => c.Id == itemMapping.ContextId);
                // An empty ContextId also ends here, since context then stays null.
                if(context == null)
                    throw new Exception(string.Format("未能找到ContextRef {0}", itemMapping.ContextId));

                XBRLKernel.Unit unit = null;
                // An unknown unit id leaves unit null; the item is still created.
                if (!string.IsNullOrEmpty(itemMapping.Unit))
                    unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == itemMapping.Unit);

                string decimals;
                // Decimals from the mapping take precedence over the element's default.
                if (itemMapping.Decimals != null)
                    decimals = itemMapping.Decimals.ToString();
                else
                    decimals = schemaEle.GetDefaultDecimals().ToString();

                XBRLKernel.Item fact;
                try
                {
                    // Any earlier item in this list for the same element and context is removed
                    // first, so when two controls map to the same fact, the one exported later
                    // wins.
                    facts.RemoveAll(i => i.SchemaElement == schemaEle && i is XBRLKernel.Item && ((XBRLKernel.Item)i).ContextRefName == context.Id);
                }
                catch (Exception)
                {

                }

                fact = new XBRLKernel.Item(xbrlInstance, schemaEle, context, value, unit, decimals);

                // A control-to-fact entry is recorded only for callers that pass a list.
                facts.Add(fact);

                //此处还需要存储映射关系，以便再编辑后，将之前合法的facts与新内容关联
                if (ccIdFactMapping != null)
                {
                    ccIdFactMapping.Add(new CCFactMapping() { CcId = cc.ID, Fact = fact });
                }
            }
        }

		/// <summary>
		/// Reads a control's value as text ready to store in a fact, or null when there is nothing
		/// to export. Numeric and date rich text is normalised and formatted, other rich text comes
		/// back as HTML, list controls return an entry value or a boolean, checkboxes return "true"
		/// or "false", and other types return formatted text.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static string GetFactValue(Element schemaEle, ContentControl contentControl,int? decimals)
        {
            try
            {
                // The document context supplies the taxonomy passed to FormatFactValueToStore.
                var docContext = DocumentContext.GetContext(contentControl.Range.Document);

                if (contentControl.Type == WdContentControlType.wdContentControlRichText)
                {
                    // A rich text control showing its placeholder falls through to the final
                    // return null.
                    if (!contentControl.ShowingPlaceholderText)
                    {
                        using (var range = contentControl.Range)
                        {
                            var ret = range.Text;
                            if (ret.Contains("_place_holder") && ret.Length<6)
                                return null;
                            try
                            {
                                // Numeric and date element types are formatted here and never
                                // returned as HTML; the type names are matched as case-insensitive
                                // substrings.
                                if (schemaEle.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                schemaEle.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                schemaEle.TypeName.Name.IndexOf("sharesItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                schemaEle.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0||
                                schemaEle.TypeName.Name.IndexOf("threePlaceDecimalItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                schemaEle.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0||
                                schemaEle.TypeName.Name.IndexOf("dateItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    string newret = DBC_SBC_Converter.ToDBC(ret);
                                    // When ToDBC changes the text, the converted text is written
                                    // back into the control before formatting; a failed write is
                                    // logged, and the converted value is still used.
                                    if (ret != newret)
                                    {
                                        try
                                        {
                                            contentControl.Range.Text = newret; //保存为半角
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.LogHelper.LogErrMsg("文本框中数值不能保存为半角，保持原有内容，原因：" + ex);
                                        }

                                    }
                                    int d;
                                    //如果源Mapping中有precision属性，以此为准，如果没有，取schema
                                    if (decimals != null)
                                    {
                                        d = (int)decimals;
                                        ret = XbrlUtils0.FormatFactValueToStore(newret, schemaEle, docContext.XbrlTaxonomy, d);
                                    }
                                    else
                                    {
                                        // With no decimals from the mapping and no default in the
                                        // schema, zero decimals are used.
                                        d = schemaEle.GetDefaultDecimals() == null ? 0 : (int)schemaEle.GetDefaultDecimals();
                                        ret = XbrlUtils0.FormatFactValueToStore(newret, schemaEle, docContext.XbrlTaxonomy, d);
                                    }

                                    return ret;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors in the numeric path are logged, and the value then falls
                                // through to the HTML export below.
                                Logger.LogHelper.LogErrMsg(ex);
                            }
                            try
                            {
                                // Non-numeric rich text is exported as HTML from the control's
                                // range; if that fails, plain text with U+FFFE and U+FFFF replaced
                                // is returned.
                                return WordHelper0.GetHtmlContent(contentControl.Range, false);
                            }
                            catch
                            {
                                ret = XbrlUtils0.ReplaceLowOrderASCIICharacters(ret);
                                return ret;
                            }
                        }
                        

                    }
                }
                else if (contentControl.Type == WdContentControlType.wdContentControlDropdownList)
                {
                    using (contentControl.Range)
                    {
                        String contentRangeText = contentControl.Range.Text;
                        using (var items = contentControl.DropdownListEntries)
                        {


                            // The displayed text is matched against the entry texts and the
                            // matching entry's Value is exported; no match, such as a prompt text,
                            // gives null.
                            foreach (var item in items)
                            {
                                if (item.Text == contentRangeText)
                                {
                                    return item.Value;
                                }
                            }
                        }
                    }


                }
                else if (contentControl.Type == WdContentControlType.wdContentControlComboBox)
                {
                    using (var range = contentControl.Range)
                    {
                        using (var listEntries = contentControl.DropdownListEntries)
                        {
                            var value = range.Text;
                            if (value.Contains("_place_holder") && value.Length < 6)
                                return null;
                            // Boolean combo boxes map the first entry's text to "true" and the
                            // second's to "false"; any other text gives null, and an error while
                            // reading the entries is logged.
                            if (schemaEle != null && schemaEle.TypeName.Name.IndexOf("booleanItemType", StringComparison.OrdinalIgnoreCase) >= 0 && (!string.IsNullOrEmpty(value)))
                            {
                                try
                                {
                                    if (value.Trim() == listEntries[1].Text)
                                    {
                                        return "true";

                                    }
                                    else if (value.Trim() == listEntries[2].Text)
                                    {
                                        return "false";

                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogHelper.LogErrMsg(ex, "下拉框中选项内容请修改为：是，否");
                                }

                            }
                            else
                            {
                                // Other combo boxes return the typed or selected text, formatted
                                // when non-empty; a control showing its placeholder gives null.
                                if (!contentControl.ShowingPlaceholderText)
                                {
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        int d;
                                        //如果源Mapping中有precision属性，以此为准，如果没有，取schema
                                        if (decimals != null)
                                        {
                                            d = (int)decimals;
                                            value = XbrlUtils0.FormatFactValueToStore(value, schemaEle, docContext.XbrlTaxonomy, d);
                                        }
                                        else
                                        {
                                            d = schemaEle.GetDefaultDecimals() == null ? 0 : (int)schemaEle.GetDefaultDecimals();
                                            value = XbrlUtils0.FormatFactValueToStore(value, schemaEle, docContext.XbrlTaxonomy, d);
                                        }
                                        
                                    }

                                    return value;
                                }
                            }
                        }

                    }
                }
                else if (contentControl.Type == WdContentControlType.wdContentControlCheckBox)
                {
                    if (contentControl.Checked)
                        return "true";
                    else
                    {
                        // An unchecked box with a pair reports "false" only when the pair is
                        // checked, and null when neither box is checked; an unchecked box without
                        // a pair reports "false".
                        ContentControl paircc = CheckBoxHandler.GetPairedCheckbox(contentControl);
                        if (paircc != null)
                        {
                            if (paircc.Checked)
                                return "false";
                            else
                                return null;
                        }
                        return "false";
                    }

                }
                else
                {
                    using (var range = contentControl.Range)
                    {
                        // Remaining types get the same full-width conversion and write-back, but
                        // FormatFactValueToStore is applied to every non-empty text whatever the
                        // element type; for non-numeric, non-date types that only replaces U+FFFE
                        // and U+FFFF.
                        if (!contentControl.ShowingPlaceholderText)
                        {
                            var value = range.Text;
                            if (string.IsNullOrEmpty(value) || (value.Contains("_place_holder") && value.Length < 6))
                                return null;
                            //其中的文本要用半角替代全角
                            if (!string.IsNullOrEmpty(value))
                            {
                                string newret = DBC_SBC_Converter.ToDBC(value);
                                if (value != newret)
                                {
                                    try
                                    {
                                        contentControl.Range.Text = newret; //保存为半角
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogHelper.LogErrMsg("文本框中数值不能保存为半角，保持原有内容，原因：" + ex);
                                    }

                                }
                                int d;
                                //如果源Mapping中有precision属性，以此为准，如果没有，取schema
                                if (decimals != null)
                                {
                                    d = (int)decimals;
                                    value = XbrlUtils0.FormatFactValueToStore(newret, schemaEle, docContext.XbrlTaxonomy, d);
                                }
                                else
                                {
                                    d = schemaEle.GetDefaultDecimals() == null ? 0 : (int)schemaEle.GetDefaultDecimals();
                                    value = XbrlUtils0.FormatFactValueToStore(newret, schemaEle, docContext.XbrlTaxonomy, d);
                                }
                            }

                            try
                            {
                                return value;
                            }
                            catch (Exception)
                            {
                                return null;
                            }

                        }

                    }

                }
            }
            finally
            {
                // DisposeChildInstances runs on every path, including the early returns, and
                // releases the wrapper objects created while reading the control.
                contentControl.DisposeChildInstances();
            }
            
            // Reached when no branch returned a value, for example a rich text control showing its
            // placeholder or a list whose text matches no entry.
            return null;
        }

		/// <summary>
		/// Removes contexts that no item in the instance refers to, comparing each item's
		/// ContextRefName with the context Id.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void RemoveUnusedContext(XbrlInstance xbrlInstance)
        {
            var items = xbrlInstance.FetchAllItems();
            var removedContexts = new List<XBRLKernel.Context>();
            foreach (var c in xbrlInstance.Contexts)
            {
                if(!items.Any(i=>i.ContextRefName == c.Id))
                {
                    removedContexts.Add(c);
                }
            }
            // Removal happens after the scan so that the Contexts collection is not changed while
            // it is enumerated.
            foreach(var context in removedContexts)
                xbrlInstance.Contexts.Remove(context);
        }

		/// <summary>
		/// Does the same for units, compared through UnitRefName.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void RemoveUnusedUnit(XbrlInstance xbrlInstance)
        {
            var items = xbrlInstance.FetchAllItems();
            var removedUnits = new List<XBRLKernel.Unit>();
            foreach (var u in xbrlInstance.Units)
            {
                if (!items.Any(i => i.UnitRefName == u.Id))
                {
                    removedUnits.Add(u);
                }
            }
            foreach (var u in removedUnits)
                xbrlInstance.Units.Remove(u);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		static void RemoveBlankItems(XbrlInstance xbrlInstance)
        {
            RemoveBlankItems(xbrlInstance.Facts);
        }

		/// <summary>
		/// Removes items with empty values at every level; a tuple emptied by this pruning is
		/// removed from its parent as well.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void RemoveBlankItems(List<XBRLKernel.Fact> facts)
        {
            var removedFacts = new List<XBRLKernel.Fact>();
            foreach (var f in facts)
            {
                if (f is XBRLKernel.Item)
                {
                    var item = f as XBRLKernel.Item;
                    if (string.IsNullOrEmpty(item.Value))
                    {
                        removedFacts.Add(item);
                    }
                }
                else if (f is XBRLKernel.Tuple)
                {
                    var tuple = f as XBRLKernel.Tuple;
                    RemoveBlankItems(tuple.Facts);
                    // The tuple's children are pruned first, so its emptiness is judged after
                    // their removal.
                    if (tuple.Facts.Count == 0)
                        removedFacts.Add(tuple);
                }
            }

            foreach(var f in removedFacts)
                facts.Remove(f);

        }

		/// <summary>
		/// Sets each context's entity identifier to the document's ZhengQuanDaiMa without touching
		/// ids or periods; the export uses this when placeholders are kept.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]        
		public static void ProcessContextIdentifier(XbrlInstance xbrlInstance, Document wordDoc)
        {
            var xbrlInfo = new XbrlInfo(wordDoc);
            foreach (var c in xbrlInstance.Contexts)
            {
                c.Entity.Identifier.Value = xbrlInfo.ZhengQuanDaiMa;
            }
        }

		/// <summary>
		/// Dispatches on report type: temporary reports are dated with the current date, other
		/// reports with the report year.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ProcessContextAndRef(XbrlInstance xbrlInstance, Document wordDoc)
        {
            DocumentContext docContext = DocumentContext.GetContext(wordDoc);
            var reportConfig = docContext.ReportConfig;
            if (reportConfig.Type == ReportType.Temp)
            {
                ProcessContextAndRef_TempReport(xbrlInstance, wordDoc);
            }
            else
            {
                ProcessContextAndRef_RegularReport(xbrlInstance, wordDoc);
            }
        }

		/// <summary>
		/// Gives the two placeholder contexts of a temporary report real ids and periods dated now,
		/// and sets the entity identifier on every context.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void ProcessContextAndRef_TempReport(XbrlInstance xbrlInstance, Document wordDoc)
        {
            // DateTime.Now is read once so that both ids and both periods use the same day.
            var date = DateTime.Now;
            // The id is the temporary-report prefix, then InstantString or DurationString, then
            // the date as yyyyMMdd.
            var sInstant = string.Format("{0}{1}{2:yyyyMMdd}", PRILATOConst.TempReportContextIdPrefix, PRILATOConst.InstantString, date);
            var sDuration = string.Format("{0}{1}{2:yyyyMMdd}", PRILATOConst.TempReportContextIdPrefix, PRILATOConst.DurationString, date);
            var xbrlInfo = new XbrlInfo(wordDoc);
            foreach (var context in xbrlInstance.Contexts)
            {
                //修改为同一日期
                var old = context.Id;
                if (old == PRILATOConst.InstantContentControlPlaceholder)
                {
                    context.Id = sInstant;
                    context.Period = new XBRLKernel.Period(XBRLKernel.Enums.ContextPeriodType.Instant, date, null);
                }
                else if (old == PRILATOConst.DurationContentControlPlaceholder)
                {
                    context.Id = sDuration;
                    // The duration starts and ends at the same moment.
                    context.Period = new XBRLKernel.Period(XBRLKernel.Enums.ContextPeriodType.Duration, date, date);
                }
                // The identifier is set on every context, including contexts that were not
                // placeholders.
                context.Entity.Identifier.Value = xbrlInfo.ZhengQuanDaiMa;
            }
        }
        
		/// <summary>
		/// Replaces placeholder context ids of a regular report with real ids and periods for the
		/// report year, trying the old-version naming first and the current naming if that fails;
		/// contexts that neither recognises keep their id and period.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void ProcessContextAndRef_RegularReport(XbrlInstance xbrlInstance, Document wordDoc)
        {
            var docContext = DocumentContext.GetContext(wordDoc);

            var xbrlInfo = new XbrlInfo(wordDoc);
            var year = xbrlInfo.ReportYear;
            //如果从文档中取到的年份为0，就取公告日期的前一年为年份
            if (year < 2000)
            {
                // With ReportYear 0 and GongGaoRiQi in year Y the year becomes Y - 1; with no
                // GongGaoRiQi the previous calendar year is used.
                year = xbrlInfo.GongGaoRiQi != default(DateTime) ? xbrlInfo.GongGaoRiQi.Year - 1 : DateTime.Now.Year-1;
            }

            //新版本使用:D2014，老版本使用Period2014
            foreach (var context in xbrlInstance.Contexts)
            {
                DateTime startDate, endDate;
                string newId;
                bool flag = ContextHelper.TryGetRealContextIdForOldVersionTemplate(context.Id, xbrlInfo.ReportCode, year, out startDate, out endDate, out newId);
                if (!flag)
                {
                    flag = ContextHelper.TryGetRealContextId(context.Id, year, out startDate, out endDate, out newId);
                }
                if (flag)
                {
                    // Instant or duration is judged from the id before it is replaced; an id
                    // containing neither string keeps its id and period even when a mapping was
                    // found.
                    if (context.Id.Contains(PRILATOConst.InstantString))
                    {
                        context.Id = newId;
                        context.Period = new XBRLKernel.Period(XBRLKernel.Enums.ContextPeriodType.Instant, startDate, endDate);
                    }
                    else if (context.Id.Contains(PRILATOConst.DurationString))
                    {
                        context.Id = newId;
                        context.Period = new XBRLKernel.Period(XBRLKernel.Enums.ContextPeriodType.Duration, startDate, endDate);
                    }
                }
                context.Entity.Identifier.Value = xbrlInfo.ZhengQuanDaiMa;
            }
        }
        
        /// <summary>
        /// Adds generation comments just before the document's last child and then removes its
        /// first child. The comments record the build, the generation time with the first word of
        /// the taxonomy version, the template version and the full taxonomy version, in that order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddCommentsToXbrlInstance(XmlDocument xmlDoc,Document wordDoc)
        {
            var date = DateTime.Now;
            // GB0101 and GB0301 reports use their own taxonomy versions; all other reports use the
            // general one.
            var xbrlTaxonomyVersion = Configuration.GetTaxonomyVersion();
            //如果是业绩预告或则网络财报 获取XBRL分类标准版本的知道要与实际生成的c26instance中的一致
            DocumentContext docContext = DocumentContext.GetContext(wordDoc);
            if (docContext.ReportConfig.Code == ReportCode.GB0101)
            {
                xbrlTaxonomyVersion = Configuration.GetGB0101TaxonomyVersion();
            }
            else if (docContext.ReportConfig.Code == ReportCode.GB0301)
            {
                xbrlTaxonomyVersion = Configuration.GetGB0301TaxonomyVersion();
            }
            var templateVersion = Configuration.GetTemplateVersion();

            XmlComment productionComment = xmlDoc.CreateComment(Configuration.BuildBy);
            xmlDoc.InsertBefore(productionComment, xmlDoc.LastChild);

            // The version string must contain a space; otherwise IndexOf returns -1 and Substring
            // throws.
            XmlComment taxonomyVerComment = xmlDoc.CreateComment(string.Format("报表生成于:{0}，PRILATO XBRLCreator {1}", date, xbrlTaxonomyVersion.Substring(0, xbrlTaxonomyVersion.IndexOf(' '))));
            xmlDoc.InsertBefore(taxonomyVerComment, xmlDoc.LastChild);

            XmlComment templateVerComment = xmlDoc.CreateComment(string.Format("模板版本：{0}", templateVersion));
            xmlDoc.InsertBefore(templateVerComment, xmlDoc.LastChild);

            XmlComment versionComment = xmlDoc.CreateComment(String.Format("XBRL Writing tool 于{0}版本: {1}", date ,xbrlTaxonomyVersion));
            xmlDoc.InsertBefore(versionComment, xmlDoc.LastChild);

            // This removes whatever node comes first, such as an XML declaration produced by
            // ToXml; if the document held only the root, the first inserted comment is removed
            // instead.
            xmlDoc.RemoveChild(xmlDoc.FirstChild);
        }       

		/// <summary>
		/// Orders tuple mappings by the start position of their controls in the document; a mapping
		/// whose control is missing gets position 0 and sorts first.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static List<TupleMapping> SortTupleMappings(List<TupleMapping> tupleMappings, Dictionary<string, ContentControl> allContentControls)
        {
            var tupleAndPosition = new List<Tuple<TupleMapping, int>>();
            foreach (var tupleMapping in tupleMappings)
            {
                ContentControl paraContentControl;
                int position = 0;
                if (allContentControls.TryGetValue(tupleMapping.CCid, out paraContentControl))
                {
                    using (var paraContentControlRange = paraContentControl.Range)
                    {
                        position = paraContentControlRange.Start;
                    }
                }
                var ts = new Tuple<TupleMapping, int>(tupleMapping, position);
                tupleAndPosition.Add(ts);
            }
            // LINQ orderby is a stable sort, so mappings with equal positions keep their input
            // order.
            var r = from ts in tupleAndPosition
                    orderby ts.Item2
                    select ts.Item1;
            return r.ToList();

        }
           
		/// <summary>
		/// Collects the ids of controls to leave out of the export: the controls of rule groups and
		/// options with Visible 0, their unit controls, and the controls nested inside those.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static HashSet<string> GetHiddenCCs(Document wordDoc, Dictionary<string,ContentControl> allCc)
        {
            var set = new HashSet<string>();
            var xbrlRuler = new XbrlRule(wordDoc);
            foreach (var rulerGroup in xbrlRuler.RulerGroups.FindAll(rG => rG.Visible == 0))
            {
                if (!set.Contains(rulerGroup.CC))
                    set.Add(rulerGroup.CC);
                foreach (var unit in rulerGroup.Units)
                {
                    if (!set.Contains(unit.CC))
                        set.Add(unit.CC);
                }
            }

            foreach (var option in xbrlRuler.RulerOptions.FindAll(rO => rO.Visible == 0))
            {
                if (!set.Contains(option.CC))
                    set.Add(option.CC);
                foreach (var unit in option.Units)
                {
                    if (!set.Contains(unit.CC))
                        set.Add(unit.CC);
                }
            }

            // The loop runs over a snapshot because the set grows inside it; ids added from nested
            // ranges are not expanded again.
            foreach (var ccUniqueId in set.ToList())
            {
                ContentControl cc;
                if (allCc.TryGetValue(ccUniqueId, out cc))
                {
                    //把cc之中的所有cc也要处理掉
                    try
                    {
                        // Any error while reading nested controls is ignored, and the ids gathered
                        // so far are kept.
                        foreach (var innerCc in cc.Range.ContentControls)
                        {
                            if(!set.Contains(innerCc.ID))
                                set.Add(innerCc.ID);
                        }
                    }
                    catch
                    {
                    }

                }

            }
            return set;
        }      

        /// <summary>
        /// 根据Context存储的数值类型对应的精度对值进行四舍五入    注意：小数位数可能为负数，被四舍五入的值在万位数-小数位数的位置上，如果万位数上的数大于4,这四舍五入后万位数上的数加1，万位数后面全部置为零
        /// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string FormatFactValueToStore(string value, Element xbrlEle, XbrlTaxonomy xbrlTaxonomy, int decimals)
        {
            // U+FFFE and U+FFFF are replaced by spaces before parsing, for every element type.
            value = XbrlUtils0.ReplaceLowOrderASCIICharacters(value);
            if (xbrlEle != null)
            {
                // Numeric branches round with Round and then write the plain number: in a culture
                // with comma grouping, decimals 2 turns "1,234.567" into "1234.57", and decimals
                // -3 turns "123456" into "123000".
                if (xbrlEle.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var v = ParseDecimal(value);
                    if (v.HasValue)
                    {
                        decimal tmp = XbrlUtils0.Round(v.Value, decimals);
                        // With decimals 0 or less the "#0" pattern prints no fraction and no
                        // grouping separator.
                        if (decimals > 0)
                            return tmp.ToString(string.Format("F{0}", decimals));
                        else
                            return tmp.ToString("#0");
                    }
                    else
                        return null;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    xbrlEle.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    xbrlEle.TypeName.Name.IndexOf("threePlaceDecimalItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var v = ParseDecimal(value);
                    if (v.HasValue)
                    {
                        decimal tmp = XbrlUtils0.Round(v.Value, decimals);
                        if (decimals > 0)
                            return tmp.ToString(string.Format("F{0}", decimals));
                        else
                            return tmp.ToString("#0");
                    }
                    else
                        return null;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var v = ParseDecimal(value);
                    if (v.HasValue)
                    {
                        decimal tmp = XbrlUtils0.Round(v.Value, decimals);
                        if (decimals > 0)
                            return tmp.ToString(string.Format("F{0}", decimals));
                        else
                            return tmp.ToString("#0");
                    }
                    else
                        return null;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("sharesItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var v = ParseDecimal(value);
                    if (v.HasValue)
                    {
                        decimal tmp = XbrlUtils0.Round(v.Value, decimals);
                        if (decimals > 0)
                            return tmp.ToString(string.Format("F{0}", decimals));
                        else
                            return tmp.ToString("#0");
                    }
                    else
                        return null;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("dateItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    DateTime dt;
                    // Dates are parsed with the current culture and written as yyyy-MM-dd; text
                    // that does not parse gives null.
                    if (DateTime.TryParse(value, out dt))
                    {
                        return dt.ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        return null;
                    }
                }

            }
            // Other types, or a null element, return the cleaned text unchanged.
            return value;
        }

        /// <summary>
        /// Rounds value to decimals places; a negative decimals rounds to a power of ten left of
        /// the point, and any exception returns value unrounded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static decimal Round(decimal value, int decimals)
        {
            try
            {
                // Math.Round on decimal rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
                if (decimals >= 0)
                    return Math.Round(value, decimals);
                else
                {
                    // With decimals -4: 125000 / 10000 = 12.5, which rounds to the even 12 and
                    // gives 120000, while 135000 gives 14 and so 140000.
                    decimal basenum = (decimal)Math.Pow(10.0, 0 - decimals); //把万位数及个位数之间的数变为零   
                    decimal a = value / basenum; //把万位数及个位数之间的数全部移动到数值的小数部分
                    decimal b = Math.Round(a);    //四舍五入
                    decimal c = b * basenum;   //把四舍五入后的值转换回之前的位置
                    return Math.Round(c);
                }
            }
            catch (Exception)
            {
                // For example, decimals above 28 make Math.Round throw, and the value is returned
                // as it was.
                return value;
            }
        }

		/// <summary>
		/// Replaces U+FFFE and U+FFFF, which XML 1.0 does not allow as characters, with spaces.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ReplaceLowOrderASCIICharacters(string tmp)
        {
            //FFFE ~ FFFF 替换为空格
            return Regex.Replace(tmp, @"[\uFFFE-\uFFFF]", " ");
        }

		/// <summary>
		/// Parses a number with NumberStyles.Any and the current culture; null or empty input, or
		/// text that does not parse, gives null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static decimal? ParseDecimal(string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;

            else if (str.Contains("，"))
            {
                // When a full-width comma is present, only the text before it is parsed and the
                // result is divided by 100, so "12.5，x" gives 0.125.
                str = str.Substring(0, str.IndexOf("，"));

                decimal x;
                if (decimal.TryParse(str.Trim(), NumberStyles.Any, null, out x))
                    return x / 100.0m;
                else
                    return null;
            }
            else
            {
                decimal x;
                if (decimal.TryParse(str.Trim(), NumberStyles.Any, null, out x))
                    return x;
                else
                    return null;
            }
        }

		/// <summary>
		/// Adds the GongGaoBianHao, statement body date and report code metadata facts when the
		/// top-level facts lack them and the taxonomy has the element. The element is looked up
		/// under one concepts keyword first and under the second keyword if not found.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void AddReportSNAndDate(XbrlInstance xbrlInstance, Document wordDoc)
        {
            var info = new XbrlInfo(wordDoc);
            // Only top-level facts are searched, not facts inside tuples.
            var gongGaoBianHaoFact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == PRILATOConst.XBRLMetadataGongGaoBianHao);
            var reportDateFact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == PRILATOConst.XBRLMetadataStatementBodyDate);
            var reportCodeFact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == PRILATOConst.XBRLMetadataReportCodeElement);

            if (gongGaoBianHaoFact == null && !string.IsNullOrEmpty(info.GongGaoBianHao))
            {
                var ele = xbrlInstance.Taxonomy.GetElement(PRILATOConst.PRILATOConceptsKeyword, PRILATOConst.XBRLMetadataGongGaoBianHao);
                if (ele == null)
                    ele = xbrlInstance.Taxonomy.GetElement(PRILATOConst.CIQConceptsKeyword, PRILATOConst.XBRLMetadataGongGaoBianHao);
                if (ele != null)
                {
                   
                    Context context;
                    // GongGaoBianHao reuses the context of the existing date fact, otherwise the
                    // latest instant context; with no context available the fact is not added.
                    if (reportDateFact != null)
                    {
                        context = (reportDateFact as XBRLKernel.Item).ContextRef;
                    }
                    else
                    {
                        context = GetLatestInstantContext(xbrlInstance);                        
                    }

                    if (context != null)
                    {
                        gongGaoBianHaoFact = new XBRLKernel.Item(xbrlInstance, ele, context, info.GongGaoBianHao);
                        xbrlInstance.Facts.Add(gongGaoBianHaoFact);
                    }
                }



            }
            if (reportDateFact == null && info.GongGaoRiQi != default(DateTime))
            {
                var ele = xbrlInstance.Taxonomy.GetElement(PRILATOConst.PRILATOConceptsKeyword, PRILATOConst.XBRLMetadataStatementBodyDate);
                if (ele == null)
                    ele = xbrlInstance.Taxonomy.GetElement(PRILATOConst.CIQConceptsKeyword, PRILATOConst.XBRLMetadataStatementBodyDate);
                if (ele != null)
                {
                    Context context = null;
                    // The date fact reuses the GongGaoBianHao fact's context, including one
                    // created just above, otherwise the latest duration context; its value is
                    // GongGaoRiQi as yyyy-MM-dd.
                    if (gongGaoBianHaoFact != null)
                    {
                        context = (gongGaoBianHaoFact as XBRLKernel.Item).ContextRef;
                    }
                    else
                    {
                        context = GetLatestDurationContext(xbrlInstance);                        
                    }

                    if (context != null)
                    {
                        xbrlInstance.Facts.Add(new XBRLKernel.Item(xbrlInstance, ele, context, info.GongGaoRiQi.ToString("yyyy-MM-dd")));
                    }
                }


            }
            // The report code fact is added only when none exists; its value is the latest
            // duration context's end date as yyyy-MM-dd.
            if (reportCodeFact == null)
            {
                var ele = xbrlInstance.Taxonomy.GetElement(PRILATOConst.PRILATOConceptsKeyword, PRILATOConst.XBRLMetadataReportCodeElement);
                if (ele == null)
                    ele = xbrlInstance.Taxonomy.GetElement(PRILATOConst.CIQConceptsKeyword, PRILATOConst.XBRLMetadataReportCodeElement);
                if (ele != null)
                {
                    Context context = GetLatestDurationContext(xbrlInstance);                    

                    if (context != null)
                    {
                        xbrlInstance.Facts.Add(new XBRLKernel.Item(xbrlInstance, ele, context, context.Period.EndDate.ToString("yyyy-MM-dd")));
                    }
                }


            }
        }       

        /// <summary>
        /// 设置Instance中的会计报表类型
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <param name="wordDoc"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void SetFinacialStatement(XbrlInstance xbrlInstance, Document wordDoc)
        {
            DocumentContext docContext = DocumentContext.GetContext(wordDoc);
            var info = new XbrlInfo(wordDoc);
            // Nothing happens without a configured condition for the statement type, or without a
            // condition item whose Value equals the document's FinacialStatement.
            if (docContext.ReportConfig == null || docContext.ReportConfig.Conditions == null)
                return;
            //条件：财务报表类型
            var condition = docContext.ReportConfig.Conditions.FirstOrDefault(c => c.Name == PRILATOConst.XBRLMetadataFinacialStatement);
            if (condition == null || condition.Items == null)
                return;

            var item = condition.Items.FirstOrDefault(i => i.Value == docContext.FinacialStatement);
            if (item == null)
                return;
            // An existing fact is replaced by a new item with the same element and context and the
            // configured EleValue; otherwise a new fact is created on the latest duration context.
            var elementItem = xbrlInstance.Facts.FirstOrDefault(i => i.Name == PRILATOConst.XBRLMetadataFinacialStatement) as XBRLKernel.Item;

            var contextLast = GetLatestDurationContext(xbrlInstance);

            if (elementItem == null)
            {
                var ele = xbrlInstance.Taxonomy.GetElement(PRILATOConst.PRILATOConceptsKeyword, PRILATOConst.XBRLMetadataFinacialStatement);
                if (ele == null)
                    ele = xbrlInstance.Taxonomy.GetElement(PRILATOConst.CIQConceptsKeyword, PRILATOConst.XBRLMetadataFinacialStatement);
                if (ele != null)
                {
                    elementItem = new XBRLKernel.Item(xbrlInstance, ele, contextLast, item.EleValue);
                    xbrlInstance.Facts.Add(elementItem);
                }

            }
            else
            {
                //修改

                var ele = elementItem.SchemaElement;
                var context = elementItem.ContextRef;
                xbrlInstance.Facts.Remove(elementItem);
                elementItem = new XBRLKernel.Item(xbrlInstance, ele, context, item.EleValue);
                xbrlInstance.Facts.Add(elementItem);
            }


        }

        /// <summary>
        /// 修改Instance中的报告页中登记的编码
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <param name="wordDoc"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void SetBaoGaoYiWuRenDaiMa(XbrlInstance xbrlInstance, Document wordDoc)
        {
            var info = new XbrlInfo(wordDoc);
            // Only an existing top-level fact is overwritten with ZhengQuanDaiMa; none is created.
            var elementItem = xbrlInstance.Facts.FirstOrDefault(i => i.Name == PRILATOConst.XBRLMetadataZhengQuanDaiMa) as XBRLKernel.Item;
            if (elementItem != null)
            {
                elementItem.Value = info.ZhengQuanDaiMa;
            }
        }

        /// <summary>
        /// 返回XbrlInstance中最晚的Instant
        /// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static Context GetLatestInstantContext(XbrlInstance xbrlInstance)
        {
            Context c = null;
            foreach (var context in xbrlInstance.Contexts)
            {
                if (context.Period.Type == XBRLKernel.Enums.ContextPeriodType.Instant)
                {
                    if (c == null)
                        c = context;
                    else
                    {
                        // Strict less-than keeps the first of several contexts with the same
                        // latest date; no instant context gives null.
                        if (c.Period.InstantDate < context.Period.InstantDate)
                            c = context;
                    }

                }
            }
            return c;
        }

        /// <summary>
        /// 返回XbrlInstance中最晚的Duration
        /// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static Context GetLatestDurationContext(XbrlInstance xbrlInstance)
        {
            Context c = null;
            foreach (var context in xbrlInstance.Contexts)
            {
                if (context.Period.Type == XBRLKernel.Enums.ContextPeriodType.Duration)
                {
                    if (c == null)
                        c = context;
                    else
                    {
                        // Latest is judged by EndDate; ties keep the first context found, and no
                        // duration context gives null.
                        if (c.Period.EndDate < context.Period.EndDate)
                            c = context;
                    }

                }
            }
            return c;
        }
        
        /// <summary>
        /// 获取Xbrl实例中的最晚的Context日期
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static DateTime? GetMaxContextDate(XbrlInstance xbrlInstance)
        {
            DateTime? d = null;
            foreach (var context in xbrlInstance.Contexts)
            {
                // The maximum is taken over instant dates and duration end dates together; null if
                // neither type occurs.
                if (context.Period.Type == XBRLKernel.Enums.ContextPeriodType.Instant)
                {
                    if (d == null)
                        d = context.Period.InstantDate;
                    else if (d < context.Period.InstantDate)
                        d = context.Period.InstantDate;

                }
                else if (context.Period.Type == XBRLKernel.Enums.ContextPeriodType.Duration)
                {
                    if (d == null)
                        d = context.Period.EndDate;
                    else if (d < context.Period.EndDate)
                        d = context.Period.EndDate;
                }
            }
            return d;
        }        

        /// <summary>
        /// 取得默认文档名
        /// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetDefaultDocName(Document wordDoc)
        {
            try
            {
                var info = new XbrlInfo(wordDoc);
                var gongGaoBianHao = info.GongGaoBianHao;
                var code = info.GongGaoMingChen;
                // With both values present the result is GongGaoMingChen and GongGaoBianHao joined
                // by two spaces; otherwise it is GongGaoMingChen alone, and any exception gives
                // null.
                if (!string.IsNullOrWhiteSpace(gongGaoBianHao) && !string.IsNullOrWhiteSpace(code))
                    return string.Format("{0}  {1}", code, gongGaoBianHao);
                else
                    return string.Format("{0}", code);
            }
            catch
            {
                return null;
            }

        }

		/// <summary>
		/// Returns the report date as yyyyMMdd: for regular GB0101 or GB0301 reports with a
		/// ReportYear above 2000 it is that year's last day or June 30; otherwise it is
		/// GongGaoRiQi, or the current date when that is unset.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetReportDate(Document wordDoc)
        {
            var info = new XbrlInfo(wordDoc);
            DocumentContext docContext = DocumentContext.GetContext(wordDoc);
            var dt = info.GongGaoRiQi;
            if (docContext.ReportConfig.Type == ReportType.Regular)
            {
                var year = info.ReportYear;
                if (year > 2000)
                {
                    // Report year Y gives Y1231 for GB0101 and Y0630 for GB0301.
                    if (docContext.ReportConfig.Code == ReportCode.GB0101)
                        dt = new DateTime(year + 1, 1, 1).AddDays(-1);
                    else if (docContext.ReportConfig.Code == ReportCode.GB0301)
                        dt = new DateTime(year, 7, 1).AddDays(-1);
                }

            }
            if (dt == default(DateTime))
                dt = DateTime.Now;

            return dt.ToString("yyyyMMdd");
        }

        /// <summary>
        /// 判断一份报告是否有数据点;
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsValidReport(Document wordDoc)
        {
            var mapping = new XbrlMapping(wordDoc);
            // A document counts as having data points when it holds at least one item mapping.
            if (mapping.ItemMappings != null && mapping.ItemMappings.Count > 0)
                return true;
            return false;
                 
        }

		/// <summary>
		/// Picks the report configuration for reportCode: a single match is returned whatever
		/// templateName is; with several, the one whose template file name matches templateName
		/// ignoring extension and case is returned, or null if none does; no configurations gives
		/// null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ReportConfig GetConfig(string reportCode, string templateName)
        {
            var configs = Configuration.GetReportConfigsByCode(reportCode);
            if (configs.Count == 1)
                return configs.First();
            else if (configs.Count > 1)
            {
                // For example, a configuration file "Annual.dotx" matches a template name
                // "annual.docx".
                return configs.FirstOrDefault(c => string.Equals(Path.GetFileNameWithoutExtension(c.WordTemplateFileName), Path.GetFileNameWithoutExtension(templateName), StringComparison.OrdinalIgnoreCase));

            }
            return null;


        }


    }
}
