/*
 * Keeps a per-document map from content-control id strings to their tag text, built from the
 * document's Open XML rather than from Word's object model. Get returns the instance stored for a
 * document through DocumentTags, creating and storing one on first use. The map stays empty until
 * Init parses the package, after which TryGet answers lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.WordApi;
using System.Runtime.CompilerServices;
using Word = NetOffice.WordApi;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Document = NetOffice.WordApi.Document;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// word在插入CC后，返回的ccId都是一样的，此代理类直接通过composite文件包的OpenXml访问得到ID和Tag，然后缓存住，以便读取。
    /// </summary>
    class TagCache
    {
        Document wordDoc;

        #region 字段

        /// <summary>
        /// 每个ccid都是自由分配的，跟word的Id无关，这不是一一对应的关系
        /// </summary>
        Dictionary<string, string/*tag*/> CcidTagCache;

        #endregion

        #region 提供一个静态工厂：接口的访问形式
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TagCache Get(Document wordDoc)
        {
            TagCache cache = DocumentTags<TagCache>.Get(wordDoc);
            if (cache == null)
            {
                cache = new TagCache();
                // The cache holds the proxy returned by WordHelper.DuplicateDocProxy, not the
                // caller's own proxy.
                cache.wordDoc = WordHelper.DuplicateDocProxy(wordDoc);
                DocumentTags<TagCache>.Set(wordDoc, cache);
            }
            return cache;
        }
        #endregion

        #region 构造函数
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TagCache()
        {
            this.CcidTagCache = new Dictionary<string, string>();
        }
        #endregion

        #region 访问接口
        /// <summary>
        /// 初始化已放入所有CC编号
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Init()
        {

            // Only the main document body is scanned, so controls in headers, footers or notes
            // never enter the cache.
            string openxml = wordDoc.WordOpenXML;
            using (var stream = OpcHelper.GetPackageStreamFromRange(openxml))
            {

                using (WordprocessingDocument packageDoc = WordprocessingDocument.Open(stream, false))
                {
                    //找到控件标签
                    IEnumerable<SdtElement> ccList = packageDoc.MainDocumentPart.Document.Body.Descendants<SdtElement>();
                    foreach (var elm in ccList)
                    {
                        var sdtId = elm.Descendants<SdtId>().FirstOrDefault();
                        var tag = elm.Descendants<Tag>().FirstOrDefault();
                        // Controls lacking either an id or a tag are skipped. Entries from earlier
                        // Init calls are never removed, only overwritten by the same id.
                        if (sdtId != null && tag != null)
                        {
                            // The signed id value is turned back into the unsigned string form, so
                            // -1 becomes "4294967295".
                            var ccid = SdtIdHelper.ConvertSdtIdValToCCId((Int32)sdtId.Val);
                            string tagStr = tag.Val.Value;
                            CcidTagCache[ccid] = tagStr;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// 利用ccid向缓存询问tag值
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGet(string ccid, out string tag)
        {
            return CcidTagCache.TryGetValue(ccid, out tag);
        }

        #endregion
    }
}
