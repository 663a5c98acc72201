namespace PRILATO.Common.Utils
{
    /// <summary>The file hash of IxlaLix.ReportSystem.Common.Utilities under the name the PRILATO line calls.</summary>
    public class MD5Helper : IxlaLix.ReportSystem.Common.Utilities
    {
        /// <summary>The lower-case hex MD5 of the file's contents.</summary>
        public static string GetFileMD5(string filePath)
        {
            return GetMD5HashFromFile(filePath);
        }
    }
}
