/*
 * Emulates the gateway node for the host. Properties tagged with an SDO index and subindex make up
 * the dictionary the host reads and writes, and the SCiO entries are forwarded to an EmulatedScio
 * that can also push values on its own. ControlHandler decodes RPDO1 control bits into status
 * flags, tares and cycles, RPDO2 drives the DSP's actuators, and RPDO3 runs calibrations. A cycle
 * runs on a background task that steps the TPDO1 status bits with short pauses and sends TPDO2
 * data. The status flags and the cycle task share one lock, so status frames reach the host in
 * order.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JS.Common;
using ELBELIA.Devices.VCG.Emulator.H3;
using static ELBELIA.Devices.VCG.VCG;

namespace ELBELIA.Devices.VCG.Emulator.H2
{
    /// <summary>
    /// Emulated gateway (node 0x32): answers the gateway SDO dictionary, acts on RPDO1 control,
    /// RPDO2 actuator and RPDO3 calibration commands, and reports TPDO1 status, TPDO2 cycle data,
    /// TPDO3 calibration state and TPDO4 actuator states.
    /// </summary>
    public class EmulatedGatewayModule : EmulatedHardwareModule
    {
        /// <summary>
        /// TareAll tares weight and moisture only. TareTestWeight and TareLevelDetect store no tare
        /// and only reset the tare-check data.
        /// </summary>
        public enum TareCommand
        {
            TareWeight,
            TareMoisture,
            TareTestWeight,
            TareLevelDetect,
            TareAll
        }

        /// <summary>
        /// Key under which the periodic status frame is registered.
        /// </summary>
        private enum CyclicGatewayEvent
        {
            Status
        }

        /// <summary>
        /// Command codes carried in byte 0 of an RPDO2 frame; any other code is ignored.
        /// </summary>
        private const byte ActuatorOpen = 16;
        private const byte ActuatorClose = 17;
        private const byte ActuatorCycle = 18;
        /// <summary>
        /// Milliseconds slept between cycle steps. A cycle with a plot sleeps five times (500 ms)
        /// and one without sleeps four times (400 ms).
        /// </summary>
        private const int StepTime = 100;

        // The gateway's live object indexes (the VCG.Sdo 0x515x constants are an older layout).
        private const int WeightSensorIndex = 0x5130;
        private const int MoistureSensorIndex = 0x5131;
        private const int TestWeightSensorIndex = 0x5132;
        private const int LevelSensorIndex = 0x5133;
        private const int SystemSettingsIndex = 0x5137;
        private const int MoistureParametersIndex = 0x5134;
        private const int MoisturePercentIndex = 0x5135;
        private const int MoistureVoltageIndex = 0x5136;
        private const int ConstituentOffsetIndex = 0x513A;

        /// <summary>
        /// Owns the actuators that the gate properties and RPDO2 commands resolve to.
        /// </summary>
        private readonly EmulatedDspModule _dsp;
        private readonly ControlHandler _control;
        /// <summary>
        /// Guards the status flags and _cycleTask, and is also held while a status frame is built
        /// and sent.
        /// </summary>
        private readonly object _statusLock = new object();
        /// <summary>
        /// Starts completed so the first cycle request can run; each new cycle replaces it with
        /// that cycle's task.
        /// </summary>
        private Task _cycleTask = Task.CompletedTask;

        public EmulatedGatewayModule(H2GrainGageEmulator parent, EmulatedDspModule dspModule, IDeviceLogger logger)
            : base("Gateway", (byte)GatewayNodeId, parent, logger)
        {
            _dsp = dspModule;
            _control = new ControlHandler(this);
            DataAggregator = new DataAggregator(this);
            DataProvider = new GatewayDataProvider(this);
            // The SCiO gets the unsolicited-reply sender, so it can push changed values to the
            // host without a read.
            Scio = new EmulatedScio(SendUnsolicitedSdoReadResponse);
            // Holds one configuration per actuator-settings index, matching the 22 indexes of the
            // MultiIndexSdo attribute below.
            ActuatorSettings = Enumerable.Range(0, 22).Select(i => new ActuatorConfiguration { OpenTransitionTime = 400, CloseTransitionTime = 400 }).ToArray();

            // Start-up defaults. Weights are in grams, so the 900 below is a 0.9 kg minimum.
            GrainGageType = GrainGageType.Classic;
            MaxSubSampleCount = 1;
            MinWeightThresholdGrams = 900;
            FullChamberWeightGrams = 1770;
            FullBucketWeight = 9000;
            WeightTareWarningThreshold = 227;
            EvacuationDelay = 3000;
            RealTimeStreamingRate = 20;
            TripCapacity = 100;
            QTare = QTareTW = 10000;
            LoadCellCount = 2;
            WeighTime = 1000;
            LoadCell1Coefficient = LoadCell2Coefficient = LoadCell3Coefficient = LoadCell4Coefficient = 1.0f;
            SlopeAndMotion1GValue = 1.0f;
            CupSampleVolume = 3500f;
            // Actuator numbers 1 to 5 have module nibble 0, so they resolve to DSP actuators. The
            // left, right and right-2 mappings stay 0, which leaves those gates null.
            TopMapping = 1;
            BottomMapping = 2;
            SeparatorMapping = 3;
            IsolationMapping = 4;
            EvacMapping = 5;

            // Sends the status frame periodically, on top of the one each status change sends.
            RegisterCyclicEvent(CyclicGatewayEvent.Status, SendStatus, 100);
            // Each actuator's state change reports that actuator in a TPDO4 frame.
            foreach (var actuator in _dsp.Actuators)
            {
                var controller = actuator;
                controller.StateChanged += (sender, e) => SendActuatorState(controller);
            }

            // The DSP answers as operational once it runs again, after boot or a node reset.
            _dsp.RunStateChanged += (sender, e) =>
            {
                if (e.NewValue == RunState.Running)
                    _dsp.NodeState = NodeState.Operational;
            };
        }

        #region Emulator state

        public DataAggregator DataAggregator { get; }

        public IGatewayDataProvider DataProvider { get; }

        /// <summary>The SCiO behind the gateway, whose entries the gateway answers.</summary>
        public EmulatedScio Scio { get; }

        public Calibrator ActiveCalibrator { get; set; }

        public bool Initializing { get; private set; }

        public bool Harvesting { get; private set; }

        public bool PlotStarted { get; private set; }

        public bool CycleStarted { get; private set; }

        public bool SubSampleStarted { get; private set; }

        public bool FlushPending { get; private set; }

        public bool Flushing { get; private set; }

        public bool TareInProgress { get; private set; }

        public bool IsRightActive { get; private set; }

        public GatewayCollectionMode CollectionMode { get; private set; }

        public float MoistureTareVoltage { get; set; }

        /// <summary>
        /// The chamber volume is the cup sample volume, with no compensation applied.
        /// </summary>
        public float CompensatedChamberVolume => CupSampleVolume;

        /// <summary>
        /// Converts the gram entries to kilograms for the data code: 900 g gives 0.9 and 1770 g
        /// gives 1.77.
        /// </summary>
        public float MinWeightThreshold => MinWeightThresholdGrams / 1000f;

        public float FullChamberWeight => FullChamberWeightGrams / 1000f;

        public bool IsDoubleObserverDevice() => GrainGageType == GrainGageType.Twin || GrainGageType == GrainGageType.Triple;

        public float GetChamberVolume() => CupSampleVolume;

        /// <summary>
        /// Each gate resolves its mapping on every access, so a mapping written over SDO applies at
        /// once. A mapping of 0, or an actuator outside the DSP, gives null, which the
        /// null-conditional calls in the cycle code skip.
        /// </summary>
        public ActuatorController TopGate => GetMappedActuator(TopMapping);
        public ActuatorController BottomGate => GetMappedActuator(BottomMapping);
        public ActuatorController Separator => GetMappedActuator(SeparatorMapping);
        public ActuatorController IsolationGate => GetMappedActuator(IsolationMapping);
        public ActuatorController EvacuationGate => GetMappedActuator(EvacMapping);
        public ActuatorController LeftGate => GetMappedActuator(LeftMapping);
        public ActuatorController RightGate => GetMappedActuator(RightMapping);
        public ActuatorController Right2Gate => GetMappedActuator(Right2Mapping);

        #endregion

        #region SDO dictionary

        [Sdo(Sdo.SystemInfoIndex, 0)]
        public MoistureSensorType MoistureSensorType { get; set; }

        /// <summary>
        /// The version triple reads 1.0.0 by default.
        /// </summary>
        [Sdo(Sdo.EM2Info, 0)]
        public int EM2MajorVersion { get; set; } = 1;
        [Sdo(Sdo.EM2Info, 1)]
        public int EM2MinorVersion { get; set; }
        [Sdo(Sdo.EM2Info, 2)]
        public int EM2PatchVersion { get; set; }

        [Sdo(SystemSettingsIndex, 0)]
        public GrainGageType GrainGageType { get; set; }
        [Sdo(SystemSettingsIndex, 1)]
        public int MaxSubSampleCount { get; set; }
        [Sdo(SystemSettingsIndex, 2)]
        public bool HaltOnLimitSwitchTimeout { get; set; }
        [Sdo(SystemSettingsIndex, 3)]
        public bool HaltOnTareWarning { get; set; }
        [Sdo(SystemSettingsIndex, 4)]
        public int DspBoardType { get; set; }
        [Sdo(SystemSettingsIndex, 5)]
        public int InsertCount { get; set; }
        [Sdo(SystemSettingsIndex, 6)]
        public bool DebugStreamingEnable { get; set; }
        [Sdo(SystemSettingsIndex, 7)]
        public bool OverrideThreshold { get; set; }
        [Sdo(SystemSettingsIndex, 8)]
        public bool AutoTareCheckDisabled { get; set; }
        [Sdo(SystemSettingsIndex, 9)]
        public IsolationGateMode IsolationGateMode { get; set; }
        [Sdo(SystemSettingsIndex, 10)]
        public bool AutoTareWeightEnabled { get; set; }

        // Weights travel in grams; the data provider and aggregator work in kilograms.
        [Sdo(WeightSensorIndex, 0)]
        public int MinWeightThresholdGrams { get; set; }
        [Sdo(WeightSensorIndex, 1)]
        public int FullChamberWeightGrams { get; set; }
        [Sdo(WeightSensorIndex, 2)]
        public int LoadCellCount { get; set; }
        [Sdo(WeightSensorIndex, 3)]
        public int WeighTime { get; set; }
        [Sdo(WeightSensorIndex, 4)]
        public bool SlopeAndMotionEnabled { get; set; }
        [Sdo(WeightSensorIndex, 5)]
        public float LoadCell1Coefficient { get; set; }
        [Sdo(WeightSensorIndex, 6)]
        public float LoadCell2Coefficient { get; set; }
        [Sdo(WeightSensorIndex, 7)]
        public int WeightTareWarningThreshold { get; set; }
        [Sdo(WeightSensorIndex, 8)]
        public int RealTimeStreamingRate { get; set; }
        [Sdo(WeightSensorIndex, 9)]
        public int EvacuationDelay { get; set; }
        [Sdo(WeightSensorIndex, 10)]
        public int QTare { get; set; }
        [Sdo(WeightSensorIndex, 11)]
        public float SlopeAndMotion1GValue { get; set; }
        [Sdo(WeightSensorIndex, 12)]
        public float WeightTare { get; set; }
        [Sdo(WeightSensorIndex, 13)]
        public int ChamberHeadRoom { get; set; }
        [Sdo(WeightSensorIndex, 14)]
        public int WeightTripThreshold { get; set; }
        [Sdo(WeightSensorIndex, 15)]
        public int ImpactDelay { get; set; }
        [Sdo(WeightSensorIndex, 16)]
        public int FullBucketWeight { get; set; }
        [Sdo(WeightSensorIndex, 17)]
        public int TripCapacity { get; set; }
        [Sdo(WeightSensorIndex, 18)]
        public int QTareTW { get; set; }
        [Sdo(WeightSensorIndex, 19)]
        public float LoadCell4Coefficient { get; set; }

        [Sdo(MoistureSensorIndex, 0)]
        public float MoistureTareWarningThreshold { get; set; }
        /// <summary>
        /// The tare voltage is held in MoistureTareVoltage, set by a moisture tare, and exposed
        /// here without being persisted.
        /// </summary>
        [Sdo(MoistureSensorIndex, 1, PersistToFile = false)]
        public float MoistureTareVoltageSdo { get => MoistureTareVoltage; set => MoistureTareVoltage = value; }
        [Sdo(MoistureSensorIndex, 2)]
        public float MoistureTareVp { get; set; }
        [Sdo(MoistureSensorIndex, 3)]
        public float MoistureTareFrequency { get; set; }
        [Sdo(MoistureSensorIndex, 4)]
        public int MoistureReset { get; set; }

        [Sdo(TestWeightSensorIndex, 0)]
        public float CupSampleVolume { get; set; }
        [Sdo(TestWeightSensorIndex, 1)]
        public float LoadCell3Coefficient { get; set; }
        [Sdo(TestWeightSensorIndex, 3)]
        public float TestWeightTareWarningThreshold { get; set; }

        [Sdo(LevelSensorIndex, 0)]
        public int LeftLevelThreshold { get; set; }
        [Sdo(LevelSensorIndex, 1)]
        public int RightLevelThreshold { get; set; }
        [Sdo(LevelSensorIndex, 2)]
        public int Right2LevelThreshold { get; set; }
        [Sdo(LevelSensorIndex, 3)]
        public bool CapacitiveSensorEnabled { get; set; }
        [Sdo(LevelSensorIndex, 4)]
        public int LevelTripSource { get; set; }
        [Sdo(LevelSensorIndex, 5)]
        public int ClearDelay { get; set; }
        [Sdo(LevelSensorIndex, 6)]
        public int LeftLevelDetectTare { get; set; }
        [Sdo(LevelSensorIndex, 7)]
        public int RightLevelDetectTare { get; set; }
        [Sdo(LevelSensorIndex, 8)]
        public int Right2LevelDetectTare { get; set; }

        [Sdo(Sdo.ActuatorMappingIndex, 0)]
        public byte TopMapping { get; set; }
        [Sdo(Sdo.ActuatorMappingIndex, 1)]
        public byte BottomMapping { get; set; }
        [Sdo(Sdo.ActuatorMappingIndex, 2)]
        public byte SeparatorMapping { get; set; }
        [Sdo(Sdo.ActuatorMappingIndex, 3)]
        public byte IsolationMapping { get; set; }
        [Sdo(Sdo.ActuatorMappingIndex, 4)]
        public byte EvacMapping { get; set; }
        [Sdo(Sdo.ActuatorMappingIndex, 5)]
        public byte LeftMapping { get; set; }
        [Sdo(Sdo.ActuatorMappingIndex, 6)]
        public byte RightMapping { get; set; }
        [Sdo(Sdo.ActuatorMappingIndex, 7)]
        public byte Right2Mapping { get; set; }
        [Sdo(Sdo.ActuatorMappingIndex, 8)]
        public byte DiverterMapping { get; set; }

        /// <summary>DSP chassis tilt coefficients (Ap..Dt, commit).</summary>
        [IndexedSdo(0x5138)]
        public float[] ChassisCoefficients { get; } = { 1, 0, 0, 0, 1, 0, 0, 0, 0 };

        /// <summary>DSP module tilt coefficients (Ax..Dz, commit).</summary>
        [IndexedSdo(0x5139)]
        public float[] ModuleCoefficients { get; } = { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 0 };

        /// <summary>Actuator settings 0x5110 to 0x5125, one entry per index.</summary>
        [MultiIndexSdo(Sdo.Actuator1Settings, 22)]
        public ActuatorConfiguration[] ActuatorSettings { get; }

        /// <summary>A factory reset (RestoreDefaults) clears the collection state.</summary>
        [Sdo(Sdo.CanSettingsIndex, (int)Sdo.CanSettings.RestoreDefaults, PersistToFile = false)]
        public int RestoreDefaults
        {
            // Any written value resets the aggregator; the entry has no getter.
            set => DataAggregator.Reset();
        }

        /// <summary>Moisture curve 0x5134 (VCG.Sdo.MoistureParameters), each 4-byte value as written.</summary>
        [IndexedSdo(MoistureParametersIndex)]
        public int[] MoistureParameters { get; } = new int[18];

        /// <summary>Moisture curve percents (hundredths) and voltages (mV), 22 points.</summary>
        [IndexedSdo(MoisturePercentIndex)]
        public int[] MoisturePercents { get; } = new int[22];
        [IndexedSdo(MoistureVoltageIndex)]
        public int[] MoistureVoltages { get; } = new int[22];

        /// <summary>Six constituent slots of three name parts and an offset, as written.</summary>
        [IndexedSdo(ConstituentOffsetIndex)]
        public int[] ConstituentOffsets { get; } = new int[24];

        /// <summary>
        /// Last value written to the transfer entry, returned when the entry is read.
        /// </summary>
        private int _moistureCurveTransfer;

        /// <summary>Writing 1111 makes the gateway send its moisture curve back to the host.</summary>
        [Sdo(Sdo.CanSettingsIndex, (int)Sdo.CanSettings.InitiateMoistureCurveTransfer, PersistToFile = false)]
        public int InitiateMoistureCurveTransfer
        {
            get => _moistureCurveTransfer;
            set
            {
                _moistureCurveTransfer = value;
                // The curve is sent 50 ms later on a continuation, so the setter returns before
                // the transfer starts; any other value is only stored.
                if (value == 1111)
                    Task.Delay(50).ContinueWith(t => SendMoistureCurve());
            }
        }

        /// <summary>
        /// The SCiO entries are not persisted and are read from the EmulatedScio on each access.
        /// Only this exposure time and the self-test stage accept writes.
        /// </summary>
        [Sdo(Sdo.ScioSensorIndex, (int)Sdo.ScioSensor.ExposureTime, PersistToFile = false)]
        public ushort ScioExposureTime { get => Scio.ExposureTime; set => Scio.ExposureTime = value; }
        [Sdo(Sdo.ScioSensorIndex, (int)Sdo.ScioSensor.AlignPeakIntensity1450, PersistToFile = false)]
        public int ScioAlignPeakIntensity1450 => Scio.AlignPeakIntensity1450;
        [Sdo(Sdo.ScioSensorIndex, (int)Sdo.ScioSensor.ResultCorrectExposureTime, PersistToFile = false)]
        public bool ScioResultCorrectExposureTime => Scio.ResultCorrectExposureTime;
        [Sdo(Sdo.ScioSensorIndex, (int)Sdo.ScioSensor.ResultDataPresent, PersistToFile = false)]
        public bool ScioResultDataPresent => Scio.ResultDataPresent;
        [Sdo(Sdo.ScioSensorIndex, (int)Sdo.ScioSensor.AirlinesConnected, PersistToFile = false)]
        public bool ScioAirlinesConnected => Scio.AirlinesConnected;

        [Sdo(Sdo.ScioSelfTestIndex, (int)Sdo.ScioSelfTest.Stage, PersistToFile = false)]
        public int ScioSelfTestStage { get => Scio.Stage; set => Scio.SetStage(value); }
        [Sdo(Sdo.ScioSelfTestIndex, (int)Sdo.ScioSelfTest.Step1Result, PersistToFile = false)]
        public int ScioSelfTestStep1Result => Scio.Step1Result;
        [Sdo(Sdo.ScioSelfTestIndex, (int)Sdo.ScioSelfTest.Step1Expected, PersistToFile = false)]
        public int ScioSelfTestStep1Expected => Scio.Step1Expected;
        [Sdo(Sdo.ScioSelfTestIndex, (int)Sdo.ScioSelfTest.ExposureTime, PersistToFile = false)]
        public ushort ScioSelfTestExposureTime => Scio.SelfTestExposureTime;
        [Sdo(Sdo.ScioSelfTestIndex, (int)Sdo.ScioSelfTest.Step2Result, PersistToFile = false)]
        public int ScioSelfTestStep2Result => Scio.Step2Result;
        [Sdo(Sdo.ScioSelfTestIndex, (int)Sdo.ScioSelfTest.Step5Result, PersistToFile = false)]
        public int ScioSelfTestStep5Result => Scio.Step5Result;
        [Sdo(Sdo.ScioSelfTestIndex, (int)Sdo.ScioSelfTest.BeginAlign, PersistToFile = false)]
        public int ScioSelfTestBeginAlign => Scio.BeginAlign;
        [Sdo(Sdo.ScioSelfTestIndex, (int)Sdo.ScioSelfTest.EndAlign, PersistToFile = false)]
        public int ScioSelfTestEndAlign => Scio.EndAlign;
        [Sdo(Sdo.ScioSelfTestIndex, (int)Sdo.ScioSelfTest.Validate, PersistToFile = false)]
        public int ScioSelfTestValidate => Scio.Validate;
        [Sdo(Sdo.ScioSelfTestIndex, (int)Sdo.ScioSelfTest.CalibrationWavelengthCount, PersistToFile = false)]
        public int ScioCalibrationWavelengthCount => Scio.CalibrationWavelengthCount;

        /// <summary>The SCiO's calibration wavelengths, one per sub-index.</summary>
        [IndexedSdo(Sdo.ScioCalibrationWavelengthsIndex, PersistToFile = false)]
        public int[] ScioCalibrationWavelengths => Scio.CalibrationWavelengths;

        #endregion

        #region Commands

        /// <summary>
        /// Marks the gateway and the DSP operational together.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            NodeState = NodeState.Operational;
            _dsp.NodeState = NodeState.Operational;
        }

        /// <summary>These objects are answered most significant byte first, as the host reads them.</summary>
        private static readonly int[] BigEndianIndexes = { Sdo.ActuatorMappingIndex, WeightSensorIndex, 0x5138, 0x513B, MoisturePercentIndex, MoistureVoltageIndex };

        /// <summary>The numbers of 0x5134 (temperature, coefficient, grain model, offset, sample count); its name and crop parts go as written.</summary>
        private static readonly int[] MoistureParameterNumbers = { 0, 1, 7, 8, 9 };

        /// <summary>
        /// For the listed objects, the base handler's bytes are reversed in place; for 0x5134 this
        /// happens only at subindexes 0, 1, 7, 8 and 9. For example, bytes 01 02 03 04 go out as 04
        /// 03 02 01.
        /// </summary>
        protected override byte[] HandleSdoRead(int index, int subindex)
        {
            var value = base.HandleSdoRead(index, subindex);
            if (BigEndianIndexes.Contains(index) || (index == MoistureParametersIndex && MoistureParameterNumbers.Contains(subindex)))
                Array.Reverse(value);
            return value;
        }

        /// <summary>
        /// Sends the stored curve in the order the host assembles it: constituent slots, parameters,
        /// then each percent with its voltage, up to the zero percent that ends the curve.
        /// </summary>
        private void SendMoistureCurve()
        {
            // All 24 constituent entries and all 18 parameters go out first.
            for (var i = 0; i < ConstituentOffsets.Length; i++)
                SendUnsolicitedSdoReadResponse(ConstituentOffsetIndex, i);
            for (var i = 0; i < MoistureParameters.Length; i++)
                SendUnsolicitedSdoReadResponse(MoistureParametersIndex, i);
            // With percents {500, 1200, 0, ...}, this sends percent 0, voltage 0, percent 1,
            // voltage 1 and percent 2, then stops. A zero at position 0 does not end the curve.
            for (var i = 0; i < MoisturePercents.Length; i++)
            {
                SendUnsolicitedSdoReadResponse(MoisturePercentIndex, i);
                if (i > 0 && MoisturePercents[i] <= 0)
                    break;
                SendUnsolicitedSdoReadResponse(MoistureVoltageIndex, i);
            }
        }

        protected override void HandleRpdo1(byte[] data)
        {
            // Control frames go to ControlHandler.
            _control.Process(data);
        }

        protected override void HandleRpdo2(byte[] data)
        {
            // Byte 0 is the command and byte 1 the actuator number. Shorter frames, actuators that
            // are not emulated and unknown commands are all ignored without a reply.
            if (data.Length < 2)
                return;

            var actuator = GetActuator(data[1]);
            if (actuator == null)
                return;

            switch (data[0])
            {
                case ActuatorOpen:
                    actuator.Open();
                    break;
                case ActuatorClose:
                    actuator.Close();
                    break;
                case ActuatorCycle:
                    // A cycle takes a little-endian 16-bit argument from bytes 2 and 3, or 0 when
                    // the frame is shorter than four bytes.
                    actuator.Cycle(data.Length >= 4 ? EndianAwareBitConverter.ToInt16(data, 2, Endianness.LittleEndian) : 0);
                    break;
            }
        }

        protected override void HandleRpdo3(byte[] data)
        {
            // Byte 0 selects the calibration mode; frames shorter than two bytes are ignored.
            if (data.Length < 2)
                return;

            var mode = (CalibrationMode)data[0];
            // Byte 1 goes to the SCiO and the reply is sent at once; no calibrator is created or
            // replaced for this mode.
            if (mode == CalibrationMode.ScioSelfTest)
            {
                // The SCiO answers its own commands: state is its stage, status success or 1.
                var accepted = Scio.Command(data[1]);
                Parent.Send(CanData.CreateTpdo3Data(new[] { (byte)mode, (byte)Scio.Stage, (byte)(accepted ? 0 : 1) }, Address));
                return;
            }

            // The active calibrator is reused while the mode stays the same. A different mode
            // creates a new calibrator, wires its state and status changes to TPDO3 reports, and
            // makes it active before starting it. A mode with no calibrator, such as 4, is dropped
            // without a reply.
            var calibrator = ActiveCalibrator;
            if (calibrator == null || calibrator.CalibrationMode != mode)
            {
                calibrator = CreateCalibrator(mode);
                if (calibrator == null)
                    return;

                calibrator.CalibrationStateChanged += (s, e) => SendCalibrationState((Calibrator)s);
                calibrator.CalibrationStatusChanged += (s, e) => SendCalibrationState((Calibrator)s);
                ActiveCalibrator = calibrator;
                calibrator.Start();
            }

            // Every command, including the first, is passed to the calibrator and followed by a
            // TPDO3 report of its state.
            calibrator.SendCommand(data);
            SendCalibrationState(calibrator);
        }

        public void Tare(TareCommand command)
        {
            // TareAll sets both flags, while TareTestWeight and TareLevelDetect set neither.
            var tareWeight = command == TareCommand.TareWeight || command == TareCommand.TareAll;
            var tareMoisture = command == TareCommand.TareMoisture || command == TareCommand.TareAll;
            if (tareWeight)
            {
                // The weight tare becomes the current uncompensated weight reading.
                WeightTare = DataProvider.UncompensatedWeight;
            }

            if (tareMoisture)
            {
                MoistureTareVoltage = DataProvider.AbsoluteMoistureVoltage;
            }

            // The tare-check data is reset for every command.
            DataAggregator.ResetTareCheckData();
        }

        /// <summary>Waits until every DSP actuator is at rest.</summary>
        public void WaitActuations()
        {
            // Blocks for at most 10 000 ms and returns whether or not every actuator has come to
            // rest.
            WaitHandle.WaitAll(_dsp.Actuators.Select(a => a.ActuationCompleteWaitHandle).ToArray(), 10000);
        }

        /// <summary>One cycle without a plot, as a chamber calibration sample runs it.</summary>
        public void RunCalibrationCycle()
        {
            // Runs on the calling thread, blocking for four step times, without the plot steps and
            // without a new cycle task.
            RunCycle(false);
        }

        #endregion

        private ActuatorController GetMappedActuator(byte absoluteActuatorNumber)
        {
            // A mapping of 0 means no actuator is assigned.
            return absoluteActuatorNumber == 0 ? null : GetActuator(absoluteActuatorNumber);
        }

        /// <summary>
        /// The high nibble of an actuator number is its module and the low nibble its id. So 0x05
        /// resolves to the DSP actuator with id 5, while 0x15 gives null.
        /// </summary>
        private ActuatorController GetActuator(byte absoluteActuatorNumber)
        {
            // Only the DSP's own actuators (module 0) are emulated.
            return (absoluteActuatorNumber >> 4) == 0
                ? _dsp.Actuators.FirstOrDefault(a => a.VCGActuatorId == (absoluteActuatorNumber & 0x0F))
                : null;
        }

        private Calibrator CreateCalibrator(CalibrationMode mode)
        {
            // The SCiO self-test mode is handled before this is called; any mode not listed gives
            // null.
            switch (mode)
            {
                case CalibrationMode.Weight:
                    return new WeightLoadCellCalibrator(this);
                case CalibrationMode.Chamber:
                    return new ChamberCalibrator(this);
                case CalibrationMode.TestWeight:
                    return new TestWeightLoadCellCalibrator(this);
                case CalibrationMode.SlopeAndMotion:
                    return new SlopeAndMotionCalibrator(this);
                default:
                    return null;
            }
        }

        private void SendCalibrationState(Calibrator calibrator)
        {
            // TPDO3 carries mode, state and status, the same three-byte layout the SCiO reply
            // uses.
            Parent.Send(CanData.CreateTpdo3Data(new[] { (byte)calibrator.CalibrationMode, calibrator.CalibrationState, calibrator.CalibrationStatus }, Address));
        }

        private void SendActuatorState(ActuatorController actuator)
        {
            // Bit 0 is set when the actuator is open and bit 1 when it is closed; any other state
            // sets neither.
            byte limitSwitches = 0;
            limitSwitches = limitSwitches.SetBit(0, actuator.State == VCGActuatorState.Open);
            limitSwitches = limitSwitches.SetBit(1, actuator.State == VCGActuatorState.Close);
            // The bytes are the state-info subindex, 0, the actuator id, its state and the
            // limit-switch bits.
            Parent.Send(CanData.CreateTpdo4Data(new byte[] { (byte)Tpdo4.ActuatorStateInfo, 0, actuator.VCGActuatorId, (byte)actuator.State, limitSwitches }, Address));
        }

        private void SendStatus()
        {
            // Byte 0 carries the initializing, harvesting, plot, cycle, sub-sample, flush-pending
            // and tare bits. Byte 1 carries flushing in bit 5 and right-active in bit 6, and byte
            // 2 is the collection mode.
            byte byte0 = 0, byte1 = 0;
            lock (_statusLock)
            {
                byte0 = byte0.SetBit(0, Initializing);
                byte0 = byte0.SetBit(1, Harvesting);
                byte0 = byte0.SetBit(2, PlotStarted);
                byte0 = byte0.SetBit(3, CycleStarted);
                byte0 = byte0.SetBit(4, SubSampleStarted);
                byte0 = byte0.SetBit(5, SubSampleStarted);
                byte0 = byte0.SetBit(6, FlushPending);
                byte0 = byte0.SetBit(7, TareInProgress);
                byte1 = byte1.SetBit(5, Flushing);
                byte1 = byte1.SetBit(6, IsRightActive);
                // Sent under the lock too: a status read before a change must not reach the host after the change's own.
                Parent.Send(CanData.CreateTpdo1Data(new byte[] { byte0, byte1, (byte)CollectionMode, 0, 0 }, Address));
            }
        }

        /// <summary>
        /// The flags change under the lock and then a status frame goes out, so each change is
        /// reported at once rather than at the next periodic frame.
        /// </summary>
        private void SetStatus(Action change)
        {
            lock (_statusLock)
                change();
            SendStatus();
        }

        /// <summary>
        /// The task check and FlushPending are set under one lock, so two requests arriving
        /// together start only one cycle. A request that arrives while a cycle runs is ignored.
        /// </summary>
        private void StartCycle()
        {
            lock (_statusLock)
            {
                if (!_cycleTask.IsCompleted)
                    return;
                FlushPending = true;
                // Task.Run puts the cycle on the thread pool, so the RPDO1 handler returns at
                // once.
                _cycleTask = Task.Run(() => RunCycle(true));
            }

            SendStatus();
        }

        /// <summary>
        /// One plot of one cycle and one sub-sample: the status bits step through plot, cycle and
        /// sub-sample, and the sub-sample, cycle and plot data follow as TPDO2 frames.
        /// </summary>
        private void RunCycle(bool withPlot)
        {
            // FlushPending is cleared in the finally block even if a step throws. A faulted task
            // also counts as completed, so a later request can still start a cycle.
            try
            {
                if (withPlot)
                {
                    DataAggregator.BeginPlot();
                    SetStatus(() => { PlotStarted = true; Flushing = true; });
                    Thread.Sleep(StepTime);
                }

                // Cycle start closes the top gate and opens the bottom one; the cycle end reverses
                // both.
                DataAggregator.BeginCycle();
                DataAggregator.UpdatePreCycleData(false);
                SetStatus(() => CycleStarted = true);
                TopGate?.Close();
                BottomGate?.Open();
                Thread.Sleep(StepTime);

                DataAggregator.BeginSubCycle();
                SetStatus(() => SubSampleStarted = true);
                Thread.Sleep(StepTime);
                // Sub-sample data is aggregated and sent before the sub-sample bit clears, just as
                // cycle data is sent before the cycle bit clears.
                DataAggregator.UpdateSubCycleData();
                SendSubCycleData();
                SetStatus(() => SubSampleStarted = false);
                Thread.Sleep(StepTime);

                DataAggregator.UpdateCycleData();
                SendCycleData();
                BottomGate?.Close();
                TopGate?.Open();
                SetStatus(() => CycleStarted = false);
                Thread.Sleep(StepTime);

                if (withPlot)
                {
                    // Plot data and plot tare-check data follow the cycle, and the plot and
                    // flushing bits clear together.
                    DataAggregator.UpdatePlotData();
                    DataAggregator.UpdatePlotTareCheckData();
                    SendPlotData();
                    SetStatus(() => { PlotStarted = false; Flushing = false; });
                }
            }
            finally
            {
                SetStatus(() => FlushPending = false);
            }
        }

        /// <summary>
        /// Builds an 8-byte TPDO2 frame. Byte 0 is the subindex, with bit 7 set while the right
        /// side is active, and byte 1 holds the flags. Bytes 2 to 5 take up to four value bytes,
        /// zero-padded with extras dropped, and bytes 6 and 7 hold the sync in the given byte
        /// order. For example, subindex 3 on the right side gives 0x83.
        /// </summary>
        private byte[] Frame(Tpdo2 subindex, byte flags, byte[] values, ushort sync, Endianness syncEndianness)
        {
            var frame = new byte[8];
            frame[0] = (byte)((byte)subindex | (IsRightActive ? 0x80 : 0));
            frame[1] = flags;
            Array.Copy(values, 0, frame, 2, Math.Min(values.Length, 4));
            Array.Copy(EndianAwareBitConverter.GetBytes(sync, syncEndianness), 0, frame, 6, 2);
            return frame;
        }

        private static byte[] Concat(byte[] a, byte[] b) => a.Concat(b).ToArray();

        private void SendTpdo2(byte[] frame) => Parent.Send(CanData.CreateTpdo2Data(frame, Address));

        private void SendSubCycleData()
        {
            var data = DataAggregator.SubCycleData;
            // Sync is the plot-cycle counter in the high byte and the sub-sample counter in the
            // low byte: counters 2 and 5 give 0x0205, sent as 02 05.
            var sync = (ushort)((data.PlotCycleCounter << 8) | data.Counter);
            // Remaining weight is sent in 5 g units and weight in grams: 1.5 kg remaining gives
            // 300, and a 0.6 kg weight gives 600.
            SendTpdo2(Frame(Tpdo2.SubSampleWeightData, 0,
                Concat(EndianAwareBitConverter.GetBytes((short)(data.RemainingWeight * 1000 / 5), Endianness.LittleEndian),
                       EndianAwareBitConverter.GetBytes((short)(data.Weight * 1000), Endianness.LittleEndian)), sync, Endianness.BigEndian));
            // Moisture is sent in hundredths and test weight in tenths: 14.25 gives 1425 and 56.5
            // gives 565.
            SendTpdo2(Frame(Tpdo2.SubSampleMoistureTestWeight, 0,
                Concat(EndianAwareBitConverter.GetBytes((short)(data.Moisture * 100), Endianness.LittleEndian),
                       EndianAwareBitConverter.GetBytes((short)(data.TestWeight * 10), Endianness.LittleEndian)), sync, Endianness.BigEndian));
            // The remaining sub-sample frames go out with zero values and the same sync.
            SendEmptyFrames(sync, Endianness.BigEndian, Tpdo2.SubSampleUncompensatedWeightData, Tpdo2.SubSampleLoadCellVoltages, Tpdo2.SubSampleBulkDensity,
                Tpdo2.SubSampleDependencies1, Tpdo2.SubSampleDependencies2, Tpdo2.SubSampleDependencies3);
        }

        /// <summary>The frames the host requires of each data level, sent with no readings but the sync.</summary>
        private void SendEmptyFrames(ushort sync, Endianness syncEndianness, params Tpdo2[] subindexes)
        {
            // Each of these frames has four zero value bytes and no flags.
            foreach (var subindex in subindexes)
                SendTpdo2(Frame(subindex, 0, new byte[4], sync, syncEndianness));
        }

        private void SendCycleData()
        {
            var data = DataAggregator.CycleData;
            // Sync is the cycle counter in the high byte and the low byte of the plot counter. For
            // example, cycle 3 in plot 260 gives 0x0304, sent little-endian as 04 03.
            var sync = (ushort)((data.Counter << 8) | (DataAggregator.PlotData.Counter & 0xFF));
            // Flag bit 0 is minimum weight not met, bit 1 overflow and bit 7 flush; both cycle
            // data frames carry these flags.
            byte flags = 0;
            flags = flags.SetBit(0, data.Flags.HasFlag(DataAggregator.CycleDataBuffer.CycleFlags.MinimumWeightNotMet));
            flags = flags.SetBit(1, data.Flags.HasFlag(DataAggregator.CycleDataBuffer.CycleFlags.Overflow));
            flags = flags.SetBit(7, data.Flags.HasFlag(DataAggregator.CycleDataBuffer.CycleFlags.Flush));
            // Cycle values go big-endian with a little-endian sync. Weight is in 5 g units, so 2.5
            // kg gives 500, followed by the CPWEOP byte and a zero.
            SendTpdo2(Frame(Tpdo2.CycleWeightData, flags,
                Concat(EndianAwareBitConverter.GetBytes((short)(data.Weight * 1000 / 5), Endianness.BigEndian), new[] { (byte)data.CPWEOP, (byte)0 }),
                sync, Endianness.LittleEndian));
            SendTpdo2(Frame(Tpdo2.CycleMoistureTestWeight, flags,
                Concat(EndianAwareBitConverter.GetBytes((short)(data.Moisture * 100), Endianness.BigEndian),
                       EndianAwareBitConverter.GetBytes((short)(data.TestWeight * 10), Endianness.BigEndian)), sync, Endianness.LittleEndian));
            SendEmptyFrames(sync, Endianness.LittleEndian, Tpdo2.CycleUncompensatedWeightData, Tpdo2.CycleLoadCellVoltages, Tpdo2.CycleBulkDensity, Tpdo2.CycleDependencies,
                Tpdo2.AdditionalCycleLoadCellVoltages);
        }

        private void SendPlotData()
        {
            var data = DataAggregator.PlotData;
            // The plot counter's low 16 bits are the sync.
            var sync = (ushort)data.Counter;
            // Plot weight is a 32-bit little-endian gram count: 12.5 kg gives 12500.
            SendTpdo2(Frame(Tpdo2.PlotWeightData, 0,
                EndianAwareBitConverter.GetBytes((int)(data.Weight * 1000), Endianness.LittleEndian), sync, Endianness.LittleEndian));
            SendTpdo2(Frame(Tpdo2.PlotMoistureTestWeight, 0,
                Concat(EndianAwareBitConverter.GetBytes((short)(data.Moisture * 100), Endianness.LittleEndian),
                       EndianAwareBitConverter.GetBytes((short)(data.TestWeight * 10), Endianness.LittleEndian)), sync, Endianness.LittleEndian));
            // Only the uncompensated-weight and bulk-density plot frames follow empty.
            SendEmptyFrames(sync, Endianness.LittleEndian, Tpdo2.PlotUncompensatedWeightData, Tpdo2.PlotBulkDensity);
        }

        /// <summary>
        /// Decodes the host's RPDO1 control PDO; each property setter runs when its bit or byte
        /// changes.
        /// </summary>
        private class ControlHandler : StatefulRpdoHandler
        {
            private readonly EmulatedGatewayModule _gateway;

            public ControlHandler(EmulatedGatewayModule gateway)
            {
                _gateway = gateway;
            }

            /// <summary>
            /// Only a true value acts. Initializing is reported at once and cleared 500 ms later,
            /// after the aggregator has been reset.
            /// </summary>
            [PdoFlag(0, 0)]
            public bool InitializeRequested
            {
                set
                {
                    if (!value)
                        return;
                    _gateway.SetStatus(() => _gateway.Initializing = true);
                    Task.Delay(500).ContinueWith(t =>
                    {
                        _gateway.DataAggregator.Reset();
                        _gateway.SetStatus(() => _gateway.Initializing = false);
                    });
                }
            }

            [PdoFlag(0, 1)]
            public bool HarvestModeEnableRequested
            {
                // Harvesting follows the bit in both directions.
                set => _gateway.SetStatus(() => _gateway.Harvesting = value);
            }

            [PdoFlag(0, 2)]
            public bool CycleRequested
            {
                // A true value requests a cycle, which StartCycle ignores while one is already
                // running.
                set
                {
                    if (value)
                        _gateway.StartCycle();
                }
            }

            [PdoFlag(0, 7)]
            public bool CycleRight
            {
                // The right side is active only while the bit is set on a twin or triple gage; on
                // other types it stays false.
                set => _gateway.SetStatus(() => _gateway.IsRightActive = value && _gateway.IsDoubleObserverDevice());
            }

            [PdoFlag(1, 0)]
            public bool TareWeight { set => Tare(value, TareCommand.TareWeight); }

            [PdoFlag(1, 1)]
            public bool TareMoisture { set => Tare(value, TareCommand.TareMoisture); }

            [PdoFlag(1, 2)]
            public bool TareTestWeight { set => Tare(value, TareCommand.TareTestWeight); }

            [PdoFlag(1, 3)]
            public bool TareLevelDetect { set => Tare(value, TareCommand.TareLevelDetect); }

            /// <summary>
            /// CheckTare passes no command, so it only reports a tare in progress for 300 ms.
            /// </summary>
            [PdoFlag(1, 7)]
            public bool CheckTare { set => Tare(value, null); }

            [PdoByte(3)]
            public byte RequestedCollectionMode
            {
                // Byte 3 is taken as the collection mode as it stands and echoed in byte 2 of each
                // status frame.
                set => _gateway.SetStatus(() => _gateway.CollectionMode = (GatewayCollectionMode)value);
            }

            /// <summary>
            /// Tare bits act only when true. The tare flag is reported at once, and after 300 ms
            /// the tare is taken and the flag cleared.
            /// </summary>
            private void Tare(bool requested, TareCommand? command)
            {
                if (!requested)
                    return;

                _gateway.SetStatus(() => _gateway.TareInProgress = true);
                Task.Delay(300).ContinueWith(t =>
                {
                    if (command != null)
                        _gateway.Tare(command.Value);
                    _gateway.SetStatus(() => _gateway.TareInProgress = false);
                });
            }
        }
    }
}
