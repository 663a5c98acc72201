using System.Linq;
using Xunit;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    public class DocumentContextTests
    {
        [Fact]
        public void GetContext_ReadsTheReportFromTheDocumentsCustomXmlParts()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.Create(Report.Item("Assets", Report.Instant, "CNY", "300.00"));

                var context = DocumentContext.GetContext(report.Doc);

                Assert.True(context.IsReport);
                Assert.Equal(Report.Template, context.ReportConfig.WordTemplateFileName);
                Assert.NotNull(context.XbrlTaxonomy.GetElement("Assets"));
                // Getting the context writes a DocID variable into the document.
                Assert.Contains(report.Doc.Variables, v => v.Name == Strings.DocID);
                // Contexts are kept per document, so a second call returns the same instance.
                Assert.Same(context, DocumentContext.GetContext(report.Doc));

                var info = new XbrlInfo(report.Doc);
                Assert.Equal(Report.Stock, info.ZhengQuanDaiMa);
                Assert.Equal(Report.Year, info.ReportYear);
                var mapping = new XbrlMapping(report.Doc).ItemMappings.Single();
                Assert.Equal(report.Controls["Assets"].ID, mapping.CCid);
                Assert.Equal(Report.Instant, mapping.ContextId);
            });
        }

        [Fact]
        public void GetContext_OnANewReportHoldsTheIdsItWritesToTheDocument()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.Create(Report.Item("Assets", Report.Instant, "CNY", "300.00"));

                var context = DocumentContext.GetContext(report.Doc);

                Assert.NotNull(context.ReportID);
                // The ids held by the context are exactly the ones written to the document
                // variables.
                Assert.Equal(report.Doc.Variables.Single(v => v.Name == Strings.ReportID).Value, context.ReportID);
                Assert.Equal(report.Doc.Variables.Single(v => v.Name == Strings.DocID).Value, context.DocID);
            });
        }
    }
}
