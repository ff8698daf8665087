// Stands in for Dapplo.Microsoft.Extensions.Hosting.Wpf's hosted service: starts the WPF thread with the host and shuts the application down when the host stops.
using Microsoft.Extensions.Hosting;

namespace Dapplo.Microsoft.Extensions.Hosting.Wpf;

internal sealed class WpfHostedService(WpfThread wpfThread) : IHostedService
{
    public Task StartAsync(CancellationToken cancellationToken) => wpfThread.StartAsync();

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        if (wpfThread.Failure is { } failure)
        {
            throw new InvalidOperationException("The WPF application failed", failure);
        }

        if (wpfThread.Application is { } application && !application.Dispatcher.HasShutdownStarted)
        {
            await application.Dispatcher.InvokeAsync(application.Shutdown);
        }
    }
}
