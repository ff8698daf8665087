/*
 * An exception that gathers several plugin load failures, each pairing a plugin's manifest with
 * the exception it raised, so that one throw can report them all.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Plugins
{
    public class MultiplePluginLoadException : Exception
    {
        public MultiplePluginLoadException(params Tuple<PluginManifest, Exception>[] exceptions)
        {
            Exceptions = exceptions;
        }

        public MultiplePluginLoadException(string message, params Tuple<PluginManifest, Exception>[] exceptions) : base(message)
        {
            Exceptions = exceptions;
        }

        public MultiplePluginLoadException(string message, Exception innerException, params Tuple<PluginManifest, Exception>[] exceptions) : base(message, innerException)
        {
            Exceptions = exceptions;
        }
        
        protected MultiplePluginLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Holds the params array as it was passed. It is an empty array when no pairs are given,
        /// and null after rebuilding through the serialization constructor, which does not set it.
        /// </summary>
        public Tuple<PluginManifest, Exception>[] Exceptions { get; private set; }
    }
}
