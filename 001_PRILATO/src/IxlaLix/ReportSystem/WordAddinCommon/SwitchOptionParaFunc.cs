/*
 * Switches optional paragraphs, paragraph groups and linked paragraphs in a Word report between
 * applicable and not applicable, and records each state in the XbrlRule data kept with the
 * document. One set of methods fills or clears the leaf content controls inside a paragraph
 * control and then writes Visible = 1 or 0 to the matching RulerOption or RulerGroup. Another set
 * strikes through, highlights and hides the paragraph, and lists its mapped sub-controls as
 * RulerUnits. Every change to the rule object is persisted with SaveToWord. The link methods read
 * the state of a link's source control and apply it to the target paragraph; a missing target is
 * first inserted from a template building block, and any links inside it are followed recursively.
 */
using PRILATO.Common.WordAddin;
using PRILATO.Common.WordAddin.FileOperate;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Convert;
using IxlaLix.DataAccessLayer.DAO.GfbexConfigTableDAO;
using IxlaLix.DataAccessLayer.Entities;
using Microsoft.Win32;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Shapes;
using PRILATO.Common.WordAddin.WordCCHandler;
using PRILATO.Common.WordAddin.WordRulCCHandler;
using PRILATO.Common.WordAddin.OfficeHandler;
using Word = NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Stateless static helpers; every call rebuilds XbrlRule (and XbrlMapping where needed) from
    /// the document, so changes made by one call reach the next only through SaveToWord.
    /// </summary>
    class SwitchOptionParaFunc
    {
        #region 可选段落切换
        /// <summary>
        /// 设置可选段落设为适合
        /// </summary>
        /// <param name="contentControl"></param>
        /// <param name="suitable"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetOptionParaSuitability(ContentControl contentControl, bool suitable)
        {
        }

        /// <summary>
        /// 设置可选段落适合
        /// </summary>
        /// <param name="contentControl"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetOptionParaSuitable(ContentControl contentControl)
        {
            // The range is disposed when the method ends; the rule update below still reads
            // contentControl.Range again to reach the document.
            using (var range = contentControl.Range)
            {
                foreach (ContentControl cc in range.ContentControls)
                {
                    // Only leaf controls, with no nested content controls, are changed, so
                    // container controls keep their children intact.
                    if (!cc.Range.ContentControls.Any())
                    {
                        // Drop-down lists cannot take free text, so their value is changed through
                        // list entries instead of Range.Text.
                        if (cc.Type == WdContentControlType.wdContentControlDropdownList)
                        {
                            try
                            {
                                // Removes the marker entry that SetOptionParaNotSuitable may have
                                // added, so it is no longer offered in the list.
                                var ccle = cc.DropdownListEntries.FirstOrDefault(e => e.Text == "可选段落不对选择");
                                if (ccle != null)
                                {
                                    ccle.Delete();
                                }
                                // Adds an entry whose text is the control's placeholder text,
                                // selects it so the control shows that text, and then deletes the
                                // entry again so the list is left without it.
                                var newCcle = cc.DropdownListEntries.Add(cc.PlaceholderText.Value);
                                newCcle.Select();
                                newCcle.Delete();
                            }
                            catch
                            { }
                        }
                        else
                        {
                            try
                            {
                                // Failures on a single control, for example a locked one, are
                                // swallowed so the remaining controls are still processed.
                                cc.Range.Text = "";
                            }
                            catch
                            { }
                        }
                    }
                }
                // Runs after the loop so the rule record is written once for the whole paragraph.
                var doc = contentControl.Range.Document;
                var rule = new XbrlRule(doc);
                // The rule record is found by the control's ID and dereferenced directly, so an
                // option record for this control must exist in the document's rule data.
                var rulerOption = rule.RulerOptions.FirstOrDefault(r => r.CC == contentControl.ID);
                rulerOption.Visible = 1;
                rule.SaveToWord(doc);
            }
        }

        /// <summary>
        /// 设置可选段落不适合
        /// </summary>
        /// <param name="contentControl"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetOptionParaNotSuitable(ContentControl contentControl)
        {
            using (var range = contentControl.Range)
            {
                foreach (ContentControl cc in range.ContentControls)
                {
                    // Same leaf-only walk as SetOptionParaSuitable, but it writes the marker text
                    // instead of clearing.
                    if (!cc.Range.ContentControls.Any())
                    {
                        if (cc.Type == WdContentControlType.wdContentControlDropdownList)
                        {
                            try
                            {
                                // Reuses an existing marker entry so repeated calls never add it
                                // twice; a new entry is created only on first use.
                                var ccle = cc.DropdownListEntries.FirstOrDefault(e => e.Text == "可选段落不对选择");
                                if (ccle == null)
                                {
                                    ccle = cc.DropdownListEntries.Add("可选段落不对选择");
                                }
                                ccle.Select();
                            }
                            catch
                            { }
                        }
                        else
                        {
                            try
                            {
                                // Non-list leaf controls get the marker string 可选段落不对选择 as their
                                // text, the same value IsRuleLinkSuitable treats as no real
                                // choice.
                                cc.Range.Text = "可选段落不对选择";
                            }
                            catch
                            { }
                        }
                    }
                }
                var doc = contentControl.Range.Document;
                var rule = new XbrlRule(doc);
                var rulerOption = rule.RulerOptions.FirstOrDefault(r => r.CC == contentControl.ID);
                // Visible = 0 is how the rule data marks this option as not applicable;
                // SetOptionParaSuitable writes 1.
                rulerOption.Visible = 0;
                rule.SaveToWord(doc);
            }
        }

        /// <summary>
        /// 设置段落组适合
        /// </summary>
        /// <param name="contentControl"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetGroupParaSuitable(ContentControl contentControl)
        {
            using (var range = contentControl.Range)
            {
                foreach (ContentControl cc in range.ContentControls)
                {
                    // Unlike the option variant there is no drop-down branch: every leaf control,
                    // whatever its type, is cleared by setting Range.Text.
                    if (!cc.Range.ContentControls.Any())
                    {
                        try
                        {
                            cc.Range.Text = "";
                        }
                        catch
                        { }
                    }
                }
                var doc = contentControl.Range.Document;
                var rule = new XbrlRule(doc);
                // Looks in RulerGroups rather than RulerOptions; the record must exist because
                // Visible is set without a null check.
                var rulerGroup = rule.RulerGroups.FirstOrDefault(r => r.CC == contentControl.ID);
                rulerGroup.Visible = 1;
                rule.SaveToWord(doc);
            }
        }

        /// <summary>
        /// 设置段落组不适合
        /// </summary>
        /// <param name="contentControl"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetGroupParaNotSuitable(ContentControl contentControl)
        {
            using (var range = contentControl.Range)
            {
                foreach (ContentControl cc in range.ContentControls)
                {
                    if (!cc.Range.ContentControls.Any())
                    {
                        try
                        {
                            // Writes the marker text into every leaf control, with per-control
                            // failures ignored.
                            cc.Range.Text = "可选段落不对选择";
                        }
                        catch
                        { }
                    }
                }
                var doc = contentControl.Range.Document;
                var rule = new XbrlRule(doc);
                var rulerGroup = rule.RulerGroups.FirstOrDefault(r => r.CC == contentControl.ID);
                rulerGroup.Visible = 0;
                rule.SaveToWord(doc);
            }
        }

        /// <summary>
        /// 设置可选段落可见性
        /// </summary>
        /// <param name="contentControl"></param>
        /// <param name="visible"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetOptionParaVisibility(ContentControl contentControl, bool visible)
        {
            // Reads whether deleted paragraphs are being shown before any change, since that
            // decides below whether the paragraph is hidden or only marked.
            var doc = contentControl.Range.Document;
            bool isShowingDeleted = ShowDeletedParaFunc.IsShowingDeletedPara(doc);
            var rule = new XbrlRule(doc);
            var rulerOption = rule.RulerOptions.FirstOrDefault(r => r.CC == contentControl.ID);
            // Locks are lifted so formatting and hiding can be applied; the returned lock states
            // are put back at the end with RestoreContentControlLock.
            Dictionary<string, ContentControlLockInfo> originalLocks = contentControl.UnlockContentControl();

            if (visible)
            {
                rulerOption.Visible = 1;
                using (var range = contentControl.Range)
                {
                    // Clears the strikethrough and yellow highlight applied when the paragraph was
                    // hidden; the highlight is set to white and then to no highlight.
                    range.Font.StrikeThrough = 0;
                    range.HighlightColorIndex = WdColorIndex.wdWhite;
                    range.HighlightColorIndex = WdColorIndex.wdNoHighlight;
                }
                contentControl.ShowContentControl(true);
            }
            else
            {
                rulerOption.Visible = 0;
                using (var range = contentControl.Range)
                {
                    range.Font.StrikeThrough = 1;
                    range.HighlightColorIndex = WdColorIndex.wdYellow;
                }
                // When deleted paragraphs are on display the paragraph stays visible, struck
                // through and yellow, instead of being hidden.
                if (!isShowingDeleted) contentControl.HideContentControl(true);
            }

            // Runs before SaveToWord so the unit list changes are saved together with the Visible
            // flag.
            RecordOptionParaSubCCs(contentControl.Range, rule, rulerOption, visible);

            rule.SaveToWord(doc);
            // Restores the lock states captured before the changes, so the caller sees the same
            // locking as before.
            contentControl.RestoreContentControlLock(originalLocks);
        }

        /// <summary>
        /// Keeps RulerOption.Units in step with visibility: hiding adds a RulerUnit for each mapped
        /// control in the range, showing removes it again.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void RecordOptionParaSubCCs(Range range, XbrlRule rule, RulerOption rulerOption, bool visible)
        {
            using (var doc = range.Document)
            {
                var mapping = new XbrlMapping(doc);
                using (var contentControls = range.ContentControls)
                {
                    foreach (ContentControl cc in contentControls)
                    {
                        // Only controls that have an XbrlMapping entry are recorded; unmapped
                        // controls are skipped.
                        if (mapping.FindMappingByCC(cc.ID) != null)
                        {
                            if (!visible)
                            {
                                // Adds a unit only when none exists for this ID, so hiding the
                                // same paragraph twice leaves one unit per control.
                                if (rulerOption.Units.FindAll(u => u.CC == cc.ID).Count == 0) rulerOption.Units.Add(new RulerUnit(cc.ID));
                            }
                            else
                            {
                                // Removes the unit only when exactly one exists for this ID, which
                                // is the count the add branch leaves.
                                if (rulerOption.Units.FindAll(u => u.CC == cc.ID).Count == 1) rulerOption.Units.RemoveAll(u => u.CC == cc.ID);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 设置段落组可见性
        /// </summary>
        /// <param name="contentControl"></param>
        /// <param name="visible"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetGroupParaVisibility(ContentControl contentControl, bool visible)
        {
            // Same sequence as SetOptionParaVisibility, but applied to the RulerGroup record whose
            // CC equals this control's ID.
            var doc = contentControl.Range.Document;
            bool isShowingDeleted = ShowDeletedParaFunc.IsShowingDeletedPara(doc);
            var rule = new XbrlRule(doc);
            var rulerGroup = rule.RulerGroups.FirstOrDefault(r => r.CC == contentControl.ID);
            Dictionary<string, ContentControlLockInfo> originalLocks = contentControl.UnlockContentControl();

            if (visible)
            {
                rulerGroup.Visible = 1;
                using (var range = contentControl.Range)
                {
                    range.Font.StrikeThrough = 0;
                    // Unlike the option variant, the highlight is cleared in a single step without
                    // first setting white.
                    range.HighlightColorIndex = WdColorIndex.wdNoHighlight;
                }
                contentControl.ShowContentControl(true);
            }
            else
            {
                rulerGroup.Visible = 0;
                using (var range = contentControl.Range)
                {
                    range.Font.StrikeThrough = 1;
                    range.HighlightColorIndex = WdColorIndex.wdYellow;
                }
                if (!isShowingDeleted) contentControl.HideContentControl(true);
            }

            // Records the group's mapped sub-controls before the rule is saved, so both changes
            // are persisted in one write.
            RecordGroupParaSubCCs(contentControl.Range, rule, rulerGroup, visible);

            rule.SaveToWord(doc);
            contentControl.RestoreContentControlLock(originalLocks);
        }

        /// <summary>
        /// Group counterpart of RecordOptionParaSubCCs, maintaining RulerGroup.Units with the same
        /// add-if-none and remove-if-exactly-one rules.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void RecordGroupParaSubCCs(Range range, XbrlRule rule, RulerGroup rulerGroup, bool visible)
        {
            using (var doc = range.Document)
            {
                var mapping = new XbrlMapping(doc);
                using (var contentControls = range.ContentControls)
                {
                    foreach (ContentControl cc in contentControls)
                    {
                        if (mapping.FindMappingByCC(cc.ID) != null)
                        {
                            if (!visible)
                            {
                                if (rulerGroup.Units.FindAll(u => u.CC == cc.ID).Count == 0) rulerGroup.Units.Add(new RulerUnit(cc.ID));
                            }
                            else
                            {
                                if (rulerGroup.Units.FindAll(u => u.CC == cc.ID).Count == 1) rulerGroup.Units.RemoveAll(u => u.CC == cc.ID);
                            }
                        }
                    }
                }
            }
        }
        #endregion



        #region 联动段落切换
        /// <summary>
        /// 更新联动段落（设置联动段落的状态为目标状态）
        /// </summary>
        /// <param name="fromCC"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void UpdateLinkPara(ContentControl fromCC, bool promptWhenDel = false , bool mergeMappingAndUpdateCCRelMapping = true, XbrlRule ruleFromTemplate = null)
        {           
            // Only drop-down, combo box and check box controls can drive a link, because those are
            // the types IsRuleLinkSuitable and SetLinkFromCCSuitable read and set.
            if (fromCC.Type != WdContentControlType.wdContentControlDropdownList &&
                fromCC.Type != WdContentControlType.wdContentControlComboBox &&
                fromCC.Type != WdContentControlType.wdContentControlCheckBox) return;
            try
            {
                // Screen updating is locked for the whole operation, including any building block
                // insertion and recursive link updates.
                using (new PRILATO.Common.WordAddin.WordAppLockScreen())
                {
                    using (var doc = fromCC.Range.Document)
                    {
                        var application = doc.Application;

                        /*根据联动原CC查找联动规则*/
                        var mapping = new XbrlMapping(doc);
                        var rule = new XbrlRule(doc);
                        // A control is the source of at most the first link whose FromCC matches;
                        // without a link nothing happens.
                        var link = rule.RulerLinks.FirstOrDefault(r => r.FromCC == fromCC.ID);
                        if (link != null)
                        {
                            var allContentControls = doc.GetAllContentControlsDic();
                            ContentControl toCC;
                            // Looks up the target paragraph in a dictionary of all document
                            // controls keyed by ID, which the insertion branch also updates as new
                            // controls appear.
                            if (allContentControls.TryGetValue(link.ToCC, out toCC))
                            {
                                // Applicable is derived from the source control's current value,
                                // e.g. the first drop-down entry selected gives true and the
                                // second gives false.
                                var suitable = IsRuleLinkSuitable(fromCC);
                                if (!suitable && promptWhenDel)
                                {
                                    using (var range = toCC.Range)
                                    {
                                        // Asks only when some nested control in the target holds
                                        // real content, i.e. is not showing placeholder text.
                                        if (range.ContentControls.Any(c => !c.ShowingPlaceholderText))
                                        {
                                            // Answering anything but Yes returns before the target
                                            // is changed.
                                            if (MessageBox.Show("当隐藏段落中有内容时，再切换入选项会导致原有内容丢失，是否确定继续？", "", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
                                        }
                                    }
                                }
                                // Applies strikethrough/highlight/hide or the reverse to the
                                // existing target paragraph.
                                SetLinkToCCSuitable(toCC, suitable);
                            }
                            else if (IsRuleLinkSuitable(fromCC))//如果文档中缺失目标CC(段落)，先插入段落然后再切换
                            {
                                // A missing target is only inserted when the link says it should
                                // be applicable; a not-applicable missing target needs no action.
                                var dc = DocumentContext.GetContext(doc);
                                //如果WORD没有引入正确的模板（目标段落所基于模板文件）
                                Word.Template template = doc.Application.Templates.OfType<Word.Template>().FirstOrDefault(t => t.FullName.Contains(dc.ReportConfig.WordTemplateFileName));
                                // No loaded template has a full name containing the configured
                                // file name, so the file under the add-in's ServerStyles folder is
                                // attached instead.
                                if (template == null)
                                {
                                    // Attaching a template is a persistent change to the document,
                                    // not just a lookup.
                                    doc.AttachedTemplate = System.IO.Path.Combine(DllPathHelper.GetDllLocation(), "ServerStyles", dc.ReportConfig.WordTemplateFileName);
                                    template = doc.AttachedTemplate as Word.Template; 
                                }
                                if (template == null)
                                {
                                    System.Windows.Forms.MessageBox.Show("找不到WORD模板");
                                    return;
                                }


                                // The insertion point is the bookmark named by an underscore plus
                                // the target ID, e.g. target ID X uses bookmark _X and building
                                // block X.
                                Word.Range range = null;
                                try
                                {
                                    // The range is taken before the bookmark is deleted; if the
                                    // bookmark is missing, the exception is swallowed and range
                                    // stays null.
                                    range = doc.Bookmarks["_" + link.ToCC].Range;
                                    doc.Bookmarks["_" + link.ToCC].Delete();
                                }
                                catch { }
                                // A missing building block entry throws and is swallowed, leaving
                                // newBB null.
                                Word.BuildingBlock newBB = null;
                                try
                                {
                                    newBB = template.BuildingBlockEntries[link.ToCC];
                                }
                                catch { }

                                // Insertion needs both the building block and the bookmark range;
                                // with a range but no building block nothing is done.
                                if (newBB != null && range != null)
                                {
                                    // Captured before insertion so the CC mapping is refreshed
                                    // afterwards only if content control relations were already
                                    // on.
                                    bool ccrOn = doc.IsContentControlRelation();
                                    using (new ProcessTimer(Logger.LogHelper, "插入准备", 0))
                                    {
                                        // Inserts the building block with rich text at the
                                        // bookmark range; newRg covers the inserted content and
                                        // its content controls.
                                        Word.Range newRg = newBB.Insert(range, true);
                                        foreach (Word.ContentControl cc in newRg.ContentControls)
                                        {
                                            // Registers each inserted control so later lookups in
                                            // this loop, including the FromCC check below, see it
                                            // as present.
                                            allContentControls[cc.ID] = cc;
                                            /** 递归:查找有改动的CC下有没有联动规则，如果有，继续联动 **/
                                            var subLink = rule.RulerLinks.FirstOrDefault(l => l.FromCC == cc.ID);
                                            // The template's rule set is consulted only when the
                                            // document's own rules have no link starting at the
                                            // new control.
                                            if (subLink == null && ruleFromTemplate!=null)
                                            {
                                                subLink = ruleFromTemplate.RulerLinks.FirstOrDefault(l => l.FromCC == cc.ID);
                                                if (subLink!=null) 
                                                {
                                                    // Looks for an existing document link to the same
                                                    // target whose source control is no longer in the
                                                    // document, so it can be reused rather than
                                                    // duplicated.
                                                    var sl = rule.RulerLinks.FirstOrDefault(r => r.ToCC == subLink.ToCC /*联动规则中ToCC相同*/
                                                        && !allContentControls.ContainsKey(r.FromCC) /*插入的新CC中没有该FromCC*/);
                                                    if (sl != null)
                                                    {
                                                        // Repoints the orphaned link to the newly inserted
                                                        // control.
                                                        sl.FromCC = cc.ID;
                                                    }
                                                    else
                                                    {
                                                        rule.RulerLinks.Add(subLink);
                                                    }
                                                    // Saving here lets the recursive UpdateLinkPara,
                                                    // which builds its own XbrlRule from the document,
                                                    // find the added or repointed link.
                                                    rule.SaveToWord(doc);
                                                }
                                            }                                           
                                            if (subLink != null)
                                            {
                                                SetLinkFromCCSuitable(cc, true);
                                                // Recurses after selecting the first entry or
                                                // checking the box, so nested linked paragraphs are
                                                // switched to applicable as well; mapping repair is
                                                // turned off for inner calls so it runs once, at the
                                                // outer level.
                                                UpdateLinkPara(cc, promptWhenDel, false, ruleFromTemplate); 
                                            }
                                        }
                                        
                                    }
                                    //插入段落会导致CC映射与文档中的实际CC不相符，需要修复
                                    if (mergeMappingAndUpdateCCRelMapping)
                                    {
                                        // Inserted content can leave the CC mapping out of step
                                        // with the document's actual controls, so missing mappings
                                        // are merged from the template first.
                                        doc.MergeMissingMappingFromTemplate();
                                        if (ccrOn) doc.UpdateCCMapping();
                                    }                                    
                                    // Loads the stored deleted-view list, or starts an empty one
                                    // when none exists.
                                    var deteleViewInfo = DeteleViewInfo.GetCommentInfo(doc);                                    
                                    if (deteleViewInfo == null)
                                    {
                                        deteleViewInfo = new DeteleViewInfo();
                                    }
                                    // The entry for the re-inserted target is taken out of the
                                    // deleted-view list; if no entry matches, Remove is given null
                                    // and nothing is removed.
                                    var deteleViews = deteleViewInfo.DeteleViews.FirstOrDefault(r => r.Id == link.ToCC);
                                    deteleViewInfo.DeteleViews.Remove(deteleViews);

                                    DeteleViewInfo.SaveToDoc(doc, deteleViewInfo);
                                    doc.UpdateView();
                                }
                                else if (range == null)
                                {
                                    // Without the bookmark there is no place to insert, so the
                                    // user is asked to copy the paragraph in manually.
                                    System.Windows.Forms.MessageBox.Show("请将该段落复制到文档中，然后切换选项");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the whole update is logged instead of propagating to the
                // caller.
                Logger.LogHelper.LogErrMsg(ex, "更新联动段落出错");
            }
        }

        /// <summary>
        /// 更新联动段落（设置联动段落的状态为目标状态）
        /// </summary>
        /// <param name="rulerLink"></param>
        /// <param name="wordDoc"></param>
        /// <param name="suitable"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void UpdateLinkPara(RulerLink rulerLink, Word.Document wordDoc, bool suitable)
        {
            // Unlike the other overload, the state is given by the caller and applied to both ends
            // of the link.
            var allContentControls = wordDoc.GetAllContentControlsDic();
            //联动规则来源内容控件(ContentControl)
            allContentControls.TryGetValue(rulerLink.FromCC, out Word.ContentControl fromCC);
            //联动规则目标内容控件(ContentControl)
            allContentControls.TryGetValue(rulerLink.ToCC, out Word.ContentControl toCC);
            // Each end is updated only when its control exists in the document; missing controls
            // are skipped without error.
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
        /// Sets a link's target paragraph state: applicable removes strikethrough and highlight and
        /// shows it, not applicable strikes it through in yellow and hides it unless deleted
        /// paragraphs are shown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetLinkToCCSuitable(ContentControl toCC, bool suitable)
        {
            using (var range = toCC.Range)
            {
                // Lock states are saved before any formatting is changed so they can be restored
                // afterwards.
                Dictionary<string, ContentControlLockInfo> originalLocks = toCC.UnlockContentControl();
                bool showingDeleted = range.Document.IsShowingDeletedPara();

                if (suitable)
                {
                    range.Font.StrikeThrough = 0;
                    // A control showing placeholder text gets temporary text 占位 so the highlight
                    // is cleared on real text, and that text is then removed.
                    if (toCC.ShowingPlaceholderText)
                    {
                        range.Text = "占位";
                        range.HighlightColorIndex = WdColorIndex.wdNoHighlight;
                        range.Text = "";
                    }
                    else
                    {
                        range.HighlightColorIndex = WdColorIndex.wdNoHighlight;
                    }
                    toCC.ShowContentControl(true);
                }
                else
                {
                    // Strikethrough and yellow highlight are applied even when the paragraph is
                    // hidden next, so it stays marked whenever deleted paragraphs are shown.
                    range.Font.StrikeThrough = 1;
                    range.HighlightColorIndex = WdColorIndex.wdYellow;
                    // Reads the showing-deleted state captured above, before any change to the
                    // range.
                    if (!showingDeleted) toCC.HideContentControl(true);
                }

                // The original locks are restored unless the control was hidden, which deletes it.
                if (suitable || showingDeleted) toCC.RestoreContentControlLock(originalLocks);
            }
        }
        /// <summary>
        /// Sets a source control to match a state: entry 1 of a drop-down or combo box means
        /// applicable, entry 2 not applicable; a check box is checked for applicable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetLinkFromCCSuitable(ContentControl fromCC, bool suitable)
        {
            //固定下拉选项
            if (fromCC.Type == WdContentControlType.wdContentControlDropdownList)
            {
                // The collection is 1-based, and the Count > 1 check ensures entry 2 exists before
                // either entry is selected.
                if (fromCC.DropdownListEntries.Count > 1)
                {
                    // With fewer than two entries the control is left unchanged.
                    if (suitable)
                        fromCC.DropdownListEntries[1].Select();
                    else
                        fromCC.DropdownListEntries[2].Select();
                }
            }
            //固定选项
            else if (fromCC.Type == WdContentControlType.wdContentControlComboBox)
            {
                if (fromCC.DropdownListEntries.Count > 1)
                {
                    if (suitable)
                        fromCC.DropdownListEntries[1].Select();
                    else
                        fromCC.DropdownListEntries[2].Select();
                }
            }
            //复选框（是 | 否）
            else if (fromCC.Type == WdContentControlType.wdContentControlCheckBox)
            {
                // Check boxes come in pairs, so the paired box, when there is one, is set to the
                // opposite value.
                fromCC.Checked = suitable;
                // Control types other than these three are left unchanged.
                var pairedCheckbox = CheckBoxHandler.GetPairedCheckbox(fromCC);
                if (pairedCheckbox != null) pairedCheckbox.Checked = !suitable;
            }
        }

        /// <summary>
        /// 根据联动原CC判断联动规则状态
        /// </summary>
        /// <param name="ruleLink">The rule link.</param>
        /// <param name="wordDoc">The word doc.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsRuleLinkSuitable(RulerLink ruleLink, Word.Document wordDoc)
        {
            // Builds the full ID-to-control dictionary for every call; callers checking many links
            // can pass a prebuilt dictionary to the other overload instead.
            var allContentControls = wordDoc.GetAllContentControlsDic();
            return IsRuleLinkSuitable(ruleLink, allContentControls);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsRuleLinkSuitable(RulerLink ruleLink, Dictionary<string, Word.ContentControl> allContentControls)
        {
            //联动规则来源内容控件(ContentControl)
            string fromCCID = ruleLink.FromCC;
            // Looks up the link's source control by its ID in the given dictionary.
            if (allContentControls.TryGetValue(fromCCID, out Word.ContentControl fromCC))
            {
                return IsRuleLinkSuitable(fromCC);
            }
            else
            {
                // A link whose source control is not in the document counts as applicable.
                return true;
            }
        }

        /// <summary>
        /// 根据联动原CC判断联动规则状态
        /// </summary>
        /// <param name="fromCC">The from cc.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsRuleLinkSuitable(ContentControl fromCC)
        {
            // A control still showing its placeholder has no choice made yet, which counts as
            // applicable.
            if (fromCC.ShowingPlaceholderText)
            {
                return true;
            }
            else if (fromCC.Type == WdContentControlType.wdContentControlDropdownList || fromCC.Type == WdContentControlType.wdContentControlComboBox)//是否为固定下拉或固定选项
            {
                // The displayed text of the control is compared with fixed marker strings and with
                // the first list entry.
                string txt = fromCC.Range.Text;
                // True when the text is empty, whitespace, 可选段落不对选择 or 示例写在此, or equals entry 1;
                // e.g. with entries Yes and No, text Yes gives true and No gives false.
                if (!(!string.IsNullOrEmpty(txt) && !string.IsNullOrEmpty(txt.Trim()) && txt != "可选段落不对选择" && txt != "示例写在此")
                    || txt == fromCC.DropdownListEntries[1].Text)
                    return true;
                else
                    return false;
            }
            else if (fromCC.Type == WdContentControlType.wdContentControlCheckBox && fromCC.Checked)
            {
                // A checked check box is applicable; an unchecked one falls through to false.
                return true;
            }
            else
            {
                // Unchecked check boxes and any other control type give false.
                return false;
            }
        }
        #endregion
    }
}
