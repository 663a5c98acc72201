using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using IxlaLix.ReportSystem.WordAddinCommon.Tests;
using NetOffice.WordApi;
using XBRLKernel;
using Xunit;

namespace ZalleLor.Tests
{
    /// <summary>The rules and error paths the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void Contact_RefusesAWrongPassword_AndAnIncompleteBindingIsNone()
        {
            using (var server = new LocalServer())
                Sandbox.Run((folder, root) =>
                {
                    // A refused login yields null rather than an exception.
                    Assert.Null(ConnectFunc.ContactWithServer(new DorvaVelUserInfo { duuid = LocalServer.User, dupwd = "wrong", brokerId = "1" }));

                    // With nothing stored yet, there is no binding.
                    Assert.Null(ConnectFunc.TryGetUserInfoFromLocalDB());
                    // The login name and password are stored, but no broker is.
                    OfficeInteropeLibrary.VariableTransport.SetValue("LoginName", LocalServer.User);
                    OfficeInteropeLibrary.VariableTransport.SetValue("LoginPwd", LocalServer.Password);
                    // without the broker the account was bound to, there is no binding to send with
                    Assert.Null(ConnectFunc.TryGetUserInfoFromLocalDB());
                }, server);
        }

        [Fact]
        public void Send_ACommitWithAStaleToken_IsRefusedWithTheServersMessage()
        {
            using (var server = new LocalServer())
                Sandbox.Run((folder, root) =>
                {
                    var user = ConnectFunc.ContactWithServer(new DorvaVelUserInfo { duuid = LocalServer.User, dupwd = LocalServer.Password, brokerId = "1" });
                    // Contacting again issues a new token, leaving the first user's token stale.
                    ConnectFunc.ContactWithServer(new DorvaVelUserInfo { duuid = LocalServer.User, dupwd = LocalServer.Password, brokerId = "1" });
                    string zip = Path.Combine(folder, "report.docx.zip");
                    File.WriteAllText(zip, "zip");

                    // The first, stale token is sent with the file.
                    var answer = ConnectFunc.SendFileToServer(user, new UpdateFile { duuId = user.duuid, token = user.token, fileName = "report.docx.zip" }, zip, out string error);

                    Assert.Equal("false", answer.success);
                    // The error carries the server's own message unchanged.
                    Assert.Equal("登录已失效，请重新登录", error);
                }, server);
        }

        [Fact]
        public void FinancialIndicators_UpdateAnExistingWorkbook_AndRefuseOneWithoutTheIndicatorSheet()
        {
            Sandbox.Run((folder, root) =>
            {
                XbrlUtilities.SetTaxonomyDirectory(Path.Combine(folder, "Caches"));
                string instance = Path.Combine(folder, "this.xml");
                // The sample instance's "I2020" context references are renamed to "Year1231term2"
                // before it is loaded.
                File.WriteAllText(instance, File.ReadAllText(Path.Combine(folder, "Data", "instance.xml")).Replace("\"I2020\"", "\"Year1231term2\""));
                var thisYear = new XbrlInstance(instance);

                // the user's earlier workbook (the template, filled in and kept): its cells are updated in place
                string earlier = Path.Combine(folder, "earlier.xlsx");
                // A copy is used so the template in the program folder stays untouched.
                File.Copy(Path.Combine(folder, "jrzbbig", "业务及财务指标表.xlsx"), earlier);
                // Given an existing workbook, the calculator returns that same path and updates
                // its cells in place.
                Assert.Equal(earlier, new FinancialIndicatorCalculator("GB0101", 2020, thisYear, earlier).Calculate());
                var cells = JobTests.Cells(earlier);
                Assert.Equal("300.00", cells["B2"].CellValue.Text);
                // With the sample data this is 100.00/300.00, rounded to 4 places.
                Assert.Equal("ROUND(100.00/300.00,4)", cells["B6"].CellFormula.Text);

                // a cooperative's workbook has none of the indicator table's sheets
                string cooperative = new FinancialIndicatorCalculator("合作社", 2020, thisYear).Calculate();
                // Without the indicator table, the workbook is named after the report code.
                Assert.Equal("合作社.xlsx", Path.GetFileName(cooperative));
                // A workbook lacking the indicator sheet is refused, and the message names the
                // missing sheet.
                var error = Assert.ThrowsAny<System.Exception>(() => new FinancialIndicatorCalculator("GB0101", 2020, thisYear, cooperative).Calculate());
                Assert.Contains("业务及财务指标表", error.Message);
            });
        }

        [Fact]
        public void Ribbon_NamesOnlyCallbacksTheAddinHas()
        {
            Sandbox.Run((folder, root) =>
            {
                var ribbon = XDocument.Parse(new ZalleLor_x64.Addin().GetCustomUI("Microsoft.Word.Document"));
                // Only these attributes name callbacks. Distinct is applied because several
                // controls share one callback.
                var callbacks = ribbon.Descendants().SelectMany(e => e.Attributes())
                    .Where(a => new[] { "onLoad", "onAction", "getImage", "getEnabled", "getPressed" }.Contains(a.Name.LocalName))
                    .Select(a => a.Value).Distinct().ToList();
                // The count pins the ribbon XML: adding or removing a callback name changes it.
                Assert.Equal(12, callbacks.Count);
                foreach (var name in callbacks)
                    Assert.True(typeof(ZalleLor_x64.Addin).GetMethod(name) != null, name);
            });
        }

        [Fact]
        public void RibbonButtons_AreEnabledForReportsOnly()
        {
            Sandbox.Run((folder, root) =>
            {
                Report.PrepareProgramFolder(folder);
                var report = Report.Create(Report.Item("Assets", Report.Instant, "CNY", "300"));
                var addin = new ZalleLor_x64.Addin();
                addin.Connect(report.App);
                Assert.Null(addin.ConnectionError);

                foreach (var id in new[] { "Btn_AddComment", "Btn_ShowComments", "Btn_Compare" })
                    Assert.True((bool)addin.InvokeRibbonCallback("GetTabButtonEnable", id), id);
                // Rule checking stays disabled even on a report.
                Assert.False((bool)addin.InvokeRibbonCallback("GetTabButtonEnable", "Btn_RuleCheck"));

                // The new blank document becomes the active one, so the report buttons turn off.
                report.App.Documents.Add();
                Assert.False((bool)addin.InvokeRibbonCallback("GetTabButtonEnable", "Btn_AddComment"));
            });
        }
    }
}
