using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Log4cb;

namespace IxlaLix.ReportSystem.Common
{
    /// <summary>
    /// Times a block: using (new ProcessTimer(logger, "name")) { ... } writes how long the block took
    /// to the logger when it ends, if that was at least minMilliseconds.
    /// </summary>
    public class ProcessTimer : IDisposable
    {
        private readonly ILog4cbHelper logger;
        private readonly string processName;
        private readonly int minMilliseconds;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public ProcessTimer(ILog4cbHelper logger, [CallerMemberName] string processName = "", int minMilliseconds = 0)
        {
            this.logger = logger;
            this.processName = processName;
            this.minMilliseconds = minMilliseconds;
        }

        public long ElapsedMilliseconds => stopwatch.ElapsedMilliseconds;

        public void Dispose()
        {
            if (!stopwatch.IsRunning)
                return;
            stopwatch.Stop();
            if (logger != null && stopwatch.ElapsedMilliseconds >= minMilliseconds)
                logger.LogDebugMsg("{0}: {1} ms", processName, stopwatch.ElapsedMilliseconds);
        }
    }
}
