/*
 * Registers INoteTakingNavigator as transient, read on each resolve from the NoteTakingNavigator
 * property of the container's NoteTakingNavigatorManager.
 */
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.NoteTaking;
using DorneBex.Core;
using Microsoft.Extensions.DependencyInjection;

namespace ELBELIA.Alta.Managers;

[InjectableComposition]
internal static class NoteTakingNavigatorManagerComposition
{
    public static void Compose(IServiceCollection collection)
    {
        collection.AddTransient<INoteTakingNavigator>(s => s.GetRequiredService<NoteTakingNavigatorManager>().NoteTakingNavigator);
    }
}
