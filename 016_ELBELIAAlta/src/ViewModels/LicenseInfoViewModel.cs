/*
 * Backs a license-information step of the activation wizard. At construction it reads the active
 * license provision from the license manager once and exposes the license type, registration
 * number, serial number and unlock code as bindable properties that raise PropertyChanged on each
 * set. In the designer it fills the same properties with fixed sample values instead of touching
 * the license manager. The upgrade command replaces the parent wizard's current step: the
 * selection step when no provision is active, and the license entry step otherwise.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Views;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using GalaSoft.MvvmLight.Command;
using JS.Common.Licensing;
using Platform = DorneBex.Licensing.Platform;
using JS.Common.Logging;
using Mvvm.Overlay;

namespace ELBELIA.Alta.ViewModels
{
    public class LicenseInfoViewModel : ActivationWizardStep
    {
        private readonly IPluginHost _pluginHost;
        private readonly ILicenseManager _licenseManager;
        private readonly LicenseProvider<AltaLicense> _licenseProvider;
        private readonly ILogger _logger;

        private string _serialNumber;
        private string _registrationNumber;
        private string _unlockCode;
        private ICommand _upgradeLicenseCmd;

        private string _licenseType;
        public string LicenseType
        {
            get { return _licenseType; }
            set
            {
                _licenseType = value;
                RaisePropertyChanged("LicenseType");
            }
        }
            
        public LicenseInfoViewModel(IPluginHost pluginHost, ILicenseManager licenseManager, LicenseProvider<AltaLicense> licenseProvider,
                                    ActivationWizardViewModel parent, ILogger logger)
            : base(parent)
        {
            _pluginHost = pluginHost;
            _licenseManager = licenseManager;
            _licenseProvider = licenseProvider;
            _logger = logger;
            Header = Resource.License_Info;

            // Design mode skips LoadCurrentLicense, so the designer never queries the license
            // manager.
            if (IsInDesignMode)
            {
                LoadDesignTimeData();
                return;
            }

            LoadCurrentLicense();
        }

        private void LoadCurrentLicense()
        {
            // With no active provision the step shows "Demo" and sets the three code fields to
            // empty strings rather than leaving them null.
            var activeProvision = _licenseManager.GetActiveLicenseProvision();
            if (activeProvision == null)
            {
                LicenseType = "Demo";
                RegistrationNumber = string.Empty;
                UnlockCode = string.Empty;
                SerialNumber = string.Empty;
                return;
            }

            // LicenseType shows the platform enum's name, and the registration number comes from
            // the active provision, grouped into blocks of four.
            LicenseType = activeProvision.LicensePlatform.ToString();
            RegistrationNumber = FormatForDisplay(activeProvision.RegistrationNumber, '-', 4);
            // Providers are tried in the manager's order, each checked first as an AltaLicense
            // provider and then as a PluginLicense provider. The first one whose stored provision
            // is Activated supplies SerialNumber and UnlockCode and ends the loop. If none
            // qualifies, both keep their prior values, which are null on a fresh step.
            foreach (var provider in _licenseManager.GetLicenseProviders())
            {
                var altaLicenseProvider = provider as LicenseProvider<AltaLicense>;
                if (altaLicenseProvider != null)
                {
                    var provision = altaLicenseProvider.GetStoredProvision();
                    if (provision == null)
                        continue;
                    // A stored provision that is not Activated also skips the PluginLicense check
                    // for this provider, since continue moves straight to the next one.
                    if (!provision.LicenseState.Equals(LicenseState.Activated))
                        continue;
                    var license = altaLicenseProvider.GetStoredLicense();
                    SerialNumber = license.SerialNumber;
                    UnlockCode = FormatForDisplay(license.UnlockCode, '-', 4);
                    break;
                }

                var platformLicenseProvider = provider as LicenseProvider<PluginLicense>;
                if (platformLicenseProvider != null)
                {
                    var platformProvision = platformLicenseProvider.GetStoredProvision();
                    if (platformProvision != null && platformProvision.LicenseState.Equals(LicenseState.Activated))
                    {
                        PluginLicense license = platformLicenseProvider.GetStoredLicense();
                        SerialNumber = license.SerialNumber;
                        UnlockCode = FormatForDisplay(license.UnlockCode, '-', 4);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts insertChar before every atCharInterval-th character except the first. For
        /// example, "ABCDEFGHIJ" with '-' and 4 gives "ABCD-EFGH-IJ", with separators before
        /// indexes 4 and 8. Empty input returns empty. Input must be non-null because ToCharArray
        /// is called on it, and atCharInterval must be non-zero because i % 0 throws.
        /// </summary>
        private string FormatForDisplay(string registrationNumber, char insertChar, int atCharInterval)
        {
            var displayString = new StringBuilder();
            var theChars = registrationNumber.ToCharArray();

            for (int i = 0; i < theChars.Length; i++)
            {
                if (i % atCharInterval == 0 && i != 0)
                {
                    displayString.Append(insertChar);
                }
                displayString.Append(theChars[i]);
            }

            return displayString.ToString();
        }

        [Localizable(false)]
        private void LoadDesignTimeData()
        {
            SerialNumber = "123456";
            RegistrationNumber = "MPNT-0000-CC2C-3060";
            UnlockCode = "948D-314D";
            LicenseType = MelbevoPlatform.MelbevoNoteTaking.ToString();
        }

        protected override IView CreateView()
        {
            return ViewFactory.GetView<LicenseInfoView>();
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                _serialNumber = value;
                RaisePropertyChanged("SerialNumber");
            }
        }

        /// <summary>
        /// A null or empty backing value reads as string.Empty, so bindings never see null here.
        /// </summary>
        public string RegistrationNumber
        {
            get
            {
                if (!string.IsNullOrEmpty(_registrationNumber))
                    return _registrationNumber;
                return string.Empty;
            }
            set
            {
                _registrationNumber = value;
                RaisePropertyChanged("RegistrationNumber");
            }
        }

        public string UnlockCode
        {
            get { return _unlockCode; }
            set
            {
                _unlockCode = value;
                RaisePropertyChanged("UnlockCode");
            }
        }

        public bool CanUpgrade
        { 
            // Recomputed on every read and never stored, so no change notification is raised for
            // it.
            get { return LicenseUpgradable(); }
        }

        public bool IsActiveLicense
        {
            // Queries the license manager on every read, so it reflects an activation made after
            // this step was built.
            get { return _licenseManager.GetActiveLicenseProvision() != null; }
        }

        public ICommand UpgradeLicenseCommand
        {
            // The RelayCommand is built on first access, and the same instance is returned after
            // that.
            get { return _upgradeLicenseCmd ?? (_upgradeLicenseCmd = new RelayCommand(WhenUpgradeLicenseClicked)); }
        }

        private void WhenUpgradeLicenseClicked()
        {
            // Without an active provision the user is sent to choose a license kind; otherwise
            // straight to license entry, with this step passed along. Either way this view model
            // stops being the parent's CurrentStep.
            if (!IsActiveLicense)
            {
                this.Parent.CurrentStep = new LicenseSelectionViewModel(_pluginHost, _licenseManager, _licenseProvider, Parent, _logger);
                return;
            }

            this.Parent.CurrentStep = new LicenseViewModel(this, _licenseManager, _licenseProvider, Parent, _logger);
        }

        private bool LicenseUpgradable()
        {
            // The enum value is cast to the licensing Platform type so it can be compared with the
            // manager's current platform.
            return ((Platform) MelbevoPlatform.MelbevoNoteTaking == _licenseManager.GetCurrentPlatform());
        }
    }
}
