/*
 * Maps view-model requests onto the MelbevoInstaller container and exposes one property per
 * installer screen, so XAML bindings can fetch view models through the application-wide "Locator"
 * resource. MainWindowViewModel passes the static Locator to its base constructor, so that
 * resource must be registered before that constructor runs.
 */
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Views;
using InstallerUI;
using System;
using System.Windows;

namespace InstallerUI.ViewModels
{
    /// <summary>
    /// Resolves view models from the MelbevoInstaller container. The context, newInstance and
    /// onCreateAction arguments are ignored, so every call just asks the container.
    /// </summary>
    public class ViewModelLocator : IViewModelLocator
    {

        public static ViewModelLocator Locator
        {
            get
            {
                // The cast throws InvalidCastException if the resource holds another type. If the
                // key is missing, the WPF indexer yields null and the cast returns null.
                return (ViewModelLocator)Application.Current.Resources["Locator"];
            }
        }

        /// <summary>
        /// Each property asks the container on every read, so whether a read gets a fresh or a
        /// shared instance depends on the container registration.
        /// </summary>
        public InstallConfirmationViewModel Confirm
        {
            get
            {
                return MelbevoInstaller.Get<InstallConfirmationViewModel>();
            }
        }

        public EulaViewModel Eula
        {
            get
            {
                return MelbevoInstaller.Get<EulaViewModel>();
            }
        }

        public ExitViewModel Exit
        {
            get
            {
                return MelbevoInstaller.Get<ExitViewModel>();
            }
        }

        public FeatureSelectViewModel FeatureSelect
        {
            get
            {
                return MelbevoInstaller.Get<FeatureSelectViewModel>();
            }
        }

        public InstallFolderViewModel InstallFolder
        {
            get
            {
                return MelbevoInstaller.Get<InstallFolderViewModel>();
            }
        }

        public LaunchViewModel Launch
        {
            get
            {
                return MelbevoInstaller.Get<LaunchViewModel>();
            }
        }

        public MainWindowViewModel Main
        {
            get
            {
                return MelbevoInstaller.Get<MainWindowViewModel>();
            }
        }

        public InstallProgressViewModel Progress
        {
            get
            {
                return MelbevoInstaller.Get<InstallProgressViewModel>();
            }
        }

        public T GetFromKernel<T>(ViewContext context, bool newInstance = true, Func<T, ViewContext> onCreateAction = null) where T : ICleanup
        {
            return MelbevoInstaller.Get<T>();
        }

        public ICleanup GetFromKernel(Type viewModelType, ViewContext context, bool newInstance = true,Func<ICleanup,ViewContext> onCreateAction = null)
        {
            // Because of the as-cast, this returns null when the resolved object does not
            // implement ICleanup.
            return MelbevoInstaller.Get(viewModelType) as ICleanup;
        }

        public ViewContext GetViewContext(ICleanup viewModel)
        {
            // Every view model is reported as application-scoped, whatever argument is passed.
            return ViewContext.Application;
        }

        public void Bind<T, T1>() where T : ICleanup
                                        where T1 : class, ICleanup, T
        {

        }

        public ViewModelLocator()
        {

        }
    }
}
