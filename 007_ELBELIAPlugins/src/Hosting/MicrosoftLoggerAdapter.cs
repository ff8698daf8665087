using System;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Plugins.Hosting
{
    /// <summary>
    /// Lets the plugin classes, which log through JS.Common.Logging.ILogger, write to a
    /// Microsoft.Extensions.Logging logger as the program hands them.
    /// </summary>
    internal sealed class MicrosoftLoggerAdapter : JS.Common.Logging.ILogger
    {
        private readonly ILogger _logger;

        public MicrosoftLoggerAdapter(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool IsDebugEnabled => _logger.IsEnabled(LogLevel.Debug);
        public bool IsErrorEnabled => _logger.IsEnabled(LogLevel.Error);
        public bool IsFatalEnabled => _logger.IsEnabled(LogLevel.Critical);
        public bool IsInfoEnabled => _logger.IsEnabled(LogLevel.Information);
        public bool IsWarnEnabled => _logger.IsEnabled(LogLevel.Warning);

        public void Debug(object message) => Log(LogLevel.Debug, message, null);
        public void Debug(object message, Exception exception) => Log(LogLevel.Debug, message, exception);
        public void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => Log(LogLevel.Debug, string.Format(formatProvider, messageFormat, messageParameters), null);
        public void DebugFormatted(string messageFormat, params object[] messageParameters) => Log(LogLevel.Debug, string.Format(messageFormat, messageParameters), null);
        public void Error(object message) => Log(LogLevel.Error, message, null);
        public void Error(object message, Exception exception) => Log(LogLevel.Error, message, exception);
        public void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => Log(LogLevel.Error, string.Format(formatProvider, messageFormat, messageParameters), null);
        public void ErrorFormatted(string messageFormat, params object[] messageParameters) => Log(LogLevel.Error, string.Format(messageFormat, messageParameters), null);
        public void Fatal(object message) => Log(LogLevel.Critical, message, null);
        public void Fatal(object message, Exception exception) => Log(LogLevel.Critical, message, exception);
        public void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => Log(LogLevel.Critical, string.Format(formatProvider, messageFormat, messageParameters), null);
        public void FatalFormatted(string messageFormat, params object[] messageParameters) => Log(LogLevel.Critical, string.Format(messageFormat, messageParameters), null);
        public void Info(object message) => Log(LogLevel.Information, message, null);
        public void Info(object message, Exception exception) => Log(LogLevel.Information, message, exception);
        public void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => Log(LogLevel.Information, string.Format(formatProvider, messageFormat, messageParameters), null);
        public void InfoFormatted(string messageFormat, params object[] messageParameters) => Log(LogLevel.Information, string.Format(messageFormat, messageParameters), null);
        public void Warn(object message) => Log(LogLevel.Warning, message, null);
        public void Warn(object message, Exception exception) => Log(LogLevel.Warning, message, exception);
        public void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => Log(LogLevel.Warning, string.Format(formatProvider, messageFormat, messageParameters), null);
        public void WarnFormatted(string messageFormat, params object[] messageParameters) => Log(LogLevel.Warning, string.Format(messageFormat, messageParameters), null);

        private void Log(LogLevel level, object message, Exception exception)
        {
            _logger.Log(level, exception, "{Message}", message);
        }
    }
}
