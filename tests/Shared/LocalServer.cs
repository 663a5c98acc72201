using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TestSupport
{
    /// <summary>
    /// The local server (stubs/LocalServer) on a free port of 127.0.0.1 with a temporary data folder,
    /// which seed fills before the server starts; stopped when disposed.
    /// </summary>
    internal class LocalServer : IDisposable
    {
        private readonly Process process;

        public LocalServer(Action<string> seed = null)
        {
            // Port 0 lets the system pick a free port; the probe is stopped at once so the server
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Root = Path.Combine(Path.GetTempPath(), "LocalServer_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // Seeding happens before the process starts, so the files are there from the server's
            // first request.
            seed?.Invoke(Root);

            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(LocalServer).Assembly.CodeBase).LocalPath), "LocalServer.exe");
            // Under Mono the executable is run through the mono runtime, with its path as the
            // first argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "--port " + Port + " --root \"" + Root + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            process = Process.Start(info);
            var ready = new ManualResetEventSlim();
            // Start-up counts as finished at the first output line containing "listening"; the
            // wait gives up after 30 seconds.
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
            // Kill throws InvalidOperationException if the process has already exited; it is
            // ignored so the folder is still removed.
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
