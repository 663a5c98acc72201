/*
 * Holds mappings that link an Id, a CCid, an element name and an optional tuple id, with
 * ItemMapping adding context, unit, decimals and format and TupleMapping adding no fields. Each
 * class reports its kind through the virtual Type(), and that enum name becomes the XML element
 * name when an item or tuple mapping is rendered as one element. The attribute names for that
 * element come from XbrlMapping. Mappings order by Id through CompareTo, so lists of them can be
 * sorted.
 */
using System;
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class Mapping : IComparable<Mapping>
    {
        #region  Members

        protected string thisID;
        protected string thisCCid;
        protected string thisEleName;
        protected string thisTupleId;

        #endregion

        #region Construct

        /// <summary>
        /// All four values default to empty strings, which the XML writers below rely on when they
        /// test the tuple id against "".
        /// </summary>
        public Mapping(string id = "", string ccid = "", string eleName = "", string tupleId = "")
        {
            this.thisID = id;
            this.thisCCid = ccid;
            this.thisEleName = eleName;
            this.thisTupleId = tupleId;
        }

        #endregion

        #region Properties

        public String Id { set { thisID = value; } get { return thisID; } }
        public String CCid { set { thisCCid = value; } get { return thisCCid; } }
        public String EleName { set { thisEleName = value; } get { return thisEleName; } }
        public String TupleId { set { thisTupleId = value; } get { return thisTupleId; } }
        public virtual MappingType Type()
        {
            return MappingType.Mapping;
        }

        /// <summary>
        /// Orders by the numeric value of Id, so "9" sorts before "10"; both Ids must parse as
        /// Int32 for the first test to run.
        /// </summary>
        public int CompareTo(Mapping other)
        {
            if (Convert.ToInt32(Id) > Convert.ToInt32(other.Id))
            {
                return 1;
            }
            else if (Id == other.Id)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }

        #endregion
    }

    /// <summary>
    /// Item mapping: adds context, unit, decimals and format to the base fields and renders them
    /// through ToXElement.
    /// </summary>
    public class ItemMapping : Mapping
    {
        #region Private Member

        private String thisContextId;
        private String thisUnit;
        private int? thisDecimals;
        private String thisFormat;

        #endregion

        #region Properties

        /// <summary>
        /// decimals arrives as text and is kept only when it parses as an int: "2" gives 2, while
        /// "" or "abc" leave Decimals null, so ToXElement writes no decimals attribute.
        /// </summary>
        public ItemMapping(string id = "", string ccid = "", string eleName = "", string tupleId = "", string context = "", string unit = "", string decimals = "")
            : base(id, ccid, eleName, tupleId)
        {
            this.thisContextId = context;
            this.thisUnit = unit;
            int result;
            if (!String.IsNullOrEmpty(decimals) && int.TryParse(decimals, out result))
            {
                Decimals = result;
            }
        }

        public override MappingType Type()
        {
            return MappingType.Item;
        }

        public String ContextId { set { thisContextId = value; } get { return thisContextId; } }
        public String Unit { set { thisUnit = value; } get { return thisUnit; } }
        public int? Decimals { set { thisDecimals = value; } get { return thisDecimals; } }
        public String Format { set { thisFormat = value; } get { return thisFormat; } }

        #endregion

        #region 函数

        /// <summary>
        /// 转换成XML语句
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return ToXElement().ToString();
        }

        /// <summary>
        /// Builds one element named after Type(), here "Item". Id, ccid, element name and context
        /// are always set, while unit, decimals, tuple id and format are added only when they hold
        /// a value; SetAttributeValue adds nothing for a null value.
        /// </summary>
        public XElement ToXElement()
        {
            XElement itemNode = new XElement(Type().ToString());
            itemNode.SetAttributeValue(XbrlMapping.ID_Attribute, thisID);
            itemNode.SetAttributeValue(XbrlMapping.CCid_Attribute, thisCCid);
            itemNode.SetAttributeValue(XbrlMapping.EleName_Attribute, thisEleName);
            itemNode.SetAttributeValue(XbrlMapping.Context_Attribute, thisContextId);
            if (!String.IsNullOrEmpty(Unit))
            {
                itemNode.SetAttributeValue(XbrlMapping.Unit_Attribute, thisUnit);
            }
            if (Decimals.HasValue)
            {
                itemNode.SetAttributeValue(XbrlMapping.Decimals_Attribute, Decimals);
            }
            // An empty tuple id, the constructor default, produces no tuple-id attribute.
            if (!thisTupleId.Equals(""))
            {
                itemNode.SetAttributeValue(XbrlMapping.TupleId_Attribute, thisTupleId);
            }
            // Format is never set by the constructor, so it appears only after the property has
            // been assigned.
            if (!string.IsNullOrEmpty(Format))
            {
                itemNode.SetAttributeValue(XbrlMapping.Format_Attribute, Format);
            }
            return itemNode;
        }

        #endregion
    }

    /// <summary>
    /// Tuple mapping: carries only the base fields and is written as an element named after
    /// MappingType.Tuple.
    /// </summary>
    public class TupleMapping : Mapping
    {
        #region 构造函数

        public TupleMapping(string id = "", string ccid = "", string eleName = "", string tupleId = "") : base(id, ccid, eleName, tupleId) { }

        #endregion

        #region 属性

        public override MappingType Type()
        {
            return MappingType.Tuple;
        }

        #endregion

        #region 函数

        /// <summary>
        /// 转换成XML语句
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // Builds the XML text directly rather than through an XElement-returning method. It
            // writes id, ccid and element name, and adds the tuple id only when it is non-empty.
            XElement tupleNode = new XElement(Type().ToString());
            tupleNode.SetAttributeValue(XbrlMapping.ID_Attribute, thisID);
            tupleNode.SetAttributeValue(XbrlMapping.CCid_Attribute, thisCCid);
            tupleNode.SetAttributeValue(XbrlMapping.EleName_Attribute, thisEleName);
            
            if (!thisTupleId.Equals(""))
            {
                tupleNode.SetAttributeValue(XbrlMapping.TupleId_Attribute, thisTupleId);
            }
            return tupleNode.ToString();
        }

        #endregion
    }
}
