/*
 * Turns numeric HM800 device handler error codes into exceptions. The constructor fills two
 * dictionaries keyed by the same codes, one with message text and one with a factory that builds
 * the exception. GetExceptionFromErrorCode calls the factory for a registered code, giving a
 * command, device handler or timeout exception, and falls back to a plain HM800Exception for any
 * other code. Messages for registered codes use a resource format; others use an invariant-culture
 * fallback text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800
{
    public class HM800ErrorProvider
    {
        #region Constants and Fields

        /// <summary>
        /// Placeholder {0} receives the code, e.g. code 999 gives "An unknown error has occurred.
        /// The error code was 999."
        /// </summary>
        private const string UnkownErrorMessage = "An unknown error has occurred. The error code was {0}.";

        /// <summary>
        /// Keyed by the same codes as _messages; RegisterErrorCode adds to both together.
        /// </summary>
        private readonly Dictionary<int, Func<int, Exception>> _exceptionProviders;

        private readonly Dictionary<int, string> _messages;

        #endregion

        #region Constructors

        public HM800ErrorProvider()
        {
            _messages = new Dictionary<int, string>();
            _exceptionProviders = new Dictionary<int, Func<int, Exception>>();
            // Codes 101, 115 and 4 map to command exceptions, 121 to a timeout exception and the
            // rest to device handler exceptions; each code may appear only once because
            // Dictionary.Add throws on a duplicate key.
            RegisterErrorCode(101, Resource.HM800DHError101,
                GetCommandException);
            RegisterErrorCode(102, Resource.HM800DHError102, GetHM800Exception);
            RegisterErrorCode(103, Resource.HM800DHError103, GetHM800Exception);
            RegisterErrorCode(115, Resource.HM800DHError115,
                GetCommandException);
            RegisterErrorCode(121, Resource.HM800DHError121,
                GetTimeoutException);
            RegisterErrorCode(126, Resource.HM800DHError126, GetHM800Exception);
            RegisterErrorCode(123, Resource.HM800DHError123, GetHM800Exception);
            RegisterErrorCode(301, Resource.HM800DHError301, GetHM800Exception);
            RegisterErrorCode(128, Resource.HM800DHError128, GetHM800Exception);
            RegisterErrorCode(1031, Resource.HM800DHError1031, GetHM800Exception);
            RegisterErrorCode(137, Resource.HM800DHError137, GetHM800Exception);
            RegisterErrorCode(138, Resource.HM800DHError138, GetHM800Exception);
            RegisterErrorCode(139, Resource.HM800DHError139, GetHM800Exception);
            RegisterErrorCode(140, Resource.HM800DHError140, GetHM800Exception);
            RegisterErrorCode(141, Resource.HM800DHError141, GetHM800Exception);
            RegisterErrorCode(142, Resource.HM800DHError142, GetHM800Exception);
            RegisterErrorCode(145, Resource.HM800DHError145, GetHM800Exception);
            RegisterErrorCode(144, Resource.HM800DHError144, GetHM800Exception);
            RegisterErrorCode(146, Resource.HM800DHError146, GetHM800Exception);
            RegisterErrorCode(147, Resource.HM800DHError147, GetHM800Exception);
            RegisterErrorCode(148, Resource.HM800DHError148, GetHM800Exception);
            RegisterErrorCode(116, Resource.HM800DHError116, GetHM800Exception);
            RegisterErrorCode(130, Resource.HM800DHError130, GetHM800Exception);
            RegisterErrorCode(167, Resource.HM800DHError167, GetHM800Exception);
            RegisterErrorCode(173, Resource.HM800DHError173, GetHM800Exception);
            RegisterErrorCode(172, Resource.HM800DHError172, GetHM800Exception);
            RegisterErrorCode(131, Resource.HM800DHError131, GetHM800Exception);
            RegisterErrorCode(200, Resource.HM800DHError200, GetHM800Exception);
            // Codes 204 and 206 reuse the message text of code 200.
            RegisterErrorCode(204, Resource.HM800DHError200, GetHM800Exception);
            RegisterErrorCode(206, Resource.HM800DHError200, GetHM800Exception);
            RegisterErrorCode(153, Resource.HM800DHError153, GetHM800Exception);
            // Message given as a literal string instead of a resource entry.
            RegisterErrorCode(4, "Failed to write data out the CAN port", GetCommandException);
        }

        #endregion

        #region Operations

        public Exception GetExceptionFromErrorCode(int errorCode)
        {
            // E.g. 121 returns a DeviceCommandTimedOutException, while an unregistered code such
            // as 999 returns an HM800Exception with the fallback message.
            if (!_exceptionProviders.ContainsKey(errorCode))
                return new HM800Exception(GetErrorMessage(errorCode));
            return _exceptionProviders[errorCode](errorCode);
        }

        private DeviceCommandException GetCommandException(int errorCode)
        {
            return new DeviceCommandException(GetErrorMessage(errorCode));
        }

        private string GetErrorMessage(int errorCode)
        {
            // Registered codes pass the code and its stored text as the first and second format
            // arguments to the resource format, using the current culture.
            return !_messages.ContainsKey(errorCode)
                ? string.Format(CultureInfo.InvariantCulture, UnkownErrorMessage, errorCode)
                : string.Format(Resource.HM800DHErrorFormatMessage, errorCode, _messages[errorCode]);
        }

        private HM800DeviceHandlerException GetHM800Exception(int errorCode)
        {
            // Unlike the other factories, this exception also carries the numeric code.
            return new HM800DeviceHandlerException(errorCode, GetErrorMessage(errorCode));
        }

        private DeviceCommandTimedOutException GetTimeoutException(int errorCode)
        {
            return new DeviceCommandTimedOutException(GetErrorMessage(errorCode));
        }

        private void RegisterErrorCode(int errorCode, string errorMessage,
            Func<int, Exception> exceptionFunc)
        {
            // Adding to both dictionaries keeps every registered code paired with a message and a
            // factory.
            _messages.Add(errorCode, errorMessage);
            _exceptionProviders.Add(errorCode, exceptionFunc);
        }

        #endregion
    }
}
