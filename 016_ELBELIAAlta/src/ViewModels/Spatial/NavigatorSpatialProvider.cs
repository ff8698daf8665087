/*
 * Supplies the per-plot styles, text and legend for a map view driven by a navigator's sequence of
 * collector pieces. When a navigator is given, it highlights the observer plot, the current piece
 * and the next piece in shades of green, and uses Tan where stored data exists. Without a
 * navigator, styling is handed to a GridSpatial that is built the first time a style is requested.
 * Plot moves, text-provider invalidations and navigator swaps are turned into PlotInvalidated or
 * MapInvalidated events for the view. _previousPlots and _nextPlots are kept so that a move
 * repaints both the old and the new highlighted plots.
 */
using DotNext.Threading;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Mvvm;
using DorneBex.Wpf;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Windows.Media;

namespace ELBELIA.Alta.ViewModels.Spatial;

public sealed class NavigatorSpatialProvider : ISpatialProvider
{
  #region Private Fields

  /// <summary>
  /// Assigned only when no navigator is given. The factory runs on the first GetPlotStyle call, and
  /// later calls await that same GridSpatial.
  /// </summary>
  private readonly AsyncLazy<GridSpatial> _defaultProvider;
  private readonly INavigator _navigator;
  private readonly INavigatorChangeWatcher _navigatorChangeWatcher;
  private readonly IMapStorageAccess _storageAccess;
  private readonly SubMapContext _subMapContext;
  private readonly NavigationSequenceTextProvider _textProvider;
  private readonly IAsyncDispatcher _dispatcher;
  private MapProjectContext? _mapContext;
  /// <summary>
  /// Collectors of the piece after the current one. GetNextPlots refreshes this at construction and
  /// on every plot change.
  /// </summary>
  private IReadOnlyList<PlotPosition>? _nextPlots;
  /// <summary>
  /// The piece that was current at the last plot change. It is remembered so the next change can
  /// repaint its plots back to their normal style.
  /// </summary>
  private ICollectorPiece? _previousPlots;

  #endregion

  #region Public Constructors

  public NavigatorSpatialProvider
  (
    IMapStorageAccess storageAccess,
    INavigator navigator,
    INavigatorChangeWatcher navigatorChangeWatcher,
    NavigationSequenceTextProvider navigationSequenceTextProvider,
    IAsyncDispatcher dispatcher,
    ILoggerFactory loggerFactory
  )
  {
    // loggerFactory is used only by the GridSpatial factory, but it is checked here whether or not
    // a navigator exists.
    ArgumentNullException.ThrowIfNull(loggerFactory);
    _textProvider = navigationSequenceTextProvider;
    _dispatcher = dispatcher ?? throw new ArgumentNullException(
      nameof(dispatcher));
    _storageAccess = storageAccess ?? throw new ArgumentNullException(
      nameof(storageAccess));
    _navigator = navigator;
    _navigatorChangeWatcher = navigatorChangeWatcher ?? throw new ArgumentNullException(nameof(navigatorChangeWatcher));
    // The parameter has already passed the null check above, so a null storageAccess throws
    // ArgumentNullException rather than failing here.
    _subMapContext = storageAccess.MapContext.SubMapContext;

    _textProvider.PlotsInvalidated += OnTextPlotsInvalidated;

    // With a navigator, styles come from the navigation sequence below. Without one,
    // _defaultProvider produces them.
    if (_navigator is not null)
    {
      _navigator.PlotChanged += OnPlotChanged;
      _previousPlots = _navigator.CurrentCollectorPiece;
      _navigator.CurrentCollectorPieceChanged += OnCollectorPieceChanged;
    }
    else
    {
      _defaultProvider = new AsyncLazy<GridSpatial>(
        (_) => GridSpatial.Create(
          _storageAccess,
          new GridPlotText(_storageAccess),
          navigator,
          dispatcher,
          loggerFactory));
    }

    _navigatorChangeWatcher.NavigatorChanged += WhenNavigatorChanges;
    // Seeds _nextPlots so that the first render already highlights the upcoming piece.
    GetNextPlots();
  }

  #endregion

  #region Public Properties

  public static Color CurrentObserverPlotBrush { get; } = Colors.Green;


  /// <summary>
  /// Read from storage once and cached on first access.
  /// </summary>
  public MapProjectContext MapContext => _mapContext ??= _storageAccess.MapContext;

