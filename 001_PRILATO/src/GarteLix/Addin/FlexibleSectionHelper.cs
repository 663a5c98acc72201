/*
 * Adds and removes an optional ("suit") part of a Word section, which sits between a switcher
 * content control and the end of the section control. SwitchToSuit finds the switcher with
 * GetSwitcherCC and works out the range after it. If TryDetermineCurrentSuitStatus finds too few
 * content controls there, it inserts a building block looked up by a hashed form of the section's
 * mapping id. SwitchToNoSuit deletes that range instead, and GetCurrentStatus applies the same
 * count check to report the state. Both switch methods can write the new state into the switcher
 * through SetSwitcherValue.
 */
using System;
using System.Linq;
using System.Windows;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PRILATO.Common;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using static PRILATO.Common.Utils.Logger;
using PRILATO.Common.Utils;
using NetOffice.OfficeApi.Enums;
using System.Runtime.CompilerServices;
using System.IO;

namespace GarteLix.Addin
{
    /// <summary>
    /// A static-only helper: its methods share no fields and act only on the content controls and
    /// document passed to them.
    /// </summary>
    class FlexibleSectionHelper
    {
        /// <summary>
        /// 负责将显示变为公式
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SwitchToSuit(ContentControl sectionControl, out bool docChanged, bool updateSwitcher = true)
        {
            using (new ProxyCountLogger(nameof(SwitchToSuit), ProxyCountLogger.Option.WhenCountIncreased))
            {
                // The out value is set first so that it is assigned even on the early return or
                // when an exception is caught below.
                docChanged = false;
                try
                {
                    // With no switcher there is nothing to toggle, so the method returns with
                    // docChanged false and the switcher untouched.
                    ContentControl switcherCC = GetSwitcherCC(sectionControl);
                    if (switcherCC == null) return;

                    using (var sectionRange = sectionControl.Range)
                    {

                        Document doc = sectionRange.Document;
                        
                        Paragraph p_switcherLast = switcherCC.Range.Paragraphs[1];
                        Paragraph p_sectionLast = null;
                        int start = int.MaxValue;
                        int end;
                       
                        // A checkbox switcher may sit inside a rich-text control whose tag starts
                        // with "Switcher". In that case the optional part begins after the
                        // wrapper's last paragraph, not after the checkbox's own paragraph.
                        if (switcherCC.Type == WdContentControlType.wdContentControlCheckBox)
                        {
                            ContentControl childSwitcher = switcherCC.ParentContentControl;
                            if (childSwitcher != null)
                            {
                                if (childSwitcher.Type == WdContentControlType.wdContentControlRichText)
                                {
                                    string tag = childSwitcher.Tag;
                                    if (!string.IsNullOrEmpty(tag) && tag.StartsWith("Switcher", StringComparison.OrdinalIgnoreCase))
                                    {
                                        p_switcherLast = childSwitcher.Range.Paragraphs.Last;
                                        p_sectionLast = p_switcherLast.Next();
                                        if (p_sectionLast != null) start = p_sectionLast.Range.Start;
                                        // If the next paragraph starts exactly at the wrapper's
                                        // end, start moves one past it. For example, a wrapper
                                        // ending at 120 gives start 121, which keeps the wrapper's
                                        // boundary out of the range.
                                        if (start == childSwitcher.Range.End) start++;
                                    }
                                }
                            }
                        }

                        // This is the fallback when there is no wrapper, or the wrapper had no
                        // following paragraph. If the switcher's paragraph has no following
                        // paragraph either, start stays at int.MaxValue.
                        if (p_sectionLast == null)
                        {
                            p_sectionLast = p_switcherLast.Next();
                            if (p_sectionLast != null) start = p_sectionLast.Range.Start;
                        }
                        end = sectionControl.Range.End;
                        // This covers the case where nothing follows the switcher inside the
                        // section, including the int.MaxValue case. Both ends collapse to the
                        // section end, so the count check sees an empty range and the block is
                        // inserted.
                        if (start >= end)
                        {
                            // 如果缺失，则试图添加。原因是类似于银行的 财务-财务报表-合并资产负债表，下面的合并附注，子section是可选，但是 开关是必须的。
                            // 如果用户删除了开关控件，那么就需要添加空子section（感叹号里面为空即可）
                            Range emptyRange = doc.Range(sectionRange.End, sectionRange.End);
                            start = emptyRange.End;
                            end = sectionRange.End;
                        }
                        Range flexibleSectionRange = null;
                        if (start <= end)
                            flexibleSectionRange = doc.Range(start, end);
                        else
                            flexibleSectionRange= doc.Range(end, end);
                        
                        // A true result means enough content controls are already present, so no
                        // building block is inserted.
                        bool isFlexibleSectionCCsInDocPart = TryDetermineCurrentSuitStatus(flexibleSectionRange, sectionControl.Tag);
                        if (!isFlexibleSectionCCsInDocPart)
                        {
                            using (new TurnOffContentControlAddFobidden())
                            {
                                var building = GetBuildingBlockByMappingId(doc, sectionControl.Tag);
                                if(building != null)
                                {
                                    // The block goes into a collapsed range at the section
                                    // control's end, not into the range that was counted.
                                    flexibleSectionRange = doc.Range(sectionControl.Range.End, sectionControl.Range.End);
                                    building.Insert(flexibleSectionRange, true);
                                    docChanged = true;
                                }
                            }
                        }
                        // The switcher is set to true even when no building block was found or
                        // nothing was inserted.
                        if (updateSwitcher)
                            SetSwitcherValue(switcherCC, true);
                    }

                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed, so docChanged keeps whatever value it had
                    // when the failure happened.
                    LogHelper.LogErrMsg(ex);
                }

            }

        }

