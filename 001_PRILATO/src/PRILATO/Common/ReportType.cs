namespace PRILATO.Common
{
    /// <summary>
    /// 报表类别: the config.xml section (Temp, Regular, Summaries) a report configuration came from.
    /// </summary>
    public enum ReportType
    {
        Regular = 0,
        Temp = 1,
        Summary = 2
    }
}
