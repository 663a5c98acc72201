/*
 * Holds report metadata, a nullable year and date plus several string codes and names, and
 * converts it to and from JSON text through JsonHelper. ToJson serializes the object. TryParse
 * wraps deserialization so that a bad string gives false rather than an exception.
 */
using System.Runtime.CompilerServices;
using PRILATO.Common.Utils;
namespace PRILATO.Common
{
    public class XBRLInfo
    {
        /// <summary>
        /// Nullable so an absent year can be told apart from 0.
        /// </summary>
        private int? reportYear;

        public int? ReportYear
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.reportYear;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.reportYear = value;
            }
        }

        private string sn;

        public string SN
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.sn;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.sn = value;
            }
        }

        /// <summary>
        /// Also nullable, so a missing date is null rather than DateTime.MinValue.
        /// </summary>
        private System.DateTime? reportDate;

        public System.DateTime? ReportDate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.reportDate;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.reportDate = value;
            }
        }

        private string reportCode;

        public string ReportCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.reportCode;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.reportCode = value;
            }
        }

        private string wordTemplateName;

        public string WordTemplateName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.wordTemplateName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.wordTemplateName = value;
            }
        }

        private string symbolCode;

        public string SymbolCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.symbolCode;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.symbolCode = value;
            }
        }

        private string symbolName;

        public string SymbolName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.symbolName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]set
            {
                this.symbolName = value;
            }
        }

        /// <summary>
        /// Delegates fully to JsonHelper.Serialize, so the text's format is set there, and TryParse
        /// reads it back with the matching Deserialize.
        /// </summary>
        public string ToJson()
        {
            return JsonHelper.Serialize(this);
        }

        /// <summary>
        /// Any exception from JsonHelper.Deserialize, of whatever type, is caught; the out value is
        /// then set to null and false is returned. On success, true is returned with the object
        /// Deserialize produced.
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
