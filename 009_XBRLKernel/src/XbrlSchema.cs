/*
 * Loads an XML schema file from its local cache path once and shares the parsed result with every
 * caller that asks for the same normalized path. The constructor parses the file twice: first as
 * an XmlSchema for the target namespace and import locations, then as an XElement for linkbase
 * references, element declarations and role types. Elements are indexed in two dictionaries while
 * reading, one by id and one by name, which serve the lookup methods. SchemaLocation pairs the
 * location string a schema was referenced by with the local file actually read.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Collections.Generic;
using System.IO;
using System.Collections.Concurrent;

namespace XBRLKernel
{
    public class XbrlSchema
    {
        /// <summary>
        /// Static cache keyed by the normalized cache file path, so parsed schemas live for the
        /// whole process and are shared by every taxonomy that reaches them.
        /// </summary>
        private static ConcurrentDictionary<string, XbrlSchema> instances = new ConcurrentDictionary<string, XbrlSchema>();

        /// <summary>
        /// Index by declaration id, filled in ReadElements and used by LocateElement.
        /// </summary>
        private Dictionary<string, Element> elementIdDic;
        private Dictionary<string, Element> elementNameDic;

        /// <summary>
        /// Normalizing before the lookup lets differently written paths to one file share an entry.
        /// GetOrAdd may run the factory more than once when callers race, but only one schema is
        /// stored and returned to all of them.
        /// </summary>
        public static XbrlSchema Get(SchemaLocation location)
        {
            var key = PathHelper.NormalizePath(location.CacheFile);
            return instances.GetOrAdd(key, (p) => new XbrlSchema(location));

        }

        private XbrlSchema(SchemaLocation location)
        {
            // Location must be set first, because ReadImports and ReadLinkbaseRefs read
            // Location.CacheFile and Location.Location.
            Location = location;
            var filePath = PathHelper.NormalizePath(location.CacheFile);
            using(var reader = XmlReader.Create(filePath))
            {
            
                // No validation handler is passed, so a schema error during reading is raised as
                // an exception and the constructor fails.
                XmlSchema schema = XmlSchema.Read(reader, null);
                TargetNamespace = schema.TargetNamespace;
                ReadImports(schema);
            }
            using (var reader = XmlReader.Create(filePath))
            {
                var element = XElement.Load(reader);
                NamespaceManager = XbrlUtilities.GetNamespaceManager(element, reader.NameTable);
                ReadLinkbaseRefs(element, NamespaceManager);
                ReadElements(element, NamespaceManager);
                ReadRoleTypes(element, NamespaceManager);
            }
        }

        private void ReadImports(XmlSchema schema)
        {
            Imports = new List<SchemaLocation>();
            // Every entry in Includes (import, include or redefine) is read as an XmlSchemaExternal
            // and its schema location is recorded.
            foreach (XmlSchemaExternal import in schema.Includes)
            {
                var importPath = import.SchemaLocation;
                // The local path is resolved against this schema's cache file, while the location
                // string below may be rewritten to an absolute URI.
                var localPath = XbrlUtilities.GetSchemaPath(importPath, Location.CacheFile);
                var relativeImportLocation = import.SchemaLocation;
                // A relative import such as ../core.xsd is combined with this schema's absolute
                // Location, so nested imports keep a full address; an absolute or malformed
                // import, or a current location that is not absolute, leaves the string as
                // written.
                if (Uri.IsWellFormedUriString(relativeImportLocation, UriKind.RelativeOrAbsolute)) {
                    var relativeImportUri = new Uri(relativeImportLocation, UriKind.RelativeOrAbsolute);
                    if (!relativeImportUri.IsAbsoluteUri && !string.IsNullOrEmpty(Location.Location) && Uri.IsWellFormedUriString(Location.Location, UriKind.Absolute)) {
                        var currentLocation = new Uri(Location.Location, UriKind.Absolute);
                        relativeImportLocation = new Uri(currentLocation, relativeImportUri).OriginalString;   
                    }
                }
                var schemaLocation = new SchemaLocation(relativeImportLocation, localPath);
                Imports.Add(schemaLocation);

            }
        }

        private void ReadLinkbaseRefs(XElement element, XmlNamespaceManager namespaceManager)
        {
            LinkBaseRefs = new List<string>();

            // The prefix comes from the document's own declarations, so the XPath works whatever
            // prefix the file binds to the linkbase namespace.
            string tns = namespaceManager.LookupPrefix("http://www.xbrl.org/2003/linkbase");
            var linkbaseRefs = element.XPathSelectElements(string.Format("//{0}:linkbaseRef", tns), namespaceManager);
            foreach (var linkbaseRef in linkbaseRefs)
            {
                var relativeLink = linkbaseRef.Attribute((XNamespace)"http://www.w3.org/1999/xlink" + "href").Value;
                // Stored paths are local cache paths resolved against this schema's file, not the
                // href as written.
                LinkBaseRefs.Add(XbrlUtilities.GetSchemaPath(relativeLink, Location.CacheFile));
            }
        }

        private void ReadElements(XElement element, XmlNamespaceManager namespaceManager)
        {
            Elements = new List<Element>();
            elementIdDic = new Dictionary<string, Element>();
            elementNameDic = new Dictionary<string, Element>();
            string tns = namespaceManager.LookupPrefix("http://www.w3.org/2001/XMLSchema");
            // The descendant axis matches declarations at any depth, so nested local element
            // declarations are listed along with global ones.
            var elements = element.XPathSelectElements(string.Format("//{0}:element", tns), namespaceManager);
            foreach (var e in elements)
            {
                Element ele = new Element(e, namespaceManager, this);
                Elements.Add(ele);
                // Declarations without an id or name stay in Elements but cannot be found through
                // the lookups; on a duplicate id or name the later declaration replaces the
                // earlier one in the dictionary.
                if (!string.IsNullOrEmpty(ele.Id))
                {
                    elementIdDic[ele.Id] = ele;
                }
                if (!string.IsNullOrEmpty(ele.Name))
                {
                    elementNameDic[ele.Name] = ele;
                }
            }
        }

        private void ReadRoleTypes(XElement element, XmlNamespaceManager namespaceManager)
        {
            RoleTypes = new List<RoleType>();
            string tns = namespaceManager.LookupPrefix("http://www.xbrl.org/2003/linkbase");
            var roleTypes = element.XPathSelectElements(string.Format("//{0}:roleType", tns), namespaceManager).Cast<XElement>();
            // Role types are ordered by their definition text. A roleType without a definition
            // child sorts with a null key.
            var sortedRoleTypes = roleTypes.OrderBy((xe) => (string)xe.Element((XNamespace)"http://www.xbrl.org/2003/linkbase" + "definition"));

            // OrderBy keeps document order among equal definitions, and under the default string
            // comparer a missing definition sorts before any text.
            foreach (var rt in sortedRoleTypes)
            {
                RoleTypes.Add(new RoleType(rt));
            }
        }

        /// <summary>
        /// Matches only the fragment id of the locator, not its document part, so the caller must
        /// first pick the schema, as XbrlTaxonomy.LocateElement does; returns null when no
        /// declaration has that id.
        /// </summary>
        public Element LocateElement(Locator locator)
        {
            Element ele = null;
            elementIdDic.TryGetValue(locator.HrefResourceId, out ele);
            return ele;
        }

        /// <summary>
        /// Looks up by local name only and returns null when absent.
        /// </summary>
        public Element GetElement(string elementName)
        {
            Element ele = null;
            elementNameDic.TryGetValue(elementName, out ele);
            return ele;
        }

        public List<RoleType> RoleTypes { get; private set; }

        public List<Element> Elements { get; private set; }

        public string TargetNamespace { get; private set; }

        /// <summary>
        /// One entry per import, include or redefine of this schema, in document order.
        /// </summary>
        public List<SchemaLocation> Imports { get; private set; }

        public List<string> LinkBaseRefs { get; private set; }

        public SchemaLocation Location { get; private set; }

        public XmlNamespaceManager NamespaceManager { get; private set; }

    }

    /// <summary>
    /// The location is the string the schema was referenced by, possibly rewritten to an absolute
    /// URI; CacheFile is the local path that caching and comparisons use.
    /// </summary>
    public class SchemaLocation
    {
        public SchemaLocation(string location, string cacheFile)
        {
            Location = location;
            CacheFile = cacheFile;
        }

        public string CacheFile { get; private set; }

        public string Location { get; private set; }
    }

}
