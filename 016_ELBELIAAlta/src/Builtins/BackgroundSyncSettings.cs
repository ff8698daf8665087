using System;

namespace ELBELIA.Alta.Builtins
{
    /// <summary>
    /// Application setting that describes the behavior of background sync.
    /// </summary>
    public sealed class BackgroundSyncSettings
    {
        #region Constants

        /// <summary>
        /// Name of the configuration section these settings are read from.
        /// </summary>
        public const string SectionName = "BackgroundSync";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// The amount of time to delay at the end of attempting to synchronize a single
        /// MapProject before moving on to the next MapProject.
        /// </summary>
        /// <remarks>
        /// This is provided to ease burden on the background service so that it doesn't consume
        /// too many network resources.
        /// </remarks>
        public TimeSpan DelayBetweenMaps { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The amount of time to wait before syncing from the beginning all of the maps.
        /// </summary>
        /// <remarks>
        /// To reduce desired network resource usage and to get the smoothest update to UI
        /// without constantly updating large amounts of UI the background service was designed
        /// to pay attention from time to time and only act after the configured delay.
        /// 
        /// This means that a change in a map will not be immediately synchronized to the terminal
        /// service, but it will be sooner rather than later.
        /// </remarks>
        public TimeSpan DelayBetweenCycles { get; set; } = TimeSpan.FromMinutes(5);

        #endregion // Properties
    }
}
