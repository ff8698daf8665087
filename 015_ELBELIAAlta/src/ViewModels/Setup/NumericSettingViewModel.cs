/*
 * Binds a numeric device setting to a text box. Typed text is kept as entered, converted in the
 * current culture to the validator's value type and stored as the display value, or else the
 * setting is marked invalid with a reason. While the setting is invalid the box keeps showing the
 * user's text; otherwise it shows the display value formatted again. Value changes and invalid
 * marks both raise StringValue's change notice so the box refreshes.
 */
using System;
using System.Globalization;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// Manages the interaction between a whole-number <see cref="IDeviceSetting"/> and the UI
    /// </summary>
    public class NumericSettingViewModel : DeviceSettingViewModel
    {
        private string _stringValue;

        public NumericSettingViewModel(IDeviceSetting setting, IPersistableSetupList parent, IDescriptionProvider descriptionProvider, ILogger logger)
            : base(setting, parent, descriptionProvider, logger)
        {
        }

        public override SettingType SettingType => SettingType.Numeric;

        /// <summary>
        /// The text typed by the user; text that is not a number of the setting's type marks the setting invalid.
        /// </summary>
        public string StringValue
        {
            // Returning _stringValue while invalid keeps bad input such as "12a" on screen instead
            // of replacing it with the last good value.
            get { return IsInvalid ? _stringValue : Convert.ToString(DisplayValue, CultureInfo.CurrentCulture); }
            set
            {
                _stringValue = value;

                if (string.IsNullOrWhiteSpace(value))
                {
                    SetInvalid(Resource.NumericSettingViewModel_StringValue_Number_required);
                    return;
                }

                try
                {
                    // For example, "300" for a Byte setting throws OverflowException and "abc"
                    // throws FormatException; in both cases DisplayValue is left as it was.
                    DisplayValue = Convert.ChangeType(value, Setting.Validator.ValueType, CultureInfo.CurrentCulture);
                }
                catch (OverflowException)
                {
                    SetInvalid(Resource.NumericSettingViewModel_Value_Out_of_range);
                }
                catch (FormatException)
                {
                    SetInvalid(Resource.NumericSettingViewModel_Value_Invalid_value);
                }
            }
        }

        /// <summary>
        /// An invalid entry counts as a pending change even when the stored value has not changed.
        /// </summary>
        public override bool IsDirty => IsInvalid || base.IsDirty;

        protected override void OnValueChanged(object newValue, object oldValue)
        {
            base.OnValueChanged(newValue, oldValue);
            RaisePropertyChanged(() => StringValue);
        }

        private void SetInvalid(string reason)
        {
            InvalidSettingReason = reason;
            IsInvalid = true;
            RaisePropertyChanged(() => StringValue);
        }
    }
}
