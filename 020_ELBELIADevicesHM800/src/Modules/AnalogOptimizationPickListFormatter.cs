/*
 * Converts AnalogOptimization values to and from the pick list's integer and text forms, and
 * offers the localized speed and accuracy entries as the list.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800.Modules
{
    public class AnalogOptimizationPickListFormatter : PickListValueFormatter
    {
        private readonly IList<string> _values = new List<string>
        {
            Resources.AnalogOptimizationPickListFormatter__values_Speed,
            Resources.AnalogOptimizationPickListFormatter__values_Accuracy
        };

        public override IList<string> PickListValues { get { return _values; } }

        public override int? GetValueAsInt(object value)
        {
            // Null or any other type yields null rather than an index.
            if(value is AnalogOptimization)
            {
                return (int)(AnalogOptimization)value;
            }

            return null;
        }

        public override string GetValueAsString(object value, Units units)
        {
            return value.ToString();
        }

        public override object GetValueFromInt(int value)
        {
            // Casts the integer straight to the enum, and range is not checked here.
            return (AnalogOptimization)value;
        }

        public override object GetValueFromString(string value)
        {
            AnalogOptimization result;

            // Parses by member name; text naming no member returns null.
            if(Enum.TryParse(value, out result))
            {
                return result;
            }

            return null;
        }
    }
}
