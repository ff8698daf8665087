/*
 * Declares a command that reads and stores a device's grain gage type, with the type also exposed
 * as a settable property.
 */
using ELBELIA.Devices;
using ELBELIA.Devices.VCG;

namespace ELBELIA.ServiceApp.Commands
{
    public interface IGrainGageTypeCommand
    {
        GrainGageType GrainGageType { get; set; }

        IDeviceCommandResult RetrieveType();
        IDeviceCommandResult StoreType(GrainGageType type);
    }
}
