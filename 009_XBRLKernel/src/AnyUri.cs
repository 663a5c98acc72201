namespace XBRLKernel
{
    /// <summary>
    /// xsd:anyURIを表すクラスです。
    /// </summary>
    public class AnyUri : AnySimpleType
    {
        /// <summary>
        /// 新しいxsd:anyURI型のフラグメントをインスタンス化します。
        /// </summary>
        public AnyUri()
        {
        }
    }
}
