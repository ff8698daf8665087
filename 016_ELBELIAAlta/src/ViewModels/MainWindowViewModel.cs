/*
 * Hosts the application's main window state. The constructor resolves child view models for the
 * banner, toast history, synchronization status and licensing, and subscribes to messenger
 * messages for titles, notifications, shutdown confirmation and back-navigation refreshes. Once
 * AttachViewPresenter supplies a presenter, a ViewHost owns the screen stack: the IViewNavigation
 * members read from it, and the back and home commands drive it, with screen-change events
 * re-evaluating when those commands are available. OnAppeared shows the home screen and starts
 * licensing and synchronization; PreviewKeyDown turns hotkeys into diagnostics actions and
 * forwards other keys as messages; Dispose removes the registrations.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Devices;
using DorneBex.Core;
using DorneBex.Core.IO;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;
using Resource = ELBELIA.Alta.Properties.Resource;

namespace ELBELIA.Alta.ViewModels
{
    [Injectable(InjectAs.Transient)]
    public partial class MainWindowViewModel
        : ViewModelBase,
            IViewPresenterAttachable,
            IViewNavigation,
            IShareService
    {
        /// <summary>
        /// Resolved once in the constructor and started in OnAppeared, concurrently with licensing
        /// and the home screen.
        /// </summary>
        public
        SynchronizationStatusViewModel
            SynchronizationStatus
        {
            get;
        }

        /// <summary>
        /// The TitleBarText setter reads UserHasActiveLicense from this view model, so it has to be
        /// assigned before any title is set.
        /// </summary>
        public
        LicensingViewModel
            Licensing
        {
            get;
        }

        /// <summary>
        /// With a value of 1 the first Ctrl+F8 press already toggles developer mode; a larger value
        /// would need that many presses, each within the timeout of the one before.
        /// </summary>
        private const
        int
            DeveloperModeToggleKeypressCount = 1;
        /// <summary>
        /// A gap between Ctrl+F8 presses longer than this restarts the press count at 1 instead of
        /// continuing the sequence.
        /// </summary>
        private const
        int
            DeveloperModeToggleKeypressTimeout = 1000; // milliseconds

        /// <summary>
        /// Resolved from the locator in the constructor with the application view context.
        /// </summary>
        [ObservableProperty]
        public partial
        BannerViewModel
            Banner
        {
            get; set;
        }
        
        /// <summary>
        /// Resolved in the constructor and disposed in Dispose, so this view model treats the
        /// instance as its own.
        /// </summary>
        [ObservableProperty]
        public partial
        ToastHistoryPanelViewModel
            ToastHistoryPanel { get; set; }
        
        /// <summary>
        /// HandleTitleBarMessage reads this back when a TitleBarMessage asks for the current title,
        /// and writes it when a message carries a new one.
        /// </summary>
        public
        string
            TitleBarText
        {
            get => _titleBarText;
            // Every assigned title is normalised: a blank value becomes "Melbevo", and without an
            // active license a demo-mode suffix is added, so a title read back here can differ
            // from the one that was assigned.
            protected
            set
            {
                // PropertyChanging is raised before the field changes and PropertyChanged only
                // after normalisation, so listeners see the final text.
                OnPropertyChanging();
                _titleBarText = value;
                if (string.IsNullOrWhiteSpace(_titleBarText)
                    )
                {
                    _titleBarText = "Melbevo";
                }
                if(!Licensing
                    .UserHasActiveLicense
                    )
                {
                    // For example, assigning an empty string without an active license gives the
                    // default title, then " - ", then the localized demo-mode text.
                    _titleBarText += $" - {Resource.AltaViewModelBase_TitleBarText____Demo_Mode}";
                }
                OnPropertyChanged();
            }
        }

        
        /// <summary>
        /// This starts at construction time, so a Ctrl+F8 within the first second still counts as
        /// continuing a sequence; from a count of 0 that gives the same result as a fresh start.
        /// </summary>
        private
        DateTime
            _devModeToggleLastKeypress = DateTime.Now;

        /// <summary>
        /// Number of Ctrl+F8 presses in the current sequence; it is set back to 0 after each
        /// toggle.
        /// </summary>
        private
        int
            _devModeToggleKeypressCount;

        [ObservableProperty]
        public partial
        string
            AppTitle
        { get; set; }

        private readonly ILoggerFactory _loggerFactory;

        /// <summary>
        /// Used to reach the active plot collector, both to stop collection when returning home and
        /// to mirror the developer-mode flag onto it.
        /// </summary>
        private readonly
        IPluginAccessor
            _pluginAccessor;

        /// <summary>
        /// Holds the stored developer-mode flag that ToggleDeveloperMode reads and flips.
        /// </summary>
        private readonly
        IApplicationSettingsProvider
            _settingsProvider;

        /// <summary>
        /// Created on the first ShowHomeScreen call and reused afterwards; whether it exists
        /// decides between the first display and a later return home.
        /// </summary>
        private
        HomeScreenMessage?
            _homeScreenMessage;

        /// <summary>
        /// The explicit IShareService members of this class pass their calls to this instance
        /// unchanged.
        /// </summary>
        private
        IShareService
            _shareService;

        /// <summary>
        /// Cleared when NavigateBack starts and set by a "StopNavigation" notification that arrives
        /// while NavigatingBackMessage is being handled, which cancels that back step.
        /// </summary>
        private
        bool
            _stopNavigatingBack;

        private
        string
            _titleBarText;

        /// <summary>
        /// The view factory and the locator below are passed to each ViewHost that
        /// AttachViewPresenter creates.
        /// </summary>
        private
        IViewFactory
            _viewFactory;

        private
        IViewModelLocator
            _viewModelLocator;
        
        
        
        /// <summary>
        /// Null until AttachViewPresenter receives a presenter; the members that use it without a
        /// null check need a presenter attached first.
        /// </summary>
        private ViewHost? _viewHost;
        /// <summary>
        /// Built around the current view host, replaced along with it, and disposed in Dispose.
        /// </summary>
        private ViewNavigationHandler? _viewNavigationHandler;

        /// <summary>
        /// Each dependency is null-checked and stored, then the child view models are resolved and
        /// the message handlers registered; setting the home title comes last.
        /// </summary>
        public
        MainWindowViewModel(
            IPluginAccessor pluginAccessor,
            IViewFactory viewFactory,
            IViewModelLocator viewModelLocator,
            IShareService shareService,
            IApplicationSettingsProvider settingsProvider,
            ILoggerFactory loggerFactory
        ) : base(
            loggerFactory)
        {
            _pluginAccessor = pluginAccessor ??
                              throw new
                                  ArgumentNullException(
                                      nameof(pluginAccessor));
            _viewFactory = viewFactory ??
                           throw new
                               ArgumentNullException(nameof(viewFactory));
            _viewModelLocator = viewModelLocator ??
                                throw new
                                    ArgumentNullException(nameof(viewModelLocator));
            _shareService = shareService ??
                            throw new
                                ArgumentNullException(nameof(shareService));
            _settingsProvider = settingsProvider ??
                                throw new
                                    ArgumentNullException(nameof(settingsProvider));
            _loggerFactory = loggerFactory ??
                             throw new
                                 ArgumentNullException(nameof(loggerFactory));

            Banner = viewModelLocator
                .GetViewModel<
                    BannerViewModel>(
                    ViewContext.Application);
            
            ToastHistoryPanel = viewModelLocator
                .GetViewModel<ToastHistoryPanelViewModel>(ViewContext.Application);

            SynchronizationStatus = viewModelLocator
                .GetViewModel<SynchronizationStatusViewModel>(
                    ViewContext.Application);
            
            Licensing = viewModelLocator
                .GetViewModel<LicensingViewModel>(
                    ViewContext.Application);

            // Every handler is registered with this instance as recipient on the weak-reference
            // messenger, so Dispose can remove all of them with one UnregisterAll call.
            WeakReferenceMessenger.Default
                .RegisterSafe<NotificationMessage>(
                    this,
                    OnNotificationMessageReceived
                );

            WeakReferenceMessenger.Default
                .RegisterSafe<TitleBarMessage>(
                    this,
                    HandleTitleBarMessage);
            WeakReferenceMessenger.Default
                .RegisterSafe<NotificationMessage<string>>(
                    this,
                    HandleNotifications);
            WeakReferenceMessenger.Default
                .RegisterSafe<
                    NotificationMessageAction<bool>>(this,
                    HandleNotificationMessageAction);

            WeakReferenceMessenger.Default
                .RegisterSafe<BackNavigationArgs>(this,
                    WhenBackNavigationInvalidated);

            // Sets the home title once construction is done; OnAppeared sets the same title again
            // after the home screen has been shown.
            TitleBarMessage.SetTitleBar(
                Resource.MainWindowViewModel_Home);
        }

        /// <summary>
        /// The three IShareService members are explicit implementations that forward their
        /// arguments to the injected share service.
        /// </summary>
        Task IShareService.HandleSharedFile(SharedFile sharedFile, ShareAction shareAction)
        {
            return _shareService.HandleSharedFile(
                sharedFile,
                shareAction);
        }

        Task IShareService.ShareFile(FilePath file)
        {
            return _shareService.ShareFile(file);
        }

        ShareHandleability IShareService.DetermineShareHandleability(FilePath file)
        {
            return _shareService.DetermineShareHandleability(file);
        }

        /// <summary>
        /// Navigation state is read from the view host; before a presenter is attached these return
        /// null, false and an empty list.
        /// </summary>
        ScreenChangeMessage? IViewNavigation.CurrentScreen =>
            _viewHost?.CurrentScreen;

        bool IViewNavigation.IsNavigatingHome =>
            _viewHost?.IsNavigatingHome ?? false;

        IReadOnlyList<ScreenChangeMessage> IViewNavigation.Stack =>
            _viewHost?.Stack ?? [];

        /// <summary>
        /// Exposes the generated relay command, so back requests from outside also run through
        /// NavigateBack and its StopNavigation check rather than going straight to the host.
        /// </summary>
        ICommand IViewNavigation.NavigateBackCommand =>
            NavigateBackCommand;

        /// <summary>
        /// Needs a presenter attached, since the host is used without a null check.
        /// </summary>
        Task IViewNavigation.HideView(
            ScreenRequest request)
        {
            return _viewHost.HideView(request);
        }

        /// <summary>
        /// Runs the same loop as the home command and returns true only if the home screen ends up
        /// current.
        /// </summary>
        Task<bool> IViewNavigation.NavigateHome()
        {
            return NavigateHome();
        }

        /// <summary>
        /// Handlers are attached to the event of the host that exists at that moment; they are not
        /// moved to a new host when AttachViewPresenter replaces it.
        /// </summary>
        event EventHandler? IViewNavigation.ScreenChanged
        {
            add => _viewHost.ScreenChanged += value;
            remove => _viewHost.ScreenChanged -= value;
        }

        Task IViewNavigation.ShowView(
            ScreenRequest request)
        {
            return _viewHost.ShowView(request);
        }

        /// <summary>
        /// Checks in order: no host means no; home current on a stack of at most two means no; a
        /// stack of one or fewer defers to the current screen's view model when it is an
        /// IScreenViewModel; in all other cases the host's own back command decides.
        /// </summary>
        public
        bool
            CanNavigateBack()
        {
            if (_viewHost == null)
                return false;
            if (_viewHost.ViewStackCount <= 2 &&
                _viewHost.CurrentScreen is HomeScreenMessage)
                return false;
            // For example, with a single non-home screen whose view model implements
            // IScreenViewModel, that view model's CanNavigateBack is the answer; if it doesn't
            // implement that interface the result is false.
            if (
                _viewHost.ViewStackCount <= 1)
                return
                    _viewHost.CurrentScreen?
                            .GetViewModel() is
                        IScreenViewModel screen &&
                    screen
                        .CanNavigateBack();
            return
                _viewHost.NavigateBackCommand
                    .CanExecute(null);
        }

        /// <summary>
        /// Replaces the view host: the previous host and navigation handler are disposed first, and
        /// on a null presenter nothing new is created.
        /// </summary>
        public
        void
            AttachViewPresenter(
                IViewPresenter viewPresenter)
        {
            _viewHost
                ?.TryDispose();
            _viewNavigationHandler
                ?.TryDispose();
            if (viewPresenter == null)
                return;

            _viewHost =
                new
                    ViewHost(
                        _viewFactory,
                        viewPresenter,
                        _viewModelLocator,
                        _loggerFactory
                            .CreateLogger<
                                ViewHost>());

            // Screen changes and changes in whether the host can go back both make this class
            // re-evaluate its back and home commands.
            _viewHost!.ScreenChanged +=
                WhenScreenChanges;
            _viewHost!.NavigateBackCommand
                    .CanExecuteChanged +=
                WhenNavigateBackCanExecuteChanged;
            // Removing the handler before adding it keeps a single subscription on the static hub
            // even if a presenter is attached more than once.
            ScreenChangerHub
                    .PreviewHideScreenRequested -=
                WhenPreviewHideScreenRequested;
            ScreenChangerHub
                    .PreviewHideScreenRequested +=
                WhenPreviewHideScreenRequested;
            // The navigation handler is created last, so it wraps a host that already has all its
            // handlers wired.
            _viewNavigationHandler =
                new ViewNavigationHandler(
                    _viewHost,
                    _viewModelLocator,
                    _loggerFactory);
        }

        /// <summary>
        /// Flips the static CAN logging flag on every call; the key event is marked handled and a
        /// warning toast reports the change only when args is given.
        /// </summary>
        private static void ToggleCanLogging(KeyPressArgs? args)
        {
            SerialCanPort.CANLoggingEnabled
                = !SerialCanPort.CANLoggingEnabled;

            if (args is not null)
            {
                args.Handled = true;

                // When logging becomes enabled the toast reports a change from Information to
                // Debug; when it becomes disabled, from Debug to Information.
                var (from, to) = SerialCanPort.CANLoggingEnabled
                    ? ("Information", "Debug")
                    : ("Debug", "Information");

                ToastNotificationPost.SendWarning(
                
                    string.Format(
                        Resource.MainWindowViewModel_UpdateLogLevel_Changed_CAN_log_level_from__0__to__1_,
                        from,
                        to),
                    Resource.MainWindowViewModel_UpdateLogLevel_CAN_Logging);
            }
        }

        /// <summary>
        /// Subscribes to view-context changes, then shows home and starts licensing and
        /// synchronization together; afterwards it resets the title and warns on prerelease builds.
        /// </summary>
        public
        async
        Task
            OnAppeared()
        {
            // Unsubscribing before subscribing keeps a single handler on the static hub if
            // OnAppeared runs more than once.
            ViewContextHub
                    .CurrentViewContextChanged
                -= WhenViewContextChanges;
            ViewContextHub
                    .CurrentViewContextChanged
                += WhenViewContextChanges;
            // Because of ConfigureAwait(false), the steps after this await can continue off the UI
            // thread.
            await
                Task
                    .WhenAll(
                        ShowHomeScreen(),
                        Licensing
                            .OnAppeared(),
                        SynchronizationStatus
                            .OnAppeared())
                    .ConfigureAwait(
                        false);
            TitleBarMessage
                .SetTitleBar(
                    Resource.MainWindowViewModel_Home);
            var assemblyVersionString = Assembly.GetExecutingAssembly().GetInformationalVersion();
            // The match is case-sensitive: "alpha" or "beta" always triggers the warning, while
            // "dev" triggers it only without an attached debugger, so a dev build started under
            // the debugger skips it.
            if (assemblyVersionString.Contains(value: "alpha") ||
                assemblyVersionString.Contains(value: "beta") ||
                (assemblyVersionString.Contains(value: "dev") && !Debugger.IsAttached))
            {
                await
                    UserNotification
                        .ShowWarning(
                            Resource.H2GrainGageDeviceCreator_CreatePlugin_,
                            Resource.H2GrainGageDeviceCreator_CreatePlugin_BETA_SOFTWARE).ConfigureAwait(
                            false);
            }
        }

        /// <summary>
        /// Base disposal runs first; with disposing true, the navigation handler and toast panel
        /// are disposed, the messenger registrations removed and both static hub events
        /// unsubscribed.
        /// </summary>
        protected
        override
        void
            Dispose(
                bool
                    disposing)
        {
            base
                .Dispose(
                    disposing);
            if (disposing)
            {
                _viewNavigationHandler
                    ?.Dispose();
                ToastHistoryPanel
                    .Dispose();
                WeakReferenceMessenger
                    .Default
                    .UnregisterAll(this);
                // A static event keeps a strong reference to its handler's target, so leaving
                // these subscribed would keep this instance alive.
                ScreenChangerHub
                        .PreviewHideScreenRequested
                    -=
                    WhenPreviewHideScreenRequested;
                ViewContextHub
                        .CurrentViewContextChanged
                    -=
                    WhenViewContextChanges;
            }
        }

        /// <summary>
        /// Home is available exactly when a single back step is, since NavigateHome works by
        /// repeated back navigation.
        /// </summary>
        private
        bool
            CanNavigateHome()
        {
            return
                CanNavigateBack();
        }

        /// <summary>
        /// Sends a "CloseFloatingButton" notification when there is no host, no current screen, or
        /// the home screen is current.
        /// </summary>
        private
        void
            CheckFloatingWindow()
        {
            if(_viewHost?.CurrentScreen is HomeScreenMessage or null)
            {
                WeakReferenceMessenger
                    .Default
                    .Send(new
                            NotificationMessage(
                                "CloseFloatingButton"));
            }
        }

        /// <summary>
        /// Runs the host's back command, then reads its outcome from the command's ExecutionTask: a
        /// nullable bool result maps null to false, a plain bool is returned as it is, and any
        /// other task type counts as success.
        /// </summary>
        private
        async
        Task<bool>
            ExecuteBackNavigationCommand()
        {
            await
                ((ICommand)_viewHost
                    .NavigateBackCommand)
                    .ExecuteAsync();

            if (_viewHost
                        .NavigateBackCommand
                        .ExecutionTask is
                    Task<bool?>
                    task)
                return
                    task
                        .Result ??
                    false;
            // For example, an ExecutionTask of type Task<bool?> that ends with null gives false,
            // which makes NavigateHome stop its loop.
            if (_viewHost
                        .NavigateBackCommand
                        .ExecutionTask is
                    Task<bool>
                    voidTask)
                return
                    voidTask
                        .Result;
            return
                true;
        }

        /// <summary>
        /// Answers "ConfirmShutdown" requests only: the callback gets true when any screen other
        /// than home is current and false on the home screen; other notifications are ignored.
        /// </summary>
        private
        void
            HandleNotificationMessageAction(
                object
                    recipient,
                NotificationMessageAction<
                        bool>
                    message)
        {
            if (message
                    .Notification !=
                "ConfirmShutdown")
                return;
            var shouldExit = !( _viewHost.CurrentScreen is HomeScreenMessage );

            message
                .Execute(
                    shouldExit);
        }

        /// <summary>
        /// Only "StopNavigation" matters here; it sets the flag that NavigateBack checks after
        /// broadcasting NavigatingBackMessage, and this handler never clears it.
        /// </summary>
        private
        void
            HandleNotifications(
                object
                    recipient,
                NotificationMessage<
                        string>
                    message)
        {
            if (message
                    .Notification ==
                "StopNavigation")
                _stopNavigatingBack
                    =
                    true;
        }

        /// <summary>
        /// A message with RequestTitle set is a query: the current, already normalised title is
        /// written into it and the stored title is unchanged. Otherwise its Title goes through the
        /// setter's normalisation.
        /// </summary>
        private
        void
            HandleTitleBarMessage(
                object
                    recipient,
                TitleBarMessage
                    message)
        {
            if (message
                .RequestTitle)
            {
                message
                        .Title
                    =
                    TitleBarText;
                return;
            }

            TitleBarText
                =
                message
                    .Title;
        }

        /// <summary>
        /// Makes both generated commands query their CanExecute methods again, so bound controls
        /// update their enabled state.
        /// </summary>
        private
        void
            InvalidateBack()
        {
            NavigateBackCommand
                .InvalidateCanExecute();
            NavigateHomeCommand
                .InvalidateCanExecute();
        }

        /// <summary>
        ///     Enables a UI element to execute a go back command.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanNavigateBack))]
        private
        async
        Task<bool>
            NavigateBack()
        {
            // Reset before broadcasting, so a stop request from an earlier attempt can't cancel
            // this one.
            _stopNavigatingBack
                =
                false;
            // The sent message is awaited, so recipients can finish handling it and send
            // "StopNavigation" before the flag is checked.
            await
                WeakReferenceMessenger
                    .Default
                    .Send(new
                        NavigatingBackMessage());
            if (_stopNavigatingBack)
                return false;
            Logger
                .LogInformation(
                    "Navigating back from {ViewModel}",
                    _viewHost
                        .CurrentScreen.GetViewModelType()?
                        .Name);
            // Reports whether the host actually went back; NavigateHome stops as soon as this is
            // false.
            var removed =
                await
                    ExecuteBackNavigationCommand()
                        .ConfigureAwait(
                            false);
            if (
                !CanNavigateBack())
                /* This addresses a bug in CommunityToolkit.MVVM where the command
                    has to update while .IsRunning hasn't reset back to false.
                    See https://github.com/CommunityToolkit/dotnet/issues/809 */
                InvalidateBack();
            return
                removed;
        }

        /// <summary>
        ///     Enables a UI element to execute a navigate home command.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanNavigateHome))]
        private
        async
        Task<bool>
            NavigateHome()
        {
            // Goes back one screen at a time while back stays available; a step that is stopped or
            // reports no removal returns false at once, leaving the stack partly unwound.
            while (CanNavigateBack())
            {
                var removed =
                    await
                        NavigateBack();
                if (
                    !removed)
                    return
                        false;
            }

            // Leaving the loop is not enough on its own: true is returned only if the home screen
            // is now current.
            return
                _viewHost
                    .CurrentScreen is
                HomeScreenMessage;
        }

        [RelayCommand]
        private
        void
            OnEnterPressed()
        {
        }

        private
        void
            OnNotificationMessageReceived(object recipient, NotificationMessage message)
        {
        }

        /// <summary>
        /// Checks run in order: already-handled events are ignored; Ctrl+0 or Ctrl+F9 toggles CAN
        /// logging, F6 opens a note prompt, F5 logs a marker, and these three return without
        /// forwarding. Ctrl+F8 counts toward the developer-mode toggle but falls through, so it is
        /// also broadcast.
        /// </summary>
        [RelayCommand]
        private
        void
            PreviewKeyDown(KeyPressArgs args)
        {
            if (args.Handled)
                return;

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) &&
                args.Key is Key.D0 or Key.F9)
            {
                ToggleCanLogging(args);
                return;
            }
            else if (args.Key ==
                     Key.F6)
            {
                var noteMessage = new
                    SimpleNoteMessage();
                // The note is logged only after the prompt has closed, and only when it isn't
                // blank.
                noteMessage
                    .AfterHidden(
                        m =>
                        {
                            if (!string.IsNullOrWhiteSpace(m.Note))
                            {
                                Logger.LogInformation("NOTE: {Note}", m.Note);
                            }
                        });
                // The handler returns without waiting for the prompt; SafeFireAndForget keeps
                // exceptions from the task from being rethrown here.
                noteMessage
                    .Show()
                    .SafeFireAndForget();
                return;
            }
            else if (args.Key ==
                     Key.F5)
            {
                Logger
                    .LogInformation(
                        "NOTE: F5 pressed  !----- LOG FLAG POINT -----!");
                ToastNotificationPost
                    .SendSuccess(
                        Resource.MainWindowViewModel_OnKeyPress_Log_Flagged,
                        Resource.MainWindowViewModel_OnKeyPress_Log_Flagged);
                return;
            }
            else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) &&
                     args.Key ==
                     Key.F8)
            {
                // Example with the 1000 ms timeout: a press 1500 ms after the last one restarts at
                // 1, and one 300 ms after it increments. Because the count goes back to 0 after
                // each toggle, with a required count of 1 every press toggles.
                if (DateTime.Now -
                        _devModeToggleLastKeypress >
                    TimeSpan.FromMilliseconds(
                        DeveloperModeToggleKeypressTimeout))
                    _devModeToggleKeypressCount
                        =
                        1;
                else
                    _devModeToggleKeypressCount++;

                _devModeToggleLastKeypress
                    =
                    DateTime.Now;

                if (_devModeToggleKeypressCount
                    ==
                    DeveloperModeToggleKeypressCount)
                {
                    ToggleDeveloperMode();
                    _devModeToggleKeypressCount =
                        0;
                }
            }

            // While a user notification is visible, Enter is sent as a key event; otherwise it is
            // announced as an "EnterPressed" string notification with an empty payload. Any other
            // key that reaches this point is forwarded with the current modifiers.
            if (args.Key
                     ==
                     Key.Enter)
            {
                if (
                    NotificationHub.IsUserNotificationVisible
                )
                {
                    Logger
                        .LogWarning(
                            "ENTER pressed when user notification was visible");
                    WeakReferenceMessenger
                        .Default
                        .Send(new
                                GenericMessage<
                                    KeyEventMessage>(
                                    new
                                        KeyEventMessage(
                                            args
                                                .Key,
                                            Keyboard
                                                .Modifiers)));
                }
                else
                {
                    WeakReferenceMessenger
                        .Default
                        .Send(new
                                NotificationMessage<
                                    string>(
                                    string.Empty,
                                    "EnterPressed"));
                }
            }
            else
            {
                WeakReferenceMessenger
                    .Default
                    .Send(new
                            GenericMessage<
                                KeyEventMessage>(
                                new
                                    KeyEventMessage(
                                        args
                                            .Key,
                                        Keyboard
                                            .Modifiers)));
            }
        }

        /// <summary>
        /// Shows a progress message for the whole operation, stops any running plot collection, and
        /// then brings the home screen up: the first call only creates the home message, while
        /// later calls first ask the host to navigate home and give up if it refuses.
        /// </summary>
        private
        async
        Task
            ShowHomeScreen()
        {
            Logger
                .LogInformation(
                    "Returning to main menu");
            // await using disposes the progress message on every exit, including the early return
            // when the host refuses to go home.
            await
                using var
                        progressMessage
                    =
                    await
                        ProgressMessage
                            .ShowAsync();
            if (_pluginAccessor
                    .Plugins
                    .PlotCollectors
                    .ActivePlotCollectorInterface is
                {
                    CollectionEnabled: true
                })
            {
                Logger
                    .LogDebug(
                        "Stopping collection");
                // Stopping runs on a thread-pool task; a failure is logged and shown as an error
                // that offers going home through the back command or ignoring it, and the method
                // carries on either way.
                await
                    Task
                        .Run(async () =>
                        {
                            try
                            {
                                await
                                    _pluginAccessor
                                        .Plugins
                                        .PlotCollectors
                                        .ActivePlotCollectorInterface!
                                        .StopCollection();
                            }
                            catch (Exception ex)
                            {
                                Logger
                                    .LogError(ex);
                                await
                                    UserNotification
                                        .ShowError(
                                            ex.Message,
                                            Resource.MainWindowViewModel_ReturnToMainMenu_Device_Error_Occurred,
                                            NavigateBackCommand
                                                .ToNotificationAction(
                                                    Resource.MainWindowViewModel_Home),
                                            NotificationAction
                                                .NoOp(
                                                    Resource.MessageBtn_Ignore));
                            }
                        });
            }

            if (_homeScreenMessage == null)
            {
                _homeScreenMessage =
                    new HomeScreenMessage
                    {
                        NewInstance = false,
                        Type = ScreenRequestType.Navigation,
                        Animation = AnimationType.Expand
                    };
            }
            else
            {
                if (
                    !await
                        _viewHost
                            .NavigateHome()
                            .ConfigureAwait(
                                false))
                    return;
            }

            TitleBarMessage
                .SetTitleBar(
                    Resource
                        .MainWindowViewModel_Home);
            // Shown only when a host exists and home is not already current; if the message is
            // still marked as showing, it is hidden first so that Show presents it again.
            if (_viewHost
                !=
                null &&
                _viewHost
                    .CurrentScreen !=
                _homeScreenMessage)
            {
                if (
                    _homeScreenMessage
                        .IsShowing
                )
                {
                    Logger
                        .LogWarning(
                            "Manual re-show of home screen required");
                    await
                        _homeScreenMessage
                            .Hide()
                            .ConfigureAwait(
                                false);
                }

                await
                    _homeScreenMessage
                        .Show()
                        .ConfigureAwait(
                            false);
            }
        }

        /// <summary>
        /// Flips the stored developer-mode flag, announces the new state in a toast, and copies it
        /// to the active plot collector.
        /// </summary>
        private
        void
            ToggleDeveloperMode()
        {
            var plotCollector =
                _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface;
            
            
            // The stored setting decides the direction of the toggle; the active plot collector is
            // updated only when there is one.
            if (ReservedApplicationSettings
                    .GetDeveloperModeEnabled(
                        _settingsProvider))
            {
                ToastNotificationPost
                    .Send(
                        "Developer mode disabled.",
                        "Developer Mode");
                ReservedApplicationSettings
                    .SetDeveloperModeEnabled(
                        _settingsProvider,
                        false);

                if (plotCollector is not null)
                {
                    plotCollector.IsDeveloperModeActive = false;
                }
            }
            else
            {
                ToastNotificationPost
                    .Send(
                        "Developer mode enabled.",
                        "Developer Mode");
                ReservedApplicationSettings
                    .SetDeveloperModeEnabled(
                        _settingsProvider,
                        true);

                if (plotCollector is not null)
                {
                    plotCollector.IsDeveloperModeActive = true;
                }
            }
        }

        /// <summary>
        /// Any BackNavigationArgs message makes back and home availability be re-evaluated; the
        /// message content is not read.
        /// </summary>
        private
        void
            WhenBackNavigationInvalidated(
                object
                    recipient,
                BackNavigationArgs
                    message)
        {
            InvalidateBack();
        }

        /// <summary>
        /// Passes changes in the host's back-command availability on to this class's back and home
        /// commands.
        /// </summary>
        private
        void
            WhenNavigateBackCanExecuteChanged(
                object?
                    sender,
                EventArgs
                    e)
        {
            InvalidateBack();
        }

        /// <summary>
        /// Before a screen is hidden, the floating-button check runs and command availability is
        /// refreshed.
        /// </summary>
        private
        void
            WhenPreviewHideScreenRequested(
                object?
                    sender,
                PreviewScreenRequestEventArgs?
                    e)
        {
            CheckFloatingWindow();
            InvalidateBack();
        }

        /// <summary>
        /// Sets HomeIsOnStack on the host once the home screen becomes current; nothing here sets
        /// it back to false.
        /// </summary>
        private
        void
            WhenScreenChanges(
                object?
                    sender,
                EventArgs?
                    e)
        {
            if (_viewHost
                    .CurrentScreen is
                HomeScreenMessage)
                _viewHost
                        .HomeIsOnStack =
                    true;
            InvalidateBack();
        }

        /// <summary>
        /// This is an async void event handler, and the cleanup work is handed to e.HandleAsync; a
        /// change whose current context equals the previous one is ignored.
        /// </summary>
        private
        async
        void
            WhenViewContextChanges(
                object?
                    sender,
                ViewContextChangedEventArgs?
                    e)
        {
            if (e!.Current ==
                e!.Previous)
                return;
            Logger!
                .LogInformation(
                    "View context changed to {Context}",
                    e!.Current);
            await e!
                .HandleAsync(async () =>
                {
                    // Picks at most one context to clean, based on where the user came from:
                    // leaving HarvestSetup always cleans it, leaving Maps or Setup for MainMenu
                    // cleans that context, and leaving Harvest for Maps or MainMenu cleans
                    // Harvest.
                    ViewContext?
                        cleanContext =
                            null;
                    if (e!.Previous ==
                        MelbevoViewContext.Harvest)
                        if (e!.Current ==
                            MelbevoViewContext
                                .Maps ||
                            e!.Current ==
                            MelbevoViewContext
                                .MainMenu)
                            cleanContext =
                                MelbevoViewContext
                                    .Harvest;
                    // A Harvest choice made above survives this chain, because Previous is then
                    // Harvest and none of these branches match.
                    if (
                        e!.Previous ==
                        MelbevoViewContext
                            .HarvestSetup)
                        cleanContext =
                            MelbevoViewContext
                                .HarvestSetup;
                    else if (e!.Previous ==
                             MelbevoViewContext
                                 .Maps &&
                             e!.Current ==
                             MelbevoViewContext
                                 .MainMenu)
                        cleanContext =
                            MelbevoViewContext
                                .Maps;
                    else if (e!.Previous ==
                             MelbevoViewContext
                                 .Setup &&
                             e!.Current ==
                             MelbevoViewContext
                                 .MainMenu)
                        cleanContext =
                            MelbevoViewContext
                                .Setup;
                    // Every other transition, for example from Maps to Harvest, returns without
                    // cleaning.
                    if (cleanContext ==
                        null)
                        return;
                    Logger!
                        .LogInformation(
                            "Auto cleaning {Context} context",
                            cleanContext);
                    await
                        ViewContextHub
                            .CleanViewContext(
                                this,
                                cleanContext);
                });
        }
    }
}
