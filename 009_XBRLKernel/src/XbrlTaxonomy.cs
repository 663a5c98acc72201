/*
 * Builds an XBRL taxonomy either from a set of schema paths or from the schemaRef and linkbaseRef
 * entries of an instance document. Both ways walk schema imports depth-first, collect every
 * reachable schema once by cache path, mark the directly referenced ones as root schemas, and
 * gather linkbase paths into one XbrlLinkbase. Taxonomies built from schema paths are cached per
 * set of paths; those built from an instance are not. Lookups then search Schemas for elements by
 * name, namespace or locator, and scan the label links for an element's labels.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Generic;
using System.IO;
using System.Collections.Concurrent;

namespace XBRLKernel
{

    public class XbrlTaxonomy
    {

        /// <summary>
        /// Static cache keyed by the sorted, comma-joined cache paths of the requested schemas.
        /// </summary>
        static ConcurrentDictionary<string, XbrlTaxonomy> instances = new ConcurrentDictionary<string, XbrlTaxonomy>();

        private static XbrlTaxonomy LoadFromSchema(params SchemaLocation[] schemaLocations)
        {
            var xbrlTaxonomy = new XbrlTaxonomy();
            xbrlTaxonomy.LoadFromXsds(schemaLocations);
            return xbrlTaxonomy;
        }
        /// <summary>
        /// 加载XBRL分类标准，包括schema和label等linkbase。<br/>
        /// 考虑到效率，使用缓存。
        /// </summary>
        /// <param name="schemaPaths"></param>
        /// <returns></returns>
        public static XbrlTaxonomy GetXbrlTaxonomy(params string[] schemaPaths)
        {
            var list = new List<SchemaLocation>();
            var cachedPaths = new List<string>();
            foreach (var sp in schemaPaths)
            {
                var cachedPath = XbrlUtilities.GetSchemaPath(sp, sp);
                list.Add(new SchemaLocation(sp, cachedPath));
                cachedPaths.Add(cachedPath);
            }
            // Sorting makes the key independent of argument order: paths b, a give the same key as
            // a, b. Duplicates are kept, so passing a twice gives a different key from passing it
            // once.
            cachedPaths.Sort();
            var key = string.Join(",", cachedPaths.ToArray());
            // The factory builds from the list captured in this call; if two callers race, a
            // taxonomy may be built twice but only one is kept.
            return instances.GetOrAdd(key, (p) => XbrlTaxonomy.LoadFromSchema(list.ToArray()));
        }

        /// <summary>
        /// 从XBRL实例文件加载分类标准
        /// </summary>
        /// <param name="instanceFilePath"></param>
        /// <returns></returns>
        public static XbrlTaxonomy LoadFromXbrlInstance(string instanceFilePath)
        {
            // Each call reads the instance and walks its schemas again, though the schemas
            // themselves come from the XbrlSchema cache.
            XbrlTaxonomy td = new XbrlTaxonomy();
            td.LoadFromInstance(instanceFilePath);
            return td;
        }

        private XbrlTaxonomy()
        {

        }

        private void ReadXmlSchemas(XElement rootElement, XmlNamespaceManager namespaceManager, string instanceFilePath)
        {
            var dic = new Dictionary<string, XbrlSchema>();
            string tns = namespaceManager.LookupPrefix("http://www.xbrl.org/2003/linkbase");
            var schemaRefs = rootElement.XPathSelectElements(string.Format("//{0}:schemaRef", tns), namespaceManager);
            // With no schemaRef, Schemas and RootSchemas are set empty and no schema is read.
            if (schemaRefs.Count() > 0)
            {
                var locations = new List<SchemaLocation>();
                foreach (var sr in schemaRefs)
                {
                    var href = XbrlUtilities.GetXlinkAttributeValue(sr, "href");
                    // Each href is resolved against the instance file's path, while the href as
                    // written is kept as the location.
                    var path = XbrlUtilities.GetSchemaPath(href, instanceFilePath);
                    locations.Add(new SchemaLocation(href, path));
                }

                foreach (var l in locations)
                {
                    ReadXmlSchemas(l, dic);
                }
                Schemas = dic.Values.ToList();
                RootSchemas = new List<XbrlSchema>();

                // A schema is a root schema when its cache path equals a schemaRef path as a plain
                // string; schemas reached only through imports stay out of RootSchemas.
                foreach (var s in Schemas)
                {
                    foreach (var l in locations)
                    {
                        if (l.CacheFile == s.Location.CacheFile)
                        {
                            RootSchemas.Add(s);
                            break;
                        }
                    }
                }


            }
            else
            {
                Schemas = new List<XbrlSchema>();
                RootSchemas = new List<XbrlSchema>();
            }
        }

        private static void ReadXmlSchemas(SchemaLocation schemaLocation, Dictionary<string, XbrlSchema> schemaDic)
        {

            // The check runs before recursion and a schema is added before its imports are
            // visited, so cyclic imports end: if A imports B and B imports A, A is added, B is
            // added, and the second visit to A returns here.
            if (schemaDic.ContainsKey(schemaLocation.CacheFile))
            {
                return;
            }

            // A path with no local file is skipped silently, together with everything reachable
            // only through it.
            if (!File.Exists(schemaLocation.CacheFile))
            {
                return;
            }

            var schema = XbrlSchema.Get(schemaLocation);

            schemaDic.Add(schemaLocation.CacheFile, schema);


            foreach (var import in schema.Imports)
            {
                ReadXmlSchemas(import, schemaDic);
            }
        }

        private void LoadFromInstance(string filePath)
        {
            using (var reader = XmlReader.Create(filePath))
            {

                var rootElement = XElement.Load(reader);
                var nsManager = XbrlUtilities.GetNamespaceManager(rootElement, reader.NameTable);

                // Schemas must be read first, because ReadLinkBase iterates Schemas to add each
                // schema's linkbase references.
                ReadXmlSchemas(rootElement, nsManager, filePath);
                ReadLinkBase(rootElement, nsManager, filePath);
            }
        }

        private void LoadFromXsds(params SchemaLocation[] schemaLocations)
        {
            var dic = new Dictionary<string, XbrlSchema>();
            this.RootSchemas = new List<XbrlSchema>();
            
            foreach (var item in schemaLocations)
            {
                ReadXmlSchemas(item, dic);
            }

            Schemas = dic.Values.ToList();
            foreach (var s in Schemas)
            {
                // Root schemas are those whose cache path equals one of the requested paths.
                if (schemaLocations.Any(l => l.CacheFile == s.Location.CacheFile))
                {
                    RootSchemas.Add(s);
                }
            }
            // Linkbase paths from all schemas are concatenated in Schemas order; duplicates are
            // not removed here.
            var linkbaseRefs = new List<string>();
            foreach (var schema in Schemas)
            {
                if (schema.LinkBaseRefs != null)
                {
                    linkbaseRefs.AddRange(schema.LinkBaseRefs);
                }
            }
            Linkbase = new XbrlLinkbase(linkbaseRefs);
        }

        private void ReadLinkBase(XElement rootElement, XmlNamespaceManager nsManager, string filePath)
        {
            // The instance's own linkbaseRef paths come first, followed by those declared in each
            // schema.
            List<string> linkbaseRefs = this.ReadLinkbaseRefs(rootElement, nsManager, filePath);
            foreach (var schema in Schemas)
            {
                if (schema.LinkBaseRefs != null)
                {
                    linkbaseRefs.AddRange(schema.LinkBaseRefs);
                }
            }

            Linkbase = new XbrlLinkbase(linkbaseRefs);
        }

        private List<string> ReadLinkbaseRefs(XElement element, XmlNamespaceManager namespaceManager, string filePath)
        {
            var linkbaseRefs = new List<string>();

            string prefix = namespaceManager.LookupPrefix("http://www.xbrl.org/2003/linkbase");
            var linkbaseRefElements = element.XPathSelectElements(string.Format("//{0}:linkbaseRef", prefix), namespaceManager);
            foreach (var lbr in linkbaseRefElements)
            {
                var relativeLink = lbr.Attribute((XNamespace)"http://www.w3.org/1999/xlink" + "href").Value;
                // Hrefs are resolved against the instance file, in the same way as its schemaRefs.
                var cacheFilePath = XbrlUtilities.GetSchemaPath(relativeLink, filePath);
                linkbaseRefs.Add(cacheFilePath);
            }
            return linkbaseRefs;
        }

        /// <summary>
        /// 寻找根节点XBRL instance所引用的XML schema。
        /// </summary>
        internal XbrlSchema GetSchemaWithNamespace(string namespaceURI)
        {
            // Returns the first schema whose target namespace matches exactly, or null when none
            // does.
            foreach (var item in Schemas)
            {
                if (item.TargetNamespace.Equals(namespaceURI))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// 根据元素名在分类标准中查找元素。
        /// </summary>
        /// <param name="eleName">要查找的元素名（原始名称，不加命名空间）。</param>        
        public Element GetElement(string eleName)
        {
            Element e = null;
            // Searches by local name only, so when two schemas declare the same name the one
            // earlier in Schemas wins; returns null if none declares it.
            foreach (var schema in this.Schemas)
            {
                e = schema.GetElement(eleName);
                if (e != null) break;
            }
            return e;
        }

        /// <summary>
        /// 根据带命名空间的元素名在分类标准中查找元素。
        /// </summary>
        /// <param name="eleName"></param>
        /// <returns></returns>
        public Element GetElement(XmlQualifiedName eleName)
        {
            // The search stops at the first schema with a matching namespace and returns its
            // result, even null; a later schema with the same target namespace is not consulted.
            foreach (var schema in this.Schemas)
            {
                if (schema.TargetNamespace == eleName.Namespace)
                {
                    return schema.GetElement(eleName.Name);
                }
            }
            return null;
        }

        /// <summary>
        /// 根据命名空间和元素名在分类标准中查找元素。
        /// </summary>
        /// <param name="targetNamespace"></param>
        /// <param name="localName"></param>
        /// <returns></returns>
        public Element GetElement(string targetNamespace, string localName)
        {
            foreach (var schema in this.Schemas)
            {
                if (schema.TargetNamespace == targetNamespace)
                {
                    return schema.GetElement(localName);
                }
            }
            return null;
        }

        /// <summary>
        /// 获取XBRL元素的标签，用于查出元素含义。
        /// </summary>
        public List<Label> GetLabels(Element ele)
        {

            var labels = new List<Label>();

            // Every arc of every label link is scanned, comparing only the locator's id fragment
            // with the element id; the locator's document part is not compared.
            foreach (var link in this.Linkbase.LabelLinks)
            {
                foreach (var arc in link.LabelArcs)
                {
                    var loc = arc.FromLocator;
                    var label = arc.ToLabel;
                    // An arc whose comparison throws, such as one whose locator has a null id, is
                    // skipped instead of ending the scan.
                    try
                    {
                        if (loc.HrefResourceId.Equals(ele.Id))
                        {
                            labels.Add(label);
                        }
                    }
                    catch (Exception) { }
                }
            }
            return labels;
        }

        /// <summary>
        /// 获取XBRL元素的中文标签，用于查出元素含义。
        /// </summary>
        public string GetZhLabel(Element ele, string role = "")
        {
            // Stays empty when no Chinese label matches.
            string result = "";
            var labels = GetLabels(ele);

            // Later matches overwrite earlier ones, so the last match wins: with no role given and
            // Chinese standard then terse labels in that order, the terse text is returned.
            foreach (var lbl in labels)
            {
                // Language codes are compared case-insensitively, and only zh and zh-cn count.
                if (lbl.Lang.ToLower() == "zh" || lbl.Lang.ToLower() == "zh-cn")
                {
                    if (role != "")
                    {
                        if (lbl.Role == role)
                        {
                            result = lbl.Value;
                        }
                    }
                    else
                    {
                        result = lbl.Value;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 在此分类标准中寻找指定的locator所引用的元素。
        /// </summary>
        public Element LocateElement(string filePath, Locator locator)
        {
            foreach (var s in this.Schemas)
                {
                    var path1 = s.Location.CacheFile;
                    // The locator's document part is resolved against filePath and compared with
                    // each schema's cache path through IsPathEqual rather than plain string
                    // equality.
                    var path2 = XbrlUtilities.GetSchemaPath(locator.HrefDocumentUri, filePath);
                    if (PathHelper.IsPathEqual(path1, path2))
                    {
                        // When a schema with the matching path lacks the id, the loop goes on to
                        // any other schema with an equal path.
                        var ele = s.LocateElement(locator);
                        if (ele != null)
                        {
                            return ele;
                        }
                    }
                }
            return null;
        }

        /// <summary>
        /// 返回一个XML的XmlNamespaceManager。
        /// </summary>
        public XmlNamespaceManager GenerateNamespaceManager()
        {
            // Stays null, and is returned as null, when Schemas has not been set.
            XmlNamespaceManager nsManager = null;
            if (this.Schemas != null)
            {
                foreach (var item in this.Schemas)
                {
                    if (nsManager == null)
                    {
                        // The merged manager shares the first schema's name table.
                        nsManager = new XmlNamespaceManager(item.NamespaceManager.NameTable);
                    }
                    // Merge namespaces.
                    foreach (string ns in item.NamespaceManager)
                    {
                        var value = item.NamespaceManager.LookupNamespace(ns);
                        // A prefix already present is kept, so the earliest schema in Schemas wins
                        // when two map a prefix differently; the xmlns prefix is skipped and
                        // mappings the manager rejects are dropped.
                        if (!nsManager.HasNamespace(ns) && !ns.Equals("xmlns"))
                        {
                            try
                            {
                                nsManager.AddNamespace(ns, value);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                // After merging, fixed mappings are added for the default instance namespace and
                // for the iso4217, xsi, link and xlink prefixes.
                nsManager.AddNamespace("", "http://www.xbrl.org/2003/instance");
                // iso4217 currency
                nsManager.AddNamespace("iso4217", "http://www.xbrl.org/2003/iso4217");
                nsManager.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");

                nsManager.AddNamespace("link", "http://www.xbrl.org/2003/linkbase");
                nsManager.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
            }
            return nsManager;
        }

        /// <summary>
        /// Schemas named directly by the requested paths or by the instance's schemaRefs, as
        /// opposed to those reached only through imports.
        /// </summary>
        public List<XbrlSchema> RootSchemas { get; private set; }

        /// <summary>
        /// 获取此XBRL分类标准下的所有XML schema。
        /// </summary>
        public List<XbrlSchema> Schemas { get; private set; }

        /// <summary>
        /// Built from every linkbase path gathered while loading, by either load method.
        /// </summary>
        public XbrlLinkbase Linkbase { get; private set; }

    }
}
