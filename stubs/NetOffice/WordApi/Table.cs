// Stand-in for Word's object model (NetOffice): tables in the story text. Each cell's text is
// followed by the end-of-cell mark "\r\a" and each row by an end-of-row mark "\r\a", as Word's
// Range.Text shows them; cells are anchors, rows and tables are spans derived from their cells.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    public class Table : COMObject
    {
        internal readonly Story StoryRef;
        internal readonly List<Row> RowList = new List<Row>();

        internal Table(Story story) : base(story.Document)
        {
            StoryRef = story;
            Borders = new Borders(this);
        }

        internal int Start => RowList.Count == 0 ? 0 : RowList[0].Start;
        internal int End => RowList.Count == 0 ? 0 : RowList[RowList.Count - 1].End;

        public Range Range => new Range(StoryRef, Start, End, this);

        public Rows Rows => new Rows(this, this, () => RowList.ToList());

        public Columns Columns => new Columns(this);

        public Borders Borders { get; set; }

        /// <summary>
        /// This value is only stored in this stub and no cell width follows it, while Word resizes
        /// the columns to fit their contents when AutoFit is on.
        /// </summary>
        public bool AllowAutoFit { get; set; } = true;

        public float PreferredWidth { get; set; }

        /// <summary>True when every row has the same number of cells.</summary>
        public bool Uniform => RowList.Select(r => r.CellList.Count).Distinct().Count() <= 1;

        public Cell Cell(int row, int column)
        {
            if (row < 1 || row > RowList.Count || column < 1 || column > RowList[row - 1].CellList.Count)
                throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
            return RowList[row - 1].CellList[column - 1];
        }

        public void Delete()
        {
            StoryRef.Replace(Start, End, string.Empty, null, true);
            Detach();
        }

        internal void Detach()
        {
            StoryRef.Tables.Remove(this);
            IsDisposed = true;
        }

        /// <summary>Inserts an empty row of <paramref name="cellCount"/> cells at the 0-based <paramref name="index"/>.</summary>
        internal Row InsertRow(int index, int cellCount)
        {
            int at = index < RowList.Count ? RowList[index].Start : End;
            var text = string.Concat(Enumerable.Repeat(Story.CellMark, cellCount + 1));
            StoryRef.Replace(at, at, text, null, true);
            var row = new Row(this);
            for (int i = 0; i < cellCount; i++)
                row.CellList.Add(new Cell(row, StoryRef.NewAnchor(at + 2 * i, at + 2 * i, true)));
            RowList.Insert(index, row);
            return row;
        }

        /// <summary>Inserts an empty cell in every row, before the 0-based <paramref name="column"/>.</summary>
        internal void InsertColumn(int column)
        {
            foreach (var row in RowList)
            {
                int index = Math.Min(column, row.CellList.Count);
                int at = index < row.CellList.Count ? row.CellList[index].Anchor.Start : row.End - 2;
                StoryRef.Replace(at, at, Story.CellMark, null, true);
                row.CellList.Insert(index, new Cell(row, StoryRef.NewAnchor(at, at, true)));
            }
        }

        /// <summary>Inserts a table of empty cells at the range (used by a host to build a document).</summary>
        internal static Table Create(Range range, int rows, int columns)
        {
            var story = range.StoryRef;
            int at = range.ClearSpan();
            if (at > 0 && story.Text[at - 1] != '\r' && story.Text[at - 1] != '\a')
            {
                story.Replace(at, at, "\r", range.Owner);
                at++;
            }
            if (at >= story.Length || story.Text[at] != '\r')
                story.Replace(at, at, "\r", range.Owner);
            var table = new Table(story);
            story.Tables.Add(table);
            for (int i = 0; i < rows; i++)
            {
                int rowAt = i == 0 ? at : table.End;
                var text = string.Concat(Enumerable.Repeat(Story.CellMark, columns + 1));
                story.Replace(rowAt, rowAt, text, null, true);
                var row = new Row(table);
                for (int c = 0; c < columns; c++)
                    row.CellList.Add(new Cell(row, story.NewAnchor(rowAt + 2 * c, rowAt + 2 * c, true)));
                table.RowList.Add(row);
            }
            return table;
        }
    }

    public class Tables : COMObject, IEnumerable<Table>
    {
        private readonly Func<List<Table>> _query;

        internal Tables(COMObject parent, Func<List<Table>> query) : base(parent)
        {
            _query = query;
        }

        public int Count => _query().Count;

        public Table this[int index]
        {
            get
            {
                var items = _query();
                if (index < 1 || index > items.Count)
                    throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                return items[index - 1];
            }
        }

        /// <summary>Inserts an empty table at <paramref name="range"/>.</summary>
        public Table Add(Range range, int numRows, int numColumns, object defaultTableBehavior = null, object autoFitBehavior = null)
            => Table.Create(range, numRows, numColumns);

        public IEnumerator<Table> GetEnumerator() => _query().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Row : COMObject
    {
        internal readonly List<Cell> CellList = new List<Cell>();

        internal Row(Table table) : base(table)
        {
            Table = table;
        }

        internal readonly Table Table;

        internal int Start => CellList.Count == 0 ? 0 : CellList[0].Anchor.Start;
        // The row ends after its last cell's mark and the end-of-row mark.
        internal int End => CellList.Count == 0 ? 0 : CellList[CellList.Count - 1].Anchor.End + 4;

        internal int Index => Table.RowList.IndexOf(this) + 1;

        public Range Range => new Range(Table.StoryRef, Start, End, this);

        public Cells Cells => new Cells(this, () => CellList.ToList());

        public void Delete()
        {
            if (!Table.RowList.Contains(this))
                return;
            Table.StoryRef.Replace(Start, End, string.Empty, null, true);
            Table.RowList.Remove(this);
            IsDisposed = true;
            if (Table.RowList.Count == 0)
                Table.Detach();
        }
    }

    public class Rows : COMObject, IEnumerable<Row>
    {
        private readonly Table _table;
        private readonly Func<List<Row>> _query;

        internal Rows(COMObject parent, Table table, Func<List<Row>> query) : base(parent)
        {
            _table = table;
            _query = query;
        }

        public int Count => _query().Count;

        public Row this[int index]
        {
            get
            {
                var items = _query();
                if (index < 1 || index > items.Count)
                    throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                return items[index - 1];
            }
        }

        /// <summary>Adds an empty row before <paramref name="beforeRow"/>, or at the end.</summary>
        public Row Add(object beforeRow = null)
        {
            var table = _table ?? _query().FirstOrDefault()?.Table ?? throw new global::System.Runtime.InteropServices.COMException("The range is not in a table.");
            var before = beforeRow as Row;
            var model = before ?? table.RowList.LastOrDefault();
            int index = before != null ? table.RowList.IndexOf(before) : table.RowList.Count;
            return table.InsertRow(index < 0 ? table.RowList.Count : index, model?.CellList.Count ?? 1);
        }

        public void Delete()
        {
            foreach (var row in _query())
                row.Delete();
        }

        public IEnumerator<Row> GetEnumerator() => _query().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Cell : COMObject
    {
        internal Cell(Row row, Anchor anchor) : base(row)
        {
            Row = row;
            Anchor = anchor;
        }

        internal readonly Row Row;
        // The cell's text, without its end mark.
        internal readonly Anchor Anchor;

        public int RowIndex => Row.Index;

        public int ColumnIndex => Row.CellList.IndexOf(this) + 1;

        /// <summary>The cell's text with its end-of-cell mark.</summary>
        public Range Range => new Range(Row.Table.StoryRef, Anchor.Start, Anchor.End + 2, this);

        public Cell Next
        {
            get
            {
                int i = Row.CellList.IndexOf(this);
                if (i + 1 < Row.CellList.Count)
                    return Row.CellList[i + 1];
                int r = Row.Table.RowList.IndexOf(Row);
                var next = r + 1 < Row.Table.RowList.Count ? Row.Table.RowList[r + 1] : null;
                return next?.CellList.FirstOrDefault();
            }
        }

        public float Width { get; set; } = 72f;

        public WdPreferredWidthType PreferredWidthType { get; set; } = WdPreferredWidthType.wdPreferredWidthAuto;

        /// <summary>
        /// Only this cell's width changes and rulerStyle is ignored here, while in Word the ruler
        /// style decides how the other cells in the row are adjusted.
        /// </summary>
        public void SetWidth(float columnWidth, WdRulerStyle rulerStyle) => Width = columnWidth;

        public void Select() => Range.Select();

        public override bool EqualsOnServer(ICOMObject obj) => ReferenceEquals(obj, this);
    }

    public class Cells : COMObject, IEnumerable<Cell>
    {
        private readonly Func<List<Cell>> _query;

        internal Cells(COMObject parent, Func<List<Cell>> query) : base(parent)
        {
            _query = query;
        }

        public int Count => _query().Count;

        public Cell this[int index]
        {
            get
            {
                var items = _query();
                if (index < 1 || index > items.Count)
                    throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                return items[index - 1];
            }
        }

        public IEnumerator<Cell> GetEnumerator() => _query().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Columns : COMObject
    {
        private readonly Table _table;

        internal Columns(Table table) : base(table)
        {
            _table = table;
        }

        public int Count => _table.RowList.Count == 0 ? 0 : _table.RowList.Max(r => r.CellList.Count);
    }

    public class Borders : COMObject
    {
        internal Borders(COMObject parent) : base(parent)
        {
        }

        public WdLineStyle OutsideLineStyle { get; set; } = WdLineStyle.wdLineStyleSingle;
    }
}
