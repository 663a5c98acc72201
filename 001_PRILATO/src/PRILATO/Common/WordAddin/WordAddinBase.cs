/*
 * Abstract base for the Word COM add-in. It records the one live instance for other code to reach,
 * logs the process and Word environment on connection, and routes every Fluent Ribbon callback to
 * a handler chosen by the control's Id. Action callbacks report an unknown Id to the user. Getter
 * callbacks fall back to null or false and turn handler exceptions into those defaults.
 */
using PRILATO.Common.Utils;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.OfficeApi.Tools;
using NetOffice.Tools;
using NetOffice.WordApi;
using NetOffice.WordApi.Tools;
using System;
using System.Drawing;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Threading;

namespace PRILATO.Common.WordAddin
{

    /// <summary>
    /// A NetOffice addin that enables binding to the Ribbon user interface
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public abstract class WordAddinBase : NetOffice.WordApi.Tools.COMAddin
    {
        /// <summary>
        /// Each concrete add-in supplies its own COM ProgId.
        /// </summary>
        public abstract string ProgId { get; }

        /// <summary>
        /// Re-expose the base add-in's task panes, task pane factory and Word application under
        /// this type.
        /// </summary>
        public new CustomTaskPaneCollection TaskPanes => base.TaskPanes;
        public new ICTPFactory TaskPaneFactory => base.TaskPaneFactory;
        public new NetOffice.WordApi.Application Application => base.Application;

        /// <summary>
        /// Static handle used by code such as WordAppLockScreen to reach the Word application. It
        /// holds the most recently constructed add-in.
        /// </summary>
        public static WordAddinBase Instance { get; private set; }

        public WordAddinBase()
        {
            // Instance is assigned before anything else runs, so any code triggered during
            // construction can already reach it.
            Instance = this;
            PrepareAppDomainEvidence();

            // The handler runs when Word connects the add-in, which is when Application becomes
            // available for the log call.
            base.OnConnection += WordAddinBase_OnConnection;
        }


        private void WordAddinBase_OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            Logger.LogHelper.LogInfoMsg("zh_CN_os: Is64BitProcess={0},OSVersion={1}, LanguageName={2}", Environment.Is64BitProcess, Environment.OSVersion.VersionString, CultureInfo.CurrentCulture.DisplayName);

            Logger.LogHelper.LogInfoMsg("zh_CN_o: Visible={0}, Version={1}", Application.Visible.ToString(), Application.Version);
        }




        #region 修复不是Visible状态时收到的报错问题

        /// <summary>
        /// Checks whether a per-domain isolated storage store can be opened. If that throws, it
        /// gives the AppDomain evidence for the MyComputer zone and tries again.
        /// </summary>
        private static void PrepareAppDomainEvidence()
        {
            var evidence = Thread.GetDomain().Evidence;
            try
            {
                var store = IsolatedStorageFile.GetUserStoreForDomain();
            }
            catch (Exception)
            {
                try
                {
                    Evidence accessEvidence = new Evidence();
                    // AddHost, the older form of AddHostEvidence, as Mono (where the tests run) has only it.
                    accessEvidence.AddHost(new Zone(System.Security.SecurityZone.MyComputer));

                    AppDomain domain = Thread.GetDomain();
                    // Writes the new evidence into the AppDomain's non-public _InternalEvidence
                    // field by reflection. If the field is absent, the resulting exception is
                    // swallowed by the catch below.
                    FieldInfo field = domain.GetType().GetField("_InternalEvidence", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    field.SetValue(domain, accessEvidence);

                    //域证据里面终于有了电脑安全区域的访问权限
                    var evidence2 = Thread.GetDomain().Evidence;
                    // Retries the store with the new evidence. A second failure is ignored and the
                    // add-in carries on.
                    var store = IsolatedStorageFile.GetUserStoreForDomain();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion



        #region Handle callback from Fluent Ribbon XML

        /// <summary>
        /// Handle universal ribbon action
        /// </summary>
        public void OnRibbonAction(IRibbonControl control)
        {
            // Every ribbon control shares this one callback. The handler is chosen by control.Id,
            // so each Id in the ribbon XML needs a registered handler.
            RibbonHandlerBase handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    handler.OnRibbonAction(control, null);
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex);
                }
            }
            else
            {
                // An unregistered Id is reported to the user rather than thrown back to Word.
                MessageBoxHelper.Show($"您所点击的Id：{control.Id}尚未定义OnRibbonEventHandler，无法处理该事件，请联系开发人员！");
            }


        }

        public void OnToggleRibbonAction(IRibbonControl control, bool pressed)
        {
            RibbonHandlerBase handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    // Toggle controls reuse the same handler method and pass the pressed state as
                    // the second argument. Unlike OnRibbonAction, exceptions here are not logged.
                    handler.OnRibbonAction(control, pressed);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                MessageBoxHelper.Show($"您所点击的Id：{control.Id}尚未定义OnRibbonEventHandler，无法处理该事件，请联系开发人员！");
            }
        }


        /// <summary>
        /// The getters below return null or false both for an unknown Id and when the handler
        /// throws, so the ribbon gets a default instead of an error.
        /// </summary>
        public Bitmap GetImage(IRibbonControl control)
        {
            RibbonHandlerBase handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    return handler.GetImage(control);

                }
                catch (Exception)
                {
                    return null;
                }
            }

            return null;
        }

        public bool GetEnabled(IRibbonControl control)
        {
            RibbonHandlerBase handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    return handler.GetEnabled(control);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;

        }

        public bool GetPressed(IRibbonControl control)
        {
            RibbonHandlerBase handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    return handler.GetPressed(control);

                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }


        public string GetLabel(IRibbonControl control)
        {
            RibbonHandlerBase handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    return handler.GetLabel(control);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return null;
        }

        #endregion
    }
}
