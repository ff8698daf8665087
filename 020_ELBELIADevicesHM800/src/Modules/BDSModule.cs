using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.HM800.Commands.Handlers;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.Properties;
using JS.Common.Units;

namespace ELBELIA.Devices.HM800.Modules {
    /// <summary>
    ///     Represents a module that is able to communicate with a Bulk Density sensor and its actuators.
    /// </summary>
    public class BDSModule : HM800Module, IActuatorProvider {
        /// <summary>
        ///     The name of the <see cref="AccelerometerTemperature" /> property.
        /// </summary>
        public const string AccelerometerTemperaturePropertyName = "BDSAccelerometerTemperature";

        /// <summary>
        ///     The name of the <see cref="BoardTemperature" /> property.
        /// </summary>
        public const string BoardTemperaturePropertyName = "BDSBoardTemperature";

        /// <summary>
        ///     The name of the <see cref="CalibrationWeight" /> property.
        /// </summary>
        public const string CalibrationWeightPropertyName = "BDSCalibrationWeight";

        /// <summary>
        ///     The name of the <see cref="CupVibrationCyclePeriod" /> property.
        /// </summary>
        public const string CupVibrationCyclePeriodPropertyName = "BDSCupVibrationCyclePeriod";

        /// <summary>
        ///     The name of the <see cref="CupVibrationDuration" /> property.
        /// </summary>
        public const string CupVibrationDurationPropertyName = "BDSCupVibrationDuration";

        /// <summary>
        ///     The name of the <see cref="CupVolume" /> property.
        /// </summary>
        public const string CupVolumePropertyName = "BDSCupVolume";

        /// <summary>
        ///     The name of the <see cref="DumpReturnDelay" /> property.
        /// </summary>
        public const string DumpReturnDelayPropertyName = "BDSDumpReturnDelay";

        /// <summary>
        ///     The name of the <see cref="FiveVoltSupplyVoltage" /> property.
        /// </summary>
        public const string FiveVoltSupplyVoltagePropertyName = "BDSFiveVoltSupplyVoltage";

        /// <summary>
        ///     The name of the <see cref="LoadCellCoefficient" /> property.
        /// </summary>
        public const string LoadCellCoefficientPropertyName = "BDSLoadCellCoefficient";

        /// <summary>
        ///     The name of the <see cref="LoadCellTareVoltage" /> property.
        /// </summary>
        public const string LoadCellTareVoltagePropertyName = "BDSLoadCellTareVoltage";

        /// <summary>
        ///     The name of the <see cref="LoadCellVoltage" /> property.
        /// </summary>
        public const string LoadCellVoltagePropertyName = "BDSLoadCellVoltage";

        /// <summary>
        ///     The name of the <see cref="Q" /> property.
        /// </summary>
        public const string QPropertyName = "BDSQ";

        /// <summary>
        ///     The name of the <see cref="SettleTime" /> property.
        /// </summary>
        public const string SettleTimePropertyName = "BDSSettleTime";

        /// <summary>
        ///     The name of the <see cref="SlopeAndMotion1GVoltage" /> property.
        /// </summary>
        public const string SlopeAndMotion1GVoltagePropertyName = "BDSSlopeAndMotion1GVoltage";

        /// <summary>
        ///     The name of the <see cref="SlopeAndMotionCompensationEnabled" /> property.
        /// </summary>
        public const string SlopeAndMotionCompensationEnabledPropertyName = "BDSSlopeAndMotionCompensationEnabled";

        /// <summary>
        ///     The name of the <see cref="SlopeAndMotionVoltage" /> property.
        /// </summary>
        public const string SlopeAndMotionVoltagePropertyName = "BDSSlopeAndMotionVoltage";

        /// <summary>
        ///     The name of the <see cref="SystemVoltage" /> property.
        /// </summary>
        public const string SystemVoltagePropertyName = "BDSSystemVoltage";

        /// <summary>
        ///     The name of the <see cref="TestWeight" /> property.
        /// </summary>
        public const string TestWeightPropertyName = "BDSTestWeight";

        /// <summary>
        ///     The name of the <see cref="TestWeightTareWarning" /> property.
        /// </summary>
        public const string TestWeightTareWarningPropertyName = "BDSTestWeightTareWarning";

        /// <summary>
        ///     The name of the <see cref="UncompensatedWeight" /> property.
        /// </summary>
        public const string UncompensatedWeightPropertyName = "UncompensatedBDSWeight";

        /// <summary>
        ///     The name of the <see cref="WeighTime" /> property.
        /// </summary>
        public const string WeighTimePropertyName = "BDSWeighTime";

        /// <summary>
        ///     The name of the <see cref="Weight" /> property.
        /// </summary>
        public const string WeightPropertyName = "BDSWeight";

        /// <summary>
        ///     The name of the <see cref="WiperReturnDelay" /> property.
        /// </summary>
        public const string WiperReturnDelayPropertyName = "BDSWiperReturnDelay";

        /// <summary>
        ///     The name of the <see cref="WiperStartDelay" /> property.
        /// </summary>
        public const string WiperStartDelayPropertyName = "BDSWiperStartDelay";

        /// <summary>
        /// Only the weigh-time bounds are used in this file; they feed the WeighTime validator,
        /// giving a range of 200 to 2000 inclusive of the validator's own rules.
        /// </summary>
        private const int MinimumTestWeightPollThrottle = 100;
        private const int WeighTimeHigh = 2000;
        private const int WeighTimeLow = 200;

