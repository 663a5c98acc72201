/*
 * Builds and caches a per-document record of the report settings resolved for a Word document: its
 * XBRL info, report config, format settings, optional prompt file, mapping and document structure.
 * Get returns the cached record, or calls InitDocumentInfo the first time a document is seen.
 * InitDocumentInfo resolves the values in dependency order: XbrlInfo, then Config from its
 * ReportCode, then the prompt, Mapping and DocumentMap. Config and XbrlInfo must both be set
 * before anything else loads. The two Reload methods run in that order because the document map
 * merge reads the freshly built Mapping, and both fold in the selected attached part through
 * ExtDocPartHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;
using System.IO;
using PRILATO.Common.Utils;

namespace GarteLix.Addin
{
    /// <summary>
    /// 文档信息
    /// </summary>
    class DocumentInfo
    {
        /// <summary>
        /// Proxy from WordHelper.DuplicateDocProxy, set once in InitDocumentInfo; ReloadXbrlInfo
        /// reads the document through it, so no caller has to pass the document again.
        /// </summary>
        private Document WordDoc;

        /// <summary>
        /// 判断文档是否为报告文档
        /// </summary>
        public bool IsReport
        {
            // True only when both lookups succeeded. Config is only set when XbrlInfo had a
            // non-empty ReportCode and GetConfig found a match, so a document without XBRL info is
            // never a report.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return XbrlInfo != null && Config != null; }
        }

        /// <summary>
        /// 报表详情
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PRILATO.Common.ReportConfig ye;

        /// <summary>
        /// 报告配置
        /// </summary>
        public PRILATO.Common.ReportConfig Config
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ye;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
                ye = value;
            }
        }

        /// <summary>
        /// XBRL表格浮动旗子映射提示
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PRILATO.Common.XbrlMapping.XbrlPrompt yf;

        /// <summary>
        /// XBRL表格浮动旗子映射提示
        /// </summary>
        public PRILATO.Common.XbrlMapping.XbrlPrompt XbrlPrompt
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return yf;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
                yf = value;
            }
        }
        /// <summary>
        /// XBRL映射信息
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PRILATO.Common.XbrlInfo yg;

        /// <summary>
        /// XBRL映射信息
        /// </summary>
        public PRILATO.Common.XbrlInfo XbrlInfo
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return yg;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
                yg = value;
            }
        }

        /// <summary>
        /// XBRL映射信息
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PRILATO.Common.XbrlMapping.Mapping yh;

        /// <summary>
        /// XBRL映射信息
        /// </summary>
        public PRILATO.Common.XbrlMapping.Mapping Mapping
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return yh;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
                yh = value;
            }
        }

        /// <summary>
        /// 格式化风格
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PRILATO.Common.CustomFormatSettings yi;

        /// <summary>
        /// 格式化风格
        /// </summary>
        public PRILATO.Common.CustomFormatSettings FormatSettings
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return yi;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
                yi = value;
            }
        }

        /// <summary>
        /// 文档结构
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PRILATO.Common.DocumentMapInfo yj;

        /// <summary>
        /// 文档结构
        /// </summary>
        public PRILATO.Common.DocumentMapInfo DocumentMap
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return yj;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
                yj = value;
            }
        }

        /// <summary>
        /// 获取文档信息
        /// </summary>
        /// <param name="wordDoc">文档对象</param>
        /// <returns>文档信息 或 null</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static DocumentInfo Get(Document wordDoc)
        {
            // The record is stored against the document through DocumentTags, so later calls reuse
            // it. The Reload methods refresh it in place rather than replacing it.
            DocumentInfo info = DocumentTags<DocumentInfo>.Get(wordDoc);
            if (info == null)
            {
                info = InitDocumentInfo(wordDoc);
                // InitDocumentInfo always returns a new object, so the tag is set on the first
                // call even for non-report documents, and initialisation is not retried for them.
                DocumentTags<DocumentInfo>.Set(wordDoc, info);
            }
            return info;
        }

        /// <summary>
        /// 初始化文档信息
        /// </summary>
        /// <param name="wordDoc">文档对象</param>
        /// <returns>文档信息 或 null</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static DocumentInfo InitDocumentInfo(Document wordDoc)
        {
            DocumentInfo info = new DocumentInfo();
            info.WordDoc = WordHelper.DuplicateDocProxy(wordDoc);
            // XbrlInfo has to be read first: the Config lookup below needs its ReportCode and
            // Template.
            info.XbrlInfo = PRILATO.Common.XbrlInfo.TryGet(wordDoc);
            info.FormatSettings = PRILATO.Common.CustomFormatSettings.ReadFromDoc(wordDoc);
            // When the document carries no format settings, an empty Settings list is used, so
            // callers get an object rather than null.
            if (info.FormatSettings == null) info.FormatSettings = new PRILATO.Common.CustomFormatSettings() { Settings = new List<PRILATO.Common.CustomFormatSettings.CustomFormatItem>() { } };

            if (info.XbrlInfo != null && !string.IsNullOrEmpty(info.XbrlInfo.ReportCode))
            {
                string templateName = info.XbrlInfo.Template;
                // A template name stored in the XBRL info wins; the document's attached template
                // name is only the fallback.
                if (string.IsNullOrEmpty(templateName)) templateName = WordHelper.GetTemplateName(wordDoc);
                info.Config = GetConfig(info.XbrlInfo.ReportCode, templateName);
            }
            // The prompt, the mapping and the document map all need both Config and XbrlInfo, so a
            // non-report document stops here with only XbrlInfo and FormatSettings filled.
            if (info.Config != null && info.XbrlInfo != null)
            {
                // The prompt file is optional and is looked up under Template/<Config.Code> next
                // to the add-in DLL; if it is missing, XbrlPrompt stays null.
                string promptFile = System.IO.Path.Combine(DllPathHelper.GetDllLocation(), "Template", info.Config.Code, "XbrlPrompt.txt");
                if (File.Exists(promptFile))
                {
                    info.XbrlPrompt = new PRILATO.Common.XbrlMapping.XbrlPrompt(promptFile);
                }
                // The mapping must load before the document map, because ReloadStandardDocumentMap
                // returns early while Mapping is null.
                info.ReloadXbrlMapping();
                info.ReloadStandardDocumentMap();
            }
            return info;
        }

        /// <summary>
        /// 获取报告配置
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static PRILATO.Common.ReportConfig GetConfig(string reportCode, string templateName)
        {
            // A single config for the code is returned without checking the template. With several
            // configs, the template decides. With none, the result is null.
            List<PRILATO.Common.ReportConfig> configs = PRILATO.Common.Configuration.GetReportConfigsByCode(reportCode);
            if (configs.Count == 1) return configs.First();
            else if (configs.Count > 1)
            {
                // File names are compared without extension and ignoring case, so a document built
                // from "Annual.dotx" matches a config whose WordTemplateFileName is "annual.dotm".
                // If no config matches, FirstOrDefault gives null.
                return configs.FirstOrDefault(c => string.Equals(System.IO.Path.GetFileNameWithoutExtension(c.WordTemplateFileName), System.IO.Path.GetFileNameWithoutExtension(templateName), StringComparison.OrdinalIgnoreCase));
            }
            return null;
        }

        /// <summary>
        /// 物理文件变化后，重新加载XBRL映射信息
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReloadXbrlInfo()
        {
            // Only XbrlInfo is refreshed here. Config, Mapping and DocumentMap keep their old
            // values until their own reload methods are called.
            XbrlInfo = PRILATO.Common.XbrlInfo.TryGet(WordDoc);
        }

        /// <summary>
        /// 物理文件变化后，重新加载映射信息
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReloadXbrlMapping()
        {
            // Either missing value ends the call silently, leaving any previous Mapping as it was.
            if (Config == null || XbrlInfo == null) return;

            // 首先加载主文档的映射信息
            string version = XbrlInfo.Version;
            string extDir = PRILATO.Common.ReportConfigExt.GetExtDir(Config);
            // Built as <template name without extension>.Mapping.<version>.xml in the report's
            // extension directory. For example, "Report.dotx" at version "2.1" gives
            // "Report.Mapping.2.1.xml".
            string mappingFile = System.IO.Path.Combine(extDir, System.IO.Path.GetFileNameWithoutExtension(Config.WordTemplateFileName) + ".Mapping." + XbrlInfo.Version + ".xml");

            if (File.Exists(mappingFile))
            {
                PRILATO.Common.XbrlMapping.Mapping mapping;
                // Mapping is replaced only when the file both exists and parses. A parse failure
                // keeps the previous Mapping without logging.
                if (PRILATO.Common.XbrlMapping.Mapping.TryParseFile(mappingFile, out mapping))
                {
                    Mapping = mapping;
                    // Each successful parse produces a new mapping object, so the attached part's
                    // hierarchical mappings are appended once per load and do not pile up across
                    // reloads.
                    ExtDocPartHelper.MergeMapping(mapping, Config, XbrlInfo);
                }
            }
            else Logger.LogHelper.LogErrMsg("没有找到指定的映射文件：{0}", mappingFile);
        }

        /// <summary>
        /// 加载文档结构
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReloadStandardDocumentMap()
        {
            // Mapping must already be loaded, because the merge below reads its ExtDocParts and
            // ExtPartDocumentMaps.
            if (!(Config != null && Mapping != null) || XbrlInfo == null) return;
            try
            {
                string extDir = PRILATO.Common.ReportConfigExt.GetExtDir(Config);
                string file = System.IO.Path.Combine(extDir, System.IO.Path.GetFileNameWithoutExtension(Config.WordTemplateFileName) + ".DocMap." + XbrlInfo.Version + ".json");
                // The DocMap file name follows the same pattern as the mapping file, with
                // ".DocMap.<version>.json". A missing file throws here and ends in the catch
                // below.
                string json = File.ReadAllText(file, Encoding.UTF8);
                DocumentMap = JsonHelper.Deserialize<PRILATO.Common.DocumentMapInfo>(json);
                // InitDocumentMap runs before the merge, which walks Headers, SubHeaders and
                // Parent links when it splices in the attached part.
                DocumentMap.InitDocumentMap();

                // Any failure along the way is only logged. If the merge itself throws,
                // DocumentMap is already assigned, without the attached part.
                ExtDocPartHelper.MergeDocumentMap(DocumentMap, Mapping, Config, XbrlInfo);
            }
            catch (Exception e) { Logger.LogHelper.LogErrMsg(e); }
        }
    }
}
