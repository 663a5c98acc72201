using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using IxlaLix.ReportSystem.WordAddinCommon;
using IxlaLix.ReportSystem.WordAddinCommon.Tests;
using NetOffice.WordApi;
using XBRLKernel;
using Xunit;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;

namespace ZalleLor.Tests
{
    /// <summary>The add-in's jobs, each as Word (or the job's window) drives it.</summary>
    public class JobTests
    {
        /// <summary>
        /// The CompareDocFunc methods reached below are private and static, so reflection needs
        /// exactly these flags.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

        /// <summary>Job 1: ContactWindow binds the account to the broker chosen, and 刷新绑定 verifies it again.</summary>
        [Fact]
        public void Contact_BindsTheAccountToTheChosenBroker_AndVerifiesTheKeptBinding()
        {
            // The server is disposed only after the sandbox run returns, so every call inside it
            // reaches the same server.
            using (var server = new LocalServer())
                Sandbox.Run((folder, root) =>
                {
                    // Single throws if the configuration lists no broker or more than one, so this
                    // test expects exactly one.
                    var broker = Configuration.Brokers.Single();
                    var bound = ConnectFunc.ContactWithServer(new DorvaVelUserInfo { duuid = LocalServer.User, dupwd = LocalServer.Password, brokerId = broker.ID });
                    Assert.False(string.IsNullOrEmpty(bound?.token));
                    // The binding is kept locally so the next call reads it back rather than using
                    // the object in hand.
                    ConnectFunc.TrySetUserInfoFromLocalDB(bound);

                    var kept = ConnectFunc.TryGetUserInfoFromLocalDB();
                    // Only the account, password and broker are compared. The token is not
                    // expected to be kept.
                    Assert.Equal(new[] { LocalServer.User, LocalServer.Password, broker.ID }, new[] { kept.duuid, kept.dupwd, kept.brokerId });
                    // The binding read back must still be accepted by the server, not just equal
                    // the one sent.
                    Assert.False(string.IsNullOrEmpty(ConnectFunc.ContactWithServer(kept)?.token));
                }, server);
        }

        /// <summary>
        /// Job 2: the send's server part as its paths run it (SendReportFunc itself holds its WPF progress
        /// windows, so it does not load here): the kept binding verified, the flows offered for the report,
        /// the zip of the exports uploaded and committed; a resend into the offered flow joins it.
        /// </summary>
        [Fact]
        public void Send_UploadsAndCommitsThePackage_AndAResendJoinsTheOfferedFlow()
        {
            using (var server = new LocalServer())
                Sandbox.Run((folder, root) =>
                {
                    ConnectFunc.TrySetUserInfoFromLocalDB(new DorvaVelUserInfo { duuid = LocalServer.User, dupwd = LocalServer.Password, brokerId = "1" });
                    var user = ConnectFunc.ContactWithServer(ConnectFunc.TryGetUserInfoFromLocalDB());
                    var query = new QueryFlowsRequest { duuId = user.duuid, token = user.token, noticeType = "GB0301", reportCode = "2021-001", reportDate = "2021-03-30" };
                    // Before any upload, the report has no flows. This is what makes the single
                    // flow found after the send its own.
                    Assert.Empty(ConnectFunc.QueryFlows(user, query).items);

                    string zip = Path.Combine(folder, "report.docx.zip");
                    // The content need not be a real zip, because the server side is checked only
                    // by comparing bytes.
                    File.WriteAllText(zip, "the zipped exports");
                    var file = new UpdateFile { duuId = user.duuid, token = user.token, fileName = "report.docx.zip", noticeType = "GB0301", reportCode = "2021-001", reportDate = "2021-03-30" };
                    // On success the out error stays null, so both the answer and the error are
                    // checked.
                    var answer = ConnectFunc.SendFileToServer(user, file, zip, out string error);
                    Assert.Equal("true", answer.success);
                    Assert.Null(error);

                    var flow = Assert.Single(ConnectFunc.QueryFlows(user, query).items);
                    // The answer's message is the path of the flow that was created, built from
                    // the flow id.
                    Assert.Equal("/report/flow/" + flow.id, answer.message);
                    // The uploads folder must hold exactly one file, byte-identical to the local
                    // zip.
                    Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(Directory.GetFiles(Path.Combine(root, "report", "uploads")).Single()));

                    // Naming the offered flow makes the resend join it. It keeps the same path,
                    // and the flow's report count becomes 2 instead of a second flow appearing.
                    file.existingFlowId = flow.id;
                    Assert.Equal(answer.message, ConnectFunc.SendFileToServer(user, file, zip, out error).message);
                    Assert.Equal(2, ConnectFunc.QueryFlows(user, query).items.Single().reportCount);
                }, server);
        }

