/*
 * Lets one device property appear under a second name and display name while staying the same
 * property underneath. The wrapper keeps only its own Name and DisplayName. Every other member,
 * including setters, commands and event subscriptions, passes straight to the inner property, so
 * values, validation and notifications are shared by all wrappers of it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DevicePoll;

namespace ELBELIA.Devices.DeviceProperties
{
    public static class DevicePropertyExtensions
    {
        /// <summary>
        /// Shows <paramref name="property"/> under another name and display name; everything else
        /// is the wrapped property's.
        /// </summary>
        public static IDeviceProperty Wrap(this IDeviceProperty property, string name, string displayName)
        {
            // Passing null for name or displayName keeps the inner property's value for that
            // field.
            return new WrappedDeviceProperty(property, name, displayName);
        }

        /// <summary>Formats <paramref name="value"/> in the property's display units.</summary>
        public static string GetConvertedValueAsStringInDisplayUnits(this IDeviceProperty property, object value)
        {
            // Formats a given value rather than the property's current one, using the property's
            // formatter and units, so a value that is not set yet can be shown the way the
            // property would show it.
            return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(property.Formatter, property.DevicePropertyUnits, value);
        }
    }

    /// <summary>A device property seen under another name.</summary>
    public class WrappedDeviceProperty : IDeviceProperty
    {
        public WrappedDeviceProperty(IDeviceProperty inner, string name, string displayName)
        {
            // Every member reads the inner property, so null is refused here instead of failing on
            // first use.
            Inner = inner ?? throw new ArgumentNullException(nameof(inner));
            // Only null falls back to the inner name; an empty string is kept as the wrapper's
            // name.
            Name = name ?? inner.Name;
            DisplayName = displayName ?? inner.DisplayName;
        }

        public IDeviceProperty Inner { get; }

        public string Name { get; }

        public string DisplayName { get; }

        public string Description => Inner.Description;

        public bool Advanced => Inner.Advanced;

        /// <summary>
        /// Both setters here write through to the inner property, so changing the order or
        /// enablement changes it for the inner property and every other wrapper of it.
        /// </summary>
        public int SortOrder
        {
            get => Inner.SortOrder;
            set => Inner.SortOrder = value;
        }

        public bool IsEnabled
        {
            get => Inner.IsEnabled;
            set => Inner.IsEnabled = value;
        }

        public bool IsReadOnly => Inner.IsReadOnly;

        public Type ValueType => Inner.ValueType;

        public object Value => Inner.Value;

        public object RawValue => Inner.RawValue;

        public object DefaultValue => Inner.DefaultValue;

        public bool Coerced => Inner.Coerced;

        public string DisplayValue => Inner.DisplayValue;

        public string DisplayUnits => Inner.DisplayUnits;

        public string GetConvertedValueAsStringInDisplayUnits() => Inner.GetConvertedValueAsStringInDisplayUnits();

        public DevicePropertyValueValidator Validator => Inner.Validator;

        public IDevicePropertyValueFormatter Formatter => Inner.Formatter;

        public DevicePropertyUnits DevicePropertyUnits => Inner.DevicePropertyUnits;

        public IList<IDeviceProperty> Dependencies => Inner.Dependencies;

        public void SetValue(object value) => Inner.SetValue(value);

        public bool TrySetValue(object value, bool coerce = false) => Inner.TrySetValue(value, coerce);

        public IDeviceCommandResult QueryPropertyValue() => Inner.QueryPropertyValue();

        /// <summary>
        /// The conversion methods act on the inner property and return its result, which cannot be
        /// this wrapper because the wrapper is not a DeviceProperty.
        /// </summary>
        public DeviceProperty AsSetting(params DevicePropertyGrouping[] groupings) => Inner.AsSetting(groupings);

        public DeviceProperty AsDiagnostic(params DevicePropertyGrouping[] groupings) => Inner.AsDiagnostic(groupings);

        public DeviceProperty AsDiagnostic(IDevicePropertyPoller poller, params DevicePropertyGrouping[] groupings) => Inner.AsDiagnostic(poller, groupings);

        public DeviceProperty AsInfo(params DevicePropertyGrouping[] groupings) => Inner.AsInfo(groupings);

        public DeviceProperty AsDataSource() => Inner.AsDataSource();

        public DeviceProperty AsDependency(IDeviceProperty dataSource, params DevicePropertyGrouping[] groupings) => Inner.AsDependency(dataSource, groupings);

        public void RegisterDependency(IDeviceProperty dependency) => Inner.RegisterDependency(dependency);

        public void UnregisterDependency(string dependencyName) => Inner.UnregisterDependency(dependencyName);

        /// <summary>
        /// Handlers are attached to the inner property's events, so they get the sender the inner
        /// property supplies, not this wrapper; removal works because the same delegate is passed
        /// on.
        /// </summary>
        public event EventHandler<DevicePropertyChangedEventArgs> ValueChanged
        {
            add => Inner.ValueChanged += value;
            remove => Inner.ValueChanged -= value;
        }

        public event EventHandler<DevicePropertyValueReceivedEventArgs> ValueReceived
        {
            add => Inner.ValueReceived += value;
            remove => Inner.ValueReceived -= value;
        }

        public event EventHandler<ExceptionEventArgs> QueryError
        {
            add => Inner.QueryError += value;
            remove => Inner.QueryError -= value;
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add => Inner.PropertyChanged += value;
            remove => Inner.PropertyChanged -= value;
        }

        /// <summary>
        /// Uses the wrapper's name with the inner value: for example, Name "Pressure" and Value 5
        /// give "Pressure = 5".
        /// </summary>
        public override string ToString() => $"{Name} = {Value}";
    }
}
