/*
 * General HM800 exception, marked serializable; HM800ErrorProvider returns it for error codes that
 * have no registered factory, with the fallback message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    ///     Exception to be thrown when received an exception from the device.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors",
        Justification = "Only used for DeviceHandler specific issues")]
    public class HM800Exception : Exception
    {
        #region Constructors

        public HM800Exception()
        {
        }

        public HM800Exception(string message)
            : base(message)
        {
        }

        public HM800Exception(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Called by runtime serialization to rebuild the exception from stored data, as required
        /// for a type marked Serializable.
        /// </summary>
        protected HM800Exception(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
