using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Core;
using DorneBex.Core.IO;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Plugins.Hosting;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// The import screen: takes the files one after another to the import service that suits each
/// best and shows the view model that service returns.
/// </summary>
[Injectable(InjectAs.Transient)]
public partial class ImportMapViewModel : ScreenViewModel<ImportMapMessage>
{
    private readonly IPluginRegistry _pluginRegistry;
    private readonly List<MapProjectIdentifier> _completedImports = new();
    private HashSet<string> _existingMapNames = new(StringComparer.Ordinal);
    private int _currentIndex = -1;

    [ObservableProperty]
    private ImportViewModel? _currentImport;

    [ObservableProperty]
    private string _headerText = string.Empty;

    public ImportMapViewModel(IMapProjectManager mapProjectManager, IPluginRegistry pluginRegistry, IViewFactory viewFactory, ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        MapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
        _pluginRegistry = pluginRegistry ?? throw new ArgumentNullException(nameof(pluginRegistry));
        ViewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
    }

    public IMapProjectManager MapProjectManager { get; }

    public IViewFactory ViewFactory { get; }

    public IReadOnlyList<FilePath> FilesToImport { get; private set; } = Array.Empty<FilePath>();

    public FilePath? CurrentImportFile => _currentIndex >= 0 && _currentIndex < FilesToImport.Count ? FilesToImport[_currentIndex] : null;

    public bool IsSmartImport { get; set; }

    /// <summary>
    /// The maps this screen has created so far.
    /// </summary>
    public IReadOnlyList<MapProjectIdentifier> CompletedImports => _completedImports;

    /// <summary>
    /// The names of the maps that existed when the current file was loaded.
    /// </summary>
    public IReadOnlyCollection<string> ExistingMapNames => _existingMapNames;

    public override async Task OnAppeared(ImportMapMessage message)
    {
        await base.OnAppeared(message).ConfigureAwait(false);
        await Import(message.FilesToImport, message.IsSmartImport).ConfigureAwait(false);
    }

    /// <summary>
    /// Starts the import of the given files from the first one.
    /// </summary>
    public Task Import(IEnumerable<FilePath> files, bool isSmartImport)
    {
        FilesToImport = files.ToList();
        IsSmartImport = isSmartImport;
        _completedImports.Clear();
        _currentIndex = -1;
        return AdvanceToNextImportFile();
    }

    /// <summary>
    /// A request that creates the map and fills it through <paramref name="populateMap"/>.
    /// </summary>
    public CreateMapRequest BuildCreateMapRequest(MapInfo mapInfo, IProgressNotifier progressNotifier, Func<IGeoMapStorage, IProgressNotifier, Task> populateMap)
        => new(mapInfo, mapInfo.Description, populateMap) { ProgressNotifier = progressNotifier };

    public void AddCompletedImport(MapProjectIdentifier mapProjectIdentifier)
    {
        _completedImports.Add(mapProjectIdentifier);
        _existingMapNames.Add(mapProjectIdentifier.Name);
    }

    /// <summary>
    /// Goes on with the next file, or closes the screen after the last one.
    /// </summary>
    public async Task AdvanceToNextImportFile()
    {
        var index = ++_currentIndex;
        if (index >= FilesToImport.Count)
        {
            CurrentImport = null;
            if (Message is not null)
            {
                await Message.TryHide().ConfigureAwait(false);
            }

            return;
        }

        var file = FilesToImport[index];
        HeaderText = string.Format(CultureInfo.CurrentCulture, Resource.ImportToolboxHeaderFormat, index + 1, FilesToImport.Count);
        _existingMapNames = new HashSet<string>(await MapProjectManager.GetAllMaps().Select(m => m.Name).ToListAsync().ConfigureAwait(false), StringComparer.Ordinal);

        var service = FindImportService(file);
        if (service is null)
        {
            Logger.LogError("Failed to find an import service for {File}", file);
            await UserNotification.ShowError(
                string.Format(CultureInfo.CurrentCulture, Resource.Could_not_find_an_import_service_for___0___, file),
                Resource.ImportToolboxViewModel_OnCreateMapCompleted_Import_error).ConfigureAwait(false);
            await AdvanceToNextImportFile().ConfigureAwait(false);
            return;
        }

        var arguments = new MapImportArguments(
            file.NameWithoutExtension.Trim(),
            string.Format(CultureInfo.CurrentCulture, Resource.ImportToolboxViewModel_FillinMapInformation_Imported_from___0_, file));
        var importViewModel = await service.Load(file, this, arguments).ConfigureAwait(false);

        // A smart import may have finished this file and moved on while loading.
        if (index == _currentIndex)
        {
            CurrentImport = importViewModel;
        }
    }

    /// <summary>
    /// The enabled service that takes the file with the lowest rank, or null.
    /// </summary>
    public IMapImportServiceProvider? FindImportService(FilePath file)
    {
        IMapImportServiceProvider? best = null;
        var bestRank = int.MaxValue;
        foreach (var service in _pluginRegistry.GetServices<IMapImportServiceProvider>(true))
        {
            if (service.ServiceInterface.CanImportFileType(file, out var rank) && (best is null || rank < bestRank))
            {
                best = service.ServiceInterface;
                bestRank = rank;
            }
        }

        return best;
    }

    [RelayCommand]
    private async Task Proceed()
    {
        var import = CurrentImport;
        var file = CurrentImportFile;
        if (import is null || file is null || !import.CanProceed())
        {
            return;
        }

        await import.Proceed(file).ConfigureAwait(false);
    }

    [RelayCommand]
    private Task Skip() => AdvanceToNextImportFile();

    public override Task OnDisappearing(ImportMapMessage message, System.ComponentModel.CancelEventArgs cancelEventArgs)
    {
        CurrentImport?.OnClose(cancelEventArgs);
        return base.OnDisappearing(message, cancelEventArgs);
    }
}
