/*
 * Sends each device log call to two backends: a log4net logger fetched by device name and a
 * SerilogDeviceLogger built from the same name. Every logging method writes to log4net first and
 * then forwards the same arguments to the Serilog logger, so one call yields an entry in each. The
 * level checks consult only log4net, so a caller that skips work when IsDebugEnabled is false also
 * skips the Serilog entry, even if Serilog would have accepted it.
 */
namespace ELBELIA.Alta
{
    using System;
    using System.Globalization;
    using ELBELIA.Devices;
    using log4net;

    public class Log4NetDeviceLogger : IDeviceLogger
    {
        /// <summary>
        /// Fallback logger name, used when no device name or an empty one is given.
        /// </summary>
        private const string DefaultDeviceLoggerName = "Device";
        private readonly ILog _logger;
        /// <summary>
        /// Second sink; it receives the arguments of every call after log4net has handled them.
        /// </summary>
        private readonly SerilogDeviceLogger _serilogDeviceLogger;

        /// <summary>
        /// Chains to the named constructor with "Device", which already builds a Serilog logger,
        /// and then replaces it with a new one under the same default name.
        /// </summary>
        public Log4NetDeviceLogger()
            : this("Device")
        {
            _serilogDeviceLogger = new SerilogDeviceLogger(DefaultDeviceLoggerName);
        }

        public Log4NetDeviceLogger(string deviceName)
        {
            // A null or empty name falls back to "Device" for log4net only.
            _logger = LogManager.GetLogger(string.IsNullOrEmpty(deviceName) ? DefaultDeviceLoggerName : deviceName);
            // The Serilog logger gets deviceName exactly as passed, so for a null or empty name
            // its name differs from the log4net logger's "Device".
            _serilogDeviceLogger = new SerilogDeviceLogger(deviceName);
        }

        /// <summary>
        /// These level flags come from log4net alone; the Serilog logger's own level is never
        /// consulted here.
        /// </summary>
        public bool IsDebugEnabled => this._logger.IsDebugEnabled;

        public bool IsErrorEnabled => this._logger.IsErrorEnabled;

        public bool IsFatalEnabled => this._logger.IsFatalEnabled;

        public bool IsInfoEnabled => this._logger.IsInfoEnabled;

        public bool IsWarnEnabled => this._logger.IsWarnEnabled;

        /// <summary>
        /// log4net is written first and Serilog second; both receive the same message object.
        /// </summary>
        public void Debug(object message)
        {
            this._logger.Debug(message);
            _serilogDeviceLogger.Debug(message);
        }

        public void Debug(object message, Exception exception)
        {
            this._logger.Debug(message, exception);
            _serilogDeviceLogger.Debug(message, exception);
        }

        /// <summary>
        /// The provider reaches the log4net entry, but SerilogDeviceLogger passes on only the
        /// format and parameters, so the provider does not affect the Serilog entry.
        /// </summary>
        public void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            this._logger.DebugFormat(formatProvider, messageFormat, messageParameters);
            _serilogDeviceLogger.DebugFormatted(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// Unlike the other levels' provider-less overloads, Debug pins
        /// CultureInfo.InvariantCulture explicitly and uses the provider overload on both sides, so
        /// numbers and dates format the same on any machine locale.
        /// </summary>
        public void DebugFormatted(string messageFormat, params object[] messageParameters)
        {
            this._logger.DebugFormat(CultureInfo.InvariantCulture, messageFormat, messageParameters);
            _serilogDeviceLogger.DebugFormatted(CultureInfo.InvariantCulture, messageFormat, messageParameters);
        }

        public void Error(object message)
        {
            this._logger.Error(message);
            _serilogDeviceLogger.Error(message);
        }

        public void Error(object message, Exception exception)
        {
            this._logger.Error(message, exception);
            _serilogDeviceLogger.Error(message, exception);
        }

        public void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            this._logger.ErrorFormat(formatProvider, messageFormat, messageParameters);
            _serilogDeviceLogger.ErrorFormatted(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// Calls log4net's overload without a provider and the matching provider-less Serilog
        /// overload, leaving culture to each library's default.
        /// </summary>
        public void ErrorFormatted(string messageFormat, params object[] messageParameters)
        {
            this._logger.ErrorFormat(messageFormat, messageParameters);
            _serilogDeviceLogger.ErrorFormatted(messageFormat, messageParameters);
        }

        public void Fatal(object message)
        {
            this._logger.Fatal(message);
            _serilogDeviceLogger.Fatal(message);
        }

        /// <summary>
        /// Both the message and the exception go to both sinks; the Serilog side logs the message
        /// only when it is a string.
        /// </summary>
        public void Fatal(object message, Exception exception)
        {
            this._logger.Fatal(message, exception);
            _serilogDeviceLogger.Fatal(message, exception);
        }

        public void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            this._logger.FatalFormat(formatProvider, messageFormat, messageParameters);
            _serilogDeviceLogger.FatalFormatted(formatProvider, messageFormat, messageParameters);
        }

        public void FatalFormatted(string messageFormat, params object[] messageParameters)
        {
            this._logger.FatalFormat(messageFormat, messageParameters);
            _serilogDeviceLogger.FatalFormatted(messageFormat, messageParameters);
        }

        public void Info(object message)
        {
            this._logger.Info(message);
            _serilogDeviceLogger.Info(message);
        }

        public void Info(object message, Exception exception)
        {
            this._logger.Info(message, exception);
            _serilogDeviceLogger.Info(message, exception);
        }

        public void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            this._logger.InfoFormat(formatProvider, messageFormat, messageParameters);
            _serilogDeviceLogger.InfoFormatted(formatProvider, messageFormat, messageParameters);
        }

        public void InfoFormatted(string messageFormat, params object[] messageParameters)
        {
            this._logger.InfoFormat(messageFormat, messageParameters);
            _serilogDeviceLogger.InfoFormatted(messageFormat, messageParameters);
        }

        public void Warn(object message)
        {
            this._logger.Warn(message);
            _serilogDeviceLogger.Warn(message);
        }

        public void Warn(object message, Exception exception)
        {
            this._logger.Warn(message, exception);
            _serilogDeviceLogger.Warn(message, exception);
        }

        public void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            this._logger.WarnFormat(formatProvider, messageFormat, messageParameters);
            _serilogDeviceLogger.WarnFormatted(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// Same two-step fan-out as the other formatted overloads, at warning level.
        /// </summary>
        public void WarnFormatted(string messageFormat, params object[] messageParameters)
        {
            this._logger.WarnFormat(messageFormat, messageParameters);
            _serilogDeviceLogger.WarnFormatted(messageFormat, messageParameters);
        }
    }
}
