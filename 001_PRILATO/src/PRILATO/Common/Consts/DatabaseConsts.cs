namespace PRILATO.Common.Consts
{
    public static class DatabaseConsts
    {
        /// <summary>Folder under the DLL's folder that holds the user database.</summary>
        public const string PRILATODataFolderName = "Data";

        /// <summary>The user database: saved logins.</summary>
        public const string UserInfosDBFile = "userinfo.sqlite";
    }
}
