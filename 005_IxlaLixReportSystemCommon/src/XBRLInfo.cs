using System;

namespace IxlaLix.ReportSystem.Common
{
    /// <summary>
    /// Report metadata kept with a file history entry, stored as JSON through ToJson and TryParse.
    /// </summary>
    public class XBRLInfo
    {
        public int? ReportYear { get; set; }

        public string SN { get; set; }

        public DateTime? ReportDate { get; set; }

        public string ReportCode { get; set; }

        public string WordTemplateName { get; set; }

        public string SymbolCode { get; set; }

        public string SymbolName { get; set; }

        public string ToJson()
        {
            return JsonHelper.Serialize(this);
        }

        /// <summary>
        /// Never throws: text that is not valid JSON gives false and a null result.
        /// </summary>
        public static bool TryParse(string str, out XBRLInfo xbrlInfo)
        {
            try
            {
                xbrlInfo = JsonHelper.Deserialize<XBRLInfo>(str);
                return true;
            }
            catch
            {
                xbrlInfo = null;
                return false;
            }
        }
    }
}
