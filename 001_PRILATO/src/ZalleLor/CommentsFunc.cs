/*
 * Keeps one comment task pane per Word window and remembers, for each document, whether that pane
 * should be shown. Update, IsShowingTaskPane and AddNewComment record the wanted state in
 * taskPaneVisibleDic. They then find or build the window's pane, switch its visibility and call
 * ShowComments or AddNewComment on its content control. When the user closes or reopens a pane,
 * the visibility event copies the pane's state back into the dictionary and invalidates the
 * ribbon. Register must run first, because pane construction goes through the stored add-in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.OfficeApi.Enums;
using NetOffice.OfficeApi.Tools;
using NetOffice.WordApi;
using NetOffice.OfficeApi;
using PRILATO.Common.WordAddin;

namespace ZalleLor
{
    public class CommentsFunc
    {
        /// <summary>
        /// Guards both dictionaries inside Update and IsShowingTaskPane.
        /// </summary>
        static object syncObj = new object();
        /// <summary>
        /// Maps a Word window to the pane built for it; an entry is dropped when its pane's window
        /// or document can no longer be read.
        /// </summary>
        static Dictionary<Window, CustomTaskPane> taskPanes = new Dictionary<Window, CustomTaskPane>();
        /// <summary>
        /// Wanted pane visibility per document, keyed by the proxy returned from
        /// WordHelper.DuplicateDocProxy rather than by the caller's object.
        /// </summary>
        static Dictionary<Document, bool> taskPaneVisibleDic = new Dictionary<Document, bool>();

        private static WordAddinBase wordAddin;
        private static Application wordApp;
        private static Type taskpaneType;

        /// <summary>
        /// Stores the add-in and its application; this must happen before any pane is built.
        /// </summary>
        public static void Register(WordAddinBase addin)
        {
            wordAddin = addin;
            wordApp = addin.Application;
        }

        public static void Unregister()
        {
            if (wordApp != null)
                wordApp.Dispose();
        }

        public static void Update(Document wordDoc, bool visible)
        {
            lock (syncObj)
            {
                // Records the state first, so UpdateDoc finds the document's entry and does not
                // force the pane hidden.
                UpdateDic(wordDoc, visible);
                UpdateDoc(wordDoc, visible);
            }
        }

        public static bool IsShowingTaskPane(Document wordDoc)
        {
            lock (syncObj)
            {
                foreach (var kvp in taskPaneVisibleDic)
                {
                    try
                    {
                        // Comparing against a stale key can throw; the empty catch just skips that
                        // entry.
                        if (kvp.Key == wordDoc)
                        {
                            return kvp.Value;
                        }
                    }
                    catch { }
                }

                // An unknown document is added with false, so later lookups find an entry for it.
                Document doc = WordHelper.DuplicateDocProxy(wordDoc);
                taskPaneVisibleDic.Add(doc, false);
                return false;
            }
        }

        public static void AddNewComment(Document wordDoc)
        {
            // Showing the pane first means a pane that was hidden gets ShowComments before the
            // control is asked to add a comment; errors from the dynamic call are ignored.
            Update(wordDoc, true);

            CustomTaskPane taskPane = GetTaskPane(wordDoc);
            dynamic ctl = taskPane.ContentControl;
            try
            {
                ctl.AddNewComment();
            }
            catch { }
        }

        private static void UpdateDic(Document wordDoc, bool visible)
        {
            bool exist = false;

            foreach (var kvp in taskPaneVisibleDic)
            {
                try
                {
                    if (kvp.Key == wordDoc)
                    {
                        // The loop breaks right after this write, so the enumerator is never
                        // advanced over a dictionary that has just changed.
                        taskPaneVisibleDic[kvp.Key] = visible;                        
                        exist = true;
                        break;
                    }
                }
                catch { }
            }

            if (!exist)
            {
                Document doc = WordHelper.DuplicateDocProxy(wordDoc);
                taskPaneVisibleDic.Add(doc, visible);
            }
        }

        private static void UpdateDoc(Document wordDoc, bool visible)
        {
            Document visibleWordDoc=null;

            try
            {
                // A comparison that throws counts as no match.
                visibleWordDoc = taskPaneVisibleDic.Keys.FirstOrDefault(k => { try { return k == wordDoc; } catch { return false; } });
            }
            catch { }

            CustomTaskPane taskPane = GetTaskPane(wordDoc);
            // With no entry for the document, the pane is forced hidden and nothing is loaded.
            if (visibleWordDoc == null)
            {
                taskPane.Visible = false;
                return;
            }

            // ShowComments runs only when the pane turns from hidden to visible; a pane that is
            // already visible keeps its current content.
            if (taskPane.Visible != visible)
            {
                taskPane.Visible = visible;

                if (visible)
                {
                    dynamic ctl = taskPane.ContentControl;
                    try
                    {
                        ctl.ShowComments(wordDoc);
                    }
                    catch { }
                }
            }
        }

        private static CustomTaskPane GetTaskPane(Document wordDoc)
        {
            foreach (var kvp in taskPanes)
            {
                try
                {
                    // Panes are matched by the document's active window, so two windows on one
                    // document each get their own pane.
                    if (kvp.Key == wordDoc.ActiveWindow)
                        return kvp.Value;
                }
                catch { }
            }

            // No pane for this window yet, so one is built and keyed by the window the new pane
            // reports.
            CustomTaskPane taskPane = ConstructTaskPane();            
            taskPanes.Add(taskPane.Window as Window, taskPane);
            return taskPane;
        }

        private static CustomTaskPane ConstructTaskPane()
        {
            // Registers the pane type with the add-in under a fixed title, hidden and docked
            // right, with the add-in passed as its argument.
            TaskPaneInfo info = wordAddin.TaskPanes.Add(taskpaneType, "批注列表");
            info.Visible = false;
            info.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            info.Arguments = new object[] { wordAddin };
            info.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;
            CustomTaskPane taskPane = wordAddin.TaskPaneFactory.CreateCTP(info.Type.FullName, "批注列表") as CustomTaskPane;
            taskPane.Width = 400;
            info.Pane = taskPane;
            info.AssignEvents();
            info.IsLoaded = true;

            // Lets a pane closed or opened from Word's own controls flow back into
            // taskPaneVisibleDic.
            taskPane.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;

            return info.Pane;
        }

        private static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane CustomTaskPaneInst)
        {
            // The event's pane proxy is disposed when the handler ends.
            using (CustomTaskPaneInst)
            {
                // 同步给右侧面板中的某个实例的状态Visible
                foreach (var item in taskPanes)
                {
                    if (item.Value == CustomTaskPaneInst)
                    {
                        object dummyContent = CustomTaskPaneInst.Window;
                        // A pane without a window is deleted and forgotten; the return right after
                        // Remove keeps the loop from continuing over the changed dictionary.
                        if(dummyContent == null)
                        {
                            item.Value.Delete();
                            taskPanes.Remove(item.Key);
                            return;
                        }
                        try
                        {
                            Document dummyDoc = item.Key.Document;

                            // 这里更新dictionary
                            foreach (var kvp in taskPaneVisibleDic)
                            {
                                bool same = false;
                                try { same = kvp.Key == dummyDoc; } catch { }
                                if (same)
                                {
                                    // Copies the pane's real state, so a pane the user closed
                                    // reads as not showing.
                                    taskPaneVisibleDic[kvp.Key] = CustomTaskPaneInst.Visible;
                                    break;
                                }
                            }

                            // Makes the ribbon re-query its controls so they show the new state.
                            wordAddin.RibbonUI.Invalidate();
                        }
                        catch
                        {
                            // If the window's document cannot be read, the pane is deleted and its
                            // entry dropped.
                            item.Value.Delete();
                            taskPanes.Remove(item.Key);
                        }
                        break;
                    }
                }

            }
        }
    }
}
