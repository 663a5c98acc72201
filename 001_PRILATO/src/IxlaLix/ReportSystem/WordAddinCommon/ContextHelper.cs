/*
 * Converts XBRL context ids between real dates and year-relative placeholders, so that one report
 * template can be used for other report years. GetContextPlaceholder turns the eight-digit dates
 * after _Instant_ or _Duration_ into tokens measured against the report year, using
 * GetContextDatePartPlaceholder. TryGetRealContextId turns such tokens back into yyyyMMdd strings
 * through GetContextDatePart and also returns the parsed start and end dates. The two
 * OldVersionTemplate methods handle an older token scheme: one rewrites the third
 * underscore-separated segment, and the other builds custom- or pre-custom- ids from a year offset
 * and the report type. Every member is static and no state is shared.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    internal class ContextHelper
    {
        /// <summary>
        /// Reads the first four characters of the third non-empty underscore-separated segment as a
        /// year and replaces that segment with a token for its distance from reportYear. For
        /// example, a_b_20231231 with reportYear 2024 gives a_b_prevYearYTD1. Any exception, such
        /// as too few segments, a segment shorter than four characters or a non-numeric year,
        /// returns the id unchanged.
        /// </summary>
        public static string GetContextPlaceholderForOldVersionTemplate(string contextId, int reportYear)
        {
            try
            {
                // RemoveEmptyEntries means doubled underscores produce no empty pieces, so ss[2]
                // counts only non-empty segments.
                string[] ss = contextId.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                var date = ss[2][0].ToString() + ss[2][1].ToString() + ss[2][2].ToString() + ss[2][3].ToString();
                int year = Convert.ToInt32(date);
                int tmYear = reportYear - year;
                if (tmYear == 0)
                    return contextId.Replace(ss[2], "currentYTD");

                // string.Replace substitutes every occurrence of the segment text in the id. A
                // year later than reportYear gives a negative difference, which is written with
                // its sign, as in prevYearYTD-1.
                return contextId.Replace(ss[2], "prevYearYTD" + tmYear.ToString());
            }
            catch
            {
                return contextId;
            }
        }

        /// <summary>
        /// 将Context id改为占位符
        /// </summary>
        /// <param name="contextId"></param>
        /// <returns></returns>
        public static string GetContextPlaceholder(string contextId, int reportYear, string reportType)
        {
            // Only annual and half-year reports get placeholders; every other report type keeps
            // its literal id.
            if (reportType != "AnnualReport" && reportType != "HalfYearReport")
                return contextId;

            // The Instant test runs first, so an id containing both markers is handled as an
            // Instant.
            if (contextId.Contains("_Instant_"))
            {
                // Expects two eight-digit dates joined by a double underscore, and rewrites only
                // the first such match.
                Match m = Regex.Match(contextId, @"_Instant_(\d{8})__(\d{8})");
                if (m.Success)
                {
                    string startDate = GetContextDatePartPlaceholder(m.Groups[1].Value, reportYear);
                    string endDate = GetContextDatePartPlaceholder(m.Groups[2].Value, reportYear);
                    return contextId.Replace(m.Value, string.Format("_Instant_{0}__{1}", startDate, endDate));
                }
                else
                    return contextId;
            }
            else if (contextId.Contains("_Duration_"))
            {
                Match m = Regex.Match(contextId, @"_Duration_\d{8}");
                if (m.Success)
                {
                    return contextId.Replace(m.Value, GetContextDatePartPlaceholder(m.Value, reportYear));
                }
                else
                    return contextId;
            }
            else
                return contextId;
        }

        /// <summary>
        /// Subtracts reportYear from the year in the first four characters and appends the
        /// remaining characters. With reportYear 2024: 20251231 gives prevYearPlusYTD11231,
        /// 20241231 gives currentYTD1231, and 20231231 gives prevYearMinusYTD-11231 because the
        /// negative difference keeps its sign. A non-numeric year throws from int.Parse.
        /// </summary>
        private static string GetContextDatePartPlaceholder(string dateStr, int reportYear)
        {
            int year = int.Parse(dateStr.Substring(0, 4));
            int tmYear = year - reportYear;
            string dateHolder = "currentYTD";
            if (tmYear > 0)
                dateHolder = string.Format("prevYearPlusYTD{0}", tmYear);
            else if (tmYear < 0)
                dateHolder = string.Format("prevYearMinusYTD{0}", tmYear);
            dateHolder += dateStr.Substring(4);

            return dateHolder;
        }


        /// <summary>
        /// 银行业务情况表 需特殊处理
        /// </summary>
        /// <param name="contextPlaceholder"></param>
        /// <param name="reportCode"></param>
        /// <param name="reportYear"></param>
        /// <param name="realContextId"></param>
        /// <returns></returns>
        public static bool TryGetRealContextIdForOldVersionTemplate(string contextPlaceholder, string reportCode,
            int reportYear, out DateTime startDate, out DateTime endDate, out string realContextId)
        {
            // The out parameters must be set on every path, so the dates start as the current time
            // and stay that way when nothing matches.
            startDate = DateTime.Now;
            endDate = startDate;
            // Groups: 1 is the whole prefix, 2 the optional year-offset digits, 3 Duration or
            // Instant, and 4 the period kind.
            string regStr = string.Format(@"(currentYTDePrevYear(\d+)?(Duration|Instant))({0}|{1}|{2}|{3})", "currentPeriod",
                   "currentPeriodH", "PreviousPeriod", "PreviousPeriodH");
            Match m   = Regex.Match(contextPlaceholder, regStr);
            if (m.Success)
            {
                startDate = new DateTime(reportYear, 1, 1);
                int x = 0;
                // The period length in months depends on the report code: 12 for annual, 6 for
                // half-year, and 0 otherwise, in which case endDate ends up the day before
                // startDate.
                if (reportCode == "AnnualReport")
                {
                    x = 12;
                }
                else if (reportCode == "HalfYearReport")
                {
                    x = 6;
                }

                if(m.Groups[2].Success)
                {
                    int y = int.Parse(m.Groups[2].Value);
                    // For example, an offset of 1 with reportYear 2024 moves the start to
                    // 2023-01-01.
                    startDate = startDate.AddYears(0 - y);
                }

                // The last day of the period: for 2024, an annual report gives 2024-12-31 and a
                // half-year report gives 2024-06-30.
                endDate = startDate.AddMonths(x).AddDays(-1);
                if (m.Groups[4].Value == "currentPeriod" )
                {
                    // For an annual 2024 report this yields custom-_Duration_20240101__20241231.
                    realContextId = string.Format("{0}_{1}_{2:yyyyMMdd}__{3:yyyyMMdd}", "custom-", "Duration", startDate, endDate);
                }
                else if (m.Groups[4].Value == "currentPeriodH")
                {
                    // The H variants collapse to a single Instant at the period end, so startDate
                    // is overwritten with endDate.
                    startDate = endDate;
                    realContextId = string.Format("{0}_{1}_{2:yyyyMMdd}", "custom-", "Instant", startDate);
                }
                else if (m.Groups[4].Value == "PreviousPeriod")
                {
                    realContextId = string.Format("{0}_{1}_{2:yyyyMMdd}__{3:yyyyMMdd}", "pre-custom-", "Duration", startDate, endDate);
                }
                else
                {
                    startDate = endDate;
                    realContextId = string.Format("{0}_{1}_{2:yyyyMMdd}", "pre-custom-", "Instant", startDate);
                }

                if (m.Groups[5].Success)
                    realContextId = realContextId + m.Groups[5].Value;

                return true;
            }
            else
            {
                // When there is no match, the placeholder itself is returned as the id, and the
                // dates keep their initial value.
                realContextId = contextPlaceholder;
                return false;
            }
        }

        /// <summary>
        /// Resolves placeholder tokens in an _Instant_ or _Duration_ id back into yyyyMMdd dates
        /// and returns true. It returns false, with newContextId equal to the input and the dates
        /// set to the current time, when neither marker or pattern matches.
        /// </summary>
        public static bool TryGetRealContextId(string contextPlaceholder, int reportYear, out DateTime startDate,
                                                out DateTime endDate, out string newContextId)
        {
            startDate = DateTime.Now;
            endDate = startDate;
            newContextId = contextPlaceholder;

            if (contextPlaceholder.Contains("_Instant_"))
            {
                Match m = Regex.Match(contextPlaceholder, @"_Instant_(currentYTD|prevYear(Plus|Minus)YTD(\d+))__(currentYTD|prevYear(Plus|Minus)YTD(\d+))");

                if (m.Success)
                {
                    string startDateStr = GetContextDatePart(m.Groups[1].Value, reportYear);
                    string endDateStr = GetContextDatePart(m.Groups[3].Value, reportYear);

                    newContextId = contextPlaceholder.Replace(m.Value, string.Format("_Instant_{0}__{1}", startDateStr, endDateStr));

                    // ParseExact throws if the resolved part is not a valid yyyyMMdd date, so
                    // these calls need GetContextDatePart to have produced eight digits.
                    startDate = DateTime.ParseExact(startDateStr, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                    endDate = DateTime.ParseExact(endDateStr, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);

                    return true;
                }
                else
                    return false;
            }
            else if (contextPlaceholder.Contains("_Duration_"))
            {
                Match m = Regex.Match(contextPlaceholder, @"_Duration_(currentYTD|prevYear(Plus|Minus)YTD(\d+))");
                if (m.Success)
                {
                    string dateStr = GetContextDatePart(m.Value, reportYear);
                    newContextId = contextPlaceholder.Replace(m.Value, dateStr);

                    startDate = DateTime.ParseExact(dateStr, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                    // A Duration id carries one date here, so the start and end dates are the
                    // same.
                    endDate = startDate;

                    return true;
                }
                else
                    return false;

            }
            else
                return false;
        }

        /// <summary>
        /// Rewrites only input whose last four characters are digits following a YTD token (with
        /// optional digits). Anything else is returned unchanged, without any replacement.
        /// </summary>
        private static string GetContextDatePart(string contextDatePlaceholder, int reportYear)
        {
            string regStr = @"(prevYearPlus|prevYearMinus|currentY)YTD(\d+)?(\d{4}$)";
            if (Regex.IsMatch(contextDatePlaceholder, regStr))
            {
                MatchEvaluator matchEvaluatorDelegate = m =>
                {
                    if (m.Groups[1].Success)
                    {
                        string tmyear = m.Groups[1].Value.Replace("currentY", "");

                        return (reportYear + int.Parse(tmyear)).ToString();
                    }
                    else
                    {
                        return reportYear.ToString();
                    }
                };
                
                return Regex.Replace(contextDatePlaceholder, regStr, matchEvaluatorDelegate);
            }
            else
                return contextDatePlaceholder;
        }
    }
}
