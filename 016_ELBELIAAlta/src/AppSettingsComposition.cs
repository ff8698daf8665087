/*
 * Registers the licensing and back-end settings as singletons read from the registered ISettings,
 * so consumers can inject either object directly. Each is read when first resolved.
 */
using ELBELIA.Alta.Properties;
using DorneBex.Core;
using DorneBex.Licensing.Model.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace ELBELIA.Alta
{
    /// <summary>
    /// Forwards for each alta setting. 
    /// </summary>
    [InjectableComposition]
    static class AppSettingsComposition
    {
        public static void Compose(IServiceCollection collection)
        {
            collection.AddSingleton(s => s.GetRequiredService<ISettings>().LicensingSettings);
            collection.AddSingleton(s => s.GetRequiredService<ISettings>().BackendSettings);
        }
    }
}
