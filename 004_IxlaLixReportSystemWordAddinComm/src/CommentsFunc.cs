/*
 * Keeps one Word custom task pane per document window for showing comments, and records for each
 * document whether that pane should be visible. Register stores the add-in, its Word application
 * and the pane control type. Update, IsShowingTaskPane and AddNewComment then look up entries in
 * two static dictionaries, or create them when none match, comparing documents and windows with ==
 * inside try/catch so that a comparison that throws counts as no match. Update writes the wanted
 * visibility before applying it to the pane. When a pane's visibility changes, the event handler
 * copies the new state back into the document dictionary and refreshes the ribbon, or drops the
 * pane once its window is gone.
 */
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using IxlaLix.ReportSystem.Common;
using NetOffice.OfficeApi.Tools;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class CommentsFunc
    {
        /// <summary>
        /// Held by Update and IsShowingTaskPane around their reads and writes of the static
        /// dictionaries.
        /// </summary>
        private static object syncObj = new object();

        /// <summary>
        /// Maps each Word window to the pane built for it; GetTaskPane fills it and
        /// TaskPane_VisibleStateChangeEvent removes entries.
        /// </summary>
        static Dictionary<Window, NetOffice.OfficeApi.CustomTaskPane> taskPanes = new Dictionary<Window, NetOffice.OfficeApi.CustomTaskPane>();


        /// <summary>
        /// Wanted pane visibility per document, keyed by a proxy from WordHelper.DuplicateDocProxy
        /// rather than the caller's object; entries are found by scanning with ==, not by key
        /// lookup.
        /// </summary>
        static Dictionary<Document, bool> taskPaneVisibleDic = new Dictionary<Document, bool>();

        static WordAddinBase wordAddin;

        static NetOffice.WordApi.Application wordApp;
        static Type taskpaneType = null;

        /// <summary>
        /// Must run before the other members: it stores the add-in, takes the Word application from
        /// its MyApplication and keeps the control type that ConstructTaskPane passes to
        /// MyTaskPanes.Add.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Register(WordAddinBase addin, Type paneType)
        {
            wordAddin = addin;
            wordApp = ((NetOffice.WordApi._Application)addin.MyApplication).Application;

            taskpaneType = paneType;
        }

        /// <summary>
        /// Disposes the stored Word application proxy; the other static fields keep their values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Unregister()
        {
            if (wordApp != null)
                wordApp.Dispose();

        }

        /// <summary>
        /// Writes the dictionary first because UpdateDoc hides the pane whenever it finds no entry
        /// for the document.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Update(NetOffice.WordApi.Document wordDoc, bool visible)
        {
            lock (syncObj)
            {
                UpdateDic(wordDoc, visible);

                UpdateDoc(wordDoc, visible);
            }
        }

        /// <summary>
        /// Returns the stored visibility, or for an unknown document adds a proxy entry set to
        /// false and returns false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsShowingTaskPane(NetOffice.WordApi.Document wordDoc)
        {
            lock (syncObj)
            {
                foreach (var item in taskPaneVisibleDic)
                {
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

                var docProxy = WordHelper.DuplicateDocProxy(wordDoc);
                taskPaneVisibleDic.Add(docProxy, false);
                return false;
            }
        }

        /// <summary>
        /// Forces the pane visible, then calls AddNewComment on its content control through dynamic
        /// binding; a missing method or any exception from it is swallowed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void AddNewComment(NetOffice.WordApi.Document wordDoc)
        {
            CommentsFunc.Update(wordDoc, true);


            var pane = GetTaskPane(wordDoc) as NetOffice.OfficeApi.CustomTaskPane;
            dynamic control = pane.ContentControl;
            try
            {
                control.AddNewComment();
            }
            catch { }
        }



        /// <summary>
        /// Overwrites the visibility of the first matching entry and stops scanning; if none
        /// matches, a new proxy entry is added with the given value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void UpdateDic(NetOffice.WordApi.Document wordDoc, bool visible)
        {
            bool isAdd = false;
            foreach (var item in taskPaneVisibleDic)
            {
                try
                {
                    if (item.Key == wordDoc)
                    {
                        taskPaneVisibleDic[item.Key] = visible;
                        isAdd = true;
                        break;
                    }
                }
                catch
                {

                }
            }

            if (!isAdd)
            {
                var docProxy = WordHelper.DuplicateDocProxy(wordDoc);
                taskPaneVisibleDic.Add(docProxy, visible);
            }
        }

        /// <summary>
        /// Without a matching entry the pane is hidden; otherwise the pane changes only when its
        /// state differs, and becoming visible also makes the control load the document's comments
        /// through ShowComments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void UpdateDoc(NetOffice.WordApi.Document wordDoc, bool visible)
        {
            Document arg = null;
            try
            {
                arg = taskPaneVisibleDic.Keys.FirstOrDefault(k => { try { return k == wordDoc; } catch { return false; } });
            }
            catch
            {

            }


            var currPane = GetTaskPane(wordDoc);
            if (arg == null)
            {
                currPane.Visible = false;
                return;
            }


            // Returning here keeps ShowComments from running again for a pane that is already
            // visible.
            if (currPane.Visible == visible)
            {
                return;
            }

            currPane.Visible = visible;

            if (visible)
            {
                dynamic control = currPane.ContentControl;
                try
                {
                    control.ShowComments(wordDoc);
                }
                catch { }
            }
        }

        /// <summary>
        /// Matches panes by the document's current active window; when none matches, a new pane is
        /// built and stored under the window the pane itself reports.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static NetOffice.OfficeApi.CustomTaskPane GetTaskPane(NetOffice.WordApi.Document wordDoc)
        {
            foreach (var item in taskPanes)
            {
                try
                {
                    if (item.Key == wordDoc.ActiveWindow)
                    {
                        return item.Value;
                    }
                }
                catch
                {

                }
            }


            var ctp = ConstructTaskPane();
            taskPanes.Add(ctp.Window as NetOffice.WordApi.Window, ctp);

            return ctp;
        }

        /// <summary>
        /// Registers a hidden, right-docked pane of the stored control type with the add-in as its
        /// argument, creates the CTP through the factory by that type's full name at width 400,
        /// links the two, wires events, and subscribes the visibility handler before returning the
        /// linked pane.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static NetOffice.OfficeApi.CustomTaskPane ConstructTaskPane()
        {
            NetOffice.OfficeApi.CustomTaskPane ctp;

            var wdTaskPane = wordAddin.MyTaskPanes.Add(taskpaneType, "CommentsCommentsCollec请按“ctrl+t”添加批注tion");


            wdTaskPane.Visible = false;
            wdTaskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            wdTaskPane.Arguments = new object[] { wordAddin };
            wdTaskPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;

            ctp = wordAddin.MyTaskPaneFactory.CreateCTP(wdTaskPane.Type.FullName,
                           "CommentsCommentsCollec请按“ctrl+t”添加批注tion") as NetOffice.OfficeApi.CustomTaskPane;
            ctp.Width = 400;

            wdTaskPane.Pane = ctp;

            wdTaskPane.AssignEvents();

            wdTaskPane.IsLoaded = true;

            ctp.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;

            return wdTaskPane.Pane;
        }

        /// <summary>
        /// Finds the pane that raised the event; if it has no window, or reading its document
        /// throws, the pane is deleted and removed from the map, otherwise its new visibility is
        /// written to the document's entry and the ribbon is refreshed for that document.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void TaskPane_VisibleStateChangeEvent(NetOffice.OfficeApi._CustomTaskPane CustomTaskPaneInst)
        {
            foreach (var item in taskPanes)
            {
                if (item.Value == CustomTaskPaneInst)
                {
                    if (CustomTaskPaneInst.Window == null)
                    {
                        item.Value.Delete();
                        taskPanes.Remove(item.Key);
                    }
                    else
                    {
                        try
                        {

                            var key = item.Key.Document;
                            foreach (var item2 in taskPaneVisibleDic)
                            {
                                bool same = false;
                                try { same = item2.Key == key; } catch { }
                                if (same)
                                {
                                    taskPaneVisibleDic[item2.Key] = CustomTaskPaneInst.Visible;
                                    break;
                                }
                            }

                            wordAddin.UpdateRibbon(key);
                        }
                        catch
                        {
                            item.Value.Delete();
                            taskPanes.Remove(item.Key);
                        }
                    }

                    // Only one pane can match, so scanning ends here, which also stops the
                    // enumeration right after any Remove.
                    break;
                }
            }
        }

    }
}
