using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.System;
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
///     A View Model that opens the selected map project and then guides the user through navigation setup,
///     data source setup and harvest setup before collection starts.
/// </summary>
[Injectable(InjectAs.Transient)]
public partial class CollectionSetupViewModel : SubNavigationScreenViewModel<CollectionSetupMessage>
{
    internal const string CollectionSetupNavigationToken = nameof(CollectionSetupViewModel);

    private readonly IMapProjectManager _mapProjectManager;

    private readonly IPluginAccessor _pluginAccessor;

    private IScreenChangeMessage? _attachedSubScreenMessage;

    private INavigationServiceProvider? _navigationService;

    private NavigationSetupResult? _navigationSetup;

    private HarvestSetupPayload? _payload;

    private ViewContext? _previousViewContext;

    /// <summary>
    ///     Constructs a CollectionSetupViewModel with the given plugin accessor and map project manager.
    /// </summary>
    /// <param name="pluginAccessor">The plugin accessor to use for accessing plugin services.</param>
    /// <param name="mapProjectManager">The map project manager to use for activating and deactivating maps.</param>
    /// <param name="viewFactory">The view factory to use for creating views.</param>
    /// <param name="viewModelLocator">The view model locator to use for locating view models.</param>
    /// <param name="loggerFactory">The logger service to use for logging.</param>
    public CollectionSetupViewModel(
        IPluginAccessor pluginAccessor,
        IMapProjectManager mapProjectManager,
        IViewFactory viewFactory,
        IViewModelLocator viewModelLocator,
        ILoggerFactory loggerFactory
    )
        : base(CollectionSetupNavigationToken, viewFactory, viewModelLocator, loggerFactory)
    {
        _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
        _mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
    }

    /// <summary>
    ///     Gets the buttons that the current child view can show.
    /// </summary>
    public IReadOnlyList<IconButtonViewModel> Buttons =>
        (ViewHost?.CurrentScreen as HarvestSetupSelectionMessage)?.Buttons ?? [];

    /// <summary>
    ///     Gets the header text for this view model.
    /// </summary>
    public string Header => (ViewHost?.CurrentScreen as ICollectionSetupSection)?.Header
        ?? Properties.Resource.Collection_Setup;

    /// <summary>
    ///     Gets the command used to advance the current setup section.
    /// </summary>
    public IAsyncRelayCommand? NextCommand => ViewHost?.CurrentScreen is ICollectionSetupSection showMapSection ? showMapSection.NextCommand : null;

    public override async Task OnAppeared(CollectionSetupMessage message)
    {
        await base.OnAppeared(message);

        try
        {
            await using (ProgressMessage progress = new(Properties.Resource.Loading_map_project, null, true, null, default))
            {
                progress.TryTokenize(CollectionSetupNavigationToken);
                await progress.Show();
                // ActivateMap runs inside the using block so the progress indicator is disposed
                // once activation finishes, whether it succeeds or throws.
                await _mapProjectManager.ActivateMap(
                    message.ActiveMapInfo.MapIdentifier,
                    message.ActiveMapInfo.SubMapIdentifier ?? SubMapIdentifier.None
                );
            }

            // Activation can complete without throwing and still leave the map unloaded. The map
            // is deactivated before the error is shown so no half-opened project stays active.
            if (!_mapProjectManager.MapAccess.IsLoaded)
            {
                await _mapProjectManager.DeactivateMap();
                await NotifyMapOpenFailed(message.ActiveMapInfo);
                return;
            }
        }
        catch (Exception e)
        {
            // An exception from showing progress or activating the map gets the same cleanup and
            // message as a map that failed to load. The screen-changed handler and view context
            // are not touched yet, so there is nothing else to undo.
            await _mapProjectManager.DeactivateMap();
            Logger.LogError(e);
            await NotifyMapOpenFailed(message.ActiveMapInfo);
            return;
        }

        // Subscribing only after the map opened means a failed open leaves no handler attached,
        // and OnDisappeared and Dispose tolerate that.
        ViewNavigator.ScreenChanged += WhenScreenChanges;
        // The current context is captured before switching so Close can restore it after the
        // harvest setup context is cleaned.
        _previousViewContext = ViewContextHub.CurrentContext;
        await ViewContextHub.ChangeViewContextAsync(this, MelbevoViewContext.HarvestSetup);

        // Skip the selection when only one navigation service is enabled..
        var enabledServices = _pluginAccessor.Plugins.NavigationServices.EnabledServices;
        // With exactly one enabled service, the selector is skipped and that service becomes
        // _navigationService at once. With zero or several, the selector screen is shown.
        var singleService = enabledServices.Count == 1 ? enabledServices[0].ServiceInterface : null;
        if (singleService is not null)
        {
            _navigationService = singleService;
            await TokenizeAndShowMessage(singleService.GetSetupMessage(false));
        }
        else
        {
            await TokenizeAndShowMessage(NavigationServiceSelectorViewModel.Create());
        }
    }

