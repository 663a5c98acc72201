using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// Base of the classes that stand for XML Schema simple types (xsd:anySimpleType).
    /// </summary>
    public abstract class AnySimpleType
    {
    }

    /// <summary>
    /// xsd:decimal. Internal, so that it never hides System.Decimal for callers that import both
    /// namespaces.
    /// </summary>
    internal class Decimal : AnySimpleType
    {
        /// <summary>
        /// source is the schema fragment the type is read from; null for the built-in type.
        /// </summary>
        internal Decimal(XElement source)
        {
        }
    }

    /// <summary>
    /// xsd:integer, a restriction of xsd:decimal.
    /// </summary>
    internal class Integer : Decimal
    {
        internal Integer(XElement source)
            : base(source)
        {
        }
    }

    /// <summary>
    /// A complex type: a simple content type plus a group of attributes (e.g. the numeric item
    /// attributes of xbrli:decimalItemType).
    /// </summary>
    public abstract class ComplexType
    {
        internal ComplexType(string name, AnySimpleType contentType, AttributeGroup attributes)
        {
            Name = name;
            ContentType = contentType;
            Attributes = attributes;
        }

        public string Name { get; private set; }

        public AnySimpleType ContentType { get; private set; }

        internal AttributeGroup Attributes { get; private set; }
    }

    /// <summary>
    /// The attributes every numeric item carries (XBRL 2.1, 5.1.1.3).
    /// </summary>
    class NumericItemAttributes : AttributeGroup
    {
        internal NumericItemAttributes()
        {
            AddAttribute(new Attribute("id", typeof(string), false));
            AddAttribute(new Attribute("contextRef", typeof(string), true));
            AddAttribute(new Attribute("unitRef", typeof(string), true));
            AddAttribute(new Attribute("decimals", typeof(DecimalsType), false));
            AddAttribute(new Attribute("precision", typeof(string), false));
        }
    }

    /// <summary>
    /// A constraining facet of a simple type, e.g. an enumeration.
    /// </summary>
    public abstract class Facet
    {
        internal Facet(FacetDefinition definition)
        {
            Definition = definition;
        }

        public FacetDefinition Definition { get; private set; }
    }

    /// <summary>
    /// Describes a kind of facet by name and the properties it has.
    /// </summary>
    public abstract class FacetDefinition
    {
        private readonly List<FacetPropertyDefinition> properties = new List<FacetPropertyDefinition>();

        internal FacetDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        internal void AddFacetPropertyDefinition(FacetPropertyDefinition definition)
        {
            properties.Add(definition);
        }
    }

    /// <summary>
    /// One property of a facet: its name, value type and whether it may be left out.
    /// </summary>
    public class FacetPropertyDefinition
    {
        internal FacetPropertyDefinition(string name, Type valueType, bool optional = false)
        {
            Name = name;
            ValueType = valueType;
            Optional = optional;
        }

        public string Name { get; private set; }

        public Type ValueType { get; private set; }

        public bool Optional { get; private set; }
    }
}
