/*
 * Keeps one comment task pane per Word window and a shown-or-hidden flag per document, both in
 * static dictionaries keyed by NetOffice proxies. Register must run first, supplying the add-in,
 * its application and the pane's control type. Update records the flag under a shared lock, then
 * finds or builds the pane for the document's active window and shows or hides it, loading content
 * through ShowDeles when shown. When the user closes or opens a pane, its visibility event copies
 * the state back into the flag and refreshes the ribbon, or drops the pane once its window is
 * gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.OfficeApi.Tools;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using IxlaLix.ReportSystem.Common;
using Document = NetOffice.WordApi.Document;
using Window = NetOffice.WordApi.Window;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class DelesFunc
    {
        private static object syncObj = new object();
        /// <summary>
        /// Lookups compare keys with == inside try, skipping any entry whose comparison throws.
        /// </summary>
        private static Dictionary<Window, CustomTaskPane> taskPanes = new Dictionary<Window, CustomTaskPane>();
        /// <summary>
        /// Keys are the copies made by WordHelper.DuplicateDocProxy, not the caller's proxies.
        /// </summary>
        private static Dictionary<Document, bool> taskPaneVisibleDic = new Dictionary<Document, bool>();
        private static WordAddinBase wordAddin;
        private static Application wordApp;
        private static Type taskpaneType;

        public static void Register(WordAddinBase addin, Type paneType)
        {
            wordAddin = addin;
            wordApp = addin.MyApplication.Application;
            taskpaneType = paneType;
        }

        public static void Unregister()
        {
            if (wordApp != null)
            {
                wordApp.Dispose();
            }
        }

        /// <summary>
        /// UpdateDic runs first, so UpdateDoc finds the document's flag when it looks it up.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(Document wordDoc, bool visible)
        {
            lock (syncObj)
            {
                UpdateDic(wordDoc, visible);
                UpdateDoc(wordDoc, visible);
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsShowingTaskPane(Document wordDoc)
        {
            lock (syncObj)
            {
                foreach (var pane in taskPaneVisibleDic)
                {
                    try
                    {
                        if (pane.Key == wordDoc)
                        {
                            return pane.Value;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }

                // An unknown document is recorded as hidden, so the first answer is false and
                // later calls find the entry.
                Document doc = WordHelper.DuplicateDocProxy(wordDoc);
                taskPaneVisibleDic.Add(doc, false);
                return false;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateDic(Document wordDoc, bool visible)
        {
            bool isUpdated = false;
            foreach (var pane in taskPaneVisibleDic)
            {
                try
                {
                    if (pane.Key == wordDoc)
                    {
                        // The loop ends right after this write instead of enumerating the
                        // dictionary it just changed.
                        taskPaneVisibleDic[pane.Key] = visible;
                        isUpdated = true;
                        break;
                    }
                }
                catch
                {
                    continue;
                }
            }
            if (!isUpdated)
            {
                Document doc = WordHelper.DuplicateDocProxy(wordDoc);
                taskPaneVisibleDic.Add(doc, visible);
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateDoc(Document wordDoc, bool visible)
        {
            Document doc = null;
            try
            {
                doc = taskPaneVisibleDic.Keys.FirstOrDefault(k => k == wordDoc);
            }
            catch
            {
            }
            CustomTaskPane taskPane = GetTaskPane(wordDoc);
            // Reached only when the lookup threw or found nothing; the pane is then hidden
            // whatever visible asked for.
            if (doc == null)
            {
                taskPane.Visible = false;
                return;
            }
            // Returning here keeps ShowDeles from rerunning for a pane that is already showing.
            if (taskPane.Visible == visible)
            {
                return;
            }

            taskPane.Visible = visible;
            if (visible)
            {
                // Late-bound call on the taskpaneType control. A control without ShowDeles
                // fails silently in the catch.
                dynamic tv = taskPane.ContentControl;
                try
                {
                    tv.ShowDeles(DeteleViewInfo.GetCommentInfo(wordDoc), wordDoc);
                }
                catch
                {

                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateView(Document wordDoc)
        {
            // Only panes recorded as shown are refreshed; the lock is held just for this check,
            // not for the refresh.
            if (IsShowingTaskPane(wordDoc))
            {
                dynamic tv = GetTaskPane(wordDoc).ContentControl;
                try
                {
                    tv.ShowDeles(DeteleViewInfo.GetCommentInfo(wordDoc), wordDoc);
                }
                catch
                {

                }
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static CustomTaskPane GetTaskPane(Document wordDoc)
        {
            // Panes are matched by the document's active window, which is disposed when the block
            // ends, early return included.
            using (var window = wordDoc.ActiveWindow)
            {
                foreach (var pane in taskPanes)
                {
                    try
                    {
                        if (pane.Key == window)
                        {
                            return pane.Value;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            // With no match, a new pane is built and stored under the Window the new pane reports.
            var tpane = ConstructTaskPane();
            taskPanes.Add(tpane.Window as Window, tpane);
            return tpane;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static CustomTaskPane ConstructTaskPane()
        {
            // The pane is registered hidden and docked right, with the add-in passed as the
            // control's argument. The factory then creates the actual pane from the type's full
            // name, 400 wide, before events are wired and it is marked loaded.
            var tpInfo = wordAddin.MyTaskPanes.Add(taskpaneType, "批注页面");
            tpInfo.Visible = false;
            tpInfo.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            tpInfo.Arguments = new object[1] { wordAddin };
            tpInfo.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;
            var tPane = wordAddin.MyTaskPaneFactory.CreateCTP(tpInfo.Type.FullName, "批注页面") as CustomTaskPane;
            tPane.Width = 400;
            tpInfo.Pane = tPane;

            tpInfo.AssignEvents();
            tpInfo.IsLoaded = true;

            tPane.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;
            return tpInfo.Pane;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane CustomTaskPaneInst)
        {
            // The incoming proxy is disposed when the handler ends.
            using (CustomTaskPaneInst)
            {
                foreach (var pane in taskPanes)
                {
                    if (pane.Value == CustomTaskPaneInst)
                    {
                        // A pane with no window is deleted and forgotten; the removal is followed
                        // by break, so enumeration does not continue over the changed dictionary.
                        if (CustomTaskPaneInst.Window == null)
                        {
                            pane.Value.Delete();
                            taskPanes.Remove(pane.Key);
                            break;
                        }

                        try
                        {
                            using (var doc = pane.Key.Document)
                            {
                                foreach (var peneVisible in taskPaneVisibleDic)
                                {
                                    try
                                    {
                                        if (peneVisible.Key == doc)
                                        {
                                            // Copies the pane's visibility into the flag, so
                                            // IsShowingTaskPane reflects a pane the user closed or
                                            // opened directly. The ribbon is then refreshed for
                                            // that document.
                                            taskPaneVisibleDic[peneVisible.Key] = CustomTaskPaneInst.Visible;
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }

                                wordAddin.UpdateRibbon(doc);
                            }
                        }
                        catch
                        {
                            // A failure reaching the window's document is treated like a gone
                            // window: the pane is deleted and removed.
                            pane.Value.Delete();
                            taskPanes.Remove(pane.Key);
                        }

                        break;
                    }
                }
            }
        }
    }
}
