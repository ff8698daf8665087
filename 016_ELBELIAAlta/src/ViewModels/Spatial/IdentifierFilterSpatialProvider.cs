/*
 * Colors map plots by an identifier filter. The settings pick an identifier, a comparison and a
 * filter value. Plots that pass keep the style of a lazily built inner provider with a green
 * border added; all others are drawn plain white. For the standard plot id identifier, matching is
 * computed per plot from its range and row in StdPlotMatches. For other identifiers,
 * GetFilteredPlots queries cached storage once and keeps the matching keys in _filteredPlots,
 * which GetPlotStyle and GetPlotText then test. A settings change reruns the query and redraws the
 * map, and invalidation events from the inner provider are re-raised as this provider's own.
 */
using System.ComponentModel;
using System.Windows.Media;
using DotNext.Threading;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Spatial;

/// <summary>
///     Implements the <see cref="ISpatialProvider"/> interface for a plot color filter.
/// </summary>
public class IdentifierFilterSpatialProvider : ViewModelBase, ISpatialProvider, IDisposable
{
	/// <summary>
	/// Each instance holds its own settings, which StdPlotMatches reads.
	/// </summary>
	private IdentifierFilterSettingsViewModel? _settings;
	/// <summary>
	/// Inner style provider, built on its first await. It is a custom trait colour provider when
	/// the template defines custom traits, and a grid provider otherwise.
	/// </summary>
	private readonly AsyncLazy<ISpatialProvider> _customTraitColorProvider;
	private readonly IAsyncDispatcher _dispatcher;
	private readonly Microsoft.Extensions.Logging.ILoggerFactory? _loggerFactory;
	private readonly INavigator _navigator;
	private readonly INoteTakingNavigator _noteTakingNavigator;
	private readonly IMapStorageAccess _storageAccess;
	private readonly ITemplateContext _templateContext;
	private readonly IViewModelLocator _viewModelLocator;
	/// <summary>
	/// Keys of plots that matched the last identifier query. While it is null, every
	/// non-standard-id plot is treated as unmatched. It keeps its previous value when a query is
	/// skipped or throws.
	/// </summary>
	private IReadOnlyList<PlotKey>? _filteredPlots;


	public IdentifierFilterSpatialProvider(IMapStorageAccess mapStorageAccess,
										   INavigator navigator,
										   INoteTakingNavigator noteTakingNavigator,
										   ITemplateContext templateContext,
										   IViewModelLocator viewModelLocator,
										   IAsyncDispatcher dispatcher,
										   Microsoft.Extensions.Logging.ILoggerFactory? loggerFactory)
		: base(loggerFactory)
	{
		_storageAccess = mapStorageAccess ?? throw new ArgumentNullException(nameof(mapStorageAccess));
		_navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
		_noteTakingNavigator = noteTakingNavigator ?? throw new ArgumentNullException(nameof(noteTakingNavigator));
		_templateContext = templateContext ?? throw new ArgumentNullException(nameof(templateContext));
		_viewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
		_dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
		_loggerFactory = loggerFactory;

		// Subscribing here makes every settings change rerun the filter query. The Settings
		// property only builds a new instance if this field is null.
		_settings = new IdentifierFilterSettingsViewModel(_storageAccess, dispatcher, loggerFactory);
        _settings.SettingsChanged += OnFilterSettingsChanged;

        _customTraitColorProvider = new AsyncLazy<ISpatialProvider>(async (_) =>
                                                                    {
                                                                        var customTraits = _templateContext.CustomTraits;
                                                                        
                                                                        ISpatialProvider target;
			                                                            if (customTraits != null && customTraits.Count > 0)
			                                                            {
				                                                            target = new CustomTraitColorsProvider(_storageAccess,
				                                                                _viewModelLocator.GetViewModel<CustomTraitColorsSettingsViewModel>(MelbevoViewContext.Harvest),
					                                                            _navigator,
					                                                            _noteTakingNavigator,
					                                                            _templateContext,
					                                                            _dispatcher);
			                                                            }
			                                                            else {
				                                                            target =
					                                                            await GridSpatial.Create(_storageAccess,
						                                                            new GridPlotText(_storageAccess),
						                                                            _navigator,
						                                                            _dispatcher,
						                                                            _loggerFactory).ConfigureAwait(false);
			                                                            }
			                                                            
			                                                            // These subscriptions happen inside the factory, so
			                                                            // they are made once, when the lazy value is first
			                                                            // created.
			                                                            target.MapInvalidated += OnStyleProviderMapInvalidated;
			                                                            target.PlotInvalidated += OnStyleProviderPlotInvalidated;
			                                                            
			                                                            // The filtered list is refreshed before the inner
			                                                            // provider is handed out, so the first styles use
			                                                            // current matches.
			                                                            await GetFilteredPlots().ConfigureAwait(false);
			                                                            
                                                                        return target;
                                                                    },
													                false);
    }

