/*
 * Switches optional paragraphs, group paragraphs and paragraphs tied by link rules in a Word
 * report between a suitable and a not-suitable state, and keeps the content controls and the
 * XbrlRule stored in the document in step. Each change reads a fresh XbrlRule from the document,
 * edits the RulerOption, RulerGroup or RulerLink keyed by the control's ID, and writes it back
 * with SaveToWord. The visibility methods also strike through and highlight the range, hide the
 * control unless deleted paragraphs are being shown, and record mapped child controls as RulerUnit
 * entries. UpdateLinkPara reads a checkbox, dropdown or combo box through IsRuleLinkSuitable and
 * applies the result to the linked target, rebuilding a missing target from a template building
 * block and following links in the inserted content recursively. Control locks are lifted before
 * formatting and put back afterwards.
 */
using IxlaLix.ReportSystem.Common;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// 同质化操作说明，与ContentControl操作有共同之处
    /// </summary>
    public class SwitchOptionParaFunc
    {
        /// <summary>
        /// 设置可选段同质化、非同质化
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetOptionParaSuitability(ContentControl contentControl, bool suitable)
        {
        }

        /// <summary>
        /// 设置可选段为同质化
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetOptionParaSuitable(ContentControl contentControl)
        {
            // Visits every content control inside this paragraph's range, but only clears those
            // whose own range holds no further controls, so container controls stay and only the
            // innermost fields lose their content.
            using (Range rg = contentControl.Range)
            {
                //删除可选段下非可选段的内容
                foreach (ContentControl nsSubCC in rg.ContentControls)
                {
                    //仅非可选段
                    if (nsSubCC.Range.ContentControls.Any() == false)
                    {
                        // Dropdown lists take no free text, so they are reset through their list
                        // entries instead of by emptying the range.
                        if (nsSubCC.Type == WdContentControlType.wdContentControlDropdownList)
                        {
                            try
                            {
                                // Removes the blank entry that SetOptionParaNotSuitable adds to
                                // mark the not-suitable state; when no blank entry exists this
                                // step does nothing.
                                ContentControlListEntry delEntry = nsSubCC.DropdownListEntries.FirstOrDefault(e => e.Text == "");
                                if (delEntry != null)
                                {
                                    delEntry.Delete();
                                }
                                // A temporary entry carrying the placeholder text is added,
                                // selected and deleted again; if any of these calls fails the
                                // error is swallowed and the loop moves on to the next control.
                                ContentControlListEntry newEntry = nsSubCC.DropdownListEntries.Add(nsSubCC.PlaceholderText.Value);
                                newEntry.Select();
                                newEntry.Delete();
                            }
                            catch { }
                        }
                        else
                        {
                            // Other leaf controls are emptied; a failure on one control is ignored
                            // so the remaining controls are still processed.
                            try
                            {
                                nsSubCC.Range.Text = "";
                            }
                            catch { }
                        }
                    }
                }

                // The rule is read from the document, changed and saved back, so the stored rule
                // is the only state carried from one call to the next.
                Document doc = contentControl.Range.Document;
                XbrlRule rule = new XbrlRule(doc);
                // Finds the option record whose CC matches this control's ID; Visible 1 marks it
                // suitable, while SetOptionParaNotSuitable writes 0 to the same record.
                RulerOption ro = rule.RulerOptions.FirstOrDefault(r => r.CC == contentControl.ID);
                ro.Visible = 1;

                rule.SaveToWord(doc);
            }
        }

        /// <summary>
        /// 设置可选段为非同质化
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetOptionParaNotSuitable(ContentControl contentControl)
        {
            // Mirrors SetOptionParaSuitable over the same leaf controls, except that dropdowns get
            // a blank entry selected instead of removed.
            using (Range rg = contentControl.Range)
            {
                foreach (ContentControl sSubCC in rg.ContentControls)
                {
                    //仅同质化项
                    if (sSubCC.Range.ContentControls.Any() == false)
                    {
                        if (sSubCC.Type == WdContentControlType.wdContentControlDropdownList)
                        {
                            try
                            {
                                // An existing blank entry is reused, so repeated calls do not pile
                                // up blank entries; one is added only when none is present.
                                ContentControlListEntry falseEntry = sSubCC.DropdownListEntries.FirstOrDefault(e => e.Text == "");
                                if (falseEntry == null)
                                {
                                    falseEntry = sSubCC.DropdownListEntries.Add("");
                                }
                                // Selecting the blank entry makes it the dropdown's current value;
                                // errors are swallowed per control.
                                falseEntry.Select();
                            }
                            catch { }
                        }
                        else
                        {
                            try
                            {
                                // Non-dropdown leaf controls are emptied, ignoring failures.
                                sSubCC.Range.Text = "";
                            }
                            catch { }
                        }
                    }
                }

                Document doc = contentControl.Range.Document;
                XbrlRule rule = new XbrlRule(doc);
                RulerOption ro = rule.RulerOptions.FirstOrDefault(r => r.CC == contentControl.ID);
                // Visible 0 on the same option record marks it not suitable before the rule is
                // saved.
                ro.Visible = 0;

                rule.SaveToWord(doc);
            }
        }

        /// <summary>
        /// 设置分组段为同质化
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetGroupParaSuitable(ContentControl contentControl)
        {
            // Group paragraphs get no dropdown handling: every leaf control, whatever its type,
            // has its range text emptied.
            using (Range rg = contentControl.Range)
            {
                //删除可选段下非可选段的内容
                foreach (ContentControl nsSubCC in rg.ContentControls)
                {
                    //仅非可选段
                    if (nsSubCC.Range.ContentControls.Any() == false)
                    {
                        try
                        {
                            nsSubCC.Range.Text = "";
                        }
                        catch { }
                    }
                }

                Document doc = contentControl.Range.Document;
                XbrlRule rule = new XbrlRule(doc);
                RulerGroup rg2 = rule.RulerGroups.FirstOrDefault(r => r.CC == contentControl.ID);
                // Sets Visible 1 on the RulerGroup record whose CC is this control's ID, then
                // saves the rule.
                rg2.Visible = 1;

                rule.SaveToWord(doc);
            }
        }

        /// <summary>
        /// 设置分组段为非同质化
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetGroupParaNotSuitable(ContentControl contentControl)
        {
            using (Range rg = contentControl.Range)
            {
                // Same clearing as SetGroupParaSuitable; only the Visible value written below
                // differs.
                foreach (ContentControl sSubCC in rg.ContentControls)
                {
                    //仅同质化项
                    if (sSubCC.Range.ContentControls.Any() == false)
                    {
                        try
                        {
                            sSubCC.Range.Text = "";
                        }
                        catch { }
                    }
                }
                Document doc = contentControl.Range.Document;
                XbrlRule rule = new XbrlRule(doc);
                RulerGroup rg2 = rule.RulerGroups.FirstOrDefault(r => r.CC == contentControl.ID);
                // Visible 0 marks the group record not suitable.
                rg2.Visible = 0;

                rule.SaveToWord(doc);
            }
        }

        /// <summary>
        /// 设置可选段可见性
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetOptionParaVisibility(ContentControl contentControl, bool visible)
        {
            // The show-deleted state is read first because it decides below whether a hidden
            // paragraph is actually hidden or only marked.
            Document doc = contentControl.Range.Document;
            bool isShowDel = ShowDeletedParaFunc.IsShowingDeletedPara(doc);
            XbrlRule rule = new XbrlRule(doc);
            RulerOption rg2 = rule.RulerOptions.FirstOrDefault(r => r.CC == contentControl.ID);
            // Locks on the control are lifted and their earlier settings kept in ccLockInfo, so
            // the formatting and hiding below can proceed; RestoreContentControlLock puts them
            // back at the end.
            Dictionary<string, ContentControlLockInfo> ccLockInfo = WordHelper.UnlockContentControl(contentControl);
            if (visible)
            {
                rg2.Visible = 1;
                using (Range range = contentControl.Range)
                {
                    // Showing undoes the not-visible marking: strikethrough goes off, and the
                    // highlight is set to white and then cleared.
                    range.Font.StrikeThrough = 0;
                    range.HighlightColorIndex = WdColorIndex.wdWhite;
                    range.HighlightColorIndex = WdColorIndex.wdNoHighlight;
                }
                WordHelper.ShowContentControl(contentControl, true);
            }
            else
            {
                rg2.Visible = 0;
                using (Range range = contentControl.Range)
                {
                    // A hidden paragraph is struck through and highlighted yellow, so it stays
                    // recognisable as deleted while the deleted-paragraph view is on.
                    range.Font.StrikeThrough = 1;
                    range.HighlightColorIndex = WdColorIndex.wdYellow;
                }
                // The control is hidden only when that view is off.
                if (isShowDel == false)
                {
                    WordHelper.HideContentControl(contentControl, true);
                }
            }
            //添加对应的RulerUnit项
            RecordOptionParaSubCCs(contentControl.Range, rule, rg2, visible);
            // The units were added to rg2, which belongs to this rule, so RecordOptionParaSubCCs
            // must run before SaveToWord for them to be stored.
            rule.SaveToWord(doc);
            // Locks are restored last, after all formatting and rule changes.
            WordHelper.RestoreContentControlLock(contentControl, ccLockInfo);
        }

        /// <summary>
        /// Keeps rulerOption.Units in step with visibility for each child control that has an XBRL
        /// mapping: hiding adds one RulerUnit per mapped child, showing removes it. For example,
        /// hiding a paragraph with mapped children A and B and an unmapped child C leaves units A
        /// and B; showing it again removes both. Only the passed object changes; the caller saves
        /// the rule.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RecordOptionParaSubCCs(Range range, XbrlRule rule, RulerOption rulerOption, bool visible)
        {
            // The Document proxy taken from the range is disposed when the loop ends.
            using (Document doc = range.Document)
            {
                // The mapping is read from the document and decides which children take part.
                XbrlMapping mapping = new XbrlMapping(doc);

                using (ContentControls subccs = range.ContentControls)
                {
                    foreach (ContentControl cc in subccs)
                    {
                        //仅记录需要在规则中的子ContentControl
                        if (mapping.FindMappingByCC(cc.ID) == null)
                        {
                            // Children with no mapping are never added to or removed from the
                            // units.
                            continue;
                        }
                        else if (!visible)
                        {
                            //隐藏该ContentControl
                            //已存在则忽略
                            if (rulerOption.Units.FindAll(u => u.CC == cc.ID).Count == 0)
                            {
                                // A unit is added only when none with this ID exists, so hiding
                                // twice still leaves one entry per child.
                                rulerOption.Units.Add(new RulerUnit(cc.ID));
                            }
                            continue;
                        }
                        else
                        {
                            // Removal happens only when exactly one unit matches; a single unit
                            // with the ID is removed, while two or more matching units are all
                            // left in place.
                            if (rulerOption.Units.FindAll(u => u.CC == cc.ID).Count == 1)
                            {
                                rulerOption.Units.RemoveAll(u => u.CC == cc.ID);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 设置分组段可见性
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetGroupParaVisibility(ContentControl contentControl, bool visible)
        {
            // Same sequence as SetOptionParaVisibility but on the RulerGroup record; when shown,
            // the highlight is cleared directly without the white step.
            Document doc = contentControl.Range.Document;
            bool isShowDel = ShowDeletedParaFunc.IsShowingDeletedPara(doc);
            XbrlRule rule = new XbrlRule(doc);
            RulerGroup rg2 = rule.RulerGroups.FirstOrDefault(r => r.CC == contentControl.ID);
            Dictionary<string, ContentControlLockInfo> ccLockInfo = WordHelper.UnlockContentControl(contentControl);
            if (visible)
            {
                rg2.Visible = 1;
                using (Range range = contentControl.Range)
                {
                    range.Font.StrikeThrough = 0;
                    range.HighlightColorIndex = WdColorIndex.wdNoHighlight;
                }
                WordHelper.ShowContentControl(contentControl, true);
            }
            else
            {
                rg2.Visible = 0;
                using (Range range = contentControl.Range)
                {
                    range.Font.StrikeThrough = 1;
                    range.HighlightColorIndex = WdColorIndex.wdYellow;
                }
                if (isShowDel == false)
                {
                    WordHelper.HideContentControl(contentControl, true);
                }
            }
            //添加对应的RulerUnit项
            RecordGroupParaSubCCs(contentControl.Range, rule, rg2, visible);
            rule.SaveToWord(doc);
            WordHelper.RestoreContentControlLock(contentControl, ccLockInfo);
        }

        /// <summary>
        /// Same unit bookkeeping as RecordOptionParaSubCCs, applied to rulerGroup.Units: a mapped
        /// child gains a unit on hiding, if it has none yet, and loses it on showing, when exactly
        /// one exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RecordGroupParaSubCCs(Range range, XbrlRule rule, RulerGroup rulerGroup, bool visible)
        {
            using (Document doc = range.Document)
            {
                XbrlMapping mapping = new XbrlMapping(doc);

                using (ContentControls subccs = range.ContentControls)
                {
                    foreach (ContentControl cc in subccs)
                    {
                        //仅记录需要在规则中的子ContentControl
                        if (mapping.FindMappingByCC(cc.ID) == null)
                        {
                            continue;
                        }
                        else if (!visible)
                        {
                            //隐藏该ContentControl
                            //已存在则忽略
                            if (rulerGroup.Units.FindAll(u => u.CC == cc.ID).Count == 0)
                            {
                                // Adds the unit only when no unit with this ID is present.
                                rulerGroup.Units.Add(new RulerUnit(cc.ID));
                            }
                            continue;
                        }
                        else
                        {
                            if (rulerGroup.Units.FindAll(u => u.CC == cc.ID).Count == 1)
                            {
                                // Removes the unit only when exactly one matches.
                                rulerGroup.Units.RemoveAll(u => u.CC == cc.ID);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 根据来源ContentControl数据，更新目标ContentControl
        /// fromCC在此方法内理论上不应发生变化
        /// rule：只有在添加组合时使用，以解决规则未保存而Word已添加目标的问题
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateLinkPara(ContentControl fromCC, bool promptWhenDel = false, bool mergeMappingAndUpdateCCRelMapping = true, XbrlRule ruleFromTemplate = null)
        {
            // Only checkbox, dropdown and combo box controls can drive a link; any other type
            // returns at once with nothing changed.
            if (fromCC.Type != WdContentControlType.wdContentControlCheckBox
                && fromCC.Type != WdContentControlType.wdContentControlDropdownList
                && fromCC.Type != WdContentControlType.wdContentControlComboBox)
            {
                return;
            }

            try
            {
                // All the work runs inside a WordAppLockScreen scope, which is left even when an
                // exception escapes to the catch below.
                using (new WordAppLockScreen())
                {
                    using (Document doc = fromCC.Range.Document)
                    {
                        XbrlMapping mapping = new XbrlMapping(doc);
                        Application app = doc.Application;
                        XbrlRule rule = new XbrlRule(doc);

                        // Only the first link whose FromCC is this control's ID is followed; when
                        // there is none the method does nothing.
                        RulerLink link = rule.RulerLinks.FirstOrDefault(l => l.FromCC == fromCC.ID);
                        if (link != null)
                        {
                            // Every content control in the document, keyed by ID, used to decide
                            // whether the link target is present; controls inserted further down
                            // are added to it.
                            Dictionary<string, ContentControl> allContentControls = WordHelper.GetAllContentControlsDic(doc);
                            ContentControl toCC;
                            if (allContentControls.TryGetValue(link.ToCC, out toCC))
                            {
                                bool ruleSuitable = IsRuleLinkSuitable(fromCC);
                                if (ruleSuitable == false)
                                {
                                    // Confirmation is asked only when the source is not suitable,
                                    // promptWhenDel is set, and the target holds at least one
                                    // control showing real content instead of its placeholder.
                                    if (promptWhenDel == true)
                                    {
                                        using (Range rg = toCC.Range)
                                        {
                                            if (rg.ContentControls.Any(cc => cc.ShowingPlaceholderText == false))
                                            {
                                                System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show("在应用组合中，对规则的修改会导致组合项内容被删除，是否继续？",
                                                    "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);
                                                // Any answer but Yes returns before the target is
                                                // touched.
                                                if (result != System.Windows.MessageBoxResult.Yes)
                                                {
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                                SetLinkToCCSuitable(toCC, ruleSuitable);
                            }
                            else
                            {
                                // Target absent: only a suitable source causes it to be rebuilt; a
                                // not-suitable source with a missing target leaves the document as
                                // it is.
                                if (IsRuleLinkSuitable(fromCC) == true)
                                {
                                    //复制添加内容
                                    DocumentContext dc = DocumentContext.GetContext(doc);
                                    // Looks for a loaded template whose full name contains the
                                    // configured template file name; if none matches, that file in
                                    // the program's extensions folder is attached to the document
                                    // and used.
                                    Template tl = app.Templates.FirstOrDefault(t => t.FullName.Contains(dc.ReportConfig.WordTemplateFileName));
                                    if (tl == null)
                                    {
                                        doc.AttachedTemplate = System.IO.Path.Combine(
                                            ApplicationHelper.GetProgramLocation(),
                                            ReportDBCommon.FOLDER_NAME_EXTENSIONS,
                                            dc.ReportConfig.WordTemplateFileName);
                                        tl = doc.AttachedTemplate as Template;
                                    }
                                    // Without a template nothing can be inserted, so the user is
                                    // told and the method stops.
                                    if (tl == null)
                                    {
                                        System.Windows.Forms.MessageBox.Show("无法访问组合项中定义的可被添加内容");
                                        return;
                                    }

                                    // The insertion point is the bookmark named "_" followed by
                                    // the target ID, and the bookmark is deleted once its range is
                                    // taken; if either step fails the error is swallowed and
                                    // rgToIns may stay null.
                                    Range rgToIns = null;
                                    try
                                    {
                                        rgToIns = doc.Bookmarks["_" + link.ToCC].Range;
                                        doc.Bookmarks["_" + link.ToCC].Delete();
                                    }
                                    catch { }

                                    BuildingBlock bb = null;
                                    try
                                    {
                                        // The building block is looked up under the target ID
                                        // itself; a failed lookup leaves bb null.
                                        bb = tl.BuildingBlockEntries[link.ToCC];
                                    }
                                    catch { }
                                    // Insertion needs both the range and the building block; with
                                    // a range but no building block nothing is inserted and no
                                    // message appears.
                                    if (bb != null && rgToIns != null)
                                    {
                                        bool isConRel = ContentControlRelationFunc.IsContentControlRelation(doc);
                                        using (new ProcessTimer(LogHelperLocator.LogHelper, "添加组合项内容并刷新规则等信息", 0))
                                        {
                                            // The building block is inserted as rich text at the
                                            // bookmark range, and each content control inside the
                                            // inserted range is then processed.
                                            foreach (ContentControl cc in bb.Insert(rgToIns, true).ContentControls)
                                            {
                                                // Registering the new control here lets the
                                                // stale-link test below count it as present.
                                                allContentControls[cc.ID] = cc;

                                                // A link starting at the new control may already be
                                                // in the document rule; if not, the template rule,
                                                // when one was passed in, is searched.
                                                RulerLink subLink = rule.RulerLinks.FirstOrDefault(l => l.FromCC == cc.ID);
                                                if (subLink == null && ruleFromTemplate != null)
                                                {   //20140909 更新添加unit，获取 subLink方式有修改
                                                    subLink = ruleFromTemplate.RulerLinks.FirstOrDefault(l => l.FromCC == cc.ID);
                                                    //修改规则的subLink中的FromCC与当前一致
                                                    if (subLink != null)
                                                    {
                                                        // A document link to the same ToCC whose FromCC
                                                        // matches no control in the document is re-pointed
                                                        // to the new control, so a link from a vanished
                                                        // "old" control to "T" becomes one from the new
                                                        // control to "T"; the template link is added as it
                                                        // stands only when no such link exists.
                                                        RulerLink addLink = rule.RulerLinks.FirstOrDefault(l =>
                                                            l.ToCC == subLink.ToCC && allContentControls.ContainsKey(l.FromCC) == false);
                                                        if (addLink != null)
                                                        {
                                                            addLink.FromCC = cc.ID;
                                                        }
                                                        else
                                                        {
                                                            rule.RulerLinks.Add(subLink);
                                                        }
                                                        // Saved at once because the recursive call below
                                                        // builds its own XbrlRule from the document and must
                                                        // find this link there.
                                                        rule.SaveToWord(doc);
                                                    }
                                                }
                                                if (subLink != null)
                                                {
                                                    // A control that starts a link is set to its
                                                    // suitable value and its own link is followed
                                                    // recursively; passing false means mapping merge and
                                                    // relation update run only once, in the outermost
                                                    // call.
                                                    SetLinkFromCCSuitable(cc, true);
                                                    UpdateLinkPara(cc, promptWhenDel, false, ruleFromTemplate);
                                                }
                                            }
                                        }

                                        // Runs after all inserted controls and nested links have
                                        // been handled, and only when the caller asked for it.
                                        if (mergeMappingAndUpdateCCRelMapping)
                                        {
                                            XbrlUtils.MergeMissingMappingFromTemplate(doc);
                                            if (isConRel)
                                            {
                                                ContentControlRelationFunc.UpdateCCMapping(doc);
                                            }
                                        }

                                        //删除反删除视图中信息
                                        DeteleViewInfo dvInfo = DeteleViewInfo.GetCommentInfo(doc);
                                        if (dvInfo == null)
                                        {
                                            dvInfo = new DeteleViewInfo();
                                        }
                                        DeteleViewInfo.DeteleView dv = dvInfo.DeteleViews.FirstOrDefault(r => r.Id == link.ToCC);
                                        dvInfo.DeteleViews.Remove(dv);
                                        DeteleViewInfo.SaveToDoc(doc, dvInfo);
                                        DelesFunc.UpdateView(doc);
                                    }
                                    else if (rgToIns == null)
                                    {
                                        // A missing bookmark means there is nowhere to insert, so
                                        // the user is told and the method stops.
                                        System.Windows.Forms.MessageBox.Show("无法访问组合项中定义的可被添加内容");
                                        return;
                                    }
                                }
                                //违反逻辑暂不处理
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Any exception from the update is logged and not rethrown; changes made before
                // the failure remain in the document.
                LogHelperLocator.LogHelper.LogErrMsg(exp, "根据组合规则链接修改组合项失败！");
            }
        }

        /// <summary>
        /// Applies a given state to both ends of a link without reading either control: the target
        /// is formatted by SetLinkToCCSuitable and the source set by SetLinkFromCCSuitable. An end
        /// missing from the document is skipped, since TryGetValue leaves its variable null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateLinkPara(RulerLink rulerLink, Document wordDoc, bool suitable)
        {
            Dictionary<string, ContentControl> allContentControls = WordHelper.GetAllContentControlsDic(wordDoc);
            ContentControl fromCC;
            allContentControls.TryGetValue(rulerLink.FromCC, out fromCC);
            ContentControl toCC;
            allContentControls.TryGetValue(rulerLink.ToCC, out toCC);

            if (toCC != null)
            {
                SetLinkToCCSuitable(toCC, suitable);
            }
            if (fromCC != null)
            {
                SetLinkFromCCSuitable(fromCC, suitable);
            }
        }

        /// <summary>
        /// Suitable clears strikethrough and highlight and shows the target; not suitable strikes
        /// it through, highlights it yellow and hides it unless deleted paragraphs are being shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLinkToCCSuitable(ContentControl toCC, bool suitable)
        {
            using (Range toCCRg = toCC.Range)
            {
                Dictionary<string, ContentControlLockInfo> toCCLockInfo = WordHelper.UnlockContentControl(toCC);
                bool isShowDel = ShowDeletedParaFunc.IsShowingDeletedPara(toCCRg.Document);
                if (suitable)
                {
                    toCCRg.Font.StrikeThrough = 0;
                    // When the control shows its placeholder, the highlight is cleared while the
                    // range briefly holds the text "temp", and the range is emptied again
                    // afterwards.
                    if (toCC.ShowingPlaceholderText == true)
                    {
                        toCCRg.Text = "temp";
                        toCCRg.HighlightColorIndex = WdColorIndex.wdNoHighlight;
                        toCCRg.Text = "";
                    }
                    else
                    {
                        toCCRg.HighlightColorIndex = WdColorIndex.wdNoHighlight;
                    }
                    WordHelper.ShowContentControl(toCC, true);
                }
                else
                {
                    toCCRg.Font.StrikeThrough = 1;
                    toCCRg.HighlightColorIndex = WdColorIndex.wdYellow;
                    if (isShowDel == false)
                    {
                        //隐藏的删除视图隐藏
                        WordHelper.HideContentControl(toCC, true);
                    }
                }
                // Hiding deletes the control, so its locks are restored only while it stays.
                if (suitable || isShowDel)
                {
                    WordHelper.RestoreContentControlLock(toCC, toCCLockInfo);
                }
            }
        }

        /// <summary>
        /// Sets a source control to the value that IsRuleLinkSuitable reads back as suitable or not
        /// suitable; control types other than combo box, dropdown and checkbox are left untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLinkFromCCSuitable(ContentControl fromCC, bool suitable)
        {
            if (fromCC.Type == WdContentControlType.wdContentControlComboBox)
            {
                // More than one entry is required so that index 2 exists under Word's one-based
                // entry numbering; with zero or one entry nothing is selected. Index 1 is the
                // entry whose text IsRuleLinkSuitable treats as suitable.
                if (fromCC.DropdownListEntries.Count > 1)
                {
                    if (suitable)
                    {
                        //同质化
                        fromCC.DropdownListEntries[1].Select();
                    }
                    else
                    {
                        // The entry at index 2 stands for not suitable.
                        fromCC.DropdownListEntries[2].Select();
                    }
                }
            }
            else if (fromCC.Type == WdContentControlType.wdContentControlDropdownList)
            {
                // Dropdown lists follow the same rule as combo boxes: index 1 for suitable, index
                // 2 otherwise, and only when more than one entry exists.
                if (fromCC.DropdownListEntries.Count > 1)
                {
                    if (suitable)
                    {
                        //同质化
                        fromCC.DropdownListEntries[1].Select();
                    }
                    else
                    {
                        fromCC.DropdownListEntries[2].Select();
                    }
                }
            }
            else if (fromCC.Type == WdContentControlType.wdContentControlCheckBox)
            {
                //复选框
                fromCC.Checked = suitable;
                // A paired checkbox, when one is found, gets the opposite value, so the two boxes
                // never show the same state.
                ContentControl pairedCC = CheckBoxHandler.GetPairedCheckbox(fromCC);
                if (pairedCC != null)
                {
                    pairedCC.Checked = ! suitable;
                }
            }
        }

        /// <summary>
        /// Builds the full control dictionary on each call; callers testing many links can pass one
        /// dictionary to the overload below instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsRuleLinkSuitable(RulerLink ruleLink, Document wordDoc)
        {
            Dictionary<string, ContentControl> allContentControls = WordHelper.GetAllContentControlsDic(wordDoc);
            return IsRuleLinkSuitable(ruleLink, allContentControls);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsRuleLinkSuitable(RulerLink ruleLink, Dictionary<string, ContentControl> allContentControls)
        {
            string fromCCID = ruleLink.FromCC;
            ContentControl fromCC;
            // A link whose source control is absent from the document counts as suitable.
            if (allContentControls.TryGetValue(fromCCID, out fromCC) == false)
            {
                //没有对应的fromCC控件
                return true;
            }
            return IsRuleLinkSuitable(fromCC);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsRuleLinkSuitable(ContentControl fromCC)
        {
            // A control still showing its placeholder, meaning nothing has been chosen, counts as
            // suitable.
            if (fromCC.ShowingPlaceholderText == true)
            { //未选中
                return true;
            }
            else if (fromCC.Type == WdContentControlType.wdContentControlDropdownList
                || fromCC.Type == WdContentControlType.wdContentControlComboBox )
            {
                // For lists, suitable means empty or whitespace-only text, "-", or the text of the
                // entry at index 1; with entry "A" at index 1 and "B" at index 2, showing "A"
                // gives true and showing "B" gives false.
                string text = fromCC.Range.Text;
                if (string.IsNullOrEmpty(text)
                    || string.IsNullOrEmpty(text.Trim())
                    || text == "" || text == "-"
                    || text == fromCC.DropdownListEntries[1].Text) //同质化文本或者 选项字段中第2项为同质化
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (fromCC.Type == WdContentControlType.wdContentControlCheckBox)
            {
                // A checkbox is suitable exactly when it is checked.
                if (fromCC.Checked == true)
                {
                    return true;
                }
                return false;
            }
            // Any other control type counts as not suitable.
            return false;
        }
    }
}
