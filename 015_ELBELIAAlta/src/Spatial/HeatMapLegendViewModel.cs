/*
 * Builds the colored, labelled entries of a heat map legend from a style maker's color buckets.
 * CreateLegend picks a number format either from the trait's data type or from the width of the
 * minimum-to-maximum range in display units. It then turns each bucket key into a "below", "above"
 * or "from - to" label with a unit suffix and publishes the list as LegendElements. Every
 * constructor reaches CreateLegend, so the style maker and units must be complete before
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.Spatial
{
    public class HeatMapLegendViewModel : SpatialLegendViewModel
    {
        private readonly HeatMapSpatialStyleMaker _styleMaker;
        private readonly DevicePropertyUnits _units;
        /// <summary>
        /// Null unless the legend is built from a trait; when null, the number format is chosen
        /// from the range width.
        /// </summary>
        private readonly DataType? _dataType;

        public HeatMapLegendViewModel(MapContext mapContext, HeatMapSpatialStyleMaker styleMaker,
            DevicePropertyUnits units)
            : base(mapContext)
        {
            // Both fields must be set before CreateLegend runs, because it reads them.
            _styleMaker = styleMaker;
            _units = units;

            CreateLegend();
        }

        /// <summary>
        /// Chains to the first constructor, which already builds the legend once without a data
        /// type, then rebuilds it here so integer traits get whole-number labels.
        /// </summary>
        /// <summary>
        /// The program's form: the legend of a provider that marshals its changes through the dispatcher.
        /// </summary>
        public HeatMapLegendViewModel(MapContext mapContext, HeatMapSpatialStyleMaker styleMaker,
            DevicePropertyUnits units, DorneBex.Mvvm.IAsyncDispatcher dispatcher)
            : this(mapContext, styleMaker, units)
        {
        }

        public HeatMapLegendViewModel(MapContext mapContext, HeatMapSpatialStyleMaker styleMaker,
            DevicePropertyUnits units, Trait trait)
            : this(mapContext, styleMaker, units)
        {
            _styleMaker = styleMaker;
            _units = units;
            _dataType = trait.DataType;

            CreateLegend();
        }

        public sealed override void CreateLegend()
        {
            var neededElements = new List<LegendElement>();
            var displayUnits = DevicePropertyFormatter.ConvertToDisplayUnitsShort(_units);

            string numberFormat;

            // Integer traits always get whole-number labels, whatever the range.
            if (_dataType.HasValue && _dataType.Value == DataType.Int)
                numberFormat = "0";
            else
            {
                // The range is measured in display units, so the precision matches the labels
                // shown. Example with 10 colors, where the first threshold is 9 times 10 = 90: a
                // range of 500 gets "0", 0.005 gets "0.######", 0.5 gets "0.###", 5 gets "0.##"
                // and 30 gets "0.#".
                var convertedRange =
                    DevicePropertyFormatter.GetConvertedValueInDisplayUnits(_units, _styleMaker.Maximum) -
                    DevicePropertyFormatter.GetConvertedValueInDisplayUnits(_units, _styleMaker.Minimum);

                //range is 10 times bigger than the number of colors
                if (convertedRange > (_styleMaker.ColorDictionary.Count - 1)*10)
                    numberFormat = "0";
                else if (convertedRange < 0.01) //range is really small
                    numberFormat = "0.######";
                else if (convertedRange < 1) //range is small
                    numberFormat = "0.###";
                else if (convertedRange < _styleMaker.ColorDictionary.Count - 1)
                    numberFormat = "0.##";
                else //all else
                    numberFormat = "0.#";
            }

            // Each entry pairs a bucket's color with a label, and every label ends with the short
            // display unit.
            foreach (var item in _styleMaker.ColorDictionary)
            {
                // The Double.MinValue and Double.MaxValue keys mark the open-ended buckets, so
                // their labels use the style maker's minimum or maximum instead of the key.
                if (Double.MinValue.Equals(item.Key))
                    neededElements.Add(new LegendElement(item.Value, Resource.HeatMapLegendViewModel_HeatMapLegendViewModel_Below_ + DevicePropertyFormatter.GetConvertedValueInDisplayUnits(_units, _styleMaker.Minimum).ToString(numberFormat, CultureInfo.CurrentCulture) + " " + displayUnits));
                else if (Double.MaxValue.Equals(item.Key))
                    neededElements.Add(new LegendElement(item.Value, Resource.HeatMapLegendViewModel_HeatMapLegendViewModel_Above_ + DevicePropertyFormatter.GetConvertedValueInDisplayUnits(_units, _styleMaker.Maximum).ToString(numberFormat,CultureInfo.CurrentCulture) + " " + displayUnits));
                else
                {
                    // Each ordinary bucket spans from its key up to the key plus RangeIncrement.
                    // Both ends are converted only after the addition, so the increment is applied
                    // in device units.
                    var curKey = item.Key;
                    var incrKey = item.Key + _styleMaker.RangeIncrement;

                    curKey = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(_units, curKey);
                    incrKey = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(_units, incrKey);

                    neededElements.Add(new LegendElement(item.Value,
                                                         curKey.ToString(numberFormat, CultureInfo.CurrentCulture) +
                                                         " - " +
                                                         incrKey.ToString(numberFormat, CultureInfo.CurrentCulture) +
                                                         " " + displayUnits));
                }
            }

            // Entries are listed in the reverse of the dictionary's enumeration order.
            neededElements.Reverse();

            // LegendElements is replaced as a whole rather than edited, so each call discards the
            // previous legend.
            LegendElements = new ReadOnlyCollection<LegendElement>(neededElements);
        }
    }
}
