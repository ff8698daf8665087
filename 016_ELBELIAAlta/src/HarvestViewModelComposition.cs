/*
 * Registers IHarvestScreenManager and ICycleButtonStateMachine as transient factories returning
 * the locator's cached Harvest instances, so every resolution yields the same object until Harvest
 * is cleaned.
 */
using ELBELIA.Alta.Plugins;
using ELBELIA.Plugins.Services;
using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using Microsoft.Extensions.DependencyInjection;

namespace ELBELIA.Alta;

[InjectableComposition]
internal static class HarvestViewModelComposition
{
    public static void Compose(IServiceCollection collection)
    {
        collection.AddTransient<IHarvestScreenManager>(c => c.GetRequiredService<AltaViewModelLocator>().GetHarvestViewModel());
        collection.AddTransient<ICycleButtonStateMachine>(c => c.GetRequiredService<AltaViewModelLocator>().GetCycleButtonStateMachine());
    }
}
