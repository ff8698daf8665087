/*
 * Builds the legacy command set for a module. Each command is constructed for the module,
 * activated on the module's command processor and exposed as a read-only property. Activation
 * happens once, in the constructor, in the order the assignments appear.
 */
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Samples.Commands;

namespace ELBELIA.Samples
{
    public class LegacyServiceCommands : IServiceCommands
    {
        private readonly ModuleInterface _module;

        public LegacyServiceCommands(ModuleInterface module)
        {
            _module = module;

            ChassisCoefficients = RegisterCommand(new LegacyChassisCoefficientsCommand(module), module);
            FactoryReset = RegisterCommand(new LegacyFactoryResetCommand(module), module);
            FirmwareVersion = RegisterCommand(new FirmwareVersionCommand(module), module);
            GrainGageType = RegisterCommand(new LegacyGrainGageTypeCommand(module), module);
            ModuleCoefficients = RegisterCommand(new LegacyModuleCoefficientsCommand(module), module);
            NodeId = RegisterCommand(new NodeIdCommand(module), module);
            ResetNode = RegisterCommand(new LegacyResetCommand(module), module);
            SerialNumber = RegisterCommand(new SerialNumberCommand(module), module);
        }
                        
        /// <summary>
        /// Returns the same command instance, so construction and activation fit in one assignment.
        /// The constructor always passes its own module here.
        /// </summary>
        private T RegisterCommand<T>(T command, ModuleInterface module) where T : VCGCommand
        {
            module.CommandProcessor.ActivateCommand(command);
            return command;
        }
        
        #region Implementation of IServiceCommands

        public IChassisCoefficientsCommand ChassisCoefficients { get; }

        public IFactoryResetCommand FactoryReset { get; }

        public FirmwareVersionCommand FirmwareVersion { get; }

        public IGrainGageTypeCommand GrainGageType { get; }

        public IModuleCoefficientsCommand ModuleCoefficients { get; }

        public NodeIdCommand NodeId { get; }

        public LegacyResetCommand ResetNode { get; }

        public SerialNumberCommand SerialNumber { get; }

        #endregion
    }
}
