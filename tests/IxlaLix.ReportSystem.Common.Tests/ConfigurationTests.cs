using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace IxlaLix.ReportSystem.Common.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// The two reports whose codes differ only in case are told apart by schemaRef.
        /// visible='maybe' tests a value that is neither true nor false.
        /// </summary>
        private const string ConfigXml = @"<config>
  <taxonomyVersions version='2017-12-31' gb0101version='2018-06-30'/>
  <buildBy>CI</buildBy>
  <templateVersions version='3.1'/>
  <tempReport name='临时\n公告' code='T1' word-template='Temp.docx' isXBRL='false' visible='false'/>
  <report name='年度报告' code='GB0101' word-template='Annual.docx' isXBRL='true' schemaRef='a.xsd' publisher='P' date='2018-01-01'>
    <conditions>
      <condition Name='c1' SortOrder='2' Key='Label' ElementName='El' ParentCondition='c0'>
        <ConditionItem ItemNo='1' EleValue='v1'/>
        <ConditionItem ItemNo='2' EleValue='v2'/>
      </condition>
    </conditions>
    <parts><part label='Assets' index='1'><Link role='r1'/><Link role='r2'/></part></parts>
  </report>
  <report name='年度报告' code='gb0101' word-template='Annual2.docx' isXBRL='true' schemaRef='b.xsd'/>
  <summaryReport name='摘要' code='S1' word-template='Summary.docx' isXBRL='false' visible='maybe'/>
</config>";

        [Fact]
        public void Configuration_ReadsTheReportConfigurationFile()
        {
            // The second delegate writes ConfigXml into the folder as the report configuration
            // file that the body reads.
            Sandbox.Run(folder =>
            {
                Assert.Equal("2017-12-31", Configuration.GetTaxonomyVersion());
                Assert.Equal("2018-06-30", Configuration.GetGB0101TaxonomyVersion());
                Assert.Equal("3.1", Configuration.GetTemplateVersion());
                Assert.Equal("CI", Configuration.BuildBy);

                // Configs keep the file's order, and both case variants of the code are kept.
                Assert.Equal(new[] { "T1", "GB0101", "gb0101", "S1" }, Configuration.AllReportConfigs.Select(c => c.Code));
                Assert.Equal(new[] { (int)ReportType.Temp, (int)ReportType.Regular, (int)ReportType.Regular, (int)ReportType.Summary }, Configuration.AllReportConfigs.Select(c => (int)c.Type));
                // Only 'false' hides a report. A missing attribute and 'maybe' both leave it
                // visible.
                Assert.Equal(new[] { false, true, true, true }, Configuration.AllReportConfigs.Select(c => c.Visible));
                Assert.Equal(2, Configuration.GetAllRegularReportConfigs().Count);

                // Lookup by code ignores case, so "t1" finds T1.
                ReportConfig temp = Configuration.GetReportConfigByCode("t1");
                // The attribute holds a literal backslash-n. Name drops it, while FormatName turns
                // it into Environment.NewLine.
                Assert.Equal("临时公告", temp.Name);
                Assert.Equal("临时" + Environment.NewLine + "公告", temp.FormatName);

                ReportConfig annual = Configuration.GetConfig("GB0101", "a.xsd");
                Assert.Equal("Annual.docx", annual.WordTemplateFileName);
                // The code matches without regard to case here too, so b.xsd picks the entry
                // written as gb0101.
                Assert.Equal("Annual2.docx", Configuration.GetConfig("GB0101", "b.xsd").WordTemplateFileName);
                // A null schemaRef still finds S1, which has none.
                Assert.Equal("Summary.docx", Configuration.GetConfig("S1", null).WordTemplateFileName);
                Assert.Null(Configuration.GetConfig("none", null));

                Condition condition = annual.Conditions.Single();
                // SortOrder '2' is read as the float 2f.
                Assert.Equal(new object[] { "c1", 2f, "Label", "El", "c0" }, new object[] { condition.Name, condition.Order, condition.Label, condition.Element, condition.Parent });
                Assert.Equal(new[] { "1:v1", "2:v2" }, condition.Items.Select(i => i.Value + ":" + i.EleValue));
                Part part = annual.Parts.Single();
                Assert.Equal("Assets", part.Label);
                Assert.Equal(1, part.Index);
                Assert.Equal(new[] { "r1", "r2" }, part.Links.Select(l => l.Role));

                // The ext dir is named after the Word template without its extension: Annual.docx
                // gives "Annual".
                Assert.Equal(Path.Combine(folder, Constant.ReportConfig, "Annual"), annual.GetExtDir());

                string file = Path.Combine(folder, "abc.txt");
                File.WriteAllText(file, "abc");
                // This is the standard MD5 of "abc" in lower-case hex. It holds only because
                // WriteAllText adds no byte-order mark.
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utilities.GetMD5HashFromFile(file));
            }, folder => File.WriteAllText(Path.Combine(folder, Constant.REPORT_INIT_CONFIG_FILE_NAME), ConfigXml));
        }

        [Fact]
        public void AppParas_AreHandedOnThroughTheProgramFolder()
        {
            Sandbox.Run(folder =>
            {
                // A fresh program folder holds no parameters.
                Assert.Null(ApplicationHelper.GetAppParas());
                ApplicationHelper.SetAppParas(new AppParas
                {
                    OpType = OperationType.ImportXbrl, SymbolCode = "600000", ReportCode = "GB0101",
                    ReportDate = new DateTime(2023, 12, 31), WordAppProcessIds = new List<int> { 11, 12 },
                    CombineProof = new List<bool> { true, false }
                });

                AppParas read = ApplicationHelper.GetAppParas();
                Assert.Equal(OperationType.ImportXbrl, read.OpType);
                Assert.Equal("600000", read.SymbolCode);
                Assert.Equal(new DateTime(2023, 12, 31), read.ReportDate);
                Assert.Equal(new[] { 11, 12 }, read.WordAppProcessIds);
                Assert.Equal(new[] { true, false }, read.CombineProof);
                // ProcessId is never set above, so SetAppParas fills it with the current process.
                Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().Id, read.ProcessId);

                // Both setting null and ClearAppParas leave nothing to read back.
                ApplicationHelper.SetAppParas(null);
                Assert.Null(ApplicationHelper.GetAppParas());
                ApplicationHelper.SetAppParas(new AppParas());
                ApplicationHelper.ClearAppParas();
                Assert.Null(ApplicationHelper.GetAppParas());
            });
        }
    }
}
