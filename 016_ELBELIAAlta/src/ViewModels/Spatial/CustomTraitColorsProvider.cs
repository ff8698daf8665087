/*
 * Colors each map plot by which custom traits have data there, and asks the map to redraw when
 * navigation, template, data, settings or palette change. Subscriptions to the navigator,
 * note-taking navigator, storage, settings and a static palette event are made in the constructor
 * and removed in Dispose. GetPlotStyle builds a multi-color fill from traits with stored data,
 * then picks a border by priority: outside the submap, observer plot, current collector piece,
 * next collector piece. Event handlers raise PlotInvalidated for known plots or MapInvalidated for
 * a full redraw. The legend view model is static, shared by all instances and created lazily.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;

using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Navigation;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
namespace ELBELIA.Alta.ViewModels.Spatial
{
	public sealed class CustomTraitColorsProvider : INotifyPropertyChanged, ISpatialProvider, IDisposable
	{
		/// <summary>
		/// Static, so every provider instance shares one legend; any instance's Dispose disposes
		/// and clears it.
		/// </summary>
		private static CurrentTraitLegendViewModel _legendViewModel;
		private readonly INoteTakingNavigator _noteTakingNavigator;
		private readonly CustomTraitColorsSettingsViewModel _settings;
		private readonly ITemplateContext _templateContext;
		private readonly IAsyncDispatcher _dispatcher;
		/// <summary>
		/// Collector piece seen at the last GetNextList, used to repaint its plots when a change
		/// event has no Previous.
		/// </summary>
		private ICollectorPiece _currentCollectorPiece;
		/// <summary>
		/// Plots of the next collector piece, drawn with a light green border.
		/// </summary>
		private IReadOnlyList<PlotPosition>? _nextPlots;
		public CustomTraitColorsProvider(IMapStorageAccess mapStorageAccess,
		CustomTraitColorsSettingsViewModel settings, INavigator navigator,
		INoteTakingNavigator noteTakingNavigator, ITemplateContext templateContext,
			IAsyncDispatcher dispatcher)
		{
			StorageManager = mapStorageAccess ?? throw new System.ArgumentNullException(nameof(mapStorageAccess));
			Navigator = navigator ?? throw new System.ArgumentNullException(nameof(navigator));
			_noteTakingNavigator = noteTakingNavigator ?? throw new System.ArgumentNullException(nameof(noteTakingNavigator));
			_noteTakingNavigator.NavigateBackRequested += OnNavigateBack;
			_templateContext = templateContext ?? throw new System.ArgumentNullException(nameof(templateContext));
			_dispatcher = dispatcher ?? throw new System.ArgumentNullException(nameof(dispatcher));
			Navigator.CurrentCollectorPieceChanged += OnCollectorPieceChanged;
			_noteTakingNavigator.CurrentEditorChanged += OnCurrentEditorChanged;
			StorageManager.TemplateChanged += OnTemplateChanged;
			StorageManager.TraitDataChanged += OnTraitDataChanged;
			// Runs before _settings is set; it uses only Navigator and _nextPlots, and _nextPlots
			// is still null here, so the first invalidation is skipped.
			GetNextList();
			_settings = settings;
			_settings.SettingsChanged += OnSettingsChanged;
			// Static event, subscribed on the type rather than an instance; Dispose removes it.
			CustomTraitColorsSettingsViewModel.ColorPaletteChanged += OnColorPaletteChanged;
		}

		public MapProjectContext CurrentMapContext => StorageManager.MapContext!;

		public string Identifier => nameof(CustomTraitColorsProvider);
		public IMapStorageAccess StorageManager { get; }
		public INavigator Navigator { get; }

		public event PropertyChangedEventHandler? PropertyChanged
		{
			// Handlers are dropped, so subscribers to PropertyChanged are never called.
			add { }
			remove { }
		}
		public event EventHandler<SpatialMapInvalidatedEventArgs>? MapInvalidated;
		public event EventHandler<SpatialPlotInvalidatedEventArgs>? PlotInvalidated;

		public Task Load()
		{
			return Task.CompletedTask;
		}
		public ISpatialLegendViewModel Legend => _legendViewModel ??= new CurrentTraitLegendViewModel(StorageManager, _dispatcher, _templateContext, _settings);
		public ISpatialSettingsViewModel Settings => _settings;

		public void Dispose()
		{
			if (Navigator != null)
			{
				Navigator.CurrentCollectorPieceChanged -= OnCollectorPieceChanged;
			}
			StorageManager.TraitDataChanged -= OnTraitDataChanged;
			StorageManager.TemplateChanged -= OnTemplateChanged;
			_noteTakingNavigator.CurrentEditorChanged -= OnCurrentEditorChanged;
			_noteTakingNavigator.NavigateBackRequested -= OnNavigateBack;
			_settings.SettingsChanged -= OnSettingsChanged;
			// Disposed and then nulled, so the next Legend access builds a new one.
			_legendViewModel?.Dispose();
			CustomTraitColorsSettingsViewModel.ColorPaletteChanged -= OnColorPaletteChanged;
			_legendViewModel = null;
			_currentCollectorPiece = null;
		}

		public Tuple<string, string> GetDisplayPlot(PlotKey plotKey)
		{
			return GridSpatial.GetDisplayPlot(plotKey, StorageManager.MapContext!, StorageManager.PlotDisplayConverter);
		}

		public async ValueTask<SpatialStyle> GetPlotStyle(PlotKey plotKey)
		{
			// Plots outside an active submap return a fixed style before any trait data is read.
			if (StorageManager.MapContext!.SubMapContext is not null)
			{
				if (GridSpatial.IsOutSideSubMap(plotKey, StorageManager.MapContext.SubMapContext))
				{
					return SpatialStyle.OutsideSubmap;
				}
			}



			var colors = new List<Color>();
			// Assumes a loaded template with custom traits; only indices below SavedValue are
			// checked, so 6 traits with SavedValue 4 check indices 0 to 3, and SavedValue 0 checks
			// none.
			for (var i = 0; i < _templateContext.Template!.CustomTraits!.Count; i++)
			{
				if (i >= _settings.TraitsVisible.SavedValue)
				{
					break;
				}
				var trait = _templateContext.GetCustomTraitAtIndex(i);
				if (trait != null)
				{
					// Repetitive traits read today's entry, others the non-repetitive one; a trait
					// adds its color only when stored data exists, keeping trait order.
					if (await StorageManager.CachedStorage!.GetPlotData(new TraitDataKey(trait.Name,
						trait.Repetitive ? RepetitiveId.Today : RepetitiveId.None, plotKey)) is { } data)
					{
						colors.Add(_templateContext.GetTraitColor(trait));
					}

				}
			}
			var plotPosition = new PlotPosition(plotKey.PlotRange, plotKey.PlotRow);

			if (colors.Count > 0)
			{
				// Text is black on light palettes and white otherwise so it stays readable on the
				// fill.
				var textColor = TemplateManager.CurrentPalette.IsLight ? Brushes.Black : Brushes.White;
				var spatialStyle = new SpatialStyle(textColor, colors.ToArray()) { BorderThickness = 2, BorderBrush = Colors.White };
				// Border checks run in priority order: observer plot (thickness 4), then current
				// collector piece (3), then next plots (2), otherwise a white border of 2.
				if (Navigator.CurrentObserverPlot == plotPosition)
				{

					spatialStyle.BorderBrush = ColorExtensions.GetColorFromHexString("217346");
					spatialStyle.BorderThickness = 4;
					return spatialStyle;
				}
				if (Navigator.CurrentCollectorPiece?.Collectors.Contains(plotPosition) == true)
				{
					spatialStyle.BorderThickness = 3;
					if (CurrentMapContext.MapType == MapType.Search)
					{
						if ((plotPosition.Row % 2) == 1)
						{
							spatialStyle.BorderBrush = ColorExtensions.GetColorFromHexString("268651").DarkenColor();
							return spatialStyle;
						}
						spatialStyle.BorderBrush = ColorExtensions.GetColorFromHexString("268651").DarkenColor();
						return spatialStyle;
					}
					spatialStyle.BorderBrush = ColorExtensions.GetColorFromHexString("268651").DarkenColor();
					return spatialStyle;
				}
				if (_nextPlots != null && _nextPlots.Contains(plotPosition))
				{
					spatialStyle.BorderThickness = 2;
					// On Search maps, next plots in even rows get a darkened light green and odd
					// rows plain light green; Row 4 is darkened, Row 5 is not.
					if (CurrentMapContext.MapType == MapType.Search && ((plotPosition.Row) % 2) == 0)
					{
						spatialStyle.BorderBrush = Colors.LightGreen.DarkenColor();
						return spatialStyle;
					}
					spatialStyle.BorderBrush = Colors.LightGreen;
					return spatialStyle;
				}
				return spatialStyle;
			}
			else
			{
				// Plots with no trait data get a single gray fill and black text, with the same
				// border priority as above.
				var spatialStyle = new SpatialStyle(Brushes.Black, new[] { Colors.Gainsboro });
				if (Navigator.CurrentObserverPlot == plotPosition)
				{
					spatialStyle.BorderBrush = ColorExtensions.GetColorFromHexString("217346");
					spatialStyle.BorderThickness = 4;
					return spatialStyle;
				}
				if (Navigator.CurrentCollectorPiece?.Collectors.Contains(plotPosition) == true)
				{
					spatialStyle.BorderThickness = 3;
					if (CurrentMapContext.MapType == MapType.Search)
					{
						if ((plotPosition.Row % 2) == 1)
						{
							spatialStyle.BorderBrush = ColorExtensions.GetColorFromHexString("268651").DarkenColor();
							return spatialStyle;
						}
						spatialStyle.BorderBrush = ColorExtensions.GetColorFromHexString("268651").DarkenColor();
						return spatialStyle;
					}
					spatialStyle.BorderBrush = ColorExtensions.GetColorFromHexString("268651").DarkenColor();
					return spatialStyle;
				}
				if (_nextPlots != null && _nextPlots.Contains(plotPosition))
				{
					spatialStyle.BorderThickness = 2;
					if (CurrentMapContext.MapType == MapType.Search && ((plotPosition.Row) % 2) == 0)
					{
						spatialStyle.BorderBrush = Colors.LightGreen.DarkenColor();
						return spatialStyle;
					}
					spatialStyle.BorderBrush = Colors.LightGreen;
					return spatialStyle;
				}
				return spatialStyle;
			}
		}
		public ValueTask<string> GetPlotText(PlotKey plotKey)
		{
			// An identifier setting shows that identifier's value, a trait setting shows the
			// trait's non-repetitive value, and no setting shows an empty string.
			if (_settings.PlotTextSetting?.SavedValue is Identifier identifier)
			{
				return StorageManager.DataExtractor!.GetIdentifierValue(new
				IdentifierDataKey(identifier.Name, plotKey));
			}
			if (_settings.PlotTextSetting?.SavedValue is Trait trait)
			{
				return StorageManager.DataExtractor!.GetTraitValue(new
				TraitDataKey(trait.Name, RepetitiveId.None, plotKey));
			}
			return new ValueTask<string>(string.Empty);
		}

		public void NotifyPlotsInvalidated(params PlotKey[] invalidatedPlots)
		{
			PlotInvalidated?.Invoke(this, new SpatialPlotInvalidatedEventArgs(invalidatedPlots));
		}
		public void NotifyMapInvalidated()
		{
			MapInvalidated?.Invoke(this, new SpatialMapInvalidatedEventArgs());
		}
		private void GetNextList()
		{
			// Old next plots are repainted first so their highlight is cleared before the new list
			// is marked.
			if (_nextPlots != null && _nextPlots.Count > 0)
			{
				NotifyPlotsInvalidated(_nextPlots.Select(plot => new PlotKey(plot)).ToArray());
			}
			if (Navigator is not null)
			{
				_currentCollectorPiece = Navigator.CurrentCollectorPiece;
				if (Navigator.PeekNextCollectorPiece() is { } nextCollector)
				{
					// Replaced only when a next piece exists; if none is peeked, the previous list
					// stays.
					_nextPlots = nextCollector.Collectors;
					if (_nextPlots != null && _nextPlots.Count > 0)
					{
						NotifyPlotsInvalidated(_nextPlots.Select(plot => new PlotKey(plot)).ToArray());
					}
				}
			}
		}
		private void OnCollectorPieceChanged(object sender, CurrentCollectorPieceChangedEventArgs e)
		{
			// The previous piece's plots are repainted to drop the current-collector border,
			// falling back to the piece stored at the last GetNextList when the event has no
			// Previous; nothing is repainted here while _nextPlots is null.
			if (_nextPlots != null)
			{
				if (e.Previous != null)
				{
					var prevPlotKeys = e.Previous.Collectors.Select(plot => new PlotKey(plot)).ToArray();
					NotifyPlotsInvalidated(prevPlotKeys);
				}
				else
				{
					if (_currentCollectorPiece != null)
					{
						var collectors = _currentCollectorPiece.Collectors.Select(plot => new PlotKey(plot)).ToArray();
						NotifyPlotsInvalidated(collectors);
					}
				}
			}
			GetNextList();
		}
		private void OnColorPaletteChanged(object? sender, System.EventArgs e)
		{
			_legendViewModel?.CreateLegend();
			NotifyMapInvalidated();
		}
		private void OnCurrentEditorChanged(object? sender, CurrentEditorChangedEventArgs e)
		{
			// Both the old and the new editor plot are repainted; with neither present, the event
			// still fires with an empty array.
			var list = new List<PlotKey>();
			if (e.Previous != null)
			{
				list.Add(e.Previous.ViewModel.TraitDataKey.PlotKey);
			}
			if (e.Current != null)
			{
				list.Add(e.Current.ViewModel.TraitDataKey.PlotKey);
			}
			NotifyPlotsInvalidated(list.ToArray());
		}
		private void OnNavigateBack(object? sender, EventArgs e)
		{
			NotifyMapInvalidated();
		}
		private void OnSettingsChanged(object sender, EventArgs e)
		{
			_legendViewModel?.CreateLegend();
			NotifyMapInvalidated();
		}
		private void OnTemplateChanged(object? sender, TemplateChangedEventArgs e)
		{
			_legendViewModel?.CreateLegend();
			NotifyMapInvalidated();
		}
		private void OnTraitDataChanged(object? sender, PlotDataChangedEventArgs<TraitDataKey> e)
		{
			// Only the plot whose trait data changed is repainted, passed as a single params
			// entry.
			NotifyPlotsInvalidated(e.DataKey.PlotKey);
		}
	}
}
