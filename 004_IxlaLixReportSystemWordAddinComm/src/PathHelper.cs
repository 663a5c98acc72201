using System;
using System.IO;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public static class PathHelper
    {
        /// <summary>Equal when both name the same folder or file: full paths compared without case and trailing separator.</summary>
        public static bool IsPathEqual(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2))
            {
                return false;
            }
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            return string.Equals(Path.GetFullPath(path1).TrimEnd(separators), Path.GetFullPath(path2).TrimEnd(separators),
                StringComparison.OrdinalIgnoreCase);
        }
    }
}