        private BDSCupActuator? _cupActuator;

        private BDSWiperActuator? _wiperActuator;

        /// <summary>
        ///     Initializes a new instance of the <see cref="BDSModule" /> class.
        /// </summary>
        /// <param name="bdsCommandExecutor">The command executor for executing commands.</param>
        /// <param name="logger">The logger that this module will use to log information to.</param>
        public BDSModule(BDSCommandExecutor bdsCommandExecutor, IDeviceLogger logger)
            : base(bdsCommandExecutor, logger) {
            // The executor is captured before anything else because ModuleName, the actuators and
            // every Retrieve or Tare call read CommandExecutor.
            CommandExecutor = bdsCommandExecutor;

            WeightCalibrator = new BDSWeightCalibrator(bdsCommandExecutor, logger);

            // Each actuator gets its own BDSActuatorCommandExecutor, but both share the module's
            // command set, address and name, so actuator commands go to the same bus address as
            // this module.
            WiperActuator = new BDSWiperActuator(
                new BDSActuatorCommandExecutor(
                    bdsCommandExecutor.BDSCommands, bdsCommandExecutor.ModuleAddress, bdsCommandExecutor.ModuleName,
                    logger), logger);

            WiperActuator.SetActuatorName(Resource.Wiper);

            CupActuator = new BDSCupActuator(
                new BDSActuatorCommandExecutor(
                    bdsCommandExecutor.BDSCommands, bdsCommandExecutor.ModuleAddress, bdsCommandExecutor.ModuleName,
                    logger), logger);

            CupActuator.SetActuatorName(Resource.Cup);

            // Properties must be registered after both actuators are assigned, because the
            // SettleTime and DumpReturnDelay handlers write into the actuators. Registration must
            // also come before the reply handlers below, since those handlers write readings into
            // these properties.
            RegisterProperties();

            // The store command snapshots the module's current property values through
            // BDSSettings, so whatever is set on this instance at call time is what gets sent to
            // the sensor.
            RegisterStoreSettingCommand(StoreSettings);
            // The refresh command ignores any callback and always runs synchronously, because null
            // is passed as the callback.
            RegisterRefreshSettingCommand(() => RetrieveSettings(null));


            // Register module-specific reply handlers.
            CommandExecutor.RegisterReplyHandler(
                Commands.BDSCommandIds.Calibrate, new BDSCalibrationCommandHandler(WeightCalibrator));

            // Reply codes 106, 118 and 120 all route to BDSSettingsCommandHandler, each with a
            // different first argument (26, 29 and 28). Each settings reply code must stay paired
            // with its own value.
            CommandExecutor.RegisterReplyHandler(
                Commands.BDSCommandIds.DataRequest, new BDSDataRequestCommandHandler(this));

            CommandExecutor.RegisterReplyHandler(
                Commands.BDSCommandIds.CheckTare, new BDSCheckTareCommandHandler(this));

            CommandExecutor.RegisterReplyHandler(
                Commands.BDSCommandIds.TareLoadCell, new BDSTareLoadCellCommandHandler(this));

            CommandExecutor.RegisterReplyHandler(
                Commands.BDSCommandIds.ResetSetup, new BDSSettingsCommandHandler(BDSPackets.Commands.SettingsApply, this));

            CommandExecutor.RegisterReplyHandler(
                Commands.BDSCommandIds.PutSetup, new BDSSettingsCommandHandler(BDSPackets.Commands.SettingsStore, this));

            CommandExecutor.RegisterReplyHandler(
                Commands.BDSCommandIds.GetSetup, new BDSSettingsCommandHandler(BDSPackets.Commands.SettingsGet, this));

            // Each actuator reply code maps to exactly one actuator and one direction: 113 opens
            // the cup, 112 closes the cup, 102 opens the wiper and 104 closes the wiper. Swapping
            // a code would report motion on the wrong actuator.
            CommandExecutor.RegisterReplyHandler(
                113,
                new BDSActuatorCommandHandler(CupActuator, ActuationType.Open, this));

            CommandExecutor.RegisterReplyHandler(
                112,
                new BDSActuatorCommandHandler(CupActuator, ActuationType.Close, this));

            CommandExecutor.RegisterReplyHandler(
                102,
                new BDSActuatorCommandHandler(WiperActuator, ActuationType.Open, this));

            CommandExecutor.RegisterReplyHandler(
                104,
                new BDSActuatorCommandHandler(WiperActuator, ActuationType.Close, this));
        }

        /// <summary>
        ///     Called by this module when a tare warning has occurred as a result of combining the results of a check tare of
        ///     the sensor with the <see cref="TestWeightTareWarning" />
        ///     value. This event may not fire for clients of the module until after the check tare operation completed successfully
        ///     that checked for the condition.
        /// </summary>
        public event EventHandler<TareWarningEventArgs> TareWarning = null!;

        /// <summary>
        ///     Gets the actuator that operates the cup of this module.
        /// </summary>
        public BDSCupActuator CupActuator {
            // The null-forgiving operator relies on the constructor always assigning the actuator;
            // the getter never returns null after construction.
            get => _cupActuator!;
            // Before assigning a new actuator, the setter unhooks the old one's CommandFailed
            // event. This means replacing the actuator never leaves a stale subscription behind
            // and never double-reports failures. A null value simply detaches the handler.
            private set {
                if (_cupActuator != null) {
                    _cupActuator.CommandFailed -= OnCommandFailed;
                }

                _cupActuator = value;

                if (_cupActuator != null) {
                    _cupActuator.CommandFailed += OnCommandFailed;
                }
            }
        }

