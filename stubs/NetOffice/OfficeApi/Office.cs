// Stand-in for Word's object model (NetOffice): the Office types Word hands out - ribbon, COM add-in
// list, command bars, document properties. Plain objects in memory; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NetOffice.OfficeApi.Enums;

namespace NetOffice.OfficeApi
{
    /// <summary>The ribbon control a callback is raised for.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
    }

    /// <summary>A ribbon control a host program passes to a ribbon callback.</summary>
    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, object context = null)
        {
            Id = id;
            Context = context;
        }

        public string Id { get; }
        public object Context { get; }
    }

    /// <summary>The loaded ribbon; records what the add-in asked to refresh or show.</summary>
    public class IRibbonUI : COMObject
    {
        public IRibbonUI() : base(null)
        {
        }

        /// <summary>Ids passed to InvalidateControl, and null for each Invalidate, in call order.</summary>
        public List<string> Invalidated { get; } = new List<string>();

        public string ActiveTabId { get; private set; }

        /// <summary>
        /// Only records the call. No ribbon callbacks run again, unlike Office, which queries them
        /// anew after an invalidation.
        /// </summary>
        public void Invalidate() => Invalidated.Add(null);

        public void InvalidateControl(string controlID) => Invalidated.Add(controlID);

        public void ActivateTab(string controlID) => ActiveTabId = controlID;
    }

    /// <summary>An entry of Application.COMAddIns.</summary>
    public class COMAddIn : COMObject
    {
        private bool _connect;

        internal COMAddIn(COMObject parent, string progId, string description, object instance, Action<bool> connectChanged) : base(parent)
        {
            ProgId = progId;
            Description = description;
            Object = instance;
            ConnectChanged = connectChanged;
        }

        // Connects or disconnects the add-in when Connect is set.
        internal Action<bool> ConnectChanged;

        public string ProgId { get; }
        public string Description { get; set; }
        public object Object { get; set; }

        /// <summary>Setting it connects or disconnects the add-in, as Word does.</summary>
        public bool Connect
        {
            get => _connect;
            set
            {
                if (_connect == value)
                    return;
                _connect = value;
                ConnectChanged?.Invoke(value);
            }
        }

        internal void SetConnected(bool connected) => _connect = connected;
    }

    public class COMAddIns : COMObject, IEnumerable<COMAddIn>
    {
        internal readonly List<COMAddIn> Items = new List<COMAddIn>();

        internal COMAddIns(COMObject parent) : base(parent)
        {
        }

        public int Count => Items.Count;

        // Word lists every registered add-in.
        internal COMAddIn Add(string progId, string description, object instance, Action<bool> connectChanged)
        {
            Items.RemoveAll(a => a.ProgId == progId);
            var addIn = new COMAddIn(this, progId, description, instance, connectChanged);
            Items.Add(addIn);
            return addIn;
        }

        public IEnumerator<COMAddIn> GetEnumerator() => Items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // ---- command bars (context menus) ----

    public delegate void CommandBarButton_ClickEventHandler(CommandBarButton ctrl, ref bool cancelDefault);

    public class _CommandBars : COMObject
    {
        private readonly List<CommandBar> _bars = new List<CommandBar>();

        internal _CommandBars(COMObject parent) : base(parent)
        {
        }

        public CommandBar ActiveMenuBar => this["Menu Bar"];

        /// <summary>A bar by name (Word's built-in bars exist from the start) or 1-based index.</summary>
        public CommandBar this[object index]
        {
            get
            {
                if (!(index is string name))
                    return _bars[Convert.ToInt32(index) - 1];
                var bar = _bars.FirstOrDefault(b => b.Name == name);
                // A name with no bar adds a new empty bar here, whereas Office raises an error for
                // it.
                if (bar == null)
                    _bars.Add(bar = new CommandBar(this, name));
                return bar;
            }
        }
    }

    public class CommandBars : _CommandBars
    {
        internal CommandBars(COMObject parent) : base(parent)
        {
        }
    }

    public class CommandBar : COMObject
    {
        internal CommandBar(COMObject parent, string name) : base(parent)
        {
            Name = name;
            Controls = new CommandBarControls(this);
        }

        internal string Name { get; }

        public CommandBarControls Controls { get; }

        /// <summary>Finds a control by id and/or tag; a built-in button asked for by id is always there.</summary>
        public CommandBarControl FindControl(object type = null, object id = null, object tag = null, object visible = null, object recursive = null)
        {
            int? wantedId = id is int i ? i : (int?)null;
            string wantedTag = tag as string;
            var found = Controls.Items.FirstOrDefault(c => (wantedId == null || c.Id == wantedId) && (wantedTag == null || c.Tag == wantedTag));
            // An id that is not on the bar adds a new button and returns it, whereas Office
            // returns null when no control matches.
            if (found == null && wantedId != null && wantedTag == null)
                found = Controls.AddControl(wantedId.Value, null, temporary: false);
            return found;
        }

        public void Reset() => Controls.Items.RemoveAll(c => c.Temporary);

        public void Delete() => IsDisposed = true;
    }

    public class CommandBarControls : COMObject, IEnumerable<CommandBarControl>
    {
        internal readonly List<CommandBarControl> Items = new List<CommandBarControl>();

        internal CommandBarControls(CommandBar parent) : base(parent)
        {
        }

        public int Count => Items.Count;

        /// <summary>1-based index or caption.</summary>
        public CommandBarControl this[object index]
        {
            get
            {
                if (index is string caption)
                    return Items.FirstOrDefault(c => c.Caption == caption) ?? throw new ArgumentException("The requested member of the collection does not exist.");
                return Items[Convert.ToInt32(index) - 1];
            }
        }

        public CommandBarControl Add(object type = null, object id = null, object parameter = null, object before = null, object temporary = null)
            => AddControl(id is int i ? i : 1, before is int b ? b : (int?)null, temporary is bool t && t);

        internal CommandBarControl AddControl(int id, int? before, bool temporary)
        {
            var control = new CommandBarButton(this) { Id = id, Temporary = temporary };
            int at = before.HasValue ? Math.Max(0, Math.Min(Items.Count, before.Value - 1)) : Items.Count;
            Items.Insert(at, control);
            return control;
        }

        internal int IndexOf(CommandBarControl control) => Items.IndexOf(control) + 1;

        public IEnumerator<CommandBarControl> GetEnumerator() => Items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CommandBarControl : COMObject
    {
        internal CommandBarControl(CommandBarControls parent) : base(parent)
        {
        }

        private CommandBarControls Owner => (CommandBarControls)ParentObject;

        public int Id { get; internal set; }
        public int Index => Owner.IndexOf(this);
        public string Caption { get; set; }
        public string Tag { get; set; }
        public bool Enabled { get; set; } = true;
        internal bool Temporary { get; set; }

        public void Delete() => Owner.Items.Remove(this);

        /// <summary>
        /// Does nothing in this stub, whereas Office restores a built-in control to its original
        /// state.
        /// </summary>
        public void Reset()
        {
        }

        /// <summary>Runs the control, as a click does.</summary>
        public virtual void Execute()
        {
        }
    }

    public class _CommandBarButton : CommandBarControl
    {
        internal _CommandBarButton(CommandBarControls parent) : base(parent)
        {
        }

        public int FaceId { get; set; }
        public stdole.Picture Picture { get; set; }
        public MsoButtonStyle Style { get; set; }
    }

    public class CommandBarButton : _CommandBarButton
    {
        internal CommandBarButton(CommandBarControls parent) : base(parent)
        {
        }

        public event CommandBarButton_ClickEventHandler ClickEvent;

        /// <summary>Raises ClickEvent, as a click on the button does; returns CancelDefault.</summary>
        public bool RaiseClickEvent()
        {
            bool cancelDefault = false;
            ClickEvent?.Invoke(this, ref cancelDefault);
            return cancelDefault;
        }

        public override void Execute() => RaiseClickEvent();
    }

    // ---- document properties ----

    public class DocumentProperties : COMObject, IEnumerable<DocumentProperty>
    {
        internal readonly List<DocumentProperty> Items = new List<DocumentProperty>();

        internal DocumentProperties(COMObject parent) : base(parent)
        {
        }

        public int Count => Items.Count;

        /// <summary>By name or 1-based index.</summary>
        public DocumentProperty this[object index] => index is string name
            ? Items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("Invalid procedure call or argument")
            : Items[Convert.ToInt32(index) - 1];

        public DocumentProperty Add(string name, bool linkToContent, object type = null, object value = null, object linkSource = null)
        {
            if (Items.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("A property with this name already exists.");
            var property = new DocumentProperty(this, name, type is MsoDocProperties t ? t : MsoDocProperties.msoPropertyTypeString, value);
            Items.Add(property);
            return property;
        }

        internal void Set(string name, object value)
        {
            var property = Items.FirstOrDefault(p => p.Name == name);
            if (property == null)
                Items.Add(new DocumentProperty(this, name, MsoDocProperties.msoPropertyTypeString, value));
            else
                property.Value = value;
        }

        public IEnumerator<DocumentProperty> GetEnumerator() => Items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DocumentProperty : COMObject
    {
        internal DocumentProperty(DocumentProperties parent, string name, MsoDocProperties type, object value) : base(parent)
        {
            Name = name;
            Type = type;
            Value = value;
        }

        public string Name { get; set; }
        public MsoDocProperties Type { get; set; }
        public object Value { get; set; }

        public int Delete()
        {
            ((DocumentProperties)ParentObject).Items.Remove(this);
            return 0;
        }
    }
}

namespace NetOffice.OfficeApi.Enums
{
    public enum MsoButtonStyle
    {
        msoButtonIconAndCaption = 3
    }

    public enum MsoControlType
    {
        msoControlButton = 1
    }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionRight = 2
    }

    public enum MsoCTPDockPositionRestrict
    {
        msoCTPDockPositionRestrictNone = 0
    }

    public enum MsoDocProperties
    {
        msoPropertyTypeString = 4
    }

    public enum MsoCustomXMLNodeType
    {
        msoCustomXMLNodeElement = 1,
        msoCustomXMLNodeAttribute = 2,
        msoCustomXMLNodeText = 3,
        msoCustomXMLNodeCData = 4,
        msoCustomXMLNodeProcessingInstruction = 7,
        msoCustomXMLNodeComment = 8,
        msoCustomXMLNodeDocument = 9
    }
}

namespace NetOffice.OfficeApi.Tools.Utils
{
    // Imported by callers; nothing of it is used.
    internal static class NamespaceMarker
    {
    }
}

namespace stdole
{
    /// <summary>OLE picture (stdole type library).</summary>
    public interface Picture
    {
    }

    public interface StdPicture : Picture
    {
    }
}
