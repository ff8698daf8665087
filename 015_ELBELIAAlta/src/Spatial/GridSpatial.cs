/*
 * Supplies the spatial map view with each plot's fill style, text and display label, and tells it
 * when single plots or the whole map must be redrawn. Plot text and the current attribute live in
 * a GridPlotText. Styles come from trait data when a Trait is selected and from SpatialStyleMaker
 * otherwise, and borders mark the navigator's current and next collector pieces. Storage events
 * and navigator piece changes become PlotInvalidated or MapInvalidated events. Cleanup must be
 * called to detach from those events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using Identifier = ELBELIA.Alta.Map.Identifier;

namespace ELBELIA.Alta.Spatial
{
    public class GridSpatial : ViewModelBase, ISpatialProvider
    {
        private readonly GridPlotText _plotText;
        private readonly SpatialLegendViewModel _spatialLegend;
        private readonly IMapStorageAccess _storageAccess;
        private MapContext _mapContext;
        private SpatialSettingsViewModel _settings;

        public static double TotalTimeGettingPlotStyle;
        public static double TotalTimeGettingSpatialStyle;
        private Template _currentTemplate;
        /// <summary>
        /// Both flags cache what InvalidateTemplate found in the current template and are passed to
        /// SpatialStyleMaker on every style request.
        /// </summary>
        private bool _hasRepetitiveDatasources;
        private bool _hasRepetitiveTraits;

        /// <summary>
        /// Null when no navigator was given; each use below checks for that.
        /// </summary>
        private INavigator _navigator;

        public GridSpatial(IMapStorageAccess storageAccess)
            : this(storageAccess, null, null)
        {
        }

        public GridSpatial(IMapStorageAccess storageAccess, INavigator navigator)
            : this(storageAccess, null, navigator)
        {
        }

        public GridSpatial(IMapStorageAccess storageAccess, GridPlotText plotText)
            : this(storageAccess, plotText, null)
        {
        }

        /// <summary>
        /// The shorter constructors end here, passing null for the parts they lack; a null plotText
        /// is replaced by a new GridPlotText over the same storage.
        /// </summary>
        public GridSpatial(IMapStorageAccess storageAccess, GridPlotText plotText, INavigator navigator)
        {
            if (navigator != null)
            {
                _navigator = navigator;
                _navigator.CurrentCollectorPieceChanged += OnCollectorPieceChanged;
            }

            _plotText = plotText ?? new GridPlotText(storageAccess);
            _storageAccess = storageAccess;

            // _plotText must already be assigned here, because the legend's constructor calls
            // CreateLegend, which reads CurrentAttribute through this instance. The sub-map flag
            // is read once from the storage's map context.
            _spatialLegend = new DefaultSpatialLegendViewModel(this, storageAccess.MapContext,
                                                               storageAccess.MapContext.SubmapContext != null);
            _storageAccess.TemplateChanged += OnTemplateChanged;
            _storageAccess.TraitDataChanged += OnTraitDataChanged;
            _storageAccess.QuickNoteChanged += OnQuickNoteChanged;

            // The template is read before InvalidateTemplate so that the repetitive flags match it
            // from the first style request.
            _currentTemplate = _storageAccess.CachedStorage.AsMapStorage().GetCurrentTemplate();
            InvalidateTemplate();
        }

        private void OnCollectorPieceChanged(object sender, CurrentCollectorPieceChangedEventArgs e)
        {
            // A location change redraws the whole map. Otherwise only the plots of the previous,
            // current and next pieces are redrawn, since theirs are the borders that move.
            if (e.IsLocationChange)
                NotifyMapInvalidated();
            else
            {
                var plotsToInvalidate = new List<PlotKey>();
                if (e.Previous != null)
                    plotsToInvalidate.AddRange(e.Previous.Collectors.Select(item => new PlotKey(item)));

                if (e.Current != null)
                    plotsToInvalidate.AddRange(e.Current.Collectors.Select(item => new PlotKey(item)));

                // Refresh Next Collector Piece
                if (_navigator != null)
                {
                    var nextPiece = _navigator.PeekNextCollectorPiece();
                    if (nextPiece != null)
                        plotsToInvalidate.AddRange(nextPiece.Collectors.Select(plot => new PlotKey(plot)));
                }

                // Distinct drops keys that are equal under PlotKey's equality, so a plot that
                // belongs to two pieces is reported once.
                NotifyPlotsInvalidated(plotsToInvalidate.Distinct().ToArray());
            }
        }

        public event EventHandler<SpatialMapInvalidatedEventArgs> MapInvalidated;

        public event EventHandler<SpatialPlotInvalidatedEventArgs> PlotInvalidated;

        public object CurrentAttribute
        {
            get
            {
                return _plotText != null ? _plotText.CurrentIdentifier : ReservedIdentifiers.RangeRowIdentifier;
            }
            set
            {
                // Both sides are typed object, so this is a reference comparison; assigning the
                // same instance again does nothing.
                if (value == _plotText.CurrentIdentifier) return;

                // The old value is kept only when it is an Identifier, so the check below can tell
                // whether only text changes.
                var oldAttribute = _plotText.CurrentIdentifier as Identifier;
                _plotText.CurrentIdentifier = value;

                // The legend is rebuilt first because its entries depend on whether the attribute
                // is an Identifier, a Trait or absent.
                _spatialLegend.CreateLegend();

                // A change from one Identifier to another leaves the cell colors as they are, so
                // only a text redraw is raised; any change involving a Trait or null redraws the
                // styles as well.
                if (value as Identifier != null && oldAttribute != null)
                {
                    // only the text is changing no need to redraw the cells each time.
                    NotifyMapInvalidated(true);
                }
                else
                {
                    NotifyMapInvalidated();
                }

                // The settings belonged to the previous attribute. The handler is removed so the
                // old view model no longer triggers redraws, and the Settings notification lets
                // the lazy getter build settings for the new attribute.
                if (_settings != null) _settings.SettingsChanged -= WhenSettingsChange;
                _settings = null;

                RaisePropertyChanged(() => Settings);
            }
        }

        public void NotifyMapInvalidated()
        {
            NotifyMapInvalidated(false);
        }

        public void NotifyMapInvalidated(bool textChangeOnly)
        {
            MapInvalidated?.Invoke(this, new SpatialMapInvalidatedEventArgs { TextChangeOnly = textChangeOnly });
        }

        public SpatialLegendViewModel Legend
        {
            get { return _spatialLegend; }
        }

        public MapContext MapContext
        {
            // Cached on first read; a later replacement of the storage's MapContext is not picked
            // up by this property.
            get { return _mapContext ?? (_mapContext = _storageAccess.MapContext); }
        }

        public SpatialSettingsViewModel Settings
        {
            get
            {
                // Built lazily and reused until the attribute changes. Only a repetitive Trait
                // gets settings; for any other attribute this returns null each time.
                if (_settings != null) return _settings;

                if (CurrentAttribute != null)
                {
                    var trait = CurrentAttribute as Trait;
                    if (trait != null && trait.Repetitive)
                    {
                        // get the latest & greatest
                        _settings = _plotText.SpatialSettings = new HeatMapSpatialSettingsViewModel(_storageAccess, trait);
                        // The same instance is also handed to _plotText, whose RepetitiveIds value
                        // GetPlotStyleNow reads as the trait date. Pressing OK in the settings
                        // raises a full map redraw through WhenSettingsChange.
                        _settings.SettingsChanged += WhenSettingsChange;
                    }
                }
                return _settings;
            }
        }

        private void WhenSettingsChange(object sender, EventArgs e)
        {
            NotifyMapInvalidated();
        }

        public static Tuple<string, string> GetDisplayPlot(PlotKey plotKey, MapContext mapContext, PhysicalToDisplayConverter converter)
        {
            // Range and row are clamped into 1..Ranges and 1..Rows before conversion. Example:
            // with 10 ranges and 6 rows, range 12 and row 0 become range 10 and row 1.
            if (plotKey.PlotRange > mapContext.Ranges) plotKey.PlotRange = mapContext.Ranges;
            else if (plotKey.PlotRange < 1) plotKey.PlotRange = 1;
            if (plotKey.PlotRow > mapContext.Rows) plotKey.PlotRow = mapContext.Rows;
            else if (plotKey.PlotRow < 1) plotKey.PlotRow = 1;

            var rowSuffix = string.Empty;
            var displayPlot = converter.CalculateDisplayPosition(new PlotPosition(plotKey.PlotRange, plotKey.PlotRow));
            // On four-row maps the suffix follows the parity of the physical row, not the display
            // row: physical row 4 gets x appended to whatever display row it converts to.
            if (mapContext.MapType == MapType.FourRow && plotKey.PlotRow % 2 == 0) rowSuffix = "x";
            return new Tuple<string, string>(displayPlot.Range.ToString(CultureInfo.InvariantCulture),
                                             displayPlot.Row + rowSuffix);
        }

        public static bool IsOutSideSubMap(PlotKey plotKey, MapContext subMapContext)
        {
            // No sub-map context means no plot is outside. A context that holds its own sub-map is
            // replaced by that inner one before the check, and a null key counts as outside.
            if (subMapContext == null) return false;
            if (subMapContext.SubmapContext != null) subMapContext = subMapContext.SubmapContext;
            if (plotKey == null) return true;
            return SubMapInfo.IsOutSideSubMap(new PlotPosition(plotKey.PlotRange, plotKey.PlotRow), subMapContext);
        }

        public override void Cleanup()
        {
            // Storage and navigator keep this instance reachable through these handlers until they
            // are removed here.
            _storageAccess.TemplateChanged -= OnTemplateChanged;
            _storageAccess.TraitDataChanged -= OnTraitDataChanged;
            _storageAccess.QuickNoteChanged -= OnQuickNoteChanged;
            if (_navigator != null) _navigator.CurrentCollectorPieceChanged -= OnCollectorPieceChanged;
        }

        public Tuple<string, string> GetDisplayPlot(PlotKey plotKey)
        {
            // Returns two empty strings when there is no plot text; otherwise the clamped and
            // converted range and row.
            if (_plotText == null) return new Tuple<string, string>(string.Empty, string.Empty);
            return GetDisplayPlot(plotKey, MapContext, _storageAccess.PlotDisplayConverter);
        }


        /// <summary>
        /// The style is computed synchronously; the ValueTask only wraps the finished result.
        /// </summary>
        public ValueTask<SpatialStyle> GetPlotStyle(PlotKey plotKey) => new(GetPlotStyleNow(plotKey));

        private SpatialStyle GetPlotStyleNow(PlotKey plotKey)
        {
            if (_storageAccess != null)
            {
                // The checks run in order. Being outside the sub-map wins over everything, a Trait
                // attribute then uses only its own data, and every other attribute goes through
                // SpatialStyleMaker.
                if (IsOutSideSubMap(plotKey)) return SpatialStyle.OutsideSubmap;

                if (CurrentAttribute != null)
                {
                    var trait = CurrentAttribute as Trait;
                    if (trait != null)
                    {
                        DateTime? dateTime = null;
                        // A non-repetitive trait looks up its data with no date. A repetitive one
                        // uses the date chosen in its settings when that value is a DateTime, and
                        // today's date otherwise, including before Settings has been read.
                        if (trait.Repetitive)
                            dateTime = _plotText != null && _plotText.SpatialSettings != null &&
                                       _plotText.SpatialSettings.RepetitiveIds.DisplayValue is DateTime
                                           ? (DateTime)_plotText.SpatialSettings.RepetitiveIds.DisplayValue
                                           : DateTime.Today;

                        var traitData = _storageAccess.CachedStorage.AsMapStorage().GetTraitData(new TraitDataKey(trait.Name,
                                                                                                   dateTime,
                                                                                                   plotKey));
                        // Without data the plot keeps the default style; with data it gets white
                        // text on the combined-observations color. On this trait path only the
                        // current piece's green border is drawn, never the next piece's gray one.
                        if (traitData == null)
                        {
                            if (CollectorPieceContainsPlotKey(plotKey))
                                return new SpatialStyle(SpatialStyle.Default.TextBrush,
                                                        SpatialStyle.Default.FillColors)
                                {
                                    BorderBrush = System.Windows.Media.Colors.ForestGreen,
                                    BorderThickness = 4
                                };

                            return SpatialStyle.Default;
                        }
                        else
                        {
                            if (CollectorPieceContainsPlotKey(plotKey))
                                return new SpatialStyle(System.Windows.Media.Brushes.White,
                                                        new[] { SpatialStyleMaker.CombineObservationsOnlyColor })
                                {
                                    BorderBrush = System.Windows.Media.Colors.ForestGreen,
                                    BorderThickness = 4
                                };

                            return new SpatialStyle(System.Windows.Media.Brushes.White,
                                                    new[] { SpatialStyleMaker.CombineObservationsOnlyColor });
                        }
                    }
                }

                var plotStyle = SpatialStyleMaker.GetPlotStyle(plotKey, _storageAccess, _hasRepetitiveTraits,
                                                               _hasRepetitiveDatasources);
                var result = SpatialStyleMaker.GetSpatialStyle(plotStyle);

                // A plot in the current piece gets a green border 4 wide; the next piece's gray
                // border, 3 wide, applies only to plots that are not in the current piece.
                if (CollectorPieceContainsPlotKey(plotKey))
                {
                    result.BorderThickness = 4;
                    result.BorderBrush = System.Windows.Media.Colors.ForestGreen;
                }
                else if (NextCollectorPieceContainsPlotKey(plotKey))
                {
                    result.BorderThickness = 3;
                    result.BorderBrush = System.Windows.Media.Colors.DarkGray;
                }

                return result;
            }

            // Reached only when there is no storage access.
            return SpatialStyle.Default;
        }

        private bool NextCollectorPieceContainsPlotKey(PlotKey plotKey)
        {
            // No next-piece border is drawn while there is no current piece.
            if (_navigator == null || _navigator.CurrentCollectorPiece == null) return false;

            var nextPiece = _navigator.PeekNextCollectorPiece();
            return nextPiece != null && nextPiece.Collectors.Any(plot => plot.Range == plotKey.PlotRange && plot.Row == plotKey.PlotRow);
        }

        private bool CollectorPieceContainsPlotKey(PlotKey plotKey)
        {
            if (_navigator == null || _navigator.CurrentCollectorPiece == null || _navigator.CurrentCollectorPiece.Collectors == null)
                return false;

            return _navigator.CurrentCollectorPiece.Collectors.Any(item => item.Range == plotKey.PlotRange && item.Row == plotKey.PlotRow);
        }

        private void InvalidateTemplate()
        {
            // With no template both flags default to true. Otherwise each becomes true only if
            // some data-source key or custom trait is repetitive.
            if (_currentTemplate == null)
            {
                _hasRepetitiveDatasources = true;
                _hasRepetitiveTraits = true;
                return;
            }

            _hasRepetitiveDatasources = false;
            _hasRepetitiveTraits = false;
            if (_currentTemplate != null)
            {
                if (_currentTemplate.DataSources.Keys.Any(trait => trait.Repetitive)) _hasRepetitiveDatasources = true;
                if (_currentTemplate.CustomTraits.Any(trait => trait.Repetitive)) _hasRepetitiveTraits = true;
            }
        }

        public ValueTask<string> GetPlotText(PlotKey plotKey)
        {
            return new(_plotText != null ? _plotText.GetPlotText(plotKey) : string.Empty);
        }

        ISpatialLegendViewModel ISpatialProvider.Legend => Legend;

        ISpatialSettingsViewModel ISpatialProvider.Settings => Settings;

        /// <summary>
        /// The program's form: builds the grid provider for the map, text and navigator given.
        /// </summary>
        public static Task<GridSpatial> Create(IMapStorageAccess storageAccess, GridPlotText plotText, INavigator navigator,
            DorneBex.Mvvm.IAsyncDispatcher dispatcher, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
        {
            // Construction is synchronous; the task is already complete when it is returned.
            return Task.FromResult(new GridSpatial(storageAccess, plotText, navigator));
        }

        public void NotifyPlotsInvalidated(params PlotKey[] invalidatedPlots)
        {
            // A null array reaches listeners as an empty list.
            PlotInvalidated?.Invoke(this, new SpatialPlotInvalidatedEventArgs(invalidatedPlots));
        }

        private bool IsOutSideSubMap(PlotKey plotKey)
        {
            // Passes the storage map's own sub-map context, which the static overload may narrow
            // by one more level.
            return IsOutSideSubMap(plotKey, _storageAccess.MapContext.SubmapContext);
        }

        private void OnQuickNoteChanged(object sender, QuickNoteChangedEventArgs e)
        {
            // Quick notes and trait data each redraw only the one plot they belong to.
            NotifyPlotsInvalidated(e.PlotKey);
        }

        private void OnTemplateChanged(object sender, TemplateChangedEventArgs e)
        {
            // The legend is rebuilt and the repetitive flags are recomputed from the new template.
            _spatialLegend.CreateLegend();
            _currentTemplate = e.Template;
            InvalidateTemplate();
        }

        private void OnTraitDataChanged(object sender, PlotDataChangedEventArgs<TraitDataKey> e)
        {
            NotifyPlotsInvalidated(e.DataKey.PlotKey);
        }
    }
}
