namespace XBRLKernel
{
    /// <summary>
    /// xsd:base64Binaryを表すクラスです。
    /// </summary>
    public class Base64Binary : AnySimpleType
    {
        /// <summary>
        /// 新しいxsd:base64Binary型のフラグメントをインスタンス化します。
        /// </summary>
        public Base64Binary()
        {
        }
    }
}
