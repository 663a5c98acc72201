/*
 * Keeps the checked state and group name of each checkbox content control of a Word document in a
 * custom XML part under its own namespace. GetFromDoc returns the object DocumentTags holds for
 * the document, or reads the part through ReadFromDoc and stores the result there; reload forces
 * the reread. SaveToWord replaces any parts of this namespace with the text built by ToString,
 * whose names ReadFromDoc expects back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class CheckBoxStatus
    {
        public const string SchemNamespace = "http://www.xbrlschema.example/xbrl/CheckboxStatus";
        public const string PREFIX = "cbs";
        public const string ROOT = "Root";

        public class CheckBoxInfo
        {
            /// <summary>
            /// CC在document中的唯一值,如果是Repeating Section，则与InstanceId/ClassId一致
            /// </summary>
            public string CCId { get; set; }
            /// <summary>
            /// 是否勾选
            /// </summary>
            public bool IsChecked { get; set; }

            /// <summary>
            /// 区分不同语言组的选项组的名称
            /// </summary>
            public string GroupName { get; set; }
        }
        /// <summary>
        /// ReadFromDoc always sets a new list, so a document without the part yields an empty list.
        /// </summary>
        public List<CheckBoxInfo> CheckBoxs { get; private set; }

        /// <summary>
        /// 从Word文档中读取报表模板中所有复选框的选中状态
        /// </summary>
        public static CheckBoxStatus GetFromDoc(NetOffice.WordApi.Document wordDoc, bool reload = false)
        {
            // Without reload, a stored non-null object is returned as is, so later edits to the
            // part are not seen.
            if (!reload)
            {
                CheckBoxStatus r = DocumentTags<CheckBoxStatus>.Get(wordDoc);
                if (r != null)
                    return r;
                r = ReadFromDoc(wordDoc);
                DocumentTags<CheckBoxStatus>.Set(wordDoc, r);
                return r;
            }
            CheckBoxStatus cbs = ReadFromDoc(wordDoc);
            DocumentTags<CheckBoxStatus>.Set(wordDoc, cbs);
            return cbs;
        }

        private static CheckBoxStatus ReadFromDoc(NetOffice.WordApi.Document wordDoc)
        {
            var cxParts = wordDoc.CustomXMLParts.SelectByNamespace(CheckBoxStatus.SchemNamespace);
            CheckBoxStatus r = new CheckBoxStatus()
            {
                CheckBoxs = new List<CheckBoxInfo>()
            };
            if (cxParts == null || cxParts.Count == 0)
            {
                return r;
            }
            // CustomXMLParts collections are 1-based, so this takes the first matching part; any
            // further parts of the namespace are ignored.
            var cxPart = cxParts[1];
            var namespaceManager = cxPart.NamespaceManager;
            namespaceManager.AddNamespace(CheckBoxStatus.PREFIX, CheckBoxStatus.SchemNamespace);
            XElement rootE = XElement.Parse(cxPart.XML);
            foreach (var cbsE in rootE.Elements())
            {
                // Each child maps to one checkbox: element cbs_123 with IsChcked="true" gives CCId
                // "123" and IsChecked true; a missing attribute makes .Value throw, and a value
                // bool.Parse rejects throws FormatException, failing the whole read.
                CheckBoxInfo cb = new CheckBoxInfo()
                {
                    CCId = cbsE.Name.LocalName.Replace(PREFIX + "_", ""),
                    GroupName = cbsE.Attribute(XName.Get("GroupName")).Value,
                    IsChecked = bool.Parse(cbsE.Attribute(XName.Get("IsChcked")).Value)
                };
                r.CheckBoxs.Add(cb);
            }
            return r;
        }

        public void SaveToWord(NetOffice.WordApi.Document wordDoc)
        {
            using (var cxParts = wordDoc.CustomXMLParts)
            {
                var data = cxParts.SelectByNamespace(CheckBoxStatus.SchemNamespace);
                foreach (var item in data)
                {
                    item.Delete();
                }
                // Added after the deletes so the document ends with one part of this namespace.
                cxParts.Add(this.ToString());
            }
        }

        public override string ToString()
        {
            XElement rootE = ConstructRootElement();
            XDocument d = new XDocument();
            d.Add(rootE);
            return d.ToString();
        }

        private XElement ConstructRootElement()
        {
            XNamespace ns = CheckBoxStatus.SchemNamespace;
            XElement rootE = new XElement(ns + ROOT,
                   new XAttribute(XNamespace.Xmlns + PREFIX, ns.NamespaceName));
            foreach (var item in CheckBoxs)
            {
                // The cbs_ prefix is what ReadFromDoc strips; children have no namespace, only the
                // root is in SchemNamespace.
                var cbsE = new XElement($"{PREFIX}_{item.CCId}");
                cbsE.SetAttributeValue("GroupName", item.GroupName);
                // Uses the attribute name ReadFromDoc reads; the bool is written as "true" or
                // "false", which bool.Parse accepts.
                cbsE.SetAttributeValue("IsChcked", item.IsChecked);
                rootE.Add(cbsE);
            }
            return rootE;
        }
    }
}
