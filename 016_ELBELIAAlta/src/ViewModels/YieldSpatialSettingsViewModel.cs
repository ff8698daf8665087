/*
 * Builds the yield settings screen from six decimal settings: plot depth, plot width, standard
 * bulk density, standard moisture, and minimum and maximum yield. Each decimal setting is given
 * its current Properties.Settings.Default value, and its save callback writes back to that
 * property. The minimum and maximum yield settings are created per display unit system, and each
 * system keeps its own stored pair. English units switch to forage yield units when the stored
 * Weight trait is repetitive; in that case a selectable repetitive identifier, kept in map
 * storage, is put first in the list when any exist. SelectOk persists the application settings and
 * raises the static YieldSettingsChanged event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Mvvm;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels
{
	/// <summary>
	/// Controls user input for yield settings.
	/// </summary>
	public class YieldSpatialSettingsViewModel : SpatialSettingsViewModel
	{
		/// <summary>
		/// Each key is passed as the second argument of the matching decimal setting in the
		/// constructor.
		/// </summary>
		public const string MAXIMUM_YIELD_SETTING = "MaximumYield";
		public const string MINIMUM_YIELD_SETTING = "MinimumYield";
		public const string PLOT_DEPTH_SETTING = "PlotDepth";
		public const string PLOT_WIDTH_SETTING = "PlotWidth";
		public const string STANDARD_BULK_DENSITY_SETTING = "StandardBulkDensity";
		public const string STANDARD_MOISTURE_SETTING = "StandardMoisture";

		public static readonly string MaximumYieldDisplayName = Properties.Resource.YieldSettingsViewModel_MaximumYieldDisplayName_Maximum_Yield;
		public static readonly string MinimumYieldDisplayName = Properties.Resource.YieldSettingsViewModel_MinimumYieldDisplayName_Minimum_Yield;
		public static readonly string PlotDepthDisplayName = Properties.Resource.DecimalSpatialSetting_PlotDepthDisplayName_Plot_Depth;
		public static readonly string PlotWidthDisplayName = Properties.Resource.YieldSettingsViewModel_PlotWidthDisplayName_Plot_Width;
		public static readonly string StandardMoistureDisplayName = Properties.Resource.YieldSettingsViewModel_StandardMoistureDisplayName_Standard_Moisture;
		public static readonly string StandardYieldDisplayName = Properties.Resource.YieldSettingsViewModel_StandardBulkDensityDisplayName_Standard_BulkDensity;

		private readonly DecimalSpatialSetting _maximumYield;
		private readonly DecimalSpatialSetting _minimumYield;
		private readonly DecimalSpatialSetting _plotDepth;
		private readonly DecimalSpatialSetting _plotWidth;
		private readonly SelectableMapSetting _repetitiveIds;
		/// <summary>
		/// Returned by the Settings override; its order is fixed in the constructor, with the
		/// repetitive identifier setting at index 0 only in the forage case.
		/// </summary>
		private readonly IList<SpatialSetting> _settings;
		private readonly DecimalSpatialSetting _standardBulkDensity;
		private readonly DecimalSpatialSetting _standardMoisture;
		private readonly IMapStorageAccess _storageAccess;
		public static event EventHandler YieldSettingsChanged;

		public YieldSpatialSettingsViewModel(IMapStorageAccess storageAccess, ISettings settings, IAsyncDispatcher dispatcher,
			ILoggerFactory loggerFactory)
		{
			_storageAccess = storageAccess;
			// One formatter instance is shared by all six decimal settings.
			var valueFormatter = new DecimalValueFormatter(4, 2);
			// Depth, width and bulk density validators get the bounds 0 and 999 with the lower
			// bound made exclusive; moisture uses 100 as its upper bound and both yields use
			// 99999.
			_plotDepth = new DecimalSpatialSetting(PlotDepthDisplayName,
				PLOT_DEPTH_SETTING,
				YieldSettings.PlotDimensionsUnits,
				Properties.Settings.Default.YieldSettings_PlotDepth,
				new DecimalPropertyValueValidator(0, 999, 3) {MinimumIsInclusive = false},
				valueFormatter, SavePlotDepth);

			_plotWidth = new DecimalSpatialSetting(PlotWidthDisplayName,
				PLOT_WIDTH_SETTING,
				YieldSettings.PlotDimensionsUnits,
				Properties.Settings.Default.YieldSettings_PlotWidth,
				new DecimalPropertyValueValidator(0, 999, 3) {MinimumIsInclusive = false},
				valueFormatter, SavePlotWidth);

			_standardBulkDensity = new DecimalSpatialSetting(StandardYieldDisplayName,
				STANDARD_BULK_DENSITY_SETTING,
				YieldSettings.BulkDensityUnits,
				Properties.Settings.Default.YieldSettings_StandardBulkDensity,
				new DecimalPropertyValueValidator(0, 999, 3) {MinimumIsInclusive = false},
				valueFormatter, SaveStandardBulkDensity);

			_standardMoisture = new DecimalSpatialSetting(StandardMoistureDisplayName,
				STANDARD_MOISTURE_SETTING,
				YieldSettings.MoistureUnits,
				Properties.Settings.Default.YieldSettings_StandardMoisture,
				new DecimalPropertyValueValidator(0, 100, 3) {MinimumIsInclusive = false},
				valueFormatter, SaveStandardMoisture);

			// forageYield becomes true only when Storage holds a Weight trait marked Repetitive; a
			// missing trait leaves it false.
			bool forageYield = false;
			Trait weightTrait = storageAccess.Storage.AsMapStorage().GetTrait("Weight");
			if (weightTrait != null && weightTrait.Repetitive)
			{
				forageYield = weightTrait.Repetitive;
			}

			// Only Metric and English are handled, and forageYield changes the units only in the
			// English branch.
			switch (DevicePropertyFormatter.DisplayUnits)
			{
				case Units.Metric:
					// The Metric pair loads from and saves to the Metric properties, so switching
					// display units leaves the stored English pair untouched.
					_minimumYield = new DecimalSpatialSetting(MinimumYieldDisplayName,
						MINIMUM_YIELD_SETTING,
						YieldSettings.MetricYieldUnits,
						Properties.Settings.Default.YieldSettings_MetricMinimumYield,
						new DecimalPropertyValueValidator(0, 99999, 3) {MinimumIsInclusive = false},
						valueFormatter, SaveMetricMinimumYield);

					_maximumYield = new DecimalSpatialSetting(MaximumYieldDisplayName,
						MAXIMUM_YIELD_SETTING,
						YieldSettings.MetricYieldUnits,
						Properties.Settings.Default.YieldSettings_MetricMaximumYield,
						new DecimalPropertyValueValidator(0, 99999, 3) {MinimumIsInclusive = false},
						valueFormatter, SaveMetricMaximumYield);
					break;
				case Units.English:
					// Example: with a repetitive Weight trait and English display units, both
					// yield limits show ForageEnglishYieldUnits; otherwise they show
					// EnglishYieldUnits.
					var displayYieldUnits = forageYield
						? YieldSettings.ForageEnglishYieldUnits
						: YieldSettings.EnglishYieldUnits;

					_minimumYield = new DecimalSpatialSetting(MinimumYieldDisplayName,
						MINIMUM_YIELD_SETTING,
						displayYieldUnits,
						Properties.Settings.Default.YieldSettings_EnglishMinimumYield,
						new DecimalPropertyValueValidator(0, 99999, 3) {MinimumIsInclusive = false},
						valueFormatter, SaveEnglishMinimumYield);

					_maximumYield = new DecimalSpatialSetting(MaximumYieldDisplayName,
						MAXIMUM_YIELD_SETTING,
						displayYieldUnits,
						Properties.Settings.Default.YieldSettings_EnglishMaximumYield,
						new DecimalPropertyValueValidator(0, 99999, 3) {MinimumIsInclusive = false},
						valueFormatter, SaveEnglishMaximumYield);
					break;
			}

			// The properties return the fields just assigned, so this list holds the same
			// instances the getters expose.
			_settings = new List<SpatialSetting>
			{
				PlotDepth,
				PlotWidth,
				StandardBulkDensity,
				StandardMoisture,
				MinimumYield,
				MaximumYield
			};

			if (forageYield)
			{
				// The option list comes from CachedStorage; when it is empty the setting is never
				// created and RepetitiveIds stays null.
				var repetitiveIds = storageAccess.CachedStorage.AsMapStorage().GetRepetitiveIds("Weight", true);
				if (repetitiveIds.Count > 0)
				{
					// Options are boxed as objects, but SaveRepetitiveId unboxes DisplayValue to
					// DateTime, so the chosen value must be a DateTime.
					_repetitiveIds = new SelectableMapSetting(Properties.Resource.RepetitiveIdentifierDisplayName,
						"repId",
						repetitiveIds.Cast<object>().ToList(),
						GetDefaultRepetitiveId,
						SaveRepetitiveId);
					// Inserted at index 0 so the identifier choice appears ahead of plot depth.
					_settings.Insert(0, _repetitiveIds);
				}
			}
		}

		public override string Header
		{
			get { return Properties.Resource.YieldSettingsViewModel_Header_Yield_Settings; }
		}

		public override IList<SpatialSetting> Settings
		{
			get { return _settings; }
		}

		/// <summary>
		/// Gets the maximum yield.
		/// </summary>
		public DecimalSpatialSetting MaximumYield
		{
			get { return _maximumYield; }
		}

		/// <summary>
		/// Gets the minimum yield.
		/// </summary>
		public DecimalSpatialSetting MinimumYield
		{
			get { return _minimumYield; }
		}

		/// <summary>
		/// Gets the plot depth.
		/// </summary>
		public DecimalSpatialSetting PlotDepth
		{
			get { return _plotDepth; }
		}

		/// <summary>
		/// Gets the plot width.
		/// </summary>
		public DecimalSpatialSetting PlotWidth
		{
			get { return _plotWidth; }
		}

		public SelectableMapSetting RepetitiveIds
		{
			get { return _repetitiveIds; }
		}

		public DecimalSpatialSetting StandardBulkDensity
		{
			get { return _standardBulkDensity; }
		}

		public DecimalSpatialSetting StandardMoisture
		{
			get { return _standardMoisture; }
		}


		/// <summary>
		/// Returns the YieldSettings held by the passed ISettings and uses none of this class's
		/// state.
		/// </summary>
		public static YieldSettings GetYieldSettings(ISettings settings)
		{
			return settings.YieldSettings;
		}

		/// <summary>
		/// Every listed setting is checked, including the repetitive identifier setting when
		/// present; any single error blocks OK.
		/// </summary>
		public override bool CanSelectOk()
		{
			if (Settings.Any(setting => setting.HasError))
			{
				return false;
			}

			return true;
		}

		public override void SelectOk()
		{
			base.SelectOk();
			// The save callbacks only assign Properties.Settings.Default values; this call
			// persists them, and it comes before the event so listeners of YieldSettingsChanged
			// see the stored values.
			Properties.Settings.Default.Save();
			YieldSettingsChanged?.Invoke(this, EventArgs.Empty);
		}

		private object GetDefaultRepetitiveId()
		{
			// Read from Storage, while the option list came from CachedStorage; the value is
			// parsed with the round-trip o format that SaveRepetitiveId writes.
			if (_storageAccess.Storage.AsMapStorage().HasSetting("Yield__Spatial__RepId"))
			{
				return _storageAccess.Storage.AsMapStorage().GetSetting<DateTime>("Yield__Spatial__RepId",
					val => DateTime.ParseExact(val, "o", CultureInfo.CurrentCulture));
			}

			// With nothing saved, the default is today's local date at midnight.
			return DateTime.Now.Date;
		}

		private void SaveEnglishMaximumYield(DecimalSpatialSetting obj)
		{
			// The English and Metric save callbacks each write only their own property, keeping
			// the two unit systems' limits apart.
			Properties.Settings.Default.YieldSettings_EnglishMaximumYield = obj.Value;
		}

		private void SaveEnglishMinimumYield(DecimalSpatialSetting obj)
		{
			Properties.Settings.Default.YieldSettings_EnglishMinimumYield = obj.Value;
		}

		private void SaveMetricMaximumYield(DecimalSpatialSetting obj)
		{
			Properties.Settings.Default.YieldSettings_MetricMaximumYield = obj.Value;
		}

		private void SaveMetricMinimumYield(DecimalSpatialSetting obj)
		{
			Properties.Settings.Default.YieldSettings_MetricMinimumYield = obj.Value;
		}

		private void SavePlotDepth(DecimalSpatialSetting obj)
		{
			Properties.Settings.Default.YieldSettings_PlotDepth = obj.Value;
		}

		private void SavePlotWidth(DecimalSpatialSetting obj)
		{
			Properties.Settings.Default.YieldSettings_PlotWidth = obj.Value;
		}

		private void SaveRepetitiveId(SelectableMapSetting setting)
		{
			// The direct unboxing throws when DisplayValue is null or is not a boxed DateTime.
			var repId = (DateTime) setting.DisplayValue;
			// The o format writes a round-trip text that GetDefaultRepetitiveId parses back with
			// the same format.
			_storageAccess.Storage.AsMapStorage().SaveSetting("Yield__Spatial__RepId",
				repId.ToString("o", CultureInfo.CurrentCulture));
		}

		private void SaveStandardBulkDensity(DecimalSpatialSetting obj)
		{
			// Like the other decimal callbacks, this stores obj.Value and relies on SelectOk to
			// persist it.
			Properties.Settings.Default.YieldSettings_StandardBulkDensity = obj.Value;
		}

		private void SaveStandardMoisture(DecimalSpatialSetting obj)
		{
			Properties.Settings.Default.YieldSettings_StandardMoisture = obj.Value;
		}
	}
}
