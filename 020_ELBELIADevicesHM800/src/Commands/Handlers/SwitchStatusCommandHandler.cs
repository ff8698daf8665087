/*
 * Reads the front panel switch status reply and updates the console module's auto/manual mode,
 * raising a change notification only when the mode differs. Byte 1 holds the mode and byte 0 is
 * not read. DISPLAY_SWITCHES_STATUS is finalized on success and failed with a transformed
 * exception on error.
 */
using System;
using System.Globalization;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    public class SwitchStatusCommandHandler : ModuleCommandReplyHandler<ConsoleModule>
    {
        public SwitchStatusCommandHandler(ConsoleModule module) : base(module)
        {
        }

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            commandFinalizer.Finalize((int) DeviceCommands.DISPLAY_SWITCHES_STATUS, 
                commandFinalizer.TransformException((int)DeviceCommands.DISPLAY_SWITCHES_STATUS, error));
            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            if (!ValidateDataExactLength(data, 2, commandFinalizer))
                return false;

            // A mode byte with no matching AutoManualMode value is logged and fails the command,
            // and Parse returns false even though the error was handled.
            if (!Enum.IsDefined(typeof(AutoManualMode), (int)data[1]))
            {
                var unknownValueException = GetPacketError(string.Format(CultureInfo.InvariantCulture, Resource.ConsoleModule_ParseConsoleSwitches_The_front_panel_mode_value___0___is_out_of_range_, data[1]), data,
                                     GetType().Name);
                Module.Logger.Error(unknownValueException.Message);
                HandleError(unknownValueException, commandFinalizer);
                return false;
            }

            var mode = (AutoManualMode)Enum.ToObject(typeof(AutoManualMode), (int)data[1]);

            // Because the mode is compared first, repeated replies with the same mode raise no
            // event.
            if(Module.AutoManualMode != mode)
            {
                Module.AutoManualMode = mode;
                Module.RaiseAutoManualModeChanged();
            }

            commandFinalizer.Finalize((int)DeviceCommands.DISPLAY_SWITCHES_STATUS);
            return true;
        }
    }
}
