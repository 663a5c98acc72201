using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using IxlaLix.ReportSystem.ReportEditor;
using IxlaLix.ReportSystem.WordAddinCommon;
using IxlaLix.ReportSystem.WordAddinCommon.Tests;
using NetOffice.WordApi;
using XBRLKernel;
using Xunit;

namespace GarteLix_AddIn_x64.Tests
{
    public class ExportTests
    {
        private static readonly XNamespace T = "http://example.com/xbrl/test";

        /// <summary>
        /// X19 and X1: the calculation check fails (1300 ≠ 600 + 600), the company name is missing (the
        /// assertion's message says so), and the result goes to the verification pane; export asks
        /// whether to go on, then saves where the user says.
        /// </summary>
        [Fact]
        public void ValidateShowsTheFailedCheck_AndExportXbrlWritesTheInstanceWhenTheUserGoesOn()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var addin = Host.Start(out var report,
                    Report.Item("Assets", Report.Instant, "CNY", "1300"),
                    Report.Item("CurrentAssets", Report.Instant, "CNY", "600"),
                    Report.Item("NonCurrentAssets", Report.Instant, "CNY", "600"));

                using (var dialogs = new Dialogs())
                {
                    addin.InvokeRibbonCallback("OnValidateXbrl", "btnValidateXbrl");
                    Assert.Empty(dialogs.Shown);
                }
                Assert.Equal("Assets", Assert.Single(ResultPane.Result.AllErrors.OfType<SummationError>()).SumConcept.Name);
                Assert.Equal("未填写公司名称", ResultPane.Result.AllAssertionResults.Single(r => !r.Satisfied).Message);

                string path = Path.Combine(folder, "report.xbrl");
                using (var dialogs = new Dialogs(null, path, null))
                {
                    addin.InvokeRibbonCallback("OnExportXbrl", "btnExportXbrl");
                    Assert.Equal(new[] { "校验未全部通过，是否继续导出XBRL实例文件？", "SaveFileDialog", "XBRL 实例文件保存成功!" }, dialogs.Shown);
                }
                Assert.Equal("1300.00", XDocument.Load(path).Root.Element(T + "Assets").Value);
            });
        }
    

        /// <summary>
        /// X3: the saved report is printed to PDF by a second (hidden) Word with its empty controls
        /// filled; the PDF carries the report's tags. X2's entry shows a WPF prompt, absent here.
        /// </summary>
        [Fact]
        public void ExportPdf_WritesThePdfWithTheReportTags()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var addin = Host.Start(out var report,
                    Report.Item("Assets", Report.Instant, "CNY", "1,300.00"),
                    Report.Item("Revenue", Report.Duration, "CNY", null));
                report.Doc.SaveAs(Path.Combine(folder, "report.docx"));
                string pdf = Path.Combine(folder, "report.pdf");

                using (var dialogs = new Dialogs(pdf, null))
                {
                    addin.InvokeRibbonCallback("OnExportPdf", "btnExportPdf");
                    Assert.Equal(new[] { "SaveFileDialog", "导出PDF成功。" }, dialogs.Shown);
                }
                using (var document = PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                {
                    Assert.Equal("FNReportCenter", Encoding.UTF8.GetString(document.CustomValues["/_!__N_TAG"].Value));
                }
                string text = Encoding.UTF8.GetString(File.ReadAllBytes(pdf));
                // The stand-in prints non-ASCII characters as '?'.
                Assert.Contains("(Assets?1,300.00)", text);
                Assert.Contains("(Revenue?-)", text);
            });
        }

        /// <summary>
        /// X11's work after its checks (its entry shows WPF message boxes): for the shipped report the
        /// button is enabled, and its summary template, filled from the report's export, takes the
        /// report's values; its announcement number becomes the next one.
        /// </summary>
        [Fact]
        public void GenerateSummary_FillsTheShippedSummaryTemplateFromTheReport()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.FromTemplate(folder, "CompanyName=测试股份有限公司", "Assets=1,300.00", "Revenue=650.00");
                var addin = Host.Connect(report.App);
                Assert.True((bool)addin.InvokeRibbonCallback("GetEnabled", "btnGenerateSummary"));
                string data = Path.Combine(folder, "summary.xbrl");

                XbrlUtils.ExportXbrlInstanceFile(report.Doc, data, true);
                var summary = report.App.Documents.Add(Path.Combine(folder, ReportTemplateData.GetTemplatePath(TemplateType.Summary),
                    DocumentContext.GetContext(report.Doc).ReportConfig.SummaryTemplateFileName));
                new XbrlInfo(summary) { GongGaoBianHao = "2020-009" }.SaveToWord(summary);
                ImportXbrlFunc.ImportXbrlSummary(summary, data);
                typeof(GenerateSummaryFunc).GetMethod("ResetReportSN", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { summary });

                Assert.Equal("测试股份有限公司|1,300|650", string.Join("|", summary.ContentControls.Cast<ContentControl>().Select(c => c.Range.Text)));
                Assert.Equal("2021-010", new XbrlInfo(summary).GongGaoBianHao);
            });
        }

        /// <summary>X4: a copy of the saved report without its controls and mapping parts.</summary>
        [Fact]
        public void ExportWord_WritesACopyWithoutControls()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var addin = Host.Start(out var report, Report.Item("Assets", Report.Instant, "CNY", "1,300.00"));
                report.Doc.SaveAs(Path.Combine(folder, "report.docx"));
                string clean = Path.Combine(folder, "clean.docx");

                using (var dialogs = new Dialogs(clean, null))
                {
                    addin.InvokeRibbonCallback("OnExportWord", "btnExportWord");
                    Assert.Equal(new[] { "SaveFileDialog", "导出的Word文件已保存" }, dialogs.Shown);
                }
                using (var doc = WordprocessingDocument.Open(clean, false))
                {
                    Assert.Empty(doc.MainDocumentPart.Document.Body.Descendants<SdtElement>());
                    Assert.Contains("Assets：1,300.00", doc.MainDocumentPart.Document.Body.InnerText);
                }
            });
        }
    }
}