        /// <summary>
        ///     Gets the actuator that operates the wiper of this module.
        /// </summary>
        public BDSWiperActuator WiperActuator {
            get => _wiperActuator!;
            // Uses the same detach-then-attach pattern as CupActuator, so each wiper instance is
            // subscribed at most once.
            private set {
                if (_wiperActuator != null) {
                    _wiperActuator.CommandFailed -= OnCommandFailed;
                }

                _wiperActuator = value;

                if (_wiperActuator != null) {
                    _wiperActuator.CommandFailed += OnCommandFailed;
                }
            }
        }

        /// <summary>
        ///     Gets the name of this module.
        /// </summary>
        public override string ModuleName => CommandExecutor.ModuleName ?? Resource.BDSModuleName;

        /// <summary>
        ///     Gets the AccelerometerTemperature value.
        /// </summary>
        public double AccelerometerTemperature {
            get => GetPropertyValue<double>(AccelerometerTemperaturePropertyName);
            internal set => SetPropertyValue(AccelerometerTemperaturePropertyName, value);
        }

        /// <summary>
        ///     Gets the BoardTemperature value.
        /// </summary>
        public double BoardTemperature {
            get => GetPropertyValue<double>(BoardTemperaturePropertyName);
            internal set => SetPropertyValue(BoardTemperaturePropertyName, value);
        }

        /// <summary>
        ///     Gets or sets the weight value used to calibrate the sensor.
        /// </summary>
        public double CalibrationWeight {
            get => GetPropertyValue<double>(CalibrationWeightPropertyName);
            set => SetPropertyValue(CalibrationWeightPropertyName, value);
        }

        /// <summary>
        ///     Gets or sets the cup vibration wave form cycle period in milliseconds.
        /// </summary>
        public int CupVibrationCyclePeriod {
            get => GetPropertyValue<int>(CupVibrationCyclePeriodPropertyName);
            set => SetPropertyValue(CupVibrationCyclePeriodPropertyName, value);
        }

        /// <summary>
        ///     Gets or sets the duration in milliseconds that the cup actuator should vibrate while opening.
        /// </summary>
        public int CupVibrationDuration {
            get => GetPropertyValue<int>(CupVibrationDurationPropertyName);
            set => SetPropertyValue(CupVibrationDurationPropertyName, value);
        }

        /// <summary>
        ///     Gets or sets the cup sample volume in cubic centimeters.
        /// </summary>
        public double CupVolume {
            get => GetPropertyValue<double>(CupVolumePropertyName);
            set => SetPropertyValue(CupVolumePropertyName, value);
        }

        /// <summary>
        ///     Gets or sets the amount of time in milliseconds that the cup actuator should be open after the cup has been dumped.
        /// </summary>
        public int DumpReturnDelay {
            get => GetPropertyValue<int>(DumpReturnDelayPropertyName);
            set => SetPropertyValue(DumpReturnDelayPropertyName, value);
        }

        /// <summary>
        ///     Gets a value indicating whether the check tare operation should fail if a tare warning is detected as a result of
        ///     the test weight of the check tare being greater than or not equal to the value of the <see cref="TestWeightTareWarning" />
        ///     .
        /// </summary>
        public bool FailTareCommandOnWarning { get; set; }

        /// <summary>
        ///     Gets the FiveVoltSupplyVoltage value.
        /// </summary>
        public double FiveVoltSupplyVoltage {
            get => GetPropertyValue<double>(FiveVoltSupplyVoltagePropertyName);
            internal set => SetPropertyValue(FiveVoltSupplyVoltagePropertyName, value);
        }

        /// <summary>
        ///     Gets a value indicating whether this instance has recorded a tare warning as a result of combining the check tare
        ///     results with the <see cref="ELBELIA.Devices.HM800.Modules.BDSModule.TestWeightTareWarning" /> value.
        /// </summary>
        public bool HasTareWarning { get; internal set; }

        /// <summary>
        ///     Gets or sets the calibration coefficient of conversion of volts to weight value.
        /// </summary>
        public double LoadCellCoefficient {
            get => GetPropertyValue<double>(LoadCellCoefficientPropertyName);
            set => SetPropertyValue(LoadCellCoefficientPropertyName, value);
        }

        /// <summary>
        ///     Gets or sets the value of the voltage of the load cell when its weight is zero.
        /// </summary>
        public double LoadCellTareVoltage {
            get => GetPropertyValue<double>(LoadCellTareVoltagePropertyName);
            set => SetPropertyValue(LoadCellTareVoltagePropertyName, value);
        }

        /// <summary>
        ///     Gets the LoadCellVoltage value.
        /// </summary>
        public double LoadCellVoltage {
            get => GetPropertyValue<double>(LoadCellVoltagePropertyName);
            internal set => SetPropertyValue(LoadCellVoltagePropertyName, value);
        }

        /// <summary>
        ///     Gets the Q value.
        /// </summary>
        public double Q {
            get => GetPropertyValue<double>(QPropertyName);
            internal set => SetPropertyValue(QPropertyName, value);
        }

