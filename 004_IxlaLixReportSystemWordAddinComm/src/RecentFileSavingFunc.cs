/*
 * Records Word report documents into a recent-file history once their window is destroyed and the
 * file has been written out. Register hooks Word's close and quit events. Closing a document
 * subscribes a handler for the next window deactivation, which checks whether the saved document
 * qualifies, stores its metadata in a DocInfo keyed by the document window handle, and subclasses
 * that window. When the window receives WM_NCDESTROY, a background thread waits for the file to be
 * released or changed, adds it to the repository and posts a message to the main program. Quit and
 * Unregister block on each entry's Saved event, for at most WaitMS in total.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IxlaLix.ReportSystem.Common;
using Log4cb;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class RecentFileSavingFunc
    {
        /// <summary>
        /// Process name used to find the main program instance to notify; it is set by Register.
        /// </summary>
        private static string ProcessNameOfMainProgram = null;
        /// <summary>
        /// Word application set by Register; the event handlers and Unregister use it, so Register
        /// must run first.
        /// </summary>
        private static NetOffice.WordApi.Application wordApp = null;
        /// <summary>
        /// Captured documents keyed by their document window handle; a later capture for the same
        /// handle replaces the earlier one. No code here removes entries, so quit and Unregister
        /// see every document captured in the session.
        /// </summary>
        private static Dictionary<IntPtr, DocInfo> DocInfoDic = new Dictionary<IntPtr, DocInfo>();
        /// <summary>
        /// Budget of 120 000 ms shared by all waits in WaitForSaves, not granted to each document
        /// separately.
        /// </summary>
        private static int WaitMS = 120 * 1000;
        /// <summary>
        /// 注册事件
        /// </summary>
        /// <param name="addin"></param>
        /// <param name="processNameOfMainProgram"></param>
        public static void Register(WordAddinBase addin, string processNameOfMainProgram)
        {
            // Casts the add-in's application object to reach the NetOffice Application that raises
            // the events.
            wordApp = ((NetOffice.WordApi._Application)addin.MyApplication).Application;
            ProcessNameOfMainProgram = processNameOfMainProgram;

            wordApp.DocumentBeforeCloseEvent += Application_DocumentBeforeCloseEvent;

            // 退出时如果还有文档保存，等待保存完成。
            wordApp.QuitEvent += WordApp_QuitEvent;
        }

        private static void WordApp_QuitEvent()
        {
            // Only entries whose save thread has started carry a Saved event; documents whose
            // window is not yet destroyed are not waited for here.
            if (DocInfoDic.Count > 0)
            {
                var events = new List<System.Threading.ManualResetEvent>();
                foreach (var wrapper in DocInfoDic.Values)
                {
                    if (wrapper.Saved != null)
                    {
                        events.Add(wrapper.Saved);
                    }
                }
                if (events != null && events.Count > 0)
                {
                    WaitForSaves(events);
                }
            }
        }

        /// <summary>
        /// Waits for each pending save in turn, all of them together for at most WaitMS.
        /// </summary>
        private static void WaitForSaves(IEnumerable<System.Threading.ManualResetEvent> events)
        {
            var timer = Stopwatch.StartNew();
            foreach (var saved in events)
            {
                // Each wait gets what remains of the budget. If the first save takes 100 s, the
                // second waits at most 20 s; once 120 s are spent, later waits use timeout 0 and
                // return at once.
                saved.WaitOne(Math.Max(0, WaitMS - (int)timer.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// 反注册
        /// </summary>
        public static void Unregister()
        {
            // Starts a save for each entry whose window has not been destroyed yet, so every
            // captured document is recorded before shutdown; afterwards each entry has a Saved
            // event to wait on.
            foreach (var wrapper in DocInfoDic.Values)
            {
                if (wrapper.Saved == null)
                {
                    SaveRecentFileAsync(wrapper);
                }
            }
            var events = DocInfoDic.Values.Select(r => r.Saved).ToArray();
            if (events != null && events.Length > 0)
            {
                WaitForSaves(events);
            }
            // Disposes the Word proxy only when it is neither disposed nor being disposed.
            if (wordApp != null && !wordApp.IsDisposed && !wordApp.IsCurrentlyDisposing)
            {
                wordApp.Dispose(true);
            }
        }

        /// <summary>
        /// 关闭文档前
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="cancel"></param>
        static void Application_DocumentBeforeCloseEvent(NetOffice.WordApi.Document wordDoc, ref bool cancel)
        {
            COMProxyLogger.LogCOMProxyCount("begin of Application_DocumentBeforeCloseEvent", wordApp);
            // Releases this proxy; the deactivate handler receives its own document proxy.
            wordDoc.Dispose();
            // The saved state and the window are examined on the next deactivation rather than
            // here; that handler unsubscribes itself, so it runs once per close.
            wordApp.WindowDeactivateEvent += Application_WindowDeactivateEvent;
            COMProxyLogger.LogCOMProxyCount("end of Application_DocumentBeforeCloseEvent", wordApp);
        }

        /// <summary>
        /// 当窗口失去焦点时（关闭最后一个窗口时）
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="window"></param>
        static void Application_WindowDeactivateEvent(NetOffice.WordApi.Document wordDoc, NetOffice.WordApi.Window window)
        {
            COMProxyLogger.LogCOMProxyCount("begin of Application_WindowDeactivateEvent", wordApp);
            // The using block disposes the document proxy on every path, including after an
            // exception.
            using (wordDoc)
            {
                try
                {
                    if (wordDoc.Saved)//如果文档已保存（bug#24298 : 由于定位前一下午发现的问题是定位保存时将文件关闭导致关掉了下午创建的文档）
                    {
                        DocumentContext context = DocumentContext.GetContext(wordDoc);
                        // Only report documents whose file exists on disk and whose type is a
                        // plain document qualify, so templates and never-saved documents are
                        // skipped.
                        if (context != null && context.IsReport && !string.IsNullOrEmpty(wordDoc.FullName)
                            && File.Exists(wordDoc.FullName) && wordDoc.Type == NetOffice.WordApi.Enums.WdDocumentType.wdTypeDocument)//保存的是文档类型的文件
                        {
                            var savingFileFolder = Path.GetDirectoryName(wordDoc.FullName);
                            var tempFolder = Path.GetTempPath();
                            if (!PathHelper.IsPathEqual(savingFileFolder, tempFolder))//如果不是保存的到temp目录（bug#15227 2015年5月23日，对于xbrl再次运行调整要素 会保存时会将原文件移动到temp下并重命名）
                            {
                                var xbrlInfo = new XbrlInfo(wordDoc);
                                var mappings = new XbrlMapping(wordDoc);
                                var isRecentFile = false;
                                // A document qualifies if it has any mappings; otherwise only if
                                // its report code resolves to a configuration that is not XBRL. An
                                // empty or unknown report code leaves it out.
                                if (mappings.Mappings.Count > 0)
                                {
                                    isRecentFile = true;
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(xbrlInfo.ReportCode))
                                    {
                                        var repConfig = Configuration.GetReportConfigByCode(xbrlInfo.ReportCode);
                                        if (repConfig != null && !repConfig.IsXBRL)//只显示未XBRL的
                                        {
                                            isRecentFile = true;
                                        }
                                    }
                                }
                                if (isRecentFile)//只在最近文档中显示自定义要素和非xbrl报表（不含比较分析）
                                {
                                    // Finds the document window under the active Word window by
                                    // its caption; a zero handle means no match, and nothing is
                                    // recorded.
                                    var hWnd = WordHelper.GetDocHwnd(WordHelper.GetActiveWordHwnd(wordApp.Application), window.Caption);
                                    if (hWnd != IntPtr.Zero)
                                    {
                                        var templateName = xbrlInfo.Template;
                                        // Falls back to the template name read from the document
                                        // when the XBRL info carries none.
                                        if (string.IsNullOrEmpty(templateName))
                                        {
                                            templateName = WordHelper.GetTemplateName(wordDoc);
                                        }
                                        var xbrl = new XBRLInfo
                                        {
                                            ReportCode = xbrlInfo.ReportCode,
                                            ReportDate = xbrlInfo.GongGaoRiQi,
                                            SN = xbrlInfo.GongGaoBianHao,
                                            ReportYear = xbrlInfo.ReportYear,
                                            WordTemplateName = templateName,
                                            SymbolCode = xbrlInfo.ZhengQuanDaiMa,
                                            SymbolName = xbrlInfo.ZhengQuanJianChen
                                        };
                                        var fileInfo = new FileInfo(wordDoc.FullName);
                                        // LastModifyTime is the baseline that SaveRecentFile
                                        // compares against to detect that the file has been
                                        // rewritten.
                                        var wrapper = new DocInfo() { FileName = wordDoc.FullName, XbrlInfo = xbrl, LastModifyTime = fileInfo.LastWriteTime };
                                        DocInfoDic[hWnd] = wrapper;
                                        var nWind = new NativeWindowWrapper();
                                        // Subclasses the window so that its WM_NCDESTROY reaches
                                        // Wrapper_WindowDestroy and starts the save.
                                        nWind.AssignHandle(hWnd);
                                        nWind.WindowDestroy += Wrapper_WindowDestroy;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed so the close goes on; the unsubscribe below
                    // still runs.
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "报表保存失败：");
                }
                // Unsubscribing whether or not the document qualified keeps this handler to a
                // single deactivation per close.
                wordApp.WindowDeactivateEvent -= Application_WindowDeactivateEvent;
            }
            COMProxyLogger.LogCOMProxyCount("end of Application_WindowDeactivateEvent", wordApp);
            window.Dispose();
        }

        private static void Wrapper_WindowDestroy(IntPtr hwnd)
        {
            DocInfo docInfo;
            // Windows that were not captured are ignored.
            if (DocInfoDic.TryGetValue(hwnd, out docInfo))
            {
                SaveRecentFileAsync(docInfo);
            }
        }

        private static void SaveRecentFileAsync(DocInfo docInfo)
        {
            // The event is created before the thread starts, so quit and Unregister can find it at
            // once. The save thread sets it after SaveRecentFile returns, whether or not recording
            // succeeded.
            docInfo.Saved = new System.Threading.ManualResetEvent(false);
            var savingThread = new System.Threading.Thread(SaveRecentFile);
            savingThread.Start(docInfo);
            // Sleep(0) gives up the rest of the time slice, letting the new thread get scheduled.
            System.Threading.Thread.Sleep(0);
        }

        /// <summary>
        /// 保存最近使用的文档
        /// </summary>
        private static void SaveRecentFile(object state)
        {
            // The state is the DocInfo passed by SaveRecentFileAsync.
            var wrapper = state as DocInfo;
            SaveRecentFile(wrapper);
            wrapper.Saved.Set();
        }

        private static void SaveRecentFile(DocInfo docInfo)
        {
            // If the file no longer exists, nothing is recorded, but the caller still sets Saved.
            if (File.Exists(docInfo.FileName))
            {
                //文件仍被占用且最后一次修改时间没有发生变化时继续等待
                do
                {
                    // Polls every 500 ms until the write time differs from the baseline or the
                    // file is no longer open. This loop has no limit of its own; only the waits in
                    // WaitForSaves are capped by WaitMS.
                    System.Threading.Thread.Sleep(500);
                }
                while (new FileInfo(docInfo.FileName).LastWriteTime == docInfo.LastModifyTime && WinAPI.IsFileOpened(docInfo.FileName));
                try
                {
                    using (new ProcessTimer(LogHelperLocator.LogHelper, "记录最近使用的文件", 0))
                    {
                        FileInfoRepository repo = new FileInfoRepository();
                        repo.Add(new FileHistory()
                        {
                            FileFullPath = docInfo.FileName,
                            LastAccessTime = DateTime.Now,
                            XbrlInfo = docInfo.XbrlInfo
                        });
                    }
                    // The main program is told to reload only after a successful add.
                    InformMainProgramRecentFileSaved();
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex);
                    // When the message carries that code, the repository is repaired and the add
                    // is retried once; any other error is only logged.
                    if (ex.Message.Contains("80020009"))//数据库文件大沙了
                    {
                        try
                        {
                            FileInfoRepository repo = new FileInfoRepository();
                            using (new ProcessTimer(LogHelperLocator.LogHelper, "记录最近使用的文件（尝试修复失败后在记录）", 0))
                            {
                                repo.RepairDB();
                            }
                            repo.Add(new FileHistory()
                            {
                                FileFullPath = docInfo.FileName,
                                LastAccessTime = DateTime.Now,
                                XbrlInfo = docInfo.XbrlInfo
                            });
                            InformMainProgramRecentFileSaved();
                        }
                        catch (Exception ex2)
                        {
                            LogHelperLocator.LogHelper.LogErrMsg(ex2);
                        }
                    }
                }
            }
        }

        private static void InformMainProgramRecentFileSaved()
        {
            //对主程序运行实例发送消息，通知重新加载最近文件
            var processes = Process.GetProcessesByName(ProcessNameOfMainProgram);
            // Only the first process found with that name is notified.
            if (processes != null)
            {
                var process = processes.FirstOrDefault();
                if (process != null)
                {
                    var mainWinHwd = ApplicationHelper.GetRunningInstanceMainWindowHandle(process);
                    // PostMessage does not wait for the main program to handle the message; the
                    // handle and result are logged for diagnosis.
                    var result = WinAPI.PostMessage(mainWinHwd, 49153, IntPtr.Zero, IntPtr.Zero);
                    LogHelperLocator.LogHelper.LogDebugMsg("SendToMessageToMainProgram", mainWinHwd, result);
                }
            }
        }

        /// <summary>
        /// Per-document capture holding the history metadata, the path, the baseline write time,
        /// and a Saved event that stays null until the save thread is started.
        /// </summary>
        class DocInfo
        {
            public XBRLInfo XbrlInfo { get; set; }
            public string FileName { get; set; }
            public DateTime LastModifyTime { get; set; }
            public System.Threading.ManualResetEvent Saved { get; set; }
        }
    }

    class NativeWindowWrapper : NativeWindow
    {
        /// <summary>
        /// 当窗口销毁时发生
        /// </summary>
        public event Action<IntPtr> WindowDestroy;
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // base.WndProc runs first, so default handling finishes before the notification; only
            // messages defined in WindowsMessages are examined.
            if (Enum.IsDefined(typeof(WindowsMessages), m.Msg))
            {
                if (m.Msg == (int)WindowsMessages.WM_NCDESTROY)
                {
                    OnWindowDestroy(m.HWnd);
                }
            }
        }

        protected void OnWindowDestroy(IntPtr hwnd)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var action = WindowDestroy;
            if (action != null)
            {
                action(hwnd);
            }
        }
    }

}
