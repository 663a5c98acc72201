using System;
using System.IO;
using Xunit;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    /// <summary>
    /// Runs a test body in a new application domain whose base folder is a fresh temporary copy of the
    /// test output (with its Data folder). The library reads the report configuration and templates
    /// beside its assemblies (ApplicationHelper.GetProgramLocation) and caches them in static state, so
    /// each body starts anew on its own files.
    /// </summary>
    internal static class Sandbox
    {
        public static void Run(Action<string> body)
        {
            // CodeBase, not Location: the runner may run the tests from a shadow copy.
            string source = Path.GetDirectoryName(new Uri(typeof(Sandbox).Assembly.CodeBase).LocalPath);
            string folder = Path.Combine(Path.GetTempPath(), "WordAddinTests_" + Guid.NewGuid().ToString("N"));
            Copy(source, folder);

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

        private static void Copy(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            string data = Path.Combine(source, "Data");
            if (Directory.Exists(data))
            {
                foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
                {
                    string copy = Path.Combine(target, file.Substring(source.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy);
                }
            }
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
