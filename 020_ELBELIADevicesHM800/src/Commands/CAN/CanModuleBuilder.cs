/*
 * Builds HM800 modules that talk to the device over the CAN bus. Most factories compute the module
 * address as base address plus number minus one, create a CANKernelCommands and a module-specific
 * command class at that address, both on the one shared ICanCommunication, wrap them in an
 * executor with a display name, and return the module. The parameterless overrides use number 1 at
 * the default base address. The CAN converter module is built at a fixed address with no kernel
 * commands.
 */
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Commands.CAN
{
    /// <summary>
    /// Builds modules which make use of CAN bus communications to talk to the device itself.
    /// </summary>
    public class CanModuleBuilder : HM800ModuleBuilder
    {
        #region Fields

        /// <summary>
        /// Shared by every command object this builder creates, so all modules use the same CAN
        /// link.
        /// </summary>
        protected readonly ICanCommunication CanCommunication;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Builds non-unipolar actuator modules unless the property is set later.
        /// </summary>
        public CanModuleBuilder(ICanCommunication messageProvider, IDeviceLogger logger) : this(messageProvider, false, logger) { }

        public CanModuleBuilder(ICanCommunication messageProvider, bool isUnipolarActuatorSupportedDevice, IDeviceLogger logger) : base(messageProvider, logger)
        {
            // The cast throws InvalidCastException if MessageProvider is not an ICanCommunication.
            CanCommunication = (ICanCommunication)MessageProvider;
            // Read at build time, so changing it affects only actuator modules built afterwards.
            IsUnipolarActuatorSupportedDevice = isUnipolarActuatorSupportedDevice;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets if the builder should create unipolar actuator modules
        /// </summary>
        public bool IsUnipolarActuatorSupportedDevice { get; set; }

        #endregion Properties

        #region Get Module Methods

        protected override ActuatorModule GetActuatorModule(int number)
        {
            // Number 1 maps to the Actuator1 address itself.
            return GetActuatorModule(HM800ModuleAddresses.Actuator1, number);
        }

        protected internal virtual ActuatorModule GetActuatorModule(int baseModuleAddress, int number, string namePrefix = "{0}")
        {
            // Numbers start at 1; base Actuator1 with number 3 gives Actuator1 + 2. The byte cast
            // wraps when the sum passes 255.
            var moduleAddress = (byte)(baseModuleAddress + number - 1);
            var moduleName = string.Format(Resource.ActuatorModuleNameFormat, number);
            // namePrefix is a format string whose {0} receives the module name; the default "{0}"
            // keeps the name as is.
            string name = string.Format(namePrefix, moduleName);

            // Kernel and actuator commands use the same address as the executor.
            var kernel = new CANKernelCommands(moduleAddress, CanCommunication, Logger);
            var executor = new ActuatorModuleCommandExecutor(new CanActuatorCommands(moduleAddress, CanCommunication, Logger), kernel, moduleAddress, name, Logger);
            var builder = new GateActuatorBuilder(executor, Logger);

            return new ActuatorModule(executor, builder, Logger, false, IsUnipolarActuatorSupportedDevice);
        }

        protected internal virtual AnalogModule GetAnalogModule(int baseModuleAddress, int number, IDeviceLogger logger, string namePrefix = "{0}")
        {
            // Same address rule as the actuator modules: base plus number minus one.
            var moduleAddress = (byte)(baseModuleAddress + number - 1);

            var analogCommands = new CANAnalogCommands(moduleAddress, CanCommunication, logger);
            var kernel = new CANKernelCommands(moduleAddress, CanCommunication, logger);
            var commandExecutor = new AnalogCommandExecutor(analogCommands, kernel, moduleAddress,
                                                            string.Format(namePrefix, Resource.AnalogModuleName), logger);

            return new AnalogModule(commandExecutor, logger);
        }

        protected override AnalogModule GetAnalogModule()
        {
            // Number 1 gives exactly the default analog address.
            return GetAnalogModule(HM800ModuleAddresses.Analog, 1, Logger);
        }

        protected internal virtual BDSModule GetBDSModule(int baseModuleAddress, int number, IDeviceLogger logger, string namePrefix = "{0}")
        {
            // Same address rule as above.
            var moduleAddress = (byte)(baseModuleAddress + number - 1);

            var kernel = new CANKernelCommands(moduleAddress, CanCommunication, logger);
            var executor = new BDSCommandExecutor(new CANBDSCommands(moduleAddress, CanCommunication, logger), kernel,
                                                  moduleAddress, string.Format(namePrefix, Resource.BDSModuleName), logger);

            return new BDSModule(executor, logger);
        }

        protected override BDSModule GetBDSModule()
        {
            // Number 1 gives exactly the BDSHybrid address.
            return GetBDSModule(HM800ModuleAddresses.BDSHybrid, 1, Logger);
        }

        protected override CANConverterModule GetCANConverterModule()
        {
            // No address arithmetic and no kernel: the converter command class gets only the link
            // and logger.
            var commandExecutor = new CANConverterCommandExecutor(new CanConverterCommands(CanCommunication, Logger), HM800ModuleAddresses.CanConverter, Resource.CanConverterModuleName, Logger);
            return new CANConverterModule(commandExecutor, Logger);
        }

        protected internal virtual ConsoleModule GetConsoleModule(int baseModuleAddress, int number, IDeviceLogger logger, string namePrefix = "{0}")
        {
            // Same address rule; the console name is formatted through namePrefix.
            var moduleAddress = (byte)(baseModuleAddress + number - 1);
            var kernel = new CANKernelCommands(moduleAddress, CanCommunication, logger);
            var commandExecutor = new ConsoleCommandExecutor(new CanConsoleCommands(moduleAddress, CanCommunication, logger), kernel, moduleAddress, string.Format(namePrefix, Resource.ConsoleModuleName), logger);

            return new ConsoleModule(commandExecutor, logger);
        }

        protected override ConsoleModule GetConsoleModule()
        {
            return GetConsoleModule(HM800ModuleAddresses.Console, 1, Logger);
        }

        #endregion Get Module Methods
    }
}
