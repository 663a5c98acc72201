/*
 * Keeps the mappings between rich-text content in a Word document and XBRL accounting elements.
 * There are two lists: item mappings, which carry context, unit, precision and format, and tuple
 * mappings, which group other mappings through their TupleId. There are also two raw XML strings,
 * one for the instance context and one for the unit. The mappings can be loaded from an XML
 * string, a file or a Word document's custom XML part. They are written back through
 * ConstructRootElement, which ExportToFile, ToString and SaveToWord all use. The other methods
 * search, add, update and delete mappings in the two lists. New mappings take ids from GetMaxId,
 * and item and tuple ids share one number series.
 */
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Xbrl映射类，映射富文本中内容与目标会计元素(标签）对应关系
    /// </summary>
    public class XbrlMapping
    {
        /// <summary>
        /// The root element of the serialized mapping is in this namespace. The Word constructor
        /// and SaveToWord use it to find the mapping's custom XML part.
        /// </summary>
        public static string SchemNamespace = "http://PRILATO/Soft/ReportSystem/Xbrl/Mapping/20150614";

        /// <summary>
        /// Mapping元素ID属性
        /// </summary>
        public static string ID_Attribute = "id";

        /// <summary>
        /// Mapping会计元素唯一ID属性
        /// </summary>
        public static string CCid_Attribute = "ccid";

        /// <summary>
        /// Mapping会计元素名（标签）属性
        /// </summary>
        public static string EleName_Attribute = "eleName";

        /// <summary>
        /// Mapping会计环境属性
        /// </summary>
        public static string Context_Attribute = "context";

        /// <summary>
        /// Mapping单位属性
        /// </summary>
        public static string Unit_Attribute = "unit";

        /// <summary>
        /// Mapping所属元组ID属性
        /// </summary>
        public static string TupleId_Attribute = "tupleId";

        /// <summary>
        /// Mapping精度属性
        /// </summary>
        public static string Decimals_Attribute = "decimals";

        /// <summary>
        /// Mapping显示格式属性
        /// </summary>
        public static string Format_Attribute = "format";


        /// <summary>
        /// Mapping本地命名空间
        /// </summary>
        public static string Map_NSLocalName = "Map";

        /// <summary>
        /// 映射项节点名
        /// </summary>
        public static string Item_XElement = "Item";

        /// <summary>
        /// 元组映射节点
        /// </summary>
        public static string Tuple_XElement = "Tuple";

        /// <summary>
        /// 映射项列表节点
        /// </summary>
        public static string Items_XElement = "Items";

        /// <summary>
        /// 元组映射列表节点
        /// </summary>
        public static string Tuples_XElement = "Tuples";

        /// <summary>
        /// Mapping根节点
        /// </summary>
        public static string Root_XElement = "Map";

        /// <summary>
        /// 映射项列表
        /// </summary>
        List<ItemMapping> thisItems;

        /// <summary>
        /// 元组映射列表
        /// </summary>
        List<TupleMapping> thisTuples;

        /// <summary>
        /// 会计环境XML格式
        /// </summary>
        public string ContextsXML { get; set; }

        /// <summary>
        /// 会计单位XML格式
        /// </summary>
        public string UnitsXML;

        /// <summary>
        /// Starts with empty lists and leaves ContextsXML and UnitsXML null, so
        /// ConstructRootElement writes no context or unit element.
        /// </summary>
        public XbrlMapping()
        {
            thisItems = new List<ItemMapping>();
            thisTuples = new List<TupleMapping>();
        }
        /// <summary>
        /// 构建并初始化XBRL映射
        /// </summary>
        /// <param name="xml">xml格式的XBRL映射</param>
        public XbrlMapping(string xml)
        {
            thisItems = new List<ItemMapping>();
            thisTuples = new List<TupleMapping>();
            // Malformed XML throws from XElement.Parse and reaches the caller. Errors inside
            // well-formed content are swallowed by Initialize.
            Initialize(XElement.Parse(xml));
        }
        /// <summary>
        /// 初始化XBRLMapping
        /// </summary>
        /// <param name="doc">Word文档</param>
        public XbrlMapping(Document doc)
        {
            thisItems = new List<ItemMapping>();
            thisTuples = new List<TupleMapping>();

            // The using block disposes the NetOffice wrapper of the parts collection once the
            // lookup is done.
            using (CustomXMLParts parts = ((_Document)doc).CustomXMLParts)
            {
                var ns = ((_CustomXMLParts)parts).SelectByNamespace(SchemNamespace);
                // Loading happens only when exactly one part has the mapping namespace. With none,
                // or with several, the object stays empty, just as the default constructor leaves
                // it. SaveToWord deletes all such parts before adding its own, so it leaves
                // exactly one.
                if (((_CustomXMLParts)ns).Count == 1)
                    foreach (CustomXMLPart x in (_CustomXMLParts)ns)
                        Initialize(XElement.Parse(((_CustomXMLPart)x).XML));
            }
        }

        /// <summary>
        /// 会计元素映射项列表
        /// </summary>
        public List<ItemMapping> ItemMappings
        {
            get
            {
                // Returns the live list, not a copy, so changes made by callers act on this
                // mapping directly.
                return thisItems;
            }
        }

        /// <summary>
        /// 会计元素组映射列表
        /// </summary>
        public List<TupleMapping> TupleMappings
        {
            get
            {
                return thisTuples;
            }
        }

        public List<Mapping> Mappings
        {
            get
            {
                // A new list is built on each get: items first, then tuples. Adding or removing
                // entries in the result does not change the mapping, but changing properties of
                // the entries does.
                List<Mapping> res = new List<Mapping>();
                res.AddRange(thisItems);
                res.AddRange(thisTuples);
                return res;
            }
        }

        /// <summary>
        /// 初始化Mapping，加载XML
        /// </summary>
        /// <param name="root"></param>
        private void Initialize(XElement root)
        {
            // Every exception in here is swallowed. If an Item lacks id, ccid, eleName or context,
            // or a Tuple lacks id, ccid or eleName, reading .Value throws and loading stops at
            // that element. Mappings added before it stay in the lists, and all later elements,
            // the tuples and the context and unit are skipped.
            try
            {
                // Items and Tuples are matched with no namespace, which is how
                // ConstructRootElement writes them under the namespaced root. The root element's
                // own name is not checked.
                foreach (var items in root.Elements(Items_XElement))
                {
                    foreach (var item in items.Elements(Item_XElement))
                    {
                        // Starts from empty strings, then overwrites each field from the
                        // attributes. Optional attributes that are absent keep whatever the
                        // constructor set from the empty strings.
                        ItemMapping im = new ItemMapping("", "", "", "", "", "", "");
                        im.Id = item.Attribute(ID_Attribute).Value;
                        im.CCid = item.Attribute(CCid_Attribute).Value;
                        im.EleName = item.Attribute(EleName_Attribute).Value;
                        im.ContextId = item.Attribute(Context_Attribute).Value;
                        if (item.Attribute(Decimals_Attribute) != null)
                        {
                            int dec;
                            // A decimals value that does not parse as an int, such as "INF", is
                            // ignored and leaves Decimals unchanged.
                            if (int.TryParse(item.Attribute(Decimals_Attribute).Value, out dec))
                                im.Decimals = dec;
                        }
                        if (item.Attribute(Format_Attribute) != null)
                            im.Format = item.Attribute(Format_Attribute).Value;
                        if (item.Attribute(Unit_Attribute) != null)
                        {
                            im.Unit = item.Attribute(Unit_Attribute).Value;
                        }
                        if (item.Attribute(TupleId_Attribute) != null)
                            im.TupleId = item.Attribute(TupleId_Attribute).Value;

                        thisItems.Add(im);
                    }
                }

                foreach (var tuples in root.Elements(Tuples_XElement))
                {
                    foreach (var tuple in tuples.Elements(Tuple_XElement))
                    {
                        TupleMapping tm = new TupleMapping("", "", "", "");
                        tm.Id = tuple.Attribute(ID_Attribute).Value;
                        tm.CCid = tuple.Attribute(CCid_Attribute).Value;
                        tm.EleName = tuple.Attribute(EleName_Attribute).Value;
                        if (tuple.Attribute(TupleId_Attribute) != null)
                            tm.TupleId = tuple.Attribute(TupleId_Attribute).Value;

                        thisTuples.Add(tm);
                    }
                }

                // Only the first direct child context element in the XBRL instance namespace is
                // kept. Any further context elements are dropped, and the unit lookup below does
                // the same.
                var contextRoot = root.Element("{http://www.xbrl.org/2003/instance}context");
                if (contextRoot != null)
                {
                    using (XmlReader reader = contextRoot.CreateReader())
                    {
                        reader.MoveToContent();
                        // ReadOuterXml returns the element with its markup, so
                        // ConstructRootElement can parse it back and append it unchanged.
                        ContextsXML = reader.ReadOuterXml();
                    }
                }
                var unitRoot = root.Element("{http://www.xbrl.org/2003/instance}unit");
                if (unitRoot != null)
                {
                    using (XmlReader reader = unitRoot.CreateReader())
                    {
                        reader.MoveToContent();
                        UnitsXML = reader.ReadOuterXml();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 将映射导出到文件中
        /// </summary>
        /// <param name="fileName"></param>
        public void ExportToFile(string fileName)
        {
            // Save overwrites an existing file. If ContextsXML or UnitsXML is not well-formed XML,
            // ConstructRootElement throws before anything is written.
            XElement root = ConstructRootElement();

            XDocument doc = new XDocument();
            doc.Add(root);

            doc.Save(fileName);
        }
        /// <summary>
        /// 从文件中导入Mapping
        /// </summary>
        /// <param name="fileName"></param>
        public void ImportFromFile(string fileName)
        {
            // With DTDs prohibited, a file that contains a DOCTYPE throws during Load. Setting the
            // resolver to null means no external resources are fetched.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            XDocument doc;
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                doc = XDocument.Load(reader);
            }
            // A malformed file throws from Load above, before the mappings change. Only the two
            // lists are cleared. ContextsXML and UnitsXML keep their values unless the file has
            // its own context or unit element. Problems inside the parsed content are swallowed
            // by Initialize.
            thisItems.Clear();
            thisTuples.Clear();
            Initialize(doc.Root);
        }
        /// <summary>
        /// 移除指定的Mapping列表
        /// </summary>
        /// <param name="maps"></param>
        public void RemoveMapping(List<Mapping> maps)
        {
            // Walks both lists backwards so that RemoveAt does not shift entries that are still to
            // be checked. Every mapping whose Id matches any id in maps is removed, including
            // duplicates. An empty maps list removes nothing.
            for (int i = maps.Count - 1; i >= 0; i--)
            {
                for (int j = thisItems.Count - 1; j >= 0; j--)
                {
                    if (thisItems[j].Id == maps[i].Id)
                        thisItems.RemoveAt(j);
                }
            }
            for (int i = maps.Count - 1; i >= 0; i--)
            {
                for (int j = thisTuples.Count - 1; j >= 0; j--)
                {
                    if (thisTuples[j].Id == maps[i].Id)
                        thisTuples.RemoveAt(j);
                }
            }
        }

        /// <summary>
        /// Matches by Id, not by reference, so all items and tuples with that id are removed.
        /// </summary>
        public void RemoveMapping(Mapping map)
        {
            thisItems.RemoveAll(m => m.Id == map.Id);
            thisTuples.RemoveAll(m => m.Id == map.Id);
        }


        /// <summary>
        /// 将XBRL映射存入Word文档
        /// </summary>
        /// <param name="doc">目标Word文档</param>
        /// <returns>操作是否成功</returns>
        public bool SaveToWord(Document doc)
        {
            using (CustomXMLParts parts = ((_Document)doc).CustomXMLParts)
            {
                // All existing parts in the mapping namespace are deleted before the new one is
                // added. This keeps the single-part condition that the Word constructor needs.
                var nsParts = (((_CustomXMLParts)parts).SelectByNamespace(SchemNamespace));
                foreach (CustomXMLPart nsPart in (_CustomXMLParts)nsParts)
                {
                    ((_CustomXMLPart)nsPart).Delete();
                }

                ((_CustomXMLParts)parts).Add(this.ToString());
            }
            // Returns true on every path that completes. Failures in COM calls or in
            // ConstructRootElement throw instead of returning false.
            return true;
        }

        /// <summary>
        /// 从会计元素名查找对应的会计元素ID
        /// </summary>
        /// <param name="eleName"></param>
        /// <returns></returns>
        public List<string> GetCCidFromEleName(string eleName)
        {
            // Several mappings can share an element name, and their CCids are returned in list
            // order, items first. Duplicates are kept, and an unknown name gives an empty list.
            List<string> res = new List<string>();
            List<Mapping> maps = FindMappingByEleName(eleName);
            foreach (var k in maps)
                res.Add(k.CCid);
            return res;
        }

        /// <summary>
        /// 从会计元素ID查找会计元素名
        /// </summary>
        /// <param name="ccId"></param>
        /// <returns></returns>
        public string GetEleNameFromCCid(string ccId)
        {
            // FindMappingByCC returns the first match, checking items before tuples. An unknown
            // CCid gives an empty string, not null.
            Mapping mp = FindMappingByCC(ccId);
            if (mp != null)
                return mp.EleName;
            else return "";
        }

        /// <summary>
        /// 按会计元素名查找Mapping列表
        /// </summary>
        /// <param name="eleName"></param>
        /// <returns></returns>
        public List<Mapping> FindMappingByEleName(string eleName)
        {
            // Uses exact, case-sensitive string equality, and item matches come before tuple
            // matches.
            List<Mapping> res = new List<Mapping>();
            foreach (var item in thisItems)
            {
                if (item.EleName == eleName)
                    res.Add(item);
            }
            foreach (var tuple in thisTuples)
            {
                if (tuple.EleName == eleName)
                    res.Add(tuple);
            }
            return res;
        }

        /// <summary>
        /// 按照会计元素名和环境名查找
        /// </summary>
        /// <param name="eleName"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public List<Mapping> FindMappingByEleName(string eleName, string context)
        {
            List<Mapping> res = new List<Mapping>();
            foreach (var item in thisItems)
            {
                // A null or empty context turns off the context filter. Tuples carry no context,
                // so they are always matched by name alone.
                if (string.IsNullOrEmpty(context))
                {
                    if (item.EleName == eleName)
                        res.Add(item);
                }
                else
                {
                    if (item.EleName == eleName && item.ContextId == context)
                        res.Add(item);
                }
            }
            foreach (var tuple in thisTuples)
            {
                if (tuple.EleName == eleName)
                    res.Add(tuple);
            }
            return res;
        }

        /// <summary>
        /// 按照会计元素名和TupleID查找
        /// </summary>
        /// <param name="eleName"></param>
        /// <param name="tupleId"></param>
        /// <param name="contextId"></param>
        /// <returns></returns>
        public ItemMapping FindItemMappingByEleName(string eleName, string tupleId, string contextId)
        {
            // Normalizes null to the empty string, so a null tupleId matches items whose TupleId
            // is the empty string, that is, items outside any tuple.
            if (string.IsNullOrEmpty(tupleId)) tupleId = string.Empty;

            foreach (var item in thisItems)
            {
                // All three fields must match exactly. Only the first match is returned, and null
                // is returned when nothing matches.
                if (item.EleName == eleName && item.TupleId == tupleId && item.ContextId == contextId)
                    return item;
            }
            return null;
        }


        /// <summary>
        /// 获取会计元素名到会计元素ID映射表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<ItemMapping>> GetItemMappingDictionary(bool context)
        {
            Dictionary<string, List<ItemMapping>> res = new Dictionary<string, List<ItemMapping>>();
            // With context true the key joins the element name and context id with nothing between
            // them, so "Assets" with context "C1" gives the key "AssetsC1". With context false the
            // key is the element name only. Items sharing a key are collected in list order.
            if (context)
            {
                foreach (var item in thisItems)
                {
                    if (res.ContainsKey(item.EleName + item.ContextId))
                    {
                        var v = res[item.EleName + item.ContextId];
                        v.Add(item);
                        res[item.EleName + item.ContextId] = v;
                    }
                    else
                    {
                        var v = new List<ItemMapping>();
                        v.Add(item);
                        res.Add(item.EleName + item.ContextId, v);
                    }
                }
            }
            else
            {
                foreach (var item in thisItems)
                {
                    if (res.ContainsKey(item.EleName))
                    {
                        var v = res[item.EleName];
                        v.Add(item);
                        res[item.EleName] = v;
                    }
                    else
                    {
                        var v = new List<ItemMapping>();
                        v.Add(item);
                        res.Add(item.EleName, v);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// 按照会计元素名和TupleID查找
        /// </summary>
        /// <param name="eleName"></param>
        /// <param name="tupleId"></param>
        /// <returns></returns>
        public List<TupleMapping> FindTupleMappingsByEleName(string eleName, string tupleId)
        {
            // Here an empty tupleId is a wildcard that matches tuples in any group.
            // FindItemMappingByEleName treats it instead as meaning "no group".
            if (string.IsNullOrEmpty(tupleId)) tupleId = string.Empty;
            List<TupleMapping> res = new List<TupleMapping>();
            foreach (var tuple in thisTuples)
            {
                if (tuple.EleName == eleName && (tupleId == string.Empty || tuple.TupleId == tupleId))
                    res.Add(tuple);
            }
            return res;
        }
        /// <summary>
        /// 按照会计元组ID查找元素Mapping
        /// </summary>
        /// <param name="tupleId"></param>
        /// <returns></returns>
        public List<ItemMapping> FindItemMappingByTupleId(string tupleId = null)
        {
            if (this.thisItems != null)
            {
                if (string.IsNullOrEmpty(tupleId)) tupleId = string.Empty;
                // The empty string selects only mappings that belong to no tuple, so calling this
                // with no argument returns the top-level items.
                return this.thisItems.Where(i => i.TupleId == tupleId).ToList();
            }
            else
                return null;
        }

        /// <summary>
        /// 按照会计元组ID查找元组Mapping
        /// </summary>
        /// <param name="tupleId"></param>
        /// <returns></returns>
        public List<TupleMapping> FindTupleMappingByTupleId(string tupleId = null)
        {
            if (this.thisTuples != null)
            {
                if (string.IsNullOrEmpty(tupleId)) tupleId = string.Empty;
                return this.thisTuples.Where(i => i.TupleId == tupleId).ToList();
            }
            else
                return null;
        }

        /// <summary>
        /// 按照会计元素ID查找Mapping
        /// </summary>
        /// <param name="ccId"></param>
        /// <returns></returns>
        public Mapping FindMappingByCC(string ccId)
        {
            // Items are searched before tuples. If both lists hold the same CCid, the item wins.
            foreach (var item in thisItems)
            {
                if (item.CCid == ccId)
                    return item;
            }
            foreach (var tuple in thisTuples)
            {
                if (tuple.CCid == ccId)
                    return tuple;
            }
            return null;
        }

        public Mapping FindMappingByID(string id)
        {
            // Iterates the copy built by Mappings, so the first match is returned, with items
            // before tuples.
            foreach (var m in Mappings)
            {
                if (m.Id == id)
                    return m;
            }
            return null;
        }

        /// <summary>
        /// 将映射转化为XML字符串表示
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            XElement root = ConstructRootElement();
            XDocument doc = new XDocument();
            doc.Add(root);
            // XDocument.ToString adds no XML declaration. SaveToWord passes this string straight
            // to CustomXMLParts.Add.
            return doc.ToString();
        }

        private XElement ConstructRootElement()
        {
            XNamespace ns = SchemNamespace;
            // Declaring the Map prefix for the namespace makes the root serialize with that
            // prefix. The Items and Tuples children are created with no namespace, which matches
            // how Initialize looks them up.
            XElement root = new XElement(ns + Root_XElement, new XAttribute(XNamespace.Xmlns + Map_NSLocalName, ns.NamespaceName));
            XElement items = new XElement(Items_XElement);
            XElement tuples = new XElement(Tuples_XElement);
            // Items and Tuples are written even when they are empty, and always in this order,
            // ahead of any context and unit elements.
            root.Add(items);
            root.Add(tuples);
            foreach (var item in thisItems)
            {
                XElement iElem = item.ToXElement();
                items.Add(iElem);
            }
            foreach (var tuple in thisTuples)
            {
                XElement tElem = new XElement(Tuple_XElement);
                tElem.SetAttributeValue(ID_Attribute, tuple.Id);
                tElem.SetAttributeValue(CCid_Attribute, tuple.CCid);
                tElem.SetAttributeValue(EleName_Attribute, tuple.EleName);
                // TupleId is written only when it is non-empty. On reload its absence leaves the
                // field as the constructor set it.
                if (!string.IsNullOrEmpty(tuple.TupleId))
                    tElem.SetAttributeValue(TupleId_Attribute, tuple.TupleId);
                tuples.Add(tElem);
            }

            if (!string.IsNullOrEmpty(ContextsXML))
            {
                // Parse throws on text that is not well-formed XML. That makes ToString,
                // ExportToFile and SaveToWord fail as well.
                XElement cons = XElement.Parse(ContextsXML);
                root.Add(cons);
            }

            if (!string.IsNullOrEmpty(UnitsXML))
            {
                XElement units = XElement.Parse(UnitsXML);
                root.Add(units);
            }

            return root;
        }

        /// <summary>
        /// 在映射列表中增加新的映射
        /// </summary>
        /// <param name="ccId">会计元素ID</param>
        /// <param name="eleName">会计元素名</param>
        /// <param name="tupleId">会计元组ID</param>
        /// <returns>已添加的映射</returns>
        public TupleMapping AddTupleMapping(string ccId, string eleName, string tupleId = "")
        {
            // The new id is one more than the largest existing numeric id across items and tuples.
            // For example, ids "1", "3" and "4" give the new id "5", and empty lists give "1".
            int maxId = GetMaxId();
            string newId = string.Format("{0}", maxId + 1);

            TupleMapping tm = new TupleMapping(newId, ccId, eleName, tupleId);
            thisTuples.Add(tm);
            return tm;
        }

        /// <summary>
        /// 在元素映射列表中增加新的映射
        /// </summary>
        /// <param name="ccId">会计元素ID</param>
        /// <param name="eleName">会计元素名</param>
        /// <param name="context">会计环境</param>
        /// <param name="tupleId">会计元组ID</param>
        /// <param name="unit">会计单位</param>
        /// <param name="dec">会计精度</param>
        /// <returns>已添加的映射</returns>
        public ItemMapping AddItemMapping(string ccId, string eleName, string context, string tupleId = "", string unit = "", int? dec = null)
        {
            int maxId = GetMaxId();
            string newId = string.Format("{0}", maxId + 1);

            // The constructor arguments are id, CCid, element name, tuple id, context, unit and
            // decimals. A null dec becomes the empty string through Nullable.ToString.
            ItemMapping im = new ItemMapping(newId, ccId, eleName, tupleId, context, unit, dec.ToString());
            thisItems.Add(im);
            return im;
        }

        /// <summary>
        /// 根据会计元素ID删除对应的映射
        /// </summary>
        /// <param name="ccId"></param>
        public void DeleteMappingByCC(string ccId)
        {
            // Items with this CCid are removed first. After that, the tuple loop clears only
            // references held by the remaining mappings.
            thisItems.RemoveAll(i => i.CCid == ccId);

            // Walks backwards because matching tuples are removed inside the loop.
            for (int i = thisTuples.Count - 1; i >= 0; i--)
            {
                var tuple = thisTuples[i];
                if (tuple.CCid == ccId)
                {
                    // 关联变更
                    foreach (var mapping in Mappings)
                    {
                        if (mapping.TupleId == tuple.Id) // 原来mapping属于该tuple,修改mapping的包含关系
                            mapping.TupleId = "";

                    }
                    thisTuples.Remove(tuple);
                }
            }
        }
        /// <summary>
        /// 删除指定的元组映射
        /// </summary>
        /// <param name="tupleMapping"></param>
        public void DeleteTupleMapping(TupleMapping tupleMapping)
        {
            // Unlike DeleteMappingByCC, this deletes the items that belong to the tuple instead of
            // detaching them. Nested tuples that point to it are left unchanged.
            ItemMappings.RemoveAll(m => m.TupleId == tupleMapping.Id);
            if (thisTuples.Contains(tupleMapping))
                thisTuples.Remove(tupleMapping);

        }
        /// <summary>
        /// 从一个映射项复制对应的值
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ccId"></param>
        /// <param name="eleName"></param>
        /// <param name="context"></param>
        /// <param name="decimals"></param>
        /// <param name="tupleMappingId"></param>
        public void UpdateMappingById(string id, string ccId, string eleName, string context, string decimals, string tupleMappingId = "")
        {
            var mapping = FindMappingByID(id);

            if (mapping != null)
            {
                // Only CCid, element name, context, decimals and TupleId are changed. Unit and
                // format keep their values.
                mapping.CCid = ccId;
                mapping.EleName = eleName;
                if (mapping.Type() == MappingType.Item)
                {
                    ((ItemMapping)mapping).ContextId = context;
                    int dec;
                    // An empty or unparseable decimals string keeps the existing precision. The
                    // context is always overwritten, even with null or an empty string.
                    if (!string.IsNullOrEmpty(decimals) && int.TryParse(decimals, out dec))
                        ((ItemMapping)mapping).Decimals = dec;
                }
                // This is set for items and tuples alike. The default argument moves the mapping
                // out of any tuple.
                mapping.TupleId = tupleMappingId;
            }
            else
            {
                // An unknown id throws instead of adding a new mapping.
                throw new Exception("found no mapping in mapping list.");
            }
        }

        /// <summary>
        /// 获取Mapping中最大的ID号
        /// </summary>
        /// <returns></returns>
        private int GetMaxId()
        {
            int maxID = 0;
            foreach (Mapping m in Mappings)
            {
                // Convert.ToInt32 returns 0 for a null id and throws FormatException for
                // non-numeric text. A loaded mapping whose id is not a number therefore makes
                // AddItemMapping and AddTupleMapping throw.
                int id = Convert.ToInt32(m.Id);
                if (maxID < id)
                    maxID = id;
            }
            return maxID;
        }
    }
}
