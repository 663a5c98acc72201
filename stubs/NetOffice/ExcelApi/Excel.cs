// Stand-in for Word's object model (NetOffice): its Excel part (NetOffice.ExcelApi). A workbook is its .xlsx file held in
// memory (DocumentFormat.OpenXml); Range.Value reads and writes the cell's stored value. Formulas
// are not calculated and nothing is shown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using S = DocumentFormat.OpenXml.Spreadsheet;

namespace NetOffice.ExcelApi
{
    /// <summary>
    /// Workbooks are opened as in-memory copies of their .xlsx bytes, edited through Range.Value
    /// and written back by SaveAs; unlike Excel, no process starts, Visible and DisplayAlerts
    /// change nothing, and formulas are never recalculated.
    /// </summary>
    public class _Application : COMObject
    {
        internal _Application() : base(null)
        {
            Workbooks = new Workbooks(this);
        }

        public Workbooks Workbooks { get; }

        public bool DisplayAlerts { get; set; } = true;

        public bool AlertBeforeOverwriting { get; set; } = true;

        public bool Visible { get; set; }

        /// <summary>
        /// Closes every workbook without saving and without a prompt, whatever DisplayAlerts is,
        /// while Excel asks about unsaved changes when alerts are on.
        /// </summary>
        public void Quit()
        {
            foreach (var workbook in Workbooks.Items.ToList())
                workbook.Close(false);
            IsDisposed = true;
        }
    }

    public class Application : _Application
    {
        public Application()
        {
        }
    }

    public class Workbooks : COMObject, IEnumerable<Workbook>
    {
        internal readonly List<Workbook> Items = new List<Workbook>();

        internal Workbooks(COMObject parent) : base(parent)
        {
        }

        public int Count => Items.Count;

        /// <summary>
        /// Only filename is used here; readOnly, password and the other arguments are ignored,
        /// unlike Excel.
        /// </summary>
        public Workbook Open(string filename, object updateLinks = null, object readOnly = null, object format = null, object password = null,
            object writeResPassword = null, object ignoreReadOnlyRecommended = null, object origin = null, object delimiter = null,
            object editable = null, object notify = null, object converter = null, object addToMru = null, object local = null, object corruptLoad = null)
        {
            var path = Path.GetFullPath(filename);
            if (!File.Exists(path))
                throw new System.Runtime.InteropServices.COMException("'" + path + "' could not be found.");
            var workbook = new Workbook(this, path);
            Items.Add(workbook);
            return workbook;
        }

        public IEnumerator<Workbook> GetEnumerator() => Items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class _Workbook : COMObject
    {
        private MemoryStream _stream;
        internal SpreadsheetDocument Package;

        internal _Workbook(Workbooks parent, string path) : base(parent)
        {
            FullName = path;
            _stream = new MemoryStream();
            var bytes = File.ReadAllBytes(path);
            _stream.Write(bytes, 0, bytes.Length);
            _stream.Position = 0;
            try
            {
                Package = SpreadsheetDocument.Open(_stream, true);
            }
            catch (Exception e) when (e is DocumentFormat.OpenXml.Packaging.OpenXmlPackageException || e is InvalidDataException || e is IOException)
            {
                // Not an .xlsx: kept as bytes, saved as they are.
                Package = null;
            }
            Sheets = new Sheets(this);
        }

        public string FullName { get; private set; }

        public string Name => Path.GetFileName(FullName);

        public Sheets Sheets { get; }

        public void Save() => SaveAs(FullName);

        /// <summary>
        /// fileFormat is ignored: the held bytes are written as they are, where Excel converts the
        /// workbook to the format asked for.
        /// </summary>
        public void SaveAs(object filename = null, object fileFormat = null, object password = null, object writeResPassword = null,
            object readOnlyRecommended = null, object createBackup = null, object accessMode = null, object conflictResolution = null,
            object addToMru = null, object textCodepage = null, object textVisualLayout = null, object local = null)
        {
            var path = Path.GetFullPath(filename as string ?? FullName);
            if (Package != null)
            {
                Package.Save();
                Package.Dispose();
            }
            File.WriteAllBytes(path, _stream.ToArray());
            FullName = path;
            _stream.Position = 0;
            if (Package != null)
                Package = SpreadsheetDocument.Open(_stream, true);
        }

        public void Close(object saveChanges = null, object filename = null, object routeWorkbook = null)
        {
            if (IsDisposed)
                return;
            if (saveChanges is bool save && save)
                SaveAs(filename as string ?? FullName);
            Package?.Dispose();
            Package = null;
            ((Workbooks)ParentObject).Items.Remove((Workbook)this);
            IsDisposed = true;
        }
    }

    public class Workbook : _Workbook
    {
        internal Workbook(Workbooks parent, string path) : base(parent, path)
        {
        }
    }

    public class Sheets : COMObject, IEnumerable
    {
        private readonly _Workbook _workbook;

        internal Sheets(_Workbook workbook) : base(workbook)
        {
            _workbook = workbook;
        }

        /// <summary>
        /// A file that is not .xlsx has no sheets here, though Excel opens such formats.
        /// </summary>
        private List<S.Sheet> All => _workbook.Package?.WorkbookPart?.Workbook.Sheets?.Elements<S.Sheet>().ToList() ?? new List<S.Sheet>();

        public int Count => All.Count;

