/*
 * Completes one fixed command, given at construction, for any module. Any reply finalizes it as
 * successful without reading the data, and an error finalizes it with the exception transformed
 * for that command.
 */
using System;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    public class SimpleCommandHandler : ModuleCommandReplyHandler<DeviceModule>
    {
        private readonly int _hm800Command;

        public SimpleCommandHandler(int hm800Command, DeviceModule module) : base(module)
        {
            _hm800Command = hm800Command;
        }

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            commandFinalizer.Finalize(_hm800Command, commandFinalizer.TransformException(_hm800Command, error));
            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            commandFinalizer.Finalize(_hm800Command);
            return true;
        }
    }
}
