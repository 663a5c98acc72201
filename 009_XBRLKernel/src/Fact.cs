using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// A fact of an XBRL instance: an item or a tuple, tied to the schema element it instantiates.
    /// </summary>
    public abstract class Fact
    {
        /// <summary>
        /// The instance the fact belongs to; tuples keep it when cloned.
        /// </summary>
        internal XbrlInstance xbrlInstance;

        protected Fact(XbrlInstance xbrlInstance, Element schemaElement, string id)
        {
            this.xbrlInstance = xbrlInstance;
            SchemaElement = schemaElement;
            Id = string.IsNullOrEmpty(id) ? null : id;
        }

        /// <summary>
        /// Reads one child of the instance root (or of a tuple). Returns an Item or a Tuple by the
        /// substitution group of the element in the taxonomy, or null for anything else, such as
        /// contexts, units, schemaRef and elements the taxonomy does not declare.
        /// </summary>
        public static Fact Parse(XbrlInstance xbrlInstance, XElement element)
        {
            var schemaElement = FindElement(xbrlInstance, element);
            if (schemaElement != null)
            {
                switch (schemaElement.SubstitutionGroup)
                {
                    case Enums.ElementSubstitutionGroup.Item:
                        return new Item(xbrlInstance, element);
                    case Enums.ElementSubstitutionGroup.Tuple:
                        return new Tuple(xbrlInstance, element);
                }
            }
            return null;
        }

        internal static Element FindElement(XbrlInstance xbrlInstance, XElement element)
        {
            if (xbrlInstance == null || xbrlInstance.Taxonomy == null || xbrlInstance.Taxonomy.Schemas == null)
            {
                return null;
            }
            return xbrlInstance.Taxonomy.GetElement(element.Name.NamespaceName, element.Name.LocalName);
        }

        /// <summary>
        /// Finds the schema element of a fact element; throws when the taxonomy does not declare it.
        /// </summary>
        internal static Element GetElement(XbrlInstance xbrlInstance, XElement element)
        {
            var schemaElement = FindElement(xbrlInstance, element);
            if (schemaElement == null)
            {
                throw new XbrlException("NoMatchingElementForFact:" + element.Name);
            }
            return schemaElement;
        }

        public Element SchemaElement { get; private set; }

        public string Name
        {
            get { return SchemaElement == null ? null : SchemaElement.Name; }
        }

        public string Namespace
        {
            get { return SchemaElement == null ? null : SchemaElement.QName.Namespace; }
        }

        public XmlQualifiedName QualifiedName
        {
            get { return SchemaElement == null ? null : SchemaElement.QName; }
        }

        public string Id { get; private set; }

        /// <summary>
        /// The id of the context an item refers to; null for tuples.
        /// </summary>
        public string ContextRefName { get; protected set; }
    }

    /// <summary>
    /// An item: a single value reported for a context (and a unit when numeric).
    /// </summary>
    public class Item : Fact
    {
        /// <summary>
        /// Reads an item element. contextRef and unitRef are resolved against the instance's
        /// contexts and units, which must therefore be read first.
        /// </summary>
        public Item(XbrlInstance xbrlInstance, XElement element)
            : base(xbrlInstance, GetElement(xbrlInstance, element), XbrlUtilities.GetAttributeValue(element, "id"))
        {
            string contextRef = XbrlUtilities.GetAttributeValue(element, "contextRef");
            string unitRef = XbrlUtilities.GetAttributeValue(element, "unitRef");
            ContextRefName = string.IsNullOrEmpty(contextRef) ? null : contextRef;
            UnitRefName = string.IsNullOrEmpty(unitRef) ? null : unitRef;
            if (ContextRefName != null && xbrlInstance.Contexts != null)
            {
                ContextRef = xbrlInstance.Contexts.FirstOrDefault(c => c.Id == ContextRefName);
            }
            if (UnitRefName != null && xbrlInstance.Units != null)
            {
                UnitRef = xbrlInstance.Units.FirstOrDefault(u => u.Id == UnitRefName);
            }
            SetDecimals(XbrlUtilities.GetAttributeValue(element, "decimals"));
            SetPrecision(XbrlUtilities.GetAttributeValue(element, "precision"));
            SetNil(XbrlUtilities.GetPrefixAttributeValue(element, "http://www.w3.org/2001/XMLSchema-instance", "nil"));
            Value = element.Value;
        }

        /// <summary>
        /// Creates an item. decimals and precision are attribute texts ("2", "-3", "INF"); null,
        /// empty or unreadable text leaves the attribute unspecified. nil is the xsi:nil text.
        /// </summary>
        public Item(XbrlInstance xbrlInstance, Element schemaElement, Context context, string value,
            Unit unit = null, string decimals = null, string precision = null, string nil = null, string id = null)
            : base(xbrlInstance, schemaElement, id)
        {
            ContextRef = context;
            ContextRefName = context == null ? null : context.Id;
            UnitRef = unit;
            UnitRefName = unit == null ? null : unit.Id;
            SetDecimals(decimals);
            SetPrecision(precision);
            SetNil(nil);
            Value = value;
        }

        private void SetDecimals(string text)
        {
            int d;
            if (text != null && text.Trim() == "INF")
            {
                DecimalsSpecified = true;
                InfiniteDecimals = true;
                Decimals = int.MaxValue;
            }
            else if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out d))
            {
                DecimalsSpecified = true;
                Decimals = d;
            }
        }

        private void SetPrecision(string text)
        {
            int p;
            if (text != null && text.Trim() == "INF")
            {
                PrecisionSpecified = true;
                InfinitePrecision = true;
                Precision = int.MaxValue;
            }
            else if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out p))
            {
                PrecisionSpecified = true;
                Precision = p;
            }
        }

        private void SetNil(string text)
        {
            NilSpecified = text != null && (text.Trim() == "true" || text.Trim() == "1");
        }

        public string Value { get; set; }

        public Context ContextRef { get; private set; }

        public Unit UnitRef { get; private set; }

        /// <summary>
        /// The id of the unit the item refers to; null when it has none.
        /// </summary>
        public string UnitRefName { get; private set; }

        /// <summary>
        /// The decimals attribute; "INF" reads as int.MaxValue with InfiniteDecimals set.
        /// </summary>
        public int Decimals { get; private set; }

        public bool DecimalsSpecified { get; private set; }

        public bool InfiniteDecimals { get; private set; }

        /// <summary>
        /// The precision attribute; "INF" reads as int.MaxValue with InfinitePrecision set.
        /// </summary>
        public int Precision { get; private set; }

        public bool PrecisionSpecified { get; private set; }

        public bool InfinitePrecision { get; private set; }

        public bool NilSpecified { get; private set; }

        /// <summary>
        /// The numeric value rounded to the decimals the item states or, with precision, to the
        /// decimals inferred from it (XBRL 2.1, 4.6.6). A nil, empty or non-numeric value gives 0.
        /// </summary>
        public double RoundedValue
        {
            get
            {
                double value;
                if (NilSpecified || Value == null
                    || !double.TryParse(Value.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    return 0;
                }

                int? decimals = null;
                if (DecimalsSpecified && !InfiniteDecimals)
                {
                    decimals = Decimals;
                }
                else if (!DecimalsSpecified && PrecisionSpecified && !InfinitePrecision && value != 0)
                {
                    decimals = Precision - (int)Math.Floor(Math.Log10(Math.Abs(value))) - 1;
                }

                if (!decimals.HasValue || decimals.Value > 15)
                {
                    return value;
                }
                if (decimals.Value >= 0)
                {
                    return Math.Round(value, decimals.Value);
                }
                // Negative decimals round to tens, hundreds and so on.
                double scale = Math.Pow(10, -decimals.Value);
                return Math.Round(value / scale) * scale;
            }
        }
    }

    /// <summary>
    /// A tuple: a group of items and tuples that belong together.
    /// </summary>
    public class Tuple : Fact
    {
        /// <summary>
        /// Reads a tuple element and its child facts.
        /// </summary>
        public Tuple(XbrlInstance xbrlInstance, XElement element)
            : base(xbrlInstance, GetElement(xbrlInstance, element), XbrlUtilities.GetAttributeValue(element, "id"))
        {
            Facts = new List<Fact>();
            foreach (XElement child in element.Elements())
            {
                Fact fact = Parse(xbrlInstance, child);
                if (fact != null)
                {
                    Facts.Add(fact);
                }
            }
        }

        public Tuple(XbrlInstance xbrlInstance, Element schemaElement, List<Fact> facts, string id)
            : base(xbrlInstance, schemaElement, id)
        {
            Facts = facts ?? new List<Fact>();
        }

        /// <summary>
        /// The child items and tuples, in document order.
        /// </summary>
        public List<Fact> Facts { get; private set; }
    }

    /// <summary>
    /// Extension methods on facts.
    /// </summary>
    public static class FactExt
    {
        /// <summary>
        /// The Chinese label of the fact's element in its instance's taxonomy ("" when none).
        /// </summary>
        public static string GetZhLabel(this Fact fact)
        {
            if (fact == null || fact.xbrlInstance == null || fact.xbrlInstance.Taxonomy == null || fact.SchemaElement == null)
            {
                return string.Empty;
            }
            return fact.xbrlInstance.Taxonomy.GetZhLabel(fact.SchemaElement);
        }
    }
}
