/*
 * Keeps, per Word document, the list of checkbox content control states, each with its content
 * control ID, group name and checked flag, stored as a custom XML part in a dedicated namespace.
 * GetFromDoc serves the list from a per-document cache held by DocumentTags, and reads the part
 * only when nothing is cached or a reload is forced. ReadFromDoc parses the first matching part
 * into CheckBoxInfo entries, and SaveToWord writes the reverse form built by ToString after
 * removing every existing part in the namespace. Changes to CheckBoxs reach the document only
 * after SaveToWord is called.
 */
using static PRILATO.Common.Utils.Logger;
using NetOffice.WordApi;
using System.Collections.Generic;
using NetOffice.OfficeApi.Enums;
using System.Xml.Linq;


namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// An intermediate byproduct of mixing Chinese and English law formats, which should not appear in the deliverables.
    /// Want to know why? See -> Utility -> Format.cs -> FormatExtensionForSpecifiedRule -> PRILATO601_RemoveCheckboxStatus
    /// </summary>
    public class CheckBoxStatus
    {
        public const string SchemNamespace = "http://wwww.hallomagic.com/xbrl/CheckboxStatus";
        public const string PREFIX = "cbs";
        public const string ROOT = "Root";

        public List<CheckBoxInfo> CheckBoxs { get; private set; }

        /// <summary>
        /// With reload set, the cache is ignored and the list is reread from the document and
        /// stored over the cache entry. Otherwise a cached value is returned as is, so unsaved
        /// edits to it stay visible to later callers.
        /// </summary>
        public static CheckBoxStatus GetFromDoc(Document wordDoc, bool reload = false)
        {
            bool forceReload = reload;

            if (!forceReload)
            {
                //If exist in the cache
                CheckBoxStatus status = DocumentTags<CheckBoxStatus>.Get(wordDoc);
                if (status != null)
                {
                    return status;
                }

                //If not exist in the cache
                else
                {
                    status = ReadFromDoc(wordDoc);
                    DocumentTags<CheckBoxStatus>.Set(wordDoc, status);
                    return status;
                }
            }

            //Save to cache directly
            else
            {
                CheckBoxStatus status = ReadFromDoc(wordDoc);
                DocumentTags<CheckBoxStatus>.Set(wordDoc, status);
                return status;
            }
        }

        /// <summary>
        /// Extract from specified content tag item.
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        private static CheckBoxStatus ReadFromDoc(Document wordDoc)
        {
            var customXMLPartrs = wordDoc.CustomXMLParts.SelectByNamespace(SchemNamespace);

            CheckBoxStatus cbs = new CheckBoxStatus()
            {
                CheckBoxs = new List<CheckBoxInfo>()
            };

            // With no part in the namespace the result is an empty list, never null.
            if (customXMLPartrs == null || customXMLPartrs.Count == 0)
            {
                return cbs;
            }

            // Office collections are 1-based, so index 1 is the first matching part; right after
            // SaveToWord there is exactly one.
            var customXMLPart = customXMLPartrs[1];
            var prefixMapping = customXMLPart.NamespaceManager;
            prefixMapping.AddNamespace(PREFIX, SchemNamespace);

            var xml = XElement.Parse(customXMLPart.XML);
            XName itemAttrName = XName.Get("itemName");

            foreach (var ele in xml.Elements())
            {
                // An element named cbs_123 yields CCId 123. A missing itemName or isChecked
                // attribute, or an isChecked value that bool.Parse rejects, throws and ends the
                // whole read.
                CheckBoxInfo cbInfo = new CheckBoxInfo()
                {
                    CCId = ele.Name.LocalName.Replace(PREFIX + "_", ""),
                    GroupName = ele.Attribute((XName)"itemName").Value,
                    IsChecked = bool.Parse(ele.Attribute((XName)"isChecked").Value)
                };

                cbs.CheckBoxs.Add(cbInfo);
            }

            return cbs;
        }

        /// <summary>
        /// Save the checkbox status to word.
        /// </summary>
        /// <param name="wordDoc"></param>
        public void SaveToWord(Document wordDoc)
        {
            // Deleting every part in the namespace before adding the new one leaves a single part
            // for ReadFromDoc to find.
            using (var customXMLParts = wordDoc.CustomXMLParts)
            {
                //Remove the orginal one.
                var currentCustomXMLParts = customXMLParts.SelectByNamespace(SchemNamespace);
                foreach (var part in currentCustomXMLParts)
                {
                    part.Delete();
                }

                //Save the new one.
                customXMLParts.Add(ToString());
            }
        }

        public override string ToString()
        {
            XElement element = ConstructRootElement();
            XDocument resultDocument = new XDocument();
            resultDocument.Add(element);
            return resultDocument.ToString();
        }

        private XElement ConstructRootElement()
        {
            XNamespace ns = SchemNamespace;

            var rootElement = new XElement(ns + ROOT,
                new XAttribute(XNamespace.Xmlns + PREFIX, ns.NamespaceName)
                            );

            foreach (var cbInfo in CheckBoxs)
            {
                // Each child is named cbs_ plus the ID, outside the namespace; the prefix makes a
                // numeric ID start with a letter, as XML names require. The bool is written as
                // true or false, which bool.Parse reads back.
                XElement checkboxElement = new XElement(string.Format("{0}_{1}", PREFIX, cbInfo.CCId));
                checkboxElement.SetAttributeValue((XName)"itemName", cbInfo.GroupName);
                checkboxElement.SetAttributeValue((XName)"isChecked", cbInfo.IsChecked);

                rootElement.Add(checkboxElement);
            }

            return rootElement;
        }

        public class CheckBoxInfo
        {
            public string CCId { get; set; }
            public bool IsChecked { get; set; }
            public string GroupName { get; set; }
        }
    }
}
