/*
 * Exports a copy of a saved Word document with its content controls, data bindings and selected
 * custom XML parts stripped out. Export makes sure the source is saved, takes or asks for a target
 * path, and copies the file on disk byte for byte. It then cleans the copy with the Open XML SDK.
 * If that pass throws, or any content control is left in the body, headers or footers, it falls
 * back to opening the copy in a separate hidden Word instance and cleaning it through the object
 * model. The calling Word application shows a wait cursor with screen updating off for the whole
 * run, and a finally block restores both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using PRILATO.Common.WordAddin;
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PRILATO.Common.Utils;
using Document = NetOffice.WordApi.Document;
namespace IxlaLix.ReportSystem.WordAddinCommon
{
    class ExportWordFunc
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Export(Document document, string exportPath = null, bool showPrompt = true)
        {
            // A document that has never been saved has no rooted FullName, so there is no file on
            // disk for SaveCopy to copy; unless the user agrees to save, the export stops here.
            if (String.IsNullOrEmpty(document.FullName) || !System.IO.Path.IsPathRooted(document.FullName))
            {
                DialogResult result = MessageBox.Show("文档尚未被保存，\n是否先保存文档？", "拆分", MessageBoxButtons.YesNo);
                if (result != DialogResult.Yes) return;

                document.Save();
            }
            else if (!document.Saved)
            {
                // A saved file with unsaved edits would be copied without those edits, so the same
                // save prompt is shown.
                DialogResult result = MessageBox.Show("文档尚未被保存，是否先保存文档？", "拆分", MessageBoxButtons.YesNo);
                if (result != DialogResult.Yes) return;

                document.Save();
            }


            // Read after any save, so the comparison below and SaveCopy use the file's current
            // path.
            string currDocFileName = document.FullName;

            //选择保存文件名
            string selExportFileName = exportPath;
            // An explicit exportPath skips the dialog; a null result from the dialog means the
            // user cancelled and the export ends.
            if ((String.IsNullOrEmpty(selExportFileName))) selExportFileName = SelectExportWordFileName(document);
            if (string.IsNullOrEmpty(selExportFileName)) return;
            // Writing the cleaned result over the source would destroy the original, so a target
            // path identical to the source path is refused.
            if (selExportFileName == currDocFileName)
            {
                MessageBox.Show("不能保存到同一个文件");
                return;
            }

            // Records whether the source currently shows deleted paragraphs, so the Word API
            // fallback can put the copy into the same state before deleting controls; it stays
            // false if the check throws.
            bool showingHiddenPara = false;
            // Becomes true only when one of the two cleaning passes reports success.
            bool exported;

            using (NetOffice.WordApi.System wordSystem = document.Application.System)
            {
                try
                {
                    using (new ProcessTimer(Logger.LogHelper, "导出WORD"))
                    {
                        wordSystem.Cursor = WdCursorType.wdCursorWait;
                        // Screen updating is restored in the finally block even when the return
                        // after a failed copy leaves early.
                        document.Application.ScreenUpdating = false;

                        try { showingHiddenPara = ShowDeletedParaFunc.IsShowingDeletedPara(document); }
                        catch { }

                        // On a failed copy the user has already seen the error; returning still
                        // runs the finally block.
                        if (!SaveCopy(document, selExportFileName)) return;

                        // The Open XML pass edits the copied file in place and sets exported to
                        // false if any content control remains or the package handling threw.
                        using (new ProcessTimer(Logger.LogHelper, "OpenXML删除CC和CustomXml"))
                            ClearCCsAndCustomXmls_OpenXml(selExportFileName, out exported);
                        if (!exported)
                            using (new ProcessTimer(Logger.LogHelper, "WordAPI删除CC和CustomXml"))
                                exported = ClearCCsAndCustomXmls_WordAPI(selExportFileName, showingHiddenPara);
                    }

                    // Explorer is opened on the exported file only after a successful pass and
                    // only when showPrompt is true.
                    if (exported && showPrompt)
                        ApplicationHelper.TryOpenExplorerAndSelectFile(selExportFileName);
                }
                finally
                {
                    document.Application.ScreenUpdating = true;
                    wordSystem.Cursor = WdCursorType.wdCursorNormal;
                }
            }
        }

        //备份文件
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool SaveCopy(Document doc, string fileName)
        {
            try
            {
                // Overwrites an existing target and copies the file as stored on disk, not Word's
                // in-memory state, which is why Export asks for a save first.
                File.Copy(doc.FullName, fileName, true);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("保存出错:\n{0}", ex.Message), "保存出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.LogHelper.LogErrMsg(ex);
                return false;
            }
        }

        /// <summary>
        /// Opens the copy with FileShare.Read, so other processes may read it but not write while
        /// it is edited. Bindings go first so none is left pointing at a custom XML part that
        /// DeleteCustomXmls removes, and content controls go last so the out flag reflects what
        /// survives. Exceptions raised inside the package handling are logged and reported as not
        /// all deleted, which makes Export fall back to the Word API.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ClearCCsAndCustomXmls_OpenXml(string file, out bool allCCDeleted)
        {
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                try
                {
                    using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(fs, true))
                    {
                        DeleteBindings(wordDoc);
                        DeleteCustomXmls(wordDoc);
                        DeleteContentControls(wordDoc, out allCCDeleted);

                        // Flushes the package and saves the main part before closing, so the edits
                        // reach the file stream.
                        wordDoc.Package.Flush();
                        wordDoc.MainDocumentPart.Document.Save();
                        wordDoc.Close();
                    }
                }
                catch (Exception ex)
                {
                    allCCDeleted = false;
                    Logger.LogHelper.LogDebugMsg(ex, "OpenXml 添加目录错误");
                }
        }

        /// <summary>
        /// Searches the main document part's root element only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DeleteBindings(WordprocessingDocument doc)
        {
            IEnumerable<DataBinding> bindingElements = doc.MainDocumentPart.RootElement.Descendants<DataBinding>();
            foreach (DataBinding element in bindingElements)
                element.Remove();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void DeleteContentControls(WordprocessingDocument doc, out bool allCCDeleted)
        {
            // Handles the body, then every header and footer part, saving each header or footer
            // back to its part after its controls are unwrapped. hasAnyCC is set once any
            // remaining SdtElement is found and later parts are not checked again. Example: the
            // body is clean and the first header still holds one control, so hasAnyCC becomes true
            // and allCCDeleted false.
            DeleteContentControls(doc.MainDocumentPart.Document.Body);

            bool hasAnyCC = false;
            hasAnyCC = HasAnyContentControls(doc.MainDocumentPart.Document.Body);

            //页眉页脚
            foreach (HeaderPart hp in doc.MainDocumentPart.HeaderParts)
            {
                DeleteContentControls(hp.Header);
                hp.Header.Save();

                if (!hasAnyCC)
                    hasAnyCC = hasAnyCC || HasAnyContentControls(hp.Header);
            }

            foreach (FooterPart fp in doc.MainDocumentPart.FooterParts)
            {
                DeleteContentControls(fp.Footer);
                fp.Footer.Save();

                if (!hasAnyCC)
                    hasAnyCC = hasAnyCC || HasAnyContentControls(fp.Footer);
            }

            allCCDeleted = !hasAnyCC;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DeleteContentControls(OpenXmlElement openXmlEle)
        {
            // Repeats passes until none of the four content kinds remains. Unwrapping an outer
            // control inserts clones of its children, including any nested control, while the
            // nested original captured in the list is left in the detached subtree; its clone in
            // the document is handled on the next pass.
            while (true)
            {
                if (!openXmlEle.Descendants<SdtContentRun>().Any() &&
                        !openXmlEle.Descendants<SdtContentBlock>().Any() &&
                        !openXmlEle.Descendants<SdtCell>().Any() &&
                        !openXmlEle.Descendants<SdtRow>().Any())
                    break;

                // The snapshot lets the loop insert and remove siblings without disturbing its own
                // enumeration.
                List<SdtElement> sdtEles = openXmlEle.Descendants<SdtElement>().ToList();
                foreach (SdtElement sdtEle in sdtEles)
                {
                    SdtProperties props = sdtEle.Elements<SdtProperties>().FirstOrDefault();

                    // A control whose properties carry a Vanish mark is hidden text, so it is
                    // dropped together with its content rather than unwrapped.
                    bool hiddenCC = props.Descendants<Vanish>().FirstOrDefault() != null;
                    if (hiddenCC)
                    {
                        sdtEle.Remove();
                    }
                    else if (sdtEle is SdtRun)
                    {
                        SdtContentRun sdtContentEle = sdtEle.Elements<SdtContentRun>().FirstOrDefault();
                        List<OpenXmlElement> list = sdtContentEle.Elements().ToList();
                        // Each clone goes directly after the control, so walking the children
                        // backwards keeps their order: for children A, B, C, inserting C, then B,
                        // then A gives control, A, B, C before the control is removed.
                        for (int i = list.Count - 1; i >= 0; i--)
                        {
                            OpenXmlElement cloned = list[i].CloneNode(true);
                            sdtEle.Parent.InsertAfter(cloned, sdtEle);
                        }
                        sdtEle.Remove();
                    }
                    else if (sdtEle is SdtBlock)
                    {
                        SdtContentBlock sdtContentEle = sdtEle.Elements<SdtContentBlock>().FirstOrDefault();
                        List<OpenXmlElement> list = sdtContentEle.Elements().ToList();
                        for (int i = list.Count - 1; i >= 0; i--)
                        {
                            OpenXmlElement cloned = list[i].CloneNode(true);
                            sdtEle.Parent.InsertAfter(cloned, sdtEle);
                        }
                        sdtEle.Remove();
                    }
                    else if (sdtEle is SdtCell)
                    {
                        SdtContentCell sdtContentEle = sdtEle.Elements<SdtContentCell>().FirstOrDefault();
                        List<OpenXmlElement> list = sdtContentEle.Elements().ToList();
                        for (int i = list.Count - 1; i >= 0; i--)
                        {
                            OpenXmlElement cloned = list[i].CloneNode(true);
                            sdtEle.Parent.InsertAfter(cloned, sdtEle);
                        }
                        sdtEle.Remove();
                    }

                    else if (sdtEle is SdtRow)
                    {
                        SdtContentRow sdtContentEle = sdtEle.Elements<SdtContentRow>().FirstOrDefault();
                        List<OpenXmlElement> list = sdtContentEle.Elements().ToList();
                        for (int i = list.Count - 1; i >= 0; i--)
                        {
                            OpenXmlElement cloned = list[i].CloneNode(true);
                            sdtEle.Parent.InsertAfter(cloned, sdtEle);
                        }
                        sdtEle.Remove();
                    }
                    else
                        Logger.LogHelper.LogDebugMsg("Unknown Type {0}", sdtEle.GetType().FullName);      

                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool HasAnyContentControls(OpenXmlElement openXmlEle)
        {
            // Counts every SdtElement, not only the four kinds that the unwrapping loop looks for.
            return openXmlEle.Descendants<SdtElement>().Any();
        }

        /// <summary>
        /// Schema URIs of the XBRL check, rule, template, mapping and comment types; a custom XML
        /// part that references any of them is removed, and all other parts are kept.
        /// </summary>
        private static List<string> namespaces = new List<string>() { XbrlCheck.SchemNamespace, XbrlRule.SchemNamespace, XbrlTemplate.SchemNamespace, XbrlMapping.SchemNamespace, CommentInfo.SchemNamespace };
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DeleteCustomXmls(WordprocessingDocument doc)
        {
            // Copied to a list because parts are deleted from the collection while it is walked.
            List<CustomXmlPart> parts = doc.MainDocumentPart.CustomXmlParts.ToList();
            foreach (CustomXmlPart part in parts)
            {
                bool needDelete = false;
                foreach (var ss in part.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                {
                    if (ss.HasAttributes)
                    {
                        foreach (var attribute in ss.GetAttributes())
                        {
                            // A part matches when one of its schema references has an attribute
                            // named uri whose value is in the list; break leaves only the
                            // attribute loop, but needDelete stays true.
                            if (attribute.LocalName == "uri" && namespaces.Contains(attribute.Value))
                            {
                                needDelete = true;
                                break;
                            }
                        }
                    }

                }

                if (needDelete)
                {
                    doc.MainDocumentPart.DeletePart(part);
                }
            }
        }

        /// <summary>
        /// Starts a separate hidden Word instance and disconnects the two add-ins matched by ProgId
        /// if they are connected, remembering them so the finally block can reconnect them. It then
        /// opens the copy, mirrors the deleted-paragraph display state, deletes all content
        /// controls, calls SaveToWord on new XbrlMapping, XbrlRule and XbrlCheck objects, clears
        /// document variables and saves. Any failure is logged, shown to the user and returned as
        /// false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool ClearCCsAndCustomXmls_WordAPI(string file, bool showingHiddenPara)
        {
            NetOffice.WordApi.Application wordApp = null;
            List<COMAddIn> disabledAddIns = new List<COMAddIn>();

            try
            {
                wordApp = new NetOffice.WordApi.Application();
                wordApp.Visible = false;

                foreach (COMAddIn addin in wordApp.COMAddIns)
                {
                    if (addin.ProgId == "0AC71C65.WordAddInX" || addin.ProgId == "7E8D3AD8.WordAddInXTest")
                    {
                        //disable the addin(s)
                        try
                        {
                            if (addin.Connect)
                            {
                                addin.Connect = false;
                                disabledAddIns.Add(addin);
                            }
                        }
                        catch { }
                    }
                }

                Document doc = wordApp.Documents.Open(file);

                if (showingHiddenPara)
                    ShowDeletedParaFunc.Update(doc, true);

                List<ContentControl> ccs = WordHelper.GetAllContentControls(doc);

                WordHelper0.DeleteContentControls(ccs, doc);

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
                Logger.LogHelper.LogErrMsg(ex, "发生内部错误");
                MessageBox.Show("发生内部错误");
                return false;
            }
            finally
            {
                //恢复加载项状态，并退出WORD宏应用程序
                if (wordApp != null)
                {
                    // Reconnects each disconnected add-in before quitting the instance; errors
                    // here are swallowed so cleanup cannot replace the result already returned.
                    try
                    {
                        foreach (COMAddIn addin in disabledAddIns)
                        {
                            try { addin.Connect = true; }
                            catch { }
                        }

                        wordApp.Quit();
                        wordApp.Dispose();
                    }
                    catch { }

                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ClearDocumentVariables(Document document)
        {
            // Snapshots the collection before deleting from it; variables named REVIEW_NUMBERING
            // and ReviewVariable2 are kept and all others are removed.
            foreach (Variable var in document.Variables.Cast<Variable>().ToList())
            {
                if (var.Name != "REVIEW_NUMBERING" && var.Name != "ReviewVariable2")
                    var.Delete();
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string SelectExportWordFileName(Document wordDoc)
        {
            // The suggested name is "Temp_" plus the source name without its extension, so
            // "Report.docx" gives "Temp_Report", and the doc extension is added when the user
            // types none. The dialog reopens while the chosen existing file is open elsewhere;
            // Cancel returns null.
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.AddExtension = true;
            dlg.DefaultExt = "doc";
            dlg.OverwritePrompt = true;
            dlg.CheckFileExists = false;
            dlg.OverwritePrompt = true;
            dlg.InitialDirectory = wordDoc.Path;
            dlg.Title = "导出扣除标签后的WORD";
            dlg.Filter = "Word文档|*.doc;*.docx";
            string selExportFileName = Path.GetFileNameWithoutExtension(wordDoc.Name);
            if (!string.IsNullOrEmpty(selExportFileName))
                dlg.FileName = string.Format("Temp_{0}", selExportFileName);

            while (true)
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    string file = dlg.FileName;
                    if (File.Exists(file) && WinAPI.IsFileOpened(file))
                    {
                        MessageBox.Show("该文件无法写入，因为它正在被另一个应用程序使用。请关闭正在使用此文件的所有应用程序，然后再尝试访问它。", "该文件正在使用中", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        continue;
                    }

                    return file;
                }

                return null;
            }



        }


    }
}
