using IxlaLix.ReportSystem.Common;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Names, patterns and formats of the report documents: context ids and their year placeholders
    /// (ContextHelper) and the check box relation part (CheckBoxHandler).
    /// </summary>
    public static class Constants
    {
        /// <summary>Report codes whose context ids are kept as year placeholders.</summary>
        public const string HalfYearReport = GlobalConsts.REPORTCODE_SEMIANNUALREPORT;
        public const string Q1QuarterReport = "GB0401";

        /// <summary>
        /// The report year in a context placeholder: "Year" alone, or with an offset, "Year(+1)",
        /// "Year(-1)". A date part is the year followed by month and day, e.g. "Year(-1)1231".
        /// </summary>
        public const string TemplateDefaultYearPlaceholder = "Year";
        /// <summary>Group 1 is the signed year offset.</summary>
        public const string TemplateYearRegex = @"Year(?:\(([-+]\d+)\))?";

        /// <summary>
        /// A duration context id, real or placeholder: start date, "_", end date. Groups 2 and 3
        /// are both the end date (the outer and the inner group).
        /// </summary>
        public const string ContextIdRegex = @"((?:\d{4}|Year(?:\([-+]\d+\))?)\d{4})_(((?:\d{4}|Year(?:\([-+]\d+\))?)\d{4}))";
        /// <summary>The date of an instant context id, real or placeholder.</summary>
        public const string ContextIdPHRegex = @"(?:\d{4}|Year(?:\([-+]\d+\))?)\d{4}";

        /// <summary>Marks an instant context id ("Year1231term2"); XbrlUtils reads "term2" as instant.</summary>
        public const string ContextInstant = "term2";
        /// <summary>Marks a duration context id ("Year0101_Year1231term1"); XbrlUtils reads "term1" as duration.</summary>
        public const string ContextDateStr = "term1";
        /// <summary>Current and prior period prefixes of the context ids built from old templates.</summary>
        public const string ContextPeriod = "当期";
        public const string ContextPeriod2 = "上期";
        /// <summary>{0} period, {1} ContextDateStr, {2} start date, {3} end date.</summary>
        public const string ContextIdFormatStr = "{0}{1}{2:yyyyMMdd}_{3:yyyyMMdd}";
        /// <summary>{0} period, {1} ContextInstant, {2} date.</summary>
        public const string ContextIdFormatStrInstant = "{0}{1}{2:yyyyMMdd}";
        /// <summary>End parts of old template placeholders: instant of the current period, duration and
        /// instant of the prior period (any other end part).</summary>
        public const string ContextInstantPlaceholder = "1231";
        public const string TemplateDefaultYearPlaceholder2 = "1230";

        /// <summary>The report's own custom XML part that the check boxes are bound to.</summary>
        public const string RootNameSpace = "http://reportsystem.example/ReportRoot";
        public const string ReportXmlNamespace = RootNameSpace;
        public const string RootNodeName = "rpt_root";
        /// <summary>{0} content control id, {1} the part's namespace.</summary>
        public const string CheckBoxStatusTemplate = "RelationInfo[@ccid='{0}']/Hidden[1]";
        public const string ReportPrefixMappingTemplate = "xmlns:rpt='{0}'";
        /// <summary>Tag of the group control that holds a pair of check boxes.</summary>
        public const string BradaDex = "BradaDex";
        /// <summary>Bookmark left where a suitable-value cell was taken out.</summary>
        public const string SuitableValueCellBookmarkPrefix = "SuitableValueCell_";
    }

    /// <summary>Names of the undo records the add-in opens.</summary>
    public static class CustomRecordType
    {
        public const string SelectOptionParaCheckBox = "选择段落复选框";
    }

    /// <summary>Prefixes of the context ids written for a report.</summary>
    public enum ContextPrefix
    {
        当期
    }

    /// <summary>Kinds of files a report is exported to; the name is part of the default file name.</summary>
    public enum DocumentElement
    {
        XbrlInstance
    }

    /// <summary>The program's identity; the logger is named after it.</summary>
    public static class ProductInfoHelper
    {
        public static string ProductID =>
            System.Environment.Is64BitProcess ? GlobalConsts.PRODUCTID_X64 : GlobalConsts.PRODUCTID_X86;
    }

    /// <summary>The suite's Word add-ins, disabled in the Word instance that prints PDFs.</summary>
    public static class AddInHost
    {
        /// <summary>The ProgId the GarteLix_AddIn_x64 add-in registers under.</summary>
        public const string ProgId = GlobalConsts.PRODUCTID_X64;
    }

    public static class FootNoteAddinHost
    {
        public const string ProgId = "GarteLix.FootNote.AddIn";
    }

    public static class CommonMessageBox
    {
        public const string Title = "提示";
    }

    public static class XbrlConsts
    {
        /// <summary>The namespace of the XBRL link elements (link:roleRef, link:schemaRef).</summary>
        public const string Namespace_xlink = "http://www.xbrl.org/2003/linkbase";
    }

    /// <summary>Files of a report template's extension folder (ReportConfig.GetExtDir).</summary>
    public static class PromptPane
    {
        /// <summary>The check rules read by XbrlCheck.</summary>
        public const string Check2FileName = "Check2.xml";
        /// <summary>Year placeholders in that file: the report year and the three before it.</summary>
        public const string PrevPaneYear = "$Year$";
        public const string PrevOnePaneYear = "$Year-1$";
        public const string PrevTwoPaneYear = "$Year-2$";
        public const string PrevThreePaneYear = "$Year-3$";
    }

    public static class ReportDBCommon
    {
        /// <summary>Folder of the program that holds the report templates (as XbrlUtils.TryGetXbrlMappingFromDocTemplate reads them).</summary>
        public const string FOLDER_NAME_EXTENSIONS = "Templates";
    }

    /// <summary>The window messages RecentFileSavingFunc listens for.</summary>
    public enum WindowsMessages
    {
        WM_NCDESTROY = 0x0082
    }
}
