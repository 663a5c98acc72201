/*
 * Keeps yes/no checkbox pairs in a Word report consistent with their linked value cells, and
 * converts two-entry yes/no dropdowns into such pairs. RegisterEvent hooks the report's root
 * custom XML part in the active document, and in each opened or new document. When a checkbox's
 * Hidden node is set to true, the handler unchecks the box's siblings. It then uses the XbrlRule
 * links to hide or restore a linked cell through SetLinkToCCSuitable, and reverts the boxes if
 * that fails. SwitchToCheckbox builds the pairs, moves mapping, rule and status data to the new
 * controls, binds them to the XML part and re-hooks the event. The static selfUpdating flag is
 * shared by all documents and stops the handler from reacting to edits this code makes itself.
 */
using IxlaLix.ReportSystem.Common;
using IxlaLix.ReportSystem.Common.Entity;
using IxlaLix.ReportSystem.Common.Helper;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using NetOffice.WordApi.Enums;
using Constants = IxlaLix.ReportSystem.WordAddinCommon.Constants;
using System.Windows.Forms;
using System.IO;
using XBRLKernel;
using System.Runtime.CompilerServices;
namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class CheckBoxHandler
    {
        static string Pattern_XPath = @"\/rpt_root\/rule_relation\/RelationInfo\[@ccid='(.*?)'\]\/Hidden\[1\]";
        #region Event
        /// <summary>
        /// Hooks the document that is already active now, because the open and new-document events
        /// only fire for documents that arrive later.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterEvent(NetOffice.WordApi.Application app)
        {
            LogHelperLocator.LogHelper.LogDebugMsg("为前Document绑定事件...");
            var doc = WordHelper.TryGetActiveWordDocument(app);
            if(doc!=null)
            {
                AttachDocEvents(doc);
            }
            // Later documents reach the same AttachDocEvents through these two handlers.
            app.DocumentOpenEvent += Application_DocumentOpenEvent;
            app.NewDocumentEvent += Application_NewDocumentEvent;
        }

        /// <summary>
        /// A newly created document gets the same XML-part hook as an opened one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Application_NewDocumentEvent(Document doc)
        {
            AttachDocEvents(doc);
        }

        /// <summary>
        /// Stays true while the node handler or SwitchToCheckbox is editing.
        /// Part_NodeAfterReplaceEvent returns at once while it is set, so the handler's own XML
        /// write-backs do not trigger it again. Both methods clear it in a finally block.
        /// </summary>
        static bool selfUpdating = false;
        /// <summary>
        /// The document's path is read only for the log line. A failure while reading it is
        /// swallowed so that the hook is still attached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Application_DocumentOpenEvent(Document doc)  //document 参数从COM获取,参数计数加1
        {
            try
            {
                LogHelperLocator.LogHelper.LogInfoMsg("文档被打开.", ((_Document)doc).FullName, doc.GetHashCode());
            }catch
            {

            }
            AttachDocEvents(doc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void AttachDocEvents(Document doc)
        {
            try
            {
                doc = WordHelper.DuplicateDocProxy(doc); //parent doc 增加引用计数，待引用计数清零时销毁
                // Only the first custom XML part in Constants.RootNameSpace is hooked. A document
                // without such a part gets no handler, and the debug line below is logged anyway.
                CustomXMLPart cp = ((_CustomXMLParts)((NetOffice.WordApi._Document)doc).CustomXMLParts).SelectByNamespace(Constants.RootNameSpace).FirstOrDefault();
                if (cp != null)
                {
                    // Unsubscribing before subscribing means that a second call on the same part
                    // object, such as the one at the end of SwitchToCheckbox, does not run the
                    // handler twice for one change.
                    cp.NodeAfterReplaceEvent -= new CustomXMLPart_NodeAfterReplaceEventHandler(Part_NodeAfterReplaceEvent);
                    cp.NodeAfterReplaceEvent += new CustomXMLPart_NodeAfterReplaceEventHandler(Part_NodeAfterReplaceEvent);
                }
                LogHelperLocator.LogHelper.LogDebugMsg("注册XML文件节点更新事件");
            }catch(Exception ex)
            {
                // Errors are only logged, so a failure leaves the document without the hook but
                // does not interrupt opening or conversion.
                LogHelperLocator.LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// Handles a replaced node in the root XML part. It acts only when the new node's XPath
        /// matches Pattern_XPath and its value parses as true. Every other replacement passes
        /// through untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Part_NodeAfterReplaceEvent(CustomXMLNode OldNode, CustomXMLNode NewNode, bool InUndoRedo)
        {
            // Re-entrancy guard: changes made below, or by SwitchToCheckbox, return here
            // immediately.
            if (selfUpdating)
                return;
            // The two node proxies are disposed when the handler ends, including on the early
            // return for an XBRL import.
            using(OldNode)
            using(NewNode)
            {
                var doc = OldNode.OwnerDocument as Document;
                // During an XBRL import, node changes are left as they are.
                if (ImportXbrlFunc.IsImportingXbrl)
                    return;
                try
                {
                    // Set before any document edit, so that unchecking siblings below cannot
                    // re-enter this handler.
                    selfUpdating = true;
                    var xpath = NewNode.XPath;
                    var newValue = NewNode.NodeValue;
                    var m = Regex.Match(xpath, Pattern_XPath);
                    bool newHidded;
                    // bool.TryParse ignores case, so "True" and "true" both act. "false", an empty
                    // value or any non-boolean text does nothing.
                    if (m.Success && bool.TryParse(newValue, out newHidded) && newHidded)
                    {
                        var ccid = m.Groups[1].Value;
                        var checkboxs = CheckBoxStatus.GetFromDoc(doc, false);
                        // The id must already be listed in the checkbox status. An unknown
                        // checkbox is ignored.
                        var existing = checkboxs.CheckBoxs.FirstOrDefault(c => c.CCId == ccid);
                        if (existing != null)
                        {
                            // Live controls keyed by id, used to change sibling boxes and the
                            // current box.
                            var ccs = WordHelper.GetAllContentControlsDic(doc);
                            existing.IsChecked = newHidded;
                            var x = new XbrlRule(doc);
                            //当隐藏单元格的时候
                            var targetLink = x.RulerLinks.FirstOrDefault(l => l.FromCC == ccid);
                            // True when the checked box itself is the link source.
                            // SwitchToCheckbox moves a link to the first box of a pair, so
                            // checking that box restores the target cell (suit = true), while
                            // checking the other box hides it (suit = false).
                            var isCoverValuePage = targetLink != null; //是否是在值页修改的数据
                            // Siblings share GroupName, which SwitchToCheckbox sets to the first
                            // box's id for both entries of a pair.
                            var otherCheckboxs = checkboxs.CheckBoxs.Where(c => c.GroupName == existing.GroupName && c.CCId != existing.CCId);
                            ContentControl otherCheckbox = null;
                            foreach (var otherCc in otherCheckboxs)
                            {
                                // A sibling is unchecked in the document only when the status
                                // marks it as checked and its control still exists. otherCheckbox
                                // then keeps the last such control for the revert below.
                                if (otherCc.IsChecked && ccs.TryGetValue(otherCc.CCId, out otherCheckbox))
                                    otherCheckbox.Checked = false;
                                // When the checked box has no link of its own, the first sibling
                                // with a link supplies it. isCoverValuePage stays false in that
                                // case, so the target is hidden.
                                if (targetLink == null)
                                {
                                    targetLink = x.RulerLinks.FirstOrDefault(l => l.FromCC == otherCc.CCId);
                                }
                            }
                            if (targetLink != null)
                            {
                                // A false result means the user declined or the switch failed. The
                                // current box is then unchecked and the previously checked sibling
                                // is checked again, which restores the state from before the
                                // click.
                                if (!SetLinkToCCSuitable(doc, targetLink.ToCC, isCoverValuePage, x))
                                {
                                    ContentControl currentCheckboxCC;
                                    if (ccs.TryGetValue(ccid, out currentCheckboxCC))
                                        currentCheckboxCC.Checked = false;
                                    otherCheckbox.Checked = true;
                                }
                            }
                        }
                    }
                }catch(Exception)
                {
                }
                finally
                {
                    // Cleared in finally, so an exception swallowed by the empty catch does not
                    // leave the handler disabled for good.
                    selfUpdating = false;
                }
            }
        }
        //在删除单元格前执行,已经失去数据绑定信息
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool AlertBeforeHide(ContentControl targetCC)
        {
            // Returns true to let a hide go ahead. It always proceeds during an XBRL import.
            if (ImportXbrlFunc.IsImportingXbrl)
                return true;
            using (var deletingCCRange = targetCC.Range)
            {
                // Asks only when some content control inside the cell shows real content instead
                // of placeholder text. Yes continues and No cancels. A cell showing only
                // placeholders is hidden without a prompt.
                if (deletingCCRange.ContentControls.Any(c => !c.ShowingPlaceholderText))
                {
                    if (System.Windows.MessageBox.Show("即将合并单元格内的数据将被丢弃,继续的话数据源将会报错的,确认要切换到附信息页吗?", "警告", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes)
                        return true;
                    return false;
                }
                return true;
            }
        }
        #endregion
        #region API
        //遍历所有的content-control,检查是不是是和选项,进行
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SwitchToCheckbox(Document wordDoc, out int errorCount, out int succeedCount)
        {
            // Rewrites every combo box or dropdown that is mapped to a non-tuple ItemMapping and
            // has exactly the entries "是"/"否" or "是的"/"没有". Each becomes a locked rich-text group
            // holding two labelled checkboxes. errorCount counts conversions that failed and were
            // undone; succeedCount counts those that completed.
            try
            {
                // Both flags stay set for the whole run, including the saves at the end. The
                // finally block clears them even when an exception escapes.
                selfUpdating = true;
                errorCount = 0;
                succeedCount = 0;
                ForbidContentControlAddFunc.TurnOff = true;
                // Mapping, rule and status are loaded once and changed in memory for each
                // converted control. They are written back only when at least one conversion
                // succeeded.
                var xbrlMapping = new XbrlMapping(wordDoc);
                var xbrlRule = new XbrlRule(wordDoc);
                var status = CheckBoxStatus.GetFromDoc(wordDoc, true);
                var allCcs = WordHelper.GetAllContentControls(wordDoc);
                // The screen lock and the tracking switch cover every edit in the loop and the
                // saves, and are restored on dispose.
                using (new WordAppLockScreen())
                using (new TurnoffTrackVersion(wordDoc))
                {
                    var application = wordDoc.Application;
                    var addedCCs = new List<ContentControl>();
                    foreach (var cc in allCcs)
                    {
                        try
                        {
                            if (cc.Type == WdContentControlType.wdContentControlComboBox || cc.Type == WdContentControlType.wdContentControlDropdownList)
                            {
                                //检查字段是否为两个互斥选项
                                var itemMapping = xbrlMapping.FindMappingByCC(cc.ID) as ItemMapping;
                                // Tuple-bound mappings and controls without a mapping are skipped.
                                if (itemMapping != null && string.IsNullOrEmpty(itemMapping.TupleId))
                                {
                                    using (var items = cc.DropdownListEntries)
                                    {
                                        if (items.Count == 2)
                                        {
                                            // Dropdown entries are indexed from 1, so these are
                                            // the first and second entries.
                                            var item1 = items[1].Text;
                                            var item2 = items[2].Text;
                                            if ((item1 == "是" && item2 == "否") || (item1 == "是的" && item2 == "没有"))
                                            {
                                                //是互斥选项,替换成"是"一个checkbox,"否"一个checkbox
                                                var checkedFlag = cc.ShowingPlaceholderText ? (bool?)null : (cc.Range.Text == item1 ? true : false);
                                                // This range keeps pointing at the old text after
                                                // the control is removed and serves as the anchor
                                                // for the new controls.
                                                var oldCC = cc.Range;
                                                ContentControl tmpCC1 = null;
                                                ContentControl tmpCC2 = null;
                                                bool hasErr = false;
                                                //转checkbox操作必须位于撤销操作的后面
                                                using (new CustomRecord(CustomRecordType.SelectOptionParaCheckBox))
                                                {
                                                    cc.LockContentControl = false;
                                                    // Delete(false) removes only the control and leaves
                                                    // its text inside oldCC, which is deleted later at
                                                    // the end of the insert.
                                                    cc.Delete(false);
                                                    //删除开始位置文档上的文字段落标记
                                                    using (var ccParagraph = oldCC.Paragraphs[1].Range)
                                                    {
                                                        var ccInParagraph = ccParagraph.ContentControls.FirstOrDefault();
                                                        if (ccInParagraph != null && ccInParagraph.Type == WdContentControlType.wdContentControlCheckBox)
                                                        {
                                                            ccInParagraph.LockContentControl = false;
                                                            ccInParagraph.Delete(true);
                                                        }
                                                        else
                                                        {
                                                            if (ccInParagraph != null && (ccInParagraph.Type == WdContentControlType.wdContentControlRichText || ccInParagraph.Type == WdContentControlType.wdContentControlText) && ccInParagraph.Range.Text == "\r")
                                                            {
                                                                ccInParagraph.LockContentControl = false;
                                                                ccInParagraph.Delete(true);
                                                            }
                                                            else
                                                            {
                                                                //查找包含的整行
                                                                ccParagraph.Start = oldCC.Start - 1;
                                                                ccParagraph.End = oldCC.Start;
                                                                if (ccParagraph.Text == "\r")
                                                                {
                                                                    ccParagraph.Delete();
                                                                }
                                                            }
                                                        }
                                                    }
                                                    //开始操作
                                                    var placeholderStart = wordDoc.Range(oldCC.End, oldCC.End);
                                                    try
                                                    {
                                                        var ccGroup = wordDoc.ContentControls.Add(WdContentControlType.wdContentControlRichText, placeholderStart);
                                                        // The insertion point moves one position past the
                                                        // group's range start, so the checkboxes are placed
                                                        // inside the group.
                                                        placeholderStart = wordDoc.Range(ccGroup.Range.Start + 1, ccGroup.Range.Start + 1);
                                                        // AddCheckbox moves placeholderStart past each
                                                        // label, so the space and the second
                                                        // checkbox-and-label pair follow the first pair.
                                                        tmpCC1 = AddCheckbox(ref placeholderStart, item1, checkedFlag == true ? true : false);
                                                        placeholderStart.InsertAfter(" ");
                                                        placeholderStart = wordDoc.Range(placeholderStart.End, placeholderStart.End);
                                                        tmpCC2 = AddCheckbox(ref placeholderStart, item2, checkedFlag == false ? true : false);
                                                        // Tagging and locking the group closes the pair.
                                                        // GetPairedCheckbox later finds the sibling through
                                                        // this parent control.
                                                        ccGroup.Tag = Constants.BradaDex;
                                                        ccGroup.LockContentControl = true;
                                                        // The old dropdown text is removed last. Any
                                                        // exception in this block is logged and marks the
                                                        // conversion as failed.
                                                        oldCC.Delete();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        hasErr = true;
                                                        LogHelperLocator.LogHelper.LogErrMsg(ex);
                                                    }
                                                }
                                                // A failed conversion is counted, undone and
                                                // skipped, with no change to the status, mapping or
                                                // rules.
                                                if (hasErr)
                                                {
                                                    errorCount++;
                                                    wordDoc.Undo();
                                                    continue;
                                                }
                                                // Collected so that AddMapToCC can bind all new
                                                // boxes after the loop.
                                                addedCCs.Add(tmpCC1);
                                                addedCCs.Add(tmpCC2);
                                                //执行成功,修改status                                              
                                                var checkbox1 = new CheckBoxStatus.CheckBoxInfo()
                                                {
                                                    CCId = tmpCC1.ID,
                                                    IsChecked = tmpCC1.Checked,
                                                    GroupName = tmpCC1.ID
                                                };
                                                status.CheckBoxs.Add(checkbox1);
                                                var checkbox2 = new CheckBoxStatus.CheckBoxInfo()
                                                {
                                                    CCId = tmpCC2.ID,
                                                    IsChecked = tmpCC2.Checked,
                                                    GroupName = tmpCC1.ID
                                                };
                                                status.CheckBoxs.Add(checkbox2);
                                                // The field mapping moves from the dropdown's id to
                                                // the first checkbox and keeps its element, context,
                                                // tuple, unit and decimals.
                                                xbrlMapping.ItemMappings.Remove(itemMapping);
                                                xbrlMapping.AddItemMapping(tmpCC1.ID, itemMapping.EleName, itemMapping.ContextId, itemMapping.TupleId, itemMapping.Unit, itemMapping.Decimals);
                                                // A rule link that started at the old dropdown now
                                                // starts at the first checkbox. That makes the "是"
                                                // box the link source the node handler tests.
                                                var link = xbrlRule.RulerLinks.FirstOrDefault(l => l.FromCC == itemMapping.CCid);
                                                if (link != null)
                                                {
                                                    link.FromCC = tmpCC1.ID; //更改title link为第一个checkbox
                                                }
                                                succeedCount++;

                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception outside the undo path is logged and the loop continues
                            // with the next control.
                            LogHelperLocator.LogHelper.LogErrMsg(ex);
                        }
                    }
                    // Nothing is saved or rebound when no control was converted.
                    if (succeedCount > 0)
                    {
                        xbrlMapping.SaveToWord(wordDoc);
                        xbrlRule.SaveToWord(wordDoc);
                        status.SaveToWord(wordDoc);
                        // Binding runs after status.SaveToWord, so the part already holds the
                        // saved status when the controls are mapped to it.
                        AddMapToCC(addedCCs, wordDoc); //为checkbox添加 XML mapping
                        // Re-hooks the root part once the saves are done.
                        AttachDocEvents(wordDoc);
                    }
                }
            }
            finally
            {
                ForbidContentControlAddFunc.TurnOff = false;
                selfUpdating = false;
            }
        }
        /// <summary>
        /// Maps each new checkbox to a node built from Constants.CheckBoxStatusTemplate, formatted
        /// with the box's id and the report namespace, under the root and rule-relation nodes.
        /// Nothing is bound when the document has no root-namespace part.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void AddMapToCC(List<ContentControl> ccs, Document wordDoc)
        {
            CustomXMLPart part = ((_CustomXMLParts)((NetOffice.WordApi._Document)wordDoc).CustomXMLParts).SelectByNamespace(Constants.RootNameSpace).FirstOrDefault();
            if (part != null)
            {
                //添加 XML mapping
                foreach (var cc in ccs)
                {
                    string xPath = string.Format("/" + Constants.RootNodeName + "/" + XBRLKernel.XmlConstants.RulerRelation + "/" + Constants.CheckBoxStatusTemplate, cc.ID, Constants.ReportXmlNamespace);
                    string prefixMappings = string.Format(Constants.ReportPrefixMappingTemplate, Constants.ReportXmlNamespace);
                    cc.XMLMapping.SetMapping(xPath, prefixMappings, part);
                }
            }
        }

        /// <summary>
        /// Inserts a locked checkbox with hidden appearance at range, with its glyphs set as
        /// Wingdings character codes. A locked, read-only text control holding the label follows
        /// it. range is then moved by ref to one position past the label, so the caller can keep
        /// inserting there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static ContentControl AddCheckbox(ref Range range, string label, bool isChecked)
        {
            var doc = range.Document;
            var checkbox = doc.ContentControls.Add(WdContentControlType.wdContentControlCheckBox, range);
            checkbox.SetCheckedSymbol(8730, "Wingdings");
            checkbox.SetUncheckedSymbol(9633, "Wingdings");
            checkbox.LockContentControl = true;
            checkbox.Appearance = WdContentControlAppearance.wdContentControlHidden;
            checkbox.Checked = isChecked;
            // The label starts one position past the checkbox range end, so that it lands outside
            // the checkbox control.
            var labelStart = checkbox.Range.End + 1;
            var ccLabel = doc.ContentControls.Add(WdContentControlType.wdContentControlText, doc.Range(labelStart, labelStart));
            ccLabel.Range.Text = label;
            ccLabel.LockContentControl = true;
            ccLabel.LockContents = true;
            ccLabel.Appearance = WdContentControlAppearance.wdContentControlHidden;
            range = doc.Range(ccLabel.Range.End + 1, ccLabel.Range.End + 1);
            return checkbox;
        }

        /// <summary>
        /// Returns another checkbox under the same parent control as the given one. It returns null
        /// when there is no parent, no other checkbox, or when any call throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ContentControl GetPairedCheckbox(ContentControl checkbox)
        {
            try
            {
                using (var group = checkbox.ParentContentControl)
                {
                    if (group != null)
                    {
                        foreach (ContentControl cc in group.Range.ContentControls)
                        {
                            if (cc.ID != checkbox.ID && cc.Type == WdContentControlType.wdContentControlCheckBox)
                            {
                                //转移讯息到两一个checkbox
                                cc.ParentObject.RemoveChildObject(cc);
                                checkbox.AddChildObject(cc);
                                cc.ParentObject = checkbox;
                                return cc;
                            }
                        }
                    }
                    return null;
                }
            }catch
            {
                return null;
            }
        }

        /// <summary>
        /// With suit false, it hides cell toCCId after AlertBeforeHide. With suit true, it rebuilds
        /// the cell from the template building block named toCCId at the bookmark for that id. It
        /// returns false only when the user declines, no template is found or an exception occurs.
        /// A missing cell, bookmark or building block still yields true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool SetLinkToCCSuitable(Document doc, string toCCId, bool suit, XbrlRule xbrlRule)
        {
            try
            {
                using (new ProcessTimer(LogHelperLocator.LogHelper, "切换单元格显示 ", 0))
                using (new WordAppLockScreen())
                using (doc = WordHelper.DuplicateDocProxy(doc))
                {
                    var ccdic = WordHelper.GetAllContentControlsDic(doc);
                    if (!suit) //从可见切换到不可见
                    {
                        ContentControl cc = (null);
                        // When the target cell is absent there is nothing to hide, and true is
                        // returned.
                        if (ccdic.TryGetValue(toCCId, out cc))
                        {
                            if(!AlertBeforeHide(cc)) //用户选择不迁移数据,为了防止数据丢失，隐藏操作终止
                                return false;
                            SwitchOptionParaFunc.SetLinkToCCSuitable(cc, suit);
                        }
                    }
                    else //从不可见切换到可见
                    {
                        // An id still present among the controls means the cell is already
                        // visible.
                        if (ccdic.ContainsKey(toCCId)) //如果已经可见,无需重新添加
                        {
                            LogHelperLocator.LogHelper.LogInfoMsg("独立的值页单元格已经可见,无需重复添加", toCCId);
                            return true;
                        }
                        DocumentContext dc = DocumentContext.GetContext(doc);
                        // The template is first looked up among loaded templates whose full name
                        // contains the configured file name. Failing that, it is attached from the
                        // ReportData folder under the program location.
                        var subDoc = doc.Application.Templates.FirstOrDefault(t => t.FullName.Contains(dc.ReportConfig.WordTemplateFileName));
                        if (subDoc == null)
                        {
                            doc.AttachedTemplate = Path.Combine(ApplicationHelper.GetProgramLocation(), "ReportData", dc.ReportConfig.WordTemplateFileName);
                            subDoc = doc.AttachedTemplate as Template;
                        }
                        if (subDoc == null)
                        {
                            MessageBox.Show("打开子DOC(模版)的时候出错,项目或者vsto程序文件可能已经损坏,请联系维护人员.");
                            return false;
                        }
                        Range bookmarkRange = null;
                        // The bookmark range is moved under the document proxy so that it survives
                        // disposal of the bookmarks collection. Only then is the bookmark deleted.
                        // Any failure leaves bookmarkRange null.
                        try
                        {
                            using (var bookmarks = doc.Bookmarks)
                            {
                                var bookmark = bookmarks[Constants.SuitableValueCellBookmarkPrefix + toCCId];
                                bookmarkRange = bookmark.Range;
                                bookmarkRange.ParentObject.RemoveChildObject(bookmarkRange);
                                doc.AddChildObject(bookmarkRange);
                                bookmarkRange.ParentObject = doc;
                                bookmark.Delete();
                            }
                        }
                        catch
                        { }
                        BuildingBlock buildingBlock = null;
                        try
                        {
                            // A missing entry leaves buildingBlock null, so nothing is inserted.
                            buildingBlock = subDoc.BuildingBlockEntries[toCCId];
                        }
                        catch { }
                        if (buildingBlock != null&&bookmarkRange!=null)
                        {
                            XbrlRule subRuleRel = XbrlUtils.TryGetRulerFromDocTemplate(dc.ReportConfig); //获取子文件规则信息
                            // Read before the insert, so the check reflects the document as it
                            // was.
                            bool hasRelation = ContentControlRelationFunc.IsContentControlRelation(doc);
                            var insertRange = buildingBlock.Insert(bookmarkRange, true); //直接使用bookmark位置,存在book被过到整行标记的问题,使用此过程中需要修正位置
                            using (new ProcessTimer(LogHelperLocator.LogHelper, "复制子单元格(根据模版)", 0))
                            //克隆建立之间的映射关系
                            foreach (ContentControl cc in insertRange.ContentControls)
                            {
                                // Adding each inserted control here lets the conflict check below
                                // treat it as present.
                                ccdic[cc.ID] = cc;
                                // A link already in the document wins. Otherwise the template's
                                // link is used: a document link to the same ToCC whose source no
                                // longer exists is retargeted to the new control, and when there
                                // is none, the template link is added. The rule is saved after
                                // each such change.
                                RulerLink relLink = xbrlRule.RulerLinks.FirstOrDefault(l => l.FromCC == cc.ID); //插入从单元格
                                if (relLink == null)
                                {
                                    relLink = subRuleRel.RulerLinks.FirstOrDefault(l => l.FromCC == cc.ID);
                                    if (relLink != null)
                                    {
                                        RulerLink cLink = xbrlRule.RulerLinks.FirstOrDefault(r => r.ToCC == relLink.ToCC && !ccdic.ContainsKey(r.FromCC));
                                        if (cLink != null) //如果存在冲突链接
                                        {
                                            cLink.FromCC = cc.ID;
                                        }
                                        else
                                        {
                                            xbrlRule.RulerLinks.Add(relLink);
                                        }
                                        xbrlRule.SaveToWord(doc);
                                    }
                                }
                                // Only controls with a link are wired as value cells. Inserted
                                // controls without one are left as plain content.
                                if (relLink != null) //只复制有映射关系的元素
                                {
                                    //作为值从单元格,不是in out但只接回复依赖对象,建立从单元格到隐藏依赖对象和TitleLink的关系
                                    SwitchOptionParaFunc.SetLinkFromCCSuitable(cc, true);
                                    SwitchOptionParaFunc.UpdateLinkPara(cc, false, false, subRuleRel);
                                }
                            }
                            // Mappings missing after the insert are merged from the template. The
                            // order mapping is refreshed only when the document already had
                            // relations.
                            XbrlUtils.MergeMissingMappingFromTemplate(doc);
                            if (hasRelation)
                            {
                                //文档已有数据关系配置不用顾忌,用值页排序规则
                                ContentControlRelationFunc.UpdateCCMapping(doc);//修正排序的匹配关系
                            }
                            //修改视图:删除后的值页更改为附信息编辑页
                            var deteleInfo = DeteleViewInfo.GetCommentInfo(doc);
                            if (deteleInfo == null)
                                deteleInfo = new DeteleViewInfo();
                            var view = deteleInfo.DeteleViews.FirstOrDefault(r => r.Id == toCCId);
                            deteleInfo.DeteleViews.Remove(view);
                            DeteleViewInfo.SaveToDoc(doc, deteleInfo);
                            DelesFunc.UpdateView(doc);
                        }
                        else
                        {
                            // The message appears only when the bookmark is missing. A missing
                            // building block with the bookmark present returns true without a
                            // message.
                            if(bookmarkRange==null)
                                MessageBox.Show("模版中没有为CC配置BookMark,csp或者word模版可能已经损坏,请联系维护人员。");
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as false, which makes the node handler revert the
                // checkbox states.
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                return false;
            }
        }
        #endregion
    }
}
