// Stand-in for Word's object model (NetOffice): the in-memory text of one story (main text,
// header, comment) and the spans anchored in it. Positions are character offsets like Word's
// Range.Start/End; paragraphs end with "\r", table cells and rows with "\r\a". Content controls,
// bookmarks, table cells, formatting and live ranges are anchors that move with every edit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    internal sealed class Anchor
    {
        public int Start;
        public int End;
        // Text inserted exactly at an inclusive anchor's start or end goes inside it (content
        // controls, cells, formatting); a plain range or bookmark does not grow.
        public bool Inclusive;
        public ContentControl Control;
    }

    internal sealed class FormatSpan
    {
        public Anchor Anchor;
        public string Key;
        public object Value;
    }

    /// <summary>A copied piece of a story: its text and what is anchored in it, positions relative to its start.</summary>
    internal sealed class Fragment
    {
        public string Text = string.Empty;
        public readonly List<KeyValuePair<ControlProps, KeyValuePair<int, int>>> Controls = new List<KeyValuePair<ControlProps, KeyValuePair<int, int>>>();
        // table -> rows -> cell content spans
        public readonly List<List<List<KeyValuePair<int, int>>>> Tables = new List<List<List<KeyValuePair<int, int>>>>();
        public readonly List<KeyValuePair<string, KeyValuePair<int, int>>> Bookmarks = new List<KeyValuePair<string, KeyValuePair<int, int>>>();
        // paragraph start -> outline level, for the paragraphs that are not body text
        public readonly Dictionary<int, WdOutlineLevel> OutlineLevels = new Dictionary<int, WdOutlineLevel>();
    }

    internal sealed class Story
    {
        internal const string CellMark = "\r\a";

        private static long s_lastControlId = 1000000000;
        // Every anchor, weakly: ranges nobody holds any more drop out.
        private readonly List<WeakReference<Anchor>> _anchors = new List<WeakReference<Anchor>>();
        private int _pruneAt = 1024;

        public Story(Document document, WdStoryType type)
        {
            Document = document;
            Type = type;
        }

        public Document Document { get; }
        public WdStoryType Type { get; }
        public StringBuilder Text { get; } = new StringBuilder();
        public List<ContentControl> Controls { get; } = new List<ContentControl>();
        public List<Bookmark> Bookmarks { get; } = new List<Bookmark>();
        public List<Table> Tables { get; } = new List<Table>();
        public List<FormatSpan> Formats { get; } = new List<FormatSpan>();

        public int Length => Text.Length;

        public Anchor NewAnchor(int start, int end, bool inclusive)
        {
            start = Clamp(start);
            end = Math.Max(start, Clamp(end));
            var anchor = new Anchor { Start = start, End = end, Inclusive = inclusive };
            if (_anchors.Count >= _pruneAt)
            {
                _anchors.RemoveAll(w => !w.TryGetTarget(out _));
                _pruneAt = Math.Max(1024, _anchors.Count * 2);
            }
            _anchors.Add(new WeakReference<Anchor>(anchor));
            return anchor;
        }

        public int Clamp(int position) => Math.Max(0, Math.Min(position, Text.Length));

        public string GetText(int start, int end)
        {
            start = Clamp(start);
            end = Clamp(end);
            return end > start ? Text.ToString(start, end - start) : string.Empty;
        }

        // Word's content control IDs are large numbers kept as strings.
        public static string NextControlId() => global::System.Threading.Interlocked.Increment(ref s_lastControlId).ToString();

        // An id kept from a file is not handed out again.
        private static void KeepControlId(string id)
        {
            long last;
            while (long.TryParse(id, out var kept) && kept > (last = global::System.Threading.Interlocked.Read(ref s_lastControlId))
                && global::System.Threading.Interlocked.CompareExchange(ref s_lastControlId, kept, last) != last)
            {
            }
        }

        /// <summary>True when the item spanning [a, b) is hit by the range [s, e) (a collapsed range hits what holds it).</summary>
        public static bool Hits(int a, int b, int s, int e) => s == e ? (a <= s && s < b) || (a == b && a == s) : a < e && s < b;

        /// <summary>
        /// Replaces [start, end) by <paramref name="text"/>. Controls lying inside a replaced span
        /// are deleted with it (except the control edited through <paramref name="owner"/> and those
        /// around it); anchors after the span move. With <paramref name="structural"/> an insertion
        /// lands outside the anchors that touch it (a new table row, a table).
        /// </summary>
        public void Replace(int start, int end, string text, ContentControl owner = null, bool structural = false)
        {
            text = text ?? string.Empty;
            int s = Clamp(start), e = Math.Max(s, Clamp(end)), n = text.Length;
            if (s == e && n == 0)
                return;

            if (s < e)
            {
                var doomed = Controls.Where(c => c.Anchor.Start >= s && c.Anchor.End <= e && IsDeletedWith(c, s, e, owner)).ToList();
                foreach (var control in doomed)
                    Document?.RaiseContentControlBeforeDeleteEvent(control, false);
                foreach (var control in doomed)
                    control.Detach();
                foreach (var table in Tables.Where(t => t.Start >= s && t.End <= e).ToList())
                    table.Detach();
            }

            Text.Remove(s, e - s);
            Text.Insert(s, text);

            for (int i = _anchors.Count - 1; i >= 0; i--)
            {
                if (!_anchors[i].TryGetTarget(out var anchor))
                {
                    _anchors.RemoveAt(i);
                    continue;
                }
                bool grows = anchor.Inclusive && !structural
                    && (owner == null || anchor.Control == null || anchor.Control == owner || anchor.Control.Contains(owner));
                anchor.Start = Move(anchor.Start, false, grows, s, e, n);
                anchor.End = Math.Max(anchor.Start, Move(anchor.End, true, grows, s, e, n));
            }

            if (Document != null)
            {
                Document.Saved = false;
                foreach (var control in Controls.Where(c => c.Anchor.Start <= s && c.Anchor.End >= s + n).ToList())
                    control.OnContentChanged();
            }
        }

        private static bool IsDeletedWith(ContentControl control, int s, int e, ContentControl owner)
        {
            if (owner != null && (control == owner || control.Contains(owner)))
                return false;
            bool sameSpan = control.Anchor.Start == s && control.Anchor.End == e;
            return !sameSpan || (owner != null && owner.Contains(control));
        }

        private static int Move(int p, bool isEnd, bool grows, int s, int e, int n)
        {
            if (p < s)
                return p;
            if (p > e)
                return p + n - (e - s);
            if (s == e)
                return isEnd ? (grows ? p + n : p) : (grows ? p : p + n);
            if (p == s)
                return s;
            if (p == e)
                return s + n;
            return isEnd ? s + n : s;
        }

        // ---- queries ----

        /// <summary>Controls inside [start, end), outermost first; with an owner, only those within the owner.</summary>
        public List<ContentControl> ControlsIn(int start, int end, ContentControl owner)
        {
            return Controls
                .Where(c => c != owner && c.Anchor.Start >= start && c.Anchor.End <= end && (owner == null || owner.Contains(c)))
                .OrderBy(c => c.Anchor.Start).ThenByDescending(c => c.Anchor.End).ThenBy(c => c.Order)
                .ToList();
        }

        /// <summary>The innermost control whose content holds [start, end); with an owner, the owner or one around it.</summary>
        public ContentControl ControlAround(int start, int end, ContentControl owner)
        {
            if (owner != null && !owner.IsDisposed)
                return owner;
            return Controls
                .Where(c => c.Anchor.Start <= start && end <= c.Anchor.End)
                .OrderBy(c => c.Anchor.End - c.Anchor.Start).ThenByDescending(c => c.Order)
                .FirstOrDefault();
        }

        /// <summary>Paragraph spans [start, end) including their end mark, in order.</summary>
        public List<KeyValuePair<int, int>> ParagraphSpans()
        {
            var spans = new List<KeyValuePair<int, int>>();
            int begin = 0;
            for (int i = 0; i < Text.Length; i++)
            {
                if (Text[i] != '\r')
                    continue;
                int stop = i + 1;
                if (stop < Text.Length && Text[stop] == '\a')
                    stop++;
                spans.Add(new KeyValuePair<int, int>(begin, stop));
                begin = stop;
                i = stop - 1;
            }
            if (begin < Text.Length)
                spans.Add(new KeyValuePair<int, int>(begin, Text.Length));
            return spans;
        }

        public List<KeyValuePair<int, int>> ParagraphsOf(int start, int end)
        {
            var all = ParagraphSpans();
            var hit = all.Where(p => Hits(p.Key, p.Value, start, end)).ToList();
            if (hit.Count == 0 && all.Count > 0 && start >= all[all.Count - 1].Value)
                hit.Add(all[all.Count - 1]);
            return hit;
        }

        public List<Table> TablesOf(int start, int end) =>
            Tables.Where(t => Hits(t.Start, t.End, start, end)).OrderBy(t => t.Start).ToList();

        public Cell CellAt(int position) =>
            Tables.SelectMany(t => t.RowList).SelectMany(r => r.CellList)
                .FirstOrDefault(c => Hits(c.Anchor.Start, c.Anchor.End + 2, position, position));

        public List<Cell> CellsOf(int start, int end) =>
            Tables.SelectMany(t => t.RowList).SelectMany(r => r.CellList)
                .Where(c => Hits(c.Anchor.Start, c.Anchor.End + 2, start, end))
                .ToList();

        // ---- copy / insert ----

        public Fragment Extract(int start, int end)
        {
            var fragment = new Fragment { Text = GetText(start, end) };
            foreach (var control in ControlsIn(start, end, null))
                fragment.Controls.Add(new KeyValuePair<ControlProps, KeyValuePair<int, int>>(control.Props.Clone(),
                    new KeyValuePair<int, int>(control.Anchor.Start - start, control.Anchor.End - start)));
            foreach (var table in Tables.OrderBy(t => t.Start))
            {
                var rows = table.RowList.Where(r => r.Start >= start && r.End <= end)
                    .Select(r => r.CellList.Select(c => new KeyValuePair<int, int>(c.Anchor.Start - start, c.Anchor.End - start)).ToList())
                    .ToList();
                if (rows.Count > 0)
                    fragment.Tables.Add(rows);
            }
            foreach (var bookmark in Bookmarks.Where(b => b.Anchor.Start >= start && b.Anchor.End <= end))
                fragment.Bookmarks.Add(new KeyValuePair<string, KeyValuePair<int, int>>(bookmark.Name,
                    new KeyValuePair<int, int>(bookmark.Anchor.Start - start, bookmark.Anchor.End - start)));
            foreach (var paragraph in ParagraphSpans().Where(p => p.Key >= start && p.Value <= end))
            {
                var level = (WdOutlineLevel)GetFormat(paragraph.Key, paragraph.Value, "OutlineLevel", WdOutlineLevel.wdOutlineLevelBodyText);
                if (level != WdOutlineLevel.wdOutlineLevelBodyText)
                    fragment.OutlineLevels[paragraph.Key - start] = level;
            }
            return fragment;
        }

        /// <summary>Inserts a copy of <paramref name="fragment"/> at <paramref name="position"/>; table rows join the table they are inserted into.</summary>
        public void Insert(int position, Fragment fragment, ContentControl owner, bool keepIds)
        {
            position = Clamp(position);
            bool structural = fragment.Tables.Count > 0;
            Replace(position, position, fragment.Text, owner, structural);
            foreach (var rows in fragment.Tables)
            {
                if (rows.Count == 0 || rows[0].Count == 0)
                    continue;
                int firstCell = position + rows[0][0].Key;
                int rowEnd = position + rows[rows.Count - 1].Last().Value + 4;
                var table = Tables.FirstOrDefault(t => t.RowList.Count > 0 && (t.End == firstCell || t.RowList.Any(r => r.Start == rowEnd)));
                int index;
                if (table == null)
                {
                    table = new Table(this);
                    Tables.Add(table);
                    index = 0;
                }
                else
                {
                    index = table.RowList.FindIndex(r => r.Start == rowEnd);
                    if (index < 0)
                        index = table.RowList.Count;
                }
                foreach (var cells in rows)
                {
                    var row = new Row(table);
                    foreach (var span in cells)
                        row.CellList.Add(new Cell(row, NewAnchor(position + span.Key, position + span.Value, true)));
                    table.RowList.Insert(index++, row);
                }
            }
            foreach (var item in fragment.Controls)
            {
                var props = item.Key.Clone();
                // New IDs here count up one at a time from 1000000001. A pasted control keeps its
                // ID only with keepIds and when no control in the document already has it. Word
                // does not issue content control IDs in sequence.
                if (!keepIds || string.IsNullOrEmpty(props.Id) || Document?.FindControl(props.Id) != null)
                    props.Id = NextControlId();
                KeepControlId(props.Id);
                var control = new ContentControl(this, NewAnchor(position + item.Value.Key, position + item.Value.Value, true), props);
                Controls.Add(control);
                Document?.RaiseContentControlAfterAddEvent(control, false);
            }
            foreach (var item in fragment.Bookmarks)
            {
                Bookmarks.RemoveAll(b => b.Name == item.Key);
                Bookmarks.Add(new Bookmark(this, item.Key, NewAnchor(position + item.Value.Key, position + item.Value.Value, false)));
            }
            foreach (var paragraph in ParagraphSpans().Where(p => fragment.OutlineLevels.ContainsKey(p.Key - position)))
                SetFormat(paragraph.Key, paragraph.Value, "OutlineLevel", fragment.OutlineLevels[paragraph.Key - position]);
        }

        // ---- formatting ----

        public object GetFormat(int start, int end, string key, object fallback)
        {
            // Only a span holding the whole range counts, the latest added first. A range whose
            // parts are formatted differently therefore gets the fallback, whereas Word reports
            // most mixed paragraph and font settings as wdUndefined.
            for (int i = Formats.Count - 1; i >= 0; i--)
            {
                var span = Formats[i];
                if (span.Key == key && span.Anchor.Start <= start && end <= span.Anchor.End)
                    return span.Value;
            }
            return fallback;
        }

        public void SetFormat(int start, int end, string key, object value)
        {
            Formats.RemoveAll(f => f.Key == key && f.Anchor.Start >= start && f.Anchor.End <= end);
            Formats.Add(new FormatSpan { Anchor = NewAnchor(start, end, true), Key = key, Value = value });
        }
    }
}
