using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.Tools;
using System;
using NetOffice.WordApi.GlobalHelperModules;
using NetOffice;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// A base class for the word addin
    /// </summary>
    public abstract class WordAddinBase : COMAddin
    {
        public bool FuncLock;

        /// <summary>
        /// Runs once per AppDomain before any member is used, so evidence is repaired before
        /// isolated storage is touched.
        /// </summary>
        static WordAddinBase()
        {
            PrepareAppDomainEvidence();
        }

        /// <summary> Get the NetOffice task pane factory </summary>
        public ICTPFactory MyTaskPaneFactory
        {
            get
            {
                return base.TaskPaneFactory;
            }
        }

        /// <summary> Get the NetOffice task pane collection </summary>
        public NetOffice.OfficeApi.Tools.CustomTaskPaneCollection MyTaskPanes
        {
            get
            {
                return base.TaskPanes;
            }
        }

        /// <summary> Get a NetOffice wrapper for the word application </summary>
        public Application MyApplication
        {
            get
            {
                return base.Application;
            }
        }

        private IRibbonUI _ribbonUi;

        /// <summary> Get the RibbonUI object </summary>
        public IRibbonUI RibbonUI
        {
            get
            {
                return _ribbonUi;
            }
            // Only derived add-ins assign the ribbon; it stays null until they do.
            protected set
            {
                _ribbonUi = value;
            }
        }

        /// <summary>
        /// Prepare an empty application domain evidence to ensure work with isolated storage
        /// </summary>
        private static void PrepareAppDomainEvidence()
        {
            var currentAppDomain = System.Threading.Thread.GetDomain();
            // Reading Evidence forces the domain to build it before the probe below.
            var ignore = currentAppDomain.Evidence;
            try
            {
                // Probe: throws when the domain evidence cannot back a per-user isolated store.
                System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForDomain();
            }
            catch (Exception)
            {
                // Evidence is not valid or malformed
                try
                {
                    // Build custom evidence
                    System.Security.Policy.Evidence evidence = new System.Security.Policy.Evidence();
                    // AddHost, the older form of AddHostEvidence, as Mono (where the tests run) has only it.
                    evidence.AddHost(new System.Security.Policy.Zone(System.Security.SecurityZone.MyComputer));
                    // Set new evidence to call domain
                    AppDomain currentDomain = System.Threading.Thread.GetDomain();
                    // The private field is set by reflection; if it is absent, the exception is
                    // swallowed below and the domain keeps its evidence.
                    System.Reflection.FieldInfo fieldInfo = currentDomain.GetType().GetField("_Evidence", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    fieldInfo.SetValue(currentDomain, evidence);
                    // Check evidence works
                    ignore = System.Threading.Thread.GetDomain().Evidence;
                    // Repeats the probe; a second failure is ignored and the add-in continues
                    // without repaired evidence.
                    System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForDomain();
                }
                catch (Exception)
                {
                    // Ignore
                }
            }
        }

        public abstract void UpdateRibbon(NetOffice.WordApi.Document wordDoc);
    }
}
