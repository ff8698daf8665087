using System;
using System.Collections.Generic;
using ELBELIA.Devices.Commands;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    /// Display name, description and advanced flag of a property.
    /// </summary>
    public class DevicePropertyMetadata
    {
        public DevicePropertyMetadata(string displayName, bool advanced = false, bool inSettings = false, bool isReadOnly = false, bool settable = true)
            : this(displayName, null, advanced, inSettings, isReadOnly, settable)
        {
        }

        public DevicePropertyMetadata(string displayName, string description, bool advanced = false, bool inSettings = false, bool isReadOnly = false, bool settable = true)
        {
            DisplayName = displayName;
            Description = description;
            Advanced = advanced;
            InSettings = inSettings;
            IsReadOnly = isReadOnly;
            Settable = settable;
        }

        /// <summary>Metadata carrying the value metadata too, used when none is registered beside it.</summary>
        public DevicePropertyMetadata(string name, string description, params DevicePropertyValueMetadata[] valueMetadata)
            : this(name, description)
        {
            ValueMetadata = valueMetadata?.Length > 0 ? valueMetadata[0] : null;
        }

        public string DisplayName { get; set; }

        public DevicePropertyValueMetadata ValueMetadata { get; set; }

        public string Description { get; set; }

        public bool Advanced { get; set; }

        /// <summary>Whether the property is also listed among the settings.</summary>
        public bool InSettings { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>Whether the user may change the value.</summary>
        public bool Settable { get; set; }
    }

    /// <summary>
    /// How an alias follows its target: Immediate takes the target's value at once,
    /// UseAliasValue keeps the alias's own value until one of the two changes.
    /// </summary>
    public enum DevicePropertySyncMode
    {
        Immediate,
        UseAliasValue
    }

    /// <summary>
    /// Validator, formatter, refresh (query) function, units and default value of a property's
    /// value. Any of them may be left out, in that order.
    /// </summary>
    public class DevicePropertyValueMetadata
    {
        public DevicePropertyValueMetadata(DevicePropertyValueValidator validator = null, IDevicePropertyValueFormatter formatter = null,
            Func<IDeviceCommandResult> refresh = null, DevicePropertyUnits units = null, object defaultValue = null)
        {
            Validator = validator;
            Formatter = formatter;
            QueryFunc = refresh;
            DevicePropertyUnits = units;
            DefaultValue = defaultValue;
        }

        public DevicePropertyValueMetadata(IDevicePropertyValueFormatter formatter)
            : this(null, formatter, null, null)
        {
        }

        public DevicePropertyValueMetadata(Func<IDeviceCommandResult> refresh)
            : this(null, null, refresh, null)
        {
        }

        public DevicePropertyValueMetadata(DevicePropertyUnits units)
            : this(null, null, null, units)
        {
        }

        public DevicePropertyValueMetadata(DevicePropertyValueValidator validator, Func<IDeviceCommandResult> refresh)
            : this(validator, null, refresh, null)
        {
        }

        public DevicePropertyValueMetadata(DevicePropertyValueValidator validator, DevicePropertyUnits units)
            : this(validator, null, null, units)
        {
        }

        public DevicePropertyValueMetadata(IDevicePropertyValueFormatter formatter, Func<IDeviceCommandResult> refresh)
            : this(null, formatter, refresh, null)
        {
        }

        public DevicePropertyValueMetadata(IDevicePropertyValueFormatter formatter, DevicePropertyUnits units)
            : this(null, formatter, null, units)
        {
        }

        public DevicePropertyValueMetadata(Func<IDeviceCommandResult> refresh, DevicePropertyUnits units)
            : this(null, null, refresh, units)
        {
        }

        public DevicePropertyValueMetadata(DevicePropertyValueValidator validator, IDevicePropertyValueFormatter dataSourceFormatter, DevicePropertyUnits dataSourceUnits)
            : this(validator, dataSourceFormatter, null, dataSourceUnits)
        {
        }

        public DevicePropertyValueMetadata(DevicePropertyValueValidator validator, Func<IDeviceCommandResult> refresh, DevicePropertyUnits units)
            : this(validator, null, refresh, units)
        {
        }

        public DevicePropertyValueMetadata(IDevicePropertyValueFormatter formatter, Func<IDeviceCommandResult> refresh, DevicePropertyUnits units)
            : this(null, formatter, refresh, units)
        {
        }

        public DevicePropertyValueMetadata(IDevicePropertyValueFormatter formatter, object defaultValue)
            : this(null, formatter, null, null, defaultValue)
        {
        }

        public DevicePropertyValueValidator Validator { get; set; }

        public IDevicePropertyValueFormatter Formatter { get; set; }

        public DevicePropertyUnits DevicePropertyUnits { get; set; }

        public object DefaultValue { get; set; }

        public Func<IDeviceCommandResult> QueryFunc { get; set; }
    }

    /// <summary>
    /// Raised when the value of a property changes.
    /// </summary>
    public class DevicePropertyChangedEventArgs : EventArgs
    {
        public DevicePropertyChangedEventArgs(IDeviceProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public IDeviceProperty Property { get; }

        public IDeviceProperty DeviceProperty => Property;

        public string PropertyName => Property?.Name;

        public object OldValue { get; }

        public object NewValue { get; }

        public DevicePropertyChangedEventArgs<T> ToTypedArgs<T>()
        {
            return this as DevicePropertyChangedEventArgs<T> ?? new DevicePropertyChangedEventArgs<T>(Property, OldValue is T o ? o : default, NewValue is T n ? n : default);
        }
    }

    /// <summary>
    /// Typed form of <see cref="DevicePropertyChangedEventArgs"/>.
    /// </summary>
    public class DevicePropertyChangedEventArgs<T> : DevicePropertyChangedEventArgs
    {
        public DevicePropertyChangedEventArgs(IDeviceProperty property, T oldValue, T newValue)
            : base(property, oldValue, newValue)
        {
        }

        public new T OldValue => (T)base.OldValue;

        public new T NewValue => (T)base.NewValue;
    }

    /// <summary>
    /// Raised each time a value arrives for a property, changed or not.
    /// </summary>
    public class DevicePropertyValueReceivedEventArgs : EventArgs
    {
        public DevicePropertyValueReceivedEventArgs(object value, bool isChanged)
        {
            Value = value;
            IsChanged = isChanged;
        }

        public DevicePropertyValueReceivedEventArgs(IDeviceProperty property, object value, bool isChanged, object previous = null)
            : this(value, isChanged)
        {
            Property = property;
            Previous = previous;
        }

        /// <summary>The value the property had before.</summary>
        public object Previous { get; }

        public IDeviceProperty Property { get; }

        public IDeviceProperty DeviceProperty => Property;

        public object Value { get; }

        public bool IsChanged { get; }

        /// <summary>True when the value arrived while diagnostics were being polled.</summary>
        public bool Diagnostic { get; set; }

        /// <summary>The values of the property's dependencies when the value arrived, by name.</summary>
        public Dictionary<string, object> DependencyValues { get; set; } = new Dictionary<string, object>();
    }
}
