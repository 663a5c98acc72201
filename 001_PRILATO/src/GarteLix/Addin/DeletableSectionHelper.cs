/*
 * Deletes and restores linked sections of a Word document when a checkbox, combo box or dropdown
 * list content control changes. SetLinkToControl decides whether such a switch control is in its
 * empty state and then calls RecoverSection or the Item overload of DelSection. Restoring inserts
 * a building block from the add-in's Word template at a point that GetRecoverRange finds from the
 * flattened document header list. When a section lies inside a tuple content control, tag lookups
 * are limited to the tuple instance that encloses the control or range being worked on. DelSection
 * and RecoverSectionOrTuple also write False or True into the switch controls that link to a
 * section.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using PRILATO.Common;
using static PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi.Enums;
using PRILATO.Common.Utils;

namespace GarteLix.Addin
{
    /// <summary>
    /// Holds only static members; the one piece of shared state is the read-only SourceCCTypes
    /// list.
    /// </summary>
    internal class DeletableSectionHelper
    {
        /// <summary>
        /// Control types treated as section switches. SetLinkToControl returns at once for any
        /// other type, and both DelSection and RecoverSectionOrTuple write True or False only into
        /// controls of these same three types.
        /// </summary>
        private static readonly List<WdContentControlType> SourceCCTypes = new List<WdContentControlType>
        {
            WdContentControlType.wdContentControlCheckBox,
            WdContentControlType.wdContentControlComboBox,
            WdContentControlType.wdContentControlDropdownList

        };
        /// <summary>
        /// Writes suitable.ToString(), that is "True" or "False", as the control's value through
        /// WordHelper. DelSection passes false when a linked section is removed, and
        /// RecoverSectionOrTuple passes true when it is restored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLinkFromCCSuitable(NetOffice.WordApi.ContentControl fromCC,bool suitable)
        {
            PRILATO.Common.WordAddin.WordHelper.SetContentControlValue(fromCC, suitable.ToString());
        }

        /// <summary>
        /// Entry point for a switch control whose value changed: it classifies the control as empty
        /// or chosen, then restores or deletes the sections it links to. docChanged is set false
        /// first, so it stays false when the type is not a switch or when nothing gets inserted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLinkToControl(NetOffice.WordApi.ContentControl sourceControl, PRILATO.Common.XbrlMapping.Item sourceMapping,
            Mapping mapping, out bool docChanged)
        {
            using (new ProxyCountLogger(nameof(SetLinkToControl), ProxyCountLogger.Option.WhenCountIncreased))
            {
                WdContentControlType type = sourceControl.Type;
                docChanged = false;
                //如果是复选框、组合框或下拉列表类型的内容控件，才自动删除恢复
                if (!SourceCCTypes.Contains(type)) return;
                // nullControl true sends the control to RecoverSection and false sends it to
                // DelSection. Placeholder text is tested first and wins for every type. A checked
                // checkbox counts like an empty control and leads to recovery, while an unchecked
                // one leads to deletion.
                bool nullControl = false;
                //如果是显示占位符文本
                if (sourceControl.ShowingPlaceholderText)
                    nullControl = true;
                else if (type == WdContentControlType.wdContentControlComboBox ||
                    type == WdContentControlType.wdContentControlDropdownList)
                {
                    // A combo or dropdown list counts as empty when its text is blank, is one of
                    // the two bracket markers, or equals the first list entry. DropdownListEntries
                    // is 1-based in Word, so index 1 is the first entry. Example: with entries "A"
                    // and "B", showing "A" gives true and showing "B" gives false. That test runs
                    // only when the earlier tests fail.
                    var text = sourceControl.Range.Text;
                    //当文本为空或者为【】或者和第一项一样 
                    if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(text.Trim()) || text == "【】" ||
                        text == "【请选择】" || text == sourceControl.DropdownListEntries[1].Text)
                        nullControl = true;
                    else
                        nullControl = false;
                }
                else if (sourceControl.Type == WdContentControlType.wdContentControlCheckBox
                    && sourceControl.Checked)
                    nullControl = true;
                else nullControl = false;
                // Exceptions from either path are logged and not rethrown. docChanged keeps the
                // last value written before the failure, because out arguments write straight to
                // the caller's variable.
                try
                {
                    if (nullControl)
                        RecoverSection(sourceMapping, sourceControl, out docChanged);
                    else
                        DelSection(sourceMapping, sourceControl, mapping, out docChanged);
                }
                catch (Exception e)
                {
                    PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(e);
                }
            }

        }

        /// <summary>
        /// 恢复sourceControl内部绑定的控件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RecoverSection(Item sourceItemMapping, NetOffice.WordApi.ContentControl
             sourceControl, out bool docChanged)
        {

            // The using declaration keeps TurnOffContentControlAddFobidden active until the method
            // returns, so it covers every building block insertion below.
            using var setAdder = new TurnOffContentControlAddFobidden();

            using (new ProxyCountLogger(nameof(RecoverSection), ProxyCountLogger.Option.WhenCountIncreased))
            {
                // Ancestor tuple of the source item, or null. When a tuple is present, a linked
                // section counts as present only if it is found inside this tuple instance.
                var tupleMapping = MappingUtils.TryGetAncestorTuple(sourceItemMapping);
                docChanged = false;
                using (new CustomRecord("RecoverSection"))
                {

                    using (var sourceControlRange = sourceControl.Range)
                    {
                        var wordDoc = sourceControlRange.Document;

                        NetOffice.WordApi.ContentControl ancestorTupleCC = null;
                        NetOffice.WordApi.Range ancestorTupleCCRange = null;


                        // Picks the control with the tuple's tag that encloses the source control.
                        // If none encloses it, ancestorTupleCCRange stays null and the loop below
                        // falls back to document-wide checks.
                        if (tupleMapping != null)
                        {
                            var ccs = wordDoc.SelectContentControlsByTag(tupleMapping.Id);
                            foreach (NetOffice.WordApi.ContentControl cc in ccs)
                            {
                                var cCRange = cc.Range;
                                if (sourceControlRange.InRange(cCRange))
                                {
                                    ancestorTupleCC = cc;
                                    ancestorTupleCCRange = cc.Range;
                                    break;
                                }
                            }
                        }
                        //再通过sourceItemMapping.LinkTo进行恢复目标控件
                        int i = 0;

                        // Each LinkTo id names a section to restore. The source item's own parent
                        // is skipped, so the switch never re-inserts the section that contains it.
                        foreach (var item in sourceItemMapping.LinkTo)
                        {
                            if (sourceItemMapping.Parent != null &&
                                sourceItemMapping.Parent.Id == item)
                                continue;

                            NetOffice.WordApi.Range recoverRange2 = null;
                            //如果链接的目标项不在元组中且已存在，则不需要处理
                            //如果链接的目标项不存在，则插入到当前hierarchy的相应位置
                            if (ancestorTupleCCRange == null)
                            {

                                // Outside a tuple, any control with this tag anywhere in the
                                // document means the section is already present and is left alone.
                                var wordControls = wordDoc.SelectContentControlsByTag(item);
                                if (wordControls.Any()) continue;

                                recoverRange2 = GetRecoverRange(item, sourceControl);
                            }
                            else
                            {
                                // Inside a tuple, only a copy within this tuple instance counts. A
                                // section that exists only in another repeated tuple is still
                                // restored here.
                                var wordControlsAll = wordDoc.SelectContentControlsByTag(item);
                                NetOffice.WordApi.ContentControl erSection = null;
                                foreach (NetOffice.WordApi.ContentControl iter in wordControlsAll)
                                {
                                    if (iter.Range.InRange(ancestorTupleCCRange))
                                    {
                                        erSection = iter;
                                        break;
                                    }
                                }
                                //因为在ancestorTupleCCRange元组中查询，所以如果查询到该元素，那么确定了该元素位置，不需要处理
                                if (erSection != null)
                                    continue;
                                // Passing the tuple control makes GetRecoverRange look for
                                // neighbouring sections inside this tuple only.
                                recoverRange2 = GetRecoverRange(item, sourceControl, ancestorTupleCC);
                            }

                            // A null range means the target has no mapping or no header entry, so
                            // nothing is inserted for it.
                            if (recoverRange2 != null)
                            {
                                // The section content comes from the template building block named
                                // by the mapping id. If the template has no such block, this id is
                                // skipped without logging.
                                var bbDelSign = GetBuildingBlockByMappingId(wordDoc, item);
                                if (bbDelSign != null)
                                {
                                    // Failures while inserting or registering are ignored.
                                    // docChanged becomes true only after Insert succeeds, and the
                                    // inserted range is registered with CheckBoxHandler.AddMap.
                                    try
                                    {
                                        var iuu = bbDelSign.Insert(recoverRange2, true);
                                        docChanged = true;
                                        CheckBoxHandler.AddMap(iuu);
                                    }
                                    catch
                                    {
                                    }
                                    i++;
                                }
                            }
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Finds the template building block for a mapping id. The template path combines the
        /// add-in DLL folder, the templates folder and the file name from this document's config.
        /// The result is whatever WordHelper.GetBuildingBlock returns, and both callers treat null
        /// as not found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static NetOffice.WordApi
            .BuildingBlock GetBuildingBlockByMappingId(NetOffice.WordApi.Document wordDoc, string mappingId)
        {
            // The id is reduced to a block name first. Every "_MutliTuple" substring is removed.
            // An id that contains the multi marker keeps only the text after its last dot, so an
            // id shaped like p.q.r becomes r.
            mappingId = mappingId.Replace("_MutliTuple", "");
            if (mappingId.Contains("nsmtxbrl.org:multi"))
            {
                mappingId = mappingId.Split('.').Last();
            }



            var config = DocumentInfo.Get(wordDoc).Config;
            var wordTemplatePath = System.IO.Path.Combine(DllPathHelper.GetDllLocation(),
                XlConstants.TEMPLATES_FOLDER_NAME, config.WordTemplateFileName);
            var bb = PRILATO.Common.WordAddin.WordHelper.GetBuildingBlock(wordDoc, mappingId, wordTemplatePath);
            return bb;
        }
        /// <summary>
        /// Computes a collapsed insertion point for a missing section. It finds the nearest earlier
        /// header in outline order that still exists in the document, restricted to parentTupleCC
        /// when one is given. It returns null when the target id has no mapping or no header entry
        /// in the document map.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static NetOffice.WordApi
            .Range GetRecoverRange(string targetSectionId, NetOffice.WordApi.ContentControl sourceControl,
            NetOffice.WordApi.ContentControl parentTupleCC = null)
        {
            using (var sourceControlRange = sourceControl.Range)
            {
                var wordDoc = sourceControlRange.Document;
                var allDocInfo = DocumentInfo.Get(wordDoc);
                var mapping = allDocInfo.Mapping;
                var docMap = allDocInfo.DocumentMap;
                var targetItemMapping = mapping.GetMappingById(targetSectionId);
                if (targetItemMapping == null)
                    return null;

                // Headers are flattened in pre-order, so walking backwards from the target's index
                // visits the headers before it in outline order, nearest first.
                var flattedHeaders = GetHeaders(wordDoc);
                var currentHeader = flattedHeaders.FirstOrDefault((h) => h.MappingId == targetSectionId);
                if (currentHeader == null)
                    return null;
                var currentroHeaderIndex = flattedHeaders.IndexOf(currentHeader);

                var parentRange = parentTupleCC?.Range;
                NetOffice.WordApi.ContentControl previousSectionControl = null;
                NetOffice.WordApi.Range paragraphRange = null;

                // The loop stops at the first earlier header it finds in the document. Headers
                // with a mapping id are located by content control tag, and headers without one by
                // searching for their title text.
                for (var i = currentroHeaderIndex - 1; i >= 0; i--)
                {
                    var he = flattedHeaders[i];
                    if (!string.IsNullOrEmpty(he.MappingId))
                    {
                        using (var ccs = wordDoc.SelectContentControlsByTag(he.MappingId))
                        {
                            foreach (NetOffice.WordApi.ContentControl cc in ccs)
                            {
                                // With a tuple, only a control inside the tuple instance
                                // qualifies. Without one, the first control carrying the tag is
                                // taken.
                                if (parentRange != null)
                                {
                                    if (cc.Range.InRange(parentRange))
                                    {
                                        previousSectionControl = cc;
                                        break;
                                    }
                                }
                                else
                                {
                                    previousSectionControl = cc;
                                    break;
                                }
                            }
                            // The found control may be nested inside other sections. The code
                            // climbs to the first ancestor whose mapping has the same Parent as
                            // the target, so the insertion follows a sibling of the target and not
                            // a child nested deeper. If no such ancestor exists, the found control
                            // itself is used.
                            if (previousSectionControl != null)
                            {
                                var parent = previousSectionControl.ParentContentControl;
                                while (parent != null)
                                {
                                    if (parentRange != null)
                                    {
                                        if (parent.Range.InRange(parentRange))
                                        {
                                            var parentMappingId = parent.Tag;
                                            if (!string.IsNullOrEmpty(parentMappingId))
                                            {
                                                var parentMapping = mapping.GetMappingById(parentMappingId);
                                                if (parentMapping != null && parentMapping.Parent == targetItemMapping.Parent)
                                                {
                                                    previousSectionControl = parent;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        var parentMappingId = parent.Tag;
                                        if (!string.IsNullOrEmpty(parentMappingId))
                                        {
                                            var parentMapping = mapping.GetMappingById(parentMappingId);
                                            if (parentMapping != null && parentMapping.Parent == targetItemMapping.Parent)
                                            {
                                                previousSectionControl = parent;
                                                break;
                                            }
                                        }
                                    }
                                    parent = parent.ParentContentControl;
                                }

                                WordHelper.ResetParentObject(previousSectionControl, sourceControlRange);
                                break;

                            }
                        }
                    }
                    else
                    {
                        // The title search runs forward from the end of the source control to the
                        // document end, without wrapping. It accepts only hits whose paragraph has
                        // outline level 1 to 3 and that lie inside the tuple, or, with no tuple,
                        // start at or after the source control.
                        var searchRange = wordDoc.Range(sourceControlRange.End);
                        var findObject = searchRange.Find;
                        findObject.ClearFormatting();
                        findObject.Text = he.Title;
                        findObject.Wrap = WdFindWrap.wdFindStop;
                        findObject.Forward = true;
                        findObject.Format = false;
                        while (findObject.Execute())
                        {
                            // Execute moves searchRange onto each hit, so Paragraphs[1] is the
                            // paragraph that contains the current match.
                            var pr = searchRange.Paragraphs[1].Range.Duplicate;
                            if ((int)pr.ParagraphFormat.OutlineLevel < 4)
                            {
                                if (parentRange != null)
                                {
                                    if (pr.InRange(parentRange))
                                    {
                                        paragraphRange = pr;
                                        break;
                                    }
                                }
                                else
                                {
                                    if (pr.Start >= sourceControlRange.Start)
                                    {
                                        paragraphRange = pr;
                                        break;
                                    }
                                }
                            }
                        }
                        if (paragraphRange != null)
                        {
                            WordHelper.ResetParentObject(paragraphRange, sourceControlRange);
                            break;
                        }
                    }
                }

                // Three placements follow: after the previous sibling control, after the found
                // header paragraph, or, failing both, inside the target's parent section or after
                // the source control's paragraph or table.
                var allRecoverRange = default(NetOffice.WordApi.Range);

                var tmpStart = 0;
                var tmpEnd = 0;
                if (previousSectionControl != null)
                {
                    var recoverRange = previousSectionControl.Range;
                    //用段落边界确保是个完整内容控制（段落格式）	
                    recoverRange.Expand(WdUnits.wdParagraph);
                    // AdjustRange carries the end past any table that begins in this range, so the
                    // insertion lands after the whole previous section and not inside a table.
                    AdjustRange(recoverRange);
                    allRecoverRange = recoverRange.Duplicate;
                    tmpEnd = recoverRange.End;
                    // The position one character past the end is checked for an enclosing control.
                    // If that control starts exactly there, the point is moved back one character
                    // so the paragraph break is not added at that control's first position.
                    allRecoverRange.SetRange(recoverRange.End + 1, recoverRange.End + 1);

                    var ancestorCC = allRecoverRange.ParentContentControl;

                    var hasAncestorCC = false;
                    if (ancestorCC != null)
                    {
                        hasAncestorCC = true;
                        if (ancestorCC.Range.Start == allRecoverRange.Start)
                            allRecoverRange.SetRange(allRecoverRange.End - 1, allRecoverRange.End - 1);
                    }
                    // A new empty paragraph is added as the landing spot. Inside an enclosing
                    // control, the point collapses to the start of the range's last paragraph.
                    // Otherwise it collapses to the end of the paragraph that follows
                    // recoverRange.
                    allRecoverRange.InsertParagraphAfter();

                    if (ancestorCC != null)
                        tmpStart = ancestorCC.Range.Start;

                    if (hasAncestorCC)
                    {
                        var pc = allRecoverRange.Paragraphs.Last().Range.Start;
                        allRecoverRange.SetRange(pc, pc);
                    }
                    else
                    {
                        allRecoverRange = recoverRange.Next(WdUnits.wdParagraph);//段后插入
                        allRecoverRange.SetRange(allRecoverRange.End, allRecoverRange.End);
                    }

                    // tmpEnd and tmpStart are used only in this debug log.
                    LogHelper.LogDebugMsg("RecoverRange1", allRecoverRange.Start, tmpEnd, tmpStart, previousSectionControl.Tag);
                }
                else if (paragraphRange != null)
                {
                    var p = paragraphRange.Paragraphs.Last.Next();
                    allRecoverRange = wordDoc.Range(p.Range.Start, p.Range.Start);//段后插入
                }
                else
                {
                    // Fallback: the point goes one character inside the start of the first control
                    // tagged with the target's parent id. If there is no such control, it goes to
                    // the start of the paragraph after the source control's table, or after its
                    // paragraph.
                    NetOffice.WordApi.ContentControl destPc = null;
                    if (targetItemMapping.Parent != null)
                    {
                        using (var ccs = wordDoc.SelectContentControlsByTag(targetItemMapping.Parent.Id))
                        {
                            destPc = ccs.FirstOrDefault();
                        }
                    }
                    if (destPc != null)
                    {
                        allRecoverRange = destPc.Range;//段内
                        allRecoverRange.SetRange(allRecoverRange.Start + 1, allRecoverRange.Start + 1);
                    }
                    else
                    {
                        // Expanding to the whole table first makes the insertion land after the
                        // table instead of in a cell.
                        if ((bool)sourceControlRange.Information(WdInformation.wdWithInTable))
                        {
                            sourceControlRange.Expand(WdUnits.wdTable);
                            allRecoverRange = sourceControlRange.Next(WdUnits.wdParagraph);//段后插入
                            allRecoverRange.SetRange(allRecoverRange.Start, allRecoverRange.Start);

                        }
                        else
                        {
                            sourceControlRange.Expand(WdUnits.wdParagraph);
                            allRecoverRange = sourceControlRange.Next(WdUnits.wdParagraph);//段后插入
                            allRecoverRange.SetRange(allRecoverRange.Start, allRecoverRange.Start);
                        }
                    }
                }
                WordHelper.ResetParentObject(allRecoverRange, sourceControl);

                return allRecoverRange;
            }
        }

        /// <summary>
        /// Returns the document map's header tree as one list in pre-order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<DocumentHeader> GetHeaders(NetOffice.WordApi.Document wordDoc)
        {
            var flattedHeaders = new List<DocumentHeader>();

            var allDocInfo = DocumentInfo.Get(wordDoc);
            var mapping = allDocInfo.Mapping;
            var docMap = allDocInfo.DocumentMap;


            GetFlattedHeaders(docMap.Headers, flattedHeaders);
            return flattedHeaders;
        }

        /// <summary>
        /// Recurses depth first, adding each parent before its children: headers A(A1, A2), B
        /// become A, A1, A2, B. A null SubHeaders list ends the recursion for that header.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetFlattedHeaders(IList<DocumentHeader> headers,
            List<DocumentHeader> flattedHeaders)
        {
            foreach (var item in headers)
            {
                flattedHeaders.Add(item);
                if (item.SubHeaders != null)
                    GetFlattedHeaders(item.SubHeaders, flattedHeaders);

            }
        }


        /// <summary>
        /// Deletes a section control and, optionally, the other sections that share a switch with
        /// it. Before that, it sets the linking switch controls to False. The switches come from
        /// the mappings returned by GetMappingsByLinkTo for the section id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DelSection(NetOffice.WordApi.ContentControl sectionControl, Section sectionMapping,
            bool updateSwitcher = true, bool delBindingBrothers = true)
        {
            using (new ProxyCountLogger(nameof(DelSection), ProxyCountLogger.Option.WhenCountIncreased))
            {
                var sectionId = sectionMapping.Id;
                using (new CustomRecord("DeleteSection"))
                {
                    using (var setCCRange = sectionControl.Range)
                    {
                        var deletedLinkedCC = new List<NetOffice.WordApi.ContentControl>();
                        var wordDoc = setCCRange.Document;
                        var mapping = DocumentInfo.Get(wordDoc).Mapping;
                        var sourceItemMappings = mapping.GetMappingsByLinkTo(sectionId);

                        if (sourceItemMappings != null)
                        {
                            var tupleMapping = MappingUtils.TryGetAncestorTuple(sectionMapping);
                            NetOffice.WordApi.ContentControl tupleCC = null;
                            NetOffice.WordApi.Range tupleCCRange = null;


                            // When the section lies in a tuple, the enclosing tuple control limits
                            // every tag lookup below to this tuple instance.
                            if (tupleMapping != null)
                            {
                                using (var ccs = wordDoc.SelectContentControlsByTag(tupleMapping.Id))
                                {
                                    foreach (NetOffice.WordApi.ContentControl cc in ccs)
                                    {
                                        var cCRange = cc.Range;
                                        if (setCCRange.InRange(cCRange))
                                        {
                                            tupleCC = cc;
                                            tupleCCRange = cc.Range;
                                            PRILATO.Common.WordAddin.WordHelper.ResetParentObject(tupleCC, setCCRange);
                                            break;
                                        }
                                    }
                                }
                            }

                            foreach (var sourceItemMapping in sourceItemMappings)
                            {
                                // Sources that are children of the section being deleted are
                                // skipped.
                                if (sourceItemMapping.Parent == sectionMapping)
                                    continue;
                                using (var wordControls = wordDoc.SelectContentControlsByTag(sourceItemMapping.Id))
                                {
                                    foreach (NetOffice.WordApi.ContentControl wordControl in wordControls)
                                    {
                                        if (tupleCCRange != null)
                                        {
                                            if (!wordControl.Range.InRange(tupleCCRange))
                                                continue;
                                        }

                                        switch (wordControl.Type)
                                        {
                                            case WdContentControlType.wdContentControlCheckBox:
                                            case WdContentControlType.wdContentControlComboBox:
                                            case WdContentControlType.wdContentControlDropdownList:
                                                {
                                                    // With updateSwitcher false, the switch values are
                                                    // left as they are.
                                                    if (updateSwitcher)
                                                        SetLinkFromCCSuitable(wordControl, false);
                                                    break;
                                                }
                                        }
                                    }
                                }

                                //这里是需要处理元组的一些边界问题的，比如sourceItemMapping的多个link，但是多个link中涉及到多个元组
                                if (sourceItemMapping.LinkTo.Count > 1)
                                {

                                    // Only sources with more than one LinkTo id have brothers.
                                    // Every control tagged with another linked id (within the
                                    // tuple, if any) is collected here but not yet deleted.
                                    // Example: a switch linking S1 and S2, with S1 being deleted,
                                    // collects the S2 controls.
                                    foreach (var item in sourceItemMapping.LinkTo)
                                    {
                                        if (item != sectionId)
                                        {
                                            using (var ccs = wordDoc.SelectContentControlsByTag(item))
                                            {
                                                foreach (NetOffice.WordApi.ContentControl delControl in ccs)
                                                {
                                                    if (tupleCCRange != null)
                                                    {
                                                        if (!delControl.Range.InRange(tupleCCRange))
                                                            continue;
                                                    }

                                                    WordHelper.ResetParentObject(delControl, setCCRange);
                                                    deletedLinkedCC.Add(delControl);
                                                }
                                            }
                                        }
                                    }

                                }

                            }
                        }

                        // All collecting happens before any deletion, so the range checks run on
                        // the unchanged document. The section control is deleted first, then the
                        // brothers, but only when delBindingBrothers is true.
                        WordHelper.DeleteContentControl(sectionControl);
                        if (delBindingBrothers)
                        {
                            foreach (var cc in deletedLinkedCC)
                                WordHelper.DeleteContentControl(cc);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 通过mappingId找到其所依赖的containerctrl，然后恢复其所绑定的内容控件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RecoverSectionOrTuple(string mappingId, NetOffice.WordApi.Range recoverRange,
            bool updateSwitcher = true, bool delBindingBrothers = true)
        {
            // For a deletable section, the sections linked from the same switches are restored as
            // well, and those switches are set to True. A tuple is inserted directly. An id whose
            // mapping is neither a Section nor a Tuple does nothing.
            using (var wordDoc = recoverRange.Document)
            {
                var mapping = DocumentInfo.Get(wordDoc).Mapping;
                var mappingBase = mapping.GetMappingById(mappingId);

                List<string> mappingIds = new List<string>();
                if (mappingBase is Section sectionMapping)
                {
                    NetOffice.WordApi.Range ancestorTupleCCRange = null;

                    PRILATO.Common.XbrlMapping.Tuple parentTuple = MappingUtils.TryGetAncestorTuple(sectionMapping);
                    NetOffice.WordApi.ContentControl tupleCC = null;
                    // Here the tuple control must enclose recoverRange, the intended insertion
                    // point.
                    if (parentTuple != null)
                    {
                        using (var ccs = wordDoc.SelectContentControlsByTag(parentTuple.Id))
                        {
                            foreach (NetOffice.WordApi.ContentControl cc in ccs)
                            {
                                var cCRange = cc.Range;
                                if (recoverRange.InRange(cCRange))
                                {
                                    tupleCC = cc;
                                    ancestorTupleCCRange = tupleCC.Range;
                                    PRILATO.Common.WordAddin.WordHelper.ResetParentObject(tupleCC, recoverRange);
                                    break;
                                }
                            }
                        }
                    }


                    if (sectionMapping.Deletable)
                    {
                        // mappingIds gathers every LinkTo id of each source, so it can hold the
                        // requested id and its brothers, possibly repeated. When there are no
                        // sources, or the section is not deletable, it holds only mappingId.
                        var sourceItemMappings = mapping.GetMappingsByLinkTo(mappingId);
                        if (sourceItemMappings != null && sourceItemMappings.Count > 0)
                        {
                            foreach (var sourceItemMapping in sourceItemMappings)
                            {
                                if (sourceItemMapping.Parent == sectionMapping)
                                    continue;
                                using (var wordControls = wordDoc.SelectContentControlsByTag(sourceItemMapping.Id))
                                {
                                    foreach (NetOffice.WordApi.ContentControl wordControl in wordControls)
                                    {
                                        if (ancestorTupleCCRange != null)
                                        {
                                            if (!wordControl.Range.InRange(ancestorTupleCCRange))
                                                continue;
                                        }
                                        switch (wordControl.Type)
                                        {
                                            case WdContentControlType.wdContentControlCheckBox:
                                            case WdContentControlType.wdContentControlComboBox:
                                            case WdContentControlType.wdContentControlDropdownList:
                                                {
                                                    if (updateSwitcher)
                                                        SetLinkFromCCSuitable(wordControl, true);
                                                    break;
                                                }
                                        }
                                    }
                                }
                                if (sourceItemMapping.LinkTo.Count > 0)
                                {
                                    foreach (var item in sourceItemMapping.LinkTo)
                                    {
                                        mappingIds.Add(item);
                                    }
                                }
                            }
                        }
                        else
                            mappingIds.Add(mappingId);
                    }
                    else
                        mappingIds.Add(mappingId);
                    // Each id is inserted only when no control with its tag exists, checked inside
                    // the tuple instance when there is one.
                    foreach (var mapId in mappingIds)
                    {
                        bool containsSection = false;
                        using (var ccs = wordDoc.SelectContentControlsByTag(mapId))
                        {
                            if (ancestorTupleCCRange != null)
                            {
                                if (ccs.Any((c) => c.Range.InRange(ancestorTupleCCRange)))
                                    containsSection = true;
                            }
                            else
                            {
                                if (ccs.Any())
                                    containsSection = true;
                            }
                        }
                        if (!containsSection)
                        {
                            // Recover returns the inserted range. Unless this id equals the last
                            // entry, the point moves to the start of the paragraph after that
                            // range, so the next section lands after this one in list order. A
                            // missing building block makes Recover throw, which ends the loop and
                            // reaches the caller.
                            recoverRange = Recover(mapId, recoverRange);
                            if (mapId != mappingIds.Last())
                            {
                                var p = recoverRange.Paragraphs.Last().Next().Range.Start;
                                recoverRange.SetRange(p, p);
                            }
                        }
                    }
                }
                else if (mappingBase is PRILATO.Common.XbrlMapping.Tuple tupleMapping)
                {
                    // Tuples are inserted without an existence check, and the returned range is
                    // not used.
                    Recover(tupleMapping.Id, recoverRange);
                }
            }

        }
        /// <summary>
        /// Inserts the building block for secId at recoverTo with rich formatting, registers the
        /// result with CheckBoxHandler.AddMap and returns the inserted range. When the template has
        /// no such block, the id is logged and an exception with the resource message is thrown.
        /// The catch logs each exception again and rethrows it, so callers still receive the
        /// failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NetOffice.WordApi.Range Recover(string secId, NetOffice.WordApi.Range recoverTo)
        {
            try
            {
                var tmpBB = GetBuildingBlockByMappingId(recoverTo.Document, secId);
                if (tmpBB != null)
                {
                    using (var setAdder = new TurnOffContentControlAddFobidden())
                    {
                        var insertRange = tmpBB.Insert(recoverTo, true);
                        CheckBoxHandler.AddMap(insertRange);
                        return insertRange;
                    }

                }
                else
                {
                    PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(WordBind.Properties.Resources.TemplateNotContainsMappingId, secId);
                    throw new Exception(GarteLix.Addin.WordBind.Properties.Resources.TemplateNotContainsMappingId);
                }
            }
            catch (Exception e)
            {
                PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(e);
                throw e;
            }




        }

        /// <summary>
        /// Deletes each control that MappingUtils.TryGetLinkedCCs returns for sourceControl and
        /// mapping. docChanged is set false and not updated afterwards, so SetLinkToControl's
        /// deletion path reports false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DelSection(Item sourceItemMapping, NetOffice.WordApi.ContentControl sourceControl, Mapping mapping, out bool docChanged)
        {
            docChanged = false;
            var linkedCCs = MappingUtils.TryGetLinkedCCs(sourceControl, mapping);

            foreach (var vv in linkedCCs)
            {
                PRILATO.Common.WordAddin.WordHelper.DeleteContentControl(vv);
            }
        }

        /// <summary>
        /// Used by GetRecoverRange so an insertion point never falls inside a table. Extends the
        /// range past the first table that starts inside it but ends after it, then collapses the
        /// range at the table end. Example: a range from 100 to 150 with a table from 120 to 300
        /// becomes the empty range 300 to 300. A range without such a table is unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AdjustRange(NetOffice.WordApi.Range range)
        {
            using (var tables = range.Tables)
            {
                if (tables.Any())
                {
                    foreach (NetOffice.WordApi.Table table in tables)
                    {
                        if (table.Range.Start >= range.Start &&
                            table.Range.End > range.End)
                        {
                            range.End = table.Range.End;
                            range.SetRange(table.Range.End, table.Range.End);
                            break;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Deletes only the given control. Unlike DelSection, it updates no switches and deletes no
        /// linked sections.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteSection(NetOffice.WordApi.ContentControl sectionControl)
        {
            using (new CustomRecord("DeleteSection"))
            {
                WordHelper.DeleteContentControl(sectionControl);

            }

        }

    }


}
