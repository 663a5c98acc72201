using System;

namespace GarteLix.Addin
{
    /// <summary>
    /// xbrl实例文档中保存的报告信息
    /// </summary>
    internal class XbrlReportInfo
    {
        /// <summary>
        /// 股票代码（如：600000）
        /// </summary>
        public string SymbolCode { get; set; }

        /// <summary>
        /// 报告代码（参考报告模板）
        /// </summary>
        public string ReportCode { get; set; }

        /// <summary>
        /// 报告日期（如：20110102）
        /// </summary>
        public DateTime ReportDate { set; get; }

        /// <summary>
        /// 版本号（指实例文档生成系统本身的版本号，并非报告的版本号）
        /// </summary>
        public string Version { get; set; }
    }
}
