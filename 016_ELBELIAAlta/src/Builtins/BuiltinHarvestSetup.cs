/*
 * Decides the collection mode for a harvest and which setup screens come before it, keeping the
 * mode in map storage under one settings key. GetHarvestSetupScreens builds the screens and keeps
 * references to the collection-mode and trait-selection providers it created. ConfigureHarvest,
 * called afterwards, reads the user's choices from those providers and then clears both
 * references, falling back to defaults when no screen was made. A resume reloads and checks the
 * stored mode through the same routine the resume-state query uses. The synchronous interface
 * members block on the asynchronous ones.
 */
using ELBELIA.Alta.Harvest;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Mvvm;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins;

public class BuiltinHarvestSetup : IHarvestSetup
{
    /// <summary>
    /// Stored as the enum member's name and read back with Enum.Parse, so renaming a CollectionMode
    /// member makes earlier stored values fail to parse.
    /// </summary>
    private const string CollectionModeKey = "Harvest_CollectionMode";
    /// <summary>
    /// Set by GetHarvestSetupScreens and cleared in ConfigureHarvest's finally block, so each holds
    /// only a provider from the current setup pass.
    /// </summary>
    private CollectionModeSetupViewProvider? _collectionModeSetupViewProvider;
    private TraitSelectionSetupViewProvider? _traitSelectionSetupViewProvider;

    public Task<HarvestResumeState> GetResumeState(IGeoMapStorage mapStorage, HarvestSetupPayload payload)
    {
        return TryLoadCollectionMode(mapStorage, payload);
    }

    public async Task ConfigureHarvest(IGeoMapStorage mapStorage, HarvestSetupPayload payload, Action<string>? messageNotifier)
    {
        try
        {
            // Collection mode is chosen only under free navigation; sequential harvests go
            // straight to the trait step.
            if (payload.NavigationOrder == NavigationOrder.Free)
            {
                if (payload.IsResume)
                {
                    var collectionModeState = await TryLoadCollectionMode(mapStorage, payload);
                    // A failed resume surfaces as an InvalidOperationException carrying the resume
                    // error text, raised after the finally block has cleared the providers.
                    if (!collectionModeState.CanResume)
                    {
                        throw new InvalidOperationException(collectionModeState.Error);
                    }
                }
                else if (_collectionModeSetupViewProvider is not null)
                {
                    // The mode screen exists only when the collector supports both modes, so the
                    // user's pick is taken and stored.
                    payload.CollectionMode = _collectionModeSetupViewProvider.CollectionMode;
                    await mapStorage.SaveSetting(CollectionModeKey, _collectionModeSetupViewProvider.CollectionMode.ToString());
                }
                else
                {
                    // With no mode screen, Advanced is chosen when the collector supports it,
                    // otherwise Legacy.
                    var collectionMode = payload.PlotCollector.CanCollectInMode(CollectionMode.Advanced)
                        ? CollectionMode.Advanced
                        : CollectionMode.Legacy;
                    payload.CollectionMode = collectionMode;
                    await mapStorage.SaveSetting(CollectionModeKey, collectionMode.ToString());
                }
            }

            // Traits from the selection screen are enabled only on a new harvest, with custom
            // traits on and a trait screen having been built.
            if (!payload.IsResume && _traitSelectionSetupViewProvider is not null && payload.CustomTraitsEnabled)
            {
                foreach (var trait in _traitSelectionSetupViewProvider.Traits)
                {
                    payload.EnableCustomTrait(trait);
                }
            }
        }
        finally
        {
            _traitSelectionSetupViewProvider = null;
            _collectionModeSetupViewProvider = null;
        }
    }

    public Task<IReadOnlyList<IHarvestSetupViewProvider>> GetHarvestSetupScreens(IGeoMapStorage mapStorage, HarvestSetupPayload payload,
        IViewFactory viewFactory, IViewModelLocator viewModelLocator, ILoggerFactory loggerFactory)
    {
        var screens = new List<IHarvestSetupViewProvider>();

        // Sequential navigation always gets the trait screen; free navigation gets the mode screen
        // only when both modes are supported and the trait screen only when custom traits are
        // enabled.
        if (payload.NavigationOrder == NavigationOrder.Sequential)
        {
            _traitSelectionSetupViewProvider = new TraitSelectionSetupViewProvider(viewFactory, viewModelLocator, loggerFactory);
            screens.Add(_traitSelectionSetupViewProvider);
        }
        else
        {
            if (payload.PlotCollector.CanCollectInMode(CollectionMode.Advanced)
                && payload.PlotCollector.CanCollectInMode(CollectionMode.Legacy))
            {
                _collectionModeSetupViewProvider = new CollectionModeSetupViewProvider(viewFactory, viewModelLocator);
                screens.Add(_collectionModeSetupViewProvider);
            }

            if (payload.CustomTraitsEnabled)
            {
                _traitSelectionSetupViewProvider = new TraitSelectionSetupViewProvider(viewFactory, viewModelLocator, loggerFactory);
                screens.Add(_traitSelectionSetupViewProvider);
            }
        }
        return Task.FromResult<IReadOnlyList<IHarvestSetupViewProvider>>(screens);
    }

