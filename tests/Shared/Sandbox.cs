using System;
using System.IO;
using Xunit;

// Mono's application domains are not safe to create, run and unload side by side (a parallel run
// crashed the test host now and then), and some tests drive Windows Forms dialogs on one X display:
// the tests of each assembly run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TestSupport
{
    /// <summary>
    /// Runs a test body in a new application domain whose base folder is a fresh temporary copy of the
    /// test output (with its folders). The programs and libraries read their settings, templates and
    /// databases beside their assemblies and keep static state, so each body starts anew on its own
    /// files. The body must capture nothing (it runs in the other domain); it gets that folder.
    /// </summary>
    internal static class Sandbox
    {
        /// <param name="prepare">Works on the copy before the domain starts.</param>
        public static void Run(Action<string> body, Action<string> prepare = null) =>
            Run(body, null, prepare, Path.GetFileName(typeof(Sandbox).Assembly.Location) + ".config");

        /// <summary>
        /// Runs body(folder) or body(folder, arg) with the given settings file of the copy (null: none),
        /// after prepare on the copy and, in the new domain, init (which must capture nothing either).
        /// </summary>
        public static void Run(Delegate body, string arg, Action<string> prepare, string config, Action<string> init = null)
        {
            // CodeBase, not Location: the runner may run the tests from a shadow copy.
            string source = Path.GetDirectoryName(new Uri(typeof(Sandbox).Assembly.CodeBase).LocalPath);
            string folder = Path.Combine(Path.GetTempPath(), typeof(Sandbox).Assembly.GetName().Name + "_" + Guid.NewGuid().ToString("N"));
            Copy(source, folder);
            prepare?.Invoke(folder);

            var setup = new AppDomainSetup { ApplicationBase = folder };
            if (config != null)
                setup.ConfigurationFile = Path.Combine(folder, config);
            AppDomain domain = AppDomain.CreateDomain("sandbox", null, setup);
            string failure;
            try
            {
                var runner = (Runner)domain.CreateInstanceFromAndUnwrap(Path.Combine(folder, Path.GetFileName(typeof(Runner).Assembly.Location)), typeof(Runner).FullName);
                failure = runner.Run(body, folder, arg, init);
            }
            finally
            {
                AppDomain.Unload(domain);
                try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
            Assert.True(failure == null, failure);
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public sealed class Runner : MarshalByRefObject
        {
            public string Run(Delegate body, string folder, string arg, Action<string> init)
            {
                try
                {
                    init?.Invoke(folder);
                    if (body is Action<string, string> withArg)
                        withArg(folder, arg);
                    else
                        ((Action<string>)body)(folder);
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
