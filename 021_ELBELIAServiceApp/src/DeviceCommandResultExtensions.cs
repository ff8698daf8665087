using System;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;

namespace ELBELIA.ServiceApp
{
  /// <summary>
  /// Device Command Result Extensions
  /// </summary>
  public static class DeviceCommandResultExtensions
  {
    /// <summary>
    /// Awaits the specified timeout.
    /// </summary>
    /// <param name="result">The result.</param>
    /// <param name="timeout">The timeout.</param>
    /// <returns>Task.</returns>
    /// <exception cref="Exception"></exception>
    public static Task Await(this IDeviceCommandResult result, int timeout = 5000)
    {
      // The wait blocks, so it runs on a thread-pool thread to keep the caller's thread free. That
      // thread stays occupied for up to the timeout, 5000 ms by default.
      return Task.Run(() =>
      {
        var waitResult = CommandHandler.Wait(result, false, timeout);
        if (waitResult != CommandHandlerWaitResult.Success)
          throw result.Exception ?? new Exception("Command failure: " + waitResult);
      });
    }
  }
}
