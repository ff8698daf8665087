/*
 * Defines the logging contract that devices and modules write through, a provider that hands out
 * loggers by name or type, and a fallback logger that writes to System.Diagnostics.Trace.
 * DefaultLoggerProvider returns the single logger it was built with for every name. When built
 * without one, as Default is, it creates a new TraceDeviceLogger on each request, named after the
 * caller. TraceDeviceLogger sends every level through one Write method, and its Formatted
 * overloads first build the message with string.Format.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Logger used by devices and modules (log4net shape).
    /// </summary>
    public interface IDeviceLogger
    {
        /// <summary>
        /// Callers can test these before building a costly message; TraceDeviceLogger reports every
        /// level as enabled.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }

        void Debug(object message);
        void Debug(object message, Exception exception);
        /// <summary>
        /// The Formatted overloads take a composite format string and its arguments; the overload
        /// without a provider leaves the choice of culture to the implementation.
        /// </summary>
        void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void DebugFormatted(string messageFormat, params object[] messageParameters);
        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void ErrorFormatted(string messageFormat, params object[] messageParameters);
        void Fatal(object message);
        void Fatal(object message, Exception exception);
        void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void FatalFormatted(string messageFormat, params object[] messageParameters);
        void Info(object message);
        void Info(object message, Exception exception);
        void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void InfoFormatted(string messageFormat, params object[] messageParameters);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void WarnFormatted(string messageFormat, params object[] messageParameters);
    }

    /// <summary>
    /// Hands out device loggers by name or type.
    /// </summary>
    public interface IDeviceLoggerProvider
    {
        IDeviceLogger GetDeviceLogger(string name);

        IDeviceLogger GetDeviceLogger(Type type);
    }

    /// <summary>
    /// Provider used when the application gives none: either every name gets the one logger it was
    /// made with, or (Default) a logger that writes to System.Diagnostics.Trace.
    /// </summary>
    public class DefaultLoggerProvider : IDeviceLoggerProvider
    {
        /// <summary>
        /// Null after the parameterless constructor, which makes GetDeviceLogger create a Trace
        /// logger on each call; otherwise it is returned for every name.
        /// </summary>
        private readonly IDeviceLogger _logger;

        public DefaultLoggerProvider()
        {
        }

        public DefaultLoggerProvider(IDeviceLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Built without a logger, so it never shares an instance: two requests for the same name
        /// get two separate TraceDeviceLogger objects.
        /// </summary>
        public static DefaultLoggerProvider Default { get; } = new DefaultLoggerProvider();

        public IDeviceLogger GetDeviceLogger(string name)
        {
            return _logger ?? new TraceDeviceLogger(name);
        }

        public IDeviceLogger GetDeviceLogger(Type type)
        {
            // A null type gives a null name, which TraceDeviceLogger prints as empty brackets, as
            // in "[]".
            return GetDeviceLogger(type?.Name);
        }
    }

    /// <summary>
    /// Device logger writing to System.Diagnostics.Trace, prefixed by level and name.
    /// </summary>
    public class TraceDeviceLogger : IDeviceLogger
    {
        /// <summary>
        /// Taken as given; a null name leaves the brackets empty.
        /// </summary>
        private readonly string _name;

        public TraceDeviceLogger(string name)
        {
            _name = name;
        }

        public bool IsDebugEnabled => true;
        public bool IsErrorEnabled => true;
        public bool IsFatalEnabled => true;
        public bool IsInfoEnabled => true;
        public bool IsWarnEnabled => true;

        /// <summary>
        /// Builds one line: local time to the millisecond, the level, the bracketed name and the
        /// message. When an exception is given, a line break and the exception's ToString text
        /// follow. For example, Write("WARN", "low") from a logger named Gage at 14:03:07.125
        /// writes "14:03:07.125 WARN [Gage] low".
        /// </summary>
        private void Write(string level, object message, Exception exception = null)
        {
            Trace.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} [{_name}] {message}{(exception != null ? Environment.NewLine + exception : string.Empty)}");
        }

        private void WriteFormatted(string level, IFormatProvider formatProvider, string format, object[] args)
        {
            // A null provider falls back to the invariant culture, so DebugFormatted("{0:0.0}",
            // 1.5) prints "1.5" whatever the current culture. A format whose placeholders do not
            // match the arguments makes string.Format throw FormatException.
            Write(level, string.Format(formatProvider ?? CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>
        /// Each level forwards to Write or WriteFormatted with its label; the provider-less
        /// Formatted overloads pass null and so get the invariant culture.
        /// </summary>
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
