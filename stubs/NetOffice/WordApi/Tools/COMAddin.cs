// Stand-in for Word's object model (NetOffice): the COM add-in base class. Word's part - loading
// the add-in, handing it the application, reading its ribbon XML, calling ribbon callbacks - is
// done by a host program through Connect, Disconnect, GetCustomUI and InvokeRibbonCallback.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Tools;
using NetOffice.Tools;

namespace NetOffice.WordApi.Tools
{
    public class COMAddin
    {
        public COMAddin()
        {
            TaskPanes = new CustomTaskPaneCollection();
        }

        /// <summary>The Word application the add-in is connected to.</summary>
        public Application Application { get; private set; }

        public CustomTaskPaneCollection TaskPanes { get; }

        public ICTPFactory TaskPaneFactory { get; set; }

        /// <summary>The loaded ribbon (set when the host loads the ribbon XML).</summary>
        public IRibbonUI RibbonUI { get; set; }

        public event OnConnectionEventHandler OnConnection;

        public event OnDisconnectionEventHandler OnDisconnection;

        /// <summary>
        /// Connects the add-in to <paramref name="application"/> as Word does on load: lists it in
        /// COMAddIns, raises OnConnection (AddInInst is that COMAddIns entry), then reads the ribbon
        /// XML and calls its onLoad callback with the new RibbonUI.
        /// </summary>
        public void Connect(Application application, ext_ConnectMode connectMode = ext_ConnectMode.ext_cm_Startup)
        {
            Application = application ?? throw new ArgumentNullException(nameof(application));
            GlobalHelperModules.GlobalModule.Application = application;
            TaskPaneFactory = new ICTPFactory(application, () => application.DocumentList.Count > 0 ? application.ActiveWindow : null);
            var entry = application.COMAddIns.Items.FirstOrDefault(a => a.ProgId == ProgIdOf(GetType()));
            if (entry == null)
                entry = application.COMAddIns.Add(ProgIdOf(GetType()), DescriptionOf(GetType()), this, OnConnectChanged);
            entry.Object = this;
            entry.ConnectChanged = OnConnectChanged;
            entry.SetConnected(true);

            // As in NetOffice, an exception thrown by a handler does not stop the add-in from loading.
            Array custom = new object[0];
            try
            {
                OnConnection?.Invoke(application, connectMode, entry, ref custom);
            }
            catch (Exception e)
            {
                ConnectionError = e;
            }
            LoadRibbon();
        }

        /// <summary>The exception an OnConnection handler threw, if any.</summary>
        public Exception ConnectionError { get; private set; }

        /// <summary>Disconnects the add-in as Word does when it unloads it: raises OnDisconnection.</summary>
        public void Disconnect(ext_DisconnectMode removeMode = ext_DisconnectMode.ext_dm_UserClosed)
        {
            if (Application == null)
                return;
            Array custom = new object[0];
            OnDisconnection?.Invoke(removeMode, ref custom);
            // Found by ProgId: the add-in may have set its entry's Object to what it exposes to other add-ins.
            Application.COMAddIns.Items.FirstOrDefault(a => a.ProgId == ProgIdOf(GetType()))?.SetConnected(false);
        }

        /// <summary>The ribbon XML: the embedded resource named by the class's CustomUI attribute.</summary>
        public virtual string GetCustomUI(string ribbonID)
        {
            var attribute = GetType().GetCustomAttributes(typeof(CustomUIAttribute), true).OfType<CustomUIAttribute>().FirstOrDefault();
            if (attribute == null)
                return null;
            for (var type = GetType(); type != null && type != typeof(COMAddin); type = type.BaseType)
            {
                var assembly = type.Assembly;
                var names = assembly.GetManifestResourceNames();
                var name = names.FirstOrDefault(n => n == attribute.Value)
                           ?? names.FirstOrDefault(n => n.EndsWith("." + attribute.Value, StringComparison.OrdinalIgnoreCase))
                           ?? names.FirstOrDefault(n => string.Equals(n, attribute.Value, StringComparison.OrdinalIgnoreCase));
                if (name == null)
                    continue;
                using (var stream = assembly.GetManifestResourceStream(name))
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
            return null;
        }

        /// <summary>
        /// Calls the ribbon callback <paramref name="callbackName"/> as Office does: with a control of
        /// id <paramref name="controlId"/> (its Context the active window) followed by <paramref name="args"/>
        /// (e.g. the pressed state of a toggle button). Returns what the callback returns.
        /// </summary>
        public object InvokeRibbonCallback(string callbackName, string controlId, params object[] args)
        {
            var context = Application != null && Application.DocumentList.Count > 0 ? Application.ActiveWindow : null;
            var control = new RibbonControl(controlId, context);
            var parameters = new object[] { control }.Concat(args ?? new object[0]).ToArray();
            var method = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == callbackName && m.GetParameters().Length == parameters.Length)
                ?? throw new MissingMethodException(GetType().FullName, callbackName);
            try
            {
                return method.Invoke(this, parameters);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                global::System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // Office reads the ribbon after OnConnection and hands the onLoad callback the ribbon.
        private void LoadRibbon()
        {
            var xml = GetCustomUI("Microsoft.Word.Document");
            if (xml == null)
                return;
            var ribbon = new IRibbonUI();
            RibbonUI = ribbon;
            var onLoad = Regex.Match(xml, @"<(?:\w+:)?customUI\b[^>]*\bonLoad\s*=\s*[""']([^""']+)[""']");
            if (!onLoad.Success)
                return;
            var method = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == onLoad.Groups[1].Value && m.GetParameters().Length == 1);
            method?.Invoke(this, new object[] { ribbon });
        }

        private void OnConnectChanged(bool connect)
        {
            if (connect)
                Connect(Application, ext_ConnectMode.ext_cm_AfterStartup);
            else
                Disconnect(ext_DisconnectMode.ext_dm_UserClosed);
        }

        internal static string ProgIdOf(Type type) =>
            type.GetCustomAttributes(typeof(ProgIdAttribute), false).OfType<ProgIdAttribute>().FirstOrDefault()?.Value ?? type.FullName;

        private static string DescriptionOf(Type type) =>
            type.GetCustomAttributes(typeof(COMAddinAttribute), true).OfType<COMAddinAttribute>().FirstOrDefault()?.Description;

        internal static bool LoadsAtStartup(Type type) =>
            (type.GetCustomAttributes(typeof(COMAddinAttribute), true).OfType<COMAddinAttribute>().FirstOrDefault()?.LoadBehavior ?? 3) == 3;

        // A Word instance starting: the registered add-in is listed, and connected when it loads at startup.
        internal static void List(Application application, Type type, bool connect)
        {
            if (connect)
            {
                ((COMAddin)Activator.CreateInstance(type)).Connect(application);
                return;
            }
            application.COMAddIns.Add(ProgIdOf(type), DescriptionOf(type), null, on =>
            {
                if (!on)
                    return;
                var addin = (COMAddin)Activator.CreateInstance(type);
                addin.Connect(application, ext_ConnectMode.ext_cm_AfterStartup);
            });
        }
    }
}
