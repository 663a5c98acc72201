using System.IO;
using System.Windows.Forms;
using IxlaLix.ReportSystem.WordAddinCommon;
using IxlaLix.ReportSystem.WordAddinCommon.Tests;
using NetOffice.WordApi.Enums;
using Xunit;

namespace GarteLix_AddIn_x64.Tests
{
    public class ImportTests
    {
        /// <summary>X5: another report's instance file replaces the values once the user confirms.</summary>
        [Fact]
        public void ImportXbrl_FillsTheReportFromAnInstanceFile()
        {
            Sandbox.Run(folder =>
            {
                var addin = Host.Start(folder, out var report,
                    Report.Item("Assets", Report.Instant, "CNY", null),
                    Report.Item("Revenue", Report.Duration, "CNY", "1.00"));
                var source = Report.Create(
                    Report.Item("Assets", Report.Instant, "CNY", "1,300.00"),
                    Report.Item("Revenue", Report.Duration, "CNY", "50"));
                // Named as exported: stock code, report code, date.
                string file = Path.Combine(folder, Report.Stock + "_" + Report.Code + "_20201231_XbrlInstance.xbrl");
                XbrlUtils.ExportXbrlInstanceFile(source.Doc, file, false);

                using (var dialogs = new Dialogs(file, DialogResult.OK, null))
                {
                    addin.InvokeRibbonCallback("OnImportXbrl", "btnImportXbrl");
                    Assert.Equal(new[] { "OpenFileDialog", "导入将用XBRL文件中的数据替换当前报告中的数据，是否继续？", "导入成功。" }, dialogs.Shown);
                }
                Assert.Equal("1,300", report.Controls["Assets"].Range.Text);
                Assert.Equal("50", report.Controls["Revenue"].Range.Text);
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
                var addin = Host.Start(folder, out var report,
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

        /// <summary>X6: the configured workbook template is saved where the user says, and its mapped cells are imported.</summary>
        [Fact]
        public void ExportXlsxTemplate_ThenImportXlsx_WritesTheMappedCellsIntoTheReport()
        {
            Sandbox.Run(folder =>
            {
                Host.Prepare(folder, "xlsx-template='data.xlsx'");
                MappedWorkbook.Write(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "Customization")).FullName, "data.xlsx"),
                    new[] { "Assets", "1300" }, new[] { "Revenue", "50.5" });
                var report = Report.Create(
                    Report.Item("Assets", "C-0-Current", "CNY", null),
                    Report.Item("Revenue", "C-0-Current", "CNY", "1"));
                var addin = Host.Connect(report.App);
                Assert.True((bool)addin.InvokeRibbonCallback("GetEnabled", "btnImportXlsx"));
                string workbook = Path.Combine(folder, "filled.xlsx");

                using (var dialogs = new Dialogs(workbook, workbook, null))
                {
                    addin.InvokeRibbonCallback("OnExportXlsxTemplate", "btnExportXlsxTemplate");
                    addin.InvokeRibbonCallback("OnImportXlsx", "btnImportXlsx");
                    Assert.Equal(new[] { "SaveFileDialog", "OpenFileDialog", "数据导入成功" }, dialogs.Shown);
                }
                Assert.Equal("1300", report.Controls["Assets"].Range.Text);
                Assert.Equal("51", report.Controls["Revenue"].Range.Text);
            });
        }

        /// <summary>
        /// X9: a working paper whose table stands under the report table's title fills the report's
        /// control. (The ribbon's 导入电子底稿 first asks for the template in a WPF dialog, which Mono
        /// lacks; the import it then runs is called here, with the working paper open in Word.)
        /// </summary>
        [Fact]
        public void ParseCleanDoc_FillsTheReportsControlFromTheWorkingPapersTable()
        {
            Sandbox.Run(folder =>
            {
                Host.Prepare(folder);
                var report = Report.Create();
                int cell = TitledTable(report.Doc, null).Cell(1, 2).Range.Start;
                var assets = report.Doc.ContentControls.Add(WdContentControlType.wdContentControlText, report.Doc.Range(cell, cell));
                report.Mapping.AddItemMapping(assets.ID, "Assets", Report.Instant, "", "CNY", 2);
                report.Mapping.SaveToWord(report.Doc);
                Host.Connect(report.App);
                var paper = report.App.Documents.Add();
                TitledTable(paper, "1,300.00");
                string file = Path.Combine(folder, "paper.docx");
                paper.SaveAs(file);

                using (var dialogs = new Dialogs())
                {
                    ParseCleanDocFunc.Import(report.Doc, file);
                    Assert.Equal(new[] { "导入电子底稿成功！" }, dialogs.Shown);
                }
                Assert.Equal("1,300", assets.Range.Text);
            });
        }

        /// <summary>A heading "一、资产情况", a line, and the table row "资产总计 | value".</summary>
        private static NetOffice.WordApi.Table TitledTable(NetOffice.WordApi.Document doc, string value)
        {
            doc.Content.InsertAfter("一、资产情况\r单位：元\r");
            doc.Paragraphs[2].Format.OutlineLevel = WdOutlineLevel.wdOutlineLevel1;
            int end = doc.Content.End - 1;
            var table = doc.Tables.Add(doc.Range(end, end), 1, 2);
            table.Cell(1, 1).Range.Text = "资产总计";
            table.Cell(1, 2).Range.Text = value ?? "";
            return table;
        }
    }
}
