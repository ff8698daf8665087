// Stand-in for JS.Common.Logging.LogManager: named loggers writing to System.Diagnostics.Trace.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;

namespace JS.Common.Logging
{
    public static class LogManager
    {
        private static readonly ConcurrentDictionary<string, ILogger> Loggers = new ConcurrentDictionary<string, ILogger>();

        public static ILogger GetLogger(string name)
        {
            return Loggers.GetOrAdd(name ?? string.Empty, n => new TraceLogger(n));
        }

        private class TraceLogger : ILogger
        {
            private readonly string _name;

            public TraceLogger(string name)
            {
                _name = name;
            }

            public bool IsDebugEnabled => true;
            public bool IsErrorEnabled => true;
            public bool IsFatalEnabled => true;
            public bool IsInfoEnabled => true;
            public bool IsWarnEnabled => true;

            private void Write(string level, object message, Exception exception = null)
            {
                Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} [{_name}] {message}" +
                                (exception != null ? Environment.NewLine + exception : string.Empty));
            }

            private void WriteFormatted(string level, IFormatProvider provider, string format, object[] args)
            {
                Write(level, string.Format(provider ?? CultureInfo.InvariantCulture, format, args));
            }

            public void Debug(object message) => Write("DEBUG", message);
            public void Debug(object message, Exception exception) => Write("DEBUG", message, exception);
            public void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => WriteFormatted("DEBUG", formatProvider, messageFormat, messageParameters);
            public void DebugFormatted(string messageFormat, params object[] messageParameters) => WriteFormatted("DEBUG", null, messageFormat, messageParameters);
            public void Error(object message) => Write("ERROR", message);
            public void Error(object message, Exception exception) => Write("ERROR", message, exception);
            public void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => WriteFormatted("ERROR", formatProvider, messageFormat, messageParameters);
            public void ErrorFormatted(string messageFormat, params object[] messageParameters) => WriteFormatted("ERROR", null, messageFormat, messageParameters);
            public void Fatal(object message) => Write("FATAL", message);
            public void Fatal(object message, Exception exception) => Write("FATAL", message, exception);
            public void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => WriteFormatted("FATAL", formatProvider, messageFormat, messageParameters);
            public void FatalFormatted(string messageFormat, params object[] messageParameters) => WriteFormatted("FATAL", null, messageFormat, messageParameters);
            public void Info(object message) => Write("INFO", message);
            public void Info(object message, Exception exception) => Write("INFO", message, exception);
            public void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => WriteFormatted("INFO", formatProvider, messageFormat, messageParameters);
            public void InfoFormatted(string messageFormat, params object[] messageParameters) => WriteFormatted("INFO", null, messageFormat, messageParameters);
            public void Warn(object message) => Write("WARN", message);
            public void Warn(object message, Exception exception) => Write("WARN", message, exception);
            public void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => WriteFormatted("WARN", formatProvider, messageFormat, messageParameters);
            public void WarnFormatted(string messageFormat, params object[] messageParameters) => WriteFormatted("WARN", null, messageFormat, messageParameters);
        }
    }
}
