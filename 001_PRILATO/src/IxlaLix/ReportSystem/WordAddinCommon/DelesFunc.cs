/*
 * Keeps one custom task pane per Word window and a remembered visibility flag per document, and
 * uses them to show or hide the pane and refresh its XBRL report view. Register must run first,
 * since pane creation reads the stored add-in and pane type. Update records the wanted visibility
 * and then applies it to the window's pane, creating the pane on first use. When the user changes
 * a pane's visibility, the pane's event writes the new state back, invalidates the ribbon, and
 * drops panes whose window or document cannot be reached.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using IxlaLix.ReportSystem.FactSheet;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.OfficeApi.Tools;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Linq;

using XBRLKernel;


namespace IxlaLix.ReportSystem.WordAddinCommon
{
    internal class DelesFunc
    {

        #region taskpane

        /// <summary>
        /// Held across both steps of Update, so the flag and the pane are updated together for
        /// concurrent callers.
        /// </summary>
        private static object syncObj = new object();
        /// <summary>
        /// One pane per window, filled lazily by GetTaskPane and pruned by the visibility event.
        /// </summary>
        private static Dictionary<Window, CustomTaskPane> taskPanes = new Dictionary<Window, CustomTaskPane>();
        /// <summary>
        /// Keys are the results of WordHelper0.DuplicateDocProxy, and lookups compare keys with ==
        /// inside try/catch rather than using the dictionary's key lookup.
        /// </summary>
        private static Dictionary<Document, Boolean> taskPaneVisibleDic = new Dictionary<Document, bool>();
        private static WordAddinBase wordAddin;
        private static Application wordApp;
        private static Type taskpaneType;

        public static void Register(WordAddinBase addin, Type paneType)
        {
            wordAddin = addin;
            wordApp = addin.Application.Application;
            taskpaneType = paneType;

        }

        public static void Unregister()
        {


            if (wordApp != null)
                wordApp.Dispose();

        }
        /// <summary>
        /// Create taskpane if not exist.
        /// </summary>
        public static void Update(Document wordDoc, bool visible)
        {
            lock (syncObj)
            {
                UpdateDic(wordDoc, visible);
                UpdateDoc(wordDoc, visible);
            }
        }
        /// <summary>
        /// A document not yet in the dictionary is added with false, so this query also registers
        /// it.
        /// </summary>
        public static bool IsShowingTaskPane(Document wordDoc)
        {
            lock (syncObj)
            {
                foreach (var item in taskPaneVisibleDic)
                {
                    // A key comparison that throws is skipped and the search moves on to the next
                    // entry.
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

                var tmpdoc = WordHelper0.DuplicateDocProxy(wordDoc);
                taskPaneVisibleDic.Add(tmpdoc, false);
                return false;

            }
        }

        /// <summary>
        /// Writes the flag on the first matching key and breaks at once, so enumeration does not
        /// continue after the write; with no match a new entry is added.
        /// </summary>
        private static void UpdateDic(Document wordDoc, bool visible)
        {
            bool containsWordDoc = false;
            foreach (var item in taskPaneVisibleDic)
            {
                try
                {
                    if (item.Key == wordDoc)
                    {
                        taskPaneVisibleDic[item.Key] = visible;
                        containsWordDoc = true;
                        break;
                    }
                }
                catch
                {
                }
            }
            if (!containsWordDoc)
            {
                var tmpdoc = WordHelper0.DuplicateDocProxy(wordDoc);
                taskPaneVisibleDic.Add(tmpdoc, visible);
            }

        }
        private static void UpdateDoc(Document wordDoc, bool visible)
        {
            Document dynamicWordDoc = null;
            try
            {
                // If no key matches or the comparison throws, dynamicWordDoc stays null and the
                // pane is forced hidden.
                dynamicWordDoc = taskPaneVisibleDic.Keys.FirstOrDefault((Document k) => k == wordDoc);
            }
            catch
            {
            }
            var tPane = GetTaskPane(wordDoc);
            if (dynamicWordDoc == null)
            {
                tPane.Visible = false;
                return;
            }
            // The view is refreshed only when the pane goes from hidden to shown; repeated calls
            // with the same value change nothing, and a failing dynamic view call is swallowed.
            if (tPane.Visible != visible)
            {
                tPane.Visible = visible;
                if (visible)
                {
                    dynamic contentWindow = tPane.ContentControl;
                    try
                    {
                        contentWindow.ShowXbrlReportView(DeteleViewInfo.GetCommentInfo(wordDoc), wordDoc);
                    }
                    catch
                    {
                    }
                }

            }
        }

        /// <summary>
        /// Refreshes only for a document whose remembered flag is true; an unknown document is
        /// registered as hidden by IsShowingTaskPane and left alone.
        /// </summary>
        public static void UpdateView(Document wordDoc)
        {
            if (IsShowingTaskPane(wordDoc))
            {
                var tPane = GetTaskPane(wordDoc);

                dynamic contentWindow = tPane.ContentControl;
                try
                {
                    contentWindow.ShowXbrlReportView(DeteleViewInfo.GetCommentInfo(wordDoc), wordDoc);
                }
                catch
                {
                }
            }
        }

        private static CustomTaskPane GetTaskPane(Document wordDoc)
        {
            // Panes are matched against the document's active window, and that window proxy is
            // disposed once the search ends.
            using (var wordWindow = wordDoc.ActiveWindow)
            {
                foreach (var item in taskPanes)
                {
                    try
                    {
                        if (item.Key == wordWindow)
                        {
                            return item.Value;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // With no match, the new pane is keyed by the window the pane itself reports.
            var tPane = ConstructTaskPane();
            taskPanes.Add(tPane.Window as Window, tPane);
            return tPane;
        }
        private static CustomTaskPane ConstructTaskPane()
        {

            // Created hidden, docked right with no dock restriction, with the add-in as its
            // argument; the factory then builds the Office pane at width 400 and attaches it.
            var newTaskPane = wordAddin.TaskPanes.Add(taskpaneType, "");
            newTaskPane.Visible = false;
            newTaskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            newTaskPane.Arguments = new object[] { wordAddin };
            newTaskPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;

            var ctp = wordAddin.TaskPaneFactory.CreateCTP(newTaskPane.Type.FullName, "") as CustomTaskPane;
            ctp.Width = 400;
            newTaskPane.Pane = ctp;
            newTaskPane.AssignEvents();
            newTaskPane.IsLoaded = true;
            // This handler is what keeps taskPaneVisibleDic in step when the user shows or closes
            // the pane directly.
            ctp.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;

            return newTaskPane.Pane;
        }
        private static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane CustomTaskPaneInst)
        {
            using (CustomTaskPaneInst)
            {

                foreach (var item in taskPanes)
                {
                    if (item.Value == CustomTaskPaneInst)
                    {
                        object window = CustomTaskPaneInst.Window;
                        // A pane without a window is deleted and removed; each Remove is followed
                        // by break, so enumeration does not go on over the changed dictionary.
                        if (window == null)
                        {

                            item.Value.Delete();
                            taskPanes.Remove(item.Key);
                            break;
                        }

                        try
                        {
                            using (var wordDoc = item.Key.Document)
                            {

                                foreach (var item2 in taskPaneVisibleDic)
                                {
                                    try
                                    {
                                        if (item2.Key == wordDoc)
                                        {
                                            taskPaneVisibleDic[item2.Key] = CustomTaskPaneInst.Visible;
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }
                                // Invalidate makes the ribbon re-query its callbacks, so control
                                // states follow the new pane visibility.
                                wordAddin.RibbonUI.Invalidate();
                            }
                            break;
                        }
                        catch
                        {
                            item.Value.Delete();
                            taskPanes.Remove(item.Key);
                            break;
                        }

                    }
                }
            }

        }
        #endregion
    }
}
