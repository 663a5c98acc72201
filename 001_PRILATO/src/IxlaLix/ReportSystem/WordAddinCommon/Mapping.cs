/*
 * Links an Id, a CCid, an element name and an owning tuple id, and serializes that link to XML.
 * The base class and its two subclasses differ in the MappingType that Type() returns and in the
 * XML each one writes. ItemMapping adds context, unit, decimals and format, and builds an XElement
 * named after its type. TupleMapping writes only the shared fields. CompareTo lets a list of
 * mappings be sorted by numeric Id.
 */
using System;
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class Mapping : IComparable<Mapping>
    {
        /// <summary>
        /// These fields are protected so the subclasses can serialize them directly instead of
        /// going through the properties.
        /// </summary>
        protected string thisID;
        protected string thisCCid;
        protected string thisEleName;
        protected string thisTupleId;

        /// <summary>
        /// Every argument defaults to an empty string, so a mapping built with no arguments has no
        /// null field until a property setter assigns one.
        /// </summary>
        public Mapping(string id = "", string ccid = "",
            string eleName = "", string tupleId = "")
        {
            thisID = id;
            thisCCid = ccid;
            thisEleName = eleName;
            thisTupleId = tupleId;
        }

        public string Id { get { return thisID; } set { thisID = value; } }

        public string CCid { get { return thisCCid; } set { thisCCid = value; } }

        public string EleName { get { return thisEleName; } set { thisEleName = value; } }

        public string TupleId { get { return thisTupleId; } set { thisTupleId = value; } }

        /// <summary>
        /// Virtual so each subclass reports its own kind; the subclasses use the enum member name
        /// of the result as their XML element name.
        /// </summary>
        public virtual MappingType Type() { return MappingType.Mapping; }

        //排序
        public int CompareTo(Mapping other)
        {
            // Ordering parses both Ids as integers, so "10" sorts after "9"; equality is then
            // tested on the strings themselves. An Id that is not an integer makes Convert.ToInt32
            // throw FormatException.
            if (Convert.ToInt32(Id) > Convert.ToInt32(other.Id)) return 1;
            else if (Id == other.Id) return 0;
            else return -1;
        }
    }

    public class ItemMapping : Mapping
    {
        private string thisContextId;
        private string thisUnit;
        /// <summary>
        /// Null means no decimals were given or the text did not parse as an integer.
        /// </summary>
        private int? thisDecimals;
        /// <summary>
        /// Format is not set by the constructor; it reaches the XML only after it is assigned
        /// through the property.
        /// </summary>
        private string thisFormat;

        public ItemMapping(string id = "", string ccid = "",
            string eleName = "", string tupleId = "",
            string context = "", string unit = "", string decimals = "") :
            base(id, ccid, eleName, tupleId)
        {
            this.thisContextId = context;
            this.thisUnit = unit;
            int d;
            // Example: "2" stores 2, while "" or "abc" leaves Decimals null, which later keeps the
            // decimals attribute out of the XML.
            if (!String.IsNullOrEmpty(decimals) && int.TryParse(decimals, out d))
                this.thisDecimals = d;
        }

        //类型
        public override MappingType Type() { return MappingType.Item; }

        //属性
        public string ContextId { get { return thisContextId; } set { this.thisContextId = value; } }
        public string Unit { get { return thisUnit; } set { this.thisUnit = value; } }
        public int? Decimals { get { return thisDecimals; } set { this.thisDecimals = value; } }
        public string Format { get { return thisFormat; } set { this.thisFormat = value; } }

        public override string ToString()
        {
            return ToXElement().ToString();
        }

        public XElement ToXElement()
        {
            // The element name is the enum member name returned by Type(). SetAttributeValue drops
            // an attribute whose value is null, so a null Id, CCid, EleName or ContextId produces
            // no attribute.
            XElement item = new XElement(this.Type().ToString());
            item.SetAttributeValue(XbrlMapping.ID_Attribute, thisID);
            item.SetAttributeValue(XbrlMapping.CCid_Attribute, thisCCid);
            item.SetAttributeValue(XbrlMapping.EleName_Attribute, thisEleName);
            item.SetAttributeValue(XbrlMapping.Context_Attribute, thisContextId);

            // Unit, Decimals, TupleId and Format are written only when they hold a value, so an
            // item outside any tuple carries no tuple id attribute.
            if (!String.IsNullOrEmpty(Unit)) item.SetAttributeValue(XbrlMapping.Unit_Attribute, thisUnit);
            if (Decimals.HasValue) item.SetAttributeValue(XbrlMapping.Decimals_Attribute, Decimals);
            if (!thisTupleId.Equals("")) item.SetAttributeValue(XbrlMapping.TupleId_Attribute, thisTupleId);
            if (!String.IsNullOrEmpty(Format)) item.SetAttributeValue(XbrlMapping.Format_Attribute, Format);
            return item;
        }
    }

    public class TupleMapping : Mapping
    {
        public TupleMapping(string id = "", string ccid = "",
            string eleName = "", string tupleId = "") :
            base(id, ccid, eleName, tupleId)
        {
        }

        //类型
        public override MappingType Type() { return MappingType.Tuple; }

        public override string ToString()
        {
            // Builds the same shape as ItemMapping.ToXElement but without context, unit, decimals
            // or format, and returns the text rather than the element.
            XElement tupleroot = new XElement(this.Type().ToString());
            tupleroot.SetAttributeValue(XbrlMapping.ID_Attribute, thisID);
            tupleroot.SetAttributeValue(XbrlMapping.CCid_Attribute, thisCCid);
            tupleroot.SetAttributeValue(XbrlMapping.EleName_Attribute, thisEleName);
            //返回BelongingTupleID，而不是自身ID
            if (!thisTupleId.Equals(""))
                tupleroot.SetAttributeValue(XbrlMapping.TupleId_Attribute, thisTupleId);

            return tupleroot.ToString();
        }
    }
}
