using System;
using System.IO;
using Xunit;

namespace PRILATO.Common.Tests
{
    /// <summary>
    /// Runs a test body in a new application domain whose base folder is a fresh temporary copy of the
    /// test output. The library keeps its databases and settings beside its own assembly
    /// (DllPathHelper.GetDllLocation), so each body works on new files in that folder, and the
    /// repositories' static state starts anew.
    /// </summary>
    internal static class Sandbox
    {
        public static void Run(Action<string> body, Action<string> prepare = null)
        {
            // CodeBase, not Location: the runner may run the tests from a shadow copy.
            string source = Path.GetDirectoryName(new Uri(typeof(Sandbox).Assembly.CodeBase).LocalPath);
            string folder = Path.Combine(Path.GetTempPath(), "PRILATOTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            prepare?.Invoke(folder);

            var setup = new AppDomainSetup
            {
                ApplicationBase = folder,
                ConfigurationFile = Path.Combine(folder, Path.GetFileName(typeof(Sandbox).Assembly.Location) + ".config")
            };
            AppDomain domain = AppDomain.CreateDomain("sandbox", null, setup);
            string failure;
            try
            {
                var runner = (Runner)domain.CreateInstanceFromAndUnwrap(Path.Combine(folder, Path.GetFileName(typeof(Runner).Assembly.Location)), typeof(Runner).FullName);
                failure = runner.Run(body, folder);
            }
            finally
            {
                AppDomain.Unload(domain);
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
            Assert.True(failure == null, failure);
        }

        public sealed class Runner : MarshalByRefObject
        {
            public string Run(Action<string> body, string folder)
            {
                try
                {
                    body(folder);
                    return null;
                }
                catch (Exception ex)
                {
                    return ex.ToString();
                }
            }
        }
    }
}
