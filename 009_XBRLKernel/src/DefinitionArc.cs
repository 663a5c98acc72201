/*
 * Builds a definition arc from a definitionArc element, mapping its xlink:arcrole string onto the
 * DefinitionArcRole enum and requiring both xlink:from and xlink:to. The ArcRole property here
 * hides the string ArcRole of XlinkNode, which is why the constructor reads base.ArcRole to feed
 * SetRole. Roles outside the seven recognised URIs are kept as Unknown and not rejected.
 */
using System.Xml.Linq;

namespace XBRLKernel
{
	/// <summary>
	/// 定義リンクにおける定義アークを表現します。
	/// </summary>
	public class DefinitionArc : XlinkNode
	{
		#region パブリックプロパティ
		/// <summary>
		/// 関連付けを表す定義アークの関連付けの型を取得、設定します。
		/// </summary>
		public DefinitionArcRole ArcRole { get; private set; }

		/// <summary>
		/// 関連の親として位置付けられる、<see cref="XBRLKernel.Locator"/>要素を取得、設定します。
		/// </summary>
		public Locator FromLocator { get; private set; }

		/// <summary>
		/// 関連の子として位置付けられる、<see cref="XBRLKernel.Locator"/>要素を取得、設定します。
		/// </summary>
		public Locator ToLocator { get; private set; }
		#endregion

		#region コンストラクタ
		/// <summary>
		/// 定義リンクにおける定義アークを初期化します。
		/// </summary>
		/// <param name="definitionArcElement">&lt;definitionArc&gt;要素。</param>
		internal DefinitionArc(XElement definitionArcElement)
			:base(definitionArcElement)
		{
			// SetRole calls Equals on the value, so the arc role must be non-null; a missing one
			// fails there, before the from and to check is reached.
			this.SetRole(base.ArcRole);
			CheckAttributes();
		}

		/// <summary>
		/// 属性情報を検査します。
		/// </summary>
		private void CheckAttributes()
		{
			// Only non-empty from and to are required; the arc role may be any value, including
			// one that maps to Unknown.
			if (string.IsNullOrEmpty(this.To) || string.IsNullOrEmpty(this.From))
			{
				throw new XbrlException("Invalid Attributes in DefinitionArc");
			}
		}

		/// <summary>
		/// xlink:arcroleの値から<seealso cref="XBRLKernel.DefinitionArc.DefinitionArcRole"/>を設定します。
		/// </summary>
		/// <param name="arcRole">xlink:arcroleの値。</param>
		private void SetRole(string arcRole)
		{
			// Unknown is set first so that any URI falling through every comparison ends as
			// Unknown; comparisons are exact and case-sensitive, so for example a trailing slash
			// on the general-special URI yields Unknown.
			this.ArcRole = DefinitionArcRole.Unknown;
			if (arcRole.Equals("http://www.xbrl.org/2003/arcrole/essence-alias"))
			{
				this.ArcRole = DefinitionArcRole.EssenceAlias;
				return;
			}
			if (arcRole.Equals("http://www.xbrl.org/2003/arcrole/general-special"))
			{
				this.ArcRole = DefinitionArcRole.GeneralSpecial;
				return;
			}
			if (arcRole.Equals("http://www.xbrl.org/2003/arcrole/similar-tuples"))
			{
				this.ArcRole = DefinitionArcRole.SimilarTuples;
				return;
			}
			if (arcRole.Equals("http://www.xbrl.org/2003/arcrole/requires-element"))
			{
				this.ArcRole = DefinitionArcRole.RequiresElement;
				return;
			}
			// The last three URIs belong to the dimensions arcrole set, so they use a different
			// base path from the 2003 ones above.
			if (arcRole.Equals("http://xbrl.org/int/dim/arcrole/all"))
			{
				this.ArcRole = DefinitionArcRole.All;
				return;
			}
			if (arcRole.Equals("http://xbrl.org/int/dim/arcrole/dimension-domain"))
			{
				this.ArcRole = DefinitionArcRole.DimensionDomain;
				return;
			}
			if (arcRole.Equals("http://xbrl.org/int/dim/arcrole/dimension-default"))
			{
				this.ArcRole = DefinitionArcRole.DimensionDefault;
				return;
			}
		}
		#endregion

		#region 列挙型
		/// <summary>
		/// xlink:arcroleを表す定義アークの列挙型です。
		/// </summary>
		public enum DefinitionArcRole
		{
			/// <summary>
			/// 未定義のリンクアーク。
			/// </summary>
			Unknown,

			/// <summary>
			/// 本来の項目と別名項目の関係を表現するエッセンスエイリアスリンクアーク。
			/// </summary>
			EssenceAlias,

			/// <summary>
			/// 一般的な項目とその特別な業況での項目とを関連付ける、一般-特別リンクアーク。
			/// </summary>
			GeneralSpecial,

			/// <summary>
			/// タプルの内部の項目が、報告事業体の区別を示す同一のタプルの異なるタプルインスタンスに出現した場合、
			/// 類似タプルリンクアークです。
			/// </summary>
			SimilarTuples,

			/// <summary>
			/// タプルの内部における項目間の要件の関係示す、業況項目必須リンクアーク。
			/// </summary>
			RequiresElement,

			/// <summary>
			/// プライマリアイテムとハイパーキューブとの間の関係を表す、ALLリンクアーク。
			/// </summary>
			All,

			/// <summary>
			/// 次元とそのドメインを関連付ける、次元ドメイン定義リンクアーク。
			/// </summary>
			DimensionDomain,

			/// <summary>
			/// 次元とそのデフォルトメンバーを関連付ける、次元デフォルト定義リンクアーク。
			/// </summary>
			DimensionDefault,

		}
		#endregion
	}
}
