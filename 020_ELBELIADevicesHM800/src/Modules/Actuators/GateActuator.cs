/*
 * Models one gate actuator on an HM800 module: its settings (type, open-state and transition
 * times, limit switch use) are registered as device properties in a per-actuator group, and its
 * open and close steps go through a BucketActuatorCommandExecutor with a number that may carry a
 * unipolar flag. Limit switch readings and actuation results arrive through SetLimitSwitchStates,
 * SetActuatorState and SetLastActuationResult, which share ActuationLock with the pulse lock. A
 * pulse is reserved by LockPulse, sent by Pulse and released by UnlockPulse or by the next result
 * or error, which then reports command 44. Events are raised on thread-pool tasks.
 */
namespace ELBELIA.Devices.HM800.Modules.Actuators
{
    using System;
    using System.Globalization;
    using System.Threading;
    using System.Threading.Tasks;

    using ELBELIA.Devices.Actuators;
    using ELBELIA.Devices.Commands;
    using ELBELIA.Devices.DeviceProperties;
    using ELBELIA.Devices.HM800.Commands;
    using ELBELIA.Devices.HM800.Commands.Executors;
    using ELBELIA.Devices.Properties;

    using JS.Common.Units;

    public class GateActuator : Actuator, IGateActuator
    {
        #region Constants

        /// <summary>
        /// These keys are used to register the settings in the constructor, by the typed properties
        /// below, and by the retrieve-settings handler as targets for parsed values.
        /// </summary>
        public static readonly string ActuatorTypePropertyName = "ActuatorType";
        public static readonly string CloseTransitionTimePropertyName = "CloseTransitionTime";
        public static readonly string LimitSwitchOnClosePropertyName = "LimitSwitchOnClose";
        public static readonly string LimitSwitchOnOpenPropertyName = "LimitSwitchOnOpen";
        public static readonly string OpenTransitionTimePropertyName = "OpenTransitionTime";

        #endregion

        #region Fields

        /// <summary>
        /// Together with _actuatorNumber it gives the absolute number, the default name and the
        /// group order.
        /// </summary>
        private readonly int _moduleNumber;

        /// <summary>
        /// The actuator's number within its module, sent to the executor directly for pulses and
        /// through PolarizedActuatorNumber for open and close.
        /// </summary>
        private readonly int _actuatorNumber;

        /// <summary>
        /// The same executor is handed to the base class and bound to this actuator in the
        /// constructor.
        /// </summary>
        private readonly BucketActuatorCommandExecutor _bucketActuatorCommandExecutor;

        /// <summary>
        /// The last reading passed to SetLimitSwitchStates; a change raises
        /// CloseLimitSwitchChanged.
        /// </summary>
        private bool _closeLimitSwitchActive;

        private bool _openLimitSwitchActive;

        /// <summary>
        /// Set by LockPulse and cleared by UnlockPulse, HandleCommandError or
        /// SetLastActuationResult, always under ActuationLock; while it is set, the next actuation
        /// result or command error is reported as command 44.
        /// </summary>
        private bool _pulsing;

        /// <summary>
        /// Replaced by SetActuatorName, so the settings are listed under the actuator's current
        /// Name.
        /// </summary>
        private DevicePropertyGrouping _devicePropertyGrouping;

        /// <summary>
        /// Decides the type pick list at construction and whether PolarizedActuatorNumber may add
        /// bit 0x80.
        /// </summary>
        private bool _isUniPolar;

        #endregion

        #region Constructor

        /// <summary>
        /// Actuators numbered above 4 on a module default to unipolar, so actuator 5 is unipolar
        /// and actuator 4 is not.
        /// </summary>
        public GateActuator(
            int moduleNumber,
            int actuatorNumber,
            BucketActuatorCommandExecutor bucketActuatorCommandExecutor,
            IDeviceLogger deviceLogger)
            : this(
                moduleNumber,
                actuatorNumber,
                bucketActuatorCommandExecutor,
                deviceLogger,
                (actuatorNumber > 4))
        {
        }

