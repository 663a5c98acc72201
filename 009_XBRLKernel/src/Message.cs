/*
 * Wraps a message resource, keeping its id, xml:lang and text; AssertionBase matches it to arcs
 * through its label.
 */
using System.Xml.Linq;

namespace XBRLKernel
{
    public class Message : XlinkNode
    {
        public Message(XElement element)
            : base(element)
        {
            Id = XbrlUtilities.GetAttributeValue(element, "id");
            Lang = XbrlUtilities.GetPrefixAttributeValue(element, "http://www.w3.org/XML/1998/namespace", "lang");
            // element.Value joins all descendant text, so inline child tags are lost while their
            // text is kept.
            Value = element.Value;
        }

        public string Id { get; private set; }

        public string Lang { get; private set; }

        public string Value { get; private set; }
    }
}
