/*
 * Checks that a setting value is an actuator number in one of three inclusive ranges: 0–6, 17–24
 * or 33–40. Ints are checked directly. Other values are first converted with Convert.ChangeType,
 * and any failure during conversion or checking is rethrown as a PropertyValueValidationException
 * carrying the value's type and value. Coerce performs the conversion alone, without the range
 * check.
 */
using System;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Properties;

namespace ELBELIA.Devices.VCG.Commands
{
    public class ActuatorNumberValidator : DevicePropertyValueValidator
    {
        public ActuatorNumberValidator() : base(typeof (int))
        {
        }

        /// <summary>
        /// Validate the value 
        /// </summary>
        /// <param name="value">Value to validate</param>
        /// <exception cref="PropertyValueValidationException">An invalid value has been provided</exception>
        protected override void ValidateValue(object value)
        {
            // A boxed int skips conversion. Other types are converted first; for example, the
            // string "20" passes and "7" fails.
            if (value is int)
            {
                ValidateActuatorNumber((int) value);
            }
            else
            {
                try
                {
                    ValidateActuatorNumber((int)Convert.ChangeType(value, typeof(int)));
                }
                catch (Exception exception)
                {
                    // This catch also wraps the range error thrown inside the try. A converted
                    // value such as "7" therefore surfaces as a type-or-value error whose inner
                    // exception holds the range message.
                    throw new PropertyValueValidationException(
                        string.Format(Resources.ActuatorNumberValidator_ValidateValue_Invalid_type__0__or_value__1_,
                            value.GetType(), value), exception);
                }
            }
        }

        private void ValidateActuatorNumber(int value)
        {
            // Numbers 7–16, 25–32 and above 40 are rejected; for example, 17 (0x11) passes and 16
            // (0x10) fails.
            if (!IsWithinRange(value, 0, 6) && 
                !IsWithinRange(value, 17, 24) &&
                !IsWithinRange(value, 33, 40))
            {
                throw new PropertyValueValidationException(string.Format(Resources.ActuatorNumberValidator_ValidateActuatorNumber_Value__0_X2__is_not_a_valid_actuator_number, value));
            }
        }

        private bool IsWithinRange(int value, int p1, int p2)
        {
            if (value >= p1 && value <= p2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Convert the value to the type of the validator
        /// </summary>
        /// <param name="value">Value to validate</param>
        /// <returns>Coerced value</returns>
        public override object Coerce(object value)
        {
            // Performs no range check and lets any conversion exception from Convert.ChangeType
            // propagate.
            return Convert.ChangeType(value, typeof (int));
        }
    }
}
