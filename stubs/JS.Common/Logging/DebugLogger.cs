// Stand-in for JS.Common.DebugLogger: a logger that writes every level to System.Diagnostics.Debug.
using System;
using System.Globalization;
using JS.Common.Logging;

namespace JS.Common
{
    public class DebugLogger : ILogger
    {
        public bool IsDebugEnabled => true;
        public bool IsInfoEnabled => true;
        public bool IsWarnEnabled => true;
        public bool IsErrorEnabled => true;
        public bool IsFatalEnabled => true;

        public void Debug(object message) => Write("DEBUG", message, null);
        public void Debug(object message, Exception exception) => Write("DEBUG", message, exception);
        public void DebugFormatted(string format, params object[] args) => Debug(string.Format(CultureInfo.CurrentCulture, format, args));
        public void DebugFormatted(IFormatProvider provider, string format, params object[] args) => Debug(string.Format(provider, format, args));
        public void Info(object message) => Write("INFO", message, null);
        public void Info(object message, Exception exception) => Write("INFO", message, exception);
        public void InfoFormatted(string format, params object[] args) => Info(string.Format(CultureInfo.CurrentCulture, format, args));
        public void InfoFormatted(IFormatProvider provider, string format, params object[] args) => Info(string.Format(provider, format, args));
        public void Warn(object message) => Write("WARN", message, null);
        public void Warn(object message, Exception exception) => Write("WARN", message, exception);
        public void WarnFormatted(string format, params object[] args) => Warn(string.Format(CultureInfo.CurrentCulture, format, args));
        public void WarnFormatted(IFormatProvider provider, string format, params object[] args) => Warn(string.Format(provider, format, args));
        public void Error(object message) => Write("ERROR", message, null);
        public void Error(object message, Exception exception) => Write("ERROR", message, exception);
        public void ErrorFormatted(string format, params object[] args) => Error(string.Format(CultureInfo.CurrentCulture, format, args));
        public void ErrorFormatted(IFormatProvider provider, string format, params object[] args) => Error(string.Format(provider, format, args));
        public void Fatal(object message) => Write("FATAL", message, null);
        public void Fatal(object message, Exception exception) => Write("FATAL", message, exception);
        public void FatalFormatted(string format, params object[] args) => Fatal(string.Format(CultureInfo.CurrentCulture, format, args));
        public void FatalFormatted(IFormatProvider provider, string format, params object[] args) => Fatal(string.Format(provider, format, args));

        private static void Write(string level, object message, Exception exception)
        {
            System.Diagnostics.Debug.WriteLine(exception == null ? $"{level} {message}" : $"{level} {message} {exception}");
        }
    }
}
