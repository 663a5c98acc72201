/*
 * Reads cell values out of one Word report document and writes them as XBRL facts into another.
 * Both documents are cut into fragments at their outline headings. Fragments are paired by their
 * heading text with numbering stripped, using the enclosing top-level heading to choose when a
 * title repeats. Tables inside paired fragments are paired by position, and content controls in
 * the target's tables, looked up in the target's XbrlMapping, name the element, context, unit and
 * precision that each matching source cell feeds. The facts go into an instance built from the
 * target's report template, which is saved to a temporary file and loaded back through
 * ImportXbrlFunc.ImportXbrl while ImportXbrlFunc.IsImportingXbrl is set.
 */
using IxlaLix.ReportSystem.Common;
using DocumentFormat.OpenXml.Vml.Wordprocessing;
using HtmlAgilityPack;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.IO;
using NetOffice.OfficeApi;
using XBRLKernel;
using MessageBox = System.Windows.Forms.MessageBox;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Holds only static members. The one piece of shared state it touches is the static
    /// ImportXbrlFunc.IsImportingXbrl flag. Both public entry points set that flag before calling
    /// the private Import and clear it in their finally blocks.
    /// </summary>
    public class ParseCleanDocFunc
    {
        /// <summary>
        /// 解析电子底稿
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Parse(NetOffice.WordApi.Document wordDoc)
        {
            // Entry point where the user picks a configuration in a dialog. The template named by
            // that configuration becomes the target, and wordDoc becomes the source the values are
            // read from.
            var frmParseCleanDoc = new ParseCleanDoc();
            frmParseCleanDoc.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var wordApp = wordDoc.Application;

            // When a Word window handle is found, the WPF dialog gets it as owner so the modal
            // dialog is tied to Word. A zero handle leaves the dialog unowned.
            var activeWindowHwnd = WordHelper.GetActiveWordHwnd(wordApp);
            if (activeWindowHwnd != (IntPtr)0)
            {
                var helper = new System.Windows.Interop.WindowInteropHelper(frmParseCleanDoc);
                helper.Owner = activeWindowHwnd;
            }

            // Nothing below runs unless the dialog returns true and a configuration was chosen, so
            // cancelling changes neither the document nor the view.
            if (frmParseCleanDoc.ShowDialog() == true && frmParseCleanDoc.SelectedConfig != null)
            {
                // The view flag is captured before it is forced on, so the finally block can put
                // it back.
                var showHiddenText = wordDoc.ActiveWindow.View.ShowHiddenText;
                try
                {
                    var selectedConfig = frmParseCleanDoc.SelectedConfig;

                    // The template is looked up under the program location's Templates folder. A
                    // missing file throws, the catch shows the message, and finally still restores
                    // the Word settings.
                    var cleanDocPath = Path.Combine(ApplicationHelper.GetProgramLocation(), "Templates", selectedConfig.WordTemplateFileName);
                    if (!File.Exists(cleanDocPath))
                    {
                        throw new Exception(string.Format("电子底稿模板文件<{0}>不存在！", cleanDocPath));
                    }

                    // Screen updating, hidden-text display and the wait cursor are all changed
                    // here, and the finally block undoes each of them whatever the outcome.
                    wordApp.ScreenUpdating = false;
                    wordDoc.ActiveWindow.View.ShowHiddenText = true;
                    wordApp.System.Cursor = WdCursorType.wdCursorWait;

                    // Documents.Add creates a new document based on the template rather than
                    // opening the template itself. It is passed to Import as the first (target)
                    // argument and wordDoc as the second (source). Mappings and controls therefore
                    // come from the template-based document, and the values come from the document
                    // the user had open.
                    using (var cleanDoc = wordApp.Documents.Add(cleanDocPath))
                    {
                        // The chosen financial statement is stored on the new document's context.
                        // Active paragraphs are loaded only when that value is not blank, and the
                        // linked-control relations are updated before any import runs.
                        var context = DocumentContext.GetContext(cleanDoc);
                        context.FinacialStatement = frmParseCleanDoc.SelectedFinacialStatement;
                        if (!string.IsNullOrWhiteSpace(context.FinacialStatement))
                        {
                            ActiveParaFunc.LoadActivePara(cleanDoc);
                        }

                        ContentControlRelationFunc.Update(cleanDoc, true); // 更新联动关系

                        // The flag stays set for the whole Import call and is cleared in finally
                        // even when Import throws.
                        ImportXbrlFunc.IsImportingXbrl = true;
                        Import(cleanDoc, wordDoc);
                    }

                    // The success message is shown only when Import returns without an exception.
                    // Any exception is reported through its message text alone.
                    MessageBox.Show("导入电子底稿成功！");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    ImportXbrlFunc.IsImportingXbrl = false;
                    wordApp.ScreenUpdating = true;
                    wordApp.System.Cursor = WdCursorType.wdCursorNormal;

                    // Restoring is needed only when the view had hidden text off. If it was
                    // already on, the forced value equals the original.
                    if (!showHiddenText)
                    {
                        wordDoc.ActiveWindow.View.ShowHiddenText = showHiddenText;
                    }
                }
            }
        }



        /// <summary>
        /// 解析电子底稿
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Import(NetOffice.WordApi.Document wordDoc, string cleanDocPath)
        {
            // Entry point for a source file given by path. Here wordDoc is the target whose
            // mappings are used, and the opened file supplies the values.
            var showHiddenText = wordDoc.ActiveWindow.View.ShowHiddenText;
            try
            {
                wordDoc.Application.ScreenUpdating = false;
                wordDoc.ActiveWindow.View.ShowHiddenText = true;
                wordDoc.Application.System.Cursor = WdCursorType.wdCursorWait;

                // The opened source also shows hidden text, so its cell ranges are read under the
                // same view setting as the target.
                using (var cleanDoc = wordDoc.Application.Documents.Open(cleanDocPath))
                {
                    cleanDoc.ActiveWindow.View.ShowHiddenText = true;
                    ImportXbrlFunc.IsImportingXbrl = true;
                    Import(wordDoc, cleanDoc);

                    // Close(false) closes the source without saving, so the Word comments that the
                    // export adds to its cells are not written back to the file.
                    cleanDoc.Close(false);
                }

                MessageBox.Show("导入电子底稿成功！");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                ImportXbrlFunc.IsImportingXbrl = false;
                wordDoc.Application.ScreenUpdating = true;
                wordDoc.Application.System.Cursor = WdCursorType.wdCursorNormal;

                if (!showHiddenText)
                {
                    wordDoc.ActiveWindow.View.ShowHiddenText = showHiddenText;
                }
            }
        }


        /// <summary>
        /// 解析电子底稿
        /// 原理：解析没有内容的电子底稿，将获取到的XBRL数据导入到被导入的文档中
        /// </summary>
        /// <param name="thisDoc">被导入的文档</param>
        /// <param name="cleanDoc">模板文档</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Import(NetOffice.WordApi.Document thisDoc, NetOffice.WordApi.Document cleanDoc)
        {
            // Both documents are split the same way, so titles from the two sides are stripped by
            // the same rules before they are compared.
            var thisDocFragments = GetDocFragments(thisDoc);
            var cleanDocFragments = GetDocFragments(cleanDoc);
            //将thisDocFragments和cleanDocFragments按照parent标题一一对应起来
            var matchedDocFragments = GetMatchedDocFragments(cleanDocFragments, thisDocFragments);

            // The instance starts with contexts but no facts. Every fact added below comes from
            // the source cells.
            var xbrlInstance = GenerateEmptyXbrlInstance(thisDoc);
            // One mapping object, built from the target, is shared by all fragments. It is the
            // only source of element, context, unit and precision information.
            var xbrlMapping = new XbrlMapping(thisDoc);
            // Fragments are exported in source order. Each export appends to the same instance.
            foreach (var matchedFragment in matchedDocFragments)
            {
                ExportFragment(matchedFragment.DocFragment, matchedFragment.CleanDocFragment, xbrlInstance, xbrlMapping);
            }

            // Read from the target before the header fields are overwritten further down.
            var xbrlInfo = new XbrlInfo(thisDoc);

            //保存xbrlInstance到本地临时文件
            var tempFolder = System.IO.Path.GetTempPath();
            // The name uses the XbrlInfo read from thisDoc before the template values are copied
            // in below, plus the current time. Its date part (yyyyMMdd, as GetInfoFromInstanceFileName
            // reads it) carries the year ProcessContextAndRef resolves the contexts with, since
            // ImportXbrl turns them back into placeholders with that year.
            var fileName = string.Format("{0}_{1}_{2}1231_{3:yyyyMMddHHmmss}.xml.paste", xbrlInfo.ZhengQuanDaiMa, xbrlInfo.ReportCode, XbrlUtils.GetReportYear(xbrlInfo), DateTime.Now);

            // The file goes into the user's temp folder and is deleted at the end of this method.
            var xbrlFile = Path.Combine(tempFolder, fileName);
            // This must run before ToXml, because the saved XML reflects the instance exactly as
            // it stands at that point.
            XbrlUtils.ProcessContextAndRef(xbrlInstance, thisDoc);
            var xbrlFileContent = xbrlInstance.ToXml();
            xbrlFileContent.Save(xbrlFile);

            //导入Xbrl文件
            ImportXbrlFunc.ImportXbrl(thisDoc, xbrlFile);


            //将模板文件中的XBRL信息填写回thisDoc
            var templateXbrlInfo = XbrlInfo.TryGet(cleanDoc);
            // When the source carries its own XbrlInfo, its six header fields replace the target's
            // values. Otherwise the values are looked for among the exported facts.
            if (templateXbrlInfo != null)
            {
                xbrlInfo.ReportYear = templateXbrlInfo.ReportYear;
                xbrlInfo.GongGaoBianHao = templateXbrlInfo.GongGaoBianHao;
                xbrlInfo.GongGaoRiQi = templateXbrlInfo.GongGaoRiQi;
                xbrlInfo.ZhengQuanDaiMa = templateXbrlInfo.ZhengQuanDaiMa;
                xbrlInfo.ZhengQuanJianChen = templateXbrlInfo.ZhengQuanJianChen;
                xbrlInfo.ZhuBanQuanShang = templateXbrlInfo.ZhuBanQuanShang;
            }
            else
            {
                GetXbrlInfoFromXbrlInstance(xbrlInfo, xbrlInstance);
            }

            // Template and Version are set from the target and the configuration in both branches,
            // and then everything is written into the target document.
            xbrlInfo.Template = WordHelper.GetTemplateName(thisDoc);
            xbrlInfo.Version = IxlaLix.ReportSystem.Common.Configuration.GetTemplateVersion();
            xbrlInfo.SaveToWord(thisDoc);
            // A failed delete is ignored, so a temp file that cannot be removed does not turn a
            // completed import into an error.
            try
            {
                File.Delete(xbrlFile);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fallback for the header fields when the source document has no XbrlInfo. It searches
        /// only the instance's top-level facts, by element name. FirstOrDefault takes the first
        /// fact with that name, and the cast to Item gives null when that fact is not an Item; in
        /// that case the field keeps the value XbrlInfo read from the target. The same rule applies
        /// when no fact has the name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetXbrlInfoFromXbrlInstance(XbrlInfo xbrlInfo, XbrlInstance xbrlInstance)
        {
            //从Facts中获取报告年度，证券简称，证券代码，主板权商
            var reportDateFact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == "报告年度") as XBRLKernel.Item;
            if (reportDateFact != null)
            {
                // Only the first run of digits is used. For example, "ab123cd" gives 123 and
                // "12a34" gives 12. A value with no digits leaves ReportYear unchanged.
                var match = Regex.Match(reportDateFact.Value, @"\d+");
                if (match.Success)
                {
                    xbrlInfo.ReportYear = int.Parse(match.Value);
                }
            }

            var zhengQuanJianChenFact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == "证券简称") as XBRLKernel.Item;
            if (zhengQuanJianChenFact != null)
            {
                xbrlInfo.ZhengQuanJianChen = zhengQuanJianChenFact.Value;
            }

            var zhengQuanDaiMaFact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == "证券代码") as XBRLKernel.Item;
            if (zhengQuanDaiMaFact != null)
            {
                xbrlInfo.ZhengQuanDaiMa = zhengQuanDaiMaFact.Value;
            }

            var zhuBanQuanShangFact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == "主板权商") as XBRLKernel.Item;
            if (zhuBanQuanShangFact != null)
            {
                xbrlInfo.ZhuBanQuanShang = zhuBanQuanShangFact.Value;
            }
        }

        /// <summary>
        /// 自动生成一个空白的XbrlInstance文件
        /// 1.使用关联文档模板
        /// 2.自动填写ContextId
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static XbrlInstance GenerateEmptyXbrlInstance(NetOffice.WordApi.Document wordDoc)
        {
            // The template comes from the target's report configuration, and its contexts are
            // filled in from the target's mapping before any fact exists.
            var template = new XbrlTemplate(DocumentContext.GetContext(wordDoc).ReportConfig);
            string xbrlInstanceContent = XbrlUtils.FillContextFromMappingToTemplate(new XbrlMapping(wordDoc), template.XbrlInstanceTemplateContent);

            // XbrlInstance is built from a file path, so the filled text is written to a temporary
            // file as UTF-8 first.
            var xbrlInstanceFile = Path.GetTempFileName();
            File.WriteAllText(xbrlInstanceFile, xbrlInstanceContent, System.Text.Encoding.UTF8);

            var xbrlInstance = new XbrlInstance(xbrlInstanceFile);
            // Only Facts is cleared. The contexts filled in above stay, so the exported facts can
            // refer to them by id.
            xbrlInstance.Facts.Clear(); //删除所有的Fact

            return xbrlInstance;
        }


        /// <summary>
        /// 获取所有等待匹配的文档片段
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<DocFragment> GetDocFragments(NetOffice.WordApi.Document wordDoc)
        {
            //初始化标题
            var docFragments = new List<DocFragment>();
            // Collects every paragraph whose outline level is not body text, in document order.
            // These are the headings that bound the fragments.
            var paraInfos = new List<ParaInfo>();
            foreach (NetOffice.WordApi.Paragraph para in wordDoc.Paragraphs)
            {
                WdOutlineLevel lv = para.Format.OutlineLevel;
                if (lv != WdOutlineLevel.wdOutlineLevelBodyText)
                {
                    paraInfos.Add(new ParaInfo()
                    {
                        Level = (int)lv,
                        Para = para
                    });
                }
            }


            // After the ascending sort, topLevel is the smallest level number present, which is
            // the highest heading level in Word's outline numbering. For example, levels 2, 3 and
            // 4 give topLevel 2.
            var levels = paraInfos.Select(p => p.Level).Distinct().ToList();
            levels.Sort();
            var topLevel = levels.First();
            // Each heading except the last produces a fragment that runs up to the next heading.
            // The last heading is handled after this loop.
            if (paraInfos.Count > 1)
            {
                for (int i = 0; i < paraInfos.Count - 1; i++)
                {
                    // The content runs from one character after this heading to one character
                    // before the next one. For example, a heading ending at 100 and a next heading
                    // starting at 150 give the range 101 to 149.
                    var thisTitleRangeStart = paraInfos[i].Para.Range.End + 1;
                    var nextTitleRangeStart = paraInfos[i + 1].Para.Range.Start - 1;

                    // When the next heading starts within a character of this one's end, there is
                    // no content, and the heading yields no fragment.
                    if (thisTitleRangeStart < nextTitleRangeStart)
                    {
                        var title = GetTitle(paraInfos[i].Para);
                        // A heading whose stripped title is empty yields no fragment, so it can
                        // never be matched.
                        if (!string.IsNullOrEmpty(title))
                        {
                            string firstLevelTitle = null;
                            // A heading that is not at top level takes its FirstLevelTitle from
                            // the nearest earlier top-level heading. FirstLevelTitle stays null
                            // when none precedes it. A top-level heading uses its own title.
                            if (paraInfos[i].Level != topLevel)
                            {
                                var firstPara = GetFirstLvPara(paraInfos, paraInfos[i], i, topLevel);
                                if (firstPara != null)
                                {
                                    firstLevelTitle = GetTitle(firstPara.Para);
                                }
                                else
                                {
                                    firstLevelTitle = null;
                                }
                            }
                            else
                            {
                                firstLevelTitle = title;
                            }

                            var contentRange = wordDoc.Range(thisTitleRangeStart, nextTitleRangeStart);
                            var docFragment = new DocFragment() { Title = title, ContentRange = contentRange, FirstLevelTitle = firstLevelTitle };

                            docFragments.Add(docFragment);
                        }
                    }
                }
            }

            // The last heading's fragment runs from one character after it to the end of the
            // document, and it is kept only when that span is not empty.
            if (paraInfos.Count > 0)
            {
                //获取最后一个章节片段
                var lastParaInfo = paraInfos.Last();
                var lastTitleRangeStart = lastParaInfo.Para.Range.End + 1;
                var titleRangeEnd = wordDoc.Range().End;
                if (lastTitleRangeStart < titleRangeEnd)
                {
                    var title = GetTitle(lastParaInfo.Para);
                    if (!string.IsNullOrEmpty(title))
                    {
                        if (lastParaInfo.Level != topLevel)
                        {
                            var firstPara = GetFirstLvPara(paraInfos, lastParaInfo, paraInfos.Count - 1, topLevel);
                            if (firstPara != null)
                            {
                                var t = GetTitle(firstPara.Para);
                            }
                        }

                        var contentRange = wordDoc.Range(lastTitleRangeStart, titleRangeEnd);
                        // FirstLevelTitle is not set on this last fragment. When its title is
                        // shared with others, GetMatchedDocFragments can pair it only with a
                        // fragment whose FirstLevelTitle is also null.
                        var docFragment = new DocFragment() { Title = title, ContentRange = contentRange };

                        docFragments.Add(docFragment);
                    }
                }
            }

            return docFragments;
        }

        /// <summary>
        /// Walks backward from the entry before paraIndex and returns the closest entry at
        /// topLevel. It returns null for index 0 or when no earlier entry is at top level.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ParaInfo GetFirstLvPara(List<ParaInfo> allParas, ParaInfo para, int paraIndex, int topLevel)
        {
            if (paraIndex > 0)
            {
                for (int i = paraIndex - 1; i >= 0; i--)
                {
                    if (allParas[i].Level == topLevel)
                    {
                        return allParas[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// When the heading paragraph contains content controls, only the first paragraph of the
        /// first control's range supplies the text (Word collections are 1-based), so text outside
        /// that control is ignored. Either way the numbering is stripped afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetTitle(NetOffice.WordApi.Paragraph para)
        {
            if (para.Range.ContentControls.Any())
            {
                return GetTitleWithoutNumber(para.Range.ContentControls[1].Range.Paragraphs[1].Range.Text);
            }
            else
            {
                return GetTitleWithoutNumber(para.Range.Text);
            }
        }

        /// <summary>
        /// Null or empty input comes back unchanged. Otherwise seven replacements run in a fixed
        /// order, and that order matters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetTitleWithoutNumber(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                return title;
            }
            else
            {
                //去掉开头的[一二三四五六七八九十]+、和1.1.1Text这样的序号
                return Regex.Replace(
                    Regex.Replace(
                        Regex.Replace(
                            Regex.Replace(
                                Regex.Replace(
                                    Regex.Replace(
                                        Regex.Replace(title, @"[0-9]+(\.[0-9]+)+"
                                        , ""), @"^[一二三四五六七八九十百千万]+、", ""), @"^附注", ""), @"^\([一二三四五六七八九十百千万]+\)", ""), @"^[\t]+", ""), @"^[\x20]+", ""), @"[\x20]+\r$", "");
            }
        }

        /// <summary>
        /// Produces one pair per source fragment that finds a partner in the target list, in source
        /// order. A target fragment can be paired with several source fragments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<MatchedDocFragment> GetMatchedDocFragments(List<DocFragment> cleanDocFragments, List<DocFragment> docFragments)
        {
            var result = new List<MatchedDocFragment>();
            foreach (var cleanDocFragment in cleanDocFragments)
            {
                var sameTitleDocFragments = docFragments.Where(f => f.Title == cleanDocFragment.Title).ToList();
                DocFragment matchedDocFragment = null;
                // When exactly one target fragment has the same title, it is taken regardless of
                // FirstLevelTitle.
                if (sameTitleDocFragments.Count == 1)
                {
                    //如果只有一个相同标题的文档片段，就认为是一样的
                    matchedDocFragment = sameTitleDocFragments.First();
                }
                else
                {
                    // With no candidates this gives null. With several candidates it takes the
                    // first one whose FirstLevelTitle equals the source's, and gives null when
                    // none does.
                    matchedDocFragment = sameTitleDocFragments.FirstOrDefault(c => c.FirstLevelTitle == cleanDocFragment.FirstLevelTitle);
                }

                if (matchedDocFragment != null)
                {
                    var matchedFragment = new MatchedDocFragment(cleanDocFragment, matchedDocFragment);
                    result.Add(matchedFragment);
                }
                else
                {
                    // An unmatched source fragment is logged and skipped, so its tables are never
                    // exported.
                    LogHelperLocator.LogHelper.LogInfoMsg("电子底稿<{0}>没有找到对应的定期报告文档片段", cleanDocFragment.Title);
                }
            }
            return result;
        }

        /// <summary>
        /// A heading's stripped title together with the Word range between it and the next heading,
        /// or the end of the document for the last heading.
        /// </summary>
        public class DocFragment
        {
            public string Title { get; set; }
            /// <summary>
            /// Title of the nearest top-level heading at or before this one. It is used only to
            /// break ties between fragments that share a title.
            /// </summary>
            public string FirstLevelTitle { get; set; }
            /// <summary>
            /// A live Word range, so its Tables collection reflects the document at the moment it
            /// is read.
            /// </summary>
            public NetOffice.WordApi.Range ContentRange { get; set; }
        }

        private class ParaInfo
        {
            public NetOffice.WordApi.Paragraph Para { get; set; }
            /// <summary>
            /// The numeric WdOutlineLevel of the paragraph, so smaller numbers mean higher
            /// headings.
            /// </summary>
            public int Level { get; set; }
        }


        /// <summary>
        /// Pairs a source fragment (Item1) with its target fragment (Item2). The constructor takes
        /// the source first.
        /// </summary>
        private class MatchedDocFragment : Tuple<DocFragment, DocFragment>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public MatchedDocFragment(DocFragment cleanDocFragment, DocFragment docFragment) : base(cleanDocFragment, docFragment) { }

            public DocFragment CleanDocFragment { get { return Item1; } }

            public DocFragment DocFragment { get { return Item2; } }
        }

        /// <summary>
        /// Records where a mapped content control sits in a target table, so that the cell at the
        /// same row and column can be read in the source table.
        /// </summary>
        private class CellCCInfo
        {
            /// <summary>
            /// ExportMixedTable can shift this value to line up rows below the tuple band with the
            /// larger or smaller source table.
            /// </summary>
            public int RowIndex { get; set; }
            public int ColIndex { get; set; }
            public NetOffice.WordApi.ContentControl CC { get; set; }
            public ItemMapping Mapping { get; set; }
            public XBRLKernel.Element SchemaEle { get; set; }
        }




        /// <summary>
        /// 导出文档片段中的表格
        /// </summary>
        /// <param name="thisDocPara">被导入的文档</param>
        ///<param name="cleanDocPara">模板文档</param>
        /// <param name="xbrlInstance">XBRLINSTANCE</param>
        /// <param name="xbrlMapping">XBRL MAPPING</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExportFragment(DocFragment thisDocPara, DocFragment cleanDocPara, XbrlInstance xbrlInstance, XbrlMapping xbrlMapping)
        {
            //对于thisDocPara的每个表格，必须包含x:element控件，按照以下规则处理：
            //1.如果一行只有一个x:element控件，对应的XbrlElement只有一个事实，那么该表格按照简单表格
            //2.类似账龄分析表这种，一行对应多个XbrlElement，一行的每个x:element对应一个XbrlElement的事实，在XbrlInstance中创建为一个元组
            //3.对于现金流量表补充资料，同时包含简单表格和复杂表格的情况
            //4.对于没有内容控件的格子，可以认为是填写小计逻辑等，无法直接导出
            var thisDocTables = thisDocPara.ContentRange.Tables;
            // Tables are paired by position within the two fragments, using 1-based indices. For
            // example, 3 target tables and 2 source tables give two pairs, and the third target
            // table is ignored.
            var cleanDocTables = cleanDocPara.ContentRange.Tables;
            if (thisDocTables.Count > 0 && cleanDocTables.Count > 0)
            {
                var minTableCount = Math.Min(thisDocTables.Count, cleanDocTables.Count);
                for (int i = 0; i < minTableCount; i++)
                {
                    var thisDocTable = thisDocTables[i + 1];
                    var cleanDocTable = cleanDocTables[i + 1];
                    // The type is decided from the target table alone, because only the target
                    // carries the mapped controls. WithoutCC matches no branch, so such tables
                    // export nothing.
                    var tableType = DetermineTableType(thisDocTable, xbrlMapping);
                    if (tableType == TableType.Common)
                    {
                        // ProcessTimer wraps each export, and its message carries the fragment's
                        // title.
                        using (new ProcessTimer(LogHelperLocator.LogHelper, "导出章节中包含单一域的简单类型表格信息：" + thisDocPara.Title, 0))
                        {
                            ExportCommonTable(thisDocTable, cleanDocTable, xbrlInstance, xbrlMapping);
                        }
                    }
                    else if (tableType == TableType.Tuple)
                    {
                        using (new ProcessTimer(LogHelperLocator.LogHelper, "导出章节中包含元组的复杂类型表格信息：" + thisDocPara.Title, 0))
                        {
                            ExportTupleTable(thisDocTable, cleanDocTable, xbrlInstance, xbrlMapping);
                        }
                    }
                    else if (tableType == TableType.SingleCell)
                    {
                        using (new ProcessTimer(LogHelperLocator.LogHelper, "导出章节中包含1个单元格域的表格信息：" + thisDocPara.Title, 0))
                        {
                            ExportSingleCellTable(thisDocTable, cleanDocTable, xbrlInstance, xbrlMapping);
                        }
                    }
                    else if (tableType == TableType.Mixed)
                    {
                        using (new ProcessTimer(LogHelperLocator.LogHelper, "导出章节中包含单一域的简单类型表格信息+元组的复杂类型表格信息：" + thisDocPara.Title, 0))
                        {
                            ExportMixedTable(thisDocTable, cleanDocTable, xbrlInstance, xbrlMapping);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 识别表格的类型
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static TableType DetermineTableType(NetOffice.WordApi.Table table, XbrlMapping xbrlMapping)
        {
            // A table with no content control is WithoutCC, and a single-cell table is SingleCell
            // before any mapping is looked at.
            if (!table.Range.ContentControls.Any())
            {
                return TableType.WithoutCC;
            }

            if (table.Range.Cells.Count == 1)
            {
                return TableType.SingleCell;
            }

            using (var ccs = table.Range.ContentControls)
            {
                var tupleMappings = new List<TupleMapping>();
                var itemMappings = new List<ItemMapping>();
                foreach (NetOffice.WordApi.ContentControl cc in ccs)
                {
                    // Controls whose ID has no mapping, or a mapping of another kind, are ignored
                    // in the count.
                    var mapping = xbrlMapping.FindMappingByCC(cc.ID);
                    if (mapping is ItemMapping)
                    {
                        itemMappings.Add(mapping as ItemMapping);
                    }
                    else if (mapping is TupleMapping)
                    {
                        tupleMappings.Add(mapping as TupleMapping);
                    }
                }
                // No tuple mapping gives Common. Tuple mappings plus at least one item mapping
                // with an empty TupleId give Mixed, meaning standalone items sit beside the tuple.
                // Tuple mappings whose items all carry a TupleId give Tuple.
                if (tupleMappings.Count == 0)
                {
                    return TableType.Common;
                }
                else if (itemMappings.Any(m => string.IsNullOrEmpty(m.TupleId)))
                {
                    return TableType.Mixed;
                }
                else
                {
                    return TableType.Tuple;
                }
            }
        }
        private enum TableType
        {
            WithoutCC,
            SingleCell,
            Tuple,
            Common,
            Mixed
        }

        /// <summary>
        /// 导出简单类型的表格
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExportCommonTable(NetOffice.WordApi.Table thisDocTable, NetOffice.WordApi.Table cleanDocTable, XbrlInstance xbrlInstance, XbrlMapping xbrlMapping)
        {
            //初始化thisDocTable中的内容控件信息
            var ccInfoList = new List<CellCCInfo>();
            // First pass: record the positions of target cells that hold exactly one control with
            // an item mapping whose element exists in the taxonomy. Cells with no control or
            // several controls are skipped.
            var thisDocCells = thisDocTable.Range.Cells;
            var cleanDoc = cleanDocTable.Range.Document;
            foreach (NetOffice.WordApi.Cell cell in thisDocCells)
            {
                if (cell.Range.ContentControls.Count == 1)
                {
                    var cc = cell.Range.ContentControls[1];

                    var mapping = xbrlMapping.ItemMappings.FirstOrDefault(m => m.CCid == cc.ID);
                    if (mapping != null)
                    {
                        var schemaEle = xbrlInstance.Taxonomy.GetElement(mapping.EleName);
                        if (schemaEle != null)
                        {
                            var ccInfo = new CellCCInfo { CC = cc, ColIndex = cell.ColumnIndex, RowIndex = cell.RowIndex, Mapping = mapping, SchemaEle = schemaEle };
                            ccInfoList.Add(ccInfo);
                        }
                    }
                }
            }

            //导出cleanDocTable中对应单元格的内容
            var cleanDocCells = cleanDocTable.Range.Cells;
            foreach (NetOffice.WordApi.Cell cell in cleanDocCells)
            {
                // Source cells are matched purely by row and column index, so the two tables need
                // the same layout at the mapped positions.
                var cellCCInfo = ccInfoList.FirstOrDefault(c => c.ColIndex == cell.ColumnIndex && c.RowIndex == cell.RowIndex);
                if (cellCCInfo != null)
                {
                    var mapping = cellCCInfo.Mapping;
                    var value = ReadTrimedCellValue(cellCCInfo.SchemaEle, xbrlInstance.Taxonomy, mapping, cellCCInfo.CC, cell);
                    // An empty or null value, such as a placeholder, a short 无 entry or a read
                    // failure, produces no fact.
                    if (!string.IsNullOrEmpty(value))
                    {
                        Context context = null;
                        // A missing ContextId, or one not found among the instance's contexts,
                        // gives a fact with a null context. Units are looked up the same way.
                        if (!string.IsNullOrEmpty(mapping.ContextId))
                        {
                            context = xbrlInstance.Contexts.FirstOrDefault(c => c.Id == mapping.ContextId);
                        }
                        Unit unit = null;
                        if (!string.IsNullOrEmpty(mapping.Unit))
                        {
                            unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == mapping.Unit);
                        }

                        //获取XBRL事实的精度，首先获取ItemMapping中的精度信息，如果为空，获取XbrlTaxonomy中的精度信息
                        string decimals = null;
                        // Precision comes from the mapping first and then from the element's
                        // default. When neither is set, decimals stays null.
                        if (mapping.Decimals.HasValue)
                        {
                            decimals = mapping.Decimals.ToString();
                        }
                        else
                        {
                            var defaultDecimals = cellCCInfo.SchemaEle.GetDefaultDecimals();
                            if (defaultDecimals.HasValue)
                            {
                                decimals = defaultDecimals.ToString();
                            }
                        }

                        var fact = new XBRLKernel.Item(xbrlInstance, cellCCInfo.SchemaEle, context, value, unit, decimals);
                        xbrlInstance.Facts.Add(fact);

                        // A Word comment recording the element, context id and value is attached
                        // to the source cell, so the exported facts can be seen in the source
                        // document.
                        var comment = string.Format("XBRL:name={0},contextRef={1}, value={2}", cellCCInfo.SchemaEle.Name, context?.Id, value);
                        cleanDoc.Comments.Add(cell.Range, comment);
                    }
                }
            }

            // The NetOffice cell collections are disposed explicitly here, because they are not
            // wrapped in using blocks.
            thisDocCells.Dispose();
            cleanDocCells.Dispose();
        }

        /// <summary>
        /// 导出复杂类型表格
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExportTupleTable(NetOffice.WordApi.Table thisDocTable, NetOffice.WordApi.Table cleanDocTable, XbrlInstance xbrlInstance, XbrlMapping xbrlMapping)
        {
            using (var ccs = thisDocTable.Range.ContentControls)
            {
                var cleanDoc = cleanDocTable.Range.Document;
                var tupleMappings = new List<TupleMapping>();
                // The tuple-mapped control with the largest start position, meaning the last one
                // in the table, supplies both the tuple element and the first row to export. Since
                // maxRange starts at 1, only a control starting after position 1 can be picked.
                int maxRange = 1;
                NetOffice.WordApi.ContentControl maxTopRangeCC = null;
                TupleMapping maxTupleMapping = null;
                var dicCCs = new Dictionary<string, NetOffice.WordApi.ContentControl>();
                foreach (NetOffice.WordApi.ContentControl cc in ccs)
                {
                    // Every control is indexed by ID so the tuple's item mappings can be turned
                    // back into controls below.
                    dicCCs[cc.ID] = cc;
                    var mapping = xbrlMapping.FindMappingByCC(cc.ID);
                    if (mapping is TupleMapping)
                    {
                        tupleMappings.Add(mapping as TupleMapping);
                        if (cc.Range.Start > maxRange)
                        {
                            maxRange = cc.Range.Start;
                            maxTopRangeCC = cc;
                            maxTupleMapping = mapping as TupleMapping;
                        }
                    }
                }

                // Row of the last tuple control in the target. Every source row from this index
                // down becomes one tuple.
                var maxRowCount = maxTopRangeCC.Range.Cells.First().RowIndex;

                // Each item mapping inside the tuple is keyed by the column where its control
                // ends. When two of them share a column, the later one replaces the earlier.
                var mappingsInTuple = xbrlMapping.FindItemMappingByTupleId(maxTupleMapping.Id);
                var cCsInTuple = new Dictionary<int, Tuple<NetOffice.WordApi.ContentControl, ItemMapping>>();
                foreach (var mappingInTuple in mappingsInTuple)
                {
                    if (dicCCs.TryGetValue(mappingInTuple.CCid, out var cc))
                    {
                        int colIndex = (int)cc.Range.Information(WdInformation.wdEndOfRangeColumnNumber);
                        cCsInTuple[colIndex] = new Tuple<NetOffice.WordApi.ContentControl, ItemMapping>(cc, mappingInTuple);
                    }
                }

                //依次访问cleanDocTable中所有的cell
                using (var cleanDocCells = cleanDocTable.Range.Cells)
                {
                    var rowCells = new Dictionary<int, List<NetOffice.WordApi.Cell>>();

                    //cleanDocCells先按行折叠
                    foreach (NetOffice.WordApi.Cell cell in cleanDocCells)
                    {
                        int rowIndex = cell.RowIndex;
                        // For example, with the last tuple control in row 3 and a 7-row source
                        // table, rows 3 to 7 are grouped, giving five tuples.
                        if (rowIndex >= maxRowCount)
                        {
                            if (!rowCells.ContainsKey(rowIndex))
                            {
                                rowCells[rowIndex] = new List<NetOffice.WordApi.Cell>();
                            }
                            rowCells[rowIndex].Add(cell);
                        }
                    }

                    //每一行插入一个复杂类型的Fact
                    var eleTuple = xbrlInstance.Taxonomy.GetElement(maxTupleMapping.EleName);
                    // When the tuple element is missing from the taxonomy, the error is logged and
                    // this table adds no facts.
                    if (eleTuple == null)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg("xbrlInstance中的Element<{0}>不存在，请联系系统管理员", maxTupleMapping.EleName);
                        return;
                    }
                    foreach (var rowCell in rowCells.Values)
                    {
                        var tupleFact = new XBRLKernel.Tuple(xbrlInstance, eleTuple, new List<XBRLKernel.Fact>(), null);

                        foreach (NetOffice.WordApi.Cell cell in rowCell)
                        {
                            int colIndex = cell.ColumnIndex;
                            // Cells in columns that have no tuple item control are skipped, and so
                            // are empty values.
                            if (cCsInTuple.TryGetValue(colIndex, out var ccMapping))
                            {
                                var schemaEle = xbrlInstance.Taxonomy.GetElement(ccMapping.Item2.EleName);
                                if (schemaEle != null)
                                {
                                    var value = ReadTrimedCellValue(schemaEle, xbrlInstance.Taxonomy, ccMapping.Item2, ccMapping.Item1, cell);
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        Context context = null;
                                        if (!string.IsNullOrEmpty(ccMapping.Item2.ContextId))
                                        {
                                            context = xbrlInstance.Contexts.FirstOrDefault(c => c.Id == ccMapping.Item2.ContextId);
                                        }
                                        Unit unit = null;
                                        if (!string.IsNullOrEmpty(ccMapping.Item2.Unit))
                                        {
                                            unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == ccMapping.Item2.Unit);
                                        }

                                        //获取XBRL事实的精度，首先获取ItemMapping中的精度信息，如果为空，获取XbrlTaxonomy中的精度信息
                                        string decimals = null;
                                        if (ccMapping.Item2.Decimals.HasValue)
                                        {
                                            decimals = ccMapping.Item2.Decimals.ToString();
                                        }
                                        else
                                        {
                                            var defaultDecimals = schemaEle.GetDefaultDecimals();
                                            if (defaultDecimals.HasValue)
                                            {
                                                decimals = defaultDecimals.ToString();
                                            }
                                        }

                                        var fact = new XBRLKernel.Item(xbrlInstance, schemaEle, context, value, unit, decimals);

                                        tupleFact.Facts.Add(fact);

                                        var comment = string.Format("XBRL:name={0},contextRef={1}, value={2}", schemaEle.Name, context?.Id, value);
                                        cleanDoc.Comments.Add(cell.Range, comment);
                                    }
                                }
                            }
                        }

                        // The tuple is added even when no cell in the row produced a child fact.
                        xbrlInstance.Facts.Add(tupleFact);
                    }
                }
            }
        }

        /// <summary>
        /// 导出混合类型的表格
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExportMixedTable(NetOffice.WordApi.Table thisDocTable, NetOffice.WordApi.Table cleanDocTable, XbrlInstance xbrlInstance, XbrlMapping xbrlMapping)
        {
            // The tuple rows are bounded by two markers. headRowsCount is the row of the first
            // tuple control, and footRowsCount is the row of the last one.
            var headRowsCount = 1;
            var footRowsCount = 1;
            // The Word comments for tuple cells are added to the document that owns the source
            // table.
            var cleanDoc = cleanDocTable.Range.Document;
            using (var ccs = thisDocTable.Range.ContentControls)
            {
                var tupleMappings = new List<TupleMapping>();
                NetOffice.WordApi.ContentControl headerRangeCC = null;
                NetOffice.WordApi.ContentControl footerRangeCC = null;
                TupleMapping maxTupleMapping = null;
                var maxRange = 1;
                // Starting at int.MaxValue makes the first tuple control found the header
                // candidate. The header is the earliest tuple control and the footer is the
                // latest.
                var minRange = int.MaxValue;
                var dicCCs = new Dictionary<string, NetOffice.WordApi.ContentControl>();
                foreach (NetOffice.WordApi.ContentControl cc in ccs)
                {
                    dicCCs[cc.ID] = cc;
                    var mapping = xbrlMapping.FindMappingByCC(cc.ID);
                    if (mapping is TupleMapping)
                    {
                        tupleMappings.Add(mapping as TupleMapping);
                        // This tuple control is the last one in document order. It supplies the
                        // tuple element and the last tuple row.
                        if (cc.Range.Start > maxRange)
                        {
                            maxRange = cc.Range.Start;
                            footerRangeCC = cc;
                            maxTupleMapping = mapping as TupleMapping;
                        }

                        if (cc.Range.Start < minRange)
                        {
                            minRange = cc.Range.Start;
                            headerRangeCC = cc;
                        }
                    }
                }

                // Each marker's row is taken from the first cell of that control's range.
                headRowsCount = headerRangeCC.Range.Cells.First().RowIndex;
                footRowsCount = footerRangeCC.Range.Cells.First().RowIndex;
                // Worked example: an 8-row table with tuple controls in rows 3 and 4 gives
                // headRowsCount 3 and footRowsCount 4. The body count is 8 - 4 = 4.
                var thisDocTableBodyRowsCount = thisDocTable.Rows.Count - footRowsCount;
                // Continuing the example, a 12-row table on the other side gives 12 - 4 = 8, so
                // its rows 3 to 8 become tuple rows.
                var cleanDocTableBodyMaxRowIndex = cleanDocTable.Rows.Count - thisDocTableBodyRowsCount;


                // Columns are resolved as in ExportTupleTable, using the tuple mapped by the last
                // tuple control.
                var mappingsInTuple = xbrlMapping.FindItemMappingByTupleId(maxTupleMapping.Id);
                var cCsInTuple = new Dictionary<int, Tuple<NetOffice.WordApi.ContentControl, ItemMapping>>();
                foreach (var mappingInTuple in mappingsInTuple)
                {
                    if (dicCCs.TryGetValue(mappingInTuple.CCid, out var cc))
                    {
                        int colIndex = (int)cc.Range.Information(WdInformation.wdEndOfRangeColumnNumber);
                        cCsInTuple[colIndex] = new Tuple<NetOffice.WordApi.ContentControl, ItemMapping>(cc, mappingInTuple);
                    }
                }

                //依次访问cleanDocTable中所有的cell
                using (var tableCells = cleanDocTable.Range.Cells)
                {
                    var rowCells = new Dictionary<int, List<NetOffice.WordApi.Cell>>();

                    //tableCells先按行折叠
                    foreach (NetOffice.WordApi.Cell cell in tableCells)
                    {
                        int rowIndex = cell.RowIndex;
                        // Only source rows from the header row through the computed body end
                        // become tuples, so rows below stay available for the standalone controls.
                        if (rowIndex >= headRowsCount && rowIndex <= cleanDocTableBodyMaxRowIndex)
                        {
                            if (!rowCells.ContainsKey(rowIndex))
                            {
                                rowCells[rowIndex] = new List<NetOffice.WordApi.Cell>();
                            }
                            rowCells[rowIndex].Add(cell);
                        }
                    }

                    //每一行插入一个复杂类型的Fact
                    var eleTuple = xbrlInstance.Taxonomy.GetElement(maxTupleMapping.EleName);
                    if (eleTuple == null)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg("xbrlInstance中的Element<{0}>不存在，请联系系统管理员", maxTupleMapping.EleName);
                        return;
                    }
                    // Each grouped row becomes one tuple fact, and its children follow the same
                    // value, context, unit and precision rules as the simple tables.
                    foreach (var rowCell in rowCells.Values)
                    {
                        var tupleFact = new XBRLKernel.Tuple(xbrlInstance, eleTuple, new List<XBRLKernel.Fact>(), null);

                        foreach (NetOffice.WordApi.Cell cell in rowCell)
                        {
                            int colIndex = cell.ColumnIndex;
                            if (cCsInTuple.TryGetValue(colIndex, out var ccMapping))
                            {
                                var schemaEle = xbrlInstance.Taxonomy.GetElement(ccMapping.Item2.EleName);
                                if (schemaEle != null)
                                {
                                    var value = ReadTrimedCellValue(schemaEle, xbrlInstance.Taxonomy, ccMapping.Item2, ccMapping.Item1, cell);
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        Context context = null;
                                        if (!string.IsNullOrEmpty(ccMapping.Item2.ContextId))
                                        {
                                            context = xbrlInstance.Contexts.FirstOrDefault(c => c.Id == ccMapping.Item2.ContextId);
                                        }
                                        Unit unit = null;
                                        if (!string.IsNullOrEmpty(ccMapping.Item2.Unit))
                                        {
                                            unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == ccMapping.Item2.Unit);
                                        }

                                        //获取XBRL事实的精度，首先获取ItemMapping中的精度信息，如果为空，获取XbrlTaxonomy中的精度信息
                                        string decimals = null;
                                        if (ccMapping.Item2.Decimals.HasValue)
                                        {
                                            decimals = ccMapping.Item2.Decimals.ToString();
                                        }
                                        else
                                        {
                                            var defaultDecimals = schemaEle.GetDefaultDecimals();
                                            if (defaultDecimals.HasValue)
                                            {
                                                decimals = defaultDecimals.ToString();
                                            }
                                        }

                                        var fact = new XBRLKernel.Item(xbrlInstance, schemaEle, context, value, unit, decimals);

                                        tupleFact.Facts.Add(fact);

                                        var comment = string.Format("XBRL:name={0},contextRef={1}, value={2}", schemaEle.Name, context?.Id, value);
                                        cleanDoc.Comments.Add(cell.Range, comment);
                                    }
                                }
                            }
                        }

                        xbrlInstance.Facts.Add(tupleFact);
                    }
                }
            }

            //处理简单类型的控件
            var singleCCInfoList = new List<CellCCInfo>();
            var thisDocCells = thisDocTable.Range.Cells;
            foreach (NetOffice.WordApi.Cell cell in thisDocCells)
            {
                // The second pass covers only target cells outside the tuple band, meaning above
                // the header row or below the footer row.
                if (cell.RowIndex < headRowsCount || cell.RowIndex > footRowsCount)
                {
                    if (cell.Range.ContentControls.Count == 1)
                    {
                        var cc = cell.Range.ContentControls[1];

                        var mapping = xbrlMapping.ItemMappings.FirstOrDefault(m => m.CCid == cc.ID);
                        if (mapping != null)
                        {
                            var schemaEle = xbrlInstance.Taxonomy.GetElement(mapping.EleName);
                            if (schemaEle != null)
                            {
                                var cellCCInfo = new CellCCInfo { CC = cc, ColIndex = cell.ColumnIndex, RowIndex = cell.RowIndex, Mapping = mapping, SchemaEle = schemaEle };
                                // Rows below the band are shifted by the difference in row counts.
                                // For example, 8 target rows and 12 source rows give a shift of 4,
                                // so a control in target row 6 is read from source row 10. Rows
                                // above the band keep their index.
                                if (cellCCInfo.RowIndex > footRowsCount)
                                {
                                    int addRows = cleanDocTable.Rows.Count - thisDocTable.Rows.Count;
                                    cellCCInfo.RowIndex = cellCCInfo.RowIndex + addRows;
                                }

                                singleCCInfoList.Add(cellCCInfo);
                            }
                        }
                    }
                }
            }

            //导出cleanDocTable中对应单元格的内容
            var cleanDocCells = cleanDocTable.Range.Cells;
            foreach (NetOffice.WordApi.Cell cell in cleanDocCells)
            {
                // Matching again uses row and column, with the shifted rows applied.
                var cellCCInfo = singleCCInfoList.FirstOrDefault(c => c.ColIndex == cell.ColumnIndex && c.RowIndex == cell.RowIndex);
                if (cellCCInfo != null)
                {
                    var mapping = cellCCInfo.Mapping;
                    var value = ReadTrimedCellValue(cellCCInfo.SchemaEle, xbrlInstance.Taxonomy, mapping, cellCCInfo.CC, cell);
                    if (!string.IsNullOrEmpty(value))
                    {
                        Context context = null;
                        if (!string.IsNullOrEmpty(mapping.ContextId))
                        {
                            context = xbrlInstance.Contexts.FirstOrDefault(c => c.Id == mapping.ContextId);
                        }
                        Unit unit = null;
                        if (!string.IsNullOrEmpty(mapping.Unit))
                        {
                            unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == mapping.Unit);
                        }

                        //获取XBRL事实的精度，首先获取ItemMapping中的精度信息，如果为空，获取XbrlTaxonomy中的精度信息
                        string decimals = null;
                        if (mapping.Decimals.HasValue)
                        {
                            decimals = mapping.Decimals.ToString();
                        }
                        else
                        {
                            var defaultDecimals = cellCCInfo.SchemaEle.GetDefaultDecimals();
                            if (defaultDecimals.HasValue)
                            {
                                decimals = defaultDecimals.ToString();
                            }
                        }

                        var fact = new XBRLKernel.Item(xbrlInstance, cellCCInfo.SchemaEle, context, value, unit, decimals);
                        xbrlInstance.Facts.Add(fact);
                    }
                }
            }

            thisDocCells.Dispose();
            cleanDocCells.Dispose();
        }

        /// <summary>
        /// 导出表格只有一个单元格的表格
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExportSingleCellTable(NetOffice.WordApi.Table thisDocTable, NetOffice.WordApi.Table cleanDocTable, XbrlInstance xbrlInstance, XbrlMapping xbrlMapping)
        {
            var cleanDoc = cleanDocTable.Range.Document;
            // Only a source table that also has exactly one cell is exported, and the target's
            // first control supplies the mapping.
            if (cleanDocTable.Range.Cells.Count == 1)
            {
                var cc = thisDocTable.Range.ContentControls[1];
                var itemMapping = xbrlMapping.ItemMappings.FirstOrDefault(m => m.CCid == cc.ID);
                // A control without an item mapping is skipped silently. A missing element is
                // logged before returning.
                if (itemMapping == null)
                {
                    return;
                }
                var schemaEle = xbrlInstance.Taxonomy.GetElement(itemMapping.EleName);
                if (schemaEle == null)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(string.Format("xbrlInstance中的Element<{0}>不存在，请联系重点联系管理员", itemMapping.EleName));
                    return;
                }
                // Cells.First() is LINQ over the COM cell collection, and it takes the table's
                // only cell.
                var cell = cleanDocTable.Range.Cells.First();

                var value = ReadTrimedCellValue(schemaEle, xbrlInstance.Taxonomy, itemMapping, cc, cell);
                if (!string.IsNullOrEmpty(value))
                {
                    Context context = null;
                    if (!string.IsNullOrEmpty(itemMapping.ContextId))
                    {
                        context = xbrlInstance.Contexts.FirstOrDefault(c => c.Id == itemMapping.ContextId);
                    }
                    Unit unit = null;
                    if (!string.IsNullOrEmpty(itemMapping.Unit))
                    {
                        unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == itemMapping.Unit);
                    }

                    //获取XBRL事实的精度，首先获取ItemMapping中的精度信息，如果为空，获取XbrlTaxonomy中的精度信息
                    string decimals = null;
                    if (itemMapping.Decimals.HasValue)
                    {
                        decimals = itemMapping.Decimals.ToString();
                    }
                    else
                    {
                        var defaultDecimals = schemaEle.GetDefaultDecimals();
                        if (defaultDecimals.HasValue)
                        {
                            decimals = defaultDecimals.ToString();
                        }
                    }

                    var fact = new XBRLKernel.Item(xbrlInstance, schemaEle, context, value, unit, decimals);
                    xbrlInstance.Facts.Add(fact);

                    var comment = string.Format("XBRL:name={0},contextRef={1}, value={2}", schemaEle.Name, context?.Id, value);
                    cleanDoc.Comments.Add(cell.Range, comment);
                }
            }
        }

        /// <summary>
        /// Null or empty results are passed through as they are. Anything else is trimmed at both
        /// ends, which includes the HTML returned for rich text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadTrimedCellValue(XBRLKernel.Element schemaEle, XBRLKernel.XbrlTaxonomy taxonomy, ItemMapping mapping, NetOffice.WordApi.ContentControl contentControl, NetOffice.WordApi.Cell cell)
        {
            var value = ReadCellValue(schemaEle, taxonomy, mapping, contentControl, cell);
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            else
            {
                return value.Trim();
            }
        }

        /// <summary>
        /// Turns a source cell's text into a fact value according to the kind of the target
        /// control. Any exception in the outer try makes the method return null, so the cell counts
        /// as having no value. The placeholder text and short entries containing 无 also yield null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadCellValue(XBRLKernel.Element schemaEle, XBRLKernel.XbrlTaxonomy taxonomy, ItemMapping mapping, NetOffice.WordApi.ContentControl contentControl, NetOffice.WordApi.Cell cell)
        {
            try
            {
                // The control type is read from the target control, while the text is read from
                // the source cell.
                var contentControlType = (NetOffice.WordApi.Enums.WdContentControlType)contentControl.Type;
                if (contentControlType == NetOffice.WordApi.Enums.WdContentControlType.wdContentControlRichText)
                {
                    using (var range = cell.Range)
                    {
                        // The cell's text is compared without its end-of-cell mark.
                        var txt = range.Text.TrimEnd('\r', '\a');
                        // Text equal to the target control's placeholder means the cell was never
                        // filled.
                        if (contentControl.PlaceholderText.Value == txt)
                        {
                            return null;
                        }

                        //只要有“无此项”且--只有极其个别的情况存在时这样理解。
                        if (txt.Contains("无") && txt.Length < 6)
                        {
                            // Any text shorter than 6 characters that contains 无 counts as empty.
                            // For example, "无" (1 character) and "无此项" (3 characters) return null,
                            // and a text of 6 or more characters is kept.
                            return null;
                        }

                        //如果是数字类型
                        try
                        {
                            // Numeric element types are recognised by a case-insensitive substring
                            // of the type name. Their text goes through DBC_SBC_Converter.ToDBC
                            // and then XbrlUtils.FormatFactValueToStore.
                            if (schemaEle.TypeName.Name.IndexOf("MonetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                schemaEle.TypeName.Name.IndexOf("PerShareItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                schemaEle.TypeName.Name.IndexOf("DecimalItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                schemaEle.TypeName.Name.IndexOf("IntegerItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                schemaEle.TypeName.Name.IndexOf("ShareItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                schemaEle.TypeName.Name.IndexOf("FloatItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                schemaEle.TypeName.Name.IndexOf("DoubleItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                schemaEle.TypeName.Name.IndexOf("OldShareItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                var replacedTxt = DBC_SBC_Converter.ToDBC(txt);

                                //transform into Fact.Value
                                int decimals;
                                // Precision comes from the mapping when it is set, then from the
                                // element's default, and finally falls back to 0.
                                if (mapping.Decimals.HasValue)
                                {
                                    decimals = mapping.Decimals.Value;
                                    txt = XbrlUtils.FormatFactValueToStore(replacedTxt, schemaEle, taxonomy, decimals);
                                }
                                else
                                {
                                    var defaultDecimals = schemaEle.GetDefaultDecimals();
                                    decimals =  defaultDecimals ?? 0;
                                    txt = XbrlUtils.FormatFactValueToStore(replacedTxt, schemaEle, taxonomy, decimals);
                                }
                                return txt;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure in the numeric path is logged, and the cell is then read
                            // as rich text below instead.
                            LogHelperLocator.LogHelper.LogErrMsg(ex);
                        }

                        try
                        {
                            range.Start = range.Start;
                            // The range is shortened by one character so that the cell's end mark
                            // is left out of the HTML export.
                            range.End = range.End - 1;
                            var html = WordHelper.GetHtmlContent(range, false);
                            return html;
                        }
                        catch
                        {
                            // When HTML export fails, the plain text is returned after
                            // XbrlUtils.ReplaceLowOrderASCIICharacters.
                            txt = XbrlUtils.ReplaceLowOrderASCIICharacters(txt);
                            return txt;
                        }
                    }
                }
                else if (contentControlType == NetOffice.WordApi.Enums.WdContentControlType.wdContentControlDropdownList)
                {
                    using (var range = cell.Range)
                    {
                        var txt = range.Text;
                        // Tabs and the end-of-cell mark are removed before comparing with the
                        // placeholder and the entry texts.
                        txt = Regex.Replace(txt, "[\t\r\a]", "");

                        if (contentControl.PlaceholderText.Value == txt)
                        {
                            return null;
                        }

                        // The stored Value of the entry whose display Text matches is returned,
                        // not the visible text. When no entry matches, control falls through to
                        // the final null.
                        using (var entries = contentControl.DropdownListEntries)
                        {
                            foreach (NetOffice.WordApi.ContentControlListEntry entry in entries)
                            {
                                if (entry.Text == txt)
                                {
                                    return entry.Value;
                                }
                            }
                        }
                    }
                }
                else if (contentControlType == NetOffice.WordApi.Enums.WdContentControlType.wdContentControlComboBox)
                {
                    // Tabs and the end-of-cell mark are removed before any comparison, and the
                    // short 无 rule applies here as well.
                    using (var range = cell.Range)
                    using (var entries = contentControl.DropdownListEntries)
                    {
                        var txt = range.Text;
                        txt = Regex.Replace(txt, "[\t\r\a]", "");

                        //只要有“无此项”且--只有极其个别的情况存在时这样理解。
                        if (txt.Contains("无") && txt.Length < 6)
                        {
                            return null;
                        }

                        //如果选项是ComboBox_YesNoNA，第1个选项代表是，第2个代表否
                        if (schemaEle != null && schemaEle.TypeName.Name.IndexOf("ComboBox_YesNoNA", StringComparison.OrdinalIgnoreCase) >= 0 && !string.IsNullOrEmpty(txt))
                        {
                            // For ComboBox_YesNoNA types, text equal to entry 1 gives "true" and
                            // text equal to entry 2 gives "false". Any other text, such as a third
                            // entry, falls through to the final null. An exception here, for
                            // example when the list has fewer entries, is logged.
                            try
                            {
                                if (txt.Trim() == entries[1].Text)
                                {
                                    return "true";
                                }
                                else if (txt.Trim() == entries[2].Text)
                                {
                                    return "false";
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg(ex, "内容控件为空，无法写入对应的域");
                            }
                        }
                        else if (contentControl.PlaceholderText.Value != txt)
                        {
                            // Other combo box text is formatted with the same precision rules but
                            // without ToDBC. An empty text is returned as an empty string, which
                            // callers treat as no value.
                            if (!string.IsNullOrEmpty(txt))
                            {
                                //transform into Fact.Value
                                int decimals;
                                if (mapping.Decimals.HasValue)
                                {
                                    decimals = mapping.Decimals.Value;
                                    txt = XbrlUtils.FormatFactValueToStore(txt, schemaEle, taxonomy, decimals);
                                }
                                else
                                {
                                    var defaultDecimals = schemaEle.GetDefaultDecimals();
                                    decimals = defaultDecimals ?? 0;
                                    txt = XbrlUtils.FormatFactValueToStore(txt, schemaEle, taxonomy, decimals);
                                }
                            }

                            return txt;
                        }

                    }
                }
                else
                {
                    // Any other control type reads the cell text without its end mark. It applies
                    // the placeholder check and the short 无 rule, then converts the text with
                    // ToDBC and formats it as in the numeric rich-text path.
                    using (var range = cell.Range)
                    {
                        var txt = range.Text.TrimEnd('\r', '\a');
                        if (contentControl.PlaceholderText.Value != txt)
                        {
                            if (txt.Contains("无") && txt.Length < 6)
                            {
                                return null;
                            }

                            if (!string.IsNullOrEmpty(txt))
                            {
                                var replacedTxt = DBC_SBC_Converter.ToDBC(txt);

                                //transform into Fact.Value
                                int decimals;
                                if (mapping.Decimals.HasValue)
                                {
                                    decimals = mapping.Decimals.Value;
                                    txt = XbrlUtils.FormatFactValueToStore(replacedTxt, schemaEle, taxonomy, decimals);
                                }
                                else
                                {
                                    var defaultDecimals = schemaEle.GetDefaultDecimals();
                                    decimals = defaultDecimals ?? 0;
                                    txt = XbrlUtils.FormatFactValueToStore(replacedTxt, schemaEle, taxonomy, decimals);
                                }
                            }

                            try
                            {
                                return txt;
                            }
                            catch (Exception)
                            {
                                return null;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Reached for a matching placeholder, an unmatched drop-down or yes/no entry, and any
            // exception swallowed by the outer catch.
            return null;
        }
    }
}
