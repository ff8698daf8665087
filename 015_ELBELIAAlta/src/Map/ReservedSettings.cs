namespace ELBELIA.Alta.Map
{
	using ELBELIA.Alta.Storage.Map;
	using System;
	using System.Threading.Tasks;

	/// <summary>
	/// A list of all of the settings that are reserved for use by the system code
	/// </summary>
	public static class ReservedSettings
	{
		#region Constants

		/// <summary>
		/// For use by the quick list of identifiers. If the identifier name starts with this
		///     string then it is an identifier that should be added to the dropdown list
		///     for the identifier columns
		/// </summary>
		public const string ID_PREFIX = "Id__";

		/// <summary>
		/// prefix used as a root for spatial quadrant settings keys
		/// </summary>
		public const string SPATIAL_SCREEN_QUADRANT = "SpatialQuad_";

		/// <summary>
		/// Used to identify the statistic trait settings so that we don't save them with the
		///    trait values but with their delta values instead
		/// </summary>
		public const string StatisticPrefix = "Statistic__"; // Default done

		/// <summary>
		/// Used to identify any traits that represent a trait added to the trait display
		/// from the data recorder dashboard (trait column picker). These% traits are different
		/// from traits returned directly from the database
		/// </summary>
		public const string TRAIT_PREFIX = "Trait__"; // Default done

		/// <summary>
		/// the key to save the map zoom values at, default done
		/// </summary>
		public const string ZOOM_LEVEL = "_ZoomLevel__";

		/// <summary>
		/// the key the custom traits' colour palette is saved at
		/// </summary>
		public const string TraitColorPalette = "TraitColorPalette";

		/// <summary>
		/// the yield traits repetitive key
		/// </summary>
		public const string YieldSpatialRepetitiveId = "Yield__Spatial__RepId";

		/// <summary>
		/// suffix for last rep id key
		/// </summary>
		public const string LastRepIdSettingKeySuffix = "__Spatial__RepId";

		/// <summary>
		/// used to save the minimum value for the last trait processed in the spatial views
		/// </summary>
		public const string SavedMinimumKeySuffix = "__Spatial__Min";

		/// <summary>
		/// the saved key for the maximum value saved for the last trait processed in the spatial views
		/// </summary>
		public const string SavedMaximumKeySuffix = "__Spatial__Max";
		/// <summary>
		/// the saved key for the Random Navigation preference
		/// </summary>
		public const string RandomNavigation = "RandomNavEnabled";

        /// <summary>
        /// is random navigation enabled for this map?
        /// </summary>
        /// <param name="storageAccess">the storage to read</param>
        /// <returns> true if random nav is enabled</returns>
        public static bool IsRandomNavigationEnabled(this IMapStorageAccess storageAccess)
        {
            // The HasSetting check makes a missing setting read as false instead of going to the
            // converter.
            return storageAccess.CachedStorage.AsMapStorage().HasSetting(RandomNavigation) &&
                storageAccess.CachedStorage.AsMapStorage().GetSetting<bool>(RandomNavigation, Convert.ToBoolean);
        }

        /// <summary>
        /// is random navigation enabled for this map?
        /// </summary>
        /// <param name="storageAccess">the storage to save to</param>
        /// <param name="isEnabled">if true then random nav is enabled</param>
        public static Task SetRandomNavigation(this IMapStorageAccess storageAccess, bool isEnabled)
        {
            // The flag is stored as bool.ToString text, which Convert.ToBoolean reads back in
            // IsRandomNavigationEnabled.
            return storageAccess.CachedStorage.SaveSetting(RandomNavigation, isEnabled.ToString());
        }

		/// <summary>
		/// GetSubSampleCycleId
		/// </summary>
		/// <param name="cycle">Cycle</param>
		/// <param name="subSample">SubSample</param>
		/// <returns>SubSampleCycleId</returns>
		public static int GetSubSampleCycleId( int cycle, int subSample )
		{
			// Packs the cycle and the subsample into one id. Example: cycle 3, subsample 7 gives
			// 3007. A subsample of 1000 or more overlaps the next cycle, and a subsample of 0 or
			// less returns the cycle alone.
			return subSample > 0 ? ( cycle * 1000 ) + subSample : cycle;
		}

		#endregion Constants

		#region Fields

		/// <summary>
		/// the standard moisture level identifier
		/// </summary>
		public static readonly string StandardMoisture = "StandardMoisture";

		/// <summary>
		/// the standard yield value
		/// </summary>
		public static readonly string StandardYield = "StandardYield"; // Default done

		/// <summary>
		/// The order used to collect observations in grid maps
		/// </summary>
		public static readonly string CollectionOrder = "CollectionOrder"; // Default done

		/// <summary>
		/// Two identifiers (second and third) are user configurable, So the user may or may not
		/// choose to have them displayed in the display (that's the visible id below).
		/// </summary>
		public static readonly string ID2Visible = "ID2Visible";// Default done

		/// <summary>
		/// Two identifiers (second and third) are user configurable, So the user may or may not
		/// choose to have them displayed in the display (that's the visible id below).
		/// </summary>
		public static readonly string ID3Visible = "ID3Visible";// Default done

		/// <summary>
		/// Key for setting ID1 for a map
		/// </summary>
		public static readonly string ID1 = "ID1"; // Default done

		/// <summary>
		/// setting ID2 for a map
		/// </summary>
		public static readonly string ID2 = "ID2"; // Default done

		/// <summary>
		/// Key for setting ID3 for a map
		/// </summary>
		public static readonly string ID3 = "ID3"; // Default done

		/// <summary>
		/// A setting for saving/retrieving the trait color at.
		/// </summary>
		public static readonly string TraitColorPrefix = "TraitColor-"; // Default done

		/// <summary>
		/// Setting for settings if traits are visible for a map
		/// </summary>
		public static readonly string TraitsVisible = "TraitsVisible"; // Default done

		/// <summary>
		/// used to track what the plot text to the display is
		/// </summary>
		public static readonly string CurrentTraitsPlotText = "CurrentTraitsPlotText"; // Default done

		/// <summary>
		/// key for trait color pallet selection key
		/// </summary>
		public static readonly string TraitColorPallet = "ColorPallet";

		/// <summary>
		/// the key for the identifier filter key
		/// </summary>
		public static readonly string IdentifierFilterId = "FilteredIdentifier"; // Default done

		/// <summary>
		/// key for identifier filter value
		/// </summary>
		public static readonly string IdentifierFilterValue = "IdentifierFilterValue"; // Default done

		/// <summary>
		/// the way see which identifier filter type is set (greater than/less than/equals)
		/// </summary>
		public static readonly string IdentifierFilterType = "IdentifierFilterType"; // Default done

		/// <summary>
		/// the last weight rep id
		/// </summary>
		public static readonly string WeightSpatialSelectedRepId = "Weight__Spatial__RepId";

		/// <summary>
		/// The last moisture rep Id (ThirdPartyMoisture value)
		/// </summary>
		public static readonly string MoistureSpatialSelectedRepId = "Moisture__Spatial__RepId";

		/// <summary>
		/// the last sub sample weight rep id
		/// </summary>
		public static readonly string SubSampleWeightSpatialSelectedRepId = "SubSampleWeight__Spatial__RepId";

		/// <summary>
		/// The last selected hopper weight
		/// </summary>
		public static readonly string HopperWeightSpatialSelectedRepId = "HopperWeight__Spatial__RepId";

		#endregion Fields
	}
}
