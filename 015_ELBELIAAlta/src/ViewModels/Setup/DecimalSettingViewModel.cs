/*
 * Edits a floating-point device setting through a text box, keeping the user's raw text next to
 * the numeric value held by the base view model. The StringValue setter parses text in the current
 * culture into DisplayValue, which the base class converts to device units and validates.
 * OnValueChanged and Undo then decide whether the stored text still matches that number or must be
 * rebuilt by the setting's formatter. Text that cannot be parsed marks the setting invalid, and an
 * invalid setting counts as dirty.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using JS.Common.Logging;
using ELBELIA.Alta.Setup;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// View model for displaying decimal settings
    /// </summary>
    public class DecimalSettingViewModel : DeviceSettingViewModel<double>
    {
        private readonly DecimalValueFormatter _formatter;
        /// <summary>
        /// Text as last typed or reformatted; it may differ from DisplayValue, e.g. "1.50" or "12."
        /// while the user is still typing.
        /// </summary>
        private string _stringValue;
        private readonly DecimalPropertyValueValidator _validator;

        /// <summary>
        /// Initializes a new instance of the <see cref="DecimalSettingViewModel"/> class.
        /// </summary>
        /// <param name="setting">The device to associate with the setting.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="descriptionProvider">The description provider.</param>
        /// <param name="logger">The logger.</param>
        public DecimalSettingViewModel(IDeviceSetting setting, IPersistableSetupList parent, IDescriptionProvider descriptionProvider, ILogger logger) : base(setting, parent, descriptionProvider, logger)
        {
            // This is a hard cast, so any other formatter type throws InvalidCastException, while
            // a non-decimal validator only leaves _validator null and StringValue falls back to a
            // fixed epsilon.
            _formatter = (DecimalValueFormatter) setting.Formatter;
            _validator = setting.Validator as DecimalPropertyValueValidator;
        }

        /// <inheritdoc />
        public override SettingType SettingType => SettingType.Decimal;

        /// <summary>
        /// Gets or sets the string value.
        /// </summary>
        /// <value>
        /// The string value.
        /// </value>
        public string StringValue
        {
            get
            {
                // When valid, the stored text is returned only if it parses to within epsilon of
                // DisplayValue. For example, "1.50" with DisplayValue 1.5 stays "1.50", but once
                // the value becomes 2 the formatter's string is returned instead.
                if (!IsInvalid)
                {
                    try
                    {
                        var value = Convert.ToDouble(_stringValue);
                        var epsilon = _validator != null ? _validator.Epsilon : .00001;
                        if (Math.Abs(value - DisplayValue) < epsilon)
                        {
                            return _stringValue;
                        }
                    }
                    catch (OverflowException ex)
                    {
                        Logger.Warn(ex.Message);
                    }
                    catch (FormatException ex)
                    {
                        Logger.Warn(ex.Message);
                    }

                    // Stored string can't represent the value, and we can't parse it.
                    return _formatter.GetValueAsString(DisplayValue, DevicePropertyFormatter.DisplayUnits);
                }

                // When invalid, the raw text is echoed unchanged so the user keeps seeing exactly
                // what they typed.
                return _stringValue;
            }
            set
            {
                // The raw text is stored before any checks, so the getter can echo it even when
                // parsing fails.
                _stringValue = value;

                // Empty text flags the setting invalid without touching DisplayValue, so the
                // previous number is kept.
                if (string.IsNullOrEmpty(value))
                {
                    IsInvalid = true;
                    return;
                }

                try
                {
                    // Extra separators are removed from the end, keeping the first. With ".",
                    // "1.2.3" gives index 3 and count 2, and one removal yields "1.23" with index
                    // 1.
                    if (_stringValue.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                    {
                        var index = _stringValue.LastIndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StringComparison.CurrentCulture);
                        var count = _stringValue.Length - _stringValue.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "").Length;
                        if (count > 1)
                        {
                            var i = index;
                            for (var j = 1; j < count; j++)
                            {
                                _stringValue = _stringValue.Remove(i, 1);
                                i = _stringValue.LastIndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StringComparison.CurrentCulture);
                            }

                            index = _stringValue.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StringComparison.CurrentCulture);
                        }

                        // A trailing separator such as "12." (length 3 = 1 + index 2) applies 12
                        // but leaves the item invalid. The next complete entry, e.g. "12.5",
                        // passes validation in the base Value setter and clears the flag.
                        if (_stringValue.Length == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.Length + index)
                        {
                            DisplayValue = double.Parse(_stringValue.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, string.Empty), CultureInfo.CurrentCulture);
                            IsInvalid = true;
                            return;
                        }
                    }

                    DisplayValue = double.Parse(_stringValue, CultureInfo.CurrentCulture);
                }
                catch (FormatException ex)
                {
                    SetInvalidValue(value, ex);
                }
                catch (ArgumentNullException ex)
                {
                    SetInvalidValue(value, ex);
                }
                catch (OverflowException ex)
                {
                    SetInvalidValue(value, ex);
                }
            }
        }

        /// <inheritdoc />
        public override bool IsDirty
        {
            get
            {
                // An invalid entry always reports dirty, even when Value still equals the device
                // value, as after a trailing separator.
                if (IsInvalid)
                {
                    return true;
                }

                return base.IsDirty;
            }
        }

        /// <inheritdoc />
        protected override object CoerceDisplayValue(object value)
        {
            if (value is double)
            {
                return value;
            }

            try
            {
                return Convert.ToDouble(value);
            }
            catch (Exception)
            {
                return base.CoerceDisplayValue(value);
            }
        }

        /// <inheritdoc />
        protected override object CoerceValue(object value)
        {
            // Value and display value share one coercion, so Value holds a double whenever
            // conversion succeeds.
            return CoerceDisplayValue(value);
        }

        /// <inheritdoc />
        protected override void OnValueChanged(object newValue, object oldValue)
        {
            base.OnValueChanged(newValue, oldValue);

            if (Setting.Formatter != null)
            {
                // Text ending in a separator is left alone so "12." survives mid-typing. Otherwise
                // the text is replaced by formatter output when it is empty or unparseable, or
                // when it parses more than 0.0001 away from DisplayValue.
                if (_stringValue == null || !_stringValue.EndsWith(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) || _stringValue.EndsWith("0"))
                {
                    if (!string.IsNullOrWhiteSpace(_stringValue) && double.TryParse(_stringValue, out var parsedValue))
                    {
                        if (Math.Abs(parsedValue - DisplayValue) > .0001)
                        {
                            _stringValue = Setting.Formatter.GetValueAsString(DisplayValue, DevicePropertyFormatter.DisplayUnits);
                        }
                    }
                    else
                    {
                        _stringValue = Setting.Formatter.GetValueAsString(DisplayValue, DevicePropertyFormatter.DisplayUnits);
                    }
                }
            }

            // Raised on every change, even when the text is kept, so bindings re-read through the
            // getter.
            RaisePropertyChanged(() => StringValue);
        }

        /// <inheritdoc />
        public override void Undo()
        {
            base.Undo();

            if (Setting.Formatter != null)
            {
                // After a revert the text is rebuilt from the restored value, discarding what was
                // typed.
                _stringValue = Setting.Formatter.GetValueAsString(DisplayValue, DevicePropertyFormatter.DisplayUnits);
            }
        }

        [Localizable(false)]
        private void SetInvalidValue(string value, Exception ex)
        {
            // DisplayValue is not changed here, so Value keeps the last successfully parsed number
            // while the item is flagged invalid.
            Logger.Warn($@"Failed to format {value} when setting the value for {Setting.DisplayName} because: {ex.Message}", ex);
            IsInvalid = true;
        }
    }
}
