/*
 * Declares logging methods for plot cycle-data work. The logging source generator writes each
 * partial method's body from its attribute, so callers pass only a logger plus the values named in
 * the message template. Error entries carry the caught exception. Warnings record missing cycle,
 * plot-position or measurement data, and a debug entry records a value being saved to a trait.
 */
using System;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Managers;

public sealed partial class PlotDataManager : IDisposable, IPlotDataStorage, IPlotDataPersistenceNotifier
{
    private static partial class CycleDataLog
    {
        /// <summary>
        /// The Exception parameter is attached to the log entry as its exception rather than
        /// filling a template placeholder, which is why the message has none.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Error, Message = "An error occurred during plot data saving")]
        public static partial void PlotDataSavingError(ILogger logger, Exception exception);

        [LoggerMessage(Level = LogLevel.Error, Message = "An error occurred while propagating saved sub cycle data")]
        public static partial void PropagateSubCycleDataError(ILogger logger, Exception exception);

        [LoggerMessage(Level = LogLevel.Warning, Message = "No cycle data found when cycle {Cycle} completed")]
        public static partial void NoCycleDataFound(ILogger logger, int cycle);

        /// <summary>
        /// Placeholders bind to parameters by name, case-insensitively, so renaming a parameter
        /// without its placeholder makes the generator report a mismatch.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Warning, Message = "Received cycle completed for observer: {Observer} cycle #: {CurrentCycle} is flush: {FlushCycle} but could not retrieve a plot position for the data")]
        public static partial void NoPlotPositionFound(ILogger logger, int observer, int currentCycle, bool flushCycle);

        /// <summary>
        /// Arguments here go cycle then observer, the reverse of NoPlotPositionFound; the same
        /// order holds for the moisture and test weight warnings.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Warning, Message = "No weight data found for cycle {Cycle} on observer {Observer}")]
        public static partial void NoWeightDataFound(ILogger logger, int cycle, int observer);

        [LoggerMessage(Level = LogLevel.Error, Message = "An error occurred while capturing weight data")]
        public static partial void CaptureWeightDataError(ILogger logger, Exception exception);

        [LoggerMessage(Level = LogLevel.Warning, Message = "No moisture data found for cycle {Cycle} on observer {Observer}")]
        public static partial void NoMoistureDataFound(ILogger logger, int cycle, int observer);

        [LoggerMessage(Level = LogLevel.Error, Message = "An error occurred while capturing moisture data")]
        public static partial void CaptureMoistureDataError(ILogger logger, Exception exception);

        [LoggerMessage(Level = LogLevel.Warning, Message = "No test weight data found for cycle {Cycle} on observer {Observer}")]
        public static partial void NoTestWeightDataFound(ILogger logger, int cycle, int observer);

        [LoggerMessage(Level = LogLevel.Error, Message = "An error occurred while capturing test weight data")]
        public static partial void CaptureTestWeightDataError(ILogger logger, Exception exception);

        /// <summary>
        /// At Debug level the generated code checks whether the level is enabled before formatting,
        /// so these arguments are only rendered when debug logging is on.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Debug, Message = "Saving data '{Value}' to trait {TraitName} for P:{PlotKey}.C:{Cycle}.R:{RepetitiveId}")]
        public static partial void SavingCycleData(ILogger logger, double value, string traitName, PlotKey plotKey, int cycle, RepetitiveId repetitiveId);
    }
}
