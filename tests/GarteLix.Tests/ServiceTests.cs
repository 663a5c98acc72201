using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using GarteLix.Modules.Tool;
using GarteLix.MSG;
using IxlaLix.ReportSystem.Common;
using Xunit;

namespace GarteLix.Tests
{
    /// <summary>Jobs 9, 10 and 11: Market Value Express and payment, the PDF tool, ads and notices.</summary>
    public class ServiceTests : IDisposable
    {
        private readonly LocalServer server = new LocalServer();

        public void Dispose() => server.Dispose();

        [Fact]
        public void MarketValueExpress_StaysUnboughtAfterAnOrder_UntilTheServiceIsPaid()
        {
            // The product list has to be in the server root before the client asks for it. A fresh
            // Id on every run keeps one test's order from matching another's product.
            File.WriteAllText(Path.Combine(server.Root, "products.json"),
                "[{\"Id\":\"" + Guid.NewGuid() + "\",\"Name\":\"市值直通车\",\"Category\":\"MarketValueExpress\",\"Available\":true,\"Price\":100}]");
            Sandbox.Run((folder, root) =>
            {
                AccountTests.Register(root);
                // The view model reads the signed-in user from GlobalContext, so it must be set
                // before Update.
                GlobalContext.Instance.UserInfo = new IxlaLix.ReportSystem.Common.UserInfo { UserName = "user@example.com" };
                IDataService ds = DataServiceLocator.GetDataService();

                Product product = Call.Await<List<Product>>(cb => ds.GetAllProducts(cb)).Single(p => p.Category == ProductCategory.MarketValueExpress);
                string orderId = Call.Await<string>(cb => ds.GenerateNewOrder(product.Id, PayWay.WXPay, "user@example.com", (id, url, e) => cb(id, e)));
                Assert.False(string.IsNullOrEmpty(orderId));
                // Placing an order alone leaves the user's VIP type unchanged.
                Assert.Equal(VipType.NotVip, Call.Await<UserServiceInfo>(cb => ds.GetUserServices("user@example.com", cb)).VipType);

                var mve = MarketValueExpressViewModel.GetInstance();
                mve.Update();
                // The wait gives Update's answer time to come in, so Bought being false means
                // unbought, not just an answer still on its way.
                Thread.Sleep(2000);
                Assert.False(mve.Bought);

                // what a completed payment would record (test-only route of the local server)
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // This route records the service the way a finished payment would. Here it
                    // gives the basic Market Value Express service.
                    client.UploadString("http://" + AppConfig.ServerUrls[0] + "/test/setUserService",
                        "{\"UserName\":\"user@example.com\",\"Services\":[{\"ServiceId\":\"" + GlobalConsts.SERVICEID_市值直通车基础套餐 + "\"}]}");
                }
                mve.Update();
                // Polls for at most 50 × 100 ms = 5 s.
                for (int i = 0; i < 50 && !mve.Bought; i++)
                    Thread.Sleep(100);
                Assert.True(mve.Bought);
            }, server);
        }

        [Fact]
        public void PdfToExcel_StopsAtTheLicenceGate_WhileItsRowParsingWorksOnText()
        {
            Sandbox.Run((folder, root) =>
            {
                // Init must run before any parser is built.
                ShareHolderParser.Init();
                using (var parser = new ShareHolderParser(Path.Combine(folder, "any.pdf")))
                {
                    // Without a valid licence StartParse throws with the licence error code. The
                    // row parsing is therefore reached through reflection below.
                    var refused = Assert.Throws<Exception>(() => parser.StartParse());
                    Assert.Equal("pdf读取错误，错误码e_ErrInvalidLicense", refused.Message);

                    // FormatLine is a private instance method taking (string row, int rowNumber),
                    // so renaming it or changing its parameters breaks this test.
                    MethodInfo formatLine = typeof(ShareHolderParser).GetMethod("FormatLine", BindingFlags.Instance | BindingFlags.NonPublic);
                    // a complete row of ten columns becomes one CSV line
                    string row = "600000 2020-001 浦发银行 PFYH 张三 2020年1月 10.5% 1000 高管 3人";
                    Assert.Equal(",600000,2020-001,浦发银行,PFYH,张三,2020年1月,10.5%,1000,高管,3人,", formatLine.Invoke(parser, new object[] { row, 1 }));
                    // a row of nine columns whose last holds digits gets "--" before it
                    string short9 = "600000 2020-001 浦发银行 PFYH 张三 2020年1月 10.5% 1000 3人";
                    Assert.Equal(",600000,2020-001,浦发银行,PFYH,张三,2020年1月,10.5%,1000,--,3人,", formatLine.Invoke(parser, new object[] { short9, 2 }));
                    // The repaired row adds nothing to ErrorResult, which still holds only its
                    // heading.
                    Assert.Equal("页码 -> 错误", parser.ErrorResult);
                    // a row that cannot be repaired is kept as it is and reported by its number
                    formatLine.Invoke(parser, new object[] { "甲 乙 丙", 23 });
                    // The failed row's number 23 is appended after the heading, followed by
                    // "行解析错误" and CRLF.
                    Assert.Equal("页码 -> 错误23行解析错误\r\n", parser.ErrorResult);
                }
            });
        }

        [Fact]
        public void AdsAndReportNotices_ComeFromTheAccountService_AndTheAgreementShips()
        {
            // Only notice 5 belongs to 600000, so notice 6 must be filtered out by symbol code.
            File.WriteAllText(Path.Combine(server.Root, "notices.json"),
                "[{\"Id\":5,\"SymbolCode\":\"600000\",\"Title\":\"年度报告\"},{\"Id\":6,\"SymbolCode\":\"000001\",\"Title\":\"其他\"}]");
            Sandbox.Run((folder, root) =>
            {
                IDataService ds = DataServiceLocator.GetDataService();
                // With no ads set up on the server, the answer is an empty list and not an error.
                Assert.Empty(Call.Await<List<AD>>(cb => ds.QueryADs(cb)));
                // An unknown content key fails with an exception instead of returning empty bytes.
                Assert.Throws<Exception>(() => Call.Await<byte[]>(cb => ds.GetContent("nomd5", cb)));

                // Each notice comes back as "Title,Id". The second value is the highest Id
                // returned, here 5.
                var notices = Call.Await<Tuple<List<string>, long>>(cb => ds.QueryReportNotice("600000", 0, (list, last, e) => cb(Tuple.Create(list, last), e)));
                Assert.Equal(new[] { "年度报告,5" }, notices.Item1);
                Assert.Equal(5, notices.Item2);
                // Asking from 5 returns only notices with a higher Id, so none are left.
                Assert.Empty(Call.Await<List<string>>(cb => ds.QueryReportNotice("600000", 5, (list, last, e) => cb(list, e))));

                Assert.True(File.Exists(Path.Combine(folder, "licenseagreement.rtf")));
            }, server);
        }
    }
}
