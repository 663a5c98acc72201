/*
 * Models a report's consistency-check data as one Consistency holding a list of sign entries, and
 * stores it in a Word document's custom XML part or in a file. Each sign is written as an
 * unqualified element named cc_sign_ plus its sign, with its value as text, because the colons in
 * the configured names are replaced by underscores. XbrlConsistency wraps the Consistency in a
 * namespaced root on output, and Initialize looks for unqualified cc_consistency children on
 * input. Text written by ToString or ExportToFile therefore reads back through the Document
 * constructor or ImportFromFile.
 */
using IxlaLix.ReportSystem.WordAddin.Common;
using IxlaLix.ReportSystem.WordAddin.NetOffice;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    //一致性检查中的sign元素转换为该类
    public class ConsistencyCCXml
    {
        private string thisSign;

        public string Sign
        {
            get { return thisSign; }
            set { thisSign = value; }
        }
        private string thisValue;

        public string Value
        {
            get { return thisValue; }
            set { thisValue = value; }
        }


        public ConsistencyCCXml(string sign = "")
        {
            thisSign = sign;
        }
        public ConsistencyCCXml(XElement ele)
        {
            // Strips sign_XElement's length plus one characters, the cc_sign_ prefix that
            // ToXElement adds: a child named cc_sign_Total yields the sign Total. The prefix
            // itself is not checked, and a name shorter than it makes Remove throw
            // ArgumentOutOfRangeException.
            this.thisSign = ele.Name.LocalName.Remove(0,
                XbrlConsistency.sign_XElement.Length + 1);
            this.thisValue = ele.Value;
        }
        public override string ToString()
        {
            XNamespace ns = XbrlConsistency.SchemNamespace;

            // Value must be set before this runs, because assigning null to XElement.Value throws
            // and the sign-only constructor leaves it null.
            XElement ele = new XElement(XbrlConsistency.sign_XElement.Replace(':', '_') +
                "_" + this.thisSign);
            ele.Value = this.thisValue;

            return ele.ToString();
        }
        public XElement ToXElement()
        {
            XNamespace ns = XbrlConsistency.SchemNamespace;

            XElement ele = new XElement(XbrlConsistency.sign_XElement.Replace(':', '_') +
                "_" + this.thisSign);
            ele.Value = this.thisValue;

            return ele;
        }
    }
    //一致性检查中的consistency元素转换为该类
    public class Consistency
    {
        private List<ConsistencyCCXml> thisCCs;

        public List<ConsistencyCCXml> CCs
        {
            get { return thisCCs; }
            set { thisCCs = value; }
        }

        public Consistency()
        {
            thisCCs = new List<ConsistencyCCXml>();
        }
        public Consistency(XElement ele)
        {
            XNamespace ns = XbrlConsistency.SchemNamespace;
            thisCCs = new List<ConsistencyCCXml>();

            // Every child element is taken as a sign entry, whatever its name, in document order.
            foreach (var child in ele.Elements())
            {
                ConsistencyCCXml cc = new ConsistencyCCXml(child);
                this.thisCCs.Add(cc);
            }
        }
        public XElement ToXElement()
        {
            XElement ele = new XElement(XbrlConsistency.consistency_XElement.Replace(':', '_'));

            foreach (var cc in this.thisCCs)
            {
                ele.Add(cc.ToXElement());
            }

            return ele;
        }
    }

    public class XbrlConsistency
    {
        /// <summary>
        /// Namespace URI used to select this data's custom XML parts and to qualify the root
        /// element.
        /// </summary>
        public static string SchemNamespace = "http://www.stats.gov.cn/XBRLConsistency";
        public static string Consistency_NSLocalName = "cvm";
        public static string root_XElement = "cc:consistency";

        //Consistency的根元素
        public static string consistency_XElement = "cc:consistency";
        /// <summary>
        /// Its length plus one fixes how many leading characters ConsistencyCCXml strips from a
        /// sign element's name, so changing it affects both writing and reading.
        /// </summary>
        public static string sign_XElement = "cc:sign";

        private Consistency thisConsistency;

        public Consistency Consistency
        {
            get { return thisConsistency; }
            set { thisConsistency = value; }
        }
        public XbrlConsistency()
        {
            thisConsistency = new Consistency();
        }

        public override string ToString()
        {
            XElement root = ConstructRootElement();

            XDocument doc = new XDocument();
            doc.Add(root);

            return doc.ToString();
        }
        private XElement ConstructRootElement()
        {
            XNamespace ns = SchemNamespace;

            // Only the root is in the namespace, declared under the cvm prefix; the consistency
            // element and its signs stay unqualified. Root and child share the local name
            // cc_consistency but differ by namespace, and Initialize matches only the unqualified
            // child.
            XElement root = new XElement(ns + root_XElement.Replace(':', '_'),
            new XAttribute(XNamespace.Xmlns + Consistency_NSLocalName, ns.NamespaceName));

            root.Add(thisConsistency.ToXElement());

            return root;
        }

        public XbrlConsistency(Document doc)
        {
            thisConsistency = new Consistency();
            using (var parts = doc.CustomXMLParts)
            {
                var consis = parts.SelectByNamespace(SchemNamespace);
                // Loads only when exactly one part matches; otherwise the Consistency stays empty.
                if (consis.Count == 1)
                {
                    foreach (var part in consis)
                        Initialize(XElement.Parse(part.XML));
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
        public void ImportFromFile(string fileName)
        {
            // Reset after loading, so a file without a consistency element leaves an empty list
            // instead of the previous entries, and one that fails to load keeps them.
            XDocument doc = XDocument.Load(fileName);
            thisConsistency.CCs = new List<ConsistencyCCXml>();

            Initialize(doc.Root);
        }
        /// <summary>
        /// Deletes every existing part in the namespace before adding the new one, keeping a single
        /// part so the Document constructor's exactly-one check can find it; always returns true.
        /// </summary>
        public bool SaveToWord(Document doc)
        {
            using (var parts = doc.CustomXMLParts)
            {
                var converts = parts.SelectByNamespace(SchemNamespace);
                foreach (var convert in converts)
                {
                    convert.Delete();
                }
                parts.Add(this.ToString());
            }

            return true;
        }

        /// <summary>
        /// Each matching child replaces thisConsistency, so with several consistency elements the
        /// last one wins. An exception, such as a sign name too short to strip, is swallowed: the
        /// element being built is dropped, later ones are not read, and the previous Consistency
        /// remains.
        /// </summary>
        private void Initialize(XElement root)
        {
            XNamespace ns = SchemNamespace;

            try
            {
                foreach (XElement ele in root.Elements(consistency_XElement.Replace(':', '_')))
                {
                    Consistency consis = new Consistency(ele);
                    this.thisConsistency = consis;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
