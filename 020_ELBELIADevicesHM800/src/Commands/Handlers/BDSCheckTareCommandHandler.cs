using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Represents a command handler for the check tare command for a BDS module.
    /// </summary>
    public class BDSCheckTareCommandHandler : ModuleCommandReplyHandler<BDSModule>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BDSCheckTareCommandHandler"/> class.
        /// </summary>
        /// <param name="module">The BDS module to handle the check tare command for.</param>
        public BDSCheckTareCommandHandler(BDSModule module)
            : base(module)
        {
        }

        /// <summary>
        /// Called when an error occurs handling a response for the check tare command.
        /// </summary>
        /// <param name="error">
        /// An exception that represents the error that occurred.
        /// </param>
        /// <param name="commandFinalizer">
        /// The command Finalizer that exeucted the command.
        /// </param>
        /// <returns>
        ///	<c>true</c> if the error was handled; otherwise <c>false</c>.
        /// </returns>
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // Returns true even with no pending command, while Parse returns false in that case.
            if(!commandFinalizer.HasCommand(Command.BDSCheckTareStatus))
                return true;

            commandFinalizer.Finalize(Command.BDSCheckTareStatus, commandFinalizer.TransformException(Command.BDSCheckTareStatus, error));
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
        /// The command finalizer that executed the command to receive the response.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Error is a generic exception thrown by the handler")]
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            if(!commandFinalizer.HasCommand(Command.BDSCheckTareStatus))
                return false;

            // A check-tare reply is exactly five bytes: a status byte and a little-endian float
            // test weight.
            if (!ValidateDataExactLength(data, 5, commandFinalizer))
                return false;

            try
            {
                var statusCode = data[0];
                // Status 2 means a tare warning. Any other status clears the flag.
                Module.HasTareWarning = (statusCode == 2);

                var testWeight = EndianAwareBitConverter.ToSingle(data.SubArray(1, 4), 0, Endianness.Little);

                // set both wrt/old "legacy" (WTT was old name) and new name (BDS is the new BUS name)
                Module.TrySetPropertyValue("BDSTestWeight", testWeight, true);
                // The same value is written under both property names so either one stays current.
                Module.TrySetPropertyValue(Module.TestWeightTareCheckPropertyName, testWeight, true);

                if (Module.HasTareWarning)
                {
                    // With FailTareCommandOnWarning set, the command fails with a message in
                    // display units. Otherwise it completes normally. The warning event is raised
                    // in both cases, after finalizing.
                    if (Module.FailTareCommandOnWarning)
                    {
                        // ELBELIA-2692 - condition command to show if out of tare or out of tare and risk
                        var tareProperty = Module.GetProperty("BDSTestWeight");
                        // ELBELIA-2708 - reporting in display units, instead of internal units
                        var valueAsStringInDisplayUnits =
                            DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(tareProperty, testWeight);
                        // The unit label is converted the same way as the value so the message
                        // stays consistent.
                        var displayUnitsAverage = DevicePropertyFormatter.ConvertToDisplayUnitsShort(tareProperty.DevicePropertyUnits);
                        commandFinalizer.Finalize(Command.BDSCheckTareStatus, new Exception(
                            String.Format(CultureInfo.CurrentCulture, 
                            Resource.TareWarning_OutOfTareFormatMessage, tareProperty.DisplayName, valueAsStringInDisplayUnits,
                            displayUnitsAverage)));
                    }
                    else
                        commandFinalizer.Finalize(Command.BDSCheckTareStatus);
                    Module.RaiseTareWarning(new TareWarningEventArgs(testWeight, Module.GetProperty("BDSTestWeight"), Module.ModuleName));
                }
                else
                    commandFinalizer.Finalize(Command.BDSCheckTareStatus);
            }
            catch (Exception error)
            {
                // The error is logged and then fails the command. The reply is still reported as
                // handled.
                Module.Logger.Error(error.Message, error);
                HandleError(error, commandFinalizer);
            }

            return true;
        }
    }

}
