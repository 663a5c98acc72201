using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Document = NetOffice.WordApi.Document;
using GarteLix.Addin.RibbonHandlers;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Xunit;

namespace GarteLix.Addin.Tests
{
    /// <summary>
    /// The add-in's jobs as Word drives them: Word started, the add-in connected, the report opened,
    /// then the ribbon command or the document event. Where a job asks the user through a dialog
    /// first (file choice), the test calls the entry the dialog hands its answer to.
    /// </summary>
    public class JobTests
    {
        private static string CreateReport(string folder, params string[] idsAndTexts)
        {
            Report.PrepareProgramFolder(folder);
            return Report.CreateFile(Path.Combine(folder, "report.docx"), idsAndTexts);
        }

        /// <summary>G2: the clean copy keeps the text and drops the content controls and the report's parts (no report to the add-in); the report keeps them.</summary>
        [Fact]
        public void ExportToCleanDoc_WritesACopyWithoutContentControls()
        {
            Sandbox.Run(folder =>
            {
                var report = Report.Open(CreateReport(folder, "item.Assets", "1,300.00"));
                string clean = Path.Combine(folder, "clean.docx");

                ExportToCleanDoc.Export(report.Doc, clean, false);

                using (var doc = WordprocessingDocument.Open(clean, false))
                {
                    Assert.Empty(doc.MainDocumentPart.Document.Body.Descendants<SdtElement>());
                    Assert.Contains("item.Assets：1,300.00", doc.MainDocumentPart.Document.Body.InnerText);
                }
                Assert.Equal(1, report.Doc.ContentControls.Count);
                Assert.False(DocumentInfo.Get(report.App.Documents.Open(clean)).IsReport);
                report.Quit();
            });
        }

        /// <summary>G3: the facts of an XBRL file go into the controls mapped to them, formatted.</summary>
        [Fact]
        public void ImportXbrl_FillsTheMappedControlsFromTheInstance()
        {
            Sandbox.Run(folder =>
            {
                var report = Report.Open(CreateReport(folder, "item.CompanyName", null, "item.Assets", null));
                string xbrl = Path.Combine(folder, "600000_03_20201231_1.0.xbrl");
                File.Copy(Path.Combine(folder, "Data", "instance.xml"), xbrl);

                Assert.True(ImportXbrl.ImportToCurrentDoc(report.Doc, xbrl, false, false));

                Assert.Equal("测试股份有限公司", report.Control("item.CompanyName").Range.Text);
                Assert.Equal("300.00", report.Control("item.Assets").Range.Text);
                report.Quit();
            });
        }

        /// <summary>
        /// G4: the document's XBRL fails the taxonomy's value assertion (assets above 1000), and the
        /// failing fact is traced back to its content control for the result pane (WPF, not run here).
        /// </summary>
        [Fact]
        public void XbrlValidation_FindsTheFailedAssertionAndItsControl()
        {
            Sandbox.Run(folder =>
            {
                var report = Report.Open(CreateReport(folder, "item.CompanyName", "测试股份有限公司", "item.Assets", "300.00"));
                var mapping = DocumentInfo.Get(report.Doc).Mapping;
                var factMap = new List<ExportReport.FactDocMappingInfo>();

                var instance = ExportReport.Export(report.Doc, mapping, true, true, true, factMap, new List<XBRLKernel.Item>());
                var result = XbrlValidation.Validate(instance, mapping.XbrlCheck);
                XbrlValidation.FilterValidationResult(result, mapping);

                Assert.False(result.IsPerfect);
                Assert.Equal("va_Assets", result.AllAssertionResults.Single(r => !r.Satisfied).Assertion.Id);
                Assert.Equal("300.00", factMap.Single(f => f.Fact.Name == "Assets").MappedCC.Range.Text);
                report.Quit();
            });
        }

        /// <summary>
        /// G5 and the ribbon: every control of the ribbon XML reaches its handler (enabled on a
        /// report), the document-structure toggle included; its pane itself is WPF.
        /// </summary>
        [Fact]
        public void Ribbon_EveryControlReachesItsHandler()
        {
            Sandbox.Run(folder =>
            {
                var report = Report.Open(CreateReport(folder, "item.Assets", "1,300.00"));
                var ids = System.Xml.Linq.XDocument.Parse(report.Addin.GetCustomUI("Microsoft.Word.Document"))
                    .Descendants().Where(e => e.Attribute("onAction") != null).Select(e => e.Attribute("id").Value).ToList();

                Assert.Equal(new[] { "ExportReport", "报告编辑-Word", "ribbonButtonImportXbrl", "ribbonButtonXbrlValidation", "ribbonToggleButtonDocMap" }, ids);
                Assert.All(ids, id => Assert.Equal(true, report.Addin.InvokeRibbonCallback("GetEnabled", id)));
                report.Quit();
            });
        }

