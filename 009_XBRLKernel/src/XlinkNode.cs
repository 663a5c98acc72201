using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// Base of every XLink element read from a linkbase or instance: extended links, locators,
    /// resources and arcs. It keeps the xlink attributes as written; a missing attribute reads as an
    /// empty string.
    /// </summary>
    public class XlinkNode
    {
        protected XlinkNode(XElement element)
        {
            TypeAttributeValue = XbrlUtilities.GetXlinkAttributeValue(element, "type");
            Type = ParseType(TypeAttributeValue);
            Href = XbrlUtilities.GetXlinkAttributeValue(element, "href");
            Role = XbrlUtilities.GetXlinkAttributeValue(element, "role");
            ArcRole = XbrlUtilities.GetXlinkAttributeValue(element, "arcrole");
            Title = XbrlUtilities.GetXlinkAttributeValue(element, "title");
            Label = XbrlUtilities.GetXlinkAttributeValue(element, "label");
            From = XbrlUtilities.GetXlinkAttributeValue(element, "from");
            To = XbrlUtilities.GetXlinkAttributeValue(element, "to");
        }

        private static XlinkType ParseType(string type)
        {
            switch (type)
            {
                case "simple": return XlinkType.Simple;
                case "extended": return XlinkType.Extended;
                case "locator": return XlinkType.Locator;
                case "arc": return XlinkType.Arc;
                case "resource": return XlinkType.Resource;
                case "title": return XlinkType.Title;
                case "none": return XlinkType.None;
            }
            return XlinkType.Unknown;
        }

        /// <summary>
        /// The xlink:type attribute as an enum; an absent or unknown value gives Unknown.
        /// </summary>
        public XlinkType Type { get; private set; }

        /// <summary>
        /// The xlink:type attribute text, written back unchanged.
        /// </summary>
        public string TypeAttributeValue { get; private set; }

        public string Href { get; private set; }

        public string Role { get; private set; }

        public string ArcRole { get; private set; }

        public string Title { get; private set; }

        public string Label { get; private set; }

        public string From { get; private set; }

        public string To { get; private set; }

        /// <summary>
        /// The values of xlink:type.
        /// </summary>
        public enum XlinkType
        {
            Unknown,
            Simple,
            Extended,
            Locator,
            Arc,
            Resource,
            Title,
            None
        }
    }

    /// <summary>
    /// A link:loc element. Its href points at a schema element as "document#id".
    /// </summary>
    public class Locator : XlinkNode
    {
        public Locator(XElement locatorElement)
            : base(locatorElement)
        {
            int hash = Href.IndexOf('#');
            HrefDocumentUri = hash < 0 ? Href : Href.Substring(0, hash);
            HrefResourceId = hash < 0 ? string.Empty : Href.Substring(hash + 1);
        }

        /// <summary>
        /// The part of href before '#', the schema document.
        /// </summary>
        public string HrefDocumentUri { get; private set; }

        /// <summary>
        /// The part of href after '#', the id of the element located.
        /// </summary>
        public string HrefResourceId { get; private set; }
    }

    /// <summary>
    /// A link:roleType declared in a schema.
    /// </summary>
    public class RoleType
    {
        public RoleType(XElement roleTypeElement)
        {
            Id = XbrlUtilities.GetAttributeValue(roleTypeElement, "id");
            RoleURI = XbrlUtilities.GetAttributeValue(roleTypeElement, "roleURI");
            Definition = XbrlUtilities.GetDecedantLinkElementValue(roleTypeElement, "definition");
        }

        public string Id { get; private set; }

        public string RoleURI { get; private set; }

        public string Definition { get; private set; }
    }
}
