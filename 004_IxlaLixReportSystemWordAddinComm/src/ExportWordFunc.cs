/*
 * Makes an unformatted copy of a saved Word document by copying its file on disk and stripping
 * data bindings, report custom XML parts and content controls from the copy. Export first makes
 * sure the document is saved, asking the user if it is not, and then picks a target path. It
 * copies the file and runs an Open XML pass over the copy. If any content control survives, it
 * runs a second pass that drives a hidden Word instance. DocSavingDefaultNameFunc.IsSavingDoc
 * stays raised for the whole export, and the shared namespaces list decides which custom XML parts
 * count as the report system's own.
 */
using IxlaLix.ReportSystem.Common;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Log4cb;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Application = NetOffice.WordApi.Application;
using Document = NetOffice.WordApi.Document;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class ExportWordFunc
    {
        /// <summary>
        /// Schema namespace URIs that mark a custom XML part as belonging to the report system;
        /// DeleteCustomXmls removes a part only when one of its schema references carries one of
        /// these URIs.
        /// </summary>
        private static List<string> namespaces = new List<string> { XbrlCheck.SchemNamespace, XbrlRule.SchemNamespace, XbrlTemplate.SchemNamespace, XbrlMapping.SchemNamespace, CommentInfo.SchemNamespace };

        /// <summary>
        /// The copy is taken from the file on disk, not from the in-memory document, so unsaved
        /// work must be saved first and any answer but Yes aborts. A null or empty exportPath opens
        /// a save dialog, and showPrompt only controls the final success message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Export(Document document, string exportPath = null, bool showPrompt = true)
        {
            // A document that has no rooted path has never been written to disk, so there is no
            // file to copy until it is saved.
            if (string.IsNullOrEmpty(document.FullName) || !System.IO.Path.IsPathRooted(document.FullName))
            {
                var rslt = System.Windows.Forms.MessageBox.Show("当前Word文件未保存，\r\n是否保存并导出无格式化内容的Word文件？", "未保存的文档", MessageBoxButtons.YesNo);
                if (rslt != System.Windows.Forms.DialogResult.Yes)
                    return;

                document.Save();
            }
            else if (!document.Saved)
            {
                var rslt = System.Windows.Forms.MessageBox.Show("当前Word文件有未保存的修改，\r\n是否保存并导出无格式化内容的Word文件？", "有未保存的修改", MessageBoxButtons.YesNo);
                if (rslt != System.Windows.Forms.DialogResult.Yes)
                    return;
                document.Save();
            }

            // Read after any Save so that the path compared below is the saved one.
            var docFile = document.FullName;
            var exportFile = exportPath;
            if (string.IsNullOrEmpty(exportFile))
                exportFile = SelectExportWordFileName(document);
            if (string.IsNullOrEmpty(exportFile))
                return;

            // Exporting onto the source path is refused because the stripping passes would then
            // rewrite the user's own document.
            if (exportFile == docFile)
            {
                System.Windows.Forms.MessageBox.Show("导出文件路径与当前文件路径不能相同!");
                return;
            }

            // Raised for the whole export and lowered in finally, so it is cleared even when a
            // step throws or returns early.
            DocSavingDefaultNameFunc.IsSavingDoc = true;
            bool showingHiddenPara = false;
            bool allCCDeleted;

            using (var sys = document.Application.System)
            {
                try
                {
                    using (new ProcessTimer(LogHelperLocator.LogHelper, "ExportWordFile"))
                    {
                        sys.Cursor = WdCursorType.wdCursorWait;
                        document.Application.ScreenUpdating = false;

                        // Captured from the source document so that the Word-API pass can apply
                        // the same setting to the copy; any failure leaves it false.
                        try
                        {
                            showingHiddenPara = ShowDeletedParaFunc.IsShowingDeletedPara(document);
                        }
                        catch { }

                        // SaveCopy has already shown and logged the error, so this returns
                        // silently, and finally still restores the flag, screen updating and
                        // cursor.
                        if (!SaveCopy(document, exportFile))
                            return;

                        using (new ProcessTimer(LogHelperLocator.LogHelper, "ClearCCs_OpenXml"))
                        {
                            ClearCCsAndCustomXmls_OpenXml(exportFile, out allCCDeleted);
                        }
                        // The Open XML pass reports false both when some control survived and when
                        // it threw, so either case sends the same file to the slower Word
                        // automation pass.
                        if (!allCCDeleted)
                        {
                            using (new ProcessTimer(LogHelperLocator.LogHelper, "ClearCCsAndCustomXmls_WordAPI"))
                            {
                                allCCDeleted = ClearCCsAndCustomXmls_WordAPI(exportFile, showingHiddenPara);
                            }
                        }
                    }

                    // When the fallback also fails, its own error box has already been shown, so
                    // no success message follows.
                    if (allCCDeleted && showPrompt)
                    {
                        System.Windows.Forms.MessageBox.Show("导出的Word文件已保存");
                    }
                    return;
                }
                finally
                {
                    DocSavingDefaultNameFunc.IsSavingDoc = false;
                    document.Application.ScreenUpdating = true;
                    sys.Cursor = WdCursorType.wdCursorNormal;
                }
            }
        }

        /// <summary>
        /// Copies the saved file byte for byte and overwrites any existing target; on failure it
        /// shows an error, logs it and returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SaveCopy(Document doc, string fileName)
        {
            try
            {
                File.Copy(doc.FullName, fileName, true);
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show($"另存为出错: {ex.Message}\r\n文件不能保存", "", MessageBoxButtons.OK, MessageBoxIcon.Error);

                LogHelperLocator.LogHelper.LogErrMsg(ex);
                return false;
            }
        }

        /// <summary>
        /// Edits the package directly while still letting other processes read the file. Any
        /// exception is logged at debug level and reported as allCCDeleted = false, which makes
        /// Export fall back to Word automation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearCCsAndCustomXmls_OpenXml(string file, out bool allCCDeleted)
        {
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
            {
                try
                {
                    using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(fs, true))
                    {
                        // Bindings go first so that no data binding is left pointing at a custom
                        // XML part that DeleteCustomXmls then removes.
                        DeleteBindings(wordDoc);
                        DeleteCustomXmls(wordDoc);
                        DeleteContentControls(wordDoc, out allCCDeleted);
                        wordDoc.Save();
                        wordDoc.MainDocumentPart.Document.Save();
                        wordDoc.Close();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    allCCDeleted = false;
                    LogHelperLocator.LogHelper.LogDebugMsg(ex, "LibOpenXmlException:");
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DeleteBindings(WordprocessingDocument doc)
        {
            var bds = doc.MainDocumentPart.RootElement.Descendants<DataBinding>().ToList();
            foreach (DataBinding db in bds) { db.Remove(); }
        }

        /// <summary>
        /// Strips controls from the body and from each header and footer part, saving each header
        /// and footer. allCCDeleted is true only when none of these parts still holds an SdtElement
        /// afterwards. Once one leftover is found, the later checks are skipped, but stripping
        /// still runs on every part.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DeleteContentControls(WordprocessingDocument doc, out bool allCCDeleted)
        {
            DeleteContentControls(doc.MainDocumentPart.Document.Body);
            bool hasAny = false;
            hasAny = HasAnyContentControls(doc.MainDocumentPart.Document.Body);
            foreach (var headerPart in doc.MainDocumentPart.HeaderParts)
            {
                DeleteContentControls(headerPart.Header);
                headerPart.Header.Save();
                if (!hasAny)
                {
                    hasAny = hasAny || HasAnyContentControls(headerPart.Header);
                }
            }
            foreach (var footerPart in doc.MainDocumentPart.FooterParts)
            {
                DeleteContentControls(footerPart.Footer);
                footerPart.Footer.Save();
                if (!hasAny)
                {
                    hasAny = hasAny || HasAnyContentControls(footerPart.Footer);
                }
            }

            allCCDeleted = !hasAny;
        }

        /// <summary>
        /// Each supported control is unwrapped by cloning its content children next to it. Nested
        /// controls inside those children therefore reappear as fresh copies in the live tree, and
        /// the outer while loop runs another pass until none of the four content kinds remains.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DeleteContentControls(DocumentFormat.OpenXml.OpenXmlElement openXmlEle)
        {
            while (
               openXmlEle.Descendants<SdtContentRun>().Any()
               || openXmlEle.Descendants<SdtContentBlock>().Any()
               || openXmlEle.Descendants<SdtCell>().Any()
               || openXmlEle.Descendants<SdtRow>().Any()
               )
            {
                foreach (SdtElement sdt in openXmlEle.Descendants<SdtElement>().ToList())
                {
                    // A control whose properties contain a Vanish (hidden) mark is removed
                    // together with its content instead of being unwrapped.
                    if (sdt.Elements<SdtProperties>().FirstOrDefault().Descendants<Vanish>().FirstOrDefault() != null)
                        sdt.Remove();
                    else if (sdt is SdtRun)
                    {
                        // Children are inserted after the control from last to first so that they
                        // keep their order: for A, B, C, inserting C, then B, then A gives sdt, A,
                        // B, C, and then sdt is removed.
                        var children = sdt.Elements<SdtContentRun>().FirstOrDefault().Elements().ToList();
                        for (int i = children.Count - 1; i >= 0; i--)
                        {
                            var child = children[i].CloneNode(true);
                            sdt.Parent.InsertAfter(child, sdt);
                        }
                        sdt.Remove();
                    }
                    else if (sdt is SdtBlock)
                    {
                        var children = sdt.Elements<SdtContentBlock>().FirstOrDefault().Elements().ToList();
                        for (int i = children.Count - 1; i >= 0; i--)
                        {
                            var child = children[i].CloneNode(true);
                            sdt.Parent.InsertAfter(child, sdt);
                        }
                        sdt.Remove();
                    }
                    else if (sdt is DocumentFormat.OpenXml.Wordprocessing.SdtCell)
                    {
                        var children = sdt.Elements<SdtContentCell>().FirstOrDefault().Elements().ToList();
                        for (int i = children.Count - 1; i >= 0; i--)
                        {
                            var child = children[i].CloneNode(true);
                            sdt.Parent.InsertAfter(child, sdt);
                        }
                        sdt.Remove();
                    }
                    else if (sdt is DocumentFormat.OpenXml.Wordprocessing.SdtRow)
                    {
                        var children = sdt.Elements<SdtContentRow>().FirstOrDefault().Elements().ToList();
                        for (int i = children.Count - 1; i >= 0; i--)
                        {
                            var child = children[i].CloneNode(true);
                            sdt.Parent.InsertAfter(child, sdt);
                        }
                        sdt.Remove();
                    }
                    else
                    {
                        // Any other SdtElement type is left in place and only logged.
                        LogHelperLocator.LogHelper.LogDebugMsg("未能业务支持SdtElement类型: ", sdt.GetType().FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Tests any SdtElement, which is broader than the four content kinds the deletion loop
        /// checks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasAnyContentControls(DocumentFormat.OpenXml.OpenXmlElement openXmlEle)
        {
            return openXmlEle.Descendants<SdtElement>().Any();
        }

        /// <summary>
        /// Takes a snapshot of the parts with ToList, because deleting parts while enumerating the
        /// live collection would change it. A part is deleted when any schema reference has a "uri"
        /// attribute listed in namespaces; all other parts are kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DeleteCustomXmls(WordprocessingDocument doc)
        {
            foreach (var customXmlPart in doc.MainDocumentPart.CustomXmlParts.ToList())
            {
                bool isOurCustomXml = false;
                foreach (var element in customXmlPart.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                {
                    if (element.HasAttributes)
                    {
                        foreach (var attr in element.GetAttributes())
                        {
                            if (attr.LocalName == "uri" && namespaces.Contains(attr.Value))
                            {
                                isOurCustomXml = true;
                                break;
                            }
                        }
                    }
                }
                if (isOurCustomXml)
                {
                    doc.MainDocumentPart.DeletePart(customXmlPart);
                }
            }
        }

        /// <summary>
        /// Opens the exported copy in a separate, invisible Word instance, deletes its content
        /// controls and document variables, and saves and closes it. It returns true only if every
        /// step succeeds. Any exception is logged, shown to the user and turned into false, and
        /// finally quits that instance in either case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ClearCCsAndCustomXmls_WordAPI(string file, bool showingHiddenPara)
        {
            Application app = null;
            List<COMAddIn> disconnectedAddins = new List<COMAddIn>();

            try
            {
                app = new Application();
                app.Visible = false;

                // Two add-ins identified by ProgId are disconnected in this instance, and only
                // those that were connected are recorded, so finally reconnects exactly those.
                foreach (var addin in app.COMAddIns)
                {
                    if (addin.ProgId == "PerpetuumSoft.ReportManager" || addin.ProgId == "reporter_designer.connect")
                    {
                        try
                        {
                            if (addin.Connect)
                            {
                                addin.Connect = false;
                                disconnectedAddins.Add(addin);
                            }
                        }
                        catch { }
                    }
                }

                var doc = app.Documents.Open(file);

                // Applies the source document's deleted-paragraph display setting to the copy
                // before its controls are deleted.
                if (showingHiddenPara)
                {
                    ShowDeletedParaFunc.Update(doc, true);
                }

                var ccs = WordHelper.GetAllContentControls(doc);
                WordHelper.DeleteContentControls(ccs, doc); //删除内容控件

                // Each SaveToWord call writes a newly constructed object into the copy before the
                // variables are cleared.
                new XbrlMapping().SaveToWord(doc);
                new XbrlRule().SaveToWord(doc);
                new XbrlCheck().SaveToWord(doc);
                ClearDocumentVariables(doc);

                doc.Save();
                doc.Close(true);
                return true;

            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex, "Clear CC");
                System.Windows.Forms.MessageBox.Show("Error saving contents for CustomXMLPart\nContinue without clearing CustomXMLParts!");
                return false;
            }
            finally
            {
                // Reconnection, Quit and Dispose each swallow their own errors, so cleanup never
                // replaces the method's return value.
                try
                {
                    if (app != null)
                    {
                        foreach (var addin in disconnectedAddins)
                        {
                            try
                            {
                                addin.Connect = true;
                            }
                            catch { }
                        }
                        app.Quit();
                        app.Dispose();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Word collections are 1-based, and deleting shifts later entries down, so the loop runs
        /// from Count down to 1. Variables named CommentXmlText and XbrlMet are kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ClearDocumentVariables(Document document)
        {
            for (int i = document.Variables.Count; i >= 1; i--)
            {
                Variable var = document.Variables[i];
                if (var.Name != "CommentXmlText" && var.Name != "XbrlMet")
                    var.Delete();
            }
        }

        /// <summary>
        /// Returns the chosen path, or null if the dialog is cancelled. A file that exists and is
        /// currently open triggers a warning, and the dialog is shown again with the same settings.
        /// The suggested name comes from XbrlUtils.GetDefaultDocName with ".docx" appended.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string SelectExportWordFileName(Document wordDoc)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.AddExtension = true;
            dlg.DefaultExt = ".docx";
            dlg.OverwritePrompt = true;
            dlg.CheckFileExists = false;
            dlg.OverwritePrompt = true;
            dlg.InitialDirectory = wordDoc.Path;
            dlg.Title = "选择输出文件";
            dlg.Filter = "(*.doc)|*.docx;*.doc";
            var name = XbrlUtils.GetDefaultDocName(wordDoc);
            if (!string.IsNullOrEmpty(name))
                dlg.FileName = $"{name}.docx";

            while (true)
            {
                var rslt = dlg.ShowDialog();
                if (rslt != System.Windows.Forms.DialogResult.OK)
                {
                    break;
                }

                var newFile = dlg.FileName;
                if (!File.Exists(newFile) || !IxlaLix.ReportSystem.Common.WinAPI.IsFileOpened(newFile))
                {
                    return newFile;
                }
                System.Windows.Forms.MessageBox.Show("该文件已打开，请先关闭该文件，再尝试保存。", "文件已打开", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }

            // Reached only when the dialog closes with anything other than OK.
            return null;
        }
    }
}
