/*
 * Result of a flows query: a success flag, a message and an item list, each item carrying an id,
 * report title, URL, report count, stage and operation.
 */
using System.Collections.Generic;

namespace ZalleLor
{
    public class QueryFlowsResponse
    {
        public bool result { get; set; }
        public string message { get; set; }
        public List<QueryFlowsResponseItem> items { get; set; }
    }

    public class QueryFlowsResponseItem
    {
        public string id { get; set; }
        public string reportTitle { get; set; }
        public string Url { get; set; }
        public int reportCount { get; set; }
        public string Stage { get; set; }
        public string Operation { get; set; }
    }
}
