/*
 * Saves the data produced when a plot collector finishes a plot cycle or a sub-cycle, as part of
 * the partial PlotDataManager. On plot completion, a bundle is gathered while holding the shared
 * _lock and then saved after the lock is released. The timing and any navigator mismatch are
 * logged, and the navigator moves to the next location whether or not the save succeeded. On
 * sub-cycle completion, the work is skipped when the map is not loaded or the collector allows at
 * most one sub-cycle. Otherwise weight, moisture, test weight and other data source values are
 * read from the active collector's aggregator under the same lock, written to map storage and the
 * backup log in parallel, and then announced through SubCycleDataSaved and SubSampleDataSaved.
 * Per-property failures while writing to storage go into a MapSaveError list instead of stopping
 * the save, and most other failures are logged and shown as an error toast.
 */
using System.Collections.Immutable;
using System.Runtime.ExceptionServices;

using DotNext.Diagnostics;

using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;

using DorneBex.Core;
using DorneBex.Mvvm.Notification;

using Microsoft.Extensions.Logging;

using Timer = System.Timers.Timer;

namespace ELBELIA.Alta.Managers;

public sealed partial class PlotDataManager : IPlotDataStorage, IPlotDataPersistenceNotifier, IDisposable
{
    /// <summary>
    ///     Handles the completion of a PlotCollector cycle, saving the completed plot data.
    /// </summary>
    private async Task HandlePlotCompletion(CollectionEventArgs e)
    {
        // Started before the lock is awaited, so the elapsed milliseconds in the saved log cover
        // lock wait, gathering and saving together.
        Timestamp startTimestamp = new();
        // Declared outside the try so the finally block can read its observer and plot; it stays
        // null when gathering throws or returns nothing, and the log then reports observer 0.
        PlotDataBundle? bundle = null;
        PlotDataLog.GatheringPlotData(_plotLogger, e.Observer, e.FlushCycle);
        // Only gathering runs inside the lock; saving runs after the lock is released, so other
        // gatherers that share _lock do not wait for the save.
        try
        {
            // take the lock while gathering
            using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                // Gather the plot data into a bundle
                bundle = await GatherPlotData(e).ConfigureAwait(false);
            }

            // Bail if there's no bundle
            if (bundle is null)
            {
                // Returning here still runs the finally block, so the navigator still advances
                // even though nothing was saved.
                return;
            }

            // Save the bundle
            await SavePlotBundle(bundle).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Exceptions from gathering or saving end here and are not rethrown, so the finally
            // block still logs and advances the navigator.
            PlotDataLog.ErrorDuringPlotDataProcessing(_plotLogger, ex);
            await ToastNotification.ShowError(Resource.ErrorSavingPlotData).ConfigureAwait(false);
        }
        finally
        {
            // log the plot data saved
            PlotDataLog.PlotDataSaved(_plotLogger, bundle?.Observer ?? 0, startTimestamp.ElapsedMilliseconds);

            // check the navigator position
            if (bundle?.CurrentPlot != null
                && _navigatorManager.Navigator.CurrentObserverPlot != bundle.CurrentPlot)
            {
                // A mismatch is only logged; the navigator is moved on below in either case.
                PlotDataLog.NavigatorPositionMismatch(
                    _plotLogger,
                    _navigatorManager.Navigator.CurrentObserverPlot,
                    bundle.CurrentPlot);
            }

            // move to the next location
            await _navigatorManager.Navigator.MoveToNextLocation().ConfigureAwait(false);
        }
    }

    /// <summary>
    ///     Raises the <see cref="PlotDataSaved" /> event with the specified arguments.
    /// </summary>
    private async ValueTask RaisePlotDataSaved(PlotDataSavedEventArgs args)
    {
        await PlotDataSaved.InvokeAsync(this, args).ConfigureAwait(false);
    }

    /// <summary>
    ///     Gathers the <see cref="PlotValue" /> value into the map storage
    /// </summary>
    private async ValueTask SavePlotValue(
        IGeoMapStorage storage,
        PlotValue plotValue,
        PlotKey plotKey,
        List<MapSaveError> errors)
    {
        // Collect the plot data from data sources with traits into the storage
        if (plotValue is DataSourcePlotValue plotDataSource)
        {
            // Only a DataSourcePlotValue carries a captured property to save directly; any other
            // PlotValue goes straight to its dependencies, which are saved for every kind.
            await SavePlotDataSourceData(
                    storage,
                    plotDataSource.Capture.Property,
                    plotValue.Value,
                    plotKey,
                    errors)
                .ConfigureAwait(false);
        }

        // save the plot dependencies
        await SavePlotDependencies(storage, plotValue, plotKey, errors).ConfigureAwait(false);
    }

    /// <summary>
    ///     Gathers the <see cref="PlotValue" /> dependencies into the map storage
    /// </summary>
    private async ValueTask SavePlotDependencies(
        IGeoMapStorage storage,
        PlotValue plotValue,
        PlotKey plotKey,
        List<MapSaveError> errors)
    {
        // Collect the plot data from the data sources into the storage
        foreach (var dependencyPair in plotValue.DependencyValues)
        {
            // Dependencies are saved one at a time in the dictionary's order; a failing dependency
            // adds a MapSaveError and the loop goes on to the next one.
            await SavePlotDependencyData(
                    storage,
                    dependencyPair.Key,
                    dependencyPair.Value,
                    plotKey,
                    errors)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    ///     Writes the <see cref="PlotValue" /> values to the map storage for data sources with traits
    /// </summary>
    private async ValueTask SavePlotDataSourceData(
        IGeoMapStorage storage,
        IDeviceProperty property,
        object? propertyValue,
        PlotKey plotKey,
        List<MapSaveError> errors)
    {
        // A null value writes nothing and records no error.
        if (propertyValue is null)
        {
            return;
        }

        // The trait lookup and the write share one try, so a failure in either becomes a
        // MapSaveError tagged with the property; ExceptionDispatchInfo keeps the original stack
        // trace so the error can be rethrown with it.
        try
        {
            // Gets the trait for the data source
            var trait = await _templateContext.GetTraitForDataSource(property).ConfigureAwait(false);

            // Save the data from the property
            await storage.SavePlotData(
                    _plotLogger,
                    property,
                    propertyValue,
                    plotKey,
                    trait)
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // add the error to the list
            errors.Add(new(ExceptionDispatchInfo.Capture(e), property));
        }
    }

    /// <summary>
    ///     Writes the <see cref="PlotValue" /> values to the map storage for data dependencies with traits
    /// </summary>
    private async ValueTask SavePlotDependencyData(
        IGeoMapStorage storage,
        IDeviceProperty property,
        object? propertyValue,
        PlotKey plotKey,
        List<MapSaveError> errors)
    {
        // A null dependency value writes nothing and records no error.
        if (propertyValue is null)
        {
            return;
        }

        // Same flow as SavePlotDataSourceData, except that the trait is resolved as a dependency
        // trait.
        try
        {
            // Gets the trait for the data dependency
            var trait = await _templateContext.GetTraitForDependency(property).ConfigureAwait(false);

            // Save the data from the property
            await storage.SavePlotData(
                    _plotLogger,
                    property,
                    propertyValue,
                    plotKey,
                    trait)
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // add the error to the list
            errors.Add(new(ExceptionDispatchInfo.Capture(e), property));
        }
    }

    /// <summary>
    ///     Saves the contents of the <see cref="PlotDataBundle" /> to the backup log.
    /// </summary>
    private async ValueTask SavePlotBundleToBackupLog(
        PlotPosition currentPlot,
        PlotData plotData,
        PlotKey plotKey)
    {
        // Log the results to the backup log, if it's been enabled.
        var hasData 
            = plotData.AdditionalData.Count != 0 
              || plotData.Weight is not null
              || plotData.Moisture is not null
              || plotData.TestWeight is not null;
        
        // True when any of weight, moisture or test weight is set or there is additional data; for
        // example, moisture alone is enough to write a plot total.
        if (hasData)
        {
            var logger = _backupLogManager.Logger;
            // Local time at the moment of writing, not the time the plot cycle completed.
            var now = DateTime.Now;
            var converter = _mapProjectManager.MapAccess.PlotDisplayConverter;
            // The second identifier for the plot key is resolved before the entry is written,
            // since the log line includes it.
            var id2Value = await _identifierContext.GetId2Value(plotKey).ConfigureAwait(false);
            logger.LogPlotTotal(
                now,
                plotData,
                currentPlot,
                converter,
                id2Value);
        }
        else
        {
            // Plot data with nothing in it leaves only a diagnostic entry and no backup log row.
            PlotDataLog.NoPlotDataFoundWhenPlotCompleted(_plotLogger);
        }
    }

    /// <summary>
    /// Raised with InvokeAsync from RaiseSubCycleDataSaved after the map and backup log saves have
    /// been attempted.
    /// </summary>
    public event EventHandler<SubCycleDataSavedEventArgs>? SubCycleDataSaved;

    /// <summary>
    /// Raised right after SubCycleDataSaved with the same arguments, through a plain synchronous
    /// invoke.
    /// </summary>
    public event EventHandler<SubSampleDataSavedEventArgs>? SubSampleDataSaved;

    /// <summary>
    ///     Gathers the sub-cycle data into a bundle for saving.
    /// </summary>
    private async Task<SubCycleDataBundle?> GatherSubCycleData(SubCycleEventArgs e)
    {
        // Sub-cycle values are keyed as repetitive when weight is repetitive or the active
        // collector reports every trait as repetitive; the resulting RepetitiveId becomes part of
        // each storage key in SaveSubCycleBundleToMapStorage.
        var repetitive = _weightIsRepetitive 
                         || (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is ITraitRepetitionAware { AreAllTraitsRepetitive: true });
        var repetitiveId = repetitive ? RepetitiveId.Today : RepetitiveId.None;

        // Calculate the location for the sub-cycle
        var currentPlot = _navigatorManager.Navigator.GetPlotForObserver(e.Observer);
        // This is the only path that returns null; the caller turns it into an error toast that
        // names the sub-cycle.
        if (currentPlot is null)
        {
            SubCycleLog.PlotPositionNotDetermined(
                _subCycleLogger,
                e.CurrentCycle,
                e.CurrentSubCycle,
                e.Observer,
                e.FlushCycle);
            // If we don't have a current plot, we cannot gather sub-cycle data
            return null;
        }

        PlotKey plotKey = new(currentPlot);

        // Each value stays null unless its source is enabled and the aggregator returns a value
        // without throwing.
        GrainGageCycleValue? cycleWeight = null;
        GrainGageCycleValue? cycleMoisture = null;
        GrainGageCycleValue? cycleTestWeight = null;
        // Null when the active collector is not an IGrainMeasurer; the aggregator pattern below
        // then fails and the bundle holds only empty values.
        var grainMeasurer = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface as IGrainMeasurer;
        var additionalData = ImmutableList.CreateBuilder<DataSourceCycleValue>();
        try
        {
            var measurementAggregator = grainMeasurer?.GrainMeasurementAggregator;
            // Only an ISubCycleGrainMeasurementAggregator can supply per-sub-cycle values; without
            // one, a bundle with no measurements is still returned.
            if (measurementAggregator is ISubCycleGrainMeasurementAggregator aggr)
            {
                // Get the cycle-specific weight data
                if (grainMeasurer!.WeightDataSource is { IsEnabled: true })
                {
                    // Each measurement has its own try, so a weight failure still lets moisture
                    // and test weight be read.
                    try
                    {
                        cycleWeight = await aggr.GetSubCycleWeightData(e.Observer, e.CurrentCycle, e.CurrentSubCycle)
                            .ConfigureAwait(false);
                        // A null result means the aggregator had nothing for this observer, cycle
                        // and sub-cycle; it is logged, not treated as an error.
                        if (cycleWeight is null)
                        {
                            SubCycleLog.NoWeightDataFound(
                                _subCycleLogger,
                                e.CurrentCycle,
                                e.CurrentSubCycle,
                                e.Observer);
                        }
                    } 
                    catch (Exception weightEx)
                    {
                        SubCycleLog.WeightDataRetrievalError(_subCycleLogger, weightEx);
                    }
                }

                // Get the cycle-specific moisture data
                if (grainMeasurer!.MoistureDataSource is { IsEnabled: true })
                {
                    try
                    {
                        cycleMoisture = await aggr
                            .GetSubCycleMoistureData(e.Observer, e.CurrentCycle, e.CurrentSubCycle)
                            .ConfigureAwait(false);
                        if (cycleMoisture is null)
                        {
                            SubCycleLog.NoMoistureDataFound(
                                _subCycleLogger,
                                e.CurrentCycle,
                                e.CurrentSubCycle,
                                e.Observer);
                        }
                    }
                    catch (Exception moistureEx)
                    {
                        SubCycleLog.MoistureDataRetrievalError(_subCycleLogger, moistureEx);
                    }
                }

                // Get the cycle-specific test weight data
                if (grainMeasurer!.TestWeightDataSource is { IsEnabled: true })
                {
                    try
                    {
                        cycleTestWeight = await aggr
                            .GetSubCycleTestWeightData(e.Observer, e.CurrentCycle, e.CurrentSubCycle)
                            .ConfigureAwait(false);
                        if (cycleTestWeight is null)
                        {
                            SubCycleLog.NoTestWeightDataFound(
                                _subCycleLogger,
                                e.CurrentCycle,
                                e.CurrentSubCycle,
                                e.Observer);
                        }
                    }
                    catch (Exception testWeightEx)
                    {
                        SubCycleLog.TestWeightDataRetrievalError(_subCycleLogger, testWeightEx);
                    }
                }

                // Runs after the three main measurements and skips their sources, so each value
                // lands in the bundle only once.
                AddAdditionalSubCycleDataSources(e, grainMeasurer, aggr, additionalData);
            }
        }
        catch (Exception ex)
        {
            // Catches failures outside the per-measurement tries, for example from
            // AddAdditionalSubCycleDataSources; values already read are kept in the bundle.
            SubCycleLog.GatheringDataBundleError(_subCycleLogger, ex);
        }

        // Built even when every value is null and the additional list is empty; the backup log
        // step checks for that case.
        SubCycleData subCycleData
            = new(
                cycleWeight,
                cycleMoisture,
                cycleTestWeight,
                e.CurrentCycle,
                e.FlushCycle,
                e.CurrentSubCycle,
                additionalData.ToImmutable());

        return new()
        {
            PlotPosition = currentPlot,
            PlotKey = plotKey,
            RepetitiveId = repetitiveId,
            SubCycleData = subCycleData,
            Observer = e.Observer,
        };
    }

    /// <summary>
    ///     Saves the contents of the <see cref="SubCycleDataBundle" /> to the backup log.
    /// </summary>
    private async Task SaveSubCycleBundleToBackupLog(SubCycleDataBundle bundle)
    {
        var subCycleData = bundle.SubCycleData;
        var plotPosition = bundle.PlotPosition;
        var plotKey = bundle.PlotKey;

        // Log the results to the backup log, if it's been enabled.
        var hasData 
            = subCycleData.AdditionalData.Count != 0 
              || subCycleData.Weight is not null
              || subCycleData.Moisture is not null
              || subCycleData.TestWeight is not null;
        // For example, when weight, moisture and test weight are all null and there is no
        // additional data, only the sub-cycle number is logged and no backup row is written.
        if (!hasData)
        {
            SubCycleLog.NoSubCycleDataFound(_subCycleLogger, subCycleData.SubCycleNumber);
            return;
        }
        var logger = _backupLogManager.Logger;
        // Local time at the moment of writing, not the time the sub-cycle completed.
        var now = DateTime.Now;
        var cycleNumber = subCycleData.CycleNumber;
        var converter = _mapProjectManager.MapAccess.PlotDisplayConverter;
        var id2Value = await _identifierContext.GetId2Value(plotKey).ConfigureAwait(false);
        logger.LogCycle(
            now,
            subCycleData,
            cycleNumber,
            plotPosition,
            converter,
            id2Value);
    }

    /// <summary>
    ///     Handles the completion of a sub-cycle, saving the sub-cycle data.
    /// </summary>
    private async void OnSubCycleCompleted(object? sender, SubCycleEventArgs e)
    {
        // bail if the map storage isn't loaded
        if (!_mapProjectManager.MapAccess.IsLoaded)
        {
            // Returns before anything is gathered, so no toast is shown and no save events are
            // raised.
            SubCycleLog.StorageNotLoaded(_subCycleLogger);
            return;
        }

        // If we don't collect sub-cycle data, we bail
        if (_currentCollector is ISubCycleDevice
            {
                // Only a collector that implements ISubCycleDevice is checked: MaxSubCycleCount 1
                // returns here, while 3 continues; a collector without that interface always
                // continues.
                MaxSubCycleCount: <= 1,
            })
                return;
        
        SubCycleLog.GatheringSubCycleData(
            _subCycleLogger,
            e.CurrentCycle,
            e.CurrentSubCycle,
            e.Observer,
            e.FlushCycle);


        // The gather-and-save work runs as the callback handed to e.HandleAsync.
        await e.HandleAsync(
                async () =>
                {
                    Timestamp startTimestamp = new();
                    SubCycleDataBundle? bundle = null;
                    // As with plot completion, gathering holds _lock and the save runs after the
                    // lock is released.
                    try
                    {
                        // take the lock while gathering
                        using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
                        {
                            // Gather the sub-cycle data into a bundle
                            bundle = await GatherSubCycleData(e).ConfigureAwait(false);
                        }

                        // Bail if there's no bundle
                        if (bundle is null)
                        {
                            // Unlike plot completion, a missing bundle is reported to the user,
                            // with the sub-cycle number formatted into the message.
                            await ToastNotification.ShowError(
                                    string.Format(Resource.PlotDataManager_No_data_was_available_for_sub_cycle__0_, e.CurrentSubCycle))
                                .ConfigureAwait(false);
                            return;
                        }

                        // Save the bundle
                        await SaveSubCycleBundle(bundle).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and shown as a toast, and the finally block still
                        // writes the timing entry.
                        SubCycleLog.SubCycleDataProcessingError(_subCycleLogger, ex);
                        await ToastNotification.ShowError(Resource.ErrorSavingSubCycleData).ConfigureAwait(false);
                    }
                    finally
                    {
                        // The bundle fields are null in this log entry when gathering failed or
                        // found no plot.
                        SubCycleLog.SubCycleDataSaved(
                            _subCycleLogger,
                            bundle?.SubCycleData.CycleNumber,
                            bundle?.SubCycleData.SubCycleNumber,
                            bundle?.Observer,
                            bundle?.SubCycleData.IsFlush,
                            startTimestamp.ElapsedMilliseconds);
                    }
                })
            .ConfigureAwait(false);
    }

    /// <summary>
    ///     Saves the <see cref="SubCycleDataBundle" /> to the backup and plot logs, as well as updating the map storage.
    /// </summary>
    private async Task SaveSubCycleBundle(SubCycleDataBundle bundle)
    {
        // start processing the two potentially long running operations in parallel
        var saveToMapTask = Task.Run(
            async () =>
            {
                // Each parallel task catches its own failure and shows its own toast, so one
                // target failing does not cancel the other.
                try
                {
                    await SaveSubCycleBundleToMapStorage(bundle).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    SubCycleLog.SaveToMapError(_subCycleLogger, ex);
                    await ToastNotification.ShowError(Resource.ErrorSavingSubCycleDataToMap).ConfigureAwait(false);
                }
            });

        var saveToBackupLogTask = Task.Run(
            async () =>
            {
                try
                {
                    await SaveSubCycleBundleToBackupLog(bundle).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    SubCycleLog.SaveToBackupLogError(_subCycleLogger, ex);
                    await ToastNotification.ShowError(Resource.ErrorSavingSubCycleDataToBackupLog).ConfigureAwait(false);
                }
            });

        // wait until both tasks are done
        try
        {
            // The tasks handle their own errors, so this catch only sees failures that escape
            // those handlers.
            await Task.WhenAll(saveToMapTask, saveToBackupLogTask).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            SubCycleLog.SubCycleDataSavingError(_subCycleLogger, e);
        }

        // notify the sub-cycle data is saved
        try
        {
            // Runs even if both saves failed, because their errors are caught above; the position
            // is derived from the plot's range and row.
            var dataPosition = await DataPositionHelper
                .GetDataPosition(
                    bundle.PlotPosition.Range,
                    bundle.PlotPosition.Row,
                    _mapProjectManager.MapAccess,
                    _identifierContext,
                    _navigatorManager.Navigator)
                .ConfigureAwait(false);

            // The saved event carries the whole SubCycleData along with its cycle, sub-cycle and
            // flush values.
            await RaiseSubCycleDataSaved(new(
                    dataPosition,
                    bundle.Observer,
                    bundle.SubCycleData.CycleNumber,
                    bundle.SubCycleData.SubCycleNumber,
                    bundle.SubCycleData.IsFlush,
                    bundle.SubCycleData))
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // A failure to compute the position or to notify is logged and shown as a toast, not
            // rethrown.
            SubCycleLog.PropagateCycleDataError(_subCycleLogger, e);
            await ToastNotification.ShowError(Resource.ErrorNotifyingSubCycleDataSaved).ConfigureAwait(false);
        }
    }

    /// <summary>
    ///     Saves the <see cref="SubCycleDataBundle" /> to the map storage.
    /// </summary>
    private Task SaveSubCycleBundleToMapStorage(
        SubCycleDataBundle bundle) =>
        SaveToMapWithResilience(
            async storage =>
            {
                // Collects per-property dependency and additional-data failures; it becomes the
                // callback's result for SaveToMapWithResilience.
                List<MapSaveError> errors = [];
                // Collect the weight data, if present.
                if (bundle.SubCycleData.Weight is not null)
                {
                    // Each main value is stored under a key made of its name, the RepetitiveId and
                    // the PlotKey, for the given cycle and sub-cycle.
                    SubCycleLog.SavingSubCycleData(
                        _subCycleLogger,
                        bundle.SubCycleData.Weight.GrainGageValue,
                        "Weight",
                        bundle.PlotKey,
                        bundle.SubCycleData.CycleNumber,
                        bundle.SubCycleData.SubCycleNumber,
                        bundle.RepetitiveId);
                    // This call is not wrapped in a try here, so a failure leaves the callback
                    // instead of being added to errors.
                    await storage.SaveSubCycleData(
                            bundle.SubCycleData.Weight.GrainGageValue,
                            new("Weight", bundle.RepetitiveId, bundle.PlotKey),
                            bundle.SubCycleData.CycleNumber,
                            bundle.SubCycleData.SubCycleNumber)
                        .ConfigureAwait(false);
                    
                    // Saves the values that depend on the weight reading, for the same plot, cycle
                    // and sub-cycle.
                    await SaveSubCycleDependencies(
                            storage,
                            bundle.SubCycleData.Weight,
                            bundle.PlotKey,
                            bundle.SubCycleData.CycleNumber,
                            bundle.SubCycleData.SubCycleNumber,
                            errors)
                        .ConfigureAwait(false);
                }

                // Collect the moisture data, if present.
                if (bundle.SubCycleData.Moisture is not null)
                {
                    // Same pattern as weight, keyed under "Moisture".
                    SubCycleLog.SavingSubCycleData(
                        _subCycleLogger,
                        bundle.SubCycleData.Moisture.GrainGageValue,
                        "Moisture",
                        bundle.PlotKey,
                        bundle.SubCycleData.CycleNumber,
                        bundle.SubCycleData.SubCycleNumber,
                        bundle.RepetitiveId);
                    await storage.SaveSubCycleData(
                            bundle.SubCycleData.Moisture.GrainGageValue,
                            new("Moisture", bundle.RepetitiveId, bundle.PlotKey),
                            bundle.SubCycleData.CycleNumber,
                            bundle.SubCycleData.SubCycleNumber)
                        .ConfigureAwait(false);
                    
                    // Saves the values that depend on the moisture reading.
                    await SaveSubCycleDependencies(
                            storage,
                            bundle.SubCycleData.Moisture,
                            bundle.PlotKey,
                            bundle.SubCycleData.CycleNumber,
                            bundle.SubCycleData.SubCycleNumber,
                            errors)
                        .ConfigureAwait(false);
                }

                // Collect the testWeight data, if present.
                if (bundle.SubCycleData.TestWeight is not null)
                {
                    // Same pattern as weight, keyed under "TestWeight".
                    SubCycleLog.SavingSubCycleData(
                        _subCycleLogger,
                        bundle.SubCycleData.TestWeight.GrainGageValue,
                        "TestWeight",
                        bundle.PlotKey,
                        bundle.SubCycleData.CycleNumber,
                        bundle.SubCycleData.SubCycleNumber,
                        bundle.RepetitiveId);
                    await storage.SaveSubCycleData(
                            bundle.SubCycleData.TestWeight.GrainGageValue,
                            new("TestWeight", bundle.RepetitiveId, bundle.PlotKey),
                            bundle.SubCycleData.CycleNumber,
                            bundle.SubCycleData.SubCycleNumber)
                        .ConfigureAwait(false);
                    
                    // Saves the values that depend on the test weight reading.
                    await SaveSubCycleDependencies(
                            storage,
                            bundle.SubCycleData.TestWeight,
                            bundle.PlotKey,
                            bundle.SubCycleData.CycleNumber,
                            bundle.SubCycleData.SubCycleNumber,
                            errors)
                        .ConfigureAwait(false);
                }

                // Collect any additional data
                foreach (var data in bundle.SubCycleData.AdditionalData)
                {
                    // Additional values are saved one at a time, in the order
                    // AddAdditionalSubCycleDataSources added them.
                    await SaveSubCycleValue(
                            storage,
                            data,
                            bundle.PlotKey,
                            bundle.SubCycleData.CycleNumber,
                            bundle.SubCycleData.SubCycleNumber,
                            errors)
                        .ConfigureAwait(false);
                }

                return errors;
            });

    /// <summary>
    ///     Raises the <see cref="SubCycleDataSaved" /> event with the specified arguments.
    /// </summary>
    private async Task RaiseSubCycleDataSaved(SubCycleDataSavedEventArgs e)
    {
        // Subscribers to SubCycleDataSaved are awaited first; SubSampleDataSaved is then raised
        // only if it has subscribers.
        await SubCycleDataSaved.InvokeAsync(this, e).ConfigureAwait(false);
        SubSampleDataSaved?.Invoke(this, e);
    }

    /// <summary>
    ///     Adds additional sub-cycle data sources to the bundle, if the collector supports it.
    /// </summary>
    private void AddAdditionalSubCycleDataSources(
        SubCycleEventArgs e,
        IGrainMeasurer? grainMeasurer,
        ISubCycleGrainMeasurementAggregator? grainMeasurementAggregator,
        ImmutableList<DataSourceCycleValue>.Builder additionalData)
    {
        // append analog and input data, if we have them.
        var collector = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface;
        // Walks every data source of the active collector, not only the ones a grain measurer
        // exposes.
        foreach (var dataSource in collector.DataSources)
        {
            // skip the data sources we've already retrieved
            if (Equals(dataSource, grainMeasurer!.WeightDataSource)
                || Equals(dataSource, grainMeasurer.MoistureDataSource)
                || Equals(dataSource, grainMeasurer.TestWeightDataSource))
            {
                continue;
            }

            try
            {
                // Reads the value for the same observer and sub-cycle, as sub-cycle data.
                var value = grainMeasurementAggregator!.GetValue(dataSource, e.Observer,
                    GrainGageDataType.SubCycle, e.CurrentSubCycle);
                // A source with no value is left out, and its dependencies are not queried.
                if (value is null)
                {
                    continue;
                }

                // make a builder for the dependent values.
                var dependenciesBuilder =
                    ImmutableDictionary.CreateBuilder<DevicePropertyIdentifier, DevicePropertyValueCapture>();
                // A null Dependencies list leaves the dependency dictionary empty while the source
                // itself is still added.
                dataSource.Dependencies?
                    .ForEach(
                        t =>
                        {
                            try
                            {
                                var dependentValue =
                                    grainMeasurementAggregator!.GetValue(t, e.Observer,
                                        GrainGageDataType.SubCycle, e.CurrentSubCycle);
                                // A dependency with no value is left out of the dictionary.
                                if (dependentValue is null)
                                {
                                    return;
                                }

                                // TryAdd keeps the first value when two dependencies share an
                                // identifier.
                                dependenciesBuilder.TryAdd(t.GetId(), new(t, dependentValue));
                            }
                            catch (Exception ex)
                            {
                                // A failing dependency is only logged; its data source is still
                                // added without it.
                                SubCycleLog.DependencyDataRetrievalError(_subCycleLogger, ex, t.Name, dataSource.Name);
                            }
                        });

                // The dictionary is cast to IReadOnlyDictionary for the value's constructor.
                additionalData.Add(new(new(dataSource, value),
                    (IReadOnlyDictionary<DevicePropertyIdentifier, DevicePropertyValueCapture>) dependenciesBuilder.ToImmutable()));
            }
            catch (Exception ex)
            {
                // A failure reading the source's own value leaves that source out; the loop moves
                // on to the next source.
                SubCycleLog.PropertyDataRetrievalError(_subCycleLogger, ex, dataSource.Name);
            }
        }
    }
}
