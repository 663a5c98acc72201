/*
 * Wraps a ReportConfig for binding and derives the name shown for it from its Code and FormatName.
 */
using GalaSoft.MvvmLight;
using IxlaLix.ReportSystem.Common;
using System.Text.RegularExpressions;

namespace GarteLix
{
    /// <summary>
    /// 报表配置
    /// </summary>
    public class ReportConfigModel : ObservableObject
    {
        public ReportConfigModel(ReportConfig report)
        {
            ReportConfig = report;
        }

        public ReportConfig ReportConfig
        {
            get;
            private set;
        }

        public string DisplayName
        {
            get
            {
                if (ReportConfig.Code == "00000000")    // 年报
                {
                    // For annual reports, leading digits are stripped: "12ABC" shows as "ABC", a
                    // name made only of digits shows as empty, and a name without leading digits
                    // is shown unchanged.
                    Match m = Regex.Match(ReportConfig.FormatName, @"^(\d+)(.*)");
                    if (m.Success)
                    {
                        return m.Groups[2].Value;
                    }
                    return ReportConfig.FormatName;
                }
                else if (ReportConfig.Code == "10000000")   // 中期
                {
                    return "中期报告";
                }
                return ReportConfig.FormatName;
            }
        }
    }
}
