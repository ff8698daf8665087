/*
 * Holds one device value together with its raw input, its coercion state and its registration in a
 * container. Every set converts or coerces the value and validates it. The new value, raw value
 * and Coerced flag are then written together under a lock, and events are raised after that lock
 * is released: ValueReceived on each notified set, and ValueChanged, PropertyChanged and the
 * container's notification only when the value differs or filtering is bypassed. Query and store
 * delegates return command results; the async variants wait on their handles. The As* methods
 * register the property fluently, and generic subclasses add typed access and store functions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DevicePoll;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    /// A value of a device with its metadata. Setting a value validates it (coercing it when
    /// asked), raises <see cref="ValueReceived"/> each time and <see cref="ValueChanged"/> when it
    /// differs. The As* methods register the property in its container's categories.
    /// </summary>
    public class DeviceProperty : IDeviceSetting, IDevicePropertySetting, IDeviceDiagnostic, IDataSourceProperty
    {
        /// <summary>
        /// Guards _value, _rawValue and Coerced so that all three are updated together.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Locked on itself, separately from _lock, when dependencies are read or changed.
        /// </summary>
        private readonly List<IDeviceProperty> _dependencies = new List<IDeviceProperty>();
        /// <summary>
        /// When true, change events fire even when the new value equals the old one.
        /// </summary>
        private readonly bool _bypassValueChangeFilter;
        private object _value;
        private object _rawValue;
        private bool _isEnabled = true;
        private int _sortOrder;

        public DeviceProperty(string name, string displayName, string description,
            DevicePropertyValueValidator validator, IDevicePropertyValueFormatter formatter, DevicePropertyUnits units = null)
            : this(name, displayName, description, (Func<IDeviceCommandResult>)null, validator, formatter, units)
        {
        }

        /// <summary>
        /// The value type is taken from the validator, else from defaultValue's runtime type, else
        /// object. Example: no validator and defaultValue 2.5 gives double.
        /// </summary>
        public DeviceProperty(string name, string displayName, string description = null, Func<IDeviceCommandResult> queryFunc = null,
            DevicePropertyValueValidator validator = null, IDevicePropertyValueFormatter formatter = null,
            DevicePropertyUnits units = null, object defaultValue = null)
            : this(validator?.ValueType ?? defaultValue?.GetType() ?? typeof(object), name, displayName, description, false,
                queryFunc, validator, formatter, units, defaultValue, false)
        {
        }

        protected DeviceProperty(Type valueType, string name, string displayName, string description, bool advanced,
            Func<IDeviceCommandResult> queryFunc, DevicePropertyValueValidator validator,
            IDevicePropertyValueFormatter formatter, DevicePropertyUnits units, object defaultValue, bool bypassValueChangeFilter)
        {
            ValueType = valueType;
            Name = name;
            DisplayName = displayName ?? name;
            Description = description;
            Advanced = advanced;
            QueryFunc = queryFunc;
            // Without a validator, a no-op validator for the resolved type is used.
            Validator = validator ?? new NoOpDevicePropertyValueValidator(valueType);
            Formatter = formatter ?? new DefaultValueFormatter();
            DevicePropertyUnits = units ?? DevicePropertyUnits.None;
            // Value types get their zero instance (int 0, bool false) and reference types get
            // null; typeof(void) is excluded because Activator cannot create it.
            DefaultValue = defaultValue ?? (valueType.IsValueType && valueType != typeof(void) ? Activator.CreateInstance(valueType) : null);
            // The current value and the raw value both start as the default, and Coerced starts
            // false.
            _value = DefaultValue;
            _rawValue = DefaultValue;
            _bypassValueChangeFilter = bypassValueChangeFilter;
        }

        public string Name { get; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public bool Advanced { get; set; }

        public Type ValueType { get; }

        public DevicePropertyValueValidator Validator { get; set; }

        public IDevicePropertyValueFormatter Formatter { get; set; }

        public IDevicePropertyValueFormatter ValueFormatter => Formatter;

        public DevicePropertyUnits DevicePropertyUnits { get; set; }

        public DevicePropertyUnits Units => DevicePropertyUnits;

        public object DefaultValue { get; }

        /// <summary>The container the property is registered in.</summary>
        public IComponentContainer Container { get; internal set; }

        public DevicePropertyGrouping Group { get; set; }

        public DevicePropertyGrouping PropertyGroup => Group;

        public Func<IDeviceCommandResult> QueryFunc { get; set; }

        /// <summary>
        /// Assigned only through SetStoreFunction or a subclass constructor such as
        /// DeviceSetting's.
        /// </summary>
        public Func<IDeviceCommandResult> StoreFunc { get; protected set; }

        /// <summary>The poller that refreshes the value while diagnostics are enabled.</summary>
        public IDevicePropertyPoller Poller { get; set; }

        /// <summary>Milliseconds between polls of the property's poller (0 without one).</summary>
        public int PollThrottle
        {
            get => (Poller as CommandDevicePropertyPoller)?.Throttle ?? 0;
            // The value is ignored unless the poller is a CommandDevicePropertyPoller, so reading
            // it back then still gives 0.
            set
            {
                if (Poller is CommandDevicePropertyPoller poller)
                {
                    poller.Throttle = value;
                }
            }
        }

        /// <summary>
        /// Cleared by UpdateValue whenever the value changes; set by StorePropertyValue when there
        /// is no store function, by StoreAsync on success, and by RaiseSettingSaved.
        /// </summary>
        public bool IsStored { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>True when the last value received was changed by the validator.</summary>
        public bool Coerced { get; private set; }

        public int SortOrder
        {
            get => _sortOrder;
            // Unlike IsEnabled, this raises PropertyChanged even when the same value is assigned.
            set
            {
                _sortOrder = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                OnPropertyChanged();
            }
        }

        public object Value
        {
            get
            {
                lock (_lock)
                {
                    return _value;
                }
            }
            // Goes through SetValue, so a refused value throws here instead of returning false.
            set => SetValue(value);
        }

        /// <summary>The value as received, before any coercion.</summary>
        public object RawValue
        {
            get
            {
                lock (_lock)
                {
                    return _rawValue;
                }
            }
        }

        public string DisplayValue => DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(Formatter, DevicePropertyUnits, Value);

        public string DisplayUnits => DevicePropertyFormatter.ConvertToDisplayUnitsShort(DevicePropertyUnits);

        public string GetConvertedValueAsStringInDisplayUnits() => DisplayValue;

        public string GetConvertedValueAsStringInDisplayUnits(object value) => DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(Formatter, DevicePropertyUnits, value);

        /// <summary>
        /// Returns a copy, so changing the returned list does not change the dependencies.
        /// </summary>
        public IList<IDeviceProperty> Dependencies
        {
            get
            {
                lock (_dependencies)
                {
                    return _dependencies.ToList();
                }
            }
        }

        public event EventHandler<DevicePropertyChangedEventArgs> ValueChanged;

        public event EventHandler<DevicePropertyValueReceivedEventArgs> ValueReceived;

        public event EventHandler<ExceptionEventArgs> QueryError;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Validates and sets the value; throws <see cref="PropertyValueValidationException"/>
        /// when the validator refuses it.
        /// </summary>
        public void SetValue(object value)
        {
            // Never coerces, so Coerced becomes false. The raw value stored is the unconverted
            // input.
            var converted = Validator.ConvertType(value);
            Validator.Validate(converted);
            UpdateValue(converted, value, false, false, true);
        }

        /// <summary>
        /// Sets the value, first coercing it when asked. Returns false (leaving the value) when
        /// it is refused.
        /// </summary>
        public bool TrySetValue(object value, bool coerce = false)
        {
            return TrySetValue(value, coerce, false);
        }

        /// <summary>
        /// As <see cref="TrySetValue(object, bool)"/>; <paramref name="diagnostic"/> marks a value
        /// that arrived for diagnostics rather than for collection.
        /// </summary>
        public bool TrySetValue(object value, bool coerce, bool diagnostic)
        {
            // The public overloads always notify; only the protected one can suppress events.
            return TrySetValue(value, coerce, diagnostic, true);
        }

        /// <summary>As above; without <paramref name="notify"/> the value is set without raising any event.</summary>
        protected bool TrySetValue(object value, bool coerce, bool diagnostic, bool notify)
        {
            try
            {
                var newValue = coerce ? Validator.Coerce(value) : Validator.ConvertType(value);
                Validator.Validate(newValue);
                // Coerced is true only when coercion gives something other than plain conversion.
                // Example: if a validator coerces 120 to 100, ConvertType(120) is 120, which
                // differs from 100, so Coerced is true; for 50 both give 50, so it is false.
                UpdateValue(newValue, value, coerce && !Equals(newValue, Validator.ConvertType(value)), diagnostic, notify);
                return true;
            }
            catch (PropertyValueValidationException)
            {
                return false;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        private void UpdateValue(object newValue, object rawValue, bool coerced, bool diagnostic, bool notify)
        {
            // The old value is read and the new one written inside one lock; events are raised
            // after it is released, so handlers never run while it is held.
            object oldValue;
            lock (_lock)
            {
                oldValue = _value;
                _value = newValue;
                _rawValue = rawValue;
                Coerced = coerced;
            }

            // object.Equals compares boxed values by value, so setting 5 over 5 counts as
            // unchanged.
            var changed = !Equals(oldValue, newValue);
            if (changed)
            {
                // A changed value must be written to the device again; nothing here sets IsStored
                // back to true.
                IsStored = false;
            }

            // Without notify, the value, raw value, Coerced and IsStored are updated silently and
            // the container is not told.
            if (!notify)
            {
                return;
            }

            // Raised for every notified set, even an unchanged one, and before any change event.
            // Diagnostic is true if the caller says so or the container has diagnostics enabled.
            // Dependency values are snapshotted by name; grouping keeps the first of any duplicate
            // names, so ToDictionary never meets a repeated key.
            ValueReceived?.Invoke(this, new DevicePropertyValueReceivedEventArgs(this, newValue, changed, oldValue)
            {
                Diagnostic = diagnostic || ((Container as ComponentContainer)?.IsDiagnosticsEnabled ?? false),
                DependencyValues = Dependencies.GroupBy(d => d.Name).ToDictionary(g => g.Key, g => g.First().Value)
            });
            // With the bypass flag, change events fire even when the old and new values are equal.
            if (changed || _bypassValueChangeFilter)
            {
                OnPropertyChanged(nameof(Value));
                // Built through a virtual method so the typed subclass supplies typed arguments;
                // the same object goes to ValueChanged handlers and to the container.
                var args = CreateChangedArgs(oldValue, newValue);
                ValueChanged?.Invoke(this, args);
                (Container as ComponentContainer)?.OnDevicePropertyChanged(args);
            }
        }

        protected virtual DevicePropertyChangedEventArgs CreateChangedArgs(object oldValue, object newValue)
        {
            return new DevicePropertyChangedEventArgs(this, oldValue, newValue);
        }

        /// <summary>Asks the device for the value; null when the property has nothing to query.</summary>
        public IDeviceCommandResult QueryPropertyValue()
        {
            // Returns null when there is no QueryFunc. An exception from it raises QueryError and
            // is then rethrown with its original stack.
            try
            {
                return QueryFunc?.Invoke();
            }
            catch (Exception exception)
            {
                QueryError?.Invoke(this, new ExceptionEventArgs(exception.Message, exception));
                throw;
            }
        }

        /// <summary>Writes the value to the device; null when the property is not stored there.</summary>
        public IDeviceCommandResult StorePropertyValue()
        {
            // With no StoreFunc, the property counts as stored at once and SettingSaved is raised
            // synchronously. With one, IsStored is left unchanged here; StoreAsync updates it
            // after waiting.
            var result = StoreFunc?.Invoke();
            if (result == null)
            {
                IsStored = true;
                SettingSaved?.Invoke(this, EventArgs.Empty);
            }

            return result;
        }

        public event EventHandler SettingSaved;

        /// <summary>
        /// Returns at once when the result is null, complete or disposed. Otherwise a thread-pool
        /// thread blocks on the handle with no timeout. The result's success is not inspected.
        /// </summary>
        public async Task QueryAsync()
        {
            var result = QueryPropertyValue();
            if (result != null)
            {
                if (!result.IsComplete && !result.IsDisposed)
                {
                    try
                    {
                        await Task.Run(() => result.CommandWaitHandle.WaitOne()).ConfigureAwait(false);
                    }
                    catch (ObjectDisposedException)
                    {
                        // The command disposed its handle once it completed.
                    }
                }
            }
        }

        public async Task StoreAsync()
        {
            var result = StorePropertyValue();
            if (result != null)
            {
                if (!result.IsComplete && !result.IsDisposed)
                {
                    try
                    {
                        await Task.Run(() => result.CommandWaitHandle.WaitOne()).ConfigureAwait(false);
                    }
                    catch (ObjectDisposedException)
                    {
                        // The command disposed its handle once it completed.
                    }
                }
                // A failed store sets IsStored to false and raises nothing; SettingError is not
                // raised here.
                IsStored = result.CompletedSuccessfully;
                if (IsStored)
                {
                    SettingSaved?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Replaces any earlier function; null makes StorePropertyValue treat the property as
        /// stored.
        /// </summary>
        public void SetStoreFunction(Func<IDeviceCommandResult> storeFunc)
        {
            StoreFunc = storeFunc;
        }

        public void RaiseQueryError(Exception exception)
        {
            QueryError?.Invoke(this, new ExceptionEventArgs(exception.Message, exception));
        }

        /// <summary>Tells listeners the setting could not be read or stored.</summary>
        public void RaiseSettingSaved()
        {
            // Does the same as StorePropertyValue does without a store function: marks the
            // property stored and raises SettingSaved.
            IsStored = true;
            SettingSaved?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseSettingError()
        {
            SettingError?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised only through RaiseSettingError.
        /// </summary>
        public event EventHandler SettingError;

        #region Registration

        /// <summary>
        /// Uses the given container, else the current one, and throws if there is neither.
        /// Container is only set when still empty, so a later call with another container registers
        /// there without changing Container. A non-ComponentContainer target throws
        /// InvalidCastException at the cast.
        /// </summary>
        private ComponentContainer RequireContainer(IComponentContainer container = null)
        {
            var target = container ?? Container;
            if (target == null)
            {
                throw new InvalidOperationException(string.Format(Properties.Resource.ThePropertyIsNotRegisteredInAContainer, Name));
            }

            Container = Container ?? target;
            return (ComponentContainer)target;
        }

        public DeviceProperty AsSetting(params DevicePropertyGrouping[] groupings)
        {
            RequireContainer().RegisterSetting(this, groupings);
            return this;
        }

        public DeviceProperty AsSetting(IComponentContainer container, params DevicePropertyGrouping[] groupings)
        {
            RequireContainer(container).RegisterSetting(this, groupings);
            return this;
        }

        public DeviceProperty AsDiagnostic(params DevicePropertyGrouping[] groupings)
        {
            RequireContainer().RegisterDiagnostic(this, groupings);
            return this;
        }

        public DeviceProperty AsDiagnostic(IComponentContainer container, params DevicePropertyGrouping[] groupings)
        {
            RequireContainer(container).RegisterDiagnostic(this, groupings);
            return this;
        }

        public DeviceProperty AsDiagnostic(IDevicePropertyPoller poller, params DevicePropertyGrouping[] groupings)
        {
            // The poller is set before registration, even if RequireContainer then throws.
            Poller = poller;
            RequireContainer().RegisterDiagnostic(this, groupings);
            return this;
        }

        public DeviceProperty AsInfo(params DevicePropertyGrouping[] groupings)
        {
            RequireContainer().RegisterInfo(this, groupings);
            return this;
        }

        public DeviceProperty AsInfo(IComponentContainer container, params DevicePropertyGrouping[] groupings)
        {
            RequireContainer(container).RegisterInfo(this, groupings);
            return this;
        }

        public DeviceProperty AsDataSource()
        {
            RequireContainer().RegisterDataSource(this);
            return this;
        }

        public DeviceProperty AsReadOnly()
        {
            // Needs no container, so it can be called before or after registration.
            IsReadOnly = true;
            return this;
        }

        /// <summary>
        /// Makes this property a dependency of <paramref name="dataSource"/>: its value is captured
        /// with each value of the data source. Given groupings also list it among the diagnostics.
        /// </summary>
        public DeviceProperty AsDependency(IDeviceProperty dataSource, params DevicePropertyGrouping[] groupings)
        {
            // Only DeviceProperty data sources record the dependency; other IDeviceProperty
            // implementations are skipped without error. A container is needed only when groupings
            // are given.
            if (dataSource is DeviceProperty target)
            {
                target.AddDependency(this);
            }

            if (groupings != null && groupings.Length > 0)
            {
                RequireContainer().RegisterDiagnostic(this, groupings);
            }

            return this;
        }

        public void UnregisterDependency(string dependencyName)
        {
            lock (_dependencies)
            {
                // Removes every dependency with that name, including duplicates.
                _dependencies.RemoveAll(d => d.Name == dependencyName);
            }
        }

        public void UnregisterDiagnostic(params DevicePropertyGrouping[] groupings)
        {
            (Container as ComponentContainer)?.UnregisterDiagnostic(this, groupings);
        }

        public void UnregisterSetting(params DevicePropertyGrouping[] groupings)
        {
            (Container as ComponentContainer)?.UnregisterSetting(this, groupings);
        }

        public void UnregisterInfo(params DevicePropertyGrouping[] groupings)
        {
            (Container as ComponentContainer)?.UnregisterInfo(this, groupings);
        }

        /// <summary>Captures the value of <paramref name="dependency"/> with each value of this property.</summary>
        public void RegisterDependency(IDeviceProperty dependency)
        {
            AddDependency(dependency);
        }

        internal void AddDependency(IDeviceProperty dependency)
        {
            lock (_dependencies)
            {
                // Duplicates are detected with the list's Equals check, so adding the same
                // dependency twice keeps one entry.
                if (!_dependencies.Contains(dependency))
                {
                    _dependencies.Add(dependency);
                }
            }
        }

        internal void RemoveDependency(IDeviceProperty dependency)
        {
            lock (_dependencies)
            {
                _dependencies.Remove(dependency);
            }
        }

        #endregion

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString() => $"{Name} = {Value}";
    }

    /// <summary>
    /// A property with a typed value.
    /// </summary>
    public class DeviceProperty<T> : DeviceProperty
    {
        /// <summary>
        /// formatter takes precedence over valueFormatter, and a typed no-op validator is used when
        /// none is given. For value types, default(T) such as 0 is passed as a boxed, non-null
        /// default and becomes DefaultValue.
        /// </summary>
        public DeviceProperty(string name, string displayName = null, string description = null, bool advanced = false,
            Func<IDeviceCommandResult> queryFunc = null, DevicePropertyValueValidator validator = null,
            IDevicePropertyValueFormatter formatter = null, DevicePropertyUnits units = null, T defaultValue = default,
            bool bypassValueChangeFilter = false, IDevicePropertyValueFormatter valueFormatter = null, bool armConfigurable = true)
            : base(typeof(T), name, displayName, description, advanced, queryFunc, validator ?? new NoOpDevicePropertyValueValidator<T>(),
                formatter ?? valueFormatter, units, defaultValue, bypassValueChangeFilter)
        {
            ArmConfigurable = armConfigurable;
        }

        /// <summary>Whether the value may be changed while collection is armed.</summary>
        public bool ArmConfigurable { get; }

        public new T Value
        {
            get
            {
                var value = base.Value;
                // A stored value that is not a T, such as null, reads as default(T).
                return value is T typed ? typed : default;
            }
            set => SetValue(value);
        }

        public void SetValue(T value) => base.SetValue(value);

        /// <summary>
        /// Sets the value; <paramref name="skipNotification"/> sets it without events and
        /// <paramref name="updateCanProtocol"/> also writes it to the device.
        /// </summary>
        public bool TrySetValue(T value, bool coerce = false, bool skipNotification = false, bool updateCanProtocol = false)
        {
            // skipNotification turns off every event for this set; the value is never marked as
            // diagnostic here.
            if (!base.TrySetValue(value, coerce, false, !skipNotification))
            {
                return false;
            }

            if (updateCanProtocol)
            {
                // Runs only after a successful set. The command result is neither awaited nor
                // checked, so IsStored is updated here only when there is no StoreFunc.
                StorePropertyValue();
            }

            return true;
        }

        public bool TrySetValue(T value, bool coerce, bool diagnostic) => base.TrySetValue(value, coerce, diagnostic);

        protected override DevicePropertyChangedEventArgs CreateChangedArgs(object oldValue, object newValue)
        {
            // Values that are not a T appear as default(T) in the typed arguments.
            return new DevicePropertyChangedEventArgs<T>(this, oldValue is T o ? o : default, newValue is T n ? n : default);
        }

        /// <summary>
        /// These hide the base methods so that chained calls keep the typed class; the cast holds
        /// because the base methods return this.
        /// </summary>
        public new DeviceProperty<T> AsSetting(params DevicePropertyGrouping[] groupings) => (DeviceProperty<T>)base.AsSetting(groupings);

        public new DeviceProperty<T> AsSetting(IComponentContainer container, params DevicePropertyGrouping[] groupings) => (DeviceProperty<T>)base.AsSetting(container, groupings);

        public new DeviceProperty<T> AsDiagnostic(params DevicePropertyGrouping[] groupings) => (DeviceProperty<T>)base.AsDiagnostic(groupings);

        public new DeviceProperty<T> AsDiagnostic(IComponentContainer container, params DevicePropertyGrouping[] groupings) => (DeviceProperty<T>)base.AsDiagnostic(container, groupings);

        public new DeviceProperty<T> AsDiagnostic(IDevicePropertyPoller poller, params DevicePropertyGrouping[] groupings) => (DeviceProperty<T>)base.AsDiagnostic(poller, groupings);

        public new DeviceProperty<T> AsInfo(params DevicePropertyGrouping[] groupings) => (DeviceProperty<T>)base.AsInfo(groupings);

        public new DeviceProperty<T> AsInfo(IComponentContainer container, params DevicePropertyGrouping[] groupings) => (DeviceProperty<T>)base.AsInfo(container, groupings);

        public new DeviceProperty<T> AsDataSource() => (DeviceProperty<T>)base.AsDataSource();

        public new DeviceProperty<T> AsReadOnly() => (DeviceProperty<T>)base.AsReadOnly();

        public new DeviceProperty<T> AsDependency(IDeviceProperty dataSource, params DevicePropertyGrouping[] groupings) => (DeviceProperty<T>)base.AsDependency(dataSource, groupings);
    }

    /// <summary>
    /// A property that is a setting of the device: it has a group, is read with a query function
    /// and written with a store function.
    /// </summary>
    public class DeviceSetting<T> : DeviceProperty<T>
    {
        public DeviceSetting(string name, string displayName, string description, DevicePropertyGrouping group,
            Func<IDeviceCommandResult> queryFunc, Func<IDeviceCommandResult> storeFunc, bool advanced = false,
            DevicePropertyValueValidator validator = null, IDevicePropertyValueFormatter formatter = null,
            DevicePropertyUnits units = null, T defaultValue = default)
            : base(name, displayName, description, advanced, queryFunc, validator, formatter, units, defaultValue)
        {
            // The group is only stored here; the setting is not registered in any container until
            // an As* method is called.
            Group = group;
            StoreFunc = storeFunc;
        }

        /// <summary>
        /// As in DeviceProperty&lt;T&gt;, these keep chains typed as DeviceSetting&lt;T&gt;.
        /// </summary>
        public new DeviceSetting<T> AsSetting(params DevicePropertyGrouping[] groupings) => (DeviceSetting<T>)base.AsSetting(groupings);

        public new DeviceSetting<T> AsSetting(IComponentContainer container, params DevicePropertyGrouping[] groupings) => (DeviceSetting<T>)base.AsSetting(container, groupings);

        public new DeviceSetting<T> AsDiagnostic(params DevicePropertyGrouping[] groupings) => (DeviceSetting<T>)base.AsDiagnostic(groupings);

        public new DeviceSetting<T> AsDiagnostic(IComponentContainer container, params DevicePropertyGrouping[] groupings) => (DeviceSetting<T>)base.AsDiagnostic(container, groupings);

        public new DeviceSetting<T> AsDiagnostic(IDevicePropertyPoller poller, params DevicePropertyGrouping[] groupings) => (DeviceSetting<T>)base.AsDiagnostic(poller, groupings);

        public new DeviceSetting<T> AsInfo(params DevicePropertyGrouping[] groupings) => (DeviceSetting<T>)base.AsInfo(groupings);

        public new DeviceSetting<T> AsInfo(IComponentContainer container, params DevicePropertyGrouping[] groupings) => (DeviceSetting<T>)base.AsInfo(container, groupings);

        public new DeviceSetting<T> AsDataSource() => (DeviceSetting<T>)base.AsDataSource();

        public new DeviceSetting<T> AsReadOnly() => (DeviceSetting<T>)base.AsReadOnly();

        public new DeviceSetting<T> AsDependency(IDeviceProperty dataSource, params DevicePropertyGrouping[] groupings) => (DeviceSetting<T>)base.AsDependency(dataSource, groupings);
    }
}
