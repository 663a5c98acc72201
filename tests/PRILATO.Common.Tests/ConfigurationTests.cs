using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PRILATO.Common.Tests
{
    public class ConfigurationTests
    {
        private const string ConfigXml = @"<Configuration>
  <TaxonomyVersion value='2017-12-31' GB0101='2018-06-30' GB0301='2019-06-30'/>
  <BuildBy>CI</BuildBy>
  <Tample value='3.1'/>
  <Temp>
    <Report Name='临时||公告' Code='T1' WordTemplateFileName='Temp.dotx' IsXBRL='False' Visible='false'/>
  </Temp>
  <Regular>
    <Report Name='年度报告' Code='GB0101' WordTemplateFileName='Annual.dotx' IsXBRL='True' SchemaRef='gb0101' Publisher='P' PublishDate='2016-12-31'>
      <Conditions>
        <Condition Name='c1' Order='2' Label='L' Element='El' Parent='c0'><Items><Item Value='1' EleValue='v1'/><Item Value='2' EleValue='v2'/></Items></Condition>
      </Conditions>
      <DocumentParts><Part Label='Assets' Index='1'><Links><Link Role='r1'/><Link Role='r2'/></Links></Part></DocumentParts>
    </Report>
    <Report Name='年度报告' Code='gb0101' WordTemplateFileName='Annual2.dotx' IsXBRL='True' SchemaRef='gb0301'/>
  </Regular>
  <Summaries>
    <Report Name='摘要' Code='S1' SummaryTemplateFileName='Summary.dotx' IsXBRL='False' Visible='maybe'/>
  </Summaries>
</Configuration>";

        [Fact]
        public void ReportConfiguration_IsReadFromConfigXml()
        {
            Sandbox.Run(folder =>
            {
                Assert.Equal(new[] { "2017-12-31", "2018-06-30", "2019-06-30", "3.1", "CI" },
                    new[] { Configuration.GetTaxonomyVersion(), Configuration.GetGB0101TaxonomyVersion(), Configuration.GetGB0301TaxonomyVersion(), Configuration.GetTemplateVersion(), Configuration.BuildBy });

                // Visible 'false' reads as False, while a missing value and 'maybe' both read as
                // True.
                Assert.Equal(new[] { "T1:Temp:False", "GB0101:Regular:True", "gb0101:Regular:True", "S1:Summary:True" },
                    Configuration.AllReportConfigs.Select(c => c.Code + ":" + c.Type + ":" + c.Visible));
                Assert.Equal(2, Configuration.GetAllRegularReportConfigs().Count);
                Assert.Equal("T1", Configuration.GetAllTempReportConfigs().Single().Code);

                // Lookup by code ignores case, so "t1" finds T1.
                ReportConfig temp = Configuration.GetReportConfigByCode("t1");
                Assert.Equal("临时公告", temp.Name);
                Assert.Equal("临时" + Environment.NewLine + "公告", temp.FormatName);

                // Two reports share a code that differs only in case. The second argument picks
                // one by SchemaRef: gb0101 gives Annual.dotx and gb0301 gives Annual2.dotx.
                ReportConfig annual = Configuration.GetConfig("GB0101", "gb0101");
                Assert.Equal("Annual.dotx", annual.WordTemplateFileName);
                Assert.Equal("Annual2.dotx", Configuration.GetConfig("GB0101", "gb0301").WordTemplateFileName);
                // A null second argument still finds S1, while an unmatched SchemaRef gives no
                // config.
                Assert.Equal("Summary.dotx", Configuration.GetConfig("S1", null).SummaryTemplateFileName);
                Assert.Empty(Configuration.GetConfigs("S1", "other"));

                Condition condition = annual.Conditions.Single();
                // Order is read as a float, so '2' becomes 2f.
                Assert.Equal(new object[] { "c1", 2f, "L", "El", "c0" }, new object[] { condition.Name, condition.Order, condition.Label, condition.Element, condition.Parent });
                Assert.Equal(new[] { "1:v1", "2:v2" }, condition.Items.Select(i => i.Value + ":" + i.EleValue));
                Part part = annual.Parts.Single();
                Assert.Equal(new object[] { "Assets", 1, "r1,r2" }, new object[] { part.Label, part.Index, string.Join(",", part.Links.Select(l => l.Role)) });

                // The ext folder is the template file name without its extension, under
                // InfoBaseDir in the program folder.
                Assert.Equal(Path.Combine(folder, "InfoBaseDir", "Annual"), annual.GetExtDir());
            }, folder => File.WriteAllText(Path.Combine(folder, "config.xml"), ConfigXml));
        }
    }
}
