using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    /// <summary>The workbooks the xlsx imports read.</summary>
    internal static class MappedWorkbook
    {
        /// <summary>A workbook whose cells B1, B2, ... are mapped to /root/{element}/@Current (XML maps).</summary>
        public static void Write(string path, params string[][] mappedCells)
        {
            using (var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                var workbook = doc.AddWorkbookPart();
                workbook.Workbook = new Workbook();
                var sheetPart = workbook.AddNewPart<WorksheetPart>();
                var rows = new SheetData();
                var cells = new SingleXmlCells();
                // The id starts at 1, so pair n lands in row n, cell Bn and SingleXmlCell Id n.
                for (uint id = 1; id <= mappedCells.Length; id++)
                {
                    string reference = "B" + id;
                    // Each pair is { element, value }, and the value is written as a number cell.
                    rows.AppendChild(new Row(new Cell { CellReference = reference, CellValue = new CellValue(mappedCells[id - 1][1]), DataType = CellValues.Number }) { RowIndex = id });
                    // All cells share map 1 and connection 1. Only the XPath,
                    // /root/{element}/@Current, tells them apart.
                    cells.AppendChild(new SingleXmlCell(
                        new XmlCellProperties(new XmlProperties { MapId = 1, XPath = "/root/" + mappedCells[id - 1][0] + "/@Current", XmlDataType = XmlDataValues.Decimal }) { Id = 1, UniqueName = "Current" })
                    { Id = id, CellReference = reference, ConnectionId = 1 });
                }
                sheetPart.Worksheet = new Worksheet(rows);
                // The mappings are kept in the sheet's single-cell table part, apart from the cell
                // values.
                sheetPart.AddNewPart<SingleCellTablePart>().SingleXmlCells = cells;
                workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheetPart), SheetId = 1, Name = "Sheet1" }));
            }
        }
    }
}
