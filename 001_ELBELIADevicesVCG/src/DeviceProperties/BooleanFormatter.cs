/*
 * Converts booleans to and from two display strings chosen by the caller, such as a yes label and
 * a no label.
 */
using System;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices.VCG.DeviceProperties
{
    internal class BooleanFormatter : IDevicePropertyValueFormatter
    {
        private readonly string _falseValue;
        private readonly string _trueValue;

        public BooleanFormatter(string trueValue, string falseValue)
        {
            _trueValue = trueValue;
            _falseValue = falseValue;
        }

        /// <summary>
        /// The unit argument is not used, and any value that is not a bool, including null, throws.
        /// </summary>
        public string GetValueAsString(object value, Units unit)
        {
            if (!(value is bool))
            {
                throw new ArgumentException("Value must be boolean type.");
            }

            if ((bool)value == false)
            {
                return _falseValue;
            }

            return _trueValue;
        }

        public object GetValueFromString(string value)
        {
            // Matching ignores case under the invariant culture, and the true string is tested
            // first, so if both strings match the input the result is true.
            if (string.Compare(value, _trueValue, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return true;
            }

            if (string.Compare(value, _falseValue, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return false;
            }

            throw new ArgumentException("Value does not match true or false string.");
        }
    }
}
