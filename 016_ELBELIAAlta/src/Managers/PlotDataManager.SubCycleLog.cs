/*
 * Declares the strongly typed log methods that the partial PlotDataManager uses to report on
 * gathering, saving and propagating sub cycle data. Each method is static and takes the ILogger
 * explicitly. Its LoggerMessage attribute fixes the level and message template, and the logging
 * source generator supplies the body. Because the class is private and nested, only
 * PlotDataManager code can call these methods.
 */
using BitFaster.Caching;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Core;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;

namespace ELBELIA.Alta.Managers;

/// <summary>
/// Handles storage of all plot and sub cycle weight data as well as persistence of sub cycle
/// data to that storage based on completed cycle status notifications.
/// </summary>
[Injectable(InjectAs.Singleton)]
[Injectable<IPlotDataPersistenceNotifier>(InjectAs.ForwardSingleton)]
[Injectable<IPlotDataStorage>(InjectAs.ForwardSingleton)]
public sealed partial class PlotDataManager : IDisposable, IPlotDataStorage, IPlotDataPersistenceNotifier
{
    private static partial class SubCycleLog
    {
        /// <summary>
        /// Placeholders bind to parameters by name, not by position, so the template can show
        /// SubCycle before Cycle while callers still pass cycle, then subCycle, then observer.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Warning, Message =
            "No moisture data found for sub cycle {SubCycle} cycle {Cycle} on observer {Observer}")]
        public static partial void NoMoistureDataFound(ILogger logger, int cycle, int subCycle, int observer);

        [LoggerMessage(Level = LogLevel.Warning, Message =
            "No test weight data found for sub cycle {SubCycle} cycle {Cycle} on observer {Observer}")]
        public static partial void NoTestWeightDataFound(ILogger logger, int cycle, int subCycle, int observer);

        /// <summary>
        /// A parameter of type Exception is attached to the entry as its exception rather than
        /// formatted into the text, which is why the template has no placeholder for it.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Error, Message = "Sub cycle weight data could not be retrieved")]
        public static partial void WeightDataRetrievalError(ILogger logger, Exception exception);

        [LoggerMessage(Level = LogLevel.Error, Message = "Sub cycle moisture data could not be retrieved")]
        public static partial void MoistureDataRetrievalError(ILogger logger, Exception exception);

        [LoggerMessage(Level = LogLevel.Error, Message =
            "Sub cycle test weight data could not be retrieved")]
        public static partial void TestWeightDataRetrievalError(ILogger logger, Exception exception);

        [LoggerMessage(Level = LogLevel.Error, Message = "Gathering sub cycle data bundle failed")]
        public static partial void GatheringDataBundleError(ILogger logger, Exception exception);

        /// <summary>
        /// Only the sub cycle number is recorded here, and at Information level, while the
        /// per-source missing-data cases above log at Warning.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Information, Message =
            "No sub cycle data found when sub cycle {SubCycle} completed")]
        public static partial void NoSubCycleDataFound(ILogger logger, int subCycle);

        /// <summary>
        /// Takes nothing but the logger, so every entry carries the same fixed text.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Warning, Message =
            "Storage was not loaded when sub cycle completed. Plot data manager will not store any data")]
        public static partial void StorageNotLoaded(ILogger logger);

        /// <summary>
        /// IsFlush is rendered as True or False after the F: prefix, alongside the cycle, sub cycle
        /// and observer numbers.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Information, Message =
            "Gathering sub cycle data for C:{Cycle}.S:{SubCycle}.O:{Observer}.F:{IsFlush}")]
        public static partial void GatheringSubCycleData(ILogger logger, int cycle, int subCycle, int observer, bool isFlush);

        [LoggerMessage(Level = LogLevel.Error, Message = "An error occurred during sub cycle data processing")]
        public static partial void SubCycleDataProcessingError(ILogger logger, Exception exception);

        /// <summary>
        /// Elapsed uses the F0 format, so an elapsed time of 12.7 is written as 13 ms; the other
        /// values are nullable, so a caller can log even when one of them is unset.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Information, Message =
            "Sub cycle data for C:{Cycle}.S{SubCycle}.O{Observer}.F:{IsFlush} saved in {Elapsed:F0} ms")]
        public static partial void SubCycleDataSaved(ILogger logger, int? cycle, int? subCycle, int? observer,
            bool? isFlush, double elapsed);

        /// <summary>
        /// Map and backup log failures have separate messages, so the log shows which of the two
        /// save targets threw.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Error, Message = "An error occurred while saving sub cycle data to the map")]
        public static partial void SaveToMapError(ILogger logger, Exception exception);

        [LoggerMessage(Level = LogLevel.Error, Message =
            "An error occurred while saving sub cycle data to backup log")]
        public static partial void SaveToBackupLogError(ILogger logger, Exception exception);

        [LoggerMessage(Level = LogLevel.Error, Message = "An error occurred during sub cycle data saving")]
        public static partial void SubCycleDataSavingError(ILogger logger, Exception exception);

        [LoggerMessage(Level = LogLevel.Error, Message = "An error occurred while propagating saved cycle data")]
        public static partial void PropagateCycleDataError(ILogger logger, Exception exception);

        /// <summary>
        /// Both strings fill template placeholders and the exception travels separately, so the
        /// entry names which dependency of which property failed.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Error, Message =
            "Sub cycle data for dependency {Dependency} of property {Property} could not be retrieved")]
        public static partial void DependencyDataRetrievalError(ILogger logger, Exception exception, string dependency, string property);

        /// <summary>
        /// Like the dependency case above, but it names only the property whose data could not be
        /// retrieved.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Error, Message = "Sub cycle data for property {Property} could not be retrieved")]
        public static partial void PropertyDataRetrievalError(ILogger logger, Exception exception, string property);
    }
}
