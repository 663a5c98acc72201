/*
 * Exports a Word report from a ribbon button. The output is a PDF and, for XBRL reports, also an
 * XBRL instance and a copy of the document, all written to a new timestamped folder beside the
 * document. Export first checks the PDF hotfix, revisions, save state and target paths. It then
 * walks the mapping tree through ExportToXbrl, ExportSectionToXbrl, ExportTupleToXbrl and
 * ExportItemToXbrl, which read content controls and table cells into facts, and validates those
 * facts. After cleanup of contexts and duplicate facts, the instance is saved as a temp file and
 * hashed. The PDF is written with that hash and the XBRL text in custom values, and the PDF hash
 * is then appended to the XBRL. All recursive readers share one ExportContext, and temp files are
 * deleted at the end of the export.
 */
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using XbrlMapping = PRILATO.Common.XbrlMapping;
using DocumentContext = IxlaLix.ReportSystem.WordAddinCommon.DocumentContext;
using ExportPDFAndXbrl = IxlaLix.ReportSystem.WordAddinCommon.ExportPDFAndXbrl;
using ExportPDFFunc = IxlaLix.ReportSystem.WordAddinCommon.ExportPDFFunc;
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using XBRLKernel;
using static XBRLKernel.Enums;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf;
using System.Text;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// Ribbon handler for the single "ExportReport" button; every member is static except the
    /// ribbon overrides, so the export runs without instance state.
    /// </summary>
    class ExportReport : RibbonHandlerBase
    {
        /// <summary>
        /// Custom PDF values whose keys are listed here are written as plain PDF strings by
        /// CovertWordDocToPDF; any other key, such as Author or Xbrl, is stored as UTF-8 bytes in a
        /// PdfCustomValue instead.
        /// </summary>
        private static string[] pdfKeys = new string[] { "XbrlMD5", "ExportTime", "ReportTypeCode",
                "ReportDate", "CompanyCode", "AnnounceDate" };

        /// <summary>
        /// Prepended to every custom value key in the PDF, so "CompanyCode" is stored as
        /// "/ReportCompanyCode".
        /// </summary>
        private const string PdfKeysPrefix = "/Report";
        /// <summary>
        /// Tag of a rich-text child control that groups one checkbox with its label;
        /// TryGetOptionsInRichTextBox collects the labels of checked groups.
        /// </summary>
        private const string CheckboxTag = "CheckboxGroup";
        /// <summary>
        /// Taxonomy prefix tried first when AddReportSNAndDate or SetFinacialStatement look up an
        /// element to add; FallbackElementPrefix is tried only when this lookup returns null.
        /// </summary>
        private const string ElementPrefix = "ElementPrefix";
        private const string FallbackElementPrefix = "FallbackElementPrefix";
        /// <summary>
        /// Element names below are matched against Fact.Name of top-level facts only, not against
        /// facts nested inside tuples.
        /// </summary>
        private const string AnnouncementNumberName = "AnnouncementNumber";
        private const string AnnouncementDateName = "AnnouncementDate";
        private const string ReportDateName = "ReportDateElement";
        private const string FinancialStatementName = "FinancialStatement";
        private const string ReporterCodeName = "ReporterCode";
        /// <summary>
        /// Name of the report config condition whose items map XbrlInfo.FinacialStatement to the
        /// value written into the FinancialStatement fact.
        /// </summary>
        private const string FinancialStatementCondition = "FinancialStatementCondition";

        public override string[] RibbonIds => new string[] { "ExportReport" };

        /// <summary>
        /// Returns the embedded PNG for the button; the result comes from
        /// ResourceHelper.TryGetImage.
        /// </summary>
        public override Bitmap GetImage(IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("GarteLix.Addin.Resources.ExportReport.png");
        }

        /// <summary>
        /// Enables the button for documents this add-in marks as reports, and otherwise for
        /// documents the shared WordAddinCommon context marks as reports; without a hosting
        /// document it stays disabled.
        /// </summary>
        public override bool GetEnabled(IRibbonControl control)
        {
            // The hosting document wrapper is disposed when this check ends, so each ribbon
            // callback fetches its own wrapper.
            using (var doc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (doc == null) return false;
                DocumentInfo docInfo = DocumentInfo.Get(doc);
                if (docInfo.IsReport)
                {
                    return true;
                }
                else
                {
                    DocumentContext docContext = DocumentContext.GetContext(doc);
                    return docContext.IsReport;
                }
            }
        }
        
        /// <summary>
        /// Routes the click: documents known to DocumentInfo use this class's Export, while other
        /// documents go to the shared exporters, choosing PDF plus XBRL or PDF only from the report
        /// config's IsXBRL flag.
        /// </summary>
        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            // This wrapper is not disposed here; it is handed to Export, which disposes it on its
            // early-return paths and in its cleanup block.
            var doc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control);
            if (doc == null) return;
            DocumentInfo docInfo = DocumentInfo.Get(doc);
            if (docInfo.IsReport)
                Export(doc);
            else
            {
                DocumentContext docContext = DocumentContext.GetContext(doc);
                if (docContext.ReportConfig.IsXBRL)
                    ExportPDFAndXbrl.Export(doc, null, "导出PDF和XBRL");
                else
                    ExportPDFFunc.Export(doc, "导出PDF");
            }
        }

        /// <summary>
        /// Runs the full interactive export. Each gate (mapping present, hotfix installed, no
        /// revisions, document saved, target files free, overwrite confirmed) disposes the document
        /// wrapper and returns when it fails. Work then happens on temp files, and only the final
        /// step copies them into the target folder.
        /// </summary>
        private static void Export(Document wordDoc)
        {
            DocumentInfo docInfo = DocumentInfo.Get(wordDoc);
            var mapping = docInfo.Mapping;
            bool isXbrl = docInfo.Config.IsXBRL;
            // A report without an XBRL mapping has nothing to export, so the method stops without
            // any message.
            if (mapping == null)
            {
                try{ wordDoc.Dispose(); }catch { }
                return;
            }

            // 如果没安装补丁， 就提示安装
            if (!PdfHotfixCheck.CheckPdfHotfix(wordDoc))
            {
                // The prompt blocks until closed, and the export is then abandoned; the user must
                // run it again after installing the hotfix.
                ShowPdfHotfixPrompt();
                try { wordDoc.Dispose(); } catch { }
                return;
            }

            // 检查修订
            if (WordHelper.HasRevisions(wordDoc))
            {
                MessageBoxHelper.Show("当前文档中存在修订，请先检查后再导出。");
                try { wordDoc.Dispose(); } catch { }
                return;
            }

            // ValidateDoc returns false when the user declines to save, so the export never runs
            // on unsaved content; the file copy made later depends on the saved file matching the
            // open document.
            bool hasInvalidHyperlinks;
            if (!ValidateDoc(wordDoc, out hasInvalidHyperlinks))
            {
                try { wordDoc.Dispose(); } catch { }
                return;
            }

            string targetWordFullPath = null;
            string targetPdfFullPath = null;
            string targetXbrlFullPath = null;
            // now stamps the output folder name. reportDate starts equal to it, but
            // GetExportFileNames receives it by value, so any period-end date it derives stays
            // inside that method.
            var now = DateTime.Now;
            var reportDate = now;
            if (!GetExportFileNames(wordDoc, now, reportDate, out targetWordFullPath, out targetPdfFullPath, out targetXbrlFullPath))
            {
                try { wordDoc.Dispose(); } catch { }
                return;
            }
            // 提示覆盖
            if (File.Exists(targetPdfFullPath))
            {
                DialogResult result = MessageBoxHelper.Show(string.Format("导出目录中已存在: \"{0}\"\r\n是否要继续导出?", Path.GetFileName(targetPdfFullPath)), "是否继续导出?",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result != DialogResult.Yes)
                {
                    try { wordDoc.Dispose(); } catch { }
                    return;
                }
            }
            // Path.GetTempFileName creates each file empty on disk; the XBRL and Word temp files
            // only receive content on the XBRL branch.
            string tempXbrlPath = Path.GetTempFileName();
            string tempPdfPath = Path.GetTempFileName();
            // 尽量生成临时xbrl文件，以便正确地写进PDF信息
            string tempWordPath = Path.GetTempFileName();

            // Stays true unless validation finds errors; in the cleanup block it decides whether
            // the document wrapper is disposed on the XBRL path.
            bool isTempReport = true;
            // The whole generation, PDF conversion and copy run inside this WordAppLockScreen
            // scope, which ends only after temp files are cleaned up.
            using (new WordAppLockScreen())
            {
                if (isXbrl)
                {
                    //xbrl相关部分
                    List<FactDocMappingInfo> factToDocMapping = new List<FactDocMappingInfo>();
                    XBRLKernel.XbrlInstance xbrlInstance = null;
                    XbrlValidation.ValidationResult resut = null;

                    wordDoc.Application.StatusBar = "正在生成xbrl文件...";
                    List<XBRLKernel.Item> invalidFacts = new List<XBRLKernel.Item>();
                    using (new ProcessTimer(Logger.LogHelper, "导出xbrl", 0))
                    {
                        // All three keep-flags are true, so validation sees every mapped fact,
                        // including empty and repeated ones, with placeholder context ids still in
                        // place. factToDocMapping records the control or cell behind each fact so
                        // results can be shown in the document.
                        xbrlInstance = Export(wordDoc, mapping, true, true, true, factToDocMapping, invalidFacts);
                    }
                    using (new ProcessTimer(Logger.LogHelper, "xbrl校验", 0))
                    {
                        wordDoc.Application.StatusBar = "正在检查...";
                        // Validation runs on the raw instance; the facts whose text failed format
                        // conversion while reading are then attached as InvalidItems before the
                        // result is filtered against the mapping.
                        resut = XbrlValidation.Validate(xbrlInstance, mapping.XbrlCheck);
                        resut.InvalidItems = invalidFacts;
                        XbrlValidation.FilterValidationResult(resut, mapping);
                        wordDoc.Application.StatusBar = "";
                    }
                    // An imperfect result is shown in the document and the user may cancel;
                    // choosing OK continues, and the output is then treated as a temporary report.
                    isTempReport = resut.IsPerfect;
                    if (!isTempReport)
                    {
                        XbrlValidation.ShowValidateResult(wordDoc, xbrlInstance, factToDocMapping, resut);

                        var result = MessageBoxHelper.Show("当前文档存在错误，是否继续导出?\r\n此操作将生成临时报告", "报表存在错误", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                        if (result == DialogResult.Cancel)
                        {
                            return;
                        }
                    }

                    // Cleanup for output happens only after validation: Trim, then removal of
                    // empty and repeated facts, then context resolution. Export kept placeholder
                    // context ids, so ProcessContextAndRef is what gives contexts their real ids
                    // and periods here.
                    xbrlInstance.Trim();
                    RemoveEmptyAndRepeat(xbrlInstance);
                    ProcessContextAndRef(xbrlInstance, wordDoc);
                    var xmlDoc = xbrlInstance.ToXml();
                    // Adds the generator comments before the root element, so they are part of the
                    // file whose MD5 is taken next.
                    AddCommentsToXbrlInstance(xmlDoc, wordDoc);

                    xmlDoc.Save(tempXbrlPath);

                    // This hash covers the XBRL before the PDF hash is appended, and it is the
                    // value embedded in the PDF as XbrlMD5.
                    string xbrlMD5 = MD5Helper.GetFileMD5(tempXbrlPath);

                    // Copies the saved file on disk rather than the open document; ValidateDoc has
                    // already saved it, so the copy matches the document's content.
                    File.Copy(wordDoc.FullName, tempWordPath, true);

                    // Temp-type reports print from a hidden copy so the border cleanup never
                    // touches the user's document; Regular reports, and any other type, print from
                    // the open document.
                    bool exportFromTempDoc = false;
                    if (docInfo.Config.Type == ReportType.Temp)
                    {
                        exportFromTempDoc = true;
                    }
                    else if (docInfo.Config.Type == ReportType.Regular)
                    {
                        exportFromTempDoc = false;
                    }

                    if (exportFromTempDoc)
                    {
                        // Opens the copy with ConfirmConversions false, ReadOnly false,
                        // AddToRecentFiles false, Revert true and Visible false, so it stays out
                        // of the window list and the recent-files list.
                        using (Document tempWordDoc = WordAddinBase.Instance.Application.Documents.Open((object)tempWordPath, false, false, false, System.Type.Missing, System.Type.Missing, true, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, false))
                        {
                            try
                            {
                                // 在 pdf 前清除所有单格表格边框，Issue #70489
                                RemoveSingleCellsBorder(tempWordDoc);

                                if (!ExportPdf(tempWordDoc, tempPdfPath, tempXbrlPath, xbrlMD5))
                                    return;
                            }
                            finally
                            {
                                // Closed without saving, so the copy on disk keeps no border
                                // changes; that same file is later copied as the exported Word
                                // document.
                                tempWordDoc.Close(false);
                            }
                        }
                    }
                    else
                    {
                        if (!ExportPdf(wordDoc, tempPdfPath, tempXbrlPath, xbrlMD5))
                            return;
                    }

                    // The PDF hash can only be taken after the PDF exists, so it is appended to
                    // the XBRL as a trailing comment instead of being part of the hashed content.
                    string pdfMd5 = MD5Helper.GetFileMD5(tempPdfPath);

                    // 挂接 pdfMD5
                    AppendPdfMd5ToXbrl(tempXbrlPath, pdfMd5);
                }
                else
                {
                    //非xbrl，直接生成pdf
                    CovertWordDocToPDF(wordDoc, tempPdfPath, null);
                }
                try
                {
                    // All three targets share the timestamped folder built by GetExportFileNames,
                    // so taking the directory of the Word target is enough to create it.
                    string dir = Path.GetDirectoryName(targetWordFullPath);

                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    // The targets are checked again because files could be opened during the
                    // export. The && short-circuits, so only the first busy file gets a message;
                    // when any is busy nothing is copied.
                    bool ready = false;
                    if (isXbrl)
                        ready = IsFileFree(targetPdfFullPath) && IsFileFree(targetWordFullPath) && IsFileFree(targetXbrlFullPath);
                    else
                        ready = IsFileFree(targetPdfFullPath);

                    if (ready)
                    {
                        // The PDF is copied first; on the XBRL path the XBRL and Word copies
                        // follow, and a failure in any copy is caught below and only logged.
                        System.IO.File.Copy(tempPdfPath, targetPdfFullPath, true);
                        if (isXbrl)
                        {
                            System.IO.File.Copy(tempXbrlPath, targetXbrlFullPath, true);
                            System.IO.File.Copy(tempWordPath, targetWordFullPath, true);
                        }

                        try
                        {
                            // Opens the output folder in the shell; a failure here only gets
                            // logged and does not undo the copies.
                            Process.Start(Path.GetDirectoryName(targetWordFullPath));
                        }
                        catch (Exception ex)
                        {
                            Logger.LogHelper.LogErrMsg(ex);

                        }
                    }
                }
                catch (Exception ne)
                {
                    // Errors during directory creation or copying are only logged; the user sees
                    // no message for them.
                    Logger.LogHelper.LogErrMsg(ne);
                }
                finally
                {
                    //清理
                    TryDelFile(tempPdfPath);
                    // Temp PDF and temp Word files are removed on both paths; the temp XBRL is
                    // removed only on the XBRL path.
                    TryDelFile(tempWordPath);
                    
                    
                    if (isXbrl)
                    {
                        TryDelFile(tempXbrlPath);
                        // On the XBRL path the wrapper is disposed only for a report that passed
                        // validation; after the user continued past errors it stays open, since
                        // the validation results shown earlier still hold controls and cells from
                        // this document.
                        if (isTempReport)
                        {
                            try { wordDoc.Dispose(); } catch { }
                        }
                    }
                    else
                    {
                        try { wordDoc.Dispose(); } catch { }
                    }
                }
            }

        }

        /// <summary>
        /// The WPF prompt sits in a method of its own, so the export compiles where WPF is missing
        /// (Mono compiles a whole method at once).
        /// </summary>
        private static void ShowPdfHotfixPrompt()
        {
            // ShowDialog blocks until the user closes the prompt.
            PdfHotfixPrompt hotfixPrompt = new PdfHotfixPrompt();
            hotfixPrompt.ShowDialog();
        }

        /// <summary>
        /// 在 pdf 前清除所有单格表格边框，Issue #70489
        /// </summary>
        /// <param name="wordDoc"></param>
        private static void RemoveSingleCellsBorder(Document wordDoc)
        {
            using (Tables tas = wordDoc.Tables)
            {
                foreach (Table ta in tas)
                {
                    if (ta.Range.Cells.Count == 1)
                    {
                        ta.Borders.OutsideLineStyle = NetOffice.WordApi.Enums.WdLineStyle.wdLineStyleNone;
                    }
                }
            }
        }

        /// <summary>
        /// Issue 23069: 导出的文件中，xbrl中出现重复的fact..
        /// </summary>
        /// <param name="xbrlInstance"></param>
        private static void RemoveEmptyAndRepeat(XBRLKernel.XbrlInstance xbrlInstance)
        {
            RemoveEmptyAndRepeat(xbrlInstance.Facts);
        }

        /// <summary>
        /// 移除空的且重复的 item
        /// </summary>
        /// <param name="facts"></param>
        static void RemoveEmptyAndRepeat(List<XBRLKernel.Fact> facts)
        {
            if (facts == null) return;

            // Empties are removed before grouping, so an empty item can never be the kept first
            // member of a group that also holds a valued one.
            facts.RemoveAll(f => { var item = f as XBRLKernel.Item; return item != null && string.IsNullOrEmpty(item.Value); });

            List<XBRLKernel.Item> items = new List<XBRLKernel.Item>();
            foreach (var fact in facts)
            {
                var tuple = fact as XBRLKernel.Tuple;
                if (tuple != null)
                    RemoveEmptyAndRepeat(tuple.Facts);
                else if (fact is XBRLKernel.Item)
                    items.Add(fact as XBRLKernel.Item);
            }
            var repeatItemGroups = items.GroupBy(i => new { fact = i.QualifiedName, unit = i.UnitRefName, context = i.ContextRefName });
            foreach (var item in repeatItemGroups)
            {
                if (item.Count() > 1)
                {
                    foreach (var i in item.Skip(1))
                    {
                        // Removal is by reference from the same list the items came from; only the
                        // first item of each group is kept, and items in different tuples are
                        // never compared.
                        facts.Remove(i);
                    }
                }
            }
        }


        /// <summary>
        /// Picks the taxonomy version by report code ("03" reads the GB0101 setting, "01" the
        /// GB0301 setting, any other code the default). It inserts four comments before the
        /// document's last child, each new one after the previous, so they appear in insertion
        /// order ahead of it. Finally it removes the document's first child node.
        /// </summary>
        internal static void AddCommentsToXbrlInstance(XmlDocument xmlDoc, Document wordDoc)
        {
            var exportTime = DateTime.Now;
            string taxonomyVer = Configuration.GetTaxonomyVersion();
            DocumentInfo docInfo = DocumentInfo.Get(wordDoc);
            if (docInfo.Config.Code == "03")
            {
                taxonomyVer = Configuration.GetGB0101TaxonomyVersion();
            }
            else if (docInfo.Config.Code == "01")
            {
                taxonomyVer = Configuration.GetGB0301TaxonomyVersion();
            }
            string templateVer = Configuration.GetTemplateVersion();
            var c1 = xmlDoc.CreateComment(Configuration.BuildBy);
            xmlDoc.InsertBefore(c1, xmlDoc.LastChild);
            // The first version string keeps only the text before the first space, so the
            // configured taxonomy version must contain a space; with none, IndexOf returns -1 and
            // Substring throws. Example: "A B" becomes "A".
            var c = xmlDoc.CreateComment(string.Format("此文件由上市公司业务模板系统V2.0 {0}，按照 {1} 生成", exportTime,taxonomyVer.Substring(0,taxonomyVer.IndexOf(' '))));
            xmlDoc.InsertBefore(c, xmlDoc.LastChild);
            var c2 = xmlDoc.CreateComment(string.Format("excel转word工具版本：{0}", templateVer));
            xmlDoc.InsertBefore(c2, xmlDoc.LastChild);
            var co = xmlDoc.CreateComment(string.Format("此文件由上市公司业务模板系统V2.0  {0}，按照  {1}  生成", exportTime, taxonomyVer));
            xmlDoc.InsertBefore(co, xmlDoc.LastChild);
            xmlDoc.RemoveChild(xmlDoc.FirstChild);
        }

        /// <summary>
        /// Returns true only when the document is saved on return. A new document whose FullName is
        /// empty or not rooted asks to be saved, and a modified document asks the same; answering
        /// No returns false. hasInvalidHyperlinks is always set to false here.
        /// </summary>
        static bool ValidateDoc(Document wordDoc, out bool hasInvalidHyperlinks)
        {
            hasInvalidHyperlinks = false;
            if (string.IsNullOrEmpty(wordDoc.FullName) || !Path.IsPathRooted(wordDoc.FullName))
            {
                DialogResult result = MessageBoxHelper.Show("文档尚未保存，是否要保存文档?", "文档尚未保存",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result != DialogResult.Yes)
                {
                    return false;
                }
                wordDoc.Save();
            }
            // 文档被修改过要保存
            else if (!wordDoc.Saved)
            {
                DialogResult result = MessageBoxHelper.Show("文档已被修改，继续导出前是否要保存文档?", "文档已被修改，是否保存?",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result != DialogResult.Yes)
                {
                    return false;
                }
                wordDoc.Save();
            }

            return true;
        }

        /// <summary>
        /// Builds an empty instance from the mapping, walks the document into it with one shared
        /// ExportContext, and returns it. The keep-flags control whether placeholder contexts,
        /// empty facts and repeated facts survive; the optional lists are filled only when passed.
        /// The placeholder cache is initialised before the walk and disposed after it.
        /// </summary>
        public static XBRLKernel.XbrlInstance Export(Document wordDoc, XbrlMapping.Mapping mapping, bool keepContextPlaceholder = false, bool keepEmptyFact = false, bool keepRepeatFact = false, List<FactDocMappingInfo> factToDocMapping = null, List<XBRLKernel.Item> invalidFacts = null)
        {
            var xbrlInstance = XbrlMapping.MappingUtils.GenerateXbrlInstance(mapping);

            ExportContext exportContext = new ExportContext
            {
                XbrlInstance = xbrlInstance,
                WordDoc = wordDoc,
                Mapping = mapping,
                PlaceholderInfoCache = new PlaceholderInfoCache(wordDoc),
                TupleIdSeq = 0,
                KeepContextPlaceholder = keepContextPlaceholder,
                KeepEmptyFact = keepEmptyFact,
                KeepRepeatFact = keepRepeatFact,
                FactToDocInfo = factToDocMapping,
                InvalidFacts = invalidFacts
            };

            // Init must run before ExportToXbrl, because every placeholder lookup in
            // ExportItemToXbrl goes through this cache.
            exportContext.PlaceholderInfoCache.Init();
            ExportToXbrl(exportContext);
            exportContext.PlaceholderInfoCache.Dispose();

            return xbrlInstance;
        }

        /// <summary>
        /// 扩展上下文
        /// </summary>
        internal class ExportContext
        {
            public Document WordDoc;
            public bool KeepContextPlaceholder;
            public bool KeepEmptyFact;
            public bool KeepRepeatFact;
            public PlaceholderInfoCache PlaceholderInfoCache;
            public XbrlMapping.Mapping Mapping;
            public XBRLKernel.XbrlInstance XbrlInstance;
            public int TupleIdSeq;
            public List<FactDocMappingInfo> FactToDocInfo;
            public List<XBRLKernel.Item> InvalidFacts;
        }

        /// <summary>
        /// Links one exported fact to the Word object it was read from: MappedCC for directly bound
        /// content controls, MappedCell for table cells. Only one of the two is set per entry.
        /// </summary>
        internal class FactDocMappingInfo
        {
            public XBRLKernel.Fact Fact;
            public NetOffice.WordApi.Cell MappedCell;
            public NetOffice.WordApi.ContentControl MappedCC;
            /// <summary>
            /// Releases whichever COM wrappers are set and swallows any error, so a control or cell
            /// already gone from the document cannot stop the release of the other.
            /// </summary>
            public void Dispose()
            {
                if(MappedCC != null) 
                {
                    try
                    {
                        MappedCC.Dispose();
                    }
                    catch { }
                }
                if (MappedCell != null)
                {
                    try
                    {
                        MappedCell.Dispose();
                    }catch { }
                }
            }
        }

        /// <summary>
        /// wordDoc中的内容转变成xbrl节点
        /// </summary>
        /// <param name="exportContext"></param>
        static void ExportToXbrl(ExportContext exportContext)
        {
            ExportToXbrl(exportContext, exportContext.Mapping.HierarchicalMappings, exportContext.XbrlInstance.Facts);

            if (!exportContext.KeepEmptyFact)
                exportContext.XbrlInstance.Trim();
            else
            {
                exportContext.XbrlInstance.RemoveUnusedContext();
                exportContext.XbrlInstance.RemoveUnusedUnit();
                exportContext.XbrlInstance.OrderTupleFacts();
            }

            if (!exportContext.KeepContextPlaceholder)
                ProcessContextAndRef(exportContext.XbrlInstance, exportContext.WordDoc);
            else
                SetContextIdentifier(exportContext.XbrlInstance, exportContext.WordDoc);

            // 公告编号及日期
            AddReportSNAndDate(exportContext.XbrlInstance, exportContext.WordDoc);

            // 财务报表类型
            SetFinacialStatement(exportContext.XbrlInstance, exportContext.WordDoc);

            // 报告义务人代码
            SetBaoGaoYiWuRenDaiMa(exportContext.XbrlInstance, exportContext.WordDoc);

            // Fix: 有可能是中途修改了经营范围等可以作为版本替换项设置的信息，导致了联动的控件信息变化了
            // 所以此处都需要重新读一下数据
            DocumentInfo.Get(exportContext.WordDoc).ReloadXbrlMapping();
        }


        /// <summary>
        /// wordDoc中的内容转变成xbrl节点
        /// </summary>
        /// <param name="exportContext"></param>
        /// <param name="mappingEles">xbrl和文档元素的对应关系</param>
        /// <param name="facts"></param>
        /// <param name="parentCC">内容控件的上一级内容控件</param>
        static void ExportToXbrl(ExportContext exportContext, IEnumerable<XbrlMapping.MappingElementBase> mappingEles, List<XBRLKernel.Fact> facts, ContentControl parentCC = null)
        {
            foreach (var mappingEle in mappingEles)
            {
                if (mappingEle is XbrlMapping.Item)
                {
                    XbrlMapping.Item itemMapping = mappingEle as XbrlMapping.Item;
                    ExportItemToXbrl(exportContext, itemMapping, facts, parentCC);
                }
                else if (mappingEle is XbrlMapping.Tuple)
                {
                    XbrlMapping.Tuple tupleMapping = mappingEle as XbrlMapping.Tuple;
                    using (var contentControls = exportContext.WordDoc.SelectContentControlsByTag(tupleMapping.Id))
                    {
                        List<ContentControl> matchingCCs = null;
                        if(parentCC != null)
                        {
                            var parentRange = parentCC.Range;
                            matchingCCs = new List<ContentControl>();
                            foreach (ContentControl cc in contentControls)
                            {
                                if (cc.Range.InRange(parentRange))
                                    matchingCCs.Add(cc);
                            }
                        }
                        else
                            matchingCCs = contentControls.ToList();

                        // The parent control is forwarded so a nested tuple only looks inside its
                        // enclosing control.
                        ExportTupleToXbrl(exportContext, tupleMapping, matchingCCs, facts, parentCC);
                    }
                }
                else if (mappingEle is XbrlMapping.Section)
                {
                    XbrlMapping.Section sectionMapping = mappingEle as XbrlMapping.Section;
                    using (var contentControls = exportContext.WordDoc.SelectContentControlsByTag(sectionMapping.Id))
                    {
                        List<ContentControl> matchingCCs = null;
                        if (parentCC != null)
                        {
                            matchingCCs = new List<ContentControl>();
                            var parentRange = parentCC.Range;
                            foreach (ContentControl cc in contentControls)
                            {
                                if (cc.Range.InRange(parentRange))
                                    matchingCCs.Add(cc);
                            }
                        }
                        else
                            matchingCCs = contentControls.ToList();

                        ExportSectionToXbrl(exportContext, sectionMapping, matchingCCs, facts);
                    }
                }
            }
        }

        /// <summary>
        /// A section adds no fact of its own: for each matching control its children are exported
        /// into the same fact list, with that control as the parent scope.
        /// </summary>
        public static void ExportSectionToXbrl(ExportContext exportContext, XbrlMapping.Section sectionMapping,
            IEnumerable<ContentControl> matchingCCs, List<XBRLKernel.Fact> facts)
        {
            foreach (var cc in matchingCCs)
                ExportToXbrl(exportContext, sectionMapping.Children, facts, cc);
        }

        /// <summary>
        /// 导出 xbrl 中的 tuple
        /// </summary>
        /// <param name="exportContext"></param>
        /// <param name="tupleMapping"></param>
        /// <param name="matchingCCs"></param>
        /// <param name="facts"></param>
        /// <param name="parentCC"></param>
        public static void ExportTupleToXbrl(ExportContext exportContext, XbrlMapping.Tuple tupleMapping,
            IEnumerable<ContentControl> matchingCCs, List<XBRLKernel.Fact> facts, ContentControl parentCC = null)
        {
            // Sorting by start position makes tuple order, and so the Tuple_N numbering, follow
            // the document's order instead of the order in which the tag search returns controls.
            matchingCCs = matchingCCs.OrderBy(c => c.Range.Start);

            // The concept element is looked up once and shared by every tuple this mapping
            // produces.
            var conceptElement = exportContext.XbrlInstance.Taxonomy.GetElement(tupleMapping.Concept);
            foreach (var cc in matchingCCs)
            {
                //创建新的tuple，代表表格中带同一模板标签的连续tuple，tuple的concept相同
                exportContext.TupleIdSeq++;
                XBRLKernel.Tuple tupleSharingSameConcept = new XBRLKernel.Tuple(exportContext.XbrlInstance, conceptElement, new List<Fact>(), "Tuple_" + exportContext.TupleIdSeq.ToString());

                foreach (var childMapping in tupleMapping.Children)
                {
                    if (childMapping is XbrlMapping.Item)
                    {
                        XbrlMapping.Item itemMapping = childMapping as XbrlMapping.Item;
                        ExportItemToXbrl(exportContext, itemMapping, tupleSharingSameConcept.Facts, cc);  
                    }
                    else if (childMapping is XbrlMapping.Tuple)
                    {
                        XbrlMapping.Tuple childTupleMapping = childMapping as XbrlMapping.Tuple;
                        using (var ccs = exportContext.WordDoc.SelectContentControlsByTag(childTupleMapping.Id))
                        {
                            List<ContentControl> matchingCCsInDoc = null;
                            matchingCCsInDoc = new List<ContentControl>();
                            var parentRange = cc.Range;
                            foreach (ContentControl ccInDoc in ccs)
                            {
                                if (ccInDoc.Range.InRange(parentRange))
                                    matchingCCsInDoc.Add(ccInDoc);
                            }

                            // Recursion passes the current tuple's fact list, so nested tuples
                            // become children of this tuple rather than siblings.
                            ExportTupleToXbrl(exportContext, childMapping as XbrlMapping.Tuple, matchingCCsInDoc, tupleSharingSameConcept.Facts, cc);
                        }
                    }
                    else if (childMapping is XbrlMapping.Section)
                    {
                        var sectionMapping = childMapping as XbrlMapping.Section;
                        using (var contentControls = exportContext.WordDoc.SelectContentControlsByTag(sectionMapping.Id))
                        {
                            List<ContentControl> matchingCCs1 = null;
                            var parentRange = cc.Range;
                            matchingCCs1 = new List<ContentControl>();
                            foreach (ContentControl ccInDoc in contentControls)
                            {
                                if (ccInDoc.Range.InRange(parentRange))
                                    matchingCCs1.Add(ccInDoc);
                            }

                            ExportSectionToXbrl(exportContext, sectionMapping, matchingCCs1, tupleSharingSameConcept.Facts);
                        }
                    }
                }

                // 跳过空值 tuple
                if (tupleSharingSameConcept.Facts.Count > 0)
                    facts.Add(tupleSharingSameConcept);
            }
        }

        /// <summary>
        /// 导出 xbrl 中的 Item
        /// </summary>
        /// <param name="exportContext"></param>
        /// <param name="itemMapping"></param>
        /// <param name="facts"></param>
        /// <param name="parentCC">内容控件的上一级内容控件</param>
        public static void ExportItemToXbrl(ExportContext exportContext, XbrlMapping.Item itemMapping, List<XBRLKernel.Fact> facts, ContentControl parentCC = null)
        {
            XbrlMapping.Item item = itemMapping;
            var xbrl = exportContext.XbrlInstance;

            //获得concept元素
            var concept = xbrl.Taxonomy.GetElement(item.Concept);

            //根据约定ContextRef等于contextid
            var context = xbrl.Contexts.FirstOrDefault(c => c.Id == item.ContextRef);
            var unit = xbrl.Units.FirstOrDefault(u => u.Id == item.UnitRef);

            // Without KeepRepeatFact a fact with the same concept, context and unit in this list
            // blocks the whole mapping when it has a value. When that existing fact is empty, it
            // is removed and the mapping is read again. Context and unit are compared as objects,
            // not by id.
            if (!exportContext.KeepRepeatFact)
            {
                var existItem = facts.FirstOrDefault(f => f is XBRLKernel.Item && f.QualifiedName == item.Concept && 
                    (f as XBRLKernel.Item).ContextRef == context && (f as XBRLKernel.Item).UnitRef == unit) as XBRLKernel.Item;
                if (existItem != null)
                {
                    if (!string.IsNullOrEmpty(existItem.Value))
                        return;
                    else
                        facts.Remove(existItem);
                }
            }

            Range parentRange = null;
            Table parentTable = null;
            // For items that are not directly bound inside a row-type tuple, the parent range is
            // expanded to the whole table row, and the table holding that row becomes parentTable.
            // Expand changes parentRange itself, so the range checks below use the full row.
            if(parentCC != null)
            {
                parentRange = parentCC.Range;
                if (!item.IsDirectBinding)
                {
                    var parentTuple = itemMapping.Parent as XbrlMapping.Tuple;
                    if (parentTuple != null)
                    {
                        if (parentTuple.Type == TupleType.Row)
                        {
                            parentRange.Expand(WdUnits.wdRow);

                            using (var tables = parentRange.Tables)
                            {
                                parentTable = tables.FirstOrDefault();
                                if (parentTable != null)
                                    WordHelper.ResetParentObject(parentTable, parentRange);
                            }
                        }
                    }
                }
            }

            var placeholderXCache = exportContext.PlaceholderInfoCache;
            
            int? decimals = 0;
            var formatSettings = DocumentInfo.Get(exportContext.WordDoc).FormatSettings;
            // Decimals, format and unit type come from the item, its concept and the document's
            // format settings; decimals is later written as a string, so a null value gives an
            // empty decimals attribute.
            ItemFormatHelper.GetDecimalsAndFormat(item, concept, formatSettings, out decimals, out var format, out var unitType);
            if (item.IsDirectBinding)
            {
                //直接绑定content control
                using (var cons = exportContext.WordDoc.SelectContentControlsByTag(item.Id))
                {
                    // Each tagged control inside the parent scope becomes a fact, even when its
                    // value comes back null because placeholder text is showing; KeepEmptyFact is
                    // not consulted on this path.
                    foreach (ContentControl cc in cons)
                    {
                        var ccRange = cc.Range;
                        if(parentCC != null)
                        {
                            if (!ccRange.InRange(parentRange))
                            {
                                continue;
                            }
                        }

                        bool operateSucceed = TryGetCCValue(cc, item, exportContext.XbrlInstance.Taxonomy, concept, decimals, unitType,
                            out var newContent);
                        XBRLKernel.Item ele = new XBRLKernel.Item(xbrl, concept, context, newContent,
                            unit, decimals.ToString(), null, null, null);

                        facts.Add(ele);

                        if(exportContext.FactToDocInfo != null)
                        {
                            // The control is kept in FactToDocInfo so that ShowValidateResult can
                            // point from a fact back to its place in the document.
                            WordHelper.ResetParentObject(cc, exportContext.WordDoc);
                            exportContext.FactToDocInfo.Add(new FactDocMappingInfo
                            {
                                Fact = ele,
                                MappedCC = cc,
                            });
                        }

                        // 验证失败时，也认为是无效事实
                        if (!operateSucceed)
                        {
                            if (exportContext.InvalidFacts != null)
                                exportContext.InvalidFacts.Add(ele);
                        }
                    }
                }
            }
            else
            {
                //通过占位符查找存储格
                if(!string.IsNullOrEmpty(item.PlaceholderX))
                {
                    // All cached occurrences of the X placeholder are read; with several
                    // occurrences, one fact is produced for each table that passes the checks
                    // below.
                    List<PlaceholderInfoCache.PlaceholderInfo> placematransitionX = placeholderXCache.Get(item.PlaceholderX);

                    //查找Y标签，索引Y标签应该是专用属性，不应该放PlaceholderXCache
                    bool hashPlaceholderY = !string.IsNullOrEmpty(item.PlaceholderY);
                    List<PlaceholderInfoCache.PlaceholderInfo> placematransitionY = null;
                    // A named Y placeholder that appears nowhere skips the whole item. Otherwise
                    // each Y entry refetches its table range, so the start and end compared below
                    // reflect the current document.
                    if (hashPlaceholderY)
                    {
                        placematransitionY = placeholderXCache.Get(item.PlaceholderY);
                        if(placematransitionY == null || placematransitionY.Count == 0)
                        {
                            return;
                        }

                        foreach (var transitionY in placematransitionY)
                        {
                            transitionY.ReFetchHostingTableRange();
                        }
                    }

                    foreach (var pX in placematransitionX)
                    {
                        if (parentCC != null)
                        {
                            // Inside a parent scope, X occurrences whose table lies outside the
                            // parent's range belong to another tuple or section and are skipped.
                            if (!pX.HostingTable.Range.InRange(parentRange))
                            {
                                continue;
                            }
                        }

                        var hostingTable = pX.HostingTable;

                        if (hostingTable != null)
                        {
                            PlaceholderInfoCache.PlaceholderInfo matchedY = null;
                            if (hashPlaceholderY)
                            {
                                // Y belongs to X only when both cache entries record exactly the
                                // same table start and end, in other words the same table.
                                matchedY = placematransitionY.FirstOrDefault
                                    (p => p.HostingTableRangeStart == pX.HostingTableRangeStart && p.HostingTableRangeEnd == pX.HostingTableRangeEnd);
                                if(matchedY == null)
                                {
                                    // 由于文档可能被修改，导致对应表格不是同一个了，此种情况应该跳过
                                    continue;
                                }
                            }

                            int rowIndex = pX.RowIndex;
                            //一般而言，取物值Y列标签为空时，默认为X列标签相邻的列，所以+1
                            int colIndex = 1;
                            // Example: an X label in column 2 with no Y placeholder reads column
                            // 3; with a matched Y the column is the Y entry's adjusted index
                            // instead.
                            if (matchedY != null)
                            {
                                colIndex = matchedY.AdjustedColIndex;
                            }
                            else
                            {
                                colIndex = pX.ColIndex + 1;
                            }
                            Cell resultCell = null;

                            var cellRange = pX.Cell.Range;
                            cellRange.Expand(WdUnits.wdRow);
                            // Scans every cell of the X label's row. When a Y placeholder matched
                            // and a table cache exists, raw column indexes are converted with
                            // GetAdjColIndex so they use the same numbering as AdjustedColIndex.
                            // There is no break, so the last cell matching the column wins.
                            foreach (Cell cell in cellRange.Cells)
                            {
                                var cellIndex = cell.ColumnIndex;
                                if (pX.TableCache != null && matchedY != null)
                                {
                                    cellIndex = pX.TableCache.GetAdjColIndex(rowIndex, cellIndex);
                                }
                                if (cellIndex == colIndex)
                                    resultCell = cell;
                            }

                            if(resultCell != null)
                            {
                                string val = WordHelper.GetCellValue(resultCell);
                                // Text made only of underscores or whitespace counts as empty, and
                                // empty values become facts only under KeepEmptyFact, with a null
                                // value.
                                val = ResetInvalidFactValue(val);
                                if (exportContext.KeepEmptyFact || !string.IsNullOrEmpty(val))
                                {
                                    // Issue 23069: 导出的文件中，xbrl中出现重复的fact..
                                    bool operateSucceed = true;
                                    string convertedVal = null;
                                    if(!string.IsNullOrEmpty(val))
                                    {
                                        // Conversion back to the stored XBRL form uses decimals
                                        // and unit type; when it fails, the fact is still added
                                        // with whatever was returned and is also listed as
                                        // invalid.
                                        operateSucceed = ItemFormatHelper.TryFormatToRestore(val, concept, exportContext.XbrlInstance.Taxonomy, decimals, unitType, out convertedVal);
                                    }
                                    XBRLKernel.Item ele = new XBRLKernel.Item(xbrl, concept, context, convertedVal,
                                        unit, decimals.ToString(), null, null, null);
                                    facts.Add(ele);

                                    if (exportContext.FactToDocInfo != null)
                                    {
                                        WordHelper.ResetParentObject(resultCell, exportContext.WordDoc);
                                        exportContext.FactToDocInfo.Add(new FactDocMappingInfo
                                        {
                                            Fact = ele,
                                            MappedCell = resultCell,
                                        });
                                    }

                                    if (!operateSucceed)
                                    {
                                        if (exportContext.InvalidFacts != null)
                                            exportContext.InvalidFacts.Add(ele);
                                    }
                                }
                            }
                        }
                    }
                }
                else if(parentCC != null)
                {
                    bool hashPlaceholderY = !string.IsNullOrEmpty(item.PlaceholderY);
                    if (parentTable != null)
                    {
                        int colIndex = 0;
                        Cell resultCell = null;
                        if (hashPlaceholderY)
                        {
                            List<PlaceholderInfoCache.PlaceholderInfo> placematransitionY = placeholderXCache.Get(item.PlaceholderY);
                            if (placematransitionY == null || placematransitionY.Count == 0)
                            {
                                // A missing Y placeholder, or one whose table is not the parent's
                                // table, ends the whole method rather than just this branch.
                                return;
                            }

                            foreach (var transitionY in placematransitionY)
                            {
                                transitionY.ReFetchHostingTableRange();
                            }

                            var transitionYRange = parentTable.Range;
                            int hostingTableRangeStart = transitionYRange.Start;
                            int hostingTableRangeEnd = transitionYRange.End;
                            var matchedY = placematransitionY.FirstOrDefault(p => p.HostingTableRangeStart == hostingTableRangeStart && p.HostingTableRangeEnd == hostingTableRangeEnd);

                            if (matchedY == null)
                            {
                                // 由于文档可能被修改，导致对应表格不是同一个了，此种情况应该跳过
                                return;
                            }

                            colIndex = matchedY.AdjustedColIndex;
                            // Walks the cells of the expanded parent row and stops at the first
                            // cell whose adjusted column equals the Y column.
                            foreach (Cell cell in parentRange.Cells)
                            {
                                var cellIndex = cell.ColumnIndex;
                                if (matchedY.TableCache != null)
                                {
                                    cellIndex = matchedY.TableCache.GetAdjColIndex(cell.RowIndex, cellIndex);
                                }
                                if (cellIndex == colIndex)
                                {
                                    resultCell = cell;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // With no Y placeholder the value is taken from the first cell of the
                            // parent's row.
                            resultCell = parentRange.Cells.FirstOrDefault();
                        }

                        if(resultCell != null)
                        {
                            string val = WordHelper.GetCellValue(resultCell);
                            val = ResetInvalidFactValue(val);
                            {
                                if (exportContext.KeepEmptyFact || !string.IsNullOrEmpty(val))
                                {
                                    bool operateSucceed = true;
                                    string convertedVal = null;
                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        operateSucceed = ItemFormatHelper.TryFormatToRestore(val, concept, exportContext.XbrlInstance.Taxonomy, decimals, unitType, out convertedVal);
                                    }
                                    XBRLKernel.Item ele = new XBRLKernel.Item(xbrl, concept, context, convertedVal,
                                        unit, decimals.ToString(), null, null, null);
                                    facts.Add(ele);


                                    if (exportContext.FactToDocInfo != null)
                                    {
                                        WordHelper.ResetParentObject(resultCell, exportContext.WordDoc);
                                        exportContext.FactToDocInfo.Add(new FactDocMappingInfo
                                        {
                                            Fact = ele,
                                            MappedCell = resultCell,
                                        });
                                    }

                                    if (!operateSucceed)
                                    {
                                        if (exportContext.InvalidFacts != null)
                                            exportContext.InvalidFacts.Add(ele);
                                    }
                                }
                            }

                        }
                    }
                }

            }
        }

        /// <summary>
        /// 导出 xbrl 中的 Item
        /// </summary>
        /// <param name="exportContext"></param>
        /// <param name="itemMapping"></param>
        /// <param name="facts"></param>
        /// <param name="tupleCC">内容控件的上一级内容控件</param>
        public static void ExportItemToXbrl2(ExportContext exportContext, XbrlMapping.Item itemMapping, List<XBRLKernel.Fact> facts, ContentControl tupleCC = null)
        {
            XbrlMapping.Item item = itemMapping;
            var xbrl = exportContext.XbrlInstance;

            //获得concept元素
            var concept = xbrl.Taxonomy.GetElement(item.Concept);

            //根据约定ContextRef等于contextid
            var context = xbrl.Contexts.FirstOrDefault(c => c.Id == item.ContextRef);
            var unit = xbrl.Units.FirstOrDefault(u => u.Id == item.UnitRef);

            // Duplicate rule as in ExportItemToXbrl: a valued twin with the same concept, context
            // and unit object skips the mapping, while an empty twin is replaced.
            if (!exportContext.KeepRepeatFact)
            {
                var existItem = facts.FirstOrDefault(f => f is XBRLKernel.Item && f.QualifiedName == item.Concept &&
                    (f as XBRLKernel.Item).ContextRef == context && (f as XBRLKernel.Item).UnitRef == unit) as XBRLKernel.Item;
                if (existItem != null)
                {
                    if (!string.IsNullOrEmpty(existItem.Value))
                        return;
                    else
                        facts.Remove(existItem);
                }
            }

            Range parentRange = null;
            Table parentTable = null;
            if (tupleCC != null)
            {
                parentRange = tupleCC.Range;

                var parentTuple = itemMapping.Parent as XbrlMapping.Tuple;
                if (parentTuple.Type == TupleType.Row)
                {
                    // Expand changes the range taken from tupleCC, so every later InRange check in
                    // this method tests against the full table row.
                    parentRange.Expand(WdUnits.wdRow);

                    using (var tables = parentRange.Tables)
                    {
                        parentTable = tables.FirstOrDefault();
                        if (parentTable != null)
                            WordHelper.ResetParentObject(parentTable, parentRange);
                    }
                }
            }

            var placeholderXCache = exportContext.PlaceholderInfoCache;

            int? decimals = 0;
            var formatSettings = DocumentInfo.Get(exportContext.WordDoc).FormatSettings;
            ItemFormatHelper.GetDecimalsAndFormat(item, concept, formatSettings, out decimals, out var format, out var unitType);
            if (item.IsDirectBinding)
            {
                //直接绑定content control
                using (var cons = exportContext.WordDoc.SelectContentControlsByTag(item.Id))
                {
                    // Every tagged control inside the tuple's row becomes a fact, including ones
                    // that yield null because placeholder text is showing.
                    foreach (ContentControl cc in cons)
                    {
                        var ccRange = cc.Range;
                        if (tupleCC != null)
                        {
                            if (!ccRange.InRange(parentRange))
                            {
                                continue;
                            }
                        }

                        bool operateSucceed = TryGetCCValue(cc, item, exportContext.XbrlInstance.Taxonomy, concept, decimals, unitType,
                            out var newContent);
                        XBRLKernel.Item ele = new XBRLKernel.Item(xbrl, concept, context, newContent,
                            unit, decimals.ToString(), null, null, null);

                        facts.Add(ele);

                        if (exportContext.FactToDocInfo != null)
                        {
                            WordHelper.ResetParentObject(cc, exportContext.WordDoc);
                            exportContext.FactToDocInfo.Add(new FactDocMappingInfo
                            {
                                Fact = ele,
                                MappedCC = cc,
                            });
                        }

                        // 验证失败时，也认为是无效事实
                        if (!operateSucceed)
                        {
                            if (exportContext.InvalidFacts != null)
                                exportContext.InvalidFacts.Add(ele);
                        }
                    }
                }
            }
            else
            {
                //通过占位符查找存储格
                if (!string.IsNullOrEmpty(item.PlaceholderX))
                {
                    List<PlaceholderInfoCache.PlaceholderInfo> placematransitionX = placeholderXCache.Get(item.PlaceholderX);

                    //查找Y标签，索引Y标签应该是专用属性，不应该放PlaceholderXCache
                    bool hashPlaceholderY = !string.IsNullOrEmpty(item.PlaceholderY);
                    List<PlaceholderInfoCache.PlaceholderInfo> placematransitionY = null;
                    if (hashPlaceholderY)
                    {
                        // A named Y placeholder that is nowhere in the cache ends the method;
                        // otherwise Y table ranges are refreshed before they are compared with
                        // each X entry.
                        placematransitionY = placeholderXCache.Get(item.PlaceholderY);
                        if (placematransitionY == null || placematransitionY.Count == 0)
                        {
                            return;
                        }

                        foreach (var transitionY in placematransitionY)
                        {
                            transitionY.ReFetchHostingTableRange();
                        }
                    }

                    foreach (var pX in placematransitionX)
                    {
                        if (tupleCC != null)
                        {
                            if (!pX.HostingTable.Range.InRange(parentRange))
                            {
                                continue;
                            }
                        }

                        var hostingTable = pX.HostingTable;

                        if (hostingTable != null)
                        {
                            PlaceholderInfoCache.PlaceholderInfo matchedY = null;
                            if (hashPlaceholderY)
                            {
                                // Y matches X only when both entries record identical table start
                                // and end offsets.
                                matchedY = placematransitionY.FirstOrDefault
                                    (p => p.HostingTableRangeStart == pX.HostingTableRangeStart && p.HostingTableRangeEnd == pX.HostingTableRangeEnd);
                                if (matchedY == null)
                                {
                                    // 由于文档可能被修改，导致对应表格不是同一个了，此种情况应该跳过
                                    continue;
                                }
                            }

                            // Without Y the value column is the one right after the X label;
                            // example: label in column 1 reads column 2.
                            int rowIndex = pX.RowIndex;
                            //一般而言，取物值Y列标签为空时，默认为X列标签相邻的列，所以+1
                            int colIndex = 1;
                            if (matchedY != null)
                            {
                                colIndex = matchedY.AdjustedColIndex;
                            }
                            else
                            {
                                colIndex = pX.ColIndex + 1;
                            }
                            // GetCell addresses the hosting table directly by row and column, so
                            // unlike ExportItemToXbrl no adjusted column numbering is applied to
                            // the cells here.
                            NetOffice.WordApi.Cell resultCell = WordHelper.GetCell(hostingTable, rowIndex, colIndex);

                            if (resultCell != null)
                            {
                                string val = WordHelper.GetCellValue(resultCell);
                                // Underscore-only or blank text counts as empty, and it is kept
                                // only when KeepEmptyFact is set.
                                val = ResetInvalidFactValue(val);
                                if (exportContext.KeepEmptyFact || !string.IsNullOrEmpty(val))
                                {
                                    bool operateSucceed = true;
                                    string convertedVal = null;
                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        operateSucceed = ItemFormatHelper.TryFormatToRestore(val, concept, exportContext.XbrlInstance.Taxonomy, decimals, unitType, out convertedVal);
                                    }
                                    XBRLKernel.Item ele = new XBRLKernel.Item(xbrl, concept, context, convertedVal,
                                        unit, decimals.ToString(), null, null, null);
                                    facts.Add(ele);

                                    if (exportContext.FactToDocInfo != null)
                                    {
                                        WordHelper.ResetParentObject(resultCell, exportContext.WordDoc);
                                        exportContext.FactToDocInfo.Add(new FactDocMappingInfo
                                        {
                                            Fact = ele,
                                            MappedCell = resultCell,
                                        });
                                    }

                                    if (!operateSucceed)
                                    {
                                        if (exportContext.InvalidFacts != null)
                                            exportContext.InvalidFacts.Add(ele);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (tupleCC != null)
                {
                    // Only a parent row tuple with a found table can supply a value when the item
                    // has no X placeholder.
                    bool hashPlaceholderY = !string.IsNullOrEmpty(item.PlaceholderY);
                    if (parentTable != null)
                    {
                        int colIndex = 0;
                        Cell resultCell = null;
                        if (hashPlaceholderY)
                        {
                            List<PlaceholderInfoCache.PlaceholderInfo> placematransitionY = placeholderXCache.Get(item.PlaceholderY);
                            if (placematransitionY == null || placematransitionY.Count == 0)
                            {
                                return;
                            }

                            foreach (var transitionY in placematransitionY)
                            {
                                transitionY.ReFetchHostingTableRange();
                            }

                            var transitionYRange = parentTable.Range;
                            int hostingTableRangeStart = transitionYRange.Start;
                            int hostingTableRangeEnd = transitionYRange.End;
                            var matchedY = placematransitionY.FirstOrDefault(p => p.HostingTableRangeStart == hostingTableRangeStart && p.HostingTableRangeEnd == hostingTableRangeEnd);

                            if(matchedY == null)
                            {
                                // 由于文档可能被修改，导致对应表格不是同一个了，此种情况应该跳过
                                return;
                            }

                            colIndex = matchedY.AdjustedColIndex;
                            // Cells are compared using the Y entry's adjusted column numbering
                            // when its table cache exists; the first match wins.
                            foreach (Cell cell in parentRange.Cells)
                            {
                                var cellIndex = cell.ColumnIndex;
                                if (matchedY.TableCache != null)
                                {
                                    cellIndex = matchedY.TableCache.GetAdjColIndex(cell.RowIndex, cellIndex);
                                }
                                if (cellIndex == colIndex)
                                {
                                    resultCell = cell;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // No Y placeholder means the first cell of the tuple's row is used.
                            resultCell = parentRange.Cells.FirstOrDefault();
                        }

                        if (resultCell != null)
                        {
                            string val = WordHelper.GetCellValue(resultCell);
                            val = ResetInvalidFactValue(val);
                            {
                                if (exportContext.KeepEmptyFact || !string.IsNullOrEmpty(val))
                                {
                                    bool operateSucceed = true;
                                    string convertedVal = null;
                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        operateSucceed = ItemFormatHelper.TryFormatToRestore(val, concept, exportContext.XbrlInstance.Taxonomy, decimals, unitType, out convertedVal);
                                    }
                                    XBRLKernel.Item ele = new XBRLKernel.Item(xbrl, concept, context, convertedVal,
                                        unit, decimals.ToString(), null, null, null);
                                    facts.Add(ele);


                                    if (exportContext.FactToDocInfo != null)
                                    {
                                        WordHelper.ResetParentObject(resultCell, exportContext.WordDoc);
                                        exportContext.FactToDocInfo.Add(new FactDocMappingInfo
                                        {
                                            Fact = ele,
                                            MappedCell = resultCell,
                                        });
                                    }

                                    if (!operateSucceed)
                                    {
                                        if (exportContext.InvalidFacts != null)
                                            exportContext.InvalidFacts.Add(ele);
                                    }
                                }
                            }

                        }
                    }
                }

            }
        }

        /// <summary>
        /// Reads one content control into the stored XBRL form and returns false only when a
        /// conversion fails or a boolean combo box shows unknown text. Placeholder text counts as
        /// empty (null, true). Text controls and unlisted types are parsed through
        /// TryFormatToRestore. Rich text is parsed only for numeric concepts; otherwise it becomes
        /// joined checkbox labels or HTML. Drop-down lists return the Value of the entry whose text
        /// matches, combo boxes map to "true"/"false" or are formatted, and checkboxes give "true",
        /// "false" or null.
        /// </summary>
        public static bool TryGetCCValue(ContentControl contentControl, XbrlMapping.Item itemMapping, XbrlTaxonomy taxonomy,
            XBRLKernel.Element concept, int? decimals, PRILATO.Common.XbrlMapping.ItemUnit? itemUnit, out string value)
        {
            bool operateSucceed = true;
            WdContentControlType ccType = contentControl.Type;
            value = null;
            if (contentControl.ShowingPlaceholderText)
            {
                //“显示占位符文本”则忽略此条记录，相当于空值
                return true;
            }
            else
            {
                bool needParse = false;
                if (ccType == WdContentControlType.wdContentControlText)
                {
                    needParse = true;
                }
                else if (ccType == WdContentControlType.wdContentControlRichText)
                {
                    // The concept named "OtherUnsignedIntegerUnit" is parsed like a numeric
                    // concept even when IsNumeric returns false.
                    if (concept.IsNumeric() || concept.Name == "OtherUnsignedIntegerUnit")
                    {
                        needParse = true;
                    }
                    else
                    {
                        var range = contentControl.Range;


                        string tmp = range.Text;
                        // For non-numeric rich text, text that is blank or only underscores yields
                        // null before any HTML is built.
                        tmp = ResetInvalidFactValue(tmp);
                        if (string.IsNullOrEmpty(tmp))
                            value = null;
                        else
                        {
                            Range resultRange = range;
                            // Checkbox groups take precedence: HTML is produced only when the
                            // control holds no CheckboxGroup child.
                            if (!TryGetOptionsInRichTextBox(contentControl, out value))
                            {
                                try
                                {
                                    // If HTML extraction throws, the plain text is used with the
                                    // characters listed in ReplaceLowOrderASCIICharacters removed.
                                    value = WordHelper.GetHtmlContent(resultRange, false);
                                }catch
                                {
                                    // 富文本内容导出失败时，清理掉特殊字符后导出文本
                                    value = ReplaceLowOrderASCIICharacters(tmp);
                                }
                            }
                        }
                    }
                }
                else if (ccType == WdContentControlType.wdContentControlDropdownList)
                {
                    using (contentControl.Range)
                    {
                        var txt = contentControl.Range.Text;
                        using (var entries = contentControl.DropdownListEntries)
                        {
                            foreach (ContentControlListEntry entry in entries)
                            {
                                // The shown text is matched case-insensitively against entry
                                // display texts; the stored entry Value is what is exported,
                                // lowercased for BooleanItemType. Text that matches no entry
                                // leaves value null and still returns true.
                                if (string.Equals(entry.Text, txt, StringComparison.OrdinalIgnoreCase))
                                {
                                    value = entry.Value;
                                    if (concept.TypeName.Name == "BooleanItemType" && !string.IsNullOrEmpty(value))
                                        value = value.ToLower();
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (ccType == WdContentControlType.wdContentControlComboBox)
                {
                    using (var range = contentControl.Range)
                    {
                        using (var entriess = contentControl.DropdownListEntries)
                        {
                            string txt = range.Text;
                            if (concept.TypeName.Name == "BooleanItemType" && !string.IsNullOrEmpty(txt))
                            {
                                try
                                {
                                    // The list entries are indexed from 1, so entry 1 maps to
                                    // "true" and entry 2 to "false"; any other text, or a list
                                    // with fewer entries (caught below), marks the value invalid.
                                    if (txt.Trim() == entriess[1].Text)
                                    {
                                        value = "true";
                                    }
                                    else if (txt.Trim() == entriess[2].Text)
                                    {
                                        value = "false";
                                    }
                                    else
                                    {
                                        value = null;
                                        operateSucceed = false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    value = null;
                                    operateSucceed = false;
                                    Logger.LogHelper.LogErrMsg(ex, "读取布尔型下拉选项失败", new object[0]);
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(txt))
                                {
                                    // Non-boolean combo box text is formatted with
                                    // FormatToRestore, which does not report failure, so this path
                                    // never sets operateSucceed to false.
                                    value = ItemFormatHelper.FormatToRestore(txt, concept, taxonomy, decimals);
                                }
                                else
                                    value = null;
                            }
                        }
                    }
                }
                else if (ccType == WdContentControlType.wdContentControlCheckBox)
                {
                    bool? isChecked = WordHelper.GetCCValueBoolean(contentControl);
                    if (isChecked.HasValue)
                        value = isChecked.ToString().ToLower();
                    else
                        value = null;
                }
                else
                {
                    //需要带出decimals
                    needParse = true;
                }
                if (needParse)
                {
                    string str = null;

                    // This check always passes, because the method already returned earlier when
                    // placeholder text was showing.
                    if(!contentControl.ShowingPlaceholderText)
                        str = contentControl.Range.Text;

                    str = ResetInvalidFactValue(str);
                    if (string.IsNullOrEmpty(str))
                        value = null;
                    else
                        operateSucceed = ItemFormatHelper.TryFormatToRestore(str, concept, taxonomy, decimals, itemUnit, out value);
                }
                return operateSucceed;
            }
        }

        /// <summary>
        /// Collects the label text of every checked CheckboxGroup inside the rich-text control and
        /// joins the labels with "、". Each group's first child control must be a checked checkbox
        /// and its second child holds the label. Example: groups checked "X", unchecked "Y" and
        /// checked "Z" give "X、Z". Returns true whenever any group exists, even if none is checked;
        /// value is then an empty string.
        /// </summary>
        private static bool TryGetOptionsInRichTextBox(ContentControl contentControl,out string value)
        {
            value = null;
            bool hasContentCheckBox = false;
            try
            {
                using (var range = contentControl.Range)
                {
                    var array = new List<string>();
                    foreach (ContentControl cc in range.ContentControls)
                    {
                        if (cc.Tag == CheckboxTag)
                        {
                            hasContentCheckBox = true;
                            using (var rangeCC = cc.Range.ContentControls)
                            {
                                // A group with no child controls is skipped but still counts as a
                                // group for the return value.
                                if (rangeCC.Count == 0)
                                {
                                    continue;
                                }
                                var itemCC = rangeCC[1];
                                if (itemCC.Type == WdContentControlType.wdContentControlCheckBox && itemCC.Checked)
                                {
                                    if (rangeCC.Count > 1)
                                    {
                                        array.Add(rangeCC[2].Range.Text);
                                    }
                                }
                            }
                        }
                    }
                    string separator = "、";

                    if (array.Any(o => o.Contains("、")))
                        separator = "、";

                    value = string.Join(separator, array);

                    return hasContentCheckBox;
                }
            }
            catch
            {
                // On an exception the groups found so far decide the result, and value stays null
                // because the join was never reached.
                return hasContentCheckBox;
            }
        }

        /// <summary>
        /// 文档中使用了某些占位字符或空白字符，在导出时需要重置为空
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ResetInvalidFactValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            string trimResult = value.Trim();
            if (trimResult == "_" || string.IsNullOrWhiteSpace(trimResult))
                return string.Empty;
            //  Issue 6190: 使用“_”作为占位符的问题
            else if (trimResult.Trim(new char[] { '_' }).Length == 0)
                return string.Empty;
            return value;
        }

        /// <summary>
        /// 清理文本中的特殊字符
        /// </summary>
        /// <param name="tmp"></param>
        public static string ReplaceLowOrderASCIICharacters(string tmp)
        {
            return Regex.Replace(tmp, @"[↓𝟴ⅱϒⅫⅿⅮⅰⅢⅾⅬⅳⅣ≥⩾]", string.Empty);
        }

        /// <summary>
        /// Used when context placeholders are kept: only the entity identifier of each context is
        /// set to ZhengQuanDaiMa, while ids and periods stay as generated from the mapping.
        /// </summary>
        private static void SetContextIdentifier(XBRLKernel.XbrlInstance xbrlInstance, Document wordDoc)
        {
            DocumentInfo docInfo = DocumentInfo.Get(wordDoc);
            XbrlInfo xbrlInfo = docInfo.XbrlInfo;
            foreach (XBRLKernel.Context context in xbrlInstance.Contexts)
            {
                if (context.Entity != null && context.Entity.Identifier != null)
                    context.Entity.Identifier.Value = xbrlInfo.ZhengQuanDaiMa;
            }
        }

        /// <summary>
        /// Resolves each placeholder context into its real id and period, then removes all but the
        /// first context of each id. A report year below 2000 falls back to the announcement year,
        /// or the current year when no announcement date is set, minus one for code "03". Example:
        /// code "03" with announcement year Y uses Y-1.
        /// </summary>
        private static void ProcessContextAndRef(XBRLKernel.XbrlInstance xbrlInstance, Document wordDoc)
        {
            DocumentInfo docInfo = DocumentInfo.Get(wordDoc);
            XbrlInfo xbrlInfo = docInfo.XbrlInfo;
            int reportYear = xbrlInfo.ReportYear;
            if (reportYear < 2000)
            {
                if (xbrlInfo.GongGaoRiQi != default(DateTime))
                    reportYear = xbrlInfo.GongGaoRiQi.Year;
                else
                    reportYear = DateTime.Now.Year;

                if (docInfo.Config.Code == "03")
                    reportYear--;
            }

            foreach (XBRLKernel.Context context in xbrlInstance.Contexts)
            {
                DateTime startDate, endDate;
                string realContextId;
                // Contexts that ContextHelper cannot resolve keep their id and period; only their
                // identifier is set.
                if (ContextHelper.TryGetRealContextId(wordDoc, context.Id, reportYear, xbrlInfo.GongGaoRiQi, out startDate, out endDate, out realContextId))
                {
                    context.Id = realContextId;
                    // The period type is kept, and only the start and end dates are replaced.
                    context.Period = new XBRLKernel.Period(context.Period.Type, startDate, endDate);
                }
                // Unlike SetContextIdentifier, this does not check Entity or Identifier for null,
                // so every context here must have both.
                context.Entity.Identifier.Value = xbrlInfo.ZhengQuanDaiMa;
            }

            // 移除重复的上下文
            List<XBRLKernel.Context> repeatContexts = new List<XBRLKernel.Context>();
            // Resolution can map several placeholders to the same real id; only the first context
            // of each id stays in the instance.
            foreach (var group in xbrlInstance.Contexts.GroupBy(ctx => ctx.Id))
            {
                if (group.Count() > 1)
                    repeatContexts.AddRange(group.Skip(1));
            }
            foreach (var context in repeatContexts)
            {
                xbrlInstance.Contexts.Remove(context);
            }
        }

        /// <summary>
        /// Adds announcement number, announcement date and report date facts at top level when they
        /// are missing. Each element is looked up under the main prefix and then the fallback
        /// prefix. The number uses the date fact's context or the latest instant context, the
        /// announcement date uses the number fact's context or the latest duration context, and the
        /// report date uses the latest duration context.
        /// </summary>
        private static void AddReportSNAndDate(XBRLKernel.XbrlInstance xbrlInstance, Document wordDoc)
        {
            // A new XbrlInfo is built from the document here rather than taken from DocumentInfo.
            XbrlInfo xbrlInfo = new XbrlInfo(wordDoc);
            XBRLKernel.Fact snFact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == AnnouncementNumberName);
            XBRLKernel.Fact dateFact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == AnnouncementDateName);
            XBRLKernel.Fact reportDateFact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == ReportDateName);

            // The number is added only when the document has one; an empty number adds nothing.
            if (snFact == null && !string.IsNullOrEmpty(xbrlInfo.GongGaoBianHao))
            {
                var element = xbrlInstance.Taxonomy.GetElement(ElementPrefix, AnnouncementNumberName);
                if (element == null)
                    element = xbrlInstance.Taxonomy.GetElement(FallbackElementPrefix, AnnouncementNumberName);
                if (element != null)
                {
                    XBRLKernel.Context context;
                    if (dateFact != null)
                        context = (dateFact as XBRLKernel.Item).ContextRef;
                    else
                        context = GetLatestInstantContext(xbrlInstance);

                    if (context != null)
                    {
                        snFact = new XBRLKernel.Item(xbrlInstance, element, context, xbrlInfo.GongGaoBianHao, null, null, null, null, null);
                        xbrlInstance.Facts.Add(snFact);
                    }
                }
            }

            if (dateFact == null && xbrlInfo.GongGaoRiQi != default(DateTime))
            {
                var element = xbrlInstance.Taxonomy.GetElement(ElementPrefix, AnnouncementDateName);
                if (element == null)
                    element = xbrlInstance.Taxonomy.GetElement(FallbackElementPrefix, AnnouncementDateName);
                if (element != null)
                {
                    XBRLKernel.Context context = null;
                    // snFact may be the fact just added above, so a newly created number and date
                    // share one context.
                    if (snFact != null)
                        context = (snFact as XBRLKernel.Item).ContextRef;
                    else
                        context = GetLatestDurationContext(xbrlInstance);

                    if (context != null)
                    {
                        xbrlInstance.Facts.Add(new XBRLKernel.Item(xbrlInstance, element, context, xbrlInfo.GongGaoRiQi.ToString("yyyy-MM-dd HH:mm:ss"), null, null, null, null, null));
                    }
                }
            }

            if (reportDateFact == null)
            {
                var element = xbrlInstance.Taxonomy.GetElement(ElementPrefix, ReportDateName);
                if (element == null)
                    element = xbrlInstance.Taxonomy.GetElement(FallbackElementPrefix, ReportDateName);
                if (element != null)
                {
                    DateTime reportDate = xbrlInfo.GongGaoRiQi;
                    XBRLKernel.Context context = GetLatestDurationContext(xbrlInstance);
                    if (context != null)
                    {
                        // With no announcement date, the report date falls back to the end date of
                        // the latest duration context. Both dates use the "yyyy-MM-dd HH:mm:ss"
                        // form.
                        if (reportDate == default(DateTime))
                            reportDate = context.Period.EndDate;

                        xbrlInstance.Facts.Add(new XBRLKernel.Item(xbrlInstance, element, context, reportDate.ToString("yyyy-MM-dd HH:mm:ss"), null, null, null, null, null));
                    }
                }
            }
        }

        /// <summary>
        /// Writes the financial statement type into the FinancialStatement fact. The value is the
        /// EleValue of the condition item whose Value equals XbrlInfo.FinacialStatement; without
        /// such a condition or item, nothing changes. A missing fact is created in the latest
        /// duration context.
        /// </summary>
        private static void SetFinacialStatement(XBRLKernel.XbrlInstance xbrlInstance, Document wordDoc)
        {
            DocumentInfo docInfo = DocumentInfo.Get(wordDoc);
            if (docInfo.Config != null && docInfo.Config.Conditions != null)
            {
                var condition = docInfo.Config.Conditions.FirstOrDefault(c => c.Name == FinancialStatementCondition);
                if (condition != null && condition.Items != null)
                {
                    var conditionItem = condition.Items.FirstOrDefault(c => c.Value == docInfo.XbrlInfo.FinacialStatement);
                    if (conditionItem != null)
                    {
                        XBRLKernel.Item fact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == FinancialStatementName) as XBRLKernel.Item;
                        XBRLKernel.Context context = GetLatestDurationContext(xbrlInstance);
                        if (fact == null)
                        {
                            var element = xbrlInstance.Taxonomy.GetElement(ElementPrefix, FinancialStatementName);
                            if (element == null)
                                element = xbrlInstance.Taxonomy.GetElement(FallbackElementPrefix, FinancialStatementName);
                            if (element != null)
                            {
                                fact = new XBRLKernel.Item(xbrlInstance, element, context, conditionItem.EleValue, null, null, null, null, null);
                                xbrlInstance.Facts.Add(fact);
                            }
                        }
                        else
                        {
                            // An existing fact is replaced by a new Item with the same element and
                            // context, so it moves to the end of the top-level fact list.
                            var element = fact.SchemaElement;
                            context = fact.ContextRef;
                            xbrlInstance.Facts.Remove(fact);
                            fact = new XBRLKernel.Item(xbrlInstance, element, context, conditionItem.EleValue, null, null, null, null, null);
                            xbrlInstance.Facts.Add(fact);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the value of an existing ReporterCode fact with ZhengQuanDaiMa; when no such
        /// fact exists, none is added.
        /// </summary>
        private static void SetBaoGaoYiWuRenDaiMa(XBRLKernel.XbrlInstance xbrlInstance, Document wordDoc)
        {
            XbrlInfo xbrlInfo = new XbrlInfo(wordDoc);
            XBRLKernel.Item item = xbrlInstance.Facts.FirstOrDefault(f => f.Name == ReporterCodeName) as XBRLKernel.Item;
            if (item != null)
            {
                item.Value = xbrlInfo.ZhengQuanDaiMa;
            }
        }

        /// <summary>
        /// Returns the instant context with the latest instant date, or null when there is none;
        /// the strict comparison keeps the first of equal dates.
        /// </summary>
        private static XBRLKernel.Context GetLatestInstantContext(XBRLKernel.XbrlInstance xbrlInstance)
        {
            XBRLKernel.Context latest = null;
            foreach (XBRLKernel.Context context in xbrlInstance.Contexts)
            {
                if (context.Period.Type == ContextPeriodType.Instant)
                {
                    if (latest == null)
                        latest = context;
                    else if (latest.Period.InstantDate < context.Period.InstantDate)
                        latest = context;
                }
            }
            return latest;
        }

        /// <summary>
        /// Returns the duration context with the latest end date, or null when there is none; ties
        /// keep the first context met.
        /// </summary>
        private static XBRLKernel.Context GetLatestDurationContext(XBRLKernel.XbrlInstance xbrlInstance)
        {
            XBRLKernel.Context latest = null;
            foreach (XBRLKernel.Context context in xbrlInstance.Contexts)
            {
                if (context.Period.Type == ContextPeriodType.Duration)
                {
                    if (latest == null)
                        latest = context;
                    else if (latest.Period.EndDate < context.Period.EndDate)
                        latest = context;
                }
            }
            return latest;
        }

        // 准备文件路径
        static bool GetExportFileNames(Document wordDoc, DateTime now, DateTime reportDate, out string targetWordFullPath, out string targetPdfFullPath, out string targetXbrlFullPath)
        {
            targetWordFullPath = null;
            targetPdfFullPath = null;
            targetXbrlFullPath = null;
            string fileName = null;

            DocumentInfo docInfo = DocumentInfo.Get(wordDoc);
            var xbrlInfo = docInfo.XbrlInfo;

            if (xbrlInfo.ReportType == PRILATO.Common.ReportType.Regular)
            {
                // Regular reports date the XBRL name by period end: code "03" uses 31 December of
                // ReportYear, or of the year before reportDate when ReportYear is 0; code "01"
                // uses 30 June of ReportYear or of reportDate's year. Other regular codes keep
                // reportDate.
                if (xbrlInfo.ReportCode == "03")
                {
                    int yr = xbrlInfo.ReportYear;
                    // 以业务数据中的报告期末日期为准
                    if (yr == 0) yr = reportDate.Year - 1;
                    reportDate = new DateTime(yr, 12, 31);
                }
                else if (xbrlInfo.ReportCode == "01")
                {
                    int yr = xbrlInfo.ReportYear;
                    if (yr == 0) yr = reportDate.Year;
                    reportDate = new DateTime(yr, 6, 30);
                }
            }
            else
            {
                // Non-regular reports use the announcement date when it is set, otherwise the
                // export time passed in.
                if (xbrlInfo.GongGaoRiQi != DateTime.MinValue)
                    reportDate = xbrlInfo.GongGaoRiQi;
            }

            fileName = string.Format("{0}-{1}-{2:yyyyMMdd}-模板生成{3}", xbrlInfo.ZhengQuanDaiMa, xbrlInfo.ReportCode, reportDate, ".xbrl");

            string docPath = wordDoc.Path;
            // DirectoryInfo normalises the document directory to a full path; for a document that
            // has never been saved the path stays empty and the targets become relative.
            if (!string.IsNullOrEmpty(docPath))
                docPath = new DirectoryInfo(docPath).FullName;
            string docName = wordDoc.Name;
            string folderName = string.Format("{0}-{1}", Path.GetFileNameWithoutExtension(docName), now.ToString("yyyyMMddHHmmss"));

            targetXbrlFullPath = Path.Combine(docPath, folderName, fileName);

            string pdfName = Path.GetFileNameWithoutExtension(docName) + "-模板生成.pdf";
            targetWordFullPath = Path.Combine(docPath, folderName, docName);
            targetPdfFullPath = Path.Combine(docPath, folderName, pdfName);
            
            if (IsFileFree(targetXbrlFullPath) && IsFileFree(targetWordFullPath) && IsFileFree(targetPdfFullPath))
            {                
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// A path counts as free when the file does not exist or WinAPI reports it not opened. A
        /// busy file shows its own warning on every call, so each caller may show several messages.
        /// </summary>
        static bool IsFileFree(string filePath)
        {
            if (File.Exists(filePath) && WinAPI.IsFileOpened(filePath))
            {

                PRILATO.Common.WordAddin.MessageBoxHelper.Show(string.Format("文件 \"{0}\" 已被打开，请关闭后再重试。", filePath), "文件已被打开",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts the document to PDF with custom values and returns false after logging and a
        /// message when anything throws. Author is always set to "-". Report documents also carry
        /// XbrlMD5 (when given), export time, type code, report date, company code, announcement
        /// date and the full XBRL text.
        /// </summary>
        internal static bool ExportPdf(Document wordDoc, string targetPdfFilePath, string xbrlFilePath, string xbrlMd5)
        {
            using (new ProcessTimer(Logger.LogHelper, "导出PDF", 0))
            {
                bool operationSucceed = false;
                try
                {
                    DocumentInfo docInfo = DocumentInfo.Get(wordDoc);
                    ReportConfig reportConfig = docInfo.Config;
                    XbrlInfo xbrlInfo = docInfo.XbrlInfo;
                  
                    //文件属性
                    Dictionary<string, string> props = new Dictionary<string, string>();
                    //如果不设置，Author将被自动默认为"Microsoft"（Microsoft Office的制造商）
                    props["Author"] = "-";
                    if (docInfo.IsReport)
                    {
                        //xbrl的md5值
                        if (!string.IsNullOrEmpty(xbrlMd5))
                            props["XbrlMD5"] = xbrlMd5;
                        props["ExportTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        props["ReportTypeCode"] = reportConfig.Code;
                        string v = string.Empty;
                        // Only years strictly between 1900 and 3000 produce a ReportDate: 31
                        // December for code "03", 30 June for "01", the announcement date for
                        // other codes. Out of range it stays empty, and CovertWordDocToPDF then
                        // skips it.
                        if (xbrlInfo.ReportYear > 1900 && xbrlInfo.ReportYear < 3000)
                        {
                            DateTime yearTime = new DateTime();
                            if (reportConfig.Code == "03")
                                yearTime = new DateTime(xbrlInfo.ReportYear, 12, 31);
                            else if (reportConfig.Code == "01")
                                yearTime = new DateTime(xbrlInfo.ReportYear, 6, 30);
                            else
                                yearTime = xbrlInfo.GongGaoRiQi;

                            v = yearTime.ToString("yyyy-MM-dd HH:mm:ss");
                        }

                        props["ReportDate"] = v;
                        props["CompanyCode"] = xbrlInfo.ZhengQuanDaiMa;
                        props["AnnounceDate"] = xbrlInfo.GongGaoRiQi.ToString("yyyy-MM-dd HH:mm:ss");

                        if (!string.IsNullOrEmpty(xbrlFilePath))
                            props["Xbrl"] = File.ReadAllText(xbrlFilePath, Encoding.UTF8);
                        props["ReportTypeCode"] = reportConfig.Code;
                    }
                                                            
                    CovertWordDocToPDF(wordDoc, targetPdfFilePath, props);

                    operationSucceed = true;
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex);
                    operationSucceed = false;

                    PRILATO.Common.WordAddin.MessageBoxHelper.Show("创建PDF文件失败，请检查文档占位符填写情况，Word文档版本及安装相应更新档。");
                }

                return operationSucceed;
            }
        }

        // Word转PDF
        static void CovertWordDocToPDF(Document wordDoc, string exportFilePath, IDictionary<string, string> customValues)
        {
            if (File.Exists(exportFilePath) && WinAPI.IsFileOpened(exportFilePath))
                throw new Exception(string.Format("文件 \"{0}\" 已被其他程序打开", exportFilePath));

            using (new ProcessTimer(Logger.LogHelper, "【子过程】转换PDF格式", 0))
            {

                if (customValues != null && customValues.Count > 0)
                {
                    string tempPath = System.IO.Path.GetTempFileName();
                    wordDoc.ExportAsFixedFormat(tempPath, WdExportFormat.wdExportFormatPDF);

                    using (PdfDocument document = PdfReader.Open(tempPath, PdfDocumentOpenMode.Modify))
                    {
                        foreach (var val in customValues)
                        {
                            if (!string.IsNullOrEmpty(val.Value))
                            {
                                // Keys listed in pdfKeys become PDF string entries; all others,
                                // such as the large Xbrl text, are stored as UTF-8 byte custom
                                // values.
                                if (pdfKeys.Contains(val.Key))
                                    document.CustomValues.Elements.SetString(PdfKeysPrefix + val.Key, val.Value);
                                else
                                    document.CustomValues[PdfKeysPrefix + val.Key] = new PdfCustomValue(Encoding.UTF8.GetBytes(val.Value));
                            }
                        }
                        document.Save(exportFilePath);
                    }
                }
                else
                {
                    wordDoc.ExportAsFixedFormat(exportFilePath, WdExportFormat.wdExportFormatPDF);
                }
            }
        }

        /// <summary>
        /// Appends the PDF hash as an XML comment after the existing file content, in UTF-8, and
        /// returns false after logging any I/O error.
        /// </summary>
        internal static bool AppendPdfMd5ToXbrl(string xbrlPath, string pdfMd5)
        {
            try
            {
                File.AppendAllText(xbrlPath, string.Format("<!--Pdf MD5:{0} -->", pdfMd5), Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes the file when the path is non-empty and exists; this try has no catch, so an
        /// exception from File.Delete reaches the caller.
        /// </summary>
        private static void TryDelFile(string fileName)
        {
            try
            {
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                    File.Delete(fileName);
            }
            finally
            { }
        }
    }
}
