using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DynamicData;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;
using JS.Common.Serialization;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// View model for the list view.
/// </summary>
[Injectable(InjectAs.Transient)]
public partial class ListViewViewModel : StorageWatchingScreenViewModel<ListViewMessage>, IScreenChangeMessageDefaultProvider, IPlotProxyDataRequester
{
    #region Nested Classes

    private record class PlotProxyDataRequest(PlotDataProxy Proxy);

    private record class PlotProxyTraitDataRequest(PlotDataProxy Proxy, string TraitName, RepetitiveId RepetitiveId) : PlotProxyDataRequest(Proxy);

    private record class PlotProxyIdentifierDataRequest(PlotDataProxy Proxy, string IdentifierName) : PlotProxyDataRequest(Proxy);

    #endregion Nested Classes

    #region Members

    /// <summary>
    /// The logger factory.
    /// </summary>
    private readonly ILoggerFactory _loggerFactory;

    /// <summary>
    /// The navigator.
    /// </summary>
    private readonly INavigator _navigator;

    /// <summary>
    /// The note taking navigator.
    /// </summary>
    private readonly INoteTakingNavigator _noteTakingNavigator;

    /// <summary>
    /// Read only plot data.
    /// </summary>
    private readonly ReadOnlyObservableCollection<PlotDataProxy> _plotData;

    /// <summary>
    /// The plot data source.
    /// </summary>
    private readonly SourceCache<PlotDataProxy, int> _plotDataSource;

    /// <summary>
    /// The plugin accessor.
    /// </summary>
    private readonly IPluginAccessor _pluginAccessor;

    /// <summary>
    /// The identifier context.
    /// </summary>
    private readonly IIdentifierContext _identifierContext;

    /// <summary>
    /// The template context.
    /// </summary>
    private readonly ITemplateContext _templateContext;

    /// <summary>
    /// Cached available traits keyed by trait name, formed from the active
    /// plot collector's data sources and its attached devices.
    /// </summary>
    private Dictionary<string, Trait>? _availableTraits;

    /// <summary>
    /// Gets or sets the index of the current row.
    /// </summary>
    [ObservableProperty]
    private int _currentRowIndex;

    /// <summary>
    /// Gets or sets the width of the left column.
    /// </summary>
    [ObservableProperty, ReactiveProperty]
    private GridLength _leftWidth;

    /// <summary>
    /// Gets or sets a value indicating whether the view model is loading.
    /// </summary>
    [ObservableProperty]
    private bool _loading;

    /// <summary>
    /// Gets or sets the width of the right column.
    /// </summary>
    [ObservableProperty, ReactiveProperty]
    private GridLength _rightWidth;

    /// <summary>
    /// Serialized data request channel.
    /// </summary>
    private readonly DataChannel<PlotProxyDataRequest> _proxyDataRequestChannel;

    /// <summary>
    /// The plot key of the current navigator plot.
    /// </summary>
    private PlotKey? _currentPlotKey;

