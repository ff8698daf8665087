/*
 * Declares a leveled logging contract with five severities: Debug, Info, Warn, Error and Fatal.
 * Each severity has an enabled flag, a plain message call, a call that also takes an exception,
 * and two format-string calls, one of which takes an IFormatProvider.
 */
using System;

namespace ELBELIA.Alta.Views
{
    public interface IDebugLog
    {
        /// <summary>
        /// Each Is*Enabled flag lets a caller check a level before building a message for the
        /// matching methods.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        void Debug(object message);
        void Debug(object message, Exception exception);
        /// <summary>
        /// The Formatted overloads take a composite format string and a params array, and the
        /// provider variant picks the culture used to format the parameters.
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
}
