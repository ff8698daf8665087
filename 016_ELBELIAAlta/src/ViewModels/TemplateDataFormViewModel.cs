/*
 * Backs the template data form. It exposes the template context's visible, user-entered custom
 * traits, its harvest traits and the current piece's plot positions, and it offers commands to
 * add, edit, move and remove traits. The constructor subscribes to events from the template
 * context and the navigator, and Dispose removes them; these events drive property-change
 * notifications and command re-checks. Adding traits goes through a selection message whose hidden
 * callback compares the result with a snapshot and writes it to the context, restoring the
 * snapshot if the write fails. Each CanExecute predicate reports false once the instance is
 * disposed.
 */
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels.Maps;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public partial class TemplateDataFormViewModel : ViewModelBase
{
    private readonly INavigator _navigator;
    private readonly ITemplateContext _templateContext;
    /// <summary>
    /// Set at the end of Dispose. Each CanExecute predicate checks it first, so the commands turn
    /// off after disposal.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// The piece read from the navigator when it last raised CurrentCollectorPieceChanged; it stays
    /// null until the first such event.
    /// </summary>
    private ICollectorPiece? _previousCollectorPiece;

    public TemplateDataFormViewModel(INavigator navigator, ITemplateContext templateContext, IViewModelLocator viewModelLocator, IViewFactory viewFactory, ILogger<TemplateDataFormViewModel> logger) : base(logger)
    {
        ViewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
        ViewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
        _navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        _templateContext = templateContext ?? throw new ArgumentNullException(nameof(templateContext));

        // These subscriptions keep the bound properties and command states in step with the
        // context and navigator, and Dispose removes each one.
        _templateContext.TemplateChanged += OnTemplateChanged;
        _templateContext.SelectedTraitChanged += WhenSelectedTraitChanges;
        if (_navigator is not null)
            _navigator.CurrentCollectorPieceChanged += OnCollectorPieceChanged;
    }

    /// <summary>
    /// Builds a new list on every read, keeping only traits that are not hidden and whose data
    /// source is User. It is null when the context has no custom traits.
    /// </summary>
    public IReadOnlyList<Trait>? CustomTraits => _templateContext.CustomTraits?.Where(t => !t.Hidden && t.DataSource == TraitDataSource.User).ToList();
    public IReadOnlyList<Trait>? HarvestTraits => _templateContext.HarvestTraits;
    /// <summary>
    /// The piece stored at the last change event wins over the navigator's current
    /// piece once any change has been seen.
    /// </summary>
    public IReadOnlyList<PlotPosition>? Plots => _previousCollectorPiece?.Collectors ?? _navigator?.CurrentCollectorPiece?.Collectors;

    internal IViewFactory ViewFactory { get; }
    internal IViewModelLocator ViewModelLocator { get; }

    /// <summary>
    /// CommunityToolkit generates MoveUpCommand from this method with CanMoveUp as its predicate;
    /// the other RelayCommand methods produce AddCommand, EditTraitCommand, MoveDownCommand and
    /// RemoveCommand the same way.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanMoveUp))]
    public Task MoveUp()
        => _templateContext.MoveSelectedTraitUp();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        // Unsubscribing stops the context and navigator from holding this instance and invoking
        // its handlers after disposal; this runs whatever the disposing flag is.
        _templateContext.TemplateChanged -= OnTemplateChanged;
        _templateContext.SelectedTraitChanged -= WhenSelectedTraitChanges;
        if (_navigator is not null)
            _navigator.CurrentCollectorPieceChanged -= OnCollectorPieceChanged;
        _disposed = true;
    }

    [RelayCommand]
    private Task Add()
    {
        // Copies the list before the selector opens, so the later comparison and any rollback use
        // the traits as they were at this moment.
        var previousTraits = new List<Trait>(_templateContext.CustomTraits ?? Enumerable.Empty<Trait>());
        
        // The selector receives the context's full custom trait list, including the hidden and
        // non-user traits that CustomTraits filters out.
        var message = new TraitSelectionMessage(_templateContext.CustomTraits);
        // Runs once the selector is hidden; OnTraitSelectorHidden ignores the dismissed case.
        message.AfterHidden(async m =>
            {
                await OnTraitSelectorHidden(m, previousTraits);
            });
        return message.Show();
    }

    /// <summary>
    /// Editing needs a selected trait whose data type is not DataType.None.
    /// </summary>
    private bool CanEditTrait()
    {
        if (_disposed)
            return false;
        if (_templateContext is null)
            return false;
        if (_templateContext.SelectedTrait is null)
            return false;
        if (_templateContext.SelectedTrait.DataType == DataType.None)
            return false;
        return true;
    }

    private bool CanMoveDown()
        => !_disposed && _templateContext.CanMoveSelectedTraitDown();

    private bool CanMoveUp()
        => !_disposed && _templateContext.CanMoveSelectedTraitUp();

    private bool CanRemove()
    {
        if (_disposed)
        {
            return false;
        }
        return _templateContext.CanRemoveSelectedTrait();
    }

    [RelayCommand(CanExecute = nameof(CanEditTrait))]
    private Task EditTrait()
    {
        var message = new MapTraitEditorMessage(_templateContext.SelectedTrait);
        return message.Show();
    }

    /// <summary>
    /// Called on each SelectedTraitChanged event, so every generated command re-checks whether it
    /// can run against the new selection.
    /// </summary>
    private void InvalidateCommands()
    {
        AddCommand.InvalidateCanExecute();
        EditTraitCommand.InvalidateCanExecute();
        MoveDownCommand.InvalidateCanExecute();
        MoveUpCommand.InvalidateCanExecute();
        RemoveCommand.InvalidateCanExecute();
    }

    [RelayCommand(CanExecute = nameof(CanMoveDown))]
    private Task MoveDown()
        => _templateContext.MoveSelectedTraitDown();

    private void OnCollectorPieceChanged(object? sender, CurrentCollectorPieceChangedEventArgs e)
    {
        // Stores the newly current piece, and Plots reads it before the navigator's
        // current piece.
        _previousCollectorPiece = _navigator?.CurrentCollectorPiece;
        OnPropertyChanged(nameof(Plots));
    }

    /// <summary>
    /// Only raises notifications; CustomTraits re-filters the context's list when a binding reads
    /// it again.
    /// </summary>
    private void OnTemplateChanged(object? sender, TemplateChangedEventArgs e)
    {
        OnPropertyChanged(nameof(CustomTraits));
        OnPropertyChanged(nameof(HarvestTraits));
    }

    private async Task OnTraitSelectorHidden(TraitSelectionMessage message, IReadOnlyList<Trait> previousTraits)
    {
        // A dismissed selector leaves the template untouched.
        if (!message.IsDismissed)
        {
            var selectedTraits = message.SelectedTraits ?? Array.Empty<Trait>();

            // The counts are compared first. With equal counts, any selected trait missing from
            // the snapshot marks a change. Order is ignored, so reselecting [A, B] as [B, A] makes
            // no update call.
            var changed = false;
            if (previousTraits.Count != selectedTraits.Count)
                changed = true;
            else if (selectedTraits.Any(trait => !previousTraits.Contains(trait)))
                changed = true;

            if (changed)
            {
                // On failure the error is logged, the user is told, and the snapshot is written
                // back; an exception from that restoring call is not caught here.
                try
                {
                    await _templateContext.UpdateCustomTraits(selectedTraits);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex);
                    await UserNotification.ShowError(Properties.Resource.TemplateErrorMessage, Properties.Resource.TraitTemplateErrorCaption);
                    await _templateContext.UpdateCustomTraits(previousTraits);
                }
            }
        }
    }

    [RelayCommand(CanExecute = nameof(CanRemove))]
    private Task Remove()
        => _templateContext.RemoveSelectedTrait();

    private void WhenSelectedTraitChanges(object? sender, EventArgs e)
        => InvalidateCommands();
}
