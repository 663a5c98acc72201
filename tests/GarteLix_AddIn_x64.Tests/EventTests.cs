using IxlaLix.ReportSystem.WordAddinCommon.Tests;
using NetOffice.WordApi.Enums;
using Xunit;

namespace GarteLix_AddIn_x64.Tests
{
    public class EventTests
    {
        /// <summary>
        /// E5, E2, E3: on connection the open report's view hides hidden text; a control added to
        /// the report is taken out again; a number typed into a control is formatted on leaving it (decimals 2: whole yuan);
        /// a new document refreshes the ribbon.
        /// </summary>
        [Fact]
        public void DocumentEvents_KeepTheReportsViewControlsAndNumberFormat()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.Create(Report.Item("Assets", Report.Instant, "CNY", "1"));
                report.Doc.ActiveWindow.View.ShowHiddenText = true;
                var addin = Host.Connect(report.App);
                Assert.False(report.Doc.ActiveWindow.View.ShowHiddenText);

                int controls = report.Doc.ContentControls.Count;
                report.Doc.ContentControls.Add(WdContentControlType.wdContentControlText, report.Doc.Range(0, 2));
                Assert.Equal(controls, report.Doc.ContentControls.Count);

                var assets = report.Controls["Assets"];
                assets.Type = WdContentControlType.wdContentControlRichText;
                assets.Range.Text = "1,300.4";
                report.Doc.RaiseContentControlOnExitEvent(assets);
                Assert.Equal("1300", assets.Range.Text);

                var ribbon = addin.RibbonUI;
                ribbon.Invalidated.Clear();
                report.App.Documents.Add();
                Assert.Contains(null, ribbon.Invalidated);
            });
        }
    }
}
