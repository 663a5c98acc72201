// Stand-in for Word's object model (NetOffice): documents held in memory. A document keeps its
// main story (and a header story), bookmarks, variables, document properties, custom XML parts,
// comments and styles in lists; Save/Open go through DocxIO (a .docx file), PDF export writes
// the text as plain lines into a PDF (PdfWriter). Nothing is laid out, rendered or printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using NetOffice.OfficeApi;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    public delegate void Document_ContentControlAfterAddEventHandler(ContentControl newContentControl, bool inUndoRedo);
    public delegate void Document_ContentControlBeforeDeleteEventHandler(ContentControl oldContentControl, bool inUndoRedo);
    public delegate void Document_ContentControlOnEnterEventHandler(ContentControl contentControl);
    public delegate void Document_ContentControlOnExitEventHandler(ContentControl contentControl, ref bool cancel);

    public class _Document : COMObject
    {
        private string _templatePath;

        internal _Document(Application application, string fullName) : base(application)
        {
            AppRef = application;
            Main = new Story((Document)this, WdStoryType.wdMainTextStory);
            Header = new Story((Document)this, WdStoryType.wdPrimaryHeaderStory);
            Main.Text.Append('\r');
            FullName = fullName;
            CustomXMLParts = new CustomXMLParts(this, this);
            CustomProperties = new DocumentProperties(this);
            BuiltInProperties = new DocumentProperties(this);
            BuiltInProperties.Set("Title", string.Empty);
            BuiltInProperties.Set("Author", application?.UserName ?? string.Empty);
            BuiltInProperties.Set("Template", "Normal.dotm");
            StyleList.Add(new Style(this, "Normal"));
            Window = new Window((Document)this);
            CustomXMLParts.NodeTextChangedHook = OnXmlNodeChanged;
        }

        internal readonly Application AppRef;
        internal readonly Story Main;
        internal readonly Story Header;
        internal readonly DocumentProperties CustomProperties;
        internal readonly DocumentProperties BuiltInProperties;
        internal readonly List<KeyValuePair<string, string>> VariableList = new List<KeyValuePair<string, string>>();
        internal readonly List<Comment> CommentList = new List<Comment>();
        internal readonly List<Hyperlink> HyperlinkList = new List<Hyperlink>();
        internal readonly List<Style> StyleList = new List<Style>();
        internal readonly Window Window;

        public Application Application => AppRef;

        public string FullName { get; internal set; }

        public string Name => global::System.IO.Path.GetFileName(FullName);

        public string Path => global::System.IO.Path.IsPathRooted(FullName) ? global::System.IO.Path.GetDirectoryName(FullName) : string.Empty;

        public bool Saved { get; set; } = true;

        public bool TrackRevisions { get; set; }

        public bool FormsDesign { get; private set; }

        internal bool ShowHiddenBookmarks { get; set; }

        public WdDocumentType Type => FullName.EndsWith(".dotx", StringComparison.OrdinalIgnoreCase) || FullName.EndsWith(".dotm", StringComparison.OrdinalIgnoreCase)
            ? WdDocumentType.wdTypeTemplate : WdDocumentType.wdTypeDocument;

        public Window ActiveWindow => Window;

        public Range Content => new Range(Main, 0, Main.Length, this);

        public Range Range(object start = null, object end = null)
        {
            int s = start == null || start == global::System.Type.Missing ? 0 : Convert.ToInt32(start);
            int e = end == null || end == global::System.Type.Missing ? Main.Length : Convert.ToInt32(end);
            return new Range(Main, s, e, this);
        }

        public ContentControls ContentControls => new ContentControls(this, Main, () => Main.Controls.OrderBy(c => c.Anchor.Start).ThenByDescending(c => c.Anchor.End).ThenBy(c => c.Order).ToList(), null);

        public ContentControls SelectContentControlsByTag(string tag) =>
            new ContentControls(this, Main, () => AllControls().Where(c => c.Tag == tag).ToList(), null);

        public Bookmarks Bookmarks => new Bookmarks(this, Main, () => Main.Bookmarks.Concat(Header.Bookmarks), null);

        public Paragraphs Paragraphs => new Paragraphs(this, Main, () => Main.ParagraphSpans());

        public Tables Tables => new Tables(this, () => Main.Tables.OrderBy(t => t.Start).ToList());

        public Comments Comments => new Comments(this, (Document)this, () => CommentList);

        public Hyperlinks Hyperlinks => new Hyperlinks(this, HyperlinkList);

        public Revisions Revisions => new Revisions(this);

        public Sections Sections => new Sections((Document)this);

        public StoryRanges StoryRanges => new StoryRanges((Document)this);

        public Styles Styles => new Styles(this, StyleList);

        public Variables Variables => new Variables((Document)this);

        public CustomXMLParts CustomXMLParts { get; }

        public object CustomDocumentProperties => CustomProperties;

        public object BuiltInDocumentProperties => BuiltInProperties;

        /// <summary>The attached template; set it to a template path (or a Template).</summary>
        public object AttachedTemplate
        {
            get => AppRef?.TemplateList.Get(_templatePath ?? NormalTemplatePath);
            set
            {
                _templatePath = value is Template t ? t.FullName : Convert.ToString(value);
                BuiltInProperties.Set("Template", global::System.IO.Path.GetFileName(_templatePath));
                AppRef?.TemplateList.Get(_templatePath);
            }
        }

        internal string TemplatePath => _templatePath;

        internal static string NormalTemplatePath => global::System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Templates", "Normal.dotm");

        /// <summary>The whole document as a Flat OPC package.</summary>
        public string WordOpenXML => DocxIO.ToFlatOpc(Main.Extract(0, Main.Length), (Document)this);

        public void Activate() => AppRef.Activate((Document)this);

        public void ToggleFormsDesign() => FormsDesign = !FormsDesign;

        /// <summary>There is no undo history here; nothing is undone.</summary>
        public bool Undo(object times = null) => false;

        /// <summary>
        /// Word clears the document's undo list here; this stub keeps no undo list, so the body is
        /// empty.
        /// </summary>
        public void UndoClear()
        {
        }

        public void Save()
        {
            bool saveAsUI = !global::System.IO.Path.IsPathRooted(FullName);
            if (((Document)this).RaiseDocumentBeforeSave(ref saveAsUI))
                return;
            // Word asks for a file name when an unsaved new document is saved; this stub shows no
            // dialog and writes Name + ".docx" into the current directory, e.g. "Document1"
            // becomes <current dir>\Document1.docx.
            if (!global::System.IO.Path.IsPathRooted(FullName))
                FullName = global::System.IO.Path.Combine(Environment.CurrentDirectory, FullName + ".docx");
            DocxIO.Save((Document)this, FullName);
            Saved = true;
        }

        public void SaveAs(object fileName = null, object fileFormat = null, object lockComments = null, object password = null,
            object addToRecentFiles = null, object writePassword = null, object readOnlyRecommended = null, object embedTrueTypeFonts = null,
            object saveNativePictureFormat = null, object saveFormsData = null, object saveAsAOCELetter = null, object encoding = null,
            object insertLineBreaks = null, object allowSubstitutions = null, object lineEnding = null, object addBiDiMarks = null)
        {
            bool saveAsUI = false;
            if (((Document)this).RaiseDocumentBeforeSave(ref saveAsUI))
                return;
            string path = global::System.IO.Path.GetFullPath(fileName as string ?? FullName);
            // Only filtered HTML is written in another format; every other fileFormat, PDF or
            // plain text included, is saved as .docx here. Word writes the format it is given.
            if (fileFormat != null && fileFormat != global::System.Type.Missing && Convert.ToInt32(fileFormat) == (int)WdSaveFormat.wdFormatFilteredHTML)
            {
                DocxIO.WriteFragment(Main.Extract(0, Main.Length), path, WdSaveFormat.wdFormatFilteredHTML, (Document)this);
                return;
            }
            DocxIO.Save((Document)this, path);
            FullName = path;
            Saved = true;
        }

        /// <summary>
        /// Every argument except fileName and fileFormat is ignored in this stub, compatibilityMode
        /// included.
        /// </summary>
        public void SaveAs2(object fileName = null, object fileFormat = null, object lockComments = null, object password = null,
            object addToRecentFiles = null, object writePassword = null, object readOnlyRecommended = null, object embedTrueTypeFonts = null,
            object saveNativePictureFormat = null, object saveFormsData = null, object saveAsAOCELetter = null, object encoding = null,
            object insertLineBreaks = null, object allowSubstitutions = null, object lineEnding = null, object addBiDiMarks = null,
            object compatibilityMode = null)
            => SaveAs(fileName, fileFormat);

        /// <summary>Writes a PDF holding the document's text (no layout: plain lines of text).</summary>
        public void ExportAsFixedFormat(string outputFileName, WdExportFormat exportFormat, bool openAfterExport = false,
            object optimizeFor = null, object range = null, int from = 1, int to = 1, object item = null, bool includeDocProps = false,
            bool keepIRM = true, object createBookmarks = null, bool docStructureTags = true, bool bitmapMissingFonts = true,
            bool useISO19005_1 = false, object fixedFormatExtClassPtr = null)
            => PdfWriter.Write(outputFileName, Main.Text.ToString(), Name);

        /// <summary>Closes the document (saving first when <paramref name="saveChanges"/> says so).</summary>
        public void Close(object saveChanges = null, object originalFormat = null, object routeDocument = null)
        {
            if (IsDisposed)
                return;
            if (((Document)this).RaiseDocumentBeforeClose())
                return;
            // When saveChanges is left out, Word prompts the user by default; this stub never
            // prompts and closes without saving. The same happens for wdPromptToSaveChanges.
            bool save = saveChanges is bool b ? b : saveChanges != null && saveChanges != global::System.Type.Missing && Convert.ToInt32(saveChanges) == (int)WdSaveOptions.wdSaveChanges;
            if (save && !Saved)
                Save();
            AppRef.Remove((Document)this);
            IsDisposed = true;
        }

        // ---- internals ----

        internal IEnumerable<ContentControl> AllControls() => Main.Controls.Concat(Header.Controls).ToList();

        internal ContentControl FindControl(string id) => AllControls().FirstOrDefault(c => c.ID == id);

        private void OnXmlNodeChanged(XmlNode element)
        {
            foreach (var control in AllControls().Where(c => c.XMLMapping.IsMapped).ToList())
            {
                var node = control.XMLMapping.Node;
                if (node != null && (node == element || node == element?.ParentNode && element is XmlAttribute || IsAncestor(element, node)))
                    control.OnNodeChanged();
            }
        }

        private static bool IsAncestor(XmlNode node, XmlNode mapped)
        {
            for (var n = node; n != null; n = n.ParentNode)
                if (n == mapped)
                    return true;
            return false;
        }
    }

    public class Document : _Document
    {
        internal Document(Application application, string fullName) : base(application, fullName)
        {
        }

        public event Document_ContentControlAfterAddEventHandler ContentControlAfterAddEvent;
        public event Document_ContentControlBeforeDeleteEventHandler ContentControlBeforeDeleteEvent;
        public event Document_ContentControlOnEnterEventHandler ContentControlOnEnterEvent;
        public event Document_ContentControlOnExitEventHandler ContentControlOnExitEvent;

        public void RaiseContentControlAfterAddEvent(ContentControl newContentControl, bool inUndoRedo) =>
            ContentControlAfterAddEvent?.Invoke(newContentControl, inUndoRedo);

        public void RaiseContentControlBeforeDeleteEvent(ContentControl oldContentControl, bool inUndoRedo) =>
            ContentControlBeforeDeleteEvent?.Invoke(oldContentControl, inUndoRedo);

        /// <summary>Raises ContentControlOnEnterEvent, as Word does when the cursor enters the control.</summary>
        public void RaiseContentControlOnEnterEvent(ContentControl contentControl) => ContentControlOnEnterEvent?.Invoke(contentControl);

        /// <summary>Raises ContentControlOnExitEvent; returns the handlers' Cancel.</summary>
        public bool RaiseContentControlOnExitEvent(ContentControl contentControl)
        {
            bool cancel = false;
            ContentControlOnExitEvent?.Invoke(contentControl, ref cancel);
            return cancel;
        }

        internal bool RaiseDocumentBeforeSave(ref bool saveAsUI) => Application.RaiseDocumentBeforeSaveEvent(this, ref saveAsUI);

        internal bool RaiseDocumentBeforeClose() => Application.RaiseDocumentBeforeCloseEvent(this);
    }

    public class Documents : COMObject, IEnumerable<Document>
    {
        private readonly Application _application;

        internal Documents(Application application) : base(application)
        {
            _application = application;
        }

        public int Count => _application.DocumentList.Count;

        /// <summary>A new document, based on <paramref name="template"/> (a .dotx/.docx path) when given.</summary>
        public Document Add(object template = null, object newTemplate = null, object documentType = null, object visible = null)
        {
            var document = new Document(_application, "Document" + (++_application.NewDocumentCount));
            if (template is string path && path.Length > 0)
            {
                DocxIO.Load(document, path);
                if (path.EndsWith(".dotx", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".dotm", StringComparison.OrdinalIgnoreCase))
                    document.AttachedTemplate = path;
            }
            document.Saved = true;
            _application.Add(document, !(visible is bool v) || v);
            _application.RaiseNewDocumentEvent(document);
            return document;
        }

        /// <summary>Opens a file (or returns it when it is open already).</summary>
        public Document Open(object fileName, object confirmConversions = null, object readOnly = null, object addToRecentFiles = null,
            object passwordDocument = null, object passwordTemplate = null, object revert = null, object writePasswordDocument = null,
            object writePasswordTemplate = null, object format = null, object encoding = null, object visible = null,
            object openAndRepair = null, object documentDirection = null, object noEncodingDialog = null, object xmlTransform = null)
        {
            string path = global::System.IO.Path.GetFullPath(Convert.ToString(fileName));
            var open = _application.DocumentList.FirstOrDefault(d => string.Equals(d.FullName, path, StringComparison.OrdinalIgnoreCase));
            if (open != null)
                return open;
            if (!global::System.IO.File.Exists(path))
                throw new global::System.Runtime.InteropServices.COMException("Sorry, we couldn't find your file. (" + path + ")");
            var document = new Document(_application, path);
            DocxIO.Load(document, path);
            document.Saved = true;
            _application.Add(document, !(visible is bool v) || v);
            _application.RaiseDocumentOpenEvent(document);
            return document;
        }

        public IEnumerator<Document> GetEnumerator() => _application.DocumentList.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // ---- bookmarks, variables ----

    public class Bookmark : COMObject
    {
        internal Bookmark(Story story, string name, Anchor anchor) : base(story.Document)
        {
            StoryRef = story;
            Name = name;
            Anchor = anchor;
        }

        internal readonly Story StoryRef;
        internal readonly Anchor Anchor;

        public string Name { get; }

        public int Start { get => Anchor.Start; set => Anchor.Start = Math.Min(StoryRef.Clamp(value), Anchor.End); }

        public int End { get => Anchor.End; set => Anchor.End = Math.Max(StoryRef.Clamp(value), Anchor.Start); }

        public Range Range => new Range(StoryRef, Anchor.Start, Anchor.End, this);

        public void Delete()
        {
            StoryRef.Bookmarks.Remove(this);
            IsDisposed = true;
        }

        public void Select() => Range.Select();
    }

    public class Bookmarks : COMObject, IEnumerable<Bookmark>
    {
        private readonly Story _story;
        private readonly Func<IEnumerable<Bookmark>> _query;
        private readonly Range _defaultRange;

        internal Bookmarks(COMObject parent, Story story, Func<IEnumerable<Bookmark>> query, Range defaultRange) : base(parent)
        {
            _story = story;
            _query = query;
            _defaultRange = defaultRange;
        }

        public int Count => _query().Count();

        public bool ShowHidden
        {
            get => _story.Document?.ShowHiddenBookmarks ?? false;
            set
            {
                if (_story.Document != null)
                    _story.Document.ShowHiddenBookmarks = value;
            }
        }

        /// <summary>By name or 1-based index.</summary>
        public Bookmark this[object index]
        {
            get
            {
                var items = _query().OrderBy(b => b.Anchor.Start).ToList();
                var bookmark = index is string name ? items.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase))
                    : Convert.ToInt32(index) is int i && i >= 1 && i <= items.Count ? items[i - 1] : null;
                return bookmark ?? throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
            }
        }

        /// <summary>Adds (or moves) a bookmark over <paramref name="range"/> (the collection's range by default).</summary>
        public Bookmark Add(string name, object range = null)
        {
            var at = range as Range ?? _defaultRange ?? new Range(_story, 0, 0, _story.Document);
            // Word rejects bookmark names that break its naming rules, such as names with spaces
            // or a leading digit; this stub accepts any name.
            at.StoryRef.Bookmarks.RemoveAll(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
            var bookmark = new Bookmark(at.StoryRef, name, at.StoryRef.NewAnchor(at.Start, at.End, false));
            at.StoryRef.Bookmarks.Add(bookmark);
            return bookmark;
        }

        public IEnumerator<Bookmark> GetEnumerator() => _query().OrderBy(b => b.Anchor.Start).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Variable : COMObject
    {
        private readonly Document _document;

        internal Variable(Document document, string name) : base(document)
        {
            _document = document;
            Name = name;
        }

        public string Name { get; }

        private int IndexOf() => _document.VariableList.FindIndex(v => v.Key == Name);

        public string Value
        {
            get
            {
                int i = IndexOf();
                return i < 0 ? null : _document.VariableList[i].Value;
            }
            set
            {
                int i = IndexOf();
                if (i >= 0)
                    _document.VariableList[i] = new KeyValuePair<string, string>(Name, value);
            }
        }

        public void Delete()
        {
            int i = IndexOf();
            if (i >= 0)
                _document.VariableList.RemoveAt(i);
        }
    }

    public class Variables : COMObject, IEnumerable<Variable>
    {
        private readonly Document _document;

        internal Variables(Document document) : base(document)
        {
            _document = document;
        }

        public int Count => _document.VariableList.Count;

        /// <summary>By name or 1-based index.</summary>
        public Variable this[object index] => new Variable(_document, index is string name ? name : _document.VariableList[Convert.ToInt32(index) - 1].Key);

        public Variable Add(string name, object value = null)
        {
            if (_document.VariableList.Any(v => v.Key == name))
                throw new global::System.Runtime.InteropServices.COMException("This variable already exists.");
            _document.VariableList.Add(new KeyValuePair<string, string>(name, Convert.ToString(value)));
            _document.Saved = false;
            return new Variable(_document, name);
        }

        public IEnumerator<Variable> GetEnumerator() => _document.VariableList.Select(v => new Variable(_document, v.Key)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // ---- paragraphs ----

    public class Paragraph : COMObject
    {
        private readonly Story _story;
        private readonly Anchor _span;

        internal Paragraph(COMObject parent, Story story, int start, int end) : base(parent)
        {
            _story = story;
            _span = story.NewAnchor(start, end, false);
        }

        public Range Range => new Range(_story, _span.Start, _span.End, this);

        public ParagraphFormat Format
        {
            get => Range.ParagraphFormat;
            // Assigning a ParagraphFormat here is ignored, unlike Word, which applies it to the
            // paragraph.
            set { }
        }

        public Paragraph Next(object count = null) => Step(count == null || count == Type.Missing ? 1 : Convert.ToInt32(count));

        private Paragraph Step(int by)
        {
            var spans = _story.ParagraphSpans();
            int i = spans.FindIndex(p => p.Key == _span.Start);
            int j = i + by;
            return i < 0 || j < 0 || j >= spans.Count ? null : new Paragraph(ParentObject, _story, spans[j].Key, spans[j].Value);
        }
    }

    public class Paragraphs : COMObject, IEnumerable<Paragraph>
    {
        private readonly Story _story;
        private readonly Func<List<KeyValuePair<int, int>>> _query;

        internal Paragraphs(COMObject parent, Story story, Func<List<KeyValuePair<int, int>>> query) : base(parent)
        {
            _story = story;
            _query = query;
        }

        public int Count => _query().Count;

        public Paragraph this[int index]
        {
            get
            {
                var spans = _query();
                if (index < 1 || index > spans.Count)
                    throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                return new Paragraph(this, _story, spans[index - 1].Key, spans[index - 1].Value);
            }
        }

        public Paragraph First => this[1];

        public Paragraph Last => this[Count];

        public IEnumerator<Paragraph> GetEnumerator() => _query().Select(p => new Paragraph(this, _story, p.Key, p.Value)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // ---- comments, hyperlinks, revisions ----

    public class Comment : COMObject
    {
        internal Comment(Document document, Range scope, string text) : base(document)
        {
            Document = document;
            Scope = new Range(scope.StoryRef, scope.Start, scope.End, this);
            TextStory = new Story(document, WdStoryType.wdCommentsStory);
            TextStory.Text.Append(text ?? string.Empty);
        }

        internal readonly Document Document;
        internal readonly Story TextStory;

        public Range Scope { get; }

        /// <summary>The comment's own text.</summary>
        public Range Range => new Range(TextStory, 0, TextStory.Length, this);

        public void Delete()
        {
            Document.CommentList.Remove(this);
            IsDisposed = true;
        }

        /// <summary>Opens the comment for editing in Word; nothing to show here.</summary>
        public void Edit()
        {
        }
    }

    public class Comments : COMObject, IEnumerable<Comment>
    {
        private readonly Document _document;
        private readonly Func<IEnumerable<Comment>> _query;

        internal Comments(COMObject parent, Document document, Func<IEnumerable<Comment>> query) : base(parent)
        {
            _document = document;
            _query = query;
        }

        public int Count => _query().Count();

        public Comment Add(Range range, object text = null)
        {
            var comment = new Comment(_document, range, text as string);
            _document.CommentList.Add(comment);
            return comment;
        }

        public IEnumerator<Comment> GetEnumerator() => _query().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Hyperlink : COMObject
    {
        internal Hyperlink(COMObject parent, string address) : base(parent)
        {
            Address = address;
        }

        public string Address { get; set; }
    }

    public class Hyperlinks : COMObject, IEnumerable<Hyperlink>
    {
        private readonly List<Hyperlink> _items;

        internal Hyperlinks(COMObject parent, List<Hyperlink> items) : base(parent)
        {
            _items = items;
        }

        public IEnumerator<Hyperlink> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A tracked change; changes are not tracked here, so there are none.</summary>
    public class Revision : COMObject
    {
        internal Revision(COMObject parent) : base(parent)
        {
        }
    }

    public class Revisions : COMObject, IEnumerable<Revision>
    {
        internal Revisions(COMObject parent) : base(parent)
        {
        }

        public int Count => 0;

        public IEnumerator<Revision> GetEnumerator() => Enumerable.Empty<Revision>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // ---- sections, headers, stories ----

    public class Section : COMObject
    {
        private readonly Document _document;

        internal Section(Document document) : base(document)
        {
            _document = document;
        }

        public HeadersFooters Headers => new HeadersFooters(this, _document);
    }

    public class Sections : COMObject, IEnumerable<Section>
    {
        private readonly Document _document;

        internal Sections(Document document) : base(document)
        {
            _document = document;
        }

        /// <summary>
        /// A document always has exactly one section in this stub; Word gives one per section
        /// break.
        /// </summary>
        public IEnumerator<Section> GetEnumerator() => new List<Section> { new Section(_document) }.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class HeaderFooter : COMObject
    {
        private readonly Document _document;

        internal HeaderFooter(COMObject parent, Document document) : base(parent)
        {
            _document = document;
        }

        public Range Range => new Range(_document.Header, 0, _document.Header.Length, this);
    }

    /// <summary>The section's primary header.</summary>
    public class HeadersFooters : COMObject, IEnumerable<HeaderFooter>
    {
        private readonly Document _document;

        internal HeadersFooters(COMObject parent, Document document) : base(parent)
        {
            _document = document;
        }

        /// <summary>
        /// Word's collection holds three headers per section (primary, first page, even pages);
        /// this stub gives only the primary one.
        /// </summary>
        public IEnumerator<HeaderFooter> GetEnumerator() => new List<HeaderFooter> { new HeaderFooter(this, _document) }.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The main text story, and the header story when it holds text.</summary>
    public class StoryRanges : COMObject, IEnumerable<Range>
    {
        private readonly Document _document;

        internal StoryRanges(Document document) : base(document)
        {
            _document = document;
        }

        public IEnumerator<Range> GetEnumerator()
        {
            var ranges = new List<Range> { new Range(_document.Main, 0, _document.Main.Length, this) };
            if (_document.Header.Length > 0)
                ranges.Add(new Range(_document.Header, 0, _document.Header.Length, this));
            return ranges.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // ---- styles ----

    public class Style : COMObject
    {
        internal Style(COMObject parent, string nameLocal) : base(parent)
        {
            NameLocal = nameLocal;
            ParagraphFormat = new ParagraphFormat(this, null, null);
        }

        public string NameLocal { get; set; }

        public ParagraphFormat ParagraphFormat { get; set; }

        public Shading Shading => ParagraphFormat.Shading;
    }

    public class Styles : COMObject, IEnumerable<Style>
    {
        private readonly List<Style> _items;

        internal Styles(COMObject parent, List<Style> items) : base(parent)
        {
            _items = items;
        }

        public int Count => _items.Count;

        /// <summary>Adds a style (or returns the one of that name).</summary>
        public Style Add(string name, object type = null)
        {
            var style = _items.FirstOrDefault(s => s.NameLocal == name);
            if (style == null)
                _items.Add(style = new Style(ParentObject, name));
            return style;
        }

        public IEnumerator<Style> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // ---- shapes: none are held ----

    public class Shape : COMObject
    {
        internal Shape(COMObject parent) : base(parent)
        {
        }

        public TextFrame TextFrame => new TextFrame(this);
    }

    public class TextFrame : COMObject
    {
        internal TextFrame(Shape parent) : base(parent)
        {
        }

        public Range TextRange => null;
    }

    public class ShapeRange : COMObject, IEnumerable<Shape>
    {
        internal ShapeRange(COMObject parent) : base(parent)
        {
        }

        public int Count => 0;

        public IEnumerator<Shape> GetEnumerator() => Enumerable.Empty<Shape>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // ---- windows, views ----

    public class Window : COMObject
    {
        internal Window(Document document) : base(document)
        {
            Document = document;
            View = new View(this);
        }

        public Document Document { get; }

        public string Caption => Document.Name;

        /// <summary>No window stands behind the stand-in's windows: no handle, so a dialog has no owner.</summary>
        public int Hwnd => 0;

        public View View { get; }

        public bool Visible { get; set; } = true;

        public void Activate() => Document.Activate();

        /// <summary>Nothing is laid out, so no point maps to text.</summary>
        public object RangeFromPoint(int x, int y) => null;

        /// <summary>
        /// Word scrolls the window to show the given range or shape; here nothing is shown, so
        /// nothing happens.
        /// </summary>
        public void ScrollIntoView(object obj, object start = null)
        {
        }
    }

    public class Windows : COMObject, IEnumerable<Window>
    {
        private readonly Application _application;

        internal Windows(Application application) : base(application)
        {
            _application = application;
        }

        public int Count => _application.DocumentList.Count;

        /// <summary>As in Word, the active window comes first.</summary>
        public IEnumerator<Window> GetEnumerator() =>
            _application.DocumentList.OrderBy(d => d != _application.ActiveDocument).Select(d => d.Window).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class View : COMObject
    {
        internal View(Window window) : base(window)
        {
            RevisionsFilter = new RevisionsFilter(this);
        }

        public WdViewType Type { get; set; } = WdViewType.wdPrintView;
        public bool ShowAll { get; set; }
        public bool ShowHiddenText { get; set; }
        public bool ShowRevisionsAndComments { get; set; } = true;
        public RevisionsFilter RevisionsFilter { get; }
    }

    public class RevisionsFilter : COMObject
    {
        internal RevisionsFilter(View view) : base(view)
        {
        }

        public WdRevisionsMarkup Markup { get; set; } = WdRevisionsMarkup.wdRevisionsMarkupAll;
    }
}
