/*
 * Implements IDspInterface in memory with no device I/O. Store and set calls write fields, and
 * retrieve calls return those fields as already completed tasks. Both coefficient sets start at
 * their Default values, and CAN termination starts disabled. Settings backup and restore are not
 * supported.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ELBELIA.Devices.VCG;

namespace ELBELIA.Samples
{
    public class EmulatedDspInterface : EmulatedModuleInterface, IDspInterface
    {
        private bool _canTerminationEnabled;
        private ChassisCoefficients _chassisCoefficients;
        private ModuleCoefficients _moduleCoefficients;
        private GrainGageType _type;
        
        /// <summary>
        /// The type passed here is returned by RetrieveGrainGageType until SetGrainGageType
        /// replaces it.
        /// </summary>
        public EmulatedDspInterface(byte address, string serial, Version firmwareVersion, GrainGageType type) : base(address, serial, firmwareVersion)
        {
            _chassisCoefficients = ChassisCoefficients.Default;
            _moduleCoefficients = ModuleCoefficients.Default;
            _type = type;
        }

        public Task FactoryReset()
        {
            // Only waits one second; none of the stored values are changed.
            return Task.Delay(1000);
        }

        public Task SetGrainGageType(GrainGageType type)
        {
            _type = type;
            return Task.CompletedTask;
        }

        public Task<bool> RetrieveCanTerminationEnabled()
        {
            // Unlike the device version, this does not depend on firmware series and never throws.
            return Task.FromResult(_canTerminationEnabled);
        }

        public Task<ChassisCoefficients> RetrieveChassisCoefficients()
        {
            return Task.FromResult(_chassisCoefficients);
        }
                
        public Task<GrainGageType> RetrieveGrainGageType()
        {
            return Task.FromResult(_type);
        }

        public Task<ModuleCoefficients> RetrieveModuleCoefficients()
        {
            return Task.FromResult(_moduleCoefficients);
        }

        public Task StoreCanTerminationEnabled(bool enable)
        {
            _canTerminationEnabled = enable;
            return Task.CompletedTask;
        }

        public Task StoreChassisCoefficients(ChassisCoefficients coefficients)
        {
            _chassisCoefficients = coefficients;
            return Task.CompletedTask;
        }

        public Task StoreModuleCoefficients(ModuleCoefficients coefficients)
        {
            _moduleCoefficients = coefficients;
            return Task.CompletedTask;
        }

        public Task BackupSettings(Stream stream)
        {
            // Throws as soon as it is called instead of returning a faulted task, so the exception
            // surfaces at the call before any await.
            throw new NotSupportedException();
        }

        public Task RestoreSettings(Stream stream)
        {
            throw new NotSupportedException();
        }
    }
}
