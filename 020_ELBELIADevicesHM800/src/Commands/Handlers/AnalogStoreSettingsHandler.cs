using System;
using System.Diagnostics.CodeAnalysis;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Represents a command handling handler for the store analog settings command
    /// </summary>
    public class AnalogStoreSettingsHandler : ModuleCommandReplyHandler<AnalogModule>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogStoreSettingsHandler"/> class.
        /// </summary>
        /// <param name="module">The analog module the command has been handled from</param>
        public AnalogStoreSettingsHandler(AnalogModule module)
            : base(module)
        {
        }

        /// <summary>
        /// Handles the error put on to the specified command finalizer.
        /// </summary>
        /// <param name="error">The error to handle.</param>
        /// <param name="commandFinalizer">The command finalizer to handle the error for.</param>
        /// <returns>
        /// <c>true</c> if the error was handled; otherwise <c>false</c>.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Error is a generic exception thrown by the handler")]
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // Without a pending store command the reply is not ours.
            if (!commandFinalizer.HasCommand(Command.AnalogStoreSettings))
                return false;

            // find any properties that the query was waiting on and notify
            Module.NotifyPropertySettingError("LoadCellCount");
            // Every stored property is told the setting failed so that waiters are released.
            Module.NotifyPropertySettingError("LeftLevelTare");
            Module.NotifyPropertySettingError("RightLevelTare");
            Module.NotifyPropertySettingError("WeightTare");
            Module.NotifyPropertySettingError("QTare");
            Module.NotifyPropertySettingError("WeighTime");
            Module.NotifyPropertySettingError("LoadCell1Coefficient");
            Module.NotifyPropertySettingError("LoadCell2Coefficient");
            Module.NotifyPropertySettingError("LoadCell3Coefficient");
            Module.NotifyPropertySettingError("CalibrationWeight");
            Module.NotifyPropertySettingError("SlopeAndMotionOffset");
            Module.NotifyPropertySettingError("SlopeAndMotion1GVoltage");
            Module.NotifyPropertySettingError("WeightTareWarningThreshold");
            Module.NotifyPropertySettingError("MoistureTareWarning");
            Module.NotifyPropertySettingError("TestWeightVolume");

            commandFinalizer.Finalize(Command.AnalogStoreSettings, commandFinalizer.TransformException(Command.AnalogStoreSettings, error));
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
        /// The command finalizer that sent the replying polling command
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Error is a generic exception thrown by the handler")]
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            if (!commandFinalizer.HasCommand(Command.AnalogStoreSettings))
                return false;

            // A missing or short reply is reported as handled, so no other handler takes it.
            if (!ValidateDataMinimumLength(data, 1, commandFinalizer))
                return true;
            
            // A status above 1 raises the error and ends handling of the reply.
            if (data[0] > 0x01)
            {
                var error = new DeviceCommandException(Resource.AnalogErrorStoreSettingUnknown);
                HandleError(error, commandFinalizer);
                return true;
            }

            // Every property written by the store command is marked as saved.
            Module.NotifyPropertySettingSaved("LoadCellCount");
            Module.NotifyPropertySettingSaved("LeftLevelTare");
            Module.NotifyPropertySettingSaved("RightLevelTare");
            Module.NotifyPropertySettingSaved("WeightTare");
            Module.NotifyPropertySettingSaved("QTare");
            Module.NotifyPropertySettingSaved("WeighTime");
            Module.NotifyPropertySettingSaved("LoadCell1Coefficient");
            Module.NotifyPropertySettingSaved("LoadCell2Coefficient");
            Module.NotifyPropertySettingSaved("LoadCell3Coefficient");
            Module.NotifyPropertySettingSaved("CalibrationWeight");
            Module.NotifyPropertySettingSaved("SlopeAndMotionOffset");
            Module.NotifyPropertySettingSaved("SlopeAndMotion1GVoltage");
            Module.NotifyPropertySettingSaved("WeightTareWarningThreshold");
            Module.NotifyPropertySettingSaved("MoistureTareWarning");
            Module.NotifyPropertySettingSaved("TestWeightVolume");

            // Completes the store command after all properties have been notified.
            commandFinalizer.Finalize(Command.AnalogStoreSettings);
            return true;
        }
    }
}
