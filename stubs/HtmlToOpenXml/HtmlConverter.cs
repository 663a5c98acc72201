// Stand-in for HtmlToOpenXml's HtmlConverter (stubs/HtmlToOpenXml): turns HTML, parsed by HtmlAgilityPack,
// into Open XML body elements: a Table (rows of cells) for each <table>, a Paragraph for each block element
// (p, div, h1-h6, li, ...) and for loose text, <br> as a line break. Text only: no styles, images or links.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using HtmlAgilityPack;

namespace NotesFor.HtmlToOpenXml
{
    public class HtmlConverter
    {
        private static readonly HashSet<string> BlockTags = new HashSet<string>
        {
            "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "ul", "ol", "blockquote", "pre",
            "body", "html", "section", "article", "header", "footer", "center", "form"
        };

        private readonly MainDocumentPart mainPart;

        public HtmlConverter(MainDocumentPart mainPart)
        {
            this.mainPart = mainPart;
        }

        /// <summary>The document part the elements are made for.</summary>
        public MainDocumentPart MainPart => mainPart;

        /// <summary>Converts an HTML fragment or page into body elements, in document order.</summary>
        public IList<OpenXmlCompositeElement> Parse(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html ?? "");
            var result = new List<OpenXmlCompositeElement>();
            Paragraph current = null;
            AddBlockChildren(doc.DocumentNode, result, ref current);
            return result;
        }

        private void AddBlockChildren(HtmlNode parent, IList<OpenXmlCompositeElement> result, ref Paragraph current)
        {
            foreach (var node in parent.ChildNodes)
            {
                string name = node.Name.ToLowerInvariant();
                if (node.NodeType == HtmlNodeType.Comment || name == "head" || name == "script" || name == "style")
                {
                    continue;
                }
                if (name == "table")
                {
                    current = null;
                    result.Add(ConvertTable(node));
                }
                else if (node.NodeType == HtmlNodeType.Element && BlockTags.Contains(name))
                {
                    // In this stub a <li> becomes a plain paragraph with no bullet or number,
                    // whereas HtmlToOpenXml gives list items list numbering.
                    current = null;
                    AddBlockChildren(node, result, ref current);
                    current = null;
                }
                else
                {
                    // Inline content (text, spans, <br>) joins the paragraph being filled.
                    if (current == null)
                    {
                        if (node.NodeType == HtmlNodeType.Text && string.IsNullOrWhiteSpace(node.InnerText))
                        {
                            continue;
                        }
                        current = new Paragraph();
                        result.Add(current);
                    }
                    AddInline(node, current);
                }
            }
        }

        private static void AddInline(HtmlNode node, Paragraph paragraph)
        {
            if (node.NodeType == HtmlNodeType.Text)
            {
                string text = Regex.Replace(WebUtility.HtmlDecode(node.InnerText), @"\s+", " ");
                if (text.Length > 0)
                {
                    paragraph.AppendChild(new Run(new Text(text) { Space = SpaceProcessingModeValues.Preserve }));
                }
            }
            else if (node.Name.ToLowerInvariant() == "br")
            {
                paragraph.AppendChild(new Run(new Break()));
            }
            else
            {
                foreach (var child in node.ChildNodes)
                {
                    AddInline(child, paragraph);
                }
            }
        }

        private Table ConvertTable(HtmlNode tableNode)
        {
            var table = new Table(new TableProperties(new TableWidth { Type = TableWidthUnitValues.Auto, Width = "0" }));
            // Rows of this table only: those of nested tables stay inside their cells.
            foreach (var row in Rows(tableNode))
            {
                var tableRow = new TableRow();
                foreach (var cellNode in row.ChildNodes.Where(n => n.Name == "td" || n.Name == "th"))
                {
                    var cell = new TableCell();
                    var cellProperties = new TableCellProperties();
                    int span;
                    // This stub ignores rowspan, so a cell spanning rows leaves the later rows one
                    // cell short and their cells shift left; HtmlToOpenXml merges such a cell
                    // vertically instead.
                    if (int.TryParse(cellNode.GetAttributeValue("colspan", "1"), out span) && span > 1)
                    {
                        cellProperties.AppendChild(new GridSpan { Val = span });
                    }
                    cell.AppendChild(cellProperties);
                    var content = new List<OpenXmlCompositeElement>();
                    Paragraph current = null;
                    AddBlockChildren(cellNode, content, ref current);
                    foreach (var element in content)
                    {
                        cell.AppendChild(element);
                    }
                    // A cell must end with a paragraph.
                    if (!(cell.LastChild is Paragraph))
                    {
                        cell.AppendChild(new Paragraph());
                    }
                    tableRow.AppendChild(cell);
                }
                table.AppendChild(tableRow);
            }
            return table;
        }

        private static IEnumerable<HtmlNode> Rows(HtmlNode tableNode)
        {
            foreach (var child in tableNode.ChildNodes)
            {
                string name = child.Name.ToLowerInvariant();
                if (name == "tr")
                {
                    yield return child;
                }
                else if (name == "thead" || name == "tbody" || name == "tfoot")
                {
                    foreach (var row in child.ChildNodes.Where(n => n.Name.ToLowerInvariant() == "tr"))
                    {
                        yield return row;
                    }
                }
            }
        }
    }
}
