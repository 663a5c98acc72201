// Stand-in for Word's object model (NetOffice): the Word application, held in memory. It keeps
// the open documents and their windows, the selection, command bars, templates and the COM
// add-ins registered with it; its events are raised by the document operations that raise them
// in Word and can be raised by a host program through the public Raise methods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NetOffice.OfficeApi;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    /// <summary>
    /// Activate and ScreenRefresh do nothing, one Selection is shared by all documents, and the
    /// public Raise methods have no counterpart in Word's object model.
    /// </summary>
    public delegate void Application_DocumentBeforeCloseEventHandler(Document doc, ref bool cancel);
    public delegate void Application_DocumentBeforeSaveEventHandler(Document doc, ref bool saveAsUI, ref bool cancel);
    public delegate void Application_DocumentOpenEventHandler(Document doc);
    public delegate void Application_NewDocumentEventHandler(Document doc);
    public delegate void Application_QuitEventHandler();
    public delegate void Application_WindowBeforeRightClickEventHandler(Selection sel, ref bool cancel);
    public delegate void Application_WindowDeactivateEventHandler(Document doc, Window wn);
    public delegate void Application_WindowSelectionChangeEventHandler(Selection sel);

    public class _Application : COMObject
    {
        internal readonly List<Document> DocumentList = new List<Document>();
        internal int NewDocumentCount;
        private Document _active;

        internal _Application() : base(null)
        {
            Selection = new Selection((Application)this);
            Documents = new Documents((Application)this);
            Windows = new Windows((Application)this);
            COMAddIns = new COMAddIns(this);
            CommandBars = new CommandBars(this);
            TemplateList = new Templates((Application)this);
            Options = new Options(this);
            System = new System(this);
            UndoRecord = new UndoRecord(this);
        }

        internal readonly Templates TemplateList;

        public Application Application => (Application)this;

        public Documents Documents { get; }

        public Windows Windows { get; }

        public Selection Selection { get; }

        public COMAddIns COMAddIns { get; }

        public CommandBars CommandBars { get; }

        public Templates Templates => TemplateList;

        public Options Options { get; }

        public System System { get; }

        public UndoRecord UndoRecord { get; }

        /// <summary>
        /// This stub fixes Version at "16.0" and lets it be set, whereas Word's Version is
        /// read-only and reports the installed Word.
        /// </summary>
        public string Version { get; set; } = "16.0";

        public string Caption { get; set; } = "Word";

        public string UserName { get; set; } = Environment.UserName;

        public string StatusBar { get; set; }

        public bool Visible { get; set; }

        public bool ScreenUpdating { get; set; } = true;

        public WdAlertLevel DisplayAlerts { get; set; } = WdAlertLevel.wdAlertsAll;

        public WdWindowState WindowState { get; set; }

        /// <summary>The text Selection.Paste inserts (Word's clipboard); a host program sets it.</summary>
        public string ClipboardText { get; set; }

        public Document ActiveDocument => _active ?? throw new COMException("This command is not available because no document is open.");

        public Window ActiveWindow => ActiveDocument.Window;

        /// <summary>
        /// Empty in this stub, whereas Word brings its window to the front.
        /// </summary>
        public void Activate()
        {
        }

        /// <summary>
        /// Empty in this stub, whereas Word redraws its screen.
        /// </summary>
        public void ScreenRefresh()
        {
        }

        /// <summary>Closes every document (saving them when <paramref name="saveChanges"/> says so), disconnects the add-ins and ends the instance.</summary>
        public void Quit(object saveChanges = null, object originalFormat = null, object routeDocument = null)
        {
            if (IsDisposed)
                return;
            ((Application)this).RaiseQuitEvent();
            // Only a bool true saves here. A WdSaveOptions value such as wdSaveChanges, or no
            // argument at all, closes each document unsaved, whereas Word saves or prompts as that
            // value says.
            foreach (var document in DocumentList.ToList())
                document.Close(saveChanges is bool b && b);
            foreach (var addIn in COMAddIns.Items.Where(a => a.Connect).ToList())
                ((Application)this).DisconnectAddIn(addIn);
            Application.Instances.Remove((Application)this);
            IsDisposed = true;
        }

        internal void Add(Document document, bool activate)
        {
            DocumentList.Add(document);
            if (activate || _active == null)
                Activate(document);
        }

        internal void Remove(Document document)
        {
            ((Application)this).RaiseWindowDeactivateEvent(document, document.Window);
            DocumentList.Remove(document);
            if (_active == document)
            {
                _active = null;
                var next = DocumentList.LastOrDefault();
                if (next != null)
                    Activate(next);
            }
        }

        internal void Activate(Document document)
        {
            if (_active == document)
                return;
            var previous = _active;
            _active = document;
            if (previous != null)
                ((Application)this).RaiseWindowDeactivateEvent(previous, previous.Window);
            // One Selection serves every document and moves to the start of the newly active one.
            // Word keeps a selection per window and restores it when that window is active again.
            if (Selection.StoryRef == null || Selection.Document != document)
                Selection.SetTo(new Range(document.Main, 0, 0, document));
        }
    }

    public class Application : _Application
    {
        internal static readonly List<Application> Instances = new List<Application>();
        private static readonly List<Type> s_registeredAddIns = new List<Type>();

        /// <summary>Starts a Word instance; the add-ins registered with <see cref="RegisterAddIn"/> are listed in COMAddIns, and those loading at startup are connected.</summary>
        public Application()
        {
            lock (Instances)
                Instances.Add(this);
            foreach (var type in s_registeredAddIns.ToList())
                Tools.COMAddin.List(this, type, connect: Tools.COMAddin.LoadsAtStartup(type));
        }

        public event Application_DocumentBeforeCloseEventHandler DocumentBeforeCloseEvent;
        public event Application_DocumentBeforeSaveEventHandler DocumentBeforeSaveEvent;
        public event Application_DocumentOpenEventHandler DocumentOpenEvent;
        public event Application_NewDocumentEventHandler NewDocumentEvent;
        public event Application_QuitEventHandler QuitEvent;
        public event Application_WindowBeforeRightClickEventHandler WindowBeforeRightClickEvent;
        public event Application_WindowDeactivateEventHandler WindowDeactivateEvent;
        public event Application_WindowSelectionChangeEventHandler WindowSelectionChangeEvent;

        /// <summary>Registers a COM add-in class (as setup does in the registry): Word instances started afterwards list it and, with load behaviour 3, connect it.</summary>
        public static void RegisterAddIn(Type addInType)
        {
            if (!s_registeredAddIns.Contains(addInType))
                s_registeredAddIns.Add(addInType);
        }

        /// <summary>The running Word instances.</summary>
        public static Application[] GetActiveInstances()
        {
            lock (Instances)
                return Instances.ToArray();
        }

        public static Application GetActiveInstance(bool throwExceptionIfNotFound = false)
        {
            var instance = GetActiveInstances().FirstOrDefault();
            if (instance == null && throwExceptionIfNotFound)
                throw new COMException("Word is not running.");
            return instance;
        }

        /// <summary>Returns the handlers' Cancel.</summary>
        public bool RaiseDocumentBeforeCloseEvent(Document doc)
        {
            bool cancel = false;
            DocumentBeforeCloseEvent?.Invoke(doc, ref cancel);
            return cancel;
        }

        /// <summary>Returns the handlers' Cancel.</summary>
        public bool RaiseDocumentBeforeSaveEvent(Document doc, ref bool saveAsUI)
        {
            bool cancel = false;
            DocumentBeforeSaveEvent?.Invoke(doc, ref saveAsUI, ref cancel);
            return cancel;
        }

        public void RaiseDocumentOpenEvent(Document doc) => DocumentOpenEvent?.Invoke(doc);

        public void RaiseNewDocumentEvent(Document doc) => NewDocumentEvent?.Invoke(doc);

        public void RaiseQuitEvent() => QuitEvent?.Invoke();

        /// <summary>Raises WindowBeforeRightClickEvent for the selection; returns the handlers' Cancel.</summary>
        public bool RaiseWindowBeforeRightClickEvent()
        {
            bool cancel = false;
            WindowBeforeRightClickEvent?.Invoke(Selection, ref cancel);
            return cancel;
        }

        public void RaiseWindowDeactivateEvent(Document doc, Window window) => WindowDeactivateEvent?.Invoke(doc, window);

        /// <summary>Raises WindowSelectionChangeEvent, as Word does when the user moves the selection.</summary>
        public void RaiseWindowSelectionChangeEvent() => WindowSelectionChangeEvent?.Invoke(Selection);

        internal void DisconnectAddIn(COMAddIn addIn) => addIn.Connect = false;
    }

    public class Options : COMObject
    {
        internal Options(COMObject parent) : base(parent)
        {
        }

        public bool CheckGrammarAsYouType { get; set; } = true;
        public bool CheckSpellingAsYouType { get; set; } = true;
    }

    public class System : COMObject
    {
        internal System(COMObject parent) : base(parent)
        {
        }

        public WdCursorType Cursor { get; set; } = WdCursorType.wdCursorNormal;
    }

    /// <summary>Custom undo records: only whether one is open is kept, there is no undo history.</summary>
    public class UndoRecord : COMObject
    {
        internal UndoRecord(COMObject parent) : base(parent)
        {
        }

        public bool IsRecordingCustomRecord { get; private set; }

        public string CustomRecordName { get; private set; }

        public void StartCustomRecord(object name = null)
        {
            IsRecordingCustomRecord = true;
            CustomRecordName = name as string ?? string.Empty;
        }

        public void EndCustomRecord()
        {
            IsRecordingCustomRecord = false;
            CustomRecordName = string.Empty;
        }
    }
}

namespace NetOffice.WordApi.GlobalHelperModules
{
    public static class GlobalModule
    {
        /// <summary>The Word instance the add-ins run in (the one last connected, else the first running).</summary>
        public static Application Application
        {
            get => _application != null && !_application.IsDisposed ? _application : Application.GetActiveInstance();
            internal set => _application = value;
        }

        private static Application _application;
    }
}
