/*
 * Describes how one report is configured: its code and name, template file names for the Word,
 * Excel, financial-word and summary versions, XBRL flag and metadata, visibility, type, conditions
 * and terms. ReportConfigExt adds GetExtDir, which builds a per-report directory path from the
 * Word template's file name. No property has an initializer, so Conditions and Parts stay null
 * until a caller assigns them.
 */
using System;
using System.Collections.Generic;

namespace IxlaLix.ReportSystem.Common
{
    public class ReportConfig
    {
        private string _Code;

        /// <summary>
        /// 代号
        /// </summary>
        public string Code
        {
            get { return _Code; }
            set { _Code = value; }
        }

        private string _Name;

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _FormatName;

        /// <summary>
        /// 格式名称
        /// </summary>
        public string FormatName
        {
            get { return _FormatName; }
            set { _FormatName = value; }
        }

        private string _WordTemplateFileName;

        /// <summary>
        /// 报表模板路径
        /// </summary>
        public string WordTemplateFileName
        {
            get { return _WordTemplateFileName; }
            set { _WordTemplateFileName = value; }
        }

        private string _XlsxTemplateFileName;

        /// <summary>
        /// Excel模板文件名
        /// </summary>
        public string XlsxTemplateFileName
        {
            get { return _XlsxTemplateFileName; }
            set { _XlsxTemplateFileName = value; }
        }

        private string _WordFinancialTemplateFileName;

        /// <summary>
        /// 词语类报表模板路径
        /// </summary>
        public string WordFinancialTemplateFileName
        {
            get { return _WordFinancialTemplateFileName; }
            set { _WordFinancialTemplateFileName = value; }
        }

        private string _SummaryTemplateFileName;

        /// <summary>
        /// 简版报表模板路径
        /// </summary>
        public string SummaryTemplateFileName
        {
            get { return _SummaryTemplateFileName; }
            set { _SummaryTemplateFileName = value; }
        }

        /// <summary>
        /// Nothing here ties IsXBRL to SchemaRef, Publisher or PublishDate; those can be set or
        /// empty whatever the flag says.
        /// </summary>
        private bool _IsXBRL;

        /// <summary>
        /// 是否是XBRL
        /// </summary>
        public bool IsXBRL
        {
            get { return _IsXBRL; }
            set { _IsXBRL = value; }
        }

        private string _SchemaRef;

        /// <summary>
        /// XBRL分类标準
        /// </summary>
        public string SchemaRef
        {
            get { return _SchemaRef; }
            set { _SchemaRef = value; }
        }

        private string _Publisher;

        /// <summary>
        /// 發布機構
        /// </summary>
        public string Publisher
        {
            get { return _Publisher; }
            set { _Publisher = value; }
        }

        /// <summary>
        /// A string, not a DateTime, so no date format is enforced.
        /// </summary>
        private string _PublishDate;

        /// <summary>
        /// 發布日期
        /// </summary>
        public string PublishDate
        {
            get { return _PublishDate; }
            set { _PublishDate = value; }
        }

        private string _Preview;

        public string Preview
        {
            get { return _Preview; }
            set { _Preview = value; }
        }

        /// <summary>
        /// Defaults to false when never assigned.
        /// </summary>
        private bool _Visible;

        public bool Visible
        {
            get { return _Visible; }
            set { _Visible = value; }
        }

        private ReportType _Type;

        /// <summary>
        /// 报表类别
        /// </summary>
        public ReportType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        /// <summary>
        /// Starts null because there is no initializer; iterate only after a caller assigns a list.
        /// </summary>
        private List<Condition> _Conditions;

        /// <summary>
        /// 报表条件
        /// </summary>
        public List<Condition> Conditions
        {
            get { return _Conditions; }
            set { _Conditions = value; }
        }

        /// <summary>
        /// Also null until assigned. When filled from XML, each Part carries a Label, an Index and
        /// its Links.
        /// </summary>
        private List<Part> _Parts;

        /// <summary>
        /// 术语
        /// </summary>
        public List<Part> Parts
        {
            get { return _Parts; }
            set { _Parts = value; }
        }
    }

    public static class ReportConfigExt
    {
        /// <summary>
        /// Only WordTemplateFileName is used, so reports whose Word templates share a base name get
        /// the same directory.
        /// </summary>
        public static string GetExtDir(this ReportConfig cfg)
        {
            // Drops the directory part and only the last extension, for example
            // "tpl\annual.v2.docx" gives "annual.v2". A null name returns null, and Path.Combine
            // then throws ArgumentNullException.
            string withoutExt = System.IO.Path.GetFileNameWithoutExtension(cfg.WordTemplateFileName);
            // The result is three segments joined in order: the location from
            // ApplicationHelper.GetProgramLocation, Constant.ReportConfig, and the base name. For
            // "annual.docx" the last segment is "annual". The path is only built here; nothing
            // checks that the directory exists.
            return System.IO.Path.Combine(ApplicationHelper.GetProgramLocation(), Constant.ReportConfig, withoutExt);
        }
    }
}
