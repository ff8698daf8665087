/*
 * Edits the low-disk-space thresholds in the setup screens. The user enters whole megabytes as
 * text, and the values are stored as bytes in the application settings. Missing or non-positive
 * stored values are replaced with defaults of 100 MB minimum and 2048 MB recommended, both here
 * and in the static getters other code uses. Each edit recomputes a dirty flag against the stored
 * values and reports changes in that flag to the parent list set by OnCreate. Save writes only
 * when the form is dirty and valid, and Undo reloads the stored values.
 */
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.ViewModels.Helpers;
using JS.Common.Logging;
using System.Configuration;

namespace ELBELIA.Alta.ViewModels.Setup
{
    public class LowDiskSpaceSettingsViewModel : ViewModelBase, IPersistableViewModel, DorneBex.Mvvm.ViewModel.IViewModel
    {
        /// <summary>
        /// 100 × 1024 × 1024 = 104,857,600 bytes, the default minimum.
        /// </summary>
        private const long MinimumHarvestStorageBytes = 100 * 1024 * 1024;
        /// <summary>
        /// The L suffix makes the arithmetic long: 2048 × 1024 × 1024 = 2,147,483,648 bytes, which
        /// is one past int.MaxValue.
        /// </summary>
        private const long RecommendedHarvestStorageBytes = 2048L * 1024 * 1024;
        private readonly ILogger _logger;
        private bool _isDirty;
        private string _recommendedFreeDiskSpaceMB;
        private string _minimumFreeDiskSpaceMB;

        /// <summary>
        /// Initializes a new instance of the <see cref="LowDiskSpaceSettingsViewModel"/> class.
        /// </summary>
        /// <param name="logger">a logger</param>
        /// <param name="settingsProvider">to provide setting values.</param>
        public LowDiskSpaceSettingsViewModel(ILogger logger, IApplicationSettingsProvider settingsProvider)
        {
            _logger = logger;
            // Defaults are written before the text is loaded, so the loaded text is never zero.
            // Parent is still null here, so the dirty changes made while loading reach no parent.
            UpdateUnsetSettings();
            UpdateUIFromSettings();
            IsDeveloperModeEnabled = ReservedApplicationSettings.GetDeveloperModeEnabled(settingsProvider);
        }

        public bool IsDeveloperModeEnabled { get; }

        public bool IsDirty
        {
            get { return _isDirty; }

            set
            {
                // Only real transitions are reported, so the parent never gets the same child
                // added or removed twice in a row.
                if (_isDirty == value) return;

                _isDirty = value;

                if (Parent != null)
                {
                    // tell our parent about our state
                    if (_isDirty)
                    {
                        Parent.AddDirtyChild(this);
                    }
                    else
                    {
                        Parent.RemoveDirtyChild(this);
                    }
                }
            }
        }

        public bool IsInvalid => !IsMinimumFreeDiskSpaceValid || !IsRecommendedFreeDiskSpaceValid;

        public bool IsMinimumFreeDiskSpaceValid
        {
            get
            {
                long value;
                // Only a positive whole number passes. For example, "0", "-5", "1.5" and "" are
                // all invalid.
                return long.TryParse(MinimumFreeDiskSpaceMB, out value) && (value > 0);
            }
        }

        public bool IsRecommendedFreeDiskSpaceValid
        {
            get
            {
                long value;
                return long.TryParse(RecommendedFreeDiskSpaceMB, out value) && (value > 0);
            }
        }

        public IPersistableSetupList Parent { get; private set; }
        /// <summary>
        /// Implements the interface's Parent member with the same parent, or null if it is not an
        /// ISettingPanelItem.
        /// </summary>
        ISettingPanelItem IParentedSettingPanelItem.Parent => Parent as ISettingPanelItem;

        /// <summary>
        /// Gets or sets the free disk space recommendations from the text box (field is assumed to be a number)
        /// </summary>
        public string RecommendedFreeDiskSpaceMB
        {
            get
            {
                return _recommendedFreeDiskSpaceMB;
            }

            set
            {
                Set(() => RecommendedFreeDiskSpaceMB, ref _recommendedFreeDiskSpaceMB, value);
                // Dirty is recomputed from both fields on every edit, so typing a value back to
                // the stored one clears it.
                IsDirty = HasChanges();
                RaisePropertyChanged(() => IsRecommendedFreeDiskSpaceValid);
                RaisePropertyChanged(() => IsInvalid);
            }
        }

        /// <summary>
        /// Gets or sets the free disk space minimums from the text box (field is assumed to be a number)
        /// </summary>
        public string MinimumFreeDiskSpaceMB
        {
            get
            {
                return _minimumFreeDiskSpaceMB;
            }

            set
            {
                Set(() => MinimumFreeDiskSpaceMB, ref _minimumFreeDiskSpaceMB, value);
                IsDirty = HasChanges();
                RaisePropertyChanged(() => IsMinimumFreeDiskSpaceValid);
                RaisePropertyChanged(() => IsInvalid);
            }
        }

