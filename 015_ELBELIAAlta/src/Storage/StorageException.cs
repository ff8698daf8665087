/*
 * A serializable exception that carries a message and an optional inner exception; the protected
 * constructor rebuilds it from SerializationInfo when a formatter deserializes it.
 */
using System;

namespace ELBELIA.Alta.Storage
{
    [Serializable]
    public class StorageException : Exception
    {
        public StorageException()
        { }

        public StorageException(string message)
            : base(message)
        { }

        public StorageException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected StorageException(global::System.Runtime.Serialization.SerializationInfo info,
            global::System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
