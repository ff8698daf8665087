/*
 * Collects grain gage readings per observer and cycle, and turns them into per-cycle values and
 * per-plot totals and averages. Each setter stores a weight, moisture or test weight Reading in a
 * cycle's CycleReadings, creating the observer and the cycle on first write. The getters wrap a
 * stored reading in a GrainGageCycleValue, and the plot methods sum weights or average the other
 * two over the observer's cycles each time they are called. The sub-sample subclass keeps every
 * incoming event per sub-sample, recomputes the whole cycle on each arrival and writes the result
 * through the base setters. Both classes guard their state with the one SyncRoot lock, and C#
 * locks are reentrant, so the nested locking does not deadlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Collects the weight, moisture and test weight of each cycle per observer and combines them
    /// into plot values.
    /// </summary>
    public interface IGrainMeasurementAggregator
    {
        /// <summary>
        /// The weight a cycle needs for its moisture and test weight to count in plot averages. The
        /// implementation lets it be changed, and because averages are computed on each call, a
        /// change affects later results.
        /// </summary>
        double MinimumWeightThreshold { get; }

        void SetWeightData(double weight, int observer, int cycle, Dictionary<string, object> dependencies);

        void SetMoistureData(double moisture, int observer, int cycle, Dictionary<string, object> dependencies);

        void SetTestWeightData(double testWeight, int observer, int cycle, Dictionary<string, object> dependencies);

        /// <summary>
        /// The implementation returns null when the cycle or that reading was never set.
        /// </summary>
        GrainGageCycleValue GetWeightData(int observer, int cycle);

        GrainGageCycleValue GetMoistureData(int observer, int cycle);

        GrainGageCycleValue GetTestWeightData(int observer, int cycle);

        bool HasWeight(int observer, int cycleNumber);

        bool HasMoisture(int observer, int cycleNumber);

        bool HasTestWeight(int observer, int cycleNumber);

        GrainGagePlotValue GetTotalWeight(int observer);

        GrainGagePlotValue GetAverageMoisture(int observer);

        /// <summary>
        /// flushCount is the number of leading cycles, counted by position in cycle-number order,
        /// that are left out of the average.
        /// </summary>
        GrainGagePlotValue GetAverageMoisture(int observer, int flushCount);

        GrainGagePlotValue GetAverageTestWeight(int observer);

        GrainGagePlotValue GetAverageTestWeight(int observer, int flushCount);

        /// <summary>
        /// Counts cycles that have any reading, not only cycles that were weighed.
        /// </summary>
        int GetTotalCycleCount(int observer);

        void Reset(int observer);
    }

    /// <summary>An aggregator that also keeps the sub-samples of each cycle.</summary>
    public interface ISubSampleGrainMeasurementAggregator : IGrainMeasurementAggregator
    {
        /// <summary>
        /// In the implementation this is the highest sub-sample number seen since the last reset,
        /// across all observers.
        /// </summary>
        int CurrentSubSample { get; }

        GrainGageCycleValue GetSubSampleWeightData(int observer, int cycle, int subSample);

        GrainGageCycleValue GetSubSampleMoistureData(int observer, int cycle, int subSample);

        GrainGageCycleValue GetSubSampleTestWeightData(int observer, int cycle, int subSample);
    }

    /// <summary>
    /// Keeps each cycle's readings per observer. The plot weight is the sum of the cycle weights;
    /// plot moisture and test weight are weight-weighted averages of the cycles that reached the
    /// minimum weight.
    /// </summary>
    public class GrainMeasurementAggregator : IGrainMeasurementAggregator
    {
        /// <summary>
        /// Protected so the sub-sample subclass can hold the same lock around its own dictionary
        /// and its calls into the base class, which keeps both stores consistent.
        /// </summary>
        protected readonly object SyncRoot = new object();
        /// <summary>
        /// Maps an observer number to its cycles. SortedDictionary keeps the cycles in cycle-number
        /// order, and the Skip in WeightedAverage relies on that order to drop the first cycles.
        /// </summary>
        private readonly Dictionary<int, SortedDictionary<int, CycleReadings>> _observers = new Dictionary<int, SortedDictionary<int, CycleReadings>>();
        /// <summary>
        /// Maps the dependency key names sent with a reading to the properties they are reported
        /// under. ToCycleValue drops any key that is not in the map.
        /// </summary>
        private readonly Dictionary<string, IDeviceProperty> _weightDependencies;
        private readonly Dictionary<string, IDeviceProperty> _moistureDependencies;
        private readonly Dictionary<string, IDeviceProperty> _testWeightDependencies;

        public GrainMeasurementAggregator(DevicePropertyUnits weightUnits, Dictionary<string, IDeviceProperty> weightDependencies,
            DevicePropertyUnits moistureUnits, Dictionary<string, IDeviceProperty> moistureDependencies,
            DevicePropertyUnits testWeightUnits, Dictionary<string, IDeviceProperty> testWeightDependencies,
            double minimumWeightThreshold)
        {
            // Null units fall back to the default source units, and null dependency maps become
            // empty ones, so later lookups need no null check.
            WeightUnits = weightUnits ?? GrainGageDataUnits.WeightDataSourceUnits;
            MoistureUnits = moistureUnits ?? GrainGageDataUnits.MoistureDataSourceUnits;
            TestWeightUnits = testWeightUnits ?? GrainGageDataUnits.TestWeightDataSourceUnits;
            _weightDependencies = weightDependencies ?? new Dictionary<string, IDeviceProperty>();
            _moistureDependencies = moistureDependencies ?? new Dictionary<string, IDeviceProperty>();
            _testWeightDependencies = testWeightDependencies ?? new Dictionary<string, IDeviceProperty>();
            MinimumWeightThreshold = minimumWeightThreshold;
        }

        public DevicePropertyUnits WeightUnits { get; }

        public DevicePropertyUnits MoistureUnits { get; }

        public DevicePropertyUnits TestWeightUnits { get; }

        public double MinimumWeightThreshold { get; set; }

        /// <summary>
        /// With create false this never changes state: an unknown observer returns null early, and
        /// an unknown cycle leaves readings at its default of null. With create true, both levels
        /// are added on demand.
        /// </summary>
        protected CycleReadings GetCycle(int observer, int cycle, bool create)
        {
            if (!_observers.TryGetValue(observer, out var cycles))
            {
                if (!create)
                {
                    return null;
                }

                cycles = new SortedDictionary<int, CycleReadings>();
                _observers.Add(observer, cycles);
            }

            // TryGetValue runs first even when create is false, so readings is filled in for a
            // known cycle either way.
            if (!cycles.TryGetValue(cycle, out var readings) && create)
            {
                readings = new CycleReadings();
                cycles.Add(cycle, readings);
            }

            return readings;
        }

        protected IList<CycleReadings> GetCycles(int observer)
        {
            // Returns a new list, so callers can filter it without touching the store. An unknown
            // observer gives an empty list, not null.
            return _observers.TryGetValue(observer, out var cycles) ? cycles.Values.ToList() : new List<CycleReadings>();
        }

        public virtual void SetWeightData(double weight, int observer, int cycle, Dictionary<string, object> dependencies)
        {
            lock (SyncRoot)
            {
                // A second call for the same cycle replaces the earlier reading.
                GetCycle(observer, cycle, true).Weight = new Reading(weight, dependencies);
            }
        }

        public virtual void SetMoistureData(double moisture, int observer, int cycle, Dictionary<string, object> dependencies)
        {
            lock (SyncRoot)
            {
                GetCycle(observer, cycle, true).Moisture = new Reading(moisture, dependencies);
            }
        }

        public virtual void SetTestWeightData(double testWeight, int observer, int cycle, Dictionary<string, object> dependencies)
        {
            lock (SyncRoot)
            {
                GetCycle(observer, cycle, true).TestWeight = new Reading(testWeight, dependencies);
            }
        }

        public virtual GrainGageCycleValue GetWeightData(int observer, int cycle)
        {
            lock (SyncRoot)
            {
                // Both lookups pass create false, so reading an absent cycle adds nothing. The
                // cycle is passed along so ToCycleValue can judge the minimum weight.
                return ToCycleValue(GetCycle(observer, cycle, false)?.Weight, WeightUnits, _weightDependencies, GetCycle(observer, cycle, false));
            }
        }

        public virtual GrainGageCycleValue GetMoistureData(int observer, int cycle)
        {
            lock (SyncRoot)
            {
                return ToCycleValue(GetCycle(observer, cycle, false)?.Moisture, MoistureUnits, _moistureDependencies, GetCycle(observer, cycle, false));
            }
        }

        public virtual GrainGageCycleValue GetTestWeightData(int observer, int cycle)
        {
            lock (SyncRoot)
            {
                return ToCycleValue(GetCycle(observer, cycle, false)?.TestWeight, TestWeightUnits, _testWeightDependencies, GetCycle(observer, cycle, false));
            }
        }

        /// <summary>
        /// Builds a full cycle value only to test it for null. The lock is taken inside
        /// GetWeightData.
        /// </summary>
        public bool HasWeight(int observer, int cycleNumber) => GetWeightData(observer, cycleNumber) != null;

        public bool HasMoisture(int observer, int cycleNumber) => GetMoistureData(observer, cycleNumber) != null;

        public bool HasTestWeight(int observer, int cycleNumber) => GetTestWeightData(observer, cycleNumber) != null;

        public virtual GrainGagePlotValue GetTotalWeight(int observer)
        {
            lock (SyncRoot)
            {
                // The total ignores MinimumWeightThreshold, so every weighed cycle counts. When no
                // cycle has a weight the result holds null, not zero.
                var weights = GetCycles(observer).Where(c => c.Weight != null).Select(c => c.Weight.Value).ToList();
                return new GrainGagePlotValue(weights.Count == 0 ? (double?)null : weights.Sum(), WeightUnits);
            }
        }

        /// <summary>
        /// Skips zero leading cycles, so every qualifying cycle counts.
        /// </summary>
        public GrainGagePlotValue GetAverageMoisture(int observer) => GetAverageMoisture(observer, 0);

        public virtual GrainGagePlotValue GetAverageMoisture(int observer, int flushCount)
        {
            lock (SyncRoot)
            {
                return new GrainGagePlotValue(WeightedAverage(observer, flushCount, c => c.Moisture), MoistureUnits);
            }
        }

        public GrainGagePlotValue GetAverageTestWeight(int observer) => GetAverageTestWeight(observer, 0);

        public virtual GrainGagePlotValue GetAverageTestWeight(int observer, int flushCount)
        {
            lock (SyncRoot)
            {
                return new GrainGagePlotValue(WeightedAverage(observer, flushCount, c => c.TestWeight), TestWeightUnits);
            }
        }

        public int GetTotalCycleCount(int observer)
        {
            lock (SyncRoot)
            {
                return GetCycles(observer).Count;
            }
        }

        public virtual void Reset(int observer)
        {
            lock (SyncRoot)
            {
                // Removes the whole entry, so the next set for this observer starts with empty
                // cycle storage.
                _observers.Remove(observer);
            }
        }

        /// <summary>
        /// Average of the readings of the cycles after the first <paramref name="skipCycles"/> that
        /// reached the minimum weight, weighted by cycle weight (plain average when no weights).
        /// </summary>
        private double? WeightedAverage(int observer, int skipCycles, Func<CycleReadings, Reading> select)
        {
            // Skip works by position: with cycles 3, 5 and 7 and skipCycles 1, cycle 3 is dropped
            // whatever its number. A negative count is treated as zero. A cycle qualifies if it
            // has the selected reading and either has no weight or its weight reaches the
            // threshold.
            var cycles = GetCycles(observer).Skip(Math.Max(0, skipCycles))
                .Where(c => select(c) != null && (c.Weight == null || c.Weight.Value >= MinimumWeightThreshold))
                .ToList();
            if (cycles.Count == 0)
            {
                return null;
            }

            // Example: weights 2 and 6 with moistures 10 and 14 give (10*2 + 14*6) / 8 = 13, where
            // a plain mean gives 12. With a threshold of 5, the cycle weighing 2 is dropped and
            // the result is 14.
            var totalWeight = cycles.Where(c => c.Weight != null).Sum(c => c.Weight.Value);
            // If any remaining cycle lacks a weight, or the weights sum to zero, every cycle
            // counts equally. This also avoids dividing by zero.
            if (totalWeight > 0 && cycles.All(c => c.Weight != null))
            {
                return cycles.Sum(c => select(c).Value * c.Weight.Value) / totalWeight;
            }

            return cycles.Average(c => select(c).Value);
        }

        private GrainGageCycleValue ToCycleValue(Reading reading, DevicePropertyUnits units, Dictionary<string, IDeviceProperty> dependencies, CycleReadings cycle)
        {
            if (reading == null)
            {
                return null;
            }

            // MinimumWeightSatisfied is null when the cycle has no weight, so callers can tell an
            // unknown weight from one that is too light.
            var value = new GrainGageCycleValue(reading.Value, units)
            {
                MinimumWeightSatisfied = cycle?.Weight == null ? (bool?)null : cycle.Weight.Value >= MinimumWeightThreshold
            };
            // Re-keys each dependency value from its name to the configured property.
            foreach (var dependency in reading.Dependencies)
            {
                if (dependencies.TryGetValue(dependency.Key, out var property))
                {
                    value.DependencyValues[property] = dependency.Value;
                }
            }

            return value;
        }

        protected class Reading
        {
            public Reading(double value, Dictionary<string, object> dependencies)
            {
                Value = value;
                // Copies the caller's dictionary so later changes to it do not alter the stored
                // reading.
                Dependencies = dependencies != null ? new Dictionary<string, object>(dependencies) : new Dictionary<string, object>();
            }

            public double Value { get; }

            public Dictionary<string, object> Dependencies { get; }
        }

        /// <summary>
        /// Holds one cycle's three readings. Each stays null until its setter is called.
        /// </summary>
        protected class CycleReadings
        {
            public Reading Weight { get; set; }

            public Reading Moisture { get; set; }

            public Reading TestWeight { get; set; }
        }
    }

    /// <summary>
    /// An aggregator whose cycles are made of sub-samples: a cycle's weight is the sum of its
    /// sub-sample weights, its moisture and test weight their average.
    /// </summary>
    public class SubSampleGrainMeasurementAggregator : GrainMeasurementAggregator, ISubSampleGrainMeasurementAggregator, ISubCycleGrainMeasurementAggregator
    {
        /// <summary>
        /// Keyed by observer, cycle and sub-sample number. Each entry maps a reading kind
        /// ("Weight", "Moisture" or "TestWeight") to the event that delivered it.
        /// </summary>
        private readonly Dictionary<(int Observer, int Cycle, int Sub), Dictionary<string, DevicePropertyValueReceivedEventArgs>> _subSamples =
            new Dictionary<(int, int, int), Dictionary<string, DevicePropertyValueReceivedEventArgs>>();

        public SubSampleGrainMeasurementAggregator(DevicePropertyUnits weightUnits, Dictionary<string, IDeviceProperty> weightDependencies,
            DevicePropertyUnits moistureUnits, Dictionary<string, IDeviceProperty> moistureDependencies,
            DevicePropertyUnits testWeightUnits, Dictionary<string, IDeviceProperty> testWeightDependencies,
            double minimumWeightThreshold, string testWeightWeightPropertyName, IDeviceProperty cycleTimeProperty, IDeviceProperty remainingWeightProperty)
            : base(weightUnits, weightDependencies, moistureUnits, moistureDependencies, testWeightUnits, testWeightDependencies, minimumWeightThreshold)
        {
            TestWeightWeightPropertyName = testWeightWeightPropertyName;
            CycleTimeProperty = cycleTimeProperty;
            RemainingWeightProperty = remainingWeightProperty;
        }

        public string TestWeightWeightPropertyName { get; }

        public IDeviceProperty CycleTimeProperty { get; }

        public IDeviceProperty RemainingWeightProperty { get; }

        public int CurrentSubSample { get; private set; }

        public void SetWeightSubSampleData(DevicePropertyValueReceivedEventArgs e, int observer, int subCycle, int cycleNumber) => SetSubSample("Weight", e, observer, subCycle, cycleNumber);

        public void SetMoistureSubSampleData(DevicePropertyValueReceivedEventArgs e, int observer, int subCycle, int cycleNumber) => SetSubSample("Moisture", e, observer, subCycle, cycleNumber);

        public void SetTestWeightSubSampleData(DevicePropertyValueReceivedEventArgs e, int observer, int subCycle, int cycleNumber) => SetSubSample("TestWeight", e, observer, subCycle, cycleNumber);

        private void SetSubSample(string kind, DevicePropertyValueReceivedEventArgs e, int observer, int subCycle, int cycleNumber)
        {
            lock (SyncRoot)
            {
                var key = (observer, cycleNumber, subCycle);
                if (!_subSamples.TryGetValue(key, out var readings))
                {
                    readings = new Dictionary<string, DevicePropertyValueReceivedEventArgs>();
                    _subSamples.Add(key, readings);
                }

                // A repeated event for the same sub-sample and kind replaces the earlier one, so
                // the cycle value is rebuilt rather than counting that sub-sample twice.
                readings[kind] = e;
                // Only grows until Reset.
                CurrentSubSample = Math.Max(CurrentSubSample, subCycle);
                // Collects this kind across every sub-sample of the cycle. The list always holds
                // at least the event just stored, so Average never sees an empty list.
                var samples = _subSamples.Where(p => p.Key.Observer == observer && p.Key.Cycle == cycleNumber)
                    .Select(p => p.Value.TryGetValue(kind, out var args) ? args : null).Where(a => a != null).ToList();
                var values = samples.Select(a => Convert.ToDouble(a.Value)).ToList();
                // Example: sub-sample weights 1.5 and 2.5 give a cycle weight of 4, and moistures
                // of 12 and 14 give 13.
                var total = kind == "Weight" ? values.Sum() : values.Average();
                // Only the newest event's dependencies go with the cycle reading, and they replace
                // the ones stored before.
                var dependencies = e.DependencyValues;
                switch (kind)
                {
                    case "Weight":
                        // Calling through base skips virtual dispatch, so no override of the
                        // setters is re-entered. The stored cycle reading is replaced on every
                        // sub-sample.
                        base.SetWeightData(total, observer, cycleNumber, dependencies);
                        break;
                    case "Moisture":
                        base.SetMoistureData(total, observer, cycleNumber, dependencies);
                        break;
                    // Any kind other than the two above lands here. The three public setters pass
                    // only the three known kinds.
                    default:
                        base.SetTestWeightData(total, observer, cycleNumber, dependencies);
                        break;
                }
            }
        }

        private GrainGageCycleValue GetSubSample(string kind, int observer, int cycle, int subSample, DevicePropertyUnits units)
        {
            lock (SyncRoot)
            {
                // Returns the raw value of one sub-sample, without dependencies or a minimum
                // weight flag.
                return _subSamples.TryGetValue((observer, cycle, subSample), out var readings) && readings.TryGetValue(kind, out var e)
                    ? new GrainGageCycleValue(Convert.ToDouble(e.Value), units)
                    : null;
            }
        }

        public GrainGageCycleValue GetSubSampleWeightData(int observer, int cycle, int subSample) => GetSubSample("Weight", observer, cycle, subSample, WeightUnits);

        public GrainGageCycleValue GetSubSampleMoistureData(int observer, int cycle, int subSample) => GetSubSample("Moisture", observer, cycle, subSample, MoistureUnits);

        public GrainGageCycleValue GetSubSampleTestWeightData(int observer, int cycle, int subSample) => GetSubSample("TestWeight", observer, cycle, subSample, TestWeightUnits);

        /// <summary>
        /// The sub-cycle methods return the same sub-sample data.
        /// </summary>
        public GrainGageCycleValue GetSubCycleWeightData(int observer, int cycle, int subCycle) => GetSubSampleWeightData(observer, cycle, subCycle);

        public GrainGageCycleValue GetSubCycleMoistureData(int observer, int cycle, int subCycle) => GetSubSampleMoistureData(observer, cycle, subCycle);

        public GrainGageCycleValue GetSubCycleTestWeightData(int observer, int cycle, int subCycle) => GetSubSampleTestWeightData(observer, cycle, subCycle);

        /// <summary>
        /// The value a property (a reading or one of its dependencies) had in sub-cycle
        /// <paramref name="count"/> of the observer's latest cycle; null for other data types or when
        /// it was not read.
        /// </summary>
        public object GetValue(IDeviceProperty property, int observer, GrainGageDataType dataType, int count)
        {
            // Data types other than SubCycle are not answered from sub-samples.
            if (dataType != GrainGageDataType.SubCycle || property == null)
            {
                return null;
            }

            lock (SyncRoot)
            {
                // Among the observer's cycles that have sub-sample number count, the one with the
                // highest cycle number wins.
                var readings = _subSamples.Where(p => p.Key.Observer == observer && p.Key.Sub == count)
                    .OrderBy(p => p.Key.Cycle).Select(p => p.Value).LastOrDefault();
                if (readings == null)
                {
                    return null;
                }

                foreach (var e in readings.Values)
                {
                    // Properties are matched by name, not by reference. For each event, its own
                    // property is checked before its dependencies, and the first event that
                    // matches either way gives the result.
                    if (e.Property != null && e.Property.Name == property.Name)
                    {
                        return e.Value;
                    }

                    if (e.DependencyValues != null && e.DependencyValues.TryGetValue(property.Name, out var value))
                    {
                        return value;
                    }
                }

                return null;
            }
        }

        /// <summary>The weight of the last sub-sample of a cycle; null when none.</summary>
        public double? GetLastWeightSubSampleValue(int observer, int cycle)
        {
            lock (SyncRoot)
            {
                // Takes the highest sub-sample number that carries a weight, not the one received
                // last.
                var last = _subSamples.Where(p => p.Key.Observer == observer && p.Key.Cycle == cycle && p.Value.ContainsKey("Weight"))
                    .OrderBy(p => p.Key.Sub).Select(p => p.Value["Weight"]).LastOrDefault();
                return last == null ? (double?)null : Convert.ToDouble(last.Value);
            }
        }

        /// <summary>
        /// The average value a dependency had over the sub-samples of a cycle; null when it was
        /// never captured.
        /// </summary>
        public SubSampleAverage GetSubSampleDependencyPropertyAverage(int observer, int cycle, IDeviceProperty property)
        {
            lock (SyncRoot)
            {
                // Gathers every event of the cycle, of any kind, so a dependency sent with both
                // the weight and the moisture of one sub-sample counts twice in the average. A
                // null property matches nothing, so the method returns null before it reads the
                // property's units.
                var values = _subSamples.Where(p => p.Key.Observer == observer && p.Key.Cycle == cycle)
                    .SelectMany(p => p.Value.Values)
                    .Where(e => property != null && e.DependencyValues != null && e.DependencyValues.ContainsKey(property.Name))
                    .Select(e => Convert.ToDouble(e.DependencyValues[property.Name]))
                    .ToList();
                return values.Count == 0 ? null : new SubSampleAverage(values.Average(), property.DevicePropertyUnits);
            }
        }

        /// <summary>An average over the sub-samples of a cycle.</summary>
        public class SubSampleAverage
        {
            public SubSampleAverage(double data, DevicePropertyUnits units)
            {
                Data = data;
                Units = units;
            }

            public double Data { get; }

            public DevicePropertyUnits Units { get; }
        }

        /// <summary>
        /// Clears the observer's sub-samples and cycles under one lock. CurrentSubSample is one
        /// counter shared by all observers, so resetting any observer sets it back to 0.
        /// </summary>
        public override void Reset(int observer)
        {
            lock (SyncRoot)
            {
                foreach (var key in _subSamples.Keys.Where(k => k.Observer == observer).ToList())
                {
                    _subSamples.Remove(key);
                }

                CurrentSubSample = 0;
                base.Reset(observer);
            }
        }
    }
}
