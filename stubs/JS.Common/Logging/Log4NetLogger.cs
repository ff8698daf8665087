// Stand-in for JS.Common.Logging.Log4NetLogger: the application's named logger, written through log4net.
using System;
using log4net;

namespace JS.Common.Logging
{
    public class Log4NetLogger : ILogger
    {
        private readonly ILog _log;

        public Log4NetLogger(string name)
        {
            _log = log4net.LogManager.GetLogger(typeof(Log4NetLogger).Assembly, name);
        }

        public bool IsDebugEnabled => _log.IsDebugEnabled;
        public bool IsErrorEnabled => _log.IsErrorEnabled;
        public bool IsFatalEnabled => _log.IsFatalEnabled;
        public bool IsInfoEnabled => _log.IsInfoEnabled;
        public bool IsWarnEnabled => _log.IsWarnEnabled;

        public void Debug(object message) => _log.Debug(message);
        public void Debug(object message, Exception exception) => _log.Debug(message, exception);
        public void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => _log.DebugFormat(formatProvider, messageFormat, messageParameters);
        public void DebugFormatted(string messageFormat, params object[] messageParameters) => _log.DebugFormat(messageFormat, messageParameters);
        public void Error(object message) => _log.Error(message);
        public void Error(object message, Exception exception) => _log.Error(message, exception);
        public void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => _log.ErrorFormat(formatProvider, messageFormat, messageParameters);
        public void ErrorFormatted(string messageFormat, params object[] messageParameters) => _log.ErrorFormat(messageFormat, messageParameters);
        public void Fatal(object message) => _log.Fatal(message);
        public void Fatal(object message, Exception exception) => _log.Fatal(message, exception);
        public void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => _log.FatalFormat(formatProvider, messageFormat, messageParameters);
        public void FatalFormatted(string messageFormat, params object[] messageParameters) => _log.FatalFormat(messageFormat, messageParameters);
        public void Info(object message) => _log.Info(message);
        public void Info(object message, Exception exception) => _log.Info(message, exception);
        public void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => _log.InfoFormat(formatProvider, messageFormat, messageParameters);
        public void InfoFormatted(string messageFormat, params object[] messageParameters) => _log.InfoFormat(messageFormat, messageParameters);
        public void Warn(object message) => _log.Warn(message);
        public void Warn(object message, Exception exception) => _log.Warn(message, exception);
        public void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) => _log.WarnFormat(formatProvider, messageFormat, messageParameters);
        public void WarnFormatted(string messageFormat, params object[] messageParameters) => _log.WarnFormat(messageFormat, messageParameters);
    }
}
