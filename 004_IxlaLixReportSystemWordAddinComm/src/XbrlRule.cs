/*
 * Maps rule data to and from XML elements in XbrlRule.SchemNamespace. Each type has a constructor
 * with defaults, a constructor that reads an XElement, ToXElement that builds the element again,
 * and ToString that returns that element's text. RulerSuit holds RulerUnit entries written as unit
 * children. RulerSelect holds RulerPart entries written as part children, and each RulerPart holds
 * a list of item names. RulerLink carries from, to and value attributes and has no children. Each
 * XElement constructor reads back the attributes ToXElement writes, as long as none of the written
 * strings is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NetOffice.OfficeApi;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public partial class RulerUnit
    {
        private string thisCC;
        public string CC
        {
            get { return this.thisCC; }
            set { this.thisCC = value; }
        }

        public RulerUnit(string cc = "")
        {
            this.thisCC = cc;
        }

        /// <summary>
        /// The cc attribute is required: without it Attribute returns null and reading Value throws
        /// NullReferenceException.
        /// </summary>
        public RulerUnit(XElement ele)
        {
            this.thisCC = ele.Attribute(XbrlRule.cc_Attribute).Value;
        }

        public override string ToString()
        {
            // SetAttributeValue writes no attribute for a null CC, and such an element then fails
            // in the XElement constructor.
            XElement eleUnit = new XElement((XNamespace)XbrlRule.SchemNamespace + XbrlRule.unit_XElement);
            eleUnit.SetAttributeValue(XbrlRule.cc_Attribute, thisCC);
            return eleUnit.ToString();
        }

        public XElement ToXElement()
        {
            XElement eleUnit = new XElement((XNamespace)XbrlRule.SchemNamespace + XbrlRule.unit_XElement);
            eleUnit.SetAttributeValue(XbrlRule.cc_Attribute, thisCC);
            return eleUnit;
        }
    }

    public partial class RulerPart
    {
        private string thisLabel;
        public string Label
        {
            get { return this.thisLabel; }
            set { this.thisLabel = value; }
        }

        private string thisCC;
        public string CC
        {
            get { return this.thisCC; }
            set { this.thisCC = value; }
        }

        private string thisBuildingBlockEntryPath;
        public string BuildingBlockEntryPath
        {
            get { return this.thisBuildingBlockEntryPath; }
            set { this.thisBuildingBlockEntryPath = value; }
        }

        private string thisTupleName;
        public string TupleName
        {
            get { return this.thisTupleName; }
            set { this.thisTupleName = value; }
        }

        private List<string> thisItemList;
        public List<string> ItemList
        {
            get { return this.thisItemList; }
            set { this.thisItemList = value; }
        }

        /// <summary>
        /// Label, BuildingBlockEntryPath and TupleName stay null, and ToXElement writes no
        /// attribute for a null value.
        /// </summary>
        public RulerPart(string cc = "")
        {
            this.thisCC = cc;
            this.thisItemList = new List<string>();
        }

        /// <summary>
        /// Label comes from the type attribute and CC from the checkbox attribute. These two,
        /// together with path and tupleName, must be present, or reading Value throws. Only item
        /// children in SchemNamespace are read, each needing a name attribute, and their order is
        /// kept: &lt;item name="a"/&gt;&lt;item name="b"/&gt; gives ItemList ["a", "b"].
        /// </summary>
        public RulerPart(XElement ele)
        {
            XNamespace nameSpace = XbrlRule.SchemNamespace;
            this.thisBuildingBlockEntryPath = ele.Attribute(XbrlRule.path_Attribute).Value;
            this.thisLabel = ele.Attribute(XbrlRule.type_Attribute).Value;
            this.thisCC = ele.Attribute(XbrlRule.checkbox_Attribute).Value;
            this.thisBuildingBlockEntryPath = ele.Attribute(XbrlRule.path_Attribute).Value;
            this.thisTupleName = ele.Attribute(XbrlRule.tupleName_Attribute).Value;
            this.thisItemList = new List<string>();
            foreach (var eleItem in ele.Elements(nameSpace + XbrlRule.item_XElement))
            {
                this.thisItemList.Add(eleItem.Attribute(XbrlRule.name_Attribute).Value);
            }
        }

        /// <summary>
        /// Builds the same element as ToXElement and returns its text.
        /// </summary>
        public override string ToString()
        {
            XNamespace nameSpace = XbrlRule.SchemNamespace;
            XElement eleP = new XElement(nameSpace + XbrlRule.part_XElement);
            eleP.SetAttributeValue(XbrlRule.type_Attribute, this.thisLabel);
            eleP.SetAttributeValue(XbrlRule.checkbox_Attribute, this.thisCC);
            eleP.SetAttributeValue(XbrlRule.path_Attribute, this.thisBuildingBlockEntryPath);
            eleP.SetAttributeValue(XbrlRule.tupleName_Attribute, this.thisTupleName);
            foreach (string item in this.thisItemList)
            {
                XElement eleItem = new XElement(nameSpace + XbrlRule.item_XElement);
                eleItem.SetAttributeValue(XbrlRule.name_Attribute, item);
                eleP.Add(eleItem);
            }
            return eleP.ToString();
        }

        public XElement ToXElement()
        {
            XNamespace nameSpace = XbrlRule.SchemNamespace;
            // One item element per ItemList entry follows the attributes, in list order; a null
            // entry gives an item with no name attribute.
            XElement eleP = new XElement(nameSpace + XbrlRule.part_XElement);
            eleP.SetAttributeValue(XbrlRule.type_Attribute, this.thisLabel);
            eleP.SetAttributeValue(XbrlRule.checkbox_Attribute, this.thisCC);
            eleP.SetAttributeValue(XbrlRule.path_Attribute, this.thisBuildingBlockEntryPath);
            eleP.SetAttributeValue(XbrlRule.tupleName_Attribute, this.thisTupleName);
            foreach (string item in this.thisItemList)
            {
                XElement eleItem = new XElement(nameSpace + XbrlRule.item_XElement);
                eleItem.SetAttributeValue(XbrlRule.name_Attribute, item);
                eleP.Add(eleItem);
            }
            return eleP;
        }
    }

    public class RulerLink
    {
        private string thisFrom;
        public string FromCC
        {
            get { return this.thisFrom; }
            set { this.thisFrom = value; }
        }

        private string thisTo;
        public string ToCC
        {
            get { return this.thisTo; }
            set { this.thisTo = value; }
        }

        private string thisValue;
        public string Value
        {
            get { return this.thisValue; }
            set { this.thisValue = value; }
        }

        /// <summary>
        /// Value defaults to "true", the same value the XElement constructor uses when the value
        /// attribute is absent.
        /// </summary>
        public RulerLink(string from = "", string to = "", string value = "true")
        {
            this.thisFrom = from;
            this.thisTo = to;
            this.thisValue = value;
        }

        /// <summary>
        /// from and to are required, and value is optional.
        /// </summary>
        public RulerLink(XElement ele)
        {
            this.thisFrom = ele.Attribute(XbrlRule.fromCC_Attribute).Value;
            this.thisTo = ele.Attribute(XbrlRule.toCC_Attribute).Value;
            if (ele.Attribute(XbrlRule.value_Attribute) != null)
            {
                this.thisValue = ele.Attribute(XbrlRule.value_Attribute).Value;
            }
            else
                this.thisValue = "true";
        }

        public override string ToString()
        {
            return ToXElement().ToString();
        }
        public XElement ToXElement()
        {
            XElement eleLink = new XElement((XNamespace)XbrlRule.SchemNamespace + XbrlRule.link_XElement);
            eleLink.SetAttributeValue(XbrlRule.fromCC_Attribute, this.thisFrom);
            eleLink.SetAttributeValue(XbrlRule.toCC_Attribute, this.thisTo);
            eleLink.SetAttributeValue(XbrlRule.value_Attribute, this.thisValue);
            return eleLink;
        }
    }


    public class RulerSuit
    {
        private string thisCC;
        public string CC
        {
            get { return this.thisCC; }
            set { this.thisCC = value; }
        }

        private int thisVisible;
        public int Visible
        {
            get { return this.thisVisible; }
            set { this.thisVisible = value; }
        }

        private List<RulerUnit> thisUnits;
        public List<RulerUnit> Units
        {
            get { return this.thisUnits; }
            set { this.thisUnits = value; }
        }

        /// <summary>
        /// Visible starts at 1, the same value used when a read element has no visible attribute.
        /// </summary>
        public RulerSuit(string cc = "")
        {
            this.thisCC = cc;
            this.thisVisible = 1;
            this.thisUnits = new List<RulerUnit>();
        }

        /// <summary>
        /// When visible is present it must be integer text: int.Parse throws FormatException on
        /// "yes" and OverflowException past the Int32 range. Units come only from unit children in
        /// SchemNamespace, in document order, and other children are ignored.
        /// </summary>
        public RulerSuit(XElement ele)
        {
            XNamespace nameSpace = XbrlRule.SchemNamespace;
            this.thisCC = ele.Attribute(XbrlRule.cc_Attribute).Value;
            if (ele.Attribute(XbrlRule.visible_Attribute) == null)
            {
                this.thisVisible = 1;
            }
            else
                this.thisVisible = int.Parse(ele.Attribute(XbrlRule.visible_Attribute).Value);
            this.thisUnits = new List<RulerUnit>();
            foreach (var eleUnit in ele.Elements(nameSpace + XbrlRule.unit_XElement))
            {
                RulerUnit unit = new RulerUnit(eleUnit);
                this.thisUnits.Add(unit);
            }
        }

        public override string ToString()
        {
            return ToXElement().ToString();
        }
        public XElement ToXElement()
        {
            XElement eleSuit = new XElement((XNamespace)XbrlRule.SchemNamespace + XbrlRule.suit_XElement);
            eleSuit.SetAttributeValue(XbrlRule.cc_Attribute, this.thisCC);
            // Visible is written as decimal text, so 0 becomes visible="0", which the XElement
            // constructor parses back to 0.
            eleSuit.SetAttributeValue(XbrlRule.visible_Attribute, this.thisVisible);
            foreach (RulerUnit unit in this.thisUnits)
            {
                eleSuit.Add(unit.ToXElement());
            }
            return eleSuit;
        }
    }

    public class RulerSelect
    {
        private string thisCC;
        public string CC
        {
            get { return this.thisCC; }
            set { this.thisCC = value; }
        }

        private int thisSelectSerial;
        public int SelectSerial
        {
            get { return this.thisSelectSerial; }
            set { this.thisSelectSerial = value; }
        }


        private List<RulerPart> thisParts;
        public List<RulerPart> Parts
        {
            get { return this.thisParts; }
            set { this.thisParts = value; }
        }

        /// <summary>
        /// SelectSerial starts at -1, matching the value used when serial is missing on read.
        /// </summary>
        public RulerSelect(string cc = "")
        {
            this.thisCC = cc;
            this.thisSelectSerial = -1;
            this.thisParts = new List<RulerPart>();
        }

        /// <summary>
        /// serial is optional and parsed like RulerSuit's visible. Parts are read from part
        /// children in SchemNamespace by the RulerPart constructor, so one part missing a required
        /// attribute stops the whole select.
        /// </summary>
        public RulerSelect(XElement ele)
        {
            XNamespace nameSpace = XbrlRule.SchemNamespace;
            this.thisCC = ele.Attribute(XbrlRule.cc_Attribute).Value;
            if (ele.Attribute(XbrlRule.serial_Attribute) == null)
            {
                this.thisSelectSerial = -1;
            }
            else
                this.thisSelectSerial = int.Parse(ele.Attribute(XbrlRule.serial_Attribute).Value);
            this.thisParts = new List<RulerPart>();
            foreach (var eleP in ele.Elements(nameSpace + XbrlRule.part_XElement))
            {
                RulerPart part = new RulerPart(eleP);
                this.thisParts.Add(part);
            }
        }

        public override string ToString()
        {
            return ToXElement().ToString();
        }
        public XElement ToXElement()
        {
            XElement eleSelect = new XElement((XNamespace)XbrlRule.SchemNamespace + XbrlRule.select_XElement);
            eleSelect.SetAttributeValue(XbrlRule.cc_Attribute, this.thisCC);
            // serial is written even when it is -1, so a default select read back gets -1 from the
            // attribute rather than from the missing-attribute branch.
            eleSelect.SetAttributeValue(XbrlRule.serial_Attribute, this.thisSelectSerial);
            foreach (RulerPart part in this.thisParts)
            {
                eleSelect.Add(part.ToXElement());
            }
            return eleSelect;
        }
    }

}
