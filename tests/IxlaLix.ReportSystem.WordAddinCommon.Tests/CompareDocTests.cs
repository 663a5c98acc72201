using System.IO;
using System.Linq;
using System.Reflection;
using XBRLKernel;
using Xunit;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    public class CompareDocTests
    {
        /// <summary>CompareDocFunc.Compare's work after its file dialog: both reports' XBRL, compared, as panel rows.</summary>
        [Fact]
        public void Compare_FindsTheChangedValueBetweenTwoReports()
        {
            Sandbox.Run(folder =>
            {
                // Both reports hold the same Assets value, so the only difference is Revenue: 60
                // here and 50 in the chosen file.
                var diffs = CompareWithEarlierReport(folder,
                    Report.Item("Assets", Report.Instant, "CNY", "1,300.00"),
                    Report.Item("Revenue", Report.Duration, "CNY", "60"));

                var changed = Assert.Single(diffs.ItemDiffs);
                var row = new DiffModel(changed);
                Assert.Equal("修改", row.DiffType);
                // The current report is the old side, the chosen file the new one.
                Assert.Equal("50.00", row.Value);
                // Both sides are compared as two-decimal values, so "50" shows as "50.00".
                Assert.Equal("60.00", ((Item)row.OldValue).Value);
                Assert.Empty(diffs.TupleDiffs);
            });
        }

        [Fact]
        public void Compare_LabelsAValueFoundOnlyInTheChosenReport()
        {
            Sandbox.Run(folder =>
            {
                // The current report has no Revenue, so the only difference is the Revenue fact
                // from the chosen report.
                var diffs = CompareWithEarlierReport(folder,
                    Report.Item("Assets", Report.Instant, "CNY", "1,300.00"));

                var added = Assert.Single(diffs.ItemDiffs);
                var row = new DiffModel(added);
                Assert.Equal("添加", row.DiffType);
                // The row takes its label from the element's Chinese label in the taxonomy.
                Assert.Equal("营业收入", row.ZhLabel);
            });
        }

        /// <summary>The chosen file is a saved report with Assets 1,300.00 and Revenue 50; the current report holds the given items.</summary>
        private static XbrlComparer.XbrlDifferences CompareWithEarlierReport(string folder, params string[][] currentItems)
        {
            Report.PrepareProgramFolder(folder);
            var earlier = Report.Create(
                Report.Item("Assets", Report.Instant, "CNY", "1,300.00"),
                Report.Item("Revenue", Report.Duration, "CNY", "50"));
            string earlierFile = Path.Combine(folder, "earlier.docx");
            earlier.Doc.SaveAs(earlierFile);
            earlier.Doc.Close();
            var current = Report.Create(currentItems);

            // ExportTargetXbrl is private. It reads the saved file together with the report code.
            var source = (XbrlInstance)typeof(CompareDocFunc).GetMethod("ExportTargetXbrl", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { earlierFile, Report.Code });
            var target = XbrlUtils.ExportXbrlInstance(current.Doc, true, null);
            // The current report goes first and becomes the old side; the chosen file goes second
            // and becomes the new side.
            return XbrlComparer.Compare(target, source);
        }
    }
}
