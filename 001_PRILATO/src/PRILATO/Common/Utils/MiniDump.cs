namespace PRILATO.Common.Utils
{
    /// <summary>The process-snapshot writer of IxlaLix.ReportSystem.Common under the name the PRILATO line calls.</summary>
    public class MiniDump : IxlaLix.ReportSystem.Common.MiniDump
    {
    }
}
