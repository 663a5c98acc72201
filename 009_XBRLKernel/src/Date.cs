namespace XBRLKernel
{
    /// <summary>
    /// xsd:dateを表すクラスです。
    /// </summary>
    public class Date : AnySimpleType
    {
        /// <summary>
        /// 新しいxsd:date型のフラグメントをインスタンス化します。
        /// </summary>
        public Date()
        {
        }
    }
}
