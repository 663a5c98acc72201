/*
 * Represents an instance entity as one required identifier and an optional segment, built either
 * from given values or from an entity element. The XML constructor looks up the prefix bound to
 * the XBRL 2003 instance namespace and uses it in XPath queries for direct identifier and segment
 * children, passing the segment on with the namespace manager and instance. StructureEquals
 * compares the identifier, then the segment, through their own StructureEquals methods.
 */
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// XBRLインスタンスにおける実体情報を表現するクラスです。
    /// </summary>
    public class Entity
    {
        #region パブリックプロパティ
        /// <summary>
        /// 機関の識別子を表す<see cref="XBRLKernel.Identifier"/>型の情報を取得します。
        /// </summary>
        public Identifier Identifier { get; private set; }

        /// <summary>
        /// <see cref="XBRLKernel.Entity"/>の機関セグメント情報を表す<see cref="XBRLKernel.Segment"/>型のプロパティを
        /// 取得します。
        /// </summary>
        public Segment Segment { get; private set; }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 与えられたパラメータに基づいて機関情報を初期化します。
        /// </summary>
        /// <param name="identifier">機関の識別子を表す<see cref="XBRLKernel.Identifier"/></param>
        /// <param name="segment">実体の機関セグメント情報を表す<see cref="XBRLKernel.Segment"/></param>
        public Entity(Identifier identifier, Segment segment)
        {
            this.Identifier = identifier;
            this.Segment = segment;
        }

        /// <summary>
        /// &lt;entity&gt;要素、ネームスペースマネージャ、XBRLインスタンスに基づいて実体情報を初期化します。
        /// </summary>
        /// <param name="entityElement">&lt;entity&gt;要素</param>
        /// <param name="namespaceManager">ネームスペースマネージャ</param>
        /// <param name="xbrlInstance">XBRLインスタンス</param>
        public Entity(XElement entityElement, XmlNamespaceManager namespaceManager, XbrlInstance xbrlInstance)
        {
            // The queries resolve this prefix through the namespace manager, so children are
            // matched by namespace URI and not by the prefix text the document itself uses.
            string prefix = namespaceManager.LookupPrefix("http://www.xbrl.org/2003/instance");

            var identifier = entityElement.XPathSelectElements(string.Format("./{0}:identifier", prefix), namespaceManager);
            // Exactly one identifier is required: zero or two both throw, so an entity with no
            // identifier child fails here.
            if (identifier.Count() == 1)
            {
                this.Identifier = new Identifier(identifier.First());
            }
            else
            {
                throw new XbrlException("Invalid number of <identifier> in <entity>");
            }

            var segment = entityElement.XPathSelectElements(string.Format("./{0}:segment", prefix), namespaceManager);
            // The segment is optional: with zero matches Segment stays null, one match builds it,
            // and two or more throw.
            if (segment.Count() == 1)
            {
                this.Segment = new Segment(segment.First(), namespaceManager, xbrlInstance);
            }
            else if (segment.Count() != 0)
            {
                throw new XbrlException("more than one <segment> in <context/entity>");
            }
        }

        /// <summary>
        /// 2つの実体の等価性を判定します。
        /// </summary>
        /// <param name="value1">第一引数。</param>
        /// <param name="value2">第二引数。</param>
        /// <returns>
        /// 両引数が同一オブジェクトの場合と、
        /// 各引数の機関の識別子を表す情報であるidentifier、各引数の機関セグメント情報であるsegment
        /// それぞれが等価・等値、と判定した場合は、true。
        /// それ以外の場合は、false。
        /// </returns>
        public static bool StructureEquals(Entity value1, Entity value2)
        {
            // As in Context, only a reference-equal pair may contain null; otherwise both entities
            // are dereferenced, and identifiers are compared before segments, so a differing
            // identifier returns false without touching the segments.
            if (object.ReferenceEquals(value1, value2))
            {
                return true;
            }

            if (Identifier.StructureEquals(value1.Identifier, value2.Identifier) == false)
            {
                return false;
            }

            if (Segment.StructureEquals(value1.Segment, value2.Segment) == false)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
