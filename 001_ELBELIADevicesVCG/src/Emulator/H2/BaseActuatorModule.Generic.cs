/*
 * Base class for emulated actuator modules that creates a fixed number of ActuatorController
 * instances and ties their lifetime to the module. Start runs the base start, then the subclass's
 * LoadActuatorConfiguration, then starts each controller. Stop stops the base before the
 * controllers, and Dispose disposes the controllers.
 */
using System;
using System.Linq;
using ELBELIA.Devices.VCG.Commands;

namespace ELBELIA.Devices.VCG.Emulator.H2
{
    public abstract class BaseActuatorModule<TEmulator> : EmulatedHardwareModule<TEmulator>,
        IBaseEmulatedActuatorModule
        where TEmulator : Emulator
    {
        protected abstract void LoadActuatorConfiguration();

        protected BaseActuatorModule(string name, byte address, TEmulator parent, int actuatorCount,
            IDeviceLogger logger)
            : base(name, address, parent, logger)
        {
            // Address 0x10 gives base 0; otherwise the base is (address - 0x40 + 1) << 4, so 0x41
            // gives 2 << 4 = 32 and three actuators get IDs 33, 34 and 35.
            var actuatorIdBase = address == 0b001_10000 ? 0 : (address - 0b010_00000 + 1) << 4;
            // Each controller starts in VCGActuatorState.Open with both numeric arguments at 0.
            Actuators = Enumerable.Range(1, actuatorCount)
                .Select(i => new ActuatorController((byte)(actuatorIdBase + i), 0, 0, VCGActuatorState.Open))
                .ToArray();
        }

        public ActuatorController[] Actuators { get; }

        protected override void Dispose(bool disposing)
        {
            // Controllers are disposed only on an explicit dispose, not from a finalizer.
            if (disposing)
            {
                foreach (var controller in Actuators)
                {
                    controller.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        protected override void Start()
        {
            base.Start();

            // Configuration is loaded after the base module starts and before any controller is
            // started.
            LoadActuatorConfiguration();

            foreach (var actuatorController in Actuators)
            {
                actuatorController.Start();
            }
        }

        protected override void Stop()
        {
            base.Stop();

            foreach (var actuatorController in Actuators)
            {
                actuatorController.Stop();
            }
        }
    }
}
