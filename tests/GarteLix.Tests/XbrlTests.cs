using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using IxlaLix.ReportSystem.WordAddinCommon;
using XBRLKernel;
using Xunit;

namespace GarteLix.Tests
{
    /// <summary>Job 5: comparing two years' XBRL instances, and a PDF's embedded XBRL with a file.</summary>
    public class XbrlTests
    {
        /// <summary>Writes the test instance as {symbol}_ZCFZB_{year}.xbrl, dated in that year, with Assets set.</summary>
        internal static string Instance(string folder, int year, string assets)
        {
            string text = File.ReadAllText(Path.Combine(folder, "Data", "instance.xml"))
                .Replace("2020-", year + "-")
                .Replace(">300.00</t:Assets>", ">" + assets + "</t:Assets>");
            string path = Path.Combine(folder, "600000_ZCFZB_" + year + ".xbrl");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void CompareXbrl_ReadsBothYears_AndTheirFactsDifferWhereAValueChanged()
        {
            Sandbox.Run((folder, root) =>
            {
                var lastYear = new CompareXbrlWindowViewModel.XbrlInfo(Instance(folder, 2019, "280.00"));
                var thisYear = new CompareXbrlWindowViewModel.XbrlInfo(Instance(folder, 2020, "300.00"));
                // what Compare checks before comparing: same symbol, one year apart, an audit statement
                Assert.Equal(lastYear.SymbolCode, thisYear.SymbolCode);
                Assert.Equal(1, thisYear.ReportYear - lastYear.ReportYear);
                Assert.Equal(Constants.AuditBalanceSheetReportCode, thisYear.Config.Code);

                thisYear.CalItemsDic();
                lastYear.CalItemsDic();
                var changed = thisYear.ItemsDic.Where(p => lastYear.ItemsDic.ContainsKey(p.Key) && lastYear.ItemsDic[p.Key].Value != p.Value.Value)
                    .Select(p => p.Key).ToList();
                Assert.Equal(new[] { "AssetsI2020" }, changed);

                // a file not named symbol_report_... is refused before it is read
                var bad = Assert.Throws<Exception>(() => new CompareXbrlWindowViewModel.XbrlInfo(Path.Combine(folder, "Data", "instance.xml")));
                Assert.StartsWith("不是有效的 XBRL 实例，因为文件名不符合命名标准", bad.Message);
            });
        }

        [Fact]
        public void ComparePdf_ReadsTheInstanceWithTheReportCodeItCarries()
        {
            Sandbox.Run((folder, root) =>
            {
                string xbrl = Instance(folder, 2020, "300.00");
                // the PDF's embedded instance is written to a file without the naming convention,
                // and read with the code stored beside it
                string extracted = Path.Combine(folder, "extracted.tmp");
                File.Copy(xbrl, extracted);
                var fromPdf = new ComparePdfWindowViewModel.XbrlInfo(extracted, "ZCFZB");
                var fromFile = new ComparePdfWindowViewModel.XbrlInfo(xbrl, "ZCFZB");
                Assert.Equal("ZCFZB", fromPdf.Config.Code);
                Assert.Equal(fromFile.FileContent, fromPdf.FileContent);
                Assert.Equal(2020, fromPdf.ReportYear);
            });
        }

        /// <summary>Job 6: the XBRL page's version gate, then the checks it runs on the instance.</summary>
        [Fact]
        public void ValidateXbrl_AsksForATemplateVersion_ThenFindsTheWrongSum()
        {
            Sandbox.Run((folder, root) =>
            {
                string xbrl = Instance(folder, 2020, "999.00");
                Assert.Equal(VersionValidationResult.Newest, XbrlValidationFunc.CheckVersion(xbrl, true));
                Assert.Equal(VersionValidationResult.NeedSetVersion, XbrlValidationFunc.CheckVersion(xbrl, false));
                XbrlValidationFunc.SetVersion(xbrl);
                Assert.Equal(VersionValidationResult.Newest, XbrlValidationFunc.CheckVersion(xbrl, false));
                File.WriteAllText(xbrl, File.ReadAllText(xbrl).Replace("template version: 1.0", "template version: 0.9"));
                Assert.Equal(VersionValidationResult.LowVersion, XbrlValidationFunc.CheckVersion(xbrl, false));
                string broken = Path.Combine(folder, "broken.xbrl");
                File.WriteAllText(broken, "<xbrl");
                Assert.Equal(VersionValidationResult.Invalid, XbrlValidationFunc.CheckVersion(broken, true));

                var instance = new XbrlInstance(xbrl);
                Assert.NotEmpty(instance.VerifyWithCalculationLinkbase());
                Assert.Empty(instance.VerifyContextLegal());
                // The page takes the statements of the current form (616-A-1, 616-A-2) as newest: their reports are configured.
                foreach (string type in new[] { "ZCFZB", "616-A-1", "616-A-2" })
                    Assert.NotNull(IxlaLix.ReportSystem.Common.Configuration.GetConfig(type, instance.Taxonomy.RootSchemas.First().Location.Location));
            });
        }
    }
}
