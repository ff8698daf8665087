using System;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.CAN.IO;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.HM800.Commands.CAN;
using System.Globalization;

namespace ELBELIA.Devices.HM800.Commands.CAN
{
    /// <summary>Defines a type representing the DSP analog module CAN command protocol.</summary>
	public class CanDspAnalogCommands : CANAnalogCommands, IDspCommands
    {
        /// <summary>
        /// These control bytes are the first data byte and select the sub-operation inside one CAN
        /// command id. Values repeat across ids (for example, 4 is used both to finish weight
        /// calibration and to retrieve smart weight), so a value only has meaning together with its
        /// command id.
        /// </summary>
        private const byte AbortCalibrationControl = 8;
        private const byte BeginFirstSideCalibrationControl = 2;
        private const byte BeginSmCalibrationControl = 6;
        private const byte BeginTestWeightCalibrationControl = 1;
        private const byte FinishSmCalibrationControl = 7;
        private const byte FinishWeightCalibrationControl = 4;
        private const byte StartSmartWeightControl = 3;
        private const byte RetrieveSmartWeightControl = 4;

        private const byte StartSmartTestWeightControl = 3;
        private const byte RetrieveSmartTestWeightControl = 4;

        /// <summary>
        /// Timeouts are in milliseconds. NoTimeout (-1) goes with AcknowledgeOnly commands, which
        /// are not waited on for a data reply.
        /// </summary>
        private const int RetrieveSmartWeightDataTimeout = 3000;
        private const int RetrieveSmartTestWeightDataTimeout = 3000;

        private const int NoTimeout = -1;
        private const int CommandTimeout = 1250;
        private const int FinalFirmwareChunkTimeout = 60000;
        /// <summary>
        /// A tare gets a fixed 10000 ms on top of the weigh time instead of the usual 1250 ms. For
        /// example, a 5000 ms weigh time gives a 15000 ms timeout.
        /// </summary>
        private const int TestWeightTareTimeAllowance = 10000;


        protected internal const byte GetEm2SensorInfoControl = 3;

        public CanDspAnalogCommands(byte canAddress, ICanCommunication can, IDeviceLogger logger) : base(canAddress, can, logger) { }

        #region Implementation of IDspCommands

        /// <summary>Sends a command to abort the test weight calibration process.</summary>
		/// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
		/// <remarks>This command is only supported in older versions of firmware</remarks>
        public CommandExecutionState AbortTestWeightCalibration()
        {
            return Execute(CanCommandId.TestWeightSetup, new[] { AbortCalibrationControl }, NoTimeout, CanCommandType.AcknowledgeOnly);
        }

        /// <summary>
        /// Starts the smart weight empty test weight calibration.
        /// </summary>
        /// <param name="calibrationWeight">The calibration weight.</param>
        /// <returns>The command execution state.</returns>
        /// <remarks>This command is only supported in older versions of firmware</remarks>
        public CommandExecutionState BeginEmptyTestWeightCalibration(int calibrationWeight)
        {
            // The weight is cast to ushort and sent as two little-endian bytes, so values outside
            // 0 to 65535 wrap. For example, 70000 is sent as 4464.
            var weighMilliseconds = EndianAwareBitConverter.GetBytes((ushort)calibrationWeight, Endianness.Little);
            return Execute(CanCommandId.TestWeightSetup, new[] { BeginTestWeightCalibrationControl, weighMilliseconds[0], weighMilliseconds[1] }, NoTimeout, CanCommandType.AcknowledgeOnly);
        }

        /// <summary>Starts the accelerometer test weight calibration process.</summary>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        /// <remarks>This command is only supported in older versions of firmware</remarks>
        public CommandExecutionState BeginTestWeightAccelerometerCalibration()
        {
            return Execute(CanCommandId.TestWeightSetup, new[] { BeginSmCalibrationControl }, NoTimeout, CanCommandType.AcknowledgeOnly);
        }

