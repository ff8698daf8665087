/*
 * Checks that without an installed licence the H3 licence check refuses every time it is asked. It
 * also checks that enabling an H3 grain gauge on the emulator then fails with
 * DeviceEnableException, leaving the gauge disabled.
 */
using System;
using System.IO;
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

        [Fact]
        public void H3GrainGageIsNotEnabledWithoutALicence()
        {
            var root = Path.Combine(Path.GetTempPath(), "h3-" + Guid.NewGuid().ToString("N"));
            // Config and device folders sit under a new temporary root, and the emulator is
            // enabled, so the licence check is what stops Enable.
            using var h3 = new H3GrainGage(Path.Combine(root, "Config"), Path.Combine(root, "Device")) { EnableEmulator = true };

            // Task.Wait wraps the enable failure in an AggregateException, so the
            // DeviceEnableException is its inner exception.
            var error = Assert.Throws<AggregateException>(() => h3.Enable().Wait(TimeSpan.FromSeconds(30)));

            Assert.IsType<DeviceEnableException>(error.InnerException);
            Assert.False(h3.IsEnabled);
        }
    }
}
