/*
 * An exception naming the manifest of a broken plugin, with an optional settable list of missing
 * files. The serialization constructor restores neither of them.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Plugins
{
    public class PluginCorruptException : Exception
    {
        public PluginCorruptException(PluginManifest manifest)
        {
            Manifest = manifest;
        }
        
        public PluginCorruptException(string message, PluginManifest manifest)
            : base(message)
        {
            Manifest = manifest;
        }
        
        public PluginCorruptException(string message, Exception innerException, PluginManifest manifest)
            : base(message, innerException)
        {
            Manifest = manifest;
        }

        protected PluginCorruptException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public PluginManifest Manifest { get; set; }
        /// <summary>
        /// No constructor sets this, so it stays null unless the code that throws assigns it.
        /// </summary>
        public System.Collections.Generic.IList<string> MissingFiles { get; set; }
    }
}
