/*
 * Exports an open Word document to PDF without changing the live document's content. After the
 * save and hyperlink checks, the saved file is copied to a temp path. That copy is rewritten with
 * the Open XML SDK: template references are removed, data bindings are stripped and empty
 * content-control placeholders are replaced by the export sign. A separate hidden Word instance
 * then opens the copy and writes the PDF, and PDFsharp adds custom properties to it. Both public
 * Export overloads follow this sequence. Each one hides deleted-paragraph display and turns off
 * revision tracking while it runs, then restores them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PRILATO.Common.Skins;
using PRILATO.Common.Utils;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi.Enums;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Wd = NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    class ExportPDFFunc
    {
        /// <summary>
        /// Caller-driven export. An empty saveAsDefaultPath means interactive mode: it prompts to
        /// save, asks for the target file and shows a success message. A non-empty path saves
        /// silently, exports there and, after the error box, signals failure by throwing a bare
        /// Exception. A null customValues is replaced with a new dictionary; otherwise the caller's
        /// dictionary is modified in place.
        /// </summary>
        public static void Export(NetOffice.WordApi.Document wordDoc, PRILATO.Common.WordAddin.WordAddinBase addin, string exportSign, bool showDeletedPara, IDictionary<string, string> customValues = null, string xbrlFile = "", string saveAsDefaultPath = "")
        {
            if (wordDoc == null) return;
            // In interactive mode, a document whose full name is empty or not rooted counts as
            // never saved. Declining either prompt returns before anything in the document
            // changes.
            if (string.IsNullOrEmpty(saveAsDefaultPath))
            {
                if (string.IsNullOrEmpty(wordDoc.FullName) || !System.IO.Path.IsPathRooted(wordDoc.FullName))
                {
                    var result = MessageBox.Show("文档尚未保存，是否要保存？", "导出导报", MessageBoxButtons.YesNo);
                    if (result != System.Windows.Forms.DialogResult.Yes)
                    {
                        return;
                    }
                    wordDoc.Save();
                }
                else if (!wordDoc.Saved)
                {
                    var result = MessageBox.Show("该文档有尚未保存的修改，是否要先保存文档？", "导出导报", MessageBoxButtons.YesNo);
                    if (result != System.Windows.Forms.DialogResult.Yes)
                    {
                        return;
                    }
                    wordDoc.Save();
                }
            }
            else wordDoc.Save();

            // Continuing past the warning sets hasInvalidHyperlinks. That flag makes
            // FillEmptyCCAndSaveCopy run PreOpenXmlProcessor over the copy before editing it.
            var invalidHyperlinks = ExportPDFFunc.GetInvalidHyperlinks(wordDoc);
            bool hasInvalidHyperlinks = false;
            if (invalidHyperlinks != null && invalidHyperlinks.Count > 0)
            {
                string urls = string.Join(Environment.NewLine, invalidHyperlinks);
                var prompt = string.Format("检测到文件中包含无效超链接：\r\n{0}\r\n无效超链接无法再导出后打开，是否要继续导出？", urls);

                System.Windows.Forms.DialogResult result = MessageBox.Show(prompt, "导出导报", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result != System.Windows.Forms.DialogResult.Yes)
                {
                    return;
                }
                hasInvalidHyperlinks = true;
            }


            // Deleted-paragraph display is switched off and the document is saved before copying.
            // The PDF is built from the file on disk, not from the in-memory document.
            if (showDeletedPara) ShowDeletedParaFunc.Update(wordDoc, false);
            wordDoc.Save();
            string exportFile = "";

            if (string.IsNullOrEmpty(saveAsDefaultPath))
                exportFile = SelectFileName(wordDoc);
            else
                exportFile = saveAsDefaultPath;

            // exportFile is null only when the user cancels the save dialog.
            if (exportFile != null)
            {
                using (var wordApp = wordDoc.Application.System)
                {

                    bool succeed = false;
                    using (new ProcessTimer(Logger.LogHelper, "转出PDF文件"))
                    {
                        // The original tracking state is captured before the try, so the finally
                        // block turns tracking back on only if it was on to begin with.
                        var trackRevisions = wordDoc.TrackRevisions;
                        try
                        {
                            wordApp.Cursor = WdCursorType.wdCursorWait;
                            // GetTempFileName creates an empty file, which FillEmptyCCAndSaveCopy
                            // then overwrites with the document copy.
                            var tempFile = System.IO.Path.GetTempFileName();
                            if (trackRevisions) wordDoc.TrackRevisions = false;

                            ExportPDFFunc.FillEmptyCCAndSaveCopy(exportSign, wordDoc, tempFile, hasInvalidHyperlinks);

                            if (customValues == null)
                                customValues = new Dictionary<string, string>();

                            // These entries become PDF custom properties. The default signature is
                            // always written and replaces any caller value under that key.
                            customValues[ReportKeyConstants.DALVOVEX_UPLOAD_SIGNATURE] = ReportKeyConstants.DALVOVEX_UPLOAD_DEFAULT_SIGNATURE;

                            var context = DocumentContext.GetContext(wordDoc);
                            customValues[ReportKeyConstants.REPORT_ID] = context.ReportID;

                            // The XBRL text and report code are added only when xbrlFile is not
                            // blank. Otherwise any entries the caller already put under those keys
                            // stay as they were.
                            if (!string.IsNullOrWhiteSpace(xbrlFile))
                            {
                                customValues[ReportKeyConstants.XBRL] = xbrlFile;
                                customValues[ReportKeyConstants.REPORT_CODE] = context.ReportConfig.Code;
                            }

                            ConvertToPDF(tempFile, exportFile, customValues);
                            succeed = true;
                        }
                        catch (Exception ex)
                        {
                            PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(ex, "转出PDF文件时发生错误");
                            MessageBox.Show(String.Format("转出PDF文件时发生错误，原因如下：\r\n{0}", ex.Message),
                                "PRILATO Report system", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        finally
                        {
                            if (trackRevisions) wordDoc.TrackRevisions = trackRevisions;
                            wordApp.Cursor = WdCursorType.wdCursorNormal;
                        }
                    }
                    // Interactive mode reports success. Silent mode only reacts to failure,
                    // rethrowing a generic exception because the cause has already been logged and
                    // shown.
                    if (string.IsNullOrEmpty(saveAsDefaultPath))
                    {
                        if (succeed) MessageBox.Show("转出PDF文件成功");
                    }
                    else
                    {
                        if (!succeed) throw new Exception();
                    }
                }
            }
            // Reached after a cancelled or handled failed export in interactive mode. The
            // silent-mode throw above skips this restore and the final save.
            if (showDeletedPara) ShowDeletedParaFunc.Update(wordDoc, true);

            wordDoc.Save();
        }


        /// <summary>
        /// Interactive-only export. It stops with a prompt form unless the PDF hotfix check passes.
        /// It reads the deleted-paragraph display state itself and builds the XBRL from the
        /// document through TryGetXbrl instead of taking it from the caller.
        /// </summary>
        public static void Export(NetOffice.WordApi.Document wordDoc, string exportSign)
        {
            if (wordDoc == null) return;
            if (!GarteLix.Addin.PdfHotfixCheck.CheckPdfHotfix(wordDoc))
            {
                var form = new GarteLix.Addin.PdfHotfixPrompt();
                form.ShowDialog();
                return;

            }

            // Captured before anything changes, so the same display state can be restored at the
            // end.
            var showDeletedPara = ShowDeletedParaFunc.IsShowingDeletedPara(wordDoc);
            if (string.IsNullOrEmpty(wordDoc.FullName) || !System.IO.Path.IsPathRooted(wordDoc.FullName))
            {
                var result = MessageBox.Show("文档尚未保存，是否要保存？", "导出导报", MessageBoxButtons.YesNo);
                if (result != System.Windows.Forms.DialogResult.Yes)
                {
                    return;
                }
                wordDoc.Save();
            }
            else if (!wordDoc.Saved)
            {
                var result = MessageBox.Show("该文档有尚未保存的修改，是否要先保存文档？", "导出导报", MessageBoxButtons.YesNo);
                if (result != System.Windows.Forms.DialogResult.Yes)
                {
                    return;
                }
                wordDoc.Save();
            }

            var invalidHyperlinks = ExportPDFFunc.GetInvalidHyperlinks(wordDoc);
            bool hasInvalidHyperlinks = false;
            if (invalidHyperlinks != null && invalidHyperlinks.Count > 0)
            {
                string urls = string.Join(Environment.NewLine, invalidHyperlinks);
                var prompt = string.Format("检测到文件中包含无效超链接：\r\n{0}\r\n无效超链接无法再导出后打开，是否要继续导出？", urls);

                System.Windows.Forms.DialogResult result = MessageBox.Show(prompt, "导出导报", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result != System.Windows.Forms.DialogResult.Yes)
                {
                    return;
                }
                hasInvalidHyperlinks = true;
            }


            if (showDeletedPara) ShowDeletedParaFunc.Update(wordDoc, false);
            wordDoc.Save();
            string exportFile = SelectFileName(wordDoc);

            if (exportFile != null)
            {
                using (var wordApp = wordDoc.Application.System)
                {

                    bool succeed = false;
                    using (new ProcessTimer(Logger.LogHelper, "转出PDF文件"))
                    {
                        var trackRevisions = wordDoc.TrackRevisions;
                        try
                        {
                            wordApp.Cursor = WdCursorType.wdCursorWait;
                            var tempFile = System.IO.Path.GetTempFileName();
                            if (trackRevisions) wordDoc.TrackRevisions = false;

                            ExportPDFFunc.FillEmptyCCAndSaveCopy(exportSign, wordDoc, tempFile, hasInvalidHyperlinks);

                            var context = DocumentContext.GetContext(wordDoc);
                            var customValues = new Dictionary<string, string>();

                            customValues[ReportKeyConstants.DALVOVEX_UPLOAD_SIGNATURE] = ReportKeyConstants.DALVOVEX_UPLOAD_DEFAULT_SIGNATURE;
                            customValues[ReportKeyConstants.REPORT_ID] = context.ReportID;

                            // TryGetXbrl returns null on any failure. An XBRL problem therefore
                            // produces a PDF without the XBRL and report-code entries rather than
                            // aborting the export.
                            var xbrlFile = TryGetXbrl(wordDoc);
                            if (!string.IsNullOrEmpty(xbrlFile))
                            {
                                customValues[ReportKeyConstants.XBRL] = xbrlFile;
                                customValues[ReportKeyConstants.REPORT_CODE] = context.ReportConfig.Code;
                            }

                            ConvertToPDF(tempFile, exportFile, customValues);
                            succeed = true;
                        }
                        catch (Exception ex)
                        {
                            PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(ex, "转出PDF文件时发生错误");
                            MessageBox.Show(String.Format("转出PDF文件时发生错误，原因如下：\r\n{0}", ex.Message),
                                "PRILATO Report system", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        finally
                        {
                            if (trackRevisions) wordDoc.TrackRevisions = trackRevisions;
                            wordApp.Cursor = WdCursorType.wdCursorNormal;
                        }
                    }

                    if (succeed) MessageBox.Show("转出PDF文件成功");
                }
            }
            if (showDeletedPara) ShowDeletedParaFunc.Update(wordDoc, true);

            wordDoc.Save();
        }

        /// <summary>
        /// Builds the XBRL instance, converts it to XML, adds comments taken from the document and
        /// returns the XML text. Any exception is swallowed and reported as null.
        /// </summary>
        private static string TryGetXbrl(NetOffice.WordApi.Document wordDoc)
        {
            try
            {
                var xbrl = XbrlUtils0.ExportXbrlInstance(wordDoc, false, null);
                var doc = xbrl.ToXml();

                XbrlUtils0.AddCommentsToXbrlInstance(doc, wordDoc);

                return doc.OuterXml;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Collects the Address of every hyperlink that Uri.TryCreate rejects even as a relative
        /// URI. A null Address also fails TryCreate and is added as null. Duplicates are kept, and
        /// the list is empty, not null, when every address parses.
        /// </summary>
        public static List<string> GetInvalidHyperlinks(NetOffice.WordApi.Document wordDoc)
        {
            var invalidHyperlinks = new List<string>();
            foreach (var url in wordDoc.Hyperlinks)
            {
                var urlString = url.Address;
                Uri validatedUri;
                if (!System.Uri.TryCreate(urlString, UriKind.RelativeOrAbsolute, out validatedUri))
                {
                    invalidHyperlinks.Add(urlString);
                }
            }

            return invalidHyperlinks;
        }

        private static void FillEmptyCCAndSaveCopy(string exportSign, NetOffice.WordApi.Document wordDoc, string tempFile, bool hasInvalidHyperlinks)
        {
            // Overwrites the temp file with the saved document, so every edit below touches only
            // the copy.
            System.IO.File.Copy(wordDoc.FullName, tempFile, true);

            if (hasInvalidHyperlinks)
            {
                var preProcessor = new PreOpenXmlProcessor();
                // The package must be disposed before the same file is reopened below through a
                // FileStream.
                using (var package = Package.Open(tempFile))
                {
                    preProcessor.Process(package);
                }
            }

            // FileShare.Read lets other readers open the file while this stream holds write
            // access.
            using (FileStream fs = new FileStream(tempFile, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
            using (WordprocessingDocument doc = WordprocessingDocument.Open(fs, true))
            {
                ExportPDFFunc.RemoveTemplateInfo(doc);

                // Removing the DataBinding elements detaches content controls from their custom
                // XML parts. Word then keeps the text as it stands instead of repopulating it from
                // the bound XML when the copy is opened.
                var bindings = doc.MainDocumentPart.RootElement.Descendants<DataBinding>().ToList();
                foreach (var binding in bindings) binding.Remove();

                var placelHolders = doc.MainDocumentPart.RootElement.Descendants<ShowingPlaceholder>().ToList();
                foreach (var placeholder in placelHolders)
                {
                    // ShowingPlaceholder lies in the SdtProperties of a content control, so
                    // Parent.Parent is the SdtElement itself. Controls whose properties contain a
                    // Vanish element are skipped.
                    var contentControl = placeholder.Parent.Parent as SdtElement;
                    var sdtpr = contentControl.Elements<SdtProperties>().FirstOrDefault();
                    var isFake = sdtpr.Descendants<Vanish>().FirstOrDefault() != null;
                    if (isFake) continue;

                    // Dropping the placeholder flag makes Word treat the control's text as real
                    // content rather than prompt text.
                    placeholder.Remove();

                    List<Text> ts = contentControl.Descendants<Text>().ToList();
                    if (ts.Count > 0)
                    {
                        // The first text is stripped of run formatting and set to exportSign, and
                        // the runs holding the other texts are removed. For example, a placeholder
                        // split across three runs becomes one unformatted run containing
                        // exportSign.
                        var firstText = ts[0];
                        foreach (var runPr in firstText.Parent.Elements<RunProperties>()) runPr.Remove();
                        firstText.Text = exportSign;
                        for (int i = 1; i < ts.Count; i++)
                        {
                            ts[i].Parent.Remove();
                        }
                    }
                }

                // The main part is saved explicitly before Close. Disposing the stream afterwards
                // then leaves the edited copy on disk.
                doc.MainDocumentPart.Document.Save();
                doc.Close();
            }
        }

        /// <summary>
        /// Strips template references from the copy. It removes the Template element from the
        /// extended properties, the first external settings relationship whose type ends in
        /// attachedTemplate, and the AttachedTemplate element in the settings.
        /// </summary>
        private static void RemoveTemplateInfo(DocumentFormat.OpenXml.Packaging.WordprocessingDocument doc)
        {
            var extendedPart = doc.ExtendedFilePropertiesPart;
            DocumentFormat.OpenXml.ExtendedProperties.Properties properties = extendedPart.Properties;
            DocumentFormat.OpenXml.ExtendedProperties.Template template = properties.Elements<DocumentFormat.OpenXml.ExtendedProperties.Template>().FirstOrDefault();

            if (template != null)
            {
                template.Remove();
            }

            var templateRalation = doc.MainDocumentPart.DocumentSettingsPart.ExternalRelationships;
            foreach (var r in templateRalation)
            {
                if (r.RelationshipType.EndsWith("attachedTemplate"))
                {
                    doc.MainDocumentPart.DocumentSettingsPart.DeleteExternalRelationship(r);
                    // Only one relationship is deleted. Stopping here also avoids continuing to
                    // enumerate a collection that was just modified.
                    break;
                }
            }

            AttachedTemplate attachedTemplate = doc.MainDocumentPart.DocumentSettingsPart.Settings.Elements<AttachedTemplate>().FirstOrDefault();
            if (attachedTemplate != null)
            {
                attachedTemplate.Remove();
            }
        }

        /// <summary>
        /// Opens the copy read-only in a new invisible Word instance with alerts turned off. The
        /// listed add-in ProgIds are disconnected for the duration. Only add-ins that were
        /// connected are recorded, so reconnecting them afterwards restores exactly the earlier
        /// state.
        /// </summary>
        private static void ConvertToPDF(string wordFile, string exportFile, IDictionary<string, string> customValues)
        {
            NetOffice.WordApi.Application wordApp = null;

            List<NetOffice.OfficeApi.COMAddIn> addIns = new List<NetOffice.OfficeApi.COMAddIn>();
            try
            {
                wordApp = new NetOffice.WordApi.Application();
                wordApp.Visible = false;
                wordApp.DisplayAlerts = WdAlertLevel.wdAlertsNone;

                foreach (var addin in wordApp.COMAddIns)
                {
                    if (addin.ProgId == "GarteLix.WordAddin" || addin.ProgId == "GarteLix.WordAddin.4")
                    {
                        try
                        {
                            // Errors from reading or toggling an add-in's connection are ignored,
                            // so one add-in cannot stop the conversion.
                            if (addin.Connect)
                            {
                                addin.Connect = false;
                                addIns.Add(addin);
                            }
                        }
                        catch { }
                    }
                }

                // The arguments are ConfirmConversions false and ReadOnly true.
                var wordDoc = wordApp.Documents.Open(wordFile, false, true);

                try
                {
                    CovertWordDocToPDF(wordDoc, exportFile, customValues);
                }
                finally
                {
                    // Closing without saving leaves the temp copy as FillEmptyCCAndSaveCopy wrote
                    // it.
                    wordDoc.Close(false);
                }
            }
            finally
            {
                if (wordApp != null)
                {
                    // Cleanup errors are swallowed so that an exception thrown here does not
                    // replace an exception already raised by the conversion.
                    try
                    {
                        foreach (var addin in addIns)
                        {
                            try
                            {
                                addin.Connect = true;
                            }
                            catch { }
                        }
                        wordApp.Quit();
                        wordApp.Dispose();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Refuses to overwrite a target file that is open elsewhere. With non-empty customValues,
        /// Word exports to a temp file, PDFsharp opens it for modification and saves the result to
        /// the target. Otherwise Word writes the target directly. Both Export methods always pass
        /// at least the signature and report ID, so they take the PDFsharp path.
        /// </summary>
        private static void CovertWordDocToPDF(NetOffice.WordApi.Document wordDoc, string exportFilePath, IDictionary<string, string> customValues)
        {
            if (File.Exists(exportFilePath) && PRILATO.Common.Utils.WinAPI.IsFileOpened(exportFilePath))
                throw new Exception(string.Format("可能有文件正在使用‘{0}’。", exportFilePath));

            using (new PRILATO.Common.Utils.ProcessTimer(PRILATO.Common.Utils.Logger.LogHelper, "导出PDF文档"))
            {
                if (customValues != null && customValues.Count > 0)
                {
                    var tempFilePath = System.IO.Path.GetTempFileName();
                    wordDoc.ExportAsFixedFormat(tempFilePath, WdExportFormat.wdExportFormatPDF);

                    using (var pdf = PdfReader.Open(tempFilePath, PdfDocumentOpenMode.Modify))
                    {
                        foreach (var item in customValues)
                        {
                            // Empty or null values are skipped. Each kept value is stored as UTF-8
                            // bytes under PDF_CUSTOM_PREFIX plus its key; for example, REPORT_ID
                            // with value R1 becomes a property named with the prefix followed by
                            // REPORT_ID.
                            if (!string.IsNullOrEmpty(item.Value))
                                pdf.CustomValues[ReportKeyConstants.PDF_CUSTOM_PREFIX + item.Key] = new PdfCustomValue(Encoding.UTF8.GetBytes(item.Value));
                        }
                        pdf.Save(exportFilePath);
                    }
                }
                else
                {
                    wordDoc.ExportAsFixedFormat(exportFilePath, WdExportFormat.wdExportFormatPDF);
                }
            }
        }

        /// <summary>
        /// Shows a save dialog with a pdf filter, starting in the document's folder. The initial
        /// name comes from GetDefaultDocName when that is non-empty. Returns the chosen path, or
        /// null if the user cancels.
        /// </summary>
        private static string SelectFileName(NetOffice.WordApi.Document wordDoc)
        {
            var save = new System.Windows.Forms.SaveFileDialog();
            save.AddExtension = true;
            save.DefaultExt = "pdf";
            save.OverwritePrompt = true;
            save.CheckFileExists = false;
            save.OverwritePrompt = true;
            save.InitialDirectory = wordDoc.Path;

            var defname = XbrlUtils0.GetDefaultDocName(wordDoc);
            if (!string.IsNullOrEmpty(defname))
                save.FileName = defname;

            save.Filter = "pdf文档 (*.pdf)|*.pdf";
            save.Title = "导出导报";

            // If the chosen file already exists and is open elsewhere, a message is shown and the
            // dialog reopens. Only a usable path or a cancel ends the loop.
            while (true)
            {
                if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var path = save.FileName;
                    if (File.Exists(path) && PRILATO.Common.Utils.WinAPI.IsFileOpened(path))
                    {
                        MessageBox.Show("无法保存该文件，该pdf文件已被打开。\r\n请关闭该文件后再次尝试导出。", "导出报表", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                    else
                        return path;
                }
                else
                    return null;
            }
        }
    }
}
