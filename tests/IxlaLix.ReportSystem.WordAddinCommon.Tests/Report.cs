using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using XBRLKernel;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    /// <summary>
    /// A report as the add-in sees it: the program folder's report configuration and XBRL instance
    /// template (for the test taxonomy of Data), and a Word document (the NetOffice stand-in's) whose
    /// content controls are mapped to taxonomy elements through the document's XbrlMapping and
    /// XbrlInfo custom XML parts.
    /// </summary>
    internal sealed class Report
    {
        public const string Code = "GB0301";
        public const string Stock = "600000";
        public const int Year = 2020;
        /// <summary>Context placeholders of the template: year-end instant and the year.</summary>
        public const string Instant = "Year1231term2";
        public const string Duration = "Year0101_Year1231term1";
        /// <summary>A context of the check rules' form ("[element];[c1]").</summary>
        public const string C1 = "c1";

        private const string XbrliNs = "http://www.xbrl.org/2003/instance";

        public Application App { get; private set; }
        public Document Doc { get; private set; }
        public XbrlMapping Mapping { get; private set; }
        /// <summary>The content control mapped to each element.</summary>
        public Dictionary<string, ContentControl> Controls { get; } = new Dictionary<string, ContentControl>();

        /// <summary>Writes the report configuration, the instance template and points XBRLKernel at the shipped taxonomy (Caches).</summary>
        public static void PrepareProgramFolder(string folder)
        {
            File.WriteAllText(Path.Combine(folder, "ReportInitConfig.xml"),
                "<config><taxonomyVersions version='2017-12-31 1.0' gb0101version='2018-06-30 1.0'/><buildBy>CI</buildBy>" +
                "<templateVersions version='3.1'/>" +
                "<report name='半年度报告' code='" + Code + "' word-template='Annual.docx' isXBRL='true' schemaRef='http://example.com/xbrl/test.xsd'/>" +
                "</config>");
            string doc = Directory.CreateDirectory(Path.Combine(folder, "ReportConfig", "Annual", "Doc")).FullName;
            File.WriteAllText(Path.Combine(doc, "xbrl-instance-template.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                "<xbrli:xbrl xmlns:xbrli=\"" + XbrliNs + "\" xmlns:link=\"http://www.xbrl.org/2003/linkbase\" " +
                "xmlns:xlink=\"http://www.w3.org/1999/xlink\" xmlns:iso4217=\"http://www.xbrl.org/2003/iso4217\" xmlns:t=\"http://example.com/xbrl/test\">\n" +
                "  <link:schemaRef xlink:type=\"simple\" xlink:href=\"http://example.com/xbrl/test.xsd\"/>\n" +
                "  <link:roleRef roleURI=\"http://example.com/xbrl/test/role/BalanceSheet\" xlink:type=\"simple\" xlink:href=\"http://example.com/xbrl/test.xsd\"/>\n" +
                "</xbrli:xbrl>");
            XbrlUtilities.SetTaxonomyDirectory(Path.Combine(folder, "Caches"));
        }

        /// <summary>The report template's extension folder (ReportConfig.GetExtDir), for its rule files.</summary>
        public static string ExtDir(string folder)
        {
            return Path.Combine(folder, "ReportConfig", "Annual");
        }

        /// <summary>
        /// A new report document with one content control per item: (element, context, unit, text).
        /// </summary>
        public static Report Create(params string[][] items)
        {
            var report = new Report { App = new Application() };
            report.Doc = report.App.Documents.Add();
            new XbrlInfo { ReportCode = Code, ZhengQuanDaiMa = Stock, ReportYear = Year, Template = "Annual.docx" }.SaveToWord(report.Doc);

            var mapping = new XbrlMapping
            {
                ContextsXML = "<xbrlContexts xmlns=\"" + XbrlMapping.SchemNamespace + "\">" +
                    Context(Instant, "<xbrli:instant>2020-12-31</xbrli:instant>") +
                    Context(Duration, "<xbrli:startDate>2020-01-01</xbrli:startDate><xbrli:endDate>2020-12-31</xbrli:endDate>") +
                    Context(C1, "<xbrli:instant>2020-12-31</xbrli:instant>") +
                    "</xbrlContexts>",
                UnitsXML = "<xbrlUnits xmlns=\"" + XbrlMapping.SchemNamespace + "\">" +
                    "<xbrli:unit xmlns:xbrli=\"" + XbrliNs + "\" id=\"CNY\"><xbrli:measure>iso4217:CNY</xbrli:measure></xbrli:unit>" +
                    "</xbrlUnits>"
            };
            foreach (var item in items)
            {
                var cc = report.AddControl(item[0] + "：", item.Length > 3 ? item[3] : null);
                mapping.AddItemMapping(cc.ID, item[0], item[1], "", item[2], string.IsNullOrEmpty(item[2]) ? (int?)null : 2);
                report.Controls[item[0]] = cc;
            }
            mapping.SaveToWord(report.Doc);
            report.Mapping = mapping;
            return report;
        }

        /// <summary>A paragraph "label [control]"; the control shows its placeholder when text is null.</summary>
        public ContentControl AddControl(string label, string text)
        {
            int start = Doc.Content.End + label.Length;
            Doc.Content.InsertAfter(label + text + "\r");
            return Doc.ContentControls.Add(WdContentControlType.wdContentControlText, Doc.Range(start, start + (text ?? "").Length));
        }

        private static string Context(string id, string period)
        {
            return "<xbrli:context xmlns:xbrli=\"" + XbrliNs + "\" id=\"" + id + "\"><xbrli:entity>" +
                "<xbrli:identifier scheme=\"http://www.sse.com.cn\">000000</xbrli:identifier></xbrli:entity>" +
                "<xbrli:period>" + period + "</xbrli:period></xbrli:context>";
        }

        public static string[] Item(string element, string context, string unit, string text)
        {
            return new[] { element, context, unit, text };
        }
    }
}
