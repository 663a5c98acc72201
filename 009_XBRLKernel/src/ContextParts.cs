using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// The period of a context: an instant, a duration (start and end date) or forever.
    /// </summary>
    public class Period
    {
        /// <summary>
        /// Creates a period. An instant takes its date from start (or from end when start is null);
        /// a duration takes both dates; forever takes none.
        /// </summary>
        public Period(Enums.ContextPeriodType type, System.DateTime? start, System.DateTime? end)
        {
            Type = type;
            if (type == Enums.ContextPeriodType.Instant)
            {
                InstantDate = (start ?? end) ?? default(System.DateTime);
            }
            else if (type == Enums.ContextPeriodType.Duration)
            {
                StartDate = start ?? default(System.DateTime);
                EndDate = end ?? default(System.DateTime);
            }
        }

        /// <summary>
        /// Reads a period element by the local names of its children.
        /// </summary>
        public Period(XElement periodElement, XmlNamespaceManager namespaceManager)
        {
            foreach (XElement element in periodElement.Elements())
            {
                switch (element.Name.LocalName)
                {
                    case "instant":
                        Type = Enums.ContextPeriodType.Instant;
                        InstantDate = ParseDate(element.Value);
                        break;
                    case "startDate":
                        Type = Enums.ContextPeriodType.Duration;
                        StartDate = ParseDate(element.Value);
                        break;
                    case "endDate":
                        Type = Enums.ContextPeriodType.Duration;
                        EndDate = ParseDate(element.Value);
                        break;
                    case "forever":
                        Type = Enums.ContextPeriodType.Forever;
                        break;
                }
            }
        }

        private static System.DateTime ParseDate(string text)
        {
            return XmlConvert.ToDateTime(text.Trim(), XmlDateTimeSerializationMode.Unspecified);
        }

        /// <summary>
        /// Periods are equal when type and the dates that type uses are equal. Two nulls are equal,
        /// one null is not.
        /// </summary>
        public static bool StructureEquals(Period value1, Period value2)
        {
            if (object.ReferenceEquals(value1, value2))
            {
                return true;
            }
            if (value1 == null || value2 == null || value1.Type != value2.Type)
            {
                return false;
            }
            switch (value1.Type)
            {
                case Enums.ContextPeriodType.Instant:
                    return value1.InstantDate == value2.InstantDate;
                case Enums.ContextPeriodType.Duration:
                    return value1.StartDate == value2.StartDate && value1.EndDate == value2.EndDate;
                default:
                    return true;
            }
        }

        public Enums.ContextPeriodType Type { get; private set; }

        public System.DateTime InstantDate { get; private set; }

        public System.DateTime StartDate { get; private set; }

        public System.DateTime EndDate { get; private set; }
    }

    /// <summary>
    /// The segment of a context's entity, kept as XML.
    /// </summary>
    public class Segment
    {
        private readonly XElement element;

        public Segment(XElement segmentElement, XmlNamespaceManager namespaceManager, XbrlInstance xbrlInstance)
        {
            element = ForComparison(segmentElement);
            Xml = ToStandaloneXml(segmentElement);
        }

        /// <summary>
        /// The element as XML text that declares every namespace in scope where it was read, so
        /// prefixed QName values inside (e.g. dimension members) still resolve once written
        /// elsewhere.
        /// </summary>
        internal static string ToStandaloneXml(XElement element)
        {
            var copy = new XElement(element);
            foreach (var declaration in element.Ancestors().SelectMany(a => a.Attributes()).Where(a => a.IsNamespaceDeclaration))
            {
                if (copy.Attribute(declaration.Name) == null)
                {
                    copy.SetAttributeValue(declaration.Name, declaration.Value);
                }
            }
            return copy.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// A copy for comparing content: names, attributes and text, without namespace
        /// declarations and layout whitespace.
        /// </summary>
        internal static XElement ForComparison(XElement element)
        {
            var copy = new XElement(element);
            copy.DescendantsAndSelf().Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
            copy.DescendantNodes().OfType<XText>().Where(t => string.IsNullOrWhiteSpace(t.Value)).Remove();
            return copy;
        }

        /// <summary>
        /// The segment element as XML text, written back into the entity as is.
        /// </summary>
        public string Xml { get; private set; }

        /// <summary>
        /// Segments are equal when their elements, attributes and text are equal. Two nulls are
        /// equal, one null is not.
        /// </summary>
        public static bool StructureEquals(Segment value1, Segment value2)
        {
            if (object.ReferenceEquals(value1, value2))
            {
                return true;
            }
            return value1 != null && value2 != null && XNode.DeepEquals(value1.element, value2.element);
        }
    }

    /// <summary>
    /// The scenario of a context, kept as XML, with its explicit dimension members.
    /// </summary>
    public class Scenario
    {
        private readonly XElement element;

        public Scenario(XElement scenarioElement, XmlNamespaceManager namespaceManager, XbrlInstance xbrlInstance)
        {
            element = Segment.ForComparison(scenarioElement);
            Xml = Segment.ToStandaloneXml(scenarioElement);
            ExplicitMembers = scenarioElement.Elements()
                .Where(e => e.Name.LocalName == "explicitMember")
                .Select(e => new ExplicitMember(e, namespaceManager))
                .ToList();
        }

        /// <summary>
        /// The scenario element as XML text, written back into the context as is.
        /// </summary>
        public string Xml { get; private set; }

        public List<ExplicitMember> ExplicitMembers { get; private set; }

        /// <summary>
        /// Scenarios are equal when their elements, attributes and text are equal. Two nulls are
        /// equal, one null is not.
        /// </summary>
        public static bool StructureEquals(Scenario value1, Scenario value2)
        {
            if (object.ReferenceEquals(value1, value2))
            {
                return true;
            }
            return value1 != null && value2 != null && XNode.DeepEquals(value1.element, value2.element);
        }
    }
}
