namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public partial class WordHelper
    {
        /// <summary>Id prefix of a comment that belongs to a content control (the control's id follows).</summary>
        public const string CC_PRE = "CC_";

        /// <summary>Bookmark left where a hidden content control started (the control's id follows).</summary>
        public const string REPORT_BOOKMARK_START = "RPT_START_";
    }
}
