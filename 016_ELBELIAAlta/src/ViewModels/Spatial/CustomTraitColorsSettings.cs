using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Views;
using JS.Common.Extensions;
using Trait = ELBELIA.Alta.Map.Trait;

namespace ELBELIA.Alta.ViewModels.Spatial
{
	/// <summary>
	/// Controls user input for custom trait settings
	/// </summary>
	public class CustomTraitColorsSettings : SpatialSettingsViewModel
	{
		/// <summary>
		/// The traits-visible value is limited to 1 through 5, and defaults to the maximum.
		/// </summary>
		private const int DefaultTraitsVisible = 5;
		private const int MaxTraitsVisible = 5;
		private const int MinTraitsVisible = 1;
		private readonly SelectableMapSetting _colorPalletSetting;
		private readonly IMapStorageAccess _mapStorageAccess;
		private SelectableMapSetting _plotTextTrait;
		private readonly IList<SpatialSetting> _spatialSettings;
		private readonly ITemplateContext _templateContext;
		private readonly NumericMapSetting _traitsVisibleSettings;

		// Singleton
		private static CustomTraitColorsSettings _instance;

		/// <summary>
		/// The static constructor subscribes once per process. Cleaning the Harvest view context
		/// drops the instance, so the next GetInstance builds a fresh one.
		/// </summary>
		static CustomTraitColorsSettings()
		{
			ViewContextHub.ViewContextCleaned += WhenViewContextIsCleaned;
		}

		private static void WhenViewContextIsCleaned(object sender, ViewContext e)
		{
			if (e == MelbevoViewContext.Harvest)
			{
				_instance = null;
			}
		}

		/// <summary>
		/// A null storage access throws here. The template context is dereferenced further down, so
		/// a null one fails later in the constructor.
		/// </summary>
		private CustomTraitColorsSettings(IMapStorageAccess mapStorageAccess, ITemplateContext templateContext)
		{
			if (mapStorageAccess == null)
			{
				throw new ArgumentNullException("mapStorageAccess");
			}
			_mapStorageAccess = mapStorageAccess;
			_templateContext = templateContext;
			_spatialSettings = new List<SpatialSetting>();
			_traitsVisibleSettings = new NumericMapSetting(Resource.TraitsVisible, Resource.TraitsVisible,
				MinTraitsVisible, MaxTraitsVisible, RetrieveSavedTraitsVisible, SaveTraitsVisible);
			_spatialSettings.Add(_traitsVisibleSettings);

			// This must follow adding traits-visible, because the plot text setting is inserted at
			// index 1, right after it.
			AddPlotTextSetting();

			_colorPalletSetting = new SelectableMapSetting(Resource.ColorPallet,
				Resource.ColorPallet,
				new List<object>(ColorPallet.Pallets),
				RetrieveSavedColorPallet,
				SaveColorPallet);
			_colorPalletSetting.Saved += OnColorPalletSaved;
			_spatialSettings.Add(_colorPalletSetting);
			// Raised at construction so listeners pick up the initial palette before any save.
			NotifyColorPalletChanged();
			_templateContext.TemplateChanged += OnTemplateChanged;
		}

		private void OnTemplateChanged(object sender, TemplateChangedEventArgs e)
		{
			AddPlotTextSetting();
		}

		/// <summary>
		/// Adds the plot text setting.
		/// </summary>
		private void AddPlotTextSetting()
		{
			//plot text selection contains current template custom traits and identifiers
			//of the current scouting session
			var traitsAndIds = new List<object>();
			var idList = _mapStorageAccess.CachedStorage.GetAllIdentifiers();
			if (idList != null)
			{
				traitsAndIds.AddRange(idList);
			}
			if (_templateContext.Template != null && _templateContext.Template.CustomTraits != null)
			{
				traitsAndIds.AddRange(_templateContext.Template.CustomTraits);
			}

			//remove trait if already exists
			if (_plotTextTrait != null)
			{
				// Cleanup runs only on a setting that was actually in the list.
				if (_spatialSettings.Remove(_plotTextTrait))
				{
					_plotTextTrait.Cleanup();
				}
			}

			_plotTextTrait = new SelectableMapSetting(Resource.PlotTextSource,
				Resource.PlotTextSource,
				traitsAndIds,
				() => RetrieveSavedPlotTextSource(traitsAndIds),
				SavePlotTextSource);
			// The list instance itself is unchanged, so the property change is raised to make the
			// view rebind to the replaced item.
			_spatialSettings.Insert(1, _plotTextTrait);
			RaisePropertyChanged(() => Settings);
		}

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <param name="storageAccess">The storage access.</param>
		/// <param name="templateContext"></param>
		public static CustomTraitColorsSettings GetInstance(IMapStorageAccess storageAccess, ITemplateContext templateContext)
		{
			// After the first call the arguments are ignored until the Harvest context is cleaned.
			return _instance ?? (_instance = new CustomTraitColorsSettings(storageAccess, templateContext));
		}

		/// <summary>
		/// Gets the description of the settings.
		/// </summary>
		public override string Header
		{
			get { return Resource.Settings; }
		}

		/// <summary>
		/// Gets the collection of settings.
		/// </summary>
		public override IList<SpatialSetting> Settings
		{
			get { return _spatialSettings; }
		}

		/// <summary>
		/// Gets the color pallet setting
		/// </summary>
		public SelectableMapSetting ColorPalletSetting
		{
			get { return _colorPalletSetting; }
		}

