/*
 * Wraps a variable-set arc that links an assertion to a fact variable under a name. It reads the
 * arc's order and name, then validates it.
 */
using System.Xml.Linq;

namespace XBRLKernel
{
    //<variable:variableArc xlink:type="arc" xlink:arcrole="http://xbrl.org/arcrole/2008/variable-set" xlink:from="AssertionsTableA1000" xlink:to="wp" name="wp" order="6" />
    public class VariableArc : XlinkNode
    {
        internal VariableArc(XElement variableArcElement)
            : base(variableArcElement)
        {
            // AssertionBase sorts its variable arcs by this value.
            Order = XbrlUtilities.GetDecimalAttributeValue(variableArcElement, "order");
            Name = XbrlUtilities.GetAttributeValue(variableArcElement, "name");
            // Throws XbrlException unless the type is arc, the arcrole is exactly variable-set,
            // and both ends are non-empty. The checks run in that order, so the first failure
            // decides the message.
            CheckAttributes();
        }

        private void CheckAttributes()
        {
            if (Type != XlinkType.Arc)
            {
                throw new XbrlException("Invalid VariableArc@type");
            }
            if (ArcRole != "http://xbrl.org/arcrole/2008/variable-set")
            {
                throw new XbrlException("Invalid VariableArc@arcrole");
            }

            if (string.IsNullOrEmpty(To) || string.IsNullOrEmpty(From))
            {
                throw new XbrlException("Invalid VariableArc@to OR Invalid VariableArc@from");
            }
        }

        public decimal? Order { get; private set; }

        /// <summary>
        /// The variable name used by {$name} message placeholders and by GetVarByName.
        /// </summary>
        public string Name { get; private set; }
    }
}
