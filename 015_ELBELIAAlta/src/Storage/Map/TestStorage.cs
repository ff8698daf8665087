/*
 * Keeps a field map's traits, identifiers, plots, submaps, templates, settings and per-plot trait,
 * identifier and quick-note data in in-memory lists and dictionaries behind the map, identifier,
 * trait, collection and setting storage interfaces. The constructor seeds fixed traits, submaps,
 * identifiers and eight plots, and every later save, read and delete works on those same
 * collections. Many queries return fixed values or empty collections, and several yes/no and
 * quick-note queries get their answers from event handlers through a shared EventResult. Two
 * separate counters drive sequence numbering, and templates always go in and out as deep copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices;

namespace ELBELIA.Alta.Storage.Map
{
    public class TestStorage : IMapStorage, IIdentifierStorage, ITraitStorage, ICollectionStorage, IDisposable, IMapSettingStore
	{
		#region IMapStorage Implementation

		/// <summary>
		/// Read and filled lazily by GetMapInfo and replaced by UpdateMapInfo; a value set here
		/// directly is what GetMapInfo returns.
		/// </summary>
		public MapInfo TheMapInfo { get; set; }
        /// <summary>
        /// Holds whatever SaveNavigationData last stored and is returned by the parameterless
        /// GetNavigationData; it stays null until a save happens.
        /// </summary>
        private NavigationData _navigationData;
        /// <summary>
        /// Second counter, apart from _sequenceNumber: only SetSequenceNumber advances it, and
        /// GetLastSequenceNumber reports it for every navigation order.
        /// </summary>
        public int LastSequenceNumber;

		/// <summary>
		/// Kept as a list rather than a keyed map, so duplicate names are allowed and lookups by
		/// name return the first match; GetAllIdentifiers re-sorts it in place.
		/// </summary>
		private readonly List<Identifier> _identifierCache = new List<Identifier>();
		/// <summary>
		/// Holds only values saved through SaveIdentifierData; GetIdentifierData builds values on
		/// the fly for keys not found here.
		/// </summary>
		private readonly Dictionary<IdentifierDataKey, IdentifierData> _identifierDataCache = new Dictionary<IdentifierDataKey, IdentifierData>();
		/// <summary>
		/// Plot list matched by Key in GetPlot, SavePlot and SetSequenceNumber, but by range and
		/// row position in DeletePlot.
		/// </summary>
		private readonly List<Plot> _plots = new List<Plot>();
		/// <summary>
		/// Quick notes stored per plot; a plot missing here falls back to the GetQuickNoteCalled
		/// and HasQuickNoteCalled handlers.
		/// </summary>
		private readonly Dictionary<PlotKey, string> _quickNoteCache = new Dictionary<PlotKey, string>();
		/// <summary>
		/// Keyed by the string given at Add time, which in the constructor differs in case from
		/// each SubMapInfo.Name ("SubMap 1" against "Submap 1"); GetSubMapInfo matches either one,
		/// DeleteSubMapInfo only the key.
		/// </summary>
		private readonly Dictionary<string, SubMapInfo> _subMapCache = new Dictionary<string, SubMapInfo>();
		/// <summary>
		/// Stores deep copies keyed by template name; the Harvest and NoteTaking entries are built
		/// on first request in GetTemplate.
		/// </summary>
		private readonly Dictionary<string, Template> _templateCache = new Dictionary<string, Template>();
		private readonly Collection<Trait> _traitCache = new Collection<Trait>();
		/// <summary>
		/// Trait values keyed by TraitDataKey, so a value saved with a repetitive id and one saved
		/// without it sit under different keys.
		/// </summary>
		private readonly Dictionary<TraitDataKey, TraitData> _traitDataCache = new Dictionary<TraitDataKey, TraitData>();
	    /// <summary>
	    /// Public so a test can seed or inspect settings directly; SaveSetting, GetSetting,
	    /// HasSetting and DeleteSetting all go through this dictionary.
	    /// </summary>
	    public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        /// <summary>
        /// Starts at 1, so the first GetNextSequenceNumber or GetSequenceNumber call returns 1 and
        /// leaves 2 for the next one.
        /// </summary>
        private int _sequenceNumber = 1;
        private ArrayList _stringDataIdentifiers = new ArrayList();

        /// <summary>
        /// Seeds the caches so reads return data right after construction: traits, eight RangeRow
        /// submaps, twelve identifiers with shuffled sort orders, and plots at range 1, rows 1 to
        /// 8.
        /// </summary>
        public TestStorage()
        {
            // The Weight, Moisture and TestWeight traits use the same names that
            // GetAllGrainGageData and the weight, moisture and test-weight helpers put into their
            // TraitDataKeys.
            var trait = new Trait("Weight", DataType.Float)
            {
                Length = 5,
                Description = "Weight for sample."
            };

            _traitCache.Add(trait);

            trait = new Trait("Moisture", DataType.Float)
            {
                Length = 5,
                Description = "Moisture curve for sample."
            };

            _traitCache.Add(trait);

            trait = new Trait("TestWeight", DataType.Float)
            {
                Length = 5,
                Description = "Test weight for sample."
            };

            _traitCache.Add(trait);

            trait = new Trait("Trait A", DataType.String)
            {
                Length = 3,
                Description = "This is a Trait"
            };

            _traitCache.Add(trait);
            // A second "Trait A" with a different length is added on purpose of the list allowing
            // duplicates; GetTrait("Trait A") returns the first one, with Length 3, and
            // DeleteTrait("Trait A") removes both.
            trait = new Trait("Trait A", DataType.String)
            {
                Length = 5
            };
            _traitCache.Add(trait);

            trait = new Trait("Trait B", DataType.Float);
            _traitCache.Add(trait);

            trait = new Trait("Trait C", DataType.String)
            {
                Length = 2
            };
            _traitCache.Add(trait);

            trait = new Trait("Trait D", DataType.String)
            {
                Length = 3
            };
            _traitCache.Add(trait);

            trait = new Trait("Trait E", DataType.Float);
            _traitCache.Add(trait);

            trait = new Trait("Trait F", DataType.String)
            {
                Length = 3
            };
            _traitCache.Add(trait);

            trait = new Trait("Trait G", DataType.String)
            {
                Length = 4
            };
            _traitCache.Add(trait);

            trait = new Trait("Trait H", DataType.Float);
            _traitCache.Add(trait);

            trait = new Trait("Trait I", DataType.String)
            {
                Length = 7
            };
            _traitCache.Add(trait);

            trait = new Trait("Trait J", DataType.String)
            {
                Length = 3
            };
            _traitCache.Add(trait);

            trait = new Trait("Trait K", DataType.Float);
            _traitCache.Add(trait);

            trait = new Trait("Trait L", DataType.Float);
            _traitCache.Add(trait);

            trait = new Trait("Trait M", DataType.Float);
            _traitCache.Add(trait);

            trait = new Trait("Trait N", DataType.Float);
            _traitCache.Add(trait);

            trait = new Trait("Trait O", DataType.Float);
            _traitCache.Add(trait);

            trait = new Trait("Trait P", DataType.Float);
            _traitCache.Add(trait);


            // Each submap is added under a key spelled "SubMap n" while its Name is "Submap n", so
            // a lookup by either spelling succeeds in GetSubMapInfo but DeleteSubMapInfo needs the
            // "SubMap n" form.
            var subMap = new SubMapInfo("Submap 1", SubMapType.RangeRow, new PlotPosition(1, 1), new PlotPosition(2, 2));
            _subMapCache.Add("SubMap 1", subMap);

            subMap = new SubMapInfo("Submap 2", SubMapType.RangeRow, new PlotPosition(3, 3), new PlotPosition(4, 4));
            _subMapCache.Add("SubMap 2", subMap);

            subMap = new SubMapInfo("Submap 3", SubMapType.RangeRow, new PlotPosition(2, 2), new PlotPosition(3, 3));
            _subMapCache.Add("SubMap 3", subMap);

            subMap = new SubMapInfo("Submap 4", SubMapType.RangeRow, new PlotPosition(5, 5), new PlotPosition(6, 6));
            _subMapCache.Add("SubMap 4", subMap);

            subMap = new SubMapInfo("Submap 5", SubMapType.RangeRow, new PlotPosition(7, 7), new PlotPosition(8, 8));
            _subMapCache.Add("SubMap 5", subMap);

            subMap = new SubMapInfo("Submap 6", SubMapType.RangeRow, new PlotPosition(1, 5), new PlotPosition(2, 5));
            _subMapCache.Add("SubMap 6", subMap);

            subMap = new SubMapInfo("Submap 7", SubMapType.RangeRow, new PlotPosition(1, 1), new PlotPosition(2, 2));
            _subMapCache.Add("SubMap 7", subMap);

            subMap = new SubMapInfo("Submap 8", SubMapType.RangeRow, new PlotPosition(1, 1), new PlotPosition(2, 2));
            _subMapCache.Add("SubMap 8", subMap);

            // Identifiers
            var identifier = new Identifier("RangeRow", DataType.String) { DisplayName = "Range,Row", SortOrder = 1 };
            // SortOrder values are not in insertion order; GetAllIdentifiers sorts them into
            // RangeRow, B, E, D, C, F, G, J, I, H, K, L.
            _identifierCache.Add(identifier);

            identifier = new Identifier("Identifier B", DataType.String) { DisplayName = "Row", SortOrder = 2 };
            _identifierCache.Add(identifier);

            identifier = new Identifier("Identifier C", DataType.Int) { DisplayName = "Identifier C", SortOrder = 5 };
            _identifierCache.Add(identifier);

            identifier = new Identifier("Identifier D", DataType.DateTime) { DisplayName = "Identifier D", SortOrder = 4 };
            _identifierCache.Add(identifier);

            identifier = new Identifier("Identifier E", DataType.String) { DisplayName = "Identifier E", SortOrder = 3 };
            _identifierCache.Add(identifier);

            identifier = new Identifier("Identifier F", DataType.String) { DisplayName = "Identifier F", SortOrder = 6 };
            _identifierCache.Add(identifier);

            identifier = new Identifier("Identifier G", DataType.String) { DisplayName = "Identifier G", SortOrder = 7 }; 
            _identifierCache.Add(identifier);

            identifier = new Identifier("Identifier H", DataType.String) { DisplayName = "Identifier H", SortOrder = 10 }; 
            _identifierCache.Add(identifier);

            identifier = new Identifier("Identifier I", DataType.String) { DisplayName = "Identifier I", SortOrder = 9 }; 
            _identifierCache.Add(identifier);

            identifier = new Identifier("Identifier J", DataType.String) { DisplayName = "Identifier J", SortOrder = 8 }; 
            _identifierCache.Add(identifier);

            identifier = new Identifier("Identifier K", DataType.String) { DisplayName = "Identifier K", SortOrder = 11 };
            _identifierCache.Add(identifier);

            identifier = new Identifier("Identifier L", DataType.String) { DisplayName = "Identifier L", SortOrder = 12 }; 
            _identifierCache.Add(identifier);

            // Adds plots at range 1 rows 1 through 8; all start with the same
            // HarvestSequenceNumber until SetSequenceNumber assigns them one.
            for (var row = 1; row < 9; row++)
                _plots.Add(new Plot(new PlotPosition(1, row)));
		}

        public void ClearCollectionInfo()
        {
        }

        /// <summary>
        /// Clears traits, identifiers, their data and quick notes, including the constructor seeds,
        /// but leaves plots, submaps, templates, settings and both sequence counters untouched.
        /// </summary>
        public void ClearCache()
        {
            _traitDataCache.Clear();
            _traitCache.Clear();
            _identifierCache.Clear();
            _identifierDataCache.Clear();
            _quickNoteCache.Clear();
        }

        public void BeginTransaction() {}

        public void Close() {}

        public void CommitTransaction() {}

        public void Compact() {}

        /// <summary>
        /// Removes every identifier with that exact, case-sensitive name, since the list can hold
        /// duplicates; the ToList copy lets the loop remove from the list it filters.
        /// </summary>
        public void DeleteIdentifier(string identifierName)
		{
			foreach (var identifier in _identifierCache.Where(i => i.Name == identifierName).ToList())
				_identifierCache.Remove(identifier);
		}

		/// <summary>
		/// Removes only the saved value; a later GetIdentifierData for the same key still returns a
		/// synthesized value if the identifier exists.
		/// </summary>
		public void DeleteIdentifierData(IdentifierDataKey identifierDataKey)
		{
			if (_identifierDataCache.ContainsKey(identifierDataKey)) _identifierDataCache.Remove(identifierDataKey);
		}

        public void DeleteIdentifierValue(IdentifierDataKey identifierDataKey)
		{
			foreach (var identifier in _identifierCache.ToList())
				if (identifier.Name == identifierDataKey.IdentifierName) _identifierCache.Remove(identifier);
		}

        public void DeleteLicense() { }
       
        public void DeleteNavigationData(string navigationName) {}


        /// <summary>
        /// Matches by position range and row instead of by Key, and removes every plot at that
        /// position; the ToList snapshot keeps removal from breaking the enumeration.
        /// </summary>
        public void DeletePlot(PlotKey plotKey)
	    {
			foreach (var plot in _plots.ToList().Where(p => p.Position.Range == plotKey.PlotRange &&  p.Position.Row == plotKey.PlotRow))
			{
				_plots.Remove(plot);
			}
        }

		public void DeleteQuickNote(PlotKey plotKey)
		{
			if (_quickNoteCache.ContainsKey(plotKey)) _quickNoteCache.Remove(plotKey);
		}

		public void DeleteSetting(string name)
		{
			if(Settings.ContainsKey(name))
				Settings.Remove(name);
		}

		/// <summary>
		/// Looks up by dictionary key only, so DeleteSubMapInfo("Submap 1") throws for the seeded
		/// data while DeleteSubMapInfo("SubMap 1") succeeds.
		/// </summary>
		public void DeleteSubMapInfo(string name)
		{
			if (_subMapCache.ContainsKey(name))
			{
				_subMapCache.Remove(name);
			}
			else
			{
				throw new Exception(Resource.Submap_not_found);
			}
		}

		public void DeleteTemplate(string templateName) {}

		/// <summary>
		/// Deletes every trait whose name matches, so both seeded "Trait A" entries go in one call;
		/// trait data already saved under that name is left in place.
		/// </summary>
		public void DeleteTrait(string traitName)
		{
			foreach (Trait trait in _traitCache.Where(t => t.Name == traitName).ToList()) _traitCache.Remove(trait);
		}

		/// <summary>
		/// The TraitDataDeleted event is raised after the removal attempt whether or not the key
		/// was present.
		/// </summary>
		public void DeleteTraitData(TraitDataKey traitDataKey)
		{
			if (_traitDataCache.ContainsKey(traitDataKey)) _traitDataCache.Remove(traitDataKey);
            NotifyTraitDataDeleted(traitDataKey);
		}

		/// <summary>
		/// Reads the three values saved without a repetitive id; any of the three missing from the
		/// cache stays null in the returned GrainGageData.
		/// </summary>
		public GrainGageData GetAllGrainGageData(PlotKey plotKey)
		{
		    var weightKey = new TraitDataKey("Weight", plotKey);
		    var moistureKey = new TraitDataKey("Moisture", plotKey);
		    var TestWeightKey = new TraitDataKey("TestWeight", plotKey);

		    double? weight = null;
		    double? moisture = null;
		    double? TestWeight = null;

            if (_traitDataCache.ContainsKey(weightKey))
                weight = (double)_traitDataCache[weightKey].DecimalValue;

            if (_traitDataCache.ContainsKey(moistureKey))
                moisture = (double)_traitDataCache[moistureKey].DecimalValue;

            if (_traitDataCache.ContainsKey(TestWeightKey))
                TestWeight = (double)_traitDataCache[TestWeightKey].DecimalValue;

		    return new GrainGageData(weight, moisture, TestWeight);
		}

		/// <summary>
		/// Sorts the shared cache in place by SortOrder, so the stored order changes for later
		/// callers too, then copies the items into a new collection the caller can change without
		/// touching the cache.
		/// </summary>
		public IList<Identifier> GetAllIdentifiers()
		{
			var identifiers = new Collection<Identifier>();

			_identifierCache.Sort((a, b) => a.SortOrder.CompareTo(b.SortOrder));

            foreach (var item in _identifierCache) identifiers.Add(item);

            return identifiers;
		}

	    /// <summary>
	    /// Returns a new collection in dictionary enumeration order; adding or removing items there
	    /// does not change the cache, though the SubMapInfo objects themselves are shared.
	    /// </summary>
	    public IList<SubMapInfo> GetAllSubMapInfo()
		{
			var collection = new Collection<SubMapInfo>();
			foreach (SubMapInfo item in _subMapCache.Values) collection.Add(item);
			return collection;
		}

	    public int? GetCycleCount(PlotKey plotKey)
        {
	        return 1;
	    }

	    public int? GetFlushCount(PlotKey plotKey)
        {
            return 0;
	    }

        public Collection<TraitData> GetAllTraitData()
		{
            return new Collection<TraitData>();
		}

		/// <summary>
		/// Returns the live cache, so a caller adding to or removing from the returned list changes
		/// the stored traits directly.
		/// </summary>
		public IList<Trait> GetAllTraits()
		{
			return _traitCache;
		}

        /// <summary>
        /// Always resolves to the NoteTaking template, returned as a deep copy through GetTemplate.
        /// </summary>
        public Template GetCurrentTemplate()
		{
			return GetTemplate(ReservedTemplates.NoteTaking);
		}

		/// <summary>
		/// Case-sensitive exact match; returns the first identifier of that name, or null when none
		/// exists.
		/// </summary>
		public Identifier GetIdentifier(string identifierName)
		{
			return _identifierCache.FirstOrDefault(i => i.Name == identifierName);
		}

		/// <summary>
		/// A saved value wins; otherwise a value is built from the plot key by the identifier's
		/// data type, so every plot gets an answer without any saving.
		/// </summary>
		public IdentifierData GetIdentifierData(IdentifierDataKey identifierDataKey)
		{
			if (_identifierDataCache.ContainsKey(identifierDataKey)) return _identifierDataCache[identifierDataKey];

			Identifier identifier = GetIdentifier(identifierDataKey.IdentifierName);

			if (identifier != null)
			{
				switch (identifier.DataType)
				{
					case DataType.Int:
						// Integer identifiers yield range times row; for example range 3, row 4
						// gives 12.
						return new IdentifierData(identifierDataKey, identifierDataKey.PlotKey.PlotRange * identifierDataKey.PlotKey.PlotRow, DataType.Int);
					case DataType.Float:
						// Float identifiers depend only on the range; range 3 gives 3 × 0.1, about
						// 0.3.
						return new IdentifierData(identifierDataKey, identifierDataKey.PlotKey.PlotRange * 0.1, DataType.Float);
					case DataType.DateTime:
						// Uses the current clock, so two calls for the same key can return
						// different times; range 2 gives now plus two hours.
						return new IdentifierData(identifierDataKey, DateTime.Now.AddHours(identifierDataKey.PlotKey.PlotRange), DataType.DateTime);
					case DataType.String:
						// String identifiers yield the last character of the identifier name with
						// range and row; "Identifier C" at range 2, row 5 gives "C: 2, 5".
						return new IdentifierData(identifierDataKey, String.Format("{0}: {1}, {2}", identifierDataKey.IdentifierName.ToCharArray()[identifierDataKey.IdentifierName.Length - 1], identifierDataKey.PlotKey.PlotRange, identifierDataKey.PlotKey.PlotRow), DataType.String);
					default:
						return new IdentifierData(identifierDataKey, identifierDataKey.ToString(), DataType.String);
				}

			}
			// An identifier name not in the cache still gets a string value here rather than null.
			return new IdentifierData(identifierDataKey, "TODO", DataType.String);
		}

		public IList<IdentifierData> GetIdentifierDataForPlot(PlotKey plotKey)
		{
			return new Collection<IdentifierData>();
		}

	    /// <summary>
	    /// Ignores the navigation order; reports the counter that only SetSequenceNumber advances.
	    /// </summary>
	    public int GetLastSequenceNumber(NavigationOrder navigationOrder)
	    {
            return LastSequenceNumber;
	    }

	    public AltaLicense GetLicense()
	    {
	        return new AltaLicense();
	    }

		/// <summary>
		/// Builds a 10 by 10 map starting at range 1, row 1 on first call and stores it, so later
		/// calls return that same object until UpdateMapInfo replaces it.
		/// </summary>
		public MapInfo GetMapInfo()
		{
			return TheMapInfo ?? (TheMapInfo = new MapInfo("Bogus", new MapSize(10, 10), new PlotPosition(1, 1)));
		}

		/// <summary>
		/// Looks the value up under the repetitive id given; passing null reads the entry saved
		/// without one, which SaveMoistureData(value, plotKey) writes.
		/// </summary>
		public double? GetMoistureData(PlotKey plotKey, DateTime? repetitiveId)
		{
            var traitData = GetTraitData(new TraitDataKey("Moisture", repetitiveId, plotKey));
            return traitData == null || traitData.DecimalValue == null ? (double?)null : (double)traitData.DecimalValue;
		}

		public double? GetMoistureData(PlotKey plotKey)
		{
			return GetMoistureData(plotKey, null);
		}

	    /// <summary>
	    /// The name is the only input used; every call returns a new harvest setup with the same
	    /// fixed pattern, directions and start position, independent of SaveNavigationData.
	    /// </summary>
	    public NavigationData GetNavigationData(string name)
		{
			return new HarvestSetupNavigationData(name, NavigationOrder.Harvest, 2, new PlotPosition(1, 1), NavigationPattern.Serpentine, NavigationDirection.Up, NavigationDirection.Right, false);
		}

		public int? GetObserverForPlot(PlotKey plotKey)
		{
			return null;
		}
        /// <summary>
        /// Returns only what SaveNavigationData stored; the named overload never consults this
        /// field.
        /// </summary>
        public NavigationData GetNavigationData()
        {
            return _navigationData;
        }

        /// <summary>
        /// Post-increments the counter shared with GetSequenceNumber, so the two methods hand out
        /// one continuous series and the order is ignored.
        /// </summary>
        public int GetNextSequenceNumber(NavigationOrder navigationOrder)
        {
            return _sequenceNumber++;
        }

        /// <summary>
        /// Matches by Key; an unknown key still yields a new, unsaved Plot at that range and row
        /// rather than null.
        /// </summary>
        public Plot GetPlot(PlotKey plotKey)
		{
			var plot = _plots.Where(item => item.Key == plotKey).FirstOrDefault();
			if (plot != null)
				return plot;
			return new Plot(new PlotPosition(plotKey.PlotRange, plotKey.PlotRow), new PlotPosition(plotKey.PlotRange, plotKey.PlotRow));
		}

	    public Plot GetPlot(int sequenceNumber, NavigationOrder navigationOrder)
	    {
	        return null;
	    }

        public PlotKey GetPlotKey(int sequenceNumber, NavigationOrder navigationOrder)
        {
            return null;
        }

        /// <summary>
        /// Orders the stored plots by HarvestSequenceNumber; LINQ OrderBy is stable, so plots with
        /// equal numbers keep their list order.
        /// </summary>
        public IList<PlotKey> GetPlotsInSequenceOrder(NavigationOrder navigationOrder)
        {
            return new Collection<PlotKey>(_plots.OrderBy(p => p.HarvestSequenceNumber).Select(p => p.Key).ToList());
        }

		public event EventHandler<PlotKeyEventArgs> GetQuickNoteCalled;
        /// <summary>
        /// A stored note is returned directly; otherwise the GetQuickNoteCalled handler may fill
        /// result.StringResult, and with no handler the result is null.
        /// </summary>
        public string GetQuickNote(PlotKey plotKey)
		{
			if (_quickNoteCache.ContainsKey(plotKey)) return _quickNoteCache[plotKey];

			var result = new EventResult();
			if (GetQuickNoteCalled != null) GetQuickNoteCalled(this, new PlotKeyEventArgs(plotKey, result));
			return result.StringResult;
		}

	    public int GetSequenceNumber(NavigationOrder navigationOrder)
        {
            return _sequenceNumber++;
	    }

	    public bool HasSetting(string name)
		{
			return Settings.ContainsKey(name);
		}

		/// <summary>
		/// Matches a dictionary key or a SubMapInfo.Name, returning the first hit in enumeration
		/// order; when neither matches, the key check after the loop returns null.
		/// </summary>
		public SubMapInfo GetSubMapInfo(string subMapName)
		{
			foreach (var subMapInfo in _subMapCache)
			{
                if (subMapInfo.Key == subMapName || subMapInfo.Value.Name == subMapName)
                {
                    return subMapInfo.Value;
                }
			}

            if(!_subMapCache.ContainsKey(subMapName))
                  return null;

            return _subMapCache[subMapName];
		}

		/// <summary>
		/// Reserved names are compared case-insensitively and built once; the final lookup uses
		/// templateName as passed, and a name never saved throws KeyNotFoundException from the
		/// dictionary.
		/// </summary>
		public Template GetTemplate(string templateName)
		{
			if (string.Compare(ReservedTemplates.Harvest, templateName, StringComparison.OrdinalIgnoreCase) == 0)
			{
				if (!_templateCache.ContainsKey(ReservedTemplates.Harvest))
				{
					var template = new Template(ReservedTemplates.Harvest);

					// The Harvest template uses Test and Weight traits as data sources, each with
					// an empty list of related traits.
					template.DataSources.Add(new Trait("Test", DataType.String), new List<Trait>());
					template.DataSources.Add(new Trait("Weight", DataType.Float), new List<Trait>());

					_templateCache.Add(ReservedTemplates.Harvest, template);
				}
			}
			else if (string.Compare(ReservedTemplates.NoteTaking, templateName, StringComparison.OrdinalIgnoreCase) == 0 && !_templateCache.ContainsKey(ReservedTemplates.NoteTaking))
			{
				var template = new Template(ReservedTemplates.NoteTaking);

				template.CustomTraits.Add(new Trait("StringTrait", DataType.String) { Length = 1 });
				template.CustomTraits.Add(new Trait("IntegerTrait", DataType.Int) { Length = 1, DefaultValue = 2 });

				_templateCache.Add(ReservedTemplates.NoteTaking, template);
			}
			// Returns a deep copy so edits to the returned template never reach the cached one;
			// only SaveTemplate changes the stored version.
			return GetDeepClone(_templateCache[templateName]);
		}

		public event EventHandler<PlotKeyEventArgs> HasQuickNoteCalled;
		/// <summary>
		/// True at once when a note is stored; otherwise a HasQuickNoteCalled handler decides, and
		/// with no handler the default false is returned.
		/// </summary>
		public bool HasQuickNote(PlotKey plotKey)
		{
			if (_quickNoteCache.ContainsKey(plotKey)) return true;

			var result = new EventResult();
			if (HasQuickNoteCalled != null) HasQuickNoteCalled(this, new PlotKeyEventArgs(plotKey, result));
			return result.BooleanResult;
		}

        public void IncrementCycleCount(Plot plot, bool flush) {}

        public void Open() {}

		/// <summary>
		/// Same lookup as GetMoistureData but under the TestWeight trait name.
		/// </summary>
		public double? GetTestWeightData(PlotKey plotKey, DateTime? repetitiveId)
		{
            var traitData = GetTraitData(new TraitDataKey("TestWeight", repetitiveId, plotKey));
            return traitData == null || traitData.DecimalValue == null ? (double?)null : (double)traitData.DecimalValue;
		}

		public double? GetTestWeightData(PlotKey plotKey)
		{
			return GetTestWeightData(plotKey, null);
		}

		/// <summary>
		/// Case-sensitive; with duplicate names the first added trait is returned.
		/// </summary>
		public Trait GetTrait(string traitName)
		{
			return _traitCache.FirstOrDefault(t => t.Name == traitName);
		}

		public TraitData GetTraitData(TraitDataKey traitDataKey)
		{
			if (_traitDataCache.ContainsKey(traitDataKey)) return _traitDataCache[traitDataKey];
			return null;
		}

        /// <summary>
        /// The cycle number is ignored, so every cycle reads the same stored value.
        /// </summary>
        public TraitData GetTraitData(TraitDataKey traitDataKey, int cycleNumber)
        {
            return GetTraitData(traitDataKey);
        }

        public IList<TraitData> GetTraitDataForPlot(PlotKey plotKey)
		{
			return new Collection<TraitData>();
		}

		/// <summary>
		/// Returns a fixed string for any key, regardless of saved trait data.
		/// </summary>
		public object GetTraitDataForPlot(TraitDataKey traitDataKey)
		{
			return "I'm Trait data";
		}

		public Collection<TraitData> GetTraitDataForPlotInSequence(PlotKey plotKey)
		{
			return new Collection<TraitData>();
		}

		public Collection<TraitData> GetTraitDataInSequence()
		{
			return new Collection<TraitData>();
		}

		public IList<TraitData> GetUnExportedTraitData()
		{
			return new Collection<TraitData>();
		}

		public IList<TraitData> GetUnExportedTraitDataForPlot(PlotKey plotKey)
		{
			return new Collection<TraitData>();
		}

		/// <summary>
		/// Same lookup as GetMoistureData but under the Weight trait name.
		/// </summary>
		public double? GetWeightData(PlotKey plotKey, DateTime? repetitiveId)
		{
            var traitData = GetTraitData(new TraitDataKey("Weight", repetitiveId, plotKey));
            return traitData == null || traitData.DecimalValue == null ? (double?)null : (double)traitData.DecimalValue;
		}

		public double? GetWeightData(PlotKey plotKey)
		{
			return GetWeightData(plotKey, null);
		}

		public event EventHandler<PlotKeyEventArgs> HasAllGrainGageDataCalled;

		/// <summary>
		/// Both overloads raise the same event and ignore the repetitive id; without a handler the
		/// answer is false.
		/// </summary>
		public bool HasAllGrainGageData(PlotKey plotKey)
		{
			var result = new EventResult();
			if (HasAllGrainGageDataCalled != null) HasAllGrainGageDataCalled(this, new PlotKeyEventArgs(plotKey, result));
			return result.BooleanResult;
		}

        public bool HasAllGrainGageData(PlotKey plotKey, DateTime? repetitiveId)
		{
			var result = new EventResult();
			if (HasAllGrainGageDataCalled != null) HasAllGrainGageDataCalled(this, new PlotKeyEventArgs(plotKey, result));
			return result.BooleanResult;
		}

		public event EventHandler<PlotKeyEventArgs> HasAnyDataCalled;
		/// <summary>
		/// The answer comes only from a HasAnyDataCalled handler; saved data in the caches is not
		/// consulted.
		/// </summary>
		public bool HasAnyData(PlotKey plotKey)
		{
			var result = new EventResult();
			if (HasAnyDataCalled != null) HasAnyDataCalled(this, new PlotKeyEventArgs(plotKey, result));
			return result.BooleanResult;
		}

        public bool HasAnyGrainGageData(PlotKey plotKey)
		{
			return HasAnyGrainGageData(plotKey, null);
		}

        /// <summary>
        /// True when any trait data, of any trait and any repetitive id, is stored for the plot;
        /// the repetitiveId argument is not used in the check.
        /// </summary>
        public bool HasAnyGrainGageData(PlotKey plotKey, DateTime? repetitiveId)
		{
	        return _traitDataCache != null && _traitDataCache.Any(trait => trait.Key.PlotKey == plotKey);
		}

        public bool HasCustomTraitData(PlotKey plotKey, DateTime? repetitiveId)
        {
	        return false;
        }

        public event EventHandler<PlotKeyEventArgs> HasCustomTraitDataCalled;
		/// <summary>
		/// The overload without a repetitive id defers to the HasCustomTraitDataCalled handler,
		/// while the one with it always returns false.
		/// </summary>
		public bool HasCustomTraitData(PlotKey plotKey)
		{
			var result = new EventResult();
			if (HasCustomTraitDataCalled != null) HasCustomTraitDataCalled(this, new PlotKeyEventArgs(plotKey, result));
			return result.BooleanResult;
		}

        public bool HasDataForAllTraits(PlotKey plotKey, DateTime? repetitiveId, params string[] traits)
        {
	        return false;
        }

        public bool HasDataForAllTraits(PlotKey plotKey, params string[] traits)
        {
            return false;
        }

        public bool HasDataForAnyTrait(PlotKey plotKey, DateTime? repetitiveId, params string[] traits)
        {
	        return false;
        }

        public bool HasDataForAnyTrait(PlotKey plotKey, params string[] traits)
        {
            return false;
        }

        public bool HasDataForTraitsOtherThan(PlotKey plotKey, DateTime? repetitiveId, params string[] traits)
        {
	        return false;
        }

        public bool HasDataForTraitsOtherThan(PlotKey plotKey, params string[] traits)
        {
            return false;
        }

        public bool HasMoistureData(PlotKey plotKey)
        {
	        return false;
        }
        
        public bool HasMoistureData(PlotKey plotKey, DateTime? repetitiveId)
        {
	        return false;
        }

        public bool HasTestWeightData(PlotKey plotKey)
        {
	        return false;
        }
        
        public bool HasTestWeightData(PlotKey plotKey, DateTime? repetitiveId)
        {
	        return false;
        }

        /// <summary>
        /// Always false, since the repetitive-id overload returns false regardless of stored weight
        /// data.
        /// </summary>
        public bool HasWeightData(PlotKey plotKey)
        {
            return HasWeightData(plotKey, null);
        }

        public bool HasWeightData(PlotKey plotKey, DateTime? repetitiveId)
        {
	        return false;
        }

		public void MarkTraitDataAsExported(TraitDataKey traitDataKey)
		{
			_traitDataCache.ContainsKey(traitDataKey);
		}

        public void MarkTraitDataAsExported(IList<TraitDataKey> traitDataKeys) {}

	    /// <summary>
	    /// After a reset the next GetNextSequenceNumber or GetSequenceNumber call returns 0, not
	    /// the 1 a fresh instance starts with; LastSequenceNumber is not affected.
	    /// </summary>
	    public void ResetSequenceNumber()
        {
	        _sequenceNumber = 0;
        }

	    /// <summary>
	    /// Appends without checking for an existing name, so saving a name twice leaves two entries
	    /// and GetIdentifier returns the earlier one.
	    /// </summary>
	    public void SaveIdentifier(Identifier identifier)
	    {
	        _identifierCache.Add(identifier);
	    }

	    /// <summary>
	    /// Each overload replaces any value already stored for the key, so the last save wins.
	    /// </summary>
	    public void SaveIdentifierData(string value, IdentifierDataKey identifierDataKey)
		{
			var identifierData = new IdentifierData(identifierDataKey, value, DataType.String);

			if (_identifierDataCache.ContainsKey(identifierDataKey))
				_identifierDataCache[identifierDataKey] = identifierData;
			else
				_identifierDataCache.Add(identifierDataKey, identifierData);
		}

		public void SaveIdentifierData(DateTime value, IdentifierDataKey identifierDataKey)
		{
			var identifierData = new IdentifierData(identifierDataKey, value, DataType.String);

			if (_identifierDataCache.ContainsKey(identifierDataKey))
				_identifierDataCache[identifierDataKey] = identifierData;
			else
				_identifierDataCache.Add(identifierDataKey, identifierData);
		}

		public void SaveIdentifierData(double value, IdentifierDataKey identifierDataKey)
		{
			var identifierData = new IdentifierData(identifierDataKey, value, DataType.String);

			if (_identifierDataCache.ContainsKey(identifierDataKey))
				_identifierDataCache[identifierDataKey] = identifierData;
			else
				_identifierDataCache.Add(identifierDataKey, identifierData);
		}

		public void SaveIdentifierData(int value, IdentifierDataKey identifierDataKey)
		{
			var identifierData = new IdentifierData(identifierDataKey, value, DataType.String);

			if (_identifierDataCache.ContainsKey(identifierDataKey))
				_identifierDataCache[identifierDataKey] = identifierData;
			else
				_identifierDataCache.Add(identifierDataKey, identifierData);
		}

		/// <summary>
		/// Applies the same replace-or-add rule per plot under one identifier name; progressHandler
		/// is accepted but never invoked.
		/// </summary>
		public void SaveIdentifierData(string identifierName, Dictionary<PlotKey, string> values, Action progressHandler)
		{
			foreach (var dataPair in values)
			{
				var identifierDataKey = new IdentifierDataKey(identifierName, dataPair.Key);
				var identifierData =
					new IdentifierData(identifierDataKey, dataPair.Value, DataType.String);

				if (_identifierDataCache.ContainsKey(identifierDataKey))
					_identifierDataCache[identifierDataKey] = identifierData;
				else
					_identifierDataCache.Add(identifierDataKey, identifierData);
			}
		}

		/// <summary>
		/// Saves under a key with no repetitive id, the entry GetMoistureData(plotKey) and
		/// GetAllGrainGageData read.
		/// </summary>
		public void SaveMoistureData(double value, PlotKey plotKey)
		{
			SaveTraitData(value, new TraitDataKey("Moisture", plotKey));
		}

        public void SaveMoistureData(double value, PlotKey plotKey, DateTime? repetitiveId)
        {
            SaveTraitData(value, new TraitDataKey("Moisture", repetitiveId, plotKey));
        }

        /// <summary>
        /// Only the parameterless GetNavigationData returns this value.
        /// </summary>
        public void SaveNavigationData(NavigationData navigationData)
        {
            _navigationData = navigationData;
        }

        /// <summary>
        /// Removes any plot with an equal Key before adding, so each key keeps a single entry, and
        /// the saved plot moves to the end of the list.
        /// </summary>
        public void SavePlot(Plot plot)
		{
			foreach (var aPlot in _plots.ToList().Where(p => p.Key == plot.Key))
			{
				_plots.Remove(aPlot);
			}

			_plots.Add(plot);
		}

		/// <summary>
		/// Same replace-by-key rule as SavePlot, applied in input order, so a later plot with a
		/// repeated key wins; progressHandler is never invoked.
		/// </summary>
		public void SavePlots(IEnumerable<Plot> plots, Action progressHandler)
		{
			foreach (var plot in plots)
			{
				foreach (var aPlot in _plots.ToList().Where(p => p.Key == plot.Key))
				{
					_plots.Remove(aPlot);
				}

				_plots.Add(plot);
			}
		}

		public void SaveQuickNote(string note, PlotKey plotKey)
		{
			if (_quickNoteCache.ContainsKey(plotKey))
				_quickNoteCache[plotKey] = note;
			else
				_quickNoteCache.Add(plotKey, note);
		}

		/// <summary>
		/// Keys by Name using Dictionary.Add, which throws ArgumentException when that name is
		/// already a key.
		/// </summary>
		public void SaveSubMapInfo(SubMapInfo subMapInfo)
		{
			_subMapCache.Add(subMapInfo.Name, subMapInfo);
		}

		/// <summary>
		/// Stores a deep copy, so edits the caller makes to its template after saving do not change
		/// the cached one.
		/// </summary>
		public void SaveTemplate(Template template)
		{
			if (_templateCache.ContainsKey(template.Name))
				_templateCache[template.Name] = GetDeepClone(template);
			else
				_templateCache.Add(template.Name, GetDeepClone(template));
		}

		public void SaveTestWeightData(double value, PlotKey plotKey)
		{
			SaveTraitData(value, new TraitDataKey("TestWeight", plotKey));
		}

        public void SaveTestWeightData(double value, PlotKey plotKey, DateTime? repetitiveId)
        {
            SaveTraitData(value, new TraitDataKey("TestWeight", repetitiveId, plotKey));
        }

		/// <summary>
		/// Appends without a duplicate check, like SaveIdentifier.
		/// </summary>
		public void SaveTrait(Trait trait)
		{
			_traitCache.Add(trait);
		}

		/// <summary>
		/// Builds the stored TraitData from the key's plot, trait name and repetitive id, then
		/// replaces any earlier value under the same key.
		/// </summary>
		public void SaveTraitData(string value, TraitDataKey traitDataKey)
		{
			var traitData = TraitData.Create(traitDataKey.PlotKey, traitDataKey.TraitName, traitDataKey.RepetitiveId, value);

			if (_traitDataCache.ContainsKey(traitDataKey))
				_traitDataCache[traitDataKey] = traitData;
			else
				_traitDataCache.Add(traitDataKey, traitData);
		}

		public void SaveTraitData(DateTime value, TraitDataKey traitDataKey)
		{
			var traitData = TraitData.Create(traitDataKey.PlotKey, traitDataKey.TraitName, traitDataKey.RepetitiveId, value);

			if (_traitDataCache.ContainsKey(traitDataKey))
				_traitDataCache[traitDataKey] = traitData;
			else
				_traitDataCache.Add(traitDataKey, traitData);
		}

		public void SaveTraitData(double value, TraitDataKey traitDataKey)
		{
			var traitData = TraitData.Create(traitDataKey.PlotKey, traitDataKey.TraitName, traitDataKey.RepetitiveId, value);

			if (_traitDataCache.ContainsKey(traitDataKey))
				_traitDataCache[traitDataKey] = traitData;
			else
				_traitDataCache.Add(traitDataKey, traitData);
		}

		public void SaveTraitData(int value, TraitDataKey traitDataKey)
		{
			var traitData = TraitData.Create(traitDataKey.PlotKey, traitDataKey.TraitName, traitDataKey.RepetitiveId, value);

			if (_traitDataCache.ContainsKey(traitDataKey))
				_traitDataCache[traitDataKey] = traitData;
			else
				_traitDataCache.Add(traitDataKey, traitData);
		}

		/// <summary>
		/// Saves with no repetitive id, the entry GetWeightData(plotKey) and GetAllGrainGageData
		/// read.
		/// </summary>
		public void SaveWeightData(double value, PlotKey plotKey)
		{
			SaveTraitData(value, new TraitDataKey("Weight", plotKey));
		}

        public void SaveWeightData(double value, PlotKey plotKey, DateTime? repetitiveId)
        {
            SaveTraitData(value, new TraitDataKey("Weight", repetitiveId, plotKey));
        }

        public void SetCurrentCollectionMode(CollectionMode? collectionMode) {}

        public void SetCurrentCollectionMode(CollectionMode collectionMode) {}

        public void SetCurrentMoistureCurveName(string moistureCurveName) {}

        public void SetCurrentNavigation(string navigationName) {}

        public void SetCurrentSubNavigation(string navigationName) {}

        public void SetCurrentTemplateName(string templateName) {}

		public void SetLicense(AltaLicense license){ }

		public void SetObserverForPlot(Plot plot, int observer) {}

	    /// <summary>
	    /// Gives the matching plot LastSequenceNumber + 1 and then advances the counter even when
	    /// no plot matches; starting from 0, the first call gives the plot 1 and leaves the counter
	    /// at 1.
	    /// </summary>
	    public void SetSequenceNumber(Plot plot, NavigationOrder navigationOrder)
	    {
	        var plot2 = _plots.Find(p => p.Key == plot.Key);

	        if (plot2 != null)
	            plot2.HarvestSequenceNumber = LastSequenceNumber + 1;
	        LastSequenceNumber++;
	    }

        public void UpdateMapInfo(MapInfo mapInfo)
        {
            TheMapInfo = mapInfo;
        }

        public void AddOrUpdateExecutedNavigation(ExecutedNavigationData executedNavigationData)
        {
        }

        public int? GetSequenceNumber(PlotKey key, NavigationOrder navigationOrder)
        {
            return 1;
	    }

	    public IList<int> GetSequenceNumbersForSubMap(SubMapInfo submapInfo, NavigationOrder navigationOrder)
	    {
	        return new Collection<int>();
		}

	    /// <summary>
	    /// Creates or overwrites, so the last value saved for a name wins.
	    /// </summary>
	    public void SaveSetting(string name, string value)
	    {
	        if (Settings.ContainsKey(name))
	            Settings[name] = value;
	        else
	            Settings.Add(name, value);
	    }

	    /// <summary>
	    /// A missing name returns default(T) without calling the converter, so converter faults
	    /// surface only for stored values.
	    /// </summary>
	    public T GetSetting<T>(string name, Func<string, T> converter)
	    {
	        if (!Settings.ContainsKey(name))
	            return default(T);

	        return converter(Settings[name]);
	    }

	    #region Events

        /// <summary>
        /// Carries the key of a deleted trait data entry to TraitDataDeleted handlers.
        /// </summary>
        public class TraitDataKeyArgs : EventArgs
        {
            public TraitDataKey Key { get; set; }

            public TraitDataKeyArgs(TraitDataKey key)
            {
                Key = key;
            }
        }

        /// <summary>
        /// One instance is passed to a handler, which writes its answer into the matching property;
        /// the caller then reads that property, so it holds the default when no handler ran.
        /// </summary>
        public class EventResult
        {
			public bool BooleanResult { get; set; }
            public object ObjectResult { get; set; }
            public int IntResult { get; set; }
            public double DoubleResult { get; set; }
            public string StringResult { get; set; }
        }

        /// <summary>
        /// Pairs the plot being asked about with the EventResult the handler writes into.
        /// </summary>
        public class PlotKeyEventArgs : EventArgs
        {
            public PlotKey PlotKey { get; set; }
            public EventResult Result { get; set; }

            public PlotKeyEventArgs(PlotKey plotKey, EventResult result)
            {
                PlotKey = plotKey;
                Result = result;
            }
        }

        public event EventHandler<TraitDataKeyArgs> TraitDataDeleted;
        /// <summary>
        /// Copies the delegate to a local first so a handler removed on another thread between the
        /// check and the call cannot leave a null to invoke.
        /// </summary>
        private void NotifyTraitDataDeleted(TraitDataKey key)
        {
            var handler = TraitDataDeleted;
            if (handler != null) handler(this, new TraitDataKeyArgs(key));
        }
    #endregion

        /// <summary>
        /// Copies the object by serializing to memory and reading it back with BinaryFormatter,
        /// which requires every type in the object graph to be marked serializable or it throws.
        /// </summary>
        private T GetDeepClone<T>(T item)
        {
            using (var ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, item);
                // Rewinds the stream to the start so deserializing reads the bytes just written.
                ms.Position = 0;
                return (T)bf.Deserialize(ms);
            }
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
        }

        #endregion

    }
}