		public SelectableMapSetting PlotTextSetting
		{
			get { return _plotTextTrait; }
		}

		/// <summary>
		/// Gets the traits visible settings.
		/// </summary>
		public NumericMapSetting TraitsVisible
		{
			get { return _traitsVisibleSettings; }
		}

		/// <summary>
		/// Clean up any events or resources.
		/// </summary>
		public override void Cleanup()
		{
			base.Cleanup();
			_colorPalletSetting.Saved -= OnColorPalletSaved;
			_templateContext.TemplateChanged -= OnTemplateChanged;
		}

		/// <summary>
		/// Notifies listeners that the color pallet has been changed.
		/// </summary>
		public static event EventHandler ColorPalletChanged;

		/// <summary>
		/// Checks all settings to determine if user can save this instance of the class.
		/// </summary>
		public override bool CanSelectOk()
		{
			// Only traits-visible is validated; the selectors cannot block OK.
			if (TraitsVisible.HasError)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Notifies the color pallet has changed.
		/// </summary>
		protected void NotifyColorPalletChanged()
		{
			if (ColorPalletChanged != null)
			{
				ColorPalletChanged(this, EventArgs.Empty);
			}
		}

		private object GetPlotTextSourceFromString(string settingValueString, List<object> selectableValues)
		{
			// Saved values have the form "<key>Id__<name>" or "<key>Trait__<name>", where key is
			// the reserved setting name. The key prefix is removed first.
			settingValueString = settingValueString.Replace(ReservedSettings.CurrentTraitsPlotText, string.Empty);

			if (settingValueString.Contains("Id__"))
			{
				var idName = settingValueString.Replace("Id__", string.Empty).Trim();
				foreach (var selectableValue in selectableValues)
				{
					var id = selectableValue as Identifier;
					if (id != null && id.Name.Equals(idName))
					{
						return selectableValue;
					}
				}
			}
			else
			{
				var traitName = settingValueString.Replace("Trait__", string.Empty).Trim();
				foreach (var selectableValue in selectableValues)
				{
					var trait = selectableValue as Trait;
					if (trait != null && trait.Name.Equals(traitName))
					{
						return selectableValue;
					}
				}
			}
			// A name with no match falls back to the first choice, or null when the list is empty.
			return selectableValues.FirstOrDefault();
		}

		private void OnColorPalletSaved(object sender, EventArgs e)
		{
			NotifyColorPalletChanged();
		}

		private ColorPallet RetrieveSavedColorPallet()
		{
			if (_mapStorageAccess.CachedStorage.HasSetting(ReservedSettings.TraitColorPallet))
			{
				return _mapStorageAccess.CachedStorage.GetSetting(ReservedSettings.TraitColorPallet,
					ColorPallet.FromString);
			}
			return ColorPallet.Default;
		}

		private object RetrieveSavedPlotTextSource(List<object> traitsAndIds)
		{
			if (_mapStorageAccess.CachedStorage.HasSetting(ReservedSettings.CurrentTraitsPlotText))
			{
				return _mapStorageAccess.CachedStorage.GetSetting(ReservedSettings.CurrentTraitsPlotText,
					s => GetPlotTextSourceFromString(s, traitsAndIds));
			}
			// With nothing saved, the template's first custom trait is used.
			return _templateContext.GetCustomTraitAtIndex(0);
		}

		private int RetrieveSavedTraitsVisible()
		{
			if (_mapStorageAccess.CachedStorage.HasSetting(ReservedSettings.TraitsVisible))
			{
				return _mapStorageAccess.CachedStorage.GetSetting(ReservedSettings.TraitsVisible, Convert.ToInt32);
			}
			return DefaultTraitsVisible;
		}

		private void SaveColorPallet(SelectableMapSetting setting)
		{
			var colorPallet = setting.DisplayValue as ColorPallet;
			if (colorPallet != null)
			{
				_mapStorageAccess.Storage.SaveSetting(ReservedSettings.TraitColorPallet,
					colorPallet.SerializeToString(false));
			}
		}

		[System.ComponentModel.Localizable(false)]
		private void SavePlotTextSource(SelectableMapSetting setting)
		{
			var selectedIdentifier = setting.DisplayValue as Identifier;
			// A selection that is neither an Identifier nor a Trait saves nothing.
			if (selectedIdentifier != null)
			{
				_mapStorageAccess.Storage.SaveSetting(ReservedSettings.CurrentTraitsPlotText,
					string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}",
						ReservedSettings.CurrentTraitsPlotText,
						"Id__",
						selectedIdentifier.Name));
			}
			var selectedTrait = setting.DisplayValue as Trait;
			if (selectedTrait != null)
			{
				_mapStorageAccess.Storage.SaveSetting(ReservedSettings.CurrentTraitsPlotText,
					string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}",
						ReservedSettings.CurrentTraitsPlotText,
						"Trait__",
						selectedTrait.Name));
			}
		}

		private void SaveTraitsVisible(NumericMapSetting obj)
		{
			// The saved value is the starting point when DisplayValue is null. If parsing fails,
			// TryParse sets the result to 0.
			int traitsVisibleValue = obj.SavedValue;
			if (obj.DisplayValue != null)
			{
				Int32.TryParse(obj.DisplayValue.ToString(), out traitsVisibleValue);
			}

			_mapStorageAccess.Storage.SaveSetting(ReservedSettings.TraitsVisible,
				traitsVisibleValue.ToString(CultureInfo.InvariantCulture));
		}
	}
}