        public GateActuator(
            int moduleNumber,
            int actuatorNumber,
            BucketActuatorCommandExecutor bucketActuatorCommandExecutor,
            IDeviceLogger deviceLogger,
            bool isUniPolar)
            : base(bucketActuatorCommandExecutor, deviceLogger)
        {
            _isUniPolar = isUniPolar;
            _moduleNumber = moduleNumber;
            _actuatorNumber = actuatorNumber;
            _bucketActuatorCommandExecutor = bucketActuatorCommandExecutor;

            bucketActuatorCommandExecutor.SetActuator(this);

            // The group takes the default Name and AbsoluteActuatorNumber as its fourth argument;
            // module 2, actuator 3 passes 0x23 = 35.
            _devicePropertyGrouping = new DevicePropertyGrouping(
                "Actuator",
                Name,
                0,
                AbsoluteActuatorNumber) {CategoryDisplayName = Resource.Actuator};

            // The pick list receives the polarity value held at this moment; later changes through
            // IsUnipolar do not rebuild it.
            this.RegisterProperty<ActuatorType>(
                ActuatorTypePropertyName,
                new DevicePropertyMetadata(
                    Resource.ActuatorTypePropertyDescription,
                    Resource.ActuatorType_Description),
                new DevicePropertyValueMetadata(new ActuatorTypePickList(_isUniPolar)))
                .AsSetting(_devicePropertyGrouping);

            // OpenStateTime comes from the base Actuator, so here it is only added to this
            // actuator's settings group.
            var openStatePropertyDef = this.GetProperty(OpenStateTimePropertyName);
            RegisterSetting(openStatePropertyDef, _devicePropertyGrouping);

            // The validator limits transition times to 0 to 10000 ms in steps of 100.
            this.RegisterProperty<int>(
                OpenTransitionTimePropertyName,
                new DevicePropertyMetadata(
                    Resource.OpenTransitionTimePropertyDescription,
                    Resource.OpenTransitionTime_Description),
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(0, 10000) {IncrementSize = 100},
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)))
                .AsSetting(_devicePropertyGrouping);

