using System.Xml.Linq;
using System.Xml.XPath;

namespace XBRLKernel
{
    /// <summary>
    /// Filter properties are filled in by AssertionBase after construction and stay null when no
    /// such filter is linked.
    /// </summary>
    public class FactVariable : XlinkNode
    {
        public FactVariable(XElement element)
            : base(element)
        {
            Id = XbrlUtilities.GetAttributeValue(element, "id");

            // Null when the attribute is absent, kept apart from an explicit false.
            BindAsSequence = XbrlUtilities.GetBooleanAttributeValue(element, "bindAsSequence");

            FallbackValue = XbrlUtilities.GetAttributeValue(element, "fallbackValue");
        }

        public string Id { get; private set; }

        public bool? BindAsSequence { get; private set; }

        public string FallbackValue { get; private set; }

        public AspectCover AspectCover { get; internal set; }

        /// <summary>
        /// A concept name filter (ConceptName) is a filter that constrains an occurrence of a fact by its qualified name. A concept name filter has exactly one child element that is a qname element, as illustrated in the following:
        /// <concept xmlns="http://xbrl.org/2008/filter/concept">
        ///  <qnameexpression="$fbvar">
        /// </concept>
        /// </summary>
        public ConceptName ConceptName { get; internal set; }

        /// <summary>
        /// 3.2.8 Explicit Dimension Filter (p-xbrldfe implementation advice, release 4 versions of default and union.rnc)
        /// </summary>
        public ExplicitDimension ExplicitDimension { get; internal set; }


        public InstantDuration InstantDuration { get; internal set; }


        /// <summary>
        /// True only when a scenario filter is linked; its content is never stored.
        /// </summary>
        public bool Scenario { get; internal set; }

        public General General { get; internal set; }
    }
}
