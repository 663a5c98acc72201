/*
 * Holds a report's XBRL rule set (links, options, selects, suits and groups) and moves it between
 * an object model, an XML string, an XML file and a custom XML part inside a Word document. Each
 * rule class reads itself from an XElement and writes itself back with ToXElement, and XbrlRule
 * walks the root element's direct children, matched by namespace, to build its five lists. Writing
 * goes the other way: ConstructRootElement asks every item for its element and appends them in a
 * fixed type order. The element and attribute names, and the namespace that ties them together,
 * are the public static strings on XbrlRule.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    //每一条rule代表一个业务规则，这条规则可能对应着一条或多条元数据
    public partial class RulerUnit
    {
        /// <summary>
        /// Value and Type, which only this file has; CC, reading and writing are in the built
        /// XbrlRule.cs, which stores CC alone.
        /// </summary>
        private string thisValue;
        private string thisType;

        public string Value
        {
            get { return thisValue; }
            set { thisValue = value; }
        }
        public string Type
        {
            get { return thisType; }
            set { thisType = value; }
        }
        /// <summary>
        /// All three arguments are optional, so a bare new RulerUnit() starts with empty Value,
        /// Type and CC rather than nulls.
        /// </summary>
        public RulerUnit(string value = "", string type = "", string cc = "")
        {
            thisValue = value;
            thisType = type;
            thisCC = cc;
        }
    }


    //select:适用于审计报告
    //一套审计报告可能有内资审计报告和外资审计报告，内资审计和外资审计报告中所对应的数据根本就不同，需要根据parent cc来选择
    public partial class RulerPart
    {
        /// <summary>
        /// Visible and Units, which only this file has; the rest of the part is in the built
        /// XbrlRule.cs.
        /// </summary>
        private int thisVisible;
        private List<RulerUnit> thisUnits;

        public int Visible
        {
            get { return thisVisible; }
            set { thisVisible = value; }
        }
        public List<RulerUnit> Units
        {
            get { return thisUnits; }
            set { thisUnits = value; }
        }

        /// <summary>
        /// Visible starts at 1. When a units list is passed, that same list object is kept, so
        /// later changes made through the caller's reference show up in this part.
        /// </summary>
        public RulerPart(string cc = "", List<RulerUnit> units = null)
        {
            thisCC = cc;
            thisItemList = new List<string>();
            thisVisible = 1;
            thisUnits = new List<RulerUnit>();
            if (units != null)
                thisUnits = units;
            else
                thisUnits = new List<RulerUnit>();

        }
    }

    /// <summary>
    /// One option rule: a CC naming the metadata it applies to, a Visible flag, and the units under
    /// it.
    /// </summary>
    public class RulerOption
    {
        private string thisCC;       //哪一个元数据对应着Option
        private int thisVisible;    //删除pdf文件时，是否把相关的数据删除，从2.1.0.186开始，工具箱不再使用这个属性

        private List<RulerUnit> thisUnits;

        public string CC
        {
            get { return thisCC; }
            set { thisCC = value; }
        }
        public int Visible
        {
            get { return thisVisible; }
            set { thisVisible = value; }
        }
        public List<RulerUnit> Units
        {
            get { return thisUnits; }
            set { thisUnits = value; }
        }

        /// <summary>
        /// Visible defaults to 1 here, the same default the XML constructor uses when the attribute
        /// is absent.
        /// </summary>
        public RulerOption(string cc = "")
        {
            thisCC = cc;
            thisVisible = 1;
            thisUnits = new List<RulerUnit>();
        }

        /// <summary>
        /// Reads an option element and its direct unit children in the rule namespace; units with
        /// no namespace or another one are skipped.
        /// </summary>
        public RulerOption(XElement ele)
        {
            XNamespace ns = XbrlRule.SchemNamespace;

            // CC is required: with no CC attribute, Attribute returns null and reading Value
            // throws, which aborts the load of the whole rule set inside Initialize.
            thisCC = ele.Attribute(XbrlRule.cc_Attribute).Value;
            // A missing Visible means 1; a present but non-integer value makes int.Parse throw.
            if (ele.Attribute(XbrlRule.visible_Attribute) == null)
                thisVisible = 1;
            else
                thisVisible = int.Parse(ele.Attribute(XbrlRule.visible_Attribute).Value);

            thisUnits = new List<RulerUnit>();
            var items = ele.Elements(ns + XbrlRule.unit_XElement);
            foreach (var prt in items)
            {
                RulerUnit unit = new RulerUnit(prt);
                thisUnits.Add(unit);
            }
        }

        public override string ToString()
        {
            return ToXElement().ToString();
        }

        /// <summary>
        /// Builds the option element with CC and Visible attributes followed by one child per unit,
        /// in list order, so the constructor above can read it back.
        /// </summary>
        public XElement ToXElement()
        {
            XNamespace ns = XbrlRule.SchemNamespace;
            XElement root = new XElement(ns + XbrlRule.option_XElement);

            // SetAttributeValue drops the attribute when given null, so a null CC is written
            // without a CC attribute and would then fail to read back.
            root.SetAttributeValue(XbrlRule.cc_Attribute, thisCC);
            root.SetAttributeValue(XbrlRule.visible_Attribute, thisVisible);

            foreach (RulerUnit unit in thisUnits)
            {
                root.Add(unit.ToXElement());
            }
            return root;
        }
    }

    /// <summary>
    /// One group rule: like an option but with an extra Name attribute.
    /// </summary>
    public class RulerGroup
    {
        private string thisCC;       //对于制造商审计报告而言，元数据OBJECT中存放的是在Word的文件路径，这样设计主要为以下类型服务：所有的银行
        private int thisVisible;
        private string thisName;
        private List<RulerUnit> thisUnits;

        public string CC
        {
            get { return thisCC; }
            set { thisCC = value; }
        }
        public int Visible
        {
            get { return thisVisible; }
            set { thisVisible = value; }
        }
        public string Name
        {
            get { return thisName; }
            set { thisName = value; }
        }
        public List<RulerUnit> Units
        {
            get { return thisUnits; }
            set { thisUnits = value; }
        }
        public RulerGroup(string cc = "")
        {
            thisCC = cc;
            thisVisible = 1;
            thisName = "";
            thisUnits = new List<RulerUnit>();
        }

        /// <summary>
        /// Reads the same layout as RulerOption, plus an optional Name attribute.
        /// </summary>
        public RulerGroup(XElement ele)
        {
            XNamespace ns = XbrlRule.SchemNamespace;

            thisCC = ele.Attribute(XbrlRule.cc_Attribute).Value;
            if (ele.Attribute(XbrlRule.visible_Attribute) == null)
                thisVisible = 1;
            else
                thisVisible = int.Parse(ele.Attribute(XbrlRule.visible_Attribute).Value);
            // An absent Name becomes an empty string, so Name is never null after loading from
            // XML.
            if (ele.Attribute(XbrlRule.name_Attribute) == null)
                thisName = "";
            else
                thisName = ele.Attribute(XbrlRule.name_Attribute).Value;

            thisUnits = new List<RulerUnit>();
            var items = ele.Elements(ns + XbrlRule.unit_XElement);
            foreach (var prt in items)
            {
                RulerUnit unit = new RulerUnit(prt);
                thisUnits.Add(unit);
            }
        }


        public override string ToString()
        {
            return ToXElement().ToString();
        }

        public XElement ToXElement()
        {
            XNamespace ns = XbrlRule.SchemNamespace;
            XElement root = new XElement(ns + XbrlRule.group_XElement);

            root.SetAttributeValue(XbrlRule.cc_Attribute, thisCC);
            root.SetAttributeValue(XbrlRule.visible_Attribute, thisVisible);
            // Name is always written; an empty name comes out as Name="", which reads back as the
            // same empty string.
            root.SetAttributeValue(XbrlRule.name_Attribute, thisName);

            foreach (RulerUnit unit in thisUnits)
            {
                root.Add(unit.ToXElement());
            }
            return root;
        }
    }


    /// <summary>
    /// The rule set as a whole: five lists of rules plus the shared XML names used by every rule
    /// class.
    /// </summary>
    public class XbrlRule
    {
        /// <summary>
        /// Serves both as the namespace of every rule element and as the key for finding the rule
        /// part among a Word document's custom XML parts.
        /// </summary>
        public static string SchemNamespace = "http://www.ciphersafe.com/saas/xbrl/company_constraint/2012.03.31";
        public static string Rule_NSLocalName = "constraint";
        
        public static string fromCC_Attribute = "FromCC";
        public static string toCC_Attribute = "ToCC";
        public static string value_Attribute = "Value";
        public static string cc_Attribute = "CC";
        public static string type_Attribute = "Type";
        public static string checkbox_Attribute = "CheckBox";
        public static string path_Attribute = "Path";
        public static string label_Attribute = "Label";
        public static string name_Attribute = "Name";
        public static string tupleName_Attribute = "TupleName";
        public static string visible_Attribute = "Visible";
        public static string serial_Attribute = "Serial";

        /// <summary>
        /// root_XElement names the outer element; the others name the child elements that
        /// Initialize and ConstructRootElement look for.
        /// </summary>
        public static string root_XElement = "constraints";
        public static string link_XElement = "link";
        public static string option_XElement = "option";
        public static string select_XElement = "select";
        public static string item_XElement = "item";
        public static string suit_XElement = "suit";
        public static string group_XElement = "group";
        public static string unit_XElement = "unit";
        public static string part_XElement = "part";


        /// <summary>
        /// Every constructor replaces these nulls with empty lists before anything is read.
        /// </summary>
        private List<RulerLink> thisLinks = null;
        private List<RulerOption> thisOptions = null;
        private List<RulerSelect> thisSelects = null;
        private List<RulerSuit> thisSuits = null;
        private List<RulerGroup> thisGroups = null;


        public List<RulerLink> RulerLinks
        {
            get { return thisLinks; }
            set { thisLinks = value; }
        }
        public List<RulerOption> RulerOptions
        {
            get { return thisOptions; }
            set { thisOptions = value; }
        }
        public List<RulerSelect> RulerSelects
        {
            get { return thisSelects; }
            set { thisSelects = value; }
        }
        public List<RulerSuit> RulerSuits
        {
            get { return thisSuits; }
            set { thisSuits = value; }
        }
        public List<RulerGroup> RulerGroups
        {
            get { return thisGroups; }
            set { thisGroups = value; }
        }

        public XbrlRule()
        {
            thisLinks = new List<RulerLink>();
            thisOptions = new List<RulerOption>();
            thisSuits =new List<RulerSuit> ();
            thisGroups = new List<RulerGroup>();
            thisSelects = new List<RulerSelect>();
        }

        /// <summary>
        /// XElement.Parse runs before Initialize's try block, so malformed XML throws to the caller
        /// instead of yielding an empty rule set.
        /// </summary>
        public XbrlRule(string xml)
        {
            thisLinks = new List<RulerLink>();
            thisOptions = new List<RulerOption>();
            thisSuits = new List<RulerSuit>();
            thisGroups = new List<RulerGroup>();
            thisSelects = new List<RulerSelect>();

            Initialize(XElement.Parse(xml));
        }

        /// <summary>
        /// XDocument.ToString writes the document without an XML declaration; the same string is
        /// what SaveToWord stores in Word.
        /// </summary>
        public override string ToString()
        {
            XElement root = ConstructRootElement();
            XDocument doc = new XDocument();

            doc.Add(root);
            return doc.ToString();
        }

        /// <summary>
        /// Children are emitted grouped by type (links, options, selects, suits, groups). Original
        /// interleaving across types is therefore not kept, but order within each type is.
        /// </summary>
        private XElement ConstructRootElement()
        {
            XNamespace ns = SchemNamespace;
            // Declares the namespace with the "constraint" prefix on the root, so child elements
            // serialize with that prefix instead of repeating the namespace URI.
            XElement root = new XElement(ns + root_XElement,
                new XAttribute(XNamespace.Xmlns + Rule_NSLocalName, ns.NamespaceName));

            foreach (RulerLink link in thisLinks)
            {
                root.Add(link.ToXElement());
            }
            foreach (RulerOption option in thisOptions)
            {
                root.Add(option.ToXElement());
            }
            foreach (RulerSelect select in thisSelects)
            {
                root.Add(select.ToXElement());
            }
            foreach (RulerSuit suit in thisSuits)
            {
                root.Add(suit.ToXElement());
            }
            foreach (RulerGroup group in thisGroups)
            {
                root.Add(group.ToXElement());
            }
            return root;
        }


        /// <summary>
        /// Loads the rule set stored in a Word document's custom XML parts.
        /// </summary>
        public XbrlRule(Document doc)
        {
            thisLinks = new List<RulerLink>();
            thisOptions = new List<RulerOption>();
            thisSelects = new List<RulerSelect>();
            thisSuits = new List<RulerSuit>();
            thisGroups = new List<RulerGroup>();

            using (NetOffice.OfficeApi.CustomXMLParts parts = doc.CustomXMLParts)
            {
                NetOffice.OfficeApi.CustomXMLParts ruleParts = parts.SelectByNamespace(XbrlRule.SchemNamespace);
                // Only exactly one matching part is loaded. With none, or with several, the rule
                // set stays empty and no error is raised.
                if (ruleParts.Count == 1)
                {
                    foreach (NetOffice.OfficeApi.CustomXMLPart part in ruleParts)
                        Initialize(XElement.Parse(part.XML));
                }
            }
        }

        /// <summary>
        /// 输出到xml文件中
        /// </summary>
        /// <param name="fileName"></param>
        public void ExportToFile(string fileName)
        {

            // XDocument.Save writes the XML declaration and replaces any existing file at
            // fileName.
            XElement root = ConstructRootElement();
            XDocument doc = new XDocument();

            doc.Add(root);
            doc.Save(fileName);
        }
        /// <summary>
        /// 溶上传的文件中载入到xml文件中
        /// </summary>
        /// <param name="fileName"></param>
        public void ImportFromFile(string fileName)
        {
            // The lists are cleared first because Initialize only appends; without this an import
            // would add to the rules already held.
            thisLinks.Clear();
            thisOptions.Clear();
            thisSelects.Clear();
            thisSuits.Clear();
            thisGroups.Clear();

            // A missing or unreadable file throws here, after the lists were cleared, leaving the
            // rule set empty.
            XDocument doc = XDocument.Load(fileName);
            Initialize(doc.Root);
        }
        /// <summary>
        /// Replaces whatever rule parts the document holds with a single part built from ToString.
        /// </summary>
        public bool SaveToWord(Document doc)
        {
            using (NetOffice.OfficeApi.CustomXMLParts parts = doc.CustomXMLParts)
            {
                NetOffice.OfficeApi.CustomXMLParts ruleParts = parts.SelectByNamespace(XbrlRule.SchemNamespace);
                // Deleting every part in the namespace first keeps the document at one rule part,
                // which is the case the Word constructor accepts.
                foreach (NetOffice.OfficeApi.CustomXMLPart part in ruleParts)
                {
                    part.Delete();
                }

                // The new part carries the namespace declared on the root, so a later
                // SelectByNamespace finds it.
                parts.Add(this.ToString());
            }

            // True is returned whenever no exception was thrown; failures surface only as
            // exceptions.
            return true;
        }

        /// <summary>
        /// Appends rules from the root's direct children that are in the rule namespace, one type
        /// at a time in the same order ConstructRootElement writes them.
        /// </summary>
        private void Initialize(XElement root)
        {
            XNamespace ns = SchemNamespace;

            // Any exception while reading ends the load quietly: rules already added stay in their
            // lists and the remaining elements are not read. For example, a bad Visible on the
            // second option keeps all links and the first option, but no selects, suits or groups.
            try
            {
                var links = root.Elements(ns + link_XElement);
                foreach (XElement ele in links)
                {
                    RulerLink link = new RulerLink(ele);
                    thisLinks.Add(link);
                }
                var options = root.Elements(ns + option_XElement);
                foreach (XElement ele in options)
                {
                    RulerOption option = new RulerOption(ele);
                    thisOptions.Add(option);
                }
                var selects = root.Elements(ns + select_XElement);
                foreach (XElement ele in selects)
                {
                    RulerSelect select = new RulerSelect(ele);
                    thisSelects.Add(select);
                }
                var suits = root.Elements(ns + suit_XElement);
                foreach (XElement ele in suits)
                {
                    RulerSuit suit = new RulerSuit(ele);
                    thisSuits.Add(suit);
                }
                var groups = root.Elements(ns + group_XElement);
                foreach (XElement ele in groups)
                {
                    RulerGroup group = new RulerGroup(ele);
                    thisGroups.Add(group);
                }
            }
            catch (Exception)
            {
            }
        }



    }
}
