/*
 * Builds the Preferences setup screen: a fixed list of seven setting panels, each pairing a view
 * type with its view model, plus Undo and Save toolbar buttons bound to the base class commands.
 * The base class calls GetRootSettings to get the panels. The Buttons getter creates the buttons
 * on first read and keeps them until Dispose releases them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.Extensions.Logging;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Wpf;
using DorneBex.Wpf.ViewModels;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using DorneBex.Mvvm.ViewModel;
using IViewModelLocator = DorneBex.Mvvm.IViewModelLocator;
using IViewFactory = DorneBex.Mvvm.IViewFactory;
using IconButtonViewModel = DorneBex.Wpf.ViewModels.IconButtonViewModel;
using ButtonIcons = DorneBex.Wpf.ButtonIcons;

namespace ELBELIA.Alta.ViewModels.Setup
{
    [Injectable(InjectAs.Transient)]
    public class PreferencesSetupViewModel : SetupViewModelBase<ISettingPanelItem>
    {
        readonly ILoggerFactory _loggerFactory;
        readonly IViewFactory _viewFactory;
        readonly IViewModelLocator _viewModelLocator;
        IEnumerable<IconButtonViewModel>? _buttons;
        IReadOnlyList<ISettingPanelItem> _settings = Array.Empty<ISettingPanelItem>();

        public PreferencesSetupViewModel(IViewFactory viewFactory,
            IViewModelLocator viewModelLocator,
            IAsyncDispatcher dispatcher,
            ILoggerFactory loggerFactory)
            : base(dispatcher, loggerFactory)
        {
            // The logger factory is kept here because the panel wrappers and toolbar buttons each
            // need their own reference to it.
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _viewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public override IEnumerable<IconButtonViewModel> Buttons
        {
            get
            {
                // Built on first read and cached, so every later read returns the same two
                // instances in Undo-then-Save order until Dispose clears the field.
                return _buttons ??= new[]
                {
                    new IconButtonViewModel(UndoCommand, _loggerFactory)
                    {
                        // Each button wraps a command from the base class, so its enabled state
                        // follows that command rather than anything held here.
                        Icon = ButtonIcons.UndoChanges
                    },
                    new IconButtonViewModel(SaveCommand, _loggerFactory)
                    {
                        Icon = ButtonIcons.Save
                    }
                };
            }
        }

        /// <summary>
        /// The Preferences screen shows only a title, so the subtitle is always empty.
        /// </summary>
        public override string SubTitle => string.Empty;

        public override string Title => Resource.Preferences;

        /// <summary>
        /// Returns a new array on each call, with the seven panels in a fixed order that sets their
        /// display order. Each wrapper gets this view model as its owner, along with the factory
        /// and locator, so it can create its own view and view model.
        /// </summary>
        protected override IEnumerable<ISettingPanelItem> GetRootSettings()
        {
            return new ISettingPanelItem[]
            {
                new PreferenceSetupItemWrapper<UnitSetupView, UnitSetupViewModel>(Resource.PreferencesViewModel_PreferencesViewModel_Units_of_Measure, this, _viewFactory, _viewModelLocator, _loggerFactory),
                new PreferenceSetupItemWrapper<LanguageSetupView, LanguageSetupViewModel>(Resource.PreferencesViewModel_PreferencesViewModel_Language, this, _viewFactory, _viewModelLocator, _loggerFactory),
                new PreferenceSetupItemWrapper<BackupLogSetupView, BackupLogSetupViewModel>(Resource.PreferencesViewModel_PreferencesViewModel_Backup_Log, this, _viewFactory, _viewModelLocator, _loggerFactory),
                new PreferenceSetupItemWrapper<ApplicationCacheSettingsView, ApplicationCachedSettingsViewModel>(Resource.PreferencesSetupViewModel_OnSelected_Application_Cache, this, _viewFactory, _viewModelLocator, _loggerFactory),
                new PreferenceSetupItemWrapper<LowDiskSpaceSettingsView, LowDiskSpaceSettingsViewModel>(Resource.LowDiskSpaceWarnings, this, _viewFactory, _viewModelLocator, _loggerFactory),
                new PreferenceSetupItemWrapper<SyncSettingsView, SyncSettingsViewModel>(Resource.PreferencesSetupViewModel_OnSelected_Clound_Sync, this, _viewFactory, _viewModelLocator, _loggerFactory),
                new PreferenceSetupItemWrapper<HarvestCycleSetupView, HarvestCycleSetupViewModel>(Resource.PreferencesSetupViewModel_Harvest_Cycle_Button, this, _viewFactory, _viewModelLocator, _loggerFactory)
            };
        }

        protected override void Dispose(bool disposing)
        {
            // Base cleanup runs first, even when disposing is false.
            base.Dispose(disposing);
            // On the finalizer path (disposing false) the managed buttons are left alone; they are
            // disposed only on an explicit Dispose.
            if (!disposing)
                return;
            _buttons?.ForEach(b => b.Dispose());
            // Clearing the field means a later read of Buttons would build a fresh pair rather
            // than return disposed ones.
            _buttons = null;
        }
    }
}
