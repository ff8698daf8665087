namespace ELBELIA.Alta
{
    using System;

    using ELBELIA.Alta.Views;

    using log4net;

    using log4net.Repository.Hierarchy;

    using Serilog;

    using JS.Common.Logging;

    /// <summary>
    /// Melbevo log imp class.
    /// </summary>
    public class SerilogLogger : JS.Common.Logging.ILogger, IDebugLog
    {
        /// <summary>
        /// The logger name property names
        /// </summary>
        private readonly string _loggerName;

        /// <summary>
        /// Property key passed with every entry from this logger.
        /// </summary>
        private const string LoggerNameKey = "LoggerName";

        /// <summary>
        /// The default logger name is "Melbevo", matching Log4NetLogger's default.
        /// </summary>
        public SerilogLogger()
            : this("Melbevo")
        {
        }

        public SerilogLogger(string name)
        {
        }

        /// <summary>
        /// The is debug enabled.
        /// </summary>
        public bool IsDebugEnabled => Log.IsEnabled(Serilog.Events.LogEventLevel.Debug);


        /// <summary>
        /// The is error enabled.
        /// </summary>
        public bool IsErrorEnabled => Log.IsEnabled(Serilog.Events.LogEventLevel.Error);


        /// <summary>
        /// The is fatal enabled.
        /// </summary>
        public bool IsFatalEnabled => Log.IsEnabled(Serilog.Events.LogEventLevel.Fatal);


        /// <summary>
        /// The is info enabled.
        /// </summary>
        public bool IsInfoEnabled => Log.IsEnabled(Serilog.Events.LogEventLevel.Information);


        /// <summary>
        /// The is warn enabled.
        /// </summary>
        public bool IsWarnEnabled => Log.IsEnabled(Serilog.Events.LogEventLevel.Warning);

        /// <summary>
        /// The debug.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void Debug(object message)
        {
            // Writes go through ExecuteLog with the "LoggerName" key and this instance's name
            // field.
            SerilogUtils.ExecuteLog(() => Log.Debug(message as string), LoggerNameKey, _loggerName);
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
            // Uses Serilog's exception-first overload, so the exception is attached to the event
            // rather than treated as a template argument.
            SerilogUtils.ExecuteLog(() => Log.Debug(exception, message as string), LoggerNameKey, _loggerName);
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
            // formatProvider is not passed to Serilog. messageFormat is handled as a Serilog
            // message template.
            SerilogUtils.ExecuteLog(() => Log.Debug(messageFormat, messageParameters), LoggerNameKey, _loggerName);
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
            SerilogUtils.ExecuteLog(() => Log.Debug(messageFormat, messageParameters), LoggerNameKey, _loggerName);
        }

        /// <summary>
        /// The error.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void Error(object message)
        {
            SerilogUtils.ExecuteLog(() => Log.Error(message as string), LoggerNameKey, _loggerName);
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
            // Exception-first overload, as in Debug. The same pattern applies to Fatal, Info and
            // Warn.
            SerilogUtils.ExecuteLog(() => Log.Error(exception, message as string), LoggerNameKey, _loggerName);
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
            SerilogUtils.ExecuteLog(() => Log.Error(messageFormat, messageParameters), LoggerNameKey, _loggerName);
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
            SerilogUtils.ExecuteLog(() => Log.Error(messageFormat, messageParameters), LoggerNameKey, _loggerName);
        }

        /// <summary>
        /// The fatal.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void Fatal(object message)
        {
            SerilogUtils.ExecuteLog(() => Log.Fatal(message as string), LoggerNameKey, _loggerName);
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
            SerilogUtils.ExecuteLog(() => Log.Fatal(exception, message as string), LoggerNameKey, _loggerName);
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
            SerilogUtils.ExecuteLog(() => Log.Fatal(messageFormat, messageParameters), LoggerNameKey, _loggerName);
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
            SerilogUtils.ExecuteLog(() => Log.Fatal(messageFormat, messageParameters), LoggerNameKey, _loggerName);
        }

        /// <summary>
        /// The info.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void Info(object message)
        {
            SerilogUtils.ExecuteLog(() => Log.Information(message as string), LoggerNameKey, _loggerName);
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
            SerilogUtils.ExecuteLog(() => Log.Information(exception, message as string), LoggerNameKey, _loggerName);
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
            SerilogUtils.ExecuteLog(() => Log.Information(messageFormat, messageParameters), LoggerNameKey, _loggerName);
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
            SerilogUtils.ExecuteLog(() => Log.Information(messageFormat, messageParameters), LoggerNameKey, _loggerName);
        }

        /// <summary>
        /// The warn.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void Warn(object message)
        {
            SerilogUtils.ExecuteLog(() => Log.Warning(message as string), LoggerNameKey, _loggerName);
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
            SerilogUtils.ExecuteLog(() => Log.Warning(exception, message as string), LoggerNameKey, _loggerName);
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
            SerilogUtils.ExecuteLog(() => Log.Warning(messageFormat, messageParameters), LoggerNameKey, _loggerName);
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
            SerilogUtils.ExecuteLog(() => Log.Warning(messageFormat, messageParameters), LoggerNameKey, _loggerName);
        }
    }
}
