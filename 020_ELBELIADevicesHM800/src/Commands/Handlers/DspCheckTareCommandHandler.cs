using System;
using System.Globalization;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Handler for the Check Tare command.
    /// </summary>
    public class DspCheckTareCommandHandler : ModuleCommandReplyHandler<DspModule>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DspCheckTareCommandHandler" /> class.
        /// </summary>
        /// <param name="module">The HM800 module.</param>
        public DspCheckTareCommandHandler(DspModule module)
            : base(module)
        {
        }

        /// <inheritdoc />
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // Every error ends the check-tare command, and no property notification is raised.
            commandFinalizer.Finalize(DspPackets.Commands.CheckTare, commandFinalizer.TransformException(DspPackets.Commands.CheckTare, error));
            return true;
        }

        /// <inheritdoc />
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // The reply is exactly 5 bytes: a status byte followed by a little-endian float test
            // weight.
            if (!ValidateDataExactLength(data, 5, commandFinalizer))
            {
                return false;
            }

            try
            {
                var tareStatus = data[0];

                // A status of 2 indicates a tare warning.
                Module.HasTareWarning = tareStatus == 2;
                double testWeight = EndianAwareBitConverter.ToSingle(data.SubArray(1, 4), 0, Endianness.Little);

                // Update the test weight properties.
                Module.TrySetPropertyValue("DSPTestWeight", testWeight, true);
                // The same weight is written to both properties, and only the first write passes
                // true as its third argument.
                Module.TrySetPropertyValue(Module.TestWeightTareCheckPropertyName, testWeight);

                if (Module.HasTareWarning)
                {
                    // The warning event is raised whether or not the command fails. This setting
                    // only decides whether the command is finalized with an error.
                    if (Module.FailTareCommandOnWarning)
                    {
                        // Solicited commands should fail since a tare warning occurred.
                        var property = Module.GetProperty("DSPTestWeight");
                        var formattedWeight = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(property, testWeight);
                        var units = DevicePropertyFormatter.ConvertToDisplayUnitsShort(property.DevicePropertyUnits);
                        commandFinalizer.Finalize(DspPackets.Commands.CheckTare, new Exception(string.Format(CultureInfo.CurrentCulture, Resource.TareWarning_OutOfTareFormatMessage, property.DisplayName, formattedWeight, units)));
                    }
                    else
                    {
                        commandFinalizer.Finalize(DspPackets.Commands.CheckTare);
                    }

                    // Notify via module event that a tare warning occurred.
                    Module.RaiseTareWarning(new TareWarningEventArgs(testWeight, Module.GetProperty("DSPTestWeight"), Module.ModuleName));
                }
                else
                {
                    // The weight was within range so the command passed.
                    commandFinalizer.Finalize(DspPackets.Commands.CheckTare);
                }
            }
            catch (Exception replyParseException)
            {
                Module.Logger.Error(replyParseException.Message, replyParseException);
                // An exception thrown after the command has already been finalized reaches this
                // point and finalizes CheckTare a second time.
                HandleError(replyParseException, commandFinalizer);
            }

            return true;
        }
    }
}
