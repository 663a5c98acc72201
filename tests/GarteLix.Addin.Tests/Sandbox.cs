using System;
using System.IO;
using Xunit;

namespace GarteLix.Addin.Tests
{
    /// <summary>
    /// Runs a test body in a new application domain whose base folder is a fresh temporary copy of the
    /// test output (with its data folders). The add-in reads its configuration, mappings and
    /// taxonomy beside its assemblies and keeps static state (the connected Word, event handlers,
    /// document caches), so each body starts anew on its own files.
    /// </summary>
    internal static class Sandbox
    {
        public static void Run(Action<string> body)
        {
            // CodeBase, not Location: the runner may run the tests from a shadow copy.
            string source = Path.GetDirectoryName(new Uri(typeof(Sandbox).Assembly.CodeBase).LocalPath);
            string folder = Path.Combine(Path.GetTempPath(), "GarteLixAddinTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(folder, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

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
