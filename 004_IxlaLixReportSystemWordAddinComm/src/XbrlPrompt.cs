/*
 * Loads, edits and stores a set of prompt links for a Word document, as XML in the namespace held
 * in SchemNamespace. XbrlPrompt gathers PromptLink objects, each holding a role and PromptPrompt
 * entries made of an element name, a content fragment and a list of PromptCCIDS. Every level
 * parses its own element and writes it back through ToXElement. Data comes from a Prompt.xml file
 * for the report's code, from a custom XML part in the document or from an imported file. It goes
 * out through ToString, ExportToFile or SaveToWord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using IxlaLix.ReportSystem.Common;
using System.IO;
using System.Xml;
using NetOffice.OfficeApi.Enums;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class XbrlPrompt
    {
        public static string SchemNamespace = "http://www.prilato.com/Prompt";
        public static string Prompt_NSLocalName = "xmlns";
        public static string Root_XElement = "Prompts";

        private List<PromptLink> thisLinks;
        public List<PromptLink> Links
        {
            get { return thisLinks; }
            set { thisLinks = value; }
        }

        public XbrlPrompt()
        {
            thisLinks = new List<PromptLink>();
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
            XElement root = new XElement(xmlns + Root_XElement, new XAttribute(Prompt_NSLocalName, xmlns.NamespaceName));
            foreach (var mylink in thisLinks)
            {
                XElement ele = mylink.ToXElement();
                root.Add(ele);
            }
            return root;
        }

        /// <summary>
        /// A Prompt.xml under Promptings/&lt;report code&gt; in the program folder takes
        /// precedence, and when it exists the document's own parts are not read at all.
        /// </summary>
        public XbrlPrompt(Document doc)
        {
            thisLinks = new List<PromptLink>();

            DocumentContext myContext = DocumentContext.GetContext(doc);
            string filePath = Path.Combine(ApplicationHelper.GetProgramLocation(), "Promptings", myContext.ReportConfig.Code, "Prompt.xml");
            if (File.Exists(filePath))
            {
                XmlDocument myDoc = new XmlDocument();
                myDoc.Load(filePath);
                // The file is loaded with XmlDocument and its OuterXml is reparsed, so the root
                // handed to Initialize is the file's document element.
                this.Initialize(XElement.Parse(myDoc.OuterXml));
                return;
            }

            using (doc.CustomXMLParts)
            {
                var parts = doc.CustomXMLParts.SelectByNamespace(SchemNamespace);
                // Links are read only when exactly one part has the namespace; none or several
                // parts leave the list empty.
                if (parts.Count == 1)
                {
                    foreach (var part in parts)
                    {
                        this.Initialize(XElement.Parse(part.XML));
                    }
                }
            }
        }

        /// <summary>
        /// Writes the same document that ToString builds to fileName, replacing any file already
        /// there.
        /// </summary>
        public void ExportToFile(string fileName)
        {
            var ele = ConstructRootElement();
            var thisDoc = new XDocument();
            thisDoc.Add(ele);
            thisDoc.Save(fileName);
        }

        public void ImportFromFile(string fileName)
        {
            // Cleared so an import replaces the links instead of adding to them. If Load throws,
            // Links is kept.
            var thisDoc = XDocument.Load(fileName);
            thisLinks.Clear();
            Initialize(thisDoc.Root);
        }

        /// <summary>
        /// Every part in the namespace is deleted before the new one is added, which leaves the
        /// single part the document constructor requires. The result is always true.
        /// </summary>
        public bool SaveToWord(Document doc)
        {
            foreach (var part in doc.CustomXMLParts.SelectByNamespace(XbrlPrompt.SchemNamespace))
            {
                part.Delete();
            }
            doc.CustomXMLParts.Add(this.ToString());
            return true;
        }

        /// <summary>
        /// Links are matched by local name in any namespace. Any exception is swallowed, so loading
        /// stops at the first link that fails and the links added before it are kept.
        /// </summary>
        private void Initialize(XElement root)
        {
            try
            {
                foreach (var link in root.Elements().Where(e => e.Name.LocalName == PromptLink.link_XElement))
                {
                    PromptLink myLink = new PromptLink(link);
                    thisLinks.Add(myLink);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public class PromptLink
    {
        public static string link_XElement = "link";
        public static string role_Attribute = "role";

        private string thisRole;
        public string Role
        {
            get { return thisRole; }
            set { thisRole = value; }
        }

        private List<PromptPrompt> thisPrompts;
        public List<PromptPrompt> Prompts
        {
            get { return thisPrompts; }
            set { thisPrompts = value; }
        }

        public PromptLink(string role, List<PromptPrompt> prompts)
        {
            thisRole = role;
            thisPrompts = prompts;
        }

        /// <summary>
        /// The role attribute is required, or reading Value throws. Prompts are looked up in the
        /// link's own namespace, while ToXElement always writes SchemNamespace.
        /// </summary>
        public PromptLink(XElement ele)
        {
            this.thisRole = ele.Attribute(role_Attribute).Value;
            thisPrompts = new List<PromptPrompt>();
            foreach (var pEle in ele.Elements(ele.Name.Namespace + PromptPrompt.prompt_XElement))
            {
                this.thisPrompts.Add(new PromptPrompt(pEle));
            }
        }

        public override string ToString()
        {
            return this.ToXElement().ToString();
        }

        public XElement ToXElement()
        {
            XNamespace xmlns = XbrlPrompt.SchemNamespace;
            // The role attribute is written without a namespace, matching how the constructor
            // reads it.
            XElement root = new XElement(xmlns + link_XElement);
            root.SetAttributeValue(role_Attribute, thisRole);
            foreach (var pp in thisPrompts)
            {
                root.Add(pp.ToXElement());
            }
            return root;
        }
    }

    public class PromptPrompt
    {
        public static string prompt_XElement = "Prompt";
        public static string elementName_XElement = "ElementName";
        public static string content_XElement = "ElementContent";

        private string thisEleName;
        public string EleName
        {
            get { return thisEleName; }
            set { thisEleName = value; }
        }

        private List<PromptCCIDS> thisCCIDs;
        public List<PromptCCIDS> CCIDsList
        {
            get { return thisCCIDs; }
            set { thisCCIDs = value; }
        }

        private string thisContent;
        public string Content
        {
            get { return thisContent; }
            set { thisContent = value; }
        }

        public PromptPrompt(string ele, string content, List<PromptCCIDS> CCIDs)
        {
            thisEleName = ele;
            thisContent = content;
            thisCCIDs = CCIDs;
        }

        public PromptPrompt(XElement ele)
        {
            XNamespace xmlns = ele.Name.Namespace;
            this.thisEleName = ele.Element(xmlns + elementName_XElement).Value;
            // ToString gives the whole ElementContent markup with its tag included, and reloading
            // it and taking the first child's InnerXml keeps only the inner markup. For an element
            // holding the text a < b, Content becomes a &lt; b, which ToXElement parses back into
            // the same text.
            string myContent = ele.Element(xmlns + content_XElement).ToString();
            XmlDocument myDoc = new XmlDocument();
            myDoc.LoadXml(myContent);
            this.thisContent = myDoc.FirstChild.InnerXml;

            this.thisCCIDs = new List<PromptCCIDS>();
            // CCIDs elements are read in the prompt's namespace, and a prompt with none gets an
            // empty list.
            foreach (var cc in ele.Elements(xmlns + PromptCCIDS.ccids_XElement))
            {
                this.thisCCIDs.Add(new PromptCCIDS(cc));
            }
        }

        public override string ToString()
        {
            return this.ToXElement().ToString();
        }

        public XElement ToXElement()
        {
            XNamespace xmlns = XbrlPrompt.SchemNamespace;
            XElement root = new XElement(xmlns + prompt_XElement);

            XElement promptEle = new XElement(xmlns + elementName_XElement);
            promptEle.SetValue(this.thisEleName);
            root.Add(promptEle);

            XElement retentEle = new XElement(xmlns + content_XElement);
            // Content is written as markup, as the reader takes it back; text that is not well
            // formed is written escaped. EleName must not be null, or SetValue throws.
            try
            {
                // Wrapping the content in <r> lets several top-level nodes or bare text parse as
                // one element, and only the wrapper's nodes are copied.
                retentEle.Add(XElement.Parse("<r>" + this.thisContent + "</r>").Nodes());
            }
            catch (XmlException)
            {
                retentEle.SetValue(this.thisContent);
            }
            root.Add(retentEle);

            // One ccids element is written per item, none when there is no item.
            if (thisCCIDs != null && thisCCIDs.Count > 0)
            {
                foreach (var item in thisCCIDs)
                {
                    root.Add(item.ToXElement());
                }
            }
            return root;
        }
    }
}
