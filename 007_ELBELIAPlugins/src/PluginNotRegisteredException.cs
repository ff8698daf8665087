/*
 * An exception type with the four usual constructors: no arguments, a message, a message with an
 * inner exception, and the protected serialization constructor that rebuilds it from
 * SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Plugins
{
    public class PluginNotRegisteredException : Exception
    {
        public PluginNotRegisteredException()
        {
        }
        
        public PluginNotRegisteredException(string message)
            : base(message)
        {
        }
        
        public PluginNotRegisteredException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        
        protected PluginNotRegisteredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