        /// <summary>
        /// 确定当前开关控件范围之后的section内容是否不少于section映射的临时文件项目个数。
        /// 如果不少于，则返回true；否则返回false
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryDetermineCurrentSuitStatus(Range flexibleRange, string sectionMappingId)
        {
            Document doc = flexibleRange.Document;
            if (doc.AttachedTemplate is Template templateObj)
            {
                // The cache key is built the same way as in GetBuildingBlockByMappingId. For
                // example, "suit.a.M/b.c" becomes "a.M/b.c", then "c" because it contains ".M/",
                // and then its MD5.
                string mid = sectionMappingId.Replace("suit.", "");
                if (mid.Contains(".M/"))
                {
                    mid = mid.Split('.').Last();
                }
                mid = mid.GetStrMD5();
                var hash = DocPartCCIdCache.GetCCIdsInDocPart(templateObj.FullName, mid);
                if (hash != null && hash.Count > 0)
                {
                    // The comparison uses >=, so extra controls beyond the cached count still
                    // count as the suit being present.
                    if (flexibleRange.ContentControls.Count >= hash.Count) return true;
                    else return false;
                }

            }
            // Without an attached template or a cached id set, any content control in the range
            // counts as present.
            if (flexibleRange.ContentControls.Any()) return true;
            else return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static BuildingBlock GetBuildingBlockByMappingId(Document wordDoc, string mappingId)
        {
            // This must match the key derivation in TryDetermineCurrentSuitStatus, so that the
            // cache entry and the building block refer to the same part.
            string mid = mappingId.Replace("suit.", "");
            if (mid.Contains(".M/"))
            {
                mid = mid.Split('.').Last();
            }
            mid = mid.GetStrMD5();
            ReportConfig config = DocumentInfo.Get(wordDoc).Config;
            // The template file is found in a "Template" folder next to the add-in DLL, under the
            // name given in the document's report config.
            string docPath = Path.Combine(DllPathHelper.GetDllLocation(), "Template", config.WordTemplateFileName);
            return WordHelper.GetBuildingBlock(wordDoc, mid, docPath);
        }



        /// <summary>
        /// 负责将公式变为显示
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SwitchToNoSuit(ContentControl sectionControl, out bool docChanged, bool updateSwitcher = true, ContentControl switcherControl = null)
        {
            using (new ProxyCountLogger(nameof(SwitchToNoSuit), ProxyCountLogger.Option.WhenCountIncreased))
            {
                docChanged = false;
                using (var sectionRange = sectionControl.Range)
                {
                    Document doc = sectionRange.Document;
                    try
                    {
                        if (switcherControl == null)
                            switcherControl = GetSwitcherCC(sectionControl);
                        if (switcherControl != null)
                        {
                            int start = 0;
                            var swRange = switcherControl.Range;
                            swRange.Expand(WdUnits.wdParagraph);
                            var _next = swRange.Next(WdUnits.wdParagraph);
                            // Starting one character before the next paragraph includes the
                            // switcher paragraph's closing mark, so the deletion runs from that
                            // mark to the section end.
                            start = _next.Start - 1;

                            var flexibleSectionRange = doc.Range(start, sectionRange.End);
                            // The range is widened before deleting so that a table which starts
                            // inside it but runs past its end is not cut partway.
                            AdjustRange(flexibleSectionRange, sectionControl);
                            WordHelper.DeleteRange(flexibleSectionRange);
                            // docChanged is set once the delete call returns, without checking
                            // whether the range held any content.
                            docChanged = true;
                            if (updateSwitcher)
                                SetSwitcherValue(switcherControl, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogErrMsg(ex);
                    }
                }
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AdjustRange(Range range, ContentControl sectionCC)
        {
            using (var tables = range.Tables)
            {
                if (tables.Any())
                {
                    foreach (Table t in tables)
                    {
                        // Only the first table, in enumeration order, that starts within the range
                        // and ends past it is used, because of the break below.
                        if (t.Range.Start >= range.Start && t.Range.End > range.End)
                        {
                            range.End = t.Range.End;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 找到 必须章节的公式控件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ContentControl GetSwitcherCC(ContentControl sectionControl)
        {
            using (new ProxyCountLogger(nameof(GetSwitcherCC), ProxyCountLogger.Option.WhenCountIncreased))
            {
                ContentControl cc = null;
                try
                {
                    using (var sectionRange = sectionControl.Range)
                    {

                        Document doc = sectionRange.Document;

                        Mapping mapping = DocumentInfo.Get(doc).Mapping;
                        if (mapping == null)
                            return null;
                        // The section's mapping must be a Section. The switcher is its first Item
                        // child whose LinkTo contains the section's id.
                        var sectionMapping = mapping.GetMappingById(sectionControl.Tag) as PRILATO.Common.XbrlMapping.Section;
                        if (sectionMapping == null) return null;

                        var switcherMapping = sectionMapping.Children.FirstOrDefault(m => (m is Item itm) && itm.LinkTo != null && itm.LinkTo.Contains(sectionMapping.Id));
                        if (switcherMapping == null) return null;

                        try
                        {
                            using (var ccs = sectionRange.ContentControls)
                            {
                                // The first content control inside the section whose tag equals
                                // the switcher mapping id is returned.
                                foreach (ContentControl _cc in ccs)
                                {
                                    if (_cc.Tag == switcherMapping.Id)
                                    {
                                        cc = _cc;
                                        cc.ResetParentObject(sectionControl);
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while enumerating is logged, and cc keeps whatever it held
                            // by then, which may be null. The outer catch returns null without
                            // logging.
                            LogHelper.LogErrMsg(ex);
                        }
                        return cc;
                    }
                }
                catch
                {
                    return null;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetSwitcherValue(ContentControl switcher, bool value)
        {
            // The state is written as bool.ToString(), that is "True" or "False".
            WordHelper.SetContentControlValue(switcher, value.ToString());
        }

        /// <summary>
        /// 获取公式tag，从而确定当前section段落为 显示 还是 公式
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetCurrentStatus(ContentControl sectionControl)
        {
            ContentControl cc = GetSwitcherCC(sectionControl);
            if (cc == null) return false;

            Document doc = sectionControl.Range.Document;

            int start = 0;
            // A checkbox's part starts at the end of its first paragraph, and any other switcher's
            // part starts one past its end. Unlike SwitchToSuit, a "Switcher" rich-text wrapper is
            // not taken into account here.
            if (cc.Type == WdContentControlType.wdContentControlCheckBox)
                start = cc.Range.Paragraphs[1].Range.End;
            else
                start = cc.Range.End + 1;

            int end = sectionControl.Range.End;
            // The end is clamped to start so that the range is empty instead of reversed when
            // nothing follows the switcher.
            if(end < start)
                end = start;
            var flexibleSectionRange = doc.Range(start, end);
            // True means the optional part is judged present, by the same count rule SwitchToSuit
            // uses before inserting.
            return TryDetermineCurrentSuitStatus(flexibleSectionRange, sectionControl.Tag);
        }
    }
}
