/*
 * Creates the fixed set of legacy command objects for one ModuleInterface and activates each one
 * with that module's CommandProcessor as it is built. The commands are exposed as get-only
 * properties, so the set cannot change after construction.
 */
using ELBELIA.ServiceApp.Commands;

namespace ELBELIA.ServiceApp
{
    public class LegacyServiceCommands : IServiceCommands
    {
        private readonly ModuleInterface _module;

        public LegacyServiceCommands(ModuleInterface module)
        {
            this._module = module;

            // Commands are activated in the order of these assignments, one per property.
            ChassisCoefficients = RegisterCommand(new LegacyChassisCoefficientsCommand(module), module);
            FactoryReset = RegisterCommand(new LegacyFactoryResetCommand(module), module);
            FirmwareVersion = RegisterCommand(new FirmwareVersionCommand(module), module);
            GrainGageType = RegisterCommand(new LegacyGrainGageTypeCommand(module), module);
            ModuleCoefficients = RegisterCommand(new LegacyModuleCoefficientsCommand(module), module);
            NodeId = RegisterCommand(new NodeIdCommand(module), module);
            ResetNode = RegisterCommand(new LegacyResetCommand(module), module);
            SerialNumber = RegisterCommand(new SerialNumberCommand(module), module);
        }

        public LegacyResetCommand ResetNode { get; }
        public IChassisCoefficientsCommand ChassisCoefficients { get; }
        public IFactoryResetCommand FactoryReset { get; }
        public FirmwareVersionCommand FirmwareVersion { get; }
        public IGrainGageTypeCommand GrainGageType { get; }
        public IModuleCoefficientsCommand ModuleCoefficients { get; }
        public NodeIdCommand NodeId { get; }
        public SerialNumberCommand SerialNumber { get; }

        /// <summary>
        /// Returns the same instance it activates, so creating and registering each command fits in
        /// a single assignment; T must derive from VCGCommand.
        /// </summary>
        private T RegisterCommand<T>(T command, ModuleInterface module)
            where T : Devices.VCG.Commands.VCGCommand
        {
            module.CommandProcessor.ActivateCommand(command);

            return command;
        }
    }
}