        /// <summary>
        ///     Gets or sets the amount of time in seconds that the sensor should allow the cup to settle before weighing it.
        /// </summary>
        public int SettleTime {
            get => GetPropertyValue<int>(SettleTimePropertyName);
            set => SetPropertyValue(SettleTimePropertyName, value);
        }

        /// <summary>
        ///     Gets or sets the Slope and Motion 1 G voltage value.
        /// </summary>
        public double SlopeAndMotion1GVoltage {
            get => GetPropertyValue<double>(SlopeAndMotion1GVoltagePropertyName);
            set => SetPropertyValue(SlopeAndMotion1GVoltagePropertyName, value);
        }

        /// <summary>
        ///     Gets or sets a value indicating whether slope and motion compensation is enabled.
        /// </summary>
        public bool SlopeAndMotionCompensationEnabled {
            get => GetPropertyValue<bool>(SlopeAndMotionCompensationEnabledPropertyName);
            set => SetPropertyValue(SlopeAndMotionCompensationEnabledPropertyName, value);
        }

        /// <summary>
        ///     Gets the SlopeAndMotionVoltage value.
        /// </summary>
        public double SlopeAndMotionVoltage {
            get => GetPropertyValue<double>(SlopeAndMotionVoltagePropertyName);
            internal set => SetPropertyValue(SlopeAndMotionVoltagePropertyName, value);
        }

        /// <summary>
        ///     Gets the SystemVoltage value.
        /// </summary>
        public double SystemVoltage {
            get => GetPropertyValue<double>(SystemVoltagePropertyName);
            internal set => SetPropertyValue(SystemVoltagePropertyName, value);
        }

        /// <summary>
        ///     Gets the TestWeight value.
        /// </summary>
        public double TestWeight {
            get => GetPropertyValue<double>(TestWeightPropertyName);
            internal set => SetPropertyValue(TestWeightPropertyName, value);
        }

        /// <summary>
        ///     Gets the TestWeightTareCheck value.
        /// </summary>
        public double TestWeightTareCheck {
            // Unlike its neighbours, this property is keyed by an expression rather than a name
            // constant, and its name is exposed through TestWeightTareCheckPropertyName. Both
            // accessors must keep using the same expression form so that they resolve to the same
            // key.
            get => GetPropertyValue(() => TestWeightTareCheck);
            internal set => SetPropertyValue(() => TestWeightTareCheck, value);
        }

        /// <summary>
        ///     Gets the threshold at which a tare warning is raised when combined with the check tare result.
        /// </summary>
        public double TestWeightTareWarning {
            get => GetPropertyValue<double>(TestWeightTareWarningPropertyName);
            set => SetPropertyValue(TestWeightTareWarningPropertyName, value);
        }

        /// <summary>
        ///     Gets the UncompensatedWeight value.
        /// </summary>
        public double UncompensatedWeight {
            get => GetPropertyValue<double>(UncompensatedWeightPropertyName);
            internal set => SetPropertyValue(UncompensatedWeightPropertyName, value);
        }

        /// <summary>
        ///     Gets or sets the amount of time, in milliseconds, between the cup being fully opened and the cup weighing operation
        ///     completing.
        /// </summary>
        public int WeighTime {
            get => GetPropertyValue<int>(WeighTimePropertyName);
            set => SetPropertyValue(WeighTimePropertyName, value);
        }

        /// <summary>
        ///     Gets the Weight value.
        /// </summary>
        public double Weight {
            get => GetPropertyValue<double>(WeightPropertyName);
            internal set => SetPropertyValue(WeightPropertyName, value);
        }

        /// <summary>
        ///     The <see cref="BDSWeightCalibrator" /> to use to perform the weight calibration.
        /// </summary>
        public BDSWeightCalibrator WeightCalibrator { get; }

        /// <summary>
        ///     Gets or sets the amount of time in milliseconds to return the wiper after the load cell is tared.
        /// </summary>
        public int WiperReturnDelay {
            get => GetPropertyValue<int>(WiperReturnDelayPropertyName);
            set => SetPropertyValue(WiperReturnDelayPropertyName, value);
        }

        /// <summary>
        ///     Gets or sets the amount of time in milliseconds to wait after a sample is weighed before starting the wiper
        ///     movement.
        /// </summary>
        public int WiperStartDelay {
            get => GetPropertyValue<int>(WiperStartDelayPropertyName);
            set => SetPropertyValue(WiperStartDelayPropertyName, value);
        }

        /// <summary>
        ///     Gets the <see cref="Devices.HM800.Commands.Executors.BDSCommandExecutor" /> that is currently managing the serial
        ///     bus communication for this module.
        /// </summary>
        public BDSCommandExecutor CommandExecutor { get; private set; }

        /// <summary>
        ///     Gets the name of the <see cref="TestWeightTareCheck" /> property.
        /// </summary>
        public string TestWeightTareCheckPropertyName => ComponentContainer.GetPropertyName(() => TestWeightTareCheck);

        /// <summary>
        ///     Retrieves the configuration settings on the sensor.
        /// </summary>
        /// <param name="callback">
        ///     Asynchronous <see cref="DeviceCommandCallback" /> to receive notifications of command events.
        ///     Null can be passed for synchronous operations.
        /// </param>
        /// <returns>The result of attempting to retrieve the settings from the device.</returns>
        public virtual IDeviceCommandResult RetrieveSettings(DeviceCommandCallback callback = null) {
            return CommandExecutor.RetrieveSettings(callback);
        }

