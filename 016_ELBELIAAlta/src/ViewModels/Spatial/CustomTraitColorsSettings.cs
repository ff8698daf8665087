/*
 * Builds the custom trait colors settings screen from three settings: a numeric count of traits
 * visible, a selectable plot text source and a selectable color palette. Each setting gets a
 * retrieve callback that reads from CachedStorage and a save callback that writes to Storage. The
 * plot text options list the session's identifiers followed by the current template's custom
 * traits, and the setting is rebuilt each time the template context raises TemplateChanged. Saving
 * the palette raises the static ColorPaletteChanged event, which the constructor also raises once.
 * Dispose detaches both instance handlers the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Mvvm;
using Microsoft.Extensions.Logging;
using Trait = ELBELIA.Alta.Map.Trait;

namespace ELBELIA.Alta.ViewModels.Spatial
{
	/// <summary>
	/// Controls user input for custom trait settings
	/// </summary>
	public sealed class CustomTraitColorsSettingsViewModel : SpatialSettingsViewModel<CustomTraitColorsSettingsMessage>
	{
		/// <summary>
		/// Five traits are shown when nothing is saved.
		/// </summary>
		private const int DefaultTraitsVisible = 5;
		/// <summary>
		/// These two limits are passed to the numeric setting as its lower and upper values, so the
		/// default of 5 sits at the top of that range.
		/// </summary>
		private const int MaxTraitsVisible = 5;
		private const int MinTraitsVisible = 1;
		private readonly SelectableMapSetting _colorPalletSetting;
		private readonly IMapStorageAccess _mapStorageAccess;
		/// <summary>
		/// Not readonly because AddPlotTextSetting replaces it with a new instance on every
		/// template change, so PlotTextSetting can return a different object after a change.
		/// </summary>
		private SelectableMapSetting _plotTextTrait;
		private readonly ITemplateContext _templateContext;
		private readonly NumericMapSetting _traitsVisibleSettings;

		/// <summary>
		/// A null storage access throws here. The template context is dereferenced further down, so
		/// a null one fails later in the constructor. One instance serves the Harvest view context.
		/// </summary>
		public CustomTraitColorsSettingsViewModel(IMapStorageAccess mapStorageAccess, ITemplateContext templateContext,
			IAsyncDispatcher dispatcher, ILoggerFactory loggerFactory)
			: base(dispatcher, loggerFactory)
		{
			if (mapStorageAccess == null)
			{
				throw new ArgumentNullException("mapStorageAccess");
			}
			_mapStorageAccess = mapStorageAccess;
			_templateContext = templateContext;
			_traitsVisibleSettings = new NumericMapSetting(Resource.TraitsVisible, Resource.TraitsVisible,
				MinTraitsVisible, MaxTraitsVisible, RetrieveSavedTraitsVisible, SaveTraitsVisible);
			Settings.Add(_traitsVisibleSettings);

			AddPlotTextSetting();

			_colorPalletSetting = new SelectableMapSetting(Resource.ColorPallet,
				Resource.ColorPallet,
				new List<object> {ColorPalette.Default},
				RetrieveSavedColorPallet,
				SaveColorPallet);
			_colorPalletSetting.Saved += OnColorPalletSaved;
			Settings.Add(_colorPalletSetting);
			// Raised once here so listeners of the static event learn the palette even before any
			// save happens.
			NotifyColorPaletteChanged();
			// Subscribed only after every setting exists; Dispose removes this handler again.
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
			// Identifiers are added before custom traits, so when a saved value matches nothing,
			// the fallback in GetPlotTextSourceFromString returns the first identifier if there is
			// one.
			var idList = _mapStorageAccess.CachedStorage.AsMapStorage().GetAllIdentifiers();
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
				// The old instance is cleaned up only when it was actually found and removed from
				// Settings.
				if (Settings.Remove(_plotTextTrait))
				{
					_plotTextTrait.Cleanup();
				}
			}

			// The retrieve lambda captures this call's list, so a saved value is always matched
			// against the options this instance was built with.
			_plotTextTrait = new SelectableMapSetting(Resource.PlotTextSource,
				Resource.PlotTextSource,
				traitsAndIds,
				() => RetrieveSavedPlotTextSource(traitsAndIds),
				SavePlotTextSource);
			// Removing and then inserting at index 1 keeps the plot text entry in the same slot
			// across rebuilds.
			Settings.Insert(1, _plotTextTrait);
			// Raised so bindings on Settings re-read the list after the swap.
			OnPropertyChanged(nameof(Settings));
		}

		/// <summary>
		/// Gets the description of the settings.
		/// </summary>
		public override string Header
		{
			get { return Resource.Settings; }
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
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Unhooking both handlers stops the palette setting and the template context from
			// keeping references to this instance.
			_colorPalletSetting.Saved -= OnColorPalletSaved;
			_templateContext.TemplateChanged -= OnTemplateChanged;
		}

		/// <summary>
		/// Notifies listeners that the color palette has been changed.
		/// </summary>
		public static event EventHandler ColorPaletteChanged;

		public override IScreenChangeMessage CreateScreenMessage()
		{
			return new CustomTraitColorsSettingsMessage(this);
		}

		/// <summary>
		/// Checks all settings to determine if user can save this instance of the class.
		/// </summary>
		public override bool CanSelectOk()
		{
			// Only the traits visible setting is checked; the two selectable settings never block
			// OK.
			if (TraitsVisible.HasError)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Notifies the color palette has changed.
		/// </summary>
		private void NotifyColorPaletteChanged()
		{
			// Static event: every handler registered through any instance is called, with this
			// instance as the sender.
			ColorPaletteChanged?.Invoke(this, EventArgs.Empty);
		}

		private object GetPlotTextSourceFromString(string settingValueString, List<object> selectableValues)
		{
			// Example: a stored value made of the plot text key followed by Trait__Height loses
			// the key here, then Trait__, leaving Height, which is compared case-sensitively with
			// each Trait's Name.
			settingValueString = settingValueString.Replace(ReservedSettings.CurrentTraitsPlotText, string.Empty);

			// Any text containing Id__ is matched only against Identifier options; everything else
			// is matched only against Trait options.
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
			// With no match, the first option is returned, or null when the list is empty.
			return selectableValues.FirstOrDefault();
		}

		private void OnColorPalletSaved(object sender, EventArgs e)
		{
			NotifyColorPaletteChanged();
		}

		private ColorPalette RetrieveSavedColorPallet()
		{
			// A stored value that parses to null also falls back to the default palette.
			if (_mapStorageAccess.CachedStorage.AsMapStorage().HasSetting(ReservedSettings.TraitColorPallet))
			{
				return _mapStorageAccess.CachedStorage.AsMapStorage().GetSetting(ReservedSettings.TraitColorPallet,
					ColorPalette.FromString) ?? ColorPalette.Default;
			}
			return ColorPalette.Default;
		}

		private object RetrieveSavedPlotTextSource(List<object> traitsAndIds)
		{
			if (_mapStorageAccess.CachedStorage.AsMapStorage().HasSetting(ReservedSettings.CurrentTraitsPlotText))
			{
				return _mapStorageAccess.CachedStorage.AsMapStorage().GetSetting(ReservedSettings.CurrentTraitsPlotText,
					s => GetPlotTextSourceFromString(s, traitsAndIds));
			}
			// With nothing saved, the template's first custom trait is returned directly instead
			// of an entry looked up in traitsAndIds.
			return _templateContext.GetCustomTraitAtIndex(0);
		}

		private int RetrieveSavedTraitsVisible()
		{
			if (_mapStorageAccess.CachedStorage.AsMapStorage().HasSetting(ReservedSettings.TraitsVisible))
			{
				return _mapStorageAccess.CachedStorage.AsMapStorage().GetSetting(ReservedSettings.TraitsVisible, Convert.ToInt32);
			}
			return DefaultTraitsVisible;
		}

		private void SaveColorPallet(SelectableMapSetting setting)
		{
			// Only a ColorPalette display value is written, in its ToString form, which
			// RetrieveSavedColorPallet reads back through ColorPalette.FromString.
			var colorPallet = setting.DisplayValue as ColorPalette;
			if (colorPallet != null)
			{
				_mapStorageAccess.Storage.AsMapStorage().SaveSetting(ReservedSettings.TraitColorPallet,
					colorPallet.ToString());
			}
		}

		[System.ComponentModel.Localizable(false)]
		private void SavePlotTextSource(SelectableMapSetting setting)
		{
			var selectedIdentifier = setting.DisplayValue as Identifier;
			if (selectedIdentifier != null)
			{
				// Stored text is the plot text key, then Id__ or Trait__, then the name;
				// GetPlotTextSourceFromString strips these pieces in that order to find the option
				// again.
				_mapStorageAccess.Storage.AsMapStorage().SaveSetting(ReservedSettings.CurrentTraitsPlotText,
					string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}",
						ReservedSettings.CurrentTraitsPlotText,
						"Id__",
						selectedIdentifier.Name));
			}
			var selectedTrait = setting.DisplayValue as Trait;
			if (selectedTrait != null)
			{
				_mapStorageAccess.Storage.AsMapStorage().SaveSetting(ReservedSettings.CurrentTraitsPlotText,
					string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}",
						ReservedSettings.CurrentTraitsPlotText,
						"Trait__",
						selectedTrait.Name));
			}
		}

		private void SaveTraitsVisible(NumericMapSetting obj)
		{
			// SavedValue is the starting value; a non-null display value is parsed from its text
			// and replaces it.
			int traitsVisibleValue = obj.SavedValue;
			if (obj.DisplayValue != null)
			{
				Int32.TryParse(obj.DisplayValue.ToString(), out traitsVisibleValue);
			}

			// Written as an invariant-culture integer string, which RetrieveSavedTraitsVisible
			// converts back with Convert.ToInt32.
			_mapStorageAccess.Storage.AsMapStorage().SaveSetting(ReservedSettings.TraitsVisible,
				traitsVisibleValue.ToString(CultureInfo.InvariantCulture));
		}
	}
}
