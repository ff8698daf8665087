/*
 * Turns a screen key into a newly created view bound to its view model: each of the seven known
 * keys builds its own view type, a null view model is replaced by the matching one from
 * ViewModelLocator.Locator, and any other key goes to the base ViewManager. The same locator is
 * also passed to the base constructor.
 */
using ELBELIA.Alta.Views;
using GalaSoft.MvvmLight;
using ELBELIA.PluginManager.ViewModel;
using InstallerUI.ViewModels;
using ViewModelLocator = InstallerUI.ViewModels.ViewModelLocator;

namespace InstallerUI.Views
{
    public class InstallViewManager : ViewManager
    {
        public InstallViewManager() : base(ViewModelLocator.Locator)
        {
        }

        /// <summary>
        /// Keys match case-sensitively, so "eula" is not "Eula" and falls to the base; a supplied
        /// view model of the wrong type, such as an ExitViewModel passed with "Eula", throws
        /// InvalidCastException at the cast.
        /// </summary>
        public override IView Get(string type, ViewModelBase viewModel)
        {
            switch (type)
            {
                case "Eula":
                    viewModel = viewModel ?? ViewModelLocator.Locator.Eula;
                    return new EulaView { ViewModel = (EulaViewModel)viewModel };
                case "InstallDirectory":
                    viewModel = viewModel ?? ViewModelLocator.Locator.InstallFolder;
                    return new InstallFolderView { ViewModel = (InstallFolderViewModel)viewModel };
                case "Confirm":
                    viewModel = viewModel ?? ViewModelLocator.Locator.Confirm;
                    return new InstallConfirmView { ViewModel = (InstallConfirmationViewModel)viewModel };
                case "Exit":
                    viewModel = viewModel ?? ViewModelLocator.Locator.Exit;
                    return new ExitView { ViewModel = (ExitViewModel)viewModel };
                case "Launch":
                    viewModel = viewModel ?? ViewModelLocator.Locator.Launch;
                    return new LaunchView { ViewModel = (LaunchViewModel)viewModel };
                case "FeatureSelect":
                    viewModel = viewModel ?? ViewModelLocator.Locator.FeatureSelect;
                    return new FeatureSelectView() { ViewModel = (FeatureSelectViewModel)viewModel };
                case "Progress":
                    viewModel = viewModel ?? ViewModelLocator.Locator.Progress;
                    return new InstallProgressView { ViewModel = (InstallProgressViewModel)viewModel };
            }

            // Unmatched keys reach here with viewModel untouched, so a null argument stays null.
            return base.Get(type, viewModel);
        }
    }
}
