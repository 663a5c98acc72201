using System;
using System.IO;
using System.Threading;
using Xunit;

namespace GarteLix.Tests
{
    /// <summary>
    /// The shared sandbox (a temporary copy of the test output in a new application domain) with
    /// GarteLix.exe.config pointing at the given server port, the program's settings read from it and
    /// its taxonomy set, as App.Start does.
    /// </summary>
    internal static class Sandbox
    {
        /// <param name="body">Must capture nothing (it runs in the other domain); it gets the folder
        /// and the server's data folder.</param>
        public static void Run(Action<string, string> body, LocalServer server = null)
        {
            string host = "127.0.0.1:" + (server?.Port ?? 1);
            TestSupport.Sandbox.Run(body, server?.Root, folder => File.WriteAllText(Path.Combine(folder, "GarteLix.exe.config"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>"
                + "<add key=\"ServerUrl\" value=\"" + host + "\"/>"
                + "<add key=\"WebUrl\" value=\"http://" + host + "/\"/>"
                + "<add key=\"RQCodeUrl\" value=\"http://" + host + "/wx/qrcode/\"/>"
                + "<add key=\"IsBindingUser\" value=\"http://" + host + "/wx/binding/\"/>"
                + "<add key=\"URLForShareFile\" value=\"http://" + host + "/share/\"/>"
                + "<add key=\"URLForSearchReportFile\" value=\"http://" + host + "/share/\"/>"
                + "<add key=\"URLMarketValueExpress\" value=\"http://" + host + "/pay/mve?\"/>"
                + "<add key=\"QiniuUploadHost\" value=\"http://" + host + "/qiniu/upload\"/>"
                + "</appSettings></configuration>"),
                "GarteLix.exe.config", folder =>
                {
                    AppConfig.Init("GarteLix.exe");
                    App.SetTaxonomyDirectory();
                });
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

    /// <summary>The local server (tests/Shared) the account, service and share jobs call.</summary>
    internal sealed class LocalServer : TestSupport.LocalServer { }
}
