using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PRILATO.Common.Utils;
using GarteLix.Addin.RibbonHandlers;
using Xunit;

namespace GarteLix.Addin.Tests
{
    public class ExportReportTests
    {
        /// <summary>
        /// G1: the ribbon's ExportReport writes the report's XBRL (facts from the content controls by
        /// the mapping), a PDF (through Word's PDF export) and the Word file into a new time-stamped
        /// folder beside the document; the XBRL ends with the PDF's MD5 and the PDF holds the XBRL's.
        /// </summary>
        [Fact]
        public void ExportReport_WritesXbrlPdfAndWordIntoATimeStampedFolder()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                string file = Report.CreateFile(Path.Combine(folder, "report.docx"),
                    "item.CompanyName", "测试股份有限公司", "item.Assets", "1,300.00", "item.CurrentAssets", "1,000.00", "item.NonCurrentAssets", "300.00");
                var report = Report.Open(file);
                // Word 2013: the PDF update check of Word 2016 reads hidden registry names (see README).
                report.App.Version = "15.0";

                report.Addin.InvokeRibbonCallback("OnRibbonAction", "ExportReport");

                string dir = Directory.GetDirectories(folder, "report-*").Single();
                Assert.Matches(@"report-\d{14}$", dir);
                Assert.Equal(new[] { "600000-03-20201231-模板生成.xbrl", "report-模板生成.pdf", "report.docx" }.OrderBy(n => n, System.StringComparer.Ordinal),
                    Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, System.StringComparer.Ordinal));
                string xbrl = File.ReadAllText(Path.Combine(dir, "600000-03-20201231-模板生成.xbrl"));
                var doc = new XmlDocument();
                doc.LoadXml(xbrl);
                var ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("t", "http://example.com/xbrl/test");
                Assert.Equal("1300.00", doc.SelectSingleNode("//t:Assets", ns).InnerText);
                Assert.Equal("测试股份有限公司", doc.SelectSingleNode("//t:CompanyName", ns).InnerText);
                string pdf = Path.Combine(dir, "report-模板生成.pdf");
                Assert.EndsWith("<!--Pdf MD5:" + MD5Helper.GetFileMD5(pdf) + " -->", xbrl);
                // The PDF carries the XBRL and its hash, taken before the PDF's hash was appended.
                byte[] bytes = File.ReadAllBytes(Path.Combine(dir, "600000-03-20201231-模板生成.xbrl"));
                int hashed = bytes.Length - Encoding.UTF8.GetByteCount(xbrl.Substring(xbrl.LastIndexOf("<!--Pdf MD5:")));
                string xbrlMd5;
                using (var md5 = MD5.Create())
                    xbrlMd5 = string.Concat(md5.ComputeHash(bytes, 0, hashed).Select(b => b.ToString("x2")));
                using (PdfDocument document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
                {
                    Assert.Equal(xbrlMd5, document.CustomValues.Elements.GetString("/ReportXbrlMD5"));
                    Assert.Equal("600000", document.CustomValues.Elements.GetString("/ReportCompanyCode"));
                }
                report.Quit();
            });
        }

        /// <summary>
        /// A context named by the period placeholder "t-1" (the year before the announcement date's,
        /// from 1 January to the same day) is exported under its dated id and period.
        /// </summary>
        [Fact]
        public void Export_ResolvesThePeriodPlaceholderOfThePriorYear()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder, Report.Mapping.Replace("'D2020'", "'t-1'"));
                var report = Report.Open(Report.CreateFile(Path.Combine(folder, "report.docx"), "item.CompanyName", "测试股份有限公司"));
                DocumentInfo.Get(report.Doc).XbrlInfo.GongGaoRiQi = new System.DateTime(2021, 3, 31);

                var context = ExportedContextOfCompanyName(report);
                Assert.Equal("ctTx20200101_20200331", context.Id);
                Assert.Equal(new System.DateTime(2020, 1, 1), context.Period.StartDate);
                Assert.Equal(new System.DateTime(2020, 3, 31), context.Period.EndDate);
                report.Quit();
            });
        }

        /// <summary>
        /// A context named by the year placeholders "_[year-1]_[year]" (whole years, the report's
        /// and the one before) is exported under the years and the period they span.
        /// </summary>
        [Fact]
        public void Export_ResolvesTheYearPlaceholdersOfAWholeYearsPeriod()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder, Report.Mapping.Replace("'D2020'", "'D_[year-1]_[year]'"));
                var report = Report.Open(Report.CreateFile(Path.Combine(folder, "report.docx"), "item.CompanyName", "测试股份有限公司"));

                var context = ExportedContextOfCompanyName(report);
                Assert.Equal("D2019_2020", context.Id);
                Assert.Equal(new System.DateTime(2019, 1, 1), context.Period.StartDate);
                Assert.Equal(new System.DateTime(2020, 12, 31), context.Period.EndDate);
                report.Quit();
            });
        }

        /// <summary>The context under which the export writes the report's CompanyName.</summary>
        private static XBRLKernel.Context ExportedContextOfCompanyName(Report report)
        {
            var instance = ExportReport.Export(report.Doc, DocumentInfo.Get(report.Doc).Mapping);
            return instance.Facts.OfType<XBRLKernel.Item>().Single(f => f.Name == "CompanyName").ContextRef;
        }
    }
}
