/*
 * An exception type with the four usual constructors: no arguments, a message, a message with an
 * inner exception, and the protected serialization constructor that rebuilds it from
 * SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Plugins
{
    public class InvalidPluginManifestException : Exception
    {
        public InvalidPluginManifestException()
        {
        }

        public InvalidPluginManifestException(string message)
            : base(message)
        {
        }

        public InvalidPluginManifestException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidPluginManifestException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
