using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    public class ExportWordTests
    {
        [Fact]
        public void Export_WritesACopyWithoutControlsAndMappingParts()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.Create(Report.Item("Assets", Report.Instant, "CNY", "1,300.00"));
                string source = Path.Combine(folder, "report.docx");
                report.Doc.SaveAs(source);
                string clean = Path.Combine(folder, "clean.docx");

                // The export goes to a separate file, and the source file is checked below to be
                // unchanged.
                ExportWordFunc.Export(report.Doc, clean, false);

                using (var doc = WordprocessingDocument.Open(clean, false))
                {
                    var body = doc.MainDocumentPart.Document.Body;
                    Assert.Empty(body.Descendants<SdtElement>());
                    // Removing a control leaves its text in the body. Here that text follows the
                    // full-width colon.
                    Assert.Contains("Assets：1,300.00", body.InnerText);
                    // The copy loses every custom XML part that carries the mapping namespace.
                    Assert.DoesNotContain(doc.MainDocumentPart.CustomXmlParts, p => new StreamReader(p.GetStream()).ReadToEnd().Contains(XbrlMapping.SchemNamespace));
                }
                using (var doc = WordprocessingDocument.Open(source, false))
                {
                    Assert.NotEmpty(doc.MainDocumentPart.Document.Body.Descendants<SdtElement>());
                    Assert.Contains(doc.MainDocumentPart.CustomXmlParts, p => new StreamReader(p.GetStream()).ReadToEnd().Contains(XbrlMapping.SchemNamespace));
                }
            });
        }
    }
}
