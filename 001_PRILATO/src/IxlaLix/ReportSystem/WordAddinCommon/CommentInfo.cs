/*
 * Stores a list of comments, each with id, content, author and last-modified time, in a Word
 * document's custom XML part as JSON wrapped in a CDATA section inside one root element of its own
 * namespace. SaveToDoc removes every part of that namespace and adds the text from ToXML;
 * GetCommentInfo parses the root and deserializes its text back.
 */
using System;
using System.Collections.Generic;
using PRILATO.Common.WordAddin;
using System.Xml.Linq;
using PRILATO.Common.Utils;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class CommentInfo
    {
        public class Comment
        {
            public string Id { get; set; }
            public string Content { get; set; }
            public string Author { get; set; }
            public DateTime LastModifyTime { get; set; }
        }

        public static string SchemNamespace = "http://www.xbrlschema.example/xbrl/CommentInfo";
        public static string Check_NSLocalName = "CCI";
        public static string Root_XElement = "Root";

        public static CommentInfo GetCommentInfo(NetOffice.WordApi.Document wordDoc)
        {
            using (var cxParts = wordDoc.CustomXMLParts)
            {
                var data = cxParts.SelectByNamespace(SchemNamespace);
                // Zero matching parts or more than one both fall through to return null; only a
                // single part is read.
                if (data.Count == 1)
                {
                    foreach (var item in data)
                    {
                        try
                        {
                            // The root's Value is the CDATA text, i.e. the JSON written by ToXML;
                            // a parse or deserialize failure is logged and also yields null.
                            XElement xe = XElement.Parse(item.XML);
                            return JsonHelper.Deserialize<CommentInfo>(xe.Value);
                        }
                        catch (Exception ex)
                        {
                            PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(ex);
                            return null;
                        }
                    }
                }
            }
            return null;
        }

        public static void SaveToDoc(NetOffice.WordApi.Document wordDoc, CommentInfo commentInfo)
        {
            using (var cxParts = wordDoc.CustomXMLParts)
            {
                var data = cxParts.SelectByNamespace(SchemNamespace);
                foreach (var item in data)
                {
                    item.Delete();
                }
                // Passing null only clears the existing parts, leaving the document with no
                // comment info.
                if(commentInfo != null)
                    cxParts.Add(commentInfo.ToXML());
            }
        }

        public CommentInfo()
        {
            Comments = new List<Comment>();
        }

        public List<Comment> Comments { get; set; }

        protected string ToXML()
        {
            XNamespace ns = CommentInfo.SchemNamespace;
            XElement rootE = new XElement(ns + Root_XElement,
                   new XAttribute(XNamespace.Xmlns + CommentInfo.Check_NSLocalName, ns.NamespaceName));
            // Serializes the whole object, so Comments goes into the JSON that GetCommentInfo
            // reads back.
            rootE.Add(new XCData(JsonHelper.Serialize(this)));
            XDocument d = new XDocument();
            d.Add(rootE);
            return d.ToString();
        }
    }
}
