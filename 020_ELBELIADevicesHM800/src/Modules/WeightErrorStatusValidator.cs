using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices.HM800.Modules {

    /// <summary>
    /// WeightErrorStatusValidator object class
    /// </summary>
    public class WeightErrorStatusValidator : PickListValueFormatter {
        #region Public Properties

        /// <summary>
        /// Gets the pick list values.
        /// </summary>
        /// <returns>empty list</returns>
        [ExcludeFromCodeCoverage]
        public override IList<string> PickListValues {
            get {
                // No fixed choices exist; a new empty list is returned on every call.
                return new List<string>();
            }
        }

        #endregion
        #region Public Methods and Operators

        /// <summary>When overridden in a derived class, returns the validated value as an integer</summary>
        /// <param name="value">value as object</param>
        /// <returns>value as int</returns>
        public override int? GetValueAsInt(object value) {
            if(value is WeightErrorStatus)
            {
                // Values of any other type, including plain ints, give null.
                return (int)((WeightErrorStatus)value);
            }
            return null;
        }

        /// <summary>When overridden in a derived class, returns the validated value as a string.</summary>
        /// <param name="value">The value.</param>
        /// <param name="unit">The unit.</param>
        /// <returns>value in string</returns>
        public override string GetValueAsString(object value, Units unit) {
            var i = value as WeightErrorStatus?;
            if(i != null)
            {
                // Formats as at least two upper-case hex digits, for example 10 becomes "0A",
                // matching the hex parse in GetValueFromString.
                return (((int)value).ToString("X2"));
            }
            return null;
        }

        /// <summary>When overridden in a derived class, returns a validated value from the specified integer.</summary>
        /// <param name="value">The value.</param>
        /// <returns>value as WeightErrorStatus</returns>
        public override object GetValueFromInt(int value) {
            // Any int converts, including values with no named member of the enum.
            return (WeightErrorStatus)Enum.ToObject(typeof(WeightErrorStatus), value);
        }

        /// <summary>When overridden in a derived class, returns a validated value from the specified string</summary>
        /// <param name="value">value in hex string</param>
        /// <returns>value as WeightErrorStatus</returns>
        /// <exception cref="System.ArgumentNullException">Object must not be null. - value</exception>
        public override object GetValueFromString(string value) {
            int i;
            // Hex text is tried first, so "10" means 16; names are parsed only when the text is
            // not valid hex.
            if(int.TryParse(value,NumberStyles.HexNumber, CultureInfo.InvariantCulture, out i))
            {
                return (WeightErrorStatus)i;
            }
            // Names are matched case-sensitively; unknown text throws ArgumentException and null
            // throws ArgumentNullException.
            return (WeightErrorStatus)Enum.Parse(typeof (WeightErrorStatus), value);
        }

        #endregion
    }
}
