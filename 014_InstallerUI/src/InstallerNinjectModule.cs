using InstallerUI.ViewModels;
using InstallerUI.Views;
using ELBELIA.Alta;
using ELBELIA.Alta.Views;
using Ninject.Modules;
using ELBELIA.PluginManager.Views;

namespace InstallerUI
{
	/// <summary>
	/// Dependency bindings for the installer UI.
	/// </summary>
	public class InstallerNinjectModule : NinjectModule
	{
		#region Base Method Overrides

		public override void Load()
		{
			// Dispatcher and view manager are shared singletons so every view model talks to the
			// same instances.
			Bind<IDispatcher>().To<ApplicationDispatcher>().InSingletonScope();
			Bind<IViewManager>().To<InstallViewManager>().InSingletonScope();
			//This is NOT a typo. The main window should be a singleton, but the name of the interface is not IMainWindow,
			//because that name is commonly used for one thing. You can't NOT have this in Ninject. The main window shifts between 
			//unsupported machine and product selection views.
			Bind<MainWindowViewModel>().ToSelf().InSingletonScope();
			// Resolves to the static installer instance, so it must not be requested before
			// Initialize has assigned it.
			Bind<MelbevoInstaller>().ToMethod((c) => MelbevoInstaller.Installer);
		}

		#endregion Base Method Overrides
	}
}
