// Stand-in for the BitFactory.Logging library: only the members the agent and the watchdog call.
// Loggers write real lines "yyyy-MM-dd HH:mm:ss.fff [Severity] Application: message".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace BitFactory.Logging
{
    public enum LogSeverity
    {
        Debug,
        Info,
        Status,
        Warning,
        Error,
        Critical,
        Fatal
    }

    /// <summary>
    /// Base logger: entries below SeverityThreshold are dropped, the rest are formatted and written.
    /// </summary>
    public abstract class Logger
    {
        public LogSeverity SeverityThreshold { get; set; } = LogSeverity.Debug;

        public string Application { get; set; } = string.Empty;

        public bool Log(LogSeverity severity, object message)
        {
            if (severity < SeverityThreshold)
            {
                return false;
            }

            return WriteEntry(DateTime.Now, severity, Application, message?.ToString() ?? string.Empty);
        }

        public bool LogDebug(object message) => Log(LogSeverity.Debug, message);

        public bool LogInfo(object message) => Log(LogSeverity.Info, message);

        public bool LogWarning(object message) => Log(LogSeverity.Warning, message);

        public bool LogError(object message) => Log(LogSeverity.Error, message);

        public bool LogFatal(object message) => Log(LogSeverity.Fatal, message);

        protected internal abstract bool WriteEntry(DateTime time, LogSeverity severity, string application, string message);

        protected static string Format(DateTime time, LogSeverity severity, string application, string message)
        {
            return $"{time:yyyy-MM-dd HH:mm:ss.fff} [{severity}] {application}: {message}";
        }
    }

    /// <summary>
    /// Hands each entry that passes its own threshold on to every named logger it holds.
    /// </summary>
    public class CompositeLogger : Logger
    {
        private readonly Dictionary<string, Logger> _loggers = new Dictionary<string, Logger>();

        public void AddLogger(string name, Logger logger)
        {
            lock (_loggers)
            {
                _loggers[name] = logger;
            }
        }

        protected internal override bool WriteEntry(DateTime time, LogSeverity severity, string application, string message)
        {
            var written = true;
            lock (_loggers)
            {
                foreach (var logger in _loggers.Values)
                {
                    if (severity >= logger.SeverityThreshold)
                    {
                        written &= logger.WriteEntry(time, severity, application, message);
                    }
                }
            }

            return written;
        }
    }

    /// <summary>
    /// Writes entries to System.Diagnostics.Trace.
    /// </summary>
    public class TraceLogger : Logger
    {
        protected internal override bool WriteEntry(DateTime time, LogSeverity severity, string application, string message)
        {
            Trace.WriteLine(Format(time, severity, application, message));
            return true;
        }
    }

    /// <summary>
    /// Appends entries to a file whose name comes from the strategy's pattern, so a new file is
    /// started whenever the date in the name changes.
    /// </summary>
    public class RollingFileLogger : Logger
    {
        private readonly RollOverStrategy _strategy;
        private readonly object _lock = new object();

        public RollingFileLogger(RollOverStrategy strategy)
        {
            _strategy = strategy;
        }

        protected internal override bool WriteEntry(DateTime time, LogSeverity severity, string application, string message)
        {
            try
            {
                lock (_lock)
                {
                    var path = _strategy.GetFileName(time);
                    var directory = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    using (var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                    using (var writer = new StreamWriter(stream))
                    {
                        writer.WriteLine(Format(time, severity, application, message));
                    }
                }

                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public abstract class RollOverStrategy
        {
            public abstract string GetFileName(DateTime time);
        }

        /// <summary>
        /// The pattern holds "{timestamp:format}" placeholders, filled with the entry's time.
        /// </summary>
        public class RollOverDateStrategy : RollOverStrategy
        {
            private static readonly Regex Placeholder = new Regex(@"\{timestamp(?::([^}]*))?\}");
            private readonly string _pattern;

            public RollOverDateStrategy(string pattern)
            {
                _pattern = pattern;
            }

            public override string GetFileName(DateTime time)
            {
                return Placeholder.Replace(_pattern, match =>
                    time.ToString(match.Groups[1].Success ? match.Groups[1].Value : "yyyy_MM_dd"));
            }
        }
    }
}