        private static void UpdateUnsetSettings()
        {
            bool settingsChanged = false;
            // Any value of zero or below counts as unset and gets its default. The settings are
            // saved only if something was replaced.
            if (Properties.Settings.Default.MinimumFreeDiskSpaceBytes <= 0)
            {
                settingsChanged = true;
                Properties.Settings.Default.MinimumFreeDiskSpaceBytes = MinimumHarvestStorageBytes;
            }

            if (Properties.Settings.Default.RecommendedFreeDiskSpaceBytes <= 0)
            {
                settingsChanged = true;
                Properties.Settings.Default.RecommendedFreeDiskSpaceBytes = RecommendedHarvestStorageBytes;
            }

            if (settingsChanged)
            {
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Every getter fills in defaults first, so callers never read an unset value from the
        /// default settings.
        /// </summary>
        public static long GetMinimumFreeDiskSpaceBytes()
        {
            UpdateUnsetSettings();
            return Properties.Settings.Default.MinimumFreeDiskSpaceBytes;
        }

        /// <summary>
        /// Defaults are written to the application's default settings, and the result is then read
        /// from the settings passed in.
        /// </summary>
        public static long GetMinimumFreeDiskSpaceBytes(ISettings settings)
        {
            UpdateUnsetSettings();
            return settings.MinimumFreeDiskSpaceBytes;
        }

        public static long GetRecommendedFreeDiskSpaceBytes(ISettings settings)
        {
            UpdateUnsetSettings();
            return settings.RecommendedFreeDiskSpaceBytes;
        }

        public static long GetRecommendedFreeDiskSpaceBytes()
        {
            UpdateUnsetSettings();
            return Properties.Settings.Default.RecommendedFreeDiskSpaceBytes;
        }

        private void UpdateUIFromSettings()
        {
            // Integer division drops any part of a megabyte. For example, 104,857,600 / 1024 /
            // 1024 = 100 becomes "100".
            RecommendedFreeDiskSpaceMB = (Properties.Settings.Default.RecommendedFreeDiskSpaceBytes / 1024 / 1024).ToString();
            MinimumFreeDiskSpaceMB = (Properties.Settings.Default.MinimumFreeDiskSpaceBytes / 1024 / 1024).ToString();
        }

        private bool HasChanges()
        {
            long minimumFreeDiskSpaceMBAsLong;
            // Text that cannot be parsed counts as a change. For example, "100" × 1,048,576 =
            // 104,857,600 matches the default minimum.
            bool sameMinimum = long.TryParse(MinimumFreeDiskSpaceMB, out minimumFreeDiskSpaceMBAsLong)
                                 && ((minimumFreeDiskSpaceMBAsLong * 1024 * 1024) == Properties.Settings.Default.MinimumFreeDiskSpaceBytes);
            long recommendedFreeDiskSpaceMBAsLong;
            bool sameRecommended = long.TryParse(RecommendedFreeDiskSpaceMB, out recommendedFreeDiskSpaceMBAsLong)
                                 && ((recommendedFreeDiskSpaceMBAsLong * 1024 * 1024) == Properties.Settings.Default.RecommendedFreeDiskSpaceBytes);
            return !sameMinimum || !sameRecommended;
        }

        /// <summary>
        /// Save the free disk settings
        /// </summary>
        public Task Save()
        {
            // Nothing is written unless the form is both changed and valid, so the parses below
            // always succeed.
            if (IsDirty && !IsInvalid)
            {
                long recommendedAmountBytes = long.Parse(RecommendedFreeDiskSpaceMB) * 1024 * 1024;
                long minimumAmountBytes = long.Parse(MinimumFreeDiskSpaceMB) * 1024 * 1024;
                // The old value is logged in readable form and the new one in raw bytes.
                _logger.Info(string.Format("Changing recommended free disk space from {0} to {1}", StorageHelper.GetBytesReadable(Properties.Settings.Default.RecommendedFreeDiskSpaceBytes), recommendedAmountBytes));
                _logger.Info(string.Format("Changing minimum free disk space from {0} to {1}", StorageHelper.GetBytesReadable(Properties.Settings.Default.MinimumFreeDiskSpaceBytes), minimumAmountBytes));
                Properties.Settings.Default.RecommendedFreeDiskSpaceBytes = recommendedAmountBytes;
                Properties.Settings.Default.MinimumFreeDiskSpaceBytes = minimumAmountBytes;
                Properties.Settings.Default.Save();
                // After writing, both fields match the stored values, so this clears the flag and
                // removes this child from the parent.
                IsDirty = HasChanges();
            }
            // All the work runs synchronously, and an already-completed task is returned.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Undo changes and return to defaults
        /// </summary>
        public void Undo()
        {
            // Discards edits by reloading the stored values. The dirty flag returns to false
            // through the setters.
            UpdateUIFromSettings();
        }

        public void OnCreate(IPersistableSetupList parent)
        {
            // Until this is called, dirty changes are tracked but not reported to any parent.
            Parent = parent;
        }

        /// <summary>
        /// Raised once the program's view model locator has let this view model go.
        /// </summary>
        public event System.EventHandler Disposed;

        public void Dispose()
        {
            // Cleanup runs before Disposed is raised, so handlers see the view model already
            // cleaned up.
            Cleanup();
            Disposed?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
