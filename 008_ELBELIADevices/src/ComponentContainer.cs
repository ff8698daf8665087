/*
 * Keeps a container's device properties in a name table and lists them in four categories,
 * settings, diagnostics, info and data sources, where each category entry pairs a property with a
 * grouping. Properties are built from metadata, registered under their name and any alias name,
 * then listed in categories; listing a property that has no container first registers it by name.
 * Alias properties are tied to a target through event handlers that are kept so UnregisterAlias
 * can detach them. One lock guards every table, and the category getters return lists built under
 * it; saving, refreshing and diagnostics walk those lists and wait on each command or toggle each
 * poller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DevicePoll;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Something that holds device properties and lists them as settings, diagnostics, info and
    /// data sources.
    /// </summary>
    public interface IComponentContainer
    {
        T RegisterProperty<T>(T property) where T : DeviceProperty;

        DeviceProperty RegisterDetachedProperty<T>(string propertyName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata);

        IDeviceProperty GetProperty(string propertyName);

        bool HasSetting(IDeviceProperty setting);

        void UnregisterSetting(IDeviceProperty setting, params DevicePropertyGrouping[] groupings);

        void UnregisterDiagnostic(IDeviceProperty property, params DevicePropertyGrouping[] groupings);

        void UnregisterInfo(IDeviceProperty property, params DevicePropertyGrouping[] groupings);

        /// <summary>
        /// Unlike the other unregister members, this one reports whether anything was removed.
        /// </summary>
        bool UnregisterDataSource(IDeviceProperty property);
    }

    /// <summary>
    /// Holds device properties by name and the categories they are listed in.
    /// </summary>
    public class ComponentContainer : IComponentContainer, ISettingsProvider, IInfoProvider, IDiagnosticsProvider, IDataSourcesProvider
    {
        /// <summary>
        /// Guards all six collections below; each method holds it only around its own reads or
        /// writes, so a sequence such as naming a property and then listing it is not one atomic
        /// step.
        /// </summary>
        private readonly object _registrationLock = new object();
        /// <summary>
        /// An alias name maps to the same instance as the main name, so one property can occupy
        /// several keys; RegisteredProperties drops those repeats.
        /// </summary>
        private readonly Dictionary<string, DeviceProperty> _properties = new Dictionary<string, DeviceProperty>();
        /// <summary>
        /// A property listed under two groupings has two entries; Register keeps the same instance
        /// and grouping from being added twice.
        /// </summary>
        private readonly List<KeyValuePair<IDeviceSetting, DevicePropertyGrouping>> _settings = new List<KeyValuePair<IDeviceSetting, DevicePropertyGrouping>>();
        private readonly List<KeyValuePair<IDeviceDiagnostic, DevicePropertyGrouping>> _diagnostics = new List<KeyValuePair<IDeviceDiagnostic, DevicePropertyGrouping>>();
        private readonly List<KeyValuePair<IDeviceProperty, DevicePropertyGrouping>> _info = new List<KeyValuePair<IDeviceProperty, DevicePropertyGrouping>>();
        private readonly List<IDataSourceProperty> _dataSources = new List<IDataSourceProperty>();
        /// <summary>
        /// For each alias, an action that removes the two handlers LinkAlias attached;
        /// UnregisterAlias runs it.
        /// </summary>
        private readonly Dictionary<IDeviceProperty, Action> _aliasLinks = new Dictionary<IDeviceProperty, Action>();
        private bool _isDiagnosticsEnabled;

        public ComponentContainer()
            : this(null)
        {
        }

        public ComponentContainer(IDeviceLogger logger)
        {
            // Without a logger, one is taken from the default provider for the runtime type, so
            // subclasses log under their own type.
            Logger = logger ?? DefaultLoggerProvider.Default.GetDeviceLogger(GetType());
        }

        public IDeviceLogger Logger { get; protected set; }

        public virtual string DisplayName => GetType().Name;

        public virtual string ImagePath => null;

        /// <summary>The grouping used when a property is listed without one.</summary>
        protected virtual DevicePropertyGrouping DefaultGrouping => new DevicePropertyGrouping(GetType().Name, GetType().Name);

        public IReadOnlyList<DeviceProperty> RegisteredProperties
        {
            get
            {
                lock (_registrationLock)
                {
                    // Distinct drops the repeats that alias keys produce, leaving one entry per
                    // property.
                    return _properties.Values.Distinct().ToList();
                }
            }
        }

        public virtual IList<CategorizedPropertyContainer<IDeviceSetting>> Settings
        {
            get
            {
                lock (_registrationLock)
                {
                    // The list is built while the lock is held, so the caller gets its own list
                    // and can enumerate it while others register.
                    return _settings.ToCategories().ToList<CategorizedPropertyContainer<IDeviceSetting>>();
                }
            }
        }

        public virtual IList<CategorizedPropertyContainer<IDeviceDiagnostic>> Diagnostics
        {
            get
            {
                lock (_registrationLock)
                {
                    return _diagnostics.ToCategories().ToList<CategorizedPropertyContainer<IDeviceDiagnostic>>();
                }
            }
        }

        public virtual IList<CategorizedPropertyContainer<IDeviceProperty>> Info
        {
            get
            {
                lock (_registrationLock)
                {
                    return _info.ToCategories().ToList<CategorizedPropertyContainer<IDeviceProperty>>();
                }
            }
        }

        public virtual IList<IDataSourceProperty> DataSources
        {
            get
            {
                lock (_registrationLock)
                {
                    // A copy, so the caller's list does not change with later registrations.
                    return _dataSources.ToList();
                }
            }
        }

        public virtual IDescriptionProvider DescriptionProvider => null;

        public virtual bool IsDiagnosticsEnabled
        {
            get => _isDiagnosticsEnabled;
            // RegisterDiagnostic reads this flag to start a new diagnostic's poller right away.
            protected set => _isDiagnosticsEnabled = value;
        }

        public IDiagnosticLogger DiagnosticLogger { get; set; }

        public event EventHandler<DevicePropertyChangedEventArgs> DevicePropertyChanged;

        public event EventHandler SettingsSaved;

        public event EventHandler SettingsChanged;

        public event EventHandler DiagnosticsEnabled;

        public event EventHandler DiagnosticsDisabled;

        #region Registration

        /// <summary>
        /// Stores the property under its name, makes this container its owner and, when the
        /// property has a Group, lists it as a setting there. Returns the same instance so callers
        /// can assign it in one statement.
        /// </summary>
        public T RegisterProperty<T>(T property) where T : DeviceProperty
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            lock (_registrationLock)
            {
                // A second property with a taken name replaces the first in the name table only;
                // the first stays in any category it was listed in.
                _properties[property.Name] = property;
            }

            // Register checks Container to decide whether a property still needs registering, and
            // setting it before RegisterSetting keeps that call from registering the property
            // again.
            property.Container = this;
            if (property.Group != null)
            {
                // A setting made with its group is listed among the settings of that group.
                RegisterSetting(property, property.Group);
            }

            return property;
        }

        /// <summary>
        /// The name comes from the expression, e.g. () =&gt; Weight gives "Weight", so the key
        /// matches the member that wraps the value.
        /// </summary>
        public DeviceProperty<T> RegisterProperty<T>(Expression<Func<T>> propertyExpression, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata = null)
        {
            return RegisterProperty(CreateProperty<T>(GetPropertyName(propertyExpression), propertyMetadata, propertyValueMetadata));
        }

        public DeviceProperty<T> RegisterProperty<T>(string propertyName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata = null)
        {
            return RegisterProperty(CreateProperty<T>(propertyName, propertyMetadata, propertyValueMetadata));
        }

        /// <summary>
        /// The default becomes the initial value only if it is already a T; CreateProperty&lt;T&gt;
        /// shows the rule.
        /// </summary>
        public DeviceProperty<T> RegisterProperty<T>(Expression<Func<T>> propertyExpression, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata, T defaultValue)
        {
            return RegisterProperty(CreateProperty<T>(GetPropertyName(propertyExpression), propertyMetadata, propertyValueMetadata, defaultValue));
        }

        public DeviceProperty<T> RegisterProperty<T>(string propertyName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata, T defaultValue)
        {
            return RegisterProperty(CreateProperty<T>(propertyName, propertyMetadata, propertyValueMetadata, defaultValue));
        }

        /// <summary>
        /// Registers a property whose value type is the validator's (object without one).
        /// </summary>
        public DeviceProperty RegisterProperty(string propertyName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata)
        {
            return RegisterProperty(CreateProperty(propertyName, propertyMetadata, propertyValueMetadata));
        }

        /// <summary>
        /// Registers a property that can also be found under <paramref name="aliasName"/>.
        /// </summary>
        public DeviceProperty RegisterProperty(string propertyName, string aliasName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata)
        {
            // The main name is registered first; a null or empty alias adds nothing else.
            var property = RegisterProperty(propertyName, propertyMetadata, propertyValueMetadata);
            if (!string.IsNullOrEmpty(aliasName))
            {
                lock (_registrationLock)
                {
                    // The alias key maps to the same instance, so GetProperty finds it by either
                    // name and UnregisterProperty removes both keys.
                    _properties[aliasName] = property;
                }
            }

            return property;
        }

        /// <summary>
        /// Registers a typed property that can also be found under <paramref name="aliasName"/>.
        /// </summary>
        public DeviceProperty<T> RegisterProperty<T>(string propertyName, string aliasName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata)
        {
            var property = RegisterProperty<T>(propertyName, propertyMetadata, propertyValueMetadata);
            if (!string.IsNullOrEmpty(aliasName))
            {
                lock (_registrationLock)
                {
                    _properties[aliasName] = property;
                }
            }

            return property;
        }

        /// <summary>
        /// Creates the property and registers it in the name table, the same path as
        /// RegisterProperty&lt;T&gt; with a name.
        /// </summary>
        public DeviceProperty<T> RegisterDetachedProperty<T>(string propertyName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata = null)
        {
            return RegisterProperty(CreateProperty<T>(propertyName, propertyMetadata, propertyValueMetadata));
        }

        /// <summary>
        /// The explicit implementation returns the non-generic base type the interface declares.
        /// </summary>
        DeviceProperty IComponentContainer.RegisterDetachedProperty<T>(string propertyName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata)
        {
            return RegisterDetachedProperty<T>(propertyName, propertyMetadata, propertyValueMetadata);
        }

        /// <summary>
        /// Registers a property that stands for <paramref name="target"/>: values the target
        /// receives reach the alias, values set on the alias are set on the target, and storing
        /// the alias stores the target.
        /// </summary>
        public DeviceProperty<T> RegisterAlias<T>(string propertyName, DevicePropertyMetadata propertyMetadata, IDeviceProperty target,
            DevicePropertySyncMode syncMode = DevicePropertySyncMode.Immediate)
        {
            // The alias queries by asking the target to query and borrows the target's validator,
            // formatter and units, so both check and show values alike.
            var alias = new DeviceProperty<T>(propertyName, propertyMetadata?.DisplayName ?? propertyName, propertyMetadata?.Description,
                propertyMetadata?.Advanced ?? false, () => target.QueryPropertyValue(), target.Validator, target.Formatter, target.DevicePropertyUnits);
            // Linked before registration, so the alias already follows the target when it becomes
            // findable by name.
            LinkAlias(alias, target, syncMode);
            return RegisterProperty(alias);
        }

        /// <summary>Registers an alias of <paramref name="target"/>, of the target's value type.</summary>
        public DeviceProperty RegisterAlias(string propertyName, DevicePropertyMetadata propertyMetadata, IDeviceProperty target,
            DevicePropertySyncMode syncMode = DevicePropertySyncMode.Immediate)
        {
            // Same as the generic form, but with a null default value, and Advanced set after
            // construction because this constructor does not take it.
            var alias = new DeviceProperty(propertyName, propertyMetadata?.DisplayName ?? propertyName, propertyMetadata?.Description,
                () => target.QueryPropertyValue(), target.Validator, target.Formatter, target.DevicePropertyUnits, null)
            {
                Advanced = propertyMetadata?.Advanced ?? false
            };
            LinkAlias(alias, target, syncMode);
            return RegisterProperty(alias);
        }

        /// <summary>Removes an alias and stops it following its target.</summary>
        public void UnregisterAlias(IDeviceProperty alias)
        {
            if (alias == null)
            {
                return;
            }

            Action unlink;
            // The link is taken out under the lock but run after it, so the handlers are detached
            // without holding the lock.
            lock (_registrationLock)
            {
                if (_aliasLinks.TryGetValue(alias, out unlink))
                {
                    _aliasLinks.Remove(alias);
                }
            }

            // An alias registered some other way has no link, and then only its registrations are
            // removed.
            unlink?.Invoke();
            UnregisterProperty(alias);
        }

        /// <summary>
        /// Copies the target's current non-null value only in Immediate mode, then in every mode
        /// routes storing to the target and wires two handlers: values the target receives go to
        /// the alias, and changes on the alias go to the target.
        /// </summary>
        private void LinkAlias(DeviceProperty alias, IDeviceProperty target, DevicePropertySyncMode syncMode)
        {
            if (syncMode == DevicePropertySyncMode.Immediate && target.Value != null)
            {
                alias.TrySetValue(target.Value);
            }

            // When the target is not a DeviceProperty, this store function yields null.
            alias.SetStoreFunction(() => (target as DeviceProperty)?.StorePropertyValue());
            // A value the target receives from the device reaches the alias, and an edit of the
            // alias reaches the target through the second handler.
            EventHandler<DevicePropertyValueReceivedEventArgs> fromTarget = (sender, args) => alias.TrySetValue(args.Value);
            EventHandler<DevicePropertyChangedEventArgs> toTarget = (sender, args) => target.TrySetValue(args.NewValue);
            target.ValueReceived += fromTarget;
            alias.ValueChanged += toTarget;
            lock (_registrationLock)
            {
                // Unsubscribing needs these same delegate instances, so they are captured here
                // rather than rebuilt later.
                _aliasLinks[alias] = () =>
                {
                    target.ValueReceived -= fromTarget;
                    alias.ValueChanged -= toTarget;
                };
            }
        }

        public DeviceSetting<T> RegisterSetting<T>(string name, string displayName = null, string description = null, DevicePropertyGrouping group = null,
            Func<IDeviceCommandResult> queryFunc = null, Func<IDeviceCommandResult> storeFunc = null, bool advanced = false,
            DevicePropertyValueValidator validator = null, IDevicePropertyValueFormatter formatter = null, DevicePropertyUnits units = null, T defaultValue = default)
        {
            // If RegisterProperty already listed the setting through its Group, the listing below
            // adds nothing, since Register skips an existing pair.
            var setting = RegisterProperty(new DeviceSetting<T>(name, displayName ?? name, description, group, queryFunc, storeFunc, advanced, validator, formatter, units, defaultValue));
            if (group != null)
            {
                RegisterSetting(setting, group);
            }

            return setting;
        }

        /// <summary>Creates a property of the validator's value type (object without one).</summary>
        public static DeviceProperty CreateProperty(string propertyName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata)
        {
            // Value metadata comes from the explicit argument, then from the property metadata,
            // then empty defaults, so both metadata arguments may be null.
            var valueMetadata = propertyValueMetadata ?? propertyMetadata?.ValueMetadata ?? new DevicePropertyValueMetadata();
            return new DeviceProperty(propertyName, propertyMetadata?.DisplayName ?? propertyName, propertyMetadata?.Description,
                valueMetadata.QueryFunc, valueMetadata.Validator, valueMetadata.Formatter, valueMetadata.DevicePropertyUnits, valueMetadata.DefaultValue)
            {
                Advanced = propertyMetadata?.Advanced ?? false,
                IsReadOnly = propertyMetadata?.IsReadOnly ?? false
            };
        }

        /// <summary>
        /// Creates a property from its metadata; with a <paramref name="parent"/> it is registered
        /// there.
        /// </summary>
        public static DeviceProperty<T> CreateProperty<T>(string propertyName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata = null,
            object defaultValue = null, ComponentContainer parent = null)
        {
            var valueMetadata = propertyValueMetadata ?? propertyMetadata?.ValueMetadata ?? new DevicePropertyValueMetadata();
            // The default is used only if it already is a T: with T int, a default of 5 gives 5,
            // but "5" or 5L gives 0, since the is test converts nothing.
            var initial = (defaultValue ?? valueMetadata.DefaultValue) is T typed ? typed : default;
            var property = new DeviceProperty<T>(propertyName, propertyMetadata?.DisplayName ?? propertyName, propertyMetadata?.Description,
                propertyMetadata?.Advanced ?? false, valueMetadata.QueryFunc, valueMetadata.Validator, valueMetadata.Formatter,
                valueMetadata.DevicePropertyUnits, initial)
            {
                IsReadOnly = propertyMetadata?.IsReadOnly ?? false
            };
            // With a parent, the property is registered there by name and, if it has a Group,
            // listed as a setting.
            return parent != null ? parent.RegisterProperty(property) : property;
        }

        /// <summary>
        /// Removes the property from each category, limited to the given groupings or all of them
        /// when none are given, from the data sources regardless of groupings, and from every name
        /// key that maps to it, alias keys included. Alias links stay; UnregisterAlias removes them
        /// before calling this.
        /// </summary>
        public void UnregisterProperty(IDeviceProperty property, params DevicePropertyGrouping[] groupings)
        {
            UnregisterSetting(property, groupings);
            UnregisterDiagnostic(property, groupings);
            UnregisterInfo(property, groupings);
            UnregisterDataSource(property);
            lock (_registrationLock)
            {
                // The keys are copied first, because removing from a dictionary while enumerating
                // it throws.
                foreach (var key in _properties.Where(p => ReferenceEquals(p.Value, property)).Select(p => p.Key).ToList())
                {
                    _properties.Remove(key);
                }
            }
        }

        public void RegisterSetting(IDeviceProperty setting, params DevicePropertyGrouping[] groupings)
        {
            // A property that is not an IDeviceSetting becomes null here and Register ignores it,
            // so the call then does nothing.
            Register(_settings, setting as IDeviceSetting, groupings);
        }

        public void RegisterDiagnostic(IDeviceProperty property, params DevicePropertyGrouping[] groupings)
        {
            // A property that is not an IDeviceDiagnostic is not listed, but its poller is still
            // started below.
            if (property is IDeviceDiagnostic diagnostic)
            {
                Register(_diagnostics, diagnostic, groupings);
            }

            // When diagnostics are already on, the new property's poller starts at once instead of
            // at the next EnableDiagnostics.
            if (IsDiagnosticsEnabled)
            {
                ((property as DeviceProperty)?.Poller)?.Enable();
            }
        }

        public void RegisterInfo(IDeviceProperty property, params DevicePropertyGrouping[] groupings)
        {
            Register(_info, property, groupings);
        }

        public void RegisterDataSource(IDataSourceProperty property)
        {
            lock (_registrationLock)
            {
                // Duplicates are refused, so one UnregisterDataSource call undoes any number of
                // registrations.
                if (!_dataSources.Contains(property))
                {
                    _dataSources.Add(property);
                }
            }
        }

        /// <summary>
        /// Lists a property under each non-null grouping, first registering it by name if it has no
        /// container. With no groupings it uses the property's own Group, else DefaultGrouping,
        /// e.g. in a subclass named Heater the grouping built from "Heater" and "Heater".
        /// </summary>
        private void Register<T>(List<KeyValuePair<T, DevicePropertyGrouping>> list, T property, DevicePropertyGrouping[] groupings) where T : IDeviceProperty
        {
            if (property == null)
            {
                return;
            }

            if (property is DeviceProperty deviceProperty && deviceProperty.Container == null)
            {
                // RegisterProperty sets Container before it calls RegisterSetting for a Group, so
                // this branch is not entered again for the same property.
                RegisterProperty(deviceProperty);
            }

            if (groupings == null || groupings.Length == 0)
            {
                groupings = new[] { (property as DeviceProperty)?.Group ?? DefaultGrouping };
            }

            lock (_registrationLock)
            {
                foreach (var grouping in groupings.Where(g => g != null))
                {
                    // A pair counts as a duplicate only for the same instance with an equal
                    // grouping; another instance of the same name is added beside it.
                    if (!list.Any(r => ReferenceEquals(r.Key, property) && Equals(r.Value, grouping)))
                    {
                        list.Add(new KeyValuePair<T, DevicePropertyGrouping>(property, grouping));
                    }
                }
            }
        }

        private void Unregister<T>(List<KeyValuePair<T, DevicePropertyGrouping>> list, IDeviceProperty property, DevicePropertyGrouping[] groupings)
        {
            if (property == null)
            {
                return;
            }

            lock (_registrationLock)
            {
                // Removes this instance's pairs that match one of the given groupings, or all of
                // its pairs when none are given.
                list.RemoveAll(r => ReferenceEquals(r.Key, property) && (groupings == null || groupings.Length == 0 || groupings.Contains(r.Value)));
            }
        }

        public bool HasSetting(IDeviceProperty setting)
        {
            lock (_registrationLock)
            {
                // Matches by instance, not by name, so a same-named replacement does not count.
                return _settings.Any(r => ReferenceEquals(r.Key, setting));
            }
        }

        public bool HasInfo(IDeviceProperty property)
        {
            lock (_registrationLock)
            {
                return _info.Any(r => ReferenceEquals(r.Key, property));
            }
        }

        /// <summary>
        /// Gives a property another validator, formatter, units or refresh function; those the
        /// metadata leaves null are kept.
        /// </summary>
        /// <summary>Gives a property another display name, description and flags; a null name or description is kept.</summary>
        public void OverrideMetadata(string propertyName, DevicePropertyMetadata metadata)
        {
            // An unknown name throws KeyNotFoundException before anything is changed.
            var property = GetRequiredProperty(propertyName);
            property.DisplayName = metadata.DisplayName ?? property.DisplayName;
            property.Description = metadata.Description ?? property.Description;
            // Unlike the name and description, Advanced and IsReadOnly are always overwritten,
            // since a bool has no null to mean keep.
            property.Advanced = metadata.Advanced;
            property.IsReadOnly = metadata.IsReadOnly;
        }

        public void OverrideMetadata(string propertyName, DevicePropertyMetadata metadata, DevicePropertyValueMetadata valueMetadata)
        {
            // Both parts look the property up, so an unknown name throws before either part
            // changes anything.
            OverrideMetadata(propertyName, metadata);
            OverrideMetadata(propertyName, valueMetadata);
        }

        public void OverrideMetadata(string propertyName, DevicePropertyValueMetadata valueMetadata)
        {
            var property = GetRequiredProperty(propertyName);
            property.Validator = valueMetadata.Validator ?? property.Validator;
            property.Formatter = valueMetadata.Formatter ?? property.Formatter;
            property.DevicePropertyUnits = valueMetadata.DevicePropertyUnits ?? property.DevicePropertyUnits;
            // Each part is replaced only when the metadata gives one, so a null in the metadata
            // never clears an existing validator or query function.
            property.QueryFunc = valueMetadata.QueryFunc ?? property.QueryFunc;
        }

        public bool HasDiagnostic(IDeviceProperty property)
        {
            lock (_registrationLock)
            {
                return _diagnostics.Any(r => ReferenceEquals(r.Key, property));
            }
        }

        public void UnregisterSetting(IDeviceProperty setting, params DevicePropertyGrouping[] groupings) => Unregister(_settings, setting, groupings);

        public void UnregisterDiagnostic(IDeviceProperty property, params DevicePropertyGrouping[] groupings) => Unregister(_diagnostics, property, groupings);

        public void UnregisterInfo(IDeviceProperty property, params DevicePropertyGrouping[] groupings) => Unregister(_info, property, groupings);

        /// <summary>Stops collecting the property as plot data; false when it was not a data source.</summary>
        public bool UnregisterDataSource(IDeviceProperty property)
        {
            lock (_registrationLock)
            {
                return _dataSources.RemoveAll(d => ReferenceEquals(d, property)) > 0;
            }
        }

        #endregion

        #region Values

        public DeviceProperty GetProperty(string propertyName)
        {
            lock (_registrationLock)
            {
                // A null name returns null instead of reaching the dictionary, which throws on a
                // null key.
                return propertyName != null && _properties.TryGetValue(propertyName, out var property) ? property : null;
            }
        }

        IDeviceProperty IComponentContainer.GetProperty(string propertyName) => GetProperty(propertyName);

        public DeviceProperty GetProperty<T>(Expression<Func<T>> propertyExpression) => GetProperty(GetPropertyName(propertyExpression));


        public bool HasProperty(string propertyName) => GetProperty(propertyName) != null;

        private DeviceProperty GetRequiredProperty(string propertyName)
        {
            // Used where a name must exist: the value accessors and OverrideMetadata throw
            // KeyNotFoundException with the name in the message.
            return GetProperty(propertyName)
                   ?? throw new KeyNotFoundException(string.Format(Properties.Resource.ThePropertyIsNotRegisteredInAContainer, propertyName));
        }

        /// <summary>
        /// The name defaults to the calling member, so a wrapper property getter named Weight reads
        /// the registered property "Weight".
        /// </summary>
        public T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            var value = GetRequiredProperty(propertyName).Value;
            // A value of another type, or null, gives default(T) instead of a cast exception;
            // GetValue<int> on a stored long 5 returns 0.
            return value is T typed ? typed : default;
        }

        public void SetValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            // An unknown name throws here; whether a refused value throws is up to the property's
            // SetValue.
            GetRequiredProperty(propertyName).SetValue(value);
        }

        public bool TrySetValue<T>(T value, bool coerce = false, [CallerMemberName] string propertyName = null)
        {
            return GetRequiredProperty(propertyName).TrySetValue(value, coerce);
        }

        public T GetPropertyValue<T>(string propertyName) => GetValue<T>(propertyName);

        public T GetPropertyValue<T>(Expression<Func<T>> propertyExpression) => GetValue<T>(GetPropertyName(propertyExpression));

        public void SetPropertyValue<T>(string propertyName, T value) => SetValue(value, propertyName);

        public void SetPropertyValue<T>(Expression<Func<T>> propertyExpression, T value) => SetValue(value, GetPropertyName(propertyExpression));

        public bool TrySetPropertyValue(string propertyName, object value, bool coerce = false, bool diagnostic = false)
        {
            // An unknown name returns false instead of throwing, unlike TrySetValue<T>.
            return GetProperty(propertyName) is { } property && property.TrySetValue(value, coerce, diagnostic);
        }

        public bool TrySetPropertyValue<T>(Expression<Func<T>> propertyExpression, T value, bool coerce = false)
        {
            return TrySetPropertyValue(GetPropertyName(propertyExpression), value, coerce);
        }

        /// <summary>Tells the listeners of a property that querying it failed.</summary>
        public void NotifyPropertyQueryError(string propertyName, Exception exception)
        {
            // An unknown name is ignored, as it is by the two notify methods below.
            GetProperty(propertyName)?.RaiseQueryError(exception);
        }

        /// <summary>Tells the listeners of a setting that it was stored on the device.</summary>
        public void NotifyPropertySettingSaved(string propertyName)
        {
            GetProperty(propertyName)?.RaiseSettingSaved();
        }

        /// <summary>Tells the listeners of a setting that storing it failed.</summary>
        public void NotifyPropertySettingError(string propertyName)
        {
            GetProperty(propertyName)?.RaiseSettingError();
        }

        /// <summary>Writes the displayed values of the diagnostics to the diagnostic logger, if one is set.</summary>
        public void LogDiagnosticData()
        {
            // Read once into a local, so a concurrent change of the property cannot slip between
            // the null check and the call.
            var logger = DiagnosticLogger;
            if (logger == null)
            {
                return;
            }

            Dictionary<string, string> data;
            lock (_registrationLock)
            {
                // Keys are display names, or names when there is none; diagnostics that share one
                // are merged with the first one's value kept, since ToDictionary throws on
                // repeated keys.
                data = _diagnostics.Select(d => d.Key).OfType<IDeviceProperty>().GroupBy(p => p.DisplayName ?? p.Name)
                    .ToDictionary(g => g.Key, g => g.First().DisplayValue);
            }

            // Logged after the lock is released.
            logger.LogData(data);
        }

        /// <summary>Sets a setting by name, coercing it when asked; false when refused or unknown.</summary>
        public bool SetSetting(string propertyName, object value, bool coerce = false)
        {
            // Works on any registered property, not only those listed as settings.
            return TrySetPropertyValue(propertyName, value, coerce);
        }

        /// <summary>The info property of that name listed under the grouping; null when none.</summary>
        public IDeviceProperty FindInfoByPropertyName(string propertyName, DevicePropertyGrouping grouping)
        {
            lock (_registrationLock)
            {
                // Matches the property's Name, not the key it was registered under, so an alias
                // name finds nothing; a null grouping accepts any grouping.
                return _info.Where(r => r.Key.Name == propertyName && (grouping == null || Equals(r.Value, grouping))).Select(r => r.Key).FirstOrDefault();
            }
        }

        /// <summary>The name of the member an expression such as () => Weight reads.</summary>
        public static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            // A conversion such as () => (object)Weight wraps the member in a UnaryExpression,
            // which is unwrapped first; anything else, e.g. () => Weight + 1 or a null expression,
            // throws ArgumentException.
            var body = propertyExpression?.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }

            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }

            throw new ArgumentException(Properties.Resource.TheExpressionMustReadAMember, nameof(propertyExpression));
        }

        #endregion

        #region Events and diagnostics

        /// <summary>
        /// Lets code in this assembly raise the event through the virtual method, so a subclass
        /// override sees every change.
        /// </summary>
        internal void OnDevicePropertyChanged(DevicePropertyChangedEventArgs args)
        {
            RaiseDevicePropertyChanged(args);
        }

        /// <summary>
        /// An override that does not call the base stops the DevicePropertyChanged event.
        /// </summary>
        protected virtual void RaiseDevicePropertyChanged(DevicePropertyChangedEventArgs args)
        {
            DevicePropertyChanged?.Invoke(this, args);
        }

        protected virtual void RaiseSettingsSaved()
        {
            SettingsSaved?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void RaiseSettingsChanged()
        {
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual void SaveSettings()
        {
            // Only settings that report not being stored are saved, each once even when listed
            // under several groupings; each store is waited for in turn, and SettingsSaved is
            // raised whatever their outcome.
            foreach (var setting in Settings.SelectMany(c => c.Properties).Distinct().OfType<IDevicePropertySetting>().Where(s => !s.IsStored))
            {
                WaitFor(setting.StorePropertyValue());
            }

            RaiseSettingsSaved();
        }

        public virtual void RefreshSettings()
        {
            // Settings are queried one after another, each waited on for up to SettingsTimeout, so
            // three slow settings at 5000 ms can block for up to 15 seconds.
            foreach (var setting in Settings.SelectMany(c => c.Properties).Distinct())
            {
                WaitFor(setting.QueryPropertyValue());
            }
        }

        /// <summary>Time a settings command gets to complete.</summary>
        protected int SettingsTimeout { get; set; } = 5000;

        private void WaitFor(IDeviceCommandResult result)
        {
            // A command disposes its results once it has completed them (VCGCommand): a disposed
            // handle has nothing left to wait for.
            try
            {
                // A null result is skipped, and a timeout just returns false, which is ignored, so
                // the loop goes on.
                result?.CommandWaitHandle.WaitOne(SettingsTimeout);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>Starts the pollers of the diagnostic properties.</summary>
        public virtual void EnableDiagnostics()
        {
            // The flag is set before the pollers start, so a diagnostic registered while this runs
            // also gets its poller started.
            IsDiagnosticsEnabled = true;
            foreach (var poller in GetDiagnosticPollers())
            {
                poller.Enable();
            }

            RaiseDiagnosticsEnabled();
        }

        protected void RaiseDiagnosticsEnabled()
        {
            DiagnosticsEnabled?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseDiagnosticsDisabled()
        {
            DiagnosticsDisabled?.Invoke(this, EventArgs.Empty);
        }

        public virtual void DisableDiagnostics()
        {
            // A poller shared by several diagnostics is stopped once, since GetDiagnosticPollers
            // drops duplicates.
            foreach (var poller in GetDiagnosticPollers())
            {
                poller.Disable();
            }

            IsDiagnosticsEnabled = false;
            RaiseDiagnosticsDisabled();
        }

        /// <summary>
        /// Runs on the thread pool, so the caller is not blocked while the pollers start.
        /// </summary>
        public Task EnableDiagnosticsAsync() => Task.Run(EnableDiagnostics);

        public Task DisableDiagnosticsAsync() => Task.Run(DisableDiagnostics);

        protected IList<IDevicePropertyPoller> GetDiagnosticPollers()
        {
            lock (_registrationLock)
            {
                // Distinct non-null pollers are collected under the lock into a new list, so
                // callers enable or disable them after the lock is released.
                return _diagnostics.Select(d => (d.Key as DeviceProperty)?.Poller).Where(p => p != null).Distinct().ToList();
            }
        }

        #endregion
    }
}
