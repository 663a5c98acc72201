// Stand-in for Word's object model (NetOffice): reading and writing documents. A document is kept
// as a .docx (through DocumentFormat.OpenXml for the package): paragraphs, tables, content
// controls (w:sdt), bookmarks, custom XML parts, document properties, variables, the attached
// template and style names. Only what the in-memory model holds is written; of the formatting,
// only the paragraphs' outline levels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    internal static class DocxIO
    {
        internal static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private static readonly XNamespace W14 = "http://schemas.microsoft.com/office/word/2010/wordml";
        private static readonly XNamespace W15 = "http://schemas.microsoft.com/office/word/2012/wordml";
        private static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private static readonly XNamespace Pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
        private static readonly XNamespace Ds = "http://schemas.openxmlformats.org/officeDocument/2006/customXml";
        private static readonly XNamespace Cp = "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties";
        private static readonly XNamespace Vt = "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes";
        private const string AttachedTemplateRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/attachedTemplate";
        private const string HyperlinkRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink";

        // ================= whole documents =================

        /// <summary>Fills <paramref name="document"/> from a file: a .docx/.dotx package, else HTML or plain text.</summary>
        public static void Load(Document document, string path)
        {
            // A file that is not a zip package, such as a binary .doc or an RTF file, is read here
            // as HTML or plain text, unlike Word, which converts those formats when it opens them.
            if (!IsPackage(path))
            {
                ReplaceStory(document.Main, FragmentFromText(File.ReadAllText(path)));
                return;
            }
            using (var package = WordprocessingDocument.Open(path, false))
            {
                var main = package.MainDocumentPart;
                var hyperlinks = main.HyperlinkRelationships.ToDictionary(h => h.Id, h => h.Uri.OriginalString);
                var body = LoadXml(main)?.Root?.Element(W + "body");
                ReplaceStory(document.Main, body == null ? new Fragment { Text = "\r" } : new FragmentReader(hyperlinks).Read(body));
                document.HyperlinkList.Clear();
                document.HyperlinkList.AddRange(body == null ? Enumerable.Empty<Hyperlink>() :
                    body.Descendants(W + "hyperlink").Select(h => (string)h.Attribute(R + "id")).Where(id => id != null && hyperlinks.ContainsKey(id))
                        .Select(id => new Hyperlink(document, hyperlinks[id])));
                // Only the first header part is read, whichever section or header type it belongs
                // to, unlike Word, which keeps default, first-page and even-page headers for each
                // section.
                var header = main.HeaderParts.FirstOrDefault();
                var headerRoot = header == null ? null : LoadXml(header)?.Root;
                if (headerRoot != null)
                    ReplaceStory(document.Header, new FragmentReader(hyperlinks).Read(headerRoot));

                foreach (var part in main.CustomXmlParts)
                {
                    var xml = ReadText(part);
                    if (string.IsNullOrWhiteSpace(xml))
                        continue;
                    var item = document.CustomXMLParts.Add(xml.TrimStart('\uFEFF'));
                    var id = part.CustomXmlPropertiesPart == null ? null : (string)LoadXml(part.CustomXmlPropertiesPart)?.Root?.Attribute(Ds + "itemID");
                    if (id != null)
                        item.Id = id;
                }

                var settings = main.DocumentSettingsPart == null ? null : LoadXml(main.DocumentSettingsPart)?.Root;
                if (settings != null)
                {
                    document.VariableList.Clear();
                    foreach (var variable in settings.Descendants(W + "docVar"))
                        document.VariableList.Add(new KeyValuePair<string, string>((string)variable.Attribute(W + "name"), (string)variable.Attribute(W + "val")));
                    var templateId = (string)settings.Element(W + "attachedTemplate")?.Attribute(R + "id");
                    var template = templateId == null ? null : main.DocumentSettingsPart.ExternalRelationships.FirstOrDefault(r => r.Id == templateId);
                    if (template != null)
                        document.AttachedTemplate = template.Uri.IsAbsoluteUri && template.Uri.IsFile ? template.Uri.LocalPath : Uri.UnescapeDataString(template.Uri.OriginalString);
                }

                var styles = main.StyleDefinitionsPart == null ? null : LoadXml(main.StyleDefinitionsPart)?.Root;
                if (styles != null)
                {
                    foreach (var name in styles.Elements(W + "style").Select(s => (string)s.Element(W + "name")?.Attribute(W + "val")).Where(n => n != null))
                        if (document.StyleList.All(s => s.NameLocal != name))
                            document.StyleList.Add(new Style(document, name));
                }

                var custom = package.CustomFilePropertiesPart == null ? null : LoadXml(package.CustomFilePropertiesPart)?.Root;
                if (custom != null)
                {
                    foreach (var property in custom.Elements(Cp + "property"))
                    {
                        var value = property.Elements().FirstOrDefault();
                        document.CustomProperties.Set((string)property.Attribute("name"), ParseVariant(value));
                    }
                }
                // Of the core properties only the title and the creator are read, unlike Word,
                // which also reads the others, such as subject and keywords.
                var core = package.CoreFilePropertiesPart == null ? null : LoadXml(package.CoreFilePropertiesPart)?.Root;
                if (core != null)
                {
                    var title = core.Elements().FirstOrDefault(e => e.Name.LocalName == "title")?.Value;
                    var author = core.Elements().FirstOrDefault(e => e.Name.LocalName == "creator")?.Value;
                    if (title != null)
                        document.BuiltInProperties.Set("Title", title);
                    if (author != null)
                        document.BuiltInProperties.Set("Author", author);
                }
            }
        }

        /// <summary>Writes <paramref name="document"/> to <paramref name="path"/> as a .docx (a .dotx when the name says so).</summary>
        public static void Save(Document document, string path)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            var temp = path + ".~tmp";
            var type = path.EndsWith(".dotx", StringComparison.OrdinalIgnoreCase) ? WordprocessingDocumentType.Template : WordprocessingDocumentType.Document;
            using (var package = WordprocessingDocument.Create(temp, type))
            {
                var main = package.AddMainDocumentPart();
                var headerXml = document.Header.Length > 0 ? new FragmentWriter(document.Header.Extract(0, document.Header.Length)).WriteHeader() : null;
                string headerId = null;
                if (headerXml != null)
                {
                    var header = main.AddNewPart<HeaderPart>();
                    headerId = main.GetIdOfPart(header);
                    Feed(header, headerXml);
                }
                var fragment = document.Main.Extract(0, document.Main.Length);
                Feed(main, new FragmentWriter(fragment).WriteDocument(headerId));

                foreach (var item in document.CustomXMLParts)
                {
                    var part = main.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                    using (var stream = part.GetStream(FileMode.Create))
                    using (var text = new StreamWriter(stream, new UTF8Encoding(false)))
                        text.Write(item.XML);
                    var props = part.AddNewPart<CustomXmlPropertiesPart>();
                    Feed(props, new XDocument(new XElement(Ds + "datastoreItem", new XAttribute(Ds + "itemID", item.Id),
                        new XAttribute(XNamespace.Xmlns + "ds", Ds.NamespaceName), new XElement(Ds + "schemaRefs", SchemaRefs(item.XML)))));
                }

                var settingsPart = main.AddNewPart<DocumentSettingsPart>();
                var settings = new XElement(W + "settings", new XAttribute(XNamespace.Xmlns + "w", W.NamespaceName), new XAttribute(XNamespace.Xmlns + "r", R.NamespaceName));
                if (document.TemplatePath != null)
                {
                    var rel = settingsPart.AddExternalRelationship(AttachedTemplateRel, new Uri(document.TemplatePath, UriKind.RelativeOrAbsolute));
                    settings.Add(new XElement(W + "attachedTemplate", new XAttribute(R + "id", rel.Id)));
                }
                if (document.VariableList.Count > 0)
                    settings.Add(new XElement(W + "docVars", document.VariableList.Select(v =>
                        new XElement(W + "docVar", new XAttribute(W + "name", v.Key), new XAttribute(W + "val", v.Value ?? string.Empty)))));
                Feed(settingsPart, new XDocument(settings));

                var stylesPart = main.AddNewPart<StyleDefinitionsPart>();
                // Every style is written as a paragraph style with no formatting, with the ids
                // "Normal", "Style1", "Style2" and so on, unlike Word, which writes each style's
                // own type, id and definition.
                Feed(stylesPart, new XDocument(new XElement(W + "styles", new XAttribute(XNamespace.Xmlns + "w", W.NamespaceName),
                    document.StyleList.Select((s, i) => new XElement(W + "style", new XAttribute(W + "type", "paragraph"),
                        new XAttribute(W + "styleId", i == 0 ? "Normal" : "Style" + i), new XElement(W + "name", new XAttribute(W + "val", s.NameLocal)))))));

                if (document.CustomProperties.Count > 0)
                {
                    var customPart = package.AddCustomFilePropertiesPart();
                    Feed(customPart, new XDocument(new XElement(Cp + "Properties", new XAttribute(XNamespace.Xmlns + "vt", Vt.NamespaceName),
                        document.CustomProperties.Select((p, i) => new XElement(Cp + "property",
                            new XAttribute("fmtid", "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}"), new XAttribute("pid", i + 2), new XAttribute("name", p.Name),
                            Variant(p.Value))))));
                }
                XNamespace dc = "http://purl.org/dc/elements/1.1/";
                var corePart = package.AddCoreFilePropertiesPart();
                // Only the title and the creator are written as core properties, unlike Word,
                // which writes the other built-in properties as well.
                Feed(corePart, new XDocument(new XElement((XNamespace)"http://schemas.openxmlformats.org/package/2006/metadata/core-properties" + "coreProperties",
                    new XAttribute(XNamespace.Xmlns + "dc", dc.NamespaceName),
                    new XElement(dc + "title", Convert.ToString(document.BuiltInProperties["Title"].Value)),
                    new XElement(dc + "creator", Convert.ToString(document.BuiltInProperties["Author"].Value)))));
                // docProps/app.xml, which Word always writes: the attached template's name.
                XNamespace ep = "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties";
                Feed(package.AddExtendedFilePropertiesPart(), new XDocument(new XElement(ep + "Properties",
                    new XElement(ep + "Template", Path.GetFileName(document.TemplatePath ?? "Normal.dotm")), new XElement(ep + "Application", "Microsoft Office Word"))));
            }
            if (File.Exists(path))
                File.Delete(path);
            File.Move(temp, path);
        }

        /// <summary>The building blocks of a template file (its glossary document), added to the template.</summary>
        public static void LoadBuildingBlocks(Template template)
        {
            if (!File.Exists(template.FullName) || !IsPackage(template.FullName))
                return;
            try
            {
                using (var package = WordprocessingDocument.Open(template.FullName, false))
                {
                    var glossary = package.MainDocumentPart?.GlossaryDocumentPart;
                    var root = glossary == null ? null : LoadXml(glossary)?.Root;
                    if (root == null)
                        return;
                    foreach (var part in root.Descendants(W + "docPart"))
                    {
                        var name = (string)part.Element(W + "docPartPr")?.Element(W + "name")?.Attribute(W + "val");
                        var body = part.Element(W + "docPartBody");
                        if (name != null && body != null)
                            template.BuildingBlockEntries.Add(name, new FragmentReader(null).Read(body));
                    }
                }
            }
            catch (OpenXmlPackageException)
            {
            }
        }

        // ================= fragments =================

        public static Fragment ReadFragment(string fileName)
        {
            if (!File.Exists(fileName))
                throw new global::System.Runtime.InteropServices.COMException("Sorry, we couldn't find your file. (" + fileName + ")");
            if (IsPackage(fileName))
            {
                using (var package = WordprocessingDocument.Open(fileName, false))
                {
                    var body = LoadXml(package.MainDocumentPart)?.Root?.Element(W + "body");
                    return body == null ? new Fragment() : new FragmentReader(null).Read(body);
                }
            }
            var bytes = File.ReadAllBytes(fileName);
            var text = Encoding.UTF8.GetString(bytes);
            var charset = Regex.Match(text, @"charset\s*=\s*[""']?([\w\-]+)", RegexOptions.IgnoreCase);
            if (charset.Success && !charset.Groups[1].Value.StartsWith("utf", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    text = Encoding.GetEncoding(charset.Groups[1].Value).GetString(bytes);
                }
                catch (ArgumentException)
                {
                }
            }
            return FragmentFromXml(text);
        }

        /// <summary>WordprocessingML (a Flat OPC package, a w:document or a body), HTML, or plain text.</summary>
        public static Fragment FragmentFromXml(string xml)
        {
            var text = (xml ?? string.Empty).TrimStart('\uFEFF', ' ', '\r', '\n', '\t');
            if (text.StartsWith("<") && (text.Contains(W.NamespaceName) || text.Contains(Pkg.NamespaceName)))
            {
                var root = XDocument.Parse(text).Root;
                var body = root.Name == Pkg + "package"
                    ? root.Elements(Pkg + "part")
                        .Where(p => ((string)p.Attribute(Pkg + "contentType") ?? string.Empty).Contains("document.main+xml") || (string)p.Attribute(Pkg + "name") == "/word/document.xml")
                        .Select(p => p.Element(Pkg + "xmlData")?.Elements().FirstOrDefault()).FirstOrDefault()?.Element(W + "body")
                    : root.Name == W + "body" ? root : root.Descendants(W + "body").FirstOrDefault() ?? root;
                return body == null ? new Fragment() : new FragmentReader(null).Read(body);
            }
            return FragmentFromText(text);
        }

        /// <summary>As Word does: the part's root namespace is listed in its properties' schemaRefs.</summary>
        private static IEnumerable<XElement> SchemaRefs(string xml)
        {
            string ns;
            try { ns = XDocument.Parse(xml).Root.Name.NamespaceName; }
            catch (global::System.Xml.XmlException) { ns = string.Empty; }
            return ns.Length == 0 ? Enumerable.Empty<XElement>() : new[] { new XElement(Ds + "schemaRef", new XAttribute(Ds + "uri", ns)) };
        }

        public static string ToFlatOpc(Fragment fragment, Document document)
        {
            var documentXml = new FragmentWriter(fragment).WriteDocument(null).Root;
            var package = new XElement(Pkg + "package", new XAttribute(XNamespace.Xmlns + "pkg", Pkg.NamespaceName),
                new XElement(Pkg + "part", new XAttribute(Pkg + "name", "/_rels/.rels"),
                    new XAttribute(Pkg + "contentType", "application/vnd.openxmlformats-package.relationships+xml"),
                    new XElement(Pkg + "xmlData", XElement.Parse(
                        "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" " +
                        "Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>"))),
                new XElement(Pkg + "part", new XAttribute(Pkg + "name", "/word/document.xml"),
                    new XAttribute(Pkg + "contentType", "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"),
                    new XElement(Pkg + "xmlData", documentXml)));
            return new XDocument(new XDeclaration("1.0", "UTF-8", "yes"),
                new XProcessingInstruction("mso-application", "progid=\"Word.Document\""), package).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Writes a fragment: filtered HTML (in the system's ANSI code page, as Word does) or a .docx.</summary>
        public static void WriteFragment(Fragment fragment, string path, WdSaveFormat format, Document document)
        {
            if (format != WdSaveFormat.wdFormatFilteredHTML)
            {
                // Any format other than filtered HTML is written as a .docx here, unlike Word,
                // which writes the format it is asked for, such as plain text or RTF.
                var temp = new Document(document?.Application, path);
                ReplaceStory(temp.Main, fragment);
                Save(temp, path);
                return;
            }
            Encoding encoding;
            try
            {
                encoding = Encoding.GetEncoding("GB2312");
            }
            catch (ArgumentException)
            {
                encoding = new UTF8Encoding(false);
            }
            var html = new StringBuilder();
            html.Append("<html><head><meta http-equiv=Content-Type content=\"text/html; charset=").Append(encoding.WebName).Append("\"></head><body>");
            html.Append(ToHtml(fragment));
            html.Append("</body></html>");
            File.WriteAllText(path, html.ToString(), encoding);
        }

        // ================= helpers =================

        internal static void ReplaceStory(Story story, Fragment fragment)
        {
            story.Replace(0, story.Length, string.Empty, null, true);
            foreach (var control in story.Controls.ToList())
                control.Detach();
            foreach (var table in story.Tables.ToList())
                table.Detach();
            story.Bookmarks.Clear();
            story.Formats.Clear();
            story.Insert(0, fragment, null, true);
        }

        private static Fragment FragmentFromText(string text)
        {
            if (Regex.IsMatch(text, @"<(html|body|p|div|table|span|br)\b", RegexOptions.IgnoreCase))
                return FragmentFromHtml(text);
            return new Fragment { Text = text.Replace("\r\n", "\r").Replace('\n', '\r') };
        }

        // HTML: paragraphs and line breaks become paragraph marks, tables become tables.
        private static Fragment FragmentFromHtml(string html)
        {
            var fragment = new Fragment();
            var text = new StringBuilder();
            html = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            html = Regex.Replace(html, @"<!--.*?-->", string.Empty, RegexOptions.Singleline);
            var bodyMatch = Regex.Match(html, @"<body\b[^>]*>(.*?)(</body>|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (bodyMatch.Success)
                html = bodyMatch.Groups[1].Value;
            var tables = new Stack<List<List<KeyValuePair<int, int>>>>();
            int cellStart = -1;
            foreach (Match token in Regex.Matches(html, @"<(/?)(\w+)[^>]*>|[^<]+"))
            {
                if (!token.Value.StartsWith("<"))
                {
                    var chunk = Regex.Replace(global::System.Net.WebUtility.HtmlDecode(token.Value), @"[\r\n]+", " ");
                    if (chunk.Trim().Length > 0 || text.Length > 0 && text[text.Length - 1] != '\r')
                        text.Append(chunk);
                    continue;
                }
                bool closing = token.Groups[1].Value == "/";
                switch (token.Groups[2].Value.ToLowerInvariant())
                {
                    case "br":
                        text.Append('\v');
                        break;
                    case "p": case "div": case "h1": case "h2": case "h3": case "h4": case "h5": case "h6": case "li":
                        if (closing || text.Length > 0 && text[text.Length - 1] != '\r' && text[text.Length - 1] != '\a')
                            if (cellStart < 0 || text.Length > cellStart)
                                text.Append('\r');
                        break;
                    case "table":
                        if (!closing)
                        {
                            if (text.Length > 0 && text[text.Length - 1] != '\r' && text[text.Length - 1] != '\a')
                                text.Append('\r');
                            tables.Push(new List<List<KeyValuePair<int, int>>>());
                        }
                        else if (tables.Count > 0)
                            fragment.Tables.Add(tables.Pop());
                        break;
                    case "tr":
                        if (tables.Count == 0)
                            break;
                        if (!closing)
                            tables.Peek().Add(new List<KeyValuePair<int, int>>());
                        else if (tables.Peek().Count > 0 && tables.Peek().Last().Count > 0)
                            text.Append(Story.CellMark);
                        break;
                    case "td": case "th":
                        if (tables.Count == 0 || tables.Peek().Count == 0)
                            break;
                        if (!closing)
                            cellStart = text.Length;
                        else if (cellStart >= 0)
                        {
                            while (text.Length > cellStart && text[text.Length - 1] == '\r')
                                text.Length--;
                            tables.Peek().Last().Add(new KeyValuePair<int, int>(cellStart, text.Length));
                            text.Append(Story.CellMark);
                            cellStart = -1;
                        }
                        break;
                }
            }
            while (tables.Count > 0)
                fragment.Tables.Add(tables.Pop());
            fragment.Tables.RemoveAll(t => t.Count == 0 || t.Any(r => r.Count == 0));
            fragment.Text = text.ToString();
            return fragment;
        }

        private static string ToHtml(Fragment fragment)
        {
            var html = new StringBuilder("<p>");
            var cells = fragment.Tables.SelectMany(t => t.SelectMany(r => r.Select((c, i) => new { c, first = i == 0, last = i == r.Count - 1, row = r }))).ToList();
            string text = fragment.Text;
            for (int i = 0; i < text.Length; i++)
            {
                var cell = cells.FirstOrDefault(c => c.c.Key == i);
                if (cell != null)
                {
                    if (cell.first)
                        html.Append(cell.row == fragment.Tables.SelectMany(t => t).FirstOrDefault(r => r.Count > 0 && r[0].Key <= i && fragment.Tables.Any(t => t[0] == r)) ? "</p><table border=1><tr>" : "<tr>");
                    html.Append("<td>").Append(Encode(text.Substring(cell.c.Key, cell.c.Value - cell.c.Key))).Append("</td>");
                    i = cell.c.Value + 1;
                    if (cell.last)
                    {
                        i += 2;
                        html.Append("</tr>");
                        if (fragment.Tables.Any(t => t.Last() == cell.row))
                            html.Append("</table><p>");
                    }
                    continue;
                }
                char ch = text[i];
                if (ch == '\r')
                    html.Append("</p><p>");
                else if (ch == '\v')
                    html.Append("<br>");
                else if (ch != '\a')
                    html.Append(Encode(ch.ToString()));
            }
            html.Append("</p>");
            return html.ToString().Replace("<p></p>", string.Empty);
        }

        private static string Encode(string text) => global::System.Net.WebUtility.HtmlEncode(text).Replace("\r", "<br>").Replace("\v", "<br>");

        private static bool IsPackage(string path)
        {
            using (var stream = File.OpenRead(path))
                return stream.ReadByte() == 'P' && stream.ReadByte() == 'K';
        }

        private static XDocument LoadXml(OpenXmlPart part)
        {
            using (var stream = part.GetStream(FileMode.Open, FileAccess.Read))
                return stream.Length == 0 ? null : XDocument.Load(stream);
        }

        private static string ReadText(OpenXmlPart part)
        {
            using (var stream = part.GetStream(FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        private static void Feed(OpenXmlPart part, XDocument xml)
        {
            using (var stream = part.GetStream(FileMode.Create))
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                xml.Save(writer);
        }

        private static object ParseVariant(XElement value)
        {
            if (value == null)
                return null;
            switch (value.Name.LocalName)
            {
                case "i4": case "int": return int.TryParse(value.Value, out var i) ? i : (object)value.Value;
                case "r8": return double.TryParse(value.Value, global::System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : (object)value.Value;
                case "bool": return value.Value == "true" || value.Value == "1";
                case "filetime": return DateTime.TryParse(value.Value, global::System.Globalization.CultureInfo.InvariantCulture, global::System.Globalization.DateTimeStyles.AdjustToUniversal, out var t) ? t : (object)value.Value;
                default: return value.Value;
            }
        }

        private static XElement Variant(object value)
        {
            switch (value)
            {
                case int i: return new XElement(Vt + "i4", i);
                case double d: return new XElement(Vt + "r8", d.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
                case bool b: return new XElement(Vt + "bool", b ? "true" : "false");
                case DateTime t: return new XElement(Vt + "filetime", t.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
                default: return new XElement(Vt + "lpwstr", Convert.ToString(value) ?? string.Empty);
            }
        }

        // ================= WordprocessingML -> fragment =================

        private sealed class FragmentReader
        {
            private readonly Dictionary<string, string> _hyperlinks;
            private readonly StringBuilder _text = new StringBuilder();
            private readonly Fragment _fragment = new Fragment();
            private readonly Dictionary<string, KeyValuePair<string, int>> _openBookmarks = new Dictionary<string, KeyValuePair<string, int>>();
            private readonly Stack<List<List<KeyValuePair<int, int>>>> _tables = new Stack<List<List<KeyValuePair<int, int>>>>();

            public FragmentReader(Dictionary<string, string> hyperlinks)
            {
                _hyperlinks = hyperlinks;
            }

            public Fragment Read(XElement container)
            {
                foreach (var child in container.Elements())
                    Visit(child);
                _fragment.Text = _text.ToString();
                // Outer controls first, so nesting is rebuilt in order.
                var ordered = _fragment.Controls.OrderBy(c => c.Value.Key).ThenByDescending(c => c.Value.Value).ToList();
                _fragment.Controls.Clear();
                _fragment.Controls.AddRange(ordered);
                return _fragment;
            }

            private void Visit(XElement element)
            {
                if (element.Name.Namespace != W)
                {
                    if (element.Name.LocalName == "AlternateContent")
                        foreach (var child in element.Elements().Take(1).Elements())
                            Visit(child);
                    return;
                }
                switch (element.Name.LocalName)
                {
                    case "p":
                        var outline = (int?)element.Element(W + "pPr")?.Element(W + "outlineLvl")?.Attribute(W + "val");
                        if (outline < 9)
                            _fragment.OutlineLevels[_text.Length] = (WdOutlineLevel)(outline + 1);
                        VisitChildren(element);
                        _text.Append('\r');
                        break;
                    case "t":
                        _text.Append(element.Value);
                        break;
                    case "tab":
                        if (element.Parent?.Name == W + "r")
                            _text.Append('\t');
                        break;
                    case "br":
                    case "cr":
                        _text.Append('\v');
                        break;
                    case "noBreakHyphen":
                        _text.Append('-');
                        break;
                    case "tbl":
                        _tables.Push(new List<List<KeyValuePair<int, int>>>());
                        VisitChildren(element);
                        var rows = _tables.Pop();
                        if (rows.Count > 0 && rows.All(r => r.Count > 0))
                            _fragment.Tables.Add(rows);
                        break;
                    case "tr":
                        if (_tables.Count == 0)
                            break;
                        _tables.Peek().Add(new List<KeyValuePair<int, int>>());
                        VisitChildren(element);
                        _text.Append(Story.CellMark);
                        break;
                    case "tc":
                        if (_tables.Count == 0 || _tables.Peek().Count == 0)
                            break;
                        int cellStart = _text.Length;
                        VisitChildren(element);
                        // The cell's last paragraph mark is its end-of-cell mark.
                        if (_text.Length > cellStart && _text[_text.Length - 1] == '\r')
                            _text.Length--;
                        _tables.Peek().Last().Add(new KeyValuePair<int, int>(cellStart, _text.Length));
                        _text.Append(Story.CellMark);
                        break;
                    case "sdt":
                        VisitSdt(element);
                        break;
                    case "bookmarkStart":
                        _openBookmarks[(string)element.Attribute(W + "id") ?? string.Empty] = new KeyValuePair<string, int>((string)element.Attribute(W + "name"), _text.Length);
                        break;
                    case "bookmarkEnd":
                        var id = (string)element.Attribute(W + "id") ?? string.Empty;
                        if (_openBookmarks.TryGetValue(id, out var open))
                        {
                            _openBookmarks.Remove(id);
                            if (!string.IsNullOrEmpty(open.Key))
                                _fragment.Bookmarks.Add(new KeyValuePair<string, KeyValuePair<int, int>>(open.Key, new KeyValuePair<int, int>(open.Value, _text.Length)));
                        }
                        break;
                    case "r": case "hyperlink": case "smartTag": case "customXml": case "ins": case "fldSimple": case "moveTo":
                    case "sdtContent": case "body": case "docPartBody": case "hdr": case "ftr":
                        VisitChildren(element);
                        break;
                }
            }

            private void VisitChildren(XElement element)
            {
                foreach (var child in element.Elements())
                    Visit(child);
            }

            private void VisitSdt(XElement sdt)
            {
                var pr = sdt.Element(W + "sdtPr");
                var content = sdt.Element(W + "sdtContent");
                var props = ReadProps(pr);
                int slot = _fragment.Controls.Count;
                _fragment.Controls.Add(default(KeyValuePair<ControlProps, KeyValuePair<int, int>>));
                int start = _text.Length;
                if (content != null)
                    VisitChildren(content);
                int end = _text.Length;
                bool block = content != null && content.Elements(W + "p").Any() || content?.Elements(W + "tbl").Any() == true;
                if (block && content.Elements().LastOrDefault()?.Name == W + "p" && end > start && _text[end - 1] == '\r')
                    end--;
                if (pr?.Element(W + "showingPlcHdr") != null && props.Type != WdContentControlType.wdContentControlCheckBox)
                {
                    props.PlaceholderText = _text.ToString(start, end - start);
                    _text.Remove(start, end - start);
                    end = start;
                }
                _fragment.Controls[slot] = new KeyValuePair<ControlProps, KeyValuePair<int, int>>(props, new KeyValuePair<int, int>(start, end));
            }

            private static ControlProps ReadProps(XElement pr)
            {
                var props = new ControlProps { Type = WdContentControlType.wdContentControlRichText };
                if (pr == null)
                    return props;
                string Val(XElement e, XNamespace ns = null) => (string)e?.Attribute((ns ?? W) + "val");
                var id = Val(pr.Element(W + "id"));
                if (int.TryParse(id, out var signed))
                    props.Id = unchecked((uint)signed).ToString();
                props.Tag = Val(pr.Element(W + "tag"));
                props.Title = Val(pr.Element(W + "alias"));
                switch (Val(pr.Element(W + "lock")))
                {
                    case "sdtLocked": props.LockContentControl = true; break;
                    case "contentLocked": props.LockContents = true; break;
                    case "sdtContentLocked": props.LockContentControl = props.LockContents = true; break;
                }
                switch (Val(pr.Element(W15 + "appearance"), W15))
                {
                    case "hidden": props.Appearance = WdContentControlAppearance.wdContentControlHidden; break;
                    case "tags": props.Appearance = WdContentControlAppearance.wdContentControlTags; break;
                }
                var binding = pr.Element(W + "dataBinding");
                if (binding != null)
                {
                    props.MapXPath = (string)binding.Attribute(W + "xpath");
                    props.MapPrefixMappings = (string)binding.Attribute(W + "prefixMappings");
                    props.MapStoreItemId = (string)binding.Attribute(W + "storeItemID");
                }
                XElement list = null;
                if (pr.Element(W + "text") != null) props.Type = WdContentControlType.wdContentControlText;
                else if ((list = pr.Element(W + "comboBox")) != null) props.Type = WdContentControlType.wdContentControlComboBox;
                else if ((list = pr.Element(W + "dropDownList")) != null) props.Type = WdContentControlType.wdContentControlDropdownList;
                else if (pr.Element(W + "date") != null) props.Type = WdContentControlType.wdContentControlDate;
                else if (pr.Element(W + "picture") != null) props.Type = WdContentControlType.wdContentControlPicture;
                else if (pr.Element(W + "group") != null) props.Type = WdContentControlType.wdContentControlGroup;
                else if (pr.Element(W + "docPartObj") != null || pr.Element(W + "docPartList") != null) props.Type = WdContentControlType.wdContentControlBuildingBlockGallery;
                else if (pr.Element(W15 + "repeatingSection") != null) props.Type = WdContentControlType.wdContentControlRepeatingSection;
                var checkbox = pr.Element(W14 + "checkbox");
                if (checkbox != null)
                {
                    props.Type = WdContentControlType.wdContentControlCheckBox;
                    props.Checked = Val(checkbox.Element(W14 + "checked"), W14) == "1";
                    var on = Val(checkbox.Element(W14 + "checkedState"), W14);
                    var off = Val(checkbox.Element(W14 + "uncheckedState"), W14);
                    if (int.TryParse(on, global::System.Globalization.NumberStyles.HexNumber, null, out var onCode))
                        props.CheckedSymbol = char.ConvertFromUtf32(onCode);
                    if (int.TryParse(off, global::System.Globalization.NumberStyles.HexNumber, null, out var offCode))
                        props.UncheckedSymbol = char.ConvertFromUtf32(offCode);
                }
                if (list != null)
                    foreach (var item in list.Elements(W + "listItem"))
                    {
                        var text = (string)item.Attribute(W + "displayText") ?? (string)item.Attribute(W + "value") ?? string.Empty;
                        props.Entries.Add(new KeyValuePair<string, string>(text, (string)item.Attribute(W + "value") ?? text));
                    }
                return props;
            }
        }

        // ================= fragment -> WordprocessingML =================

        private sealed class FragmentWriter
        {
            private readonly Fragment _fragment;
            private readonly string _text;
            private readonly List<Item> _controls;
            private readonly List<List<KeyValuePair<int, int>>> _rows;
            private readonly HashSet<int> _bookmarkStarts = new HashSet<int>();
            private readonly HashSet<int> _bookmarkEnds = new HashSet<int>();

            private sealed class Item
            {
                public ControlProps Props;
                public int Start;
                public int End;
                public int Index;
                public bool Written;
            }

            public FragmentWriter(Fragment fragment)
            {
                _fragment = fragment;
                _text = fragment.Text;
                _controls = fragment.Controls.Select((c, i) => new Item { Props = c.Key, Start = c.Value.Key, End = c.Value.Value, Index = i }).ToList();
                _rows = fragment.Tables.SelectMany(t => t).ToList();
            }

            public XDocument WriteDocument(string headerId)
            {
                var body = new XElement(W + "body", WriteBlocks(0, _text.Length, false));
                var sectPr = new XElement(W + "sectPr");
                if (headerId != null)
                    sectPr.Add(new XElement(W + "headerReference", new XAttribute(W + "type", "default"), new XAttribute(R + "id", headerId)));
                body.Add(sectPr);
                return new XDocument(new XElement(W + "document", Namespaces(), body));
            }

            public XDocument WriteHeader() =>
                new XDocument(new XElement(W + "hdr", Namespaces(), WriteBlocks(0, _text.Length, false)));

            private static IEnumerable<XAttribute> Namespaces() => new[]
            {
                new XAttribute(XNamespace.Xmlns + "w", W.NamespaceName), new XAttribute(XNamespace.Xmlns + "r", R.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "w14", W14.NamespaceName), new XAttribute(XNamespace.Xmlns + "w15", W15.NamespaceName)
            };

            // Paragraphs, tables and block-level controls in [a, b).
            // In a cell the last paragraph mark is the end-of-cell mark, so a cell always ends with a paragraph.
            private List<XElement> WriteBlocks(int a, int b, bool cell)
            {
                var blocks = new List<XElement>();
                int pos = a;
                bool endsWithParagraph = false;
                while (pos < b)
                {
                    var table = _fragment.Tables.FirstOrDefault(t => t[0][0].Key >= pos && StartOfTable(t) == pos && EndOfTable(t) <= b);
                    var control = _controls.Where(c => !c.Written && c.Start == pos && c.End <= b && IsBlock(c)).OrderByDescending(c => c.End).ThenBy(c => c.Index).FirstOrDefault();
                    if (control != null && (table == null || control.End >= EndOfTable(table)))
                    {
                        control.Written = true;
                        int stop = control.End < b && _text[control.End] == '\r' ? control.End + 1 : control.End;
                        blocks.Add(Sdt(control, WriteBlocks(control.Start, stop, false)));
                        pos = stop;
                        endsWithParagraph = true;
                    }
                    else if (table != null)
                    {
                        blocks.Add(WriteTable(table));
                        pos = EndOfTable(table);
                        endsWithParagraph = false;
                    }
                    else
                    {
                        int mark = _text.IndexOf('\r', pos, b - pos);
                        int stop = mark < 0 ? b : mark;
                        var nextTable = _fragment.Tables.Select(StartOfTable).Where(s => s > pos && s < stop).DefaultIfEmpty(-1).Min();
                        if (nextTable > 0)
                            stop = nextTable;
                        blocks.Add(new XElement(W + "p", _fragment.OutlineLevels.TryGetValue(pos, out var level)
                            ? new XElement(W + "pPr", new XElement(W + "outlineLvl", new XAttribute(W + "val", (int)level - 1))) : null, WriteInline(pos, stop)));
                        pos = stop < b && _text[stop] == '\r' ? stop + 1 : stop;
                        endsWithParagraph = true;
                    }
                }
                if (cell && (!endsWithParagraph || a == b || _text[b - 1] == '\r' && blocks.LastOrDefault()?.Name != W + "sdt"))
                    blocks.Add(new XElement(W + "p", WriteInline(b, b)));
                else if (blocks.Count == 0 && a == b && !cell)
                    blocks.Add(new XElement(W + "p", WriteInline(b, b)));
                return blocks;
            }

            private bool IsBlock(Item control)
            {
                if (control.End <= control.Start)
                    return false;
                if (_text.IndexOf('\r', control.Start, control.End - control.Start) >= 0)
                    return !IsRows(control) && !IsCell(control);
                return false;
            }

            private bool IsRows(Item control) =>
                _rows.Any(r => r[0].Key == control.Start) && _rows.Any(r => r.Last().Value + 4 == control.End);

            private bool IsCell(Item control) =>
                _rows.SelectMany(r => r).Any(c => c.Key == control.Start && c.Value + 2 == control.End);

            private static int StartOfTable(List<List<KeyValuePair<int, int>>> table) => table[0][0].Key;

            private static int EndOfTable(List<List<KeyValuePair<int, int>>> table) => table.Last().Last().Value + 4;

            private XElement WriteTable(List<List<KeyValuePair<int, int>>> table)
            {
                int columns = table.Max(r => r.Count);
                var element = new XElement(W + "tbl",
                    new XElement(W + "tblPr", new XElement(W + "tblW", new XAttribute(W + "w", 0), new XAttribute(W + "type", "auto"))),
                    new XElement(W + "tblGrid", Enumerable.Range(0, columns).Select(_ => new XElement(W + "gridCol", new XAttribute(W + "w", 9000 / columns)))));
                element.Add(WriteRows(table, 0, table.Count));
                return element;
            }

            // Rows [from, to) of a table; a control spanning whole rows wraps them.
            private List<XElement> WriteRows(List<List<KeyValuePair<int, int>>> table, int from, int to)
            {
                var result = new List<XElement>();
                for (int i = from; i < to; i++)
                {
                    int rowStart = table[i][0].Key;
                    var control = _controls.Where(c => !c.Written && c.Start == rowStart && IsRows(c))
                        .Select(c => new { c, last = table.FindIndex(r => r.Last().Value + 4 == c.End) })
                        .Where(x => x.last >= i && x.last < to).OrderByDescending(x => x.last).ThenBy(x => x.c.Index).FirstOrDefault();
                    if (control != null)
                    {
                        control.c.Written = true;
                        result.Add(Sdt(control.c, WriteRows(table, i, control.last + 1)));
                        i = control.last;
                        continue;
                    }
                    var row = new XElement(W + "tr");
                    foreach (var cell in table[i])
                    {
                        var tc = new XElement(W + "tc", new XElement(W + "tcPr", new XElement(W + "tcW", new XAttribute(W + "w", 0), new XAttribute(W + "type", "auto"))),
                            WriteBlocks(cell.Key, cell.Value, true));
                        var wrap = _controls.Where(c => !c.Written && c.Start == cell.Key && c.End == cell.Value + 2).OrderBy(c => c.Index).ToList();
                        XElement outer = tc;
                        for (int k = wrap.Count - 1; k >= 0; k--)
                        {
                            wrap[k].Written = true;
                            outer = Sdt(wrap[k], new[] { outer });
                        }
                        row.Add(outer);
                    }
                    result.Add(row);
                }
                return result;
            }

            // Runs, inline controls and bookmarks in [a, b) (no paragraph mark inside).
            private List<XElement> WriteInline(int a, int b)
            {
                var items = new List<XElement>();
                int pos = a;
                while (true)
                {
                    var control = _controls.Where(c => !c.Written && c.Start >= pos && c.End <= b && c.Start <= b)
                        .OrderBy(c => c.Start).ThenByDescending(c => c.End).ThenBy(c => c.Index).FirstOrDefault();
                    int stop = control?.Start ?? b;
                    items.AddRange(Runs(pos, stop));
                    if (control == null)
                        break;
                    control.Written = true;
                    items.Add(Sdt(control, WriteInline(control.Start, control.End)));
                    pos = control.End;
                    if (pos >= b && !_controls.Any(c => !c.Written && c.Start == b && c.End == b))
                        break;
                }
                return items;
            }

            private IEnumerable<XElement> Runs(int a, int b)
            {
                var cuts = new SortedSet<int> { a, b };
                foreach (var bookmark in _fragment.Bookmarks)
                {
                    if (bookmark.Value.Key > a && bookmark.Value.Key < b) cuts.Add(bookmark.Value.Key);
                    if (bookmark.Value.Value > a && bookmark.Value.Value < b) cuts.Add(bookmark.Value.Value);
                }
                var points = cuts.ToList();
                for (int i = 0; i < points.Count; i++)
                {
                    foreach (var mark in BookmarkMarks(points[i]))
                        yield return mark;
                    if (i + 1 < points.Count)
                        yield return Run(points[i], points[i + 1]);
                }
            }

            // Bookmark ends, then starts, at position p (each written once).
            private IEnumerable<XElement> BookmarkMarks(int p)
            {
                var marks = _fragment.Bookmarks;
                for (int i = 0; i < marks.Count; i++)
                    if (marks[i].Value.Value == p && _bookmarkStarts.Contains(i) && _bookmarkEnds.Add(i))
                        yield return new XElement(W + "bookmarkEnd", new XAttribute(W + "id", i));
                for (int i = 0; i < marks.Count; i++)
                {
                    if (marks[i].Value.Key != p || !_bookmarkStarts.Add(i))
                        continue;
                    yield return new XElement(W + "bookmarkStart", new XAttribute(W + "id", i), new XAttribute(W + "name", marks[i].Key));
                    if (marks[i].Value.Value == p && _bookmarkEnds.Add(i))
                        yield return new XElement(W + "bookmarkEnd", new XAttribute(W + "id", i));
                }
            }

            private XElement Run(int a, int b)
            {
                var run = new XElement(W + "r");
                var chunk = new StringBuilder();
                foreach (char ch in _text.Substring(a, b - a))
                {
                    if (ch == '\t' || ch == '\v' || ch == '\a' || ch == '\r')
                    {
                        if (chunk.Length > 0)
                            run.Add(Text(chunk.ToString()));
                        chunk.Clear();
                        if (ch == '\t')
                            run.Add(new XElement(W + "tab"));
                        else if (ch != '\a')
                            run.Add(new XElement(W + "br"));
                    }
                    else
                        chunk.Append(ch);
                }
                if (chunk.Length > 0)
                    run.Add(Text(chunk.ToString()));
                return run;
            }

            private static XElement Text(string text) => new XElement(W + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), text);

            private XElement Sdt(Item control, IEnumerable<XElement> content)
            {
                var p = control.Props;
                var pr = new XElement(W + "sdtPr");
                if (p.Title != null) pr.Add(new XElement(W + "alias", new XAttribute(W + "val", p.Title)));
                if (p.Tag != null) pr.Add(new XElement(W + "tag", new XAttribute(W + "val", p.Tag)));
                if (uint.TryParse(p.Id, out var id)) pr.Add(new XElement(W + "id", new XAttribute(W + "val", unchecked((int)id))));
                if (p.LockContentControl || p.LockContents)
                    pr.Add(new XElement(W + "lock", new XAttribute(W + "val", p.LockContentControl && p.LockContents ? "sdtContentLocked" : p.LockContentControl ? "sdtLocked" : "contentLocked")));
                bool empty = control.End == control.Start && p.Type != WdContentControlType.wdContentControlCheckBox;
                if (empty)
                    pr.Add(new XElement(W + "showingPlcHdr"));
                if (p.MapXPath != null)
                    pr.Add(new XElement(W + "dataBinding", new XAttribute(W + "prefixMappings", p.MapPrefixMappings ?? string.Empty),
                        new XAttribute(W + "xpath", p.MapXPath), new XAttribute(W + "storeItemID", p.MapStoreItemId ?? string.Empty)));
                if (p.Appearance != WdContentControlAppearance.wdContentControlBoundingBox)
                    pr.Add(new XElement(W15 + "appearance", new XAttribute(W15 + "val", p.Appearance == WdContentControlAppearance.wdContentControlHidden ? "hidden" : "tags")));
                IEnumerable<XElement> Items() => p.Entries.Select(e => new XElement(W + "listItem", new XAttribute(W + "displayText", e.Key), new XAttribute(W + "value", e.Value)));
                switch (p.Type)
                {
                    case WdContentControlType.wdContentControlText: pr.Add(new XElement(W + "text")); break;
                    case WdContentControlType.wdContentControlComboBox: pr.Add(new XElement(W + "comboBox", Items())); break;
                    case WdContentControlType.wdContentControlDropdownList: pr.Add(new XElement(W + "dropDownList", Items())); break;
                    case WdContentControlType.wdContentControlDate: pr.Add(new XElement(W + "date")); break;
                    case WdContentControlType.wdContentControlPicture: pr.Add(new XElement(W + "picture")); break;
                    case WdContentControlType.wdContentControlGroup: pr.Add(new XElement(W + "group")); break;
                    case WdContentControlType.wdContentControlBuildingBlockGallery: pr.Add(new XElement(W + "docPartList")); break;
                    case WdContentControlType.wdContentControlRepeatingSection: pr.Add(new XElement(W15 + "repeatingSection")); break;
                    case WdContentControlType.wdContentControlCheckBox:
                        pr.Add(new XElement(W14 + "checkbox",
                            new XElement(W14 + "checked", new XAttribute(W14 + "val", p.Checked ? "1" : "0")),
                            new XElement(W14 + "checkedState", new XAttribute(W14 + "val", char.ConvertToUtf32(p.CheckedSymbol, 0).ToString("X4"))),
                            new XElement(W14 + "uncheckedState", new XAttribute(W14 + "val", char.ConvertToUtf32(p.UncheckedSymbol, 0).ToString("X4")))));
                        break;
                }
                var list = content.ToList();
                if (empty && list.Count == 0)
                    list.Add(new XElement(W + "r", Text(p.PlaceholderText ?? string.Empty)));
                else if (empty)
                {
                    // A block placeholder: its paragraph shows the placeholder text.
                    var first = list.FirstOrDefault(e => e.Name == W + "p");
                    first?.Add(new XElement(W + "r", Text(p.PlaceholderText ?? string.Empty)));
                }
                return new XElement(W + "sdt", pr, new XElement(W + "sdtContent", list));
            }
        }
    }
}
