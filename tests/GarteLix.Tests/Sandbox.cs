using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace GarteLix.Tests
{
    /// <summary>
    /// Runs a test body in a new application domain whose base folder is a fresh temporary copy of the
    /// test output (the program keeps its databases and reads its settings beside itself), with
    /// GarteLix.exe.config pointing at the given server port. The body gets that folder.
    /// </summary>
    internal static class Sandbox
    {
        /// <param name="body">Must capture nothing (it runs in the other domain); it gets the folder
        /// and the server's data folder.</param>
        public static void Run(Action<string, string> body, LocalServer server = null)
        {
            int serverPort = server?.Port ?? 1;
            string source = Path.GetDirectoryName(new Uri(typeof(Sandbox).Assembly.CodeBase).LocalPath);
            string folder = Path.Combine(Path.GetTempPath(), "GarteLixTests_" + Guid.NewGuid().ToString("N"));
            Copy(source, folder);
            string host = "127.0.0.1:" + serverPort;
            File.WriteAllText(Path.Combine(folder, "GarteLix.exe.config"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>"
                + "<add key=\"ServerUrl\" value=\"" + host + "\"/>"
                + "<add key=\"WebUrl\" value=\"http://" + host + "/\"/>"
                + "<add key=\"RQCodeUrl\" value=\"http://" + host + "/wx/qrcode/\"/>"
                + "<add key=\"IsBindingUser\" value=\"http://" + host + "/wx/binding/\"/>"
                + "<add key=\"URLForShareFile\" value=\"http://" + host + "/share/\"/>"
                + "<add key=\"URLForSearchReportFile\" value=\"http://" + host + "/share/\"/>"
                + "<add key=\"URLMarketValueExpress\" value=\"http://" + host + "/pay/mve?\"/>"
                + "<add key=\"QiniuUploadHost\" value=\"http://" + host + "/qiniu/upload\"/>"
                + "</appSettings></configuration>");

            var setup = new AppDomainSetup
            {
                ApplicationBase = folder,
                // The program's own settings file, so AppSettings (e.g. the upload host) come from it.
                ConfigurationFile = Path.Combine(folder, "GarteLix.exe.config")
            };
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
                    AppConfig.Init("GarteLix.exe");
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

    internal static class Call
    {
        /// <summary>Runs an asynchronous service call and waits for its callback: the result, or its
        /// exception thrown here.</summary>
        public static T Await<T>(Action<Action<T, Exception>> call)
        {
            var done = new ManualResetEventSlim();
            T result = default(T);
            Exception error = null;
            call((r, e) => { result = r; error = e; done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "no answer");
            if (error != null)
                throw error;
            return result;
        }

        public static void Await(Action<Action<Exception>> call) =>
            Await<object>(cb => call(e => cb(null, e)));

        /// <summary>The SMS PIN the server "sent" to the phone.</summary>
        public static string Pin(string serverRoot, string phone) =>
            File.ReadAllText(Path.Combine(serverRoot, "sms", phone + ".txt"));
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
            Root = Path.Combine(Path.GetTempPath(), "GarteLixServer_" + Guid.NewGuid().ToString("N"));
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
