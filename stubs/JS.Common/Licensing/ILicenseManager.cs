// Stand-in for JS.Common.Licensing.ILicenseManager: the licences a product holds and the platform they license.
using System.Collections.Generic;

namespace JS.Common.Licensing
{
    public interface ILicenseManager
    {
        bool DemoEnabled { get; set; }

        object DemoPlatform { get; set; }

        LicenseProvision GetActiveLicenseProvision();

        IEnumerable<object> GetLicenseProviders();

        object GetCurrentPlatform();
    }
}