    #endregion Members

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ListViewViewModel"/> class.
    /// </summary>
    public ListViewViewModel(
        IPluginAccessor pluginAccessor,
        INoteTakingNavigator noteTakingNavigator,
        IMapStorageAccess mapStorageAccess,
        INavigator navigator,
        IIdentifierContext identifierContext,
        ITemplateContext templateContext,
        IAsyncDispatcher dispatcher,
        ILoggerFactory loggerFactory) : base(mapStorageAccess, loggerFactory)
    {
        _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
        _noteTakingNavigator = noteTakingNavigator ?? throw new ArgumentNullException(nameof(noteTakingNavigator));
        _navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        _identifierContext = identifierContext ?? throw new ArgumentNullException(nameof(identifierContext));
        _templateContext = templateContext;
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));

        RegisterForEvents();

        // Listen for notification messages.
        WeakReferenceMessenger.Default.RegisterSafe<NotificationMessage>(this, OnNotificationMessageReceived);

        Loading = true;

        // Rows are keyed by sequence number, which is also the sort order of the bound list.
        _plotDataSource = new SourceCache<PlotDataProxy, int>(p => p.SequenceNumber).DisposeWith(this);
        // Changes are marshalled to the UI thread before binding, because the cache is edited from
        // background continuations.
        _plotDataSource.Connect()
                       .ObserveOnUI(dispatcher)
                       .SortAndBind(out _plotData, Comparer<PlotDataProxy>.Create((a, b) => a.SequenceNumber.CompareTo(b.SequenceNumber)))
                       .Subscribe()
                       .DisposeWith(this);

        // Subscribed before RestoreListState so the restored widths pass through the throttle; the
        // save that follows rewrites the same setup.
        SetupListStateObservables();
        RestoreListState();

        // Created last so that no data request is served before the cache and list state exist;
        // every request from the proxies passes through this one channel and is handled by
        // RetrievePlotProxyData.
        _proxyDataRequestChannel = DataChannel.CreateUnbounded<PlotProxyDataRequest>(RetrievePlotProxyData, null, false);
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Read only plot data.
    /// </summary>
    public IReadOnlyList<PlotDataProxy> PlotData => _plotData;

    /// <summary>
    /// Observable for when the left width changes.
    /// </summary>
    public IObservable<GridLength> LeftWidthObservable => this.ObservePropertyChanged()
                                                                .Where(x => x.PropertyName == nameof(LeftWidth))
                                                                .Select(_ => LeftWidth)
                                                                .StartWith(LeftWidth);

    /// <summary>
    /// Observable for when the right width changes.
    /// </summary>
    public IObservable<GridLength> RightWidthObservable => this.ObservePropertyChanged()
                                                                    .Where(x => x.PropertyName == nameof(RightWidth))
                                                                    .Select(_ => RightWidth)
                                                                    .StartWith(RightWidth);

    #endregion Properties

    #region Methods

    private async Task RetrievePlotProxyData(PlotProxyDataRequest request, CancellationToken cancellationToken)
    {
        // Proxies built by PopulateRows carry no plot key, so it is resolved from the sequence
        // number and the current navigation order.
        var plotKey = request.Proxy.PlotKey
            ?? await StorageAccess.Storage!.GetPlotKey(request.Proxy.SequenceNumber, _navigator.NavigationOrder).ConfigureAwait(false);

        // A sequence number with no plot behind it leaves the proxy unchanged.
        if (plotKey is null)
        {
            return;
        }

        if (request is PlotProxyIdentifierDataRequest identifierRequest)
        {
            await request.Proxy.UpdateIdentifierData(
                StorageAccess.DataExtractor,
                new IdentifierDataKey(identifierRequest.IdentifierName, plotKey)).ConfigureAwait(false);
            return;
        }

        if (request is PlotProxyTraitDataRequest traitRequest)
        {
            await request.Proxy.UpdateTraitData(
                StorageAccess.DataExtractor,
                new TraitDataKey(traitRequest.TraitName, traitRequest.RepetitiveId, plotKey)).ConfigureAwait(false);
            return;
        }
    }

    /// <inheritdoc/>
    public IScreenChangeMessage CreateScreenMessage()
    {
        return new ListViewMessage();
    }

    private static ListSetup GetDefaultListSetup()
    {
        return new ListSetup { LeftWidth = "*", RightWidth = "3*" };
    }

    /// <summary>
    /// Called when the view appears.
    /// </summary>
    public override async Task OnAppeared(ListViewMessage message)
    {
        await base.OnAppeared(message).ConfigureAwait(false);

        try
        {
            // Loading stays true for the whole setup and is reset in finally, even when a step
            // throws.
            Loading = true;

            // Resolve available traits from the active plot collector and store them so new
            // proxies can be seeded with the correct trait lookup table rather than an empty one.
            var collector = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface;
            // Only grain measurers get a trait table; otherwise proxies fall back to the previous
            // table or an empty one.
            if (collector is IGrainMeasurer grainMeasurer)
            {
                // Weight, moisture and test weight sources are excluded here because they are
                // shown as reserved trait columns.
                var unifiedDataSources = collector.DataSources
                    .Where(dataSource => dataSource != grainMeasurer.WeightDataSource &&
                                        dataSource != grainMeasurer.MoistureDataSource &&
                                        dataSource != grainMeasurer.TestWeightDataSource);
                var allDeviceProperties = unifiedDataSources
                    .Union(collector.AttachedDevices.SelectMany(device => device.DataSources));
                var traits = new List<Trait>();
                foreach (var deviceProperty in allDeviceProperties)
                {
                    traits.Add(await _templateContext.GetTraitForDataSource(deviceProperty).ConfigureAwait(false));
                }

                // Where two data sources map to the same trait name, the first trait is kept.
                _availableTraits = traits.GroupBy(trait => trait.Name).ToDictionary(group => group.Key, group => group.First());
            }

            // Columns are sent before rows are built so the grid knows its layout when rows
            // arrive.
            await PopulateColumns().ConfigureAwait(false);
            await PopulateRows().ConfigureAwait(false);

            // Subscribed after the first column build so a selection change cannot start a second
            // build during setup. Removed first so each appearance leaves a single subscription.
            _identifierContext.SelectedIdChanged -= WhenSelectedIdChanges;
            _identifierContext.SelectedIdChanged += WhenSelectedIdChanges;

            // Seed the cached plot key with the current plot.
            if (_navigator.CurrentObserverPlot is not null)
            {
                // Seeded so a row created during later loads can match the current plot.
                _currentPlotKey = new PlotKey(_navigator.CurrentObserverPlot.Range,
                                              _navigator.CurrentObserverPlot.Row);
            }
        }
        finally
        {
            Loading = false;
        }
    }

    /// <summary>
    /// Executed when the view model resources need to be disposed.
    /// </summary>
    /// <param name="disposing">A value indicating whether managed resources must be disposed.</param>
    protected override void Dispose(bool disposing)
    {
        // Base disposal runs first; unmanaged-only disposal stops after it.
        base.Dispose(disposing);
        if (!disposing)
        {
            return;
        }

        UnregisterForEvents();

        // We can stop listening for notification messages.
        WeakReferenceMessenger.Default.Unregister<NotificationMessage>(this);

        // Disposed after events are removed so no handler writes to a closed channel.
        _proxyDataRequestChannel.Dispose();
    }

    private void RegisterForEvents()
    {
        // Null check mirrors UnregisterForEvents so both stay paired.
        if (_navigator is not null)
        {
            _navigator.PlotChanged += WhenNavigatorPlotChanged;
        }

        _noteTakingNavigator.CurrentEditorChanged += OnCurrentNotesEditorChanged;
    }

    private void RestoreListState()
    {
        // A missing setting, or one that does not deserialize, falls back to one part left and
        // three parts right.
        if (string.IsNullOrEmpty(Properties.Settings.Default.ListSetup))
        {
            LoadListSetup(GetDefaultListSetup());
            return;
        }

        ListSetup listSetup;
        try
        {
            var xmlSerializer = new XmlSerializer<ListSetup>();
            var encoding = new UTF8Encoding();
            var listSetupBuffer = encoding.GetBytes(Properties.Settings.Default.ListSetup);
            using var memoryStream = new MemoryStream(listSetupBuffer);
            listSetup = xmlSerializer.Deserialize(memoryStream);
        }
        catch
        {
            listSetup = GetDefaultListSetup();
        }

        LoadListSetup(listSetup);
    }

    /// <summary>
    /// Handle when the selected navigator plot changes.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PlotChangedEventArgs"/> instance containing the event data.</param>
    private async void WhenNavigatorPlotChanged(object? sender, PlotChangedEventArgs e)
    {
        if (_navigator.CurrentObserverPlot is null)
        {
            // -1 clears the highlight when there is no current plot.
            CurrentRowIndex = -1;
        }
        else
        {
            var plotKey = new PlotKey(_navigator.CurrentObserverPlot.Range, _navigator.CurrentObserverPlot.Row);
            // Cached before the asynchronous lookup so that FindProxy and later handlers compare
            // against the newest plot.
            _currentPlotKey = plotKey;
            await e.HandleAsync(async () =>
            {
                var proxy = await FindProxy(plotKey, false).ConfigureAwait(false);
                if (proxy is null)
                {
                    // No row exists yet for this plot, so the highlight falls to the last row;
                    // with an empty list this gives -1.
                    CurrentRowIndex = _plotDataSource.Count - 1;
                }
                else if (_currentPlotKey == plotKey)
                {
                    // The navigator may have moved on while FindProxy was awaited, so the row is
                    // only moved if the cached plot key still matches the key this handler started
                    // with; a stale lookup would otherwise pull the highlight back to an older
                    // plot.
                    SyncCurrentRowIndex(proxy);
                }
            }).ConfigureAwait(false);
        }
    }

    private void SaveListState()
    {
        var typeConverter = new GridLengthConverter();
        var listSetup = new ListSetup
        {
            LeftWidth = typeConverter.ConvertToString(LeftWidth) ?? string.Empty,
            RightWidth = typeConverter.ConvertToString(RightWidth) ?? string.Empty
        };
        var xmlSerializer = new XmlSerializer<ListSetup>();
        using var memoryStream = new MemoryStream();
        var encoding = new UTF8Encoding();
        // The buffer is read inside the writer scope; the serializer is expected to have written
        // the whole document to the stream by then.
        using (var xmlTextWriter = new XmlTextWriter(memoryStream, System.Text.Encoding.UTF8))
        {
            xmlSerializer.Serialize(xmlTextWriter, listSetup);
            var listSetupBuffer = memoryStream.ToArray();
            var listSetupString = encoding.GetString(listSetupBuffer);
            Properties.Settings.Default.ListSetup = listSetupString;
            Properties.Settings.Default.Save();
        }
    }

    private void SetupListStateObservables()
    {
        // Width changes are saved at most once per two seconds of quiet, so dragging a splitter
        // does not write the settings on every step.
        var columnWidthChanged = LeftWidthObservable.Select(_ => Unit.Default)
            .Merge(RightWidthObservable.Select(_ => Unit.Default))
            .Throttle(TimeSpan.FromSeconds(2d), ReactiveSchedulers.ThrottleScheduler)
            .Subscribe(_ => SaveListState());
    }

    private void UnregisterForEvents()
    {
        _noteTakingNavigator.CurrentEditorChanged -= OnCurrentNotesEditorChanged;
        _identifierContext.SelectedIdChanged -= WhenSelectedIdChanges;

        if (_navigator is not null)
        {
            _navigator.PlotChanged -= WhenNavigatorPlotChanged;
        }
    }

    /// <summary>
    /// Updates the identifier column value.
    /// </summary>
    /// <param name="identifierDataKey">The identifier data key to change.</param>
    private async Task UpdateIdentifierColumnValue(IdentifierDataKey identifierDataKey)
    {
        var plotKey = identifierDataKey.PlotKey;
        var proxy = await FindProxy(plotKey, false).ConfigureAwait(false);
        if (proxy != null)
        {
            await proxy.UpdateIdentifierData(StorageAccess.DataExtractor, identifierDataKey).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Updates the trait column value.
    /// </summary>
    /// <param name="traitDataKey">The trait data key.</param>
    private async Task UpdateTraitColumnValue(TraitDataKey traitDataKey)
    {
        var plotKey = traitDataKey.PlotKey;
        // In sequence-number order any trait change may add a row; in identifier order only traits
        // passing IsNewRowWorthyTrait do. Any other order never creates a row here.
        var createIfMissing = ((_navigator.NavigationOrder == NavigationOrder.ByIdentifier) && IsNewRowWorthyTrait(traitDataKey.TraitName)) || (_navigator.NavigationOrder == NavigationOrder.BySequenceNumber);
        var proxy = await FindProxy(plotKey, createIfMissing).ConfigureAwait(false);
        if (proxy != null)
        {
            await proxy.UpdateTraitData(StorageAccess.DataExtractor, traitDataKey).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Executed when the map template changed.
    /// </summary>
    /// <param name="e">Information about the template change.</param>
    /// <returns>A <see cref="Task"/> of type void that represents the asynchronous operation.</returns>
    protected override Task OnTemplateChanged(TemplateChangedEventArgs e)
    {
        return PopulateColumns();
    }

    /// <summary>
    /// Executed when the cached identifier data changed.
    /// </summary>
    /// <param name="e">Information about the data change.</param>
    /// <returns>A task that represents the asynchronous cache refresh event.</returns>
    protected override Task OnIdentifierDataChanged(PlotDataChangedEventArgs<IdentifierDataKey> e)
    {
        return UpdateIdentifierColumnValue(e.DataKey);
    }

    /// <summary>
    /// Executed when the cached trait data changed.
    /// </summary>
    /// <param name="e">Informataion about the data change.</param>
    /// <returns>A task that represents the asynchronous cache refresh event.</returns>
    protected override Task OnTraitDataChanged(PlotDataChangedEventArgs<TraitDataKey> e)
    {
        return UpdateTraitColumnValue(e.DataKey);
    }

    /// <summary>
    /// Executed when the sequence number for a plot key changed.
    /// </summary>
    /// <param name="e">Information about the change.</param>
    /// <returns>A <see cref="Task"/> of type void that represents the asynchronous operation.</returns>
    protected override async Task OnSequenceNumberChanged(SequenceNumberChangedEventArgs e)
    {
        var plotKey = e.PlotKey;
        // A sequence change in another navigation order does not affect this list.
        if (_navigator.NavigationOrder == e.NavigationOrder)
        {
            // Creating the proxy is the goal here; the return value is not needed.
            await FindProxy(plotKey, true).ConfigureAwait(false);
        }
    }

    private async Task<PlotDataProxy?> FindProxy(PlotKey plotKey, bool createIfMissing)
    {
        // Rows are keyed by the sequence number for the current navigation order, so the same plot
        // key maps to a different row when the order changes.
        var sequenceId = await StorageAccess.CachedStorage!.GetLatestSequenceNumber(plotKey, _navigator.NavigationOrder).ConfigureAwait(false);
        // A plot with no sequence number in this order has no row and none is created, whatever
        // createIfMissing says.
        if (sequenceId == null)
        {
            return null;
        }

        var proxyLookup = _plotDataSource.Lookup(sequenceId.Value);
        if (proxyLookup.HasValue)
        {
            return proxyLookup.Value;
        }

        if (!createIfMissing)
        {
            return null;
        }

        PlotDataProxy? newProxy = null;

        // The lookup is repeated inside Edit because another caller may have added the same
        // sequence number since the first check; this keeps one proxy per sequence number.
        _plotDataSource.Edit(s =>
        {
            var proxy = s.Lookup(sequenceId.Value);
            if (proxy.HasValue)
            {
                newProxy = proxy.Value;
            }
            else
            {
                newProxy = GetPlotDataProxy(sequenceId.Value, plotKey);
                s.AddOrUpdate(newProxy);
            }
        });

        // If the newly created proxy is for the current plot, sync the highlighted row.
        if (newProxy is not null && _currentPlotKey == newProxy.PlotKey)
        {
            SyncCurrentRowIndex(newProxy);
        }

        return newProxy;
    }

    /// <summary>
    /// Moves <see cref="CurrentRowIndex"/> to the given proxy, if the proxy is in the list.
    /// </summary>
    private void SyncCurrentRowIndex(PlotDataProxy proxy)
    {
        if (proxy is null)
        {
            return;
        }

        // The proxy is found in the cache by reference; its position is the number of rows with a
        // lower sequence number, the sort order of the bound list. A proxy not in the cache
        // leaves the highlight where it is.
        var index = _plotDataSource.Items.IndexOf(proxy);
        if (index >= 0)
        {
            CurrentRowIndex = _plotDataSource.Items.Count(p => p.SequenceNumber < proxy.SequenceNumber);
        }
    }

    private PlotDataProxy GetPlotDataProxy(int sequenceNumber, PlotKey? plotKey)
    {
        // Each proxy copies the trait table present at creation, so proxies made before OnAppeared
        // resolved traits get an empty table.
        var proxy = new PlotDataProxy(_loggerFactory.CreateLogger<PlotDataProxy>(), sequenceNumber, plotKey, this) { PhysicalToDisplayConverter = StorageAccess.PlotDisplayConverter, AvailableTraits = _availableTraits ?? new Dictionary<string, Trait>() };

        return proxy;
    }

    private PlotDataProxy GetPlotDataProxy(int sequenceNumber)
    {
        return GetPlotDataProxy(sequenceNumber, null);
    }

    /// <summary>
    /// Returns a value indicating whether the specified trait name is considered new row worthy.
    /// </summary>
    /// <param name="traitName">The name of the trait.</param>
    private bool IsNewRowWorthyTrait(string traitName)
    {
        // If this is a grain gage a new row is only worth while if this is a weight, moisture,
        // test weight, subsample weight, or hopper weight.
        if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is IHMGrainGage)
        {
            // For a grain gage only these five trait names may add rows; for other collectors
            // every trait may.
            if (!("Weight".Equals(traitName) || "Moisture".Equals(traitName) || "TestWeight".Equals(traitName) || "SubSampleWeight".Equals(traitName) || "HopperWeight".Equals(traitName)))
            {
                return false;
            }
        }

        return true;
    }

    private void LoadListSetup(ListSetup listSetup)
    {
        LeftWidth = GridLengthHelper.GetGridLength(listSetup.LeftWidth);
        RightWidth = GridLengthHelper.GetGridLength(listSetup.RightWidth);
    }

    /// <summary>
    /// Executed when the notes editor has changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">Information about the event.</param>
    private async void OnCurrentNotesEditorChanged(object? sender, CurrentEditorChangedEventArgs e)
    {
        // Note editor changes move the highlight only in sequence-number order; a null editor is
        // ignored.
        if ((_navigator?.NavigationOrder != NavigationOrder.BySequenceNumber) || (e.Current == null))
        {
            return;
        }

        var currentKey = new PlotKey(e.Current.ViewModel.Plot.Range, e.Current.ViewModel.Plot.Row);

        await e.HandleAsync(async () =>
        {
            var proxy = await FindProxy(currentKey, false).ConfigureAwait(false);
            if (proxy != null)
            {
                SyncCurrentRowIndex(proxy);
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Receives the notification message.
    /// </summary>
    /// <param name="recipient">The recipient.</param>
    /// <param name="message">The notification message.</param>
    private void OnNotificationMessageReceived(object recipient, NotificationMessage message)
    {
        if (message != null)
        {
            // Rebuilt on a pool thread so the sender is not blocked; failures are dropped by
            // SafeFireAndForget.
            if ("LoadListViewColumns".Equals(message.Notification))
            {
                Task.Run(PopulateColumns).SafeFireAndForget();
            }
        }
    }

    /// <summary>
    /// Populates the columns for the datagrid.
    /// </summary>
    /// <returns>A <see cref="Task"/> of type void that represents the asynchronous operation.</returns>
    private async Task PopulateColumns()
    {
        var template = _templateContext.Template;
        if (template != null)
        {
            var allIdentifiers = await StorageAccess.CachedStorage!.GetAllIdentifiers().ConfigureAwait(false);
            var identifiers = allIdentifiers.ToList();
            if (identifiers == null)
            {
                Logger.LogError("No identifiers found in map");
            }
            else
            {
                // A combined Range/Row column is added when the map lacks one; its header joins
                // the two labels with the culture's list separator.
                if (!identifiers.Any(id => id.Name == "RangeRow"))
                {
                    identifiers.Add(new Identifier("RangeRow", DataType.Text) { DisplayName = $"{Properties.Resource.MapImport_GetImportFileInfo_Range}{CultureInfo.CurrentCulture.TextInfo.ListSeparator}{Properties.Resource.MapImport_GetImportFileInfo_Row}" });
                }

                var mapInfo = await StorageAccess.CachedStorage!.GetMapInfo().ConfigureAwait(false);
                if (mapInfo.MapType == MapType.SubPlot)
                {
                    // Sub plot maps also show the standard plot id, added once.
                    if (identifiers.All(id => id.Name != ReservedIdentifiers.StandardPlotIdIdentifier.Name))
                    {
                        identifiers.Add(ReservedIdentifiers.StandardPlotIdIdentifier);
                    }
                }

                // Selected identifiers come first, in their selection order; then reserved names,
                // then the rest by name. A positive selected id means selected, so 0 or negative
                // counts as not selected.
                identifiers.Sort(Comparer<Identifier>.Create((a, b) =>
                {
                    var idA = _identifierContext.GetSelectedId(a);
                    var idB = _identifierContext.GetSelectedId(b);

                    var idComparison = (idA, idB) switch
                    {
                        (> 0, <= 0) => -1,
                        (<= 0, > 0) => 1,
                        (> 0, > 0) => idA.CompareTo(idB),
                        _ => 0
                    };

                    if (idComparison != 0) return idComparison;

                    var reservedA = ReservedIdentifiers.IsReserved(a.Name);
                    var reservedB = ReservedIdentifiers.IsReserved(b.Name);

                    return (reservedA, reservedB) switch
                    {
                        (true, false) => -1,
                        (false, true) => 1,
                        _ => a.Name.CompareTo(b.Name)
                    };
                }));

                // Entries are added in column order: weight, moisture, test weight, subsample,
                // hopper, then the other data sources, then custom traits. Adding a trait that is
                // already present throws.
                var traitsHeader = new Dictionary<Trait, RepetitiveId>();

                if (template.HasWeight)
                {
                    // Repetitive traits show today's value; others show their single value.
                    traitsHeader.Add(ReservedTraits.WeightTrait,
                                     template.AllTraits.Any(t => t is { Name: "Weight", Repetitive: true })
                                         ? RepetitiveId.Today
                                         : RepetitiveId.None);
                }

                if (template.HasMoisture)
                {
                    traitsHeader.Add(ReservedTraits.MoistureTrait,
                                        template.AllTraits.Any(t => t is { Name: "Moisture", Repetitive: true })
                                         ? RepetitiveId.Today
                                         : RepetitiveId.None);
                }

                if (template.HasTestWeight)
                {
                    traitsHeader.Add(ReservedTraits.TestWeightTrait, RepetitiveId.None);
                }

                var subSampleWeightTrait = template.DataSourcesAndDependencies.Keys.FirstOrDefault(t => t.Name == "SubSampleWeight");
                if (subSampleWeightTrait?.Repetitive ?? false)
                {
                    traitsHeader.Add(subSampleWeightTrait, RepetitiveId.Today);
                }
                else if (subSampleWeightTrait is not null)
                {
                    traitsHeader.Add(subSampleWeightTrait, RepetitiveId.None);
                }

                var hopperWeightTrait = template.DataSourcesAndDependencies.Keys.FirstOrDefault(t => t.Name == "HopperWeight");
                if (hopperWeightTrait?.Repetitive ?? false)
                {
                    traitsHeader.Add(hopperWeightTrait, RepetitiveId.Today);
                }
                else if (hopperWeightTrait is not null)
                {
                    traitsHeader.Add(hopperWeightTrait, RepetitiveId.None);
                }

                // Add the remaining data source traits, ordered by data type, leaving out those added above.
                template.DataSourcesAndDependencies.Keys
                    .OrderBy(trait => trait.DataType)
                    .Where(trait => trait.Name is not ("Weight" or "Moisture" or "TestWeight" or "SubSampleWeight" or "HopperWeight"))
                    .Except(traitsHeader.Keys)
                    .Select(trait => (trait, trait.Repetitive ? RepetitiveId.Today : RepetitiveId.None))
                    .ForEach(pair => traitsHeader.Add(pair.Item1, pair.Item2));

                // Add the rest of the custom traits, those considered not hidden.
                template.CustomTraits
                    .Where(trait => !trait.Hidden)
                    .Select(trait => (trait, trait.Repetitive ? RepetitiveId.Today : RepetitiveId.None))
                    .ForEach(pair => traitsHeader.Add(pair.Item1, pair.Item2));

                // The column layout goes to the view by message, not through a property.
                WeakReferenceMessenger.Default.Send(new GenericMessage<ListViewPayload>(new ListViewPayload(traitsHeader, identifiers, DevicePropertyFormatter.DisplayUnits)));
            }
        }
    }

    /// <summary>
    /// Populates the rows of the datagrid.
    /// </summary>
    /// <returns>A <see cref="Task"/> of type void that represents the asynchronous operation.</returns>
    private async Task PopulateRows()
    {
        if (_navigator == null)
        {
            throw new InvalidOperationException(Properties.Resource.ListViewViewModel_PopulateRows_Can_t_populate_list_view_because_a_navigator_was_not_found_);
        }

        // Without a current plot the rows are left as they were and only a warning is logged.
        if (_navigator.CurrentObserverPlot == null)
        {
            Logger.LogWarning("Failed to populate list view rows because current plot could not be determined.");
            return;
        }

        // Every row is rebuilt; the cache is emptied first so rows from an earlier map or order do
        // not remain.
        _plotDataSource.Clear();

        // Try to obtain the current sub map's identifier, if possible.
        var subMapInfo = StorageAccess.MapContext!.SubMapContext == null ? null : await StorageAccess.CachedStorage!.GetSubMapInfo(StorageAccess.MapContext.SubMapContext.Identifier).ConfigureAwait(false);

        // As long as we are not in select plot mode then populate the view model plot data.
        if (subMapInfo != null)
        {
            var sequenceNumbers = await StorageAccess.Storage!.GetLatestSequenceNumbersForSubMap(subMapInfo, _navigator.NavigationOrder).ConfigureAwait(false);
            _plotDataSource.Edit(s => s.AddOrUpdate(sequenceNumbers.Select(GetPlotDataProxy)));
        }
        else
        {
            var count = await StorageAccess.Storage!.GetLastSequenceNumber(_navigator.NavigationOrder).ConfigureAwait(false);

            // Sequence numbers are taken to run from 1 to the last number; a count of 0 gives an
            // empty list.
            _plotDataSource.Edit(s => s.AddOrUpdate(Enumerable.Range(1, count).Select(GetPlotDataProxy)));
        }

        var plotKey = new PlotKey(_navigator.CurrentObserverPlot.Range, _navigator.CurrentObserverPlot.Row);
        var proxy = await FindProxy(plotKey, false).ConfigureAwait(false);
        if (proxy != null)
        {
            SyncCurrentRowIndex(proxy);
        }
        else
        {
            // With no row for the current plot the highlight goes to the last row, or -1 when the
            // list is empty.
            CurrentRowIndex = _plotDataSource.Count - 1;
        }
    }

    /// <summary>
    /// Executed when the currently selected id changes.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">Information about the event.</param>
    private async void WhenSelectedIdChanges(object? sender, AsyncEventArgs e)
    {
        await e.HandleAsync(async () =>
        {
            await PopulateColumns().ConfigureAwait(false);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Fire and forget: the proxy gets its value later, when the channel runs
    /// RetrievePlotProxyData. A failed write is ignored and the cell stays unfilled.
    /// </summary>
    void IPlotProxyDataRequester.RequestTraitData(PlotDataProxy proxy, string traitName, RepetitiveId repetitiveId)
    {
        var plotProxyTraitDataRequest = new PlotProxyTraitDataRequest(proxy, traitName, repetitiveId);
        _ = _proxyDataRequestChannel.TryWrite(plotProxyTraitDataRequest);
    }

    void IPlotProxyDataRequester.RequestIdentifierData(PlotDataProxy proxy, string identifierName)
    {
        var plotProxyIdentifierDataRequest = new PlotProxyIdentifierDataRequest(proxy, identifierName);
        _ = _proxyDataRequestChannel.TryWrite(plotProxyIdentifierDataRequest);
    }

    #endregion Methods
}
