/*
 * Converts one Case XML element to and from a map of condition attributes and a part name taken
 * from the element text. XBookmark builds a Case from each Case child it reads and calls
 * ToXElement when writing back.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class Case
    {
        public static string XNode_Case = "Case";
        private Dictionary<string, string> conditionList;
        private string partName;

        public Dictionary<string, string> ConditionList
        {
            get { return conditionList; }
            set { conditionList = value; }
        }

        public string PartName
        {
            get { return partName; }
            set { partName = value; }
        }

        /// <summary>
        /// Each attribute becomes one entry keyed by its full name; e.g. &lt;Case
        /// Type="A"&gt;Body&lt;/Case&gt; gives {Type: A} and PartName "Body".
        /// </summary>
        public Case(XElement ele)
        {
            ConditionList = new Dictionary<string, string>();
            foreach (XAttribute att in ele.Attributes())
            {
                ConditionList.Add(att.Name.ToString(), att.Value.ToString());
            }
            // Value joins the text of all descendants, so nested child elements are flattened into
            // one string.
            PartName = ele.Value.ToString();
        }

        public XElement ToXElement()
        {
            XElement ele = new XElement(XNode_Case);
            foreach (KeyValuePair<string, string> item in ConditionList)
            {
                ele.SetAttributeValue(item.Key, item.Value);
            }
            ele.SetValue(PartName);
            return ele;
        }

    }
}
