using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;

using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Linq;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.Builtins.Export
{
    /// <summary>
    /// Exporter that streams point data session-by-session, adding each session
    /// as columns to the output data. This provides a session-centric view
    /// where each session's JSON data becomes columns for all points.
    /// </summary>
    public class SessionDataStreamingExporter : MapExporter
    {
        private const string EmptySessionKeyName = "EmptyKey";
        private const int MaxTraitNameLength = 50;
        private const int TruncateSuffixLength = 47;
        private const int JsonPreviewLength = 100;
        private const string Ellipsis = "...";
        private readonly IList<SpatialAttribute> _originalExportAttributes;

        public SessionDataStreamingExporter(
            IMapStorageAccess mapStorageAccess,
            SubMapIdentifier subMapIdentifier,
            IList<SpatialAttribute> exportAttributes,
            ILoggerFactory loggerFactory,
            bool includeAdditionalCycleData = false)
            : base(mapStorageAccess, subMapIdentifier, exportAttributes, loggerFactory, includeAdditionalCycleData)
        {
            // Keep the caller's list so session columns added during export also reach it, not
            // only the base class copy.
            _originalExportAttributes = exportAttributes;
        }

        /// <summary>
        /// When SessionId is requested, every row is buffered before anything is yielded, because
        /// the session columns must be known before the header is built.
        /// </summary>
        protected override async IAsyncEnumerable<IReadOnlyList<string>> GetDataExtractor(ExportType type)
        {
            // Check if SessionId attribute was requested
            var sessionIdAttribute = ExportAttributes.FirstOrDefault(a => a.Name == "SessionId");

            // DEBUG LOGGING
            Logger.LogDebug($"{nameof(ExportAttributes)} count: {ExportAttributes.Count}");
            Logger.LogDebug($"{nameof(ExportAttributes)} names: {string.Join(", ", ExportAttributes.Select(a => a.Name))}");
            if (sessionIdAttribute == null)
            {
                Logger.LogDebug("SessionId attribute not requested (NULL)");
            }
            else
            {
                Logger.LogDebug($"SessionId attribute found: {sessionIdAttribute.Name}");
            }

             // Without a SessionId attribute the base rows pass through unchanged and no columns
             // are added.
             if (sessionIdAttribute == null)
            {
                // If SessionId not requested, just do normal export
                Logger.LogDebug("No SessionId requested, using base implementation");

                // Pass through to base class implementation
                await foreach (var row in base.GetDataExtractor(type))
                {
                    yield return row;
                }
                yield break;
            }

            // Pre-scan data to discover unique sessions BEFORE writing headers
            var allData = await base.GetDataExtractor(type).ToListAsync();
            // An empty pre-scan yields nothing, so no session columns are added and no header is
            // produced.
            if (!allData.Any())
            {
                // No data found - yield nothing
                yield break;
            }
            Logger.LogDebug($"Pre-scan got {allData.Count} data rows (no headers)");

            // Find SessionId column in data
            var sessionIdIndex = ExportAttributes.ToList().FindIndex(a => a.Name == "SessionId");
            Logger.LogDebug($"SessionId index in {nameof(ExportAttributes)}: {sessionIdIndex}");
            // The lookup repeats the earlier search, so this branch returns the buffered rows
            // unchanged if the name is absent.
            if (sessionIdIndex == -1)
            {
                Logger.LogDebug("SessionId not found in ExportAttributes");
                // If SessionId not found, return data as-is
                foreach (var row in allData)
                {
                    yield return row;
                }
                yield break;
            }

            // Extract unique session keys from pre-scanned data
            var uniqueSessionKeys = allData
                .Where(row => row != null && row.Count > sessionIdIndex && !string.IsNullOrEmpty(row[sessionIdIndex]))
                .Select(row => row[sessionIdIndex])
                .Distinct()
                .ToList();

            Logger.LogDebug($"Found {uniqueSessionKeys.Count} unique session IDs: {string.Join(", ", uniqueSessionKeys)}");

            // Now collect ALL session data keys that will be needed for columns
            var allSessionDataKeys = new HashSet<string>();
            // Rows with a null, short or empty SessionId cell are skipped; duplicate keys are read
            // from storage once.
            foreach (var sessionKey in uniqueSessionKeys)
            {
                var json = await MapAccess.Storage.GetSetting<string?>(sessionKey, val => val);

                // Debug: Log the JSON retrieved
                var jsonPreview = string.IsNullOrEmpty(json) ? "NULL/EMPTY" :
                    (json.Length > JsonPreviewLength ? string.Concat(json.AsSpan(0, JsonPreviewLength), Ellipsis) : json);
                Logger.LogDebug($"Session {sessionKey} JSON: {jsonPreview}");

                // A null or empty setting adds no columns, and unparsable JSON is logged and
                // skipped so the remaining sessions still contribute.
                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        var jObject = JObject.Parse(json);
                        foreach (var prop in jObject.Properties())
                        {
                            // Only top-level property names become columns; the union across
                            // sessions is taken, so a key present in one session still gets a
                            // column for all rows.
                            allSessionDataKeys.Add(prop.Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, $"ERROR parsing JSON for session {sessionKey}");
                    }
                }
            }

            // Add session data columns to ExportAttributes BEFORE writing headers
            var sessionHeaders = allSessionDataKeys.ToList();
            // Sorting gives the same column order on every run, since a HashSet keeps no order.
            sessionHeaders.Sort(); // Sort for consistent ordering
            Logger.LogDebug($"Adding {sessionHeaders.Count} session data columns: {string.Join(", ", sessionHeaders)}");

            foreach (var sessionKey in sessionHeaders)
            {
                string traitName = sessionKey;
                // Keys longer than 50 characters keep their first 47 and gain "...", giving
                // exactly 50. For example, a 60-character key becomes 47 characters plus the
                // ellipsis. Two long keys sharing those 47 characters end up with the same column
                // name.
                if (string.IsNullOrEmpty(traitName))
                {
                    // Use a valid placeholder for empty keys
                    traitName = "EmptyKey";
                }
                else if (traitName.Length > MaxTraitNameLength)
                {
                    // Also truncate long keys
                    traitName = string.Concat(traitName.AsSpan(0, TruncateSuffixLength), "...");
                }

                var trait = new Trait(traitName, DataType.String);
                var attr = new SpatialAttribute(trait);
                // Columns are appended after the requested ones, so the original column indexes,
                // including sessionIdIndex, are unchanged.
                ExportAttributes.Add(attr);
                _originalExportAttributes.Add(attr); // Also add to original for tools
            }

            // Now create enumerable and return data
            var enumerable = new SessionDataEnumerable(
                MapAccess.Storage,
                SubMapIdentifier,
                ExportAttributes,
                type,
                IncludeAdditionalCycleData,
                sessionHeaders,
                LoggerFactory);

            // The rows are read from storage a second time here, rather than reusing allData, so
            // that session values can be filled in.
            await foreach (var row in enumerable)
            {
                yield return row;
            }
        }
    }
}
