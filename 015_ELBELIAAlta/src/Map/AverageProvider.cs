/*
 * Keeps running means of moisture, test weight and yield over the plots inside the current submap
 * bounds, for display. Full recalculations walk the plots in harvest sequence order as tasks on a
 * dedicated lowest-priority scheduler, reset the aggregators, refill them and bracket the work
 * with the Recalculating and Changed events. Between recalculations, the storage access's
 * TraitDataChanged subscription adds single data points as Weight, Moisture or TestWeight values
 * arrive. When the map has a Moisture trait, the first Moisture or Weight change for a plot parks
 * it in a wait list and the next one for that plot computes its yield; without that trait the
 * settings' standard moisture stands in. A lock guards the yield calculator and the wait list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Data.Statistics;
using JS.Common.Tasks;
using JS.Common.Units;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Handles calculating averages to be displayed on the UI.
    /// </summary>
    public class AverageProvider : IAverageProvider
    {
        /// <summary>
        /// Map-level view of the storage, used for every trait and plot lookup.
        /// </summary>
        private readonly IMapStorage _storage;
        /// <summary>
        /// Kept so Dispose can remove the TraitDataChanged handler added in the constructor.
        /// </summary>
        private readonly IMapStorageAccess _storageAccess;
        /// <summary>
        /// Optional range/row bounds; IsInsideBounds treats null as no filtering.
        /// </summary>
        private readonly MapContext _subMapContext;
        /// <summary>
        /// Selects the test weight display unit and which yield formula GetYieldDataPoint applies.
        /// </summary>
        private readonly Units _units;

        /// <summary>
        /// Replaced under _lock by ChangeYieldSettings and read under the same lock in
        /// GetYieldDataPoint.
        /// </summary>
        private YieldCalculator _yieldCalculator;
        /// <summary>
        /// True when the map defines a Moisture trait; when false, a plot with no moisture value
        /// uses _expectedMoisture instead of being skipped or waiting.
        /// </summary>
        private bool _hasMoisture;
        /// <summary>
        /// Standard moisture from the settings, substituted for a missing moisture value when
        /// _hasMoisture is false.
        /// </summary>
        private double _expectedMoisture;

        /// <summary>
        /// Guards both _yieldCalculator replacement and every access to _yieldWaitList.
        /// </summary>
        private readonly object _lock = new object();

        // Averages
        private readonly VarianceAggregator _moistureAverager = new VarianceAggregator();
        /// <summary>
        /// Every recalculation and incremental update is queued as a task on this scheduler, so the
        /// work leaves the caller's thread and runs at lowest priority.
        /// </summary>
        private readonly DedicatedTaskScheduler _scheduler = new DedicatedTaskScheduler(ThreadPriority.Lowest, "Averaging Scheduler", true);
        private readonly VarianceAggregator _testWeightAverager = new VarianceAggregator();
        private readonly VarianceAggregator _yieldAverager = new VarianceAggregator();
        /// <summary>
        /// Plots for which one Moisture or Weight change has arrived and yield is held until the
        /// next one.
        /// </summary>
        private readonly List<PlotKey> _yieldWaitList = new List<PlotKey>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="units">The device measuring units.</param>
        /// <param name="storageAccess">The storage provider.</param>
        /// <param name="settings">The <see cref="YieldSettings"/>.</param>
        public AverageProvider(Units units, IMapStorageAccess storageAccess, YieldSettings settings)
        {
            // Both arguments are dereferenced below, so nulls are rejected before any field is
            // set.
            if (storageAccess == null)
            {
                throw new ArgumentNullException(nameof(storageAccess));
            }

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            _units = units;
            _storageAccess = storageAccess;
            _storage = storageAccess.Storage.AsMapStorage();

            // SubmapContext may be null, in which case IsInsideBounds accepts every plot.
            _subMapContext = storageAccess.MapContext.SubmapContext;
           
            // Incremental updates can begin as soon as this handler is attached; Dispose detaches
            // it.
            storageAccess.TraitDataChanged += WhenTraitDataChanges;

            _yieldCalculator = new YieldCalculator(settings.StandardBulkDensity, settings.StandardMoisture, settings.PlotWidth, settings.PlotDepth);
            _expectedMoisture = settings.StandardMoisture;
            // These trait names must match the names compared against in WhenTraitDataChanges.
            Trait weightTrait = _storage.GetTrait("Weight"); 
            Trait moistureTrait = _storage.GetTrait("Moisture");

            _hasMoisture = moistureTrait != null;
            
            // A repetitive Weight trait makes RepetitiveId today's date, which every weight and
            // moisture read passes to storage and which switches the non-metric yield formula to
            // forage; it is set only here, so it stays fixed for the provider's lifetime.
            if (weightTrait != null && weightTrait.Repetitive)
            {
                RepetitiveId = DateTime.Now.Date;
            }
            else
            {
                RepetitiveId = null;
            }
        }

        /// <summary>
        /// The program's form: builds the provider off the caller's thread, since the constructor
        /// reads the map's Weight and Moisture traits.
        /// </summary>
        public static Task<AverageProvider> Create(Units units, IMapStorageAccess storageAccess, YieldSettings settings)
        {
            // The constructor does trait lookups, so Task.Run moves it onto the thread pool.
            return Task.Run(() => new AverageProvider(units, storageAccess, settings));
        }

        #region Properties

        public double? MoistureAverage
        {
            get { return _moistureAverager.Mean; }
        }

        /// <summary>
        /// Today's date when Weight is repetitive, otherwise null; set only in the constructor.
        /// </summary>
        public DateTime? RepetitiveId { get; private set; }

        public double? TestWeightAverage
        {
            get { return _testWeightAverager.Mean; }
        }

        public double? YieldAverage
        {
            get { return _yieldAverager.Mean; }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Swaps the calculator under _lock so a yield computation already running finishes with
        /// one consistent set of settings, then queues a full yield recalculation because existing
        /// points were computed with the old settings.
        /// </summary>
        public void ChangeYieldSettings(YieldSettings yieldSettings)
        {
            lock (_lock)
            {
                _yieldCalculator = new YieldCalculator(
                    yieldSettings.StandardBulkDensity,
                    yieldSettings.StandardMoisture,
                    yieldSettings.PlotWidth,
                    yieldSettings.PlotDepth);
            }

            _expectedMoisture = yieldSettings.StandardMoisture;

            RecalculateYield();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Resets and refills all three averages in a single pass over the plots, raising all three
        /// Recalculating events first and all three Changed events only after the pass.
        /// </summary>
        public void RecalculateAll()
        {
            Task.Factory.StartNew(() =>
            {
                    // Raise the event that recalculation has started.
                    RaiseRecalculatingMoistureAverage();
                    RaiseRecalculatingTestWeightAverage();
                RaiseRecalculatingYieldAverage();

                    // Easier to calculate everything in the same loop.
                    _yieldAverager.Reset();
                    _moistureAverager.Reset();
                    _testWeightAverager.Reset();

                    // Each in-bounds plot is projected to its weight, moisture and test weight
                    // values, with weight and moisture read for RepetitiveId.
                    foreach (var dataSet in _storage.GetPlotsInSequenceOrder(NavigationOrder.Harvest)
                        .Where(IsInsideBounds)
                        .Select(plot => new
                        {
                            WeightData = _storage.GetWeightData(plot, RepetitiveId),
                            MoistureData = _storage.GetMoistureData(plot, RepetitiveId),
                            TestWeightData = _storage.GetTestWeightData(plot)
                        }))
                    {
                        // If There is no moisture data available, default to the expected moisture.
                        if (dataSet.MoistureData != null || !_hasMoisture)
                        {
                            // Reached only when a moisture value exists or the map has no Moisture
                            // trait. Example: with no Moisture trait, a plot with weight and no
                            // moisture adds _expectedMoisture to the moisture average and a yield
                            // computed at that moisture. With the trait, such a plot adds neither.
                            double moisture = dataSet.MoistureData ?? _expectedMoisture;

                            _moistureAverager.AddDataPoint(moisture);

                            if (dataSet.WeightData != null)
                            {
                                _yieldAverager.AddDataPoint(GetYieldDataPoint(dataSet.WeightData.Value, moisture));
                            }
                        }

                        if (dataSet.TestWeightData != null)
                        {
                            // Test weight is stored in kilograms per hectolitre and converted to
                            // pounds per bushel unless units are metric.
                            Unit convertTo = _units == Units.Metric ?
                                Unit.KilogramsPerHectoliter :
                                Unit.PoundsPerBushel;

                            double testWeight = (double)UnitConverter.ConvertValue(dataSet.TestWeightData.Value, Unit.KilogramsPerHectoliter, convertTo);
                            _testWeightAverager.AddDataPoint(testWeight);
                        }
                    }

                    // Changed events follow the whole pass, so listeners never see a partly
                    // refilled average reported as finished.
                    RaiseMoistureAverageChanged();
                        RaiseTestWeightAverageChanged();
                        RaiseYieldAverageChanged();
            }, CancellationToken.None, TaskCreationOptions.None, _scheduler);
        }

        /// <summary>
        /// Counts only plots with a stored moisture value; unlike RecalculateAll, it does not
        /// substitute _expectedMoisture when the map lacks a Moisture trait.
        /// </summary>
        public void RecalculateMoisture()
        {
            Task.Factory.StartNew(() =>
            {
                    RaiseRecalculatingMoistureAverage();
                    _moistureAverager.Reset();

                    foreach (double? moistureData in _storage.GetPlotsInSequenceOrder(NavigationOrder.Harvest)
                        .Where(IsInsideBounds)
                        .Select(plot => _storage.GetMoistureData(plot, RepetitiveId))
                        .Where(moistureData => moistureData != null))
                    {
                        _moistureAverager.AddDataPoint(moistureData.Value);
                    }

                    RaiseMoistureAverageChanged();
            }, CancellationToken.None, TaskCreationOptions.None, _scheduler);
        }

        public void RecalculateTestWeight()
        {
            Task.Factory.StartNew(() =>
            {
                    RaiseRecalculatingTestWeightAverage();
                    _testWeightAverager.Reset();

                    // The Where removes nulls before the foreach converts each double? to double,
                    // so the conversion never meets a null.
                    foreach (double testWeightData in _storage.GetPlotsInSequenceOrder(NavigationOrder.Harvest)
                        .Where(IsInsideBounds)
                        .Select(plot => _storage.GetTestWeightData(plot))
                        .Where(moistureData => moistureData != null))
                    {
                        Unit convertTo = _units == Units.Metric ?
                                Unit.KilogramsPerHectoliter :
                                Unit.PoundsPerBushel;

                        double testWeight = (double)UnitConverter.ConvertValue(testWeightData, Unit.KilogramsPerHectoliter, convertTo);
                        _testWeightAverager.AddDataPoint(testWeight);
                    }

                    RaiseTestWeightAverageChanged();
            }, CancellationToken.None, TaskCreationOptions.None, _scheduler);
        }

        /// <summary>
        /// Rebuilds only the yield average, using the same plot rules as the yield part of
        /// RecalculateAll.
        /// </summary>
        public void RecalculateYield()
        {
            Task.Factory.StartNew(
                () =>
                {
                    RaiseRecalculatingYieldAverage();
                    _yieldAverager.Reset();

                    // Easier to calculate everything in the same loop.
                    foreach (var dataSet in _storage.GetPlotsInSequenceOrder(NavigationOrder.Harvest)
                        .Where(IsInsideBounds)
                        .Select(plot => new
                        {
                            WeightData = _storage.GetWeightData(plot, RepetitiveId),
                            MoistureData = _storage.GetMoistureData(plot, RepetitiveId)
                        }))
                    {
                        // Without a Moisture trait and with no stored moisture, the standard
                        // moisture is used; in every other case a plot counts only when both
                        // weight and moisture are stored. Example: trait absent but moisture 14
                        // stored with weight present, so the stored 14 is used.
                        if (dataSet.MoistureData == null && !_hasMoisture)
                        {
                            if (dataSet.WeightData != null)
                            {
                                _yieldAverager.AddDataPoint(GetYieldDataPoint(dataSet.WeightData.Value, _expectedMoisture));
                            }
                        }
                        else if (dataSet.WeightData != null)
                        {
                            if (dataSet.MoistureData != null)
                            {
                                _yieldAverager.AddDataPoint(GetYieldDataPoint(dataSet.WeightData.Value, dataSet.MoistureData.Value));
                            }
                        }
                    }

                    RaiseYieldAverageChanged();
                },
                CancellationToken.None,
                TaskCreationOptions.None,
                _scheduler);
        }

        #endregion Public Methods

        #region Protected

        /// <summary>
        /// Disposes the scheduler, then detaches the trait-data handler so storage changes no
        /// longer queue work.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_scheduler != null)
                {
                    _scheduler.Dispose();
                }

                if (_storage != null)
                {
                    _storageAccess.TraitDataChanged -= WhenTraitDataChanges;
                }
            }
        }
        #endregion Protected

        #region Event Implementation

        /// <summary>
        /// All Recalculating and Changed events are raised inside tasks on _scheduler, so handlers
        /// run on that scheduler's thread rather than the caller's.
        /// </summary>
        public event EventHandler MoistureAverageChanged;

        protected virtual void RaiseMoistureAverageChanged()
        {
            var handlers = MoistureAverageChanged;
            handlers?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler RecalculatingMoistureAverage;

        protected virtual void RaiseRecalculatingMoistureAverage()
        {
            var handlers = RecalculatingMoistureAverage;
            handlers?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler RecalculatingTestWeightAverage;

        protected virtual void RaiseRecalculatingTestWeightAverage()
        {
            var handlers = RecalculatingTestWeightAverage;
            handlers?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler RecalculatingYieldAverage;

        protected virtual void RaiseRecalculatingYieldAverage()
        {
            var handlers = RecalculatingYieldAverage;
            handlers?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler TestWeightAverageChanged;

        protected virtual void RaiseTestWeightAverageChanged()
        {
            var handlers = TestWeightAverageChanged;
            handlers?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler YieldAverageChanged;

        protected virtual void RaiseYieldAverageChanged()
        {
            var handlers = YieldAverageChanged;
            handlers?.Invoke(this, EventArgs.Empty);
        }

        #endregion Event Implementation

        #region Private Methods

        /// <summary>
        /// Converts the raw weight to metric, then picks the formula: metric units use the metric
        /// yield, otherwise a set RepetitiveId selects forage yield and a null one the standard
        /// yield. Example: imperial units with repetitive Weight go to CalculateForageYield.
        /// Returns 0 when no calculator is set.
        /// </summary>
        private double GetYieldDataPoint(double weightData, double moistureData)
        {
            lock (_lock)
            {
                if (_yieldCalculator == null)
                {
                    return 0;
                }

                // Converts from the weight data source's units into metric before any yield
                // formula sees it.
                var weight = (double)GrainGageDataUnits.WeightDataSourceUnits.ConvertToMetric(weightData);
                double metricYield;

                if (_units == Units.Metric)
                {
                    metricYield = _yieldCalculator.CalculateMetricYield(moistureData, weight);
                }
                else if (RepetitiveId != null)
                {
                    metricYield = _yieldCalculator.CalculateForageYield(moistureData, weight);
                }
                else
                {
                    metricYield = _yieldCalculator.CalculateStandardYield(moistureData, weight);
                }

                return metricYield;
            }
        }

        /// <summary>
        /// Both bounds are inclusive. Example: StartRange 2 and EndRange 5 accept ranges 2 through
        /// 5 and reject 6; rows are checked the same way.
        /// </summary>
        private bool IsInsideBounds(PlotKey plotKey)
        {
            if (_subMapContext != null)
            {
                if (plotKey.PlotRange > _subMapContext.EndRange || plotKey.PlotRange < _subMapContext.StartRange)
                {
                    return false;
                }

                if (plotKey.PlotRow > _subMapContext.EndRow || plotKey.PlotRow < _subMapContext.StartRow)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Event handler for trait data changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WhenTraitDataChanges(object sender, PlotDataChangedEventArgs<TraitDataKey> e)
        {
            // Changes without a data key carry no plot to update, so they are ignored.
            if (e.DataKey == null)
            {
                return;
            }

            // Out-of-bounds plots are dropped so incremental points match what a full
            // recalculation would include.
            if (!IsInsideBounds(e.DataKey.PlotKey))
            {
                return;
            }

            // Test Weight.
            if ("TestWeight".Equals(e.DataKey.TraitName))
            {
                // Adds the plot's current test weight, converted the same way as in the
                // recalculations, and raises the change event only when a value exists.
                Task.Factory.StartNew(() =>
                    {
                        var testWeightData = _storage.GetTestWeightData(e.DataKey.PlotKey);

                        if (testWeightData != null)
                        {
                            Unit convertTo = _units == Units.Metric ?
                                    Unit.KilogramsPerHectoliter :
                                    Unit.PoundsPerBushel;

                            double testWeight = (double)UnitConverter.ConvertValue(testWeightData.Value, Unit.KilogramsPerHectoliter, convertTo);
                            _testWeightAverager.AddDataPoint(testWeight);

                            RaiseTestWeightAverageChanged();
                        }
                    },
                    CancellationToken.None,
                    TaskCreationOptions.None,
                    _scheduler);
            }

            // Moisture
            if ("Moisture".Equals(e.DataKey.TraitName))
            {
                Task.Factory.StartNew(() =>
                    {
                        // The value is read from storage when the task runs, not taken from the
                        // event arguments.
                        var moistureData = _storage.GetMoistureData(e.DataKey.PlotKey, RepetitiveId);

                        if (moistureData != null)
                        {
                            _moistureAverager.AddDataPoint(moistureData.Value);

                            RaiseMoistureAverageChanged();
                        }
                    },
                    CancellationToken.None,
                    TaskCreationOptions.None,
                    _scheduler);
            }

            // Yield
            if ("Moisture".Equals(e.DataKey.TraitName) ||
                     "Weight".Equals(e.DataKey.TraitName))
            {
                // The wait-list check, removal and add happen under _lock, so concurrent Weight
                // and Moisture events for one plot see a consistent list.
                lock (_lock)
                {
                    // If the item is in the wait list, or there is no moisture, do the calculations.
                    if (_yieldWaitList.Contains(e.DataKey.PlotKey) || !_hasMoisture)
                    {
                        // RemoveAll clears every entry for the plot, including duplicates.
                        _yieldWaitList.RemoveAll(x => x == e.DataKey.PlotKey);

                        Task.Factory.StartNew(() =>
                            {
                                var moistureData = _storage.GetMoistureData(e.DataKey.PlotKey, RepetitiveId);
                                var weightData = _storage.GetWeightData(e.DataKey.PlotKey, RepetitiveId);

                                // Same rule as RecalculateYield: standard moisture only when the
                                // trait is absent and no value is stored, otherwise both stored
                                // values are required.
                                if (moistureData == null && !_hasMoisture)
                                {
                                    if (weightData != null)
                                    {
                                        _yieldAverager.AddDataPoint(GetYieldDataPoint(weightData.Value, _expectedMoisture));
                                        RaiseYieldAverageChanged();
                                    }
                                }
                                else if (moistureData != null && weightData != null)
                                {
                                    _yieldAverager.AddDataPoint(GetYieldDataPoint(weightData.Value, moistureData.Value));
                                    RaiseYieldAverageChanged();
                                }
                            },
                            CancellationToken.None,
                            TaskCreationOptions.None,
                            _scheduler);
                    }
                    else
                    {
                        // First Moisture or Weight change for this plot; yield waits for the next
                        // one.
                        _yieldWaitList.Add(e.DataKey.PlotKey);
                    }
                }
            }
        }

        #endregion Private Methods
    }
}
