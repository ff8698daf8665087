/*
 * Builds the legend for the custom traits of the current template, one entry per trait with its
 * template color, capped by the saved trait-visible count. The legend is built in the constructor
 * and rebuilt whenever the template changes or that saved count changes. CreateScreenMessage wraps
 * this view model in its navigation message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels.Spatial
{
	public sealed class CurrentTraitLegendViewModel : SpatialLegendViewModel<CurrentTraitLegendMessage>
	{
		private readonly IAsyncDispatcher _dispatcher;
		private readonly CustomTraitColorsSettingsViewModel _customTraitColorsSettings;
		private readonly ITemplateContext _templateContext;
		/// <summary>
		/// Replaced by a new list on each CreateLegend, never edited in place.
		/// </summary>
		private List<LegendElement> _legendElements;
		public CurrentTraitLegendViewModel(IMapStorageAccess mapStorageAccess, IAsyncDispatcher dispatcher,
		ITemplateContext templateContext, CustomTraitColorsSettingsViewModel traitColorSettings) : base(mapStorageAccess.MapContext!)
		{
			_dispatcher = dispatcher ?? throw new System.ArgumentNullException(nameof(dispatcher));
			_customTraitColorsSettings = traitColorSettings ?? throw new ArgumentNullException(nameof(traitColorSettings));
			_customTraitColorsSettings.TraitsVisible.PropertyChanged += OnTraitsVisibleChanged;
			_templateContext = templateContext;
			// Built before subscribing to template changes, so the legend has entries from
			// construction on.
			CreateLegend();
			_templateContext.TemplateChanged += OnTemplateChanged;
		}

		public override void CreateLegend()
		{
			_legendElements = new List<LegendElement>();
			if (_templateContext.Template != null && _templateContext.Template.CustomTraits != null)
			{
				var count = 0;
				foreach (var trait in _templateContext.Template.CustomTraits)
				{
					_legendElements.Add(new LegendElement(_templateContext.GetTraitColor(trait), trait.Name, _dispatcher));
					count++;
					// The cap is checked after adding, so at least one trait is listed even when
					// SavedValue is 0; with 5 traits and SavedValue 3, the loop stops after 3
					// entries.
					if (count >= _customTraitColorsSettings.TraitsVisible.SavedValue)
					{
						break;
					}
				}
			}
			// A new read-only wrapper each time, so bindings see a fresh LegendElements instance.
			LegendElements = new ReadOnlyCollection<LegendElement>(_legendElements);
		}

		public override IScreenChangeMessage CreateScreenMessage()
		{
			return new CurrentTraitLegendMessage(this);
		}
		private void OnTemplateChanged(object sender, TemplateChangedEventArgs e)
		{
			CreateLegend();
		}
		private void OnTraitsVisibleChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change to SavedValue rebuilds; other property changes on that setting are
			// ignored.
			if ("SavedValue".Equals(e.PropertyName))
			{
				CreateLegend();
			}
		}
	}
}
