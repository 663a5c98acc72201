/*
 * Holds the list of bookmark rules and converts it to and from XML whose root lives in
 * SchemNamespace. The string constructor reads Bookmark children into XBookmark objects, and
 * ToString writes them back through ConstructRootElement.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class XbrlBookmark
    {
        public static string SchemNamespace = "http://IxlaLix.ReportSystem.WordAddin.XbrlBookmark";
        public static string Check_NSLocalName = "XbrlBookmark";
        public static string Root_XElement = "Root";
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

        public XbrlBookmark(string xml)
        {
            BookmarkList = new List<XBookmark>();
            XElement xDoc = XElement.Parse(xml);
            // The root's name is not checked; only direct Bookmark children in no namespace are
            // read.
            foreach (var element in xDoc.Elements(XBookmark.XNode_Bookmark))
            {
                XBookmark newBookmark = new XBookmark(element);
                BookmarkList.Add(newBookmark);
            }
        }

        public override string ToString()
        {
            XElement xDoc = ConstructRootElement();
            XDocument xeWriter = new XDocument();
            xeWriter.Add(xDoc);
            return xeWriter.ToString();
        }

        private XElement ConstructRootElement()
        {
            XNamespace ns = SchemNamespace;
            // The namespace is declared with a prefix rather than as the default, so Bookmark
            // children added below stay in no namespace and the string constructor finds them by
            // plain name on the next load.
            XElement xe = new XElement(ns + Root_XElement,
                new XAttribute(XNamespace.Xmlns + Check_NSLocalName, ns.NamespaceName));
            foreach (XBookmark item in BookmarkList)
            {
                xe.Add(item.ToXElement());
            }
            return xe;
        }
    }
}