        /// <summary>Starts the load cell test weight calibration process.</summary>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        /// <remarks>This command is only supported in older versions of firmware</remarks>
        public CommandExecutionState BeginTestWeightCalibration()
        {
            return Execute(CanCommandId.TestWeightSetup, new[] { BeginFirstSideCalibrationControl }, NoTimeout, CanCommandType.AcknowledgeOnly);
        }
        public CommandExecutionState StartSmartWeightWeigh(int weighTime)
        {
            // The timeout is the weigh time plus the normal command allowance, so a 2000 ms weigh
            // waits 3250 ms before the command times out.
            return Execute(CanCommandId.SmartWeight, new[] { StartSmartWeightControl }, weighTime + CommandTimeout);
        }

        public CommandExecutionState RetrieveSmartWeight()
        {
            return Execute(CanCommandId.SmartWeight, new[] { RetrieveSmartWeightControl }, RetrieveSmartWeightDataTimeout);
        }

        /// <summary>Sends a command to start the check test weight tare process.</summary>
        /// <param name="weighTime">An Integer representing the weigh time of the operation in milliseconds.</param>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState CheckTestWeightTare(int weighTime)
        {
            return Execute(CanCommandId.TestWeightEmptyCheck, weighTime + CommandTimeout);
        }

        /// <summary>Configures the data stream of the module.</summary>
        /// <param name="control">A Byte representing the control signal for the command.</param>
        /// <param name="rate">A Byte representing the rate of the data stream.</param>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState ConfigureDataStream(byte control, byte rate)
        {
            return Execute(CanCommandId.DataStreamSetup, new[] { control, rate }, CommandTimeout);
        }

        /// <summary>Sends a command to finish the accelerometer test weight calibration process.</summary>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        /// <remarks>This command is only supported in older versions of firmware</remarks>
        public CommandExecutionState FinishTestWeightAccelerometerCalibration()
        {
            return Execute(CanCommandId.TestWeightSetup, new[] { FinishSmCalibrationControl }, NoTimeout, CanCommandType.AcknowledgeOnly);
        }

        /// <summary>Sends a command to finish the load cell test weight calibration process.</summary>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        /// <remarks>This command is only supported in older versions of firmware</remarks>
        public CommandExecutionState FinishTestWeightCalibration()
        {
            return Execute(CanCommandId.TestWeightSetup, new[] { FinishWeightCalibrationControl }, NoTimeout, CanCommandType.AcknowledgeOnly);
        }

        /// <summary>Sends a command to request test weight dump of all sensor settings and uncalibrated data values.</summary>
        /// <param name="weighTime">An Integer representing the weigh time of the operation in milliseconds.</param>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState RequestTestWeight(int weighTime)
        {
            return Execute(CanCommandId.TestWeightRequest, weighTime + CommandTimeout);
        }

        /// <summary>Resets the test weight settings for the DSP.</summary>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState ResetTestWeightSettings()
        {
            return Execute(CanCommandId.ResetTestWeightSettings);
        }

        /// <summary>Retrieve the firmware version from the DSP board.</summary>
        /// <returns>A CommandExecutionState indicating whether the command as sent.</returns>
        public CommandExecutionState RetrieveDspFirmwareVersion()
        {
            return Execute(CanCommandId.SoftwareVersion);
        }

        /// <summary>Sends a command to retrieve the smart test weight data.</summary>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState RetrieveSmartTestWeightData()
        {
            return Execute(CanCommandId.TestWeightPerformSm, new[] { RetrieveSmartTestWeightControl }, RetrieveSmartTestWeightDataTimeout);
        }

        /// <summary>Sends a command to retrieve the settings for the smart test weights.</summary>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState RetrieveTestWeightSettings()
        {
            return Execute(CanCommandId.TestWeightGetCal);
        }

        /// <summary>Sends a command to start the smart test weight weigh.</summary>
        /// <param name="weighTime">Weigh time in milliseconds.</param>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState StartTestWeightSmartWeigh(int weighTime)
        {
            return Execute(CanCommandId.TestWeightPerformSm, new[] { StartSmartTestWeightControl }, weighTime + CommandTimeout);
        }

