/*
 * Manages groups of Word checkbox content controls that behave like radio buttons: each checkbox's
 * checked state is mapped to its own node in a custom XML part, and each checkbox is also recorded
 * in a CheckBoxStatus list under the ID of its group control. RegisterEvent hooks the active
 * document and every document opened or created later through AttachDocEvents, which subscribes to
 * the content-control add, enter and delete events and to the replace event of the checkbox XML
 * part. Checkboxes are registered and mapped when they are inserted by the Insert methods or
 * AddMap, or when the user first enters them. Once mapped, ticking a box replaces its XML node,
 * and Part_NodeAfterReplaceEvent unticks the other members of its group and raises
 * CheckBoxStatusChanged with the two controls ordered by document position. The static flags
 * TurnOn, SkipEventHandle and selfUpdating are shared by all documents and decide whether the
 * handlers act at all.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin.Model;
using NetOffice;
using NetOffice.OfficeApi;
using GlobalHelperModules = NetOffice.WordApi.GlobalHelperModules;
using NetOffice.OfficeApi.Tools.Utils;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using static PRILATO.Common.Utils.Logger;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// 文档中使用的复选框 content control 定制化操作类
    /// </summary>
    internal class CheckBoxHandler
    {
        /// <summary>
        /// Raised only from OnCheckBoxStatusChanged, after a replaced node has unticked a group
        /// member; with no subscriber the null-conditional invoke does nothing.
        /// </summary>
        internal static CheckBoxStatusChangedEvent CheckBoxStatusChanged;
        static CheckBoxHandler()
        {
            // Both switches start off, so no handler does any work until RegisterEvent has
            // finished its subscriptions and set TurnOn.
            TurnOn = false;
            SkipEventHandle = false;
        }
        /// <summary>
        /// Gates the on-enter and before-delete handlers; RegisterEvent sets it as its last step
        /// and UnregisterEvent clears it as its first, while the XML replace handler ignores it.
        /// </summary>
        public static bool TurnOn;

        /// <summary>
        /// Checked only by Part_NodeAfterReplaceEvent; while true, node replacements are ignored,
        /// so no group member is unticked and no status-changed event is raised.
        /// </summary>
        public static bool SkipEventHandle;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterEvent()
        {
            // Hooks the active document directly because the open and new-document events fire
            // only for documents that arrive later.
            LogHelper.LogDebugMsg(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33424));
            Application app = GlobalHelperModules.GlobalModule.Application;
            // May yield null when no document is active; then only the application-level events
            // are hooked.
            Document doc = app.TryGetActiveWordDocument();
            if (doc != null)
                AttachDocEvents(doc);
            app.DocumentOpenEvent += Application_DocumentOpenEvent;
            app.NewDocumentEvent += Application_NewDocumentEvent;

            // Set last, so if any subscription above throws, the gated handlers stay inactive.
            TurnOn = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UnregisterEvent()
        {
            // Cleared before unsubscribing; the per-document subscriptions made by AttachDocEvents
            // are not removed here, so only this flag stops the on-enter and before-delete
            // handlers from acting.
            TurnOn = false;
            // The application proxy is disposed by the using block once both handlers are removed.
            using (Application app = GlobalHelperModules.GlobalModule.Application)
            {
                app.DocumentOpenEvent -= Application_DocumentOpenEvent;
                app.NewDocumentEvent -= Application_NewDocumentEvent;
            }
        }

        /// <summary>
        /// New and opened documents get the same hookup that RegisterEvent gives the active
        /// document.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Application_NewDocumentEvent(Document doc)
        {
            AttachDocEvents(doc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Application_DocumentOpenEvent(Document doc)
        {
            AttachDocEvents(doc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AttachDocEvents(Document doc)
        {
            // Handlers are attached on the proxy returned by DuplicateDocProxy, and that proxy is
            // what the finally block disposes; the caller's own doc reference is not disposed
            // here.
            doc = doc.DuplicateDocProxy();
            try
            {
                // Each handler is removed before it is added, so calling this again on an already
                // hooked document, as both insert methods do, leaves exactly one subscription
                // instead of making the handler run once per call.
                doc.ContentControlOnEnterEvent -= Doc_ContentControlOnEnterEvent;
                doc.ContentControlOnEnterEvent += Doc_ContentControlOnEnterEvent;

                doc.ContentControlBeforeDeleteEvent -= Doc_ContentControlBeforeDeleteEvent;
                doc.ContentControlBeforeDeleteEvent += Doc_ContentControlBeforeDeleteEvent;

                doc.ContentControlAfterAddEvent -= Doc_ContentControlAfterAddEvent;
                doc.ContentControlAfterAddEvent += Doc_ContentControlAfterAddEvent;

                // Only the first part with the checkbox namespace gets the replace handler; if no
                // such part exists yet, ticking a box causes no unticking until this method runs
                // again after the part has been written, which the insert methods do right after
                // SaveToWord.
                var parts = doc.CustomXMLParts.SelectByNamespace(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33486));
                var part = parts.FirstOrDefault();
                if (part != null)
                {
                    part.NodeAfterReplaceEvent -= Part_NodeAfterReplaceEvent;
                    part.NodeAfterReplaceEvent += Part_NodeAfterReplaceEvent;
                }
                LogHelper.LogDebugMsg(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33582));
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so a failure here does not propagate into the
                // Word event that called this method.
                LogHelper.LogErrMsg(ex);
            }
            finally
            {
                doc.Dispose(false);
            }
        }

        /// <summary>
        /// Clears the mapping of a newly added checkbox when it already points into the checkbox
        /// part at an XPath that does not contain the control's own ID, meaning it is bound to
        /// another control's node; two controls bound to one node would share one checked value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Doc_ContentControlAfterAddEvent(ContentControl newContentControl, bool inUndoRedo)
        {
            LogHelper.LogDebugMsg(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33648));
            try
            {
                // The proxy is disposed on every exit, including the early return for a checkbox
                // that has no parent control.
                using (newContentControl)
                {
                    if (newContentControl.Type == WdContentControlType.wdContentControlCheckBox)
                    {
                        using (new ProcessTimer(LogHelper, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33648), 0))
                        {
                            // Only checkboxes nested inside a parent control are handled; a loose
                            // checkbox is left as Word added it.
                            var pChk = newContentControl.ParentContentControl;
                            if (pChk == null)
                                return;

                            if (newContentControl.XMLMapping.IsMapped && newContentControl.XMLMapping.CustomXMLPart != null &&
                                newContentControl.XMLMapping.CustomXMLPart.NamespaceURI == e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33486))
                            {
                                //清理已被映射的 content control
                                if (!string.IsNullOrEmpty(newContentControl.XMLMapping.XPath))
                                {
                                    // The test is a substring match: a control with ID 123 mapped
                                    // at a path that contains 456 loses its mapping, while one
                                    // whose path contains 123 keeps it.
                                    if (!newContentControl.XMLMapping.XPath.Contains(newContentControl.ID))
                                    {
                                        newContentControl.XMLMapping.Delete();
                                        // The tag is cleared only when the add is not part of an
                                        // undo or redo; during undo or redo the control keeps the
                                        // tag it arrives with.
                                        if (!inUndoRedo)
                                        {
                                            newContentControl.Tag = string.Empty;
                                        }
                                        LogHelper.LogDebugMsg(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33746), newContentControl.ID);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes the XML node that belongs to the deleted checkbox's ID; the CheckBoxStatus entry
        /// for that ID is not touched here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Doc_ContentControlBeforeDeleteEvent(ContentControl oldContentControl, bool inUndoRedo)
        {
            try
            {
                if (!TurnOn)
                    return;
                // Deletion of any other kind of content control is ignored.
                if (oldContentControl.Type == WdContentControlType.wdContentControlCheckBox)
                {
                    using (var range = oldContentControl.Range)
                    {
                        var doc = range.Document;
                        var parts = doc.CustomXMLParts.SelectByNamespace(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33486));
                        var part = parts.FirstOrDefault();
                        // Without a checkbox part there is no node to remove.
                        if (part == null)
                            return;
                        // The XPath is built from the control's ID, so each checkbox addresses
                        // only its own node.
                        var xPath = string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33804), oldContentControl.ID, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33850));
                        var expNode = part.SelectSingleNode(xPath);
                        // When no node matches, for example a checkbox that was never mapped,
                        // nothing is deleted.
                        if (expNode != null)
                            expNode.Delete();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Registers a checkbox lazily when the user enters it: adds it and its paired checkboxes
        /// to CheckBoxStatus and to the XML part if missing, then maps each one to its node so that
        /// later ticks reach Part_NodeAfterReplaceEvent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Doc_ContentControlOnEnterEvent(ContentControl contentControl)
        {
            try
            {
                using (new ProxyCountLogger(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33860), ProxyCountLogger.Option.WhenCountIncreased))
                using (contentControl)
                {
                    if (!TurnOn)
                        return;
                    // Entering is ignored while the application's ScreenUpdating is false.
                    if (!WordAddinBase.Instance.Application.ScreenUpdating)
                        return;
                    if (contentControl.Type == WdContentControlType.wdContentControlCheckBox)
                    {
                        using (new ProcessTimer(LogHelper, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33924), 0))
                        {
                            var pChk = contentControl.ParentContentControl;
                            if (pChk == null)
                                return;
                            // A checkbox already mapped into the checkbox part at a path that
                            // contains its own ID counts as set up, and the method returns without
                            // looking at its paired checkboxes either.
                            if (contentControl.XMLMapping.IsMapped && contentControl.XMLMapping.CustomXMLPart != null &&
                                contentControl.XMLMapping.CustomXMLPart.NamespaceURI == e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33486) &&
                                (!string.IsNullOrEmpty(contentControl.XMLMapping.XPath) && contentControl.XMLMapping.XPath.Contains(contentControl.ID)))
                            {
                                return;
                            }
                            var doc = contentControl.Range.Document;
                            // New entries are added both to this in-memory list and, as a subtree,
                            // directly under cusXMLNode; stat itself is not saved back with
                            // SaveToWord here.
                            var stat = CheckBoxStatus.GetFromDoc(doc, true);
                            var chkbxInfo = stat.CheckBoxs.FirstOrDefault(c => c.CCId == contentControl.ID);
                            var parts = doc.CustomXMLParts.SelectByNamespace(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33486));
                            var part = parts.FirstOrDefault();
                            // The part and this node are used without a null check; when the part
                            // is missing, the resulting exception is swallowed by the empty catch
                            // and nothing is registered.
                            var cusXMLNode = part.SelectSingleNode(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(31942));
                            // A new entry takes the parent control's ID as its group name, which
                            // is the key Part_NodeAfterReplaceEvent uses to find the members to
                            // untick.
                            if (chkbxInfo == null)
                            {
                                var chkInfo = new CheckBoxStatus.CheckBoxInfo()
                                {
                                    CCId = contentControl.ID,
                                    GroupName = pChk.ID,
                                    IsChecked = contentControl.Checked,
                                };
                                stat.CheckBoxs.Add(chkInfo);
                                cusXMLNode.AppendChildSubtree(string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34020), contentControl.ID, pChk.ID, contentControl.Checked));
                            }
                            var xPath = string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34106), contentControl.ID, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33850));
                            var xPfx = string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34174), e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33850));
                            using (var mapper = contentControl.XMLMapping)
                            {
                                // The mapping is set only when it is missing or points somewhere
                                // else, so a correct mapping is not rebound.
                                if (!mapper.IsMapped || mapper.XPath != xPath)
                                {
                                    mapper.SetMapping(xPath, xPfx, part);
                                    LogHelper.LogDebugMsg(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34296), contentControl.ID);
                                }
                            }
                            // Paired checkboxes are recorded under pChk.ID, the entering
                            // checkbox's own parent, even when GetPairedCheckboxs found them
                            // through an enclosing radio-button group.
                            var pairedChkBxs = GetPairedCheckboxs(contentControl);
                            foreach (var pairedChbx in pairedChkBxs)
                            {
                                // chkbxInfo is reused for each paired checkbox, so a paired
                                // checkbox already present in the list gets no second entry or XML
                                // node.
                                chkbxInfo = stat.CheckBoxs.FirstOrDefault(c => c.CCId == pairedChbx.ID);
                                if (chkbxInfo == null)
                                {
                                    var chkInfo = new CheckBoxStatus.CheckBoxInfo()
                                    {
                                        CCId = pairedChbx.ID,
                                        GroupName = pChk.ID,
                                        IsChecked = pairedChbx.Checked,
                                    };
                                    stat.CheckBoxs.Add(chkInfo);
                                    cusXMLNode.AppendChildSubtree(string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34020), pairedChbx.ID, pChk.ID, pairedChbx.Checked));
                                }

                                xPath = string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34106), pairedChbx.ID, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33850));
                                xPfx = string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34174), e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33850));
                                using (var mapper = pairedChbx.XMLMapping)
                                {
                                    if (!mapper.IsMapped || mapper.XPath != xPath)
                                    {
                                        mapper.SetMapping(xPath, xPfx, part);
                                        LogHelper.LogDebugMsg(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34296), pairedChbx.ID);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 为选中的文档元素增加复选框映射
        /// </summary>
        /// <param name="range"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddMap(Range range)
        {
            // Does for every checkbox inside the range at once what the on-enter handler does for
            // one, but pairs each checkbox with only the single checkbox returned by
            // GetPairedCheckbox.
            var doc = range.Document;
            var checkboxs = new List<ContentControl>();
            foreach (ContentControl item in range.ContentControls)
            {
                if (item.Type == WdContentControlType.wdContentControlCheckBox)
                    checkboxs.Add(item);
            }
            // With no checkbox in the range, the status and the XML part are never read.
            if (checkboxs.Count == 0)
                return;
            var stat = CheckBoxStatus.GetFromDoc(doc, false);
            var parts = doc.CustomXMLParts.SelectByNamespace(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33486));
            var part = parts.FirstOrDefault();
            // The part is used without a null check, so a document without the checkbox part makes
            // this method throw to its caller.
            var cusXMLNode = part.SelectSingleNode(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(31942));
            foreach (var checkbox in checkboxs)
            {
                var chkbxInfo = stat.CheckBoxs.FirstOrDefault(c => c.CCId == checkbox.ID);
                var pChk = checkbox.ParentContentControl;
                // A checkbox with no parent control is skipped; it has no group ID to record.
                if (pChk == null)
                    continue;
                if (chkbxInfo == null)
                {
                    var chkInfo = new CheckBoxStatus.CheckBoxInfo()
                    {
                        CCId = checkbox.ID,
                        GroupName = pChk.ID,
                        IsChecked = checkbox.Checked,
                    };
                    stat.CheckBoxs.Add(chkInfo);
                    cusXMLNode.AppendChildSubtree(string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34020), checkbox.ID, pChk.ID, checkbox.Checked));
                }
                var nodeType = cusXMLNode.NodeType;
                var xPath = string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34106), checkbox.ID, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33850));
                var xPfx = string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34174), e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33850));
                using (var mapper = checkbox.XMLMapping)
                {
                    // Unlike the on-enter handler, SetMapping runs here only when the control is
                    // already mapped to a different path; an unmapped checkbox stays unmapped.
                    if (mapper.IsMapped && mapper.XPath != xPath)
                    {
                        mapper.SetMapping(xPath, xPfx, part);
                    }
                }

                // 给配对的复选框添加映射
                var pairedChbx = GetPairedCheckbox(checkbox);
                // Null when the parent's tag lacks the group prefix, when the group holds no other
                // checkbox, or when the lookup throws.
                if (pairedChbx != null)
                {
                    chkbxInfo = stat.CheckBoxs.FirstOrDefault(c => c.CCId == pairedChbx.ID);
                    if (chkbxInfo == null)
                    {
                        var chkInfo = new CheckBoxStatus.CheckBoxInfo()
                        {
                            CCId = pairedChbx.ID,
                            GroupName = pChk.ID,
                            IsChecked = pairedChbx.Checked,
                        };
                        stat.CheckBoxs.Add(chkInfo);
                        cusXMLNode.AppendChildSubtree(string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34020), pairedChbx.ID, pChk.ID, pairedChbx.Checked));
                    }

                    xPath = string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34106), pairedChbx.ID, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33850));
                    xPfx = string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34174), e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33850));
                    using (var mapper = pairedChbx.XMLMapping)
                    {
                        if (mapper.IsMapped && mapper.XPath != xPath)
                        {
                            mapper.SetMapping(xPath, xPfx, part);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes ticking exclusive within a group: when a mapped node's new value parses as true,
        /// every other recorded member of that group whose entry is marked checked is unticked in
        /// the document, and the status-changed event is raised for the ticked control and the last
        /// member found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Part_NodeAfterReplaceEvent(CustomXMLNode OldNode, CustomXMLNode NewNode, bool InUndoRedo)
        {
            //Xml节点替换事件有三种，NodeAfterInsert，NodeAfterDelete，NodeAfterReplace。第二个参数是XmlNode型的。分别是插入，删除和替换。	
            //删除事件中你获取不到被删除的节点。	
            //插入和替换事件，前者只获取插入的节点；而后者可以要获取原来的和插入的的节点	
            using (new ProxyCountLogger(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34344), ProxyCountLogger.Option.WhenCountIncreased))
            using (OldNode)
            using (NewNode)
            {
                // Unticking a member below changes its mapped node, which fires this handler
                // again; selfUpdating makes that nested call return at once. The flag is static,
                // so it is shared across all documents.
                if (selfUpdating || SkipEventHandle)
                    return;
                // The document is taken from the old node before the using blocks dispose both
                // nodes at the end.
                var doc = OldNode.OwnerDocument as Document;
                try
                {
                    selfUpdating = true;
                    var xPath = NewNode.XPath;
                    var value = NewNode.NodeValue;
                    // Group 1 of Pattern_XPath must capture the content control ID from the node's
                    // XPath; a path that does not match is ignored.
                    var match = Regex.Match(xPath, Pattern_XPath);
                    // Only a value that parses as true acts, and bool.TryParse ignores case;
                    // unticking a box or a non-boolean value never ticks or unticks anything else.
                    if (match.Success && bool.TryParse(value, out var status) && status)
                    {
                        // 目前只有 checkbox ，其他需统一检测
                        var ccid = match.Groups[1].Value;
                        var stat = CheckBoxStatus.GetFromDoc(doc, false);
                        var existing = stat.CheckBoxs.FirstOrDefault(c => c.CCId == ccid);
                        if (existing != null)
                        {
                            var docCCs = WordHelper.GetAllContentControlsDic(doc);
                            // The new state is set only on the in-memory entry; nothing here saves
                            // stat back to the document.
                            existing.IsChecked = status;
                            // Members share the ticked control's group name; the ticked control
                            // itself is excluded by ID.
                            var groupMember = stat.CheckBoxs.Where(c => c.GroupName == existing.GroupName && c.CCId != existing.CCId);
                            ContentControl chbx = null;
                            foreach (var gm in groupMember)
                            {
                                // A member whose control is no longer in the document is skipped.
                                if (docCCs.TryGetValue(gm.CCId, out chbx))
                                {
                                    if (gm.IsChecked)
                                    {
                                        chbx.Checked = false;
                                    }
                                }
                            }
                            // chbx holds the value produced by the last member's lookup, so for a
                            // two-checkbox group it is the partner control; the event is raised
                            // only when it is set.
                            if (chbx != null)
                            {
                                // Throws if the ticked control itself is not in the dictionary;
                                // the catch below logs it and the finally still resets the flag.
                                var existingCC = docCCs[ccid];
                                // The earlier control in the document always comes first in the
                                // event arguments; for example, with the ticked box starting at
                                // 120 and its partner at 80, the arguments are (partner, ticked
                                // box).
                                if (existingCC.Range.Start < chbx.Range.Start)
                                {
                                    var evtArgs = new CheckBoxStatusChangedEventArgs(existingCC, chbx);
                                    OnCheckBoxStatusChanged(evtArgs);
                                }
                                else
                                {
                                    var evtArgs = new CheckBoxStatusChangedEventArgs(chbx, existingCC);
                                    OnCheckBoxStatusChanged(evtArgs);
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogErrMsg(ex);
                }
                finally
                {
                    // Reset in finally so that an exception cannot leave the handler permanently
                    // returning early.
                    selfUpdating = false;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnCheckBoxStatusChanged(CheckBoxStatusChangedEventArgs args)
        {
            CheckBoxStatusChanged?.Invoke(args);
        }

        /// <summary>
        /// Regular expression applied to a node's XPath; its first group yields the content control
        /// ID.
        /// </summary>
        private static string Pattern_XPath = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34530);

        private static bool selfUpdating;
        /// <summary>
        /// Inserts a rich-text group control holding two checkboxes, each followed by a locked
        /// label, records both under the group's ID, saves the status, maps both into the XML part
        /// and rehooks the document. It returns false with errMsg set, after one Undo, when any
        /// insertion step throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool InsertCheckboxGroup(Range range, string labelForCheck, string labelForUncheck, bool? checkStatus, out string errMsg)
        {
            using (new WordAppLockScreen())
            {
                var doc = range.Document;
                using (new TurnoffTrackVersion(doc))
                {
                    ContentControl chkchkbx = null;
                    ContentControl chkbx = null;
                    ContentControl chkGrp = null;

                    var ccs = new List<ContentControl>();
                    var rollback = false;
                    // Read before any edit, so the new entries are appended to the document's
                    // existing status.
                    var stat = CheckBoxStatus.GetFromDoc(doc, true);
                    // All control insertions happen inside this CustomRecord scope; on failure,
                    // one Document.Undo call follows once the scope has closed.
                    using (new CustomRecord(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34400)))
                    {
                        try
                        {
                            // innRange is the same object as range, so every SetRange below also
                            // moves the caller's range.
                            var innRange = range;
                            chkGrp = innRange.ContentControls.Add(WdContentControlType.wdContentControlRichText, innRange);
                            // Collapses the range one character past the group's start so the
                            // checkboxes are created inside the group control.
                            innRange.SetRange(chkGrp.Range.Start + 1, chkGrp.Range.Start + 1);
                            // checkStatus true ticks the first checkbox, false ticks the second,
                            // and null leaves both unticked.
                            chkchkbx = AddCheckbox(ref innRange, labelForCheck, checkStatus == true);

                            // A separator goes between the two checkbox-and-label pairs;
                            // InsertAfter extends the range over it, so the next line collapses to
                            // its end.
                            innRange.InsertAfter(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(8264));
                            innRange.SetRange(innRange.End, innRange.End);

                            chkbx = AddCheckbox(ref innRange, labelForUncheck, checkStatus == false);
                            // Whether GetPairedCheckbox and GetPairedCheckboxs find this group
                            // depends on this tag starting with the prefix they test.
                            chkGrp.Tag = string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34414), labelForCheck, labelForUncheck);


                            // Locking keeps the group control from being deleted as a whole.
                            chkGrp.LockContentControl = true;

                            errMsg = null;
                        }
                        catch (Exception ex)
                        {
                            rollback = true;
                            errMsg = ex.Message;
                            LogHelper.LogErrMsg(ex);
                        }
                    }

                    if (rollback)
                    {
                        // Called once, after the CustomRecord scope has closed, to revert the
                        // partial insertion.
                        range.Document.Undo();
                    }
                    else
                    {
                        // Reached only when both checkboxes exist; their IDs are recorded under
                        // the group ID before the status is saved.
                        ccs.Add(chkchkbx);
                        ccs.Add(chkbx);

                        var chkInfo = new CheckBoxStatus.CheckBoxInfo()
                        {
                            CCId = chkchkbx.ID,
                            IsChecked = chkchkbx.Checked,
                            GroupName = chkGrp.ID
                        };
                        stat.CheckBoxs.Add(chkInfo);
                        chkInfo = new CheckBoxStatus.CheckBoxInfo()
                        {
                            CCId = chkbx.ID,
                            IsChecked = chkbx.Checked,
                            GroupName = chkGrp.ID
                        };
                        stat.CheckBoxs.Add(chkInfo);
                        // The status is saved before AddMapToCC maps the controls, and
                        // AttachDocEvents runs last so the part's replace handler is attached for
                        // this document.
                        stat.SaveToWord(doc);
                        AddMapToCC(ccs, doc);

                        AttachDocEvents(doc);
                    }
                    return rollback == false;
                }
            }
        }
        /// <summary>
        /// Binds each control to its own node in the checkbox part, using the same XPath and prefix
        /// format the on-enter handler compares against, so controls mapped here count as already
        /// set up when entered later. Without a checkbox part, no control is mapped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddMapToCC(List<ContentControl> ccs, Document wordDoc)
        {
            using (new CustomRecord(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34446)))
            {
                var parts = wordDoc.CustomXMLParts.SelectByNamespace(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33486));
                var part = parts.FirstOrDefault();
                if (part == null)
                    return;

                foreach (var cc in ccs)
                {
                    var xPath = string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34106), cc.ID, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33850));
                    var xPfx = string.Format(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34174), e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(33850));
                    cc.XMLMapping.SetMapping(xPath, xPfx, part);
                }
            }
        }

        /// <summary>
        /// Inserts a hidden-appearance checkbox at range and a locked, hidden text control holding
        /// the label one character after it, then moves the caller's range one past the label. For
        /// example, a checkbox ending at 50 gets its label control at 51, and if that ends at 60
        /// the range collapses to 61 for the next insertion.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ContentControl AddCheckbox(ref Range range, string label, bool isChecked)
        {
            var cc = range.ContentControls.Add(WdContentControlType.wdContentControlCheckBox, range);
            cc.SetCheckedSymbol(0x221A, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34470));
            cc.SetUncheckedSymbol(0x25A1, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34470));
            cc.Appearance = WdContentControlAppearance.wdContentControlHidden;
            // Set after the symbols, so the checkbox shows the chosen checked or unchecked symbol.
            cc.Checked = isChecked;

            var rng2 = range.Duplicate;
            rng2.SetRange(cc.Range.End + 1, cc.Range.End + 1);
            var cc2 = rng2.ContentControls.Add(WdContentControlType.wdContentControlText, rng2);
            cc2.Range.Text = label;
            // The label control can be neither deleted nor edited, so the label text stays fixed.
            cc2.LockContentControl = true;
            cc2.LockContents = true;
            cc2.Appearance = WdContentControlAppearance.wdContentControlHidden;

            range.SetRange(cc2.Range.End + 1, cc2.Range.End + 1);
            return cc;
        }

        /// <summary>
        /// 获取配对的复选框，不能保证上下关系，也可能是左右一对
        /// 通过复选框 control content 的 .ParentContentControl 属性值是否为复选框组定义
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ContentControl GetPairedCheckbox(ContentControl checkbox)
        {
            // Returns the first checkbox other than the given one inside its parent group, and
            // only when the parent's tag starts with the group prefix; it returns null when
            // nothing is found and on any exception.
            try
            {
                using (var grp = checkbox.ParentContentControl)
                {
                    if (grp != null && !string.IsNullOrEmpty(grp.Tag) && grp.Tag.StartsWith(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(8116)))
                    {
                        foreach (ContentControl item in grp.Range.ContentControls)
                        {
                            // Compared by ID because the enumerated item and the argument are
                            // different proxy objects for the same control.
                            if (item.ID == checkbox.ID)
                                continue;
                            if (item.Type == WdContentControlType.wdContentControlCheckBox)
                            {
                                WordHelper.ResetParentObject(item, checkbox);
                                return item;
                            }
                        }
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 获取配对的复选框，不能保证上下关系，也可能是左右一对
        /// 通过复选框 control content 的 .ParentContentControl 属性值是否为复选框组定义
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<ContentControl> GetPairedCheckboxs(ContentControl checkbox)
        {
            // Handles two layouts: a group whose tag starts with the checkbox-group prefix, whose
            // other checkboxes are returned, and an inner group carrying the tag InsertCheckbox
            // sets, whose enclosing control must carry the tag InsertRadioButtons sets, so that
            // every other checkbox in the whole radio group is returned.
            var paired = new List<ContentControl>();
            try
            {
                using (var grp = checkbox.ParentContentControl)
                {
                    if (grp != null && !string.IsNullOrEmpty(grp.Tag))
                    {
                        if (grp.Tag.StartsWith(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(8116)))
                        {
                            foreach (ContentControl item in grp.Range.ContentControls)
                            {
                                if (item.ID == checkbox.ID)
                                    continue;
                                if (item.Type == WdContentControlType.wdContentControlCheckBox)
                                {
                                    WordHelper.ResetParentObject(item, checkbox);
                                    paired.Add(item);
                                }
                            }
                        }
                        else if (grp.Tag.StartsWith(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(12802)))
                        {
                            // 带可填写文本的复选框
                            var grpGrp = grp.ParentContentControl;
                            if (grpGrp != null)
                            {
                                // Only an enclosing control with the exact radio-group tag counts;
                                // otherwise the list stays empty.
                                if (grpGrp.Tag == e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34478))
                                {
                                    foreach (ContentControl item in grpGrp.Range.ContentControls)
                                    {
                                        if (item.ID == checkbox.ID)
                                            continue;
                                        if (item.Type == WdContentControlType.wdContentControlCheckBox)
                                        {
                                            WordHelper.ResetParentObject(item, checkbox);
                                            paired.Add(item);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                return paired;
            }
            catch
            {
                // On an exception, the checkboxes collected before the failure are still returned.
                return paired;
            }
        }

        /// <summary>
        /// 插入带输入框的复选框
        /// </summary>
        /// <param name="range">在指定范围内插入文本输入框</param>
        /// <param name="label">复选框标签</param>
        /// <param name="hasOtherInput">是否带其他输入</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ContentControl InsertCheckbox(Range range, string label, bool hasOtherInput)
        {
            using (new WordAppLockScreen())
            {
                var doc = range.Document;
                using (new TurnoffTrackVersion(doc))
                {
                    ContentControl chk = null;
                    ContentControl gcc = null;
                    using (new CustomRecord(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34400)))
                    {
                        try
                        {
                            var innRange = range;
                            gcc = innRange.ContentControls.Add(WdContentControlType.wdContentControlRichText, innRange);
                            innRange.SetRange(gcc.Range.Start + 1, gcc.Range.Start + 1);
                            // The checkbox is always created ticked; InsertRadioButtons overrides
                            // the state afterwards.
                            chk = AddCheckbox(ref innRange, label, true);

                            if (hasOtherInput)
                            {
                                // The text control stays deletable-locked but its contents remain
                                // editable, so the user can type into it.
                                var otherCC = innRange.ContentControls.Add(WdContentControlType.wdContentControlText);
                                otherCC.LockContentControl = true;
                                otherCC.LockContents = false;
                                otherCC.Tag = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34490);
                            }

                            // This tag is what GetPairedCheckboxs checks on a checkbox's parent to
                            // look for an enclosing radio group.
                            gcc.Tag = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(12802);
                        }
                        catch (Exception ex)
                        {
                            // Failures are only logged, with no undo; the returned control may be
                            // null or only partly filled.
                            LogHelper.LogErrMsg(ex);
                        }
                    }
                    // Returns the group control, which is null if its own insertion failed.
                    return gcc;
                }
            }
        }

        /// <summary>
        /// 插入单选按钮组
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool InsertRadioButtons(Range range, Dictionary<string, bool> labelCheckStatusDic, out string errMsg)
        {
            using (new WordAppLockScreen())
            {
                var doc = range.Document;

                using (new TurnoffTrackVersion(doc))
                {
                    ContentControl grp = null;

                    var ccs = new List<ContentControl>();
                    var rollback = false;
                    var stat = CheckBoxStatus.GetFromDoc(doc, true);
                    using (new CustomRecord(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34516)))
                    {
                        try
                        {
                            var innRange = range; // constrain the positon of cc group insertion
                            grp = innRange.ContentControls.Add(WdContentControlType.wdContentControlRichText, innRange);
                            innRange.SetRange(grp.Range.Start + 1, grp.Range.Start + 1);

                            var i = 0;
                            foreach (var pair in labelCheckStatusDic)
                            {
                                // word content control of type  wdControlCheckBox can not be nested again
                                var innerGrp = InsertCheckbox(innRange, pair.Key, false);
                                // Only the first checkbox inside each inner group is taken; it
                                // gets the entry's value and is queued for recording and mapping.
                                foreach (ContentControl cc in innerGrp.Range.ContentControls)
                                {
                                    if (cc.Type == WdContentControlType.wdContentControlCheckBox)
                                    {
                                        cc.Checked = pair.Value;
                                        ccs.Add(cc);
                                        break;
                                    }
                                }
                                // The next entry starts one character after the end of the inner
                                // group just inserted.
                                innRange.SetRange(innerGrp.Range.End + 1, innerGrp.Range.End + 1);

                                i++;
                                // Separators go only between entries: with three labels, one
                                // follows the first group and one the second, and none follows the
                                // last.
                                if (i != labelCheckStatusDic.Count)
                                {
                                    innRange.InsertAfter(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(8264));
                                    innRange.SetRange(innRange.End, innRange.End);
                                }
                            }

                            // GetPairedCheckboxs compares the parent control's tag with this exact
                            // value to recognise a radio group.
                            grp.Tag = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(34478);
                            errMsg = null;
                        }
                        catch (Exception ex)
                        {
                            rollback = true;
                            errMsg = ex.Message;
                            LogHelper.LogErrMsg(ex);
                        }
                    }

                    if (rollback)
                    {
                        range.Document.Undo();
                    }
                    else
                    {
                        foreach (var cc in ccs)
                        {
                            // Every checkbox is recorded under the outer group's ID, so ticking
                            // any one of them unticks the others.
                            var chkInfo = new CheckBoxStatus.CheckBoxInfo()
                            {
                                CCId = cc.ID,
                                IsChecked = cc.Checked,
                                GroupName = grp.ID
                            };
                            stat.CheckBoxs.Add(chkInfo);
                        }
                        stat.SaveToWord(doc);
                        // A mapping failure only sets errMsg; the method still rehooks the
                        // document and returns true.
                        try
                        {
                            AddMapToCC(ccs, doc);
                        }
                        catch (Exception ex)
                        {
                            errMsg = ex.Message;
                        }
                        AttachDocEvents(doc);
                    }
                    return rollback == false;
                }
            }
        }
    }
}
