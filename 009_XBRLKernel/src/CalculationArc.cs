/*
 * Builds a calculation arc from a calculationArc element and rejects it at construction unless its
 * xlink attributes fit a summation-item arc and a weight is given. The weight is read first, then
 * every check runs, and only then is an empty ToLocators list created, so a caller always gets a
 * checked arc with no locators attached yet.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;

namespace XBRLKernel
{
	/// <summary>
	/// 計算リンクにおける計算アークを表現します。
	/// </summary>
	public class CalculationArc : XlinkNode
	{
		#region フィールド
		//Weightのデフォルト値
		static readonly decimal WEIGHT_NULL = decimal.MinValue;
		#endregion

		#region プロパティ
		/// <summary>
		/// 親の項目を表す<see cref="XBRLKernel.Locator"/>要素を取得します。
		/// </summary>
		public Locator FromLocator { get; set; }

		/// <summary>
		/// 子の項目群を表す<see cref="XBRLKernel.Locator"/>の集合を取得します。
		/// </summary>
		public List<Locator> ToLocators { get; set; }

		/// <summary>
		/// アークの重みを取得します。
		/// </summary>
		public decimal Weight { get; private set; }
		#endregion

		/// <summary>
		/// 新しい計算リンクにおける計算アークを作成します。
		/// </summary>
		/// <param name="calculationArcElement">&lt;calculationArc&gt;要素。</param>
		internal CalculationArc(XElement calculationArcElement)
			:base(calculationArcElement)
		{
			string wt = XbrlUtilities.GetAttributeValue(calculationArcElement, "weight");
			if (!string.IsNullOrEmpty(wt))
			{
				// Text that is not a decimal makes Convert.ToDecimal throw before any of the
				// checks run.
				this.Weight = Convert.ToDecimal(wt);
			}
			else
			{
				// A missing or empty weight stores the decimal.MinValue sentinel, which
				// CheckAttributes then turns into an exception.
				this.Weight = CalculationArc.WEIGHT_NULL;
			}

			CheckAttributes();
			this.ToLocators = new List<Locator>();
		}

		private void CheckAttributes()
		{
			if (this.Type != XlinkNode.XlinkType.Arc)
			{
				throw new XbrlException("Invalid CalculationArc@type");
			}
			if (this.ArcRole != "http://www.xbrl.org/2003/arcrole/summation-item")
			{
				throw new XbrlException("Invalid CalculationArc@arcrole");
			}
			if (string.IsNullOrEmpty(this.To) || string.IsNullOrEmpty(this.From))
			{
				throw new XbrlException("Invalid CalculationArc@to OR Invalid CalculationArc@from");
			}
			if (this.Weight == CalculationArc.WEIGHT_NULL)
			{
				throw new XbrlException("CalculationArc@weight is requried");
			}
		}
	}
}