  #endregion

  #region Public Events

  public event EventHandler<SpatialMapInvalidatedEventArgs>? MapInvalidated;

  public event EventHandler<SpatialPlotInvalidatedEventArgs>? PlotInvalidated;

  #endregion

  #region Public Methods

  public async Task Load()
  {
    if (_textProvider != null)
    {
      await _textProvider.Reset().ConfigureAwait(false);
    }
  }

  #endregion

  #region Public Properties

  public ISpatialLegendViewModel? Legend
  {
    get
    {
      // Without a navigator, the legend falls back to SelectedIdList ordering.
      var navigationOrder = _navigator?.NavigationOrder
                              ?? NavigationOrder.SelectedIdList;

      return new NavigationSpatialLegendViewModel(
        MapContext,
        _navigator is not null,
        navigationOrder,
        _dispatcher);
    }
  }


  public ISpatialSettingsViewModel? Settings => null;

  #endregion

  #region Public Methods

  public void Dispose()
  {
    if (_navigator is not null)
    {
      _navigator.PlotChanged -= OnPlotChanged;
      _navigator.CurrentCollectorPieceChanged -= OnCollectorPieceChanged;
    }
  }


  public Tuple<string, string> GetDisplayPlot(
    PlotKey plotKey
  )
  {
    return SpatialProvider.GetDisplayPlot(
      plotKey,
      MapContext,
      _storageAccess.PlotDisplayConverter);
  }


  /// <summary>
  /// Style precedence, first match wins: outside the sub-map, current observer plot, current
  /// collector piece, next piece, no stored data, data present. Highlighted plots switch to a Tan
  /// background once a sequence number exists for them, and their border keeps the highlight color.
  /// In serpentine maps, even rows use a separate palette so that alternating passes can be told
  /// apart.
  /// </summary>
  public async ValueTask<SpatialStyle> GetPlotStyle(PlotKey plotKey)
  {
    if (_navigator is null)
    {
      var gridProvider = await _defaultProvider
        .WithCancellation(CancellationToken.None)
        .ConfigureAwait(false);

      return await gridProvider.GetPlotStyle(plotKey).ConfigureAwait(false);
    }

    if (GridSpatial.IsOutSideSubMap(plotKey, _subMapContext))
    {
      return SpatialStyle.OutsideSubmap;
    }

    var position = new PlotPosition(plotKey.PlotRange, plotKey.PlotRow);
    // A plot counts as having data when cached storage returns any latest sequence number for it
    // under the navigator's current order.
    var hasData = await _storageAccess.CachedStorage
      .GetLatestSequenceNumber(plotKey, _navigator.NavigationOrder)
      .ConfigureAwait(false) is not null;

    if (_navigator.CurrentObserverPlot == position)
    {
      var background = hasData ? Colors.Tan : CurrentObserverPlotBrush;

      return new SpatialStyle(Brushes.White, background)
      {
        BorderBrush = CurrentObserverPlotBrush,
        BorderThickness = 4
      };
    }

    if (_navigator.CurrentCollectorPiece?.Collectors.Contains(position) == true)
    {
      // For example, in a serpentine map a collector plot on row 4 gets a DarkGreen border, while
      // one on row 5 gets ForestGreen.
      if (MapContext.MapType == MapType.Serpentine && position.Row % 2 == 0)
      {
        var background = hasData ? Colors.Tan : Colors.DarkGreen;

        return new SpatialStyle(Brushes.White, background)
        {
          BorderBrush = Colors.DarkGreen,
          BorderThickness = 4
        };
      }
      else
      {
        var background = hasData ? Colors.Tan : Colors.ForestGreen;

        return new SpatialStyle(Brushes.White, background)
        {
          BorderBrush = Colors.ForestGreen,
          BorderThickness = 4
        };
      }
    }

    if (_nextPlots is not null && _nextPlots.Contains(position))
    {
      var background = hasData ? Colors.Tan : Colors.LightGreen;

      return new SpatialStyle(Brushes.DimGray, background)
      {
        BorderBrush = Colors.LightGreen,
        BorderThickness = 4
      };
    }

    // For a plot with no data, text that does not parse as an integer marks it red (IndianRed on
    // white for even serpentine rows). Numeric text falls through to the gray style below.
    if (!hasData)
    {
      if (_textProvider is not null)
      {
        var plotText = await _textProvider
          .GetPlotText(plotKey)
          .ConfigureAwait(false);

        if (int.TryParse(plotText, out _) is false)
        {
          if (MapContext.MapType == MapType.Serpentine && position.Row % 2 == 0)
          {
            return new SpatialStyle(
              background: Brushes.White,
              foreground: Colors.IndianRed);
          }
          else
          {
            return new SpatialStyle(
              background: Brushes.Red,
              foreground: Colors.White);
          }
        }
      }

      if (MapContext.MapType == MapType.Serpentine && position.Row % 2 == 0)
      {
        return new SpatialStyle(
          background: Brushes.White,
          foreground: Colors.IndianRed);
      }
      else
      {
        return new SpatialStyle(
          background: Brushes.DimGray,
          foreground: Colors.White);
      }
    }

    // Plots with data get a Tan foreground, darkened on even serpentine rows so the color stands
    // out on a white background.
    if (MapContext.MapType == MapType.Serpentine && position.Row % 2 == 0)
    {
      return new SpatialStyle(
        background: Brushes.White,
        foreground: Colors.Tan.DarkenColor());
    }
    else
    {
      return new SpatialStyle(Brushes.Black, Colors.Tan);
    }
  }