        /// <summary>
        ///     Performs a check tare operation on the cup.
        /// </summary>
        /// <param name="callback">
        ///     Asynchronous <see cref="DeviceCommandCallback" /> to receive notifications of command events.
        ///     Null can be passed for synchronous operations.
        /// </param>
        /// <returns>The result of attempting to check the tare the device.</returns>
        public IDeviceCommandResult CheckTare(DeviceCommandCallback callback = null) {
            // Tare, CheckTare and RetrieveData all pass the current WeighTime, so a WeighTime
            // changed locally but not yet stored takes effect on the next command's timing.
            // WeighTime is limited to WeighTimeLow to WeighTimeHigh, that is 200 to 2000 ms.
            return CommandExecutor.CheckTare(WeighTime, callback);
        }

        /// <summary>
        ///     Resets all the settings on the sensor to their default values.
        /// </summary>
        /// <param name="callback">
        ///     Asynchronous <see cref="DeviceCommandCallback" /> to receive notifications of command events.
        ///     Null can be passed for synchronous operations.
        /// </param>
        /// <returns>The result of attempting to reset the default settings on the device.</returns>
        public IDeviceCommandResult ResetSettings(DeviceCommandCallback callback = null) {
            return CommandExecutor.ResetSettings(callback);
        }

        /// <summary>
        ///     Retrieves the sensor data for accelerometer temperature, board temperature, test weight, system voltage, 5 volt
        ///     supply voltage, Q, load cell raw voltage, load cell tare voltage, slope and motion compensated voltage, and
        ///     uncompensated weight.
        /// </summary>
        /// <param name="callback">
        ///     Asynchronous <see cref="DeviceCommandCallback" /> to receive notifications of command events.
        ///     Null can be passed for synchronous operations.
        /// </param>
        /// <returns>The result of attempting to retrieve the data from the device.</returns>
        public IDeviceCommandResult RetrieveData(DeviceCommandCallback callback = null) {
            return CommandExecutor.RetrieveData(WeighTime, callback);
        }

        /// <summary>
        ///     Transmits the properties of this instance to the sensor to be used as settings.
        /// </summary>
        /// <param name="callback">
        ///     Asynchronous <see cref="DeviceCommandCallback" /> to receive notifications of command events.
        ///     Null can be passed for synchronous operations.
        /// </param>
        /// <returns>The result of attempting to store the settings on the device.</returns>
        public IDeviceCommandResult StoreSettings(DeviceCommandCallback callback = null) {
            BDSSettings toAssign = BDSSettings.GetSettingsFromModule(this);

            return CommandExecutor.StoreSettings(toAssign, callback);
        }

        /// <summary>
        ///     Performs a tare operation on the cup.
        /// </summary>
        /// <param name="callback">
        ///     Asynchronous <see cref="DeviceCommandCallback" /> to receive notifications of command events.
        ///     Null can be passed for synchronous operations.
        /// </param>
        /// <returns>The result of attempting to tare the device.</returns>
        public IDeviceCommandResult Tare(DeviceCommandCallback callback = null) {
            return CommandExecutor.Tare(WeighTime, callback);
        }

        /// <summary>
        ///     Raises the <see cref="TareWarning" /> event.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        internal void RaiseTareWarning(TareWarningEventArgs args) {
            // The null-conditional invoke handles the case where there are no subscribers.
            // Handlers run on whichever thread calls this method, which is the thread the reply
            // handlers run on.
            TareWarning?.Invoke(this, args);
        }

        /// <summary>
        /// Copies the received DumpReturnDelay into the cup actuator's open-state time, so the
        /// actuator's timing follows whatever value the sensor last reported or the user last set.
        /// The cast to int assumes the received value is boxed as an int, which matches the int
        /// registration of this property; a value of any other boxed type would throw
        /// InvalidCastException here.
        /// </summary>
        private void OnDumpReturnDelayValueReceived(object sender, DevicePropertyValueReceivedEventArgs e) {
            CupActuator.OpenStateTime = (int) e.Value;
        }

        /// <summary>
        /// Copies the received SettleTime into the wiper actuator's open-state time, not the cup's.
        /// The pairing is deliberate in the wiring below: SettleTime feeds the wiper and
        /// DumpReturnDelay feeds the cup. As with the cup handler, the cast requires the value to
        /// arrive boxed as an int.
        /// </summary>
        private void OnSettleTimeValueReceived(object sender, DevicePropertyValueReceivedEventArgs e) {
            WiperActuator.OpenStateTime = (int) e.Value;
        }

        private void RegisterProperties() {
            // Voltage, Q and temperature validators accept the full float range to three decimal
            // places; only their formatters differ. For example, voltage shows 4 integer digits
            // and 3 decimals with trailing zeros, while temperature shows 2 and 1.
            DecimalPropertyValueValidator voltageValidator =
                new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 3);
            DecimalValueFormatter voltageFormatter = new DecimalValueFormatter(4, 3) {ShowTrailingZeroes = true};

            // Raw-weight values, which are used here for CupVolume, must be at least 0.
            DecimalPropertyValueValidator rawWeightValidator = new DecimalPropertyValueValidator(
                0,
                float.MaxValue, 3);
            DecimalValueFormatter rawWeightFormatter = new DecimalValueFormatter(4, 3);

