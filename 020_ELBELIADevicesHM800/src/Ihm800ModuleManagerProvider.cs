/*
 * Factory that creates an HM800ModuleManager from the given managed modules, module builder and
 * logger.
 */
namespace ELBELIA.Devices.HM800
{
	#region Using Directives

	using ELBELIA.Devices.HM800.Modules;
	using JetBrains.Annotations;

	#endregion

	[UsedImplicitly]
	public class Ihm800ModuleManagerProvider : IHM800ModuleManagerProvider
	{
		#region Public Methods And Operators

		public IHM800ModuleManager Create(
			IManagedHM800Modules<PlotCollector> managedHM800Modules, HM800ModuleBuilder builder, IDeviceLogger logger)
		{
			return new HM800ModuleManager(managedHM800Modules, builder, logger);
		}

		#endregion
	}
}
