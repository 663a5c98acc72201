using static PRILATO.Common.Utils.Logger;
using NetOffice.WordApi;
using System;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.GlobalHelperModules;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// WPS Documents is floating contents, when you close them, it needed to be recreated again.
    /// Here provide a event listener, to call the word's document's remove event handler.
    /// </summary>
    class DocumentCloseListener
    {
        private static Application wordApp;

        static DocumentCloseListener()
        {
            // Subscribes once, the first time the class is used; nothing in this class
            // unsubscribes it.
            wordApp = GlobalModule.Application;

            wordApp.DocumentBeforeCloseEvent += Application_DocumentBeforeCloseEvent;
        }

        private static void Application_DocumentBeforeCloseEvent(Document wordDoc, ref bool cancel)
        {
            // Releases only this event's COM proxy, not the document itself.
            wordDoc.Dispose();

            //Application.WindowDeactivate is fired before Close, so we need to listen the WindowDeactivate event first.
            //Some stupid COMObject always keep refereced by some other COMObject, and do not Dispose it->This causes the win32
            //process never get exit and stay there keeping the document from being deleted -> and the tmp key files never get Delete.
            //It is better to dispose objects whatever you can.
            wordApp.WindowDeactivateEvent += Application_WindowDeactivateEvent;
        }

        static void Application_WindowDeactivateEvent(Document wordDoc, Window window)
        {
            using (Document doc = wordDoc)
            {
                try
                {
                    // Only a document with no unsaved changes gets a window watcher. For any other
                    // document this handler raises nothing.
                    if (doc.Saved)
                    {
                        IntPtr hwnd = WordHelper.GetActiveWordHwnd(wordApp.Application);
                        IntPtr docHwnd = WordHelper.GetDocHwnd(hwnd, window.Caption);
                        if (docHwnd != IntPtr.Zero)
                        {
                            NativeWindowWrapper wrapper = new NativeWindowWrapper();
                            wrapper.AssignHandle(docHwnd);
                            // doc is disposed when the using block ends, so the wrapper keeps its
                            // own duplicate proxy to pass to DocumentClosed.
                            wrapper.WordDoc = WordHelper.DuplicateDocProxy(doc);
                            wrapper.WindowDestroy += Wrapper_WindowDestroy;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    LogHelper.LogErrMsg(ex, "关闭指定的Word文档后释放资源失败");
                }

                // One-shot: the handler is removed after the first deactivation that follows a
                // close, whether or not a watcher was attached.
                wordApp.WindowDeactivateEvent -= Application_WindowDeactivateEvent;
            }
            window.Dispose();
        }

        /// <summary>
        /// Raised when the native document window is destroyed.
        /// </summary>
        static void Wrapper_WindowDestroy(NativeWindowWrapper sender, IntPtr hwnd)
        {
            if (DocumentClosed != null)
            {
                try
                {
                    // Exceptions from subscribers are swallowed so they never escape the
                    // window-destroy callback.
                    DocumentClosed(sender.WordDoc);
                }
                catch
                {
                }
            }
        }

        internal static event Action<Document> DocumentClosed;
    }
}
