// Stand-in for Word's object model (NetOffice): custom task panes. A pane is an object holding the
// user control Word would host (created from the type named by the ProgId); nothing is shown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NetOffice.OfficeApi.Enums;

namespace NetOffice.OfficeApi
{
    public delegate void CustomTaskPane_VisibleStateChangeEventHandler(_CustomTaskPane customTaskPaneInst);

    /// <summary>Creates task panes; Word hands it to the add-in when it connects.</summary>
    public class ICTPFactory : COMObject
    {
        private readonly Func<object> _activeWindow;

        public ICTPFactory(COMObject parent, Func<object> activeWindow) : base(parent)
        {
            _activeWindow = activeWindow;
        }

        // The panes created so far (deleted ones drop out).
        internal readonly List<CustomTaskPane> Panes = new List<CustomTaskPane>();

        /// <summary>Creates the pane; its control is a new instance of the type whose full name is <paramref name="ctpAxID"/>.</summary>
        public _CustomTaskPane CreateCTP(string ctpAxID, string title, object ctpParentWindow = null)
        {
            var pane = new CustomTaskPane(this, title, ctpParentWindow ?? _activeWindow?.Invoke(), CreateControl(ctpAxID));
            Panes.Add(pane);
            return pane;
        }

        private static object CreateControl(string typeName)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(typeName, false))
                .FirstOrDefault(t => t != null)
                ?? throw new System.Runtime.InteropServices.COMException("The control " + typeName + " is not registered.");
            try
            {
                return Activator.CreateInstance(type);
            }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    public class _CustomTaskPane : COMObject
    {
        private bool _visible;

        internal _CustomTaskPane(ICTPFactory parent, string title, object window, object contentControl) : base(parent)
        {
            Title = title;
            Window = window;
            ContentControl = contentControl;
        }

        public string Title { get; }

        /// <summary>The Word window the pane belongs to; null once the pane is deleted.</summary>
        public object Window { get; private set; }

        public object ContentControl { get; private set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;

        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

        /// <summary>Setting it raises VisibleStateChangeEvent when the state changes.</summary>
        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                (this as CustomTaskPane)?.RaiseVisibleStateChangeEvent();
            }
        }

        public void Delete()
        {
            ((ICTPFactory)ParentObject).Panes.Remove((CustomTaskPane)this);
            (ContentControl as IDisposable)?.Dispose();
            ContentControl = null;
            Window = null;
            _visible = false;
            IsDisposed = true;
        }
    }

    public class CustomTaskPane : _CustomTaskPane
    {
        internal CustomTaskPane(ICTPFactory parent, string title, object window, object contentControl)
            : base(parent, title, window, contentControl)
        {
        }

        public event CustomTaskPane_VisibleStateChangeEventHandler VisibleStateChangeEvent;

        public void RaiseVisibleStateChangeEvent() => VisibleStateChangeEvent?.Invoke(this);
    }
}

namespace NetOffice.OfficeApi.Tools
{
    /// <summary>What an add-in declares about a task pane; the add-in creates the pane itself and stores it in Pane.</summary>
    public class TaskPaneInfo
    {
        internal TaskPaneInfo(Type type, string title)
        {
            Type = type;
            Title = title;
        }

        public string Title { get; set; }
        public Type Type { get; }
        public CustomTaskPane Pane { get; set; }
        public bool Visible { get; set; }
        public int Width { get; set; }
        public MsoCTPDockPosition DockPosition { get; set; }
        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
        public object[] Arguments { get; set; }
        public bool IsLoaded { get; set; }

        /// <summary>Copies the declared settings onto the pane.</summary>
        public void AssignEvents()
        {
            if (Pane == null)
                return;
            if (Width > 0)
                Pane.Width = Width;
            Pane.DockPosition = DockPosition;
            Pane.DockPositionRestrict = DockPositionRestrict;
        }
    }

    public class CustomTaskPaneCollection : IEnumerable<TaskPaneInfo>
    {
        private readonly List<TaskPaneInfo> _items = new List<TaskPaneInfo>();

        public TaskPaneInfo Add(Type taskPaneType, string title)
        {
            var info = new TaskPaneInfo(taskPaneType, title);
            _items.Add(info);
            return info;
        }

        public IEnumerator<TaskPaneInfo> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
