/*
 * Request and response shapes for a paged document search, where each returned DocsItem holds one
 * document's metadata. DocModel wraps these items to display them.
 */
using System;
using System.Collections.Generic;

namespace GarteLix {
    public class SearchREQ {
        public string q { get; set; }
        public int page { get; set; }
        public int rows { get; set; }
        public string sort { get; set; }
    }
    public class SearchANS {
        public Response response { get; set; }
    }
    /// <summary>
    /// numFound can exceed docs.Count, because docs holds only the requested page of rows.
    /// </summary>
    public class Response {
        public List<DocsItem> docs { get; set; }
        public int numFound { get; set; }
    }
    public class DocsItem {
        public List<string> category { get; set; }
        public string userName { get; set; }
        public string fileSize { get; set; }
        public string title { get; set; }
        public string url { get; set; }
        public List<string> tags { get; set; }
        public string userId { get; set; }
        public string fileName { get; set; }
        public string fileExt { get; set; }
        public string briefIntro { get; set; }
        public DateTime uploadDate { get; set; }
        public int downloadTimes { get; set; }
        public int fileId { get; set; }
        /// <summary>
        /// DocModel reads 0, 1 and 2 as distinct review states and any other value as approved.
        /// </summary>
        public int status { get; set; }
        public string note { get; set; }
    }
}