        /// <summary>A Worksheet, by name or 1-based index.</summary>
        public object this[object index]
        {
            get
            {
                var sheets = All;
                var sheet = index is string name ? sheets.FirstOrDefault(s => s.Name == name)
                    : Convert.ToInt32(index) is int i && i >= 1 && i <= sheets.Count ? sheets[i - 1] : null;
                if (sheet == null)
                    throw new System.Runtime.InteropServices.COMException("Subscript out of range");
                return new Worksheet(this, _workbook, sheet.Name, (WorksheetPart)_workbook.Package.WorkbookPart.GetPartById(sheet.Id));
            }
        }

        public IEnumerator GetEnumerator() => Enumerable.Range(1, Count).Select(i => this[i]).GetEnumerator();
    }

    public class _Worksheet : COMObject
    {
        internal readonly _Workbook Workbook;
        internal readonly WorksheetPart Part;

        internal _Worksheet(COMObject parent, _Workbook workbook, string name, WorksheetPart part) : base(parent)
        {
            Workbook = workbook;
            Name = name;
            Part = part;
        }

        public string Name { get; }

        /// <summary>A single cell, by its A1 reference.</summary>
        public Range Range(object cell1, object cell2 = null) => new Range(this, Convert.ToString(cell1).Replace("$", string.Empty).ToUpperInvariant());
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(COMObject parent, _Workbook workbook, string name, WorksheetPart part) : base(parent, workbook, name, part)
        {
        }
    }

    public class Range : COMObject
    {
        private readonly _Worksheet _sheet;
        private readonly string _reference;

        internal Range(_Worksheet sheet, string reference) : base(sheet)
        {
            _sheet = sheet;
            // cell2 is ignored and a reference such as A1:B2 keeps only its first cell, so Value
            // is one cell's value, not the two-dimensional array that Excel gives for a multi-cell
            // range.
            _reference = reference.Split(':')[0];
        }

        /// <summary>The cell's stored value: a double for numbers, a bool, a string, or null when empty.</summary>
        public object Value
        {
            // Gives the value stored in the file, so a formula cell shows what was last saved, and
            // a date cell gives its serial number as a double, where Excel's Value gives a
            // DateTime.
            get
            {
                var cell = FindCell(false);
                if (cell?.CellValue == null && cell?.InlineString == null)
                    return null;
                var text = cell.CellValue?.Text ?? cell.InlineString?.InnerText;
                if (cell.DataType == null || cell.DataType.Value == S.CellValues.Number)
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : (object)text;
                if (cell.DataType.Value == S.CellValues.SharedString)
                {
                    var table = _sheet.Workbook.Package.WorkbookPart.SharedStringTablePart?.SharedStringTable;
                    return table?.Elements<S.SharedStringItem>().ElementAtOrDefault(int.Parse(text))?.InnerText;
                }
                if (cell.DataType.Value == S.CellValues.Boolean)
                    return text == "1";
                return text;
            }
            set
            {
                var cell = FindCell(true);
                cell.CellFormula = null;
                cell.InlineString = null;
                cell.CellValue = null;
                switch (value)
                {
                    case null:
                        cell.DataType = null;
                        break;
                    case bool b:
                        cell.DataType = S.CellValues.Boolean;
                        cell.CellValue = new S.CellValue(b ? "1" : "0");
                        break;
                    case string s:
                        cell.DataType = S.CellValues.InlineString;
                        cell.InlineString = new S.InlineString(new S.Text(s));
                        break;
                    default:
                        cell.DataType = null;
                        cell.CellValue = new S.CellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                        break;
                }
            }
        }

        private S.Cell FindCell(bool create)
        {
            var data = _sheet.Part.Worksheet.GetFirstChild<S.SheetData>();
            var match = Regex.Match(_reference, @"^([A-Z]+)(\d+)$");
            if (data == null || !match.Success)
                return null;
            uint rowIndex = uint.Parse(match.Groups[2].Value);
            var row = data.Elements<S.Row>().FirstOrDefault(r => r.RowIndex?.Value == rowIndex);
            if (row == null)
            {
                if (!create)
                    return null;
                row = new S.Row { RowIndex = rowIndex };
                var after = data.Elements<S.Row>().LastOrDefault(r => r.RowIndex?.Value < rowIndex);
                if (after == null)
                    data.PrependChild(row);
                else
                    data.InsertAfter(row, after);
            }
            var cell = row.Elements<S.Cell>().FirstOrDefault(c => c.CellReference?.Value == _reference);
            if (cell == null && create)
            {
                cell = new S.Cell { CellReference = _reference };
                int column = ColumnNumber(match.Groups[1].Value);
                var after = row.Elements<S.Cell>().LastOrDefault(c => ColumnNumber(Regex.Match(c.CellReference?.Value ?? "A", "^[A-Z]+").Value) < column);
                if (after == null)
                    row.PrependChild(cell);
                else
                    row.InsertAfter(cell, after);
            }
            return cell;
        }

        private static int ColumnNumber(string letters) => letters.Aggregate(0, (n, c) => n * 26 + (c - 'A' + 1));
    }
}

namespace NetOffice.ExcelApi.Enums
{
    /// <summary>The file formats a workbook is saved in; SaveAs here writes the .xlsx it holds.</summary>
    public enum XlFileFormat
    {
        xlOpenXMLWorkbook = 51
    }
}
