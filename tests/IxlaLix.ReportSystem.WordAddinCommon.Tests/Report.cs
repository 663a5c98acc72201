using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using XBRLKernel;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    /// <summary>
    /// A report as the add-in sees it: the program folder's shipped report (the first XBRL report of its
    /// configuration, with its instance template and Word template), and a Word document (the NetOffice
    /// stand-in's) whose content controls are mapped to taxonomy elements through the document's
    /// XbrlMapping and XbrlInfo custom XML parts.
    /// </summary>
    internal sealed class Report
    {
        public const string Stock = "600000";
        public const int Year = 2020;
        /// <summary>Context placeholders: year-end instant and the year; the shipped template's where the program folder has it.</summary>
        public static string Instant { get; private set; } = "Year1231term2";
        public static string Duration { get; private set; } = "Year0101_Year1231term1";
        /// <summary>A context of the check rules' form ("[element];[c1]").</summary>
        public const string C1 = "c1";

        private const string XbrliNs = "http://www.xbrl.org/2003/instance";

        /// <summary>The shipped report's code and Word template.</summary>
        public static string Code { get; private set; }
        public static string Template { get; private set; }

        public Application App { get; private set; }
        public Document Doc { get; private set; }
        public XbrlMapping Mapping { get; private set; }
        /// <summary>The content control mapped to each element.</summary>
        public Dictionary<string, ContentControl> Controls { get; } = new Dictionary<string, ContentControl>();

        /// <summary>Reads the shipped report from the program folder's configuration and points XBRLKernel at the shipped taxonomy (Caches).</summary>
        public static void PrepareProgramFolder(string folder)
        {
            var config = IxlaLix.ReportSystem.Common.Configuration.GetAllRegularReportConfigs().First(c => c.IsXBRL);
            Code = config.Code;
            Template = config.WordTemplateFileName;
            var templateMapping = XbrlUtils.TryGetXbrlMappingFromDocTemplate(config);
            if (templateMapping != null)
            {
                // The export takes the contexts from the template, so the reports use its contexts.
                var ids = XElement.Parse(templateMapping.ContextsXML).Elements().Select(c => (string)c.Attribute("id")).ToList();
                Instant = ids.Single(id => id.EndsWith("term2"));
                Duration = ids.Single(id => id.EndsWith("term1"));
            }
            XbrlUtilities.SetTaxonomyDirectory(Path.Combine(folder, "Caches"));
        }

        /// <summary>The report template's extension folder (ReportConfig.GetExtDir), for its rule files.</summary>
        public static string ExtDir(string folder)
        {
            return Path.Combine(folder, "ReportConfig", Path.GetFileNameWithoutExtension(Template));
        }

        /// <summary>A new report made from the shipped Word template (Templates), with the controls of the given elements filled ("element=text").</summary>
        public static Report FromTemplate(string folder, params string[] values)
        {
            return FromTemplate(folder, true, values);
        }

        /// <summary>As above; without withInfo the document keeps the XbrlInfo the template gives it, as the add-in's Documents.Add does.</summary>
        public static Report FromTemplate(string folder, bool withInfo, params string[] values)
        {
            var report = new Report { App = new Application() };
            report.Doc = report.App.Documents.Add(Path.Combine(folder, "Templates", Template));
            if (withInfo)
                new XbrlInfo { ReportCode = Code, ZhengQuanDaiMa = Stock, ReportYear = Year, Template = Template }.SaveToWord(report.Doc);
            report.Mapping = new XbrlMapping(report.Doc);
            foreach (ContentControl cc in report.Doc.ContentControls)
                report.Controls[report.Mapping.ItemMappings.Single(m => m.CCid == cc.ID).EleName] = cc;
            foreach (var value in values.Select(v => v.Split('=')))
                report.Controls[value[0]].Range.Text = value[1];
            return report;
        }

        /// <summary>
        /// A new report document with one content control per item: (element, context, unit, text).
        /// </summary>
        public static Report Create(params string[][] items)
        {
            var report = new Report { App = new Application() };
            report.Doc = report.App.Documents.Add();
            new XbrlInfo { ReportCode = Code, ZhengQuanDaiMa = Stock, ReportYear = Year, Template = Template }.SaveToWord(report.Doc);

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
