/*
 * Keeps a name-sorted list of maps from the project manager and, for the selected map, a list of
 * its sub-maps, read by opening the map project each time the selection changes. The map list is
 * read again when the screen appears, after a delete, and whenever the project manager reports a
 * change, through an event subscription that Dispose removes. Commands that need a map run only
 * while one is selected. New, import, copy and export open their own screens, and select answers a
 * MapSelectionMessage by storing the pick on it and hiding the screen.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Core;
using DorneBex.Core.IO;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Plugins.Hosting;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// The maps screen: the list of maps and their sub-maps, with new, import, copy and delete, and
/// the pick of a map when it is shown for a <see cref="MapSelectionMessage"/>.
/// </summary>
[Injectable(InjectAs.Transient)]
public partial class MapsViewModel : ScreenViewModel<MapsMessage>
{
    private readonly IMapProjectManager _mapProjectManager;
    private readonly IFilePickerService _filePickerService;
    private readonly IPluginRegistry _pluginRegistry;

    /// <summary>
    /// Every change re-evaluates the four map commands and, through OnSelectedMapChanged, reloads
    /// SubMaps and clears the sub-map selection.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CopyMapCommand), nameof(ExportMapCommand), nameof(DeleteMapCommand), nameof(SelectMapCommand))]
    private SystemMapInfo? _selectedMap;

    [ObservableProperty]
    private SubMapInfo? _selectedSubMap;

    public MapsViewModel(IMapProjectManager mapProjectManager, IFilePickerService filePickerService, IPluginRegistry pluginRegistry, ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        _mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
        _filePickerService = filePickerService ?? throw new ArgumentNullException(nameof(filePickerService));
        _pluginRegistry = pluginRegistry ?? throw new ArgumentNullException(nameof(pluginRegistry));
        _mapProjectManager.MapProjectChanged += WhenMapProjectChanged;
    }

    public ObservableCollection<SystemMapInfo> Maps { get; } = new();

    public ObservableCollection<SubMapInfo> SubMaps { get; } = new();

    /// <summary>
    /// True while the screen is shown to pick a map for a harvest.
    /// </summary>
    public bool IsSelecting => Message is MapSelectionMessage;

    public override async Task OnAppeared(MapsMessage message)
    {
        await base.OnAppeared(message).ConfigureAwait(false);
        // IsSelecting depends on the type of the current message, so it is raised after the base
        // call for each new message.
        OnPropertyChanged(nameof(IsSelecting));
        await Refresh().ConfigureAwait(false);
    }

    /// <summary>
    /// Reads the maps again, keeping the selection when the map still exists.
    /// </summary>
    public async Task Refresh()
    {
        // Matching by project identifier keeps the selection even if the reread list holds
        // different map objects. A deleted map leaves the selection null.
        var selected = SelectedMap?.ProjectIdentifier;
        var maps = await _mapProjectManager.GetAllMaps().OrderBy(m => m.Name, StringComparer.CurrentCultureIgnoreCase).ToListAsync().ConfigureAwait(false);
        Maps.Clear();
        foreach (var map in maps)
        {
            Maps.Add(map);
        }

        SelectedMap = maps.FirstOrDefault(m => m.ProjectIdentifier == selected);
    }

    /// <summary>
    /// Nothing awaits this async handler, so every failure while reading is caught here. It is only
    /// logged, and SubMaps is left empty or partly filled.
    /// </summary>
    async partial void OnSelectedMapChanged(SystemMapInfo? value)
    {
        SubMaps.Clear();
        SelectedSubMap = null;
        if (value is null)
        {
            return;
        }

        try
        {
            // The whole map project is opened, with no sub-map, only to list its sub-maps. The
            // using disposes the access after the loop.
            using var access = await _mapProjectManager.OpenMapProject(value.ProjectIdentifier, SubMapIdentifier.None).ConfigureAwait(false);
            foreach (var subMap in await access.Storage.GetAllSubMapInfo().ConfigureAwait(false))
            {
                SubMaps.Add(subMap);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to read the sub-maps of {Map}", value.Name);
        }
    }

    [RelayCommand]
    private Task NewMap() => new NewMapMessage().Show();

    /// <summary>
    /// Lets the user pick a file of a type some import service takes and imports it.
    /// </summary>
    [RelayCommand]
    private async Task ImportMap()
    {
        // Filters are gathered from every enabled import service, and their patterns lose leading
        // asterisks and dots, e.g. "*.csv" becomes "csv".
        var filters = _pluginRegistry.GetServices<IMapImportServiceProvider>(true)
            .SelectMany(s => s.ServiceInterface.GetSupportedFileFilters())
            .Select(f => new FilePickerFilter(f.Description, f.FilterPatterns.Select(p => p.TrimStart('*', '.')).ToArray()))
            .ToArray();
        var file = await _filePickerService.PickFile(Resource.Import, filters).ConfigureAwait(false);
        if (file is null)
        {
            return;
        }

        // A single picked file starts a normal import, not a smart one.
        await new ImportMapMessage(new[] { file }).Show().ConfigureAwait(false);
    }

    private bool HasSelectedMap() => SelectedMap is not null;

    [RelayCommand(CanExecute = nameof(HasSelectedMap))]
    private Task CopyMap() => new CopyMapMessage(SelectedMap!).Show();

    [RelayCommand(CanExecute = nameof(HasSelectedMap))]
    private Task ExportMap() => new ExportMapMessage(SelectedMap!, SelectedSubMap).Show();

    [RelayCommand(CanExecute = nameof(HasSelectedMap))]
    private Task DeleteMap()
    {
        var map = SelectedMap!;
        // The map is captured now. If the selection moves to another map before Yes, the overload
        // deletes this captured map whole, because its sub-map test needs the map to be still
        // selected.
        return UserNotification.ShowWarning(
            string.Format(CultureInfo.CurrentCulture, Resource.MapsScreenViewModel_DeleteMap_You_are_about_to_delete_a_map___0_____This_cannot_be_undone___Are_you_sure_you_want_to_continue_, map.Name),
            Resource.Delete,
            NotificationAction.ForAction(() => DeleteMap(map), Resource.Yes),
            NotificationAction.NoOp(Resource.No));
    }

    /// <summary>
    /// Deletes the map, or only the selected sub-map of it.
    /// </summary>
    public async Task DeleteMap(SystemMapInfo map)
    {
        try
        {
            // A sub-map is deleted only when one is selected and the map is still the selected
            // one. Otherwise the whole map is deleted.
            if (SelectedSubMap is { } subMap && map == SelectedMap)
            {
                await _mapProjectManager.DeleteSubMap(map.ProjectIdentifier, subMap.Identifier).ConfigureAwait(false);
            }
            else
            {
                await _mapProjectManager.DeleteMap(map.ProjectIdentifier).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
            // A cancelled delete skips the refresh. Any other failure is logged and shown, and the
            // list is still read again afterwards.
            return;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to delete {Map}", map.Name);
            await UserNotification.ShowError(ex.Message, Resource.MapsScreenViewModel_ConfirmDeleteMap_Unable_to_delete_map_).ConfigureAwait(false);
        }

        await Refresh().ConfigureAwait(false);
    }

    /// <summary>
    /// Hands the selected map to the harvest that asked for one and closes the screen.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasSelectedMap))]
    private async Task SelectMap()
    {
        // Without a selection message the command does nothing, so it has no effect on the plain
        // maps screen.
        if (Message is not MapSelectionMessage selection)
        {
            return;
        }

        // The pick is stored before hiding so that the requester finds it once the screen is gone.
        selection.SelectedMapContext = new SelectedMap(SelectedMap!, SelectedSubMap);
        await selection.Hide().ConfigureAwait(false);
    }

    /// <summary>
    /// Refresh is handed to the event args' HandleAsync instead of being awaited in this event
    /// handler.
    /// </summary>
    private void WhenMapProjectChanged(object? sender, MapProjectEventArgs e) => e.HandleAsync(Refresh);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Unsubscribing stops the project manager's event from holding this view model and
            // refreshing it after disposal.
            _mapProjectManager.MapProjectChanged -= WhenMapProjectChanged;
        }

        base.Dispose(disposing);
    }
}
