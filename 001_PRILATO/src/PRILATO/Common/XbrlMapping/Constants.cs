namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// Namespaces and element names of a mapping file: the cm:mapping root with its cm sections,
    /// and the XBRL instance elements of its contexts and units.
    /// </summary>
    internal static class Constants
    {
        public const string XbrlNamespaceMapping = "urn:prilato:xbrl-mapping";
        /// <summary>
        /// The instance and linkbase namespaces are the fixed ones of XBRL 2.1.
        /// </summary>
        public const string XbrlNamespaceInstance = "http://www.xbrl.org/2003/instance";
        public const string XbrlNamespaceLink = "http://www.xbrl.org/2003/linkbase";

        // cm elements
        public const string ItemElement = "item";
        public const string TupleElement = "tuple";
        public const string PlaceholderElement = "placeholder";
        public const string SectionElement = "section";
        public const string CustomContextElement = "customContext";
        public const string ContextsElement = "contexts";
        public const string UnitsElement = "units";
        public const string ConstsElement = "consts";
        public const string ExtDocPartsElement = "ExtDocParts";
        public const string ExtPartMappingsElement = "ExtPartMappings";

        // XBRL instance elements
        public const string ContextElement = "context";
        public const string EntityElement = "entity";
        public const string IdentifierElement = "identifier";
        public const string PeriodElement = "period";
        public const string InstantElement = "instant";
        public const string StartDateElement = "startDate";
        public const string EndDateElement = "endDate";
        public const string ForeverElement = "forever";
        public const string DivideElement = "divide";
        public const string NumeratorElement = "unitNumerator";
        public const string DenominatorElement = "unitDenominator";
        public const string MeasureElement = "measure";
    }
}
