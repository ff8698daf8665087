/*
 * Adapts the IDeviceLogger interface to a log4net ILog so device code can log through the app's
 * log4net setup. Each member forwards straight to the matching ILog method at the same level. Only
 * the logger to write to is chosen here: by type, by name, or the default name "Device". Level
 * filtering is left to log4net's configuration.
 */
using System;
using System.Globalization;
using ELBELIA.Devices;
using log4net;

namespace ELBELIA.ServiceApp
{
    public class Log4NetDeviceLogger : IDeviceLogger
    {
        /// <summary>
        /// Both the parameterless constructor and the string constructor fall back to this name.
        /// </summary>
        private const string DefaultDeviceLoggerName = "Device";
        private readonly ILog _logger;

        public Log4NetDeviceLogger() : this(DefaultDeviceLoggerName)
        {
        }

        public Log4NetDeviceLogger(Type type)
        {
            // The logger is named after the type's full name, so it follows log4net's namespace
            // hierarchy for level settings.
            _logger = LogManager.GetLogger(type);
        }

        public Log4NetDeviceLogger(string loggerName)
        {
            // A null or empty name falls back to "Device" instead of being passed to log4net.
            _logger = LogManager.GetLogger(string.IsNullOrEmpty(loggerName) ? DefaultDeviceLoggerName : loggerName);
        }

        /// <summary>
        /// These flags reflect log4net's configured level, so callers can skip building costly
        /// messages when a level is off.
        /// </summary>
        public bool IsDebugEnabled => _logger.IsDebugEnabled;
        public bool IsErrorEnabled => _logger.IsErrorEnabled;
        public bool IsFatalEnabled => _logger.IsFatalEnabled;
        public bool IsInfoEnabled => _logger.IsInfoEnabled;
        public bool IsWarnEnabled => _logger.IsWarnEnabled;

        public void Debug(object message)
        {
            _logger.Debug(message);
        }

        public void Debug(object message, Exception exception)
        {
            _logger.Debug(message, exception);
        }

        /// <summary>
        /// The provider controls how numbers and dates in the parameters are formatted.
        /// </summary>
        public void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.DebugFormat(formatProvider, messageFormat, messageParameters);
        }

        public void DebugFormatted(string messageFormat, params object[] messageParameters)
        {
            // This overload passes InvariantCulture explicitly; the matching Error, Fatal, Info
            // and Warn overloads leave the culture choice to log4net.
            _logger.DebugFormat(CultureInfo.InvariantCulture, messageFormat, messageParameters);
        }

        public void Error(object message)
        {
            _logger.Error(message);
        }

        public void Error(object message, Exception exception)
        {
            _logger.Error(message, exception);
        }

        public void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.ErrorFormat(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// The exception-free format call; to attach an exception, use Error(object, Exception).
        /// </summary>
        public void ErrorFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.ErrorFormat(messageFormat, messageParameters);
        }

        public void Fatal(object message)
        {
            _logger.Fatal(message);
        }

        public void Fatal(object message, Exception exception)
        {
            _logger.Fatal(message, exception);
        }

        public void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.FatalFormat(formatProvider, messageFormat, messageParameters);
        }

        public void FatalFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.FatalFormat(messageFormat, messageParameters);
        }

        public void Info(object message)
        {
            _logger.Info(message);
        }

        public void Info(object message, Exception exception)
        {
            _logger.Info(message, exception);
        }

        public void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.InfoFormat(formatProvider, messageFormat, messageParameters);
        }

        public void InfoFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.InfoFormat(messageFormat, messageParameters);
        }

        public void Warn(object message)
        {
            _logger.Warn(message);
        }

        public void Warn(object message, Exception exception)
        {
            _logger.Warn(message, exception);
        }

        public void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.WarnFormat(formatProvider, messageFormat, messageParameters);
        }

        public void WarnFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.WarnFormat(messageFormat, messageParameters);
        }

        /// <summary>
        /// A convenience factory that returns a logger named after T, the same as new
        /// Log4NetDeviceLogger(typeof(T)).
        /// </summary>
        public static IDeviceLogger Get<T>()
        {
            return new Log4NetDeviceLogger(typeof(T));
        }
    }
}
