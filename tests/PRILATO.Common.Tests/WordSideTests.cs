using System.Collections.Generic;
using System.Linq;
using System.Xml;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using Xunit;

namespace PRILATO.Common.Tests
{
    /// <summary>
    /// The Word-side helpers on a document of the Word stand-in (in memory, no window shown).
    /// </summary>
    public class WordSideTests
    {
        [Fact]
        public void DocumentData_IsKeptInTheWordDocument()
        {
            var app = new Application();
            try
            {
                Document doc = app.Documents.Add();
                doc.Content.Text = "Assets 300";
                // "Assets " is seven characters, so offsets 7 to 10 cover exactly "300".
                ContentControl cc = doc.ContentControls.Add(WdContentControlType.wdContentControlRichText, doc.Range(7, 10));
                cc.Tag = "item.Assets";

                // Custom XML parts: one part per namespace, its text kept as given.
                CustomXmlHelper.SaveToDoc(doc, "urn:test", "first <text>");
                // Saving again under the same namespace replaces the part rather than adding one,
                // which the count of one below checks.
                CustomXmlHelper.SaveToDoc(doc, "urn:test", "second <text>");
                Assert.Equal("second <text>", CustomXmlHelper.LoadFromDoc(doc, "urn:test"));
                Assert.Equal(1, doc.CustomXMLParts.SelectByNamespace("urn:test").Count);
                // A namespace with no part gives null, not an empty string.
                Assert.Null(CustomXmlHelper.LoadFromDoc(doc, "urn:none"));

                // Custom document properties: set, overwritten, and an empty value deletes.
                CustomPropertyHelper.TrySetCustomPropertyValue(doc, "ReportCode", "GB0101");
                CustomPropertyHelper.TrySetCustomPropertyValue(doc, "ReportCode", "GB0301");
                Assert.Equal("GB0301", CustomPropertyHelper.TryGetCustomPropertyValue(doc, "ReportCode"));
                CustomPropertyHelper.TrySetCustomPropertyValue(doc, "ReportCode", null);
                Assert.Null(CustomPropertyHelper.TryGetCustomPropertyValue(doc, "ReportCode"));

                // Content control ids and tags read from the document's package.
                TagCache tags = TagCache.Get(doc);
                // Get hands back the same cache for the same document.
                Assert.Same(tags, TagCache.Get(doc));
                // Init runs after the content control is added and before TryGet, so the control's
                // id is among those read.
                tags.Init();
                string tag;
                Assert.True(tags.TryGet(cc.ID, out tag));
                Assert.Equal("item.Assets", tag);

                // Checkbox states, report description and display settings stored in the document.
                CheckBoxStatus status = CheckBoxStatus.GetFromDoc(doc);
                Assert.Empty(status.CheckBoxs);
                status.CheckBoxs.Add(new CheckBoxStatus.CheckBoxInfo { CCId = "101", GroupName = "g", IsChecked = true });
                status.SaveToWord(doc);
                Assert.Equal("101:g:True", string.Join(";", CheckBoxStatus.GetFromDoc(doc, true).CheckBoxs.Select(c => c.CCId + ":" + c.GroupName + ":" + c.IsChecked)));

                new XbrlInfo { ReportCode = "GB0101", ReportType = ReportType.Regular, ReportYear = 2023, ZhengQuanDaiMa = "600000" }.SaveToWord(doc);
                XbrlInfo info = XbrlInfo.TryGet(doc);
                Assert.Equal(new object[] { "GB0101", ReportType.Regular, 2023, "600000" }, new object[] { info.ReportCode, info.ReportType, info.ReportYear, info.ZhengQuanDaiMa });

                CustomFormatSettings.WriteToDoc(doc, new CustomFormatSettings
                {
                    Settings = new List<CustomFormatSettings.CustomFormatItem>
                    {
                        new CustomFormatSettings.CustomFormatItem { Concept = new XmlQualifiedName("Assets", "http://example.com/xbrl/test"), Decimals = 2, Unit = ItemUnit.万元 }
                    }
                });
                var setting = CustomFormatSettings.ReadFromDoc(doc).Settings.Single();
                // Format was never set, so it reads back as null while decimals and unit keep
                // their values.
                Assert.Equal(new object[] { new XmlQualifiedName("Assets", "http://example.com/xbrl/test"), 2, null, ItemUnit.万元 }, new object[] { setting.Concept, setting.Decimals, setting.Format, setting.Unit });
            }
            finally
            {
                // Quit sits in finally so the application is closed even when an assertion throws.
                app.Quit();
            }
        }

        [Fact]
        public void DocumentOutline_SkipsAHeadingHoldingOnlySpaces()
        {
            var app = new Application();
            try
            {
                Document doc = app.Documents.Add();
                // Each "\r" ends a paragraph: three paragraphs, the second holding only three
                // spaces.
                doc.Content.Text = "Overview\r   \rBody text";
                doc.Paragraphs[1].Format.OutlineLevel = WdOutlineLevel.wdOutlineLevel1;
                // Both the first and the blank paragraph get level 1, so only the blank one's text
                // keeps it out of the outline.
                doc.Paragraphs[2].Format.OutlineLevel = WdOutlineLevel.wdOutlineLevel1;

                var headers = DocumentMap.GetHeaders(doc, 1);

                // Heading text ends with its paragraph mark, hence the TrimEnd before comparing.
                Assert.Equal(new[] { "Overview" }, headers.Select(h => h.Text.TrimEnd('\r')).ToArray());
            }
            finally
            {
                app.Quit();
            }
        }
    }
}
