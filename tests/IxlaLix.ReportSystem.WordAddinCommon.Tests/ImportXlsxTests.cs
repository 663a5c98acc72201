using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    public class ImportXlsxTests
    {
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
                string file = Path.Combine(folder, "data.xlsx");
                MappedWorkbook.Write(file, new[] { "Assets", "1300" }, new[] { "Revenue", "50.5" });

                var type = typeof(ImportXlsxFunc);
                // The private steps are reached by reflection so that the file dialog is never
                // opened. The second argument is passed as true.
                var values = (IList)type.GetMethod("ReadItemValuesFromXlsx", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { file, true });
                // The return value counts the controls that were filled, which is both items here.
                int found = (int)type.GetMethod("SetItemValuesToCC", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { report.Doc, values });

                Assert.Equal(2, found);
                Assert.Equal("1300", report.Controls["Assets"].Range.Text);
                // 50.5 is expected as 51 and not 50, so halves do not round to even here.
                Assert.Equal("51", report.Controls["Revenue"].Range.Text);
            });
        }

        [Fact]
        public void ImportXlsx_ReadsTheOtherMappedCellsWhenAMappedCellIsEmpty()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.Create(
                    Report.Item("Assets", "C-0-Current", "CNY", null),
                    Report.Item("Revenue", "C-0-Current", "CNY", "1"));
                string file = Path.Combine(folder, "data.xlsx");
                MappedWorkbook.Write(file, new[] { "Assets", "1300" }, new[] { "Revenue", "50" });
                // An empty mapped cell has no cell element in the sheet.
                using (var xlsx = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(file, true))
                    xlsx.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>().Last().Remove();

                var type = typeof(ImportXlsxFunc);
                var values = (IList)type.GetMethod("ReadItemValuesFromXlsx", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { file, true });
                type.GetMethod("SetItemValuesToCC", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { report.Doc, values });

                // Both items are still returned even though Revenue's cell element is gone. Only
                // the Assets control's text is checked.
                Assert.Equal(2, values.Count);
                Assert.Equal("1300", report.Controls["Assets"].Range.Text);
            });
        }
    }
}
