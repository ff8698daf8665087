/*
 * Lets a plugin supply harvest setup screens, decide whether a harvest can resume, and configure
 * it. There is an older synchronous form over IMapSettingStore and an asynchronous form over
 * IGeoMapStorage. The asynchronous members default to converting the storage with AsMapStorage and
 * calling the synchronous ones. When no current Mvvm instance exists, the older screen method
 * receives a null service provider.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ELBELIA.Alta.Harvest;
using ELBELIA.Alta.Storage.Map;
using Microsoft.Extensions.Logging;
using ELBELIA.Devices;
using ELBELIA.Alta;

namespace ELBELIA.Plugins.Services
{
    public interface IHarvestSetup
    {
        IList<IHarvestSetupViewProvider> GetHarvestSetupScreens(IMapSettingStore mapSettingStore, HarvestSetupPayload payload, IApplicationServiceProvider applicationServiceProvider);

        /// <summary>
        /// failMessage comes back beside the result, and GetResumeState packs the pair into one
        /// HarvestResumeState.
        /// </summary>
        bool CanResume(IMapSettingStore mapSettingStore, HarvestSetupPayload payload, out string failMessage);
        
        void ConfigureHarvest(IMapSettingStore mapSettingStore, HarvestSetupPayload payload, System.Action<string> messageNotifier);

        // The program's form, on the asynchronous map store. The defaults serve setups written in the
        // older form above; the program's own setup implements these.
        Task<IReadOnlyList<IHarvestSetupViewProvider>> GetHarvestSetupScreens(IGeoMapStorage mapStorage, HarvestSetupPayload payload,
            DorneBex.Mvvm.IViewFactory viewFactory, DorneBex.Mvvm.IViewModelLocator viewModelLocator, ILoggerFactory loggerFactory)
            => Task.FromResult<IReadOnlyList<IHarvestSetupViewProvider>>(GetHarvestSetupScreens(mapStorage.AsMapStorage(), payload,
                DorneBex.Mvvm.Mvvm.Current?.Container.Get<IApplicationServiceProvider>()).ToList());

        /// <summary>
        /// CanResume runs synchronously here, so the task is already complete when it is returned.
        /// </summary>
        Task<HarvestResumeState> GetResumeState(IGeoMapStorage mapStorage, HarvestSetupPayload payload)
            => Task.FromResult(new HarvestResumeState(CanResume(mapStorage.AsMapStorage(), payload, out var failMessage), failMessage));

        Task ConfigureHarvest(IGeoMapStorage mapStorage, HarvestSetupPayload payload, System.Action<string> messageNotifier)
        {
            // This runs to completion before the return, so any exception is thrown directly to
            // the caller rather than stored in the task.
            ConfigureHarvest(mapStorage.AsMapStorage(), payload, messageNotifier);
            return Task.CompletedTask;
        }
    }
}
