/*
 * Defines the decimalItemType complex type over a Decimal value with numeric item attributes.
 */
namespace XBRLKernel
{
    /// <summary>
    /// xsd:decimalItemTypeを表すクラスです。
    /// </summary>
    public class DecimalItemType : ComplexType
    {
        internal DecimalItemType()
            : base("decimalItemType", new Decimal(null), new NumericItemAttributes())
        {
        }
    }
}
