using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Harvest;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf.ViewModels;
using IconButtonViewModel = ELBELIA.Alta.Setup.IconButtonViewModel;
using Microsoft.Extensions.Logging;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// View model that walks the user through modifying the <seealso cref="IHarvestSetup"/> requirements
/// of a harvestable result set or layout.
/// </summary>
[Injectable(InjectAs.Transient)]
public sealed partial class HarvestSetupSelectionViewModel :
    ScreenViewModel<HarvestSetupSelectionMessage>, ICollectionSetupSection
{
    /// <summary>Plugins managing harvest setup requirements.</summary>
    private readonly IPluginRegistryServiceFacade<IHarvestSetup> _harvestSetupFacade;

    /// <summary>Factory to create loggers from.</summary>
    private readonly ILoggerFactory _loggerFactory;

    /// <summary>Map access provider.</summary>
    private readonly IMapStorageAccess _mapStorageAccess;

    /// <summary>View factory from which to create new views.</summary>
    private readonly IViewFactory _viewFactory;

    /// <summary>The view model locator from which shared model instances are obtained.</summary>
    private readonly IViewModelLocator _viewModelLocator;

    /// <summary>Action buttons for the current wizard screen.</summary>
    [ObservableProperty]
    private IReadOnlyList<IconButtonViewModel>? _buttons;

    /// <summary>The <seealso cref="IHarvestSetupViewProvider"/> associated with the current wizard screen.</summary>
    [ObservableProperty]
    private object? _configureView;

    /// <summary>Current wizard screen provider.</summary>
    private IHarvestSetupViewProvider? _currentProvider;

    /// <summary>The heading associated with the current wizard screen.</summary>
    [ObservableProperty]
    private string? _headerText;

    /// <summary>All forward navigated wizard screens.</summary>
    private Stack<IHarvestSetupViewProvider>? _nextViews;

    /// <summary>All backwards navigated wizard screens.</summary>
    private Stack<IHarvestSetupViewProvider>? _previousViews;

    /// <summary>
    /// Constructs the instance with necessary dependencies.
    /// </summary>
    /// <param name="harvestSetupFacade">Harvest setup plugin facade.</param>
    /// <param name="mapStorageAccess">Map storage access.</param>
    /// <param name="loggerFactory">Logger factory.</param>
    /// <param name="viewFactory">View factory.</param>
    /// <param name="viewModelLocator">View model locator.</param>
    public HarvestSetupSelectionViewModel(IPluginRegistryServiceFacade<IHarvestSetup> harvestSetupFacade,
        IMapStorageAccess mapStorageAccess, ILoggerFactory loggerFactory, IViewFactory viewFactory,
        IViewModelLocator viewModelLocator)
        : base(loggerFactory)
    {
        // Plugins, map storage and the logger factory are passed to every plugin when the wizard
        // starts, so a missing one fails here rather than partway through building screens.
        _harvestSetupFacade = harvestSetupFacade ?? throw new ArgumentNullException(nameof(harvestSetupFacade));
        _mapStorageAccess = mapStorageAccess ?? throw new ArgumentNullException(nameof(mapStorageAccess));
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));

        // These two are handed on to plugins without a null check, so a null here only surfaces
        // inside a plugin's screen construction.
        _viewFactory = viewFactory;
        _viewModelLocator = viewModelLocator;
    }

    /// <summary>Visibility of the list.</summary>
    public Visibility ListVisibility => Visibility.Visible;

    /// <inheritdoc />
    public override async Task OnAppeared(HarvestSetupSelectionMessage message)
    {
        await base.OnAppeared(message);

        // Every plugin needs the payload to build its screens, so without one the wizard is never
        // started and the OK action just hides the screen.
        if (message.Payload is null)
        {
            await UserNotification.ShowError(
                Properties.Resource.HarvestEnableViewModel_EnableHarvest_Harvest_enabling_payload_was_null_,
                Properties.Resource.HarvestEnableViewModel_HandleHarvestSetupMessage_Error_Enabling_Harvest,
                NotificationAction.ForAction(() => message.TryHide(default(Action<HarvestSetupSelectionMessage>?)),
                    Properties.Resource.Ok, true));
            return;
        }

        // The stacks are rebuilt on each appearance, so a reshow restarts the wizard from the
        // first screen.
        await StartWizard();
    }
        
    /// <inheritdoc />
    public override bool CanNavigateBack()
    {
        return true;
    }

    /// <inheritdoc />
    public override async Task OnNavigateBack(BackNavigationArgs args)
    {
        // Back first steps through earlier wizard screens; only when none remain does the host's
        // own back navigation run.
        var wasMoved = await GoToPreviousProvider();

        if (wasMoved)
        {
            args.Handled = true;
            return;
        }

        await base.OnNavigateBack(args);
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        // Only the current provider is subscribed, because navigation unsubscribes a provider
        // before stacking it, so this one removal detaches the view model from every provider.
        if (disposing && _currentProvider is not null)
            _currentProvider.ValidityChanged -= WhenProviderValidityChanged;
    }

    /// <summary>Cancels the wizard and closes the view.</summary>
    [RelayCommand]
    private Task Cancel()
        => Message.TryHide();

    /// <summary>Determines if the current wizard could move forward.</summary>
    private bool CanGoNext()
        => _currentProvider is not null && _currentProvider.IsValid && _nextViews!.Count > 0;

    /// <summary>Determines if the selection/close action can be performed.</summary>
    private bool CanSelectOk()
    {
        //View model just got created.
        if (_currentProvider is null)
            return true;

        // OK is offered only on the last screen and only while it is valid, and a null stack
        // counts as not ready.
        if (_nextViews is not null &&
            _nextViews.Count == 0 &&
            _currentProvider.IsValid)
        {
            return true;
        }

        return false;
    }

    /// <summary>Go back to the previous screen in the stack.</summary>
    [RelayCommand]
    private async Task GoBack()
    {
        var wasMoved = await GoToPreviousProvider();
        // With no earlier screen, back leaves the wizard and flags GoBack on the message so the
        // caller can tell it apart from a cancel.
        if (!wasMoved)
            await Message.TryHide(m => m.GoBack = true);
    }

    /// <summary>Go to the next screen in the stack.</summary>
    [RelayCommand(CanExecute = nameof(CanGoNext))]
    private Task GoNext()
        => GoToNextProvider();

    /// <summary>Navigates to the next screen in the stack.</summary>
    private async Task GoToNextProvider()
    {
        try
        {
            if (_currentProvider is not null)
            {
                var action = new HarvestSetupAction();
                // A provider can veto leaving its screen by marking the action handled, for
                // example to show extra content; the wizard then stays where it is.
                await _currentProvider.OnMoveNext(action);

                if (action.Handled)
                    return;

                // Unsubscribe before stacking so that a screen which is not shown cannot
                // invalidate commands.
                _currentProvider.ValidityChanged -= WhenProviderValidityChanged;
                _previousViews!.Push(_currentProvider);
            }

            // If the stack is empty the current provider has already been pushed onto the back
            // stack but stays current, so GoNext is expected to be enabled only while screens
            // remain.
            if (_nextViews!.Count > 0)
            {
                _currentProvider = _nextViews.Pop();
                _currentProvider.ValidityChanged += WhenProviderValidityChanged;

                // The view is built each time a screen is entered, including when returning to it
                // through back or next.
                ConfigureView = await _currentProvider.BuildView();

                HeaderText = _currentProvider.Caption;
                Buttons = _currentProvider.Buttons;
            }
        }
        finally
        {
            // Runs even when a provider handles the move or throws, so the button states always
            // match the current screen and stack counts.
            InvalidateCommands();
        }
    }

    /// <summary>Navigates to the previous screen in the stack.</summary>
    /// <returns><see langword="false"/> if there are no screens available for navigation.</returns>
    private async Task<bool> GoToPreviousProvider()
    {
        try
        {
            if (_currentProvider is not null)
            {
                var action = new HarvestSetupAction();
                // Unlike OnMoveNext, this call is not awaited, so a provider has to set Handled
                // synchronously for it to count.
                _currentProvider.OnMovePrevious(action);

                // A handled back move counts as moved, so the host's back navigation is
                // suppressed.
                if (action.Handled)
                    return true;

                _currentProvider.ValidityChanged -= WhenProviderValidityChanged;
                // The screen goes back onto the forward stack, so next returns to it in order.
                _nextViews!.Push(_currentProvider);
            }

            // The current provider has already been pushed onto the forward stack, so on false it
            // is no longer subscribed but remains current.
            if (_previousViews!.Count == 0)
                return false;

            _currentProvider = _previousViews.Pop();
            _currentProvider.ValidityChanged += WhenProviderValidityChanged;

            ConfigureView = await _currentProvider.BuildView();

            HeaderText = _currentProvider.Caption;
            Buttons = _currentProvider.Buttons;

            return true;
        }
        finally
        {
            InvalidateCommands();
        }
    }

    /// <summary>Invalidates wizard commands.</summary>
    private void InvalidateCommands()
    {
        GoBackCommand.InvalidateCanExecute();
        GoNextCommand.InvalidateCanExecute();
        SelectOkCommand.InvalidateCanExecute();
    }

    /// <summary>Raises the change of the section header along with the heading.</summary>
    partial void OnHeaderTextChanged(string? value)
        => OnPropertyChanged(nameof(ICollectionSetupSection.Header));

    /// <summary>Completes the currently selected harvest setup wizard and closes the view.</summary>
    [RelayCommand(CanExecute = nameof(CanSelectOk))]
    private async Task SelectOk()
    {
        if (_currentProvider is not null)
        {
            var action = new HarvestSetupAction();
            // The last screen gets the same chance to veto or commit as a normal forward move
            // before the wizard closes.
            await _currentProvider.OnMoveNext(action);

            if (action.Handled)
                return;
        }

        await Message.TryHide();
    }

    /// <summary>
    /// Builds out the stacks of wizard screens and navigates to the first.
    /// </summary>
    private async Task StartWizard()
    {
        _nextViews = new Stack<IHarvestSetupViewProvider>();
        _previousViews = new Stack<IHarvestSetupViewProvider>();

        _currentProvider = default;
        ConfigureView = default;

        var views = await _harvestSetupFacade
            .EnabledServiceInterfaces
            .ToAsyncEnumerable()
            .SelectManyAwait(async service =>
            {
                var views =
                    await service.GetHarvestSetupScreens(_mapStorageAccess.Storage, Message.Payload!, _viewFactory,
                        _viewModelLocator, _loggerFactory);
                return views.ToAsyncEnumerable();
            })
            .ToListAsync();

        // The stack pops its last element first, so the list is reversed to show screens in plugin
        // order; for screens A, B, C the reversed list C, B, A gives a stack whose first pop is A.
        views.Reverse();
        _nextViews = new Stack<IHarvestSetupViewProvider>(views);

        // When no enabled plugin supplies screens there is nothing to configure, and the wizard
        // completes at once.
        if (_nextViews.Count == 0)
            await SelectOk();
        else
            await GoToNextProvider();
    }

    /// <summary>Invalidates the setup wizard's commands.</summary>
    private void WhenProviderValidityChanged(object? sender, EventArgs e)
        => InvalidateCommands();

    /// <inheritdoc />
    string ICollectionSetupSection.Header => HeaderText!;

    /// <inheritdoc />
    IAsyncRelayCommand ICollectionSetupSection.NextCommand => GoNextCommand;
}
