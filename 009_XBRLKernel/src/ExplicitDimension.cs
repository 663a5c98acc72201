/*
 * Parses an explicit dimension filter: its id, label and title, one optional dimension child and
 * any number of member children. Dimension and Member each read their own qname child through
 * XbrlUtilities.ParseQName. The outer constructor builds both with the same namespace manager,
 * which must map the dimension filter namespace for any child query to match.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace XBRLKernel
{
    public class ExplicitDimension
    {
        public class Dimension
        {
            public Dimension(XElement element,XmlNamespaceManager namespaceManager)
            {
                var qNameEle = element.XPathSelectElement(
                    string.Format("{0}:qname", namespaceManager.LookupPrefix("http://xbrl.org/2008/filter/dimension")), namespaceManager);
                // Without a qname child, QName stays null.
                if (qNameEle != null)
                {
                    QName = XbrlUtilities.ParseQName(qNameEle.Value, namespaceManager);
                }
            }

            public XmlQualifiedName QName { get; set; }
        }

        public class Member
        {
            public Member(XElement element, XmlNamespaceManager namespaceManager)
            {
                var qNameEle = element.XPathSelectElement(
                    string.Format("{0}:qname", namespaceManager.LookupPrefix("http://xbrl.org/2008/filter/dimension")), namespaceManager);
                // Same lookup as Dimension; a member without a qname child keeps a null QName.
                if (qNameEle != null)
                {
                    QName = XbrlUtilities.ParseQName(qNameEle.Value, namespaceManager);
                }
            }

            public XmlQualifiedName QName { get; set; }

        }

        public ExplicitDimension(XElement element, XmlNamespaceManager namespaceManager)
        {
            Id = XbrlUtilities.GetAttributeValue(element, "id");
            Label = XbrlUtilities.GetXlinkAttributeValue(element, "label");
            Title = XbrlUtilities.GetXlinkAttributeValue(element, "title");

            var dimensionEle = element.XPathSelectElement(
                string.Format("{0}:dimension", namespaceManager.LookupPrefix("http://xbrl.org/2008/filter/dimension")), namespaceManager);
            // MyDimension stays null when there is no dimension child; when there are several,
            // only the first is read.
            if (dimensionEle != null)
            {
                MyDimension = new Dimension(dimensionEle, namespaceManager);
            }            

            var memberELes = element.XPathSelectElements(
                string.Format("{0}:member", namespaceManager.LookupPrefix("http://xbrl.org/2008/filter/dimension")), namespaceManager);
            // Members is always a list. It is empty when no member children exist and otherwise
            // keeps document order.
            Members = new List<Member>();
            foreach (var m in memberELes)
            {
                Members.Add(new Member(m, namespaceManager));
            }
        }

        public string Id { get; private set; }

        public string Label { get; private set; }

        public string Title { get; private set; }

        public Dimension MyDimension { get; private set; }

        public List<Member> Members { get; set; }

    }
}
