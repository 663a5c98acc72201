namespace PRILATO.Common.WordAddin
{
    /// <summary>Kinds of a document-map section; a section can be several at once.</summary>
    [System.Flags]
    public enum SectionType
    {
        Normal = 0,
        Flexible = 1,
        Deletable = 2,
        Tuple = 4,
        FlexibleSection = Flexible
    }

    /// <summary>Where a rich-text content control sits: around table rows, a table cell, or paragraphs.</summary>
    internal enum ContentControlSubType
    {
        Other,
        RichTextTableRow,
        RichTextTableCell,
        RichTextParagraphs
    }
}
