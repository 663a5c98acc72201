namespace GarteLix.Addin
{
    // The add-in's own ids, names and constants its files use (missing from the first commit).

    /// <summary>Ribbon ids of the add-in's commands.</summary>
    public static class TaskPaneIds
    {
        public const string IMPORTXBRL_RIBBON_ID = "ribbonButtonImportXbrl";
    }

    /// <summary>Tag prefixes of the content controls that wrap a report's sections.</summary>
    public static class XbrlSectionTags
    {
        public const string XbrlSection = "Section";
        public const string XbrlTreeNodeSection = "TreeNodeSection";
    }

    public static class AliasConstants
    {
        /// <summary>The add-in's name in the ids of building blocks that carry it ("GarteLix.xxx").</summary>
        public const string AddinNameEN = "GarteLix";
    }

    public static class BuildingBlockConstants
    {
        /// <summary>Prefix of building-block names in the report templates.</summary>
        public const string IDPrefix = "BB_";
    }

    public static class DataConst
    {
        /// <summary>The folder beside the add-in that holds the report templates.</summary>
        public const string ConfigFolderName = "Template";
    }

    public static class GarteLixHelper
    {
        public const string TemplateFolderName = "Template";
    }

    public static class XlConstants
    {
        public const string TEMPLATES_FOLDER_NAME = "Template";
    }

    /// <summary>Custom context ids of the form prefix, digit, suffix (e.g. "Custom1D").</summary>
    public static class Prefix
    {
        public const string CUSTOM_CONTEXT = "Custom";
    }

    public static class Suffix
    {
        public const string DURATION_END = "D";
    }

    public static class CQCXbrlValueHelper
    {
        /// <summary>Values of XbrlInfo.FinacialStatement (and of the report config's condition items).</summary>
        public static class FinacialStatement
        {
            public const string Consolidated = "Consolidated";
            public const string Partition = "Partition";
        }
    }

    /// <summary>Where a copied tuple block goes relative to the source block.</summary>
    public enum DuplicateBlockPosition
    {
        Above = 0,
        Below = 1
    }

    namespace WordBind.Properties
    {
        internal static class Resources
        {
            public const string TemplateNotContainsMappingId = "模板中没有找到映射Id为“{0}”的内容。";
        }
    }
}
