/*
 * Keeps a per-document flag that says whether content controls marked hidden by the document's
 * XBRL rule are currently shown, and applies that flag to the document. Update records the flag in
 * a static dictionary keyed by Document proxy, then, under the same lock, shows or hides the
 * matching controls from the rule's option, group and link entries. IsShowingDeletedPara reads the
 * flag and registers an unseen document as not showing. Lookups scan the dictionary and compare
 * keys with == inside try blocks rather than relying on hashing.
 */
using PRILATO.Common.WordAddin;
using IxlaLix.Common;
using IxlaLix.Common.Log;
using IxlaLix.Common.Utils;
using IxlaLix.Common.Word.ContentControl;
using IxlaLix.Common.Xbrl;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// 显示文档中被隐藏的段落功能
    /// </summary>
    class ShowDeletedParaFunc
    {
        /// <summary>
        /// Guards showDeletedParaDic; because Update holds it across both recording and applying
        /// the flag, a reader waits until the document has actually been changed.
        /// </summary>
        private static readonly object syncObj; //用于对共享资源访问的同步以保证线程安全
        /// <summary>
        /// Both static fields are created here, before any member can use them.
        /// </summary>
        static ShowDeletedParaFunc()
        {
            syncObj = new object();
            showDeletedParaDic = new Dictionary<Document, bool>();
        }

        /// <summary>
        /// 读取文档的文档级别的属性值，指示是否在显示隐藏段落
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns>true 如果显示了隐藏段落, false 如果没有或没有结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsShowingDeletedPara(Document wordDoc)
        {
            lock (syncObj)
            {
                ///这里考虑VSTO跟NetOffice返回的相同COM对象，使用==不能判断其相等的问题
                foreach (var kv in showDeletedParaDic)
                {
                    // A comparison that throws is swallowed, so one unusable key does not stop the
                    // scan and the loop moves on to the next entry.
                    try
                    {
                        if (kv.Key == wordDoc)
                            return kv.Value;
                    }
                    catch
                    {

                    }
                }
                // No matching key: the proxy from WordHelper.DuplicateDocProxy is stored with
                // false, so a new document counts as not showing and later lookups find this
                // entry.
                var wordDocCopy = WordHelper.DuplicateDocProxy(wordDoc);
                showDeletedParaDic.Add(wordDocCopy, false);
                return false;
            }
        }

        /// <summary>
        /// 此功能是否能用
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsEnabled(Document wordDoc)
        {
            // Enabled when the rule has at least one option, link or group entry; for example zero
            // options, one link and zero groups gives true.
            var xbrlRule = new XbrlRule(wordDoc);
            if (xbrlRule != null &&
                (xbrlRule.RulerOptions.Count > 0 || xbrlRule.RulerLinks.Count > 0 || xbrlRule.RulerGroups.Count > 0))
                return true;
            return false;
        }

        /// <summary>
        /// 更新是否隐藏段落
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="showDeletedPara"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(Document wordDoc, bool showDeletedPara)
        {
            lock (syncObj)
            {
                // The dictionary is updated before the document, so the flag stays recorded even
                // when UpdateDoc fails and only logs the error.
                UpdateDic(wordDoc, showDeletedPara);
                UpdateDoc(wordDoc, showDeletedPara);
            }
        }

        /// <summary>
        /// Same linear, exception-tolerant search as IsShowingDeletedPara; a found entry is
        /// overwritten, otherwise a new entry with the given value is added.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void UpdateDic(Document wordDoc, bool showDeletedPara)
        {
            bool found = false;
            foreach (var kv in showDeletedParaDic)
            {
                try
                {
                    if (kv.Key == wordDoc)
                    {
                        // The loop breaks right after this assignment, so enumeration does not
                        // continue over a dictionary that has just been changed.
                        showDeletedParaDic[kv.Key] = showDeletedPara;
                        found = true;
                        break;
                    }
                }
                catch
                {

                }
            }
            if (!found)
            {
                var wordDocCopy = WordHelper.DuplicateDocProxy(wordDoc);
                showDeletedParaDic.Add(wordDocCopy, showDeletedPara);
            }
        }

        /// <summary>
        /// Screen updating is turned off while controls change and is restored in finally even on
        /// error; exceptions are logged, not rethrown, so Update returns normally, and the using
        /// block disposes the Application proxy.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void UpdateDoc(Document wordDoc, bool showDeletedPara)
        {
            using (var wordApp = wordDoc.Application)
            {
                try
                {
                    wordApp.ScreenUpdating = false;
                    ///这里是对存在的结果进行更新

                    var rule = new XbrlRule(wordDoc);
                    // Maps the string IDs used by the rule to content controls; it is built once
                    // and shared by both passes below.
                    var allContentControls = WordHelper.GetAllContentControlsDic(wordDoc);

                    // Both passes apply the same direction: show when showDeletedPara is true,
                    // otherwise hide.
                    UpdateOptionPara(wordDoc, showDeletedPara, rule, allContentControls);
                    UpdateLink(wordDoc, showDeletedPara, rule, allContentControls);
                }
                catch (Exception ex)
                {
                    PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(ex, ExceptionHelper.GetFaultString((int)定义错误代码.隐藏段落功能), new object[0]);
                }
                finally
                {
                    wordApp.ScreenUpdating = true;
                }
            }
        }

        /// <summary>
        /// 更新选项段落的隐藏状态
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="showDeletedPara"></param>
        /// <param name="rule"></param>
        /// <param name="allContentControls"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void UpdateOptionPara(Document wordDoc, bool showDeletedPara, XbrlRule rule, Dictionary<string,NetOffice.WordApi.ContentControl> allContentControls)
        {
            var context = DocumentContext.GetContext(wordDoc);
            //忽略选项得到的隐藏的内容控件列表
            List<string> hiddenCCIds = GetHiddenCCIds(rule);

            // The list is null only for a null rule; an empty list means there is nothing to
            // change.
            if (hiddenCCIds != null && hiddenCCIds.Count > 0)
            {
                if (showDeletedPara)
                {
                    foreach (var cc in hiddenCCIds)
                    {
                        NetOffice.WordApi.ContentControl con = null;
                        // IDs that have no matching control in the document are skipped silently.
                        if (allContentControls.TryGetValue(cc, out con))
                            WordHelper0.ShowContentControl(con, true);
                    }
                }
                else
                {
                    foreach (var cc in hiddenCCIds)
                    {
                        NetOffice.WordApi.ContentControl con = null;
                        if (allContentControls.TryGetValue(cc, out con))
                            WordHelper0.HideContentControl(con, true);
                    }
                }
            }
        }

        /// <summary>
        /// 更新关联段落的隐藏状态
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="showDeletedPara"></param>
        /// <param name="rule"></param>
        /// <param name="allContentControls"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void UpdateLink(Document wordDoc, bool showDeletedPara, XbrlRule rule, Dictionary<string, NetOffice.WordApi.ContentControl> allContentControls)
        {
            // A link is acted on only when both its source and target controls exist and
            // IsRuleLinkSuitable returns false for the source; links whose source passes that
            // check are left as they are.
            if (rule.RulerLinks != null && rule.RulerLinks.Count > 0)
            {
                foreach (var link in rule.RulerLinks)
                {
                    NetOffice.WordApi.ContentControl fromCC, toCC;
                    if (allContentControls.TryGetValue(link.FromCC, out fromCC) && allContentControls.TryGetValue(link.ToCC, out toCC))
                    {
                        //目标控件被关联的源控件控制，根据隐藏方式。
                        if (!SwitchOptionParaFunc.IsRuleLinkSuitable(fromCC)) //源控件为要被忽略的
                        {
                            if (showDeletedPara)
                            {
                                WordHelper0.ShowContentControl(toCC, true);
                            }
                            else
                            {
                                WordHelper0.HideContentControl(toCC, true);
                            }
                        }
                    }
                }
            }
        }
        #region 忽略选项功能


        /// <summary>
        /// 获取规则中不可见的内容控件的ID列表
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> GetHiddenCCIds(XbrlRule rule)
        {
            // Returns null for a null rule; otherwise it collects the CC of each option entry with
            // Visible 0, then each group entry with Visible 0. Duplicates are kept, so an option
            // and a group both naming "a" yield ["a","a"], and that control is handled twice.
            if (rule == null)
                return null;
            List<string> cclist = new List<string>();
            if (rule.RulerOptions != null)
            {
                //处理忽略选项
                var ccs = rule.RulerOptions.Where(ro => ro.Visible == 0).Select(ro => ro.CC);
                cclist.AddRange(ccs);
            }

            if (rule.RulerGroups != null)
            {
                //处理分组
                var ccs = rule.RulerGroups.Where(ro => ro.Visible == 0).Select(ro => ro.CC);
                cclist.AddRange(ccs);
            }

            return cclist;
        }

        #endregion

        /// <summary>
        /// Keys are Document proxies paired with the show flag; no member here ever removes an
        /// entry.
        /// </summary>
        static Dictionary<Document, bool> showDeletedParaDic;
    }
}
