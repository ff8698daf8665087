using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.CAN.IO;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Modules;
using System.Globalization;
using System;

namespace ELBELIA.Devices.HM800.Commands.CAN
{
    /// <summary>
    /// Defines a type representing the TiltSettings CAN command protocol.
    /// </summary>
	public class CanDspTiltSettingsCommands : CanCommunicationCommands, IDspTiltCommands
    {
        /// <summary>
        /// These control bytes select module or chassis within one tilt command id. Retrieve and
        /// store for the module share the value 2, while chassis retrieve and store use different
        /// values (4 and 5).
        /// </summary>
        private const byte RestoreFactoryModuleCalibrationControl = 3;
        private const byte RestoreFactoryChassisCalibrationControl = 4;
        private const byte RetrieveModuleCalibrationControl = 2;
        private const byte StoreModuleCalibrationControl = 2;
        private const byte RetrieveChassicCalibrationControl = 4;
        private const byte StoreChassicCalibrationControl = 5;

        public CanDspTiltSettingsCommands(byte canAddress, ICanCommunication can, IDeviceLogger logger) : base(canAddress, can, logger) { }

        #region IDspTiltCommands interface

        /// <summary>Restores the chassis calibration settings to their factory defaults.</summary>
        /// <param name="grainGageSystem">A GrainGageSystem representing the grain gage system of the module.</param>
        /// <returns>
        /// A CommandExecutionState indicating whether the command was sent.
        /// </returns>
        public CommandExecutionState ResetChassisCalibration(GrainGageSystem grainGageSystem)
        {
            // The grainGageSystem argument is not used, and only the control byte picks what is
            // reset.
            return Execute(CanCommandId.TiltSettingsClear, new [] { RestoreFactoryChassisCalibrationControl });
        }

        /// <summary>Restores the tilt calibration settings to their factory defaults.</summary>
        /// <param name="grainGageSystem">A GrainGageSystem representing the grain gage system of the module.</param>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState ResetModuleCalibration(GrainGageSystem grainGageSystem)
        {
            return Execute(CanCommandId.TiltSettingsClear, new [] { RestoreFactoryModuleCalibrationControl });
        }

        /// <summary>Sends a command to retrieve the tilt sensor settings for the chassis.</summary>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState RetrieveChassisCalibration()
        {
            return Execute(CanCommandId.TiltSettingsGet, new [] { RetrieveChassicCalibrationControl });
        }

        /// <summary>Sends a command to request tilt sensor settings for module.</summary>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState RetrieveModuleCalibration()
        {
            return Execute(CanCommandId.TiltSettingsGet, new [] { RetrieveModuleCalibrationControl });
        }

        /// <summary>Sends a command to set the tilt sensor settings for the chassis.</summary>
        /// <param name="coefficients">A ChassisCalibrationCoefficients representing the chassis calibration to set.</param>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState StoreChassisCalibration(ChassisCalibrationCoefficients coefficients)
        {
            CHASSIS_CALIBRATION_COEFFICIENTS chassisCalibration = new CHASSIS_CALIBRATION_COEFFICIENTS
            {
                plotWeightA = (float)coefficients.PlotWeightA,
                plotWeightB = (float)coefficients.PlotWeightB,
                plotWeightC = (float)coefficients.PlotWeightC,
                plotWeightD = (float)coefficients.PlotWeightD,
                testWeightA = (float)coefficients.TestWeightA,
                testWeightB = (float)coefficients.TestWeightB,
                testWeightC = (float)coefficients.TestWeightC,
                testWeightD = (float)coefficients.TestWeightD
            };

            Logger.InfoFormatted(CultureInfo.InvariantCulture, "Storing the following chassis calibrations:{0}{1}", Environment.NewLine, chassisCalibration);
            // The payload is the control byte followed by the serialised chassis structure, so the
            // control byte must stay in front.
            var commandData = new List<byte> { StoreChassicCalibrationControl };
            commandData.AddRange(chassisCalibration.ToByteArray());
            return Execute(CanCommandId.TiltSettingsSet, commandData.ToArray());
        }

        /// <summary>Sends a command to set the tilt sensor settings for module.</summary>
        /// <param name="coefficients">A ModuleCalibrationCoefficients representing the tilt sensor calibration to set.</param>
        /// <returns>A CommandExecutionState indicating whether the command was sent.</returns>
        public CommandExecutionState StoreModuleCalibration(ModuleCalibrationCoefficients coefficients)
        {
            Logger.InfoFormatted(CultureInfo.InvariantCulture,
                "Storing the following module calibrations:\r\nAX: {0}, BX: {1}, CX: {2}, DX: {3}, AY: {4}, BY: {5}, CY: {6}, DY: {7}, AZ: {8}, BZ: {9}, CZ: {10}, DZ: {11}",
                coefficients.AX, coefficients.BX, coefficients.CX, coefficients.DX,
                coefficients.AY, coefficients.BY, coefficients.CY, coefficients.DY,
                coefficients.AZ, coefficients.BZ, coefficients.CZ, coefficients.DZ);
            // The payload is the control byte followed by twelve little-endian floats (4 bytes
            // each) in the order AX..DX, AY..DY, AZ..DZ, giving 49 bytes in total. The module
            // reads by position, so this order must not change.
            var commandData = new List<byte> { StoreModuleCalibrationControl };
            commandData.AddRange(new[] {
                coefficients.AX, coefficients.BX, coefficients.CX, coefficients.DX, 
                coefficients.AY, coefficients.BY, coefficients.CY, coefficients.DY, 
                coefficients.AZ, coefficients.BZ, coefficients.CZ, coefficients.DZ
            }.SelectMany(n => EndianAwareBitConverter.GetBytes((float)n, Endianness.Little)));
            return Execute(CanCommandId.TiltSettingsSet, commandData.ToArray());
        }

        #endregion

    }
}
