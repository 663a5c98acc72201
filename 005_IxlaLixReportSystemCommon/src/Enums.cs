namespace IxlaLix.ReportSystem.Common
{
    /// <summary>
    /// 报表类别. The Chinese names are the same categories under the names some callers use.
    /// </summary>
    public enum ReportType
    {
        Regular = 0,
        Temp = 1,
        Summary = 2,
        FinancialReport = 3,
        StatutoryInfoDislosure = 4,
        MingXi = 5,
        YongTu = 6,
        定期报告 = Regular,
        临时报告 = Temp,
        // Kinds of an XBRL report (XbrlInfo.ReportType): XBRL by default, annual or interim.
        XbrlReport = 7,
        ANNUAL = 8,
        INTERIM = 9,
        // What ZalleLor's financial indicator button asks of the annual report (GB0101): a periodic
        // report, of the configuration's <report> section, which the loader marks Regular.
        Merged = Regular
    }

    /// <summary>
    /// What the program asks the Word add-in to do through AppParas.
    /// </summary>
    public enum OperationType
    {
        Add = 0,
        ImportXbrl = 1,
        ExportToWord = 2,
        GenerateSummary = 3,
        OnlyParseCleanDoc = 4,
        FuzzyModeCombine = 5
    }

    /// <summary>
    /// 会员类型. Normal, None, NotVip and 无会员 all mean "no membership".
    /// </summary>
    public enum VipType
    {
        Normal = 0,
        None = Normal,
        NotVip = Normal,
        无会员 = Normal,
        VIP = 1,
        VipV3_Pdf = 2
    }

    /// <summary>
    /// 用户类型
    /// </summary>
    public enum UserType
    {
        Registered = 0,
        Symbol = 1,
        Broker = 2,
        Fund = 3,
        DM = 4,
        EnterpriseUser = 5,
        ReportDesigner = 6,
        Administrator = 7
    }
}
