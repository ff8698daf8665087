/*
 * Implements the DSP module operations on top of ModuleInterface for a real device. Each operation
 * issues a command inside PerformIo, waits for it through the Await extension, and then reads the
 * value the command object holds after the response. CAN termination and settings backup or
 * restore need UseVcg and throw InvalidOperationException without it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.VCG;

namespace ELBELIA.Samples
{
    public class DspInterface : ModuleInterface, IDspInterface
    {
        public DspInterface(byte address, ICanPortManager portManager, IDeviceLogger logger) : base(address, portManager, logger)
        {
        }

        public async Task FactoryReset()
        {
            // Factory reset and grain gage type changes use a 10 s timeout instead of the 5 s
            // default.
            await PerformIo(() => Commands.FactoryReset.ExecuteReset().Await(10000));
        }

        public async Task SetGrainGageType(GrainGageType type)
        {
            await PerformIo(() => Commands.GrainGageType.StoreType(type).Await(10000));
        }

        public async Task<bool> RetrieveCanTerminationEnabled()
        {
            if (!UseVcg)
            {
                throw new InvalidOperationException("CAN termination control is only supported on 7-series firmware.");
            }

            await PerformIo(() => VcgCommands.CanTermination.RetrieveTerminationEnabled().Await());
            // The result is read from the command object only after the retrieve has completed, so
            // it holds the latest response.
            return VcgCommands.CanTermination.TerminationEnabled;
        }

        public async Task<ChassisCoefficients> RetrieveChassisCoefficients()
        {
            await PerformIo(() => Commands.ChassisCoefficients.Retrieve().Await());
            return Commands.ChassisCoefficients.Coefficients;
        }

        public async Task<GrainGageType> RetrieveGrainGageType()
        {
            await PerformIo(() => Commands.GrainGageType.RetrieveType().Await());
            return Commands.GrainGageType.GrainGageType;
        }

        public async Task<ModuleCoefficients> RetrieveModuleCoefficients()
        {
            await PerformIo(() => Commands.ModuleCoefficients.Retrieve().Await());
            return Commands.ModuleCoefficients.Coefficients;
        }

        public async Task StoreCanTerminationEnabled(bool enable)
        {
            if (!UseVcg)
            {
                throw new InvalidOperationException("CAN termination control is only supported on 7-series firmware.");
            }

            await PerformIo(() => VcgCommands.CanTermination.StoreTerminationEnabled(enable).Await());
        }

        public async Task StoreChassisCoefficients(ChassisCoefficients coefficients)
        {
            await PerformIo(() => Commands.ChassisCoefficients.Store(coefficients).Await());
        }

        public async Task StoreModuleCoefficients(ModuleCoefficients coefficients)
        {
            await PerformIo(() => Commands.ModuleCoefficients.Store(coefficients).Await());
        }

        public async Task BackupSettings(Stream stream)
        {
            if (!UseVcg)
            {
                throw new InvalidOperationException("Setting save/restore is only available on 7-series firmware.");
            }

            // Unlike the other operations, backup and restore call the VCG commands directly,
            // without PerformIo.
            await VcgCommands.BackupSettings(stream);
        }

        public async Task RestoreSettings(Stream stream)
        {
            if (!UseVcg)
            {
                throw new InvalidOperationException("Setting save/restore is only available on 7-series firmware.");
            }

            await VcgCommands.RestoreSettings(stream);
        }
    }
}
