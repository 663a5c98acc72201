/*
 * Starts the WPF application as a single instance guarded by a named mutex, and when another copy
 * is already running it brings that copy's main window forward instead. The first instance names
 * its thread, runs ApplicationHelper.SetDllPath, then creates and starts App. Once the mutex block
 * ends, a set App.NeedToRestart writes a marker file one folder above the executable and
 * relaunches the executable with the "runas" verb.
 */
using GalaSoft.MvvmLight.Threading;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Windows;
using IxlaLix.ReportSystem.Common;
using System.Threading;
using System.Reflection;

namespace GarteLix
{
    class Program
    {
        #region Private Static Fields

        /// <summary>
        /// Full path of the assembly that defines App, used both to find the marker folder and as
        /// the program to relaunch.
        /// </summary>
        private static string exeFile;

        #endregion Private Static Fields

        #region Static Constructors
        static Program()
        {
            exeFile = typeof(App).Assembly.Location;
        }
        #endregion Static Constructors

        #region Public Methods

        [STAThread]
        [DebuggerNonUserCode()]
        public static void Main(string[] args)
        {
            bool ret;
            string mutexName = "{SBRUI-R005E}";
            // The out flag is true only when this call created the named mutex, meaning no other
            // instance currently holds it open.
            using (Mutex mutex = new Mutex(true, mutexName, out ret))
            {
                if (ret)
                {
                    // Ownership is released at once, but the mutex handle stays open until the
                    // using block ends, so the name still exists while the app runs and later
                    // launches see ret as false.
                    mutex.ReleaseMutex();
                    Initialize();
                    StartApplication();
                }
                else
                {
                    ActiveRunningInstance();
                }
            }
            // This runs after the using block, so the mutex is already disposed when the new
            // process starts and that process can claim the name itself.
            if (App.NeedToRestart)
            {
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(exeFile), "..\\needrestart.sui"), "");
                var p = new Process();
                p.StartInfo.FileName = exeFile;
                // The "runas" verb asks the shell to start the process elevated.
                p.StartInfo.Verb = "runas";
                try
                {
                    p.Start();
                    // The handle is read straight after Start and may still be zero if the new
                    // window is not created yet, so the window calls are skipped in that case.
                    var handle = p.MainWindowHandle;
                    if (handle != IntPtr.Zero)
                    {
                        // Making the window topmost and then not topmost brings it to the front
                        // without leaving it pinned above other windows.
                        WinAPI.SetTopmost(handle);
                        WinAPI.SetNoTopmost(handle);
                        WinAPI.FlashWindow(handle, true);
                    }
                }
                catch { }
            }
        }

        #endregion Public Methods

        #region Private Methods
        private static void ActiveRunningInstance()
        {
            var runningInstance = GetRunningInstance();
            if (runningInstance != null)
            {
                IntPtr mainWindowHandle = ApplicationHelper.GetRunningInstanceMainWindowHandle(runningInstance);
                if (WinAPI.IsIconic(mainWindowHandle))
                {
                    WinAPI.ShowWindow(mainWindowHandle, (int)WinAPI.SW.RESTORE);
                }
                else
                {
                    WinAPI.ShowWindow(mainWindowHandle, (int)WinAPI.SW.SHOWNORMAL);
                }
                WinAPI.SetTopmost(mainWindowHandle);
                WinAPI.SetNoTopmost(mainWindowHandle);
                WinAPI.FlashWindow(mainWindowHandle, true);
            }

        }

        /// <summary>
        /// Returns the first process with the same process name whose Id differs from this one, or
        /// null when no such process exists.
        /// </summary>
        private static Process GetRunningInstance()
        {
            Process currentProcess = Process.GetCurrentProcess();
            string processName = currentProcess.ProcessName;
            var runningInstances = Process.GetProcessesByName(processName);
            foreach (var item in runningInstances)
            {
                if (item.Id == currentProcess.Id)
                    continue;
                return item;
            }
            return null;
        }

        private static void Initialize()
        {
            // Thread.Name can be assigned only once, so it is set only when no name is present
            // yet.
            if (string.IsNullOrEmpty(Thread.CurrentThread.Name))
                Thread.CurrentThread.Name = "Main";

            ApplicationHelper.SetDllPath();
        }

        private static void StartApplication()
        {
            var app = new App();
            app.Start();
        }

        #endregion Private Methods
    }
}
