/*
 * Shows a side task pane of XBRL hints for the Word content control the cursor is in, with one
 * pane per Word window. Update records a per-document on/off flag and hooks or unhooks that
 * document's content-control enter and exit events. Entering a control gathers its mapped
 * element's label, type, context, unit, decimals, format, placeholder and prompt text, and pushes
 * them into the pane. Exiting a control clears the pane. Register must run first, since it
 * supplies the add-in, the Word application and the pane type that every later step uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxlaLix.ReportSystem.WordAddinCommon.Resources;
using XBRLKernel;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Tools;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.OfficeApi.Enums;
 namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class ContentControlPromptFunc
    {
         /// <summary>
         /// Lock object taken by Update and IsShowingPrompt around their reads and writes of
         /// showPromptDic.
         /// </summary>
         static object syncObj = new object();
        /// <summary>
        /// One task pane per Word window, keyed by the pane's own window so GetTaskPane can match
        /// it against a document's active window.
        /// </summary>
        static Dictionary<Window,CustomTaskPane> taskPanes = new Dictionary<Window, CustomTaskPane>();
        /// <summary>
        /// Per-document flag for whether prompts are on. Keys are duplicate proxies from WordHelper
        /// and are found by == comparison rather than by dictionary lookup.
        /// </summary>
        static Dictionary<Document, bool> showPromptDic = new Dictionary<Document, bool>();
        /// <summary>
        /// Remembers the document each pane was created for, so that closing a pane can unhook that
        /// document's events.
        /// </summary>
        static Dictionary<CustomTaskPane, Document> taskPaneDocMapping = new Dictionary<CustomTaskPane, Document>();
        static WordAddinBase wordAddin;
        static Application wordApp;
        static Type taskpaneType;
        /// <summary>
        /// Must be called before any other member, because each of them reads wordAddin, wordApp or
        /// taskpaneType.
        /// </summary>
        public static void Register(WordAddinBase addin,Type paneType)
        {
            wordAddin = addin;
            wordApp = addin.MyApplication.Application;
            taskpaneType = paneType;
        }

        public static void Unregister()
        {
            if (wordApp!=null)
            {
                wordApp.Dispose();
            }
           
        }

        /// <summary>
        /// Records the flag first, because UpdateDoc finds the document among showPromptDic's keys
        /// and only hooks events on that stored key.
        /// </summary>
        public static void Update(Document wordDoc, bool showPrompt)
        {
            lock (syncObj)
            {
                UpdateDic(wordDoc, showPrompt);
                UpdateDoc(wordDoc, showPrompt);
            }
        }
        /// <summary>
        /// 当前文档的说明提示是否正在显示。
        /// </summary>
        public static bool IsShowingPrompt(Document wordDoc)
        {
            lock (syncObj)
            {
                // Scans with == instead of using TryGetValue, and ignores a comparison that
                // throws, so one broken key cannot stop the search.
                foreach (KeyValuePair<Document, bool> kv in showPromptDic)
                {
                    try
                    {
                        if (kv.Key==wordDoc)
                        {
                            return kv.Value;
                        }
                    }
                    catch { }
                }
                // An unknown document is added with the flag off, so a later call finds it without
                // adding it again.
                var wordDocProxy = WordHelper.DuplicateDocProxy(wordDoc);
                showPromptDic.Add(wordDocProxy, false);
                return false;
            } 
            
        }
        private static void UpdateDic(Document wordDoc,bool showPrompt)
        {
            bool exists = false;
            // Keys are copied to an array first, because assigning through the indexer while
            // enumerating the live key collection would throw.
            var keys = showPromptDic.Keys.ToArray();
            foreach (var key in keys)
            {
                try
                {
                    if (key == wordDoc)
                    {
                        showPromptDic[key] = showPrompt;
                        exists = true;
                        break;
                    }
                }
                catch { }
            }
            if (!exists)
            {
                // A document that is not yet stored is added as a duplicate proxy carrying the
                // requested flag.
                var wordDocProxy = WordHelper.DuplicateDocProxy(wordDoc);
                showPromptDic.Add(wordDocProxy, showPrompt);
            }
        }
        private static void UpdateDoc(Document wordDoc, bool showPrompt)
        {
            Document document = null;
            try
            {
                // The stored key is used rather than wordDoc, so the events hang off the same
                // object the dictionaries hold. A failed comparison leaves document null.
                document = showPromptDic.Keys.FirstOrDefault(k => k == wordDoc);
            }
            catch { }

            // The pane is fetched, or created, even when the document is missing, so it can be
            // hidden.
            var ctp = GetTaskPane(wordDoc);
            if (document==null)
            {                 
                ctp.Visible = false;
                return;
            }
            if (showPrompt==true)
            {                
                // Each handler is removed before it is added, so repeated Update(doc, true) calls
                // leave exactly one subscription of each.
                document.ContentControlOnExitEvent -= doc_ContentControlOnExitEvent;
                document.ContentControlOnExitEvent += doc_ContentControlOnExitEvent; 
                document.ContentControlOnEnterEvent -= doc_ContentControlOnEnterEvent;
                document.ContentControlOnEnterEvent += doc_ContentControlOnEnterEvent;
                // Fills the pane right away for a control that already holds the cursor, without
                // waiting for the next enter event.
                ShowPromptForSelection();
            }
            else
            {
                document.ContentControlOnExitEvent -= doc_ContentControlOnExitEvent;
                document.ContentControlOnEnterEvent -= doc_ContentControlOnEnterEvent;
                ctp.Visible = false;
            }
        }
        static void doc_ContentControlOnExitEvent(ContentControl ContentControl, ref bool Cancel)
        {
            // While Word's screen updating is off, exit events are ignored and the pane keeps its
            // content.
            if (!wordApp.ScreenUpdating)
            {
                return;
            }
            try
            {
                // Disposes the content-control proxy passed in by the event once the pane has been
                // cleared.
                using (ContentControl)
                {
                    ShowPrompt(ContentControl, false, null, null);
                }
            }
            catch
            {
            }            
        }

        static void ShowPromptForSelection()
        {
            try
            {
                using (Selection sel = wordApp.Selection)
	            {
                    using (Range range = sel.Range)
                    {
                        try
                        {
                            // ParentContentControl is the control that encloses the selection.
                            // When there is none, nothing is shown.
                            using (ContentControl cc = range.ParentContentControl)
                            {
                                if (cc != null)
                                {
                                    foreach (var kv in showPromptDic)
                                    {
                                        // ShowPrompt is passed the stored key rather than
                                        // range.Document, and only the first match is used.
                                        if (kv.Key==range.Document)
                                        {
                                            ShowPrompt(cc, true, cc.ID, kv.Key);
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
            catch { }            
        }
         
        static void doc_ContentControlOnEnterEvent(ContentControl contentControl)
        {
            if (!wordApp.ScreenUpdating)
            {
                return;
            }
            try
            {                
                using ( contentControl)
                {
                    foreach (var kv in showPromptDic)
                    {
                        // Unlike ShowPromptForSelection, this loop does not stop at the first
                        // match, so ShowPrompt runs once for each stored key that compares equal.
                        if (kv.Key == contentControl.Range.Document)
                        {
                            ShowPrompt(contentControl, true, contentControl.ID, kv.Key);
                        }
                    } 
                }                
            }
            catch { }
            
        }
         
        static void ShowPrompt(ContentControl contentControl, bool ccEnter ,string ccId, Document wordDoc)
        {
            string placeHolderText = string.Empty;
            string propertyStrings = string.Empty;
            using (Range range = contentControl.Range)
            {
                Document doc = range.Document;
                var ctp = GetTaskPane(doc);
                // On exit the pane is cleared: every text is empty, and the document passed on is
                // null.
                if (!ccEnter)
                {                    
                    ShowPromptInTaskPane(ctp, "", "", "",ccId, null);
                    return;
                }
                try
                {
                    using (var pt = contentControl.PlaceholderText)
                    {
                        // The placeholder is kept only when the control's range holds no nested
                        // content controls and the text does not match the DEFAULT_PLACEHOLDER
                        // pattern. Otherwise it is blank, and a read that throws also leaves it
                        // blank.
                        if (range.ContentControls.Count == 0 && !System.Text.RegularExpressions.Regex.IsMatch(pt.Value, MessageResource.DEFAULT_PLACEHOLDER))
                        {
                            placeHolderText = pt.Value;
                        }
                        else
                        {
                            placeHolderText = "";
                        }
                    }
                }
                catch
                { } 
                var docContext = DocumentContext.GetContext(doc);                             
                XbrlTaxonomy ts = docContext.XbrlTaxonomy;
                var map = new XbrlMapping(doc);
                var xbrlInfo = new XbrlInfo(doc);
                var template = new XbrlTemplate(docContext.ReportConfig);
                string eleName = "";
                string label = "";
                string elementType = "";
                string contextId = "";
                string unit = "";
                string decimals = "";
                string prompt = "";
                string format = "";
                if (ts != null)
                {
                    var element = ts.GetElement(map.GetEleNameFromCCid(contentControl.ID));                    
                    var thisMaping = map.FindMappingByCC(contentControl.ID);
                    string thisCCid = thisMaping != null ? thisMaping.CCid : "";
                    // When only one content control maps to this element, the control id is
                    // dropped, so IsImport takes the first prompt for the element without checking
                    // ids.
                    if(thisMaping != null && map.FindMappingByEleName(thisMaping.EleName).Count==1)
                    {
                        thisCCid = "";
                    }
                    if (element != null)
                    {
                        label = ts.GetZhLabel(element, "");
                        elementType = element.TypeName.Name;
                        // Only these two report codes get prompt text. For every other report the
                        // prompt stays empty.
                        if (xbrlInfo.ReportCode == "18601" || xbrlInfo.ReportCode == "28601")
                        {
                            var prsentationLinks = ts.Linkbase.PrsentationLinks;
                            List<string> nodes = new List<string> { element.Name};
                            XbrlPrompt tPrompt = new XbrlPrompt(wordDoc);                        
                            prompt = IsImport(nodes.First(), tPrompt, thisCCid, thisMaping.EleName);
                            // Climbs the presentation tree until some element has a prompt. For
                            // example, with arcs A→B and B→C, a search starting at C goes from [C]
                            // to [B] to [A], and stops when a prompt is found or no parents are
                            // left. Parents are inserted at the front, so with several parents the
                            // last one found is tried first.
                            while (string.IsNullOrEmpty(prompt))
                            {
                                string toElement = nodes.First();
                                nodes.Remove(nodes.First());
                                List<PresentationArc> arcs =null;
                                foreach (PresentationLink presentationLink in prsentationLinks)
                                {
                                     arcs = presentationLink.PresentationArcs.FindAll(arc => arc.To == toElement);
                                    if (arcs.Count> 0)
                                    {
                                        foreach (var arc in arcs)
                                        {
                                            nodes.Insert(0, arc.From);
                                        }                                       
                                    } 
                                }
                                if (nodes.Count==0)
                                {
                                    break;
                                }
                                prompt = IsImport(nodes.First(), tPrompt, thisCCid, thisMaping.EleName);
                            }                            
                        }
                    }
                    if (thisMaping != null)
                    {                       
                        eleName = thisMaping.EleName;
                        // Only item mappings carry a context id. For other mapping types it stays
                        // empty.
                        contextId = thisMaping.Type() == MappingType.Item ? ((ItemMapping)thisMaping).ContextId : "";                        
                    }
                    if (template != null && thisMaping is ItemMapping)
                    {
                        var item = thisMaping as ItemMapping;
                        unit = item.Unit;
                        // Decimals set explicitly on the mapping win. Otherwise the element's
                        // default decimals are used when the element can be found.
                        if (item.Decimals.HasValue)
                        {
                            decimals = item.Decimals.Value.ToString();
                        }
                        else
                        {
                            var ele = ts.GetElement(thisMaping.EleName);
                            if (ele != null)
                            {
                                decimals = ele.GetDefaultDecimals().ToString();
                            }
                        }
                        // String elements get one format label when the mapping has no Format and
                        // the other label when it has one.
                        if (elementType == "string")
                        {
                            if (string.IsNullOrEmpty(item.Format))
                            {
                                format = "单行纯文本";
                            }
                            else
                            {
                                format = "多行纯文本";
                            }
                        }
                    } 
                }
                // Without a mapped element name the attribute string is empty. Otherwise it holds
                // seven fields joined by '*', for example "name*label*type*ctx*unit*2*" when
                // format is empty.
                if (eleName=="")
                {
                    propertyStrings = "";
                }
                else
                {
                    propertyStrings = eleName + "*" + label + "*" + elementType + "*" + contextId + "*" + unit + "*" + decimals + "*" + format;
                }
                ShowPromptInTaskPane(ctp, propertyStrings, placeHolderText, prompt, ccId, wordDoc);
            } 
        }

        /// <summary>
        /// Returns the content of the first prompt, across all links, that names thisEleName and
        /// passes the id check. Returns an empty string when none passes.
        /// </summary>
        private static string IsImport(string thisEleName,XbrlPrompt xbrlPrompt, string ccID,string leafNodeEleName)
        {
            string prompt = "";
            foreach (PromptLink link in xbrlPrompt.Links)
            {
                PromptPrompt promptPrompt = link.Prompts.Find(p => p.EleName == thisEleName);
                if (promptPrompt != null)
                {
                    // The check passes in three cases: the prompt lists no id entries or no ccID
                    // was given; it has no entry for the leaf element; or the leaf element's entry
                    // contains ccID. A prompt that fails is skipped, and the search goes on to the
                    // next link.
                    if (promptPrompt.CCIDsList.Count == 0 || string.IsNullOrEmpty(ccID))
                    {
                        prompt = promptPrompt.Content;
                        break;
                    }
                    else if (promptPrompt.CCIDsList.FindAll(a => a.EleName == leafNodeEleName).Count == 0)
                    {
                        prompt = promptPrompt.Content;
                        break;
                    }
                    else if (promptPrompt.CCIDsList.Find(a => a.EleName == leafNodeEleName).CCIDs.FindAll(a => a ==ccID).Count > 0)
                    {
                        prompt = promptPrompt.Content;
                        break;
                    }
                }
            }
            return prompt;
        }

        private static void ShowPromptInTaskPane(CustomTaskPane taskPane, string attribute, string placeholder,
                                                string prompt,string ccId, Document wordDoc)
        {
            // The pane is made visible first. The values are then set through dynamic binding on
            // whatever control taskpaneType hosts, and any failure is swallowed.
            taskPane.Visible = true;
            dynamic ctpDynamic = taskPane.ContentControl;
            try
            {
                ctpDynamic.Placeholder = placeholder;
                ctpDynamic.Prompt = prompt;
                // Built even when wordDoc is null, as happens on exit.
                ctpDynamic.XbrlInfo = new XbrlInfo(wordDoc);
                ctpDynamic.Attribute = attribute;
                ctpDynamic.ContentControlID = ccId;
                ctpDynamic.HostingWordDoc = wordDoc;
            }
            catch { }
        } 
        static CustomTaskPane GetTaskPane(Document wordDoc)
        {
            foreach (var kv in taskPanes)
            {
                try
                {
                    // Reading ActiveWindow or comparing may throw for a closed window. Such
                    // entries are skipped, not removed.
                    if (kv.Key == wordDoc.ActiveWindow)
                    {
                        return kv.Value;
                    }
                }
                catch
                {
                       
                }
            }
            // No pane exists yet for this window, so one is created, keyed by its own window and
            // tied to wordDoc.
            var ctp = ConstructTaskPane();
            taskPanes.Add(ctp.Window as Window, ctp);
            taskPaneDocMapping[ctp] = wordDoc;
            return ctp;
        }
        private static CustomTaskPane ConstructTaskPane()
        {
            // Registers the pane type with the add-in: 300 wide, hidden, docked right with any
            // docking allowed, and given the add-in as its argument.
            TaskPaneInfo taskPane = wordAddin.MyTaskPanes.Add(taskpaneType, "提示");
            taskPane.Width = 300;
            taskPane.Visible = false;
            taskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            taskPane.Arguments = new object[] { wordAddin };
            taskPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;
            // The pane instance comes from the add-in's factory and is then attached to the
            // registration. Its visibility event is hooked so a closed pane can be cleaned up.
            var inst = wordAddin.MyTaskPaneFactory.CreateCTP(taskPane.Type.FullName, "提示") as CustomTaskPane;
            taskPane.Pane = inst;
            taskPane.AssignEvents();
            taskPane.IsLoaded = true;
            inst.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;
            return taskPane.Pane;            
        }
        
        //如果这个任务窗格已经被关闭，那么将其从字典移除。
        static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane CustomTaskPaneInst)
        {
            using (CustomTaskPaneInst)
            {
                foreach (var kv in taskPanes)
                {
                    if (kv.Value == CustomTaskPaneInst)
                    {
                        Document doc = null;
                        foreach (var kv2 in taskPaneDocMapping)
                        {
                            if(kv2.Key == CustomTaskPaneInst)
                            {
                                doc = kv2.Value;
                                break;
                            }
                        }
                        // A pane whose window is null is treated as closed. It is deleted, dropped
                        // from taskPanes, and its document's handlers are removed.
                        if (CustomTaskPaneInst.Window==null)
                        {
                            kv.Value.Delete();
                            taskPanes.Remove(kv.Key);
                            if (doc !=null)
                            {
                                doc.ContentControlOnExitEvent -= doc_ContentControlOnExitEvent;
                                doc.ContentControlOnEnterEvent -= doc_ContentControlOnEnterEvent;
                            }                           
                            // Leaving the loop right after Remove is required, because continuing
                            // to enumerate a changed dictionary would throw.
                            break;
                        }
                    }
                }
            }
        }
    }
}