    // The older callers and 007's interface take the synchronous store and the service provider.
    IList<IHarvestSetupViewProvider> IHarvestSetup.GetHarvestSetupScreens(IMapSettingStore mapSettingStore, HarvestSetupPayload payload,
        IApplicationServiceProvider applicationServiceProvider) =>
        GetHarvestSetupScreens(AsGeoMapStorage(mapSettingStore), payload, applicationServiceProvider.GetService<IViewFactory>(),
            applicationServiceProvider.GetService<IViewModelLocator>(), applicationServiceProvider.GetService<ILoggerFactory>()).GetAwaiter().GetResult().ToList();

    /// <summary>
    /// Blocks on the asynchronous resume check; the fail message is string.Empty when resume is
    /// possible.
    /// </summary>
    bool IHarvestSetup.CanResume(IMapSettingStore mapSettingStore, HarvestSetupPayload payload, out string failMessage)
    {
        var state = GetResumeState(AsGeoMapStorage(mapSettingStore), payload).GetAwaiter().GetResult();
        failMessage = state.Error;
        return state.CanResume;
    }

    void IHarvestSetup.ConfigureHarvest(IMapSettingStore mapSettingStore, HarvestSetupPayload payload, Action<string> messageNotifier) =>
        ConfigureHarvest(AsGeoMapStorage(mapSettingStore), payload, messageNotifier).GetAwaiter().GetResult();

    /// <summary>
    /// Uses the store directly when it already is an IGeoMapStorage; otherwise it is cast to
    /// IMapStorage and wrapped, so a store that is neither throws InvalidCastException.
    /// </summary>
    private static IGeoMapStorage AsGeoMapStorage(IMapSettingStore mapSettingStore) =>
        mapSettingStore as IGeoMapStorage ?? new GeoMapStorageAdapter((IMapStorage)mapSettingStore, default);

    private async Task<HarvestResumeState> TryLoadCollectionMode(IGeoMapStorage mapSettingStore, HarvestSetupPayload payload)
    {
        // A collector that supports neither mode cannot harvest at all.
        if (!payload.PlotCollector.CanCollectInMode(CollectionMode.Advanced)
            && !payload.PlotCollector.CanCollectInMode(CollectionMode.Legacy))
        {
            return new HarvestResumeState(false, Properties.Resource.HarvestSetup_PlotCollectorDoesNotSupportHarvest);
        }

        // An absent or empty stored value becomes null; other text is parsed by member name, and
        // unknown text makes Enum.Parse throw.
        var collectionMode = await mapSettingStore.GetSetting<CollectionMode?>(CollectionModeKey,
            val => string.IsNullOrEmpty(val) ? null : Enum.Parse<CollectionMode>(val!));

        if (collectionMode is null)
        {
            // Nothing stored with both modes supported is ambiguous, so resume is refused; with
            // one mode supported, that mode is assumed, for example Legacy-only gives Legacy.
            if (payload.PlotCollector.CanCollectInMode(CollectionMode.Advanced) && payload.PlotCollector.CanCollectInMode(CollectionMode.Legacy))
            {
                return new HarvestResumeState(false, Properties.Resource.HarvestSetup_NoCollectionModeFound);
            }

            collectionMode = payload.PlotCollector.CanCollectInMode(CollectionMode.Legacy) ? CollectionMode.Legacy : CollectionMode.Advanced;
        }

        // A stored mode the collector cannot use, for example Advanced saved while the collector
        // now supports only Legacy, blocks resume.
        if (!payload.PlotCollector.CanCollectInMode(collectionMode.Value))
        {
            return new HarvestResumeState(false, Properties.Resource.HarvestSetup_InvalidCollectionMode);
        }

        // On success the mode is written back, so a mode that was only inferred becomes stored for
        // later resumes.
        payload.CollectionMode = collectionMode.Value;
        await mapSettingStore.SaveSetting(CollectionModeKey, collectionMode.Value.ToString());

        return new HarvestResumeState(true, string.Empty);
    }
}
