using ELBELIA.Devices.Commands;
namespace ELBELIA.Devices.VCG.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using Actuators;
    using ELBELIA.Devices.DeviceProperties;
    using ELBELIA.Devices.VCG.DeviceProperties;
    using ELBELIA.Devices.VCG.Properties;
    using static ELBELIA.Devices.VCG.VCG.Sdo;
    using JS.Common;
    using Properties;
    
    /// <summary>
    /// Represents a single actuator driven by VCG firmware
    /// </summary>
    /// <remarks>
    /// Instances of this class are based on data gleaned from the RPDO1.VCG-1.VCG-GG-ActuatorState-ValidityMap parameter
    ///   and on the number of analog/relay modules connected on the CAN bus, and assigns <see cref="Role"/> based on the
    ///   firmware's <see cref="VCGActuatorFunctions"/> mapping.
    /// </remarks>
    public class ActuatorCommands : SDOCommand<IVCGDevice, ActuatorSettings>, IVCGActuator, IGateActuator, IGrainGageTypeMonitor
    {
        private readonly byte _gatewayNodeId;

        private bool _closePending;

        protected int _closeTransitionTimeDefault;

        protected NumericPropertyValueValidator _closeTransitionValidator;

        private bool _openPending;

        protected int _openStateTimeDefault;

        protected NumericPropertyValueValidator _openStateValidator;

        protected int _openTransitionTimeDefault;

        protected NumericPropertyValueValidator _openTransitionValidator;

        private string _suffix;

        /// <remarks>
        /// For efficiency and predictability use the property over the field value
        /// </remarks>
        protected readonly DeviceProperty<VCGActuatorState> _stateProperty;

        private bool _isConnected;

        private VCGActuatorState _interceptedState;

        public event EventHandler<ValueChangedEventArgs<bool>> IsConnectedChanged;

        public event EventHandler<ValueChangedEventArgs<VCGActuatorState>> VcgActuatorStateChanged;

        private readonly List<DeviceCommandCallback> _pendingCallbacks = new List<DeviceCommandCallback>();

        private readonly Stopwatch _timer = new Stopwatch();

        public IList<string> Categories { get; } = new List<string>();

        public ActuatorCommands(short sdoIndex, IVCGDevice grainGageDevice, byte gatewayNodeId)
            : base(sdoIndex, sdoIndex, grainGageDevice)
        {
            _gatewayNodeId = gatewayNodeId;

            RelativeModuleActuatorNumber = GetRelativeActuatorNumber(sdoIndex);
            ModuleNumber = GetActuatorModuleNumber(sdoIndex);
            AbsoluteActuatorNumber = GetAbsoluteActuatorNumber(ModuleNumber, RelativeModuleActuatorNumber);

            // Offset of 6, so absolute actuator 1 sorts at 7 unless SortOrder overrides it.
            DefaultOrder = AbsoluteActuatorNumber + 6;

            IsConnected = false;
            ReceiverNodeId = 0;

            // by default assume module 0 with no ports 1|2|5 is unipolar, handled in initialize
            if (ModuleNumber == 0)
            {
                if (RelativeModuleActuatorNumber != 1
                    && RelativeModuleActuatorNumber != 2
                    && RelativeModuleActuatorNumber != 5)
                {
                    IsUnipolar = true;
                }
            }
            // non-exceptional module and port above 4 assume no reverse actuator
            else if (RelativeModuleActuatorNumber > 4)
            {
                IsUnipolar = true;
            }

            Name = $"actuator {ModuleNumber}.{RelativeModuleActuatorNumber}";

            // The pick list is told whether the port is unipolar, so IsUnipolar must be decided
            // before this line.
            ActuatorTypeProperty = RegisterSetting<ActuatorType, int>(
                            ActuatorSettings.ActuatorType,
                            "ActuatorType" + PropertyNameSuffix,
                            ELBELIA.Devices.Properties.Resource.ActuatorTypePropertyDescription,
                            ELBELIA.Devices.Properties.Resource.ActuatorType_Description,
                            PropertyGroup,
                            false,
                            null,
                            new ActuatorTypePickList(IsUnipolar),
                            null,
                            ActuatorType.None);

            // The validator and default fields are still null or 0 here unless a derived class set
            // them in field initializers. Constructors run before OverrideAuxRangeChecks, and
            // InvalidateSettings installs the validators later.
            OpenTransitionTimeProperty = RegisterSetting(
                            ActuatorSettings.OpenTransitionTime,
                            "OpenTransitionTime" + PropertyNameSuffix,
                            ELBELIA.Devices.Properties.Resource.OpenTransitionTimePropertyDescription,
                            ELBELIA.Devices.Properties.Resource.OpenTransitionTime_Description,
                            PropertyGroup,
                            null,
                            TransitionSettingsIsAdvanced(),
                            _openTransitionValidator,
                            null,
                            VCGProperties.Milliseconds,
                            _openTransitionTimeDefault);

            CloseTransitionTimeProperty = RegisterSetting(
                            ActuatorSettings.CloseTransitionTime,
                            "CloseTransitionTime" + PropertyNameSuffix,
                            ELBELIA.Devices.Properties.Resource.CloseTransitionTimePropertyDescription,
                            ELBELIA.Devices.Properties.Resource.CloseTransitionTime_Description,
                            PropertyGroup,
                            null,
                            TransitionSettingsIsAdvanced(),
                            _closeTransitionValidator,
                            null,
                            VCGProperties.Milliseconds,
                            _closeTransitionTimeDefault);

            OpenStateTimeProperty = RegisterSetting(
                ActuatorSettings.OpenStateTime,
                "OpenStateTime" + PropertyNameSuffix,
                ELBELIA.Devices.Properties.Resource.OpenStateTimePropertyDescription,
                ELBELIA.Devices.Properties.Resource.OpenStateTime_Description,
                PropertyGroup,
                null,
                OpenStateIsAdvanced(),
                _openStateValidator,
                null,
                VCGProperties.Milliseconds,
                _openStateTimeDefault);

            LimitSwitchOnCloseProperty = RegisterSetting(
                ActuatorSettings.LimitSwitchOnClose,
                "LimitSwitchOnClose" + PropertyNameSuffix,
                ELBELIA.Devices.Properties.Resource.LimitSwitchOnClosePropertyDescription,
                ELBELIA.Devices.Properties.Resource.LimitSwitchOnClose_Description,
                PropertyGroup,
                null,
                false,
                null,
                new BooleanValueFormatter(),
                null,
                false);

            LimitSwitchOnOpenProperty = RegisterSetting(
                ActuatorSettings.LimitSwitchOnOpen,
                "LimitSwitchOnOpen" + PropertyNameSuffix,
                ELBELIA.Devices.Properties.Resource.LimitSwitchOnOpenPropertyDescription,
                ELBELIA.Devices.Properties.Resource.LimitSwitchOnOpen_Description,
                PropertyGroup,
                null,
                false,
                null,
                new BooleanValueFormatter(),
                null,
                false);

            // The default actuator name is also embedded in the captions of the three naming
            // settings.
            var defaultActuatorName = GetAuxDisplayName();

            // Name settings are stored locally. Their read and write commands complete immediately
            // without contacting the gateway.
            CustomNameProperty = PropertyContainer.RegisterProperty(
                new DeviceSetting<string>(
                    "CustomNameProperty" + PropertyNameSuffix,
                    String.Format(ELBELIA.Devices.Properties.Resource.ActuatorSettings_Name, defaultActuatorName),
                    ELBELIA.Devices.Properties.Resource.ActuatorSettings_NameDescription,
                    PropertyGroup,
                    CreateCompletedDeviceCommandResult,
                    CreateCompletedDeviceCommandResult,
                    false,
                    null,
                    new TextValueFormatter(),
                    null,
                    defaultActuatorName));

            CustomOpenNameProperty = PropertyContainer.RegisterProperty(
              new DeviceSetting<string>(
                  "CustomOpenNameProperty" + PropertyNameSuffix,
                  String.Format(ELBELIA.Devices.Properties.Resource.ActuatorSettings_OpenStateName, defaultActuatorName),
                  ELBELIA.Devices.Properties.Resource.ActuatorSettings_OpenStateNameDescription,
                  PropertyGroup,
                  CreateCompletedDeviceCommandResult,
                  CreateCompletedDeviceCommandResult,
                  false,
                  null,
                  new TextValueFormatter(),
                  null,
                  ELBELIA.Devices.Properties.Resource.Open));

            CustomCloseNameProperty = PropertyContainer.RegisterProperty(
              new DeviceSetting<string>(
                  "CustomCloseNameProperty" + PropertyNameSuffix,
                  String.Format(ELBELIA.Devices.Properties.Resource.ActuatorSettings_CloseStateName, defaultActuatorName),
                  ELBELIA.Devices.Properties.Resource.ActuatorSettings_CloseStateNameDescription,
                  PropertyGroup,
                  CreateCompletedDeviceCommandResult,
                  CreateCompletedDeviceCommandResult,
                  false,
                  null,
                  new TextValueFormatter(),
                  null,
                  ELBELIA.Devices.Properties.Resource.Close));
            
            _stateProperty = new DeviceProperty<VCGActuatorState>(
                "State",
                Resources.ActuatorCommands_ActuatorCommands_State,
                null,
                false,
                null,
                null,
                null,
                null,
                VCGActuatorState.Unknown);

            // Keeps the command timeout tied to the state property. The timeout counts as expected
            // while the actuator is in a fail state or is the actuator the gateway has recorded as
            // halted.
            AddTimeoutDependency(_stateProperty, state => State == VCGActuatorState.CloseFail
                                                          || State == VCGActuatorState.OpenFail
                                                          || (Device.VcgCommands.H2StateInfo.HaltedActuator is ActuatorCommands && (VCGCommand)Device.VcgCommands.H2StateInfo.HaltedActuator == this));
        }

        /// <summary>
        /// Used as the read and write command for local-only settings, which always succeed at
        /// once.
        /// </summary>
        private DeviceCommandResult CreateCompletedDeviceCommandResult()
        {
            var result = new DeviceCommandResult();
            result.Complete(true);
            return result;
        }

        /// <summary>
        /// Indicates the event grouping that can be used for whenever property changes occur
        /// </summary>
        public DevicePropertyGrouping PropertyGroup { get; protected set; }

        /// <inheritdoc />
        public override bool IsHandler => true;

        /// <summary>
        /// Indicates the amount of time in milliseconds that the actuator should take to move from the
        ///   <see cref="VCGActuatorState.Close"/> state to the <see cref="VCGActuatorState.Open"/> state
        /// </summary>
        /// <remarks>
        /// The gateway expects the state change to complete in the selected transition time +500ms before failing and emitting RPDO3.
        /// </remarks>
        public DeviceSetting<int> OpenTransitionTimeProperty { get; }

        /// <summary>
        /// Indicates the amount of time in milliseconds that the actuator should take to move from the
        ///   <see cref="VCGActuatorState.Open"/> state to the <see cref="VCGActuatorState.Close"/> state
        /// </summary>
        /// <remarks>
        /// The gateway expects the state change to complete in the selected transition time +500ms before failing and emitting RPDO3.
        /// </remarks>
        public DeviceSetting<int> CloseTransitionTimeProperty { get; }

        /// <summary>
        /// Indicates the amount of time that <see cref="VCGActuatorState"/> will need to remain in the 
        ///   <see cref="VCGActuatorState.Open"/> state before reaching the <see cref="VCGActuatorState.Close"/> state in
        ///   response to a cycle command.
        /// </summary>
        /// <remarks>
        /// It is implicitly zero ms for the close transition and <see cref="CycleTime"/>
        ///   is the sum of <see cref="OpenTransitionTimeProperty"/>, <see cref="OpenStateTimeProperty"/>, and
        ///   <see cref="CloseTransitionTimeProperty"/>
        /// </remarks>
        public DeviceSetting<int> OpenStateTimeProperty { get; private set; }

        /// <summary>
        /// Identifies the type of actuator attached to the module
        /// </summary>
        public DeviceSetting<ActuatorType> ActuatorTypeProperty { get; }

        /// <summary>
        /// Determines whether a limit switch will control the actuator.
        /// </summary>
        public DeviceSetting<bool> LimitSwitchOnCloseProperty { get; }

        /// <summary>
        /// Determines whether a limit switch will control the actuator.
        /// </summary>
        public DeviceSetting<bool> LimitSwitchOnOpenProperty { get; }

        /// <summary>
        /// User defined string used to represent the actuator (default is specified by <see cref="GetAuxDisplayName"/>)
        /// </summary>
        public DeviceSetting<string> CustomNameProperty { get; }

        /// <summary>
        /// User defined string used to represent the open state of the actuator (default is "Open")
        /// </summary>
        public DeviceSetting<string> CustomOpenNameProperty { get; }

        /// <summary>
        /// User defined string used to represent the close state of the actuator (default is "Close")
        /// </summary>
        public DeviceSetting<string> CustomCloseNameProperty { get; }

        /// <inheritdoc />
        public override string Name { get; }

        /// <summary>
        /// Suffix used in naming device properties used to distinguish one actuator from another (ex. "_13" is the
        ///   absolute actuator number in hex representation).
        /// </summary>
        public string PropertyNameSuffix => _suffix ?? (_suffix = "_" + AbsoluteActuatorNumber.ToString("X2"));

        /// <summary>
        /// Indicates whether the last open or close command requested of the actuator is still pending
        /// </summary>
        public bool CyclePending { get; protected set; }

        /// <summary>
        /// Identifies the sort order of the actuator, should it be shown in a list for selection.
        /// </summary>
        protected int? SortOrder { get; set; }

        /// <summary>
        /// Identifies the base sort order of the actuator, should it be shown in a list for selection.
        /// Always the absolute actuator number + 6
        /// </summary>
        protected int DefaultOrder { get; }

        /// <summary>
        /// Indicates whether the actuator has been found to be connected to an external source
        /// </summary>
        /// <remarks>
        /// This is set to false at startup and becomes true once the actuator responds to status commands; it can be
        ///   changed again when the connection status is invalidated.
        /// </remarks>
        public bool IsConnected
        {
            get => _isConnected;
            protected set
            {
                var previous = _isConnected;
                _isConnected = value;
                // Raised on every assignment, even when the value did not change.
                IsConnectedChanged?.Invoke(this, new ValueChangedEventArgs<bool>(value, previous));
                // Re-registering on connect makes a newly found actuator's settings appear. Note
                // that InvalidateConnected also calls InvalidateSettings after this, so settings
                // are rebuilt twice on that path.
                if (value)
                {
                    InvalidateSettings(Device.GrainGageType);
                }
            }
        }

        /// <summary>
        /// Identifies the actuator's current state in the firmware
        /// </summary>
        /// <remarks>
        /// Because this is retrieved through the VCG-GG-ActuatorStates parameter, the local value of the 
        ///   parameter may not be the same as the reading on-location but eventual consistency is assured.
        /// </remarks>
        public VCGActuatorState State
        {
            get => _stateProperty.Value;
            private set => _stateProperty.SetValue(value);
        }

        /// <summary>
        /// Identifies the actuator's user selected name
        /// </summary>
        public string DisplayName
        {
            get => CustomNameProperty.Value;
            set => CustomNameProperty.SetValue(value);
        }

        /// <summary>
        /// Identifies the sort order of the actuator, falling back to <see cref="DefaultOrder"/>
        /// </summary>
        public int Order => SortOrder ?? DefaultOrder;

        public ActuatorRole Role { get; protected set; }

        public ActuatorType ActuatorType
        {
            get => ActuatorTypeProperty.Value;
            protected set => ActuatorTypeProperty.SetValue(value);
        }

        string IActuator.Name => DisplayName;

        public event EventHandler<ActuatorStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Indicates whether the last close command requested of the actuator is still pending
        /// </summary>
        public bool ClosePending
        {
            get => _closePending;
            private set
            {
                _closePending = value;
                InvalidateTimer(value);
            }
        }

        public string CloseVerb
        {
            get => CustomCloseNameProperty.Value;
            set => CustomCloseNameProperty.SetValue(value);
        }

        /// <summary>
        /// Indicates whether the <see cref="State">current state</see> is <see cref="VCGActuatorState.Close"/>
        /// </summary>
        public bool IsClosed => State == VCGActuatorState.Close;

        /// <summary>
        /// Indicates whether the <see cref="State">current state</see> is <see cref="VCGActuatorState.Open"/>
        /// </summary>
        public bool IsOpen => State == VCGActuatorState.Open;

        /// <summary>
        /// Indicates whether the last open command requested of the actuator is still pending
        /// </summary>
        public bool OpenPending
        {
            get => _openPending;
            private set
            {
                _openPending = value;
                InvalidateTimer(value);
            }
        }

        /// <inheritdoc />
        protected override byte SdoReceiverNodeId => _gatewayNodeId;

        public string OpenVerb
        {
            get => CustomOpenNameProperty.Value;
            set => CustomOpenNameProperty.SetValue(value);
        }

        ActuatorState IActuator.State
        {
            get
            {
                // Transitional and fail states have no generic equivalent and report Unknown. A
                // value outside the enum throws.
                switch (State)
                {
                    case VCGActuatorState.Unknown:
                        return ActuatorState.Unknown;
                    case VCGActuatorState.Close:
                        return ActuatorState.Closed;
                    case VCGActuatorState.Open:
                        return ActuatorState.Open;
                    case VCGActuatorState.Closing:
                        return ActuatorState.Unknown;
                    case VCGActuatorState.Opening:
                        return ActuatorState.Unknown;
                    case VCGActuatorState.OpenFail:
                        return ActuatorState.Unknown;
                    case VCGActuatorState.CloseFail:
                        return ActuatorState.Unknown;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public IDeviceCommandResult Close() => Close(null);

        public IDeviceCommandResult Open() => Open(null);

        public IDeviceCommandResult Cycle() => Cycle(null);

        public IDeviceCommandResult Close(DeviceCommandCallback callback)
        {
            PendingCommandName = "CLOSE " + DisplayName;
            ClosePending = true;
            // The gateway allows the transition time plus 500 ms before failing. With the aux
            // default of 400 ms, the timeout is 900 ms.
            Timeout = 500 + CloseTransitionTime;
            // Sub-index 17 requests close. 16 requests open and 18 requests a cycle.
            return Send(callback, 17);
        }

        /// <summary>
        /// Cycles <see cref="OpenPending"/> or <see cref="ClosePending"/> (starting with <b>open</b>) and then sends a
        ///   cycle command.
        /// </summary>
        public IDeviceCommandResult Cycle(DeviceCommandCallback callback)
        {
            // A cycle starts from the current position. When the actuator is not exactly Open,
            // including Unknown or a fail state, the open leg is tried first.
            PendingCommandName = $"Cycle {DisplayName} {CycleTime} ms";
            if (IsOpen)
            {
                ClosePending = true;
            }
            else
            {
                OpenPending = true;
            }

            CyclePending = true;
            // Example with aux defaults: 400 + 0 + 400 + 500 gives a 1300 ms timeout.
            Timeout = CycleTime + 500;
            // OpenStateTime is truncated to a short. The aux validator caps it at 30000 and the
            // fallback validator at 60000, while a short holds at most 32767.
            return Send(callback, 18, (short)OpenStateTime);
        }

        public IDeviceCommandResult Open(DeviceCommandCallback callback)
        {
            PendingCommandName = "OPEN " + DisplayName;
            OpenPending = true;
            Timeout = 500 + OpenTransitionTime;
            return Send(callback, 16);
        }

        /// <summary>
        /// Resets the <see cref="OpenPending"/>, <see cref="ClosePending"/> and <see cref="CyclePending"/> properties to false
        /// </summary>
        public void ResetPending()
        {
            OpenPending = false;
            ClosePending = false;
            CyclePending = false;
        }

        /// <summary>
        /// Indicates the number in range [0, <see cref="IVCGDevice.AnalogModuleCount"/>) that the actuator is connected
        ///   to, -1 if the value couldn't be determined (sdo index was out of range).
        /// </summary>
        public int ModuleNumber { get; }

        /// <summary>
        /// Indicates the actuator number that is queried by the <see cref="GrainGageCommands"/> and responded to by
        ///   <see cref="ActuatorCommands"/> instances
        /// </summary>
        public int AbsoluteActuatorNumber { get; }

        /// <summary>
        /// Indicates whether the return actuator is supported on the actuator
        /// </summary>
        public bool IsUnipolar { get; set; }

        /// <summary>
        /// Indicates whether the close limit switch is active (ActuatorState bit 1)
        /// </summary>
        /// <remarks>
        /// RPD01.VCG-1/4.VCG-GG-ActuatorState-ValidityMap
        /// contains an open & close limit switch valid and active bit
        /// for each of the 36 possible actuators.
        /// When an actuator is cycling, this message may be sent by the firmware
        /// so the application is aware of the limit switch state.
        /// This may not be sent by the firmware at all times.
        ///
        /// This been changed, so this can be expected to be present at all times.
        /// </remarks>
        public bool CloseLimitSwitchActive { get; private set; }

        /// <summary>
        /// Indicates the amount of time in milliseconds that the actuator should take to move from the
        ///   <see cref="VCGActuatorState.Open"/> state to the <see cref="VCGActuatorState.Close"/> state
        /// </summary>
        public int CloseTransitionTime => CloseTransitionTimeProperty.Value;

        /// <summary>
        /// Does the ELWS limit switch control the actuator?
        /// </summary>
        public bool LimitSwitchOnClose => LimitSwitchOnCloseProperty.Value;

        /// <summary>
        /// Does the ELWS limit switch control the actuator?
        /// </summary>
        public bool LimitSwitchOnOpen => LimitSwitchOnOpenProperty.Value;

        /// <summary>
        /// Indicates whether the open limit switch is active.
        /// </summary>
        /// <remarks>
        /// RPD01.VCG-1/4.VCG-GG-ActuatorState-ValidityMap
        /// contains an open & close limit switch valid and active bit
        /// for each of the 36 possible actuators.
        /// When an actuator is cycling, this message may be sent by the firmware
        /// so the application is aware of the limit switch state.
        /// This may not be sent by the firmware at all times.
        ///
        /// This been changed, so this can be expected to be present at all times.
        /// </remarks>
        public bool OpenLimitSwitchActive { get; private set; }

        /// <summary>
        /// Indicates the amount of time in milliseconds that the actuator should take to move from the
        ///   <see cref="VCGActuatorState.Close"/> state to the <see cref="VCGActuatorState.Open"/> state
        /// </summary>
        public int OpenTransitionTime => OpenTransitionTimeProperty.Value;

        /// <summary>
        /// Indicates the actuator number within its module.
        /// </summary>
        public int RelativeModuleActuatorNumber { get; }

        /// <summary>
        /// Indicates the total amount of milliseconds that the actuator should take to cycle from closed to open and
        ///   back to closed.
        /// </summary>
        public int CycleTime => OpenTransitionTime + OpenStateTime + CloseTransitionTime;

        /// <summary>
        /// Indicates the amount of time that <see cref="VCGActuatorState"/> will need to remain in the 
        ///   <see cref="VCGActuatorState.Open"/> state before reaching the <see cref="VCGActuatorState.Close"/> state in
        ///   response to a cycle command.
        /// </summary>
        /// <remarks>
        /// It is implicitly zero ms for the close transition and <see cref="CycleTime"/> is the sum of 
        ///   <see cref="OpenTransitionTime"/>, <see cref="OpenStateTime"/>, and <see cref="CloseTransitionTime"/>
        /// </remarks>
        public int OpenStateTime => OpenStateTimeProperty.Value;

        public event EventHandler CloseLimitSwitchChanged;

        public event EventHandler OpenLimitSwitchChanged;

        /// <exception cref="NotSupportedException">There is no equivalent for this operation in gateway semantics - use <see cref="Cycle()"/> instead.</exception>
        public IDeviceCommandResult Pulse(int drive, int end, int transitionTime, DeviceCommandCallback callback) => throw new NotSupportedException();

        public event EventHandler<LimitSwitchTimedOutEventArgs> LimitSwitchTimedOut;

        /// <summary>
        /// Role overrides run first so aux ranges and defaults are in place before settings are
        /// registered.
        /// </summary>
        protected internal void Initialize(GrainGageType grainGageType)
        {
            OverrideActuatorSettings(grainGageType);
            InvalidateSettings(grainGageType);
        }

        protected virtual void OverrideActuatorSettings(GrainGageType grainGageType)
        {
            SetRole(Role);
        }

        protected virtual bool IsNonEssentialRole() => true;

        /// <summary>
        /// Settings are first removed from the container and then re-added under a new grouping.
        /// This lets a changed DisplayName or Order take effect in the group.
        /// </summary>
        protected void InvalidateSettings(GrainGageType grainGageType)
        {
            if (PropertyGroup != null && PropertyContainer is ComponentContainer container)
            {
                container.UnregisterSetting(OpenStateTimeProperty);
                container.UnregisterSetting(OpenTransitionTimeProperty);
                container.UnregisterSetting(CloseTransitionTimeProperty);
                container.UnregisterSetting(ActuatorTypeProperty);
                container.UnregisterSetting(LimitSwitchOnCloseProperty);
                container.UnregisterSetting(LimitSwitchOnOpenProperty);
                container.UnregisterSetting(CustomNameProperty);
                container.UnregisterSetting(CustomOpenNameProperty);
                container.UnregisterSetting(CustomCloseNameProperty);
            }

            // A disconnected actuator with a non-essential role on an enabled device shows no
            // settings at all. It stays hidden until a gateway report marks it connected.
            if (!IsConnected && Device.IsEnabled && IsNonEssentialRole())
            {
                return;
            }

            PropertyGroup = new DevicePropertyGrouping("Actuator", DisplayName, 0, Order) {CategoryDisplayName = ELBELIA.Devices.Properties.Resource.Actuator};

            // From here PropertyContainer is cast without a check. The early type test above only
            // guards the unregister step.
            var container1 = (ComponentContainer)PropertyContainer;

            if (!container1.HasSetting(OpenStateTimeProperty))
            {
                // Whether a setting is Advanced depends on the current grain gauge type, so it is
                // recomputed on every registration.
                OpenStateTimeProperty.Advanced = OpenStateIsAdvanced();
                container1.RegisterSetting(OpenStateTimeProperty, PropertyGroup);
            }

            if (!container1.HasSetting(OpenTransitionTimeProperty))
            {
                OpenTransitionTimeProperty.Advanced = TransitionSettingsIsAdvanced();
                container1.RegisterSetting(
                        OpenTransitionTimeProperty,
                        PropertyGroup);
            }

            if (!container1.HasSetting(CloseTransitionTimeProperty))
            {
                CloseTransitionTimeProperty.Advanced = TransitionSettingsIsAdvanced();
                container1.RegisterSetting(CloseTransitionTimeProperty, PropertyGroup);
            }

            if (!container1.HasSetting(ActuatorTypeProperty))
            {
                container1.RegisterSetting(ActuatorTypeProperty, PropertyGroup);
            }

            if (!container1.HasSetting(LimitSwitchOnCloseProperty))
            {
                container1.RegisterSetting(LimitSwitchOnCloseProperty, PropertyGroup);
            }

            if (!container1.HasSetting(LimitSwitchOnOpenProperty))
            {
                container1.RegisterSetting(LimitSwitchOnOpenProperty, PropertyGroup);
            }

            // On Classic gauges, ports 1–4 of module 0 get a different set of selectable actuator
            // types.
            if (ActuatorTypeProperty?.Formatter is ActuatorTypePickList pickList
                    && grainGageType == GrainGageType.Classic
                    && RelativeModuleActuatorNumber < 5
                    && ModuleNumber == 0)
            {
                pickList.InvalidateSupportedTypes(true);
            }

            // When no role-specific range has been set, a generic range of 0–60000 ms in 100 ms
            // steps is used. This runs after registration, so a re-registered setting always ends
            // with a validator.
            if (OpenStateTimeProperty != null)
            {
                OpenStateTimeProperty.Validator = _openStateValidator ??
                                                  new NumericPropertyValueValidator(0, 60000)
                                                  {
                                                      IncrementSize = 100
                                                  };
            }

            if (OpenTransitionTimeProperty != null)
            {
                OpenTransitionTimeProperty.Validator = _openTransitionValidator ??
                                                       new NumericPropertyValueValidator(0, 60000)
                                                       {
                                                           IncrementSize = 100
                                                       };
            }

            if (CloseTransitionTimeProperty != null)
            {
                CloseTransitionTimeProperty.Validator = _closeTransitionValidator ??
                                                        new NumericPropertyValueValidator(0, 60000)
                                                        {
                                                            IncrementSize = 100
                                                        };
            }

            // Custom actuator and state names are only exposed for Generic gauges. Other types
            // keep the defaults.
            if (grainGageType == GrainGageType.Generic)
            {
                if (!container1.HasSetting(CustomNameProperty))
                {
                    container1.RegisterSetting(CustomNameProperty, PropertyGroup);
                }

                if (!container1.HasSetting(CustomOpenNameProperty))
                {
                    container1.RegisterSetting(CustomOpenNameProperty, PropertyGroup);
                }

                if (!container1.HasSetting(CustomCloseNameProperty))
                {
                    container1.RegisterSetting(CustomCloseNameProperty, PropertyGroup);
                }
            }
        }

        /// <summary>
        /// The caller name is the pending property, for example "ClosePending". The log therefore
        /// reads "to Close '…'". Setting a flag true restarts the stopwatch. Setting it false only
        /// logs if the stopwatch is running, so the second of two resets logs nothing.
        /// </summary>
        public int? LastActuationTime { get; private set; }

        public bool FailActuatorCommandsOnLimitSwitchTimeout => Device.VcgCommands?.SystemSettings?.HaltOnLimitSwitchTimeout?.Value == true;

        private void InvalidateTimer(bool value, [System.Runtime.CompilerServices.CallerMemberName]string name = null)
        {
            if (value)
            {
                _timer.Restart();
                return;
            }

            if (_timer.IsRunning)
            {
                _timer.Stop();
                LastActuationTime = (int)_timer.ElapsedMilliseconds;
                Logger.Debug($"It took {_timer.ElapsedMilliseconds} ms to {(name?.Replace("Pending", string.Empty) ?? "actuate")} '{DisplayName}' ({Name})");
            }
        }

        private IDeviceCommandResult Send(DeviceCommandCallback callback, byte pdoSubIndex, short? cycleTime = null)
        {
            // Payload is the command sub-index, then the absolute actuator number, then for a
            // cycle the open-state time as a little-endian 16-bit value. For example, 1500 ms
            // becomes 0xDC 0x05.
            var commandData = new List<byte> { pdoSubIndex, (byte)AbsoluteActuatorNumber };
            if (cycleTime.HasValue)
            {
                commandData.AddRange(EndianAwareBitConverter.GetBytes(cycleTime.Value, Endianness.LittleEndian));
            }
            CanData message = CanData.CreateRpdo2Data(commandData.ToArray(), _gatewayNodeId);
            // Callbacks are queued under the same lock CompleteCommand uses to drain them. A
            // callback added during completion therefore waits for the next completion rather than
            // being lost mid-iteration.
            lock (_pendingCallbacks)
            {
                if (callback != null)
                {
                    _pendingCallbacks.Add(callback);
                }
            }
            // The command result is tracked by the base class. The callback is invoked separately
            // from CompleteCommand.
            return Send(false, CanCommandType.Rtr, message);
        }

        /// <inheritdoc />
        protected override async Task CompleteCommand(Exception ex, bool synchronous = false)
        {
            if (ex != null)
            {
                Logger.Warn("Aborting cycle command because of failure: " + ex.Message);
                CyclePending = false;

                // the actuator module already reported the requested final state, so the command actually completed
                if ((ClosePending && _interceptedState == VCGActuatorState.Close) || (OpenPending && _interceptedState == VCGActuatorState.Open))
                {
                    Logger.Warn("Suppressing actuator command timeout because final state was received from actuator module.", ex);
                    ex = null;
                }
            }

            // Both flags are cleared only while the base still regards a command as pending.
            // Clearing them stops the stopwatch and logs the elapsed time.
            if (IsPending)
            {
                ClosePending = false;
                OpenPending = false;
            }

            // The base completes the command before the callbacks run, so GetPendingResult already
            // reflects the final outcome.
            await base.CompleteCommand(ex, synchronous);

            // A snapshot is iterated so callbacks can be removed while looping. Each callback
            // fires once with the current pending result and is then dropped.
            lock (_pendingCallbacks)
            {
                foreach (DeviceCommandCallback callback in _pendingCallbacks.ToArray())
                {
                    callback(GetPendingResult());
                    _pendingCallbacks.Remove(callback);
                }
            }
        }

        /// <remarks>
        /// Provided for <see cref="VCGActuatorFunctions"/> to query the port with the specified role, should not
        ///   be called otherwise.
        /// </remarks>
        /// <param name="role">The new or re-validated role.</param>
        public virtual void SetRole(ActuatorRole role)
        {
            // A firmware assignment always takes precedence over the requested role and skips the
            // uniqueness check below.
            var fwRole = this.Device.VcgCommands.ActuatorMapping.GetFirmwareRoleAssignment(AbsoluteActuatorNumber);
            if (fwRole != null && fwRole.Value != role)
            {
                Logger.Info($"The firmware actuator mapping ({fwRole}) does not match the requested role {role} on {AbsoluteActuatorNumber:X2}.  The firmware assignment will be honored");
                role = fwRole.Value;
            }
            else
            {
                var actuatorNumberForRole = this.Device.VcgCommands.ActuatorMapping.GetAssignedActuator(role);
                // A role already held by another actuator is refused and the current role is kept.
                // An assignment reported as actuator 0 does not block the change.
                if (actuatorNumberForRole != null && actuatorNumberForRole != AbsoluteActuatorNumber)
                {
                    if (actuatorNumberForRole != 0)
                    {
                        Logger.Warn($"Actuator {actuatorNumberForRole:X2} is currently assigned the {role} role. {AbsoluteActuatorNumber:X2} cannot receive this assignment, keeping role: {Role}");
                        return;
                    }
                }
            }

            var oldName = DisplayName;

            // Aux ranges must be set before InvalidateSettings runs. Otherwise the fallback
            // 0–60000 validators are installed instead.
            if (role == ActuatorRole.Aux)
            {
                OverrideAuxRangeChecks();
            }

            // A role value of 0 counts as "no role yet", so the first assignment is not logged as
            // a change.
            if (Role != role && (int)Role != 0)
            {
                Logger.Info($"Changed {Name} role from {Role} ({oldName}) to {role} ({DisplayName})");
            }

            Role = role;
        }

        protected virtual string GetDefaultDisplayName() => GetAuxDisplayName();

        protected virtual string GetAuxDisplayName()
        {
            // Only module 0 ports 1–6 have fixed names. All other ports are formatted from the
            // module and port numbers.
            if (ModuleNumber == 0)
            {
                switch (RelativeModuleActuatorNumber)
                {
                    case 1:
                        return ELBELIA.Devices.Properties.Resource.DSP_Actuator_1;
                    case 2:
                        return ELBELIA.Devices.Properties.Resource.DSP_Actuator_2;
                    case 3:
                        return ELBELIA.Devices.Properties.Resource.DSP_Actuator_3;
                    case 4:
                        return ELBELIA.Devices.Properties.Resource.DSP_Actuator_4;
                    case 5:
                        return ELBELIA.Devices.Properties.Resource.DSP_Actuator_5;
                    case 6:
                        return ELBELIA.Devices.Properties.Resource.DSP_Actuator_6;
                }
            }

            return string.Format(ELBELIA.Devices.Properties.Resource.AuxGateStringFormat0_1_2, ELBELIA.Devices.Properties.Resource.Auxilliary, ModuleNumber, RelativeModuleActuatorNumber);
        }

        /// <summary>
        /// Aux ports use transitions of 200–20000 ms and an open state of 0–30000 ms, both in 100
        /// ms steps. Defaults are 400 ms for each transition and no open dwell.
        /// </summary>
        protected virtual void OverrideAuxRangeChecks()
        {
            _openTransitionValidator = new NumericPropertyValueValidator(200, 20000)
            {
                IncrementSize = 100
            };
            _openStateValidator = new NumericPropertyValueValidator(0, 30000)
            {
                IncrementSize = 100
            };
            _closeTransitionValidator = new NumericPropertyValueValidator(200, 20000)
            {
                IncrementSize = 100
            };

            _openStateTimeDefault = 0;
            _openTransitionTimeDefault = 400;
            _closeTransitionTimeDefault = 400;
        }

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            base.ProcessReply(args);

            if (args.Handled)
            {
                //// the command is already handled by the command base meaning that in general we already know what to do.
                return;
            }

            if (args.Data.PacketType != PacketType.RPDO2PointValue)
            {
                return;
            }

            // Index 0x01 reports from analog modules carry the module's own view of the actuator
            // state. They are only kept as an intercepted state for timeout handling and never
            // change State.
            if ((args.Data.Sender & 0xF0) == (int)CopleyModuleType.Analog && args.Data.Index == 0x01)
            {
                ProcessActuatorModuleData(args);
                return;
            }

            // From the gateway, only index 0x0A is treated as an actuator state report.
            if (args.Data.Sender == _gatewayNodeId && args.Data.Index != 0x0A)
            {
                return;
            }

            // Other hydraulic-command nodes may share this packet type, so only the configured
            // gateway is listened to.
            if ((args.Data.Sender & 0xF0) == (int)CopleyModuleType.HydraulicCommand && args.Data.Sender != _gatewayNodeId)
            {
                return;
            }

            CanData message = args.Data;
            // Payload layout is: byte 1 module number, byte 2 relative actuator number, byte 3
            // state, byte 4 limit-switch bits. Bit 0 is the open switch and bit 1 is the close
            // switch.
            byte moduleNumber = message.Data[1];
            byte relativeActuatorNumber = message.Data[2];

            if (moduleNumber != ModuleNumber)
            {
                // wrong module number
                return;
            }

            if (relativeActuatorNumber != RelativeModuleActuatorNumber)
            {
                return;
            }

            var state = (VCGActuatorState)message.Data[3];
            var openLimitSwitchActive = Convert.ToBoolean(message.Data[4].IsBitSet(0));
            var closeLimitSwitchActive = Convert.ToBoolean(message.Data[4].IsBitSet(1));

            // The reply is claimed for this actuator even when nothing has changed. That keeps
            // other handlers from treating it as theirs.
            args.Handled = true;

            ActuationType eventArgsStateActuationType = ActuationType.Unknown;
            if (state == VCGActuatorState.Open || state == VCGActuatorState.Opening)
            {
                eventArgsStateActuationType = ActuationType.Open;
            }
            else if (state == VCGActuatorState.Close || state == VCGActuatorState.Closing)
            {
                eventArgsStateActuationType = ActuationType.Close;
            }

            // This runs before the duplicate-report check below. A repeated report of the same
            // state can therefore still advance or complete a pending command.
            InvalidatePendingCommands(state);

            if (state == State && openLimitSwitchActive == OpenLimitSwitchActive && closeLimitSwitchActive == CloseLimitSwitchActive)
            {
                return;
            }

            ValidateStateChange(openLimitSwitchActive, state, closeLimitSwitchActive);

            // Any known state reported by the gateway proves the actuator is present. Setting
            // IsConnected also re-registers its settings.
            if (state != VCGActuatorState.Unknown && !IsConnected)
            {
                Logger.Debug(Name + "(" + DisplayName + ") is connected");
                IsConnected = true;
            }

            if (state != State)
            {
                if (state == VCGActuatorState.OpenFail)
                {
                    Device.NotifyWarningOccurred(new WarningEventArgs(string.Format(ELBELIA.Devices.Properties.Resource.OpenLimitSwitchTimeoutFormat, DisplayName), ELBELIA.Devices.Properties.Resource.LimitSwitchTimeout, WarningCodes.FirmwareTimeout));
                }
                else if (state == VCGActuatorState.CloseFail)
                {
                    Device.NotifyWarningOccurred(new WarningEventArgs(string.Format(ELBELIA.Devices.Properties.Resource.CloseLimitSwitchTimeoutFormat, DisplayName), ELBELIA.Devices.Properties.Resource.LimitSwitchTimeout, WarningCodes.FirmwareTimeout));
                }

                VCGActuatorState previousValue = State;

                // State is assigned before either change event is raised, so handlers reading
                // State see the new value.
                State = state;
                Logger.Info($"{Name}({DisplayName}) changed from {previousValue} to {state}");
                RaiseVcgActuatorStateChange(State, previousValue);

                // The generic state collapses every transitional and fail state to Unknown. The
                // actuation type keeps the direction: Opening maps to Open and Closing maps to
                // Close.
                RaiseStateChanged(new ActuatorStateChangedEventArgs(((IActuator)this).State, eventArgsStateActuationType));
            }

            if (openLimitSwitchActive != OpenLimitSwitchActive)
            {
                Logger.Info((openLimitSwitchActive ? Name + " open limit switch activated" : Name + " open limit switch deactivated"));
                OpenLimitSwitchActive = openLimitSwitchActive;
                RaiseOpenLimitSwitchChanged();
            }

            if (closeLimitSwitchActive != CloseLimitSwitchActive)
            {
                Logger.Info((closeLimitSwitchActive ? Name + " close limit switch activated" : Name + " close limit switch deactivated"));
                CloseLimitSwitchActive = closeLimitSwitchActive;
                RaiseCloseLimitSwitchChanged();
            }
        }

        private void ProcessActuatorModuleData(CanDataReceivedEventArgs args)
        {
            // The low nibble of the sender is zero-based, while ModuleNumber is one-based here.
            // For example, a sender with low nibble 3 maps to module 4.
            int analogModuleNumber = (args.Data.Sender & 0x0f) + 1;
            byte analogModuleRelativeActuatorNumber = args.Data.Data[1];

            if (analogModuleNumber != ModuleNumber || analogModuleRelativeActuatorNumber != RelativeModuleActuatorNumber)
            {
                return;
            }

            // Kept only for CompleteCommand. It records the last end state the analog module
            // reported for this actuator.
            _interceptedState = (VCGActuatorState)args.Data.Data[2];
        }

        /// <summary>
        /// Advances the open/close/cycle bookkeeping from a reported gateway state. A cycle starts
        /// with either OpenPending or ClosePending set, plus CyclePending. While that first leg
        /// waits for its target state, the opposite leg is armed and CyclePending is cleared. The
        /// command completes only after the leg pending with no cycle behind it reaches its target
        /// state.
        /// </summary>
        private void InvalidatePendingCommands(VCGActuatorState state)
        {
            if (!OpenPending && !ClosePending && !CyclePending)
            {
                return;
            }

            if (OpenPending)
            {
                if (state == VCGActuatorState.Open)
                {
                    //// this controls the closing or opening verb that is displayed when animating in the GUI
                    OpenPending = false;
                }

                // Reached when this was a plain open, or the second leg of a cycle, and the Open
                // state has now arrived. Only then does the whole command complete.
                if (!CyclePending && !OpenPending)
                {
                    CompleteCommand(false);
                    return;
                }

                // The first leg of a cycle is still pending. Arming the close leg here is what
                // lets the next reported Close finish the cycle.
                if (CyclePending)
                {
                    ClosePending = true;
                    CyclePending = false;
                }

                return;
            }

            if (ClosePending)
            {
                if (state == VCGActuatorState.Close)
                {
                    ClosePending = false;
                }

                if (!CyclePending && !ClosePending)
                {
                    CompleteCommand(false);
                    return;
                }

                // Same handoff for a cycle that began from the open position. The open leg becomes
                // the one whose arrival completes the command.
                if (CyclePending)
                {
                    OpenPending = true;
                    CyclePending = false;
                }
                
                return;
            }

            // CyclePending is only ever set together with OpenPending or ClosePending, so reaching
            // this line means that pairing was broken.
            throw new InvalidOperationException("Cycle pending should not be set without the corresponding open or close pending");
        }

        /// <summary>
        /// These checks only log mismatches between the reported state and the limit switches. They
        /// never alter state.
        /// </summary>
        private void ValidateStateChange(bool openLimitSwitchActive, VCGActuatorState state, bool closeLimitSwitchActive)
        {
            if (openLimitSwitchActive && state == VCGActuatorState.Close)
            {
                Logger.WarnFormatted("Actuator '{0}' limit switch was open but current state was {1}", Name, state);
            }

            if (closeLimitSwitchActive && state == VCGActuatorState.Open)
            {
                Logger.WarnFormatted("Actuator '{0}' limit switch was closed but current state was {1}", Name, state);
            }

            if (openLimitSwitchActive && !LimitSwitchOnOpen)
            {
                Logger.DebugFormatted("WARN Actuator '{0}' signaled limit switch open, but open limit switch was disabled", Name);
            }

            if (closeLimitSwitchActive && !LimitSwitchOnClose)
            {
                Logger.DebugFormatted("WARN Actuator '{0}' signaled limit switch close, but open limit switch was disabled", Name);
            }

            if (LimitSwitchOnClose && state == VCGActuatorState.Close && !closeLimitSwitchActive)
            {
                Logger.Debug("WARN Actuator " + DisplayName + "(" + Name + ") close limit switch is not active but the actuator state is closed");
            }
            
            if (LimitSwitchOnOpen && state == VCGActuatorState.Open && !openLimitSwitchActive)
            {
                Logger.Debug("WARN Actuator " + DisplayName + "(" + Name + ") open limit switch is not active but the actuator state is open");
            }

            if (state == VCGActuatorState.Opening && OpenPending)
            {
                Logger.Info("'" + DisplayName + "'(" + Name + ") is opening");
            }
            
            if (state == VCGActuatorState.Closing && ClosePending)
            {
                Logger.Info("'" + DisplayName + "'(" + Name + ") is closing");
            }
        }

        /// <inheritdoc />
        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            CanData desiredReply = args.Data;

            int actuatorNumber = GetActuatorNumberFromSdoIndex(desiredReply.Index);

            if (actuatorNumber != AbsoluteActuatorNumber)
            {
                // the reply belongs to another actuator
                return;
            }

            args.Handled = true;

            // Every setting value arrives as a little-endian 32-bit integer at offset 0. Boolean
            // settings treat any value of 1 or more as true.
            switch ((ActuatorSettings)desiredReply.SubIndex)
            {
                case ActuatorSettings.ActuatorType:
                    // Codes outside 0–4 leave the current actuator type unchanged.
                    switch (EndianAwareBitConverter.ToInt32(desiredReply.Data, 0, Endianness.LittleEndian))
                    {
                        case 0:
                            ActuatorType = ActuatorType.None;
                            break;
                        case 1:
                            ActuatorType = ActuatorType.Pneumatic;
                            break;
                        case 2:
                            ActuatorType = ActuatorType.ReversePnuematic;
                            break;
                        case 3:
                            ActuatorType = ActuatorType.Dual;
                            break;
                        case 4:
                            ActuatorType = ActuatorType.Electromechanical;
                            break;
                    }

                    break;
                case ActuatorSettings.OpenStateTime:
                    // Values written from replies go through TrySetValue, so a value rejected by
                    // the current validator is not applied.
                    OpenStateTimeProperty.TrySetValue(EndianAwareBitConverter.ToInt32(desiredReply.Data, 0, Endianness.LittleEndian), true, false);
                    break;
                case ActuatorSettings.OpenTransitionTime:
                    OpenTransitionTimeProperty.TrySetValue(EndianAwareBitConverter.ToInt32(desiredReply.Data, 0, Endianness.LittleEndian), true, false);
                    break;
                case ActuatorSettings.CloseTransitionTime:
                    CloseTransitionTimeProperty.TrySetValue(EndianAwareBitConverter.ToInt32(desiredReply.Data, 0, Endianness.LittleEndian), true, false);
                    break;
                case ActuatorSettings.LimitSwitchOnClose:
                    LimitSwitchOnCloseProperty.TrySetValue(EndianAwareBitConverter.ToInt32(desiredReply.Data, 0, Endianness.LittleEndian) >= 1, true, false);
                    break;
                case ActuatorSettings.LimitSwitchOnOpen:
                    LimitSwitchOnOpenProperty.TrySetValue(EndianAwareBitConverter.ToInt32(desiredReply.Data, 0, Endianness.LittleEndian) >= 1, true, false);
                    break;
                // An unknown sub-index fails the pending command. Without one pending, the reply
                // is only logged and completed.
                default:
                    if (IsPending)
                    {
                        FailCommand(new DeviceCommandException("Invalid Actuator SDO sub-index"), false);
                    }

                    break;
            }

            if (!IsPending)
            {
                Logger.WarnFormatted("Incoming actuator reply had no pending command");
            }

            // Called on every reply addressed to this actuator, whether or not a command is
            // waiting for it.
            CompleteCommand(false);
        }

        /// <summary>
        /// Raises the <see cref="StateChanged"/> event
        /// </summary>
        protected virtual void RaiseStateChanged(ActuatorStateChangedEventArgs e) => StateChanged?.Invoke(this, e);

        protected virtual void RaiseVcgActuatorStateChange(VCGActuatorState currentState, VCGActuatorState previousState) => VcgActuatorStateChanged?.Invoke(this, new ValueChangedEventArgs<VCGActuatorState>(currentState, previousState));

        protected virtual void RaiseCloseLimitSwitchChanged() => CloseLimitSwitchChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void RaiseOpenLimitSwitchChanged() => OpenLimitSwitchChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void RaiseLimitSwitchTimedOut(LimitSwitchTimedOutEventArgs e) => LimitSwitchTimedOut?.Invoke(this, e);

        protected internal void InvalidateConnected(bool isConnected)
        {
            // Rebuilding settings is skipped when the status is unchanged.
            if (IsConnected == isConnected)
            {
                return;
            }

            IsConnected = isConnected;
            InvalidateSettings(Device.GrainGageType);
            Logger.Debug($"Updated {DisplayName}({Name}) connection status to: {IsConnected}");
        }

        /// <summary>
        /// Ports listed here carry gauge-specific roles, so their open-state time is hidden as an
        /// advanced setting.
        /// </summary>
        private bool OpenStateIsAdvanced()
        {
            switch (Device.GrainGageType)
            {
                case GrainGageType.Classic:
                    return AbsoluteActuatorNumber >= 1 && AbsoluteActuatorNumber <= 3;
                case GrainGageType.ELWS:
                    return AbsoluteActuatorNumber == 1;
                case GrainGageType.Stationary:
                    return AbsoluteActuatorNumber == 2;
                case GrainGageType.Single:
                case GrainGageType.Twin:
                    return AbsoluteActuatorNumber >= 17 && AbsoluteActuatorNumber <= 20;
                case GrainGageType.Triple:
                    return (AbsoluteActuatorNumber >= 17 && AbsoluteActuatorNumber <= 20)
                                    || AbsoluteActuatorNumber == 36;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same idea for transition times. Twin and Triple gauges mark more ports as advanced here
        /// than in OpenStateIsAdvanced.
        /// </summary>
        private bool TransitionSettingsIsAdvanced()
        {
            switch (Device.GrainGageType)
            {
                case GrainGageType.Classic:
                    return AbsoluteActuatorNumber >= 1 && AbsoluteActuatorNumber <= 3;
                case GrainGageType.ELWS:
                    return AbsoluteActuatorNumber == 1;
                case GrainGageType.Stationary:
                    return AbsoluteActuatorNumber == 2;
                case GrainGageType.Single:
                    return AbsoluteActuatorNumber >= 17 && AbsoluteActuatorNumber <= 20;
                case GrainGageType.Twin:
                    return (AbsoluteActuatorNumber >= 17 && AbsoluteActuatorNumber <= 20)
                                    || (AbsoluteActuatorNumber >= 33 && AbsoluteActuatorNumber <= 34);
                case GrainGageType.Triple:
                    return (AbsoluteActuatorNumber >= 17 && AbsoluteActuatorNumber <= 20)
                                    || (AbsoluteActuatorNumber >= 33 && AbsoluteActuatorNumber <= 36);
                default:
                    return false;
            }
        }

        /// <summary>
        /// A gauge type change is handled as a connection refresh. Settings are rebuilt only if
        /// IsConnected actually changes to Device.IsEnabled.
        /// </summary>
        public void OnGrainGageTypeChanged(IVCGDevice gg, DevicePropertyChangedEventArgs<GrainGageType> e)
        {
            InvalidateConnected(Device.IsEnabled);
        }

        /// <summary>
        /// The actuator name is reset to the role-specific default. The state names are reset to
        /// their registered defaults.
        /// </summary>
        public void RestoreDefaultActuatorName()
        {
            CustomNameProperty.SetValue(GetDefaultDisplayName());
            CustomOpenNameProperty.SetValue(CustomOpenNameProperty.DefaultValue);
            CustomCloseNameProperty.SetValue(CustomCloseNameProperty.DefaultValue);
        }
    }
}
