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
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

        /// <summary>Job 1: ContactWindow binds the account to the broker chosen, and 刷新绑定 verifies it again.</summary>
        [Fact]
        public void Contact_BindsTheAccountToTheChosenBroker_AndVerifiesTheKeptBinding()
        {
            using (var server = new LocalServer())
                Sandbox.Run((folder, root) =>
                {
                    var broker = Configuration.Brokers.Single();
                    var bound = ConnectFunc.ContactWithServer(new DorvaVelUserInfo { duuid = LocalServer.User, dupwd = LocalServer.Password, brokerId = broker.ID });
                    Assert.False(string.IsNullOrEmpty(bound?.token));
                    ConnectFunc.TrySetUserInfoFromLocalDB(bound);

                    var kept = ConnectFunc.TryGetUserInfoFromLocalDB();
                    Assert.Equal(new[] { LocalServer.User, LocalServer.Password, broker.ID }, new[] { kept.duuid, kept.dupwd, kept.brokerId });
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
                    Assert.Empty(ConnectFunc.QueryFlows(user, query).items);

                    string zip = Path.Combine(folder, "report.docx.zip");
                    File.WriteAllText(zip, "the zipped exports");
                    var file = new UpdateFile { duuId = user.duuid, token = user.token, fileName = "report.docx.zip", noticeType = "GB0301", reportCode = "2021-001", reportDate = "2021-03-30" };
                    var answer = ConnectFunc.SendFileToServer(user, file, zip, out string error);
                    Assert.Equal("true", answer.success);
                    Assert.Null(error);

                    var flow = Assert.Single(ConnectFunc.QueryFlows(user, query).items);
                    Assert.Equal("/report/flow/" + flow.id, answer.message);
                    Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(Directory.GetFiles(Path.Combine(root, "report", "uploads")).Single()));

                    file.existingFlowId = flow.id;
                    Assert.Equal(answer.message, ConnectFunc.SendFileToServer(user, file, zip, out error).message);
                    Assert.Equal(2, ConnectFunc.QueryFlows(user, query).items.Single().reportCount);
                }, server);
        }

        /// <summary>Job 3: the indicators of this year's XBRL (and last year's, for what this year lacks) filled into the template.</summary>
        [Fact]
        public void FinancialIndicators_FillTheTemplateFromTheReports()
        {
            Sandbox.Run((folder, root) =>
            {
                XbrlUtilities.SetTaxonomyDirectory(Path.Combine(folder, "Caches"));
                var thisYear = new XbrlInstance(WriteInstance(folder, "this.xml", "<t:Assets contextRef='CurrentYearInstant' unitRef='CNY' decimals='2'>300.00</t:Assets>"
                    + "<t:CurrentAssets contextRef='CurrentYearInstant' unitRef='CNY' decimals='2'>120.00</t:CurrentAssets>"));
                var lastYear = new XbrlInstance(WriteInstance(folder, "last.xml", "<t:Assets contextRef='CurrentYearInstant' unitRef='CNY' decimals='2'>250.00</t:Assets>"
                    + "<t:Revenue contextRef='CurrentYearDuration' unitRef='CNY' decimals='2'>80.00</t:Revenue>"));

                string xlsx = new FinancialIndicatorCalculator("GB0101", 2020, thisYear, null, lastYear).Calculate();

                Assert.Equal("业务及财务指标表.xlsx", Path.GetFileName(xlsx));
                var cells = Cells(xlsx);
                Assert.Equal("300.00", cells["B2"].CellValue.Text);
                Assert.Equal("120.00", cells["B3"].CellValue.Text);
                Assert.Equal("", cells["B4"].CellValue.Text);
                Assert.Equal("80.00", cells["B5"].CellValue.Text);
                Assert.Equal("=ROUND(120.00/300.00,4)", cells["B6"].CellFormula.Text);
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
                doc.Content.InsertAfter("营业收入增长较快。\r");
                int at = doc.Content.Text.IndexOf("营业收入");
                doc.Range(at, at + 4).Select();
                var addin = new AddinWithPanes();
                addin.Connect(app);
                Assert.Null(addin.ConnectionError);

                addin.InvokeRibbonCallback("Btn_AddComment_Click", "Btn_AddComment");

                var comment = Assert.Single(CommentInfo.GetCommentInfo(doc).Comments);
                Assert.Equal(app.UserName, comment.Author);
                Assert.Equal("营业收入", doc.Bookmarks[comment.Id].Range.Text);
                Assert.True((bool)addin.InvokeRibbonCallback("GetShowCommentsPressed", "Btn_ShowComments"));

                string file = Path.Combine(folder, "commented.docx");
                doc.SaveAs(file);
                doc.Close();
                var reopened = app.Documents.Open(file);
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
                var earlier = Report.Create(Report.Item("Assets", Report.Instant, "CNY", "1,300.00"), Report.Item("Revenue", Report.Duration, "CNY", "50"));
                string chosen = Path.Combine(folder, "earlier.docx");
                earlier.Doc.SaveAs(chosen);
                earlier.Doc.Close();
                var current = Report.Create(Report.Item("Assets", Report.Instant, "CNY", "1,300.00"), Report.Item("Revenue", Report.Duration, "CNY", "60"));
                var addin = new AddinWithPanes();
                addin.Connect(current.App);
                Assert.Null(addin.ConnectionError);
                XbrlUtilities.SetTaxonomyDirectory(Path.Combine(folder, "Caches"));

                var source = (XbrlInstance)typeof(CompareDocFunc).GetMethod("ExportTargetXbrl", Private).Invoke(null, new object[] { chosen, Report.Code });
                var mappings = new System.Collections.Generic.List<CCFactMapping>();
                var diffs = XbrlComparer.Compare(XbrlUtils.ExportXbrlInstance(current.Doc, true, mappings), source);
                typeof(CompareDocFunc).GetMethod("ShowDiffs", Private).Invoke(null, new object[] { diffs, current.Doc, mappings });

                var changed = Assert.Single(addin.Pane<ComparePane>(current.Doc).Diffs.ItemDiffs);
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
                Assert.Single(ribbon.Invalidated);
                Assert.Null(ribbon.ActiveTabId);
                app.Documents.Open(file);
                Assert.Equal(2, ribbon.Invalidated.Count);
                Assert.Equal("DorvaVel", ribbon.ActiveTabId);
                var entry = app.COMAddIns.Single(a => a.ProgId == "DorvaVel360.AddIn.x64");
                ((IRefreshRibbon)entry.Object).Refresh();
                Assert.Equal(3, ribbon.Invalidated.Count);

                // unloaded, it no longer follows the documents
                addin.Disconnect();
                Assert.False(entry.Connect);
                app.Documents.Add();
                Assert.Equal(3, ribbon.Invalidated.Count);
            });
        }

        static string WriteInstance(string folder, string name, string facts)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, "<xbrli:xbrl xmlns:xbrli='http://www.xbrl.org/2003/instance' xmlns:link='http://www.xbrl.org/2003/linkbase' "
                + "xmlns:xlink='http://www.w3.org/1999/xlink' xmlns:iso4217='http://www.xbrl.org/2003/iso4217' xmlns:t='http://example.com/xbrl/test'>"
                + "<link:schemaRef xlink:type='simple' xlink:href='http://example.com/xbrl/test.xsd'/>"
                + Context("CurrentYearInstant", "<xbrli:instant>2020-12-31</xbrli:instant>")
                + Context("CurrentYearDuration", "<xbrli:startDate>2020-01-01</xbrli:startDate><xbrli:endDate>2020-12-31</xbrli:endDate>")
                + "<xbrli:unit id='CNY'><xbrli:measure>iso4217:CNY</xbrli:measure></xbrli:unit>" + facts + "</xbrli:xbrl>");
            return path;
        }

        static string Context(string id, string period) =>
            "<xbrli:context id='" + id + "'><xbrli:entity><xbrli:identifier scheme='http://www.sse.com.cn'>600000</xbrli:identifier></xbrli:entity>"
            + "<xbrli:period>" + period + "</xbrli:period></xbrli:context>";

        /// <summary>The cells of the workbook's first sheet by reference.</summary>
        internal static System.Collections.Generic.Dictionary<string, Cell> Cells(string xlsx)
        {
            using (var doc = SpreadsheetDocument.Open(xlsx, false))
                return doc.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Cell>().ToDictionary(c => c.CellReference.Value, c => (Cell)c.CloneNode(true));
        }
    }
}
