namespace XBRLKernel
{
    /// <summary>
    /// xsd:dateTimeを表すクラスです。
    /// </summary>
    public class DateTime : AnySimpleType
    {
        /// <summary>
        /// 新しいxsd:dateTime型のフラグメントをインスタンス化します。
        /// </summary>
        public DateTime()
        {
        }
    }
}