        /// <summary>
        /// Job 3: on a GB0101 annual report the button is enabled, and the indicators of the add-in's export of
        /// the report and of last year's exported XBRL file fill the template's 本年数 and 上年数 (the work of
        /// BtnStartCal_Click, whose dialog is WPF).
        /// </summary>
        [Fact]
        public void FinancialIndicators_FillThisAndLastYearFromTheReportsExportAndLastYearsFile()
        {
            Sandbox.Run((folder, root) =>
            {
                Report.PrepareProgramFolder(folder);
                var last = AnnualReport(2019, "1,500.00", "500.00", "1,000.00", "300.00");
                string lastYearFile = Path.Combine(folder, "last.xbrl");
                // Last year's data is read back from an exported file, as the user would supply
                // it, not from a live document.
                XbrlUtils.ExportXbrlInstanceFile(last.Doc, lastYearFile, false);
                var report = AnnualReport(2020, "2,000.00", "800.00", "1,200.00", "400.00");
                var addin = new ZalleLor_x64.Addin();
                addin.Connect(report.App);
                Assert.Null(addin.ConnectionError);
                // The button is enabled because the report was saved as GB0101. See AnnualReport.
                Assert.True((bool)addin.InvokeRibbonCallback("GetTabButtonEnable", "Btn_FinancialIndicator"));

                var info = XbrlInfoHelper.GetXbrlInfo(report.Doc);
                var thisYear = XbrlUtils.ExportXbrlInstance(report.Doc, false, null);
                // With no earlier workbook (null), the calculator writes a new file named after
                // the indicator table.
                string xlsx = new FinancialIndicatorCalculator(info.ReportCode, info.ReportYear, thisYear, null, new XbrlInstance(lastYearFile)).Calculate();

                Assert.Equal("业务及财务指标表.xlsx", Path.GetFileName(xlsx));
                var cells = Cells(xlsx);
                // Thousands separators are dropped: "2,000.00" becomes "2000.00".
                Assert.Equal(new[] { "2000.00", "800.00", "1200.00", "400.00" }, new[] { "B2", "B3", "B4", "B5" }.Select(c => cells[c].CellValue.Text));
                Assert.Equal(new[] { "1500.00", "500.00", "1000.00", "300.00" }, new[] { "C2", "C3", "C4", "C5" }.Select(c => cells[c].CellValue.Text));
                // B6 is current assets over total assets, rounded to 4 places. For example,
                // 800.00/2000.00 gives 0.4.
                Assert.Equal(new[] { "ROUND(800.00/2000.00,4)", "ROUND(500.00/1500.00,4)" }, new[] { "B6", "C6" }.Select(c => cells[c].CellFormula.Text));
            });
        }

        /// <summary>Job 4: a comment added from the ribbon is kept in the document, and the comments pane lists it.</summary>
        [Fact]
        public void Comments_AreKeptInTheDocument_AndListedByThePane()
        {
            Sandbox.Run((folder, root) =>
            {
                var app = new Application();
                var doc = app.Documents.Add();
                // The trailing "\r" ends the paragraph, so the text sits in its own paragraph.
                doc.Content.InsertAfter("营业收入增长较快。\r");
                int at = doc.Content.Text.IndexOf("营业收入");
                // The selection is what the ribbon's add-comment action attaches to: the four
                // characters found above.
                doc.Range(at, at + 4).Select();
                var addin = new AddinWithPanes();
                addin.Connect(app);
                Assert.Null(addin.ConnectionError);

                addin.InvokeRibbonCallback("Btn_AddComment_Click", "Btn_AddComment");

                var comment = Assert.Single(CommentInfo.GetCommentInfo(doc).Comments);
                Assert.Equal(app.UserName, comment.Author);
                // The comment id doubles as a bookmark name whose range is exactly the selected
                // text.
                Assert.Equal("营业收入", doc.Bookmarks[comment.Id].Range.Text);
                Assert.True((bool)addin.InvokeRibbonCallback("GetShowCommentsPressed", "Btn_ShowComments"));

                string file = Path.Combine(folder, "commented.docx");
                // Saving, closing and reopening shows the comment is kept in the file, not only in
                // memory.
                doc.SaveAs(file);
                doc.Close();
                var reopened = app.Documents.Open(file);
                // The trailing true is the pressed state of the toggle button; false below
                // releases it.
                addin.InvokeRibbonCallback("Btn_ShowComments_Click", "Btn_ShowComments", true);
                Assert.Equal(comment.Id, addin.Pane<CommentsPane>(reopened).Model.Comments.Single().Comment.Id);

                addin.InvokeRibbonCallback("Btn_ShowComments_Click", "Btn_ShowComments", false);
                Assert.False((bool)addin.InvokeRibbonCallback("GetShowCommentsPressed", "Btn_ShowComments"));
            });
        }

