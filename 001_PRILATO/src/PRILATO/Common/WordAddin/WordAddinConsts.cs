namespace PRILATO.Common.WordAddin
{
    /// <summary>Tags of content controls with a special role in the report templates.</summary>
    public static class XbrlTags
    {
        /// <summary>A rich-text control holding a set of checkbox options.</summary>
        public const string TAG_OPTIONSET = "OptionSet";
    }

    /// <summary>XBRL namespaces.</summary>
    public static class XbrlConst
    {
        public const string xbrli = "http://www.xbrl.org/2003/instance";
    }

    /// <summary>Window messages the add-ins listen for.</summary>
    public enum WindowsMessages
    {
        WM_NCDESTROY = 0x0082
    }
}
