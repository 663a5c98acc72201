/*
 * Maps each building block (doc part) in a template's glossary to the set of content control IDs
 * it contains, reading the template file through the Open XML SDK. Instances live in a static
 * dictionary keyed by the exact path string and are built lazily on the first lookup; Init only
 * triggers that build ahead of time. Later lookups come from memory, so edits to the template
 * after the first read are not seen.
 */
using PRILATO.Common.Utils;
using static PRILATO.Common.Utils.Logger;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// Gonna be the most creaky class in this solution... may be need to rewrite it with hashing 
    /// and some other stuffs, just want to keep all the search actions in this class.
    /// </summary>
    class DocPartCCIdCache
    {
        private static Dictionary<string, DocPartCCIdCache> cache = new Dictionary<string, DocPartCCIdCache>();

        private Dictionary<string, HashSet<string>> docPartCCIds = new Dictionary<string, HashSet<string>>();

        private static DocPartCCIdCache GetInstance(string templateFile)
        {
            DocPartCCIdCache instance;
            if (!cache.TryGetValue(templateFile, out instance))
            {
                // The instance is stored even when reading failed, so a path that failed once
                // returns an empty or partial map and is not retried.
                instance = Construct(templateFile);
                cache[templateFile] = instance;
            }

            return instance;
        }

        private static DocPartCCIdCache Construct(string templateFile)
        {
            DocPartCCIdCache instance = new DocPartCCIdCache();

            using (new ProcessTimer(LogHelper, "Caching content controls for templates...", 0))
            {
                try
                {
                    using (var fs = new FileStream(templateFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        WordprocessingDocument wdd = WordprocessingDocument.Open(fs, false);
                        var glossDocumentPart = wdd.MainDocumentPart.GlossaryDocumentPart;

                        var descs = glossDocumentPart.GlossaryDocument.DocParts.Descendants<DocPartName>();
                        foreach (var desc in descs)
                        {
                            var docPartName = desc.Val.Value;

                            HashSet<string> ccIds = new HashSet<string>();

                            // In the glossary markup DocPartName sits inside DocPartProperties
                            // inside DocPart, so two steps up reach the whole doc part and its
                            // content controls.
                            var parent = desc.Parent.Parent;
                            var sdtIds = parent.Descendants<SdtId>();
                            foreach (var sdt in sdtIds)
                            {
                                string ccId = SdtIdHelper.ConvertSdtIdValToCCId(sdt.Val);
                                if (sdt.Val.HasValue && !ccIds.Contains(ccId))
                                {
                                    ccIds.Add(ccId);
                                }
                            }

                            // A second doc part with the same name replaces the first one's set.
                            instance.docPartCCIds[docPartName] = ccIds;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    LogHelper.LogErrMsg(ex);
                }
            }

            return instance;
        }

        public static HashSet<string> GetCCIdsInDocPart(string templateFile, string docPartName)
        {
            DocPartCCIdCache instance = GetInstance(templateFile);

            HashSet<string> ccIds;
            // Returns null, not an empty set, for a name that isn't in the template.
            instance.docPartCCIds.TryGetValue(docPartName, out ccIds);

            return ccIds;
        }

        public static void Init(string templateFile)
        {
            // The empty name only forces the cache to be built; its result is discarded.
            GetCCIdsInDocPart(templateFile, string.Empty);
        }
    }
}
