// Application settings of the library, in the form the designer writes.
namespace IxlaLix.ReportSystem.WordAddinCommon.Properties
{
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance =
            (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>Filter of the dialog that picks an XBRL instance to import.</summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("XBRL实例文件 (*.xml;*.xbrl)|*.xml;*.xbrl|所有文件 (*.*)|*.*")]
        public string XbrlFileFilter => (string)this["XbrlFileFilter"];
    }
}
