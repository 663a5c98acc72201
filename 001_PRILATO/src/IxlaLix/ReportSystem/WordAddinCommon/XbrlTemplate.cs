/*
 * Loads the text of an XBRL instance template as UTF-8 from Doc/xbrl-instance-template.xml under
 * the config's extension directory; the parameterless constructor gives an empty string instead.
 */
using System;
using System.Text;
using IxlaLix.ReportSystem.Common;
using static IxlaLix.ReportSystem.WordAddinCommon.LogHelperLocator;
using System.IO;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class XbrlTemplate
    {
        public static string SchemNamespace = "SchemNamespace";
        public static string Check_NSLocalName = "Check_NSLocalName";
        public static string Root_XElement = "Root_XElement";

        public string XbrlInstanceTemplateContent { get; set; }

        public XbrlTemplate()
        {
            this.XbrlInstanceTemplateContent = "";
        }

        public XbrlTemplate(ReportConfig cfg)
        {
            try
            {
                string extDir = cfg.GetExtDir();
                string filepath = Path.Combine(extDir, "Doc/xbrl-instance-template.xml");
                // A missing file, or any exception caught below, leaves
                // XbrlInstanceTemplateContent null rather than empty.
                if (File.Exists(filepath))
                {
                    this.XbrlInstanceTemplateContent = File.ReadAllText(filepath, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so construction still succeeds.
                LogHelper.LogErrMsg(ex);
            }
        }
    }
}
