#region

using System;
using System.Runtime.Serialization;

#endregion

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Represents an exception that can be thrown by the HM800DeviceHandler.
    /// Note well: Since this is a serializable class, properties MUST have setter methods in case the HM800 class is being accessed relative to a proxy.
    /// </summary>
    [Serializable]
    public class HM800DeviceHandlerException : Exception
    {
        /// <summary>
        /// Initializes an instance of the HM800DeviceHandlerException class.
        /// </summary>
        /// <param name="errorCode">The error code corresponding to this exception. See documentation for a list of possible error codes.</param>
        public HM800DeviceHandlerException(int errorCode)
        {
            // The code is stored exactly as given. No range check is made, so zero or a negative
            // value is kept as is.
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Initializes an instance of the HM800DeviceHandlerException class.
        /// </summary>
        /// <param name="errorCode">The error code corresponding to this exception. See documentation for a list of possible error codes.</param>
        /// <param name="message">A message indicating the cause of this exception.</param>
        public HM800DeviceHandlerException(int errorCode, string message) : base(message)
        {
            // The message goes to the base Exception and the code is kept alongside it, so
            // handlers can branch on ErrorCode without parsing the message text.
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Initializes an instance of the HM800DeviceHandlerException class.
        /// </summary>
        /// <param name="errorCode">The error code corresponding to this exception. See documentation for a list of possible error codes.</param>
        /// <param name="message">A message indicating the cause of this exception.</param>
        /// <param name="innerException">The underlying exception which is the cause of this exception.</param>
        public HM800DeviceHandlerException(int errorCode, string message, Exception innerException) : base(message, innerException)
        {
            // Keeps the causing exception as InnerException, so the original stack trace stays
            // reachable while callers still see one device-handler error code.
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Initializes an instance of the HM800DeviceHandlerException class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected HM800DeviceHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.ErrorCode = info.GetInt32("ErrorCode");
        }

        /// <summary>
        /// Writes the exception data, including the error code, to the serialization info.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", this.ErrorCode);
        }

        /// <summary>
        /// Gets the error code corresponding to this exception.
        /// </summary>
        public int ErrorCode { get; private set; }
    }
}
