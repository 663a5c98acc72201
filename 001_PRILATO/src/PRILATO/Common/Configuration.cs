/*
 * Loads report definitions and version strings once from config.xml beside the assembly, then
 * answers lookups by report code. The static constructor calls LoadConfig. LoadConfig reads the
 * version attributes and BuildBy, turns each Report element under Temp, Regular and Summaries into
 * a ReportConfig through Parse, tags it with its ReportType and appends it to the matching list.
 * AllReportConfigs is filled last, in Temp, Regular, Summary order, and every code lookup searches
 * it, so that order decides which entry is found first for a shared code. A load failure is only
 * logged, and the state stays as far as loading got.
 */
using PRILATO.Common;
using PRILATO.Common.Utils;
using static PRILATO.Common.Utils.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace PRILATO.Common
{
    public class Configuration
    {
        public const string TEMPLATEFOLDER = "Template";
        /// <summary>
        /// These stay empty strings if config.xml is missing or loading fails before they are read.
        /// </summary>
        private static string TaxonomyVersion = string.Empty;
        private static string GB0101TaxonomyVersion = string.Empty;
        private static string GB0301TaxonomyVersion = string.Empty;
        private static string TemplateVersion = string.Empty;

        private static List<ReportConfig> RegularReportConfigs = new List<ReportConfig>();

        private static List<ReportConfig> TempReportConfigs = new List<ReportConfig>();

        private static List<ReportConfig> SummaryConfigs = new List<ReportConfig>();

        /// <summary>
        /// This is a public, writable list, so callers can change what the code lookups below see.
        /// </summary>
        public static List<ReportConfig> AllReportConfigs = new List<ReportConfig>();
        /// <summary>
        /// This runs once, before the first use of any static member. With no file, all lists stay
        /// empty and BuildBy stays null.
        /// </summary>
        static Configuration()
        {
            var path = System.IO.Path.Combine(Utils.DllPathHelper.GetDllLocation(), "config.xml");
            if (!System.IO.File.Exists(path))
            {
                LogHelper.LogErrMsg("配置文件{0}不存在！", path);
            }
            else
                LoadConfig(path);
        }


        private static void LoadConfig(string configPath)
        {
            try
            {
                System.Xml.XmlDocument xXmlDocument = new System.Xml.XmlDocument();
                // A null resolver stops Load from fetching any external DTD or entity that the
                // file references.
                xXmlDocument.XmlResolver = null;
                xXmlDocument.Load(configPath);
                // If a required node such as TaxonomyVersion, BuildBy or Tample is absent, the
                // cast gives null and the member access throws, so the catch below ends the whole
                // load.
                TaxonomyVersion = (xXmlDocument.DocumentElement.SelectSingleNode("TaxonomyVersion") as XmlElement).GetAttribute("value");
                BuildBy = (xXmlDocument.DocumentElement.SelectSingleNode("BuildBy") as XmlElement).InnerText;
                GB0101TaxonomyVersion = (xXmlDocument.DocumentElement.SelectSingleNode("TaxonomyVersion") as XmlElement).GetAttribute("GB0101");
                GB0301TaxonomyVersion = (xXmlDocument.DocumentElement.SelectSingleNode("TaxonomyVersion") as XmlElement).GetAttribute("GB0301");
                TemplateVersion = (xXmlDocument.DocumentElement.SelectSingleNode("Tample") as XmlElement).GetAttribute("value");

                // The loops below run in order: Temp, then Regular, then Summaries.
                XmlNodeList xnl = xXmlDocument.DocumentElement.SelectNodes("Temp/Report");
                foreach (System.Xml.XmlElement item in xnl)
                {
                    var r = Parse(item);
                    if (r != null)
                    {
                        r.Type = ReportType.Temp;
                        TempReportConfigs.Add(r);
                    }
                }
                var xnlGeneral = xXmlDocument.DocumentElement.SelectNodes("Regular/Report");
                foreach (System.Xml.XmlElement item in xnlGeneral)
                {
                    var r = Parse(item);
                    if (r != null)
                    {
                        r.Type = ReportType.Regular;
                        RegularReportConfigs.Add(r);

                    }
                }
                var summaries = xXmlDocument.DocumentElement.SelectNodes("Summaries/Report");
                foreach (System.Xml.XmlElement item in summaries)
                {
                    var r = Parse(item);
                    if (r != null)
                    {
                        r.Type = ReportType.Summary;
                        SummaryConfigs.Add(r);
                    }
                }

                // This step comes after all three loops. An exception in any loop skips it,
                // leaving AllReportConfigs empty even if some per-type lists were filled.
                AllReportConfigs.AddRange(TempReportConfigs);
                AllReportConfigs.AddRange(RegularReportConfigs);
                AllReportConfigs.AddRange(SummaryConfigs);
            }
            catch (Exception err)
            {
                // The error is logged and not rethrown, so callers see only partly loaded data and
                // no exception.
                LogHelper.LogErrMsg(err, "配置文件{0}解析错误！", configPath);
            }
        }

        private static ReportConfig Parse(XmlElement xe)
        {
            //<Report Name="CB_FN_01_001|合并资产负债表" FormatName="CB_FN_01_001||合并资产负债表" Code="CB_FN_01_001" WordTemplateFileName="PRILATO_CB_FN_01_001.dotx" XlsxTemplateFileName="CB_FN_01_001.Xbrl.xlsx" WordFinancialTemplateFileName="PRILATO_CB_FN_01_001_01.dotx" IsXBRL="True" SchemaRef="gb0201">
            ReportConfig report = new ReportConfig();
            // Both values come from the Name attribute. "A||B" gives Name "AB" and FormatName "A",
            // a newline, "B".
            report.Name = xe.GetAttribute("Name").Replace("||", "");
            report.FormatName = xe.GetAttribute("Name").Replace("||", System.Environment.NewLine);
            report.Code = xe.GetAttribute("Code");
            report.WordTemplateFileName = xe.GetAttribute("WordTemplateFileName");
            report.XlsxTemplateFileName = xe.GetAttribute("XlsxTemplateFileName");
            report.WordFinancialTemplateFileName = xe.GetAttribute("WordFinancialTemplateFileName");
            report.SummaryTemplateFileName = xe.GetAttribute("SummaryTemplateFileName");
            // A missing attribute reads as an empty string, and Convert.ToBoolean throws on it or
            // on any text other than true/false, ignoring case. That aborts the whole load through
            // LoadConfig's catch.
            report.IsXBRL = Convert.ToBoolean(xe.GetAttribute("IsXBRL"));
            report.SchemaRef = xe.GetAttribute("SchemaRef");
            report.Publisher = xe.GetAttribute("Publisher");
            report.PublishDate = xe.GetAttribute("PublishDate");
            report.Preview = xe.GetAttribute("Preview");
            //<Report Name="财务概要" Code="PRILATO_Finance" Visible="false" >
            report.Group = xe.GetAttribute("Group");

            // Visible defaults to true when the attribute is absent or isn't a valid boolean. Only
            // an explicit "false", in any case, hides the report.
            if (xe.HasAttribute("Visible"))
            {
                var strVisible = xe.GetAttribute("Visible");
                bool vis;
                if (bool.TryParse(strVisible, out vis))
                    report.Visible = vis;
                else
                    report.Visible = true;
            }
            else
            {
                report.Visible = true;
            }
            XmlNodeList xcs = xe.SelectNodes("Conditions/Condition");
            // Conditions is never null, and it is an empty list when no Conditions/Condition nodes
            // exist.
            report.Conditions = new List<Condition>();
            foreach (XmlElement item in xcs)
            {
                Condition c = new Condition(item);
                report.Conditions.Add(c);
            }

            var parts = xe.SelectSingleNode("DocumentParts");
            // Parts is likewise never null, whether or not a DocumentParts element is present.
            report.Parts = new List<Part>();
            if (parts != null)
            {
                var xps = parts.SelectNodes("Part");
                foreach (XmlElement item in xps)
                {
                    Part p = new Part(item);
                    report.Parts.Add(p);
                }
            }

            return report;
        }









        public static string GetTaxonomyVersion()
        {
            return TaxonomyVersion;
        }

        public static string GetGB0101TaxonomyVersion()
        {
            return GB0101TaxonomyVersion;
        }

        public static string GetGB0301TaxonomyVersion()
        {
            return GB0301TaxonomyVersion;
        }

        public static string GetTemplateVersion()
        {
            return TemplateVersion;
        }


        /// <summary>
        /// 获取或设置 构建用户信息
        /// 属性：为XML的InnerText
        /// </summary>
        public static string BuildBy { get; private set; }

        /// <summary>
        /// 获取全部常规财务报表配置。
        /// </summary>
        /// <returns></returns>
        public static IList<ReportConfig> GetAllRegularReportConfigs()
        {
            // ToList returns a new list, so callers can't add or remove entries in the stored one.
            // The ReportConfig objects themselves are shared.
            return RegularReportConfigs.ToList();
        }

        /// <summary>
        /// 获取全部带临时文件的财务报表配置。
        /// </summary>
        /// <returns></returns>
        public static IList<ReportConfig> GetAllTempReportConfigs()
        {
            return TempReportConfigs.ToList();
        }


        public static ReportConfig GetReportConfigByCode(string reportCode)
        {
            // The match ignores case. When codes repeat, the Temp entry comes before the Regular
            // one, and Regular before Summary.
            var config = AllReportConfigs.FirstOrDefault(c => string.Equals(c.Code, reportCode, StringComparison.OrdinalIgnoreCase));
            return config;
        }

        public static List<ReportConfig> GetReportConfigsByCode(string reportCode)
        {
            var configs = AllReportConfigs.Where(c => string.Equals(c.Code, reportCode, StringComparison.OrdinalIgnoreCase)).ToList();
            return configs;
        }

        /// <summary>
        /// 获取产品化使用 配置
        /// </summary>
        /// <param name="reportCode">reportCode</param>
        /// <param name="schemaRef">gb0101 or gb0301</param>
        /// <returns></returns>
        public static ReportConfig GetConfig(string reportCode, string schemaRef)
        {


            // schemaRef is checked only when several configs share the code. A single match is
            // returned whatever its SchemaRef. With two entries for code X, SchemaRef "gb0101" and
            // "gb0301", passing "gb0301" returns the second one, while "GB0301" returns null
            // because this comparison is ordinal and case-sensitive.
            ReportConfig report = null;
            var configs = GetReportConfigsByCode(reportCode);
            if (configs.Count == 0)
                report = null;
            else if (configs.Count == 1)
                report = configs.First();
            else
            {
                //多个时返回指定schemaRef的模板。
                report = configs.FirstOrDefault(c => string.Equals(c.SchemaRef, schemaRef));
            }
            return report;
        }

        /// <summary>
        /// 获取所有的模板配置文件
        /// </summary>
        /// <param name="reportCode"></param>
        /// <param name="schemaRef"></param>
        /// <returns></returns>
        public static List<ReportConfig> GetConfigs(string reportCode, string schemaRef)
        {
            var configs = GetReportConfigsByCode(reportCode);
            // Unlike GetConfig, this always filters by schemaRef, even for a single match, using
            // the same case-sensitive comparison. A null schemaRef matches only configs whose
            // SchemaRef is null.
            var ret = configs.Where(c => string.Equals(c.SchemaRef, schemaRef)).ToList();
            return ret;


        }


    }
}
