// Stand-in for Word's object model (NetOffice): custom XML parts, held in memory as XmlDocuments.
// Nodes are found with XPath 1.0 over the part's prefix mappings; a change of a node's text is
// pushed to the content controls mapped to it and raises NodeAfterReplaceEvent, as in Word.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using NetOffice.OfficeApi.Enums;

namespace NetOffice.OfficeApi
{
    public delegate void CustomXMLPart_NodeAfterReplaceEventHandler(CustomXMLNode oldNode, CustomXMLNode newNode, bool inUndoRedo);

    public class _CustomXMLParts : COMObject, IEnumerable<CustomXMLPart>
    {
        internal readonly List<CustomXMLPart> Items = new List<CustomXMLPart>();
        // The document the parts belong to (null for a filtered view without owner).
        internal readonly _CustomXMLParts Owner;
        internal readonly object Document;
        // Set by the document: told when a node's text changed, to refresh the mapped controls.
        internal Action<XmlNode> NodeTextChangedHook;

        internal _CustomXMLParts(COMObject parent, object document, _CustomXMLParts owner = null) : base(parent)
        {
            Document = document;
            Owner = owner;
        }

        public int Count => Items.Count;

        /// <summary>1-based index, or the part's ID.</summary>
        public CustomXMLPart this[object index]
        {
            get
            {
                if (index is string id)
                    return Items.FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase))
                        ?? throw new ArgumentException("The requested member of the collection does not exist.");
                int i = Convert.ToInt32(index);
                if (i < 1 || i > Items.Count)
                    throw new ArgumentOutOfRangeException(nameof(index), "The requested member of the collection does not exist.");
                return Items[i - 1];
            }
        }

        /// <summary>Adds a part holding <paramref name="xml"/> (an empty part when none is given).</summary>
        public CustomXMLPart Add(object xml = null, object schemaCollection = null)
        {
            // No PartAfterAdd or PartAfterLoad event is raised here; Word's CustomXMLParts raises
            // both for a new part.
            var root = Owner ?? this;
            var part = new CustomXMLPart(root, root.Document) { NodeTextChanged = root.NodeTextChangedHook };
            if (xml is string text && text.Length > 0)
                part.LoadXML(text);
            root.Items.Add(part);
            if (!ReferenceEquals(root, this))
                Items.Add(part);
            return part;
        }

        public CustomXMLParts SelectByNamespace(string namespaceURI)
        {
            var view = new CustomXMLParts(this, Document, Owner ?? this);
            view.Items.AddRange(Items.Where(p => p.NamespaceURI == (namespaceURI ?? string.Empty)));
            return view;
        }

        public IEnumerator<CustomXMLPart> GetEnumerator() => Items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void Remove(CustomXMLPart part)
        {
            Items.Remove(part);
            Owner?.Items.Remove(part);
        }
    }

    public class CustomXMLParts : _CustomXMLParts
    {
        internal CustomXMLParts(COMObject parent, object document, _CustomXMLParts owner = null) : base(parent, document, owner)
        {
        }
    }

    public class _CustomXMLPart : COMObject
    {
        internal readonly XmlDocument Xml = new XmlDocument { PreserveWhitespace = true };
        internal readonly object OwnerDoc;

        internal _CustomXMLPart(COMObject parent, object ownerDocument) : base(parent)
        {
            OwnerDoc = ownerDocument;
            Id = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
            NamespaceManager = new CustomXMLPrefixMappings(this);
        }

        public string Id { get; internal set; }

        public string XML => Xml.DocumentElement == null ? string.Empty : Xml.DocumentElement.OuterXml;

        public string NamespaceURI => Xml.DocumentElement?.NamespaceURI ?? string.Empty;

        public CustomXMLNode DocumentElement => CustomXMLNode.Wrap(this, Xml.DocumentElement);

        public CustomXMLPrefixMappings NamespaceManager { get; }

        internal bool LoadXML(string xml)
        {
            Xml.LoadXml(xml);
            NamespaceManager.AddDeclaredNamespaces(Xml.DocumentElement);
            return true;
        }

        public CustomXMLNode SelectSingleNode(string xPath) => CustomXMLNode.Wrap(this, Select(Xml, xPath).FirstOrDefault());

        /// <summary>
        /// Nothing is raised before removal here; Word raises PartBeforeDelete on the parts
        /// collection first.
        /// </summary>
        public void Delete()
        {
            (ParentObject as _CustomXMLParts)?.Remove((CustomXMLPart)this);
            IsDisposed = true;
        }

        internal IEnumerable<XmlNode> Select(XmlNode context, string xPath, string extraPrefixMappings = null)
        {
            if (context == null)
                return Enumerable.Empty<XmlNode>();
            var manager = NamespaceManager.ToXmlNamespaceManager(Xml.NameTable, extraPrefixMappings);
            return context.SelectNodes(xPath, manager).Cast<XmlNode>().ToList();
        }
    }

    public class CustomXMLPart : _CustomXMLPart
    {
        internal CustomXMLPart(COMObject parent, object ownerDocument) : base(parent, ownerDocument)
        {
        }

        public event CustomXMLPart_NodeAfterReplaceEventHandler NodeAfterReplaceEvent;

        /// <summary>Raises NodeAfterReplaceEvent (Word raises it after a node's content was replaced).</summary>
        public void RaiseNodeAfterReplaceEvent(CustomXMLNode oldNode, CustomXMLNode newNode, bool inUndoRedo)
            => NodeAfterReplaceEvent?.Invoke(oldNode, newNode, inUndoRedo);

        /// <summary>Called by the document when a node's text changed; updates the mapped controls, then raises the event.</summary>
        internal Action<XmlNode> NodeTextChanged;

        internal void OnNodeReplaced(XmlNode element, XmlNode oldChild, XmlNode newChild)
        {
            NodeTextChanged?.Invoke(element);
            // inUndoRedo is always false because this stub has no undo; Word passes true when Undo
            // or Redo made the change.
            if (NodeAfterReplaceEvent != null)
                RaiseNodeAfterReplaceEvent(CustomXMLNode.Wrap(this, oldChild), CustomXMLNode.Wrap(this, newChild ?? element), false);
        }
    }

    public class CustomXMLNode : COMObject
    {
        internal readonly XmlNode Node;
        internal readonly CustomXMLPart Part;

        private CustomXMLNode(CustomXMLPart part, XmlNode node) : base(part)
        {
            Part = part;
            Node = node;
        }

        internal static CustomXMLNode Wrap(_CustomXMLPart part, XmlNode node) => node == null ? null : new CustomXMLNode((CustomXMLPart)part, node);

        public override bool EqualsOnServer(ICOMObject obj) => obj is CustomXMLNode other && ReferenceEquals(other.Node, Node);

        public MsoCustomXMLNodeType NodeType
        {
            get
            {
                switch (Node.NodeType)
                {
                    case XmlNodeType.Element: return MsoCustomXMLNodeType.msoCustomXMLNodeElement;
                    case XmlNodeType.Attribute: return MsoCustomXMLNodeType.msoCustomXMLNodeAttribute;
                    case XmlNodeType.CDATA: return MsoCustomXMLNodeType.msoCustomXMLNodeCData;
                    case XmlNodeType.ProcessingInstruction: return MsoCustomXMLNodeType.msoCustomXMLNodeProcessingInstruction;
                    case XmlNodeType.Comment: return MsoCustomXMLNodeType.msoCustomXMLNodeComment;
                    case XmlNodeType.Document: return MsoCustomXMLNodeType.msoCustomXMLNodeDocument;
                    default: return MsoCustomXMLNodeType.msoCustomXMLNodeText;
                }
            }
        }

        /// <summary>The Word document the part belongs to.</summary>
        public object OwnerDocument => Part.OwnerDoc;

        public CustomXMLNodes ChildNodes => new CustomXMLNodes(this, Node.ChildNodes.Cast<XmlNode>().Select(n => Wrap(Part, n)));

        public string Text
        {
            get => Node.InnerText;
            set => SetText(value);
        }

        public string NodeValue
        {
            get => Node.NodeType == XmlNodeType.Element ? null : Node.Value;
            set
            {
                if (Node.NodeType == XmlNodeType.Element)
                    SetText(value);
                else
                {
                    var old = Node.CloneNode(true);
                    Node.Value = value;
                    Part.OnNodeReplaced(Node is XmlAttribute a ? a.OwnerElement : Node.ParentNode, old, Node);
                }
            }
        }

        /// <summary>The canonical XPath of the node (positional steps, prefixes of the part's mappings).</summary>
        public string XPath
        {
            get
            {
                var steps = new List<string>();
                var node = Node;
                if (node is XmlAttribute attribute)
                {
                    steps.Add("@" + Part.NamespaceManager.QualifiedName(attribute));
                    node = attribute.OwnerElement;
                }
                else if (node.NodeType != XmlNodeType.Element)
                {
                    steps.Add("text()[" + (node.ParentNode.ChildNodes.Cast<XmlNode>().Where(n => n.NodeType == node.NodeType).ToList().IndexOf(node) + 1) + "]");
                    node = node.ParentNode;
                }
                while (node is XmlElement element)
                {
                    int position = 1;
                    for (var sibling = element.PreviousSibling; sibling != null; sibling = sibling.PreviousSibling)
                        if (sibling is XmlElement e && e.LocalName == element.LocalName && e.NamespaceURI == element.NamespaceURI)
                            position++;
                    steps.Add(Part.NamespaceManager.QualifiedName(element) + "[" + position + "]");
                    node = element.ParentNode;
                }
                steps.Reverse();
                return "/" + string.Join("/", steps);
            }
        }

        public CustomXMLNode SelectSingleNode(string xPath) => Wrap(Part, Part.Select(Node, xPath).FirstOrDefault());

        /// <summary>Appends a child element (or attribute / text, by <paramref name="nodeType"/>).</summary>
        public void AppendChildNode(object name = null, object namespaceURI = null, object nodeType = null, object nodeValue = null)
        {
            // No NodeAfterInsert event is raised for the new node, unlike Word.
            var doc = Part.Xml;
            string ns = namespaceURI as string ?? string.Empty;
            string localName = name as string ?? string.Empty;
            var type = nodeType is MsoCustomXMLNodeType t ? t : MsoCustomXMLNodeType.msoCustomXMLNodeElement;
            XmlNode child;
            if (type == MsoCustomXMLNodeType.msoCustomXMLNodeAttribute)
            {
                var attribute = doc.CreateAttribute(localName, ns);
                attribute.Value = nodeValue as string ?? string.Empty;
                ((XmlElement)Node).Attributes.Append(attribute);
                return;
            }
            if (type == MsoCustomXMLNodeType.msoCustomXMLNodeText)
                child = doc.CreateTextNode(nodeValue as string ?? string.Empty);
            else
            {
                // Comment, CDATA and processing-instruction types are created as elements here;
                // Word creates the node type asked for.
                child = doc.CreateElement(localName, ns);
                if (nodeValue is string value && value.Length > 0)
                    child.InnerText = value;
            }
            Node.AppendChild(child);
        }

        /// <summary>Appends the nodes of an XML fragment.</summary>
        public void AppendChildSubtree(string xml)
        {
            // The inserted nodes raise no NodeAfterInsert here, unlike Word.
            var fragment = Part.Xml.CreateDocumentFragment();
            fragment.InnerXml = xml;
            Node.AppendChild(fragment);
        }

        /// <summary>
        /// Removing the node raises no NodeAfterDelete event here, unlike Word.
        /// </summary>
        public void Delete()
        {
            if (Node is XmlAttribute attribute)
                attribute.OwnerElement?.Attributes.Remove(attribute);
            else
                Node.ParentNode?.RemoveChild(Node);
        }

        private void SetText(string value)
        {
            var old = Node.CloneNode(true);
            Node.InnerText = value ?? string.Empty;
            Part.OnNodeReplaced(Node is XmlAttribute a ? a.OwnerElement : Node, old.FirstChild ?? old, Node.FirstChild);
        }
    }

    public class CustomXMLNodes : COMObject, IEnumerable<CustomXMLNode>
    {
        private readonly List<CustomXMLNode> _items;

        internal CustomXMLNodes(COMObject parent, IEnumerable<CustomXMLNode> items) : base(parent)
        {
            _items = items.ToList();
        }

        public IEnumerator<CustomXMLNode> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CustomXMLPrefixMapping : COMObject
    {
        internal CustomXMLPrefixMapping(COMObject parent, string prefix, string namespaceURI) : base(parent)
        {
            Prefix = prefix;
            NamespaceURI = namespaceURI;
        }

        public string Prefix { get; }
        public string NamespaceURI { get; }
    }

    public class CustomXMLPrefixMappings : COMObject, IEnumerable<CustomXMLPrefixMapping>
    {
        private readonly List<CustomXMLPrefixMapping> _items = new List<CustomXMLPrefixMapping>();

        internal CustomXMLPrefixMappings(COMObject parent) : base(parent)
        {
        }

        public void AddNamespace(string prefix, string namespaceURI)
        {
            _items.RemoveAll(m => m.Prefix == prefix);
            _items.Add(new CustomXMLPrefixMapping(this, prefix, namespaceURI));
        }

        public string LookupPrefix(string namespaceURI) => _items.FirstOrDefault(m => m.NamespaceURI == namespaceURI)?.Prefix;

        internal string LookupNamespace(string prefix) => _items.FirstOrDefault(m => m.Prefix == prefix)?.NamespaceURI;

        public IEnumerator<CustomXMLPrefixMapping> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // Prefixes declared on the root; a default namespace gets a generated "nsN" prefix.
        internal void AddDeclaredNamespaces(XmlElement root)
        {
            if (root == null)
                return;
            foreach (XmlAttribute attribute in root.Attributes)
            {
                if (attribute.Prefix == "xmlns" && LookupNamespace(attribute.LocalName) == null)
                    AddNamespace(attribute.LocalName, attribute.Value);
            }
            foreach (XmlAttribute attribute in root.Attributes)
            {
                if (attribute.Prefix.Length == 0 && attribute.LocalName == "xmlns" && LookupPrefix(attribute.Value) == null)
                    AddNamespace(NewPrefix(), attribute.Value);
            }
        }

        internal string QualifiedName(XmlNode node)
        {
            if (string.IsNullOrEmpty(node.NamespaceURI))
                return node.LocalName;
            var prefix = LookupPrefix(node.NamespaceURI);
            if (prefix == null)
                AddNamespace(prefix = NewPrefix(), node.NamespaceURI);
            return prefix + ":" + node.LocalName;
        }

        internal XmlNamespaceManager ToXmlNamespaceManager(XmlNameTable nameTable, string extraPrefixMappings)
        {
            var manager = new XmlNamespaceManager(nameTable);
            foreach (var mapping in _items)
                manager.AddNamespace(mapping.Prefix, mapping.NamespaceURI);
            foreach (var pair in ParsePrefixMappings(extraPrefixMappings))
                manager.AddNamespace(pair.Key, pair.Value);
            return manager;
        }

        // "xmlns:a='uri1' xmlns:b="uri2"" as used by XMLMapping.SetMapping.
        internal static IEnumerable<KeyValuePair<string, string>> ParsePrefixMappings(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                yield break;
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(text, @"xmlns:([\w.\-]+)\s*=\s*(['""])(.*?)\2"))
                yield return new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[3].Value);
        }

        private string NewPrefix()
        {
            int n = 0;
            while (LookupNamespace("ns" + n) != null)
                n++;
            return "ns" + n;
        }
    }
}
