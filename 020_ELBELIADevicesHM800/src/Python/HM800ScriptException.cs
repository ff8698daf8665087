/*
 * Exception thrown by the script command helpers, carrying the command handler's wait result and
 * optionally the command result that failed.
 */
using System;
using ELBELIA.Devices.Commands;

namespace ELBELIA.Devices.HM800.Python
{
    public class HM800ScriptException : Exception
    {
        #region Constructors

        public HM800ScriptException(string message, CommandHandlerWaitResult waitResult)
            : base(message)
        {
            WaitResult = waitResult;
        }

        #endregion Constructors
        #region Properties

        /// <summary>
        /// Settable after construction; HM800ControlBase.Execute fills it in on timeout and abort,
        /// while ExecuteMultiple leaves it null.
        /// </summary>
        public IDeviceCommandResult Result { get; set; }

        public CommandHandlerWaitResult WaitResult { get; private set; }

        #endregion Properties
    }
}
