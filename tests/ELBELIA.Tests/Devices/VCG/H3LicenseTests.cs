using ELBELIA.Devices;
using ELBELIA.Devices.VCG;
using Xunit;

namespace ELBELIA.Tests.Devices.VCG
{
    public class H3LicenseTests
    {
        [Fact]
        public void H3IsRefusedWithoutAnInstalledLicence()
        {
            var logger = DefaultLoggerProvider.Default.GetDeviceLogger("H3LicenseTests");

            Assert.False(H3LicenseManager.Validate(logger));
            // A refusal is not cached: the check runs again and refuses again.
            Assert.False(H3LicenseManager.Validate(logger));
        }
    }
}
