/*
 * Keeps a set of XBRL item mappings and tuple mappings, along with the raw context and unit XML,
 * and moves that set between an XML form, files and a custom XML part of a Word document. The
 * constructors and ImportFromFile fill two lists through Initialize. ConstructRootElement does the
 * reverse, and ToString, ExportToFile and SaveToWord all use it. Each mapping gets an Id of
 * "Mapping" plus a number from GetMaxId. Lookups match on Id, CCid, element name, context and
 * TupleId. A TupleId holds the Id of the parent tuple, and the delete methods remove or clear
 * those links.
 */
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Xbrl 映射
    /// </summary>
    public class XbrlMapping
    {
        /// <summary>
        /// 保存Mapping 的SchemNamespace
        /// </summary>
        public static string SchemNamespace = "http://prilato.cn/ReportSystem/WordAddinCommon/CustomXMLMapping";
        /// <summary>
        /// ID属性名称
        /// </summary>
        public static string ID_Attribute = "Id";
        /// <summary>
        /// Concept ID
        /// </summary>
        public static string CCid_Attribute = "CCid";
        /// <summary>
        /// EleName
        /// </summary>
        public static string EleName_Attribute = "EleName";
        /// <summary>
        /// 上下文
        /// </summary>
        public static string Context_Attribute = "Context";
        /// <summary>
        /// 单位
        /// </summary>
        public static string Unit_Attribute = "Unit";
        /// <summary>
        /// 元组Id
        /// </summary>
        public static string TupleId_Attribute = "TupleId";
        /// <summary>
        /// 精度
        /// </summary>
        public static string Decimals_Attribute = "Decimals";
        /// <summary>
        /// 格式化
        /// </summary>
        public static string Format_Attribute = "Format";
        /// <summary>
        /// Map 命名空间前缀
        /// </summary>
        public static string Map_NSLocalName = "map";
        /// <summary>
        /// 映射项
        /// </summary>
        public static string Item_XElement = "Item";
        /// <summary>
        /// 元组项
        /// </summary>
        public static string Tuple_XElement = "Tuple";
        /// <summary>
        /// 映射项集合
        /// </summary>
        public static string Items_XElement = "Items";
        /// <summary>
        /// 元组集合
        /// </summary>
        public static string Tuples_XElement = "Tuples";
        /// <summary>
        /// Xml根对象
        /// </summary>
        public static string Root_XElement = "MappingRoot";

        /// <summary>
        /// 映射的项对象
        /// </summary>
        private List<ItemMapping> thisItems;
        /// <summary>
        /// 元组列表
        /// </summary>
        private List<TupleMapping> thisTuples;

        /// <summary>
        /// 元数据上下文部分XML
        /// </summary>
        public string ContextsXML { get; set; }
        /// <summary>
        /// 元数据单位部分XML
        /// </summary>
        public string UnitsXML;

        /// <summary>
        /// 初始化类<see cref="XbrlMapping"/>类的新实例
        /// 无参构造函数
        /// </summary>
        public XbrlMapping()
        {
            // Every constructor creates both lists before any parsing, so the query and edit
            // methods can rely on them being non-null even when nothing was loaded.
            this.thisItems = new List<ItemMapping>();
            this.thisTuples = new List<TupleMapping>();
        }

        /// <summary>
        /// 通过xml字符串初始化 XbrlMapping 类的新实例。
        /// </summary>
        /// <param name="xml">指定的Xml字符串</param>
        public XbrlMapping(string xml)
        {
            this.thisItems = new List<ItemMapping>();
            this.thisTuples = new List<TupleMapping>();
            // XElement.Parse throws on XML that is not well-formed, and that exception leaves the
            // constructor. Only errors raised inside Initialize are swallowed.
            XElement root = XElement.Parse(xml);
            Initialize(root);
        }
        /// <summary>
        /// 通过Word 文档初始化映射集
        /// </summary>
        /// <param name="doc"></param>
        public XbrlMapping(Document doc)
        {
            this.thisItems = new List<ItemMapping>();
            this.thisTuples = new List<TupleMapping>();

            // The parts collection is released when the block ends.
            using (var parts = doc.CustomXMLParts)
            {
                var findParts = parts.SelectByNamespace(SchemNamespace);
                // A part is read only when exactly one part carries the mapping namespace. With
                // none, or with several, the instance stays empty and no error is raised.
                // SaveToWord deletes every matching part before adding its own, which keeps a
                // document at one part.
                if (findParts.Count == 1)
                {
                    foreach (CustomXMLPart part in findParts)
                    {
                        string xml = part.XML;
                        XElement root = XElement.Parse(xml);
                        Initialize(root);
                    }
                }
            }
        }

        /// <summary>
        /// 获取映射项对象
        /// </summary>
        public List<ItemMapping> ItemMappings
        {
            // Returns the live list, so callers that add or remove through it change this mapping
            // directly.
            get { return thisItems; }
        }
        /// <summary>
        /// 获取元组对象集合
        /// </summary>
        public List<TupleMapping> TupleMappings
        {
            get { return thisTuples; }
        }

        /// <summary>
        /// 获取映射集
        /// </summary>
        public List<Mapping> Mappings
        {
            get
            {
                // A new list is built on each access, items first and then tuples. Adding to or
                // removing from the result leaves this mapping unchanged, but changes to the
                // Mapping objects inside it do take effect. FindMappingByID, GetMaxId and
                // DeleteMappingByCC loop over it.
                List<Mapping> maps = new List<Mapping>();
                maps.AddRange(thisItems);
                maps.AddRange(thisTuples);
                return maps;
            }
        }
        #region Methods
        /// <summary>
        /// 属性赋值
        /// </summary>
        /// <param name="root">XML Root Node</param>
        private void Initialize(XElement root)
        {
            // Any exception in this block ends parsing at that point and is swallowed. One example
            // is the NullReferenceException raised when an Item or Tuple lacks its Id, CCid or
            // EleName, or an Item lacks Context. Entries added before the error stay, and later
            // entries, contexts and units are not read.
            try
            {
                //item
                foreach (XElement items in root.Elements(Items_XElement))
                {
                    // Items and Tuples containers and their children are found by unqualified
                    // names, matching how ConstructRootElement writes them under the namespaced
                    // root. Every container present is read, not only the first.
                    foreach (XElement item in items.Elements(Item_XElement))
                    {
                        //Initial
                        ItemMapping f = new ItemMapping("", "", "", "", "", "", "");
                        f.Id = item.Attribute(ID_Attribute).Value;
                        f.CCid = item.Attribute(CCid_Attribute).Value;
                        f.EleName = item.Attribute(EleName_Attribute).Value;
                        f.ContextId = item.Attribute(Context_Attribute).Value;
                        int dec;
                        if (item.Attribute(Decimals_Attribute) != null)
                        {
                            // Decimals is set only when the attribute parses as an int. A value
                            // such as "2.5" leaves it as the constructor set it.
                            if (int.TryParse(item.Attribute(Decimals_Attribute).Value, out dec))
                                f.Decimals = dec;
                        }
                        if (item.Attribute(Format_Attribute) != null)
                        {
                            f.Format = item.Attribute(Format_Attribute).Value;
                        }
                        // Unit and TupleId are optional, and an absent attribute leaves the
                        // constructor's value in place.
                        if (item.Attribute(Unit_Attribute) != null)
                            f.Unit = item.Attribute(Unit_Attribute).Value;
                        if (item.Attribute(TupleId_Attribute) != null)
                            f.TupleId = item.Attribute(TupleId_Attribute).Value;
                        thisItems.Add(f);
                    }
                }
                //tuple
                foreach (XElement tuples in root.Elements(Tuples_XElement))
                {
                    foreach (XElement tuple in tuples.Elements(Tuple_XElement))
                    {
                        TupleMapping tm = new TupleMapping("", "", "", "");
                        // A tuple carries only Id, CCid, EleName and an optional TupleId, which
                        // points to an enclosing tuple.
                        tm.Id = tuple.Attribute(ID_Attribute).Value;
                        tm.CCid = tuple.Attribute(CCid_Attribute).Value;
                        tm.EleName = tuple.Attribute(EleName_Attribute).Value;
                        if (tuple.Attribute(TupleId_Attribute) != null)
                            tm.TupleId = tuple.Attribute(TupleId_Attribute).Value;
                        thisTuples.Add(tm);
                    }
                }
                //context
                XElement contexts = root.Element(XName.Get("xbrlContexts", SchemNamespace));
                if (contexts != null)
                {
                    using (var xmlReader = contexts.CreateReader())
                    {
                        // MoveToContent puts the reader on the element, so ReadOuterXml returns
                        // the whole element and its children as one string. ConstructRootElement
                        // parses that string again when writing.
                        xmlReader.MoveToContent();
                        this.ContextsXML = xmlReader.ReadOuterXml();
                    }
                }
                //unit
                XElement units = root.Element(XName.Get("xbrlUnits", SchemNamespace));
                if (units != null)
                {
                    using (var xmlReader = units.CreateReader())
                    {
                        xmlReader.MoveToContent();
                        this.UnitsXML = xmlReader.ReadOuterXml();
                    }
                }
            }
            catch (System.Exception)
            { }
        }
        /// <summary>
        /// 导出映射集到文件
        /// </summary>
        /// <param name="fileName"></param>
        public void ExportToFile(string fileName)
        {
            // Builds the same tree that ToString returns and writes it with XDocument.Save,
            // replacing any existing file of that name.
            XElement root = ConstructRootElement();
            XDocument xmlDoc = new XDocument();
            xmlDoc.Add(root);
            xmlDoc.Save(fileName);
        }

        /// <summary>
        /// 从文件加载映射集，原始集将被擦除
        /// </summary>
        /// <param name="fileName"></param>
        public void ImportFromFile(string fileName)
        {
            // A file that can't be loaded throws before anything is cleared. Only items and tuples
            // are cleared. ContextsXML and UnitsXML keep their old values when the file has no
            // contexts or units.
            XDocument xmlDoc = XDocument.Load(fileName);
            thisItems.Clear();
            thisTuples.Clear();
            // Initialize appends to the cleared lists. If it stops at a bad entry, the mapping
            // keeps only the entries read before that point.
            Initialize(xmlDoc.Root);
        }
        /// <summary>
        /// 移除映射
        /// </summary>
        /// <param name="maps"></param>
        public void RemoveMapping(List<Mapping> maps)
        {
            // Every item and then every tuple whose Id equals the Id of any mapping in the list is
            // removed, duplicates included. Walking each list from the end keeps the remaining
            // indices valid after RemoveAt. Items that point to a removed tuple through TupleId
            // are left as they are.
            for (int i = maps.Count - 1; i >= 0; i--)
            {
                for (int j = thisItems.Count - 1; j >= 0; j--)
                {
                    if (thisItems[j].Id == maps[i].Id)
                    {
                        thisItems.RemoveAt(j);
                    }
                }
            }
            for (int i = maps.Count - 1; i >= 0; i--)
            {
                for (int j = thisTuples.Count - 1; j >= 0; j--)
                {
                    if (thisTuples[j].Id == maps[i].Id)
                    {
                        thisTuples.RemoveAt(j);
                    }
                }
            }
        }
        /// <summary>
        /// 移除映射
        /// </summary>
        /// <param name="map"></param>
        public void RemoveMapping(Mapping map)
        {
            // Matches by Id only, not by reference, so every entry with that Id in either list is
            // removed.
            thisItems.RemoveAll(m => m.Id == map.Id);
            thisTuples.RemoveAll(m => m.Id == map.Id);
        }
        /// <summary>
        /// 保存映射集到Word自定义数据块
        /// </summary>
        /// <param name="doc"></param>
        public bool SaveToWord(Document doc)
        {
            using (CustomXMLParts parts = doc.CustomXMLParts)
            {
                // Every part in the mapping namespace is deleted before the XML from ToString is
                // added as a new part. The document therefore ends with a single part, which is
                // the case the Document constructor loads. The method returns true whenever no
                // exception is thrown.
                CustomXMLParts findParts = parts.SelectByNamespace(SchemNamespace);
                foreach (CustomXMLPart part in findParts)
                {
                    part.Delete();
                }
                parts.Add(this.ToString());
            }

            return true;
        }

        /// <summary>
        /// 通过维度名称获取相同维度的CCid列表
        /// </summary>
        /// <param name="eleName"></param>
        /// <returns></returns>
        public List<string> GetCCidFromEleName(string eleName)
        {
            List<string> list = new List<string>();

            // Collects one CCid per mapping found, in the order of FindMappingByEleName (items,
            // then tuples), with duplicates kept. An unknown name gives an empty list.
            var maps = FindMappingByEleName(eleName);

            foreach (var m in maps)
            {
                list.Add(m.CCid);
            }
            return list;
        }
        /// <summary>
        /// 通过CCID获取维度名称（相同维度名称都是一样的，因为他是XBRL的定义）
        /// </summary>
        /// <param name="ccId"></param>
        /// <returns></returns>
        public string GetEleNameFromCCid(string ccId)
        {
            // Uses the first mapping with that CCid, checking items before tuples. When nothing
            // matches it returns the empty string rather than null.
            Mapping map = FindMappingByCC(ccId);
            if (map != null)
            {
                return map.EleName;
            }
            return "";
        }
        /// <summary>
        /// 通过元数据名称查找Mapping
        /// </summary>
        /// <param name="eleName">元数据名称</param>
        /// <returns></returns>
        public List<Mapping> FindMappingByEleName(string eleName)
        {
            List<Mapping> maps = new List<Mapping>();
            // Names are compared with exact, case-sensitive string equality, and no context filter
            // is applied.
            foreach (ItemMapping item in thisItems)
            {
                if (item.EleName == eleName)
                {
                    maps.Add(item);
                }
            }
            foreach (TupleMapping item in thisTuples)
            {
                if (item.EleName == eleName)
                {
                    maps.Add(item);
                }
            }
            return maps;
        }
        /// <summary>
        /// 通过元数据名称查找Mapping
        /// </summary>
        /// <param name="eleName">元数据名称</param>
        /// <param name="context">指定上下文</param>
        /// <returns></returns>
        public List<Mapping> FindMappingByEleName(string eleName, string context)
        {
            List<Mapping> maps = new List<Mapping>();
            foreach (ItemMapping item in thisItems)
            {
                // A null or empty context means no context filter. Tuples have no ContextId, so
                // they are matched by name alone in both cases.
                if (string.IsNullOrEmpty(context))
                {
                    if (item.EleName == eleName)
                    {
                        maps.Add(item);
                    }
                }
                else
                {
                    if (item.EleName == eleName && item.ContextId == context)
                    {
                        maps.Add(item);
                    }
                }
            }
            foreach (TupleMapping item in thisTuples)
            {
                if (item.EleName == eleName)
                {
                    maps.Add(item);
                }
            }
            return maps;
        }
        /// <summary>
        /// 查找MappingItem
        /// </summary>
        /// <param name="eleName"></param>
        /// <param name="tupleId"></param>
        /// <param name="contextId"></param>
        /// <returns></returns>
        public ItemMapping FindItemMappingByEleName(string eleName, string tupleId, string contextId)
        {
            // A null tupleId becomes the empty string, so the search then looks for an item that
            // belongs to no tuple. The first item in list order with matching name, TupleId and
            // ContextId is returned, or null if there is none.
            if (string.IsNullOrEmpty(tupleId))
            {
                tupleId = string.Empty;
            }
            foreach (ItemMapping item in thisItems)
            {
                if (item.EleName == eleName && item.TupleId == tupleId && item.ContextId == contextId)
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        ///  获取以元素名+上下文为键的map字典
        ///  或者以元素名 作为 键
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public Dictionary<string, List<ItemMapping>> GetItemMappingDictionary(bool context)
        {
            Dictionary<string, List<ItemMapping>> maps = new Dictionary<string, List<ItemMapping>>();

            // With context true, the key is the element name joined directly to the context Id.
            // For example, EleName "Revenue" with ContextId "ctx1" gives the key "Revenuectx1".
            // With context false, the key is the name alone. Items that share a key are gathered
            // into one list in list order.
            if (context)
            {
                foreach (ItemMapping item in thisItems)
                {
                    if (maps.ContainsKey(item.EleName + item.ContextId))
                    {
                        List<ItemMapping> list = maps[item.EleName + item.ContextId];
                        list.Add(item);
                        maps[item.EleName + item.ContextId] = list;
                    }
                    else
                    {
                        List<ItemMapping> list = new List<ItemMapping>();
                        list.Add(item);
                        maps.Add(item.EleName + item.ContextId, list);
                    }
                }
            }
            else
            {
                foreach (ItemMapping item in thisItems)
                {
                    if (maps.ContainsKey(item.EleName))
                    {
                        List<ItemMapping> list = maps[item.EleName];
                        list.Add(item);
                        maps[item.EleName] = list;
                    }
                    else
                    {
                        List<ItemMapping> list = new List<ItemMapping>();
                        list.Add(item);
                        maps.Add(item.EleName, list);
                    }
                }
            }
            return maps;
        }
        /// <summary>
        /// 查找TupleMapping
        /// </summary>
        /// <param name="eleName"></param>
        /// <param name="tupleId"></param>
        /// <returns></returns>
        public List<TupleMapping> FindTupleMappingsByEleName(string eleName, string tupleId)
        {
            if (string.IsNullOrEmpty(tupleId))
            {
                tupleId = string.Empty;
            }
            List<TupleMapping> maps = new List<TupleMapping>();
            foreach (TupleMapping item in thisTuples)
            {
                if (item.EleName == eleName)
                {
                    // Here an empty or null tupleId means no tuple filter, so every tuple with the
                    // name is returned. FindItemMappingByEleName differs: there, empty means only
                    // items outside any tuple.
                    if (tupleId != string.Empty)
                    {
                        if (item.TupleId == tupleId)
                        {
                            maps.Add(item);
                        }
                    }
                    else
                    {
                        maps.Add(item);
                    }
                }
            }
            return maps;
        }
        /// <summary>
        /// 通过tupleId查找ItemMapping
        /// </summary>
        /// <param name="tupleId"></param>
        /// <returns></returns>
        public List<ItemMapping> FindItemMappingByTupleId(string tupleId = null)
        {
            if (thisItems != null)
            {
                // A null or empty tupleId selects items whose TupleId is "", meaning those outside
                // any tuple. Any other value returns the children of the tuple with that Id.
                if (string.IsNullOrEmpty(tupleId))
                    tupleId = string.Empty;
                return thisItems.Where(i => i.TupleId == tupleId).ToList();
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 通过tupleId查找TupleMapping
        /// </summary>
        /// <param name="tupleId"></param>
        /// <returns></returns>
        public List<TupleMapping> FindTupleMappingByTupleId(string tupleId = null)
        {
            if (thisTuples != null)
            {
                // Works the same way for tuples: empty selects top-level tuples, and a tuple Id
                // selects the tuples nested in it.
                if (string.IsNullOrEmpty(tupleId))
                    tupleId = string.Empty;
                return thisTuples.Where(i => i.TupleId == tupleId).ToList();
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 通过CCID查找Mapping对象
        /// </summary>
        /// <param name="ccId"></param>
        /// <returns></returns>
        public Mapping FindMappingByCC(string ccId)
        {
            // Items are checked before tuples and the first CCid match wins, so a CCid shared by
            // several mappings always resolves to the same one.
            foreach (ItemMapping item in thisItems)
            {
                if (item.CCid == ccId)
                {
                    return item;
                }
            }
            foreach (TupleMapping item in thisTuples)
            {
                if (item.CCid == ccId)
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// 查找Mpping
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Mapping FindMappingByID(string id)
        {
            // Scans the combined list, items before tuples, and returns the first entry with an
            // equal Id or null.
            foreach (var map in Mappings)
            {
                if (map.Id == id)
                {
                    return map;
                }
            }
            return null;
        }

        /// <summary>
        /// 输出Xml字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            XElement root = ConstructRootElement();
            XDocument xmlDoc = new XDocument();
            xmlDoc.Add(root);
            // The string built here is what SaveToWord stores in the Word part.
            return xmlDoc.ToString();
        }

        /// <summary>
        /// 生成Xml节点
        /// </summary>
        /// <returns></returns>
        private XElement ConstructRootElement()
        {
            XNamespace ns = SchemNamespace;//XML命名空间设置
            //XML根节点命名
            XElement root = new XElement(ns + Root_XElement, new XAttribute(XNamespace.Xmlns + Map_NSLocalName, ns.NamespaceName));
            // Items and Tuples are written unqualified, as Initialize expects, and both are
            // present even when empty.
            XElement items = new XElement(Items_XElement);
            XElement tuples = new XElement(Tuples_XElement);
            root.Add(items);
            root.Add(tuples);
            //item
            foreach (ItemMapping mapItem in thisItems)
            {
                // Each item is written by ItemMapping.ToXElement, whose element and attribute
                // names must match what Initialize reads.
                XElement itemElement = mapItem.ToXElement();
                items.Add(itemElement);
            }
            //Tuple
            foreach (TupleMapping tupleItem in thisTuples)
            {
                XElement tupleElement = new XElement(Tuple_XElement);
                tupleElement.SetAttributeValue(ID_Attribute, tupleItem.Id);
                tupleElement.SetAttributeValue(CCid_Attribute, tupleItem.CCid);
                tupleElement.SetAttributeValue(EleName_Attribute, tupleItem.EleName);
                // TupleId is written only when it is non-empty. A top-level tuple therefore has no
                // such attribute, and on reading it keeps the value the constructor gave.
                if (!string.IsNullOrEmpty(tupleItem.TupleId))
                    tupleElement.SetAttributeValue(TupleId_Attribute, tupleItem.TupleId);
                tuples.Add(tupleElement);
            }
            //context
            if (!string.IsNullOrEmpty(ContextsXML))
            {
                // The stored strings are parsed again here, so a ContextsXML or UnitsXML that is
                // not well-formed makes ToString, ExportToFile and SaveToWord throw. Both blocks
                // go after Items and Tuples.
                XElement contextsElement = XElement.Parse(ContextsXML);
                root.Add(contextsElement);
            }
            //unit
            if (!string.IsNullOrEmpty(UnitsXML))
            {
                XElement untisElement = XElement.Parse(UnitsXML);
                root.Add(untisElement);
            }
            return root;
        }
        #endregion

        #region Add Delete Update

        /// <summary>
        /// 添加元组映射
        /// </summary>
        /// <param name="ccId"></param>
        /// <param name="eleName"></param>
        /// <param name="tupleId"></param>
        /// <returns></returns>
        public TupleMapping AddTupleMapping(string ccId, string eleName, string tupleId = "")
        {
            // With existing Ids Mapping3 and Mapping7, GetMaxId returns 7 and the new tuple
            // becomes Mapping8. With no mappings it becomes Mapping1. CCid and name are not
            // checked against existing entries.
            int maxId = GetMaxId();//最大Id
            TupleMapping tuple = new TupleMapping(string.Format("Mapping{0}", maxId + 1), ccId, eleName, tupleId);
            thisTuples.Add(tuple);
            return tuple;
        }

        /// <summary>
        /// 添加项映射
        /// </summary>
        /// <param name="ccId"></param>
        /// <param name="eleName"></param>
        /// <param name="context"></param>
        /// <param name="tupleId"></param>
        /// <param name="unit"></param>
        /// <param name="dec"></param>
        /// <returns></returns>
        public ItemMapping AddItemMapping(string ccId, string eleName, string context, string tupleId = "", string unit = "", int? dec = null)
        {
            int maxId = GetMaxId();//最大Id
            // A null dec becomes "" through Nullable<int>.ToString, and a dec of 2 becomes "2".
            // The Id is built from GetMaxId in the same way as in AddTupleMapping.
            ItemMapping item = new ItemMapping(string.Format("Mapping{0}", maxId + 1), ccId, eleName, tupleId, context, unit, dec.ToString());
            thisItems.Add(item);
            return item;
        }

        /// <summary>
        /// 通过CCId删除映射
        /// TupleMapping去除关联的ItemMapping
        /// ItemMapping去除关联（移除）
        /// </summary>
        /// <param name="ccId"></param>
        public void DeleteMappingByCC(string ccId)
        {
            // Items with the CCid are removed outright. Tuples are visited from the end of the
            // list so that Remove does not shift the ones not yet visited.
            thisItems.RemoveAll(i => i.CCid == ccId);
            for (int i = thisTuples.Count - 1; i >= 0; i--)
            {
                TupleMapping m = thisTuples[i];
                if (m.CCid == ccId)
                {
                    // Before a matching tuple is removed, every item and tuple whose TupleId is
                    // its Id gets TupleId "", so those children survive at top level. Mappings is
                    // a fresh list, so changing entries while looping over it is allowed.
                    foreach (Mapping item in Mappings)
                    {
                        if (item.TupleId == m.Id)
                        {
                            item.TupleId = "";//去除关联
                        }
                    }
                    thisTuples.Remove(m);
                }
            }
        }
        /// <summary>
        /// 删除元组
        /// </summary>
        /// <param name="tupleMapping"></param>
        public void DeleteTupleMapping(TupleMapping tupleMapping)
        {
            //先移除关联子项
            ItemMappings.RemoveAll(m => m.TupleId == tupleMapping.Id);
            //移除元组
            if (thisTuples.Contains(tupleMapping))
            {
                // The tuple is found through Contains on the object passed in. Its child items
                // were removed just above, and nested tuples keep their TupleId.
                thisTuples.Remove(tupleMapping);
            }
        }

        /// <summary>
        /// 通过Id更新Mapping
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ccId"></param>
        /// <param name="eleName"></param>
        /// <param name="context"></param>
        /// <param name="decimals"></param>
        /// <param name="tupleMappingId"></param>
        public void UpdateMappingById(string id, string ccId, string eleName, string context,
            string decimals, string tupleMappingId = "")
        {
            // Throws System.Exception when no mapping has the Id. Otherwise CCid and EleName are
            // overwritten for items and tuples alike.
            var mapp = FindMappingByID(id);
            if (mapp != null)
            {
                mapp.CCid = ccId;
                mapp.EleName = eleName;
                // Context and decimals apply only to items. Decimals is kept when the string is
                // empty or not an integer, such as "abc".
                if (mapp.Type() == MappingType.Item)
                {
                    ((ItemMapping)mapp).ContextId = context;
                    int iDec;
                    if (!string.IsNullOrEmpty(decimals) && int.TryParse(decimals, out iDec))
                        ((ItemMapping)mapp).Decimals = iDec;
                }
                // TupleId is always replaced, so leaving tupleMappingId at its default "" detaches
                // the mapping from its tuple.
                mapp.TupleId = tupleMappingId;
            }
            else
            {
                throw new System.Exception("指定的映射不存在，请刷新界面后重试");
            }
        }
        #endregion

        /// <summary>
        /// 返回当前最大的Id
        /// </summary>
        /// <returns></returns>
        private int GetMaxId()
        {
            //获取最大Id
            int maxId = 0; //最大
            foreach (Mapping map in Mappings)
            {
                // Ids are "Mapping" and a number (AddItemMapping, AddTupleMapping).
                int iId;
                // Replace strips every "Mapping" from the Id. TryParse sets iId to 0 when the rest
                // is not an integer, so "Mapping12" counts as 12 and an Id of "A5b" counts as 0.
                // With no mappings the result is 0.
                int.TryParse(map.Id.Replace("Mapping", ""), out iId);
                if (maxId < iId)
                    maxId = iId;
            }
            return maxId;
        }
    }
}
