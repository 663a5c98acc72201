using System.IO;
using System.Linq;
using IxlaLix.ReportSystem.WordAddinCommon;
using IxlaLix.ReportSystem.WordAddinCommon.Tests;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using Xunit;

namespace GarteLix_AddIn_x64.Tests
{
    public class ReviewTests
    {
        /// <summary>
        /// X20 and X23: the comments, deleted-comments and compare panes get the document's data;
        /// a comment is added in a locked control and Word's delete-comment button removes it.
        /// </summary>
        [Fact]
        public void ReviewCommands_FillThePanesAndHandleComments()
        {
            Sandbox.Run(folder =>
            {
                Report.PrepareProgramFolder(folder);
                var earlier = Report.Create(
                    Report.Item("Assets", Report.Instant, "CNY", "1,300.00"),
                    Report.Item("Revenue", Report.Duration, "CNY", "50"));
                string earlierFile = Path.Combine(folder, "earlier.docx");
                // The earlier report is saved and its Word closed before the current one is made,
                // so the compare reads a closed file.
                earlier.Doc.SaveAs(earlierFile);
                earlier.App.Quit();
                var report = Report.Create(
                    Report.Item("Assets", Report.Instant, "CNY", "1,300.00"),
                    Report.Item("Revenue", Report.Duration, "CNY", "60"));
                var addin = Host.Connect(report.App);
                var deleted = new DeteleViewInfo();
                deleted.DeteleViews.Add(new DeteleViewInfo.DeteleView { Id = "1", Content = "删除的批注", DateStr = "2020-12-31" });
                // The deleted comment is stored in the document itself, where the deletions pane
                // reads it from.
                DeteleViewInfo.SaveToDoc(report.Doc, deleted);

                addin.InvokeRibbonCallback("OnShowComments", "btnShowComments", true);
                addin.InvokeRibbonCallback("OnAddComment", "btnAddComment");
                // The comments pane records its calls in order: the pane is shown first, then the
                // new comment.
                Assert.Equal(new[] { "ShowComments", "AddNewComment" }, CommentsPane.Calls);
                addin.InvokeRibbonCallback("OnShowDeles", "btnShowDeles", true);
                Assert.Equal("删除的批注", Assert.Single(DelesPane.Shown.DeteleViews).Content);
                Assert.True((bool)addin.InvokeRibbonCallback("GetPressed", "btnShowDeles"));
                // Dialogs answers the open-file dialog with the earlier file's path.
                using (var dialogs = new Dialogs(earlierFile))
                {
                    addin.InvokeRibbonCallback("OnCompareDoc", "btnCompareDoc");
                    Assert.Equal(new[] { "OpenFileDialog" }, dialogs.Shown);
                }
                // Only Revenue differs (50 before, 60 now), so the compare gives exactly one item
                // difference.
                Assert.Equal("Revenue", Assert.Single(ComparePane.Diffs.ItemDiffs).NewValue.Name);

                var assets = report.Controls["Assets"];
                // The control is locked first, so the comment has to be added inside a locked
                // control.
                assets.LockContentControl = true;
                assets.Range.Select();
                addin.InvokeRibbonCallback("OnReviewNewComment", "btnReviewNewComment");
                // Word's delete-comment button, clicked in the comment.
                Assert.Single(report.Doc.Comments).Range.Select();
                var deleteButton = (CommandBarButton)report.App.CommandBars.ActiveMenuBar.FindControl(MsoControlType.msoControlButton, 1591);
                Assert.True(deleteButton.RaiseClickEvent());
                Assert.Empty(report.Doc.Comments);
            });
        }
    }
}
