/*
 * Writes a debug log entry with a caller-supplied label and the NetOffice proxy count of a Word
 * application, skipping null or unreadable applications.
 */
namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class COMProxyLogger
    {
        public static void LogCOMProxyCount(string description, NetOffice.WordApi.Application app)
        {
            // 固化过程的使用的APP已经Quit，此时读取属性将导致异常，所以使用Try处理一下
            if (app != null)
            {
                try
                {
                    LogHelperLocator.LogHelper.LogDebugMsg("{0}ProxyCount:{1}", description, app.Factory.ProxyCount);
                }
                catch { }
            }
        }
    }
}
