/*
 * Chooses which backup log the rest of the program writes collected data to, and rebuilds that
 * choice whenever the active plot collector or the active map changes. The constructor and both
 * change handlers call ChangeLogger, which swaps in a new lazily built log and raises
 * LoggerChanged. The log itself is only built the first time Logger is read after such a swap.
 * Building checks the license first, then the navigation order, then whether a collector is
 * active, and names the CSV file after the map plus either the note-taking resource text or the
 * collector name. When none of these apply, the same no-op log is returned, which only writes
 * trace messages.
 */
using ELBELIA.Alta.Core.Logging;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Plugins.Licensing;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using DorneBex.Core;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Managers;

/// <summary>
/// Business logic layer for a Backup Log, which is a CSV file where data is stored.
/// </summary>
[Injectable(InjectAs.Singleton)]
[Injectable<IBackupLogManager>(InjectAs.ForwardSingleton)]
public sealed class BackupLogManager : IBackupLogManager
{
    private readonly IPluginLicenseManager _licenseManager;
    private readonly ILogger _logger;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IMapProjectManager _mapProjectManager;
    /// <summary>
    /// Lazy so the no-op logger and its ILogger are created at most once, and only if needed; every
    /// fallback path returns this one instance.
    /// </summary>
    private readonly Lazy<NoOpBackupLogger> _noOpBackupLogger;
    private readonly IPluginAccessor _pluginAccessor;
    private readonly ISettings _settings;

    /// <summary>
    /// Assigned by ChangeLogger before the constructor returns, so after construction it is never
    /// null. Each later change replaces the Lazy, and code that already holds the previous log
    /// keeps that object.
    /// </summary>
    private Lazy<IBackupLog>? _backupLogCreator;

