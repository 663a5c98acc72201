/*
 * Wraps a single formula expression string and renders it as an Expression element whose text
 * content is that string, with ToString and ToXmlNode both derived from ToXElement.
 */
using System.Xml;
using System.Xml.Linq;

namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// XBRL表达式（XBRL公式算法中的表达式）
    /// </summary>
    public class Expression
    {
        #region Static
        /// <summary>
        /// Element
        /// </summary>
        public static string XElement = "Expression";
        #endregion
        #region  Construteur
        public Expression(string element = "")
        {
            this.Element = element;
        }
        #endregion

        #region Property
        /// <summary>
        /// 表达式
        /// </summary>
        public string Element { get; set; }
        #endregion
        #region Method

        public override string ToString()
        {
            XElement ele = ToXElement();
            return ele.ToString();
        }

        public XElement ToXElement()
        {
            XElement element = new XElement(XElement);
            // The Value setter rejects null with ArgumentNullException, so Element must be
            // non-null; the constructor default of an empty string yields an empty Expression
            // element.
            element.Value = Element;
            return element;
        }

        public XmlNode ToXmlNode()
        {
            XElement e = ToXElement();
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(e.ToString());
            return xmldoc.FirstChild;
        }
        #endregion
    }
}
