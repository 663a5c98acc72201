/*
 * Wraps one generic arc leaving an assertion and validates it as soon as it is built. The optional
 * numeric order is parsed first. CheckAttributes then requires an arc type, one of three allowed
 * arcroles and non-empty to and from values. AssertionBase creates one of these for each generic
 * arc whose from matches its label, then pairs it with messages and preconditions through the
 * arc's to label.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace XBRLKernel
{
    //Ex. 
    //<generic:arc xlink:type="arc" xlink:arcrole="http://xbrl.org/arcrole/2008/variable-set-precondition" xlink:from="same-amount" xlink:to="same-amount-notnil" xbrldt:closed="false" />,
    //<generic:arc xlink:type="arc" xlink:arcrole="http://xbrl.org/arcrole/2010/assertion-satisfied-message" xlink:from="same-amount" xlink:to="same-amount-got-message" />,
    //<generic:arc xlink:type="arc" xlink:arcrole="http://xbrl.org/arcrole/2010/assertion-unsatisfied-message" xlink:from="same-amount" xlink:to="same-amount-got-message" />
    //<arc xlink:type="arc" xlink:arcrole="http://xbrl.org/arcrole/2010/assertion-satisfied-message" xlink:from="%%A0000%%_A" xlink:to="%%A0000%%_GM.4" order="1"/>
    public class Arc : XlinkNode
    {
        /// <summary>
        /// Only these three arcroles pass CheckAttributes; an arc with any other role makes
        /// construction throw.
        /// </summary>
        private static string[] roles = {"http://xbrl.org/arcrole/2010/assertion-unsatisfied-message"
                                     , "http://xbrl.org/arcrole/2010/assertion-satisfied-message"
                                     , "http://xbrl.org/arcrole/2008/variable-set-precondition"};

        internal Arc(XElement variableArcElement)
            : base(variableArcElement)
        {
            var strOrder = XbrlUtilities.GetAttributeValue(variableArcElement, "order");

            decimal d;
            // A missing, empty or non-numeric order leaves Order null instead of failing; for
            // example "1" gives 1 and "abc" gives null.
            if (!string.IsNullOrEmpty(strOrder) && decimal.TryParse(strOrder, out d))
            {
                this.Order = d;
            }

            // Runs last, after the base constructor and order parsing. Any failed check throws
            // XbrlException, so no half-valid Arc is ever returned.
            CheckAttributes();
        }

        private void CheckAttributes()
        {
            if (Type != XlinkType.Arc)
            {
                throw new XbrlException("Invalid Arc@type");
            }

            if (!roles.Contains(this.ArcRole))
            {
                throw new XbrlException("Invalid Arc@arcrole");
            }
            if (string.IsNullOrEmpty(this.To) || string.IsNullOrEmpty(this.From))
            {
                throw new XbrlException("Invalid Arc@to OR Invalid Arc@from");
            }
        }

        public decimal? Order { get; private set; }

        /// <summary>
        /// True only for the satisfied-message role; unsatisfied-message and precondition arcs both
        /// give false.
        /// </summary>
        public bool Satisfied
        {
            get
            {
                return ArcRole == "http://xbrl.org/arcrole/2010/assertion-satisfied-message";
            }
        }
    }
}