    /// <summary>
    /// The handler is removed on disappearance as well as in Dispose, so a screen reappearing does
    /// not stack a second subscription.
    /// </summary>
    public override Task OnDisappeared(CollectionSetupMessage message)
    {
        if (ViewNavigator is not null)
        {
            ViewNavigator.ScreenChanged -= WhenScreenChanges;
        }

        return base.OnDisappeared(message);
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // The managed event subscriptions are released only on explicit disposal, not from a
        // finalizer.
        if (!disposing)
        {
            return;
        }

        if (ViewNavigator is not null)
        {
            ViewNavigator.ScreenChanged -= WhenScreenChanges;
        }

        DetachCurrentSubScreen();
    }

    private Task NotifyMapOpenFailed(ActiveMapInfo activeMapInfo)
    {
        return UserNotification.ShowError(
            string.Format(Properties.Resource.FailedToOpenMapAtPath, activeMapInfo.MapIdentifier),
            "",
            NotificationAction.ForAction(
                () =>
                {
                    // Hide the loading screen without cleaning the context as the user should be sent to the
                    // module view context and not the initial view context.
                    return Message.TryHide();
                },
                Properties.Resource.Ok
            )
        );
    }

    private void WhenScreenChanges(object? sender, EventArgs e)
    {
        AttachScreen(ViewNavigator!.CurrentScreen);
    }

    /// <summary>
    /// Every screen change moves the single property-changed subscription to the new sub-screen,
    /// then raises the change for each forwarded property so the bindings re-read the new screen.
    /// </summary>
    private void AttachScreen(IScreenChangeMessage screenChangeMessage)
    {
        // Detaching first keeps at most one sub-screen subscribed, so events from an earlier
        // screen cannot raise properties that now read the current one.
        DetachCurrentSubScreen();

        _attachedSubScreenMessage = screenChangeMessage;
        if (_attachedSubScreenMessage is INotifyPropertyChanged observe)
        {
            observe.PropertyChanged += WhenSubScreenMessagePropertyChanges;
        }

        OnPropertyChanged(nameof(Header));
        OnPropertyChanged(nameof(NextCommand));
        OnPropertyChanged(nameof(Buttons));
        OkCommand.InvalidateCanExecute();
    }

    private void DetachCurrentSubScreen()
    {
        if (_attachedSubScreenMessage is INotifyPropertyChanged observe)
        {
            observe.PropertyChanged -= WhenSubScreenMessagePropertyChanges;
        }

        _attachedSubScreenMessage = null;
    }

    private void WhenSubScreenMessagePropertyChanges(object? sender, PropertyChangedEventArgs eventArguments)
    {
        switch (eventArguments.PropertyName)
        {
            case nameof(Buttons):
                OnPropertyChanged(nameof(Buttons));
                break;
            case nameof(Header):
                OnPropertyChanged(nameof(Header));
                break;
            case nameof(NextCommand):
                OnPropertyChanged(nameof(NextCommand));
                OkCommand.InvalidateCanExecute();
                break;
        }
    }

