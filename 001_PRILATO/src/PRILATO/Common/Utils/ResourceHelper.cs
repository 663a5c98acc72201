using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PRILATO.Common.Utils
{
    /// <summary>Images embedded in the calling assembly (ribbon icons).</summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// The embedded image of that name in the caller's assembly: the full resource name, or its
        /// last part, with or without ".png". Null when there is none or it cannot be read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Bitmap TryGetImage(string name)
        {
            Assembly assembly = Assembly.GetCallingAssembly();
            string[] names = assembly.GetManifestResourceNames();
            string found = names.FirstOrDefault(n => n == name)
                ?? names.FirstOrDefault(n => n.EndsWith("." + name, StringComparison.OrdinalIgnoreCase))
                ?? names.FirstOrDefault(n => n.EndsWith("." + name + ".png", StringComparison.OrdinalIgnoreCase));
            if (found == null)
                return null;
            try
            {
                using (var stream = assembly.GetManifestResourceStream(found))
                using (var image = Image.FromStream(stream))
                    return new Bitmap(image);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