	#region Implementation of ISpatialProvider

	/// <inheritdoc />
	public event EventHandler<SpatialMapInvalidatedEventArgs>? MapInvalidated;
	
	/// <inheritdoc />
	public event EventHandler<SpatialPlotInvalidatedEventArgs>? PlotInvalidated;

	/// <inheritdoc />
	public Task Load()
	{
		// Load only runs the filter query. The inner provider is not built until GetPlotStyle is
		// first reached for a matching plot.
		return GetFilteredPlots();
	}

	/// <inheritdoc />
	public ISpatialLegendViewModel? Legend =>
		_customTraitColorProvider.IsValueCreated
			? _customTraitColorProvider.Value?.Value.Legend
			: null;

	/// <inheritdoc />
	public ISpatialSettingsViewModel Settings => _settings ??= new IdentifierFilterSettingsViewModel(_storageAccess,
		_dispatcher,
		_loggerFactory);

	/// <inheritdoc />
	public Tuple<string, string> GetDisplayPlot(PlotKey plotKey)
	{
		var mapContext = _storageAccess.MapContext;
		var result = SpatialProvider.GetDisplayPlot(plotKey, mapContext, _storageAccess.PlotDisplayConverter);
		return result;
	}

	/// <inheritdoc />
	public async ValueTask<SpatialStyle> GetPlotStyle(PlotKey plotKey)
	{
		// Standard plot ids need no stored list. The id is computed from the plot's range and row
		// and tested directly against the filter.
		if (_settings.SelectedIdentifier?.Name == ReservedIdentifiers.StandardPlotIdIdentifier.Name)
		{
			var std = _storageAccess.PlotDisplayConverter.CalculateStandardPlotId(
				new PlotPosition(plotKey.PlotRange, plotKey.PlotRow));

			if (!StdPlotMatches(std))
			{
				// Non-matching plots get white fill and white border, so they fade from view
				// instead of being hidden.
				return new SpatialStyle(Brushes.White, Colors.White);
			}
		}
		else if (_filteredPlots == null || !_filteredPlots.Contains(plotKey))
		{
			return new SpatialStyle(Brushes.White, Colors.White);
		}

		SpatialStyle result;
		var legendWasCreated = _customTraitColorProvider.IsValueCreated;
		// Awaiting the lazy value builds the inner provider on the first call; later calls reuse
		// the same instance.
		var provider = await _customTraitColorProvider.WithCancellation(CancellationToken.None).ConfigureAwait(false);
		// The legend reports null until the lazy value is created, so bindings are told it may
		// have changed once it exists.
		if (!legendWasCreated)
		{
			OnPropertyChanged(nameof(Legend));
		}
		// The inner provider supplies the fill. The green border with thickness 3 is laid over it
		// to mark the plot as a match.
		result = await provider.GetPlotStyle(plotKey).ConfigureAwait(false);
		result.BorderBrush = Colors.Green;
		result.BorderThickness = 3;

		return result;
	}

	/// <inheritdoc />
	public async ValueTask<string?> GetPlotText(PlotKey plotKey)
	{
		// For a non-standard identifier with a query result, matching plots show their stored
		// identifier value and all other plots show nothing. If _filteredPlots is null, control
		// falls through and returns an empty string.
		if (_filteredPlots != null && _settings.SelectedIdentifier?.Name != ReservedIdentifiers.StandardPlotIdIdentifier.Name)
		{
			if (!string.IsNullOrWhiteSpace(_settings.SelectedIdentifier?.Name))
			{
				if (_filteredPlots.Contains(plotKey))
				{
					var id = await _storageAccess.DataExtractor.GetIdentifierValue(
									new IdentifierDataKey(_settings.SelectedIdentifier.Name, plotKey),
									StringFilterComparison.Equals)
				.ConfigureAwait(false);
					return id;
				}

				return string.Empty;
			}
		}
		
		// For the standard id, the computed id is shown only when it passes the filter.
		if (_settings.SelectedIdentifier?.Name == ReservedIdentifiers.StandardPlotIdIdentifier.Name)
		{
			var std = _storageAccess.PlotDisplayConverter.CalculateStandardPlotId(
				new PlotPosition(plotKey.PlotRange, plotKey.PlotRow));

			if (StdPlotMatches(std))
			{
				return std.ToString(System.Globalization.CultureInfo.CurrentCulture);
			}
		}
			
		return string.Empty;
	}

