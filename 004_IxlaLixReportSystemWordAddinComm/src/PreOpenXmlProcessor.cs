using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Mends a .docx before the Open XML SDK reads it: an external relationship whose target is not
    /// a valid URI (a hyperlink typed with spaces or stray characters) makes the SDK refuse the
    /// whole document, so such targets are replaced by an escaped form, or by a placeholder address
    /// when even that is no URI.
    /// </summary>
    public class PreOpenXmlProcessor
    {
        private static readonly XNamespace Rel = "http://schemas.openxmlformats.org/package/2006/relationships";

        public const string InvalidUriPlaceholder = "http://invalid.uri/";

        public void Process(Package package)
        {
            foreach (var part in package.GetParts().Where(p => PackUriHelper.IsRelationshipPartUri(p.Uri)).ToList())
            {
                XDocument rels;
                using (var stream = part.GetStream(FileMode.Open, FileAccess.Read))
                {
                    rels = XDocument.Load(stream);
                }
                bool changed = false;
                foreach (var relationship in rels.Root.Elements(Rel + "Relationship")
                    .Where(r => (string)r.Attribute("TargetMode") == "External"))
                {
                    string target = (string)relationship.Attribute("Target") ?? "";
                    if (Uri.IsWellFormedUriString(target, UriKind.RelativeOrAbsolute))
                    {
                        continue;
                    }
                    string escaped = Uri.EscapeUriString(target.Trim());
                    relationship.SetAttributeValue("Target",
                        Uri.IsWellFormedUriString(escaped, UriKind.RelativeOrAbsolute) ? escaped : InvalidUriPlaceholder);
                    changed = true;
                }
                if (changed)
                {
                    using (var stream = part.GetStream(FileMode.Create, FileAccess.Write))
                    {
                        rels.Save(stream);
                    }
                }
            }
        }
    }
}
