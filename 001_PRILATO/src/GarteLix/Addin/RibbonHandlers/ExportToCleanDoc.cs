/*
 * Exports a copy of a report as a plain Word document with the product's data links removed. The
 * ribbon handler makes sure the open document is saved, asks for a target path, and copies the
 * file on disk to that path. The copy is then cleaned with the Open XML SDK: data bindings, the
 * product's custom XML parts and content controls are removed, and each control's content is kept
 * in its place. If that pass throws or reports leftover controls, a hidden Word instance opens the
 * copy and removes them through automation instead. DocSavingHandler.IsSavingDoc is set for the
 * whole export and cleared in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PRILATO.Common.Utils;
using static PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using ExportWordFunc = IxlaLix.ReportSystem.WordAddinCommon.ExportWordFunc;
using DocumentContext = IxlaLix.ReportSystem.WordAddinCommon.DocumentContext;
using Document = NetOffice.WordApi.Document;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// 报告二次加工和EFT用
    /// </summary>
    class ExportToCleanDoc : RibbonHandlerBase
    {
        /// <summary>
        /// Schema URIs that mark a custom XML part as the product's own: the report's XbrlInfo, checkbox
        /// states and format settings (CustomFormatSettings' part) among them.
        /// </summary>
        private static List<string> namespaces = new List<string> { 
            "http://www.prilato.com.cn/xbrl/data", 
            "http://www.prilato.com.cn/WordReport/branches",
            PRILATO.Common.XbrlInfo.NAMESPACE,
            CheckBoxStatus.SchemNamespace,
            "CustomFormatSettings" };
        /// <summary>
        /// The export is offered on the single ribbon control with this id.
        /// </summary>
        public override string[] RibbonIds {
            get {
                return new[] { "报告编辑-Word" };
            }
        }

        public override Bitmap GetImage(IRibbonControl control) {
            return ResourceHelper.TryGetImage("output-doc.png");
        } 

        /// <summary>
        /// Reports go through this class's own Export; any other document is handed to the shared
        /// ExportWordFunc.Export with no preset path and the prompt shown.
        /// </summary>
        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            using (var doc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control)) {
                if (doc == null) return;

                var info = DocumentInfo.Get(doc);
                if (info.IsReport) {
                    Export(doc);
                }
                else {
                    IxlaLix.ReportSystem.WordAddinCommon.ExportWordFunc.Export(doc, null, true);
                }
            }
        }

        /// <summary>
        /// The button is enabled when either DocumentInfo or the shared DocumentContext marks the
        /// document as a report, so both kinds reach OnRibbonAction.
        /// </summary>
        public override bool GetEnabled(IRibbonControl control) {
            using (var doc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control)) {
                if (doc == null) return false;

                var info = DocumentInfo.Get(doc);
                if (info.IsReport) {
                    return true;
                }

                var context = DocumentContext.GetContext(doc);
                return context.IsReport;
            }
        }

        /// <summary>
        /// The export works on the file on disk, not on the in-memory document, so a document that
        /// was never saved or has unsaved edits must be saved first; if the user declines either
        /// prompt, nothing is exported.
        /// </summary>
        public static void Export(Document document, string exportPath = null, bool showPrompt = true)
        {
            if (string.IsNullOrEmpty(document.FullName) || !Path.IsPathRooted(document.FullName))
            {
                var result = MessageBoxHelper.Show("当前文档尚未保存，不能导出，需要先保存文档么？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result != DialogResult.Yes)
                {
                    return;
                }

                document.Save();
            } else if (!document.Saved) {
                // 检测到当前文档修改尚未保存，强烈建议保存
                var result = MessageBoxHelper.Show("检测到当前文档修改尚未保存，是否执行保存？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result != DialogResult.Yes)
                {
                    return;
                }

                document.Save();
            }

            // Read after any Save above, so it holds the path the document actually lives at.
            var wordName = document.FullName;

            // A caller-supplied exportPath skips the save dialog; a null or empty result from the
            // dialog means the user cancelled.
            var exportPath1 = exportPath;
            if(string.IsNullOrEmpty(exportPath1))
                exportPath1 = SelectExportWordFileName(document);
            if (string.IsNullOrEmpty(exportPath1))
                return;

            // Copying the file onto itself and then cleaning it would strip the source report, so
            // that target is refused. The comparison is plain string equality.
            if(exportPath1 == wordName) {
                MessageBoxHelper.Show("目标Word文档与原始Word文档相同，请重新选择Word文档保存位置！");
                return;
            }

            var showingHiddenPara = false;

            DocSavingHandler.IsSavingDoc = true;
            using (var wordSystem = document.Application.System) {
                try {
                    var bSucc = false;
                    using (new ProcessTimer(Logger.LogHelper, "导出Word")) {
                        using (new WordAppLockScreen()) {
                            // A failed copy has already shown its own error, so the export just
                            // stops here.
                            if (!SaveCopy(document, exportPath1))
                                return;
                            using (new ProcessTimer(Logger.LogHelper, "打开Word文档,清除事件监听简单内容附注控件")) {
                                ClearCCsAndCustomXmls_OpenXml(exportPath1, out bSucc);
                            }
                            // The automation pass runs only when the Open XML pass threw or
                            // reported controls still present.
                            if (!bSucc) {
                                using (new ProcessTimer(Logger.LogHelper, "打开Word文档,清除事件监听简单内容附注控件")) {
                                    bSucc = ClearCCsAndCustomXmls_WordAPI(exportPath1, showingHiddenPara);
                                } 
                            }
                        }
                    }
                    // Explorer opens on the exported file only after a successful clean and when
                    // showPrompt is true.
                    if (bSucc & showPrompt) {
                        ApplicationHelper.TryOpenExplorerAndSelectFile(exportPath1);
                    }
                }
                finally {
                    DocSavingHandler.IsSavingDoc = false;
                }
            }
        }       

        /// <summary>
        /// Overwrites any existing file at fileName. On failure the exception message is shown, the
        /// error is logged and false is returned.
        /// </summary>
        private static bool SaveCopy(Document doc, string fileName)
        {
            try {
                File.Copy(doc.FullName, fileName, true);
                return true;
            }
            catch (Exception ex) {
                MessageBoxHelper.Show(
                    string.Format("导出失败！错误：{0}", ex.Message),
                    "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.LogHelper.LogErrMsg(ex);
                return false;
            }
        }

        /// <summary>
        /// 清除数据绑定、自定义XML部件和内容控件。
        /// </summary>
        /// <param name="file">目标文档路径。</param>
        /// <param name="allCCDeleted">是否已清除全部内容控件。</param>
        public static void ClearCCsAndCustomXmls_OpenXml(string file, out bool allCCDeleted)
        {
            // FileShare.Read lets other readers open the file but no other writer while the
            // package is being edited.
            Stream stream;
            using (stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.Read)) {

                // Any exception sets allCCDeleted to false, so Export falls back to the Word
                // automation pass and no error reaches the user from here.
                try {
                    using (var doc = WordprocessingDocument.Open(stream, true)) {
                        // Bindings are removed first, then the custom XML parts they point into,
                        // then the content controls themselves.
                        DeleteBindings(doc);
                        DeleteCustomXmls(doc);
                        DeleteContentControls(doc, out allCCDeleted);

                        doc.Save();
                        doc.MainDocumentPart.Document.Save();
                        doc.Close();
                    }
                }
                catch (Exception ex) {
                    allCCDeleted = false;
                    Logger.LogHelper.LogDebugMsg(ex, "{0}");
                }
            }
        }

        /// <summary>
        /// Only the main document part's root is searched, so bindings inside headers and footers
        /// are not touched here.
        /// </summary>
        private static void DeleteBindings(WordprocessingDocument doc)
        {
            // Get an IEnumerable of DataBinding descendants.
            IEnumerable<DataBinding> elements =
                doc.MainDocumentPart.RootElement.Descendants<DataBinding>();
            // Remove the bindings.
            foreach (DataBinding element in elements){
                element.Remove();
            }
        }

        /// <summary>
        /// The body is cleaned first, then each header and footer part, and each of those parts is
        /// saved after it is edited.
        /// </summary>
        private static void DeleteContentControls(WordprocessingDocument doc, out bool allCCDeleted)
        {
            DeleteContentControls(doc.MainDocumentPart.Document.Body);

            bool hasAnyContentControl = false;
            hasAnyContentControl = HasAnyContentControls(doc.MainDocumentPart.Document.Body);
            // ContentControl
            foreach (var headerPart in doc.MainDocumentPart.HeaderParts) {
                DeleteContentControls(headerPart.Header);
                headerPart.Header.Save();

                if (hasAnyContentControl) hasAnyContentControl = hasAnyContentControl || HasAnyContentControls(headerPart.Header);
            }

            foreach (var footerPart in doc.MainDocumentPart.FooterParts) {
                DeleteContentControls(footerPart.Footer);
                footerPart.Footer.Save();

                if (hasAnyContentControl) hasAnyContentControl = hasAnyContentControl || HasAnyContentControls(footerPart.Footer);
            }
            // allCCDeleted is true only when hasAnyContentControl stayed false. Export reads false
            // as the signal to run the Word automation pass.
            allCCDeleted = !hasAnyContentControl;
        }

        /// <summary>
        /// The outer loop runs again as long as any content block of run, block, cell or row type
        /// is left. This is needed because unwrapping clones a control's children, so a control
        /// nested inside them reappears in the clones and is only caught on the next pass.
        /// </summary>
        private static void DeleteContentControls(OpenXmlElement openXmlEle)
        {
            while (openXmlEle.Descendants<SdtContentRun>().Any() 
                || openXmlEle.Descendants<SdtContentBlock>().Any()
                || openXmlEle.Descendants<SdtCell>().Any() 
                || openXmlEle.Descendants<SdtRow>().Any()) {
                var sdts = openXmlEle.Descendants<SdtElement>().ToList();
                foreach (var sdt in sdts) {
                    var sdtProp = sdt.Elements<SdtProperties>().FirstOrDefault();
                    // A control whose properties carry a Vanish element is removed together with
                    // its content. Any other control is unwrapped so its content stays in the
                    // document.
                    var hidden = sdtProp.Descendants<Vanish>().FirstOrDefault() != null;
                    if (hidden) {
                        sdt.Remove();
                    }
                    else {
                        if (sdt is SdtRun) {
                            var sdtContentRun = sdt.Elements<SdtContentRun>().FirstOrDefault();
                            var children = sdtContentRun.Elements().ToList();
                            // Children are inserted after the control in reverse order to keep
                            // their original order. For children A, B, C the steps give sdt,C,
                            // then sdt,B,C, then sdt,A,B,C, and removing the control leaves A,B,C.
                            for (int i = children.Count - 1; i >= 0; i--) {
                                var clonedChild = children[i].CloneNode(true);
                                sdt.Parent.InsertAfter(clonedChild, sdt);
                            }
                            sdt.Remove();
                        }
                        else if (sdt is SdtBlock) {
                            var sdtContentBlock = sdt.Elements<SdtContentBlock>().FirstOrDefault();
                            var children = sdtContentBlock.Elements().ToList();
                            for (int i = children.Count - 1; i >= 0; i--) {
                                var clonedChild = children[i].CloneNode(true);
                                sdt.Parent.InsertAfter(clonedChild, sdt);
                            }
                            sdt.Remove();
                        }
                        else if (sdt is SdtCell) {
                            var sdtContentCell = sdt.Elements<SdtContentCell>().FirstOrDefault();
                            var children = sdtContentCell.Elements().ToList();
                            for (int i = children.Count - 1; i >= 0; i--) {
                                var clonedChild = children[i].CloneNode(true);
                                sdt.Parent.InsertAfter(clonedChild, sdt);
                            }
                            sdt.Remove();
                        }
                        else if (sdt is SdtRow) {
                            var sdtContentRow = sdt.Elements<SdtContentRow>().FirstOrDefault();
                            var children = sdtContentRow.Elements().ToList();
                            for (int i = children.Count - 1; i >= 0; i--) {
                                var clonedChild = children[i].CloneNode(true);
                                sdt.Parent.InsertAfter(clonedChild, sdt);
                            }
                            sdt.Remove();
                        }
                        else {
                            // A content control of any other type is left in place and only
                            // logged. The while condition does not look for that type, so it
                            // cannot keep the loop running.
                            Logger.LogHelper.LogDebugMsg("发现SDT：{0}", sdt.GetType().FullName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The check counts SdtElement of every type, including the kinds the unwrap loop only
        /// logs.
        /// </summary>
        private static bool HasAnyContentControls(OpenXmlElement openXmlEle)
        {
            return openXmlEle.Descendants<SdtElement>().Any();
        }

        /// <summary>
        /// A part is deleted when any of its schema references has a uri attribute listed in
        /// namespaces. Parts without such a reference stay in the package.
        /// </summary>
        private static void DeleteCustomXmls(WordprocessingDocument doc)
        {
            // The parts are copied to a list first because DeletePart changes the collection being
            // walked.
            var allCustomXmlPart = doc.MainDocumentPart.CustomXmlParts.ToList();
            foreach (CustomXmlPart part in allCustomXmlPart) {
                bool bNeedRemove = false;
                foreach (OpenXmlElement sh in part.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences) {
                    if (sh.HasAttributes) {
                        foreach(var attr in sh.GetAttributes()) {
                            if(attr.LocalName == "uri" && namespaces.Contains(attr.Value)) {
                                bNeedRemove = true;
                                break;
                            }
                        }
                    }
                }
                if (bNeedRemove) { 
                    doc.MainDocumentPart.DeletePart(part);
                }
            }
        }

        /// <summary>
        /// Runs in a separate, hidden Word instance so the user's own session and documents are not
        /// touched.
        /// </summary>
        private static bool ClearCCsAndCustomXmls_WordAPI(string file, bool showingHiddenPara)
        {
            NetOffice.WordApi.Application word = null;
            var lToDisconnect = new List<COMAddIn>();
            try {
                word = new NetOffice.WordApi.Application();
                word.Visible = false;

                // Any connected copy of this add-in inside the new instance is disconnected so it
                // does not act on the document being cleaned. Those copies are remembered so the
                // finally block can reconnect them.
                foreach (COMAddIn comAddin in word.COMAddIns) {
                    if (comAddin.ProgId == WordAddinBase.Instance.ProgId) {
                        try {
                            if (comAddin.Connect) {
                                comAddin.Connect = false;
                                lToDisconnect.Add(comAddin);
                            }
                        }
                        catch { }
                    }
                }

                // WordHelper collects the content controls and removes them through the object
                // model, which handles what the Open XML pass left behind.
                var doc = word.Documents.Open(file);
                var controls = WordHelper.GetAllContentControls(doc);
                WordHelper.DeleteContentControls(controls, doc);

                // PIA在运行过程中始终不能释放该变量，导致文件一直被占用的问题
                ClearDocumentVariables(doc);
                // Saves over the exported copy, then closes it.
                doc.Save();
                doc.Close(true);
                return true;

            }
            catch (Exception ex) {
                Logger.LogHelper.LogErrMsg(ex, "导出Word文档失败！");
                
                // The message suggests trying the basic Word export or saving as a Word 97-2003
                // document instead.
                MessageBoxHelper.Show("导出Word文档失败！\n" +
                                      "请尝试使用【Word导出-基础】再试。\n" +
                                      "或导出为Word对应版本的93-2003文档。");

                return false;
            }
            finally {
                // Reconnection, Quit and Dispose errors are all swallowed so that cleanup never
                // replaces the method's return value.
                if (word != null) {
                    try {
                        foreach (var comAddin in lToDisconnect) {
                            try {
                                comAddin.Connect = true;
                            }
                            catch {
                            }
                        }
                        word.Quit();
                        word.Dispose();
                    }
                    catch {
                    }
                }
            }
        }

        /// <summary>
        /// PIA关闭文档时并不会释放对文档变量的引用，导致文档关闭后文件仍然被占用，这里只能手动清除变量
        /// </summary>
        private static void ClearDocumentVariables(Document document)
        {
            // Every document variable is deleted except those with the two fixed names listed
            // here, which are kept.
            foreach (Variable var in document.Variables) {
                if (var.Name != "64340063-2C41-45F5-A4E6-83EFC0A956B4" && var.Name != "EA7C143A-9751-4CB2-95C7-7F39E7A73E01") var.Delete();
            }
        }

        /// <summary>
        /// Returns the chosen path, or null if the user cancels. The dialog opens in the source
        /// document's folder and suggests its name without the extension, with .docx as the default
        /// extension.
        /// </summary>
        private static string SelectExportWordFileName(Document wordDoc)
        {
            var dlg = new SaveFileDialog();

            dlg.AddExtension = true;
            dlg.DefaultExt = ".docx";
            dlg.OverwritePrompt = true;
            dlg.CheckFileExists = false;
            dlg.OverwritePrompt = true;
            dlg.InitialDirectory = wordDoc.Path;
            dlg.Title = "导出Word文档";
            dlg.Filter = "Word文档(*.docx)|*.docx|所有文件(*.*)|*.*";

            var fileName = Path.GetFileNameWithoutExtension(wordDoc.Name);
            if (!string.IsNullOrEmpty(fileName))
                dlg.FileName = string.Format("{0}", fileName);

            // The dialog is shown again whenever the chosen file exists and another program has it
            // open, because the copy and cleanup must be able to write to it.
            while (true) {
                string name = null;
                var result = dlg.ShowDialog();
                if (result == DialogResult.OK) {

                    name = dlg.FileName;
                    if (File.Exists(name) && WinAPI.IsFileOpened(name)) {
                        MessageBoxHelper.Show("当前文件已被其他程序打开，请选择其他的文件作为导出路径。", 
                            "提示", MessageBoxButtons.OK,
                                        MessageBoxIcon.Exclamation);

                        continue;
                    }
                    return name;
                }

                return null;
            }
        }
    }
}
