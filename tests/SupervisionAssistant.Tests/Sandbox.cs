using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using Log4cb;
using Xunit;

namespace SupervisionAssistant.Tests
{
    /// <summary>
    /// Runs a test body in a new application domain whose base folder is a fresh temporary copy of the
    /// test output (the program keeps Task.db, the key/value store and its settings beside itself),
    /// with the update address in Upgrade/UpgradeConfig.config pointing at the local server. The body
    /// must capture nothing; it gets the folder and the server's address. Before the body, the log is
    /// created as App.Start creates it.
    /// </summary>
    internal static class Sandbox
    {
        public static void Run(Action<string, string> body, LocalServer server)
        {
            string source = Path.GetDirectoryName(new Uri(typeof(Sandbox).Assembly.CodeBase).LocalPath);
            string folder = Path.Combine(Path.GetTempPath(), "SupervisionTests_" + Guid.NewGuid().ToString("N"));
            Copy(source, folder);
            string config = Path.Combine(folder, Constants.UpgradeConfigFileName);
            File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:8765", server.Url));

            AppDomain domain = AppDomain.CreateDomain("sandbox", null, new AppDomainSetup { ApplicationBase = folder });
            string failure;
            try
            {
                var runner = (Runner)domain.CreateInstanceFromAndUnwrap(Path.Combine(folder, Path.GetFileName(typeof(Runner).Assembly.Location)), typeof(Runner).FullName);
                failure = runner.Run(body, folder, server.Url);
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
            public string Run(Action<string, string> body, string folder, string serverUrl)
            {
                try
                {
                    App.LogHelper = new Log4cbHelper("PRILATOClient", Path.Combine(folder, "Log"));
                    body(folder, serverUrl);
                    return null;
                }
                catch (Exception ex)
                {
                    return ex.ToString();
                }
            }
        }

        /// <summary>Waits until the condition holds (the jobs finish on other threads).</summary>
        public static void Wait(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// Plays the part of the program's UI thread for the web clients' answers, which come back to the
    /// synchronization context they were started on: each runs on a pool thread here, and what escapes
    /// it is kept. Under Mono that is where a message box, which needs WPF, stops. (Mono's dispatcher
    /// can't stand in: it lacks Dispatcher.Invoke across threads.)
    /// </summary>
    internal sealed class UiContext : SynchronizationContext, IDisposable
    {
        private readonly SynchronizationContext previous = Current;

        public UiContext()
        {
            SetSynchronizationContext(this);
        }

        public List<Exception> Errors { get; } = new List<Exception>();

        /// <summary>True when a message box was about to open (it needs WPF's PresentationFramework).</summary>
        public bool MessageShown
        {
            get { lock (Errors) return Errors.Exists(e => e.ToString().Contains("PresentationFramework")); }
        }

        public override void Post(SendOrPostCallback d, object state) =>
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try { d(state); }
                catch (Exception ex) { lock (Errors) Errors.Add(ex); }
            });

        public override SynchronizationContext CreateCopy() => this;

        public void Dispose() => SetSynchronizationContext(previous);

        /// <summary>The view: the view models use only its dispatcher.</summary>
        public sealed class View : DispatcherObject { }
    }

    /// <summary>
    /// The local server (stubs/LocalServer) on a free port of 127.0.0.1 with a temporary data folder;
    /// stopped when disposed.
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly Process process;

        public LocalServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Root = Path.Combine(Path.GetTempPath(), "SupervisionServer_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);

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
