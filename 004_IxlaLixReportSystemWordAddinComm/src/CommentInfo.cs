/*
 * Stores a list of comments (id, content, author, last-modified time) inside a Word document as a
 * custom XML part and reads it back. SaveToDoc removes every part in the class's namespace and,
 * for a non-null object, adds the XML built by ToXML: a namespaced root element whose only content
 * is a CDATA section holding the object's JSON. GetCommentInfo reverses this by selecting parts in
 * the same namespace, taking the root's text and deserializing it. The two methods must therefore
 * keep agreeing on the namespace and the JSON shape.
 */
using System;
using System.Collections.Generic;
using NetOffice.WordApi;
using System.Xml.Linq;
using NetOffice.OfficeApi;
using IxlaLix.ReportSystem.Common;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// 用于记录国际化 批注内容
    /// </summary>
    public class CommentInfo
    {
        /// <summary>
        /// 保存批注信息的命名空间
        /// </summary>
        public static string SchemNamespace = "http://www.reportmaker.example/shanghai/computing/jobs";

        /// <summary>
        /// 检查是否是批注信息XmlPart的标签名
        /// </summary>
        public static string Check_NSLocalName = "shanghai_computing";

        /// <summary>
        /// Local name of the root element written by ToXML; GetCommentInfo reads the root's text
        /// without checking this name.
        /// </summary>
        public static string Root_XElement = "root";

        /// <summary>
        /// 读取批注信息
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        public static CommentInfo GetCommentInfo(Document wordDoc)
        {
            using (CustomXMLParts customXMLParts = wordDoc.CustomXMLParts)
            {
                CustomXMLParts selected = customXMLParts.SelectByNamespace(SchemNamespace);
                // Only exactly one matching part is read. Zero parts or several give null, and
                // SaveToDoc's delete-then-add leaves exactly one.
                if (selected.Count == 1)
                {
                    // The loop returns on its first pass, so it only serves to take the single
                    // part out of the collection.
                    foreach (CustomXMLPart part in selected)
                    {
                        try
                        {
                            // XElement.Value concatenates the root's text, which is the CDATA JSON
                            // written by ToXML. Malformed XML or JSON lands in the catch, is
                            // logged, and yields null instead of throwing.
                            CommentInfo commentInfo = JsonHelper.Deserialize<CommentInfo>(XElement.Parse(part.XML).Value);
                            return commentInfo;
                        }
                        catch (Exception exp)
                        {
                            LogHelperLocator.LogHelper.LogErrMsg(exp);
                            return null;
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="wordDoc"></param>
        public static void SaveToDoc(Document wordDoc, CommentInfo commentInfo)
        {
            using (CustomXMLParts customXMLParts = wordDoc.CustomXMLParts)
            {
                CustomXMLParts selected = customXMLParts.SelectByNamespace(SchemNamespace);
                // Every existing part in the namespace is deleted first, so a later GetCommentInfo
                // finds at most the one part added below.
                foreach (CustomXMLPart part in selected)
                {
                    part.Delete();
                }

                // Passing null therefore just clears the stored comments from the document.
                if (commentInfo != null)
                {
                    customXMLParts.Add(commentInfo.ToXML());
                }

            }

        }



        public CommentInfo()
        {
            // Starts with an empty list so callers can add comments without a null check; the
            // setter can still replace it, including with null.
            this.Comments = new List<Comment>();
        }

        private List<Comment> comments;
        public List<Comment> Comments
        {
            get
            {
                return comments;
            }
            set
            {
                this.comments = value;
            }
        }

        protected string ToXML()
        {
            XNamespace aw = CommentInfo.SchemNamespace;

            XElement root =
                new XElement(aw + CommentInfo.Root_XElement,
                    new XAttribute(XNamespace.Xmlns + CommentInfo.Check_NSLocalName, aw.NamespaceName)
                    );
            // The whole object, Comments included, is stored as JSON inside CDATA, so comment text
            // needs no XML escaping and comes back intact through XElement.Value.
            root.Add(new XCData(JsonHelper.Serialize(this)));

            XDocument document = new XDocument();
            document.Add(root);

            return document.ToString();

        }


        /// <summary>
        /// One entry of Comments, carried through the JSON round trip of the enclosing CommentInfo.
        /// </summary>
        public class Comment
        {
            private string id;
            public string Id
            {
                get
                {
                    return id;
                }
                set
                {
                    this.id = value;
                }
            }

            private string content;
            public string Content
            {
                get
                {
                    return content;
                }
                set
                {
                    this.content = value;
                }
            }

            private string author;
            public string Author
            {
                get
                {
                    return author;
                }
                set
                {
                    this.author = value;
                }
            }

            private DateTime lastModifyTime;
            public DateTime LastModifyTime
            {
                get
                {
                    return lastModifyTime;
                }
                set
                {
                    this.lastModifyTime = value;
                }
            }
        }
    }
}
