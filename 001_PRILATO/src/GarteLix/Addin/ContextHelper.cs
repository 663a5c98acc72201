/*
 * Turns context placeholders from a Word template mapping into concrete XBRL context ids and
 * period dates, and turns dated context ids back into year-relative placeholders. The two public
 * TryGetRealContextId overloads each try a chain of pattern-specific helpers in a fixed order and
 * return at the first success. The helpers cover relative t tokens resolved against a report date,
 * [year±n] tokens resolved against a report year, and C-prefixed ids resolved either from Word
 * content controls and the mapping's context periods or from facts in an XBRL instance. Every
 * helper that fails sets its out values to defaults and returns false, so the next one can be
 * tried. GetContextDatePart replaces bracketed year tokens with numeric years, while
 * GetContextDatePartPlaceholder turns a numeric date string into an unbracketed year-relative
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi;
using System.Text.RegularExpressions;
using System.Globalization;
using XBRLKernel;
using System.Runtime.CompilerServices;

namespace GarteLix.Addin
{
    /// <summary>
    /// Holds no per-call state; all members are static, and the only shared field is the concept
    /// set below.
    /// </summary>
    class ContextHelper
    {
        /// <summary>
        /// Fact names that TryGetReportYear accepts as a source of the report year; the set uses
        /// the default ordinal, case-sensitive comparison, so names must match exactly.
        /// </summary>
        private static HashSet<string> ReportYearConcepts = new HashSet<string>() {
        "ilbrc_comprehensiveincome",
        "ilbrc_statementofincome",
        "ilbrc_balancesheet"
        };

        /// <summary>
        /// Converts an id whose third underscore-separated segment starts with a four-digit year
        /// into a placeholder relative to reportYear by replacing the whole segment. With 2023,
        /// "a_b_20221231" gives "a_b_[year-1]" and "a_b_20241231" gives "a_b_[year+1]". NoInlining
        /// here and on the other methods keeps each as its own call frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetContextPlaceholderForOldVersionTemplate(string contextId, int reportYear)
        {
            try
            {
                // RemoveEmptyEntries means doubled underscores do not shift which segment is
                // third.
                var strs = contextId.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                // Only the first four characters are read; the rest of the segment, such as month
                // and day, is lost when the segment is replaced.
                var year = $"{strs[2][0]}{strs[2][1]}{strs[2][2]}{strs[2][3]}";
                // The offset is the segment year minus the report year. For example, 2023 against
                // a segment year of 2023 gives 0, so that segment becomes "[year]".
                var number = Convert.ToInt32(year) - reportYear;
                // String.Replace replaces every occurrence of the segment text in the id, not only
                // the third segment.
                if (number == 0) return contextId.Replace(strs[2], "[year]");
                else return contextId.Replace(strs[2], number > 0 ? $"[year+{number}]" : $"[year{number}]");
            }
            catch
            {
                // Fewer than three segments, a third segment shorter than four characters or a
                // non-numeric year all throw, and the id comes back unchanged.
                return contextId;
            }
        }

        /// <summary>
        /// Rewrites ids only for the two report types named below; every other report type, and any
        /// id containing neither "[year-1]" nor "_year-1", is returned as given.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetContextPlaceholder(string contextId, int reportYear, string reportType)
        {

            if (reportType == "成分變動表" || reportType == "CFP")
            {
                if (contextId.Contains("[year-1]"))
                {
                    Match m = Regex.Match(contextId, @"\[year[+-]?\d?\]|\[year]");
                    if (m.Success)
                    {
                        var startDate = GetContextDatePartPlaceholder(m.Groups[1].Value, reportYear);
                        var endDate = GetContextDatePartPlaceholder(m.Groups[2].Value, reportYear);
                        return contextId.Replace(m.Value, $"{startDate}_{endDate}");
                    }
                    else return contextId;
                }
                else if (contextId.Contains("_year-1"))
                {
                    Match m = Regex.Match(contextId, @"(?<=_)year[-+]?\d?|(?<=_)year");
                    if (m.Success)
                    {
                        return contextId.Replace(m.Value, GetContextDatePartPlaceholder(m.Value, reportYear));
                    }
                    else return contextId;
                }
                else return contextId;
            }
            else return contextId;

        }

        /// <summary>
        /// Turns a date string that begins with a four-digit year into an unbracketed year-relative
        /// prefix and keeps the remaining characters. With reportYear 2023, "20221231" gives
        /// "year-11231", "20231231" gives "year1231" and "20241231" gives "year+11231". int.Parse
        /// throws if the first four characters are not a number, and Substring throws if the string
        /// is shorter than four.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetContextDatePartPlaceholder(string dateStr, int reportYear)
        {
            var year = int.Parse(dateStr.Substring(0, 4));
            var number = year - reportYear;
            var part = "year";
            // A negative number already carries its minus sign, so only the positive case adds a
            // plus.
            if (number > 0) part = $"year+{number}";
            else if (number < 0) part = $"year{number}";
            part += dateStr.Substring(4);
            return part;
        }

        /// <summary>
        /// Replaces every [year], [year+n] or [year-n] token, with n a single digit, by the
        /// absolute year; text without a token is returned unchanged. With reportYear 2023,
        /// "[year-1]" gives "2022", "[year+2]" gives "2025" and "[year]" gives "2023".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetContextDatePart(string contextDatePlaceholder, int reportYear)
        {
            string pattern = @"\[year\+?(-?\d)?]";
            if (Regex.IsMatch(contextDatePlaceholder, pattern))
            {
                MatchEvaluator evaluator = match =>
                {
                    // Group 1 holds the signed digit and is absent for a plain [year].
                    if (match.Groups[1].Success)
                    {
                        var numberStr = match.Groups[1].Value.Replace("+", "");
                        return (reportYear + int.Parse(numberStr)).ToString();
                    }
                    else
                    {
                        return reportYear.ToString();
                    }
                };
                return Regex.Replace(contextDatePlaceholder, pattern, evaluator);
            }
            else return contextDatePlaceholder;
        }

        /// <summary>
        /// Resolves a placeholder for a Word document by trying six helpers in order and stopping
        /// at the first success. Y_Duration must run before Y_Instant because the instant pattern
        /// also matches the first token of a two-token duration, and the C duration and instant
        /// forms come before the general C form, which accepts both shapes. When all fail, the out
        /// values are the defaults set by the last helper.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetRealContextId(NetOffice.WordApi.Document wordDoc, string contextPlaceholder, int reportYear,
            DateTime? reportDate, out DateTime startDate, out DateTime endDate, out string realContextId)
        {
            // A missing or default report date falls back to the current local date and time,
            // which the t tokens are then measured against.
            if (!reportDate.HasValue || reportDate.Value == default(DateTime)) reportDate = DateTime.Now;
            if (TryGetRealContextId_T(contextPlaceholder, reportDate, out startDate, out endDate, out realContextId))
                return true;
            else if (TryGetRealContextId_Y_Duration(contextPlaceholder, reportYear, out startDate, out endDate, out realContextId))
                return true;
            else if (TryGetRealContextId_Y_Instant(contextPlaceholder, reportYear, out startDate, out endDate, out realContextId))
                return true;
            else if (TryGetRealContextId_C_Duration(wordDoc, contextPlaceholder, out startDate, out endDate, out realContextId))
                return true;
            else if (TryGetRealContextId_C_Instant(wordDoc, contextPlaceholder, out startDate, out endDate, out realContextId))
                return true;
            else return TryGetRealContextId_C(wordDoc, contextPlaceholder, out startDate, out endDate, out realContextId);
        }

        /// <summary>
        /// Handles placeholders that are a t token alone: t, optionally followed by a year offset
        /// such as -1, a quarter such as Q2, and Y. The period runs from 1 January of the report
        /// date's year to the report date; with report date 2023-06-30, "t" gives
        /// "ctTx20230101_20230630", "t-1" gives "ctTx20220101_20220630" and "tQ2" gives
        /// "icTQx20230630".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetRealContextId_T(string contextPlaceholder, DateTime? reportDate, out DateTime startDate, out DateTime endDate, out string realContextId)
        {
            // The pattern is anchored at both ends, so only the whole placeholder can match; the
            // second set of optional groups lets longer tokens match but is not read below.
            string pattern = $@"^(t{@"(-[\dA-Z]+)?"}(Q[\d])?(Y)?)({@"(-[\dA-Z]+)?"}(Q[\d])?(Y)?)$";
            Match m = Regex.Match(contextPlaceholder, pattern);
            if (m.Success)
            {
                startDate = new DateTime(reportDate.Value.Year, 1, 1);
                endDate = reportDate.Value;
                int y;
                // A non-numeric offset such as -A fails TryParse and leaves the current-year
                // period in place.
                if (m.Groups[2].Success && int.TryParse(m.Groups[2].Value, out y))
                {
                    startDate = new DateTime(reportDate.Value.Year + y, 1, 1);
                    // The end keeps the report date's month and day, moved into the offset year.
                    endDate = new DateTime(startDate.Year, reportDate.Value.Month, reportDate.Value.Day);
                }
                // Only the presence of Q and Y shapes the id; the quarter digit and the offset do
                // not change its prefix.
                var kind = "t" + (m.Groups[3].Success ? "Q" : "") + (m.Groups[4].Success ? "Y" : "");
                var startText = startDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                var endText = endDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                // Plain t and tY give duration ids with both dates; tQ and the remaining case,
                // where both Q and Y are present, give instant ids carrying only the end date.
                if (kind == "t") realContextId = $"ctTx{startText}_{endText}";
                else if (kind == "tQ") realContextId = $"icTQx{endText}";
                else if (kind == "tY") realContextId = $"ctTYx{startText}_{endText}";
                else realContextId = $"icTYx{endText}";
                return true;
            }
            else
            {
                startDate = default(DateTime);
                endDate = default(DateTime);
                realContextId = default(string);
                return false;
            }
        }

        /// <summary>
        /// Handles a pair of year tokens, each preceded by an underscore, with an optional -D
        /// between them, such as "_[year-1]_[year]". The pattern is not anchored, so the pair can
        /// sit anywhere in the placeholder, and the matched text is replaced by the two resolved
        /// years joined by an underscore.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetRealContextId_Y_Duration(string contextPlaceholder, int reportYear,
            out DateTime startDate, out DateTime endDate, out string realContextId)
        {
            string pattern = $@"{@"_"}({@"\[year\+?-?\d?]"}){@"(-D)?"}{@"_"}({@"\[year\+?-?\d?]"})";
            Match m = Regex.Match(contextPlaceholder, pattern);
            if (m.Success)
            {
                // Group 3 is the second token, because group 2 is the optional -D.
                var startDatePart = GetContextDatePart(m.Groups[1].Value, reportYear);
                var endDatePart = GetContextDatePart(m.Groups[3].Value, reportYear);
                realContextId = contextPlaceholder.Replace(m.Value, $"{startDatePart}_{endDatePart}");

                // Each token resolves to a year alone: the period runs from 1 January of the start
                // year to 31 December of the end year.
                startDate = DateTime.ParseExact(startDatePart + "0101", "yyyyMMdd", CultureInfo.CurrentCulture);
                // For [year-1] and [year] with reportYear 2023 this gives a start of 2022-01-01
                // and an end of 2023-12-31.
                endDate = DateTime.ParseExact(endDatePart + "1231", "yyyyMMdd", CultureInfo.CurrentCulture);

                return true;
            }
            else
            {
                startDate = default(DateTime);
                endDate = default(DateTime);
                realContextId = default(string);
                return false;
            }
        }

        /// <summary>
        /// Handles a single year token after an underscore; the lookbehind keeps the underscore out
        /// of the match, so only the token itself is replaced. Because this pattern also matches
        /// the first token of a duration pair, it is tried only after the duration form fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetRealContextId_Y_Instant(string contextPlaceholder, int reportYear,
            out DateTime startDate, out DateTime endDate, out string realContextId)
        {
            string pattern = $@"{@"(?<=_)"}({@"\[year\+?-?\d?]"})";
            Match m = Regex.Match(contextPlaceholder, pattern);
            if (m.Success)
            {
                // With reportYear 2023, "[year-1]" resolves to "2022" and the instant to
                // 2022-12-31.
                var datePart = GetContextDatePart(m.Value, reportYear);
                realContextId = contextPlaceholder.Replace(m.Value, datePart);

                // The token resolves to a year alone: the instant is its 31 December.
                startDate = DateTime.ParseExact(datePart + "1231", "yyyyMMdd", CultureInfo.CurrentCulture);
                endDate = startDate;

                return true;
            }
            else
            {
                startDate = default(DateTime);
                endDate = default(DateTime);
                realContextId = default(string);
                return false;
            }
        }

        /// <summary>
        /// Handles ids of the form C, a digit or capital letter, "ax", an optional year offset
        /// written as a minus sign with one or two digits and 年, then two t tokens and a closing D.
        /// The year comes from the document: the mapping's CustomContext whose ContextRef equals
        /// the placeholder supplies a tag, and the Word content controls with that tag are read for
        /// a year. Month and day of start and end come from the mapping context whose id equals the
        /// placeholder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetRealContextId_C_Duration(NetOffice.WordApi.Document wordDoc, string contextPlaceholder,
            out DateTime startDate, out DateTime endDate, out string realContextId)
        {
            string pattern = $@"{@"^C([\dA-Z]a)x"}(-\d{{1,2}}年)?{@"_(t[\d][\dA-Z\-]*)_(t[\d][\dA-Z\-]*)D"}$";
            Match m = Regex.Match(contextPlaceholder, pattern);
            if (m.Success)
            {
                // DocumentInfo.Get supplies the mapping attached to this Word document.
                var mapping = DocumentInfo.Get(wordDoc).Mapping;
                var contextIdMapping = mapping.GetMappingElements<CustomContext>();
                var targetMappingContext = contextIdMapping.FirstOrDefault(cm => cm.ContextRef == contextPlaceholder);
                if (targetMappingContext != null)
                {
                    int reportYear = 0;
                    // The using block disposes the content-control collection wrapper once the
                    // search ends.
                    using (ContentControls ccs = wordDoc.SelectContentControlsByTag(targetMappingContext.Id))
                    {
                        foreach (ContentControl cc in ccs)
                        {
                            // The loop stops at the first control whose text is an integer
                            // strictly between 2000 and 3000; with no controls at all, reportYear
                            // stays 0 and the method fails below.
                            if (int.TryParse(cc.Range.Text, out reportYear) && reportYear < 3000 && reportYear > 2000)
                            {
                                break;
                            }
                        }
                    }
                    if (reportYear > 0)
                    {
                        var targetContext = mapping.Contexts.FirstOrDefault(c => c.Id == contextPlaceholder);
                        if (m.Groups[2].Success)
                        {
                            // An offset such as "-1年" becomes "-1" and moves the year back, so
                            // 2023 becomes 2022; the pattern admits only a minus sign here.
                            string yearStr = m.Groups[2].Value.Replace("年", "");
                            reportYear += int.Parse(yearStr);
                        }
                        // Only the year is replaced; month and day are kept from the mapping
                        // context, so a period of 2022-01-01 to 2022-12-31 with year 2024 becomes
                        // ct20240101_20241231.
                        startDate = new DateTime(reportYear, targetContext.Period.StartDate.Month, targetContext.Period.StartDate.Day);
                        endDate = new DateTime(reportYear, targetContext.Period.EndDate.Month, targetContext.Period.EndDate.Day);
                        realContextId = "ct" + startDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "_" + endDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                        return true;
                    }
                }
            }
            startDate = default(DateTime);
            endDate = default(DateTime);
            realContextId = default(string);
            return false;
        }

        /// <summary>
        /// Same lookup as the duration form, but for a single t token with no D; the mapping
        /// context's instant date supplies month and day, and the id is cx followed by that date.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetRealContextId_C_Instant(NetOffice.WordApi.Document wordDoc, string contextPlaceholder,
            out DateTime startDate, out DateTime endDate, out string realContextId)
        {
            string pattern = $@"{@"^C([\dA-Z]a)x"}(-\d{{1,2}}年)?{@"_(t[\d][\dA-Z\-]*)$"}";
            Match m = Regex.Match(contextPlaceholder, pattern);
            if (m.Success)
            {
                var mapping = DocumentInfo.Get(wordDoc).Mapping;
                var contextIdMapping = mapping.GetMappingElements<CustomContext>();
                var targetMappingContext = contextIdMapping.FirstOrDefault(cm => cm.ContextRef == contextPlaceholder);
                if (targetMappingContext != null)
                {
                    int reportYear = 0;
                    using (ContentControls ccs = wordDoc.SelectContentControlsByTag(targetMappingContext.Id))
                    {
                        foreach (ContentControl cc in ccs)
                        {
                            if (int.TryParse(cc.Range.Text, out reportYear) && reportYear < 3000 && reportYear > 2000)
                            {
                                break;
                            }
                        }
                    }
                    if (reportYear > 0)
                    {
                        var targetContext = mapping.Contexts.FirstOrDefault(c => c.Id == contextPlaceholder);
                        if (m.Groups[2].Success)
                        {
                            string yearStr = m.Groups[2].Value.Replace("年", "");
                            reportYear += int.Parse(yearStr);
                        }
                        // With year 2022 and a mapped instant of 2020-12-31, the result is
                        // 2022-12-31 and the id cx20221231.
                        startDate = new DateTime(reportYear, targetContext.Period.InstantDate.Month, targetContext.Period.InstantDate.Day);
                        endDate = startDate;
                        realContextId = "cx" + startDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                        return true;
                    }
                }
            }
            startDate = default(DateTime);
            endDate = default(DateTime);
            realContextId = default(string);
            return false;
        }

        /// <summary>
        /// General C form: two t tokens with an optional trailing D, resolved with the same
        /// content-control year lookup as the two forms above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetRealContextId_C(NetOffice.WordApi.Document wordDoc, string contextPlaceholder,
            out DateTime startDate, out DateTime endDate, out string realContextId)
        {
            string pattern = $@"{@"^C([\dA-Z]a)x"}(-\d{{1,2}}年)?{@"_(t[\d][\dA-Z\-]*)_(t[\d][\dA-Z\-]*)"}({@"(D)?$"})";
            Match m = Regex.Match(contextPlaceholder, pattern);
            if (m.Success)
            {
                var mapping = DocumentInfo.Get(wordDoc).Mapping;
                var contextIdMapping = mapping.GetMappingElements<CustomContext>();
                var targetMappingContext = contextIdMapping.FirstOrDefault(cm => cm.ContextRef == contextPlaceholder);
                if (targetMappingContext != null)
                {
                    int reportYear = 0;
                    using (ContentControls ccs = wordDoc.SelectContentControlsByTag(targetMappingContext.Id))
                    {
                        foreach (ContentControl cc in ccs)
                        {
                            if (int.TryParse(cc.Range.Text, out reportYear) && reportYear < 3000 && reportYear > 2000)
                            {
                                break;
                            }
                        }
                    }
                    if (reportYear > 0)
                    {
                        var targetContext = mapping.Contexts.FirstOrDefault(c => c.Id == contextPlaceholder);
                        // Group 5 wraps the optional D and the end anchor, so its value is either
                        // "D" for a ct duration or empty for a cx instant.
                        if (m.Groups[5].Value == "D")
                        {
                            startDate = new DateTime(reportYear, targetContext.Period.StartDate.Month, targetContext.Period.StartDate.Day);
                            endDate = new DateTime(reportYear, targetContext.Period.EndDate.Month, targetContext.Period.EndDate.Day);
                            realContextId = "ct" + startDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "_" + endDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                            return true;
                        }
                        else if (m.Groups[5].Value == "")
                        {
                            startDate = new DateTime(reportYear, targetContext.Period.InstantDate.Month, targetContext.Period.InstantDate.Day);
                            endDate = startDate;
                            realContextId = "cx" + startDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                            return true;
                        }
                    }
                }
            }
            startDate = default(DateTime);
            endDate = default(DateTime);
            realContextId = default(string);
            return false;
        }

        /// <summary>
        /// Resolves a placeholder against an XBRL instance and mapping instead of a Word document.
        /// The chain is shorter: t tokens, then the two year-token forms, then the general C form,
        /// which reads the period from matching facts in the instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetRealContextId(XbrlInstance xbrlInstance, Mapping mapping, string contextPlaceholder,
            int? reportYear, DateTime? reportDate, out DateTime startDate, out DateTime endDate, out string realContextId)
        {
            // Without a report date, the dei_DocumentPeriodEndDate fact is parsed with
            // DateTime.TryParse under the current culture; an empty or unparsable value leaves it
            // unset, and the current date is used next.
            if (!reportDate.HasValue)
            {
                var item = xbrlInstance.Facts.FirstOrDefault(f => f.Name == "dei_DocumentPeriodEndDate") as XBRLKernel.Item;
                if (item != null && !string.IsNullOrEmpty(item.Value))
                {
                    DateTime d;
                    if (DateTime.TryParse(item.Value, out d)) reportDate = d;
                }
            }
            if (!reportDate.HasValue) reportDate = DateTime.Now;
            if (TryGetRealContextId_T(contextPlaceholder, reportDate, out startDate, out endDate, out realContextId))
                return true;
            else if (TryGetRealContextId_Y_Duration(xbrlInstance, mapping, contextPlaceholder, reportYear, out startDate, out endDate, out realContextId))
                return true;
            else if (TryGetRealContextId_Y_Instant(xbrlInstance, mapping, contextPlaceholder, reportYear, out startDate, out endDate, out realContextId))
                return true;
            else return TryGetRealContextId_C(xbrlInstance, mapping, contextPlaceholder, out startDate, out endDate, out realContextId);
        }

        /// <summary>
        /// Same pattern and date rule as the Word overload, except that a missing reportYear is
        /// looked up in the instance; when none is found the method fails even though the pattern
        /// matched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetRealContextId_Y_Duration(XbrlInstance xbrlInstance, Mapping mapping, string contextPlaceholder,
            int? reportYear, out DateTime startDate, out DateTime endDate, out string realContextId)
        {
            string pattern = $@"{@"_"}({@"\[year\+?-?\d?]"}){@"(-D)?"}{@"_"}({@"\[year\+?-?\d?]"})";
            Match m = Regex.Match(contextPlaceholder, pattern);
            if (m.Success)
            {
                if (!reportYear.HasValue)
                {
                    reportYear = TryGetReportYear(xbrlInstance, contextPlaceholder, mapping);
                }
                if (reportYear.HasValue)
                {
                    var startDatePart = GetContextDatePart(m.Groups[1].Value, reportYear.Value);
                    var endDatePart = GetContextDatePart(m.Groups[3].Value, reportYear.Value);
                    realContextId = contextPlaceholder.Replace(m.Value, $"{startDatePart}_{endDatePart}");

                    startDate = DateTime.ParseExact(startDatePart + "0101", "yyyyMMdd", CultureInfo.CurrentCulture);
                    endDate = DateTime.ParseExact(endDatePart + "1231", "yyyyMMdd", CultureInfo.CurrentCulture);

                    return true;
                }
            }
            startDate = default(DateTime);
            endDate = default(DateTime);
            realContextId = default(string);
            return false;
        }

        /// <summary>
        /// Single-token counterpart of the method above with the same report-year fallback; the
        /// instant is 31 December of the resolved year.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetRealContextId_Y_Instant(XbrlInstance xbrlInstance, Mapping mapping, string contextPlaceholder,
            int? reportYear, out DateTime startDate, out DateTime endDate, out string realContextId)
        {
            string pattern = $@"{@"(?<=_)"}({@"\[year\+?-?\d?]"})";
            Match m = Regex.Match(contextPlaceholder, pattern);
            if (m.Success)
            {
                if (!reportYear.HasValue)
                {
                    reportYear = TryGetReportYear(xbrlInstance, contextPlaceholder, mapping);
                }
                if (reportYear.HasValue)
                {
                    var datePart = GetContextDatePart(m.Value, reportYear.Value);
                    realContextId = contextPlaceholder.Replace(m.Value, datePart);

                    startDate = DateTime.ParseExact(datePart + "1231", "yyyyMMdd", CultureInfo.CurrentCulture);
                    endDate = startDate;

                    return true;
                }
            }
            startDate = default(DateTime);
            endDate = default(DateTime);
            realContextId = default(string);
            return false;
        }

        /// <summary>
        /// Reads the real context from the instance instead of computing it. The placeholder must
        /// appear as a CustomContext ContextRef in the mapping; then each mapped item with that
        /// ContextRef is tried in turn, and the first whose concept has a fact in the instance
        /// supplies that fact's own context id and period.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetRealContextId_C(XbrlInstance xbrlInstance, Mapping mapping, string contextPlaceholder,
            out DateTime startDate, out DateTime endDate, out string realContextId)
        {
            string pattern = $@"{@"^C([\dA-Z]a)x"}(-\d{{1,2}}年)?{@"_(t[\d][\dA-Z\-]*)_(t[\d][\dA-Z\-]*)"}({@"(D)?$"})";
            Match m = Regex.Match(contextPlaceholder, pattern);
            if (m.Success)
            {
                var contextIdMapping = mapping.GetMappingElements<CustomContext>();
                var targetMappingContext = contextIdMapping.FirstOrDefault(cm => cm.ContextRef == contextPlaceholder);
                if (targetMappingContext != null)
                {
                    var itemMappings = mapping.GetMappingElements<PRILATO.Common.XbrlMapping.Item>();
                    var mcp = itemMappings.Where(im => im.ContextRef == contextPlaceholder);
                    foreach (PRILATO.Common.XbrlMapping.Item im in mcp)
                    {
                        XBRLKernel.Unit unit = null;
                        if (!string.IsNullOrEmpty(im.UnitRef))
                        {
                            // An empty unit reference, or one not found among the instance's
                            // units, leaves unit null, so only facts with a null unit match.
                            unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == im.UnitRef);
                        }
                        // The fact must have the mapped concept's qualified name and the same unit
                        // found above; only the first such fact is checked for each mapped item.
                        var item = xbrlInstance.Facts.FirstOrDefault(f => f is XBRLKernel.Item && f.QualifiedName == im.Concept && (((f as XBRLKernel.Item).UnitRef) == unit)) as XBRLKernel.Item;
                        if (item != null)
                        {
                            if (item.ContextRef != null)
                            {
                                // Durations give start and end; instants give the same date twice.
                                // A period of any other type lets the loop continue to the next
                                // mapped item.
                                if (item.ContextRef.Period.Type == XBRLKernel.Enums.ContextPeriodType.Duration)
                                {
                                    startDate = item.ContextRef.Period.StartDate;
                                    endDate = item.ContextRef.Period.EndDate;
                                    realContextId = item.ContextRefName;
                                    return true;
                                }
                                else if (item.ContextRef.Period.Type == XBRLKernel.Enums.ContextPeriodType.Instant)
                                {
                                    startDate = item.ContextRef.Period.InstantDate;
                                    endDate = startDate;
                                    realContextId = item.ContextRefName;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            startDate = default(DateTime);
            endDate = default(DateTime);
            realContextId = default(string);
            return false;
        }

        /// <summary>
        /// Takes the first fact whose name is in ReportYearConcepts and returns its value as a year
        /// when it is an integer from 1980 to 3000 inclusive, otherwise null. The first matching
        /// fact decides; a later fact with a valid year is not consulted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int? TryGetReportYear(XbrlInstance xbrlInstance, string contextPlaceholder, Mapping mapping)
        {
            var item = xbrlInstance.Facts.FirstOrDefault(f => ReportYearConcepts.Contains(f.Name)) as XBRLKernel.Item;
            if (item != null && !string.IsNullOrEmpty(item.Value))
            {
                int reportYear;
                if (int.TryParse(item.Value, out reportYear) && reportYear <= 3000 && reportYear >= 1980)
                {
                    return reportYear;
                }
            }
            return null;
        }
    }
}
