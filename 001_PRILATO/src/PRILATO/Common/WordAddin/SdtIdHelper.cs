/*
 * Converts between the string ids of content controls and the signed Int32 stored in an SdtId
 * value by reading the same 32 bits as unsigned.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Runtime.CompilerServices;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// SdtId的Val类型为Int
    /// </summary>
    class SdtIdHelper
    {
        /// <summary>
        /// 将cczation中的id转化为sdtid中的val
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Int32 ConvertCCIdToSdtIdVal(string ccId)
        {
            uint id;
            // Text that is not a uint, such as "-5" or "abc", yields 0. In the default unchecked
            // context, "4294967295" becomes -1.
            if (UInt32.TryParse(ccId, out id))
            {
                return (Int32)id;
            }
            else return 0;
        }

        /// <summary>
        /// 将sdtid中的val转化为cczation中的id
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertSdtIdValToCCId(int sdtIdVal)
        {
            return ((UInt32)sdtIdVal).ToString();
        }
    }



}
