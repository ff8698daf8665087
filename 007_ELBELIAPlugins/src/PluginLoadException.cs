/*
 * An exception type with the standard constructors: no arguments, a message, a message with an
 * inner exception, and the protected serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Plugins
{
    public class PluginLoadException : Exception
    {
        public PluginLoadException()
        {
        }

        public PluginLoadException(string message)
            : base(message)
        {
        }

        public PluginLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PluginLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
