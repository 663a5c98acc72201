using System;
using System.IO;

namespace PRILATO.Common.Utils
{
    /// <summary>
    /// Path helpers: absolute forms of local paths, comparison, and the network (http) address of a
    /// schema kept in the local taxonomy cache.
    /// </summary>
    public static class PathHelper
    {
        /// <summary>The absolute form of the path, with uniform separators.</summary>
        public static string NormalizePath(string path)
        {
            return Path.GetFullPath(path);
        }

        /// <summary>Equal when the absolute forms match, ignoring case and a trailing separator.</summary>
        public static bool IsPathEqual(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2))
                return false;
            return string.Equals(
                NormalizePath(path1).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                NormalizePath(path2).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True for an absolute http or https address.</summary>
        public static bool IsNetPath(string href)
        {
            Uri uri;
            return Uri.TryCreate(href, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// The http address of a file in the taxonomy cache, whose layout is
        /// {cache}/http/{host}/{path}; a path outside the cache is returned as given.
        /// </summary>
        public static string GetNetPath(string localPath)
        {
            string cache = XBRLKernel.XbrlUtilities.TaxonomyDirecotryPath;
            if (string.IsNullOrEmpty(cache) || string.IsNullOrEmpty(localPath))
                return localPath;
            string root = Path.Combine(Path.GetFullPath(cache), "http") + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(localPath);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                return localPath;
            return "http://" + full.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
        }
    }
}
