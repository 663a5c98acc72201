using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Xunit;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    /// <summary>
    /// The document work of CombineReportFunc and ParseCleanDocFunc; their entry points end in
    /// message boxes, so their steps are called as the entry points call them.
    /// </summary>
    public class CombineParseTests
    {
        /// <summary>
        /// Finds a non-public static method by name on the given type and invokes it with no
        /// target, passing the arguments in the method's parameter order, so the private steps can
        /// be tested directly. It returns whatever the method returns, or null for a void method.
        /// If the method throws, Invoke wraps the exception in a TargetInvocationException.
        /// </summary>
        private static object Call(System.Type type, string method, params object[] args)
        {
            return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>
        /// Combining copies only into controls that are still empty. In this test, the main
        /// report's Assets is filled from the sub-report, and its own Revenue of 60 wins over the
        /// sub-report's 50.
        /// </summary>
        [Fact]
        public void Combine_FillsTheEmptyControlsFromTheSubReport()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var sub = Report.Create(
                    Report.Item("Assets", Report.Instant, "CNY", "1,300.00"),
                    Report.Item("Revenue", Report.Duration, "CNY", "50"));
                string subFile = Path.Combine(folder, "sub.docx");
                sub.Doc.SaveAs(subFile);
                sub.Doc.Close();
                // A null text leaves the Assets control showing its placeholder, which is the
                // empty control that the combine step should fill.
                var main = Report.Create(
                    Report.Item("Assets", Report.Instant, "CNY", null),
                    Report.Item("Revenue", Report.Duration, "CNY", "60"));
                // The saved sub-report is reopened in the main report's Application, so both
                // documents are open in the same Word instance when they are combined.
                var subDoc = main.App.Documents.Open(subFile);
                var combined = new List<ContentControl[]>();
                // AutoCombine records the controls it fills in this static field. The test puts
                // its own list there to check afterwards that exactly one entry was recorded, and
                // that it leads with the main report's Assets control.
                typeof(CombineReportFunc).GetField("CombinedCC", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, combined);

                Call(typeof(CombineReportFunc), "AutoCombine", main.Doc, subDoc);

                Assert.Equal("1,300.00", main.Controls["Assets"].Range.Text);
                Assert.Equal("60", main.Controls["Revenue"].Range.Text);
                Assert.Equal(main.Controls["Assets"].ID, Assert.Single(combined)[0].ID);
            });
        }

        [Fact]
        public void ParseCleanDoc_CutsTheDocumentIntoTitledFragments()
        {
            Sandbox.Run(folder =>
            {
                // No program folder is needed here, because fragmenting uses only the document's
                // outline levels and not any report configuration.
                var doc = new Application().Documents.Add();
                foreach (var text in new[] { "一、公司基本情况", "公司于2000年成立。", "二、1.2 财务报表", "见附表。" })
                {
                    doc.Content.InsertAfter(text + "\r");
                }
                // Only the two numbered headings get outline level 1; the body lines stay body
                // text.
                foreach (Paragraph para in doc.Paragraphs)
                {
                    if (para.Range.Text.StartsWith("一、") || para.Range.Text.StartsWith("二、"))
                        para.Format.OutlineLevel = WdOutlineLevel.wdOutlineLevel1;
                }

                var fragments = ParseCleanDocFunc.GetDocFragments(doc);

                // Titles drop their numbering, so "二、1.2 财务报表" becomes "财务报表". Titles keep the
                // paragraph mark, so it is trimmed before comparing.
                Assert.Equal(new[] { "公司基本情况", "财务报表" }, fragments.Select(f => f.Title.TrimEnd('\r')));
                // A fragment's content runs from after its heading up to the next heading, so the
                // first fragment holds the founding sentence but not the second title.
                Assert.Contains("2000年成立", fragments[0].ContentRange.Text);
                Assert.DoesNotContain("财务报表", fragments[0].ContentRange.Text);
                Assert.Equal("公司基本情况", fragments[0].FirstLevelTitle.TrimEnd('\r'));
            });
        }

        /// <summary>
        /// A cell's text is read without its end-of-cell mark: a dropdown gives the value of the
        /// chosen entry, and short text with 无 and a plain text control's placeholder count as empty.
        /// </summary>
        [Fact]
        public void ParseCleanDoc_ReadsACellsTextWithoutItsEndOfCellMark()
        {
            Sandbox.Run(folder =>
            {
                var doc = new Application().Documents.Add();
                var table = doc.Tables.Add(doc.Content, 1, 3);
                var dropdown = doc.ContentControls.Add(WdContentControlType.wdContentControlDropdownList, table.Cell(1, 1).Range);
                dropdown.DropdownListEntries.Add("是", "true");
                dropdown.DropdownListEntries.Add("否", "false");
                dropdown.Range.Text = "否";
                var text = doc.ContentControls.Add(WdContentControlType.wdContentControlRichText, table.Cell(1, 2).Range);
                text.Range.Text = "无此项目";
                var plain = doc.ContentControls.Add(WdContentControlType.wdContentControlText, table.Cell(1, 3).Range);
                plain.Range.Text = plain.PlaceholderText.Value;

                // The dropdown shows "否" but is read as the value of that entry, "false", not as
                // its display text.
                Assert.Equal("false", Call(typeof(ParseCleanDocFunc), "ReadCellValue", null, null, null, dropdown, table.Cell(1, 1)));
                // "无此项目" is short text containing 无, so it reads as empty (null).
                Assert.Null(Call(typeof(ParseCleanDocFunc), "ReadCellValue", null, null, null, text, table.Cell(1, 2)));
                var mapping = new XbrlMapping().AddItemMapping(plain.ID, "CompanyName", Report.Duration, dec: 0);
                // A plain text control whose text is its own placeholder also reads as null.
                Assert.Null(Call(typeof(ParseCleanDocFunc), "ReadCellValue", null, null, mapping, plain, table.Cell(1, 3)));
            });
        }

        /// <summary>
        /// A mixed table whose tuple spans two rows (a tuple control beside each shareholder's
        /// shares): each of those rows becomes a Shareholder tuple, and only the other rows give
        /// standalone facts.
        /// </summary>
        [Fact]
        public void ParseCleanDoc_ExportsTheRowsOfAMixedTablesTupleOnlyAsTuples()
        {
            // The table has four rows: Assets in row 1, two Shareholder tuples in rows 2 and 3,
            // and Revenue in row 4.
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.Create(Report.Item("CompanyName", Report.Duration, "", "Company"));
                // Exporting the report gives an instance with the report's contexts and units. Its
                // facts are then cleared so that only facts produced from the table remain to be
                // checked.
                var instance = XbrlUtils.ExportXbrlInstance(report.Doc, true);
                instance.Facts.Clear();
                var table = report.Doc.Tables.Add(report.Doc.Content, 4, 2);
                ContentControl Control(int row, int column, string text)
                {
                    var cc = report.Doc.ContentControls.Add(WdContentControlType.wdContentControlText, table.Cell(row, column).Range);
                    cc.Range.Text = text;
                    return cc;
                }
                report.Mapping.AddItemMapping(Control(1, 2, "1300").ID, "Assets", Report.Instant, "", "CNY", 2);
                foreach (var row in new[] { 2, 3 })
                {
                    // Each tuple row has the tuple's control in column 1. The shares item in
                    // column 2 is mapped under that tuple's Id, with text "200" for row 2 and
                    // "300" for row 3.
                    var tuple = report.Mapping.AddTupleMapping(Control(row, 1, "Shareholder").ID, "Shareholder");
                    report.Mapping.AddItemMapping(Control(row, 2, row + "00").ID, "ShareholderShares", Report.Instant, tuple.Id);
                }
                report.Mapping.AddItemMapping(Control(4, 2, "50").ID, "Revenue", Report.Duration, "", "CNY", 2);

                Call(typeof(ParseCleanDocFunc), "ExportMixedTable", table, table, instance, report.Mapping);

                // Each tuple carries exactly one item, and the tuples appear in row order.
                Assert.Equal(new[] { "200", "300" }, instance.Facts.OfType<XBRLKernel.Tuple>().Select(t => ((XBRLKernel.Item)t.Facts.Single()).Value));
                // Only Assets and Revenue come out as standalone items, so the shares are not
                // exported a second time outside their tuples.
                Assert.Equal(new[] { "Assets", "Revenue" }, instance.Facts.OfType<XBRLKernel.Item>().Select(f => f.Name));
            });
        }
    }
}
