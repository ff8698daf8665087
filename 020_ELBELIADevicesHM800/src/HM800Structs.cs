/*
 * Defines the packed byte layouts of the module setup blocks and turns any of them into a byte
 * array through the interop marshaler. Each struct is marshaled field by field in declaration
 * order, or at its explicit offset. Pack = 1 removes all padding, so a struct's size is the plain
 * sum of its fields. ACTUATION_SETUP is built from an ActuationSetup and nested eight times in
 * MANUAL_SETUP.
 */
using System;
using System.Runtime.InteropServices;
using ELBELIA.Devices.HM800.Modules.Actuators;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Byte layouts of the module setups, as the modules send and receive them (packed,
    /// little-endian). The reply handlers read the same offsets.
    /// </summary>
    public static class StructExtensions
    {
        /// <summary>
        /// Marshal.SizeOf gives the unmanaged size, which can differ from the managed one:
        /// MOISTURE_CURVE's ANSI string and inline array count as their fixed 18 and 88 bytes. The
        /// value is marshaled into a temporary unmanaged block and then copied out. fDeleteOld is
        /// false because the fresh block holds nothing to free, and the finally frees the block
        /// even when marshaling throws.
        /// </summary>
        public static byte[] ToByteArray<T>(this T value) where T : struct
        {
            var size = Marshal.SizeOf<T>();
            var bytes = new byte[size];
            var buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(value, buffer, false);
                Marshal.Copy(buffer, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            return bytes;
        }
    }

    /// <summary>Analog module variants of the native device handler.</summary>
    public enum AnalogModuleType
    {
        Analog,
        DspAnalog,
    }

    /// <summary>
    /// With no padding, WeightTare sits at offset 6 and the whole struct takes 44 bytes. Reordering
    /// or retyping a field moves every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ANALOG_SETTINGS
    {
        public byte GG_Type;
        public byte NumLoadCells;
        public short LeftLDTare;
        public short RightLDTare;
        public float WeightTare;
        public short QTare;
        public short WeighTime;
        public byte SystemControl;
        public byte Reserved;
        public float LC1_Coeff;
        public float LC2_Coeff;
        public float LC3_Coeff;
        public ushort CalWeight;
        public short SM_Offset;
        public float SM_Coeff;
        public short WeightTareWarn;
        public short MoistTareWarn;
        public ushort TW_Volume;
        public short Right2LvlTare;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct MOISTURE_PT
    {
        public short moisture;
        public short voltage;
    }

    /// <summary>132 bytes, sent and read in three parts of 44.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    internal struct MOISTURE_CURVE
    {
        /// <summary>
        /// The fields before szName take 26 bytes and szName takes 18, which makes the first
        /// 44-byte part. The 22 points of 4 bytes fill the other 88, eleven points per part.
        /// </summary>
        public float fCalTemp;
        public float fTempCoeff;
        public short iEmTareVolts;
        public short iEmTareFreq;
        public float fEmvCoef;
        public float fEmfCoef;
        public float fEmzCoef;
        public short iMoistureTare;
        /// <summary>
        /// CharSet.Ansi makes this 18 single-byte characters, of which ByValTStr keeps at most 17
        /// plus a terminating null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
        public string szName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public MOISTURE_PT[] MoisturePt;
    }

    /// <summary>
    /// 36 bytes in all: three floats at 0 to 11, seven millisecond timings at 12 to 25, two floats
    /// at 26 to 33 and the tare warning at 34.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct BDS_SETUP_STRUCT
    {
        public float fCupSampleVol;
        public float fCalMultiplier;
        public float fAccelFactor;
        public ushort iVibrateTimeMS;
        public ushort iVibratePeriodMS;
        public ushort iWiperStartDelayMS;
        public ushort iWiperReturnDelayMS;
        public ushort iSettleTimeMS;
        public ushort iWeighTimeMS;
        public ushort iDumpReturnDelayMS;
        public float fLoadCellTareMV;
        public float fAcc_1GmV;
        public ushort iTareWarn;
    }

    /// <summary>
    /// Shares BDS_SETUP_STRUCT's 36-byte size and its offsets for the three leading floats, the
    /// load cell tare and the tare warning. Bytes 12 to 25, where the BDS layout keeps its seven
    /// timings, have no field here. Offset 30 holds fQTare where BDS_SETUP_STRUCT has fAcc_1GmV.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 36)]
    internal struct DSP_SETUP_STRUCT
    {
        [FieldOffset(0)] public float fCupSampleVol;
        [FieldOffset(4)] public float fCalMultiplier;
        [FieldOffset(8)] public float fAccelFactor;
        [FieldOffset(26)] public float fLoadCellTareMV;
        [FieldOffset(30)] public float fQTare;
        [FieldOffset(34)] public ushort iTareWarn;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct CHASSIS_CALIBRATION_COEFFICIENTS
    {
        public float plotWeightA;
        public float plotWeightB;
        public float plotWeightC;
        public float plotWeightD;
        public float testWeightA;
        public float testWeightB;
        public float testWeightC;
        public float testWeightD;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct CLASSIC_STATE_MACHINE_SETUP
    {
        public ushort bottomOST;
        public ushort midOST;
        public ushort topOST;
        public ushort levelDetectDelay;
        public ushort weightHoldOffTime;
        public ushort clearingDelay;
        public ushort levelDetectOpenThreshold;
        public ushort levelDetectCloseThreshold;
        public ushort weighTime;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ACTUATION_SETUP
    {
        /// <summary>
        /// In an unchecked context the byte casts keep only the low eight bits of the number and
        /// type. Convert.ToUInt16 throws OverflowException for a transition time outside 0 to
        /// 65535.
        /// </summary>
        public ACTUATION_SETUP(ActuationSetup setup)
        {
            ActuatorNumber = (byte)setup.ActuatorNumber;
            ActuatorType = (byte)setup.ActuatorType;
            LimitSwitchPresent = setup.LimitSwitchPresent ? (byte)1 : (byte)0;
            TransitionTime = Convert.ToUInt16(setup.TransitionTime);
        }

        public byte ActuatorNumber;
        public byte ActuatorType;
        public byte LimitSwitchPresent;
        public ushort TransitionTime;

        public override string ToString() =>
            $"Actuator {ActuatorNumber}: type {ActuatorType}, limit switch {LimitSwitchPresent}, transition {TransitionTime} ms";
    }

    /// <summary>
    /// Eight 5-byte setups make 40 bytes, ordered open then close for actuators 1 to 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct MANUAL_SETUP
    {
        public ACTUATION_SETUP Actuator1OpenSetup;
        public ACTUATION_SETUP Actuator1CloseSetup;
        public ACTUATION_SETUP Actuator2OpenSetup;
        public ACTUATION_SETUP Actuator2CloseSetup;
        public ACTUATION_SETUP Actuator3OpenSetup;
        public ACTUATION_SETUP Actuator3CloseSetup;
        public ACTUATION_SETUP Actuator4OpenSetup;
        public ACTUATION_SETUP Actuator4CloseSetup;

        public override string ToString() => string.Join(Environment.NewLine, Actuator1OpenSetup, Actuator1CloseSetup,
            Actuator2OpenSetup, Actuator2CloseSetup, Actuator3OpenSetup, Actuator3CloseSetup, Actuator4OpenSetup, Actuator4CloseSetup);
    }
}
