/*
 * Static helpers for a desktop reporting program: they keep application parameters and a main
 * window handle as files beside the program, change an Excel add-in's registry entry, run RegAsm
 * and REGEDIT elevated, and log unhandled exceptions. Every file path comes from
 * GetProgramLocation, so what SetAppParas and SaveMainWindowHandle write is what GetAppParas and
 * GetRunningInstanceMainWindowHandle read back. RegisterAppDomainExceptionHandler stores the
 * logger in AppDomain data that the private handler reads later, so it must run before any crash
 * for that crash to be logged. Each external tool is waited on, and a nonzero exit code becomes an
 * exception.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;
using Log4cb;

namespace IxlaLix.ReportSystem.Common
{
    public class ApplicationHelper
    {
        /// <summary>
        /// The two subkeys differ only by the Wow6432Node segment; DisableAddIn opens one of them
        /// under HKEY_CURRENT_USER.
        /// </summary>
        private static string REGISTORYKEY_ADDIN_X64 = "Software\\Microsoft\\Office\\Excel\\Addins\\IxlaLix.ReportSystem.Excel.AddIn";
        private static string REGISTORYKEY_ADDIN_X86 = "Software\\Wow6432Node\\Microsoft\\Office\\Excel\\Addins\\IxlaLix.ReportSystem.Excel.AddIn";
        public const string SYSTEM_DB_FILENAME = "SystemDb3.db";

        /// <summary>
        /// Returns null when the file is missing or empty, and otherwise hands the text to
        /// AppParas.Deserialze; read errors are not caught here.
        /// </summary>
        public static AppParas GetAppParas()
        {
            string appParaFilePath = Path.Combine(GetProgramLocation(), "AppParas");
            if (!File.Exists(appParaFilePath))
                return null;

            string fileContent = File.ReadAllText(appParaFilePath, Encoding.UTF8);
            // An empty file is exactly what SetAppParas(null) writes, so it reads back as null.
            if (string.IsNullOrEmpty(fileContent)) return null;

            return AppParas.Deserialze(fileContent);
        }

        public static void SetAppParas(AppParas appParas)
        {
            // Stamps the current process id on the caller's object before serializing, so the
            // saved parameters record which process wrote them.
            if (appParas != null)
                appParas.ProcessId = Process.GetCurrentProcess().Id;
            string appParaFilePath = Path.Combine(GetProgramLocation(), "AppParas");
            string fileContent = string.Empty;
            // A null argument writes an empty file rather than deleting it; deleting is left to
            // ClearAppParas.
            if (appParas != null)
                fileContent = appParas.Serialize();

			File.WriteAllText(appParaFilePath, fileContent, Encoding.UTF8);
        }

        public static void ClearAppParas()
        {
            string appParaFilePath = Path.Combine(GetProgramLocation(), "AppParas");
            // Any failure to delete is swallowed, so the file may still exist after this returns.
            try
            {
				if (File.Exists(appParaFilePath))
					File.Delete(appParaFilePath);
			}
			catch { }
        }

        public static void DisableAddIn(bool is64bit)
        {
            // False selects the Wow6432Node key and true the other one.
            string uninstallSubKey = REGISTORYKEY_ADDIN_X86;
            if (is64bit)
                uninstallSubKey = REGISTORYKEY_ADDIN_X64;

            // The key is opened writable; if it is absent nothing is written and no error is
            // raised.
            using (RegistryKey uninstallKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(uninstallSubKey, true))
            {
                if (uninstallKey != null)
                    uninstallKey.SetValue("LoadBehavior", 2);
            }
        }

        /// <summary>
        /// 获取既有的实例指定的主窗口句柄，没有既有实例则返回0
        /// </summary>
        public static IntPtr GetRunningInstanceMainWindowHandle(Process runningProcess)
        {
            // Any failure, whether the file is missing, cannot be read or holds no number, ends in
            // IntPtr.Zero.
            try
            {
                string filePath = null;
                try
                {
                    // Looks for the handle file beside the other process's executable; reading
                    // MainModule can throw, for example when access to that process is denied, and
                    // then this program's own folder is used.
                    filePath = Path.Combine(Path.GetDirectoryName(runningProcess.MainModule.FileName), "MainWindowHandle");
                }
                catch 
                {
                    filePath = Path.Combine(GetProgramLocation(), "MainWindowHandle");
                }

                string strHandle = File.ReadAllText(filePath);
                if (!string.IsNullOrEmpty(strHandle))
                {
                    long handleValue = 0;
                    // SaveMainWindowHandle writes IntPtr.ToString, which is decimal, so a file
                    // holding "132456" parses back to a handle with that value.
                    if (long.TryParse(strHandle, out handleValue))
                        return new IntPtr(handleValue);
                }
            }
            catch { }

            return IntPtr.Zero;
        }

        public static void SaveMainWindowHandle(IntPtr handle)
        {
            string filePath = Path.Combine(GetProgramLocation(), "MainWindowHandle");
            try
            {
                // Write errors are ignored, so a later reader may find an older handle or none.
                File.WriteAllText(filePath, handle.ToString());
            }
            catch { }
        }

        public static string GetProgramLocation()
        {
            // With shadow copying, Assembly.Location points into the shadow cache, so the domain
            // base directory is used to find files next to the installed program.
            if (AppDomain.CurrentDomain.ShadowCopyFiles)
                return AppDomain.CurrentDomain.BaseDirectory;
            else
                return Path.GetDirectoryName(typeof(IxlaLix.ReportSystem.Common.ApplicationHelper).Assembly.Location);
        }

        public static string GetCacheDirectory()
        {
            return Path.Combine(GetProgramLocation(), "Caches");
        }

        public static string GetXbrlInstanceDirectory()
        {
            return Path.Combine(GetProgramLocation(), "XbrlInstances");
        }

        public static void RegisterAddIn(string dllPath, bool isBit64)
        {
            // RegAsm is taken from the .NET 4 framework folder; the flag picks Framework64 over
            // Framework.
            string windowsDirPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            string applicationPath;
            if (isBit64)
                applicationPath = Path.Combine(windowsDirPath, @"Microsoft.NET\Framework64\v4.0.30319\RegAsm.exe");
            else
                applicationPath = Path.Combine(windowsDirPath, @"Microsoft.NET\Framework\v4.0.30319\RegAsm.exe");

            ProcessStartInfo info = new ProcessStartInfo();
            // The "runas" verb needs UseShellExecute to be true, which is why all three
            // redirection flags are false.
            info.Verb = "runas";
            info.FileName = applicationPath;
            info.Arguments = "/codebase \"" + dllPath + "\"";
            info.WindowStyle = ProcessWindowStyle.Normal;
            info.RedirectStandardOutput = false;
            info.RedirectStandardError = false;
            info.RedirectStandardInput = false;
            info.UseShellExecute = true;
            info.CreateNoWindow = true;
            info.ErrorDialog = false;

            Process process = Process.Start(info);
            process.EnableRaisingEvents = true;
            // Blocks the caller until RegAsm exits; the exit code is only read after that.
            process.WaitForExit();

            string error = "RegAsm exit code: " + process.ExitCode;
            // A non-zero exit code is turned into an exception carrying RegAsm's exit code.
            if (process.ExitCode != 0)
                throw new Exception(error);
        }

        public static void UnRegisterAddIn(string dllPath, bool isBit64)
        {
            string windowsDirPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            string applicationPath;
            if (isBit64)
				applicationPath = Path.Combine(windowsDirPath, @"Microsoft.NET\Framework64\v4.0.30319\RegAsm.exe");
			else
				applicationPath = Path.Combine(windowsDirPath, @"Microsoft.NET\Framework\v4.0.30319\RegAsm.exe");

            ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
            info.Verb = "runas";
            info.FileName = applicationPath;
            // The /u switch undoes the /codebase registration that RegisterAddIn makes for the
            // same path.
            info.Arguments = "/u /codebase \"" + dllPath + "\"";
            info.WindowStyle = ProcessWindowStyle.Normal;
            info.RedirectStandardOutput = false;
			info.RedirectStandardError = false;
            info.RedirectStandardInput = false;
            info.UseShellExecute = true;
            info.CreateNoWindow = true;
            info.ErrorDialog = false;

            Process process = Process.Start(info);
            process.EnableRaisingEvents = true;
            process.WaitForExit();

            string error = "RegAsm exit code: " + process.ExitCode;
            if (process.ExitCode != 0)
                throw new Exception(error);
        }

        public static void ImportRegFile(string regFile)
        {
            ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
            info.Verb = "runas";
            info.FileName = "REGEDIT.EXE";
            // The /s switch makes REGEDIT import the file without asking.
            info.Arguments = "/s \"" + regFile + "\"";
            info.WindowStyle = ProcessWindowStyle.Normal;
            info.RedirectStandardOutput = false;
            info.RedirectStandardError = false;
            info.RedirectStandardInput = false;
            info.UseShellExecute = true;
            info.CreateNoWindow = true;
            info.ErrorDialog = false;

			Process process = Process.Start(info);
            process.EnableRaisingEvents = true;
            process.WaitForExit();

			string error = "REGEDIT exit code: " + process.ExitCode;
			if (process.ExitCode != 0)
                throw new Exception(error);
		}

        public static void SetDllPath()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            // Appends the x64 or x86 subfolder to this process's PATH only; each call appends it
            // again.
            path = path + ";" + Path.Combine(GetProgramLocation(), (Environment.Is64BitProcess) ? "x64" : "x86");
            Environment.SetEnvironmentVariable("PATH", path, EnvironmentVariableTarget.Process);
        }

        public static bool IsAdministrator()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void RegisterAppDomainExceptionHandler(Log4cbHelper logger)
        {
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException); 
            // The handler later looks the logger up by this key; calling twice subscribes the
            // handler twice and replaces the stored logger.
            AppDomain.CurrentDomain.SetData("__logger__", logger);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string errMsg = null;
            // The logger is null if it was never stored, and then only the dump is written.
            Log4cbHelper logger = AppDomain.CurrentDomain.GetData("__logger__") as Log4cbHelper;
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                if (logger != null)
                    logger.LogErrMsg(exception, "Unhandled Exception");
                errMsg = exception.Message;
            }
            else if (e.ExceptionObject != null)
            {
                errMsg = e.ExceptionObject.ToString();
                if (logger != null)
                    logger.LogErrMsg("Unhandled Exception：{0}", errMsg);
            }
            else
            {
				// Reached when ExceptionObject is null; the message is then the event arguments'
				// own text.
				if (e != null)
					errMsg = e.ToString();
                if (logger != null)
                    logger.LogErrMsg("Unhandled Exception：{0}", errMsg);
			}

            // No dump is written while a debugger is attached; the name is a timestamp down to
            // seconds, so two crashes in the same second share one file name.
            if (!Debugger.IsAttached)
                MiniDump.Dump(Path.Combine(GetProgramLocation(), "Exceptions", DateTime.Now.ToString("yyyyMMddHHmmss") + ".dmp"));
        }
    }
}
