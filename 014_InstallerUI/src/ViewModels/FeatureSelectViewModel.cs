/*
 * View model for the FeatureSelect section; it rejects a null installer with ArgumentNullException
 * and always permits moving next.
 */
using System;
using GalaSoft.MvvmLight;

namespace InstallerUI.ViewModels
{
    public class FeatureSelectViewModel : InstallViewModelBase
    {
        private readonly MelbevoInstaller _installer;

        public FeatureSelectViewModel(MelbevoInstaller installer) : base("FeatureSelect")
        {
            if(installer == null) throw new ArgumentNullException("installer");
            _installer = installer;
        }
        
        protected override bool CanGoNext()
        {
            return true;
        }
    }
}
