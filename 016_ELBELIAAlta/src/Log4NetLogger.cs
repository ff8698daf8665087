namespace ELBELIA.Alta
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ELBELIA.Alta.Common.Diagnostics;
    using ELBELIA.Alta.Diagnostics;
    using ELBELIA.Alta.Views;

    using log4net;

    using log4net.Repository.Hierarchy;

    using JS.Common.Logging;

    /// <summary>
    /// Melbevo log imp class.
    /// </summary>
    public class Log4NetLogger : ILogger, IDebugLog
    {
        /// <summary>
        /// This stays null when the logger is built through the name-only or default constructors.
        /// In that case exceptions are not reported to the error tracker.
        /// </summary>
        private readonly Errbit _errbit;

        private readonly ILog _logger;

        /// <summary>
        /// Holds reference to the Serilog instance
        /// </summary>
        private SerilogLogger _serilogLogger;

        /// <summary>
        /// Chains with a null error tracker and the name "Melbevo", then builds the Serilog logger
        /// again from that same name.
        /// </summary>
        public Log4NetLogger()
            : this(null, "Melbevo")
        {
            _serilogLogger = new SerilogLogger("Melbevo");
        }

        /// <summary>
        /// The name is used for both the log4net logger and the Serilog logger, so entries from
        /// both libraries share it.
        /// </summary>
        public Log4NetLogger(Errbit errbit, string name)
        {
            this._errbit = errbit;
            // log4net returns the same logger instance for the same name, so several adapters with
            // one name share its level settings.
            this._logger = LogManager.GetLogger(name);

            _serilogLogger = new SerilogLogger(name);
        }

        /// <summary>
        /// Convenience constructor for logging without error-tracker reporting.
        /// </summary>
        public Log4NetLogger(string name)
            : this(null, name)
        {
        }

        /// <summary>
        /// The is debug enabled.
        /// </summary>
        public bool IsDebugEnabled => this._logger.IsDebugEnabled;


        /// <summary>
        /// The is error enabled.
        /// </summary>
        public bool IsErrorEnabled => this._logger.IsErrorEnabled;


        /// <summary>
        /// The is fatal enabled.
        /// </summary>
        public bool IsFatalEnabled => this._logger.IsFatalEnabled;


        /// <summary>
        /// The is info enabled.
        /// </summary>
        public bool IsInfoEnabled => this._logger.IsInfoEnabled;


        /// <summary>
        /// The is warn enabled.
        /// </summary>
        public bool IsWarnEnabled => this._logger.IsWarnEnabled;


        /// <summary>
        /// The debug.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void Debug(object message)
        {
            this._logger.Debug(message);
        }

        /// <summary>
        /// The debug.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="exception">
        /// The exception.
        /// </param>
        public void Debug(object message, Exception exception)
        {
            this._logger.Debug(message, exception);
            // Only the Debug, Error and Fatal overloads that take an exception report to the error
            // tracker. They tag the report with a "Level" value naming the level.
            this.SendExceptionToErrbit(exception, new KeyValuePair("Level", "Debug"));

            // The Serilog write comes after the tracker report, so a failure there does not stop
            // the file and tracker entries.
            _serilogLogger.Debug(message, exception);
        }

        /// <summary>
        /// The debug formatted.
        /// </summary>
        /// <param name="formatProvider">
        /// The format Provider.
        /// </param>
        /// <param name="messageFormat">
        /// The message format.
        /// </param>
        /// <param name="messageParameters">
        /// The message parameters.
        /// </param>
        public void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            this._logger.DebugFormat(formatProvider, messageFormat, messageParameters);

            _serilogLogger.DebugFormatted(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// The debug formatted.
        /// </summary>
        /// <param name="messageFormat">
        /// The message format.
        /// </param>
        /// <param name="messageParameters">
        /// The message parameters.
        /// </param>
        public void DebugFormatted(string messageFormat, params object[] messageParameters)
        {
            this._logger.DebugFormat(messageFormat, messageParameters);

            _serilogLogger.DebugFormatted(messageFormat, messageParameters);
        }

        /// <summary>
        /// The error.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void Error(object message)
        {
            this._logger.Error(message);

            _serilogLogger.Error(message);
        }

        /// <summary>
        /// The error.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="exception">
        /// The exception.
        /// </param>
        public void Error(object message, Exception exception)
        {
            this._logger.Error(message, exception);
            // The tracker report is tagged "Level" = "Error". The same exception is also written
            // to both log libraries.
            this.SendExceptionToErrbit(exception, new KeyValuePair("Level", "Error"));

            _serilogLogger.Error(message, exception);
        }

        /// <summary>
        /// The error formatted.
        /// </summary>
        /// <param name="formatProvider">
        /// The format Provider.
        /// </param>
        /// <param name="messageFormat">
        /// The message format.
        /// </param>
        /// <param name="messageParameters">
        /// The message parameters.
        /// </param>
        public void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            this._logger.ErrorFormat(formatProvider, messageFormat, messageParameters);

            _serilogLogger.ErrorFormatted(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// The error formatted.
        /// </summary>
        /// <param name="messageFormat">
        /// The message format.
        /// </param>
        /// <param name="messageParameters">
        /// The message parameters.
        /// </param>
        public void ErrorFormatted(string messageFormat, params object[] messageParameters)
        {
            this._logger.ErrorFormat(messageFormat, messageParameters);

            _serilogLogger.ErrorFormatted(messageFormat, messageParameters);
        }

        /// <summary>
        /// The fatal.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void Fatal(object message)
        {
            this._logger.Fatal(message);
            _serilogLogger.Fatal(message);
        }

        /// <summary>
        /// The fatal.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="exception">
        /// The exception.
        /// </param>
        public void Fatal(object message, Exception exception)
        {
            this._logger.Fatal(message, exception);
            // The tracker report is tagged "Level" = "Fatal".
            this.SendExceptionToErrbit(exception, new KeyValuePair("Level", "Fatal"));

            _serilogLogger.Fatal(message, exception);
        }

        /// <summary>
        /// The fatal formatted.
        /// </summary>
        /// <param name="formatProvider">
        /// The format Provider.
        /// </param>
        /// <param name="messageFormat">
        /// The message format.
        /// </param>
        /// <param name="messageParameters">
        /// The message parameters.
        /// </param>
        public void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            this._logger.FatalFormat(formatProvider, messageFormat, messageParameters);

            _serilogLogger.FatalFormatted(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// The fatal formatted.
        /// </summary>
        /// <param name="messageFormat">
        /// The message format.
        /// </param>
        /// <param name="messageParameters">
        /// The message parameters.
        /// </param>
        public void FatalFormatted(string messageFormat, params object[] messageParameters)
        {
            this._logger.FatalFormat(messageFormat, messageParameters);

            _serilogLogger.FatalFormatted(messageFormat, messageParameters);
        }

        /// <summary>
        /// The info.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void Info(object message)
        {
            this._logger.Info(message);

            _serilogLogger.Info(message);
        }

        /// <summary>
        /// The info.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="exception">
        /// The exception.
        /// </param>
        public void Info(object message, Exception exception)
        {
            // Info with an exception goes to the log libraries only and is not sent to the error
            // tracker.
            this._logger.Info(message, exception);

            _serilogLogger.Info(message, exception);
        }

        /// <summary>
        /// The info formatted.
        /// </summary>
        /// <param name="formatProvider">
        /// The format Provider.
        /// </param>
        /// <param name="messageFormat">
        /// The message format.
        /// </param>
        /// <param name="messageParameters">
        /// The message parameters.
        /// </param>
        public void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            this._logger.InfoFormat(formatProvider, messageFormat, messageParameters);

            _serilogLogger.InfoFormatted(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// The info formatted.
        /// </summary>
        /// <param name="messageFormat">
        /// The message format.
        /// </param>
        /// <param name="messageParameters">
        /// The message parameters.
        /// </param>
        public void InfoFormatted(string messageFormat, params object[] messageParameters)
        {
            this._logger.InfoFormat(messageFormat, messageParameters);

            _serilogLogger.InfoFormatted(messageFormat, messageParameters);
        }

        /// <summary>
        /// The warn.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void Warn(object message)
        {
            this._logger.Warn(message);

            _serilogLogger.Warn(message);
        }

        /// <summary>
        /// The warn.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="exception">
        /// The exception.
        /// </param>
        public void Warn(object message, Exception exception)
        {
            // Warn with an exception goes to the log libraries only and is not sent to the error
            // tracker.
            this._logger.Warn(message, exception);

            _serilogLogger.Warn(message, exception);
        }

        /// <summary>
        /// The warn formatted.
        /// </summary>
        /// <param name="formatProvider">
        /// The format Provider.
        /// </param>
        /// <param name="messageFormat">
        /// The message format.
        /// </param>
        /// <param name="messageParameters">
        /// The message parameters.
        /// </param>
        public void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            this._logger.WarnFormat(formatProvider, messageFormat, messageParameters);

            _serilogLogger.WarnFormatted(formatProvider, messageFormat, messageParameters);
        }

        /// <summary>
        /// The warn formatted.
        /// </summary>
        /// <param name="messageFormat">
        /// The message format.
        /// </param>
        /// <param name="messageParameters">
        /// The message parameters.
        /// </param>
        public void WarnFormatted(string messageFormat, params object[] messageParameters)
        {
            this._logger.WarnFormat(messageFormat, messageParameters);

            _serilogLogger.WarnFormatted(messageFormat, messageParameters);
        }

        /// <summary>
        /// Does nothing when no error tracker was supplied. The params array is copied to a list
        /// for the tracker's Send call. For example, one pair becomes a one-element list.
        /// </summary>
        private void SendExceptionToErrbit(Exception ex, params KeyValuePair[] customParams)
        {
            if (this._errbit != null)
            {
                this._errbit.Send(ex, customParams.ToList());
            }
        }
    }
}
