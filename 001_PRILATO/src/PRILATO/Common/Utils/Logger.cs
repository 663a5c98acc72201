using Log4cb;

namespace PRILATO.Common.Utils
{
    /// <summary>
    /// The PRILATO line's one logger: callers write Logger.LogHelper.X, or import the class with
    /// "using static PRILATO.Common.Utils.Logger;" and write LogHelper.X.
    /// </summary>
    public static class Logger
    {
        public static Log4cbHelper LogHelper { get; } = new Log4cbHelper("PRILATO", null);
    }
}
