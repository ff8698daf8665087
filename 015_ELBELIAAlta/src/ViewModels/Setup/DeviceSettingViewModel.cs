using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Setup;
using ELBELIA.Devices.DeviceProperties;
using JS.Common;
using JS.Common.Logging;
using JS.Common.Units;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <inheritdoc />
    public abstract class DeviceSettingViewModel<T> : DeviceSettingViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSettingViewModel"/> class.
        /// </summary>
        /// <param name="setting">The device to associate with the setting.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="descriptionProvider">The description provider.</param>
        /// <exception cref="ArgumentNullException">The value of the setting is null</exception>
        protected DeviceSettingViewModel(IDeviceSetting setting, IPersistableSetupList parent, IDescriptionProvider descriptionProvider, ILogger logger) : base(setting, parent, descriptionProvider, logger)
        {
        }

        /// <summary>
        /// Gets or sets the value that will be displayed to the user.
        /// </summary>
        /// <value>
        /// The value converted into display units.
        /// </value>
        public new T DisplayValue
        {
            // The cast throws if the base value is not a T.
            get => (T) base.DisplayValue;
            set => base.DisplayValue = value;
        }

        /// <summary>
        /// Gets or sets the value. This property can be bound to in order to get and set the value of the setting.
        /// </summary>
        /// <value>
        /// The value of the setting.
        /// </value>
        public new T Value
        {
            get => (T) base.Value;
            set => base.Value = value;
        }
    }

    /// <summary>
    /// Base view model for a setting
    /// </summary>
    /// <seealso cref="ELBELIA.Alta.Setup.IPersistableSetupItem" />
    public abstract class DeviceSettingViewModel : ViewModelBase, IPersistableSetupItem
    {
        /// <summary>
        /// Occurs when the value changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<object>> ValueChanged;

        /// <inheritdoc />
        public abstract SettingType SettingType { get; }

        private readonly IDescriptionProvider _descriptions;
        private readonly ILogger _logger;
        private readonly IPersistableSetupList _parent;
        private readonly IDeviceSetting _setting;
        private bool _isInvalid;
        private RelayCommand _undoCommand;
        private string _invalidSettingReason;
        private object _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSettingViewModel"/> class.
        /// </summary>
        /// <param name="setting">The device to associate with the setting.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="descriptions">The descriptions.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="ArgumentNullException">The value of the setting is null</exception>
        protected DeviceSettingViewModel(IDeviceSetting setting, IPersistableSetupList parent, IDescriptionProvider descriptions, ILogger logger)
        {
            _parent = parent;
            _logger = logger;
            _setting = setting;
            // Subscribed here and removed in Cleanup; a view model that is not cleaned up is kept
            // alive by the setting.
            Setting.ValueReceived += OnValueReceived;
            Setting.SettingSaved += OnSettingSaved;
            // Assigned before the description provider is stored, so the first validation and
            // dirty checks run with it still unset.
            Value = Setting.Value;
            _descriptions = descriptions;
        }

        /// <summary>
        /// Gets the description provider.
        /// </summary>
        /// <value>
        /// The description provider.
        /// </value>
        protected IDescriptionProvider DescriptionProvider => _descriptions;

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        public ILogger Logger => _logger;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name => _setting.DisplayName ?? _setting.Name;

        /// <summary>
        /// Gets the setting.
        /// </summary>
        /// <value>
        /// The setting.
        /// </value>
        public IDeviceSetting Setting => _setting;

        /// <summary>
        /// Gets or sets the value that will be displayed to the user.
        /// </summary>
        /// <value>
        /// The value converted into display units.
        /// </value>
        /// <exception cref="UnitConversionException">Conversion of the value to the device's preferred display units failed.</exception>
        public virtual object DisplayValue
        {
            get { return DevicePropertyFormatter.GetConvertedValueInDisplayUnits(Setting.DevicePropertyUnits, Value); }
            set
            {
                var coercedValue = CoerceDisplayValue(value);
                object newValue;
                try
                {
                    // A failed unit conversion is logged and rethrown, and Value keeps its
                    // previous contents.
                    newValue = DevicePropertyFormatter.ConvertBackToDeviceUnits(coercedValue, Setting.DevicePropertyUnits);
                }
                catch (UnitConversionException ex)
                {
                    Logger.Warn(ex.Message, ex);
                    throw;
                }

                Value = newValue;
            }
        }

        /// <summary>
        /// Gets the invalid setting reason.
        /// </summary>
        /// <value>
        /// The invalid setting reason.
        /// </value>
        public string InvalidSettingReason
        {
            get => _invalidSettingReason;
            set
            {
                _invalidSettingReason = value;
                RaisePropertyChanged(() => InvalidSettingReason);
            }
        }

        /// <summary>
        /// Gets or sets the value. This property can be bound to in order to get and set the value of the setting.
        /// </summary>
        /// <value>
        /// The value of the setting.
        /// </value>
        public object Value
        {
            get => _value;
            set
            {
                var oldValue = _value;
                // Dirty state is read before the new value is stored, so the change can be
                // reported to the parent.
                var wasDirty = IsDirty;
                _value = CoerceValue(value);
                var doValidate = true;
                // Reset the invalid setting reason here so that we can get the newest version next time we validate if necessary.
                InvalidSettingReason = "";
                try
                {
                    // A validation failure marks the setting invalid and registers it with the
                    // parent, but the invalid value is still kept in _value.
                    Setting.Validator.Validate(_value);
                }
                catch (PropertyValueValidationException ex)
                {
                    InvalidSettingReason = ex.Message;
                    Logger.Info($@"Failed to set setting {Setting.Name} to {value} because {ex.Message}", ex);
                    IsInvalid = true;
                    Parent?.AddInvalidChild(this);
                    doValidate = false;
                }

                if (doValidate)
                {
                    IsInvalid = false;
                }

                if (Parent != null)
                {
                    if (IsDirty)
                    {
                        // The child is added again when the parent is no longer dirty, for example
                        // after another child was saved.
                        if (!wasDirty || !Parent.IsDirty)
                        {
                            Parent.AddDirtyChild(this);
                        }
                    }
                    else if (!IsDirty && wasDirty)
                    {
                        Parent.RemoveDirtyChild(this);
                    }
                }

                if (IsDirty != wasDirty)
                {
                    RaisePropertyChanged(() => IsDirty);
                }

                RaisePropertyChanged(() => Value);
                RaisePropertyChanged(() => DisplayValue);
                // OnValueChanged runs after the property change notices, so overrides see the new
                // value already stored.
                OnValueChanged(_value, oldValue);
            }
        }

        /// <summary>
        /// Gets the units when displaying the setting.
        /// </summary>
        /// <value>
        /// The units.
        /// </value>
        public string Units
        {
            get
            {
                if (Setting.DevicePropertyUnits == null)
                {
                    return null;
                }

                // The unit text follows the global display unit choice, and an unknown choice
                // throws.
                switch (DevicePropertyFormatter.DisplayUnits)
                {
                    case ELBELIA.Devices.DeviceProperties.Units.Metric:
                        return Setting.DevicePropertyUnits.MetricUnit.ToLongString();
                    case ELBELIA.Devices.DeviceProperties.Units.English:
                        return Setting.DevicePropertyUnits.EnglishUnit.ToLongString();
                    case ELBELIA.Devices.DeviceProperties.Units.Default:
                        return Setting.DevicePropertyUnits.DefaultUnit.ToLongString();
                    case ELBELIA.Devices.DeviceProperties.Units.NoUnits:
                        return string.Empty;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Gets a <see cref="Unit"/> that represents the display unit of this setting.
        /// </summary>
        /// <value>
        /// The display unit.
        /// </value>
        public Unit DisplayUnit
        {
            get
            {
                if (Setting.DevicePropertyUnits == null)
                {
                    return Unit.None;
                }
                switch (DevicePropertyFormatter.DisplayUnits)
                {
                    case ELBELIA.Devices.DeviceProperties.Units.Metric:
                        return Setting.DevicePropertyUnits.MetricUnit;
                    case ELBELIA.Devices.DeviceProperties.Units.English:
                        return Setting.DevicePropertyUnits.EnglishUnit;
                    case ELBELIA.Devices.DeviceProperties.Units.Default:
                        return Setting.DevicePropertyUnits.DefaultUnit;
                    case ELBELIA.Devices.DeviceProperties.Units.NoUnits:
                        return Unit.None;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description => !string.IsNullOrEmpty(Setting.Description) ? Setting.Description : _descriptions?.GetDescription(Setting.Name, AltaInstanceManager.CurrentApplicationTwoLetterIsoLanguageName);

        /// <summary>
        /// Gets the undo command.
        /// </summary>
        /// <value>
        /// The undo command.
        /// </value>
        public ICommand UndoCommand => _undoCommand ?? (_undoCommand = new RelayCommand(Undo));

        /// <inheritdoc />
        public IPersistableSetupList Parent => _parent;

        ISettingPanelItem IParentedSettingPanelItem.Parent => _parent as ISettingPanelItem;

        /// <summary>
        /// Gets a value indicating whether this instance is dirty.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is dirty; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsDirty => Setting.Value != null ? !Setting.Value.Equals(Value) : Setting.Value != Value;

        /// <summary>
        /// Gets a value indicating whether this instance is invalid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is invalid; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsInvalid
        {
            get => _isInvalid;
            protected set
            {
                var oldValue = _isInvalid;
                _isInvalid = value;

                // The parent is told only when the invalid state actually changes, so repeated
                // sets do not add the same child twice.
                if (oldValue != _isInvalid && Parent != null)
                {
                    if (_isInvalid)
                    {
                        Parent.AddInvalidChild(this);
                    }
                    else
                    {
                        Parent.RemoveInvalidChild(this);
                    }
                }

                RaisePropertyChanged(() => IsInvalid);
                RaisePropertyChanged(() => IsDirty);
            }
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public virtual void Save()
        {
            // Invalid values are never written to the device.
            if (IsInvalid)
            {
                return;
            }

            if (IsDirty)
            {
                try
                {
                    Setting.SetValue(Value);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    // A failed write marks the setting invalid, but it is still taken off the
                    // parent's dirty list.
                    IsInvalid = true;
                }

                RaisePropertyChanged(() => IsDirty);
                if (Parent != null)
                {
                    Parent.RemoveDirtyChild(this);
                }
            }
        }

        Task IPersistableSetupItem.Save()
        {
            Save();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reverts all of the values back to what they currently are on the device.
        /// </summary>
        public virtual void Undo()
        {
            Value = Setting.Value;
            // If the device value itself fails validation, the validator's coerced value is tried
            // as a fallback.
            if (IsInvalid && Setting.Validator != null)
            {
                try
                {
                    Value = Setting.Validator.Coerce(Setting.Value);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Coerces the display value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        protected virtual object CoerceDisplayValue(object value)
        {
            return value;
        }

        /// <summary>
        /// Coerces the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The coerced value</returns>
        protected virtual object CoerceValue(object value)
        {
            return value;
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <param name="setting">The setting.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="descriptionProvider">The description provider.</param>
        /// <returns></returns>
        public static DeviceSettingViewModel GetViewModel(IDeviceSetting setting, IPersistableSetupList parent, IDescriptionProvider descriptionProvider, ILogger logger)
        {
            // Order matters: a pick list formatter wins over the value type, and decimal
            // validators are checked before the default and numeric ones.
            if (setting.Formatter is PickListValueFormatter)
            {
                return new PickListSettingViewModel(setting, parent, descriptionProvider, logger);
            }

            if (setting.Validator.ValueType == typeof(bool))
            {
                return new BooleanSettingViewModel(setting, parent, descriptionProvider, logger);
            }

            if (setting.Validator.ValueType == typeof(DateTime))
            {
                return new DateSettingViewModel(setting, parent, descriptionProvider, logger);
            }

            if (setting.Validator is DecimalPropertyValueValidator)
            {
                return new DecimalSettingViewModel(setting, parent, descriptionProvider, logger);
            }

            if (setting.Validator is DefaultPropertyValueValidator)
            {
                return new GenericSettingViewModel(setting, parent, descriptionProvider, logger);
            }

            if (setting.Validator is NumericPropertyValueValidator)
            {
                return new NumericSettingViewModel(setting, parent, descriptionProvider, logger);
            }

            if (setting.Validator is TextPropertyValueValidator || setting.Validator.ValueType == typeof(string))
            {
                return new TextSettingViewModel(setting, parent, descriptionProvider, logger);
            }

            // setting.Value can be null here, in which case GetType throws before this exception
            // is built.
            throw new ArgumentNullException("Could not determine the setting view model to use for the type " + setting.Value.GetType().Name);
        }

        /// <inheritdoc />
        protected void OnSettingSaved(object sender, EventArgs e)
        {
            // While an edit is invalid, save and receive notices from the device do not replace
            // it.
            if (IsInvalid)
            {
                return;
            }

            Value = Setting.Value;
        }

        /// <inheritdoc />
        protected void OnValueReceived(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            if (IsInvalid)
            {
                return;
            }

            Value = e.Value;
        }

        /// <summary>
        /// Called when the value changes
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <param name="oldValue">The old value.</param>
        protected virtual void OnValueChanged(object newValue, object oldValue)
        {
            ValueChanged?.Invoke(this, new ValueChangedEventArgs<object>(newValue, oldValue));
        }

        /// <inheritdoc />
        public override void Cleanup()
        {
            base.Cleanup();
            Setting.ValueReceived -= OnValueReceived;
            Setting.SettingSaved -= OnSettingSaved;
        }
    }
}
