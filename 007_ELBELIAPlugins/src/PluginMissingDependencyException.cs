/*
 * An exception listing the component dependencies that could not be found, each giving the id, the
 * name and the lowest version required.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Plugins
{
    public class PluginMissingDependencyException : Exception
    {
        public PluginMissingDependencyException(params ComponentDependency[] missingManifests)
        {
            MissingManifests = missingManifests;
        }

        public PluginMissingDependencyException(string message, params ComponentDependency[] missingManifests) : base(message)
        {
            MissingManifests = missingManifests;
        }

        public PluginMissingDependencyException(string message, Exception innerException, params ComponentDependency[] missingManifests) : base(message, innerException)
        {
            MissingManifests = missingManifests;
        }

        protected PluginMissingDependencyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// With no dependencies passed, the params array is empty rather than null. After
        /// deserialization it is null, because that constructor does not set it.
        /// </summary>
        public ComponentDependency[] MissingManifests { get; private set; }
    }
}