            DecimalPropertyValueValidator qvalueValidator =
                new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 3);
            DecimalValueFormatter qvalueFormatter = new DecimalValueFormatter(4, 3) {ShowTrailingZeroes = true};

            DecimalPropertyValueValidator temperatureValidator =
                new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 3);
            DecimalValueFormatter temperatureFormatter = new DecimalValueFormatter(2, 1) {ShowTrailingZeroes = true};

            // A single duration validator of 0 to 20000 ms is shared by all timing settings except
            // WeighTime, which has its own narrower range.
            NumericPropertyValueValidator durationValidator =
                new NumericPropertyValueValidator(0, 20000);

            DevicePropertyUnits voltageUnits = new DevicePropertyUnits(
                Unit.Millivolts, Unit.Volts, Unit.Volts);

            DevicePropertyUnits temperatureUnits = new DevicePropertyUnits(
                Unit.Celcius, Unit.Celcius, Unit.Farenheit);

            DevicePropertyUnits durationUnits = new DevicePropertyUnits(
                Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds);

            // One poller is shared by every diagnostic reading, so a single RetrieveData call
            // refreshes all of them together rather than issuing one request per property.
            CommandDevicePropertyPoller dataPoller = new CommandDevicePropertyPoller(() => RetrieveData(null), "BDS Data");

            DeviceProperty testWeightDataSource = RegisterProperty<double>(
                TestWeightPropertyName, nameof(TestWeight),
                new DevicePropertyMetadata(Resource.TestWeight), new DevicePropertyValueMetadata(
                    GrainGageDataUnits.TestWeightDataSourceValidator,
                    GrainGageDataUnits.TestWeightDataSourceFormatter,
                    () => RetrieveData(null), GrainGageDataUnits.TestWeightDataSourceUnits))
                .AsDataSource().AsDiagnostic(dataPoller, ReservedPropertyGroupings.TestWeightGroupings);

            // A sort order of -1 places test weight ahead of the other properties, assuming the
            // default order is 0 or higher.
            testWeightDataSource.SortOrder = -1;

            // The tare-check value has no retrieve delegate. It is filled only by replies rather
            // than by polling, and it depends on the test-weight data source.
            RegisterProperty(() => TestWeightTareCheck, new DevicePropertyMetadata(Resource.TestWeightTareCheck),
                new DevicePropertyValueMetadata(GrainGageDataUnits.TestWeightDataSourceValidator,
                    GrainGageDataUnits.TestWeightDataSourceFormatter,
                    GrainGageDataUnits.TestWeightDataSourceUnits))
                .AsDependency(testWeightDataSource).AsDiagnostic(ReservedPropertyGroupings.TestWeightGroupings);

            RegisterProperty<double>(
                    WeightPropertyName,
                    nameof(Weight),
                    new DevicePropertyMetadata(Resource.BDSWeightPropertyDisplayName),
                    new DevicePropertyValueMetadata(
                        GrainGageDataUnits.WeightDataSourceValidator,
                        GrainGageDataUnits.WeightDataSourceFormatter,
                        () => RetrieveData(null), GrainGageDataUnits.WeightDataSourceUnits))
                .AsDiagnostic(dataPoller, ReservedPropertyGroupings.TestWeightGroupings).AsDependency(testWeightDataSource);

            RegisterProperty<double>(UncompensatedWeightPropertyName, nameof(UncompensatedWeight),
                    new DevicePropertyMetadata(Resource.BDSUncompensatedWeightPropertyDisplayName, inSettings: true),
                    new DevicePropertyValueMetadata(
                        GrainGageDataUnits.WeightDataSourceValidator,
                        GrainGageDataUnits.WeightDataSourceFormatter,
                        () => RetrieveData(null), GrainGageDataUnits.WeightDataSourceUnits))
                .AsDiagnostic(dataPoller, ReservedPropertyGroupings.TestWeightCategory).AsDependency(testWeightDataSource);

            RegisterProperty<double>(LoadCellVoltagePropertyName, nameof(LoadCellVoltage),
                    new DevicePropertyMetadata(Resource.BDSLoadCellVoltagePropertyDisplayName),
                    new DevicePropertyValueMetadata(voltageValidator, voltageFormatter, () => RetrieveData(null),
                        new DevicePropertyUnits(Unit.Millivolts)))
                .AsDiagnostic(dataPoller, ReservedPropertyGroupings.TestWeightGroupings).AsDependency(testWeightDataSource);

            // Tare voltage and the 1 G voltage are diagnostic but have no retrieve delegate, so
            // they change only when a reply writes them.
            RegisterProperty<double>(LoadCellTareVoltagePropertyName, nameof(LoadCellTareVoltage),
                new DevicePropertyMetadata(Resource.BDSLoadCellTareVoltagePropertyDisplayName, inSettings: true),
                new DevicePropertyValueMetadata(voltageValidator, voltageFormatter, new DevicePropertyUnits(Unit.Millivolts)))
                .AsDiagnostic(dataPoller, ReservedPropertyGroupings.TestWeightCategory);

            RegisterProperty<double>(SlopeAndMotionVoltagePropertyName, nameof(SlopeAndMotionVoltage),
                    new DevicePropertyMetadata(Resource.BDSSlopeAndMotionVoltagePropertyDisplayName, inSettings: true),
                    new DevicePropertyValueMetadata(voltageValidator, voltageFormatter, () => RetrieveData(null), voltageUnits))
                .AsDiagnostic(dataPoller, ReservedPropertyGroupings.TestWeightGroupings).AsDependency(testWeightDataSource);

            RegisterProperty<double>(SlopeAndMotion1GVoltagePropertyName, nameof(SlopeAndMotion1GVoltage),
                new DevicePropertyMetadata(Resource.BDSSlopeAndMotion1GVoltagePropertyDisplayName, inSettings: true),
                new DevicePropertyValueMetadata(voltageValidator, voltageFormatter, voltageUnits))
                .AsDiagnostic(dataPoller, ReservedPropertyGroupings.TestWeightCategory);

            RegisterProperty<double>(QPropertyName, nameof(Q),
                new DevicePropertyMetadata(Resource.BDSQPropertyDisplayName, inSettings: true),
                new DevicePropertyValueMetadata(qvalueValidator, qvalueFormatter, () => RetrieveData(null),
                    new DevicePropertyUnits(Unit.QValue)))
                .AsDiagnostic(dataPoller, ReservedPropertyGroupings.TestWeightCategory).AsDependency(testWeightDataSource);

            RegisterProperty<double>(BoardTemperaturePropertyName, nameof(BoardTemperature),
                    new DevicePropertyMetadata(Resource.BDSBoardTempPropertyDisplayName,
                        inSettings: true), new DevicePropertyValueMetadata(temperatureValidator, temperatureFormatter,
                        () => RetrieveData(null), temperatureUnits))
                .AsDiagnostic(dataPoller, ReservedPropertyGroupings.TestWeightCategory).AsDependency(testWeightDataSource);

            RegisterProperty<double>(AccelerometerTemperaturePropertyName, nameof(AccelerometerTemperature),
                    new DevicePropertyMetadata(Resource.BDSAccelTempPropertyDisplayName,
                        inSettings: true), new DevicePropertyValueMetadata(temperatureValidator, temperatureFormatter,
                        () => RetrieveData(null), temperatureUnits))
                .AsDiagnostic(dataPoller, ReservedPropertyGroupings.TestWeightCategory).AsDependency(testWeightDataSource);

            RegisterProperty<double>(SystemVoltagePropertyName, nameof(SystemVoltage),
                    new DevicePropertyMetadata(Resource.BDSSystemVoltagePropertyDisplayName, inSettings: true),
                    new DevicePropertyValueMetadata(voltageValidator, voltageFormatter, () => RetrieveData(null),
                        new DevicePropertyUnits(Unit.Volts)))
                .AsDiagnostic(dataPoller, ReservedPropertyGroupings.TestWeightCategory).AsDependency(testWeightDataSource);

            RegisterProperty<double>(FiveVoltSupplyVoltagePropertyName, nameof(FiveVoltSupplyVoltage),
                    new DevicePropertyMetadata(Resource.BDS5VoltPropertyDisplayName,
                        inSettings: true), new DevicePropertyValueMetadata(voltageValidator, voltageFormatter, () => RetrieveData(null),
                        new DevicePropertyUnits(Unit.Volts)))
                .AsDiagnostic(dataPoller, ReservedPropertyGroupings.TestWeightCategory).AsDependency(testWeightDataSource);

            RegisterProperty<double>(CupVolumePropertyName, nameof(CupVolume),
                    new DevicePropertyMetadata(Resource.BDSCupSampleVolumePropertyDisplayName,
                        Resource.BDSCupVolume_Description,
                        true), new DevicePropertyValueMetadata(rawWeightValidator,
                        rawWeightFormatter, () => RetrieveSettings(null), new DevicePropertyUnits(Unit.CubicCentimeters,
                            Unit.CubicCentimeters, Unit.CubicInches)))
                .AsSetting(ReservedPropertyGroupings.TestWeightSensorGrouping);

            RegisterProperty<double>(LoadCellCoefficientPropertyName,
                    nameof(LoadCellCoefficient),
                    new DevicePropertyMetadata(Resource.BDSWeightConversionMultiplierPropertyDisplayName,
                        Resource
                            .Coefficient_used_to_calculate_raw_weight_from_the_weigh_cup_load_cell__Generated_by_weigh_cup_wizard__May_be_edited_if_required_,
                        true),
                        new DevicePropertyValueMetadata(voltageValidator, rawWeightFormatter,
                            () => RetrieveSettings(null)))
                .AsSetting(ReservedPropertyGroupings.TestWeightSensorGrouping);

            RegisterProperty<bool>(SlopeAndMotionCompensationEnabledPropertyName,
                    nameof(SlopeAndMotionCompensationEnabled),
                    new DevicePropertyMetadata(Resource.AnalogSlopeAndMotionCompensationPropertyDisplayName,
                        Resource
                            .SlopeAndMotionCompensationEnabled_Description),
                    new DevicePropertyValueMetadata(new YesNoBooleanFormatter(), () => RetrieveSettings(null)))
                .AsSetting(ReservedPropertyGroupings.TestWeightSensorGrouping).AsDiagnostic(ReservedPropertyGroupings.TestWeightGroupings);

            // The warning threshold is limited to 300 to 5000 in the property's base unit, which
            // is grams per hectolitre going by its units.
            DecimalPropertyValueValidator testWeightTareWarningValidator =
                new DecimalPropertyValueValidator(
                    300, 5000, 3);

            DecimalValueFormatter testWeightFormatter = new DecimalValueFormatter(3, 2) {UseSignificantFigures = true};
            RegisterProperty<double>(TestWeightTareWarningPropertyName, nameof(TestWeightTareWarning),
                    new DevicePropertyMetadata(Resource.BDSTestWeightTareWarningPropertyDisplayName,
                        Resource.BDSTestWeightTareWarning_Description,
                        true), new DevicePropertyValueMetadata(testWeightTareWarningValidator,
                        testWeightFormatter, () => RetrieveSettings(null),
                        new DevicePropertyUnits(Unit.GramsPerHectoliter, Unit.KilogramsPerHectoliter,
                            Unit.PoundsPerBushel)))
                .AsSetting(ReservedPropertyGroupings.TestWeightSensorGrouping);

            RegisterProperty<int>(CupVibrationDurationPropertyName,
                    nameof(CupVibrationDuration),
                    new DevicePropertyMetadata(Resource.BDSCupVibrationDurationPropertyDisplayName,
                        Resource.BDSCupVibrationDuration_Description),
                    new DevicePropertyValueMetadata(durationValidator, () => RetrieveSettings(null), durationUnits))
                .AsSetting(ReservedPropertyGroupings.TestWeightSensorGrouping);

            RegisterProperty<int>(CupVibrationCyclePeriodPropertyName,
                    nameof(CupVibrationCyclePeriod),
                    new DevicePropertyMetadata(Resource.BDSCupVibrationCyclePeriodPropertyDisplayName,
                        Resource.BDSCupVibrationCyclePeriod_Description),
                    new DevicePropertyValueMetadata(durationValidator, () => RetrieveSettings(null), durationUnits))
                .AsSetting(ReservedPropertyGroupings.TestWeightSensorGrouping);

            RegisterProperty<int>(WiperStartDelayPropertyName,
                    nameof(WiperStartDelay),
                    new DevicePropertyMetadata(Resource.BDSWiperStartDelayPropertyDisplayName,
                        Resource.BDSWiperStartDelay_Description), new DevicePropertyValueMetadata(
                        durationValidator, () => RetrieveSettings(null), durationUnits))
                .AsSetting(ReservedPropertyGroupings.TestWeightSensorGrouping);

            RegisterProperty<int>(WiperReturnDelayPropertyName,
                    nameof(WiperReturnDelay),
                    new DevicePropertyMetadata(Resource.BDSWiperReturnDelayPropertyDisplayName,
                        Resource.BDSWiperReturnDelay_Description), new DevicePropertyValueMetadata(
                        durationValidator, () => RetrieveSettings(null), durationUnits))
                .AsSetting(ReservedPropertyGroupings.TestWeightSensorGrouping);

            RegisterProperty<int>(SettleTimePropertyName,
                    nameof(SettleTime),
                    new DevicePropertyMetadata(Resource.BDSSettleTimePropertyDisplayName,
                        Resource.BDSSettleTime_Description), new DevicePropertyValueMetadata(
                        durationValidator, () => RetrieveSettings(null), durationUnits))
                .AsSetting(ReservedPropertyGroupings.TestWeightSensorGrouping).ValueReceived += OnSettleTimeValueReceived;

            RegisterProperty<int>(WeighTimePropertyName, nameof(WeighTime),
                    new DevicePropertyMetadata(Resource.BDSWeightTimePropertyDisplayName,
                        Resource.BDSWeighTime_Description), new DevicePropertyValueMetadata(
                        new NumericPropertyValueValidator(WeighTimeLow, WeighTimeHigh),
                        () => RetrieveSettings(null), durationUnits))
                .AsSetting(ReservedPropertyGroupings.TestWeightSensorGrouping);

            RegisterProperty<int>(DumpReturnDelayPropertyName,
                    nameof(DumpReturnDelay),
                    new DevicePropertyMetadata(Resource.BDSDumpReturnDelayPropertyDisplayName,
                        Resource.BDSDumpReturnDelay_Description), new DevicePropertyValueMetadata(
                        durationValidator, () => RetrieveSettings(null), durationUnits))
                .AsSetting(ReservedPropertyGroupings.TestWeightSensorGrouping).ValueReceived += OnDumpReturnDelayValueReceived;

            // The calibration weight must be strictly greater than 0, because the minimum is
            // excluded, and at most 65535, which is the largest unsigned 16-bit value.
            RegisterProperty<double>(CalibrationWeightPropertyName,
                    nameof(CalibrationWeight),
                    new DevicePropertyMetadata(Resource.CalibrationWeightPropertyDisplayName),
                    new DevicePropertyValueMetadata(
                        new DecimalPropertyValueValidator(0, 65535, 3)
                            {MinimumIsInclusive = false}, new DecimalValueFormatter(6, 2),
                        new DevicePropertyUnits(Unit.Grams, Unit.Kilograms, Unit.Pounds)));

            // This seeds the default calibration weight of 2500 in the base unit of grams. Nothing
            // in this class sends it to the sensor; it is set only locally.
            CalibrationWeight = 2500;
        }

        #region IActuatorProvider members

        /// <summary>
        ///     Gets the actuators that this instance exposes.
        /// </summary>
        /// <returns>
        ///     The actuators that this instance exposes.
        /// </returns>
        public IList<IActuator> Actuators => new IActuator[] {_cupActuator!, _wiperActuator!};

        #endregion
    }
}
