/*
 * Carries report metadata and converts it to and from JSON through JsonHelper.
 */
using PRILATO.Common.Utils;
using System;

namespace PRILATO.Common
{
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
			return PRILATO.Common.Utils.JsonHelper.Serialize(this);
		}

		/// <summary>
		/// Any exception thrown while deserializing is caught, and then the output is null and the
		/// result is false.
		/// </summary>
		public static bool TryParse(string str, out XBRLInfo xbrlInfo)
		{
			bool result;
			try
			{
				xbrlInfo = PRILATO.Common.Utils.JsonHelper.Deserialize<XBRLInfo>(str);
				result = true;
			}
			catch
			{
				xbrlInfo = null;
				result = false;
			}
			return result;
		}
	}
}
