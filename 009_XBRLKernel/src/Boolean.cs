namespace XBRLKernel
{
    /// <summary>
    /// xsd:booleanを表すクラスです。
    /// </summary>
    internal class Boolean : AnySimpleType
    {
        /// <summary>
        /// 新しいxsd:boolean型のフラグメントをインスタンス化します。
        /// </summary>
        public Boolean()
        {
        }
    }
}
