/*
 * Provides process-wide helpers for a Windows desktop program: an administrator check and a crash
 * handler that logs unhandled exceptions and writes a minidump. It also extends the process PATH
 * with a native-library folder and uses a small file to pass the main window handle between
 * instances. The crash handler finds its logger through an AppDomain data slot that
 * RegisterAppDomainExceptionHandler sets. SaveMainWindowHandle writes the file that
 * GetRunningInstanceMainWindowHandle later reads.
 */
using Log4cb;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;

namespace PRILATO.Common.Utils
{
    class ApplicationHelper
    {
        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void RegisterAppDomainExceptionHandler(Log4cbHelper logger)
        {
            // The static handler reads the logger back from the AppDomain data slot. Calling this
            // twice subscribes the handler twice, so each crash would be logged and dumped twice.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            AppDomain.CurrentDomain.SetData("ExceptionLogger", logger);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string message = null;
            // Null when registration never stored a logger; the handler then still works out the
            // message and writes the dump but logs nothing.
            Log4cbHelper logger = AppDomain.CurrentDomain.GetData("ExceptionLogger") as Log4cbHelper;
            if (e.ExceptionObject is Exception)
            {
                Exception ex = (Exception)e.ExceptionObject;

                if (logger != null)
                    logger.LogErrMsg(ex, "Current AppDomain Exception:");
                message = ex.Message;

            }
            else if (e.ExceptionObject != null)
            {
                message = e.ExceptionObject.ToString();
                if (logger != null)
                    logger.LogErrMsg("Current AppDomain throwd an NonException:{0}", message);

            }
            else
            {
                if (e != null)
                {
                    message = e.ToString();
                }
                if (logger != null)
                    logger.LogErrMsg("Current AppDomain throwd an NonException:{0}", message);
            }

            // No dump is written while a debugger is attached. The file name holds only the day,
            // so every crash on the same day targets the same path.
            if (!Debugger.IsAttached)
                MiniDump.Dump(Path.Combine(DllPathHelper.GetDllLocation(), "PRILATO.Dump", DateTime.Now.ToString("yyMMdd") + ".DMP"));
        }


        public static void SetDllPath()
        {
            string systemPath = Environment.GetEnvironmentVariable("PATH");

            // Appends, so each call adds the folder again, and the change applies only to this
            // process. The folder matches the process bitness, so the loader finds native DLLs of
            // the right width.
            systemPath = systemPath + ";" + Path.Combine(DllPathHelper.GetDllLocation(), Environment.Is64BitProcess ? "PRILATO.Data64" : "PRILATO.Data32");
            Environment.SetEnvironmentVariable("PATH", systemPath, EnvironmentVariableTarget.Process);
        }

        public static IntPtr GetRunningInstanceMainWindowHandle(Process runningProcess)
        {
            try
            {
                string handleCacheFile = null;
                try
                {
                    // Reading another process's main module can throw; the fallback assumes the
                    // other instance runs from this assembly's folder.
                    handleCacheFile = Path.Combine(Path.GetDirectoryName(runningProcess.MainModule.FileName), ".mainwindowhandle");
                }
                catch
                {
                    handleCacheFile = Path.Combine(DllPathHelper.GetDllLocation(), ".mainwindowhandle");
                }
                string s = File.ReadAllText(handleCacheFile);
                if (!string.IsNullOrEmpty(s))
                {
                    long l;
                    // The file holds the decimal text written by SaveMainWindowHandle; for
                    // example, "132456" becomes handle 132456.
                    if (long.TryParse(s, out l))
                    {
                        return (IntPtr)l;
                    }
                }
            }
            catch
            {
                // ignored
            }
            // A missing file, text that does not parse or any error all give IntPtr.Zero.
            return IntPtr.Zero;
        }
        public static void SaveMainWindowHandle(IntPtr handle)
        {
            // Cache main window handle to file
            string handleCacheFile = Path.Combine(DllPathHelper.GetDllLocation(), ".mainwindowhandle");
            try
            {
                File.WriteAllText(handleCacheFile, handle.ToString());
            }
            catch
            {
                // ignored
            }
        }
        public static void TryOpenExplorerAndSelectFile(string filePath)
        {
            // Explorer's /select switch opens the containing folder with the file highlighted; the
            // path is quoted so spaces survive.
            string arg = "/select, \"" + filePath + "\"";

            try
            {
                Process.Start("explorer.exe", arg);
            }
            catch
            {
                // ignored
            }
        }


    }
}
