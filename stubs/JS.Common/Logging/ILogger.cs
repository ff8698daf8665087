// Stand-in for JS.Common.Logging.ILogger: the application's logger contract (log4net shape), implemented by the program's loggers.
using System;

namespace JS.Common.Logging
{
    public interface ILogger
    {
        bool IsDebugEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }

        void Debug(object message);
        void Debug(object message, Exception exception);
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
}
