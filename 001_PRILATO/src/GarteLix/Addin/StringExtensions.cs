using System.Linq;

namespace GarteLix.Addin
{
    internal static class StringExtensions
    {
        /// <summary>The lower-case hex MD5 of the string's UTF-8 bytes (names of template parts).</summary>
        public static string GetStrMD5(this string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }
}
