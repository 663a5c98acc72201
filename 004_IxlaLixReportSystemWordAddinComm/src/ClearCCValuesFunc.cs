/*
 * Clears or fills the content controls in a Word range, recording the work as one custom undo
 * step. Both methods collect the live controls in the range keyed by ID. They then write the range
 * out as Open XML and walk its sdt elements to get the IDs of the innermost controls in document
 * order. Each ID is matched back to its live control, which is passed to XbrlUtils along with an
 * XbrlMapping built for the document. Screen updating is off during the work, and the finally
 * block turns it back on and resets the cursor. Any exception is logged with a fixed message and
 * is not rethrown, so callers never see a failure. FillCC also pauses revision tracking, only
 * touches empty or placeholder controls, and can ask the user about each control.
 */
namespace IxlaLix.ReportSystem.WordAddinCommon
{
    using IxlaLix.ReportSystem.Common;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;
    using NetOffice.WordApi;
    using NetOffice.WordApi.Enums;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    public class ClearCCValuesFunc
    {
        /// <summary>What the summary writes into a supplier-information control left empty.</summary>
        public const string StrEmptySupplierInfo = "无";

        /// <summary>
        /// Clears every innermost content control inside the selection. The XbrlMapping for the
        /// whole document is passed to XbrlUtils.ClearCCValue.
        /// </summary>
        public static void ClearSelectedCCs(NetOffice.WordApi.Selection selection)
        {
            using (new ProcessTimer(LogHelperLocator.LogHelper, "清除内容控件"))
            {
                NetOffice.WordApi.Application application = selection.Application;
                application.ScreenUpdating = false;

                Range selectedRange = selection.Range;
                NetOffice.WordApi.Document doc = selection.Document;

                try
                {
                    Dictionary<string, NetOffice.WordApi.ContentControl> ccsDic = WordHelper.GetAllContentControlsDic(selectedRange);
                    // Returns before the cursor changes, but the finally block still runs and
                    // turns screen updating back on.
                    if (ccsDic.Count == 0)
                    {
                        return;
                    }
                    application.System.Cursor = WdCursorType.wdCursorWait;

                    XbrlMapping mapping = new XbrlMapping(doc);
                    // The Open XML copy gives the controls in document order together with their
                    // nesting, which the dictionary of live controls does not provide.
                    using (Stream stream = OpcHelper.GetPackageStreamFromRange(selectedRange.WordOpenXML))
                    {
                        using (WordprocessingDocument wordprocessingDocument = WordprocessingDocument.Open(stream, true))
                        {
                            IEnumerable<SdtElement> sdtElements = wordprocessingDocument.MainDocumentPart.Document.Descendants<SdtElement>();
                            List<string> list = new List<string>();
                            foreach (SdtElement item in sdtElements)
                            {
                                // Container controls are skipped, so only leaf controls are
                                // processed. For example, a group holding two text controls yields
                                // just the two inner IDs.
                                if (item.Descendants<SdtElement>().Any())
                                {
                                    continue;
                                }

                                SdtId id = item.Descendants<SdtId>().FirstOrDefault();
                                if (id != null)
                                {
                                    // Turns the Open XML sdt id into the same ID form used as the
                                    // key in ccsDic.
                                    string txt = SdtIdHelper.ConvertSdtIdValToCCId(id.Val.Value);
                                    list.Add(txt);
                                }
                            }

                            // If StartCustomRecord throws, this flag is set so that
                            // EndCustomRecord is never called. The clearing still runs, just
                            // without one combined undo entry.
                            bool undefined = false;
                            try
                            {
                                application.UndoRecord.StartCustomRecord("批量清除内容控件数据");
                            }
                            catch
                            {
                                undefined = true;
                            }

                            foreach (string cCId in list)
                            {
                                NetOffice.WordApi.ContentControl cc;
                                // IDs found in the XML but not among the live controls are
                                // ignored.
                                if (!ccsDic.TryGetValue(cCId, out cc))
                                {
                                    continue;
                                }
                                XbrlUtils.ClearCCValue(cc, mapping);
                            }

                            if (!undefined)
                            {
                                application.UndoRecord.EndCustomRecord();
                            }
                        }
                    }
                }
                catch
                {
                    LogHelperLocator.LogHelper.LogErrMsg(new Exception("清除内容控件内容出错。"));
                }
                finally
                {
                    application.ScreenUpdating = true;
                    application.System.Cursor = WdCursorType.wdCursorNormal;
                }
            }
        }

        /// <summary>
        /// Writes sign into each empty content control in the document. When forPDF is true, no
        /// prompts are shown. When skipUnmappedCC is true, controls that have no XBRL mapping are
        /// left alone.
        /// </summary>
        public static void FillCC(NetOffice.WordApi.Document doc, string sign, bool forPDF, bool skipUnmappedCC = false)
        {
            using (new ProcessTimer(LogHelperLocator.LogHelper, "清除内容控件"))
            {
                bool askConfirm = !forPDF;

                NetOffice.WordApi.Application wordApp = doc.Application;
                wordApp.ScreenUpdating = false;

                Range docRange = doc.Range();
                // The tracking state is saved and tracking is switched off, so the fills are not
                // recorded as revisions. The finally block switches it back on only if it was on
                // before.
                bool isTrackRevisions = doc.TrackRevisions;
                try
                {
                    if (isTrackRevisions)
                    {
                        doc.TrackRevisions = false;
                    }

                    Dictionary<string, NetOffice.WordApi.ContentControl> ccsDic = WordHelper.GetAllContentControlsDic(docRange);
                    if (ccsDic.Count == 0)
                    {
                        return;
                    }
                    wordApp.System.Cursor = WdCursorType.wdCursorWait;

                    XbrlMapping mapping = new XbrlMapping(doc);
                    using (Stream stream = OpcHelper.GetPackageStreamFromRange(docRange.WordOpenXML))
                    {
                        using (WordprocessingDocument wordprocessingDocument = WordprocessingDocument.Open(stream, true))
                        {
                            IEnumerable<SdtElement> sdtElements = wordprocessingDocument.MainDocumentPart.Document.Descendants<SdtElement>();
                            List<string> list = new List<string>();
                            foreach (SdtElement item in sdtElements)
                            {
                                if (item.Descendants<SdtElement>().Any())
                                {
                                    continue;
                                }

                                SdtId id = item.Descendants<SdtId>().FirstOrDefault();
                                if (id != null)
                                {
                                    string txt = SdtIdHelper.ConvertSdtIdValToCCId(id.Val.Value);
                                    list.Add(txt);
                                }
                            }

                            bool undefined = false;
                            try
                            {
                                wordApp.UndoRecord.StartCustomRecord("批量清除内容控件数据");
                            }
                            catch
                            {
                                undefined = true;
                            }

                            foreach (string cCId in list)
                            {
                                NetOffice.WordApi.ContentControl cc;
                                if (!ccsDic.TryGetValue(cCId, out cc))
                                {
                                    continue;
                                }
                                // Controls that already hold real content are kept. Paragraph
                                // marks are removed before the whitespace test, so a control
                                // containing only "\r" counts as empty and is filled.
                                if (!cc.ShowingPlaceholderText
                                    && !string.IsNullOrWhiteSpace(cc.Range.Text.Replace("\r", "")))
                                {
                                    continue;
                                }

                                if (skipUnmappedCC)
                                {
                                    // FindMappingByCC returning null means the control has no
                                    // mapping, so it is skipped when skipUnmappedCC is set.
                                    if (mapping.FindMappingByCC(cc.ID) == null)
                                    {
                                        continue;
                                    }
                                }

                                if (askConfirm)
                                {
                                    wordApp.ScreenUpdating = true;    //向用户显示当前需填充的内容控件
                                    // Selects the control so the user can see which one the dialog
                                    // refers to.
                                    cc.Range.Select();

                                    // The dialog opens with the current sign. Whatever the user
                                    // enters is read back and reused for every later control.
                                    FillCCAlert dlg = new FillCCAlert(sign)
                                    {
                                        StartPosition = FormStartPosition.CenterScreen
                                    };
                                    dlg.ShowDialog();
                                    sign = dlg.Sign;
                                    string op = dlg.Operation;
                                    // Operation holds the button the user chose: confirm, fill
                                    // all, skip, or cancel all.
                                    switch (op)
                                    {
                                        case "确认":
                                            XbrlUtils.FillCC(cc, sign);
                                            break;

                                        case "全部填充":
                                            XbrlUtils.FillCC(cc, sign);
                                            // Fill all fills this control, then fills the rest
                                            // without prompting and with screen updating off
                                            // again.
                                            askConfirm = false;
                                            wordApp.ScreenUpdating = false;
                                            break;

                                        case "不填充":
                                            // This continue moves on to the next control in the
                                            // foreach loop, leaving the current one unfilled.
                                            continue;

                                        case "取消全部":
                                        // Cancel, or any unknown operation, closes the undo record
                                        // and returns. Controls filled before this point stay
                                        // filled, and the finally block still restores tracking,
                                        // screen updating and the cursor.
                                        default:
                                            if (!undefined)
                                            {
                                                wordApp.UndoRecord.EndCustomRecord();
                                            }
                                            return;
                                    }
                                }
                                else
                                {
                                    // Without prompting, every empty control that passed the
                                    // checks above is filled with the same sign.
                                    XbrlUtils.FillCC(cc, sign);
                                }
                            }

                            if (!undefined)
                            {
                                wordApp.UndoRecord.EndCustomRecord();
                            }
                        }
                    }
                }
                catch
                {
                    LogHelperLocator.LogHelper.LogErrMsg(new Exception("清除内容控件内容出错。"));
                }
                finally
                {
                    if (isTrackRevisions)
                    {
                        doc.TrackRevisions = isTrackRevisions;
                    }
                    wordApp.ScreenUpdating = true;
                    wordApp.System.Cursor = WdCursorType.wdCursorNormal;
                }
            }
        }
    }
}
