using ELBELIA.Devices.Commands;

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    ///     Builds the different instances of the loupe modules.
    /// </summary>
    public abstract class HM800ModuleBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HM800ModuleBuilder"/> class.
        /// </summary>
        /// <param name="messageProvider">The module message provider.</param>
        /// <param name="logger">The device logger.</param>
        protected HM800ModuleBuilder(IModuleMessageProvider messageProvider, IDeviceLogger logger)
        {
            MessageProvider = messageProvider;
            Logger = logger;
            // The dispatcher is built from the same provider and logger that are stored above, so
            // every module built here shares it.
            ReplyDispatcher = new ModuleReplyDispatcher(messageProvider, logger);
        }

        public IDeviceLogger Logger { get; private set; }

        public IModuleMessageProvider MessageProvider { get; private set; }

        public ModuleReplyDispatcher ReplyDispatcher { get; private set; }

        /// <summary>
        /// Subclasses only create the module. Registering it for replies is done by the Build
        /// methods.
        /// </summary>
        protected abstract ActuatorModule GetActuatorModule(int number);

        protected abstract AnalogModule GetAnalogModule();

        protected abstract BDSModule GetBDSModule();

        protected abstract CANConverterModule GetCANConverterModule();

        protected abstract ConsoleModule GetConsoleModule();

        /// <summary>
        /// Creates an actuator module.
        /// </summary>
        /// <param name="number">The number.</param>
        /// <returns>The actuator module.</returns>
        public virtual ActuatorModule BuildActuatorModule(int number)
        {
            var module = GetActuatorModule(number);

            // The module is registered before it is returned, so its replies are routed as soon as
            // the caller holds it.
            ReplyDispatcher.RegisterModule(module, module.CommandExecutor);

            return module;
        }

        /// <summary>
        /// Creates an analog module.
        /// </summary>
        /// <returns>The analog module.</returns>
        public virtual AnalogModule BuildAnalogModule()
        {
            var module = GetAnalogModule();

            ReplyDispatcher.RegisterModule(module, module.CommandExecutor);

            return module;
        }

        /// <summary>
        /// Creates an BDS module.
        /// </summary>
        /// <returns>The BDS module.</returns>
        public virtual BDSModule BuildBDSModule()
        {
            var module = GetBDSModule();

            ReplyDispatcher.RegisterModule(module, module.CommandExecutor);

            return module;
        }

        /// <summary>
        /// Creates an CAN converter module.
        /// </summary>
        /// <returns>The CAN converter module.</returns>
        public virtual CANConverterModule BuildCANConverterModule()
        {
            var module = GetCANConverterModule();

            ReplyDispatcher.RegisterModule(module, module.CommandExecutor);

            return module;
        }

        /// <summary>
        /// Creates an console module.
        /// </summary>
        /// <returns>The console module.</returns>
        public virtual ConsoleModule BuildConsoleModule()
        {
            var module = GetConsoleModule();

            ReplyDispatcher.RegisterModule(module, module.CommandExecutor);

            return module;
        }
    }
}
