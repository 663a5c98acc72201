namespace PRILATO.Common.XbrlMapping
{
    /// <summary>The kind of a mapping element (cm:item, cm:tuple, cm:placeholder, cm:section, cm:customContext).</summary>
    internal enum MappingElementType
    {
        Item,
        Tuple,
        Placeholder,
        Section,
        CustomContext
    }

    /// <summary>How a tuple is laid out in the document: the mapping attribute "type".</summary>
    internal enum TupleType
    {
        Paragraph,
        Row,
        Section
    }

    /// <summary>Display format of an item value: the mapping attribute "Format".</summary>
    internal enum ItemFormat
    {
        百分比
    }

    /// <summary>Unit an item value is entered in: the mapping attribute "unit".</summary>
    internal enum ItemUnit
    {
        万元
    }

    /// <summary>Kind of a MappingErrorInfo; no caller names a member.</summary>
    internal enum MappingErrorType
    {
    }
}
