/*
 * Holds one numeric map setting that the user edits as text in display units, while validation and
 * persistence work in device units. The constructor converts the stored device value into display
 * units, rounds it to three decimals and keeps it as the last saved value. OnValueChanged parses
 * each edit, converts it back to device units, validates it and sets HasError. SaveSetting then
 * commits the parsed text and invokes the caller's save callback, which in this document reads
 * Value; Reset restores the text from the last saved value.
 */
using System;
using System.Globalization;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Alta.Properties;
using JS.Common.Logging;

namespace ELBELIA.Alta.Spatial
{
    public class DecimalSpatialSetting : SpatialSetting
    {
        private readonly IDevicePropertyValueFormatter _formatter;
        private readonly Action<DecimalSpatialSetting> _saveAction;
        private readonly DevicePropertyUnits _units;
        private readonly DevicePropertyValueValidator _validator;

        /// <summary>
        /// Last committed value, kept in display units rather than device units; Value and Reset
        /// convert or format it from here.
        /// </summary>
        private double _savedValue;

        public DecimalSpatialSetting(string displayName, string settingName, DevicePropertyUnits units, double value,
            DevicePropertyValueValidator validator, IDevicePropertyValueFormatter formatter,
            Action<DecimalSpatialSetting> saveAction)
            : base(settingName)
        {
            _saveAction = saveAction;
            DisplayName = displayName;
            _units = units;
            _validator = validator;
            _formatter = formatter;

            DisplayUnits = DevicePropertyFormatter.ConvertToDisplayUnitsShort(units);
            // Example: a converted value of 12.34567 is kept as 12.346, so the shown text and the
            // equality check in SaveSetting both work on three decimals.
            _savedValue =
                Math.Round(DevicePropertyFormatter.GetConvertedValueInDisplayUnits(units, value), 3);
            DisplayValue = Convert.ToString(_savedValue, CultureInfo.CurrentCulture);
        }

        public double Value
        {
            get
            {
                // While the text is invalid, the last saved value is returned instead, so readers
                // never parse bad text; otherwise the current text is parsed with the current
                // culture and converted back to device units.
                return HasError
                    ? DevicePropertyFormatter.ConvertBackToDeviceUnits(Convert.ToDouble(_savedValue), _units)
                    : DevicePropertyFormatter.ConvertBackToDeviceUnits(
                        Convert.ToDouble(DisplayValue, CultureInfo.CurrentCulture), _units);
            }
        }

        public string DisplayUnits { get; set; }

        public DevicePropertyUnits Units
        {
            get { return _units; }
        }

        public bool Equals(DecimalSpatialSetting other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            if (!base.Equals(other)) return false;
            return base.Equals(other) && Equals(other._units, _units);
        }

        protected override bool SaveSetting()
        {
            if (HasError)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    Resource.DecimalSpatialSetting_Save__0__setting_has_errors_and_cannot_be_saved, DisplayName));
            }

            var displayValue = Convert.ToDouble(DisplayValue, CultureInfo.CurrentCulture);
            // Differences under 0.00001 count as unchanged, so returning false here skips the save
            // callback and leaves the stored setting untouched.
            if (Math.Abs(_savedValue - displayValue) < 0.00001) return false;

            // Updated before the callback, so a later Reset or error state falls back to the value
            // just committed.
            _savedValue = displayValue;
            _saveAction(this);

            return true;
        }

        protected override void OnValueChanged(object oldValue, object newValue)
        {
            try
            {
                // Integer-validated settings are converted with Int32, so input that fails that
                // conversion is flagged rather than validated; the validator checks the value in
                // device units, matching its range.
                if (_validator is NumericPropertyValueValidator)
                {
                    newValue = Convert.ToInt32(newValue, CultureInfo.CurrentCulture);
                    newValue = DevicePropertyFormatter.ConvertBackToDeviceUnits(newValue, Units);

                    _validator.Validate(newValue);
                }
                else
                {
                    newValue = Convert.ToDouble(newValue, CultureInfo.CurrentCulture);
                    newValue = DevicePropertyFormatter.ConvertBackToDeviceUnits(newValue, Units);

                    _validator.Validate(newValue);
                }
            }
            catch (PropertyValueValidationException ex)
            {
                ErrorLogger.Warn("Invalid property value for " + Name + ": " + newValue, ex);
                HasError = true;
                return;
            }
            catch (FormatException ex)
            {
                ErrorLogger.Warn("Invalid property value for " + Name + ": " + newValue, ex);
                HasError = true;
                return;
            }
            catch (OverflowException ex)
            {
                ErrorLogger.Warn("Invalid property value for " + Name + ": " + newValue, ex);
                HasError = true;
                return;
            }

            // Reached only when conversion and validation both succeed, clearing any earlier
            // error.
            HasError = false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return Equals(obj as DecimalSpatialSetting);
        }

        public override int GetHashCode()
        {
            // Combines the base hash with the units using the common multiply-by-397 pattern; null
            // units contribute 0.
            return (base.GetHashCode() * 397) ^ (_units != null ? _units.GetHashCode() : 0);
        }

        public override void Reset()
        {
            // Discards unsaved edits by showing the last committed value again, formatted for the
            // current culture.
            DisplayValue = Convert.ToString(_savedValue, CultureInfo.CurrentCulture);
        }
    }
}
