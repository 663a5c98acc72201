/*
 * Registers or unregisters a COM add-in DLL by running regsvr32 elevated through the runas verb.
 * Both methods build the same start settings, differing only in the /u switch, and block the
 * calling thread until regsvr32 exits. A non-zero exit code is raised as an Exception.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PRILATO.Common.Utils
{
    class AddinHelper
    {
        public static void RegisterAddIn(string dllPath,bool isBit64)
        {
            var windowsDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

            string regSvr32 ;
            if (isBit64)
            {
                regSvr32 = Path.Combine(windowsDir, @"SysWOW64\regsvr32.exe");
            }
            else
            {
                regSvr32 = Path.Combine(windowsDir, @"System32\regsvr32.exe");
            }

            // /s stops regsvr32 from showing message boxes, so failure is seen only through the
            // exit code. The shell is used so that the runas verb takes effect, so no stream is
            // redirected.
            var processStartInfo = new ProcessStartInfo()
            {
                Verb = "runas",
                FileName = regSvr32,
                Arguments = "/s \"" + dllPath + "\"",
                WindowStyle = ProcessWindowStyle.Normal,
                RedirectStandardOutput = false,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                UseShellExecute = true,
                CreateNoWindow = true,
                ErrorDialog = false
            };

            // Process.Start returns as soon as regsvr32 is launched; WaitForExit below blocks
            // until it ends, which is what makes ExitCode readable afterwards.
            var p = Process.Start(processStartInfo);

            p.EnableRaisingEvents = true;

            p.WaitForExit();

            var stdout = processStartInfo.RedirectStandardOutput ? p.StandardOutput : null;

            var stderr = processStartInfo.RedirectStandardError ? p.StandardError.ReadToEnd() : string.Empty;


            // Because RedirectStandardError is false, stderr is always the empty string here, so
            // the thrown Exception carries no message and only the exit code signals the failure.
            if (p.ExitCode != 0)
            {
                throw new Exception(stderr);
            }
        }

        /// <summary>
        /// Same steps as RegisterAddIn with /u added, so the same executable choice, elevation,
        /// wait and exit-code check apply.
        /// </summary>
        public static void UnRegisterAddIn(string dllPath, bool isBit64)
        {
            var windowsDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

            string regSvr32;
            if (isBit64)
            {
                regSvr32 = Path.Combine(windowsDir, @"SysWOW64\regsvr32.exe");
            }
            else
            {
                regSvr32 = Path.Combine(windowsDir, @"System32\regsvr32.exe");
            }

            var processStartInfo = new ProcessStartInfo()
            {
                Verb = "runas",
                FileName = regSvr32,
                Arguments = "/u /s \"" + dllPath + "\"",
                WindowStyle = ProcessWindowStyle.Normal,
                RedirectStandardOutput = false,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                UseShellExecute = true,
                CreateNoWindow = true,
                ErrorDialog = false
            };

            var p = Process.Start(processStartInfo);

            p.EnableRaisingEvents = true;

            p.WaitForExit();

            var stdout = processStartInfo.RedirectStandardOutput ? p.StandardOutput : null;

            var stderr = processStartInfo.RedirectStandardError ? p.StandardError.ReadToEnd() : string.Empty;


            if (p.ExitCode != 0)
            {
                throw new Exception(stderr);
            }
        }
    }
}
