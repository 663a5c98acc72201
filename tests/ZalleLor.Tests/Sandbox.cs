using System;
using System.IO;

namespace ZalleLor.Tests
{
    /// <summary>
    /// The shared sandbox (a temporary copy of the test output in a new application domain) with
    /// DorvaVelConfig.xml's broker 1 pointing at the given local server. The body gets that folder and
    /// the server's data folder; it must capture nothing (it runs in the other domain).
    /// </summary>
    internal static class Sandbox
    {
        public static void Run(Action<string, string> body, LocalServer server = null) =>
            TestSupport.Sandbox.Run(body, server?.Root, folder =>
            {
                if (server == null)
                    return;
                string config = Path.Combine(folder, "DorvaVelConfig.xml");
                File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:8765", server.Url));
            }, null);
    }

    /// <summary>The local server (tests/Shared) whose reportusers.json knows the user 600000 (password "pw").</summary>
    internal sealed class LocalServer : TestSupport.LocalServer
    {
        public const string User = "600000", Password = "pw";

        public LocalServer() : base(root => File.WriteAllText(Path.Combine(root, "reportusers.json"), "{\"" + User + "\":\"" + Password + "\"}"))
        {
        }
    }
}
