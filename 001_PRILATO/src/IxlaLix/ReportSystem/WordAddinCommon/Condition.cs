/*
 * Holds one element/value pair and renders it as a Condition XML element with Element and Value
 * attributes; Existence keeps one and embeds it as a child when its Element is non-empty.
 */
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class Condition
    {
        public static string XElement = "Condition";
        public static string ElementAtt = "Element";
        public static string ValueAtt = "Value";

        private string thisElement;
        private string thisValue;

        public Condition(string element = "", string value = "")
        {
            thisElement = element;
            thisValue = value;
        }

        public string Element
        {
            get { return thisElement; }
            set { thisElement = value; }
        }

        public string Value
        {
            get { return thisValue; }
            set { thisValue = value; }
        }

        public override string ToString()
        {
            XElement thisElem = ToXElemnt();
            return thisElem.ToString();
        }

        /// <summary>
        /// Both attributes are written, so the default empty strings give Element="" and Value="";
        /// a null value instead leaves that attribute out.
        /// </summary>
        public XElement ToXElemnt()
        {
            XElement thisElem = new XElement(XElement);
            thisElem.SetAttributeValue(ElementAtt, thisElement);
            thisElem.SetAttributeValue(ValueAtt, thisValue);
            return thisElem;
        }
    }
}
