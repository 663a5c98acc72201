/*
 * Turns template context placeholders into concrete XBRL context ids and back, based on a report
 * year. GetContextPlaceholder and GetContextPlaceholderForOldVersionTemplate replace dates in a
 * real context id with the year placeholder plus a year offset. TryGetRealContextId and
 * TryGetRealContextIdForOldVersionTemplate work the other way and also return the resolved start
 * and end dates. The private helpers GetContextDatePartPlaceholder and GetContextDatePart each
 * convert one date segment. All members are static and share no state, so they can be called in
 * any order.
 */
using NetOffice.WordApi;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class ContextHelper
    {
        /// <summary>
        /// 获取报表上下文预占符，旧版本模板时在之前的reportYear上调整，
        /// 新版本模板按Year0_Year1的格式原样返回。
        /// </summary>
        public static string GetContextPlaceholderForOldVersionTemplate(string contextId, int reportYear)
        {
            try
            {
                // The id must have at least three '_' segments, and the third must begin with four
                // digits. Any other input throws, and the catch below returns the id unchanged.
                string[] strs = contextId.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                string year = string.Concat(strs[2][0], strs[2][1], strs[2][2], strs[2][3]);
                // The offset here is reportYear minus the id's year, which is the opposite sign
                // from GetContextDatePartPlaceholder. For example, with "a_b_20231231" and
                // reportYear 2024, the offset is 1.
                int yearOffSet = reportYear - Convert.ToInt32(year);
                if (yearOffSet == 0)
                {
                    // The whole third segment, month and day included, is replaced at every place
                    // it occurs in the id, not only its year digits.
                    return contextId.Replace(strs[2], Constants.TemplateDefaultYearPlaceholder);
                }
                else
                {
                    return contextId.Replace(strs[2], Constants.TemplateDefaultYearPlaceholder + yearOffSet.ToString());
                }
            }
            catch
            {
                return contextId;
            }
        }

        /// <summary>
        /// 获取报表上下文预占符，返回的结果如：Year(+1)01010_Year(+1)01011_非流动负债合计.
        /// </summary>
        public static string GetContextPlaceholder(string contextId, int reportYear, string reportType)
        {
            // Only half-year and Q1 report types are rewritten. Any other report type returns the
            // id as it is.
            if (reportType == Constants.HalfYearReport || reportType == Constants.Q1QuarterReport)
            {
                // Period ids contain '_' between the start and end dates. Ids without it are
                // treated as instant contexts.
                if (contextId.Contains("_"))
                {
                    Match match = System.Text.RegularExpressions.Regex.Match(contextId, Constants.ContextIdRegex);
                    if (match.Success)
                    {
                        // Group 1 is the start date and group 2 the end date. TryGetRealContextId
                        // reads groups 1 and 3 of the same regex.
                        string startDate = GetContextDatePartPlaceholder(match.Groups[1].Value, reportYear);
                        string endDate = GetContextDatePartPlaceholder(match.Groups[2].Value, reportYear);
                        return contextId.Replace(match.Value, string.Format("{0}_{1}", startDate, endDate));
                    }
                    return contextId;
                }
                else if (contextId.Contains(Constants.ContextInstant))
                {
                    Match match = System.Text.RegularExpressions.Regex.Match(contextId, Constants.ContextIdPHRegex);
                    if (match.Success)
                    {
                        // The whole regex match is the single instant date and is rewritten in
                        // place.
                        return contextId.Replace(match.Value, GetContextDatePartPlaceholder(match.Value, reportYear));
                    }
                    return contextId;
                }
                return contextId;
            }
            return contextId;
        }

        private static string GetContextDatePartPlaceholder(string dateStr, int reportYear)
        {
            // Expects a date such as "yyyyMMdd". If the first four characters are not an int,
            // int.Parse throws, and nothing here catches it.
            int year = int.Parse(dateStr.Substring(0, 4));
            // Example: dateStr "20250101" with reportYear 2024 gives placeholder+"(+1)0101",
            // "20230101" gives placeholder+"(-1)0101", and "20240101" gives the placeholder
            // followed by "0101".
            int yearOffSet = year - reportYear;
            string t = Constants.TemplateDefaultYearPlaceholder;
            if (yearOffSet > 0)
            {
                t = string.Format("{0}(+{1})", Constants.TemplateDefaultYearPlaceholder, yearOffSet);
            }
            else if (yearOffSet < 0)
            {
                t = string.Format("{0}({1})", Constants.TemplateDefaultYearPlaceholder, yearOffSet);
            }
            t += dateStr.Substring(4);
            return t;
        }

        /// <summary>
        /// 获取实际报表年份（FinanceTool和WordReportTool的老版本模板使用）。
        /// </summary>
        public static bool TryGetRealContextIdForOldVersionTemplate(string contextPlaceholder, string reportCode, int reportYear, out DateTime startDate, out DateTime endDate, out string realContextId)
        {
            // When there is no match, both dates stay at DateTime.Now and the placeholder is
            // returned as the id.
            startDate = DateTime.Now;
            endDate = startDate;
            // Group 1 is the optional start-year offset, group 2 the start month-day, group 3 the
            // end-year offset, group 4 the end month-day, and group 5 an optional suffix after
            // '_'. Only groups 1, 4 and 5 are read below.
            string regexStr = @"^Year(?:\(([-+]\d+)\))?(0101|0630|1206)_Year(?:\(([-+]\d+)\))?(12[0-9][0-9]|06[0-9][0-9])(?:_([a-zA-Z_0-9]+))?$";
            Match match = System.Text.RegularExpressions.Regex.Match(contextPlaceholder, regexStr);
            if (match.Success)
            {
                startDate = new DateTime(reportYear, 1, 1);
                // Any report code other than the two handled ones leaves this at 0, so endDate
                // becomes the day before startDate.
                int monthOfEnd = 0;
                if (reportCode == Constants.HalfYearReport)
                {
                    monthOfEnd = 12;
                }
                else if (reportCode == Constants.Q1QuarterReport)
                {
                    monthOfEnd = 6;
                }
                if (match.Groups[1].Success)
                {
                    int startOffset = int.Parse(match.Groups[1].Value);
                    // The offset is subtracted. For example, "Year(+1)0101_Year1231" with
                    // reportYear 2024 and HalfYearReport gives a start of 2023-01-01 and an end of
                    // 2023-12-31.
                    startDate = startDate.AddYears(0 - startOffset);
                }
                endDate = startDate.AddMonths(monthOfEnd).AddDays(-1);
                // The captured end month-day text picks between ContextPeriod and ContextPeriod2
                // and between a duration and an instant format. An unrecognised value falls
                // through to the ContextPeriod2 instant branch.
                if (match.Groups[4].Value == Constants.TemplateDefaultYearPlaceholder)
                {
                    realContextId = string.Format(Constants.ContextIdFormatStr, Constants.ContextPeriod, Constants.ContextDateStr, startDate, endDate);
                }
                else if (match.Groups[4].Value == Constants.ContextInstantPlaceholder)
                {
                    // An instant context uses the computed end date as its single date, so both
                    // out dates become equal.
                    startDate = endDate;
                    realContextId = string.Format(Constants.ContextIdFormatStrInstant, Constants.ContextPeriod, Constants.ContextInstant, startDate);
                }
                else if (match.Groups[4].Value == Constants.TemplateDefaultYearPlaceholder2)
                {
                    realContextId = string.Format(Constants.ContextIdFormatStr, Constants.ContextPeriod2, Constants.ContextDateStr, startDate, endDate);
                }
                else
                {
                    startDate = endDate;
                    realContextId = string.Format(Constants.ContextIdFormatStrInstant, Constants.ContextPeriod2, Constants.ContextInstant, startDate);
                }
                if (match.Groups[5].Success)
                {
                    // Group 5 does not include its leading '_'. It is appended directly after the
                    // formatted id.
                    realContextId = realContextId + match.Groups[5].Value;
                }
                return true;
            }
            realContextId = contextPlaceholder;
            return false;
        }

        /// <summary>
        /// 获取实际报表年份
        /// </summary>
        public static bool TryGetRealContextId(string contextPlaceholder, int reportYear, out DateTime startDate, out DateTime endDate, out string newContextId)
        {
            startDate = DateTime.Now;
            endDate = startDate;
            // Until a branch succeeds, the out values stay at the placeholder and DateTime.Now,
            // and false is returned.
            newContextId = contextPlaceholder;
            if (contextPlaceholder.Contains("_"))
            {
                Match match = System.Text.RegularExpressions.Regex.Match(contextPlaceholder, Constants.ContextIdRegex);
                if (match.Success)
                {
                    string startDateStr = GetContextDatePart(match.Groups[1].Value, reportYear);
                    string endDateStr = GetContextDatePart(match.Groups[3].Value, reportYear);
                    newContextId = contextPlaceholder.Replace(match.Value, string.Format("{0}_{1}", startDateStr, endDateStr));
                    // Each resolved part must be exactly "yyyyMMdd", otherwise ParseExact throws
                    // out of this method.
                    startDate = DateTime.ParseExact(startDateStr, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                    endDate = DateTime.ParseExact(endDateStr, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                    return true;
                }
                return false;
            }
            else if (contextPlaceholder.Contains(Constants.ContextInstant))
            {
                Match match = System.Text.RegularExpressions.Regex.Match(contextPlaceholder, Constants.ContextIdPHRegex);
                if (match.Success)
                {
                    // For an instant context the whole regex match is one date, so the start date
                    // and end date are the same.
                    string newContextIdStr = GetContextDatePart(match.Value, reportYear);
                    newContextId = contextPlaceholder.Replace(match.Value, newContextIdStr);
                    startDate = DateTime.ParseExact(newContextIdStr, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                    endDate = startDate;
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// 获取实际报表年份，如：Year9-12-31
        /// </summary>
        private static string GetContextDatePart(string contextDatePlaceholder, int reportYear)
        {
            string pattern = Constants.TemplateYearRegex;
            if (Regex.IsMatch(contextDatePlaceholder, pattern))
            {
                // Each match of TemplateYearRegex is replaced by a concrete year, and the rest of
                // the string stays as it is.
                return Regex.Replace(contextDatePlaceholder, pattern, m =>
                {
                    if (m.Groups[1].Success)
                    {
                        // After the placeholder text is removed, what remains must parse as an int
                        // offset. For example, "-1" with reportYear 2024 gives "2023".
                        string str = m.Groups[1].Value.Replace(Constants.TemplateDefaultYearPlaceholder, "");
                        return (reportYear + int.Parse(str)).ToString();
                    }
                    else
                    {
                        // A match without group 1 has no offset and becomes the report year
                        // itself.
                        return reportYear.ToString();
                    }
                });
            }
            return contextDatePlaceholder;
        }
    }
}
