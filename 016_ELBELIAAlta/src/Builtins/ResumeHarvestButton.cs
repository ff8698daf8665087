/*
 * Main-menu button that offers to resume harvesting on a given map. Initialize stores the map and
 * reads its last executed navigation. The button is visible only when that data exists. The
 * command is enabled only when the data has a current plot position that, for a sub-map, lies
 * inside it. A change of active plot collector clears the data and re-reads it on a background
 * thread, guarded by _gate and IsBusy. Resume checks disk space and device state, then activates
 * the map and restarts the harvest, deactivating the map if either step throws.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Plugins.Listeners;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using Microsoft.Extensions.Logging;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins;

[Injectable(InjectAs.Transient)]
public partial class ResumeHarvestButton : MainMenuButton
{
	public const string ButtonName = "resume";

	private readonly IDeviceConnectionListener _deviceConnectionListener;
	private readonly ISettings _settings;
	private readonly IMapProjectManager _mapProjectManager;
	private readonly IPluginAccessor _pluginAccessor;
	private readonly Map.ITemplateContext _templateContext;

	/// <summary>
	/// Lock object for the check-and-set of IsBusy and _fetchedNavigationData in
	/// UpdateNavigationDataAsync.
	/// </summary>
	private readonly object _gate = new object();
	/// <summary>
	/// Map context from the last opened project, used by CanResumeHarvest for the sub-map bounds
	/// test.
	/// </summary>
	private Storage.Map.MapProjectContext? _context;
	/// <summary>
	/// Set once a read finishes, even one that found nothing, so UpdateNavigationDataAsync skips
	/// further reads until Initialize or a collector change clears it.
	/// </summary>
	private bool _fetchedNavigationData = false;

	public ResumeHarvestButton(
		IPluginAccessor pluginAccessor,
		IMapProjectManager mapProjectManager,
		Map.ITemplateContext templateContext,
		IDeviceConnectionListener deviceConnectionListener,
		ISettings settings,
		ILoggerFactory loggerFactory)
		: base(ButtonName, loggerFactory)
	{
		_pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
		_mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
		_templateContext = templateContext;
		_deviceConnectionListener =
			deviceConnectionListener ?? throw new ArgumentNullException(nameof(deviceConnectionListener));
		_settings = settings ?? throw new ArgumentNullException(nameof(settings));

		// Unsubscribed in Dispose.
		_pluginAccessor.Plugins.PlotCollectors.ActiveCollectorChanged += WhenActivePlotCollectorChanges;

		// Some hardcoded values
		Icon = DorneBex.Wpf.ButtonIcons.FastForward;
		DisplayName = Resource.Resume;
		IsVisible = false;
	}

	/// <summary>
	/// Prefers the sub-map identifier's value and falls back to the map name; null when no map is
	/// set.
	/// </summary>
	public string? MapName => MapToResume?.SubMapIdentifier?.Value ?? MapToResume?.MapIdentifier.Name;

	public ActiveMapInfo? MapToResume { get; private set; }

	public NavigationData? NavigationData { get; private set; }

	protected override Task OnClick()
	{
		return Resume();
	}

	public async Task Initialize(ActiveMapInfo mapToResume)
	{
		// A null map is only logged: UpdateNavigationData then returns early and UpdateIsVisible
		// hides the button.
		if (mapToResume is null)
		{
			Logger.LogInformation("Initializing the resume button with an empty map to resume");
		}

		try
		{
			// While busy, CanResumeHarvest is false; the finally block clears it and re-evaluates
			// the command so a failed read does not leave it disabled.
			IsBusy = true;
			// Old data is cleared before the read so a previous map's navigation is never shown
			// for this one.
			_fetchedNavigationData = false;
			NavigationData = null;

			MapToResume = mapToResume;
			await UpdateNavigationData();

			ResumeCommand.InvalidateCanExecute();
			UpdateIsVisible();

			OnPropertyChanged(nameof(MapName));
		}
		finally
		{
			IsBusy = false;
			ResumeCommand.InvalidateCanExecute();
		}
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		_pluginAccessor.Plugins.PlotCollectors.ActiveCollectorChanged -= WhenActivePlotCollectorChanges;
	}

	private bool CanResumeHarvest()
	{
		if (MapToResume == null)
			return false;

		if (IsBusy)
			return false;

		if (NavigationData == null)
			return false;

		if (NavigationData.CurrentPlotPosition == null)
		{
			return false;
		}

		// For a sub-map, the context must be loaded and the plot position must fall inside the
		// sub-map.
		if (MapToResume.SubMapIdentifier != null)
		{
			if (_context?.SubMapContext == null)
				return false;

			if (Spatial.GridSpatial.IsOutSideSubMap(new Map.PlotKey(NavigationData.CurrentPlotPosition),
				    _context.SubMapContext))
				return false;
		}

		return true;
	}

	[RelayCommand(CanExecute = nameof(CanResumeHarvest))]
	private async Task Resume()
	{
		var availableFreeSpace = ViewModels.Helpers.StorageHelper.GetAvailableFreeSpace();
		var minimumFreeSpace = ViewModels.Setup.LowDiskSpaceSettingsViewModel.GetMinimumFreeDiskSpaceBytes(_settings);

		// At or below the minimum, the harvest is refused; between minimum and recommended, a
		// toast warns and the resume continues. For example, with a minimum of 1 GB and a
		// recommended 5 GB, 3 GB free gives a warning only.
		if (availableFreeSpace <= minimumFreeSpace)
		{
			var freeSpaceInBytes =
				ViewModels.Helpers.StorageHelper.GetBytesReadable(minimumFreeSpace);
			var errorMessage = string
				.Format(Resource.HardDriveDangerouslyFullHarvestNotAvailable__0__, freeSpaceInBytes);

			await UserNotification.ShowError(errorMessage, Resource.LowDiskSpace);

			return;
		}

		var recommendedFreeSpace =
			ViewModels.Setup.LowDiskSpaceSettingsViewModel.GetRecommendedFreeDiskSpaceBytes(_settings);

		if (availableFreeSpace <= recommendedFreeSpace)
		{
			var freeSpaceInBytes =
				ViewModels.Helpers.StorageHelper.GetBytesReadable(recommendedFreeSpace);
			var errorMessage = string
				.Format(Resource.LimitedHardDriveSpace__0__, freeSpaceInBytes);

			await ToastNotification.ShowWarning(errorMessage, Resource.LowDiskSpace);
		}

		// A device connecting or disconnecting blocks the resume entirely.
		if (_deviceConnectionListener.IsDeviceBusy)
		{
			await UserNotification.ShowWarning(
				Properties.Resource
					.MainMenuViewModel_ResumeHarvest_Please_wait_for_device_to_complete_connection_disconnection_before_resuming,
				Properties.Resource.MainMenuViewModel_ResumeHarvest_Device_Busy);

			return;
		}

		// Any exception from activation or restart is kept here so the map can be deactivated,
		// logged and reported with the exception's message.
		Exception? error = null;

		try
		{
			await _mapProjectManager.ActivateMap(MapToResume!.MapIdentifier,
				MapToResume.SubMapIdentifier ?? SubMapIdentifier.None);

			var harvestRestarter = new HarvestRestarter(_pluginAccessor, _templateContext,
				LoggerFactory.CreateLogger<HarvestRestarter>());
			await harvestRestarter.TryResumeHarvest(_pluginAccessor.Plugins.NavigationServices.NavigationOrder,
				_mapProjectManager.MapAccess.Storage);
		}
		catch (Exception ex)
		{
			error = ex;
		}

		if (error != null)
		{
			await _mapProjectManager.DeactivateMap();
			Logger.LogError(error);

			var errorMessage = string
				.Format(CultureInfo.CurrentCulture,
					Resource.MainMenuViewModel_ResumeHarvest_The_map_file_could_not_be_opened___0_,
					error.Message);

			await UserNotification.ShowError(errorMessage,
				Resource.MainMenuViewModel_ShowUnableToResumeHarvestMessage_Unable_to_resume_);
		}
	}

	/// <summary>
	/// Reads the last executed navigation of the map to resume; without one, NavigationData stays
	/// null and the button hidden.
	/// </summary>
	private async Task UpdateNavigationData()
	{
		var mapToResume = MapToResume;
		if (mapToResume is null)
			return;

		// The project access is disposed when this method returns; only its MapContext is kept in
		// _context.
		using var access = await _mapProjectManager.OpenMapProject(mapToResume.MapIdentifier, mapToResume.SubMapIdentifier ?? SubMapIdentifier.None);
		_context = access.MapContext;
		// Errors are not shown here; when no executed navigation is found, NavigationData keeps
		// the null that callers set beforehand.
		if (HarvestRestarter.FindLastExecutedNavigation(_pluginAccessor.Plugins, access.Storage.AsMapStorage(), out var navigationService, out var lastExecuted, showErrors: false))
		{
			NavigationData = navigationService.DeserializeNavigationData(lastExecuted.SerializedNavigationData);
		}

		_fetchedNavigationData = true;
	}

	private async Task UpdateNavigationDataAsync()
	{
		lock (_gate)
		{
			// Skips the read when one already finished, one is running, or data is already
			// present.
			if (_fetchedNavigationData)
				return;

			if (IsBusy || NavigationData != null)
				return;

			IsBusy = true;
		}

		try
		{
			// Run in background thread to prevent UI jank
			await Task.Run(UpdateNavigationData);
		}
		finally
		{
			lock (_gate)
			{
				IsBusy = false;
			}
		}
	}

	/// <summary>
	/// Async void because it is an event handler; the work runs through e.HandleAsync.
	/// </summary>
	private async void WhenActivePlotCollectorChanges(object? sender, AsyncEventArgs e)
	{
		await e.HandleAsync(async () =>
		{
			// The flag is reset first, otherwise UpdateNavigationDataAsync would return without
			// reading.
			_fetchedNavigationData = false;
			NavigationData = null;

			await UpdateNavigationDataAsync();

			ResumeCommand.InvalidateCanExecute();
			UpdateIsVisible();
		});
	}

	private void UpdateIsVisible()
	{
		// SubText shows the map name, or nothing when no map is set.
		SubText = MapName;

		if (MapToResume == null)
		{
			if (IsVisible) Logger.LogInformation("Hiding resume button because MapToResume is null");
			IsVisible = false;
		}
		else
		{
			if (IsVisible && NavigationData == null) Logger.LogInformation("Hiding resume button because NavigationData is null");
			// With a map set, visibility follows whether navigation data was found.
			IsVisible = NavigationData != null;
		}
	}
}
