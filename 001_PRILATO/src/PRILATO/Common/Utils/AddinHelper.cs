using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace PRILATO.Common.Utils
{
    class AddinHelper
    {
        /// <summary>
        /// Runs RegAsm from the .NET 4 folder matching the requested bitness. /codebase records the
        /// DLL path, so moving the DLL needs a new registration. Blocks until RegAsm exits and
        /// throws on a nonzero exit code.
        /// </summary>
        public static void RegisterAddIn(string dllPath, bool isBit64)
        {
            string fx = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows);
            string regasmFN;
            if (isBit64)
            {
                regasmFN = Path.Combine(fx, @"Microsoft.NET\Framework64\v4.0.30319\RegAsm.exe");
            }
            else
            {
                regasmFN = Path.Combine(fx, @"Microsoft.NET\Framework\v4.0.30319\RegAsm.exe");
            }

            ProcessStartInfo psi = new ProcessStartInfo();

            // The runas verb only takes effect through the shell. It applies when not elevated and
            // raises the UAC prompt.
            psi.Verb = "runas";

            // Starts the regasm.exe process
            psi.FileName = regasmFN;

            // Set the arguments to silently register the dll
            psi.Arguments = "/codebase /s \"" + dllPath + "\"";

            psi.WindowStyle = ProcessWindowStyle.Normal;

            // Redirect the output of regasm.exe, to the StandardOutput varaiable
            bool elevated = IsElevated();
            // Redirection needs UseShellExecute false, so it is tied to the elevated case.
            psi.RedirectStandardOutput = elevated;
            psi.RedirectStandardError = elevated; ;
            psi.RedirectStandardInput = elevated;

            // Do not spawn the process in a new shell when already elevated; otherwise the shell is needed for the runas verb
            psi.UseShellExecute = !elevated;
            psi.CreateNoWindow = true;
            psi.ErrorDialog = false;

            // Start the regasm process
            var p = Process.Start(psi);
            p.EnableRaisingEvents = true;
            p.WaitForExit();

            // Read the output from regasm
            StreamReader myStreamReader = elevated ? p.StandardOutput : null;
            // Without redirection only the exit code is available for the error message.
            string stdEror = elevated ? p.StandardError.ReadToEnd() : "RegAsm exited with code " + p.ExitCode;
            int exitCode = p.ExitCode;
            if (exitCode != 0)
                throw new Exception(stdEror);
        }

        /// <summary>
        /// Same flow as RegisterAddIn, with /unregister in place of /codebase.
        /// </summary>
        public static void UnRegisterAddIn(string dllPath, bool isBit64)
        {
            string fx = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows);
            string regasmFN;
            if (isBit64)
            {
                regasmFN = Path.Combine(fx, @"Microsoft.NET\Framework64\v4.0.30319\RegAsm.exe");
            }
            else
            {
                regasmFN = Path.Combine(fx, @"Microsoft.NET\Framework\v4.0.30319\RegAsm.exe");
            }

            ProcessStartInfo psi = new ProcessStartInfo();

            psi.Verb = "runas";

            // Starts the regasm.exe process
            psi.FileName = regasmFN;

            // Set the arguments to silently unregister the dll
            psi.Arguments = "/unregister /s \"" + dllPath + "\"";

            psi.WindowStyle = ProcessWindowStyle.Normal;

            // Redirect the output of regasm.exe, to the StandardOutput varaiable
            bool elevated = IsElevated();
            psi.RedirectStandardOutput = elevated;
            psi.RedirectStandardError = elevated;
            psi.RedirectStandardInput = elevated;

            // Do not spawn the process in a new shell when already elevated; otherwise the shell is needed for the runas verb
            psi.UseShellExecute = !elevated;

            psi.CreateNoWindow = true;
            psi.ErrorDialog = false;

            // Start the regasm process
            var p = Process.Start(psi);
            p.EnableRaisingEvents = true;
            p.WaitForExit();

            // Read the output from regasm
            StreamReader myStreamReader = elevated ? p.StandardOutput : null;
            string stdEror = elevated ? p.StandardError.ReadToEnd() : "RegAsm exited with code " + p.ExitCode;
            int exitCode = p.ExitCode;
            if (exitCode != 0)
                throw new Exception(stdEror);
        }

        /// <summary>
        /// Under UAC an administrator running unelevated reports false here.
        /// </summary>
        private static bool IsElevated()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
