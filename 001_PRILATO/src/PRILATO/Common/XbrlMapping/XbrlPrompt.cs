/*
 * Reads and writes a prompt file: a links root holding link elements, each link holding prompts,
 * and each prompt holding an element name, content markup and optional ccids lists of cc values.
 * Loading runs from the root through PromptLink, PromptPrompt and PromptCCIDS, each built from its
 * XElement and matching children by local name, so any namespace prefix is accepted. Writing runs
 * back down through each ToXElement and puts every element in SchemNamespace. The public static
 * name fields are mutable, and reading and writing both consult them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// XBRL提示文件
    /// 读写功能
    /// </summary>
    public class XbrlPrompt
    {
        //instance properties
        private List<PromptLink> thisLinks;
        public List<PromptLink> Links { get { return thisLinks; } set { thisLinks = value; } }

        //public static field
        public static string SchemNamespace = "http://vendor.example/nplatform/prompt";
        /// <summary>
        /// The root's xmlns attribute binds this prefix to SchemNamespace, so the written elements
        /// carry it, as in link:links.
        /// </summary>
        public static string Prompt_NSLocalName = "link";//命名空间赋值时的NSLocalName
        public static string Root_XElement = "links";

        /// <summary>
        /// init没有内容的对象
        /// </summary>
        public XbrlPrompt()
        {
            this.thisLinks = new List<PromptLink>();
        }

        /// <summary>
        /// 根据文件初始化对象
        /// </summary>
        /// <param name="promptFile">文件路径</param>
        public XbrlPrompt(string promptFile)
        {
            // The list is created before the file check, so a path that does not exist gives an
            // empty but usable object.
            this.thisLinks = new List<PromptLink>();
            if (File.Exists(promptFile))
            {
                //将提示文件生成XML元素并初始化对象
                XmlDocument xml = new XmlDocument();
                // With no resolver, loading does not fetch external resources such as DTDs or
                // external entities.
                xml.XmlResolver = null;
                xml.Load(promptFile);
                // The loaded document is re-parsed from OuterXml because Initialize works on LINQ
                // to XML elements.
                Initialize(XElement.Parse(xml.OuterXml));
            }
        }

        /// <summary>
        /// 构造字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // XDocument.ToString writes indented XML without an XML declaration.
            XElement root = ConstructRootElement();
            XDocument prompt = new XDocument();
            prompt.Add(root);
            return prompt.ToString();
        }



        /// <summary>
        /// 构造根节点
        /// </summary>
        /// <returns></returns>
        private XElement ConstructRootElement()
        {
            XNamespace ns = SchemNamespace;
            //构造根节点
            XElement root = new XElement(ns + Root_XElement, new XAttribute(XNamespace.Xmlns + Prompt_NSLocalName, ns.NamespaceName));
            //构造子节点
            foreach (PromptLink item in thisLinks)
            {
                XElement link = item.ToXElement();
                root.Add(link);
            }
            return root;
        }

        /// <summary>
        /// 初始化对象
        /// </summary>
        /// <param name="root"></param>
        private void Initialize(XElement root)
        {
            // An exception here ends the loop quietly. Links read before the failure stay in the
            // list; the failing link and all later ones are left out.
            try
            {
                // Only direct children of the root are considered, and elements with any other
                // local name are ignored.
                foreach (XElement item in root.Elements().Where(e => e.Name.LocalName == PromptLink.link_XElement))//先把Links节点下的Link分解出来，对每一个link节点都调用了构造函数
                {
                    PromptLink link = new PromptLink(item);
                    this.thisLinks.Add(link);//把得到的每个Link对象加入到links链表里
                }
            }
            catch (Exception)
            {
            }

        }
    }

    /// <summary>
    /// 提示文件Link元素
    /// </summary>
    public class PromptLink
    {
        //instance
        private string thisRole;
        private List<PromptPrompt> thisPrompts;
        public string Role { get { return thisRole; } set { thisRole = value; } }
        public List<PromptPrompt> Prompts { get { return thisPrompts; } set { thisPrompts = value; } }
        //static
        public static string link_XElement = "link";
        public static string role_Attribute = "role";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="role"></param>
        /// <param name="prompts"></param>
        public PromptLink(string role, List<PromptPrompt> prompts)
        {
            this.thisRole = role;
            this.thisPrompts = prompts;
        }

        /// <summary>
        /// 构造函数（重载）
        /// </summary>
        /// <param name="ele"></param>
        public PromptLink(XElement ele)
        {
            // The role attribute is read without a namespace. If it is missing, Attribute returns
            // null and this line throws, which the try in Initialize catches.
            this.thisRole = ele.Attribute(role_Attribute).Value;
            this.thisPrompts = new List<PromptPrompt>();
            foreach (XElement item in ele.Elements().Where(e => e.Name.LocalName == PromptPrompt.prompt_XElement))
            {
                this.thisPrompts.Add(new PromptPrompt(item));
            }
        }


        public override string ToString()
        {
            return this.ToXElement().ToString();
        }

        public XElement ToXElement()
        {
            XNamespace ns = XbrlPrompt.SchemNamespace;
            XElement link = new XElement(ns + link_XElement);
            // The role is written as an attribute in no namespace, matching how the XElement
            // constructor reads it back.
            link.SetAttributeValue(role_Attribute, this.thisRole);
            foreach (var item in thisPrompts)
            {
                link.Add(item.ToXElement());
            }
            return link;
        }

    }


    /// <summary>
    /// 一条具体的提示文本
    /// </summary>
    public class PromptPrompt
    {
        //instance
        private string thisEleName;
        private string thisContent;
        private List<PromptCCIDS> thisCCIDs;
        public string EleName { get { return thisEleName; } set { thisEleName = value; } }
        public List<PromptCCIDS> CCIDsList { get { return thisCCIDs; } set { thisCCIDs = value; } }
        public string Content { get { return thisContent; } set { thisContent = value; } }
        //static
        public static string prompt_XElement = "prompt";
        public static string elementName_XElement = "elementName";
        public static string content_XElement = "content";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="content"></param>
        public PromptPrompt(string ele, string content, List<PromptCCIDS> CCIDs)
        {
            this.thisEleName = ele;
            this.thisContent = content;
            this.thisCCIDs = CCIDs;
        }

        /// <summary>
        /// 构造函数（重载）
        /// </summary>
        /// <param name="ele"></param>
        public PromptPrompt(XElement ele)
        {
            // The first child named elementName supplies the name. If there is no such child,
            // FirstOrDefault returns null and .Value throws.
            this.thisEleName = ele.Elements().FirstOrDefault(e => e.Name.LocalName == elementName_XElement).Value;
            // The content element is serialized with its own tag, then reloaded so that InnerXml
            // returns its children as markup. For example, <content>a<b>x</b></content> gives
            // "a<b>x</b>". If there is no content element, ToString is called on null and throws.
            string cont = ele.Elements().FirstOrDefault(e => e.Name.LocalName == content_XElement).ToString();
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(cont);
            //无法直接通过innerText给文本赋值，因为其“归一化”之后，换行符等特殊内容都将被消除，只留下 空格\tab\回车，但换行也被视为空格，多个空格被吞掉只留下一个。
            this.thisContent = xml.FirstChild.InnerXml;

            // The list is always created, so a prompt read without ccids has an empty list rather
            // than null.
            this.thisCCIDs = new List<PromptCCIDS>();
            foreach (XElement item in ele.Elements().Where(e => e.Name.LocalName == PromptCCIDS.ccids_XElement))
            {
                this.thisCCIDs.Add(new PromptCCIDS(item));
            }
        }


        /// <summary>
        /// ToString()方法重载（返回PromptPrompt类实例的各属性通过XML规范定义后产生的XML文本）
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.ToXElement().ToString();
        }


        /// <summary>
        /// 构造XElement对象
        /// </summary>
        /// <returns></returns>
        public XElement ToXElement()
        {
            XNamespace ns = XbrlPrompt.SchemNamespace;
            XElement prompt = new XElement(ns + prompt_XElement);
            //元素名称
            XElement eleName = new XElement(ns + elementName_XElement);
            // SetValue stores the name as text, so characters such as < are escaped on output.
            eleName.SetValue(this.thisEleName);
            prompt.Add(eleName);

            //文本内容
            XElement cont = new XElement(ns + content_XElement);
            // Content is written as markup, as the reader takes it back; text that is not well
            // formed is written escaped.
            try
            {
                // The <r> wrapper lets Parse accept plain text mixed with several sibling
                // elements. For example, "a<b>x</b>" yields a text node "a" and an element b, and
                // only the wrapper's children are copied. With default load options,
                // whitespace-only text between elements is dropped.
                cont.Add(XElement.Parse("<r>" + thisContent + "</r>").Nodes());
            }
            catch (XmlException)
            {
                cont.SetValue(thisContent);
            }
            prompt.Add(cont);

            //排除模型
            if (thisCCIDs != null && thisCCIDs.Count > 0)
            {
                foreach (var item in thisCCIDs)
                {
                    prompt.Add(item.ToXElement());
                }
            }
            return prompt;
        }
    }



    /// <summary>
    /// 排除维度等CCID
    /// </summary>
    public class PromptCCIDS
    {
        //instance
        private string thisEleName;
        private List<string> thisCCIDs;
        public string EleName { get { return thisEleName; } set { thisEleName = value; } }
        public List<string> CCIDs { get { return thisCCIDs; } set { thisCCIDs = value; } }

        //static
        public static string elementName_Attribute = "elementName";
        public static string ccids_XElement = "ccids";
        public static string cc_XElement = "cc";

        public PromptCCIDS(string ele, List<string> CCIDs)
        {
            this.thisEleName = ele;
            this.thisCCIDs = CCIDs;
        }

        public PromptCCIDS(XElement ele)
        {
            // Here elementName is an attribute, while a prompt carries it as a child element. A
            // missing attribute makes this line throw before the try below.
            this.thisEleName = ele.Attribute(elementName_Attribute).Value;
            this.thisCCIDs = new List<string>();
            try
            {
                if (ele.Elements(cc_XElement) != null)
                {
                    // Matching cc children by local name finds them in the prompt namespace or
                    // with no namespace.
                    foreach (XElement cc in ele.Elements().Where(e => e.Name.LocalName == cc_XElement))
                    {
                        this.thisCCIDs.Add(cc.Value);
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


        public XElement ToXElement()
        {
            XNamespace ns = XbrlPrompt.SchemNamespace;
            XElement ccids = new XElement(ns + ccids_XElement);
            ccids.SetAttributeValue(elementName_Attribute, this.thisEleName);
            // A null or empty list writes a ccids element with only its elementName attribute.
            // Reading it back gives an empty list.
            if (thisCCIDs != null && thisCCIDs.Count > 0)
            {
                foreach (string item in thisCCIDs)
                {
                    XElement cc = new XElement(ns + cc_XElement);
                    cc.SetValue(item);
                    ccids.Add(cc);
                }
            }
            return ccids;
        }
    }
}
