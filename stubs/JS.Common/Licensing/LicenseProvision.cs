// Stand-in for JS.Common.Licensing.LicenseProvision<T>: a stored licence with the state its check gave.
namespace JS.Common.Licensing
{
    public class LicenseProvision<T> where T : License
    {
        public LicenseProvision(T license, LicenseState licenseState, object licensePlatform, string registrationNumber = null)
        {
            RegistrationNumber = registrationNumber;
            License = license;
            LicenseState = licenseState;
            LicensePlatform = licensePlatform;
        }

        public T License { get; }

        public LicenseState LicenseState { get; }

        public object LicensePlatform { get; }

        public string RegistrationNumber { get; }
    }
}
