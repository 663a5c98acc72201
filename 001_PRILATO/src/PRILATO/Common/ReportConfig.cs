using System;
using System.Collections.Generic;

namespace PRILATO.Common
{
    /// <summary>
    /// One Report element from config.xml, built by Configuration.Parse, which always sets
    /// Conditions and Parts to lists, empty when absent.
    /// </summary>
    public class ReportConfig
    {
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The Name attribute with each "||" turned into a line break.
        /// </summary>
        public string FormatName { get; set; }
        public string WordTemplateFileName { get; set; }
        public string XlsxTemplateFileName { get; set; }
        public string WordFinancialTemplateFileName { get; set; }
        public string SummaryTemplateFileName { get; set; }

        /// <summary>
        /// 财务报表是否为XBRL报表
        /// </summary>
        public bool IsXBRL { get; set; }
        /// <summary>
        /// 财务报表对应的XBRL分类标准 schemaRef
        /// </summary>
        public string SchemaRef { get; set; }
        /// <summary>
        /// 分组
        /// </summary>
        public string Group { get; set; }
        /// <summary>
        ///发布机构：中国证监会
        /// </summary>
        public string Publisher { get; set; }
        /// <summary>
        /// 发布日期：2016-12-31
        /// </summary>
        public string PublishDate { get; set; }
        /// <summary>
        /// 预览：扩展为：使用DDMMGS
        /// DDMM或GS
        /// </summary>
        public string Preview { get; set; }
        /// <summary>
        /// 是否可见
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Set from the section the element came from: Temp, Regular or Summary.
        /// </summary>
        public ReportType Type { get; set; }

        /// <summary>
        /// 对应的XRBL分向标准由XSD 定义schemaRef
        /// </summary>
        public List<Condition> Conditions { get; set; }
        /// <summary>
        /// 各个Part参数
        /// </summary>
        public List<Part> Parts { get; set; }
    }
}
