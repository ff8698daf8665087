/*
 * Carries the failing module and the exception describing it; ModuleReplyDispatcher raises this
 * after logging a CAN controller fault.
 */
using System;

namespace ELBELIA.Devices.HM800.Modules
{
    public class FatalModuleErrorEventArgs : EventArgs
    {
        public FatalModuleErrorEventArgs(ICanModule module, Exception exception)
        {
            this.Module = module;
            this.Exception = exception;
        }

        public Exception Exception { get; private set; }

        public ICanModule Module { get; private set; }
    }
}
