namespace XBRLKernel
{
    /// <summary>
    /// xsd:doubleを表すクラスです。
    /// </summary>
    internal class Double : AnySimpleType
    {
        /// <summary>
        /// 新しいxsd:double型のフラグメントをインスタンス化します。
        /// </summary>
        public Double()
        {
        }
    }
}
