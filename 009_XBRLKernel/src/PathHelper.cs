using System;
using System.IO;

namespace XBRLKernel
{
    /// <summary>
    /// File path helpers used for the schema and linkbase caches. Paths keep their letter case, so
    /// a normalized path can still be opened on a case-sensitive file system.
    /// </summary>
    internal static class PathHelper
    {
        /// <summary>
        /// Returns the absolute form of the path, with its separators made uniform.
        /// </summary>
        public static string NormalizePath(string path)
        {
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Two paths are equal when their absolute forms match, ignoring letter case and a trailing
        /// separator.
        /// </summary>
        public static bool IsPathEqual(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2))
            {
                return false;
            }
            return string.Equals(
                NormalizePath(path1).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                NormalizePath(path2).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True for an absolute http or https address, such as a standard XBRL schema location.
        /// </summary>
        public static bool IsNetPath(string href)
        {
            Uri uri;
            return Uri.TryCreate(href, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
