/*
 * Combines every enabled spatial screen service plugin behind one service. It merges and sorts
 * their spatial attributes and picks the lowest-ranked spatial provider across them. It also
 * relays each plugin's invalidation event to this instance's own subscribers. Initialize
 * subscribes to the plugins and CleanUp unsubscribes and disposes them; Dispose does neither.
 */
using DorneBex.Core;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Spatial;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Managers;

/// <inheritdoc/>
[Injectable<ISpatialScreenServices>(InjectAs.Singleton)]
public class SpatialScreenServicesManager
    : ISpatialScreenServices, ISpatialScreenServiceProvider, IDisposable
{
    #region Private Properties

    /// <summary>
    /// Source of the plugin set; EnabledServices reads from it on each access.
    /// </summary>
    private readonly IPluginAccessor _pluginAccessor;

    #endregion

    /// <inheritdoc/>
    public SpatialScreenServicesManager(IPluginAccessor pluginAccessor)
    {
        _pluginAccessor = pluginAccessor;
    }

    #region ISpatialScreenServices Members

    /// <inheritdoc/>
    public void Dispose() { }

    /// <inheritdoc/>
    public IEnumerable<ISpatialScreenServiceProvider> EnabledServices =>
        _pluginAccessor.Plugins.SpatialScreenServices.EnabledServiceInterfaces;

    #endregion

    /// <inheritdoc/>
    public async Task<ISpatialProvider?> GetSpatialProvider(SpatialAttribute spatialAttribute)
    {
        // The provider is loaded only when one is found; otherwise null is returned without
        // loading anything.
        SpatialProviderResult result = await GetRankedSpatialProvider(spatialAttribute);
        if (result.Provider is not null)
        {
            await result.Provider.Load();
        }
        return result.Provider;
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<SpatialAttribute>?> GetSpatialAttributes()
    {
        var attributes = new List<SpatialAttribute>();
        foreach (ISpatialScreenServiceProvider serviceProvider in EnabledServices)
        {
            IEnumerable<SpatialAttribute>? providerAttributes = await serviceProvider.GetSpatialAttributes();
            if (providerAttributes is not null)
            {
                attributes.AddRange(providerAttributes);
            }
        }

        // Orders attributes by attribute type first, then by display name using the current
        // culture, so two attributes of the same type sort alphabetically.
        attributes.Sort((a, b) =>
        {
            int compare = a.SpatialAttributeType.CompareTo(b.SpatialAttributeType);
            if (compare != 0) return compare;
            return string.Compare(a.DisplayName, b.DisplayName, StringComparison.CurrentCulture);
        });

        return attributes;
    }

    /// <inheritdoc/>
    public void Initialize(ISpatialScreenViewModel viewModel)
    {
        foreach (var serviceProvider in EnabledServices)
        {
            // Handles notifications for SpatialScreenModel to tell us when it's time to 
            // look for other spatial attributes
            serviceProvider.InvalidateSpatialAttributes -= WhenInvalidateSpatialAttributesOccurs;
            // Removing the handler before adding it keeps repeated Initialize calls from
            // subscribing the same handler twice.
            serviceProvider.InvalidateSpatialAttributes += WhenInvalidateSpatialAttributesOccurs;

            serviceProvider.Initialize(viewModel);
        }
    }

    /// <inheritdoc/>
    public async Task<SpatialProviderResult> GetRankedSpatialProvider(SpatialAttribute spatialAttribute)
    {
        // The int.MaxValue sentinel means that if no plugin offers a provider, the result is a
        // null provider with rank int.MaxValue.
        var rank = int.MaxValue;
        ISpatialProvider? provider = default;
        foreach (var serviceProvider in EnabledServices)
        {
            SpatialProviderResult result = await serviceProvider.GetRankedSpatialProvider(spatialAttribute);
            // A lower rank wins, and an equal rank replaces the earlier choice: for ranks 3, 1, 1
            // the third plugin's provider is kept.
            if (result.Provider is null || result.Rank > rank) continue;
            rank = result.Rank;
            provider = result.Provider;
        }

        return new(provider, rank);
    }

    /// <inheritdoc/>
    public event EventHandler<AsyncEventArgs>? InvalidateSpatialAttributes;

    #region Public Methods

    /// <summary>
    /// Does the cleanup.
    /// </summary>
    public void CleanUp()
    {
        // Undoes Initialize's subscriptions and disposes each enabled plugin; the empty Dispose
        // does not do this.
        foreach (var serviceProvider in EnabledServices)
        {
            serviceProvider.InvalidateSpatialAttributes -= WhenInvalidateSpatialAttributesOccurs;
            serviceProvider.Dispose();
        }
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Raises the <see cref="InvalidateSpatialAttributes"/> event.
    /// </summary>
    protected async ValueTask RaiseInvalidateSpatialAttributes()
    {
        await InvalidateSpatialAttributes.InvokeAsync(this, null);
    }
    #endregion

    #region Event Handlers

    /// <summary>
    /// Responsible for handling when an <see cref="InvalidateSpatialAttributes"/> event
    /// occurs.
    /// </summary>
    /// <param name="sender">The object raising the event.</param>
    /// <param name="e">The event args.</param>
    private async void WhenInvalidateSpatialAttributesOccurs(object? sender, AsyncEventArgs e)
    {
        // Relays a plugin's invalidation to this manager's own InvalidateSpatialAttributes
        // subscribers.
        await e.HandleAsync(async () =>
        {
            await RaiseInvalidateSpatialAttributes();
        });
    }
    #endregion
}
