using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace VisuPress.Logging
{
    /// <summary>
    /// Writes the program's log as text lines to one file per day in the folder
    /// "Documents\VisuPress\Log". Entries below <see cref="UseLogLevel"/> are dropped. Every
    /// method is thread-safe and never throws into the caller; a line that can not be written is
    /// lost.
    /// </summary>
    public sealed class Logger
    {
        #region Fields

        private static readonly Logger m_Instance = new Logger();
        private readonly object m_Lock = new object();
        private volatile LogLevel m_UseLogLevel = LogLevel.Error;

        #endregion Fields

        #region Ctor.

        private Logger()
        {
        }

        #endregion Ctor.

        #region Instance

        /// <summary>
        /// The one logger of the process.
        /// </summary>
        public static Logger GetInstance()
        {
            return m_Instance;
        }

        /// <summary>
        /// Minimum level of the entries that are written. The settings page sets it and the
        /// application sets it from <c>GeneralSettings.DefinedLogLevel</c> at start; until then
        /// errors and exceptions are written.
        /// </summary>
        public LogLevel UseLogLevel
        {
            get { return m_UseLogLevel; }
            set { m_UseLogLevel = value; }
        }

        #endregion Instance

        #region Debug

        /// <summary>
        /// Writes a debug line; with arguments the message is a composite format string.
        /// </summary>
        public static void LogDebug(string message, params object[] args)
        {
            m_Instance.Write(LogLevel.Debug, Format(message, args), null);
        }

        /// <summary>
        /// Writes a debug line without blocking the caller.
        /// </summary>
        public static Task LogDebugAsync(string message)
        {
            return m_Instance.WriteAsync(LogLevel.Debug, message, null);
        }

        #endregion Debug

        #region Info

        /// <summary>
        /// Writes an information line.
        /// </summary>
        public static void LogInfo(string message)
        {
            m_Instance.Write(LogLevel.Info, message, null);
        }

        /// <summary>
        /// Writes an information line without blocking the caller.
        /// </summary>
        public static Task LogInfoAsync(string message)
        {
            return m_Instance.WriteAsync(LogLevel.Info, message, null);
        }

        /// <summary>
        /// Writes a plain message at information level without blocking the caller.
        /// </summary>
        public static Task LogAsync(string message)
        {
            return m_Instance.WriteAsync(LogLevel.Info, message, null);
        }

        #endregion Info

        #region Warning

        /// <summary>
        /// Writes a warning line.
        /// </summary>
        public static void LogWarn(string message)
        {
            m_Instance.Write(LogLevel.Warning, message, null);
        }

        /// <summary>
        /// Writes a warning line; with arguments the message is a composite format string.
        /// </summary>
        public static void LogWarning(string message, params object[] args)
        {
            m_Instance.Write(LogLevel.Warning, Format(message, args), null);
        }

        /// <summary>
        /// Writes a warning line without blocking the caller.
        /// </summary>
        public static Task LogWarnAsync(string message)
        {
            return m_Instance.WriteAsync(LogLevel.Warning, message, null);
        }

        #endregion Warning

        #region Error

        /// <summary>
        /// Writes an error line.
        /// </summary>
        public static void LogError(string message)
        {
            m_Instance.Write(LogLevel.Error, message, null);
        }

        /// <summary>
        /// Writes an error line without blocking the caller.
        /// </summary>
        public static Task LogErrorAsync(string message)
        {
            return m_Instance.WriteAsync(LogLevel.Error, message, null);
        }

        #endregion Error

        #region Exception

        /// <summary>
        /// Writes the message followed by the exception with its stack trace.
        /// </summary>
        public static void LogException(string message, Exception exception)
        {
            m_Instance.Write(LogLevel.Exception, message, exception);
        }

        /// <summary>
        /// Writes the message followed by the exception without blocking the caller.
        /// </summary>
        public static Task LogExceptionAsync(string message, Exception exception)
        {
            return m_Instance.WriteAsync(LogLevel.Exception, message, exception);
        }

        #endregion Exception

        #region Writing

        private static string Format(string message, object[] args)
        {
            if (message == null || args == null || args.Length == 0)
                return message;
            try
            {
                return string.Format(CultureInfo.InvariantCulture, message, args);
            }
            catch (FormatException)
            {
                return message + " [" + string.Join(", ", args) + "]";
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            LogLevel minLevel = m_UseLogLevel;
            return minLevel != LogLevel.None && level >= minLevel;
        }

        private Task WriteAsync(LogLevel level, string message, Exception exception)
        {
            if (!IsEnabled(level))
                return Task.CompletedTask;

            // The line is built now so that it carries the time of the call.
            string line = BuildLine(DateTime.Now, level, message, exception);
            return Task.Run(() => Append(line));
        }

        private void Write(LogLevel level, string message, Exception exception)
        {
            if (!IsEnabled(level))
                return;

            Append(BuildLine(DateTime.Now, level, message, exception));
        }

        private static string BuildLine(DateTime time, LogLevel level, string message, Exception exception)
        {
            string line = time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                + " [" + level.ToString().ToUpperInvariant() + "] " + (message ?? "");
            if (exception != null)
                line += Environment.NewLine + exception.ToString();
            return line;
        }

        private void Append(string line)
        {
            try
            {
                string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "VisuPress", "Log");
                string logFile = Path.Combine(logFolder, "VisuPress_" + DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".log");
                lock (m_Lock)
                {
                    Directory.CreateDirectory(logFolder);
                    File.AppendAllText(logFile, line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // Logging must never disturb the caller.
            }
        }

        #endregion Writing
    }
}
