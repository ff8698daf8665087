/*
 * Static constants and helpers for a CANopen-based device protocol: node ids, SDO
 * object-dictionary indexes with their sub-index enums, NMT states, and the selector values
 * carried in PDOs. Nothing is stored per instance. The only shared state is CanData.HostNodeId,
 * which the static constructor sets once. The helpers under Sdo convert between a packed absolute
 * actuator number (module in the high nibble, actuator in the low nibble) and the per-actuator
 * settings index. They also convert back again.
 */
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices.VCG
{
    public static class VCG {
        /* Static methods for VCG protocol. */

        // VCG specific SDO return codes
        public const int SdoBadSubIndex = 0x06090011;
        public const int SdoBadParameter = 0x06040043;

        /// <summary>
        /// In CANopen the NMT error-control (heartbeat) identifier is this base plus the node id,
        /// e.g. 0x700 + 50 = 0x732 for the gateway.
        /// </summary>
        public const short NmtBase = 0x700;

        // Node Ids for common Grain Gage devices
        public const int HostNodeId = 52;
        public const int GatewayNodeId = 50;
        /// <summary>
        /// The second gateway and second DSP sit 8 above the first ones (50 → 58, 48 → 56).
        /// </summary>
        public const int Gateway2NodeId = 58;
        public const int Actuator1NodeId = 64;
        public const int Actuator2NodeId = 65;
        public const int Actuator3NodeId = 66;
        public const int DspNodeId = 48;
        public const int Dsp2NodeId = 56;

        // The nodes that stream debug data: the gateway (machine interface) and the DSP.
        public const int ProtocolNodeMachineInterface = GatewayNodeId;
        public const int ProtocolNodeSystemMessaging = DspNodeId;

        // Error status PDO is always TPDO4 or RPDO4 on all nodes.
        internal const short ErrorPdoBase = 0x80;

        /// <summary>
        /// Exposed as a property instead of a constant, so 51 is read at run time. Reading it also
        /// runs the static constructor, which reading the const ids above does not do, because
        /// const values are copied into callers at compile time.
        /// </summary>
        public static byte CCINodeId {
            get { return 51; }
        }

        /// <summary>
        /// Runs once, before the first access to a static method, property or non-const field of
        /// VCG. Reading only const members does not trigger it, so code relying on
        /// CanData.HostNodeId being 52 must touch such a member first.
        /// </summary>
        static VCG() {
            CanData.HostNodeId = (byte) VCG.HostNodeId;
        }        

        /// <summary>
        /// Equivalent to ((address + 1) &lt;&lt; 16) + index, e.g. address 48 (0x30) and index
        /// 0x2000 give 0x10000 + 0x300000 + 0x2000 = 0x312000. Keys stay distinct per (address,
        /// index) pair while index is non-negative, since it then fits below bit 16.
        /// </summary>
        internal static int GetKernelCommandKey(byte address, short index) {
            // Used by Synchronization to uniquely identify GenerateData objects amongst all the ObjectRegistries.
            return 0x010000 + (address << 16) + index;
        }

        public static IEnumerable<byte> MakeSubindexedPdoData(byte subindex, IEnumerable<byte> data) {
            // Concat is deferred, so data is only enumerated when the result is. A null data
            // argument makes Concat throw ArgumentNullException at once. Example: subindex 3 with
            // data {0x10, 0x20} yields {0x03, 0x10, 0x20}.
            return new byte[] { subindex }.Concat(data);
        }

        /// <summary>CANopen NMT state a node reports in its heartbeat.</summary>
        public enum NodeState : byte {
            BootUp = 0x00,
            Initialized = 0x01,
            Stopped = 0x04,
            Operational = 0x05,
            PreOperational = 0x7F,
            // The gateway's own states beside the CANopen ones: operating with TPDO4 held back,
            // and disabled by the application.
            OperationalProhibitTpdo4 = 0x85,
            Disabled = 0x86,
            Unknown = 0xFF
        }

        public static class Sdo {
            public const int ConstituentOffsetCount = 6;

            public const short DeviceInfo = 0x2000;
            public const byte DeviceNameSubIndex = 0x00;
            public const short Actuator1Info = 0x2001;
            public const short Actuator2Info = 0x2002;
            public const short DspAnalogInfo = 0x2003;
            public const short DspCoreInfo = 0x2004;
            public const short EM2Info = 0x2005;

            public const short SystemInfoIndex = 0x2010;

            public const short ModuleInfoIndex = 0x3000;
            public const short FirmwareInfoIndex = 0x3001;
            public const short BootloaderInfoIndex = 0x3002;
            public const short CanStatusIndex = 0x3003;
            public const short DiagnosticInfoIndex = 0x3004;

            public const short CanSettingsIndex = 0x5100;
            public const short Actuator1Settings = 0x5110;
            public const short Actuator2Settings = 0x5111;
            public const short Actuator3Settings = 0x5112;
            public const short Actuator4Settings = 0x5113;
            public const short Actuator5Settings = 0x5114;
            public const short Actuator6Settings = 0x5115;
            public const short Actuator7Settings = 0x5116;
            public const short Actuator8Settings = 0x5117;
            public const short Actuator9Settings = 0x5118;
            public const short Actuator10Settings = 0x5119;
            public const short Actuator11Settings = 0x511A;
            public const short Actuator12Settings = 0x511B;
            public const short Actuator13Settings = 0x511C;
            public const short Actuator14Settings = 0x511D;
            public const short Actuator15Settings = 0x511E;
            public const short Actuator16Settings = 0x511F;
            public const short DspActuator1Settings = 0x5120;
            public const short DspActuator2Settings = 0x5121;
            public const short DspActuator3Settings = 0x5122;
            public const short DspActuator4Settings = 0x5123;
            public const short DspActuator5Settings = 0x5124;
            public const short DspActuator6Settings = 0x5125;
            public const short ActuatorModuleConfigIndex = 0x5101;

            public const short WeightSensorIndex = 0x5150;
            /// <summary>
            /// Declared int while its neighbours are short, so passing it where a short index is
            /// expected needs an explicit cast.
            /// </summary>
            public const int MoistureSensorIndex = 0x5151;
            public const short TestWeightSensorIndex = 0x5152;
            public const short LevelSensorIndex = 0x5153;
            public const short MoistureCurveParametersIndex = 0x5154;
            public const short MoistureCurvePercentIndex = 0x5155;
            public const short MoistureCurveVoltageIndex = 0x5156;

            // Diagnostics like TSC for cotton.
            public const short SystemSettingsIndex = 0x5157;

            public const short DspChassisCoefficentsIndex = 0x5158;
            public const short DspModuleCoefficientsIndex = 0x5159;

            public const short ConstituentOffsetsIndex = 0x515A;

            // The SCiO behind the gateway: its own entries, its self-test and the self-test's
            // calibration wavelengths (one per sub-index).
            public const short ScioSensorIndex = 0x513C;
            public const short ScioSelfTestIndex = 0x513D;
            public const short ScioCalibrationWavelengthsIndex = 0x513E;

            /// <summary>
            /// A static field, not a constant, so it can be reassigned at run time and cannot
            /// appear as a switch case label.
            /// </summary>
            public static short GenericError = 0;

            // SDO that results in PDO mapping by the receiving node.
            public const short ActuatorMappingIndex = 0x5102;

            // Locates the SDO index associated with the (module, actuator) pair
            public static short GetActuatorSdoIndex(int absoluteActuatorNumber) {
                // The high bits give the module and the low nibble gives the actuator (1-based). A
                // negative input stays negative after the arithmetic shift and reaches the default
                // branch.
                int moduleNumber = absoluteActuatorNumber >> 4;
                int relativeActuatorNumber = absoluteActuatorNumber & 0x0F;

                switch (moduleNumber) {
                    case 0:
                        // Module 0 means the DSP's own actuators, e.g. absolute 0x02 → 0x5120 + 1
                        // = 0x5121. Only the module is range-checked, and a relative number of 0
                        // lands one below the block (0x00 → 0x511F).
                        return (short) (DspActuator1Settings + relativeActuatorNumber - 1);
                    case 1:
                        // Module 1 uses 0x5110–0x5117, e.g. absolute 0x13 → 0x5110 + 3 − 1 =
                        // 0x5112.
                        return (short) (Actuator1Settings + relativeActuatorNumber - 1);
                    case 2:
                        // Module 2 starts at Actuator9Settings (0x5118), so its actuators 1–8 map
                        // to 0x5118–0x511F, e.g. absolute 0x25 → 0x511C.
                        return (short) (Actuator9Settings + relativeActuatorNumber - 1);
                    default:
                        throw new System.ArgumentOutOfRangeException("absoluteActuatorNumber");
                }
            }

            // This next block consists of reverse mappings that return the absolute actuator number from the sdo index. 
            public static int GetActuatorNumberFromSdoIndex(short sdoIndex) {
                // Inverse of GetActuatorSdoIndex for indexes 0x5110–0x5125. Example: 0x5112 →
                // relative (2 % 8) + 1 = 3, module 1 → (1 << 4) | 3 = 0x13. That input is what
                // GetActuatorSdoIndex maps to 0x5112.
                int relativeActuatorNumber = GetRelativeActuatorNumber(sdoIndex);
                return GetAbsoluteActuatorNumber(GetActuatorModuleNumber(sdoIndex), relativeActuatorNumber);
            }

            public static int GetActuatorModuleNumber(short sdoIndex) {
                int moduleNumber;

                // The tests run from the highest block downward, so the DSP block (0x5120 and up)
                // must be checked first. Without that order, 0x5121 would match the
                // Actuator9Settings test and be taken as module 2.
                if (sdoIndex >= DspActuator1Settings) {
                    moduleNumber = 0;
                }
                else if (sdoIndex >= Actuator9Settings) {
                    moduleNumber = 2;
                }
                else {
                    // Everything below 0x5118 falls here, including indexes outside the actuator
                    // settings range such as 0x5101.
                    moduleNumber = 1;
                }

                return moduleNumber;
            }

            public static int GetRelativeActuatorNumber(short sdoIndex) {
                // The modulo by 8 works for the DSP block too, because 0x5120 is 16 above 0x5110:
                // 0x5121 gives (17 % 8) + 1 = 2. For indexes below 0x5110, C#'s % keeps the sign,
                // so 0x510F gives −1 + 1 = 0.
                return (sdoIndex - Actuator1Settings) % 8 + 1;
            }

            public static int GetAbsoluteActuatorNumber(int moduleNumber, int relativeActuatorNumber) {
                // Each part is masked to four bits before packing, so values above 15 wrap: module
                // 1 with relative 17 packs to 0x11, the same as relative 1.
                return ((moduleNumber & 0x0F) << 4) | (relativeActuatorNumber & 0x0F);
            }

            public static class ActuatorConfigSettings {
                public const byte ActModule1Address = 0x00;
                public const byte ActModule2Address = 0x01;
            }

            public enum ActuatorMapping {
                Top,
                Bottom,
                Separator,
                Isolation,
                Evac,
                Left,
                Right,
                Right2,
                Diverter
            }

            public enum ActuatorSettings {
                ActuatorType,
                OpenStateTime,
                OpenTransitionTime,
                CloseTransitionTime,
                LimitSwitchOnClose,
                LimitSwitchOnOpen
            }

            public static class BootloaderInfo {
                public const byte MajorVersion = 0x00;
                public const byte MinorVersion = 0x01;
            }

            public enum CanSettings {
                SoftwareReset,
                NodeId,
                BaudRate,
                RestoreDefaults,
                InitiateSettingsTransfer,
                InitiateMoistureCurveTransfer
            }

            public static class CanStatus {
                public const byte Status = 0x00;
                public const byte Arbitration = 0x01;
                public const byte ErrorCode = 0x02;
                public const byte ErrorWarningLimit = 0x03;
                public const byte RxErrorCount = 0x04;
                public const byte TxErrorCount = 0x05;
            }

            public enum ChassisCoefficients {
                Ap,
                Bp,
                Cp,
                Dp,
                At,
                Bt,
                Ct,
                Dt,
                /// <summary>
                /// Falls after the eight coefficients, so it has the value 8.
                /// </summary>
                CommitIndex
            }

            public enum ConstituentOffset: byte{
                NamePart1,
                NamePart2,
                NamePart3,
                Offset,
            }

            public enum DiagnosticInfo {
                DiagnosticFlags,
                CrashTask,
                CrashProgramCounter,
                DiagnosticStreamingEnabled
            }

            public enum FirmwareInfo {
                MajorVersion,
                MinorVersion,
                PatchVersion,
                BuildType,
                BuildDate,
                BuildTime
            }

            public enum LevelSensor {
                LeftLevelThreshold,
                RightLevelThreshold,
                Right2LevelThreshold,
                CapacitiveSensorEnabled,
                LevelTripSource,
                ClearDelay,
                LeftLevelDetectTare,
                RightLevelDetectTare,
                Right2LevelDetectTare
            }

            public enum ModuleCoefficients {
                Ax,
                Bx,
                Cx,
                Dx,
                Ay,
                By,
                Cy,
                Dy,
                Az,
                Bz,
                Cz,
                Dz,
                /// <summary>
                /// Falls after the twelve coefficients, so it has the value 12.
                /// </summary>
                CommitIndex
            }

            public enum ModuleInfo {
                SerialNumberPart1,
                SerialNumberPart2,
                PcbRevision,
                BomRevision,
                NodeId,
                Reset,
                TerminationEnabled
            }

            /// <summary>
            /// Sub-index layout under 0x513B: the low nibble is the field, the high nibble the
            /// 1-based grain ordinal.
            /// </summary>
            public enum MoistureGrainTypeDiscovery : byte {
                /// <summary>
                /// Values run 0–5, so every field fits in the low nibble that the summary
                /// describes.
                /// </summary>
                SupportedGrainTypeCount,
                GrainTypeModelIdentifier,
                NamePart1,
                NamePart2,
                NamePart3,
                NamePart4
            }

            public enum MoistureParameters {
                CurveCalibrationTemperature, // Reference temp.
                CurveTemperatureCoefficient,
                MoistureCurveName1,
                MoistureCurveName2,
                MoistureCurveName3,
                MoistureCurveName4,
                MoistureCurveName5,
                GrainType,
                Offset,
                SampleCount,
                ScioCropPart1,
                ScioCropPart2,
                ScioCropPart3,
                ScioCropPart4,
                ScioCropPart5,
                ScioCropPart6,
                ScioCropPart7,
                ScioCropPart8,
            }

            public enum MoistureSensor : byte {
                MoistureTareWarningThreshold,
                MoistureTareVoltage,
                MoistureTareVp,
                MoistureTareFrequency,
                Reset,
                /// <summary>
                /// An alias with the same value 4 as Reset. Converting 4 to a name (ToString,
                /// Enum.GetName) may return either member.
                /// </summary>
                MoistureCommand = Reset
            }

            public enum ScioSensor : byte {
                ExposureTime,
                AlignPeakIntensity1450,
                ResultCorrectExposureTime,
                ResultDataPresent,
                AirlinesConnected
            }

            public enum ScioSelfTest : byte {
                Stage,
                Step1Result,
                Step1Expected,
                ExposureTime,
                Step2Result,
                Step5Result,
                BeginAlign,
                EndAlign,
                Validate,
                /// <summary>
                /// Implicitly numbered, so it has the value 9.
                /// </summary>
                CalibrationWavelengthCount
            }

            public enum SoftwareVersion {
                MajorVersion,
                MinorVersion,
                PatchVersion
            }

            public enum SystemInfo {
                MoistureSensorType
            }

            public enum SystemSettings {
                GrainGageSystemType,
                MaxSubSampleCount,
                HaltOnLimitSwitchTimeout,
                HaltOnTareWarning,
                DspBoardType,
                InsertCount,
                DebugStreamingEnable,
                OverrideThreshold,
                AutoTareCheckDisabled,
                IsolationGateMode,
                AutoTareWeightEnabled,
            }

            public enum TestWeightSensor : byte {
                CupSampleVolume,
                LoadCell3Coefficient,
                /// <summary>
                /// Set explicitly to 3, so no member has the value 2.
                /// </summary>
                TestWeightTareWarningThreshold = 3
            }

            public enum WeightSensor : byte {
                MinWeightThreshold,
                FullChamberWeight,
                LoadCellCount,
                WeighTime,
                SlopeAndMotionEnabled,
                LoadCell1Coefficient,
                LoadCell2Coefficient,
                WeightTareWarningThreshold,
                RealTimeStreamingRate,
                EvacuationDelay,
                QTare,
                SlopeAndMotion1GValue,
                WeightTare,
                ChamberHeadRoom,
                WeightTripThreshold,
                ImpactDelay,
                FullBucketWeight,
                TripCapacity,
                QTareTW,
                LoadCell4Coefficient,
            }
        }

        public enum ActTpdo4 : byte {
            /// <summary>
            /// Has the value 1 in this actuator-node enum, whereas Tpdo4.ActuatorStateInfo below
            /// has the value 10. The two are not interchangeable.
            /// </summary>
            ActuatorStateInfo = 1
        }

        public enum Rpdo3 {
            /// <summary>
            /// Uses the same numbers as Tpdo3, with value 4 unused in both. Each request selector
            /// here matches the reply selector there, e.g. WeightCalibration is 1 in both.
            /// </summary>
            WeightCalibration = 1,
            ChamberCalibration = 2,
            TestWeightCalibration = 3,
            SlopeAndMotionCalibrationControl = 5,
            ScioSelfTest = 6
        }

        public enum Tpdo2 {
            /// <summary>
            /// Values encode a data kind in the low nibble, with 16 added for cycle data and 32 for
            /// sub-sample data. For example, weight data is 1 for the plot, 17 (0x11) for the cycle
            /// and 33 (0x21) for the sub-sample. Members are listed by kind, not in numeric order.
            /// </summary>
            PlotWeightData = 1,
            PlotMoistureTestWeight = 2,
            CycleWeightData = 17,
            CycleMoistureTestWeight = 18,
            SubSampleWeightData = 33,
            SubSampleMoistureTestWeight = 34,
            PlotTareCheckValues = 3,
            CycleLoadCellVoltages = 19,
            SubSampleLoadCellVoltages = 35,
            PlotUncompensatedWeightData = 4,
            CycleUncompensatedWeightData = 20,
            SubSampleUncompensatedWeightData = 36,
            /// <summary>
            /// Kind 5 has a cycle value (16 + 5 = 21) and three sub-sample values, 37–39 (32 + 5,
            /// 6, 7), but no plot member.
            /// </summary>
            CycleDependencies = 21,
            SubSampleDependencies1 = 37,
            SubSampleDependencies2 = 38,
            SubSampleDependencies3 = 39,
            PlotBulkDensity = 8,
            CycleBulkDensity = 24,
            SubSampleBulkDensity = 40,
            AdditionalCycleLoadCellVoltages = 25,
            /// <summary>
            /// Kind 10: plot 10, cycle 26 (16 + 10) and sub-cycle 42 (32 + 10).
            /// </summary>
            PlotSecondaryMoisture = 10,
            CycleSecondaryMoisture = 26,
            SubCycleSecondaryMoisture = 42
        }

        public enum Tpdo3 {
            WeightCalibration = 1,
            ChamberCalibration = 2,
            TestWeightCalibration = 3,
            SlopeAndMotionCalibration = 5,
            ScioSelfTest = 6
        }

        public enum Tpdo4 : byte {
            /// <summary>
            /// Members are numbered consecutively from 0, ending with DiagnosticSecondaryMoisture
            /// at 13.
            /// </summary>
            RealTimeWeight = 0,
            DiagnosticWeight,
            DiagnosticPlotWeightData,
            DiagnosticMoisture,
            DiagnosticMoistureDependencies,
            DiagnosticTestWeight,
            DiagnosticMiscData,
            DiagnosticTareCheckValues,
            ModuleStatus,
            DiagnosticLevelReadings,
            ActuatorStateInfo,
            AdditionalVoltages,
            DiagnosticBulkDensity,
            DiagnosticSecondaryMoisture,

            // Special values from PDO 4
            DebugStreamData = 0x80,
            CanStatus
        }
    }
}
