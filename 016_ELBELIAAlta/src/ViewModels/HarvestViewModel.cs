namespace ELBELIA.Alta.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;

    using FakeItEasy;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using CommunityToolkit.Mvvm.Messaging;
    using ELBELIA.Alta.Map;
    using ELBELIA.Alta.Messaging;
    using ELBELIA.Alta.Navigation;
    using ELBELIA.Alta.Properties;
    using ELBELIA.Alta.Setup;
    using ELBELIA.Alta.Storage.Map;
    using ELBELIA.Alta.ViewModels.Helpers;
    using ELBELIA.Alta.ViewModels.Setup;
    using ELBELIA.Alta.Views;
    using ELBELIA.Plugins.Hosting;
    using ELBELIA.Plugins.Services;
    using ELBELIA.Devices;

    using JS.Common.Logging;

    using Mvvm.Overlay.Lightboxes;
    using Mvvm.Overlay.Notification;

    /// <summary>
    /// Harvest view model.
    /// </summary>
    [DebuggerDisplay("Harvest view model")]
    public class HarvestViewModel : LightboxHostViewModel, IHarvestScreenManager, IDisposable, DorneBex.Mvvm.ViewModel.IViewModel
    {
        /// <summary>
        /// The cycle halted message token.
        /// </summary>
        private const string CollectionHaltedToken = "collectionHalted";

        /// <summary>
        /// The harvest button proxies.
        /// </summary>
        private readonly List<HarvestButtonProxy> _buttons;

        /// <summary>
        ///  Random harvest continue command.
        /// </summary>
        private ICommand _randomHarvestContinueCommand;

        /// <summary>
        /// The cycle button state machine
        /// </summary>
        private readonly ICycleButtonStateMachine _cycleButton;

        /// <summary>
        /// The locator.
        /// </summary>
        private readonly IViewModelLocator _locator;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// The mapping store.
        /// </summary>
        private readonly IMapStorageAccess _mapStorageAccess;

        /// <summary>
        /// The navigator.
        /// </summary>
        private readonly INavigator _navigator;

        /// <summary>
        /// The plot collector.
        /// </summary>
        private readonly IPlotCollector _activePlotCollector;

        /// <summary>
        /// The plugin host.
        /// </summary>
        private readonly IPluginHost _pluginHost;

        /// <summary>
        /// The settings.
        /// </summary>
        private readonly ISettings _settings;

        /// <summary>
        /// The plot data persistence notifier
        /// </summary>
        private readonly IPlotDataPersistenceNotifier _notifier;
        /// <summary>
        /// Set only by ReturnToMainMenu and cleared after every "NavigatingBack" notification, so
        /// one approval lets exactly one back navigation through without the confirmation prompt.
        /// </summary>
        private bool _allowNavigateBack;

        /// <summary>
        /// The current screen.
        /// </summary>
        private IView _currentScreen;

        /// <summary>
        /// The current screen request.
        /// </summary>
        private HarvestScreenRequest _currentScreenRequest;

        /// <summary>
        /// Written only through the CycleButtonLocation setter so the view is notified;
        /// UpdateCycleButton may assign it more than once per call, and the last assignment wins.
        /// </summary>
        private CycleButtonPosition _cycleButtonLocation;

        /// <summary>
        /// The cycle halted Notification.
        /// </summary>
        private UserNotification _haltedNotification;

        /// <summary>
        /// The screen request manager.
        /// </summary>
        private HarvestScreenManager _harvestScreenManager;

        /// <summary>
        /// The relocate command.
        /// </summary>
        private ICommand _relocateCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="HarvestViewModel"/> class.
        /// </summary>
        /// <param name="pluginHost">The plugin host.</param>
        /// <param name="locator">The view model locator.</param>
        /// <param name="viewFactory">The view factory.</param>
        /// <param name="navigator">The navigator</param>
        /// <param name="mapStorageAccess">The mapping storage access</param>
        /// <param name="settings"> The settings.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="serviceProvider">The application service provider.</param>
        /// <param name="notifier">The plot data persistence notifier.</param>
        public HarvestViewModel(
            IPluginHost pluginHost,
            IViewModelLocator locator,
            ILightboxFactory viewFactory,
            INavigator navigator,
            IMapStorageAccess mapStorageAccess,
            ISettings settings,
            ILogger logger,
            IApplicationServiceProvider serviceProvider,
            IPlotDataPersistenceNotifier notifier)
            : base("harvest", viewFactory, locator)

        {
            // The notifier and serviceProvider arguments are not checked here, so a null notifier
            // is stored as is and a null serviceProvider is handed to each harvest service.
            if (pluginHost == null)
            {
                throw new ArgumentNullException("pluginHost");
            }

            if (locator == null)
            {
                throw new ArgumentNullException("locator");
            }

            if (navigator == null)
            {
                throw new ArgumentNullException("navigator");
            }

            if (mapStorageAccess == null)
            {
                throw new ArgumentNullException("mapStorageAccess");
            }

            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            // Registration and the message subscriptions happen before the fields are assigned; a
            // request or notification arriving during construction would find the plugin host and
            // navigator still null.
            _harvestScreenManager = HarvestScreenManager.Register(this);

            HarvestScreenHub.ShowHarvestScreenRequest += WhenShowHarvestScreenRequestReceived;

            // Watch for the shutdown message.
            Messenger.Default.Register<ShutdownRequestEventArgs>(this, WhenShutdownMessageReceived);
            // Both "NavigatingBack" and "EnterPressed" arrive through this one string notification
            // channel and are told apart in HandleNotifications.
            Messenger.Default.Register<NotificationMessage<string>>(this, HandleNotifications);
            // The main window asks whether it may go back through the program's messenger.
            WeakReferenceMessenger.Default.Register<NavigatingBackMessage>(this, (_, _) => HandleNotifications(new NotificationMessage<string>(string.Empty, "NavigatingBack")));

            _pluginHost = pluginHost;
            _locator = locator;
            _navigator = navigator;
            _mapStorageAccess = mapStorageAccess;
            _settings = settings;
            _logger = logger;
            _notifier = notifier;

            // The cycle button state machine and the halted subscription exist only in random
            // navigation; in every other order _cycleButton stays null, and later code has to
            // allow for that.
            if (_pluginHost.NavigationOrder == NavigationOrder.RandomNavigation)
            {
                _cycleButton = _locator.GetFromKernel<ICycleButtonStateMachine>(MelbevoViewContext.Harvest);
                // Cached here so Cleanup can unsubscribe from the same collector instance even if
                // the plugin host's active collector changes later.
                _activePlotCollector = ActivePlotCollector;
                ActivePlotCollector.CollectionHaltedChanged += WhenCollectionHaltedChanges;
                // The collector may already be halted before this screen opens, so the message and
                // the cycle lock are applied now instead of waiting for the next change event.
                if (ActivePlotCollector.IsCollectionHalted)
                {
                    ShowCollectionHaltedMessage();
                }
            }
            else if (_pluginHost.NavigationOrder == NavigationOrder.Guided)
            {
                // HACK: Guided navigation demands a device be defined, including
                //       a device with no interfaces.
                if (_settings.LastDevice != null && _pluginHost.AllEnabledDeviceInterfaces.Count == 0)
                {
                    // The cleared device is saved at once, so the change remains even if harvest
                    // is never entered again.
                    _settings.LastDevice = null;
                    _settings.Save();
                }
            }
            
            // Must run after _cycleButton is set, because in random navigation SetupCycleButton
            // sets properties and subscribes to events on it.
            SetupCycleButton();
            
            // Watch for navigator changes.
            _navigator.NavigationPathCompleted += WhenNavigationPathCompletes;
            _navigator.CurrentCollectorPieceChanged += WhenCollectorPieceChanges;
            _navigator.RowCompleted += WhenRowCompletes;

            // Set the title bar name in case we display map names.
            TitleBarMessage.SetTitleBar(_mapStorageAccess.MapContext.SubmapContext != null ? _mapStorageAccess.MapContext.SubmapContext.MapName : _mapStorageAccess.MapContext.MapName);

            // Runs before the buttons are built; the overwrite warning does not depend on them,
            // but its "Change Location" action calls ShowRelocateLightbox, which reads Buttons and
            // needs _buttons to be filled first.
            CheckForPreviouslyCollectedHarvestData();
                        
            // Create buttons for each harvest screen provider
            _buttons = new List<HarvestButtonProxy>();
            foreach (var interfaceProvider in _pluginHost.HarvestServices.EnabledServiceInterfaces)
            {
                if (interfaceProvider == null) continue;
                // Every enabled service is told that harvest has started, even one that supplies
                // no buttons, and Cleanup later calls OnExitHarvest on each of them.
                interfaceProvider.OnEnterHarvest(pluginHost, this, serviceProvider);

                if (interfaceProvider.HarvestButtons == null) continue;
                foreach (var harvestScreenButton in interfaceProvider.HarvestButtons)
                {
                    _buttons.Add(new HarvestButtonProxy(this, harvestScreenButton));
                }
            }
            // List.Sort is not stable, so buttons with equal SortOrder may come out in any order.
            _buttons.Sort(delegate(HarvestButtonProxy a, HarvestButtonProxy b) { return a.SortOrder.CompareTo(b.SortOrder); });

            // Must come last, because restoring a screen runs button commands that need _buttons
            // to be fully built and sorted.
            RestoreLastHarvestScreen();
        }

        /// <summary>
        /// The current floating cycle button.
        /// Needs a unique name because FloatingButton is used as a general view key so the 
        /// window factory will return old floating button instances.
        /// </summary>
        public IWindowView FloatingButton { get; private set; }

        /// <summary>
        /// Gets the relocate command.
        /// </summary>
        protected ICommand RelocateCommand => _relocateCommand ?? (_relocateCommand = new RelayCommand(ShowRelocateLightbox));

        /// <summary>
        ///  RandomHarvestContinue command.
        /// </summary>
        protected ICommand RandomHarvestContinueCommand => _randomHarvestContinueCommand ?? (_randomHarvestContinueCommand = new RelayCommand(RandomHarvestContinue));

        public ICycleButtonStateMachine CycleButtonStateMachine
        {
            // When no state machine exists, because navigation is not random, a new fake is
            // returned on each get, so settings made on one returned object are not seen on the
            // next.
            get { return _cycleButton ?? A.Fake<ICycleButtonStateMachine>(); }
        }

        /// <summary>
        /// Gets the active plot collector.
        /// </summary>
        protected IPlotCollector ActivePlotCollector
        {
            get
            {
                if (_pluginHost.PlotCollectorPlugins == null)
                {
                    return null;
                }

                if (_pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface == null)
                {
                    return null;
                }

                return _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface;
            }
        }

        /// <summary>
        /// Gets or sets the cycle button location.
        /// </summary>
        public CycleButtonPosition CycleButtonLocation
        {
            get
            {
                return _cycleButtonLocation;
            }

            set
            {
                _cycleButtonLocation = value;
                RaisePropertyChanged(() => CycleButtonLocation);
            }
        }

        /// <summary>
        /// Gets the list of buttons.
        /// </summary>
        public IEnumerable<HarvestButtonProxy> ProxyButtons => _buttons;

        /// <summary>
        /// Builds a new list on every read, so enumerating Buttons while a command changes
        /// selection cannot break that enumeration.
        /// </summary>
        public IEnumerable<HarvestButton> Buttons => ProxyButtons?.Select(button => button.Button).ToList();

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // Safe to call more than once: the manager is disposed once and the field is then
            // null. Cleanup calls this as its last step.
            if (_harvestScreenManager != null)
            {
                _harvestScreenManager.Dispose();
                _harvestScreenManager = null;
                Disposed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised once when this view model is disposed, so its view lets go of it.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Gets the current screen.
        /// </summary>
        public IView CurrentScreen
        {
            get
            {
                return _currentScreen;

            }

            private set
            {
                _currentScreen = value;
                RaisePropertyChanged(() => CurrentScreen);
            }
        }

        /// <summary>
        /// Gets the current screen request.
        /// </summary>
        public HarvestScreenRequest CurrentScreenRequest
        {
            get
            {
                return _currentScreenRequest;
            }

            // The old request is hidden and deselected before the new one is stored, so only one
            // button shows as selected at a time. Assigning null only hides the old one, which is
            // what Cleanup does.
            private set
            {
                // Hide the previous screen and notify we're not selected.
                HarvestButton oldButton = null;
                if (_currentScreenRequest != null)
                {
                    oldButton = _currentScreenRequest.Button;
                    _currentScreenRequest.Button.IsSelected = false;
                    _currentScreenRequest.Hide();
                }

                // Change to the new screen request.
                _currentScreenRequest = value;

                // Broadcast that the harvest screen changed.
                HarvestButton newButton = null;
                if (_currentScreenRequest != null)
                {
                    newButton = _currentScreenRequest.Button;
                    _currentScreenRequest.Button.IsSelected = true;
                    // Every screen change is written to settings, so the next harvest session can
                    // reopen this screen through RestoreLastHarvestScreen.
                    SetLastActiveScreen(_currentScreenRequest);
                }

                RaisePropertyChanged(() => CurrentScreenRequest);
                // The hub is not notified after Dispose has cleared the manager, such as during
                // Cleanup.
                if (_harvestScreenManager != null) HarvestScreenHub.RaiseHarvestScreenChanged(_harvestScreenManager, oldButton, newButton);
            }
        }

        /// <summary>Handle title bar notifications.</summary>
        /// <param name="obj">The object.</param>
        private void HandleNotifications(NotificationMessage<string> obj)
        {
            switch (obj.Notification)
            {
                case "NavigatingBack":
                    // Cycling counts as in progress if the collector reports it, or if the cycle
                    // button is still counting down or has a plot started when the collector does
                    // not.
                    bool cyclingIsInProgress = ActivePlotCollector != null && (ActivePlotCollector.IsCycling || ActivePlotCollector.IsPlotInProgress);
                    if (!cyclingIsInProgress && _cycleButton != null)
                    {
                        if (_cycleButton.IsCountingDown || _cycleButton.IsPlotStarted)
                        {
                            cyclingIsInProgress = true;
                        }
                    }

                    // Stop navigation if applicable.
                    if (cyclingIsInProgress)
                    {
                        WeakReferenceMessenger.Default.Send(new DorneBex.Mvvm.Notification.NotificationMessage<string>(this, "StopNavigation", "StopNavigation"));

                        // Notify user that they cannot navigate back while cycling is in progress.
                        UserNotification.SendError(Resource.HarvestViewModel_HandleNotifications_Returning_to_the_main_menu_is_not_allowed_while_the_device_is_cycling___Please_end_the_current_plot_before_returning_to_the_main_menu_, Resource.HarvestViewModel_HandleNotifications_Device_is_cycling);
                        return;
                    }

                    // Without prior approval, navigation is always stopped. The prompt is shown
                    // only when no subscriber has set PreventExit, and answering Yes calls
                    // ReturnToMainMenu, which sets the approval flag and starts navigation again.
                    if (!_allowNavigateBack)
                    {
                        WeakReferenceMessenger.Default.Send(new DorneBex.Mvvm.Notification.NotificationMessage<string>(this, "StopNavigation", "StopNavigation"));
                        var msg = new PreventHarvestExitMessage();
                        Messenger.Default.Send(new GenericMessage<PreventHarvestExitMessage>(this, msg));
                        if (!msg.PreventExit)
                        {
                            UserNotification.SendWarning(Resource.HarvestViewModel_HandleNotifications_Do_you_want_to_return_to_the_main_menu_, Resource.HarvestViewModel_HandleNotifications_Are_you_sure_,
                                UserNotificationAction.ForAction(ReturnToMainMenu, Resource.Yes_Button_Text),
                                UserNotificationAction.NoOp(Resource.No_Button_Text));
                        }
                    }
                    // Also reached after an approved navigation, so the approval is used up by a
                    // single back request.
                    _allowNavigateBack = false;
                    break;

                case "EnterPressed":
                    var msgPreventEnter = new PreventEnterPressMessage();
                    Messenger.Default.Send(msgPreventEnter);
                    if (!msgPreventEnter.PreventEnter)
                    {
                        if (_cycleButton != null)
                        {
                            if (_cycleButton.ClickButtonCommand != null && _cycleButton.ClickButtonCommand.CanExecute(null))
                            {
                                // Posted to the UI thread because messenger notifications may
                                // arrive on other threads and the command acts on the view.
                                Application.Current.BeginInvokeOnUI(() => _cycleButton.ClickButtonCommand.Execute(null));
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Called when the shutdown message is received.
        /// </summary>
        /// <param name="e">The <see cref="ShutdownRequestEventArgs"/> instance containing the event data.</param>
        private void WhenShutdownMessageReceived(ShutdownRequestEventArgs e)
        {
            if (e == null) return;

            string name = _pluginHost.GetDataCollectionName();

            // Tell the main window what to put in the harvest close button.
            e.ButtonText = string.Format(Resource.ExitHarvestButtonFormat, name);

            // Tell the main window what button command to perform.
            e.Command = new RelayCommand(ReturnToMainMenu);
        }

        /// <summary>
        /// Asks the main view to return the user to a previous screen.
        /// </summary>
        public void ReturnToMainMenu()
        {
            // Tell the main view that the back command was approved.
            _allowNavigateBack = true;

            // Issue the back command message for the main view.
            Messenger.Default.Send(new GenericMessage<string>("MainNavigateBack"), MainNavigation.Token);
        }

        /// <summary>Called when the show harvest screen request received.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ShowHarvestScreenEventArgs"/> instance containing the event data.</param>
        private void WhenShowHarvestScreenRequestReceived(object sender, ShowHarvestScreenEventArgs e)
        {
            // HandleRequest runs before the screen is read, so a request can prepare its screen
            // first. CurrentScreen is set before CurrentScreenRequest, which means the new screen
            // is visible before the old request is hidden.
            e.HarvestScreenRequest.HandleRequest(this);
            CurrentScreen = e.HarvestScreenRequest.GetScreen();
            CurrentScreenRequest = e.HarvestScreenRequest;
        }

        /// <summary> Restore the last harvest screen.</summary>
        private void RestoreLastHarvestScreen()
        {
            // Check for a last screen.
            var last = GetLastActiveScreen();
            // A saved name that matches no button, or whose command cannot run or does not produce
            // a screen, falls through to the default selection below.
            if (!string.IsNullOrEmpty(last))
            {
                foreach (var button in Buttons)
                {
                    if (button.Name.Equals(last))
                    {
                        if (button.Command.CanExecute(null))
                        {
                            button.Command.Execute(null);
                            // Success is judged by whether CurrentScreen was set, because
                            // executing a button command does not always raise a screen request.
                            if (CurrentScreen != null) return;
                        }
                    }
                }
            }

            // Default to the first button.
            var firstButton = (from HarvestButton button in Buttons
                where button.Name.Equals("Quad")
                select button).FirstOrDefault();

            // Returns after running the "Quad" command without checking that a screen appeared; in
            // that case, the fallback loop below is skipped.
            if (firstButton != null && firstButton.Command != null)
            {
                if (firstButton.Command.CanExecute(null))
                {
                    firstButton.Command.Execute(null);
                    return;
                }
            }

            // If there was no quad button, select the first button we find.
            if (CurrentScreen == null)
            {
                _logger.Warn("No quad button found to select by default");
                foreach (var button in Buttons)
                {
                    // Exclusive selection buttons and buttons that do not request a harvest screen
                    // are skipped, so the default is always an ordinary screen. Unlike the earlier
                    // paths, CanExecute is not checked here.
                    if (!button.IsExclusiveSelection && button.IsHarvestScreenRequester)
                    {
                        button.Command.Execute(null);
                        if (CurrentScreen != null) break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the last active screen.
        /// </summary>
        /// <returns></returns>
        private string GetLastActiveScreen()
        {
            // Guided and random navigation remember separate last screens. Any other navigation
            // order throws, and that includes a throw during construction.
            switch (_navigator.NavigationOrder)
            {
                case NavigationOrder.Guided:
                    return _settings.LastNoteTakingScreen;
                case NavigationOrder.RandomNavigation:
                    return _settings.LastHarvestScreen;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Sets the last active screen.
        /// </summary>
        /// <param name="request">The request.</param>
        private void SetLastActiveScreen(HarvestScreenRequest request)
        {
            if (request == null) return;
            switch (_navigator.NavigationOrder)
            {
                case NavigationOrder.Guided:
                    _settings.LastNoteTakingScreen = request.Button.Name;
                    break;
                case NavigationOrder.RandomNavigation:
                    _settings.LastHarvestScreen = request.Button.Name;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Sets up the cycle button.
        /// </summary>
        private void SetupCycleButton()
        {
            if (_pluginHost.NavigationOrder == NavigationOrder.RandomNavigation)
            {
                _settings.CountdownCycleDataChanged += WhenCountdownCycleDataChanges;
                _cycleButton.IsStartVisible = true;
                _cycleButton.StartButtonClicked += WhenStartButtonIsClicked;

                // Turn off countdown mode if it isn't supported.
                CountdownCycleData data = _settings.CountdownCycleData;
                // A saved countdown mode that the active collector cannot support is switched off
                // and saved, so the button never starts in a mode the collector lacks. In this
                // branch, the collector is assumed to be non-null.
                if (!ActivePlotCollector.SupportsCountdown && data.InCountdownMode)
                {
                    data.InCountdownMode = false;
                    _settings.SaveCountdownCycleData(data);
                }
            }

            UpdateCycleButton();
        }

        /// <summary>
        /// Called when start button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void WhenStartButtonIsClicked(object sender, EventArgs e)
        {
            // The button is refreshed only while hidden, so a start that makes it visible moves it
            // out of the None position.
            if (!_cycleButton.IsVisible)
            {
                UpdateCycleButton();
            }

            CheckForPreviouslyCollectedHarvestData();
        }

        /// <summary>
        /// Handles a change to countdown/cycling settings by updated the browser.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void WhenCountdownCycleDataChanges(object sender, EventArgs e)
        {
            UpdateCycleButton();
        }

        /// <summary>
        /// Updates the cycle button based on settings.
        /// </summary>
        private void UpdateCycleButton()
        {
            // Update the screen layout based on the countdown data.
            var data = _settings.CountdownCycleData;
            // Without countdown data, the button is hidden, and an existing floating window is
            // left as it is.
            if (data == null)
            {
                _logger.ErrorFormatted("Failed to find CountdownCycleData for the cycle button");
                CycleButtonLocation = CycleButtonPosition.None;
                return;
            }

            // Make sure the cycle button is hidden when in Guided navigation.
            if (_pluginHost.NavigationOrder == NavigationOrder.Guided)
            {
                CycleButtonLocation = CycleButtonPosition.None;
                return;
            }

            // Handle fixed vs. floating.
            if (data.IsFixedStyle)
            {
                CycleButtonLocation = data.InRightPosition ? CycleButtonPosition.Right : CycleButtonPosition.Left;
                // Unsubscribes before closing, so this deliberate close does not run
                // WhenFloatingButtonCloses and rewrite the saved settings.
                if (FloatingButton != null)
                {
                    FloatingButton.Closed -= WhenFloatingButtonCloses;
                    FloatingButton.Close();
                    FloatingButton = null;
                }
            }
            else
            {
                CycleButtonLocation = CycleButtonPosition.Floating;
                if (FloatingButton == null)
                {
                    // At most one floating window exists per view model, because a new one is
                    // created only when the field is null.
                    FloatingButton = ViewFactory.GetWindowView<Views.FloatingButton>();
                    FloatingButton.Closed += WhenFloatingButtonCloses;
                    FloatingButton.Show();
                }
            }

            // If the cycle button isn't visible, we don't show it anywhere.
            if (_cycleButton == null || !_cycleButton.IsVisible)
            {
                // Checked last, so the floating window can still be created while the position
                // reports None.
                CycleButtonLocation = CycleButtonPosition.None;
            }
        }

        /// <summary>
        /// Wen the floating button closes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void WhenFloatingButtonCloses(object sender, EventArgs e)
        {
            // Use a different floating button and save off its location.
            FloatingButton.Closed -= WhenFloatingButtonCloses;
            // Cleared so the next UpdateCycleButton creates a fresh window instead of reusing the
            // closed one.
            FloatingButton = null;

            CountdownCycleData oldData = _settings.CountdownCycleData;
            // Copies the old settings with the second argument set to true. Saving them probably
            // raises CountdownCycleDataChanged, and the resulting update then runs with
            // FloatingButton already null.
            CountdownCycleData data = new CountdownCycleData(oldData.InCountdownMode, true, oldData.FloatingSize,
                oldData.InRightPosition, oldData.CountdownTime);
            _settings.SaveCountdownCycleData(data);
        }

        /// <summary>
        /// Cleanup this instance.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            CurrentScreen = null;
            // Setting this to null hides the current request and deselects its button before the
            // subscriptions below are removed.
            CurrentScreenRequest = null;
            _navigator.NavigationPathCompleted -= WhenNavigationPathCompletes;
            _navigator.CurrentCollectorPieceChanged -= WhenCollectorPieceChanges;
            _navigator.RowCompleted -= WhenRowCompletes;

            if (_activePlotCollector != null)
            {
                _activePlotCollector.CollectionHaltedChanged -= WhenCollectionHaltedChanges;
            }
            _settings.CountdownCycleDataChanged -= WhenCountdownCycleDataChanges;

            if (_pluginHost.HarvestServices != null)
            {
                foreach (var harvestScreenProvider in _pluginHost.HarvestServices.EnabledServiceInterfaces)
                {
                    // Here, unlike in the constructor, null services are not skipped.
                    harvestScreenProvider.OnExitHarvest();
                }
            }

            HarvestScreenHub.ShowHarvestScreenRequest -= WhenShowHarvestScreenRequestReceived;
            WeakReferenceMessenger.Default.Unregister<NavigatingBackMessage>(this);

            if (FloatingButton != null)
            {
                // Only the handler is removed, and the floating window is not closed here.
                FloatingButton.Closed -= WhenFloatingButtonCloses;
            }

            // Clean up button proxies with serialized commands used to run button commands
            foreach (var button in _buttons)
            {
                button.Cleanup();
            }
            _buttons.Clear();

            // Disposing last means the hub is not notified of the screen change made above,
            // because the manager was still set at that point.
            Dispose();
        }

        /// <summary>
        /// Monitors free hard drive space and warns when it is low.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void WhenRowCompletes(object sender, EventArgs e)
        {
            // Runs after every row, so the warning repeats for each row while the free space stays
            // at or below the recommended amount.
            var recommendedFreeSpaceBytes = LowDiskSpaceSettingsViewModel.GetRecommendedFreeDiskSpaceBytes();

            if (StorageHelper.GetAvailableFreeSpace() <= recommendedFreeSpaceBytes)
            {
                string spaceString = StorageHelper.GetBytesReadable(recommendedFreeSpaceBytes);
                ToastNotification.SendWarning(string.Format(Resource.LimitedHardDriveSpace__0__, spaceString),
                                               Resource.LowDiskSpace);
            }
        }

        /// <summary>
        /// Occurs when the upcoming plot changes.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CurrentCollectorPieceChangedEventArgs"/> instance containing the event data.</param>
        private void WhenCollectorPieceChanges(object sender, CurrentCollectorPieceChangedEventArgs e)
        {
            // Changes that leave the same piece in place are ignored, so the overwrite and disk
            // warnings show once per new piece.
            if (!Equals(e.Previous, e.Current))
            {
                CheckForPreviouslyCollectedHarvestData();

                // Warn the user the free hard drive space might be critical for exiting normally.
                var minimumBytesBytes = LowDiskSpaceSettingsViewModel.GetMinimumFreeDiskSpaceBytes();
                // Uses the minimum threshold, which is stricter than the recommended one checked
                // after each row, and sends an error notification instead of a toast.
                if (StorageHelper.GetAvailableFreeSpace() <= minimumBytesBytes)
                {
                    string spaceString = StorageHelper.GetBytesReadable(minimumBytesBytes);
                    UserNotification.SendError(string.Format(Resource.HardDriveDangerouslyFullExitHarvest__0__, spaceString), Resource.LowDiskSpace);
                }
            }
        }

        /// <summary>
        /// Checks for previously collected harvest data.
        /// </summary>
        private void CheckForPreviouslyCollectedHarvestData()
        {
            PlotKey result;
            // Only random navigation warns about overwriting. Guided navigation never calls the
            // data check.
            if (_navigator.NavigationOrder == NavigationOrder.RandomNavigation && CheckForDataInNextPlots(out result))
            {
                ShowOverwriteDataMessage(result);
            }
        }

        /// <summary>
        /// Displays a warning when the user is about overwrite data.
        /// </summary>
        /// <param name="plot">The plot key containing the data.</param>
        private void ShowOverwriteDataMessage(PlotKey plot)
        {
            string message;
            if (_mapStorageAccess.MapContext.MapType == MapType.Range)
            {
                // Convert to range, display
                var rngData =_mapStorageAccess.CachedStorage.AsMapStorage().GetIdentifierData(new IdentifierDataKey("RangeRow",plot));
                // Expects the stored value to be at least two comma-separated parts and shows only
                // the first two. A value with fewer parts throws IndexOutOfRangeException.
                string[] displayValues = rngData.Value.ToString().Split(',');
                string printPosition = displayValues[0] + CultureInfo.CurrentCulture.TextInfo.ListSeparator + displayValues[1];
                message = string.Format(CultureInfo.CurrentCulture, Resource.HarvestViewModel_DisplayOverwriteMessage_Plot__0__has_data___If_you_cycle__it_will_be_overwritten_,
                                        printPosition);
            }
            else
            {
                PlotPosition plotPosition = new PlotPosition(plot.PlotRange, plot.PlotRow);
                // Storage range and row are converted into display positions, so the message
                // matches what the user sees.
                plotPosition = _mapStorageAccess.PlotDisplayConverter.CalculateDisplayPosition(plotPosition);
                message = string.Format(CultureInfo.CurrentCulture, Resource.HarvestViewModel_DisplayOverwriteMessage_Plot__0__1__2__has_data__If_you_cycle__it_will_be_overwritten_,
                                        plotPosition.Range, CultureInfo.CurrentCulture.TextInfo.ListSeparator, plotPosition.Row);
            }

            UserNotification.SendWarning(message,
                                          Resource.HarvestViewModel_DisplayOverwriteMessage_Warning___Plot_contains_Data,
                                          UserNotificationAction.NoOp(Resource.MessageButton_Ok),
                                          RelocateCommand.ToNotificationAction(Resource.HarvestViewModel_DisplayOverwriteMessage_Change_Location));
        }

        /// <summary>
        /// Attempts to show the relocate lightbox.
        /// </summary>
        private void ShowRelocateLightbox()
        {
            foreach (var button in Buttons)
            {
                if (button.Name.Equals("Relocate"))
                {
                    // Runs the first button named "Relocate" without checking CanExecute. If there
                    // is no such button, nothing happens.
                    button.Command.Execute(null);
                    break;
                }
            }
        }

        /// <summary>
        /// RandomHarvestContinue
        /// </summary>
        private void RandomHarvestContinue()
        {
            // Called from the path completed notification, which is offered only when random
            // navigation is enabled, so _cycleButton is assumed to be set here.
            if (_cycleButton.IsStartVisible)
            {
                _cycleButton.ClickButtonCommand.Execute(null);
            }
        }

        /// <summary>
        /// Returns true if any of the collectors at the current navigator's position have data collected.
        /// </summary>
        public bool CheckForDataInNextPlots(out PlotKey plotWithDataKey)
        {
            plotWithDataKey = null;

            if (_navigator.CurrentCollectorPiece == null)
            {
                return false;
            }

            if (_navigator.CurrentCollectorPiece.Collectors == null)
            {
                return false;
            }

            foreach (var collector in _navigator.CurrentCollectorPiece.Collectors)
            {
                // Returns at the first collector that has data. Later collectors that also have
                // data are not reported.
                var plotKey = new PlotKey(collector);

                // Any data at all is a candidate for repositioning.
                if (_mapStorageAccess.CachedStorage.AsMapStorage().HasAnyGrainGageData(plotKey) || _mapStorageAccess.CachedStorage.AsMapStorage().HasAnyGrainGageData(plotKey, DateTime.Now.Date))
                {
                    plotWithDataKey = plotKey;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Called when a navigation path is completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void WhenNavigationPathCompletes(object sender, EventArgs e)
        {
            if (_mapStorageAccess.IsRandomNavigationEnabled())
            {
                UserNotification.SendSuccess(Resource.HarvestViewModel_NavigatorNavigationPathCompleted_The_navigator_has_reached_the_end_of_the_navigation_pattern_,
                                             Resource.HarvestViewModel_NavigatorNavigationPathCompleted_Navigation_Pattern_Completed,
                                              RandomHarvestContinueCommand.ToNotificationAction(Resource.MessageButton_Continue),
                                              UserNotificationAction.NoOp(Resource.HarvestViewModel_WhenNavigationPathCompletes_End_Harvest));
            }
            else
            {
                UserNotification.SendSuccess(Resource.HarvestViewModel_NavigatorNavigationPathCompleted_The_navigator_has_reached_the_end_of_the_navigation_pattern_,
                                             Resource.HarvestViewModel_NavigatorNavigationPathCompleted_Navigation_Pattern_Completed);
            }
        }

        /// <summary>Handles cycle halted events.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void WhenCollectionHaltedChanges(object sender, EventArgs e)
        {
            // Events can arrive after the active collector has been removed from the host. In that
            // case, the message is left in its current state.
            if (_pluginHost == null || ActivePlotCollector == null)
            {
                return;
            }

            if (!ActivePlotCollector.IsCollectionHalted)
            {
                HideCollectionHaltedMessage();
            }
            else
            {
                ShowCollectionHaltedMessage();
            }
        }

        /// <summary>
        /// Shows the cycle halted message.
        /// </summary>
        private void ShowCollectionHaltedMessage()
        {
            // Display cycle halted info window.
            _haltedNotification = new UserNotification(
                ActivePlotCollector.CollectionHaltedMessage,
                Resource.CollectionHaltedCaption,
                NotificationSeverity.Warning,
                NotificationPriority.High)
            {
                Processing = true
            };
            _haltedNotification.Send();

            // Lock the cycle button.
            if (_cycleButton != null) _cycleButton.PlaceCycleLock(CollectionHaltedToken);
        }

        /// <summary>
        /// Hide the cycle halted message.
        /// </summary>
        private void HideCollectionHaltedMessage()
        {
            if (_haltedNotification != null) _haltedNotification.Dismiss();

            // Unlock the cycle button.
            _cycleButton.ReleaseCycleLock(CollectionHaltedToken);
        }
    }
}
