using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// xsd:decimalsを表すフラグメントです。
    /// </summary>
    class DecimalsType : Integer
    {
        /// <summary>
        /// xsd:decimals型からxsd:integer型のフラグメントを派生させます。
        /// </summary>
        /// <param name="DecimalsType">XMLソースとなる20.4.6.1小数部の精度（ｄｅｃｉｍａｌｓ）属性の型。</param>
        internal DecimalsType(XElement DecimalsType)
            : base(DecimalsType)
        {
        }
    }
}
