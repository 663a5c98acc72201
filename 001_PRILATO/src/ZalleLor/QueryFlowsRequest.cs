/*
 * Holds the five string fields sent with a flows query.
 */
namespace ZalleLor
{
    public class QueryFlowsRequest
    {
        public string duuId { get; set; }
        public string token { get; set; }
        public string reportDate { get; set; }
        public string reportCode { get; set; }
        public string noticeType { get; set; }
    }
}
