using System;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Works out a plot's yield from its harvested weight (kg) and moisture (%), corrected to the
    /// standard moisture, over the plot area given by its width and depth (m). The standard bulk
    /// density (kg/hl) gives the weight of a bushel.
    /// </summary>
    public class YieldCalculator
    {
        private const double SquareMetersPerHectare = 10000.0;
        private const double SquareMetersPerAcre = 4046.8564224;
        private const double HectolitersPerBushel = 0.3523907016688;
        private const double KilogramsPerPound = 0.45359237;

        private readonly double _standardBulkDensity;
        private readonly double _standardMoisture;
        private readonly double _plotArea;

        /// <summary>
        /// Throws when a value would make the yield meaningless, e.g. a plot of zero size.
        /// </summary>
        public YieldCalculator(double standardBulkDensity, double standardMoisture, double plotWidth, double plotDepth)
        {
            if (standardBulkDensity <= 0) throw new ArgumentOutOfRangeException(nameof(standardBulkDensity));
            if (standardMoisture < 0 || standardMoisture >= 100) throw new ArgumentOutOfRangeException(nameof(standardMoisture));
            if (plotWidth <= 0) throw new ArgumentOutOfRangeException(nameof(plotWidth));
            if (plotDepth <= 0) throw new ArgumentOutOfRangeException(nameof(plotDepth));

            _standardBulkDensity = standardBulkDensity;
            _standardMoisture = standardMoisture;
            _plotArea = plotWidth * plotDepth;
        }

        /// <summary>
        /// Yield in kilograms per hectare.
        /// </summary>
        public double CalculateMetricYield(double moisture, double weight)
        {
            return GetStandardMoistureWeight(moisture, weight) / (_plotArea / SquareMetersPerHectare);
        }

        /// <summary>
        /// Yield in bushels per acre.
        /// </summary>
        public double CalculateStandardYield(double moisture, double weight)
        {
            double bushels = GetStandardMoistureWeight(moisture, weight) / (_standardBulkDensity * HectolitersPerBushel);
            return bushels / (_plotArea / SquareMetersPerAcre);
        }

        /// <summary>
        /// Yield in pounds per acre.
        /// </summary>
        public double CalculateForageYield(double moisture, double weight)
        {
            double pounds = GetStandardMoistureWeight(moisture, weight) / KilogramsPerPound;
            return pounds / (_plotArea / SquareMetersPerAcre);
        }

        /// <summary>
        /// The weight the harvest would have at the standard moisture: its dry matter stays the same.
        /// </summary>
        private double GetStandardMoistureWeight(double moisture, double weight)
        {
            return weight * (100.0 - moisture) / (100.0 - _standardMoisture);
        }
    }
}
