namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Kind of a mapping entry; the name is also the mapping's XML element name (XbrlMapping.Item_XElement,
    /// Tuple_XElement).
    /// </summary>
    public enum MappingType
    {
        Mapping,
        Item,
        Tuple
    }
}
