/*
 * Declares a command that resets a device to its factory state and reports the outcome.
 */
using ELBELIA.Devices;

namespace ELBELIA.ServiceApp.Commands
{
    public interface IFactoryResetCommand
    {
        IDeviceCommandResult ExecuteReset();
    }
}
