/*
 * Marks a value assertion. All loading of attributes, variables, filters and messages is inherited
 * unchanged from AssertionBase.
 */
using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    public class ValueAssertion : AssertionBase
    {
        public ValueAssertion(XElement element, XmlNamespaceManager namespaceManager)
            :base(element, namespaceManager)
        {
        }
    }
}
