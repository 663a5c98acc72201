using System.Runtime.CompilerServices;
using Log4cb;

namespace PRILATO.Common.Utils
{
    /// <summary>
    /// The block timer of IxlaLix.ReportSystem.Common under the name the PRILATO line calls:
    /// using (new ProcessTimer(Logger.LogHelper, "name", 0)) { ... } logs how long the block took.
    /// </summary>
    public class ProcessTimer : IxlaLix.ReportSystem.Common.ProcessTimer
    {
        public ProcessTimer(ILog4cbHelper logger, [CallerMemberName] string processName = "", int minMilliseconds = 0)
            : base(logger, processName, minMilliseconds)
        {
        }
    }
}
