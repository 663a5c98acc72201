/*
 * Reads a template definition from XML into bookmarks, each holding cases that pair attribute
 * conditions with a part name, and writes each bookmark back out. The ExtDocParts constructor
 * picks Bookmark children, XBookmark picks Case children, and Case turns every attribute into a
 * condition entry and its text into PartName. Writing happens only per bookmark through
 * XBookmark.ToXElement, which rebuilds the Case elements in list order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// 自定义模板
    /// </summary>
    class ExtDocParts
    {
        public ExtDocParts()
        {
            BookmarkList = new List<XBookmark>();
        }

        public ExtDocParts(XElement ele)
        {
            BookmarkList = new List<XBookmark>();
            // Only direct children are scanned, matched by local name, so a Bookmark in any
            // namespace is accepted and other elements are skipped.
            foreach (var item in ele.Elements())
            {
                if (item.Name.LocalName == XBookmark.XNode_Bookmark)
                {
                    XBookmark bk = new XBookmark(item);
                    BookmarkList.Add(bk);
                }
            }
        }

        #region property
        /// <summary>
        /// 循环 列表
        /// </summary>
        public List<XBookmark> BookmarkList { get; set; }
        #endregion

        public class XBookmark
        {
            #region Static
            /// <summary>
            /// Node
            /// </summary>
            public static string XNode_Bookmark = "Bookmark";
            /// <summary>
            /// 属性
            /// </summary>
            public static string XAtt_Name = "name";
            /// <summary>
            /// Case Node
            /// </summary>
            public static string XNode_Case = "Case";
            #endregion

            #region Construteur

            /// <summary>
            /// 根据模板 XML 创建 XBookmark 实例
            /// </summary>
            /// <param name="ele"></param>
            public XBookmark(XElement ele)
            {
                CaseList = new List<Case>();
                // Attribute returns null when name is missing, so the element must carry a name
                // attribute or this line throws NullReferenceException.
                Name = ele.Attribute(XAtt_Name).Value;

                foreach (var item in ele.Elements())
                {
                    // Matched against XBookmark.XNode_Case while Case.ToXElement writes
                    // Case.XNode_Case; the two must stay equal for a written bookmark to read back
                    // with its cases.
                    if (item.Name.LocalName == XNode_Case)
                    {
                        Case cs = new Case(item);
                        CaseList.Add(cs);
                    }
                }
            }
            #endregion

            #region Method

            /// <summary>
            /// 转换为 XElement
            /// </summary>
            /// <returns></returns>
            public XElement ToXElement()
            {
                XElement ele = new XElement(XNode_Bookmark);
                ele.SetAttributeValue(XAtt_Name, Name);
                foreach (var item in CaseList)
                {
                    ele.Add(item.ToXElement());
                }
                return ele;
            }

            /// <summary>
            /// 转换为 XmlNode
            /// </summary>
            /// <returns></returns>
            public XmlNode ToXmlNode()
            {
                XElement e = ToXElement();
                XmlDocument xmldoc = new XmlDocument();
                // FirstChild is the Bookmark element itself, since XElement.ToString writes no
                // declaration, and the node is owned by this new document.
                xmldoc.LoadXml(e.ToString());
                return xmldoc.FirstChild;
            }
            #endregion

            #region Property
            /// <summary>
            /// Name 属性
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// 判断条件 列表
            /// </summary>
            public List<Case> CaseList { get; set; }

            #endregion
        }

        public class Case
        {
            #region Static
            /// <summary>
            /// Node 
            /// </summary>
            public static string XNode_Case = "Case";
            #endregion

            #region Construteur
            public Case(XElement ele)
            {
                ConditionList = new Dictionary<string, string>();
                foreach (var item in ele.Attributes())
                {
                    // Keys come from XName.ToString, so a namespaced attribute becomes
                    // "{namespace}local" and namespace declarations are included as entries; XML
                    // forbids duplicate attributes, so Add meets no repeated key.
                    ConditionList.Add(item.Name.ToString(), item.Value.ToString());
                }
                // Value concatenates the text of all descendants, so nested markup inside a Case
                // is flattened into one part name.
                PartName = ele.Value.ToString();
            }
            #endregion

            #region Method
            /// <summary>
            /// 转换为 XElement
            /// </summary>
            /// <returns></returns>
            public XElement ToXElement()
            {
                XElement result = new XElement(XNode_Case);
                foreach (var item in ConditionList)
                {
                    // String keys convert back to XName, so a "{namespace}local" key restores the
                    // same qualified attribute.
                    result.SetAttributeValue(item.Key, item.Value);
                }
                // SetValue throws on null, so PartName must be set; when built from XML it is at
                // least an empty string.
                result.SetValue(PartName);
                return result;
            }

            #endregion
            #region Property
            /// <summary>
            /// 条件
            /// </summary>
            public Dictionary<string, string> ConditionList { get; set; }
            /// <summary>
            /// 内建文档名称
            /// </summary>
            public string PartName { get; set; }
            #endregion
        }
    }
}
