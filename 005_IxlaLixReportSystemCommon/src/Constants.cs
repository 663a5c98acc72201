namespace IxlaLix.ReportSystem.Common
{
    public static class Constant
    {
        /// <summary>Report configuration file in the program folder, read by Configuration.</summary>
        public const string REPORT_INIT_CONFIG_FILE_NAME = "ReportInitConfig.xml";

        /// <summary>Attribute holding the version on the taxonomyVersions and templateVersions nodes.</summary>
        public const string TAXONOMYVERSION_XMLNODE_VERSION_NAME = "version";

        /// <summary>Folder in the program folder with one sub-folder per report template.</summary>
        public const string ReportConfig = "ReportConfig";
    }

    public static class ClientConfig
    {
        /// <summary>Folder in the program folder that holds the client databases.</summary>
        public const string DatabaseFolder = GlobalConsts.Path.DIR_DATA_WORDINSTANCE;
    }

    public static class DefineValues
    {
        /// <summary>The user database in the program folder: user logins and recent files.</summary>
        public const string UserDatabaseFileName = "userinfo";
        public const string UserDatabaseSQLiteFileExtention = ".sqlite";
    }
}
