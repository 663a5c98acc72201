/*
 * Describes one Existence rule: an element name with optional Context and Regex strings and a
 * nested Condition, serialized to a single Existence XML element. The constructor seeds an empty
 * Condition, so HasCondition starts false and ToXElement omits the child until a condition's
 * Element is set.
 */
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class Existence
    {
        public static string XElement = "Existence";
        public static string ElementAtt = "Element";
        public static string ContextAtt = "Context";
        public static string RegexAtt = "Regex";

        private string thisElement;
        private string thisContext;
        private string thisRegex;
        private Condition thisCondition;

        public string Element
        {
            get { return thisElement; }
            set { thisElement = value; }
        }

        public string Context
        {
            get { return thisContext; }
            set { thisContext = value; }
        }

        public string Regex
        {
            get { return thisRegex; }
            set { thisRegex = value; }
        }

        public Condition Condition
        {
            get { return thisCondition; }
            set { thisCondition = value; }
        }

        public Existence(string element = "")
        {
            thisElement = element;
            thisCondition = new Condition("", "");
        }

        /// <summary>
        /// Only an Element equal to the empty string counts as no condition; the condition's Value
        /// is not consulted.
        /// </summary>
        public bool HasCondition()
        {
            if (thisCondition.Element == "")
                return false;

            return true;
        }

        public override string ToString()
        {
            XElement thisElem = ToXElement();
            return thisElem.ToString();
        }

        public XElement ToXElement()
        {
            XElement thisElem = new XElement(XElement);
            thisElem.SetAttributeValue(ElementAtt, thisElement);

            // Context and Regex are left out when null or empty, whereas Element is written even
            // as an empty string; e.g. Element "X" with Regex \d+ gives <Existence Element="X"
            // Regex="\d+" />.
            if (!string.IsNullOrEmpty(thisContext))
                thisElem.SetAttributeValue(ContextAtt, thisContext);
            if (!string.IsNullOrEmpty(thisRegex))
                thisElem.SetAttributeValue(RegexAtt, thisRegex);
            if (HasCondition())
            {
                XElement condition = thisCondition.ToXElemnt();
                thisElem.Add(condition);
            }

            return thisElem;
        }


    }
}
