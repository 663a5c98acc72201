namespace XBRLKernel
{
    /// <summary>
    /// xsd:durationを表すクラスです。
    /// </summary>
    public class Duration : AnySimpleType
    {
        /// <summary>
        /// 新しいxsd:duration型のフラグメントをインスタンス化します。
        /// </summary>
        public Duration()
        {
        }
    }
}
