using System.IO;
using IxlaLix.ReportSystem.Common;

namespace IxlaLix.ReportSystem.ReportEditor
{
    public enum TemplateType
    {
        Summary
    }

    /// <summary>Where the report templates of each kind are kept, relative to the program folder.</summary>
    public static class ReportTemplateData
    {
        public static string GetTemplatePath(TemplateType type)
        {
            return Path.Combine(GlobalConsts.Path.DIR_TEMPLATE, type.ToString());
        }
    }
}