        /// <summary>Stores the test weight settings for the module.</summary>
        /// <param name="dspSettings">A DspSettings representing the dsp settings for the module.</param>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState StoreTestWeightSettings(DspSettings dspSettings)
        {
            // Doubles are narrowed to float and the tare warning to ushort to fit the fixed layout
            // that ToByteArray serialises. The boolean is sent as a float factor of 1 or 0.
            DSP_SETUP_STRUCT setupStructure = new DSP_SETUP_STRUCT()
            {
                fCalMultiplier =(float)dspSettings.ConversionMultiplier,
                fAccelFactor = dspSettings.SlopeAndMotionCompensationEnabled ? 1 : 0,
                fCupSampleVol =(float)dspSettings.TestWeightChamberVolume,
                fLoadCellTareMV =(float)dspSettings.LoadCellTareVoltage,
                iTareWarn = (ushort)dspSettings.TestWeightTareWarning,
                fQTare =(float)dspSettings.TestWeightQTare
            };

            Logger.InfoFormatted(CultureInfo.InvariantCulture, 
                "Storing the following bds settings:{0}{1}",
                Environment.NewLine,
                setupStructure);

            return Execute(CanCommandId.TestWeightSetCal, setupStructure.ToByteArray());
        }

        /// <summary>Sends a command to tare load cell for test weight calibration process.</summary>
        /// <param name="weighTime">An Integer representing the weigh time of the operation in milliseconds.</param>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState TareTestWeightLoadCell(int weighTime)
        {
            var minimumTestWeightTareTime = weighTime + TestWeightTareTimeAllowance;
            return Execute(CanCommandId.TestWeightTare, minimumTestWeightTareTime);
        }

        /// <summary>Sends the next block of the DSP firmware to the module.</summary>
        /// <param name="chunk">A byte[] representing the next firmware block to send.</param>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
		public CommandExecutionState UpdateDspFirmware(byte[] chunk)
        {
            var firmware = GetFirmwareUpdatePacket(chunk);
            // An empty chunk marks the last firmware block. The module gets 60000 ms to answer it
            // instead of 1250 ms.
            return Execute(CanCommandId.DspFirmwareUpdate, firmware, chunk.Length == 0 ? FinalFirmwareChunkTimeout : CommandTimeout);
        }
        /// <summary>Retrieves the latest em2 firmware version in the module.</summary>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState RetrieveM2FirmwareVersion()
        {
            return GetEm2SensorInfo();
        }

        /// <summary>
        /// Gets em2 sensor information from the module.
        /// </summary>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState GetEm2SensorInfo()
        {
            return Execute(CanCommandId.EM2CommandControl, new[] { GetEm2SensorInfoControl}, CommandTimeout);
        }

        /// <summary>Sends the next block of the em2 firmware to the module.</summary>
        /// <param name="chunk">A byte[] representing the next firmware block to send.</param>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState UpdateM2Firmware(byte[] chunk)
        {
            var  firmware = GetFirmwareUpdatePacket(chunk);
            return Execute(CanCommandId.M2SensorFirmwareUpdate, firmware, chunk.Length == 0 ? FinalFirmwareChunkTimeout : CommandTimeout);
        }
        /// <summary>Retrieves the raw DSP data</summary>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState RetrieveRawDspData()
        {
            // The bytes sent here are a fixed request payload for the EM2Debug command.
            return Execute(CanCommandId.EM2Debug, new byte[] { 0, 0, 7 }, CommandTimeout);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The packet is a 2-byte little-endian chunk length followed by the chunk, padded with
        /// zeros to at least 7 bytes. A 3-byte chunk gives 7 bytes with length 3, and an empty
        /// final chunk gives 7 bytes with length 0.
        /// </summary>
        private byte[] GetFirmwareUpdatePacket(byte[] chunk)
        {
            var size = chunk.Length + 2;

            if (size < 7)
            {
                size = 7;
            }

            var packet = new byte[size];

            if (chunk.Length != 0)
            {
                chunk.CopyTo(packet, 2);
            }

            // The length is taken from the chunk, not from the padded size, so the receiver can
            // ignore the padding. Chunks over 65535 bytes would wrap in the ushort cast.
            var length = EndianAwareBitConverter.GetBytes((ushort)chunk.Length, Endianness.Little);

            packet[0] = length[0];
            packet[1] = length[1];

            return packet;
        }

        #endregion

    }
}
