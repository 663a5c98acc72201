using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    //每一条rule代表一个业务规则，这条规则可能对应着一条或多条元数据
    public class RulerUnit
    {
        /// <summary>
        /// One unit holds three strings, Value, Type and CC, and is written as a unit element
        /// carrying all three attributes.
        /// </summary>
        private string thisValue;
        private string thisType;
        private string thisCC;   // 用于验证元数据在一组元数据中的顺序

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
        public string CC
        {
            get { return thisCC; }
            set { thisCC = value; }
        }
        public RulerUnit(string value = "", string type = "", string cc = "")
        {
            thisValue = value;
            thisType = type;
            thisCC = cc;
        }

        public RulerUnit(XElement ele)
        {
            XNamespace ns = XbrlRule.SchemNamespace;
            // Every attribute is optional here. Each missing one becomes "", so none of the three
            // fields is null after reading.
            if (ele.Attribute(XbrlRule.value_Attribute) == null)
                thisValue = "";
            else
                thisValue = ele.Attribute(XbrlRule.value_Attribute).Value;
            if (ele.Attribute(XbrlRule.type_Attribute) == null)
                thisType = "";
            else
                thisType = ele.Attribute(XbrlRule.type_Attribute).Value;
            if (ele.Attribute(XbrlRule.cc_Attribute) == null)
                thisCC = "";
            else
                thisCC = ele.Attribute(XbrlRule.cc_Attribute).Value;
        }
        public override string ToString()
        {
            return ToXElement().ToString();
        }


        public XElement ToXElement()
        {
            XNamespace ns = XbrlRule.SchemNamespace;
            XElement root = new XElement(ns + XbrlRule.unit_XElement);
            // SetAttributeValue leaves out an attribute whose value is null, and the reading
            // constructor turns a missing attribute into "". So a null Value, Type or CC comes
            // back as an empty string after a round trip.
            root.SetAttributeValue(XbrlRule.value_Attribute, thisValue);
            root.SetAttributeValue(XbrlRule.type_Attribute, thisType);
            root.SetAttributeValue(XbrlRule.cc_Attribute, thisCC);
            return root;
        }
    }


    //suit:不同的套装，如：报名存本币合并资产负债表，报名存本币个别资产负债表，报名存外币合并资产负债表等
    //这种套装是互斥的，在XBRL2PDF程序中，这种套装被放在Option中
    public class RulerSuit
    {
        /// <summary>
        /// A suit is written as a suit element with CC, Visible and its unit children. Both
        /// constructors create the unit list, but the setter can replace it with any list.
        /// </summary>
        private string thisCC;       //哪一个元数据对应着Suit
        private int thisVisible;    //删除pdf文件时，是否把相关的数据删除，从2.1.0.186开始，工具箱不再使用这个属性

        private List<RulerUnit> thisUnits = null;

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

        public RulerSuit(string cc = "")
        {
            thisCC = cc;
            thisVisible = 1;                //暂时没有应用
            thisUnits = new List<RulerUnit>();
        }

        public RulerSuit(XElement ele)
        {
            XNamespace ns = XbrlRule.SchemNamespace;

            // CC is required. A missing attribute throws NullReferenceException, which Initialize
            // catches before it stops loading.
            thisCC = ele.Attribute(XbrlRule.cc_Attribute).Value;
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

        public XElement ToXElement()
        {
            XNamespace ns = XbrlRule.SchemNamespace;
            XElement root = new XElement(ns + XbrlRule.suit_XElement);

            root.SetAttributeValue(XbrlRule.cc_Attribute, thisCC);
            root.SetAttributeValue(XbrlRule.visible_Attribute, thisVisible);

            foreach (RulerUnit unit in thisUnits)
            {
                root.Add(unit.ToXElement());
            }
            return root;
        }
    }


    //select:适用于审计报告
    //一套审计报告可能有内资审计报告和外资审计报告，内资审计和外资审计报告中所对应的数据根本就不同，需要根据parent cc来选择
    public class RulerPart
    {
        /// <summary>
        /// A part is written as a part element with CC, Visible and unit children, and it is only
        /// read from inside a select.
        /// </summary>
        private string thisCC;       //哪一个元数据对应着RulerSelect
        private int thisVisible;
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

        public RulerPart(string cc = "", List<RulerUnit> units = null)
        {
            thisCC = cc;
            thisVisible = 1;
            thisUnits = new List<RulerUnit>();
            // The passed list is kept by reference, not copied, so later changes the caller makes
            // to it show up in this part.
            if (units != null)
                thisUnits = units;
            else
                thisUnits = new List<RulerUnit>();

        }

        public RulerPart(XElement ele)
        {
            XNamespace ns = XbrlRule.SchemNamespace;

            thisCC = ele.Attribute(XbrlRule.cc_Attribute).Value;
            // A part read from XML without a Visible attribute gets 0. The constructor above and
            // the other rule kinds default to 1 instead.
            if (ele.Attribute(XbrlRule.visible_Attribute) == null)
                thisVisible = 0;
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

        public XElement ToXElement()
        {
            XNamespace ns = XbrlRule.SchemNamespace;
            XElement root = new XElement(ns + XbrlRule.part_XElement);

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
    /// select：定本制审计报告某些元数据有选择
    /// </summary>
    public class RulerSelect
    {
        /// <summary>
        /// A select holds parts instead of units, and is written as a select element with CC and
        /// Serial.
        /// </summary>
        private string thisCC;       //部分本制审计报告的数据，从制造商采集系统来源，其中有几个核心指标需要验证原币和本币是否平衡
        //这种情况就必须对多个（一般是2个）元数据选择，在这种情况下，保存外币的元数据为RulerSelect，保存人民币的元数据为RulerSelectElse
        private int thisSelectSerial;
        private List<RulerPart> thisParts;

        public string CC
        {
            get { return thisCC; }
            set { thisCC = value; }
        }
        public int SelectSerial
        {
            get { return thisSelectSerial; }
            set { thisSelectSerial = value; }
        }
        public List<RulerPart> Parts
        {
            get { return thisParts; }
            set { thisParts = value; }
        }

        public RulerSelect(string cc = "")
        {
            thisCC = cc;
            thisSelectSerial = -1;
            thisParts = new List<RulerPart>();
        }

        public RulerSelect(XElement ele)
        {
            XNamespace ns = XbrlRule.SchemNamespace;

            thisCC = ele.Attribute(XbrlRule.cc_Attribute).Value;
            // A missing Serial reads as -1, the same value the other constructor uses, and it is
            // always written back.
            if (ele.Attribute(XbrlRule.serial_Attribute) == null)
                thisSelectSerial = -1;
            else
                thisSelectSerial = int.Parse(ele.Attribute(XbrlRule.serial_Attribute).Value);

            thisParts = new List<RulerPart>();
            // Only part children in the schema namespace are read. Elements with other names or
            // namespaces are ignored, and the same holds for unit children in the other rule
            // kinds.
            var items = ele.Elements(ns + XbrlRule.part_XElement);
            foreach (var prt in items)
            {
                RulerPart unit = new RulerPart(prt);
                thisParts.Add(unit);
            }
        }

        public override string ToString()
        {
            return ToXElement().ToString();
        }

        public XElement ToXElement()
        {
            XNamespace ns = XbrlRule.SchemNamespace;
            XElement root = new XElement(ns + XbrlRule.select_XElement);

            root.SetAttributeValue(XbrlRule.cc_Attribute, thisCC);
            root.SetAttributeValue(XbrlRule.serial_Attribute, thisSelectSerial);

            foreach (RulerPart unit in thisParts)
            {
                root.Add(unit.ToXElement());
            }

            return root;
        }



    }

    /// <summary>
    /// An option has the same shape as a suit, written under the option element name. Visible
    /// defaults to 1 both when constructed and when the attribute is missing.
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

        public RulerOption(string cc = "")
        {
            thisCC = cc;
            thisVisible = 1;
            thisUnits = new List<RulerUnit>();
        }

        public RulerOption(XElement ele)
        {
            XNamespace ns = XbrlRule.SchemNamespace;

            thisCC = ele.Attribute(XbrlRule.cc_Attribute).Value;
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

        public XElement ToXElement()
        {
            XNamespace ns = XbrlRule.SchemNamespace;
            XElement root = new XElement(ns + XbrlRule.option_XElement);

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
    /// A group is the only kind with a Name. A missing Name reads as "", and Name is always written
    /// back.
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

        public RulerGroup(XElement ele)
        {
            XNamespace ns = XbrlRule.SchemNamespace;

            thisCC = ele.Attribute(XbrlRule.cc_Attribute).Value;
            if (ele.Attribute(XbrlRule.visible_Attribute) == null)
                thisVisible = 1;
            else
                thisVisible = int.Parse(ele.Attribute(XbrlRule.visible_Attribute).Value);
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
            root.SetAttributeValue(XbrlRule.name_Attribute, thisName);

            foreach (RulerUnit unit in thisUnits)
            {
                root.Add(unit.ToXElement());
            }
            return root;
        }
    }


    /// <summary>
    /// Holds the whole rule set as five lists, loaded from a string, a Word document or a file, and
    /// saved to a Word document or a file. Every constructor creates all five lists, so none is
    /// null unless a setter replaces it.
    /// </summary>
    public class XbrlRule
    {
        /// <summary>
        /// These names are public and writable. Changing one changes both what is written and what
        /// is looked for on read, so documents and files saved under the old names would load
        /// empty. SchemNamespace also selects the custom XML part inside a Word document.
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

        public static string root_XElement = "constraints";
        public static string link_XElement = "link";
        public static string option_XElement = "option";
        public static string select_XElement = "select";
        public static string item_XElement = "item";
        public static string suit_XElement = "suit";
        public static string group_XElement = "group";
        public static string unit_XElement = "unit";
        public static string part_XElement = "part";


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

        public XbrlRule(string xml)
        {
            thisLinks = new List<RulerLink>();
            thisOptions = new List<RulerOption>();
            thisSuits = new List<RulerSuit>();
            thisGroups = new List<RulerGroup>();
            thisSelects = new List<RulerSelect>();

            // XElement.Parse throws on malformed XML before Initialize runs, and that exception is
            // not caught here.
            Initialize(XElement.Parse(xml));
        }

        public override string ToString()
        {
            XElement root = ConstructRootElement();
            XDocument doc = new XDocument();

            doc.Add(root);
            // XDocument.ToString leaves out the XML declaration. SaveToWord stores this string as
            // the custom XML part.
            return doc.ToString();
        }

        private XElement ConstructRootElement()
        {
            XNamespace ns = SchemNamespace;
            // Declares the "constraint" prefix for the schema namespace on the root, so child
            // elements are written with that prefix instead of repeating an xmlns attribute each
            // time.
            XElement root = new XElement(ns + root_XElement,
                new XAttribute(XNamespace.Xmlns + Rule_NSLocalName, ns.NamespaceName));

            // Elements are written grouped by kind in this order. Initialize reads each kind
            // separately, so order within a kind survives a round trip but any interleaving across
            // kinds does not.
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


        public XbrlRule(Document doc)
        {
            thisLinks = new List<RulerLink>();
            thisOptions = new List<RulerOption>();
            thisSelects = new List<RulerSelect>();
            thisSuits = new List<RulerSuit>();
            thisGroups = new List<RulerGroup>();

            // The parts collection is disposed when the using block ends, whether or not rules
            // were loaded.
            using (NetOffice.OfficeApi.CustomXMLParts parts = doc.CustomXMLParts)
            {
                NetOffice.OfficeApi.CustomXMLParts ruleParts = parts.SelectByNamespace(XbrlRule.SchemNamespace);
                // Only a document holding exactly one part in the rule namespace is loaded. With
                // none, or with several, the lists stay empty and no error is raised.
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

            XElement root = ConstructRootElement();
            XDocument doc = new XDocument();

            doc.Add(root);
            // Save writes the XML declaration. ImportFromFile can read the file back.
            doc.Save(fileName);
        }
        /// <summary>
        /// 溶上传的文件中载入到xml文件中
        /// </summary>
        /// <param name="fileName"></param>
        public void ImportFromFile(string fileName)
        {
            // Initialize only appends, so the lists are emptied first; otherwise an import would
            // add to the rules already held. If Load then throws for a missing file or bad XML,
            // the lists are left empty and the exception reaches the caller.
            thisLinks.Clear();
            thisOptions.Clear();
            thisSelects.Clear();
            thisSuits.Clear();
            thisGroups.Clear();

            XDocument doc = XDocument.Load(fileName);
            Initialize(doc.Root);
        }
        /// <summary>
        /// The parts collection is disposed at the end of the using block, after the new part has
        /// been added.
        /// </summary>
        public bool SaveToWord(Document doc)
        {
            using (NetOffice.OfficeApi.CustomXMLParts parts = doc.CustomXMLParts)
            {
                NetOffice.OfficeApi.CustomXMLParts ruleParts = parts.SelectByNamespace(XbrlRule.SchemNamespace);
                // Every part in the rule namespace is deleted before the new one is added, so the
                // document ends with exactly one. The Document constructor then loads it. Without
                // the deletes, a second save would leave two parts and the next load would find no
                // rules.
                foreach (NetOffice.OfficeApi.CustomXMLPart part in ruleParts)
                {
                    part.Delete();
                }

                parts.Add(this.ToString());
            }

            return true;
        }

        private void Initialize(XElement root)
        {
            XNamespace ns = SchemNamespace;

            // Any exception while reading is swallowed, such as a missing CC attribute or a
            // non-integer Visible or Serial. Items added before the failure stay, and everything
            // after it is skipped. So a bad group keeps the links, options, selects, suits and
            // earlier groups, but drops the later groups.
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
