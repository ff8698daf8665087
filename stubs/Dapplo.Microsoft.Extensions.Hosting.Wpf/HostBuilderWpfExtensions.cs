// Stands in for Dapplo.Microsoft.Extensions.Hosting.Wpf's IHostBuilder extensions: runs a WPF application and its window under the generic host.
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Dapplo.Microsoft.Extensions.Hosting.Wpf;

public static class HostBuilderWpfExtensions
{
    internal const string LifetimeLinkedKey = "Dapplo.Wpf.LifetimeLinked";

    /// <summary>
    /// Registers the application and windows and a hosted service that runs them on their own STA thread.
    /// A window that is an <see cref="IWpfShell"/> is the one the application runs with.
    /// </summary>
    public static IHostBuilder ConfigureWpf(this IHostBuilder hostBuilder, Action<IWpfBuilder>? configureAction = null)
    {
        var wpfBuilder = new WpfBuilder();
        configureAction?.Invoke(wpfBuilder);

        return hostBuilder.ConfigureServices((context, services) =>
        {
            if (wpfBuilder.ApplicationType is { } applicationType)
            {
                services.AddSingleton(applicationType);
                services.AddSingleton(typeof(Application), sp => sp.GetRequiredService(applicationType));
            }

            foreach (var windowType in wpfBuilder.WindowTypes)
            {
                services.AddSingleton(windowType);
                if (typeof(IWpfShell).IsAssignableFrom(windowType))
                {
                    services.AddSingleton(typeof(IWpfShell), sp => sp.GetRequiredService(windowType));
                }
            }

            services.AddSingleton<WpfThread>();
            services.AddHostedService<WpfHostedService>();
        });
    }

    /// <summary>
    /// Links the lifetimes: the host stops when the WPF application exits.
    /// </summary>
    public static IHostBuilder UseWpfLifetime(this IHostBuilder hostBuilder)
    {
        hostBuilder.Properties[LifetimeLinkedKey] = true;
        return hostBuilder;
    }
}
