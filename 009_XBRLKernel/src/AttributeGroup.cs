using System.Collections.Generic;

namespace XBRLKernel {
	/// <summary>
	///     属性定義のグループを保持するクラスです。
	/// </summary>
	class AttributeGroup {
		/// <summary>
		///     属性定義グループのコレクションを初期化するコンストラクタです。
		/// </summary>
		internal AttributeGroup() {
			thisAttributeList = new List<Attribute>();
		}

        /// <summary>
        ///	属性定義の追加を行います。
        /// </summary>
        /// <param name="AttributeToAdd">対象となる属性定義。</param>
        internal void AddAttribute(Attribute AttributeToAdd) {
			thisAttributeList.Add(AttributeToAdd);
		}

		/// <summary>
		/// This list is filled only through AddAttribute. It keeps insertion order and accepts
		/// duplicate names.
		/// </summary>
		List<Attribute> thisAttributeList;
	}
}
