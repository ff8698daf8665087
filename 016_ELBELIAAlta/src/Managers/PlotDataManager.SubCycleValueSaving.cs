/*
 * Saves one sub-cycle's captured values to geo-map storage. SaveSubCycleValue writes the
 * data-source property's value when the cycle value is a DataSourceCycleValue, then
 * SaveSubCycleDependencies walks each dependency value. Each property save first looks up a trait
 * from the template context and then calls storage.SaveSubCyclePropertyData with the sub-cycle
 * logger. Failures don't stop the work: each exception is recorded with its property in the
 * caller's error list, so one failing property doesn't prevent later ones from being saved. The
 * nested logger classes declare source-generated log messages for the class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using JetBrains.Annotations;
using DorneBex.Core;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Polly;
using Polly.Retry;

namespace ELBELIA.Alta.Managers;

public sealed partial class PlotDataManager : IDisposable, IPlotDataStorage, IPlotDataPersistenceNotifier
{
    /// <summary>
    /// Represents an error that occurred while saving map data for a specific device property.
    /// </summary>
    /// <param name="Exception">Captured information about the exception that occurred during the save operation.</param>
    /// <param name="Property">The device property associated with the failed save operation.</param>
    public record MapSaveError(
        ExceptionDispatchInfo Exception,
        IDeviceProperty       Property
    );

    private async ValueTask SaveSubCycleDataSourceData(
        [NotNull] IGeoMapStorage                storage,
        [NotNull] IDeviceProperty            property,
        [JetBrains.Annotations.CanBeNull] object? propertyValue,
        [NotNull] PlotKey                    plotKey,
        int                                  cycleNumber,
        int                                  subCycleNumber,
        List<MapSaveError>                   errors
    )
    {
        // A null value returns before the trait lookup and the storage call, so nothing is written
        // and no error is recorded for this property.
        if (propertyValue is null)
        {
            return;
        }

        try
        {
            // The trait lookup sits inside the try, so a failed lookup is recorded as an error for
            // this property just like a failed write.
            var trait = await _templateContext.GetTraitForDataSource(property).ConfigureAwait(false);
            
            await storage.SaveSubCyclePropertyData(
                _subCycleLogger,
                property,
                propertyValue,
                plotKey,
                cycleNumber,
                subCycleNumber,
                trait
            ).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // ExceptionDispatchInfo keeps the original stack trace, so the collected error can
            // later be rethrown without losing where it came from. Within these methods each save
            // is awaited before the next starts, so appends to the list happen one at a time.
            errors.Add(new(ExceptionDispatchInfo.Capture(ex), property));
        }
    }

    /// <summary>
    /// The data source is saved first and its dependencies second, all under the same plot key,
    /// cycle and sub-cycle numbers. For example, a DataSourceCycleValue with two dependencies makes
    /// up to three storage calls, while a plain CycleValue with two dependencies makes exactly two.
    /// </summary>
    private async ValueTask SaveSubCycleValue(
        IGeoMapStorage       storage,
        CycleValue        cycleValue,
        PlotKey          plotKey,
        int              cycleNumber,
        int              subCycleNumber,
        List<MapSaveError> errors
    )
    {
        // Save the data source property if the cycle value is a DataSourceCycleValue.
        if (cycleValue is DataSourceCycleValue dataSourceCycleValue)
        {
            await SaveSubCycleDataSourceData(
                storage,
                dataSourceCycleValue.Capture.Property,
                cycleValue.Value,
                plotKey,
                cycleNumber,
                subCycleNumber,
                errors
            ).ConfigureAwait(false);
        }

        // Runs even when the data-source save failed, because that failure was added to the error
        // list rather than thrown.
        await SaveSubCycleDependencies(storage, cycleValue, plotKey, cycleNumber, subCycleNumber, errors)
           .ConfigureAwait(false);
    }

    /// <summary>
    /// Each entry of DependencyValues is split into its property and value and saved in turn. The
    /// next dependency starts only after the previous save has finished.
    /// </summary>
    private async ValueTask SaveSubCycleDependencies(
        IGeoMapStorage        storage,
        CycleValue         cycleValue,
        PlotKey          plotKey,
        int              cycleNumber,
        int              subCycleNumber,
        List<MapSaveError> errors
    )
    {
        // Save the dependencies of the cycle value.
        foreach (var (property, value) in cycleValue.DependencyValues)
        {
            // Unlike the data-source path, a null dependency value is not skipped here and is
            // passed to storage as it is.
            await SaveSubCycleDependencyData(
                storage,
                property,
                value,
                plotKey,
                cycleNumber,
                subCycleNumber,
                errors
            ).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Saves the sub-cycle data of the given dependency property.
    /// </summary>
    private async ValueTask SaveSubCycleDependencyData(
        IGeoMapStorage        storage,
        IDeviceProperty    property,
        object?            propertyValue,
        PlotKey          plotKey,
        int              cycleNumber,
        int              subCycleNumber,
        List<MapSaveError> errors
    )
    {
        try
        {
            // Uses the dependency trait lookup rather than the data-source one, so the same
            // property can resolve to a different trait depending on its role.
            var trait = await _templateContext.GetTraitForDependency(property).ConfigureAwait(false);

            await storage.SaveSubCyclePropertyData(
                _subCycleLogger,
                property,
                propertyValue,
                plotKey,
                cycleNumber,
                subCycleNumber,
                trait
            ).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Errors are recorded per dependency, so a failure on one leaves the rest of the loop
            // running.
            errors.Add(new(ExceptionDispatchInfo.Capture(ex), property));
        }
    }

    private static partial class Log
    {
        /// <summary>
        /// The property is logged as a string, so callers choose how to name it.
        /// </summary>
        [LoggerMessage(EventName = nameof(ErrorSavingData),
                       Level     = LogLevel.Error,
                       Message   = "An error occurred while saving data for property {Property}")]
        public static partial void ErrorSavingData(ILogger logger, Exception exception, string property);

        [LoggerMessage(
            EventName = nameof(ErrorSavingTareWarningQuickNote),
            Level = LogLevel.Error,
            Message = "Failed to save tare warning quick note for plot {PlotKey}"
        )]
        public static partial void ErrorSavingTareWarningQuickNote(ILogger logger, Exception exception, PlotKey plotKey);
    }

    private static partial class CycleDataLog
    {
        [LoggerMessage(Level = LogLevel.Warning, Message = "An error occurred while capturing data for the property {Property}")]
        public static partial void CaptureDataError(ILogger logger, Exception exception, string property);

        /// <summary>
        /// Logged at Information level rather than as an error, because missing storage means the
        /// cycle's data is skipped, not that a save failed.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Information, Message = "Storage was not loaded when cycle completed. No data will be stored")]
        public static partial void StorageNotLoaded(ILogger logger);

        [LoggerMessage(Level = LogLevel.Information, Message = "Gathering cycle data for C{Cycle}.O{Observer}.F:{IsFlush}")]
        public static partial void GatheringCycleData(ILogger logger, int cycle, int observer, bool isFlush);

        [LoggerMessage(Level = LogLevel.Information, Message = "Gathering data for C{Cycle}.O{Observer}.F:{IsFlush}")]
        public static partial void GatheringData(ILogger logger, int cycle, int observer, bool isFlush);

        [LoggerMessage(Level = LogLevel.Error, Message = "An error occurred during cycle data processing")]
        public static partial void CycleDataProcessingError(ILogger logger, Exception exception);

        /// <summary>
        /// The cycle, observer and flush arguments are nullable, so the message can be written even
        /// when those details are unknown. N0 rounds the elapsed time to a whole number with group
        /// separators, so 1234.6 ms shows as "1,235" under an English culture.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Information, Message = "Cycle data for C{Cycle}.O{Observer}.F:{IsFlush} saved in {Elapsed:N0} ms")]
        public static partial void CycleDataSaved(ILogger logger, int? cycle, int? observer, bool? isFlush, double elapsed);

        [LoggerMessage(Level = LogLevel.Information, Message = "Data for C{Cycle}.O{Observer}.F:{IsFlush} saved in {Elapsed:N0} ms")]
        public static partial void DataSaved(ILogger logger, int? cycle, int? observer, bool? isFlush, double elapsed);

        [LoggerMessage(Level = LogLevel.Error, Message = "An error occurred while saving cycle data to map")]
        public static partial void SaveToMapError(ILogger logger, Exception exception);

        [LoggerMessage(Level = LogLevel.Error, Message = "An error occurred while saving cycle data to backup log")]
        public static partial void SaveToBackupLogError(ILogger logger, Exception exception);
    }
}
