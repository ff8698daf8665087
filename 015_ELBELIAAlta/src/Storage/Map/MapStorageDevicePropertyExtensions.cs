/*
 * Writes a reading taken from a device property into map storage, under a trait data key built
 * from the trait and the plot. Plot readings are first converted, with the invariant culture, to
 * the trait's declared data type, and then the matching typed save is called. Cycle and sub-cycle
 * readings are always converted to double. Each method logs the save at trace level before saving,
 * and the log call tolerates a null logger or property.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Devices.DeviceProperties;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// Saves a device property's value to the trait it is bound to, in the trait's data type; a
    /// repetitive trait takes today's repetition.
    /// </summary>
    public static class MapStorageDevicePropertyExtensions
    {
        public static Task SavePlotData(this IGeoMapStorage storage, ILogger logger, IDeviceProperty property, object value, PlotKey plotKey, Trait trait)
        {
            var key = GetKey(trait, plotKey);
            logger?.LogTrace("Saving {Property} value '{Value}' to trait {Trait} for {PlotKey}", property?.Name, value, trait.Name, plotKey);
            // Int, Float and DateTime select the typed overload, and every other data type is
            // saved as text. Convert throws before anything is saved when the value cannot become
            // the target type: the string "abc" for an Int trait raises FormatException. A double
            // of 2.5 for an Int trait is stored as 2, because Convert rounds halves to even.
            switch (trait.DataType)
            {
                case DataType.Int:
                    return storage.SavePlotData(Convert.ToInt32(value, CultureInfo.InvariantCulture), key);
                case DataType.Float:
                    return storage.SavePlotData(Convert.ToDouble(value, CultureInfo.InvariantCulture), key);
                case DataType.DateTime:
                    return storage.SavePlotData(Convert.ToDateTime(value, CultureInfo.InvariantCulture), key);
                default:
                    return storage.SavePlotData(Convert.ToString(value, CultureInfo.InvariantCulture), key);
            }
        }

        public static Task SaveCyclePropertyData(this IGeoMapStorage storage, ILogger logger, IDeviceProperty property, object value, PlotKey plotKey, int cycle, Trait trait)
        {
            logger?.LogTrace("Saving {Property} value '{Value}' to trait {Trait} for {PlotKey} cycle {Cycle}", property?.Name, value, trait.Name, plotKey, cycle);
            // This method has no data-type switch, so the value must convert to double whatever
            // the trait's type is.
            return storage.SaveCycleData(Convert.ToDouble(value, CultureInfo.InvariantCulture), GetKey(trait, plotKey), cycle);
        }

        public static Task SaveSubCyclePropertyData(this IGeoMapStorage storage, ILogger logger, IDeviceProperty property, object value, PlotKey plotKey, int cycle, int subCycle, Trait trait)
        {
            logger?.LogTrace("Saving {Property} value '{Value}' to trait {Trait} for {PlotKey} cycle {Cycle}.{SubCycle}", property?.Name, value, trait.Name, plotKey, cycle, subCycle);
            return storage.SaveSubCycleData(Convert.ToDouble(value, CultureInfo.InvariantCulture), GetKey(trait, plotKey), cycle, subCycle);
        }

        /// <summary>
        /// A repetitive trait gets today's date (date part only) as its repeat day and any other
        /// trait gets None. Saves of the same repetitive trait on two different days therefore land
        /// under two different keys.
        /// </summary>
        private static TraitDataKey GetKey(Trait trait, PlotKey plotKey) =>
            new TraitDataKey(trait.Name, trait.Repetitive ? RepetitiveId.Today : RepetitiveId.None, plotKey);
    }
}
