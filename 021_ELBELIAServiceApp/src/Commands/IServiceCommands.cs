/*
 * Groups the service commands one module exposes: chassis and module coefficients, factory reset,
 * firmware version, grain gage type, node ID and serial number; VcgServiceCommands implements it
 * and adds two more commands.
 */
namespace ELBELIA.ServiceApp.Commands
{
    public interface IServiceCommands
    {
        IChassisCoefficientsCommand ChassisCoefficients { get; }
        IFactoryResetCommand FactoryReset { get; }
        FirmwareVersionCommand FirmwareVersion { get; }
        IGrainGageTypeCommand GrainGageType { get; }
        IModuleCoefficientsCommand ModuleCoefficients { get; }
        NodeIdCommand NodeId { get; }
        SerialNumberCommand SerialNumber { get; }
    }
}
