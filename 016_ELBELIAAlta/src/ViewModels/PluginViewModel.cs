/*
 * Wraps one IPlugin for the plugin-management screen, forwarding its members and adding commands
 * that load, repair, activate or connect it. Selecting a plugin branches on its load state.
 * Connecting goes through the owning ManagePluginsViewModel with a 30-second timeout, and failures
 * become user notifications that offer a retry, the emulator or a firmware update. Whether
 * commands can run depends on this view model's Busy flag, the manager's Busy flag, the license
 * platform level and the active plot collector. Invalidate re-raises the derived properties and
 * re-checks every command that has a CanExecute rule; it runs when either Busy flag or the active
 * collector changes. Equality and hashing follow the wrapped plugin, so two wrappers of the same
 * plugin compare equal.
 */
using System.ComponentModel;
using System.Globalization;
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Plugins;
using ELBELIA.Devices;
using ELBELIA.Devices.Firmware;
using DorneBex.Licensing;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;
using Resource = ELBELIA.Alta.Properties.Resource;
using ELBELIA.Plugins;

// ReSharper disable ConvertToAutoProperty

namespace ELBELIA.Alta.ViewModels;

public partial class PluginViewModel : ViewModelBase, IPlugin, IAsyncDisposable, IEquatable<PluginViewModel>
{
    /// <summary>
    /// Owning manager: supplies the shared Busy flag, the current platform and view navigation, and
    /// performs the actual connect or disconnect for this plugin.
    /// </summary>
    private readonly ManagePluginsViewModel _manageVm;
    private readonly IPlugin _plugin;
    /// <summary>
    /// Gives access to the plot-collector accessor, the settings-provider services and the license
    /// manager used by the CanExecute rules and the image lookup.
    /// </summary>
    private readonly MelbevoPluginHost _pluginHost;

    /// <summary>
    /// Generated Busy property, set while loading or toggling a connection; OnBusyChanged calls
    /// Invalidate, so commands are re-checked on each change.
    /// </summary>
    [ObservableProperty]
    private bool _busy;

    public PluginViewModel(IPlugin plugin, MelbevoPluginHost pluginHost, ManagePluginsViewModel manageVm, ILogger<PluginViewModel> logger) : base(logger)
    {
        _plugin = plugin ?? throw new ArgumentNullException(nameof(plugin));
        _pluginHost = pluginHost ?? throw new ArgumentNullException(nameof(pluginHost));
        _manageVm = manageVm ?? throw new ArgumentNullException(nameof(manageVm));
            
        Image = FindPluginImage();

        // The manager's Busy flag and the active plot collector both feed CanSelectPlugin, so a
        // change to either must re-check this plugin's commands; both subscriptions end with this
        // view model through DisposeWith.
        _manageVm.ObservePropertyChanged().Where(p => p.PropertyName == nameof(Busy))
            .Subscribe(_ => Invalidate())
            .DisposeWith(this);
        Observable.FromEventPattern<AsyncEventArgs>(
            h => _pluginHost.Accessor.Plugins.PlotCollectors.ActiveCollectorChanged += h,
            h => _pluginHost.Accessor.Plugins.PlotCollectors.ActiveCollectorChanged -= h)
            .Subscribe(_ => Invalidate())
            .DisposeWith(this);
    }

    /// <summary>
    /// True only for a plugin that is not loaded and offers a repair function, e.g. Failed with a
    /// repair function gives true, while Loaded gives false whether or not one exists.
    /// </summary>
    public bool ActionRequired
    {
        get
        {
            var plugin = _plugin;
            return plugin is { LoadState: not PluginLoadState.Loaded, RepairFunction: not null };
        }
    }

    /// <summary>
    /// Null when the plugin's interface is not an IDevice.
    /// </summary>
    public IDevice Device => _plugin.PluginInterface as IDevice;

    /// <summary>
    /// False when there is no device, the device is not IEnableable, or it is not enabled.
    /// </summary>
    public bool Enabled => (Device as IEnableable)?.IsEnabled is true;

    /// <summary>
    /// Only Loaded and ActivationRequired count as success; NotLoaded and Failed both report a
    /// failure.
    /// </summary>
    public bool LoadFailed => _plugin.LoadState switch
    {
        PluginLoadState.Loaded or PluginLoadState.ActivationRequired => false,
        _ => true
    };

    /// <summary>
    /// Two wrappers are equal when they wrap equal plugins, matching GetHashCode below.
    /// </summary>
    public bool Equals(PluginViewModel? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return Equals(_plugin, other._plugin);
    }

