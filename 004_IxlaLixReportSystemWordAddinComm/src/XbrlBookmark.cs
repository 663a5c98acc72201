/*
 * Holds a list of bookmarks, each with a name and a list of cases whose XML attributes become
 * conditions and whose text becomes a part name, and converts the list to and from XML.
 * XbrlBookmark parses the root's Bookmark children into XBookmark objects, which in turn build
 * Case objects. ToString walks the same tree back, with each level adding its own element to its
 * parent's.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using IxlaLix.ReportSystem.Common;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class XbrlBookmark
    {
        public static string SchemNamespace = "http://www.prilato.com/Bookmark";
        public static string Check_NSLocalName = "xmlns";
        public static string Root_XElement = "Bookmarks";

        private List<XBookmark> bookmarkList;
        public List<XBookmark> BookmarkList
        {
            get { return bookmarkList; }
            set { bookmarkList = value; }
        }

        public XbrlBookmark()
        {
            BookmarkList = new List<XBookmark>();
        }

        /// <summary>
        /// Only direct Bookmark children without a namespace are read. ToString writes them that
        /// way, under a root in SchemNamespace, so its output parses back here. Other children are
        /// ignored, and an empty root gives an empty list.
        /// </summary>
        public XbrlBookmark(string xml)
        {
            BookmarkList = new List<XBookmark>();
            foreach (var bmarkEle in XElement.Parse(xml).Elements(XBookmark.XNode_Bookmark))
            {
                var thisBookmark = new XBookmark(bmarkEle);
                BookmarkList.Add(thisBookmark);
            }
        }

        public override string ToString()
        {
            XElement root = ConstructRootElement();
            var thisDoc = new XDocument();
            thisDoc.Add(root);
            return thisDoc.ToString();
        }

        private XElement ConstructRootElement()
        {
            XNamespace xmlns = SchemNamespace;
            // The explicit xmlns attribute declares SchemNamespace as the default namespace, which
            // matches the root's own name.
            XElement root = new XElement(xmlns + Root_XElement, new XAttribute(Check_NSLocalName, xmlns.NamespaceName));
            foreach (XBookmark bmark in BookmarkList)
            {
                root.Add(bmark.ToXElement());
            }
            return root;
        }
    }

    public class XBookmark
    {
        public static string XNode_Bookmark = "Bookmark";
        public static string XAtt_Name = "Name";
        public static string XNode_Case = "Case";

        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private List<Case> caseList;
        public List<Case> CaseList
        {
            get { return caseList; }
            set { caseList = value; }
        }

        public XBookmark(XElement ele)
        {
            CaseList = new List<Case>();
            // Each Bookmark must carry a Name attribute, because Attribute returns null otherwise
            // and reading Value then throws.
            Name = ele.Attribute(XAtt_Name).Value;
            foreach (var caseEle in ele.Elements(XNode_Case))
            {
                var thisCase = new Case(caseEle);
                CaseList.Add(thisCase);
            }
        }

        public XElement ToXElement()
        {
            XElement root = new XElement(XNode_Bookmark);
            root.SetAttributeValue(XAtt_Name, Name);
            foreach (var _case in CaseList)
            {
                root.Add(_case.ToXElement());
            }
            return root;
        }
    }

    public class Case
    {
        public static string XNode_Case = "Case";

        private Dictionary<string, string> conditionList;
        public Dictionary<string, string> ConditionList
        {
            get { return conditionList; }
            set { conditionList = value; }
        }

        private string partName;
        public string PartName
        {
            get { return partName; }
            set { partName = value; }
        }

        public Case(XElement ele)
        {
            ConditionList = new Dictionary<string, string>();
            // Every attribute becomes a condition keyed by its full name, so a namespaced
            // attribute is keyed as {namespace}local and ToXElement turns that key back into the
            // same name. For <Case Period="Q1">PartA</Case> this gives ConditionList {Period: Q1}
            // and PartName "PartA".
            foreach (XAttribute att in ele.Attributes())
            {
                ConditionList.Add(att.Name.ToString(), att.Value.ToString());
            }
            // Value joins all descendant text, so any nested markup inside a Case is flattened
            // into one string.
            PartName = ele.Value.ToString();
        }

        public XElement ToXElement()
        {
            XElement ele = new XElement(XNode_Case);
            foreach (var item in ConditionList)
            {
                ele.SetAttributeValue(item.Key, item.Value);
            }
            ele.SetValue(PartName);
            return ele;
        }
    }
}
