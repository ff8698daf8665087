/*
 * Lets a test log a FakeItEasy call: the method name and the faked type T go out at debug level,
 * then each argument is written at warning level.
 */
namespace ELBELIA.Alta
{
    using FakeItEasy.Core;
    using JS.Common.Logging;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;

    public static class FakeExtensions
    {
        #region Methods

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters",
            MessageId = "JS.Common.Logging.ILogger.DebugFormatted(System.String,System.Object[])")]
        [Localizable(false)]
        public static void Log<T>(this IFakeObjectCall call, ILogger logger)
        {
            // A null call logs nothing.
            if (call == null)
                return;

            logger.DebugFormatted("{0} method call on fake {1}. Arguments:", call.Method.Name, typeof(T));

            foreach (var arg in call.Arguments)
            {
                logger.Warn(arg);
            }
        }

        #endregion Methods
    }
}
