// Stand-in for Word's object model (NetOffice): "export as PDF" without layout. It writes a valid,
// plain PDF whose pages list the document's text line by line (Helvetica; characters outside ASCII
// are written as '?'), so that a caller can go on reading or amending the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace NetOffice.WordApi
{
    internal static class PdfWriter
    {
        private const int LinesPerPage = 60;

        public static void Write(string path, string text, string title)
        {
            // Cell end marks (\r\a) become tabs rather than line breaks, so table text is not
            // drawn as a grid as in Word's export.
            var lines = (text ?? string.Empty).Replace("\r\a", "\t").Replace('\a', ' ').Split('\r', '\v').ToList();
            var pages = new List<List<string>>();
            for (int i = 0; i < Math.Max(1, lines.Count); i += LinesPerPage)
                pages.Add(lines.Skip(i).Take(LinesPerPage).ToList());

            var objects = new List<string>();
            int pageCount = pages.Count;
            // 1 catalog, 2 pages, 3 font, 4 info, then a page and its content per page.
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add("<< /Type /Pages /Count " + pageCount + " /Kids [" + string.Join(" ", Enumerable.Range(0, pageCount).Select(p => (5 + 2 * p) + " 0 R")) + "] >>");
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
            objects.Add("<< /Title (" + Escape(title ?? string.Empty) + ") /Producer (Word stand-in) >>");
            for (int p = 0; p < pageCount; p++)
            {
                var content = new StringBuilder("BT /F1 10 Tf 12 TL 50 800 Td\n");
                foreach (var line in pages[p])
                    content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                content.Append("ET");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (6 + 2 * p) + " 0 R >>");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R /Info 4 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(directory);
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(pdf.ToString()));
        }

        private static string Escape(string text)
        {
            var escaped = new StringBuilder();
            foreach (char ch in text)
            {
                if (ch == '(' || ch == ')' || ch == '\\')
                    escaped.Append('\\').Append(ch);
                else if (ch == '\t')
                    escaped.Append("    ");
                else if (ch < 32 || ch > 126)
                    escaped.Append('?');
                else
                    escaped.Append(ch);
            }
            return escaped.ToString();
        }
    }
}