    /// <summary>
    /// OK is only available on the harvest setup step, and only while that step's own select
    /// command can run.
    /// </summary>
    private bool CanSelectOk()
    {
        var harvestSetupMessage = ViewHost?.CurrentScreen as HarvestSetupSelectionMessage;
        return harvestSetupMessage?.ViewModel.SelectOkCommand.CanExecute(null) == true;
    }

    /// <summary>
    /// Every setup step shares the same token, view kind and view context, so hide requests from
    /// each step reach OnPreviewHideScreenRequested here.
    /// </summary>
    private Task TokenizeAndShowMessage(IScreenChangeMessage message)
    {
        message.TryTokenize(CollectionSetupNavigationToken);
        message.Type = ScreenRequestType.View;
        message.ViewContext = MelbevoViewContext.HarvestSetup;
        if (message is ScreenChangeMessage changeMessage)
        {
            changeMessage.Animation = AnimationType.Zoom;
        }

        // AttachScreen runs after the message is shown so the header, buttons and next command
        // reflect the new step.
        message.AfterShown(AttachScreen);

        return message.Show();
    }

    /// <summary>
    /// The steps run in order: service selection, navigation setup, data source setup, harvest
    /// setup. A hidden message of any other type does not advance. Errors are logged and the
    /// current screen stays.
    /// </summary>
    private async Task GoToNextScreen(IScreenChangeMessage currentMessage)
    {
        try
        {
            switch (currentMessage)
            {
                case NavigationServiceMessage { SelectedService: var navigationServiceProviderFacade }:
                {
                    // Show the selected navigation service to setup next.
                    _navigationService = navigationServiceProviderFacade.Service;
                    await TokenizeAndShowMessage(_navigationService.GetSetupMessage(false));
                    break;
                }
                case INavigationSetupMessage setupMessage:
                {
                    _navigationSetup = setupMessage.Result;
                    await TokenizeAndShowMessage(new DatasourceSetupMessage());
                    break;
                }
                case DatasourceSetupMessage datasourceSetupMessage:
                {
                    // Without a chosen service or a navigation setup result, no payload can be
                    // built, so the flow stays on the data source step.
                    if (_navigationService is null)
                    {
                        break;
                    }

                    if (_navigationSetup is null)
                    {
                        break;
                    }

                    HarvestSetupPayload harvestSetupPayload = new(
                        _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface,
                        _navigationService,
                        _navigationSetup.NavigationData,
                        false
                    )
                    {
                        CustomTraitsEnabled = datasourceSetupMessage.Result.CustomTraitsEnabled
                    };

                    if (_navigationSetup?.NoteTakingCollectionOrder is not null)
                    {
                        // Use the order that was specified for taking notes during harvest.
                        harvestSetupPayload.NoteTakingCollectionOrder = _navigationSetup.NoteTakingCollectionOrder.Value;
                    }

                    // Some data sources will be disabled based on the selected collector..
                    foreach (var enableDataSource in datasourceSetupMessage.Result.DataSources)
                    {
                        harvestSetupPayload.EnableDataSource(enableDataSource);
                    }

                    // The payload is kept so the final hide in OnPreviewHideScreenRequested can
                    // start harvest enable with it.
                    _payload = harvestSetupPayload;
                    HarvestSetupSelectionMessage message = new(harvestSetupPayload);
                    message.AfterShown(m =>
                    {
                        // Both CanExecuteChanged sources feed OkCommand, whose CanSelectOk reads
                        // the child's SelectOkCommand. The subscriptions live only while this
                        // message is shown.
                        CompositeDisposable subscriptions = new();

                        // Ensure the OK command can be invoked when the next command indicates that it could be..
                        if (m.NextCommand is not null)
                        {
                            subscriptions.Add(
                                Observable.FromEventPattern(
                                        h => m.NextCommand.CanExecuteChanged += h,
                                        h => m.NextCommand.CanExecuteChanged -= h
                                    )
                                    // ReSharper disable once AccessToDisposedClosure
                                    .Subscribe(_ => OkCommand.InvalidateCanExecute())
                            );
                        }

                        subscriptions.Add(
                            Observable.FromEventPattern(
                                    h => m.ViewModel.SelectOkCommand.CanExecuteChanged += h,
                                    h => m.ViewModel.SelectOkCommand.CanExecuteChanged -= h
                                )
                                .Subscribe(_ =>
                                    // Ensure the OK command can be invoked when the select command indicates that it could be..
                                    OkCommand.InvalidateCanExecute())
                        );

                        // Clean up anything we created when we hide the message..
                        m.AfterHidden(_ => subscriptions.Dispose());
                    });
                    await TokenizeAndShowMessage(message);

                    break;
                }
            }
        }
        catch (Exception e)
        {
            Logger.LogError(e, "An error occurred transitioning during collection setup");
        }
    }

