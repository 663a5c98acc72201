using System;
using System.IO;
using System.Linq;
using IxlaLix.ReportSystem.Common;
using Xunit;

namespace GarteLix.Tests
{
    /// <summary>Jobs 3 and 4: the report templates offered, and the report history.</summary>
    public class ReportTests
    {
        [Fact]
        public void TemplateLists_ShowTheConfiguredReports_AndFilterByPinyinInitials()
        {
            Sandbox.Run((folder, root) =>
            {
                // Only T0001 is configured as a temporary report here, and it is not an XBRL one.
                var temp = TempReportTemplateListPageViewModel.GetInstance();
                Assert.Equal(new[] { "T0001" }, temp.NonXbrlReports.Select(r => r.ReportConfig.Code));
                Assert.Empty(temp.XbrlReports);

                // the regular list offers the annual and semi-annual reports only
                var regular = RegularReportTemplateListPageViewModel.GetInstance();
                Assert.Equal(new[] { "00000000" }, regular.AnnualReports.Select(r => r.ReportConfig.Code));
                Assert.Equal(new[] { "10000000" }, regular.SemiAnnualReports.Select(r => r.ReportConfig.Code));
                // The lower-case filter still matches, though the initials come out upper-case
                // ("半年度报告" gives "BNDBG" below).
                regular.Filter = "bnd";   // 半年度
                Assert.Empty(regular.AnnualReports);
                Assert.Single(regular.SemiAnnualReports);
                Assert.Equal("BNDBG", EcanConvertToCh.convertCh("半年度报告"));

                // the template the creation hands to Word is there
                var annual = Configuration.GetReportConfigByCode("00000000");
                // The template has to sit under CachedResource in the program folder, or creating
                // the report has nothing to open.
                Assert.True(File.Exists(Path.Combine(folder, "CachedResource", annual.WordTemplateFileName)));
                Assert.Equal(new[] { "已审计", "未审计" }, annual.Conditions.First().Items.Select(i => i.EleValue));
            });
        }

        [Fact]
        public void ReportHistory_ListsRecordsWithTheirReport_KeepsBackups_AndDeletes()
        {
            Sandbox.Run((folder, root) =>
            {
                var repository = new FileInfoRepository();
                string doc = Path.Combine(folder, "600000_年度报告.docx");
                File.WriteAllText(doc, "v1");
                var info = new XBRLInfo { ReportCode = "00000000", WordTemplateName = "Annual.dotx", SymbolCode = "600000", SymbolName = "浦发银行", ReportYear = 2020 };
                // Add reports success as true.
                Assert.True(repository.Add(new FileHistory { FileFullPath = doc, XbrlInfo = info, LastAccessTime = DateTime.Now }));

                // ReportType comes from the configured name of report code 00000000, and Year from
                // ReportYear.
                var record = new FileHistoryModel(repository.Get().Single());
                Assert.Equal("年度报告", record.ReportType);
                Assert.True(record.IsXbrl);
                Assert.Equal(2020, record.Year);
                // The history keeps its own copy of the file's bytes under ContentId, which is the
                // backup the test name refers to.
                Assert.Equal("v1", System.Text.Encoding.UTF8.GetString(repository.GetFileContent(record.FileInfo.ContentId)));

                // Records are deleted by file name, not by full path.
                repository.Delete(record.FileName);
                Assert.Empty(repository.Get());
            });
        }
    }
}
