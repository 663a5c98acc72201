/*
 * Reformats text typed into a report's plain-text content controls to fit the XBRL element each
 * control is mapped to. It also calls SwitchOptionParaFunc.UpdateLinkPara when a control's text
 * differs between entering and leaving it. Register hooks the Word application and attaches enter
 * and exit handlers to the active document and to every opened or new document that
 * DocumentContext marks as a report. The enter handler stores each control's text in currentCCDic,
 * keyed by document and control ID. The exit handler compares that stored text with the current
 * text and then runs FormatContent, which looks up the control's ItemMapping and rewrites the text
 * through FormateValue.
 */
using System;
using System.Collections.Generic;
using PRILATO.Common.Utils;
using NetOffice;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using GarteLix.Addin.RibbonHandlers;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    using System.Text.RegularExpressions;
    using PRILATO.Common.Utils.Logger;
    using XBRLKernel;

    internal class InputValidationAndOptionalParaUpdateFunc
    {
        /// <summary>
        /// Holds a control's ID and its text as it was when the control was entered.
        /// </summary>
        public class ContentControlInfo
        {
            public string CCId;
            public string Text;
        }

        /// <summary>
        /// Maps each document to its control-ID-to-text entries; the enter handler writes it under
        /// a lock on this dictionary, and the exit handler reads it.
        /// </summary>
        private static Dictionary<Document, Dictionary<string, ContentControlInfo>> currentCCDic =
            new Dictionary<Document, Dictionary<string, ContentControlInfo>>();

        /// <summary>
        /// Major Word version, parsed in Register and passed to
        /// WordHelper.HideRevisionsAndComments.
        /// </summary>
        private static int wordVersion;

        private static Application wordApp;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public static void Register(PRILATO.Common.WordAddin.WordAddinBase addin)
        {
            wordApp = addin.Application.Application;
            // Version is a string such as "16.0". Parsing with the invariant culture reads the dot
            // as the decimal separator on any locale, and the cast truncates the result to 16.
            wordVersion = (int)Double.Parse(wordApp.Version, System.Globalization.CultureInfo.InvariantCulture);

            // The document already open when the add-in registers raises no open or new event, so
            // it is attached here directly.
            var doc = WordHelper.TryGetActiveWordDocument(wordApp);
            if (doc != null)
            {
                AttachDocEvents(doc);
            }


            wordApp.DocumentOpenEvent += AttachDocEvents;
            wordApp.NewDocumentEvent += AttachDocEvents;
        }

        public static void Unregister()
        {
            // Returns early when Register never ran or the application proxy is already disposed
            // or being disposed.
            if (wordApp == null || wordApp.IsDisposed || wordApp.IsCurrentlyDisposing)
                return;

            wordApp.NewDocumentEvent -= AttachDocEvents;

            wordApp.DocumentOpenEvent -= AttachDocEvents;

            // Releases the NetOffice application proxy held since Register.
            wordApp.Dispose(true);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AttachDocEvents(Document doc)
        {
            // Logging has its own empty catch, so a failure reading FullName cannot stop the
            // handlers from being attached.
            try
            {
                LogHelper.LogInfoMsg("注册内容控件事件： {0}, #{1}", doc.FullName, doc.GetHashCode());
            }
            catch { }

            var dc = DocumentContext.GetContext(doc);
            // Only documents whose context says they are reports get the handlers; a null context
            // counts as not a report.
            if (dc != null && dc.IsReport)
            {
                doc.ContentControlOnEnterEvent += WordDoc_ContentControlOnEnterEvent;
                doc.ContentControlOnExitEvent += WordDoc_ContentControlOnExitEvent;
            }
        }

        /// <summary>
        ///     内容控件获得焦点事件
        /// </summary>
        /// <param name="ContentControl"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void WordDoc_ContentControlOnEnterEvent(ContentControl ContentControl)
        {
            lock (currentCCDic)
            {
                // The using block disposes the ContentControl proxy that the event passed in when
                // the handler ends.
                using (ContentControl)
                {
                    // No text is stored while an XBRL import is running, and check boxes are
                    // skipped here as they are on exit.
                    if (ImportXbrlFunc.IsImportingXbrl || ImportXbrl.IsImportingXbrl) return;
                    if (ContentControl.Type == WdContentControlType.wdContentControlCheckBox) return;
                    try
                    {
                        var parentDoc = ContentControl.Range.Document;
                        var ccInfo = new ContentControlInfo
                        {
                            CCId = ContentControl.ID,
                            Text = ContentControl.Range.Text
                        };
                        var matched = false;
                        // In a known, still-live document the entry for this control ID is
                        // overwritten, so entering a control again keeps only the latest text.
                        foreach (var docKv in currentCCDic)
                        {
                            var doc = docKv.Key;
                            if (!doc.IsDisposed && !doc.IsCurrentlyDisposing && doc == parentDoc)
                            {
                                var dic = docKv.Value;
                                dic[ccInfo.CCId] = ccInfo;
                                matched = true;
                                break;
                            }
                        }
                        // For a document not yet in the map, parentDoc is first removed from its
                        // parent's NetOffice child-object table. This keeps the Document stored as
                        // the new key from being disposed along with ContentControl when the using
                        // block ends.
                        if (!matched)
                        {
                            ((ICOMObjectTable)parentDoc.ParentObject).RemoveChildObject(parentDoc);
                            var dict = new Dictionary<string, ContentControlInfo>();
                            dict.Add(ccInfo.CCId, ccInfo);
                            currentCCDic[parentDoc] = dict;
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        ///     焦点跳出事件
        /// </summary>
        /// <param name="ContentControl"></param>
        /// <param name="Cancel"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void WordDoc_ContentControlOnExitEvent(ContentControl ContentControl, ref bool Cancel)
        {
            using (ContentControl)
            {
                if (ImportXbrlFunc.IsImportingXbrl || ImportXbrl.IsImportingXbrl) return;
                // Nothing is done while screen updating is switched off.
                if (!wordApp.ScreenUpdating) return;
                if (ContentControl.Type == WdContentControlType.wdContentControlCheckBox) return;

                var trackRevisionsOpen = false;
                Document currentDoc = null;
                try
                {
                    currentDoc = ContentControl.Range.Document;
                    var revisionState = currentDoc.TrackRevisions;
                    // Revision tracking is turned off while UpdateLinkPara edits the document; the
                    // finally block turns it back on only if it was on before.
                    if (revisionState)
                    {
                        currentDoc.TrackRevisions = false;
                        trackRevisionsOpen = true;
                    }
                    {
                        ContentControlInfo curCCInfo = null;
                        Document currentParentDoc = null;
                        // Finds the text stored by the enter handler for this document and control
                        // ID; if there is none, no update happens.
                        foreach (var docCCDicKv in currentCCDic)
                        {
                            if (docCCDicKv.Key == currentDoc)
                            {
                                currentParentDoc = docCCDicKv.Key;
                                var dic = docCCDicKv.Value;
                                dic.TryGetValue(ContentControl.ID, out curCCInfo);
                                break;
                            }
                        }
                        // Example: entering with "100" and leaving with "200" triggers
                        // UpdateLinkPara, while leaving with "100" does not. The stored text is
                        // not cleared, so a later exit compares against it until the control is
                        // entered again.
                        if (curCCInfo != null && curCCInfo.CCId == ContentControl.ID && curCCInfo.Text != ContentControl.Range.Text)
                        {
                            SwitchOptionParaFunc.UpdateLinkPara(
                                ContentControl, false, true, null);
                        }
                    }
                }
                finally
                {
                    if (trackRevisionsOpen && currentDoc != null)
                    {
                        currentDoc.TrackRevisions = true;
                    }
                }

                // Runs after tracking has been restored and whether or not the text changed, so
                // its edit follows the document's revision setting.
                FormatContent(ContentControl);
            }
        }

        /// <summary>
        ///     内容控件输入格式化
        /// </summary>
        /// <param name="contentControl">CC对象</param>
        public static void FormatContent(ContentControl contentControl)
        {
            try
            {
                // Only plain-text controls showing real content are formatted; placeholder text is
                // left alone.
                if (contentControl.Type != WdContentControlType.wdContentControlText ||
                    contentControl.ShowingPlaceholderText) return;
                var mapping = new XbrlMapping(contentControl.Range.Document);
                var dc = DocumentContext.GetContext(contentControl.Range.Document);
                // Controls without a mapping, or whose mapping is not an ItemMapping, are not
                // formatted.
                var item = mapping.FindMappingByCC(contentControl.ID) as ItemMapping;

                if (item != null)
                {
                    var doc = contentControl.Range.Document;
                    // Revision and comment markup is hidden while the text is read and written,
                    // and the finally block restores it even when formatting fails.
                    var markup_info = WordHelper.HideRevisionsAndComments(doc, wordVersion);
                    try
                    {
                        {
                            try
                            {
                                var orginalText = contentControl.Range.Text;
                                // The typed text goes through DBC_SBC_Converter.ToDBC before
                                // number formatting.
                                var input = DBC_SBC_Converter.ToDBC(orginalText);
                                input = FormateValue(item.EleName, input, dc.XbrlTaxonomy, item.Decimals, item.Format);
                                // The control is written only when formatting changed the text,
                                // and never with an empty result. The user's prior selection is
                                // reselected afterwards.
                                if (input != orginalText)
                                {
                                    var originalSelection = contentControl.Application.Selection.Range;
                                    if (!string.IsNullOrEmpty(input))
                                        contentControl.Range.Text = input;
                                    originalSelection.Select();
                                }
                            }
                            catch (FormatException ex)
                            {
                                // Rejected numeric input selects the control and shows the
                                // message, so the user sees which field failed; the typed text
                                // stays as it was.
                                contentControl.Range.Select();
                                LogHelper.LogErrMsg(ex);
                                System.Windows.Forms.MessageBox.Show(ex.Message, "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            }
                            catch (Exception ex)
                            {
                                // Any other error is only logged.
                                LogHelper.LogErrMsg(ex);
                            }
                        }
                    }
                    finally
                    {
                        WordHelper.RestoreRevisionsAndComments(doc, markup_info);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        ///     格式化数据
        /// </summary>
        /// <param name="elementName">元素名称</param>
        /// <param name="content">内容</param>
        /// <param name="decimals">decimals属性值</param>
        /// <param name="customizedFormat">格式</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string FormateValue(string elementName, string content, XbrlTaxonomy xbrlTaxonomy,
            int? decimals, string customizedFormat = null)
        {
            // Returns content unchanged in four cases: the element is not in the taxonomy, the
            // content is empty, it is only dots, underscores or hyphens, or the type name contains
            // none of the checked substrings. Type names are matched by case-insensitive
            // substring, and the percent check comes first.
            var ele = xbrlTaxonomy.GetElement(elementName);
            if (ele != null && !string.IsNullOrEmpty(content) && !IsValidStringForEmptyItem(content))
            {
                if (ele.TypeName.Name.IndexOf("percentTypes", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    //百分数处理
                    decimal v = 0.0M;
                    content = content.Trim();
                    var ds = 4;
                    if (decimals != null)
                        ds = (int)decimals;
                    // Percent values are rounded to ds places as a fraction and shown with ds
                    // places. "#,##0." padded to ds + 6 characters adds ds zeros. With ds = 4,
                    // "12.5%" becomes 0.125 and shows as "0.1250" (format "#,##0.0000"), as with a
                    // custom format.

                    if (content.EndsWith("%"))
                    {
                        //以%结束
                        content = content.Substring(0, content.Length - 1);
                        // NumberStyles.Any with the current culture accepts signs, grouping
                        // separators, currency symbols and exponents.
                        if (Decimal.TryParse(content.Trim(), System.Globalization.NumberStyles.Any, null, out v))
                        {
                            // With no custom format, or with "0", the output uses digit grouping;
                            // any other format gives ds plain decimals. Example with ds = 4:
                            // "250000%" gives "2,500.0000" grouped or "2500.0000" otherwise.
                            if (string.IsNullOrEmpty(customizedFormat) || customizedFormat == "0")
                                return Math.Round(v / 100, ds, MidpointRounding.AwayFromZero)
                                    .ToString("#,##0.".PadRight(ds + 6, '0'));
                            return Math.Round(v / 100, ds, MidpointRounding.AwayFromZero)
                                .ToString("F" + ds);
                        }
                        throw new FormatException("数据格式不正确！");
                    }
                    // Input without % is taken as already a fraction and is neither divided nor
                    // rounded: with ds = 4, "12.5" becomes "12.5000".
                    if (Decimal.TryParse(content.Trim(), System.Globalization.NumberStyles.Any, null, out v))
                    {
                        if (string.IsNullOrEmpty(customizedFormat) || customizedFormat == "0")
                            return v.ToString("#,##0.".PadRight(ds + 6, '0'));
                        return v.ToString("F" + ds);
                    }
                    throw new FormatException("数据格式不正确！");
                }
                // Non-numeric text in any of these types throws FormatException. Precision
                // defaults to two decimals.
                if (ele.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) > -1
                    || ele.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) > -1
                    || ele.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    // A negative ds rounds to tens, hundreds and so on and adds grouping; zero or
                    // more gives fixed decimals with no grouping.
                    var ds = 2;
                    if (decimals != null)
                        ds = (int)decimals;
                    double v = 0.0;
                    if (Double.TryParse(content.Trim(), System.Globalization.NumberStyles.Any, null, out v))
                    {
                        // Examples: with ds = -3, "1234567" rounds to 1235000 and prints
                        // "1,235,000"; with ds = 2, "1234.5" prints "1234.50". A result of zero
                        // prints as an empty string under the "#,#" pattern.
                        return ds < 0 ? Round(v, ds).ToString("#,#;-#,#") : v.ToString("F" + ds);
                    }
                    throw new FormatException("数据格式不正确！");
                }
                if (ele.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) > -1
                    || ele.TypeName.Name.IndexOf("sharesItemType", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    // In this branch precision defaults to zero decimals.
                    var ds = 0;
                    if (decimals != null) ds = (int)decimals;
                    if (ds == 0)
                    {
                        Int64 v = 0;
                        // With ds = 0 the text must parse as a 64-bit integer. In a culture that
                        // groups with commas, "1,234" gives "1,234", while "12.5" fails to parse
                        // and throws.
                        if (Int64.TryParse(content.Trim(), System.Globalization.NumberStyles.Any, null, out v))
                        {
                            return v.ToString("#,#;-#,#");
                        }
                        throw new FormatException("数据格式不正确！");
                    }
                    if (ds > 0)
                    {
                        double v = 0.0;
                        if (Double.TryParse(content.Trim(), System.Globalization.NumberStyles.Any, null, out v))
                        {
                            return v.ToString("F" + ds);
                        }
                        throw new FormatException("数据格式不正确！");
                    }
                    if (ds < 0)
                    {
                        double v = 0.0;
                        if (Double.TryParse(content.Trim(), System.Globalization.NumberStyles.Any, null, out v))
                        {
                            return Round(v, ds).ToString("#,#;-#,#");
                        }
                        throw new FormatException("数据格式不正确！");
                    }
                }
            }
            return content;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static double Round(double value, int decimals)
        {
            try
            {
                if (decimals >= 0)
                    return Math.Round(value, decimals);
                var v2 = Math.Pow(10, 0 - decimals);
                var v3 = value / v2;
                var v4 = Math.Round(v3) * v2;
                return Math.Round(v4);
            }
            catch (Exception)
            {
                return value;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool IsValidStringForEmptyItem(string value)
        {
            // Matches text made up only of '.', '_' or '-' characters, such as "-" or "--", which
            // FormateValue then leaves as typed.
            return Regex.IsMatch(value, "^[._-]+$");
        }
    }
}
