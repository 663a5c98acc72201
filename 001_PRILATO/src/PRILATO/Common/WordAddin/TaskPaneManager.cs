/*
 * Keeps one custom task pane of type TPane per Word document window, built on first request and
 * cached in a static list that the lookup, the event handlers and DisposeAll all share. The static
 * constructor runs on first use of a closed TPane type. It reads TPane's CustomPaneAttribute, or
 * uses defaults, and hooks document close, new and open events. Each of these handlers hides any
 * cached pane whose window has no document or shows the document in the event. GetTaskPane returns
 * the pane for the document's active window, or builds one through ConstructTaskPane via the
 * add-in's task pane factory.
 */
using System;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi;
using System.Collections.Generic;
using System.Linq;
using Application = NetOffice.WordApi.Application;
using CustomTaskPane = NetOffice.OfficeApi.CustomTaskPane;
using Document = NetOffice.WordApi.Document;
using Window = NetOffice.WordApi.Window;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// 自定义任务窗格管理器
    /// </summary>
    /// <typeparam name="TPane"></typeparam>
    internal class TaskPaneManager<TPane>
    {
        /// <summary>
        /// Static fields exist once per closed generic type, so each TPane type keeps its own
        /// separate pane list.
        /// </summary>
        private static List<CustomTaskPane> taskPanes = new List<CustomTaskPane>();

        /// <summary>
        /// Guards the find-or-create sequence in GetTaskPane, so two callers cannot both miss and
        /// add a pane for the same window.
        /// </summary>
        private static object syncRoot = new object();

        /// <summary>
        /// 窗格属性
        /// </summary>
        private static CustomPaneAttribute customPaneAttr = null;

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static TaskPaneManager()
        {
            //获取自定义任务窗格属性
            object[] atts = typeof(TPane).GetCustomAttributes(typeof(CustomPaneAttribute), false);
            if (atts.Length > 0)
            {
                // Only one attribute can be present, because AllowMultiple is false.
                customPaneAttr = atts.FirstOrDefault() as CustomPaneAttribute;
            }
            else
            {
                // The fallback keeps the constructor's right-side docking. Height int.MinValue
                // means "leave height unset" in ConstructTaskPane.
                customPaneAttr = new CustomPaneAttribute()
                {
                    Title = null,
                    Width = 400,
                    Height = int.MinValue
                };
            }
            //注册文档关闭事件
            DocumentCloseListener.DocumentClosed += DocumentCloseListener_DocumentClosed;
            //注册新建文档、打开文档事件
            WordAddinBase.Instance.Application.NewDocumentEvent += Application_NewDocumentEvent;
            WordAddinBase.Instance.Application.DocumentOpenEvent += Application_DocumentOpenEvent;
        }

        /// <summary>
        /// 打开文件事件响应函数
        /// </summary>
        /// <param name="doc"></param>
        private static void Application_DocumentOpenEvent(Document doc)
        {
            foreach (CustomTaskPane pane in taskPanes)
            {
                try
                {
                    // If the cast gives null, win.Document throws and the empty catch skips this
                    // pane. The using block disposes the NetOffice wrapper after the check.
                    using (Window win = pane.Window as Window)
                    {
                        // A null document means the pane's window has lost its document, so the
                        // pane is hidden as well.
                        if (win.Document == null || win.Document == doc)
                            pane.Visible = false;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// 新建文件事件响应函数
        /// </summary>
        /// <param name="doc"></param>
        private static void Application_NewDocumentEvent(Document doc)
        {
            foreach (CustomTaskPane pane in taskPanes)
            {
                try
                {
                    using (Window win = pane.Window as Window)
                    {
                        if (win.Document == null || win.Document == doc)
                            pane.Visible = false;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// 文档关闭时事件响应函数
        /// </summary>
        /// <param name="wordDoc"></param>
        private static void DocumentCloseListener_DocumentClosed(Document wordDoc)
        {
            foreach (CustomTaskPane pane in taskPanes)
            {
                try
                {
                    using (Window win = pane.Window as Window)
                    {
                        if (win.Document == null || win.Document == wordDoc)
                            pane.Visible = false;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// 获取任务窗格
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        public static CustomTaskPane GetTaskPane(Document wordDoc)
        {
            // A null document returns null without creating or caching anything.
            if (wordDoc == null)
                return null;

            lock (syncRoot)
            {
                //检查该文档是否已有绑定的自定义任务窗格
                foreach (CustomTaskPane pane in taskPanes)
                {
                    try
                    {
                        using (Window win = pane.Window as Window)
                        {
                            // Matching is by the document's current active window. A document open
                            // in two windows therefore gets a separate pane for each window that
                            // was active when called.
                            if (win == wordDoc.ActiveWindow)
                                return pane;
                        }
                    }
                    catch { }
                }

                //构建新的自定义任务窗格
                CustomTaskPane taskPane = ConstructTaskPane(wordDoc);
                //成功构建，则加入集合
                if (taskPane != null)
                    taskPanes.Add(taskPane);
                // This can be null when no task pane factory is set. In that case nothing is
                // cached, so the next call tries again.
                return taskPane;
            }
        }

        /// <summary>
        /// 构建自定义任务窗格
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        private static CustomTaskPane ConstructTaskPane(Document wordDoc)
        {
            if (WordAddinBase.Instance.TaskPaneFactory == null)
                return null;

            //自定义任务窗格类
            var defineClass = typeof(TPane);
            // Registers TPane with the add-in's pane list before creation, so the factory can
            // resolve it by type name.
            var info = WordAddinBase.Instance.TaskPanes.Add(defineClass, customPaneAttr.Title);

            //初始化参数
            info.Visible = false;
            info.DockPosition = customPaneAttr.DockPosition;
            info.Arguments = new object[] { WordAddinBase.Instance };
            info.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;

            // Creates the pane in the document's active window. The registered type is looked up
            // through its full name.
            CustomTaskPane pane = WordAddinBase.Instance.TaskPaneFactory.CreateCTP(info.Type.FullName, customPaneAttr.Title, wordDoc.ActiveWindow) as CustomTaskPane;

            //初始化窗格参数
            info.Pane = pane;
            // The dock position is set on the created pane as well as on the registration info.
            pane.DockPosition = customPaneAttr.DockPosition;
            info.AssignEvents();
            info.IsLoaded = true;

            // int.MinValue is the "not set" marker. The default attribute therefore applies width
            // 400 and leaves height to Office.
            if (customPaneAttr.Width != int.MinValue)
                info.Pane.Width = customPaneAttr.Width;
            if (customPaneAttr.Height != int.MinValue)
                info.Pane.Height = customPaneAttr.Height;
            return info.Pane;
        }

        /// <summary>
        /// 销毁所有自定义任务窗格
        /// </summary>
        public static void DisposeAll()
        {
            // Panes are hidden, not deleted. A failing pane is ignored so the rest are still
            // hidden.
            foreach (CustomTaskPane pane in taskPanes)
            {
                try
                {
                    pane.Visible = false;
                }
                catch { }
            }
            // After clearing, GetTaskPane builds fresh panes on its next call for each window.
            taskPanes.Clear();
        }
    }

    /// <summary>
    /// 标记自定义任务窗格属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    internal class CustomPaneAttribute : System.Attribute
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public CustomPaneAttribute()
        {
            // These defaults match the fallback in TaskPaneManager's static constructor.
            DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;
            Width = 400;
            Height = int.MinValue;
        }

        public string Title { get; set; }

        public int Height { get; set; }

        public int Width { get; set; }

        public MsoCTPDockPosition DockPosition { get; set; }

        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
    }
}
