#nullable enable
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json.Linq;

namespace ELBELIA.Alta.Builtins.Export;

/// <summary>
/// Adds per-session attribute columns to each export row, reading each session's stored settings at
/// most once per enumerator instance.
/// </summary>
internal class SessionDataEnumerator : MapDataEnumerator
{
    private readonly IReadOnlyList<string> _sessionHeaderKeys;
    private readonly int _sessionIdIndex;

    // Track session data we've already read to avoid redundant DB calls
    private readonly Dictionary<string, JObject> _sessionDataCache = new Dictionary<string, JObject>();

    public SessionDataEnumerator(
        MapDataEnumerable mapDataEnumerable,
        IReadOnlyList<string> sessionHeaderKeys,
        ILoggerFactory loggerFactory)
        : base(mapDataEnumerable, loggerFactory)
    {
        _sessionHeaderKeys = sessionHeaderKeys;

        // Find the index of the SessionId attribute to use for lookups
        _sessionIdIndex = MapDataEnumerable.ExportAttributes
            .ToList()
            .FindIndex(a => a.Name == "SessionId");
    }

    /// <summary>
    /// Session columns are the last _sessionHeaderKeys.Count export attributes; e.g. 10 attributes
    /// with 3 session keys fill indexes 7, 8 and 9.
    /// </summary>
    protected override async Task<IReadOnlyList<string>?> GetCurrentExportLine(
        MapRowDataPosition dataPosition,
        IReadOnlyList<SpatialAttribute> exportAttributes,
        PhysicalToDisplayConverter displayConverter,
        Storage.Map.IGeoMapStorage storage)
    {
        // Get the base data row
        IReadOnlyList<string>? baseDataRow = await base.GetCurrentExportLine(
            dataPosition, exportAttributes, displayConverter, storage);

        if (baseDataRow is null)
            return null;

        // Create a mutable copy
        List<string> finalRow = new List<string>(baseDataRow);

        // If we have no session headers or no SessionId attribute, return base data as is
        if (_sessionHeaderKeys.Count == 0 || _sessionIdIndex == -1)
            return finalRow;

        // Get the actual session ID from the row data
        string? sessionId = finalRow.Count > _sessionIdIndex
            ? finalRow[_sessionIdIndex]
            : null;

        // Determine where the session attribute columns begin in our output
        int originalAttributeCount = MapDataEnumerable.ExportAttributes.Count - _sessionHeaderKeys.Count;

        // Check if we need to fetch session data (not already cached)
        if (string.IsNullOrEmpty(sessionId))
            return finalRow;

        // A session whose setting is missing or unparsable is cached as an empty object, so it is
        // not read again and its columns become empty strings.
        if (!_sessionDataCache.TryGetValue(sessionId, out JObject? sessionDataObj))
        {
            // Get the session data from DB
            string? setting = await storage.GetSetting<string>(sessionId, val => val);

            // Any parse failure falls back to an empty object so one bad setting does not stop the
            // export.
            try
            {
                sessionDataObj = !string.IsNullOrEmpty(setting)
                    ? JObject.Parse(setting)
                    : new JObject();
            }
            catch
            {
                sessionDataObj = new JObject();
            }

            // Cache for future plots in the same session
            _sessionDataCache[sessionId] = sessionDataObj;
        }

        // Now fill the session attribute columns with data from the cached session data
        for (int i = 0; i < _sessionHeaderKeys.Count; i++)
        {
            string key = _sessionHeaderKeys[i];
            string value = sessionDataObj.TryGetValue(key, out JToken? token)
                ? token.ToString()
                : string.Empty;

            // Each session attribute column is placed after the original attributes
            int sessionAttributeIndex = originalAttributeCount + i;
            // Rows shorter than expected keep their base values rather than throwing.
            if (sessionAttributeIndex < finalRow.Count)
            {
                finalRow[sessionAttributeIndex] = value;
            }
        }

        return finalRow;
    }
}
