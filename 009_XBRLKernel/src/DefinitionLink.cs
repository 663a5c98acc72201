/*
 * Builds a definition extended link from a definitionLink element and collects its direct loc and
 * definitionArc children into two lists kept in document order. The element must be an extended
 * link with a non-empty role, checked before any child is read, and any arc missing from or to
 * makes the whole link fail because DefinitionArc throws during collection.
 */
using System.Xml.Linq;
using System.Collections.Generic;

namespace XBRLKernel
{
	/// <summary>
	/// 定義リンクにおける定義拡張リンクを表現します。
	/// </summary>
	public class DefinitionLink : XlinkNode
	{
		#region パブリックプロパティ
		/// <summary>
		/// <see cref="XBRLKernel.Locator"/>要素のリストを取得します。
		/// </summary>
		public List<Locator> Locators { get; private set; }

		/// <summary>
		/// <see cref="XBRLKernel.DefinitionArc"/>要素のリストを取得します。
		/// </summary>
		public List<DefinitionArc> DefinitionArcs { get; private set; }
		#endregion

		#region コンストラクタ
		/// <summary>
		/// 定義リンクにおける定義拡張リンクを初期化します。
		/// </summary>
		/// <param name="definitionLinkElement">&lt;definitionLink&gt;要素。</param>
		internal DefinitionLink(XElement definitionLinkElement)
			 :base(definitionLinkElement)
		{
			CheckAttribute();
			CollectLocatorsAndDefinitionArcs(definitionLinkElement);
		}

		/// <summary>
		/// <see cref="XBRLKernel.Locator"/>要素と
		/// <see cref="XBRLKernel.DefinitionArc"/>要素を収集します。
		/// </summary>
		/// <param name="element">定義拡張リンク要素。@<see cref="XBRLKernel.DefinitionLink"/></param>
		private void CollectLocatorsAndDefinitionArcs(XElement element)
		{
			// Both lists are created even when there are no children, so callers get empty lists
			// rather than null.
			this.Locators = new List<Locator>();
			this.DefinitionArcs = new List<DefinitionArc>();
			foreach (XElement definitionLinkElementChild in element.Elements())
			{
				switch (definitionLinkElementChild.Name.LocalName)
				{
					case "loc":
						this.Locators.Add(new Locator(definitionLinkElementChild));
						break;
					case "definitionArc":
						this.DefinitionArcs.Add(new DefinitionArc(definitionLinkElementChild));
						break;
					default:
						//対応しない要素
						break;
				}
			}
		}

		/// <summary>
		/// 定義拡張リンクの属性を確認します。
		/// </summary>
		private void CheckAttribute()
		{
			// Both conditions are needed: an extended link without a role, or a role on a
			// non-extended element, is rejected.
			if (this.Type == XlinkNode.XlinkType.Extended && string.IsNullOrEmpty(Role) == false)
			{
				return;
			}
			throw new XbrlException("Invalid DefinitionLink Element");
		}
		#endregion
	}    
}
