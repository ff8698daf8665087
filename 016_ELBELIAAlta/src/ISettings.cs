/*
 * Declares the stored application settings the program reads and writes, the choice of which maps
 * sync with the cloud, the chosen spatial attributes, and a helper that turns the backend setting
 * into a Uri. Property changes are raised through INotifyPropertyChanged, with a separate event
 * for countdown cycle data. The list of connected plugins has no setter and is changed through its
 * add and remove methods.
 */
using System.ComponentModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using DorneBex.Licensing.Model.Interfaces;

namespace ELBELIA.Alta
{
    /// <summary>
    /// The application's stored settings (see <see cref="AppSettings"/>).
    /// </summary>
    public interface ISettings : INotifyPropertyChanged
    {
        event EventHandler? CountdownCycleDataChanged;

        CountdownCycleData CountdownCycleData { get; set; }
        string LastNoteTakingScreen { get; set; }
        string TenKeyColorTheme { get; set; }
        string HarvestQuadSetup { get; set; }
        string NoteTakingQuadSetup { get; set; }
        string LastHarvestScreen { get; set; }
        CloudSyncBehavior CloudSyncBehavior { get; set; }
        string LastDevice { get; set; }
        IEnumerable<string> LastConnectedPlugins { get; }
        string? LastMapImportDirectory { get; set; }
        ILicensingSettings LicensingSettings { get; }
        /// <summary>
        /// Null when no active map is remembered; ActiveMapSetting.TryDeserialize gives null for
        /// missing or unreadable text.
        /// </summary>
        ActiveMapSetting? ActiveMap { get; set; }
        BackendSettings BackendSettings { get; }
        string? MapSort { get; set; }
        YieldSettings YieldSettings { get; set; }
        SpatialScreenSettings SpatialScreenSettings { get; set; }
        long RecommendedFreeDiskSpaceBytes { get; set; }
        long MinimumFreeDiskSpaceBytes { get; set; }
        /// <summary>
        /// CsvWriter.Initialize creates this folder when a log file's parent folder matches it.
        /// </summary>
        string BackupLogDirectory { get; set; }

        void Save();
        void RemoveConnectedPlugin(string name);
        void AddConnectedPlugin(string name);
        void SaveCountdownCycleData(CountdownCycleData countdownCycleData);
    }

    /// <summary>
    /// Which maps are synchronised with the cloud in the background.
    /// </summary>
    public enum CloudSyncBehavior
    {
        Disabled,
        ActiveMap,
        AllMaps
    }

    /// <summary>
    /// The spatial attribute chosen for each quad of the spatial screen and for its main view.
    /// </summary>
    public sealed record SpatialScreenSettings(string Quad1SpatialAttribute, string Quad2SpatialAttribute,
        string Quad3SpatialAttribute, string Quad4SpatialAttribute, string MainSpatialAttribute);

    public static class BackendSettingsExtensions
    {
        /// <summary>
        /// Throws UriFormatException when the setting is empty, as BackendSettings' default empty
        /// string is, or is not an absolute URI.
        /// </summary>
        public static Uri GetBackendUri(this ISettings settings) => new(settings.BackendSettings.Uri);
    }
}
