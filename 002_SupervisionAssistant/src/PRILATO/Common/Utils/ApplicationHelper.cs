/*
 * Process-level helpers used by the add-in for elevation checks, crash handling, native library
 * lookup and finding an instance that is already running. The crash handler fetches its logger
 * from the AppDomain data slot filled at registration, logs the failure and writes a minidump
 * beside the DLL. The main window handle travels between instances through a text file:
 * SaveMainWindowHandle writes it beside this DLL, and GetRunningInstanceMainWindowHandle reads it,
 * looking first beside the other process's executable. The file and Explorer helpers swallow their
 * exceptions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;

namespace PRILATO.Common.Utils
{
    class ApplicationHelper
    {
        /// <summary>
        /// 当前进程是否是管理源权限
        /// </summary>
        /// <returns></returns>
        public static bool IsAdministrator()
        {
            return (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// 程序崩溃事件处理
        /// </summary>
        public static void RegisterAppDomainExceptionHandler(Log4cb.Log4cbHelper logger)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // The static handler has no other link to the logger, so it reads it back from the
            // AppDomain under the same "Logger" key; a missing logger only skips logging.
            AppDomain.CurrentDomain.SetData("Logger", logger);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string message = null;
            var logger = AppDomain.CurrentDomain.GetData("Logger") as Log4cb.Log4cbHelper;
            // Exception objects go to the logger whole, while any other thrown object is logged
            // through its ToString text.
            var exp = e.ExceptionObject as Exception;
            if (exp != null)
            {
                if (logger != null)
                {
                    logger.LogErrMsg(exp, "AddIn崩溃");
                }

                message = exp.Message;
            }
            else if (e.ExceptionObject != null)
            {
                message = e.ExceptionObject.ToString();
                if (logger != null)
                {
                    logger.LogErrMsg("AddIn崩溃，异常信息：{0}", new object[] { message });
                }
            }
            else
            {
                if (e != null)
                {
                    message = e.ToString();
                }
                if (logger != null)
                {
                    logger.LogErrMsg("AddIn崩溃，异常信息：{0}", new object[] { message });
                }
            }

            //直接从VS启动则不创建Dump文件
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                // Dump files are named by local time to the second, so two crashes within the same
                // second target the same file name.
                MiniDump.Dump(Path.Combine(DllPathHelper.GetDllLocation(), @"Log", DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + ".dmp"));
            }
        }

        /// <summary>
        /// 设置程序集查询路径
        /// </summary>
        public static void SetDllPath()
        {
            var envPath = Environment.GetEnvironmentVariable("PATH");

            // The folder is appended, so folders already on PATH are searched first; x64 or x86 is
            // chosen by the bitness of the running process, and the change only affects this
            // process.
            envPath += ";" + Path.Combine(DllPathHelper.GetDllLocation(), Environment.Is64BitProcess ? @"assets\x64" : @"assets\x86");

            Environment.SetEnvironmentVariable("PATH", envPath, EnvironmentVariableTarget.Process);
        }

        /// <summary>
        /// 获取已经运行的进程窗体句柄
        /// </summary>
        /// <param name="runningProcess"></param>
        /// <returns></returns>
        public static IntPtr GetRunningInstanceMainWindowHandle(Process runningProcess)
        {
            try
            {
                var fileName = null as string;
                try
                {
                    // If reading the other process's MainModule throws, the file beside this DLL
                    // is read instead.
                    fileName = Path.Combine(Path.GetDirectoryName(runningProcess.MainModule.FileName), @"督导助手.MainWindow.handle");
                }
                catch
                {
                    fileName = Path.Combine(DllPathHelper.GetDllLocation(), @"督导助手.MainWindow.handle");
                }
                string handleContent = File.ReadAllText(fileName);

                long handle;
                // SaveMainWindowHandle writes IntPtr.ToString, a decimal number, which
                // long.TryParse reads back; a missing file, non-numeric text or any exception
                // yields IntPtr.Zero.
                if (!string.IsNullOrEmpty(handleContent) && long.TryParse(handleContent, out handle))
                {
                    return new IntPtr(handle);
                }
            }
            catch { }
            return new IntPtr(0);
        }

        /// <summary>
        /// 保存主窗体句柄
        /// </summary>
        /// <param name="handle"></param>
        public static void SaveMainWindowHandle(IntPtr handle)
        {
            var fileName = Path.Combine(DllPathHelper.GetDllLocation(), @"督导助手.MainWindow.handle");
            try
            {
                File.WriteAllText(fileName, handle.ToString());
            }
            catch { }
        }

        /// <summary>
        /// 打开资源管理器并且选择文件
        /// </summary>
        /// <param name="filePath"></param>
        public static void TryOpenExplorerAndSelectFile(string filePath)
        {
            // The /select, switch makes Explorer open the containing folder with the file
            // highlighted; the quotes keep paths with spaces together.
            var arguments = @"/select,""" + filePath + "\"";
            try
            {
                System.Diagnostics.Process.Start("explorer.exe", arguments);
            }
            catch { }
        }
    }
}
