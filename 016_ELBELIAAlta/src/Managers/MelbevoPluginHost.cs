/*
 * Loads plugins through the base loader with the license manager, then sorts every registered
 * plugin into display groups. Groups live in an immutable dictionary keyed by PluginGrouping; each
 * group holds a list of plugins. LoadPlugins must run first: it subscribes to the registry's
 * PluginAdded event and then categorizes the plugins already registered, so later additions are
 * grouped as they arrive.
 */
#region Using Directives

using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Plugins.Licensing;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;

using DorneBex.Core;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using System.Collections.Immutable;

#endregion

namespace ELBELIA.Alta.Managers;

[Injectable<IPluginHost>(InjectAs.ForwardSingleton)]
public partial class MelbevoPluginHost : PluginHost
{
	public const string DevicesGroupName = "Devices";
	public const string GrainGageAttachmentsGroupName = "GrainGageAttachments";
	public const string GrainGagesGroupName = "GrainGages";
	public const string ObservationWedgesGroupName = "ObservationWedges";
	public const string PluginGroupName = "Plugins";

	/// <summary>
	/// Swapped atomically through ImmutableInterlocked, so a reader of CategorizedPlugins always
	/// gets a complete snapshot, even while another thread adds a plugin.
	/// </summary>
	private ImmutableDictionary<PluginGrouping, ImmutableList<IPlugin>> _categorizedPlugins =
		ImmutableDictionary<PluginGrouping, ImmutableList<IPlugin>>.Empty;

	public MelbevoPluginHost(PluginHostConfiguration pluginHostConfiguration, IServiceProvider serviceProvider,
		IServiceCollection serviceCollection, IPluginLicenseManager melbevoLicenseManager,
		ILoggerFactory loggerFactory)
		: base(pluginHostConfiguration, serviceProvider, serviceCollection, loggerFactory)
	{
		MelbevoLicenseManager = melbevoLicenseManager ?? throw new ArgumentException("Invalid Argument type.", nameof(melbevoLicenseManager));
	}

	public ImmutableDictionary<PluginGrouping, ImmutableList<IPlugin>> CategorizedPlugins => _categorizedPlugins;

	public IPluginLicenseManager MelbevoLicenseManager { get; }

	public override async Task LoadPlugins()
	{
		// With no loader, nothing new is loaded, but the handler is still attached and existing
		// registry entries are still grouped.
		if (Loader is not null)
		{
			await Loader.LoadPlugins(MelbevoLicenseManager);
		}

		// The handler is attached before the existing plugins are walked. A plugin added in
		// between can then reach CategorizePlugin twice, and the Contains check keeps it listed
		// once.
		Registry.PluginAdded += WhenAPluginIsAdded;

		CategorizePlugins();
	}

	private void AddPluginToCategorizedContainer(PluginGrouping grouping, IPlugin plugin)
	{
		// AddOrUpdate retries its delegates if another thread swaps the dictionary first. A new
		// grouping starts as a one-item list. An existing list is returned unchanged when it
		// already holds the plugin.
		ImmutableInterlocked.AddOrUpdate(ref _categorizedPlugins, grouping,
			_ => ImmutableList<IPlugin>.Empty.Add(plugin),
			(_, list) => list.Contains(plugin) ? list : list.Add(plugin)
			);
	}

	private void CategorizePlugin(IPlugin plugin)
	{
		(string? key, string? value)? categoryInfo = plugin.PluginInterfaceType switch
		{
			Type interfaceType when interfaceType == typeof(IPlotCollector) => (DevicesGroupName, Properties.Resource.Devices),
			Type interfaceType when interfaceType == typeof(IHMGrainGage) => (DevicesGroupName, Properties.Resource.Devices),
			Type interfaceType when interfaceType == typeof(IObservationWedge) => (ObservationWedgesGroupName, Properties.Resource.ObservationWedges),
			Type interfaceType when interfaceType == typeof(IPlotCollectorAttachment) => (GrainGageAttachmentsGroupName, Properties.Resource.GrainGageAttachments),
			Type interfaceType when interfaceType == typeof(IDevice) => (DevicesGroupName, Properties.Resource.Devices),
			Type interfaceType when interfaceType == typeof(IServicePlugin) => null,
			_ => (PluginGroupName, Properties.Resource.Plugins),
		};

		if (categoryInfo.HasValue)
		{
			// Every non-null arm supplies a constant key and a resource string, which is why both
			// tuple parts are dereferenced with "!".
			AddPluginToCategorizedContainer(new PluginGrouping(categoryInfo.Value.key!, categoryInfo.Value.value!), plugin);
		}
	}

	private void CategorizePlugins()
	{
		foreach (var plugin in Registry.RegisteredPlugins)
		{
			CategorizePlugin(plugin);
		}
	}

	private void WhenAPluginIsAdded(object? sender, PluginRegistrationEventArgs e)
	{
		CategorizePlugin(e.PluginObject);
	}
}
