namespace PRILATO.Common.Utils
{
    /// <summary>The JSON helper of IxlaLix.ReportSystem.Common under the name the PRILATO line calls.</summary>
    public class JsonHelper : IxlaLix.ReportSystem.Common.JsonHelper
    {
    }
}
