/*
 * Declares source-generated log messages for gathering and saving plot data and for sub-cycle
 * problems, plus an immutable bundle carrying one plot's data and context. The LoggerMessage
 * attributes let the logging generator supply the partial method bodies, and each template
 * placeholder matches the parameter of the same name.
 */
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Managers;

public sealed partial class PlotDataManager
{
    /// <summary>
    /// Contains logger message templates for all <see cref="PlotDataManager"/> logger messages.
    /// </summary>
#pragma warning disable CA1812
    private static partial class PlotDataLog
#pragma warning restore CA1812
    {
        [LoggerMessage(Level = LogLevel.Debug, Message = "Gathering plot data for O{Observer}.F:{IsFlush}")]
        public static partial void GatheringPlotData(ILogger logger, int observer, bool isFlush);

        [LoggerMessage(Level = LogLevel.Error, Message = "An error occurred during plot data processing")]
        public static partial void ErrorDuringPlotDataProcessing(ILogger logger, Exception exception);

        /// <summary>
        /// N0 prints elapsed with no decimals and with group separators, so 1234.6 appears as
        /// "1,235" in an English culture.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Debug, Message = "Plot data for O{Observer} saved in {Elapsed:N0} ms")]
        public static partial void PlotDataSaved(ILogger logger, int observer, double elapsed);

        [LoggerMessage(Level = LogLevel.Debug,
            Message = "The navigator position {NavigatorPlotPosition} does not match the data saved position {DataPlotPosition}")]
        public static partial void NavigatorPositionMismatch(ILogger logger, PlotPosition navigatorPlotPosition, PlotPosition dataPlotPosition);

        [LoggerMessage(Level = LogLevel.Debug, Message = "No plot data found when plot completed")]
        public static partial void NoPlotDataFoundWhenPlotCompleted(ILogger logger);

        /// <summary>
        /// Trace is the lowest level, so this message is written only when tracing is enabled.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Trace, Message = "Saving data '{Value}' to trait {TraitName} for P:{PlotKey}.R:{RepetitiveId}")]
        public static partial void SavingPlotData(ILogger logger, double value, string traitName, PlotKey plotKey, RepetitiveId repetitiveId);
    }

    /// <summary>
    /// Init-only properties make the bundle unchangeable once built, and every required member must
    /// be set in its object initializer.
    /// </summary>
    private sealed class PlotDataBundle
    {
        public required PlotPosition CurrentPlot { get; init; }
        public required PlotKey PlotKey { get; init; }
        /// <summary>
        /// Not required, so an omitted value leaves default(RepetitiveId).
        /// </summary>
        public RepetitiveId RepetitiveId { get; init; }
        public required PlotData PlotData { get; init; }
        /// <summary>
        /// Defaults to false when the initializer leaves it out.
        /// </summary>
        public bool Overwrite { get; init; }
        public required int Observer { get; init; }
    }

#pragma warning disable CA1812
    private static partial class SubCycleLog
#pragma warning restore CA1812
    {
        /// <summary>
        /// Logged as a warning because gathering stops for this sub cycle when the position is
        /// unknown.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Warning, Message = "The plot position for C:{Cycle}.S:{SubCycle}.O:{Observer}.F:{IsFlush} could not be determined from the navigator; no data will be gathered")]
        public static partial void PlotPositionNotDetermined(ILogger logger, int cycle, int subCycle, int observer, bool isFlush);

        [LoggerMessage(Level = LogLevel.Warning, Message = "No weight data found for sub cycle {SubCycle} cycle {Cycle} on observer {Observer}")]
        public static partial void NoWeightDataFound(ILogger logger, int cycle, int subCycle, int observer);
    }
}
