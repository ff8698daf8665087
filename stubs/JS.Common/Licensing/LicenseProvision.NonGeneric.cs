// Stand-in for JS.Common.Licensing.LicenseProvision: a stored licence's state, whatever product licence it holds.
namespace JS.Common.Licensing
{
    public class LicenseProvision
    {
        public LicenseProvision(LicenseState licenseState, object licensePlatform, string registrationNumber = null)
        {
            LicenseState = licenseState;
            LicensePlatform = licensePlatform;
            RegistrationNumber = registrationNumber;
        }

        public LicenseState LicenseState { get; }

        public object LicensePlatform { get; }

        public string RegistrationNumber { get; }
    }
}
