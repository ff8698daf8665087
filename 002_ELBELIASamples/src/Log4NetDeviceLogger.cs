using System;
using System.Globalization;
using ELBELIA.Devices;
using log4net;

namespace ELBELIA.Samples
{


    /// <summary>
    /// Passes IDeviceLogger calls straight to a log4net ILog.
    /// </summary>
    public class Log4NetDeviceLogger : IDeviceLogger
    {
        const string DefaultDeviceLoggerName = "Device";
        private readonly ILog _logger;

        public Log4NetDeviceLogger() : this(DefaultDeviceLoggerName)
        {
        }

        public Log4NetDeviceLogger(Type type)
        {
            _logger = LogManager.GetLogger(type);
        }

        /// <summary>
        /// Writes a debug message to the log.
        /// </summary>
        /// <param name="message">Message to write to the log.</param>
        /// <param name="exception">Exception to write to the log.</param>
        public void Debug(object message, Exception exception)
        {
            _logger.Debug(message, exception);
        }

        /// <summary>
        /// Writes a debug message to the log.
        /// </summary>
        /// <param name="formatProvider">A format provider to format the message with.</param>
        /// <param name="messageFormat">Formatted string message to write to the log.</param>
        /// <param name="messageParameters">Paremters of formatted string message to write to the log.</param>
        public void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.DebugFormat(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// Writes a debug message to the log.
        /// </summary>
        /// <param name="messageFormat">Formatted string message to write to the log.</param>
        /// <param name="messageParameters">Paremters of formatted string message to write to the log.</param>
        public void DebugFormatted(string messageFormat, params object[] messageParameters)
        {
            // Uses the invariant culture. The Error, Fatal, Info and Warn overloads without a
            // provider leave formatting to log4net.
            _logger.DebugFormat(CultureInfo.InvariantCulture, messageFormat, messageParameters);
        }

        /// <summary>
        /// Writes a error message to the log.
        /// </summary>
        /// <param name="message">Message to write to the log.</param>
        /// <param name="exception">Exception to write to the log.</param>
        public void Error(object message, Exception exception)
        {
            _logger.Error(message, exception);
        }

        /// <summary>
        /// Writes a error message to the log.
        /// </summary>
        /// <param name="formatProvider">A format provider to format the message with.</param>
        /// <param name="messageFormat">Formatted string message to write to the log.</param>
        /// <param name="messageParameters">Paremters of formatted string message to write to the log.</param>
        public void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.ErrorFormat(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// Writes a error message to the log.
        /// </summary>
        /// <param name="messageFormat">Formatted string message to write to the log.</param>
        /// <param name="messageParameters">Paremters of formatted string message to write to the log.</param>
        public void ErrorFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.ErrorFormat(messageFormat, messageParameters);
        }

        /// <summary>
        /// Writes a fatal message to the log.
        /// </summary>
        /// <param name="message">Message to write to the log.</param>
        /// <param name="exception">Exception to write to the log.</param>
        public void Fatal(object message, Exception exception)
        {
            _logger.Fatal(message, exception);
        }

        /// <summary>
        /// Writes a fatal message to the log.
        /// </summary>
        /// <param name="formatProvider">A format provider to format the message with.</param>
        /// <param name="messageFormat">Formatted string message to write to the log.</param>
        /// <param name="messageParameters">Paremters of formatted string message to write to the log.</param>
        public void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.FatalFormat(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// Writes a fatal message to the log.
        /// </summary>
        /// <param name="messageFormat">Formatted string message to write to the log.</param>
        /// <param name="messageParameters">Paremters of formatted string message to write to the log.</param>
        public void FatalFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.FatalFormat(messageFormat, messageParameters);
        }

        /// <summary>
        /// Writes a info message to the log.
        /// </summary>
        /// <param name="message">Message to write to the log.</param>
        /// <param name="exception">Exception to write to the log.</param>
        public void Info(object message, Exception exception)
        {
            _logger.Info(message, exception);
        }

        /// <summary>
        /// Writes a info message to the log.
        /// </summary>
        /// <param name="formatProvider">A format provider to format the message with.</param>
        /// <param name="messageFormat">Formatted string message to write to the log.</param>
        /// <param name="messageParameters">Paremters of formatted string message to write to the log.</param>
        public void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.InfoFormat(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// Writes a info message to the log.
        /// </summary>
        /// <param name="messageFormat">Formatted string message to write to the log.</param>
        /// <param name="messageParameters">Paremters of formatted string message to write to the log.</param>
        public void InfoFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.InfoFormat(messageFormat, messageParameters);
        }

        /// <summary>
        /// Writes a warning message to the log.
        /// </summary>
        /// <param name="message">Message to write to the log.</param>
        /// <param name="exception">Exception to write to the log.</param>
        public void Warn(object message, Exception exception)
        {
            _logger.Warn(message, exception);
        }

        /// <summary>
        /// Writes a warning message to the log.
        /// </summary>
        /// <param name="formatProvider">A format provider to format the message with.</param>
        /// <param name="messageFormat">Formatted string message to write to the log.</param>
        /// <param name="messageParameters">Paremters of formatted string message to write to the log.</param>
        public void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            _logger.WarnFormat(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// Writes a warning message to the log.
        /// </summary>
        /// <param name="messageFormat">Formatted string message to write to the log.</param>
        /// <param name="messageParameters">Paremters of formatted string message to write to the log.</param>
        public void WarnFormatted(string messageFormat, params object[] messageParameters)
        {
            _logger.WarnFormat(messageFormat, messageParameters);
        }

        /// <summary>
        /// Returns True if Debug logging is enabled.
        /// </summary>
        public bool IsDebugEnabled => _logger.IsDebugEnabled;

        /// <summary>
        /// Returns True if Error logging is enabled.
        /// </summary>
        public bool IsErrorEnabled => _logger.IsErrorEnabled;

        /// <summary>
        /// Returns True if Fatal logging is enabled.
        /// </summary>
        public bool IsFatalEnabled => _logger.IsFatalEnabled;

        /// <summary>
        /// Returns True if Info logging is enabled.
        /// </summary>
        public bool IsInfoEnabled => _logger.IsInfoEnabled;

        /// <summary>
        /// Returns True if Warn logging is enabled.
        /// </summary>
        public bool IsWarnEnabled => _logger.IsWarnEnabled;

        /// <summary>
        /// Creates a new instance of the Log4NetDeviceLogger class.
        /// </summary>
        /// <param name="loggerName">Name of the logger.</param>
        public Log4NetDeviceLogger(string loggerName)
        {
            // A null or empty name falls back to "Device".
            _logger = LogManager.GetLogger(string.IsNullOrEmpty(loggerName) ? DefaultDeviceLoggerName : loggerName);
        }

        /// <summary>
        /// Writes a debug message to the log.
        /// </summary>
        /// <param name="message">Message to write to the log.</param>
        public void Debug(object message)
        {
            _logger.Debug(message);
        }

        /// <summary>
        /// Writes a error message to the log.
        /// </summary>
        /// <param name="message">Message to write to the log.</param>
        public void Error(object message)
        {
            _logger.Error(message);
        }

        /// <summary>
        /// Writes a fatal message to the log.
        /// </summary>
        /// <param name="message">Message to write to the log.</param>
        public void Fatal(object message)
        {
            _logger.Fatal(message);
        }

        /// <summary>
        /// Writes a info message to the log.
        /// </summary>
        /// <param name="message">Message to write to the log.</param>
        public void Info(object message)
        {
            _logger.Info(message);
        }

        /// <summary>
        /// Creates a new logger.
        /// </summary>
        public static IDeviceLogger Get<T>()
        {
            return new Log4NetDeviceLogger(typeof(T));
        }

        /// <summary>
        /// Writes a warning message to the log.
        /// </summary>
        /// <param name="message">Message to write to the log.</param>
        public void Warn(object message)
        {
            _logger.Warn(message);
        }
    }
}
