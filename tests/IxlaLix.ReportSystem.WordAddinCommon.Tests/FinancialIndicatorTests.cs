using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using XBRLKernel;
using Xunit;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    public class FinancialIndicatorTests
    {
        /// <summary>An indicator sheet: column A holds "$_element--context_$" variables as shared strings.</summary>
        private static string WriteSheet(string folder, params string[] texts)
        {
            string path = Path.Combine(folder, "indicators.xlsx");
            using (var doc = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var workbook = doc.AddWorkbookPart();
                workbook.Workbook = new Workbook();
                var strings = workbook.AddNewPart<SharedStringTablePart>();
                strings.SharedStringTable = new SharedStringTable(texts.Select(t => new SharedStringItem(new Text(t))));
                var sheetPart = workbook.AddNewPart<WorksheetPart>();
                var rows = new SheetData();
                for (int i = 0; i < texts.Length; i++)
                {
                    // A cell's value is a shared-string index, so row i+1 shows texts[i].
                    rows.AppendChild(new Row(new Cell { CellReference = "A" + (i + 1), DataType = CellValues.SharedString, CellValue = new CellValue(i.ToString()) }) { RowIndex = (uint)(i + 1) });
                }
                sheetPart.Worksheet = new Worksheet(rows);
                workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheetPart), SheetId = 1, Name = "指标" }));
            }
            return path;
        }

        [Fact]
        public void Calculate_FillsTheIndicatorSheetFromTheReportsFacts()
        {
            Sandbox.Run(folder =>
            {
                // Taxonomies are looked up under the sandbox's Caches folder.
                XbrlUtilities.SetTaxonomyDirectory(Path.Combine(folder, "Caches"));
                var thisYear = new XbrlInstance(Path.Combine(folder, "Data", "instance.xml"));
                string sheet = WriteSheet(folder,
                    "$_Assets--I2020_$",
                    "ROUND($_Assets--I2020_$/$_Revenue--D2020_$,2)",
                    "$_Assets--I2020_$-$_Liabilities--I2020_$");

                // The year 2020 matches the I2020 and D2020 suffixes used in the variables.
                new FinancialIndicatorCalculator(sheet, 2020, thisYear).Calculate();

                using (var doc = SpreadsheetDocument.Open(sheet, false))
                {
                    var cells = doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Cell>().ToList();
                    // A cell holding a single variable becomes a number cell with that fact's
                    // value.
                    Assert.Equal("300.00", cells[0].CellValue.Text);
                    Assert.Equal(CellValues.Number, cells[0].DataType.Value);
                    // Inside a formula each variable is replaced by its value, and the formula
                    // stays in the cell: ROUND(300.00/50.00,2).
                    Assert.Equal("ROUND(300.00/50.00,2)", cells[1].CellFormula.Text);
                    // A value missing from the report blanks the whole cell.
                    Assert.Equal("", cells[2].CellValue.Text);
                }
            });
        }
    }
}
