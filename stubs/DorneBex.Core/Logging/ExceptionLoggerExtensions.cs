// Stands in for the exception logging helpers of the maker's core library (namespace Microsoft.Extensions.Logging, where every 016 caller sees them).
using System;

namespace Microsoft.Extensions.Logging
{
    public static class ExceptionLoggerExtensions
    {
        /// <summary>Logs the exception with its own message.</summary>
        public static void LogError(this ILogger logger, Exception exception)
            => logger.Log(LogLevel.Error, exception, "{Message}", exception?.Message);

        public static void LogCritical(this ILogger logger, Exception exception)
            => logger.Log(LogLevel.Critical, exception, "{Message}", exception?.Message);
    }
}
