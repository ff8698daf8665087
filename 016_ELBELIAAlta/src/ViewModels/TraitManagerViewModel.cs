/*
 * Backs the trait setup page: a list of traits with add, copy, edit and delete commands. The list
 * comes from the selector view model's observable traits, each wrapped in a new TraitListItem, and
 * is bound on the UI dispatcher into the collection returned as root settings. Add, copy and edit
 * open a trait selection lightbox, and once it hides, the first trait it returns is selected.
 * Delete first posts a Yes/No notification, and only Yes runs ConfirmDelete, which deletes through
 * storage and then selects the first remaining item. Selection changes are mirrored to the
 * selector's SelectedTrait.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Wpf;
using DorneBex.Wpf.ViewModels;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public partial class TraitManagerViewModel : Setup.SetupViewModelBase<TraitListItem>
{
    #region Properties

    private readonly ILoggerFactory _loggerFactory;

    private readonly TraitSelectorViewModel _selectorViewModel;

    private readonly ISystemStorage _systemStorage;

    /// <summary>
    /// Built on first read of Buttons and disposed in Dispose.
    /// </summary>
    private IEnumerable<IconButtonViewModel>? _buttons;

    /// <summary>
    /// Assigned by Bind in the constructor and kept in step with the selector's traits.
    /// </summary>
    private ReadOnlyObservableCollection<TraitListItem> _traits;

    #endregion

    #region Constructor

    public TraitManagerViewModel(ISystemStorage systemStorage,
        IViewModelLocator locator, IAsyncDispatcher dispatcher, ILoggerFactory loggerFactory) : base(dispatcher, loggerFactory)
    {
        _systemStorage = systemStorage ?? throw new ArgumentNullException(nameof(systemStorage));
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));

        // Falls back to the Setup context when the locator gives none.
        var viewContext = locator.GetViewContext(this) ?? MelbevoViewContext.Setup;
        _selectorViewModel = locator.GetViewModel<TraitSelectorViewModel>(viewContext);

        // Each incoming trait gets its own item and logger; ObserveOnUI moves change sets onto the
        // dispatcher before Bind edits the collection, and the subscription is disposed with this
        // view model.
        _selectorViewModel.TraitsObservable.Connect()
            .Transform(t => new TraitListItem(t, _systemStorage, _loggerFactory.CreateLogger<TraitListItem>()))
            .ObserveOnUI(dispatcher)
            .Bind(out _traits)
            .Subscribe()
            .DisposeWith(this);
    }

    #endregion

    public override IEnumerable<IconButtonViewModel> Buttons => _buttons ??= InitializeButtons();

    public override string Title => Resource.Traits;

    public override string SubTitle => string.Empty;

    #region Lifetime

    protected override async ValueTask OnSelectedItemChanged(TraitListItem? item)
    {
        // A null item clears the selector's selection.
        _selectorViewModel.SelectedTrait = item?.Trait;

        await base.OnSelectedItemChanged(item);
    }

    protected override void InvalidateCommands()
    {
        // The generated commands cache CanExecute, and theirs depends on SelectedItem, so they
        // must be asked again.
        base.InvalidateCommands();

        CopyTraitCommand.InvalidateCanExecute();
        DeleteTraitCommand.InvalidateCanExecute();
        EditTraitCommand.InvalidateCanExecute();
    }

    #endregion

    #region Commands

    [RelayCommand(CanExecute = nameof(CanAddTrait))]
    public Task AddTrait()
    {
        // No source trait with EditType.New starts a blank trait; the current list is passed
        // along.
        var message = new TraitSelectionMessage(null, TraitEditViewModel.EditType.New, _selectorViewModel.Traits);
        message.AfterHidden(async m => await OnTraitLightboxHidden(m));

        return message.Show();
    }

    public bool CanAddTrait()
    {
        return true;
    }

    public bool CanCopyTrait()
    {
        // A lifted comparison: no selection gives null > 0, which is false, and an empty name also
        // gives false.
        return SelectedItem?.Trait.Name.Length > 0;
    }

    public bool CanDeleteTrait()
    {
        return SelectedItem?.Trait.Name.Length > 0;
    }

    public bool CanEditTrait()
    {
        return SelectedItem?.Trait.Name.Length > 0;
    }

    #endregion

    #region Events

    [RelayCommand(CanExecute = nameof(CanCopyTrait))]
    public Task CopyTrait()
    {
        var message = new TraitSelectionMessage(SelectedItem.Trait, TraitEditViewModel.EditType.Copy, _selectorViewModel.Traits);
        message.AfterHidden(async m => await OnTraitLightboxHidden(m));

        return message.Show();
    }

    public async Task DeleteSelected()
    {
        // Only clears the selection; nothing is removed from storage.
        await SelectItem(null);
    }

    [RelayCommand(CanExecute = nameof(CanDeleteTrait))]
    public void DeleteTrait()
    {
        var message = string.Format(CultureInfo.CurrentCulture,
            Resource.TraitManagerViewModel_DeleteTrait_You_are_about_to_delete_a_trait___0_____This_cannot_be_undone___Are_you_sure_you_want_to_continue_,
            SelectedItem.Trait.DisplayName);

        // The Yes action runs ConfirmDeleteCommand; No does nothing.
        UserNotificationPost.SendError(message, Resource.HarvestViewModel_HandleNotifications_Are_you_sure_,
            ConfirmDeleteCommand.ToNotificationAction(Resource.Yes_Button_Text),
            NotificationAction.NoOp(Resource.No_Button_Text));
    }

    [RelayCommand(CanExecute = nameof(CanEditTrait))]
    public Task EditTrait()
    {
        var message = new TraitSelectionMessage(SelectedItem.Trait, TraitEditViewModel.EditType.Edit, _selectorViewModel.Traits);
        message.AfterHidden(async m => await OnTraitLightboxHidden(m));

        return message.Show();
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        // The base is disposed in every case, and the buttons only when disposing is true.
        if (!disposing) return;

        // Clearing the field means a later read of Buttons would build a new set.
        _buttons?.ForEach(button => button.Dispose());
        _buttons = null;
    }

    [RelayCommand(CanExecute = nameof(CanDeleteTrait))]
    [SuppressMessage("ReSharper", "NotAccessedField.Local")]
    private async Task ConfirmDelete()
    {
        try
        {
            // Deletion is by name, taken from the current selection.
            await _systemStorage.DeleteTrait(SelectedItem.Trait.Name);

            // Select the first item available
            await SelectItem(Settings.FirstOrDefault());
        }
        catch (Exception e)
        {
            // On failure the selection is left as it was and the user gets an error notification.
            Logger.LogError(e);

            UserNotificationPost.SendError(Resource.MainMenuViewModel_StartNewHarvest_Ok,
                Resource.TraitManagerViewModel_ConfirmDeleteTrait_Delete_Map_Error_Occurred);
        }
    }

    private IconButtonViewModel[] InitializeButtons()
    {
        // Each button wraps a command, so its CanExecute drives whether the button is enabled.
        return
        [
            new(AddTraitCommand, _loggerFactory) { Icon = ButtonIcons.NewTrait },
            new(CopyTraitCommand, _loggerFactory) { Icon = ButtonIcons.CopyTrait },
            new(EditTraitCommand, _loggerFactory) { Icon = ButtonIcons.EditTrait },
            new(DeleteTraitCommand, _loggerFactory) { Icon = ButtonIcons.Delete }
        ];
    }

    protected override async Task OnSelected()
    {
        // This ensures this VM is only ever loaded once
        if (_selectorViewModel.Message is null)
        {
            // OnAppearing runs first; the selector's Message is then handed to OnAppeared.
            await _selectorViewModel.OnAppearing(new TraitSelectorMessage());
            await _selectorViewModel.OnAppeared(_selectorViewModel.Message);
        }

        // Settings are loaded on the first selection only, not on every selection.
        if (Settings is null) ReloadSettings();
    }

    private async Task OnTraitLightboxHidden(TraitSelectionMessage message)
    {
        var selected = message.SelectedTraits;

        if (selected?.Count > 0)
        {
            // Picks the item whose Trait compares equal to the first returned trait; with no
            // match, SelectItem receives null, and an empty or null result leaves the selection as
            // it was.
            await SelectItem(Settings.FirstOrDefault(trait => trait.Trait == selected[0]));
        }
    }

    protected override IEnumerable<TraitListItem> GetRootSettings()
    {
        // Returns the live bound collection from the constructor's pipeline, not a copy.
        return _traits;
    }
}
