/*
 * Wraps one string as the text content of an Expression XML element; ToString returns that
 * element's XML text, with XElement escaping characters such as < and & on output.
 */
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class Expression
    {
        public static string XElement = "Expression";

        private string thisElement;

        public string Element
        {
            get { return thisElement; }
            set { thisElement = value; }
        }

        public Expression(string element = "")
        {
            thisElement = element;
        }

        public override string ToString()
        {
            XElement thisElem = ToXElement();
            return thisElem.ToString();
        }

        public XElement ToXElement()
        {
            XElement thisElem = new XElement(XElement);
            thisElem.Value = thisElement;
            return thisElem;
        }
    }
}
