/*
 * Data classes for rule definitions: a unit naming one cc, a part tying a label, cc, building
 * block path and tuple name to a list of items, and a link from one cc to another with a trigger
 * value. Each class is built either from plain values or from an XElement's attributes. Each
 * writes itself back as an element in XbrlRule.SchemNamespace, using element and attribute names
 * kept as static members of XbrlRule. For every class, ToString returns the serialized form of the
 * same element that ToXElement builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using PRILATO.Common.Utils;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    #region 执行规则主文件中的启用元素节点类
    /// <summary>
    /// 执行规则主文件中的启用元素节点类
    /// </summary>
    public class RulerUnit
    {
        private string thisCC;

        /// <summary>
        /// 规则启用元素的属性CC
        /// </summary>
        public string CC
        {
            get { return thisCC; }
            set { thisCC = value; }
        }

        /// <summary>
        /// The default gives an empty cc string, not null, so the cc attribute is still written.
        /// </summary>
        public RulerUnit(string cc = "")
        {
            thisCC = cc;
        }

        public RulerUnit(XElement ele)
        {
            // The cc attribute is required, and a missing one throws NullReferenceException.
            thisCC = ele.Attribute(XbrlRule.cc_Attribute).Value;
        }

        /// <summary>
        /// 重新this方法目的用来组建XML的XElement节点
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This builds the same element as ToXElement, so a change to one has to be made in the
            // other.
            XNamespace ns = XbrlRule.SchemNamespace;
            XElement unit = new XElement(ns + XbrlRule.unit_XElement);
            unit.SetAttributeValue(XbrlRule.cc_Attribute, thisCC);
            return unit.ToString();
        }

        public XElement ToXElement()
        {
            XNamespace ns = XbrlRule.SchemNamespace;
            XElement unit = new XElement(ns + XbrlRule.unit_XElement);
            unit.SetAttributeValue(XbrlRule.cc_Attribute, thisCC);
            return unit;
        }
    }
    #endregion
    #region 执行规则主文件中的元素显示单元格关联节点类
    /// <summary>
    /// 执行规则主文件中的元素显示单元格关联节点类
    /// </summary>
    public class RulerPart
    {
        private string thisLabel;
        private string thisCC;
        private string thisBuildingBlockEntryPath;
        private string thisTupleName;
        private List<string> thisItemList;

        /// <summary>
        /// 规则关联自节点属性标签（checkbox的label标记）
        /// </summary>
        public string Label
        {
            get { return thisLabel; }
            set { thisLabel = value; }
        }

        /// <summary>
        /// 规则关联自节点属性CC单元格ID属性
        /// </summary>
        public string CC
        {
            get { return thisCC; }
            set { thisCC = value; }
        }

        /// <summary>
        /// 规则关联自节点属性BuildingBlockEntryPath
        /// </summary>
        public string BuildingBlockEntryPath
        {
            get { return thisBuildingBlockEntryPath; }
            set { thisBuildingBlockEntryPath = value; }
        }

        /// <summary>
        /// 规则关联自节点属性TupleName
        /// </summary>
        public string TupleName
        {
            get { return thisTupleName; }
            set { thisTupleName = value; }
        }

        /// <summary>
        /// 规则关联自节点属性ItemList
        /// </summary>
        public List<string> ItemList
        {
            get { return thisItemList; }
            set { thisItemList = value; }
        }

        /// <summary>
        /// The argument is stored as CC and ItemList starts empty. Label, BuildingBlockEntryPath
        /// and TupleName stay null.
        /// </summary>
        public RulerPart(string cc = "")
        {
            thisCC = cc;
            thisItemList = new List<string>();
        }

        public RulerPart(XElement ele)
        {
            XNamespace ns = XbrlRule.SchemNamespace;
            // Every attribute read here is required, and any missing one throws
            // NullReferenceException. Label comes from the type attribute and CC from the checkbox
            // attribute.
            thisBuildingBlockEntryPath = ele.Attribute(XbrlRule.path_Attribute).Value;
            thisLabel = ele.Attribute(XbrlRule.type_Attribute).Value;
            thisCC = ele.Attribute(XbrlRule.checkbox_Attribute).Value;
            thisBuildingBlockEntryPath = ele.Attribute(XbrlRule.path_Attribute).Value;
            thisTupleName = ele.Attribute(XbrlRule.tupleName_Attribute).Value;
            thisItemList = new List<string>();
            // Only item children in the XbrlRule namespace are read, each must carry a name
            // attribute, and their order is kept.
            foreach (XElement its in ele.Elements(ns + XbrlRule.item_XElement))
            {
                thisItemList.Add(its.Attribute(XbrlRule.name_Attribute).Value);
            }
        }

        /// <summary>
        /// 重新this方法目的用来组建XML的XElement节点
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This mirrors ToXElement. SetAttributeValue skips null fields, so a part from the
            // string constructor is written without type, path or tuple-name attributes.
            XNamespace ns = XbrlRule.SchemNamespace;
            XElement part = new XElement(ns + XbrlRule.part_XElement);
            part.SetAttributeValue(XbrlRule.type_Attribute, thisLabel);
            part.SetAttributeValue(XbrlRule.checkbox_Attribute, thisCC);
            part.SetAttributeValue(XbrlRule.path_Attribute, thisBuildingBlockEntryPath);
            part.SetAttributeValue(XbrlRule.tupleName_Attribute, thisTupleName);
            // ItemList must not be null here. The string constructor sets it to an empty list, and
            // an empty list writes no item children.
            foreach (string its in thisItemList)
            {
                XElement ruleItem = new XElement(ns + XbrlRule.item_XElement);
                ruleItem.SetAttributeValue(XbrlRule.name_Attribute, its);
                part.Add(ruleItem);
            }
            return part.ToString();
        }

        public XElement ToXElement()
        {
            XNamespace ns = XbrlRule.SchemNamespace;
            XElement part = new XElement(ns + XbrlRule.part_XElement);
            part.SetAttributeValue(XbrlRule.type_Attribute, thisLabel);
            part.SetAttributeValue(XbrlRule.checkbox_Attribute, thisCC);
            part.SetAttributeValue(XbrlRule.path_Attribute, thisBuildingBlockEntryPath);
            part.SetAttributeValue(XbrlRule.tupleName_Attribute, thisTupleName);
            // One item element is written per entry, with the string stored in its name attribute.
            foreach (string its in thisItemList)
            {
                XElement ruleItem = new XElement(ns + XbrlRule.item_XElement);
                ruleItem.SetAttributeValue(XbrlRule.name_Attribute, its);
                part.Add(ruleItem);
            }
            return part;
        }
    }
    #endregion
    #region 执行规则主文件中的关联单元格激活节点类
    /// <summary>
    /// 执行规则主文件中的关联单元格激活节点类
    /// </summary>
    public class RulerLink
    {
        private string thisFrom;
        private string thisTo;
        private string thisValue;

        /// <summary>
        /// 规则来源单元格属性
        /// </summary>
        public string FromCC
        {
            get { return thisFrom; }
            set { thisFrom = value; }
        }

        /// <summary>
        /// 规则激活至单元格属性（可以是多单元格）
        /// </summary>
        public string ToCC
        {
            get { return thisTo; }
            set { thisTo = value; }
        }

        /// <summary>
        /// 当来源单元格checkbox属性为true或false时，激活目标单元格，1为true时激活，0为false激活
        /// </summary>
        public string Value
        {
            get { return thisValue; }
            set { thisValue = value; }
        }

        /// <summary>
        /// A link built here defaults its value to "true", while the XElement constructor defaults
        /// a missing attribute to "1".
        /// </summary>
        public RulerLink(string from = "", string to = "", string value = "true")
        {
            thisFrom = from;
            thisTo = to;
            thisValue = value;
        }

        public RulerLink(XElement ele)
        {
            // fromCC and toCC are required attributes, and a missing one throws
            // NullReferenceException.
            thisFrom = ele.Attribute(XbrlRule.fromCC_Attribute).Value;
            thisTo = ele.Attribute(XbrlRule.toCC_Attribute).Value;
            // The value attribute is optional. When it is absent, the link is treated as value
            // "1", which its documentation describes as activating on true.
            if (ele.Attribute(XbrlRule.value_Attribute) != null)
            {
                thisValue = ele.Attribute(XbrlRule.value_Attribute).Value;
            }
            else
                thisValue = "1";
        }

        /// <summary>
        /// 重新this方法目的用来组建XML的XElement节点
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Delegates to ToXElement so the text and element forms cannot drift apart.
            return ToXElement().ToString();
        }

        public XElement ToXElement()
        {
            XNamespace ns = XbrlRule.SchemNamespace;
            XElement link = new XElement(ns + XbrlRule.link_XElement);
            link.SetAttributeValue(XbrlRule.fromCC_Attribute, thisFrom);
            link.SetAttributeValue(XbrlRule.toCC_Attribute, thisTo);
            // A null value writes no value attribute, so reading that link back gives "1".
            link.SetAttributeValue(XbrlRule.value_Attribute, thisValue);
            return link;
        }
    }
    #endregion
}
