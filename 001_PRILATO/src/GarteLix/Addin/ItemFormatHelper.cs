/*
 * Converts values typed into report cells into a normalized string for storage, and converts
 * stored values back into display text. Both directions are driven by the XBRL element's type name
 * and a decimals precision. GetDecimalsAndFormat resolves decimals, display format and unit from a
 * per-concept custom setting, then from the item mapping, then from the schema default, and
 * callers pass those results into the formatting methods. The store methods remove control
 * characters, parse numbers through ParseDecimal, round with Round and write fixed-point text. The
 * display methods round and add grouping, and FormatFactValueToDisplay divides by 10000 for 万元.
 * All members are static and the class holds no fields.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using PRILATO.Common;
using PRILATO.Common.XbrlMapping;
using PRILATO.Common.Utils;
using XBRLKernel;

namespace GarteLix.Addin
{
    /// <summary>
    /// 指标格式化辅助类，用于将填报的值(字符串)按照XBRL的定义统一数据格式后保存，以及按个性化显示设置格式化显示
    /// </summary>
    class ItemFormatHelper
    {
        #region Decimals

        /// <summary>
        /// Resolves each of the three outputs on its own. A custom setting whose Concept equals the
        /// element's QName wins. Any of its fields left null falls back: decimals to the item
        /// mapping and then to the element default, format and unit to the item mapping only. For
        /// example, a setting with Decimals 2 and no Unit yields decimals 2 and the mapping's
        /// ItemUnit. decimals can still come out null when neither source supplies one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetDecimalsAndFormat(PRILATO.Common.XbrlMapping.Item itemMapping, Element schemaEle, CustomFormatSettings customSetting, out int? decimals, out ItemFormat? format, out ItemUnit? unit)
        {
            // Outputs start null, so a missing or non-matching custom setting leaves every field
            // to the fallbacks below.
            decimals = null;
            format = null;
            unit = null;
            if (customSetting != null && customSetting.Settings != null)
            {
                // Only the first setting with a matching QName is used; later entries for the same
                // concept are ignored.
                var setting = customSetting.Settings.FirstOrDefault(s => s.Concept == schemaEle.QName);
                if (setting != null)
                {
                    decimals = setting.Decimals;
                    format = setting.Format;
                    unit = setting.Unit;
                }
            }
            // Mapping decimals take precedence over the schema default. itemMapping is
            // dereferenced here without a null check, so callers must supply it.
            if (!decimals.HasValue)
            {
                if (itemMapping.Decimals.HasValue)
                    decimals = itemMapping.Decimals;
                else
                    decimals = schemaEle.GetDefaultDecimals();
            }
            if (!format.HasValue)
                format = itemMapping.Format;

            if (!unit.HasValue)
                unit = itemMapping.ItemUnit;

        }
        #endregion

        #region Format

        /// <summary>
        /// 格式化以供Excel填报时显示
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatFactValueToDisplay(XBRLKernel.Item item, XbrlTaxonomy xbrlTaxonomy, int? decimals, ItemFormat? format, ItemUnit? itemUnit)
        {
            // The item is cast to Fact to read its element name, so the passed item must be a
            // Fact; any other runtime type makes the cast throw InvalidCastException.
            Element schemaEle = xbrlTaxonomy.GetElement(((Fact)item).Name);
            string value = item.Value;
            // Formatting happens first in the stored unit, and only the already formatted text is
            // rescaled for 万元 below.
            string formattedValue = FormatToDisplay(item.Value, schemaEle, xbrlTaxonomy, decimals, format);
            // For 万元 the formatted string is parsed back and divided by 10000. For example,
            // monetary 1234567 with decimals 0 formats to "1,234,567" in a comma-grouping culture,
            // parses to 1234567 and displays as 123.4567. The quotient is printed with plain
            // ToString, so the digit count and grouping chosen by FormatToDisplay are not kept.
            // Text that fails to parse is shown as formatted.
            if (itemUnit == ItemUnit.万元)
            {
                decimal? decValue = ParseDecimal(formattedValue);
                if (decValue.HasValue)
                {
                    formattedValue = (decValue.Value / 10000).ToString();
                }
            }

            return formattedValue;
        }

        /// <summary>
        /// 解析为decimal，如果是%结尾，则返回除以100后的值
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static decimal? ParseDecimal(string str)
        {
            // Null or empty input yields null, which callers treat as unparseable. Parsing uses
            // NumberStyles.Any with the current culture, which accepts surrounding whitespace, a
            // sign, thousands separators, a currency symbol, parentheses and an exponent.
            if (string.IsNullOrEmpty(str))
                return null;
            else if (str.Contains('%'))
            {
                // Everything from the first % onward is dropped and the number is divided by 100.
                // "12.5%" becomes 0.125, and so does "12.5%abc".
                str = str.Substring(0, str.IndexOf('%'));
                decimal dec;
                if (decimal.TryParse(str.Trim(), NumberStyles.Any, null, out dec))
                    return dec / 100.0m;
                else
                    return null;
            }
            else
            {
                decimal dec;
                if (decimal.TryParse(str.Trim(), NumberStyles.Any, null, out dec))
                    return dec;
                else
                    return null;
            }
        }

        /// <summary>
        /// 格式化以便保存到数据库
        /// </summary>
        /// <param name="decimals">为空则按元素默认的精度处理</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatToRestore(string value, Element schemaEle, XbrlTaxonomy xbrlTaxonomy, int? decimals)
        {
            // Blank means null, empty, or made only of ASCII spaces and ideographic spaces
            // (U+3000), and such input returns null rather than an empty string. Other whitespace
            // is not trimmed, so a lone tab counts as non-blank.
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(value.Trim('\x20', '\x3000')))
                return null;
            else
            {
                // Numeric elements pass through DBC_SBC_Converter.ToDBC and then
                // FormatFactValueToStore. A failed parse in a recognized numeric type makes this
                // method return null.
                if (schemaEle.IsNumeric())
                {
                    string dbcValue = DBC_SBC_Converter.ToDBC(value);
                    int dcm;
                    // Decimals fall back to the element default and then to 0, so
                    // FormatFactValueToStore always receives a concrete precision.
                    if (decimals.HasValue)
                        dcm = decimals.Value;
                    else
                    {
                        var tmp = schemaEle.GetDefaultDecimals();
                        dcm = tmp.HasValue ? tmp.Value : 0;
                    }
                    value = FormatFactValueToStore(dbcValue, schemaEle, xbrlTaxonomy, dcm);
                }
                else if (schemaEle.TypeName.Name.IndexOf("dateItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    //存为yyyy-MM-dd
                    DateTime dt;
                    // Dates are parsed with the current culture and normalized to yyyy-MM-dd,
                    // which drops any time part; unparseable dates become null.
                    if (DateTime.TryParse(value, out dt))
                    {
                        return dt.ToString("yyyy-MM-dd");
                    }
                    else
                        return null;
                }
                // Non-numeric, non-date values are returned as given: untrimmed and with control
                // characters kept, since only the numeric path strips them.
                return value;
            }
        }

        /// <summary>
        /// 格式化以便保存到数据库
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string FormatFactValueToStore(string value, Element xbrlEle, XbrlTaxonomy xbrlTaxonomy, int decimals)
        {
            // Control characters are stripped before parsing, so pasted cell text carrying stray
            // codes can still parse.
            value = ReplaceLowOrderASCIICharacters(value);

            if (xbrlEle != null)
            {

                // Type names are matched by case-insensitive substring, in this order, and the
                // first hit wins. A type such as nonNegativeIntegerItemType also lands in this
                // integer branch, and any name containing integerItemType never reaches the later
                // branches.
                if (xbrlEle.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? val = ParseDecimal(value);
                    // Integers skip Round; the F format alone sets the digit count, so decimals 0
                    // turns 12.6 into "13". Commas are then removed from the text.
                    if (val != null)
                        return val.Value.ToString(string.Format("F{0}", decimals)).Replace(",", "");
                    else
                        return null;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || xbrlEle.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || xbrlEle.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || xbrlEle.TypeName.Name.IndexOf("xbrl.2003.formulaItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    )
                {
                    // Monetary, decimal, per-share and formula types share this path: round with
                    // Round, then print fixed-point when decimals >= 0. For example, 1234.567 with
                    // decimals 2 gives "1234.57".
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal = Round(val.Value, decimals);
                        // A negative count cannot form a valid F format, so the rounded value is
                        // printed with the invariant culture instead. For example, 123456 with
                        // decimals -3 gives "123000".
                        if (decimals >= 0)
                            return retVal.ToString(string.Format("F{0}", decimals));
                        else
                            return retVal.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                        return null;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("percentItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Percent values are stored as fractions. Input "12.5%" parses to 0.125 and,
                    // with decimals 4, is stored as "0.1250", while a bare "12.5" is stored as
                    // 12.5000.
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal = Round(val.Value, decimals);
                        if (decimals >= 0)
                            return retVal.ToString(string.Format("F{0}", decimals));
                        else
                            return retVal.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                        return null;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("pureItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Pure numbers follow the same round-then-print rule as the monetary branch,
                    // including the invariant-culture output for negative decimals.
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        var retVal = Round(val.Value, decimals);
                        if (decimals >= 0)
                            return retVal.ToString(string.Format("F{0}", decimals));
                        else
                            return retVal.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                        return null;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("dateItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    //存为yyyy-MM-dd
                    DateTime dt;
                    // Dates normalize to yyyy-MM-dd, and unparseable text returns null.
                    if (DateTime.TryParse(value, out dt))
                    {
                        return dt.ToString("yyyy-MM-dd");
                    }
                    else
                        return null;
                }
            }
            // A null element or a type name matching no branch returns the control-stripped text
            // without any parsing.
            return value;
        }

        /// <summary>
        /// 格式化以便保存到数据库，如果发现格式不对则返回false，formattedValue参数返回null
        /// </summary>
        /// <param name="decimals">为空则按元素默认的精度处理</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryFormatToRestore(string value, Element schemaEle, XbrlTaxonomy xbrlTaxonomy, int? decimals, ItemUnit? itemUnit, out string formattedValue)
        {
            // Blank input, judged by the same space and U+3000 rule as FormatToRestore, succeeds
            // with a null value, so clearing a cell is not treated as a format error.
            bool result = true;
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(value.Trim('\x20', '\x3000')))
            {
                formattedValue = null;
                result = true;
            }
            else
            {
                // Without explicit decimals, numeric elements use their default or 0, and other
                // elements use 0. The value only matters in the numeric branches of
                // TryFormatFactValueToStore.
                if (!decimals.HasValue)
                {
                    if (schemaEle.IsNumeric())
                    {
                        var tmp = schemaEle.GetDefaultDecimals();
                        decimals = tmp.HasValue ? tmp.Value : 0;
                    }
                    else
                    {
                        decimals = 0;
                    }
                }
                // Unlike FormatToRestore, the input is not passed through DBC_SBC_Converter.ToDBC
                // here. itemUnit is forwarded so that 万元 input can be scaled.
                result = TryFormatFactValueToStore(value, schemaEle, xbrlTaxonomy, decimals.Value, itemUnit, out formattedValue);
            }
            return result;
        }

        /// <summary>
        /// 格式化以便保存到数据库，如果发现格式不对则返回false，formattedValue参数返回null
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool TryFormatFactValueToStore(string value, Element xbrlEle, XbrlTaxonomy xbrlTaxonomy, int decimals, ItemUnit? itemUnit, out string formattedValue)
        {
            // Success is the default; only a failed number or date parse inside a recognized type
            // sets false.
            bool result = true;
            value = ReplaceLowOrderASCIICharacters(value);

            if (xbrlEle != null)
            {

                // Branch order and substring matching are the same as in FormatFactValueToStore,
                // so both methods classify a type name identically.
                if (xbrlEle.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        formattedValue = val.Value.ToString(string.Format("F{0}", decimals)).Replace(",", "");
                        result = true;
                    }
                    else
                    {
                        formattedValue = null;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || xbrlEle.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || xbrlEle.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || xbrlEle.TypeName.Name.IndexOf("xbrl.2003.formulaItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    )
                {
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal;
                        // Only this branch applies the 万元 unit: the entered number is multiplied
                        // by 10000 before rounding, so "1.2345" with decimals 2 becomes
                        // "12345.00". Integer, percent and pure types ignore the unit. This
                        // multiplication is the reverse of the division in
                        // FormatFactValueToDisplay.
                        if (itemUnit != null && itemUnit == ItemUnit.万元)
                            retVal = Round(val.Value * 10000, decimals);
                        else
                            retVal = Round(val.Value, decimals);
                        // Negative decimals print the rounded value with the invariant culture,
                        // since "F-3" is not a usable fixed-point format.
                        if (decimals >= 0)
                            formattedValue = retVal.ToString(string.Format("F{0}", decimals));
                        else
                            formattedValue = retVal.ToString(CultureInfo.InvariantCulture);
                        result = true;
                    }
                    else
                    {
                        formattedValue = null;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("percentItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // A percent that fails to parse reports false with a null value, which lets
                    // the caller reject the cell.
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal = Round(val.Value, decimals);
                        if (decimals >= 0)
                            formattedValue = retVal.ToString(string.Format("F{0}", decimals));
                        else
                            formattedValue = retVal.ToString(CultureInfo.InvariantCulture);
                        result = true;
                    }
                    else
                    {
                        formattedValue = null;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("pureItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        var retVal = Round(val.Value, decimals);
                        if (decimals >= 0)
                            formattedValue = retVal.ToString(string.Format("F{0}", decimals));
                        else
                            formattedValue = retVal.ToString(CultureInfo.InvariantCulture);
                        result = true;
                    }
                    else
                    {
                        formattedValue = null;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("dateItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    //存为yyyy-MM-dd
                    DateTime dt;
                    // Dates normalize to yyyy-MM-dd with the current culture's parsing; failure
                    // gives false and null.
                    if (DateTime.TryParse(value, out dt))
                    {
                        formattedValue = dt.ToString("yyyy-MM-dd");
                        result = true;
                    }
                    else
                    {
                        formattedValue = null;
                        result = false;
                    }
                }
                else
                {
                    // Type names matching none of the branches pass through with control
                    // characters removed and count as success.
                    formattedValue = value;
                    result = true;
                }
            }
            else
            {
                // A null element cannot be classified, so the control-stripped value is accepted
                // as is.
                formattedValue = value;
                result = true;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ReplaceLowOrderASCIICharacters(string tmp)
        {
            // Removes characters 0x01-0x08, 0x0B-0x0C and 0x0E-0x1F, keeping tab (0x09), line feed
            // (0x0A) and carriage return (0x0D). A null argument makes Regex.Replace throw
            // ArgumentNullException, so callers must pass non-null text.
            return Regex.Replace(tmp, "[\x01-\x08\x0B-\x0C\x0E-\x1F]", "");
        }

        /// <summary>
        /// 转换为显示用值
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatToDisplay(string value, Element xbrlEle, XbrlTaxonomy xbrlTaxonomy, int? decimals, ItemFormat? format)
        {
            // A null element skips all formatting, and the value comes back unchanged.
            if (xbrlEle != null)
            {
                int decs;
                // Explicit decimals win; otherwise the element default is used, then 0.
                if (decimals.HasValue)
                {
                    decs = decimals.Value;
                }
                else
                {
                    var tmp = xbrlEle.GetDefaultDecimals();
                    decs = tmp.HasValue ? tmp.Value : 0;
                }
                // Integer types round to decs first. With no format or the 百分比 format, they show
                // decs - 2 fraction digits: decs 4 prints 12.3456 as "12.35". When decs is below
                // 2, the grouped pattern "#,##0.##" is used, so 1234.6 with decs 0 rounds to 1235
                // and shows as "1,235".
                if (xbrlEle.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal = Round(val.Value, decs);
                        if (format == null || format == ItemFormat.百分比)
                        {
                            if (decs - 2 >= 0)
                                return retVal.ToString(string.Format("F{0}", decs - 2));
                            else
                                return retVal.ToString("#,##0.##");
                        }
                        else
                        {
                            // Other formats print decs fraction digits without grouping, or a
                            // grouped whole number when decs is 0 or negative.
                            if (decs > 0)
                                return retVal.ToString(string.Format("F{0}", decs));
                            else
                                return retVal.ToString("#,##0");
                        }
                    }
                    else
                        return value;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // A positive decs gives fixed-point text without thousands separators;
                    // otherwise "#,##0" groups. With decs -3, 1234567 shows as "1,235,000", and
                    // 1234500 as "1,234,000" because Round sends midpoints to even. Unparseable
                    // text is returned as typed.
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal = Round(val.Value, decs);
                        if (decs > 0)
                            return retVal.ToString(string.Format("F{0}", decs));
                        else
                            return retVal.ToString("#,##0");
                    }
                    else
                        return value;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal = Round(val.Value, decs);
                        if (decs > 0)
                            return retVal.ToString(string.Format("F{0}", decs));
                        else
                            return retVal.ToString("#,##0");
                    }
                    else
                        return value;
                }
                else if (xbrlEle.TypeName.Name.LastIndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Elements whose names end in CNY1 or CNYPerShare print the rounded value with
                    // plain ToString, which keeps the parsed decimal's own scale instead of
                    // padding to decs digits. LastIndexOf acts like IndexOf here, since only
                    // whether a match exists matters.
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal = Round(val.Value, decs);
                        if (xbrlEle.Name.EndsWith("CNY1")
                            || xbrlEle.Name.EndsWith("CNYPerShare"))
                        {
                            return retVal.ToString();
                        }
                        else
                        {
                            if (decs > 0)
                                return retVal.ToString(string.Format("F{0}", decs));
                            else
                                return retVal.ToString("#,##0");
                        }
                    }
                    else
                        return value;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("xbrl.2003.formulaItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || (xbrlEle.TypeName.Name.IndexOf("percentItemType", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    // Formula and percent types are checked after per-share. Percent values are
                    // shown as the stored fraction, so 0.125 with decs 4 shows as "0.1250", not as
                    // a percentage.
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal = Round(val.Value, decs);
                        if (decs > 0)
                            return retVal.ToString(string.Format("F{0}", decs));
                        else
                            return retVal.ToString("#,##0");
                    }
                    else
                        return value;
                }
                else if (xbrlEle.TypeName.Name.IndexOf("pureItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Pure numbers use the same positive-decs fixed-point or grouped whole-number
                    // rule as monetary values.
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        var retVal = Round(val.Value, decs);
                        if (decs > 0)
                            return retVal.ToString(string.Format("F{0}", decs));
                        else
                            return retVal.ToString("#,##0");
                    }
                    else
                        return value;
                }
            }
            // Date, string and any other unmatched types are shown unchanged.
            return value;
        }

        /// <summary>
        /// 转换为显示用值，如果发现格式不对则返回false，formattedValue参数返回null
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryFormatToDisplay(string value, Element xbrlEle, XbrlTaxonomy xbrlTaxonomy, int? decimals, ItemFormat? format, out string formattedValue)
        {
            // Follows FormatToDisplay branch by branch. result stays true for a null element or an
            // unmatched type name.
            bool result = true;
            if (xbrlEle != null)
            {
                int decs;
                if (decimals.HasValue)
                {
                    decs = decimals.Value;
                }
                else
                {
                    var tmp = xbrlEle.GetDefaultDecimals();
                    decs = tmp.HasValue ? tmp.Value : 0;
                }
                if (xbrlEle.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal = Round(val.Value, decs);
                        if (format == null || format == ItemFormat.百分比)
                        {
                            if (decs - 2 >= 0)
                                formattedValue = retVal.ToString(string.Format("F{0}", decs - 2));
                            else
                                formattedValue = retVal.ToString("#,##0.##");
                        }
                        else
                        {
                            if (decs > 0)
                                formattedValue = retVal.ToString(string.Format("F{0}", decs));
                            else
                                formattedValue = retVal.ToString("#,##0");
                        }
                        result = true;
                    }
                    else
                    {
                        // On a parse failure, the original text (not null) is returned in
                        // formattedValue together with false, so the caller can keep showing what
                        // was typed.
                        formattedValue = value;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal = Round(val.Value, decs);
                        if (decs > 0)
                            formattedValue = retVal.ToString(string.Format("F{0}", decs));
                        else
                            formattedValue = retVal.ToString("#,##0");
                        result = true;
                    }
                    else
                    {
                        formattedValue = value;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal = Round(val.Value, decs);
                        if (decs > 0)
                            formattedValue = retVal.ToString(string.Format("F{0}", decs));
                        else
                            formattedValue = retVal.ToString("#,##0");
                        result = true;
                    }
                    else
                    {
                        formattedValue = value;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.LastIndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal = Round(val.Value, decs);
                        if (xbrlEle.Name.EndsWith("CNY1")
                            || xbrlEle.Name.EndsWith("CNYPerShare"))
                        {
                            formattedValue = retVal.ToString();
                        }
                        else
                        {
                            if (decs > 0)
                                formattedValue = retVal.ToString(string.Format("F{0}", decs));
                            else
                                formattedValue = retVal.ToString("#,##0");
                        }
                        result = true;
                    }
                    else
                    {
                        formattedValue = value;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("xbrl.2003.formulaItemType", StringComparison.OrdinalIgnoreCase) >= 0
                    || (xbrlEle.TypeName.Name.IndexOf("percentItemType", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal = Round(val.Value, decs);
                        if (decs > 0)
                            formattedValue = retVal.ToString(string.Format("F{0}", decs));
                        else
                            formattedValue = retVal.ToString("#,##0");
                        result = true;
                    }
                    else
                    {
                        formattedValue = value;
                        result = false;
                    }
                }
                else if (xbrlEle.TypeName.Name.IndexOf("pureItemType", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    decimal? val = ParseDecimal(value);
                    if (val != null)
                    {
                        decimal retVal = Round(val.Value, decs);
                        if (decs > 0)
                            formattedValue = retVal.ToString(string.Format("F{0}", decs));
                        else
                            formattedValue = retVal.ToString("#,##0");
                        result = true;
                    }
                    else
                    {
                        formattedValue = value;
                        result = false;
                    }
                }
                else
                    formattedValue = value;
            }
            else
                formattedValue = value;
            return result;
        }

        /// <summary>
        /// 按精度四舍五入，精度为负数时舍入到十位、百位等
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static double Round(double value, int decimals)
        {
            // Non-negative decimals use Math.Round directly, which rounds midpoints to even, so
            // Round(2.5, 0) is 2. Negative decimals scale down, round to an integer and scale
            // back: decimals -2 turns 1234.0 into 12.34, then 12, then 1200. Any exception, such
            // as Math.Round rejecting more than 15 digits, returns the value unrounded.
            try
            {
                if (decimals >= 0)
                    return System.Math.Round(value, decimals);
                else
                {
                    var dblIndex = System.Math.Pow(10, 0 - decimals);
                    var dblTmp = value / dblIndex;
                    var dblTmpA = System.Math.Round(dblTmp) * dblIndex;
                    // The final Math.Round clears binary floating-point error left by the
                    // multiplication.
                    return System.Math.Round(dblTmpA);
                }
            }
            catch (Exception)
            {
                return value;
            }
        }

        /// <summary>
        /// 按精度四舍五入，精度为负数时舍入到十位、百位等
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static decimal Round(decimal value, int decimals)
        {
            // Same algorithm on decimal, and midpoints again go to even. Math.Round(decimal, int)
            // accepts 0 to 28 digits; larger counts throw and land in the catch, returning the
            // input unrounded.
            try
            {
                if (decimals >= 0)
                    return System.Math.Round(value, decimals);
                else
                {
                    // The power of ten is computed in double and cast to decimal. For decimals -29
                    // or below the cast overflows, and the caught exception returns the value
                    // unchanged. For example, 123456 with decimals -3 divides to 123.456, rounds
                    // to 123 and multiplies back to 123000.
                    var dblIndex = (decimal)System.Math.Pow(10, 0 - decimals);
                    decimal dblTmp = value / dblIndex;
                    decimal dblTmpA = System.Math.Round(dblTmp) * dblIndex;
                    return System.Math.Round(dblTmpA);
                }
            }
            catch (Exception)
            {
                return value;
            }
        }

        #endregion
    }
}
