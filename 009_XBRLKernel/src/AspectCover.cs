/*
 * Parses an aspect cover filter element. It reads the id and the xlink label and title, then ORs
 * the aspect named by each child aspect element into a single flag set.
 */
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace XBRLKernel
{
    public class AspectCover
    {
        public AspectCover(XElement element, XmlNamespaceManager namespaceManager)
        {
            Id = XbrlUtilities.GetAttributeValue(element, "id");
            Label = XbrlUtilities.GetXlinkAttributeValue(element, "label");
            Title = XbrlUtilities.GetXlinkAttributeValue(element, "title");
            Aspects = Aspect.None;
            // The child prefix is looked up from the aspect-cover namespace, so the namespace
            // manager must map that namespace for any child to be found.
            foreach (XElement ele in element.XPathSelectElements(string.Format("{0}:aspect", namespaceManager.LookupPrefix("http://xbrl.org/2010/filter/aspect-cover")), namespaceManager))
            {
                // Flags accumulate; for example, children "concept" and "period" give Concept |
                // Period, and no children leave the set at None.
                Aspects |= Convert(ele.Value);
            }
        }

        private Aspect Convert(string aspectStr)
        {
            // Matching is exact and case-sensitive. Any text not listed returns None, which adds
            // nothing to the set.
            switch (aspectStr)
            {
                case "all":
                    return Aspect.All;
                case "concept":
                    return Aspect.Concept;
                case "entity-identifier":
                    return Aspect.EntityIdentifier;
                case "location":
                    return Aspect.Location;
                case "period":
                    return Aspect.Period;
                case "unit":
                    return Aspect.Unit;
                case "complete-segment":
                    return Aspect.CompleteSegment;
                case "complete-scenario":
                    return Aspect.CompleteScenario;
                case "non-XDT-segment":
                    return Aspect.NonXDTSegment;
                case "non-XDT-scenario":
                    return Aspect.NonXDTScenario;
                case "dimensions":
                    return Aspect.Dimensions;
            }
            return Aspect.None;
        }

        public string Id { get; private set; }

        public string Label { get; private set; }

        public string Title { get; private set; }

        public Aspect Aspects { get; private set; }
    }
}
