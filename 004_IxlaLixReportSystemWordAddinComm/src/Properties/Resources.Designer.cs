// Strongly typed access to Properties/Resources.resx (texts) and Properties/Images (blank placeholder images),
// in the form the designer writes.
namespace IxlaLix.ReportSystem.WordAddinCommon.Properties
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager(
                        "IxlaLix.ReportSystem.WordAddinCommon.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        private static string GetString(string name) => ResourceManager.GetString(name, Culture);

        private static global::System.Drawing.Bitmap GetImage(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream(
                "IxlaLix.ReportSystem.WordAddinCommon.Properties.Images." + name + ".png"))
            {
                return new global::System.Drawing.Bitmap(stream);
            }
        }

        internal static string ChangeReportInfoCaption => GetString("ChangeReportInfoCaption");
        internal static string ChangeReportInfoLabel => GetString("ChangeReportInfoLabel");
        internal static string ErrorImportingXbrl => GetString("ErrorImportingXbrl");
        internal static string ErrorPreprocessingRuleLinkCC => GetString("ErrorPreprocessingRuleLinkCC");
        internal static string ErrorPreprocessingRuleSelectCC => GetString("ErrorPreprocessingRuleSelectCC");
        internal static string ErrorPreprocessingTupleCC => GetString("ErrorPreprocessingTupleCC");
        internal static string ImportDifferentReportType => GetString("ImportDifferentReportType");
        internal static string ImportDifferentStock => GetString("ImportDifferentStock");
        internal static string ImportedSuccessfuly => GetString("ImportedSuccessfuly");
        internal static string Importing => GetString("Importing");

        internal static global::System.Drawing.Bitmap FileFillBlank => GetImage("FileFillBlank");
        internal static global::System.Drawing.Bitmap FileFillLine => GetImage("FileFillLine");
        internal static global::System.Drawing.Bitmap VerifyAlert => GetImage("VerifyAlert");
    }
}
