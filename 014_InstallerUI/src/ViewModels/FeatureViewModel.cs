/*
 * Exposes one package feature as a checkbox whose IsSelected reads and writes the feature's
 * requested install state directly on the PackageFeature.
 */
using GalaSoft.MvvmLight;
using SELVEREN.Installation;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.ViewModels
{
    public class FeatureViewModel : ViewModelBase
    {
        private readonly PackageFeature _feature;

        public FeatureViewModel(PackageFeature feature)
        {
            _feature = feature;
        }

        public string DisplayName
        {
            get { return _feature.DisplayName; }
        }

        /// <summary>
        /// Only Local counts as selected, so any other state reads as false; clearing the box
        /// always writes Absent.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _feature.RequestedInstallState == FeatureState.Local;
            }
            set
            {
                _feature.RequestedInstallState = value ? FeatureState.Local : FeatureState.Absent;
                RaisePropertyChanged(() => IsSelected);
            }
        }
    }
}