            this.RegisterProperty<int>(
                CloseTransitionTimePropertyName,
                new DevicePropertyMetadata(
                    Resource.CloseTransitionTimePropertyDescription,
                    Resource.CloseTransitionTime_Description),
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(0, 10000) {IncrementSize = 100},
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)))
                .AsSetting(_devicePropertyGrouping);

            // Both limit switch settings are plain booleans; CloseActuator and OpenActuator pass
            // them to the executor, and SetLimitSwitchStates uses them to move State.
            this.RegisterProperty<bool>(
                LimitSwitchOnOpenPropertyName,
                new DevicePropertyMetadata(
                    Resource.LimitSwitchOnOpenPropertyDescription,
                    Resource.LimitSwitchOnOpen_Description),
                new DevicePropertyValueMetadata(new BooleanValueFormatter())).AsSetting(_devicePropertyGrouping);

            this.RegisterProperty<bool>(
                LimitSwitchOnClosePropertyName,
                new DevicePropertyMetadata(
                    Resource.LimitSwitchOnClosePropertyDescription,
                    Resource.LimitSwitchOnClose_Description),
                new DevicePropertyValueMetadata(new BooleanValueFormatter()))
                .AsSetting(_devicePropertyGrouping);
        }

        public int ModuleNumber
        {
            get { return _moduleNumber; }
        }

        /// <summary>
        /// Used as the default order of the settings group when no explicit order is given.
        /// </summary>
        public int AbsoluteActuatorNumber
        {
            get { return GetAbsoluteActuatorNumber(_moduleNumber, RelativeModuleActuatorNumber);}
        }

        /// <summary>
        /// Puts the low 4 bits of the module number in the high nibble and the low 4 bits of the
        /// relative number in the low nibble: module 2, actuator 3 gives 0x23 = 35, and module 17
        /// wraps to the same value as module 1.
        /// </summary>
        public static int GetAbsoluteActuatorNumber(int moduleNumber, int relativeActuatorNumber)
        {
            return ((moduleNumber & 0xF) << 4) | (relativeActuatorNumber & 0xF);
        }

        /// <summary>
        /// A change here alters PolarizedActuatorNumber from the next command on, but not the type
        /// pick list registered in the constructor.
        /// </summary>
        public bool IsUnipolar
        {
            get { return _isUniPolar; }
            set
            {
                _isUniPolar = value;
            }
        }

        #endregion

        #region Overrides of Actuator

        /// <summary>
        /// Module 2, actuator 3 gives the resource text followed by "2.3".
        /// </summary>
        protected override string GetDefaultName()
        {
            return string.Format(
                "{0} {1}.{2}",
                Resource.Actuator,
                ModuleNumber,
                RelativeModuleActuatorNumber);
        }

        public override void SetActuatorName(string name)
        {
            SetActuatorName(name, null); 
        }

        /// <summary>
        /// The six settings are unregistered from the old group, a group is built from the new
        /// Name, and the six are registered again under it. A null order falls back to
        /// AbsoluteActuatorNumber.
        /// </summary>
        public void SetActuatorName(string name, int? order)
        {
            base.SetActuatorName(name);

            UnregisterSetting(GetProperty(ActuatorTypePropertyName), _devicePropertyGrouping);

            UnregisterSetting(GetProperty(OpenStateTimePropertyName), _devicePropertyGrouping);

            UnregisterSetting(GetProperty(OpenTransitionTimePropertyName), _devicePropertyGrouping);

            UnregisterSetting(GetProperty(CloseTransitionTimePropertyName), _devicePropertyGrouping);

            UnregisterSetting(GetProperty(LimitSwitchOnOpenPropertyName), _devicePropertyGrouping);

            UnregisterSetting(GetProperty(LimitSwitchOnClosePropertyName), _devicePropertyGrouping);

            _devicePropertyGrouping = new DevicePropertyGrouping(
                "Actuator",
                Name,
                0,
                order ?? AbsoluteActuatorNumber) {CategoryDisplayName = Resource.Actuator};

            RegisterSetting(GetProperty(ActuatorTypePropertyName), _devicePropertyGrouping);

            RegisterSetting(GetProperty(OpenStateTimePropertyName), _devicePropertyGrouping);

            RegisterSetting(GetProperty(OpenTransitionTimePropertyName), _devicePropertyGrouping);

            RegisterSetting(GetProperty(CloseTransitionTimePropertyName), _devicePropertyGrouping);

            RegisterSetting(GetProperty(LimitSwitchOnOpenPropertyName), _devicePropertyGrouping);

            RegisterSetting(GetProperty(LimitSwitchOnClosePropertyName), _devicePropertyGrouping);
        }

        public DevicePropertyGrouping PropertyGrouping
        {
            get { return _devicePropertyGrouping; }
            // The setter only replaces the field; settings already registered stay in the group
            // they were registered with.
            set { _devicePropertyGrouping = value; }
        }

        #endregion

        #region Events and Event Firing

        public event EventHandler CloseLimitSwitchChanged;

        public event EventHandler OpenLimitSwitchChanged;

        #endregion

        #region Properties

        public ActuatorType ActuatorType
        {
            get { return GetPropertyValue<ActuatorType>(ActuatorTypePropertyName); }
            set { SetPropertyValue(ActuatorTypePropertyName, value); }
        }

        /// <summary>
        /// The setter raises CloseLimitSwitchChanged only when the value changes, so repeated
        /// identical readings raise nothing.
        /// </summary>
        public bool CloseLimitSwitchActive
        {
            get { return _closeLimitSwitchActive; }
            private set
            {
                if (_closeLimitSwitchActive != value)
                {
                    _closeLimitSwitchActive = value;
                    RaiseCloseLimitSwitchChanged();
                }
            }
        }

        public int CloseTransitionTime
        {
            get { return GetPropertyValue<int>(CloseTransitionTimePropertyName); }
            set { SetPropertyValue(CloseTransitionTimePropertyName, value); }
        }

        public bool LimitSwitchOnClose
        {
            get { return GetPropertyValue<bool>(LimitSwitchOnClosePropertyName); }
            set { SetPropertyValue(LimitSwitchOnClosePropertyName, value); }
        }

        public bool LimitSwitchOnOpen
        {
            get { return GetPropertyValue<bool>(LimitSwitchOnOpenPropertyName); }
            set { SetPropertyValue(LimitSwitchOnOpenPropertyName, value); }
        }

        public bool OpenLimitSwitchActive
        {
            get { return _openLimitSwitchActive; }
            private set
            {
                if (value != _openLimitSwitchActive)
                {
                    _openLimitSwitchActive = value;
                    RaiseOpenLimitSwitchChanged();
                }
            }
        }

        public int OpenTransitionTime
        {
            get { return GetPropertyValue<int>(OpenTransitionTimePropertyName); }
            set { SetPropertyValue(OpenTransitionTimePropertyName, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// With type None nothing is sent: a result with code 0x0A is returned already completed
        /// with true, and the callback is not used.
        /// </summary>
        public override IDeviceCommandResult Close(DeviceCommandCallback callback = null)
        {
            if (ActuatorType == ActuatorType.None)
            {
                DeviceLogger.Warn(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "A close command was issued for actuator {0} ({1}). Its type is currently set to None.",
                        _actuatorNumber,
                        Name));
                var result = new DeviceCommandResult( 0x0A );
                result.Complete(true);
                return result;
            }

            return base.Close(callback);
        }

        /// <summary>
        /// Same as Close for type None, with code 0x08 and the cycle message.
        /// </summary>
        public override IDeviceCommandResult Cycle(DeviceCommandCallback callback = null)
        {
            if (ActuatorType == ActuatorType.None)
            {
                DeviceLogger.Warn(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "A cycle command was issued for actuator {0} ({1}). Its type is currently set to None.",
                        _actuatorNumber,
                        Name));
                var result = new DeviceCommandResult( 0x08 );
                result.Complete(true);
                return result;
            }

            return base.Cycle(callback);
        }

        /// <summary>
        /// Same as Close for type None, with code 0x09 and the open message.
        /// </summary>
        public override IDeviceCommandResult Open(DeviceCommandCallback callback = null)
        {
            if (ActuatorType == ActuatorType.None)
            {
                DeviceLogger.Warn(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "An open command was issued for actuator {0} ({1}). Its type is currently set to None.",
                        _actuatorNumber,
                        Name));
                var result = new DeviceCommandResult( 0x09 );
                result.Complete(true);
                return result;
            }

            return base.Open(callback);
        }

        /// <summary>
        /// Sends the plain relative number, not PolarizedActuatorNumber, and neither checks nor
        /// takes the pulse lock.
        /// </summary>
        public IDeviceCommandResult Pulse(
            int drive,
            int end,
            int transitionTime,
            DeviceCommandCallback callback)
        {
            return _bucketActuatorCommandExecutor.Pulse(
                _actuatorNumber,
                drive,
                end,
                transitionTime,
                callback);
        }

        #endregion

        #region Implementation of IGateActuator

        public event EventHandler<LimitSwitchTimedOutEventArgs> LimitSwitchTimedOut;

        /// <summary>
        /// Both readings are stored first, so change events fire even while an actuation is
        /// pending; only when none is pending does an enabled, active switch move State. With both
        /// switches enabled and active, the close check runs last and State ends as Closed.
        /// </summary>
        protected internal virtual void SetLimitSwitchStates(
            bool openLimitSwitchActive,
            bool closeLimitSwitchActive)
        {
            lock (ActuationLock)
            {
                OpenLimitSwitchActive = openLimitSwitchActive;
                CloseLimitSwitchActive = closeLimitSwitchActive;

                if (PendingActuation != null)
                {
                    return;
                }

                if (LimitSwitchOnOpen && OpenLimitSwitchActive && State != ActuatorState.Open)
                {
                    State = ActuatorState.Open;
                }
                if (LimitSwitchOnClose && CloseLimitSwitchActive && State != ActuatorState.Closed)
                {
                    State = ActuatorState.Closed;
                }
            }
        }

        #endregion

        #region Pulse Locking

        protected internal bool IsCyclePending
        {
            get { return Cycling; }
        }

        public void UnlockPulse()
        {
            lock (ActuationLock)
            {
                _pulsing = false;
            }
        }

        #endregion

        #region Pulsing and Actuation 

        /// <summary>
        /// Handles aborts of pulses.  If <see cref="_pulsing"/> is true, this will return 
        /// a <see cref="ModuleCommandFinalizeResult"/> for the pulse command carrying the exception,
        /// otherwise it will defer to the handling done in the base object.
        /// </summary>
        internal override ModuleCommandFinalizeResult HandleCommandError(Exception exception)
        {
            // A pulse in progress takes precedence: the flag is cleared and the error is wrapped
            // in a result for command 44, so the base error handling is skipped.
            lock (ActuationLock)
            {
                if (_pulsing)
                {
                    _pulsing = false;
                    return new ModuleCommandFinalizeResult(44, exception);
                }
            }

            return base.HandleCommandError(exception);
        }

        protected internal override ModuleCommandFinalizeResult SetLastActuationResult(
            ActuationResult actuationResult,
            ActuationType type,
            int? actuationTime = null)
        {
            lock (ActuationLock)
            {
                ActuationType value;
                // With no pending actuation, or a pending Cycle, the reported type is used; a
                // pending Open or Close wins over the reported type, and a mismatch is only
                // logged.
                if (PendingActuation == null || PendingActuation == ActuationType.Cycle)
                {
                    value = type;
                }
                else
                {
                    value = PendingActuation.Value;
                    if (type != value)
                    {
                        DeviceLogger.WarnFormatted(
                            "The pending actuation {0} did not match the actuation result {1} on actuator {2}",
                            value,
                            type,
                            Name);
                    }
                }

                // The timeout event is raised before the pulse check, so it fires for pulse
                // results as well.
                if (actuationResult == ActuationResult.LimitSwitchTimeout)
                {
                    RaiseLimitSwitchTimedOut(new LimitSwitchTimedOutEventArgs(Name, value));
                }

                // A pulse result ends here with command 44; the base handling and actuationTime
                // are not used for it.
                if (_pulsing)
                {
                    _pulsing = false;
                    return new ModuleCommandFinalizeResult(44);
                }
            }

            return base.SetLastActuationResult(actuationResult, type, actuationTime);
        }

        protected virtual void RaiseLimitSwitchTimedOut(LimitSwitchTimedOutEventArgs args)
        {
            var handler = LimitSwitchTimedOut;
            if (handler != null)
            {
                // Handlers run on a thread-pool task, so this method returns at once even when it
                // is called while ActuationLock is held.
                Task.Factory.StartNew(() => handler(this, args));
            }
        }

        /// <summary>
        /// Returns rather than throws an exception when an actuation or pulse is already pending;
        /// null means the lock was taken. _pulsing is set to true in both cases.
        /// </summary>
        internal Exception LockPulse()
        {
            InvalidOperationException exception = null;

            lock (ActuationLock)
            {
                if (PendingActuation != null || _pulsing)
                {
                    exception =
                        new InvalidOperationException(
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Resource.ActuationPendingFormat,
                                Name));
                }

                _pulsing = true;
            }

            return exception;
        }

        protected virtual void RaiseCloseLimitSwitchChanged()
        {
            var handler = CloseLimitSwitchChanged;
            if (handler != null)
            {
                Task.Factory.StartNew(() => handler(this, EventArgs.Empty));
            }
        }

        protected virtual void RaiseOpenLimitSwitchChanged()
        {
            var handler = OpenLimitSwitchChanged;
            if (handler != null)
            {
                Task.Factory.StartNew(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// For a unipolar actuator whose type passes IsValidUnipolarType, bit 0x80 is added, so
        /// actuator 5 is sent as 0x85 = 133; every other case sends the plain number.
        /// </summary>
        protected int PolarizedActuatorNumber
        {
            get
            {
                int value = _actuatorNumber;
                if (IsUnipolar)
                {
                    if (IsValidUnipolarType())
                    {
                        value |= 0x80;
                    }
                }

                return value;
            }
        }

        public int RelativeModuleActuatorNumber
        {
            get { return _actuatorNumber; }
        }

        /// <summary>
        /// The sum of the three times, e.g. 500 + 2000 + 500 = 3000 ms.
        /// </summary>
        public override int CycleTime
        {
            get { return OpenTransitionTime + OpenStateTime + CloseTransitionTime; }
        }

        private bool IsValidUnipolarType()
        {
            return IsValidUnipolarType(ActuatorType);
        }

        /// <summary>
        /// None, the two unipolar gate types and Dual are accepted; any other type leaves the
        /// number without bit 0x80.
        /// </summary>
        public static bool IsValidUnipolarType(ActuatorType actuatorType)
        {
            switch (actuatorType)
            {
                case ActuatorType.None:
                case ActuatorType.UniPolarGate:
                case ActuatorType.UniPolarPneumaticGate:
                case ActuatorType.Dual:
                    return true;
            }

            return false;
        }

        #endregion
        #region Overrides of Actuator

        protected override CommandExecutionState CloseActuator()
        {
            return
                _bucketActuatorCommandExecutor.Close(
                    PolarizedActuatorNumber,
                    ActuatorType,
                    CloseTransitionTime,
                    LimitSwitchOnClose);
        }

        /// <summary>
        /// Blocks the calling thread for OpenStateTime ms before the close step of a cycle; zero
        /// skips the wait.
        /// </summary>
        protected override CommandExecutionState CycleCloseActuator()
        {
            if(OpenStateTime != 0)
                Thread.Sleep(OpenStateTime); //before closing

            return
                _bucketActuatorCommandExecutor.Close(
                    PolarizedActuatorNumber,
                    ActuatorType,
                    CloseTransitionTime,
                    LimitSwitchOnClose);
        }

        protected override CommandExecutionState CycleOpenActuator()
        {
            return
                _bucketActuatorCommandExecutor.Open(
                    PolarizedActuatorNumber,
                    ActuatorType,
                    OpenTransitionTime,
                    LimitSwitchOnOpen);
        }

        protected override CommandExecutionState OpenActuator()
        {
            return
                _bucketActuatorCommandExecutor.Open(
                    PolarizedActuatorNumber,
                    ActuatorType,
                    OpenTransitionTime,
                    LimitSwitchOnOpen);
        }

        public override void RefreshSettings()
        {
            
        }

        /// <summary>
        /// Maps the pending actuation to its command key and uses the Cycle key when nothing is
        /// pending; any other ActuationType value throws.
        /// </summary>
        public int GetPendingCommandKey()
        {
            if(PendingActuation == null)
                return GetCommandKey(ActuationType.Cycle);
            else if (PendingActuation == ActuationType.Close)
                return GetCommandKey(ActuationType.Close);
            else if(PendingActuation == ActuationType.Open)
                return GetCommandKey(ActuationType.Open);
            else if(PendingActuation == ActuationType.Cycle)
                return GetCommandKey(ActuationType.Cycle);

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// WARNING: Should only be used by the command handler response
        /// </summary>
        protected internal void SetActuatorState(ActuatorState state)
        {
            // A known state clears a pending Close or Cycle, while a pending Open is kept and
            // logged; Unknown leaves any pending actuation in place. The state is then set, and
            // disagreeing limit switches only produce warnings, never block the change.
            lock (ActuationLock)
            {
                if(state != ActuatorState.Unknown)
                    switch (PendingActuation)
                    {
                        case ActuationType.Close:
                            PendingActuation = null;
                            break;
                        case ActuationType.Open:
                            DeviceLogger.WarnFormatted(
                                "The pending actuation was close, but the incoming state was {0} on '{1}'",
                                state,
                                Name);
                            break;
                        case ActuationType.Cycle:
                            PendingActuation = null;
                            break;
                        case null:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                else
                {
                    if (PendingActuation != null)
                    {
                        DeviceLogger.DebugFormatted(
                            "Leaving pending actuation '{0}' on '{1}' even though current state is unknown",
                            PendingActuation, 
                            Name);
                    }              
                }

                switch (state)
                {
                    case ActuatorState.Open:
                        if (LimitSwitchOnOpen && !OpenLimitSwitchActive)
                        {
                            DeviceLogger.WarnFormatted("Open limit switch was not active when state was set to open");
                        }
                        if (LimitSwitchOnClose && CloseLimitSwitchActive)
                        {
                            DeviceLogger.WarnFormatted("Close limit switch was active on '{0}' when state was set to open", Name);
                        }
                        State = state;
                        break;
                    case ActuatorState.Closed:
                        if (LimitSwitchOnOpen && OpenLimitSwitchActive)
                        {
                            DeviceLogger.WarnFormatted("Open limit switch was active when state was set to closed on '{0}'", Name);
                        }
                        if (LimitSwitchOnClose && !CloseLimitSwitchActive)
                        {
                            DeviceLogger.WarnFormatted("Close limit switch was not active on '{0}' when state was set to closed", Name);
                        }
                        State = state;
                        break;
                    case ActuatorState.Unknown:
                        State = state;
                        break;
                    default:
                        // Any value other than Open, Closed or Unknown throws, and State is left
                        // unchanged.
                        throw new ArgumentOutOfRangeException("state", state, null);
                }
            }
        }

        #endregion
    }
}
