/*
 * Stops users from adding content controls to report documents in Word, and tells listeners when a
 * control is added or about to be deleted. Register stores the Word application and hooks the
 * active document if its DocumentContext marks it as a report. It then hooks new and opened
 * documents, so each report document gets the same two handlers. The add handler deletes the new
 * control unless a suppression condition holds. Both handlers raise ContentControlAddedOrDeleted
 * with the affected document, and Unregister removes only the application-level hooks.
 */
using NetOffice.WordApi;
using System;
using System.Collections.Generic;

using IxlaLix.ReportSystem.Common;
using IxlaLix.ReportSystem.WordAddinCommon;


namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// 监听word文档中内容控件变化事件，当文档中内容控件增加时，自动删除新增的内容控件
    /// </summary>
    public class ForbidContentControlAddFunc
    {
        /// <summary>
        /// When true, added content controls are kept, but ContentControlAddedOrDeleted is still
        /// raised.
        /// </summary>
        public static bool TurnOff = false;
        /// <summary>
        /// Backing multicast delegate for ContentControlAddedOrDeleted; it is null while nothing is
        /// subscribed.
        /// </summary>
        private static Action<Document> ph=null;
        /// <summary>
        /// Set by Register and read by the add handler for ScreenUpdating, so Register must run
        /// before any document handler fires.
        /// </summary>
        private static Application wordApp;
        public static event Action<Document> ContentControlAddedOrDeleted
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add
            {
                // Lock-free subscribe: combine the handler with a snapshot of ph and publish it
                // only if ph still equals that snapshot. If another thread changed ph meanwhile,
                // CompareExchange returns the newer value and the loop retries with it.
                Action<Document> action = ph;
                Action<Document> action2;
                do
                {
                    action2 = action;
                    Action<Document> value2 = (Action<Document>)Delegate.Combine(action2, value);
                    action = System.Threading.Interlocked.CompareExchange(ref ph, value2, action2);
                }
                while (action != action2);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove
            {
                // Same retry loop as add, but using Delegate.Remove; removing a handler that was
                // never added leaves ph unchanged.
                Action<Document> action = ph;
                Action<Document> action2;
                do
                {
                    action2 = action;
                    Action<Document> value2 = (Action<Document>)Delegate.Remove(action2, value);
                    action = System.Threading.Interlocked.CompareExchange(ref ph, value2, action2);
                }
                while (action != action2);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Register(WordAddinBase addin)
        {
            wordApp = addin.MyApplication.Application;

            // Only the document that is active at registration time is hooked here; other
            // documents already open are not.
            Document doc = WordHelper.TryGetActiveWordDocument(wordApp);
            if (doc != null)
            {
                DocumentContext context = DocumentContext.GetContext(doc);
                if (context.IsReport)
                {
                    doc.ContentControlAfterAddEvent += Doc_ContentControlAfterAddEvent;
                    doc.ContentControlBeforeDeleteEvent += Doc_ContentControlBeforeDeleteEvent;
                }
                doc.Dispose(false);
            }

            wordApp.NewDocumentEvent += WordApp_NewDocumentEvent;
            wordApp.DocumentOpenEvent += WordApp_DocumentOpenEvent;

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Unregister()
        {
            // Skips the unhook when Register never ran or the application proxy is already
            // disposed or disposing.
            if (wordApp != null && !wordApp.IsDisposed && !wordApp.IsCurrentlyDisposing)
            {
                wordApp.NewDocumentEvent -= WordApp_NewDocumentEvent;
                wordApp.DocumentOpenEvent -= WordApp_DocumentOpenEvent;
                wordApp.Dispose(true);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void WordApp_DocumentOpenEvent(Document doc)
        {
            // Documents that are not reports get no handlers, so content controls can be added
            // freely in them.
            DocumentContext context = DocumentContext.GetContext(doc);
            if (context.IsReport)
            {
                doc.ContentControlAfterAddEvent += Doc_ContentControlAfterAddEvent;
                doc.ContentControlBeforeDeleteEvent += Doc_ContentControlBeforeDeleteEvent;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void WordApp_NewDocumentEvent(Document doc)
        {
            DocumentContext context = DocumentContext.GetContext(doc);
            if (context.IsReport)
            {
                doc.ContentControlAfterAddEvent += Doc_ContentControlAfterAddEvent;
                doc.ContentControlBeforeDeleteEvent += Doc_ContentControlBeforeDeleteEvent;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void Doc_ContentControlAfterAddEvent(ContentControl newContentControl, bool inUndoRedo)
        {
            using (newContentControl)
            {
                Document document = newContentControl.Range.Document;
                // Deletion is skipped while TurnOff is set, while ImportXbrlFunc reports an import
                // in progress, or while screen updating is off, which is the state GenerateSummary
                // and UpdateDoc put Word in during their own edits.
                if (!TurnOff && !ImportXbrlFunc.IsImportingXbrl && wordApp.ScreenUpdating)
                {
                    // 已打开文档增加了新建content control,这里自动删除该内容控件
                    newContentControl.Delete();
                }

                // Subscribers are notified whether or not the control was deleted.
                if (ph != null)
                {
                    ph(document);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void Doc_ContentControlBeforeDeleteEvent(ContentControl OldContentControl, bool InUndoRedo)
        {
            // Raised before the control is removed, so its Range still leads to the owning
            // document.
            if (ph != null)
            {
                ph(OldContentControl.Range.Document);
            }
        }

    }
}
