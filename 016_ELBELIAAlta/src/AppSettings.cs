/*
 * Exposes the application's persisted user settings as typed properties over the generated
 * Settings.Default store, and hands back the configuration-bound backend and licensing options
 * unchanged. Simple values pass straight through. Composite values such as yield, spatial-screen
 * and countdown settings are rebuilt from several stored fields on each read and split back into
 * them on write. Some setters call Save at once, while others only change the in-memory value
 * until a later Save. Every Save raises the store's SettingsSaving event, where the countdown
 * fields are compared with a snapshot so CountdownCycleDataChanged fires only when they differ.
 */
using ELBELIA.Alta.Licensing;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Properties;
using DorneBex.Core;
using DorneBex.Licensing.Model.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;

namespace ELBELIA.Alta
{
    [Injectable<ISettings>(InjectAs.ForwardSingleton)]
    [Injectable(InjectAs.Singleton)]
    public class AppSettings : ISettings, INotifyPropertyChanged
    {
        private readonly IOptions<BackendSettings> _backendSettings;
        private readonly IOptions<LicensingSettings> _licensingSettings;
        private readonly ILogger _logger;
        /// <summary>
        /// Countdown fields as of the last detected change; WhenSettingsAreSaving compares against
        /// this to decide whether to raise CountdownCycleDataChanged.
        /// </summary>
        private CountdownCycleData _lastCountdownCycleData;

        public AppSettings(IOptions<BackendSettings> backendSettings, IOptions<LicensingSettings> licensingSettings,
            ILogger<AppSettings> logger)
        {
            _backendSettings = backendSettings ?? throw new ArgumentNullException(nameof(backendSettings));
            _licensingSettings = licensingSettings ?? throw new ArgumentNullException(nameof(licensingSettings));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // The snapshot is taken here, so the first save compares against the values loaded at
            // startup; a save of the store from any caller runs the handler.
            Settings.Default.SettingsSaving += WhenSettingsAreSaving;
            _lastCountdownCycleData = BuildCountdownCycleData();
        }

        /// <summary>
        /// Raised only from the SettingsSaving handler, so changes to the countdown fields are
        /// reported when the store is saved, not when they are assigned.
        /// </summary>
        public event EventHandler? CountdownCycleDataChanged;

        /// <summary>
        /// Each read builds a fresh object from the stored fields; writing goes through
        /// SaveCountdownCycleData, which saves and so may raise CountdownCycleDataChanged.
        /// </summary>
        public CountdownCycleData CountdownCycleData
        {
            get => BuildCountdownCycleData();
            set => SaveCountdownCycleData(value);
        }

