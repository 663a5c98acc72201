/*
 * Pairs an XBRL Fact with a string CcId and holds no logic of its own.
 */
using XBRLKernel;


namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class CCFactMapping
    {
        public Fact Fact { get; set; }
        public string CcId { get; set; }
    }
}
