/*
 * Handles replies to the bootloader entry and reset commands, and passes the resulting reset state
 * to the module.
 */
using ELBELIA.Devices.HM800.Modules;
using System;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    public class ResetModuleCommandHandler : ModuleCommandReplyHandler<HM800Module>
    {
        public ResetModuleCommandHandler(HM800Module module) : base(module)
        {
        }

        /// <summary>
        /// An error fails both commands, because either one may be pending, and marks the
        /// connection unavailable.
        /// </summary>
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            commandFinalizer.Finalize((int)DeviceCommands.ENTER_BOOTLOADER, error);
            commandFinalizer.Finalize((int)DeviceCommands.RESET, error);

            // Mark the connection as unavailable
            Module.ConnectionAvailable = false;

            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // The short-circuit order matters here. When the module is already in the bootloader,
            // no command is finalized. When finalizing ENTER_BOOTLOADER reports true, RESET is
            // left pending.
            bool isReset = Module.InBootloader || commandFinalizer.Finalize((int)DeviceCommands.ENTER_BOOTLOADER) || commandFinalizer.Finalize((int)DeviceCommands.RESET);
            Module.HandleModuleReset(isReset);
            return true;
        }
    }
}
