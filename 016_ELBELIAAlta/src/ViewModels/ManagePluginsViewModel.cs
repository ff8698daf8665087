/*
 * Runs a plugin-management screen. It loads plugins from the plugin host into sorted category
 * lists and tracks which plugin devices are connected. It switches device connections on and off,
 * and it records the connected plugin names and the last device in application settings.
 * Connection changes come from the public ToggleConnectionAsync, from connection-listener events
 * and from messenger notifications, and they all end in ToggleConnection or ForceDisconnect. The
 * Busy flag is passed on to the connection listener and re-checks whether the commands can run.
 * After a load, the last device saved in settings is selected again so that it reconnects.
 */
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DotNext.Threading;
using DynamicData;
using DynamicData.Binding;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Plugins.Licensing;
using ELBELIA.Devices;
using ELBELIA.Devices.Firmware;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Listeners;
using DorneBex.Core;
using DorneBex.Core.Caching;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using ELBELIA.Plugins.Hosting;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public partial class ManagePluginsViewModel
    : ScreenViewModel<ManagePluginsMessage>
{
    private readonly ISettings _appSettings;
    private readonly IApplicationSettingsProvider _appSettingsProvider;
    private readonly IPluginLicenseManager _pluginLicenseManager;
    private readonly IAccountManager _accountManager;
    private readonly ReadOnlyObservableCollection<PluginCategoryViewModel> _categories;
    private readonly SourceList<PluginCategoryViewModel> _categoriesSource;
    private readonly ReadOnlyObservableCollection<PluginViewModel> _connectedPlugins;
    private readonly SourceList<PluginViewModel> _connectedPluginsSource;
    /// <summary>
    /// Holds the devices whose forced disconnect is still running. ForceDisconnect checks this list
    /// and ignores repeated requests for the same device until the first request finishes.
    /// </summary>
    private readonly IList<IEnableable> _forcingDisconnect = new List<IEnableable>();
    private readonly IDeviceConnectionListener _connectionListener;
    /// <summary>
    /// Gives one PluginViewModel per IPlugin while the entry stays cached. On a miss, the lambda
    /// below builds the view model. Callers always go through Get, so the category lists and the
    /// connected list share the same instances.
    /// </summary>
    private readonly LruCache<IPlugin, PluginViewModel> _pluginCache;
    private readonly MelbevoPluginHost _pluginManager;
    /// <summary>
    /// Set when the view model starts reconnecting a saved device. After a successful enable,
    /// ToggleConnectionAsync reads it to chain to the next saved plugin. It is cleared whenever
    /// that path does not report success.
    /// </summary>
    private bool _autoReconnecting;
    [ObservableProperty, ReactiveProperty]
    private bool _busy;
    private bool _forceShowConnectedDevices;
    [ObservableProperty]
    private string? _headerText;
    [ObservableProperty]
    private bool _loadingPlugins;
    /// <summary>
    /// Holds the one load that is running or has finished. SafeLoadPlugins starts a load only while
    /// this is null, and the RefreshLoadedPlugins notification resets it so that a new load can
    /// run.
    /// </summary>
    private AsyncLazy<bool>? _pluginsLoaded;
    private PluginCategoryViewModel? _selectedCategory;
    [ObservableProperty]
    private IList<PluginGroupViewModel>? _selectedCategoryPluginGroups;
    [ObservableProperty]
    private IList<PluginViewModel>? _selectedCategoryPlugins;

    protected internal IViewNavigation ViewNavigation { get; }

    public ManagePluginsViewModel(
        MelbevoPluginHost pluginManager,
        IAsyncDispatcher dispatcher,
        IDeviceConnectionListenerControl connectionListener,
        ISettings appSettings,
        IApplicationSettingsProvider appSettingsProvider,
        IPluginLicenseManager licenseManager,
        IAccountManager accountManager,
        IViewNavigation viewNavigation,
        ILoggerFactory loggerFactory) : base(loggerFactory)
    {
        _pluginManager = pluginManager.ThrowIfNull();
        _connectionListener = connectionListener.ThrowIfNull();
        _appSettings = appSettings.ThrowIfNull();
        _appSettingsProvider = appSettingsProvider.ThrowIfNull();
        _pluginLicenseManager = licenseManager.ThrowIfNull();
        _accountManager = accountManager.ThrowIfNull();
        ViewNavigation = viewNavigation.ThrowIfNull();

        // These event subscriptions are removed in Dispose, and UnregisterAll there drops the
        // messenger registrations made below.
        _connectionListener.DeviceDisabled += OnDeviceDisconnect;
        _connectionListener.DeviceEnabled += OnDeviceConnect;
        _pluginManager.Registry.PluginAdded += WhenPluginAdded;

        HeaderText = Properties.Resource.Plugins;

        _pluginCache = new LruCache<IPlugin, PluginViewModel>(
            plugin => new PluginViewModel(plugin, _pluginManager, this, loggerFactory.CreateLogger<PluginViewModel>()),
            100);

        _categoriesSource = new SourceList<PluginCategoryViewModel>()
            .DisposeWith(this);

        // Changes are sorted with the same comparer that UnsafeLoadPlugins uses and are marshalled
        // to the UI dispatcher before binding. This lets the source be edited from Task.Run while
        // the bound collection only changes on the UI thread.
        _categoriesSource
            .Connect()
            .Sort(new PluginCategorySortComparer(), SortOptions.None, resetThreshold: 50)
            .ObserveOnUI(dispatcher)
            .Bind(out _categories, 25)
            .Subscribe()
            .DisposeWith(this);

        _connectedPluginsSource = new SourceList<PluginViewModel>()
            .DisposeWith(this);

        // The connected list follows the same pipeline but sorts with the plugin comparer from
        // PluginCategoryViewModel.
        _connectedPluginsSource
            .Connect()
            .Sort(PluginCategoryViewModel.PluginSortComparer.Default, SortOptions.None, resetThreshold: 50)
            .ObserveOnUI(dispatcher)
            .Bind(out _connectedPlugins, 25)
            .Subscribe()
            .DisposeWith(this);

        // Receive disconnect/connect calls from outside
        WeakReferenceMessenger.Default.RegisterSafe<NotificationMessage<IDevice>>(this, HandleDeviceMessages);

        WeakReferenceMessenger.Default.RegisterSafe<NotificationMessage>(this, OnNotificationMessageReceived);

        WeakReferenceMessenger.Default.Register<ShutdownMessage>(this, WhenShutdownMessageReceived);

        // Every Busy change is sent to the connection listener and re-evaluates CanExecute for
        // both commands. This keeps ShowPlugins and category selection in step with loading and
        // connecting.
        BusyObservable.Subscribe(b =>
        {
            connectionListener.SetBusy(b);
            InvalidateCommands();
        }).DisposeWith(this);
    }
    public ReadOnlyObservableCollection<PluginViewModel> ConnectedPlugins
        => _connectedPlugins;
    public MelbevoPlatform CurrentPlatform => (MelbevoPlatform)_pluginManager.MelbevoLicenseManager.CurrentPlatform;
    public ReadOnlyObservableCollection<PluginCategoryViewModel> PluginCategories
        => _categories;

    public PluginCategoryViewModel? SelectedCategory
    {
        get => _selectedCategory;
        // Setting the category that is already current and still selected does nothing. Otherwise
        // the previous category is marked unselected, and PropertyChanging is raised exactly once
        // before the field changes. The new category's IsSelected flag is not touched here.
        set
        {
            var unselected = false;
            if (_selectedCategory is not null)
            {
                if (ReferenceEquals(_selectedCategory, value) && _selectedCategory.IsSelected) return;
                OnPropertyChanging();
                unselected = true;
                _selectedCategory.IsSelected = false;
            }

            if (!unselected) OnPropertyChanging();
            _selectedCategory = value;
            OnPropertyChanged();
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (!disposing) return;
        _connectionListener.DeviceDisabled -= OnDeviceDisconnect;
        _connectionListener.DeviceEnabled -= OnDeviceConnect;
        _pluginManager.Registry.PluginAdded -= WhenPluginAdded;
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    public bool ShowConnectedDevices
    {
        get
        {
            // The getter returns true when the flag is forced, when demo mode is on, or when a
            // license token exists and at least one category is present. For example, with no
            // token, no demo and no forcing, it returns false even if plugins are loaded.
            var enabledCount = _pluginManager.CategorizedPlugins.Count;
            var hasLicense = _accountManager.PrimaryLicenseManager?.SelectedLicense?.HasLicenseToken ?? false;

            return !(!_forceShowConnectedDevices && (!hasLicense || enabledCount <= 0) &&
                     !_pluginLicenseManager.DemoEnabled);
        }
        set
        {
            _forceShowConnectedDevices = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// A reshow keeps the plugins that were already loaded. Only a first show goes on to load them.
    /// </summary>
    public override async Task OnAppeared(ManagePluginsMessage message)
    {
        await base.OnAppearing(message);

        if (message.IsReshow) return;

        await SafeLoadPlugins();
    }

    public Task Preload() => SafeLoadPlugins();

    /// <summary>
    /// The plugin is added to the connected list before an enable so that it shows while
    /// connecting. Any failure is captured so that the list and settings can still be matched to
    /// the device's real IsEnabled state. After that, the failure is rethrown with its original
    /// stack.
    /// </summary>
    public async Task ToggleConnectionAsync(CancellationToken token, PluginViewModel plugin, bool saveSettings = false)
    {
        Busy = true;
        var device = plugin.Device;
        if (!device.IsEnabled)
        {
            AddConnectedPlugin(plugin);
        }
        Exception? ex = null;
        try
        {
            try
            {
                await ToggleConnection(token, plugin.Device);
            }
            catch (Exception e)
            {
                // A firmware-update-required failure, whether direct or wrapped once, also hides
                // this screen's message before it is logged and rethrown.
                if (e is FirmwareUpdateRequiredException or { InnerException: FirmwareUpdateRequiredException })
                {
                    Message?.TryHide();
                }

                Logger.LogError(e);
                throw;
            }
        }
        catch (Exception e)
        {
            ex = e;
        }

        var successful = false;
        // This branch checks the device state after the attempt, not the direction that was
        // requested. A failed enable leaves the device disabled, so it falls into the removal
        // branch.
        if (device.IsEnabled)
        {
            AddConnectedPlugin(plugin);
            // During an auto-reconnect, a successful connection clears Busy and moves on to the
            // next saved plugin instead of ending the sequence here.
            if (_autoReconnecting)
            {
                // Busy should be handled by selected category, now that it's loaded.
                Busy = false;
                if (await ReconnectPreviousSessionPlugins())
                {
                    successful = true;
                }
            }
        }
        else
        {
            _connectedPluginsSource.Remove(plugin);
            _appSettings.RemoveConnectedPlugin(plugin.Name);
            _appSettings.Save();
        }

        if (!successful)
        {
            Busy = false;
            _autoReconnecting = false;
        }

        if (ex is not null)
        {
            ExceptionDispatchInfo.Throw(ex);
        }
    }

    /// <summary>
    /// Adding the same plugin twice is allowed. Only the first add writes settings, but Update runs
    /// on every call.
    /// </summary>
    private void AddConnectedPlugin(PluginViewModel plugin)
    {
        if (_connectedPluginsSource.Items.Contains(plugin) is false)
        {
            _connectedPluginsSource.Add(plugin);

            // Only grain-gage and plot-collector plugins become the remembered LastDevice. Other
            // types are only added to the connected-plugin names.
            if (plugin.Manifest.PluginType is PluginType.GrainGage or PluginType.PlotCollector)
            {
                _appSettings.LastDevice = plugin.Name;
            }

            _appSettings.AddConnectedPlugin(plugin.Name);
            _appSettings.Save();
        }

        plugin.Update();
    }

    private bool CanShowPlugins() => !LoadingPlugins;

    [RelayCommand]
    private Task Close() => Message!.TryHide();

    private async Task DisconnectDevice(IEnableable device)
    {
        await ForceDisconnect(device);
        InvalidateCommands();
    }

    /// <summary>
    /// When the device is still enabled, it is switched off through ToggleConnection. When it is
    /// already disabled, Disable(false) runs and the matching plugin is removed from the list and
    /// settings. The finally block clears the guard even if disabling throws, so a later request
    /// can try again.
    /// </summary>
    private async Task ForceDisconnect(IEnableable device)
    {
        if (_forcingDisconnect.Contains(device))
        {
            Logger.LogInformation("Already awaiting disconnect for {Device}", device);
            return;
        }

        _forcingDisconnect.Add(device);
        try
        {
            var plugin = _connectedPluginsSource.Items.FirstOrDefault(plugin => plugin.Device == device);
            if (device.IsEnabled)
            {
                await ToggleConnection(CancellationToken.None, device);
            }
            else
            {
                await device.Disable(false);

                if (plugin is not null)
                {
                    _connectedPluginsSource.Remove(plugin);
                    _appSettings.RemoveConnectedPlugin(plugin.Name);
                    _appSettings.Save();
                }
            }

            plugin?.Invalidate();
        }
        finally
        {
            _forcingDisconnect.Remove(device);
        }
    }

    private void HandleDeviceMessages(object recipient, NotificationMessage<IDevice>? message)
    {
        switch (message?.Notification)
        {
            // An enabled device is switched off. A device that is already disabled goes through
            // the force-disconnect cleanup instead. The work runs on the thread pool, and
            // SafeFireAndForget deals with its exceptions, so the messenger caller does not wait.
            case "DisconnectDevice"
                when message.Content is not null:
                Task.Run(message.Content.IsEnabled
                    ? () => ToggleConnection(CancellationToken.None, message.Content)
                    : () => DisconnectDevice(message.Content)).SafeFireAndForget();

                break;
        }
    }

    private void InvalidateCommands()
    {
        SelectPluginCategoryCommand.InvalidateCanExecute();
        ShowPluginsCommand.InvalidateCanExecute();
    }

    /// <summary>
    /// Covers devices that are enabled outside this view model. If a matching plugin is registered
    /// and the device is not listed yet, it is added through the cache so that it shares the
    /// instance used in the categories.
    /// </summary>
    private void OnDeviceConnect(object? sender, EnabledEventArgs e)
    {
        var isConnected = _connectedPluginsSource.Items.Any(plugin => plugin.Device == e.Enableable);
        if (!isConnected)
        {
            var actualPlugin = _pluginManager.Registry.FindPluginByInterface(e.Enableable);
            if (actualPlugin is not null)
            {
                AddConnectedPlugin(_pluginCache.Get(actualPlugin)!);
            }
        }

        InvalidateCommands();
    }

    private async void OnDeviceDisconnect(object? sender, DisabledEventArgs e)
    {
        // Let's not disabled the plugin if it's recoverable on its own
        if (e is { Unexpected: true, Recoverable: true }) return;

        // The disconnect runs inside HandleAsync of the event args, which this async void handler
        // awaits.
        await e.HandleAsync(async () =>
        {
            await DisconnectDevice(e.Enableable);
        });
    }

    private void OnNotificationMessageReceived(object recipient, NotificationMessage message)
    {
        // Connected devices are forced visible while the reload runs. Clearing the lazy lets
        // SafeLoadPlugins start a new load instead of returning at once.
        if (message.Notification is not "RefreshLoadedPlugins") return;
        Task.Run(async () =>
        {
            ShowConnectedDevices = true;
            _pluginsLoaded = default;
            await SafeLoadPlugins();
            ShowConnectedDevices = false;
        }).SafeFireAndForget();
    }

    private async Task<bool> ReconnectPreviousSessionPlugins()
    {
        // Walks the saved plugin names in their saved order and picks the first registered plugin
        // that loaded validly and is not enabled yet. For example, with saved names [A, B] and A
        // already enabled, B is chosen.
        var lastPlugin = _appSettings.LastConnectedPlugins?.Join(_pluginManager.Registry.RegisteredPlugins, pluginName => pluginName, plugin => plugin.Name, (pluginName, plugin) => plugin).FirstOrDefault(plugin => plugin.LoadState == PluginLoadState.Valid && !plugin.PluginInterface.IsEnabled);

        if (lastPlugin is not null)
        {
            // Setting the flag before SelectPlugin means the next successful enable in
            // ToggleConnectionAsync chains again. This continues until no saved plugin is left to
            // connect.
            _autoReconnecting = true;
            var lastConnectedPlugin = _pluginCache.Get(lastPlugin);
            await lastConnectedPlugin!.SelectPlugin();
        }

        return false;
    }


    /// <summary>
    /// A failure inside the load becomes a false result from the lazy instead of an exception. A
    /// failed load stays installed in the field, so no retry happens until a refresh resets it.
    /// </summary>
    private async Task SafeLoadPlugins()
    {
        try
        {
            var pluginsLoaded = new AsyncLazy<bool>(async _ =>
            {
                try
                {
                    await UnsafeLoadPlugins();
                }
                catch
                {
                    return false;
                }

                return true;
            }, false);

            // Only the caller that installs its lazy awaits the load. A concurrent or later caller
            // returns at once without waiting for the running load.
            if (Interlocked.CompareExchange(ref _pluginsLoaded, pluginsLoaded, null) is null)
            {
                await pluginsLoaded.WithCancellation(CancellationToken.None);
            }
        }
        catch (Exception)
        {
            Logger.LogError("Failed to load plugins");
        }
    }

    [RelayCommand]
    private void SelectPluginCategory(PluginCategoryViewModel category)
    {
        SelectedCategory = category;
    }

    [RelayCommand(CanExecute = nameof(CanShowPlugins))]
    private Task ShowPlugins()
    {
        var message = new ManagePluginsMessage(this);
        return message.Show();
    }

    private async Task ToggleConnection(CancellationToken token, IEnableable device)
    {
        // Cancellation is checked only before the toggle starts. The Enable and Disable calls
        // below do not receive the token.
        token.ThrowIfCancellationRequested();
        // When developer mode is on in settings, plot collectors get the developer flag before
        // every toggle, in both directions.
        if (ReservedApplicationSettings.GetDeveloperModeEnabled(_appSettingsProvider) &&
            device is IPlotCollector advancedPlotCollector)
        {
            advancedPlotCollector.IsDeveloperModeActive = true;
        }


        if (device.IsEnabled is false)
        {
            await device.Enable();
        }
        else
        {
            await device.Disable();
        }

        // Switching off a grain gage clears the remembered last device, so the next load does not
        // reconnect it.
        if (device is IHMGrainGage && !device.IsEnabled)
        {
            _appSettings.LastDevice = null;
            _appSettings.Save();
        }
    }

    private async Task UnsafeLoadPlugins()
    {
        try
        {
            Busy = true;
            LoadingPlugins = true;
            // The host loads on the thread pool while the progress message is shown. The progress
            // message is disposed once categories are rebuilt.
            var loadTask = Task.Run(async () => await _pluginManager.LoadPlugins());
            await using (var progress = await ProgressMessage.ShowAsync())
            {
                await loadTask;
                // Categories with no plugins are dropped. Sorting here, before AddRange, gives
                // SelectedCategory the category that comes first in display order.
                var categories = _pluginManager.CategorizedPlugins.Where(c => !c.Value.IsEmpty)
                .Select(category => new PluginCategoryViewModel(category.Key, category.Value.Select(p => _pluginCache.Get(p)!).ToList()))
                .ToList();

                categories.Sort(new PluginCategorySortComparer());

                _categoriesSource.Clear();
                _categoriesSource.AddRange(categories);

                // Set the VM property
                SelectedCategory = categories.FirstOrDefault();
            }
        }
        finally
        {
            // These flags are cleared even when loading throws. The exception then reaches the
            // lazy in SafeLoadPlugins, which turns it into false.
            LoadingPlugins = false;
            Busy = false;
        }

        // The saved last device is searched only among the loaded plot collectors. Selecting the
        // first plugin whose name matches sets up the reconnect chain, and the loop ends there.
        var lastDeviceName = _appSettings.LastDevice;
        if (!string.IsNullOrEmpty(lastDeviceName))
        {
            foreach (var plugin in _pluginManager.Accessor.Plugins.PlotCollectors.LoadedPlugins)
            {
                if (plugin.Name != lastDeviceName) continue;

                _autoReconnecting = true;

                var viewModel = _pluginCache.Get(plugin)!;
                await viewModel.SelectPlugin();
                return;
            }
        }
    }

    private void WhenPluginAdded(object? sender, PluginRegistrationEventArgs e)
    {
        // Registering a plugin of any of these device interfaces forces the connected-devices view
        // to show, even without a license.
        if (e.PluginObject.PluginInterfaceType == typeof(IPlotCollector) ||
            e.PluginObject.PluginInterfaceType == typeof(IHMGrainGage) ||
            e.PluginObject.PluginInterfaceType == typeof(IObservationWedge) ||
            e.PluginObject.PluginInterfaceType == typeof(IPlotCollectorAttachment) ||
            e.PluginObject.PluginInterfaceType == typeof(IDevice)
           )
        {
            ShowConnectedDevices = true;
        }
    }

    private async void WhenShutdownMessageReceived(object recipient, ShutdownMessage message)
    {
        // On shutdown, each connected device that is still enabled is disabled in turn. The first
        // failure ends the whole loop, and the remaining devices are left as they are.
        if (_connectedPluginsSource.Items.Count is 0) return;

        await message.HandleAsync(async () =>
        {
            foreach (var device in _connectedPluginsSource.Items.Select(p => p.Device).NotNull())
            {
                try
                {
                    if (!device.IsEnabled) continue;

                    await device.Disable();
                }
                catch
                {
                    return;
                }
            }
        });
    }

    /// <summary>
    /// Orders categories by a fixed group rank: GrainGages 1, Devices 2, GrainGageAttachments 3,
    /// ObservationWedges 4, and any other group 5. Categories with the same rank are ordered by an
    /// ordinal compare of DisplayName, so "Zeta" sorts before "alpha" because uppercase letters
    /// come first.
    /// </summary>
    private sealed class PluginCategorySortComparer : IComparer<PluginCategoryViewModel?>
    {
        public int Compare(PluginCategoryViewModel? x, PluginCategoryViewModel? y)
        {
            int GetSortOrder(PluginCategoryViewModel category)
            {
                return category.Grouping.GroupName switch
                {
                    "GrainGages" => 1,
                    "Devices" => 2,
                    "GrainGageAttachments" => 3,
                    "ObservationWedges" => 4,
                    _ => 5 // default order for other types
                };
            }

            // A null on either side counts as equal to the other value rather than sorting first
            // or last.
            if (x == null || y == null) return 0;

            var xOrder = GetSortOrder(x);
            var yOrder = GetSortOrder(y);

            if (xOrder == yOrder)
            {
                // If both items are of the same type, compare them by name
                return String.Compare(x.DisplayName, y.DisplayName, StringComparison.Ordinal);
            }

            // Otherwise, compare by order
            return xOrder.CompareTo(yOrder);
        }
    }
}
