/*
 * Builds a VCGHardwareModule, and uses a FakeItEasy fake IVCGCommunication when no communication
 * object is passed.
 */
using System.Security.Cryptography.X509Certificates;
using FakeItEasy;
using ELBELIA.Devices.VCG;

namespace ELBELIA.ServiceApp.Helpers
{
    public class DeviceModuleFactory
    {
        public static VCGHardwareModule CreateVCGModule(byte address, string name, IVCGCommunication communication = null)
        {
            if (communication is null) communication = A.Fake<IVCGCommunication>();

            return new VCGHardwareModule(communication, name, address);
        }
    }
}
