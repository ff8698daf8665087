/*
 * OnAppearing records the map and the optional sub-map, and fills the options with the map's
 * identifiers and traits. The Export command asks for an output CSV file; ExportTo then reopens
 * the map and takes an exporter from each plugin map management service that says it can handle
 * this export. With no such service, the built-in MapExporter writes the file; with one, that
 * service's exporter is used alone; with several, they are combined in a MultiMapExporter. On
 * success the user is told and the screen closes; failures are logged and shown, and the screen
 * stays open.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Core;
using DorneBex.Core.IO;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Exports a map, or a sub-map of it, to a CSV file with the columns chosen in its options.
/// </summary>
[Injectable(InjectAs.Transient)]
public partial class ExportMapViewModel : ScreenViewModel<ExportMapMessage>
{
    private readonly IMapProjectManager _mapProjectManager;
    private readonly IFilePickerService _filePickerService;
    private readonly IPluginRegistry _pluginRegistry;

    public ExportMapViewModel(IMapProjectManager mapProjectManager, IFilePickerService filePickerService, IPluginRegistry pluginRegistry, ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        _mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
        _filePickerService = filePickerService ?? throw new ArgumentNullException(nameof(filePickerService));
        _pluginRegistry = pluginRegistry ?? throw new ArgumentNullException(nameof(pluginRegistry));
    }

    /// <summary>
    /// Created once per view model; Load clears and refills its lists instead of replacing them, so
    /// bound views keep the same collections.
    /// </summary>
    public ExportOptionsViewModel Options { get; } = new();

    public SystemMapInfo? Map { get; private set; }

    public SubMapInfo? SubMap { get; private set; }

    public override async Task OnAppearing(ExportMapMessage message)
    {
        await base.OnAppearing(message).ConfigureAwait(false);
        await Load(message.Map, message.SubMap).ConfigureAwait(false);
    }

    /// <summary>
    /// Offers the map's identifiers (all chosen) and traits (none chosen yet).
    /// </summary>
    public async Task Load(SystemMapInfo map, SubMapInfo? subMap)
    {
        Map = map;
        SubMap = subMap;
        // The project is opened only to read identifiers and traits, and it is closed when Load
        // returns.
        using var access = await _mapProjectManager.OpenMapProject(map.ProjectIdentifier, SubMapIdentifier.None).ConfigureAwait(false);
        Options.Identifiers.Clear();
        Options.SelectableTraits.Clear();
        Options.SelectedTraits.Clear();
        // Identifiers are listed by SortOrder; traits keep the order the storage returns.
        foreach (var identifier in (await access.Storage.GetAllIdentifiers().ConfigureAwait(false)).OrderBy(i => i.SortOrder))
        {
            Options.Identifiers.Add(new SpatialAttribute(identifier));
        }

        foreach (var trait in await access.Storage.GetAllTraits().ConfigureAwait(false))
        {
            Options.SelectableTraits.Add(new SpatialAttribute(trait));
        }
    }

    [RelayCommand]
    private async Task Export()
    {
        // The suggested file name is the map name plus .csv; a null result means the picker was
        // cancelled, and nothing else happens.
        var file = await _filePickerService.SelectOutputFile(Map!.Name + ".csv", new FilePickerFilter("CSV", "csv")).ConfigureAwait(false);
        if (file is null)
        {
            return;
        }

        try
        {
            await ExportTo(file).ConfigureAwait(false);
            await UserNotification.ShowSuccess(string.Format(CultureInfo.CurrentCulture, Resource.ExportOptionsViewModel_SelectOk_Export_saved_to__0_, file), Resource.ExportSuccessful).ConfigureAwait(false);
            await Message!.TryHide().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to export map {Map}", Map.Name);
            await UserNotification.ShowError(ex.Message, Resource.ExportToolboxViewModel_SelectOk_Error_occurred_creating_CSV_file_).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Writes the CSV file of the loaded map with the chosen columns. The map management services
    /// that take this export write it (several one after another); with none, the built-in exporter does.
    /// </summary>
    public async Task ExportTo(FilePath file)
    {
        using var access = await _mapProjectManager.OpenMapProject(Map!.ProjectIdentifier, SubMapIdentifier.None).ConfigureAwait(false);
        var exportAttributes = Options.GetExportAttributes();
        // With no SubMap, SubMapIdentifier.None is used so that the whole map is exported.
        var subMap = SubMap is null ? SubMapIdentifier.None : new SubMapIdentifier(SubMap.Name);
        var exporters = new List<IMapExporter>();
        // Only services whose ServiceInterface also implements IPrioritizedMapManagementService
        // are asked.
        foreach (var service in _pluginRegistry.GetServices<IMapButtonProvider>(true).Select(s => s.ServiceInterface).OfType<IPrioritizedMapManagementService>())
        {
            // Each check receives a new list made by ToList, while CreateExporter gets
            // exportAttributes itself.
            if (await SupportsExport(service, access, exportAttributes.ToList(), file).ConfigureAwait(false))
            {
                exporters.Add(service.CreateExporter(access, subMap, exportAttributes, LoggerFactory, Options.IncludeCycleData));
            }
        }

        // The number of accepted services chooses the exporter: the built-in one over the plain
        // map storage, the single service's exporter, or a MultiMapExporter that holds them in the
        // order found.
        IMapExporter exporter = exporters.Count switch
        {
            0 => new MapExporter(access.Storage.AsMapStorage(), SubMap?.Name, exportAttributes, new MicrosoftLoggerAdapter(Logger), Options.IncludeCycleData),
            1 => exporters[0],
            _ => new MultiMapExporter(exporters.ToArray()),
        };
        // The export runs on a thread-pool thread; the access stays open until it ends, because
        // the await completes before the using scope closes.
        await Task.Run(() => exporter.Export(file)).ConfigureAwait(false);
    }

    /// <summary>
    /// A service whose check fails is logged and left out, so it cannot block the others.
    /// </summary>
    private async Task<bool> SupportsExport(IPrioritizedMapManagementService service, IMapStorageAccess access, IReadOnlyList<SpatialAttribute> exportAttributes, FilePath file)
    {
        try
        {
            return await service.CanExport(access, exportAttributes, file, Options.IncludeCycleData).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The log names the service by its runtime type name.
            Logger.LogError(ex, "{Service} does not support export", service.GetType().Name);
            return false;
        }
    }
}
