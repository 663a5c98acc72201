using System.IO;
using Xunit;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    public class ImportXbrlTests
    {
        /// <summary>An instance file as exported, with the real dates of the 2020 report.</summary>
        internal static string WriteInstance(string folder, string assets, string revenue)
        {
            // The name follows the exported pattern of stock, report code and period end; the
            // period end here is 20201231.
            string path = Path.Combine(folder, Report.Stock + "_" + Report.Code + "_20201231_XbrlInstance.xbrl");
            // The context ids carry real dates, not template placeholders: 20201231term2 is the
            // instant and 20200101_20201231term1 is the year's duration.
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                "<xbrli:xbrl xmlns:xbrli=\"http://www.xbrl.org/2003/instance\" xmlns:link=\"http://www.xbrl.org/2003/linkbase\" " +
                "xmlns:xlink=\"http://www.w3.org/1999/xlink\" xmlns:iso4217=\"http://www.xbrl.org/2003/iso4217\" xmlns:t=\"http://example.com/xbrl/test\">\n" +
                "  <link:schemaRef xlink:type=\"simple\" xlink:href=\"http://example.com/xbrl/test.xsd\"/>\n" +
                "  <xbrli:context id=\"20201231term2\"><xbrli:entity><xbrli:identifier scheme=\"http://www.sse.com.cn\">600000</xbrli:identifier></xbrli:entity>" +
                "<xbrli:period><xbrli:instant>2020-12-31</xbrli:instant></xbrli:period></xbrli:context>\n" +
                "  <xbrli:context id=\"20200101_20201231term1\"><xbrli:entity><xbrli:identifier scheme=\"http://www.sse.com.cn\">600000</xbrli:identifier></xbrli:entity>" +
                "<xbrli:period><xbrli:startDate>2020-01-01</xbrli:startDate><xbrli:endDate>2020-12-31</xbrli:endDate></xbrli:period></xbrli:context>\n" +
                "  <xbrli:unit id=\"CNY\"><xbrli:measure>iso4217:CNY</xbrli:measure></xbrli:unit>\n" +
                "  <t:Assets contextRef=\"20201231term2\" unitRef=\"CNY\" decimals=\"2\">" + assets + "</t:Assets>\n" +
                "  <t:Revenue contextRef=\"20200101_20201231term1\" unitRef=\"CNY\" decimals=\"2\">" + revenue + "</t:Revenue>\n" +
                "</xbrli:xbrl>");
            return path;
        }

        [Fact]
        public void ImportXbrl_FillsTheMappedControlsFromTheInstance()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                // Assets takes an instant context and Revenue a duration, which matches the two
                // contexts that WriteInstance writes.
                var report = Report.Create(
                    Report.Item("Assets", Report.Instant, "CNY", null),
                    Report.Item("Revenue", Report.Duration, "CNY", "1.00"));
                string file = WriteInstance(folder, "1300.00", "50.00");

                ImportXbrlFunc.ImportXbrl(report.Doc, file);

                // 1300.00 is expected back as "1,300" and 50.00 as "50". The two items differ only
                // in their last argument, null against "1.00".
                Assert.Equal("1,300", report.Controls["Assets"].Range.Text);
                Assert.Equal("50", report.Controls["Revenue"].Range.Text);
            });
        }
    }
}
