using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ZalleLor.Tests
{
    /// <summary>
    /// Runs a test body in a new application domain whose base folder is a fresh temporary copy of the
    /// test output (the add-in reads its settings, templates and databases beside itself), with
    /// DorvaVelConfig.xml's broker 1 pointing at the given local server. The body gets that folder and
    /// the server's data folder; it must capture nothing (it runs in the other domain).
    /// </summary>
    internal static class Sandbox
    {
        public static void Run(Action<string, string> body, LocalServer server = null)
        {
            string source = Path.GetDirectoryName(new Uri(typeof(Sandbox).Assembly.CodeBase).LocalPath);
            string folder = Path.Combine(Path.GetTempPath(), "ZalleLorTests_" + Guid.NewGuid().ToString("N"));
            Copy(source, folder);
            if (server != null)
            {
                string config = Path.Combine(folder, "DorvaVelConfig.xml");
                File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:8765", server.Url));
            }
            var setup = new AppDomainSetup { ApplicationBase = folder };
            AppDomain domain = AppDomain.CreateDomain("sandbox", null, setup);
            string failure;
            try
            {
                var runner = (Runner)domain.CreateInstanceFromAndUnwrap(Path.Combine(folder, Path.GetFileName(typeof(Runner).Assembly.Location)), typeof(Runner).FullName);
                failure = runner.Run(body, folder, server?.Root);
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
            public string Run(Action<string, string> body, string folder, string serverRoot)
            {
                try
                {
                    body(folder, serverRoot);
                    return null;
                }
                catch (Exception ex)
                {
                    return ex.ToString();
                }
            }
        }
    }

    /// <summary>
    /// The local server (stubs/LocalServer) on a free port of 127.0.0.1 with a temporary data folder
    /// whose reportusers.json knows the user 600000 (password "pw"); stopped when disposed.
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        public const string User = "600000", Password = "pw";
        private readonly Process process;

        public LocalServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Root = Path.Combine(Path.GetTempPath(), "ZalleLorServer_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            File.WriteAllText(Path.Combine(Root, "reportusers.json"), "{\"" + User + "\":\"" + Password + "\"}");

            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(LocalServer).Assembly.CodeBase).LocalPath), "LocalServer.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "--port " + Port + " --root \"" + Root + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            process = Process.Start(info);
            var ready = new ManualResetEventSlim();
            process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) ready.Set(); };
            process.BeginOutputReadLine();
            if (!ready.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("LocalServer did not start");
        }

        public int Port { get; }
        public string Root { get; }
        public string Url => "http://127.0.0.1:" + Port;

        public void Dispose()
        {
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
