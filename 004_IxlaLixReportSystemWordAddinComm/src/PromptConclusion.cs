/*
 * Models report check rules as XML and moves them between a Word document's custom XML parts and
 * files on disk. Condition, Existence and Expression each become one unqualified XML element.
 * XbrlCheck holds ordered lists of existences and expressions, writes them under a namespaced
 * CheckRules root, and reads them back through Initialize, which looks for the same unqualified
 * child names. Rules are loaded when an XbrlCheck is built from a document (from an
 * extension-directory file first, otherwise from the document's own part) or by ImportFromFile.
 * They are written back by SaveToWord or ExportToFile. PromptCCIDS separately maps a name to a
 * list of ids held in a ccids element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxlaLix.ReportSystem.Common;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Pairs an element name with a list of ids and converts to and from a ccids element that has
    /// one cc child per id.
    /// </summary>
    public class PromptCCIDS
    {
        private string thisEleName;
        private List<string> thisCCIDs;

        public static string elementName_Attribute = "name";
        public static string ccids_XElement = "ccids";
        public static string cc_XElement = "cc";
        public string EleName
        {
            get { return thisEleName; }
            set { thisEleName = value; }
        }

        public List<string> CCIDs
        {
            get { return thisCCIDs; }
            set { thisCCIDs = value; }
        }

        /// <summary>
        /// Stores the caller's list reference itself, so later changes the caller makes to that
        /// list show up here.
        /// </summary>
        public PromptCCIDS(string ele, List<string> CCIDs)
        {
            thisEleName = ele;
            thisCCIDs = CCIDs;
        }

        public PromptCCIDS(XElement ele)
        {
            // The name attribute is read outside the try block, so an element without it throws to
            // the caller instead of giving an empty name.
            thisEleName = ele.Attribute(elementName_Attribute).Value;
            thisCCIDs = new List<string>();
            try
            {
                // cc children are matched in the namespace of the given element, so cc elements in
                // any other namespace are not read.
                if (ele.Elements(ele.Name.Namespace + cc_XElement) != null)
                {
                    foreach (var item in ele.Elements(ele.Name.Namespace + cc_XElement))
                    {
                        // Each cc's text is added in document order, and duplicate ids are kept.
                        thisCCIDs.Add(item.Value);
                    }
                }
            }
            catch
            {
            }
        }

        public override string ToString()
        {
            return ToXElement().ToString();
        }
                      
        public XElement ToXElement()
        {
            // The output is qualified with XbrlPrompt's namespace, whatever namespace the element
            // was originally read from.
            XNamespace ns = XbrlPrompt.SchemNamespace;
            XElement root = new XElement(ns + ccids_XElement);
            root.SetAttributeValue(elementName_Attribute, thisEleName);
            // A null or empty list yields a bare ccids element that carries only the name
            // attribute.
            if (thisCCIDs != null && thisCCIDs.Count > 0)
            {
                foreach (var item in thisCCIDs)
                {
                    XElement cc = new XElement(ns + cc_XElement);
                    cc.SetValue(item);
                    root.Add(cc);
                }
            }
                    
            return root;
        }
    }

    

    /// <summary>
    /// A name/value pair written as a condition element inside an existence element.
    /// </summary>
    public class Condition
    {
        public static string XElement = "condition";
        public static string ElementAtt = "element";
        public static string ValueAtt = "value";
        private string thisElement;
        private string thisValue;
        /// <summary>
        /// Both default to empty strings, and Existence treats an empty Element as having no
        /// condition.
        /// </summary>
        public Condition(string element = "", string value = "")
        {
            thisElement = element;
            thisValue = value;
        }

        public string Element
        {
            get { return thisElement; }
            set { thisElement = value; }
        }
        public string Value
        {
            get { return thisValue; }
            set { thisValue = value; }
        }

        public override string ToString()
        {
            return ToXElemnt().ToString();
        }

        
        /// <summary>
        /// 转成XElement
        /// </summary>
        /// <returns></returns>
        public XElement ToXElemnt()
        {
            // Created without a namespace, matching the unqualified name Initialize looks for.
            // SetAttributeValue leaves out an attribute whose value is null, while an empty string
            // writes an empty attribute.
            XElement root = new XElement(XElement);
            root.SetAttributeValue(ElementAtt, thisElement);
            root.SetAttributeValue(ValueAtt, thisValue);
            return root;
        }
    }

    /// <summary>
    /// A rule that an element must exist, optionally narrowed by a context, a regex and one
    /// condition.
    /// </summary>
    public class Existence
    {
        public static string XElement = "existence";
        public static string ElementAtt = "element";
        public static string ContextAtt = "context";
        public static string RegexAtt = "regex";

        private string thisElement;
        private string thisContext;
        private string thisRegex;
        private Condition thisCondition;

        public string Element
        {
            get { return thisElement; }
            set { thisElement = value; }
        }

        public string Context
        {
            get { return thisContext; }
            set { thisContext = value; }
        }

        public string Regex
        {
            get { return thisRegex; }
            set { thisRegex = value; }
        }

        public Condition Condition
        {
            get { return thisCondition; }
            set { thisCondition = value; }
        }

        public Existence(string element = "")
        {
            thisElement = element;
            // Starts with an empty condition, so HasCondition is false until a condition with a
            // non-empty Element is assigned.
            thisCondition = new Condition("", "");
        }

        /// <summary>
        /// 是否有条件约束
        /// </summary>
        /// <returns></returns>
        public bool HasCondition()
        {
            // Only the exact empty string means no condition; a null Element compares unequal to
            // "" and therefore counts as a condition.
            if (thisCondition.Element == "")
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return ToXElement().ToString();
        }

        public XElement ToXElement()
        {
            XElement existenceElement = new XElement(XElement);
            existenceElement.SetAttributeValue(ElementAtt, thisElement);
            {
                // Context and regex are omitted when null or empty, so after reading the element
                // back those properties stay null.
                if (!String.IsNullOrEmpty(thisContext))
                {
                    existenceElement.SetAttributeValue(ContextAtt, thisContext);
                }
            }
            {
                if (!String.IsNullOrEmpty(thisRegex))
                {
                    existenceElement.SetAttributeValue(RegexAtt, thisRegex);
                }
            }
            {
                // The condition child is written only when HasCondition is true, so an empty
                // default condition never appears in the XML.
                if (HasCondition())
                {
                    XElement conditionElement = thisCondition.ToXElemnt();
                    existenceElement.Add(conditionElement);
                }
            }
            {
                return existenceElement;
            }
        }
    }

    /// <summary>
    /// An expression is kept as the text content of an expression element, with no attributes.
    /// </summary>
    public class Expression
    {
        public static string XElement = "expression";
        private string thisElement;

        public string Element
        {
            get { return thisElement; }
            set { thisElement = value; }
        }
        public Expression(string element = "")
        {
            thisElement = element;
        }

        public override string ToString()
        {
            return ToXElement().ToString();
        }

        public XElement ToXElement()
        {
            {
                return new XElement(XElement) { Value = thisElement };
            }
        }
    }

    /// <summary>
    /// XBRL单元表内的计算逻辑关系表达式
    /// </summary>
    public class XbrlCheck
    {
        /// <summary>
        /// The rules' custom XML part: its namespace, the namespace's prefix and the root element.
        /// </summary>
        public static string SchemNamespace = "http://www.stats.gov.cn/XBRLCheckRules";
        /// <summary>
        /// Prefix that the root element binds to SchemNamespace.
        /// </summary>
        public static string Check_NSLocalName = "CKRule";
        public static string Root_XElement = "CheckRules";

        /// <summary>
        /// Existences are always written before expressions, whatever order they were added in.
        /// </summary>
        private List<Existence> thisExistences;
        public List<Existence> Existences
        {
            get { return thisExistences; }
            set { thisExistences = value; }
        }

        private List<Expression> thisExpressions;
        public List<Expression> Expressions
        {
            get { return thisExpressions; }
            set { thisExpressions = value; }
        }

        /// <summary>
        /// Starts with empty lists and loads nothing.
        /// </summary>
        public XbrlCheck()
        {
            thisExistences = new List<Existence>();
            thisExpressions = new List<Expression>();
        }

        public override string ToString()
        {
            // Wraps the root in an XDocument; this string is the exact content that SaveToWord
            // stores in the document.
            XElement xmlroot = ConstructRootElement();
            XDocument xml = new XDocument();
            xml.Add(xmlroot);
            return xml.ToString();
        }

        
        /// <summary>
        /// 构建XElement
        /// </summary>
        /// <returns></returns>
        private XElement ConstructRootElement()
        {
            XNamespace ns = XbrlCheck.SchemNamespace;
            // Only the root is qualified, because the namespace is declared with a prefix rather
            // than as the default. Children therefore stay unqualified, for example
            // <CKRule:CheckRules xmlns:CKRule="..."><existence
            // element="a"/><expression>b</expression></CKRule:CheckRules>.
            XElement root = new XElement(ns + XbrlCheck.Root_XElement, new XAttribute(XNamespace.Xmlns + XbrlCheck.Check_NSLocalName, ns.NamespaceName));

            {
                foreach (var item in thisExistences)
                {
                    XElement four = item.ToXElement();
                    root.Add(four);
                }
            }
            {
                // Expressions follow all existences. Initialize selects each kind by name, so this
                // grouping does not affect reading.
                foreach (var item in thisExpressions)
                {
                    XElement four = item.ToXElement();
                    root.Add(four);
                }
            }
            return root;
        }

        /// <summary>
        /// Loads the rules for a Word document. A file in the report's extension directory takes
        /// precedence over the document's own custom XML part.
        /// </summary>
        public XbrlCheck(NetOffice.WordApi.Document doc)
        {
            thisExistences = new List<Existence>();
            thisExpressions = new List<Expression>();

            //尝试从文件中的进行加载
            var fileName = Path.Combine(DocumentContext.GetContext(doc).ReportConfig.GetExtDir(), PromptPane.Check2FileName);
            // When the file exists, the document's part is never consulted, even if its content
            // differs from the file.
            if (File.Exists(fileName))
            {
                var xb = new System.Xml.XmlDocument();
                xb.Load(fileName);
                // The file is loaded with XmlDocument, and its OuterXml is then reparsed, so
                // Initialize receives the file's root element.
                Initialize(XElement.Parse(xb.OuterXml));
            }
            else
            {
                // The using block disposes the NetOffice parts collection once the lookup is done.
                using (var prompctCustomXMLParts = doc.CustomXMLParts)
                {
                    CustomXMLParts xmlparts = prompctCustomXMLParts.SelectByNamespace(SchemNamespace);
                    // A part is read only when exactly one matches the namespace; zero or several
                    // matching parts leave both lists empty.
                    if (xmlparts.Count == 1)
                    {
                        foreach (CustomXMLPart part in xmlparts)
                        {
                            Initialize(XElement.Parse(part.XML));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 将XML内容保存到指定文件中
        /// </summary>
        /// <param name="fileName"></param>
        public void ExportToFile(String fileName)
        {
            // Builds the same XML as ToString and writes it to the given path.
            XElement xmlroot = ConstructRootElement();
            XDocument xml = new XDocument();
            xml.Add(xmlroot);
            xml.Save(fileName);
        }

        /// <summary>
        /// 从文件中加载
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="reportYear"></param>
        public void ImportFromFile(String fileName, int? reportYear)
        {
            //加载规则文件
            thisExistences.Clear();
            // Both lists are cleared first because Initialize only appends, so importing replaces
            // the current rules instead of adding to them.
            thisExpressions.Clear();

            // The file is always read as UTF-8 text so that the year placeholders can be replaced
            // before parsing.
            var content = File.ReadAllText(fileName, System.Text.Encoding.UTF8);
            //将内容中的时间全部进行替换，以确保其能作为一个通用的文件进行加载
            if (reportYear != null)
            {
                // With reportYear 2024, PrevPaneYear becomes "2024", PrevOnePaneYear "2023",
                // PrevTwoPaneYear "2022" and PrevThreePaneYear "2021". When reportYear is null,
                // the text is parsed unchanged.
                content = content.Replace(PromptPane.PrevPaneYear, reportYear.ToString())
                    .Replace(PromptPane.PrevOnePaneYear, (reportYear - 1).ToString())
                    .Replace(PromptPane.PrevTwoPaneYear, (reportYear - 2).ToString())
                    .Replace(PromptPane.PrevThreePaneYear, (reportYear - 3).ToString());
            }

            // If the substituted text is not well-formed XML, the exception reaches the caller
            // with both lists already empty.
            var xmlDoc = XDocument.Parse(content);

            Initialize(xmlDoc.Root);//每次都重新根据当前内容进行初始化

        }
                

        /// <summary>
        /// 保存到Word中
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public bool SaveToWord(NetOffice.WordApi.Document doc)
        {
            // Every part in the namespace is deleted before the new one is added, so the document
            // ends with the single part that the document constructor requires. Always returns
            // true, and failures surface as exceptions.
            CustomXMLParts xmlparts = doc.CustomXMLParts.SelectByNamespace(SchemNamespace);
            foreach (CustomXMLPart part in xmlparts)
            {
                part.Delete();
            }
            doc.CustomXMLParts.Add(ToString());
            return true;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="root"></param>
        private void Initialize(XElement root)
        {
            try
            {
                // Only direct unqualified children of the root are matched, as
                // ConstructRootElement writes them.
                foreach (XElement element in root.Elements(Existence.XElement))
                {
                    Existence ssitem = new Existence();
                    // The element attribute is required. If it is missing, the exception is
                    // swallowed and loading stops: existences added before it remain, and the
                    // rest, including every expression, are dropped.
                    ssitem.Element = element.Attribute(Existence.ElementAtt).Value;
                    var contextAtt = element.Attribute(Existence.ContextAtt);
                    if (contextAtt != null)
                    {
                        ssitem.Context = contextAtt.Value;
                    }
                    var regexAtt = element.Attribute(Existence.RegexAtt);
                    if (regexAtt != null)
                    {
                        ssitem.Regex = regexAtt.Value;
                    }
                    var condition = element.Element(Condition.XElement);
                    if (condition != null)
                    {
                        Condition ssitemcondition = new Condition();
                        // A condition needs both attributes; a missing one ends the load in the
                        // same way.
                        ssitemcondition.Element = condition.Attribute(Condition.ElementAtt).Value;
                        ssitemcondition.Value = condition.Attribute(Condition.ValueAtt).Value;
                        ssitem.Condition = ssitemcondition;
                    }

                    thisExistences.Add(ssitem);
                }

                foreach (var element in root.Elements(Expression.XElement))
                {
                    Expression expression = new Expression();
                    // The element's full text content becomes the expression.
                    expression.Element = element.Value;
                    thisExpressions.Add(expression);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
