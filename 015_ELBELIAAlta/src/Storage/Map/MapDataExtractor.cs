/*
 * Resolves a requested trait or identifier name against the names held in map storage, then turns
 * the stored value for one plot into a display string. A name goes through GetDescriptorMatch,
 * which caches its answer in _matches. Reserved names are then handled apart; other values are
 * read from CachedStorage and formatted by data type, by the trait's units or by a caller's
 * formatter. The constructor subscribes to the storage's trait and identifier save and delete
 * events, and each of them runs ResetCaches to rebuild the name lists and trait lookup and to
 * empty the match cache. Dispose removes those subscriptions. When ResetCaches has not run (reset
 * false), the name lists are null, so every lookup returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ELBELIA.Alta.Map;
using ELBELIA.Devices.DeviceProperties;
using JetBrains.Annotations;

namespace ELBELIA.Alta.Storage.Map
{
    public sealed class MapDataExtractor : IMapDataExtractor, IDisposable
    {
        /// <summary>
        /// Source of the name lists and stored values, and of the events that trigger cache
        /// rebuilds.
        /// </summary>
        private readonly IMapStorageAccess _mapStorageAccess;
        /// <summary>
        /// Maps a requested name plus comparison mode to the stored name it resolved to. Results of
        /// null, where nothing matched, are stored too, so a failed name is not searched again
        /// until the next reset.
        /// </summary>
        private readonly Dictionary<DescriptorMatch, string> _matches;
        /// <summary>
        /// Trait definitions by stored name, used for units and the repetitive flag; when storage
        /// holds two traits with the same name, the first one listed is kept.
        /// </summary>
        private readonly Dictionary<string, Trait> _traitMap;
        /// <summary>
        /// Identifier names in storage order; null until a ResetCaches call finds at least one
        /// identifier.
        /// </summary>
        private IList<string> _identifiers;
        /// <summary>
        /// Trait names in storage order, duplicates included; null until a ResetCaches call finds
        /// at least one trait.
        /// </summary>
        private IList<string> _traits;

        /// <param name="reset">Flag indicating if the caches should be initialized right away.</param>
        public MapDataExtractor(IMapStorageAccess mapStorageAccess, bool reset = true)
        {
            if (mapStorageAccess == null)
            {
                throw new ArgumentNullException(nameof(mapStorageAccess));
            }

            _mapStorageAccess = mapStorageAccess;
            // Subscribing here means any later save or delete of a trait or identifier rebuilds
            // all caches through ResetCaches.
            _mapStorageAccess.IdentifierDeleted += WhenIdentifierIsDeleted;
            _mapStorageAccess.IdentifierSaved += WhenIdentifierIsSaved;
            _mapStorageAccess.TraitDeleted += WhenTraitIsDeleted;
            _mapStorageAccess.TraitSaved += WhenTraitIsSaved;
            _matches = new Dictionary<DescriptorMatch, string>();
            _traitMap = new Dictionary<string, Trait>();

            // With reset false, the caches stay empty and every lookup returns an empty string
            // until ResetCaches is called.
            if (reset)
            {
                ResetCaches();
            }
        }

        #region Triggers

        /// <summary>
        /// Every one of the four handlers rebuilds all caches, because a saved or removed name can
        /// change what any cached match should resolve to.
        /// </summary>
        void WhenTraitIsSaved(object sender, TraitSavedEventArgs e)
        {
            ResetCaches();
        }

        void WhenTraitIsDeleted(object sender, TraitDeletedEventArgs e)
        {
            ResetCaches();
        }

        void WhenIdentifierIsSaved(object sender, IdentifierSavedEventArgs e)
        {
            ResetCaches();
        }

        void WhenIdentifierIsDeleted(object sender, IdentifierDeletedEventArgs e)
        {
            ResetCaches();
        }

        #endregion

        #region Implementation of IMapDataExtractor

        /// <summary>
        /// Returns an empty string when the name matches nothing or no data is stored for the plot.
        /// Reserved names take their own path, and other values are formatted with no units.
        /// </summary>
        public string GetIdentifierValue(string identifierName, PlotKey plotKey, StringFilterComparison identifierNameComparison = StringFilterComparison.IsExactly,
                                         string formatString = "")
        {
            string descriptorMatch = GetDescriptorMatch(identifierName, identifierNameComparison, _identifiers);
            if (string.IsNullOrWhiteSpace(descriptorMatch))
            {
                return string.Empty;
            }

            // Reserved identifiers are checked before the plain storage read because StdId, and
            // RangeRow without a stored value, are computed from the plot position instead.
            if (ReservedIdentifiers.IsReserved(descriptorMatch))
            {
                return GetReservedIdentifier(descriptorMatch, plotKey);
            }

            IdentifierData data = _mapStorageAccess.CachedStorage.AsMapStorage().GetIdentifierData(new IdentifierDataKey(descriptorMatch, plotKey));
            if (data != null)
            {
                // Identifiers carry no units, so DevicePropertyUnits.None leaves the value
                // unconverted and only the data type and formatString shape the text.
                return GetStringValue(data.Value, DevicePropertyUnits.None, data.IdentifierType, formatString);
            }

            return string.Empty;
        }

        /// <summary>
        /// Resolves the trait name, takes the units from the trait definition, builds the data key
        /// and reads either plot data (cycle 0) or that cycle's data. The result is an empty string
        /// whenever the name, the definition, the data or its value is missing.
        /// </summary>
        public string GetTraitValue(string traitName, PlotKey plotKey, StringFilterComparison traitNameComparison = StringFilterComparison.IsExactly, DateTime? repetitiveId = null, int cycle = 0, string formatString = "")
        {
            string descriptorMatch = GetDescriptorMatch(traitName, traitNameComparison, _traits);
            if (string.IsNullOrWhiteSpace(descriptorMatch))
            {
                return string.Empty;
            }

            // Guards the indexer below, which would throw on a name that has no Trait entry.
            if (_traitMap.ContainsKey(descriptorMatch) == false)
            {
                return string.Empty;
            }

            Trait t = _traitMap[descriptorMatch];
            DevicePropertyUnits units = new DevicePropertyUnits(t.RawUnit, t.MetricUnit, t.EnglishUnit);

            DateTime? rId = repetitiveId;
            // A repetitive trait queried without an explicit id falls back to today's date, so by
            // default it reads the entry keyed to the current local day.
            if ((rId == null) && t.Repetitive)
            {
                rId = DateTime.Today;
            }

            TraitDataKey key = new TraitDataKey(descriptorMatch, rId, plotKey);

            // A cycle of 0 selects the plot's trait value; any other number asks storage for that
            // cycle's value for the same key.
            TraitData data = cycle == 0 ? _mapStorageAccess.CachedStorage.AsMapStorage().GetTraitData(key) : _mapStorageAccess.CachedStorage.AsMapStorage().GetCycleDataForPlot(key, cycle);

            if (data == null || data.Value == null)
            {
                return string.Empty;
            }

            // The grain-gage reserved traits use fixed units. If that formatting yields blank
            // text, or the name has no reserved case, execution falls through to the generic
            // formatting below.
            if (ReservedTraits.IsReservedTraitName(descriptorMatch))
            {
                string value = GetReservedTrait(descriptorMatch, data);
                if (string.IsNullOrWhiteSpace(value) == false) return value;
            }

            return GetStringValue(data.Value, units, data.DataType, formatString);
        }

        /// <summary>
        /// Same lookup path as the overload above, but the final text comes from the caller's
        /// formatter applied to the trait's units, not from the data type and a format string. A
        /// null formatter throws before any lookup is done.
        /// </summary>
        public string GetTraitValue(string traitName, PlotKey plotKey,
                                    IDevicePropertyValueFormatter formatter,
                                    StringFilterComparison traitNameComparison = StringFilterComparison.IsExactly,
                                    DateTime? repetitiveId = null, int cycle = 0)
        {
            if (formatter == null)
            {
                throw new ArgumentNullException(nameof(formatter));
            }

            string descriptorMatch = GetDescriptorMatch(traitName, traitNameComparison, _traits);
            if (string.IsNullOrWhiteSpace(descriptorMatch))
            {
                return string.Empty;
            }

            if (_traitMap.ContainsKey(descriptorMatch) == false)
            {
                return string.Empty;
            }

            Trait t = _traitMap[descriptorMatch];
            DevicePropertyUnits units = new DevicePropertyUnits(t.RawUnit, t.MetricUnit, t.EnglishUnit);

            DateTime? rId = repetitiveId;
            if ((rId == null) && t.Repetitive)
            {
                rId = DateTime.Today;
            }

            TraitDataKey key = new TraitDataKey(descriptorMatch, rId, plotKey);

            TraitData data = cycle == 0 ? _mapStorageAccess.CachedStorage.AsMapStorage().GetTraitData(key) : _mapStorageAccess.CachedStorage.AsMapStorage().GetCycleDataForPlot(key, cycle);

            if (data == null || data.Value == null)
            {
                return string.Empty;
            }

            if (ReservedTraits.IsReservedTraitName(descriptorMatch))
            {
                string value = GetReservedTrait(descriptorMatch, data);
                if (string.IsNullOrWhiteSpace(value) == false) return value;
            }

            // data.DataType is not consulted here; the formatter and units alone decide the
            // output.
            return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(formatter, units, data.Value);
        }

        #endregion

        /// <summary>
        /// Weight, Moisture and TestWeight are formatted with the GrainGageDataUnits formatter and
        /// units, not the trait's own units. Any other name returns an empty string so the caller
        /// falls back to generic formatting. The switch compares case-sensitively against the
        /// stored name.
        /// </summary>
        private string GetReservedTrait(string reservedTraitName, [NotNull] TraitData traitData)
        {
            switch (reservedTraitName)
            {
                case "Weight":
                    return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.WeightDataSourceFormatter,
                                                                                           GrainGageDataUnits.WeightDataSourceUnits,
                                                                                           traitData.Value);

                case "Moisture":
                    return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.MoistureDataSourceFormatter,
                                                                                           GrainGageDataUnits.MoistureDataSourceUnits,
                                                                                           traitData.Value);

                case "TestWeight":
                    return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(GrainGageDataUnits.TestWeightDataSourceFormatter,
                                                                                           GrainGageDataUnits.TestWeightDataSourceUnits,
                                                                                           traitData.Value);

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Rebuilds _traits and _traitMap from all stored traits and _identifiers from all stored
        /// identifiers, then empties _matches so names are resolved again against the fresh lists.
        /// </summary>
        internal void ResetCaches()
        {
            IList<Trait> traits = _mapStorageAccess.CachedStorage.AsMapStorage().GetAllTraits();
            _traitMap.Clear();
            if (traits != null && traits.Count > 0)
            {
                _traits = traits.Select(t => t.Name).ToList();

                foreach (Trait trait in traits)
                {
                    // Duplicate names would make Add throw, so only the first Trait with a given
                    // name is kept.
                    if (_traitMap.ContainsKey(trait.Name) == false)
                    {
                        _traitMap.Add(trait.Name, trait);
                    }
                }
            }

            IList<Identifier> identifiers = _mapStorageAccess.CachedStorage.AsMapStorage().GetAllIdentifiers();
            if (identifiers != null && identifiers.Count > 0)
            {
                _identifiers = identifiers.Select(i => i.Name).ToList();
            }

            if (_matches != null)
            {
                // Clearing last ensures no cached match refers to a name list that has just been
                // replaced.
                _matches.Clear();
            }
        }

        /// <summary>
        /// Returns an empty string for a null or empty list without caching it, and otherwise
        /// returns the first listed name that fits, or null when none does. Both comparison modes
        /// ignore case, but the cache key compares the requested name case-sensitively, so "weight"
        /// and "Weight" get separate cache entries that resolve to the same name.
        /// </summary>
        private string GetDescriptorMatch(string descriptorName, StringFilterComparison comparison, IList<string> possibleMatches)
        {
            if (possibleMatches == null || possibleMatches.Count == 0)
            {
                return string.Empty;
            }

            DescriptorMatch dm = new DescriptorMatch(descriptorName, comparison);
            if (_matches.ContainsKey(dm))
            {
                return _matches[dm];
            }

            string result;
            switch (comparison)
            {
                case StringFilterComparison.IsExactly:
                    // IsExactly: "moisture" matches a stored "Moisture", and the first such name
                    // in list order wins.
                    result = possibleMatches.FirstOrDefault(i => string.Compare(descriptorName, i, StringComparison.OrdinalIgnoreCase) == 0);
                    break;

                case StringFilterComparison.Contains:
                    // Contains: "moist" matches "Grain Moisture" if that is listed before
                    // "Moisture". An empty search text matches the first name, since IndexOf of an
                    // empty string returns 0.
                    result = possibleMatches.FirstOrDefault(i => i.IndexOf(descriptorName, StringComparison.OrdinalIgnoreCase) >= 0);
                    break;

                default:
                    // Only the two modes above are supported; any other value throws before
                    // anything is cached.
                    throw new ArgumentOutOfRangeException(nameof(comparison));
            }

            // The result is cached even when null, so a miss is remembered until the next reset.
            _matches.Add(dm, result);

            return result;
        }

        /// <summary>
        /// RangeRow returns its stored text when present and otherwise drops to the
        /// display-position string below. StdId returns the standard plot id as invariant-culture
        /// text, and any other name returns an empty string.
        /// </summary>
        private string GetReservedIdentifier(string identifierName, PlotKey plotKey)
        {
            switch (identifierName)
            {
                case "RangeRow":
                    IdentifierData data = _mapStorageAccess.CachedStorage.AsMapStorage().GetIdentifierData(new IdentifierDataKey("RangeRow", plotKey));
                    if (data != null && (data.Value.ToString() != string.Empty))
                    {
                        return data.Value.ToString();
                    }

                    // Leaving the switch here, not returning, is what sends an empty or missing
                    // RangeRow to the computed display position.
                    break;

                case "StdId":
                    return _mapStorageAccess.PlotDisplayConverter.CalculateStandardPlotId(new PlotPosition(plotKey.PlotRange, plotKey.PlotRow)).ToString(CultureInfo.InvariantCulture);

                default:
                    return string.Empty;
            }

            // Reached only from the RangeRow case.
            return _mapStorageAccess.PlotDisplayConverter.CalculateDisplayStringPosition(new PlotPosition(plotKey.PlotRange, plotKey.PlotRow));
        }

        /// <summary>
        /// Formats a stored value by its declared type. Int uses the caller's format or none, Float
        /// defaults to "0.###", DateTime defaults to short time then short date, and String is
        /// returned as is. Unknown types throw.
        /// </summary>
        private string GetStringValue(object data, DevicePropertyUnits units, DataType dataType, string formatString)
        {
            switch (dataType)
            {
                case DataType.Int:
                    return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits((string.IsNullOrWhiteSpace(formatString) ? string.Empty : formatString), units, Convert.ToInt32(data));

                case DataType.Float:
                    // 0.### (number with 3 decimal places by default)
                    return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits((string.IsNullOrWhiteSpace(formatString) ? "0.###" : formatString), units, Convert.ToDouble(data));

                case DataType.DateTime:
                    if (string.IsNullOrWhiteSpace(formatString))
                    {
                        DateTime dt = (DateTime)data;
                        // Only the joining pattern uses the invariant culture; ToShortTimeString
                        // and ToShortDateString still follow the current culture.
                        return string.Format(CultureInfo.InvariantCulture, "{0} {1}", dt.ToShortTimeString(), dt.ToShortDateString());
                    }

                    return ((DateTime)data).ToString(formatString);

                case DataType.String:
                    return (string)data;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only detaches the four handlers; the storage access itself is not disposed here.
        /// </summary>
        public void Dispose()
        {
            _mapStorageAccess.IdentifierDeleted -= WhenIdentifierIsDeleted;
            _mapStorageAccess.IdentifierSaved -= WhenIdentifierIsSaved;
            _mapStorageAccess.TraitDeleted -= WhenTraitIsDeleted;
            _mapStorageAccess.TraitSaved -= WhenTraitIsSaved;
        }

        /// <summary>
        /// Cache key for _matches: two keys are equal when their descriptor text is equal by
        /// ordinal, case-sensitive comparison and their comparison mode is equal.
        /// </summary>
        private class DescriptorMatch
        {
            public DescriptorMatch(string descriptor, StringFilterComparison comparison)
            {
                Descriptor = descriptor;
                Comparison = comparison;
            }

            private StringFilterComparison Comparison { get; }

            private string Descriptor { get; }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((DescriptorMatch)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Unchecked lets the multiply wrap on overflow instead of throwing; a null
                    // descriptor hashes as 0.
                    return (((Descriptor != null) ? Descriptor.GetHashCode() : 0) * 397) ^ (int)Comparison;
                }
            }

            private bool Equals(DescriptorMatch other)
            {
                // string.Equals handles two null descriptors as equal, so a null name still hits
                // its cache entry.
                return string.Equals(Descriptor, other.Descriptor) && (Comparison == other.Comparison);
            }
        }
    }
}
