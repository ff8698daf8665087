#nullable enable

using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using ELBELIA.Alta.Messaging;
using JetBrains.Annotations;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Setup;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Properties;


namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// View model for the Setup screen.
    /// </summary>
    [UsedImplicitly]
    [Injectable(InjectAs.Transient)]
    [SuppressMessage("ReSharper", "RedundantOverriddenMember",
        Justification = "Used by Schema.xml to add / remove methods.")]
    public partial class SetupViewModel : ScreenViewModel<SetupMessage>, IPersistableSetupList
    {
        #region Fields and Private properties
        /// <summary>
        /// A constructor checked reference to the platform to load olugins from
        /// </summary>
        private readonly IPluginAccessor _pluginAccessor;

        /// <summary>
        /// A reference to the view model allocator to retrieve view model instances
        /// </summary>
        private readonly IViewModelLocator _viewModelLocator;

        /// <summary>
        /// The view navigation to use to navigate to a new screen.
        /// </summary>
        private readonly IViewNavigation _viewNavigation;

        [ObservableProperty] private bool _isAboutScreenVisible;
        private PluginSetupViewModel? _pluginSetupViewModel;
        private PreferencesSetupViewModel? _preferencesViewModel;
        private ISettingPanelItem? _selectedSettingItem;
        private SetupScreens? _selectedSetupScreen;
        [ObservableProperty]
        private ISetupViewModel _selectedViewModel;
        private TraitManagerViewModel? _traitsViewModel;


        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Initialises a new instance of the SetupViewModel class.
        /// </summary>
        /// <param name="viewModelLocator">
        /// The provided view model locator, for support requests
        /// </param>
        /// <param name="viewNavigation">
        /// The provided view navigation, for performing navigation requests.
        /// </param>
        /// <param name="pluginAccessor">
        /// The provided plugin accessor, for locating plugins.
        /// </param>
        /// <param name="logger">
        /// An optional structured logger, for tracing and diagnostics.
        /// </param>
        public SetupViewModel(IViewModelLocator viewModelLocator, IViewNavigation viewNavigation,
            IPluginAccessor pluginAccessor, ILogger<SetupViewModel> logger)
            : base(logger)
        {
            // All three dependencies are required. A null throws here instead of failing later
            // during lazy panel creation or navigation.
            _viewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
            _viewNavigation = viewNavigation ?? throw new ArgumentNullException(nameof(viewNavigation));
            _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));



            // Create the settings watcher
            SettingsWatcher = new SettingWatcher(this, OnDirtyChanged, OnInvalidChanged);
            // The About view model is made eagerly, unlike the setup panels, because it is exposed
            // as a non-null property.
            AboutViewModel = viewModelLocator.GetViewModel<AboutScreenViewModel>(MelbevoViewContext.Setup);
            TitleBarMessage.SetTitleBar(Resource.SetupScreenView_SetupWindowTitleBarTitle);
        }
        #endregion

        #region Public properties


        public AboutScreenViewModel AboutViewModel { get; }

        /// <summary>
        /// Gets or sets the selected setup screen.
        /// </summary>
        public SetupScreens SelectedSetupScreen
        {
            [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Global")]
            get => _selectedSetupScreen ?? SetupScreens.None;
            set
            {
                // Re-assigning the current screen is normally ignored, but None is let through so
                // the switch below can still run for it. Because the backing field is nullable,
                // the first assignment of None differs from the unset field, so SetProperty fires
                // and the switch throws for None.
                if ((_selectedSetupScreen == value) &&
                    (_selectedSetupScreen != SetupScreens.None))
                    return;

                // The screen change runs only when SetProperty reports a change, so each actual
                // switch builds or reuses one child view model and selects it once.
                if (SetProperty(ref _selectedSetupScreen, value))
                    OnSelectedSetupScreenChanged(value);
            }
        }

        /// <summary>
        /// Provides access to the settings watcher for managing the current dirty
        /// state of this panel.
        /// </summary>
        public SettingWatcher SettingsWatcher { get; }
        /// <summary>
        /// The plugin setup view model.
        /// </summary>
        protected ISetupViewModel PluginSetupViewModel =>
            _pluginSetupViewModel ??=
            _viewModelLocator.GetViewModel<PluginSetupViewModel>(MelbevoViewContext.Setup);

        /// <summary>
        /// The prferences setup view model.
        /// </summary>
        protected ISetupViewModel PreferencesSetupViewModel =>
            _preferencesViewModel ??=
            _viewModelLocator.GetViewModel<PreferencesSetupViewModel>(MelbevoViewContext.Setup);

        /// <summary>
        /// The trait manager setup view model.
        /// </summary>
        protected ISetupViewModel TraitsSetupViewModel =>
            _traitsViewModel ??=
            _viewModelLocator.GetViewModel<TraitManagerViewModel>(MelbevoViewContext.Setup);


        public ISettingPanelItem? SelectedSettingItem
        {
            get => _selectedSettingItem;
            // The selected item can only be changed from inside this class.
            private set => SetProperty(ref _selectedSettingItem, value);
        }
        /// <summary>
        /// Gets the parent setting panel item, if known.
        /// </summary>
        public IPersistableSetupList? Parent => null;

        /// <summary>
        /// Gets the parent setting panel item, if known.
        /// </summary>
        ISettingPanelItem? IParentedSettingPanelItem.Parent => Parent as ISettingPanelItem;
        #endregion

        #region Public Method
        /// <summary>
        /// Determines if the settings for this panel, and its setting children
        /// (if any) are considered dirty (modified).
        /// </summary>
        public bool IsDirty => SettingsWatcher.IsDirty;

        /// <summary>
        /// Determines if the settings for this panel, and its setting child
        /// (if any) are considered invalid, preventing them
        /// from being saved.
        /// </summary>
        public bool IsInvalid => SettingsWatcher.IsInvalid;

        /// <summary>
        /// Called when the setup wants to be saved.
        /// </summary>
        /// <returns>
        /// A task the represents the action.
        /// </returns>
        public Task Save() => SettingsWatcher.Save();

        /// <summary>
        /// Called when the setup wants to be reset from the original configuration
        /// (perhaps because the user wants to discard their changes and panic,
        /// or just reset).
        /// </summary>
        public void Undo() => SettingsWatcher.Undo();

        /// <summary>
        /// Adds a child that is dirty.
        /// </summary>
        /// <param name="child">
        /// The dirty child.
        /// </param>
        public void AddDirtyChild(IPersistableSetupItem child) => SettingsWatcher.AddDirtyChild(child);

        /// <summary>
        /// Adds a child that is invalid.
        /// </summary>
        /// <param name="child">
        /// The invalid child.
        /// </param>
        public void AddInvalidChild(IPersistableSetupItem child) => SettingsWatcher.AddInvalidChild(child);

        /// <summary>
        /// Removes a child that is dirty.
        /// </summary>
        /// <param name="child">
        /// The dirty child.
        /// </param>
        public void RemoveDirtyChild(IPersistableSetupItem child) => SettingsWatcher.RemoveDirtyChild(child);

        /// <summary>
        /// Removes a child that is invalid.
        /// </summary>
        /// <param name="child">
        /// The invalid child.
        /// </param>
        public void RemoveInvalidChild(IPersistableSetupItem child) => SettingsWatcher.RemoveInvalidChild(child);

        /// <summary>
        /// Called to determine if the view model can navigate back when back is selected.
        /// </summary>
        /// <returns>
        /// True if back can be invoked, and false if back cannot be invoked.
        /// </returns>
        public override bool CanNavigateBack() => true;

        /// <summary>
        /// Called when the content has appeared (been displayed) on screen.
        /// </summary>
        /// <param name="message">
        /// An optional message that may contain data the screen needs.
        /// </param>
        /// <returns>
        /// A task that represents the action.
        /// </returns>
        public override async Task OnAppeared(SetupMessage? message)
        {
            await base.OnAppeared(message);

            // The default screen is chosen only on the first appearance. Later appearances keep
            // whatever panel the user last chose.
            if (SelectedViewModel == null)
            {
                var settingsProviders = _pluginAccessor?.Plugins.SettingsProviderServices;
                // Preferences is the fallback when there is no settings provider collection or it
                // reports zero interfaces. A null interface list does not equal zero, so that case
                // opens Plugins.
                SelectedSetupScreen = settingsProviders == null || settingsProviders.AllServiceInterfaces?.Count == 0
                    ? SetupScreens.Preferences
                    : SetupScreens.Plugins;
            }
        }

        /// <summary>
        /// Called when the view model is requested to navigate back to the previous view model.
        /// </summary>
        /// <param name="args">
        /// An instance containing the event data.
        /// </param>
        /// <returns>
        /// A task that represents the navigate back action.
        /// </returns>
        public override async Task OnNavigateBack(BackNavigationArgs args)
        {
            // The prompt appears only for dirty settings. Unchanged settings fall straight through
            // to the child and base navigation.
            if (IsDirty)
            {
                var cancel = false;
                // Invalid settings cannot be saved, so this dialog offers only discard or cancel,
                // with no save option.
                if (IsInvalid)
                {
                    var notification = await BlockingUserNotification.ShowError(
                        Resource.SetupScreen_UnsavedAndInvalidSettingsWarning,
                        Resource.SetupScreen_UnsavedSettingsWarning_You_have_unsaved_changes,
                        NotificationAction.ForAction(Undo,
                            Resource.SetupScreen_Ignore_Changes_Button_Text, true),
                        NotificationAction.ForAction(() => cancel = true,
                            Resource.Cancel, true));

                    // The first await only shows the dialog. This second await waits for the
                    // user's choice, so cancel has its final value before it is checked below.
                    await notification;
                }
                else
                {
                    // Yes saves, No undoes, and Cancel keeps the user on this screen. Save and
                    // Undo both lead on to the navigation below.
                    var notification = await BlockingUserNotification.ShowWarning(
                        Resource.SetupScreen_UnsavedSettingsPromptYesNoToSave,
                        Resource.SetupScreen_UnsavedSettingsWarning_You_have_unsaved_changes,
                        NotificationAction.ForAction(Save,
                            Resource.Yes_Button_Text, true),
                        NotificationAction.ForAction(Undo,
                            Resource.No_Button_Text, true),
                        NotificationAction.ForAction(() => cancel = true,
                            Resource.Cancel, true));

                    await notification;
                }

                // Handled with DidNavigate false tells the caller the back request was consumed
                // and the screen stays, with the edits kept.
                if (cancel)
                {
                    args.Handled = true;
                    args.DidNavigate = false;
                    return;
                }
            }


            //
            // Check the selected screen to see if it is handling navigation first.
            //
            if (SelectedViewModel != null)
            {
                // The active panel gets the first chance at back navigation, for example to leave
                // a nested view. If it marks the request handled, the base navigation is skipped.
                await SelectedViewModel.OnNavigateBack(args);
                if (args.Handled)
                    return;
            }

            //
            // Otherwise, take the base action.
            //
            await base.OnNavigateBack(args);
        }

        [RelayCommand]
        private void AboutSelected()
        {
            SelectedSetupScreen = SetupScreens.About;
        }

        /// <summary>
        /// Raising the change lets bindings on IsDirty refresh whenever the watcher's dirty set
        /// changes.
        /// </summary>
        private void OnDirtyChanged(SettingWatcher obj)
        {
            OnPropertyChanged(nameof(IsDirty));
        }

        /// <summary>
        /// Raising the change lets bindings on IsInvalid refresh whenever the watcher's invalid set
        /// changes.
        /// </summary>
        private void OnInvalidChanged(SettingWatcher obj)
        {
            OnPropertyChanged(nameof(IsInvalid));
        }

        private void OnSelectedSetupScreenChanged(SetupScreens value)
        {
            // The child view models are created lazily on first selection and then cached, so
            // switching away and back keeps the same instance and its unsaved edits. About has no
            // setup view model, so the selected view model becomes null. Any value without a
            // branch, None included, throws.
            SelectedViewModel = value switch
            {
                SetupScreens.Plugins => PluginSetupViewModel,
                SetupScreens.Preferences => PreferencesSetupViewModel,
                SetupScreens.Traits => TraitsSetupViewModel,
                SetupScreens.About => null,
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
            // This is set after SelectedViewModel so the About panel becomes visible only once the
            // previous setup panel has been cleared.
            IsAboutScreenVisible =
                value == SetupScreens.About;
        }

        /// <summary>
        /// Informs the newly selected setup view model that it has been selected.
        /// </summary>
        /// <param name="value">
        /// The newly selected setup view model.
        /// </param>
        partial void OnSelectedViewModelChanged(ISetupViewModel? value)
        {
            // Null is skipped, which happens when About is selected, so no panel is told it was
            // selected.
            value?.OnSelected(this);
        }
        #endregion

        #region RelayCommands
        [RelayCommand]
        private void PluginsSelected()
        {
            SelectedSetupScreen = SetupScreens.Plugins;
        }

        [RelayCommand]
        private void PreferencesSelected()
        {
            SelectedSetupScreen = SetupScreens.Preferences;
        }

        [RelayCommand]
        private void TraitsSelected()
        {
            SelectedSetupScreen = SetupScreens.Traits;
        }
        #endregion
    }
}
