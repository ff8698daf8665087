/*
 * Pairs the number of a module command with the exception, if any, that ended it; GateActuator
 * returns one with command 44 when a pulse ends.
 */
namespace ELBELIA.Devices.HM800.Commands
{
    using System;

    public class ModuleCommandFinalizeResult
    {
        public ModuleCommandFinalizeResult(
            int command)
            : this(command, null)
        {
        }

        public ModuleCommandFinalizeResult(
            int command,
            Exception error)
        {
            Command = command;
            Error = error;
        }

        public int Command
        {
            get; 
            private set;
        }

        public Exception Error
        {
            get; 
            private set; 
        }

        /// <summary>
        /// Builds a new instance on every call, with command 0 and no error.
        /// </summary>
        public static ModuleCommandFinalizeResult Empty
        {
            get { return new ModuleCommandFinalizeResult(0);}
        }
    }
}
