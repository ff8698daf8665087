using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Exception for when a device responds with an invalid packet
    /// </summary>
    [Serializable]
    public class InvalidPacketException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidPacketException"/> class.
        /// </summary>
        public InvalidPacketException() : base() { }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidPacketException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public InvalidPacketException(string message) : base(message) { }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidPacketException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not null, the current exception is raised in a catch block that handles the inner exception.</param>
        public InvalidPacketException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidPacketException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected InvalidPacketException(SerializationInfo info, StreamingContext context) : base (info, context) { }
    }
}