    /// <exception cref="ArgumentNullException"><paramref name="pluginAccessor"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="mapProjectManager"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="licenseManager"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="settings"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="loggerFactory"/> is <see langword="null"/>.</exception>
    public BackupLogManager(IPluginAccessor pluginAccessor, IMapProjectManager mapProjectManager, IPluginLicenseManager licenseManager, ISettings settings, ILoggerFactory loggerFactory)
    {
        _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
        _mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
        _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));

        _logger = loggerFactory.CreateLogger<BackupLogManager>();
        _noOpBackupLogger = new Lazy<NoOpBackupLogger>(() => new NoOpBackupLogger(loggerFactory.CreateLogger<NoOpBackupLogger>()));

        // Both handlers rebuild the log. Dispose detaches exactly these two subscriptions.
        _pluginAccessor.Plugins.PlotCollectors.ActiveCollectorChanged += WhenActiveCollectorChanges;
        _mapProjectManager.ActiveMapChanged += WhenActiveMapActiveMapChanges;

        // LoggerChanged can have no subscribers yet, so the raise inside this call reaches no one.
        ChangeLogger();
    }

    /// <summary>
    /// Event raised when the internal logger has changed.
    /// </summary>
    public event EventHandler? LoggerChanged;

    /// <inheritdoc/>
    public IBackupLog Logger => _backupLogCreator?.Value ?? _noOpBackupLogger.Value;

    /// <inheritdoc/>
    public void Dispose()
    {
        // Only detaches the two handlers added in the constructor; afterwards Logger keeps
        // returning the last chosen log.
        _pluginAccessor.Plugins.PlotCollectors.ActiveCollectorChanged -= WhenActiveCollectorChanges;
        _mapProjectManager.ActiveMapChanged -= WhenActiveMapActiveMapChanges;
    }

    [Localizable(false)]
    private void ChangeLogger()
    {
        // This factory runs on the first read of Logger after this assignment, not here. If Logger
        // is not read between two changes, no log is built for the first one.
        _backupLogCreator = new Lazy<IBackupLog>(() =>
        {
            // The license is checked before anything else. When the feature is disabled, a warning
            // toast is posted each time a new Lazy is evaluated, so once per change that is
            // followed by a read of Logger.
            if (!_licenseManager.IsFeatureEnabled("BackupLog"))
            {
                _logger.LogInformation("Data won't be logged if the license is not active");
                ToastNotificationPost.SendWarning(Resource.BackupLogManager_Backup_logging_will_not_occur_during_data_collection_);
                return _noOpBackupLogger.Value;
            }

            IMapStorageAccess? mapAccess;
            // Plot navigation order names the file after the map and the note-taking text. If
            // there is no map access or map context, control falls through to the collector check
            // below.
            if (_pluginAccessor.Plugins.NavigationServices.NavigationOrder == NavigationOrder.Plot)
            {
                mapAccess = _mapProjectManager.MapAccess;

                if (mapAccess != null && mapAccess.MapContext != null)
                {
                    BackupLog backupLog = new BackupLog(_licenseManager, _settings, _loggerFactory.CreateLogger<BackupLog>());

                    var baseFileName = mapAccess.MapContext.Name + "-" + Resource.NoteTaking;
                    // Each built log gets its own new CsvWriter from the same settings, together
                    // with the base file name derived above.
                    backupLog.Initialize(baseFileName, new CsvWriter(_settings));
                    return backupLog;
                }
            }

            // Reached when the order is not Plot or no map context was available. For example, map
            // "North" with collector "Grain" gives the base name "North-Grain".
            if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface != null)
            {
                mapAccess = _mapProjectManager.MapAccess;

                if (mapAccess != null && mapAccess.MapContext != null)
                {
                    BackupLog backupLog = new BackupLog(_licenseManager, _settings, _loggerFactory.CreateLogger<BackupLog>());

                    var baseFileName = mapAccess.MapContext.Name + "-" + _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface.Name;
                    backupLog.Initialize(baseFileName, new CsvWriter(_settings));
                    return backupLog;
                }
            }

            // A licensed case that still fell through: neither branch found a map context, or no
            // collector is active.
            return _noOpBackupLogger.Value;
        });

        // Raised right after the swap and before any log exists, so a handler that reads Logger
        // triggers the factory above.
        RaiseLoggerChanged();
    }

    private void RaiseLoggerChanged()
    {
        LoggerChanged?.Invoke(this, EventArgs.Empty);
    }

    private void WhenActiveCollectorChanges(object? sender, EventArgs e)
    {
        ChangeLogger();
    }

    private void WhenActiveMapActiveMapChanges(object? sender, EventArgs e)
    {
        ChangeLogger();
    }

    /// <summary>
    /// Fallback log that writes nothing to a file. Every logging call becomes a trace-level
    /// message, and Initialized reports true, so callers treat it as ready without calling
    /// Initialize.
    /// </summary>
    private sealed class NoOpBackupLogger : IBackupLog
    {
        private readonly ILogger<NoOpBackupLogger> _logger;

        /// <exception cref="ArgumentNullException"><paramref name="logger"/> is <see langword="null"/>.</exception>
        public NoOpBackupLogger(ILogger<NoOpBackupLogger> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc/>
        public bool Initialized => true;

        /// <inheritdoc/>
        public string MapName => string.Empty;

        /// <inheritdoc/>
        public void Initialize(string mapName, ICsvWriter writer)
        {
        }

        /// <inheritdoc/>
        public void LogCycle(DateTime time, CycleData data, int cycleCount, Map.PlotPosition physicalPlot, Map.PhysicalToDisplayConverter plotDisplayConverter, string id2)
        {
            // The physical-to-display converter is accepted but not used; only the raw physical
            // plot is traced.
            _logger.LogTrace("Cycle Backup - Time: {Time}, CycleCount: {CycleCount}, PhysicalPlot: {PhysicalPlot}, ID2: {Id2}, Data: {@CycleData}", time, cycleCount, physicalPlot, id2, data);
        }

        /// <inheritdoc/>
        public void LogCycle(DateTime time, CycleData cycleData, int cycleCount, string displayRange, string displayRow, string id2)
        {
            _logger.LogTrace("Cycle Backup - Time: {Time}, CycleCount: {CycleCount}, DisplayRange: {DisplayRange}, DisplayRow: {DisplayRow}, ID2: {Id2}, Data: {@CycleData}", time, cycleCount, displayRange, displayRow, id2, cycleData);
        }

        /// <inheritdoc/>
        public void LogData(DateTime time, Dictionary<string, string> data, Map.PlotPosition plot, ELBELIA.Alta.Map.Identifier id2)
        {
            _logger.LogTrace("Data Backup - Time: {Time}, Plot: {Plot}, ID2: {Id2}, Data: {@Data}", time, plot, id2, data);
        }

        /// <inheritdoc/>
        public void LogData(IList<string> data)
        {
            _logger.LogTrace("Data Backup - Data: {@Data}", data);
        }

        /// <inheritdoc/>
        public void LogPlotTotal(DateTime time, PlotData data, Map.PlotPosition physicalPlot, Map.PhysicalToDisplayConverter plotDisplayConverter, string id2)
        {
            _logger.LogTrace("Plot Backup - Time: {Time}, PhysicalPlot: {PhysicalPlot}, ID2: {Id2}, Data: {@Data}", time, physicalPlot, id2, data);
        }


        /// <summary>
        /// Returns an already completed task because nothing is written asynchronously.
        /// </summary>
        public Task LogTraitData(IMapStorageAccess mapStorageAccess, ELBELIA.Alta.Map.IIdentifierContext identifierContext, ELBELIA.Alta.Map.TraitData data)
        {
            _logger.LogTrace("Trait Data Backup - Data: {Data}", data);

            return Task.CompletedTask;
        }


        public Task LogTraitData(IMapStorageAccess mapStorageAccess, ELBELIA.Alta.Map.IIdentifierContext identifierContext, ELBELIA.Alta.Map.TraitDataKey traitData, string stringValue)
        {
            _logger.LogTrace("Logging trait data - TraitKey: {TraitKey}, StringValue: {StringValue}", traitData, stringValue);

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public IList<string> SortHeader(IEnumerable<string> header)
        {
            // Copies the sequence into a new list and sorts it with the default string comparer,
            // so the caller's sequence stays unchanged; for example {"b","a"} returns {"a","b"}.
            var sort = header.ToList();
            sort.Sort();
            _logger.LogTrace("Backup Header Sort - Header: {@Header}", sort);
            return sort;
        }

        /// <inheritdoc/>
        public void WriteHeader(IList<string> header)
        {
            // The header is traced as given, without the sorting applied by SortHeader.
            _logger.LogTrace("Backup Header Write - Header: {Header}", header);
        }
    }
}
