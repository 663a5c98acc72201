/*
 * Watches content controls in report documents. Entering a control records its text per document.
 * Leaving it compares the text with that record, calls SwitchOptionParaFunc.UpdateLinkPara when
 * the text changed, and then reformats the value. Register must run first: it stores the Word
 * application and its major version, and it hooks document open and new events so the enter and
 * exit handlers get attached. Reformatting finds the control's XBRL item mapping and normalises
 * the text by element type and decimals, warning the user when a number does not parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using XBRLKernel;
using System.Windows.Forms;
using IxlaLix.ReportSystem.Common;

namespace IxlaLix.ReportSystem.WordAddinCommon {
    public partial class InputValidationAndOptionalParaUpdateFunc {
        /// <summary>
        /// Snapshot taken when a control is entered: its ID and its range text at that moment,
        /// compared with the text on exit.
        /// </summary>
        public class ContentControlInfo {
            public string CCId;
            public string Text;
        }

        static InputValidationAndOptionalParaUpdateFunc() {
            currentCCDic = new Dictionary<Document, Dictionary<string, ContentControlInfo>>();
        }

        #region 变量定义
        /// <summary>
        /// Maps each document to its control snapshots, keyed by content-control ID; a snapshot is
        /// overwritten each time the control is entered again.
        /// </summary>
        static Dictionary<Document, Dictionary<string, ContentControlInfo>> currentCCDic;
        /// <summary>
        /// Integer major version of Word, set by Register and passed to
        /// WordHelper.HideRevisionsAndComments.
        /// </summary>
        static int wordVersion;
        static NetOffice.WordApi.Application wordApp;
        #endregion

        #region 注册和反注册

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Register(WordAddinBase addin) {
            wordApp = addin.MyApplication.Application;
            // The invariant culture parses a version string such as "16.0" with a dot as decimal
            // separator, and the cast truncates it to 16.
            wordVersion = (int)double.Parse(wordApp.Version, System.Globalization.CultureInfo.InvariantCulture);
            // A document already open at registration raises no open or new event, so the active
            // one is attached here directly.
            Document doc = WordHelper.TryGetActiveWordDocument(wordApp);
            if (doc != null) {
                AttachDocEvents(doc);
            }
            wordApp.DocumentOpenEvent += new Application_DocumentOpenEventHandler(AttachDocEvents);
            wordApp.NewDocumentEvent += new Application_NewDocumentEventHandler(AttachDocEvents);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Unregister() {
            // Skips teardown when Register never ran or the proxy is already disposing; otherwise
            // it unhooks the application events and disposes the application proxy.
            if (wordApp != null && !wordApp.IsDisposed && !wordApp.IsCurrentlyDisposing) {
                wordApp.NewDocumentEvent -= new Application_NewDocumentEventHandler(AttachDocEvents);
                wordApp.DocumentOpenEvent -= new Application_DocumentOpenEventHandler(AttachDocEvents);
                wordApp.Dispose(true);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void AttachDocEvents(Document doc) {
            try {
                // A logging failure is swallowed so that it cannot stop the handlers from being
                // attached.
                LogHelperLocator.LogHelper.LogInfoMsg("准备items选项窗口给报表{0}  {1}", doc.FullName,doc.GetHashCode());
            } catch { }
            DocumentContext doccontext = DocumentContext.GetContext(doc);
            // Only documents whose DocumentContext marks them as reports get the enter and exit
            // handlers.
            if (doccontext != null && doccontext.IsReport) {
                doc.ContentControlOnEnterEvent += new Document_ContentControlOnEnterEventHandler(WordDoc_ContentControlOnEnterEvent);
                doc.ContentControlOnExitEvent += new Document_ContentControlOnExitEventHandler(WordDoc_ContentControlOnExitEvent);
            }
        }



        #endregion


        #region 富文本框Enter/Exit事件

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void WordDoc_ContentControlOnEnterEvent(ContentControl ContentControl) {
            // The lock serialises writes to the shared snapshot map; the using block disposes the
            // control proxy on every return path, including the early ones.
            lock (currentCCDic) {
                using (ContentControl) {
                    if (ImportXbrlFunc.IsImportingXbrl) {
                        return;
                    }
                    if (ContentControl.Type == WdContentControlType.wdContentControlCheckBox) {
                        return;
                    }

                    //记录上次富文本框信息
                    try {
                        Document doc = ContentControl.Range.Document;
                        ContentControlInfo ccInfo = new ContentControlInfo {
                            CCId = ContentControl.ID,
                            Text = ContentControl.Range.Text
                        };
                        // Keys whose proxies are disposed or disposing are skipped; on a match the
                        // snapshot is replaced and the handler ends.
                        foreach (var doctoCC in currentCCDic) {
                            if (!doctoCC.Key.IsDisposed && !doctoCC.Key.IsCurrentlyDisposing && doctoCC.Key == doc) {
                                doctoCC.Value[ccInfo.CCId] = ccInfo;
                                return;
                            }
                        }
                        // Detaches the Document proxy from its parent so that disposing the
                        // content control at the end of the using block does not also dispose the
                        // proxy kept as a dictionary key.
                        doc.ParentObject.RemoveChildObject(doc);
                        Dictionary<string, ContentControlInfo> ccDic = new Dictionary<string, ContentControlInfo>();
                        ccDic.Add(ccInfo.CCId, ccInfo);
                        currentCCDic[doc] = ccDic;
                    } catch {
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void WordDoc_ContentControlOnExitEvent(ContentControl ContentControl, ref bool Cancel) {
            using (ContentControl) {
                if (ImportXbrlFunc.IsImportingXbrl) {
                    return;
                }
                if (!wordApp.ScreenUpdating) {//从Ribbion点保存之后再修改会导致word崩溃
                    return;
                }
                if (ContentControl.Type == WdContentControlType.wdContentControlCheckBox) {
                    return;
                }
                // Remembers that tracking was on, so the finally block re-enables it only in that
                // case, even if the update throws.
                bool orignalTrackRevisionState = false;
                Document doc=null;
                try {
                    doc = ContentControl.Range.Document;
                    if (doc.TrackRevisions) {
                        doc.TrackRevisions = false;
                        orignalTrackRevisionState = true;//在扳出富文本框更新选项段落之前取消修订状态，避免跳出两个任务窗格
                    }
                    ContentControlInfo lastCCInfo = null;
                    // Runs without the lock; lastCCInfo stays null when the document or the
                    // control was never recorded.
                    foreach (var doctoCC in currentCCDic) {
                        if (doctoCC.Key == doc) {
                            var lastdoc = doctoCC.Key;
                            doctoCC.Value.TryGetValue(ContentControl.ID, out lastCCInfo);
                            break;
                        }
                    }
                    // Linked paragraphs are updated only when a snapshot exists and the text
                    // differs, e.g. entered as "100" and left as "120".
                    if (lastCCInfo != null && lastCCInfo.CCId == ContentControl.ID && lastCCInfo.Text != ContentControl.Range.Text) {
                        SwitchOptionParaFunc.UpdateLinkPara(ContentControl, false, true);
                    }
                }
                finally {
                    if (orignalTrackRevisionState && doc != null) {
                        doc.TrackRevisions = true;
                    }
                }
                // Runs on every exit that passes the early returns, whether or not the text
                // changed; FormatContent writes only when the formatted text differs.
                FormatContent(ContentControl);
            }

        }
        #endregion

        /// <summary>
        /// Acts only when the control's ID maps to an ItemMapping and logs every exception instead
        /// of throwing it. A FormatException also selects the control and shows its message as a
        /// warning.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FormatContent(ContentControl contentControl) {
            try {
                if (contentControl.Type != WdContentControlType.wdContentControlRichText || contentControl.ShowingPlaceholderText) {
                    return;
                }
                XbrlMapping m = new XbrlMapping(contentControl.Range.Document);
                DocumentContext context = DocumentContext.GetContext(contentControl.Range.Document);

                ItemMapping im = m.FindMappingByCC(contentControl.ID) as ItemMapping;
                if (im != null) {

                    Document doc = contentControl.Range.Document;
                    // Revision and comment display is switched off for the edit and restored in
                    // finally, even when formatting fails.
                    RevisionsMarkupInfo rmi = WordHelper.HideRevisionsAndComments(doc, wordVersion);
                    try {
                        try {
                            string content = contentControl.Range.Text;
                            // The text passes through DBC_SBC_Converter.ToDBC before the
                            // type-specific formatting.
                            string formattedContent = DBC_SBC_Converter.ToDBC(content);
                            formattedContent = FormateValue(im.EleName, formattedContent, context.XbrlTaxonomy, im.Decimals, im.Format);
                            if (formattedContent != content) {
                                // The selection is saved and reselected after the write, and an
                                // empty result never overwrites the control.
                                Range selectionRange = contentControl.Application.Selection.Range;
                                if (!string.IsNullOrEmpty(formattedContent)) {
                                    contentControl.Range.Text = formattedContent;
                                }
                                selectionRange.Select();
                            }
                        }
                        catch (FormatException ex) {
                            contentControl.Range.Select();
                            LogHelperLocator.LogHelper.LogErrMsg(ex, "数值输入错误:");
                            System.Windows.Forms.MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }catch(Exception ex){
                        LogHelperLocator.LogHelper.LogErrMsg(ex, "FormatContent");
                    }
                    finally {
                        WordHelper.RestoreRevisionsAndComments(doc, rmi);
                    }
                }
            }
            catch (Exception ex) {
                LogHelperLocator.LogHelper.LogErrMsg(ex, "数值输入错误:");
            }
        }

        /// <summary>
        /// Returns the content unchanged when the element is unknown, when the content is empty or
        /// matches EmptyItemRegex, or when no type family matches. Type names are matched by
        /// case-insensitive substring, with monetary checked first. A number that fails to parse
        /// throws FormatException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormateValue(string elementName, string content, XBRLKernel.XbrlTaxonomy xbrlTaxonomy, int? decimals, string customizedFormat = null) {
            XBRLKernel.Element element = xbrlTaxonomy.GetElement(elementName);
            if (element == null) {
                return content;
            }
            if (string.IsNullOrEmpty(content) || IsValidStringForEmptyItem(content)) {
                return content;
            }
            if (element.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0) {
                decimal temp = 0.0M;
                string contentNumber = content.Trim();
                // Monetary values default to 4 decimals, and two fewer places are shown, never
                // below zero: null gives 2 places and decimals 1 gives 0.
                int orignalDecimals = 4;
                if (decimals != null) {
                    orignalDecimals = (int)decimals;
                }
                int formatDecimals = orignalDecimals - 2;
                if (formatDecimals < 0) {
                    formatDecimals = 0;
                }
                // Example: "12.345%" with null decimals is divided by 100 and rounded half away
                // from zero to 0.1235. It is shown as "0.12" without a custom format, or as
                // "0.1235" with one.
                if (contentNumber.EndsWith("%")) {
                    contentNumber = contentNumber.Substring(0, contentNumber.Length - 1);
                    if (decimal.TryParse(contentNumber.Trim(), NumberStyles.Any, null, out temp)) {
                        // Any customizedFormat other than empty or "no_set" keeps all
                        // orignalDecimals places.
                        if (string.IsNullOrEmpty(customizedFormat) || customizedFormat=="no_set") {
                            return Math.Round(temp / 100, orignalDecimals, MidpointRounding.AwayFromZero).ToString("0." + new string('0', formatDecimals));
                        }
                        else{
                            return Math.Round(temp / 100, orignalDecimals, MidpointRounding.AwayFromZero).ToString("0." + new string('0', orignalDecimals));
                        }
                    }
                    else {
                        throw new FormatException("数值格式错误");
                    }
                }
                else {
                    // NumberStyles.Any with the current culture accepts group separators. Under
                    // comma grouping, "1,234.567" with null decimals and no custom format gives
                    // "1234.57".
                    if (decimal.TryParse(content.Trim(), NumberStyles.Any, null, out temp)) {
                        if (string.IsNullOrEmpty(customizedFormat) || customizedFormat=="no_set") {
                            return temp.ToString("0." + new string('0', formatDecimals));
                        }
                        else {
                            return temp.ToString("0." + new string('0', orignalDecimals));
                        }
                    }
                    else {
                        throw new FormatException("数值格式错误");
                    }
                }
            }else if (element.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                element.TypeName.Name.IndexOf("pureItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                element.TypeName.Name.IndexOf("shareItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                element.TypeName.Name.IndexOf("percentItemType", StringComparison.OrdinalIgnoreCase) >= 0) {
                // These types default to 2 places; a negative decimals value rounds to tens,
                // hundreds and so on through Round and prints no fraction.
                int decimals_2 = 2;
                if (decimals != null) {
                    decimals_2 = (int)decimals;
                }
                double temp_2 = 0;
                if (double.TryParse(content.Trim(), NumberStyles.Any, null, out temp_2)) {
                    if (decimals_2 >= 0) {
                        return temp_2.ToString("0." + new string('0', decimals_2));
                    }
                    else {
                        double extra = Round(temp_2, decimals_2);
                        return extra.ToString("F0");
                    }
                }
                else {
                    throw new FormatException("数值格式错误");
                }
            }
            else if (element.TypeName.Name.IndexOf("integer", StringComparison.OrdinalIgnoreCase) >= 0 || element.TypeName.Name.IndexOf("count", StringComparison.OrdinalIgnoreCase) >= 0) {
                // Integer and count types default to 0 decimals, and zero requires the value to
                // parse as a long. Negative decimals round, e.g. "12345" with -3 gives "12000".
                int decimals_2 = 0;
                if (decimals != null) {
                    decimals_2 = (int)decimals;
                }
                if (decimals_2 == 0) {
                    long temp_2 = 0;
                    if (long.TryParse(content.Trim(), NumberStyles.Any, null, out temp_2)) {
                        return temp_2.ToString("F0");
                    }
                    else {
                        throw new FormatException("数值格式错误");
                    }
                }
                else if (decimals_2 > 0) {
                    double temp_2 = 0;
                    if (double.TryParse(content.Trim(), NumberStyles.Any, null, out temp_2)) {
                        return temp_2.ToString("0." + new string('0', decimals_2));
                    }
                    else {
                        throw new FormatException("数值格式错误");
                    }
                }
                else {//<0
                    double temp_2 = 0;
                    if (double.TryParse(content.Trim(), NumberStyles.Any, null, out temp_2)) {
                        return Round(temp_2, decimals_2).ToString("F0");
                    }
                    else {
                        throw new FormatException("数值格式错误");
                    }
                }
            }

            return content;
        }

        /// <summary>
        /// Negative decimals divide by 10^-decimals, round with Math.Round's default to-even
        /// midpoint rule, and multiply back: 12500 with -3 goes 12.5, then 12, then 12000. Any
        /// exception returns the value unrounded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static double Round(double value, int decimals) {
            double newValue;
            try {
                if (decimals >= 0) {
                    newValue = Math.Round(value, decimals);
                }
                else {
                    var dividor = Math.Pow(10, 0 - decimals);
                    newValue = Math.Round(Math.Round(value / dividor) * dividor);
                }
            }
            catch (Exception) {
                newValue = value;
            }
            return newValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool IsValidStringForEmptyItem(string value) {
            return Regex.IsMatch(value, EmptyItemRegex);
        }
    }
}
