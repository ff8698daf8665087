/*
 * Binds the identifier selection screen to the shared identifier context. Each SelectedID and Show
 * property reads straight from the context, and setting one starts the context's change without
 * awaiting it. When the context raises SelectedIdChanged, every bound property is announced again
 * so the view reads the context anew. The list of choices is loaded from the map's cached storage
 * each time the screen appears, and disposal unhooks the context event.
 */
using AsyncAwaitBestPractices;
using DorneBex.Core;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// Chooses which identifiers label the plots (ID2 and ID3 optional) on the screens that show
/// plots; the choice lives in the shared identifier context. The view is NoteTakingIdSelector.
/// </summary>
public class IdentifierSelectionViewModel : ScreenViewModel<IdentifierSelectionMessage>
{
    private readonly IIdentifierContext _identifierContext;
    private readonly IMapStorageAccess _mapStorageAccess;
    /// <summary>
    /// Starts empty so that bindings see an empty list until the first load in OnAppearing
    /// finishes.
    /// </summary>
    private IReadOnlyList<Identifier> _identifiers = Array.Empty<Identifier>();

    public IdentifierSelectionViewModel(IIdentifierContext identifierContext, IMapStorageAccess mapStorageAccess,
        INavigator navigator, ILoggerFactory loggerFactory) : base(loggerFactory)
    {
        _identifierContext = identifierContext ?? throw new ArgumentNullException(nameof(identifierContext));
        _mapStorageAccess = mapStorageAccess ?? throw new ArgumentNullException(nameof(mapStorageAccess));
        _identifierContext.SelectedIdChanged += OnSelectedIdsChanged;
    }

    public IReadOnlyList<Identifier> Identifiers
    {
        get => _identifiers;
        private set => SetProperty(ref _identifiers, value);
    }

    public Identifier SelectedID1
    {
        get => _identifierContext.Id1;
        // The change is not awaited, so the getter keeps returning the old identifier until the
        // context raises SelectedIdChanged. A null value throws here because its Name is read.
        set => _identifierContext.ChangeId1(value.Name).SafeFireAndForget();
    }

    public Identifier SelectedID2
    {
        get => _identifierContext.Id2;
        set => _identifierContext.ChangeId2(value.Name).SafeFireAndForget();
    }

    public Identifier SelectedID3
    {
        get => _identifierContext.Id3;
        set => _identifierContext.ChangeId3(value.Name).SafeFireAndForget();
    }

    public bool ShowId2
    {
        get => _identifierContext.Id2Visible;
        // Visibility follows the same pattern: the view sees the new value only after the
        // context's change event.
        set => _identifierContext.ChangeId2Visibility(value).SafeFireAndForget();
    }

    public bool ShowId3
    {
        get => _identifierContext.Id3Visible;
        set => _identifierContext.ChangeId3Visibility(value).SafeFireAndForget();
    }

    public override async Task OnAppearing(IdentifierSelectionMessage message)
    {
        await base.OnAppearing(message).ConfigureAwait(false);
        // The list is fetched again on every appearance instead of once at construction.
        Identifiers = await _mapStorageAccess.CachedStorage.GetAllIdentifiers().ConfigureAwait(false);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Without this, the context would keep a reference to this view model through the handler.
        if (disposing)
            _identifierContext.SelectedIdChanged -= OnSelectedIdsChanged;
    }

    private void OnSelectedIdsChanged(object? sender, AsyncEventArgs e)
    {
        // All five are raised for any change, because the event does not say which selection
        // changed.
        OnPropertyChanged(nameof(SelectedID1));
        OnPropertyChanged(nameof(SelectedID2));
        OnPropertyChanged(nameof(SelectedID3));
        OnPropertyChanged(nameof(ShowId2));
        OnPropertyChanged(nameof(ShowId3));
    }
}
