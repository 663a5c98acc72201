/*
 * Loads a mapping document that ties report elements (items, tuples, placeholders, sections and
 * custom contexts) to XBRL concepts, and keeps it in memory as a tree plus flat lists of contexts,
 * units, constants, checks and document parts. It can also write the whole thing back out as XML.
 * TryParseFile and TryParse fill a new instance through a fixed sequence of Read steps. The
 * taxonomy step comes first because the mapping step resolves Concept attributes through the
 * namespace manager it builds. The query methods walk HierarchicalMappings recursively through
 * each element's Children, while ToXmlDoc and the Get*XmlPart methods rebuild XML through Generate
 * steps that take prefixes from NamespaceManager and concept prefixes from
 * TaxonomyNamespaceManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Xml.XPath;

using XBRLKernel;
using static XBRLKernel.Enums;
using PRILATO.Common.Utils;
using static PRILATO.Common.Utils.Logger;

namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// State is filled once by the Read steps and then queried or serialized; the lists are exposed
    /// directly, so callers can edit them before writing.
    /// </summary>
    internal class Mapping
    {

        #region 属性

        /// <summary>
        /// Set only by TryParseFile; TryParse and the constructor leave it null.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Read from the Version attribute of the cm:mappings element and written back onto the
        /// same element by GenerateMappingElements.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Read from and written to the Key attribute of cm:mappings, just like Version.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Prefix map used for the XPath queries while reading, which need the "cm" prefix and
        /// prefixes for the XBRL link and instance namespaces. When writing, it supplies the root
        /// namespace declarations and the prefixes of unit measures.
        /// </summary>
        public XmlNamespaceManager NamespaceManager { get; private set; }

        /// <summary>
        /// Built from Taxonomy, so it stays null until ReadTaxonomy or ChangeTaxonomy loads one.
        /// Concept attributes are resolved against it when read and prefixed through it when
        /// written.
        /// </summary>
        public XmlNamespaceManager TaxonomyNamespaceManager { get; private set; }

        /// <summary>
        /// Stays null when the document has no schemaRef element. GenerateSchemaRefElement iterates
        /// its root schemas, so ToXmlDoc needs it to be set.
        /// </summary>
        public XbrlTaxonomy Taxonomy { get; private set; }

        /// <summary>
        /// Holds only the top-level mapping elements; nested ones hang off each element's Children,
        /// which is why every query below recurses.
        /// </summary>
        public List<MappingElementBase> HierarchicalMappings { get; private set; }

        public List<Context> Contexts { get; private set; }

        public List<Unit> Units { get; private set; }

        /// <summary>
        /// Raw child elements of cm:consts, kept as XElement and written back as their own
        /// serialized text.
        /// </summary>
        public List<XElement> ConstItems { get; private set; }

        public XbrlCheck XbrlCheck { get; private set; }

        /// <summary>
        /// ReadExtDocParts assigns an instance even when the document has no ExtDocParts element,
        /// in which case it is empty.
        /// </summary>
        public ExtDocParts ExtDocParts { get; set; }

        /// <summary>
        /// Secondary mapping trees; each one carries only Version, Key and HierarchicalMappings,
        /// with everything else left at constructor defaults.
        /// </summary>
        public List<Mapping> ExtPartMappings { get; set; }
        #endregion

        #region 构造

        /// <summary>
        /// Starts every list empty so a bare instance can be queried or serialized without null
        /// checks on them. The parse methods replace NamespaceManager with one built for the
        /// document, so the "cm" entry added here serves unparsed instances such as the ext-part
        /// mappings.
        /// </summary>
        public Mapping()
        {
            HierarchicalMappings = new List<MappingElementBase>();
            Contexts = new List<Context>();
            Units = new List<Unit>();
            ConstItems = new List<XElement>();
            ExtPartMappings = new List<Mapping>();

            NamespaceManager = new XmlNamespaceManager(new NameTable());
            NamespaceManager.AddNamespace("cm", Constants.XbrlNamespaceMapping);
        }
        #endregion

        /// <summary>
        /// 解析映射文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="mapping"></param>
        /// <returns></returns>
        public static bool TryParseFile(string filePath, out Mapping mapping)
        {
            mapping = null;

            try
            {
                using (XmlReader reader = XmlReader.Create(filePath))
                {
                    // The instance is assigned to the out parameter before loading. If a later
                    // step throws, mapping can hold a partly filled object while the method
                    // returns false, so callers should go by the return value.
                    mapping = new Mapping();
                    mapping.FilePath = filePath;

                    XElement root = XElement.Load(reader);
                    // The manager returned for the loaded root, built with the reader's name
                    // table, replaces the constructor's and is what every Read step queries with.
                    mapping.NamespaceManager = XbrlUtilities.GetNamespaceManager(root, reader.NameTable);

                    // Order matters here: ReadTaxonomy sets TaxonomyNamespaceManager, which
                    // ReadMappings and ReadExtPartMappings pass to GetAttributeQName for each
                    // Concept attribute. The other steps use only the root and NamespaceManager.
                    mapping.ReadTaxonomy(root);
                    mapping.ReadMappings(root);
                    mapping.ReadContexts(root);
                    mapping.ReadUnits(root);
                    mapping.ReadConstEles(root);
                    mapping.ReadXbrlCheck(root);
                    mapping.ReadExtDocParts(root);
                    mapping.ReadExtPartMappings(root);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, from an unreadable file to a missing required attribute, is logged
                // and turned into false rather than rethrown.
                LogHelper.LogErrMsg(ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the same read sequence as TryParseFile, but from an XML string; FilePath stays
        /// unset and failures are swallowed without logging.
        /// </summary>
        public static bool TryParse(string xmlContent, out Mapping mapping)
        {
            mapping = null;

            try
            {
                mapping = new Mapping();
                XElement root = XElement.Parse(xmlContent);

                // The content is parsed a second time into an XmlDocument whose only use is to
                // supply a name table for the namespace manager.
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml(xmlContent);
                mapping.NamespaceManager = XbrlUtilities.GetNamespaceManager(root, xdoc.NameTable);

                mapping.ReadTaxonomy(root);
                mapping.ReadMappings(root);
                mapping.ReadContexts(root);
                mapping.ReadUnits(root);
                mapping.ReadConstEles(root);
                mapping.ReadXbrlCheck(root);
                mapping.ReadExtDocParts(root);
                mapping.ReadExtPartMappings(root);

                return true;
            }
            catch
            {
                return false;
            }
        }

        #region 查询

        /// <summary>
        /// 通过Id查找映射元素
        /// </summary>
        /// <param name="id"></param>
        public MappingElementBase GetMappingById(string id)
        {
            // Null or empty ids return null at once, so an element without an id can never be
            // found by this search.
            if (string.IsNullOrEmpty(id))
                return null;

            return this.GetMappingById(HierarchicalMappings, id);
        }

        /// <summary>
        /// Checks a whole sibling list with FirstOrDefault before descending into each sibling's
        /// subtree in turn. Example: for a top level of [A with child X (id "5"), B (id "5")], the
        /// result is B, because the top level is checked before A's children are visited. When ids
        /// repeat at one level, the first in list order wins.
        /// </summary>
        private MappingElementBase GetMappingById(IEnumerable<MappingElementBase> mappings, string id)
        {
            MappingElementBase mapping = mappings.FirstOrDefault(m => m.Id == id);
            if (mapping != null)
                return mapping;

            foreach (var item in mappings)
            {
                mapping = this.GetMappingById(item.Children, id);
                if (mapping != null)
                    return mapping;
            }

            return null;
        }

        /// <summary>
        /// 通过Concept查找映射元素
        /// </summary>
        /// <param name="concept"></param>
        public List<MappingElementBase> GetMappingsByConcept(XmlQualifiedName concept)
        {
            // Collects items and tuples whose Concept equals the given name. XmlQualifiedName
            // equality compares local name and namespace, so prefixes play no part.
            List<MappingElementBase> result = new List<MappingElementBase>();
            this.GetMappingsByConcept(HierarchicalMappings, concept, result);

            return result;
        }

        private void GetMappingsByConcept(IEnumerable<MappingElementBase> mappings, XmlQualifiedName concept, List<MappingElementBase> result)
        {
            // Matches at one level are added before any of their descendants, so the result is
            // grouped by level rather than in document order. Example: [A with matching child C, B
            // matching] yields [B, C].
            var mes = mappings.Where(m => (m is Item && (m as Item).Concept == concept) || (m is Tuple && (m as Tuple).Concept == concept));
            result.AddRange(mes);

            foreach (var item in mappings)
            {
                this.GetMappingsByConcept(item.Children, concept, result);
            }
        }

        /// <summary>
        /// 通过x轴y轴的占位符标记查找id对应的映射
        /// </summary>
        public List<Item> GetMappingsByPlaceholder(string placeholderX, string placeholderY)
        {
            // Collects only Item elements whose two placeholder marks both equal the arguments,
            // using StringEquals.
            List<Item> rtn = new List<Item>();

            this.GetMappingsByPlaceholder(HierarchicalMappings, placeholderX, placeholderY, rtn);
            return rtn;
        }

        /// <summary>
        /// Walks the tree depth-first in pre-order, so each element is tested before its children.
        /// Only Item elements can match, but every kind of element is descended into.
        /// </summary>
        private void GetMappingsByPlaceholder(IEnumerable<MappingElementBase> mappings, string placeholderX, string placeholderY, List<Item> rtn)
        {
            foreach (var item in mappings)
            {
                Item itemMapping = item as Item;
                if (itemMapping != null && StringEquals(itemMapping.PlaceholderX, placeholderX) && StringEquals(itemMapping.PlaceholderY, placeholderY))
                {
                    rtn.Add(itemMapping);
                }

                this.GetMappingsByPlaceholder(item.Children, placeholderX, placeholderY, rtn);
            }
        }

        /// <summary>
        /// Treats null and empty as the same value, so an item with no PlaceholderY matches a query
        /// passing "" for it, and the reverse. Otherwise the strings are compared with ordinal
        /// equality.
        /// </summary>
        private static bool StringEquals(string value1, string value2)
        {
            if (value1 == value2)
                return true;

            if (string.IsNullOrEmpty(value1) && string.IsNullOrEmpty(value2))
                return true;

            return false;
        }

        /// <summary>
        /// Returns every element assignable to T in pre-order, so asking for MappingElementBase
        /// flattens the whole tree. Subclasses of T are included because the test uses is.
        /// </summary>
        public List<T> GetMappingElements<T>() where T : MappingElementBase
        {
            List<T> items = new List<T>();
            this.GetMappingElements(HierarchicalMappings, items);

            return items;
        }

        private void GetMappingElements<T>(IEnumerable<MappingElementBase> mappings, List<T> items) where T : MappingElementBase
        {
            if (mappings != null)
            {
                foreach (var item in mappings)
                {
                    if (item is T)
                        items.Add(item as T);

                    if (item.Children != null)
                        this.GetMappingElements(item.Children, items);
                }
            }
        }

        public List<Item> GetMappingsByLinkTo(string linkTo)
        {
            // A null or empty linkTo gives null, not an empty list.
            if (string.IsNullOrEmpty(linkTo))
                return null;

            List<Item> matchedMappings = new List<Item>();
            this.GetMappingsByLinkTo(HierarchicalMappings, linkTo, matchedMappings);
            return matchedMappings;
        }

        private void GetMappingsByLinkTo(IEnumerable<MappingElementBase> mappings, string linkTo, List<Item> matchedMappings)
        {
            if (mappings == null)
                return;

            // LinkTo holds the ';'-separated parts of the attribute, and List.Contains compares
            // whole entries. For LinkTo "a;b", the queries "a" and "b" match, but "a;b" and "ab"
            // do not. As in the concept search, a level's matches come before its descendants'.
            var ms = mappings.Where(m => m is Item && (m as Item).LinkTo != null && (m as Item).LinkTo.Contains(linkTo));
            foreach (var item in ms)
                matchedMappings.Add(item as Item);

            foreach (var item in mappings)
            {
                this.GetMappingsByLinkTo(item.Children, linkTo, matchedMappings);
            }
        }
        #endregion

        /// <summary>
        /// True as soon as any item or tuple anywhere in the tree has this Concept.
        /// </summary>
        public bool IsMapped(XmlQualifiedName concept)
        {
            return this.IsMapped(HierarchicalMappings, concept);
        }

        /// <summary>
        /// Each element is checked before its children, and the walk stops at the first hit.
        /// </summary>
        private bool IsMapped(IEnumerable<MappingElementBase> mappings, XmlQualifiedName concept)
        {
            foreach (var item in mappings)
            {
                if (item is Item)
                {
                    Item mapping = item as Item;
                    if (mapping.Concept == concept)
                        return true;
                }
                else if (item is Tuple)   //元组
                {
                    Tuple mapping = item as Tuple;
                    if (mapping.Concept == concept)
                        return true;
                }

                if (this.IsMapped(item.Children, concept))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 读取本体信息
        /// </summary>
        private void ReadTaxonomy(XElement rootElement)
        {
            Dictionary<string, XbrlSchema> namespaceUrls = new Dictionary<string, XbrlSchema>();
            // Uses whatever prefix NamespaceManager holds for the XBRL link namespace, so the
            // XPath matches the document's own declaration.
            string xmlnsSl = NamespaceManager.LookupPrefix(Constants.XbrlNamespaceLink);

            var schemaRefEles = rootElement.XPathSelectElements(string.Format("//{0}:schemaRef", xmlnsSl), NamespaceManager);
            // Without any schemaRef, Taxonomy and TaxonomyNamespaceManager keep their current
            // values, which are null on a fresh instance. In that case Concept attributes are read
            // with a null manager.
            if (schemaRefEles.Count() > 0)
            {
                List<string> entryPoints = new List<string>();
                foreach (var schemaRef in schemaRefEles)
                {
                    // schemaRef elements without an xlink href are skipped; the rest become the
                    // taxonomy's entry points in document order.
                    string schemaHref = XbrlUtilities.GetXlinkAttributeValue(schemaRef, "href");
                    if (!string.IsNullOrEmpty(schemaHref))
                        entryPoints.Add(schemaHref);
                }

                Taxonomy = XbrlTaxonomy.GetXbrlTaxonomy(entryPoints.ToArray());
                TaxonomyNamespaceManager = Taxonomy.GenerateNamespaceManager();
            }
        }

        /// <summary>
        /// Swaps in another taxonomy and rebuilds TaxonomyNamespaceManager from it. Concepts
        /// already parsed are qualified names, so they stay as they are; only the prefixes used to
        /// write them change.
        /// </summary>
        public void ChangeTaxonomy(XbrlTaxonomy taxonomy)
        {
            Taxonomy = taxonomy;
            TaxonomyNamespaceManager = Taxonomy.GenerateNamespaceManager();

            XmlNamespaceManager tnm = this.TaxonomyNamespaceManager;

            Dictionary<string, string> namespaces = new Dictionary<string, string>();
            foreach (string item in this.NamespaceManager)
            {
                string url = this.NamespaceManager.LookupNamespace(item);
                string prefix = tnm.LookupPrefix(url);
                string prefixInTaxonomy = this.TaxonomyNamespaceManager.LookupPrefix(url);

                if (!string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(prefixInTaxonomy))
                {
                    namespaces[item] = url;
                }
            }

            foreach (var ns in namespaces)
                this.NamespaceManager.RemoveNamespace(ns.Key, ns.Value);

            // Each taxonomy namespace whose URL has no prefix yet in NamespaceManager is added
            // under the taxonomy's prefix, so GenerateRootElement declares it. A URL that already
            // has a prefix keeps it.
            foreach (string item in this.TaxonomyNamespaceManager)
            {
                string url = this.TaxonomyNamespaceManager.LookupNamespace(item);
                string prefix = this.NamespaceManager.LookupPrefix(url);
                if (string.IsNullOrEmpty(prefix))
                {
                    this.NamespaceManager.AddNamespace(item, url);
                }
            }
        }

        /// <summary>
        /// 读取映射节点
        /// </summary>
        private void ReadMappings(XElement rootElement)
        {
            // Starts a fresh list, so a document without cm:mappings leaves an empty tree and
            // leaves Version and Key untouched.
            HierarchicalMappings = new List<MappingElementBase>();

            // Takes the first cm:mappings element in document order, at any depth.
            XElement mappingEle = rootElement.XPathSelectElement("//cm:mappings", NamespaceManager);
            if (mappingEle != null)
            {
                Version = mappingEle.GetAttributeValue("Version");
                Key = mappingEle.GetAttributeValue("Key");

                // Only direct cm children become top-level elements, and unknown cm names are
                // dropped by ParseMappingElement.
                foreach (XElement item in mappingEle.XPathSelectElements("cm:*", NamespaceManager))
                {
                    MappingElementBase mapping = this.ParseMappingElement(item);
                    if (mapping != null)
                    {
                        HierarchicalMappings.Add(mapping);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one mapping from a cm element and attaches its parsed cm child elements as Children,
        /// with Parent set. Boolean attributes that are absent take the defaults given in the calls
        /// below.
        /// </summary>
        private MappingElementBase ParseMappingElement(XElement element)
        {
            MappingElementBase mapping = null;

            switch (element.Name.LocalName)
            {
                case Constants.ItemElement:     //报表项元素

                    // Decimals, Format and unit are nullable: when the attributes are absent they
                    // stay null, and GenerateMappingElement then leaves them out again.
                    Item item = new Item
                    {
                        Id = element.GetAttributeValue("id"),
                        ContextRef = element.GetAttributeValue("ContextRef"),
                        Decimals = element.GetAttributeInt("Decimals"),
                        Label = element.GetAttributeValue("Label"),
                        UnitRef = element.GetAttributeValue("UnitRef"),
                        Concept = element.GetAttributeQName("Concept", TaxonomyNamespaceManager),
                        Role = element.GetAttributeValue("Role"),
                        PlaceholderX = element.GetAttributeValue("PlaceholderX"),
                        PlaceholderY = element.GetAttributeValue("PlaceholderY"),
                        Format = element.GetAttributeNullableEnum<ItemFormat>("Format"),
                        ItemUnit = element.GetAttributeNullableEnum<ItemUnit>("unit"),
                        LinkTo = new List<string>()
                    };
                    // LinkTo always gets a list, which is empty without the attribute. Split keeps
                    // empty parts, so "a;;b" gives three entries with an empty one in the middle.
                    string linkTo = element.GetAttributeValue("LinkTo");
                    if (!string.IsNullOrEmpty(linkTo))
                    {
                        item.LinkTo.AddRange(linkTo.Split(new char[] { ';' }));
                    }
                    mapping = item;

                    break;
                case Constants.TupleElement:    //元组元素
                    // Deletable defaults to false, which matches GenerateMappingElement writing it
                    // only when true.
                    mapping = new Tuple
                    {
                        Id = element.GetAttributeValue("id"),
                        Label = element.GetAttributeValue("Label"),
                        Type = element.GetAttributeEnum<TupleType>("type"),
                        Concept = element.GetAttributeQName("Concept", TaxonomyNamespaceManager),
                        Deletable = element.GetAttributeBoolean("Deletable", false),
                        Role = element.GetAttributeValue("Role"),
                        SwitchGroup = element.GetAttributeValue("SwitchGroup"),
                        SwitchCase = element.GetAttributeValue("SwitchCase")

                    };
                    break;
                case Constants.PlaceholderElement:  //占位符元素
                    // LockContent defaults to true when the attribute is absent, and it is written
                    // back every time.
                    mapping = new Placeholder
                    {
                        Id = element.GetAttributeValue("id"),
                        Label = element.GetAttributeValue("Label"),
                        Title = element.GetAttributeValue("Title"),
                        LockContent = element.GetAttributeBoolean("LockContent", true)
                    };
                    break;
                case Constants.SectionElement:  //区块元素
                    // Deletable and Flexible default to false here and are always written back.
                    mapping = new Section
                    {
                        Id = element.GetAttributeValue("id"),
                        Label = element.GetAttributeValue("Label"),
                        Title = element.GetAttributeValue("Title"),
                        Version = element.GetAttributeValue("Version"),
                        Deletable = element.GetAttributeBoolean("Deletable", false),
                        Flexible = element.GetAttributeBoolean("Flexible", false),
                        SwitchGroup = element.GetAttributeValue("SwitchGroup"),
                        SwitchCase = element.GetAttributeValue("SwitchCase")
                    };
                    break;
                case Constants.CustomContextElement: //自定义Context元素
                    mapping = new CustomContext
                    {
                        Id = element.GetAttributeValue("id"),
                        ContextRef = element.GetAttributeValue("ContextRef"),
                        Title = element.GetAttributeValue("Title")
                    };
                    break;
            }

            // An element with an unrecognized name yields null, so its whole subtree is skipped
            // along with it.
            if (mapping != null && element.HasElements)
            {
                foreach (var child in element.XPathSelectElements("cm:*", NamespaceManager))
                {
                    MappingElementBase childMapping = this.ParseMappingElement(child);
                    if (childMapping != null)
                    {
                        childMapping.Parent = mapping;
                        mapping.Children.Add(childMapping);
                    }
                }
            }

            return mapping;
        }

        /// <summary>
        /// 读取Context列表
        /// </summary>
        private void ReadContexts(XElement rootElement)
        {
            // Every instance-namespace context element in the document is read, at any depth,
            // including those written inside the cm contexts wrapper.
            this.Contexts = new List<Context>();

            string xmlnsXbrli = NamespaceManager.LookupPrefix(Constants.XbrlNamespaceInstance);

            var contextEles = rootElement.XPathSelectElements(string.Format("//{0}:context", xmlnsXbrli), NamespaceManager);

            foreach (var item in contextEles)
            {
                Contexts.Add(new Context(item, NamespaceManager, null));
            }
        }

        /// <summary>
        /// 读取Unit列表
        /// </summary>
        private void ReadUnits(XElement rootElement)
        {
            // Units are collected the same way as contexts, from anywhere in the document.
            this.Units = new List<Unit>();

            string xmlnsXbrli = NamespaceManager.LookupPrefix(Constants.XbrlNamespaceInstance);

            var unitEles = rootElement.XPathSelectElements(string.Format("//{0}:unit", xmlnsXbrli), NamespaceManager);

            foreach (var item in unitEles)
            {
                Units.Add(new Unit(item, NamespaceManager));
            }
        }

        private void ReadConstEles(XElement rootElement)
        {
            this.ConstItems = new List<XElement>();
            // Selects every element child of any cm:consts element.
            var constEles = rootElement.XPathSelectElements("//cm:consts/*", NamespaceManager);
            foreach (XElement ele in constEles)
            {
                // A child whose local name is that of consts, in any namespace, is not kept.
                if(ele.Name.LocalName != Constants.ConstsElement)
                    ConstItems.Add(ele);
            }
        }

        private void ReadXbrlCheck(XElement rootElement)
        {
            // A fresh XbrlCheck is created even when the document has no xbrlCheck element, so the
            // property is set after parsing.
            this.XbrlCheck = new XbrlCheck();
            var checkEles = rootElement.XPathSelectElements("//cm:xbrlCheck/*", NamespaceManager);
            foreach (XElement item in checkEles)
            {
                if (item.Name.LocalName == Existence.XElement)
                {
                    Existence existence = new Existence();
                    // The concept attribute is required: if it is missing, .Value on null throws
                    // and the whole parse returns false. Context and Regex stay unset when their
                    // attributes are absent.
                    existence.Concept = item.Attribute(Existence.ElementAtt).Value;
                    XAttribute context = item.Attribute(Existence.ContextAtt);
                    if (context != null)
                        existence.Context = context.Value;

                    XAttribute regex = item.Attribute(Existence.RegexAtt);
                    if (regex != null)
                        existence.Regex = regex.Value;

                    // Only the first condition child is read, and both of its attributes are
                    // required in the same way.
                    XElement conditionElement = item.Element(Condition.XElement);
                    if (conditionElement != null)
                    {
                        Condition condition = new Condition(string.Empty, string.Empty);
                        condition.Element = conditionElement.Attribute(Condition.ElementAtt).Value;
                        condition.Value = conditionElement.Attribute(Condition.ValueAtt).Value;
                        existence.Condition = condition;
                    }
                    this.XbrlCheck.Existences.Add(existence);
                }
                else if (item.Name.LocalName == Expression.XElement)
                {
                    Expression expression = new Expression(string.Empty);
                    // An expression is the full text content of its element.
                    expression.Element = item.Value;
                    this.XbrlCheck.Expressions.Add(expression);
                }
            }
        }

        private void ReadExtDocParts(XElement rootElement)
        {
            // Without the element an empty ExtDocParts is used, so GenerateExtDocParts still
            // writes an empty wrapper.
            XElement xBookmarkAddress = rootElement.XPathSelectElement("//cm:ExtDocParts", NamespaceManager);
            if (xBookmarkAddress != null)
                this.ExtDocParts = new ExtDocParts(xBookmarkAddress);
            else
                this.ExtDocParts = new ExtDocParts();
        }

        private void ReadExtPartMappings(XElement rootElement)
        {
            XElement extPartMappingsElement = rootElement.XPathSelectElement("//cm:ExtPartMappings", NamespaceManager);
            if (extPartMappingsElement != null)
            {
                // Each direct cm:mappings child becomes its own Mapping. Its elements are parsed
                // by this instance, so their Concepts resolve against this instance's
                // TaxonomyNamespaceManager. The child Mapping keeps the constructor's namespace
                // manager until GenerateExtPartMappings replaces it.
                foreach (XElement mappingFile in extPartMappingsElement.XPathSelectElements("cm:mappings", NamespaceManager))
                {
                    Mapping map = new Mapping();
                    map.HierarchicalMappings = new List<MappingElementBase>();
                    map.Version = mappingFile.GetAttributeValue("Version");
                    map.Key = mappingFile.GetAttributeValue("Key");

                    foreach (XElement item in mappingFile.XPathSelectElements("cm:*", NamespaceManager))
                    {
                        MappingElementBase mapping = this.ParseMappingElement(item);
                        if (mapping != null)
                        {
                            map.HierarchicalMappings.Add(mapping);
                        }
                    }

                    this.ExtPartMappings.Add(map);
                }
            }
        }

        /// <summary>
        /// Returns the document from ToXmlDoc as formatted text.
        /// </summary>
        public string ToXml()
        {
            XmlDocument xmlDoc = this.ToXmlDoc();
            return xmlDoc.ToFormatedString();
        }

        /// <summary>
        /// Builds a whole document in a set order: the cm mapping root with its namespace
        /// declarations, then schemaRefs, the mapping tree, contexts, units, consts, checks,
        /// document parts and, if there are any, ext-part mappings. GenerateSchemaRefElement needs
        /// Taxonomy to be set.
        /// </summary>
        public XmlDocument ToXmlDoc()
        {
            XmlDocument doc = new XmlDocument();

            XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(declaration);

            XmlElement root = this.GenerateRootElement(doc);

            this.GenerateSchemaRefElement(root);
            this.GenerateMappingElements(root);
            this.GenerateContextElements(root);
            this.GenerateUnitElements(root);
            this.GenerateConstElements(root);
            this.GenerateXbrlCheck(root);
            this.GenerateExtDocParts(root);
            this.GenerateExtPartMappings(root);

            return doc;
        }

        /// <summary>
        /// Each Get*XmlPart method builds a throwaway document holding only the root and one
        /// section. It then returns that section, which is the root's first child, without an XML
        /// declaration.
        /// </summary>
        public string GetUnitsXmlPart()
        {
            XmlDocument doc = new XmlDocument();

            XmlElement root = this.GenerateRootElement(doc);

            this.GenerateUnitElements(root);

            return doc.DocumentElement.FirstChild.ToFormatedString();
        }

        public string GetConstsXmlPart()
        {
            XmlDocument doc = new XmlDocument();

            XmlElement root = this.GenerateRootElement(doc);

            this.GenerateConstElements(root);

            return doc.DocumentElement.FirstChild.ToFormatedString();
        }

        public string GetXbrlCheckXmlPart()
        {
            XmlDocument doc = new XmlDocument();

            XmlElement root = this.GenerateRootElement(doc);

            this.GenerateXbrlCheck(root);

            return doc.DocumentElement.FirstChild.ToFormatedString();
        }

        public string GetExtDocPartXmlPart()
        {
            XmlDocument doc = new XmlDocument();

            XmlElement root = this.GenerateRootElement(doc);

            this.GenerateExtDocParts(root);

            return doc.DocumentElement.FirstChild.ToFormatedString();
        }

        /// <summary>
        /// Declares every prefix in NamespaceManager on the root, so nested elements in those
        /// namespaces can share the declarations. The empty prefix is declared as the XBRL instance
        /// namespace, whatever the manager maps it to; contexts and units are created in that
        /// namespace without a prefix. The reserved xmlns prefix is skipped because it cannot be
        /// declared.
        /// </summary>
        private XmlElement GenerateRootElement(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement("cm", "mapping", NamespaceManager.LookupNamespace("cm"));

            foreach (string item in NamespaceManager)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    if (item != "xmlns")
                        root.SetAttribute(string.Format("xmlns:{0}", item), NamespaceManager.LookupNamespace(item));
                }
                else
                    root.SetAttribute("xmlns", Constants.XbrlNamespaceInstance);
            }

            doc.AppendChild(root);
            return root;
        }

        private void GenerateSchemaRefElement(XmlElement rootElement)
        {
            string xmlnsLink = NamespaceManager.LookupPrefix(Constants.XbrlNamespaceLink);
            // Each root schema of Taxonomy becomes a simple xlink schemaRef. Hrefs that
            // PathHelper.IsNetPath rejects are converted with PathHelper.GetNetPath first.
            foreach (var entrypoint in Taxonomy.RootSchemas)
            {
                XmlElement schemaRef = rootElement.OwnerDocument.CreateElement(xmlnsLink, "schemaRef", Constants.XbrlNamespaceLink);
                string href = entrypoint.Location.Location;
                if (!PathHelper.IsNetPath(href))
                    href = PathHelper.GetNetPath(href);

                schemaRef.SetAttribute("href", "http://www.w3.org/1999/xlink", href);
                schemaRef.SetAttribute("type", "http://www.w3.org/1999/xlink", "simple");
                rootElement.AppendChild(schemaRef);
            }

        }

        private void GenerateMappingElements(XmlElement rootElement)
        {
            XmlElement mappingEle = rootElement.OwnerDocument.CreateElement("cm", "mappings", NamespaceManager.LookupNamespace("cm"));
            mappingEle.SetAttribute("Version", Version);
            mappingEle.SetAttribute("Key", Key);
            rootElement.AppendChild(mappingEle);

            // Top-level elements go directly under cm:mappings, and their children follow
            // recursively through GenerateMappingElement.
            foreach (MappingElementBase mapping in HierarchicalMappings)
            {
                GenerateMappingElement(mappingEle, mapping);
            }
        }

        /// <summary>
        /// Writes the element for one mapping and then its children beneath it, recursively.
        /// Optional string attributes that are null or empty are left out, and the kind of element
        /// is chosen by the runtime type of the mapping.
        /// </summary>
        private void GenerateMappingElement(XmlElement parent, MappingElementBase mapping)
        {
            XmlElement element = null;
            if (mapping is Tuple)
            {
                Tuple tuple = mapping as Tuple;

                element = parent.OwnerDocument.CreateElement("cm", Constants.TupleElement, NamespaceManager.LookupNamespace("cm"));
                if (!string.IsNullOrEmpty(tuple.Id))
                    element.SetAttribute("id", tuple.Id);
                if (!string.IsNullOrEmpty(tuple.Label))
                    element.SetAttribute("Label", tuple.Label);
                if (tuple.Concept != null)
                    element.SetAttribute("Concept", GetXmlQualifiedNameString(tuple.Concept, TaxonomyNamespaceManager));
                // type is always written, lower-cased.
                element.SetAttribute("type", tuple.Type.ToString().ToLower());
                if (!string.IsNullOrEmpty(tuple.Role))
                    element.SetAttribute("Role", tuple.Role);
                if(!string.IsNullOrEmpty(tuple.SwitchGroup))
                    element.SetAttribute("SwitchGroup", tuple.SwitchGroup);
                if (!string.IsNullOrEmpty(tuple.SwitchCase))
                    element.SetAttribute("SwitchCase", tuple.SwitchCase);
                // Deletable appears only when true; when it is absent it reads back as the parsing
                // default of false.
                if (tuple.Deletable)
                    element.SetAttribute("Deletable", tuple.Deletable.ToString());
            }
            else if (mapping is Item)
            {
                Item item = mapping as Item;

                element = parent.OwnerDocument.CreateElement("cm", Constants.ItemElement, NamespaceManager.LookupNamespace("cm"));
                if (!string.IsNullOrEmpty(item.Id))
                    element.SetAttribute("id", item.Id);
                if (!string.IsNullOrEmpty(item.ContextRef))
                    element.SetAttribute("ContextRef", item.ContextRef);
                if (!string.IsNullOrEmpty(item.Role))
                    element.SetAttribute("Role", item.Role);
                // Decimals and the two enum values are written only when set; Format and unit are
                // written as the enum member name.
                if (item.Decimals.HasValue)
                    element.SetAttribute("Decimals", item.Decimals.ToString());
                if (!string.IsNullOrEmpty(item.Label))
                    element.SetAttribute("Label", item.Label);
                if (!string.IsNullOrEmpty(item.UnitRef))
                    element.SetAttribute("UnitRef", item.UnitRef);
                if (item.Concept != null)
                    element.SetAttribute("Concept", GetXmlQualifiedNameString(item.Concept, TaxonomyNamespaceManager));
                if (!string.IsNullOrEmpty(item.PlaceholderX))
                    element.SetAttribute("PlaceholderX", item.PlaceholderX);
                if (!string.IsNullOrEmpty(item.PlaceholderY))
                    element.SetAttribute("PlaceholderY", item.PlaceholderY);
                // LinkTo entries are joined with ';', the separator ParseMappingElement splits on;
                // an empty list writes no attribute.
                if (item.LinkTo != null && item.LinkTo.Count > 0)
                    element.SetAttribute("LinkTo", string.Join(";", item.LinkTo));
                if (item.Format.HasValue)
                    element.SetAttribute("Format", item.Format.ToString());
                if (item.ItemUnit.HasValue)
                    element.SetAttribute("unit", item.ItemUnit.ToString());
            }
            else if (mapping is Placeholder)
            {
                Placeholder placeholder = mapping as Placeholder;

                element = parent.OwnerDocument.CreateElement("cm", Constants.PlaceholderElement, NamespaceManager.LookupNamespace("cm"));
                if (!string.IsNullOrEmpty(placeholder.Id))
                    element.SetAttribute("id", placeholder.Id);
                if (!string.IsNullOrEmpty(placeholder.Label))
                    element.SetAttribute("Label", placeholder.Label);
                if (!string.IsNullOrEmpty(placeholder.Title))
                    element.SetAttribute("Title", placeholder.Title);
                // LockContent is always written, even at its default of true.
                element.SetAttribute("LockContent", placeholder.LockContent.ToString());
            }
            else if (mapping is Section)
            {
                Section section = mapping as Section;

                element = parent.OwnerDocument.CreateElement("cm", Constants.SectionElement, NamespaceManager.LookupNamespace("cm"));
                if (!string.IsNullOrEmpty(section.Id))
                    element.SetAttribute("id", section.Id);
                if (!string.IsNullOrEmpty(section.Label))
                    element.SetAttribute("Label", section.Label);
                if (!string.IsNullOrEmpty(section.Title))
                    element.SetAttribute("Title", section.Title);
                if (!string.IsNullOrEmpty(section.Version))
                    element.SetAttribute("Version", section.Version);
                // Deletable and Flexible are always written, whatever their values.
                element.SetAttribute("Deletable", section.Deletable.ToString());
                element.SetAttribute("Flexible", section.Flexible.ToString());
                if (!string.IsNullOrEmpty(section.SwitchGroup))
                    element.SetAttribute("SwitchGroup", section.SwitchGroup);
                if (!string.IsNullOrEmpty(section.SwitchCase))
                    element.SetAttribute("SwitchCase", section.SwitchCase);
            }
            else if (mapping is CustomContext)
            {
                CustomContext con = mapping as CustomContext;

                element = parent.OwnerDocument.CreateElement("cm", Constants.CustomContextElement, NamespaceManager.LookupNamespace("cm"));
                if (!string.IsNullOrEmpty(con.Id))
                    element.SetAttribute("id", con.Id);
                if (!string.IsNullOrEmpty(con.ContextRef))
                    element.SetAttribute("ContextRef", con.ContextRef);
                if (!string.IsNullOrEmpty(con.Title))
                    element.SetAttribute("Title", con.Title);
            }

            parent.AppendChild(element);

            if (mapping.Children != null)
            {
                foreach (var childMapping in mapping.Children)
                    this.GenerateMappingElement(element, childMapping);
            }
        }

        private void GenerateContextElements(XmlElement rootElement)
        {
            // Contexts are nested in a cm contexts wrapper; ReadContexts finds them at any depth,
            // so the wrapper does not hide them.
            XmlElement contextsElement = rootElement.OwnerDocument.CreateElement("cm", Constants.ContextsElement, NamespaceManager.LookupNamespace("cm"));
            rootElement.AppendChild(contextsElement);

            XmlDocument doc = rootElement.OwnerDocument;
            foreach (Context context in this.Contexts)
            {
                // Context elements are created in the instance namespace without a prefix, relying
                // on the default namespace declared on the root.
                XmlElement contextElement = doc.CreateElement(Constants.ContextElement, Constants.XbrlNamespaceInstance);
                contextElement.SetAttribute("id", context.Id);
                contextsElement.AppendChild(contextElement);

                if (context.Entity != null)
                {
                    XmlElement entityEle = doc.CreateElement(Constants.EntityElement, Constants.XbrlNamespaceInstance);
                    contextElement.AppendChild(entityEle);

                    if (context.Entity.Identifier != null)
                    {
                        if (context.Entity.Identifier != null)
                        {
                            XmlElement identifierEle = doc.CreateElement(Constants.IdentifierElement, Constants.XbrlNamespaceInstance);
                            entityEle.AppendChild(identifierEle);
                            identifierEle.SetAttribute("scheme", context.Entity.Identifier.Scheme);
                            identifierEle.InnerText = context.Entity.Identifier.Value;
                        }
                    }

                    if (context.Entity.Segment != null)
                    {
                        // The segment's stored XML is appended after the identifier. Assigning
                        // InnerXml reparses the whole entity content, so the segment text must be
                        // well-formed XML, or the setter throws.
                        entityEle.InnerXml += context.Entity.Segment.Xml;
                    }
                }

                if (context.Period != null)
                {
                    XmlElement periodEle = doc.CreateElement(Constants.PeriodElement, Constants.XbrlNamespaceInstance);
                    contextElement.AppendChild(periodEle);

                    // Dates are written as year, month and day, so any time of day is dropped. A
                    // period type other than the three handled here leaves an empty period
                    // element.
                    if (context.Period.Type == ContextPeriodType.Instant)
                    {
                        XmlElement instantEle = doc.CreateElement(Constants.InstantElement, Constants.XbrlNamespaceInstance);
                        instantEle.InnerText = context.Period.InstantDate.ToString("yyyy-MM-dd");
                        periodEle.AppendChild(instantEle);
                    }
                    else if (context.Period.Type == ContextPeriodType.Duration)
                    {
                        XmlElement startDateEle = doc.CreateElement(Constants.StartDateElement, Constants.XbrlNamespaceInstance);
                        startDateEle.InnerText = context.Period.StartDate.ToString("yyyy-MM-dd");
                        periodEle.AppendChild(startDateEle);

                        XmlElement endDateEle = doc.CreateElement(Constants.EndDateElement, Constants.XbrlNamespaceInstance);
                        endDateEle.InnerText = context.Period.EndDate.ToString("yyyy-MM-dd");
                        periodEle.AppendChild(endDateEle);
                    }
                    else if (context.Period.Type == ContextPeriodType.Forever)
                    {
                        XmlElement foreverEle = doc.CreateElement(Constants.ForeverElement, Constants.XbrlNamespaceInstance);
                        periodEle.AppendChild(foreverEle);
                    }
                }

                if (context.Scenario != null)
                {
                    // The scenario XML goes at the end of the context, after entity and period,
                    // and is reparsed through InnerXml in the same way as the segment.
                    contextElement.InnerXml += context.Scenario.Xml;
                }
            }
        }

        private void GenerateUnitElements(XmlElement rootElement)
        {
            // Units are nested in a cm units wrapper, with each unit element in the instance
            // namespace and no prefix.
            XmlElement unitsElement = rootElement.OwnerDocument.CreateElement("cm", Constants.UnitsElement, NamespaceManager.LookupNamespace("cm"));
            rootElement.AppendChild(unitsElement);

            XmlDocument doc = rootElement.OwnerDocument;
            foreach (Unit unit in Units)
            {
                XmlElement unitElement = doc.CreateElement("unit", Constants.XbrlNamespaceInstance);
                unitElement.SetAttribute("id", unit.Id);
                unitsElement.AppendChild(unitElement);

                // A ratio unit becomes a divide element holding a numerator and a denominator,
                // each listing its measures; any other unit's Value is taken as a single Measure.
                if (unit.IsRatio)
                {
                    XmlElement divideEle = doc.CreateElement(Constants.DivideElement, Constants.XbrlNamespaceInstance);
                    unitElement.AppendChild(divideEle);

                    XmlElement numeratorEle = doc.CreateElement(Constants.NumeratorElement, Constants.XbrlNamespaceInstance);
                    divideEle.AppendChild(numeratorEle);

                    Ratio ratio = unit.Value as Ratio;
                    foreach (Measure msr in ratio.UnitNumerator)
                    {
                        XmlElement msrEle = doc.CreateElement(Constants.MeasureElement, Constants.XbrlNamespaceInstance);
                        numeratorEle.AppendChild(msrEle);
                        // Measure names are prefixed through NamespaceManager, not the taxonomy
                        // manager.
                        msrEle.InnerText = this.GetXmlQualifiedNameString(msr.Value, NamespaceManager);
                    }

                    XmlElement denominatorEle = doc.CreateElement(Constants.DenominatorElement, Constants.XbrlNamespaceInstance);
                    divideEle.AppendChild(denominatorEle);

                    foreach (Measure msr in ratio.UnitDenominator)
                    {
                        XmlElement msrEle = doc.CreateElement(Constants.MeasureElement, Constants.XbrlNamespaceInstance);
                        denominatorEle.AppendChild(msrEle);
                        msrEle.InnerText = this.GetXmlQualifiedNameString(msr.Value, NamespaceManager);
                    }
                }
                else
                {
                    XmlElement msrEle = doc.CreateElement(Constants.MeasureElement, Constants.XbrlNamespaceInstance);
                    unitElement.AppendChild(msrEle);

                    msrEle.InnerText = this.GetXmlQualifiedNameString((unit.Value as Measure).Value, NamespaceManager);
                }
            }
        }

        /// <summary>
        /// Turns a qualified name into prefix:local text using the given manager's prefix for its
        /// namespace. Example: local name Foo in namespace N gives "p:Foo" when the manager maps p
        /// to N. It gives plain "Foo" when N has no prefix there or the name has no namespace, and
        /// then the namespace is not carried in the text.
        /// </summary>
        private string GetXmlQualifiedNameString(XmlQualifiedName name, XmlNamespaceManager nm)
        {
            if (!string.IsNullOrEmpty(name.Namespace))
            {
                string prefix = nm.LookupPrefix(name.Namespace);
                if (string.IsNullOrEmpty(prefix))
                    return name.Name;
                else
                    return string.Format("{0}:{1}", prefix, name.Name);
            }
            else
            {
                return name.Name;
            }
        }

        private void GenerateConstElements(XmlElement rootElement)
        {
            XmlElement constsElement = rootElement.OwnerDocument.CreateElement("cm", Constants.ConstsElement, NamespaceManager.LookupNamespace("cm"));
            rootElement.AppendChild(constsElement);

            // The constants are serialized one after another with XElement.ToString and parsed
            // back in through InnerXml, which throws if the joined text is not well-formed.
            constsElement.InnerXml = string.Join("", from ci in ConstItems
                                                     select ci.ToString());
        }

        private void GenerateXbrlCheck(XmlElement rootElement)
        {
            // The xbrlCheck element is written even when XbrlCheck is null, in which case it is
            // left empty.
            XmlElement checkEle = rootElement.OwnerDocument.CreateElement("cm", "xbrlCheck", NamespaceManager.LookupNamespace("cm"));
            rootElement.AppendChild(checkEle);

            if (this.XbrlCheck == null)
                return;

            if (this.XbrlCheck.Existences != null)
            {
                foreach (Existence cm in this.XbrlCheck.Existences)
                {
                    // ImportNode copies each node into this document, because AppendChild rejects
                    // nodes owned by another document. Existences are written before expressions.
                    XmlNode cmNode = cm.ToXmlNode();
                    checkEle.AppendChild(rootElement.OwnerDocument.ImportNode(cmNode, true));
                }
            }

            if (this.XbrlCheck.Expressions != null)
            {
                foreach (Expression en in this.XbrlCheck.Expressions)
                {
                    XmlNode enNode = en.ToXmlNode();
                    checkEle.AppendChild(rootElement.OwnerDocument.ImportNode(enNode, true));
                }
            }
        }

        private void GenerateExtDocParts(XmlElement rootElement)
        {
            // The wrapper is always written, and each bookmark node is imported the same way as
            // the check nodes.
            XmlElement extDocPartEle = rootElement.OwnerDocument.CreateElement("cm", Constants.ExtDocPartsElement, NamespaceManager.LookupNamespace("cm"));
            rootElement.AppendChild(extDocPartEle);

            if (this.ExtDocParts != null)
            {
                foreach (ExtDocParts.XBookmark bookmark in this.ExtDocParts.BookmarkList)
                {
                    XmlNode node = bookmark.ToXmlNode();
                    extDocPartEle.AppendChild(rootElement.OwnerDocument.ImportNode(node, true));
                }
            }
        }

        private void GenerateExtPartMappings(XmlElement rootElement)
        {
            // When there are no ext-part mappings, no wrapper is written at all.
            if (this.ExtPartMappings != null && this.ExtPartMappings.Count > 0)
            {
                XmlElement extPartMappingsElement = rootElement.OwnerDocument.CreateElement("cm", Constants.ExtPartMappingsElement, NamespaceManager.LookupNamespace("cm"));
                rootElement.AppendChild(extPartMappingsElement);

                foreach (Mapping mapping in this.ExtPartMappings)
                {
                    // The child mappings are given this instance's managers before writing and
                    // keep them afterwards, so their concepts are prefixed just like the parent's.
                    // Each one writes a cm:mappings element with its Version and Key inside the
                    // wrapper, which is what ReadExtPartMappings reads back.
                    mapping.NamespaceManager = this.NamespaceManager;
                    mapping.TaxonomyNamespaceManager = this.TaxonomyNamespaceManager;
                    mapping.GenerateMappingElements(extPartMappingsElement);
                }
            }
        }
    }
}
