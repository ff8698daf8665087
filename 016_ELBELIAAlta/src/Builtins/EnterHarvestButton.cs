/*
 * A main-menu button that starts harvesting or note taking. Its caption, icon and image follow the
 * active plot collector and the navigation order, and it refreshes whenever the active collector
 * changes. A click checks the harvest license and the free disk space. It then opens either the
 * map selector or the collection setup overlay for an already known map. The button's command is
 * enabled only while no device is busy connecting or disconnecting. Initialize must be called
 * before the click if the map-selection step is to be skipped.
 */
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Core;
using ELBELIA.Alta.Licensing;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Helpers;
using ELBELIA.Alta.ViewModels.Maps;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Devices;
using ELBELIA.Plugins.Listeners;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using Microsoft.Extensions.Logging;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins
{
    /// <summary>
    /// Button class that implements main screen menu item to signal enter into harvest mode.
    /// </summary>
    [Injectable(InjectAs.Transient)]
    public partial class EnterHarvestButton : MainMenuButton
    {
        #region Fields

        /// <summary>
        /// This name is passed to the base main-menu button and identifies this button among the
        /// menu items.
        /// </summary>
        public const string ButtonName = "enterHarvest";
        private readonly ISettings _appSettings;
        private readonly ILicenseChecker _licenseChecker;
        private readonly IDeviceConnectionListener _listener;
        private readonly IPluginAccessor _pluginAccessor;

        /// <summary>
        /// This stays null until Initialize is called. While it is null, a click goes through the
        /// map selector; once it is set, the click goes straight to the collection setup for that
        /// map.
        /// </summary>
        private ActiveMapInfo? _activeMapInfo = default;

        #endregion // Fields

        #region Constructors
        
        /// <summary>
        /// Create a new instance of <see cref="EnterHarvestButton"/>.
        /// </summary>
        /// <param name="pluginAccessor">Application plugin accessor.</param>
        /// <param name="listener">Observer of device connections.</param>
        /// <param name="appSettings">Application settings saved to disk.</param>
        /// <exception cref="ArgumentNullException">One or more arguments are null.</exception>
        public EnterHarvestButton(IPluginAccessor pluginAccessor, IDeviceConnectionListener listener, ILicenseChecker licenseChecker, ISettings appSettings, ILoggerFactory loggerFactory) : base(ButtonName, loggerFactory)
        {
            _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
            _listener = listener ?? throw new ArgumentNullException(nameof(listener));
            _licenseChecker = licenseChecker ?? throw new ArgumentNullException(nameof(licenseChecker));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));

            // The caption and image come from the active collector, so each change of collector
            // calls Invalidate to recompute them.
            _pluginAccessor.Plugins.PlotCollectors.ActiveCollectorChanged += WhenActivePlotCollectorChanges;
            // Invalidate is called once here so the button has its appearance before the first
            // collector change.
            this.Invalidate();

            // Always first.
            this.SortOrder = -1;

            // Whenever the listener reports a change in device busy state, the generated command
            // re-evaluates CanEnterHarvest. The subscription is disposed together with the button.
            Observable.FromEventPattern(h => _listener.IsDeviceBusyChanged += h, h => _listener.IsDeviceBusyChanged -= h)
                .Subscribe(_ =>
                {
                    this.EnterHarvestCommand.InvalidateCanExecute();
                })
                .DisposeWith(this);
        }

        #endregion // Constructors

        #region Click

        /// <summary>
        /// Handler method for when this button is clicked.
        /// </summary>
        /// <returns>A new task.</returns>
        protected override Task OnClick() => EnterHarvest();

        #endregion // Click

        #region Methods

        /// <summary>
        /// Initialize the comparable prior state map ahead of concrete screen change.
        /// </summary>
        /// <param name="mapInfo">Identifying map information.</param>
        public void Initialize(ActiveMapInfo mapInfo) => _activeMapInfo = mapInfo;

        /// <summary>
        /// Invalidate button appearance that depends on better understanding of state.
        /// </summary>
        public void Invalidate()
        {
            // A collector that exposes collection information supplies its own wording, and its
            // own image if it has one.
            if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is ICollectionInfo info)
            {
                this.DisplayName = info.CollectionVerbage;
                this.Icon = ButtonIcons.Default;
                // An empty or null image path falls back to the image of the active collector
                // plugin.
                this.CustomContent = !string.IsNullOrEmpty(info.CollectionImagePath) ? info.CollectionImagePath : _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorPlugin!.Image;
            }
            else
            {
                // Without collection information, the Harvest order gives the harvest icon and
                // caption; any other order gives note-taking ones.
                this.Icon = _pluginAccessor.Plugins.NavigationServices.NavigationOrder == NavigationOrder.Harvest ? ButtonIcons.Harvest : ButtonIcons.NoteTaking;
                this.CustomContent = null;
                this.DisplayName = _pluginAccessor.Plugins.NavigationServices.NavigationOrder != NavigationOrder.Harvest ?
                    Resource.NoteTaking : Resource.Harvest;
            }

            // Refreshes the command so its enabled state matches the new appearance.
            this.InvalidateCommand();
        }

        private bool CanEnterHarvest() => !_listener.IsDeviceBusy;

        /// <summary>
        /// The CommunityToolkit generator turns this into EnterHarvestCommand, enabled only while
        /// CanEnterHarvest returns true. OnClick calls the method directly, without going through
        /// the command.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanEnterHarvest))]
        private async Task EnterHarvest()
        {
            LicenseCheck lic = await _licenseChecker.CheckHarvestLicense().ConfigureAwait(false);
            // An unlicensed result ends the click silently here; any message to the user comes
            // from the license checker itself.
            if (!lic.IsLicensed)
                return;

            long spaceRemaining = StorageHelper.GetAvailableFreeSpace();
            long minFreeDiskSpaceBytes = LowDiskSpaceSettingsViewModel.GetMinimumFreeDiskSpaceBytes(_appSettings);
            // Both disk checks use less-than-or-equal. For example, with a 2 GB minimum and a 10
            // GB recommendation, 2 GB free blocks the harvest, while 5 GB free shows a warning
            // toast and continues.
            if (spaceRemaining <= minFreeDiskSpaceBytes)
            {
                string bytesString = StorageHelper.GetBytesReadable(minFreeDiskSpaceBytes);
                string dangerMessage = string.Format(Resource.HardDriveDangerouslyFullHarvestNotAvailable__0__, bytesString);

                // show modal and don't proceed
                await UserNotification.ShowError(
                    dangerMessage,
                    Resource.LowDiskSpace).ConfigureAwait(false);
                return;
            }

            long recommendedFreeDiskSpaceBytes = LowDiskSpaceSettingsViewModel.GetRecommendedFreeDiskSpaceBytes(_appSettings);
            // This check is reached only above the minimum, so it warns but never stops the
            // harvest.
            if (spaceRemaining <= recommendedFreeDiskSpaceBytes)
            {
                string bytesString = StorageHelper.GetBytesReadable(recommendedFreeDiskSpaceBytes);
                string warningMessage = string.Format(Resource.LimitedHardDriveSpace__0__, bytesString);

                // show toast and proceed
                await ToastNotification.ShowWarning(
                    warningMessage,
                    Resource.LowDiskSpace).ConfigureAwait(false);
            }

            // if there's no active map open the map selection overlay...
            if (null == _activeMapInfo)
                await this.ShowMapSelector().ConfigureAwait(false);
            // ...there's an active map, go straight into the harvest options flow
            else await this.StartHarvestSetup(_activeMapInfo).ConfigureAwait(false);
        }

        private async Task ShowMapSelector()
        {
            // Busy.
            if (_listener.IsDeviceBusy)
            {
                // The busy state is checked again here because OnClick reaches this path without
                // the command's CanExecute check.
                await UserNotification.ShowWarning(Resource.MainMenuViewModel_StartNewHarvest_Please_wait_for_device_to_complete_connection_disconnection, Resource.MainMenuViewModel_ResumeHarvest_Device_Busy);
                return;
            }

            // The pattern matches only when the collector set exists with no active collector, and
            // the navigation services exist in an order other than Note. In that case harvesting
            // has no device to collect with.
            if (_pluginAccessor?.Plugins?.PlotCollectors is { ActivePlotCollectorInterface: null } && _pluginAccessor.Plugins.NavigationServices is { } navigation && navigation.NavigationOrder != NavigationOrder.Note)
            {
                await UserNotification.ShowError(Resource.MainMenuViewModel_StartNewHarvest_You_must_enable_a_GrainGage_to_continue_,
                        Resource.MainMenuViewModel_ShowDiagnostics_Device_connection_error);
                return;
            }
            // There's a plot collector, but it has no observers... can't support harvesting.
            else if (_pluginAccessor!.Plugins!.PlotCollectors!.ActivePlotCollectorInterface != null && _pluginAccessor.Plugins.NavigationServices.NavigationOrder == NavigationOrder.Harvest && _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface.TotalObservers == 0)
            {
                // A collector with zero observers cannot record harvest data, so in Harvest order
                // it is rejected before any map is chosen.
                await UserNotification.ShowError(Resource.DeviceDoesNotSupportHarvest, Resource.IncompatibleDevice);
                return;
            }
            else if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface == null)
            {
                // Reached with no active collector outside the earlier error case, for example in
                // Note order. The remembered device is cleared and saved to disk.
                _appSettings.LastDevice = null;
                _appSettings.Save();
            }

            // The handler is attached before Show, so completing map selection leads on into the
            // setup flow.
            MapSelectionMessage map = new MapSelectionMessage()
                .AfterHidden(async m => await WhenMapSelectionComplete(m));
            await map.Show();
        }

        private async Task StartHarvestSetup(ActiveMapInfo activeMapInfo)
        {
            // Nothing meaningful to show, so don't try something that will fail.
            if (_pluginAccessor.Plugins.NavigationServices.EnabledServices.Count == 0)
            {
                // Without any enabled navigation service the setup overlay has nothing to offer,
                // so an error is shown instead.
                await UserNotification.ShowError(Resource.NavigationServicesWereNotFound, Resource.ErrorEnteringSetup);
                return;
            }

            CollectionSetupMessage csm = new(activeMapInfo);
            await csm.Show();
        }

        private void WhenActivePlotCollectorChanges(object? sender, EventArgs e)
        {
            this.Invalidate();
        }

        private async Task WhenMapSelectionComplete(MapSelectionMessage message)
        {
            // Not sure why this would happen.
            if (null == message.SelectedMapContext)
                return;

            // A map with no sub-map selected is passed on with SubMapIdentifier.None.
            await StartHarvestSetup(new(message.SelectedMapContext.SystemMapInfo.ProjectIdentifier, message.SelectedMapContext.SubMapInfo?.Identifier ?? SubMapIdentifier.None));
        }

        #endregion // Method
    }
}
