/*
 * Shows a task pane of guidance for the Word content control that holds the caret, built from the
 * document's XBRL mapping, taxonomy and prompt settings. Register must run first to supply the
 * add-in, its application proxy and the pane control type. Update then records a document's on/off
 * state in showPromptDic and hooks or unhooks that document's content control enter and exit
 * events. Entering a control runs ShowPrompt, which collects placeholder text, element attributes
 * and a prompt found by climbing the presentation hierarchy, then sends them to the pane control;
 * exiting clears the pane. GetTaskPane creates panes per window on first use, and when a pane's
 * window is gone the pane is deleted and its document's handlers are removed.
 */
using PRILATO.Common.WordAddin;
using IxlaLix.ReportSystem;
using ExportXML;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.OfficeApi.Enums;
using System.Runtime.CompilerServices;
using XBRLKernel;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    class ContentControlPromptFunc
    {
        /// <summary>
        /// Lock used only by Update and IsShowingPrompt; the event handlers read the same static
        /// dictionaries without taking it.
        /// </summary>
        static object syncObj = new object();
        /// <summary>
        /// One pane per Word window. Lookups scan the entries and compare each key with == inside a
        /// try, so an entry whose comparison throws is skipped instead of failing the lookup.
        /// </summary>
        static Dictionary<Window, CustomTaskPane> taskPanes = new Dictionary<Window, CustomTaskPane>();
        /// <summary>
        /// 当前显示文档
        /// </summary>
        static Dictionary<Document, bool> showPromptDic = new Dictionary<Document, bool>();
        /// <summary>
        /// Pane to the document it was created for; used when the pane's window disappears, to
        /// detach that document's event handlers.
        /// </summary>
        static Dictionary<CustomTaskPane, Document> taskPaneDocMapping = new Dictionary<CustomTaskPane, Document>();

        /// <summary>
        /// Set by Register; every other method assumes Register has already run.
        /// </summary>
        static WordAddinBase wordAddin = null;
        static Application wordApp = null;
        static Type taskpaneType = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Register(WordAddinBase addin, Type paneType)
        {
            wordAddin = addin;
            wordApp = addin.Application.Application;
            taskpaneType = paneType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Unregister()
        {
            // Only the application proxy is disposed; the dictionaries and panes are left
            // untouched.
            if (wordApp != null)
                wordApp.Dispose();
        }

        /// <summary>
        /// 更新显示状态
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="showPrompt"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(Document wordDoc, bool showPrompt)
        {
            lock (syncObj)
            {
                // UpdateDic must come first: UpdateDoc finds the document by searching
                // showPromptDic, and without an entry it would only hide the pane.
                UpdateDic(wordDoc, showPrompt);
                UpdateDoc(wordDoc, showPrompt);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsShowingPrompt(Document wordDoc)
        {
            lock (syncObj)
            {
                // Linear scan with == instead of a keyed lookup. An unknown document is added with
                // false, so its first query also registers it.
                foreach (var item in showPromptDic)
                {
                    try
                    {
                        if (item.Key == wordDoc)
                        {
                            return item.Value;
                        }

                    }
                    catch { }
                }

                // The stored key is the proxy returned by WordHelper0.DuplicateDocProxy, not the
                // caller's argument.
                var doc = WordHelper0.DuplicateDocProxy(wordDoc);
                showPromptDic.Add(doc, false);

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateDic(Document wordDoc, bool showPrompt)
        {
            bool isFind = false;

            foreach (var item in showPromptDic)
            {
                try
                {
                    if (item.Key == wordDoc)
                    {
                        // The loop breaks right after this write, so the enumerator never advances
                        // over a dictionary it has just changed.
                        showPromptDic[item.Key] = showPrompt;
                        isFind = true;
                        break;
                    }

                }
                catch { }
            }

            if (!isFind)
            {
                var doc = WordHelper0.DuplicateDocProxy(wordDoc);
                showPromptDic.Add(doc, showPrompt);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateDoc(Document wordDoc, bool showPrompt)
        {
            Document toUpdatecDoc = null;
            // Null when the document is not recorded or when the comparison throws.
            try { toUpdatecDoc = showPromptDic.Keys.FirstOrDefault(k => k == wordDoc); } catch { }

            // Fetched before the branch, so a pane may be created for the document's active window
            // even when it is only going to be hidden.
            var taskPane = GetTaskPane(wordDoc);

            //关闭文档的记录未找到
            if (toUpdatecDoc == null)
            {
                taskPane.Visible = false;
            }
            else if (showPrompt)
            {
                // Each handler is removed before it is added, so repeated Update(doc, true) calls
                // do not stack duplicate subscriptions.
                toUpdatecDoc.ContentControlOnExitEvent -= new NetOffice.WordApi.Document_ContentControlOnExitEventHandler(doc_ContentControlOnExitEvent);
                toUpdatecDoc.ContentControlOnExitEvent += new NetOffice.WordApi.Document_ContentControlOnExitEventHandler(doc_ContentControlOnExitEvent);

                toUpdatecDoc.ContentControlOnEnterEvent -= new NetOffice.WordApi.Document_ContentControlOnEnterEventHandler(doc_ContentControlOnEnterEvent);
                toUpdatecDoc.ContentControlOnEnterEvent += new NetOffice.WordApi.Document_ContentControlOnEnterEventHandler(doc_ContentControlOnEnterEvent);

                // A control that already holds the selection raises no enter event, so its prompt
                // is shown at once.
                ShowPromptForSelection();
            }
            else
            {
                toUpdatecDoc.ContentControlOnExitEvent -= new NetOffice.WordApi.Document_ContentControlOnExitEventHandler(doc_ContentControlOnExitEvent);
                toUpdatecDoc.ContentControlOnEnterEvent -= new NetOffice.WordApi.Document_ContentControlOnEnterEventHandler(doc_ContentControlOnEnterEvent);

                taskPane.Visible = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void doc_ContentControlOnExitEvent(ContentControl ContentControl, ref bool Cancel)
        {
            // While screen updating is off, exits are ignored and the pane keeps its contents.
            if (wordApp.ScreenUpdating == false)
                return;

            try
            {
                using (ContentControl)
                {
                    // ccEnter false only clears the pane; ccId and wordDoc stay null, and any
                    // exception is swallowed so the event itself never fails.
                    ShowPrompt(ContentControl, false, null, null);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 显示当前选择文本批注
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowPromptForSelection()
        {
            try
            {
                using (Selection selection = wordApp.Selection)
                {
                    using (Range range = selection.Range)
                    {
                        try
                        {
                            // ParentContentControl gives null when the selection is outside any
                            // control; this access has its own try so a failure here is ignored
                            // quietly.
                            using (var cc = (NetOffice.WordApi.ContentControl)range.ParentContentControl)
                            {
                                if (cc != null)
                                {
                                    foreach (var item in showPromptDic)
                                    {
                                        // Only recorded documents get a prompt, and the stored
                                        // proxy is the one passed on as wordDoc.
                                        if (item.Key == range.Document)
                                        {
                                            ShowPrompt(cc, true, cc.ID, item.Key);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike ShowPromptForSelection, this loop has no break, so ShowPrompt runs once for every
        /// recorded key that matches the control's document.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void doc_ContentControlOnEnterEvent(NetOffice.WordApi.ContentControl contentControl)
        {
            if (wordApp.ScreenUpdating == false)
                return;

            try
            {
                using (contentControl)
                {
                    foreach (var item in showPromptDic)
                    {
                        if (item.Key == contentControl.Range.Document)
                        {
                            ShowPrompt(contentControl, true, contentControl.ID, item.Key);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds three texts for the pane: placeholder, the mapped element's attribute string and
        /// a configured prompt. With ccEnter false it skips all lookups and sends empty strings.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ShowPrompt(ContentControl contentControl, bool ccEnter, string ccId, Document wordDoc)
        {
            string placeholder = string.Empty;
            string attribute = string.Empty;

            using (var range = contentControl.Range)
            {
                var doc = range.Document;
                var taskPane = GetTaskPane(doc);

                if (!ccEnter)
                {
                    ShowPromptInTaskPane(taskPane, "", "", "", ccId, null);
                    return;
                }

                try
                {
                    using (var t = contentControl.PlaceholderText)
                    {//只有不是复杂控件才增加placeholder提示
                        // The placeholder is kept only for a control with no nested controls whose
                        // placeholder does not end in 科目 plus optional spaces. For example,
                        // "请输入金额" is kept and "选择科目 " becomes empty.
                        if (range.ContentControls.Count == 0 && !System.Text.RegularExpressions.Regex.IsMatch(t.Value, "科目[ ]*$"))
                            placeholder = t.Value;
                        else
                            placeholder = "";

                    }
                }
                catch { }

                // The document context supplies the taxonomy, which gates every lookup below, and
                // the report config for the template.
                var c = DocumentContext.GetContext(doc);
                var taxonomy = c.XbrlTaxonomy;
                var xbrlMapping = new XbrlMapping(doc);
                var xbrlInfoWrapper = new XbrlInfo(doc);
                var templateWrapper = new XbrlTemplate(c.ReportConfig);

                string label = "";
                string value = "";
                string type = "";
                string contextRef = "";
                string unitRef = "";
                string precision = "";
                string vStyleTag = "";
                var prompt = "";

                if (taxonomy != null)
                {
                    var element = taxonomy.GetElement(xbrlMapping.GetEleNameFromCCid(contentControl.ID));
                    var mappingCc = xbrlMapping.FindMappingByCC(contentControl.ID);
                    var mappingCcId = mappingCc != null ? mappingCc.CCid : "";
                    // The control ID is passed on only when the element is mapped by more than one
                    // control. With a single mapping it is cleared, and IsImport then returns the
                    // general prompt for the element.
                    if (mappingCc != null && xbrlMapping.FindMappingByEleName(mappingCc.EleName).Count == 1)
                        mappingCcId = "";

                    if (element != null)
                    {
                        label = taxonomy.GetZhLabel(element, "");
                        type = element.TypeName.Name;

                        // Prompt lookup runs only for report codes "30" and "23"; for any other
                        // code, prompt stays empty.
                        if (xbrlInfoWrapper.ReportCode == "30" || xbrlInfoWrapper.ReportCode == "23")
                        {
                            var prsLinks = taxonomy.Linkbase.PrsentationLinks;
                            // Work list for climbing the presentation tree. If E has no prompt, E
                            // is removed and each From of every arc whose To is E, across all
                            // presentation links, is inserted at the front. Then the new front is
                            // tried, for example [P] for one parent P. The search ends with an
                            // empty prompt once the list runs dry.
                            var lvNodes = new List<string> { element.Name };

                            var promptWrapper = new XbrlPrompt(wordDoc);
                            prompt = IsImport(lvNodes[0], promptWrapper, mappingCcId, mappingCc.EleName);
                            while (string.IsNullOrEmpty(prompt))
                            {
                                var arcs = new List<PresentationArc>();
                                string toElement = lvNodes[0];
                                lvNodes.Remove(lvNodes[0]);
                                foreach (var prsLink in prsLinks)
                                {
                                    arcs = prsLink.PresentationArcs.FindAll(arc => arc.To == toElement);
                                    if (arcs.Count > 0)
                                    {
                                        foreach (var item in arcs)
                                        {
                                            // Inserting at index 0 makes the last parent found the
                                            // next one tried; parents left over from earlier
                                            // rounds stay behind it.
                                            lvNodes.Insert(0, item.From);
                                        }
                                    }
                                }

                                if (lvNodes.Count == 0)
                                {
                                    break;
                                }

                                prompt = IsImport(lvNodes[0], promptWrapper, mappingCcId, mappingCc.EleName);
                            }
                        }

                    }

                    if (mappingCc != null)
                    {
                        value = mappingCc.EleName;
                        // A context ID exists only for item mappings; other mapping types leave
                        // contextRef empty.
                        contextRef = mappingCc.Type() == MappingType.Item ? ((ItemMapping)mappingCc).ContextId : "";
                    }

                    if (templateWrapper != null)
                    {
                        // Unit, precision and the format hint come only from item mappings.
                        if (mappingCc is ItemMapping)
                        {
                            var itemMapping = mappingCc as ItemMapping;
                            unitRef = itemMapping.Unit;
                            if (itemMapping.Decimals.HasValue)
                            {
                                // An explicit Decimals on the mapping wins; otherwise the default
                                // decimals of the mapped element are looked up in the taxonomy.
                                precision = itemMapping.Decimals.Value.ToString();
                            }
                            else
                            {//当存在外币情况下，使用默认精度说明
                                var ddd = taxonomy.GetElement(mappingCc.EleName);
                                if (ddd != null)
                                {
                                    precision = ddd.GetDefaultDecimals().ToString();
                                }
                            }
                            if (type == "monetaryItemType")
                            {
                                if (string.IsNullOrEmpty(itemMapping.Format))
                                {
                                    // Monetary items whose mapping has no Format get the default
                                    // pattern hint.
                                    vStyleTag = "格式：x,xx.00";
                                }
                                else
                                {
                                    vStyleTag = "格式：";
                                }
                            }
                        }
                    }
                }
                var attrTemp = value;

                // An unmapped control gives an empty attribute. Otherwise the seven fields are
                // joined with hyphens in a fixed order, for example
                // "EleA-标签-monetaryItemType-ctx1-CNY-2-格式：x,xx.00". An empty field still leaves
                // its hyphen in place.
                if (attrTemp == "")
                    attribute = "";
                else
                    attribute = attrTemp + "-" + label + "-" + type + "-" + contextRef + "-" + unitRef + "-" + precision + "-" + vStyleTag;

                ShowPromptInTaskPane(taskPane, attribute, placeholder, prompt, ccId, wordDoc);
            }
        }

        /// <summary>
        /// Scans the prompt links in order and returns the first accepted Content for thisEleName,
        /// or "" if none. A prompt is taken when it has no control lists or ccID is empty. It is
        /// also taken when no list belongs to leafNodeEleName, or when that leaf's list contains
        /// ccID. Otherwise the scan moves on to the next link.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string IsImport(string thisEleName, XbrlPrompt xbrlPrompt, string ccID, string leafNodeEleName)
        {
            var prompt = "";

            foreach (var promptLink in xbrlPrompt.Links)
            {
                var p = promptLink.Prompts.Find(p1 => p1.EleName == thisEleName);
                if (p != null)
                {
                    if (p.CCIDsList.Count == 0 || string.IsNullOrEmpty(ccID))
                    {
                        prompt = p.Content;
                        break;
                    }
                    else
                    {
                        //如果该有限集节点下不存在叶子节点设置的cc，认为该有限集下的叶子节点没有配置差异化提示，直接显示通用提示
                        if (p.CCIDsList.FindAll(a => a.EleName == leafNodeEleName).Count == 0)
                        {
                            prompt = p.Content;
                            break;
                        }

                        //如果该有限集节点节点下存在叶子节点设置的cc，在此基础上，如果cc列表中存在当前的叶子节点差异化配置对应的cc，则显示对应的个性化提示
                        var ccids = p.CCIDsList.Find(a => a.EleName == leafNodeEleName);
                        // Find returns only the first list for the leaf, so any later list for the
                        // same leaf is never checked.
                        if (ccids.CCIDs.FindAll(a => a == ccID).Count > 0)
                        {
                            prompt = p.Content;
                            break;
                        }
                    }
                }
            }

            return prompt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ShowPromptInTaskPane(CustomTaskPane taskPane, string attribute, string placeholder, string prompt, string ccId, Document wordDoc)
        {
            // The pane is shown before its fields are set. The properties are set through dynamic,
            // so the pane type given to Register must expose these six members. A missing one
            // throws at run time, and the catch leaves the members before it already set.
            taskPane.Visible = true;
            dynamic dynamicTaskpaneControl = taskPane.ContentControl;
            try
            {
                dynamicTaskpaneControl.PlaceholderTxt = placeholder;
                dynamicTaskpaneControl.PromptTxt = prompt;
                // A fresh XbrlInfo is built on every call, including the clearing call where
                // wordDoc is null.
                dynamicTaskpaneControl.XbrlInfoValue = new XbrlInfo(wordDoc);
                dynamicTaskpaneControl.Attribute = attribute;
                dynamicTaskpaneControl.CCID = ccId;
                dynamicTaskpaneControl.WordDoc = wordDoc;

            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CustomTaskPane GetTaskPane(Document wordDoc)
        {
            foreach (var item in taskPanes)
            {
                try
                {
                    // Matches on the document's active window, so documents shown in the same
                    // window share one pane.
                    if (item.Key == (Window)(wordDoc.ActiveWindow))
                        return item.Value;
                }
                catch { }
            }

            var taskPane = ConstructTaskPane();
            // The new pane is keyed by its own Window, and its document mapping is set by indexer,
            // so an existing mapping is overwritten rather than duplicated.
            taskPanes.Add(taskPane.Window as Window, taskPane);
            taskPaneDocMapping[taskPane] = wordDoc;

            return taskPane;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CustomTaskPane ConstructTaskPane()
        {
            // Registers pane metadata hidden, 300 wide and docked right. The pane is then created
            // by the factory from the type's full name, and the pane is assigned before
            // AssignEvents and IsLoaded.
            var taskPaneInfo = wordAddin.TaskPanes.Add(taskpaneType, "提示");
            taskPaneInfo.Width = 300;
            taskPaneInfo.Visible = false;
            taskPaneInfo.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            taskPaneInfo.Arguments = new object[] { wordAddin };
            taskPaneInfo.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;
            CustomTaskPane constructedTaskPane = wordAddin.TaskPaneFactory.CreateCTP(
                                                                taskPaneInfo.Type.FullName,
                                                                "提示") as CustomTaskPane;
            taskPaneInfo.Pane = constructedTaskPane;
            taskPaneInfo.AssignEvents();
            taskPaneInfo.IsLoaded = true;

            // Visibility changes are the only signal used to notice that a pane's window has
            // closed.
            constructedTaskPane.VisibleStateChangeEvent += new CustomTaskPane_VisibleStateChangeEventHandler(TaskPane_VisibleStateChangeEvent);

            return taskPaneInfo.Pane;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane CustomTaskPaneInst)
        {
            // The proxy handed in by the event is disposed once handling ends.
            using (CustomTaskPaneInst)
            {
                foreach (KeyValuePair<Window, CustomTaskPane> item in taskPanes)
                {
                    if (item.Value == CustomTaskPaneInst)
                    {
                        Document doc = null;
                        foreach (var item1 in taskPaneDocMapping)
                        {
                            if (item1.Key == CustomTaskPaneInst)
                            {
                                doc = item1.Value;
                                break;
                            }
                        }

                        var window = CustomTaskPaneInst.Window;
                        // A null Window means the window has gone. The pane is deleted and removed
                        // from taskPanes, and its document's content control handlers are
                        // detached.
                        if (window == null)
                        {
                            item.Value.Delete();
                            taskPanes.Remove(item.Key);
                            //关闭文档的记录从处理集合中移除

                            if (doc != null)
                            {
                                doc.ContentControlOnExitEvent -= new NetOffice.WordApi.Document_ContentControlOnExitEventHandler(doc_ContentControlOnExitEvent);
                                doc.ContentControlOnEnterEvent -= new NetOffice.WordApi.Document_ContentControlOnEnterEventHandler(doc_ContentControlOnEnterEvent);
                            }

                            // Breaking right after Remove keeps the loop from advancing over the
                            // changed dictionary.
                            break;
                        }
                    }
                }
            }
        }

    }
}
