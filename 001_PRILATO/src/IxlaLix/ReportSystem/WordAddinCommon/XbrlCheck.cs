/*
 * Holds XBRL check rules as two lists, existence rules and expressions, and moves them between XML
 * text, files and custom XML parts of a Word document. Loading goes through Initialize, which
 * rebuilds entries from the children of a root element. Saving goes through ConstructRootElement,
 * which writes existences first and then expressions under one namespaced root. The Document
 * constructor prefers a CheckRule.xml file in the report configuration's extension directory and
 * falls back to the document's own custom XML part. Initialize appends to the lists, so a reload
 * has to clear them first, as ImportFromFile does.
 */
using PRILATO.Common;
using IxlaLix.ReportSystem.WordAddin.Common;
using IxlaLix.ReportSystem.WordAddin.NetOffice;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class XbrlCheck
    {
        /// <summary>
        /// Namespace URI that identifies check-rule parts; SaveToWord and the Document constructor
        /// select custom XML parts by it, and the root element is created in it.
        /// </summary>
        public static string SchemNamespace = "http://www.stats.gov.cn/XBRLCheckRules";
        public static string Check_NSLocalName = "CKRule";
        public static String Root_XElement = "CheckRules";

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
        public XbrlCheck()
        {
            thisExistences = new List<Existence>();
            thisExpressions = new List<Expression>();
        }

        public override string ToString()
        {
            // XDocument.ToString gives the XML text without an XML declaration, which is the form
            // SaveToWord passes to CustomXMLParts.Add.
            XElement root = ConstructRootElement();

            XDocument doc = new XDocument();
            doc.Add(root);

            return doc.ToString();
        }
        private XElement ConstructRootElement()
        {
            XNamespace ns = SchemNamespace;

            // The root is qualified by the namespace and declares it under the CKRule prefix, so
            // it serializes as CKRule:CheckRules.
            XElement root = new XElement(ns + Root_XElement,
            new XAttribute(XNamespace.Xmlns + Check_NSLocalName, ns.NamespaceName));

            foreach (Existence ke in thisExistences)
            {
                XElement keEle = ke.ToXElement();
                root.Add(keEle);
            }

            foreach (Expression e in thisExpressions)
            {
                XElement exEle = e.ToXElement();
                root.Add(exEle);
            }

            return root;
        }

        public XbrlCheck(Document doc)
        {
            thisExistences = new List<Existence>();
            thisExpressions = new List<Expression>();

            // The rule file on disk takes precedence: when it exists, its rules are loaded and the
            // document's custom XML parts are not read at all.
            DocumentContext context = DocumentContext.GetContext(doc);
            string checkRuleDir = Path.Combine(context.ReportConfig.GetExtDir(), "CheckRule.xml");

            if (File.Exists(checkRuleDir))
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(checkRuleDir);
                Initialize(XElement.Parse(xmldoc.OuterXml));
                return;
            }

            using (var parts = doc.CustomXMLParts)
            {
                var ckrules = parts.SelectByNamespace(SchemNamespace);
                // Parts are read only when exactly one matches the namespace; with none or
                // several, both lists stay empty.
                if (ckrules.Count == 1)
                {
                    foreach (var ckrule in ckrules)
                        Initialize(XElement.Parse(ckrule.XML));
                }
            }
        }

        public void ExportToFile(string fileName)
        {
            XElement root = ConstructRootElement();

            XDocument doc = new XDocument();
            doc.Add(root);
            doc.Save(fileName);
        }
        /// <summary>
        /// Clearing before reading means that a file which fails to read or parse leaves both lists
        /// empty rather than holding the old rules.
        /// </summary>
        public void ImportFromFile(string fileName, int? reportYear)
        {
            thisExistences.Clear();
            thisExpressions.Clear();

            string fileContents = File.ReadAllText(fileName, Encoding.UTF8);

            // 将检验关系中的报告期替换为具体年份
            XDocument origDoc;
            // With reportYear Y, CurrentPeriod becomes Y, LastPeriod Y-1, BeforePeriod Y-2 and
            // BeforeEveryPeriod Y-3. This is plain text replacement over the whole file, so the
            // words are also replaced inside element names or attribute values. When reportYear is
            // null the text is parsed unchanged.
            if (reportYear.HasValue)
            {
                fileContents = fileContents.Replace("CurrentPeriod", reportYear.ToString()).
                                            Replace("LastPeriod", (reportYear - 1).ToString()).
                                            Replace("BeforePeriod", (reportYear - 2).ToString()).
                                            Replace("BeforeEveryPeriod", (reportYear - 3).ToString());
            }

            origDoc = XDocument.Parse(fileContents);
            Initialize(origDoc.Root);
        }
        /// <summary>
        /// Replaces every part in the check-rule namespace with one freshly serialized part, so
        /// repeated saves leave a single part, which the Document constructor needs in order to
        /// load it back; the result is always true.
        /// </summary>
        public bool SaveToWord(Document doc)
        {
            var parts = doc.CustomXMLParts.SelectByNamespace(SchemNamespace);
            foreach (var part in parts)
            {
                part.Delete();
            }
            doc.CustomXMLParts.Add(this.ToString());
            return true;
        }

        /// <summary>
        /// Reads existence elements, each needing the attribute named by Existence.ElementAtt and
        /// optionally the Context and Regex attributes and a condition child with element and value
        /// attributes. It then reads expression elements. A missing required attribute throws, and
        /// the empty catch stops parsing at that point: entries added before stay in the lists and
        /// the rest are dropped without any error.
        /// </summary>
        private void Initialize(XElement root)
        {
            XNamespace ns = SchemNamespace;

            try
            {
                foreach (XElement ele in root.Elements(Existence.XElement))
                {
                    var existing = new Existence("");
                    existing.Element = ele.Attribute(Existence.ElementAtt).Value;

                    XAttribute att = ele.Attribute(Existence.ContextAtt);
                    if (att != null)
                        existing.Context = att.Value;

                    att = ele.Attribute(Existence.RegexAtt);
                    if (att != null)
                        existing.Regex = att.Value;

                    var condEle = ele.Element(Condition.XElement);
                    if (condEle != null)
                    {
                        var condition = new Condition("", "");
                        condition.Element = condEle.Attribute(Condition.ElementAtt).Value;
                        condition.Value = condEle.Attribute(Condition.ValueAtt).Value;
                        existing.Condition = condition;
                    }

                    thisExistences.Add(existing);
                }

                foreach (XElement ele in root.Elements(Expression.XElement))
                {
                    var expression = new Expression("");
                    // Only the element's concatenated text is kept; attributes and child structure
                    // of an expression element are lost.
                    expression.Element = ele.Value;                    
                    thisExpressions.Add(expression);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
