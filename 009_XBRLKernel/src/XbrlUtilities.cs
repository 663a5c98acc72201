/*
 * Static helpers for the XBRL kernel. They read attributes and child elements of XElement nodes
 * and fall back to empty strings or null instead of failing. They also compare element trees by
 * structure, build namespace managers preloaded with XBRL prefixes, and resolve schema paths and
 * QNames. Remote schema hrefs depend on the taxonomy cache directory, so SetTaxonomyDirectory must
 * run before GetSchemaPath or TaxonomyDirecotryPath is read. The fact-list helpers walk Item and
 * Tuple trees recursively to find, drop or flatten items, or to copy the tuple structure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;


namespace XBRLKernel
{
    public class XbrlUtilities
    {
        /// <summary>
        /// The getter throws until SetTaxonomyDirectory has stored a non-empty path, and the
        /// private setter leaves that method as the only way to set it.
        /// </summary>
        public static string TaxonomyDirecotryPath
        {
            get
            {
                if (!string.IsNullOrEmpty(taxCacheDirPath))
                {
                    return taxCacheDirPath;
                }
                else
                {
                    throw new Exception("请先调用SetTaxonomyDirectory设置标引规范目录");
                }
            }
            private set { taxCacheDirPath = value; }
        }
        /// <summary>
        /// Static backing field shared across the process; it stays null until SetTaxonomyDirectory
        /// succeeds.
        /// </summary>
        static string taxCacheDirPath;
        #region 获取XElement等项目的特定属性或者元素值
        /// <summary>
        /// Returns the attribute's value, or an empty string when the attribute is absent, so
        /// callers cannot tell a missing attribute from an empty one.
        /// </summary>
        internal static string GetAttributeValue(XElement xElement, string attrName)
        {
            if (xElement.Attribute(attrName) != null)
            {
                return xElement.Attribute(attrName).Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Gives null when the attribute is missing, empty or not accepted by bool.TryParse, which
        /// takes "true" and "false" in any letter case but not "1" or "0".
        /// </summary>
        internal static bool? GetBooleanAttributeValue(XElement xElement, string attrName)
        {
            bool? returnValue = null;
            var attrValue = GetAttributeValue(xElement, attrName);
            bool val;
            if (!string.IsNullOrEmpty(attrValue) && bool.TryParse(attrValue, out val))
            {
                returnValue = val;
            }
            return returnValue;
        }

        /// <summary>
        /// Follows the boolean reader: null for missing, empty or unparsable text. decimal.TryParse
        /// without a format provider uses the current culture, so whether "1,5" or "1.5" parses
        /// depends on it.
        /// </summary>
        internal static decimal? GetDecimalAttributeValue(XElement xElement, string attrName)
        {
            string attrVa = GetAttributeValue(xElement, attrName);
            if (!string.IsNullOrEmpty(attrVa))
            {
                decimal val;
                if (decimal.TryParse(attrVa, out val))
                {
                    return val;
                }
            }
            return null;
        }
        /// <summary>
        /// Builds the attribute name from namespace plus local name. Any exception, for example
        /// from a null element or an empty name, is swallowed and reported as an empty string.
        /// </summary>
        internal static string GetPrefixAttributeValue(XElement Element, XNamespace NameSpace, string AttributeName)
        {
            try
            {
                if (Element.Attribute(NameSpace + AttributeName) != null)
                {
                    return Element.Attribute(NameSpace + AttributeName).Value;
                }
                return string.Empty;
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// The string URI converts implicitly to an XNamespace, so this reads attributes such as
        /// xlink:href.
        /// </summary>
        public static string GetXlinkAttributeValue(XElement Ele, string AttributeName)
        {
            return GetPrefixAttributeValue(Ele, "http://www.w3.org/1999/xlink", AttributeName);
        }
        internal static string GetSchemaAttributeValue(XElement Ele, string AttributeName)
        {
            return GetPrefixAttributeValue(Ele, "http://www.w3.org/2001/XMLSchema", AttributeName);
        }
        /// <summary>
        /// Looks only at direct children (Element, not Descendants) and returns the text of the
        /// first match, or an empty string when there is no match or an exception occurs.
        /// </summary>
        internal static string GetDecendantPrefixElementValue(XElement Ele, XNamespace Prefix, string DecendantElementName)
        {
            try
            {
                if (Ele.Element(Prefix + DecendantElementName) != null)
                {
                    return Ele.Element(Prefix + DecendantElementName).Value;
                }
                return string.Empty;
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }
        internal static string GetDecedantLinkElementValue(XElement Ele, string Name)
        {
            return GetDecendantPrefixElementValue(Ele, "http://www.xbrl.org/2003/linkbase", Name);
        }
        /// <summary>
        /// Also looks at direct children only, but unlike the value readers it has no exception
        /// guard.
        /// </summary>
        internal static List<XElement> GetDecedantPrefixElements(XElement Ele, XNamespace Prefix, string Name)
        {
            return Ele.Elements(Prefix + Name).ToList();
        }
        #endregion
        #region Publics
        /// <summary>
        /// Two elements match when their namespace and local names agree and their descendant lists
        /// match pairwise; attributes and text are not compared.
        /// </summary>
        internal static bool StructureEquals(XElement Operand, XElement Comparant)
        {
            if (Comparant == null)
            {
                return false;
            }
            if (!Operand.Name.NamespaceName.Equals(Comparant.Name.NamespaceName))
            {
                return false;
            }
            if (!Operand.Name.LocalName.Equals(Comparant.Name.LocalName))
            {
                return false;
            }
            // Descendants are flattened in document order and each pair goes back through this
            // overload, so the result compares names and shape only.
            return StructureEquals(Operand.Descendants().ToList(), Comparant.Descendants().ToList());
        }
        /// <summary>
        /// Compares parent references, not parent content, so two parentless elements count as
        /// equal.
        /// </summary>
        internal static bool ParentEquals(XElement Operand, XElement Comparant)
        {
            if (Comparant == null)
            {
                return false;
            }
            return (Operand.Parent == Comparant.Parent);
        }
        /// <summary>
        /// Lists match only when they have the same length and the elements at each index are
        /// structurally equal, so order matters.
        /// </summary>
        internal static bool StructureEquals(List<XElement> Operand, List<XElement> Comparant)
        {
            if ((Operand == null && Comparant != null) || (Operand != null && Comparant == null))
            {
                return false;
            }
            if (Operand.Count != Comparant.Count)
            {
                return false;
            }
            for (int i = 0; i < Operand.Count(); i++)
            {
                if (!StructureEquals(Operand[i], Comparant[i]))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
        /// <summary>
        /// Reparses the document's serialized XML to collect the root element's namespace
        /// declarations, then adds a fixed set of XBRL and XML Schema prefixes for XPath queries
        /// against doc.
        /// </summary>
        public static XmlNamespaceManager GetNamespaceManager(XmlDocument doc)
        {
            RemoveInvalidXmlChars(doc.OuterXml);
            using (XmlTextReader reader = new XmlTextReader(new StringReader(doc.OuterXml)))
            {
                // A null resolver stops the reader from fetching external resources while it loads
                // the text.
                reader.XmlResolver = null;
                // create a dictionary of all the namespaces in the document
                var dict = XDocument.Load(reader)
                    // look at the root element's attributes
                    .Root.Attributes()
                    // where the attribute is a namespace declaration
                    .Where(a => a.IsNamespaceDeclaration)
                    // group them by prefix and select the first namespace found
                    .GroupBy(a => a.Name.Namespace == XNamespace.None ? String.Empty : a.Name.LocalName,
                             a => XNamespace.Get(a.Value))
                    // put the dictionary together
                    .ToDictionary(g => g.Key, g => g.First());

                // create a namespace manager
                var manager = new XmlNamespaceManager(doc.NameTable);

                // add all namespaces found to the namespace manager
                foreach (var kvp in dict)
                {
                    // The key "" comes from a default xmlns declaration and registers the default
                    // namespace; only declarations on the root element reach this loop.
                    manager.AddNamespace(kvp.Key, kvp.Value.NamespaceName);
                }
                // These prefixes are added after the document's own, so XPath expressions can use
                // them even when the document does not declare them.
                manager.AddNamespace("xsd", "http://www.w3.org/2001/XMLSchema");
                manager.AddNamespace("instance", "http://www.xbrl.org/2003/instance");
                manager.AddNamespace("link", "http://www.xbrl.org/2003/linkbase");
                manager.AddNamespace("xlink", "http://www.w3.org/1999/xlink");

                manager.AddNamespace("ea", "http://xbrl.org/2008/assertion/existence");
                manager.AddNamespace("va", "http://xbrl.org/2008/assertion/value");
                manager.AddNamespace("variable", "http://xbrl.org/2008/variable");
                manager.AddNamespace("msg", "http://xbrl.org/2010/message");

                manager.AddNamespace("cf", "http://xbrl.org/2008/filter/concept");
                manager.AddNamespace("gen", "http://xbrl.org/2008/generic");
                manager.AddNamespace("gf", "http://xbrl.org/2008/filter/general");
                manager.AddNamespace("asf", "http://xbrl.org/2010/filter/aspect-cover");
                manager.AddNamespace("xbrldi", "http://xbrl.org/2006/xbrldi");

                return manager;
            }
        }
        /// <summary>
        /// Keeps only the characters XmlConvert.IsXmlChar accepts, dropping for example control
        /// characters such as U+0001.
        /// </summary>
        static string RemoveInvalidXmlChars(string text)
        {
            return new string(text.Where(ch => XmlConvert.IsXmlChar(ch)).ToArray());
        }
        /// <summary>
        /// Gives the same mapping as the XmlDocument overload but reads it straight from a parsed
        /// root element; pass the name table of the document the XPath will run against.
        /// </summary>
        public static XmlNamespaceManager GetNamespaceManager(XElement rootElement, XmlNameTable nameTable)
        {

            // Grouping by prefix and taking the first value turns the root's declarations into a
            // prefix-to-namespace map.
            var dict = (from a in rootElement.Attributes()
                       where a.IsNamespaceDeclaration
                       group a by a.Name.Namespace == XNamespace.None ? String.Empty : a.Name.LocalName into g
                       select new { Namespace = g.Key, Url = XNamespace.Get(g.First().Value) })
                       .ToDictionary(n => n.Namespace, n => n.Url);

            // create a namespace manager
            var manager = new XmlNamespaceManager(nameTable);

            // add all namespaces found to the namespace manager
            foreach (var kvp in dict)
            {
                manager.AddNamespace(kvp.Key, kvp.Value.NamespaceName);
            }
            // The fixed prefixes come after the document's own, so XPath can use them whether or
            // not the document declares them.
            manager.AddNamespace("xsd", "http://www.w3.org/2001/XMLSchema");
            manager.AddNamespace("instance", "http://www.xbrl.org/2003/instance");
            manager.AddNamespace("link", "http://www.xbrl.org/2003/linkbase");
            manager.AddNamespace("xlink", "http://www.w3.org/1999/xlink");

            manager.AddNamespace("ea", "http://xbrl.org/2008/assertion/existence");
            manager.AddNamespace("va", "http://xbrl.org/2008/assertion/value");
            manager.AddNamespace("variable", "http://xbrl.org/2008/variable");
            manager.AddNamespace("msg", "http://xbrl.org/2010/message");

            manager.AddNamespace("cf", "http://xbrl.org/2008/filter/concept");
            manager.AddNamespace("gen", "http://xbrl.org/2008/generic");
            manager.AddNamespace("gf", "http://xbrl.org/2008/filter/general");
            manager.AddNamespace("asf", "http://xbrl.org/2010/filter/aspect-cover");
            manager.AddNamespace("xbrldi", "http://xbrl.org/2006/xbrldi");
            return manager;
        }
        /// <summary>
        /// 设置标引规范本地缓存文件夹目录
        /// </summary>
        public static void SetTaxonomyDirectory(string dirPath)
        {
            // Rejects null, empty or non-existent paths with an exception and leaves any earlier
            // directory in place.
            if (!string.IsNullOrEmpty(dirPath) && Directory.Exists(dirPath))
            {
                TaxonomyDirecotryPath = dirPath;
            }
            else
            {
                throw new Exception("指定的目录不存在");
            }
        }
        /// <summary>
        /// 将schemaRef元素的href属性转成本地文件路径
        /// </summary>
        /// <param name="href">href属性值</param>
        /// <param name="instanceFile">实例文档的绝对路径</param>
        /// <returns>schemaRef的本地文件绝对路径</returns>
        public static string GetSchemaPath(string href, string instanceFile)
        {
            if (PathHelper.IsNetPath(href))
            {
                href = href.Remove(href.IndexOf(':'), 1);
                // Reading TaxonomyDirecotryPath here throws if no directory was set.
                return PathHelper.NormalizePath(Path.Combine(TaxonomyDirecotryPath, href));
            }
            else
            {
                // Relative hrefs resolve against the folder of the instance file. A failure, for
                // example from a null or invalid instance path, returns null instead of throwing.
                try
                {
                    href = Path.Combine(Path.GetDirectoryName(instanceFile), href);
                    return PathHelper.NormalizePath(href);
                }
                catch
                {
                    return null;
                }
            }
        }
        public static bool IsW3Namespace(XNamespace xNamespace)
        {
            return IsNamespaceMatchesURI(xNamespace, "www.w3.org");
        }
        /// <summary>
        /// 检查Namespace值中是否含有URI中的指定的URI
        /// </summary>
        /// <param name="xNamespace">需要检查的命名空间名称</param>
        /// <returns>true为包含，false为不包含</returns>
        public static bool IsXbrlNamespace(XNamespace xNamespace)
        {
            return IsNamespaceMatchesURI(xNamespace, "www.xbrl.org");
        }
        /// <summary>
        /// 检查Namespace值中是否含有URI中的指定的URI
        /// </summary>
        /// <param name="Namespace">需要检查的命名空间名称</param>
        /// <param name="URI">指定需要确定的URI</param>
        /// <returns>true为包含，false为不包含</returns>
        public static bool IsNamespaceMatchesURI(XNamespace Namespace, string URI)
        {
            // An empty namespace returns false. Any other value must be an absolute URI, because
            // the Uri constructor throws on other strings.
            string NS = Namespace.ToString().Trim();
            if (NS.Length == 0)
            {
                return false;
            }
            Uri uri = new Uri(NS);
            return (string.Equals(uri.Host, URI, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Unprefixed names get an empty namespace and "p:name" resolves p through the manager.
        /// Null or empty input, or a string with more than one colon, gives null.
        /// </summary>
        public static XmlQualifiedName ParseQName(string qname, XmlNamespaceManager namespaceManager)
        {
            if (string.IsNullOrEmpty(qname))
            {
                return null;
            }
            string[] names = qname.Split(':');
            if (names.Length == 1)
            {
                return new XmlQualifiedName(qname);
            }
            else if (names.Length == 2)
            {
                // For example "link:loc" gives local name "loc" in the namespace the manager maps
                // to "link"; an unknown prefix is not rejected here.
                return new XmlQualifiedName(names[1], namespaceManager.LookupNamespace(names[0]));
            }
            return null;
        }
        //取得重复项的方法：
        //1. Item判定条件：QName、ContextRef和UnitRef完全相同
        public static List<List<Item>> GetRepeatItems(IEnumerable<Fact> facts, bool deep = false)
        {
            List<List<Item>> repeatItemsList = new List<List<Item>>();
            //先从Item（的子项）开始取
            var repeatItems = from f in facts
                              where (f is Item)
                              let item = f as Item
                              group item by new { item.QualifiedName, item.ContextRef, item.UnitRef } into g
                              select g;
            foreach (var g in repeatItems)
            {
                // For example, three items with the same key give one list of three, and an item
                // with a unique key gives no list.
                if (g.Count() > 1)
                {
                    repeatItemsList.Add(g.ToList());
                }
            }
            // With deep set, each child tuple is searched on its own, so duplicates are found only
            // among siblings in the same list, never across tuple boundaries.
            if (deep == true)
            {
                var childTuples = from tuple in facts
                                  where (tuple is Tuple)
                                  select tuple as Tuple;
                foreach (Tuple t in childTuples)
                {
                    repeatItemsList.AddRange(GetRepeatItems(t.Facts, true));
                }
            }
            return repeatItemsList;
        }
        /// <summary>
        /// Keeps the first item of each duplicate group, removes the rest from the list in place,
        /// then repeats inside every tuple.
        /// </summary>
        public static void RemoveRepeatItems(List<Fact> facts)
        {
            // fetch all repeat items
            List<List<Item>> repeatItemsList = GetRepeatItems(facts);
            foreach (List<Item> items in repeatItemsList)
            {
                // Starting at 1 keeps items[0], the first in list order.
                for (int i = 1; i < items.Count; i++)
                {
                    facts.Remove(items[i] as Fact);
                }
            }
            // This loop only recurses into each tuple's own list and does not change facts, so
            // enumerating facts here is allowed.
            foreach (var f in facts)
            {
                if (f is Tuple)
                {
                    RemoveRepeatItems((f as Tuple).Facts);
                }
            }
        }
        /// <summary>
        /// 删除不能构成一个完整事实的Item，比如数值为空的Item
        /// </summary>
        /// <param name="facts"></param>
        public static void RemoveEmptyItems(List<Fact> facts)
        {
            // The items are copied to a separate list first, so removing them from facts does not
            // break the enumeration.
            var items = (from f in facts
                         where (f is Item)
                         let item = f as Item
                         select item).ToList();
            // remove empty items from the return list
            foreach (var item in items)
            {
                // An item whose Value is null or empty is removed; whitespace-only values stay.
                if (string.IsNullOrEmpty(item.Value))
                    facts.Remove(item as Fact);
            }
            // repeat the steps in child tuples
            var tuples = (from f in facts
                          where (f is Tuple)
                          let tuple = f as Tuple
                          select tuple).ToList();
            foreach (var t in tuples)
            {
                RemoveEmptyItems(t.Facts);
            }
        }
        /// <summary>
        /// Copies the list structure. Items are added as the same instances, tuples are rebuilt
        /// around recursively copied fact lists, and facts that are neither are left out.
        /// </summary>
        public static List<Fact> CloneFactList(List<Fact> facts)
        {
            List<Fact> rtnList = new List<Fact>();
            foreach (Fact fact in facts)
            {
                if (fact is Item)
                {
                    // Because the item instance is shared, changing an item in the copy also
                    // changes it in the source.
                    rtnList.Add(fact);
                    continue;
                }
                if(fact is Tuple)
                {
                    Tuple oldTuple = fact as Tuple;
                    List<Fact> tupleFacts = CloneFactList(oldTuple.Facts);
                    // The new tuple reuses the old instance, schema element and Id, so only its
                    // fact list is new.
                    Tuple newTuple = new Tuple(oldTuple.xbrlInstance, oldTuple.SchemaElement, tupleFacts, oldTuple.Id);
                    rtnList.Add(newTuple);
                }
            }
            return rtnList;
        }
        /// <summary>
        /// Flattens a fact tree into its items depth first, in list order, and enters each tuple
        /// where it stands.
        /// </summary>
        public static List<Item> FetchAllItems(List<Fact> facts)
        {
            List<Item> rtnItems = new List<Item>();
            FetchItems(rtnItems, facts);
            return rtnItems;
        }
        /// <summary>
        /// Appends to rtnItems in place; the caller owns that list.
        /// </summary>
        private static void FetchItems(List<Item> rtnItems, List<Fact> sourceFacts)
        {
            foreach (Fact f in sourceFacts)
            {
                if (f is Item)
                {
                    rtnItems.Add(f as Item);
                    continue;
                }
                if (f is Tuple)
                {
                    FetchItems(rtnItems, (f as Tuple).Facts);
                }
            }
        }
    }
}
