/*
 * Defines the enumeration facet, whose definition registers a string value property and a string
 * annotation property, the latter with an extra true argument.
 */
using System;

namespace XBRLKernel {
    public class EnumerationFacet : Facet {
        internal EnumerationFacet(FacetDefinition Definition)
            : base(Definition) {
        }
    }

    class EnumerationFacetDefinition : FacetDefinition {
        internal EnumerationFacetDefinition()
            : base("enumeration") {
            AddFacetPropertyDefinition(new FacetPropertyDefinition("value", typeof(String)));
            AddFacetPropertyDefinition(new FacetPropertyDefinition("annotation", typeof(String), true));
        }
    }
}
