/*
 * Builds map storage over SQLite database files. Every path-based create or open call goes to
 * SQLiteMapDatabase.Create. The project-based OpenMap first resolves a file path, then wraps the
 * storage in a GeoMapStorageAdapter. A legacy identifier supplies its own path, while other
 * identifiers are looked up in the project registry, which only the two-argument constructor sets.
 * The resolved file must already exist before it is opened.
 */
using System;
using System.Threading.Tasks;
using DorneBex.DataSync;
using ELBELIA.Alta.Map;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    public class SQLiteMapFactory : IMapFactory
    {
        private readonly IProjectRegistry _projectRegistry;
        /// <summary>
        /// Starts as a logger that discards output, so the parameterless constructor still has a
        /// logger.
        /// </summary>
        private readonly ILogger<SQLiteMapFactory> _logger = NullLogger<SQLiteMapFactory>.Instance;

        /// <summary>
        /// Leaves the registry null, so project-based OpenMap succeeds only for legacy-path
        /// identifiers.
        /// </summary>
        public SQLiteMapFactory()
        {
        }

        public SQLiteMapFactory(IProjectRegistry projectRegistry, ILoggerFactory loggerFactory)
        {
            _projectRegistry = projectRegistry ?? throw new ArgumentNullException(nameof(projectRegistry));
            _logger = (loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory))).CreateLogger<SQLiteMapFactory>();
        }

        public IMapStorage CreateMap(MapInfo mapInfo, string file)
        {
            // Creating and opening share the same SQLiteMapDatabase.Create call on the given path.
            return SQLiteMapDatabase.Create(file);
        }

        public IMapStorage OpenMap(string file)
        {
            return SQLiteMapDatabase.Create(file);
        }

        public IMapStorage OpenMap(string file, string subMapName)
        {
            return this.OpenMap(file);
        }

        /// <summary>
        /// Opens a project's map file: a legacy file by its path, any other project where the
        /// registry keeps its database.
        /// </summary>
        public async Task<IGeoMapStorage> OpenMap(MapProjectIdentifier mapProjectIdentifier)
        {
            if (mapProjectIdentifier == null) throw new ArgumentNullException(nameof(mapProjectIdentifier));
            string file;
            if (mapProjectIdentifier.TryGetLegacyFilePath(out var legacyFile))
            {
                file = legacyFile.FullPath;
            }
            else
            {
                // With no registry, info stays null and the next line throws ArgumentException
                // instead of a NullReferenceException.
                var info = _projectRegistry == null ? null : await _projectRegistry.FindProject(mapProjectIdentifier.Id).ConfigureAwait(false);
                file = info?.Filepath ?? throw new ArgumentException($"The map project {mapProjectIdentifier} is not registered", nameof(mapProjectIdentifier));
            }

            // The check runs before opening, so a missing file surfaces as FileNotFoundException
            // naming the resolved path.
            if (!global::System.IO.File.Exists(file))
            {
                throw new global::System.IO.FileNotFoundException("The map file does not exist", file);
            }

            _logger.LogDebug("Opening map {Map} at {File}", mapProjectIdentifier, file);
            return new GeoMapStorageAdapter(OpenMap(file), mapProjectIdentifier);
        }
    }
}