        public string LastNoteTakingScreen
        {
            get => Settings.Default.LastNoteTakingScreen;
            set {
                Settings.Default.LastNoteTakingScreen = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// This setter and the quad-setup setters below only change the in-memory value, which is
        /// written out when something later saves the store.
        /// </summary>
        public string TenKeyColorTheme
        {
            get => Settings.Default.TenKeyColorTheme;
            set => Settings.Default.TenKeyColorTheme = value;
        }

        public string HarvestQuadSetup
        {
            get => Settings.Default.QuadSetup;
            set => Settings.Default.QuadSetup = value;
        }

        public string NoteTakingQuadSetup
        {
            get => Settings.Default.QuadSetupNoteTaking;
            set => Settings.Default.QuadSetupNoteTaking = value;
        }

        public string LastHarvestScreen 
        {
            get => Settings.Default.HarvestView;
            set {
                Settings.Default.HarvestView = value;
                Settings.Default.Save();
            }
        }

        public CloudSyncBehavior CloudSyncBehavior
        {
            get {
                // "ActiveProject" in any letter case maps to ActiveMap; anything else is parsed
                // case-insensitively as an enum name, and a null, empty or unrecognised value
                // falls back to AllMaps, e.g. "activeproject" gives ActiveMap and "" gives
                // AllMaps.
                var value = Settings.Default.CloudSyncBehavior;
                if (string.Equals(value, "ActiveProject", StringComparison.OrdinalIgnoreCase)) {
                    return CloudSyncBehavior.ActiveMap;
                }

                return Enum.TryParse(Settings.Default.CloudSyncBehavior, true, out CloudSyncBehavior result)
                    ? result
                    : CloudSyncBehavior.AllMaps;
            }

            set {
                Settings.Default.CloudSyncBehavior = value.ToString();
                Settings.Default.Save();
            }
        }

        public string LastDevice
        {
            get => Settings.Default.LastDevice;
            set {
                Settings.Default.LastDevice = value;
                // The stored value is read back after assignment, and when it is null the
                // remembered plugin list is cleared as well; neither change is saved here.
                if (Settings.Default.LastDevice == null) {
                    Settings.Default.LastConnectedPlugins = null;
                }
            }
        }

        public IEnumerable<string> LastConnectedPlugins
        {
            get {
                // The list is kept as a JSON array string, e.g. ["A","B"] yields A and B; a null
                // or empty string, a JSON null, or text that fails to parse gives an empty
                // sequence, the last after logging the exception.
                if (string.IsNullOrEmpty(Settings.Default.LastConnectedPlugins)) {
                    return Array.Empty<string>();
                }

                try {
                    return JsonConvert.DeserializeObject<List<string>>(Settings.Default.LastConnectedPlugins) ?? [];
                }
                catch (Exception e) {
                    _logger.LogError(e);
                    return Array.Empty<string>();
                }
            }
        }

        public string? LastMapImportDirectory
        {
            get {
                var value = Settings.Default.LastMapImportDirectory;
                // Blank or whitespace-only paths read as null, so callers only need a null check.
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }
            set {
                Settings.Default.LastMapImportDirectory = value;
                Save();
            }
        }

        public ILicensingSettings LicensingSettings => _licensingSettings.Value;

        public ActiveMapSetting? ActiveMap
        {
            // A stored value that ActiveMapSetting.TryDeserialize rejects reads as null.
            get => ActiveMapSetting.TryDeserialize(Settings.Default.ActiveMapInfo, out var setting) ? setting : null;
            set {
                // Null is stored as an empty string; the change is not saved here.
                Settings.Default.ActiveMapInfo = value?.Serialize() ?? string.Empty;
            }
        }

        public void Save()
        {
            Settings.Default.Save();
        }

        public void RemoveConnectedPlugin(string name)
        {
            // Works on a copy of the list. Only the first matching entry is removed, using ordinal
            // string equality, and the store is written only if something was removed. Nothing is
            // saved here.
            var plugins = new List<string>(LastConnectedPlugins);
            if (plugins.Remove(name)) {
                Settings.Default.LastConnectedPlugins = JsonConvert.SerializeObject(plugins);
            }
        }

        public BackendSettings BackendSettings => _backendSettings.Value;

        public string? MapSort
        {
            get => Settings.Default.MapSort;
            set => Settings.Default.MapSort = value;
        }

        public YieldSettings YieldSettings
        {
            // Each read builds a new YieldSettings from eight stored fields, so changing the
            // returned object has no effect until it is assigned back; the setter writes all eight
            // fields without saving.
            get => new YieldSettings(standardBulkDensity: Settings.Default.YieldSettings_StandardBulkDensity,
                Settings.Default.YieldSettings_StandardMoisture,
                Settings.Default.YieldSettings_PlotWidth, Settings.Default.YieldSettings_PlotDepth) {
                    EnglishMaximumYield = Settings.Default.YieldSettings_EnglishMaximumYield,
                    EnglishMinimumYield = Settings.Default.YieldSettings_EnglishMinimumYield,
                    MetricMaximumYield = Settings.Default.YieldSettings_MetricMaximumYield,
                    MetricMinimumYield = Settings.Default.YieldSettings_MetricMinimumYield
                };
            set {
                Settings.Default.YieldSettings_StandardBulkDensity = value.StandardBulkDensity;
                Settings.Default.YieldSettings_StandardMoisture = value.StandardMoisture;
                Settings.Default.YieldSettings_PlotWidth = value.PlotWidth;
                Settings.Default.YieldSettings_PlotDepth = value.PlotDepth;
                Settings.Default.YieldSettings_EnglishMaximumYield = value.EnglishMaximumYield;
                Settings.Default.YieldSettings_EnglishMinimumYield = value.EnglishMinimumYield;
                Settings.Default.YieldSettings_MetricMaximumYield = value.MetricMaximumYield;
                Settings.Default.YieldSettings_MetricMinimumYield = value.MetricMinimumYield;
            }
        }

        public SpatialScreenSettings SpatialScreenSettings
        {
            get => new SpatialScreenSettings(Settings.Default.Quad1SpatialAttribute, Settings.Default.Quad2SpatialAttribute,
                Settings.Default.Quad3SpatialAttribute, Settings.Default.Quad4SpatialAttribute,
                Settings.Default.MainSpatialAttribute);
            set {
                Settings.Default.Quad1SpatialAttribute = value.Quad1SpatialAttribute;
                Settings.Default.Quad2SpatialAttribute = value.Quad2SpatialAttribute;
                Settings.Default.Quad3SpatialAttribute = value.Quad3SpatialAttribute;
                Settings.Default.Quad4SpatialAttribute = value.Quad4SpatialAttribute;
                Settings.Default.MainSpatialAttribute = value.MainSpatialAttribute;
            }
        }

        public long RecommendedFreeDiskSpaceBytes
        {
            get => Settings.Default.RecommendedFreeDiskSpaceBytes;
            set => Settings.Default.RecommendedFreeDiskSpaceBytes = value;
        }

        public long MinimumFreeDiskSpaceBytes
        {
            get => Settings.Default.MinimumFreeDiskSpaceBytes;
            set => Settings.Default.MinimumFreeDiskSpaceBytes = value;
        }

        public string BackupLogDirectory
        {
            get => Settings.Default.BacklogsDirectory;
            set => Settings.Default.BacklogsDirectory = value;
        }

        public void AddConnectedPlugin(string name)
        {
            // Names are compared with ordinal equality, so an existing name leaves the list
            // untouched and nothing is written; new names are appended in order. Nothing is saved
            // here.
            var plugins = new List<string>(LastConnectedPlugins);
            if (plugins.Contains(name)) {
                return;
            }

            plugins.Add(name);
            Settings.Default.LastConnectedPlugins = JsonConvert.SerializeObject(plugins);
        }

        public void SaveCountdownCycleData(CountdownCycleData countdownCycleData)
        {
            var inCountdownMode = countdownCycleData.InCountdownMode;
            var countdownDisplay = (int)countdownCycleData.CountdownDisplay;
            var isFixedStyle = countdownCycleData.IsFixedStyle;
            var floatingSize = (int)countdownCycleData.FloatingSize;
            var inRightPosition = countdownCycleData.InRightPosition;
            var countdownTime = countdownCycleData.CountdownTime;

            Settings.Default.CountdownMode = inCountdownMode;
            Settings.Default.CountdownDisplay = countdownDisplay;
            Settings.Default.FixedCountdownButton = isFixedStyle;
            Settings.Default.FloatingButtonSizeIndex = floatingSize;
            Settings.Default.RightCountdownPosition = inRightPosition;
            Settings.Default.CountdownTime = countdownTime;

            // This save raises SettingsSaving, which runs WhenSettingsAreSaving and may raise
            // CountdownCycleDataChanged.
            Settings.Default.Save();
        }

        public event PropertyChangedEventHandler? PropertyChanged
        {
            // Handlers attach directly to Settings.Default, so they receive the store's
            // notifications carrying the stored setting names, e.g. QuadSetup rather than
            // HarvestQuadSetup.
            add => Settings.Default.PropertyChanged += value;
            remove => Settings.Default.PropertyChanged -= value;
        }

        private CountdownCycleData BuildCountdownCycleData()
        {
            var inCountdownMode = Settings.Default.CountdownMode;
            // The stored ints are cast without range checks, so any number becomes an enum value
            // as it is.
            var countdownDisplay = (CountdownDisplay)Settings.Default.CountdownDisplay;
            var isFixedStyle = Settings.Default.FixedCountdownButton;
            var floatingSize = (ButtonSize)Settings.Default.FloatingButtonSizeIndex;
            var inRightPosition = Settings.Default.RightCountdownPosition;
            var countdownTime = Settings.Default.CountdownTime;

            return new CountdownCycleData(inCountdownMode, countdownDisplay, isFixedStyle, floatingSize, inRightPosition, countdownTime);
        }

        private void RaiseCountdownCycleDataChanged()
        {
            CountdownCycleDataChanged?.Invoke(this, EventArgs.Empty);
        }

        private void WhenSettingsAreSaving(object sender, CancelEventArgs e)
        {
            var newCountdownCycleData = BuildCountdownCycleData();
            // Static object.Equals is used, so what counts as a change depends on the equality
            // CountdownCycleData defines.
            if (Equals(_lastCountdownCycleData, newCountdownCycleData)) {
                return;
            }
            
            // The snapshot is updated before raising, so a handler that saves again finds no
            // difference and does not raise the event a second time.
            _lastCountdownCycleData = newCountdownCycleData;
            RaiseCountdownCycleDataChanged();
        }
    }
}
