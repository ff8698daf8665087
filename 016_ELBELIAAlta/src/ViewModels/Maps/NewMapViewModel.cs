/*
 * Runs the new map wizard as a set of page view models, with CurrentStep pointing at the page
 * shown. Initialize reloads the stored maps, rebuilds the name page and the parent list, and
 * returns to the first page. Next validates the current page and moves on according to the chosen
 * map kind, and Back walks the same path in reverse. CreateMap reads the name page and the page
 * for the chosen kind, then creates a map or saves a sub-map into its parent.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Core;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Storage;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// The new map wizard: name and kind first, then the page of that kind, then the summary that
/// creates a range/row, four-row or standard plot id map, or a sub-map in an existing map.
/// </summary>
[Injectable(InjectAs.Transient)]
public partial class NewMapViewModel : ScreenViewModel<NewMapMessage>
{
    private readonly IMapProjectManager _mapProjectManager;

    /// <summary>
    /// Changing the page makes BackCommand query CanGoBack again, so Back is disabled on the first
    /// page.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(BackCommand))]
    private NewMapStepViewModel? _currentStep;

    public NewMapViewModel(IMapProjectManager mapProjectManager, ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        _mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
        Create = new NewMapCreateViewModel(this);
    }

    /// <summary>
    /// Starts with no known names; Initialize replaces this page and ParentSelection with ones
    /// built from the stored maps.
    /// </summary>
    public NewMapSelectionViewModel Selection { get; private set; } = new(Array.Empty<string>());

    public NewMapRangeRowViewModel RangeRow { get; } = new();

    public NewMapFourRowViewModel FourRow { get; } = new();

    public NewMapStandardPlotIdViewModel StandardPlotId { get; } = new();

    public NewSubMapParentSelectionViewModel ParentSelection { get; private set; } = new(Array.Empty<Storage.System.SystemMapInfo>());

    public NewMapSubmapViewModel Submap { get; } = new();

    public NewMapCreateViewModel Create { get; }

    /// <summary>
    /// The map made, or the parent of the sub-map made, by the last creation.
    /// </summary>
    public MapProjectIdentifier? CreatedMap { get; private set; }

    public override async Task OnAppearing(NewMapMessage message)
    {
        await base.OnAppearing(message).ConfigureAwait(false);
        await Initialize().ConfigureAwait(false);
    }

    /// <summary>
    /// Starts the wizard on its first page with the maps that exist now.
    /// </summary>
    public async Task Initialize()
    {
        var maps = await _mapProjectManager.GetAllMaps().ToListAsync().ConfigureAwait(false);
        // Names are compared ordinally, so a name that differs from an existing map only in case
        // passes the duplicate check.
        Selection = new NewMapSelectionViewModel(maps.Select(m => m.Name).ToHashSet(StringComparer.Ordinal));
        ParentSelection = new NewSubMapParentSelectionViewModel(maps);
        // Both properties have private setters that raise no change notification, so the view is
        // told here that they were replaced.
        OnPropertyChanged(nameof(Selection));
        OnPropertyChanged(nameof(ParentSelection));
        CurrentStep = Selection;
    }

    /// <summary>
    /// Goes to the next page when the current one validates.
    /// </summary>
    [RelayCommand]
    public async Task Next()
    {
        if (CurrentStep is null || !CurrentStep.Validate())
        {
            return;
        }

        if (CurrentStep == Selection)
        {
            CurrentStep = Selection.MapType switch
            {
                NewMapType.FourRow => FourRow,
                NewMapType.StandardPlotId => StandardPlotId,
                NewMapType.Submap => ParentSelection,
                _ => RangeRow,
            };
        }
        else if (CurrentStep == ParentSelection)
        {
            // The parent is opened only long enough to read its MapInfo, which gives the sub-map
            // page the parent's whole area. It is disposed when this branch ends, and
            // SelectedParent is non-null because the page has just validated.
            using var parent = await _mapProjectManager.OpenMapProject(ParentSelection.SelectedParent!.ProjectIdentifier, SubMapIdentifier.None).ConfigureAwait(false);
            Submap.Initialize(await parent.Storage.GetMapInfo().ConfigureAwait(false));
            CurrentStep = Submap;
        }
        else if (CurrentStep != Create)
        {
            CurrentStep = Create;
        }
    }

    private bool CanGoBack() => CurrentStep is not null && CurrentStep != Selection;

    [RelayCommand(CanExecute = nameof(CanGoBack))]
    private void Back()
    {
        if (CurrentStep == Create)
        {
            // From the summary, Back returns to the page of the chosen kind; for a sub-map that is
            // the area page, not the parent list.
            CurrentStep = Selection.MapType switch
            {
                NewMapType.FourRow => FourRow,
                NewMapType.StandardPlotId => StandardPlotId,
                NewMapType.Submap => Submap,
                _ => RangeRow,
            };
        }
        else
        {
            // Otherwise the sub-map area page leads back to the parent list, and every other page
            // leads back to the first page.
            CurrentStep = CurrentStep == Submap ? ParentSelection : Selection;
        }
    }

    /// <summary>
    /// Makes the map the pages describe.
    /// </summary>
    public async Task<MapProjectIdentifier> CreateMap()
    {
        var name = Selection.MapName.Trim();
        var description = Selection.Description;
        switch (Selection.MapType)
        {
            case NewMapType.Submap:
            {
                // A sub-map is saved into its parent's storage, so CreatedMap records the parent's
                // identifier rather than a new map.
                var parentMap = ParentSelection.SelectedParent!.ProjectIdentifier;
                using var parent = await _mapProjectManager.OpenMapProject(parentMap, SubMapIdentifier.None).ConfigureAwait(false);
                await parent.Storage.SaveSubMapInfo(Submap.BuildSubMapInfo(name, description)).ConfigureAwait(false);
                CreatedMap = parentMap;
                break;
            }
            case NewMapType.StandardPlotId:
                CreatedMap = await _mapProjectManager.CreateNewMap(new CreateMapRequest(StandardPlotId.BuildMapInfo(name, description), description, StandardPlotId.PopulateMap)).ConfigureAwait(false);
                break;
            default:
                // Range/row and four-row maps both go through here, and any other kind value falls
                // back to the range/row page, as it does in Next.
                var page = Selection.MapType == NewMapType.FourRow ? FourRow : RangeRow;
                CreatedMap = await _mapProjectManager.CreateNewMap(new CreateMapRequest(page.BuildMapInfo(name, description), description, page.PopulateMap)).ConfigureAwait(false);
                break;
        }

        return CreatedMap;
    }
}
