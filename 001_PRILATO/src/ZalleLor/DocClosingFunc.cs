/*
 * Watches Word document closes and, when a saved document's window is destroyed, may start the
 * editor executable to verify that document. Register stores the Word application in static state
 * and hooks DocumentBeforeClose. That handler subscribes WindowDeactivate for one run; the
 * deactivate handler checks the document, finds its window handle by caption, records a DocInfo
 * keyed by that handle in the static dictionary, and subclasses the window. When the window
 * receives WM_NCDESTROY, the recorded file path is looked up and OpenExe decides whether to launch
 * the editor. Register must run before any event fires, because the handlers use wordApp.
 */
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace ZalleLor
{
    public class DocClosingFunc
    {
        /// <summary>
        /// Executable name joined to the add-in DLL's directory when the editor is launched.
        /// </summary>
        private static String ProcessNameOfMainProgram = "GarteLix_Editor.exe";
        private static NetOffice.WordApi.Application wordApp = null;
        /// <summary>
        /// Maps a document window handle to the file it showed; filled on deactivate and read on
        /// window destruction.
        /// </summary>
        private static Dictionary<IntPtr, DocInfo> DocInfoDic = new Dictionary<IntPtr, DocInfo>();
        private static int WaitMS = 120000;

        public static void Register(PRILATO.Common.WordAddin.WordAddinBase addin)
        {
            wordApp = addin.Application;
            wordApp.DocumentBeforeCloseEvent += new NetOffice.WordApi.Application_DocumentBeforeCloseEventHandler(Application_DocumentBeforeCloseEvent);
            wordApp.QuitEvent += WordApp_QuitEvent;
        }
        private static void WordApp_QuitEvent()
        {

        }
        private static void Application_DocumentBeforeCloseEvent(NetOffice.WordApi.Document wordDoc, ref bool cancel)
        {
            // Releases the NetOffice proxy handed to this event; the deactivate event later
            // supplies its own Document object.
            wordDoc.Dispose();

            // Deferred to deactivation; the handler unsubscribes itself after one run.
            wordApp.WindowDeactivateEvent += new NetOffice.WordApi.Application_WindowDeactivateEventHandler(Application_WindowDeactivateEvent);
        }
        private static void Application_WindowDeactivateEvent(NetOffice.WordApi.Document wordDoc, NetOffice.WordApi.Window window)
        {
            using (wordDoc)
            {
                try
                {
                    // Only saved, on-disk, ordinary documents qualify; unsaved changes, templates
                    // and unnamed documents are skipped.
                    if (wordDoc.Saved && !String.IsNullOrEmpty(wordDoc.FullName) && File.Exists(wordDoc.FullName) && wordDoc.Type == WdDocumentType.wdTypeDocument)
                    {
                        string dir1 = Path.GetDirectoryName(wordDoc.FullName);
                        string dir2 = Path.GetTempPath();
                        // Documents in the temp directory are ignored.
                        if (!PathHelper.IsPathEqual(dir1, dir2))
                        {
                            IntPtr hWordAppAtThisTime = WordHelper.GetActiveWordHwnd(wordApp.Application);
                            //获得对应的Hwnd
                            IntPtr hwnd = WordHelper.GetDocHwnd(hWordAppAtThisTime, window.Caption);
                            if (hwnd != IntPtr.Zero)
                            {
                                FileInfo fi = new FileInfo(wordDoc.FullName);

                                DocInfo docInfo = new DocInfo { FileName = wordDoc.FullName, LastModifyTime = fi.LastWriteTime, Saved = new ManualResetEvent(false) };
                                // The indexer overwrites any earlier entry for the same handle
                                // rather than throwing.
                                DocInfoDic[hwnd] = docInfo;

                                //窗口销毁时启动GarteLix编辑器
                                var wrapper = new NativeWindowWrapper();
                                // Subclassing the handle routes its messages through
                                // NativeWindowWrapper.WndProc, which raises WindowDestroy.
                                wrapper.AssignHandle(hwnd);
                                wrapper.WindowDestroy += Wrapper_WindowDestroy;
                            }
                        }


                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed; the unsubscribe below is outside the try,
                    // so it still runs.
                    LogHelper.LogErrMsg(ex, "Error when call OpenExe");
                }

                wordApp.WindowDeactivateEvent -= new NetOffice.WordApi.Application_WindowDeactivateEventHandler(Application_WindowDeactivateEvent);
            }

            window.Dispose();
        }
        //启动GarteLix编辑器，除非存在审核任务
        private static void OpenExe(DocInfo Doc)
        {
            string fn = Doc.FileName;
            // The task lookup uses the normalized form of the path.
            if (String.IsNullOrEmpty(fn)) return;
            fn = PathHelper.NormalizePath(fn);

            try
            {
                var repository = new SupervisionAssistant.TaskRepository();
                List<SupervisionAssistant.TASK> tasks = repository.GetRecordsByLocalPath(fn);
                // Launches only for a Verify task with no Check task for the same path: tasks
                // [Verify Id 7] start the editor with "-id 7 -r", while [Verify, Check] start
                // nothing.
                var task = tasks.FirstOrDefault(t => t.TaskType == (int)SupervisionAssistant.TaskType.Verify);
                if (task != null && !tasks.Any(t => t.TaskType == (int)SupervisionAssistant.TaskType.Check))
                {
                    string exeFileName = Path.Combine(DllPathHelper.GetDllLocation(), ProcessNameOfMainProgram);
                    Process.Start(exeFileName, String.Format("-id {0} -r", task.Id));
                }
            }
            catch
            {

            }
        }
        //窗口被销毁时启动GarteLix编辑器
        private static void Wrapper_WindowDestroy(IntPtr hwnd)
        {
            DocInfo doc;
            // Handles that were never recorded are ignored.
            if (DocInfoDic.TryGetValue(hwnd, out doc))
            {
                OpenExe(doc);
            }
        }

        private class NativeWindowWrapper : NativeWindow
        {
            public event Action<IntPtr> WindowDestroy;

            protected override void WndProc(ref Message m)
            {
                // Default processing runs first; the event is raised afterwards.
                base.WndProc(ref m);
                // Messages not defined in WindowsMessages are skipped before the cast.
                if (Enum.IsDefined(typeof(WindowsMessages), m.Msg))
                {
                    var me = (WindowsMessages)m.Msg;
                    switch (me)
                    {
                        // WM_NCDESTROY is the last message a window gets, so the editor starts
                        // only once the document window is gone.
                        case WindowsMessages.WM_NCDESTROY:
                            OnWindowDestroy(m.HWnd);
                            break;
                    }
                }
            }

            protected void OnWindowDestroy(IntPtr hwnd)
            {
                // Copying the delegate to a local avoids a null call if the handler is removed
                // between the check and the invoke.
                var handler = WindowDestroy;
                if (handler != null)
                    handler(hwnd);
            }
        }

        private class DocInfo
        {
            /// <summary>
            /// OpenExe reads FileName; LastModifyTime and Saved are set when the entry is created.
            /// </summary>
            public String FileName { get; set; }
            public DateTime LastModifyTime { get; set; }
            public ManualResetEvent Saved { get; set; }
        }
    }
}
