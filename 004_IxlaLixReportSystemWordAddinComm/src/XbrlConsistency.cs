/*
 * Keeps a list of sign/value pairs and moves it between memory, an XML file and the custom XML
 * parts of a Word document. ConsistencyCCXml is one pair, written as an element named "sign_" plus
 * the sign. Consistency is the ordered list of pairs, written as a consistency element.
 * XbrlConsistency wraps that element in a root element of SchemNamespace declared with the cons
 * prefix. Reads from Word or from a file go through Initialize, writes go through
 * ConstructRootElement, and only the root element carries a namespace.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NetOffice.OfficeApi;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class ConsistencyCCXml
    {
        private string thisSign;
        public string Sign
        {
            get { return this.thisSign; }
            set { this.thisSign = value; }
        }

        private string thisValue;
        public string Value
        {
            get { return this.thisValue; }
            set { this.thisValue = value; }
        }


        /// <summary>
        /// Value stays null here; the XElement Value setter throws ArgumentNullException on null,
        /// so Value must be set before ToString or ToXElement.
        /// </summary>
        public ConsistencyCCXml(string sign = "")
        {
            this.thisSign = sign;
        }

        /// <summary>
        /// Drops the first sign_XElement.Length + 1 characters of the local name, which is 4 + 1 =
        /// 5 for "sign". The sign is whatever follows that prefix text and one separator
        /// character. A local name shorter than 5 throws ArgumentOutOfRangeException.
        /// </summary>
        public ConsistencyCCXml(XElement ele)
        {
            this.thisSign = ele.Name.LocalName.Remove(0, XbrlConsistency.sign_XElement.Length + 1);
            this.thisValue = ele.Value;
        }

        public override string ToString()
        {
            XNamespace nameSpace = XbrlConsistency.SchemNamespace;
            // Sign "A1" with value "5" gives <sign_A1>5</sign_A1>, which the XElement constructor
            // reads back as sign "A1". A sign with characters not allowed in an XML name makes the
            // name conversion throw.
            XElement eleCT = new XElement(XbrlConsistency.sign_XElement + "_" + this.thisSign) { Value = this.thisValue };
            return eleCT.ToString();
        }

        public XElement ToXElement()
        {
            XNamespace nameSpace = XbrlConsistency.SchemNamespace;
            XElement eleCT = new XElement(XbrlConsistency.sign_XElement + "_" + this.thisSign) { Value = this.thisValue };
            return eleCT;
        }

    }

    public class Consistency
    {
        private List<ConsistencyCCXml> thisCCs;
        public List<ConsistencyCCXml> CCs
        {
            get { return this.thisCCs; }
            set { this.thisCCs = value; }
        }


        public Consistency()
        {
            this.thisCCs = new List<ConsistencyCCXml>();
        }

        /// <summary>
        /// Every child element becomes a pair, whatever its name, in document order; one child with
        /// too short a name throws and no Consistency is built.
        /// </summary>
        public Consistency(XElement ele)
        {
            XNamespace nameSpace = XbrlConsistency.SchemNamespace;
            this.thisCCs = new List<ConsistencyCCXml>();
            foreach (XElement eleCT in ele.Elements())
            {
                ConsistencyCCXml ct = new ConsistencyCCXml(eleCT);
                this.thisCCs.Add(ct);
            }
        }
        public XElement ToXElement()
        {
            // One child per pair in list order; an empty list gives an empty consistency element.
            XElement eleCT = new XElement(XbrlConsistency.consistency_XElement);
            foreach (ConsistencyCCXml ct in this.thisCCs)
            {
                eleCT.Add(ct.ToXElement());
            }
            return eleCT;
        }
    }

    public class XbrlConsistency
    {
        /// <summary>
        /// Serves both as the root element's namespace and as the key for finding this data among a
        /// document's custom XML parts.
        /// </summary>
        public static string SchemNamespace = @"http://xbrl.prilato-soft.com.cn/schema/2014-09-02/consistency";
        public static string Consistency_NSLocalName = @"cons";

        public static string root_XElement = @"root";
        public static string consistency_XElement = @"consistency";
        public static string sign_XElement = @"sign";

        private Consistency thisConsistency;
        public Consistency Consistency
        {
            get { return this.thisConsistency; }
            set { this.thisConsistency = value; }
        }


        public XbrlConsistency()
        {
            this.thisConsistency = new Consistency();
        }

        public override string ToString()
        {
            XElement eleRoot = ConstructRootElement();
            XDocument xDoc = new XDocument();
            xDoc.Add(eleRoot);
            return xDoc.ToString();
        }

        private XElement ConstructRootElement()
        {
            XNamespace nameSpace = XbrlConsistency.SchemNamespace;
            // initilize xml's root.
            XElement eleRuler = new XElement(nameSpace + XbrlConsistency.root_XElement, new XAttribute(XNamespace.Xmlns + XbrlConsistency.Consistency_NSLocalName, nameSpace.NamespaceName));
            eleRuler.Add(this.thisConsistency.ToXElement());
            return eleRuler;
        }

        /// <summary>
        /// Data is loaded only when exactly one custom XML part uses SchemNamespace; with none or
        /// several, an empty Consistency is kept.
        /// </summary>
        public XbrlConsistency(Document doc)
        {
            this.thisConsistency = new Consistency();
            using (CustomXMLParts customXmlParts = doc.CustomXMLParts)
            {
                CustomXMLParts selectedParts = customXmlParts.SelectByNamespace(SchemNamespace);
                if (selectedParts.Count == 1)
                {
                    foreach (CustomXMLPart part in selectedParts)
                    {
                        this.Initialize(XElement.Parse(part.XML));
                    }
                }
            }
        }


        public void ExportToFile(string fileName)
        {
            XElement eleRulerXml = this.ConstructRootElement();
            XDocument xDoc = new XDocument();
            xDoc.Add(eleRulerXml);
            xDoc.Save(fileName);
        }

        public void ImportFromFile(string fileName)
        {
            // The list is emptied once the file is read. If Load throws, the previous entries
            // are kept, and a file without a consistency element leaves the list empty.
            XDocument xDoc = XDocument.Load(fileName);
            this.thisConsistency.CCs = new List<ConsistencyCCXml>();
            this.Initialize(xDoc.Root);
        }

        /// <summary>
        /// Every part in SchemNamespace is deleted before the new one is added, so afterwards the
        /// document holds the single part the Document constructor needs. Returns true whenever it
        /// returns; errors from Word propagate.
        /// </summary>
        public bool SaveToWord(Document doc)
        {
            using (CustomXMLParts customXmlParts = doc.CustomXMLParts)
            {
                CustomXMLParts selectedParts = customXmlParts.SelectByNamespace(SchemNamespace);
                foreach (CustomXMLPart cxp in selectedParts)
                {
                    cxp.Delete();
                }
                customXmlParts.Add(this.ToString());
            }
            return true;
        }

        /// <summary>
        /// Each unqualified consistency child of root replaces the held Consistency, so the last
        /// one wins and none leaves it unchanged. An exception while building is discarded, keeping
        /// whatever Consistency was set before.
        /// </summary>
        private void Initialize(XElement root)
        {
            XNamespace nameSpace = XbrlConsistency.SchemNamespace;
            try
            {
                foreach (var consistency in root.Elements(XbrlConsistency.consistency_XElement))
                {
                    Consistency thisConsistency = new Consistency(consistency);
                    this.thisConsistency = thisConsistency;
                }
            }
            catch (Exception)
            { }
        }
    }
}
