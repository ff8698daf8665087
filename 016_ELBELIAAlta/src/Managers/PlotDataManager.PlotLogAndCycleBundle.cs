/*
 * Declares the source-generated log methods and a private snapshot type for PlotDataManager. The
 * log methods sit in two static classes: one holds plot-level entries, covering an undetermined
 * plot or position, missing sensor data, failed reads of plot totals and averages, unloaded
 * storage, and errors saving to the map or backup log. The other holds per-cycle entries for
 * missing weight, moisture or test-weight data and for each trait write. CycleDataBundle groups
 * the position, key, repetition, cycle data and observer of one capture into a single immutable
 * object.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Managers;

/// <summary>
/// Manages the collection and storage of plot-related data during test plot operations.
/// Coordinates between navigation state, sensor readings (test weight, moisture, total weight),
/// and requests to persist data to the map or the disk (backup file if map was not yet loaded).
/// </summary>
public sealed partial class PlotDataManager : IPlotDataStorage, IPlotDataPersistenceNotifier, IDisposable
{
    /// <summary>
    /// Logging methods for the <see cref="PlotDataManager"/> class.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("CodeQuality", "IDE1006:Naming Styles", Justification = "Required for source generator")]
    private static partial class PlotDataLog
    {
        /// <summary>
        /// The observer is passed as an int and fills the {Observer} placeholder; the attribute
        /// fixes the level and text, and the generator writes the method body that formats and
        /// emits the entry.
        /// </summary>
        [LoggerMessage(LogLevel.Warning, "Received plot completed for observer {Observer} but could not determine current plot from the navigator")]
        public static partial void PlotCompletedObserverNotDetermined(ILogger logger, int observer);

        [LoggerMessage(LogLevel.Warning, "The plot position for O{Observer} could not be determined from the navigator; no data will be gathered")]
        public static partial void PlotPositionNotDetermined(ILogger logger, int observer);

        [LoggerMessage(LogLevel.Error, "Moisture data was expected but was not received")]
        public static partial void MoistureDataExpectedButNotReceived(ILogger logger);

        [LoggerMessage(LogLevel.Error, "Test weight data was expected but was not received")]
        public static partial void TestWeightDataExpectedButNotReceived(ILogger logger);

        [LoggerMessage(LogLevel.Error, "Weight data was expected but was not received")]
        public static partial void WeightDataExpectedButNotReceived(ILogger logger);

        /// <summary>
        /// When a method takes an Exception with no matching placeholder, the LoggerMessage
        /// generator attaches it to the entry as its exception rather than inserting it into the
        /// text, so the stack trace is kept while the message stays fixed.
        /// </summary>
        [LoggerMessage(LogLevel.Error, "Plot total weight data could not be retrieved")]
        public static partial void PlotTotalWeightDataCouldNotBeRetrieved(ILogger logger, Exception exception);

        [LoggerMessage(LogLevel.Error, "Plot average moisture data could not be retrieved")]
        public static partial void PlotAverageMoistureDataCouldNotBeRetrieved(ILogger logger, Exception exception);

        [LoggerMessage(LogLevel.Error, "Plot average test weight data could not be retrieved")]
        public static partial void PlotAverageTestWeightDataCouldNotBeRetrieved(ILogger logger, Exception exception);

        /// <summary>
        /// The property name is the only template value, so the warning shows which captured
        /// property failed alongside the attached exception.
        /// </summary>
        [LoggerMessage(LogLevel.Warning, "An error occurred while capturing data for the property {Property}")]
        public static partial void ErrorCapturingDataForProperty(ILogger logger, Exception exception, string property);

        [LoggerMessage(LogLevel.Warning, "Storage is not loaded when plot completed. Plot data manager will not store any data")]
        public static partial void StorageNotLoadedWhenPlotCompleted(ILogger logger);

        [LoggerMessage(LogLevel.Error, "An error occurred while saving plot data to map")]
        public static partial void ErrorSavingPlotDataToMap(ILogger logger, Exception exception);

        [LoggerMessage(LogLevel.Error, "An error occurred while saving plot data to backup log")]
        public static partial void ErrorSavingPlotDataToBackupLog(ILogger logger, Exception exception);

        [LoggerMessage(LogLevel.Error, "An error occurred during plot data saving")]
        public static partial void ErrorDuringPlotDataSaving(ILogger logger, Exception exception);

        [LoggerMessage(LogLevel.Error, "An error occurred while propagating saved sub cycle data")]
        public static partial void ErrorPropagatingSavedSubCycleData(ILogger logger, Exception exception);

        [LoggerMessage(LogLevel.Warning, "Storage was not loaded when plot completed. No data will be saved")]
        public static partial void StorageNotLoadedWhenPlotCompletedNoDataSaved(ILogger logger);
    }

    /// <summary>
    /// Logging methods for the <see cref="PlotDataManager"/> class.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("CodeQuality", "IDE1006:Naming Styles", Justification = "Required for source generator")]
    private static partial class CycleDataLog
    {
        /// <summary>
        /// Observer and cycle are typed as object, so any value can be passed and value types are
        /// boxed. The generator matches parameters to placeholders by name without regard to case,
        /// which is how isFlush fills {IsFlush}.
        /// </summary>
        [LoggerMessage(LogLevel.Debug, "Received cycle completed for observer: {Observer} cycle #: {Cycle} is flush: {IsFlush} but could not retrieve a plot position for the data")]
        public static partial void CycleCompletedNotDataCouldNotBeSetForObserver(ILogger logger, object Observer, object Cycle, bool isFlush);

        /// <summary>
        /// Arguments bind by name, so the template may list {Cycle} before {Observer} even though
        /// the parameters come in the opposite order.
        /// </summary>
        [LoggerMessage(LogLevel.Error, "No weight data found for cycle {Cycle} on observer {Observer}")]
        public static partial void NoWeightDataFoundForCycle(ILogger logger, object Observer, object Cycle);

        [LoggerMessage(LogLevel.Error, "An error occurred while capturing weight data")]
        public static partial void ErrorCapturingWeightData(ILogger logger, Exception exception);

        [LoggerMessage(LogLevel.Error, "No moisture data found for cycle {Cycle} on observer {Observer}")]
        public static partial void NoMoistureDataFoundForCycle(ILogger logger, object Observer, object Cycle);

        [LoggerMessage(LogLevel.Error, "An error occurred while capturing moisture data")]
        public static partial void ErrorCapturingMoistureData(ILogger logger, Exception exception);

        [LoggerMessage(LogLevel.Error, "No test weight data found for cycle {Cycle} on observer {Observer}")]
        public static partial void NoTestWeightDataFoundForCycle(ILogger logger, object Observer, object Cycle);

        [LoggerMessage(LogLevel.Error, "An error occurred while capturing test weight data")]
        public static partial void ErrorCapturingTestWeightData(ILogger logger, Exception exception);

        /// <summary>
        /// Trait and repId are nullable, so the entry can still be written when either is absent.
        /// The P:, C: and R: fields carry the plot, cycle and repetition ids, and the data kind
        /// fills {Data}.
        /// </summary>
        [LoggerMessage(LogLevel.Debug, "Saving data '{Data}' to trait {Trait} for P:{PlotId}.C:{CycleId}.R:{RepId}")]
        public static partial void SavingDataToTrait(ILogger logger, MapDataKind data, Trait? trait, int plotId, int cycleId, int? repId);
    }

    /// <summary>
    /// Represents a bundled snapshot of plot data captured for a specific plot position and repetition.
    /// </summary>
    private sealed class CycleDataBundle
    {
        /// <summary>
        /// Every required member must be set in the object initializer. The init accessors keep all
        /// members fixed once the bundle is built.
        /// </summary>
        public required PlotPosition PlotPosition { get; init; }
        public required PlotKey PlotKey { get; init; }
        /// <summary>
        /// Unlike its neighbours this member is not required, so a bundle created without it holds
        /// the type's default value.
        /// </summary>
        public RepetitiveId RepetitiveId { get; init; }
        public required CycleData CycleData { get; init; }
        /// <summary>
        /// The observer number is an int, the same type the plot log methods take for their
        /// observer argument.
        /// </summary>
        public required int Observer { get; init; }
    }
}
