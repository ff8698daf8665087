// Stand-in for JS.Common.Licensing.LicenseProvider<T>: reads a product's stored licence and its state.
using System;

namespace JS.Common.Licensing
{
    public abstract class LicenseProvider<T> where T : License
    {
        public abstract LicenseProvision<T> GetStoredLicenseProvision(bool validate = true);

        /// <summary>Online activation through the licence server.</summary>
        public abstract ActivationResult ActivateLicense(T license, Tuple<string, string> hostRegistrationAndSerial);

        /// <summary>Offline activation with an unlock code the maker gave.</summary>
        public abstract ActivationResult ActivateLicense(T license, string unlockCode, Tuple<string, string> hostRegistrationAndSerial = null);

        public abstract LicenseResponse GetPluginUnlockCodeFromCloud(string pluginSerial, string pluginToken, string hostSerial, string productId);

        public T GetStoredLicense()
        {
            return GetStoredLicenseProvision(false)?.License;
        }
    }
}
