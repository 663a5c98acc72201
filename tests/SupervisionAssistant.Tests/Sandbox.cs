using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Log4cb;
using Xunit;

namespace SupervisionAssistant.Tests
{
    /// <summary>
    /// The shared sandbox (a temporary copy of the test output in a new application domain) with the
    /// update address in Upgrade/UpgradeConfig.config pointing at the local server. The body must
    /// capture nothing; it gets the folder and the server's address. Before the body, the log is
    /// created as App.Start creates it.
    /// </summary>
    internal static class Sandbox
    {
        public static void Run(Action<string, string> body, LocalServer server) =>
            TestSupport.Sandbox.Run(body, server.Url, folder =>
            {
                string config = Path.Combine(folder, Constants.UpgradeConfigFileName);
                File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:8765", server.Url));
            }, null, folder => App.LogHelper = new Log4cbHelper("PRILATOClient", Path.Combine(folder, "Log")));

        /// <summary>Waits until the condition holds (the jobs finish on other threads).</summary>
        public static void Wait(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// Plays the part of the program's UI thread for the web clients' answers, which come back to the
    /// synchronization context they were started on: they are queued, and run in order on the test's
    /// thread while it waits (Wait), as a UI thread runs them between its own work; what escapes one is
    /// kept. Under Mono that is where a message box, which needs WPF, stops. (Mono's dispatcher can't
    /// stand in: it lacks Dispatcher.Invoke across threads.)
    /// </summary>
    internal sealed class UiContext : SynchronizationContext, IDisposable
    {
        private readonly SynchronizationContext previous = Current;
        private readonly Queue<KeyValuePair<SendOrPostCallback, object>> posted = new Queue<KeyValuePair<SendOrPostCallback, object>>();

        public UiContext()
        {
            SetSynchronizationContext(this);
        }

        public List<Exception> Errors { get; } = new List<Exception>();

        /// <summary>True when a message box was about to open (it needs WPF's PresentationFramework).</summary>
        public bool MessageShown => Errors.Exists(e => e.ToString().Contains("PresentationFramework"));

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (posted) posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        /// <summary>Runs the queued answers until the condition holds.</summary>
        public void Wait(Func<bool> condition, string what) => Sandbox.Wait(() =>
        {
            while (true)
            {
                KeyValuePair<SendOrPostCallback, object> next;
                lock (posted)
                {
                    if (posted.Count == 0)
                        break;
                    next = posted.Dequeue();
                }
                try { next.Key(next.Value); }
                catch (Exception ex) { Errors.Add(ex); }
            }
            return condition();
        }, what);

        public override SynchronizationContext CreateCopy() => this;

        public void Dispose() => SetSynchronizationContext(previous);

        /// <summary>The view: the view models use only its dispatcher.</summary>
        public sealed class View : DispatcherObject { }
    }

    /// <summary>The local server (tests/Shared) the jobs call.</summary>
    internal sealed class LocalServer : TestSupport.LocalServer { }
}
