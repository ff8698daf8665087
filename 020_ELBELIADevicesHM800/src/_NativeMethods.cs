/*
 * Binds the managed HM800 code to the native device handler through P/Invoke. It covers connecting
 * and disconnecting, generic CAN sends, module housekeeping such as serial number, versions, reset
 * and firmware upload, and per-module work for analog, BDS, DSP test-weight, console, actuator and
 * classic state machine calls. The class keeps no state. Every method is a static extern returning
 * an int from the native side, and most take the target module's CAN address as the first byte.
 */
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Every entry point lives in ELBELIA.800.DeviceHandler.dll, so each declaration must match
    /// the native signature exactly; a wrong parameter type or order corrupts the call stack rather
    /// than raising a managed error.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// No CallingConvention or CharSet is set on most imports, so they use the platform default
        /// calling convention (stdcall on 32-bit Windows) and ANSI string marshalling. weighTime is
        /// 16-bit unsigned, so it ranges from 0 to 65535.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BdsCycleGetData(byte canAddr, ushort weighTime);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BdsDataRequest(byte canAddr, ushort weighTime);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BdsDumpClose(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BdsDumpCycle(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BdsDumpOpen(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BdsGetSetup(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BdsLevelCycle(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BdsLevelExtend(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BdsLevelRetract(byte canAddr);
        
        /// <summary>
        /// The setup value goes without ref, so the native export must take it in the form default
        /// marshalling gives that type. Adding or removing ref on either side makes the native code
        /// misread the data.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BdsPutSetup(byte canAddr, BDS_SETUP_STRUCT pSettingsBds);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BdsQtrDataRequest(byte canAddr, ushort weighTime);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BdsResetSetup(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BdsTareLoadCell(byte canAddr);

        /// <summary>
        /// AnalogModuleType marshals as its underlying integer type, so the native parameter must
        /// have the same width. adcTime, gain and bias each travel as a single byte.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int GetAnalogReading(byte canAddr, AnalogModuleType moduleType, byte adcTime, byte gain, byte bias);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int GetBuildTime(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int GetCanStatus(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int GetConsoleSwitches(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int GetEmSensor(byte canAddr, AnalogModuleType moduleType, byte control);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int GetFifoStatus();

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int GetLevelReadings(byte canAddr, AnalogModuleType moduleType);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int GetManualSetup(byte canAddr);

		[DllImport("ELBELIA.800.DeviceHandler.dll")]
		internal static extern int GetSerialNumber(byte canAddr);

		/// <summary>
		/// The managed name GetTempature differs from the export, so EntryPoint is what binds it to
		/// GetTemperature. Renaming the method keeps the binding; changing EntryPoint breaks it.
		/// </summary>
		[DllImport("ELBELIA.800.DeviceHandler.dll", EntryPoint="GetTemperature")]
		internal static extern int GetTempature(byte canAddr);

		[DllImport("ELBELIA.800.DeviceHandler.dll", EntryPoint="GetVoltage")]
		internal static extern int GetVoltage(byte canAddr);

		/// <summary>
		/// Takes six single bytes and no module address. The argument order must match the native
		/// parameter list exactly, since a swap still compiles.
		/// </summary>
		[DllImport("ELBELIA.800.DeviceHandler.dll")]
		internal static extern int ResetFifo(byte canTx, byte canRx, byte usbTx, byte usbRx, byte rx232Tx, byte rs232Rx);

		[DllImport("ELBELIA.800.DeviceHandler.dll")]
		internal static extern int SetLevelThreshold(byte canAddr, AnalogModuleType moduleType, ushort thresholdA, ushort thresholdB, byte control);

		[DllImport("ELBELIA.800.DeviceHandler.dll")]
		internal static extern int SetManualSetup(byte canAddr, MANUAL_SETUP manualSetup);
	
		/// <summary>
		/// Takes one byte for each of four actuator LEDs plus a brightness byte. SetStopGoLight
		/// below orders its bytes as brightness, blink mode, colour.
		/// </summary>
		[DllImport("ELBELIA.800.DeviceHandler.dll")]
		internal static extern int SetPanelLights(byte canAddr, byte act1Led, byte act2Led, byte act3Led, byte act4Led, byte dimBright);

		[DllImport("ELBELIA.800.DeviceHandler.dll")]
		internal static extern int SetStopGoLight(byte canAddr, byte dimBright, byte blinkSolid, byte color);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int CheckCANConnectionStatus();

        /// <summary>
        /// CharSet.Unicode makes portName and commandFileFolderPath arrive as UTF-16 strings; this
        /// is the only wide-string import here. modules goes as a pointer to the array's bytes, so
        /// modulesLength must not exceed modules.Length or the native side reads past the array.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll", CharSet = CharSet.Unicode)]
		internal static extern int Connect(byte[] modules, int modulesLength, string portName, string commandFileFolderPath);

		[DllImport("ELBELIA.800.DeviceHandler.dll")]
		internal static extern int Disconnect();

		/// <summary>
		/// EntryPoint maps GetActuatorStatus to the export GetActuatorStatusReply; ControlActuator
		/// is bound the same way to ControlActuatorReply.
		/// </summary>
		[DllImport("ELBELIA.800.DeviceHandler.dll", EntryPoint="GetActuatorStatusReply")]
		internal static extern int GetActuatorStatus(byte canAddr);

		[DllImport("ELBELIA.800.DeviceHandler.dll")]
		internal static extern int GetBuildNumber(byte canAddr);

		[DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int GetHardwareId(byte canAddr);

		/// <summary>
		/// The pipe name is written back into the StringBuilder as an ANSI string. The builder's
		/// capacity sets the buffer size the native side may fill, so the caller must allocate it
		/// large enough first. With BestFitMapping off and ThrowOnUnmappableChar on, a character
		/// with no ANSI equivalent raises an exception instead of being swapped for a look-alike.
		/// </summary>
		[DllImport("ELBELIA.800.DeviceHandler.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern int GetTransportPipeName([MarshalAs(UnmanagedType.LPStr)] StringBuilder pipeName);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int ResetModule(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int ResetOS(byte canAddr);

        /// <summary>
        /// No length goes with uniqueModuleId, so the array must hold at least as many bytes as the
        /// native function reads.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
		internal static extern int SetNodeId(byte canAddr, byte[] uniqueModuleId, byte nodeId);

		/// <summary>
		/// Sends only a control byte; the data-carrying uploads below pass the image as a byte
		/// array with a separate uint length.
		/// </summary>
		[DllImport("ELBELIA.800.DeviceHandler.dll", EntryPoint="UpdateFirmwareCm")]
		internal static extern int UpdateFirmwareCm(byte canAddr, byte control);

		/// <summary>
		/// dataLength is passed apart from data, so it must not exceed data.Length; the DSP and M2
		/// uploads follow the same pattern.
		/// </summary>
		[DllImport("ELBELIA.800.DeviceHandler.dll", EntryPoint="UpdateFirmwareDt")]
		internal static extern int UpdateFirmwareDt(byte canAddr, uint dataLength, byte[] data);

		[DllImport("ELBELIA.800.DeviceHandler.dll", EntryPoint="UpdateDspFirmware")]
		internal static extern int UpdateDspFirmware(byte canAddr, uint dataLength, byte[] data);

		[DllImport("ELBELIA.800.DeviceHandler.dll", EntryPoint="UpdateM2Firmware")]
		internal static extern int UpdateM2Firmware(byte canAddr, uint dataLength, byte[] data);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int GetWeightData(byte canAddr, AnalogModuleType moduleType, byte control, ushort weighTime);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int GetMoistureData(byte canAddr, AnalogModuleType moduleType);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int RetrieveAnalogSettings(byte canAddr, AnalogModuleType moduleType);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int RestoreAnalogDefaultSettings(byte canAddr, AnalogModuleType moduleType, GrainGageSystem grainGageSystem);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int RestoreAnalogDefaultMoistureCurve(byte canAddr, AnalogModuleType moduleType, GrainGageSystem grainGageSystem);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int TareAnalog(byte canAddr, AnalogModuleType moduleType, byte control);

        // Actuator 
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern Int32 OpenActuator(ACTUATION_SETUP actuationSetup);

		/// <summary>
		/// data is a char array under the default ANSI setting, so each character is converted to
		/// one ANSI byte. length is a byte, so one call sends at most 255 characters, and length
		/// must not exceed data.Length.
		/// </summary>
		[DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern Int32 Print(byte canAddr, Char[] data, byte length);

        /// <summary>
        /// OpenActuator and CloseActuator take the whole setup as one value, with no separate CAN
        /// address parameter.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern Int32 CloseActuator(ACTUATION_SETUP actuationSetup);

        /// <summary>
        /// Unlike the other per-module imports, the CAN address is the last argument. The order is
        /// actuator, limit-switch bit field, drive state, 16-bit drive time, end state, and it must
        /// match the export, since a swapped byte still compiles.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll", EntryPoint = "ControlActuatorReply")]
        internal static extern Int32 ControlActuator(byte actuator, byte LsBitField, byte driveState, UInt16 driveTime, byte endState, byte CanAddress);

        /// <summary>
        /// settings is passed with ref, while the BDS, DSP, manual and actuation setups are not;
        /// the native parameter must match that choice. StoreMoistureCurve and
        /// StartClassicStateMachine also use ref.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int StoreSettings(byte canAddr, AnalogModuleType moduleType, ref ANALOG_SETTINGS settings);

        /// <summary>
        /// Both moisture-curve calls carry a part byte alongside the module type.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int StoreMoistureCurve(byte canAddr, AnalogModuleType moduleType, ref MOISTURE_CURVE moistureCurve, byte part);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int RetrieveMoistureCurve(byte canAddr, AnalogModuleType moduleType, byte part);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int CheckMoistureTare(byte canAddr, AnalogModuleType moduleType);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int CheckWeightTare(byte canAddr, AnalogModuleType moduleType, System.UInt16 weighTime);

        // BDS
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BdsCheckTare(byte canAddr, System.UInt16 weighTime);

        /// <summary>
        /// The calibration calls are separate exports with no shared managed state. Whatever
        /// sequence they form, from Begin through the detect steps to Finish or Abort, is kept by
        /// the callers and the native library, not here.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BeginAnalogWeightCalibration(byte canAddr, AnalogModuleType moduleType);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BeginAnalogFirstWeightDetect(byte canAddr, AnalogModuleType moduleType);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BeginAnalogSecondWeightDetect(byte canAddr, AnalogModuleType moduleType);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BeginAnalogThirdWeightDetect(byte canAddr, AnalogModuleType moduleType);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int FinishAnalogWeightCalibration(byte canAddr, AnalogModuleType moduleType);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BeginAnalogSMCalibration(byte canAddr, AnalogModuleType moduleType);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int FinishAnalogSMCalibration(byte canAddr, AnalogModuleType moduleType);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int AbortAnalogCalibration(byte canAddr, AnalogModuleType moduleType);
        
        // Flush Classic
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int FlushClassic(byte canAddr, bool shutdownAfterFlush);

        /// <summary>
        /// FlushClassic above passes a bool, which default marshalling sends as a 4-byte Win32
        /// BOOL, so the native parameter must be 4 bytes wide.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int StartClassicStateMachine(byte canAddr, ref CLASSIC_STATE_MACHINE_SETUP setup);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int ShutdownClassicStateMachine(byte canAddr);

        /// <summary>
        /// calibrationWeight is 16-bit unsigned, from 0 to 65535; BeginDspTestWeightCalibration
        /// takes the same.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BeginBDSWeightCalibration(byte canAddr, ushort calibrationWeight);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BeginBDSWeightDetect(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int FinishBDSWeightCalibration(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BeginBDSSMCalibration(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int FinishBDSSMCalibration(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int AbortBDSCalibration(byte canAddr);

        // DSP
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int GetDspTestWeight(byte canAddr, byte control, System.UInt16 weighTime);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int SetupDspStreaming(byte canAddr, byte conrol, byte rate);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int GetDspTestWeightSetup(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int PutDspTestWeightSetup(byte canAddr, DSP_SETUP_STRUCT pSettingsBDS);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int TareDspTestWeight(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int ResetDspTestWeightSetup(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int CheckDspTestWeightTare(byte canAddr, System.UInt16 weighTime);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BeginDspTestWeightCalibration(byte canAddr, ushort calibrationWeight);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BeginDspTestWeightDetect(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int FinishDspTestWeightCalibration(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int BeginDspTestWeightSMCalibration(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int FinishDspTestWeightSMCalibration(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int AbortDspTestWeightCalibration(byte canAddr);
        
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int RetrieveDspFirmwareVersion(byte canAddr);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int RetrieveM2FirmwareVersion(byte canAddr);

        /// <summary>
        /// This is the general send. cmdType carries CommandType flags, so modes combine in one
        /// value; for example, WithReply | CalcTimeout is 0x21. CommandType is an int-based enum
        /// and marshals as 32 bits. data goes as a pointer with dataLength set apart, so dataLength
        /// must not exceed data.Length.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int SendCANCommand(byte canAddr, byte cmdId, CommandType cmdType, int cmdTimeout, int dataLength, byte[] data);

        /// <summary>
        /// The fixed-mode sends below carry the mode in the export name instead of a CommandType
        /// value. Only this one and SendCANCommand take an explicit timeout.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int SendCANCommandWithReply(byte canAddress, byte cmdID, int cmdTimeout, int dataLength, byte[] data);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int SendCANCommandNoReply(byte canAddress, byte cmdID, int dataLength, byte[] data);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int SendCANCommandWithReplyAndNoTimeout(byte canAddress, byte cmdID, int dataLength, byte[] data);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int SendCANCommandWithReplyAndDefaultTimeout(byte canAddress, byte cmdID, int dataLength, byte[] data);

        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int SendCANCommandNoReplyAndDefaultTimeout(byte canAddress, byte cmdID, int dataLength, byte[] data);

        /// <summary>
        /// Registration passes only a command id, with no module address.
        /// </summary>
        [DllImport("ELBELIA.800.DeviceHandler.dll")]
        internal static extern int RegisterUnsolicitedCANCommand(byte cmdID);
    }

    /// <summary>
    /// The type of weight operation to perform
    /// </summary>
    public enum TareType
    {
        /// <summary>
        /// Weight tare
        /// </summary>
        Weight,

        /// <summary>
        /// Test weight tare
        /// </summary>
        TestWeight,

        /// <summary>
        /// Moisture tare
        /// </summary>
        Moisture
    }
}
