using System.IO;
using System.Linq;
using System.Windows.Forms;
using IxlaLix.ReportSystem.WordAddinCommon;
using IxlaLix.ReportSystem.WordAddinCommon.Tests;
using NetOffice.WordApi.Enums;
using Xunit;

namespace GarteLix_AddIn_x64.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// X1 and X5: a correct report made from the shipped template passes the check and is exported;
        /// imported back into the report, whose figure was changed since, its figures are in the
        /// controls again.
        /// </summary>
        [Fact]
        public void ExportXbrl_ThenImportXbrl_PutsTheExportedFiguresBack()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.FromTemplate(folder, "CompanyName=测试股份有限公司", "Assets=1,300.00", "CurrentAssets=800.00", "NonCurrentAssets=500.00", "Revenue=650.00");
                var addin = Host.Connect(report.App);
                // Named as the import reads names: stock code, report code, date.
                string file = Path.Combine(folder, Report.Stock + "_" + Report.Code + "_20200630_XbrlInstance.xbrl");

                using (var dialogs = new Dialogs(file, null, file, DialogResult.OK, null))
                {
                    addin.InvokeRibbonCallback("OnExportXbrl", "btnExportXbrl");
                    report.Controls["Assets"].Range.Text = "2,000.00";
                    addin.InvokeRibbonCallback("OnImportXbrl", "btnImportXbrl");
                    Assert.Equal(new[] { "SaveFileDialog", "XBRL 实例文件保存成功!", "OpenFileDialog", "导入将用XBRL文件中的数据替换当前报告中的数据，是否继续？", "导入成功。" }, dialogs.Shown);
                }
                Assert.Equal(new[] { "测试股份有限公司", "1,300", "800", "500", "650" },
                    new[] { "CompanyName", "Assets", "CurrentAssets", "NonCurrentAssets", "Revenue" }.Select(e => report.Controls[e].Range.Text));
            });
        }

        /// <summary>
        /// The refusals the exchange of files rests on: an export the user stops at the failed
        /// check writes nothing, and another company's instance file is not imported.
        /// </summary>
        [Fact]
        public void StoppedExportAndOtherCompanysFile_LeaveFilesAndReportAsTheyAre()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var addin = Host.Start(out var report,
                    Report.Item("Assets", Report.Instant, "CNY", "1,300.00"),
                    Report.Item("CurrentAssets", Report.Instant, "CNY", "1"));
                string other = Path.Combine(folder, "600001_" + Report.Code + "_20201231_XbrlInstance.xbrl");
                XbrlUtils.ExportXbrlInstanceFile(report.Doc, other, false);
                report.Controls["Assets"].Range.Text = "2,000.00";

                using (var dialogs = new Dialogs(DialogResult.Cancel, other, null))
                {
                    addin.InvokeRibbonCallback("OnExportXbrl", "btnExportXbrl");
                    addin.InvokeRibbonCallback("OnImportXbrl", "btnImportXbrl");
                    Assert.Equal(new[] { "校验未全部通过，是否继续导出XBRL实例文件？", "OpenFileDialog", "代码不一致！请选择正确的XBRL文件导入！" }, dialogs.Shown);
                }
                Assert.Equal(new[] { other }, Directory.GetFiles(folder, "*.xbrl"));
                Assert.Equal("2,000.00", report.Controls["Assets"].Range.Text);
            });
        }

        /// <summary>X6: the shipped Excel template is saved where the user says, and its mapped cells are imported into a report made from the shipped template.</summary>
        [Fact]
        public void ExportXlsxTemplate_ThenImportXlsx_WritesTheMappedCellsIntoTheReport()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.FromTemplate(folder, "Assets=1");
                var addin = Host.Connect(report.App);
                Assert.True((bool)addin.InvokeRibbonCallback("GetEnabled", "btnImportXlsx"));
                string workbook = Path.Combine(folder, "filled.xlsx");

                using (var dialogs = new Dialogs(workbook, workbook, null))
                {
                    addin.InvokeRibbonCallback("OnExportXlsxTemplate", "btnExportXlsxTemplate");
                    addin.InvokeRibbonCallback("OnImportXlsx", "btnImportXlsx");
                    Assert.Equal(new[] { "SaveFileDialog", "OpenFileDialog", "数据导入成功" }, dialogs.Shown);
                }
                Assert.Equal(new[] { "2000", "1200", "800", "900" },
                    new[] { "Assets", "CurrentAssets", "NonCurrentAssets", "Revenue" }.Select(e => report.Controls[e].Range.Text));
            });
        }

        /// <summary>
        /// X9: a working paper whose table stands under the title of a table of a report made from the
        /// shipped template, as 导入电子底稿 makes it (Documents.Add of Templates/<template>, nothing
        /// written on it), fills the report's control. (The ribbon first asks for the template in a WPF
        /// dialog, which Mono lacks; the import it then runs is called here.)
        /// </summary>
        [Fact]
        public void ParseCleanDoc_FillsTheReportsControlFromTheWorkingPapersTable()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.FromTemplate(folder, false);
                Host.Connect(report.App);

                Assert.Equal(new[] { "导入电子底稿成功！" }, ImportWorkingPaper(report, folder, "1,300.00"));
                Assert.Equal("1,300", report.Controls["Assets"].Range.Text);
            });
        }

        /// <summary>A mapped cell whose mapping names no context of the report is read without a context, and the import goes on.</summary>
        [Fact]
        public void ParseCleanDoc_ACellWhoseMappingNamesNoContext_DoesNotStopTheImport()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.FromTemplate(folder, false);
                Host.Connect(report.App);
                var mapping = new XbrlMapping(report.Doc);
                mapping.ItemMappings.First(m => m.EleName == "Assets").ContextId = "";
                mapping.SaveToWord(report.Doc);

                Assert.Equal(new[] { "导入电子底稿成功！" }, ImportWorkingPaper(report, folder, "1,300.00"));
            });
        }

        /// <summary>Imports a working paper holding the titled table with the value; gives the dialogs shown.</summary>
        private static string[] ImportWorkingPaper(Report report, string folder, string value)
        {
            var paper = report.App.Documents.Add();
            TitledTable(paper, value);
            string file = Path.Combine(folder, "paper.docx");
            paper.SaveAs(file);
            paper.Close();
            using (var dialogs = new Dialogs())
            {
                ParseCleanDocFunc.Import(report.Doc, file);
                return dialogs.Shown.ToArray();
            }
        }

        /// <summary>A heading "一、资产情况", a line, and the table row "资产总计 | value".</summary>
        private static void TitledTable(NetOffice.WordApi.Document doc, string value)
        {
            doc.Content.InsertAfter("一、资产情况\r单位：元\r");
            doc.Paragraphs[2].Format.OutlineLevel = WdOutlineLevel.wdOutlineLevel1;
            int end = doc.Content.End - 1;
            var table = doc.Tables.Add(doc.Range(end, end), 1, 2);
            table.Cell(1, 1).Range.Text = "资产总计";
            table.Cell(1, 2).Range.Text = value;
        }
    }
}
