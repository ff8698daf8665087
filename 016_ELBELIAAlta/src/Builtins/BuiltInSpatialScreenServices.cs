using AsyncAwaitBestPractices;
using Dapplo.Microsoft.Extensions.Hosting.Wpf;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Core.IO;
using DorneBex.Licensing;
using DorneBex.Mvvm;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins;

/// <summary>
/// A localized source of spatial providers.
/// </summary>
public sealed class BuiltInSpatialScreenServices : ISpatialScreenServiceProvider, IDisposable
{
    private readonly IMapStorageAccess _mapStorage;
    private readonly IServiceProvider _serviceProvider;

    private SpatialProviderFactory? _factory = null;

    /// <summary>
    /// Initializes a new instance of the <see cref="BuiltInSpatialScreenServices"/> class.
    /// </summary>
    /// <param name="serviceProvider">The service provider that can be used to locate services.</param>
    /// <param name="mapStorage">The storage service containing the relevant information.</param>
    public BuiltInSpatialScreenServices(IServiceProvider serviceProvider, IMapStorageAccess mapStorage)
    {
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        _mapStorage = mapStorage ?? throw new ArgumentNullException(nameof(mapStorage));

        // The handler is removed in Dispose, so the storage stops calling into this instance once
        // it is disposed.
        _mapStorage.TemplateChanged += WhenTemplateChanges;
    }

    /// <summary>
    /// Retrieves the collection of spatial attributes supported by this instance.
    /// </summary>
    /// <returns>The collection of spatial attributes supported by this instance.</returns>
    public async Task<IEnumerable<SpatialAttribute>> GetSpatialAttributes()
    {
        // Traits and identifiers come from the cached storage, so the list reflects the cache at
        // the time of the call.
        var traits = await _mapStorage.CachedStorage.GetAllTraits();
        var ids = await _mapStorage.CachedStorage.GetAllIdentifiers();
        // Services are resolved on each call, so the navigator and template state are current
        // every time.
        var navigatorManager = _serviceProvider.GetRequiredService<INavigatorManager>();
        var templateContext = _serviceProvider.GetRequiredService<ITemplateContext>();

        // Order of the result: identifiers first, then the reserved entries, then the visible
        // traits.
        var combinedTraitsIds = ids.Select(id => new SpatialAttribute(id)).ToList();

        if (navigatorManager.IsNavigatorActive)
        {
            combinedTraitsIds.Add(new SpatialAttribute(ReservedIdentifiers.NavigationSequenceIdentifier));
        }

        // Yield is offered only when a trait named "Weight" exists.
        if (await _mapStorage.CachedStorage.GetTrait("Weight") is not null)
        {
            combinedTraitsIds.Add(new SpatialAttribute(ReservedStatistics.Yield));
        }

        // The identifier filter is offered only when there are at least two identifiers to choose
        // between.
        if (ids.Count > 1)
        {
            combinedTraitsIds.Add(new SpatialAttribute(ReservedIdentifiers.IdentifierFilterIdentifier));
        }

        // Current traits need both a loaded template and an active navigator.
        if (templateContext.Template is not null && navigatorManager.IsNavigatorActive)
        {
            combinedTraitsIds.Add(new SpatialAttribute(ReservedTraits.CurrentTraits));
        }

        // Hidden traits are left out of the display list.
        combinedTraitsIds.AddRange(traits
            .Where(t => !t.Hidden)
            .Select(trait => new SpatialAttribute(trait)));

        return combinedTraitsIds;
    }

    /// <summary>
    /// Initializes the spatial attribute services by providing information it will need.
    /// </summary>
    /// <param name="viewModel">The spatial screen view model.</param>
    public void Initialize(ISpatialScreenViewModel viewModel)
    {
        // nothing
    }

#pragma warning disable CS8612 // Nullability of reference types in type of parameter doesn't match implicitly implemented member.
    /// <summary>
    /// Raised when the spatial service needs to invalidate all of its spatial attribute and providers,
    /// causing the client to re-retrieve them via <see cref="GetSpatialAttributes" /> and for spatial
    /// services to re-retrieve their providers via <see cref="GetRankedSpatialProvider(SpatialAttribute)" />.
    /// </summary>
    public event EventHandler<AsyncEventArgs>? InvalidateSpatialAttributes;
#pragma warning restore CS8612 // Nullability of reference types in type of parameter doesn't match implicitly implemented member.

    /// <summary>
    /// Retrieves the ranked spatial provider for the given spatial attribute.
    /// </summary>
    /// <param name="spatialAttribute">The spatial attribute to provide for.</param>
    /// <returns>The spatial provider result for the given spatial attribute.</returns>
    public Task<SpatialProviderResult> GetRankedSpatialProvider(SpatialAttribute spatialAttribute)
    {
        // The factory is created lazily on the first request and then reused, so the services it
        // depends on are resolved only once.
        _factory ??= new SpatialProviderFactory(_mapStorage,
            _serviceProvider.GetRequiredService<INavigator>(),
            _serviceProvider.GetRequiredService<INoteTakingNavigator>(),
            _serviceProvider.GetRequiredService<INavigatorChangeWatcher>(),
            _serviceProvider.GetRequiredService<IIdentifierContext>(),
            _serviceProvider.GetRequiredService<ITemplateContext>(),
            _serviceProvider.GetRequiredService<IViewModelLocator>(),
            _serviceProvider.GetRequiredService<ISettings>(),
            _serviceProvider.GetRequiredService<IAsyncDispatcher>(),
            _serviceProvider.GetRequiredService<ILoggerFactory>());

        return _factory.GetSpatialProvider(spatialAttribute);
    }

    private async ValueTask RaiseInvalidateSpatialAttributes()
    {
        // Listeners are awaited, so re-fetching attributes and providers completes before the
        // template change counts as handled.
        await InvalidateSpatialAttributes.InvokeAsync(this, null);
    }

#pragma warning disable VSTHRD100 // et's not crash because everything got unloaded before we got called.
    /// <summary>
    /// Being async void, exceptions here cannot reach the storage that raised the event;
    /// HandleAsync lets the event args track completion.
    /// </summary>
    private async void WhenTemplateChanges(object? sender, TemplateChangedEventArgs e)
    #pragma warning restore VSTHRD100
    {
        await e.HandleAsync(async () =>
        {
            await RaiseInvalidateSpatialAttributes();
        });
    }

    #region IDisposable

    public void Dispose()
    {
        // Guards a storage reference that is null, though the constructor rejects a null one.
        if (_mapStorage is not null)
        {
            _mapStorage.TemplateChanged -= WhenTemplateChanges;
        }
    }

    #endregion
}
