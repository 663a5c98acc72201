/*
 * Keeps a per-document "show deleted paragraphs" flag and applies it to a Word document by showing
 * or hiding content controls named in the document's XbrlRule. A static dictionary holds the
 * flags, keyed by duplicated document proxies, and one lock guards every read and write of it.
 * Update first stores the flag and then walks the rule's hidden options, hidden groups and links,
 * calling WordHelper to show or hide each matching content control. IsShowingDeletedPara registers
 * an unknown document with false, so a document's first query always reads false until Update is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class ShowDeletedParaFunc
    {
        private static object syncObj = new object();

        /// <summary>
        /// Lookups scan the entries and compare each key with ==, rather than using the
        /// dictionary's own key lookup.
        /// </summary>
        private static Dictionary<Document, bool> showDeletedParaDic = new Dictionary<Document, bool>();

        /// <summary>
        /// If no key matches, a duplicated proxy of the document is stored with false before
        /// returning. An exception thrown while comparing one key is swallowed and the scan moves
        /// on to the next entry.
        /// </summary>
        public static bool IsShowingDeletedPara(Document wordDoc)
        {
            lock (syncObj)
            {
                foreach (var item in showDeletedParaDic)
                {
                    try
                    {
                        if (item.Key == wordDoc)
                        {
                            return item.Value;
                        }
                    }
                    catch
                    {

                    }
                }

                var key = WordHelper.DuplicateDocProxy(wordDoc);
                showDeletedParaDic.Add(key, false);

                return false;
            }
        }

        /// <summary>
        /// Returns true when the rule has at least one option, link or group.
        /// </summary>
        public static bool IsEnabled(Document wordDoc)
        {
            var rule = new XbrlRule(wordDoc);
            if (rule != null)
            {
                if (rule.RulerOptions.Count > 0 || rule.RulerLinks.Count > 0 || rule.RulerGroups.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public static void Update(Document wordDoc, bool showDeletedPara)
        {
            lock (syncObj)
            {
                UpdateDic(wordDoc, showDeletedPara);
                UpdateDoc(wordDoc, showDeletedPara);
            }
        }

        /// <summary>
        /// The break right after the indexer write ends the enumeration, so the loop never advances
        /// over a dictionary that was just changed. If no key matches, a duplicated proxy is added
        /// with the new flag.
        /// </summary>
        private static void UpdateDic(Document wordDoc, bool showDeletedPara)
        {
            bool foundKey = false;
            foreach (var item in showDeletedParaDic)
            {
                try
                {
                    if (item.Key == wordDoc)
                    {
                        showDeletedParaDic[item.Key] = showDeletedPara;
                        foundKey = true;
                        break;
                    }
                }
                catch
                {

                }
            }

            if (!foundKey)
            {
                var key = WordHelper.DuplicateDocProxy(wordDoc);
                showDeletedParaDic.Add(key, showDeletedPara);
            }
        }

        /// <summary>
        /// Screen updating is off while controls are shown or hidden and is turned back on in
        /// finally. Any exception is logged and not rethrown, so a failure here leaves the flag
        /// already stored in the dictionary.
        /// </summary>
        private static void UpdateDoc(Document wordDoc, bool showDeletedPara)
        {
            using (var app = wordDoc.Application)
            {
                try
                {
                    app.ScreenUpdating = false;

                    //此处不能用当前文档的Rule，需要完整的Rule
                    var rule = new XbrlRule(wordDoc);
                    // One lookup of the document's content controls by id is built here and shared
                    // by both passes below.
                    var allContentControls = WordHelper.GetAllContentControlsDic(wordDoc);

                    UpdateOptionPara(wordDoc, showDeletedPara, rule, allContentControls);
                    UpdateLink(wordDoc, showDeletedPara, rule, allContentControls);
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "重置入口条件和连接文字显示出错！");
                }
                finally
                {
                    app.ScreenUpdating = true;
                }
            }
        }

        /// <summary>
        /// Ids listed in the rule but missing from the document are skipped. If the same id comes
        /// from both an option and a group, its control is shown or hidden twice.
        /// </summary>
        private static void UpdateOptionPara(Document wordDoc, bool showDeletedPara,
                                             XbrlRule rule, Dictionary<string, ContentControl> allContentControls)
        {
            var context = DocumentContext.GetContext(wordDoc);
            var hiddenCCIds = GetHiddenCCIds(rule);
            if (hiddenCCIds != null && hiddenCCIds.Count > 0)
            {
                if (showDeletedPara)
                {
                    foreach (var id in hiddenCCIds)
                    {
                        ContentControl cc = null;
                        if (allContentControls.TryGetValue(id, out cc))
                        {
                            WordHelper.ShowContentControl(cc, true);
                        }
                    }
                }
                else
                {
                    foreach (var id in hiddenCCIds)
                    {
                        ContentControl cc = null;
                        if (allContentControls.TryGetValue(id, out cc))
                        {
                            WordHelper.HideContentControl(cc, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only links whose source and target controls both exist are used. The target follows the
        /// flag only when SwitchOptionParaFunc.IsRuleLinkSuitable rejects the source. A link whose
        /// source is suitable leaves its target untouched here.
        /// </summary>
        private static void UpdateLink(Document wordDoc, bool showDeletedPara,
                                       XbrlRule rule, Dictionary<string, ContentControl> allContentControls)
        {
            if (rule.RulerLinks != null && rule.RulerLinks.Count > 0)
            {
                foreach (var link in rule.RulerLinks)
                {
                    ContentControl cc1 = null;
                    ContentControl cc2 = null;
                    if (allContentControls.TryGetValue(link.FromCC, out cc1) &&
                        allContentControls.TryGetValue(link.ToCC, out cc2))
                    {
                        if (!SwitchOptionParaFunc.IsRuleLinkSuitable(cc1))
                        {
                            if (showDeletedPara)
                            {
                                WordHelper.ShowContentControl(cc2, true);
                            }
                            else
                            {
                                WordHelper.HideContentControl(cc2, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a null rule, and otherwise a list that may be empty or hold duplicates.
        /// For example, options with Visible 0 and 1 plus one group with Visible 0 give two ids:
        /// the first option's CC, then the group's CC.
        /// </summary>
        public static List<string> GetHiddenCCIds(XbrlRule rule)
        {
            if (rule == null)
            {
                return null;
            }

            var hiddenCCIds = new List<string>();
            if (rule.RulerOptions != null)
            {
                var OutOptionCCIds = rule.RulerOptions.Where(ro => ro.Visible == 0).Select(ro => ro.CC);
                hiddenCCIds.AddRange(OutOptionCCIds);
            }
            if (rule.RulerGroups != null)
            {
                var GroupCCIds = rule.RulerGroups.Where(ro => ro.Visible == 0).Select(ro => ro.CC);
                hiddenCCIds.AddRange(GroupCCIds);
            }
            return hiddenCCIds;
        }

    }
}
