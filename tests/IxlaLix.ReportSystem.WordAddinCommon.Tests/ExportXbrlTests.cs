using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    public class ExportXbrlTests
    {
        /// <summary>
        /// The namespace the exported facts are written in.
        /// </summary>
        private static readonly XNamespace T = "http://example.com/xbrl/test";
        private static readonly XNamespace Xbrli = "http://www.xbrl.org/2003/instance";

        /// <summary>ExportXbrlFunc.Export's work after its dialogs: export and validate, real contexts, comments, save.</summary>
        [Fact]
        public void Export_WritesTheMappedControlsAsFactsWithTheReportsContexts()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.Create(
                    Report.Item("Assets", Report.Instant, "CNY", "1,300.00"),
                    Report.Item("Revenue", Report.Duration, "CNY", "50"),
                    Report.Item("CurrentAssets", Report.Instant, "CNY", null));

                XbrlValidationFunc.ExportAndValidate(report.Doc, out var instance, out var result);
                XbrlUtils.ProcessContextAndRef(instance, report.Doc);
                var xml = instance.ToXml();
                XbrlUtils.AddCommentsToXbrlInstance(xml, report.Doc);
                string path = Path.Combine(folder, "out.xbrl");
                xml.Save(path);

                var root = XDocument.Load(path).Root;
                var assets = root.Element(T + "Assets");
                // "1,300.00" in the document is written as "1300.00", and "50" is written as
                // "50.00".
                Assert.Equal("1300.00", assets.Value);
                Assert.Equal("50.00", root.Element(T + "Revenue").Value);
                // A control that holds no value produces no fact.
                Assert.Null(root.Element(T + "CurrentAssets"));

                var context = root.Elements(Xbrli + "context").Single(c => (string)c.Attribute("id") == (string)assets.Attribute("contextRef"));
                // The instant context is named after the period end: 2020-12-31 becomes
                // "20201231term2".
                Assert.Equal("20201231term2", (string)context.Attribute("id"));
                Assert.Equal(Report.Stock, context.Descendants(Xbrli + "identifier").Single().Value);
                Assert.Equal("2020-12-31", context.Descendants(Xbrli + "instant").Single().Value);
                var duration = root.Elements(Xbrli + "context").Single(c => (string)c.Attribute("id") == (string)root.Element(T + "Revenue").Attribute("contextRef"));
                Assert.Equal("2020-01-01", duration.Descendants(Xbrli + "startDate").Single().Value);
                // The template-version comment sits at document level, outside the root element.
                Assert.Contains(root.Document.Nodes().OfType<XComment>(), c => c.Value.Contains("template version: 1.0"));
            });
        }
    }
}
