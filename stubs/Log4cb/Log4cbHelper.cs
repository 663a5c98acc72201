// Stand-in for Log4cb (stubs/Log4cb): the logger the programs and add-ins write through. Each call appends
// one line (time, thread, level, message, and the exception if given) to the logger's text file.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Log4cb
{
    public interface ILog4cbHelper
    {
        void LogDebugMsg(string format, params object[] args);
        void LogDebugMsg(string message, Exception ex);
        void LogDebugMsg(Exception ex, string format = null, params object[] args);
        void LogInfoMsg(string format, params object[] args);
        void LogInfoMsg(string message, Exception ex);
        void LogInfoMsg(Exception ex, string format = null, params object[] args);
        void LogWarnMsg(string format, params object[] args);
        void LogWarnMsg(string message, Exception ex);
        void LogWarnMsg(Exception ex, string format = null, params object[] args);
        void LogErrMsg(string format, params object[] args);
        void LogErrMsg(string message, Exception ex);
        void LogErrMsg(Exception ex, string format = null, params object[] args);
    }

    public class Log4cbHelper : ILog4cbHelper
    {
        private static readonly object sync = new object();

        /// <param name="name">The program's name; it names the log folder under the user's local
        /// application data.</param>
        /// <param name="logDirectory">Folder for the log files; null for the default one.</param>
        public Log4cbHelper(string name, string logDirectory)
        {
            Name = string.IsNullOrEmpty(name) ? "Log4cb" : name;
            LogDirectory = logDirectory ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Name, "Logs");
        }

        public string Name { get; }
        public string LogDirectory { get; }

        /// <summary>Today's log file: one file per day.</summary>
        public string LogFilePath => Path.Combine(LogDirectory, Name + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");

        public void LogDebugMsg(string format, params object[] args) => Write("DEBUG", null, format, args);
        public void LogDebugMsg(string message, Exception ex) => Write("DEBUG", ex, message, null);
        public void LogDebugMsg(Exception ex, string format = null, params object[] args) => Write("DEBUG", ex, format, args);
        public void LogInfoMsg(string format, params object[] args) => Write("INFO", null, format, args);
        public void LogInfoMsg(string message, Exception ex) => Write("INFO", ex, message, null);
        public void LogInfoMsg(Exception ex, string format = null, params object[] args) => Write("INFO", ex, format, args);
        public void LogWarnMsg(string format, params object[] args) => Write("WARN", null, format, args);
        public void LogWarnMsg(string message, Exception ex) => Write("WARN", ex, message, null);
        public void LogWarnMsg(Exception ex, string format = null, params object[] args) => Write("WARN", ex, format, args);
        public void LogErrMsg(string format, params object[] args) => Write("ERROR", null, format, args);
        public void LogErrMsg(string message, Exception ex) => Write("ERROR", ex, message, null);
        public void LogErrMsg(Exception ex, string format = null, params object[] args) => Write("ERROR", ex, format, args);

        private void Write(string level, Exception ex, string format, object[] args)
        {
            var line = new StringBuilder()
                .Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append(" [").Append(Thread.CurrentThread.ManagedThreadId).Append("] ")
                .Append(level).Append(' ')
                .Append(Format(format, args));
            if (ex != null)
                line.AppendLine().Append(ex);
            line.AppendLine();
            try
            {
                lock (sync)
                {
                    Directory.CreateDirectory(LogDirectory);
                    File.AppendAllText(LogFilePath, line.ToString(), Encoding.UTF8);
                }
            }
            catch (IOException)
            {
                // A log line that cannot be written is dropped; logging never stops the caller.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private static string Format(string format, object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null || args.Length == 0)
                return format ?? string.Empty;
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(", ", args);
            }
        }
    }
}
