/*
 * Adds DSP module operations to IModuleInterface: factory reset, grain gage type, CAN termination
 * and coefficient retrieval and storage, and settings backup and restore through a caller-supplied
 * stream, all asynchronous.
 */
using System.IO;
using System.Threading.Tasks;
using ELBELIA.Devices.VCG;

namespace ELBELIA.ServiceApp
{
    public interface IDspInterface : IModuleInterface
    {
        Task FactoryReset();
        Task SetGrainGageType(GrainGageType type);

        Task<bool> RetrieveCanTerminationEnabled();
        Task<ChassisCoefficients> RetrieveChassisCoefficients();
        Task<GrainGageType> RetrieveGrainGageType();
        Task<ModuleCoefficients> RetrieveModuleCoefficients();

        Task StoreCanTerminationEnabled(bool enable);
        Task StoreChassisCoefficients(ChassisCoefficients coefficients);
        Task StoreModuleCoefficients(ModuleCoefficients coefficients);

        Task BackupSettings(Stream stream);
        Task RestoreSettings(Stream stream);
    }
}
