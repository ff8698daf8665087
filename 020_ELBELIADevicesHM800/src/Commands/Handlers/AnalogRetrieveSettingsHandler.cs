using System;
using System.Diagnostics.CodeAnalysis;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Represents a command handler for the retrieval of analog module settings from a profile
    /// </summary>
    public class AnalogRetrieveSettingsHandler : ModuleCommandReplyHandler<AnalogModule>
    {
        /// <summary>
        /// Set when an integrity failure (status 0x02) triggers a reset and retry. A second 0x02
        /// while it is set fails the command, so only one retry is made. It is cleared on success
        /// and on error.
        /// </summary>
        private bool _resetting;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogRetrieveSettingsHandler"/> class.
        /// </summary>
        /// <param name="module">
        /// Analog module to initialize the command handler for
        /// </param>
        public AnalogRetrieveSettingsHandler(AnalogModule module)
            : base(module)
        {
        }

        /// <summary>
        /// Handles the error.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <param name="commandFinalizer">The command finalizer.</param>
        /// <returns>true if handled</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", 
            Justification = "Error is a generic exception thrown by the handler")]
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            if(!commandFinalizer.HasCommand(Command.AnalogRetrieveSettings))
                return false;

            // Clearing the flag lets a later retrieve attempt its own single retry.
            _resetting = false;
            
            // find any properties that the query was waiting on and notify
            Module.NotifyPropertyQueryError("LoadCellCount", error);
            Module.NotifyPropertyQueryError("LeftLevelTare", error);
            Module.NotifyPropertyQueryError("RightLevelTare", error);
            Module.NotifyPropertyQueryError("WeightTare", error);
            Module.NotifyPropertyQueryError("QTare", error);
            Module.NotifyPropertyQueryError("WeighTime", error);
            Module.NotifyPropertyQueryError("LoadCell1Coefficient", error);
            Module.NotifyPropertyQueryError("LoadCell2Coefficient", error);
            Module.NotifyPropertyQueryError("LoadCell3Coefficient", error);
            Module.NotifyPropertyQueryError("CalibrationWeight", error);
            Module.NotifyPropertyQueryError("SlopeAndMotionOffset", error);
            Module.NotifyPropertyQueryError("SlopeAndMotion1GVoltage", error);
            Module.NotifyPropertyQueryError("WeightTareWarningThreshold", error);
            Module.NotifyPropertyQueryError("MoistureTareWarning", error);
            Module.NotifyPropertyQueryError("TestWeightVolume", error);

            // Optimization, SlopeAndMotionCompensationEnabled and Right2LevelTare are set by Parse
            // but receive no query-error notification here.
            var exception = commandFinalizer.TransformException(Command.AnalogRetrieveSettings, error);
            commandFinalizer.Finalize(Command.AnalogRetrieveSettings, exception);
            return true;
        }

        /// <summary>
        /// Parses the specified data.
        /// </summary>
        /// <param name="unsolicited">
        /// A value indicating whether this is reply data from an unsolicited command.
        /// </param>
        /// <param name="data">
        /// The data that needs to be parsed. The first byte of <paramref name="data"/> will contain
        /// the command status byte.
        /// </param>
        /// <param name="commandFinalizer">
        /// The command finalizer used to finalize the command and get replies to get settings.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", 
            Justification = "Error is a generic exception thrown by the handler")]
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            if(!commandFinalizer.HasCommand(Command.AnalogRetrieveSettings))
                return false;

            // At least 43 bytes are needed to reach the last fixed field at offsets 41 and 42.
            if (!ValidateDataMinimumLength(data, 43, commandFinalizer))
                return false;
            
            var responseCode = data[0];
            // Status 0 and 1 mean success. Anything higher is an error code.
            if (responseCode > 0x01)
            {
                if (responseCode == 0x02)
                {
                    // only one retry - this is a hack - should be IModuleCommandResponseHandler-based
                    // general retry mechanism
                    if (_resetting)
                    {
                        var resetFailedError = GetPacketError(global::ELBELIA.Devices.Properties.Resource.AnalogErrorSettingsIntegrityFailedResetFailed,
                            data, GetType().Name);
                        Module.Logger.Error(resetFailedError.Message);
                        HandleError(resetFailedError, commandFinalizer);
                        return true;
                    }
                    // The flag must be set before the reset is issued, because the retried reply
                    // may arrive before ResetAndRetryRetrievingSettings returns.
                    _resetting = true;
                    // we have to handle these packets, and then reply can come back
                    // and an exception propagate out (via Handle) because the response handler
                    // isn't set up to handle a reply that comes back before the Handle call has
                    // returned
                    var resetError = Module.ResetAndRetryRetrievingSettings();
                    if(resetError != null)
                        HandleError(resetError, commandFinalizer);
                    // Returns without finalizing, so the command stays pending for the retried
                    // reply.
                    return true;
                }

                // Codes 0x03 and above raise the error and return without decoding the fields
                // below.
                if (responseCode == 0x03)
                {
                    var invalidControlCodeError = GetPacketError(global::ELBELIA.Devices.Properties.Resource.CommandErrorInvalidControlCode,
                            data, GetType().Name);
                    Module.Logger.Error(invalidControlCodeError.Message);
                    HandleError(invalidControlCodeError, commandFinalizer);
                }
                else
                {
                    var statusCodeError = GetPacketError(global::ELBELIA.Devices.Properties.Resource.CommandErrorStatusCodeGreaterThan1,
                        data, GetType().Name);
                    Module.Logger.Error(statusCodeError.Message);
                    HandleError(statusCodeError, commandFinalizer);
                }
                return true;
            }

            try
            {
                // Byte 1 is skipped. The multi-byte fields that follow are little-endian at fixed
                // offsets.
                int loadCells = data[2];
                int leftLevelTare = EndianAwareBitConverter.ToInt16(data.SubArray(3, 2), 0, Endianness.Little);
                int rightLevelTare = EndianAwareBitConverter.ToInt16(data.SubArray(5, 2), 0, Endianness.Little);
                double weightTare = EndianAwareBitConverter.ToSingle(data.SubArray(7, 4), 0, Endianness.Little);
                // The raw value is in ten-thousandths. For example, 2500 gives 0.25.
                double qTare = EndianAwareBitConverter.ToInt16(data.SubArray(11, 2), 0, Endianness.Little)/10000.0;
                int weighTime = EndianAwareBitConverter.ToInt16(data.SubArray(13, 2), 0, Endianness.Little);

                // Bit 1 of byte 15 selects the optimization and bit 0 enables slope and motion
                // compensation. Byte 16 is not read.
                var optimization = (AnalogOptimization)Enum.ToObject(typeof(AnalogOptimization), data[15].GetBit(1));

                var slopeAndMotionEnabled = data[15].IsBitSet(0);

                double loadCell1Cal = EndianAwareBitConverter.ToSingle(data.SubArray(17, 4), 0, Endianness.Little);
                double loadCell2Cal = EndianAwareBitConverter.ToSingle(data.SubArray(21, 4), 0, Endianness.Little);
                double loadCell3Cal = EndianAwareBitConverter.ToSingle(data.SubArray(25, 4), 0, Endianness.Little);
                // Only bytes 29 and 30 are used, as an unsigned 16-bit value.
                double calWeight = EndianAwareBitConverter.ToUInt16(data.SubArray(29, 4), 0, Endianness.Little);

                int slopeAndMotionOffset = EndianAwareBitConverter.ToInt16(data.SubArray(31, 2), 0, Endianness.Little);
                double slopeAndMotion1GVoltage = EndianAwareBitConverter.ToSingle(data.SubArray(33, 4), 0, Endianness.Little);
                double weightTareWarningThreshold = EndianAwareBitConverter.ToInt16(data.SubArray(37, 2), 0, Endianness.Little);
                // The raw value is in hundredths. For example, 1250 gives 12.5.
                double moistureTareWarning = EndianAwareBitConverter.ToInt16(data.SubArray(39, 2), 0, Endianness.Little)*.01;
                double testWeightVolume = EndianAwareBitConverter.ToUInt16(data.SubArray(41, 2), 0, Endianness.Little);

                int right2LevelTare = 0;
                // The optional second right tare at offsets 43 and 44 is read only when the reply
                // has at least 45 bytes. Otherwise it stays 0.
                if (data.Length > 44)
                    right2LevelTare = EndianAwareBitConverter.ToInt16(data, 43, Endianness.Little);
                
                Module.TrySetPropertyValue("LoadCellCount", loadCells);
                Module.TrySetPropertyValue("LeftLevelTare", leftLevelTare);
                Module.TrySetPropertyValue("RightLevelTare", rightLevelTare);
                Module.TrySetPropertyValue("WeightTare", weightTare);
                Module.TrySetPropertyValue("QTare", qTare);
                Module.TrySetPropertyValue("WeighTime", weighTime);
                Module.TrySetPropertyValue("Optimization", optimization);
                Module.TrySetPropertyValue("SlopeAndMotionCompensationEnabled", slopeAndMotionEnabled);
                Module.TrySetPropertyValue("LoadCell1Coefficient", loadCell1Cal);
                Module.TrySetPropertyValue("LoadCell2Coefficient", loadCell2Cal);
                Module.TrySetPropertyValue("LoadCell3Coefficient", loadCell3Cal);
                Module.TrySetPropertyValue("CalibrationWeight", calWeight);
                Module.TrySetPropertyValue("SlopeAndMotionOffset", slopeAndMotionOffset);
                Module.TrySetPropertyValue("SlopeAndMotion1GVoltage", slopeAndMotion1GVoltage);
                Module.TrySetPropertyValue("WeightTareWarningThreshold", weightTareWarningThreshold);
                Module.TrySetPropertyValue("MoistureTareWarning", moistureTareWarning);
                Module.TrySetPropertyValue("TestWeightVolume", testWeightVolume);

                // ELBELIA-7291 - software sometimes asks for this property unnecessarily
                if (Module.HasProperty("Right2LevelTare"))
                {
                    // newer analog module versions (2.0 and greater) - handle it
                    Module.TrySetPropertyValue("Right2LevelTare", right2LevelTare);
                    // A zero or negative tare is only logged, since single-load-cell modules are
                    // still valid.
                    if (right2LevelTare <= 0)
                    {
                        // report warning in logs if tare is zero - but ignore the error since
                        // we support 2.0 modules with one load cell
                        Module.Logger.WarnFormatted("Right 2 level tare is {0}", right2LevelTare);
                    }
                }

                // The retry flag is cleared only after every property has been set.
                _resetting = false;
                commandFinalizer.Finalize(Command.AnalogRetrieveSettings);
            }
            catch (Exception error)
            {
                // A decoding failure fails the command, but the reply still counts as handled.
                HandleError(error, commandFinalizer);
            }
            return true;
        }
    }
}
