/*
 * Reads an explicit member element, resolving both its dimension attribute and its text content as
 * qualified names through the given namespace manager.
 */
using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    public class ExplicitMember
    {
        public ExplicitMember(XElement ele, XmlNamespaceManager namespaceManager)
        {
            var dimensionValue = XbrlUtilities.GetAttributeValue(ele, "dimension");
            Dimension = XbrlUtilities.ParseQName(dimensionValue, namespaceManager);
            Value = XbrlUtilities.ParseQName(ele.Value, namespaceManager);
        }

        public XmlQualifiedName Dimension { get; set; }

        public XmlQualifiedName Value { get; set; }

    }
}
