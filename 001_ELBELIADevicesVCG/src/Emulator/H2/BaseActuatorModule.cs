namespace ELBELIA.Devices.VCG.Emulator.H2
{
    using ELBELIA.Devices.VCG.Commands;
    using System.Linq;

    /// <summary>
    /// Provides a base type to represent a hardware module.
    /// </summary>
    public abstract class BaseActuatorModule : EmulatedHardwareModule
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseActuatorModule"/> class.
        /// </summary>
        /// <param name="name">The module name.</param>
        /// <param name="address">The CAN address for this module.</param>
        /// <param name="parent">The parent grain gage.</param>
        /// <param name="actuatorCount">The actuator count.</param>
        /// <param name="logger">The logger used for tracking messages, warnings and/or errors.</param>
        protected BaseActuatorModule(string name, byte address, H2GrainGageEmulator parent, int actuatorCount, IDeviceLogger logger)
            : base(name, address, parent, logger)
        {
            // Address 0x30 numbers its actuators from 1, and each address from 0x40 up gets a
            // block of 16 ids. For example, address 0x41 gives (0x41 - 0x40 + 1) << 4 = 32, so
            // three actuators get ids 33, 34 and 35.
            int actuatorIdBase = address == 0x30 ? 0 : ((address - 0x40 + 1) << 4);

            // Create and add actuators:
            Actuators = Enumerable.Range(1, actuatorCount)
                .Select(i => new ActuatorController((byte)(actuatorIdBase + i), 0, 0))
                .ToArray();
        }

        /// <summary>
        /// Loads actuator configuration for this module, when applicable.
        /// This method is called within the <see cref="Start"/> method.
        /// </summary>
        protected abstract void LoadActuatorConfiguration();

        /// <inheritdoc />
        protected override void Start()
        {
            base.Start();
            // Configuration is loaded before any actuator thread starts. Any transition times it
            // sets replace the zeros from the constructor before the first transition runs.
            LoadActuatorConfiguration();
            foreach (var actuator in Actuators)
            {
                actuator.Start();
            }
        }

        /// <inheritdoc />
        protected override void Stop()
        {
            base.Stop();
            foreach (var actuator in Actuators)
            {
                actuator.Stop();
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var actuator in Actuators)
                {
                    actuator.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the actuator controllers provided by this gateway.
        /// </summary>
        protected internal ActuatorController[] Actuators { get; }
    }
}
