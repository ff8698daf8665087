using ELBELIA.Devices.Commands;

namespace ELBELIA.Devices.HM800.Python
{
    /// <summary>
    /// Script-side wait on a command result. The number returned is the CommandHandlerWaitResult
    /// (0 success, 1 timeout, 2 retry, 3 aborted, 5 completed with error), as the control modules
    /// test it.
    /// </summary>
    public static class CommandHandlerModule
    {
        public static int wait_on_result(IDeviceCommandResult result, bool wait_on_decision = true, int timeout = System.Threading.Timeout.Infinite)
        {
            return (int)CommandHandler.WaitOnResult(result, wait_on_decision, timeout);
        }
    }
}
