/*
 * Completes print commands by passing the outcome to the console module: a reply of any content
 * counts as a successful print, and an error goes to the module's print error handling. Neither
 * path finalizes a command, and both return true.
 */
using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    public class PrintCommandHandler : ModuleCommandReplyHandler<ConsoleModule>
    {
        public PrintCommandHandler(ConsoleModule consoleModule)
            : base(consoleModule)
        {
        }

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            Module.HandlePrintError(error);

            // No base command to finalize here
            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            Module.HandleSuccessfulPrint();

            // No base command to finalize here
            return true;
        }
    }
}