    /// <inheritdoc />
    protected override async Task OnPreviewHideScreenRequested(ScreenRequest request, CancelEventArgs args)
    {
        // Progress screens are shown and hidden by their own navigation flow, so their hide
        // requests pass through untouched and are not cancelled.
        if (request.Message is ProgressMessage)
        {
            // The progress navigation service is showing or hiding progress..
            return;
        }

        // This is the final setup step, so a hide means the operator confirmed. _payload is always
        // set just before this message is built in GoToNextScreen, which the non-null assertion
        // relies on.
        if (request.Message is HarvestSetupSelectionMessage)
        {
            // This screen should be replaced by the harvest enable message as there is no need to
            // return harvest setup to the user. Hide the message without calling CleanViewContext as that is
            // handled by the HarvestEnableMessage flow.
            await Message.TryHide();
            HarvestEnableMessage harvestEnableMessage = new(_payload!);
            await harvestEnableMessage.Show();
        }
        else
        {
            // Transition to next screen..
            await GoToNextScreen(request.Message);
        }

        // Every other hide request is cancelled because this view model owns the transition: it
        // replaces the hidden sub-screen with the next step instead of letting the host return to
        // an empty view.
        args.Cancel = true;
    }

    [RelayCommand(CanExecute = nameof(CanSelectOk))]
    private async Task Ok()
    {
        // The guard repeats the CanExecute check because the child's state can change between the
        // last re-evaluation and invocation.
        if (CanSelectOk() is false)
        {
            return;
        }

        if (ViewHost?.CurrentScreen is not HarvestSetupSelectionMessage harvestSetupSelectionMessage)
        {
            return;
        }

        try
        {
            await harvestSetupSelectionMessage.ViewModel.SelectOkCommand.ExecuteAsync();
        }
        catch (Exception e)
        {
            Logger.LogError(e, "An error occurred transitioning during collection setup");
        }
    }

    [RelayCommand]
    private async Task Close()
    {
        // Deactivate the map.
        await _mapProjectManager.DeactivateMap().ConfigureAwait(false);

        // Hide the loading screen, once hidden, clean the view context and set the view context to the previous view
        // context if one was present..
        await Message.TryHide(m =>
            m.AfterHidden(async _ =>
            {
                // The harvest setup context is cleaned before the earlier one is restored. If
                // nothing was captured, as when Close follows a failed open, only the cleanup
                // runs.
                await ViewContextHub.CleanViewContext(
                    this,
                    MelbevoViewContext.HarvestSetup
                ).ConfigureAwait(false);

                if (_previousViewContext is not null)
                {
                    await ViewContextHub.ChangeViewContextAsync(
                        this,
                        _previousViewContext
                    ).ConfigureAwait(false);
                }
            })
        );
    }
}
