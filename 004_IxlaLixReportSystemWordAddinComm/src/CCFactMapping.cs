namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// CC控件与Fact的关系
    /// </summary>
    public class CCFactMapping
    {
        /// <summary>
        /// XBRL Fact
        /// </summary>
        public XBRLKernel.Fact Fact
        {
            // Both properties are plain settable values; nothing here keeps Fact and CcId
            // consistent.
            get;
            set;
        }

        /// <summary>
        /// 内容控件Id
        /// </summary>
        public string CcId
        {
            get;
            set;
        }
    }
}
