/*
 * Decodes the module's serial number reply into its SerialNumber property and completes
 * SERIAL_NUMBER. Errors are reported against the serial number property and fail the command with
 * a transformed exception.
 */
using ELBELIA.Devices.HM800.Modules;
using System;
using System.Linq;
using System.Text;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    public class SerialNumberCommandHandler : ModuleCommandReplyHandler<HM800Module>
    {
        public SerialNumberCommandHandler(HM800Module module) : base(module)
        {
        }

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            Module.NotifyPropertyQueryError(HM800Module.SerialNumberPropertyName, error);
            commandFinalizer.Finalize((int)DeviceCommands.SERIAL_NUMBER, commandFinalizer.TransformException((int)DeviceCommands.SERIAL_NUMBER, error));
            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            if (!ValidateDataMinimumLength(data, 8, commandFinalizer))
                return false;

            // Every 0xFF byte in the reply is removed, not only trailing filler, and afterwards
            // only NUL characters are trimmed from the ends.
            byte[] serial = data.Where(b => b != 255).ToArray();
            Module.SerialNumber = Encoding.ASCII.GetString(serial, 0, serial.Length).Trim(new[] { (char)0 });
            commandFinalizer.Finalize((int)DeviceCommands.SERIAL_NUMBER);
            return true;
        }
    }
}
