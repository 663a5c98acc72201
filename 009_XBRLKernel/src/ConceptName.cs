/*
 * Parses a concept name filter. It reads the id, label and title, and turns the text of the
 * concept/qname child into the qualified name that ReplaceFactValue uses to match facts.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace XBRLKernel
{
    public class ConceptName
    {
        public ConceptName(XElement conceptNameElement, XmlNamespaceManager namespaceManager)
        {
            Id = XbrlUtilities.GetAttributeValue(conceptNameElement, "id");
            Label = XbrlUtilities.GetXlinkAttributeValue(conceptNameElement, "label");
            Title = XbrlUtilities.GetXlinkAttributeValue(conceptNameElement, "title");
            var qNameEle = conceptNameElement.XPathSelectElement(string.Format("{0}:concept/{0}:qname", namespaceManager.LookupPrefix("http://xbrl.org/2008/filter/concept")), namespaceManager);
            if (qNameEle != null)
            {
                // Splits on every colon: "ifrs:Revenue" gives local name Revenue in the namespace
                // mapped to ifrs, a bare "Revenue" has no namespace, and text with two or more
                // colons leaves Name null.
                var splits = qNameEle.Value.Split(new char[] { ':' });
                if (splits.Length == 1)
                {
                    Name = new XmlQualifiedName(splits[0]);
                }
                else if (splits.Length == 2)
                {
                    // The prefix is resolved against the manager passed in, not against the
                    // element's own in-scope namespaces.
                    var namespaceUri = namespaceManager.LookupNamespace(splits[0]);
                    Name = new XmlQualifiedName(splits[1], namespaceUri);
                }
            }
        }

        public string Id { get; private set; }

        public string Label { get; private set; }

        public string Title { get; private set; }

        public XmlQualifiedName Name { get; private set; }
    }
}
