/*
 * Collects grain-gage measurements per observer at three levels (sub-cycle, cycle and plot) and
 * answers queries against them. Each level is a dictionary from observer number to an H2DataStore,
 * created lazily on first write. Sub-sample values come in through AddSubSampleData, and
 * AggregateCycleData rolls them up into one cycle value per registered property. AggregatePlotData
 * then rolls cycle values into plot values, so the two calls are expected in that order once a
 * cycle or plot ends. Readers convert stored objects into PlotValue or CycleValue objects carrying
 * units, dependency values and the minimum-weight flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;
using JS.Common;

namespace ELBELIA.Devices.VCG
{
    public class H2MeasurementAggregator : ISubSampleGrainMeasurementAggregator
    {
        #region Fields

        /// <summary>
        /// Cycle-level stores keyed by observer; written by the Set*Data methods and by
        /// AggregateCycleData, and also the lock object for every cycle-level write.
        /// </summary>
        private readonly Dictionary<int, H2DataStore> _cycleData = new Dictionary<int, H2DataStore>();
        /// <summary>
        /// Plot-level stores keyed by observer, filled only through AddPlotData, in practice by
        /// AggregatePlotData.
        /// </summary>
        private readonly Dictionary<int, H2DataStore> _plotData = new Dictionary<int, H2DataStore>();
        /// <summary>
        /// Sub-sample stores keyed by observer; their largest CurrentCounter decides whether cycle
        /// reads may fall back to sub-sample data.
        /// </summary>
        private readonly Dictionary<int, H2DataStore> _subCycleData = new Dictionary<int, H2DataStore>();

        /// <summary>
        /// Properties that the two Aggregate methods roll up, each with the AggregationMode used;
        /// properties not registered here are never carried to the next level.
        /// </summary>
        private readonly Dictionary<IDeviceProperty, AggregationMode> _aggregatedProperties =
            new Dictionary<IDeviceProperty, AggregationMode>();

        #endregion

        #region [Ctor]

        public H2MeasurementAggregator(IGrainMeasurer h2Gateway, IDeviceLogger logger)
        {
            GrainGage = h2Gateway;
            Logger = logger;
        }

        #endregion

        #region Public Properties

        public IDeviceLogger Logger { get; }

        #endregion

        #region Implementation of IGrainMeasurementAggregator

        public IGrainMeasurer GrainGage { get; }

        /// <summary>
        /// The flushCount argument takes no part in the result; the call goes to the one-argument
        /// overload.
        /// </summary>
        public GrainGagePlotValue GetAverageMoisture(int observer, int flushCount)
        {
            return GetAverageMoisture(observer);
        }

        public GrainGagePlotValue GetAverageMoisture(int observer)
        {
            // The cast holds for numeric data; GetPlotValue builds a plain PlotValue only when the
            // stored plot value is a string.
            return (GrainGagePlotValue)GetPlotValue(GrainGage.MoistureDataSource, observer);
        }

        public GrainGagePlotValue GetAverageTestWeight(int observer, int flushCount)
        {
            return GetAverageTestWeight(observer);
        }

        public GrainGagePlotValue GetAverageTestWeight(int observer)
        {
            return (GrainGagePlotValue)GetPlotValue(GrainGage.TestWeightDataSource, observer);
        }

        public GrainGageCycleValue GetMoistureData(int observer, int cycle)
        {
            // GetCycleValue returns null when the cycle has no data, so callers of these getters
            // can receive null.
            return (GrainGageCycleValue)GetCycleValue(GrainGage.MoistureDataSource, observer, cycle);
        }

        public GrainGageCycleValue GetTestWeightData(int observer, int cycle)
        {
            return (GrainGageCycleValue)GetCycleValue(GrainGage.TestWeightDataSource, observer, cycle);
        }

        public GrainGageCycleValue GetWeightData(int observer, int cycle)
        {
            return (GrainGageCycleValue)GetCycleValue(GrainGage.WeightDataSource, observer, cycle);
        }

        /// <summary>
        /// Counts what the observer's cycle store reports; an observer that was never written gives
        /// 0 instead of an exception.
        /// </summary>
        public int GetTotalCycleCount(int observer)
        {
            if (!_cycleData.ContainsKey(observer))
            {
                return 0;
            }
            
            return _cycleData[observer].Count;
        }

        public GrainGagePlotValue GetTotalWeight(int observer)
        {
            return (GrainGagePlotValue)GetPlotValue(GrainGage.WeightDataSource, observer);
        }

        /// <summary>
        /// GetData may fall back to sub-sample data, so this can be true for a cycle that has no
        /// cycle-level moisture while at most one sub-sample exists.
        /// </summary>
        public bool HasMoisture(int observer, int cycleNumber)
        {
            return GetData(GrainGage.MoistureDataSource, observer, _cycleData, cycleNumber) != null;
        }

        public bool HasTestWeight(int observer, int cycleNumber)
        {
            return GetData(GrainGage.TestWeightDataSource, observer, _cycleData, cycleNumber) != null;
        }

        public bool HasWeight(int observer, int cycleNumber)
        {
            return GetData(GrainGage.WeightDataSource, observer, _cycleData, cycleNumber) != null;
        }

        /// <summary>
        /// Resets the observer's store at every level; an observer that has no store at a level is
        /// skipped, and the store entries stay in their dictionaries.
        /// </summary>
        public void Reset(int observer)
        {
            Reset(observer, _subCycleData);
            Reset(observer, _cycleData);
            Reset(observer, _plotData);
        }

        public double MinimumWeightThreshold => GrainGage.MinimumWeightThreshold;

        /// <summary>
        /// Writes straight to the cycle level with no flush or weight flag; the dependencies
        /// dictionary is not read.
        /// </summary>
        public void SetMoistureData(double moisture, int observer, int cycle, Dictionary<string, object> dependencies)
        {
            AddCycleData(GrainGage.MoistureDataSource, cycle, observer, moisture);
        }

        public void SetTestWeightData(double testWeight, int observer, int cycle,
            Dictionary<string, object> dependencies)
        {
            AddCycleData(GrainGage.TestWeightDataSource, cycle, observer, testWeight);
        }

        public void SetWeightData(double weight, int observer, int cycle, Dictionary<string, object> dependencies)
        {
            AddCycleData(GrainGage.WeightDataSource, cycle, observer, weight);
        }

        /// <summary>
        /// Reads the sub-sample store by the subSample number alone; the cycle argument takes no
        /// part in the lookup.
        /// </summary>
        public GrainGageCycleValue GetSubSampleWeightData(int observer, int cycle, int subSample)
        {
            return GetSubCycleValue(GrainGage.WeightDataSource, observer, subSample);
        }

        public GrainGageCycleValue GetSubSampleMoistureData(int observer, int cycle, int subSample)
        {
            return GetSubCycleValue(GrainGage.MoistureDataSource, observer, subSample);
        }

        public GrainGageCycleValue GetSubSampleTestWeightData(int observer, int cycle, int subSample)
        {
            return GetSubCycleValue(GrainGage.TestWeightDataSource, observer, subSample);
        }

        public int CurrentSubSample
        {
            get
            {
                // Locks the same object that AddSubSampleData locks, so the maximum is never
                // computed while a store is being added.
                lock (_subCycleData)
                {
                    if (_subCycleData.Count == 0)
                    {
                        return 0;
                    }

                    // Highest counter across all observers; with one observer at sub-sample 3 and
                    // another at 1, the result is 3.
                    return _subCycleData.Max(p => p.Value.CurrentCounter);
                }
            }
        }

        /// <summary>
        /// Returns the most recent flush/cycle number that's been updated
        /// </summary>
        public int CurrentCycle
        {
            get
            {
                lock (_cycleData)
                {
                    if (_cycleData.Count == 0)
                    {
                        Logger.Debug("No cycle data exists for the current plot");
                        return 0;
                    }

                    // Like CurrentSubSample, this is the maximum over all observers, not the
                    // counter of one particular observer.
                    return _cycleData.Max(p => p.Value.CurrentCounter);
                }
            }
        }

        /// <summary>
        /// Returns the most recent plot number that's been updated
        /// </summary>
        public int CurrentPlot
        {
            get
            {
                lock (_plotData)
                {
                    if (_plotData.Count == 0)
                    {
                        Logger.Debug("No plot data exists for the current plot");
                        return 0;
                    }

                    return _plotData.Max(p => p.Value.CurrentCounter);
                }
            }
        }

        /// <summary>
        /// Clears a single level for one observer; any GrainGageDataType other than the three
        /// levels throws ArgumentOutOfRangeException after the debug line is logged.
        /// </summary>
        public void Reset(int observer, GrainGageDataType type)

        {
            Logger.Debug(string.Format("Resetting data aggregator for {0} data on observer {1}", type, observer));
            switch (type)
            {
                case GrainGageDataType.Plot:
                    Reset(observer, _plotData);
                    break;
                case GrainGageDataType.Cycle:
                    Reset(observer, _cycleData);
                    break;
                case GrainGageDataType.SubCycle:
                    Reset(observer, _subCycleData);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Locks the map that the matching Add* method locks, so a reset does not interleave with a
        /// write at the same level.
        /// </summary>
        private static void Reset(int observer, Dictionary<int, H2DataStore> dataMap)
        {
            lock (dataMap)
            {
                if (dataMap.ContainsKey(observer))
                {
                    dataMap[observer].Reset();
                }
            }
        }

        /// <summary>
        /// Generic reader that picks the level map by type; a null counter is passed on unchanged
        /// to the store's GetData.
        /// </summary>
        public object GetValue(IDeviceProperty property, int observer, GrainGageDataType type, int? counter)
        {
            Dictionary<int, H2DataStore> lookUp;
            switch (type)
            {
                case GrainGageDataType.Plot:
                    lookUp = _plotData;
                    break;
                case GrainGageDataType.Cycle:
                    lookUp = _cycleData;
                    break;
                case GrainGageDataType.SubCycle:
                    lookUp = _subCycleData;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
            return GetData(property, observer, lookUp, counter);
        }

        /// <summary>
        /// Shared lookup behind every reader; it returns null for an empty map or an unknown
        /// observer and logs the reason at debug level.
        /// </summary>
        internal object GetData(IDeviceProperty property, int observer, Dictionary<int, H2DataStore> dataMap,
            int? counter = null)
        {
            if (dataMap.Count == 0)
            {
                Logger.Debug("No " + property.Name + " data found in the data map");
                return null;
            }

            if (!dataMap.ContainsKey(observer))
            {
                Logger.Debug(string.Format("No {0} data found in the data map for observer {1}", property.Name,
                    observer));
                return null;
            }

            var store = dataMap[observer];
            var result = store.GetData(property, counter);
            // A cycle-level miss falls back to the sub-sample store only while CurrentSubSample is
            // 0 or 1, that is, when a cycle's data can only come from a single sub-sample.
            if (result == null && store.DataType == GrainGageDataType.Cycle && CurrentSubSample <= 1)
            {
                // The fallback lookup passes no counter, so the sub-sample store decides which
                // entry a null counter means.
                result = GetData(property, observer, _subCycleData);
                if (result != null)
                {
                    Logger.Debug("Using sub-sample data for " + property.Name + " because there is only 1 sub-cycle");
                }
            }
            return result;
        }

        /// <summary>
        /// Fills dependencyMap with the current value of each of the property's dependencies at the
        /// given level, read with no counter.
        /// </summary>
        private void RetrieveDependencyValues(IDeviceProperty property, int observer,
            IDictionary<IDeviceProperty, object> dependencyMap, Dictionary<int, H2DataStore> dataStores)
        {
            foreach (var dependency in property.Dependencies)
            {
                var value = GetData(dependency, observer, dataStores);

                // Dependencies with no data are left out, so the map only gets keys that have a
                // value; existing keys are overwritten.
                if (value == null)
                {
                    continue;
                }

                if (dependencyMap.ContainsKey(dependency))
                {
                    dependencyMap[dependency] = value;
                }
                else
                {
                    dependencyMap.Add(dependency, value);
                }
            }
        }

        /// <summary>
        /// Unlike GetCycleValue this never returns null: missing data yields a GrainGagePlotValue
        /// whose value is null, logged at info level.
        /// </summary>
        public PlotValue GetPlotValue(IDeviceProperty property, int observer)
        {
            var innerValue = GetData(property, observer, _plotData);
            if (innerValue == null)
            {
                Logger.Info(string.Format("No plot data found for {0} observer {1}", property, observer));
            }

            // Strings become a unitless PlotValue; anything else goes through Convert.ChangeType
            // to double, so a boxed int 0 from ComputeAggregatedValue reads as 0.0.
            var returnValue = innerValue is string
                ? new PlotValue((string)innerValue, DevicePropertyUnits.None)
                : (PlotValue)new GrainGagePlotValue((double?)(innerValue != null
                    ? Convert.ChangeType(innerValue, typeof(double))
                    : null), property.DevicePropertyUnits);

            // Dependency values are read from the plot level, matching the level of the main
            // value.
            RetrieveDependencyValues(property, observer, returnValue.DependencyValues, _plotData);
            return returnValue;
        }

        /// <summary>
        /// Returns null when no value exists for the cycle, including after the sub-sample fallback
        /// in GetData.
        /// </summary>
        public CycleValue GetCycleValue(IDeviceProperty property, int observer, int cycleNumber)
        {
            var innerValue = GetData(property, observer, _cycleData, cycleNumber);
            if (innerValue == null)
            {
                Logger.Warn(string.Format("No cycle {0} observer {1} data found for {2}", cycleNumber, observer,
                    property));
                return null;
            }

            var returnValue = innerValue is string
                ? new CycleValue((string)innerValue, DevicePropertyUnits.None)
                : (CycleValue)new GrainGageCycleValue((double)Convert.ChangeType(innerValue, typeof(double)),
                    property.DevicePropertyUnits);

            Logger.Debug($"Retrieving Dependency Values for '{property} Obs {observer} Cycle {cycleNumber}'.");
            // Dependencies are read from the cycle level with no cycle number, not from
            // cycleNumber itself.
            RetrieveDependencyValues(property, observer, returnValue.DependencyValues, _cycleData);

            // Only numeric results get the minimum-weight handling; a string result is returned as
            // a plain CycleValue.
            var ggReturnValue = returnValue as GrainGageCycleValue;
            if (ggReturnValue != null)
            {
                // The null-conditional leaves MinimumWeightSatisfied null when the lookup for this
                // observer yields no store.
                ggReturnValue.MinimumWeightSatisfied =
                    _cycleData.TryGetValue1(observer)?.MinimumWeightSatisfied(cycleNumber);

                // The key exists only if RetrieveDependencyValues found data for a dependency
                // named MinWeightNotSatisfied; if it found none, nothing is added here.
                var minWeightDependency = ggReturnValue.DependencyValues.Keys.FirstOrDefault(p => p.Name == "MinWeightNotSatisfied");
                // Set the value of the dependency property explicitly here.

                if (minWeightDependency != null)
                {
                    // Overwrites the stored dependency with the negated flag so it agrees with
                    // this cycle: satisfied true gives false, false gives true, and unknown stays
                    // null.
                    ggReturnValue.DependencyValues[minWeightDependency] = ggReturnValue.MinimumWeightSatisfied != null
                        ? !ggReturnValue.MinimumWeightSatisfied
                        : (bool?) null;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Unlike GetCycleValue, any non-null value is converted to double here, so string
        /// sub-sample data makes Convert.ChangeType throw.
        /// </summary>
        public GrainGageCycleValue GetSubCycleValue(IDeviceProperty property, int observer, int subCycleNumber)
        {
            var innerValue = GetData(property, observer, _subCycleData, subCycleNumber);
            if (innerValue == null)
            {
                Logger.Warn(string.Format("No sub cycle {0} observer {1} data found for {2}", subCycleNumber, observer,
                    property));
                return null;
            }

            var returnValue = new GrainGageCycleValue((double)Convert.ChangeType(innerValue, typeof(double)),
                property.DevicePropertyUnits);
            RetrieveDependencyValues(property, observer, returnValue.DependencyValues, _subCycleData);
            // The weight flag comes from the sub-sample store for this sub-sample number and goes
            // through the same MinWeightNotSatisfied rewrite as GetCycleValue.
            returnValue.MinimumWeightSatisfied = _subCycleData.TryGetValue1(observer)?.MinimumWeightSatisfied(subCycleNumber);

            var minWeightDependency = returnValue.DependencyValues.Keys.FirstOrDefault(p => p.Name == "MinWeightNotSatisfied");
            // Set the value of the dependency property explicitly here.
            if (minWeightDependency != null)
            {
                returnValue.DependencyValues[minWeightDependency] = returnValue.MinimumWeightSatisfied != null
                    ? !returnValue.MinimumWeightSatisfied
                    : (bool?) null;
            }
            return returnValue;
        }

        /// <summary>
        /// Entry point for single sub-sample readings, with optional flush and minimum-weight flags
        /// stored alongside the value.
        /// </summary>
        protected internal void AddSubSampleData(IDeviceProperty datasource, int subSampleNumber, int observer,
            object value, bool? isFlush = null, bool? meetsWeightRequirement = null)
        {
            lock (_subCycleData)
            { 
                AddData(GrainGageDataType.SubCycle, datasource, subSampleNumber, observer, value, isFlush,
                    meetsWeightRequirement); 
            }
        }

        protected internal void AddPlotData(IDeviceProperty datasource, int plotNumber, int observer,
            object value)
        {
            lock (_plotData)
            {
                AddData(GrainGageDataType.Plot, datasource, plotNumber, observer, value);
            }
        }

        /// <summary>
        /// Also called by AggregateCycleData, which passes meetsWeightRequirement to mark whether
        /// the rolled-up value came from weight-qualified sub-samples.
        /// </summary>
        protected internal void AddCycleData(IDeviceProperty datasource, int cycleNumber, int observer,
            object value, bool? isFlush = null, bool? meetsWeightRequirement = null)
        {
            lock (_cycleData)
            {
                AddData(GrainGageDataType.Cycle, datasource, cycleNumber, observer, value, isFlush,
                    meetsWeightRequirement);
            }
        }

        /// <summary>
        /// Callers hold the lock of the target map, so the check-then-add of a new store and the
        /// store write happen as one step.
        /// </summary>
        private void AddData(GrainGageDataType type, IDeviceProperty datasource, int counter, int observer,
            object value, bool? isFlush = null, bool? meetsWeightRequirement = null)
        {
            // Counter 0 is never stored, so the Aggregate methods can range over counters 1 to
            // Count.
            if (counter == 0)
            {
                //don't log counter 0
                return;
            }
            // device property: store the 'measured' sub-sample value to the measurement
            var deviceProperty = datasource as DeviceProperty;
            if ((deviceProperty != null) && (type == GrainGageDataType.SubCycle))
            {
                // Only at sub-sample level is the value also pushed into the DeviceProperty
                // itself, so the property object holds the latest raw reading.
                deviceProperty.SetValue(value);
            }

            Dictionary<int, H2DataStore> dataStore;
            switch (type)
            {
                case GrainGageDataType.Plot:
                    dataStore = _plotData;
                    break;
                case GrainGageDataType.Cycle:
                    dataStore = _cycleData;
                    break;
                case GrainGageDataType.SubCycle:
                    dataStore = _subCycleData;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // The first write for an observer at a level creates its store, tagged with that
            // level's type; GetData's fallback depends on that tag.
            if (!dataStore.ContainsKey(observer))
            {
                Logger.Debug(string.Format("Creating {0} data store for observer {1}", type, observer));
                dataStore.Add(observer, new H2DataStore(observer, type, Logger));
            }

            dataStore[observer].AddData(datasource, counter, value, isFlush, meetsWeightRequirement);
        }

        public bool? IsFlushCycle(int observer, int counter)
        {
            // Null when the lookup for this observer gives no cycle store; otherwise whatever the
            // store records for that counter.
            return _cycleData.TryGetValue1(observer)?.IsFlushData(counter);
        }

        public bool? IsFlushSubCycle(int observer, int counter)
        {
            return _subCycleData.TryGetValue1(observer)?.IsFlushData(counter);
        }

        public bool? WasCycleMinimumWeightMet(int observer, int counter)
        {
            return _cycleData.TryGetValue1(observer)?.MinimumWeightSatisfied(counter);
        }

        /// <summary>
        /// Registering a property that is already present replaces its mode instead of adding a
        /// second entry.
        /// </summary>
        public void AddAggregatedProperty(IDeviceProperty property, AggregationMode mode)
        {
            _aggregatedProperties[property] = mode;
        }

        public void RemoveAggregatedProperty(IDeviceProperty property)
        {
            _aggregatedProperties.Remove(property);
        }

        /// <summary>
        /// For each registered property and each observer with sub-sample data, reduces sub-samples
        /// 1..Count into one value stored at the given cycle number.
        /// </summary>
        public void AggregateCycleData(int cycle)
        {
            foreach (var property in _aggregatedProperties.Keys)
            {
                var mode = _aggregatedProperties[property];
                foreach (var observer in _subCycleData.Keys)
                {
                    // Keeps sub-samples whose weight flag is true or unknown and drops only those
                    // explicitly false; the query is lazy and runs at the ToArray below.
                    var subSampleCountMinWeightSatisfied = Enumerable.Range(1, _subCycleData[observer].Count)
                        .Where(i => _subCycleData[observer].MinimumWeightSatisfied(i) != false)
                        .Select(i => _subCycleData[observer].GetData(property, i));

                    var values = subSampleCountMinWeightSatisfied.Where(v => v != null).ToArray();

                    // Example with Average: values 10, 20, 30 flagged true, false and null give 10
                    // and 30, so 20 is stored with meetsWeightRequirement true.
                    if (values.Any())
                    {
                        var aggregatedValue = ComputeAggregatedValue(values, mode);

                        Logger.Debug(
                            $"Observer {observer} cycle {cycle} aggregated value {property.Name}: {aggregatedValue}");

                        // AddCycleData takes the cycle lock while the loop enumerates the
                        // sub-sample map, so the map being enumerated is not the one being
                        // written.
                        AddCycleData(property, cycle, observer, aggregatedValue, meetsWeightRequirement: true);
                    }
                    else if (_subCycleData[observer].Count > 0)
                    {
                        // All sub samples suppressed by min weight, record the unsuppressed value
                        values = Enumerable.Range(1, _subCycleData[observer].Count)
                            .Select(i => _subCycleData[observer].GetData(property, i))
                            .Where(v => v != null)
                            .ToArray();

                        // With all three sub-samples above flagged false, all of 10, 20 and 30 are
                        // averaged to 20 and stored with meetsWeightRequirement false; if every
                        // value is null, the empty-array default is stored instead.
                        var aggregatedValue = ComputeAggregatedValue(values, mode);

                        Logger.Debug(
                            $"Observer {observer} cycle {cycle} aggregated value {property.Name}: {aggregatedValue}");

                        AddCycleData(property, cycle, observer, aggregatedValue, meetsWeightRequirement: false);
                    }
                }
            }
        }

        /// <summary>
        /// Same reduction one level up: cycles 1..Count of each observer become one plot value per
        /// registered property.
        /// </summary>
        public void AggregatePlotData(int plot)
        {
            foreach (var property in _aggregatedProperties.Keys)
            {
                var mode = _aggregatedProperties[property];
                foreach (var observer in _cycleData.Keys)
                {
                    // Uses the cycle-level weight flags, including the ones AggregateCycleData
                    // wrote, to pick which cycles take part.
                    var subSampleCountMinWeightSatisfied = Enumerable.Range(1, _cycleData[observer].Count)
                        .Where(i => _cycleData[observer].MinimumWeightSatisfied(i) != false)
                        .Select(i => _cycleData[observer].GetData(property, i));

                    var values = subSampleCountMinWeightSatisfied.Where(v => v != null).ToArray();

                    if (values.Any())
                    {
                        var aggregatedValue = ComputeAggregatedValue(values, mode);

                        Logger.Debug(
                            $"Observer {observer} plot {plot} aggregated value {property.Name}: {aggregatedValue}");

                        // The plot level stores no weight flag, so both branches write the value
                        // the same way.
                        AddPlotData(property, plot, observer, aggregatedValue);
                    }
                    else if (_cycleData[observer].Count > 0)
                    {
                        // All cycles suppressed by min weight, record the unsuppressed value
                        values = Enumerable.Range(1, _cycleData[observer].Count)
                            .Select(i => _cycleData[observer].GetData(property, i))
                            .Where(v => v != null)
                            .ToArray();

                        var aggregatedValue = ComputeAggregatedValue(values, mode);

                        Logger.Debug(
                            $"Observer {observer} cycle {CurrentCycle} aggregated value {property.Name}: {aggregatedValue}");

                        AddPlotData(property, plot, observer, aggregatedValue);
                    }
                }
            }
        }

        /// <summary>
        /// Reduces values with the given mode; zeros are dropped before numeric aggregation, and
        /// string data supports only First.
        /// </summary>
        private static object ComputeAggregatedValue(IReadOnlyCollection<object> values, AggregationMode mode)
        {
            // The empty case returns string.Empty for First and 0d otherwise, so the stored result
            // is never null from this branch.
            if (values.Count == 0)
            {
                //a consistent value would be useful
                return mode == AggregationMode.First ? string.Empty : (object) 0d;
            }

            // Only the first element is checked, so the whole collection is treated as strings or
            // as numbers based on that one value.
            if (values.First() is string)
            {
                switch (mode)
                {
                    case AggregationMode.Sum:
                    case AggregationMode.Average:
                        throw new InvalidOperationException("Aggregation mode is not supported for string data.");
                    case AggregationMode.First:
                        // Returns the first non-empty string, or null if every entry is empty.
                        return values.Select(v => v.ToString()).FirstOrDefault(s => !string.IsNullOrEmpty(s));
                    default:
                        throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
                }
            }

            // Zeros count as missing readings: with Average, values 0, 4 and 6 give 5, not 3.33.
            var doubleValues = values.Select(Convert.ToDouble).Where(d => d != 0d).ToArray();
            // If all values are 0, treat as if there are no valid values
            if (!doubleValues.Any())
            {
                // Returns a boxed int here rather than a double; the readers convert it with
                // Convert.ChangeType.
                return 0;
            }

            switch (mode)
            {
                case AggregationMode.Average:
                    return doubleValues.Average();
                case AggregationMode.Sum:
                    return doubleValues.Sum();
                case AggregationMode.First:
                    // First means the first non-zero value in counter order, because the zeros
                    // were already removed.
                    return doubleValues.First();
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        #endregion
    }    
}
