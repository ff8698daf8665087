using System;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.HM800.Commands.Executors;

namespace ELBELIA.Devices.HM800.Modules.Actuators
{
    /// <summary>
    ///     Provides Construction time dependency inversion for creating instances of <see cref="GateActuator" />
    /// </summary>
    public class GateActuatorBuilder
    {
        private readonly IDeviceLogger _logger;

        /// <summary>
        ///     The <see cref="IActuatorCommands" />
        /// </summary>
        private IActuatorCommands _actuatorCommands;

        /// <summary>
        ///     The module address
        /// </summary>
        private byte _address;

        /// <summary>
        ///     The module name
        /// </summary>
        private string _moduleName;

        /// <summary>
        ///     Initializes a new instance of the <see cref="GateActuatorBuilder" /> class.
        /// </summary>
        /// <param name="actuatorCommands">The actuator module command executor.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="System.ArgumentNullException">actuatorCommands</exception>
        /// <exception cref="System.ArgumentNullException">logger</exception>
        public GateActuatorBuilder(ActuatorModuleCommandExecutor actuatorCommands, IDeviceLogger logger)
        {
            // Only the executor and logger are checked. A null ModuleName on the executor is
            // copied without any check, unlike the other constructor.
            if (actuatorCommands == null)
            {
                throw new ArgumentNullException("actuatorCommands");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            // Copies the executor's commands, address and name into this builder; the executor
            // object itself is not kept.
            _actuatorCommands = actuatorCommands.ActuatorCommands;
            _address = actuatorCommands.ModuleAddress;
            _moduleName = actuatorCommands.ModuleName;
            _logger = logger;
        }

        public GateActuatorBuilder(IActuatorCommands actuatorCommands, byte address, string moduleName, IDeviceLogger logger)
        {
            if (actuatorCommands == null)
            {
                throw new ArgumentNullException("actuatorCommands");
            }
            // This overload rejects a null module name but accepts any address byte, including
            // zero.
            if (moduleName == null)
            {
                throw new ArgumentNullException("moduleName");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            _actuatorCommands = actuatorCommands;
            _address = address;
            _moduleName = moduleName;
            _logger = logger;
        }

        /// <summary>
        ///     Creates <see cref="GateActuator" /> instances as required.
        /// </summary>
        /// <param name="moduleNumber">The module number.</param>
        /// <param name="actuatorNumber">The actuator number.</param>
        /// <param name="createExecutorFunc">The create executor function.</param>
        /// <returns>GateActuator.</returns>
        public GateActuator BuildActuator(int moduleNumber, int actuatorNumber, Func<IActuatorCommands, byte, string, BucketActuatorCommandExecutor> createExecutorFunc = null)
        {
            // When no factory is supplied, the default creates a BucketActuatorCommandExecutor
            // from this builder's stored commands, address and name.
            if (createExecutorFunc == null)
            {
                createExecutorFunc = CreateBucketActuatorExecutor;
            }

            // A new executor is created for each actuator, so several actuators share the commands
            // object but never an executor.
            return new GateActuator(moduleNumber, actuatorNumber, createExecutorFunc(_actuatorCommands, _address, _moduleName), _logger);
        }

        public GateActuator BuildActuator(int moduleNumber, int actuatorNumber, bool isUniPolar)
        {
            // Always uses the default executor factory. This overload cannot take a custom
            // factory.
            return new GateActuator(moduleNumber, actuatorNumber, CreateBucketActuatorExecutor(_actuatorCommands, _address, _moduleName), _logger, isUniPolar);
        }

        /// <summary>
        ///     Builds an actuator with or without a stop; one without a stop is unipolar.
        /// </summary>
        public GateActuator BuildActuator(int moduleNumber, int actuatorNumber, bool withStop, Func<IActuatorCommands, byte, string, BucketActuatorCommandExecutor> createExecutorFunc = null)
        {
            return new GateActuator(moduleNumber, actuatorNumber, (createExecutorFunc ?? CreateBucketActuatorExecutor)(_actuatorCommands, _address, _moduleName), _logger, !withStop);
        }

        /// <summary>
        ///     Creates the actuator executor function delegate.
        /// </summary>
        /// <param name="actuatorCommands">The actuator commands.</param>
        /// <param name="address">The address.</param>
        /// <param name="moduleName">Name of the module.</param>
        /// <returns><see cref="BucketActuatorCommandExecutor" /></returns>
        private BucketActuatorCommandExecutor CreateBucketActuatorExecutor(IActuatorCommands actuatorCommands, byte address, string moduleName)
        {
            return new BucketActuatorCommandExecutor(actuatorCommands, address, moduleName, _logger);
        }
    }
}