        /// <summary>G6: Save As of a report proposes "announcement name（公告编号：number）", or the name alone.</summary>
        [Fact]
        public void DocSaving_DefaultNameComesFromTheAnnouncement()
        {
            Sandbox.Run(folder =>
            {
                var report = Report.Open(CreateReport(folder));

                Assert.Equal("年度报告（公告编号：临2021-001）", DocSavingHandler.GetDefaultDocName(report.Doc));
                var info = DocumentInfo.Get(report.Doc).XbrlInfo;
                info.GongGaoBianHao = "";
                Assert.Equal("年度报告", DocSavingHandler.GetDefaultDocName(report.Doc));
                report.Quit();
            });
        }

        /// <summary>G7: a content control added to a report is removed again; other documents keep theirs.</summary>
        [Fact]
        public void ContentControlAdd_IsUndoneInReportsOnly()
        {
            Sandbox.Run(folder =>
            {
                var report = Report.Open(CreateReport(folder, "item.Assets", "1,300.00"));

                report.Doc.ContentControls.Add(WdContentControlType.wdContentControlText, report.Doc.Range(0, 4));
                Document other = report.App.Documents.Add();
                other.Content.Text = "text";
                other.ContentControls.Add(WdContentControlType.wdContentControlText, other.Range(0, 4));

                Assert.Equal(1, report.Doc.ContentControls.Count);
                Assert.Equal(1, other.ContentControls.Count);
                report.Quit();
            });
        }

        /// <summary>
        /// G8: leaving an edited amount formats it by the mapping (two decimals) and copies
        /// it to the other control mapped to the same fact.
        /// </summary>
        [Fact]
        public void SelectionChange_FormatsTheLeftAmountAndSyncsItsOtherMapping()
        {
            Sandbox.Run(folder =>
            {
                var report = Report.Open(CreateReport(folder, "item.Assets", "1,300.00", "item.TotalAssets", "1,300.00"));
                ContentControl assets = report.Control("item.Assets");
                int inside = assets.Range.Start + 1;
                report.Doc.Range(inside, inside).Select();
                report.App.RaiseWindowSelectionChangeEvent();

                assets.Range.Text = "2000";
                report.Doc.Range(0, 0).Select();
                report.App.RaiseWindowSelectionChangeEvent();

                Assert.Equal("2000.00", report.Control("item.Assets").Range.Text);
                Assert.Equal("2000.00", report.Control("item.TotalAssets").Range.Text);
                report.Quit();
            });
        }

        /// <summary>
        /// G9: unticking a switch deletes the deletable section linked to it. (Word reports the
        /// checkbox through PRILATO.Common's CheckBoxHandler, which ends at the obfuscator stand-in, so
        /// the test hands the new value on as that handler's event does.)
        /// </summary>
        [Fact]
        public void LinkedSection_IsDeletedWhenItsSwitchIsCleared()
        {
            Sandbox.Run(folder =>
            {
                string file = CreateReport(folder, "item.HasNotes", "有", "sec.Notes", "附注内容");
                var report = Report.Open(file);

                LinkedSectionHandler.OnSwitcherValueChanged(report.Control("item.HasNotes"), false);

                Assert.Empty(report.Doc.SelectContentControlsByTag("sec.Notes"));
                Assert.DoesNotContain("附注内容", report.Doc.Content.Text);
                report.Quit();
            });
        }

        /// <summary>
        /// The report's own equation (assets equal current plus non-current assets, from the
        /// mapping's xbrlCheck) is checked on the exported facts; an unbalanced report gets its error.
        /// </summary>
        [Fact]
        public void XbrlValidation_ReportsTheUnbalancedEquationOfTheMapping()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder, Report.Mapping.Replace("</cm:mappings>", "</cm:mappings>" +
                    "<cm:xbrlCheck><cm:Expression>&lt;Assets_I2020&gt;=&lt;CurrentAssets_I2020&gt;+&lt;NonCurrentAssets_I2020&gt;</cm:Expression></cm:xbrlCheck>"));
                var report = Report.Open(Report.CreateFile(Path.Combine(folder, "report.docx"),
                    "item.Assets", "1,300.00", "item.CurrentAssets", "1,000.00", "item.NonCurrentAssets", "200.00"));
                var mapping = DocumentInfo.Get(report.Doc).Mapping;

                // The report's own equations (ExtXbrlValidation) are shown to members only; nobody is signed in here.
                var errors = ExtXbrlValidation.VerifyAllExt(ExportReport.Export(report.Doc, mapping), mapping.XbrlCheck);

                var error = Assert.Single(errors.OfType<EquationError>());
                Assert.Equal("<Assets_I2020>=<CurrentAssets_I2020>+<NonCurrentAssets_I2020>", error.Equation.Statement);
                report.Quit();
            });
        }
    }
}
