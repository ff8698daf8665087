/*
 * Styles and labels plots for a note-taking screen that walks a navigation sequence. GetPlotStyle
 * checks the sub-map boundary, the observer plot, the current and next collector pieces, then
 * whether custom trait data exists, and finally whether the plot belongs to the navigation
 * sequence. Collector-piece changes and editor changes repaint only the plots involved, while
 * selected-id changes and navigator swaps repaint the whole map. GetNextList keeps _nextPlots
 * current and invalidates both the old and the new next piece so the highlight moves with it.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Mvvm;
using DorneBex.Wpf;
using Microsoft.Extensions.Logging;
using System.Windows.Media;

namespace ELBELIA.Alta.ViewModels.Spatial;

public sealed class NoteTakingNavigationSequenceProvider : ISpatialProvider
{
  #region Private Fields

  private readonly IIdentifierContext _identifierContext;
  private readonly IAsyncDispatcher _dispatcher;
  private readonly ILogger _logger;
  private readonly IMapStorageAccess _mapStorageAccess;
  private readonly NavigationSequenceTextProvider _navigationTextProvider;
  private readonly INavigator? _navigator;
  private readonly INavigatorChangeWatcher _navigatorChangeWatcher;
  private readonly INoteTakingNavigator _noteTakingNavigator;
  /// <summary>
  /// Collectors of the upcoming piece, replaced each time the current collector piece changes.
  /// </summary>
  private IReadOnlyList<PlotPosition>? _nextPlots;

  #endregion

  #region Public Constructors

  public NoteTakingNavigationSequenceProvider
  (
    IMapStorageAccess mapStorageAccess,
    INavigator? navigator,
    INoteTakingNavigator noteTakingNavigator,
    INavigatorChangeWatcher navigatorChangeWatcher,
    IIdentifierContext identifierContext,
    IAsyncDispatcher dispatcher,
    ILogger<NoteTakingNavigationSequenceProvider> logger
  )
  {
    _navigatorChangeWatcher = navigatorChangeWatcher
      ?? throw new ArgumentNullException(nameof(navigatorChangeWatcher));
    _mapStorageAccess = mapStorageAccess
      ?? throw new ArgumentNullException(nameof(mapStorageAccess));
    _navigator = navigator
      ?? throw new ArgumentNullException(nameof(navigator));
    _noteTakingNavigator = noteTakingNavigator
      ?? throw new ArgumentNullException(nameof(noteTakingNavigator));
    _identifierContext = identifierContext
      ?? throw new ArgumentNullException(nameof(identifierContext));
    _dispatcher = dispatcher
      ?? throw new ArgumentNullException(nameof(dispatcher));
    _logger = logger
      ?? throw new ArgumentNullException(nameof(logger));
    // Every subscription made here except the NavigatorChanged one is removed again in Dispose.
    _navigatorChangeWatcher.NavigatorChanged += WhenNavigatorChanges;

    if (_navigator is not null)
    {
      _navigator.CurrentCollectorPieceChanged += OnCollectorPieceChanged;
    }

    _identifierContext.SelectedIdChanged += OnSelectedIdsChanged;
    _noteTakingNavigator.CurrentEditorChanged += OnCurrentEditorChanged;
    // At this point nothing has subscribed to PlotInvalidated yet, so this call only seeds
    // _nextPlots. It does not read _navigationTextProvider, which is assigned just after.
    GetNextList();
    _navigationTextProvider = new NavigationSequenceTextProvider(
      mapStorageAccess,
      navigator);
  }

  #endregion

  #region Public Methods

  public void Dispose()
  {
    if (_navigator is not null)
    {
      _navigator.CurrentCollectorPieceChanged -= OnCollectorPieceChanged;
    }

    _identifierContext.SelectedIdChanged -= OnSelectedIdsChanged;
    _noteTakingNavigator.CurrentEditorChanged -= OnCurrentEditorChanged;
    _navigatorChangeWatcher.NavigatorChanged -= WhenNavigatorChanges;
  }


  public event EventHandler<SpatialPlotInvalidatedEventArgs>? PlotInvalidated;


  public Task Load()
  {
    return Task.CompletedTask;
  }


  public event EventHandler<SpatialMapInvalidatedEventArgs>? MapInvalidated;


  public ISpatialLegendViewModel? Legend
  {
    get
    {
      return new NavigationSpatialLegendViewModel(
       _mapStorageAccess.MapContext,
       _navigator is not null,
       _navigator.NavigationOrder,
       _dispatcher);
    }
  }


  /// <summary>
  /// Highlight styles here do not depend on stored data and carry no border, unlike the navigator
  /// provider's styles. The observer-plot style uses that provider's shared green.
  /// </summary>
  public async ValueTask<SpatialStyle> GetPlotStyle(PlotKey plotKey)
  {
    if (GridSpatial.IsOutSideSubMap(plotKey,
      _mapStorageAccess.MapContext.SubMapContext))
    {
      return SpatialStyle.OutsideSubmap;
    }

    var position = new PlotPosition(plotKey.PlotRange, plotKey.PlotRow);

    if (_navigator?.CurrentObserverPlot == position)
    {
      return new SpatialStyle(
        Brushes.White,
        NavigatorSpatialProvider.CurrentObserverPlotBrush);
    }

    if (_navigator is not null
      && _navigator.CurrentCollectorPiece?.Collectors.Contains(position) == true)
    {
      if (_mapStorageAccess.MapContext.MapType == MapType.Serpentine
        && position.Row % 2 == 0)
      {
        return new SpatialStyle(
          Brushes.White,
          Colors.DarkGreen);
      }
      else
      {
        return new SpatialStyle(
          Brushes.White,
          Colors.ForestGreen);
      }
    }

    // Next-piece plots get a LightGreen highlight that keeps the same colors in every row.
    if (_nextPlots is not null && _nextPlots.Contains(position))
    {
      return new SpatialStyle(
              Brushes.DimGray,
              Colors.LightGreen);
    }

    // Any custom trait data stored under RepetitiveId.None gives the plot the observations-only
    // color.
    var hasCustom = await _mapStorageAccess.CachedStorage
     .HasCustomTraitData(plotKey, RepetitiveId.None).ConfigureAwait(false);

    if (hasCustom)
    {
      if (_mapStorageAccess.MapContext.MapType == MapType.Serpentine &&
        position.Row % 2 == 0)
      {
        return new SpatialStyle(
          background: Brushes.White,
          foreground: SpatialStyleMaker.CombineObservationsOnlyColor
            .DarkenColor()
        );
      }
      else
      {
        return new SpatialStyle(
        background: Brushes.White,
          foreground: SpatialStyleMaker.CombineObservationsOnlyColor
        );
      }
    }
    else
    {
      // Plots outside the navigation sequence are marked red and those inside dim gray. Even
      // serpentine rows use FillerOnlyColor on white instead.
      var foreground = _navigationTextProvider.IsPlotInNavigationSequence(plotKey)
        ? Brushes.DimGray
        : Brushes.Red;

      if (_mapStorageAccess.MapContext.MapType == MapType.Serpentine &&
        position.Row % 2 == 0)
      {
        return new SpatialStyle(
          background: Brushes.White,
          foreground: SpatialStyleMaker.FillerOnlyColor);
      }
      else
      {
        return new SpatialStyle(foreground, Colors.White);
      }
    }
  }


  public async ValueTask<string?> GetPlotText(PlotKey plotKey)
  {
    var text = await _navigationTextProvider.GetPlotText(plotKey)
      .ConfigureAwait(false);

    return text;
  }


  public Tuple<string, string> GetDisplayPlot(PlotKey plotKey)
  {
    return SpatialProvider.GetDisplayPlot(
      plotKey,
      _mapStorageAccess.MapContext,
      _mapStorageAccess.PlotDisplayConverter);
  }


  public void NotifyPlotsInvalidated(params PlotKey[] invalidatedPlots)
  {
    PlotInvalidated?.Invoke(this, new SpatialPlotInvalidatedEventArgs(invalidatedPlots));
  }


  public ISpatialSettingsViewModel? Settings { get; }


  public void NotifyMapInvalidated()
  {
    MapInvalidated?.Invoke(this, new SpatialMapInvalidatedEventArgs());
  }

  #endregion

  #region Private Methods

  /// <summary>
  /// The old next plots are invalidated first so they lose their highlight. Then the next piece is
  /// peeked, and its plots are invalidated so they gain it. A null or empty list raises nothing.
  /// </summary>
  private void GetNextList()
  {

    if (_nextPlots is not null && _nextPlots.Count > 0)
    {
      NotifyPlotsInvalidated(_nextPlots.Select(
        (plot) => new PlotKey(plot)).ToArray());
    }

    if (_navigator is not null)
    {
      var nextPiece = _navigator.PeekNextCollectorPiece();
      _nextPlots = nextPiece?.Collectors;
    }
    else
    {
      _logger.LogWarning("Failed to retrieve next plots in the note taking sequence because there was no Navigator");
      _nextPlots = null;
    }

    if (_nextPlots is not null && _nextPlots.Count > 0)
    {
      NotifyPlotsInvalidated(_nextPlots.Select((plot) => new PlotKey(plot)).ToArray());
    }
  }


  /// <summary>
  /// The previous piece's plots are repainted to drop the current-piece highlight, and then the
  /// next-piece list is refreshed.
  /// </summary>
  private void OnCollectorPieceChanged(object? sender, CurrentCollectorPieceChangedEventArgs e)
  {
    if (e.Previous is not null)
    {
      var previousKeys = e.Previous.Collectors.Select((plot) => new PlotKey(plot)).ToArray();
      NotifyPlotsInvalidated(previousKeys);
    }

    GetNextList();
  }


  /// <summary>
  /// Repaints the plots of the editor being left and the editor being entered. Either may be null,
  /// and when both are null an empty array is still raised.
  /// </summary>
  private void OnCurrentEditorChanged(object? sender, CurrentEditorChangedEventArgs e)
  {
    var plotList = new List<PlotKey>();

    if (e.Previous is not null)
    {
      plotList.Add(e.Previous.ViewModel.TraitDataKey.PlotKey);
    }

    if (e.Current is not null)
    {
      plotList.Add(e.Current.ViewModel.TraitDataKey.PlotKey);
    }

    NotifyPlotsInvalidated(plotList.ToArray());
  }


  /// <summary>
  /// Any change to the selected ids repaints the whole map.
  /// </summary>
  private void OnSelectedIdsChanged(object? sender, EventArgs e)
  {
    NotifyMapInvalidated();
  }


  private void WhenNavigatorChanges(object? sender, EventArgs e)
  {
    NotifyMapInvalidated();
  }

  #endregion
}
