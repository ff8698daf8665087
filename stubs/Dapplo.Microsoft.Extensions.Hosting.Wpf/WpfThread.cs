// Stands in for Dapplo.Microsoft.Extensions.Hosting.Wpf's WPF thread: the STA thread that creates the application, sets up the IWpfServices and runs the shell window.
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Dapplo.Microsoft.Extensions.Hosting.Wpf;

internal sealed class WpfThread
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IHostApplicationLifetime _hostApplicationLifetime;
    private readonly bool _lifetimeLinked;
    private readonly TaskCompletionSource _started = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public WpfThread(IServiceProvider serviceProvider, IHostApplicationLifetime hostApplicationLifetime, HostBuilderContext hostBuilderContext)
    {
        _serviceProvider = serviceProvider;
        _hostApplicationLifetime = hostApplicationLifetime;
        _lifetimeLinked = hostBuilderContext.Properties.TryGetValue(HostBuilderWpfExtensions.LifetimeLinkedKey, out var linked) && linked is true;
    }

    public Application? Application { get; private set; }

    /// <summary>
    /// What ended the WPF thread after the application was created; the host is stopped and rethrows it.
    /// </summary>
    public Exception? Failure { get; private set; }

    /// <summary>
    /// Starts the thread; completes once the application object exists (or its creation failed).
    /// </summary>
    public Task StartAsync()
    {
        var thread = new Thread(Run) { IsBackground = true, Name = "WPF" };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return _started.Task;
    }

    private void Run()
    {
        try
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
            var application = _serviceProvider.GetService<Application>() ?? new Application();
            application.Exit += (_, _) =>
            {
                if (_lifetimeLinked)
                {
                    _hostApplicationLifetime.StopApplication();
                }
            };
            Application = application;
            _started.TrySetResult();

            foreach (var wpfService in _serviceProvider.GetServices<IWpfService>())
            {
                wpfService.Initialize(application);
            }

            if (_serviceProvider.GetService<IWpfShell>() is Window shell)
            {
                application.Run(shell);
            }
            else
            {
                application.Run();
            }
        }
        catch (Exception ex)
        {
            if (!_started.TrySetException(ex))
            {
                Failure = ex;
                _hostApplicationLifetime.StopApplication();
            }
        }
    }
}
