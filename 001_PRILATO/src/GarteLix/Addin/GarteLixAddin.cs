using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using GarteLix.Addin.Controls;
using GarteLix.Addin.RibbonHandlers;
using NetOffice.OfficeApi;
using NetOffice.Tools;
using NetOffice.WordApi.Tools;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using XBRLKernel;
using static PRILATO.Common.Utils.Logger;

namespace GarteLix.Addin
{
    /// <summary>
    /// The COM add-in class Word loads (missing from the first commit): the ribbon (Ribbon.xml) goes
    /// through WordAddinBase's callbacks to the handlers of RibbonHandlers; on connection it hooks the
    /// document event handlers. ZalleLor looks it up by this ProgId in 32-bit Word.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("7D1B4C1E-6F2A-4B5E-9C3D-2A8E5F0B7C41"), ProgId(AddinProgId)]
    [COMAddin("GarteLix.Addin", "报告编辑", 3), RegistryLocation(RegistrySaveLocation.InstallScopeCurrentUser)]
    [CustomUI("GarteLix.Addin.Ribbon.xml")]
    public class GarteLixAddin : WordAddinBase
    {
        public const string AddinProgId = "GarteLix.Addin";

        public override string ProgId => AddinProgId;

        public GarteLixAddin()
        {
            OnConnection += Addin_OnConnection;
            OnDisconnection += Addin_OnDisconnection;
        }

        private void Addin_OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            // The taxonomy cache the report mappings load their schemas from (as ZalleLor sets its own).
            Register(() => XbrlUtilities.SetTaxonomyDirectory(Path.Combine(DllPathHelper.GetDllLocation(), "Taxonomy")));
            Register(DocSavingHandler.Register);
            Register(ContentControlAddHandler.RegisterEvent);
            Register(SelectionChangeHandler.RegisterEvent);
            Register(LinkedSectionHandler.Register);
            Register(CheckBoxHandler.RegisterEvent);
            // These hook their document open/new/close events in their type initializers.
            Register(() => RuntimeHelpers.RunClassConstructor(typeof(DocumentCloseListener).TypeHandle));
            Register(() => RuntimeHelpers.RunClassConstructor(typeof(TaskPaneManager<DocumentMappingPanelHolder>).TypeHandle));
            Register(() => RuntimeHelpers.RunClassConstructor(typeof(TaskPaneManager<ValidationResultHolder>).TypeHandle));
            // The facts a report maps more than once, which the selection handler keeps in step.
            Register(() =>
            {
                var active = WordHelper.TryGetActiveWordDocument(Application);
                if (active != null) ConsistenceHelper.ReloadMultiMappingInfo(active);
            });
            Application.DocumentOpenEvent += doc => Register(() => ConsistenceHelper.ReloadMultiMappingInfo(doc));
            Application.NewDocumentEvent += doc => Register(() => ConsistenceHelper.ReloadMultiMappingInfo(doc));
        }

        private void Addin_OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
            Register(DocSavingHandler.Unregister);
            Register(ContentControlAddHandler.UnregisterEvent);
            Register(SelectionChangeHandler.UnregisterEvent);
            Register(LinkedSectionHandler.Unregister);
            Register(ShowDocumentMap.Dispose);
            Register(XbrlValidation.Dispose);
        }

        /// <summary>One part that cannot start is logged; the others still start.</summary>
        private static void Register(Action register)
        {
            try
            {
                register();
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>The ribbon's onLoad callback.</summary>
        public void OnLoadRibbonUI(IRibbonUI ribbonUI)
        {
            RibbonUI = ribbonUI;
        }
    }
}
