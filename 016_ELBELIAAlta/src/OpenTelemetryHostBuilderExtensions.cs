using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using OpenTelemetry.Metrics;

namespace ELBELIA.Alta;

/// <summary>
/// Registers the program's OpenTelemetry metrics with the host.
/// </summary>
public static class OpenTelemetryHostBuilderExtensions
{
    public static IHostBuilder ConfigureOpenTelemetry(this IHostBuilder builder, Action<MeterProviderBuilder> configureMetrics)
    {
        return builder.ConfigureServices(services => services.AddOpenTelemetry().WithMetrics(configureMetrics));
    }
}
