/*
 * Builds a Condition from one XML element by reading its attributes into Name, Order, Parent,
 * Label and Element. It then turns each direct ConditionItem child into a ConditionItem that holds
 * that child's ItemNo and EleValue attributes.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;

namespace IxlaLix.ReportSystem.Common
{
	public class Condition
	{
		public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public float Order { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string Label { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string Element { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string Parent { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public List<ConditionItem> Items { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Condition(XmlElement xe)
		{
		    Name = xe.GetAttribute("Name");
		    // GetAttribute returns an empty string for a missing attribute, so a missing or
		    // non-numeric SortOrder makes float.Parse throw a FormatException. The parse also
		    // follows the current culture's decimal separator.
		    Order = float.Parse(xe.GetAttribute("SortOrder"));
		    Parent = xe.GetAttribute("ParentCondition");
		    Label = xe.GetAttribute("Key");
            Element = xe.GetAttribute("ElementName");

            // The relative XPath picks only direct ConditionItem children, in document order. When
            // there are none, Items is still set to an empty list rather than null.
            XmlNodeList xnl = xe.SelectNodes("ConditionItem");
            Items = new List<ConditionItem>();
            foreach(XmlElement xcc in xnl)
		    {
                string value = xcc.GetAttribute("ItemNo");
                string eleValue = xcc.GetAttribute("EleValue");
                ConditionItem ci = new ConditionItem();
                ci.Value = value;
                ci.EleValue = eleValue;
		        Items.Add(ci);
		    }
        }
	}

    public class ConditionItem
    {
        public string Value { get; set; }
        public string EleValue { get; set; }
    }
}
