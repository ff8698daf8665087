/*
 * Turns the remembered active map and sub-map into JSON text and back. Serialize writes a private
 * Stored record with the map's name, its id, its legacy file path when it has one, and the sub-map
 * value. TryDeserialize reads that record back and rebuilds the map identifier from the file path
 * when one was stored, else from the name and id.
 */
using DorneBex.Core.IO;
using Newtonsoft.Json;

namespace ELBELIA.Alta
{
    /// <summary>
    /// The remembered active map and sub-map, stored as text in the ActiveMapInfo setting.
    /// </summary>
    public sealed record ActiveMapSetting(MapProjectIdentifier MapProjectIdentifier, SubMapIdentifier? SubMapIdentifier)
    {
        private sealed record Stored(string Name, string Id, string? LegacyFile, string? SubMap);

        public string Serialize()
        {
            // Only identifiers backed by a legacy file carry a path; for all others the stored
            // path is null.
            string? legacyFile = MapProjectIdentifier.TryGetLegacyFilePath(out var path) ? path.FullPath : null;
            return JsonConvert.SerializeObject(new Stored(MapProjectIdentifier.Name, MapProjectIdentifier.Id, legacyFile, SubMapIdentifier?.Value));
        }

        public static bool TryDeserialize(string? text, out ActiveMapSetting? setting)
        {
            setting = null;
            if (string.IsNullOrWhiteSpace(text)) {
                return false;
            }

            Stored? stored;
            try {
                stored = JsonConvert.DeserializeObject<Stored>(text);
            } catch (JsonException) {
                return false;
            }

            // Empty or whitespace text, invalid JSON, a JSON null or a missing name all give false
            // with a null setting.
            if (stored?.Name == null) {
                return false;
            }

            var map = stored.LegacyFile != null
                ? new MapProjectIdentifier(stored.Name, new FilePath(stored.LegacyFile))
                : new MapProjectIdentifier(stored.Name, stored.Id);
            setting = new ActiveMapSetting(map, stored.SubMap);
            return true;
        }
    }
}
