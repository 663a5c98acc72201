/*
 * Stores an arbitrary string in a Word document as a custom XML part under a caller-chosen
 * namespace, and reads it back either from an open Document or straight from a .docx file on disk
 * through the Open XML SDK. The string is UTF-8 encoded and Base64 wrapped inside one Root
 * element, so the content need not be valid XML itself. SaveToDoc and the encoded loads share this
 * format through EncodeXmlContent and DecodeXmlContent.
 */
using PRILATO.Common.Utils;
using static PRILATO.Common.Utils.Logger;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace PRILATO.Common.WordAddin
{
    class CustomXmlHelper
    {
        public static void SaveToDoc(Document wordDoc, string xmlns, string xmlContent)
        {
            using (var customXMLParts = wordDoc.CustomXMLParts)
            {
                // All parts in the namespace are removed first, so the document holds one value
                // per namespace.
                var currentCustomXMLParts = customXMLParts.SelectByNamespace(xmlns);
                foreach (var part in currentCustomXMLParts)
                {
                    part.Delete();
                }

                customXMLParts.Add(EncodeXmlContent(xmlns, xmlContent));
            }
        }

        public static string LoadFromDoc(Document wordDoc, string xmlns)
        {
            using (var customXMLParts = wordDoc.CustomXMLParts)
            {
                var currentCustomXMLParts = customXMLParts.SelectByNamespace(xmlns);
                foreach (var part in currentCustomXMLParts)
                {
                    try
                    {
                        // Returns the first part that decodes; a part that throws while decoding
                        // is skipped, and null means none worked.
                        return DecodeXmlContent(part.XML);
                    }
                    catch
                    {
                    }
                }

                return null;
            }
        }

        public static string LoadFromDoc(string wordDocPath, string xmlns, bool encoded = true)
        {
            string xml = null;
            // ReadWrite sharing lets the file be read while Word itself still holds it open.
            using (var fs = new FileStream(wordDocPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    WordprocessingDocument wdd = WordprocessingDocument.Open(fs, false);
                    var parts = wdd.MainDocumentPart.CustomXmlParts.ToList();

                    foreach (var part in parts)
                    {
                        foreach (var ele in part.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                        {
                            if (ele.HasAttributes)
                            {
                                foreach (var att in ele.GetAttributes())
                                {
                                    if (att.LocalName == "uri")
                                    {
                                        // Break only leaves the attribute loop, so scanning goes
                                        // on and the last matching part is what gets returned.
                                        if (att.Value == xmlns)
                                        {
                                            StreamReader red = new StreamReader(part.GetStream(), true);
                                            xml = red.ReadToEnd();
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // On any exception the error is logged and xml keeps what was read so far,
                    // null if nothing.
                    LogHelper.LogErrMsg(ex);
                }
            }

            if (encoded)
                return DecodeXmlContent(xml);
            else
                return xml;
        }

        private static string EncodeXmlContent(string xmlns, string xmlContent)
        {
            // For example, ab becomes UTF-8 bytes 0x61 0x62 and Base64 YWI=, placed as the text of
            // a cr_bst_att:Root element.
            string baseContent = Convert.ToBase64String(Encoding.UTF8.GetBytes(xmlContent));
            XmlDocument doc = new XmlDocument();
            XmlElement itemCustomTag = doc.CreateElement("cr_bst_att", "Root", xmlns);
            itemCustomTag.InnerText = baseContent;

            doc.AppendChild(itemCustomTag);

            return doc.InnerXml;
        }

        private static string DecodeXmlContent(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return xml;

            XmlDocument doc = new XmlDocument();
            // A null resolver stops the parser from fetching any external resource the stored XML
            // refers to.
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            byte[] bts = Convert.FromBase64String(doc.DocumentElement.InnerText);
            return Encoding.UTF8.GetString(bts);
        }
    }
}
