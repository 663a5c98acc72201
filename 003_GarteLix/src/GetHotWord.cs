/*
 * The request asks for num hot words, and the answer maps each word to its frequency.
 */
using System.Collections.Generic;

namespace GarteLix {
    public class GetHotWordREQ {
        public int num { get; set; }
    }
    public class GetHotWordANS {
        public string sum { get; set; }
        public int num { get; set; }
        public Dictionary<string,int> termfreq { get; set; }
    }
}
