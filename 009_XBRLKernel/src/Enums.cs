namespace XBRLKernel
{
    /// <summary>
    /// XBRL基本仕様で定義されている列挙型を格納するクラスです。
    /// </summary>
    public class Enums
    {
        #region コンストラクタ
        public Enums(){}
        #endregion
        /// <summary>
        /// 20.2.3.2 xbrli:period要素にネストされた子要素
        /// </summary>
        public enum ContextPeriodType
        {
            /// <summary>
            /// These correspond to the period forms: instant, a startDate/endDate pair, and
            /// forever.
            /// </summary>
            Instant,
            Duration,
            Forever
        }

        /// <summary>
        /// 項目に関連付いた項目期間タイプ属性設定を格納します
        /// </summary>
        /// <remarks>
        /// W3C XMLスキーマ構造的仮定6.7.16　項目期間設定
        /// </remarks>
        public enum ElementPeriodType
        {
            /// <summary>
            /// Placing the unknown member first makes it the zero value, so a default-initialized
            /// field reads as not set.
            /// </summary>
            Unkown,
            Instant,
            Duration
        }

        /// <summary>
        /// W3C XMLスキーマ構造仮定6.7.4 代表グループ属性
        /// </summary>
        public enum ElementSubstitutionGroup
        {
            /// <summary>
            /// Unknown is the zero value, so an unassigned substitution group reads as Unknown.
            /// </summary>
            Unknown,
            Item,
            Tuple,
            DimensionItem,
            HypercubeItem
        }

        /// <summary>
        /// W3C XMLスキーマ構造的仮定5.4.3.2 要素使用属性
        /// </summary>
        public enum Use
        {
            // Attribute is unused.
            Unkown,

            // Attribute may appear.
            Optional,

            // Attribute must not appear.
            Prohibited
        }
    }
}