    /// <summary>
    /// Handlers are attached directly to the wrapped plugin's event, so nothing is stored on this
    /// wrapper.
    /// </summary>
    public event EventHandler LoadStateChanged
    {
        add => _plugin.LoadStateChanged += value;
        remove => _plugin.LoadStateChanged -= value;
    }

    public string Image { get; private set; }

    public PluginConfiguration Configuration => _plugin.Configuration;
    public IPluginCreator Creator => _plugin.Creator;
    public string DisplayName => _plugin.DisplayName;

    public Exception LoadError => _plugin.LoadError;

    public string LoadErrorMessage => _plugin.LoadErrorMessage;
    public PluginLoadState LoadState => _plugin.LoadState;
    public PluginManifest Manifest => _plugin.Manifest;
    public string Name => _plugin.Name;
    public IEnableable PluginInterface => _plugin.PluginInterface;
    public Type PluginInterfaceType => _plugin.PluginInterfaceType;
    public Func<Task<string>> RepairFunction => _plugin.RepairFunction;
    public string RepairMessage => _plugin.RepairMessage;

    public bool RequiresGrainGage => _plugin.RequiresGrainGage;

    public string Version => _plugin.Version;

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // The local Dispose override is empty; the real cleanup is disposing the wrapped plugin.
        Dispose(false);
        await _plugin.DisposeAsync().ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }

    public async Task Load()
    {
        // Loads the wrapped plugin first, then resolves the image on the thread pool if it is
        // still unset.
        await _plugin.Load().ConfigureAwait(false);

        if (Image is null)
        {
            await Task.Run(() => Image = FindPluginImage()).ConfigureAwait(false);
        }
    }

    public static bool operator !=(PluginViewModel? left, PluginViewModel? right) => !Equals(left, right);
    public static bool operator ==(PluginViewModel? left, PluginViewModel? right) => Equals(left, right);

    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((PluginViewModel)obj);
    }

    public override int GetHashCode()
    {
        // Hashes by the wrapped plugin so it agrees with Equals.
        if (_plugin is null) return 0;
        return _plugin.GetHashCode();
    }

    public void Invalidate()
    {
        OnPropertyChanged(nameof(Enabled));
        OnPropertyChanged(nameof(ActionRequired));
        OnPropertyChanged(nameof(LoadFailed));
        SelectPluginCommand.InvalidateCanExecute();
        RepairPluginCommand.InvalidateCanExecute();
        StartPluginActivationCommand.InvalidateCanExecute();
        ToggleConnectCommand.InvalidateCanExecute();
    }

    /// <summary>
    /// Lighter than Invalidate: it re-raises only Enabled and ActionRequired and does not re-check
    /// any command.
    /// </summary>
    public void Update()
    {
        OnPropertyChanged(nameof(Enabled));
        OnPropertyChanged(nameof(ActionRequired));
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
    }

    [RelayCommand(CanExecute = nameof(CanSelectPlugin))]
    internal async Task SelectPlugin()
    {
        // Each load state maps to one action: load, explain the failure, toggle the connection, or
        // offer activation.
        switch (LoadState)
        {
            case PluginLoadState.NotLoaded:
                await LoadPlugin().ConfigureAwait(false);
                break;
            case PluginLoadState.Failed:
                await ShowLoadFailure().ConfigureAwait(false);
                break;
            case PluginLoadState.Loaded:
                // An enabled device is toggled off through the manager, and its emulator flag is
                // cleared afterwards so a later connect does not start in emulator mode.
                if (Device?.IsEnabled is true)
                {
                    await ToggleConnectionAsync().ConfigureAwait(false);
                    Device.EnableEmulator = false;
                }
                else
                {
                    await Task.Run(ConnectPlugin).ConfigureAwait(false);
                }

                break;
            case PluginLoadState.ActivationRequired:
                await ShowActivationMessage().ConfigureAwait(false);
                break;
            default:
                // Any load state not listed above is rejected.
                throw new ArgumentOutOfRangeException();
        }
        Invalidate();
    }

    [RelayCommand]
    private async Task CancelConnect()
    {
        try
        { 
            // Used as the Cancel action in connection-error notifications: it turns off emulation
            // and disables the device, and reports any failure instead of throwing.
            var device = Device;
            if (device is not null)
            {
                device.EnableEmulator = false;
                await device.Disable(false).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            await UserNotification.ShowError(ex.Message, Resource.Failed_to_disconnect).ConfigureAwait(false);
        }
        finally
        {
            Invalidate();
        }
    }

    private bool CanRepairPlugin() => RepairFunction is not null;

    private bool CanSelectPlugin()
    {
        // Blocked while this plugin or the manager is busy, so two operations cannot overlap.
        if (Busy || _manageVm.Busy) return false;

        var platform = _plugin.Manifest.MelbevoPlatform;
        // Without demo mode, a plugin whose manifest platform is above the current platform cannot
        // be selected.
        if (!_pluginHost.MelbevoLicenseManager.DemoEnabled && platform > _manageVm.CurrentPlatform)
        {
            return false;
        }

        var accessor = _pluginHost.Accessor.Plugins.PlotCollectors;
        // A plugin needing a grain gage waits for an active plot collector, except while
        // activation is required, so the activation prompt stays reachable.
        if (_plugin is { RequiresGrainGage: true, LoadState: not PluginLoadState.ActivationRequired } && accessor.ActivePlotCollectorInterface is null)
        {
            return false;
        }

        switch (_plugin.Manifest.PluginType)
        {
            // With a collector active, a collector or sensor plugin is selectable only if its
            // device is that active collector; e.g. a second collector stays disabled while the
            // first is active.
            case PluginType.PlotCollector or PluginType.PlotSensor when accessor.ActivePlotCollectorInterface is not null:
                if (accessor.ActivePlotCollectorInterface != Device) return false;
                break;
        }
        return true;
    }

    private bool CanStartPluginActivation() => CanRepairPlugin();

    private Task ConnectPlugin() => ToggleConnectionAsync();

    private string FindPluginImage()
    {
        // Lookup order: the plugin's own image, then the settings provider's image path, then a
        // ComponentContainer's path, then the default plugin resource name.
        if (_plugin.Image is not null) return _plugin.Image;
        if (_plugin.PluginInterface is null) return nameof(Resource.MelbevoPlugin);

        var settingsProvider = _pluginHost.Accessor.Plugins.SettingsProviderServices.FindForPluginInterface(_plugin.PluginInterface);
        if (settingsProvider?.ServiceInterface.ImagePath is not null)
        {
            return settingsProvider.ServiceInterface.ImagePath;
        }

        if (_plugin.PluginInterface is ComponentContainer { ImagePath: not null } c)
        {
            return c.ImagePath;
        }
        return _plugin.Image is not null ? _plugin.Image : nameof(Resource.MelbevoPlugin);
    }

    /// <summary>
    /// Load errors are only logged here; the finally block always clears Busy and refreshes the
    /// commands.
    /// </summary>
    private async Task LoadPlugin()
    {
        try
        {
            Busy = true;
            await Task.Run(Load).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex);
        }
        finally
        {
            Busy = false;
            Invalidate();
        }
    }

    [RelayCommand(CanExecute = nameof(CanRepairPlugin))]
    private async Task RepairPlugin()
    {
        // The progress message stays open until the method returns, because it is disposed by
        // await using.
        await using var msg = await ProgressMessage.ShowAsync(null, null, true);
        var repairMessage = await Task.Run(async () =>
        {
            try
            {
                // A null result means the repair succeeded; any other string is the message to
                // show. An exception becomes a formatted failure message naming the plugin.
                return await RepairFunction().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
                return string.Format(Resource.Format_Failed_to_repair__0_, DisplayName);
            }
        }).ConfigureAwait(false);

        if (repairMessage is not null)
        {
            await ShowRepairFailedMessage(repairMessage).ConfigureAwait(false);
            return;
        }

        // The repair may have changed the load state, so bindings on LoadState are told to re-read
        // it.
        OnPropertyChanged(nameof(LoadState));
        Invalidate();
    }

    /// <summary>
    /// Yes runs StartPluginActivationCommand, which goes through the repair path; No does nothing.
    /// </summary>
    private Task ShowActivationMessage() => UserNotification.ShowWarning(Resource.Question_ActivatePluginNow, Resource.ActivationRequired,
        StartPluginActivationCommand.ToNotificationAction(Resource.Yes), NotificationAction.NoOp(Resource.No));

    private Task ShowLoadFailure()
    {
        // Plugins that can be repaired get a prompt offering the repair; the others only see the
        // load error message.
        if (RepairFunction is not null)
        {
            return ShowRepairMessage();
        }

        return UserNotification.ShowWarning(LoadErrorMessage, Resource.Plugin_Load_Failed);
    }

    private Task ShowRepairFailedMessage(string repairMessage) =>
        UserNotification.ShowWarning(repairMessage, Resource.Plugin_Load_Failed);

    private Task ShowRepairMessage() =>
        UserNotification.ShowWarning(RepairMessage, Resource.Plugin_Load_Failed,
            RepairPluginCommand.ToNotificationAction(Resource.Yes), NotificationAction.NoOp(Resource.Cancel_Button_Text));

    /// <summary>
    /// Activation reuses the repair function and is enabled under the same rule.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanStartPluginActivation))]
    private Task StartPluginActivation() => RepairPlugin();

    [RelayCommand(CanExecute = nameof(CanSelectPlugin))]
    private Task ToggleConnect() => ToggleConnectionAsync();

    private async Task ToggleConnectionAsync(bool saveSettings = false)
    {
        // The whole toggle, including the manager's work, is cancelled after 30000 ms; the token
        // source is disposed once it completes.
        using var tokenSource = new CancellationTokenSource(30000);
        await ToggleConnectionAsync(tokenSource.Token, saveSettings).ConfigureAwait(false);
    }

    private async Task ToggleConnectionAsync(CancellationToken token, bool saveSettings = false)
    {
        try
        {
            Busy = true;
            // Busy is set first so every command is disabled while the progress message is shown.
            await using var _ = await ProgressMessage.ShowAsync(null, null, false);
            await _manageVm.ToggleConnectionAsync(token, this, saveSettings).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            if (ex is DeviceEnableException && ex.InnerException is FirmwareUpdateRequiredException err)
            {
                // An incompatible module on a non-stable, available release below major version 6
                // means the wrong device, e.g. a detected 5.x pre-release gives an error, while a
                // detected stable 4.x leads to the update prompt.
                if (err.IncompatibleModules.Any(f => f.DetectedVersion.ReleaseType is not (FirmwareReleaseType.Stable or FirmwareReleaseType.Unavailable) && f.DetectedVersion.Version.Major < 6))
                {
                    var message = string.Format(CultureInfo.CurrentCulture, Resource.PluginViewModel_ToggleConnectionAsync_This_device_is_incompatible_with_the_required_firmware_version___0___Ensure_you_selected_the_correct_device_, err.RequiredVersion);
                    await UserNotification.ShowError(message, Resource.PluginViewModel_ToggleConnectionAsync_Incompatible_Firmware, NotificationAction.NoOp(Resource.Ok)).ConfigureAwait(false);
                    return;
                }
                await FirmwareUpdatingViewModel.PromptUpdateFirmware(_manageVm.ViewNavigation, err.Installer, err.IncompatibleModules, err.RequiredVersion, string.Empty).ConfigureAwait(false);
                return;
            }

            // Three cases: a device without emulation gets Retry or Cancel; a failure already in
            // emulator mode gets a retry in emulator mode; a failure on real hardware also offers
            // switching to the emulator.
            if (Device?.SupportsEmulation is not true)
            {
                await UserNotification.ShowError(ex.Message, Resource.DeviceViewModel_Enable_Device_connection_error, ToggleConnectCommand.ToNotificationAction(Resource.DeviceViewModel_Enable_Retry), CancelConnectCommand.ToNotificationAction(Resource.Cancel_Button_Text)).ConfigureAwait(false);
            }
            else if (Device.EnableEmulator)
            {
                await UserNotification.ShowError(ex.Message, Resource.DeviceViewModel_Enable_Unable_to_connect_to_the_emulator_,
                    NotificationAction.ForAction(async () =>
                            {
                                Device.EnableEmulator = true;
                                await ToggleConnectionAsync(saveSettings).ConfigureAwait(false);
                            }, Resource.DeviceViewModel_Enable_Retry,
                        true),
                    CancelConnectCommand.ToNotificationAction(Resource.Cancel_Button_Text)).ConfigureAwait(false);
            }
            else
            {
                await UserNotification.ShowError(ex.Message, Resource.DeviceViewModel_Enable_Device_connection_error, NotificationAction.ForAction(async () =>
                        {
                            Device.EnableEmulator = true;
                            await ToggleConnectionAsync(saveSettings).ConfigureAwait(false);
                        },
                        Resource.UseEmulatorButton,
                        true),
                    ToggleConnectCommand.ToNotificationAction(Resource.DeviceViewModel_Enable_Retry),
                    CancelConnectCommand.ToNotificationAction(Resource.Cancel_Button_Text)).ConfigureAwait(false);
            }
            // After a failed attempt, a device left enabled is disabled again.
            if (Device?.IsEnabled is true) await Device.Disable().ConfigureAwait(false);
        }
        finally
        {
            // The title bar marks emulated mode only while the device is both enabled and
            // emulated; in every other case the postfix is cleared.
            if ((Device is { EnableEmulator: true, IsEnabled: true }))
            {
                TitleBarMessage.TitleBarPostfix = Resource.PluginViewModel_EmulatedModeTitle;
            }
            else
            {
                TitleBarMessage.TitleBarPostfix = string.Empty;
            }

            Busy = false;
            Invalidate();
        }
    }

    /// <summary>
    /// Hook called by the generated Busy setter.
    /// </summary>
    partial void OnBusyChanged(bool value) => Invalidate();
}
