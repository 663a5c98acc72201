namespace XBRLKernel
{
    /// <summary>
    /// xsd:dateTimeを表すクラスです。
    /// </summary>
    internal class DateTime : AnySimpleType
    {
        /// <summary>
        /// 新しいxsd:dateTime型のフラグメントをインスタンス化します。
        /// </summary>
        public DateTime()
        {
        }
    }
}
