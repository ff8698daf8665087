/*
 * Exception for a failed HM800 command, offering the standard message, inner exception and
 * serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    ///     Exception to be thrown when received an exception from the device.
    /// </summary>
    public class HM800CommandFailedException : Exception
    {
        #region Constructors

        public HM800CommandFailedException()
        {
        }

        public HM800CommandFailedException(string message)
            : base(message)
        {
        }

        public HM800CommandFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor; passes the stored data to Exception to rebuild the message
        /// and inner exception.
        /// </summary>
        protected HM800CommandFailedException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
