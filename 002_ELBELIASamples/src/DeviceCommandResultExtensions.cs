/*
 * Wraps a blocking command wait in a Task that faults when the wait does not report success.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;

namespace ELBELIA.Samples
{
    public static class DeviceCommandResultExtensions
    {
        public static Task Await(this IDeviceCommandResult result, int timeout = 5000)
        {
            return Task.Run(() =>
            {
                // Blocks a thread-pool thread for up to timeout milliseconds (5000 by default).
                // The command's own exception is thrown if it has one; otherwise a generic
                // exception names the wait result.
                var cr = CommandHandler.Wait(result, false, timeout);
                if (cr != CommandHandlerWaitResult.Success)
                    throw result.Exception ?? new Exception("Command failure: " + cr);
            });
        }
    }
}
