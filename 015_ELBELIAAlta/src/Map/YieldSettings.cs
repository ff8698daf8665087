using System;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Units;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// The settings that a yield provider uses to calculate a plot's yield
    /// </summary>
    public record YieldSettings
    {
        //NOTICE: The units for weight and moisture are defined in the <see cref="WeightDataSourceUnits"/>class.
        public static readonly DevicePropertyUnits BulkDensityUnits =new DevicePropertyUnits(Unit.KilogramsPerHectoliter, Unit.KilogramsPerHectoliter, Unit.PoundsPerBushel);
        /// <summary>
        /// English and metric yield units each have a single unit, so the stored value and the
        /// displayed value share that unit.
        /// </summary>
        public static readonly DevicePropertyUnits EnglishYieldUnits = new DevicePropertyUnits(Unit.BushelsPerAcre); 
        public static readonly DevicePropertyUnits ForageEnglishYieldUnits = new DevicePropertyUnits(Unit.TonsPerAcre); 
        public static readonly DevicePropertyUnits MetricYieldUnits = new DevicePropertyUnits(Unit.MetricTonsPerHectare);
        public static readonly DevicePropertyUnits MoistureUnits = new DevicePropertyUnits(Unit.Percent);//see WeightDataSourceUnits
        /// <summary>
        /// Plot sizes are stored in meters and shown in feet for English display, e.g. 1.5 m shows
        /// as about 4.92 ft.
        /// </summary>
        public static readonly DevicePropertyUnits PlotDimensionsUnits = new DevicePropertyUnits(Unit.Meter,Unit.Meter, Unit.Feet); 

        public YieldSettings(double standardBulkDensity, 
                             double standardMoisture, 
                             double plotWidth, 
                             double plotDepth)
        {
            StandardBulkDensity = standardBulkDensity;
            StandardMoisture = standardMoisture;
            PlotWidth = plotWidth;
            PlotDepth = plotDepth;
        }

        public double StandardBulkDensity { get; set; }
        public double StandardMoisture { get; set; }
        public double PlotWidth { get; set; }
        public double PlotDepth { get; set; }
        /// <summary>
        /// Yield limits are held separately for each unit system and are not converted into one
        /// another.
        /// </summary>
        public double EnglishMaximumYield { get; set; }
        public double EnglishMinimumYield { get; set; }
        public double MetricMaximumYield { get; set; }
        public double MetricMinimumYield { get; set; }
        /// <summary>
        /// Passed to storage with every weight and moisture read; null is passed through unchanged.
        /// </summary>
        public DateTime? RepId { get; set; }
        /// <summary>
        /// The program's name for <see cref="RepId"/>: the repetitive id its yield settings screen selects.
        /// </summary>
        public object RepetitiveId { get => RepId; init => RepId = (DateTime?)value; }
        public bool IsForageYield { get; set; }

        /// <summary>
        /// Gets the standard bulk density in display units from metric
        /// </summary>
        /// <returns></returns>
        public double GetStandardBulkDensity(Units units)
        {
            //NOTICE: The units for weight and moisture are defined in the <see cref="WeightDataSourceUnits"/>class.
            //The results uses the DisplayUnits defined above (<see cref="BulkDensityUnits"/>).
            return Convert.ToDouble(DevicePropertyFormatter.GetConvertedValueInDisplayUnits(BulkDensityUnits,StandardBulkDensity));
        }

        /// <summary>
        /// Gets the width of the plot in display units from metric
        /// </summary>
        /// <returns></returns>
        public double GetPlotWidth(Units units)
        {
            return Convert.ToDouble(DevicePropertyFormatter.GetConvertedValueInDisplayUnits(PlotDimensionsUnits, PlotWidth));

        }

        /// <summary>
        /// Gets the depth of the plot in display units from metric
        /// </summary>
        /// <returns></returns>
        public double GetPlotDepth(Units units)
        {
            return Convert.ToDouble(DevicePropertyFormatter.GetConvertedValueInDisplayUnits(PlotDimensionsUnits,PlotDepth));
        }

        /// <summary>
        /// Gets the minimum yield in display units from metric
        /// </summary>
        /// <returns></returns>
        public double GetMinimumYield(Units units)
        {
            if (units == Units.English)
            {
                return Convert.ToDouble(DevicePropertyFormatter.GetConvertedValueInDisplayUnits(EnglishYieldUnits,EnglishMinimumYield));
            }
            return
                Convert.ToDouble(DevicePropertyFormatter.GetConvertedValueInDisplayUnits(MetricYieldUnits,MetricMinimumYield));
        }

        /// <summary>
        /// Gets the maximum yield in display units from metric
        /// </summary>
        /// <returns></returns>
        public double GetMaximumYield(Units units)
        {
            if (units == Units.English)
            {
                return
                   Convert.ToDouble(DevicePropertyFormatter.GetConvertedValueInDisplayUnits(EnglishYieldUnits,EnglishMaximumYield));
            }
            return
                Convert.ToDouble(DevicePropertyFormatter.GetConvertedValueInDisplayUnits(MetricYieldUnits, MetricMaximumYield));
        }
    }
}
