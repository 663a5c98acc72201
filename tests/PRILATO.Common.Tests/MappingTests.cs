using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PRILATO.Common.XbrlMapping;
using XBRLKernel;
using Xunit;
using Item = PRILATO.Common.XbrlMapping.Item;
using Tuple = PRILATO.Common.XbrlMapping.Tuple;

namespace PRILATO.Common.Tests
{
    public class MappingTests
    {
        private const string T = "http://example.com/xbrl/test";
        /// <summary>
        /// The Data folder beside the test binaries holds mapping.xml and the cached taxonomy.
        /// </summary>
        private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        static MappingTests()
        {
            // Schema addresses resolve into the local taxonomy cache Data/http/...
            XbrlUtilities.SetTaxonomyDirectory(Data);
        }

        private static Mapping Load()
        {
            Mapping mapping;
            Assert.True(Mapping.TryParseFile(Path.Combine(Data, "mapping.xml"), out mapping));
            return mapping;
        }

        private static Mapping Parse(string xml)
        {
            Mapping mapping;
            Assert.True(Mapping.TryParse(xml, out mapping));
            return mapping;
        }

        private static string Tree(IEnumerable<MappingElementBase> mappings)
        {
            // Ids with children are followed by the children in parentheses, for example
            // sec.Assets(item.Assets).
            return string.Join(",", mappings.Select(m => m.Id + (m.Children.Count > 0 ? "(" + Tree(m.Children) + ")" : "")));
        }

        [Fact]
        public void MappingFile_IsReadIntoTheMappingTreeAndGivesTheInstanceSkeleton()
        {
            Mapping mapping = Load();

            // Only section, tuple, placeholder and custom context are at the top level. Items sit
            // under their parents.
            Assert.Equal("sec.Assets(item.Assets),tup.Shareholder(item.ShareholderName),ph.Year,ctx.Custom", Tree(mapping.HierarchicalMappings));
            Assert.Equal(new[] { "3", "TEST" }, new[] { mapping.Version, mapping.Key });

            var assets = (Item)mapping.GetMappingById("item.Assets");
            Assert.Equal(new XmlQualifiedName("Assets", T), assets.Concept);
            // ItemUnit is read as 万元, and Format stays null when none is given.
            Assert.Equal(new object[] { "I2020", "CNY", 2, ItemUnit.万元, null }, new object[] { assets.ContextRef, assets.UnitRef, assets.Decimals, assets.ItemUnit, assets.Format });
            Assert.Equal("sec.Assets", assets.Parent.Id);
            // Among the mappings linked to bm2, item.Assets is the only one.
            Assert.Same(assets, mapping.GetMappingsByLinkTo("bm2").Single());
            // An item outside any tuple has no ancestor tuple.
            Assert.Null(MappingUtils.TryGetAncestorTuple(assets));

            var name = mapping.GetMappingsByConcept(new XmlQualifiedName("ShareholderName", T)).Single();
            Tuple tuple = MappingUtils.TryGetAncestorTuple(name);
            Assert.Equal(new object[] { "tup.Shareholder", TupleType.Row, true }, new object[] { tuple.Id, tuple.Type, tuple.Deletable });

            Existence check = mapping.XbrlCheck.Existences.Single();
            Assert.Equal(new[] { "t:CompanyName", "D2020", "t:Assets", "300" }, new[] { check.Concept, check.Context, check.Condition.Element, check.Condition.Value });
            Assert.Equal("t:Assets = t:CurrentAssets + t:NonCurrentAssets", mapping.XbrlCheck.Expressions.Single().Element);

            // The instance a report starts from: the mapping's contexts and units and its constant facts.
            XbrlInstance instance = MappingUtils.GenerateXbrlInstance(mapping);
            // Contexts keep the mapping's order, I2020 then D2020. The only fact is the constant
            // CompanyName, and no item gets a fact.
            Assert.Equal(new[] { "I2020", "D2020" }, instance.Contexts.Select(c => c.Id));
            Assert.Equal(new[] { "CNY" }, instance.Units.Select(u => u.Id));
            var company = (XBRLKernel.Item)instance.Facts.Single();
            Assert.Equal(new[] { "CompanyName", "D2020", "测试股份有限公司" }, new[] { company.Name, company.ContextRefName, company.Value });
        }
    
        /// <summary>
        /// What ToXml writes reads back the same: nested elements stay under their parents only,
        /// and the constant facts, checks and extra part mappings keep their own sections.
        /// </summary>
        [Fact]
        public void SavedMapping_ReadsBackAsItWasWritten()
        {
            Mapping loaded = Load();
            // Extra part mappings are keyed by part name, Notes here, and each one has its own
            // tree.
            Assert.Equal("Notes:sec.Notes(item.Revenue)", string.Join(";", loaded.ExtPartMappings.Select(m => m.Key + ":" + Tree(m.HierarchicalMappings))));

            // The mapping goes through a round trip: ToXml, then TryParse of that text.
            Mapping again = Parse(loaded.ToXml());

            Assert.Equal(Tree(loaded.HierarchicalMappings), Tree(again.HierarchicalMappings));
            Assert.Equal("tup.Shareholder", MappingUtils.TryGetAncestorTuple(again.GetMappingById("item.ShareholderName")).Id);
            Assert.Equal(loaded.ConstItems.Select(c => c.ToString()), again.ConstItems.Select(c => c.ToString()));
            Assert.Equal("t:CompanyName|t:Assets", string.Join("|", again.XbrlCheck.Existences.Select(e => e.Concept + "|" + e.Condition.Element)));
            Assert.Single(again.XbrlCheck.Expressions);
            Assert.Equal("Notes:sec.Notes(item.Revenue)", string.Join(";", again.ExtPartMappings.Select(m => m.Key + ":" + Tree(m.HierarchicalMappings))));
        }
    
        /// <summary>
        /// Controls linked to an item: anywhere in the document for an item outside a tuple, only
        /// inside the same tuple row for an item of a tuple.
        /// </summary>
        [Fact]
        public void LinkedControls_AreFoundInTheDocumentOrInTheSameTupleRow()
        {
            Mapping mapping = Load();
            var app = new Application();
            try
            {
                Document doc = app.Documents.Add();
                // Each searched text occurs once, so IndexOf finds its only place.
                doc.Content.Text = "assets b1 b2 | row1 n1 s1 | row2 n2 s2";
                Func<string, string, ContentControl> control = (text, tag) =>
                {
                    int start = doc.Content.Text.IndexOf(text);
                    ContentControl cc = doc.ContentControls.Add(WdContentControlType.wdContentControlRichText, doc.Range(start, start + text.Length));
                    cc.Tag = tag;
                    return cc;
                };
                ContentControl assets = control("assets", "item.Assets");
                control("b1", "bm1");
                control("b2", "bm2");
                control("row1 n1 s1", "tup.Shareholder");
                control("row2 n2 s2", "tup.Shareholder");
                control("n1", "item.ShareholderName");
                ContentControl name2 = control("n2", "item.ShareholderName");
                control("s1", "bm.Shares");
                control("s2", "bm.Shares");

                // Both bookmark controls linked to Assets come back in document order.
                Assert.Equal(new[] { "b1", "b2" }, MappingUtils.TryGetLinkedCCs(assets, mapping).Select(c => c.Range.Text));
                // For n2 only s2 is found. The s1 in the first row is left out.
                Assert.Equal(new[] { "s2" }, MappingUtils.TryGetLinkedCCs(name2, mapping).Select(c => c.Range.Text));
            }
            finally
            {
                // Quitting in finally keeps Word from running on after a failed assert.
                app.Quit();
            }
        }
    }
}
