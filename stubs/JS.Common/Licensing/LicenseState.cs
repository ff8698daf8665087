// Stand-in for JS.Common.Licensing.LicenseState: the state of a stored licence.
namespace JS.Common.Licensing
{
    public enum LicenseState
    {
        NotLicensed,
        Unlicensed,
        Inactive,
        Activated,
        Active,
        Valid
    }
}
