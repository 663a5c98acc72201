/*
 * Parses an instant-duration period filter, keeping its id, label, title and the variable and
 * boundary attributes.
 */
using System.Xml.Linq;

namespace XBRLKernel
{
    public class InstantDuration
    {
        public InstantDuration(XElement element, System.Xml.XmlNamespaceManager namespaceManager)
        {
            Id = XbrlUtilities.GetAttributeValue(element, "id");
            Label = XbrlUtilities.GetXlinkAttributeValue(element, "label");
            Title = XbrlUtilities.GetXlinkAttributeValue(element, "title");
            // Variable and boundary are kept as raw text; nothing here checks or interprets their
            // values.
            Variable = XbrlUtilities.GetAttributeValue(element, "variable");
            Boundary = XbrlUtilities.GetAttributeValue(element, "boundary");
        }

        public string Id { get; private set; }

        public string Label { get; private set; }

        public string Title { get; private set; }

        public string Variable { get; private set; }

        /// <summary>
        /// Boundary describes which instant dates in the DTS are examined (e.g. enhanced xbrl:presentsPeriod)
        /// </summary>
        public string Boundary { get; private set; }
    }
}
