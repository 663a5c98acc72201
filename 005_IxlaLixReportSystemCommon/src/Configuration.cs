/*
 * Loads report definitions and version strings once, from an XML file in the program's folder,
 * into static fields that callers read through static getters. The static constructor resets every
 * field to empty and calls LoadConfig only if the file exists, so a missing file leaves empty
 * strings and empty lists. LoadConfig reads the version nodes, then parses each tempReport, report
 * and summaryReport element with Parse and tags it with its ReportType. It then merges the three
 * lists into AllReportConfigs, which the code lookups search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Configuration;

namespace IxlaLix.ReportSystem.Common
{
    public class Configuration
    {
        private static string TaxonomyVersion;
        private static string GB0101TaxonomyVersion;
        private static string TemplateVersion;
        private static List<ReportConfig> RegularReportConfigs;
        private static List<ReportConfig> TempReportConfigs;
        private static List<ReportConfig> SummaryConfigs;

        /// <summary>
        /// 所有的报表配置
        /// </summary>
        public static List<ReportConfig> AllReportConfigs;

        /// <summary>
        /// Set only by LoadConfig from the buildBy element's text, so it stays null when the file
        /// is missing or loading fails before that step.
        /// </summary>
        public static string BuildBy { get; private set; }

        static Configuration()
        {
            TaxonomyVersion = string.Empty;
            GB0101TaxonomyVersion = string.Empty;
            TemplateVersion = string.Empty;
            RegularReportConfigs = new List<ReportConfig>();
            TempReportConfigs = new List<ReportConfig>();
            SummaryConfigs = new List<ReportConfig>();
            AllReportConfigs = new List<ReportConfig>();
            string path = Path.Combine(ApplicationHelper.GetProgramLocation(), Constant.REPORT_INIT_CONFIG_FILE_NAME);
            if (!File.Exists(path))
                return;
            LoadConfig(path);
        }

        static void LoadConfig(string configPath)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched during Load.
                doc.XmlResolver = null;
                doc.Load(configPath);
                // Each of taxonomyVersions, buildBy and templateVersions must exist. If one is
                // missing, the as-cast yields null, the next call throws, and the catch below ends
                // loading before any report is read.
                TaxonomyVersion = (doc.DocumentElement.SelectSingleNode("taxonomyVersions") as XmlElement).GetAttribute(Constant.TAXONOMYVERSION_XMLNODE_VERSION_NAME);
                BuildBy = (doc.DocumentElement.SelectSingleNode("buildBy") as XmlElement).InnerText;
                GB0101TaxonomyVersion = (doc.DocumentElement.SelectSingleNode("taxonomyVersions") as XmlElement).GetAttribute("gb0101version");
                TemplateVersion = (doc.DocumentElement.SelectSingleNode("templateVersions") as XmlElement).GetAttribute(Constant.TAXONOMYVERSION_XMLNODE_VERSION_NAME);
                foreach (XmlElement node in doc.DocumentElement.SelectNodes("tempReport"))
                {
                    ReportConfig reportConfig = Parse(node);
                    if (reportConfig != null)
                    {
                        reportConfig.Type = ReportType.Temp;
                        TempReportConfigs.Add(reportConfig);
                    }
                }
                foreach (XmlElement node in doc.DocumentElement.SelectNodes("report"))
                {
                    ReportConfig reportConfig = Parse(node);
                    if (reportConfig != null)
                    {
                        reportConfig.Type = ReportType.Regular;
                        RegularReportConfigs.Add(reportConfig);
                    }
                }
                foreach (XmlElement node in doc.DocumentElement.SelectNodes("summaryReport"))
                {
                    ReportConfig reportConfig = Parse(node);
                    if (reportConfig != null)
                    {
                        reportConfig.Type = ReportType.Summary;
                        SummaryConfigs.Add(reportConfig);
                    }
                }
                // The merged list is filled only after all three loops finish, so an exception
                // while parsing leaves AllReportConfigs empty even if some per-kind lists already
                // hold entries. The order here, temp then regular then summary, decides which
                // entry code lookups find first.
                AllReportConfigs.AddRange(TempReportConfigs);
                AllReportConfigs.AddRange(RegularReportConfigs);
                AllReportConfigs.AddRange(SummaryConfigs);
            }
            catch (Exception)
            {
            }
        }

        private static ReportConfig Parse(XmlElement xe)
        {
            ReportConfig rpc = new ReportConfig();
            // GetAttribute returns an empty string for a missing attribute, so absent text fields
            // become "" rather than null. The name may contain the two characters backslash and n
            // as a line-break marker: "Cash\nFlow" gives Name "CashFlow" and FormatName "Cash", a
            // newline, then "Flow".
            rpc.Name = xe.GetAttribute("name").Replace("\\n", "");
            rpc.FormatName = xe.GetAttribute("name").Replace("\\n", Environment.NewLine);
            rpc.Code = xe.GetAttribute("code");
            rpc.WordTemplateFileName = xe.GetAttribute("word-template");
            rpc.XlsxTemplateFileName = xe.GetAttribute("xlsx-template");
            rpc.WordFinancialTemplateFileName = xe.GetAttribute("wordFinancial-template");
            rpc.SummaryTemplateFileName = xe.GetAttribute("summary-template");
            // The attribute must read "true" or "false" in any letter case. An empty or other
            // value makes Convert.ToBoolean throw, and the catch in LoadConfig then stops the
            // whole load.
            rpc.IsXBRL = Convert.ToBoolean(xe.GetAttribute("isXBRL"));
            rpc.SchemaRef = xe.GetAttribute("schemaRef");
            rpc.Publisher = xe.GetAttribute("publisher");
            rpc.PublishDate = xe.GetAttribute("date");
            rpc.Preview = xe.GetAttribute("preview");
            // A missing or unparsable visible attribute, such as "yes", leaves the report visible.
            if (xe.HasAttribute("visible"))
            {
                bool visible;
                if (bool.TryParse(xe.GetAttribute("visible"), out visible))
                {
                    rpc.Visible = visible;
                }
                else
                {
                    rpc.Visible = true;
                }
            }
            else
            {
                rpc.Visible = true;
            }
            XmlNodeList conditionNodes = xe.SelectNodes("conditions/condition");
            // Conditions and Parts are always non-null lists, empty when no matching child
            // elements exist; only part elements directly under a parts child are read.
            rpc.Conditions = new List<Condition>();
            foreach (XmlElement conditionNode in conditionNodes)
            {
                Condition condition = new Condition(conditionNode);
                rpc.Conditions.Add(condition);
            }
            XmlNode partsNode = xe.SelectSingleNode("parts");
            rpc.Parts = new List<Part>();
            if (partsNode != null)
            {
                XmlNodeList partNodes = partsNode.SelectNodes("part");
                foreach (XmlElement xn in partNodes)
                {
                    Part part = new Part(xn);
                    rpc.Parts.Add(part);
                }
            }
            return rpc;
        }

        /// <summary>
        /// 内核版本
        /// </summary>
        /// <returns></returns>
        public static string GetTaxonomyVersion()
        {
            return TaxonomyVersion;
        }

        /// <summary>
        /// 内核GB0101版本
        /// </summary>
        /// <returns></returns>
        public static string GetGB0101TaxonomyVersion()
        {
            return GB0101TaxonomyVersion;
        }

        /// <summary>
        /// 模版版本
        /// </summary>
        /// <returns></returns>
        public static string GetTemplateVersion()
        {
            return TemplateVersion;
        }

        public static IList<ReportConfig> GetAllRegularReportConfigs()
        {
            // ToList hands callers a new list, so adding or removing entries does not touch the
            // loaded configuration, though the ReportConfig objects themselves are shared.
            return RegularReportConfigs.ToList();
        }

        public static IList<ReportConfig> GetAllTempReportConfigs()
        {
            return TempReportConfigs.ToList();
        }

        public static ReportConfig GetReportConfigByCode(string reportCode)
        {
            // Codes compare ignoring case, and when several configs share a code the first in
            // temp, regular, summary order is returned.
            return AllReportConfigs.FirstOrDefault(c => string.Equals(c.Code, reportCode, StringComparison.OrdinalIgnoreCase));
        }

        public static List<ReportConfig> GetReportConfigsByCode(string reportCode)
        {
            return AllReportConfigs.Where(c => string.Equals(c.Code, reportCode, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Zero matches on the code give null, and a single match is returned whatever its
        /// SchemaRef. With two matches, e.g. code "BS" with SchemaRef "a.xsd" and "b.xsd", passing
        /// "b.xsd" selects the second by exact, case-sensitive comparison, while an unmatched
        /// schemaRef gives null.
        /// </summary>
        public static ReportConfig GetConfig(string reportCode, string schemaRef)
        {
            ReportConfig config = null;
            var commonConfigs = GetReportConfigsByCode(reportCode);
            if (commonConfigs.Count == 0)
            {
                config = null;
            }
            else if (commonConfigs.Count == 1)
            {
                config = commonConfigs.First();
            }
            else
            {
                config = commonConfigs.FirstOrDefault(c => string.Equals(c.SchemaRef, schemaRef));
            }
            return config;
        }
    }
}
