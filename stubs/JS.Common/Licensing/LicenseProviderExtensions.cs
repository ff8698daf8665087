// Stand-in for JS.Common.Licensing's GetStoredProvision helper: a provider's stored licence, checked.
namespace JS.Common.Licensing
{
    public static class LicenseProviderExtensions
    {
        public static LicenseProvision<T> GetStoredProvision<T>(this LicenseProvider<T> provider) where T : License
        {
            return provider.GetStoredLicenseProvision();
        }
    }
}
