/*
 * Holds one context of an XBRL instance, namely its id, period, entity and scenario, either passed
 * in directly or read from a context element. The XML constructor hands each child element to the
 * matching Period, Entity or Scenario constructor, passing the namespace manager and, for entity
 * and scenario, the owning instance. StructureEquals compares two contexts by calling the
 * StructureEquals of each of those three parts in turn.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;

namespace XBRLKernel
{
    /// <summary>
    /// XBRLインスタンス文書のコンテキスト要素を表現するクラスです。
    /// </summary>
    public class Context
    {
        #region コンストラクタ
        /// <summary>
        /// コンテキストのインスタンスを初期化します。
        /// </summary>
        public Context() { }

        /// <summary>    
        /// 与えられた値を用いてコンテキストのインスタンスを初期化するコンストラクタです。
        /// </summary>    
        /// <param name="id">コンテキスト要素の識別子を示す文字列。</param>
        /// <param name="period">期間要素。</param>
        /// <param name="entity">実体要素。</param>
        /// <param name="scenario">シナリオ要素。</param>
        public Context(string id, Period period, Entity entity, Scenario scenario)
        {
            Id = id;
            this.Period = period;
            this.Entity = entity;
            this.Scenario = scenario;
        }

        /// <summary>
        /// XMLドキュメントからコンテキストのインスタンスを初期化します。
        /// </summary>
        /// <param name="contextElement">&lt;context&gt;要素。</param>
        /// <param name="namespaceManager">ネームスペースマネージャ。</param>
        /// <param name="xbrlInstance">XBRLインスタンスドキュメント。</param>
        public Context(XElement contextElement, XmlNamespaceManager namespaceManager, XbrlInstance xbrlInstance)
        {
            // The id is read before the children, so it is already set even if a child constructor
            // then throws.
            Id = XbrlUtilities.GetAttributeValue(contextElement, "id");

            // Children are matched by local name only, so their namespace is not checked; unknown
            // children are skipped, a repeated child overwrites the earlier one, and a missing
            // child leaves its property null.
            foreach (XElement element in contextElement.Elements())
            {
                switch (element.Name.LocalName)
                {
                    case "entity": this.Entity = new Entity(element, namespaceManager, xbrlInstance); break;
                    case "period": this.Period = new Period(element, namespaceManager); break;
                    case "scenario": this.Scenario = new Scenario(element, namespaceManager, xbrlInstance); break;
                }
            }
        }

        /// <summary>
        /// 2つのコンテキスト値について、文脈値の値の等価性を判定します。
        /// </summary>
        /// <param name="value1">第一引数。</param>
        /// <param name="value2">第二引数。</param>
        /// <returns>
        /// 両引数が同一オブジェクトの場合と、
        /// 各引数の値を構成する、期間、実体、シナリオが、
        /// それぞれ等価であると判定した場合は、true。
        /// それ以外の場合は、false。
        /// </returns>
        public static bool StructureEquals(Context value1, Context value2)
        {
            // The same reference, two nulls included, counts as equal without looking at the
            // parts.
            if (Object.ReferenceEquals(value1, value2))
            {
                return true;
            }

            // Parts are compared in the order period, entity, scenario, and the first mismatch
            // returns false; past the reference check both arguments are dereferenced, so a null
            // paired with a non-null context throws instead of returning false.
            if (Period.StructureEquals(value1.Period, value2.Period) == false)
            {
                return false;
            }

            if (Entity.StructureEquals(value1.Entity, value2.Entity) == false)
            {
                return false;
            }
            
            if (Scenario.StructureEquals(value1.Scenario, value2.Scenario) == false)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region パブリックプロパティ
        /// <summary>
        /// 識別子を表す文字列を取得または設定します。
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 期間を表す<see cref="XBRLKernel.Period"/>クラスのインスタンスを取得または設定します。
        /// </summary>
        public Period Period { get; set; }

        /// <summary>
        /// 実体を表す<see cref="XBRLKernel.Entity"/>クラスのインスタンスを取得します。
        /// </summary>
        public Entity Entity { get; private set; }

        /// <summary>
        /// シナリオを表す<see cref="XBRLKernel.Scenario"/>クラスのインスタンスを取得または設定します。
        /// </summary>
        public Scenario Scenario { get; set; }
        #endregion
    }
}
