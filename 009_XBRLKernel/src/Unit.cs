using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// A unit of an XBRL instance: one measure, or a ratio of measures (divide).
    /// </summary>
    public class Unit
    {
        /// <summary>
        /// Reads a unit element; measure prefixes are resolved through the namespace manager.
        /// </summary>
        public Unit(XElement unitElement, XmlNamespaceManager namespaceManager)
        {
            Id = XbrlUtilities.GetAttributeValue(unitElement, "id");
            XElement divide = unitElement.Elements().FirstOrDefault(e => e.Name.LocalName == "divide");
            if (divide != null)
            {
                IsRatio = true;
                Value = new Ratio(
                    ReadMeasures(divide.Elements().FirstOrDefault(e => e.Name.LocalName == "unitNumerator"), namespaceManager),
                    ReadMeasures(divide.Elements().FirstOrDefault(e => e.Name.LocalName == "unitDenominator"), namespaceManager));
            }
            else
            {
                // A unit with several measures (a product) keeps only the first.
                Value = ReadMeasures(unitElement, namespaceManager).FirstOrDefault();
            }
        }

        private static List<Measure> ReadMeasures(XElement parent, XmlNamespaceManager namespaceManager)
        {
            if (parent == null)
            {
                return new List<Measure>();
            }
            return parent.Elements()
                .Where(e => e.Name.LocalName == "measure")
                .Select(e => new Measure(XbrlUtilities.ParseQName(e.Value.Trim(), namespaceManager)))
                .ToList();
        }

        public string Id { get; private set; }

        public bool IsRatio { get; private set; }

        /// <summary>
        /// A Ratio when IsRatio is set, otherwise a Measure.
        /// </summary>
        public object Value { get; private set; }

        /// <summary>
        /// Units are equal when they have the same measures; the id is not compared.
        /// </summary>
        public static bool StructureEquals(Unit value1, Unit value2)
        {
            if (object.ReferenceEquals(value1, value2))
            {
                return true;
            }
            if (value1 == null || value2 == null || value1.IsRatio != value2.IsRatio)
            {
                return false;
            }
            if (value1.IsRatio)
            {
                var ratio1 = (Ratio)value1.Value;
                var ratio2 = (Ratio)value2.Value;
                return MeasuresEqual(ratio1.UnitNumerator, ratio2.UnitNumerator)
                    && MeasuresEqual(ratio1.UnitDenominator, ratio2.UnitDenominator);
            }
            var measure1 = value1.Value as Measure;
            var measure2 = value2.Value as Measure;
            return measure1 != null && measure2 != null && measure1.Value == measure2.Value;
        }

        private static bool MeasuresEqual(List<Measure> measures1, List<Measure> measures2)
        {
            return measures1.Select(m => m.Value.ToString()).OrderBy(s => s)
                .SequenceEqual(measures2.Select(m => m.Value.ToString()).OrderBy(s => s));
        }
    }

    /// <summary>
    /// One measure of a unit, e.g. iso4217:CNY.
    /// </summary>
    public class Measure
    {
        public Measure(XmlQualifiedName value)
        {
            Value = value;
        }

        public XmlQualifiedName Value { get; private set; }
    }

    /// <summary>
    /// The measures of a divide unit, e.g. CNY per share.
    /// </summary>
    public class Ratio
    {
        public Ratio(List<Measure> unitNumerator, List<Measure> unitDenominator)
        {
            UnitNumerator = unitNumerator;
            UnitDenominator = unitDenominator;
        }

        public List<Measure> UnitNumerator { get; private set; }

        public List<Measure> UnitDenominator { get; private set; }
    }
}
