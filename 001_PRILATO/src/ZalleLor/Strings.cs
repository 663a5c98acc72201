namespace ZalleLor
{
    /// <summary>
    /// Texts of the add-in's messages when sending a report (the Strings resources).
    /// </summary>
    internal static class Strings
    {
        public const string 警告 = "警告";
        public const string 当前用户证券代码和文档的证券代码不一致请检查是否用错文档 = "当前用户的证券代码和文档的证券代码不一致，请检查是否用错文档。";
        public const string 本地数据校验失败请使用XBRL转换工具进行本地数据校验 = "本地数据校验失败，请使用XBRL转换工具进行本地数据校验。";
        public const string XBRL本地数据校验未通过是否继续发送 = "XBRL本地数据校验未通过，是否继续发送？";
        public const string 导出PDF失败无法继续上报 = "导出PDF失败，无法继续上报。";
        public const string 压缩文档失败无法继续上报 = "压缩文档失败，无法继续上报。";
        /// <summary>{0}: the server's message.</summary>
        public const string xbrl文档发送报错 = "文档发送报错：{0}";
    }
}
