/*
 * Decides from an element's type local name whether the element is numeric, and gives a default
 * decimals value for a subset of those types. Both extension methods read two lookup tables that
 * the static constructor fills once, before first use. Matching is on the exact, case-sensitive
 * type name string.
 */
using System.Collections.Generic;
using System.Linq;

namespace XBRLKernel
{
    public static class Ext
    {
        /// <summary>
        /// Every name checked by IsNumeric; a type absent here makes the element non-numeric.
        /// </summary>
        private static string[] NumericTypes;
        /// <summary>
        /// Only seven of the numeric type names have an entry, so types such as floatItemType count
        /// as numeric but get no default decimals.
        /// </summary>
        private static Dictionary<string, int> DefaultDecimals;

        static Ext()
        {
            NumericTypes = new[]{
                "decimalItemType"
                , "floatItemType"
                , "doubleItemType"
                , "integerItemType"
                , "nonPositiveIntegerItemType"
                , "negativeIntegerItemType"
                , "longItemType"
                , "intItemType"
                , "shortItemType"
                , "byteItemType"
                , "nonNegativeIntegerItemType"
                , "unsignedLongItemType"
                , "unsignedIntItemType"
                , "unsignedShortItemType"
                , "unsignedByteItemType"
                , "positiveIntegerItemType"
                , "monetaryItemType"
                , "sharesItemType"
                , "pureItemType"
                , "fractionItemType"
                , "percentItemType"
                , "perShareItemType"
            };
            DefaultDecimals = new Dictionary<string, int>();
            DefaultDecimals.Add("percentItemType", 4);
            DefaultDecimals.Add("pureItemType", 2);
            DefaultDecimals.Add("monetaryItemType", 2);
            DefaultDecimals.Add("decimalItemType", 2);
            DefaultDecimals.Add("perShareItemType", 2);
            DefaultDecimals.Add("sharesItemType", 0);
            DefaultDecimals.Add("integerItemType", 0);
        }

        public static bool IsNumeric(this Element ele)
        {
            // Linear, ordinal, case-sensitive search over the array on the type's local name only.
            return NumericTypes.Contains(ele.TypeName.Name);
        }

        public static int? GetDefaultDecimals(this Element xbrlEle)
        {
            string xbrlType = xbrlEle.TypeName.Name;
            int precision;

            // Example: percentItemType yields 4 and sharesItemType yields 0, while any type
            // without an entry, numeric or not, yields null.
            if (DefaultDecimals.TryGetValue(xbrlType, out precision))
            {
                return precision;
            }
            else
            {
                return null;
            }
        }
    }
}
