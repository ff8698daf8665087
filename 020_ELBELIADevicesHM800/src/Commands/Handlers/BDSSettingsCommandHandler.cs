/*
 * Each instance serves the single BDS settings command code given at construction, and both its
 * success and failure paths finalize that code. A settings reply is a fixed 36-byte little-endian
 * layout. It is decoded into the module's properties, and then each setting property is reported
 * as saved. An empty reply to SettingsStore counts as success and has nothing to decode. Errors
 * fan out as per-property notifications, and their kind depends on the command: query errors for
 * SettingsGet and SettingsApply, setting errors for SettingsStore.
 */
using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Handles the Get and Set settings commands.
    /// </summary>
    public class BDSSettingsCommandHandler : ModuleCommandReplyHandler<BDSModule>
    {
        /// <summary>
        /// Matches the layout read in ParseSettingsReply: the last field is a two-byte value at
        /// offset 34, so bytes 0 to 35 are used.
        /// </summary>
        private const int SettingReplyLength = 36;

        /// <summary>
        /// This command code is the one this instance finalizes, and it also selects the kind of
        /// error notification.
        /// </summary>
        private readonly int _command;
        private readonly BDSModule _module;

        /// <summary>
        /// Initializes a new instance of the <see cref="BDSSettingsCommandHandler" /> class.
        /// </summary>
        /// <param name="command">The command being handled.</param>
        /// <param name="module">The BDS module.</param>
        public BDSSettingsCommandHandler(int command, BDSModule module)
            : base(module)
        {
            _command = command;
            _module = module;
        }

        /// <inheritdoc />
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // The exception is transformed once so that the notifications and the finalize carry
            // the same exception.
            Exception exception = commandFinalizer.TransformException(_command, error);
            // Get and Apply report query errors that carry the exception, and Store reports
            // setting errors without it. Any other command code gets no property notification but
            // is still finalized.
            if (_command == BDSPackets.Commands.SettingsGet || _command == BDSPackets.Commands.SettingsApply)
            {
                NotifySettingError(exception);
            }

            if (_command == BDSPackets.Commands.SettingsStore)
            {
                NotifySettingStoreError();
            }

            commandFinalizer.Finalize(_command, exception);
            return true;
        }

        /// <inheritdoc />
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // An empty reply to SettingsStore is its success acknowledgement, so the command is
            // finalized without parsing and without the saved notifications. A non-empty Store
            // reply falls through to the full parse.
            if (_command == BDSPackets.Commands.SettingsStore && data != null && data.Length == 0)
            {
                commandFinalizer.Finalize(_command);
                return true;
            }

            // When the length check fails, Parse returns false at once. In a longer reply, bytes
            // past offset 35 are never read.
            if (!ValidateDataMinimumLength(data, SettingReplyLength, commandFinalizer))
            {
                return false;
            }

            try
            {
                // Parsing comes before the saved notifications and the finalize, so a throw skips
                // both and fails the command through HandleError instead. Get and Apply replies
                // also send the saved notifications, because all three commands share this path.
                ParseSettingsReply(data);
                NotifySettingsSaved();
                commandFinalizer.Finalize(_command);
            }
            catch (Exception error)
            {
                Module.Logger.Error(error.Message, error);
                HandleError(error, commandFinalizer);
            }

            return true;
        }

        /// <summary>
        /// Reports a query failure, carrying the exception, for each settings property name listed.
        /// </summary>
        private void NotifySettingError(Exception exception)
        {
            _module.NotifyPropertyQueryError("BDSCupVolume", exception);
            _module.NotifyPropertyQueryError("BDSLoadCellCoefficient", exception);
            _module.NotifyPropertyQueryError("BDSSlopeAndMotionCompensationEnabled", exception);
            _module.NotifyPropertyQueryError("BDSCupVibrationDuration", exception);
            _module.NotifyPropertyQueryError("BDSCupVibrationCyclePeriod", exception);
            _module.NotifyPropertyQueryError("BDSWiperStartDelay", exception);
            _module.NotifyPropertyQueryError("BDSWiperReturnDelay", exception);
            _module.NotifyPropertyQueryError("BDSSettleTime", exception);
            _module.NotifyPropertyQueryError("BDSWeighTime", exception);
            _module.NotifyPropertyQueryError("BDSDumpReturnDelay", exception);
            _module.NotifyPropertyQueryError("BDSLoadCellTareVoltage", exception);
            _module.NotifyPropertyQueryError("BDSSlopeAndMotion1GVoltage", exception);
        }

        /// <summary>
        /// Reports a setting failure for each property name listed, without passing an exception.
        /// </summary>
        private void NotifySettingStoreError()
        {
            _module.NotifyPropertySettingError("BDSCupVolume");
            _module.NotifyPropertySettingError("BDSLoadCellCoefficient");
            _module.NotifyPropertySettingError("BDSQ");
            _module.NotifyPropertySettingError("BDSCupVibrationDuration");
            _module.NotifyPropertySettingError("BDSCupVibrationCyclePeriod");
            _module.NotifyPropertySettingError("BDSWiperStartDelay");
            _module.NotifyPropertySettingError("BDSWiperReturnDelay");
            _module.NotifyPropertySettingError("BDSSettleTime");
            _module.NotifyPropertySettingError("BDSWeighTime");
            _module.NotifyPropertySettingError("BDSDumpReturnDelay");
            _module.NotifyPropertySettingError("BDSLoadCellTareVoltage");
            _module.NotifyPropertySettingError("BDSSlopeAndMotion1GVoltage");
        }

        private void NotifySettingsSaved()
        {
            _module.NotifyPropertySettingSaved("BDSCupVolume");
            _module.NotifyPropertySettingSaved("BDSLoadCellCoefficient");
            _module.NotifyPropertySettingSaved("BDSQ");
            _module.NotifyPropertySettingSaved("BDSCupVibrationDuration");
            _module.NotifyPropertySettingSaved("BDSCupVibrationCyclePeriod");
            _module.NotifyPropertySettingSaved("BDSWiperStartDelay");
            _module.NotifyPropertySettingSaved("BDSWiperReturnDelay");
            _module.NotifyPropertySettingSaved("BDSSettleTime");
            _module.NotifyPropertySettingSaved("BDSWeighTime");
            _module.NotifyPropertySettingSaved("BDSDumpReturnDelay");
            _module.NotifyPropertySettingSaved("BDSLoadCellTareVoltage");
            _module.NotifyPropertySettingSaved("BDSSlopeAndMotion1GVoltage");
        }

        /// <summary>
        /// Decodes every field before writing any module property. Floats sit at offsets 0, 4, 8,
        /// 26 and 30. Unsigned 16-bit values sit at even offsets 12 through 24 and at 34.
        /// </summary>
        private void ParseSettingsReply(byte[] data)
        {
            // Each field is copied out with SubArray and read at offset 0 as a little-endian
            // float; for example, bytes 00 00 80 3F give 1.0.
            double cupVolume = EndianAwareBitConverter.ToSingle(data.SubArray(0, 4), 0, Endianness.Little);
            double loadCellCoefficient = EndianAwareBitConverter.ToSingle(data.SubArray(4, 4), 0, Endianness.Little);
            double slopeCompensation = EndianAwareBitConverter.ToSingle(data.SubArray(8, 4), 0, Endianness.Little);
            // The 16-bit fields are unsigned and little-endian, so bytes E8 03 give 1000.
            int cupVibrationDuration = EndianAwareBitConverter.ToUInt16(data.SubArray(12, 2), 0, Endianness.Little);
            int cupVibrationCyclePeriod = EndianAwareBitConverter.ToUInt16(data.SubArray(14, 2), 0, Endianness.Little);
            int wiperStartDelay = EndianAwareBitConverter.ToUInt16(data.SubArray(16, 2), 0, Endianness.Little);
            int wiperReturnDelay = EndianAwareBitConverter.ToUInt16(data.SubArray(18, 2), 0, Endianness.Little);
            int settleTime = EndianAwareBitConverter.ToUInt16(data.SubArray(20, 2), 0, Endianness.Little);
            int weighTime = EndianAwareBitConverter.ToUInt16(data.SubArray(22, 2), 0, Endianness.Little);
            int dumpReturnDelay = EndianAwareBitConverter.ToUInt16(data.SubArray(24, 2), 0, Endianness.Little);
            double loadCellTareVoltage = EndianAwareBitConverter.ToSingle(data.SubArray(26, 4), 0, Endianness.Little);
            double slopeAndMotion1GVoltage = EndianAwareBitConverter.ToSingle(data.SubArray(30, 4), 0, Endianness.Little);
            // The unsigned 16-bit value is widened to double before it is stored in
            // TestWeightTareWarning.
            double testWeightTareWarningMaximum = EndianAwareBitConverter.ToUInt16(data.SubArray(34, 2), 0, Endianness.Little);

            _module.CupVolume = cupVolume;
            _module.LoadCellCoefficient = loadCellCoefficient;
            // The flag arrives as a float: any value above zero enables it, while zero, negative
            // values and NaN disable it.
            _module.SlopeAndMotionCompensationEnabled = slopeCompensation > 0.0;
            _module.CupVibrationDuration = cupVibrationDuration;
            _module.CupVibrationCyclePeriod = cupVibrationCyclePeriod;
            _module.WiperStartDelay = wiperStartDelay;
            _module.WiperReturnDelay = wiperReturnDelay;
            _module.SettleTime = settleTime;
            _module.WeighTime = weighTime;
            _module.DumpReturnDelay = dumpReturnDelay;
            _module.LoadCellTareVoltage = loadCellTareVoltage;
            _module.SlopeAndMotion1GVoltage = slopeAndMotion1GVoltage;
            _module.TestWeightTareWarning = testWeightTareWarningMaximum;
        }
    }
}
