/*
 * Stores prompt definitions as XML and moves them between an XML file, Word's custom XML parts and
 * the in-memory object tree. XbrlPrompt holds a list of PromptLink; each link holds PromptPrompt
 * entries, and each prompt holds PromptCCIDS groups of cc values. Reading goes downward: each
 * constructor that takes an XElement builds its own children from the child elements. Writing goes
 * back up through ToXElement, which always creates elements in SchemNamespace. SaveToWord replaces
 * every part in that namespace with a single part, and the Document constructor loads a part only
 * when exactly one exists.
 */
using PRILATO.Common.Utils;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    #region 提示匹配验证主文件
    /// <summary>
    /// 提示匹配验证主文件
    /// </summary>
    public class XbrlPrompt
    {
        /// <summary>
        /// Every element written by the four classes is created in this namespace. SaveToWord and
        /// the Document constructor also use it to select custom XML parts.
        /// </summary>
        public static string SchemNamespace = "http://www.gallerex.com/prompt/2015-04-08";
        /// <summary>
        /// Used only as the prefix in the xmlns declaration on the root, so the written XML names
        /// elements with this prefix.
        /// </summary>
        public static string Prompt_NSLocalName = "uc-prompt";
        public static string Root_XElement = "prompt-set";
        private List<PromptLink> thisLinks;
        /// <summary>
        /// 启用的link列表
        /// </summary>
        public List<PromptLink> Links
        {
            get { return thisLinks; }
            set { thisLinks = value; }
        }


        /// <summary>
        /// With no links, ToString and ExportToFile produce a root element with no children.
        /// </summary>
        public XbrlPrompt()
        {
            thisLinks = new List<PromptLink>();
        }

        public override string ToString()
        {
            // SaveToWord passes this text to Word as the content of the new custom XML part.
            XElement root = ConstructRootElement();
            XDocument doc = new XDocument();
            doc.Add(root);
            return doc.ToString();
        }

        /// <summary>
        /// 根据属性组建Element节点
        /// </summary>
        /// <returns></returns>
        private XElement ConstructRootElement()
        {
            XNamespace ns = SchemNamespace;
            XElement root = new XElement(ns + Root_XElement,
                new XAttribute(XNamespace.Xmlns + Prompt_NSLocalName, ns.NamespaceName));
            foreach (PromptLink link in thisLinks)
            {
                XElement ele = link.ToXElement();
                root.Add(ele);
            }
            return root;
        }

        /// <summary>
        /// 从文件中初始化
        /// </summary>
        /// <param name="doc"></param>
        public XbrlPrompt(Document doc)
        {
            thisLinks = new List<PromptLink>();

            DocumentContext context = DocumentContext.GetContext(doc);
            // The file is looked for at <add-in dll folder>/Prompts/<report config
            // code>/prompt.xml. When it exists it takes precedence, and the Word document's own
            // parts are not read at all.
            string ymlPath = System.IO.Path.Combine(PRILATO.Common.Utils.DllPathHelper.GetDllLocation(), "Prompts", context.ReportConfig.Code, "prompt.xml");
            if (File.Exists(ymlPath))
            {
                XmlDocument xDoc = new XmlDocument();
                // With no resolver, loading does not fetch external resources named in the file.
                xDoc.XmlResolver = null;
                xDoc.Load(ymlPath);

                // The loaded file is reparsed from OuterXml because Initialize works on an
                // XElement.
                this.Initialize(XElement.Parse(xDoc.OuterXml));
                return;
            }

            // The using block disposes the parts collection wrapper when reading ends.
            using (doc.CustomXMLParts)
            {
                CustomXMLParts parts = doc.CustomXMLParts.SelectByNamespace(SchemNamespace);
                // A part is loaded only when exactly one matches the namespace. With zero or
                // several, Links stays empty.
                if (parts.Count == 1)
                {
                    foreach (CustomXMLPart p in parts)
                    {
                        this.Initialize(XElement.Parse(p.XML));
                    }
                }
            }
        }

        public void ExportToFile(string fileName)
        {
            // Builds the same tree as ToString, and XDocument.Save creates the file or overwrites
            // an existing one.
            XElement root = ConstructRootElement();
            XDocument doc = new XDocument();
            doc.Add(root);
            doc.Save(fileName);
        }

        public void ImportFromFile(string fileName)
        {
            // Clearing makes import a replace, not a merge. If the file fails to load, the
            // exception propagates and the list is kept.
            XDocument doc = XDocument.Load(fileName);
            thisLinks.Clear();
            this.Initialize(doc.Root);
        }

        /// <summary>
        /// 保存到Word中的CustomXML节点
        /// </summary>
        /// <param name="doc"></param>
        public bool SaveToWord(Document doc)
        {
            // Every existing part in the namespace is deleted before the new one is added, so the
            // document holds one part. With two parts, the Document constructor would load none.
            CustomXMLParts parts = doc.CustomXMLParts.SelectByNamespace(SchemNamespace);
            foreach (CustomXMLPart part in parts)
            {
                part.Delete();
            }
            doc.CustomXMLParts.Add(this.ToString());
            // There is no false path. Failures from Word or from building the XML surface as
            // exceptions.
            return true;
        }

        /// <summary>
        /// 从XML里面读取
        /// </summary>
        /// <param name="root"></param>
        private void Initialize(XElement root)
        {
            try
            {
                // Links are matched by local name only, so a link element in any namespace is
                // accepted and other children are skipped. The empty catch means that when one
                // link throws, for example because it has no role attribute, the links already
                // added stay and the remaining ones are dropped without any error.
                foreach (XElement e in root.Elements().Where(l => l.Name.LocalName == PromptLink.link_XElement))
                {
                    PromptLink link = new PromptLink(e);
                    thisLinks.Add(link);
                }
            }
            catch (Exception)
            {
            }
        }
    }
    #endregion
    #region 匹配验证主文件中的link节点类
    /// <summary>
    /// 匹配验证主文件中的link节点类
    /// </summary>
    public class PromptLink
    {
        private string thisRole;
        private List<PromptPrompt> thisPrompts;

        /// <summary>
        /// 匹配验证link节点角色
        /// </summary>
        public static string link_XElement = "link";

        /// <summary>
        /// 提示名称
        /// </summary>
        public static string role_Attribute = "role";

        /// <summary>
        /// 提示角色
        /// </summary>
        public string Role
        {
            get { return thisRole; }
            set { thisRole = value; }
        }

        /// <summary>
        /// 提示内容列表
        /// </summary>
        public List<PromptPrompt> Prompts
        {
            get { return thisPrompts; }
            set { thisPrompts = value; }
        }

        /// <summary>
        /// The list is stored as given, not copied. It must not be null, because ToXElement
        /// iterates it with no check.
        /// </summary>
        public PromptLink(string role, List<PromptPrompt> prompts)
        {
            thisRole = role;
            thisPrompts = prompts;
        }

        /// <summary>
        /// The role attribute is required, and a missing one throws NullReferenceException from
        /// .Value. Prompt children are matched in the link's own namespace, so prompts declared in
        /// another namespace are ignored.
        /// </summary>
        public PromptLink(XElement ele)
        {
            //获取属性
            thisRole = ele.Attribute(role_Attribute).Value;

            //获取子节点
            thisPrompts = new List<PromptPrompt>();
            foreach (XElement link in ele.Elements(ele.Name.Namespace + PromptPrompt.prompt_XElement))
            {
                thisPrompts.Add(new PromptPrompt(link));
            }
        }

        public override string ToString()
        {
            return this.ToXElement().ToString();
        }

        /// <summary>
        /// 转换成XML节点（不能包含命名空间）
        /// </summary>
        /// <returns></returns>
        public XElement ToXElement()
        {
            XNamespace ns = XbrlPrompt.SchemNamespace;
            // The output is always in SchemNamespace, whatever namespace the element was read
            // from.
            XElement link = new XElement(ns + link_XElement);

            // A null role writes no role attribute, and a link without one throws when it is read
            // back.
            link.SetAttributeValue(role_Attribute, thisRole);
            foreach (PromptPrompt prompt in thisPrompts)
            {
                link.Add(prompt.ToXElement());
            }
            return link;
        }
    }
    #endregion
    #region 匹配验证link节点中的prompt节点类
    /// <summary>
    /// 匹配验证link节点中的prompt节点类
    /// </summary>
    public class PromptPrompt
    {
        private string thisEleName;
        private string thisContent;
        private List<PromptCCIDS> thisCCIDs;

        /// <summary>
        /// 匹配验证prompt节点角色
        /// </summary>
        public static string prompt_XElement = "prompt";

        /// <summary>
        /// 匹配验证名称节点角色
        /// </summary>
        public static string elementName_XElement = "element-name";

        /// <summary>
        /// 匹配验证目标节点角色
        /// </summary>
        public static string content_XElement = "rich-text-content";

        /// <summary>
        /// 元素名称
        /// </summary>
        public string EleName
        {
            get { return thisEleName; }
            set { thisEleName = value; }
        }

        /// <summary>
        /// 所依赖目标单元格ID列表
        /// </summary>
        public List<PromptCCIDS> CCIDsList
        {
            get { return thisCCIDs; }
            set { thisCCIDs = value; }
        }

        /// <summary>
        /// 显示的富文本内容，富文本内容支持表达式：NUM_{CCID or FILTER}、B_{CCID or FILTER}、R_{CCID or FILTER}、TEXT_{CCID or FILTER}、PERIOD等
        /// </summary>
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

        /// <summary>
        /// Both element-name and rich-text-content children are required in this element's
        /// namespace, and a missing one throws NullReferenceException.
        /// </summary>
        public PromptPrompt(XElement ele)
        {
            //获取属性
            thisEleName = ele.Element(ele.Name.Namespace + elementName_XElement).Value;

            // The content element is reloaded through XmlDocument so InnerXml keeps child markup.
            // For example, a <b> child stays as markup in Content instead of being flattened to
            // its text.
            string outHtml = ele.Element(ele.Name.Namespace + content_XElement).ToString();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(outHtml);
            thisContent = doc.FirstChild.InnerXml;

            //获取对应单元格列表
            thisCCIDs = new List<PromptCCIDS>();
            // cc-ids children are matched in the prompt's own namespace, and each becomes one
            // PromptCCIDS in document order.
            foreach (XElement ccIDs_Ele in ele.Elements(ele.Name.Namespace + PromptCCIDS.ccids_XElement))
            {
                PromptCCIDS ccids = new PromptCCIDS(ccIDs_Ele);
                thisCCIDs.Add(ccids);
            }
        }

        public override string ToString()
        {
            return this.ToXElement().ToString();
        }

        /// <summary>
        /// 转换成XML节点（不能包含命名空间）
        /// </summary>
        /// <returns></returns>
        public XElement ToXElement()
        {
            XNamespace ns = XbrlPrompt.SchemNamespace;
            XElement prompt = new XElement(ns + prompt_XElement);

            XElement xele_EleName = new XElement(ns + elementName_XElement);
            xele_EleName.SetValue(thisEleName);
            prompt.Add(xele_EleName);

            XElement ContentE = new XElement(ns + content_XElement);
            try
            {
                // Content may hold several top-level nodes, so it is wrapped in a temporary <r>
                // root to parse it as a fragment. Only the nodes inside <r> are added.
                ContentE.Add(XElement.Parse("<r>" + thisContent + "</r>").Nodes());
            }
            catch (XmlException)
            {
                // Content that is not well-formed XML, such as "a < b", is stored as text instead.
                // It is then escaped on output ("a &lt; b").
                ContentE.SetValue(thisContent);
            }
            prompt.Add(ContentE);

            // One cc-ids element is written per entry. A null or empty list writes no cc-ids
            // element.
            if (thisCCIDs != null && thisCCIDs.Count > 0)
            {
                foreach (PromptCCIDS thisCCID in thisCCIDs)
                {
                    prompt.Add(thisCCID.ToXElement());
                }
            }
            return prompt;
        }
    }
    #endregion
    #region 匹配验证prompt节点中的ccids节点类
    /// <summary>
    /// 匹配验证prompt节点中的ccids节点类
    /// </summary>
    public class PromptCCIDS
    {
        private string thisEleName;
        private List<string> thisCCIDs;

        /// <summary>
        /// 匹配验证目标节点角色
        /// </summary>
        public static string elementName_Attribute = "element-name";

        /// <summary>
        /// 匹配验证对应单元格节点角色
        /// </summary>
        public static string ccids_XElement = "cc-ids";

        /// <summary>
        /// 对应单元格节点角色
        /// </summary>
        public static string cc_XElement = "cc";

        /// <summary>
        /// 元素名称
        /// </summary>
        public string EleName
        {
            get { return thisEleName; }
            set { thisEleName = value; }
        }

        /// <summary>
        /// 所依赖目标单元格ID列表
        /// </summary>
        public List<string> CCIDs
        {
            get { return thisCCIDs; }
            set { thisCCIDs = value; }
        }


        /// <summary>
        /// The list is stored as given. A null list is accepted because ToXElement checks for null.
        /// </summary>
        public PromptCCIDS(string ele, List<string> CCIDs)
        {
            thisEleName = ele;
            thisCCIDs = CCIDs;
        }

        /// <summary>
        /// The element-name attribute is read outside the try, so a missing one throws to the
        /// caller.
        /// </summary>
        public PromptCCIDS(XElement ele)
        {
            //获取属性
            thisEleName = ele.Attribute(elementName_Attribute).Value;

            thisCCIDs = new List<string>();
            try
            {
                if (ele.Elements(cc_XElement) != null)
                {
                    //获取子节点
                    foreach (XElement CC in ele.Elements(ele.Name.Namespace + cc_XElement))
                    {
                        thisCCIDs.Add(CC.Value);
                    }
                }
            }
            catch
            { }
        }

        public override string ToString()
        {
            return this.ToXElement().ToString();
        }

        /// <summary>
        /// 转换成XML节点（不能包含命名空间）
        /// </summary>
        /// <returns></returns>
        public XElement ToXElement()
        {
            XNamespace ns = XbrlPrompt.SchemNamespace;
            XElement CCIDS = new XElement(ns + ccids_XElement);
            // A null element name writes no attribute. Reading that element back then throws in
            // the XElement constructor.
            CCIDS.SetAttributeValue(elementName_Attribute, thisEleName);

            if (thisCCIDs != null && thisCCIDs.Count > 0)
            {
                foreach (string thisCCID in thisCCIDs)
                {
                    XElement cc = new XElement(ns + cc_XElement);
                    cc.SetValue(thisCCID);
                    CCIDS.Add(cc);
                }
            }
            return CCIDS;
        }
    }
    #endregion
}
