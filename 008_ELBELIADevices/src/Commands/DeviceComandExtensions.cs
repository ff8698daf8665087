using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ELBELIA.Devices.Commands;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Wait helpers called on results.
    /// </summary>
    public static class DeviceComandExtensions
    {
        /// <summary>
        /// Waits on the result. What it returns compares as the wait's outcome and reads as the
        /// result itself, since callers use it both ways.
        /// </summary>
        public static DeviceCommandWaitResult Wait(this IDeviceCommandResult result, bool blockingMode = true, int millisecondsTimeOut = Timeout.Infinite)
        {
            return new DeviceCommandWaitResult(result, CommandHandler.WaitOnResult(result, blockingMode, millisecondsTimeOut));
        }

        public static DeviceCommandWaitResult Wait(this IDeviceCommandResult result, int millisecondsTimeOut)
        {
            return Wait(result, true, millisecondsTimeOut);
        }

        /// <summary>
        /// Waits on the result; with deleteResultWhenDone the result is disposed after the wait.
        /// </summary>
        public static CommandHandlerWaitResult WaitOnResult(this IDeviceCommandResult result, bool deleteResultWhenDone = false, int millisecondsTimeOut = Timeout.Infinite)
        {
            var waitResult = CommandHandler.WaitOnResult(result, true, millisecondsTimeOut);
            if (deleteResultWhenDone && waitResult != CommandHandlerWaitResult.Timeout)
                result?.Dispose();
            return waitResult;
        }

        public static CommandHandlerWaitResult WaitAll(this IDeviceCommandResult[] results, bool blockingMode = true, int millisecondsTimeOut = Timeout.Infinite)
        {
            return CommandHandler.WaitOnMultipleResults(results, blockingMode, millisecondsTimeOut).Item1;
        }

        public static CommandHandlerWaitResult WaitOnMultipleResults(this IEnumerable<IDeviceCommandResult> results, int millisecondsTimeOut = Timeout.Infinite)
        {
            return CommandHandler.WaitOnMultipleResults(results?.ToList(), true, millisecondsTimeOut).Item1;
        }
    }
}
