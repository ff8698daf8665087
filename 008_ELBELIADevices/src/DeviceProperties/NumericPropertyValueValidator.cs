using System;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    /// Clamps and checks values of T against an inclusive range from MinimumValue to MaximumValue.
    /// </summary>
    public class NumericPropertyValueValidator<T> : DevicePropertyValueValidator where T : struct, IComparable<T>
    {
        private T _incrementSize;

        public NumericPropertyValueValidator(T minimumValue, T maximumValue)
            : base(typeof(T))
        {
            // Both checks reject the same case, where the maximum is below the minimum.
            if (maximumValue.CompareTo(minimumValue) < 0)
            {
                throw new ArgumentException(Properties.Resource.TheMaximumValueCannotBeLessTheMinimumValue);
            }

            if (minimumValue.CompareTo(maximumValue) > 0)
            {
                throw new ArgumentException(Properties.Resource.TheMinimumValueCannotBeLessTheMinimumValue);
            }

            MinimumValue = minimumValue;
            MaximumValue = maximumValue;
            // The default step is 1, converted to T; for a double this gives 1.0.
            _incrementSize = (T)ConvertType(1);
        }

        /// <summary>
        /// Gets or sets the IncrementSize property.  
        /// This is the increment/decrement step-size when incrementing or decrementing the value of this property.
        /// Shall not be zero.
        /// </summary>
        public T IncrementSize
        {
            get => _incrementSize;
            set
            {
                // A zero step is rejected because stepping by it would never change the value.
                var forbiddenIncrementSize = (T)ConvertType(0);
                if (value.CompareTo(forbiddenIncrementSize) == 0)
                {
                    throw new InvalidOperationException(
                        Properties.Resource.NumericPropertyValueValidator_IncrementSize_The_step_size_cannot_be_set_to_0);
                }

                _incrementSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the MaximumValue used for validating the value.
        /// </summary>
        public virtual T MaximumValue { get; set; }

        /// <summary>
        /// Gets or sets the Minimum value used for validating the value. 
        /// </summary>
        public virtual T MinimumValue { get; set; }


        /// <summary>
        /// Clamps rather than rejects: with a range of 0 to 10, 15 becomes 10 and -3 becomes 0.
        /// </summary>
        public override object Coerce(object? value)
        {
            var coercedValue = (T)ConvertType(value);
            if (coercedValue.CompareTo(MinimumValue) < 0)
            {
                return MinimumValue;
            }

            if (coercedValue.CompareTo(MaximumValue) > 0)
            {
                return MaximumValue;
            }

            return coercedValue;
        }

        /// <summary>
        /// Checks if the value is not smaller then MinimumValue and not greater then the MaximumValue
        /// </summary>
        protected override void ValidateValue(object? value)
        {
            // Text is parsed as long first and then as double, using the current culture, before
            // conversion to T. Text that is neither is passed to ConvertType as it is.
            if (value is string stringValue)
            {
                if (long.TryParse(stringValue, out var longValue))
                {
                    value = longValue;
                }
                else if (double.TryParse(stringValue, out var doubleValue))
                {
                    value = doubleValue;
                }
            }

            var newValue = (T)ConvertType(value);

            if (newValue.CompareTo(MinimumValue) < 0)
            {
                throw new PropertyValueValidationException(Properties.Resource.TheValueIsLessThanTheMinimumAllowedValue);
            }

            if (newValue.CompareTo(MaximumValue) > 0)
            {
                throw new PropertyValueValidationException(Properties.Resource.TheValueIsGreaterThanTheMaximumAllowedValue);
            }

            // The type check runs on the parsed value after the range checks.
            base.ValidateType(value);
        }
    }
}
