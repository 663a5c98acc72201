/*
 * Exports a Word report to a PDF file, embedding report metadata in the PDF's custom values. Both
 * Export overloads run the same sequence. They make sure the document is saved, warn about
 * hyperlinks whose address is not a valid URI, and temporarily switch off the deleted-paragraph
 * display. They then pick a target path, copy the saved file to a temp path and rewrite that copy
 * through Open XML. The copy is converted in a separate hidden Word instance, and PdfSharp writes
 * the key/value pairs into the PDF. The document must be saved before the copy step, because
 * FillEmptyCCAndSaveCopy reads the file from disk rather than the open Word document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using IxlaLix.ReportSystem.Common;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Log4cb;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using WordProcess = NetOffice.WordApi.Application;
using Document = NetOffice.WordApi.Document;
using Hyperlink = NetOffice.WordApi.Hyperlink;


namespace IxlaLix.ReportSystem.WordAddinCommon
{

    /// <summary>
    /// 报表转PDF功能。
    /// </summary>
    public class ExportPDFFunc
    {
        /// <summary>
        /// 把Word转化为PDF。除了签名标志外，其它内容控件都使用默认值填充。
        /// </summary>
        /// <param name="showDeletedPara">是否显示被删除段落。</param>
        public static void Export(Document wordDoc, WordAddinBase addin, string exportSign, bool showDeletedPara,
            IDictionary<string, string> customValues = null, string xbrlFile="", string saveAsDefaultPath = "")
        {
            // A null document is ignored silently: nothing is saved and no dialog appears.
            if (wordDoc == null)
            {
                return;
            }

            //如果文档已经保存过，那Name属性不为空，此时判断文档是否保存
            //如果没有保存，那Name属性中得到的是文档名
            if (string.IsNullOrEmpty(saveAsDefaultPath))
            {
                // An empty or non-rooted FullName means the document was never saved to disk, so
                // there is no file to copy; the user must agree to save or the export stops.
                if (string.IsNullOrEmpty(wordDoc.FullName) || !Path.IsPathRooted(wordDoc.FullName))
                {
                    if (MessageBox.Show("该文档第一次保存，导出后启动了其它用户操作，可能会导致导出的文件与实际文档不匹配，请放弃操作退出。是否现在保存？", "提示", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    {
                        return;
                    }
                    wordDoc.Save();
                }
                else if (!wordDoc.Saved)
                {
                    // The file exists but has unsaved edits, which the disk copy would miss, so
                    // the user is asked to save first.
                    if (MessageBox.Show("文档尚未保存。", "提示", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    {
                        return;
                    }
                    wordDoc.Save();
                }
            }
            else
            {
                // A caller-supplied target path means a non-interactive run, so the document is
                // saved without asking.
                wordDoc.Save();
            }

            // The user sees each address that Uri.TryCreate rejects and may cancel; continuing
            // sets the flag that sends the temp copy through PreOpenXmlProcessor.
            var invalidHyperlinks = GetInvalidHyperlinks(wordDoc);
            var hasInvalidHyperlinks = false;
            if (invalidHyperlinks != null && invalidHyperlinks.Count > 0)
            {
                var str = string.Join(Environment.NewLine, invalidHyperlinks);
                if (MessageBox.Show($@"处理附注报告的无效超链接：
￿{str}
是否继续？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    return;
                }
                else
                {
                    hasInvalidHyperlinks = true;
                }
            }

            // In this overload the caller says whether deleted paragraphs are showing; the other
            // overload reads that state from the document.
            if (showDeletedPara)
            {
                //如果打开过显示删除段落功能，那么先还原为关闭状态，再保存，避免异常信息
                //正常情况下显示删除段落功能不应该保存在报表文档里。
                //用户应该另存为一份报表文档用来处理删除段落。
                ShowDeletedParaFunc.Update(wordDoc, false);
            }
            // Saving here puts the file on disk, which is what gets copied, into the state with
            // deleted paragraphs hidden.
            wordDoc.Save();

            //选择导出文件名
            string exportFile = "";
            if (string.IsNullOrEmpty(saveAsDefaultPath))
            {
                // A cancelled dialog returns null, which skips conversion but still runs the
                // restore and final save at the end.
                exportFile = SelectFileName(wordDoc);
            }
            else
            {
                exportFile = saveAsDefaultPath;
            }
            if (exportFile != null)
            {
                using (var sys = wordDoc.Application.System)
                {
                    var bisSuccess = false;
                    using (new ProcessTimer(LogHelperLocator.LogHelper, "导出PDF并上传"))
                    {
                        // Revision tracking is switched off for the export and restored in the
                        // finally block, even if conversion throws.
                        var isTrackingRevison = wordDoc.TrackRevisions;
                        try
                        {
                            //把操作结果转化为PDF并保存
                            sys.Cursor = WdCursorType.wdCursorWait;
                            // GetTempFileName creates an empty file; File.Copy in
                            // FillEmptyCCAndSaveCopy overwrites it with the document.
                            string tempFile = Path.GetTempFileName();
                            if (isTrackingRevison)
                            {
                                wordDoc.TrackRevisions = false;
                            }
                            FillEmptyCCAndSaveCopy(exportSign, wordDoc, tempFile, hasInvalidHyperlinks);
                            // When the caller passes a dictionary, it is changed in place and
                            // keeps the reserved keys added below.
                            if (customValues == null)
                            {
                                customValues = new Dictionary<string, string>();
                            }
                            // Keys prefixed "!__" are reserved. CovertWordDocToPDF stores each
                            // non-empty value under "/_" plus the key, e.g. "!__REPORT_ID" becomes
                            // "/_!__REPORT_ID".
                            customValues["!__N_TAG"] = "FNReportCenter";
                            var dc = DocumentContext.GetContext(wordDoc);
                            customValues["!__REPORT_ID"] = dc.ReportID;
                            // The XBRL text and report code are written only when the caller
                            // supplies non-blank XBRL.
                            if (!string.IsNullOrWhiteSpace(xbrlFile))
                            {
                                customValues["!__XBRL"] = xbrlFile;
                                customValues["!__REPORT_CODE"] = dc.ReportConfig.Code;
                            }
                            ConvertToPDF(tempFile, exportFile, customValues);
                            bisSuccess = true;
                        }
                        catch (System.Exception ex)
                        {
                            // Errors are logged and shown but not rethrown here; bisSuccess stays
                            // false and drives the reporting below.
                            LogHelperLocator.LogHelper.LogErrMsg(ex, $@"导出PDF时出错");
                            MessageBox.Show(
                                $@"导出PDF时出错，详细信息如下：{Environment.NewLine}{ex.Message}"
                                , "错误", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                        finally
                        {
                            if (isTrackingRevison)
                            {
                                wordDoc.TrackRevisions = isTrackingRevison;
                            }
                            sys.Cursor = WdCursorType.wdCursorNormal;
                        }
                    }

                    // Interactive runs report success in a dialog. Runs with a default path
                    // instead turn failure into an exception for the caller, after the error box
                    // was already shown, and that throw skips the restore and save below.
                    if (string.IsNullOrEmpty(saveAsDefaultPath))
                    {
                        //提示导出成功
                        if (bisSuccess)
                        {
                            MessageBox.Show("导出PDF成功。");
                        }
                    }
                    else
                    {
                        if (!bisSuccess)
                        {
                            throw new System.Exception();
                        }
                    }
                }
            }

            // Turns the deleted-paragraph display back on and saves, so the document ends in the
            // state it started in.
            if (showDeletedPara)
            {
                ShowDeletedParaFunc.Update(wordDoc, true);
            }
            wordDoc.Save();
        }

        /// <summary>
        /// 把Word转化为PDF。除了签名标志外，其它内容控件都使用默认值填充。
        /// </summary>
        public static void Export(Document wordDoc, string exportSign)
        {
            if (wordDoc == null)
            {
                return;
            }

            // If the PDF hotfix check fails, only the prompt dialog is shown and the export stops
            // before anything is saved.
            if (!PdfHotfixCheck.CheckPdfHotfix(wordDoc))
            {
                PdfHotfixPrompt f = new PdfHotfixPrompt();
                f.ShowDialog();

                return;
            }

            // Captured before any saving so the display can be switched off for the copy and
            // restored afterwards.
            var isShowDeleted = ShowDeletedParaFunc.IsShowingDeletedPara(wordDoc);
            //如果文档已经保存过，那Name属性不为空，此时判断文档是否保存
            //如果没有保存，那Name属性中得到的是文档名
            if (string.IsNullOrEmpty(wordDoc.FullName) || !Path.IsPathRooted(wordDoc.FullName))
            {
                // Same first-save rule as the other overload: an unrooted FullName leaves no file
                // to copy.
                if (MessageBox.Show("该文档第一次保存，导出后启动了其它用户操作，可能会导致导出的文件与实际文档不匹配，请放弃操作退出。是否现在保存？", "提示", MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }
                wordDoc.Save();
            }
            else if (!wordDoc.Saved)
            {
                // Unsaved edits would be missing from the disk copy, so the user must save to
                // continue.
                if (MessageBox.Show("文档尚未保存。", "提示", MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }
                wordDoc.Save();
            }
            // Rejected addresses are listed for confirmation; continuing makes the temp copy go
            // through PreOpenXmlProcessor.
            var invalidHyperlinks = GetInvalidHyperlinks(wordDoc);
            var hasInvalidHyperlinks = false;
            if (invalidHyperlinks != null && invalidHyperlinks.Count > 0)
            {
                var str = string.Join(Environment.NewLine, invalidHyperlinks);
                if (MessageBox.Show($@"处理附注报告的无效超链接：
￿{str}
是否继续？","提示", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    return;
                }
                else
                {
                    hasInvalidHyperlinks = true;
                }
            }

            if (isShowDeleted)
            {
                //如果打开过显示删除段落功能，那么先还原为关闭状态，再保存，避免异常信息
                //正常情况下显示删除段落功能不应该保存在报表文档里。
                //用户应该另存为一份报表文档用来处理删除段落。
                ShowDeletedParaFunc.Update(wordDoc, false);
            }
            // Persists the hidden-deleted-paragraph state so the copied file reflects it.
            wordDoc.Save();

            //选择导出文件名
            string exportFile = SelectFileName(wordDoc);
            // Null means the user cancelled the file dialog; the export is skipped but the display
            // state is still restored.
            if (exportFile != null)
            {
                using (var sys = wordDoc.Application.System)
                {
                    var bisSuccess = false;
                    using (new ProcessTimer(LogHelperLocator.LogHelper, "导出PDF并上传"))
                    {
                        var isTrackingRevison = wordDoc.TrackRevisions;
                        try
                        {
                            sys.Cursor = WdCursorType.wdCursorWait;
                            //把操作结果转化为PDF
                            string tempFile = Path.GetTempFileName();
                            if (isTrackingRevison)
                            {
                                wordDoc.TrackRevisions = false;
                            }
                            FillEmptyCCAndSaveCopy(exportSign, wordDoc, tempFile, hasInvalidHyperlinks);

                            var dc = DocumentContext.GetContext(wordDoc);
                            // A fresh dictionary per call, so no caller state is changed.
                            var customValues = new Dictionary<string, string>();
                            customValues["!__N_TAG"] = "FNReportCenter";
                            customValues["!__REPORT_ID"] = dc.ReportID;
                            // TryGetXbrl returns null on any failure, in which case the PDF gets
                            // neither the XBRL nor the report code keys.
                            string xbrlFile = TryGetXbrl(wordDoc);
                            if (!string.IsNullOrEmpty(xbrlFile))
                            {
                                customValues["!__XBRL"] = xbrlFile;
                                customValues["!__REPORT_CODE"] = dc.ReportConfig.Code;
                            }
                            ConvertToPDF(tempFile, exportFile, customValues);
                            bisSuccess = true;
                        }
                        catch (System.Exception ex)
                        {
                            LogHelperLocator.LogHelper.LogErrMsg(ex, $@"导出PDF时出错");
                            MessageBox.Show(
                                $@"导出PDF时出错，详细信息如下：{Environment.NewLine}{ex.Message}"
                                , "错误", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                        finally
                        {
                            if (isTrackingRevison)
                            {
                                wordDoc.TrackRevisions = isTrackingRevison;
                            }
                            sys.Cursor = WdCursorType.wdCursorNormal;
                        }
                    }

                    //提示导出成功
                    if (bisSuccess)
                    {
                        MessageBox.Show("导出PDF成功。");
                    }
                }
            }

            // Restores the deleted-paragraph display and saves, matching the state read at the
            // start.
            if (isShowDeleted)
            {
                ShowDeletedParaFunc.Update(wordDoc, true);
            }
            wordDoc.Save();
        }

        /// <summary>
        /// 尝试获取Xbrl文件
        /// </summary>
        /// <param name="wordDoc">Word文档</param>
        /// <returns>Xbrl内容，失败时为null</returns>
        private static string TryGetXbrl(Document wordDoc)
        {
            // The result is the XBRL instance serialized as an XML string, not a file path.
            string xbrlFile = null;
            try
            {
                // Builds the instance from the document, converts it to XML, then adds comments
                // from the document before serializing.
                var instance = XbrlUtils.ExportXbrlInstance(wordDoc, false, null);

                var xmlDoc = instance.ToXml();

                XbrlUtils.AddCommentsToXbrlInstance(xmlDoc, wordDoc);

                xbrlFile = xmlDoc.OuterXml;
            }
            catch (Exception)
            {
                //Xbrl转换错误不报错
            }

            // Stays null if any step above threw, since the exception is swallowed.
            return xbrlFile;
        }

        /// <summary>
        /// 获取非法超链接
        /// </summary>
        /// <returns>非法超链接的地址列表</returns>
        public static List<string> GetInvalidHyperlinks(Document wordDoc)
        {
            // Never returns null; a document whose addresses all parse yields an empty list.
            var invalidHyperlinks = new List<string>();
            foreach (Hyperlink hyperlink in wordDoc.Hyperlinks)
            {
                string address = hyperlink.Address;
                Uri destination;
                // RelativeOrAbsolute accepts relative forms too, so only addresses that parse as
                // neither kind are reported.
                bool isOk = Uri.TryCreate(address, UriKind.RelativeOrAbsolute, out destination);
                if (!isOk)
                {
                    invalidHyperlinks.Add(address);
                }
            }
            return invalidHyperlinks;
        }

        /// <summary>
        /// 填充空内容控件并把文档保存到Temp路径下
        /// </summary>
        private static void FillEmptyCCAndSaveCopy(string exportSign, Document wordDoc, string tempFile, bool hasInvalidHyperlinks)
        {
            // Copies the saved file on disk, so only saved content reaches the PDF; overwrite is
            // needed because the temp file already exists.
            File.Copy(wordDoc.FullName, tempFile, true);
            // The package is disposed before the file is reopened below as a
            // WordprocessingDocument, so the two handles never overlap.
            if (hasInvalidHyperlinks)
            {
                var preProcessor = new PreOpenXmlProcessor();
                using (Package package = Package.Open(tempFile))
                {
                    preProcessor.Process(package);
                }
            }
            using (var fs = new FileStream(tempFile, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.Read))
            {
                using (var doc = WordprocessingDocument.Open(fs, true))
                {
                    RemoveTemplateInfo(doc);
                    //删除所有绑定的xml节点
                    foreach (var element in doc.MainDocumentPart.RootElement.Descendants<DataBinding>().ToList())
                    {
                        // Removing data bindings detaches content controls from custom XML parts,
                        // so their current text stays as plain content in the copy.
                        element.Remove();
                    }

                    // ShowingPlaceholder sits in the control's properties, so its grandparent is
                    // the content control itself.
                    var ShowingPlaceholders = doc.MainDocumentPart.RootElement
                        .Descendants<ShowingPlaceholder>().ToList();
                    foreach (var si in ShowingPlaceholders)
                    {
                        var sdtElement = si.Parent.Parent as SdtElement;
                        // Controls whose properties contain Vanish (hidden text) are left as they
                        // are; all others lose the placeholder flag and get the sign text.
                        if (sdtElement.Elements<SdtProperties>().FirstOrDefault().Descendants<Vanish>().FirstOrDefault() == null)
                        {
                            si.Remove();

                            //用exportSign填充Sdt
                            var myText = sdtElement.Descendants<Text>().ToList();
                            if (myText.Count > 0)
                            {
                                // The first text node keeps exportSign, and its run properties are
                                // dropped so placeholder formatting goes. For example, placeholder
                                // text spread over three runs becomes one unformatted run holding
                                // exportSign.
                                var first = myText[0];
                                foreach (var prop in first.Parent.Elements<RunProperties>().ToList())
                                {
                                    prop.Remove();
                                }

                                first.Text = exportSign;
                                for (int i = 1; i < myText.Count; i++)
                                {
                                    // Removes the whole run of every later text node, not just the
                                    // text, so no empty styled runs remain.
                                    myText[i].Parent.Remove();
                                }
                            }
                        }
                    }

                    // Saved and closed before ConvertToPDF opens the same file in another Word
                    // instance.
                    doc.MainDocumentPart.Document.Save();
                    doc.Close();
                }
            }
        }

        /// <summary>
        /// 把文档模版属性去掉
        /// </summary>
        /// <param name="doc"></param>
        private static void RemoveTemplateInfo(WordprocessingDocument doc)
        {
            // 将Template属性清除掉
            var template = doc.ExtendedFilePropertiesPart.Properties.Elements<DocumentFormat.OpenXml.ExtendedProperties.Template>()
                .FirstOrDefault();
            // Clears the Template value from the extended file properties of the copy.
            if (template != null)
            {
                template.Remove();
            }

            // 删除外部链接的模版属性
            foreach (
                DocumentFormat.OpenXml.Packaging.ExternalRelationship er in
                    doc.MainDocumentPart.DocumentSettingsPart.ExternalRelationships)
            {
                // Deletes the first external relationship whose type ends with
                // "/attachedTemplate"; the loop stops there, so at most one is removed.
                if (er.RelationshipType
                    .EndsWith(
                        "/attachedTemplate"))
                {
                    doc.MainDocumentPart.DocumentSettingsPart.DeleteExternalRelationship(er);
                    break;
                }
            }

            // Also removes the attachedTemplate element from the settings part, so the settings no
            // longer name a template.
            var at = doc.MainDocumentPart.DocumentSettingsPart.Settings.Elements<AttachedTemplate>().FirstOrDefault();
            if (at != null)
            {
                at.Remove();
            }
        }



        /// <summary>
        /// 导出PDF
        /// </summary>
        /// <param name="wordFile">word文件的路经</param>
        /// <param name="exportFile">字段 导出的PDF文件路经</param>
        /// <param name="customValues">自定义属性</param>
        private static void ConvertToPDF(string wordFile, string exportFile, IDictionary<string, string> customValues)
        {
            // Conversion runs in a new Word instance, kept hidden with alerts off so no dialogs
            // block the export.
            WordProcess wordApp = null;
            List<COMAddIn> disableAddIn = new List<COMAddIn>();
            try
            {
                wordApp = new WordProcess();
                wordApp.Visible = false;
                wordApp.DisplayAlerts = WdAlertLevel.wdAlertsNone;

                // Disconnects this system's own COM add-ins, matched by ProgId, in the new
                // instance. Only the ones actually disconnected are recorded, and only those are
                // reconnected later.
                foreach (var item in wordApp.COMAddIns)
                {
                    //禁用本系统的插件
                    if (item.ProgId == AddInHost.ProgId || item.ProgId == FootNoteAddinHost.ProgId)
                    {
                        try
                        {
                            if (item.Connect)
                            {
                                item.Connect = false;
                                disableAddIn.Add(item);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Opened without conversion confirmation and read-only; the temp copy is never
                // written back.
                var doc = wordApp.Documents.Open(wordFile, false, true);
                try
                {
                    CovertWordDocToPDF(doc, exportFile, customValues);
                }
                finally
                {
                    // Closed without saving even when the export throws, so the instance can quit
                    // cleanly.
                    doc.Close(WdSaveOptions.wdDoNotSaveChanges);
                }
            }
            finally
            {
                // Reconnects the add-ins, then quits and disposes the instance. Errors here are
                // swallowed, so any exception from conversion is the one that reaches Export.
                if (wordApp != null)
                {
                    try
                    {
                        //重新启用插件
                        foreach (var item in disableAddIn)
                        {
                            try
                            {
                                item.Connect = true;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        wordApp.Quit();
                        wordApp.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 把Word文档另存为PDF格式
        /// </summary>
        /// <param name="wordDoc">Word文档</param>
        /// <param name="exportFilePath">目标文件</param>
        /// <param name="customValues">自定义属性</param>
        private static void CovertWordDocToPDF(Document wordDoc, string exportFilePath,
            IDictionary<string, string> customValues)
        {
            if (File.Exists(exportFilePath))
            {
                // A target file that already exists and is open elsewhere raises an exception,
                // which the calling Export catches and shows.
                if (WinAPI.IsFileOpened(exportFilePath))
                {
                    throw new Exception($@"文件{exportFilePath}被其它应用程序打开，请关闭后重试。");
                }
            }

            using (new ProcessTimer(LogHelperLocator.LogHelper, "另存为PDF"))
            {
                //自定义属性值不为空时另存为临时文件，然后再保存为带自定义属性的PDF文件。
                if (customValues != null && customValues.Count > 0)
                {
                    // Word exports to a temp PDF, and PdfSharp reopens it in modify mode to add
                    // the custom values before saving to the target. Both Export overloads always
                    // pass values, so they always take this path.
                    var tempFile = Path.GetTempFileName();
                    wordDoc.ExportAsFixedFormat(tempFile, WdExportFormat.wdExportFormatPDF);
                    using (var pdfDoc = PdfReader.Open(tempFile, PdfDocumentOpenMode.Modify))
                    {
                        foreach (var item in customValues)
                        {
                            // Empty values are skipped. Each stored value is the UTF-8 bytes of
                            // the text under the key "/_" plus the dictionary key.
                            if (!string.IsNullOrEmpty(item.Value))
                            {
                                pdfDoc.CustomValues["/_" + item.Key] = new PdfCustomValue(Encoding.UTF8.GetBytes(item.Value));
                            }
                        }

                        pdfDoc.Save(exportFilePath);
                    }
                }
                else
                {
                    // Without custom values, Word writes the PDF straight to the target path.
                    wordDoc.ExportAsFixedFormat(exportFilePath, WdExportFormat.wdExportFormatPDF);
                }
            }
        }

        /// <summary>
        /// 打开文件保存路径选择窗口
        /// </summary>
        /// <param name="wordDoc">Word文档</param>
        /// <returns>文件保存路径</returns>
        private static string SelectFileName(Document wordDoc)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.AddExtension = true;
            dialog.DefaultExt = "pdf";
            dialog.OverwritePrompt = true;
            dialog.CheckFileExists = false;
            dialog.OverwritePrompt = true;
            // Starts in the document's folder, with the default name from XbrlUtils when it
            // returns one.
            dialog.InitialDirectory = wordDoc.Path;

            //设置文件名
            string fileName = XbrlUtils.GetDefaultDocName(wordDoc);
            if (!string.IsNullOrEmpty(fileName))
            {
                dialog.FileName = fileName;
            }

            dialog.Filter = "PDF文件(*.PDF)|*.PDF";
            dialog.Title = "选择保存的文件";

            // Reopens the dialog while the chosen file is open in another program. The loop ends
            // with a usable path or with null when the user cancels.
            while (dialog.ShowDialog() == DialogResult.OK)
            {
                //检查文件是否正被其它应用程序使用
                if (File.Exists(dialog.FileName) && WinAPI.IsFileOpened(dialog.FileName))
                {
                    MessageBox.Show("指定文件正被其它应用程序使用，请关闭该应用程序后重试。", "WordAddin", MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
                else
                {
                    return dialog.FileName;
                }
            }

            return null;
        }
    }
}
