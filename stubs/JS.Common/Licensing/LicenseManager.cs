// Stand-in for JS.Common.Licensing.LicenseManager: asks its licence providers for an active stored licence. The providers'
// licences are activated by the maker's licence server alone, so a provision counts only in the state a provider gives it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace JS.Common.Licensing
{
    public class LicenseManager : ILicenseManager
    {
        private readonly List<(object Provider, Func<LicenseProvision> GetProvision)> _providers = new List<(object, Func<LicenseProvision>)>();

        public bool DemoEnabled { get; set; }

        public object DemoPlatform { get; set; }

        /// <summary>Null until a provider is added.</summary>
        protected IReadOnlyList<object> LicenseProviders => _providers.Count == 0 ? null : _providers.Select(p => p.Provider).ToList();

        public void AddLicenseProvider<T>(LicenseProvider<T> provider) where T : License
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));
            _providers.Add((provider, () =>
            {
                var stored = provider.GetStoredLicenseProvision();
                return stored == null ? null : new LicenseProvision(stored.LicenseState, stored.LicensePlatform, stored.RegistrationNumber);
            }));
        }

        public IEnumerable<object> GetLicenseProviders() => _providers.Select(p => p.Provider).ToList();

        /// <summary>The first provider's provision that is activated, active or valid; null when none is.</summary>
        public LicenseProvision GetActiveLicenseProvision()
        {
            return _providers.Select(p => p.GetProvision())
                             .FirstOrDefault(p => p != null && (p.LicenseState == LicenseState.Activated || p.LicenseState == LicenseState.Active || p.LicenseState == LicenseState.Valid));
        }

        /// <summary>The platform of the active licence; without one, the demo platform while demo mode is on, else none.</summary>
        public virtual object GetCurrentPlatform()
        {
            return GetActiveLicenseProvision()?.LicensePlatform ?? (DemoEnabled ? DemoPlatform : null);
        }
    }
}
