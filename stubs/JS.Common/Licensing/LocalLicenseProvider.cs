// Stand-in for JS.Common.Licensing.LocalLicenseProvider<T>: a licence kept in a local XML file and activated
// through a licence server. Its unlock codes are checked by the maker's server, which this stand-in has not,
// so a stored licence is never reported active: with no file the state is NotLicensed, with one Inactive.
using System;
using System.IO;
using System.Xml.Serialization;

namespace JS.Common.Licensing
{
    public class LocalLicenseProvider<T> : LicenseProvider<T> where T : License
    {
        public LocalLicenseProvider(string licensePath, ILicenseCloud licenseCloud, UniqueIdRegistrationProvider registrationProvider, object licensePlatform = null)
        {
            LicensePath = licensePath ?? throw new ArgumentNullException(nameof(licensePath));
            LicenseCloud = licenseCloud ?? throw new ArgumentNullException(nameof(licenseCloud));
            RegistrationProvider = registrationProvider ?? throw new ArgumentNullException(nameof(registrationProvider));
            LicensePlatform = licensePlatform;
        }

        public string LicensePath { get; }

        public ILicenseCloud LicenseCloud { get; }

        public UniqueIdRegistrationProvider RegistrationProvider { get; }

        public object LicensePlatform { get; }

        public override LicenseProvision<T> GetStoredLicenseProvision(bool validate = true)
        {
            if (!File.Exists(LicensePath))
            {
                return new LicenseProvision<T>(null, LicenseState.NotLicensed, LicensePlatform, RegistrationProvider.RegistrationNumber);
            }

            T license;
            try
            {
                using (var stream = File.OpenRead(LicensePath))
                {
                    license = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (InvalidOperationException)
            {
                return new LicenseProvision<T>(null, LicenseState.NotLicensed, LicensePlatform, RegistrationProvider.RegistrationNumber);
            }

            return new LicenseProvision<T>(license, LicenseState.Inactive, LicensePlatform, RegistrationProvider.RegistrationNumber);
        }

        /// <summary>The licence server is not here: it never approves.</summary>
        public override ActivationResult ActivateLicense(T license, Tuple<string, string> hostRegistrationAndSerial)
        {
            return ActivationResult.ApprovingPartyResponseFailure;
        }

        /// <summary>Unlock codes are checked by the maker's server alone: none is accepted here.</summary>
        public override ActivationResult ActivateLicense(T license, string unlockCode, Tuple<string, string> hostRegistrationAndSerial = null)
        {
            return ActivationResult.InvalidUnlockCode;
        }

        public override LicenseResponse GetPluginUnlockCodeFromCloud(string pluginSerial, string pluginToken, string hostSerial, string productId)
        {
            return new LicenseResponse { RequestResult = new RequestResult(ObjectStatus.ObjectRequestFailed) };
        }
    }
}
