/*
 * Factory contract that creates a module manager from managed modules, a builder and a logger.
 */
namespace ELBELIA.Devices.HM800
{
    public interface IHM800ModuleManagerProvider
    {
        IHM800ModuleManager Create(IManagedHM800Modules<PlotCollector> managedHM800Modules, Modules.HM800ModuleBuilder builder,IDeviceLogger logger);
    }
}
