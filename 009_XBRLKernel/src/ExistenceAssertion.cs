/*
 * Marks an existence assertion. All loading of attributes, variables, filters and messages is
 * inherited unchanged from AssertionBase.
 */
using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    public class ExistenceAssertion : AssertionBase
    {
        public ExistenceAssertion(XElement element, XmlNamespaceManager namespaceManager)
            : base(element, namespaceManager)
        {
        }
    }
}