        /// <summary>Job 5: Compare's work after its file dialog: the chosen report's differences in the compare pane.</summary>
        [Fact]
        public void Compare_ShowsTheDifferencesToTheChosenReport()
        {
            Sandbox.Run((folder, root) =>
            {
                Report.PrepareProgramFolder(folder);
                // Assets are equal in both reports and Revenue differs, 50 against 60, so exactly
                // one difference is expected.
                var earlier = Report.Create(Report.Item("Assets", Report.Instant, "CNY", "1,300.00"), Report.Item("Revenue", Report.Duration, "CNY", "50"));
                string chosen = Path.Combine(folder, "earlier.docx");
                earlier.Doc.SaveAs(chosen);
                earlier.Doc.Close();
                var current = Report.Create(Report.Item("Assets", Report.Instant, "CNY", "1,300.00"), Report.Item("Revenue", Report.Duration, "CNY", "60"));
                var addin = new AddinWithPanes();
                addin.Connect(current.App);
                Assert.Null(addin.ConnectionError);
                // The taxonomy directory must point at the prepared Caches folder before the
                // chosen file is exported.
                XbrlUtilities.SetTaxonomyDirectory(Path.Combine(folder, "Caches"));

                var source = (XbrlInstance)typeof(CompareDocFunc).GetMethod("ExportTargetXbrl", Private).Invoke(null, new object[] { chosen, Report.Code });
                var mappings = new System.Collections.Generic.List<CCFactMapping>();
                // The export fills mappings, which ShowDiffs needs to place the differences in the
                // document.
                var diffs = XbrlComparer.Compare(XbrlUtils.ExportXbrlInstance(current.Doc, true, mappings), source);
                typeof(CompareDocFunc).GetMethod("ShowDiffs", Private).Invoke(null, new object[] { diffs, current.Doc, mappings });

                var changed = Assert.Single(addin.Pane<ComparePane>(current.Doc).Diffs.ItemDiffs);
                // The current document's 60 is the old value and the chosen report's 50 the new
                // one, both shown with two decimals.
                Assert.Equal(new[] { "60.00", "50.00" }, new[] { changed.OldValue.Value, changed.NewValue.Value });
                Assert.True(CompareDocFunc.IsShowingTaskPane(current.Doc));
            });
        }

        /// <summary>
        /// Job 6: the deletions view shows the document's deletion info (Btn_ShowDeleteView_Click's call; the
        /// callback itself names WPF's MessageBox, so it does not compile here).
        /// </summary>
        [Fact]
        public void DeletionsView_ShowsTheDocumentsDeletions()
        {
            Sandbox.Run((folder, root) =>
            {
                var app = new Application();
                var doc = app.Documents.Add();
                var info = new DeteleViewInfo();
                info.DeteleViews.Add(new DeteleViewInfo.DeteleView { Id = "d1", Content = "删除的段落", DateStr = "2021-03-30" });
                // The deletion info is stored in the document before the add-in connects, so the
                // pane reads it from there.
                DeteleViewInfo.SaveToDoc(doc, info);
                var addin = new AddinWithPanes();
                addin.Connect(app);
                Assert.Null(addin.ConnectionError);

                DelesFunc.Update(doc, true);

                Assert.Equal("删除的段落", addin.Pane<DeletionsPane>(doc).Info.DeteleViews.Single().Content);
                Assert.True((bool)addin.InvokeRibbonCallback("GetShowDelesPressed", "Btn_ShowDeleteView"));
            });
        }

