/*
 * Gathers plot-level and per-cycle data when devices report collection events, and saves completed
 * plot data to map storage and a backup log. Both plot-completion handlers ignore senders that are
 * not devices and calls that arrive while the map is not loaded; otherwise they pass the event to
 * HandlePlotCompletion through the event args' HandleAsync. GatherPlotData resolves the observer's
 * plot, seeds a shared builder with the harvest session id and calls GatherDevicePlotData. That
 * method reads every enabled device and, when the active collector measures grain, hands off to
 * GatherGrainGagePlotData for weight, moisture and test weight. SavePlotBundle writes to map
 * storage and the backup log in parallel, then builds the saved notification. GatherCycleData is
 * the per-cycle counterpart and also corrects the plot's observer assignment in storage.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using DorneBex.Core;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Mvvm.Notification;
using Microsoft.Extensions.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;

namespace ELBELIA.Alta.Managers;

public sealed partial class PlotDataManager : IDisposable, IPlotDataStorage, IPlotDataPersistenceNotifier
{
    /// <summary>
    /// Event for saved-plot notifications; SavePlotBundle builds its PlotDataSavedEventArgs after
    /// both save attempts have finished, whether or not they succeeded.
    /// </summary>
    public event EventHandler<PlotDataSavedEventArgs>?  PlotDataSaved;

    /// <summary>
    /// Saves the device datasource data for the provided datasource and plot key
    /// </summary>
    /// <param name="property">The datasource for which to save data</param>
    /// <param name="propertyValue">The value to save</param>
    /// <param name="plotKey">The plot key to save data for</param>
    /// <returns></returns>
    ValueTask IPlotDataStorage.SavePlotDataSourceData(IDeviceProperty property, object propertyValue, PlotKey plotKey) => 
        SavePlotDataSourceData(_mapProjectManager.MapAccess.CachedStorage, property, propertyValue, plotKey, new List<MapSaveError>());

    /// <summary>
    /// Returns null only when the observer has no plot; in every other case it returns a bundle,
    /// even when expected values are missing or the stored observer differs, so callers must handle
    /// partial data.
    /// </summary>
    private async Task<PlotDataBundle?> GatherPlotData(CollectionEventArgs e)
    {
        // Chooses the storage slot for repetitive traits, e.g. _weightIsRepetitive true, or an
        // active collector reporting AreAllTraitsRepetitive, gives RepetitiveId.Today, otherwise
        // None; the same id drives the observer lookup, the sequence lookup and the trait keys
        // written on save.
        var repetitiveId = _weightIsRepetitive || (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is ITraitRepetitionAware {AreAllTraitsRepetitive: true}) ? RepetitiveId.Today : RepetitiveId.None;

        // Get position data for the plot.
        var currentPlot = _navigatorManager.Navigator.GetPlotForObserver(e.Observer);
        if (currentPlot is null)
        {
            // Without a plot there is no PlotKey to read device values against, so nothing is
            // gathered for this event.
            PlotDataLog.PlotCompletedObserverNotDetermined(_plotLogger, e.Observer);
            return null;
        }

        // The key supplies PlotRange and PlotRow to every device GetPlotValue call and keys all
        // later storage reads and writes.
        var plotKey = new PlotKey(currentPlot);

        var collector = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface;
        // One builder is shared down the call chain: the session id goes in first,
        // GatherDevicePlotData appends device values, and GatherGrainGagePlotData appends the
        // collector's own values before freezing it.
        var additionalData = ImmutableList.CreateBuilder<DataSourcePlotValue>();

        // Add sessionId to additional data if available
        var sessionId = _harvestSessionProvider.GetCurrentSessionId();
        // A blank session id or a missing session data source adds nothing, so plots gathered
        // outside a session carry no session value.
        if (!string.IsNullOrWhiteSpace(sessionId) && _harvestSessionProvider.SessionIdDataSource is not null)
        {
            // The session id is captured with no dependency values attached, unlike device
            // readings, which carry the dependencies returned by GetPlotValue.
            additionalData.Add(DataSourcePlotValue.WithoutDependencies(new DevicePropertyValueCapture(
                _harvestSessionProvider.SessionIdDataSource,
                sessionId)));
        }

        // When the active collector is not a grain measurer, the returned Weight, Moisture and
        // TestWeight are all null, which affects the warnings below.
        var plotData = await GatherDevicePlotData(collector, _pluginAccessor.AllEnabledDeviceInterfaces, additionalData, plotKey, e).ConfigureAwait(false);

        // Verify that the observer attribute matches what we collected the plot data for
        var observerForCurrentPlot = await _mapProjectManager.MapAccess.CachedStorage.GetObserverForPlot(plotKey, repetitiveId).ConfigureAwait(false);
        // A mismatch is only logged here; the bundle is still returned and saved for e.Observer.
        // The cycle path instead writes the observer back to storage.
        if (observerForCurrentPlot != e.Observer)
        {
            // This is really not expected and indicates something wrong with the plot data gathering code.
            PlotDataLog.PlotPositionNotDetermined(_plotLogger, e.Observer);
        }

        // See if we've already collected a plot data at this position for this technique
        // We only needed to determine this for comment purposes on the plot data notification dialog to see if we're adding data or replacing existing data
        var sequenceForCurrentPlot = await _mapProjectManager.MapAccess.CachedStorage.GetSequenceNumber(plotKey, NavigationOrder.Sequence, repetitiveId).ConfigureAwait(false);
        // Read before the save path calls SetSequenceNumber, so it reflects whether this plot and
        // repetitive id already had data before this save.
        var overwrite = sequenceForCurrentPlot.HasValue;

        // Notify if not getting data from a configured datasource
        if (_moistureEnabled && plotData.Moisture is null)
        {
            // The warning fires whenever moisture is enabled and missing, including when the
            // collector is not a grain measurer and moisture can never be gathered; gathering
            // still continues.
            PlotDataLog.MoistureDataExpectedButNotReceived(_plotLogger);
            await ToastNotification.ShowError(ELBELIA.Alta.Properties.Resource.DatasourceAggregator_OnPlotCompleted_Moisture_data_was_expected_but_was_not_received).ConfigureAwait(false);
        }

        if (_testWeightEnabled && plotData.TestWeight is null)
        {
            // Same rule as moisture: an enabled test weight that came back null only produces a
            // log entry and a toast.
            PlotDataLog.TestWeightDataExpectedButNotReceived(_plotLogger);
            await ToastNotification.ShowError(ELBELIA.Alta.Properties.Resource.DatasourceAggregator_OnPlotCompleted_TestWeight_data_was_expected_but_was_not_received).ConfigureAwait(false);
        }

        if (plotData.Weight is null && collector is IGrainMeasurer)
        {
            // Weight is checked only for grain-measuring collectors, because other collectors
            // never produce a weight value.
            PlotDataLog.WeightDataExpectedButNotReceived(_plotLogger);
            await ToastNotification.ShowError(ELBELIA.Alta.Properties.Resource.DatasourceAggregator_OnPlotCompleted_Weight_data_was_expected_but_was_not_received).ConfigureAwait(false);
        }

        // Overwrite and Observer travel with the bundle so the saved notification can report them
        // after storage has already changed the sequence state.
        return new PlotDataBundle
        {
            CurrentPlot = currentPlot,
            PlotKey = plotKey,
            RepetitiveId = repetitiveId,
            PlotData = plotData,
            Overwrite = overwrite,
            Observer = e.Observer
        };
    }

    /// <summary>
    /// Runs after GatherDevicePlotData and returns the final PlotData, freezing the shared builder
    /// with the collector's own non-grain values appended.
    /// </summary>
    private async ValueTask<PlotData> GatherGrainGagePlotData(IGrainMeasurer grainMeasurer, ImmutableList<DataSourcePlotValue>.Builder dataMap, PlotKey plotKey, CollectionEventArgs args)
    {
        // The caller always passes a collector that is already an IPlotCollector, so in that path
        // this guard only yields PlotData.Empty for other callers.
        if (grainMeasurer is not IPlotCollector collector)
        {
            // Is not a grain gage at all, no values to return
            return PlotData.Empty;
        }
        
        // Get final data values
        GrainGagePlotValue? plotWeight = null;
        // A disabled or absent weight source leaves the value null. An aggregator exception is
        // logged and also leaves it null, so one failing reading does not abort the others.
        if (grainMeasurer.WeightDataSource is {IsEnabled: true})
        {
            try
            {
                plotWeight = await grainMeasurer.GrainMeasurementAggregator.GetTotalWeight(args.Observer).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                PlotDataLog.PlotTotalWeightDataCouldNotBeRetrieved(_plotLogger, ex);
            }
        }

        GrainGagePlotValue? plotMoisture = null;
        if (grainMeasurer.MoistureDataSource is {IsEnabled: true})
        {
            try
            {
                // In Flush mode the aggregator receives FlushesDuringStrip as its second argument,
                // e.g. a mode of Flush with FlushesDuringStrip 2 passes 2; any other mode passes
                // 0.
                plotMoisture = await grainMeasurer.GrainMeasurementAggregator.GetAverageMoisture(args.Observer, collector.CollectionMode == CollectionMode.Flush ? grainMeasurer.FlushesDuringStrip : 0).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                PlotDataLog.PlotAverageMoistureDataCouldNotBeRetrieved(_plotLogger, ex);
            }
        }

        GrainGagePlotValue? plotTestWeight = null;
        // Test weight follows the same pattern as moisture, including the Flush-mode argument.
        if (grainMeasurer.TestWeightDataSource is {IsEnabled: true})
        {
            try
            {
                plotTestWeight = await grainMeasurer.GrainMeasurementAggregator.GetAverageTestWeight(args.Observer, collector.CollectionMode == CollectionMode.Flush ? grainMeasurer.FlushesDuringStrip : 0).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                PlotDataLog.PlotAverageTestWeightDataCouldNotBeRetrieved(_plotLogger, ex);
            }
        }

        // Store additional data values
        foreach (var prop in collector.DataSources.Where(d => d.IsEnabled))
        {
            // The three grain sources are already held in typed fields, so they are skipped here
            // to avoid storing them twice. Only enabled sources reach this point.
            if (prop != grainMeasurer.WeightDataSource && prop != grainMeasurer.MoistureDataSource && prop != grainMeasurer.TestWeightDataSource)
            {
                try
                {
                    // GatherDevicePlotData skips the grain-measuring collector, so this is where
                    // that collector's other data sources are read.
                    var value = collector.GetPlotValue(prop, args.Observer, args.CompletedCycles, plotKey.PlotRange, plotKey.PlotRow);
                    if (value is not null)
                    {
                        // Null readings are dropped; a reading is stored together with its
                        // dependency values so they can be saved alongside it.
                        dataMap.Add(new DataSourcePlotValue(new DevicePropertyValueCapture(prop, value.Value), value.DependencyValues));
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one property is logged under its name and the loop moves on to
                    // the next property.
                    PlotDataLog.ErrorCapturingDataForProperty(_plotLogger, ex, prop.Name);
                }
            }
        }

        // Update plotData
        return new PlotData(plotWeight, plotMoisture, plotTestWeight, dataMap.ToImmutable());
    }

    /// <summary>
    /// Decides which devices to read. A grain-measuring collector is left out of the loop and
    /// delegated to GatherGrainGagePlotData; any other collector is unioned into the device list.
    /// </summary>
    private async ValueTask<PlotData> GatherDevicePlotData(IPlotCollector plotCollector, IList<IDevice> allEnabledDevices, ImmutableList<DataSourcePlotValue>.Builder additionalDataBuilder, PlotKey plotKey, CollectionEventArgs args)
    {
        // Get namespaced values from each datasource on each device
        var collector = plotCollector as IGrainMeasurer;
        // Union removes duplicates, so a non-grain collector that is also an enabled device is
        // read only once.
        foreach (var device in collector is null ? allEnabledDevices.Union(new[]{plotCollector}) : allEnabledDevices)
        {
            // When collector is null this comparison is always true, so every device in the set is
            // read.
            if (device != collector)
            {
                // Unlike GatherGrainGagePlotData, this loop reads every data source without
                // filtering on IsEnabled.
                foreach (var prop in device.DataSources)
                {
                    // Ignore grain gage datasources on grain gages; those will not have been tracked by the bridge and won't be retrievable; they're processed separately
                    if (collector is null || (prop != collector.WeightDataSource && prop != collector.MoistureDataSource && prop != collector.TestWeightDataSource))
                    {
                        try
                        {
                            // Each reading is taken for the observer, its completed cycles and the
                            // plot's range and row; a null result adds nothing.
                            var value = device.GetPlotValue(prop, args.Observer, args.CompletedCycles, plotKey.PlotRange, plotKey.PlotRow);
                            if (value is not null)
                            {
                                additionalDataBuilder.Add(new DataSourcePlotValue(new DevicePropertyValueCapture(prop, value.Value), value.DependencyValues));
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged with the property name and the loop
                            // continues, so one bad data source does not lose the others.
                            PlotDataLog.ErrorCapturingDataForProperty(_plotLogger, ex, prop.Name);
                        }
                    }
                }
            }
        }

        // Without a grain measurer the typed grain values are null and only the additional data is
        // returned.
        return collector is not null ? await GatherGrainGagePlotData(collector, additionalDataBuilder, plotKey, args).ConfigureAwait(false) : new PlotData(null, null, null, additionalDataBuilder.ToImmutable());
    }

    /// <summary>
    /// Turns a missing or NaN grain value into 0 before it is logged and stored, e.g. a NaN weight
    /// is saved as 0, while a valid 12.5 passes through unchanged.
    /// </summary>
    private double GetAdjustedPlotValue(GrainGagePlotValue? value)
    {
        if (value is null || double.IsNaN(value.GrainGageValue))
        {
            return 0;
        }

        return value.GrainGageValue;
    }

    /// <summary>
    /// async void event handler; anything thrown after the first await cannot reach the event
    /// source, so the work is routed through e.HandleAsync.
    /// </summary>
    private async void OnPlotCollectorPlotCompleted(object? sender, CollectionEventArgs e)
    {
        if (sender is not IDevice)
        {
            return;
        }
        // If the map is not loaded the completion is only logged and no plot data is kept.
        if (!_mapProjectManager.MapAccess.IsLoaded)
        {
            PlotDataLog.StorageNotLoadedWhenPlotCompleted(_plotLogger);
            return;
        }
        await e.HandleAsync(async () => await HandlePlotCompletion(e).ConfigureAwait(false)).ConfigureAwait(false);
    }

    /// <summary>
    /// Both save targets run independently, each catching, logging and toasting its own failure,
    /// and the saved notification is attempted after both finish, even when one of them failed.
    /// </summary>
    private async Task SavePlotBundle(PlotDataBundle bundle)
    {
        // Task.Run moves the map write onto the thread pool so it runs alongside the backup-log
        // write rather than after it.
        var storageTask = Task.Run(async () =>
        {
            try
            {
                await SavePlotBundleToMapStorage(bundle).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                PlotDataLog.ErrorSavingPlotDataToMap(_plotLogger, ex);
                await ToastNotification.ShowError(ELBELIA.Alta.Properties.Resource.ErrorSavingPlotDataToMap).ConfigureAwait(false);
            }
        });
        var backupTask = Task.Run(async () =>
        {
            try
            {
                // The backup log receives the plot, data and key, but not the repetitive id or
                // overwrite flag.
                await SavePlotBundleToBackupLog(bundle.CurrentPlot, bundle.PlotData, bundle.PlotKey).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                PlotDataLog.ErrorSavingPlotDataToBackupLog(_plotLogger, ex);
                await ToastNotification.ShowError(ELBELIA.Alta.Properties.Resource.ErrorSavingPlotDataToBackupLog).ConfigureAwait(false);
            }
        });

        try
        {
            // Both tasks catch their own exceptions, so this outer catch only logs anything that
            // still escapes them.
            await Task.WhenAll(storageTask, backupTask).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            PlotDataLog.ErrorDuringPlotDataSaving(_plotLogger, ex);
        }

        try
        {
            // Notify that plot was saved successfully
            var dataPosition = await DataPositionHelper.GetDataPosition(bundle.CurrentPlot.Range, bundle.CurrentPlot.Row, _mapProjectManager.MapAccess, _identifierContext, _navigatorManager.Navigator).ConfigureAwait(false);
            await RaisePlotDataSaved(new PlotDataSavedEventArgs(dataPosition, bundle.Observer, bundle.Overwrite, bundle.PlotData)).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A failure while building the position or raising the event is logged and toasted;
            // the data already written is not rolled back.
            PlotDataLog.ErrorPropagatingSavedSubCycleData(_plotLogger, ex);
            await ToastNotification.ShowError(ELBELIA.Alta.Properties.Resource.ErrorNotifyingPlotDataSaved).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Writes are ordered: weight, moisture, test weight, each followed by its dependencies, then
    /// the additional values, and finally the sequence number, so the sequence reflects a plot
    /// whose values have already been written.
    /// </summary>
    private Task SavePlotBundleToMapStorage(PlotDataBundle bundle)
    {
        return SaveToMapWithResilience(async (storage) =>
        {
            // Collects per-property failures from the dependency and value helpers so the
            // remaining values can still be saved; the list is returned to
            // SaveToMapWithResilience.
            var errors = new List<MapSaveError>();

            if (bundle.PlotData.Weight is not null)
            {
                PlotDataLog.SavingPlotData(_plotLogger, GetAdjustedPlotValue(bundle.PlotData.Weight), "Weight", bundle.PlotKey, bundle.RepetitiveId);
                // Each grain value is stored under a TraitDataKey built from the trait name, the
                // bundle's repetitive id and the plot key.
                await storage.SavePlotData(GetAdjustedPlotValue(bundle.PlotData.Weight), new TraitDataKey("Weight", bundle.RepetitiveId, bundle.PlotKey)).ConfigureAwait(false);
                await SavePlotDependencies(storage, bundle.PlotData.Weight, bundle.PlotKey, errors).ConfigureAwait(false);
            }

            if (bundle.PlotData.Moisture is not null)
            {
                PlotDataLog.SavingPlotData(_plotLogger, GetAdjustedPlotValue(bundle.PlotData.Moisture), "Moisture", bundle.PlotKey, bundle.RepetitiveId);
                await storage.SavePlotData(GetAdjustedPlotValue(bundle.PlotData.Moisture), new TraitDataKey("Moisture", bundle.RepetitiveId, bundle.PlotKey)).ConfigureAwait(false);
                await SavePlotDependencies(storage, bundle.PlotData.Moisture, bundle.PlotKey, errors).ConfigureAwait(false);
            }

            if (bundle.PlotData.TestWeight is not null)
            {
                PlotDataLog.SavingPlotData(_plotLogger, GetAdjustedPlotValue(bundle.PlotData.TestWeight), "TestWeight", bundle.PlotKey, bundle.RepetitiveId);
                await storage.SavePlotData(GetAdjustedPlotValue(bundle.PlotData.TestWeight), new TraitDataKey("TestWeight", bundle.RepetitiveId, bundle.PlotKey)).ConfigureAwait(false);
                await SavePlotDependencies(storage, bundle.PlotData.TestWeight, bundle.PlotKey, errors).ConfigureAwait(false);
            }

            foreach (var addlVal in bundle.PlotData.AdditionalData)
            {
                await SavePlotValue(storage, addlVal, bundle.PlotKey, errors).ConfigureAwait(false);
            }

            // Finally, increment the sequence number to account for the just added plot
            await storage.SetSequenceNumber(bundle.PlotKey, NavigationOrder.Sequence, bundle.RepetitiveId).ConfigureAwait(false);
            
            // Failures collected in the list are returned rather than thrown, so the writes inside
            // the callback are not cut short by one failing property.
            return errors;
        });
    }

    /// <summary>
    /// Each dependency entry is saved through SaveCycleDependencyData, which records failures in
    /// errors instead of throwing, so the loop always visits every entry.
    /// </summary>
    private async Task SaveCycleDependencies(IGeoMapStorage storage, CycleValue cycleValue, PlotKey plotKey, int cycleNumber, List<MapSaveError> errors)
    {
        foreach (var depValue in cycleValue.DependencyValues)
        {
            await SaveCycleDependencyData(storage, depValue.Key, depValue.Value, plotKey, cycleNumber, errors).ConfigureAwait(false);
        }
    }

    private async Task RaiseCycleDataSaved(CycleDataSavedEventArgs args)
    {
        // Awaits the subscribers through InvokeAsync so callers can wait for them to finish.
        await CycleDataSaved.InvokeAsync(this, args).ConfigureAwait(false);
    }

    private async Task SaveCycleBundleToBackupLog(CycleDataBundle bundle)
    {
        var cycleData = bundle.CycleData;
        var cyclePosition = bundle.PlotPosition;
        var plotKey = bundle.PlotKey;
        // A cycle counts as having data if any grain value is present or at least one additional
        // value exists, e.g. null grain values with one additional value are still logged.
        var hasAnyData = cycleData.AdditionalData.Count > 0 || cycleData.Weight is not null || cycleData.Moisture is not null || cycleData.TestWeight is not null;

        if (hasAnyData)
        {
            // Entries are stamped with local time and include the plot's Id2 value, which is
            // fetched from the identifier context for this plot key.
            _backupLogManager.Logger.LogCycle(DateTime.Now, cycleData, cycleData.CycleNumber, cyclePosition, _mapProjectManager.MapAccess.PlotDisplayConverter,
                await _identifierContext.GetId2Value(plotKey).ConfigureAwait(false));
        }
        else
        {
            CycleDataLog.NoCycleDataFound(_cycleLogger, bundle.CycleData.CycleNumber);
        }
    }

    /// <summary>
    /// The trait lookup also sits inside the try, so a failure there is recorded against the
    /// property just like a failed save.
    /// </summary>
    private async Task SaveCycleDependencyData(IGeoMapStorage storage, IDeviceProperty property, object propertyValue, PlotKey plotKey, int cycleNumber, List<MapSaveError> errors)
    {
        try
        {
            await storage.SaveCyclePropertyData(_cycleLogger, property, propertyValue, plotKey, cycleNumber, await _templateContext.GetTraitForDependency(property).ConfigureAwait(false)).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // ExceptionDispatchInfo keeps the original stack trace with the error for whoever
            // consumes the list.
            errors.Add(new MapSaveError(ExceptionDispatchInfo.Capture(e), property));
        }
    }

    /// <summary>
    /// Returns null only when the observer has no plot; grain and device values that fail or come
    /// back null are logged and left out of the CycleData.
    /// </summary>
    private async Task<CycleDataBundle?> GatherCycleData(CollectionEventArgs e)
    {
        var additionalData = ImmutableList.CreateBuilder<DataSourceCycleValue>();
        // Uses the same repetitive-id rule as GatherPlotData, so plot and cycle data for one plot
        // resolve to the same storage slot.
        var repetitiveId = _weightIsRepetitive || (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is ITraitRepetitionAware {AreAllTraitsRepetitive: true}) ? RepetitiveId.Today : RepetitiveId.None;

        var currentPlotPosition = _navigatorManager.Navigator.GetPlotForObserver(e.Observer);
        if (currentPlotPosition is null)
        {
            // The log records the observer together with the current and flush cycle numbers,
            // which helps trace which cycle was dropped.
            CycleDataLog.NoPlotPositionFound(_cycleLogger, e.Observer, e.CurrentCycle, e.FlushCycle);
            return null;
        }

        var plotKey = new PlotKey(currentPlotPosition);

        // Look for grain datasources
        GrainGageCycleValue? cycleWeight = null;
        GrainGageCycleValue? cycleMoisture = null;
        GrainGageCycleValue? cycleTestWeight = null;
        var grainMeasurer = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface as IGrainMeasurer;
        // Grain cycle values are read only when the active collector measures grain, and every
        // request is made for e.CurrentCycle.
        if (grainMeasurer is not null)
        {
            if (grainMeasurer.WeightDataSource is {IsEnabled: true})
            {
                try
                {
                    cycleWeight = await grainMeasurer.GrainMeasurementAggregator.GetWeightData(e.Observer, e.CurrentCycle).ConfigureAwait(false);
                    // A null result is logged separately from an exception, which tells "no data
                    // for this cycle" apart from a failed read.
                    if (cycleWeight is null)
                    {
                        CycleDataLog.NoWeightDataFound(_cycleLogger, e.CurrentCycle, e.Observer);
                    }
                }
                catch (Exception ex)
                {
                    CycleDataLog.CaptureWeightDataError(_cycleLogger, ex);
                }
            }

            if (grainMeasurer.MoistureDataSource is {IsEnabled: true})
            {
                try
                {
                    cycleMoisture = await grainMeasurer.GrainMeasurementAggregator.GetMoistureData(e.Observer, e.CurrentCycle).ConfigureAwait(false);
                    if (cycleMoisture is null)
                    {
                        CycleDataLog.NoMoistureDataFound(_cycleLogger, e.CurrentCycle, e.Observer);
                    }
                }
                catch (Exception ex)
                {
                    CycleDataLog.CaptureMoistureDataError(_cycleLogger, ex);
                }
            }

            if (grainMeasurer.TestWeightDataSource is {IsEnabled: true})
            {
                try
                {
                    cycleTestWeight = await grainMeasurer.GrainMeasurementAggregator.GetTestWeightData(e.Observer, e.CurrentCycle).ConfigureAwait(false);
                    if (cycleTestWeight is null)
                    {
                        CycleDataLog.NoTestWeightDataFound(_cycleLogger, e.CurrentCycle, e.Observer);
                    }
                }
                catch (Exception ex)
                {
                    CycleDataLog.CaptureTestWeightDataError(_cycleLogger, ex);
                }
            }
        }

        // Look for/gather other datasources on devices
        if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is not null)
        {
            var plotCollector = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface;
            // The active collector is gathered first and then each enabled device, all appending
            // to the same builder.
            GatherCycleDataFromDevice(plotCollector, grainMeasurer, additionalData, plotKey, e);
        }

        foreach (var device in _pluginAccessor.AllEnabledDeviceInterfaces)
        {
            GatherCycleDataFromDevice(device, grainMeasurer, additionalData, plotKey, e);
        }

        // Make sure the plot is assigned to the observer the cycle was collected for
        var observerForCurrentPlot = await _mapProjectManager.MapAccess.Storage.GetObserverForPlot(plotKey, repetitiveId).ConfigureAwait(false);
        // Unlike the plot path, a mismatch here is corrected by writing e.Observer to the plot in
        // a transaction on Storage rather than CachedStorage.
        if (observerForCurrentPlot != e.Observer)
        {
            await _mapProjectManager.MapAccess.Storage
                .DoInTransaction(
                    async _ =>
                    {
                        await _mapProjectManager.MapAccess.Storage.SetObserverForPlot(plotKey, e.Observer, repetitiveId).ConfigureAwait(false);
                    }, CancellationToken.None).ConfigureAwait(false);
        }

        // The cycle keeps both CurrentCycle and FlushCycle from the event along with the frozen
        // additional values.
        var cycleData = new CycleData(cycleWeight, cycleMoisture, cycleTestWeight, e.CurrentCycle, e.FlushCycle, additionalData.ToImmutable());

        return new CycleDataBundle
        {
            PlotPosition = currentPlotPosition,
            PlotKey = plotKey,
            RepetitiveId = repetitiveId,
            CycleData = cycleData,
            Observer = e.Observer
        };
    }

    /// <summary>
    /// Follows the same guard sequence as OnPlotCollectorPlotCompleted but logs that no data was
    /// saved; both handlers end in HandlePlotCompletion.
    /// </summary>
    private async void OnPlotCompleted(object? sender, CollectionEventArgs e)
    {
        if (sender is not IDevice)
        {
            return;
        }

        // An unloaded map ends handling here, so this completion's data is not gathered or saved.
        if (!_mapProjectManager.MapAccess.IsLoaded)
        {
            PlotDataLog.StorageNotLoadedWhenPlotCompletedNoDataSaved(_plotLogger);
            return;
        }

        await e.HandleAsync(async () => await HandlePlotCompletion(e).ConfigureAwait(false)).ConfigureAwait(false);
    }
}
