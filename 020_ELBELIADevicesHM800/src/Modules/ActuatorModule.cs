/*
 * Manages one device module that holds eight gate actuators and drives them through a shared
 * actuator command executor. The constructor builds all eight actuators. Actuators 1–4 are always
 * registered, and actuators 5–8 are registered only when eight are requested; only registered
 * actuators forward command failures, contribute settings and appear in Actuators. Reply handlers
 * and, optionally, the refresh and store commands for mode and settings are hooked into the
 * executor. The settings list is cached until IsEnabled changes or InvalidateSettings runs. A mode
 * change keeps one pending result that SetMode, WhenSetModeCompletes and HandleModuleReset share,
 * and firmware build-version checks clear unipolar flags on older firmware.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.HM800.Commands.Handlers;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.HM800.Properties;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices.HM800.Modules
{
    public class ActuatorModule : HM800Module, IActuatorModule
    {
        private readonly GateActuator _actuator1;
        private readonly GateActuator _actuator2;
        private readonly GateActuator _actuator3;
        private readonly GateActuator _actuator4;
        private readonly GateActuator _actuator5;
        private readonly GateActuator _actuator6;
        private readonly GateActuator _actuator7;
        private readonly GateActuator _actuator8;
        private readonly List<Actuator> _actuators;
        private List<CategorizedPropertyContainer<IDeviceSetting>> _settings;
        private DeviceCommandResult _setModeResult;
        private DeviceCommandCallback _setModeCallback;

        /// <summary>
        /// When no sixth flag is given, storing settings is turned on if either mode refresh or
        /// eight actuators is requested; for example, passing only registerModeRefresh = true gives
        /// eight actuators off and store settings on.
        /// </summary>
        public ActuatorModule(ActuatorModuleCommandExecutor actuatorModuleCommands, GateActuatorBuilder actuatorBuilder, IDeviceLogger logger, bool registerModeRefresh)
            : this(actuatorModuleCommands, actuatorBuilder, logger, registerModeRefresh, false)
        {
        }

        public ActuatorModule(ActuatorModuleCommandExecutor actuatorModuleCommands, GateActuatorBuilder actuatorBuilder, IDeviceLogger logger)
            : this(actuatorModuleCommands, actuatorBuilder, logger, false)
        {
        }

        public ActuatorModule(ActuatorModuleCommandExecutor actuatorModuleCommands, GateActuatorBuilder actuatorBuilder, IDeviceLogger logger, bool registerModeRefresh, bool register8Actuators)
            : this(actuatorModuleCommands, actuatorBuilder, logger, registerModeRefresh, register8Actuators, registerModeRefresh || register8Actuators)
        {
        }

        public ActuatorModule(ActuatorModuleCommandExecutor actuatorModuleCommands, GateActuatorBuilder actuatorBuilder, IDeviceLogger logger, bool registerModeRefresh, bool register8Actuators, bool registerStoreSettings)
            : base(actuatorModuleCommands, logger)
        {
            if (actuatorModuleCommands == null)
            {
                throw new ArgumentNullException("actuatorModuleCommands");
            }
            CommandExecutor = actuatorModuleCommands;
            _actuators = new List<Actuator>();

            // All eight fields are always non-null, because actuators 5–8 are built even when they
            // are not registered; the flag only decides whether they join _actuators and forward
            // failures.
            _actuator1 = BuildActuator(actuatorBuilder, ModuleNumber, 1);
            _actuator2 = BuildActuator(actuatorBuilder, ModuleNumber, 2);
            _actuator3 = BuildActuator(actuatorBuilder, ModuleNumber, 3);
            _actuator4 = BuildActuator(actuatorBuilder, ModuleNumber, 4);
            _actuator5 = BuildActuator(actuatorBuilder, ModuleNumber, 5, register8Actuators);
            _actuator6 = BuildActuator(actuatorBuilder, ModuleNumber, 6, register8Actuators);
            _actuator7 = BuildActuator(actuatorBuilder, ModuleNumber, 7, register8Actuators);
            _actuator8 = BuildActuator(actuatorBuilder, ModuleNumber, 8, register8Actuators);

            RegisterProperties();
            // ControlCmdId gets two handlers, one for getting the mode and one for setting it.
            CommandExecutor.RegisterReplyHandler(Commands.ActuatorCommandIds.ControlActuator, new ActuatorModuleActuateCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(Commands.ActuatorCommandIds.TrippedLimitSwitch, new LimitSwitchCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(Commands.ActuatorCommandIds.ControlCmdId, new GetActuatorModeCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(Commands.ActuatorCommandIds.ControlCmdId, new SetActuatorModeCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(Commands.ActuatorCommandIds.RetrieveSettings, new ActuatorRetrieveSettingsCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(Commands.ActuatorCommandIds.StoreSettings, new ActuatorStoreSettingsCommandHandler(this));

            // Mode commands are registered before the settings commands when both flags are set.
            if (registerModeRefresh)
            {
                RegisterRefreshSettingCommand(GetMode);
                RegisterStoreSettingCommand(SetMode);
            }
            if (registerStoreSettings)
            {
                RegisterRefreshSettingCommand(RetrieveSettings);
                RegisterStoreSettingCommand(StoreSettings);
            }
        }

        /// <summary>
        /// An unregistered actuator is returned but stays out of _actuators, so it is left out of
        /// Settings, Actuators, ValidateConfigurations and the count check in ResetCommands.
        /// </summary>
        private GateActuator BuildActuator(GateActuatorBuilder actuatorBuilder, int moduleNumber, int actuatorNumber, bool registerActuator = true)
        {
            var actuator = actuatorBuilder.BuildActuator(moduleNumber, actuatorNumber, null);
            if (registerActuator)
            {
                actuator.CommandFailed += OnActuatorCommandFailed;
                _actuators.Add(actuator);
            }
            return actuator;
        }

        public override bool IsEnabled
        {
            get { return base.IsEnabled; }
            protected set
            {
                // Setting the same value again keeps the cached settings; only a real change drops
                // them, and only a change to enabled re-runs the unipolar check.
                if (value != IsEnabled)
                {
                    _settings = null;
                    if (value)
                    {
                        InvalidateUnipolarActuators();
                    }
                }
                base.IsEnabled = value;
            }
        }

        /// <summary>
        /// Acts only when the build version is known and its major number is from 1 to 5; for
        /// example, major 5 runs the check, while major 6 or 0 returns at once. Every registered
        /// actuator loses its unipolar flag, and those numbered above 4 with a type other than None
        /// are reset to None with a warning. The failure event is raised only if some actuator had
        /// been unipolar; a type reset on its own only logs.
        /// </summary>
        private void InvalidateUnipolarActuators()
        {
            if (BuildVersion == null || BuildVersion.Major >= 6 || BuildVersion.Major == 0)
            {
                return;
            }

            bool anyActuatorInvalid = false;

            foreach (GateActuator currentActuator in Actuators.OfType<GateActuator>())
            {
                if (currentActuator.IsUnipolar)
                {
                    anyActuatorInvalid = true;
                }
                currentActuator.IsUnipolar = false;

                if (currentActuator.RelativeModuleActuatorNumber > 4 && currentActuator.ActuatorType != ActuatorType.None)
                {
                    currentActuator.ActuatorType = ActuatorType.None;
                    Logger.WarnFormatted("Build version {0} does not support unipolar actuators for actuator {1}", BuildVersion, currentActuator.Name);
                }
            }
            if (anyActuatorInvalid)
            {
                Logger.WarnFormatted("Unipolar actuators are not allowed because firmware version is {0}", BuildVersion);
                OnActuatorCommandFailed(this, new ErrorEventArgs(string.Format(Resources.ActuatorModule_InvalidateUnipolarActuators_Actuator_type_on_actuators_5_8_must_be_set_to_None_on_this_version__0__firmware, BuildVersion)));
            }
        }

        protected override void RaiseDevicePropertyChanged(DevicePropertyChangedEventArgs e)
        {
            base.RaiseDevicePropertyChanged(e);
            // The build version can arrive after the module is enabled, so the check runs again
            // here once the base has raised the change.
            if (e.Property.Name == HM800Module.BuildVersionPropertyName && IsEnabled)
            {
                InvalidateUnipolarActuators();
            }
        }

        public DeviceProperty ModeProperty { get; private set; }
        public ActuatorModuleMode Mode
        {
            // The value is stored through the base property system under the property registered
            // as ModeProperty in RegisterProperties.
            get { return GetPropertyValue(() => Mode); }
            set { SetPropertyValue(() => Mode, value); }
        }

        public override string ModuleName { get { return CommandExecutor.ModuleName; } }

        public void InvalidateSettings()
        {
            _settings = null;
        }

        /// <summary>
        /// Built once and then reused, so the list reflects the state at the time it was built
        /// until the cache is cleared.
        /// </summary>
        public override IList<CategorizedPropertyContainer<IDeviceSetting>> Settings
        {
            get
            {

                if (_settings == null)
                {
                    _settings = new List<CategorizedPropertyContainer<IDeviceSetting>>();
                    // Base containers are copied into new containers, and each registered
                    // actuator's settings are then merged in with Combine.
                    foreach (var container in base.Settings)
                    {
                        _settings.Add(new CategorizedPropertyContainer<IDeviceSetting>(container));
                    }
                    foreach (Actuator actuator in _actuators)
                    {
                        // The firmware filter applies only when the module is enabled, connected
                        // and has a known build version; otherwise every registered actuator is
                        // included. For example, major 4 drops actuators 5–8, while major 5 keeps
                        // them.
                        if (IsEnabled && ConnectionAvailable && BuildVersion != null )
                        {
                            var gateActuator = actuator as GateActuator;
                            if (BuildVersion.Major < 5 && gateActuator != null && gateActuator.RelativeModuleActuatorNumber > 4)
                            {
                                Logger.DebugFormatted("Actuator {0} will not be shown in settings because the firmware ({1}) version is too old", gateActuator.Name, BuildVersion);
                                continue;
                            }
                        }
                        _settings.Combine(new List<CategorizedPropertyContainer<IDeviceSetting>>(actuator.Settings));
                    }
                }
                return _settings;
            }
        }

        public event EventHandler<ActuatorActuatedEventArgs> ActuatorActuated;

        public override void ResetCommands()
        {
            Actuator1.ResetCommands();
            Actuator2.ResetCommands();
            Actuator3.ResetCommands();
            Actuator4.ResetCommands();
            // Actuators 5–8 are reset only when all eight are registered, which is the only way
            // the count reaches 8.
            if (Actuators.Count >= 8)
            {
                Actuator5.ResetCommands();
                Actuator6.ResetCommands();
                Actuator7.ResetCommands();
                Actuator8.ResetCommands();
            }
            base.ResetCommands();
        }

        public GateActuator Actuator1 { get { return _actuator1; } }
        public GateActuator Actuator2 { get { return _actuator2; } }
        public GateActuator Actuator3 { get { return _actuator3; } }
        public GateActuator Actuator4 { get { return _actuator4; } }
        public GateActuator Actuator5 { get { return _actuator5; } }
        public GateActuator Actuator6 { get { return _actuator6; } }
        public GateActuator Actuator7 { get { return _actuator7; } }
        public GateActuator Actuator8 { get { return _actuator8; } }

        protected internal ActuatorModuleCommandExecutor CommandExecutor { get; private set; }
        IModuleCommandExecutor ICanModule.CommandExecutor { get { return CommandExecutor; } }

        /// <summary>
        /// Maps the bus address to a one-based module number; for example, address 64 gives 1 and
        /// address 65 gives 2.
        /// </summary>
        protected int ModuleNumber { get { return this.Address - 64 + 1; } }

        /// <summary>
        /// Holds the mode last confirmed by a completed set; it is null until then, and SetMode
        /// compares it with Mode to decide whether a command is needed.
        /// </summary>
        public ActuatorModuleMode? ReceivedMode { get; protected internal set; }

        private IDeviceCommandResult RetrieveSettings()
        {
            return CommandExecutor.RetrieveSettings(null);
        }

        private IDeviceCommandResult StoreSettings(DeviceCommandCallback arg)
        {
            // The settings are taken from the module's current state each time a store runs.
            ActuatorSettings actuatorSettings = ActuatorSettings.GetSettingsFromModule(this);
            return CommandExecutor.StoreSettings(arg, actuatorSettings);
        }

        public override void SaveSettings()
        {
            base.SaveSettings();
            
            // After the base save, polarity is re-evaluated first, so that the pairing check below
            // sees the updated actuator types.
            ActuatorSettings.InvalidateActuatorPolarity(this);
            ValidateConfigurations();
        }
        
        /// <summary>
        /// Pairs each of actuators 1–4 with the actuator four places later (1 with 5, 2 with 6, and
        /// so on). A pair is reported when the higher actuator has a type and the lower one has a
        /// type other than None that is not a valid unipolar type. For example, if A5 has a type
        /// and A1 has a non-unipolar type, a command failure is raised with both names and types.
        /// </summary>
        private void ValidateConfigurations()
        {
            // With only four registered actuators there are no pairs to check.
            if (Actuators.Count <= 4)
            {
                return;
            }
            for (int i = 0; i < 4; i++) //Actuator A1 - A4
            {
                if (i + 4 >= Actuators.Count)
                {
                    break;
                }
                GateActuator lowActuator = Actuators[i] as GateActuator;
                GateActuator highActuator = Actuators[i + 4] as GateActuator;
                if (lowActuator != null && highActuator != null && highActuator.ActuatorType != ActuatorType.None && !GateActuator.IsValidUnipolarType(lowActuator.ActuatorType) && lowActuator.ActuatorType != ActuatorType.None)
                {
                    OnCommandFailed(this, new ErrorEventArgs(string.Format(Resources.ActuatorModule_ValidateConfigurations_Actuator_type__0__on___1___is_not_recommended_because__2_s_actuator_type_is__3____Either_set__2__to_type_None_or_set__1__to_a_valid_unipolar_actuator_type_, lowActuator.ActuatorType, lowActuator.DisplayName, highActuator.DisplayName, highActuator.ActuatorType)));
                }
            }
        }

        /// <summary>
        /// A command is sent only when the confirmed mode is unknown or differs from Mode;
        /// otherwise an already completed, successful result is returned and nothing is sent.
        /// </summary>
        protected virtual IDeviceCommandResult SetMode(DeviceCommandCallback callback = null)
        {
            if (ReceivedMode == null || ReceivedMode.Value != this.Mode)
            {
                // Only one set can be pending at a time. A second call returns the same pending
                // result, and its callback is not stored, so it is never called.
                if (_setModeResult != null)
                {
                    Logger.Warn("Request to Set Mode called but a result was already pending. FIX THIS!");
                    return _setModeResult;
                }

                DeviceCommandResult result = _setModeResult = new DeviceCommandResult(0x3f);
                Logger.DebugFormatted("Changing module mode from [{0}] to [{1}]", ReceivedMode, Mode);
                // The callback is stored before the command is issued, so a completion raised
                // inside SetMode calls it, and clears _setModeResult before this returns.
                _setModeCallback = callback;
                this.CommandExecutor.SetMode(WhenSetModeCompletes, this.Mode);
                return result;
            }
            else
            {
                DeviceCommandResult result = new DeviceCommandResult(0x3f);
                result.Complete(true);
                return result;
            }
        }

        /// <summary>
        /// In both branches the stored callback receives the same pending result, and the field is
        /// then cleared so that a later SetMode can send again. ReceivedMode takes Mode's value at
        /// the time of completion.
        /// </summary>
        private void WhenSetModeCompletes(IDeviceCommandResult devicecommandresult)
        {
            // Synchronous completion or an exception finishes the pending result; a reply that
            // confirms the mode also updates the confirmed mode before finishing it.
            if (devicecommandresult.CompletedSynchronously || devicecommandresult.Exception != null)
            {
                _setModeResult.Complete(devicecommandresult.Exception, devicecommandresult.CompletedSynchronously);
                if (_setModeCallback != null)
                {
                    _setModeCallback(_setModeResult);
                }
                _setModeResult = null;
            }
            else
            {
                ReceivedMode = Mode;
                _setModeResult.Complete(false);
                if (_setModeCallback != null)
                {
                    _setModeCallback(_setModeResult);
                }
                _setModeResult = null;
            }
        }

        /// <summary>
        /// A reset finishes any pending mode change as not synchronous and notifies its callback,
        /// so that SetMode is not blocked by a result that will never complete. This is done before
        /// the base handles the reset.
        /// </summary>
        internal override void HandleModuleReset(bool expected)
        {
            if (_setModeResult != null)
            {
                _setModeResult.Complete(false);
                if (_setModeCallback != null)
                {
                    _setModeCallback(_setModeResult);
                }
                _setModeResult = null;
            }
            base.HandleModuleReset(expected);
        }

        protected virtual IDeviceCommandResult GetMode()
        {
            return this.CommandExecutor.GetMode();
        }

        private void RegisterProperties()
        {
            // The display name includes the module number, and the value is chosen from the
            // actuator mode pick list; the property is exposed as a setting in the shared actuator
            // group.
            ModeProperty = RegisterProperty(() => Mode,
                new DevicePropertyMetadata( string.Format(Devices.Properties.Resource.ModuleModeDisplayName, ModuleNumber), Devices.Properties.Resource.ModuleModel_Description),
                new DevicePropertyValueMetadata(new ActuatorModePickList()))
                .AsSetting(ModuleSettingsGroup);
        }

        private static DevicePropertyGrouping _settingsGroup;

        /// <summary>
        /// Created on first use and then shared by every instance. The group name is formatted with
        /// an empty module name and then trimmed.
        /// </summary>
        public static DevicePropertyGrouping ModuleSettingsGroup
        {
            get
            {
                return _settingsGroup ?? (_settingsGroup = new DevicePropertyGrouping("Actuator", "Actuator") { GroupDisplayName = string.Format(Devices.Properties.Resource.ActuatorModuleNameFormat, string.Empty).Trim(), CategoryDisplayName = Devices.Properties.Resource.Actuator });
            }
        }

        internal virtual void RaiseActuatorActuated(ActuatorActuatedEventArgs args)
        {
            // Copying the delegate to a local before the null check keeps a handler that
            // unsubscribes between the check and the call from causing a null invocation.
            var handler = ActuatorActuated;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Failures from registered actuators are re-raised as failures of this module, with the
        /// module as the sender.
        /// </summary>
        private void OnActuatorCommandFailed(object sender, ErrorEventArgs e)
        {
            OnCommandFailed(this, e);
        }

        #region IActuatorProvider Members

        public IList<IActuator> Actuators
        {
            get
            {
                // Each call returns a new array of four or eight items, so changes to the returned
                // list never reach _actuators, and as a fixed-size array it rejects Add and
                // Remove.
                return _actuators.Cast<IActuator>().ToArray();
            }
        }

        #endregion
    }
}