        /// <summary>
        /// Job 7: the ribbon is refreshed for documents opened or created (and the report tab shown for a
        /// report), and when another add-in asks through the add-in's COMAddIns entry; not once unloaded.
        /// </summary>
        [Fact]
        public void Ribbon_IsRefreshedOnOpenAndNew_AndForOtherAddins()
        {
            Sandbox.Run((folder, root) =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.Create(Report.Item("Assets", Report.Instant, "CNY", "300"));
                string file = Path.Combine(folder, "report.docx");
                report.Doc.SaveAs(file);
                report.Doc.Close();
                var app = report.App;
                var addin = new ZalleLor_x64.Addin();
                addin.Connect(app);
                Assert.Null(addin.ConnectionError);
                var ribbon = addin.RibbonUI;

                app.Documents.Add();
                // A new blank document invalidates the ribbon once. Since it is not a report, no
                // tab is activated.
                Assert.Single(ribbon.Invalidated);
                Assert.Null(ribbon.ActiveTabId);
                app.Documents.Open(file);
                Assert.Equal(2, ribbon.Invalidated.Count);
                // Opening the saved report invalidates again and activates the report tab.
                Assert.Equal("DorvaVel", ribbon.ActiveTabId);
                // The add-in's COM entry is found by its ProgId, the way another add-in would find
                // it.
                var entry = app.COMAddIns.Single(a => a.ProgId == "DorvaVel360.AddIn.x64");
                ((IRefreshRibbon)entry.Object).Refresh();
                Assert.Equal(3, ribbon.Invalidated.Count);

                // unloaded, it no longer follows the documents
                addin.Disconnect();
                // Disconnecting marks the entry as not connected, and later document events no
                // longer reach the ribbon.
                Assert.False(entry.Connect);
                app.Documents.Add();
                Assert.Equal(3, ribbon.Invalidated.Count);
            });
        }

        /// <summary>The test report as a GB0101 annual report of the year: assets, current and non-current assets, revenue.</summary>
        static Report AnnualReport(int year, string assets, string current, string nonCurrent, string revenue)
        {
            // Balance items are instants and revenue is a duration, matching their XBRL period
            // types.
            var report = Report.Create(Report.Item("Assets", Report.Instant, "CNY", assets), Report.Item("CurrentAssets", Report.Instant, "CNY", current),
                Report.Item("NonCurrentAssets", Report.Instant, "CNY", nonCurrent), Report.Item("Revenue", Report.Duration, "CNY", revenue));
            // The report code and year are stored in the document, which is where the button's
            // enablement and the calculator read them from.
            new XbrlInfo(report.Doc) { ReportCode = "GB0101", ReportYear = year }.SaveToWord(report.Doc);
            return report;
        }

        /// <summary>The cells of the workbook's first sheet by reference.</summary>
        internal static System.Collections.Generic.Dictionary<string, Cell> Cells(string xlsx)
        {
            // The file is opened read-only. Cells are cloned so they stay usable after the
            // document is disposed.
            using (var doc = SpreadsheetDocument.Open(xlsx, false))
                return doc.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Cell>().ToDictionary(c => c.CellReference.Value, c => (Cell)c.CloneNode(true));
        }

        [Fact]
        public void Comments_AtTheStartOfTheDocument_AreListedByThePane()
        {
            Sandbox.Run((folder, root) =>
            {
                var app = new Application();
                var doc = app.Documents.Add();
                // Setting Text replaces the content, so the selected range begins at position 0.
                doc.Content.Text = "营业收入增长较快。";
                doc.Range(0, 4).Select();
                var addin = new AddinWithPanes();
                addin.Connect(app);
                Assert.Null(addin.ConnectionError);

                addin.InvokeRibbonCallback("Btn_AddComment_Click", "Btn_AddComment");
                var comment = Assert.Single(CommentInfo.GetCommentInfo(doc).Comments);
                // A comment on the very first characters must still get a bookmark starting at 0.
                Assert.Equal(0, doc.Bookmarks[comment.Id].Range.Start);

                string file = Path.Combine(folder, "commented.docx");
                doc.SaveAs(file);
                doc.Close();
                var reopened = app.Documents.Open(file);
                addin.InvokeRibbonCallback("Btn_ShowComments_Click", "Btn_ShowComments", true);
                Assert.Equal(comment.Id, addin.Pane<CommentsPane>(reopened).Model.Comments.Single().Comment.Id);
            });
        }
    }
}
