using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// Links a fact variable to one filter; only variable-filter arcs with both endpoints are
    /// accepted.
    /// </summary>
    public class VariableFilterArc : XlinkNode
    {
        internal VariableFilterArc(XElement variableArcElement)
            : base(variableArcElement)
        {
            Order = XbrlUtilities.GetDecimalAttributeValue(variableArcElement, "order");
            // Cover and Complement are never assigned here, so they always stay null and neither
            // affects which filters are loaded.
            CheckAttributes();
        }

        private void CheckAttributes()
        {
            if (Type != XlinkType.Arc)
            {
                throw new XbrlException("Invalid VariableFilterArc@type");
            }
            // An arc with any other role throws, which aborts loading of the whole assertion.
            if (ArcRole != "http://xbrl.org/arcrole/2008/variable-filter")
            {
                throw new XbrlException("Invalid VariableFilterArc@arcrole");
            }

            if (string.IsNullOrEmpty(To) || string.IsNullOrEmpty(From))
            {
                throw new XbrlException("Invalid VariableFilterArc@to OR Invalid VariableFilterArc@from");
            }
        }

        public decimal? Order { get; private set; }

        /// <summary>
        /// Setting cover="true" changes the aspects that are covered by a filter. An aspect that is covered may be included in the constraint set. Cover filters, such as aspectCover, change the aspect model by removing aspects from the set of non-covered aspects in the formula’s aspect model. Note that setting cover="true" for an aspectCover filter results in it canceling out the evaluation of an earlier filter with cover="false".
        /// </summary>
        public bool? Cover { get; private set; }

        /// <summary>
        /// Setting complement="true" changes a filter so that it matches disagreeing instead of agreeing facts. For example, a concept name complement filter which has an input variable artifact that results in a value set including just monetary items results in a formula that matches just non-monetary items.
        /// </summary>
        public bool? Complement { get; private set; }
    }
}
