/*
 * Each case loads a changed copy of the hand-made instance (TestData.LoadChanged writes it to a
 * temporary file and deletes it afterwards) and checks one rule: a single broken item rule gives
 * its own error type, an item's rounded value follows decimals, precision or nil, summation
 * compares rounded values, and an unreadable instance or a missing linkbase throws.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace XBRLKernel.Tests
{
    /// <summary>
    /// The rules the validation and summation jobs rest on, one broken rule per case.
    /// </summary>
    public class XbrlKernelRuleTests
    {
        private static readonly XNamespace T = TestData.T;

        /// <summary>
        /// Edits the loaded XML in place, one edit per rule name; a name not listed leaves the
        /// instance unchanged, so its test would find no error.
        /// </summary>
        private static void Break(XElement root, string rule)
        {
            var revenue = root.Element(T + "Revenue");
            switch (rule)
            {
                case "period type":
                    root.Element(T + "CompanyName").SetAttributeValue("contextRef", "I2020");
                    break;
                case "undefined unit":
                    revenue.SetAttributeValue("unitRef", "USD");
                    break;
                case "no decimals":
                    // Setting an attribute to null removes it, leaving Revenue with neither
                    // decimals nor precision.
                    revenue.SetAttributeValue("decimals", null);
                    break;
                case "decimals and precision":
                    revenue.SetAttributeValue("precision", "4");
                    break;
                case "decimals on text":
                    root.Element(T + "CompanyName").SetAttributeValue("decimals", "2");
                    break;
                case "not a number":
                    revenue.Value = "五十";
                    break;
                case "abstract":
                    root.Add(new XElement(T + "BalanceSheetAbstract", new XAttribute("contextRef", "D2020")));
                    break;
                case "sequence order":
                    // Moving ShareholderName to the end of its Shareholder breaks the order while
                    // keeping every element count the same.
                    var name = root.Element(T + "Shareholder").Element(T + "ShareholderName");
                    name.Remove();
                    root.Element(T + "Shareholder").Add(name);
                    break;
                case "max occurs":
                    var shares = root.Element(T + "Shareholder").Element(T + "ShareholderShares");
                    // The XElement copy constructor duplicates ShareholderShares right after
                    // itself, so it occurs twice.
                    shares.AddAfterSelf(new XElement(shares));
                    break;
                case "min occurs":
                    root.Element(T + "Shareholder").Element(T + "ShareholderName").Remove();
                    break;
            }
        }

        [Theory]
        [InlineData("period type", typeof(ContextReferenceError))]
        [InlineData("undefined unit", typeof(UnitReferenceError))]
        [InlineData("no decimals", typeof(PrecisionOrDecimalsError))]
        [InlineData("decimals and precision", typeof(PrecisionOrDecimalsError))]
        [InlineData("decimals on text", typeof(PrecisionOrDecimalsError))]
        [InlineData("not a number", typeof(InvalidItemValueError))]
        [InlineData("abstract", typeof(AbstractElementInstantiatedError))]
        [InlineData("sequence order", typeof(ItemSequenceError))]
        [InlineData("max occurs", typeof(ItemOccursError))]
        [InlineData("min occurs", typeof(ItemOccursError))]
        public void EachBrokenItemRuleGivesItsError(string rule, Type errorType)
        {
            var instance = TestData.LoadChanged(root => Break(root, rule));

            // Both checks are joined, so Assert.Single demands that the break shows up in exactly
            // one error across the two.
            var errors = instance.VerifyItems().Concat(instance.VerifyItemSequence()).ToList();

            Assert.IsType(errorType, Assert.Single(errors));
        }

        /// <summary>
        /// Worked rows: decimals -2 turns 149 into 100; precision 3 keeps three significant digits
        /// of 1234.5, giving 1230; INF leaves the value as is; "1,000.5" with decimals 0 gives
        /// 1000, so the comma grouping must be read; an unreadable value or a nil item gives 0.
        /// </summary>
        [Theory]
        [InlineData("300.456", "2", null, null, 300.46)]
        [InlineData("149", "-2", null, null, 100)]
        [InlineData("1234.5", null, "3", null, 1230)]
        [InlineData("12.345", "INF", null, null, 12.345)]
        [InlineData("1,000.5", "0", null, null, 1000)]
        [InlineData("abc", "2", null, null, 0)]
        [InlineData("5", "2", null, "true", 0)]
        public void RoundedValueFollowsDecimalsOrPrecision(string value, string decimals, string precision, string nil, double expected)
        {
            var taxonomy = XbrlTaxonomy.GetXbrlTaxonomy(TestData.Schema);
            // Only the element, value, decimals, precision and nil are given; the other arguments
            // stay null.
            var item = new Item(null, taxonomy.GetElement("Revenue"), null, value, null, decimals, precision, nil);

            // Compared to six decimal places, so tiny floating-point differences do not fail the
            // row.
            Assert.Equal(expected, item.RoundedValue, 6);
        }

        [Fact]
        public void SummationComparesRoundedContributions()
        {
            // With decimals -2 on all three facts, 149 and 249 count as 100 and 200; no summation
            // error is expected, which holds only if rounded contributions are compared rather
            // than the raw total of 398.
            var instance = TestData.LoadChanged(root =>
            {
                foreach (var name in new[] { "Assets", "CurrentAssets", "NonCurrentAssets" })
                {
                    root.Element(T + name).SetAttributeValue("decimals", "-2");
                }
                root.Element(T + "CurrentAssets").Value = "149";
                root.Element(T + "NonCurrentAssets").Value = "249";
            });

            Assert.Empty(instance.VerifySummations());
        }

        [Fact]
        public void AnUnreadableInstanceOrLinkbaseThrows_AndTheLinkbaseIsReadOnceItIsThere()
        {
            var truncated = System.IO.Path.GetTempFileName();
            // Only the first 600 characters are kept, cutting the XML short; ThrowsAny also
            // accepts subclasses of XmlException.
            System.IO.File.WriteAllText(truncated, System.IO.File.ReadAllText(TestData.Instance).Substring(0, 600));
            Assert.ThrowsAny<System.Xml.XmlException>(() => new XbrlInstance(truncated));
            System.IO.File.Delete(truncated);

            // A fresh GUID name means nothing exists at this path yet, so the first Get throws;
            // after the test label linkbase is copied there, the same path reads with one label
            // link.
            var linkbase = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".xml");
            Assert.Throws<System.IO.FileNotFoundException>(() => XbrlLink.Get(linkbase));
            System.IO.File.Copy(System.IO.Path.Combine(TestData.Dir, "http", "example.com", "xbrl", "test-lab.xml"), linkbase);
            Assert.Single(XbrlLink.Get(linkbase).LabelLinks);
            System.IO.File.Delete(linkbase);
        }
    }
}