  /// <summary>
  /// Returns an empty string instead of null when there is no text provider.
  /// </summary>
  public async ValueTask<string?> GetPlotText(PlotKey plotKey)
  {
    return _textProvider is not null
      ? await _textProvider.GetPlotText(plotKey).ConfigureAwait(false)
      : string.Empty;
  }


  public void NotifyPlotsInvalidated(params PlotKey[] invalidatedPlots)
  {
    PlotInvalidated?.Invoke(this, new SpatialPlotInvalidatedEventArgs(invalidatedPlots));
  }


  public void NotifyMapInvalidated()
  {
    MapInvalidated?.Invoke(this, new SpatialMapInvalidatedEventArgs());
  }

  #endregion

  #region Private Methods

  private void GetNextPlots()
  {
    if (_navigator is not null)
    {
      var nextPiece = _navigator.PeekNextCollectorPiece();
      _nextPlots = nextPiece?.Collectors;
    }
  }


  /// <summary>
  /// Only location changes repaint the whole map. Other piece changes rely on OnPlotChanged to
  /// repaint the affected plots.
  /// </summary>
  private void OnCollectorPieceChanged(
    object? sender,
    CurrentCollectorPieceChangedEventArgs e)
  {
    if (e.IsLocationChange)
    {
      NotifyMapInvalidated();
    }
  }


  [Localizable(false)]
  private void OnPlotChanged(object? sender, PlotChangedEventArgs e)
  {
    // The next plots are refreshed before the key list is built, so the invalidation covers the
    // newly upcoming piece.
    GetNextPlots();

    if (_navigator.CurrentCollectorPiece is not null)
    {
      // Previous, current and next pieces are gathered into one list. A plot that appears in more
      // than one piece is listed more than once and passed on as is.
      var plotKeys = new List<PlotKey>();

      if (_previousPlots is not null)
      {
        plotKeys.AddRange(_previousPlots.Collectors
          .Select((plot) => new PlotKey(plot.Range, plot.Row)).ToList());
      }

      plotKeys.AddRange(_navigator.CurrentCollectorPiece.Collectors
         .Select((plot) => new PlotKey(plot.Range, plot.Row)));

      if (_nextPlots is not null)
      {
        plotKeys.AddRange(_nextPlots.Select(
          (plot) => new PlotKey(plot.Range, plot.Row)));
      }

      NotifyPlotsInvalidated(plotKeys.ToArray());
    }

    // Updated even when the current piece is null, so the next change repaints only pieces seen
    // from this point on.
    _previousPlots = _navigator.CurrentCollectorPiece;
  }


  private void OnTextPlotsInvalidated(object? sender, SpatialPlotInvalidatedEventArgs e)
  {
    // Copies the forwarded keys into a new array for the params call.
    NotifyPlotsInvalidated([.. e.InvalidatedPlots]);
  }


  private void WhenNavigatorChanges(object? sender, EventArgs e)
  {
    NotifyMapInvalidated();
  }

  #endregion
}
