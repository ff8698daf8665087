using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Core;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// The trait selection screen: picks up to <see cref="TraitSelectorViewModel.MaxTraits"/> traits
/// among the map's and the system's, or edits a single trait when the message carries an edit
/// type. The result goes back on the <see cref="TraitSelectionMessage"/>.
/// </summary>
[Injectable(InjectAs.Transient)]
public partial class TraitSelectionViewModel : ScreenViewModel<TraitSelectionMessage>
{
    private readonly IMapStorageAccess _mapStorageAccess;
    private readonly ISystemStorage _systemStorage;

    [ObservableProperty]
    private IReadOnlyList<Trait> _traits = Array.Empty<Trait>();

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(OkCommand))]
    private bool _isTraitEditorVisible;

    public TraitSelectionViewModel(IMapStorageAccess mapStorageAccess, ISystemStorage systemStorage, ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        _mapStorageAccess = mapStorageAccess ?? throw new ArgumentNullException(nameof(mapStorageAccess));
        _systemStorage = systemStorage ?? throw new ArgumentNullException(nameof(systemStorage));
    }

    /// <summary>
    /// The traits ticked by the user.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<Trait> SelectedTraits { get; } = new();

    public TraitEditViewModel? TraitEditor { get; private set; }

    public override Task OnAppearing(TraitSelectionMessage message)
    {
        var mapStorage = _mapStorageAccess.CachedStorage.AsMapStorage();
        Traits = TraitSelectorViewModel.CombineTraits(mapStorage, _systemStorage).ToList();

        SelectedTraits.Clear();
        TraitEditor = null;
        IsTraitEditorVisible = false;
        if (message.EditType is null)
        {
            // Only traits still offered can stay selected.
            foreach (var trait in message.SelectedTraits ?? Array.Empty<Trait>())
            {
                var offered = Traits.FirstOrDefault(t => t.Name == trait.Name);
                if (offered is not null)
                    SelectedTraits.Add(offered);
            }
        }
        else
        {
            TraitEditor = new TraitEditViewModel(new Logging.MicrosoftLoggerAdapter(Logger), _systemStorage, mapStorage);
            TraitEditor.Setup(message.EditType.Value, message.SelectedTraits?.FirstOrDefault(), message.ExistingTraits?.ToList());
            IsTraitEditorVisible = true;
        }

        OkCommand.NotifyCanExecuteChanged();
        return base.OnAppearing(message);
    }

    [RelayCommand]
    public void ToggleTrait(Trait trait)
    {
        if (!SelectedTraits.Remove(trait))
            SelectedTraits.Add(trait);
        OkCommand.NotifyCanExecuteChanged();
    }

    public bool CanOk()
    {
        if (IsTraitEditorVisible)
            return TraitEditor?.CanSave() == true;

        // More than MaxTraits traits cannot be collected at once; an empty list is accepted.
        return SelectedTraits.Count <= TraitSelectorViewModel.MaxTraits;
    }

    [RelayCommand(CanExecute = nameof(CanOk))]
    public Task Ok()
    {
        IReadOnlyList<Trait> result;
        if (IsTraitEditorVisible)
        {
            // A failed save returns null and leaves the editor open.
            var saved = TraitEditor!.Save();
            if (saved is null)
                return Task.CompletedTask;
            result = new[] { saved };
        }
        else
        {
            result = SelectedTraits.ToList();
        }

        return Message!.TryHide(m =>
        {
            m.SelectedTraits = result;
            m.IsDismissed = false;
        });
    }

    [RelayCommand]
    public Task Cancel()
        => Message!.TryHide(m => m.IsDismissed = true);
}
