/*
 * Starts the desktop program. Main sets up logging, the native SQLite library, fire-and-forget
 * error handling and the UI culture, then builds and runs a generic host that carries WPF, the
 * service registrations and the hosted services declared here. ConfigureServices fills dependency
 * injection from several composition roots, view registerers, background services and option
 * sections. The host starts those services in turn; most of them hold or load managers for the
 * host's lifetime and dispose them when it stops. The nested adapters expose the host's
 * IServiceProvider through older container and provider interfaces, and AppConfigurer runs on the
 * WPF side to show the splash screen, bind the main window and register views.
 */
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Media;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.Messaging;
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Licensing;
using ELBELIA.Alta.Listeners;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Views;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Listeners;
using ELBELIA.Plugins.Managers;
using DorneBex.CodeGen;
using DorneBex.Core;
using DorneBex.Core.IO;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using Dapplo.Microsoft.Extensions.Hosting.Wpf;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using OpenTelemetry.Metrics;
using Serilog;
using DorneBex.Wpf;
using IViewFactory = DorneBex.Mvvm.IViewFactory;
using IViewModelLocator = DorneBex.Mvvm.IViewModelLocator;
using ViewContext = DorneBex.Mvvm.ViewContext;
using Exit = System.Environment;

namespace ELBELIA.Alta;

/// <summary>
///     Defines the main entry point for the application.
/// </summary>
public static partial class Program
{
    /// <summary>
    /// Maps the language name stored in the user settings to a culture identifier. Keys are
    /// lowercase and the default comparer is case-sensitive, so a stored "French" finds no entry
    /// and falls through to the English default in ConfigureUiCulture.
    /// </summary>
    private static readonly Dictionary<string?, string?> SupportedLanguages = new()
    {
        { "english", "en" },
        { "french", "fr" },
        { "spanish", "es" },
        { "italian", "it" },
        { "portuguese", "pt" },
        { "german", "de-DE" },
        { "chinese", "zh-Hans" },
    };

