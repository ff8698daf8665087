/*
 * Reads module coefficients from a device and stores a given set, each call returning a device
 * command result.
 */
using ELBELIA.Devices;

namespace ELBELIA.ServiceApp.Commands
{
    public interface IModuleCoefficientsCommand
    {
        ModuleCoefficients Coefficients { get; set; }

        IDeviceCommandResult Retrieve();
        IDeviceCommandResult Store(ModuleCoefficients coefficients);
    }
}
