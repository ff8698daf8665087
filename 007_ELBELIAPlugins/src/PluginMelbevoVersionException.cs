using System;
using System.Runtime.Serialization;

namespace ELBELIA.Plugins
{
    /// <summary>
    /// Raised when a plugin cannot run on the current Melbevo version, for example one below
    /// MinumumMelbevoVersion.
    /// </summary>
    public class PluginMelbevoVersionException : Exception
    {
        public PluginMelbevoVersionException()
        {
        }
        
        public PluginMelbevoVersionException(string message)
            : base(message)
        {
        }
        
        public PluginMelbevoVersionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        
        protected PluginMelbevoVersionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
