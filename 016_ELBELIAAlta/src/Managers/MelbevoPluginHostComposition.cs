/*
 * Registers one MelbevoPluginHost singleton and exposes its registry, accessor and the accessor's
 * plugin service sets as singletons. Each of these resolves through the same host instance.
 */
#region Using Directives

using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Plugins.Licensing;
using ELBELIA.Plugins.Hosting;

using DorneBex.Core;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

#endregion

namespace ELBELIA.Alta.Managers;

[InjectableComposition]
internal static class MelbevoPluginHostComposition
{
	public static void Compose(IServiceCollection collection)
	{
		// The host is built by a factory so it can receive the IServiceCollection being composed,
		// captured here from the method argument.
		collection.AddSingleton(s => new MelbevoPluginHost(s.GetRequiredService<PluginHostConfiguration>(), s, collection, s.GetRequiredService<IPluginLicenseManager>(), s.GetRequiredService<ILoggerFactory>()));

		collection.AddSingleton(s => s.GetRequiredService<MelbevoPluginHost>().Registry);
		// The accessor is registered both under its own type and as IPluginAccessor. Both
		// registrations return the same object.
		collection.AddSingleton(s => s.GetRequiredService<MelbevoPluginHost>().Accessor);
		collection.AddSingleton<IPluginAccessor>(s => s.GetRequiredService<MelbevoPluginHost>().Accessor);
		// Each of these factories runs on first request and caches what the accessor held at that
		// moment.
		collection.AddSingleton(s => s.GetRequiredService<MelbevoPluginHost>().Accessor.Plugins.CollectionAwareServices);
		collection.AddSingleton(s => s.GetRequiredService<MelbevoPluginHost>().Accessor.Plugins.KeyHandlerServices);
		collection.AddSingleton(s => s.GetRequiredService<MelbevoPluginHost>().Accessor.Plugins.SettingsProviderServices);
		collection.AddSingleton(s => s.GetRequiredService<MelbevoPluginHost>().Accessor.Plugins.HarvestSetupServices);
		collection.AddSingleton(s => s.GetRequiredService<MelbevoPluginHost>().Accessor.Plugins.NavigationServices);
		collection.AddSingleton(s => s.GetRequiredService<MelbevoPluginHost>().Accessor.Plugins.PlotCollectors);
	}
}
