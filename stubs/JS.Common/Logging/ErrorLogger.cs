// Stand-in for JS.Common.Logging.ErrorLogger: the application-wide logger for errors, reachable without injection.
using System;

namespace JS.Common.Logging
{
    public static class ErrorLogger
    {
        private static ILogger _logger;

        /// <summary>
        /// The logger written to; until one is set, the "ErrorLogger" logger of LogManager.
        /// </summary>
        public static ILogger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetLogger("ErrorLogger")); }
            set { _logger = value; }
        }

        public static void Debug(object message) => Logger.Debug(message);
        public static void Debug(object message, Exception exception) => Logger.Debug(message, exception);
        public static void DebugFormatted(string format, params object[] args) => Logger.DebugFormatted(format, args);
        public static void Info(object message) => Logger.Info(message);
        public static void Info(object message, Exception exception) => Logger.Info(message, exception);
        public static void Warn(object message) => Logger.Warn(message);
        public static void Warn(object message, Exception exception) => Logger.Warn(message, exception);
        public static void WarnFormatted(string format, params object[] args) => Logger.WarnFormatted(format, args);
        public static void Error(object message) => Logger.Error(message);
        public static void Error(object message, Exception exception) => Logger.Error(message, exception);
        public static void ErrorFormatted(string format, params object[] args) => Logger.ErrorFormatted(format, args);
    }
}
