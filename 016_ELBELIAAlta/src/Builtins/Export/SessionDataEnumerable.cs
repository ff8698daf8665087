/*
 * Plugs a session-aware enumerator into the MapDataEnumerable export pipeline. The constructor
 * passes storage, sub-map, attributes, export type and the cycle-data flag to the base, and keeps
 * the logger factory and session header keys. GetMapDataEnumerator then hands both, with this
 * instance, to a SessionDataEnumerator.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.Builtins.Export
{
    /// <summary>
    /// Enumerable that streams data session-by-session, adding each session's JSON data
    /// as columns to the output.
    /// </summary>
    internal class SessionDataEnumerable : MapDataEnumerable
    {
        private readonly ILoggerFactory _loggerFactory;
        /// <summary>
        /// Session data key names, in the order the caller supplied, forwarded unchanged to every
        /// enumerator.
        /// </summary>
        private readonly IReadOnlyList<string> _sessionHeaderKeys;

        public SessionDataEnumerable(
            IGeoMapStorage storage,
            SubMapIdentifier subMapIdentifier,
            IReadOnlyList<SpatialAttribute> exportAttributes,
            ExportType type,
            bool includeCycleData,
            IReadOnlyList<string> sessionHeaderKeys,
            ILoggerFactory loggerFactory)
            : base(storage, subMapIdentifier, exportAttributes, loggerFactory, type, includeCycleData)
        {
            _loggerFactory = loggerFactory;
            _sessionHeaderKeys = sessionHeaderKeys;
        }

        /// <summary>
        /// Each call returns a new enumerator that shares only this instance and its readonly
        /// fields.
        /// </summary>
        protected override IAsyncEnumerator<IReadOnlyList<string>> GetMapDataEnumerator()
        {
            // Use the specialized session enumerator
            return new SessionDataEnumerator(this, _sessionHeaderKeys, _loggerFactory);
        }
    }
}
