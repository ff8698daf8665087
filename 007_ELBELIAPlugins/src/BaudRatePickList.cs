/*
 * Supplies a fixed pick list of standard serial baud rates, from 110 to 128000, and converts a
 * chosen value between int, string and boxed object forms for the device property framework.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Plugins
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public class BaudRatePickList : PickListValueFormatter
    {
        private readonly List<int> _baudrates;

        public BaudRatePickList()
        {
            // Kept in ascending order, and PickListValues lists them in that order.
            _baudrates = new List<int>
                         {
                             110,
                             300,
                             600,
                             1200,
                             2400,
                             4800,
                             9600,
                             14400,
                             19200,
                             28800,
                             38400,
                             56000,
                             57600,
                             115200,
                             128000
                         };
        }

        /// <summary>
        /// Builds a new string list on each read, e.g. 9600 becomes "9600", so changing the
        /// returned list leaves the stored rates as they are.
        /// </summary>
        public override IList<string> PickListValues => _baudrates.ConvertAll(System.Convert.ToString);

        /// <summary>
        /// An int passes through unchanged. A null or empty string, or any value that is neither
        /// int nor string, gives null. Other strings are parsed, so "abc" throws.
        /// </summary>
        public override int? GetValueAsInt(object value)
        {
            if (value is int)
                return (int) value;

            var valueAsString = value as string;
            if (string.IsNullOrEmpty(valueAsString))
                return null;

            return System.Convert.ToInt32(valueAsString);
        }

        public override string GetValueAsString(object value, Units unit)
        {
            return System.Convert.ToString(value);
        }

        public override object GetValueFromInt(int value)
        {
            return value;
        }

        public override object GetValueFromString(string value)
        {
            return System.Convert.ToInt32(value);
        }
    }
}
