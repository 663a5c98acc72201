/*
 * Derives a per-template folder path: a WordTemplateFileName of Report.docx gives the DLL location
 * joined with InfoBaseDir and Report, and nothing is created on disk.
 */
using PRILATO.Common.Utils;
using System.IO;

namespace PRILATO.Common
{
    public static class ReportConfigExt
    {
        public static string GetExtDir(this ReportConfig cfg)
        {
            var extDir = Path.GetFileNameWithoutExtension(cfg.WordTemplateFileName);
            return Path.Combine(DllPathHelper.GetDllLocation(), "InfoBaseDir", extDir);
        }
    }
}
