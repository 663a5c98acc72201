namespace PRILATO.Common.Enums
{
    public static class CommonConstDefinition
    {
        /// <summary>Folder under the DLL's folder, and file in it, of the local messages database.</summary>
        public const string SystemDbFileName = "SystemDB";
    }
}
