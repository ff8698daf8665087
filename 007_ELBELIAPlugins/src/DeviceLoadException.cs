/*
 * An exception type with the four standard constructors: no arguments, a message, a message with
 * an inner exception, and the serialization constructor that rebuilds it from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Plugins
{
    public class DeviceLoadException : Exception
    {
        public DeviceLoadException()
        {
        }
        
        public DeviceLoadException(string message)
            : base(message)
        {
        }
        
        public DeviceLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        
        protected DeviceLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
