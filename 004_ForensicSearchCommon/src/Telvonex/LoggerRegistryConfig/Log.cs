using System;
using System.Diagnostics;
using System.IO;

namespace Telvonex.LoggerRegistryConfig
{
    /// <summary>
    /// A destination that takes every log line besides the log file, e.g. the host's logger.
    /// </summary>
    public interface ILogWriter
    {
        void Write(string level, string message);
    }

    /// <summary>
    /// Where the log file is written, and whether debug lines are written.
    /// </summary>
    public class LogSettings
    {
        public LogSettings(string logFilePath, bool debugEnabled)
        {
            LogFilePath = logFilePath;
            DebugEnabled = debugEnabled;
        }

        public string LogFilePath { get; }

        public bool DebugEnabled { get; }
    }

    /// <summary>
    /// Process-wide log shared by the server plug-in, the client plug-in and UpgradeTasks.
    /// </summary>
    public static class Log
    {
        private static readonly object fileLock = new object();
        private static ILogWriter writer;
        private static string source = string.Empty;

        public static LogSettings Settings { get; set; }

        /// <summary>
        /// Names the application and component that each line is written for.
        /// </summary>
        public static void Init(string application, string component)
        {
            source = string.IsNullOrEmpty(component) ? application : application + "/" + component;
        }

        /// <summary>
        /// Hands every line on to the given writer as well.
        /// </summary>
        public static void Init(ILogWriter logWriter)
        {
            writer = logWriter;
        }

        public static void Debug(string message, params object[] args)
        {
            if (Settings == null || Settings.DebugEnabled)
            {
                Write("DEBUG", message, args);
            }
        }

        public static void Warn(string message, params object[] args)
        {
            Write("WARN", message, args);
        }

        public static void Error(string message, params object[] args)
        {
            Write("ERROR", message, args);
        }

        private static void Write(string level, string message, object[] args)
        {
            message = args.Length > 0 ? string.Format(message, args) : message;
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {source} {message}";
            Trace.WriteLine(line);
            writer?.Write(level, message);
            var path = Settings?.LogFilePath;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            try
            {
                lock (fileLock)
                {
                    File.AppendAllText(path, line + Environment.NewLine);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Trace.WriteLine("Log file not written: " + ex.Message);
            }
        }
    }
}
