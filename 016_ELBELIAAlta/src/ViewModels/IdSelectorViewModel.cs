/*
 * Backs the identifier selection screen. On appearing, it loads all identifiers from cached map
 * storage. It then uses the message's IDToChange to set the current selection and header. Choosing
 * an identifier calls the matching change method on the identifier context, picked by the header
 * text. It then hides the screen and writes the choice into the message so the caller of Show can
 * read it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;

using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public sealed partial class IdSelectorViewModel
    : ScreenViewModel<IdSelectorMessage>
{
    private readonly IIdentifierContext _identifierContext;
    private readonly IMapStorageAccess _mapStorageAccess;
    [ObservableProperty]
    private string _header;
    [ObservableProperty]
    private IReadOnlyList<Identifier> _identifiers;
    [ObservableProperty]
    private Identifier _selectedId;


    public IdSelectorViewModel(IMapStorageAccess mapStorageAccess, IIdentifierContext identifierContext)
    {
        _mapStorageAccess = mapStorageAccess ?? throw new ArgumentNullException(nameof(mapStorageAccess));
        _identifierContext = identifierContext ?? throw new ArgumentNullException(nameof(identifierContext));
    }

    /// <summary>
    /// Returns the same message instance, whose SelectedId is filled in when SelectAndHide hides
    /// the screen.
    /// </summary>
    public static async Task<IdSelectorMessage> Show(string idToChange)
    {
        IdSelectorMessage? msg = new(idToChange);
        await msg.Show();
        return msg;
    }

    public override async Task OnAppeared(IdSelectorMessage message)
    {
        await base.OnAppeared(message);

        // Awaited before the switch, so Identifiers is set before SelectedId and Header change.
        await SetupIDs();

        // A key matching no case leaves SelectedId and Header unchanged, which in turn makes
        // SelectAndHide skip the change call.
        switch (message.IDToChange)
        {
            case "ID1" :
                SelectedId = _identifierContext.Id1;
                Header = "ID1";
                break;
            case "ID2" :
                SelectedId = _identifierContext.Id2;
                Header = "ID2";
                break;
            case "ID3" :
                SelectedId = _identifierContext.Id3;
                Header = "ID3";
                break;
        }

    }

    [RelayCommand]
    private Task Close()
    {
        // Hides without writing a selection into the message.
        return Message.TryHide();
    }

    [RelayCommand]
    private async Task SelectAndHide(Identifier id)
    {
        if (id is not null)
        {
            // Header, not IDToChange, chooses the setter; for example, Header "ID2" leads to
            // ChangeId2 being awaited with id.Name.
            Func<string, Task>? func = Header switch
            {
                "ID1" => _identifierContext.ChangeId1,
                "ID2" => _identifierContext.ChangeId2,
                "ID3" => _identifierContext.ChangeId3,
                _ => null,
            };

            if (func is not null)
            {
                await func(id.Name);
            }
        }

        // Runs even when id is null or no setter matched; the callback stores id on the message as
        // SelectedId.
        await Message.TryHide(m =>
        {
            m.SelectedId = id;
        });
    }

    private async Task SetupIDs()
    {
        IReadOnlyList<Identifier>? ids = await _mapStorageAccess.CachedStorage.GetAllIdentifiers();

        Identifiers = ids;
    }
}
