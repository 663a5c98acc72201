// Stand-in for Word's object model (NetOffice): content controls anchored in the story text, their
// list entries and XML mappings, building blocks and templates. In memory only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using NetOffice.OfficeApi;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    /// <summary>What a content control is, apart from where it stands; copied with the control.</summary>
    internal sealed class ControlProps
    {
        public string Id;
        public WdContentControlType Type;
        public string Tag;
        public string Title;
        public bool Checked;
        public string CheckedSymbol = "\u2612";
        public string UncheckedSymbol = "\u2610";
        public string PlaceholderText = "Click or tap here to enter text.";
        public bool LockContentControl;
        public bool LockContents;
        public WdContentControlAppearance Appearance;
        public List<KeyValuePair<string, string>> Entries = new List<KeyValuePair<string, string>>();
        // XML mapping, resolved against the document's custom XML parts.
        public string MapXPath;
        public string MapPrefixMappings;
        public string MapStoreItemId;

        public ControlProps Clone()
        {
            var copy = (ControlProps)MemberwiseClone();
            copy.Entries = new List<KeyValuePair<string, string>>(Entries);
            return copy;
        }
    }

    public class ContentControl : COMObject
    {
        private static long s_order;
        private bool _syncing;

        internal ContentControl(Story story, Anchor anchor, ControlProps props) : base(story.Document)
        {
            StoryRef = story;
            Anchor = anchor;
            Anchor.Control = this;
            Props = props;
            Order = global::System.Threading.Interlocked.Increment(ref s_order);
            XMLMapping = new XMLMapping(this);
            DropdownListEntries = new ContentControlListEntries(this);
        }

        internal readonly Story StoryRef;
        internal readonly Anchor Anchor;
        internal readonly ControlProps Props;
        // Creation order: of two controls on the same span the earlier one is the outer.
        internal readonly long Order;

        public string ID => Props.Id;

        public WdContentControlType Type { get => Props.Type; set => Props.Type = value; }
        public string Tag { get => Props.Tag; set => Props.Tag = value; }
        public string Title { get => Props.Title; set => Props.Title = value; }
        public bool LockContentControl { get => Props.LockContentControl; set => Props.LockContentControl = value; }
        public bool LockContents { get => Props.LockContents; set => Props.LockContents = value; }
        public WdContentControlAppearance Appearance { get => Props.Appearance; set => Props.Appearance = value; }

        public Application Application => StoryRef.Document?.Application;

        /// <summary>The content, inside the control's marks.</summary>
        public Range Range => new Range(StoryRef, Anchor.Start, Anchor.End, this, this);

        public ContentControl ParentContentControl =>
            StoryRef.Controls.Where(c => c.Contains(this))
                .OrderBy(c => c.Anchor.End - c.Anchor.Start).ThenByDescending(c => c.Order).FirstOrDefault();

        /// <summary>An empty control shows its placeholder text.</summary>
        public bool ShowingPlaceholderText => Anchor.End == Anchor.Start && Type != WdContentControlType.wdContentControlCheckBox;

        public BuildingBlock PlaceholderText => new BuildingBlock(this, null, () => Props.PlaceholderText, v => Props.PlaceholderText = v);

        public ContentControlListEntries DropdownListEntries { get; }

        public XMLMapping XMLMapping { get; }

        public bool Checked
        {
            get => Props.Checked;
            set
            {
                Props.Checked = value;
                if (Type == WdContentControlType.wdContentControlCheckBox)
                    SetContent(value ? Props.CheckedSymbol : Props.UncheckedSymbol);
                OnContentChanged();
            }
        }

        public void SetCheckedSymbol(int characterNumber, object font = null)
        {
            // The font argument is ignored, whereas Word draws the symbol in that font.
            Props.CheckedSymbol = char.ConvertFromUtf32(characterNumber);
            if (Checked)
                SetContent(Props.CheckedSymbol);
        }

        public void SetUncheckedSymbol(int characterNumber, object font = null)
        {
            Props.UncheckedSymbol = char.ConvertFromUtf32(characterNumber);
            if (!Checked)
                SetContent(Props.UncheckedSymbol);
        }

        /// <summary>Removes the control; with deleteContents its text goes too.</summary>
        public void Delete(object deleteContents = null)
        {
            if (IsDisposed)
                return;
            // LockContentControl is not checked here, whereas Word refuses to delete a locked
            // control.
            StoryRef.Document?.RaiseContentControlBeforeDeleteEvent(this, false);
            if (deleteContents is bool d && d)
                StoryRef.Replace(Anchor.Start, Anchor.End, string.Empty, this);
            Detach();
        }

        internal void Detach()
        {
            StoryRef.Controls.Remove(this);
            IsDisposed = true;
        }

        internal bool Contains(ContentControl other) =>
            other != null && other != this && other.StoryRef == StoryRef
            && Anchor.Start <= other.Anchor.Start && other.Anchor.End <= Anchor.End
            && (Anchor.Start != other.Anchor.Start || Anchor.End != other.Anchor.End || Order < other.Order);

        internal void SetContent(string text)
        {
            if (StoryRef.GetText(Anchor.Start, Anchor.End) == text)
                return;
            StoryRef.Replace(Anchor.Start, Anchor.End, text, this);
        }

        // The content changed: a mapped control writes it to its XML node, as Word does.
        internal void OnContentChanged()
        {
            if (_syncing || !XMLMapping.IsMapped)
                return;
            var node = XMLMapping.Node;
            if (node == null)
                return;
            string value = Type == WdContentControlType.wdContentControlCheckBox
                ? (Checked ? "true" : "false")
                : StoryRef.GetText(Anchor.Start, Anchor.End);
            if (node.InnerText == value)
                return;
            _syncing = true;
            try
            {
                var node2 = XMLMapping.CustomXMLNode;
                node2.Text = value;
            }
            finally
            {
                _syncing = false;
            }
        }

        // The mapped node changed: show its value.
        internal void OnNodeChanged()
        {
            if (_syncing)
                return;
            var node = XMLMapping.Node;
            if (node == null)
                return;
            _syncing = true;
            try
            {
                if (Type == WdContentControlType.wdContentControlCheckBox)
                {
                    var text = node.InnerText.Trim();
                    Checked = text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                }
                else
                    SetContent(node.InnerText);
            }
            finally
            {
                _syncing = false;
            }
        }
    }

    public class ContentControls : COMObject, IEnumerable<ContentControl>
    {
        private readonly Story _story;
        private readonly Func<List<ContentControl>> _query;
        private readonly Range _defaultRange;

        internal ContentControls(COMObject parent, Story story, Func<List<ContentControl>> query, Range defaultRange) : base(parent)
        {
            _story = story;
            _query = query;
            _defaultRange = defaultRange;
        }

        public int Count => _query().Count;

        /// <summary>1-based index.</summary>
        public ContentControl this[object index]
        {
            get
            {
                var items = _query();
                int i = Convert.ToInt32(index);
                if (i < 1 || i > items.Count)
                    throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                return items[i - 1];
            }
        }

        /// <summary>Adds a control around <paramref name="range"/> (the collection's range, or the selection).</summary>
        public ContentControl Add(object type = null, object range = null)
        {
            var at = range as Range ?? _defaultRange ?? SelectionIn(_story);
            var kind = type == null || type == global::System.Type.Missing ? WdContentControlType.wdContentControlRichText : (WdContentControlType)Convert.ToInt32(type);
            var control = new ContentControl(at.StoryRef, at.StoryRef.NewAnchor(at.Start, at.End, true),
                new ControlProps { Id = Story.NextControlId(), Type = kind });
            at.StoryRef.Controls.Add(control);
            if (kind == WdContentControlType.wdContentControlCheckBox && at.Start == at.End)
                control.SetContent(control.Props.UncheckedSymbol);
            at.Document?.RaiseContentControlAfterAddEvent(control, false);
            return control;
        }

        private static Range SelectionIn(Story story)
        {
            var selection = story.Document?.Application?.Selection;
            if (selection?.StoryRef == story)
                return selection.Range;
            return new Range(story, 0, 0, story.Document);
        }

        public IEnumerator<ContentControl> GetEnumerator() => _query().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ContentControlListEntries : COMObject, IEnumerable<ContentControlListEntry>
    {
        private readonly ContentControl _control;

        internal ContentControlListEntries(ContentControl control) : base(control)
        {
            _control = control;
        }

        private List<KeyValuePair<string, string>> Items => _control.Props.Entries;

        public int Count => Items.Count;

        public ContentControlListEntry this[int index]
        {
            get
            {
                if (index < 1 || index > Items.Count)
                    throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                return new ContentControlListEntry(this, _control, index);
            }
        }

        public ContentControlListEntry Add(string text, object value = null, object index = null)
        {
            var entry = new KeyValuePair<string, string>(text, value as string ?? text);
            int at = index is int i ? Math.Max(0, Math.Min(Items.Count, i - 1)) : Items.Count;
            Items.Insert(at, entry);
            return new ContentControlListEntry(this, _control, at + 1);
        }

        public void Clear() => Items.Clear();

        public IEnumerator<ContentControlListEntry> GetEnumerator() =>
            Enumerable.Range(1, Items.Count).Select(i => new ContentControlListEntry(this, _control, i)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ContentControlListEntry : COMObject
    {
        private readonly ContentControl _control;
        private readonly KeyValuePair<string, string> _entry;

        internal ContentControlListEntry(ContentControlListEntries parent, ContentControl control, int index) : base(parent)
        {
            _control = control;
            _entry = control.Props.Entries[index - 1];
        }

        private int Position => _control.Props.Entries.IndexOf(_entry);

        public string Text
        {
            get => _entry.Key;
            set => Replace(new KeyValuePair<string, string>(value, _entry.Value));
        }

        public string Value
        {
            get => _entry.Value;
            set => Replace(new KeyValuePair<string, string>(_entry.Key, value));
        }

        public void Delete()
        {
            int i = Position;
            if (i >= 0)
                _control.Props.Entries.RemoveAt(i);
        }

        /// <summary>Makes this entry the control's content.</summary>
        public void Select() => _control.SetContent(_entry.Key);

        private void Replace(KeyValuePair<string, string> entry)
        {
            int i = Position;
            if (i >= 0)
                _control.Props.Entries[i] = entry;
        }
    }

    public class XMLMapping : COMObject
    {
        private readonly ContentControl _control;

        internal XMLMapping(ContentControl control) : base(control)
        {
            _control = control;
        }

        private ControlProps Props => _control.Props;

        public bool IsMapped => Props.MapXPath != null;

        public string XPath => Props.MapXPath ?? string.Empty;

        public string PrefixMappings => Props.MapPrefixMappings ?? string.Empty;

        public CustomXMLPart CustomXMLPart => IsMapped ? FindPart() : null;

        public CustomXMLNode CustomXMLNode
        {
            get
            {
                var part = CustomXMLPart;
                var node = part == null ? null : part.Select(part.Xml, Props.MapXPath, Props.MapPrefixMappings).FirstOrDefault();
                return node == null ? null : CustomXMLNode.Wrap(part, node);
            }
        }

        internal XmlNode Node
        {
            get
            {
                var part = CustomXMLPart;
                return part?.Select(part.Xml, Props.MapXPath, Props.MapPrefixMappings).FirstOrDefault();
            }
        }

        /// <summary>Maps the control to the node <paramref name="xPath"/> selects in <paramref name="source"/> (or in the first part where it resolves).</summary>
        public bool SetMapping(string xPath, object prefixMapping = null, object source = null)
        {
            var document = _control.StoryRef.Document;
            var parts = source is CustomXMLPart only ? new[] { only } : document?.CustomXMLParts.ToArray() ?? new CustomXMLPart[0];
            string prefixes = prefixMapping as string ?? string.Empty;
            foreach (var part in parts)
            {
                XmlNode node;
                try
                {
                    node = part.Select(part.Xml, xPath, prefixes).FirstOrDefault();
                }
                catch (global::System.Xml.XPath.XPathException)
                {
                    return false;
                }
                if (node == null)
                    continue;
                Props.MapXPath = xPath;
                Props.MapPrefixMappings = prefixes;
                Props.MapStoreItemId = part.Id;
                _control.OnNodeChanged();
                return true;
            }
            return false;
        }

        public bool SetMappingByNode(CustomXMLNode node)
        {
            if (node == null)
                return false;
            var prefixes = string.Join(" ", node.Part.NamespaceManager.Select(m => "xmlns:" + m.Prefix + "='" + m.NamespaceURI + "'"));
            return SetMapping(node.XPath, prefixes, node.Part);
        }

        public void Delete()
        {
            Props.MapXPath = null;
            Props.MapPrefixMappings = null;
            Props.MapStoreItemId = null;
        }

        private CustomXMLPart FindPart()
        {
            var parts = _control.StoryRef.Document?.CustomXMLParts;
            return parts?.FirstOrDefault(p => p.Id == Props.MapStoreItemId);
        }
    }

    public class BuildingBlock : COMObject
    {
        private readonly Func<string> _get;
        private readonly Action<string> _set;

        internal BuildingBlock(COMObject parent, string name, Func<string> get, Action<string> set) : base(parent)
        {
            Name = name;
            _get = get;
            _set = set;
        }

        public string Name { get; }

        public string Value
        {
            get => _get();
            set => _set(value);
        }

        internal Fragment Content;

        /// <summary>Puts the block's content in place of <paramref name="where"/>; returns the inserted range.</summary>
        public Range Insert(Range where, object richText = null)
        {
            // richText is ignored and the stored content goes in as it is, whereas Word inserts
            // plain text when richText is false.
            var fragment = Content ?? new Fragment { Text = Value ?? string.Empty };
            int s = where.ClearSpan();
            where.StoryRef.Insert(s, fragment, where.Owner, false);
            return new Range(where.StoryRef, s, s + fragment.Text.Length, where);
        }
    }

    public class BuildingBlockEntries : COMObject, IEnumerable<BuildingBlock>
    {
        internal readonly List<BuildingBlock> Items = new List<BuildingBlock>();

        internal BuildingBlockEntries(Template parent) : base(parent)
        {
        }

        public int Count => Items.Count;

        /// <summary>By name or 1-based index.</summary>
        public BuildingBlock this[object index]
        {
            get
            {
                var block = index is string name ? Items.FirstOrDefault(b => b.Name == name)
                    : Convert.ToInt32(index) is int i && i >= 1 && i <= Items.Count ? Items[i - 1] : null;
                return block ?? throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
            }
        }

        /// <summary>Adds a block holding the content of <paramref name="range"/>.</summary>
        public BuildingBlock Add(string name, object type, string category, Range range, object description = null, object insertOptions = null)
            => Add(name, range.StoryRef.Extract(range.Start, range.End));

        internal BuildingBlock Add(string name, Fragment content)
        {
            Items.RemoveAll(b => b.Name == name);
            string value = content.Text;
            var block = new BuildingBlock(this, name, () => value, v => value = v) { Content = content };
            Items.Add(block);
            return block;
        }

        public IEnumerator<BuildingBlock> GetEnumerator() => Items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Template : COMObject
    {
        internal Template(COMObject parent, string fullName) : base(parent)
        {
            FullName = fullName;
            BuildingBlockEntries = new BuildingBlockEntries(this);
        }

        public string FullName { get; }

        public string Name => global::System.IO.Path.GetFileName(FullName);

        public string Path => global::System.IO.Path.GetDirectoryName(FullName);

        public BuildingBlockEntries BuildingBlockEntries { get; }
    }

    public class Templates : COMObject, IEnumerable<Template>
    {
        internal readonly List<Template> Items = new List<Template>();

        internal Templates(Application parent) : base(parent)
        {
        }

        /// <summary>The loaded template of that file; loads it (and its building blocks) the first time.</summary>
        internal Template Get(string fullName)
        {
            var template = Items.FirstOrDefault(t => string.Equals(t.FullName, fullName, StringComparison.OrdinalIgnoreCase));
            if (template == null)
            {
                template = new Template(this, fullName);
                DocxIO.LoadBuildingBlocks(template);
                Items.Add(template);
            }
            return template;
        }

        public IEnumerator<Template> GetEnumerator() => Items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
