using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// An xs:element declaration of a taxonomy schema: a concept that items or tuples instantiate.
    /// </summary>
    public class Element
    {
        private const string XbrliNamespace = "http://www.xbrl.org/2003/instance";
        private const string XbrldtNamespace = "http://xbrl.org/2005/xbrldt";

        public Element(XElement element, XmlNamespaceManager namespaceManager, XbrlSchema schema)
        {
            Id = XbrlUtilities.GetAttributeValue(element, "id");
            Name = XbrlUtilities.GetAttributeValue(element, "name");
            QName = new XmlQualifiedName(Name, schema.TargetNamespace);
            // An element without a type attribute (e.g. a tuple with an anonymous type) gets an
            // empty type name, so type checks by name simply do not match.
            TypeName = XbrlUtilities.ParseQName(XbrlUtilities.GetAttributeValue(element, "type"), namespaceManager) ?? XmlQualifiedName.Empty;
            Abstract = XbrlUtilities.GetBooleanAttributeValue(element, "abstract") == true;

            switch (XbrlUtilities.GetPrefixAttributeValue(element, XbrliNamespace, "periodType"))
            {
                case "instant": PeriodType = Enums.ElementPeriodType.Instant; break;
                case "duration": PeriodType = Enums.ElementPeriodType.Duration; break;
                default: PeriodType = Enums.ElementPeriodType.Unkown; break;
            }

            var group = XbrlUtilities.ParseQName(XbrlUtilities.GetAttributeValue(element, "substitutionGroup"), namespaceManager);
            if (group != null && group.Namespace == XbrliNamespace && group.Name == "item")
            {
                SubstitutionGroup = Enums.ElementSubstitutionGroup.Item;
            }
            else if (group != null && group.Namespace == XbrliNamespace && group.Name == "tuple")
            {
                SubstitutionGroup = Enums.ElementSubstitutionGroup.Tuple;
            }
            else if (group != null && group.Namespace == XbrldtNamespace && group.Name == "dimensionItem")
            {
                SubstitutionGroup = Enums.ElementSubstitutionGroup.DimensionItem;
            }
            else if (group != null && group.Namespace == XbrldtNamespace && group.Name == "hypercubeItem")
            {
                SubstitutionGroup = Enums.ElementSubstitutionGroup.HypercubeItem;
            }

            // A tuple lists its children in the sequence of its (anonymous) complex type.
            var sequence = element.Descendants((XNamespace)"http://www.w3.org/2001/XMLSchema" + "sequence").FirstOrDefault();
            if (sequence != null)
            {
                Sequence = Sequence.Parse(sequence, namespaceManager);
            }
        }

        public string Id { get; private set; }

        /// <summary>
        /// The local name of the element.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The name in the schema's target namespace.
        /// </summary>
        public XmlQualifiedName QName { get; private set; }

        /// <summary>
        /// The qualified name of the type, e.g. xbrli:monetaryItemType.
        /// </summary>
        public XmlQualifiedName TypeName { get; private set; }

        public bool Abstract { get; private set; }

        public Enums.ElementPeriodType PeriodType { get; private set; }

        public Enums.ElementSubstitutionGroup SubstitutionGroup { get; private set; }

        /// <summary>
        /// The child sequence of a tuple; null for elements without one.
        /// </summary>
        public Sequence Sequence { get; private set; }
    }
}
