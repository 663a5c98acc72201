/*
 * Registers a 64-bit Word COM add-in through NetOffice attributes, with its ribbon markup from an
 * embedded resource and its registration under the local machine hive. Everything else comes from
 * GarteLix_AddIn.Addin; this class only supplies the control types for three of its panes.
 */
using System;
using System.Runtime.InteropServices;
using IxlaLix.ReportSystem.WordAddinCommon;
using IxlaLix.ReportSystem.WordAddinCommon.DeleteView;


namespace GarteLix_AddIn_x64 {
    [Guid("3AB03421-AD4F-47DC-BB82-1B569012E001")]
    [ProgId("GarteLix.AddIn.x64")]
    [NetOffice.Tools.COMAddin("GarteLix_AddIn_x64", "董秘助手", 3)]
    [NetOffice.Tools.CustomUI("GarteLix_AddIn_x64.Ribbon.xml")]
    [NetOffice.Tools.RegistryLocation(NetOffice.Tools.RegistrySaveLocation.LocalMachine)]

    public class Addin : GarteLix_AddIn.Addin {

        public Addin() : base() {
        }

        /// <summary>
        /// Each override returns a type, not an instance.
        /// </summary>
        protected override Type GetTaskPaneType_DataVerification() {
            return typeof(IxlaLix.ReportSystem.WordAddinCommon.DataVerificationResultHolder);
        }

        protected override Type GetTaskPaneType_CCPrompt() {
            return typeof(IxlaLix.ReportSystem.WordAddinCommon.PlaceHolderContentControlHolder);
        }

        protected override Type DelesPanelType() {
            return typeof(DeleteViewHolder);
        }

    }
}
