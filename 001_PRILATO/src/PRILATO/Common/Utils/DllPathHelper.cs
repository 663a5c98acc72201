/*
 * Finds the folder the program's files live in, which other helpers use to locate data, dumps and
 * cache files.
 */
using System;
using System.Security.Principal;

namespace PRILATO.Common.Utils
{
    class DllPathHelper
    {
        public static string GetDllLocation()
        {
            // Under shadow copying, Assembly.Location points into the copy cache, so the domain's
            // base directory is used instead.
            if (AppDomain.CurrentDomain.ShadowCopyFiles)
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
            else
                return System.IO.Path.GetDirectoryName(typeof(DllPathHelper).Assembly.Location);
        }
    }
}
