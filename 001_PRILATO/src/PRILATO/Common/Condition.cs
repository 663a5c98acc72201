/*
 * Builds a condition definition from one XML element. Its attributes fill the scalar properties,
 * and each Items/Item child becomes a ConditionItem, kept in document order.
 */
using System.Collections.Generic;
using System.Xml;

namespace PRILATO.Common
{
    public class Condition
    {
        public string Name { get; set; }
        public float Order { get; set; }
        public string Label { get; set; }
        public string Element { get; set; }
        public string Parent { get; set; }
        public List<ConditionItem> Items { get; set; }

        public Condition(XmlElement xe)
        {
            this.Name = xe.GetAttribute("Name");
            // Order must be text that float.Parse accepts under the current culture; a missing or
            // non-numeric attribute throws and aborts construction.
            this.Order = float.Parse(xe.GetAttribute("Order"));
            this.Parent = xe.GetAttribute("Parent");
            this.Label = xe.GetAttribute("Label");
            this.Element = xe.GetAttribute("Element");

            // The path is relative to this element, so only Item elements under its direct Items
            // child are read; when none match, Items stays empty rather than null.
            var itemNodes = xe.SelectNodes("Items/Item");
            Items = new List<ConditionItem>();
            foreach (XmlElement item in itemNodes)
            {
                var value = item.GetAttribute("Value");
                var eVlaue = item.GetAttribute("EleValue");
                ConditionItem conItem = new ConditionItem();
                conItem.Value = value;
                conItem.EleValue = eVlaue;
                Items.Add(conItem);
            }
        }
    }
}
