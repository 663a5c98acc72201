namespace SupervisionAssistant
{
    public static class Constants
    {
        /// <summary>The update settings beside the program (root element config).</summary>
        public const string UpgradeConfigFileName = "Upgrade/UpgradeConfig.config";
        /// <summary>The installed build version, below /config (App.GetAppVersion adds the root).</summary>
        public const string xpathLocalVersionBase = "appSettings/add[@key='BuildVersion']";
        /// <summary>The first update address.</summary>
        public const string xpathRemoteVersionBase = "/config/urls/url";
        public const string strUrlNodeList = "urls";
        public const string strUrlNode = "url";
        /// <summary>The start-up shortcut's file name for a program name.</summary>
        public const string fngShortCut = "{0}.lnk";
    }

    /// <summary>Keys of the local key/value store (PRILATO.Common.DBRepositories.KeyValueRepository).</summary>
    public static class KeyValueKeys
    {
        /// <summary>"true" uploads an edited document when it is closed, without asking.</summary>
        public const string AUTO_UPLOAD = "AllowUploadData";
    }
}
