/*
 * Maps bool values to two caller-supplied display strings and parses those strings back to bool,
 * with either direction throwing ArgumentException on input it cannot map.
 */
using System;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800.Modules
{
	internal class BooleanFormatter : IDevicePropertyValueFormatter
	{
		readonly string _falseValue;
		readonly string _trueValue;

		public BooleanFormatter(string trueValue, string falseValue)
		{
			_trueValue = trueValue;
			_falseValue = falseValue;
		}

		public string GetValueAsString(object value, Units unit)
		{
			// A null or non-bool value throws; the unit argument is never used.
			if (!(value is bool))
			{
				throw new ArgumentException(Resources.BooleanFormatter_GetValueAsString_Value_must_be_boolean_type_);
			}

			if (!(bool)value)
			{
				return  _falseValue;
			}

			return _trueValue;
		}

		public object GetValueFromString(string value)
		{
			// Matching ignores case under the invariant culture, and the true string is checked
			// first, so if both strings match "Yes" and "yes", parsing "YES" returns true.
			if (String.Compare(value, _trueValue, StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				return true;
			}

			if (String.Compare(value, _falseValue, StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				return false;
			}

			throw new ArgumentException(@"Value does not match true or false string.");
		}
	}
}
