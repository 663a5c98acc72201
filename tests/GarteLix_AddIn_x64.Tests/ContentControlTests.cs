using System.Linq;
using System.Windows.Forms;
using IxlaLix.ReportSystem.WordAddinCommon;
using IxlaLix.ReportSystem.WordAddinCommon.Tests;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Xunit;

namespace GarteLix_AddIn_x64.Tests
{
    public class ContentControlTests
    {
        /// <summary>X12, X11, X16: highlight the empty controls, fill them, clear a filled one, lock and unlock one.</summary>
        [Fact]
        public void HighlightFillClearAndLock_ActOnTheReportsControls()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                // Assets starts filled, while Revenue and CurrentAssets start empty (null value).
                var addin = Host.Start(out var report,
                    Report.Item("Assets", Report.Instant, "CNY", "1,300.00"),
                    Report.Item("Revenue", Report.Duration, "CNY", null),
                    Report.Item("CurrentAssets", Report.Instant, "CNY", null));
                var assets = report.Controls["Assets"];
                var revenue = report.Controls["Revenue"];

                // The trailing true is the toggle button's pressed state. Only empty controls turn
                // yellow.
                addin.InvokeRibbonCallback("OnHighlightUnfilled", "btnHighlightUnfilled", true);
                Assert.Equal(WdColorIndex.wdYellow, revenue.Range.HighlightColorIndex);
                Assert.NotEqual(WdColorIndex.wdYellow, assets.Range.HighlightColorIndex);
                Assert.True((bool)addin.InvokeRibbonCallback("GetPressed", "btnHighlightUnfilled"));

                // The user fills every empty control with the sign offered.
                using (var dialogs = new Dialogs("btn_FillAll"))
                {
                    addin.InvokeRibbonCallback("OnFillValues", "btnFillValues");
                    // Dialogs answers with the btn_FillAll button and records each dialog shown.
                    // Exactly one alert must appear.
                    Assert.Equal(new[] { "FillCCAlert" }, dialogs.Shown);
                }
                // "-" is the sign offered for empty controls, and it fills both of them.
                Assert.Equal("-", revenue.Range.Text);
                Assert.Equal("-", report.Controls["CurrentAssets"].Range.Text);

                // The cursor is placed inside Assets, and clearing empties only that control.
                assets.Range.Paragraphs[1].Range.Select();
                addin.InvokeRibbonCallback("OnClearValues", "btnClearValues");
                Assert.Equal("", assets.Range.Text);

                revenue.Range.Select();
                // The selection event has to be raised by hand. Without it the ribbon never
                // reconsiders whether the lock button is enabled.
                report.App.RaiseWindowSelectionChangeEvent();
                Assert.True((bool)addin.InvokeRibbonCallback("GetEnabled", "btnContentControlLock"));
                // Locking happens without a question. Only unlocking asks for confirmation,
                // answered OK below.
                addin.InvokeRibbonCallback("OnToggleContentControlLock", "btnContentControlLock");
                Assert.True(revenue.LockContentControl);
                using (var dialogs = new Dialogs(DialogResult.OK))
                {
                    addin.InvokeRibbonCallback("OnToggleContentControlLock", "btnContentControlLock");
                    Assert.Equal(new[] { "该内容控件是只读的，确认解锁吗？" }, dialogs.Shown);
                }
                Assert.False(revenue.LockContentControl);
            });
        }

        /// <summary>X14: the relation view records two controls of one fact as one group of the relation part and links them.</summary>
        [Fact]
        public void RelationView_GroupsAndLinksTheControlsOfOneFact()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var addin = Host.Start(out var report,
                    Report.Item("Assets", Report.Instant, "CNY", "1,300.00"),
                    Report.Item("Assets", Report.Instant, "CNY", null));
                // The list is taken in document order before the relation is made, so controls[0]
                // holds the filled Assets.
                var controls = report.Doc.ContentControls.Cast<ContentControl>().ToList();

                addin.InvokeRibbonCallback("OnContentControlRelation", "btnContentControlRelation", true);

                var group = Assert.Single(new XbrlConsistency(report.Doc).Consistency.CCs);
                // A group's sign is the element name followed by the period type.
                Assert.Equal("Assets" + Report.Instant, group.Sign);
                Assert.Equal("1,300.00", group.Value);
                // Writing into one linked control changes the other as well.
                controls[0].Range.Text = "2,000";
                Assert.Equal("2,000", controls[1].Range.Text);
            });
        }

        /// <summary>X15: with the prompt pane on, entering a control shows its mapping (the pane's member names).</summary>
        [Fact]
        public void PromptPane_ShowsTheEnteredControlsMapping()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var addin = Host.Start(out var report, Report.Item("Assets", Report.Instant, "CNY", "1,300.00"));
                var assets = report.Controls["Assets"];

                addin.InvokeRibbonCallback("OnShowPrompt", "btnShowPrompt", true);
                // The enter event is raised by hand because no user moves the cursor.
                report.Doc.RaiseContentControlOnEnterEvent(assets);

                Assert.True((bool)addin.InvokeRibbonCallback("GetPressed", "btnShowPrompt"));
                Assert.Equal(assets.ID, PromptPane.Last.ContentControlID);
                // The attribute starts with the element name and "*".
                Assert.StartsWith("Assets*", PromptPane.Last.Attribute);
                Assert.Same(report.Doc.Application, PromptPane.Last.HostingWordDoc.Application);
            });
        }
    }
}
