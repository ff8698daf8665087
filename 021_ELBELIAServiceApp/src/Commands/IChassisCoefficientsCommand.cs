/*
 * Reads chassis coefficients from a device and stores a given set, each call returning a device
 * command result.
 */
using ELBELIA.Devices;

namespace ELBELIA.ServiceApp.Commands
{
    public interface IChassisCoefficientsCommand
    {
        ChassisCoefficients Coefficients { get; set; }

        IDeviceCommandResult Retrieve();
        IDeviceCommandResult Store(ChassisCoefficients coefficients);
    }
}
