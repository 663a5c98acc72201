/*
 * Describes an existence check with an optional gating condition and renders both as XML.
 * Existence.ToXElement writes an Existence element with element, context and regex attributes, and
 * nests the element from Condition.ToXElemnt when HasCondition allows it. ToString and ToXmlNode
 * both build on ToXElement, so all three outputs carry the same content. The static name fields
 * are mutable and shared by every instance, so changing one alters every element written
 * afterwards.
 */
using System.Xml;
using System.Xml.Linq;

namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// 基于存在的校验规则(对应XBRL中的existence assertion)
    /// </summary>
    public class Existence
    {
        #region Static
        /// <summary>
        /// Element
        /// </summary>
        public static string XElement = "Existence";

        public static string ElementAtt = "element";
        public static string ContextAtt = "context";
        public static string RegexAtt = "regex";
        #endregion

        #region Method

        public override string ToString()
        {
            var ele = ToXElement();
            return ele.ToString();
        }

        public XElement ToXElement()
        {
            XElement ele = new XElement(XElement);
            // Concept is written unconditionally, but SetAttributeValue drops the attribute when
            // the value is null, so a null Concept yields an Existence element with no element
            // attribute.
            ele.SetAttributeValue(ElementAtt, Concept);
            // Unlike Concept, an empty string is also skipped here, so context and regex appear
            // only when they have text.
            if (!string.IsNullOrEmpty(Context))
                ele.SetAttributeValue(ContextAtt, Context);
            if (!string.IsNullOrEmpty(Regex))
                ele.SetAttributeValue(RegexAtt, Regex);
            // A Condition whose Element is null or empty counts as absent, so its Value is not
            // written even when set.
            if (this.HasCondition())
            {
                XElement conEle = this.Condition.ToXElemnt();
                ele.Add(conEle);
            }
            return ele;
        }

        public XmlNode ToXmlNode()
        {
            XElement e = ToXElement();
            // The node belongs to this new XmlDocument, so a caller must import it before
            // inserting it into another document.
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(e.ToString());
            // XElement.ToString emits no XML declaration, so FirstChild is the root Existence
            // element.
            return xmldoc.FirstChild;
        }

        /// <summary>
        /// 判断是否包含 Condition 对象
        /// </summary>
        /// <returns></returns>
        public bool HasCondition()
        {
            if (this.Condition == null || string.IsNullOrEmpty(this.Condition.Element))
                return false;
            return true;
        }
        #endregion
        #region Property
        /// <summary>
        /// 主表元素
        /// </summary>
        public string Concept { get; set; }
        /// <summary>
        /// 上下文维度
        /// </summary>
        public string Context { get; set; }
        /// <summary>
        /// 正则表达式,用于检查字段标签存在检查
        /// </summary>
        public string Regex { get; set; }

        public Condition Condition { get; set; }
        #endregion
    }

    /// <summary>
    /// 判断条件
    /// </summary>
    public class Condition
    {
        #region Static
        /// <summary>
        /// Element
        /// </summary>
        public static string XElement = "Condition";

        public static string ElementAtt = "element";
        public static string ValueAtt = "value";
        #endregion

        #region Construteur
        /// <summary>
        /// With the empty-string defaults both attributes are written with empty values, while
        /// passing null makes SetAttributeValue leave them out.
        /// </summary>
        public Condition(string element = "", string value = "")
        {
            this.Element = element;
            this.Value = value;
        }
        #endregion

        #region Property
        /// <summary>
        /// 元素值
        /// </summary>
        public string Element { get; set; }
        /// <summary>
        /// 匹配值
        /// </summary>
        public string Value { get; set; }
        #endregion

        #region Method
        public override string ToString()
        {
            XElement ele = ToXElemnt();
            return ele.ToString();
        }

        public XElement ToXElemnt()
        {
            XElement element = new XElement(XElement);
            element.SetAttributeValue(ElementAtt, Element);
            element.SetAttributeValue(ValueAtt, Value);
            return element;
        }
        #endregion
    }
}
