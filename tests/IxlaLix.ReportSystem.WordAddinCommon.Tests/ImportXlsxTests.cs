using System.Collections;
using System.IO;
using System.Reflection;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    public class ImportXlsxTests
    {
        /// <summary>A workbook whose cells B1 and B2 are mapped to /root/{element}/@Current (XML maps).</summary>
        private static string WriteWorkbook(string folder, params string[][] mappedCells)
        {
            string path = Path.Combine(folder, "data.xlsx");
            using (var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                var workbook = doc.AddWorkbookPart();
                workbook.Workbook = new Workbook();
                var sheetPart = workbook.AddNewPart<WorksheetPart>();
                var rows = new SheetData();
                var cells = new SingleXmlCells();
                uint id = 0;
                foreach (var mapped in mappedCells)
                {
                    id++;
                    string reference = "B" + id;
                    rows.AppendChild(new Row(new Cell { CellReference = reference, CellValue = new CellValue(mapped[1]), DataType = CellValues.Number }) { RowIndex = id });
                    cells.AppendChild(new SingleXmlCell(
                        new XmlCellProperties(new XmlProperties { MapId = 1, XPath = "/root/" + mapped[0] + "/@Current", XmlDataType = XmlDataValues.Decimal }) { Id = 1, UniqueName = "Current" })
                    { Id = id, CellReference = reference, ConnectionId = 1 });
                }
                sheetPart.Worksheet = new Worksheet(rows);
                sheetPart.AddNewPart<SingleCellTablePart>().SingleXmlCells = cells;
                workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheetPart), SheetId = 1, Name = "Sheet1" }));
            }
            return path;
        }

        /// <summary>ImportXlsxFunc.ImportXlsx's work after its file dialog: read the mapped cells, write the controls.</summary>
        [Fact]
        public void ImportXlsx_WritesTheMappedCellsIntoTheControls()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.Create(
                    Report.Item("Assets", "C-0-Current", "CNY", null),
                    Report.Item("Revenue", "C-0-Current", "CNY", "1"));
                string file = WriteWorkbook(folder, new[] { "Assets", "1300" }, new[] { "Revenue", "50.5" });

                var type = typeof(ImportXlsxFunc);
                var values = (IList)type.GetMethod("ReadItemValuesFromXlsx", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { file, true });
                int found = (int)type.GetMethod("SetItemValuesToCC", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { report.Doc, values });

                Assert.Equal(2, found);
                Assert.Equal("1300", report.Controls["Assets"].Range.Text);
                Assert.Equal("51", report.Controls["Revenue"].Range.Text);
            });
        }
    }
}
