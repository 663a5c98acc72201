namespace GarteLix
{
    /// <summary>XBRL file choice and the report codes and statement kinds the XBRL comparison uses.</summary>
    public static class Constants
    {
        public const string XbrlInstanceFilter = "Xbrl文件 (*.xbrl)|*.xbrl";

        /// <summary>审计报告的资产负债表、利润表的报告代码（见报告配置）</summary>
        public const string AuditBalanceSheetReportCode = "ZCFZB";
        public const string AuditIncomeStatementReportCode = "LRB";

        public const string AuditedFinacialStatement = "已审计";
        public const string UnAuditedFinacialStatement = "未审计";
    }

    public static class Macro
    {
        /// <summary>Folder in the program folder with the check data (特性数据.txt) of each template.</summary>
        public const string DefaultCheckDataDirectory = "CheckData";
    }

    public static class Const
    {
        /// <summary>Folder in the program folder with the Word templates.</summary>
        public const string Dir_WordTemplates = "CachedResource";
    }

    public static class Strings
    {
        public const string ErrorTitle = "错误";
        public const string ErrorMsgOfCreatingWordInstanceFailed = "无法启动Word，请确认已安装Word并关闭所有Word窗口后重试。";
    }

    /// <summary>应用程序设置（GarteLix.exe.config 的 applicationSettings，未设时用默认值）</summary>
    public sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue("Xbrl文件 (*.xbrl)|*.xbrl")]
        public string TemplateSelectFilter => (string)this["TemplateSelectFilter"];
    }
}
