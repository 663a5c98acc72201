/*
 * Parses a schema sequence element into its occurrence bounds and the element declarations it
 * contains, in document order.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace XBRLKernel
{
    public class Sequence
    {
        public static Sequence Parse(XElement seqEle, XmlNamespaceManager namespaceManager)
        {
            var strMaxOccurs = XbrlUtilities.GetAttributeValue(seqEle, "maxOccurs");
            var strMinOccurs = XbrlUtilities.GetAttributeValue(seqEle, "minOccurs");
            int outNumber;
            var ret = new Sequence();
            ret.Elements = new List<SequenceElement>();
            // Each bound stays null when it is absent or not an integer. A maxOccurs of
            // "unbounded" therefore gives null, the same as a missing attribute.
            if (!string.IsNullOrEmpty(strMaxOccurs) && int.TryParse(strMaxOccurs, out outNumber))
            {
                ret.MaxOccurs = outNumber;
            }

            if (!string.IsNullOrEmpty(strMinOccurs) && int.TryParse(strMinOccurs, out outNumber))
            {
                ret.MinOccurs = outNumber;
            }

            // The schema prefix comes from the manager, which must map the XML Schema namespace.
            // Only direct child element declarations are read; nested groups are not searched.
            var sPrefix = namespaceManager.LookupPrefix("http://www.w3.org/2001/XMLSchema");
            foreach (var ele in seqEle.XPathSelectElements(
                string.Format("{0}:element", sPrefix), namespaceManager))
            {
                var seqElement = SequenceElement.Parse(ele,namespaceManager);
                ret.Elements.Add(seqElement);
            }

            return ret;
        }

        public int? MaxOccurs { get; set; }

        public int? MinOccurs { get; set; }

        public List<SequenceElement> Elements { get; set; }
    }
}
