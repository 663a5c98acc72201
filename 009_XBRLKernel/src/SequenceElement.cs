using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// Contains information about a child element in an entry of an XBRL
    /// root element's "sequence" property.
    /// </summary>
    public class SequenceElement
    {
        /// <summary>
        /// The qualified name of the child element
        /// </summary>
        public XmlQualifiedName Ref { get; set; }

        /// <summary>
        /// The maximum number of times this element can appear in the XBRL
        /// instance document.
        /// </summary>
        /// <remarks>
        /// Null if unconstrained/unbounded
        /// </remarks>
        public int? MaxOccurs { get; set; }

        /// <summary>
        /// The minimum number of times this element must appear in the XBRL
        /// instance document.
        /// </summary>
        /// <remarks>
        /// Null if unspecified
        /// </remarks>
        public int? MinOccurs { get; set; }

        /// <summary>
        /// Parses a 'sequence' element into a SequenceElement instance.
        /// </summary>
        /// <param name="seqEle">The 'sequence' element</param>
        /// <param name="namespaceManager">A wrapper around the mapping of
        /// prefixes to namespaces</param>
        /// <returns>The parsed SequenceElement</returns>
        public static SequenceElement Parse(
            XElement seqEle,
            XmlNamespaceManager namespaceManager)
        {
            // A missing attribute gives an empty or null value here, and each field below is then
            // left unset rather than failing the parse.
            string refValue = XbrlUtilities.GetAttributeValue(seqEle, "ref");
            string maxOccursValue = XbrlUtilities.GetAttributeValue(seqEle, "maxOccurs");
            string minOccursValue = XbrlUtilities.GetAttributeValue(seqEle, "minOccurs");

            // Split the "ref" attribute of the "sequence" element into the
            // first part of the QName (the element prefix), and the second
            // part, its the element name.
            SequenceElement seqEleInfo = new SequenceElement();
            if (!string.IsNullOrEmpty(refValue))
            {
                // Only a single colon counts as prefix:name; a value with more than one colon
                // falls through to the unqualified branch as a whole.
                var parts = refValue.Split(':');
                if (parts.Length == 2)
                {
                    // If the prefix is not declared, LookupNamespace gives null, so the name ends
                    // up with no namespace rather than raising an error.
                    seqEleInfo.Ref = new XmlQualifiedName(
                        parts[1],
                        namespaceManager.LookupNamespace(parts[0]));
                }
                else
                {
                    seqEleInfo.Ref = new XmlQualifiedName(refValue);
                }
            }

            // If the 'maxOccurs' attribute exists in this sequence element, put its
            // value in the SequenceElement object we are populating. If this
            // attribute does not exist, the MaxOccurs property of
            // SequenceElement stays null.
            int maxOccurs;
            // A value that is not an integer, such as "unbounded", fails TryParse and leaves
            // MaxOccurs null, the same as an absent attribute.
            if (!string.IsNullOrEmpty(maxOccursValue) &&
                int.TryParse(maxOccursValue, out maxOccurs))
            {
                seqEleInfo.MaxOccurs = maxOccurs;
            }

            // If the 'minOccurs' attribute exists in this sequence element, put its
            // value in the SequenceElement object we are populating. If this
            // attribute does not exist, the MinOccurs property of
            // SequenceElement stays null.
            int minOccurs;
            // A value that does not parse is ignored the same way, so MinOccurs stays null instead
            // of failing the parse.
            if (!string.IsNullOrEmpty(minOccursValue) &&
                int.TryParse(minOccursValue, out minOccurs))
            {
                seqEleInfo.MinOccurs = minOccurs;
            }

            return seqEleInfo;
        }
    }
}