    /// <summary>
    ///     Defines the main entry point for the application.
    /// </summary>
    /// <param name="args">The command line arguments.</param>
    public static async Task Main(string[] args)
    {
        // Runs before the try block, so Serilog is already set up when the catch and finally below
        // log the error and flush.
        UnifiedLogging.ConfigureSerilog(MelbevoPaths.Current.GetSpecialPath(MelbevoPaths.SpecialPath.Logs), "Melbevo", true);

        // Every failure during setup or while the host runs reaches the catch below. It is logged
        // there and then rethrown, so the process still ends with the original exception.
        try
        {
            // Initialize the SQLitePCLRaw native SQLite library.
            SQLitePCL.Batteries_V2.Init();
            SQLitePCL.raw.sqlite3_config(17, 1);

            // Ensure all unhandled asynchronous operations are caught.
            SafeFireAndForgetExtensions.Initialize(false);
            // Rethrowing is turned off in the call above, so faulted fire-and-forget tasks
            // anywhere in the program are passed to HandleSafeFireAndForgetException rather than
            // being raised again.
            SafeFireAndForgetExtensions.SetDefaultExceptionHandling(HandleSafeFireAndForgetException);

            // Ensure the thread's culture is matches the app.
            ConfigureUiCulture();

            // Reads an AppEnvironment value from the entry assembly's AssemblyMetadata attributes.
            // If the assembly has no such attribute, the value is null and the environment
            // variable is left alone.
            var environmentName = Assembly.GetEntryAssembly()?.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "AppEnvironment")?.Value;
            // A DOTNET_ENVIRONMENT value that is already set wins over the value built into the
            // assembly, so a machine or launch profile can still choose its own environment.
            if (!string.IsNullOrEmpty(environmentName) && string.IsNullOrEmpty(Exit.GetEnvironmentVariable("DOTNET_ENVIRONMENT")))
            {
                // This must happen before Host.CreateDefaultBuilder below, because the default
                // builder reads DOTNET_ENVIRONMENT to set HostingEnvironment.EnvironmentName. That
                // name picks the environment-specific settings file further down.
                Exit.SetEnvironmentVariable("DOTNET_ENVIRONMENT", environmentName);
            }

            // Get the user configurable app config
            var userAppSettings = MelbevoPaths.Current.GetSpecialPath(MelbevoPaths.SpecialPath.ApplicationData).CombineWithFilePath("appsettings.json");

            // Initialize the host
            IHost host = Host.CreateDefaultBuilder(args)
                             .ConfigureLogging()
                             .UseDefaultServiceProvider(options => options.ValidateOnBuild = false)
                             .UseContentRoot(AppContext.BaseDirectory)
                             .ConfigureAppConfiguration((context, app) =>
                             {
                                 // Both user files are optional and are not reloaded on change.
                                 // They are added after the default sources, so their keys
                                 // override those in the appsettings.json in the content root.
                                 app.AddJsonFile((string)userAppSettings, true, false);
                                 // Builds a second file name from the user file's base name plus
                                 // the environment name, for example appsettings and Staging. It
                                 // is added last, so its keys override the general user file.
                                 app.AddJsonFile((string)userAppSettings.WithName($"{userAppSettings.NameWithoutExtension}.{context.HostingEnvironment.EnvironmentName}"), true, false);
                             })
                             .ConfigureWpf(wpfBuilder =>
                             {
                                 // Registers App as the WPF application type and MainWindow as its
                                 // window. The service wiring below then resolves these through
                                 // the container.
                                 wpfBuilder.UseApplication<App>();
                                 // With ValidateOnBuild off, Build does not check that every
                                 // registration can be constructed, so a missing dependency only
                                 // shows up when that service is first resolved.
                                 wpfBuilder.UseWindow<MainWindow>();
                             })
                             .ConfigureServices(ConfigureServices)
                             .ConfigureOpenTelemetry(metrics => metrics.AddRuntimeInstrumentation())
                             .UseWpfLifetime()
                             .Build();

            // Start the app
            await host.RunAsync();
        }
        catch (Exception ex)
        {
            // Logging is wrapped separately so that a failure inside the logger cannot replace the
            // exception being rethrown.
            try
            {
                Log.Logger.Error(ex, "The application main function encountered an error");
            }
            catch
            {
                // ignored
            }

            // A bare throw keeps the original stack trace.
            throw;
        }
        finally
        {
            // Flushes buffered Serilog events on every exit path, including after the exception is
            // rethrown.
            await Log.CloseAndFlushAsync();
        }
    }

    /// <summary>
    /// The program's services: the composition roots, the view registerers, the hosted services and
    /// the configuration sections.
    /// </summary>
    public static void ConfigureServices(HostBuilderContext context, IServiceCollection services)
    {
        // Compose DI
        DorneBex.Core.JsCommonCompositionRoot.Compose(services);
        // The composition roots run in a fixed order. Where two of them add the same service type,
        // resolving a single instance returns the last registration, so moving a line can change
        // which implementation the program gets.
        DorneBex.Mvvm.JsMvvmCompositionRoot.Compose(services);
        DorneBex.Wpf.JsWpfCompositionRoot.Compose(services);
        AltaCoreCompositionRoot.Compose(services);
        HmPluginsCompositionRoot.Compose(services);
        HmDevicesPythonCompositionRoot.Compose(services);
        // AltaCompositionRoot runs last, so its registrations are the ones resolved for any type
        // it shares with the roots above.
        AltaCompositionRoot.Compose(services);

        // Add laziness
        services.AddTransient(typeof(Lazy<>), typeof(LazyService<>));

        // Add migrate-able view registers
        services.AddViewRegisterer<DorneBexWpfViewRegisterer>();
        // Every registerer added here is later enumerated by AppConfigurer.Initialize, which calls
        // RegisterViews on each of them in this order.
        services.AddViewRegisterer<HMAltaCoreViewRegisterer>();
        services.AddViewRegisterer<MelbevoViewRegisterer>();

        // Add hosted services
        services.AddHostedService<BuiltinPluginService>();
        // The host starts hosted services one after another in registration order.
        // BuiltinPluginService therefore runs its ExecuteAsync, up to its first await, before this
        // one starts.
        services.AddHostedService<NotificationService>();
        services.AddHostedService<SettingsService>();
        services.AddHostedService<DataService>();
        services.AddHostedService<DeviceListenerService>();
        services.AddHostedService<KeyListenerService>();
        services.AddHostedService<HarvestService>();
        services.AddHostedService<DataManagerService>();
        // The services above each own managers that they dispose when the stopping token fires.
        services.AddHostedService<NonActiveMapSyncService>();

        // Add configuration
        services.Configure<BackendSettings>(context.Configuration.GetSection(nameof(BackendSettings)));
        // Each options type is bound to the configuration section with the same name as the type.
        services.Configure<LicensingSettings>(context.Configuration.GetSection(nameof(LicensingSettings)));
        // Unlike the two lines above, this options type is bound to the section "BackgroundSync"
        // rather than to its own type name.
        services.Configure<BackgroundSyncSettings>(context.Configuration.GetSection("BackgroundSync"));
    }

    /// <summary>
    /// Applies the saved language to the UI thread and to WPF before any window exists.
    /// </summary>
    private static void ConfigureUiCulture()
    {
        // A null or empty value, or a name missing from SupportedLanguages, takes the else branch.
        var userLanguage = Settings.Default.Language;
        // Example: a stored "german" gives "de-DE", the UI culture becomes de-DE, and the
        // two-letter code stored below is "de".
        if (!string.IsNullOrEmpty(userLanguage) && SupportedLanguages.TryGetValue(userLanguage, out var cultureIdentifier))
        {
            // Setting only the current thread would leave thread-pool threads on the system
            // culture, so the default for new threads is set too.
            var culture = new CultureInfo(cultureIdentifier!);
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;            // Set WPF rendering language
            // The override changes the default Language of every FrameworkElement, so XAML
            // formatting and fonts follow the chosen culture. A second call for the same type
            // would throw, so this must run only once per process.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(culture.IetfLanguageTag)));
            // Saves the two-letter code, for example "fr" for "french", in a static so later code
            // can read it.
            AltaInstanceManager.CurrentApplicationTwoLetterIsoLanguageName = culture.TwoLetterISOLanguageName;
        }
        else
        {
            // In this branch the thread cultures are not changed. Only the two-letter code "en"
            // and the stored setting are set, and the setting is saved, so the next start takes
            // the "english" branch above.
            AltaInstanceManager.CurrentApplicationTwoLetterIsoLanguageName = SupportedLanguages["english"];
            Settings.Default.Language = "english";
            Settings.Default.Save();
        }
    }

    /// <summary>
    /// Receives every exception from a faulted fire-and-forget task, as registered in Main.
    /// </summary>
    private static void HandleSafeFireAndForgetException(Exception? error)
    {
        // Cancellation is expected while the app shuts down, so it is logged only as a warning.
        if (error is OperationCanceledException)
        {
            Log.Logger.Warning(error, "An exception occurred in a fire and forget operation");
        }
        else
        {
            // A failure while logging is swallowed so that the handler never throws back into the
            // task machinery.
            try
            {
                Log.Logger.Error(error, "An exception occurred in a fire and forget operation");
            }
            catch
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// Extension used in Main's builder chain. The "Logging" section controls levels and filters,
    /// and every log record is routed to the Serilog logger that Main set up.
    /// </summary>
    private static IHostBuilder ConfigureLogging(this IHostBuilder hostBuilder)
    {
        return hostBuilder.ConfigureLogging((hostContext, loggingBuilder) =>
        {
            loggingBuilder.AddConfiguration(hostContext.Configuration.GetSection("Logging"));
            // With dispose set to true, the logging provider disposes the Serilog logger when the
            // host's provider is disposed. The flush in Main's finally still runs after that.
            loggingBuilder.AddSerilog(dispose: true);
        });
    }

    /// <summary>
    /// Singleton adapter that gives the older IAppServiceContainer interface access to the host's
    /// IServiceProvider.
    /// </summary>
    [Injectable<IAppServiceContainer>(InjectAs.Singleton)]
    internal sealed class MelbevoAppServiceContainer : IAppServiceContainer, IAsyncDisposable
    {
        private readonly IServiceProvider _serviceProvider;

        public MelbevoAppServiceContainer(IServiceProvider serviceProvider)
        {
            // A missing provider fails here, at construction, rather than at the first Get call.
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        /// <summary>
        /// The host owns the provider's lifetime, so disposing this wrapper releases nothing.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            // Disposed externally
            return ValueTask.CompletedTask;
        }

        public T Get<T>()
            where T : class
        {
            // GetRequiredService throws InvalidOperationException if T is not registered, so
            // callers never get null back.
            return _serviceProvider.GetRequiredService<T>();
        }

        /// <summary>
        /// Same rule as the generic overload, for callers that only hold a Type.
        /// </summary>
        public object Get(Type type)
        {
            return _serviceProvider.GetRequiredService(type);
        }
    }

    /// <summary>
    /// Registered as the IApplication singleton.
    /// </summary>
    [Injectable<IApplication>(InjectAs.Singleton)]
    internal sealed class MelbevoApplication : DispatcherApplication
    {
        public MelbevoApplication(IAppServiceContainer container, IAsyncDispatcher dispatcher)
            : base(container, dispatcher)
        {
            // Publishes this instance through a static so that code without injection can reach
            // the application.
            DorneBex.Mvvm.Mvvm.Current = this;

            // The flag is set only when the injected dispatcher is the concrete
            // ApplicationDispatcher; any other dispatcher is left unchanged.
            if (dispatcher is ApplicationDispatcher applicationDispatcher)
            {
                applicationDispatcher.NoOpIfDispatcherIsShutdown = true;
            }
        }
    }

    /// <summary>
    /// Serves both the maker's service provider and the app core's older one, which the plugin host
    /// and the older screens are given.
    /// </summary>
    [Injectable<IAsyncApplicationServiceProvider>(InjectAs.Singleton)]
    internal sealed class ApplicationServiceProvider : IAsyncApplicationServiceProvider, IApplicationServiceProvider
    {
        /// <summary>
        /// Every service lookup through either interface goes to this provider.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Null until Dispatcher is first read; the getter below then creates one and reuses it
        /// afterwards.
        /// </summary>
        private ApplicationDispatcher _dispatcher;

        public ApplicationServiceProvider(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Explicit implementation for the DorneBex.Core interface. It returns the same shared
        /// dispatcher as the public property.
        /// </summary>
        DorneBex.Mvvm.IDispatcher DorneBex.Core.IApplicationServiceProvider.Dispatcher => Dispatcher;

        /// <summary>
        /// Throws when the type is not registered, instead of returning null as
        /// IServiceProvider.GetService usually does.
        /// </summary>
        public object GetService(Type type)
        {
            return _serviceProvider.GetRequiredService(type);
        }

        /// <summary>
        /// Creates the ApplicationDispatcher on first access and then keeps returning that one
        /// instance.
        /// </summary>
        public IAsyncDispatcher Dispatcher => _dispatcher ?? (_dispatcher = new ApplicationDispatcher());

        public T GetService<T>() where T : class => _serviceProvider.GetRequiredService<T>();

        /// <summary>
        /// Casts the shared dispatcher to the older IDispatcher interface.
        /// </summary>
        IDispatcher IApplicationServiceProvider.Dispatcher => (IDispatcher)Dispatcher;

        /// <summary>
        /// BeginInvoke queues the requery on the WPF dispatcher, so this can be called from any
        /// thread without blocking. It does nothing when there is no current Application.
        /// </summary>
        void IApplicationServiceProvider.InvalidateCommandManager()
            => Application.Current?.Dispatcher.BeginInvoke(System.Windows.Input.CommandManager.InvalidateRequerySuggested);

        /// <summary>
        /// The host's services are composed once at start; nothing can be bound afterwards.
        /// </summary>
        void IApplicationServiceProvider.LoadModule(params global::Ninject.Modules.INinjectModule[] modules)
            => throw new NotSupportedException("The program's services are composed at start; modules cannot be loaded later.");

        /// <summary>
        /// Builds a new SerilogLogger on every call, named by the caller.
        /// </summary>
        JS.Common.Logging.ILogger IApplicationServiceProvider.GetLogger(string name) => new SerilogLogger(name);

        /// <summary>
        /// Both device-logger overloads hand the work to whatever IDeviceLoggerProvider is
        /// registered in the container.
        /// </summary>
        IDeviceLogger IDeviceLoggerProvider.GetDeviceLogger(string name) => _serviceProvider.GetRequiredService<IDeviceLoggerProvider>().GetDeviceLogger(name);

        IDeviceLogger IDeviceLoggerProvider.GetDeviceLogger(Type type) => _serviceProvider.GetRequiredService<IDeviceLoggerProvider>().GetDeviceLogger(type);
    }

    /// <summary>
    /// Registered as an IWpfService singleton; Initialize is handed the running Application.
    /// </summary>
    [Injectable<IWpfService>(InjectAs.Singleton)]
    internal sealed class AppConfigurer : IWpfService
    {
        private readonly IServiceProvider _serviceProvider;

        public AppConfigurer(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// The steps run in order: the splash is shown, the XAML is loaded and services are
        /// attached, and then the main window and views are set up.
        /// </summary>
        public void Initialize(Application application)
        {
            // Names the thread this runs on, the WPF dispatcher thread, so logs and debuggers can
            // tell it apart.
            Thread.CurrentThread.Name = "WPF Dispatcher";

            // With autoClose set to true, the splash closes on its own once the application has
            // finished loading.
            SplashScreen splash = new("Images/Splash-800x800.jpg");
            splash.Show(true);

            ((App)application).InitializeComponent();
            ((App)application).UseServices(_serviceProvider);

            // Grab and initialize main window
            var mainWindow = _serviceProvider.GetRequiredService<MainWindow>();
            // The view model is resolved in the Application context, and the same context is used
            // for the home-screen view model below.
            var viewModel = _serviceProvider.GetRequiredService<IViewModelLocator>().GetViewModel<MainWindowViewModel>(ViewContext.Application);
            // The main window is bound before the view registerers run.
            mainWindow.BindViewModel(viewModel);

            // Configure view registration
            var viewFactory = _serviceProvider.GetRequiredService<IViewFactory>();
            // Goes through every IViewRegisterer registered in ConfigureServices and lets each add
            // its views to the shared factory.
            foreach (var viewRegisterer in _serviceProvider.GetServices<IViewRegisterer>())
            {
                viewRegisterer.RegisterViews(viewFactory);
            }

            // Connect streaming devices
            var homeScreenViewModel = _serviceProvider.GetRequiredService<IViewModelLocator>().GetViewModel<HomeScreenViewModel>(ViewContext.Application);
            // Task.Run moves the preload off the UI thread so startup is not blocked.
            // SafeFireAndForget sends any failure to HandleSafeFireAndForgetException.
            Task.Run(() => homeScreenViewModel.ConnectedDevices.Preload()).SafeFireAndForget();
        }
    }

    /// <summary>
    /// Turns user and toast notifications into log entries and sounds, and reports failed screen
    /// requests, for as long as the host runs.
    /// </summary>
    [LocalizableAttribute(false)]
    private sealed class NotificationService : BackgroundService
    {
        private readonly ILogger<NotificationService> _logger;

        public NotificationService(ILogger<NotificationService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The handlers are attached to static hubs, so they must be removed when the service
        /// stops, or the hubs would keep this instance alive.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            NotificationHub.UserNotificationRequest += OnUserNotificationRequested;
            NotificationHub.ToastNotificationRequest += OnToastNotificationRequested;
            // Listens for NotificationMessage so that a shutdown confirmation can detach the
            // handlers before the host stops.
            WeakReferenceMessenger.Default.RegisterSafe<NotificationMessage>(this, OnShutDownRequested);
            ScreenChangerHub.ScreenRequestFailed += WhenScreenRequestFails;

            try
            {
                // Waits until the host stops. The finally block detaches everything whether the
                // wait ends normally or by cancellation.
                await stoppingToken.AwaitCancelled();
            }
            catch (OperationCanceledException)
            {
                // Does nothing
            }
            finally
            {
                NotificationHub.UserNotificationRequest -= OnUserNotificationRequested;
                NotificationHub.ToastNotificationRequest -= OnToastNotificationRequested;
                WeakReferenceMessenger.Default.Unregister<NotificationMessage>(this);
                ScreenChangerHub.ScreenRequestFailed -= WhenScreenRequestFails;
            }
        }

        /// <summary>
        /// Turns a failed navigation into a log entry and an error notification for the user.
        /// </summary>
        private void WhenScreenRequestFails(object? sender, ScreenRequestFailedEventArgs e)
        {
            // Builds a short screen name from the message type. Example: MapViewModelMessage
            // becomes MapMessage after the first Replace and then Map after the third. The
            // matching is case-sensitive.
            var screen = e.Request.Message.GetType().Name.Replace("ViewModel", string.Empty).Replace("View", string.Empty).Replace("Message", string.Empty);
            _logger.LogError(e.ExceptionDispatchInfo.SourceException, "The {Screen} screen could not be displayed", screen);
            UserNotificationPost.SendError($"The {screen} screen could not be displayed", "Navigation Failed");
        }

        /// <summary>
        /// Only the "ConfirmShutdown" notification is acted on; every other message is ignored.
        /// </summary>
        private void OnShutDownRequested(object recipient, NotificationMessage message)
        {
            if (message.Notification != "ConfirmShutdown")
            {
                return;
            }

            // Detaches the same handlers as the finally block in ExecuteAsync. Removing them a
            // second time at stop does nothing.
            NotificationHub.UserNotificationRequest -= OnUserNotificationRequested;
            NotificationHub.ToastNotificationRequest -= OnToastNotificationRequested;
            WeakReferenceMessenger.Default.Unregister<NotificationMessage>(this);
            ScreenChangerHub.ScreenRequestFailed -= WhenScreenRequestFails;
        }

        /// <summary>
        /// Error toasts are logged at warning level; warning toasts and all others are logged at
        /// information level.
        /// </summary>
        private void OnToastNotificationRequested(object? sender, NotificationEventArgs<ToastNotification> e)
        {
            if (e.Notification.Severity == NotificationSeverity.Error)
            {
                _logger.LogWarning("TOAST NOTIFICATION: {0}", e.Notification.Caption);
                _logger.LogWarning("TOAST NOTIFICATION MSG: {0}", e.Notification.Message);
            }
            else if (e.Notification.Severity == NotificationSeverity.Warning)
            {
                _logger.LogInformation("TOAST NOTIFICATION: {0}", e.Notification.Caption);
                _logger.LogInformation("TOAST NOTIFICATION MSG: {0}", e.Notification.Message);
            }
            else
            {
                _logger.LogInformation("TOAST NOTIFICATION: {0}", e.Notification.Caption);
                _logger.LogInformation("TOAST NOTIFICATION MSG: {0}", e.Notification.Message);
            }
        }

        /// <summary>
        /// Warnings and errors also play a system sound: Hand for a warning and Asterisk for an
        /// error.
        /// </summary>
        private void OnUserNotificationRequested(object? sender, NotificationEventArgs<UserNotification> e)
        {
            switch (e.Notification.Severity)
            {
                case NotificationSeverity.Warning:
                    // For warnings, the caption is logged at information level and the message at
                    // warning level.
                    _logger.LogInformation("WARN NOTIFICATION: {0}", e.Notification.Caption);
                    _logger.LogWarning("WARN NOTIFICATION MSG: {0}", e.Notification.Message);
                    SystemSounds.Hand.Play();
                    break;
                case NotificationSeverity.Error:
                    _logger.LogWarning("ERROR NOTIFICATION: {0}", e.Notification.Caption);
                    _logger.LogWarning("ERROR NOTIFICATION MSG: {0}", e.Notification.Message);
                    SystemSounds.Asterisk.Play();
                    break;
                default:
                    _logger.LogInformation("USER NOTIFICATION: {0}", e.Notification.Caption);
                    _logger.LogInformation("USER NOTIFICATION MSG: {0}", e.Notification.Message);
                    break;
            }
        }
    }

    /// <summary>
    /// Keeps a SettingsManager alive for as long as the host runs.
    /// </summary>
    private sealed class SettingsService : BackgroundService
    {
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                // The using declaration sits inside the try block, so the manager is disposed when
                // cancellation ends the delay, before the catch block runs.
                using var settingsManager = new SettingsManager();
                // An infinite delay only ends through the stopping token. It then throws
                // TaskCanceledException, which the OperationCanceledException catch below handles.
                await Task.Delay(Timeout.InfiniteTimeSpan, stoppingToken);
            }
            catch (OperationCanceledException)
            {
                // Does nothing
            }
        }
    }

    /// <summary>
    /// Holds the consumer manager from the container and does nothing else until the host stops.
    /// </summary>
    private sealed class DataService : BackgroundService
    {
        private readonly MapDataConsumerManager _consumerManager;

        public DataService(MapDataConsumerManager consumerManager)
        {
            _consumerManager = consumerManager ?? throw new ArgumentNullException(nameof(consumerManager));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                await Task.Delay(Timeout.InfiniteTimeSpan, stoppingToken);
            }
            catch (OperationCanceledException)
            {
                // Does nothing
            }
            finally
            {
                // Disposes the manager once the host stops.
                _consumerManager.Dispose();
            }
        }
    }

    /// <summary>
    /// The three listeners are created by the container when this service is built. The service
    /// keeps them until stop and then disposes them.
    /// </summary>
    private sealed class DeviceListenerService : BackgroundService
    {
        private readonly DeviceDisconnectListener _deviceDisconnectListener;
        private readonly DeviceErrorListener _deviceErrorListener;
        private readonly DeviceWarningListener _deviceWarningListener;

        public DeviceListenerService(DeviceErrorListener deviceErrorListener, DeviceDisconnectListener deviceDisconnectListener, DeviceWarningListener deviceWarningListener)
        {
            _deviceErrorListener = deviceErrorListener ?? throw new ArgumentNullException(nameof(deviceErrorListener));
            _deviceDisconnectListener = deviceDisconnectListener ?? throw new ArgumentNullException(nameof(deviceDisconnectListener));
            _deviceWarningListener = deviceWarningListener ?? throw new ArgumentNullException(nameof(deviceWarningListener));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                await Task.Delay(Timeout.InfiniteTimeSpan, stoppingToken);
            }
            catch (OperationCanceledException)
            {
                // Does nothing
            }
            finally
            {
                // The listeners are disposed in this order: error, disconnect, warning.
                _deviceErrorListener.Dispose();
                _deviceDisconnectListener.Dispose();
                _deviceWarningListener.Dispose();
            }
        }
    }

    /// <summary>
    /// Owns the key listener for the host's lifetime and disposes it when the host stops.
    /// </summary>
    private sealed class KeyListenerService : BackgroundService
    {
        private readonly KeyListener _keyListener;

        public KeyListenerService(KeyListener keyListener)
        {
            _keyListener = keyListener ?? throw new ArgumentNullException(nameof(keyListener));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                await Task.Delay(Timeout.InfiniteTimeSpan, stoppingToken);
            }
            catch (OperationCanceledException)
            {
                // Does nothing
            }
            finally
            {
                _keyListener.Dispose();
            }
        }
    }

    /// <summary>
    /// Loads the built-in plugin once at start and then returns; nothing here waits for stop.
    /// </summary>
    private sealed class BuiltinPluginService : BackgroundService
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly PluginHostConfiguration _pluginAccessorConfiguration;
        private readonly IPluginRegistry _pluginRegistry;
        private readonly IServiceProvider _serviceProvider;

        public BuiltinPluginService(PluginHostConfiguration pluginHostConfiguration, IServiceProvider serviceProvider, IPluginRegistry pluginRegistry, ILoggerFactory loggerFactory)
        {
            _pluginAccessorConfiguration = pluginHostConfiguration ?? throw new ArgumentNullException(nameof(pluginHostConfiguration));
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _pluginRegistry = pluginRegistry ?? throw new ArgumentNullException(nameof(pluginRegistry));
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Start the built-in plugin
            var configuration = _pluginAccessorConfiguration.BuildPluginConfiguration(BuiltInPluginCreator.BuiltinManifest);
            // The plugin's logger uses the manifest's PluginName and falls back to PluginToken
            // when the name is null.
            var plugin = new Plugin<IServicePlugin>(configuration, _serviceProvider, new BuiltInPluginCreator(_loggerFactory), _loggerFactory.CreateLogger(configuration.PluginManifest.PluginName ?? configuration.PluginManifest.PluginToken));
            // The plugin is loaded before it is registered, so the registry never holds a plugin
            // that has not finished loading. If Load throws, ExecuteAsync faults and the two lines
            // below never run.
            await plugin.Load();

            // EnsureManifestExists runs after the built-in plugin has loaded and before that
            // plugin is registered.
            NoteTakingServicePluginCreator.EnsureManifestExists();
            _pluginRegistry.RegisterPlugin(plugin);
        }
    }

    /// <summary>
    /// Loads templates and identifiers and syncs collection-aware services once, then holds all
    /// seven managers until stop.
    /// </summary>
    private sealed class HarvestService : BackgroundService
    {
        private readonly BackupLogManager _backupLogManager;
        private readonly CollectionAwareServiceManager _collectionAwareServiceManager;
        private readonly IdentifierManager _identifierManager;
        private readonly NavigatorManager _navigatorManager;
        private readonly NoteTakingNavigatorManager _noteTakingNavigatorManager;
        private readonly ObservationWedgeServiceManager _observationWedgeServiceManager;
        private readonly TemplateManager _templateManager;

        public HarvestService(IdentifierManager identifierManager,
                              NavigatorManager navigatorManager,
                              TemplateManager templateManager,
                              NoteTakingNavigatorManager noteTakingNavigatorManager,
                              CollectionAwareServiceManager collectionAwareServiceManager,
                              ObservationWedgeServiceManager observationWedgeServiceManager,
                              BackupLogManager backupLogManager)
        {
            _identifierManager = identifierManager ?? throw new ArgumentNullException(nameof(identifierManager));
            _navigatorManager = navigatorManager ?? throw new ArgumentNullException(nameof(navigatorManager));
            _templateManager = templateManager ?? throw new ArgumentNullException(nameof(templateManager));
            _noteTakingNavigatorManager = noteTakingNavigatorManager ?? throw new ArgumentNullException(nameof(noteTakingNavigatorManager));
            _collectionAwareServiceManager = collectionAwareServiceManager ?? throw new ArgumentNullException(nameof(collectionAwareServiceManager));
            _observationWedgeServiceManager = observationWedgeServiceManager ?? throw new ArgumentNullException(nameof(observationWedgeServiceManager));
            _backupLogManager = backupLogManager ?? throw new ArgumentNullException(nameof(backupLogManager));
        }

        /// <summary>
        /// Templates load first, then identifiers, then the sync, each awaited in turn. Any failure
        /// other than cancellation skips the later steps and escapes the catch, but the finally
        /// block still disposes every manager.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                await _templateManager.Load();
                await _identifierManager.Load();
                await _collectionAwareServiceManager.Sync();
                await stoppingToken.AwaitCancelled();
            }
            catch (OperationCanceledException)
            {
                // Does nothing
            }
            finally
            {
                // All seven managers are disposed here, including the navigator, observation-wedge
                // and backup-log managers, which this service otherwise only holds.
                _identifierManager.Dispose();
                _navigatorManager.Dispose();
                _templateManager.Dispose();
                _noteTakingNavigatorManager.Dispose();
                _collectionAwareServiceManager.Dispose();
                _observationWedgeServiceManager.Dispose();
                _backupLogManager.Dispose();
            }
        }
    }

    /// <summary>
    /// Runs the storage migration once at start and then waits for the host to stop.
    /// </summary>
    private sealed class DataManagerService : BackgroundService
    {
        private readonly ILogger<DataManagerService> _logger;
        private readonly HybridSystemStorage _systemStorage;

        public DataManagerService(HybridSystemStorage systemStorage, ILogger<DataManagerService> logger)
        {
            _systemStorage = systemStorage ?? throw new ArgumentNullException(nameof(systemStorage));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                // The migration finishes before the wait begins.
                await _systemStorage.Migrate();
                await stoppingToken.AwaitCancelled();
            }
            catch (Exception ex)
            {
                // The catch covers every exception, including any that ends the wait. A migration
                // failure is therefore logged and the service ends without faulting the host.
                _logger.LogError(ex, "Failed to verify system integrity");
            }
        }
    }
}
