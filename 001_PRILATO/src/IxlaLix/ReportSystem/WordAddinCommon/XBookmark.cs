/*
 * Maps a Bookmark XML element, with a Name attribute and Case children, to a named list of Case
 * objects and back; XbrlBookmark builds one per Bookmark element it reads and calls ToXElement
 * when saving.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class XBookmark
    {
        public static string XNode_Bookmark = "Bookmark";
        public static string XAtt_Name = "Name";
        public static string XNode_Case = "Case";
        private string name;
        private List<Case> caseList;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public List<Case> CaseList
        {
            get { return caseList; }
            set { caseList = value; }
        }

        public XBookmark(XElement ele)
        {
            CaseList = new List<Case>();
            // Name is required: a missing attribute makes Attribute return null and this line
            // throw.
            Name = ele.Attribute(XAtt_Name).Value;
            // Only direct children named Case are read, in document order; any other child is
            // dropped on write-back.
            foreach (var ele1 in ele.Elements(XNode_Case))
            {
                Case newCase = new Case(ele1);
                CaseList.Add(newCase);
            }
        }

        public XElement ToXElement()
        {
            XElement ele = new XElement(XNode_Bookmark);
            ele.SetAttributeValue(XAtt_Name, Name);
            foreach (Case item in CaseList)
            {
                ele.Add(item.ToXElement());
            }
            return ele;
        }
        
    }
}
