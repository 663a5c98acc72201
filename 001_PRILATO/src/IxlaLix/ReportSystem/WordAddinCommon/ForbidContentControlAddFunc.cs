/*
 * Removes content controls as soon as they are added to report documents, unless removal is
 * suppressed, and reports each add or pending delete through ContentControlAddedOrDeleted.
 * Register stores the Word application, hooks the currently active document, then subscribes to
 * new-document and document-open events so later documents are hooked the same way. Only documents
 * whose DocumentContext has IsReport set get the content-control handlers. Unregister detaches the
 * application events and disposes the stored wrapper, but leaves the per-document handlers
 * attached.
 */
using System;
using NetOffice.WordApi;

using Application = NetOffice.WordApi.Application;
using Bookmark = NetOffice.WordApi.Bookmark;
using PRILATO.Common.WordAddin;
using NetOffice.Exceptions;
using GarteLix.Addin.RibbonHandlers;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    internal class ForbidContentControlAddFunc
    {
        /// <summary>
        /// 表示在该类的注入代码是否还起作用
        /// </summary>
        public static bool TurnOff = false;

        /// <summary>
        /// Raised with the owning document after a control is added, whether or not it was removed,
        /// and before a control is deleted.
        /// </summary>
        public static event Action<Document> ContentControlAddedOrDeleted;

        static Application wordApp;

        public static void Register(WordAddinBase addin)
        {
            // Kept in a static field because the add handler reads its ScreenUpdating and
            // Unregister needs it later.
            wordApp = addin.Application.Application;
            Document doc = wordApp.TryGetActiveWordDocument();
            if (doc != null)
            {
                DocumentContext ctx = DocumentContext.GetContext(doc);
                if (ctx.IsReport)
                {
                    // Documents that are not reports are never hooked, so their content controls
                    // stay.
                    doc.ContentControlAfterAddEvent += Doc_ContentControlAfterAddEvent;
                    doc.ContentControlBeforeDeleteEvent += Doc_ContentControlBeforeDeleteEvent;
                }
                doc.Dispose(false);
            }
            wordApp.NewDocumentEvent += WordApp_NewDocumentEvent;
            wordApp.DocumentOpenEvent += WordApp_DocumentOpenEvent;
        }
        public static void Unregister()
        {
            // Skips the work if the wrapper is already disposed or is being disposed, which also
            // makes a second call a no-op.
            if (wordApp != null && !wordApp.IsDisposed && !wordApp.IsCurrentlyDisposing)
            {
                wordApp.NewDocumentEvent -= WordApp_NewDocumentEvent;
                wordApp.DocumentOpenEvent -= WordApp_DocumentOpenEvent;
                wordApp.Dispose();
            }
        }

        /// <summary>
        /// 打开一个新文档时触发
        /// </summary>
        /// <param name="doc"></param>
        private static void WordApp_DocumentOpenEvent(Document doc)
        {
            DocumentContext ctx = DocumentContext.GetContext(doc);
            if (ctx.IsReport)
            {
                doc.ContentControlAfterAddEvent += Doc_ContentControlAfterAddEvent;
                doc.ContentControlBeforeDeleteEvent += Doc_ContentControlBeforeDeleteEvent;
            }
        }

        /// <summary>
        /// 打开新文档时触发
        /// </summary>
        /// <param name="doc"></param>
        private static void WordApp_NewDocumentEvent(Document doc)
        {
            DocumentContext ctx = DocumentContext.GetContext(doc);
            if (ctx.IsReport)
            {
                doc.ContentControlAfterAddEvent += Doc_ContentControlAfterAddEvent;
                doc.ContentControlBeforeDeleteEvent += Doc_ContentControlBeforeDeleteEvent;
            }
        }

        /// <summary>
        /// 添加内容控件后触发这个事件，去掉这些内容控件。
        /// </summary>
        /// <param name="newContentControl"></param>
        /// <param name="inUndoRedo"></param>
        private static void Doc_ContentControlAfterAddEvent(ContentControl newContentControl, bool inUndoRedo)
        {
            // The using block disposes the control's wrapper after handling, whether or not Delete
            // ran.
            using (newContentControl)
            {
                try
                {
                    Document ownerDoc = newContentControl.Range.Document;
                    // Deletion is skipped while TurnOff is set, while either XBRL import flag is
                    // set, or while screen updating is off.
                    if (TurnOff
                        || ImportXbrlFunc.IsImportingXbrl
                        || !wordApp.ScreenUpdating
                        || ImportXbrl.IsImportingXbrl)
                    {
                    }
                    else
                        newContentControl.Delete();

                    // Any exception from Delete or from a subscriber is swallowed by the catch
                    // below, so this notification can be lost without any error surfacing.
                    if (ContentControlAddedOrDeleted != null)
                        ContentControlAddedOrDeleted(ownerDoc);
                }
                catch
                {

                }
            }
        }

        private static void Doc_ContentControlBeforeDeleteEvent(ContentControl OldContentControl, bool InUndoRedo)
        {
            // Word raises this before the control is removed, so subscribers see the document with
            // the control still present.
            if (ContentControlAddedOrDeleted != null)
                ContentControlAddedOrDeleted(OldContentControl.Range.Document);
        }
    }
}
