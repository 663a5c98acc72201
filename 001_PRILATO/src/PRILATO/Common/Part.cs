/*
 * Reads a labelled, indexed part from an XML element and turns the Role attribute of each
 * Links/Link child into a Link object, in document order.
 */
using System.Collections.Generic;
using System.Xml;

namespace PRILATO.Common
{
    public class Part
    {
        public string Label { get; set; }
        public int Index { get; set; }
        public List<Link> Links { get; set; }
        public Part(XmlElement xe)
        {
            this.Label = xe.GetAttribute("Label");
            // Index must be an integer string; int.Parse throws otherwise, so a malformed element
            // fails construction.
            this.Index = int.Parse(xe.GetAttribute("Index"));

            var linkNodes = xe.SelectNodes("Links/Link");
            Links = new List<Link>();
            foreach (XmlElement item in linkNodes)
            {
                var role = item.GetAttribute("Role");
                Link link = new Link();
                link.Role = role;
                Links.Add(link);
            }
        }
    }

    public class Link
    {
        public string Role { get; set; }
    }
}
