using System;

namespace ELBELIA.Devices.VCG
{
    /// <summary>A command that completed, with its result.</summary>
    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(IDeviceCommandResult result)
        {
            Result = result;
        }

        public IDeviceCommandResult Result { get; }
    }
}
