using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.HM800.Commands.Handlers;
using ELBELIA.Devices.HM800.Modules.Actuators;
using JS.Common.Units;
using Expression = System.Linq.Expressions.Expression;
using Resource = ELBELIA.Devices.Properties.Resource;

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    /// Represents a DSP analog module device.
    /// </summary>
    public class DspModule : AnalogModule, IDspModule
    {
        #region Constants

        /// <summary>
        /// The property name used to access and set the <see cref="CollectionWeightStreamingRate"/> value of the module.
        /// </summary>
        public const string CollectionWeightStreamingRatePropertyName = "CollectionWeightStreamingRate";

        /// <summary>
        /// The property name used to access and set the <see cref="DiagnosticsWeightStreamingRate"/> value of the module.
        /// </summary>
        public const string DiagnosticsWeightStreamingRatePropertyName = "DiagnosticsWeightStreamingRate";

        /// <summary>
        /// The property name used to access and set the dsp firmware version of the module.
        /// </summary>
        public const string DspFirmwareVersionPropertyName = "DSPFirmwareVersion";

        /// <summary>
        /// The property name used to access and set the m2 firmware version of the module.
        /// </summary>
        public const string M2FirmwareVersionPropertyName = "M2FirmwareVersion";

        /// <summary> The property name used to access and set the RawData value of the module. </summary>
        public const string RawDataPropertyName = "RawData";

        /// <summary>
        /// The property name used to access and set the test weight accelerometer temperature value of the module.
        /// </summary>
        public const string TestWeightAccelerometerTemperaturePropertyName = "TestWeightAccelerometerTemperature";

        /// <summary>
        /// The property name used to access and set the <see cref="TestWeightBoardTemperature"/> value of the module.
        /// </summary>
        public const string TestWeightBoardTemperaturePropertyName = "TestWeightBoardTemperature";

        /// <summary>
        /// The property name used to access and set the test weight calibration weight (weight of the ball used).
        /// </summary>
        public const string TestWeightCalibrationWeightPropertyName = "TestWeightCalibrationWeight";

        /// <summary>
        /// The property name used to access and set the <see cref="TestWeightCupVolume"/> value of the module.
        /// </summary>
        public const string TestWeightCupVolumePropertyName = "TestWeightCupVolume";

        /// <summary>
        /// The property name used to access and set the test weight 5 V supply voltage value of the module.
        /// </summary>
        public const string TestWeightFiveVoltSupplyVoltagePropertyName = "TestWeightFiveVoltSupplyVoltage";

        /// <summary>
        /// The property name used to access and set the <see cref="TestWeightLoadCellCoefficient"/> value of the module.
        /// </summary>
        public const string TestWeightLoadCellCoefficientPropertyName = "TestWeightLoadCellCoefficient";

        /// <summary>
        /// The property name used to access and set the <see cref="TestWeightLoadCellTareVoltage"/> value of the module.
        /// </summary>
        public const string TestWeightLoadCellTareVoltagePropertyName = "TestWeightLoadCellTareVoltage";

        /// <summary>
        /// The property name used to access and set the test weight test weight resistor voltage value of the
        /// module.
        /// </summary>
        public const string TestWeightLoadCellVoltagePropertyName = "TestWeightLoadCellVoltage";

        /// <summary>
        /// The property name used to access and set the <see cref="TestWeight"/> value of the module.
        /// </summary>
        public const string TestWeightPropertyName = "DSPTestWeight";

        /// <summary>
        /// The property name used to access and set the <see cref="TestWeightQ"/> value of the module.
        /// </summary>
        public const string TestWeightQPropertyName = "TestWeightQ";

        /// <summary>
        /// The property name used to access and set the <see cref="TestWeightQTare"/> value of the module.
        /// </summary>
        public const string TestWeightQTarePropertyName = "TestWeightQTare";

        /// <summary>
        /// The property name used to access and set the <see cref="TestWeightSlopeAndMotionCompensationEnabled"/> value of the
        /// module.
        /// </summary>
        public const string TestWeightSlopeAndMotionCompensationEnabledPropertyName =
            "TestWeightSlopeAndMotionCompensationEnabled";

        /// <summary>
        /// The property name used to access and set the test weight slope and motion voltage value of the
        /// module.
        /// </summary>
        public const string TestWeightSlopeAndMotionVoltagePropertyName = "TestWeightlopeAndMotionVoltage";

        /// <summary>
        /// The property name used to access and set the test weight supply voltage value of the module.
        /// </summary>
        public const string TestWeightSystemVoltagePropertyName = "TestWeightystemVoltage";

        /// <summary>
        /// The property name used to access and set the <see cref="TestWeightTareWarning"/> value of the module.
        /// </summary>
        public const string TestWeightTareWarningPropertyName = "TestWeightTareWarning";

        /// <summary>
        /// The property name used to access and set the test weight uncompensated weight value of the
        /// module.
        /// </summary>
        public const string TestWeightUncompensatedWeightPropertyName = "TestWeightUncompensatedWeight";

        /// <summary>
        /// The property name used to access and set the <see cref="TestWeightWeight"/> value of the module.
        /// </summary>
        public const string TestWeightWeightPropertyName = "TestWeightWeight";

        private const int WeighTimeHigh = 2000;
        private const int WeighTimeLow = 200;

        #endregion

        #region Fields

        // DSP 
        private readonly GateActuator _dspActuator1;
        private readonly GateActuator _dspActuator2;
        private readonly GateActuator _dspActuator3;
        private readonly GateActuator _dspActuator4;
        private readonly GateActuator _dspActuator5;
        /// <summary>
        /// Guards both firmware updaters and FirmwareUpdateInProgress, which the DSP and M2 update
        /// paths share.
        /// </summary>
        private readonly object _dspLock = new object();
        /// <summary>
        /// Starts as an empty list so that Settings and Actuators still work when the module is
        /// built without an actuator builder.
        /// </summary>
        private readonly List<GateActuator> _actuators = new List<GateActuator>();
        private RomFirmwareUpdater<DspFirmware> _dspFirmwareUpdater;
        private RomFirmwareUpdater<M2Firmware> _m2FirmwareUpdater;
        /// <summary>
        /// Built on the first read of Settings and then cached.
        /// </summary>
        private List<CategorizedPropertyContainer<IDeviceSetting>> _settings;

        #endregion

        #region Constructors

        public DspModule(DspCommandExecutor dspCommandExecutor, IDeviceLogger logger)
            : this(dspCommandExecutor, null, false, logger)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DspModule class.
        /// </summary>
        /// <param name="dspCommandExecutor">
        /// An implementation of a command used to access the raw dsp functionality.
        /// </param>
        /// <param name="actuatorBuilder">
        /// If non-null, this builder will be used to construct actuators.
        /// </param>
        /// <param name="includeAdditionalDspActuators">
        /// When true, <see cref="DspActuator3"/> and <see cref="DspActuator4"/> will be initialized.
        /// </param>
        /// <param name="logger">
        /// An implementation of an interface enabled for log messages.
        /// </param>
        public DspModule(DspCommandExecutor dspCommandExecutor, GateActuatorBuilder actuatorBuilder,
            bool includeAdditionalDspActuators, IDeviceLogger logger)
            : base(dspCommandExecutor, logger)
        {
            // The base constructor also receives the executor, but the null check and the
            // assignment happen here, before any handler is registered.
            if (dspCommandExecutor == null)
            {
                throw new ArgumentNullException("dspCommandExecutor");
            }

            CommandExecutor = dspCommandExecutor;

            // Created before the handlers are registered, so the calibration reply handler
            // receives a non-null calibrator.
            TestWeightCalibrator = new DspWeightCalibrator(dspCommandExecutor, logger);
            // Registers the properties before the reply handlers, so every property a reply writes
            // to already exists.
            RegisterDspProperties();
            RegisterStoreSettingCommand(StoreTestWeightSettings);
            RegisterRefreshSettingCommand(() => RetrieveTestWeightSettings(null));
            DspFirmwareVersion = new Version(0, 0, 0, 0);
            M2FirmwareVersion = new Version(0, 0, 0, 0);

            CommandExecutor.RegisterReplyHandler(
                DspCommands.DataRequest, new DspDataRequestCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(
                DspCommands.CheckTare, new DspCheckTareCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(
                DspCommands.TareLoadCell, new DspTareLoadCellCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(
                DspCommands.RetrieveFirmwareVersion, new DspFirmwareVersionCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(
                DspCommands.UpdateFirmware, new DspFirmwareUpdateCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(
                M2Commands.SendFirmwareUpdateBlock, new M2FirmwareUpdateCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(
                DspCommands.StartTestWeightCalibration, new DspCalibrationCommandHandler(TestWeightCalibrator));

            // Settings. Both send and retrieve.
            CommandExecutor.RegisterReplyHandler(
                DspAnalogCommandIds.ResetTestWeightSetup, 
                new DspSettingsCommandHandler(57, this));
            
            CommandExecutor.RegisterReplyHandler(
                DspAnalogCommandIds.PutTestWeightSetup,
                new DspSettingsCommandHandler(59, this));

            CommandExecutor.RegisterReplyHandler(
                DspAnalogCommandIds.GetTestWeightSetup,
                new DspSettingsCommandHandler(55, this));

            CommandExecutor.RegisterReplyHandler(
                DspCommands.StreamingSetup, new DspStreamingSetupCommanHandler(this));

            CommandExecutor.RegisterReplyHandler(
                DspCommands.WeightData, new WeightDataCommandHandler(this));

            // Smart test weight replies are handled by the same handler type as data requests.
            CommandExecutor.RegisterReplyHandler(
                DspCommands.SmartTestWeight, new DspDataRequestCommandHandler(this));

            CommandExecutor.RegisterReplyHandler(
                DspCommands.MotionControl, new DspActuatorCommandHandler(this));

            CommandExecutor.RegisterReplyHandler(
                DspCommands.LimitSwitch, new DspLimitSwitchCommandHandler(this));

            // Without a builder the module has no actuators. DspActuator1 to DspActuator5 stay
            // null and the actuator list stays empty.
            if (actuatorBuilder == null)
            {
                return;
            }

            _dspActuator1 = actuatorBuilder.BuildActuator(DeviceIds.DspActuatorDevice, DspActuatorIds.DspActuator1);
            _dspActuator1.SetActuatorName(Resource.DSP_Actuator_1);
            _dspActuator1.CommandFailed += OnActuatorCommandFailed;
            _dspActuator2 = actuatorBuilder.BuildActuator(DeviceIds.DspActuatorDevice, DspActuatorIds.DspActuator2);
            _dspActuator2.SetActuatorName(Resource.DSP_Actuator_2);
            _dspActuator2.CommandFailed += OnActuatorCommandFailed;
            // Actuator 5 is the only one built without a stop.
            _dspActuator5 = actuatorBuilder.BuildActuator(DeviceIds.DspActuatorDevice, DspActuatorIds.DspActuator5, withStop: false);
            _dspActuator5.SetActuatorName(Resource.DSP_Actuator_5);
            _dspActuator5.CommandFailed += OnActuatorCommandFailed;

            // List order is 1, 2, 5, and then 3 and 4 are appended. Settings are merged in this
            // order.
            _actuators = new List<GateActuator> { _dspActuator1, _dspActuator2, _dspActuator5 };

            // In the three-actuator setup the method returns here, so actuators 1, 2 and 5 keep
            // whatever unipolar state the builder gave them.
            if (!includeAdditionalDspActuators)
            {
                return;
            }

            _dspActuator3 = actuatorBuilder.BuildActuator(DeviceIds.DspActuatorDevice, DspActuatorIds.DspActuator3);
            _dspActuator3.SetActuatorName(Resource.DSP_Actuator_3);
            _dspActuator3.CommandFailed += OnActuatorCommandFailed;
            _dspActuator4 = actuatorBuilder.BuildActuator(DeviceIds.DspActuatorDevice, DspActuatorIds.DspActuator4);
            _dspActuator4.SetActuatorName(Resource.DSP_Actuator_4);
            _dspActuator4.CommandFailed += OnActuatorCommandFailed;

            _actuators.Add(_dspActuator3);
            _actuators.Add(_dspActuator4);

            // In the five-actuator setup all actuators start unipolar. SaveSettings later
            // recomputes this for actuators 1 and 2.
            _dspActuator1.IsUnipolar = true;
            _dspActuator2.IsUnipolar = true;
            _dspActuator3.IsUnipolar = true;
            _dspActuator4.IsUnipolar = true;
            _dspActuator5.IsUnipolar = true;
        }

        #endregion

        /// <summary> Saves the settings for this module device. </summary>
        /// <remarks>
        /// Overridden so actuator 1 is uni-polar when actuator 3 is in use,
        /// and actuator 2 is uni-polar when actuator 4 is in use.
        /// </remarks>
        public override void SaveSettings()
        {
            // The base settings are saved first, so the unipolar state follows the actuator types
            // that were just saved.
            base.SaveSettings();
            if (_dspActuator3 != null)
            {
                // Actuator 3 exists only in the five-actuator setup, where actuator 1 also exists.
                // Actuator 1 is unipolar exactly when actuator 3 has a type other than None.
                _dspActuator1.IsUnipolar = _dspActuator3.ActuatorType != ELBELIA.Devices.HM800.Modules.Actuators.ActuatorType.None;
            }

            if (_dspActuator4 != null)
            {
                // Actuator 2 is unipolar exactly when actuator 4 has a type other than None.
                _dspActuator2.IsUnipolar = _dspActuator4.ActuatorType != ELBELIA.Devices.HM800.Modules.Actuators.ActuatorType.None;
            }
        }

        /// <summary>
        /// Gets the settings for the device.
        /// </summary>
        public override IList<CategorizedPropertyContainer<IDeviceSetting>> Settings
        {
            get
            {
                // Merged only once. The actuator list is fixed after construction, so the cached
                // result stays valid.
                if (_settings == null)
                {
                    _settings = new List<CategorizedPropertyContainer<IDeviceSetting>>(base.Settings);

                    foreach (var settings in _actuators)
                    {
                        _settings.Combine(new List<CategorizedPropertyContainer<IDeviceSetting>>(settings.Settings));
                    }
                }

                return _settings;
            }
        }

        #region Properties

        private void OnActuatorCommandFailed(object sender, ErrorEventArgs e)
        {
            // Re-raises an actuator failure with the module as the sender.
            OnCommandFailed(this, e);
        }

        /// <summary> Reset all actuator commands. </summary>
        /// <remarks> Overridden so DSP actuators commands can be reset. </remarks>
        public override void ResetCommands()
        {
            base.ResetCommands();
            // Actuators 1 and 2 are always created together, so checking actuator 1 is enough.
            if (DspActuator1 != null)
            {
                DspActuator1.ResetCommands();
                DspActuator2.ResetCommands();
            }

            // Actuators 3 and 4 are created together, and only in the five-actuator setup.
            if (DspActuator3 != null && DspActuator4 != null)
            {
                DspActuator3.ResetCommands();
                DspActuator4.ResetCommands();
            }

            if (DspActuator5 != null)
            {
                DspActuator5.ResetCommands();
            }
        }

        /// <summary> Gets the first actuator attached to the module. </summary>
        /// <remarks>
        /// Returns <c>null</c> if the module has no actuators.
        /// </remarks>
        public GateActuator DspActuator1
        {
            get
            {
                return _dspActuator1;
            }
        }

        /// <summary> Gets the second actuator attached to the module. </summary>
        /// <remarks>
        /// Returns <c>null</c> if the module has no second actuators.
        /// </remarks>
        public GateActuator DspActuator2
        {
            get
            {
                return _dspActuator2;
            }
        }

        /// <summary> Gets the third actuator attached to the module. </summary>
        public GateActuator DspActuator3
        {
            get
            {
                return _dspActuator3;
            }
        }

        /// <summary> Gets the fourth actuator attached to the module. </summary>
        public GateActuator DspActuator4
        {
            get
            {
                return _dspActuator4;
            }
        }

        public GateActuator DspActuator5
        {
            get
            {
                return _dspActuator5;
            }
        }

        /// <summary> Gets the name of the module. </summary>
        public override string ModuleName
        {
            get
            {
                // Falls back to the resource name when the executor has no module name. The base
                // class's executor is the same one and is already set while the base constructor runs.
                return base.CommandExecutor.ModuleName ?? Resource.DspAnalogModuleName;
            }
        }

        /// <summary>
        /// Gets or sets the value of the data streaming rate for the acquisition and collection of weight.
        /// </summary>
        public DspStreamingRate CollectionWeightStreamingRate
        {
            get
            {
                return GetPropertyValue<DspStreamingRate>(CollectionWeightStreamingRatePropertyName);
            }

            set
            {
                SetPropertyValue(CollectionWeightStreamingRatePropertyName, value);
            }
        }

        /// <summary>
        /// Gets the underlying command executor.
        /// </summary>
        public DspCommandExecutor CommandExecutor { get; private set; }

        /// <summary>
        /// Gets or sets the value of the data streaming rate for the acquisition and diagnosis of weight.
        /// </summary>
        public DspStreamingRate DiagnosticsWeightStreamingRate
        {
            get
            {
                return GetPropertyValue<DspStreamingRate>(DiagnosticsWeightStreamingRatePropertyName);
            }

            set
            {
                SetPropertyValue(DiagnosticsWeightStreamingRatePropertyName, value);
            }
        }

        /// <summary> Gets the version for the firmware on the main dsp processor. </summary>
        public Version DspFirmwareVersion
        {
            get
            {
                return GetPropertyValue<Version>(DspFirmwareVersionPropertyName);
            }

            internal set
            {
                SetPropertyValue(DspFirmwareVersionPropertyName, value);
            }
        }

        /// <summary> Gets the has tare warning. </summary>
        /// <value> The has tare warning. </value>
        public bool HasTareWarning { get; internal set; }

        /// <summary> Gets the is weight streaming enabled. </summary>
        /// <value> The is weight streaming enabled. </value>
        public bool IsWeightStreamingEnabled { get; internal set; }

        /// <summary> Gets the version for the firmware on the m2 support processor. </summary>
        public Version M2FirmwareVersion
        {
            get
            {
                return GetPropertyValue<Version>(M2FirmwareVersionPropertyName);
            }

            internal set
            {
                SetPropertyValue(M2FirmwareVersionPropertyName, value);
            }
        }

        // DSP Test Weight

        /// <summary>
        /// Gets or sets the value of the test weight on the grain analysis module.
        /// </summary>
        public double TestWeight
        {
            get
            {
                return GetPropertyValue<double>(TestWeightPropertyName);
            }

            internal set
            {
                SetPropertyValue(TestWeightPropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the test weight accelerometer temperature on the grain analysis module.
        /// </summary>
        public double TestWeightAccelerometerTemperature
        {
            get
            {
                return GetPropertyValue<double>(TestWeightAccelerometerTemperaturePropertyName);
            }

            internal set
            {
                SetPropertyValue(TestWeightAccelerometerTemperaturePropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the test weight board temperature on the grain analysis module.
        /// </summary>
        public double TestWeightBoardTemperature
        {
            get
            {
                return GetPropertyValue<double>(TestWeightBoardTemperaturePropertyName);
            }

            internal set
            {
                SetPropertyValue(TestWeightBoardTemperaturePropertyName, value);
            }
        }

        /// <summary> Gets or sets the weight of ball used to calibrate test weight weigh cup. </summary>
        public double TestWeightCalibrationWeight
        {
            get
            {
                return GetPropertyValue<double>(TestWeightCalibrationWeightPropertyName);
            }

            set
            {
                SetPropertyValue(TestWeightCalibrationWeightPropertyName, value);
            }
        }

        public DspWeightCalibrator TestWeightCalibrator { get; private set; }

        /// <summary>
        /// Gets or sets the value of the test weight cup volume setting on the grain analysis module.
        /// </summary>
        public double TestWeightCupVolume
        {
            get
            {
                return GetPropertyValue<double>(TestWeightCupVolumePropertyName);
            }

            set
            {
                SetPropertyValue(TestWeightCupVolumePropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the test weight 5 V supply voltage on the grain analysis module.
        /// </summary>
        public double TestWeightFiveVoltSupplyVoltage
        {
            get
            {
                return GetPropertyValue<double>(TestWeightFiveVoltSupplyVoltagePropertyName);
            }

            internal set
            {
                SetPropertyValue(TestWeightFiveVoltSupplyVoltagePropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the test weight load cell coefficient on the grain analysis module.
        /// </summary>
        public double TestWeightLoadCellCoefficient
        {
            get
            {
                return GetPropertyValue<double>(TestWeightLoadCellCoefficientPropertyName);
            }

            set
            {
                SetPropertyValue(TestWeightLoadCellCoefficientPropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the load cell tare voltage.
        /// </summary>
        public double TestWeightLoadCellTareVoltage
        {
            get
            {
                return GetPropertyValue<double>(TestWeightLoadCellTareVoltagePropertyName);
            }

            set
            {
                SetPropertyValue(TestWeightLoadCellTareVoltagePropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the test weight test weight resistor voltage on the grain analysis module.
        /// </summary>
        public double TestWeightLoadCellVoltage
        {
            get
            {
                return GetPropertyValue<double>(TestWeightLoadCellVoltagePropertyName);
            }

            internal set
            {
                SetPropertyValue(TestWeightLoadCellVoltagePropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the test weight Q on the grain analysis module.
        /// </summary>
        public double TestWeightQ
        {
            get { return GetPropertyValue<double>(TestWeightQPropertyName); }
            set { SetPropertyValue(TestWeightQPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the value of the test weight Q Tare metadata on the grain analysis module.
        /// </summary>
        public double TestWeightQTare
        {
            get
            {
                return GetPropertyValue<double>(TestWeightQTarePropertyName);
            }

            set
            {
                SetPropertyValue(TestWeightQTarePropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the test weight slope and motion compensation enabled on the grain
        /// analysis module.
        /// </summary>
        public bool TestWeightSlopeAndMotionCompensationEnabled
        {
            get
            {
                return GetPropertyValue<bool>(TestWeightSlopeAndMotionCompensationEnabledPropertyName);
            }

            set
            {
                SetPropertyValue(TestWeightSlopeAndMotionCompensationEnabledPropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the test weight slope and motion voltage on the grain analysis module.
        /// </summary>
        public double TestWeightSlopeAndMotionVoltage
        {
            get
            {
                return GetPropertyValue<double>(TestWeightSlopeAndMotionVoltagePropertyName);
            }

            internal set
            {
                SetPropertyValue(TestWeightSlopeAndMotionVoltagePropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the test weight supply voltage on the grain analysis module.
        /// </summary>
        public double TestWeightSystemVoltage
        {
            get
            {
                return GetPropertyValue<double>(TestWeightSystemVoltagePropertyName);
            }

            internal set
            {
                SetPropertyValue(TestWeightSystemVoltagePropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the test weight tare warning setting on the grain analysis module.
        /// </summary>
        public double TestWeightTareWarning
        {
            get
            {
                return GetPropertyValue<double>(TestWeightTareWarningPropertyName);
            }

            set
            {
                SetPropertyValue(TestWeightTareWarningPropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the test weight uncompensated weight on the grain analysis module.
        /// </summary>
        public double TestWeightUncompensatedWeight
        {
            get
            {
                return GetPropertyValue<double>(TestWeightUncompensatedWeightPropertyName);
            }

            internal set
            {
                SetPropertyValue(TestWeightUncompensatedWeightPropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the test weight weight on the grain analysis module.
        /// </summary>
        public double TestWeightWeight
        {
            get
            {
                return GetPropertyValue<double>(TestWeightWeightPropertyName);
            }

            internal set
            {
                SetPropertyValue(TestWeightWeightPropertyName, value);
            }
        }

        /// <summary> Gets or sets the value of the tare check property, only used produce dependency. </summary>
        public double TestWeightTareCheck
        {
            get
            {
                return GetPropertyValue(() => TestWeightTareCheck);
            }

            internal set
            {
                SetPropertyValue(() => TestWeightTareCheck, value);
            }
        }

        /// <summary> Raw sensor data  </summary>
        public RawDspData RawData
        {
            get
            {
                return GetPropertyValue(() => RawData);
            }

            internal set
            {
                SetPropertyValue(() => RawData, value);
            }
        }

        /// <summary>
        /// The name is taken from the property expression, so it follows any rename of
        /// TestWeightTareCheck.
        /// </summary>
        public string TestWeightTareCheckPropertyName
        {
            get
            {
                return GetPropertyName(() => TestWeightTareCheck);
            }
        }

        #endregion

        public virtual IDeviceCommandResult RetrieveDspFirmwareVersion(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.RetrieveDspFirmwareVersion(callback);
        }

        public virtual IDeviceCommandResult RetrieveM2FirmwareVersion(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.RetrieveM2FirmwareVersion(callback);
        }

        public virtual IDeviceCommandResult RetrieveTestWeightSettings(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.RetrieveTestWeightSettings(callback);
        }

        /// <summary> Check the status of the test weight tare. </summary>
        /// <remarks>
        /// Immediately after a successful weight, frame voltage, or tare check
        /// voltage request, this method inspects these values to determine if
        /// the test weight system is in tare.
        /// <para>This is a synchronous method.</para>
        /// </remarks>
        /// <returns> A <see cref="IDeviceCommandResult"/> to determine if the command succeeded. </returns>
        public IDeviceCommandResult CheckTestWeightTare(DeviceCommandCallback callback = null)
        {
            // Tare checks, weighs and tares all pass the same WeighTime to the executor.
            return CommandExecutor.CheckTestWeightTare(WeighTime, callback);
        }

        /// <summary> Disables the weight streaming. </summary>
        public IDeviceCommandResult DisableWeightStreaming(DeviceCommandCallback callback = null)
        {
            // Sending 0 for both the enable flag and the rate turns streaming off.
            return CommandExecutor.ConfigureStreaming(0, 0, callback);
        }

        /// <summary> Enables the weight streaming. </summary>
        /// <param name="rate">     The rate. </param>
        /// <param name="callback"> The callback. </param>
        /// <returns> An IDeviceCommandResult. </returns>
        public IDeviceCommandResult EnableWeightStreaming(DspStreamingRate rate, DeviceCommandCallback callback = null)
        {
            // Maps the enum to the rate in hertz sent to the device. For example, TenHertz becomes
            // 10 and TwentyHertz becomes 20.
            byte value;
            switch (rate)
            {
                case DspStreamingRate.OneHertz:
                    value = 1;
                    break;
                case DspStreamingRate.TwoHertz:
                    value = 2;
                    break;
                case DspStreamingRate.ThreeHertz:
                    value = 3;
                    break;
                case DspStreamingRate.FourHertz:
                    value = 4;
                    break;
                case DspStreamingRate.FiveHertz:
                    value = 5;
                    break;
                case DspStreamingRate.TenHertz:
                    value = 10;
                    break;
                case DspStreamingRate.TwentyHertz:
                    value = 20;
                    break;
                // Any value not listed above throws before a command is sent.
                default:
                    throw new ArgumentOutOfRangeException("rate");
            }

            // The first argument of 1 turns streaming on at the chosen rate.
            // DisableWeightStreaming sends 0 for both arguments.
            return CommandExecutor.ConfigureStreaming(1, value, callback);
        }

        public IDeviceCommandResult ResetTestWeightSettings(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.ResetTestWeightSettings(callback);
        }

        /// <summary> Retrieve test weight data. </summary>
        /// <returns> A <see cref="IDeviceCommandResult"/>. </returns>
        /// <remarks>
        /// <para>This is a synchronous method.</para>
        /// </remarks>
        public IDeviceCommandResult RetrieveTestWeightData(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.RetrieveTestWeight(WeighTime, callback);
        }

        /// <summary>
        /// Starts the update of the dsp firmware.
        /// </summary>
        /// <param name="firmware">
        /// The complete firmware to use for the update.
        /// </param>
        /// <exception cref="FirmwareUpdateException">
        /// The connection to the underlying module is not available.
        /// </exception>
        public void StartDspFirmwareUpdate(DspFirmware firmware)
        {
            if (firmware == null)
            {
                throw new ArgumentNullException("firmware");
            }

            if (!ConnectionAvailable)
            {
                throw new FirmwareUpdateException("There is not an available connection to the module.");
            }

            // The same lock guards both updaters and the single FirmwareUpdateInProgress flag, so
            // the start, stop and reply paths never interleave.
            lock (_dspLock)
            {
                // Unsubscribes and disposes any earlier DSP updater so it cannot raise status
                // events for this module. This also clears the shared flag, which is set again
                // just below.
                CleanUpDspFirmwareUpdater();

                _dspFirmwareUpdater =
                    new RomFirmwareUpdater<DspFirmware>(frame => CommandExecutor.UpdateDspFirmware(frame), firmware,
                        Logger);
                _dspFirmwareUpdater.UpdateStatusChanged += WhenFirmwareUpdateStatusChanges;

                // The reply and error handlers drop frames while this flag is false, so it must be
                // set before StartUpdate sends the first frame.
                FirmwareUpdateInProgress = true;
                _dspFirmwareUpdater.StartUpdate();
            }
        }

        /// <summary>
        /// Starts the update of the m2 firmware.
        /// </summary>
        /// <param name="firmware">
        /// The complete firmware to use for the update.
        /// </param>
        /// <exception cref="FirmwareUpdateException">
        /// The connection to the underlying module is not available.
        /// </exception>
        public void StartM2FirmwareUpdate(M2Firmware firmware)
        {
            if (firmware == null)
            {
                throw new ArgumentNullException("firmware");
            }

            if (!ConnectionAvailable)
            {
                throw new FirmwareUpdateException("There is not an available connection to the module.");
            }

            lock (_dspLock)
            {
                // Unsubscribes and disposes any earlier M2 updater so it cannot raise status
                // events for this module. This also clears the shared flag, which is set again
                // just below.
                CleanUpM2FirmwareUpdater();

                _m2FirmwareUpdater =
                    new RomFirmwareUpdater<M2Firmware>(frame => CommandExecutor.UpdateM2Firmware(frame), firmware,
                        Logger);
                _m2FirmwareUpdater.UpdateStatusChanged += WhenFirmwareUpdateStatusChanges;

                // The reply and error handlers drop frames while this flag is false, so it must be
                // set before StartUpdate sends the first frame.
                FirmwareUpdateInProgress = true;
                _m2FirmwareUpdater.StartUpdate();
            }
        }

        /// <summary>
        /// Stops the update of the dsp firmware.
        /// </summary>
        public void StopDspFirmwareUpdate()
        {
            lock (_dspLock)
            {
                // FirmwareUpdateInProgress is one flag for both images, so this is a no-op when no
                // update of either kind is running.
                if (!FirmwareUpdateInProgress)
                {
                    return;
                }

                if (_dspFirmwareUpdater != null)
                {
                    _dspFirmwareUpdater.Dispose();
                    _dspFirmwareUpdater = null;
                }

                FirmwareUpdateInProgress = _m2FirmwareUpdater != null;
            }
        }

        /// <summary>
        /// Stops the update of the m2 firmware.
        /// </summary>
        public void StopM2FirmwareUpdate()
        {
            lock (_dspLock)
            {
                // FirmwareUpdateInProgress is one flag for both images, so this is a no-op when no
                // update of either kind is running.
                if (!FirmwareUpdateInProgress)
                {
                    return;
                }

                if (_m2FirmwareUpdater != null)
                {
                    _m2FirmwareUpdater.Dispose();
                    _m2FirmwareUpdater = null;
                }

                FirmwareUpdateInProgress = _dspFirmwareUpdater != null;
            }
        }

        /// <summary>
        /// Stores test weight settings to the DSP.
        /// </summary>
        /// <returns>
        /// A IDeviceCommandResult object.
        /// </returns>
        public IDeviceCommandResult StoreTestWeightSettings(DeviceCommandCallback callback = null)
        {
            // Takes a snapshot of the current property values at the moment of the call and sends
            // it to the device.
            var settings = DspSettings.GetSettingsFromModule(this);
            return CommandExecutor.StoreTestWeightSettings(settings, callback);
        }

        /// <summary>
        /// Tare test weight.
        /// </summary>
        /// <returns>
        /// A <see cref="IDeviceCommandResult" />
        /// </returns>
        /// <remarks>
        /// <para>This is a synchronous method.</para>
        /// </remarks>
        public IDeviceCommandResult TareTestWeight(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.TareTestWeight(WeighTime, callback);
        }

        internal IDeviceCommandResult AcquireSmartTestWeight(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.StartSmartTestWeightWeigh(WeighTime, callback);
        }

        internal IDeviceCommandResult AcquireSmartWeight(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.StartSmartWeightWeigh(WeighTime, callback);
        }

        /// <summary>
        /// Requests for the raw data supported by the dsp.
        /// </summary>
        /// <returns>
        /// An object of type IDeviceCommandResult.
        /// </returns>
        /// <remarks>
        /// <para>This is a synchronous method.</para>
        /// </remarks>
        public IDeviceCommandResult RetrieveRawDspData(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.RetrieveRawDspData(callback);
        }

        /// <summary>
        /// Handles any update errors received from the underlying communications.
        /// </summary>
        /// <param name="exception">
        /// The error that has occurred.
        /// </param>
        internal void HandleDspFirmwareUpdateError(Exception exception)
        {
            lock (_dspLock)
            {
                // The error is ignored when there is no DSP updater or when the update has already
                // been stopped or ended.
                if (_dspFirmwareUpdater == null || !FirmwareUpdateInProgress)
                {
                    return;
                }

                _dspFirmwareUpdater.ProcessError(exception);
            }
        }

        /// <summary>
        /// Handles any update responses received from the underlying communications.
        /// </summary>
        /// <param name="data">
        /// The frame that has been received.
        /// </param>
        /// <returns>
        /// True if the response was valid for this module.
        /// </returns>
        internal bool HandleDspFirmwareUpdateReply(byte[] data)
        {
            lock (_dspLock)
            {
                // Returning false tells the caller the reply did not belong to an active DSP
                // update.
                if (_dspFirmwareUpdater == null || !FirmwareUpdateInProgress)
                {
                    return false;
                }

                _dspFirmwareUpdater.ProcessReply(data);
                return true;
            }
        }

        /// <summary>
        /// Handles any update errors received from the underlying communications.
        /// </summary>
        /// <param name="exception">
        /// The error that has occurred.
        /// </param>
        internal void HandleM2FirmwareUpdateError(Exception exception)
        {
            lock (_dspLock)
            {
                // The error is ignored when there is no M2 updater or when the update has already
                // been stopped or ended.
                if (_m2FirmwareUpdater == null || !FirmwareUpdateInProgress)
                {
                    return;
                }

                _m2FirmwareUpdater.ProcessError(exception);
            }
        }

        /// <summary>
        /// Handles any update responses received from the underlying communications.
        /// </summary>
        /// <param name="data">
        /// The frame that has been received.
        /// </param>
        /// <returns>
        /// True if the response was valid for this module.
        /// </returns>
        internal bool HandleM2FirmwareUpdateReply(byte[] data)
        {
            lock (_dspLock)
            {
                // Returning false tells the caller the reply did not belong to an active M2
                // update.
                if (_m2FirmwareUpdater == null || !FirmwareUpdateInProgress)
                {
                    return false;
                }

                _m2FirmwareUpdater.ProcessReply(data);
                return true;
            }
        }

        internal IDeviceCommandResult RetrieveSmartTestWeight(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.RetrieveSmartTestWeight(callback);
        }

        internal IDeviceCommandResult RetrieveSmartWeight(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.RetrieveSmartWeight(callback);
        }

        /// <summary>
        /// Cleans up the dsp firmware updater object.
        /// </summary>
        private void CleanUpDspFirmwareUpdater()
        {
            if (_dspFirmwareUpdater != null)
            {
                _dspFirmwareUpdater.UpdateStatusChanged -= WhenFirmwareUpdateStatusChanges;
                _dspFirmwareUpdater.Dispose();
                _dspFirmwareUpdater = null;
            }

            FirmwareUpdateInProgress = false;
        }

        /// <summary>
        /// Cleans up the m2 firmware updater object.
        /// </summary>
        private void CleanUpM2FirmwareUpdater()
        {
            if (_m2FirmwareUpdater != null)
            {
                _m2FirmwareUpdater.UpdateStatusChanged -= WhenFirmwareUpdateStatusChanges;
                _m2FirmwareUpdater.Dispose();
                _m2FirmwareUpdater = null;
            }

            FirmwareUpdateInProgress = false;
        }

        private void RegisterDspProperties()
        {
            // Streaming is enabled on the poller before any property is registered.
            WeightPoller.EnableStreaming(this);

            // Accepts any value within the single-precision float range.
            var dspDecimalValidator = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue);
            var dspDecimalFormatter1 = new DecimalValueFormatter(4, 3) {ShowTrailingZeroes = true};
            var dspDecimalValidator2 = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue);

            var dspDecimalFormatter2 = new DecimalValueFormatter(4, 3) {ShowTrailingZeroes = true};
            var dspDecimalFormatter3 = new DecimalValueFormatter(4, 3);
            var dspDecimalValidator3 = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue);
            var dspOneDecimalFormatter = new DecimalValueFormatter(2, 1) {ShowTrailingZeroes = true};

            var dspUnits = new DevicePropertyUnits(Unit.Millivolts, Unit.Volts, Unit.Volts);
            var dspUnits2 = new DevicePropertyUnits(Unit.Celcius, Unit.Celcius, Unit.Farenheit);

            // A single poller is shared by the diagnostic test weight properties, and each poll
            // calls RetrieveTestWeightData.
            var testWeightPoller = new CommandDevicePropertyPoller((() => RetrieveTestWeightData(null)), "DSP Test Weight");

            // Test weight
            var testWeightPropertyRegistration =
                RegisterProperty<double>(TestWeightPropertyName, "TestWeight",
                    new DevicePropertyMetadata(Resource.TestWeight),
                    new DevicePropertyValueMetadata(GrainGageDataUnits.TestWeightDataSourceValidator,
                        GrainGageDataUnits.TestWeightDataSourceFormatter, () => RetrieveTestWeightData(null),
                        GrainGageDataUnits.TestWeightDataSourceUnits))
                    .AsDataSource().AsDiagnostic(testWeightPoller, ReservedPropertyGroupings.TestWeightGroupings);

            // Advanced test weight metadata
            RegisterProperty(() => TestWeightTareCheck, new DevicePropertyMetadata(Resource.TestWeightTareCheck),
                new DevicePropertyValueMetadata(GrainGageDataUnits.TestWeightDataSourceValidator,
                    GrainGageDataUnits.TestWeightDataSourceFormatter, GrainGageDataUnits.TestWeightDataSourceUnits))
                .AsDependency(testWeightPropertyRegistration)
                .AsDiagnostic(ReservedPropertyGroupings.TestWeightGroupings);
            // Marked as a dependency of the test weight registration.
            RegisterProperty<double>(TestWeightWeightPropertyName, TestWeightWeightPropertyName,
                new DevicePropertyMetadata(Resource.TestWeightWeight),
                new DevicePropertyValueMetadata(GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter, () => RetrieveTestWeightData(null),
                    GrainGageDataUnits.WeightDataSourceUnits))
                .AsDiagnostic(testWeightPoller, ReservedPropertyGroupings.TestWeightGroupings).AsDependency(testWeightPropertyRegistration);
            RegisterProperty<double>(TestWeightUncompensatedWeightPropertyName, TestWeightUncompensatedWeightPropertyName,
                new DevicePropertyMetadata(Resource.UncompensatedTestWeightWeight, true),
                new DevicePropertyValueMetadata(GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter, () => RetrieveTestWeightData(null),
                    GrainGageDataUnits.WeightDataSourceUnits))
                .AsDiagnostic(testWeightPoller, ReservedPropertyGroupings.TestWeightCategory).AsDependency(testWeightPropertyRegistration);
            RegisterProperty<double>(TestWeightLoadCellVoltagePropertyName, TestWeightLoadCellVoltagePropertyName,
                new DevicePropertyMetadata(Resource.TestWeightLoadCellVoltage),
                new DevicePropertyValueMetadata(dspDecimalValidator, dspDecimalFormatter1,
                    () => RetrieveTestWeightData(null), new DevicePropertyUnits(Unit.Millivolts)))
                .AsDiagnostic(testWeightPoller, ReservedPropertyGroupings.TestWeightGroupings).AsDependency(testWeightPropertyRegistration);
            // Unlike its neighbours, this property has no retrieve delegate and is not a
            // dependency of test weight.
            RegisterProperty<double>(TestWeightLoadCellTareVoltagePropertyName, TestWeightLoadCellTareVoltagePropertyName,
                new DevicePropertyMetadata(Resource.TestWeightLoadCellTareVoltage, true),
                new DevicePropertyValueMetadata(dspDecimalValidator, dspDecimalFormatter1,
                    new DevicePropertyUnits(Unit.Millivolts)))
                .AsDiagnostic(testWeightPoller, ReservedPropertyGroupings.TestWeightCategory);
            RegisterProperty<double>(TestWeightSlopeAndMotionVoltagePropertyName, "TestWeightSlopeAndMotionVoltage",
                new DevicePropertyMetadata(Resource.TestWeightSlopeAndMotionVoltage, true),
                new DevicePropertyValueMetadata(dspDecimalValidator, dspDecimalFormatter1,
                    () => RetrieveTestWeightData(null), dspUnits))
                .AsDiagnostic(testWeightPoller, ReservedPropertyGroupings.TestWeightGroupings).AsDependency(testWeightPropertyRegistration);
            RegisterProperty<double>(TestWeightQPropertyName, TestWeightQPropertyName,
                new DevicePropertyMetadata(Resource.TestWeightQPropertyName),
                new DevicePropertyValueMetadata(dspDecimalValidator2, dspDecimalFormatter2,
                    () => RetrieveTestWeightData(null), new DevicePropertyUnits(Unit.QValue)))
                .AsDiagnostic(testWeightPoller, ReservedPropertyGroupings.TestWeightCategory).AsDependency(testWeightPropertyRegistration);
            // This property has no retrieve delegate, no poller and no dependency.
            RegisterProperty<double>(TestWeightQTarePropertyName,
                new DevicePropertyMetadata(Resource.TestWeightQTarePropertyName, true),
                new DevicePropertyValueMetadata(dspDecimalValidator2, dspDecimalFormatter1))
                .AsDiagnostic(ReservedPropertyGroupings.TestWeightCategory);
            RegisterProperty<double>(TestWeightBoardTemperaturePropertyName, TestWeightBoardTemperaturePropertyName,
                new DevicePropertyMetadata(Resource.TestWeightBoardTemperature, true),
                new DevicePropertyValueMetadata(dspDecimalValidator3, dspOneDecimalFormatter,
                    () => RetrieveTestWeightData(null), dspUnits2))
                .AsDiagnostic(testWeightPoller, ReservedPropertyGroupings.TestWeightCategory).AsDependency(testWeightPropertyRegistration);
            RegisterProperty<double>(TestWeightAccelerometerTemperaturePropertyName,
                TestWeightAccelerometerTemperaturePropertyName,
                new DevicePropertyMetadata(Resource.TestWeightAccelerometerTemperaturePropertyName, true),
                new DevicePropertyValueMetadata(dspDecimalValidator3, dspOneDecimalFormatter,
                    () => RetrieveTestWeightData(null), dspUnits2))
                .AsDiagnostic(testWeightPoller, ReservedPropertyGroupings.TestWeightCategory).AsDependency(testWeightPropertyRegistration);
            RegisterProperty<double>(TestWeightSystemVoltagePropertyName, "TestWeightSystemVoltage",
                new DevicePropertyMetadata(Resource.TestWeightSupplyVoltage, true),
                new DevicePropertyValueMetadata(dspDecimalValidator, dspDecimalFormatter1,
                    () => RetrieveTestWeightData(null), new DevicePropertyUnits(Unit.Volts)))
                .AsDiagnostic(testWeightPoller, ReservedPropertyGroupings.TestWeightCategory).AsDependency(testWeightPropertyRegistration);
            RegisterProperty<double>(TestWeightFiveVoltSupplyVoltagePropertyName, TestWeightFiveVoltSupplyVoltagePropertyName,
                new DevicePropertyMetadata(Resource.TestWeight5VoltSupplyVoltage, true),
                new DevicePropertyValueMetadata(dspDecimalValidator, dspDecimalFormatter1,
                    () => RetrieveTestWeightData(null), new DevicePropertyUnits(Unit.Volts)))
                .AsDiagnostic(testWeightPoller, ReservedPropertyGroupings.TestWeightCategory).AsDependency(testWeightPropertyRegistration);
            // Settings are read back through RetrieveTestWeightSettings, not the weight data
            // request. The cup volume is accepted from 0 to 10000.
            RegisterProperty<double>(TestWeightCupVolumePropertyName, TestWeightCupVolumePropertyName,
                new DevicePropertyMetadata(Resource.CupSampleVolume,
                    Resource.Volume_of_the_cup_used_for_test_weight_calculation__Value_can_be_adjusted_or_generated_from_Volume_wizard_,
                    true),
                new DevicePropertyValueMetadata(new DecimalPropertyValueValidator(0, 10000), dspDecimalFormatter3,
                    () => RetrieveTestWeightSettings(null),
                    new DevicePropertyUnits(Unit.CubicCentimeters, Unit.CubicCentimeters, Unit.CubicInches)))
                .AsSetting(ReservedPropertyGroupings.TestWeightSensorGrouping);
            RegisterProperty<double>(TestWeightLoadCellCoefficientPropertyName, TestWeightLoadCellCoefficientPropertyName,
                new DevicePropertyMetadata(Resource.WeightConversionMultiplier,
                    Resource.Coefficient_used_to_calculate_raw_weight_from_the_weigh_cup_load_cell__Generated_by_weigh_cup_wizard__May_be_edited_if_required_,
                    true), new DevicePropertyValueMetadata(dspDecimalValidator, dspDecimalFormatter3,
                    () => RetrieveTestWeightSettings(null)))
                .AsSetting(ReservedPropertyGroupings.TestWeightSensorGrouping);
            // This property is registered without AsSetting, unlike the other values read through
            // RetrieveTestWeightSettings.
            RegisterProperty<bool>(TestWeightSlopeAndMotionCompensationEnabledPropertyName,
                TestWeightSlopeAndMotionCompensationEnabledPropertyName,
                new DevicePropertyMetadata(Resource.AnalogSlopeAndMotionCompensationPropertyDisplayName,
                    Resource.When_enabled__increases_data_accuracy_by_compensating_for_combine_vibrations_or_when_harvesting_on_slopes__Click_slider_to_enable_disable_,
                    true), new DevicePropertyValueMetadata(new YesNoBooleanFormatter(),
                    () => RetrieveTestWeightSettings(null)));
            // The tare warning margin is accepted from 300 to 5000.
            var dspTwoDecimalValidator = new DecimalPropertyValueValidator(300d, 5000d);
            var dspTwoVariableFormatter = new DecimalValueFormatter(3, 2) {UseSignificantFigures = true};
            RegisterProperty<double>(TestWeightTareWarningPropertyName, TestWeightTareWarningPropertyName,
                new DevicePropertyMetadata(Resource.TestWeightTareWarning,
                    Resource.Margin_of_error_before_test_weight_tare_warning_is_issued_, true),
                new DevicePropertyValueMetadata(dspTwoDecimalValidator, dspTwoVariableFormatter,
                    () => RetrieveTestWeightSettings(null),
                    new DevicePropertyUnits(Unit.GramsPerHectoliter, Unit.KilogramsPerHectoliter,
                        Unit.PoundsPerBushel))).AsSetting(ReservedPropertyGroupings.TestWeightSensorGrouping);

            // DSP Streaming Settings
            RegisterProperty<DspStreamingRate>(DiagnosticsWeightStreamingRatePropertyName,
                new DevicePropertyMetadata(Resource.Diagnostic_Weight_Streaming_Rate,
                    Resource.Collect_Diagnostic_Weight_at_a_selected_rate, true),
                new DevicePropertyValueMetadata(new DspStreamingRatePickListFormatter())).AsSetting(ReservedPropertyGroupings.WeightSensorGrouping).ValueReceived += WhenDiagnosticStreamingRateChanges;
            RegisterProperty<DspStreamingRate>(CollectionWeightStreamingRatePropertyName,
                new DevicePropertyMetadata(Resource.Collection_Weight_Streaming_Rate,
                    Resource.Collect_Weight_at_a_selected_rate, true),
                new DevicePropertyValueMetadata(new DspStreamingRatePickListFormatter())).AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);

            // DSP Info
            var category = new DevicePropertyGrouping(HM800Module.InfoKey, ModuleName)
            {CategoryDisplayName = Resource.Info};

            RegisterProperty<Version>(DspFirmwareVersionPropertyName, "DspFirmwareVersion",
                new DevicePropertyMetadata(Resource.DSPFirmwareVersion),
                new DevicePropertyValueMetadata(() => RetrieveDspFirmwareVersion(null))).AsInfo(category);
            RegisterProperty<Version>(M2FirmwareVersionPropertyName, M2FirmwareVersionPropertyName,
                new DevicePropertyMetadata(Resource.M2FirmwareVersion),
                new DevicePropertyValueMetadata(() => RetrieveM2FirmwareVersion(null))).AsInfo(category);

            // DSP Test Weight Calibration Settings
            RegisterProperty<double>(TestWeightCalibrationWeightPropertyName,
                new DevicePropertyMetadata(Resource.CalibrationWeightPropertyDisplayName),
                new DevicePropertyValueMetadata(new DecimalPropertyValueValidator(0, 65535), new DecimalValueFormatter(6, 2),
                    new DevicePropertyUnits(Unit.Grams, Unit.Kilograms, Unit.Pounds)));

            // Raw data has no validator, formatter or retrieve delegate. It changes only through
            // the internal setter.
            RegisterProperty<RawDspData>(RawDataPropertyName, new DevicePropertyMetadata("Raw Data"), new DevicePropertyValueMetadata()); 
        }

        /// <summary>
        /// Only the diagnostics rate drives the weight poller; the collection rate registration has
        /// no handler attached. The cast assumes the received value is a DspStreamingRate, and any
        /// other type throws InvalidCastException.
        /// </summary>
        private void WhenDiagnosticStreamingRateChanges(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            WeightPoller.StreamingRate = (DspStreamingRate)e.Value;
        }

        /// <summary>
        /// Ending and Aborted are the terminal states. The shared in-progress flag is cleared
        /// before the event is raised, so listeners already see the update as finished and can
        /// start another. Every other status is only forwarded.
        /// </summary>
        private void WhenFirmwareUpdateStatusChanges(object sender, FirmwareUpdateStatusChangedEventArgs e)
        {
            if (e.Status == FirmwareUpdateStatus.Ending || e.Status == FirmwareUpdateStatus.Aborted)
            {
                // Without this, the reply and error handlers would keep routing frames to an
                // updater that has stopped.
                FirmwareUpdateInProgress = false;
                RaiseFirmwareUpdateStatusChanged(e);
            }
            else
            {
                RaiseFirmwareUpdateStatusChanged(e);
            }
        }

        public IList<IActuator> Actuators
        {
            // Returns a new array on each call, so callers cannot change the internal list.
            get { return _actuators.Cast<IActuator>().ToArray(); }
        }
    }
}
