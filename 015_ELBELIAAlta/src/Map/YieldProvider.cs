using System;
using System.Threading.Tasks;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using static ELBELIA.Devices.DeviceProperties.GrainGageDataUnits;
using JS.Common.Caching;

namespace ELBELIA.Alta.Map
{
   
    /// <summary>
    /// This class handles the calculation of the yield for a plot. The yield is cached in a Concurrent LRU cache.
    ///  This prevents recalculating the yield each time a plot is rendered. The yield is recalculated only if the
    /// underlying weight or moisture is updated, or if the yield calculator is updated.
    /// </summary>
    public class YieldProvider
    {
        /// <summary>
        /// Raised when the yield provider changes the yield for any plots
        /// </summary>
        public event EventHandler Changed;

        private readonly IMapStorage _storage;
        private readonly Units _units;
        private readonly YieldSettings _settings;
        /// <summary>
        /// Cache of up to 1000 plot yields; a null result is cached too, so a plot without data is
        /// not reread until invalidated.
        /// </summary>
        private readonly ConcurrentLruCache<PlotKey, double?> _yieldCache;
        private YieldCalculator _yieldCalculator;

        public YieldProvider(IGeoMapStorage storage, Units units, YieldSettings settings)
            : this(storage?.AsMapStorage(), units, settings)
        {
        }

        public YieldProvider(IMapStorage storage, Units units, YieldSettings settings)
        {
            if (storage == null) throw new ArgumentNullException("storage");

            _storage = storage;
            _units = units;
            _settings = settings;

            _yieldCache = new ConcurrentLruCache<PlotKey, double?>(key =>
            {
                // Without a valid calculator every plot yields null until the settings produce a
                // valid one.
                if (_yieldCalculator == null)
                {
                    return null;
                }

                // get the weight and moisture associated with the plot/range/map
                var weight = _storage.GetWeightData(key, _settings.RepId);
                if (weight == null) return null;
                var moisture = _storage.GetMoistureData(key, _settings.RepId);

                
                // Missing moisture only falls back to StandardMoisture when the map has no
                // Moisture trait; if the trait exists but the plot has no reading, yield stays
                // null.
                if (moisture == null)
                {
                    // fallback completely on standard moisture if the trait does not exist
                    if (_storage.GetTrait(ReservedTraits.Moisture) == null)
                    {
                        moisture = _settings.StandardMoisture;
                    }
                    else
                    {
                        return null;
                    }
                }

                // The weight is converted to metric before every calculation, whichever display
                // units are chosen.
                double WeightMetricValue = (double)WeightDataSourceUnits.ConvertToMetric(weight.Value);

                // Calculate the corresponding yield based on the data unit and units setting
                    if (_units == Units.Metric)
                    {
                        // Metric mode ignores IsForageYield; only English units tell forage from
                        // standard yield.
                        return _yieldCalculator.CalculateMetricYield(moisture.Value, WeightMetricValue);
                    }

                    if (_settings.IsForageYield)
                    {
                        return _yieldCalculator.CalculateForageYield(moisture.Value, WeightMetricValue);
                    }

                    return _yieldCalculator.CalculateStandardYield(moisture.Value, WeightMetricValue);
                
            }, 1000);

            // Runs after the cache exists because CreateYieldCalculator invalidates the cache and
            // raises Changed.
            CreateYieldCalculator(settings);
        }

        /// <summary>
        /// Gets the yield for the given plotkey
        /// </summary>
        /// <param name="plotKey"></param>
        /// <returns></returns>
        public ValueTask<double?> GetYield(PlotKey plotKey)
        {
            return new ValueTask<double?>(_yieldCache.Get(plotKey));
        }

        protected virtual void RaiseChanged()
        {
            var handler = Changed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void CreateYieldCalculator(YieldSettings settings)
        {
            try
            {
                // A settings object with zero values makes the calculator constructor throw
                // ArgumentException, which leaves yield disabled.
                _yieldCalculator = new YieldCalculator(settings.StandardBulkDensity, settings.StandardMoisture, settings.PlotWidth, settings.PlotDepth);
            }
            catch (ArgumentException)
            {
                // the user may have cleared the settings resulting in zeroes
                _yieldCalculator = null;
            }

            // Every cached yield depends on the calculator, so all entries are dropped when it is
            // replaced, even when it becomes null.
            _yieldCache.InvalidateAll();
            RaiseChanged();
        }

        /// <summary>
        /// Invalidates the cached yield for the plot. If the yield is requested again, it will be recalculated. 
        /// </summary>
        /// <param name="plotKey"></param>
        public void Invalidate(PlotKey plotKey)
        {
            // Callers must call this when a plot's weight or moisture changes; otherwise the
            // cached yield stays stale.
            _yieldCache.Invalidate(plotKey);
        }

        /// <summary>
        /// Returns the yield value for the plot ready for display in the UI. As of now this does not include the unit.
        /// </summary>
        /// <param name="plotKey"></param>
        /// <returns></returns>
        public async ValueTask<double?> GetDisplayYield(PlotKey plotKey)
        {
            var result = await GetYield(plotKey);
            if (result == null)  return null;

            //The <see cref="YieldCalculator"/> gives results in KilogramsPerHectare or MetricTonsPerHectare
            double value = Convert.ToDouble(result, System.Globalization.CultureInfo.CurrentCulture);
            // Metric values are turned from kg/ha into t/ha, e.g. 8500 kg/ha shows as 8.5.
            if (_units == Units.Metric)
            {
                // Convert result to MetricTonsPerHectare
                value = (double)JS.Common.Units.UnitConverter.ConvertValue(value,
                                                                                JS.Common.Units.Unit.KilogramsPerHectare,
                                                                                JS.Common.Units.Unit.MetricTonsPerHectare);
            }
            else if (_settings.IsForageYield)
            {
                // Convert result to TonsPerAcre
                value = (double)JS.Common.Units.UnitConverter.ConvertValue(value,
                                                                                JS.Common.Units.Unit.PoundsPerAcre,
                                                                                JS.Common.Units.Unit.TonsPerAcre);
            }

            return value;
        }
    }
}
