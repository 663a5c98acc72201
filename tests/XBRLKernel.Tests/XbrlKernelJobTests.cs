using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace XBRLKernel.Tests
{
    /// <summary>
    /// One test per job of the library, each through its public entry points.
    /// </summary>
    public class XbrlKernelJobTests
    {
        private static readonly XNamespace T = TestData.T;
        private static readonly XNamespace Xbrli = TestData.Xbrli;

        private static string Describe(Item i)
        {
            // Absent decimals show as "-", so they differ from an explicit 0 when the strings are
            // compared.
            return string.Join("|", i.Name, i.ContextRefName, i.UnitRefName, i.Value, i.DecimalsSpecified ? i.Decimals.ToString() : "-");
        }

        [Fact]
        public void LoadedInstanceSurvivesWritingAndReadingBack()
        {
            var original = TestData.Load();
            var xml = original.ToXml();
            var copy = TestData.LoadFrom(xml);

            // Unused namespace declarations are dropped; one used only inside QName values stays.
            Assert.False(xml.DocumentElement.HasAttribute("xmlns:xs"));
            Assert.Equal("http://example.com/xbrl/dim", xml.DocumentElement.GetAttribute("xmlns:d"));

            // Eight facts at the top level, with the tuple counting as one.
            Assert.Equal(8, original.Facts.Count);
            Assert.Equal(original.FetchAllItems().Select(Describe), copy.FetchAllItems().Select(Describe));
            var tuple = Assert.IsType<Tuple>(copy.Facts.Last());
            Assert.Equal(new[] { "ShareholderName", "ShareholderShares" }, tuple.Facts.Select(f => f.Name));

            Assert.Equal(original.Contexts.Select(c => c.Id), copy.Contexts.Select(c => c.Id));
            // Zip pairs contexts by position, which is why their ids are compared in order first.
            Assert.All(original.Contexts.Zip(copy.Contexts, Context.StructureEquals), Assert.True);
            Assert.Equal(new XmlQualifiedName("RegionAxis", "http://example.com/xbrl/dim"), copy.Contexts[2].Scenario.ExplicitMembers.Single().Dimension);

            Assert.Equal(new[] { "CNY", "shares", "CNYPerShare" }, copy.Units.Select(u => u.Id));
            Assert.Equal(new XmlQualifiedName("CNY", "http://www.xbrl.org/2003/iso4217"), ((Measure)copy.Units[0].Value).Value);
            var ratio = Assert.IsType<Ratio>(copy.Units[2].Value);
            Assert.Equal("CNY", ratio.UnitNumerator.Single().Value.Name);
            Assert.Equal("shares", ratio.UnitDenominator.Single().Value.Name);
            // Same instance: the item's unit reference resolves to the copy's own unit object, not
            // a new one.
            Assert.Same(copy.Units[2], copy.FetchAllItems().Single(i => i.Name == "EarningsPerShare").UnitRef);
        }

        [Fact]
        public void InstanceCreatedFromTaxonomyTakesNewFacts()
        {
            var instance = XbrlInstance.CreateFromTaxonomy(TestData.Schema);
            Assert.Empty(instance.Facts);
            Assert.Empty(instance.Contexts);
            // An instance made from the taxonomy starts with no facts or contexts, yet its
            // linkbase is already loaded.
            Assert.Single(instance.Taxonomy.Linkbase.CalculationLinks);

            var context = new Context("D2021",
                new Period(Enums.ContextPeriodType.Duration, new DateTime(2021, 1, 1), new DateTime(2021, 12, 31)),
                new Entity(new Identifier("http://www.sse.com.cn", "600000"), null), null);
            instance.Contexts.Add(context);
            instance.Facts.Add(new Item(instance, instance.Taxonomy.GetElement("CompanyName"), context, "新公司"));

            var reread = TestData.LoadFrom(instance.ToXml());
            var item = Assert.IsType<Item>(Assert.Single(reread.Facts));
            Assert.Equal("新公司", item.Value);
            // After reading back, the item points at the one context object in the instance.
            Assert.Same(reread.Contexts.Single(), item.ContextRef);
            Assert.Equal(new DateTime(2021, 12, 31), item.ContextRef.Period.EndDate);
            // A single text fact with a valid duration context passes every check.
            Assert.Empty(reread.VerifyAll());
        }

        [Fact]
        public void VerifyAllFindsWrongSumMissingContextAndUnusedUnit()
        {
            // The unchanged data is free of errors, so each change below accounts for exactly one
            // error.
            Assert.Empty(TestData.Load().VerifyAll());

            var broken = TestData.LoadChanged(root =>
            {
                root.Element(T + "Assets").Value = "301.00";
                // No context with this id exists, so the reference cannot be resolved.
                root.Element(T + "CompanyName").SetAttributeValue("contextRef", "D2019");
                // This unit is defined but no fact refers to it.
                root.Add(new XElement(Xbrli + "unit", new XAttribute("id", "USD"), new XElement(Xbrli + "measure", "iso4217:USD")));
            });
            var errors = broken.VerifyAll();

            Assert.Equal(3, errors.Count);
            var sum = Assert.Single(errors.OfType<SummationError>());
            Assert.Equal("Assets", sum.SumItem.Name);
            Assert.Equal(new[] { "CurrentAssets", "NonCurrentAssets" }, sum.ContItems.Select(c => c.Item.Name));
            Assert.Equal("CompanyName", Assert.Single(errors.OfType<ContextReferenceError>()).Item.Name);
            Assert.Equal("USD", Assert.Single(errors.OfType<UnitDefinitionWithNoReferenceError>()).Unit.Id);
        }

        [Fact]
        public void CompareFindsChangedAddedAndRemovedItemsAndTuples()
        {
            var before = TestData.Load();
            var after = TestData.LoadChanged(root =>
            {
                root.Element(T + "Revenue").Value = "55.00";
                root.Element(T + "CompanyName").Remove();
                // The new Assets fact sits in a new context, so it counts as added rather than as
                // a change to the existing Assets.
                root.Element(Xbrli + "context").AddAfterSelf(new XElement(Xbrli + "context", new XAttribute("id", "I2019"),
                    new XElement(Xbrli + "entity", new XElement(Xbrli + "identifier", new XAttribute("scheme", "http://www.sse.com.cn"), "600000")),
                    new XElement(Xbrli + "period", new XElement(Xbrli + "instant", "2019-12-31"))));
                root.Add(new XElement(T + "Assets", new XAttribute("contextRef", "I2019"), new XAttribute("unitRef", "CNY"), new XAttribute("decimals", "2"), "280.00"));
                root.Element(T + "Shareholder").Element(T + "ShareholderShares").Value = "1200";
                root.Add(new XElement(T + "Shareholder", new XElement(T + "ShareholderName", new XAttribute("contextRef", "I2020"), "李四")));
            });

            var diffs = XbrlComparer.Compare(before, after);
            // Three item differences: Revenue changed, CompanyName removed, Assets added in I2019.
            Assert.Equal(3, diffs.ItemDiffs.Count);
            var changed = Assert.Single(diffs.ItemDiffs, d => d.DiffType == XbrlComparer.DiffType.Modify);
            Assert.Equal("50.00", changed.OldValue.Value);
            Assert.Equal("55.00", changed.NewValue.Value);
            Assert.Equal("CompanyName", Assert.Single(diffs.ItemDiffs, d => d.DiffType == XbrlComparer.DiffType.Del).OldValue.Name);
            Assert.Equal("I2019", Assert.Single(diffs.ItemDiffs, d => d.DiffType == XbrlComparer.DiffType.Add).NewValue.ContextRefName);

            Assert.Equal(2, diffs.TupleDiffs.Count);
            var changedTuple = Assert.Single(diffs.TupleDiffs, d => d.DiffType == XbrlComparer.DiffType.Modify);
            // Facts[1] is ShareholderShares, since children keep their order.
            Assert.Equal("1200", ((Item)changedTuple.NewValue.Facts[1]).Value);
            Assert.Equal("李四", ((Item)Assert.Single(diffs.TupleDiffs, d => d.DiffType == XbrlComparer.DiffType.Add).NewValue.Facts[0]).Value);
            // Swapping the arguments turns the added tuple into a deleted one.
            var removedTuple = Assert.Single(XbrlComparer.Compare(after, before).TupleDiffs, d => d.DiffType == XbrlComparer.DiffType.Del);
            Assert.Equal("李四", ((Item)removedTuple.OldValue.Facts[0]).Value);
        }

        [Fact]
        public void ElementsAndChineseLabelsAreFoundInTheTaxonomy()
        {
            var taxonomy = XbrlTaxonomy.GetXbrlTaxonomy(TestData.Schema);
            var assets = taxonomy.GetElement("Assets");

            Assert.Equal(new XmlQualifiedName("monetaryItemType", "http://www.xbrl.org/2003/instance"), assets.TypeName);
            Assert.Same(assets, taxonomy.GetElement(new XmlQualifiedName("Assets", T.NamespaceName)));
            Assert.Equal(T.NamespaceName, taxonomy.GenerateNamespaceManager().LookupNamespace("t"));
            Assert.Null(taxonomy.GetElement("Liabilities"));
            // The explicit role gives a different label than the default, so the default is not
            // the standard label role.
            Assert.Equal("资产总计", taxonomy.GetZhLabel(assets, "http://www.xbrl.org/2003/role/label"));
            Assert.Equal("资产", taxonomy.GetZhLabel(assets));
            Assert.Equal("营业收入", taxonomy.GetZhLabel(taxonomy.GetElement("Revenue")));
            // An element with no Chinese label gives an empty string, not null.
            Assert.Equal("", taxonomy.GetZhLabel(taxonomy.GetElement("CompanyName")));
            Assert.Equal("股东", TestData.Load().Facts.OfType<Tuple>().Single().GetZhLabel());
        }

        [Fact]
        public void AssertionsAreEvaluatedAgainstTheFacts()
        {
            var results = TestData.Load().VerifyAssertions();
            Assert.True(results.Single(r => r.Assertion.Id == "ea_CompanyName").Satisfied);
            // The loaded data fails va_Assets; it passes once Assets becomes 2000.00, while
            // ea_CompanyName needs CompanyName present.
            Assert.False(results.Single(r => r.Assertion.Id == "va_Assets").Satisfied);

            var changed = TestData.LoadChanged(root =>
            {
                root.Element(T + "CompanyName").Remove();
                root.Element(T + "Assets").Value = "2000.00";
            }).VerifyAssertions();
            Assert.False(changed.Single(r => r.Assertion.Id == "ea_CompanyName").Satisfied);
            Assert.True(changed.Single(r => r.Assertion.Id == "va_Assets").Satisfied);
        }

        [Fact]
        public void WrittenSchemaLocationPairsTheTargetNamespaceWithTheSchema()
        {
            var xml = TestData.Load().ToXml();
            // The value is the target namespace and the schema, separated by one space.
            Assert.Equal(T.NamespaceName + " " + TestData.Schema,
                xml.DocumentElement.GetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance"));
        }
    }
}