	#endregion

	/// <summary>
	///     Fires the <see cref="PlotInvalidated">PlotInvalidated event</see>.
	/// </summary>
	public void NotifyPlotsInvalidated(params PlotKey[] invalidatedPlots)
	{
		PlotInvalidated?.Invoke(this,
								new SpatialPlotInvalidatedEventArgs(invalidatedPlots));
	}
	
	/// <summary>
	///     Fires the <see cref="MapInvalidated">MapInvalidated event</see>.
	/// </summary>
	public void NotifyMapInvalidated()
	{
		MapInvalidated?.Invoke(this,
							   new SpatialMapInvalidatedEventArgs());
	}

	/// <summary>
	/// Both the comparison and the filter value come from this instance's settings.
	/// </summary>
	private bool StdPlotMatches(int id)
	{
		// Matching works on the id's text. For example, id 1203 matches Contains "20" but does not
		// match Equals "20". Any other comparison value throws, and that exception reaches
		// GetPlotStyle or GetPlotText.
		var idText = id.ToString(System.Globalization.CultureInfo.CurrentCulture);
		
		switch (_settings.SelectedFilterComparison)
		{
			case StringFilterComparison.Equals:
				if (idText.Equals(_settings.FilterValue))
				{
					return true;
				}
				break;
			case StringFilterComparison.Contains:
				if (idText.Contains(_settings.FilterValue))
				{
					return true;
				}
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}

		return false;
	}

	[Localizable(false)]
	private async Task GetFilteredPlots()
	{
		// Standard-id matching is done per plot, so nothing is queried; the map is just redrawn.
		if (_settings.SelectedIdentifier?.Name == ReservedIdentifiers.StandardPlotIdIdentifier.Name)
		{
			NotifyMapInvalidated();
			return;
		}
		if (_settings == null)
		{
			var message = string.Format(System.Globalization.CultureInfo.InvariantCulture,
										"GetFilteredPlots called with _settings null. {0}",
										Environment.StackTrace);
			Logger.LogInformation(message);
			return;
		}
		if (_storageAccess == null)
		{
			var message = string.Format(System.Globalization.CultureInfo.InvariantCulture,
										"GetFilteredPlots called with _storageAccess null. {0}",
										Environment.StackTrace);
			Logger.LogInformation(message);
			return;
		}
		// If no identifier is selected or the filter value is empty, the method returns without a
		// redraw and leaves _filteredPlots as it was.
		if (_settings.SelectedIdentifier == null || string.IsNullOrEmpty(_settings.FilterValue))
		{
			return;
		}
		if (_settings.SelectedFilterComparison.Equals(StringFilterComparison.Contains) &&
			string.IsNullOrEmpty(_settings.FilterValue))
		{
			return;
		}
		try
		{
			if (!string.IsNullOrWhiteSpace(_settings.SelectedIdentifier?.Name))
			{
				// The list is replaced only when the query succeeds. An InvalidOperationException
				// is logged, the old list is kept, and the map is still redrawn.
				_filteredPlots = await _storageAccess.CachedStorage.FindPlotsByStringIdentifier(
																	_settings.SelectedIdentifier.Name,
																	_settings.FilterValue,
																	_settings.SelectedFilterComparison)
														   .ConfigureAwait(false);
			}
		}
		catch (InvalidOperationException invalidOperationException)
		{
			Logger.LogError(invalidOperationException, "Error findPlotsByStringIdentifier screwed up!");
		}

		// The map is redrawn so every plot's style and text are re-read against the updated list.
		NotifyMapInvalidated();
	}

	/// <summary>
	/// The query runs inside e.HandleAsync, so its work is handled through the event arguments
	/// rather than left as a bare await in an async void handler.
	/// </summary>
	private async void OnFilterSettingsChanged(object? sender, AsyncEventArgs e)
	{
		await e.HandleAsync(async () =>
							{
								await GetFilteredPlots().ConfigureAwait(false);
							})
			   .ConfigureAwait(false);
	}

	private void OnStyleProviderMapInvalidated(object? sender,
											   SpatialMapInvalidatedEventArgs e)
	{
        NotifyMapInvalidated();
	}

	private void OnStyleProviderPlotInvalidated(object? sender,
												SpatialPlotInvalidatedEventArgs e)
	{
        // The keys are copied into an array to fit the params signature of NotifyPlotsInvalidated.
        NotifyPlotsInvalidated(e.InvalidatedPlots.ToArray());
	}
}
