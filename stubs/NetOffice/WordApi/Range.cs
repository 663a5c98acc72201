// Stand-in for Word's object model (NetOffice): Range and Selection over the in-memory story text,
// with Find, character and paragraph formatting. Nothing is laid out: positions are characters.
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    public class Range : COMObject
    {
        internal Story StoryRef;
        internal Anchor Span;
        // The content control whose Range this is (its content, inside its marks).
        internal ContentControl Owner;

        internal Range(Story story, int start, int end, COMObject parent, ContentControl owner = null) : base(parent)
        {
            StoryRef = story;
            Span = story?.NewAnchor(start, end, false) ?? new Anchor();
            Owner = owner;
        }

        public int Start
        {
            get => Span.Start;
            set
            {
                Owner = null;
                Span.Start = StoryRef.Clamp(value);
                if (Span.End < Span.Start)
                    Span.End = Span.Start;
            }
        }

        public int End
        {
            get => Span.End;
            set
            {
                Owner = null;
                Span.End = StoryRef.Clamp(value);
                if (Span.Start > Span.End)
                    Span.Start = Span.End;
            }
        }

        public Document Document => StoryRef.Document;

        public Application Application => Document?.Application;

        public WdStoryType StoryType => StoryRef.Type;

        /// <summary>Word has one story of each type here, so there is never a linked next one.</summary>
        public Range NextStoryRange => null;

        public string Text
        {
            get => StoryRef.GetText(Start, End);
            set
            {
                int s = Start;
                if (HasTableMarks())
                {
                    ClearSpan();
                    StoryRef.Replace(s, s, value, Owner);
                }
                else
                    StoryRef.Replace(s, End, value, Owner);
                Span.Start = s;
                Span.End = s + (value ?? string.Empty).Length;
            }
        }

        public Range Duplicate => new Range(StoryRef, Start, End, this, Owner);

        public Range FormattedText
        {
            get => Duplicate;
            set
            {
                var fragment = value.StoryRef.Extract(value.Start, value.End);
                int s = Start;
                var wholeRows = StoryRef.Tables.SelectMany(t => t.RowList).Where(r => r.Start >= Start && r.End <= End).ToList();
                if (fragment.Tables.Count > 0 && wholeRows.Count > 0 && wholeRows.Min(r => r.Start) == Start && wholeRows.Max(r => r.End) == End)
                {
                    foreach (var row in wholeRows)
                        row.Delete();
                }
                else
                    s = ClearSpan();
                StoryRef.Insert(s, fragment, Owner, false);
                Span.Start = s;
                Span.End = s + fragment.Text.Length;
            }
        }

        public ContentControls ContentControls
        {
            get
            {
                var story = StoryRef;
                var anchor = Span;
                var owner = Owner;
                return new ContentControls(this, story, () => story.ControlsIn(anchor.Start, anchor.End, owner), this);
            }
        }

        public ContentControl ParentContentControl => StoryRef.ControlAround(Start, End, Owner);

        public Bookmarks Bookmarks
        {
            get
            {
                var anchor = Span;
                var story = StoryRef;
                return new Bookmarks(this, story, () => story.Bookmarks.Where(b => b.Anchor.Start >= anchor.Start && b.Anchor.End <= anchor.End), this);
            }
        }

        public Paragraphs Paragraphs
        {
            get
            {
                var anchor = Span;
                var story = StoryRef;
                return new Paragraphs(this, story, () => story.ParagraphsOf(anchor.Start, anchor.End));
            }
        }

        public Tables Tables
        {
            get
            {
                var anchor = Span;
                var story = StoryRef;
                return new Tables(this, () => story.TablesOf(anchor.Start, anchor.End));
            }
        }

        public Rows Rows
        {
            get
            {
                var anchor = Span;
                var story = StoryRef;
                return new Rows(this, null, () => story.CellsOf(anchor.Start, anchor.End).Select(c => c.Row).Distinct().ToList());
            }
        }

        public Cells Cells
        {
            get
            {
                var anchor = Span;
                var story = StoryRef;
                return new Cells(this, () => story.CellsOf(anchor.Start, anchor.End));
            }
        }

        public Comments Comments
        {
            get
            {
                var anchor = Span;
                var doc = Document;
                return new Comments(this, doc, () => doc.CommentList.Where(c => c.Scope.StoryRef == StoryRef && Story.Hits(c.Scope.Start, c.Scope.End, anchor.Start, anchor.End)));
            }
        }

        public Revisions Revisions => new Revisions(this);

        public ShapeRange ShapeRange => new ShapeRange(this);

        public Find Find => new Find(this);

        public Font Font
        {
            get => new Font(this, StoryRef, Span);
            // The assigned Font is ignored here, unlike Word, where setting Range.Font applies
            // that font's formatting to the range.
            set { }
        }

        public ParagraphFormat ParagraphFormat
        {
            get
            {
                var spans = StoryRef.ParagraphsOf(Start, End);
                int s = spans.Count > 0 ? spans[0].Key : Start, e = spans.Count > 0 ? spans[spans.Count - 1].Value : End;
                return new ParagraphFormat(this, StoryRef, StoryRef.NewAnchor(s, e, true));
            }
            // The assigned format is ignored here, unlike Word, where setting ParagraphFormat
            // applies its formatting to the range's paragraphs.
            set { }
        }

        public ListFormat ListFormat => new ListFormat(this);

        public int Bold
        {
            get => Font.Bold;
            set => Font.Bold = value;
        }

        public WdColorIndex HighlightColorIndex
        {
            get => (WdColorIndex)StoryRef.GetFormat(Start, End, "HighlightColorIndex", WdColorIndex.wdNoHighlight);
            set => StoryRef.SetFormat(Start, End, "HighlightColorIndex", value);
        }

        /// <summary>The range as a Flat OPC package (the text, controls, tables and bookmarks it holds).</summary>
        public string WordOpenXML => DocxIO.ToFlatOpc(StoryRef.Extract(Start, End), Document);

        public void SetRange(int start, int end)
        {
            Owner = null;
            Span.Start = StoryRef.Clamp(start);
            Span.End = Math.Max(Span.Start, StoryRef.Clamp(end));
        }

        public void Select() => Application?.Selection.SetTo(this);

        public bool InRange(Range range) => range != null && range.StoryRef == StoryRef && Start >= range.Start && End <= range.End;

        public override bool EqualsOnServer(ICOMObject obj) =>
            obj is Range other && other.StoryRef == StoryRef && other.Start == Start && other.End == End;

        /// <summary>Deletes the text (a collapsed range: the next character); table marks stay. Returns 1 when something was deleted.</summary>
        public int Delete(object unit = null, object count = null)
        {
            // Unit and count are ignored, so only one character or the whole range goes and 1 or 0
            // comes back. Word deletes count units and returns how many it deleted.
            if (Start == End)
            {
                if (End >= StoryRef.Length)
                    return 0;
                Span.End = End + 1;
            }
            int before = StoryRef.Length;
            ClearSpan();
            return StoryRef.Length < before ? 1 : 0;
        }

        public void InsertAfter(string text)
        {
            int s = Start, e = End;
            StoryRef.Replace(e, e, text, Owner);
            Span.Start = s;
            Span.End = e + (text ?? string.Empty).Length;
        }

        public void InsertBefore(string text)
        {
            int s = Start, e = End;
            StoryRef.Replace(s, s, text, Owner);
            Span.Start = s;
            Span.End = e + (text ?? string.Empty).Length;
        }

        public void InsertParagraphAfter() => InsertAfter("\r");

        public void InsertParagraphBefore() => InsertBefore("\r");

        /// <summary>Replaces the range with the content of a file (a .docx, an HTML fragment or plain text).</summary>
        public void InsertFile(string fileName, object range = null, object confirmConversions = null, object link = null, object attachment = null)
            => InsertFragment(DocxIO.ReadFragment(fileName));

        /// <summary>Replaces the range with WordprocessingML / Flat OPC (or HTML) content.</summary>
        public void InsertXML(string xml, object transform = null) => InsertFragment(DocxIO.FragmentFromXml(xml));

        /// <summary>Writes the range to a file: filtered HTML, or a .docx for the other formats.</summary>
        public void ExportFragment(string fileName, WdSaveFormat format) => DocxIO.WriteFragment(StoryRef.Extract(Start, End), fileName, format, Document);

        public int Expand(object unit = null)
        {
            int before = End - Start;
            var span = UnitAround(ToUnit(unit, WdUnits.wdWord), Start, End);
            if (span.HasValue)
                SetRange(span.Value.Key, span.Value.Value);
            return End - Start - before;
        }

        public Range Next(object unit = null, object count = null)
        {
            var u = ToUnit(unit, WdUnits.wdCharacter);
            int n = count == null || count == Type.Missing ? 1 : Convert.ToInt32(count);
            int position = End;
            KeyValuePair<int, int>? span = null;
            for (int i = 0; i < n; i++)
            {
                span = UnitAfter(u, position);
                if (span == null)
                    return null;
                position = span.Value.Value;
            }
            return span == null ? null : new Range(StoryRef, span.Value.Key, span.Value.Value, this);
        }

        public Range Previous(object unit = null, object count = null)
        {
            var u = ToUnit(unit, WdUnits.wdCharacter);
            int n = count == null || count == Type.Missing ? 1 : Convert.ToInt32(count);
            int position = Start;
            KeyValuePair<int, int>? span = null;
            for (int i = 0; i < n; i++)
            {
                if (position <= 0)
                    return null;
                span = UnitAround(u, position - 1, position - 1);
                if (span == null)
                    return null;
                position = span.Value.Key;
            }
            return span == null ? null : new Range(StoryRef, span.Value.Key, span.Value.Value, this);
        }

        public object Information(WdInformation type)
        {
            Cell startCell = StoryRef.CellAt(Start);
            Cell endCell = StoryRef.CellAt(End > Start ? End - 1 : End);
            Table table = startCell?.Row.Table;
            switch (type)
            {
                case WdInformation.wdWithInTable: return startCell != null;
                case WdInformation.wdStartOfRangeRowNumber: return startCell?.RowIndex ?? -1;
                case WdInformation.wdEndOfRangeRowNumber: return endCell?.RowIndex ?? -1;
                case WdInformation.wdStartOfRangeColumnNumber: return startCell?.ColumnIndex ?? -1;
                case WdInformation.wdEndOfRangeColumnNumber: return endCell?.ColumnIndex ?? -1;
                case WdInformation.wdMaximumNumberOfRows: return table?.RowList.Count ?? -1;
                case WdInformation.wdMaximumNumberOfColumns: return table == null ? -1 : table.RowList.Max(r => r.CellList.Count);
                case WdInformation.wdInHeaderFooter: return StoryRef.Type == WdStoryType.wdPrimaryHeaderStory;
                case WdInformation.wdHeaderFooterType: return StoryRef.Type == WdStoryType.wdPrimaryHeaderStory ? 1 : -1;
                case WdInformation.wdInContentControl: return ParentContentControl != null;
                // Every other information type gives -1 here, not the value Word would report.
                default: return -1;
            }
        }

        public object get_Information(WdInformation type) => Information(type);

        // ---- helpers ----

        // Deletes the range's text but keeps the end marks of table cells and rows that are not
        // deleted whole; returns where the range now starts.
        internal int ClearSpan()
        {
            int s = Start, e = End;
            var marks = TableMarks(s, e);
            if (marks.Count == 0)
            {
                StoryRef.Replace(s, e, string.Empty, Owner);
                return s;
            }
            int upper = e;
            foreach (var mark in marks)
            {
                if (mark.Value < upper)
                    StoryRef.Replace(mark.Value, upper, string.Empty, Owner);
                upper = Math.Min(upper, mark.Key);
            }
            if (s < upper)
                StoryRef.Replace(s, upper, string.Empty, Owner);
            return s;
        }

        private bool HasTableMarks() => TableMarks(Start, End).Count > 0;

        // End marks of cells and rows in [s, e) of tables not lying wholly inside it, last first.
        private List<KeyValuePair<int, int>> TableMarks(int s, int e)
        {
            var marks = new List<KeyValuePair<int, int>>();
            foreach (var table in StoryRef.Tables.Where(t => t.Start < e && s < t.End && !(t.Start >= s && t.End <= e)))
            {
                foreach (var row in table.RowList)
                {
                    foreach (var cell in row.CellList)
                        marks.Add(new KeyValuePair<int, int>(cell.Anchor.End, cell.Anchor.End + 2));
                    marks.Add(new KeyValuePair<int, int>(row.End - 2, row.End));
                }
            }
            return marks.Where(m => m.Key < e && s < m.Value).OrderByDescending(m => m.Key).ToList();
        }

        private void InsertFragment(Fragment fragment)
        {
            int s = ClearSpan();
            StoryRef.Insert(s, fragment, Owner, false);
            Span.Start = s;
            Span.End = s + fragment.Text.Length;
        }

        internal static WdUnits ToUnit(object unit, WdUnits fallback)
        {
            if (unit == null || unit == Type.Missing)
                return fallback;
            return (WdUnits)Convert.ToInt32(unit);
        }

        // The unit holding [start, end), grown to whole units.
        internal KeyValuePair<int, int>? UnitAround(WdUnits unit, int start, int end)
        {
            var story = StoryRef;
            switch (unit)
            {
                case WdUnits.wdCharacter:
                    return start < end ? new KeyValuePair<int, int>(start, end)
                        : start < story.Length ? new KeyValuePair<int, int>(start, start + 1) : (KeyValuePair<int, int>?)null;
                case WdUnits.wdWord:
                {
                    int s = start, e = Math.Max(end, start);
                    while (s > 0 && IsWordChar(story.Text[s - 1]))
                        s--;
                    while (e < story.Length && IsWordChar(story.Text[e]))
                        e++;
                    while (e < story.Length && story.Text[e] == ' ')
                        e++;
                    if (s == e && e < story.Length)
                        e++;
                    return new KeyValuePair<int, int>(s, e);
                }
                case WdUnits.wdParagraph:
                {
                    var spans = story.ParagraphsOf(start, end);
                    return spans.Count == 0 ? (KeyValuePair<int, int>?)null : new KeyValuePair<int, int>(spans[0].Key, spans[spans.Count - 1].Value);
                }
                case WdUnits.wdCell:
                {
                    var cells = story.CellsOf(start, end);
                    return cells.Count == 0 ? (KeyValuePair<int, int>?)null : new KeyValuePair<int, int>(cells.Min(c => c.Anchor.Start), cells.Max(c => c.Anchor.End + 2));
                }
                case WdUnits.wdRow:
                {
                    var rows = story.CellsOf(start, end).Select(c => c.Row).Distinct().ToList();
                    return rows.Count == 0 ? (KeyValuePair<int, int>?)null : new KeyValuePair<int, int>(rows.Min(r => r.Start), rows.Max(r => r.End));
                }
                case WdUnits.wdTable:
                {
                    var tables = story.TablesOf(start, end);
                    return tables.Count == 0 ? (KeyValuePair<int, int>?)null : new KeyValuePair<int, int>(tables.Min(t => t.Start), tables.Max(t => t.End));
                }
                default:
                    return new KeyValuePair<int, int>(0, story.Length);
            }
        }

        // The first whole unit starting at or after position.
        private KeyValuePair<int, int>? UnitAfter(WdUnits unit, int position)
        {
            var story = StoryRef;
            if (position >= story.Length)
                return null;
            switch (unit)
            {
                case WdUnits.wdParagraph:
                {
                    var next = story.ParagraphSpans().FirstOrDefault(p => p.Key >= position);
                    return next.Value > next.Key ? next : (KeyValuePair<int, int>?)null;
                }
                case WdUnits.wdCell:
                {
                    var cell = story.Tables.SelectMany(t => t.RowList).SelectMany(r => r.CellList)
                        .Where(c => c.Anchor.Start >= position).OrderBy(c => c.Anchor.Start).FirstOrDefault();
                    return cell == null ? (KeyValuePair<int, int>?)null : new KeyValuePair<int, int>(cell.Anchor.Start, cell.Anchor.End + 2);
                }
                case WdUnits.wdRow:
                {
                    var row = story.Tables.SelectMany(t => t.RowList).Where(r => r.Start >= position).OrderBy(r => r.Start).FirstOrDefault();
                    return row == null ? (KeyValuePair<int, int>?)null : new KeyValuePair<int, int>(row.Start, row.End);
                }
                case WdUnits.wdTable:
                {
                    var table = story.Tables.Where(t => t.Start >= position).OrderBy(t => t.Start).FirstOrDefault();
                    return table == null ? (KeyValuePair<int, int>?)null : new KeyValuePair<int, int>(table.Start, table.End);
                }
                default:
                    return UnitAround(unit, position, position);
            }
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';
    }

    /// <summary>The selection of an application: a range that Select() moves around.</summary>
    public class Selection : Range
    {
        internal Selection(Application application) : base(null, 0, 0, application)
        {
            App = application;
        }

        internal readonly Application App;

        internal void SetTo(Range range)
        {
            StoryRef = range.StoryRef;
            Span = range.StoryRef.NewAnchor(range.Start, range.End, false);
            Owner = range.Owner;
            if (range.Document != null && range.Document.Application == App)
                App.Activate(range.Document);
        }

        public new Application Application => App;

        public Range Range => new Range(StoryRef, Start, End, this, Owner);

        public void InsertRowsAbove(object numRows = null) => InsertRows(true, numRows);

        public void InsertRowsBelow(object numRows = null) => InsertRows(false, numRows);

        public void InsertColumns() => InsertColumn(false);

        public void InsertColumnsRight() => InsertColumn(true);

        public int MoveLeft(object unit = null, object count = null, object extend = null)
        {
            // The unit is ignored and the move is always by characters; Word moves by the unit
            // given.
            int n = count == null || count == Type.Missing ? 1 : Convert.ToInt32(count);
            int target = Math.Max(0, (Start == End ? Start : Start + 1) - n);
            int moved = Start - target;
            SetRange(target, extend is int x && x == 1 ? End : target);
            return moved;
        }

        /// <summary>Pastes the application's clipboard text (set by the host; nothing when empty).</summary>
        public void Paste()
        {
            Text = App.ClipboardText ?? string.Empty;
            SetRange(End, End);
        }

        public void TypeBackspace()
        {
            if (Start == End && Start > 0)
                SetRange(Start - 1, End);
            ClearSpan();
        }

        private void InsertRows(bool above, object numRows)
        {
            int n = numRows == null || numRows == Type.Missing ? 1 : Convert.ToInt32(numRows);
            var rows = StoryRef.CellsOf(Start, End).Select(c => c.Row).Distinct().ToList();
            if (rows.Count == 0)
                throw new global::System.Runtime.InteropServices.COMException("The selection is not in a table.");
            var table = rows[0].Table;
            int at = above ? table.RowList.IndexOf(rows[0]) : table.RowList.IndexOf(rows[rows.Count - 1]) + 1;
            Row first = null;
            for (int i = 0; i < n; i++)
            {
                var row = table.InsertRow(at + i, rows[0].CellList.Count);
                first = first ?? row;
            }
            SetRange(first.Start, first.Start);
        }

        private void InsertColumn(bool right)
        {
            var cell = StoryRef.CellAt(Start) ?? throw new global::System.Runtime.InteropServices.COMException("The selection is not in a table.");
            cell.Row.Table.InsertColumn(cell.ColumnIndex - 1 + (right ? 1 : 0));
        }
    }

    public class Find : COMObject
    {
        private readonly Range _range;
        private bool _found;

        internal Find(Range range) : base(range)
        {
            _range = range;
        }

        public string Text { get; set; } = string.Empty;
        /// <summary>
        /// Forward and Wrap are stored but never read, so Execute always searches forward and
        /// stops. Word does that only when they are true and wdFindStop.
        /// </summary>
        public bool Forward { get; set; } = true;
        public WdFindWrap Wrap { get; set; }
        public bool Format { get; set; }
        public bool MatchCase { get; set; }
        public ParagraphFormat ParagraphFormat { get; set; } = new ParagraphFormat(null, null, null);

        public void ClearFormatting() => ParagraphFormat = new ParagraphFormat(null, null, null);

        /// <summary>Finds the text (or, with Format, the paragraph formatting) forward; the range becomes the match.</summary>
        public bool Execute(object findText = null, object matchCase = null, object matchWholeWord = null, object matchWildcards = null,
            object matchSoundsLike = null, object matchAllWordForms = null, object forward = null, object wrap = null, object format = null,
            object replaceWith = null, object replace = null, object matchKashida = null, object matchDiacritics = null,
            object matchAlefHamza = null, object matchControl = null)
        {
            // Whole word, wildcards, sounds-like, forward, wrap and the other flags are ignored
            // here, whereas Word applies them to the search.
            string text = findText as string ?? Text ?? string.Empty;
            bool caseSensitive = matchCase is bool mc ? mc : MatchCase;
            bool byFormat = format is bool f ? f : Format;
            var mode = replace == null || replace == Type.Missing ? WdReplace.wdReplaceNone : (WdReplace)Convert.ToInt32(replace);
            var story = _range.StoryRef;
            int from = _found ? _range.End : _range.Start;
            int to = _found ? story.Length : _range.End;

            bool any = false;
            while (true)
            {
                var match = Search(story, text, from, to, caseSensitive, byFormat);
                if (match == null)
                    return any;
                _found = any = true;
                _range.SetRange(match.Value.Key, match.Value.Value);
                if (mode == WdReplace.wdReplaceNone)
                    return true;
                _range.Text = replaceWith as string ?? string.Empty;
                if (mode == WdReplace.wdReplaceOne)
                    return true;
                to += _range.End - match.Value.Value;
                from = _range.End;
            }
        }

        private KeyValuePair<int, int>? Search(Story story, string text, int from, int to, bool caseSensitive, bool byFormat)
        {
            if (byFormat && text.Length == 0)
            {
                // Only the outline level of the find format is matched, and only when the find
                // text is empty. Word matches all set formatting, together with the text.
                var level = ParagraphFormat.Get("OutlineLevel", null);
                foreach (var paragraph in story.ParagraphSpans().Where(p => p.Key >= from && p.Key < to))
                {
                    if (level == null || Equals(story.GetFormat(paragraph.Key, paragraph.Value, "OutlineLevel", WdOutlineLevel.wdOutlineLevelBodyText), level))
                        return paragraph;
                }
                return null;
            }
            if (text.Length == 0 || to <= from)
                return null;
            int index = story.GetText(from, to).IndexOf(text, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            return index < 0 ? (KeyValuePair<int, int>?)null : new KeyValuePair<int, int>(from + index, from + index + text.Length);
        }
    }

    /// <summary>Formatting values kept on a story span (or, detached, on the object itself).</summary>
    public abstract class FormatHolder : COMObject
    {
        private readonly Story _story;
        private readonly Anchor _span;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal FormatHolder(COMObject parent, Story story, Anchor span) : base(parent)
        {
            _story = story;
            _span = span;
        }

        internal object Get(string key, object fallback)
        {
            if (_story != null)
                return _story.GetFormat(_span.Start, _span.End, key, fallback);
            return _values.TryGetValue(key, out var value) ? value : fallback;
        }

        internal void Set(string key, object value)
        {
            if (_story != null)
                _story.SetFormat(_span.Start, _span.End, key, value);
            else
                _values[key] = value;
        }
    }

    public class _Font : FormatHolder
    {
        internal _Font(COMObject parent, Story story, Anchor span) : base(parent, story, span)
        {
        }

        public int Bold { get => (int)Get("Bold", 0); set => Set("Bold", value); }
        public int Hidden { get => (int)Get("Hidden", 0); set => Set("Hidden", value); }
        public float Size { get => (float)Get("Size", 10.5f); set => Set("Size", value); }
        public int StrikeThrough { get => (int)Get("StrikeThrough", 0); set => Set("StrikeThrough", value); }
    }

    public class Font : _Font
    {
        internal Font(COMObject parent, Story story, Anchor span) : base(parent, story, span)
        {
        }
    }

    public class _ParagraphFormat : FormatHolder
    {
        internal _ParagraphFormat(COMObject parent, Story story, Anchor span) : base(parent, story, span)
        {
        }

        public WdOutlineLevel OutlineLevel
        {
            get => (WdOutlineLevel)Get("OutlineLevel", WdOutlineLevel.wdOutlineLevelBodyText);
            set => Set("OutlineLevel", value);
        }

        public Shading Shading => new Shading(this);
    }

    public class ParagraphFormat : _ParagraphFormat
    {
        internal ParagraphFormat(COMObject parent, Story story, Anchor span) : base(parent, story, span)
        {
        }
    }

    public class Shading : COMObject
    {
        private readonly FormatHolder _holder;

        internal Shading(FormatHolder holder) : base(holder)
        {
            _holder = holder;
        }

        public WdColor BackgroundPatternColor
        {
            get => (WdColor)_holder.Get("Shading.BackgroundPatternColor", WdColor.wdColorAutomatic);
            set => _holder.Set("Shading.BackgroundPatternColor", value);
        }
    }

    /// <summary>List numbering: there is no numbering here, so the list string is empty.</summary>
    public class ListFormat : COMObject
    {
        internal ListFormat(Range range) : base(range)
        {
        }

        public string ListString => string.Empty;

        public void RemoveNumbers(object numberType = null)
        {
        }
    }
}
