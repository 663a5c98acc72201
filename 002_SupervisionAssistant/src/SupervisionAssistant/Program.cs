using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using PRILATO.Common.Utils;

namespace SupervisionAssistant
{
    /// <summary>
    /// Runs as a single instance. The start arguments come from the command line: the JSON the web
    /// page passes through the URL protocol (PRILATOClient:{json}, as registered by App), or
    /// "-id {download task id}" to upload that task's document once it is closed. A second launch
    /// hands its start arguments to the running instance's main window (WM_COPYDATA) instead.
    /// </summary>
    static class Program
    {
        private const string Protocol = "PRILATOClient:";
        /// <summary>The restart after an upgrade request (App.NeedUpgrade) starts with this.</summary>
        private const string UpgradeSwitch = "-upgrade";

        /// <summary>This launch's start arguments; null when it was started without any.</summary>
        public static StartArgs StartArgs;

        [STAThread]
        public static void Main(string[] args)
        {
            StartArgs = GetStartArgs(args);
            bool created;
            using (Mutex mutex = new Mutex(true, "{PRILATOClient-SupervisionAssistant}", out created))
            {
                if (!created)
                {
                    ActivateRunningInstance();
                    return;
                }
                // The handle stays open until the using block ends, so the name exists for the whole run.
                mutex.ReleaseMutex();
                new App().Start(args.Contains(UpgradeSwitch));
            }
            // After the mutex is gone, so the new process becomes the first instance.
            if (App.NeedToRestart)
            {
                Restart(args);
            }
        }

        /// <summary>The start arguments of a command line; null when it holds none or they can't be read.</summary>
        internal static StartArgs GetStartArgs(string[] args)
        {
            int id = Array.IndexOf(args, "-id");
            if (id >= 0 && id + 1 < args.Length)
            {
                return new StartArgs { downloadTaskId = args[id + 1] };
            }
            string arg = args.FirstOrDefault(a => a != UpgradeSwitch);
            if (arg == null)
            {
                return null;
            }
            // A browser hands the URL over escaped, e.g. PRILATOClient:%7B%22fileId%22...
            if (arg.StartsWith(Protocol, StringComparison.OrdinalIgnoreCase))
            {
                arg = arg.Substring(Protocol.Length).TrimStart('/');
            }
            return StartArgs.TryParseFromJson(Uri.UnescapeDataString(arg));
        }

        /// <summary>
        /// Brings the running instance forward and hands it this launch's start arguments, which its
        /// task list turns into a download task, or with -id into an upload task.
        /// </summary>
        private static void ActivateRunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            Process running = Process.GetProcessesByName(current.ProcessName).FirstOrDefault(p => p.Id != current.Id);
            IntPtr handle = running == null ? IntPtr.Zero : ApplicationHelper.GetRunningInstanceMainWindowHandle(running);
            if (handle == IntPtr.Zero)
            {
                return;
            }
            if (StartArgs != null)
            {
                WinAPI.COPYDATASTRUCT data = new WinAPI.COPYDATASTRUCT { lpData = StartArgs.ToJson() };
                data.cbData = Encoding.Default.GetByteCount(data.lpData) + 1;
                SendMessage(handle, WinAPI.WM_COPYDATA, IntPtr.Zero, ref data);
            }
            WinAPI.SetTopmost(handle);
            WinAPI.SetNoTopmost(handle);
            WinAPI.SetForegroundWindow(handle);
        }

        /// <summary>
        /// Starts the program again as administrator, which start-up asked for: to turn the FIPS policy
        /// off, to register the URL protocol or the Word add-in (the RegisterSwitch file makes the new
        /// instance register it), or to upgrade. The start arguments go with it unless it upgrades.
        /// </summary>
        private static void Restart(string[] args)
        {
            string exeFile = Process.GetCurrentProcess().MainModule.FileName;
            if (App.NeedRegisterAddin)
            {
                File.WriteAllText(Path.Combine(DllPathHelper.GetDllLocation(), "RegisterSwitch"), "");
            }
            Process p = new Process();
            p.StartInfo.FileName = exeFile;
            p.StartInfo.Arguments = App.NeedUpgrade ? UpgradeSwitch : string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\""));
            p.StartInfo.UseShellExecute = true;
            // If the elevation prompt is declined, Start throws and the program ends quietly.
            p.StartInfo.Verb = "runas";
            try
            {
                p.Start();
            }
            catch { }
        }

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref WinAPI.COPYDATASTRUCT lParam);
    }
}
