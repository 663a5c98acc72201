using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NetOffice.WordApi;
using XBRLKernel;
using Xunit;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    /// <summary>The rules the export, import, paste and display jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>Context ids: template placeholders to dates on export, dates back to placeholders on import.</summary>
        [Fact]
        public void ContextIds_TurnIntoDatesAndBackIntoPlaceholders()
        {
            // Year(-1) is the report year minus one, so with 2020, Year(-1)0101 gives 20190101. A
            // term1 id has both a start and an end date.
            Assert.True(ContextHelper.TryGetRealContextId("Year(-1)0101_Year(-1)1231term1", 2020, out var start, out var end, out var id));
            Assert.Equal("20190101_20191231term1", id);
            Assert.Equal(new DateTime(2019, 1, 1), start);
            Assert.Equal(new DateTime(2019, 12, 31), end);

            // A term2 id has a single date and is an instant, so start and end are the same.
            Assert.True(ContextHelper.TryGetRealContextId("Year0630term2", 2020, out start, out end, out id));
            Assert.Equal("20200630term2", id);
            Assert.Equal(start, end);

            // An id without placeholders returns false and comes back unchanged.
            Assert.False(ContextHelper.TryGetRealContextId("c1", 2020, out start, out end, out id));
            Assert.Equal("c1", id);

            // Going the other way, a half-year report turns 2019 under report year 2020 into
            // Year(-1) and 2021 into Year(+1).
            Assert.Equal("Year(-1)0101_Year(-1)1231term1", ContextHelper.GetContextPlaceholder("20190101_20191231term1", 2020, Constants.HalfYearReport));
            Assert.Equal("Year(+1)0630term2", ContextHelper.GetContextPlaceholder("20210630term2", 2020, Constants.HalfYearReport));
            // A date in the report year itself gives plain Year with no offset.
            Assert.Equal("Year1231term2", ContextHelper.GetContextPlaceholder("20201231term2", 2020, Constants.Q1QuarterReport));
            // Other report kinds keep the ids they were exported with.
            Assert.Equal("20201231term2", ContextHelper.GetContextPlaceholder("20201231term2", 2020, "GB0101"));
        }

        /// <summary>Typed values are stored in the form their element's type asks for.</summary>
        [Fact]
        public void FormateValue_FormatsByTheElementsType()
        {
            Sandbox.Run(folder =>
            {
                XbrlUtilities.SetTaxonomyDirectory(Path.Combine(folder, "Caches"));
                var taxonomy = XbrlTaxonomy.GetXbrlTaxonomy("http://example.com/xbrl/test.xsd");

                // Separators are dropped. Without a format the result has two places, even though
                // 4 is passed. The format string below gives four places.
                Assert.Equal("1234.50", InputValidationAndOptionalParaUpdateFunc.FormateValue("Assets", "1,234.5", taxonomy, 4));
                Assert.Equal("1234.5000", InputValidationAndOptionalParaUpdateFunc.FormateValue("Assets", "1,234.5", taxonomy, 4, "#,##0.0000"));
                // A percent is divided by 100: 12.345% becomes 0.12345, which is stored as 0.12.
                Assert.Equal("0.12", InputValidationAndOptionalParaUpdateFunc.FormateValue("Assets", "12.345%", taxonomy, 4));
                // With null passed, 0.256 is stored as 0.26.
                Assert.Equal("0.26", InputValidationAndOptionalParaUpdateFunc.FormateValue("EarningsPerShare", "0.256", taxonomy, null));
                // Marks for "no value" and unknown elements are kept as typed.
                Assert.Equal("—", InputValidationAndOptionalParaUpdateFunc.FormateValue("Assets", "—", taxonomy, 2));
                Assert.Equal("不适用", InputValidationAndOptionalParaUpdateFunc.FormateValue("Assets", "不适用", taxonomy, 2));
                Assert.Equal("x", InputValidationAndOptionalParaUpdateFunc.FormateValue("Liabilities", "x", taxonomy, 2));
                // Chinese numerals are not parsed and throw, rather than being kept as typed.
                Assert.Throws<FormatException>(() => InputValidationAndOptionalParaUpdateFunc.FormateValue("Assets", "一百", taxonomy, 2));
            });
        }

        /// <summary>Pasting a table reads the clipboard's HTML table into rows of cell texts.</summary>
        [Fact]
        public void PasteTable_ReadsTheRowsAndCellsOfTheCopiedTable()
        {
            var read = typeof(PasteTableFunc).GetMethod("TryGetCellValues", BindingFlags.NonPublic | BindingFlags.Static);
            var rows = (List<List<string>>)read.Invoke(null, new object[]
            {
                "Version:0.9\r\n<html><body><p>前言</p><table><thead><tr><th>项目</th><th>金额</th></tr></thead>" +
                "<tbody><tr><td>资产<br>合计</td><td><p>1,300.00</p></td></tr><tr><td colspan=\"2\">注：&amp;无</td></tr></tbody></table></body></html>"
            });

            // <br> and nested <p> are flattened into the cell text, and header cells count as a
            // row. &amp; is decoded, and a colspan cell gives one entry. Text outside the table is
            // dropped.
            Assert.Equal(new[] { "项目|金额", "资产合计|1,300.00", "注：&无" }, rows.Select(r => string.Join("|", r)));
            // Without a table the result is null, not an empty list.
            Assert.Null(read.Invoke(null, new object[] { "<p>no table</p>" }));
        }

        /// <summary>The rule, check box and deleted-comment parts an add-in keeps in a document read back as written.</summary>
        [Fact]
        public void DocumentParts_ReadBackAsWritten()
        {
            var doc = new Application().Documents.Add();

            var rule = new XbrlRule();
            rule.RulerOptions.Add(new RulerOption("11") { Visible = 0, Units = { new RulerUnit("12") } });
            rule.RulerOptions.Add(new RulerOption("13"));
            rule.RulerGroups.Add(new RulerGroup("21") { Visible = 0, Name = "合并" });
            rule.RulerLinks.Add(new RulerLink("31", "32"));
            rule.SaveToWord(doc);
            // The rule is saved twice. Each Single() below would fail if the second save added
            // another copy.
            rule.SaveToWord(doc);
            var read = new XbrlRule(doc);
            // Only the option and the group set to Visible = 0 are returned. "13", left at its
            // default, is not.
            Assert.Equal(new[] { "11", "21" }, ShowDeletedParaFunc.GetHiddenCCIds(read));
            Assert.Equal("12", read.RulerOptions[0].Units.Single().CC);
            Assert.Equal("合并", read.RulerGroups.Single().Name);
            Assert.Equal("32", read.RulerLinks.Single().ToCC);

            var status = CheckBoxStatus.GetFromDoc(doc, true);
            status.CheckBoxs.Add(new CheckBoxStatus.CheckBoxInfo { CCId = "41", GroupName = "g", IsChecked = true });
            status.SaveToWord(doc);
            var box = CheckBoxStatus.GetFromDoc(doc, true).CheckBoxs.Single();
            Assert.Equal(new object[] { "41", "g", true }, new object[] { box.CCId, box.GroupName, box.IsChecked });

            var views = new DeteleViewInfo();
            views.DeteleViews.Add(new DeteleViewInfo.DeteleView { Id = "a", Content = "第一条" });
            // Two views share the Id "a", and only the first one is read back.
            views.DeteleViews.Add(new DeteleViewInfo.DeteleView { Id = "a", Content = "重复" });
            DeteleViewInfo.SaveToDoc(doc, views);
            Assert.Equal("第一条", DeteleViewInfo.GetCommentInfo(doc).DeteleViews.Single().Content);
        }
    }
}
